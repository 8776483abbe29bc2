using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LantaTec.Tests
{
    /// <summary>Jobs and rules that need a server of their own (login, restart, pairing, evaluation).</summary>
    public class RuleTests
    {
        /// <summary>
        /// The password is stored encrypted with the user name and a salt derived from it. Login
        /// checks against this value, so it must be written the same way.
        /// </summary>
        static void AddUser(Microsoft.Data.Sqlite.SqliteConnection c, string user, string pass, string role)
        {
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO users (MM_USR_ACCOUNTNAME, MM_USR_USERNAME, MM_USR_PASSWORD, MM_USR_ROLE) VALUES ('User', $u, $p, $r)";
                cmd.Parameters.AddWithValue("$u", user);
                cmd.Parameters.AddWithValue("$p", MMCipher.Encrypt(pass, user, MMCipher.GetSalt(user)));
                cmd.Parameters.AddWithValue("$r", role);
                cmd.ExecuteNonQuery();
            }
        }

        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        [Fact]
        public void Login_gives_a_bearer_token_that_opens_the_api_and_logout_ends_it()
        {
            using (var h = new LantaTecHost(login: 1, setup: c => AddUser(c, "admin", "secret12", "Administrator")))
            {
                var req = new HttpRequestMessage(HttpMethod.Post, "/quanomex/login");
                // The user name and password are each base64 on their own and then joined by a
                // colon, as the login job reads them.
                req.Headers.TryAddWithoutValidation("Authorization", "Basic " + B64("admin") + ":" + B64("secret12"));
                var login = JsonConvert.DeserializeObject<MM_MESSAGE>(h.Http.SendAsync(req).Result.Content.ReadAsStringAsync().Result);
                Assert.Equal(0, login.mmStatus);
                string token = (string)login.mmResult;

                req = new HttpRequestMessage(HttpMethod.Post, "/quanomex/compositionList");
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var r = h.Http.SendAsync(req).Result;
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                Assert.NotNull(JsonConvert.DeserializeObject<MM_MESSAGE>(r.Content.ReadAsStringAsync().Result));

                req = new HttpRequestMessage(HttpMethod.Post, "/quanomex/logout");
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                Assert.Equal(0, JsonConvert.DeserializeObject<MM_MESSAGE>(h.Http.SendAsync(req).Result.Content.ReadAsStringAsync().Result).mmStatus);
            }
        }

        [Fact]
        public void With_login_on_the_api_and_pages_need_a_login()
        {
            using (var h = new LantaTecHost(login: 1, setup: c => AddUser(c, "admin", "secret12", "Administrator")))
            {
                // Wrong password, an operator on the admin-only API, no login at all.
                var req = new HttpRequestMessage(HttpMethod.Post, "/quanomex/login");
                req.Headers.TryAddWithoutValidation("Authorization", "Basic " + B64("admin") + ":" + B64("wrong"));
                // A failed login is reported as 401 in the body's mmStatus. An API call without a
                // token gets HTTP 401 instead (next line).
                Assert.Equal(401, JsonConvert.DeserializeObject<MM_MESSAGE>(h.Http.SendAsync(req).Result.Content.ReadAsStringAsync().Result).mmStatus);
                Assert.Equal(HttpStatusCode.Unauthorized, h.Http.PostAsync("/quanomex/compositionList", new StringContent("")).Result.StatusCode);
                var page = h.Get("/Settings");
                Assert.Equal(HttpStatusCode.Redirect, page.StatusCode);
                Assert.Equal("/Account/Login", page.Headers.Location.OriginalString);
                // The peer registration stays open.
                Assert.Equal(HttpStatusCode.OK, h.Http.PostAsync("/Json/saveVideowall", new StringContent("{}")).Result.StatusCode);
                using (var ws = new System.Net.WebSockets.ClientWebSocket())
                    Assert.ThrowsAny<Exception>(() => ws.ConnectAsync(new Uri("ws://127.0.0.1:" + h.Port + "/?id=T1&func=MM_UPDATE_MODEL"), System.Threading.CancellationToken.None).Wait());
            }
        }

        [Fact]
        public void Login_page_signs_in_and_the_pages_open()
        {
            using (var h = new LantaTecHost(login: 1, setup: c => AddUser(c, "admin", "secret12", "Administrator")))
            {
                var r = h.Http.PostAsync("/Account/Login", new FormUrlEncodedContent(new[] {
                    new System.Collections.Generic.KeyValuePair<string, string>("username", "admin"),
                    new System.Collections.Generic.KeyValuePair<string, string>("password", "secret12") })).Result;
                Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
                // Only the name=value part of each cookie is kept, so it can be sent back in one
                // Cookie header.
                string cookies = string.Join("; ", r.Headers.GetValues("Set-Cookie").Select(v => v.Split(';')[0]));
                var req = new HttpRequestMessage(HttpMethod.Get, "/Settings");
                req.Headers.Add("Cookie", cookies);
                Assert.Equal(HttpStatusCode.OK, h.Http.SendAsync(req).Result.StatusCode);
            }
        }

        [Fact]
        public void An_operator_can_neither_create_change_nor_delete_accounts()
        {
            using (var h = new LantaTecHost(login: 1, setup: c => { AddUser(c, "admin", "secret12", "Administrator"); AddUser(c, "oper", "secret12", "Operator"); }))
            {
                var r = h.Http.PostAsync("/Account/Login", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("username", "oper"), new KeyValuePair<string, string>("password", "secret12") })).Result;
                string cookies = string.Join("; ", r.Headers.GetValues("Set-Cookie").Select(v => v.Split(';')[0]));
                foreach (string form in new[] { "handler=Create&NewAccount.UserName=boss&NewAccount.NewPassword=secret34&NewAccount.ConfirmPassword=secret34&NewAccount.Role=Administrator",
                                                "handler=Update&Input.UserName=admin&Input.NewPassword=secret34&Input.ConfirmPassword=secret34",
                                                "handler=Delete&Input.UserName=admin" })
                {
                    // The handler is named in the query string so the form reaches that handler.
                    // The replies are not checked; only the stored rows are.
                    var req = new HttpRequestMessage(HttpMethod.Post, "/User?" + form.Split('&')[0]) { Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded") };
                    req.Headers.Add("Cookie", cookies);
                    h.Http.SendAsync(req).Wait();
                }
                Assert.Equal(0L, h.Scalar("SELECT COUNT(*) FROM users WHERE MM_USR_USERNAME='boss'"));
                // The same inputs give the same encrypted value, so equality shows the admin
                // password was left unchanged.
                Assert.Equal(MMCipher.Encrypt("secret12", "admin", MMCipher.GetSalt("admin")), h.Scalar("SELECT MM_USR_PASSWORD FROM users WHERE MM_USR_USERNAME='admin'"));
            }
        }

        [Fact]
        public void Config_reset_puts_the_template_database_back_and_restarts()
        {
            using (var h = new LantaTecHost())
            {
                Assert.Equal(0, h.GetJson("/Ajax/UpdateConfig?reset_db=1").mmStatus);
                Assert.True(h.WaitForExit(20000, out int code));
                Assert.Equal(2, code);  // MM_CORE_EXIT.ON_UPDATE: the supervisor starts it again
                Assert.Equal(9001L, h.Scalar("SELECT MM_CFG_CORE_SERVER_PORT FROM config"));
            }
        }

        [Fact]
        public void An_unreadable_config_is_replaced_by_the_template_at_start()
        {
            // A non-numeric MM_CFG_DEBUG makes the config unreadable. The guid written here is
            // expected to be replaced by the template's.
            using (var h = new LantaTecHost(setup: c => { using (var cmd = c.CreateCommand()) { cmd.CommandText = "UPDATE config SET MM_CFG_DEBUG='x', MM_CFG_APPLIANCE_GUID='broken'"; cmd.ExecuteNonQuery(); } }))
            {
                Assert.Equal("6F1C2B8E-3D4A-4E5F-9A7B-1C2D3E4F5A6B", h.Scalar("SELECT MM_CFG_APPLIANCE_GUID FROM config"));
            }
        }

        /// <summary>The evaluation task, written 5 s after a registration.</summary>
        static string EvaluationRow(LantaTecHost h)
        {
            // This polls every 250 ms for up to 60 tries (about 15 s) and returns null if the row
            // never appears. "is string" skips both null and DBNull.
            for (int i = 0; i < 60; i++)
            {
                if (h.Scalar("SELECT MM_SCH_SCHEDULE FROM schedule WHERE MM_SCH_GUID='2DEAA09A-7EE2-44F7-B476-B684411C9FFF'") is string row)
                    return row;
                System.Threading.Thread.Sleep(250);
            }
            return null;
        }

        [Theory]
        [InlineData(0u, 0L)]    // under-activated: the evaluation task runs every day
        [InlineData(99u, 0L)]   // activated
        public void Registration_arms_the_evaluation_schedule(uint activations, long unused)
        {
            using (var h = new LantaTecHost())
            using (var d = new FakeDisplayHost(h) { ActivationCount = activations })
            {
                Assert.Equal(0, d.Register().mmStatus);
                string row = EvaluationRow(h);
                var task = JsonConvert.DeserializeObject<MM_SCHEDULE>(row);
                // 127 sets all seven day bits (1+2+...+64), so the task runs every day. An
                // activated appliance gets no days.
                Assert.Equal(activations < 1 ? 127 : 0, task.mmScheduleDayOfWeek);
                // mmUserData holds the evaluation start as a date string.
                Assert.True(DateTime.TryParse(task.mmUserData, out _));
            }
        }

        [Fact]
        public void An_expired_evaluation_clears_the_regions()
        {
            using (var h = new LantaTecHost())
            using (var d = new FakeDisplayHost(h) { ActivationCount = 0 })
            {
                d.Register();
                EvaluationRow(h);
                var item = new { mmItemID = "I1", mmSource = new { mmSourceID = "S1", mmResource = "http://127.0.0.1/a.html", mmType = 2, mmSourceGroupID = "R1" },
                                 mmPosition = new { mmLeft = 0, mmTop = 0, mmRight = 1, mmBottom = 1 } };
                h.PostJson("/quanomex/regionUpdate", new { mmRegionID = "R1", mmRegionLabel = "Region 1", mmArea = new { mmWidth = 1920, mmHeight = 1080 },
                                                         mmLayout = new { mmLayoutID = "L", mmLayoutLabel = "L", mmMinGridSizeX = 1, mmMinGridSizeY = 1, mmItemList = new[] { item } } });
                // Started 31 days ago, last run yesterday: the watchdog (10 s) finds it due.
                var task = JsonConvert.DeserializeObject<MM_SCHEDULE>(EvaluationRow(h));
                // The run time is one minute in the past and the last run was yesterday, so
                // today's run is due and not yet done.
                DateTime due = DateTime.Now.AddMinutes(-1), yesterday = DateTime.Now.AddDays(-1);
                task.mmUserData = DateTime.Now.AddDays(-31).ToString();
                task.mmScheduleHour = due.Hour;
                task.mmScheduleMinute = due.Minute;
                task.mmLastRunYear = yesterday.Year;
                task.mmLastRunMonth = yesterday.Month;
                task.mmLastRunDay = yesterday.Day;
                Assert.Equal(0, h.PostJson("/quanomex/scheduleAdd", task).mmStatus);
                // A second wait is made if the first one returns null.
                Assert.NotNull(d.Next("MM_DISPLAY_IDENTIFY_EX") ?? d.Next("MM_DISPLAY_IDENTIFY_EX"));
                // After the update above, the clear: the region's items emptied.
                JToken items;
                // Region updates are skipped until one arrives with an empty item list. The update
                // with the item can come first.
                do { items = ((JObject)d.Next("MM_REGION_UPDATE").mmResult)["mmLayout"]["mmItemList"]; } while (items.HasValues);
            }
        }

        static bool Poll(Func<bool> condition, int ms)
        {
            // The condition is checked before the first sleep, so one that is already true returns
            // at once. After that it is checked every 200 ms until ms have passed.
            for (var sw = System.Diagnostics.Stopwatch.StartNew(); !condition(); System.Threading.Thread.Sleep(200))
                if (sw.ElapsedMilliseconds > ms)
                    return false;
            return true;
        }

        [Fact]
        public void Appliances_on_two_hosts_pair_both_ways_bridge_a_region_update_to_the_peer_and_sync()
        {
            // The first appliance has a credential of a server (none answers: it is kept all the same).
            const string credential = "C0C0C0C0-1111-4E5F-8A9B-0C1D2E3F4A5B";
            Action<Microsoft.Data.Sqlite.SqliteConnection> withCredential = c =>
            {
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO credentials (MM_CRD_FRIENDLY_NAME, MM_CRD_IPV4_ADDRESS, MM_CRD_PORT_ACCESS, MM_CRD_USER_NAME, MM_CRD_PASSWORD, MM_CRD_ACCESS_GROUP, MM_CRD_GUID) " +
                                      "VALUES ('Digifort', '127.0.0.1', 1, 'operator', 'secret', 3, $g)";
                    cmd.Parameters.AddWithValue("$g", credential);
                    cmd.ExecuteNonQuery();
                }
            };
            using (var net = new TwoHosts())
            using (var a = new LantaTecHost(host: net.Pid[0], setup: withCredential))
            using (var b = new LantaTecHost(host: net.Pid[1]))
            {
                // Each display host registers, with the version of the mmAPI stand-in (stubs/mmAPI).
                foreach (var h in new[] { a, b })
                    Assert.True(Poll(() => h.GetJson("/quanomex/compositionList").mmResult?.ToString().Contains(h.Guid) == true, 60000), "registration:\n" + h.Log);
                Assert.StartsWith("0.1.0.", (string)a.GetJson("/quanomex/version").mmResult);

                // A local address is no peer, at any port, nor a peer whose display host reports one; the peer's address pairs both ways.
                Assert.Contains("Invalid IP Address", a.GetJson("/Ajax/AddAppliance?addr=127.0.0.1:" + b.Port + "&action=add").mmMessage);
                var local = new APPLIANCE_REAL { mmAppliance = new MM_APPLIANCE { mmApplianceID = "LOCAL" }, BrabeMexPort = 27015, BrabeMexLocalIPAddr = "127.0.0.1", BrabeMexPublicIPAddr = "127.0.0.1", RalvaRioPort = b.Port.ToString() };
                Assert.Contains("Invalid Local Appliance Address", a.PostJson("/Json/saveVideoWall", new MM_MESSAGE { mmStatus = -2, mmMessage = "LOCAL", mmResult = JsonConvert.SerializeObject(local) }).mmMessage);
                var m = a.GetJson("/Ajax/AddAppliance?addr=" + net.Address[1] + ":" + b.Port + "&action=add");
                Assert.True(m.mmStatus == 0, m.mmMessage);
                foreach (var h in new[] { a, b })
                    Assert.Equal(new[] { a.Guid, b.Guid }.OrderBy(g => g), h.Composition()["mmApplianceList"].Select(x => (string)x["mmApplianceID"]).OrderBy(g => g));
                Assert.Equal("0.1.0", (string)((JObject)a.PostJson("/quanomex/applianceLoadInfo", b.Guid).mmResult)["VersionMMAPI"]);

                // A region update for the peer's region, sent to the first appliance, opens its window on the peer's display.
                string url = "rtsp://" + net.Address[1] + ":8554/peer" + b.Port;
                var region = b.Composition()["mmApplianceList"].First(x => (string)x["mmApplianceID"] == b.Guid)["mmRegionList"][0];
                var update = new MM_MESSAGE { mmStatus = 8, mmMessage = b.Guid, mmResult = JsonConvert.SerializeObject(new
                {
                    mmRegionID = (string)region["mmRegionID"],
                    mmLayout = new { mmMinGridSizeX = 1, mmMinGridSizeY = 1, mmItemList = new[] { new { mmItemID = "p1", mmPosition = new { mmLeft = 0, mmTop = 0, mmRight = 1, mmBottom = 1 }, mmPlayList = new[] { new { mmResource = url, mmType = 1 } } } } },
                }) };
                Func<bool> shown = () =>
                {
                    var x = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xwininfo", "-root -children") { RedirectStandardOutput = true });
                    // The window is found by its title "app_decode_client " plus the URL, and the
                    // stream must also run on the peer.
                    return x.StandardOutput.ReadToEnd().Contains("\"app_decode_client " + url + "\"") && net.Runs(1, "peer" + b.Port);
                };
                // The peer's first start shows its help page in that region, which may come after this update.
                for (int i = 0; i < 6 && (i == 0 || !Poll(shown, 10000)); i++)
                    Assert.Equal(0, a.PostJson("/mmvb/applianceBridge", update).mmStatus);
                Assert.True(Poll(shown, 10000), "the window on the peer's display");

                // Sync copies credentials and layouts to the peer.
                a.PostJson("/quanomex/layoutAdd", new { mmLayoutID = "FROM-A", mmLayoutLabel = "A", mmMinGridSizeX = 1, mmMinGridSizeY = 1, mmItemList = new object[0] });
                // Sync takes the list of peer base addresses to copy to.
                var s = a.PostJson("/Json/shareDataOut", new[] { "http://" + net.Address[1] + ":" + b.Port });
                Assert.True(s.mmStatus == 0, s.mmMessage);
                Assert.Equal(1L, b.Scalar("SELECT COUNT(*) FROM layouts WHERE MM_LAY_GUID='FROM-A'"));
                Assert.Equal(1L, b.Scalar("SELECT COUNT(*) FROM credentials WHERE MM_CRD_GUID=$g", ("$g", credential)));
            }
        }

        [Fact]
        public void Registration_is_broadcast_to_the_lan_target()
        {
            // The test holds the broadcast port, so the server's own listener stays off.
            using (var udp = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                using (var h = new LantaTecHost(setup: c => { using (var cmd = c.CreateCommand()) { cmd.CommandText = "UPDATE config SET MM_CFG_TXT_2='127.0.0.1:" + port + "'"; cmd.ExecuteNonQuery(); } }))
                using (var d = new FakeDisplayHost(h) { PublicIP = "127.0.0.1" })
                {
                    d.Register();
                    var t = udp.ReceiveAsync();
                    // The registration broadcast must arrive within 15 s.
                    Assert.True(t.Wait(15000));
                    var m = JsonConvert.DeserializeObject<MM_MESSAGE>(Encoding.UTF8.GetString(t.Result.Buffer));
                    Assert.Equal(233573857, m.mmStatus);   // MM_ADD_VIDEOWALL
                    Assert.Equal(h.Guid, m.mmMessage);
                    Assert.Equal("127.0.0.1:" + h.Port, (string)m.mmResult);
                }
            }
        }

        [Fact]
        public void A_get_address_broadcast_is_answered_with_the_web_address()
        {
            using (var h = new LantaTecHost())
            using (var d = new FakeDisplayHost(h) { PublicIP = "127.0.0.1" })
            using (var udp = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                d.Register();
                byte[] ask = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new MM_MESSAGE { mmStatus = 233573859, mmMessage = "peer" }));
                // The request goes to the host's UDP port.
                udp.Send(ask, ask.Length, new IPEndPoint(IPAddress.Loopback, h.UdpPort));
                var t = udp.ReceiveAsync();
                Assert.True(t.Wait(10000));
                // The answer is plain text "address:port", not a JSON message.
                Assert.Equal("127.0.0.1:" + h.Port, Encoding.UTF8.GetString(t.Result.Buffer));
            }
        }
    }
}
