/*
 * Lists the cameras of a server reached over HTTPS and creates one or two RTSP sources per camera
 * on the inherited _input.mmSourceList, or fabricates sources when emulated. GetInputs first asks
 * nxFunc for the server's major version. For version 5 and later it opens a session for a token,
 * makes sure HTTP digest is enabled for the user, reads /ec2/getFullInfo, and ends the session
 * afterwards. Camera IDs and names are merged from two lists in the response, de-duplicated,
 * sorted by name and turned into stream URLs on the streaming port. Errors end up in _status, and
 * the method then returns false.
 */
using LantaTec.Properties;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static ELLEDEX.COMMON.MMDebug;
using System.Linq;

namespace AltaTec
{
    public class MMNxWitness : AltaTecBase
    {
        /// <summary>
        /// Same flow as the ONVIF server class. In emulated mode _cred is replaced before
        /// GetEmulatedInputs runs, so the label and URLs come from the generated address and the
        /// NXWITNESS ports.
        /// </summary>
        public MMNxWitness(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_SERVER;
            if (!_bEmulate)
            {
                GetInputs(mode);
            }
            else
            {
                Random rnd = new Random();
                string ip = string.Format("{0}.{1}.{2}.{3}", rnd.Next(1, 255), rnd.Next(1, 255), rnd.Next(1, 255), rnd.Next(1, 255));
                _cred = new MM_CREDENTIALS()
                {
                    MM_CRD_IPV4_ADDRESS = ip,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)AccessGroupType.NXWITNESS].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)AccessGroupType.NXWITNESS,
                    MM_CRD_FRIENDLY_NAME = "NX_EMULATED_" + ip,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)AccessGroupType.NXWITNESS].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };
                GetEmulatedInputs(mode);
            }
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        /// <summary>
        /// QUERY mode returns true at once without any network traffic. In any other mode it
        /// returns true only after getFullInfo gives a non-empty response. Every failure, including
        /// the explicit throw below, ends in the catch, which sets _status and returns false.
        /// </summary>
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            if (mode == AltaTecHelper.MM_MODE.QUERY)
            {
                _status = "";
                return true;
            }
            try
            {
                string host, url, resp;
                string token = null;

                // The major version decides whether a session token is used. When the version is
                // below 5, token stays null and every request relies on the user name and password
                // alone.
                int version = nxFunc.nxGetMajorVersion(_cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS);
                string username = _cred.MM_CRD_USER_NAME;
                string password = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD, _cred.MM_CRD_USER_NAME, MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));

                //login for version >= 5 servers
                if (version >= 5)
                {
                    // The login body is serialized from RootSessionRequest, and setCookie asks the
                    // server to set a session cookie as well as returning the token.
                    RootSessionRequest root = new RootSessionRequest();
                    root.username = username;
                    root.password = password;
                    root.setCookie = true; //ANC-289

                    url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/rest/v1/login/sessions";
                    resp = MMWebReq.Post(JsonConvert.SerializeObject(root, Formatting.None), "application/json; charset=utf-8", url, username, password, null);
                    if (!string.IsNullOrEmpty(resp))
                    {
                        RootSessionAck ack = JsonConvert.DeserializeObject<RootSessionAck>(resp);
                        // From here on, the token is passed with each request so that the calls
                        // run inside this session.
                        token = ack.token; //ANC-289 set token

                        // The user record is read by user name, which is needed to see whether
                        // digest authentication is enabled.
                        url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/rest/v1/users/" + root.username + "?_keepDefault=true";
                        resp = MMWebReq.Get_s("application/json; charset=utf-8", url, username, password, token);
                        if (!string.IsNullOrEmpty(resp))
                        {
                            RootUser user = JsonConvert.DeserializeObject<RootUser>(resp);
                            // When digest is off, a PATCH turns it on. The response is not
                            // checked, so a refused change does not stop the camera query.
                            if (!user.isHttpDigestEnabled) //need to enable Digest
                            {
                                RootUserData tmp = new RootUserData();
                                tmp.isHttpDigestEnabled = true;
                                // The user's own (decrypted) password is sent back unchanged.
                                tmp.password = password;
                                url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/rest/v1/users/" + root.username;
                                resp = MMWebReq.Patch(JsonConvert.SerializeObject(tmp, Formatting.None), "application/json; charset=utf-8", url, username, password, token);
                            }
                        }
                    }
                }

                // This request is made for every version and carries the token when one was
                // obtained.
                url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/ec2/getFullInfo";
                resp = MMWebReq.Get_s("application/json; charset=utf-8", url, username, password, token);
                if (!string.IsNullOrEmpty(resp))
                {
                    List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();
                    nxParams paraLst = JsonConvert.DeserializeObject<nxParams>(resp);

                    // Cameras from the user-attribute list are taken first, and each needs both an
                    // ID and a name.
                    if (null != paraLst.cameraUserAttributesList)
                    {
                        foreach (nxCamerauserAttribute camattr in paraLst.cameraUserAttributesList)
                        {
                            if (!string.IsNullOrEmpty(camattr.cameraId) && !string.IsNullOrEmpty(camattr.cameraName))
                            {
                                inputs.Add(new KeyValuePair<string, string>(camattr.cameraId, camattr.cameraName));
                            }
                        }
                    }
                    // Entries from the camera list are added next. A camera is added only if its
                    // ID is not already present and it has an ID, a name and a URL.
                    if (null != paraLst.cameras)
                    {
                        foreach (nxCamera cam in paraLst.cameras)
                        {
                            // The check walks the whole list, so an ID seen in either list is
                            // added once only, and the first name found for it is kept.
                            bool bExists = false;
                            foreach (var pair in inputs)
                            {
                                if (cam.id == pair.Key)
                                {
                                    bExists = true;
                                }
                            }
                            if (!bExists && !string.IsNullOrEmpty(cam.id) && !string.IsNullOrEmpty(cam.name) && !string.IsNullOrEmpty(cam.url))
                            {
                                inputs.Add(new KeyValuePair<string, string>(cam.id, cam.name));
                            }
                        }
                    }
                    if (inputs.Count > 0)
                    {
                        // Sorting by camera name uses the default string comparer, so sources
                        // appear alphabetically by name rather than in server order.
                        inputs = inputs.OrderBy(x => x.Value).ToList();
                    }
                    foreach (var pair in inputs)
                    {
                        MM_SOURCE source = new MM_SOURCE()
                        {
                            mmResource = string.Format(@"RTSP://{0}:{1}/{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_STREAMING, pair.Key.TrimStart('{').TrimEnd('}')),
                            mmSourceID = string.Format(@"RTSP://{0}:{1}/{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_STREAMING, pair.Key.TrimStart('{').TrimEnd('}')),
                            mmSourceLabel = _s1 + " " + pair.Value,
                            mmType = _input.mmType,
                            mmSourceGroupID = _cred.MM_CRD_GUID,
                            mmPlaybackCache = (uint)_cred.MM_CRD_VIDEO_CACHE,
                            mmPreferUDP = (uint)((_cred.MM_CRD_FLAGS & (int)(MMConst.MM_FLAGS.FL_UDP)) == (int)(MMConst.MM_FLAGS.FL_UDP) ? 1 : 0),
                        };
                        _input.mmSourceList.Add(source);
                        // When the MAIN or the ALL credential flag is fully set, a second source
                        // is added for the same camera with ?stream=1 on the URL and the _s2
                        // prefix on the label.
                        if ((_cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN) == (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN || (_cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL) == (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL)
                        {
                            source = new MM_SOURCE()
                            {
                                mmResource = string.Format(@"RTSP://{0}:{1}/{2}?stream=1", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_STREAMING, pair.Key.TrimStart('{').TrimEnd('}')),
                                mmSourceID = string.Format(@"RTSP://{0}:{1}/{2}?stream=1", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_STREAMING, pair.Key.TrimStart('{').TrimEnd('}')),
                                mmSourceLabel = _s2 + " " + pair.Value,
                                mmType = _input.mmType,
                                mmSourceGroupID = _cred.MM_CRD_GUID,
                                mmPlaybackCache = (uint)_cred.MM_CRD_VIDEO_CACHE,
                                mmPreferUDP = (uint)((_cred.MM_CRD_FLAGS & (int)(MMConst.MM_FLAGS.FL_UDP)) == (int)(MMConst.MM_FLAGS.FL_UDP) ? 1 : 0),
                            };
                            _input.mmSourceList.Add(source);
                        }
                    }
                    // The session is deleted only on this success path. If an exception occurs
                    // after login, the session is not ended here.
                    if (null != token)
                    {
                        //logout from nx server
                        url = "https://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/rest/v1/login/sessions/" + token;
                        resp = MMWebReq.Delete("application/json; charset=utf-8", url, username, password, null);
                    }
                    _status = "";
                    return true;
                }
                else
                {
                    // An empty getFullInfo response is turned into an exception so the catch
                    // records a message that includes the detected version.
                    throw new System.ArgumentException($"communication failure with v{version} server");
                }
            }
            catch (Exception e)
            {
                _status = strings.MM_ERROR + ": " + e.Message;
            }
            return false;
        }


        /// <summary>
        /// Creates _EMULATE_STREAM_COUNT fake sources that have only a label, a resource and a
        /// type. Group ID, cache and UDP preference keep their defaults, and the method returns
        /// true whatever the count.
        /// </summary>
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < _EMULATE_STREAM_COUNT; i++)
            {
                // The URL uses the access port. With i = 0 it ends in /rtsp/00000, and the label
                // starts with the friendly name and the index.
                inputs.Add(new KeyValuePair<string, string>(string.Format("RTSP://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS, i), string.Format("{0} {1} Five ؠ ؠؠؠؠ ؠ ؠ Lamps", _cred.MM_CRD_FRIENDLY_NAME, i)));
            }
            if (inputs.Count > 0)
            {
                foreach (var pair in inputs)
                {
                    MM_SOURCE ms = new MM_SOURCE()
                    {
                        mmSourceLabel = pair.Value,
                        mmResource = pair.Key,
                        mmType = _input.mmType,
                    };
                    _input.mmSourceList.Add(ms);
                }
            }
            return true;
        }
    }
}
