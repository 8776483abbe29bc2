/*
 * Gives network and text helpers. GetActiveNetworkInterface picks the fastest up, non-loopback
 * adapter. GetActivePublic tries adapters with a gateway first, then any adapter, and takes the
 * first IPv4 unicast address. GetFirstIPAddr wraps that with a loopback fallback. The Base64
 * helpers convert UTF-8 text and return "" instead of throwing. The port helpers compare candidate
 * ports against the local ports of active TCP connections.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Net.NetworkInformation;

namespace ELLEDEX.COMMON
{
    public static class MMIPHelper
    {
        /// <summary>
        /// Pick highest speed Active network interface using gateway IP
        /// </summary>
        public static NetworkInterface GetActiveNetworkInterface(Boolean allowVirtual)
        {
            try
            {
                // Sorting by Speed in descending order makes the first match the fastest
                // qualifying adapter. FirstOrDefault gives null when no adapter qualifies.
                return NetworkInterface.GetAllNetworkInterfaces().OrderByDescending(c => c.Speed).FirstOrDefault(c =>
                {
                    // When allowVirtual is false, an adapter needs at least one gateway address.
                    // When it is true, an adapter with no gateway can be picked as well.
                    if (allowVirtual || c.GetIPProperties().GatewayAddresses.FirstOrDefault() != null)
                    {
                        if (c.NetworkInterfaceType != NetworkInterfaceType.Loopback && c.OperationalStatus == OperationalStatus.Up)
                            return true;
                    }
                    return false;
                });
            }
            catch (WebException ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: GetActivePublicProperties WebException raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Message);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\t{0}", ex.Status);
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: GetActivePublicProperties Exception raised!");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tSource : " + ex.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\tMessage : " + ex.Message);
            }
            // This is reached only after an exception has been logged. The caller sees the same
            // null as when no adapter matches.
            return null;
        }
        // Pick highest speed Active network interface
        public static Boolean GetActivePublic(AddressFamily addrFamily, ref string id, ref string addr)
        {
            NetworkInterface nic = GetActiveNetworkInterface(false);
            if (nic == null)
                nic = GetActiveNetworkInterface(true);
            if (nic != null && nic.GetIPProperties() != null)
            {
                IPAddress addrOut = null;
                IPAddress nMask = null;
                foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        addrOut = info.Address;
                        nMask = info.IPv4Mask;
                        break;
                    }
                }
                if (addrOut != null)
                {
                    id = nic.Id;
                    addr = addrOut.ToString();
                    return (true);
                }
            }
            return (false);
        }
        public static IPAddress GetFirstIPAddr(AddressFamily addrFamily)
        {
            // These defaults survive when GetActivePublic fails, so the result then is 127.0.0.1.
            // Parse is given either this literal or an IPAddress.ToString result.
            string id = "1";
            string addr = "127.0.0.1";

            if (!GetActivePublic(addrFamily, ref id, ref addr))
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: failed to get up link active GetFirstIPAddr");
            }
            return (IPAddress.Parse(addr));
        }
        public static string DecodeBase64(string base64Encoded)
        {
            String strOut = "";
            try
            {
                // Null or empty input returns "" with no log. Input that is not valid Base64 makes
                // FromBase64String throw, which is logged, and "" is returned.
                if (!String.IsNullOrEmpty(base64Encoded))
                {
                    byte[] buf = Convert.FromBase64String(base64Encoded);
                    strOut = Encoding.UTF8.GetString(buf);
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("Error: DecodeBase64 {0}", e.Message));
            }
            return strOut;
        }
        public static string EncodeBase64(string base64Decoded)
        {
            String strOut = "";
            try
            {
                if (!String.IsNullOrEmpty(base64Decoded))
                    strOut = Convert.ToBase64String(Encoding.UTF8.GetBytes(base64Decoded));
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("Error: EncodeBase64 {0}", e.Message));
            }
            return strOut;
        }
        /// <summary>
        /// Null or empty counts as encoded. Otherwise the result is true only when DecodeBase64
        /// gives non-empty text. DecodeBase64 returns "" for invalid Base64 rather than throwing,
        /// so such input yields false.
        /// </summary>
        public static Boolean IsEncodeBase64(String base64Decoded)
        {
            if (String.IsNullOrEmpty(base64Decoded))
                return true;
            try
            {
                if (!String.IsNullOrEmpty(DecodeBase64(base64Decoded)))
                    return true;
            }
            catch
            {

            }
            return false;
        }
        public static Boolean IsLocalIpAddress(string host)
        {
            try
            {
                // Any resolution error, such as an unknown host name, ends in the empty catch and
                // a false result.
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // True as soon as any address of host is loopback or equals one of this machine's
                // own resolved addresses.
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP))
                        return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }
        public static Boolean CheckIPValid(ref string strIP)
        {
            IPAddress _IPAddr = null;
            // On success the string is rewritten to the parsed form. For example, the IPv6 text
            // "::0001" becomes "::1". On failure strIP keeps its value.
            if (!String.IsNullOrEmpty(strIP) && IPAddress.TryParse(strIP, out _IPAddr))
            {
                strIP = _IPAddr.ToString();
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool IsTCPPortFree(int port)// Find free TCPPort
        {
            Boolean bFree = true;
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Only the local endpoints of the connections returned by GetActiveTcpConnections are
            // compared against port.
            IPEndPoint[] endPoints = ipGlobalProperties.GetActiveTcpConnections().Select(connection => connection.LocalEndPoint).ToArray();
            foreach (IPEndPoint ep in endPoints)
            {
                if (ep.Port == port)
                {
                    bFree = false;
                    break;
                }
            }
            return bFree;
        }
        public static Boolean GetFreeTCPPort(int basePort, ref int port)
        {
            // The search walks upward from basePort one port at a time. For example, with basePort
            // 65299 and ports 65299 and 65300 both busy, nPort reaches 65301, which exceeds 65300,
            // so it returns false and port is left unchanged.
            int nPort = basePort;
            Boolean bfree = false;
            do
            {
                if (nPort > 65300)
                    return false;
                bfree = IsTCPPortFree(nPort);
                if (!bfree)
                    ++nPort;
            } while (!bfree);
            port = nPort;
            return true;
        }
    }
}
