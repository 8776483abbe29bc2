/*
 * Reads and writes IPv4 settings of IP-enabled network adapters through WMI's
 * Win32_NetworkAdapterConfiguration and returns JSON web responses. IsIPv4 and GetIPv4 filter the
 * WMI string arrays down to IPv4 values, both when settings are read and when they are written.
 * Both public methods hold the shared MMSettings lock, so they never overlap each other or other
 * settings calls using that lock. The write path finds the adapter by the ID that the read path
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ELLEDEX.COMMON;
using System.Management;
using System.Net.Sockets;

namespace BrabeMex.MMWinSettings
{
    public static class MMIPv4
    {
        /// <summary>
        /// Null or empty input is false. Otherwise the result is true only if the text parses as an
        /// address in the InterNetwork family, so IPv6 text such as "fe80::1" is false.
        /// </summary>
        private static bool IsIPv4(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            IPAddress reqAddress;
            if (IPAddress.TryParse(input, out reqAddress))
            {
                switch (reqAddress.AddressFamily)
                {
                    case AddressFamily.InterNetworkV6: return false;
                    case AddressFamily.InterNetwork: return true;
                    default: return false;
                }
            }

            return false;
        }

        private static string GetIPv4(string[] input)
        {
            if (input != null)
            {
                for (int i = 0; i < input.Length; i++)
                {
                    // A null or empty entry ends the scan with null, even if a later entry is
                    // IPv4.
                    if (string.IsNullOrEmpty(input[i]))
                    {
                        return null;
                    }

                    if (MMIPv4.IsIPv4(input[i]))
                    {
                        return input[i];
                    }
                }
            }

            return null;
        }

        public static string GetAllNicConfigurations()
        {
            lock (MMSettings._syncLock)
            {
                List<APPLIANCE_NIC> nics = new List<APPLIANCE_NIC>();

                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    // Only adapters reporting IPEnabled true are listed.
                    var networkConfigs = moc.Cast<ManagementObject>().Where(mo => (bool)mo["IPEnabled"])
                                        .Select(x => new NetworkAdapterConfiguration(x));


                    foreach (var objMO in networkConfigs)
                    {
                        APPLIANCE_NIC nic = new APPLIANCE_NIC
                        {
                            Description = objMO.Description,
                            DHCPEnabled = objMO.DHCPEnabled,
                            DHCPServer = objMO.DHCPServer,
                            IPAddress = MMIPv4.GetIPv4(objMO.IPAddress),
                            MACAddress = objMO.MACAddress,
                            IPSubnet = MMIPv4.GetIPv4(objMO.IPSubnet),
                            ID = objMO.SettingID,
                        };

                        // find a fallback, try on localhost if not using a gateway
                        if (objMO.DefaultIPGateway != null && objMO.DefaultIPGateway.Length > 0)
                        {
                            nic.IPGateway = objMO.DefaultIPGateway[objMO.DefaultIPGateway.Length - 1];
                        }
                        else
                        {
                            nic.IPGateway = "127.0.0.1";
                        }

                        // Non-IPv4 DNS entries are dropped. When WMI reports no DNS servers,
                        // DNSServers keeps the object's default.
                        if (objMO.DNSServerSearchOrder != null && objMO.DNSServerSearchOrder.Length > 0)
                        {
                            List<string> dns = new List<string>();
                            foreach (string ip in objMO.DNSServerSearchOrder)
                            {
                                if (MMIPv4.IsIPv4(ip))
                                {
                                    dns.Add(ip);
                                }
                            }
                            nic.DNSServers = dns.ToArray();
                        }

                        nics.Add(nic);
                    }
                }

                // return all NICs
                if (nics.Count > 0)
                {
                    string info = string.Format($"Success: detected {nics.Count} active adapters");
                    MMDebug.ConsoleWriteLine("GetAllNicConfigurations " + info);
                    return MMJsonHelper.WebResponse(0, info, nics);
                }
                else
                {
                    string info = "Error: no active network ports detected, ensure Ethernet cable is attached.";
                    MMDebug.ConsoleWriteLine("GetAllNicConfigurations " + info);
                    return MMJsonHelper.WebResponse(-1, info, nics);
                }
            }
        }

        public static string SetNicConfiguration(APPLIANCE_NIC nic)
        {
            lock (MMSettings._syncLock)
            {
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                {
                    // The adapter is matched by SettingID among IP-enabled adapters. The first
                    // match decides the response, so later matches are not touched.
                    var networkConfigs = moc.Cast<ManagementObject>().Where(mo => (bool)mo["IPEnabled"])
                                          .Where(mo => (string)mo["SettingID"] == nic.ID)
                                          .Select(x => new NetworkAdapterConfiguration(x));


                    foreach (var objMO in networkConfigs)
                    {
                        UInt32 result = 0;

                        if (nic.DHCPEnabled == false)
                        {
                            // A static setup requires address, subnet and gateway all to be IPv4,
                            // and nothing is changed if any of them fails.
                            if (IsIPv4(nic.IPAddress) == false || IsIPv4(nic.IPSubnet) == false || IsIPv4(nic.IPGateway) == false)
                            {
                                return MMJsonHelper.WebResponse(-1, "Error: IP Address | Subnet | Gateway is not in the correct IPv4 format");
                            }

                            // static IP first
                            result = objMO.EnableStatic(new string[] { nic.IPAddress }, new string[] { nic.IPSubnet });

                            // gateway second
                            if (result == 0)
                            {
                                // The gateway is set only after the address succeeds, with a
                                // single metric of 1.
                                result = objMO.SetGateways(new string[] { nic.IPGateway }, new UInt16[] { 1 });
                            }
                        }
                        else
                        {
                            result = objMO.EnableDHCP();
                            if (result == 0)
                            {
                                result = objMO.SetDefaultGateways();
                            }
                        }

                        // DNS is written only if the address and gateway steps all returned 0.
                        if (result == 0)
                        {
                            List<string> ips = null;
                            if (nic.DNSServers != null && nic.DNSServers.Length > 0)
                            {
                                ips = new List<string>(nic.DNSServers);
                                for (int i = 0; i < ips.Count; i++)
                                {
                                    // remove anything that is not an IPv4
                                    if (GetIPv4(new string[] { ips[i] }) == null)
                                    {
                                        ips.RemoveAt(i);
                                        i--;
                                    }
                                }
                            }

                            // The caller's nic object is updated with the filtered list, or with
                            // null when no IPv4 server remains.
                            if (ips != null && ips.Count > 0)
                            {
                                nic.DNSServers = ips.ToArray();
                            }
                            else
                            {
                                nic.DNSServers = null;
                            }

                            result = objMO.SetDNSServerSearchOrder(nic.DNSServers);
                        }

                        if (result != 0)
                        {
                            // The first nonzero WMI result code is placed in the message.
                            return MMJsonHelper.WebResponse(-1, $"Error: {result} ensure software is installed with 'Performance Features' to gain administrative privileges");
                        }

                        return MMJsonHelper.WebResponse(0, "Success: network settings changed, refresh any connections");
                    }
                }

                // Reached when no IP-enabled adapter has the requested ID.
                return MMJsonHelper.WebResponse(-1, "Error: unable to determine network adaptor");
            }
        }
    }
}
