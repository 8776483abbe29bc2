using System;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Security;
using System.Windows;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

using System.Collections.Concurrent;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

using ELLEDEX.COMMON;

namespace ZalmeRex
{
    /// <summary>
    /// One instance serves one region index; it owns the reader thread, the layout fetched for that
    /// region and the per-command sequence caches, and shares its lock object with the caller.
    /// </summary>
    class NxScreenClient
    {
        #region Data members 

        /// <summary>
        /// Source of the active layout (GetActiveLayout) and the target of DCReviewRegion and
        /// ReviewAllRegions once a command has changed the layout.
        /// </summary>
        private NxDesktop _NxDesktopClass;

        // 703 CMD mode
        private string _RuntimeId;

        // Connection management
        private Thread _TransactionsThread;
        /// <summary>
        /// Run flag for the reader loop. It is set only by StartReceivingNotifications and cleared
        /// by the EXIT operation, by StopReceivingNotificaitions, by the lost-socket check and by
        /// the reader's finally block.
        /// </summary>
        private bool _ReceiveSocketEvents;
        // Shared lock guarding message handling, the DC layout and socket teardown.
        private readonly object _SyncLock;

        #endregion Data members

        // NX and BBUS communication stuff
        // Region number
        int _regionIndex;

        #region 703 CMD 

        // Handle cmd 703 mode
        private const int OP_703_EXIT = 0;
        /// <summary>
        /// Values of tran.videowalldc.operation. Any other value matches no case in HandleMessage,
        /// so it is only logged. The speed case jumps with goto case 11, so
        /// OP_703_ITEM_PLAY_POSITION must keep the value 11.
        /// </summary>
        private const int OP_703_SCREEN_IDENTIFY = 1;
        private const int OP_703_START_CONTROL = 2;
        private const int OP_703_STOP_CONTROL = 3;
        private const int OP_703_ITEM_WINDOW = 4;
        private const int OP_703_ITEM_ADD = 6;
        private const int OP_703_ITEM_REM = 7;
        private const int OP_703_ITEM_UPDATE = 8;
        private const int OP_703_ITEM_PLAY_POSITION = 11;
        private const int OP_703_ITEM_PLAY_PAUSE = 12;
        private const int OP_703_ITEM_PLAY_SPEED = 13;
        private const int OP_703_MEDIA_UPDATE = 16;

        /// <summary>
        /// Refilled by reference from GetActiveLayout on each accepted videowallControl message.
        /// Every item-changing case edits it in place and then hands it to DCReviewRegion. It stays
        /// null until the first successful fetch, and EXIT and IDENTIFY do not read it.
        /// </summary>
        private ELLEDEX.COMMON.nxLayout _DCLayout = null;
        /// <summary>
        /// Cap for the geometry cache. Adding to a full list drops entries from index 0, which
        /// holds the oldest insertion, so the list holds the last five valid geometries in arrival
        /// order, not in sequence order.
        /// </summary>
        private const int _GeoListLength = 5;
        private List<_ItemGeometry> _itemGeometryList = new List<_ItemGeometry>();

        /// <summary>
        /// Highest geometry-update sequence accepted so far. START_CONTROL resets it to zero, after
        /// which any sequence passes CheckCmdSequence.
        /// </summary>
        UInt32 _703_Item_Update_Cmd_Sequence = 0;

        /// <summary>
        /// Cap for the window-role cache; eviction works the same way as for geometry.
        /// </summary>
        private const int _WinListLength = 5;
        private List<_ItemWindow> _itemWindowList = new List<_ItemWindow>();

        /// <summary>
        /// Highest window-role sequence accepted; START_CONTROL resets it to zero.
        /// </summary>
        UInt32 _703_Window_Cmd_Sequence = 0;
       
        /// <summary>
        /// Cap for the play-position cache, which PLAY_PAUSE and PLAY_POSITION both feed.
        /// </summary>
        private const int _PosListLength = 5;
        private List<_ItemPlayPosition> _itemPositionList = new List<_ItemPlayPosition>();

        /// <summary>
        /// Play-pause and play-position commands share this counter, so a pause and a seek are
        /// ordered against each other as well as among themselves.
        /// </summary>
        UInt32 _703_Position_Cmd_Sequence = 0;

        /// <summary>
        /// Last play position as a string. It starts at Program._startTimeDefault, is reset to that
        /// default by the MAXLONG position, and is copied into each item's startTime.
        /// </summary>
        private string _position;
        /// <summary>
        /// Play state given to newly added items. PLAY_PAUSE changes it, and the position replays
        /// can overwrite it.
        /// </summary>
        private bool _playing = true;
        // must be 1.0 initially
        private float _speed = 1.0f;

        #endregion 703 CMD

        #region Constructor

        /// <summary>
        /// The lock object comes from the caller, so anything else holding the same object is
        /// serialised against message handling and socket teardown.
        /// </summary>
        public NxScreenClient(NxDesktop nxDesktop, int regionIndex, object syncLock)
        {
            // The default start time also seeds _position, so items added before any position
            // command get the same value through both paths.
            _position = Program._startTimeDefault;

            // The index selects this region in Program._mmAppliance.mmRegionList; it is used for
            // the message filter, the layout fetch, the identify label and the socket query
            // string.
            _regionIndex = regionIndex;
            _NxDesktopClass = nxDesktop;

            // 703 CMD mode
            _RuntimeId = MakeUuid();

            // Stays false until StartReceivingNotifications, so IsActive reports false for a newly
            // built client.
            _ReceiveSocketEvents = false;
            _SyncLock = syncLock;
        }

        #endregion Constructor

        #region Helpers
        /// <summary>
        /// Guid.ToString() gives the hyphenated 36-character form, and the braces are added around
        /// it. This is the same braced shape used for the appliance and region ids elsewhere in the
        /// file; the result is sent as the runtime guid in the query and in the legacy header.
        /// </summary>
        private string MakeUuid()
        {
            Guid gd = Guid.NewGuid();

            // return guid including the brackets
            return "{" + gd + "}";
        }

        // build a URI for large/variable content accessed via GET/POST/etc. addressable content
        private System.Uri MakeUri(string path, string query, string scheme)
        {
            // Host and port come from Program._cred. The query is passed without a leading '?',
            // which UriBuilder adds itself; the only callers pass the "wss" scheme.
            UriBuilder uriBuilder = new UriBuilder();
            uriBuilder.Port = Program._cred.MM_CRD_PORT_ACCESS;
            uriBuilder.Scheme = scheme;
            uriBuilder.Host = Program._cred.MM_CRD_IPV4_ADDRESS;
            uriBuilder.Path = path;
            uriBuilder.Query = query;

            // The query is already URL-safe text here; the braces in the guids are left for
            // UriBuilder to handle when the Uri is formed.
            return uriBuilder.Uri;
        }

        // Turn a JSON text string into a JToken tran (or return null )
        private JToken readTransaction(string content)
        {
            // Parse the text string into a JObject
            JObject jObj = JObject.Parse(content);

            // pull out the tran portion
            return jObj["tran"];
        }

        /// <summary>
        /// Called only by START_CONTROL. Clearing both the counters and the caches means earlier
        /// commands from a previous control session cannot be replayed into the new one.
        /// </summary>
        private void resetCmdSequenceLists()
        {
            _703_Item_Update_Cmd_Sequence = 0;
            _itemGeometryList.Clear();

            _703_Window_Cmd_Sequence = 0;
            _itemWindowList.Clear();

            _703_Position_Cmd_Sequence = 0;
            _itemPositionList.Clear();
        }

        /// <summary>
        /// Example: the list holds sequences 3,4,5,6,7; adding 8 first removes the entry for 3,
        /// then appends 8, giving 4,5,6,7,8.
        /// </summary>
        private void addValidWindowItemTo5CachedList(string id, string role, UInt32 iSequence)
        {
            while (_itemWindowList.Count >= _WinListLength) _itemWindowList.RemoveAt(0);

            // Only roles "0" and "1" reach this point, so the cache never holds other roles.
            _ItemWindow item = new _ItemWindow();
            item.id = id;
            item.role = role;
            item.sequence = iSequence;

            _itemWindowList.Add(item);
        }

        /// <summary>
        /// Called only from TranslateDCItemGeometry after parsing has succeeded, so every cached
        /// rectangle has non-zero width and height.
        /// </summary>
        private void addValidGeometryItemTo5CachedList(string id, float top, float left, float right, float bottom, UInt32 iSequence)
        {
            while (_itemGeometryList.Count >= _GeoListLength) _itemGeometryList.RemoveAt(0);

            // The rectangle is stored as edges (top, left, right, bottom), already converted from
            // x, y, width and height.
            _ItemGeometry item = new _ItemGeometry();

            item.id = id;
            item.top = top;
            item.left = left;
            item.right = right;
            item.bottom = bottom;
            item.sequence = iSequence;

            _itemGeometryList.Add(item);
        }

        /// <summary>
        /// Stores the position and play state together, so a replay restores both as they were when
        /// that command arrived.
        /// </summary>
        private void addValidPositionTo5CachedList(string position, bool playing, UInt32 iSequence)
        {
            while (_itemPositionList.Count >= _PosListLength) _itemPositionList.RemoveAt(0);

            _ItemPlayPosition item = new _ItemPlayPosition();
            item.position = position;
            item.playing = playing;
            item.sequence = iSequence;

            _itemPositionList.Add(item);
        }

        // Respond to messages received on RENNEDEX io channel.
        private void HandleMessage(object sender, MessageEventArgs e)
        {
            // Every message is handled under the shared lock, so changes to _DCLayout and the
            // caches never interleave with socket teardown in ThreadWebSocketReader.
            lock (_SyncLock)
            {
                // Errors caused by non-conforming values are reported but can't stop the thread.
                try
                {
                    // Handle text and binary versions, flip to appropriate encoding. 
                    string jsonString = "";
                    // Any other frame leaves the string empty; parsing it throws, and the frame is
                    // logged by the generic catch and dropped.
                    if (e.IsText == true)
                    {
                        jsonString = e.Data;
                    }
                    else if (e.IsBinary == true)
                    {
                        // Binary frames are decoded as UTF-8 so both frame types go through the
                        // same JSON path.
                        jsonString = Encoding.UTF8.GetString(e.RawData);
                    }

                    // Parse up to the tran structure 

                    JToken jtran = readTransaction(jsonString);
                    // JObject.Parse throws on malformed text, which lands in the catch below; a
                    // valid object with no "tran" key gives null here and is dropped silently.
                    if (jtran == null)
                    {
                        // Not enough header fields present to accept and act on this packet, discard it. 
                        return;
                    }

                    // A tran without a "command" field throws here and is logged by the catch.
                    // Messages with any other command are parsed but ignored.
                    if (string.Equals(jtran["command"].ToString(), "videowallControl", StringComparison.OrdinalIgnoreCase))
                    {
                        // Deserialise explicitly into the desired type
                        ELLEDEX.COMMON.VideoWallDC e703 = JsonConvert.DeserializeObject<ELLEDEX.COMMON.VideoWallDC>(jsonString);

                        // Discard messages intended for other regions and appliances.
                        if (!string.Equals(e703.tran.videowalldc.videowallGuid, "{" + Program._mmAppliance.mmApplianceID + "}", StringComparison.OrdinalIgnoreCase)
                            || !string.Equals(e703.tran.videowalldc.instanceGuid, "{" + Program._mmAppliance.mmRegionList[_regionIndex].mmRegionID + "}", StringComparison.OrdinalIgnoreCase)
                            ) return;

                        // Fetch the active layout for this region.
                        if (!_NxDesktopClass.GetActiveLayout("{" + Program._mmAppliance.mmRegionList[_regionIndex].mmRegionID + "}", ref _DCLayout))
                        {
                            // When no layout is available only EXIT and IDENTIFY continue, because
                            // every other case reads _DCLayout.items.
                            if (e703.tran.videowalldc.operation != OP_703_EXIT && e703.tran.videowalldc.operation != OP_703_SCREEN_IDENTIFY)
                            {
                                // Red marks this as an error condition in the debug output;
                                // nothing else is changed before returning.
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Red, "\t>> DC Mode _DCLayout == null");

                                // If we were not able to get a layout relevant, reject the command...we
                                // probably won't be able to use it, except for EXIT and IDENTIFY which always apply
                                return;
                            }
                        }

                        // The index is logged one-based, so region 0 appears as 1.
                        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.DarkYellow,
                        "\t>> DC Mode index {0} guid {1} op {2} role {3} sequence {4}",
                        _regionIndex + 1,
                        e703.tran.videowalldc.instanceGuid,
                        e703.tran.videowalldc.operation,
                        e703.tran.videowalldc.cmd.role,
                        e703.tran.videowalldc.cmd.sequence);

                        // Convert string values to numerical equivalents for use in checking the sequence
                        // Note that no reasonable sequence can exist with an unparsible number, so just
                        // use zero so we can remain consistent.
                        UInt32 iSequence = 0;
                        // TryParse leaves 0 on failure. Example: "abc" becomes 0, which is below
                        // any counter already above zero and so triggers a cache replay instead of
                        // a direct apply.
                        UInt32.TryParse(e703.tran.videowalldc.cmd.sequence, out iSequence);

                        // Cases that end in return skip any later layout review; cases that end in
                        // break fall through to the catch-free exit of the lock.
                        switch (e703.tran.videowalldc.operation)
                        {
                            // Clearing the run flag makes the reader loop stop at its next
                            // five-second check and close the socket; clearing Program._restart is
                            // read elsewhere.
                            case OP_703_EXIT:
                                // Is fired by the server to coordinate client exit.
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> EXIT");
                                // Written before the flag is dropped, so whatever checks
                                // Program._restart after the reader ends sees the exit request.
                                Program._restart = false;
                                _ReceiveSocketEvents = false; // close websocket
                                break;

                            // Comes when a DC layout appears, a region is newly mapped, and other reasons
                            case OP_703_SCREEN_IDENTIFY:
                                // The identify request runs whether or not a layout was found.
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> IDENTIFY");

                                // The label carries the bare region id, without braces, and is
                                // sent as serialised JSON in mmResult.
                                ELLEDEX.COMMON.MM_LABEL region = new ELLEDEX.COMMON.MM_LABEL();
                                region.mmRegionLabel = Program._mmAppliance.mmRegionList[_regionIndex].mmRegionID;

                                // Sending this message to Core allows it to find the right .host value.
                                // We don't get the answer here but Core tracks them. 
                                MMmvx.ApplianceBridgeNonBlocking(new ELLEDEX.COMMON.MM_MESSAGE
                                {
                                    mmStatus = (int)NxClientStates.DESKTEST_IDENTIFY,
                                    mmMessage = Program._mmAppliance.mmApplianceID,
                                    mmResult = JsonConvert.SerializeObject(region)
                                },
                           Program._coreAddress, Program._cred.MM_CRD_INT_1);
                                // No layout change or review follows an identify.
                                break;

                            // A new control session starts with empty caches and zeroed counters,
                            // so its first commands are accepted whatever their sequence numbers.
                            case OP_703_START_CONTROL:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> START 703");

                                // The layout itself is not reset; only the sequence bookkeeping
                                // is.
                                resetCmdSequenceLists();

                                break;

                            // Only logs; the layout and the caches keep their current state.
                            case OP_703_STOP_CONTROL:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> STOP 703");
                                break;

                            // Role "0" sets zoomed 2 on the named item, role "1" sets zoomed 1,
                            // and an empty uuid clears zoomed on every item.
                            case OP_703_ITEM_WINDOW:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> CHANGE Item ROLE {0} uuid {1}",
                                    e703.tran.videowalldc.cmd.role, e703.tran.videowalldc.cmd.uuid);

                                // Only roles 0 (full screen) and 1 (zoom) are handled.
                                if (e703.tran.videowalldc.cmd.role != "0" && e703.tran.videowalldc.cmd.role != "1")
                                {
                                    // We only recognise one window focused at a time: FULL SCREEN and ZOOM
                                    // Don't revert to the windowed layout, we don't know it.
                                    // DC_MODE_07
                                    break;
                                }

                                // DC_MODE_07b
                                addValidWindowItemTo5CachedList(e703.tran.videowalldc.cmd.uuid, e703.tran.videowalldc.cmd.role, iSequence);

                                // A command older than the last accepted one is still cached, then
                                // the cache is sorted and walked so the loop leaves the uuid and
                                // role of the highest sequence. Example: 10 accepted, then 7
                                // arrives; sorted 7,10, so the values of 10 are kept and the
                                // counter stays 10.
                                if (!CheckCmdSequence(ref _703_Window_Cmd_Sequence, iSequence))
                                {
                                    // The comparison is only on sequence numbers; entries with
                                    // equal sequences keep no guaranteed relative order, since
                                    // List.Sort is not stable.
                                    _itemWindowList.Sort(delegate(_ItemWindow x, _ItemWindow y)
                                    {
                                        return x.sequence.CompareTo(y.sequence);
                                    });

                                    // Only the last pass matters, because each pass overwrites the
                                    // same two command fields.
                                    for (int i = 0; i < _itemWindowList.Count; ++i)
                                    {
                                        // DC_MODE_07D
                                        e703.tran.videowalldc.cmd.uuid = _itemWindowList[i].id;
                                        e703.tran.videowalldc.cmd.role = _itemWindowList[i].role;
                                    }
                                }

                                // The empty-uuid test is made after any replay, so a replayed
                                // entry with an empty uuid also clears all zoom.
                                if (e703.tran.videowalldc.cmd.uuid == "")
                                {
                                    // DC_MODE_07E
                                    // Clear the property across all items
                                    for (int i = 0; i < _DCLayout.items.Count; ++i)
                                    {
                                        // Zero is the non-zoomed value that both role branches
                                        // give to every item other than the target.
                                        _DCLayout.items[i].zoomed = 0;
                                    }
                                }
                                else if (e703.tran.videowalldc.cmd.role == "0")
                                {
                                    // DC_MODE_07F
                                    for (int i = 0; i < _DCLayout.items.Count; ++i)
                                    {
                                        // Ids compare case-insensitively, matching how guids are
                                        // compared elsewhere in the handler.
                                        if (string.Equals(_DCLayout.items[i].id,
                                            e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Role "0" marks the matched item with zoomed 2 and
                                            // resets all others to 0, so at most one item holds a
                                            // role value at a time.
                                            _DCLayout.items[i].zoomed = 2;
                                        }
                                        else
                                        {
                                            _DCLayout.items[i].zoomed = 0;
                                        }
                                    }
                                }
                                else if (e703.tran.videowalldc.cmd.role == "1")
                                {
                                    // DC_MODE_07G
                                    for (int i = 0; i < _DCLayout.items.Count; ++i)
                                    {
                                        // Same sweep as role "0", but the matched item gets zoomed
                                        // 1.
                                        if (string.Equals(_DCLayout.items[i].id,
                                            e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Role "1" gives the matched item zoomed 1; the else
                                            // branch below clears the rest.
                                            _DCLayout.items[i].zoomed = 1;
                                        }
                                        else
                                        {
                                            _DCLayout.items[i].zoomed = 0;
                                        }
                                    }
                                }

                                // DC_MODE_07H
                                _NxDesktopClass.DCReviewRegion(_DCLayout);
                                // The region is reviewed for every accepted window command,
                                // including a replay and a clear.
                                break;

                            // The new item is appended to the layout before its geometry is
                            // parsed; the region is reviewed only when that geometry is valid.
                            case OP_703_ITEM_ADD:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> ++Add Layout Item uuid {0} resource {1} geometry {2} ",
                                    e703.tran.videowalldc.cmd.uuid, e703.tran.videowalldc.cmd.resource, e703.tran.videowalldc.cmd.geometry);

                                // Protect against multiple add events when remote standby/resume has occurred.
                                // Adding multiple windows can overlay the real ones.
                                for (int k = 0; k < _DCLayout.items.Count; ++k)
                                {
                                    // A uuid already in the layout ends the whole handler with
                                    // return, so a repeated add neither changes the item nor
                                    // triggers a review.
                                    if (string.Equals(_DCLayout.items[k].id,
                                        e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // DC_MODE_13
                                        return;
                                    }
                                }

                                // make a new item and set uuid
                                ELLEDEX.COMMON.nxItem pitem = new ELLEDEX.COMMON.nxItem();

                                // Adding different sources: resources already in braces are web pages,
                                // others get the braces added.
                                if (e703.tran.videowalldc.cmd.resource[0] == '{')
                                {
                                    // A null or empty resource makes the index check above throw,
                                    // so the add is abandoned before the item joins the layout.
                                    pitem.resourceId = e703.tran.videowalldc.cmd.resource;
                                    // Braced resources are kept as given and flagged as web pages,
                                    // which later makes PLAY_PAUSE reject commands for this
                                    // layout.
                                    pitem.webPage = true;
                                }
                                else
                                {
                                    // DC_MODE_12
                                    pitem.resourceId = "{" + e703.tran.videowalldc.cmd.resource + "}";
                                }

                                // Parse zoom info directly from the command if it's available
                                // 
                                if (!string.IsNullOrEmpty(e703.tran.videowalldc.cmd.zoomRect))
                                {
                                    // The result is not checked; an unparsable zoomRect leaves the
                                    // zoom fields at whatever the new item holds by default.
                                    parseGeometryZoom(e703.tran.videowalldc.cmd.zoomRect, pitem);
                                }

                                // set other properties
                                pitem.speed = 1;
                                // New items always start unzoomed at normal speed; the current
                                // _playing and the default start time are applied next.
                                pitem.zoomed = 0;
                                pitem.playing = _playing;
                                // The id must be set before TranslateDCItemGeometry, which caches
                                // the geometry under item.id.
                                pitem.id = e703.tran.videowalldc.cmd.uuid;
                                // Uses the default start time, not the current _position, so a new
                                // item does not inherit the last seek.
                                pitem.startTime = Program._startTimeDefault;

                                // DC_MODE_10
                                // add this to the list
                                _DCLayout.items.Add(pitem);

                                // Parse geometry from its string representation to floats
                                // 
                                // DC_MODE_11
                                if (!TranslateDCItemGeometry(e703.tran.videowalldc.cmd.geometry, pitem, iSequence))
                                {
                                    // Invalid geometry leaves the item already added to the
                                    // layout, but no review is triggered for this command.
                                    break;
                                }
                                else
                                {
                                    // DC_MODE_11B
                                    _NxDesktopClass.DCReviewRegion(_DCLayout);
                                }
                                // On success the new geometry is also cached for the geometry
                                // sequence replay.
                                break;

                            // Removal ignores sequence numbers; each item matching the uuid is
                            // removed and the region reviewed right after.
                            case OP_703_ITEM_REM:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> --Rem Layout Item uuid {0} ",
                                    e703.tran.videowalldc.cmd.uuid);

                                // Successful operation ends in DC_MODE_08
                                for (int i = 0; i < _DCLayout.items.Count; ++i)
                                {
                                    // The comparison is case-insensitive, as in the add check, so
                                    // an id added in one case is removed by the other.
                                    if (string.Equals(_DCLayout.items[i].id,
                                        e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Remove is passed the item object itself, which
                                        // List.Remove finds by reference and deletes at its first
                                        // occurrence.
                                        _DCLayout.items.Remove(_DCLayout.items[i]);

                                        // DC_MODE_08
                                        _NxDesktopClass.DCReviewRegion(_DCLayout);
                                    }
                                }
                                // An unknown uuid leaves the layout untouched and triggers no
                                // review.
                                break;

                            // Update an item's geometry, dewarp, zoom or rotation, selected by role.
                            case OP_703_ITEM_UPDATE:
                                // Role values select what the command's value changes; roles not
                                // tested below are only logged.
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black,
                                    "\t\t>>>> -+Update Layout Item uuid {0} value {1} role{2}",
                                    e703.tran.videowalldc.cmd.uuid, e703.tran.videowalldc.cmd.value, e703.tran.videowalldc.cmd.role);

                                // The new rectangle is written into the item and cached first. If
                                // its sequence is older than the last accepted one, the cache is
                                // replayed in sequence order over all items, so the newest
                                // geometry for each id wins.
                                if (e703.tran.videowalldc.cmd.role == "288")
                                {
                                    // Only the first item with the matching id is updated, because
                                    // of the break after it.
                                    foreach (ELLEDEX.COMMON.nxItem item in _DCLayout.items)
                                    {
                                        if (string.Equals(item.id,
                                            e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Example: 20 was accepted for item A and 15 arrives
                                            // for A. A takes the rectangle from 15, then the
                                            // sorted replay 15,20 restores the rectangle from 20;
                                            // the counter stays 20.
                                            if (TranslateDCItemGeometry(e703.tran.videowalldc.cmd.value, item, iSequence))
                                            {
                                                if (!CheckCmdSequence(ref _703_Item_Update_Cmd_Sequence, iSequence))
                                                {
                                                    // Sorting in place leaves the cache in sequence
                                                    // order, so later evictions remove the lowest
                                                    // sequences first until new arrivals mix the order
                                                    // again.
                                                    _itemGeometryList.Sort(delegate(_ItemGeometry x, _ItemGeometry y)
                                                    {
                                                        return x.sequence.CompareTo(y.sequence);
                                                    });

                                                    // Later entries overwrite earlier ones, so each item
                                                    // ends with its highest cached sequence; items with
                                                    // no cached entry are left as they are.
                                                    for (int i = 0; i < _itemGeometryList.Count; ++i)
                                                    {
                                                        foreach (ELLEDEX.COMMON.nxItem layoutItem in _DCLayout.items)
                                                        {
                                                            if (string.Equals(layoutItem.id,
                                                                                _itemGeometryList[i].id, StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                // Only the edges are restored; zoom, dewarp and play
                                                                // fields are not part of the cached geometry.
                                                                layoutItem.top = _itemGeometryList[i].top;
                                                                layoutItem.left = _itemGeometryList[i].left;
                                                                layoutItem.right = _itemGeometryList[i].right;
                                                                layoutItem.bottom = _itemGeometryList[i].bottom;
                                                            }
                                                        }
                                                    }
                                                }
                                                // Reviewed whether the geometry was applied directly
                                                // or rebuilt by replay.
                                                _NxDesktopClass.DCReviewRegion(_DCLayout);
                                            }
                                            else
                                            {
                                                // The counter is not advanced and nothing is cached
                                                // for invalid geometry.
                                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Red, "\t\t\t>>>>>> -+Update Layout Item invalid geometry " + e703.tran.videowalldc.cmd.value);
                                            }
                                            // Leaves the foreach after the first matching item
                                            // whether or not the geometry was valid.
                                            break;
                                        }
                                    }
                                }
                                else if (e703.tran.videowalldc.cmd.role == "295")
                                {
                                    // Dewarp values bypass the sequence caches and are applied in
                                    // arrival order.
                                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t\t>>>>>> Update dewarp item");
                                    foreach (ELLEDEX.COMMON.nxItem item in _DCLayout.items)
                                    {
                                        if (string.Equals(item.id,
                                            e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // The raw value string is stored unparsed; its meaning
                                            // is left to whatever reads dewarpItemParams.
                                            item.dewarpItemParams = e703.tran.videowalldc.cmd.value;

                                            // Probably slightly faster to trigger here only because no media is being replaced
                                            _NxDesktopClass.DCReviewRegion(_DCLayout);
                                            // Stops after the first matching item.
                                            break;
                                        }
                                    }
                                }
                                else if (e703.tran.videowalldc.cmd.role == "292")
                                {
                                    // Zoom rectangles bypass the sequence caches and are applied
                                    // in arrival order.
                                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t\t>>>>>> Update zoom item");
                                    foreach (ELLEDEX.COMMON.nxItem item in _DCLayout.items)
                                    {
                                        if (string.Equals(item.id,
                                            e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Note: Zoom items do not need to be in the sequence cache since there's no mutually exclusive
                                            // commands to interfere with the cache.
                                            parseGeometryZoom(e703.tran.videowalldc.cmd.value, item);

                                            // Probably slightly faster to trigger here only because no media is being replaced
                                            _NxDesktopClass.DCReviewRegion(_DCLayout);
                                            // The review runs even if parseGeometryZoom rejected
                                            // the value, in which case the zoom fields are
                                            // unchanged.
                                            break;
                                        }
                                    }
                                }
                                else if (e703.tran.videowalldc.cmd.role == "299")
                                {
                                    // Rotation is not supported, only logged
                                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t\t>>>>>> Update rotation");
                                }
                                // Each role branch handles only the first matching item.
                                break;

                            // The value is sent as a property of the media resource, not of the
                            // layout item, through NxCamera.UpdateProperty.
                            case OP_703_MEDIA_UPDATE:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> Update dewarp media {0}",
                                    e703.tran.videowalldc.cmd.value);

                                // Only the first item with the uuid is used; its resourceId names
                                // the media to update.
                                foreach (ELLEDEX.COMMON.nxItem item in _DCLayout.items)
                                {
                                    if (string.Equals(item.id,
                                        e703.tran.videowalldc.cmd.uuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The property name and resource id are fixed here; only
                                        // the value comes from the command.
                                        if (NxCamera.UpdateProperty(new ELLEDEX.COMMON.nxAllproperty
                                        {
                                            name = "dewarpingMediaParams", // Packet header
                                            resourceId = item.resourceId, // GUID of media resource, not item
                                            value = e703.tran.videowalldc.cmd.value
                                        }))
                                        {
                                            // Needed here when dewarping media parameters are changed.
                                            _NxDesktopClass.ReviewAllRegions(true);
                                        }
                                        // Stops after the first matching item whether or not the
                                        // update succeeded.
                                        break;
                                    }
                                }
                                // An unknown uuid sends nothing and triggers no review.
                                break;

                            // Play/pause applies to every item in the layout, not to a single
                            // uuid.
                            case OP_703_ITEM_PLAY_PAUSE:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> Layout Item PLAY PAUSE - playing {0} sequence {1}",
                                    e703.tran.videowalldc.cmd.value, iSequence);

                                // Prevent issue where web pages cannot be recovered after paused state.
                                for (int i = 0; i < _DCLayout.items.Count; ++i)
                                {
                                    // One web page anywhere in the layout rejects the whole
                                    // command before _playing or the cache is touched.
                                    if (_DCLayout.items[i].webPage)
                                    {
                                        // Ignore everything from this point. There is no ability to 
                                        // pause browser windows. 
                                        ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Red, "\t\t>>>> Layout Item PLAY PAUSE - REJECT WITH WEBPAGE BUG");
                                        // Returns from the handler, so no review runs for a
                                        // rejected pause.
                                        return;
                                    }
                                }

                                // Only the exact string "true" means playing; "True", "1" or a
                                // missing value all pause.
                                _playing = (e703.tran.videowalldc.cmd.value == "true" ? true : false);

                                // The cached entry pairs the new play state with the current
                                // _position, so a replay also restores that position.
                                addValidPositionTo5CachedList(_position, _playing, iSequence);

                                // When out of order, the sorted cache is walked so the
                                // highest-sequence entry ends up setting startTime and playing on
                                // every item and in _playing.
                                if (!CheckCmdSequence(ref _703_Position_Cmd_Sequence, iSequence))
                                {
                                    // Sorting shares the position cache with PLAY_POSITION, so
                                    // pause and seek entries are merged into one order.
                                    _itemPositionList.Sort(delegate(_ItemPlayPosition x, _ItemPlayPosition y)
                                    {
                                        return x.sequence.CompareTo(y.sequence);
                                    });

                                    // Each pass overwrites all items, so only the last entry's
                                    // values remain after the loop.
                                    for (int i = 0; i < _itemPositionList.Count; ++i)
                                    {
                                        for (int k = 0; k < _DCLayout.items.Count; ++k)
                                        {
                                            // On replay the start time is set too, which can move
                                            // playback to a cached position.
                                            _DCLayout.items[k].startTime = _itemPositionList[i].position;
                                            // _playing is updated in the same assignment, so the
                                            // field and the items agree after replay.
                                            _DCLayout.items[k].playing = _playing = _itemPositionList[i].playing;
                                        }
                                    }
                                }
                                else
                                {
                                    // In order, only the play state is pushed to the items; start
                                    // times are left alone.
                                    for (int k = 0; k < _DCLayout.items.Count; ++k)
                                    {
                                        _DCLayout.items[k].playing = _playing;
                                    }
                                }
                                // Reviewed after both the replay and the in-order path.
                                _NxDesktopClass.DCReviewRegion(_DCLayout);

                                break;

                            // Three outcomes: a return to 1.0 from another speed stores it and
                            // goes on to the position update; any other non-zero speed is stored
                            // and stops; zero is ignored.
                            case OP_703_ITEM_PLAY_SPEED:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> SPEED {0} POSITION {1}",
                                    e703.tran.videowalldc.cmd.speed, e703.tran.videowalldc.cmd.position);

                                // Example: speed 2.0 then 1.0 takes this branch and seeks; 1.0
                                // while already at 1.0 fails this test, is stored by the next
                                // branch and stops without a seek.
                                if (_speed != 1.0f && e703.tran.videowalldc.cmd.speed == 1.0f)
                                {
                                    // Stored before the jump, so the position update below sees
                                    // the speed already back at normal.
                                    _speed = e703.tran.videowalldc.cmd.speed;
                                }
                                else if (e703.tran.videowalldc.cmd.speed != 0.0f)
                                {
                                    // Zero or "paused" state is not recorded and doesn't update this._speed
                                    _speed = e703.tran.videowalldc.cmd.speed;
                                    // Non-normal speeds are only remembered; nothing on the layout
                                    // or its items changes.
                                    break;
                                }
                                else
                                {
                                    // A zero speed changes neither _speed nor the layout.
                                    break;
                                }

                                // Only a return to normal speed carries on to the position update
                                goto case 11;

                            // Reached directly or from the speed case through goto case 11.
                            case OP_703_ITEM_PLAY_POSITION:
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "\t\t>>>> PLAY POSITION - {0} sequence {1}", e703.tran.videowalldc.cmd.position, iSequence);

                                // MAXLONG means the current time; -MAXLONG and MAXLONG+1 are ignored.
                                if (e703.tran.videowalldc.cmd.position == "9223372036854775807")
                                {
                                    // DC_MODE_14
                                    _position = Program._startTimeDefault;
                                }
                                else if (e703.tran.videowalldc.cmd.position == "-9223372036854775808" ||
                                         e703.tran.videowalldc.cmd.position == "9223372036854775808")
                                {
                                    // Both ignored values return before caching or review, so
                                    // _position and the counter are unchanged.
                                    return;
                                }
                                else
                                {
                                    // DC_MODE_15
                                    // valid value from 703 is in milliseconds.
                                    _position = e703.tran.videowalldc.cmd.position;
                                }

                                // Cached with the current _playing, so a replay restores the play
                                // state that was in force with this position.
                                addValidPositionTo5CachedList(_position, _playing, iSequence);

                                // When out of order, the sorted cache is walked so each item and
                                // _position end with the highest-sequence entry's position and
                                // play state.
                                if (!CheckCmdSequence(ref _703_Position_Cmd_Sequence, iSequence))
                                {
                                    // Sorts the same list that PLAY_PAUSE feeds, keeping pause and
                                    // seek commands in one combined order.
                                    _itemPositionList.Sort(delegate(_ItemPlayPosition x, _ItemPlayPosition y)
                                    {
                                        return x.sequence.CompareTo(y.sequence);
                                    });

                                    // Only the last entry survives, since each pass overwrites
                                    // every item.
                                    for (int i = 0; i < _itemPositionList.Count; ++i)
                                    {
                                        for (int k = 0; k < _DCLayout.items.Count; ++k)
                                        {
                                            // On replay the play state is restored along with the
                                            // position.
                                            _DCLayout.items[k].playing = _itemPositionList[i].playing;
                                            // _position is reassigned in the same statement, so it
                                            // ends equal to the winning cached position.
                                            _DCLayout.items[k].startTime = _position = _itemPositionList[i].position;
                                        }
                                    }
                                }
                                else
                                {
                                    // In order, only start times change; play state is left alone.
                                    for (int i = 0; i < _DCLayout.items.Count; ++i)
                                    {
                                        // DC_MODE_15
                                        _DCLayout.items[i].startTime = _position;
                                    }
                                }
                                // No review is triggered by position commands; the new start times
                                // take effect at the next review.
                                break;
                        }
                    }

                }
                catch (WebException wex)
                {
                    // The lock is released when the catch leaves the lock block, so one bad
                    // message does not block later ones or socket teardown.
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "HandleMessage WebException raised!");
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, wex.ToString());
                }
                catch (Exception ex)
                {
                    // Covers parse failures, missing fields, null layouts and index errors; the
                    // message is dropped and the reader keeps running.
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, "HandleMessage Exception raised!");
                    ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Black, ex.ToString());
                }
            }
        }


        /// <summary>
        /// Accepts a sequence equal to or above the stored one and stores it. Example: stored 5,
        /// incoming 5 returns true; incoming 4 returns false and leaves 5 in place.
        /// </summary>
        private bool CheckCmdSequence(ref UInt32 cmd_Sequence, UInt32 iSequence)
        {
            // Equal sequences are accepted, so a repeated command is applied again directly.
            if (cmd_Sequence > iSequence)
            {
                // The message shows the stored sequence, which is the one the replay will end on.
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, System.ConsoleColor.Red, string.Format("\t\t\t>>>>>> Out of sequence, rebuild, latest = {0}", cmd_Sequence));
                return false;
            }
            // Written through the ref, so the caller's own counter field is advanced.
            cmd_Sequence = iSequence;
            // True tells the caller to apply the command directly with no replay.
            return true;
        }
    
        /// <summary>
        /// Only logs; no reconnect is attempted here, and the reader loop notices the dead socket
        /// through IsAlive.
        /// </summary>
        private void HandleClose(object sender, CloseEventArgs e)
        {
            // The close reason and code are logged as the library reports them.
            ELLEDEX.COMMON.MMDebug.ConsoleWriteLine("Screen Connection HandleClose: {0} {1}", e.Reason, e.Code);
        }

        /// <summary>
        /// Only logs; errors do not clear the run flag by themselves.
        /// </summary>
        private void HandleError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            // Both the exception and the message text are logged, since either may be empty.
            ELLEDEX.COMMON.MMDebug.ConsoleWriteLine("Screen Connection HandleError: {0} {1}", e.Exception, e.Message);
        }

        //
        // This thread processes web socket messages. We cannot use the UI thread to handle 
        // asynchronous events (even just lookup tables!) because the UI thread is 
        // blocked during Profile stream updates! 

        private void ThreadWebSocketReader()
        {
            // DC_MODE_01
            // Runs until _ReceiveSocketEvents is false.
            WebSocket ws = null;
            // Any exception from URI building, connecting or teardown ends the thread through the
            // catches, and the finally clears the run flag.
            try
            {
                // A non-null token selects the bearer-authenticated endpoint; a null token selects
                // the legacy endpoint and headers.
                string token=  Program.GetAPIToken();
                // Both endpoints carry the same query: json format, videowall peer type, this
                // client's runtime guid and the braced region id.
                System.Uri ouri;
                // Assigned in either branch and applied to the socket before connecting.
                Dictionary<string, string> headers;

                // With an API token authenticate by bearer header, otherwise use the legacy headers.
                if (token != null)
                {
                    // Connect to endpoint path specified in 4.3 and onwards.
                    ouri = MakeUri("ec2/transactionBus/websocket",
                                                "format=json&peerType=PT_VideowallClient" + string.Format("&runtime-guid={0}", _RuntimeId) +
                                                    string.Format("&videoWallInstanceGuid={0}", "{" + Program._mmAppliance.mmRegionList[_regionIndex].mmRegionID + "}"),
                                                "wss");
                    // With a bearer token no appliance or runtime-guid headers are sent; the
                    // runtime guid travels only in the query.
                    headers = new Dictionary<string, string> { { "Authorization", "Bearer " + token } };
                }
                else
                {
                    // Connect to legacy endpoint specified in 4.2.
                    ouri = MakeUri("ec2/messageBus",
                                                "format=json&peerType=PT_VideowallClient" + string.Format("&runtime-guid={0}", _RuntimeId) +
                                                    string.Format("&videoWallInstanceGuid={0}", "{" + Program._mmAppliance.mmRegionList[_regionIndex].mmRegionID + "}"),
                                                "wss");
                    // The appliance id gets braces added here; _RuntimeId already carries braces
                    // from MakeUuid.
                    headers = new Dictionary<string, string>
                                {
                                     {"X-NetworkOptix-VideoWall", "{" + Program._mmAppliance.mmApplianceID + "}"},
                                     {"X-runtime-guid", _RuntimeId}
                                };
                }

                // The using block disposes the socket however the block is left, including after
                // an exception.
                using (ws = new WebSocketSharp.WebSocket(ouri.ToString()))
                {
                    // Allow TLS 1.2 in addition to the library defaults.
                    ws.SslConfiguration.EnabledSslProtocols =
  SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default;

                    // a certificate with any policy error is refused, as on the wall socket
                    ws.SslConfiguration.ServerCertificateValidationCallback +=
                            (object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error) =>
                            {
                                // Logs every validation result, including success, before
                                // deciding.
                                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Socket certificate validation result: " + error);
                                // The connection is accepted only when the platform reports no
                                // certificate policy errors.
                                return error == System.Net.Security.SslPolicyErrors.None;
                            };

                    // Password used not applicable in videowallControl mode
                    // disable pre-authentication
                    ws.SetCredentials(Program._mmAppliance.mmApplianceID, "", true);

                    // Replaces any custom headers with the set chosen above.
                    ws.CustomHeaders = headers;

                    // May trigger in the Nx thread 
                    ws.OnMessage += HandleMessage;
                    // Handlers are attached before Connect so messages arriving right after the
                    // handshake are not missed.
                    ws.OnError += HandleError;
                    // HandleClose only logs, so a closed socket is detected by the IsAlive check
                    // in the loop below.
                    ws.OnClose += HandleClose;

                    // If the connection does not come up, IsAlive is false at the first check and
                    // the loop ends about five seconds later.
                    ws.Connect();

                    // Loop exits when the object _ReceiveSocketEvents is false.
                    while (_ReceiveSocketEvents)
                    {
                        // Stop and EXIT take effect only after this sleep, so
                        // StopReceivingNotificaitions can block for up to about five seconds in
                        // Join.
                        Thread.Sleep(5000);


                        // Protect against a lost websocket. 
                        if (ws.IsAlive == false)
                        {
                            // A dropped connection ends the reader thread; the run flag goes
                            // false, so IsActive reports the loss to whoever polls it.
                            ELLEDEX.COMMON.MMDebug.ConsoleWriteLine("\nScreen Region ws.IsAlive == false");
                            // Clearing the flag ends the loop on its next test, with no further
                            // sleep.
                            _ReceiveSocketEvents = false;
                        }
                    }

                    // Dispose
                    lock (_SyncLock)
                    {
                        // Unhooking happens under the shared lock, so teardown waits for a message
                        // already being handled and no handler runs once it holds the lock.
                        ws.OnMessage -= HandleMessage;
                        ws.OnError -= HandleError;
                        ws.OnClose -= HandleClose;

                        // Closed before the using block disposes the socket.
                        ws.Close();
                    }
                }
            }
            catch (WebException wex)
            {
                String strace = System.Environment.StackTrace;
                // Only the message and status are logged here; the thread then ends through the
                // finally.
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "ThreadWebSocketReader WebException raised!");
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\n{0}", wex.Message);
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "\n{0}", wex.Status);
            }
            catch (Exception ex)
            {
                String strace = System.Environment.StackTrace;
                // Source and message are logged; the stack trace is not printed.
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "ThreadWebSocketReader Exception raised!");
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Source : " + ex.Source);
                ELLEDEX.COMMON.MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Message : " + ex.Message);
            }
            finally
            {
                // Runs on every exit path, so IsActive reports false after a normal stop, a lost
                // socket or an exception.
                _ReceiveSocketEvents = false;
            }
        }

        ///
        /// These functions handle data received by the ThreadWebSocketReader.
        /// 

        public void StartReceivingNotifications()
        {
            // Go time
            _ReceiveSocketEvents = true;

            //
            // Here we setup and start the thread that will receive all the notifications we want to hear about
            //
            _TransactionsThread = new Thread(ThreadWebSocketReader);
            // Thread defaults to a foreground thread, so the process does not end while the reader
            // is still running.
            _TransactionsThread.Start();
        }

        /// <summary>
        /// Reports the run flag, which goes false on EXIT, on a lost socket, on a reader exception
        /// or on stop.
        /// </summary>
        public bool IsActive()
        {
            // Reads the field directly, without taking the shared lock.
            return _ReceiveSocketEvents;
        }

        /// <summary>
        /// Blocks the caller until the reader thread has left its loop and closed the socket.
        /// </summary>
        public void StopReceivingNotificaitions()
        {
            // The reader sees this at its next five-second check.
            _ReceiveSocketEvents = false;

            // Wait for the reader thread to finish
            if (_TransactionsThread != null)
            {
                // Join is skipped only when the thread was never started.
                _TransactionsThread.Join();
            }
        }

        /// <summary>
        /// Walks every JSON token and treats any string equal to "width", "height", "x" or "y" as a
        /// key, reading the next token as its value. Succeeds only when all four appear and width
        /// and height are non-zero. The ref outputs are written even when it fails.
        /// </summary>
        private bool TranslateCoords(string coords, ref float x, ref float y, ref float w, ref float h)
        {
            // All four of width, height, x and y must be present, with non-zero width and height.
            int mask = 0;

            // Nested keys are found at any depth, since the reader is scanned token by token
            // without tracking structure.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(coords)))
            {
                while (reader.Read())
                {
                    if (reader.ValueType == typeof(string) && (String)reader.Value == "width")
                    {
                        reader.Read();
                        // Convert.ToSingle turns the JSON number, read as a double or long, into a
                        // float; a non-numeric value throws and is caught by HandleMessage.
                        w = Convert.ToSingle(reader.Value);
                        // Example: {"x":0.1,"y":0.2,"width":0.5,"height":0} sets bits 1, 4 and 8
                        // but not 2, giving 0b1101, so the parse fails.
                        if (w != 0.0) mask |= 0b0000001;
                    }
                    else if (reader.ValueType == typeof(string) && (String)reader.Value == "height")
                    {
                        reader.Read();
                        h = Convert.ToSingle(reader.Value);
                        // A zero height leaves its bit clear, so the rectangle is rejected even
                        // though h is written.
                        if (h != 0.0) mask |= 0b0000010;
                    }
                    else if (reader.ValueType == typeof(string) && (String)reader.Value == "x")
                    {
                        reader.Read();
                        x = Convert.ToSingle(reader.Value);
                        // Zero is a valid x or y, so these bits are set unconditionally.
                        mask |= 0b00000100;
                    }
                    else if (reader.ValueType == typeof(string) && (String)reader.Value == "y")
                    {
                        reader.Read();
                        y = Convert.ToSingle(reader.Value);
                        mask |= 0b00001000;
                    }
                }
                // All four bits are needed; a missing key, or a zero width or height, returns
                // false.
                if (mask == 0b00001111) return true;
            }
            return false;
        }

        /// <summary>
        /// Converts x, y, width and height into edges. Example: x 0.25, y 0.5, w 0.5, h 0.25 gives
        /// left 0.25, top 0.5, right 0.75, bottom 0.75. The item is written only on success.
        /// </summary>
        private bool parseGeometryGrid(string geometry, ELLEDEX.COMMON.nxItem item)
        {
            float x = 0, y = 0, w = 0, h = 0;

            // A null or empty string returns false without touching the item.
            if (!string.IsNullOrEmpty(geometry))
            {
                if (TranslateCoords(geometry, ref x, ref y, ref w, ref h))
                {
                    // DC_MODE_09
                    item.top = y;
                    // Left and top come straight from x and y; right and bottom add the width and
                    // height.
                    item.left = x;
                    item.bottom = y + h;
                    item.right = x + w;
                    // Returning true lets TranslateDCItemGeometry cache the new edges.
                    return true;
                }
            }
            // On failure the item keeps its previous edges.
            return false;
        }

        /// <summary>
        /// Same conversion as parseGeometryGrid, but it writes the zoom edges and leaves the item's
        /// main rectangle alone.
        /// </summary>
        private bool parseGeometryZoom(string geometry, ELLEDEX.COMMON.nxItem item)
        {
            float x = 0, y = 0, w = 0, h = 0;

            // A null or empty string returns false without touching the item.
            if (!string.IsNullOrEmpty(geometry))
            {
                if (TranslateCoords(geometry, ref x, ref y, ref w, ref h))
                {
                    // DC_MODE_09
                    item.zoomTop = y;
                    // Left and top come straight from x and y; right and bottom add the width and
                    // height.
                    item.zoomLeft = x;
                    item.zoomBottom = y + h;
                    item.zoomRight = x + w;
                    // The caller in the zoom update ignores this result and reviews the region
                    // either way.
                    return true;
                }
            }
            // On failure the zoom edges keep their previous values.
            return false;
        }

        /// <summary>
        /// Parses the grid geometry into the item and, only on success, caches it under item.id
        /// with the command's sequence for a later replay.
        /// </summary>
        private bool TranslateDCItemGeometry(string geometry
                                                , ELLEDEX.COMMON.nxItem item
                                                , UInt32 iSequence
            )
        {
            // Failure leaves both the item and the geometry cache unchanged.
            if (parseGeometryGrid(geometry, item))
            {
                // Only valid geometry is cached.
                addValidGeometryItemTo5CachedList(item.id, item.top, item.left, item.right, item.bottom, iSequence);
                // The caller decides whether a replay is needed; this method does not check or
                // advance the sequence counter.
                return true;
            }
            // False tells the caller not to review the region.
            return false;
        }
        #endregion

    }
}
