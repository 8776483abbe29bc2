using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LantaTec.Tests
{
    /// <summary>One started LantaTec with a registered stand-in display host, shared by the API jobs.</summary>
    public sealed class RegisteredHost : IDisposable
    {
        public readonly LantaTecHost Host = new LantaTecHost();
        public readonly FakeDisplayHost Display;
        public readonly MM_MESSAGE Registration;

        /// <summary>
        /// The display host registers once for the whole collection. The reply is kept for the
        /// registration test.
        /// </summary>
        public RegisteredHost()
        {
            Display = new FakeDisplayHost(Host);
            Registration = Display.Register();
        }

        public void Dispose()
        {
            Host.Dispose();
            Display.Dispose();
        }
    }

    [CollectionDefinition("registered")]
    public class RegisteredCollection : ICollectionFixture<RegisteredHost> { }

    /// <summary>The jobs of /quanomex, /mmvb and /Json against one started server.</summary>
    [Collection("registered")]
    public class ApiTests
    {
        readonly LantaTecHost H;
        readonly FakeDisplayHost D;
        readonly RegisteredHost R;

        /// <summary>
        /// D is cleared for each test, so messages caused by an earlier test are not taken by Next.
        /// </summary>
        public ApiTests(RegisteredHost r) { R = r; H = r.Host; D = r.Display; D.Clear(); }

        [Fact]
        public void SaveVideowall_registers_the_display_host_and_replies_with_its_virtual_appliance()
        {
            Assert.Equal(0, R.Registration.mmStatus);
            var v = JsonConvert.DeserializeObject<APPLIANCE_VIRTUAL>(R.Registration.mmResult.ToString());
            Assert.Equal(H.Guid, v.mmAppliance.mmApplianceID);
            // The virtual appliance carries a config timeout of 5000 ms.
            Assert.Equal(5000, v.MM_CFG_TIMEOUT_MS);
        }

        [Fact]
        public void Version_answers_the_registered_api_version()
        {
            var m = H.GetJson("/quanomex/version");
            Assert.Equal(0, m.mmStatus);
            // Only the version prefix is fixed.
            Assert.StartsWith("1.0.0.", (string)m.mmResult);
        }

        [Fact]
        public void CompositionList_lists_the_registered_appliance_and_its_region()
        {
            var app = H.Composition()["mmApplianceList"].Single(a => (string)a["mmApplianceID"] == H.Guid);
            // R1 is the region the display host registered with.
            Assert.Equal("R1", (string)app["mmRegionList"][0]["mmRegionID"]);
        }

        [Fact]
        public void ApplianceRename_tells_the_display_host_and_renames_the_region()
        {
            var body = new MM_APPLIANCE { mmApplianceID = H.Guid, mmApplianceLabel = "VideoWall" };
            body.mmRegionList.Add(new MM_REGION { mmRegionID = "R1", mmRegionLabel = "Left" });
            Assert.Equal(0, H.PostJson("/quanomex/applianceRename", body).mmStatus);
            Assert.NotNull(D.Next("MM_APPLIANCE_RENAME"));
            // Index 0 relies on the registered appliance being the only one listed.
            Assert.Equal("Left", (string)H.Composition()["mmApplianceList"][0]["mmRegionList"][0]["mmRegionLabel"]);
        }

        [Fact]
        public void ApplianceIdentify_sends_a_banner_per_region()
        {
            // Identify names the appliance through the label field, which carries the Guid.
            var m = H.PostJson("/quanomex/applianceIdentify", new MM_LABEL { mmApplianceLabel = H.Guid });
            Assert.Equal(0, m.mmStatus);
            Assert.NotNull(D.Next("MM_APPLIANCE_IDENTIFY"));
        }

        [Fact]
        public void ApplianceLoadInfo_answers_the_display_count()
        {
            // The body is the bare appliance ID as a JSON string.
            var m = H.PostJson("/quanomex/applianceLoadInfo", H.Guid);
            Assert.Equal(0, m.mmStatus);
            Assert.Equal(1, (int)((JObject)m.mmResult)["DisplayCount"]);
        }

        [Fact]
        public void InputServerGroup_add_then_remove()
        {
            var group = new { mmServerGroupID = "G-" + Guid.NewGuid(), mmServerGroupLabel = "Cameras", mmUsername = "", mmPassword = "", mmSourceList = new object[0] };
            Assert.Equal(0, H.PostJson("/quanomex/inputServerGroupAdd", group).mmStatus);
            // The credentials row and the onvif_<ID> table are what the group removal must also
            // delete. The brackets let the table name carry dashes.
            H.Sql("INSERT INTO credentials (MM_CRD_FRIENDLY_NAME, MM_CRD_GUID, MM_CRD_ACCESS_GROUP) VALUES ('Cameras', $g, 0)", ("$g", group.mmServerGroupID));
            H.Sql("CREATE TABLE [onvif_" + group.mmServerGroupID + "] (MM_ROW_ID INTEGER)");
            Assert.Equal(0, H.PostJson("/quanomex/inputServerGroupRemove", new { group.mmServerGroupID }).mmStatus);
            // SQLite counts come back as long, hence 0L.
            Assert.Equal(0L, H.Scalar("SELECT COUNT(*) FROM credentials WHERE MM_CRD_GUID=$g", ("$g", group.mmServerGroupID)));
            Assert.Equal(0L, H.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name=$n", ("$n", "onvif_" + group.mmServerGroupID)));
        }

        static object Layout(string id) => new { mmLayoutID = id, mmLayoutLabel = id, mmMinGridSizeX = 2, mmMinGridSizeY = 2, mmItemList = new object[0] };

        [Fact]
        public void LayoutAdd_stores_the_layout_and_LayoutRemove_deletes_it()
        {
            string id = "L-" + Guid.NewGuid();
            Assert.Equal(0, H.PostJson("/quanomex/layoutAdd", Layout(id)).mmStatus);
            Assert.Equal(1L, H.Scalar("SELECT COUNT(*) FROM layouts WHERE MM_LAY_GUID=$g", ("$g", id)));
            Assert.Contains(H.Composition()["mmLayoutList"], l => (string)l["mmLayoutID"] == id);
            Assert.Equal(0, H.PostJson("/quanomex/layoutRemove", new { mmLayoutID = id }).mmStatus);
            Assert.Equal(0L, H.Scalar("SELECT COUNT(*) FROM layouts WHERE MM_LAY_GUID=$g", ("$g", id)));
        }

        [Fact]
        public void LayoutOpen_plays_the_layout_in_the_region()
        {
            string id = "L-" + Guid.NewGuid();
            H.PostJson("/quanomex/layoutAdd", Layout(id));
            var m = H.GetJson("/quanomex/layoutOpen?mmApplianceID=" + H.Guid + "&mmRegionID=R1&mmLayoutID=" + id);
            Assert.Equal(0, m.mmStatus);
            var sent = D.Next("MM_REGION_UPDATE");
            Assert.Equal(id, (string)((JObject)sent.mmResult)["mmLayout"]["mmLayoutID"]);
        }

        [Fact]
        public void ItemOpen_plays_a_source_in_the_region()
        {
            // The resource travels URL-encoded in the query string.
            var m = H.GetJson("/quanomex/itemOpen?mmApplianceID=" + H.Guid + "&mmRegionID=R1&mmResource=http%3A%2F%2F127.0.0.1%2Fpage.html");
            Assert.Equal(0, m.mmStatus);
            var sent = D.Next("MM_REGION_UPDATE");
            Assert.Contains("page.html", sent.mmResult.ToString());
        }

        static object Region(string layoutId, object items) => new
        {
            mmRegionID = "R1", mmRegionLabel = "Region 1",
            mmArea = new { mmLeft = 0, mmTop = 0, mmWidth = 1920, mmHeight = 1080 },
            mmLayout = new { mmLayoutID = layoutId, mmLayoutLabel = "X", mmMinGridSizeX = 1, mmMinGridSizeY = 1, mmItemList = items },
        };

        [Fact]
        public void RegionUpdate_sends_the_region_and_stores_it_then_RegionClear_empties_it()
        {
            var item = new { mmItemID = "I1", mmSource = new { mmSourceID = "S1", mmResource = "http://127.0.0.1/a.html", mmType = 2, mmSourceGroupID = "R1" },
                             mmPosition = new { mmLeft = 0, mmTop = 0, mmRight = 1, mmBottom = 1 } };
            Assert.Equal(0, H.PostJson("/quanomex/regionUpdate", Region("L-upd", new[] { item })).mmStatus);
            Assert.Single(((JObject)D.Next("MM_REGION_UPDATE").mmResult)["mmLayout"]["mmItemList"]);
            // The composer stores the region on a task of its own.
            string stored = null;
            // Polls for up to about 5 s, because the region is stored on a separate task after the
            // reply.
            for (int i = 0; i < 50 && !(stored ?? "").Contains("L-upd"); i++, Thread.Sleep(100))
                stored = (string)H.Scalar("SELECT MM_REG_REGION FROM regions WHERE MM_REG_GUID='R1'");
            Assert.Contains("L-upd", stored);

            // The clear sends the same region with an empty item list.
            Assert.Equal(0, H.PostJson("/quanomex/regionClear", Region("L-upd", new[] { item })).mmStatus);
            Assert.Empty(((JObject)D.Next("MM_REGION_UPDATE").mmResult)["mmLayout"]["mmItemList"]);
        }

        [Fact]
        public void SourceMediaAdd_stores_a_web_page_and_SourceMediaRemove_deletes_it()
        {
            string id = "S-" + Guid.NewGuid();
            var m = H.PostJson("/quanomex/sourceMediaAdd", new { mmSourceID = id, mmSourceLabel = "Page", mmResource = "http://127.0.0.1/p.html", mmType = 2 });
            Assert.Equal(0, m.mmStatus);
            Assert.Equal(1L, H.Scalar("SELECT COUNT(*) FROM media WHERE MM_MDA_GUID=$g", ("$g", id)));
            Assert.Equal(0, H.PostJson("/quanomex/sourceMediaRemove", new { mmSourceID = id }).mmStatus);
            Assert.Equal(0L, H.Scalar("SELECT COUNT(*) FROM media WHERE MM_MDA_GUID=$g", ("$g", id)));
        }

        [Fact]
        public void SourceMediaAdd_of_a_stored_source_replaces_its_row()
        {
            string id = "S-" + Guid.NewGuid();
            H.PostJson("/quanomex/sourceMediaAdd", new { mmSourceID = id, mmSourceLabel = "Page", mmResource = "http://127.0.0.1/p.html", mmType = 2 });
            Assert.Equal(0, H.PostJson("/quanomex/sourceMediaAdd", new { mmSourceID = id, mmSourceLabel = "Edited", mmResource = "http://127.0.0.1/e.html", mmType = 2 }).mmStatus);
            // group_concat over every row with this ID gives "Edited" alone only if the old row
            // was replaced, not kept beside the new one.
            Assert.Equal("Edited", H.Scalar("SELECT group_concat(MM_MDA_LABEL) FROM media WHERE MM_MDA_GUID=$g", ("$g", id)));
        }

        [Fact]
        public void SourceMediaRemove_of_a_local_source_deletes_its_file_in_local_only()
        {
            File.WriteAllText(Path.Combine(H.Core, "local", "gone.png"), "x");
            File.WriteAllText(Path.Combine(H.Core, "kept.png"), "x");
            // "../kept.png" points outside local. Removing it must leave that file in place.
            foreach (string file in new[] { "gone.png", "../kept.png" })
            {
                Assert.Equal(0, H.PostJson("/quanomex/sourceMediaAdd", new { mmSourceID = file, mmSourceLabel = file, mmResource = file, mmType = 4 }).mmStatus);
                Assert.Equal(0, H.PostJson("/quanomex/sourceMediaRemove", new { mmSourceID = file }).mmStatus);
            }
            Assert.False(File.Exists(Path.Combine(H.Core, "local", "gone.png")));
            Assert.True(File.Exists(Path.Combine(H.Core, "kept.png")));
        }

        [Fact]
        public void Sync_leaves_no_stored_password_on_a_web_page_of_the_composition()
        {
            string id = "S-" + Guid.NewGuid();
            // Credentials are posted base64-encoded.
            string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
            H.PostJson("/quanomex/sourceMediaAdd", new { mmSourceID = id, mmSourceLabel = "Login", mmResource = "http://127.0.0.1/l.html", mmType = 2,
                                                         mmUsername = B64("user"), mmPassword = B64("secret") });
            // The sync must leave the source in the composition without its stored password.
            Assert.Equal(0, H.PostJson("/Json/shareDataOut", new string[0]).mmStatus);
            var source = H.Composition()["altaTecList"].SelectMany(i => i["mmSourceList"]).Single(s => (string)s["mmSourceID"] == id);
            Assert.Null((string)source["mmPassword"]);
        }

        [Fact]
        public void ScheduleAdd_stores_the_task_and_ScheduleRemove_deletes_it()
        {
            string id = "T-" + Guid.NewGuid();
            var task = new { mmScheduleID = id, mmScheduleLabel = "Morning", mmScheduleDayOfWeek = 127, mmScheduleHour = 8, mmScheduleMinute = 0,
                             mmLabel = new { mmApplianceLabel = H.Guid, mmRegionLabel = "R1", mmLayoutLabel = "L" } };
            Assert.Equal(0, H.PostJson("/quanomex/scheduleAdd", task).mmStatus);
            Assert.Equal(1L, H.Scalar("SELECT COUNT(*) FROM schedule WHERE MM_SCH_GUID=$g", ("$g", id)));
            Assert.Equal(0, H.PostJson("/quanomex/scheduleRemove", new { mmScheduleID = id }).mmStatus);
            Assert.Equal(0L, H.Scalar("SELECT COUNT(*) FROM schedule WHERE MM_SCH_GUID=$g", ("$g", id)));
        }

        [Fact]
        public void Mmvb_applianceBridge_takes_any_message()
        {
            var m = H.PostJson("/mmvb/applianceBridge", new MM_MESSAGE { mmStatus = 1, mmMessage = H.Guid });
            Assert.Equal(0, m.mmStatus);
            Assert.Contains(H.Guid, m.mmResult.ToString());
        }

        [Theory]
        [InlineData("upload.html", MM_INPUT_TYPE.MM_WEBPAGE)]
        [InlineData("upload.png", MM_INPUT_TYPE.MM_LOCAL)]
        public void Mmvb_sourceUpload_saves_the_file_in_local_and_adds_it_as_a_source(string file, MM_INPUT_TYPE group)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("<html>hi</html>")), "SourceUpload", file);
            string r = H.Http.PostAsync("/mmvb/sourceUpload", form).Result.Content.ReadAsStringAsync().Result;
            Assert.Equal(0, JsonConvert.DeserializeObject<MM_MESSAGE>(r).mmStatus);
            Assert.True(File.Exists(Path.Combine(H.Core, "local", file)));
            // An uploaded file lands in the input whose ID is int.MaxValue minus the value of its
            // input type.
            var input = H.Composition()["altaTecList"].Single(i => (string)i["altaTecID"] == (int.MaxValue - (int)group).ToString());
            Assert.Contains(input["mmSourceList"], s => (string)s["mmSourceID"] == file);
        }

        [Fact]
        public void ApplianceUpdate_replaces_the_cached_appliance()
        {
            var app = D.Real("Renamed").mmAppliance;
            var m = H.PostJson("/Json/applianceUpdate", new MM_MESSAGE { mmStatus = -3, mmMessage = H.Guid, mmResult = JsonConvert.SerializeObject(app) });
            Assert.Equal(0, m.mmStatus);
            Assert.Equal("Renamed", (string)H.Composition()["mmApplianceList"][0]["mmApplianceLabel"]);
            // Restores the real appliance, so later tests in the collection see its original
            // label.
            H.PostJson("/Json/applianceUpdate", new MM_MESSAGE { mmStatus = -3, mmMessage = H.Guid, mmResult = JsonConvert.SerializeObject(D.Real().mmAppliance) });
        }

        [Fact]
        public void PlaylistHeartbeat_reaches_the_display_host()
        {
            // The display host gets MM_PLAYLIST at most every 25 s (counted from the server's start).
            MM_MESSAGE playlist = null;
            // Up to 4 heartbeats, since one sent inside the 25 s window gets no MM_PLAYLIST.
            for (int i = 0; i < 4 && playlist == null; i++)
            {
                Assert.Equal(0, H.PostJson("/Json/playlistHeartbeat", new MM_MESSAGE { mmStatus = -4, mmMessage = H.Guid }).mmStatus);
                playlist = D.Next("MM_PLAYLIST");
            }
            Assert.NotNull(playlist);
        }

        [Fact]
        public void ScriptInstance_is_passed_to_the_display_host()
        {
            var m = H.PostJson("/Json/scriptInstance", new MM_SCRIPT_INSTANCE { mmScriptName = "s", mmScriptID = "1" });
            Assert.Equal(0, m.mmStatus);
            Assert.NotNull(D.Next("MM_SCRIPT_INSTANCE"));
        }

        [Theory]
        [InlineData("/Json/GetConfig")]
        [InlineData("/Json/GetCredentials")]
        public void GetConfig_and_GetCredentials_are_unsupported(string url)
        {
            Assert.Equal("{\"ERROR\":\"unsupported\"}", H.GetString(url).Trim());
        }

        [Fact]
        public void Json_test_echoes_the_command()
        {
            var r = H.Http.PostAsync("/Json/json_test", new StringContent("{\"Command\":1,\"Details\":\"hi\"}", Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
            Assert.Contains("These are the details you sent: hi", r.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void WebSocket_update_model_receives_the_composition_after_a_change()
        {
            using (var ws = new ClientWebSocket())
            {
                // id=T1 names this socket's session. The change below is made as T2, so this
                // session is not skipped.
                ws.ConnectAsync(new Uri("ws://127.0.0.1:" + H.Port + "/?id=T1&func=MM_UPDATE_MODEL"), CancellationToken.None).Wait();
                Thread.Sleep(300);
                // The push names the session that made the change (?id=) and skips that session.
                H.PostJson("/quanomex/regionUpdate?id=T2", Region("L-ws", new object[0]));
                // Joins the message fragments, up to 1 MiB per read, until EndOfMessage.
                var buf = new byte[1 << 20];
                var got = new StringBuilder();
                // Waits at most 10 s for the push.
                var cts = new CancellationTokenSource(10000);
                WebSocketReceiveResult res;
                do
                {
                    res = ws.ReceiveAsync(new ArraySegment<byte>(buf), cts.Token).Result;
                    got.Append(Encoding.UTF8.GetString(buf, 0, res.Count));
                } while (!res.EndOfMessage);
                // The push starts with the ID of the session that made the change, followed by a
                // space.
                Assert.StartsWith("T2 ", got.ToString());
                Assert.Contains(H.Guid, got.ToString());
            }
        }

        [Theory]
        [InlineData("/Json/saveVideowall", "{not json")]
        [InlineData("/Json/saveVideowall", "{\"mmStatus\":5}")]
        [InlineData("/Json/applianceUpdate", "{\"mmStatus\":5}")]
        [InlineData("/Json/playlistHeartbeat", "{\"mmStatus\":5}")]
        public void Bad_or_wrong_messages_are_refused(string url, string body)
        {
            // Unparsable JSON and a wrong message code are both refused with -1.
            Assert.Equal(-1, H.PostJson(url, body).mmStatus);
        }

        [Fact]
        public void A_call_for_an_unknown_appliance_is_refused()
        {
            var m = H.PostJson("/quanomex/applianceLoadInfo", "no-such-appliance");
            Assert.NotEqual(0, m.mmStatus);
        }

        [Theory]
        [InlineData("/quanomex/layoutAdd")]
        [InlineData("/quanomex/regionUpdate")]
        [InlineData("/Json/saveVideowall")]
        public void Post_only_jobs_refuse_a_get(string url)
        {
            // A GET on a job that takes only POST is refused with -1.
            Assert.Equal(-1, H.GetJson(url).mmStatus);
        }
    }
}
