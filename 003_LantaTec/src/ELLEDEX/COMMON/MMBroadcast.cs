using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// UDP messages between appliances on a LAN: an appliance announces itself (add), leaves (remove)
    /// or asks for an address. A message is an MM_MESSAGE in JSON: mmStatus = the broadcast id,
    /// mmMessage = the appliance id, mmResult = "ip:port" of its web server. The target is the
    /// configured broadcast address and port (config MM_CFG_TXT_2).
    /// </summary>
    public static class MMBroadcast
    {
        public enum MM_BROADCAST_ID
        {
            MM_ADD_VIDEOWALL = 233573857,
            MM_REM_VIDEOWALL = 233573858,
            MM_GET_ADDRESS = 233573859
        }

        static UdpClient _listener = null;

        /// <summary>
        /// Sends one message from the local address to the target (a broadcast or a unicast address).
        /// </summary>
        public static void SvrBroadcast(IPEndPoint local, IPEndPoint target, MM_BROADCAST_ID id, string ipAddrPort, string applianceId)
        {
            try
            {
                MM_MESSAGE mmMessage = new MM_MESSAGE();
                mmMessage.mmStatus = (int)id;
                mmMessage.mmMessage = applianceId;
                mmMessage.mmResult = ipAddrPort;
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(mmMessage));

                using (UdpClient client = new UdpClient(AddressFamily.InterNetwork))
                {
                    client.EnableBroadcast = true;
                    client.Client.Bind(local);
                    client.Send(data, data.Length, target);
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine("MMBroadcast send: " + e.Message);
            }
        }

        /// <summary>
        /// Listens on the UDP port and hands each message to the callback; a non-null answer of
        /// the callback (GET_ADDRESS) goes back to the sender.
        /// </summary>
        public static void CliListenStart(int port, Func<MM_MESSAGE, string> callback)
        {
            CliListenStop();
            try
            {
                UdpClient listener = new UdpClient(AddressFamily.InterNetwork);
                // Several appliances may share one host and so one port.
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.EnableBroadcast = true;
                listener.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                _listener = listener;

                Task.Run(async () =>
                {
                    while (true)
                    {
                        UdpReceiveResult received;
                        try
                        {
                            received = await listener.ReceiveAsync();
                        }
                        catch (Exception)
                        {
                            return;     // closed by CliListenStop
                        }

                        try
                        {
                            MM_MESSAGE mmMessage = JsonConvert.DeserializeObject<MM_MESSAGE>(Encoding.UTF8.GetString(received.Buffer));
                            if (mmMessage == null)
                                continue;
                            string answer = callback(mmMessage);
                            if (answer != null)
                            {
                                byte[] data = Encoding.UTF8.GetBytes(answer);
                                await listener.SendAsync(data, data.Length, received.RemoteEndPoint);
                            }
                        }
                        catch (Exception e)
                        {
                            MMDebug.ConsoleWriteLine("MMBroadcast receive: " + e.Message);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine("MMBroadcast listen: " + e.Message);
            }
        }

        public static void CliListenStop()
        {
            UdpClient listener = _listener;
            _listener = null;
            if (listener != null)
                listener.Close();
        }
    }
}
