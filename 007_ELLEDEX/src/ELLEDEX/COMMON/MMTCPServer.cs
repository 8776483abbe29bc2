/*
 * Runs a TCP command server on its own thread. The constructor takes the first port from 27015
 * upward that no active listener holds, then starts a thread that accepts one connection at a
 * time. Each request is read into a string and passed to MMTCPServerHandler.HandleTCPCommand. The
 * first string returned goes back to the caller, and the rest go through MMTCPClient to each
 * registered client other than the caller. Stop closes the listening socket and sends "-CLEAR" to
 * the handler and to each registered client.
 */
using ELLEDEX.SDK;
using MultiMedia;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace ELLEDEX.COMMON
{

    class MMTCPServer
    {
        /// <summary>
        /// 0 when no free port was found, in which case no thread starts.
        /// </summary>
        public int _port { get; private set; }
        /// <summary>
        /// Set true before the thread starts; cleared by Stop, or by Start when it ends for any
        /// reason.
        /// </summary>
        public Boolean _bListening { get; private set; }
        MMTCPServerHandler _tcpHandler;

        IPAddress _ipV4Addr;
        TcpListener _tcpListener;
        Thread _tcpServerThread;

        /// <summary>
        /// If FindFreeTCPPort returns 0, the object stays idle with no handler and _bListening
        /// false.
        /// </summary>
        public MMTCPServer(MMTCPServerHandler tcpHandler)
        {
            _port = FindFreeTCPPort(27015);
            if (_port != 0)
            {
                _tcpHandler = tcpHandler;
                _ipV4Addr = IPAddress.Any;
                _tcpServerThread = new Thread(new ThreadStart(this.Start));
                _bListening = true;
                _tcpServerThread.Start();
            }
        }

        /// <summary>
        /// Clearing the flag first makes the accept loop drop a pending connection instead of
        /// serving it. Closing the socket makes a blocked AcceptTcpClient throw, which Start
        /// catches and logs. If no listener was created, only the flag changes.
        /// </summary>
        public void Stop()
        {
            _bListening = false;
            if (_tcpListener != null)
            {
                _tcpListener.Server.Close();
                _tcpHandler.HandleTCPCommand("-CLEAR"); //stop opens on close...
                if (this._tcpHandler._registeredClient.Count > 0)
                {
                    for (int i = 0; i < this._tcpHandler._registeredClient.Count; i++)
                    {
                        SendServerCallBack("-CLEAR", this._tcpHandler._registeredClient[i]._ipAddr,
                            this._tcpHandler._registeredClient[i]._port);
                    }
                }
            }
        }

        /// <summary>
        /// Thread body: it checks state, binds to all IPv4 interfaces on _port, logs the addresses,
        /// then serves connections one at a time until _bListening is false. Any exception,
        /// including the one caused by Stop closing the socket, is logged and clears the flag.
        /// </summary>
        public void Start()
        {
            try
            {
                if (_ipV4Addr == null || _port == 0 || _tcpHandler == null)
                {
                    throw new System.ArgumentException("Exception: TCPServer invalid IP Address or Port");
                }
                _tcpListener = new TcpListener(_ipV4Addr, _port);
                _tcpListener.Start();
                IPAddress eth = MMIPHelper.GetFirstIPAddr(AddressFamily.InterNetwork);
                if (eth != null)
                    MMDebug.ConsoleWriteLine(String.Concat(Dns.GetHostName(), " listening on ip ", eth.ToString(), " port ", _port));
                MMDebug.ConsoleWriteLine(String.Concat(Dns.GetHostName(), " listening on ip 127.0.0.1 port ", _port));

                while (_bListening)
                {
                    using (TcpClient client = _tcpListener.AcceptTcpClient())
                    {
                        //if close, dataAvailable will throw an exception so discontinue and use break
                        if (!_bListening)
                        {
                            break;
                        }
                        ExecuteCallback(client);
                        client.Close();
                    }
                }
                _tcpListener.Stop();
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine(e.ToString());
            }
            finally
            {
                _bListening = false;
            }
        }

        /// <summary>
        /// Return a free tcp port
        /// </summary>
        /// <returns></returns>
        public static int FindFreeTCPPort(int portBase)
        {
            // Takes one snapshot of active TCP listeners and returns the first port from portBase
            // to 65534 not in it, warning for each taken port. Example: portBase 27015 with 27015
            // and 27016 taken gives two warnings and returns 27017. Returns 0 when all are taken
            // or portBase is 65535 or more. The port is known free only at the time of the
            // snapshot.
            bool bFound = false;
            IPEndPoint[] endPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            for (;portBase < 65535;portBase++)
            {
                bFound = true;
                foreach(IPEndPoint endPoint in endPoints)
                {
                    if(endPoint.Port == portBase)
                    {
                        bFound = false;
                        MMDebug.ConsoleWriteLine($"Warning: user defined TCP port {portBase} unavailable");
                        break;
                    }
                }
                if(bFound)
                {
                    break;
                }
            }

            if (!bFound)
            {
                MMDebug.ConsoleWriteLine($"Error: Unable to obtain a free TCP Server port");
                return 0;
            }
            return portBase;
        }

        /// <summary>
        /// Reads chunks of up to ReceiveBufferSize bytes until no more data is immediately
        /// available; the request is whatever has arrived by then, decoded as UTF-8.
        /// </summary>
        void ExecuteCallback(System.Net.Sockets.TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StringBuilder request = new StringBuilder();
                Byte[] bytes = new Byte[client.ReceiveBufferSize];
                int read = 0;
                do
                {
                    read = stream.Read(bytes, 0, client.ReceiveBufferSize);
                    request.AppendFormat("{0}", Encoding.UTF8.GetString(bytes, 0, read));
                } while (stream.DataAvailable);

                if (MMDebug._forceDebug >= (int)MMDebug.MMF_TRACE_LEVEL.TRACE_3)
                {
                    MMDebug.ConsoleWriteLineDbg((int)MMDebug.MMF_TRACE_LEVEL.TRACE_3, ConsoleColor.Black,
                        "TCP <<READ>> {0} bytes from socket. <DATA> :\n{1}", request.Length, request);
                }
                // A null response sends nothing back. Otherwise element 0 is the reply to the
                // caller and elements 1 onward are broadcasts.
                List<string> response = _tcpHandler.HandleTCPCommand(request.ToString());
                if (response != null)
                {
                    if (MMDebug._forceDebug >= (int)MMDebug.MMF_TRACE_LEVEL.TRACE_3)
                    {
                        MMDebug.ConsoleWriteLineDbg((int)MMDebug.MMF_TRACE_LEVEL.TRACE_3, ConsoleColor.Black,
                            "TCP <<SEND>> {0} bytes from socket. <DATA> : \n{1}", response[0].Length, response[0]);
                    }

                    Byte[] outBytes = System.Text.Encoding.UTF8.GetBytes(response[0]);

                    stream.Write(outBytes, 0, outBytes.Length);
                    if (_tcpHandler._registeredClient.Count > 0)
                    {
                        // The caller is identified by the address and port of its connection and
                        // compared with each registered client as strings, so it does not receive
                        // its own broadcasts.
                        string callingClientIP = IPAddress.Parse(((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString()).ToString();
                        int callingClientPort = ((IPEndPoint)client.Client.RemoteEndPoint).Port;

                        // Broadcasts are skipped when the reply starts with "err".
                        if (response[0].Substring(0,3) != "err")
                        {
                            for (int i = 0; i < this._tcpHandler._registeredClient.Count; i++)
                            {
                                if (callingClientIP != _tcpHandler._registeredClient[i]._ipAddr ||
                                    callingClientPort != _tcpHandler._registeredClient[i]._port)
                                {
                                    for (int j = 1; j < response.Count; j++)
                                    {
                                        SendServerCallBack(response[j], _tcpHandler._registeredClient[i]._ipAddr,
                                            _tcpHandler._registeredClient[i]._port);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLine("{0} TCPServer Exception caught.", e);
            }
        }
        /// <summary>
        /// Each message opens its own MMTCPClient to the given address and port.
        /// </summary>
        private void SendServerCallBack(string cmd, string ipAddr, int port)
        {
            new MMTCPClient(ipAddr, port).Send(cmd, false);
        }
    }

    /// <summary>
    /// Address and port pair that ExecuteCallback compares with the caller and that broadcasts and
    /// Stop send to.
    /// </summary>
    public class RegisteredClient
    {
        public string _ipAddr;
        public int _port;
    }
}
