using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Xunit;

// One BBVNCServer runs at a time from one folder (it holds a lock file next to its executable).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BBVNCServer.Tests
{
    public class BBVNCServerTests
    {
        static string Exe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BBVNCServer.exe");

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts BBVNCServer as LantaTec does: "portVNC portSOCKET x y w h scale debug".</summary>
        static Process Start(string args)
        {
            return Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false });
        }

        /// <summary>Ends a process started here and what it started (BBVNCServer, websockify).</summary>
        static void End(Process p)
        {
            foreach (int child in Pgrep("-P " + p.Id))
            {
                try { End(Process.GetProcessById(child)); } catch (ArgumentException) { }
            }
            try { p.Kill(); } catch (InvalidOperationException) { }
            p.WaitForExit();
        }

        /// <summary>The ids of the processes pgrep finds.</summary>
        static int[] Pgrep(string args)
        {
            var pgrep = Process.Start(new ProcessStartInfo("pgrep", args) { UseShellExecute = false, RedirectStandardOutput = true });
            return pgrep.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        /// <summary>Shows a window of one colour over the rectangle (xmessage, in its own process).</summary>
        static Process Show(Rectangle bounds, Color colour)
        {
            string title = "bbvnc-" + Guid.NewGuid().ToString("N"), rgb = $"#{colour.R:x2}{colour.G:x2}{colour.B:x2}";
            var window = Process.Start(new ProcessStartInfo("xmessage", $"-title {title} -geometry {bounds.Width}x{bounds.Height}+{bounds.X}+{bounds.Y} " +
                $"-xrm \"*background: {rgb}\" -xrm \"*foreground: {rgb}\" -xrm \"*borderColor: {rgb}\" \" \"") { UseShellExecute = false });
            bool shown = SpinWait.SpinUntil(() =>
            {
                var info = Process.Start(new ProcessStartInfo("xwininfo", "-name " + title) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                string text = info.StandardOutput.ReadToEnd();
                info.WaitForExit();
                return text.Contains("IsViewable");
            }, 20000);
            if (!shown) End(window);
            Assert.True(shown, "test window not shown");
            Thread.Sleep(300);
            return window;
        }

        /// <summary>The viewer gets the rectangle's size and a frame whose centre has the window's colour.</summary>
        static void AssertShows(RfbClient vnc, Rectangle bounds, Color colour)
        {
            Assert.Equal(bounds.Size, vnc.Size);
            vnc.SetPixelFormatRgbx();       // as noVNC asks: bytes red, green, blue, unused
            byte[] frame = vnc.RequestFrame(false);
            Assert.Equal(bounds.Width * bounds.Height * 4, frame.Length);
            int centre = (bounds.Height / 2 * bounds.Width + bounds.Width / 2) * 4;
            Assert.Equal(new[] { colour.R, colour.G, colour.B }, new[] { frame[centre], frame[centre + 1], frame[centre + 2] });
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>The install ./build.sh made (CORE, else out/core of the repository).</summary>
        static string Core()
        {
            string core = Environment.GetEnvironmentVariable("CORE");
            if (!string.IsNullOrEmpty(core)) return core;
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Games.sln"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "out", "core");
        }

        [Fact]
        public void ClientGetsTheScreenSizeAndAFrameOfIt()
        {
            var bounds = new Rectangle(300, 200, 160, 120);
            Color colour = Color.FromArgb(30, 144, 200);
            Process window = Show(bounds, colour);
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {bounds.X} {bounds.Y} {bounds.Width} {bounds.Height} 100 0");
            try
            {
                using (var vnc = RfbClient.Connect(() => RfbClient.Tcp(port)))
                {
                    AssertShows(vnc, bounds, colour);
                }
            }
            finally
            {
                End(p);
                End(window);
            }
        }

        [Fact]
        public void OpenVncThroughLantaTecShowsTheDisplayToTheBrowser()
        {
            var bounds = new Rectangle(700, 300, 240, 180);
            Color colour = Color.FromArgb(200, 60, 90);
            Process window = Show(bounds, colour);
            var next = new Rectangle(200, 600, 320, 200);
            Color nextColour = Color.FromArgb(40, 170, 60);
            Process nextWindow = Show(next, nextColour);
            // A copy of the install: its own port, appliance id and LAN broadcast port (UDP, on 127.0.0.1),
            // KVM allowed (startup flag MM_BBVNC) and no display host.
            string core = Path.Combine(Path.GetTempPath(), "bbvnc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(core);
            var lantaTec = new Process { StartInfo = new ProcessStartInfo("dotnet", "LantaTec.dll") { WorkingDirectory = core + "/svr", UseShellExecute = false, RedirectStandardOutput = true } };
            int port = 0;
            var listening = new ManualResetEventSlim();
            lantaTec.OutputDataReceived += (s, e) =>
            {
                Match m = Regex.Match(e.Data ?? "", @"Now listening on: http://[^:]+:(\d+)");
                if (m.Success && !listening.IsSet) { port = int.Parse(m.Groups[1].Value); listening.Set(); }
            };
            try
            {
                Run("cp", $"-a \"{Core()}/svr\" \"{Core()}/vnc\" \"{core}\"");
                int broadcast;
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) broadcast = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                Run("sqlite3", $"\"{core}/svr/bb.db\" \"UPDATE config SET MM_CFG_CORE_SERVER_PORT={FreePort()}, MM_CFG_STARTUP_FLAG=2, " +
                    $"MM_CFG_APPLIANCE_GUID='{Guid.NewGuid().ToString().ToUpper()}', MM_CFG_TXT_2='127.0.0.1:{broadcast}'\"");
                lantaTec.Start();
                lantaTec.BeginOutputReadLine();
                Assert.True(listening.Wait(60000), "LantaTec is not listening");
                // The KVM page's request: the display is "x y w h scale"; then the next display.
                foreach (var (shown, shownColour) in new[] { (bounds, colour), (next, nextColour) })
                {
                    string answer = new WebClient().DownloadString($"http://127.0.0.1:{port}/Ajax/OpenVNC?id={shown.X}%20{shown.Y}%20{shown.Width}%20{shown.Height}%20100");
                    Match ws = Regex.Match(answer, "\"mmStatus\":0,.*\"mmResult\":(\\d+)");
                    Assert.True(ws.Success, answer);
                    using (var vnc = RfbClient.Connect(() => RfbClient.WebSocket(int.Parse(ws.Groups[1].Value))))
                    {
                        AssertShows(vnc, shown, shownColour);
                    }
                }
                // The first BBVNCServer has ended, and its websockify with it: one of each runs, the last started.
                int server = Assert.Single(Pgrep($"-P {lantaTec.Id} -f BBVNCServer.exe"));
                int websockify = Assert.Single(Pgrep($"-P {server} -f websockify"));
                Assert.Equal(new[] { websockify }, Pgrep("-f \"websockify --web ../svr/wwwroot/vnc 58[0-9]{2} \""));     // LantaTec's ports, from 5880
            }
            finally
            {
                try { End(lantaTec); } catch (InvalidOperationException) { }     // not started
                End(window);
                End(nextWindow);
                Directory.Delete(core, true);
            }
        }

        [Fact]
        public void PointerAndKeyEventsReachTheXServer()
        {
            var bounds = new Rectangle(500, 400, 200, 100);
            Process window = Show(bounds, Color.White);    // the click lands on this test's own window
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {bounds.X} {bounds.Y} {bounds.Width} {bounds.Height} 100 0");
            try
            {
                using (var vnc = RfbClient.Connect(() => RfbClient.Tcp(port)))
                {
                    var at = new Point(bounds.X + 10, bounds.Y + 8);
                    vnc.Pointer(10, 8, 1);              // left button down at 10,8 of the framebuffer
                    Assert.True(SpinWait.SpinUntil(() => X.Pointer(out bool left) == at && left, 5000), "pointer not at " + at + " with the left button down");
                    vnc.Pointer(10, 8, 0);
                    Assert.True(SpinWait.SpinUntil(() => X.Pointer(out bool left) == at && !left, 5000), "left button still down");
                    vnc.Key(0x71, true);                // keysym 'q'
                    Assert.True(SpinWait.SpinUntil(() => X.KeyDown(0x71), 5000), "key q not down");
                    vnc.Key(0x71, false);
                    Assert.True(SpinWait.SpinUntil(() => !X.KeyDown(0x71), 5000), "key q still down");
                }
            }
            finally
            {
                End(p);
                End(window);
            }
        }

        [Fact]
        public void AtScale50TheViewIsHalfTheRectangleAndAClickLandsOnItsScreenPoint()
        {
            var bounds = new Rectangle(400, 300, 160, 120);
            Color colour = Color.FromArgb(90, 160, 60);
            Process window = Show(bounds, colour);
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {bounds.X} {bounds.Y} {bounds.Width} {bounds.Height} 50 0");
            try
            {
                using (var vnc = RfbClient.Connect(() => RfbClient.Tcp(port)))
                {
                    AssertShows(vnc, new Rectangle(bounds.X, bounds.Y, bounds.Width / 2, bounds.Height / 2), colour);
                    var at = new Point(bounds.X + 20, bounds.Y + 16);
                    vnc.Pointer(10, 8, 1);              // left button down at 10,8 of the half-size framebuffer
                    Assert.True(SpinWait.SpinUntil(() => X.Pointer(out bool left) == at && left, 5000), "pointer not at " + at + " with the left button down");
                    vnc.Pointer(10, 8, 0);
                    Assert.True(SpinWait.SpinUntil(() => X.Pointer(out bool left) == at && !left, 5000), "left button still down");
                }
            }
            finally
            {
                End(p);
                End(window);
            }
        }

        [Theory]
        [InlineData("0 0 x 240", 1920, 240)]             // a bad argument keeps its default, the others apply
        public void ABadArgumentTakesItsDefault(string rectangle, int width, int height)
        {
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {rectangle} 100 0");
            try
            {
                using (var vnc = RfbClient.Connect(() => RfbClient.Tcp(port)))
                {
                    Assert.Equal(new Size(width, height), vnc.Size);
                }
            }
            finally
            {
                End(p);
            }
        }

        [Fact]
        public async Task ADisplayChangeEndsTheServerWithExitCode102()
        {
            // Mono raises no display-settings event; the test calls the handler Windows would.
            Type program = Assembly.LoadFrom(Exe).GetType("RemoteViewing.ServerExample.Program");
            int port = FreePort();
            var main = Task.Run(() => (int)program.GetMethod("Main").Invoke(null, new object[] { new[] { port.ToString(), FreePort().ToString(), "0", "0", "64", "48", "100", "0" } }));
            RfbClient.Tcp(port, 30000).Dispose();       // the server listens
            program.GetMethod("DisplayChangedCallback", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, EventArgs.Empty });
            Assert.Same(main, await Task.WhenAny(main, Task.Delay(30000)));
            Assert.Equal(102, await main);
        }
    }

    /// <summary>A small RFB 3.8 viewer: no authentication, Raw rectangles.</summary>
    sealed class RfbClient : IDisposable
    {
        readonly Stream _stream;
        int _bytesPerPixel = 4;

        public Size Size { get; private set; }

        RfbClient(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>Connects (retrying while the server starts) and goes through the handshake.</summary>
        public static RfbClient Connect(Func<Stream> open)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                Stream stream = null;
                try
                {
                    stream = open();
                    var rfb = new RfbClient(stream);
                    rfb.Handshake();
                    return rfb;
                }
                catch (Exception e) when ((e is IOException || e is SocketException || e is WebSocketException || e is AggregateException) && watch.ElapsedMilliseconds < 30000)
                {
                    stream?.Dispose();
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>A VNC viewer's connection (waiting up to the given time for the server to listen).</summary>
        public static Stream Tcp(int port, int waitMilliseconds = 0)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    return new NetworkStream(client.Client, true) { ReadTimeout = 20000 };
                }
                catch (SocketException) when (watch.ElapsedMilliseconds < waitMilliseconds)
                {
                    client.Close();
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>A browser's (noVNC's) connection, through websockify.</summary>
        public static Stream WebSocket(int port)
        {
            var ws = new ClientWebSocket();
            ws.Options.AddSubProtocol("binary");
            ws.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None).Wait(20000);
            return new WebSocketStream(ws);
        }

        void Handshake()
        {
            Assert.Equal("RFB 003.008\n", Encoding.ASCII.GetString(Read(12)));
            Write(Encoding.ASCII.GetBytes("RFB 003.008\n"));
            Assert.Equal(new byte[] { 1, 1 }, Read(2));     // one security type: None
            Write(new byte[] { 1 });
            Assert.Equal(0, U32(Read(4)));
            Write(new byte[] { 1 });                        // shared
            byte[] init = Read(24);
            Size = new Size(init[0] << 8 | init[1], init[2] << 8 | init[3]);
            Read(U32(init, 20));                            // desktop name
        }

        public void SetPixelFormatRgbx()
        {
            Write(new byte[] { 0, 0, 0, 0, 32, 24, 0, 1, 0, 255, 0, 255, 0, 255, 0, 8, 16, 0, 0, 0 });
        }

        public byte[] RequestFrame(bool incremental)
        {
            Write(new byte[] { 3, (byte)(incremental ? 1 : 0), 0, 0, 0, 0, (byte)(Size.Width >> 8), (byte)Size.Width, (byte)(Size.Height >> 8), (byte)Size.Height });
            byte[] header = Read(4);
            Assert.Equal(0, header[0]);                     // FramebufferUpdate
            Assert.Equal(1, header[2] << 8 | header[3]);
            byte[] rect = Read(12);
            Assert.Equal(0, U32(rect, 8));                  // Raw
            return Read((rect[4] << 8 | rect[5]) * (rect[6] << 8 | rect[7]) * _bytesPerPixel);
        }

        public void Pointer(int x, int y, int buttons) => Write(new byte[] { 5, (byte)buttons, (byte)(x >> 8), (byte)x, (byte)(y >> 8), (byte)y });

        public void Key(int keysym, bool down) => Write(new byte[] { 4, (byte)(down ? 1 : 0), 0, 0, (byte)(keysym >> 24), (byte)(keysym >> 16), (byte)(keysym >> 8), (byte)keysym });

        byte[] Read(int count)
        {
            byte[] data = new BinaryReader(_stream).ReadBytes(count);
            if (data.Length < count) throw new EndOfStreamException();
            return data;
        }

        void Write(byte[] data) => _stream.Write(data, 0, data.Length);

        static int U32(byte[] b, int at = 0) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        public void Dispose() => _stream.Dispose();
    }

    /// <summary>The binary messages of a WebSocket as a byte stream.</summary>
    sealed class WebSocketStream : Stream
    {
        readonly ClientWebSocket _ws;
        readonly byte[] _buffer = new byte[65536];
        int _at, _length;

        public WebSocketStream(ClientWebSocket ws) => _ws = ws;

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_at == _length)
            {
                var receive = _ws.ReceiveAsync(new ArraySegment<byte>(_buffer), CancellationToken.None);
                if (!receive.Wait(20000) || receive.Result.MessageType == WebSocketMessageType.Close) return 0;
                _at = 0;
                _length = receive.Result.Count;
            }
            int n = Math.Min(count, _length - _at);
            Buffer.BlockCopy(_buffer, _at, buffer, offset, n);
            _at += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count) =>
            _ws.SendAsync(new ArraySegment<byte>(buffer, offset, count), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();

        protected override void Dispose(bool disposing) => _ws.Dispose();

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }

    /// <summary>The X server's pointer and keyboard state.</summary>
    static class X
    {
        static readonly IntPtr Display = XOpenDisplay(null);

        /// <summary>Where the pointer is on the screen and whether the left button is down.</summary>
        public static Point Pointer(out bool left)
        {
            XQueryPointer(Display, XDefaultRootWindow(Display), out _, out _, out int x, out int y, out _, out _, out uint mask);
            left = (mask & 0x100) != 0;     // Button1Mask
            return new Point(x, y);
        }

        public static bool KeyDown(int keysym)
        {
            var keys = new byte[32];
            XQueryKeymap(Display, keys);
            int keycode = XKeysymToKeycode(Display, (IntPtr)keysym);
            return (keys[keycode / 8] & (1 << (keycode % 8))) != 0;
        }

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")]
        static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int x, out int y, out uint mask);
        [DllImport("libX11.so.6")]
        static extern int XQueryKeymap(IntPtr display, byte[] keys);
        [DllImport("libX11.so.6")]
        static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
    }
}
