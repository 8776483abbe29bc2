using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.COMMON;
using Xunit;

namespace ZalmeRex.Tests
{
    /// <summary>
    /// The rules the region updates rest on, in-process: a wall of one 1920x1080 region, a layout
    /// given through the full info, the update read at the core.
    /// </summary>
    public class NxDesktopRules : IClassFixture<FakeCore>
    {
        const string Camera = "0f6c3b1e-6a53-4a9b-9a51-7c1d2e3f4a01";
        const string Fisheye = "0f6c3b1e-6a53-4a9b-9a51-7c1d2e3f4a02";
        const string Server = "0f6c3b1e-6a53-4a9b-9a51-7c1d2e3f4a03";
        const string Page = "0f6c3b1e-6a53-4a9b-9a51-7c1d2e3f4a04";
        readonly FakeCore _core;
        readonly MM_APPLIANCE _appliance;

        public NxDesktopRules(FakeCore core)
        {
            _core = core;
            _appliance = core.Composition.mmApplianceList.FirstOrDefault() ?? core.AddAppliance("Rules", 1);
            Program._cred = new MM_CREDENTIALS { MM_CRD_IPV4_ADDRESS = "127.0.0.1", MM_CRD_PORT_ACCESS = 7001, MM_CRD_GUID = "nx-input", MM_CRD_VIDEO_CACHE = 300 };
            Program._coreAddress = "http://127.0.0.1:" + core.Port;
            Program._mmAppliance = _appliance;
        }

        /// <summary>Shows the items on the region and returns what the core gets.</summary>
        MM_REGION Show(params nxItem[] items)
        {
            NxDesktop desktop = new NxDesktop(0, "", NxReportConfig.GetNxWallConfig(_appliance));
            string layoutId = "{" + Guid.NewGuid() + "}";
            nxVideowall wall = NxReportConfig.GetNxWallConfig(_appliance);
            wall.items[0].layoutGuid = layoutId;
            desktop.UpdateFullInfo(new nxParams
            {
                cameras = new List<nxCamera> { new nxCamera { id = "{" + Camera + "}", physicalId = "00-11-22", name = "Door" }, new nxCamera { id = "{" + Fisheye + "}", name = "Hall" } },
                cameraUserAttributesList = new List<nxCamerauserAttribute>
                {
                    new nxCamerauserAttribute { cameraId = "{" + Fisheye + "}", dewarpingParams = "{\"enabled\":true,\"viewMode\":\"2\",\"fovRot\":5,\"xCenter\":0.4,\"yCenter\":0.6,\"radius\":0.45,\"hStretch\":1.1}" },
                },
                allProperties = new List<nxAllproperty> { new nxAllproperty { resourceId = "{" + Camera + "}", name = "hasDualStreaming", value = "1" } },
                servers = new[] { new nxServer { id = "{" + Server + "}" } },
                webPages = new List<nxWebpage> { new nxWebpage { id = "{" + Page + "}", name = "Status", url = "http://127.0.0.1/status" } },
                layouts = new List<nxLayout> { new nxLayout { id = layoutId, name = "Rules", items = items.ToList() } },
                videowalls = new[] { wall },
            });
            MM_MESSAGE seen = null;
            return _core.AwaitRegion(_appliance.mmRegionList[0].mmRegionID, ref seen, r => r.mmLayout.mmLayoutID == layoutId.Trim('{', '}'));
        }

        static nxItem Item(string cells, string resource = Camera)
        {
            float[] c = cells.Split(',').Select(float.Parse).ToArray();
            return new nxItem { id = "{" + Guid.NewGuid() + "}", resourceId = "{" + resource + "}", left = c[0], top = c[1], right = c[2], bottom = c[3], zoomed = c.Length > 4 ? (int)c[4] : 0, playing = true };
        }

        /// <summary>
        /// Items (left,top,right,bottom in cells[,zoomed]) to rectangles (left,top,right,bottom in
        /// pixels of the region, and how the item is raised).
        /// </summary>
        [Theory]
        [InlineData("0,0,1,1;1,0,2,1;0,1,1,2;1,1,2,2", "0,0,960,540,MM_NONE;960,0,1920,540,MM_NONE;0,540,960,1080,MM_NONE;960,540,1920,1080,MM_NONE")]
        [InlineData("0,0,1,1;1,0,2,1,2", "0,270,960,810,MM_HIDE;0,0,1920,1080,MM_REGION")]                             // full screen hides the others
        [InlineData("0,0,1,1;1,0,2,1,1", "0,270,960,810,MM_NONE;0,0,1920,1080,MM_REGION")]                             // raised over the others
        public void ItemGeometryFitsTheRegion(string cells, string rectangles)
        {
            MM_REGION region = Show(cells.Split(';').Select(c => Item(c)).ToArray());
            Assert.Equal(1920u, region.mmLayout.mmMinGridSizeX);
            Assert.Equal(rectangles, string.Join(";", region.mmLayout.mmItemList.Select(i =>
                string.Format("{0},{1},{2},{3},{4}", i.mmPosition.mmLeft, i.mmPosition.mmTop, i.mmPosition.mmRight, i.mmPosition.mmBottom, i.mmRaised))));
        }

        /// <summary>The item's view and, when it dewarps, the camera's lens parameters.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DewarpJoinsItemViewAndCameraLens(bool enabled)
        {
            nxItem item = Item("0,0,1,1", Fisheye);
            item.dewarpingParams = new nxItemDewarp { enabled = enabled, fov = 1.5f, panoFactor = 2, xAngle = 0.25f, yAngle = -0.5f };
            MM_DEWARP d = Show(item).mmLayout.mmItemList[0].mmPlayList[0].mmDewarp;
            Assert.Equal(enabled ? 1u : 0u, d.BSessionEnabled);
            Assert.Equal(new object[] { 2u, 1.5f, 0.25f, -0.5f }, new object[] { d.PanoFactor, d.FOV, d.XAngle, d.YAngle });
            Assert.Equal(enabled ? new object[] { 2u, 5f, 0.4f, 0.6f, 0.45f, 1.1f } : new object[] { 1u, 0f, 0.5f, 0.5f, 0.5f, 1f },
                         new object[] { d.BHorViewMode, d.FOVRot, d.XCenter, d.YCenter, d.Radius, d.HStretch });
        }

        /// <summary>The source each resource becomes (flags: 1 second stream).</summary>
        [Theory]
        [InlineData(Camera, 0, "MM_SERVER", "RTSP://127.0.0.1:7001/" + Camera, "Door")]
        [InlineData(Camera, 1, "MM_SERVER", "RTSP://127.0.0.1:7001/" + Camera + "?stream=1", "Door")]
        [InlineData(Fisheye, 1, "MM_SERVER", "RTSP://127.0.0.1:7001/" + Fisheye, "Hall")]                             // no second stream
        [InlineData("0f6c3b1e-0000-0000-0000-000000000000", 0, "MM_SERVER", "RTSP://127.0.0.1:7001/unable-to-determine-url", "unable-to-determine-url")]
        [InlineData(Server, 0, "MM_APPLICATION", "app_resource_monitor.exe", null)]
        [InlineData(Page, 0, "MM_WEBPAGE", "http://127.0.0.1/status", "Status")]
        public void ResourceBecomesSource(string resource, int flags, string type, string url, string label)
        {
            Program._cred.MM_CRD_FLAGS = flags;
            MM_SOURCE s = Show(Item("0,0,1,1", resource)).mmLayout.mmItemList[0].mmPlayList[0];
            Assert.Equal(new object[] { type, url, label }, new object[] { s.mmType.ToString(), s.mmResource, s.mmSourceLabel });
        }
    }
}
