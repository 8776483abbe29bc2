// Stand-in for the RemoteViewing VNC server (not served here), written from BBVNCServer's use of
// it and the RFB protocol (version 3.8): a managed server with
// security type None and the Raw encoding. Each client gets the framebuffer source's captures on
// its FramebufferUpdateRequests (an incremental request is answered once the requested area has
// changed, with the band of rows that changed) in the pixel format the client sets; its pointer
// and key events go to the remote controller and keyboard.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using RemoteViewing.Vnc;

namespace RemoteViewing.LibVnc
{
    public class LibVncServer : IVncServer
    {
        private readonly IVncFramebufferSource _source;
        private readonly IVncRemoteKeyboard _keyboard;
        private readonly IVncRemoteController _controller;
        private readonly ILogger _logger;
        private readonly object _captureLock = new object();
        private readonly List<VncSession> _sessions = new List<VncSession>();
        private TcpListener _listener;
        private volatile bool _running;

        public LibVncServer(IVncFramebufferSource source, IVncRemoteKeyboard keyboard, IVncRemoteController controller, ILogger<LibVncServer> logger)
        {
            _source = source;
            _keyboard = keyboard;
            _controller = controller;
            _logger = logger;
        }

        public void Start(IPEndPoint endPoint)
        {
            _running = true;
            _listener = new TcpListener(endPoint);
            _listener.Start();
            _logger.LogInformation("VNC server listening on {EndPoint}", endPoint);
            new Thread(AcceptLoop) { IsBackground = true, Name = "VNC accept" }.Start();
        }

        public void Stop()
        {
            _running = false;
            _listener?.Stop();
            lock (_sessions)
            {
                foreach (var session in _sessions.ToArray()) session.Close();
            }
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                try
                {
                    Open(_listener.AcceptTcpClient());
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    if (_running) _logger.LogWarning("VNC accept failed: {Message}", e.Message);
                }
            }
        }

        private void Open(TcpClient client)
        {
            client.NoDelay = true;
            var session = new VncSession(this, client);
            lock (_sessions) _sessions.Add(session);
            _logger.LogInformation("VNC client {Client} connected", client.Client.RemoteEndPoint);
            new Thread(session.Run) { IsBackground = true, Name = "VNC session" }.Start();
        }

        internal VncFramebuffer Capture()
        {
            lock (_captureLock) return _source.Capture();
        }

        internal void Closed(VncSession session, Exception error)
        {
            lock (_sessions) _sessions.Remove(session);
            if (error == null || error is IOException || error is SocketException || error is ObjectDisposedException || error is EndOfStreamException)
                _logger.LogInformation("VNC client disconnected");
            else
                _logger.LogWarning("VNC client dropped: {Error}", error);
        }

        internal void Pointer(int x, int y, int buttons)
        {
            try { _controller.HandleTouchEvent(this, new PointerChangedEventArgs(x, y, buttons)); }
            catch (Exception e) { _logger.LogWarning("Pointer event failed: {Message}", e.Message); }
        }

        internal void Key(int keysym, bool pressed)
        {
            try { _keyboard.HandleKeyEvent(this, new KeyChangedEventArgs(keysym, pressed)); }
            catch (Exception e) { _logger.LogWarning("Key event failed: {Message}", e.Message); }
        }
    }

    /// <summary>An RFB pixel format: how many bits a pixel has and where red, green and blue lie in it.</summary>
    internal sealed class RfbPixelFormat
    {
        public int BitsPerPixel = 32, Depth = 24, RedMax = 255, GreenMax = 255, BlueMax = 255, RedShift = 16, GreenShift = 8, BlueShift = 0;
        public bool BigEndian, TrueColour = true;

        // The captured pixels are bytes blue, green, red, unused: a little-endian 0x00RRGGBB.
        public bool IsNative => BitsPerPixel == 32 && !BigEndian && RedMax == 255 && GreenMax == 255 && BlueMax == 255
                                && RedShift == 16 && GreenShift == 8 && BlueShift == 0;

        public static RfbPixelFormat Read(byte[] b)
        {
            return new RfbPixelFormat
            {
                BitsPerPixel = b[0], Depth = b[1], BigEndian = b[2] != 0, TrueColour = b[3] != 0,
                RedMax = b[4] << 8 | b[5], GreenMax = b[6] << 8 | b[7], BlueMax = b[8] << 8 | b[9],
                RedShift = b[10], GreenShift = b[11], BlueShift = b[12],
            };
        }

        public byte[] ToBytes()
        {
            return new byte[]
            {
                (byte)BitsPerPixel, (byte)Depth, (byte)(BigEndian ? 1 : 0), (byte)(TrueColour ? 1 : 0),
                (byte)(RedMax >> 8), (byte)RedMax, (byte)(GreenMax >> 8), (byte)GreenMax, (byte)(BlueMax >> 8), (byte)BlueMax,
                (byte)RedShift, (byte)GreenShift, (byte)BlueShift, 0, 0, 0,
            };
        }

        private static uint[] Table(int max, int shift)
        {
            var table = new uint[256];
            for (int i = 0; i < 256; i++) table[i] = (uint)((i * max + 127) / 255) << shift;
            return table;
        }

        /// <summary>Writes a rectangle of native pixels in this format.</summary>
        public int Convert(byte[] src, int stride, Rectangle r, byte[] dst, int offset)
        {
            int bytes = BitsPerPixel / 8;
            if (IsNative)
            {
                for (int y = r.Top; y < r.Bottom; y++, offset += r.Width * 4)
                    Buffer.BlockCopy(src, y * stride + r.Left * 4, dst, offset, r.Width * 4);
                return offset;
            }

            uint[] red = Table(RedMax, RedShift), green = Table(GreenMax, GreenShift), blue = Table(BlueMax, BlueShift);
            for (int y = r.Top; y < r.Bottom; y++)
            {
                for (int i = y * stride + r.Left * 4, end = i + r.Width * 4; i < end; i += 4)
                {
                    uint v = blue[src[i]] | green[src[i + 1]] | red[src[i + 2]];
                    for (int k = 0; k < bytes; k++)
                        dst[offset++] = (byte)(v >> (8 * (BigEndian ? bytes - 1 - k : k)));
                }
            }
            return offset;
        }
    }

    /// <summary>One connected viewer: the handshake, then a reader of client messages and a sender of updates.</summary>
    internal sealed class VncSession
    {
        private const int PollMilliseconds = 100;

        private readonly LibVncServer _server;
        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly object _sync = new object();
        private RfbPixelFormat _format = new RfbPixelFormat();
        private Rectangle? _pending;        // area the client asked for and has not had yet
        private bool _pendingFull;          // some of it was asked non-incrementally
        private volatile bool _closed;
        private int _width, _height;
        private byte[] _sent;               // the pixels the client holds, native format
        private byte[] _message = new byte[0];

        public VncSession(LibVncServer server, TcpClient client)
        {
            _server = server;
            _client = client;
            _stream = client.GetStream();
        }

        public void Run()
        {
            Exception error = null;
            try
            {
                Handshake();
                new Thread(ReadMessages) { IsBackground = true, Name = "VNC reader" }.Start();
                SendUpdates();
            }
            catch (Exception e)
            {
                error = e;
            }
            Close();
            _server.Closed(this, error);
        }

        public void Close()
        {
            lock (_sync)
            {
                _closed = true;
                Monitor.PulseAll(_sync);
            }
            _client.Close();
        }

        private void Handshake()
        {
            Write(Encoding.ASCII.GetBytes("RFB 003.008\n"));
            string version = Encoding.ASCII.GetString(ReadBytes(12));
            // Only the RFB 3.8 greeting is accepted, and other clients are dropped; libvncserver
            // also serves 3.3 and 3.7 clients.
            if (version != "RFB 003.008\n")
                throw new InvalidDataException("Not an RFB 3.8 client: " + version.Trim());

            Write(new byte[] { 1, 1 });                     // one security type: None
            int chosen = _stream.ReadByte();
            if (chosen != 1)
            {
                WriteFailure("Security type None only");
                throw new InvalidDataException("Client chose security type " + chosen);
            }
            Write(new byte[] { 0, 0, 0, 0 });               // SecurityResult OK

            ReadBytes(1);                                   // ClientInit: every client shares the screen
            VncFramebuffer fb = _server.Capture();
            _width = fb.Width;
            _height = fb.Height;
            byte[] name = Encoding.UTF8.GetBytes(fb.Name ?? "");
            var init = new MemoryStream();
            init.Write(new byte[] { (byte)(_width >> 8), (byte)_width, (byte)(_height >> 8), (byte)_height }, 0, 4);
            init.Write(_format.ToBytes(), 0, 16);
            init.Write(BigEndian32(name.Length), 0, 4);
            init.Write(name, 0, name.Length);
            Write(init.ToArray());
        }

        private void WriteFailure(string reason)
        {
            byte[] text = Encoding.ASCII.GetBytes(reason);
            Write(new byte[] { 0, 0, 0, 1 });
            Write(BigEndian32(text.Length));
            Write(text);
        }

        private void ReadMessages()
        {
            try
            {
                while (!_closed)
                {
                    int type = _stream.ReadByte();
                    switch (type)
                    {
                        case 0:     // SetPixelFormat
                            ReadBytes(3);
                            var format = RfbPixelFormat.Read(ReadBytes(16));
                            lock (_sync) _format = format;
                            break;
                        // The client's encoding list is read and dropped, and every update goes
                        // out as Raw; libvncserver picks the best encoding the client lists, such
                        // as Tight or ZRLE.
                        case 2:     // SetEncodings: Raw is always sent
                            ReadBytes(1);
                            ReadBytes(4 * ReadU16());
                            break;
                        case 3:     // FramebufferUpdateRequest
                            bool incremental = ReadBytes(1)[0] != 0;
                            var area = new Rectangle(ReadU16(), ReadU16(), ReadU16(), ReadU16());
                            lock (_sync)
                            {
                                _pending = _pending.HasValue ? Rectangle.Union(_pending.Value, area) : area;
                                _pendingFull |= !incremental;
                                Monitor.PulseAll(_sync);
                            }
                            break;
                        case 4:     // KeyEvent
                            bool down = ReadBytes(1)[0] != 0;
                            ReadBytes(2);
                            _server.Key((int)ReadU32(), down);
                            break;
                        case 5:     // PointerEvent
                            int buttons = ReadBytes(1)[0];
                            int x = ReadU16();
                            _server.Pointer(x, ReadU16(), buttons);
                            break;
                        // Clipboard text from the client is read and dropped; libvncserver passes
                        // it to its setXCutText hook.
                        case 6:     // ClientCutText: not used
                            ReadBytes(3);
                            for (long left = ReadU32(); left > 0; left -= 4096) ReadBytes((int)Math.Min(left, 4096));
                            break;
                        case -1:
                            throw new EndOfStreamException();
                        default:
                            throw new InvalidDataException("Unknown client message " + type);
                    }
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void SendUpdates()
        {
            while (true)
            {
                Rectangle area;
                bool full;
                RfbPixelFormat format;
                lock (_sync)
                {
                    while (!_pending.HasValue && !_closed) Monitor.Wait(_sync);
                    if (_closed) return;
                    area = _pending.Value;
                    full = _pendingFull;
                    format = _format;
                    _pending = null;
                    _pendingFull = false;
                }

                VncFramebuffer fb = _server.Capture();
                area.Intersect(new Rectangle(0, 0, Math.Min(_width, fb.Width), Math.Min(_height, fb.Height)));
                Rectangle send = full || _sent == null ? area : ChangedRows(fb, area);
                if (send.IsEmpty && !full)
                {
                    // Nothing new: keep the request and look again shortly (or on a new request).
                    lock (_sync)
                    {
                        _pending = _pending.HasValue ? Rectangle.Union(_pending.Value, area) : area;
                        if (!_closed) Monitor.Wait(_sync, PollMilliseconds);
                    }
                    continue;
                }

                SendRectangle(fb, send, format);
                if (_sent == null) _sent = new byte[_width * _height * 4];
                for (int y = send.Top; y < send.Bottom; y++)
                    Buffer.BlockCopy(fb.Buffer, y * fb.Stride + send.Left * 4, _sent, y * _width * 4 + send.Left * 4, send.Width * 4);
            }
        }

        /// <summary>The rows of the area whose pixels differ from what the client holds.</summary>
        private Rectangle ChangedRows(VncFramebuffer fb, Rectangle area)
        {
            int top = -1, bottom = -1;
            for (int y = area.Top; y < area.Bottom; y++)
            {
                int a = y * fb.Stride + area.Left * 4, b = y * _width * 4 + area.Left * 4, n = area.Width * 4;
                for (int i = 0; i < n; i++)
                {
                    if (fb.Buffer[a + i] != _sent[b + i])
                    {
                        if (top < 0) top = y;
                        bottom = y + 1;
                        break;
                    }
                }
            }
            return top < 0 ? Rectangle.Empty : new Rectangle(area.Left, top, area.Width, bottom - top);
        }

        /// <summary>FramebufferUpdate with one Raw rectangle (none for an empty area).</summary>
        private void SendRectangle(VncFramebuffer fb, Rectangle r, RfbPixelFormat format)
        {
            int rects = r.Width > 0 && r.Height > 0 ? 1 : 0;
            int length = 4 + rects * (12 + r.Width * r.Height * format.BitsPerPixel / 8);
            if (_message.Length < length) _message = new byte[length];
            byte[] m = _message;
            m[0] = 0; m[1] = 0; m[2] = 0; m[3] = (byte)rects;
            if (rects == 1)
            {
                PutU16(m, 4, r.X); PutU16(m, 6, r.Y); PutU16(m, 8, r.Width); PutU16(m, 10, r.Height);
                m[12] = m[13] = m[14] = m[15] = 0;          // encoding 0: Raw
                format.Convert(fb.Buffer, fb.Stride, r, m, 16);
            }
            _stream.Write(m, 0, length);
        }

        private void Write(byte[] data) => _stream.Write(data, 0, data.Length);

        private byte[] ReadBytes(int count)
        {
            var data = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = _stream.Read(data, done, count - done);
                if (n <= 0) throw new EndOfStreamException();
                done += n;
            }
            return data;
        }

        private int ReadU16()
        {
            byte[] b = ReadBytes(2);
            return b[0] << 8 | b[1];
        }

        private uint ReadU32()
        {
            byte[] b = ReadBytes(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static byte[] BigEndian32(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static void PutU16(byte[] m, int at, int v)
        {
            m[at] = (byte)(v >> 8);
            m[at + 1] = (byte)v;
        }
    }
}
