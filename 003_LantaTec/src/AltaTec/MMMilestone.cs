/*
 * Discovers the video streams of a server reachable over ONVIF and turns each one into an
 * MM_SOURCE entry on the inherited _input.mmSourceList, or fabricates a set of streams when
 * running emulated. The constructor chooses the path: the real path runs GetInputs, which calls
 * SearchForInputs, which blocks on DiscoverAsync to gather (stream URI, label) pairs. The emulated
 * path first replaces _cred with generated values and then calls GetEmulatedInputs. Failures are
 * reported through the inherited _status string rather than thrown, and discovered pairs are added
 * to the shared list under a static lock.
 */
using LantaTec.Properties;
using ELLEDEX.COMMON;
using Mictlanix.DotNet.Onvif;
using Mictlanix.DotNet.Onvif.Common;
using Mictlanix.DotNet.Onvif.Media;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using static ELLEDEX.COMMON.MMDebug;

namespace AltaTec
{
    public class MMMilestone : AltaTecBase
    {
        /// <summary>
        /// The order matters: _input.mmType is set before any source is built because every source
        /// copies it, and altaTecLabel is read from _cred last because the emulated branch replaces
        /// _cred.
        /// </summary>
        public MMMilestone(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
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
                // The generated credentials take their GUID from _input.altaTecID, so emulated
                // sources are grouped under this instance's own ID.
                _cred = new MM_CREDENTIALS()
                {
                    MM_CRD_IPV4_ADDRESS = ip,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)AccessGroupType.MILESTONE].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)AccessGroupType.MILESTONE,
                    MM_CRD_FRIENDLY_NAME = "DF_EMULATED_" + ip,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)AccessGroupType.MILESTONE].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };
                GetEmulatedInputs(mode);
            }
            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        /// <summary>
        /// Static, so one lock is shared by every MMMilestone instance, not just this object.
        /// </summary>
        private static readonly object _syncLock = new object();

        /// <summary>
        /// In QUERY mode it reports success without contacting the server and adds no sources.
        /// Otherwise it returns true only when at least one stream was found. An empty or null
        /// result returns false, and in that case _status keeps whatever value it had, since only
        /// an exception sets an error text.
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
                var inputs = SearchForInputs();
                if ((null != inputs) && (inputs.Count > 0))
                {
                    foreach (var pair in inputs)
                    {
                        // The stream URI serves as both resource and ID. mmPreferUDP is 1 only
                        // when every bit of FL_UDP is set in the credential flags; for example,
                        // flags of 0 give 0.
                        MM_SOURCE source = new MM_SOURCE()
                        {
                            mmSourceLabel = pair.Value,
                            mmResource = pair.Key,
                            mmSourceID = pair.Key,
                            mmType = _input.mmType,
                            mmSourceGroupID = _cred.MM_CRD_GUID,
                            mmPlaybackCache = (uint)_cred.MM_CRD_VIDEO_CACHE,
                            mmPreferUDP = (uint)((_cred.MM_CRD_FLAGS & (int)(MMConst.MM_FLAGS.FL_UDP)) == (int)(MMConst.MM_FLAGS.FL_UDP) ? 1 : 0),
                        };
                        _input.mmSourceList.Add(source);
                    }
                    _status = "";
                    return true;
                }
            }
            catch (Exception e)
            {
                _status = strings.MM_ERROR + ": " + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Builds _EMULATE_STREAM_COUNT fake pairs and turns each into a source, returning true
        /// even when the count is zero.
        /// </summary>
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < _EMULATE_STREAM_COUNT; i++)
            {
                inputs.Add(new KeyValuePair<string, string>(string.Format("rtsp://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS, _cred.MM_CRD_PORT_ACCESS, i), string.Format("{0} {1} Five ؠ ؠؠؠؠ ؠ ؠ Lamps", _cred.MM_CRD_FRIENDLY_NAME, i)));
            }
            if (inputs.Count > 0)
            {
                foreach (var pair in inputs)
                {
                    // Unlike the real path, mmSourceID and mmPreferUDP are left at their defaults
                    // here.
                    MM_SOURCE ms = new MM_SOURCE()
                    {
                        mmSourceLabel = pair.Value,
                        mmResource = pair.Key,
                        mmType = _input.mmType,
                        mmSourceGroupID = _cred.MM_CRD_GUID,
                        mmPlaybackCache = (uint)_cred.MM_CRD_VIDEO_CACHE,
                    };
                    _input.mmSourceList.Add(ms);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the (URI, label) pairs that DiscoverAsync collected. That list may be empty when
        /// nothing was found or discovery failed. The method returns null only if setting up the
        /// device or decrypting the password throws.
        /// </summary>
        private List<KeyValuePair<string, string>> SearchForInputs()
        {
            try
            {
                List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();

                ONVIFDevice device = new ONVIFDevice();
                device.Address = _cred.MM_CRD_IPV4_ADDRESS + ":" + _cred.MM_CRD_PORT_ACCESS.ToString();
                String user = _cred.MM_CRD_USER_NAME;
                // The stored password is decrypted using the user name together with a salt
                // derived from that same name, so the stored name and password must stay paired.
                String pass = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD, _cred.MM_CRD_USER_NAME, MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));

                var tasks = new List<Task>();
                // DiscoverAsync runs on a pool thread and is waited on synchronously, so this
                // method blocks until discovery and the client close have finished.
                tasks.Add(Task.Run(() => DiscoverAsync(device, user, pass, inputs).Wait()));

                var t = Task.WhenAll(tasks);
                try
                {
                    // Any exception from the wait is discarded, and the pairs gathered before a
                    // failure are still returned.
                    t.Wait();
                }
                catch
                {
                }

                return inputs;
            }
            catch (Exception e)
            {
                _status = strings.MM_ERROR + ": " + e.Message;
            }
            return null;
        }

        /// <summary>
        /// Fills inputs with one (stream URI, label) pair per usable media profile on the device at
        /// device.Address. Errors are logged and end the method without being rethrown, and the
        /// media client is closed in every case once it has been created.
        /// </summary>
        protected async Task DiscoverAsync(ONVIFDevice device, string username, string password, List<KeyValuePair<string, string>> inputs)
        {
            MediaClient media = null;

            try
            {
                media = await OnvifClientFactory.CreateMediaClientAsync(device.Address, username, password);
                if (null != media)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"MS ONVIF Bridge Query1 {device.Address} media state {media.State}");
                    // Profiles are requested only when the client reports the Opened state; in any
                    // other state the method adds nothing.
                    if (media.State == System.ServiceModel.CommunicationState.Opened)
                    {
                        GetProfilesResponse profilesResponse = await media.GetProfilesAsync();
                        if (null != profilesResponse)
                        {
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MS ONVIF Bridge Query2 " + device.Address + " Profiles count :" + profilesResponse.Profiles.Length.ToString());
                            foreach (Profile profile in profilesResponse.Profiles)
                            {
                                // A profile is skipped unless it has a token, a name and a video
                                // encoder configuration, because all three feed the URI request
                                // and the label.
                                if ((null != profile.token) && (null != profile.Name) && (null != profile.VideoEncoderConfiguration))
                                {
                                    StreamSetup streamSetup = new StreamSetup();
                                    streamSetup.Stream = StreamType.RTPUnicast;
                                    streamSetup.Transport = new Transport();
                                    streamSetup.Transport.Protocol = TransportProtocol.RTSP;
                                    // Asks for an RTP unicast stream carried over RTSP for this
                                    // profile's token.
                                    MediaUri MediaUri = await media.GetStreamUriAsync(streamSetup, profile.token);
                                    if (null != MediaUri)
                                    {
                                        string label = "";
                                        if (!string.IsNullOrEmpty(device.Mfr))
                                        {
                                            label += device.Mfr + " ";
                                        }
                                        if (!string.IsNullOrEmpty(device.Model))
                                        {
                                            label += device.Model + " ";
                                        }
                                        label += profile.Name + " ";
                                        // The label is made of the manufacturer and model when
                                        // known, then the profile name, encoding and resolution.
                                        // For example, a profile "Main" with H264 at 1920x1080 and
                                        // no manufacturer or model gives "Main H264 1920x1080 ",
                                        // trailing space included.
                                        label += string.Format("{0} ", profile.VideoEncoderConfiguration.Encoding) +
                                                 string.Format("{0}x", profile.VideoEncoderConfiguration.Resolution.Width) +
                                                 string.Format("{0} ", profile.VideoEncoderConfiguration.Resolution.Height);
                                        // The list is modified only while holding the static lock.
                                        // A null URI is stored as an empty string, so the pair is
                                        // still added.
                                        lock (_syncLock)
                                        {
                                            inputs.Add(new KeyValuePair<string, string>(MediaUri.Uri ?? "", label));
                                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MS ONVIF Bridge Query3 Add Profile " + MediaUri.Uri);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any profile stops the whole loop, and the pairs added before
                // it remain in the list.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MS ONVIF Bridge Query " + device.Address + " Exception " + ex.Message);
                return;
            }
            finally
            {
                // Failures while closing the client are ignored so they cannot replace the outcome
                // of discovery.
                try
                {
                    if (null != media)
                    {
                        await media.CloseAsync();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
