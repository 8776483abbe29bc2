using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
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

        /// <summary>Ends the server and what it started (websockify).</summary>
        static void End(Process p)
        {
            Process.Start("pkill", "-KILL -P " + p.Id).WaitForExit();
            if (!p.HasExited) p.Kill();
            p.WaitForExit();
        }

        /// <summary>Shows a borderless window of one colour with a text box over the rectangle.</summary>
        static Form Show(Rectangle bounds, Color colour)
        {
            Form form = null;
            var shown = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = bounds, BackColor = colour, TopMost = true };
                form.Controls.Add(new TextBox { Location = new Point(0, 0), Width = 100 });
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.Wait(20000), "test window not shown");
            Thread.Sleep(500);
            return form;
        }

        static void Close(Form form) => form.Invoke(new Action(form.Close));

        [Fact]
        public void ClientGetsTheScreenSizeAndAFrameOfIt()
        {
            var bounds = new Rectangle(300, 200, 160, 120);
            Form form = Show(bounds, Color.FromArgb(30, 144, 200));
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {bounds.X} {bounds.Y} {bounds.Width} {bounds.Height} 100 0");
            try
            {
                using (var vnc = RfbClient.Connect(port))
                {
                    Assert.Equal(bounds.Size, vnc.Size);
                    vnc.SetPixelFormatRgbx();       // as noVNC asks: bytes red, green, blue, unused
                    byte[] frame = vnc.RequestFrame(false);
                    Assert.Equal(bounds.Width * bounds.Height * 4, frame.Length);
                    int centre = (bounds.Height / 2 * bounds.Width + bounds.Width / 2) * 4;
                    Assert.Equal(new byte[] { 30, 144, 200 }, new[] { frame[centre], frame[centre + 1], frame[centre + 2] });
                }
            }
            finally
            {
                End(p);
                Close(form);
            }
        }

        [Fact]
        public void PointerAndKeyEventsReachTheScreen()
        {
            var bounds = new Rectangle(500, 400, 200, 100);
            Form form = Show(bounds, Color.White);
            var box = (TextBox)form.Controls[0];
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {bounds.X} {bounds.Y} {bounds.Width} {bounds.Height} 100 0");
            try
            {
                using (var vnc = RfbClient.Connect(port))
                {
                    vnc.Pointer(10, 8, 1);              // click into the text box
                    vnc.Pointer(10, 8, 0);
                    Assert.True(SpinWait.SpinUntil(() => Cursor.Position == new Point(bounds.X + 10, bounds.Y + 8), 5000), "pointer at " + Cursor.Position);
                    Thread.Sleep(500);
                    vnc.Key(0x71, true);                // keysym 'q'
                    vnc.Key(0x71, false);
                    Assert.True(SpinWait.SpinUntil(() => (string)form.Invoke(new Func<string>(() => box.Text)) == "q", 5000), "text box holds '" + box.Text + "'");
                }
            }
            finally
            {
                End(p);
                Close(form);
            }
        }

        [Theory]
        [InlineData("0 0 x 240", 1920, 240)]             // a bad argument keeps its default, the others apply
        [InlineData("0 0 320 -", 320, 1080)]
        public void ABadArgumentTakesItsDefault(string rectangle, int width, int height)
        {
            int port = FreePort();
            Process p = Start($"{port} {FreePort()} {rectangle} 100 0");
            try
            {
                using (var vnc = RfbClient.Connect(port))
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
            using (var vnc = RfbClient.Connect(port))
            {
                program.GetMethod("DisplayChangedCallback", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, EventArgs.Empty });
                Assert.Same(main, await Task.WhenAny(main, Task.Delay(30000)));
                Assert.Equal(102, await main);
            }
        }
    }

    /// <summary>A small RFB 3.8 viewer: no authentication, Raw rectangles.</summary>
    sealed class RfbClient : IDisposable
    {
        readonly TcpClient _client;
        readonly NetworkStream _stream;
        int _bytesPerPixel = 4;

        public Size Size { get; private set; }

        RfbClient(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            _stream.ReadTimeout = 20000;
        }

        /// <summary>Connects (retrying while the server starts) and goes through the handshake.</summary>
        public static RfbClient Connect(int port)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    var rfb = new RfbClient(client);
                    rfb.Handshake();
                    return rfb;
                }
                catch (SocketException) when (watch.ElapsedMilliseconds < 30000)
                {
                    client.Close();
                    Thread.Sleep(250);
                }
            }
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

        public void Dispose() => _client.Close();
    }
}
