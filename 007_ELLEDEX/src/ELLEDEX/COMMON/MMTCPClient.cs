/*
 * Sends one text message over a new TCP connection to a host resolved once at construction,
 * preferring an IPv4 address and falling back to IPv6. It can read the reply until the server
 * closes the connection. Every failure is returned as text in the form "error=0x<hex code>\r\n"
 * instead of being thrown.
 */
using ELLEDEX.SDK;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ELLEDEX.COMMON
{
    public class MMTCPClient
    {
        /*
 * Network Error codes from WinSock.h
 */
        public const int WSABASEERR = 10000;
        public const int WSAHOST_NOT_FOUND = 11001;
        public const int WSATRY_AGAIN = 11002;
        public const int WSANO_RECOVERY = 11003;
        public const int WSANO_DATA = 11004;

        string _Server;
        int _Port = 27015;
        AddressFamily _af = AddressFamily.InterNetwork;
        /// <summary>
        /// A resolution failure is swallowed and leaves _Server null, so every later Send returns
        /// the host-not-found text, 0x2AF9.
        /// </summary>
        public MMTCPClient(String host, int port)
        {
            try
            {
                _Server = null;
                _Port = port;

                // Only the first IPv4 address is used. The IPv6 loop runs only when there is none,
                // and the matching family is stored for the socket.
                IPAddress[] iplist = Dns.GetHostAddresses(host);
                foreach (IPAddress ip in iplist.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork))
                {
                    _Server = ip.ToString();
                    _af = AddressFamily.InterNetwork;
                    break;
                }
                if (string.IsNullOrEmpty(_Server))
                {
                    foreach (IPAddress ip in iplist.Where(ip => ip.AddressFamily == AddressFamily.InterNetworkV6))
                    {
                        _Server = ip.ToString();
                        _af = AddressFamily.InterNetworkV6;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With bWaitForResponse false, a successful send returns an empty string. When waiting, an
        /// empty reply keeps the default WSANO_DATA text, 11004 shown as 0x2AFC.
        /// </summary>
        public String Send(String message, bool bWaitForResponse)
        {
            String response = $"error=0x{WSANO_DATA:X}" + "\r\n";
            try
            {
                if (string.IsNullOrEmpty(_Server))
                {
                    return $"error=0x{WSAHOST_NOT_FOUND:X}" + "\r\n";
                }

                using TcpClient client = new System.Net.Sockets.TcpClient(_af);

                client.Connect(_Server, _Port);
                Byte[] data = System.Text.Encoding.UTF8.GetBytes(message);
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                if (MMDebug._forceDebug >= (int)MMDebug.MMF_TRACE_LEVEL.TRACE_3)
                {
                    MMDebug.ConsoleWriteLineDbg((int)MMDebug.MMF_TRACE_LEVEL.TRACE_3, ConsoleColor.Black,
                        "TCP <<SEND>> {0} bytes from socket. <DATA> : \n{1}", message.Length, message);
                }

                if (bWaitForResponse)
                {
                    data = new Byte[256];
                    String responseData = String.Empty;
                    // The server closes the connection after its reply; a character may span two reads.
                    Decoder utf8 = System.Text.Encoding.UTF8.GetDecoder();
                    char[] chars = new char[data.Length];
                    Int32 bytes;
                    do
                    {
                        // The timeout applies to each read. A timeout arrives as an IOException,
                        // so it lands in the general catch and returns the WSANO_DATA text.
                        stream.ReadTimeout = 90000;
                        bytes = stream.Read(data, 0, data.Length);
                        responseData += new String(chars, 0, utf8.GetChars(data, 0, bytes, chars, 0));
                    } while (bytes > 0);

                    if (MMDebug._forceDebug >= (int)MMDebug.MMF_TRACE_LEVEL.TRACE_3)
                    {
                        MMDebug.ConsoleWriteLineDbg((int)MMDebug.MMF_TRACE_LEVEL.TRACE_3, ConsoleColor.Black, String.Format("Received: \n {0}", responseData));
                    }

                    if (!string.IsNullOrEmpty(responseData))
                    {
                        response = responseData;
                    }
                }
                else
                {
                    response = "";
                }
                stream.Close();
                client.Close();
            }
            catch (ArgumentNullException)
            {
                // Encoding.GetBytes throws this for a null message, which is reported as
                // WSATRY_AGAIN, 0x2AFA.
                response = $"error=0x{WSATRY_AGAIN:X}" + "\r\n";
            }
            catch (SocketException e)
            {
                // The WinSock code is passed through in hex, for example a refused connection,
                // 10061, becomes "error=0x274D\r\n".
                response = $"error=0x{e.NativeErrorCode:X}" + "\r\n";
            }
            catch (Exception)
            {
                response = $"error=0x{WSANO_DATA:X}" + "\r\n";
            }
            return response;
        }
    }
}
