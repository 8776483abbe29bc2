/*
 * Tests the MMTCPServer and MMTCPClient pair over loopback. Each test gives a handler to Ask,
 * which starts a server on it and sends one command through a client. Ask keeps retrying until the
 * reply does not start with "error=". The assertions show that the first string of the handler's
 * list goes back to the caller and a later string goes to each registered callback client. Each
 * test stops its server in finally.
 */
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
            /// <summary>
            /// Commands in the order they arrived; the test reads this list after Ask has returned.
            /// </summary>
            public readonly List<string> Received = new List<string>();

            public override List<string> HandleTCPCommand(string inCmd)
            {
                lock (Received)
                    Received.Add(inCmd);
                // Count is read after the lock is released, so a single command gives "id=1\r\n".
                // The second entry is the exact text the callback listener must read.
                return new List<string> { $"id={Received.Count}\r\n", $"event {inCmd}" };
            }
        }

        /// <summary> Answers every command with one fixed reply. </summary>
        class ReplyHandler : MMTCPServerHandler
        {
            readonly string _reply;

            public ReplyHandler(string reply) => _reply = reply;

            public override List<string> HandleTCPCommand(string inCmd) => new List<string> { _reply };
        }

        /// <summary> Starts a server on the handler, again while another run takes its port, and sends it the command. </summary>
        static string Ask(MMTCPServerHandler handler, ref MMTCPServer server, string command)
        {
            // The server takes the first free port from 27015; another run may take it first.
            Stopwatch sw = Stopwatch.StartNew();
            // Tries for up to 20 s with a 200 ms pause each round, so about a hundred attempts at
            // most.
            while (sw.ElapsedMilliseconds < 20000)
            {
                // A new server is made only when there is none or the last one is not listening. A
                // listening server is reused across rounds.
                if (server == null || !server._bListening)
                    server = new MMTCPServer(handler);
                Thread.Sleep(200);
                string r = new MMTCPClient("127.0.0.1", server._port).Send(command, true);
                // A reply starting with "error=" just leads to another round.
                if (!r.StartsWith("error="))
                    return r;
            }
            // Null makes the caller's Assert.Equal fail.
            return null;
        }

        [Fact]
        public void Reply_longer_than_a_read_with_characters_across_reads_comes_whole()
        {
            string text = "x" + new string('\u00e9', 300) + "\r\n";
            MMTCPServer server = null;
            try
            {
                Assert.Equal(text, Ask(new ReplyHandler(text), ref server, "-INFO=-desktop"));
            }
            finally
            {
                server?.Stop();
            }
        }

        [Fact]
        public void Client_command_is_answered_and_passed_on_to_the_callback_client()
        {
            TcpListener callback = new TcpListener(IPAddress.Loopback, 0);
            callback.Start();
            EchoHandler handler = new EchoHandler();
            // Registering the listener's port is what makes the server forward the handler's later
            // strings to it.
            handler._registeredClient.Add(new RegisteredClient { _ipAddr = "127.0.0.1", _port = ((IPEndPoint)callback.LocalEndpoint).Port });
            MMTCPServer server = null;
            try
            {
                Assert.Equal("id=1\r\n", Ask(handler, ref server, "-INFO=-desktop"));
                Assert.Equal(new[] { "-INFO=-desktop" }, handler.Received.ToArray());
                callback.Server.ReceiveTimeout = 10000;
                using (TcpClient c = callback.AcceptTcpClient())
                using (StreamReader sr = new StreamReader(c.GetStream()))
                {
                    // ReadToEnd returns only when the server closes the callback connection, and
                    // the text must be the handler's second string with nothing added.
                    Assert.Equal("event -INFO=-desktop", sr.ReadToEnd());
                }
            }
            finally
            {
                // The server is stopped before the listener so that its port is released even when
                // an assertion fails.
                server?.Stop();
                callback.Stop();
            }
        }
    }
}
