using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using MultiMedia;
using Xunit;

namespace ELLEDEX.Display.Tests
{
    public class WebPageSessionTests
    {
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
                Assert.Matches(new Regex(String.Format(@"0x{0:x} .*400x300\+70\+50", hwnd.ToInt64())), Windows());

                Assert.Equal(mmStatus.MM_STATUS_SUCCESS, s.Close());
                bool gone = false;
                for (int i = 0; i < 50 && !gone; i++)
                {
                    Thread.Sleep(200);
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
