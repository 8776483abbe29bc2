using System;
using System.Collections.Generic;

using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using MultiMedia;
using Newtonsoft.Json;
using Xunit;

namespace ELLEDEX.Display.Tests
{
    public class MMParametersTests
    {
        static MMParameters Sample()
        {
            MMParameters p = new MMParameters();
            MMHelper.InitClientParms(1, p);
            p.uintID = 1001;
            p.Open.URL = "rtsp://127.0.0.1:8554/cam 1";
            p.Open.UserName = "op";
            p.Open.OpenParms.BRepeat = 1;
            p.Open.OpenParms.HWnd = new IntPtr(0x3a00007);
            p.Play.StartTime = "2019-01-01T11:11:11";
            p.Window.WindowParms.Placement = new MM_RECT { Left = 10, Top = 20, Right = 640, Bottom = 360 };
            p.Window.WindowParms.TopMost = true;
            p.Dewarp.DewarpParms.BSessionEnabled = 1;
            p.Dewarp.DewarpParms.FOV = 1.5f;
            p.Zoom.ZoomParms = new MM_RECT { Left = 25, Top = 25, Right = 75, Bottom = 75 };
            p.OSD = "Cam 1";
            return p;
        }

        static void AssertSame(MMParameters a, MMParameters b)
        {
            Assert.Equal(JsonConvert.SerializeObject(a), JsonConvert.SerializeObject(b));
            Assert.Equal(a.Open.OpenParms.HWnd, b.Open.OpenParms.HWnd);
        }

        // TCP -LAYOUT=-save writes the sessions' parameters with the pointers and callbacks left out;
        // -open reads them back and matches children to parents by the saved window handle.
        [Fact]
        public void LayoutFileKeepsParametersAndWindowHandle()
        {
            MMParameters saved = Sample();
            saved.Open.OpenParms.PStatusCBKFN = (h, s, m, u) => { };
            var resolver = new MMPropertyRenameAndIgnoreSerializerContractResolver();
            resolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PDataCBKFN", "PDataUserData", "PStatusCBKFN", "PStatusUserData", "PURL", "PReserved");
            resolver.IgnoreProperty(typeof(MM_CLIENT_PLAY), "PStartTime", "PEndTime");
            string json = JsonConvert.SerializeObject(new List<MMParameters> { saved }, Formatting.Indented, new JsonSerializerSettings { ContractResolver = resolver });

            MMParameters read = JsonConvert.DeserializeObject<List<MMParameters>>(json)[0];

            saved.Open.OpenParms.PStatusCBKFN = null;
            AssertSame(saved, read);
            Assert.Equal("60817415", read.Open.OpenParms.HWnd.ToString());
        }

        // A part missing from a layout file stays null, so -open fills it from the defaults.
        [Fact]
        public void LayoutFileWithoutAPartLeavesItNull()
        {
            MMParameters read = JsonConvert.DeserializeObject<MMParameters>("{\"uintID\":7,\"Open\":{\"URL\":\"a\"}}");
            Assert.Null(read.Zoom);
            Assert.Equal("a", read.Open.URL);
        }

        // -CHILD copies the parent's session: same parameters, its own copy, the next child marker.
        [Fact]
        public void ChildSessionIsADeepCopyWithNextMarker()
        {
            MMSession parent = new MMSession(1, Sample(), null);

            MMSession first = parent.DeepCopy();
            MMSession second = parent.DeepCopy();

            Assert.Equal(1u, first._Parms.ChildMarker);
            Assert.Equal(2u, second._Parms.ChildMarker);
            Assert.True(first.IsChild());
            Assert.True(parent.HasChild());
            first._Parms.ChildMarker = 0;
            AssertSame(parent._Parms, first._Parms);
            first._Parms.Window.WindowParms.Placement.Left = 999;
            first._Parms.Open.URL = "other";
            Assert.Equal(10, parent._Parms.Window.WindowParms.Placement.Left);
            Assert.Equal("rtsp://127.0.0.1:8554/cam 1", parent._Parms.Open.URL);
        }

        // Every session starts as an external decoder with the aspect-ratio flag it is given.
        [Theory]
        [InlineData(0u)]
        [InlineData(1u)]
        public void NewSessionIsExternalWithAspectFlag(uint ar)
        {
            MMSession s = new MMSession((int)ar, null, null);
            Assert.Equal(CONTEXT.EXTERNAL, s._Parms.Context);
            Assert.Equal(ar, s._Parms.Source.SourceParms.BEnforceAR);
            Assert.Equal(SHOWSTATE.SHOW, s._Parms.Window.WindowParms.ShowState);
        }
    }
}
