// Stand-in for the WebSocketSharp client library, written from ZalmeRex's calls (NxWallClient,
// NxScreenClient): a WebSocket client with custom handshake headers, events for messages, errors
// and close, handing the connection on to System.Net.WebSockets.ClientWebSocket. Only the members
// ZalmeRex calls are here. Mono's ClientWebSocket takes neither a certificate callback nor TLS
// versions for wss://, so this class makes the TLS connection itself (SslStream with the
// SslConfiguration) and lets ClientWebSocket speak through it over a loopback relay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;

namespace WebSocketSharp
{
    /// <summary>TLS settings of a client connection (wss://).</summary>
    public class ClientSslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; } = SslProtocols.Tls12;
        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
    }

    /// <summary>A message received: a text frame (Data) or a binary frame (RawData).</summary>
    public class MessageEventArgs : EventArgs
    {
        private readonly bool _text;

        internal MessageEventArgs(bool text, byte[] rawData)
        {
            _text = text;
            RawData = rawData;
        }

        public bool IsText { get { return _text; } }
        public bool IsBinary { get { return !_text; } }
        public byte[] RawData { get; }
        public string Data { get { return Encoding.UTF8.GetString(RawData); } }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }

    /// <summary>The close status code (1000 normal, 1006 connection lost) and the peer's reason.</summary>
    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; }
        public string Reason { get; }
    }

    /// <summary>
    /// A client connection. Connect blocks until the handshake is done or has failed (a failure is
    /// reported through OnError and OnClose, and IsAlive stays false); messages then arrive on a
    /// reader thread of this object.
    /// </summary>
    public class WebSocket : IDisposable
    {
        private const ushort CloseAbnormal = 1006;
        private const ushort CloseNoStatus = 1005;

        private readonly Uri _uri;
        private readonly object _sync = new object();
        private ClientWebSocket _client;
        private Thread _reader;
        private int _closeRaised;
        private NetworkCredential _credentials;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
            SslConfiguration = new ClientSslConfiguration();
        }

        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        public ClientSslConfiguration SslConfiguration { get; }

        /// <summary>Headers added to the handshake request; they replace a header of the same name.</summary>
        public IEnumerable<KeyValuePair<string, string>> CustomHeaders { get; set; }

        public bool IsAlive
        {
            get
            {
                ClientWebSocket client = _client;
                return client != null && client.State == WebSocketState.Open;
            }
        }

        /// <summary>
        /// The Basic credentials go with the handshake (preAuth: every caller passes true).
        /// </summary>
        public void SetCredentials(string username, string password, bool preAuth)
        {
            _credentials = new NetworkCredential(username, password ?? "");
        }

        public void Connect()
        {
            lock (_sync)
            {
                if (IsAlive)
                {
                    return;
                }
                ClientWebSocket client = new ClientWebSocket();
                SetOptions(client.Options);
                try
                {
                    Uri target = _uri;
                    if (_uri.Scheme == "wss")
                    {
                        target = StartTlsRelay();
                        client.Options.SetRequestHeader("Host", _uri.Authority);
                    }
                    client.ConnectAsync(target, CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    client.Dispose();
                    RaiseError("Connect to " + _uri + " failed: " + ex.Message, ex);
                    _closeRaised = 0;
                    RaiseClose(CloseAbnormal, ex.Message);
                    return;
                }
                _client = client;
                _closeRaised = 0;
                _reader = new Thread(() => Receive(client)) { IsBackground = true, Name = "WebSocket " + _uri.Host };
                _reader.Start();
            }
        }

        /// <summary>Sends a normal close and waits for the reader to end.</summary>
        public void Close()
        {
            lock (_sync)
            {
                ClientWebSocket client = _client;
                if (client == null)
                {
                    return;
                }
                try
                {
                    if (client.State == WebSocketState.Open)
                    {
                        using (CancellationTokenSource cts = new CancellationTokenSource(5000))
                        {
                            client.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cts.Token).GetAwaiter().GetResult();
                        }
                    }
                }
                catch (Exception)
                {
                    client.Abort();
                }
                if (_reader != null && _reader != Thread.CurrentThread && !_reader.Join(5000))
                {
                    client.Abort();
                }
                RaiseClose((ushort)(client.CloseStatus ?? (WebSocketCloseStatus)CloseNoStatus), client.CloseStatusDescription ?? "");
            }
        }

        public void Dispose()
        {
            Close();
            lock (_sync)
            {
                if (_client != null)
                {
                    _client.Dispose();
                    _client = null;
                }
            }
        }

        private void SetOptions(ClientWebSocketOptions options)
        {
            if (_credentials != null)
            {
                string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(_credentials.UserName + ":" + _credentials.Password));
                options.SetRequestHeader("Authorization", "Basic " + basic);
            }
            if (CustomHeaders != null)
            {
                foreach (KeyValuePair<string, string> header in CustomHeaders)
                {
                    options.SetRequestHeader(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// Opens the TLS connection to the server, checked by the SslConfiguration, and returns the
        /// ws:// address of a one-connection loopback relay to it.
        /// </summary>
        private Uri StartTlsRelay()
        {
            TcpClient server = new TcpClient(_uri.Host, _uri.Port);
            SslStream tls = new SslStream(server.GetStream(), false, SslConfiguration.ServerCertificateValidationCallback);
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            try
            {
                tls.AuthenticateAsClient(_uri.Host, null, SslConfiguration.EnabledSslProtocols, false);
                relay.Start();
            }
            catch (Exception)
            {
                tls.Dispose();
                server.Close();
                throw;
            }
            Thread accept = new Thread(() =>
            {
                try
                {
                    using (TcpClient local = relay.AcceptTcpClient())
                    using (server)
                    using (tls)
                    {
                        NetworkStream plain = local.GetStream();
                        // Either side ending closes the other, which ends the other direction.
                        Thread up = new Thread(() => { Pump(plain, tls); server.Close(); }) { IsBackground = true };
                        up.Start();
                        Pump(tls, plain);
                        local.Close();
                        up.Join(5000);
                    }
                }
                catch (Exception)
                {
                    tls.Dispose();
                    server.Close();
                }
                finally
                {
                    relay.Stop();
                }
            }) { IsBackground = true, Name = "WebSocket TLS " + _uri.Host };
            accept.Start();
            return new UriBuilder(_uri) { Scheme = "ws", Host = "127.0.0.1", Port = ((IPEndPoint)relay.LocalEndpoint).Port }.Uri;
        }

        /// <summary>Copies one direction of the relay until that side ends.</summary>
        private static void Pump(Stream from, Stream to)
        {
            byte[] buffer = new byte[16384];
            try
            {
                int read;
                while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, read);
                    to.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Reads frames until the peer closes or the connection drops; joins fragments into one message.</summary>
        private void Receive(ClientWebSocket client)
        {
            byte[] buffer = new byte[16384];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result;
                try
                {
                    result = client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    if (client.State != WebSocketState.Closed && client.State != WebSocketState.Aborted)
                    {
                        RaiseError(ex.Message, ex);
                    }
                    client.Abort();
                    RaiseClose(CloseAbnormal, ex.Message);
                    return;
                }
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    try
                    {
                        if (client.State == WebSocketState.CloseReceived)
                        {
                            client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    RaiseClose((ushort)(result.CloseStatus ?? (WebSocketCloseStatus)CloseNoStatus), result.CloseStatusDescription ?? "");
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    MessageEventArgs args = new MessageEventArgs(result.MessageType == WebSocketMessageType.Text, message.ToArray());
                    message.SetLength(0);
                    try
                    {
                        OnMessage?.Invoke(this, args);
                    }
                    catch (Exception ex)
                    {
                        RaiseError("OnMessage handler: " + ex.Message, ex);
                    }
                }
            }
        }

        private void RaiseError(string message, Exception exception)
        {
            try
            {
                OnError?.Invoke(this, new ErrorEventArgs(message, exception));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>OnClose is raised once per connection.</summary>
        private void RaiseClose(ushort code, string reason)
        {
            if (Interlocked.Exchange(ref _closeRaised, 1) != 0)
            {
                return;
            }
            try
            {
                OnClose?.Invoke(this, new CloseEventArgs(code, reason));
            }
            catch (Exception)
            {
            }
        }
    }
}
