namespace BrabeMex.MMWinSettings
{
    using System;
    using System.Linq;
    using System.Management;

    /// <summary>
    /// Typed view of one WMI Win32_NetworkAdapterConfiguration instance and its methods.
    /// Each method returns the WMI ReturnValue (0 is success).
    /// </summary>
    public class NetworkAdapterConfiguration
    {
        private readonly ManagementObject _mo;

        public NetworkAdapterConfiguration(ManagementObject mo)
        {
            _mo = mo;
        }

        public string Description { get { return (string)_mo["Description"]; } }
        public bool DHCPEnabled { get { return (bool)_mo["DHCPEnabled"]; } }
        public string DHCPServer { get { return (string)_mo["DHCPServer"]; } }
        public string[] IPAddress { get { return (string[])_mo["IPAddress"]; } }
        public string MACAddress { get { return (string)_mo["MACAddress"]; } }
        public string[] IPSubnet { get { return (string[])_mo["IPSubnet"]; } }
        public string SettingID { get { return (string)_mo["SettingID"]; } }
        public string[] DefaultIPGateway { get { return (string[])_mo["DefaultIPGateway"]; } }
        public string[] DNSServerSearchOrder { get { return (string[])_mo["DNSServerSearchOrder"]; } }

        public UInt32 EnableStatic(string[] ipAddress, string[] subnetMask)
        {
            return Invoke("EnableStatic", "IPAddress", ipAddress, "SubnetMask", subnetMask);
        }

        public UInt32 SetGateways(string[] defaultIPGateway, UInt16[] gatewayCostMetric)
        {
            return Invoke("SetGateways", "DefaultIPGateway", defaultIPGateway, "GatewayCostMetric", gatewayCostMetric);
        }

        public UInt32 EnableDHCP()
        {
            return Invoke("EnableDHCP");
        }

        public UInt32 SetDNSServerSearchOrder(string[] dnsServerSearchOrder)
        {
            return Invoke("SetDNSServerSearchOrder", "DNSServerSearchOrder", dnsServerSearchOrder);
        }

        /// <summary>
        /// Not a WMI method: drops the static gateways left from a static setup, so the gateway
        /// DHCP hands out is used. WMI removes the static gateways when the adapter's own address
        /// is given as the gateway.
        /// </summary>
        public UInt32 SetDefaultGateways()
        {
            string[] own = (IPAddress ?? new string[0]).Where(a => a.Contains(".")).ToArray();
            if (own.Length == 0)
            {
                return 0;
            }
            return SetGateways(own, own.Select(a => (UInt16)1).ToArray());
        }

        private UInt32 Invoke(string method, params object[] nameValues)
        {
            ManagementBaseObject inParams = nameValues.Length > 0 ? _mo.GetMethodParameters(method) : null;
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                inParams[(string)nameValues[i]] = nameValues[i + 1];
            }
            ManagementBaseObject outParams = _mo.InvokeMethod(method, inParams, null);
            return (UInt32)outParams["ReturnValue"];
        }
    }
}
