/*
 * Discovers the camera streams of a server through its HTTPS JSON API and turns each camera media
 * profile into a playable RTSP source in _input.mmSourceList. The constructor takes one of two
 * paths: with emulation off it calls GetInputs with the given mode, and with emulation on it
 * replaces _cred with generated credentials and calls GetEmulatedInputs. GetInputs first fetches
 * the system record to learn the server name, then posts a camera list request, builds (URL,
 * label) pairs per profile and converts every pair into an MM_SOURCE. The nested classes are the
 * JSON shapes Newtonsoft deserializes the replies into.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using ELLEDEX.COMMON;
using LantaTec.Properties;

namespace AltaTec
{
    public class MMAxis : AltaTecBase
    {
        /// <summary>
        /// Both branches leave _cred holding the credentials that the label is read from on the
        /// last line, so any change to the friendly name must happen before that line.
        /// </summary>
        public MMAxis(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_SERVER;

            if (!_bEmulate)
            {
                GetInputs(mode);
            }
            else
            {
                Random r = new Random();
                String emu_ip = String.Format("{0}.{1}.{2}.{3}", r.Next(1, 255), r.Next(1, 255), r.Next(1, 255), r.Next(1, 255));
                // The caller's credentials are dropped in emulation; both ports come from the
                // access group table for this type, and the GUID is whatever _input.altaTecID
                // holds after the base constructor.
                _cred = new MM_CREDENTIALS
                {
                    MM_CRD_IPV4_ADDRESS = emu_ip,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)MMConst.MM_CRD_ACCESS_GROUP.MM_AXIS].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_AXIS,
                    MM_CRD_FRIENDLY_NAME = "GT_EMULATED_" + emu_ip,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)MMConst.MM_CRD_ACCESS_GROUP.MM_AXIS].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };
                GetEmulatedInputs(mode);
            }

            // Runs for both paths, so an emulated instance is labelled with the generated name,
            // for example GT_EMULATED_37.201.4.254.
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        public class RootDomain
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ServerDisplayVersion { get; set; }
            public Hardware Hardware { get; set; }
            public string TimeZone { get; set; }
        }

        public class Hardware
        {
            public string ModelName { get; set; }
            public string Vendor { get; set; }
        }

        public class AxisCameraListGet
        {
            public Range Range { get; set; }
        }

        public class Range
        {
            public int StartIndex { get; set; }
            public int NumberOfElements { get; set; }

        }
        public class AxisErrorRoot
        {
            public string Type { get; set; }
            public string Message { get; set; }
        }

        public class AxisCameraRoot
        {
            public Camera[] Cameras { get; set; }
            public bool ContainsLastCamera { get; set; }
        }

        public class Camera
        {
            public Cameraid CameraId { get; set; }
            public Deviceid DeviceId { get; set; }
            public string Name { get; set; }
            public string Model { get; set; }
            public string VideoViewToken { get; set; }
            public Mediaprofile[] MediaProfiles { get; set; }
            public int Status { get; set; }
            public int[] CameraPrivileges { get; set; }
            public string DeviceSerialNumber { get; set; }
            public string Manufacturer { get; set; }
        }

        public class Cameraid
        {
            public string Id { get; set; }
        }

        public class Deviceid
        {
            public string Id { get; set; }
        }

        public class Mediaprofile
        {
            public int QualityLevel { get; set; }
            public int Framerate { get; set; }
            public string Resolution { get; set; }
            public int VideoEncoding { get; set; }
        }

        /// <summary>
        /// Indexed by QualityLevel - 1 and VideoEncoding - 1: QualityLevel 2 selects "medium" and
        /// VideoEncoding 2 selects "mjpeg"; a level of 0 or above 3, or an encoding of 0 or above
        /// 4, falls outside the arrays and throws IndexOutOfRangeException.
        /// </summary>
        public static string[] MM_AXIS_QUALITY = { "high", "medium", "low" };
        public static string[] MM_AXIS_ENCODING = { "h264", "mjpeg", "h264", "mpeg4" };
        /// <summary>
        /// NEW mode returns true with no request and no sources. Otherwise the result is true
        /// whenever the camera list reply is non-empty, even if it only carried an error, and false
        /// when the system call gives no name, the list reply is empty or an exception escapes the
        /// per-camera try; only that exception case writes _status.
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
                string userName = _cred.MM_CRD_USER_NAME;
                // The stored password is decrypted with the user name and a salt obtained from the
                // same user name.
                string passWord = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD, _cred.MM_CRD_USER_NAME, MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));
                string jResp;
                string url;
                List<KeyValuePair<string, string>> inputList = new List<KeyValuePair<string, string>>();

                // test creds and get hostname as alternate IP
                string hostName = null;
                // The system call doubles as a login check: its Name field becomes the host in
                // every RTSP URL built below, in place of the configured IPv4 address.
                url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/Acs/Api/SystemFacade/GetSystem";
                jResp = MMWebReq.Get_s("application/json; charset=utf-8", url, userName, passWord);
                if (!String.IsNullOrEmpty(jResp))
                {
                    RootDomain axisSys = JsonConvert.DeserializeObject<RootDomain>(jResp);
                    if (axisSys != null )
                    {
                        hostName = axisSys.Name;
                    }
                }

                // A failed login, an empty reply or a nameless system stops here with false and
                // leaves _status as it was.
                if (String.IsNullOrEmpty(hostName))
                    return false;


                // A single request asks for up to 5000 cameras starting at index 0;
                // ContainsLastCamera in the reply is not read, so no further pages are requested.
                AxisCameraListGet axisCameraListGet = new AxisCameraListGet();
                axisCameraListGet.Range = new Range();
                axisCameraListGet.Range.StartIndex = 0;
                axisCameraListGet.Range.NumberOfElements = 5000;
                url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/Acs/Api/CameraListFacade/GetCameraList";
                jResp = MMWebReq.Post(JsonConvert.SerializeObject(axisCameraListGet, Formatting.None), "application/json; charset=utf-8", url, userName, passWord);
                if (!String.IsNullOrEmpty(jResp))
                {
                    AxisCameraRoot axisCamRoot = JsonConvert.DeserializeObject<AxisCameraRoot>(jResp);
                    if (axisCamRoot != null && axisCamRoot.Cameras != null)
                    {
                        //iterate cameras
                        foreach (Camera cam in axisCamRoot.Cameras)
                        {
                            // The try is per camera, so a camera with out-of-range profile values
                            // or a null MediaProfiles records an error and the loop moves on;
                            // profiles of that camera added before the failure stay in inputList.
                            try
                            {
                                if (cam.MediaProfiles.Length <= 0)
                                    continue;

                                foreach (Mediaprofile mp in cam.MediaProfiles)
                                {
                                    //quality start at 1
                                    string mediaProfile;
                                    // Chooses the label prefix from the quality name: medium uses
                                    // _s2, low uses _s3 and high falls to the default _s1. For a
                                    // camera named Lobby with QualityLevel 3 the label is _s3
                                    // followed by " Lobby".
                                    switch (MM_AXIS_QUALITY[mp.QualityLevel - 1])
                                    {
                                        case "medium":
                                            mediaProfile = _s2 + " " + cam.Name;
                                            break;
                                        case "low":
                                            mediaProfile = _s3 + " " + cam.Name;
                                            break;
                                        default:
                                            mediaProfile = _s1 + " " + cam.Name;
                                            break;
                                    }

                                    inputList.Add(new KeyValuePair<string, string>(
                                        string.Format(
                                            "RTSP://{0}:{1}/media/stream?cameraId={2}&quality={3}&encoding={4}",
                                            hostName,
                                            _cred.MM_CRD_PORT_STREAMING,
                                            cam.CameraId.Id,
                                            MM_AXIS_QUALITY[(mp.QualityLevel) - 1],
                                            MM_AXIS_ENCODING[(mp.VideoEncoding) - 1]
                                        ),
                                        mediaProfile));
                                }
                                _status = "";
                            }
                            catch (Exception cameraExcep)
                            {
                                _status = strings.MM_ERROR + ": " + cameraExcep.Message;
                            }

                        }

                        // Reached after the loop whatever happened inside it, so a message left by
                        // a failing camera is cleared here.
                        _status = "";
                    }
                    else if (axisCamRoot != null)
                    {
                        // When the reply has no Cameras array it is parsed again as an error
                        // object; its Message, if present, goes into _status, yet the method still
                        // returns true below with no sources added.
                        AxisErrorRoot axisErrRoot = JsonConvert.DeserializeObject<AxisErrorRoot>(jResp);
                        if (axisErrRoot != null && axisErrRoot.Message != null)
                            _status = strings.MM_ERROR + ": " + axisErrRoot.Message;
                    }

                    foreach (KeyValuePair<string, string> pair in inputList)
                    {
                        // Each URL serves as both resource and source ID; mmPreferUDP is 1 only
                        // when every bit of FL_UDP is set in the credential flags.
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

                    return true;
                }
            }
            catch (Exception excep)
            {
                _status = strings.MM_ERROR + ": " + excep.Message;
            }

            return false;
        }

        /// <summary>
        /// Builds _EMULATE_STREAM_COUNT fake sources from the generated credentials with no network
        /// access and always returns true. URLs use the access port with the index appended after
        /// four literal zeros: index 3 gives /rtsp/00003 and index 12 gives /rtsp/000012. Only
        /// label, resource and type are set on each source.
        /// </summary>
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            List<KeyValuePair<string, string>> inputList = new List<KeyValuePair<string, string>>();

            for (int i = 0; i < _EMULATE_STREAM_COUNT; i++)
            {
                inputList.Add(
                new KeyValuePair<string, string>(
                    string.Format("rtsp://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS, i), string.Format("{0} {1} Five ؠ ؠؠؠؠ ؠ ؠ Lamps", _cred.MM_CRD_FRIENDLY_NAME, i)));
            }

            // False when _EMULATE_STREAM_COUNT is zero or negative, leaving mmSourceList
            // untouched.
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
