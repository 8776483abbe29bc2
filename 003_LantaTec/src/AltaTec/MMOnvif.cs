/*
 * Turns ONVIF cameras into media sources for one credential. The sources come from a
 * per-credential database table, from network discovery, or, in emulation, from fake sources that
 * need no network or database. The constructor runs GetInputs for the requested mode, which routes
 * to a start, add or update path. Start falls back to add when its read reports a status, and add
 * and update refresh MMDiscovery before SearchForInputs. SearchForInputs runs DiscoverAsync for
 * every discovered device in parallel, each appending URI and label pairs to one shared list under
 * a static lock, and the paths then write those pairs as table rows.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ELLEDEX.COMMON;
using LantaTec;
using Mictlanix.DotNet.Onvif;
using Mictlanix.DotNet.Onvif.Common;
using Mictlanix.DotNet.Onvif.Media;
using System.IO;

namespace AltaTec
{
    // This class is for the management of ONVIF type input servers
    public class MMOnvif : AltaTecBase
    {
        /// <summary>
        /// Shared by every instance, this lock serialises the appends that concurrent DiscoverAsync
        /// tasks make to the one inputs list, since List&lt;T&gt;.Add is not thread-safe.
        /// </summary>
        private static readonly object _syncLock = new object();

        public MMOnvif(MM_CREDENTIALS cred, AltaTecHelper.MM_MODE mode, bool bEmulate = false) : base(cred, bEmulate)
        {
            _input.mmType = MM_INPUT_TYPE.MM_ONVIF;

            // Only the real path queries MMDiscovery and the database; emulation builds everything
            // in memory.
            if (!_bEmulate)
            {
                GetInputs(mode);
            }
            else
            {
                Random rnd = new Random();
                string ipv4_addr = String.Format("{0}.{1}.{2}.{3}", rnd.Next(1, 255),
                                                                     rnd.Next(1, 255),
                                                                     rnd.Next(1, 255),
                                                                     rnd.Next(1, 255));

                // The caller's credentials are replaced entirely. The ports come from the ONVIF
                // access group table, and the GUID is taken from _input.altaTecID so the fake
                // sources keep this input's ID.
                _cred = new MM_CREDENTIALS()
                {
                    MM_CRD_IPV4_ADDRESS = ipv4_addr,
                    MM_CRD_PORT_ACCESS = MMConst.AccessGroup[(int)MM_CRED_GROUPS.MM_GROUP_ONVIF].AccessPort,
                    MM_CRD_USER_NAME = "user",
                    MM_CRD_PASSWORD = "pass",
                    MM_CRD_VIDEO_CACHE = 500,
                    MM_CRD_FLAGS = 0,
                    MM_CRD_ACCESS_GROUP = (int)MM_CRED_GROUPS.MM_GROUP_ONVIF,
                    MM_CRD_FRIENDLY_NAME = "GT_EMULATED_" + ipv4_addr,
                    MM_CRD_PORT_STREAMING = MMConst.AccessGroup[(int)MM_CRED_GROUPS.MM_GROUP_ONVIF].RTSPPort,
                    MM_CRD_GUID = _input.altaTecID
                };

                GetEmulatedInputs(mode);
            }

            _input.altaTecLabel = _cred.MM_CRD_FRIENDLY_NAME;
        }

        // The quoted name of the table that holds the sources of this input
        private string OnvifTable
        {
            // The GUID is bracket-quoted with any "]" doubled so it cannot close the identifier
            // early: GUID "a]b" gives "[onvif_a]]b]", and a null GUID gives "[onvif_]".
            get { return "[onvif_" + (_cred.MM_CRD_GUID ?? "").Replace("]", "]]") + "]"; }
        }

        // This function gets the input sources
        protected override bool GetInputs(AltaTecHelper.MM_MODE mode)
        {
            // MM_NONE loads nothing yet reports success with an empty status; any value outside
            // the four listed modes sets an error status and returns false.
            switch(mode)
            {
                case AltaTecHelper.MM_MODE.MM_START:
                    return StartCaseFromDatabase();
                case AltaTecHelper.MM_MODE.MM_ADD:
                    return AddCaseFromDatabase();
                case AltaTecHelper.MM_MODE.MM_UPDATE:
                    return UpdateCaseFromDatabase();
                case AltaTecHelper.MM_MODE.MM_NONE:
                    _status = "";
                    return true;
                default:
                    _status = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_UNKNOWN;
                    return false;
            }
        }

        /// <summary>
        /// Loads the stored rows; a non-empty list is success. An empty list with an empty status
        /// means the table read but held nothing, which is reported as "no media". An empty list
        /// with a status from the read empties the table and rebuilds it from discovery.
        /// </summary>
        private bool StartCaseFromDatabase()
        {
            _status = AltaTecHelper.GetDataBaseSource(OnvifTable, _input.altaTecID, _input.mmType, _input.mmSourceList);

            if (_input.mmSourceList.Count > 0)
            {   // sort the sources
                // Sorted by label with the default string comparer, so the displayed order does
                // not depend on row order in the table.
                _input.mmSourceList = _input.mmSourceList.OrderBy(x => x.mmSourceLabel).ToList();

                return true;
            }
            else if (string.IsNullOrEmpty(_status))
            {
                _status = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_NO + " " + LantaTec.Properties.strings.MM_MEDIA;
                return false;
            }
            else
            {
                MMDatabaseAccess.WriteToTable("DELETE FROM " + OnvifTable);
                return AddCaseFromDatabase();
            }
        }

        private bool AddCaseFromDatabase()
        {
            // With the manual flag set, only an empty table with the standard column layout is
            // created and success is returned; no discovery runs.
            if ((_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL)
            {
                MMDatabaseAccess.WriteToTable("CREATE TABLE " + OnvifTable +
                                              " (MM_ROW_ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                                "MM_MDA_TYPE INTEGER, MM_MDA_LABEL TEXT, MM_MDA_SOURCE TEXT, MM_MDA_UDP INTEGER, MM_MDA_CACHE INTEGER, " +
                                                "MM_MDA_FLAGS INTEGER, MM_MDA_RESERVED INTEGER, MM_MDA_SECONDARY TEXT, MM_MDA_ARGUMENTS TEXT, MM_MDA_USERNAME TEXT, " +
                                                "MM_MDA_PASSWORD TEXT, MM_MDA_GUID TEXT);");
                _status = "";
                return true;
            }

            // the input video sources are in MMDiscovery
            MMDiscovery.Rebuid(Program.ONVIF_BUILD_SECS, true);
            MMDiscovery.Rebuid(Program.ONVIF_BUILD_SECS, true);

            // SearchForInputs reads the device list from MMDiscovery.GetDevices, so it has to
            // follow the rebuild above to see freshly found devices.
            List<KeyValuePair<string, string>> inputs = SearchForInputs();

            // Null means SearchForInputs caught an exception and empty means no device yielded a
            // stream URI; both end in the "not found" status, which overwrites any message the
            // search left.
            if (inputs != null &&
                inputs.Count > 0)
            {
                MMDatabaseAccess.WriteToTable("CREATE TABLE " + OnvifTable +
                              " (MM_ROW_ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "MM_MDA_TYPE INTEGER, MM_MDA_LABEL TEXT, MM_MDA_SOURCE TEXT, MM_MDA_UDP INTEGER, MM_MDA_CACHE INTEGER, " +
                                "MM_MDA_FLAGS INTEGER, MM_MDA_RESERVED INTEGER, MM_MDA_SECONDARY TEXT, MM_MDA_ARGUMENTS TEXT, MM_MDA_USERNAME TEXT, " +
                                "MM_MDA_PASSWORD TEXT, MM_MDA_GUID TEXT);");

                // Ordered by URI, so rows are inserted, and the in-memory list filled, in URI
                // order rather than by label.
                inputs = inputs.OrderBy(x => x.Key).ToList();

                foreach (KeyValuePair<string, string> pair in inputs)
                {
                    MM_SOURCE mmsource = new MM_SOURCE();

                    mmsource.mmSourceLabel = pair.Value;
                    mmsource.mmResource = pair.Key;
                    mmsource.mmType = _input.mmType;
                    mmsource.mmSourceGroupID = _cred.MM_CRD_GUID;
                    mmsource.mmPlaybackCache = (UInt32)_cred.MM_CRD_VIDEO_CACHE;
                    // mmPreferUDP is 1 only when every bit of the UDP4 flag is set in the
                    // credential flags, otherwise 0.
                    mmsource.mmPreferUDP = ((_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) ? (UInt32)1 : (UInt32)0;

                    _input.mmSourceList.Add(mmsource);

                    AltaTecHelper.AddDataBaseSource(mmsource, OnvifTable);
                }

                _status = "";
                return true;
            }
            else
            {
                _status = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_APPLIANCE + " " + LantaTec.Properties.strings.MM_SERVER + " " + LantaTec.Properties.strings.MM_NOT_FOUND;
                return false;
            }
        }

        /// <summary>
        /// Merges discovery into the stored sources. Stored rows are reloaded, the table is dropped
        /// and recreated, and every stored source is rewritten with the current credential
        /// settings. Discovered URIs not already present are then appended. Stored sources are kept
        /// even when discovery no longer finds them. A manual credential returns success at once
        /// without reading or touching the table.
        /// </summary>
        private bool UpdateCaseFromDatabase()
        {
            if ((_cred.MM_CRD_FLAGS &  (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL)
            {
                return true;
            }

            // the input video sources are in MMDiscovery
            MMDiscovery.Rebuid(Program.ONVIF_BUILD_SECS, true);
            MMDiscovery.Rebuid(Program.ONVIF_BUILD_SECS, true);
            
            List<KeyValuePair<string, string>> inputs = SearchForInputs();

            // An empty but non-null result still rebuilds the table, rewriting only the stored
            // sources.
            if (inputs != null)
            {   // read the stored sources
                AltaTecHelper.GetDataBaseSource(OnvifTable, _input.altaTecID, _input.mmType, _input.mmSourceList);

                // rebuild the database
                MMDatabaseAccess.WriteToTable("DROP TABLE " + OnvifTable);
                MMDatabaseAccess.WriteToTable("CREATE TABLE " + OnvifTable + 
                              " (MM_ROW_ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                "MM_MDA_TYPE INTEGER, MM_MDA_LABEL TEXT, MM_MDA_SOURCE TEXT, MM_MDA_UDP INTEGER, MM_MDA_CACHE INTEGER, " +
                                "MM_MDA_FLAGS INTEGER, MM_MDA_RESERVED INTEGER, MM_MDA_SECONDARY TEXT, MM_MDA_ARGUMENTS TEXT, MM_MDA_USERNAME TEXT, " +
                                "MM_MDA_PASSWORD TEXT, MM_MDA_GUID TEXT);");

                foreach (MM_SOURCE source in _input.mmSourceList)
                {
                    source.mmResource = source.mmResource.Replace("RTSP:", "rtsp:");
                    source.mmSourceGroupID = _cred.MM_CRD_GUID;
                    source.mmPlaybackCache = (UInt32)_cred.MM_CRD_VIDEO_CACHE;
                    source.mmPreferUDP = ((_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) ? (UInt32)1 : (UInt32)0;

                    AltaTecHelper.AddDataBaseSource(source, OnvifTable);
                }

                // add or update the sources to the database
                foreach (KeyValuePair<string, string> pair in inputs)
                {
                    bool bFound = false;

                    // check if the source was originally in the database
                    foreach (MM_SOURCE source in _input.mmSourceList)
                    {
                        // Case-insensitive, so a stored URI matches a discovered one that differs
                        // only in letter case. The scan is linear over the list for each
                        // discovered pair.
                        if (String.Equals(source.mmResource, pair.Key, StringComparison.OrdinalIgnoreCase))
                        {   // just remember that it was found
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {   // if not found in the database then it is a new entry - add the new entry to the databse
                        MM_SOURCE source = new MM_SOURCE();

                        source.mmSourceLabel = pair.Value;
                        source.mmResource = pair.Key;
                        source.mmType = _input.mmType;
                        source.mmSourceGroupID = _cred.MM_CRD_GUID;
                        source.mmPlaybackCache = (UInt32)_cred.MM_CRD_VIDEO_CACHE;
                        source.mmPreferUDP = ((_cred.MM_CRD_FLAGS & (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) == (UInt32)MM_CRD_FLAGS.MM_CRD_FLG_UDP4) ? (UInt32)1 : (UInt32)0;

                        // Added sources join the list scanned above, so a URI repeated later in
                        // inputs is recognised and stored only once.
                        _input.mmSourceList.Add(source);

                        AltaTecHelper.AddDataBaseSource(source, OnvifTable);
                    }
                }

                // sort the sources
                _input.mmSourceList = _input.mmSourceList.OrderBy(x => x.mmSourceLabel).ToList();

                _status = "";
                return true;
            }
            else
            {
                // The status from SearchForInputs, such as a caught exception message, is appended
                // to the error text.
                _status = LantaTec.Properties.strings.MM_ERROR + ": " + LantaTec.Properties.strings.MM_APPLIANCE + " " + LantaTec.Properties.strings.MM_SERVER + " " + LantaTec.Properties.strings.MM_DISCOVERED + _status;
                return false;
            }
        }

        // Search for the ONVIF sources
        private List<KeyValuePair<string, string>> SearchForInputs()
        {
            // The password is decrypted once and shared by all device tasks. Null is returned only
            // when this outer block throws, for example in GetDevices or decryption, with _status
            // set. Otherwise the list is returned, possibly empty.
            try
            {
                List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();
                List<ONVIFDevice> devices = MMDiscovery.GetDevices();
                string userName = _cred.MM_CRD_USER_NAME;
                string passWord = MMCipher.Decrypt(_cred.MM_CRD_PASSWORD,
                                                   _cred.MM_CRD_USER_NAME,
                                                   MMCipher.GetSalt(_cred.MM_CRD_USER_NAME));

                var tasks = new List<Task>();

                foreach (ONVIFDevice device in devices)
                {
                    // Each foreach iteration has its own device variable, so every closure queries
                    // a different device; Task.Run keeps the blocking Wait off the calling
                    // thread's own work.
                    tasks.Add(Task.Run(() => { DiscoverAsync(device, userName, passWord, inputs).Wait(); }));
                }

                var allTasks = Task.WhenAll(tasks);

                try
                {
                    // Blocks until every device query ends, with no timeout here. Task faults are
                    // swallowed, although DiscoverAsync already catches its own exceptions.
                    allTasks.Wait();
                }
                catch (Exception)
                {
                    // ignore
                }

                return inputs;
            }
            catch (Exception e)
            {
                _status = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, e.Message);
            }

            return null;
        }

        /// <summary>
        /// Opens a media client for one device and bails out quietly if it is null or not Opened.
        /// For each profile that has a token, name and video encoder configuration, it asks for an
        /// RTSP unicast stream URI and appends that URI with a built label. Errors are only logged,
        /// so one bad device never stops the others.
        /// </summary>
        protected async Task DiscoverAsync(ONVIFDevice device, string username, string password, List<KeyValuePair<string, string>> inputs)
        {
            MediaClient media = null;

            try
            {
                media = await OnvifClientFactory.CreateMediaClientAsync(device.Address,
                                                                        username,
                                                                        password);

                if (media == null)
                    return;

                MMDebug.ConsoleWriteLineDbg((int)MM_DEBUG_LABEL.MM_DEBUG_THREAD_XML, ConsoleColor.Black,
                                          $"ONVIF Query1 {device.Address} media state {media.State}");

                if (media.State != CommunicationState.Opened)
                    return;

                var response = await media.GetProfilesAsync();

                if (response == null)
                    return;

                MMDebug.ConsoleWriteLineDbg((int)MM_DEBUG_LABEL.MM_DEBUG_THREAD_XML, ConsoleColor.Black,
                                      "ONVIF Query2 " + device.Address + " Profiles count :" + response.Profiles.Length.ToString());

                foreach (var profile in response.Profiles)
                {
                    if (profile.token != null &&
                        profile.Name != null &&
                        profile.VideoEncoderConfiguration != null)
                    {
                        StreamSetup setup = new StreamSetup();
                        // Requests RTP unicast carried over RTSP, the stream form the stored rtsp
                        // sources use.
                        setup.Stream = StreamType.RTPUnicast;
                        setup.Transport = new Transport();
                        setup.Transport.Protocol = TransportProtocol.RTSP;
                        MediaUri mediaUri = await media.GetStreamUriAsync(setup, profile.token);

                        if (mediaUri != null)
                        {
                            string label = "";

                            if (!string.IsNullOrEmpty(device.Mfr))
                                label = label + device.Mfr + " ";

                            if (!string.IsNullOrEmpty(device.Model))
                                label = label + device.Model + " ";

                            label = label + device.Address + " ";
                            label = label + profile.Name + " ";
                            // A missing RateControl yields an empty frame rate, leaving " FPS"
                            // after a double space.
                            label = label + $"{profile.VideoEncoderConfiguration.Encoding} " +
                                    $"{profile.VideoEncoderConfiguration.Resolution.Width}x" +
                                    $"{profile.VideoEncoderConfiguration.Resolution.Height} " +
                                    $"{profile.VideoEncoderConfiguration.RateControl?.FrameRateLimit} FPS";

                            lock (_syncLock)
                            {
                                // A null URI is stored as an empty key, which the add and update
                                // paths then save like any other.
                                inputs.Add(new KeyValuePair<string, string>(mediaUri.Uri ?? "", label));

                                MMDebug.ConsoleWriteLineDbg((int)MM_DEBUG_LABEL.MM_DEBUG_THREAD_XML, ConsoleColor.Black,
                                              "ONVIF Query3 Add Profile " + mediaUri.Uri);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg((int)MM_DEBUG_LABEL.MM_DEBUG_THREAD_XML, ConsoleColor.Black,
                                              "ONVIF Query " + device.Address + " Exception " + e.Message);
            }
            finally
            {
                // The client is closed in finally so it is released even after a failed query, and
                // close errors are ignored.
                try
                {
                    if (media != null)
                    {
                        await media.CloseAsync();
                    }
                }
                catch (Exception)
                {
                // ignore
                }
            }
        }

        // Create some sources for emulated sources
        protected override bool GetEmulatedInputs(AltaTecHelper.MM_MODE mode)
        {
            List<KeyValuePair<string, string>> inputs = new List<KeyValuePair<string, string>>();

            for(int i = 0; i < _EMULATE_STREAM_COUNT; i++)
                inputs.Add(new KeyValuePair<string, string>(
                                        String.Format("rtsp://{0}:{1}/rtsp/0000{2}", _cred.MM_CRD_IPV4_ADDRESS,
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
