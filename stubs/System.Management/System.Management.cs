// Stand-in for WMI, the Windows host service that System.Management queries (Mono's
// System.Management throws NotImplementedException). Only the members BrabeMex's NIC jobs
// (MMIPv4, NetworkAdapterConfiguration) and ELLEDEX's MMActivate call. It serves the class
// Win32_NetworkAdapterConfiguration from this host's network interfaces (System.Net.NetworkInformation;
// IPv4 addresses only, as Mono gives no IPv6 prefix length) and records each call of its methods
// (EnableStatic, SetGateways, EnableDHCP, SetDNSServerSearchOrder) in host/wmi.log beside this
// assembly, answering WMI's success code: nothing on this machine's network is changed. No other
// class is served (so MMActivate finds no MAC and activation stays refused).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    /// <summary>
    /// A WMI class by name; its instances are read from the host when asked for.
    /// </summary>
    public class ManagementClass : IDisposable
    {
        internal const string NetworkAdapterConfiguration = "Win32_NetworkAdapterConfiguration";

        readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (!string.Equals(_path, NetworkAdapterConfiguration, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Invalid class: " + _path + " is not served by this host");
            }
            return new ManagementObjectCollection(NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => new ManagementObject(n)).ToList());
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Named values: an instance's properties, a method's in or out parameters. Names are
    /// case-insensitive; a name the object doesn't hold is an error.
    /// </summary>
    public class ManagementBaseObject
    {
        readonly Dictionary<string, object> _values;

        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            _values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
            set { Properties[propertyName].Value = value; }
        }

        public PropertyDataCollection Properties { get { return new PropertyDataCollection(_values); } }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, object> _values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!_values.ContainsKey(propertyName))
                {
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return new PropertyData(_values, propertyName);
            }
        }
    }

    public class PropertyData
    {
        readonly Dictionary<string, object> _values;
        readonly string _name;

        internal PropertyData(Dictionary<string, object> values, string name)
        {
            _values = values;
            _name = name;
        }

        public object Value
        {
            get { return _values[_name]; }
            set { _values[_name] = value; }
        }
    }

    /// <summary>
    /// One Win32_NetworkAdapterConfiguration instance: a host interface as WMI describes it, and
    /// the class's methods, recorded instead of run.
    /// </summary>
    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>The class's methods and the names of their in parameters.</summary>
        static readonly Dictionary<string, string[]> Methods = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "EnableStatic", new[] { "IPAddress", "SubnetMask" } },
            { "SetGateways", new[] { "DefaultIPGateway", "GatewayCostMetric" } },
            { "EnableDHCP", new string[0] },
            { "SetDNSServerSearchOrder", new[] { "DNSServerSearchOrder" } },
        };

        static readonly object LogLock = new object();

        internal ManagementObject(NetworkInterface nic)
            : base(Describe(nic))
        {
        }

        static Dictionary<string, object> Describe(NetworkInterface nic)
        {
            IPInterfaceProperties ip = nic.GetIPProperties();
            UnicastIPAddressInformation[] v4 = ip.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
            byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
            IPv4InterfaceProperties v4Properties = ip.GetIPv4Properties();
            return new Dictionary<string, object>
            {
                { "Description", nic.Description },
                { "SettingID", nic.Id },
                { "MACAddress", mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2"))) },
                { "IPEnabled", nic.OperationalStatus == OperationalStatus.Up && v4.Length > 0 },
                { "DHCPEnabled", v4Properties != null && v4Properties.IsDhcpEnabled },
                { "DHCPServer", ip.DhcpServerAddresses.Select(a => a.ToString()).FirstOrDefault() },
                { "IPAddress", OrNull(v4.Select(u => u.Address.ToString())) },
                { "IPSubnet", OrNull(v4.Select(u => u.IPv4Mask.ToString())) },
                { "DefaultIPGateway", OrNull(ip.GatewayAddresses.Select(g => g.Address.ToString())) },
                { "DNSServerSearchOrder", OrNull(ip.DnsAddresses.Select(a => a.ToString())) },
            };
        }

        /// <summary>WMI gives no array, rather than an empty one.</summary>
        static string[] OrNull(IEnumerable<string> values)
        {
            string[] array = values.ToArray();
            return array.Length == 0 ? null : array;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject(InParameters(methodName).ToDictionary(p => p, p => (object)null));
        }

        /// <summary>
        /// Records the call (method, adapter, in parameters) in host/wmi.log beside this assembly
        /// and answers ReturnValue 0, WMI's success.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2} {3}", DateTime.Now, ManagementClass.NetworkAdapterConfiguration, this["SettingID"], methodName);
            foreach (string name in InParameters(methodName))
            {
                object value = inParameters == null ? null : inParameters[name];
                line += " " + name + "=" + (value is IEnumerable && !(value is string) ? string.Join(",", ((IEnumerable)value).Cast<object>()) : (value ?? "null"));
            }
            string log = Path.Combine(Path.GetDirectoryName(typeof(ManagementObject).Assembly.Location), "host", "wmi.log");
            lock (LogLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(log));
                File.AppendAllText(log, line + Environment.NewLine);
            }
            return new ManagementBaseObject(new Dictionary<string, object> { { "ReturnValue", (UInt32)0 } });
        }

        static string[] InParameters(string methodName)
        {
            string[] names;
            if (!Methods.TryGetValue(methodName, out names))
            {
                throw new ArgumentException("Method not found: " + methodName);
            }
            return names;
        }
    }
}
