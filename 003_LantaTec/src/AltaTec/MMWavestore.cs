using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ELLEDEX.COMMON;
using System.Text;

namespace AltaTec
{
    // This class is for the management of server media type input servers
    public class MMWavestore : AltaTecBase
    {
        public MMWavestore(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_SERVER;

            if (!_bEmulate)
            {
                GetInputs(mode);
            }
            else
            {
                // The random address uses octets from 1 to 254, because the upper bound of Next is
                // excluded.
                Random rnd = new Random();
                string ipv4_addr = String.Format("{0}.{1}.{2}.{3}", rnd.Next(1, 255),
                                                     rnd.Next(1, 255),
                                                     rnd.Next(1, 255),
                                                     rnd.Next(1, 255));

                _cred = new MM_CREDENTIALS()
                {
                    MM_CRD_IPV4_ADDRESS = ipv4_addr,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_WAVESTORE].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_WAVESTORE,
                    MM_CRD_FRIENDLY_NAME = "WS_EMULATED_" + ipv4_addr,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)MM_CRED_GROUPS.MM_GROUP_APPLIANCE_WAVESTORE].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };

                GetEmulatedInputs(mode);
            }

            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        // This function gets the input sources
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            // MM_NONE adds no sources and does not contact the appliance.
            if (mode == AltaTecHelper.MM_MODE.MM_NONE)
            {
                _status = "";
                return true;
            }

            try
            {
                string user = _cred.MM_CRD_USER_NAME;
                string pass = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD,
                                               _cred.MM_CRD_USER_NAME,
                                               MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));

                string addr = "http://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + "/simple/Cameras";
                // The camera list is fetched over plain HTTP with the decrypted password. An empty
                // or null response falls through and returns false without setting a status.
                string resp = MMWebReq.Get_s("application/json; charset=utf-8", addr, user, pass, null);

                if (!string.IsNullOrEmpty(resp))
                {
                    List<KeyValuePair<string, string>> sources = new List<KeyValuePair<string, string>>();
                    // Each non-empty line is one camera. The first five characters are its number,
                    // a separator follows, and the name starts at index 6.
                    string[] lines = resp.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string line in lines)
                    {
                        // get the cam number
                        string strNumber = line.Substring(0, 5);

                        sources.Add(new KeyValuePair<string, string>(
                                         "RTSP://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_STREAMING.ToString() + "/rtsp/" + strNumber,
                                         _s1 + " " + line.Substring(6, line.Length - 6)));

                        // The check passes if every bit of either the MAIN flag or the ALL flag is
                        // set.
                        if ((_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_MAIN) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_MAIN ||
                            (_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_ALL) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_ALL)
                        {   // if MAIN or ALL add a channel 2
                            StringBuilder sb = new StringBuilder(strNumber);
                            // The first character of the camera number is replaced with '2' to
                            // address the second stream. For example "10003" becomes "20003".
                            sb[0] = '2';
                            strNumber = sb.ToString();

                            sources.Add(new KeyValuePair<string, string>(
                                                  "RTSP://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_STREAMING.ToString() + "/rtsp/" + strNumber,
                                                  _s2 + " " + line.Substring(6, line.Length - 6)));
                        }
                    }

                    foreach (KeyValuePair<string, string> pair in sources)
                    {
                        MM_SOURCE source = new MM_SOURCE();

                        source.mmSourceLabel = pair.Value;
                        source.mmResource = pair.Key;
                        // The source ID is the same as the stream URI, which gives each camera a
                        // fixed identity from one refresh to the next.
                        source.mmSourceID = source.mmResource;
                        source.mmType = _input.mmType;
                        source.mmSourceGroupID = _cred.MM_CRD_GUID;
                        source.mmPlaybackCache = (UInt32)_cred.MM_CRD_VIDEO_CACHE;
                        source.mmPreferUDP = ((_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) ? (UInt32)1 : (UInt32)0;

                        _input.mmSourceList.Add(source);
                    }

                    _status = "";
                    return true;
                }
            }
            catch (Exception e)
            {
                _status = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message);
            }

            return false;
        }

        // Create some sources for emulated sources
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();

            // The emulated URIs use the access port and an upper-case "RTSP" scheme, unlike the
            // emulated sources of the ONVIF input.
            for (int i = 0; i < _EMULATE_STREAM_COUNT; i++)
                inputs.Add(new KeyValuePair<string, string>(
                                        String.Format("RTSP://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS,
                                                                                _cred.MM_CRD_PORT_ACCESS, i),
                                        String.Format("{0} {1} Five ؠ ؠؠؠؠ ؠ ؠ Lamps", _cred.MM_CRD_FRIENDLY_NAME, i)
                                        ));

            // no return code - not sure how this can fail
            if (inputs.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in inputs)
                {
                    MM_SOURCE source = new MM_SOURCE();

                    source.mmSourceLabel = pair.Value;
                    source.mmResource = pair.Key;
                    source.mmType = _input.mmType;

                    _input.mmSourceList.Add(source);
                }
            }

            return true;
        }
    }
}
