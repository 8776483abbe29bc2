using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ELLEDEX.COMMON;
using Xunit;

namespace ELLEDEX.Tests
{
    public class MMTCPTests
    {
        /// <summary> Answers "id=N" to the caller and hands "event N" to the callback clients. </summary>
        class EchoHandler : MMTCPServerHandler
        {
            public readonly List<string> Received = new List<string>();

            public override List<string> HandleTCPCommand(string inCmd)
            {
                // The handler can be called from server threads.
                lock (Received)
                    Received.Add(inCmd);
                // The first string is the reply to the caller. The rest go to the registered
                // callback clients.
                return new List<string> { $"id={Received.Count}\r\n", $"event {inCmd}" };
            }
        }

        [Fact]
        public void Client_command_is_answered_and_passed_on_to_the_callback_client()
        {
            // Port 0 lets the system pick a free port for the callback listener.
            TcpListener callback = new TcpListener(IPAddress.Loopback, 0);
            callback.Start();
            EchoHandler handler = new EchoHandler();
            handler._registeredClient.Add(new RegisteredClient { _ipAddr = "127.0.0.1", _port = ((IPEndPoint)callback.LocalEndpoint).Port });
            MMTCPServer server = null;
            try
            {
                // The server takes the first free port from 27015; another run may take it first.
                string reply = null;
                Stopwatch sw = Stopwatch.StartNew();
                while (reply == null && sw.ElapsedMilliseconds < 20000)
                {
                    // A server that failed to bind is replaced, and the attempt repeats for up to
                    // 20 s.
                    if (server == null || !server._bListening)
                        server = new MMTCPServer(handler);
                    Thread.Sleep(200);
                    string r = new MMTCPClient("127.0.0.1", server._port).Send("-INFO=-desktop", true);
                    // An "error=" reply means no server answered yet.
                    if (!r.StartsWith("error="))
                        reply = r;
                }

                Assert.Equal("id=1\r\n", reply);
                Assert.Equal(new[] { "-INFO=-desktop" }, handler.Received.ToArray());
                callback.Server.ReceiveTimeout = 10000;
                using (TcpClient c = callback.AcceptTcpClient())
                using (StreamReader sr = new StreamReader(c.GetStream()))
                {
                    // ReadToEnd returns only once the server closes the callback connection, so
                    // the event must arrive alone.
                    Assert.Equal("event -INFO=-desktop", sr.ReadToEnd());
                }
            }
            finally
            {
                server?.Stop();
                callback.Stop();
            }
        }
    }
}
