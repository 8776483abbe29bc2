using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using MultiMedia;
using Xunit;

namespace ELLEDEX.Display.Tests
{
    public class SessionProcessTests
    {
        /// <summary>
        /// A fresh directory per call, so runs never share files.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elledex-display-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The command line a decoder process is opened with (also sent to -CALLBACK clients).
        [Fact]
        public void CommandLineCarriesPlacementDewarpZoomAndTop()
        {
            MMParameters p = new MMParameters();
            MMHelper.InitClientParms(1, p);
            p.Open.URL = "\"rtsp://127.0.0.1/a b\"";
            // Right and Bottom go out as -w and -h as they stand. This placement gives -w=640
            // -h=360.
            p.Window.WindowParms.Placement = new MM_RECT { Left = 10, Top = 20, Right = 640, Bottom = 360 };
            p.Window.WindowParms.TopMost = true;
            p.Dewarp.DewarpParms.BSessionEnabled = 1;
            p.Zoom.ZoomParms = new MM_RECT { Left = 1, Top = 2, Right = 3, Bottom = 4 };
            p.Play.StartTime = "2019-01-01 11:11:11";

            // The second argument decides whether the dewarp options (-se, -pf) are written, as
            // the false call at the end shows.
            string cmd = MMCommsExternal.ParmsToCmdlne(p, true);

            Assert.StartsWith("-url=rtsp%3A%2F%2F127.0.0.1%2Fa%20b -x=10 -y=20 -w=640 -h=360 ", cmd);
            Assert.Contains(" -aspect_ratio=1 ", cmd);
            // A start time that contains a space stays quoted as one value.
            Assert.Contains(" -start_time=\"2019-01-01 11:11:11\"", cmd);
            Assert.Contains(" -se=1 -pf=0", cmd);
            // Zoom goes out in the order top, left, right, bottom.
            Assert.Contains(" -zt=2 -zl=1 -zr=3 -zb=4", cmd);
            Assert.EndsWith(" -top", cmd);
            Assert.DoesNotContain(" -se=", MMCommsExternal.ParmsToCmdlne(p, false));
        }

        // An external stream session starts <MultiMedia path>/app_decode_client with its parameters;
        // credentials with spaces or quotes stay one argument each.
        [Fact]
        public void ExternalSessionStartsDecoderWithItsArguments()
        {
            string dir = TempDir();
            string saved = Environment.CurrentDirectory;
            string decoder = Path.Combine(dir, "app_decode_client");
            // The script writes its pid, then one argument per line to a temp name that is
            // renamed, so args never exists half-written. exec sleep keeps that pid alive until
            // the finally kills it.
            File.WriteAllText(decoder, "#!/bin/sh\necho $$ > \"$(dirname \"$0\")/pid\"\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.tmp\"\nmv \"$(dirname \"$0\")/args.tmp\" \"$(dirname \"$0\")/args\"\nexec sleep 30\n");
            Process.Start("chmod", "+x " + decoder).WaitForExit();
            try
            {
                // The script in dir is what runs as the decoder. CurrentDirectory is process-wide,
                // so the finally restores it.
                Environment.CurrentDirectory = dir;
                MMSession s = new MMSession(1, null, null);
                s._Parms.Open.URL = "rtsp://127.0.0.1/cam";
                s._Parms.Open.UserName = "op erator";
                s._Parms.Open.PassWord = "p\"w";
                s._Parms.Open.Reserved = 2;
                s._Parms.Window.WindowParms.Placement = new MM_RECT { Left = 5, Top = 6, Right = 320, Bottom = 240 };

                Assert.Equal(mmStatus.MM_STATUS_SUCCESS, s.Open(s._Parms.Context, MM_INPUT_TYPE.MM_STREAM));

                string argsFile = Path.Combine(dir, "args");
                // Waits up to 5 s (50 × 100 ms) for the rename that marks the arguments complete.
                for (int i = 0; i < 50 && !File.Exists(argsFile); i++) Thread.Sleep(100);
                string[] args = File.ReadAllLines(argsFile);
                Assert.Equal(new[] { "-url=rtsp%3A%2F%2F127.0.0.1%2Fcam", "-x=5", "-y=6", "-w=320", "-h=240" }, args.Take(5));
                // Credentials arrive as single arguments, with their space and quote intact.
                Assert.Contains("-user=op erator", args);
                Assert.Contains("-pass=p\"w", args);
                Assert.Equal("-reserved=2", args.Last());
                Assert.Equal(STATE.PLAYING, s._SessionState);
            }
            finally
            {
                Environment.CurrentDirectory = saved;
                string pidFile = Path.Combine(dir, "pid");
                // The pid file exists only if the script started. Killing it stops the sleep from
                // outliving the test.
                if (File.Exists(pidFile)) Process.Start("kill", File.ReadAllText(pidFile).Trim()).WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        static string Windows()
        {
            var psi = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        // Without the WebView2 runtime a web-page session opens the page in its own browser window
        // (chromium here) at the session's place and size; closing the session closes the window.
        [Fact]
        public void WebPageOpensBrowserWindowAtPlacementAndCloses()
        {
            string page = Path.Combine(Path.GetTempPath(), "elledex-page-" + Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(page, "<html><head><title>wall page</title></head><body>wall page</body></html>");
            try
            {
                MMSession s = new MMSession(1, null, null);
                s._Parms.Open.URL = "browse:file://" + page;
                s._Parms.Window.WindowParms.Placement = new MM_RECT { Left = 70, Top = 50, Right = 400, Bottom = 300 };

                Assert.Equal(mmStatus.MM_STATUS_SUCCESS, s.Open(s._Parms.Context, MM_INPUT_TYPE.MM_WEBPAGE));
                IntPtr hwnd = s.Alive();
                Assert.NotEqual(IntPtr.Zero, hwnd);
                // xwininfo -tree lists each window as its hex id followed by WIDTHxHEIGHT+X+Y.
                // Placement 70, 50, 400, 300 must show as 400x300+70+50.
                Assert.Matches(new Regex(String.Format(@"0x{0:x} .*400x300\+70\+50", hwnd.ToInt64())), Windows());

                Assert.Equal(mmStatus.MM_STATUS_SUCCESS, s.Close());
                bool gone = false;
                // Polls for up to 10 s (50 × 200 ms) for the window to close.
                for (int i = 0; i < 50 && !gone; i++)
                {
                    Thread.Sleep(200);
                    // The trailing space stops the id from matching a longer id that starts the
                    // same way.
                    gone = !Windows().Contains(String.Format("0x{0:x} ", hwnd.ToInt64()));
                }
                Assert.True(gone, "browser window still open");
            }
            finally
            {
                File.Delete(page);
            }
        }
    }
}
