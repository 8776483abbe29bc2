/*
 * Exercises LantaTec's web screens and the Ajax jobs behind them. PageTests share one registered
 * server and its FakeDisplayHost through the "registered" collection. A job that reaches the
 * display host is checked twice: by the status in its JSON reply and by the command D recorded.
 * Tests that replace D.Answer restore the default in finally, because later tests use the same D.
 * RestartingPageTests start a fresh LantaTecHost for each test, because their jobs rewrite config
 * or make the server exit with code 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VmsStandIn;
using Xunit;

namespace LantaTec.Tests
{
    /// <summary>The screens and the Ajax jobs their scripts call, against the shared server.</summary>
    [Collection("registered")]
    public class PageTests
    {
        /// <summary>
        /// Both come from the collection fixture, so database rows, files and D.Answer left behind
        /// here are seen by the other tests in the collection.
        /// </summary>
        readonly LantaTecHost H;
        readonly FakeDisplayHost D;

        /// <summary>
        /// Clearing drops commands left over from earlier tests; otherwise Next could return a
        /// stale command of the same name.
        /// </summary>
        public PageTests(RegisteredHost r) { H = r.Host; D = r.Display; D.Clear(); }

        /// <summary>
        /// Each marker is text the response body must contain. {guid} and {port} are replaced with
        /// this server's GUID and port first, so "/" must show the appliance GUID.
        /// </summary>
        [Theory]
        [InlineData("/", "{guid}")]
        [InlineData("/Help", "registers with the core server")]
        [InlineData("/Settings", "Server API Version 1.0.0")]
        [InlineData("/Settings/GlobalSettings", "{port}")]
        [InlineData("/Settings/NetworkSettings", "Ajax/UpdateNIC")]
        [InlineData("/Settings/DisplaySettings", "Ajax/SelectDisplay")]
        [InlineData("/Support", "VideoWall")]
        [InlineData("/ConfigOptions", "MM_CFG_TIMEOUT_MS")]
        [InlineData("/KVM", "Ajax/OpenVNC")]
        [InlineData("/kvmlayout?host=127.0.0.1&port=5999", "/vnc/core/rfb.js")]
        [InlineData("/Touch", "Touch")]
        [InlineData("/User", "NewAccount.UserName")]
        [InlineData("/Select", "{port}/Layout")]
        [InlineData("/Status", "Server API Version 1.0.0")]
        [InlineData("/Signage", "Schedule")]
        [InlineData("/Inputs", "Web")]
        [InlineData("/Error", "Error")]
        [InlineData("/Json_Tester", "/Json/json_test")]
        [InlineData("/lib/jquery/jquery.min.js", "jQuery")]
        [InlineData("/vnc/core/rfb.js", "RFB")]
        public void Screen_renders_with_its_data(string url, string marker)
        {
            var r = H.Get(url);
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Contains(marker.Replace("{guid}", H.Guid).Replace("{port}", H.Port.ToString()), r.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// In a browser, a dialog opened, closed and opened again sends its request once, and the
        /// defined region's text reaches the server whole. The Ajax requests are answered here with an error.
        /// </summary>
        [Fact]
        public async Task Dialogs_opened_twice_send_once_and_the_region_text_goes_whole()
        {
            // Chromium runs headless from a fixed path, with --no-sandbox.
            var launch = new PuppeteerSharp.LaunchOptions { ExecutablePath = "/usr/bin/chromium", Headless = true, Args = new[] { "--no-sandbox" } };
            await using var browser = await PuppeteerSharp.Puppeteer.LaunchAsync(launch);
            var page = await browser.NewPageAsync();
            var sent = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // With interception on, every request waits in the handler below until it is continued
            // or answered.
            await page.SetRequestInterceptionAsync(true);
            page.Request += async (s, e) =>
            {
                // Pages, scripts and styles go through to the real server, so the screens run
                // their real scripts.
                if (!e.Request.Url.Contains("/Ajax/"))
                {
                    await e.Request.ContinueAsync();
                    return;
                }
                // The URL is recorded before the reply is sent, so any duplicate request caused by
                // opening a dialog twice shows up in sent.
                sent.Enqueue(e.Request.Url);
                await e.Request.RespondAsync(new PuppeteerSharp.ResponseData { Status = HttpStatusCode.OK, ContentType = "application/json", Body = "{\"mmStatus\":1,\"mmMessage\":\"no\"}" });
            };
            // Clicks the open button twice, runs the optional script, submits the form, then
            // returns the recorded URLs for this job. sent is never cleared, so the job name keeps
            // each dialog's requests apart.
            async Task<string[]> Sent(string open, string submit, string job, string before = "")
            {
                // The two clicks make the open, close and open again; the script uses the page's
                // own jQuery.
                await page.EvaluateExpressionAsync($"$('{open}').click(); $('{open}').click(); {before} $('{submit}').submit();");
                // The wait is fixed: a request sent more than 1.5 s after the submit would not be
                // counted.
                await Task.Delay(1500);
                return sent.Where(u => u.Contains("/Ajax/" + job)).ToArray();
            }
            string origin = "http://127.0.0.1:" + H.Port;
            await page.GoToAsync(origin + "/");
            Assert.Single(await Sent("#addappliance_button_id", "#upload_addapp_form_id", "AddAppliance"));
            await page.GoToAsync(origin + "/Settings");
            Assert.Single(await Sent("#firmware_button_id", "#upload_firmware_form_id", "UploadInternalFile"));
            // The text contains &, #, +, a space and quotes, which would split or change the query
            // string if the page did not escape them.
            string region = "{\"mmRegionID\":\"A&B #1+2\"}";
            // SerializeObject turns the text into a quoted JavaScript string literal with its
            // inner quotes escaped, so it can go into val().
            string[] regions = await Sent("#region_button_id", "#upload_region_form_id", "UpdateDevConfig",
                "$('#region_combo_id').val(3); $('#region_text_id').val(" + JsonConvert.SerializeObject(region) + ");");
            // ParseQueryString decodes the parameter, so the match means the region text arrived
            // exactly as typed.
            Assert.Equal(region, System.Web.HttpUtility.ParseQueryString(new Uri(Assert.Single(regions)).Query)["devconfig"]);
        }

        [Fact]
        public void Layout_screen_lists_the_layouts_with_their_regions()
        {
            // Adds a layout through the API; /Layout must then show it, both by its label and as a
            // data-layout attribute.
            H.PostJson("/quanomex/layoutAdd", new { mmLayoutID = "SCREEN", mmLayoutLabel = "On screen", mmMinGridSizeX = 1, mmMinGridSizeY = 1, mmItemList = new object[0] });
            string page = H.GetString("/Layout");
            Assert.Contains("On screen", page);
            Assert.Contains("data-layout=\"SCREEN\"", page);
        }

        [Fact]
        public void SupportDownload_sends_the_database()
        {
            // An SQLite database file starts with the 15 ASCII bytes "SQLite format 3".
            var bytes = H.Get("/SupportDownload?mode=db").Content.ReadAsByteArrayAsync().Result;
            Assert.Equal("SQLite format 3", Encoding.ASCII.GetString(bytes, 0, 15));
        }

        /// <summary>
        /// Each option becomes a value in the MM_POWER command: restart is 1 and shutdown is 2.
        /// </summary>
        [Theory]
        [InlineData("restart", 1)]
        [InlineData("shutdown", 2)]
        public void PowerCommand_goes_to_the_display_host(string option, int power)
        {
            Assert.Equal(0, H.GetJson("/Ajax/PowerCommand?option=" + option).mmStatus);
            Assert.Equal(power, Convert.ToInt32(D.Next("MM_POWER").mmResult));
        }

        [Fact]
        public void IdentifyDisplay_sends_the_labels()
        {
            // %20 decodes to a space, so the display host must get the labels "1 2".
            Assert.Equal(0, H.GetJson("/Ajax/IdentifyDisplay?labels=1%202").mmStatus);
            Assert.Equal("1 2", (string)D.Next("MM_DISPLAY_IDENTIFY").mmResult);
        }

        /// <summary>
        /// Each URL has a missing parameter or a value out of range, such as option=reboot,
        /// count=0, ns_id=-1 or an mmWidth of 0. Every one must be answered with status -1.
        /// </summary>
        [Theory]
        [InlineData("/Ajax/PowerCommand?option=reboot")]
        [InlineData("/Ajax/IdentifyDisplay")]
        [InlineData("/Ajax/OpenVNC?id=0 0 9 9 100")]  // VNC off (startup flag)
        [InlineData("/Ajax/OpenVNC")]
        [InlineData("/Ajax/Activation?request=1&email=nobody&count=2")]
        [InlineData("/Ajax/Activation?request=1&email=a@b.c&count=0")]
        [InlineData("/Ajax/UpdateNIC?ns_id=-1")]
        [InlineData("/Ajax/UpdateDevConfig?devconfig={\"mmRegionID\":\"A\",\"mmArea\":{\"mmWidth\":0,\"mmHeight\":1080}}")]
        [InlineData("/Ajax/SelectDisplay?index=5&order=1")]
        [InlineData("/Ajax/DeleteCredentials")]
        public void Ajax_jobs_refuse_bad_requests(string url)
        {
            Assert.Equal(-1, H.GetJson(url).mmStatus);
        }

        [Fact]
        public void Activation_is_refused_when_the_display_host_cannot_reach_the_licence_server()
        {
            // Only MM_ACTIVATE_REQUEST gets the failure; every other command still gets the
            // default success reply.
            D.Answer = m => m.mmMessage == "MM_ACTIVATE_REQUEST" ? new MM_MESSAGE { mmStatus = -1, mmMessage = "Error: activation server unreachable" } : null;
            try
            {
                var m = H.GetJson("/Ajax/Activation?request=1&email=a@b.c&count=2");
                Assert.Equal(-1, m.mmStatus);
                // The refusal must come from the display host's answer, not from checking the
                // request: the request, with its email, still reached the host.
                var sent = JObject.FromObject(D.Next("MM_ACTIVATE_REQUEST").mmResult);
                Assert.Equal("a@b.c", (string)sent["Email"]);
            }
            finally { D.Answer = m => null; }
        }

        [Fact]
        public void RedetectDisplay_waits_for_the_display_host_to_register_again()
        {
            // When MM_RESET_DISPLAY arrives, a registration is started 500 ms later, as BrabeMex
            // would register again after redetecting.
            D.Answer = m => { if (m.mmMessage == "MM_RESET_DISPLAY") Task.Run(() => { System.Threading.Thread.Sleep(500); D.Register(); }); return null; };
            try
            {
                var t0 = DateTime.Now;
                Assert.Equal(0, H.GetJson("/Ajax/RedetectDisplay").mmStatus);
                // The job must return within 10 s of the request, even though the new registration
                // arrives 500 ms after the reset.
                Assert.True(DateTime.Now - t0 < TimeSpan.FromSeconds(10));
            }
            finally { D.Answer = m => null; }
        }

        [Fact]
        public void SelectDisplay_sets_the_chosen_arrangement()
        {
            // With index=1 the job must choose the second format, 3840x1080.
            var list = new[] { new APP_DISP_FORMAT { Width = 1920, Height = 1080 }, new APP_DISP_FORMAT { Width = 3840, Height = 1080 } };
            D.Answer = m =>
            {
                // MM_GET_DISPLAY_CONFIG_LIST gets the two formats as a JSON string; after
                // MM_SET_DISPLAY_CONFIG, a registration follows 500 ms later.
                if (m.mmMessage == "MM_GET_DISPLAY_CONFIG_LIST")
                    return new MM_MESSAGE { mmStatus = 0, mmResult = JsonConvert.SerializeObject(list) };
                if (m.mmMessage == "MM_SET_DISPLAY_CONFIG")
                    Task.Run(() => { System.Threading.Thread.Sleep(500); D.Register(); });
                return null;
            };
            try
            {
                // order=2%201 decodes to "2 1", which must become DeviceLabel ["2","1"]; locked=1
                // must set mmLockDisplays.
                Assert.Equal(0, H.GetJson("/Ajax/SelectDisplay?index=1&order=2%201&locked=1").mmStatus);
                // mmResult holds whatever the JSON deserializer made of the command, so it is
                // serialized again and read back as APPLIANCE_DISPLAY.
                var set = JsonConvert.DeserializeObject<APPLIANCE_DISPLAY>(JsonConvert.SerializeObject(D.Next("MM_SET_DISPLAY_CONFIG").mmResult));
                Assert.Equal(3840, set.mmDisplayFormat.Width);
                Assert.Equal(new[] { "2", "1" }, set.mmDisplayFormat.DeviceLabel);
                Assert.True(set.mmLockDisplays);
            }
            finally { D.Answer = m => null; }
        }

        [Fact]
        public void UpdateNIC_sends_the_adapter_settings()
        {
            // dhcp_server=0 must become DHCPEnabled false, and ipv4 must become IPAddress.
            var m = H.GetJson("/Ajax/UpdateNIC?ns_id=0&realID=eth0&dhcp_server=0&ipv4=10.1.2.3&subnet=255.255.255.0&gateway=10.1.2.1&dns_server=manual&dns_primary=10.1.2.1&dns_alternate=");
            Assert.Equal(0, m.mmStatus);
            var nic = JObject.FromObject(D.Next("MM_SET_NIC_CONFIG").mmResult);
            Assert.Equal("10.1.2.3", (string)nic["IPAddress"]);
            Assert.False((bool)nic["DHCPEnabled"]);
        }

        [Fact]
        public void UpdateSupport_asks_the_display_host_for_a_process_dump()
        {
            Assert.Equal(0, H.GetJson("/Ajax/UpdateSupport?dump=1").mmStatus);
            // FakeDisplayHost records a -DEVICE=... command under the name "-DEVICE", with the
            // rest of the text as its result, so "-DEVICE=-dump=1" gives "-dump=1".
            Assert.Equal("-dump=1", (string)D.Next("-DEVICE").mmResult);
        }

        [Fact]
        public void AddAppliance_manual_mode_sets_the_startup_flag()
        {
            Assert.Equal(0, H.GetJson("/Ajax/AddAppliance?addr=Null&action=add").mmStatus);
            // The mask checks only bit 8 of the startup flag: 8 | 64 stored gives 8 & 8 = 8, while
            // the other bits are not checked.
            Assert.Equal(8L, (long)H.Scalar("SELECT MM_CFG_STARTUP_FLAG FROM config") & 8);
        }

        /// <summary>
        /// Escapes only the values; the names are used exactly as given.
        /// </summary>
        static string Q(params (string, string)[] p) => string.Join("&", p.Select(x => x.Item1 + "=" + Uri.EscapeDataString(x.Item2)));
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        [Fact]
        public void Credentials_are_added_updated_and_deleted()
        {
            var list = new CameraList() { name = "vms.test", user = "operator", password = "secret", rtspPort = 8554 };
            list.cameras.Add(new Camera() { id = "0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b", name = "Lobby", mfr = "Acme", model = "Dome", profiles = { new CameraProfile() { name = "Main" } } });
            var vms = StandIn.StartAsync(list).Result;
            try
            {
                // Fields shared by the add and update requests; only the name, the credentials and
                // the row keys differ.
                var common = new[] { ("MM_CRD_IPV4_ADDRESS", "127.0.0.1"), ("MM_CRD_PORT_ACCESS", vms.Port.ToString()), ("MM_CRD_ACCESS_GROUP", "3"),
                                     ("MM_CRD_VIDEO_CACHE", "500"), ("MM_CRD_PORT_STREAMING", "554") };
                // Add: user and password base64 as the page sends them.
                var add = H.GetJson("/Ajax/AddNewCredentials?" + Q(common.Concat(new[] { ("MM_CRD_FRIENDLY_NAME", "Digifort"), ("MM_CRD_USER_NAME", B64("operator")), ("MM_CRD_PASSWORD", B64("secret")) }).ToArray()));
                Assert.True(add.mmStatus == 0, add.mmMessage);
                // Looks up the row by its friendly name, and the composition must list the new
                // entry with at least one source.
                string guid = (string)H.Scalar("SELECT MM_CRD_GUID FROM credentials WHERE MM_CRD_FRIENDLY_NAME='Digifort'");
                long row = (long)H.Scalar("SELECT MM_ROW_ID FROM credentials WHERE MM_CRD_GUID=$g", ("$g", guid));
                Assert.Contains(H.Composition()["altaTecList"], i => (string)i["altaTecID"] == guid && i["mmSourceList"].Any());

                // Update keeps the stored user and password; a name over 30 characters is refused.
                var keep = common.Concat(new[] { ("MM_ROW_ID", row.ToString()), ("MM_CRD_GUID", guid) });
                // 31 characters is one over the 30 allowed, so this update must be refused with
                // -1.
                Assert.Equal(-1, H.GetJson("/Ajax/UpdateCredentials?" + Q(keep.Append(("MM_CRD_FRIENDLY_NAME", new string('x', 31))).ToArray())).mmStatus);
                // This update sends no user name or password, and the stored "operator" must still
                // be there afterwards.
                var upd = H.GetJson("/Ajax/UpdateCredentials?" + Q(keep.Append(("MM_CRD_FRIENDLY_NAME", "Renamed")).ToArray()));
                Assert.True(upd.mmStatus == 0, upd.mmMessage);
                Assert.Equal("Renamed", H.Scalar("SELECT MM_CRD_FRIENDLY_NAME FROM credentials WHERE MM_ROW_ID=$r", ("$r", row)));
                Assert.Equal("operator", H.Scalar("SELECT MM_CRD_USER_NAME FROM credentials WHERE MM_ROW_ID=$r", ("$r", row)));

                // After deletion there must be no row left and no entry in the composition.
                Assert.Equal(0, H.GetJson("/Ajax/DeleteCredentials?MM_CRD_GUID=" + guid).mmStatus);
                Assert.Equal(0L, H.Scalar("SELECT COUNT(*) FROM credentials WHERE MM_CRD_GUID=$g", ("$g", guid)));
                Assert.DoesNotContain(H.Composition()["altaTecList"], i => (string)i["altaTecID"] == guid);
            }
            finally { vms.DisposeAsync().AsTask().Wait(); }
        }

        [Fact]
        public void EncoderDownload_sends_enc_DrateTec_exe()
        {
            // The file is written into the shared server's enc folder and removed in finally, so
            // other tests do not see it.
            string exe = Path.Combine(H.Core, "enc", "DrateTec.exe");
            File.WriteAllText(exe, "MZ encoder");
            try
            {
                Assert.Contains("rtsp_encoder_button_id", H.GetString("/Settings"));
                // The download must send the file's bytes unchanged.
                Assert.Equal("MZ encoder", H.GetString("/Settings/EncoderDownload"));
            }
            finally { File.Delete(exe); }
        }

        /// <summary>
        /// Each query has one bad value: a non-numeric port, port 0, a timeout of 100 or a playlist
        /// interval of 1000.
        /// </summary>
        [Theory]
        [InlineData("core_server_port=abc&network_timeout=8000&playlist_interval=0")]
        [InlineData("enable_login=0&enable_vnc=0&enable_oled=0&ar_enforce_off=0&core_server_port=0&network_timeout=8000&rgb_theme=112233&playlist_interval=0&enable_usb=1")]
        [InlineData("core_server_port={port}&network_timeout=100&playlist_interval=0")]
        [InlineData("core_server_port={port}&network_timeout=8000&playlist_interval=1000")]
        public void UpdateGlobalSettings_refuses_bad_values(string query)
        {
            Assert.Equal(-1, H.GetJson("/Ajax/UpdateGlobalSettings?" + query.Replace("{port}", H.Port.ToString())).mmStatus);
            // The timeout must still be 5000: a refused request writes nothing, not even its valid
            // network_timeout=8000.
            Assert.Equal(5000L, H.Scalar("SELECT MM_CFG_TIMEOUT_MS FROM config"));
        }
    }

    /// <summary>Ajax jobs that restart or reset the server, each on a server of its own.</summary>
    public class RestartingPageTests
    {
        [Fact]
        public void UpdateGlobalSettings_writes_the_config()
        {
            // A server of its own, since this job rewrites the config and the shared server's
            // other tests expect the timeout to stay 5000.
            using (var h = new LantaTecHost())
            {
                // rgb_theme is hex, so 112233 must be stored as 0x112233. playlist_interval goes
                // to MM_CFG_INT_1, and enable_vnc=1 must set bit 2 of the startup flag.
                var m = h.GetJson("/Ajax/UpdateGlobalSettings?enable_login=0&enable_vnc=1&enable_oled=0&ar_enforce_off=1&core_server_port=" + h.Port +
                                  "&network_timeout=8000&rgb_theme=112233&playlist_interval=60000&enable_usb=1");
                Assert.True(m.mmStatus == 0, m.mmMessage);
                Assert.Equal(8000L, h.Scalar("SELECT MM_CFG_TIMEOUT_MS FROM config"));
                Assert.Equal(60000L, h.Scalar("SELECT MM_CFG_INT_1 FROM config"));
                Assert.Equal(0x112233L, h.Scalar("SELECT MM_CFG_RGB_THEME FROM config"));
                Assert.Equal(2L, (long)h.Scalar("SELECT MM_CFG_STARTUP_FLAG FROM config") & 2);
            }
        }

        [Fact]
        public void UpdateGlobalSettings_sets_date_time_and_zone_through_the_launchers_stand_ins()
        {
            using (var h = new LantaTecHost(launcher: true))
            {
                string log = Path.Combine(h.Core, "svr", "host", "clock.log");
                File.Delete(log);   // copied from the install, if a run there left one
                var m = h.GetJson("/Ajax/UpdateGlobalSettings?enable_login=0&enable_vnc=0&enable_oled=0&ar_enforce_off=0&core_server_port=" + h.Port +
                                  "&network_timeout=5000&playlist_interval=0&sys_date=2030-01-02&sys_time=03:04:05&sys_zone=Europe/Vienna");
                Assert.True(m.mmStatus == 0, m.mmMessage);
                // Three lines must appear, in this order: the time zone, then the new date with
                // some time, then some date with the new time 03:04:05. Each line starts with two
                // fields without spaces.
                Assert.Matches(@"^\S+ \S+ timedatectl set-timezone Europe/Vienna\n\S+ \S+ date -s 2030-01-02 \d\d:\d\d:\d\d\n\S+ \S+ date -s \d{4}-\d\d-\d\d 03:04:05\n$",
                               File.ReadAllText(log));
            }
        }

        [Fact]
        public void UpdateConfig_writes_every_column_and_restarts()
        {
            using (var h = new LantaTecHost())
            {
                // Builds an update from every column of the current config, changing only the
                // appliance name to "Wall2".
                var query = new List<string>();
                using (var c = h.Open())
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM config";
                    using (var r = cmd.ExecuteReader())
                    {
                        // Only the first row of config is read.
                        r.Read();
                        for (int i = 0; i < r.FieldCount; i++)
                            query.Add(r.GetName(i) + "=" + Uri.EscapeDataString(r.GetName(i) == "MM_CFG_APPLIANCE_NAME" ? "Wall2" : Convert.ToString(r.GetValue(i))));
                    }
                }
                Assert.Equal(0, h.GetJson("/Ajax/UpdateConfig?" + string.Join("&", query)).mmStatus);
                // After answering 0, the server must exit by itself within 20 s with exit code 2,
                // and the new name must then be in the database.
                Assert.True(h.WaitForExit(20000, out int code));
                Assert.Equal(2, code);
                Assert.Equal("Wall2", h.Scalar("SELECT MM_CFG_APPLIANCE_NAME FROM config"));
            }
        }

        [Fact]
        public void UpdateDevConfig_writes_the_display_override()
        {
            using (var h = new LantaTecHost())
            {
                // A single region A, 960x1080, placed at the origin.
                var m = h.GetJson("/Ajax/UpdateDevConfig?devconfig=" + Uri.EscapeDataString("{\"mmRegionID\":\"A\",\"mmArea\":{\"mmLeft\":0,\"mmTop\":0,\"mmWidth\":960,\"mmHeight\":1080}}"));
                Assert.True(m.mmStatus == 0, m.mmMessage);
                string ini = File.ReadAllText(Path.Combine(h.Core, "app", "devconfigex.ini"));
                // The region that was sent is stored inside an mmRegionList.
                Assert.Contains("\"mmRegionList\"", ini);
                // Calling the job again without devconfig must delete the override file.
                Assert.Equal(0, h.GetJson("/Ajax/UpdateDevConfig").mmStatus);
                Assert.False(File.Exists(Path.Combine(h.Core, "app", "devconfigex.ini")));
            }
        }

        [Fact]
        public void UploadInternalFile_installs_a_region_file_and_restarts()
        {
            using (var h = new LantaTecHost())
            {
                var form = new MultipartFormDataContent();
                // The file goes in a multipart field named FileUpload with the file name
                // regions.ini.
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("{\"mmRegionList\":[]}")), "FileUpload", "regions.ini");
                var m = JsonConvert.DeserializeObject<MM_MESSAGE>(h.Http.PostAsync("/Ajax/UploadInternalFile", form).Result.Content.ReadAsStringAsync().Result);
                Assert.Equal(0, m.mmStatus);
                // The uploaded text is installed unchanged as app/devconfigex.ini; the server must
                // then exit with code 2.
                Assert.Equal("{\"mmRegionList\":[]}", File.ReadAllText(Path.Combine(h.Core, "app", "devconfigex.ini")));
                Assert.True(h.WaitForExit(20000, out int code));
                Assert.Equal(2, code);
            }
        }
    }
}
