/*
 * Drives a running BrabeMex through the BrabeMexHost fixture and checks what each job leaves
 * behind. Text commands go to its TCP port through Send, and settings messages go through
 * SendJson, where the first argument picks a blocking or a non-blocking send. Effects are read
 * back from several places: reply strings, decoder windows found by title and place, the decoder's
 * update lines, the command lines of child processes, and files under the host's App and Core
 * folders. The constructor clears all windows before each test, so every test can expect its first
 * -OPEN to answer id=1001 and the next new window 1002.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ELLEDEX.COMMON;
using MultiMedia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrabeMex.Tests
{
    /// <summary>
    /// BrabeMex's jobs through its TCP port (TCPHandlerV1) and its settings jobs (MMSettings, via
    /// -AWP_B/-AWP_NB), as the running program joins them.
    /// </summary>
    [Collection("BrabeMex")]
    public class BrabeMexTests
    {
        /// <summary>
        /// Supplies Send, SendJson, the ports, the App and Core folders, the captured registration,
        /// the output and the BrabeMex process.
        /// </summary>
        readonly BrabeMexHost _host;

        public BrabeMexTests(BrabeMexHost host)
        {
            _host = host;
            // xUnit builds a new instance for each test, so this -CLEAR runs before every test and
            // closes the windows an earlier test opened.
            _host.Send("-CLEAR");
        }

        /// <summary>
        /// Builds the reply BrabeMex gives to a failed text command: "error=0x", the status in
        /// hexadecimal, then CRLF. Bad_commands_reply_with_an_error compares whole replies with it.
        /// </summary>
        static string Error(mmStatus status) => string.Format("error=0x{0:X}\r\n", status);

        BrabeMexHost.Window DecoderWindow(string url) => BrabeMexHost.Windows().FirstOrDefault(w => w.Name == "app_decode_client " + url);

        [Fact]
        public void Registration_sends_the_real_appliance_and_keeps_the_core_settings()
        {
            // mmStatus -2 and the guid in mmMessage mark the registration message; mmResult holds
            // the appliance as a JSON string, so it is parsed a second time.
            JObject msg = _host.Registration;
            Assert.Equal(-2, (int)msg["mmStatus"]);
            Assert.Equal(BrabeMexHost.Guid, (string)msg["mmMessage"]);
            JObject real = JObject.Parse((string)msg["mmResult"]);
            Assert.Equal(BrabeMexHost.Serial, (string)real["mmAppliance"]["mmApplianceSerial"]);
            // The two region ids are the first 33 characters of the guid followed by 101 and then
            // by 102, in that order.
            Assert.Equal(new[] { BrabeMexHost.Guid.Substring(0, 33) + "101", BrabeMexHost.Guid.Substring(0, 33) + "102" },
                real["mmAppliance"]["mmRegionList"].Select(r => (string)r["mmRegionID"]));
            // The port announced at registration must be the port that Send talks to.
            Assert.Equal(_host.TcpPort, (int)real["BrabeMexPort"]);
            // DisplayListScaled must have one entry for each screen this test process sees.
            Assert.Equal(System.Windows.Forms.Screen.AllScreens.Length, real["mmLoadInfo"]["DisplayListScaled"].Count());
            Assert.Contains(real["mmSourceListLocal"], s => (string)s["mmResource"] == "rtsp://127.0.0.1:8554/cam1" && (string)s["mmSourceLabel"] == "Camera 1");
            Assert.Contains(real["mmSourceListLocal"], s => (string)s["mmResource"] == "clips/a.mp4");
            Assert.True(File.Exists(Path.Combine(_host.App, "devconfig.ini")));
        }

        [Fact]
        public void A_second_start_in_the_same_install_ends_at_once()
        {
            // Starts a second BrabeMex from the same App folder, with the same core port, guid,
            // name and serial as the running one. It has to exit by itself with code 0 within 30
            // s.
            System.Diagnostics.Process second = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(_host.App, "BrabeMex"), $"{_host.CorePort} {BrabeMexHost.Guid} {BrabeMexHost.Name} {BrabeMexHost.Serial}") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Assert.True(second.WaitForExit(30000), "the second BrabeMex still runs");
                Assert.Equal(0, second.ExitCode);
            }
            finally
            {
                // Kills the second instance when the wait failed, so it cannot outlive the test.
                if (!second.HasExited) second.Kill();
            }
        }

        [Fact]
        public void Info_desktop_gives_the_virtual_screen()
        {
            // The reply is four CRLF-ended lines; the virtual screen is expected to start at 0,0
            // and to be the host's ScreenWidth by ScreenHeight.
            Assert.Equal($"x=0\r\ny=0\r\nw={BrabeMexHost.ScreenWidth}\r\nh={BrabeMexHost.ScreenHeight}\r\n", _host.Send("-INFO=-desktop"));
        }

        [Fact]
        public void After_an_empty_command_the_next_client_is_answered()
        {
            // NorroVo's "Send Top Line Command" with a blank top line: MMTCPClient sends "" and waits
            // for the reply until its read times out (90 s).
            Assert.StartsWith("error=", new MMTCPClient("127.0.0.1", _host.TcpPort).Send("", true));
            // A new client on the same port must get a normal answer, which shows that the empty
            // command did not hold the listener.
            Assert.Equal($"x=0\r\ny=0\r\nw={BrabeMexHost.ScreenWidth}\r\nh={BrabeMexHost.ScreenHeight}\r\n", new MMTCPClient("127.0.0.1", _host.TcpPort).Send("-INFO=-desktop", true));
        }

        [Fact]
        public void Input_lists_the_local_sources()
        {
            string reply = _host.Send("-INPUT=1");
            // A configured source with a label comes back as a url line followed by a label line.
            Assert.Contains("url=rtsp://127.0.0.1:8554/cam1\r\nlabel=Camera 1\r\n", reply);
            // A source without a label gets its own url as its label.
            Assert.Contains("url=clips/a.mp4\r\nlabel=clips/a.mp4\r\n", reply);
            // Compared as one exact string, with no CRLF after it.
            Assert.Equal("a1977993-6e3a-fe06-ccc5-fe323d70d67d", _host.Send("-INPUT=setup=1"));
        }

        [Fact]
        public void Open_shows_a_decoder_window_at_the_place_and_position_moves_it()
        {
            // The URL carries user:pw, but the window is looked up without them (see
            // DecoderWindow); -OPEN answers with the new id.
            Assert.Equal("id=1001\r\n", _host.Send("-OPEN=-url=rtsp://user:pw@127.0.0.1:8554/cam1?a=1 -x=100 -y=50 -w=320 -h=240"));
            // Place is x, y, width and height, the same four numbers the -OPEN passed.
            BrabeMexHost.WaitFor(() => DecoderWindow("rtsp://127.0.0.1:8554/cam1?a=1")?.Place == new System.Drawing.Rectangle(100, 50, 320, 240), "the decoder window");

            // -POSITION answers with the id of the window it moved.
            Assert.Equal("id=1001\r\n", _host.Send("-POSITION=-id=1001 -x=200 -y=60 -w=400 -h=300"));
            BrabeMexHost.WaitFor(() => DecoderWindow("rtsp://127.0.0.1:8554/cam1?a=1")?.Place == new System.Drawing.Rectangle(200, 60, 400, 300), "the window moved");
        }

        [Fact]
        public void Window_sets_the_decoder_window_top_most()
        {
            Assert.Equal("id=1001\r\n", _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/cam2 -x=0 -y=0 -w=320 -h=240"));
            Assert.Equal("id=1001\r\n", _host.Send("-WINDOW=-id=1001 -borders=0 -top"));
            // The top-most flag is checked among the lines BrabeMex sent to the decoder, as top=1,
            // not on the screen.
            BrabeMexHost.WaitFor(() => _host.DecoderUpdates("rtsp://127.0.0.1:8554/cam2").Contains("top=1"), "top-most");
        }

        /// <summary>
        /// Play, pause, zoom, dewarp and source reach the decoder: on Linux as lines of its update file.
        /// </summary>
        [Fact]
        public void Play_pause_and_zoom_reach_the_decoder()
        {
            Assert.Equal("id=1001\r\n", _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/cam5 -x=0 -y=0 -w=320 -h=240"));
            Assert.Equal("id=1001\r\n", _host.Send("-PLAY=-id=1001 -speed=4 -start_time=5 -end_time=10"));
            Assert.Equal("id=1001\r\n", _host.Send("-PAUSE=-id=1001"));
            Assert.Equal("id=1001\r\n", _host.Send("-ZOOM=-id=1001 -l=10 -t=20 -r=60 -b=70"));
            Assert.Equal("id=1001\r\n", _host.Send("-DEWARP=-id=1001 -ceiling"));
            Assert.Equal("id=1001\r\n", _host.Send("-SOURCE=-id=1001 -aspect_ratio=0 -render=0"));
            // EndsWith allows lines written before -PLAY, such as those from -OPEN. The expected
            // tail shows each command's lines in order. -PLAY gives play, speed, reverse and the
            // two times, and -PAUSE gives play=0. -ZOOM maps l, t, r, b to zl, zt, zr, zb. -DEWARP
            // -ceiling gives se=1, its lens values and hv=1, which is index 1 of the stub's views
            // list. -SOURCE gives aspect_ratio and render.
            BrabeMexHost.WaitFor(() => _host.DecoderUpdates("rtsp://127.0.0.1:8554/cam5").EndsWith("\nplay=1\nspeed=4\nreverse=0\nstart_time=5\nend_time=10\nplay=0\nzl=10\nzt=20\nzr=60\nzb=70\n"
                + "se=1\npf=2\nfov=3.336919\nxa=0\nxab=3\nya=0.6108652\nhv=1\nfovr=0\nxc=0.5\nyc=0.5\nra=0.36\nhs=1.35\naspect_ratio=0\nrender=0\n"), "the decoder's updates");
        }

        [Fact]
        public void Child_opens_a_second_window_close_and_clear_remove_them()
        {
            _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/cam3 -x=0 -y=0 -w=320 -h=240");
            // -CHILD on window 1001 opens a second window, which takes the next id.
            Assert.Equal("id=1002\r\n", _host.Send("-CHILD=-id=1001 -x=400 -y=0 -w=200 -h=100"));
            // A child window shows its parent's source, so it has the parent's title; only its
            // place tells it apart.
            Func<bool> child = () => BrabeMexHost.Windows().Any(w => w.Name == "app_decode_client rtsp://127.0.0.1:8554/cam3" && w.Place == new System.Drawing.Rectangle(400, 0, 200, 100));
            BrabeMexHost.WaitFor(child, "the child's window");
            Assert.Equal("id=1002\r\n", _host.Send("-CLOSE=-id=1002"));
            // Closing 1002 must remove the child while leaving the parent's window open.
            BrabeMexHost.WaitFor(() => !child() && DecoderWindow("rtsp://127.0.0.1:8554/cam3") != null, "the child's window closed");
            // -CLEAR answers with the id of each window it closes; here only 1001 is left.
            Assert.Equal("id=1001\r\n", _host.Send("-CLEAR"));
            BrabeMexHost.WaitFor(() => DecoderWindow("rtsp://127.0.0.1:8554/cam3") == null, "the windows closed");
        }

        /// <summary>A page window can't take a stream in place: it is closed and a new window opens under its id.</summary>
        [Fact]
        public void Open_of_a_stream_on_a_page_window_id_opens_a_new_window()
        {
            // The core answers HTTP on CorePort, and the page window loads this /open page.
            string url = $"http://127.0.0.1:{_host.CorePort}/open";
            Assert.Equal("id=1001\r\n", _host.Send($"-OPEN=-url=browse:{url} -x=0 -y=0 -w=320 -h=240"));
            // The browse: prefix makes a page window. The test waits up to 30 s for a child
            // process whose command line holds "chromium" and the page URL.
            BrabeMexHost.WaitFor(() => _host.Children().Any(c => c.Contains("chromium") && c.Contains(url)), "the browser", 30000);
            // Reusing id 1001 with a stream URL still answers id=1001, although a new window
            // replaces the page.
            Assert.Equal("id=1001\r\n", _host.Send("-OPEN=-id=1001 -url=rtsp://127.0.0.1:8554/after -x=0 -y=0 -w=320 -h=240"));
            BrabeMexHost.WaitFor(() => DecoderWindow("rtsp://127.0.0.1:8554/after")?.Place == new System.Drawing.Rectangle(0, 0, 320, 240), "the stream's window");
        }

        [Theory]
        [InlineData("-PLAY=-id=999", mmStatus.MM_STS_ERR_CLIENT_ID)]
        [InlineData("-OPEN=-url=rtsp://127.0.0.1/x", mmStatus.MM_STS_ERR_INTERNAL)]
        [InlineData("-OPEN=-url=rtsp://127.0.0.1/x -x=0 -y=0 -w=9 -h=9 -seperateprocess=0", mmStatus.MM_STS_ERR_INIT)]
        [InlineData("-ZOOM=-id=1001 -l=80 -t=0 -r=20 -b=100", mmStatus.MM_STS_ERR_INTERNAL)]
        [InlineData("-INFO=-other", mmStatus.MM_STS_ERR_PARM)]
        [InlineData("-NOSUCHCOMMAND", mmStatus.MM_STS_ERR_INTERNAL)]
        [InlineData("-PARMS=-id=1001", mmStatus.MM_STS_ERR_NOT_SUPPORTED)]
        public void Bad_commands_reply_with_an_error(string command, mmStatus status)
        {
            // Makes sure window 1001 exists, so each case fails on its own terms: an unknown id
            // (999), an -OPEN without a place, a zoom whose left (80) lies past its right (20), or
            // an unknown -INFO option.
            _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/cam4 -x=0 -y=0 -w=320 -h=240");
            Assert.Equal(Error(status), _host.Send(command));
        }

        /// <summary>A child is saved with its parent's window handle, by which -open finds its parent again.</summary>
        [Fact]
        public void Layout_save_and_open_give_back_the_windows()
        {
            string file = Path.Combine(_host.Core, "layout.json");
            _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/left -x=10 -y=20 -w=300 -h=200");
            _host.Send("-OPEN=-url=rtsp://127.0.0.1:8554/right -x=400 -y=20 -w=300 -h=200");
            _host.Send("-CHILD=-id=1002 -x=400 -y=300 -w=200 -h=100");
            // -LAYOUT=-save answers with one id line for each window, in id order: left, right,
            // and the child of right.
            Assert.Equal("id=1001\r\nid=1002\r\nid=1003\r\n", _host.Send("-LAYOUT=-save=" + file));
            JArray saved = JArray.Parse(File.ReadAllText(file));
            // The saved Placement.Left values follow the same order: 10 for left, 400 for right,
            // and 400 for the child placed at x=400.
            Assert.Equal(new[] { 10, 400, 400 }, saved.Select(p => (int)p["Window"]["WindowParms"]["Placement"]["Left"]));

            _host.Send("-CLEAR");
            // Waits for the old windows to go, so the windows checked after -open are new ones.
            BrabeMexHost.WaitFor(() => DecoderWindow("rtsp://127.0.0.1:8554/left") == null, "the windows closed");
            // Reopening gives back the same three ids.
            Assert.Equal("id=1001\r\nid=1002\r\nid=1003\r\n", _host.Send("-LAYOUT=-open=" + file));
            // The child is looked for under right's title, because a child shows its parent's
            // source.
            BrabeMexHost.WaitFor(() => RegionTests.WindowAt("app_decode_client rtsp://127.0.0.1:8554/left", new System.Drawing.Rectangle(10, 20, 300, 200))
                                  && RegionTests.WindowAt("app_decode_client rtsp://127.0.0.1:8554/right", new System.Drawing.Rectangle(400, 20, 300, 200))
                                  && RegionTests.WindowAt("app_decode_client rtsp://127.0.0.1:8554/right", new System.Drawing.Rectangle(400, 300, 200, 100)), "the layout's windows");
        }

        /// <summary>-open gives the parts a layout file leaves out their defaults.</summary>
        [Fact]
        public void Layout_open_takes_the_defaults_for_left_out_parts()
        {
            string file = Path.Combine(_host.Core, "short.json");
            // A minimal entry: Context, Open.URL and the Window placement with its ShowState.
            // Everything else must come from the defaults.
            File.WriteAllText(file, "[{\"Context\":2,\"Open\":{\"URL\":\"rtsp://127.0.0.1:8554/short\"},\"Window\":{\"WindowParms\":{\"Placement\":{\"Left\":30,\"Top\":40,\"Right\":200,\"Bottom\":150},\"ShowState\":3}}}]");
            Assert.Equal("id=1001\r\n", _host.Send("-LAYOUT=-open=" + file));
            BrabeMexHost.WaitFor(() => DecoderWindow("rtsp://127.0.0.1:8554/short")?.Place == new System.Drawing.Rectangle(30, 40, 200, 150), "the window");
        }

        [Fact]
        public void Callback_clients_get_the_commands()
        {
            // Port 0 lets the system pick a free loopback port, which is then read back.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // Registers the listener as a callback client; the reply is id=0.
                Assert.Equal("id=0\r\n", _host.Send($"-CALLBACK=-server=1 -address=127.0.0.1 -port={port}"));
                // Every client gets the commands of the others, this one's own -CALLBACK among them.
                Assert.StartsWith("-CALLBACK=-server=1", Callback(listener));
                _host.Send("-INFO=-desktop");
                // Each forwarded command is read from its own connection, because Callback reads
                // until the sender closes.
                Assert.Equal("-INFO=-desktop", Callback(listener));
            }
            finally
            {
                // Unregisters the listener in any case, so commands from later tests are not sent
                // to a stopped port.
                _host.Send($"-CALLBACK=-server=0 -address=127.0.0.1 -port={port}");
                listener.Stop();
            }
        }

        /// <summary>
        /// Accepts one connection, waiting at most 20 s, and returns everything the sender writes
        /// before it closes.
        /// </summary>
        static string Callback(TcpListener listener)
        {
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(20000), "no callback");
            using (TcpClient client = accept.Result)
                return new StreamReader(client.GetStream()).ReadToEnd();
        }

        [Fact]
        public void Web_get_returns_the_page()
        {
            // The page body from the core's /hello, passed back followed by CRLF.
            Assert.Equal("hello from the core\r\n", _host.Send($"-WEB=-get=http://127.0.0.1:{_host.CorePort}/hello"));
        }

        [Theory]
        [InlineData(false, "-DEVICE=-power=shutdown", "shutdown /s /t 0")]
        [InlineData(true, "1", "shutdown /r /t 10")]
        public void Power_jobs_reach_the_shutdown_stand_in(bool settings, string command, string logged)
        {
            string log = Path.Combine(_host.App, "host", "shutdown.log");
            // Clears the log first, so a line from an earlier run cannot satisfy the wait. The
            // same power job arrives either as the text -DEVICE=-power=shutdown or as the MM_POWER
            // message with the result "1".
            File.Delete(log);
            if (settings)
                Assert.Equal(0, (int)JObject.Parse(_host.SendJson(true, "MM_POWER", command))["mmStatus"]);
            else
                Assert.Equal("id=0\r\n", _host.Send(command));
            BrabeMexHost.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(logged), logged);
        }

        [Fact]
        public void Device_dump_writes_a_dump_into_the_log_folder()
        {
            // The job walks every process of the machine; one that ends meanwhile breaks the walk
            // without a reply, so it is asked again.
            Assert.Contains("id=0\r\n", Enumerable.Range(0, 3).Select(i => _host.Send("-DEVICE=-dump=BrabeMex")));
            // The dump's file name starts with dump_, the BrabeMex process id and an underscore,
            // inside Core/logs.
            Assert.Contains(Directory.GetFiles(Path.Combine(_host.Core, "logs")), f => Path.GetFileName(f).StartsWith($"dump_{_host.Process.Id}_"));
        }

        /// <summary>
        /// The region jobs send a region; MM_DISPLAY_IDENTIFY sends the display's number as LantaTec
        /// takes it: the trailing number of the name the host registered (DisplayListRaw).
        /// </summary>
        [Theory]
        [InlineData("MM_APPLIANCE_IDENTIFY", 0, 0, "-txt=Lobby Wall Region 1 -argb=16711935 -x=0 -y=0 -w=960 -h=1080")]
        [InlineData("MM_DISPLAY_IDENTIFY_EX", 1, 255, "-txt=Region 2 -argb=255 -x=960 -y=0 -w=960 -h=1080")]
        [InlineData("MM_DISPLAY_IDENTIFY", -1, 0, "-argb=16711935 -x=0 -y=0 -w=1920 -h=1080")]
        public void Identify_shows_BBIdentify_over_the_region_or_display(string message, int region, int status, string args)
        {
            JObject real = JObject.Parse(_host.Registration["mmResult"].ToString());
            // A region index sends that region's JSON as the result. With -1, the display job gets
            // the trailing digits of the first raw display's DeviceName; for example, \\.\DISPLAY1
            // gives "1".
            string result = region >= 0
                ? real["mmAppliance"]["mmRegionList"][region].ToString()
                : System.Text.RegularExpressions.Regex.Match((string)real["mmLoadInfo"]["DisplayListRaw"][0]["DeviceName"], "\\d+$").Value;
            Assert.Equal(0, (int)JObject.Parse(_host.SendJson(true, message, result, status))["mmStatus"]);
            // The expected arguments are written for a 1920 by 1080 screen and are rescaled to the
            // real one. 960 becomes half the width, so on a 1280 wide screen -w=960 becomes
            // -w=640. Neither the colour values nor the other numbers contain these strings.
            args = args.Replace("960", (BrabeMexHost.ScreenWidth / 2).ToString()).Replace("1920", BrabeMexHost.ScreenWidth.ToString()).Replace("1080", BrabeMexHost.ScreenHeight.ToString());
            // BBIdentify's command line has to end with exactly these arguments.
            BrabeMexHost.WaitFor(() => _host.Children().Any(c => c.Contains("BBIdentify.exe") && c.EndsWith(args)), "BBIdentify " + args);
        }

        [Fact]
        public void Rename_through_a_non_blocking_message_reaches_the_settings()
        {
            JObject appliance = JObject.Parse(_host.Registration["mmResult"].ToString())["mmAppliance"] as JObject;
            appliance["mmApplianceLabel"] = "Renamed Wall";
            // A non-blocking send answers with an empty string, so the rename is checked only
            // through devconfig.ini.
            Assert.Equal("", _host.SendJson(false, "MM_APPLIANCE_RENAME", appliance.ToString()));
            BrabeMexHost.WaitFor(() => File.ReadAllText(Path.Combine(_host.App, "devconfig.ini")).Contains("Renamed Wall"), "devconfig.ini renamed");
            // Puts the fixture's label back with a blocking send, so later tests read the original
            // name.
            appliance["mmApplianceLabel"] = BrabeMexHost.VirtualLabel;
            _host.SendJson(true, "MM_APPLIANCE_RENAME", appliance.ToString());
        }

        [Fact]
        public void Script_instance_starts_the_script_and_stops_it()
        {
            // Starts the script with its argument. The reply echoes mmExecute in the first result
            // entry.
            JObject reply = JObject.Parse(_host.SendJson(true, "MM_SCRIPT_INSTANCE", JsonConvert.SerializeObject(new { mmScriptID = "bmxscript", mmScriptArgs = "hello", mmExecute = true })));
            Assert.Equal(0, (int)reply["mmStatus"]);
            Assert.True((bool)reply["mmResult"][0]["mmExecute"]);
            BrabeMexHost.WaitFor(() => File.Exists(Path.Combine(_host.Core, "script.out")), "the script's output");
            // The script's child process command line ends with its file name and the argument.
            Assert.Contains(_host.Children(), c => c.EndsWith("bmxscript.sh hello"));

            // A stop (mmExecute false), as LantaTec's /Json/scriptInstance passes it on.
            reply = JObject.Parse(_host.SendJson(true, "MM_SCRIPT_INSTANCE", JsonConvert.SerializeObject(new { mmScriptID = "bmxscript", mmExecute = false })));
            Assert.Equal(0, (int)reply["mmStatus"]);
            Assert.False((bool)reply["mmResult"][0]["mmExecute"]);
            // The stop must end every process running bmxscript.sh.
            BrabeMexHost.WaitFor(() => !_host.Children().Any(c => c.Contains("bmxscript.sh")), "the script to end");
        }

        [Fact]
        public void Usb_config_sets_the_hub_start_value()
        {
            Assert.Equal(0, (int)JObject.Parse(_host.SendJson(true, "MM_USB_CONFIG", "0"))["mmStatus"]);
            Assert.Contains(">4<", File.ReadAllText(Path.Combine(_host.Core, "registry", "LocalMachine", "system", "currentcontrolset", "services", "usbhub", "values.xml")));
        }

        /// <summary>The host's adapters that WMI counts as IP-enabled: up, not loopback, with an IPv4 address.</summary>
        static NetworkInterface[] ActiveAdapters() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up
                && n.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == AddressFamily.InterNetwork)).ToArray();

        /// <summary>
        /// The adapter's IPv4 addresses as text, in the order the framework lists them; callers
        /// take [0] or join them all.
        /// </summary>
        static string[] IPv4(NetworkInterface nic) => nic.GetIPProperties().UnicastAddresses
            .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork).Select(u => u.Address.ToString()).ToArray();

        [Fact]
        public void Get_nic_config_lists_the_active_adapters()
        {
            NetworkInterface[] active = ActiveAdapters();
            JObject reply = JObject.Parse(_host.SendJson(true, "MM_GET_NIC_CONFIG", ""));
            // With no active adapter, the job is expected to fail with -1 and an empty list.
            Assert.Equal(active.Length > 0 ? 0 : -1, (int)reply["mmStatus"]);
            // Order matters: each result's ID and IPAddress must match the adapter's Id and its
            // first IPv4 address.
            Assert.Equal(active.Select(n => n.Id + " " + IPv4(n)[0]), reply["mmResult"].Select(r => (string)r["ID"] + " " + (string)r["IPAddress"]));
        }

        /// <summary>
        /// The WMI stand-in records the calls a NIC change makes (app/host/wmi.log) and changes nothing:
        /// a static setup sets address, gateway and DNS; DHCP gives the adapter's own address as the
        /// gateway, which drops the static ones.
        /// </summary>
        [Theory]
        [InlineData("{\"DHCPEnabled\":false,\"IPAddress\":\"10.1.2.3\",\"IPSubnet\":\"255.255.255.0\",\"IPGateway\":\"10.1.2.1\",\"DNSServers\":[\"10.1.2.1\",\"\"]}",
            "EnableStatic IPAddress=10.1.2.3 SubnetMask=255.255.255.0|SetGateways DefaultIPGateway=10.1.2.1 GatewayCostMetric=1|SetDNSServerSearchOrder DNSServerSearchOrder=10.1.2.1")]
        [InlineData("{\"DHCPEnabled\":true}",
            "EnableDHCP|SetGateways DefaultIPGateway={own} GatewayCostMetric=1|SetDNSServerSearchOrder DNSServerSearchOrder=null")]
        public void Set_nic_config_makes_the_adapter_calls(string request, string calls)
        {
            // First() needs at least one active adapter on the machine.
            NetworkInterface nic = ActiveAdapters().First();
            JObject nicConfig = JObject.Parse(request);
            nicConfig["ID"] = nic.Id;
            string log = Path.Combine(_host.App, "host", "wmi.log");
            // Counts the lines already in the log, so only the lines this call adds are compared.
            int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            Assert.Equal(0, (int)JObject.Parse(_host.SendJson(true, "MM_SET_NIC_CONFIG", nicConfig.ToString()))["mmStatus"]);
            // {own} becomes the adapter's IPv4 addresses joined by commas. Each expected call is
            // prefixed with the WMI class and the adapter id. Each log line loses its timestamp,
            // whose length is taken from the 20-character format string.
            Assert.Equal(calls.Replace("{own}", string.Join(",", IPv4(nic))).Split('|').Select(c => "Win32_NetworkAdapterConfiguration " + nic.Id + " " + c),
                File.ReadAllLines(log).Skip(before).Select(l => l.Substring("yyyy-MM-dd HH:mm:ss ".Length)));
        }

        /// <summary>
        /// The display-settings jobs run through the stand-in for the user32 display calls, which
        /// answers from the X display: one output, \\.\DISPLAY1, the size of the screen.
        /// </summary>
        [Fact]
        public void Get_display_config_reports_the_screen_as_a_one_by_one_wall()
        {
            JObject reply = JObject.Parse(_host.SendJson(true, "MM_GET_DISPLAY_CONFIG", ""));
            Assert.Equal(0, (int)reply["mmStatus"]);
            JToken format = reply["mmResult"]["mmDisplayFormat"];
            // The expected MatrixCode, the screen size, and a first device label of "1".
            Assert.Equal(new object[] { 11, BrabeMexHost.ScreenWidth, BrabeMexHost.ScreenHeight, "1" },
                new object[] { (int)format["MatrixCode"], (int)format["Width"], (int)format["Height"], (string)format["DeviceLabel"][0] });
            Assert.Contains("\\\\.\\DISPLAY1", (string)reply["mmResult"]["mmInfo"]);
        }

        [Fact]
        public void Get_display_config_list_offers_the_screen_mode()
        {
            JObject reply = JObject.Parse(_host.SendJson(true, "MM_GET_DISPLAY_CONFIG_LIST", ""));
            Assert.Equal(0, (int)reply["mmStatus"]);
            Assert.Contains(reply["mmResult"], f => (int)f["MatrixCode"] == 11 && (int)f["Width"] == BrabeMexHost.ScreenWidth && (int)f["Height"] == BrabeMexHost.ScreenHeight);
        }

        /// <summary>
        /// The format offered by the list is set on \\.\DISPLAY1 (recorded by the stand-in) and
        /// read back; a mode the screen does not list is refused before anything is set.
        /// </summary>
        [Fact]
        public void Set_display_config_sets_an_offered_format_and_refuses_an_unlisted_one()
        {
            // Takes the first offered format, which must then be accepted exactly as offered.
            JToken offered = JObject.Parse(_host.SendJson(true, "MM_GET_DISPLAY_CONFIG_LIST", ""))["mmResult"][0];
            JObject reply = JObject.Parse(_host.SendJson(true, "MM_SET_DISPLAY_CONFIG", JsonConvert.SerializeObject(new { mmDisplayFormat = offered, mmLockDisplays = false })));
            Assert.Equal("Success: display format changed", (string)reply["mmMessage"]);
            // The host's captured output is read under a lock on it.
            lock (_host.Output) Assert.Contains("ChangeDisplaySettingsEx Flushed iRet DISP_CHANGE_SUCCESSFUL", _host.Output.ToString());
            // Reading the config back must give the same JSON text that was set.
            Assert.Equal(offered.ToString(), JObject.Parse(_host.SendJson(true, "MM_GET_DISPLAY_CONFIG", ""))["mmResult"]["mmDisplayFormat"].ToString());

            JObject unlisted = (JObject)offered.DeepClone();
            // The same format with a width of 640, which the list is assumed not to offer.
            unlisted["Width"] = 640;
            reply = JObject.Parse(_host.SendJson(true, "MM_SET_DISPLAY_CONFIG", JsonConvert.SerializeObject(new { mmDisplayFormat = unlisted, mmLockDisplays = false })));
            Assert.Equal(-1, (int)reply["mmStatus"]);
            // Refused with -1 and an error message about the default.
            Assert.StartsWith("Error: failed to retrieve default", (string)reply["mmMessage"]);
        }

        [Fact]
        public void Reset_display_keeps_the_attached_screen()
        {
            Assert.Equal(0, (int)JObject.Parse(_host.SendJson(true, "MM_RESET_DISPLAY", ""))["mmStatus"]);
            // After the reset, the format must still report MatrixCode 11.
            Assert.Equal(11, (int)JObject.Parse(_host.SendJson(true, "MM_GET_DISPLAY_CONFIG", ""))["mmResult"]["mmDisplayFormat"]["MatrixCode"]);
        }

        /// <summary>
        /// The licence server is out of reach: activation is refused; an unknown message gets the
        /// code's own error reply.
        /// </summary>
        [Theory]
        [InlineData("MM_ACTIVATE_REQUEST", "{\"OEM\":\"x\",\"Product\":\"y\",\"Email\":\"a@b\",\"Count\":\"1\"}", -1)]
        [InlineData("MM_ACTIVATE", "KEY-1234", -1)]
        [InlineData("MM_NO_SUCH_MESSAGE", null, -1)]
        public void Settings_jobs_without_their_Windows_host_answer_from_the_code(string message, string result, int status)
        {
            // A null result is sent as an empty string. Every case here expects -1.
            Assert.Equal(status, (int)JObject.Parse(_host.SendJson(true, message, result ?? ""))["mmStatus"]);
        }
    }
}
