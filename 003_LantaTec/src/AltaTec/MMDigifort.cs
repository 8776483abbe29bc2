/*
 * Lists the cameras of a server through its HTTP XML interface and turns each into one or two RTSP
 * sources in _input.mmSourceList. The constructor either calls GetInputs with the given mode or,
 * with emulation on, swaps in generated credentials and calls GetEmulatedInputs. GetInputs reads
 * every Camera element, builds (URL, label) pairs and converts them to MM_SOURCE entries only
 * after all cameras have been read.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.COMMON;
using System.Xml.Linq;
using LantaTec.Properties;

namespace AltaTec
{
    public class MMDigifort : AltaTecBase
    {
        public MMDigifort(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_SERVER;

            if (!_bEmulate)
            {
                GetInputs(mode);
            }
            else
            {
                Random r = new Random();
                // Octets come from Random.Next(1, 255), so each is 1 to 254 and the friendly name
                // looks like DF_EMULATED_12.90.3.200.
                String emu_ip = String.Format("{0}.{1}.{2}.{3}", r.Next(1, 255), r.Next(1, 255), r.Next(1, 255), r.Next(1, 255));
                _cred = new MM_CREDENTIALS
                {
                    MM_CRD_IPV4_ADDRESS = emu_ip,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)MMConst.MM_CRD_ACCESS_GROUP.MM_DIGIFORT].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)MMConst.MM_CRD_ACCESS_GROUP.MM_DIGIFORT,
                    MM_CRD_FRIENDLY_NAME = "DF_EMULATED_" + emu_ip,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)MMConst.MM_CRD_ACCESS_GROUP.MM_DIGIFORT].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };

                GetEmulatedInputs(mode);

            }

            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        /// <summary>
        /// NEW mode returns true without contacting the server. Otherwise true means a non-empty
        /// reply was read to the end; an empty reply returns false with _status untouched, and any
        /// exception sets _status and returns false.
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
                string passWord = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD, _cred.MM_CRD_USER_NAME, MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));

                String url = @"http://" + _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString() + @"/Interface/Cameras/GetCameras/ResponseFormat=XML";
                String hResp = MMWebReq.Get_s("application/text; charset=utf-8", url, userName, passWord);
                if (!String.IsNullOrEmpty(hResp))
                {
                    List<KeyValuePair<string, string>> inputList = new List<KeyValuePair<string, string>>();

                    // Parsing and the whole camera loop share the one outer try, so a single
                    // Camera element lacking Name or Description throws, no source at all is added
                    // and the call returns false.
                    XDocument xdoc = XDocument.Parse(hResp);

                    foreach (XElement e in xdoc.Descendants("Camera"))
                    {
                        inputList.Add(new KeyValuePair<string, string>(
                            String.Format(@"rtsp://{0}:{1}/Interface/Cameras/Media?Camera={2}&Profile=Visualization",
                                _cred.MM_CRD_IPV4_ADDRESS,
                                _cred.MM_CRD_PORT_STREAMING,
                                e.Element("Name").Value),
                            _s1 + " " + e.Element("Description").Value));

                        // A second, low resolution stream labelled with _s2 is added when every
                        // bit of MM_CRD_FLG_MAIN, or every bit of MM_CRD_FLG_ALL, is set in the
                        // flags.
                        if ((_cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN) == (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN || (_cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL) == (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL)
                        {
                            inputList.Add(new KeyValuePair<string, string>(
                                String.Format(@"rtsp://{0}:{1}/Interface/Cameras/Media?Camera={2}&Profile=Custom&CustomProfile=LowResolution",
                                    _cred.MM_CRD_IPV4_ADDRESS,
                                    _cred.MM_CRD_PORT_STREAMING,
                                    e.Element("Name").Value),
                                _s2 + " " + e.Element("Description").Value));
                        }
                    }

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

                    _status = "";
                    return true;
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

            // Same fake layout as the real paths lack: URLs use the access port and the loop index
            // after four zeros, for example /rtsp/00002 for index 2; the method always returns
            // true.
            for (int i = 0; i < _EMULATE_STREAM_COUNT; i++)
            {
                inputList.Add(
                new KeyValuePair<string, string>(
                    string.Format("rtsp://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS, i), string.Format("{0} {1} Five ؠ ؠؠؠؠ ؠ ؠ Lamps", _cred.MM_CRD_FRIENDLY_NAME, i)));
            }

            if (inputList.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in inputList)
                {
                    // Emulated sources here get group ID and cache value but no source ID or UDP
                    // preference.
                    MM_SOURCE src = new MM_SOURCE
                    {
                        mmSourceLabel = pair.Value,
                        mmResource = pair.Key,
                        mmType = _input.mmType,
                        mmSourceGroupID = _cred.MM_CRD_GUID,
                        mmPlaybackCache = (uint)_cred.MM_CRD_VIDEO_CACHE
                    };
                    _input.mmSourceList.Add(src);
                }
            }
            return true;
        }
    }
}
