using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using ELLEDEX.COMMON;
using Microsoft.Data.Sqlite;
using VmsStandIn;
using Xunit;
using static AltaTec.AltaTecHelper;
using GROUP = ELLEDEX.COMMON.MMConst.MM_CRD_ACCESS_GROUP;

namespace AltaTec.Tests
{
    /// <summary>
    /// VmsStandIn on 127.0.0.1 with two cameras (three profiles), and a database made from LantaTec's
    /// schema (bb_org.sql); ONVIF discovery probes the stand-in on WS-Discovery's port, 3702.
    /// </summary>
    public sealed class VmsFixture : IAsyncLifetime
    {
        public CameraList List;
        public StandIn Vms;
        string _dir;

        public async Task InitializeAsync()
        {
            List = new CameraList() { name = "vms.test", user = "operator", password = "Pass word:1", rtspPort = 8554 };
            List.cameras.Add(new Camera()
            {
                id = "0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b", name = "Lobby", mfr = "Acme", model = "Dome",
                profiles = { new CameraProfile() { name = "Main" }, new CameraProfile() { name = "Sub", encoding = "JPEG", width = 640, height = 360, fps = 10 } }
            });
            List.cameras.Add(new Camera()
            {
                id = "7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d", name = "Car park", nxName = "Car park east", mfr = "Acme", model = "Bullet",
                profiles = { new CameraProfile() { name = "Main", width = 2560, height = 1440, fps = 20 } }
            });
            Vms = await StandIn.StartAsync(List, 0, 3702);
            // MMWebReq refuses a certificate that does not validate, so the run trusts the stand-in's.
            Root(s => s.Add(Vms.Certificate));

            _dir = Path.Combine(Path.GetTempPath(), "altatec-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            LantaTec.Program.SQL_FILE = Path.Combine(_dir, "bb.db");
            using (SqliteConnection db = new SqliteConnection("Data Source=" + LantaTec.Program.SQL_FILE))
            {
                db.Open();
                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "bb_org.sql"));
                cmd.ExecuteNonQuery();
            }
            LantaTec.Program._broadcastAddr = IPAddress.Loopback;
            LantaTec.Program.ONVIF_BUILD_SECS = 1;
        }

        static void Root(Action<X509Store> change)
        {
            using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                change(store);
            }
        }

        public async Task DisposeAsync()
        {
            Root(s => s.Remove(Vms.Certificate));
            await Vms.DisposeAsync();
            SqliteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }
    }

    public class InputsTests : IClassFixture<VmsFixture>
    {
        readonly VmsFixture _f;

        public InputsTests(VmsFixture f)
        {
            _f = f;
        }

        MM_CREDENTIALS Cred(GROUP group, int flags = 0, string password = null)
        {
            string user = _f.List.user;
            return new MM_CREDENTIALS()
            {
                MM_CRD_FRIENDLY_NAME = group.ToString(),
                MM_CRD_IPV4_ADDRESS = "127.0.0.1",
                MM_CRD_PORT_ACCESS = _f.Vms.Port,
                MM_CRD_PORT_STREAMING = 554,
                MM_CRD_USER_NAME = user,
                MM_CRD_PASSWORD = MMCipher.Encrypt(password ?? _f.List.password, user, MMCipher.GetSalt(user)),
                MM_CRD_VIDEO_CACHE = 750,
                MM_CRD_FLAGS = flags,
                MM_CRD_ACCESS_GROUP = (int)group,
                MM_CRD_GUID = Guid.NewGuid().ToString("N")
            };
        }

        /// <summary>Connects as the composer does; returns the reply's status and the input built.</summary>
        static (int status, AltaTecBase input) Connect(MM_CREDENTIALS cred, MM_MODE mode = MM_MODE.MM_START)
        {
            AltaTecBase input = null;
            string reply = CheckCredentialsConnection(mode, cred, ref input);
            return (MMJsonHelper.WebResponse(reply).mmStatus, input);
        }

        static List<(string, string)> Sources(AltaTecBase input)
        {
            return input._input.mmSourceList.Select(s => (s.mmResource, s.mmSourceLabel)).ToList();
        }

        [Fact]
        public void Axis_lists_each_camera_profile_on_the_system_name()
        {
            var (status, input) = Connect(Cred(GROUP.MM_AXIS));
            Assert.Equal(0, status);
            Assert.Equal(new[]
            {
                ("RTSP://vms.test:554/media/stream?cameraId=0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b&quality=high&encoding=h264", "(S1) Lobby"),
                ("RTSP://vms.test:554/media/stream?cameraId=0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b&quality=medium&encoding=mjpeg", "(S2) Lobby"),
                ("RTSP://vms.test:554/media/stream?cameraId=7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d&quality=high&encoding=h264", "(S1) Car park"),
            }, Sources(input));
            Assert.All(input._input.mmSourceList, s => Assert.Equal(750u, s.mmPlaybackCache));
        }

        [Fact]
        public void Digifort_lists_each_camera()
        {
            var (status, input) = Connect(Cred(GROUP.MM_DIGIFORT));
            Assert.Equal(0, status);
            Assert.Equal(new[]
            {
                ("rtsp://127.0.0.1:554/Interface/Cameras/Media?Camera=0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b&Profile=Visualization", "(S1) Lobby"),
                ("rtsp://127.0.0.1:554/Interface/Cameras/Media?Camera=7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d&Profile=Visualization", "(S1) Car park"),
            }, Sources(input));
        }

        [Fact]
        public void Genetec_lists_each_camera_entity()
        {
            var (status, input) = Connect(Cred(GROUP.MM_GENETEC));
            Assert.Equal(0, status);
            Assert.Equal(new[]
            {
                ("RTSP://127.0.0.1:554/0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b/live", "(S1) Lobby"),
                ("RTSP://127.0.0.1:554/7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d/live", "(S1) Car park"),
            }, Sources(input));
        }

        [Fact]
        public void Milestone_lists_the_bridge_profiles_stream_uris()
        {
            var (status, input) = Connect(Cred(GROUP.MM_MILESTONE));
            Assert.Equal(0, status);
            Assert.Equal(new[]
            {
                ("rtsp://vms.test:8554/live/0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b/0", "Lobby Main H264 1920x1080 "),
                ("rtsp://vms.test:8554/live/0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b/1", "Lobby Sub JPEG 640x360 "),
                ("rtsp://vms.test:8554/live/7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d/0", "Car park Main H264 2560x1440 "),
            }, Sources(input));
        }

        [Fact]
        public void Nx_lists_cameras_by_user_name_and_keeps_the_users_password()
        {
            var (status, input) = Connect(Cred(GROUP.MM_NXWITNESS));
            Assert.Equal(0, status);
            Assert.Equal(new[]
            {
                ("RTSP://127.0.0.1:554/7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d", "(S1) Car park east"),
                ("RTSP://127.0.0.1:554/0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b", "(S1) Lobby"),
            }, Sources(input));
            // Turning on the user's HTTP digest sends the password back: it must stay the user's own.
            Assert.Equal(_f.List.password, _f.Vms.NxPassword);
        }

        [Fact]
        public void Wavestore_lists_each_camera_number()
        {
            var (status, input) = Connect(Cred(GROUP.MM_WAVESTORE));
            Assert.Equal(0, status);
            Assert.Equal(new[]
            {
                ("RTSP://127.0.0.1:554/rtsp/10001", "(S1) Lobby"),
                ("RTSP://127.0.0.1:554/rtsp/10002", "(S1) Car park"),
            }, Sources(input));
        }

        [Fact]
        public void Onvif_add_discovers_cameras_stores_them_and_start_reloads_them()
        {
            MM_CREDENTIALS cred = Cred(GROUP.MM_ONVIF);
            var (status, input) = Connect(cred, MM_MODE.MM_ADD);
            Assert.Equal(0, status);
            string lobby = "Acme Dome 127.0.0.1:" + _f.Vms.CameraPorts[0];
            string park = "Acme Bullet 127.0.0.1:" + _f.Vms.CameraPorts[1];
            var expected = new[]
            {
                ("rtsp://127.0.0.1:8554/0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b/profile0", lobby + " Main H264 1920x1080 25 FPS"),
                ("rtsp://127.0.0.1:8554/0a6b3c4d-1111-4e5f-8a9b-0c1d2e3f4a5b/profile1", lobby + " Sub JPEG 640x360 10 FPS"),
                ("rtsp://127.0.0.1:8554/7c8d9e0f-2222-4a1b-9c2d-3e4f5a6b7c8d/profile0", park + " Main H264 2560x1440 20 FPS"),
            };
            Assert.Equal(expected, Sources(input).OrderBy(s => s.Item1));

            (status, input) = Connect(cred);
            Assert.Equal(0, status);
            Assert.Equal(expected, Sources(input).OrderBy(s => s.Item1));
        }

        [Theory]
        [InlineData(GROUP.MM_DIGIFORT, 1, "(S2) ", "Profile=Custom&CustomProfile=LowResolution")]
        [InlineData(GROUP.MM_GENETEC, 2, "(S2) ", "/lowres")]
        [InlineData(GROUP.MM_NXWITNESS, 1, "(S2) ", "?stream=1")]
        [InlineData(GROUP.MM_WAVESTORE, 2, "(S2) ", "/rtsp/2000")]
        public void Secondary_stream_flags_add_a_second_source_per_camera(GROUP group, int flags, string label, string resource)
        {
            var (status, input) = Connect(Cred(group, flags));
            Assert.Equal(0, status);
            Assert.Equal(4, input._input.mmSourceList.Count);
            Assert.Equal(2, input._input.mmSourceList.Count(s => s.mmSourceLabel.StartsWith(label) && s.mmResource.Contains(resource)));
        }

        [Theory]
        [InlineData(GROUP.MM_AXIS, 0, 0u)]
        [InlineData(GROUP.MM_AXIS, 4, 1u)]
        [InlineData(GROUP.MM_DIGIFORT, 4, 1u)]
        [InlineData(GROUP.MM_GENETEC, 4, 1u)]
        [InlineData(GROUP.MM_MILESTONE, 4, 1u)]
        [InlineData(GROUP.MM_NXWITNESS, 4, 1u)]
        [InlineData(GROUP.MM_WAVESTORE, 4, 1u)]
        public void Udp_flag_marks_every_source_prefer_udp(GROUP group, int flags, uint udp)
        {
            var (status, input) = Connect(Cred(group, flags));
            Assert.Equal(0, status);
            Assert.NotEmpty(input._input.mmSourceList);
            Assert.All(input._input.mmSourceList, s => Assert.Equal(udp, s.mmPreferUDP));
        }

        [Theory]
        [InlineData(GROUP.MM_AXIS)]
        [InlineData(GROUP.MM_DIGIFORT)]
        [InlineData(GROUP.MM_GENETEC)]
        [InlineData(GROUP.MM_MILESTONE)]
        [InlineData(GROUP.MM_NXWITNESS)]
        [InlineData(GROUP.MM_WAVESTORE)]
        public void A_server_that_refuses_the_login_gives_an_error_and_no_sources(GROUP group)
        {
            var (status, input) = Connect(Cred(group, 0, "wrong"));
            Assert.NotEqual(0, status);
            Assert.Empty(input._input.mmSourceList);
        }

        [Fact]
        public void Onvif_manual_group_add_makes_an_empty_table_only()
        {
            MM_CREDENTIALS cred = Cred(GROUP.MM_ONVIF, 32);
            var (status, input) = Connect(cred, MM_MODE.MM_ADD);
            Assert.Equal(0, status);
            Assert.Empty(input._input.mmSourceList);
            // the table is there and empty: a start finds no media (and no read error)
            (status, input) = Connect(cred);
            Assert.NotEqual(0, status);
            Assert.Equal(LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_NO + " " + LantaTec.Properties.strings.MM_MEDIA,
                         input.GetStatus());
        }

        [Fact]
        public void Onvif_update_keeps_stored_sources_and_adds_new_finds()
        {
            MM_CREDENTIALS cred = Cred(GROUP.MM_ONVIF);
            var (status, input) = Connect(cred, MM_MODE.MM_ADD);
            Assert.Equal(0, status);
            string table = "[onvif_" + cred.MM_CRD_GUID + "]";
            string lost = input._input.mmSourceList[0].mmResource;
            using (SqliteConnection db = new SqliteConnection("Data Source=" + LantaTec.Program.SQL_FILE))
            {
                db.Open();
                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = "DELETE FROM " + table + " WHERE MM_MDA_SOURCE=$src";
                cmd.Parameters.AddWithValue("$src", lost);
                Assert.Equal(1, cmd.ExecuteNonQuery());
            }
            MM_SOURCE manual = new MM_SOURCE() { mmType = MM_INPUT_TYPE.MM_ONVIF, mmSourceLabel = "Hand made", mmResource = "rtsp://10.0.0.9/hand", mmSourceID = "hand-1" };
            Assert.Equal(0, MMJsonHelper.WebResponse(AddDataBaseSource(manual, table)).mmStatus);

            (status, input) = Connect(cred, MM_MODE.MM_UPDATE);
            Assert.Equal(0, status);
            Assert.Equal(4, input._input.mmSourceList.Count);
            Assert.Contains(input._input.mmSourceList, s => s.mmResource == lost);
            Assert.Contains(input._input.mmSourceList, s => s.mmSourceLabel == "Hand made" && s.mmResource == "rtsp://10.0.0.9/hand");

            (status, input) = Connect(cred);
            Assert.Equal(4, input._input.mmSourceList.Count);
        }

        public static IEnumerable<object[]> MediaKinds()
        {
            yield return new object[] { MMWebPage._credStatic, MM_INPUT_TYPE.MM_WEBPAGE, "http://127.0.0.1/page" };
            yield return new object[] { MMApplication._credStatic, MM_INPUT_TYPE.MM_APPLICATION, "/usr/bin/xclock" };
            yield return new object[] { MMVNCClient._credStatic, MM_INPUT_TYPE.MM_VNCCLIENT, "127.0.0.1:5900" };
            yield return new object[] { MMMediaStream._credStatic, MM_INPUT_TYPE.MM_STREAM, "rtsp://127.0.0.1/stream" };
        }

        [Theory]
        [MemberData(nameof(MediaKinds))]
        public void Stored_sources_are_listed_after_add_and_gone_after_remove(MM_CREDENTIALS cred, MM_INPUT_TYPE type, string resource)
        {
            string id = Guid.NewGuid().ToString();
            MM_SOURCE src = new MM_SOURCE() { mmType = type, mmSourceLabel = "Stored " + type, mmResource = resource, mmSourceID = id, mmSourceGroupID = cred.MM_CRD_GUID,
                                          mmSecondary = resource + "/2" };
            Assert.Equal(0, MMJsonHelper.WebResponse(AddDataBaseSource(src, "media")).mmStatus);

            var (status, input) = Connect(cred);
            Assert.Equal(0, status);
            Assert.Equal(new[] { (resource, "Stored " + type) }, Sources(input));
            Assert.Equal(cred.MM_CRD_GUID, input._input.mmSourceList[0].mmSourceGroupID);
            Assert.Equal(resource + "/2", input._input.mmSourceList[0].mmSecondary);

            Assert.Equal(0, MMJsonHelper.WebResponse(RemDataBaseSource(id, "media")).mmStatus);
            (status, input) = Connect(cred);
            Assert.NotEqual(0, status);
            Assert.Empty(input._input.mmSourceList);
        }

        [Fact]
        public void Local_inputs_connect_with_no_sources()
        {
            Assert.Equal(0, Connect(MMLocalFiles._credStatic).status);
            Assert.Equal(0, Connect(MMLocalCapture._credStatic).status);
        }

        [Fact]
        public void Emulated_servers_give_their_stream_count()
        {
            AltaTecBase[] inputs = { new MMWavestore(null, MM_MODE.MM_NONE, true), new MMNxWitness(null, MM_MODE.MM_NONE, true),
                                     new MMDigifort(null, MM_MODE.MM_NONE, true), new MMGenetec(null, MM_MODE.MM_NONE, true) };
            Assert.All(inputs, i => Assert.Equal(AltaTecBase._EMULATE_STREAM_COUNT, i._input.mmSourceList.Count));
        }
    }
}
