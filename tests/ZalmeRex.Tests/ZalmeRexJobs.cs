using System;
using System.Diagnostics;
using System.Linq;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZalmeRex.Tests
{
    /// <summary>
    /// One test per job: ZalmeRex.exe runs as LantaTec starts it, for an appliance of two regions,
    /// against the Nx server stand-in; the server is driven as an Nx desktop client would.
    /// </summary>
    public class ZalmeRexJobs : IClassFixture<NxServers>
    {
        readonly NxServers _nx;
        public ZalmeRexJobs(NxServers nx) { _nx = nx; }

        /// <summary>
        /// All tests share one server, so each saves its layout under this id. The id is braced
        /// like the server's ids.
        /// </summary>
        const string LayoutId = "{6a1d0c3e-0000-4000-8000-000000000001}";

        /// <summary>Starts the client and waits until its wall bus is up (the full info clears each region).</summary>
        MM_APPLIANCE Start(out Process client, out MM_MESSAGE seen)
        {
            // The label is unique per test because the wall list on the shared server holds every
            // test's walls.
            MM_APPLIANCE a = _nx.Core.AddAppliance("Wall " + Guid.NewGuid().ToString("N").Substring(0, 6), 2);
            client = _nx.StartClient(a);
            seen = null;
            // 'seen' starts at this first message, so later waits only look at what came after it.
            _nx.Core.AwaitRegion(a.mmRegionList[0].mmRegionID, ref seen);
            return a;
        }

        JObject Wall(MM_APPLIANCE a)
        {
            // Server ids are braced. Single fails the test if the wall is missing or listed twice.
            return JArray.Parse(_nx.Get("/ec2/getVideowalls")).Cast<JObject>().Single(w => (string)w["id"] == "{" + a.mmApplianceID + "}");
        }

        /// <summary>Shows a layout of the lobby camera on the first screen.</summary>
        void ShowLobby(MM_APPLIANCE a, ref MM_MESSAGE seen)
        {
            JObject wall = Wall(a);
            // The first screen points at the layout before the layout itself is saved.
            wall["items"][0]["layoutGuid"] = LayoutId;
            _nx.Post("/ec2/saveVideowall", wall.ToString());
            _nx.Post("/ec2/saveLayout", new nxLayout
            {
                id = LayoutId, name = "Lobby",
                items = new System.Collections.Generic.List<nxItem> { new nxItem { id = "{1}", resourceId = "{" + NxServers.Lobby + "}", left = 0, top = 0, right = 1, bottom = 1, playing = true } }
            });
            MM_REGION r = _nx.Core.AwaitRegion(a.mmRegionList[0].mmRegionID, ref seen, x => x.mmLayout.mmItemList.Count == 1);
        }

        /// <summary>Posts a videowallControl to a screen until the expected message arrives (the screen's bus may still be connecting).</summary>
        MM_MESSAGE Control(MM_APPLIANCE a, int region, int operation, object cmd, Func<MM_MESSAGE, bool> match, MM_MESSAGE after)
        {
            // Ten tries of 2 s each, about 20 s in all. The same command is posted again while the
            // screen's bus may still be connecting.
            for (int i = 0; i < 10; i++)
            {
                _nx.Post("/ec2/videowallControl", new
                {
                    videowallGuid = "{" + a.mmApplianceID + "}",
                    instanceGuid = "{" + a.mmRegionList[region].mmRegionID + "}",
                    operation,
                    @params = cmd,
                });
                MM_MESSAGE m = _nx.Core.Await(match, 2000, after);
                if (m != null)
                    return m;
            }
            Assert.Fail("no reply to operation " + operation);
            return null;
        }

        static Func<MM_MESSAGE, bool> RegionOf(MM_APPLIANCE a, Func<MM_REGION, bool> match)
        {
            // This only ever matches the first region, so it suits commands sent to screen 0.
            return m => m.mmStatus == (int)MM_EVENT_ID.MM_REGION_UPDATE && FakeCore.Region(m).mmRegionID == a.mmRegionList[0].mmRegionID && match(FakeCore.Region(m));
        }

        [Fact]
        public void WallIsRegisteredOnTheServer()
        {
            MM_APPLIANCE a = Start(out Process client, out MM_MESSAGE seen);
            nxVideowall wall = Wall(a).ToObject<nxVideowall>();
            Assert.Equal(a.mmApplianceLabel, wall.name);
            Assert.Equal(a.mmRegionList.Select(r => "{" + r.mmRegionID + "}"), wall.items.Select(s => s.guid));
            // Screens sit side by side at 1920-pixel steps, as AddAppliance placed them.
            Assert.Equal(new[] { 0, 1920 }, wall.screens.Select(s => s.desktopLeft));
        }

        [Fact]
        public void SavedLayoutReachesItsRegion()
        {
            MM_APPLIANCE a = Start(out Process client, out MM_MESSAGE seen);
            ShowLobby(a, ref seen);
            _nx.Post("/ec2/saveLayout", new nxLayout
            {
                id = LayoutId, name = "Two cameras",
                items = new System.Collections.Generic.List<nxItem>
                {
                    new nxItem { id = "{1}", resourceId = "{" + NxServers.Lobby + "}", left = 0, top = 0, right = 1, bottom = 1, playing = true },
                    new nxItem { id = "{2}", resourceId = "{" + NxServers.CarPark + "}", left = 1, top = 0, right = 2, bottom = 1, playing = true },
                }
            });
            MM_REGION r = _nx.Core.AwaitRegion(a.mmRegionList[0].mmRegionID, ref seen);
            Assert.Equal("Two cameras", r.mmLayout.mmLayoutLabel);
            Assert.Equal(new[] { "RTSP://127.0.0.1:" + _nx.Port + "/" + NxServers.Lobby, "RTSP://127.0.0.1:" + _nx.Port + "/" + NxServers.CarPark },
                         r.mmLayout.mmItemList.Select(i => i.mmPlayList[0].mmResource));
            Assert.Equal("Car park east", r.mmLayout.mmItemList[1].mmPlayList[0].mmSourceLabel);
            // Two cells across the 1920-wide region are 960 pixels each, so the items end at 960
            // and 1920.
            Assert.Equal(new[] { 960, 1920 }, r.mmLayout.mmItemList.Select(i => i.mmPosition.mmRight));
        }

        [Fact]
        public void VideowallControlEditsTheRegion()
        {
            MM_APPLIANCE a = Start(out Process client, out MM_MESSAGE seen);
            ShowLobby(a, ref seen);
            // Each call passes the last match forward, so it waits only for a message that came
            // after the previous step.
            seen = Control(a, 0, 6, new { sequence = "1", uuid = "{3}", resource = NxServers.CarPark, geometry = "{\"x\":1,\"y\":0,\"width\":1,\"height\":1}" },
                           RegionOf(a, r => r.mmLayout.mmItemList.Count == 2), seen);
            Assert.Equal("RTSP://127.0.0.1:" + _nx.Port + "/" + NxServers.CarPark, FakeCore.Region(seen).mmLayout.mmItemList[1].mmPlayList[0].mmResource);

            seen = Control(a, 0, 4, new { sequence = "2", uuid = "{3}", role = "0" },
                           RegionOf(a, r => r.mmLayout.mmItemList[1].mmRaised == MM_RAISE_ITEM.MM_REGION), seen);
            // Raising the new item reports the first item as hidden.
            Assert.Equal(MM_RAISE_ITEM.MM_HIDE, FakeCore.Region(seen).mmLayout.mmItemList[0].mmRaised);

            seen = Control(a, 0, 12, new { sequence = "3", value = "false" },
                           RegionOf(a, r => r.mmLayout.mmItemList.All(i => i.mmPlayList[0].mmPlay.mmPaused)), seen);

            seen = Control(a, 0, 7, new { sequence = "4", uuid = "{3}" },
                           RegionOf(a, r => r.mmLayout.mmItemList.Count == 1), seen);
            // The remaining item's id comes back without the braces the server uses.
            Assert.Equal("1", FakeCore.Region(seen).mmLayout.mmItemList[0].mmItemID);
        }

        [Fact]
        public void RenamedWallIsReported()
        {
            MM_APPLIANCE a = Start(out Process client, out MM_MESSAGE seen);
            JObject wall = Wall(a);
            wall["name"] = "Renamed wall";
            wall["items"][1]["name"] = "Right screen";
            _nx.Post("/ec2/saveVideowall", wall.ToString());
            MM_MESSAGE m = _nx.Core.Await(x => x.mmStatus == (int)MM_EVENT_ID.MM_APPLIANCE_RENAME && x.mmMessage == a.mmApplianceID, 20000, seen);
            Assert.NotNull(m);
            MM_APPLIANCE renamed = JsonConvert.DeserializeObject<MM_APPLIANCE>(m.mmResult.ToString());
            Assert.Equal("Renamed wall", renamed.mmApplianceLabel);
            Assert.Equal(new[] { "Screen 1", "Right screen" }, renamed.mmRegionList.Select(r => r.mmRegionLabel));
        }

        [Fact]
        public void IdentifyIsReported()
        {
            MM_APPLIANCE a = Start(out Process client, out MM_MESSAGE seen);
            MM_MESSAGE m = Control(a, 1, 1, new { sequence = "1" },
                                   x => x.mmStatus == (int)MM_EVENT_ID.MM_APPLIANCE_IDENTIFY && x.mmMessage == a.mmApplianceID, seen);
            // The identify result carries the screen's region id in mmRegionLabel.
            Assert.Equal(a.mmRegionList[1].mmRegionID, JsonConvert.DeserializeObject<MM_LABEL>(m.mmResult.ToString()).mmRegionLabel);
        }

        /// <summary>
        /// The REST calls and the wall bus refuse the certificate this machine does not trust, so the
        /// wall is never registered and the server's layouts never reach the core.
        /// </summary>
        [Fact]
        public void UntrustedServerIsRefused()
        {
            MM_APPLIANCE a = _nx.Core.AddAppliance("Untrusted", 1);
            _nx.StartClient(a, false);
            // A null result means no message about this appliance reached the core within 15 s.
            Assert.Null(_nx.Core.Await(m => m.mmMessage == a.mmApplianceID, 15000));
            Assert.DoesNotContain(a.mmApplianceID, _nx.Get("/ec2/getVideowalls"));
        }

        [Fact]
        public void RemovedWallEndsTheClient()
        {
            MM_APPLIANCE a = Start(out Process client, out MM_MESSAGE seen);
            _nx.Post("/ec2/removeVideowall", new { id = "{" + a.mmApplianceID + "}" });
            // Removing the wall must make the client exit by itself with code 0.
            Assert.True(client.WaitForExit(30000), "ZalmeRex still runs");
            Assert.Equal(0, client.ExitCode);
        }
    }
}
