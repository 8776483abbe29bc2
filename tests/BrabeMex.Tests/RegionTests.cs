using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ELLEDEX.COMMON;
using Xunit;

namespace BrabeMex.Tests
{
    /// <summary>
    /// Region updates as LantaTec sends them (-AWP_NB= MM_REGION_UPDATE): MMDesktop hands each to
    /// its region's BBRegionHandler, which opens, moves and closes the windows.
    /// </summary>
    [Collection("BrabeMex")]
    public class RegionTests
    {
        readonly BrabeMexHost _host;

        public RegionTests(BrabeMexHost host)
        {
            _host = host;
            // Clears every region first, so windows left by an earlier test in the shared host
            // cannot satisfy this test's WindowAt checks.
            _host.SendJson(false, "MM_APPLIANCE_CLEAR", 0);
            // Non-blocking messages run on their own task: the clear goes first, not after the test's update.
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// The region ID is the host Guid cut to 33 characters plus 101 + index, so index 1 gives
        /// the first 33 characters followed by "102". Indexes 0 and 1 are two separate regions of
        /// the one appliance.
        /// </summary>
        static string RegionID(int index) => BrabeMexHost.Guid.Substring(0, 33) + (101 + index);

        /// <summary>
        /// The OSD is enabled only when a label is given. "Cam" is the source label that %LABEL% in
        /// the OSD text becomes: "%LABEL% live" reaches the decoder as "Cam live".
        /// </summary>
        static MM_SOURCE Source(string url, MM_INPUT_TYPE type = MM_INPUT_TYPE.MM_STREAM, string start = null, string end = null, string osd = null)
        {
            MM_SOURCE source = new MM_SOURCE { mmResource = url, mmType = type, mmSourceLabel = "Cam" };
            source.mmPlay.mmStartTime = start;
            source.mmPlay.mmEndTime = end;
            source.mmOSD.mmLabel = osd;
            source.mmOSD.mmEnabled = osd != null;
            return source;
        }

        /// <summary>An item as LantaTec sends it: its edges in desktop pixels, flags 1.</summary>
        static MM_ITEM Item(string id, Rectangle place, params MM_SOURCE[] playList)
        {
            MM_ITEM item = new MM_ITEM { mmItemID = id, mmFlags = 1 };
            // Rectangle.Right and Bottom are X+Width and Y+Height, so (100, 100, 320, 240) goes
            // out as left 100, top 100, right 420, bottom 340.
            item.mmPosition = new MM_POSITION { mmLeft = place.Left, mmTop = place.Top, mmRight = place.Right, mmBottom = place.Bottom };
            item.mmPlayList.AddRange(playList);
            return item;
        }

        void Update(int region, params MM_ITEM[] items)
        {
            MM_REGION mmRegion = new MM_REGION { mmRegionID = RegionID(region) };
            mmRegion.mmLayout.mmItemList.AddRange(items);
            // An empty reply is success. Anything else fails the test here instead of in a later,
            // slower wait.
            Assert.Equal("", _host.SendJson(false, "MM_REGION_UPDATE", mmRegion));
        }

        /// <summary>
        /// Name and exact geometry must match together, so the same stream still at an old place
        /// does not count.
        /// </summary>
        internal static bool WindowAt(string name, Rectangle place) => BrabeMexHost.Windows().Any(w => w.Name == name && w.Place == place);

        [Fact]
        public void Stream_item_opens_a_decoder_window_at_the_item_with_its_OSD()
        {
            Rectangle place = new Rectangle(100, 100, 320, 240);
            Update(0, Item("s1", place, Source("rtsp://127.0.0.1:8554/s1", osd: "%LABEL% live")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/s1", place), "the stream window");
            BrabeMexHost.WaitFor(() => _host.DecoderUpdates("rtsp://127.0.0.1:8554/s1").Contains("osd=Cam live"), "the OSD text");
        }

        [Fact]
        public void Moved_item_keeps_its_session_and_a_changed_OSD_reaches_it()
        {
            Update(0, Item("m1", new Rectangle(0, 0, 320, 240), Source("rtsp://127.0.0.1:8554/m1")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/m1", new Rectangle(0, 0, 320, 240)), "the window");
            // The decoder command lines before the move. An equal list afterwards shows the same
            // process kept running and was not restarted.
            string before = string.Join("|", _host.Children().Where(c => c.Contains("app_decode_client.exe")));

            Update(0, Item("m1", new Rectangle(200, 300, 400, 200), Source("rtsp://127.0.0.1:8554/m1", osd: "moved")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/m1", new Rectangle(200, 300, 400, 200)), "the window moved");
            // The new OSD text reaches the decoder that is already running.
            Assert.Contains("osd=moved", _host.DecoderUpdates("rtsp://127.0.0.1:8554/m1"));
            Assert.Equal(before, string.Join("|", _host.Children().Where(c => c.Contains("app_decode_client.exe"))));
        }

        [Fact]
        public void Changed_source_type_reopens_the_session()
        {
            Rectangle place = new Rectangle(0, 500, 400, 300);
            Update(0, Item("t1", place, Source("rtsp://127.0.0.1:8554/t1")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/t1", place), "the stream window");
            string url = $"http://127.0.0.1:{_host.CorePort}/t1";
            Update(0, Item("t1", place, Source(url, MM_INPUT_TYPE.MM_WEBPAGE)));
            // Starting the browser takes long, so the wait is up to 30 s.
            BrabeMexHost.WaitFor(() => _host.Children().Any(c => c.Contains("chromium") && c.Contains(url)), "the browser", 30000);
            // After a type change the stream decoder for t1 must be gone, not left running beside
            // the browser.
            BrabeMexHost.WaitFor(() => !_host.Children().Any(c => c.Contains("app_decode_client.exe") && c.Contains("t1")), "the decoder closed");
        }

        [Fact]
        public void Web_page_item_opens_the_browser_at_the_item()
        {
            Rectangle place = new Rectangle(BrabeMexHost.ScreenWidth / 2, 0, 640, 480);
            string url = $"http://127.0.0.1:{_host.CorePort}/page";
            Update(1, Item("w1", place, Source(url, MM_INPUT_TYPE.MM_WEBPAGE)));
            BrabeMexHost.WaitFor(() => _host.Children().Any(c => c.Contains("chromium") && c.Contains(url)), "the browser", 30000);
            // The browser's window title is not known, so it is found by its place and by not
            // being a decoder window.
            BrabeMexHost.WaitFor(() => BrabeMexHost.Windows().Any(w => w.Place == place && !w.Name.StartsWith("app_decode_client")), "the browser window", 30000);

            Rectangle moved = new Rectangle(place.X + 100, 100, 500, 400);
            Update(1, Item("w1", moved, Source(url, MM_INPUT_TYPE.MM_WEBPAGE)));
            BrabeMexHost.WaitFor(() => BrabeMexHost.Windows().Any(w => w.Place == moved && !w.Name.StartsWith("app_decode_client")), "the browser window moved");
        }

        [Fact]
        public void Application_item_runs_the_application_and_places_its_window()
        {
            // An X application of its own: chromium, opening elsewhere than the item.
            string url = $"http://127.0.0.1:{_host.CorePort}/application";
            MM_SOURCE app = Source("/usr/bin/chromium", MM_INPUT_TYPE.MM_APPLICATION);
            // The position and size in these arguments differ from the item's place. A window
            // found at the item shows the host moved and sized it.
            app.mmArguments = $"--app={url} --user-data-dir={Path.Combine(_host.Core, "application")} --no-sandbox --no-first-run --window-position=0,0 --window-size=300,200";
            Rectangle place = new Rectangle(50, 600, 400, 300);
            Update(0, Item("a1", place, app));
            BrabeMexHost.WaitFor(() => _host.Children().Any(c => c.Contains(url)), "the application", 30000);
            BrabeMexHost.WaitFor(() => BrabeMexHost.Windows().Any(w => w.Place == place && !w.Name.StartsWith("app_decode_client")), "the application window at the item", 30000);
        }

        [Fact]
        public void Vnc_item_runs_the_VNC_viewer_at_the_item()
        {
            Rectangle place = new Rectangle(600, 600, 300, 200);
            Update(0, Item("v1", place, Source("127.0.0.1:5900", MM_INPUT_TYPE.MM_VNCCLIENT)));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client vnc://127.0.0.1:5900", place), "the VNC viewer window");
        }

        [Fact]
        public void Playlist_moves_to_the_next_source_when_the_first_ends()
        {
            Rectangle place = new Rectangle(400, 0, 320, 240);
            // The first source plays from 0 to 6, so the switch to the second should come within
            // seconds of the first showing.
            Update(0, Item("p1", place, Source("rtsp://127.0.0.1:8554/first", start: "0", end: "6"), Source("rtsp://127.0.0.1:8554/second", start: "0", end: "30")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/first", place), "the first source");
            DateTime shown = DateTime.Now;
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/second", place), "the second source");
            // The bounds are loose because the first window appears only after its decoder starts,
            // and the second decoder's start adds time.
            Assert.InRange((DateTime.Now - shown).TotalSeconds, 1.5, 12);
            // Heartbeats is filled from another thread, so it is locked while searched. A
            // heartbeat result reads "<region ID>:<item ID>".
            lock (_host.Heartbeats)
                Assert.Contains(_host.Heartbeats, h => (string)h["mmResult"] == RegionID(0) + ":p1");
        }

        [Fact]
        public void Playlist_heartbeat_reopens_a_session_whose_decoder_ended()
        {
            Rectangle place = new Rectangle(300, 700, 300, 200);
            Update(1, Item("k1", place, Source("rtsp://127.0.0.1:8554/k1")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/k1", place), "the window");
            string decoder = _host.Children().First(c => c.Contains("app_decode_client.exe") && c.Contains("k1"));
            int pid = _host.ChildPid(decoder);
            // Kills the decoder from outside, so its session sees the process end without a close.
            System.Diagnostics.Process.GetProcessById(pid).Kill();
            // Gone from /proc once BrabeMex has reaped it, which is when its session hears of the end.
            BrabeMexHost.WaitFor(() => !Directory.Exists("/proc/" + pid), "the decoder ended");
            // Gives the session time to record the end before the heartbeat arrives.
            System.Threading.Thread.Sleep(1000);

            // MM_PLAYLIST with no body is the heartbeat. It should reopen the session whose
            // decoder ended.
            Assert.Equal("", _host.SendJson(false, "MM_PLAYLIST", null));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/k1", place), "the window again");
        }

        [Fact]
        public void Region_clear_closes_its_windows_and_leaves_the_other_region()
        {
            Update(0, Item("c1", new Rectangle(0, 0, 200, 200), Source("rtsp://127.0.0.1:8554/c1")));
            Update(1, Item("c2", new Rectangle(BrabeMexHost.ScreenWidth / 2, 0, 200, 200), Source("rtsp://127.0.0.1:8554/c2")));
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/c1", new Rectangle(0, 0, 200, 200))
                                  && WindowAt("app_decode_client rtsp://127.0.0.1:8554/c2", new Rectangle(BrabeMexHost.ScreenWidth / 2, 0, 200, 200)), "both regions' windows");
            // An update with no items empties region 0. Region 1 must keep its window.
            Update(0);
            BrabeMexHost.WaitFor(() => !BrabeMexHost.Windows().Any(w => w.Name.EndsWith("/c1")), "the cleared region's window closed");
            Assert.Contains(BrabeMexHost.Windows(), w => w.Name.EndsWith("/c2"));
        }

        [Fact]
        public void Hidden_item_is_hidden_and_shown_again()
        {
            Rectangle place = new Rectangle(700, 700, 200, 150);
            MM_ITEM item = Item("h1", place, Source("rtsp://127.0.0.1:8554/h1"));
            item.mmRaised = MM_RAISE_ITEM.MM_HIDE;
            Update(0, item);
            // While hidden, only the decoder process is checked, not its window.
            BrabeMexHost.WaitFor(() => _host.Children().Any(c => c.Contains("app_decode_client.exe") && c.Contains("h1")), "the decoder");
            item.mmRaised = MM_RAISE_ITEM.MM_NONE;
            Update(0, item);
            // Shown means both at the item's place and mapped.
            BrabeMexHost.WaitFor(() => WindowAt("app_decode_client rtsp://127.0.0.1:8554/h1", place) && Viewable("app_decode_client rtsp://127.0.0.1:8554/h1"), "shown");
            item.mmRaised = MM_RAISE_ITEM.MM_HIDE;
            Update(0, item);
            BrabeMexHost.WaitFor(() => !Viewable("app_decode_client rtsp://127.0.0.1:8554/h1"), "hidden again");
        }

        /// <summary>Whether the window of the name is mapped (shown) on the display.</summary>
        static bool Viewable(string name)
        {
            // xwininfo reports "IsViewable" only for a mapped window. A missing name yields no
            // such text, so the result is false.
            System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xwininfo", $"-name \"{name}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text.Contains("IsViewable");
        }
    }
}
