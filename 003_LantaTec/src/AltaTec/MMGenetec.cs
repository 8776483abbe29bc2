/*
 * Discovers cameras through a Web SDK over HTTP and publishes a live and, by flag, a low
 * resolution RTSP source per camera into _input.mmSourceList. The constructor either calls
 * GetInputs with the given mode or, with emulation on, replaces _cred with generated credentials
 * and calls GetEmulatedInputs. GetInputs makes one request for the list of camera entity GUIDs,
 * then one request per GUID for its name, collecting (URL, label) pairs before converting them to
 * MM_SOURCE entries. The nested classes mirror the JSON of those two replies, and _status, shared
 * across the loop, decides the return value.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using LantaTec.Properties;

namespace AltaTec
{
    public class MMGenetec : AltaTecBase
    {
        public MMGenetec(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_SERVER;

            if (!_bEmulate)
            {
                GetInputs(mode);
            }
            else
            {
                Random r = new Random();
                // Each octet is 1 to 254 from Random.Next(1, 255); the caller's credentials are
                // dropped and the GUID is taken from _input.altaTecID.
                String emu_ip = String.Format("{0}.{1}.{2}.{3}", r.Next(1, 255), r.Next(1, 255), r.Next(1, 255), r.Next(1, 255));
                _cred = new MM_CREDENTIALS
                {
                    MM_CRD_IPV4_ADDRESS = emu_ip,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)MMConst.MM_CRD_ACCESS_GROUP.MM_GENETEC].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_GENETEC,
                    MM_CRD_FRIENDLY_NAME = "GT_EMULATED_" + emu_ip,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)MMConst.MM_CRD_ACCESS_GROUP.MM_GENETEC].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };
                GetEmulatedInputs(mode);
            }

            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        /// <summary>
        /// Shape of the entity list reply: Rsp.Status is compared with "Ok", and on any other
        /// status the first Result element's Message is reported.
        /// </summary>
        public class GenetecCameraRoot
        {
            public RspCamera Rsp { get; set; }
        }

        public class RspCamera
        {
            public string Status { get; set; }
            public EntityGuid[] Result { get; set; }
        }


        public class EntityGuid
        {
            public string Guid { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Shape of the per-entity reply; GetInputs reads only Rsp.Status, Result.Message and
        /// Result.Entity.Name from it.
        /// </summary>
        public class GenetecLabelRoot
        {
            public RspLabel Rsp { get; set; }
        }

        public class RspLabel
        {
            public string Status { get; set; }
            public Result Result { get; set; }
        }

        public class Result
        {
            public Entity Entity { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Only Name is read by GetInputs; the other properties are filled by deserialization and
        /// left unused.
        /// </summary>
        public class Entity
        {
            public string Application { get; set; }
            public object[] Behaviors { get; set; }
            public object[] EventToActions { get; set; }
            public DateTime CreatedOn { get; set; }
            public object[] CustomFields { get; set; }
            public string Description { get; set; }
            public int EntitySubType { get; set; }
            public string EntityType { get; set; }
            public string Guid { get; set; }
            public bool HiddenFromUI { get; set; }
            public object[] HierarchicalChildren { get; set; }
            public string[] HierarchicalParents { get; set; }
            public bool IsDisposed { get; set; }
            public bool IsInMaintenance { get; set; }
            public bool IsMaintenanceSupported { get; set; }
            public bool IsOnline { get; set; }
            public object[] LinkedMaps { get; set; }
            public int LogicalId { get; set; }
            public DateTime ModifiedOn { get; set; }
            public object MaintenanceEndTime { get; set; }
            public object MaintenanceReason { get; set; }
            public string Name { get; set; }
            public string OwnerRole { get; set; }
            public string OwnerRoleType { get; set; }
            public string RunningState { get; set; }
            public object[] SupportedCustomEvents { get; set; }
            public string[] SupportedEvents { get; set; }
            public bool Synchronised { get; set; }
        }

        /// <summary>
        /// Appended to the configured user name on every request made by GetInputs.
        /// </summary>
        private static readonly string _applicationId = ";YOUR_APPLICATION_ID";
        /// <summary>
        /// NEW mode returns true with no request. Otherwise an empty list reply returns false with
        /// _status unchanged, and an exception outside the per-GUID try sets _status and returns
        /// false.
        /// </summary>
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            if (mode == AltaTecHelper.MM_MODE.NEW)
            {
                _status = "";
                return true;
            }

            try
            {
                string userName = _cred.MM_CRD_USER_NAME + _applicationId;
                // Decryption uses the bare user name, not the suffixed one sent to the server.
                string passWord = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD, _cred.MM_CRD_USER_NAME, MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));
                String url = @"http://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + @"/WebSdk/report/EntityConfiguration?q=EntityTypes@Camera";
                // Logs the bare user name and the list URL; the password is not part of the
                // message.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetInputs Genetec userKey: " + _cred.MM_CRD_USER_NAME + " websdk: " + url + " ");


                String hResp = MMWebReq.Get_s("text/json", url, userName, passWord);
                if (!String.IsNullOrEmpty(hResp))
                {
                    // Cleared before the loop so a status left by an earlier call cannot make this
                    // call return false.
                    _status = "";
                    List<KeyValuePair<string, string>> inputList = new List<KeyValuePair<string, string>>();

                    GenetecCameraRoot gc = JsonConvert.DeserializeObject<GenetecCameraRoot>(hResp);
                    if (gc != null && gc.Rsp != null && gc.Rsp.Status != null)
                    {
                        if (gc.Rsp.Status == "Ok")
                        {
                            // An "Ok" reply without a Result array makes foreach throw, which the
                            // outer catch turns into an error status and false.
                            foreach (EntityGuid guid in gc.Rsp.Result)
                            {
                                try
                                {
                                    // One extra request per camera, so N cameras cost N + 1 HTTP
                                    // calls; the GUID is the path segment here and in both stream
                                    // URLs.
                                    url = @"http://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + @"//WebSdk//entity//basic//" + guid.Guid;
                                    hResp = MMWebReq.Get_s("text/json", url, userName, passWord);
                                    if (!String.IsNullOrEmpty(hResp))
                                    {
                                        GenetecLabelRoot gl = JsonConvert.DeserializeObject<GenetecLabelRoot>(hResp);
                                        if (gl != null && gl.Rsp != null && gl.Rsp.Status != null)
                                        {
                                            if (gl.Rsp.Status == "Ok")
                                            {
                                                inputList.Add(new KeyValuePair<string, string>(
                                                    String.Format("RTSP://{0}:{1}/{2}/live",
                                                        _cred.MM_CRD_IPV4_ADDRESS,
                                                        _cred.MM_CRD_PORT_STREAMING,
                                                        guid.Guid),
                                                    _s1 + " " + gl.Rsp.Result.Entity.Name));

                                                // The lowres stream is added when every bit of
                                                // MM_CRD_FLG_MAIN, or every bit of MM_CRD_FLG_ALL,
                                                // is set in the flags, giving two sources for that
                                                // camera.
                                                if ((_cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN) == (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN || (_cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL) == (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL)
                                                {
                                                    inputList.Add(new KeyValuePair<string, string>(
                                                        String.Format("RTSP://{0}:{1}/{2}/lowres",
                                                            _cred.MM_CRD_IPV4_ADDRESS,
                                                            _cred.MM_CRD_PORT_STREAMING,
                                                            guid.Guid),
                                                        _s2 + " " + gl.Rsp.Result.Entity.Name));
                                                }
                                            }
                                            else if (gl.Rsp.Result != null && gl.Rsp.Result != null && gl.Rsp.Result.Message != null)
                                            {
                                                // A non-Ok entity reply adds nothing for that
                                                // camera, and its message makes the final return
                                                // false even when other cameras succeed.
                                                _status = strings.MM_ERROR + ": " + gl.Rsp.Result.Message;

                                            }

                                        }
                                    }

                                }
                                catch (Exception guidExcep)
                                {
                                    // One failed camera is recorded and the loop moves on; the
                                    // recorded message is kept for the result.
                                    _status = strings.MM_ERROR + ": " + guidExcep.Message;
                                }

                            }
                        }
                        else if (gc.Rsp.Result != null && gc.Rsp.Result != null && gc.Rsp.Result[0] != null && gc.Rsp.Result[0].Message != null)
                        {
                            // A non-Ok list reply with an empty Result array throws at index 0 and
                            // ends in the outer catch instead.
                            _status = strings.MM_ERROR + ": " + gc.Rsp.Result[0].Message;
                        }
                    }

                    // Runs even when _status carries an error, so a false return can come with
                    // sources already added to mmSourceList.
                    foreach (KeyValuePair<string, string> pair in inputList)
                    {
                        MM_SOURCE src = new MM_SOURCE
                        {
                            mmSourceLabel = pair.Value,
                            mmResource = pair.Key,
                            mmSourceID = pair.Key,
                            mmType = _input.mmType,
                            mmSourceGroupID = _cred.MM_CRD_GUID,
                            mmPlaybackCache = (uint)_cred.MM_CRD_VIDEO_CACHE,
                            mmPreferUDP = (uint)((_cred.MM_CRD_FLAGS & (int)(MMConst.MM_FLAGS.FL_UDP)) == (int)(MMConst.MM_FLAGS.FL_UDP) ? 1 : 0)

                        };
                        _input.mmSourceList.Add(src);
                    }

                    // Succeeds only if no per-camera or list error was set above.
                    return String.IsNullOrEmpty(_status);
                }
            }
            catch (Exception excep)
            {
                _status = strings.MM_ERROR + ": " + excep.Message;
            }

            return false;
        }

        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            List<KeyValuePair<string, string>> inputList = new List<KeyValuePair<string, string>>();

            for (int i = 0; i < _EMULATE_STREAM_COUNT; i++)
            {
                inputList.Add(
                new KeyValuePair<string, string>(
                    string.Format("RTSP://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS, i), string.Format("{0} {1} Five ؠ ؠؠؠؠ ؠ ؠ Lamps", _cred.MM_CRD_FRIENDLY_NAME, i)));
            }

            if (inputList.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in inputList)
                {
                    MM_SOURCE src = new MM_SOURCE
                    {
                        mmSourceLabel = pair.Value,
                        mmResource = pair.Key,
                        mmType = _input.mmType
                    };
                    _input.mmSourceList.Add(src);
                }
            }

            return true;
        }

    }
}
