/*
 * Keeps an in-memory model of a display core's appliances, input groups, saved layouts and
 * scheduled tasks, stores layouts, regions, schedules and sources in SQLite, and turns JSON API
 * events into TCP commands for the local core or HTTP calls to paired appliances. Reset must run
 * first: it loads the stored state, sets _bInitialised, and starts the broadcast listener and two
 * timers. Closing clears the screens, stops the listener and drops the flag. Requests enter
 * through LayoutModelBridge, which routes each event to the hive, to a remote appliance, or to the
 * local core through mmvXEvent. All static state is guarded by the reentrant Program._mutexLock,
 * and waits on spawned tasks that need that lock happen outside it.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;  // json constructs
using Microsoft.Data.Sqlite;
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Net.Sockets;
using ELLEDEX.COMMON;

namespace LantaTec
{
    public static class MMComposer
    {
        /// <summary>
        /// Gate for the public entry points. Reset sets it inside its lock before any input group
        /// is added, because InputGroupUpdate refuses to work while it is false. Closing clears it
        /// as its very last step. Some readers, such as ComposerGetLayout and InputExists, test it
        /// before taking Program._mutexLock.
        /// </summary>
        public static bool _bInitialised = false;
        /// <summary>
        /// True when the startup flag word contains every bit of MM_NOK. Reset recomputes it each
        /// time, and it decides whether emulated inputs and layouts are added to the freshly loaded
        /// layout list.
        /// </summary>
        private static bool _bEmulate = false;

        /// <summary>
        /// Fires OnTimedEvent every 10 s. Reset switches it off while the lists are rebuilt and on
        /// again at its end. The handler also turns it off for its own run and back on afterwards,
        /// so a slow pass cannot overlap the next tick.
        /// </summary>
        static Timer _progamWatchDog = new Timer(10000); // 10s Timer
        /// <summary>
        /// The 10 s value is only a default. Reset replaces the interval with MM_CFG_INT_1 and
        /// enables the timer only when that value lies between 30000 and 300000 ms; otherwise the
        /// timer stays off.
        /// </summary>
        static Timer _playlistUpdate = new Timer(10000); // 10s Timer
        /// <summary>
        /// Time of the last local MM_PLAYLIST post. playlistUpdateEx compares against it to allow
        /// at most one heartbeat post to the core in any 25 s window.
        /// </summary>
        static DateTime _lastPlayListHeartbeat = DateTime.Now;

        // broadcast message ids received from other appliances on the LAN
        private const int MM_BROADCAST_ADD_VIDEOWALL = 233573857;
        /// <summary>
        /// These ids are compared with mmStatus in BroadcastMessageFromRemoteAppliance. A datagram
        /// carrying any other value is answered with null and has no effect.
        /// </summary>
        private const int MM_BROADCAST_REM_VIDEOWALL = 233573858;
        private const int MM_BROADCAST_GET_ADDRESS = 233573859;

        /// <summary>
        /// One entry of the appliance list. It holds the core's view of an appliance, the copy
        /// handed to the web UI, a TCP client and the last reply. The entry whose
        /// mmApplianceReal.bLocalConnection is true is this machine's own core: AddAppliance keeps
        /// it at index 0, and MM_APPLIANCE_LOCAL lookups return it.
        /// </summary>
        public class NorraVan
        {
            /// <summary>
            /// In this class the client is created only in saveVidewall's local branch, from the
            /// local address and BrabeMexPort. SendMessage and PostMessage send through the local
            /// entry's client alone.
            /// </summary>
            public MMTCPClient tcpClient;
            /// <summary>
            /// Appliance data reported by the core or by a peer. Its bLocalConnection flag,
            /// addresses, RalvaRioPort, regions and load information feed every case of
            /// ComposerWorkerGet and ComposerWorkerGetEx.
            /// </summary>
            public APPLIANCE_REAL mmApplianceReal;
            /// <summary>
            /// saveVidewall sets this for the local entry, sharing the same MM_APPLIANCE object as
            /// mmApplianceReal and adding client settings from config. GetRegionLists reads its
            /// region list.
            /// </summary>
            public APPLIANCE_VIRTUAL mmApplianceVirtual;
            /// <summary>
            /// Last reply text from tcpClient. PurgeApplianceList drops any entry whose lastResult
            /// begins with "error=", so an old error reply keeps an entry removable until a later
            /// send overwrites it.
            /// </summary>
            public string lastResult = "";
        }

        /// <summary>
        /// Shared composition: layouts, schedules, input summaries (altaTecList) and the appliance
        /// list shown to the UI. Each Reset replaces it with a new object, and CompositionList
        /// hands out this same instance rather than a copy.
        /// </summary>
        static MM_COMPOSITION _mmComposition = null;
         
        /// <summary>
        /// Working input groups, kept parallel to _mmComposition.altaTecList by credential GUID.
        /// InputGroupUpdate replaces or appends an entry in both lists. Unlike altaTecList, this
        /// list is not sorted, so the order of the two lists differs.
        /// </summary>
        static List<AltaTec.AltaTecBase> _privateWorkerInputList = null;
        /// <summary>
        /// Connected appliance entries. AddAppliance sorts them by label and moves the local one to
        /// index 0, and PurgeApplianceList removes entries. Every writer in this class holds
        /// Program._mutexLock.
        /// </summary>
        static List<NorraVan> _privateWorkerApplianceList = null;
        /// <summary>
        /// Helper processes launched by ReConnectPlugins. Each is tagged with _id set to an
        /// appliance ID so it can be ended for that appliance alone.
        /// </summary>
        static List<MMBBExec> _privateWorkerNxClientList = null;

        /// <summary>
        /// Created in Reset. LayoutModelBridge treats a null hive as "not initialised". When
        /// _mmApplianceHive is set, events addressed to its appliance ID are served by the hive,
        /// and CompositionList stops rebuilding the appliance list.
        /// </summary>
        static MMHive _mmHive = null;
        /// <summary>
        /// Database wrapper passed to Reset. Its _config, _credentials and _users are read and
        /// changed in place by many methods here.
        /// </summary>
        static MMDatabase _db = null;

        /// <summary>
        /// Keys for ComposerWorkerGet: id_in says what the search string is compared with, and
        /// id_out says what is read from the matched entry. As inputs, the ID and LABEL kinds of
        /// appliances, regions and IP addresses behave the same, because each pair compares both
        /// fields.
        /// </summary>
        public enum MM_IDENTIFIER
        {
            /// <summary>
            /// No case handles it in either lookup method, so it always yields null.
            /// </summary>
            MM_NONE,
            MM_APPLIANCE,                               // returns NorraVan
            MM_APPLIANCE_ID,                            // returns MM_APPLIANCE_ID
            MM_APPLIANCE_LABEL,                         // returns MM_APPLIANCE_LABEL
            MM_APPLIANCE_LOCAL,                         // requires nothing else, returns local appliance
            MM_REGION,                                  // returns MM_REGION
            MM_REGION_ID,                               // returns MM_REGION_ID
            MM_REGION_LABEL,                            // returns MM_REGION_LABEL
            /// <summary>
            /// As output: the public address ID, or the text "1" when the appliance has none.
            /// </summary>
            MM_IPADDRESS_ID,
            MM_IPADDRESS_LABEL,
            /// <summary>
            /// As output: "address:RalvaRioPort", with the public address preferred and the local
            /// address used when the public one is empty.
            /// </summary>
            MM_IPADDRESS_PORT,
            /// <summary>
            /// As output: RalvaRioPort returned as stored, not converted to text.
            /// </summary>
            MM_IP_PORT,
            /// <summary>
            /// As output: the version and activation text built in ComposerWorkerGetEx.
            /// </summary>
            MM_VERSION,
            /// <summary>
            /// As output: DisplayCount converted to a string.
            /// </summary>
            MM_DISPLAY_COUNT
        }
        
        /// <summary>
        /// Identifier comparison used for GUIDs and labels throughout this class. It is ordinal and
        /// case-insensitive, so "abc-1" matches "ABC-1". Two nulls compare equal, and null never
        /// equals a non-null string.
        /// </summary>
        public static bool MatchID(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL string literal
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; for
            // example, it's becomes it''s. Null stays null, and string concatenation then turns it
            // into the empty literal ''.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Escape a value for use inside a bracketed SQL table name
        /// </summary>
        private static string SqlName(string value)
        {
            // Doubles every closing bracket so the value can sit inside [ ] as a table name; for
            // example, a]b becomes a]]b. Used for the onvif_ tables, which are named after group
            // GUIDs.
            return value?.Replace("]", "]]");
        }

        /// <summary>
        /// Reads one property from an entry that ComposerWorkerGet has already matched.
        /// id_in_never_label must be a region ID, not a label, because the region cases compare it
        /// with mmRegionID only; ComposerWorkerGet resolves labels to IDs before calling. Returns
        /// null for an unmatched region and for any id_out without a case, such as
        /// MM_APPLIANCE_LOCAL.
        /// </summary>
        private static object ComposerWorkerGetEx(NorraVan norraVan,
                                                  string id_in_never_label, 
                                                  MM_IDENTIFIER id_out)
        {
            switch (id_out)
            {
                case MM_IDENTIFIER.MM_APPLIANCE:
                    return norraVan;
                case MM_IDENTIFIER.MM_APPLIANCE_ID:
                    return norraVan.mmApplianceReal.mmAppliance.mmApplianceID;
                case MM_IDENTIFIER.MM_APPLIANCE_LABEL:
                    return norraVan.mmApplianceReal.mmAppliance.mmApplianceLabel;
                case MM_IDENTIFIER.MM_REGION:
                    {
                        // The region outputs search this appliance's regions by ID only. When none
                        // matches, the switch breaks and null is returned.
                        foreach (MM_REGION region in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                        {
                            if (MatchID(region.mmRegionID, id_in_never_label))
                            {
                                return region;
                            }
                        }
                    }
                    break;
                case MM_IDENTIFIER.MM_REGION_ID:
                    {
                        foreach (MM_REGION region in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                        {
                            if (MatchID(region.mmRegionID, id_in_never_label))
                            {
                                return region.mmRegionID;
                            }
                        }
                    }
                    break;
                case MM_IDENTIFIER.MM_REGION_LABEL:
                    {
                        foreach (MM_REGION region in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                        {
                            if (MatchID(region.mmRegionID, id_in_never_label))
                            {
                                return region.mmRegionLabel;
                            }
                        }
                    }
                    break;
                case MM_IDENTIFIER.MM_IPADDRESS_ID:
                    {
                        // An empty or null public address ID yields the literal "1", never null.
                        if (!string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddrID))
                        {
                            return norraVan.mmApplianceReal.BrabeMexPublicIPAddrID;
                        }
                        else // fudge push inferred ID = 1
                        {
                            return "1";
                        }
                    }
                case MM_IDENTIFIER.MM_IPADDRESS_LABEL:
                    {
                        // The public address wins. The local address is the fallback, so an
                        // appliance reachable only on the LAN still reports an address.
                        if (!string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddr))
                        {
                            return norraVan.mmApplianceReal.BrabeMexPublicIPAddr;
                        }
                        else
                        {
                            return norraVan.mmApplianceReal.BrabeMexLocalIPAddr;
                        }
                    }
                case MM_IDENTIFIER.MM_IPADDRESS_PORT:
                    {
                        // Same preference as MM_IPADDRESS_LABEL, with ":" and RalvaRioPort
                        // appended. For example, an empty public address, local address L and port
                        // 8080 give "L:8080".
                        if (!string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddr))
                        {
                            return norraVan.mmApplianceReal.BrabeMexPublicIPAddr +
                                  ":" + norraVan.mmApplianceReal.RalvaRioPort;
                        }
                        else
                        {
                            return norraVan.mmApplianceReal.BrabeMexLocalIPAddr +
                                  ":" + norraVan.mmApplianceReal.RalvaRioPort;
                        }
                    }
                case MM_IDENTIFIER.MM_IP_PORT:
                    {
                        return norraVan.mmApplianceReal.RalvaRioPort;
                    }
                case MM_IDENTIFIER.MM_VERSION:
                    {
                        // MMAPI major.minor and Core build number
                        string result = "Server API Version " +
                            norraVan.mmApplianceReal.mmLoadInfo.VersionMMAPI +
                            "." + norraVan.mmApplianceReal.mmLoadInfo.VersionCORE;
                        // Activation text built from uint counts. With activ 99 and display 4, the
                        // text is " Activated". With display 2 and activ 3, it is " Activated 3
                        // FHD Display(s)". With display 4 and activ 1, it is " Not Activated On 3
                        // FHD Display(s)". The subtraction happens only when activ is below
                        // display, so it cannot wrap below zero.
                        uint display = norraVan.mmApplianceReal.mmLoadInfo.DisplayFHDCount;
                        uint activ = norraVan.mmApplianceReal.mmLoadInfo.ActivationCount;

                        if (activ >= display) { // OK!
                                                // 99 rather than zero due to ints/uints (zero is OK)
                            result += (activ == 99) ? " Activated" : 
                                string.Format(" Activated {0} FHD Display(s)", activ);
                        } else { // not OK!
                            result += string.Format(" Not Activated On {0} FHD Display(s)",
                                display - activ);
                        }
                        return result;
                    }
                case MM_IDENTIFIER.MM_DISPLAY_COUNT:
                    {
                        // Returned as a string, unlike MM_IP_PORT, which returns the port as
                        // stored.
                        return norraVan.mmApplianceReal.mmLoadInfo.DisplayCount.ToString();
                    }
                default:
                    {
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Finds an appliance entry by the kind of key named in id_in and hands the first hit to
        /// ComposerWorkerGetEx for the value named in id_out. Entries are scanned in list order,
        /// with the local entry at index 0 after AddAppliance. Returns null before Reset, when
        /// nothing matches, or when id_in has no case, such as MM_REGION or MM_NONE. Callers cast
        /// the object result to the type that id_out implies.
        /// </summary>
        public static object ComposerWorkerGet(MM_IDENTIFIER id_in, string id, MM_IDENTIFIER id_out)
        {
            // A C# lock can be re-entered by the thread that holds it. Handlers that already hold
            // Program._mutexLock, such as mmvXEvent and regionUpdate, can therefore call this
            // without deadlocking.
            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return null;
                }
                
                foreach (NorraVan norraVan in _privateWorkerApplianceList)
                {
                    switch (id_in)
                    {
                        // Ignores id. The first entry flagged bLocalConnection is used, and its
                        // own appliance ID is passed on.
                        case MM_IDENTIFIER.MM_APPLIANCE_LOCAL:
                            {
                                if (norraVan.mmApplianceReal.bLocalConnection)
                                {
                                    return ComposerWorkerGetEx(norraVan,
                                                               norraVan.mmApplianceReal.mmAppliance.mmApplianceID,
                                                               id_out);
                                }
                            }
                            break;
                        case MM_IDENTIFIER.MM_APPLIANCE_ID: 
                        case MM_IDENTIFIER.MM_APPLIANCE_LABEL:
                            {
                                {
                                    // Either the appliance ID or its label may match, with the ID
                                    // tested first within each entry. Entries are still scanned in
                                    // order, so a label match on an earlier entry beats an ID
                                    // match on a later one.
                                    if (MatchID(norraVan.mmApplianceReal.mmAppliance.mmApplianceID, id))
                                    {
                                        return ComposerWorkerGetEx(norraVan,
                                                                   norraVan.mmApplianceReal.mmAppliance.mmApplianceID,
                                                                   id_out);
                                    }
                                    if (MatchID(norraVan.mmApplianceReal.mmAppliance.mmApplianceLabel, id))
                                    {
                                        return ComposerWorkerGetEx(norraVan,
                                                                   norraVan.mmApplianceReal.mmAppliance.mmApplianceID,
                                                                   id_out);
                                    }
                                }
                            }
                            break;
                        case MM_IDENTIFIER.MM_REGION_ID:
                        case MM_IDENTIFIER.MM_REGION_LABEL:
                            {
                                // Matching either the region ID or the region label finds the
                                // region. The region ID, never the label, is passed on so
                                // ComposerWorkerGetEx can find the same region again. The search
                                // covers every appliance, local first, so MM_REGION_ID in with
                                // MM_APPLIANCE_ID out returns the owner of a region.
                                foreach (MM_REGION region in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                                {
                                    if (MatchID(region.mmRegionID, id))
                                    {
                                        return ComposerWorkerGetEx(norraVan,
                                                                   region.mmRegionID,
                                                                   id_out);
                                    }
                                    if (MatchID(region.mmRegionLabel, id))
                                    {
                                        return ComposerWorkerGetEx(norraVan,
                                                                   region.mmRegionID,
                                                                   id_out);
                                    }
                                }
                            }
                            break;
                        case MM_IDENTIFIER.MM_IPADDRESS_ID: 
                        case MM_IDENTIFIER.MM_IPADDRESS_LABEL:
                            {
                                // Only the public address ID and the public address are compared;
                                // the local address is never searched here.
                                if (MatchID(norraVan.mmApplianceReal.BrabeMexPublicIPAddrID, id))
                                {
                                    return ComposerWorkerGetEx(norraVan,
                                                               norraVan.mmApplianceReal.BrabeMexPublicIPAddrID,
                                                               id_out);
                                }
                                if (MatchID(norraVan.mmApplianceReal.BrabeMexPublicIPAddr, id))
                                {
                                    return ComposerWorkerGetEx(norraVan,
                                                               norraVan.mmApplianceReal.BrabeMexPublicIPAddrID,
                                                               id_out);
                                }
                            }
                            break;
                        default:
                            {

                            }
                            break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a saved layout, first by mmLayoutID across the whole list and then by label. An ID
        /// match therefore always beats a label match, even when the labelled layout comes earlier.
        /// Matching is case-insensitive. Returns null before Reset or when nothing matches. The
        /// stored object itself is returned, so changes to it change the composition.
        /// </summary>
        public static MM_LAYOUT ComposerGetLayout(string mmLayoutID)
        {
            if (_bInitialised)
            {
                lock (Program._mutexLock)
                {
                    // GUID
                    for (int i = 0; i < _mmComposition.mmLayoutList.Count; i++)
                    {
                        if (MatchID(_mmComposition.mmLayoutList[i].mmLayoutID, mmLayoutID))
                        {
                            return _mmComposition.mmLayoutList[i];
                        }
                    }

                    // LABEL
                    for (int i = 0; i < _mmComposition.mmLayoutList.Count; i++)
                    {
                        if (MatchID(_mmComposition.mmLayoutList[i].mmLayoutLabel, mmLayoutID))
                        {
                            return _mmComposition.mmLayoutList[i];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same two-pass rule as ComposerGetLayout: schedule ID first, then label.
        /// ScheduledTaskListEvaluation uses it with a fixed ID, and scheduleRemove uses it with
        /// whatever string it was given.
        /// </summary>
        public static MM_SCHEDULE ComposerGetSchedule(string mmScheduleID)
        {
            if (_bInitialised)
            {
                lock (Program._mutexLock)
                {
                    // guid
                    for (int i = 0; i < _mmComposition.mmScheduleList.Count; i++)
                    {
                        if (MatchID(_mmComposition.mmScheduleList[i].mmScheduleID, mmScheduleID))
                        {
                            return _mmComposition.mmScheduleList[i];
                        }
                    }

                    // label
                    for (int i = 0; i < _mmComposition.mmScheduleList.Count; i++)
                    {
                        if (MatchID(_mmComposition.mmScheduleList[i].mmScheduleLabel, mmScheduleID))
                        {
                            return _mmComposition.mmScheduleList[i];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///  Core startup worker with config flags
        /// </summary>
        /// <param name="db"></param>
        public static void Reset(MMDatabase db)
        {
            // Builds the runtime state from db and starts the background machinery, and the order
            // of steps matters. The watchdog stops before the lists are replaced. Layouts and
            // schedules load before _bInitialised is set. The flag is set before InputGroupUpdate,
            // which refuses calls otherwise. Stored credentials become placeholder groups before
            // four static local credentials are appended, so those four get no placeholder but are
            // still tried by the startup task. Exceptions are only logged, leaving whatever was
            // set so far.
            try
            {
                lock (Program._mutexLock)
                {
                    // Kept for the life of the process. Later methods read _db._config,
                    // _db._credentials and _db._users directly from it.
                    _db = db;

                    // disable the watchdog timer
                    _progamWatchDog.Enabled = false;
             
                    // New containers discard everything from a previous Reset. The appliance list
                    // stays empty until saveVidewall or CallToRemote_saveVideowall adds entries.
                    _mmComposition = new MM_COMPOSITION();

                    _privateWorkerApplianceList = new List<NorraVan>();
                    _privateWorkerInputList = new List<AltaTec.AltaTecBase>();
                    _privateWorkerNxClientList = new List<ELLEDEX.COMMON.MMBBExec>();

                    _mmComposition.mmScheduleList = LoadScheduleDBToList();

                    _mmComposition.mmLayoutList = LoadMMLayoutsOnDBToList();

                    // Masking keeps other flags out of the test; every MM_NOK bit must be set for
                    // emulation.
                    _bEmulate = (_db._config.MM_CFG_STARTUP_FLAG & (int)MMConst.MM_STARTUP_FLAGS.MM_NOK) ==
                                                                      (int)MMConst.MM_STARTUP_FLAGS.MM_NOK;
                    _bInitialised = true;

                    // add inputs without firing off connections yet, we need a working connection to teh applaince
                    foreach (MM_CREDENTIALS cred in _db._credentials.MM_CREDENTIALS)
                    {
                        // Each group is created before any network check.
                        // StartupAsyncTaskInputServeAdd and later InputServerWatch replace it,
                        // matched by GUID, once a connection check returns an input.
                        InputGroupUpdate(new AltaTec.MMTemplate(cred, false));
                    }                     
                    
                    // add fake credentials for local user drives
                    _db._credentials.MM_CREDENTIALS.Add(AltaTec.MMMediaStream._credStatic);
                    _db._credentials.MM_CREDENTIALS.Add(AltaTec.MMWebPage._credStatic);
                    _db._credentials.MM_CREDENTIALS.Add(AltaTec.MMApplication._credStatic);
                    _db._credentials.MM_CREDENTIALS.Add(AltaTec.MMVNCClient._credStatic);

                    // A new hive is created on every Reset. When it exposes a hive appliance, that
                    // single appliance becomes the composition's appliance list, and
                    // CompositionList leaves the list untouched from then on.
                    _mmHive = new MMHive();

                    // deal with mmHive
                    if (_mmHive._mmApplianceHive != null)
                    {
                        _mmComposition.mmApplianceList = new List<MM_APPLIANCE>
                        {
                            _mmHive._mmApplianceHive.mmApplianceHive
                        };
                    }

                    // remove these lines if you don't want a mm_noDisplay_appliance
                    if (_bEmulate)
                    {
                        // Good for 1/2 display high end desktops, when multiple displays are attached, 
                        // you cannot find the adapter_index and output_index easily to match,
                        // I.E. MxN multiplicity of attached desktop displays, so DXGI falls back to
                        // group 0 shared amongst cards which makes things really complicated to program
                        // against. :(
                        MMEmulation.AddEmulatedInputsAndLayouts(1, _mmComposition.mmLayoutList);
                    }
                }

                // note: BEFORE MMEmulation.Demo() below ...
                ELLEDEX.COMMON.MMBroadcast.CliListenStart(Program._broadcastPort, BroadcastMessageFromRemoteAppliance);

                // this is going to be tricky for a single core first run
                Task.Factory.StartNew(() =>
                {
                    // Runs on a pool thread and is not awaited, so Reset returns while the
                    // credential checks go on. The task holds AltaTecHelper._accessLock for its
                    // whole run, and InputServerWatch needs that lock too, so the first watchdog
                    // retries wait until every startup check has ended.
                    StartupAsyncTaskInputServeAdd();
                });

                // playlist heartbeat timer
                _playlistUpdate.Elapsed -= OnTimedEventPlaylist;
                // Detaching before attaching keeps a single subscription when Reset runs more than
                // once. The timer is disabled first so that an out-of-range interval leaves it
                // off.
                _playlistUpdate.Elapsed += OnTimedEventPlaylist;
                _playlistUpdate.Enabled = false; // if the interval check fails
                // The accepted range is 30000 to 300000 ms. For example, 60000 gives a one-minute
                // heartbeat, while 0 or 10000 leaves the timer off. With the timer off, heartbeats
                // are posted when a peer's MM_PLAYLIST request reaches playlistUpdate.
                if (_db._config.MM_CFG_INT_1 >= 30000 && // 30 seconds
                    _db._config.MM_CFG_INT_1 <= 30000 * 10)
                {
                    _playlistUpdate.Interval = _db._config.MM_CFG_INT_1;
                    _playlistUpdate.Enabled = true;
                }

                // watchdog for inspecting and evaluating connections 
                _progamWatchDog.Elapsed -= OnTimedEvent;
                // Same detach-then-attach as the playlist timer. Enabling here restarts the 10 s
                // watchdog that Reset stopped at its start.
                _progamWatchDog.Elapsed += OnTimedEvent;
                _progamWatchDog.Enabled = true;

                // MMEmulation.Demo() crashes thread unless it is after MMBroadcast.CliListenStart()
                if ((db._config.MM_CFG_STARTUP_FLAG & (int)MMConst.MM_STARTUP_FLAGS.MM_DEMO) ==
                                                                    (int)MMConst.MM_STARTUP_FLAGS.MM_DEMO)
                {
                    MMEmulation.Demo(true);
                }
                else
                {
                    MMEmulation.Demo(false);
                }
            }
            catch (Exception e)
            {
                // All exceptions are swallowed here, so the caller cannot tell that Reset stopped
                // partway through.
                MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                            ConsoleColor.Black, 
                                            string.Format("MMComposer Reset() exception {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Closing server down so task bar is clean and other neighbour appliances are not left in limbo
        /// </summary>
        public static void Closing()
        {
            // Shuts the core down. It ends helper processes, drops every remote appliance, saves
            // each region of the local appliance and clears it on screen. It then broadcasts a
            // leave message and stops the listener. The local entry is captured inside the lock
            // and used after it for the broadcast. Does nothing before Reset.
            NorraVan norraVan = null;

            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return;
                }

                if (_privateWorkerNxClientList != null && _privateWorkerNxClientList.Count > 0)
                {
                    // The processes are ended, but the list itself is not emptied; the next Reset
                    // creates a new one.
                    foreach (MMBBExec nxClient in _privateWorkerNxClientList)
                    {
                        nxClient.ProcessEnd();
                    }
                }

                if (_privateWorkerApplianceList != null && _privateWorkerApplianceList.Count > 0)
                {
                    // With bAllButLocal every non-local entry goes, so the loop below can only
                    // find the local entry.
                    PurgeApplianceList(null, true);

                    foreach (NorraVan appliance in _privateWorkerApplianceList)
                    {
                        if (appliance.mmApplianceReal.bLocalConnection)
                        {
                            norraVan = appliance;
                            MM_MESSAGE mmCloseMessage = new MM_MESSAGE();
                            // One MM_CLEAR_REGION message is reused for every region; mmResult is
                            // overwritten before each call.
                            mmCloseMessage.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_CLEAR_REGION;
                            mmCloseMessage.mmMessage = appliance.mmApplianceReal.mmAppliance.mmApplianceID;
                            foreach (MM_REGION mmRegion in appliance.mmApplianceReal.mmAppliance.mmRegionList)
                            {
                                // ansure our region coords are in the DB for persistence
                                SaveRegionToDB(mmRegion);
                                mmCloseMessage.mmResult = JsonConvert.SerializeObject(mmRegion);
                                // Runs while this thread holds Program._mutexLock, which the
                                // bridge re-enters. Clearing labels the region untitled, so
                                // regionUpdate does not save the empty layout over the one stored
                                // just above.
                                LayoutModelBridge(null, mmCloseMessage);
                            }
                            break;
                        }
                    }
                }
            }

            // broadcast local appliance leaving
            if (norraVan != null && !string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddr))
            {
                // Sent only when the local entry has a public address, because that address is
                // parsed to form the source endpoint. The payload carries "address:_awpPort" and
                // the appliance ID.
                ELLEDEX.COMMON.MMBroadcast.SvrBroadcast(
                        new IPEndPoint(IPAddress.Parse(norraVan.mmApplianceReal.BrabeMexPublicIPAddr), 0),
                        new IPEndPoint(Program._broadcastAddr, Program._broadcastPort),
                        MMBroadcast.MM_BROADCAST_ID.MM_REM_VIDEOWALL,
                        norraVan.mmApplianceReal.BrabeMexPublicIPAddr + ":" + Program._awpPort.ToString(),
                        norraVan.mmApplianceReal.mmAppliance.mmApplianceID);
            }

            // Stops the listener started in Reset, so broadcast callbacks end before _bInitialised
            // is cleared.
            ELLEDEX.COMMON.MMBroadcast.CliListenStop();

            // Cleared last, after the broadcast, so the lookups used above still pass their
            // initialisation checks.
            _bInitialised = false;
        }

        /// <summary>
        /// On Timed event scheduled State Manager for Core Appliance
        /// </summary>
        static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // One watchdog pass, with the timer disabled for its duration. It retries inputs
            // without media, reconnects paired servers that are missing, and fires due schedules,
            // in that order. Each step can block on network calls, so a pass may last longer than
            // 10 s. Exceptions are swallowed, so the timer is always re-enabled.
            _progamWatchDog.Enabled = false;
            try
            {
                // local appliance
                NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                         null,
                                                                         MM_IDENTIFIER.MM_APPLIANCE);
              
                // walk external input credentials that have no media yet and scrape them
                InputServerWatch();


                // MM_CFG_VW_TO_VW walk private appliance list for updates and checks
                ApplianceServerWatch();

                // task management / check schedules to see what and when to run
                // and eval license timers
                ScheduledTaskWatch(norraVan);
            }
            catch
            {
            }

            _progamWatchDog.Enabled = true;
        }

        /// <summary>
        /// On Timed event playlist up to date checker
        /// </summary>
        static void OnTimedEventPlaylist(Object source, ElapsedEventArgs e)
        {
            // One heartbeat pass. Every remote appliance gets an MM_PLAYLIST post to its
            // /Json/playlistHeartbeat from a pool task, and then the local core gets its own
            // throttled heartbeat through playlistUpdateEx. The tasks are launched while the lock
            // is held but not awaited, so the lock is held only while they start.
            _playlistUpdate.Enabled = false;           
            try
            {
                lock (Program._mutexLock)
                {
                    foreach (NorraVan bbRemoteAppliance in _privateWorkerApplianceList)
                    {
                        if (!bbRemoteAppliance.mmApplianceReal.bLocalConnection)
                        {
                            // call to each private appliance to tell them we are OK!
                            // since their update will call this call function back in core
                            // and this method hogs _mutexLock
                            Task.Run(() =>
                            {
                                // Each task captured its own foreach variable, so every post goes
                                // to a different appliance. The replies are not inspected.
                                MM_MESSAGE mmUpdate = new MM_MESSAGE();
                                mmUpdate.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_PLAYLIST;
                                mmUpdate.mmMessage = bbRemoteAppliance.mmApplianceReal.mmAppliance.mmApplianceID;
                                mmUpdate.mmResult = null;
                                string result = ELLEDEX.COMMON.MMWebReq.Post(JsonConvert.SerializeObject(mmUpdate),
                                                            "application/json; charset=utf-8",
                                                            Program.HTTP_S + bbRemoteAppliance.mmApplianceReal.BrabeMexPublicIPAddr +
                                                            ":" +
                                                            bbRemoteAppliance.mmApplianceReal.RalvaRioPort +
                                                            "/Json/" +
                                                            "playlistHeartbeat", null);
                            });
                        }
                    }
                }

                // local heartbeat
                playlistUpdateEx();
            }
            catch
            {
               
            }

            _playlistUpdate.Enabled = true;
        }

        /// <summary>
        /// Startup task for invoking async Inputs credential connections
        /// </summary>
        static void StartupAsyncTaskInputServeAdd()
        {
            // One connection check per stored credential runs in parallel, and each input returned
            // replaces its placeholder, matched by GUID, through InputGroupUpdate. The whole batch
            // runs under AltaTecHelper._accessLock. InputGroupUpdate takes Program._mutexLock
            // rather than _accessLock, so waiting here while holding _accessLock does not stall
            // those calls.
            lock (AltaTec.AltaTecHelper._accessLock)
            {
                List<Task> taskList = new List<Task>();
                foreach (MM_CREDENTIALS cred in _db._credentials.MM_CREDENTIALS)
                {
                    // Try and rehydrate any credentials in db config and never mind if some fail on startup
                    Task ta = Task.Run(() => {
                        AltaTec.AltaTecBase input = null;
                        // Checked in MM_START mode. input stays null on failure, and then nothing
                        // is added and Reset's placeholder remains.
                        AltaTec.AltaTecHelper.CheckCredentialsConnection(AltaTec.AltaTecHelper.MM_MODE.MM_START, cred, ref input);
                        if (input != null)
                        {
                            InputGroupUpdate(input);
                        }
                    });

                    taskList.Add(ta);
                }

                // this is going to be tricky for a single core first run as
                // we neds an aysnc here ... but performance is critical
                Task allTaskWaiter = Task.WhenAll(taskList);
                // Task.WhenAll waits for every task before reporting a fault. A failure in any of
                // them is swallowed here, and the method returns with all checks already finished.
                try
                {
                    // block or bust
                    allTaskWaiter.Wait();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Called by onTimed task to see if our configured external input credentials without any media
        /// can now be scraped from their source ... failures are logged and retried on the next tick
        /// </summary>
        static void InputServerWatch()
        {
            // Retries credentials whose group still has no media. It runs under _accessLock, so it
            // never overlaps the startup batch. Program._mutexLock is taken per item only to pick
            // the credential and again to store the result, so the slow connection check runs
            // unlocked and API calls are not held up.
            lock (AltaTec.AltaTecHelper._accessLock)
            {
                try
                {
                    for (int i = 0; i < _privateWorkerInputList.Count; i++)
                    {
                        MM_CREDENTIALS cred = null;
                        lock (Program._mutexLock)
                        {
                            // The list can shrink while the lock is released between items, for
                            // example through InputGroupDelete. The bound is therefore checked
                            // again under the lock, because the loop condition read it unlocked.
                            if (i >= _privateWorkerInputList.Count)
                            {
                                break;
                            }

                            // skip LOCAL TYPES and server groups
                            if (_privateWorkerInputList[i]._cred.MM_CRD_ACCESS_GROUP >=
                                                (int)MMConst.ACCESS_GROUP_ID.MM_LOCAL ||
                                _privateWorkerInputList[i]._cred.MM_CRD_ACCESS_GROUP ==
                                                (int)MMConst.ACCESS_GROUP_ID.MM_ONVIF)
                            {
                                // Skipped groups: access groups at or above MM_LOCAL, which
                                // include the static local credentials added in Reset, and ONVIF
                                // server groups, whose sources are added through sourceMediaAdd.
                                continue;
                            }

                            // skip inputs that already have media
                            if (_privateWorkerInputList[i]._input.mmSourceList.Count > 0)
                            {
                                // A group that already has any source counts as done; this pass
                                // never refreshes it.
                                continue;
                            }

                            // deal with the external group asynchronously
                            cred = _privateWorkerInputList[i]._cred;
                        }

                        AltaTec.AltaTecBase input = null;
                        // Success is judged from the response string returned by the check, not
                        // only from input being set.
                        if (MMJsonHelper.WebResponseSuccess(
                                        AltaTec.AltaTecHelper.CheckCredentialsConnection(
                                            AltaTec.AltaTecHelper.MM_MODE.MM_START, cred, ref input)))
                        {
                            lock (Program._mutexLock)
                            {
                                // Checked again after the unlocked network call. If the group was
                                // deleted in the meantime, the fresh input is discarded instead of
                                // being added back.
                                if (InputExists(cred))
                                {
                                    InputGroupUpdate(input);
                                }
                            }
                        }
                        else
                        {
                            ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                                  ConsoleColor.Black, 
                                                                  "Error: no input response " +
                                                                  "found for " + cred.MM_CRD_FRIENDLY_NAME + " ");
                            // we do not remove offenders here! on first run the credentials might
                            // be in the header and our "default config" provisioned by MMDatabase 
                            // InitialiseOnCreateConfigTable (or db is shared multiple servers on first run)                     
                            continue; 
                        }
                    }
                }
                catch (Exception e)
                {
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                          ConsoleColor.Black, 
                                                          string.Format("InputServerWatch exception {0}", e.ToString()));
                }
            }
        }

        /// <summary>
        /// Called by scheduled task to see if there are any offline / missing private appliance heartbeats
        /// </summary>
        static void ApplianceServerWatch()
        {
            // WATCH for types MM_CONFIG, see MMDatabaseAccess.ConfigReadFromTable()
            try
            {
                // burn remaining cycles on this guy
                if (_bInitialised &&
                    (_db._config.MM_CFG_STARTUP_FLAG & ((int)MMConst.MM_STARTUP_FLAGS.MM_MULTI)) != 0)
                {
                    // local appliance
                    if (ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                        null,
                                                        MM_IDENTIFIER.MM_APPLIANCE_ID) != null)
                    {
                        // Reconnect pass for paired servers, run only with MM_MULTI set and a
                        // local appliance present. Every "address:port" in the configured list
                        // that matches no remote entry's public address and RalvaRioPort gets a
                        // CallToRemote_saveVideowall("manual", ...) task. The tasks are created
                        // under Program._mutexLock but awaited after it is released, because each
                        // one needs that lock in GetLocalApplianceForRemoteHost.
                        List<Task> taskList = null;
                        lock (Program._mutexLock)
                        {
                            List<string> applianceList = GetDBCoreServerList();

                            if (applianceList.Count == 0)
                            {
                                // An empty list, including the short "0" value, ends the pass
                                // here, which also skips the wait below.
                                return;
                            }

                            foreach (string server in applianceList)
                            {
                                bool bMatch = false;

                                foreach (NorraVan norraVan in _privateWorkerApplianceList)
                                {
                                    if (!norraVan.mmApplianceReal.bLocalConnection)
                                    {
                                        // if the server is in the private appliance list, then it is "OK"
                                        if (server == (norraVan.mmApplianceReal.BrabeMexPublicIPAddr + 
                                                       ":" + 
                                                       norraVan.mmApplianceReal.RalvaRioPort))
                                        {
                                            // Exact string comparison. An entry that differs in
                                            // case, or that has spaces left around a comma in the
                                            // setting, never matches and is dialled again on every
                                            // tick.
                                            bMatch = true;
                                        }
                                    }
                                }

                                if (!bMatch)
                                {
                                    if (taskList == null)
                                    {
                                        taskList = new List<Task>();
                                    }

                                    // else fire off a MM_CONNECT_VIDEOWALL
                                    taskList.Add(Task.Run(() => 
                                    { 
                                        // "manual" makes CallToRemote_saveVideowall accept the
                                        // returned appliance without asking
                                        // AllowApplianceIntoLocalList.
                                        CallToRemote_saveVideowall("manual", server); 
                                    }));
                                }
                            }
                        }

                        // wait for our async calls to return
                        if (taskList != null)
                        {
                            Task t = Task.WhenAll(taskList);
                            // Blocks this watchdog pass until every reconnect attempt returns.
                            // Errors are dropped here; CallToRemote_saveVideowall logs its own
                            // outcomes.
                            try
                            {
                                t.Wait();
                            }
                            catch 
                            {

                            }
                        }

                        // NB: there is another method
                        // called when an appliance signs off and it is timed by their own machine
                        // known as: RemAppliance(json.mmVersion, true);
                    }
                }
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      string.Format("ApplianceServerWatch exception {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Get the local aplliance DO NOT RETURN null if nothing but brabeMexPublicIPAddr IP address
        /// </summary>
        /// <param name="remoteApplianceID"></param>
        /// <param name="localPublicIP"></param>
        /// <returns></returns>
        public static string GetLocalApplianceForRemoteHost(string remoteApplianceID, ref string localPublicIP)
        {
            // Serialises the local appliance for sending to a peer. bLocalConnection is flipped to
            // false only for the serialisation, so the receiver files the appliance as remote, and
            // it is restored before the lock is released. Returns null before Reset, without a
            // local entry, when remoteApplianceID equals the local ID, or without a public
            // address. localPublicIP is written only on success.
            string mmAppliance = null;
            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return null;
                }

                NorraVan norraVan = (NorraVan)MMComposer.ComposerWorkerGet(
                    MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                    null,
                    MMComposer.MM_IDENTIFIER.MM_APPLIANCE);
                if (norraVan != null && norraVan.mmApplianceReal.mmAppliance.mmApplianceID != remoteApplianceID)
                {
                    if (!string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddr))
                    {
                        localPublicIP = norraVan.mmApplianceReal.BrabeMexPublicIPAddr;
                        // transform json outside in perspective
                        norraVan.mmApplianceReal.bLocalConnection = false;
                        mmAppliance = JsonConvert.SerializeObject(norraVan.mmApplianceReal);
                        norraVan.mmApplianceReal.bLocalConnection = true;
                    }
                }
            }

            return mmAppliance;
        }


        /// <summary>
        /// Get username and password for IP (http/https), used by JS API client
        /// </summary>
        /// <param name="input"></param>
        public static string GetUserPass(ref MM_CREDENTIALS cred)
        {
            // Copies the stored user name and password of the input group whose GUID matches cred
            // into the caller's cred and reports success. The password is copied exactly as
            // stored; ReConnectPlugins decrypts the same field before using it. Returns an error
            // response before Reset or when no group matches.
            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_COMP_UNINIT);
                }

                foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                {
                    if (MatchID(input._cred.MM_CRD_GUID, cred.MM_CRD_GUID))
                    {
                        cred.MM_CRD_USER_NAME = input._cred.MM_CRD_USER_NAME;
                        cred.MM_CRD_PASSWORD = input._cred.MM_CRD_PASSWORD;

                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                        LantaTec.Properties.strings.MM_SUCCESS ?? "");                   
                    }
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                            LantaTec.Properties.strings.MM_ERROR + ": " +
                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Input group update (i.e. setup webpage, stream (onvif/other), media list loaded)
        /// Core (always has) one input group for their output (called local, and have their own creds)
        /// </summary>
        /// <param name="input"></param>
        public static string InputGroupUpdate(AltaTec.AltaTecBase input)
        {
            // Installs or refreshes one input group in both _mmComposition.altaTecList and
            // _privateWorkerInputList, matched by credential GUID. It then calls UpdatePlugins,
            // which relaunches helpers when the group's access group uses MM_NX. Returns a JSON
            // web response that callers such as sourceMediaAdd parse to judge success.
            lock (Program._mutexLock)
            {
                if (!_bInitialised || input == null)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_COMP_UNINIT);
                }

                if (input._input.mmSourceList.Count > 0)
                {
                    // String.Compare is culture-aware and sorts null labels first. For example,
                    // labels "Cam B", null and "Cam A" end up in the order null, "Cam A", "Cam B".
                    input._input.mmSourceList.Sort(delegate (MM_SOURCE x, MM_SOURCE y)
                    {
                        {
                            return String.Compare(x.mmSourceLabel, y.mmSourceLabel);
                        }
                    });
                }

                int indexInput = -1;
                // The loop keeps going after a match, so with duplicate GUIDs the last one is
                // replaced. A GUID that is not found is appended.
                foreach (MM_INPUT altaTec in _mmComposition.altaTecList)
                {
                    if (MatchID(altaTec.altaTecID, input._cred.MM_CRD_GUID))
                    {
                        indexInput = _mmComposition.altaTecList.IndexOf(altaTec);
                    }
                }

                if (indexInput != -1)
                {
                    // The input's own _input object is stored, so later edits to
                    // input._input.mmSourceList appear in the composition as well.
                    _mmComposition.altaTecList[indexInput] = input._input;
                }
                else
                {
                    _mmComposition.altaTecList.Add(input._input);
                }

                indexInput = -1;
                // Same replace-or-append rule for the working list, which is not re-sorted
                // afterwards.
                foreach (AltaTec.AltaTecBase altaTec in _privateWorkerInputList)
                {
                    if (MatchID(altaTec._cred.MM_CRD_GUID, input._cred.MM_CRD_GUID))
                    {
                        indexInput = _privateWorkerInputList.IndexOf(altaTec);
                    }
                }

                if (indexInput != -1)
                {
                    _privateWorkerInputList[indexInput] = input;
                }
                else
                {
                    _privateWorkerInputList.Add(input);
                }

                if (_mmComposition.altaTecList.Count > 0)
                {
                    // Only the composition list is sorted, by label, which gives the UI a stable
                    // order.
                    _mmComposition.altaTecList.Sort(delegate (MM_INPUT x, MM_INPUT y)
                    {
                        {
                            return String.Compare(x.altaTecLabel, y.altaTecLabel);
                        }
                    });
                }

                // externals may use plugins
                UpdatePlugins(input._cred);

                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                string.Format("{0}: {1} {2} {3} {4} {5}", 
                                                    LantaTec.Properties.strings.MM_SUCCESS,
                                                    input._cred.MM_CRD_FRIENDLY_NAME,
                                                    LantaTec.Properties.strings.MM_INPUT, 
                                                    input._input.mmSourceList.Count,
                                                    LantaTec.Properties.strings.MM_COUNT,
                                                    LantaTec.Properties.strings.MM_UPDATED));
            }
        }

        /// <summary>
        /// Input group delete, you cannot delete your own json API credentials and any first time
        /// running external credentials if they existed but failed to connect in appliance
        /// </summary>
        /// <param name="MM_CRD_GUID"></param>
        public static string InputGroupDelete(string MM_CRD_GUID)
        {
            // Removes the first group with this GUID from both lists, ending its helper through
            // RemovePlugins before the removal. Reports success whether or not anything matched.
            // The credential row and any onvif_ table are left alone; inputServerGroupRem deletes
            // those before calling here.
            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_COMP_UNINIT);
                }

                for (int i = 0; i < _mmComposition.altaTecList.Count; i++)
                {
                    if (MatchID(_mmComposition.altaTecList[i].altaTecID, MM_CRD_GUID))
                    {
                        _mmComposition.altaTecList.RemoveAt(i);
                        break;
                    }
                }

                for (int i = 0; i < _privateWorkerInputList.Count; i++)
                {
                    if (MatchID(_privateWorkerInputList[i]._cred.MM_CRD_GUID, MM_CRD_GUID))
                    {
                        RemovePlugins(_privateWorkerInputList[i]._cred);
                        _privateWorkerInputList.RemoveAt(i);
                        break;
                    }
                }

                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                LantaTec.Properties.strings.MM_INPUT + " " +
                                                LantaTec.Properties.strings.MM_GROUP + " " +
                                                LantaTec.Properties.strings.MM_DELETED);
            }
        }

        /// <summary>
        /// Input group exists
        /// </summary>
        /// <param name="cred"></param>
        public static bool InputExists(MM_CREDENTIALS cred)
        {
            // True only for groups below the MM_LOCAL access group, so local and static
            // credentials never count as existing. InputServerWatch uses this to discard results
            // for groups deleted during its network call.
            if (!_bInitialised)
            {
                return false;
            }

            lock (Program._mutexLock)
            {
                foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                {
                    // ignore local LOCAL (really from other machines, see
                    // MMHttpListener.cs, AuthorisationMiddleware, which reads from
                    // the appliance itself on the local machine)
                    if (input._cred.MM_CRD_ACCESS_GROUP < (int)MMConst.ACCESS_GROUP_ID.MM_LOCAL)
                    {
                        if (MatchID(input._cred.MM_CRD_GUID, cred.MM_CRD_GUID))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Save a region to the DB for this appliance
        /// </summary>
        /// <param name="mmRegion"></param>
        static private void SaveRegionToDB(MM_REGION mmRegion)
        {
            // Upserts one region row: the whole region is stored as JSON under its region ID. The
            // UPDATE is tried first, and an INSERT follows when it touched no row. Holding
            // Program._mutexLock serialises this with the other writers in this class, even when
            // regionUpdate starts it with Task.Run. Failures are logged, not returned.
            try
            {
                // paranoid sanity check
                lock (Program._mutexLock)
                {
                    string jsonRegion = JsonConvert.SerializeObject(mmRegion);
                    // Update row
                    string cmd = "UPDATE regions SET MM_REG_REGION='" + SqlText(jsonRegion) +
                                  @"' WHERE MM_REG_GUID='" + SqlText(mmRegion.mmRegionID) + "';";

                    // Update single row
                    if (MMDatabaseAccess.WriteToTable(cmd) == 0) // zero if UPDATE failed with no rows, so try insert
                    {
                        // The INSERT runs only when WriteToTable reported zero affected rows. The
                        // first save of a region ID therefore inserts, and later saves update that
                        // row.
                        string columns = @"MM_REG_GUID, MM_REG_REGION";
                        string values = "'" + SqlText(mmRegion.mmRegionID) + "', '" + SqlText(jsonRegion) + "'";
                        cmd = "INSERT INTO regions (" + columns + ") VALUES (" + values + ");";
                        MMDatabaseAccess.WriteToTable(cmd);
                    }
                }
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      "Exception SaveRegionToDB: " + e.Message);
            }
        }

        /// <summary>
        /// Open a region from the DB
        /// </summary>
        static private void OpenRegionFromDB(MM_APPLIANCE mmApplianceReal)
        {
            // Restores saved regions at start-up. It reads every row of the regions table, matches
            // each live region of mmApplianceReal by ID, and sends the stored version back as
            // MM_REGION_UPDATE. A stored layout labelled "logwall" or one with no items is
            // skipped. Nothing happens before Reset, and any error ends the whole restore with a
            // log line.
            try
            {
                if (!_bInitialised)
                {
                    return;
                }

                lock (Program._mutexLock)
                {
                    List<MM_REGION> dbRegionList = new List<MM_REGION>();
 
                    // load DB layout with content
                    SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
                    connectionStringBuilder.DataSource = Program.SQL_FILE;
                    using (SqliteConnection connection = new SqliteConnection(
                           connectionStringBuilder.ConnectionString))
                    {
                        connection.Open();

                        SqliteCommand cmd = connection.CreateCommand();
                        cmd.CommandText = "SELECT * FROM regions;";
                        // Only the MM_REG_REGION column is used. NULL values are skipped, and a
                        // malformed JSON value throws, ending the whole restore through the outer
                        // catch.
                        using (SqliteDataReader index = cmd.ExecuteReader())
                        {
                            while (index.Read())
                            {
                                for (int i = 0; i < index.FieldCount; i++)
                                {
                                    string columnName = index.GetName(i);
                                    switch (columnName)
                                    {
                                        case "MM_REG_REGION":
                                            {
                                                if (index.IsDBNull(i))
                                                {
                                                    break;
                                                }

                                                // fast startup, quickly try and return read layout from DB
                                                string result = index.GetString(i);
                                                MM_REGION regionDB = JsonConvert.DeserializeObject<MM_REGION>(result,
                                                            new JsonSerializerSettings
                                                            {
                                                                DefaultValueHandling = DefaultValueHandling.Include,
                                                                NullValueHandling = NullValueHandling.Ignore
                                                            });
                                                dbRegionList.Add(regionDB);
                                                break;
                                            }
                                        default:
                                            {
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    foreach (MM_REGION region in mmApplianceReal.mmRegionList)
                    {
                        // For each live region, the first stored row with the same ID decides the
                        // outcome; the break after handling it leaves any later duplicate unused.
                        foreach (MM_REGION mmRegionDB in dbRegionList)
                        {
                            if (MatchID(region.mmRegionID, mmRegionDB.mmRegionID))
                            {
                                if (String.Equals(mmRegionDB.mmLayout.mmLayoutLabel, "logwall", 
                                    StringComparison.OrdinalIgnoreCase))
                                {
                                    break; // we do not save the logwall (and the RHS logwall shows on webpage)
                                }

                                if (mmRegionDB.mmLayout.mmItemList.Count == 0) // no inert conditions
                                {
                                    break; // we do not save empty pages
                                }

                                // The help layout that ShowHelp builds is recognised by the same
                                // fixed ID. When it has one item and a label other than untitled,
                                // its resource is rebuilt from Program.HTTP_S, the current first
                                // IPv4 address, _awpPort and "/help", because the address saved
                                // last time may no longer apply.
                                if (MatchID(mmRegionDB.mmLayout.mmLayoutID, "B0F68DB0-4238-4837-84E5-97B4036476F1") &&
                                    mmRegionDB.mmLayout.mmItemList.Count == 1 &&
                                    !String.Equals(mmRegionDB.mmLayout.mmLayoutLabel, 
                                                   LantaTec.Properties.strings.MM_UNTITLED, 
                                                   StringComparison.OrdinalIgnoreCase)) 
                                {
                                    // Update the local IP address for the user in the help file (which hopefully has remained the same)
                                    mmRegionDB.mmLayout.mmItemList[0].mmPlayList[0].mmResource =
                                        string.Format("{0}{1}:{2}/help",
                                                      Program.HTTP_S,
                                                      MMIPHelper.GetFirstIPAddr(AddressFamily.InterNetwork),
                                                      Program._awpPort);
 
                                }

                                // send the region update after we are done ...
                                Task.Run(() =>
                                {
                                    // now call down MM_REGION_UPDATE
                                    MM_MESSAGE mmMessage = new MM_MESSAGE
                                    {
                                        mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE,
                                        mmMessage = mmApplianceReal.mmApplianceID,
                                        mmResult = JsonConvert.SerializeObject(mmRegionDB)
                                    };
                                    // Runs from a pool task, so it proceeds only after this method
                                    // releases Program._mutexLock, which the update path needs.
                                    // Each task captured its own region from the foreach, so every
                                    // task sends a different region.
                                    LayoutModelBridge(null, mmMessage);
                                });
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      "Exception OpenregionFromDB: " + e.Message);
            }
        }

        /// <summary>
        /// Show help on first run on an appliance and then it is reset and saved by the startup event
        /// </summary>
        private static void ShowHelp(MM_APPLIANCE mmAppliance)
        {
            // First-run help: builds a 12 x 9 grid layout with one web page item pointing at /help
            // on this machine. It saves the layout with layoutAdd, assigns it to region 0, and
            // sends it to the core as MM_REGION_UPDATE from a pool task. With no regions it does
            // nothing.
            try
            {
                if (mmAppliance.mmRegionList.Count == 0)
                {
                    return;
                    // unlikely but as a guard (beyond scope for this feature so will assume region 1 for real world scenario)
                }

                // prepare a "new" layout to map the user to the help file
                MM_LAYOUT newLayout = new MM_LAYOUT();
                newLayout.mmMinGridSizeX = 12;
                newLayout.mmMinGridSizeY = 9;
                newLayout.mmLayoutLabel = "Help Page";
                // This fixed ID is what OpenRegionFromDB looks for when it refreshes the help URL
                // on later starts.
                newLayout.mmLayoutID = "B0F68DB0-4238-4837-84E5-97B4036476F1"; // random GUID for help page
                MM_ITEM newItem = new MM_ITEM();
                MM_SOURCE mmHelpSource = new MM_SOURCE();
                mmHelpSource.mmType = MM_INPUT_TYPE.MM_WEBPAGE;
                mmHelpSource.mmResource = string.Format("{0}{1}:{2}/help",
                                                          Program.HTTP_S,
                                                          MMIPHelper.GetFirstIPAddr(AddressFamily.InterNetwork),
                                                          Program._awpPort);
                mmHelpSource.mmSourceLabel = "Help Page";
                newItem.mmPlayList.Add(mmHelpSource);
                // The item spans columns 1 to 11 and rows 1 to 8 of the 12 x 9 grid, leaving a
                // one-cell border all round. On a 1920 x 1080 region at 0,0,
                // TranslateGridToPixelCoordinates turns it into left 160, top 120, right 1760,
                // bottom 960.
                newItem.mmPosition.mmTop = 1;
                newItem.mmPosition.mmLeft = 1;
                newItem.mmPosition.mmRight = 11;
                newItem.mmPosition.mmBottom = 8;
                newLayout.mmItemList.Add(newItem);
                // assume convention first mmRegionList is the target
                layoutAdd(newLayout);
                // layoutAdd has already stored the layout, so it can later be reopened by the
                // label "Help Page". Region 0 now holds the same layout object.
                mmAppliance.mmRegionList[0].mmLayout = newLayout;
                MM_MESSAGE mmMessage = new MM_MESSAGE();
                mmMessage.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE;
                mmMessage.mmMessage = mmAppliance.mmApplianceID;
                mmMessage.mmResult = JsonConvert.SerializeObject(mmAppliance.mmRegionList[0], Formatting.None);
                // Because the label is "Help Page" and not untitled, regionUpdate also saves this
                // region. OpenRegionFromDB therefore shows the help page again on the next start
                // unless another layout replaces it.
                Task.Run(() =>
                {
                    return LayoutModelBridge(null, mmMessage);
                });
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      "Exception ShowHelp: " + e.Message);
            }
        }

        /// <summary>
        /// In SendMessage the MMTCPClient.Send() is called blocking for the result
        /// </summary>
        /// <param name="message"></param>
        /// <param name="mmApplianceID"></param>
        public static string SendMessage(MM_MESSAGE message, string mmApplianceID = null)
        {
            // Blocking send. The message is serialised, prefixed with "-AWP_B=" and passed to the
            // local entry's TCP client with blocking set, and the core's reply text is returned.
            // If a non-local entry replies with "error=", that entry is purged and the not-found
            // response is returned. The local entry's reply is returned as is, error or not.
            // Without a local entry the not-found response is returned.
            lock (Program._mutexLock)
            {
                // uid = null returns local appliance
                NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                         null,
                                                                         MM_IDENTIFIER.MM_APPLIANCE);
                if (norraVan != null)
                {
                    // The reply is kept on the entry so that PurgeApplianceList can judge it
                    // later.
                    norraVan.lastResult = norraVan.tcpClient.Send("-AWP_B=" +
                                                                       JsonConvert.SerializeObject(message, Formatting.None), true);
                    // check and remove null and error comms if not local to this appliance
                    if (TCPCommsError(norraVan.lastResult) && 
                        !norraVan.mmApplianceReal.bLocalConnection)
                    {
                        PurgeApplianceList(norraVan.mmApplianceReal.mmAppliance.mmApplianceID);
                    }
                    else
                    {
                        return norraVan.lastResult;
                    }
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// In Post we call MMTCPClient.Send() without blocking for the result
        /// </summary>
        /// <param name="message"></param>
        /// <param name="mmApplianceID"></param>
        public static string PostMessage(MM_MESSAGE message, string mmApplianceID = null)
        {
            // Non-blocking variant: the prefix is "-AWP_NB=" and blocking is false. Apart from the
            // purge case, it returns a fixed success response rather than the reply, so even an
            // "error=" reply from the local entry is reported as success. Without a local entry it
            // returns not found.
            lock (Program._mutexLock)
            {
                // uid = null returns local appliance
                NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                         null,
                                                                         MM_IDENTIFIER.MM_APPLIANCE);
                if (norraVan != null)
                {
                    norraVan.lastResult = norraVan.tcpClient.Send("-AWP_NB=" +
                                                                       JsonConvert.SerializeObject(message, Formatting.None), false);
                    // check and remove null and error comms if not local to this appliance
                    if (TCPCommsError(norraVan.lastResult) &&
                        !norraVan.mmApplianceReal.bLocalConnection)
                    {
                        PurgeApplianceList(norraVan.mmApplianceReal.mmAppliance.mmApplianceID);
                    }
                    else
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                        LantaTec.Properties.strings.MM_SUCCESS);
                    }
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        // purge error or invalid connections, or input connection used to rehash an MM_SERVER connection
        private static void PurgeApplianceList(string mmApplianceID_this_only = null,
                                               bool bAllButLocal = false)
        {
            // Removes entries from _privateWorkerApplianceList; every caller in this class holds
            // Program._mutexLock. It walks backwards so RemoveAt never shifts an unvisited entry.
            // With bAllButLocal, each non-local entry goes and nothing else is tested. Otherwise
            // an entry goes when its ID equals mmApplianceID_this_only exactly (case-sensitive) or
            // its lastResult starts with "error=". Example: [local, A with an error reply, B]
            // purged with ID "B" leaves [local].
            for (int i = _privateWorkerApplianceList.Count - 1; i >= 0; i--)
            {
                if (bAllButLocal)
                {
                    if (!(_privateWorkerApplianceList[i].mmApplianceReal.bLocalConnection))
                    {
                        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_EXTRA,
                                                              ConsoleColor.Black,
                                                              "PurgeApplianceList: all but local " +
                                                              _privateWorkerApplianceList[i].mmApplianceReal.mmAppliance.mmApplianceID);

                        _privateWorkerApplianceList.RemoveAt(i);
                    }
                    continue;
                }
                if (mmApplianceID_this_only != null && 
                    mmApplianceID_this_only == _privateWorkerApplianceList[i].mmApplianceReal.mmAppliance.mmApplianceID)
                {
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_EXTRA,
                                                          ConsoleColor.Black,
                                                          "PurgeApplianceList: update/replace " +
                                                          _privateWorkerApplianceList[i].mmApplianceReal.mmAppliance.mmApplianceID);

                    _privateWorkerApplianceList.RemoveAt(i);
                    continue;
                }
                if (TCPCommsError(_privateWorkerApplianceList[i].lastResult))
                {
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_EXTRA,
                                                          ConsoleColor.Black,
                                                          "PurgeApplianceList: TCPCommsError " +
                                                          _privateWorkerApplianceList[i].mmApplianceReal.mmAppliance.mmApplianceID);
                    _privateWorkerApplianceList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Add a new appliance old ones or updated ones with the same ID are removed 
        /// and local Core here is listed as first 0 ... N-1 array in enumerable order
        /// </summary>
        /// <param name="norraVan"></param>
        private static void AddAppliance(NorraVan norraVan)
        {
            // Inserts or replaces an entry. Purging by ID first means a reconnecting appliance
            // replaces its old entry instead of duplicating it; the same purge also drops entries
            // holding error replies. The list is then sorted by label and the local entry moved to
            // index 0. Example: "Beta" (local) and "Alpha" sort to Alpha, Beta and end up as Beta,
            // Alpha.
            lock (Program._mutexLock)
            {
                PurgeApplianceList(norraVan.mmApplianceReal.mmAppliance.mmApplianceID);

                _privateWorkerApplianceList.Add(norraVan);
                // add local core player as appliance 0
                if (_privateWorkerApplianceList.Count > 0)
                {
                    _privateWorkerApplianceList.Sort(delegate (NorraVan x, NorraVan y)
                    {
                        {
                            return String.Compare(x.mmApplianceReal.mmAppliance.mmApplianceLabel,
                                                  y.mmApplianceReal.mmAppliance.mmApplianceLabel);
                        }
                    });
                }

                // Keeping the local entry at index 0 makes ComposerWorkerGet and CompositionList
                // reach it first.
                for (int i = 0; i < _privateWorkerApplianceList.Count; i++)
                {
                    if (_privateWorkerApplianceList[i].mmApplianceReal.bLocalConnection)
                    {
                        if (i == 0)
                        {
                            break;
                        }
                        NorraVan mmapp = _privateWorkerApplianceList[i];
                        _privateWorkerApplianceList.Remove(_privateWorkerApplianceList[i]);
                        _privateWorkerApplianceList.Insert(0, mmapp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Remove an appliance api/appliance/Del/{id} via user/admin broadcast with IP address only no port
        /// </summary>
        /// <param name="mmApplianceID"></param>
        public static void RemAppliance(string mmApplianceID, bool bAllButLocal)
        {
            // Locked wrapper around PurgeApplianceList, used for API deletes, leave broadcasts and
            // failed update posts. With bAllButLocal set, every remote entry goes and the ID is
            // ignored.
            lock (Program._mutexLock)
            {
                PurgeApplianceList(mmApplianceID, bAllButLocal);
            }
        }

        /// <summary>
        /// True when a TCP client response reports an error
        /// </summary>
        /// <returns></returns>
        private static bool TCPCommsError(string response) // TCP client errors 
        {
            // Case-sensitive comparison of the first six characters only. "error=timeout" counts
            // as an error, while "Error=timeout" and a bare "error" do not.
            if (String.Compare(response, 0, "error=", 0, 6) == 0)
            {
                return true;
            }

            return false;
        }

        // Startup Flags

        /// <summary>
        /// Server flags for enabling/disabling autoloading of databases between peers, etc ... takes user to update DB Header sql 
        /// (nb careful with invalid flags combinations, static casting flags can be odd, nb we could / should mask invalid flags)
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="bAdd"></param>
        public static bool SetStartupFlag(MMConst.MM_STARTUP_FLAGS flag, bool bAdd)
        {
            // Sets or clears one startup flag bit in memory and in the config table, returning
            // true only when the bit actually changed. Example: flags 5 with flag 4 removed become
            // 1 and are written; removing 4 again returns false and writes nothing. Nothing
            // changes before Reset. MM_MULTI is read again on each watchdog pass, while MM_NOK and
            // MM_DEMO are read only in Reset.
            lock (Program._mutexLock)
            {
                if (_bInitialised)
                {
                    if (bAdd)
                    {
                        if ((_db._config.MM_CFG_STARTUP_FLAG & ((int)flag)) == 0) //  not an OR to persist flag changes on same net server state
                        {
                            _db._config.MM_CFG_STARTUP_FLAG |= (int)flag;
                            // The UPDATE has no WHERE clause, so every row of the config table
                            // receives the new flag word.
                            MMDatabaseAccess.WriteToTable("UPDATE config SET MM_CFG_STARTUP_FLAG=" +
                                                           _db._config.MM_CFG_STARTUP_FLAG);
                            return true;
                        }
                    }
                    else
                    {
                        if ((_db._config.MM_CFG_STARTUP_FLAG & ((int)flag)) != 0) //  not an OR to persist flag changes on same net server state
                        {
                            _db._config.MM_CFG_STARTUP_FLAG &= ~((int)flag); // NAND to kill off mask bit
                            MMDatabaseAccess.WriteToTable("UPDATE config SET MM_CFG_STARTUP_FLAG=" +
                                                           _db._config.MM_CFG_STARTUP_FLAG);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the current list of MM.COREServers that are allowed to pair for mmDBCore_50001
        /// here is construed the personal database pairings (hub server) for all other core Appliances
        /// that are private (i.e. are not associated with an individual appliance pairing created in the UI)
        /// </summary>
        public static List<string> GetDBCoreServerList()
        {
            // Splits MM_CFG_TXT_1 on commas into "address:port" entries. A value of 8 characters
            // or fewer gives an empty list; this includes the "0" that AddRemDBCoreServer writes
            // for an empty list. The state before Reset also gives an empty list. Entries are not
            // trimmed, and ",," produces an empty entry.
            lock (Program._mutexLock)
            {
                if (_bInitialised &&
                    !string.IsNullOrEmpty(_db._config.MM_CFG_TXT_1) &&
                    _db._config.MM_CFG_TXT_1.Length > 8)
                {
                    return _db._config.MM_CFG_TXT_1.Split(',').ToList();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the current mmDBCore_50001 configuration
        /// </summary>
        public static RootConfig GetDBCConfig()
        {
            // Returns the live config object, so a caller's changes alter memory at once but reach
            // the database only through a separate write.
            lock (Program._mutexLock)
            {
                if (_bInitialised) 
                {
                    return _db._config;
                }
            }
            return null;
        }

        /// <summary>
        /// Add or remove an appliance as a possible connection on this network to the bbDBCore mmDBCore_50001 
        /// (appliances that may not be visible externally of the LAN - no port forwarding and no mmRouterSettings)
        /// </summary>
        /// <param name="strIPaddr"></param>
        public static bool AddRemDBCoreServer(string strIPaddr, string strPort, bool bAdd)
        { 
            // Rewrites the paired-server list. Every current entry other than "strIPaddr:strPort"
            // is kept in order, and the pair is appended when adding, so adding an existing pair
            // moves it to the end. Example: A,B plus C gives A,B,C. A,B minus A leaves "B,", which
            // is cut to B. Removing the only entry leaves "", which becomes "0". Returns false
            // only when an exception is caught.
            try
            {
                lock (Program._mutexLock)
                {
                    string pair = strIPaddr + ":" + strPort;
                    List<string> applianceList = GetDBCoreServerList();
                    // new CSV minus our removal
                    string new_mm_cfg_txt_1 = "";
                    foreach (string thisAppliance in applianceList)
                    {
                        if (pair != thisAppliance)
                        {
                            new_mm_cfg_txt_1 += thisAppliance + ",";
                        }
                    }
                    // push add on end
                    if (bAdd)
                    {
                        new_mm_cfg_txt_1 += pair;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(new_mm_cfg_txt_1))
                        {
                            new_mm_cfg_txt_1 = "0";
                        }
                        else
                        {
                            new_mm_cfg_txt_1 = new_mm_cfg_txt_1.Remove(new_mm_cfg_txt_1.Length - 1, 1);
                        }
                    }

                    _db._config.MM_CFG_TXT_1 = new_mm_cfg_txt_1;
                    string cmd = "UPDATE config SET " +
                                 "MM_CFG_TXT_1='" + SqlText(new_mm_cfg_txt_1) + "'";
                    MMDatabaseAccess.WriteToTable(cmd);

                    // we do not share db here ... it seems a bit excessive, user should review
                    // and press sync if they wish to action these changes
                    return true;
                }
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      "Exception AddRemDBCoreServer: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Check whether a remote player may join the local appliance list
        /// </summary>
        /// <param name="ipAddrPortRemote">the remote in format x.x.x.x:port</param>
        /// <param name="mmVersionMMAPI">the remote mmAPI version major.version micro.version</param>
        static bool AllowApplianceIntoLocalList(string ipAddrPortRemote,
                                                string mmVersionMMAPI)
        {
            // Admission rule for a peer. Its API version must share Major.Minor with
            // Program.MMAPI_NUMBER; for example, local 2.3.7 admits 2.3.1 but not 2.4.0. Then
            // either MM_MULTI is off, which admits everyone, or "address:port" must appear exactly
            // in the paired list. An unparsable version throws inside the try and ends in false,
            // like the mismatch.
            try
            {
                System.Version version50011 = System.Version.Parse(Program.MMAPI_NUMBER);
                System.Version versionRemote = System.Version.Parse(mmVersionMMAPI);
                // Major.Minor must match, Build may differ
                if ((null == version50011) ||
                    null == versionRemote ||
                    version50011.Major != (versionRemote.Major) ||
                    version50011.Minor != (versionRemote.Minor))
                {
                    throw new System.ArgumentException("Major.Minor version mismatch");
                }

                if ((_db._config.MM_CFG_STARTUP_FLAG &  // MM_MULTI unset in SqlConfig?
                                             ((int)MMConst.MM_STARTUP_FLAGS.MM_MULTI)) == 0)
                {
                    // Without MM_MULTI the paired list is never consulted, so every
                    // version-compatible peer is admitted.
                    return true; // allow them all in and local will prune them
                }

                // are they in the paired server list
                List<string> applianceList = GetDBCoreServerList();
                foreach (string thisAppliance in applianceList)
                {
                    if (thisAppliance == ipAddrPortRemote)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      "Exception AllowApplianceIntoLocalList: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Counts every entry including the local one, so a lone core reports 1. Returns 0 before
        /// Reset.
        /// </summary>
        public static int ConnectedApplianceCount()
        {
            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return 0;
                }

                if (_privateWorkerApplianceList != null)
                {
                    return _privateWorkerApplianceList.Count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the live _db._users list, not a copy; shareDataInUsers empties and refills that
        /// same list.
        /// </summary>
        public static List<MM_USER> GetUserList()
        {
            lock (Program._mutexLock)
            {   
                if (_bInitialised)
                {
                    return _db._users;
                }
            }

            return new List<MM_USER>();
        }


        /// <summary>
        /// Fire up a websocket from appliance to appliance for update JS awareness
        /// </summary>
        static string scriptInstance(string context)
        {
            // Forwards context to the local core with a blocking send and returns the core's reply
            // text. mmStatus keeps its default value.
            MM_MESSAGE mmMessage = new MM_MESSAGE();
            mmMessage.mmResult = context;
            mmMessage.mmMessage = "MM_SCRIPT_INSTANCE";
            return MMComposer.SendMessage(mmMessage, null);
        }

        /// <summary>
        /// Send our local appliance to a remote core and add the remote appliance returned to our list
        /// </summary>
        /// <param name="remoteApplianceID">remote appliance id or "manual"</param>
        /// <param name="ipAddrPortRemote">the remote in format x.x.x.x:port</param>
        public static string CallToRemote_saveVideowall(string remoteApplianceID, string ipAddrPortRemote)
        {
            // Pairs with a peer. It posts the local appliance, as seen from outside, to the peer's
            // /Json/saveVideoWall in an MM_USER_ADD_VIDEOWALL message; mmvXEvent hands that status
            // to saveVidewall. It expects the peer's appliance back in mmResult. That appliance is
            // added when it has regions and either remoteApplianceID is "manual" or
            // AllowApplianceIntoLocalList accepts it. Every outcome is logged and returned as a
            // JSON response.
            string result;
            string remoteError = LantaTec.Properties.strings.MM_UNKNOWN;
            ConsoleColor color = ConsoleColor.Magenta;
            string localPublicIP = "";

            try
            {
                MM_MESSAGE mmMessage = new MM_MESSAGE();
                mmMessage.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_USER_ADD_VIDEOWALL;
                mmMessage.mmMessage = remoteApplianceID;
                // Null means there is no local entry, no public address, or the peer ID equals our
                // own. Nothing is posted in that case.
                mmMessage.mmResult = GetLocalApplianceForRemoteHost(remoteApplianceID, ref localPublicIP);
                if (mmMessage.mmResult == null)
                {
                    result = LantaTec.Properties.strings.MM_ERROR + ": " +
                             LantaTec.Properties.strings.MM_ADD_APP_CHECKS;
                    MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, color, result);
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR, result);
                }

                string response = ELLEDEX.COMMON.MMWebReq.Post(JsonConvert.SerializeObject(mmMessage),
                                                          "application/json; charset=utf-8",
                                                          Program.HTTP_S + ipAddrPortRemote + "/Json/saveVideoWall", null);
                // No reply at all skips to the final error response with MM_UNKNOWN as the reason.
                if (response != null)
                {
                    MM_MESSAGE mmResponse = JsonConvert.DeserializeObject<MM_MESSAGE>(response);
                    if (mmResponse.mmStatus == (int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS)
                    {
                        if (mmResponse.mmResult != null)
                        {
                            try
                            {
                                NorraVan norraVan = new NorraVan();
                                // mmResult arrives as a parsed JSON value, so ToString() yields
                                // JSON text that is parsed again as APPLIANCE_REAL.
                                norraVan.mmApplianceReal = JsonConvert.DeserializeObject<APPLIANCE_REAL>(mmResponse.mmResult.ToString());
                                // An empty region list or a refusal skips AddAppliance and drops
                                // through to the MM_LOCAL success response below.
                                if (norraVan.mmApplianceReal.mmAppliance.mmRegionList.Count > 0 &&
                                    (remoteApplianceID == "manual" ||
                                     AllowApplianceIntoLocalList(ipAddrPortRemote, norraVan.mmApplianceReal.mmLoadInfo.VersionMMAPI)))
                                {
                                    AddAppliance(norraVan);
                                    result = LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                             string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                                           LantaTec.Properties.strings.MM_REMOTE,
                                                           ipAddrPortRemote, localPublicIP);
                                    MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, color, result);
                                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS, result);
                                }
                            }
                            catch (Exception e)
                            {
                                result = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT,
                                                       string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                                                     LantaTec.Properties.strings.MM_REMOTE,
                                                                     ipAddrPortRemote, localPublicIP) + " : " + e.Message);
                                MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, color, result);
                                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR, result);
                            }
                        }

                        // Reached when the peer accepted us but sent nothing back, or when its
                        // appliance was not added. Either way the result is reported as success
                        // with MM_LOCAL.
                        result = LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                 string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                               LantaTec.Properties.strings.MM_LOCAL,
                                               ipAddrPortRemote, localPublicIP);
                        MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, color, result);
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS, result);
                    }

                    // The peer's own message becomes the reason in the final error response.
                    remoteError = mmResponse.mmMessage;
                }
            }
            catch (Exception e)
            {
                // Any other exception is logged here and then falls through to the final error
                // response.
                result = string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT,
                                       string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                                     LantaTec.Properties.strings.MM_LOCAL,
                                                     localPublicIP, e.Message) ?? "");
                MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, color, result);
            }

            result = LantaTec.Properties.strings.MM_ERROR + ": " + remoteError + " " +
                     string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                   LantaTec.Properties.strings.MM_LOCAL,
                                   localPublicIP, ipAddrPortRemote);
            MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, color, result);
            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR, result);
        }

        /// <summary>
        /// Handles broadcast messages received from other appliances on the LAN
        /// </summary>
        /// <param name="mmMessage"></param>
        public static string BroadcastMessageFromRemoteAppliance(MM_MESSAGE mmMessage)
        {
            // Handles datagrams from the listener started in Reset. Add and remove requests are
            // pushed to pool tasks and answered with null at once, so the listener never waits on
            // HTTP or on the lock. An address request gets the local "publicAddress:RalvaRioPort",
            // or null without a public address. Unknown ids return null.
            switch (mmMessage.mmStatus)
            {
                case MM_BROADCAST_ADD_VIDEOWALL:
                    Task.Run(() =>
                    {
                        // mmMessage is used as the remote ID and the text of mmResult as its
                        // "address:port". Any ID other than "manual" leaves admission to
                        // AllowApplianceIntoLocalList.
                        return CallToRemote_saveVideowall(mmMessage.mmMessage, mmMessage.mmResult.ToString());
                    });
                    return null;
                case MM_BROADCAST_REM_VIDEOWALL:
                    Task.Run(() =>
                    {
                        // Removes only the entry with that ID; all other entries stay.
                        RemAppliance(mmMessage.mmMessage, false);
                    });
                    return null;
                case MM_BROADCAST_GET_ADDRESS:
                    {
                        NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                                 null,
                                                                                 MM_IDENTIFIER.MM_APPLIANCE);
                        if (norraVan != null && !string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddr))
                        {
                            return norraVan.mmApplianceReal.BrabeMexPublicIPAddr + ":" +
                                   norraVan.mmApplianceReal.RalvaRioPort;
                        }
                        return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the region, desktop and display area lists as escaped text for the web UI
        /// </summary>
        /// <param name="norraVan"></param>
        public static string[] GetRegionLists(NorraVan norraVan)
        {
            // Builds four text blocks for the web UI: [0] each virtual region's area, [1] the
            // desktop area from 0,0, [2] each scaled display output, and [3] a copy of [0]. Items
            // are joined with a comma plus the two-character sequence backslash-n, and the last
            // two characters of each joined list are cut. An exception, such as Remove on an empty
            // region list, abandons the rest and leaves those slots "Unknown".
            string[] regionLists = new string[] { "Unknown", "Unknown", "Unknown", "Unknown" };

            try
            {
                string regions = "";
                foreach (MM_REGION region in norraVan.mmApplianceVirtual.mmAppliance.mmRegionList)
                {
                    regions += AreaText(region.mmArea.mmLeft, region.mmArea.mmTop,
                                        region.mmArea.mmWidth, region.mmArea.mmHeight) + ",\\n";
                }
                regions = regions.Remove(regions.Length - 2, 2);
                regionLists[0] = regions;

                regionLists[1] = AreaText(0, 0,
                                          norraVan.mmApplianceReal.mmAppliance.mmArea.mmWidth,
                                          norraVan.mmApplianceReal.mmAppliance.mmArea.mmHeight) + "\\n";

                string displays = "";
                foreach (APPLIANCE_DISPLAY_OUTPUT display in norraVan.mmApplianceReal.mmLoadInfo.DisplayListScaled)
                {
                    displays += AreaText(display.X, display.Y, display.Width, display.Height) + ",\\n";
                }
                displays = displays.Remove(displays.Length - 2, 2);
                regionLists[2] = displays;

                regionLists[3] = regionLists[0];
            }
            catch
            {
            }

            return regionLists;
        }

        /// <summary>
        /// Emits JSON-shaped text using literal backslash-n and backslash-t sequences instead of
        /// real line breaks, for embedding inside a script string. Values pass through ToString(),
        /// so an area at 0,0 of 1920 by 1080 reads mmLeft :0, mmTop :0, mmWidth :1920, mmHeight
        /// :1080.
        /// </summary>
        static private string AreaText(object left, object top, object width, object height)
        {
            return "{\\n" +
                   "\\t\"mmArea\" : {\\n" +
                   "\\t\\t\"mmLeft\" :" + left + ",\\n" +
                   "\\t\\t\"mmTop\" :" + top + ",\\n" +
                   "\\t\\t\"mmWidth\" :" + width + ",\\n" +
                   "\\t\\t\"mmHeight\" :" + height + "\\n" +
                   "\\t}\\n" +
                   "}";
        }

        /// <summary>
        /// Load the layouts from the DB, older layout formats are mapped across
        /// </summary>
        static private List<MM_LAYOUT> LoadMMLayoutsOnDBToList()
        {
            // Reads the layouts table and parses each row's MM_LAY_LAYOUT JSON as the current
            // MM_LAYOUT. If that fails, it falls back to MM_LAYOUT_QUANOMEX mapped through
            // QUANOMEX_MMVB.Map_mmLayout. Rows that fail both are skipped silently. The list is
            // sorted by label; after an outer error the rows read so far are returned unsorted.
            List<MM_LAYOUT> mmLayoutList = new List<MM_LAYOUT>();

            try
            {
                SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = Program.SQL_FILE;
                using (SqliteConnection connection = new SqliteConnection(
                       connectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    SqliteCommand cmd = connection.CreateCommand();
                    cmd.CommandText = "SELECT * FROM layouts;";
                    using (SqliteDataReader index = cmd.ExecuteReader())
                    {
                        while (index.Read())
                        {
                            for (int i = 0; i < index.FieldCount; i++)
                            {
                                if (index.GetName(i) != "MM_LAY_LAYOUT")
                                {
                                    continue;
                                }

                                // A NULL layout value breaks out of the column loop, so the row is
                                // skipped.
                                if (index.IsDBNull(i))
                                {
                                    break;
                                }

                                try
                                {
                                    string result = index.GetString(i);
                                    MM_LAYOUT mmLayout = null;
                                    try
                                    {
                                        mmLayout = JsonConvert.DeserializeObject<MM_LAYOUT>(result,
                                                    new JsonSerializerSettings
                                                    {
                                                        DefaultValueHandling = DefaultValueHandling.Include,
                                                        NullValueHandling = NullValueHandling.Ignore
                                                    });
                                        // A first item with an empty playlist counts as the old
                                        // format. So does a layout with no items, since [0] then
                                        // throws. Such rows load only if the old-format mapping
                                        // accepts them.
                                        if (mmLayout.mmItemList[0].mmPlayList.Count == 0)
                                        {
                                            throw new System.ArgumentException("catch me");
                                        }
                                    }
                                    catch
                                    {
                                        // older layout format
                                        try
                                        {
                                            MM_LAYOUT_QUANOMEX mmLayoutOld = JsonConvert.DeserializeObject<MM_LAYOUT_QUANOMEX>(result,
                                                        new JsonSerializerSettings
                                                        {
                                                            DefaultValueHandling = DefaultValueHandling.Include,
                                                            NullValueHandling = NullValueHandling.Ignore
                                                        });
                                            mmLayout = QUANOMEX_MMVB.Map_mmLayout(mmLayoutOld);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    if (mmLayout != null)
                                    {
                                        mmLayoutList.Add(mmLayout);
                                    }
                                }
                                catch
                                {
                                }
                                // Only the layout column matters; once it is handled the row's
                                // remaining columns are skipped.
                                break;
                            }
                        }
                    }
                }

                if (mmLayoutList.Count > 0)
                {
                    mmLayoutList.Sort(delegate (MM_LAYOUT x, MM_LAYOUT y)
                    {
                        return String.Compare(x.mmLayoutLabel, y.mmLayoutLabel);
                    });
                }
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC,
                                                      ConsoleColor.Black,
                                                      string.Format("Error: Exception LoadMMLayoutsOnDBToList {0}", e.ToString()));
            }

            return mmLayoutList;
        }

        /// <summary>
        /// Open a saved layout into a region
        /// </summary>
        static private string layoutOpen(MM_LABEL mmLayoutOpen)
        {
            // Opens a saved layout into a region. The layout is looked up by mmLayoutLabel, which
            // may also hold an ID because ComposerGetLayout tries IDs first. The region is looked
            // up by mmRegionLabel, as an ID or a label. When mmApplianceLabel is given, the region
            // must belong to that appliance. A new region holding only the region ID and the
            // stored layout then goes through regionUpdate.
            MM_LAYOUT mmLayout = ComposerGetLayout(mmLayoutOpen.mmLayoutLabel);
            if (mmLayout == null)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                                LantaTec.Properties.strings.MM_LAYOUT + " " +
                                                LantaTec.Properties.strings.MM_NOT_FOUND);
            }

            MM_REGION mmRegionReal = (MM_REGION)ComposerWorkerGet(MM_IDENTIFIER.MM_REGION_ID,
                                                                  mmLayoutOpen.mmRegionLabel,
                                                                  MM_IDENTIFIER.MM_REGION);
            if (mmRegionReal == null)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                                LantaTec.Properties.strings.MM_REGION + " " +
                                                LantaTec.Properties.strings.MM_NOT_FOUND);
            }

            if (mmLayoutOpen.mmApplianceLabel != null)
            {
                // the region has to belong to the requested appliance
                string applianceID = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LABEL,
                                                               mmLayoutOpen.mmApplianceLabel,
                                                               MM_IDENTIFIER.MM_APPLIANCE_ID);
                // MM_REGION_ID in with MM_APPLIANCE_ID out returns the ID of whichever appliance
                // owns the region. An unknown appliance label gives null, which never equals a
                // real ID, so the check fails.
                string regionApplianceID = (string)ComposerWorkerGet(MM_IDENTIFIER.MM_REGION_ID,
                                                                     mmRegionReal.mmRegionID,
                                                                     MM_IDENTIFIER.MM_APPLIANCE_ID);
                if (applianceID != regionApplianceID)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                    LantaTec.Properties.strings.MM_NOT_FOUND);
                }
            }

            MM_REGION mmRegion = new MM_REGION();
            mmRegion.mmRegionID = mmRegionReal.mmRegionID;
            // This is the stored layout object itself, so regionUpdate and ExposeCompositionLayout
            // work on the composition's own entry.
            mmRegion.mmLayout = mmLayout;
            return regionUpdate(mmRegion);
        }

        /// <summary>
        /// Add a new or update an existing layout
        /// </summary>
        static private string layoutAdd(MM_LAYOUT mmLayout)
        {
            // Upserts a layout by ID. The in-memory entry is replaced or appended first, and then
            // an UPDATE or INSERT writes the JSON. Success needs at least one affected row, but
            // the memory change stays even when the write fails. A null layout, an empty label or
            // a null item list is refused with the appliance-not-found response. Exceptions become
            // error responses.
            try
            {
                if (mmLayout != null &&
                    !string.IsNullOrEmpty(mmLayout.mmLayoutLabel) &&
                    mmLayout.mmItemList != null)
                {
                    string jsonLayout = JsonConvert.SerializeObject(mmLayout);
                    string table;

                    // Matching is by ID only and case-insensitive, so two layouts with the same
                    // label but different IDs both remain.
                    int foundIndex = _mmComposition.mmLayoutList.FindIndex(
                                                    delegate (MM_LAYOUT x)
                                                        { return MatchID(x.mmLayoutID, mmLayout.mmLayoutID); });

                    if (foundIndex != -1)
                    {
                        table = "UPDATE layouts SET MM_LAY_LAYOUT='" + SqlText(jsonLayout) +
                                      @"' WHERE MM_LAY_GUID='" + SqlText(mmLayout.mmLayoutID) + "';";
                        _mmComposition.mmLayoutList[foundIndex] = mmLayout;
                    }
                    else
                    {
                        _mmComposition.mmLayoutList.Add(mmLayout);
                        string columns = @"MM_LAY_GUID, MM_LAY_LAYOUT, MM_LAY_FLAGS, MM_LAY_RESERVED";
                        // New rows get '0' in the flags and reserved columns.
                        string values = "'" + SqlText(mmLayout.mmLayoutID) + "', '" + SqlText(jsonLayout) + "', '0', '0'";
                        table = "INSERT INTO layouts (" + columns + ") VALUES (" + values + ");";
                    }
                    int result = MMDatabaseAccess.WriteToTable(table);

                    if (result > 0)
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                        LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                        LantaTec.Properties.strings.MM_LAYOUT + " " +
                                                        LantaTec.Properties.strings.MM_CREATED);
                    }
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    string.Format(LantaTec.Properties.strings.MM_ERROR_DB,
                                                    LantaTec.Properties.strings.MM_UPDATE));
                }

                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                                LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                LantaTec.Properties.strings.MM_NOT_FOUND);
            }
            catch (Exception e)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT,
                                                    e.Message));
            }
        }

        /// <summary>
        /// Remove a layout
        /// </summary>
        static private string layoutRemove(string mmLayoutID)
        {
            // Deletes the first layout whose ID matches, from memory and then from the table. If
            // the DELETE affects no row, an error is returned, but the layout is already gone from
            // memory. An unknown ID gives not found.
            for (int i = 0; i < _mmComposition.mmLayoutList.Count; i++)
            {
                if (MatchID(_mmComposition.mmLayoutList[i].mmLayoutID, mmLayoutID))
                {
                    _mmComposition.mmLayoutList.Remove(_mmComposition.mmLayoutList[i]);
                    string table = "DELETE FROM layouts WHERE MM_LAY_GUID='" + SqlText(mmLayoutID) + "';";
                    if (MMDatabaseAccess.WriteToTable(table) == 0)
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            string.Format(LantaTec.Properties.strings.MM_ERROR_DB,
                                                          LantaTec.Properties.strings.MM_DELETE));
                    }

                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                    LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                    LantaTec.Properties.strings.MM_LAYOUT + " " +
                                                    LantaTec.Properties.strings.MM_DELETED);
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_LAYOUT + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Build a new region for an item, an item without a position is placed in the first
        /// grid cell and the existing items of the region follow it cell by cell
        /// </summary>
        public static MM_REGION ItemGridToNewRegion(MM_ITEM mmItem, MM_REGION mmRegionReal)
        {
            // Builds the region to push when an item is opened. It copies the real region's area,
            // ID, label, layout ID, layout label and grid size, then fills missing source group
            // IDs on the item's playlist from the input groups, and then places the items. An item
            // whose position is all zeros is laid out together with the region's existing items;
            // otherwise the new region holds that item alone.
            MM_REGION mmRegionNew = new MM_REGION();
            mmRegionNew.mmArea = mmRegionReal.mmArea;
            mmRegionNew.mmRegionID = mmRegionReal.mmRegionID;
            mmRegionNew.mmRegionLabel = mmRegionReal.mmRegionLabel;
            mmRegionNew.mmLayout.mmLayoutLabel = mmRegionReal.mmLayout.mmLayoutLabel;
            mmRegionNew.mmLayout.mmLayoutID = mmRegionReal.mmLayout.mmLayoutID;
            mmRegionNew.mmLayout.mmMinGridSizeX = mmRegionReal.mmLayout.mmMinGridSizeX;
            mmRegionNew.mmLayout.mmMinGridSizeY = mmRegionReal.mmLayout.mmMinGridSizeY;

            // fill in missing source groups from our inputs
            for (int i = 0; i < mmItem.mmPlayList.Count; i++)
            {
                MM_SOURCE mmPlay = mmItem.mmPlayList[i];
                // Only entries with a source ID but no group ID are resolved. The first input
                // group holding a source with that ID supplies its credential GUID.
                if (!string.IsNullOrEmpty(mmPlay.mmSourceID) && string.IsNullOrEmpty(mmPlay.mmSourceGroupID))
                {
                    bool bFound = false;
                    foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                    {
                        foreach (MM_SOURCE source in input._input.mmSourceList)
                        {
                            if (MatchID(source.mmSourceID, mmPlay.mmSourceID))
                            {
                                mmPlay.mmSourceGroupID = input._cred.MM_CRD_GUID;
                                // An enabled OSD with no label takes the source's label. Every
                                // other case turns the OSD off, including an OSD that already had
                                // a label and a source that has no label.
                                if (mmPlay.mmOSD.mmEnabled &&
                                    string.IsNullOrEmpty(mmPlay.mmOSD.mmLabel) &&
                                    !string.IsNullOrEmpty(source.mmSourceLabel))
                                {
                                    mmPlay.mmOSD.mmLabel = source.mmSourceLabel;
                                }
                                else
                                {
                                    mmPlay.mmOSD.mmEnabled = false;
                                }
                                bFound = true;
                                break;
                            }
                        }
                        if (bFound)
                        {
                            break;
                        }
                    }
                }
            }

            // All four edges at zero mark an unplaced item. The new item goes first, then the
            // region's current items, one per grid cell in row-major order. Example: a 3 x 2 grid
            // with two existing items puts the new one at (0,0)-(1,1) and the others in columns 1
            // and 2 of row 0. A seventh item would get no cell and be left out. Existing items'
            // positions are rewritten in place.
            if (mmItem.mmPosition.mmTop == 0 && mmItem.mmPosition.mmLeft == 0 &&
                mmItem.mmPosition.mmRight == 0 && mmItem.mmPosition.mmBottom == 0)
            {
                List<MM_ITEM> itemList = new List<MM_ITEM>();
                itemList.Add(mmItem);
                foreach (MM_ITEM item in mmRegionReal.mmLayout.mmItemList)
                {
                    itemList.Add(item);
                }

                int next = 0;
                mmRegionNew.mmLayout.mmItemList.Clear();
                for (int row = 0; row < mmRegionNew.mmLayout.mmMinGridSizeY; row++)
                {
                    for (int column = 0; column < mmRegionNew.mmLayout.mmMinGridSizeX; column++)
                    {
                        if (next < itemList.Count)
                        {
                            itemList[next].mmPosition.mmLeft = column;
                            itemList[next].mmPosition.mmTop = row;
                            itemList[next].mmPosition.mmRight = column + 1;
                            itemList[next].mmPosition.mmBottom = row + 1;
                            mmRegionNew.mmLayout.mmItemList.Add(itemList[next]);
                            next++;
                        }
                    }
                }
            }
            else
            {
                // A placed item replaces the region's entire content.
                mmRegionNew.mmLayout.mmItemList.Clear();
                mmRegionNew.mmLayout.mmItemList.Add(mmItem);
            }

            return mmRegionNew;
        }

        /// <summary>
        /// This call is a central dispatchier which handles JSON returned events from bb_appliance's (MM_API) DLL,
        /// the system is event driven by the appliance DLL to the JS here, so to invoke move a webpage you need to
        /// set your regions url to http://IP:8888/?id=CLICKED_REGION_ID, when you publish a region, you can also
        /// call window.close() after the user presses enter on an entry field. 
        /// 
        /// json.mmResults is null for things like registration and some details are inferrred from IP4 source address
        /// to take appliance the remote list to the user. This is a distributed domain and whilst scary and unlikely, 
        /// multiple users may log into an appliance at the same time and control it.
        /// </summary>
        /// <param name="mmMessage"></param>
        /// <returns></returns>
        public static string LayoutModelBridge(HttpContext httpContext, MM_MESSAGE mmMessage)
        {
            // Entry point for API events. A null hive means Reset has not run. An empty mmMessage
            // is filled with the local appliance ID, so events that name no appliance target this
            // core. Events addressed to the hive appliance go to MMHive, and everything else goes
            // to LayoutModelBridgeEx.
            if (_mmHive == null)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                LantaTec.Properties.strings.MM_COMP_UNINIT);
            }

            if (string.IsNullOrEmpty(mmMessage.mmMessage))
            {
                mmMessage.mmMessage =   (string)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                  null,
                                                                  MM_IDENTIFIER.MM_APPLIANCE_ID);
            }

            // deal with invented appliances first
            if (_mmHive._mmApplianceHive != null &&
                        MatchID(_mmHive._mmApplianceHive.mmApplianceHive.mmApplianceID,
                        mmMessage.mmMessage))
            {
                return _mmHive.SeviceRealAppliances(httpContext, mmMessage);
            }

            return LayoutModelBridgeEx(httpContext, mmMessage);
        }


        /// <summary>
        /// These API calls may be redirected to another machine on the `local networK`,
        /// multi-cast networks, or real `remote` addresses (remote is configured as a static IP).
        /// 
        /// Resources are deflated from virtual appliances on the local network and inflated into real space to deal with contention
        /// </summary>
        /// <param name="httpContext"></param>
        /// <param name="mmMessage"></param>
        /// <returns></returns>
        public static string LayoutModelBridgeEx(HttpContext httpContext, MM_MESSAGE mmMessage)
        {
            // Routes by mmStatus. Events aimed at an appliance look it up from mmMessage. The
            // local appliance is handled by mmvXEvent, and after a successful screen-changing
            // event web clients are refreshed and every remote appliance is told. Remote
            // appliances get the event by HTTP at /mmvb/applianceBridge, after an optional login
            // as the caller. Events without a target go straight to mmvXEvent; anything else is an
            // unknown request.
            bool bUpateUI = false;
            string forwardToURL = null;

            if (httpContext != null)
            {
                // The id query value is what MMCallbackWS.UpdateJSModel receives after a screen
                // change.
                forwardToURL = httpContext.Request.Query["id"];
            }

            if (MMDebug._forceDebug >= (int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_EXTRA)
            {
                // Negative statuses are printed as MMConst.MM_EVENT_JSON_ID names and the rest as
                // MM_EVENT_ID names; nothing is printed below MM_DEBUG_EXTRA.
                if (mmMessage.mmStatus < 0)
                {
                    MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_EXTRA,
                                                ConsoleColor.Black,
                                                string.Format("LayoutModelBridgeEx:\n Event: {0}\n AppID: {1}\n Data:\n{2}",
                                                              (MMConst.MM_EVENT_JSON_ID)mmMessage.mmStatus,
                                                              mmMessage.mmMessage,
                                                              mmMessage.mmResult));
                }
                else
                {
                    MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_EXTRA,
                                                ConsoleColor.Black,
                                                string.Format("LayoutModelBridgeEx:\n Event: {0}\n AppID: {1}\n Data:\n{2}",
                                                              (MM_EVENT_ID)mmMessage.mmStatus,
                                                              mmMessage.mmMessage,
                                                              mmMessage.mmResult));
                }
            }

            switch (mmMessage.mmStatus)
            {
                // These statuses change what screens show, so a successful local result leads to
                // the UI refresh and peer broadcast below.
                case (int)MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_CLEAR_REGION:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_ITEM_OPEN:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_OPEN:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_RENAME:
                    bUpateUI = true;
                    break;
                default:
                    break;
            }

            switch (mmMessage.mmStatus)
            {
                case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_LIST:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_RENAME:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_IDENTIFY:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_ADD:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_DELETE:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_OPEN:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_CLEAR_REGION:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SOURCE_MEDIA_ADD:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SOURCE_MEDIA_DELETE:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_ITEM_OPEN:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_LOADINFO:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SERVER_GROUP_ADD:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SERVER_GROUP_DEL:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_VERSION:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SCHEDULED_TASK_ADD:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SCHEDULED_TASK_DEL:
                    {
                        // mmMessage holds the target appliance's ID or label; an unknown one is
                        // answered with not found.
                        NorraVan norraVan = (NorraVan)ComposerWorkerGet(
                                                                            MM_IDENTIFIER.MM_APPLIANCE_ID,
                                                                            mmMessage.mmMessage,
                                                                            MM_IDENTIFIER.MM_APPLIANCE);
                        if (norraVan == null)
                        {
                            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                            LantaTec.Properties.strings.MM_NOT_FOUND);
                        }
                        if (norraVan.mmApplianceReal.bLocalConnection)
                        {
                            string localResponse = mmvXEvent(mmMessage);
                            
                            if (bUpateUI && MMJsonHelper.WebResponseSuccess(localResponse))
                            {
                                // Refreshing the UI first means the web clients update even if the
                                // peer broadcast that follows is cut short.
                                MMCallbackWS.UpdateJSModel(forwardToURL);
                                // do this BEFORE remote appliance updates ... in case of session shutdown!
                                // ensures we still manage broadcast update ...

                                // Note: any remote calls in json api are to be one / the correct recursion level and page refresh
                                // to be ONE only after all private appliance updates are complete
                                mmMessage.mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_UPDATE; // UPDATE web UI and webviews
                                // The same message object becomes MM_APPLIANCE_UPDATE carrying the
                                // local appliance. mmvXEvent handles that status by replacing the
                                // stored copy of the named appliance.
                                mmMessage.mmResult = JsonConvert.SerializeObject(norraVan.mmApplianceReal.mmAppliance);
                                foreach (NorraVan bbRemoteAppliance in _privateWorkerApplianceList)
                                {
                                    if (!bbRemoteAppliance.mmApplianceReal.bLocalConnection)
                                    {
                                        // One task per remote; each sets mmMessage on the shared
                                        // message before serialising it. An empty reply removes
                                        // that remote through RemAppliance, and a failure reply is
                                        // only logged. The local response returns without waiting
                                        // for these tasks.
                                        Task.Run(() =>
                                        {
                                            mmMessage.mmMessage = bbRemoteAppliance.mmApplianceReal.mmAppliance.mmApplianceID;
                                            string response = ELLEDEX.COMMON.MMWebReq.Post(JsonConvert.SerializeObject(mmMessage),
                                                              "application/json; charset=utf-8",
                                                              Program.HTTP_S + bbRemoteAppliance.mmApplianceReal.BrabeMexPublicIPAddr +
                                                              ":" +
                                                              bbRemoteAppliance.mmApplianceReal.RalvaRioPort +
                                                              "/Json/" +
                                                              "applianceUpdate", null);
                                            if (string.IsNullOrEmpty(response))
                                            {
                                                RemAppliance(bbRemoteAppliance.mmApplianceReal.mmAppliance.mmApplianceID, false);
                                            }
                                            else
                                            {
                                                if (!MMJsonHelper.WebResponseSuccess(response))
                                                {
                                                    MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC,
                                                                                ConsoleColor.Black,
                                                                                "Error: failed for private Appliance update " + 
                                                                                bbRemoteAppliance.mmApplianceReal.mmAppliance.mmApplianceID + 
                                                                                " returned " + response);
                                                }
                                            }
                                        });
                                    }
                                }
                            }
                            return localResponse;
                        }

                        string[] headersList = null;

                        // log in to the remote appliance first with the user of this request
                        if (norraVan.mmApplianceReal.bAuthenticated)
                        {   
                            // A login is attempted only when the target entry's bAuthenticated is
                            // set. Each stored user whose name appears as an "mm_user" claim on
                            // the caller is tried, and a successful login supplies a Bearer header
                            // for the forwarded call. If several users match, the last success
                            // wins.
                            try
                            {
                                List<MM_USER> dbUserList = GetUserList();
                                foreach (MM_USER user in dbUserList)
                                {
                                    if (httpContext.User.HasClaim("mm_user", user.MM_USR_USERNAME))
                                    {
                                        // Stored passwords are decrypted with the user name and
                                        // its salt before being sent.
                                        string passTemp = MMCipher.Decrypt(user.MM_USR_PASSWORD,
                                                                           user.MM_USR_USERNAME,
                                                                           MMCipher.GetSalt(user.MM_USR_USERNAME));

                                        // The user name and password are each URI-escaped and
                                        // Base64-encoded on their own and then joined by ":", so
                                        // the receiving end must split on ":" before decoding.
                                        string[] headers = new string[2] { "Authorization",
                                                                             "Basic " +
                                                                           MMIPHelper.EncodeBase64(Uri.EscapeDataString(user.MM_USR_USERNAME)) +
                                                                           ":" +
                                                                           MMIPHelper.EncodeBase64(Uri.EscapeDataString(passTemp))
                                                                         };
                                        string response = MMWebReq.Post_with_header(null,
                                                                                    "text/html; charset=utf-8",
                                                                                    Program.HTTP_S + 
                                                                                    norraVan.mmApplianceReal.BrabeMexPublicIPAddr +
                                                                                    ":" +
                                                                                    norraVan.mmApplianceReal.RalvaRioPort +
                                                                                    "/mmvb/login", "POST",
                                                                                    headers);
                                        // A null reply makes this parse throw, and a null
                                        // httpContext throws earlier at the claim check. Either
                                        // way the catch logs it and the call goes on without an
                                        // Authorization header.
                                        MM_MESSAGE mmMessageOut = JsonConvert.DeserializeObject<MM_MESSAGE>(response);
                                        if (mmMessageOut.mmStatus == (int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS)
                                        {                                      
                                            headersList = new string[2] { "Authorization",
                                                                           string.Format("Bearer {0}", mmMessageOut.mmResult) };
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC,
                                                            ConsoleColor.Black,
                                                            "Error: LayoutModelBridgeEx, bAuthenticated request to " +
                                                            norraVan.mmApplianceReal.BrabeMexPublicIPAddr + ":" + "\n" +
                                                            e.Message);

                            }
                        }
                        // headersList stays null when no login was attempted or none succeeded.
                        string result = MMWebReq.Post_with_header(JsonConvert.SerializeObject(mmMessage),
                                                                  "application/json; charset=utf-8",
                                                                  Program.HTTP_S + 
                                                                  norraVan.mmApplianceReal.BrabeMexPublicIPAddr +
                                                                  ":" +
                                                                  norraVan.mmApplianceReal.RalvaRioPort +
                                                                  "/mmvb/" +
                                                                  "applianceBridge", "POST",
                                                                  headersList);
                        // An empty reply is reported as appliance not found; the entry itself is
                        // not purged here.
                        if (string.IsNullOrEmpty(result))
                        {
                            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                            LantaTec.Properties.strings.MM_NOT_FOUND);
                        }

                        return result;
                    }
                // These statuses concern this core only, so no appliance lookup takes place.
                case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_UPDATE:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_USER_ADD_VIDEOWALL:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_PLAYLIST:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SCRIPT_INSTANCE:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SHARE_DATA_IN:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_SHARE_DATA_OUT:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_LOGIN:
                case (int)MMConst.MM_EVENT_JSON_ID.MM_LOGOUT:
                    return mmvXEvent(mmMessage);
                default:
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_REQUEST + " " +
                                                    LantaTec.Properties.strings.MM_NOT_FOUND);                  
            }
        }

        /// <summary>
        /// Handles a JSON API event on this core
        /// </summary>
        /// <param name="mmMessage"></param>
        private static string mmvXEvent(MM_MESSAGE mmMessage)
        {
            // Executes one event on this core under Program._mutexLock. mmResult is turned into
            // text once and parsed into the type each status expects, and the handler's JSON
            // response is returned. Handlers run while the lock is held, so any Task.Run work they
            // start that needs the lock waits until this method returns.
            lock (Program._mutexLock)
            {
                if (!_bInitialised)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_COMP_UNINIT);
                }

                // mmResult may be a parsed JSON value or a string, and ToString gives JSON text in
                // both cases. MM_LOGIN and MM_LOGOUT are the exceptions: they read mmResult
                // directly.
                string jsonResult = mmMessage.mmResult != null ? mmMessage.mmResult.ToString() : null;

                switch (mmMessage.mmStatus)
                {
                    // Post event to *inbound* appliance.XX, which has installed a real or virtual
                    // outbound appliance in this request cycle.       
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_USER_ADD_VIDEOWALL:
                        return saveVidewall(jsonResult);
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_PLAYLIST:
                        return playlistUpdate();
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_UPDATE:
                        {
                            // The whole appliance received from a peer replaces the stored one of
                            // the entry with the same ID or label, including its regions and
                            // layouts.
                            MM_APPLIANCE mmAppliance = JsonConvert.DeserializeObject<MM_APPLIANCE>(jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         });
                            NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_ID,
                                                                                     mmAppliance.mmApplianceID,
                                                                                     MM_IDENTIFIER.MM_APPLIANCE);
                            if (norraVan != null)
                            {
                                norraVan.mmApplianceReal.mmAppliance = mmAppliance;
                                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                                LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                                LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                                LantaTec.Properties.strings.MM_UPDATED);
                            }
                            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                            LantaTec.Properties.strings.MM_NOT_FOUND);
                        }
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SCRIPT_INSTANCE:
                        return scriptInstance(jsonResult);
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SHARE_DATA_IN:
                        return shareDataIn(JsonConvert.DeserializeObject<APPLIANCE_SHARE_DATA>(jsonResult));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SHARE_DATA_OUT:
                        return shareDataOut(JsonConvert.DeserializeObject<string[]>(jsonResult));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_LOGIN:
                        // Here mmResult must be the HttpContext object itself rather than JSON;
                        // otherwise the cast throws.
                        return MMLogin.Login_APIToken(((HttpContext)mmMessage.mmResult));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_LOGOUT:
                        return MMLogin.Logout(((HttpContext)mmMessage.mmResult));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_LIST:
                        return compositionList();
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_RENAME:
                        return applianceRename(JsonConvert.DeserializeObject<MM_APPLIANCE>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_IDENTIFY:
                        return applianceIdentify(JsonConvert.DeserializeObject<MM_LABEL>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_ADD:
                        return layoutAdd(JsonConvert.DeserializeObject<MM_LAYOUT>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_DELETE:
                        {
                            // Delete events accept a JSON object, whose ID is then used, or a bare
                            // ID. A bare ID fails to parse and is passed on unchanged.
                            // MM_SOURCE_MEDIA_DELETE, MM_SERVER_GROUP_DEL and
                            // MM_SCHEDULED_TASK_DEL follow the same pattern.
                            try
                            {
                                MM_LAYOUT mmLayout = JsonConvert.DeserializeObject<MM_LAYOUT>(jsonResult);
                                jsonResult = mmLayout.mmLayoutID;
                            }
                            catch
                            {

                            }
                            return layoutRemove(jsonResult);
                        }
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_OPEN:
                        return layoutOpen(JsonConvert.DeserializeObject<MM_LABEL>(
                                            mmMessage.mmResult.ToString(),
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_REGION_UPDATE:
                        return regionUpdate(JsonConvert.DeserializeObject<MM_REGION>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    // Clear accepts a full region, whose items are emptied, or a bare region ID,
                    // from which an empty region is built.
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_CLEAR_REGION: // id or full record 
                        MM_REGION mmRegion;
                        try
                        {                                     
                            mmRegion = JsonConvert.DeserializeObject<MM_REGION>(jsonResult);
                            mmRegion.mmLayout.mmItemList.Clear();
                        }
                        catch
                        {
                            // belt
                            mmRegion = new MM_REGION();
                            mmRegion.mmRegionID = jsonResult;
                        }                   
                        // Parsing the JSON literal null yields a null region, which is answered
                        // with not found.
                        if (mmRegion == null)
                        {
                            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                                            LantaTec.Properties.strings.MM_REGION + " " +
                                                            LantaTec.Properties.strings.MM_NOT_FOUND);
                        }
                        // braces
                        mmRegion.mmLayout.mmLayoutLabel = LantaTec.Properties.strings.MM_UNTITLED;                   
                        // Labelling the layout untitled stops regionUpdate from saving the cleared
                        // region, so the stored content survives a clear. Closing relies on this.
                        return regionUpdate(mmRegion);
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SOURCE_MEDIA_ADD:
                        return sourceMediaAdd(JsonConvert.DeserializeObject<MM_SOURCE>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SOURCE_MEDIA_DELETE:
                        {
                            try
                            {
                                MM_SOURCE mmSource = JsonConvert.DeserializeObject<MM_SOURCE>(jsonResult);
                                jsonResult = mmSource.mmSourceID;
                            }
                            catch
                            { 

                            }
                            return sourceMediaRem(jsonResult);
                        }
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_ITEM_OPEN:
                        return itemOpen(JsonConvert.DeserializeObject<MM_ITEM>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_APPLIANCE_LOADINFO:
                        return applianceLoadInfo(jsonResult);
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SERVER_GROUP_ADD:
                        return inputServerGroupAdd(JsonConvert.DeserializeObject<MM_SERVER_GROUP>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SERVER_GROUP_DEL:
                        {
                            try
                            {
                                MM_SERVER_GROUP altaTec = JsonConvert.DeserializeObject<MM_SERVER_GROUP>(jsonResult);
                                jsonResult = altaTec.mmServerGroupID;
                            }
                            catch
                            {

                            }
                            return inputServerGroupRem(jsonResult);
                        }
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SCHEDULED_TASK_ADD:
                        return scheduleAdd(JsonConvert.DeserializeObject<MM_SCHEDULE>(
                                            jsonResult,
                                         new JsonSerializerSettings
                                         {
                                             DefaultValueHandling = DefaultValueHandling.Include,
                                             NullValueHandling = NullValueHandling.Ignore
                                         }));
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_SCHEDULED_TASK_DEL:
                        {
                            try
                            {
                                MM_SCHEDULE mmSchedule = JsonConvert.DeserializeObject<MM_SCHEDULE>(jsonResult);
                                jsonResult = mmSchedule.mmScheduleID;
                            }
                            catch
                            {

                            }
                            return scheduleRemove(jsonResult);
                        }
                    case (int)MMConst.MM_EVENT_JSON_ID.MM_VERSION:
                        return getVersion();
                    default:
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                                        LantaTec.Properties.strings.MM_REQUEST + " " +
                                                        LantaTec.Properties.strings.MM_NOT_FOUND);
                }
            }
        }

        /// <summary>
        /// Reports "VersionMMAPI.VersionCORE" of the local appliance; for example, API 2.3 and core
        /// 41 give "2.3.41". Without a local entry it returns an MM_UNKNOWN error.
        /// </summary>
        static string getVersion()
        {
            NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                     null,
                                                                     MM_IDENTIFIER.MM_APPLIANCE);
            if (norraVan != null)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                LantaTec.Properties.strings.MM_SUCCESS,
                                                norraVan.mmApplianceReal.mmLoadInfo.VersionMMAPI + "." +
                                                norraVan.mmApplianceReal.mmLoadInfo.VersionCORE);
            }
            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_UNKNOWN);
        }

        /// <summary>
        /// Set an external core appliance as part of our core's multi screen control and ongoing quorum
        /// but only if it meets the criteria of AllowApplianceIntoLocalList
        /// </summary>
        /// <returns></returns>
        static string saveVidewall(string postData)
        {
            // Accepts an appliance posted by the local core or by a peer. The local core becomes
            // the local entry, with its TCP client, client settings, local inputs and plugins, and
            // a background task announces it, restores regions or shows help, and sets the
            // evaluation schedule. A peer is added only if AllowApplianceIntoLocalList agrees, and
            // in either case it is answered with our own appliance as seen from outside. Invalid
            // input and exceptions become error responses.
            string result;

            // client to server cores here
            try
            {
                // local core type is injected on client and is NOT UID is the case of a refresh/rehash on a core essentially remote to us (local=true)
                APPLIANCE_REAL tempApp = JsonConvert.DeserializeObject<APPLIANCE_REAL>(postData,
                                                   new JsonSerializerSettings
                                                   {
                                                       DefaultValueHandling = DefaultValueHandling.Include
                                                   });

                NorraVan norraVan = new NorraVan
                {
                    mmApplianceReal = tempApp
                };

                // The appliance must be present, with a local address and a non-zero BrabeMexPort.
                // A non-local sender whose public address passes MMIPHelper.IsLocalIpAddress is
                // refused.
                if (norraVan.mmApplianceReal == null ||
                    norraVan.mmApplianceReal.mmAppliance == null)
                {
                    throw new System.ArgumentException(LantaTec.Properties.strings.MM_INVALID + " " +
                                                       LantaTec.Properties.strings.MM_APPLIANCE);
                }

                // bogus out if local remote is invalid
                if (string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexLocalIPAddr) ||
                    norraVan.mmApplianceReal.BrabeMexPort == 0 ||
                    (!norraVan.mmApplianceReal.bLocalConnection &&
                      MMIPHelper.IsLocalIpAddress(norraVan.mmApplianceReal.BrabeMexPublicIPAddr)))
                {
   
                    throw new System.ArgumentException(LantaTec.Properties.strings.MM_INVALID + " " +
                                                       LantaTec.Properties.strings.MM_LOCAL + " " +
                                                       LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                       LantaTec.Properties.strings.MM_ADDRESS);
                }

                if (norraVan.mmApplianceReal.bLocalConnection)
                {
                    /////////////
                    // IGNTION //
                    /////////////

                    // local structures rehydrate
                    Program.MMAPI_NUMBER = norraVan.mmApplianceReal.mmLoadInfo.VersionMMAPI;
                    // The core's reported API version becomes Program.MMAPI_NUMBER, which
                    // AllowApplianceIntoLocalList and shareDataIn compare peers against. The
                    // entry's core version becomes this build's number, which getVersion reports.
                    norraVan.mmApplianceReal.mmLoadInfo.VersionCORE = Program.BUILD_NUMBER;
                    // Added before tcpClient and the virtual copy are set. This runs inside
                    // mmvXEvent's lock, so other lock holders only ever see the finished entry.
                    AddAppliance(norraVan);

                    // machinery
                    norraVan.tcpClient = new MMTCPClient(norraVan.mmApplianceReal.BrabeMexLocalIPAddr,
                                                            norraVan.mmApplianceReal.BrabeMexPort);
                    // Equivalent to MM_CFG_ENABLE_LOGIN != 0. The flag travels with the appliance
                    // sent to peers, where LayoutModelBridgeEx reads it to decide whether to log
                    // in before forwarding.
                    norraVan.mmApplianceReal.bAuthenticated = ( _db._config.MM_CFG_ENABLE_LOGIN == 0 ? 0 : 1)
                                                                      != 0;
                   
                    // fake it, to proxy this up to the api (mmVersion Comp and remote v local logic may need to change)
                    norraVan.mmApplianceVirtual = new APPLIANCE_VIRTUAL();
                    // The virtual copy shares the same MM_APPLIANCE object, so region and label
                    // changes show in both.
                    norraVan.mmApplianceVirtual.mmAppliance = norraVan.mmApplianceReal.mmAppliance;
                    norraVan.mmApplianceVirtual.MM_CFG_RGB_THEME = _db._config.MM_CFG_RGB_THEME;
                    norraVan.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF = _db._config.MM_CFG_AR_ENFORCE_OFF;
                    norraVan.mmApplianceVirtual.MM_CFG_TIMEOUT_MS = _db._config.MM_CFG_TIMEOUT_MS;
                    norraVan.mmApplianceVirtual.MM_CFG_DEBUG = _db._config.MM_CFG_DEBUG;
                    norraVan.mmApplianceVirtual.MM_CFG_LOG_TO_DIR = _db._config.MM_CFG_LOG_TO_DIR;
                    norraVan.mmApplianceVirtual.MM_CFG_SINGLE_PROCESS = _db._config.MM_CFG_SINGLE_PROCESS;
                    norraVan.mmApplianceVirtual.MM_CFG_ENABLE_OLED = _db._config.MM_CFG_ENABLE_OLED;



                    // credentials are a twobie
                    AltaTec.AltaTecHelper.ApplianceAddLocalInputs(AltaTec.MMLocalFiles._credStatic,
                                                                  norraVan.mmApplianceReal.mmSourceListLocal);
                    AltaTec.AltaTecHelper.ApplianceAddLocalInputs(AltaTec.MMLocalCapture._credStatic,
                                                                  norraVan.mmApplianceReal.mmSourceListDShow);
                   
                    // restart any persistent plugins, for removed media and clear out these connections in composer
                    // this tees us up with Web managers and NetContext if we later read from what is in these caches
                    // but they are not running at the present time ... i.e. lazily
                    ReConnectPlugins(norraVan.mmApplianceReal.mmAppliance.mmApplianceID);

                    // update the network
                    Task.Run(async () =>
                    {
                        try
                        {
                            // shout out loud to DB host and others
                            if (!string.IsNullOrEmpty(norraVan.mmApplianceReal.BrabeMexPublicIPAddr))
                            {
                                // Broadcast only with a public address, which is parsed to form
                                // the source endpoint. The payload is "address:_awpPort" plus the
                                // appliance ID.
                                MMBroadcast.SvrBroadcast(
                                    new IPEndPoint(IPAddress.Parse(norraVan.mmApplianceReal.BrabeMexPublicIPAddr), 0),
                                    new IPEndPoint(Program._broadcastAddr, Program._broadcastPort),
                                    MMBroadcast.MM_BROADCAST_ID.MM_ADD_VIDEOWALL,
                                    norraVan.mmApplianceReal.BrabeMexPublicIPAddr + ":" + Program._awpPort.ToString(),
                                    norraVan.mmApplianceReal.mmAppliance.mmApplianceID);
                            }

                            // restart webview first
                            await Task.Delay(5000);

                            // help file new appliance, restore prior layouts, everything else the same
                            if (norraVan.mmApplianceReal.bFirstRun)
                            {
                                // bFirstRun chooses between the help page and restoring saved
                                // regions; both paths send region updates through
                                // LayoutModelBridge.
                                ShowHelp(norraVan.mmApplianceReal.mmAppliance);
                            }
                            else
                            {
                                OpenRegionFromDB(norraVan.mmApplianceReal.mmAppliance);
                            }

                            // task scheduler for licensce and active counts
                            ScheduledTaskListEvaluation(norraVan.mmApplianceReal.mmLoadInfo.DisplayFHDCount >
                                                        norraVan.mmApplianceReal.mmLoadInfo.ActivationCount);
                        }
                        catch
                        {
                        }
                    });


                    // last call
                    Program._localServerReconnected = (int)MMConst.MM_RECONNECT_TYPE.MM_ERROR_RECON;

                    // The reply to the core carries the virtual appliance with the client settings
                    // copied above.
                    result = MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                      LantaTec.Properties.strings.MM_SUCCESS + ": " + 
                                                      string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD, 
                                                                       LantaTec.Properties.strings.MM_LOCAL,
                                                                      "127.0.0.1", LantaTec.Properties.strings.MM_LOCAL),
                                                      norraVan.mmApplianceVirtual);
                }
                else
                {
                    string ret;
                    // if this was invented from the JS API type 28 on another perr then we do not kick off any infra

                    if (AllowApplianceIntoLocalList(string.Format("{0}:{1}",
                                                                  norraVan.mmApplianceReal.BrabeMexPublicIPAddr,
                                                                  norraVan.mmApplianceReal.RalvaRioPort),
                                                    norraVan.mmApplianceReal.mmLoadInfo.VersionMMAPI))
                    {
                        // Admission is checked with "publicAddress:RalvaRioPort" and the peer's
                        // API version. A refused peer still gets a success code, with the MM_ERROR
                        // word appended to the text.
                        AddAppliance(norraVan);
                        ret = LantaTec.Properties.strings.MM_SUCCESS + ": " +
                              string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                            LantaTec.Properties.strings.MM_REMOTE,
                                            norraVan.mmApplianceReal.BrabeMexPublicIPAddr,
                                            LantaTec.Properties.strings.MM_LOCAL);
                    }
                    else
                    {
                        ret = LantaTec.Properties.strings.MM_SUCCESS + ": " +
                              string.Format(LantaTec.Properties.strings.MM_APPLIANCE_ADD,
                                            LantaTec.Properties.strings.MM_REMOTE,
                                            norraVan.mmApplianceReal.BrabeMexPublicIPAddr,
                                            LantaTec.Properties.strings.MM_LOCAL) + " " +
                              LantaTec.Properties.strings.MM_ERROR;
                    }

                    /////////////
                    // CORRECT //
                    /////////////

                    // refresh local structures rehydrate
                    string localIPAddrPort = ""; // considered thread safe local ip4 address to brabeMex
                    // Passing the peer's ID makes GetLocalApplianceForRemoteHost return null when
                    // an appliance posts itself, which gives the "no appliance returned" reply.
                    postData = GetLocalApplianceForRemoteHost(norraVan.mmApplianceReal.mmAppliance.mmApplianceID,
                                                              ref localIPAddrPort);
                    // if (local becomes bad / invalid) then postData returned is empty, record already deleted in broadcast
                    
                    if (string.IsNullOrEmpty(postData))
                    {
                        result = MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                          ret + ", " +
                                                          LantaTec.Properties.strings.MM_NO + " " +
                                                          LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                          LantaTec.Properties.strings.MM_RETURNED);
                    }
                    else
                    {
                        // The serialised text is parsed back so the response embeds an object
                        // rather than a quoted string.
                        result = MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                          ret + " " + 
                                                          LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                          LantaTec.Properties.strings.MM_RETURNED,
                                                          JsonConvert.DeserializeObject<APPLIANCE_REAL>(postData));
                    }
                }
            }
            catch (Exception e)
            {
                result = MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                  string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, 
                                                      e.Message));
            }

            return result;
        }

        /// <summary>
        /// Opens one item in the region named by mmItem.mmRegionID, given as an ID or a label. It
        /// builds a grid region with ItemGridToNewRegion and pushes that through regionUpdate.
        /// </summary>
        static string itemOpen(MM_ITEM mmItem)
        {
            string regionid = mmItem.mmRegionID;
            MM_REGION mmRegionReal = (MM_REGION)ComposerWorkerGet(MM_IDENTIFIER.MM_REGION_ID, 
                                                                  regionid,
                                                                  MM_IDENTIFIER.MM_REGION);
            if (mmRegionReal != null)
            {
                return regionUpdate(ItemGridToNewRegion(mmItem, mmRegionReal));
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_REGION + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Fills credentials into playlist entries before they go to the core. Entries that already
        /// have both a user name and a password are passed on unchanged. Stream, web page and VNC
        /// entries read theirs from the media table, by resource when there is no source ID and by
        /// GUID otherwise. Other types take their group's credential, and local files get the core
        /// directory prefix. A non-empty password is decrypted, and both values are Base64-encoded
        /// for transport.
        /// </summary>
        static private void AddPassword(List<MM_SOURCE> mmPlayList)
        {
            foreach (MM_SOURCE source in mmPlayList)
            {
                if (!(string.IsNullOrEmpty(source.mmUsername)) &&
                    !(string.IsNullOrEmpty(source.mmPassword)))
                {
                    continue; // leave off local scrape if passed in
                }

                if (source.mmType == MM_INPUT_TYPE.MM_STREAM || source.mmType == MM_INPUT_TYPE.MM_WEBPAGE
                    || source.mmType == MM_INPUT_TYPE.MM_VNCCLIENT)
                {
                    if (string.IsNullOrEmpty(source.mmSourceID))
                    {
                        source.mmPassword = MMDatabaseAccess.ReadStringFromTable("SELECT MM_MDA_PASSWORD " +
                                            "FROM media WHERE MM_MDA_SOURCE='" + SqlText(source.mmResource) + "';");
                        source.mmUsername = MMDatabaseAccess.ReadStringFromTable("SELECT MM_MDA_USERNAME " +
                                            "FROM media WHERE MM_MDA_SOURCE='" + SqlText(source.mmResource) + "';");
                    }
                    else
                    {
                        source.mmPassword = MMDatabaseAccess.ReadStringFromTable("SELECT MM_MDA_PASSWORD " +
                                            "FROM media WHERE MM_MDA_GUID='" + SqlText(source.mmSourceID) + "';");
                        source.mmUsername = MMDatabaseAccess.ReadStringFromTable("SELECT MM_MDA_USERNAME " +
                                            "FROM media WHERE MM_MDA_GUID='" + SqlText(source.mmSourceID) + "';");
                    }
                }
                else
                {
                    if (source.mmType == MM_INPUT_TYPE.MM_LOCAL)
                    {
                        // The prefix is added every time this runs on an entry, so a resource must
                        // hold a bare file name when it arrives here.
                        source.mmResource = Program.DIR_CORE + "/local/" + source.mmResource;
                    }

                    foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                    {
                        if (MatchID(source.mmSourceGroupID, input._cred.MM_CRD_GUID))
                        {
                            source.mmUsername = input._cred.MM_CRD_USER_NAME;
                            source.mmPassword = input._cred.MM_CRD_PASSWORD;                                                           
                            break;
                        }
                    }
                }

                // passwords are stored encrypted in the DB
                if (!(string.IsNullOrEmpty(source.mmPassword)))
                {
                    // Decryption takes the user name and its salt, matching how sourceMediaAdd and
                    // inputServerGroupAdd encrypt.
                    source.mmPassword = MMCipher.Decrypt(source.mmPassword, source.mmUsername,
                        MMCipher.GetSalt(source.mmUsername));
                    source.mmUsername = MMIPHelper.EncodeBase64(source.mmUsername);
                    source.mmPassword = MMIPHelper.EncodeBase64(source.mmPassword);
                }
            }
        }

        /// <summary>
        /// Used for independent renderer canvassing to crash up renders where there are
        /// non-contiguous overlaps showing through (i.e. box inside box inside box, so you
        /// don't usually have to clear the "stack top box" you do it programatically by sending
        /// a resent of the outer boxs, there is lots of room for improvement here).
        /// </summary>
        /// <param name="mmLayout"></param>
        /// <param name="mmRegionArea"></param>
        /// <param name="mmDesktopArea"></param>
        /// <param name="bDoRaisedItemsOnly"></param>
        public static void TranslateGridToPixelCoordinates(MM_LAYOUT mmLayout, MM_AREA mmRegionArea,
            MM_AREA mmDesktopArea, bool bDoRaisedItemsOnly)
        {
            // over and over ... until healthy.
            foreach (MM_ITEM mmItem in mmLayout.mmItemList)
            {
                // Converts item positions in place, with mmFlags marking items already converted.
                // The false pass turns grid cells into pixels within the region for items whose
                // bit 1 is clear. The true pass snaps region-raised items to the whole region
                // (flag 2) and desktop-raised items to the whole desktop (flag 4). mmFlags is
                // assigned outright each time, so setting 2 or 4 clears bit 1.
                if (bDoRaisedItemsOnly && mmItem.mmRaised == MM_RAISE_ITEM.MM_REGION)
                {
                    if ((mmItem.mmFlags & 2) != 2) // region content ready
                    {
                        mmItem.mmFlags = 2; // bit flag
                        mmItem.mmPosition.mmLeft = mmRegionArea.mmLeft;
                        mmItem.mmPosition.mmTop = mmRegionArea.mmTop;
                        // Region-raised items use absolute pixels: right is left plus width, and
                        // bottom is top plus height.
                        mmItem.mmPosition.mmRight = mmItem.mmPosition.mmLeft + mmRegionArea.mmWidth;
                        mmItem.mmPosition.mmBottom = mmItem.mmPosition.mmTop + mmRegionArea.mmHeight;
                    }
                }
                else if (bDoRaisedItemsOnly && mmItem.mmRaised == MM_RAISE_ITEM.MM_DESKTOP)
                {
                    if ((mmItem.mmFlags & 4) != 4) // desktop content ready
                    {
                        mmItem.mmFlags = 4; // bit flag
                        // Desktop-raised items cover the whole desktop from 0,0.
                        mmItem.mmPosition.mmBottom = mmDesktopArea.mmHeight;
                        mmItem.mmPosition.mmRight = mmDesktopArea.mmWidth;
                        mmItem.mmPosition.mmTop = 0;
                        mmItem.mmPosition.mmLeft = 0;
                    }
                }
                else if (!bDoRaisedItemsOnly)
                {
                    if ((mmItem.mmFlags & 1) != 1) // healthy
                    {
                        mmItem.mmFlags = 1;
                        // Cell size is region size divided by grid size. Example: a region at left
                        // 100, top 0, 1920 x 1080 with a 12 x 9 grid has 160 x 120 cells. An item
                        // at left 1, top 1, right 11, bottom 8 becomes left 260, top 120, right
                        // 1860, bottom 960. Results are truncated to int.
                        float mmRegionGridWidth = (float)(mmRegionArea.mmWidth) / (float)(mmLayout.mmMinGridSizeX);
                        float mmRegionGridHeight = (float)(mmRegionArea.mmHeight) / (float)(mmLayout.mmMinGridSizeY);
                        // The original top and left are saved because right and bottom are
                        // computed as spans from them after the new top and left have been
                        // written.
                        int top = mmItem.mmPosition.mmTop;
                        int left = mmItem.mmPosition.mmLeft;
                        mmItem.mmPosition.mmTop = (int)(mmRegionArea.mmTop + (top * mmRegionGridHeight));
                        mmItem.mmPosition.mmLeft = (int)(mmRegionArea.mmLeft + (left * mmRegionGridWidth));
                        mmItem.mmPosition.mmRight = (int)(mmItem.mmPosition.mmLeft +
                                    ((mmItem.mmPosition.mmRight - left) * mmRegionGridWidth));
                        mmItem.mmPosition.mmBottom = (int)(mmItem.mmPosition.mmTop +
                                    ((mmItem.mmPosition.mmBottom - top) * mmRegionGridHeight));
                    }
                }
            }
        }

        /// <summary>
        /// update local regions for remote publish increasing layout size and using empty slots by replacing 
        /// region wise so that there is consistent state on each appliance
        /// </summary>
        /// <param name="mmRegionVirtualNew"></param>
        /// <returns></returns>
        private static string regionUpdateLocal(MM_REGION mmRegionVirtualNew, MM_AREA mmRegionArea, MM_AREA mmDesktopArea)
        {
            // Sends a region to the local core in pixel form. Each item is copied and given
            // credentials, the copies replace the item list, positions are converted, and the
            // region is posted as "MM_REGION_UPDATE". The original list is then put back, so the
            // caller's region object holds its own items again.
            List<MM_ITEM> relMM_ITEMs = new List<MM_ITEM>(mmRegionVirtualNew.mmLayout.mmItemList.Count);

            List<MM_ITEM> mmvbList = mmRegionVirtualNew.mmLayout.mmItemList;
            foreach (MM_ITEM mmItem in mmvbList) // rel = relative so this is US App relative regions to the Content Area ...
            {
                // get locals to copy constr
                MM_ITEM mmItemCopyJsonAllocedReal = mmItem.Copy();
                AddPassword(mmItemCopyJsonAllocedReal.mmPlayList);
                relMM_ITEMs.Add(mmItemCopyJsonAllocedReal); // no async callback
                                                            // until all playlists are merged
            }
            mmRegionVirtualNew.mmLayout.mmItemList = relMM_ITEMs;
            // The grid pass runs first. The raised pass then overwrites raised items with the
            // region or desktop rectangle, regardless of the conversion just done.
            TranslateGridToPixelCoordinates(mmRegionVirtualNew.mmLayout, mmRegionArea, mmDesktopArea, false);
            TranslateGridToPixelCoordinates(mmRegionVirtualNew.mmLayout, mmRegionArea, mmDesktopArea, true);
            MM_MESSAGE mmMessage = new MM_MESSAGE();
            mmMessage.mmResult = (int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS;
            mmMessage.mmMessage = "MM_REGION_UPDATE";
            mmMessage.mmResult = mmRegionVirtualNew;
            // PostMessage reports success unless a remote entry was purged or no local entry
            // exists, so this result mostly shows whether the local core is present.
            string result = PostMessage(mmMessage, null);
            mmRegionVirtualNew.mmLayout.mmItemList = mmvbList;
            return result;
        }

        /// <summary>
        /// Update local regions for remote memes, used by VideoWall pairings 
        /// </summary>
        /// <param name="mmRegion"></param>
        /// <returns></returns>
        static string regionUpdate(MM_REGION mmRegion)
        {
            // Applies a region change. It needs the local appliance and a region found by ID or
            // label across all appliances. It sends the region to the core through
            // regionUpdateLocal, saves it in the background unless the layout label is empty or
            // contains the untitled text, and updates memory through ExposeCompositionLayout.
            // Region size comes from the real region and desktop size from the local appliance.
            if (mmRegion != null)
            {
                NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                         null,
                                                                         MM_IDENTIFIER.MM_APPLIANCE);
                if (norraVan != null)
                {
                    MM_REGION mmRegionReal = (MM_REGION)ComposerWorkerGet(MM_IDENTIFIER.MM_REGION_ID,
                                                                               mmRegion.mmRegionID,
                                                                               MM_IDENTIFIER.MM_REGION);

                    if (mmRegionReal != null)
                    {                             
                        string result = regionUpdateLocal(mmRegion,
                                                          mmRegionReal.mmArea,
                                                          norraVan.mmApplianceReal.mmAppliance.mmArea);
                        if (!(MMJsonHelper.WebResponseSuccess(result)))
                        {
                            return result;
                        }

                        // do save before updating the account of other core appliances and after updating local
                        // don't save untitled layouts
                        if (!string.IsNullOrEmpty(mmRegion.mmLayout.mmLayoutLabel) &&
                            !(mmRegion.mmLayout.mmLayoutLabel.Contains(LantaTec.Properties.strings.MM_UNTITLED,
                                                                       StringComparison.OrdinalIgnoreCase)))
                        {
                            // The untitled test is a case-insensitive "contains", so any label
                            // with that text anywhere is not saved. The pool task takes
                            // Program._mutexLock once the current holder releases it.
                            Task.Run(() =>
                            {
                                SaveRegionToDB(mmRegion);
                            });
                        }

                        ExposeCompositionLayout(mmRegion, mmRegionReal);

                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                        LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                        LantaTec.Properties.strings.MM_REGION + " " +
                                                        LantaTec.Properties.strings.MM_UPDATED);
                    }
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_REGION + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// compact sort of layout of units in the region 
        /// </summary>
        /// <param name="mmRegion"></param>
        static private void ExposeCompositionLayout(MM_REGION mmRegion, MM_REGION mmRegionReal)
        {
            // Records the new layout in memory after a region update. With a hive, mmRegionLabel
            // is tried as JSON for a region. If its ID matches a hive region, that region takes
            // its layout; otherwise mmRegion's layout is reset to the real region's. When no hive
            // region took it, the real region takes mmRegion's layout. Alarm timers in the chosen
            // layout are then zeroed.
            MM_LAYOUT foundLayoutVb = null;
            // grab and expose out unexposed out regions when a merge takes place that is a remote one nothing on this core, 
            // need to find a way to get some coordinates here to expose as an itemmap array so that the 
            // UI can track in inner layout editor mmApplianceHive.mmRegionList[n].mmLayout
            if (_mmHive._mmApplianceHive != null)
            {
                try
                {
                    MM_REGION mmRegionInnerLayoutContent = JsonConvert.DeserializeObject<MM_REGION>(mmRegion.mmRegionLabel);
                    if (mmRegionInnerLayoutContent != null)
                    {
                        foreach (MM_REGION hiveRegion in _mmHive._mmApplianceHive.mmApplianceHive.mmRegionList)
                        {
                            if (MatchID(hiveRegion.mmRegionID, mmRegionInnerLayoutContent.mmRegionID))
                            {
                                foundLayoutVb = hiveRegion.mmLayout = mmRegionInnerLayoutContent.mmLayout;
                                break;
                            }
                        }
                    }
                }
                catch
                {

                }

                // no hmmm set the container to an empty layout
                if (foundLayoutVb == null)
                {
                    // After this fallback, the assignment below writes the real region's own
                    // layout back to it, so the real region keeps what it had.
                    mmRegion.mmLayout = mmRegionReal.mmLayout;
                }
            }

            if (foundLayoutVb == null)
            {
                foundLayoutVb = mmRegionReal.mmLayout = mmRegion.mmLayout;
            }

            for (int i = 0; i < foundLayoutVb.mmItemList.Count; i++)
            {
                // Every item of the chosen layout gets its alarm timer reset to 0.
                foundLayoutVb.mmItemList[i].mmAlarm.mmTimer = 0; // remote sets are junk
            }
        }

        /// <summary>
        /// Composition list as a web response
        /// </summary>
        static private string compositionList()
        {
            // Wraps CompositionList in a web response with status 0, or -1 before Reset.
            int result = 0;

            MM_COMPOSITION mm_compositionJsonAllocedReal = CompositionList();

            if (mm_compositionJsonAllocedReal == null)
            {
                result = -1;
            }

            return MMJsonHelper.WebResponse(result, null, mm_compositionJsonAllocedReal);
        }

        /// <summary>
        /// Returns the live composition. Without a hive, its appliance list is rebuilt from the
        /// entries on every call, local first. With a hive, the list set in Reset is kept.
        /// </summary>
        public static MM_COMPOSITION CompositionList()
        {
            lock (Program._mutexLock)
            {
                if (_bInitialised)
                {
                    // rebuild
                    if (_mmHive._mmApplianceHive == null)
                    {
                        _mmComposition.mmApplianceList.Clear();
                        foreach (NorraVan norraVan in _privateWorkerApplianceList)
                        {
                            _mmComposition.mmApplianceList.Add(norraVan.mmApplianceReal.mmAppliance);
                        }
                    }
                    return _mmComposition;
                }
            }

            return null;
        }

        static private string applianceRename(MM_APPLIANCE mmRenameAppliance)
        {
            // Renames the local appliance and its regions. The core is told first through
            // "MM_APPLIANCE_RENAME", and only after that succeeds are the appliance label and each
            // region label with a matching ID updated in memory. The request must contain at least
            // one region.
            if (mmRenameAppliance != null &&
                mmRenameAppliance.mmRegionList != null &&
                mmRenameAppliance.mmRegionList.Count > 0)
            {
                NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                         null,
                                                                         MM_IDENTIFIER.MM_APPLIANCE);
                if (norraVan != null)
                {
                    // add local core appliance update
                    MM_MESSAGE mmMessage = new MM_MESSAGE();
                    mmMessage.mmResult = (int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS;
                    mmMessage.mmMessage = "MM_APPLIANCE_RENAME";
                    mmMessage.mmResult = mmRenameAppliance;
                    string result = PostMessage(mmMessage, null);
                    if (!(MMJsonHelper.WebResponseSuccess(result)))
                    {
                        return result;
                    }
                    
                    norraVan.mmApplianceReal.mmAppliance.mmApplianceLabel = mmRenameAppliance.mmApplianceLabel;
                    foreach (MM_REGION mmRegionReal in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                    {
                        foreach (MM_REGION mmRegionRename in mmRenameAppliance.mmRegionList)
                        {
                            if (MatchID(mmRegionReal.mmRegionID, mmRegionRename.mmRegionID))
                            {
                                mmRegionReal.mmRegionLabel = mmRegionRename.mmRegionLabel;             
                            }
                        }
                    }

                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                    LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                    LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                    LantaTec.Properties.strings.MM_UPDATED);
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        static private string sourceMediaAdd(MM_SOURCE mmSource)
        {
            // Adds or replaces a media source in its input group. Local-type sources get a
            // synthetic group ID, and a missing source ID gets a new GUID. The group whose
            // altaTecID equals the group ID receives it. Stream, web, application and VNC sources
            // go to the media table, ONVIF ones to onvif_<group>, and local files to no table.
            // Credentials arrive in Base64, are decoded, have the password encrypted for storage,
            // and are cleared before the source is kept in memory.
            string result = null;

            if (mmSource.mmType == MM_INPUT_TYPE.MM_LOCAL ||
                mmSource.mmType == MM_INPUT_TYPE.MM_STREAM ||
                mmSource.mmType == MM_INPUT_TYPE.MM_APPLICATION ||
                mmSource.mmType == MM_INPUT_TYPE.MM_WEBPAGE ||
                mmSource.mmType == MM_INPUT_TYPE.MM_VNCCLIENT)
            {
                // The group ID is int.MaxValue minus the type's numeric value; a type with value 3
                // gets "2147483644". A local-type source therefore lands only in a group whose
                // altaTecID is that same number text.
                mmSource.mmSourceGroupID = (int.MaxValue - (int)mmSource.mmType).ToString(); // (local / webpage / application)
                // int.MaxValue values are the input types of no actual server group credentials
                // but they do fall into the local OS user space, unlike MediaScraping remote cores
            }
            if (string.IsNullOrEmpty(mmSource.mmSourceID))
            {
                // Existing source IDs are kept, so adding the same source again replaces the
                // earlier entry below.
                mmSource.mmSourceID = Guid.NewGuid().ToString(); // Lets have the mmSourceID just once please across compositions,
                // used to be client JS but do it here for convenience
            }
            foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
            {
                if (MatchID(input._input.altaTecID, mmSource.mmSourceGroupID))
                {
                    // add them to the database first, supports refresh JS UI pull
                    string table = null;
                    switch (mmSource.mmType)
                    {
                        case MM_INPUT_TYPE.MM_STREAM:
                        case MM_INPUT_TYPE.MM_WEBPAGE:
                        case MM_INPUT_TYPE.MM_APPLICATION:
                        case MM_INPUT_TYPE.MM_VNCCLIENT:
                            {
                                table = "media";
                            }
                            break;
                        case MM_INPUT_TYPE.MM_ONVIF:
                            {
                                table = "[onvif_" + SqlName(input._input.altaTecID) + "]";
                            }
                            break;
                        case MM_INPUT_TYPE.MM_LOCAL:
                            break;
                        // Any type not listed, such as MM_SERVER or MM_CAPTURE, is refused.
                        default:
                            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                                            LantaTec.Properties.strings.MM_REQUEST + " " +
                                                            LantaTec.Properties.strings.MM_NOT_FOUND);
                    }

                    if (table != null)
                    {
                        // braces
                        if (!string.IsNullOrEmpty(mmSource.mmUsername))
                        {
                            mmSource.mmUsername = Uri.UnescapeDataString(MMIPHelper.DecodeBase64(mmSource.mmUsername));
                        }
                        if (!string.IsNullOrEmpty(mmSource.mmPassword))
                        {
                            // A password without a user name gets "blank" as its user name, so
                            // Encrypt and the later Decrypt in AddPassword receive the same user
                            // name.
                            if (string.IsNullOrEmpty(mmSource.mmUsername)) // only local files thatneed no username
                            {
                                mmSource.mmUsername = "blank";
                            }

                            mmSource.mmPassword = Uri.UnescapeDataString(MMIPHelper.DecodeBase64(mmSource.mmPassword));
                            mmSource.mmPassword = MMCipher.Encrypt(mmSource.mmPassword, mmSource.mmUsername,
                                MMCipher.GetSalt(mmSource.mmUsername));

                        }
                        result = AltaTec.AltaTecHelper.AddDataBaseSource(mmSource, table);
                        if (!(MMJsonHelper.WebResponseSuccess(result)))
                        {
                            return result;
                        }
                    }
                    // after the DB update to wipe password
                    mmSource.mmPassword = null;
                    // From here on the credentials live only in the database; AddPassword reads
                    // them back when the source is played.
                    mmSource.mmUsername = null;

                    int foundIndex = -1;
                    foreach (MM_SOURCE mmItem in input._input.mmSourceList)
                    {
                        if (MatchID(mmItem.mmSourceID, mmSource.mmSourceID))
                        {
                            foundIndex = input._input.mmSourceList.IndexOf(mmItem); break;
                        }
                    }
                    if (foundIndex != -1)
                    {
                        input._input.mmSourceList[foundIndex] = mmSource;
                    }
                    else
                    {
                        input._input.mmSourceList.Add(mmSource);
                    }
                    // update UI
                    result = InputGroupUpdate(input);
                    // update clients
                    MM_MESSAGE mmMessage = MMJsonHelper.WebResponse(InputGroupUpdate(input)); 
                    // InputGroupUpdate runs twice. The second response is parsed into a message,
                    // and on success the reply carries the saved source, without credentials, so
                    // the UI learns its ID.
                    if (mmMessage.mmStatus == (int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS)
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                        mmMessage.mmMessage,
                                                        (JsonConvert.SerializeObject(mmSource)));
                    }

                    return result;
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_MEDIA + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Removes one source, found in the given group or, when no group is given, in the first
        /// group holding that ID. Local files are deleted from disk. Stream, web, application and
        /// VNC entries are deleted from the media table and ONVIF ones from their group table;
        /// other types are refused. The source leaves memory only after the database removal
        /// succeeds, and the group is then refreshed.
        /// </summary>
        static private string sourceMediaRem(string mmSourceID, AltaTec.AltaTecBase input = null)
        {
            // *find* input group matching the deletion
            MM_SOURCE sourceFoundAndDelete = null;

            if (input == null)
            {
                // *find* input group matching the deletion
                foreach (AltaTec.AltaTecBase searchInput in _privateWorkerInputList)
                {
                    foreach (MM_SOURCE source in searchInput._input.mmSourceList)
                    {
                        if (MatchID(source.mmSourceID, mmSourceID))
                        {
                            sourceFoundAndDelete = source; input = searchInput; break;
                        }
                    }
                    if (input != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (MM_SOURCE src in input._input.mmSourceList)
                {
                    if (MatchID(src.mmSourceID, mmSourceID))
                    {
                        sourceFoundAndDelete = src; break;
                    }
                }
            }

            if (sourceFoundAndDelete == null || input == null)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                                LantaTec.Properties.strings.MM_SOURCE + " " +
                                                LantaTec.Properties.strings.MM_NOT_FOUND);
            }

            // delete JSON and Databse item
            string table = null;
            switch (sourceFoundAndDelete.mmType)
            {
                case MM_INPUT_TYPE.MM_LOCAL:
                    {
                        string localDir = System.IO.Path.GetFullPath(Program.DIR_CORE + "/local/");
                        string localPath = System.IO.Path.GetFullPath(localDir + sourceFoundAndDelete.mmResource);
                        // The file is deleted only when its resolved full path still starts with
                        // the local directory. A resource such as ../x that resolves outside it is
                        // skipped, yet the source is still removed from the list.
                        if (localPath.StartsWith(localDir, StringComparison.OrdinalIgnoreCase))
                        {
                            System.IO.File.Delete(localPath);
                        }
                    }
                    break;
                case MM_INPUT_TYPE.MM_STREAM:
                case MM_INPUT_TYPE.MM_WEBPAGE:
                case MM_INPUT_TYPE.MM_APPLICATION:
                case MM_INPUT_TYPE.MM_VNCCLIENT:
                    {
                        table = "media";
                    }
                    break;
                case MM_INPUT_TYPE.MM_ONVIF:
                    {
                        table = "[onvif_" + SqlName(input._input.altaTecID) + "]";
                    }
                    break;
                default:
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_SOURCE + " " +
                                                    LantaTec.Properties.strings.MM_NOT_FOUND);
            }

            // do the actual removal process now
            if (table != null)
            {
                string result = AltaTec.AltaTecHelper.RemDataBaseSource(sourceFoundAndDelete.mmSourceID, table);
                if (!(MMJsonHelper.WebResponseSuccess(result)))
                {
                    return result;
                }
            }

            input._input.mmSourceList.Remove(sourceFoundAndDelete);
 
            return InputGroupUpdate(input);
        }

        /// <summary>
        /// applianceIdentify displays a region title banner on identify in a region or an appliances 
        /// regions on request from the UI for an applciance so the user can tell which screens are which on 
        /// physical screens
        /// </summary>
        /// <param name="mmLabel"></param>
        /// <returns></returns>
        static public string applianceIdentify(MM_LABEL mmLabel)
        {
            // Shows identification banners. mmApplianceLabel is tried as an appliance ID or label,
            // and if it matches, every region of that appliance is sent. Otherwise the appliance
            // owning mmRegionLabel is found and only that region is sent. Each region goes out as
            // a non-blocking "MM_APPLIANCE_IDENTIFY" post.
            bool bAll = true;

            NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_ID,
                                                                     mmLabel.mmApplianceLabel,
                                                                     MM_IDENTIFIER.MM_APPLIANCE);
            if (norraVan == null)
            {
                bAll = false;
                norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_REGION_ID,
                                                             mmLabel.mmRegionLabel,
                                                             MM_IDENTIFIER.MM_APPLIANCE);
            }

            if (norraVan != null)
            {
                MM_MESSAGE mmMessage = new MM_MESSAGE();
                mmMessage.mmResult = (int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS;
                mmMessage.mmMessage = "MM_APPLIANCE_IDENTIFY";

                foreach (MM_REGION region in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                {
                    if (bAll)
                    {
                        mmMessage.mmResult = region;
                        // The posts go to the local core, whichever appliance was matched.
                        PostMessage(mmMessage, null);
                    }
                    else
                    {
                        if (MatchID(region.mmRegionID, mmLabel.mmRegionLabel))
                        {
                            mmMessage.mmResult = region;
                            PostMessage(mmMessage, null);
                            break; // paranoia
                        }
                    }
                }

                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                                LantaTec.Properties.strings.MM_UPDATED);
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Returns the stored load information of the appliance matched by ID or label, or not
        /// found.
        /// </summary>
        public static string applianceLoadInfo(string mmApplianceID)
        {
            NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_ID,
                                                                     mmApplianceID,
                                                                     MM_IDENTIFIER.MM_APPLIANCE);
            if (norraVan != null)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS, null,
                                                norraVan.mmApplianceReal.mmLoadInfo);
            }
            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_APPLIANCE + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Creates or recreates a manually defined ONVIF server group. Group credentials, when both
        /// are present, must be Base64; they are decoded and the password encrypted. Each source's
        /// credentials must pass the same check. Any group with the same GUID is removed first.
        /// With sources, the connection is checked, the credential stored, the group installed, and
        /// each source added as ONVIF. The reply lists every group GUID flagged MM_CRD_FLG_UP4_MNL.
        /// </summary>
        static private string inputServerGroupAdd(MM_SERVER_GROUP serverGroup)
        {
            List<string> result;

            if (serverGroup != null)
            {
                // only a test for this path (for validity) 
                AltaTec.AltaTecBase mmTestInput = null;

                if (serverGroup.mmServerGroupID == null ||
                    serverGroup.mmServerGroupLabel == null)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                    LantaTec.Properties.strings.MM_ERROR + ": " +
                                                    LantaTec.Properties.strings.MM_INVALID + " " +
                                                    LantaTec.Properties.strings.MM_FORMAT);
                }

                if (!(string.IsNullOrEmpty(serverGroup.mmUsername)) &&
                    !(string.IsNullOrEmpty(serverGroup.mmPassword)))
                {
                    if (!(MMIPHelper.IsEncodeBase64(serverGroup.mmUsername)))
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                                        LantaTec.Properties.strings.MM_INVALID + " " +
                                                        LantaTec.Properties.strings.MM_USERNAME + " " +
                                                        LantaTec.Properties.strings.MM_PASSWORD + " " +
                                                        LantaTec.Properties.strings.MM_FORMAT);
                    }
                    if (!(MMIPHelper.IsEncodeBase64(serverGroup.mmPassword)))
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                                        LantaTec.Properties.strings.MM_INVALID + " " +
                                                        LantaTec.Properties.strings.MM_USERNAME + " " +
                                                        LantaTec.Properties.strings.MM_PASSWORD + " " +
                                                        LantaTec.Properties.strings.MM_FORMAT);
                    }

                    serverGroup.mmUsername = Uri.UnescapeDataString(MMIPHelper.DecodeBase64(serverGroup.mmUsername));
                    serverGroup.mmPassword = Uri.UnescapeDataString(MMIPHelper.DecodeBase64(serverGroup.mmPassword));
                    // decode/base64 to DB/Plain text or login if connecting to remote 

                    // encrypt passwords here again before they are stored
                    serverGroup.mmPassword = MMCipher.Encrypt(serverGroup.mmPassword, serverGroup.mmUsername,
                                                              MMCipher.GetSalt(serverGroup.mmUsername));
                }

                // Source credentials are only validated here; sourceMediaAdd decodes and encrypts
                // them later.
                for (int i = 0; i < serverGroup.mmSourceList.Count; i++)
                {
                    if (!(MMIPHelper.IsEncodeBase64(serverGroup.mmSourceList[i].mmUsername)))
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                                        LantaTec.Properties.strings.MM_INVALID + " " +
                                                        LantaTec.Properties.strings.MM_USERNAME + " " +
                                                        LantaTec.Properties.strings.MM_PASSWORD + " " +
                                                        LantaTec.Properties.strings.MM_FORMAT);
                    }
                    if (!(MMIPHelper.IsEncodeBase64(serverGroup.mmSourceList[i].mmPassword)))
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                                        LantaTec.Properties.strings.MM_INVALID + " " +
                                                        LantaTec.Properties.strings.MM_USERNAME + " " +
                                                        LantaTec.Properties.strings.MM_PASSWORD + " " +
                                                        LantaTec.Properties.strings.MM_FORMAT);
                    }
                }

                MM_CREDENTIALS mmCred = new MM_CREDENTIALS
                {
                   MM_ROW_ID = 0,
                   MM_CRD_FRIENDLY_NAME = Uri.UnescapeDataString(serverGroup.mmServerGroupLabel),
                   MM_CRD_IPV4_ADDRESS = "",
                   MM_CRD_PORT_ACCESS = 0,
                   MM_CRD_USER_NAME = serverGroup.mmUsername,
                   MM_CRD_PASSWORD = serverGroup.mmPassword,
                   MM_CRD_VIDEO_CACHE = 0,
                   MM_CRD_PORT_STREAMING = 0,
                   MM_CRD_FLAGS = (int)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL, // server group flag
                   MM_CRD_ACCESS_GROUP = (int)MMConst.ACCESS_GROUP_ID.MM_ONVIF,
                   MM_CRD_GUID = serverGroup.mmServerGroupID
                };

                // remove potential duplication of input credential
                inputServerGroupRem(mmCred.MM_CRD_GUID);

                // The old group, its credential row and its onvif_ table are removed even when the
                // new group has no sources. With none, nothing is created again, so the group
                // simply disappears.
                if (serverGroup.mmSourceList.Count > 0)
                {                
                    // set the password first time 
                    string response = AltaTec.AltaTecHelper.CheckCredentialsConnection(
                                                            AltaTec.AltaTecHelper.MM_MODE.MM_ADD, mmCred, ref mmTestInput);
                    if (mmTestInput != null)
                    {
                        // The credential is stored only after the check returned an input;
                        // otherwise the check's response is returned.
                        MMDatabaseAccess.AddCredentialToDatabase(mmCred);
                        InputGroupUpdate(mmTestInput);
                        for (int i = 0; i < serverGroup.mmSourceList.Count; i++)
                        {
                            // Sources get the group GUID and the ONVIF type, so sourceMediaAdd
                            // files them under onvif_<GUID>.
                            serverGroup.mmSourceList[i].mmSourceGroupID = mmCred.MM_CRD_GUID;
                            serverGroup.mmSourceList[i].mmType = MM_INPUT_TYPE.MM_ONVIF;
                            sourceMediaAdd(serverGroup.mmSourceList[i]);
                        }
                    }
                    else
                    {
                        return response;
                    }
                }
            }

            result = new List<string>();
            foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
            {
                if ((input._cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL) == (int)MM_CRD_FLAGS.MM_CRD_FLG_UP4_MNL) // server group flag
                {
                    result.Add(input._cred.MM_CRD_GUID); //  list of server groups from my compositions
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                (LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                LantaTec.Properties.strings.MM_SERVER + " " +
                                                LantaTec.Properties.strings.MM_INPUT + " " +
                                                LantaTec.Properties.strings.MM_GROUP + " " +
                                                LantaTec.Properties.strings.MM_ATTACHED),
                                                JsonConvert.SerializeObject(result, Formatting.None));
        }

        /// <summary>
        /// Deletes a server group completely: its credential row, its onvif_ table, and both
        /// in-memory entries through InputGroupDelete. Reports success even when nothing existed.
        /// </summary>
        public static string inputServerGroupRem(string mmServerGroupID)
        {
            // delete credentials
            MMDatabaseAccess.WriteToTable("DELETE FROM credentials WHERE MM_CRD_GUID='" +
                                          SqlText(mmServerGroupID) + "';");
            // delete media drop
            MMDatabaseAccess.WriteToTable("DROP TABLE [onvif_" + SqlName(mmServerGroupID) + "];");
            return InputGroupDelete(mmServerGroupID);
        }

        /// <summary>
        /// Handles a peer's heartbeat request. When the local heartbeat timer is active (interval
        /// 30000 to 300000 ms), it just answers success. Otherwise it forwards a throttled
        /// heartbeat through playlistUpdateEx.
        /// </summary>
        private static string playlistUpdate()
        {
            if (_db._config.MM_CFG_INT_1 >= 30000 && // 30 seconds lower
                _db._config.MM_CFG_INT_1 <= 30000 * 10)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                LantaTec.Properties.strings.MM_SUCCESS);
            }

            return playlistUpdateEx();
        }

        /// <summary>
        /// Posts "MM_PLAYLIST" to the local core at most once per 25 s, because adding 5000 ms
        /// means any gap over 25000 ms passes. Example: 26 s after the last post gives 31000, which
        /// is over 30000, so it posts. 20 s gives 25000, so it only answers success.
        /// </summary>
        private static string playlistUpdateEx()
        {
            TimeSpan difference = DateTime.Now.Subtract(_lastPlayListHeartbeat);
            if ((difference.TotalMilliseconds + 5000) > 30000) // paranoia
            {
                _lastPlayListHeartbeat = DateTime.Now;
                MM_MESSAGE mmMessage = new MM_MESSAGE();
                mmMessage.mmMessage = "MM_PLAYLIST";
                return MMComposer.PostMessage(mmMessage, null);
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                            LantaTec.Properties.strings.MM_SUCCESS);            
        }

        /// <summary>
        /// Remove NX Plugin for this input group
        /// </summary>
        /// <param name="cred"></param>
        static private void RemovePlugins(MM_CREDENTIALS cred)
        {
            // Acts only for credentials below MM_LOCAL whose access group uses MM_NX. A pool task
            // takes Program._mutexLock and walks the helper list, ending and removing the
            // processes it visits. It does nothing if _bInitialised is false by the time it runs.
            if (cred.MM_CRD_ACCESS_GROUP < (int)MMConst.ACCESS_GROUP_ID.MM_LOCAL &&
                MMConst.AccessGroup[cred.MM_CRD_ACCESS_GROUP].Plugin == MMConst.MM_PLUGIN.MM_NX)
            {
                // async network thread here for dispose
                Task.Run(() =>
                {
                    if (!_bInitialised)
                    {
                        return; // if this async thread happens out of context race supression - braces
                    }

                    lock (Program._mutexLock)
                    {
                        for (int i = 0; i < _privateWorkerNxClientList.Count; i++)
                        {
                            _privateWorkerNxClientList[i].ProcessEnd();
                            _privateWorkerNxClientList.RemoveAt(i);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// See InputGroupUpdate to see if any NX prompts are required
        /// </summary>
        /// <param name="cred"></param>
        static private void UpdatePlugins(MM_CREDENTIALS cred)
        {
            // for each local appliance send new credentials to the ZalmeRex.exe
            if (cred.MM_CRD_ACCESS_GROUP < (int)MMConst.ACCESS_GROUP_ID.MM_LOCAL &&
                MMConst.AccessGroup[cred.MM_CRD_ACCESS_GROUP].Plugin == MMConst.MM_PLUGIN.MM_NX)
            {
                // A pool task relaunches the helper for each local entry through ReConnectPlugins
                // once InputGroupUpdate's lock is free, with a fresh initialisation check.
                Task.Run(() => 
                {
                    if (!_bInitialised)
                    {
                        return; // if this async thread happens out of context race supression - braces
                    }

                    lock (Program._mutexLock)
                    {
                        foreach (NorraVan norraVan in _privateWorkerApplianceList)
                        {
                            if (norraVan.mmApplianceReal.bLocalConnection)
                            {
                                ReConnectPlugins(norraVan.mmApplianceReal.mmAppliance.mmApplianceID);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Allow to queue up a reconnect / rehash / reseed of an NX plugins connection and reset CORE credentials 
        /// store so that the integrity is the same ... this was causing a lot of JS crashes without lazy connecting
        /// </summary>
        /// <param name="mmApplianceID"></param>
        static private void ReConnectPlugins(string mmApplianceID)
        {
            // Relaunches the helper for one appliance. For the first MM_NX group found, helpers
            // tagged with mmApplianceID are ended and the group password decrypted. A credential
            // carrying Base64 user and password plus runtime settings is then passed as JSON to a
            // new helper process under DIR_CORE/app. It returns after that first group, so one
            // helper starts per call.
            if (!_bInitialised)
            {
                return;
            }

            lock (Program._mutexLock)
            {
                foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                {
                    if (input._cred.MM_CRD_ACCESS_GROUP < (int)MMConst.ACCESS_GROUP_ID.MM_LOCAL &&
                        MMConst.AccessGroup[input._cred.MM_CRD_ACCESS_GROUP].Plugin == MMConst.MM_PLUGIN.MM_NX)
                    {
                        // kill off running NX provisioners and allow to restart on next API request
                        for (int i = 0; i < _privateWorkerNxClientList.Count; i++)
                        {
                            if (MatchID(_privateWorkerNxClientList[i]._id, mmApplianceID))
                            {
                                _privateWorkerNxClientList[i].ProcessEnd();
                                _privateWorkerNxClientList.RemoveAt(i);
                            }
                        }

                        string pass = MMCipher.Decrypt(input._cred.MM_CRD_PASSWORD, input._cred.MM_CRD_USER_NAME,
                                                       MMCipher.GetSalt(input._cred.MM_CRD_USER_NAME));

                        // Several fields carry other settings: MM_CRD_ACCESS_GROUP holds the debug
                        // level, MM_CRD_PORT_STREAMING the log-to-dir setting, MM_ROW_ID the
                        // _awpPort, MM_CRD_INT_1 the login flag, and MM_CRD_FRIENDLY_NAME the
                        // appliance ID.
                        MM_CREDENTIALS mmCredNX = new MM_CREDENTIALS
                        {                       
                            MM_CRD_IPV4_ADDRESS = input._cred.MM_CRD_IPV4_ADDRESS,
                            MM_CRD_PORT_ACCESS = input._cred.MM_CRD_PORT_ACCESS,
                            MM_CRD_USER_NAME = MMIPHelper.EncodeBase64(input._cred.MM_CRD_USER_NAME),
                            MM_CRD_PASSWORD = MMIPHelper.EncodeBase64(pass),
                            MM_CRD_VIDEO_CACHE = input._cred.MM_CRD_VIDEO_CACHE,
                            MM_CRD_FLAGS = input._cred.MM_CRD_FLAGS,
                            MM_CRD_GUID = input._cred.MM_CRD_GUID,
                            // weird copy ins
                            MM_CRD_ACCESS_GROUP = _db._config.MM_CFG_DEBUG,
                            MM_CRD_PORT_STREAMING = _db._config.MM_CFG_LOG_TO_DIR,
                            MM_ROW_ID = Program._awpPort,
                            MM_CRD_INT_1 = _db._config.MM_CFG_ENABLE_LOGIN,
                            MM_CRD_FRIENDLY_NAME = mmApplianceID
                        };

                        string json = JsonConvert.SerializeObject(mmCredNX);

                        // no clicks or popup but log to screen anyway
                        MMDebug.ConsoleWriteLine("Launching ZalmeRex.exe for " + mmApplianceID);

                        // ".exe" is appended only on Windows, and the window is hidden unless
                        // debug is on. _id tags the process so it can be ended per appliance.
                        _privateWorkerNxClientList.Add(new ELLEDEX.COMMON.MMBBExec(
                                        json, Program.DIR_CORE + "//app//ZalmeRex" + (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS ? ".exe" : ""), true,
                                        _db._config.MM_CFG_DEBUG == 0 ? ProcessWindowStyle.Hidden :
                                                                         ProcessWindowStyle.Normal,
                                        true, // the JSON's quotes escaped: it reaches Main whole as its argument
                                        (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS))
                        {
                            _id = mmApplianceID
                        });
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// This will check our schedule on launch. 
        /// </summary>
        /// <param name="bEvaluation"></param>
        private static void ScheduledTaskListEvaluation(bool bEvaluation)
        {
            // Creates or updates the evaluation schedule under its fixed ID. The day mask is 127,
            // all seven bits 1+2+...+64, when evaluation applies, and 0 otherwise, so
            // ScheduledTaskDueToday never fires it. A new schedule runs at the current hour and
            // minute, with today as last run and the current time in mmUserData. An existing one
            // keeps mmUserData, so the evaluation period counts from its first creation.
            if (!_bInitialised)
            {
                return;
            }

            lock (Program._mutexLock)
            {
                MM_SCHEDULE mmSchedule = ComposerGetSchedule("2DEAA09A-7EE2-44F7-B476-B684411C9FFF");

                if (mmSchedule == null)
                {
                    MM_LABEL mmLabel = new MM_LABEL
                    {
                        mmApplianceLabel = "",
                        mmRegionLabel = "",
                        mmLayoutLabel = ""
                    };
                    // With today as its last run, the watchdog first fires it one day later at
                    // this hour and minute.
                    mmSchedule = new MM_SCHEDULE
                    {
                        mmScheduleID = "2DEAA09A-7EE2-44F7-B476-B684411C9FFF", // alert
                        mmScheduleLabel = "",
                        mmLabel = mmLabel,
                        mmScheduleDayOfWeek = ((bEvaluation ? 127 : 0)),
                        mmScheduleHour = System.DateTime.Now.Hour,
                        mmScheduleMinute = DateTime.Now.Minute,
                        mmLastRunDay = System.DateTime.Now.Day,
                        mmLastRunMonth = System.DateTime.Now.Month,
                        mmLastRunYear = System.DateTime.Now.Year,
                        mmUserData = System.DateTime.Now.ToString(),
                        mmFlags = (int)MMConst.MM_TASK_FLAGS.MM_TASK_SCHEDULE_EVALUATION
                    };
                }
                else
                {
                    mmSchedule.mmScheduleDayOfWeek = (bEvaluation ? 127 : 0);
                    if (String.IsNullOrEmpty(mmSchedule.mmUserData))
                    {
                        mmSchedule.mmUserData = System.DateTime.Now.ToString();
                    }
                }

                scheduleAdd(mmSchedule);
            }
        }

        /// <summary>
        /// ScheduledTaskWatch is called from the last onWatch timer to see if any tasks are due like
        /// invoking a layout, and returns no custom JSON API 
        /// </summary>
        private static void ScheduledTaskWatch(NorraVan norraVan)
        {
            // Watchdog scheduler. Schedules are walked backwards, and one fires when its time
            // today has passed, its last run is at least a full day earlier, and today's bit is
            // set. Evaluation schedules call EvaluationLicenceTask, reboot schedules restart the
            // server, and the rest open their layout from a pool task. Other schedules then get
            // today as last run, every schedule considered is saved, and layout tasks are awaited
            // after the lock is released.
            if (!_bInitialised || norraVan == null)
            {
                return;
            }

            List<Task> tasks = null;

            lock (Program._mutexLock)
            {
                try
                {
                    for (int i = _mmComposition.mmScheduleList.Count - 1; i >= 0; i--)
                    {
                        MM_SCHEDULE mmSchedule = _mmComposition.mmScheduleList[i];

                        // started from 0 time so any over run of the callback will get resolved since we update
                        // last run date
                        DateTime dtNow = System.DateTime.Now;

                        DateTime mmScheduleDueToday = new System.DateTime(dtNow.Year,
                                                                          dtNow.Month, dtNow.Day,
                                                                          mmSchedule.mmScheduleHour,
                                                                          mmSchedule.mmScheduleMinute,
                                                                          0);

                        // Example: a schedule for 08:30 last run yesterday. At 08:31 the span from
                        // yesterday 08:30 is 1 day 1 minute, so Days is 1 and it fires, and its
                        // last run becomes today. At 08:32 the span is 2 minutes, so it waits
                        // until 08:30 tomorrow has passed.
                        if (dtNow > mmScheduleDueToday)
                        {
                            DateTime lastRun = new DateTime(mmSchedule.mmLastRunYear,
                                                            mmSchedule.mmLastRunMonth, mmSchedule.mmLastRunDay,
                                                            mmSchedule.mmScheduleHour,
                                                            mmSchedule.mmScheduleMinute, 0);

                            TimeSpan ts = dtNow - lastRun;

                            // When today's bit is missing, a normal schedule still has its last
                            // run moved to today below, so the test comes round again the next
                            // day.
                            if (ts.Days > 0)
                            {
                                if (ScheduledTaskDueToday(dtNow, mmSchedule.mmScheduleDayOfWeek))
                                {
                                    if ((mmSchedule.mmFlags &
                                                    (int)MMConst.MM_TASK_FLAGS.MM_TASK_SCHEDULE_EVALUATION) ==
                                                    (int)MMConst.MM_TASK_FLAGS.MM_TASK_SCHEDULE_EVALUATION)
                                    {
                                        EvaluationLicenceTask(norraVan, tasks, mmSchedule);
                                    }
                                    else if ((mmSchedule.mmFlags &
                                                  (int)MMConst.MM_TASK_FLAGS.MM_TASK_REBOOT) ==
                                                  (int)MMConst.MM_TASK_FLAGS.MM_TASK_REBOOT)
                                    {
                                        RestartServerTask();
                                    }
                                    else
                                    {
                                        // A schedule whose layout no longer resolves is deleted,
                                        // and the return ends this pass, so the remaining
                                        // schedules wait for the next tick.
                                        if (ComposerGetLayout(mmSchedule.mmLabel.mmLayoutLabel) == null)
                                        {
                                            scheduleRemove(mmSchedule.mmScheduleID);
                                            return;
                                        }

                                        if (tasks == null)
                                        {
                                            tasks = new List<Task>();
                                        }

                                        // run the layout open outside of our lock to prevent recursion deadlock
                                        tasks.Add(Task.Run(() =>
                                        {
                                            // Runs in a pool task that needs Program._mutexLock
                                            // for the layout open, so it proceeds once this loop
                                            // releases the lock.
                                            MM_MESSAGE layoutOpen = new MM_MESSAGE
                                            {
                                                mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_LAYOUT_OPEN,
                                                mmMessage = norraVan.mmApplianceReal.mmAppliance.mmApplianceID,
                                                mmResult = JsonConvert.SerializeObject(mmSchedule.mmLabel)
                                            };
                                            LayoutModelBridge(null, layoutOpen);
                                        }));
                                    }
                                }


                                if ((mmSchedule.mmFlags &
                                          (int)MMConst.MM_TASK_FLAGS.MM_TASK_SCHEDULE_EVALUATION) !=
                                          (int)MMConst.MM_TASK_FLAGS.MM_TASK_SCHEDULE_EVALUATION)
                                {
                                    // nb: evaluation invokes a full day-on day-off = usage.
                                    mmSchedule.mmLastRunYear = dtNow.Year;
                                    mmSchedule.mmLastRunMonth = dtNow.Month;
                                    mmSchedule.mmLastRunDay = dtNow.Day;
                                }

                                // Saved even for evaluation schedules, whose time and date
                                // EvaluationLicenceTask may have moved.
                                scheduleAdd(mmSchedule);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                          ConsoleColor.Black, 
                                                          "Error: ScheduledTaskWatch " + e.Message);
                }
            }

            if (tasks != null) // wait?
            {
                // Wait for each private appliance to process our webpage and come back
                Task t = Task.WhenAll(tasks);
                try
                {
                    // Waits for every queued layout open; failures are only logged.
                    t.Wait();
                }
                catch (Exception e)
                {
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                          ConsoleColor.Black, 
                                                          "Error: ScheduledTaskWatch Execute " + e.Message);           
                }
            }

        }

        /// <summary>
        /// used by onWatch task flood into the activation date time to turn off or on evaluation mode and kill off any pip notifications etc..
        /// </summary>
        private static void EvaluationLicenceTask(NorraVan norraVan, List<Task> tasks, MM_SCHEDULE mmSchedule)
        {
            // Enforces the 30-day evaluation. The days since the timestamp in mmUserData are
            // computed; an unparsable value keeps int.MaxValue and counts as expired. Past 30
            // days, every region with items shows an evaluation banner and is cleared. The
            // schedule moves to two minutes ahead with yesterday as its last run, so the watchdog
            // finds it due again once that minute passes.
            int minutes = Int32.MaxValue; 

            // paranoia for date time strings
            try
            {
                DateTime mmLicenced = DateTime.Parse(mmSchedule.mmUserData);
                DateTime dtNow = DateTime.Now;

                TimeSpan ts = dtNow.Subtract(mmLicenced);
                // The value is whole days despite the variable's name, so 30 days and 23 hours
                // still counts as 30 and does not expire.
                minutes = ts.Days;
            }
            catch (Exception e)
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black,
                                                      "Error: EvaluationLicenceTask " + e.Message);
            }
 
            if (minutes > 30) // evaluation period in days
            {
                // put next alarm click back to midnight for next day
                DateTime dtNow = DateTime.Now;
                // Trace: at 10:00 on the 15th, dtBad is 10:02 on the 14th. The schedule becomes
                // 10:02 with a last run on the 14th, so after 10:02 on the 15th the span is a full
                // day and it fires again.
                dtNow = dtNow.AddDays(-1);
                DateTime dtBad = dtNow.AddMinutes(2);
                mmSchedule.mmScheduleHour = dtBad.Hour;
                mmSchedule.mmScheduleMinute = dtBad.Minute;
                // GOODBYE for today
                mmSchedule.mmLastRunDay = dtBad.Day;
                mmSchedule.mmLastRunMonth = dtBad.Month;
                mmSchedule.mmLastRunYear = dtBad.Year;

                // Blank out all screens
                foreach (MM_REGION mmRegion in norraVan.mmApplianceReal.mmAppliance.mmRegionList)
                {
                    if (mmRegion.mmLayout.mmItemList.Count > 0)
                    {
                        if (tasks == null)
                        {
                            tasks = new List<Task>();
                        }

                        // task will be forked up by the bb_application for independent behaviour
                        tasks.Add(Task.Run(() =>
                        {
                            // be a vandal
                            string saveLabel = mmRegion.mmRegionLabel;
                            // The task waits for Program._mutexLock inside SendMessage. The live
                            // region's label is swapped only for the banner and then restored.
                            mmRegion.mmRegionLabel = "Evaluation Licence Only";
                            // dispose off our pip hanging around
                            MM_MESSAGE mmMessage = new MM_MESSAGE
                            {
                                mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_DISPLAY_IDENTIFY_EX,
                                mmMessage = "MM_DISPLAY_IDENTIFY_EX",
                                mmResult = mmRegion
                            };
                            SendMessage(mmMessage);
                            // so at least that is persisted to DB on next save ...
                            mmRegion.mmRegionLabel = saveLabel;
                        }));
                        // Clearing goes through LayoutModelBridge as MM_CLEAR_REGION, which labels
                        // the layout untitled so the saved region content is not overwritten.
                        tasks.Add(Task.Run(() =>
                        {
                            MM_MESSAGE mmMessage = new MM_MESSAGE
                            {
                                mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_CLEAR_REGION,
                                mmMessage = norraVan.mmApplianceReal.mmAppliance.mmApplianceID,
                                mmResult = JsonConvert.SerializeObject(mmRegion)
                            };
                            LayoutModelBridge(null, mmMessage);
                        }));
                    }
                    // Logged for every region, including those without items, which were not
                    // cleared.
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, ConsoleColor.Black,
                    string.Format("Info: Scheduler EvaluationLicenceTask region {0} with item count {1} cleared",
                                          mmRegion.mmRegionLabel, mmRegion.mmLayout.mmItemList.Count));
                }
            }
        }

        /// <summary>
        /// Asks Program.Restart for a restart after its two-second constant; the log line is
        /// written after that call returns.
        /// </summary>
        private static void RestartServerTask()
        {
            Program.Restart(MMConst.MM_VALUE_2_SEC);
            ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC,
                                                  ConsoleColor.Black,
                                                  "Info: Scheduler RestartServerTask");
        }

        /// <summary>
        /// Add a new or update an existng task
        /// </summary>
        /// <param name="mmSchedule"></param>
        private static string scheduleAdd(MM_SCHEDULE mmSchedule)
        {
            // Validates and upserts a schedule by ID, in memory and in the schedule table. The
            // hour must be 0 to 23 and the minute 0 to 59. A schedule without a last-run date gets
            // yesterday if its time is still ahead today, so it fires today, and today otherwise,
            // so it first fires tomorrow. Example at 09:00: a 10:00 schedule (600 > 540) gets
            // yesterday, and an 08:00 one gets today.
            try
            {
                if (mmSchedule != null &&
                    !(string.IsNullOrEmpty(mmSchedule.mmScheduleID)) &&
                    mmSchedule.mmScheduleHour >= 0 && mmSchedule.mmScheduleHour <= 23 &&
                    mmSchedule.mmScheduleMinute >= 0 && mmSchedule.mmScheduleMinute <= 59)
                {
                    if (mmSchedule.mmLastRunMonth == 0 &&  // initialise
                        mmSchedule.mmLastRunDay == 0 &&
                        mmSchedule.mmLastRunYear == 0)
                    {
                        DateTime dtNow;
                        // if it is due now, then last run date is yesterday, however if the hours cycle only yesterday
                        if ((mmSchedule.mmScheduleHour * 60 + mmSchedule.mmScheduleMinute) >
                            (DateTime.Now.Hour * 60 + DateTime.Now.Minute))
                        {
                            dtNow = DateTime.Now.AddDays(-1); // go back one day
                        }
                        else
                        {
                            dtNow = DateTime.Now;
                        }
                        mmSchedule.mmLastRunMonth = dtNow.Month;
                        mmSchedule.mmLastRunYear = dtNow.Year;
                        mmSchedule.mmLastRunDay = dtNow.Day;
                    }

                    int foundIndex = _mmComposition.mmScheduleList.FindIndex(
                                                    delegate (MM_SCHEDULE x)
                                                        { return MatchID(x.mmScheduleID, mmSchedule.mmScheduleID); });

                    string jsonSchedule = JsonConvert.SerializeObject(mmSchedule);
                    string table;

                    if (foundIndex != -1)
                    {
                        table = "UPDATE schedule SET MM_SCH_SCHEDULE='" + SqlText(jsonSchedule) +
                                      @"' WHERE MM_SCH_GUID='" + SqlText(mmSchedule.mmScheduleID) + "';";
                        // Memory is updated before the write and is kept whatever the write
                        // reports.
                        _mmComposition.mmScheduleList[foundIndex] = mmSchedule;
                    }
                    else
                    {
                        _mmComposition.mmScheduleList.Add(mmSchedule);
                        string columns = @"MM_SCH_GUID, MM_SCH_SCHEDULE";
                        string values = "'" + SqlText(mmSchedule.mmScheduleID) + "', '" + SqlText(jsonSchedule) + "'";
                        table = "INSERT INTO schedule (" + columns + ") VALUES (" + values + ");";
                    }              
                    int result = MMDatabaseAccess.WriteToTable(table);

                    if (result > 0)
                    {
                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                        LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                        LantaTec.Properties.strings.MM_SCHEDULE + " " +
                                                        LantaTec.Properties.strings.MM_UPDATED);
                    }
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                                        string.Format(LantaTec.Properties.strings.MM_ERROR_DB,
                                                        LantaTec.Properties.strings.MM_DELETE));
                }

                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                                LantaTec.Properties.strings.MM_INVALID + " " +
                                                LantaTec.Properties.strings.MM_FORMAT);
            }
            catch (Exception e)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT,
                                                    e.Message));
            }
        }

        /// <summary>
        /// Remove a task
        /// </summary>
        /// <param name="mmScheduleID"></param>
        private static string scheduleRemove(string mmScheduleID)
        {
            // Finds the schedule by ID or label, removes it from memory, and deletes the row whose
            // GUID equals the argument. A zero-row delete is reported as an error after the memory
            // removal.
            MM_SCHEDULE mmSchedule = ComposerGetSchedule(mmScheduleID);

            if (mmSchedule != null)
            {
                _mmComposition.mmScheduleList.Remove(mmSchedule);
                string table = "DELETE FROM schedule WHERE MM_SCH_GUID='" + SqlText(mmScheduleID) + "';";
                if (MMDatabaseAccess.WriteToTable(table) == 0)
                {
                    return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                        LantaTec.Properties.strings.MM_ERROR + ": " +
                                        string.Format(LantaTec.Properties.strings.MM_ERROR_DB,
                                                      LantaTec.Properties.strings.MM_DELETE));
                }

                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                LantaTec.Properties.strings.MM_SCHEDULE + " " +
                                                LantaTec.Properties.strings.MM_DELETED);
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_SCHEDULE + " " +
                                            LantaTec.Properties.strings.MM_NOT_FOUND);
        }

        /// <summary>
        /// Load the scheduled tasks from the DB
        /// </summary>
        static private List<MM_SCHEDULE> LoadScheduleDBToList()
        {
            // Reads every MM_SCH_SCHEDULE JSON, skipping NULL values and schedules without an ID,
            // and sorts the result by label. Errors are logged and the entries read so far are
            // returned.
            List<MM_SCHEDULE> mmScheduleList = new List<MM_SCHEDULE>();

            try
            {
                SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
                connectionStringBuilder.DataSource = Program.SQL_FILE;
                using (SqliteConnection connection = new SqliteConnection(
                       connectionStringBuilder.ConnectionString))
                {
                    connection.Open();

                    SqliteCommand cmd = connection.CreateCommand();
                    cmd.CommandText = "SELECT * FROM schedule;";
                    using (SqliteDataReader index = cmd.ExecuteReader())
                    {
                        while (index.Read())
                        {
                            for (int i = 0; i < index.FieldCount; i++)
                            {
                                string columnName = index.GetName(i);
                                switch (columnName)
                                {
                                    case "MM_SCH_SCHEDULE":
                                        {
                                            if (index.IsDBNull(i))
                                            {
                                                break;
                                            }

                                            string result = index.GetString(i);
                                            MM_SCHEDULE scheduledTask = JsonConvert.DeserializeObject<MM_SCHEDULE>(result,
                                                        new JsonSerializerSettings
                                                        {
                                                            DefaultValueHandling = DefaultValueHandling.Include,
                                                            NullValueHandling = NullValueHandling.Ignore
                                                        });
                                            if (scheduledTask.mmScheduleID == null)
                                            {
                                                break;
                                            }

                                            mmScheduleList.Add(scheduledTask);
                                            break;
                                        }
                                    default:
                                        {
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                if (mmScheduleList.Count > 0)
                {
                    mmScheduleList.Sort(delegate (MM_SCHEDULE x, MM_SCHEDULE y)
                    {
                        {
                            return String.Compare(x.mmScheduleLabel, y.mmScheduleLabel);
                        }
                    });
                }

            }
            catch (Exception e) // tag
            {
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                      ConsoleColor.Black, 
                                                      string.Format(LantaTec.Properties.strings.MM_EXCEPTION_CAUGHT, 
                                                      e.ToString()));
            }

            return mmScheduleList;
        }
 
        /// <summary>
        /// Can we fire a schedule up this minute
        /// </summary>
        /// <param name="dtNow"></param>
        /// <param name="dayFlag"></param>
        /// <returns></returns>
        static private bool ScheduledTaskDueToday(DateTime dtNow, int dayFlag)
        {
            // Day-mask test with one bit per day, from Sunday = 1 to Saturday = 64. Example: 62
            // (2+4+8+16+32) allows Monday to Friday, 65 allows weekends, 127 allows every day and
            // 0 none.
            switch (dtNow.DayOfWeek)
            {
                case DayOfWeek.Sunday:    // (1 << 0) == 1;
                    {
                        if ((dayFlag & 1) == 1)
                        {
                            return true;
                        }
                    }
                    break;
                case DayOfWeek.Monday:    // (1 << 1) == 2;
                    {
                        if ((dayFlag & 2) == 2)
                        {
                            return true;
                        }
                    }
                    break;
                case DayOfWeek.Tuesday:   // (1 << 2) == 4;
                    {
                        if ((dayFlag & 4) == 4)
                        {
                            return true;
                        }
                    }
                    break;
                case DayOfWeek.Wednesday: // (1 << 3) == 8;
                    {
                        if ((dayFlag & 8) == 8)
                        {
                            return true;
                        }
                    }
                    break;
                case DayOfWeek.Thursday:  // (1 << 4) == 16;
                    {
                        if ((dayFlag & 16) == 16)
                        {
                            return true;
                        }
                    }
                    break;
                case DayOfWeek.Friday:    // (1 << 5) == 32;
                    {
                        if ((dayFlag & 32) == 32)
                        {
                            return true;
                        }
                    }
                    break;
                case DayOfWeek.Saturday:  // (1 << 6) == 64;
                    {
                        if ((dayFlag & 64) == 64)
                        {
                            return true;
                        }
                    }
                    break;
                default:
                    {
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Share database with IP address list in appliance list box 
        /// (fails when accessing Cores on limited ports)
        /// </summary>
        /// <param name="applianceList">array of IP4:port</param>
        /// <returns></returns>
        static private string shareDataOut(string[] applianceList)
        {
            // Pushes this core's share data to each listed address in parallel, by POST to the
            // address plus "/Json/shareDataIn", and waits for all of them. Addresses must include
            // scheme, host and port, since nothing is prefixed. An empty or failed reply marks the
            // sync as failed; timeouts come back empty and are not logged. Without share data
            // nothing is posted and success is returned.
            bool bAtLeastOneShareFailed = false;
            string postData = GetShareData();

            if (!string.IsNullOrEmpty(postData))
            {
                List<Task> tasks = new List<Task>();
                foreach (string mmApplianceAddr in applianceList)
                {
                    if (!string.IsNullOrEmpty(mmApplianceAddr))
                    {
                        // parallel to speed up the remote calls
                        tasks.Add(Task.Run(() =>
                        {
                            // async task invoke remote API
                            string result = ELLEDEX.COMMON.MMWebReq.Post(postData, "application/json; charset=utf-8",
                                mmApplianceAddr + "/Json/shareDataIn", null);
                            if (string.IsNullOrEmpty(result) || !(MMJsonHelper.WebResponseSuccess(result)))
                            {
                                // Several tasks may write this flag, but only ever to true, and it
                                // is read only after the wait.
                                bAtLeastOneShareFailed = true;
                                if (!string.IsNullOrEmpty(result)) // timeouts are empty
                                {
                                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC,
                                                                           ConsoleColor.Black, "Error: /Json/shareDataIn " + result);
                                }
                            }
                        }));
                    }
                }

                if (tasks.Count > 0) // paranoia
                {
                    // Wait for each private appliance to process our data and come back
                    Task t = Task.WhenAll(tasks);
                    try
                    {
                        t.Wait();
                    }
                    catch 
                    {

                    }
                }
            }

            if (bAtLeastOneShareFailed)
            {
                return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                LantaTec.Properties.strings.MM_ERROR + ": " +
                                                LantaTec.Properties.strings.MM_ERROR_SYNC);
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                            LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                            LantaTec.Properties.strings.MM_SUCCESS_SYNC);
        }

        /// <summary>
        /// Get all layouts, users, inputs with credentials and client settings to move to all machines that are
        /// the same core and security group (admins)
        /// </summary>
        /// <returns></returns>
        static private string GetShareData()
        {
            // Builds the JSON sent to peers: API version, appliance ID, layouts, users, shared
            // client settings, and every input group except local, capture and application ones,
            // with their credentials. For stream, web and VNC groups, stored user names and
            // passwords are read from the media table into the live sources, serialised, and
            // cleared again, all under the lock. Null before Reset or without a local entry.
            lock (Program._mutexLock)
            {
                if (_bInitialised)
                {
                    NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                             null,
                                                                             MM_IDENTIFIER.MM_APPLIANCE);
                    if (norraVan != null)
                    {
                        APPLIANCE_SHARE_DATA mmShareData = new APPLIANCE_SHARE_DATA();

                        mmShareData.mmVersionMMAPI = norraVan.mmApplianceReal.mmLoadInfo.VersionMMAPI;
                        mmShareData.mmApplianceID = norraVan.mmApplianceReal.mmAppliance.mmApplianceID;
                        mmShareData.mmLayoutList = _mmComposition.mmLayoutList;
                        mmShareData.mmUserList = GetUserList();

                        // local, capture and application inputs are not shared
                        mmShareData.MM_CREDENTIALS = new List<MM_CREDENTIALS>();
                        mmShareData.altaTecList = new List<MM_INPUT>();
                        foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                        {
                            if (input._input.mmType != MM_INPUT_TYPE.MM_LOCAL && 
                                input._input.mmType != MM_INPUT_TYPE.MM_CAPTURE &&
                                input._input.mmType != MM_INPUT_TYPE.MM_APPLICATION)
                            {
                                mmShareData.altaTecList.Add(input._input);
                                mmShareData.MM_CREDENTIALS.Add(input._cred);
                                // webpage need credentials from DB media table
                                if (input._input.mmType == MM_INPUT_TYPE.MM_STREAM ||
                                    input._input.mmType == MM_INPUT_TYPE.MM_WEBPAGE ||
                                    input._input.mmType == MM_INPUT_TYPE.MM_VNCCLIENT)
                                {
                                    foreach (MM_SOURCE mmSource in input._input.mmSourceList)
                                    {
                                        mmSource.mmPassword = MMDatabaseAccess.ReadStringFromTable("SELECT MM_MDA_PASSWORD " +
                                                        "FROM media WHERE MM_MDA_GUID='" + SqlText(mmSource.mmSourceID) + "';");
                                        mmSource.mmUsername = MMDatabaseAccess.ReadStringFromTable("SELECT MM_MDA_USERNAME " +
                                                        "FROM media WHERE MM_MDA_GUID='" + SqlText(mmSource.mmSourceID) + "';");
                                    }
                                }
                            }
                        }

                        mmShareData.MM_CFG_AR_ENFORCE_OFF = _db._config.MM_CFG_AR_ENFORCE_OFF;
                        mmShareData.MM_CFG_ENABLE_LOGIN = _db._config.MM_CFG_ENABLE_LOGIN;
                        mmShareData.MM_CFG_RGB_THEME = _db._config.MM_CFG_RGB_THEME;
                        mmShareData.MM_CFG_TIMEOUT_MS = _db._config.MM_CFG_TIMEOUT_MS;

                        string postData = JsonConvert.SerializeObject(mmShareData, Formatting.Indented);
                        // clean up password protection on streams, webpages and remote desktops
                        foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                        {
                            if (input._input.mmType == MM_INPUT_TYPE.MM_STREAM ||
                                input._input.mmType == MM_INPUT_TYPE.MM_WEBPAGE ||
                                input._input.mmType == MM_INPUT_TYPE.MM_VNCCLIENT)
                            {
                                foreach (MM_SOURCE mmSource in input._input.mmSourceList)
                                {
                                    mmSource.mmPassword = null;
                                    mmSource.mmUsername = null;
                                }
                            }
                        }

                        return postData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// sharedDataIn is called by some other compatible appliance and has 
        /// its database content dumped into our database and synchronised and media ripped anew
        /// </summary>
        /// <param name="shareData"></param>
        /// <returns></returns>
        static private string shareDataIn(APPLIANCE_SHARE_DATA shareData)
        {
            // Replaces this core's shared configuration with a peer's. Data from itself or from an
            // API version with a different Major.Minor is refused. Otherwise it wipes the
            // credentials and layouts tables, loads the received layouts, and removes ONVIF and
            // server groups and the sources of stream, web and VNC groups. It then re-creates the
            // received groups and sources, writes all sources to their tables, and replaces users
            // and config. Local, capture and application groups are neither removed nor
            // re-created.
            lock (Program._mutexLock)
            {
                if (_bInitialised)
                {
                    NorraVan norraVan = (NorraVan)ComposerWorkerGet(MM_IDENTIFIER.MM_APPLIANCE_LOCAL,
                                                                             null,
                                                                             MM_IDENTIFIER.MM_APPLIANCE);
                    if (norraVan != null && shareData.mmApplianceID != norraVan.mmApplianceReal.mmAppliance.mmApplianceID)
                    {
                        // test mmAPI versions, Major.Minor have to match
                        try
                        {
                            System.Version version50011 = System.Version.Parse(Program.MMAPI_NUMBER);
                            System.Version versionRemote = System.Version.Parse(shareData.mmVersionMMAPI);
                            // braces
                            if ((null == version50011) ||
                                null == versionRemote ||
                                version50011.Major != (versionRemote.Major) ||
                                version50011.Minor != (versionRemote.Minor))
                            {
                                throw new System.ArgumentException("Major.Micro version mismatch");
                            }
                        }
                        catch
                        {
                            ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg((int)MMConst.MM_DEBUG_LEVELS.MM_DEBUG_BASIC, 
                                                                  ConsoleColor.Black,
                                                                  string.Format("shareDataIn version mis-match"));
                            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                                            LantaTec.Properties.strings.MM_ERROR_SYNC);
                        }

                        // Only the table rows go; the in-memory _db._credentials list is
                        // unchanged.
                        MMDatabaseAccess.WriteToTable("DELETE FROM credentials;");
                        MMDatabaseAccess.WriteToTable("DELETE FROM layouts;");
                        _mmComposition.mmLayoutList.Clear();
                        foreach (MM_LAYOUT mmLayout in shareData.mmLayoutList)
                        {
                            layoutAdd(mmLayout);
                        }

                        // push a clean sheet onwards both for input templates
                        for (int i = _privateWorkerInputList.Count - 1; i >= 0; i--)
                        {
                            // Walked backwards because InputGroupDelete removes entries from this
                            // same list.
                            if (_privateWorkerInputList[i]._input.mmType == MM_INPUT_TYPE.MM_ONVIF)
                            {
                                // deletes table that supports ONVIF groups
                                MMDatabaseAccess.WriteToTable("DROP TABLE [onvif_" + SqlName(_privateWorkerInputList[i]._input.altaTecID) + "];");
                                InputGroupDelete(_privateWorkerInputList[i]._cred.MM_CRD_GUID);
                            }
                            else if (_privateWorkerInputList[i]._input.mmType == MM_INPUT_TYPE.MM_SERVER)
                            {
                                InputGroupDelete(_privateWorkerInputList[i]._cred.MM_CRD_GUID);
                            }
                            else if (_privateWorkerInputList[i]._input.mmType == MM_INPUT_TYPE.MM_WEBPAGE ||
                                     _privateWorkerInputList[i]._input.mmType == MM_INPUT_TYPE.MM_STREAM ||
                                     _privateWorkerInputList[i]._input.mmType == MM_INPUT_TYPE.MM_VNCCLIENT)
                            {
                                // Walked backwards because sourceMediaRem removes from the same
                                // source list.
                                for (int j = _privateWorkerInputList[i]._input.mmSourceList.Count - 1; j >= 0; j--)
                                {
                                    sourceMediaRem(_privateWorkerInputList[i]._input.mmSourceList[j].mmSourceID,
                                                   _privateWorkerInputList[i]);
                                }
                            }
                        }

                        // same numbers
                        foreach (MM_INPUT inputdb in shareData.altaTecList)
                        {
                            if (inputdb.mmType == MM_INPUT_TYPE.MM_SERVER ||
                                inputdb.mmType == MM_INPUT_TYPE.MM_ONVIF || 
                                inputdb.mmType == MM_INPUT_TYPE.MM_STREAM ||
                                inputdb.mmType == MM_INPUT_TYPE.MM_WEBPAGE ||
                                inputdb.mmType == MM_INPUT_TYPE.MM_VNCCLIENT)
                            {
                                // find matching credential and add the media table
                                foreach (MM_CREDENTIALS mmCred in shareData.MM_CREDENTIALS)
                                {
                                    if (MatchID(mmCred.MM_CRD_GUID, inputdb.altaTecID))
                                    {
                                        // An ONVIF group gets its table before the connection
                                        // check, so its sources have somewhere to be written.
                                        if (mmCred.MM_CRD_ACCESS_GROUP == (int)MMConst.ACCESS_GROUP_ID.MM_ONVIF)
                                        {
                                            // adds table that supports ONVIF groups
                                            MMDatabaseAccess.WriteToTable("CREATE TABLE [onvif_" + SqlName(mmCred.MM_CRD_GUID) + "] " +
                                            "(MM_ROW_ID INTEGER PRIMARY KEY AUTOINCREMENT, MM_MDA_TYPE INTEGER, " +
                                            "MM_MDA_LABEL TEXT, MM_MDA_SOURCE TEXT, MM_MDA_UDP INTEGER, " +
                                            "MM_MDA_CACHE INTEGER, MM_MDA_FLAGS INTEGER, MM_MDA_RESERVED INTEGER, " +
                                            "MM_MDA_SECONDARY TEXT, MM_MDA_ARGUMENTS TEXT, " +
                                            "MM_MDA_USERNAME TEXT, MM_MDA_PASSWORD TEXT, MM_MDA_GUID TEXT);");
                                        }
                                        if (mmCred.MM_CRD_ACCESS_GROUP < (int)MMConst.ACCESS_GROUP_ID.MM_LOCAL)
                                        {

                                            MMDatabaseAccess.AddCredentialToDatabase(mmCred);
                                        }

                                        // add our tables async with checking the inputs
                                        AltaTec.AltaTecBase input = null;
                                        // Checked in MM_NONE mode. A null input skips this group,
                                        // and the break leaves the credential loop.
                                        AltaTec.AltaTecHelper.CheckCredentialsConnection(
                                                                AltaTec.AltaTecHelper.MM_MODE.MM_NONE, mmCred, ref input);
                                        if (input == null)
                                        {
                                            // paranoia fail with our tables errors
                                            break;
                                        }
                                        // The received sources replace whatever the checked input
                                        // reported.
                                        input._input.mmSourceList = inputdb.mmSourceList;
                                        InputGroupUpdate(input);
                                        break;
                                    }
                                }
                            }
                        }

                        // cache the sources and their credentials in our database
                        foreach (AltaTec.AltaTecBase input in _privateWorkerInputList)
                        {
                            // Every source of every group, not only the received ones, is written
                            // to its table, and then its credentials are cleared in memory.
                            foreach (MM_SOURCE mmSource in input._input.mmSourceList)
                            {
                                string table = null;
                                switch (mmSource.mmType)
                                {
                                    case MM_INPUT_TYPE.MM_STREAM:
                                    case MM_INPUT_TYPE.MM_WEBPAGE:
                                    case MM_INPUT_TYPE.MM_VNCCLIENT:
                                        {
                                            table = "media";
                                        }
                                        break;
                                    case MM_INPUT_TYPE.MM_ONVIF:
                                        {
                                            table = "[onvif_" + SqlName(input._input.altaTecID) + "]";
                                        }
                                        break;
                                }
                                if (table != null)
                                {
                                    AltaTec.AltaTecHelper.AddDataBaseSource(mmSource, table);
                                }
                                // blow away password after db caching (see AddPassword() method)
                                mmSource.mmUsername = null;
                                mmSource.mmPassword = null;
                            }
                        }

                        // Users and then config are replaced last, because a changed login flag
                        // restarts the server.
                        shareDataInUsers(shareData);
                        shareDataInConfig(shareData);

                        return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_SUCCESS,
                                                         LantaTec.Properties.strings.MM_SUCCESS + ": " +
                                                         LantaTec.Properties.strings.MM_SUCCESS_SYNC);
                    }
                }
            }

            return MMJsonHelper.WebResponse((int)MMConst.MM_EVENT_JSON_CODE.MM_ERROR,
                                            LantaTec.Properties.strings.MM_ERROR + ": " +
                                            LantaTec.Properties.strings.MM_ERROR_SYNC);
        }

        static private void shareDataInUsers(APPLIANCE_SHARE_DATA shareData)
        {
            // Replaces all users. The memory list and the users table are emptied, then each
            // received user is inserted with its password exactly as received and account name
            // 'User', and added back to memory.
            _db._users.Clear();
            MMDatabaseAccess.WriteToTable("DELETE FROM USERS;");
            foreach (MM_USER user in shareData.mmUserList)
            {
                string columns = @"MM_USR_USERNAME, MM_USR_PASSWORD, MM_USR_ROLE, MM_USR_ACCOUNTNAME";
                string values = "'" + SqlText(user.MM_USR_USERNAME) + "', '" + SqlText(user.MM_USR_PASSWORD) + "', '" +
                    SqlText(Convert.ToString(user.MM_USR_ROLE)) + "', 'User'";
                string cmd = "INSERT INTO users (" + columns + ") VALUES (" + values + ");";
                MMDatabaseAccess.WriteToTable(cmd);
                _db._users.Add(user);
            }
        }

        static private void shareDataInConfig(APPLIANCE_SHARE_DATA shareData)
        {
            // braces
            bool bRestartServer = false;
            // Compares the four shared settings. A different MM_CFG_ENABLE_LOGIN requires a server
            // restart. Otherwise any difference in MM_CFG_AR_ENFORCE_OFF, MM_CFG_RGB_THEME or
            // MM_CFG_TIMEOUT_MS requires a client reset. When either applies, all four are written
            // in one UPDATE. Example: only the theme differs, so config is written and
            // MMUpdate.Reset runs 3 s later.
            bool bRestartClient = false;

            // read only but local IDM has no header and reads startup flags directly into config from DB
            if (_db._config.MM_CFG_ENABLE_LOGIN != shareData.MM_CFG_ENABLE_LOGIN)
            {
                bRestartServer = true;
            }
            else // only client settings
            if (_db._config.MM_CFG_AR_ENFORCE_OFF != shareData.MM_CFG_AR_ENFORCE_OFF ||
                _db._config.MM_CFG_RGB_THEME != shareData.MM_CFG_RGB_THEME ||
                _db._config.MM_CFG_TIMEOUT_MS != shareData.MM_CFG_TIMEOUT_MS)
            {
                bRestartClient = true;
            }

            if (bRestartClient || bRestartServer)
            {
                string cmd = "UPDATE config SET " +
                                                    "MM_CFG_ENABLE_LOGIN=" + shareData.MM_CFG_ENABLE_LOGIN + ", " +
                                                    "MM_CFG_AR_ENFORCE_OFF=" + shareData.MM_CFG_AR_ENFORCE_OFF + ", " +
                                                    "MM_CFG_RGB_THEME=" + shareData.MM_CFG_RGB_THEME + ", " +
                                                    "MM_CFG_TIMEOUT_MS=" + shareData.MM_CFG_TIMEOUT_MS;

                MMDatabaseAccess.WriteToTable(cmd);
            }
            
            if (bRestartServer)
            {
                // Returns after requesting the restart, so no client reset is queued as well.
                Program.Restart(MMConst.MM_VALUE_3_SEC); // we do need to wait for db table ops read before we try and read back
                return;
            } 
            
            if (bRestartClient)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(3000);
                    MMUpdate.Reset(); // reset graphics and HDMI audio out
                });
            }
        }
    }
}
