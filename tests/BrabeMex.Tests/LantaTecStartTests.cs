using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// One collection at a time: LantaTec ends every BrabeMex.exe at its start, and a BrabeMex every decoder at
// its own, so this test does not run beside the shared BrabeMex.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrabeMex.Tests
{
    /// <summary>
    /// LantaTec as installed (out/core/svr) starts BrabeMex (MMUpdate: app/BrabeMex "port GUID NAME
    /// SERIAL"), BrabeMex registers, and a region update sent to LantaTec's API shows its item.
    /// </summary>
    [Collection("LantaTec")]
    public class LantaTecStartTests
    {
        [Fact]
        public void LantaTec_starts_BrabeMex_which_registers_and_shows_a_region_update()
        {
            string repo = BrabeMexHost.Repo;
            string core = Path.Combine(Path.GetTempPath(), "lantatectest" + Guid.NewGuid().ToString("N"));
            Process lantaTec = null;
            try
            {
                foreach (string dir in new[] { "svr", "app", "vnc" })
                    BrabeMexHost.CopyDirectory(Path.Combine(repo, "out", "core", dir), Path.Combine(core, dir));
                File.Delete(Path.Combine(core, "app", "devconfig.ini"));
                int port = BrabeMexHost.FreePort();
                string db = Path.Combine(core, "svr", "bb.db");
                // Its own port and LAN broadcast port, so LantaTecs of other tests on this machine are not its peers.
                Run("sqlite3", $"\"{db}\" \"UPDATE config SET MM_CFG_CORE_SERVER_PORT={port}, MM_CFG_TXT_2='127.0.0.1:{BrabeMexHost.FreePort()}';\"");
                string[] appliance = Run("sqlite3", $"\"{db}\" \"SELECT MM_CFG_APPLIANCE_GUID, MM_CFG_APPLIANCE_NAME, MM_CFG_SERIAL_NUMBER FROM config;\"").Trim().Split('|');

                lantaTec = Process.Start(new ProcessStartInfo(Path.Combine(core, "svr", "LantaTec")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                lantaTec.OutputDataReceived += (s, e) => { };
                lantaTec.ErrorDataReceived += (s, e) => { };
                lantaTec.BeginOutputReadLine();
                lantaTec.BeginErrorReadLine();

                string args = $"BrabeMex.exe {port} {appliance[0]} {appliance[1]} {appliance[2]}";
                BrabeMexHost.WaitFor(() => BrabeMexHost.Descendants(lantaTec.Id).Any(pid => BrabeMexHost.CommandLine(pid)?.EndsWith(args) == true), "LantaTec to start BrabeMex", 60000);

                // The region (a 2x2 grid over the screen) with one stream in its top right cell.
                string regionID = appliance[0].Substring(0, appliance[0].Length - 3) + "101";
                string region = JsonConvert.SerializeObject(new
                {
                    mmRegionID = regionID,
                    mmLayout = new
                    {
                        mmMinGridSizeX = 2, mmMinGridSizeY = 2,
                        mmItemList = new[] { new { mmItemID = "lt1", mmPosition = new { mmLeft = 1, mmTop = 0, mmRight = 2, mmBottom = 1 }, mmPlayList = new[] { new { mmResource = "rtsp://127.0.0.1:8554/lantatec", mmType = 1 } } } },
                    },
                });
                string message = JsonConvert.SerializeObject(new { mmStatus = 8 /* MM_REGION_UPDATE */, mmMessage = "", mmResult = region });
                // LantaTec answers "not found" until BrabeMex has registered the region.
                BrabeMexHost.WaitFor(() => (int)JObject.Parse(Post($"http://127.0.0.1:{port}/mmvb/applianceBridge", message))["mmStatus"] == 0, "the registered region", 60000);
                int w = BrabeMexHost.ScreenWidth, h = BrabeMexHost.ScreenHeight;
                Func<bool> shown = () => BrabeMexHost.Windows().Any(win => win.Name == "app_decode_client rtsp://127.0.0.1:8554/lantatec" && win.Place == new Rectangle(w / 2, 0, w - w / 2, h / 2));
                // LantaTec's first start shows its help page in the first region, which may come after this update.
                for (int i = 0; i < 6 && !BrabeMexHost.Poll(shown, 10000); i++)
                    Post($"http://127.0.0.1:{port}/mmvb/applianceBridge", message);
                Assert.True(shown(), "the item's window");
            }
            finally
            {
                if (lantaTec != null)
                {
                    foreach (int pid in BrabeMexHost.Descendants(lantaTec.Id).Reverse<int>().Concat(new[] { lantaTec.Id }))
                    {
                        try { Process.GetProcessById(pid).Kill(); } catch { }
                    }
                }
                try { Directory.Delete(core, true); } catch { }
            }
        }

        static string Post(string url, string body)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return client.UploadString(url, body);
                }
            }
            catch (WebException)
            {
                return "{\"mmStatus\":-1}";
            }
        }

        static string Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, $"{file} {args} failed");
            return output;
        }
    }
}
