/*
 * Keeps the media sessions of one display region in step with the region commands it receives, one
 * session per layout item, each found by a regionID:itemID key. HandleHTTPCommand runs its work
 * under _sessionListLock in a fixed order. It first marks every session unused, then matches items
 * to sessions and pushes only the changed URL, play, OSD, window, zoom, dewarp and audio settings.
 * Next it closes whatever stayed unmatched, and last it opens sessions for items the matching pass
 * did not flag as created. Multicast arguments and capture markers are claimed when a session
 * opens and released when HandleHTTPCommand closes it, so later sessions can claim them again.
 * End-of-playlist messages reach Program.PostMessage from the session callback or from a timed
 * emulation guarded by a per-item generation counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SDK = ELLEDEX.SDK;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace BrabeMex
{
    /// <summary>
    /// Holds the sessions of one region: _indexID seeds the capture markers and _mmRegionID
    /// prefixes every session key, so handlers with different region IDs build different keys.
    /// </summary>
    public class BBRegionHandler
    {
        /// <summary>
        /// Live sessions of this region, searched by _Parms.stringID; changed under
        /// _sessionListLock by HandleHTTPCommand and by the unexpected-exit branch of
        /// SessionCallback.
        /// </summary>
        List<MMSession> _MediaWindows;
        /// <summary>
        /// Capture markers handed out by GetVisionID; one is removed when its session is closed in
        /// HandleHTTPCommand, and all are dropped when the region receives an empty item list.
        /// </summary>
        List<uint> _VisionID;
        /// <summary>
        /// Raise mode of the last item in the latest command that asked for region or desktop
        /// raise, otherwise MM_NONE; read back through GetRaisedCondition.
        /// </summary>
        MM_RAISE_ITEM _raised;
        /// <summary>
        /// Region index; GetVisionID starts its marker search at this value times 100.
        /// </summary>
        int _indexID;
        /// <summary>
        /// Prefix of every session key, which has the form regionID:itemID and is also the result
        /// text of every posted EOF message.
        /// </summary>
        string _mmRegionID;
        object _sessionListLock = new object(); // Mutex lock for access to the session list
        /// <summary>
        /// Tracks the stream arguments registered by sessions of this region; Add is called on open
        /// and on source change, Remove when a stream session is closed, Clear when the region is
        /// emptied.
        /// </summary>
        MMMultiCast _mmMultiCast;
        Dictionary<string, int> _eofEmulation = new Dictionary<string, int>(); // Latest emulated EOF per session key

        /// <summary>
        /// Sessions are only created later by HandleHTTPCommand; the constructor stores the region
        /// identity and makes the empty tables.
        /// </summary>
        public BBRegionHandler(int indexID, string mmRegionID)
        {
            this._indexID = indexID;
            this._mmRegionID = mmRegionID;
            this._MediaWindows = new List<MMSession>();
            this._VisionID = new List<uint>();
            _mmMultiCast = new MMMultiCast();
        }

        /// <summary>
        /// With decide true, a top-most session gets render 1 and AR 0 and any other session render
        /// 0 and AR 1; with decide false every session gets render 1 and AR 1. Example: decide true
        /// and TopMost false give render 0 and AR 1, so a playing session under a raised window
        /// stops rendering.
        /// </summary>
        public void SetRaiseCondition(bool decide)
        {
            // If false: not an active region hide all ar handling media
            // Reset region AR for all sessions of this region

            foreach (MMSession s in _MediaWindows)
            {
                // Set when either the AR or the render field changes, so UpdateSource is sent at
                // most once per session and not at all when both already match.
                bool setState = false;
                uint render = 1;
                uint ar = 1;

                if (decide)
                {
                    render = (uint)(s._Parms.Window.WindowParms.TopMost == true ? 1 : 0);
                    ar = (uint)(s._Parms.Window.WindowParms.TopMost == true ? 0 : 1);
                }

                // AR is touched only while the appliance setting leaves enforcement on (value 0).
                // Flags is assigned here, replacing earlier request bits, and the render branch
                // below ORs its own bit on top of it.
                if (Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 0 && s._Parms.Source.SourceParms.BEnforceAR != ar)
                {
                    setState = true;
                    s._Parms.Source.SourceParms.BEnforceAR = ar;
                    s._Parms.Source.SourceParms.Flags = MultiMedia.MM_CLIENT_SOURCE_REQUEST.MM_SOURCE_CHANGE_STATE;
                }


                // Render is changed only for a playing session; a paused one keeps its render
                // value, such as the 0 set by the pause branch of HandleHTTPCommand.
                if (s._Parms.Source.SourceParms.BRender != render && s._SessionState == STATE.PLAYING)
                {
                    setState = true;
                    s._Parms.Source.SourceParms.BRender = render;
                    s._Parms.Source.SourceParms.Flags |= MultiMedia.MM_CLIENT_SOURCE_REQUEST.MM_SOURCE_CHANGE_RENDER;
                }

                if (setState)
                {
                    s.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Set a URL and switch on resouce type
        /// </summary>
        /// <param name="s">Media Session</param>
        /// <param name="source">source</param>
        /// <returns></returns>
        bool SetURL(MMSession s, MM_SOURCE source)
        {
            // Only a stream-to-stream or webpage-to-webpage change is applied to a running
            // session. Any other change of type returns false, as does a failed UpdateSession, and
            // HandleHTTPCommand then leaves the session unmarked so it is closed and reopened.
            if ((MMJsonPrivate.IsStreamSource(source.mmType) || source.mmType == MM_INPUT_TYPE.MM_WEBPAGE))
            {
                // Only handle these cases
                if ((MMJsonPrivate.IsStreamSource(s._mmType) && MMJsonPrivate.IsStreamSource(source.mmType)) || (s._mmType == MM_INPUT_TYPE.MM_WEBPAGE && source.mmType == MM_INPUT_TYPE.MM_WEBPAGE))
                {
                    // For a stream with arguments, the arguments are registered with the multicast
                    // tracker against this session's parameters before the open fields are
                    // rewritten.
                    if (MMJsonPrivate.IsStreamSource(source.mmType) && !string.IsNullOrEmpty(source.mmArguments) && _mmMultiCast.Add(source.mmArguments, s._Parms) == true)
                    {
                        s._Parms.Open.Arguments = source.mmArguments;
                    }
                    s._Parms.Open.URL = source.mmResource;
                    s._Parms.Source.SourceID = source.mmSourceID;
                    // User name and password arrive Base64-encoded and are decoded before they are
                    // stored in the open parameters.
                    s._Parms.Open.UserName = MMIPHelper.DecodeBase64(source.mmUsername);
                    s._Parms.Open.PassWord = MMIPHelper.DecodeBase64(source.mmPassword);
                    s._Parms.Open.Arguments = source.mmArguments;
                    s._Parms.Open.OpenParms.CacheVideo = source.mmPlaybackCache;
                    // mmPreferUDP equal to 1 turns TCP off (0); any other value, 0 included,
                    // selects TCP (1).
                    s._Parms.Open.OpenParms.BNetTCP = (source.mmPreferUDP == 1) ? 0u : 1u;
                    s._Parms.Open.Reserved = source.mmReserved;
                    s._Parms.Open.URLSecondary = source.mmSecondary;

                    // UpdateSession pushes the rewritten open and source fields to the running
                    // session; only MM_STATUS_SUCCESS counts as a changed source.
                    var status = s.UpdateSession();
                    if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.DarkGreen, "Handler - Changing to URL " + source.mmResource + " Error: " + status);
                    if (status == MultiMedia.mmStatus.MM_STATUS_SUCCESS)
                    {
                        return true;
                    }

                }
            }

            return false;
        }


        /// <summary>
        /// OSD handling, reduce command chatter
        /// </summary>
        /// <param name="session"></param>
        /// <param name="source"></param>
        void SetOSD(MMSession session, MM_SOURCE source)
        {
            // Text is built only when the OSD is enabled and has a label: %LABEL% becomes the
            // source label and %INPUT% the resource, so "%LABEL% - %INPUT%" with label Cam1 and
            // resource input7 gives "Cam1 - input7".
            if (source.mmOSD.mmEnabled == true && source.mmOSD.mmLabel != null)
            {
                // Update %LABEL% and %INPUT% with tokens recived from webui
                string osdText = source.mmOSD.mmLabel.Replace("%LABEL%", source.mmSourceLabel);
                osdText = osdText.Replace("%INPUT%", source.mmResource);
                // The window text is sent only when the built text differs from the copy cached in
                // _Parms.OSD, so repeated commands with the same label make no call.
                if (osdText != session._Parms.OSD)
                {
                    session._Parms.OSD = osdText;
                    session.SetWindowOSDText(session._Parms.OSD);
                }
            }
            else
            {
                // A disabled OSD, or one with a null label, is normalised to disabled and the
                // window text is cleared once; later commands find OSD already empty and send
                // nothing.
                source.mmOSD.mmEnabled = false;
                if (string.IsNullOrEmpty(session._Parms.OSD) == false)
                {
                    session._Parms.OSD = "";
                    session.SetWindowOSDText(session._Parms.OSD);
                }
            }
        }

        /// <summary>
        /// To point to source overide if needed
        /// </summary>
        /// <returns></returns>
        public MM_RAISE_ITEM GetRaisedCondition()
        {
            // Returns the raise mode computed by the most recent HandleHTTPCommand.
            return this._raised;
        }

        /// <summary>
        /// Emulate media player query of enfoce play time between item
        /// </summary>
        /// <param name="item"></param>
        public void EmulateAnyPlaylist(MM_ITEM item, Task eventTask)
        {
            // The key equals the session's stringID, so each item has its own generation counter
            // in _eofEmulation.
            string key = this._mmRegionID + ":" + item.mmItemID;
            int generation;
            // Every call bumps the generation, even when no timer is started below, so any delay
            // still pending for the same key will meet a newer value and post nothing. Monitor
            // locks are re-entrant, so taking the lock here also works when the caller is
            // HandleHTTPCommand, which already holds it.
            lock (this._sessionListLock)
            {
                _eofEmulation.TryGetValue(key, out generation);
                generation++;
                _eofEmulation[key] = generation;
            }
            // Emulation applies only to playlists with more than one entry, and the delay is the
            // play window of the first entry; if PlayTimeDurationMS returns 10000, the task waits
            // 10000 ms, and a result of zero or less starts no timer.
            if (item.mmPlayList.Count > 1)
            {
                int playTimeMS = MMJsonHelper.PlayTimeDurationMS(item.mmPlayList[0].mmPlay.mmStartTime, item.mmPlayList[0].mmPlay.mmEndTime);

                if (playTimeMS > 0)
                {
                    MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Red, "SETUP EMULATE EOF POST " + item.mmPlayList[0].mmResource + " " + item.mmPlayList[0].mmPlay.mmStartTime + " " + item.mmPlayList[0].mmPlay.mmEndTime);

                    // The task assignment changes only the local parameter, so the caller's
                    // _eventTask is never set and the delay cannot be cancelled. An EOF is dropped
                    // if the item has been set up again since.
                    eventTask = Task.Run(async () =>
                    {
                        await Task.Delay(playTimeMS);

                        // generation is the value this call stored; the comparison runs under the
                        // same lock that bumps the counter, so a concurrent bump is never half
                        // seen.
                        lock (this._sessionListLock)
                        {
                            int current;
                            if (!_eofEmulation.TryGetValue(key, out current) || current != generation) return;
                        }

                        MM_MESSAGE mmEventMessage = new MM_MESSAGE();
                        // The result has the same regionID:itemID form as the real EOF posted by
                        // SessionCallback, so both kinds look the same to the receiver.
                        mmEventMessage.mmResult = this._mmRegionID + ":" + item.mmItemID;
                        mmEventMessage.mmMessage = "MM_PLAYLIST_EOF";
                        MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Red, "EMULATE EOF POST " + item.mmPlayList[0].mmResource + " " + item.mmPlayList[0].mmPlay.mmStartTime + " " + item.mmPlayList[0].mmPlay.mmEndTime);
                        Program.PostMessage(JsonConvert.SerializeObject(mmEventMessage, Formatting.None));
                    });
                }
            }
        }



        /// <summary>
        /// Reference point to control all media in this region
        /// </summary>
        /// <param name="mmRegion"></param>
        public void HandleHTTPCommand(MM_REGION mmRegion)
        {
            // The whole update runs under the session list lock, so the unexpected-exit callback
            // cannot remove a session while items are being matched, closed or created.
            lock (this._sessionListLock)
            {
                List<MM_ITEM> mmItemList = mmRegion.mmLayout.mmItemList;

                int i;
                int mmItemCount = mmItemList.Count;
                MultiMedia.mmStatus status = MultiMedia.mmStatus.MM_STATUS_SUCCESS;

                // _raised is reset first and then overwritten by each item asking for region or
                // desktop raise, so the last such item in the list wins.
                _raised = MM_RAISE_ITEM.MM_NONE;
                for (i = 0; i < mmItemCount; i++)
                {
                    if (mmItemList[i].mmRaised == MM_RAISE_ITEM.MM_REGION || mmItemList[i].mmRaised == MM_RAISE_ITEM.MM_DESKTOP)
                    {
                        _raised = mmItemList[i].mmRaised;
                    }
                }

                // Mark all unused.  Used flag is used to reveal clean up is required after session has been removed from webUI
                foreach (MMSession s in _MediaWindows)
                {
                    // Every session starts the pass unmarked; a session that no item matches, or
                    // whose source change fails, stays unmarked and is closed below.
                    s._Reuse = false;
                }

                // Reuse or create new sessions as required
                for (i = 0; i < mmItemCount; i++)
                {
                    foreach (MMSession s in _MediaWindows)
                    {
                        if (s._Parms.stringID == (this._mmRegionID + ":" + mmItemList[i].mmItemID))
                        {
                            // The item's created flag is cleared on a key match and set again at
                            // the end of the match; the creation loop below skips an item only
                            // while that flag is set.
                            bool soureChanged = false;

                            // Clear created flag until the session is confirmed as reused
                            mmItemList[i].mmFlags &= (~(uint)MM_ITEM.BBItemFlags.MMITEM_F_CREATED);

                            // Set source
                            if ((s._mmType != MM_INPUT_TYPE.MM_VNCCLIENT && s._Parms.Open.URL != mmItemList[i].mmPlayList[0].mmResource) || (s._mmType == MM_INPUT_TYPE.MM_VNCCLIENT && s._Parms.Open.URLSecondary != mmItemList[i].mmPlayList[0].mmResource))
                            {
                                // A VNC client session compares the resource against URLSecondary,
                                // any other type against URL. When SetURL fails, continue skips
                                // the rest of this match, so the session stays unmarked and the
                                // item stays unflagged; the session is then closed and a new one
                                // opened for the item.
                                soureChanged = SetURL(s, mmItemList[i].mmPlayList[0]);
                                if (soureChanged == false) continue;
                                // PlayListCount follows the new playlist only after a successful
                                // source change.
                                s._Parms.Open.PlayListCount = (uint)mmItemList[i].mmPlayList.Count;
                            }

                            // Set new play if different. Let the client handle a stream state error, let it time out as would be difficult to detect a new play is required
                            if (SetPlay(ref s._SessionState, mmItemList[i].mmPlayList[0].mmPlay.mmPaused) || s._Parms.Play.PlayParms.Speed != mmItemList[i].mmPlayList[0].mmPlay.mmSpeed || s._Parms.Play.PlayParms.BReverse != Convert.ToUInt32(mmItemList[i].mmPlayList[0].mmPlay.mmReverse) || s._Parms.Play.StartTime != mmItemList[i].mmPlayList[0].mmPlay.mmStartTime || s._Parms.Play.EndTime != mmItemList[i].mmPlayList[0].mmPlay.mmEndTime)
                            {
                                // Reached when SetPlay reports a playing/paused mismatch or when
                                // speed, reverse, start or end time differ from the first playlist
                                // entry.
                                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.DarkGreen, "Handler B4 - Changing PLAY/PAUSE state {0} render {1} speed {2} reverse {3} startTime {4} itemBB[i].mmPlaying {5}", s._SessionState, s._Parms.Source.SourceParms.BRender, s._Parms.Play.PlayParms.Speed, s._Parms.Play.PlayParms.BReverse, s._Parms.Play.StartTime, !mmItemList[i].mmPlayList[0].mmPlay.mmPaused);
                                // Three outcomes: already playing and asked to play re-sends the
                                // new play parameters through Play(); asked to play while not
                                // playing turns rendering on with a source update; asked to pause
                                // turns rendering off. The last two change only BRender and
                                // _SessionState and leave the cached play parameters as they were.
                                if (mmItemList[i].mmPlayList[0].mmPlay.mmPaused == false && s._SessionState == STATE.PLAYING)
                                {
                                    // Play no repeats
                                    s._Parms.Play.PlayParms.Speed = mmItemList[i].mmPlayList[0].mmPlay.mmSpeed;
                                    s._Parms.Play.PlayParms.BReverse = Convert.ToUInt32(mmItemList[i].mmPlayList[0].mmPlay.mmReverse);
                                    s._Parms.Play.StartTime = mmItemList[i].mmPlayList[0].mmPlay.mmStartTime;
                                    s._Parms.Play.EndTime = mmItemList[i].mmPlayList[0].mmPlay.mmEndTime;
                                    s.Play();
                                }
                                else if (mmItemList[i].mmPlayList[0].mmPlay.mmPaused == false)
                                {
                                    // Play source overide
                                    s._Parms.Source.SourceParms.BRender = 1;
                                    s._Parms.Source.SourceParms.Flags = MultiMedia.MM_CLIENT_SOURCE_REQUEST.MM_SOURCE_CHANGE_RENDER;
                                    s.UpdateSource();
                                    s._SessionState = STATE.PLAYING;
                                }
                                else
                                {
                                    // Pause source overide
                                    s._Parms.Source.SourceParms.BRender = 0;
                                    s._Parms.Source.SourceParms.Flags = MultiMedia.MM_CLIENT_SOURCE_REQUEST.MM_SOURCE_CHANGE_RENDER;
                                    s.UpdateSource();
                                    s._SessionState = STATE.PAUSED;
                                }
                                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.DarkGreen, "Handler Af - Changing PLAY/PAUSE state {0} render {1} speed {2} reverse {3} startTime {4} ", s._SessionState, s._Parms.Source.SourceParms.BRender, s._Parms.Play.PlayParms.Speed, s._Parms.Play.PlayParms.BReverse, s._Parms.Play.StartTime);
                            }

                            // EmulateAnyPlaylist runs only after a source change; play, window or
                            // OSD changes alone do not bump the generation, so a pending emulated
                            // EOF stays armed.
                            if (soureChanged == true)
                            {
                                // This is for naive WebUI which does not connect a event for end of play list triggers
                                EmulateAnyPlaylist(mmItemList[i], s._eventTask);
                            }

                            // Update OSD
                            SetOSD(s, mmItemList[i].mmPlayList[0]);

                            // Set new window size and show state
                            bool topMost = (mmItemList[i].mmRaised == MM_RAISE_ITEM.MM_NONE || mmItemList[i].mmRaised == MM_RAISE_ITEM.MM_HIDE) ? false : true;
                            // MM_NONE and MM_HIDE give a window that is not top-most, any other
                            // raise mode a top-most one; MM_HIDE also selects MM_SHOW_HOLD, every
                            // other mode MM_SHOW_NORMAL.
                            SDK.SHOWSTATE showState = (mmItemList[i].mmRaised == MM_RAISE_ITEM.MM_HIDE) ? SDK.SHOWSTATE.MM_SHOW_HOLD : SDK.SHOWSTATE.MM_SHOW_NORMAL;
                            // SetCoords is evaluated first and copies new coordinates into the
                            // cached placement as a side effect. A positive alarm timer makes this
                            // test true on every command, so a timer of 5 re-sends the window each
                            // time even with nothing else changed.
                            if (SetCoords(ref s._Parms.Window.WindowParms.Placement, mmItemList[i].mmPosition) || s._Parms.Window.WindowParms.TopMost != topMost || s._Parms.Window.WindowParms.ShowState != showState || s._Parms.Window.WindowParms.Alarm != mmItemList[i].mmAlarm.mmTimer || mmItemList[i].mmAlarm.mmTimer > 0)
                            {
                                s._Parms.Window.WindowParms.ShowState = showState;
                                s._Parms.Window.WindowParms.TopMost = topMost;
                                s._Parms.Window.WindowParms.Alarm = mmItemList[i].mmAlarm.mmTimer;

                                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.DarkGreen, "Handler - Changing Cordinates x {1} y {0} w {2} h {3} topMost {4} alarm {5}", s._Parms.Window.WindowParms.Placement.Top, s._Parms.Window.WindowParms.Placement.Left, s._Parms.Window.WindowParms.Placement.Right, s._Parms.Window.WindowParms.Placement.Bottom, s._Parms.Window.WindowParms.TopMost, s._Parms.Window.WindowParms.Alarm);
                                status = s.UpdateWindow(false);
                            }

                            // Set zoom if changed
                            if (SetZoom(ref s._Parms.Zoom.ZoomParms, mmItemList[i].mmPlayList[0].mmZoom))
                            {
                                // Reached only after SetZoom has copied the new values into the
                                // cached zoom parameters, so UpdateZoom sends the new rectangle;
                                // the dewarp branch below works the same way with UpdateDewarp.
                                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.DarkGreen, "Handler - Changing Zoom Parms");
                                s.UpdateZoom();
                            }

                            // Set dewarp if changed
                            if (SetDewarp(ref s._Parms.Dewarp.DewarpParms, mmItemList[i].mmPlayList[0].mmDewarp))
                            {
                                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.DarkGreen, "Handler - Changing Dewarp Parms");
                                status = s.UpdateDewarp();
                            }

                            // Audio enabled
                            if (s._Parms.AudioEnabled != mmItemList[i].mmPlayList[0].mmAudio.mmEnabled)
                            {
                                // Audio is compared with the cached flag and updated only on
                                // change.
                                s._Parms.AudioEnabled = mmItemList[i].mmPlayList[0].mmAudio.mmEnabled;
                                s.UpdateAudio();
                            }

                            // Marked sessions survive the removal pass; the item flag stops the
                            // creation loop from opening a second session for the same key.
                            s._Reuse = true; // Mark as being used
                            mmItemList[i].mmFlags |= (uint)MM_ITEM.BBItemFlags.MMITEM_F_CREATED;
                        }
                    }

                }

                // Remove all sessions not used - Using a new list if we remove an expired it will break out of loop
                List<MMSession> removeExpired = new List<MMSession>();
                // A session counts as expired when its _Reuse flag stayed false through the whole
                // matching pass.
                foreach (MMSession s in _MediaWindows)
                {
                    if (!s._Reuse)
                    {
                        removeExpired.Add(s);
                    }
                }

                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, "Handler - sessions {0} ToRemove {1} ", _MediaWindows.Count, removeExpired.Count);
                foreach (MMSession s in removeExpired)
                {
                    // Multicast entries and vision IDs are released before closing, so later
                    // sessions can claim the same arguments or marker. Only markers held in the
                    // vision ID list are released here.
                    if (MMJsonPrivate.IsStreamSource(s._mmType) && !string.IsNullOrEmpty(s._Parms.Open.Arguments))
                    {
                        this._mmMultiCast.Remove(s._Parms.Open.Arguments);
                    }
                    else if (s._mmType == MM_INPUT_TYPE.MM_CAPTURE && this._VisionID.Contains(s._Parms.ChildMarker))
                    {
                        this._VisionID.Remove(s._Parms.ChildMarker);
                    }
                    // Close is called before the session leaves the list; sessions already removed
                    // by the unexpected-exit callback are not in the list and never reach this
                    // point.
                    s.Close();
                    _MediaWindows.Remove(s);
                }

                // clean up all sessions if empty item list - This might not be necessary but it is safe if incremental update is used
                if (mmItemCount == 0)
                {
                    // With no items, no session was matched, so the removal pass above has already
                    // closed and removed every session; the clears then reset the multicast and
                    // capture marker tables, and GC.Collect forces a full collection.
                    foreach (MMSession s in _MediaWindows)
                    {
                        s.Close();
                    }
                    _MediaWindows.Clear();
                    _mmMultiCast.Clear();
                    _VisionID.Clear();
                    GC.Collect();
                }

                // Create new sessions if required
                for (i = 0; i < mmItemCount; i++)
                {
                    // Only create items not already handled
                    if ((mmItemList[i].mmFlags & (uint)MM_ITEM.BBItemFlags.MMITEM_F_CREATED) != (uint)MM_ITEM.BBItemFlags.MMITEM_F_CREATED)
                    {
                        // Items flagged as created in the matching pass are skipped and every
                        // other item gets a new session; an exception from one item is logged and
                        // the loop goes on with the next item.
                        try
                        {
                            MMSession session = null;
                            if (session == null)
                            {
                                // The first constructor argument is 0 when the appliance turns AR
                                // enforcement off (value 1) and 1 otherwise; SessionCallback is
                                // passed so crash and EOF events reach this handler.
                                session = new MMSession(Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 1 ? 0 : 1, null, SessionCallback);
                                // InitialiseSessionItem adds a placeholder source to an empty
                                // playlist, so the mmPlayList[0] reads below always find an entry.
                                InitialiseSessionItem(session, mmItemList[i]);
                                if (MMJsonPrivate.IsStreamSource(mmItemList[i].mmPlayList[0].mmType) && !string.IsNullOrEmpty(mmItemList[i].mmPlayList[0].mmArguments))
                                {
                                    // Stream arguments are registered with the multicast tracker
                                    // against this new session's parameters before Open, matching
                                    // what SetURL does on a source change.
                                    if (this._mmMultiCast.Add(mmItemList[i].mmPlayList[0].mmArguments, session._Parms) == true)
                                    {
                                        // Multicast use original to set source, but store streams arguments internally
                                        session._Parms.Open.Arguments = mmItemList[i].mmPlayList[0].mmArguments;
                                    }
                                }
                                else if (mmItemList[i].mmPlayList[0].mmType == MM_INPUT_TYPE.MM_CAPTURE && mmItemList[i].mmPlayList[0].mmSourceLabel.IndexOf("AV Input", StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    // A capture source whose label contains AV Input, in any
                                    // letter case, gets a child marker from GetVisionID that no
                                    // other session of this region holds.
                                    session._Parms.ChildMarker = this.GetVisionID();
                                }
                                // Open uses the context chosen by InitialiseSessionItem, which is
                                // INTERNAL when the appliance runs in single process mode.
                                status = session.Open(session._Parms.Context, mmItemList[i].mmPlayList[0].mmType);
                                if (status == MultiMedia.mmStatus.MM_STATUS_SUCCESS)
                                {
                                    // This is for naive WebUI which does not connect a event for end of play list triggers
                                    EmulateAnyPlaylist(mmItemList[i], session._eventTask);

                                    // Update OSD session - attach fail can sometimes cause a crash
                                    SetOSD(session, mmItemList[i].mmPlayList[0]);
                                    // On success the alarm is taken from the item and pushed with
                                    // UpdateWindow only when it is non-zero.
                                    session._Parms.Window.WindowParms.Alarm = mmItemList[i].mmAlarm.mmTimer;
                                    if (session._Parms.Window.WindowParms.Alarm != 0)
                                    {
                                        session.UpdateWindow(false);  // Set the alarm
                                    }
                                }
                                else    
                                {
                                    // A failed open is logged, and the session is still added
                                    // below, so the next command finds it by key and takes the
                                    // reuse path.
                                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: Create New Session {0} {1}", status, session._Parms.Open.URL);
                                }
                            }

                            if (session != null)
                            {
                                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, String.Format("Create New Session {0}", session._Parms.Open.URL));
                                _MediaWindows.Add(session);
                            }
                        }
                        catch (Exception e)
                        {
                            // Nothing is added to _MediaWindows for an item whose setup threw.
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Exception caught.", e);
                        }
                    }
                } // New sessions

                if (MMDebug._forceDebug >= 3) MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, "Handler - active session(s) {0} ", _MediaWindows.Count);
            }
        }


        /// <summary>
        /// Media client video setting change
        /// </summary>
        /// <param name="prev"></param>
        /// <param name="current"></param>
        /// <param name="force"></param>
        /// <returns>True if change required a command to a running client media session</returns>
        private bool SetDewarp(ref MultiMedia.MM_CLIENT_DEWARP prev, MM_DEWARP current, bool force = false)
        {
            // Copies all dewarp fields into the cached struct, passed by ref so the copy lands
            // inside the session parameters, when force is set or any compared field differs; true
            // tells the caller that UpdateDewarp is needed.
            if (force || prev.BSessionEnabled != current.BSessionEnabled || prev.PanoFactor != current.PanoFactor || prev.FOV != current.FOV || prev.XAngle != current.XAngle || prev.YAngle != current.YAngle || prev.BHorViewMode != current.BHorViewMode || prev.FOVRot != current.FOVRot || prev.YCenter != current.YCenter || prev.XCenter != current.XCenter || prev.Radius != current.Radius || prev.HStretch != current.HStretch)
            {
                prev.BSessionEnabled = current.BSessionEnabled;
                prev.PanoFactor = current.PanoFactor;
                prev.FOV = current.FOV;
                prev.XAngle = current.XAngle;
                prev.XAngleB = current.XAngleB;
                prev.YAngle = current.YAngle;
                prev.BHorViewMode = current.BHorViewMode;
                prev.FOVRot = current.FOVRot;
                prev.YCenter = current.YCenter;
                prev.XCenter = current.XCenter;
                prev.Radius = current.Radius;
                prev.HStretch = current.HStretch;

                return true;
            }

            return false;
        }


        /// <summary>
        /// Media client video setting change
        /// </summary>
        /// <param name="prev"></param>
        /// <param name="current"></param>
        /// <param name="force"></param>
        /// <returns>True if change required a command to a running client media session</returns>
        private bool SetZoom(ref MultiMedia.MM_RECT prev, MM_POSITION current, bool force = false)
        {
            // An empty or inverted zoom rectangle is replaced by the full 0 to 100 range; top 40
            // with bottom 40, for example, becomes top 0, left 0, right 100, bottom 100 before the
            // comparison.
            if (current.mmBottom <= current.mmTop || current.mmRight <= current.mmLeft)
            {
                current.mmBottom = 100;
                current.mmTop = 0;
                current.mmRight = 100;
                current.mmLeft = 0;
            }
            // Differences are judged after that normalisation, so a second invalid rectangle
            // compares equal to the cached full range and causes no further update.
            if (force || prev.Top != current.mmTop || prev.Left != current.mmLeft || prev.Right != current.mmRight || prev.Bottom != current.mmBottom)
            {
                prev.Top = current.mmTop;
                prev.Left = current.mmLeft;
                prev.Right = current.mmRight;
                prev.Bottom = current.mmBottom;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Window parms set region coordinates. Client caches client region coords internally to avoid unneessary PInvoke handling. 
        /// </summary>
        /// <param name="prev">Session previous settings</param>
        /// <param name="current">Requested new region coordinates</param>
        /// <param name="force">True if previous settings should be forced to be overwritten</param>
        /// <returns>True if change required a command to a running client media session</returns>
        private bool SetCoords(ref MultiMedia.MM_RECT prev, MM_POSITION current, bool force = false)
        {
            // Unlike SetDewarp and SetZoom, force is ignored here. On a new session it only
            // matters that the fields are copied whenever they differ.
            // The core sends the item's edges in user coordinates; the back ends read Left/Top on
            // the virtual screen and Right/Bottom as width and height.
            int left = MMWinSettings.MMDisplay.userToRealX(current.mmLeft), top = MMWinSettings.MMDisplay.userToRealY(current.mmTop);
            // Width and height come from the raw user edges, while left and top go through
            // userToRealX and userToRealY; left 10 with right 60, for example, stores Right 50.
            int width = current.mmRight - current.mmLeft, height = current.mmBottom - current.mmTop;
            // True only when one of the four stored values changes, which lets HandleHTTPCommand
            // skip UpdateWindow for an unchanged position.
            if (prev.Top != top || prev.Left != left || prev.Bottom != height || prev.Right != width)
            {
                prev.Top = top;
                prev.Left = left;
                prev.Bottom = height;
                prev.Right = width;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Player item playback change
        /// </summary>
        /// <param name="sessionState">Media session play state, shared by reference</param>
        /// <param name="itemPaused">Expected paused state</param>
        /// <returns>True if change required a command to a running client media session</returns>
        private bool SetPlay(ref STATE sessionState, bool itemPaused)
        {
            // Returns false only for PLAYING with play requested or PAUSED with pause requested;
            // any other state reports a change. sessionState is read here but never written.
            if (sessionState == STATE.PLAYING && itemPaused == false) return false;
            if (sessionState == STATE.PAUSED && itemPaused == true) return false;

            return true;
        }




        /// <summary>
        /// Fills a new session's parameters from the item's first playlist entry before Open; it
        /// can change the item itself, adding a placeholder source or turning an unknown type into
        /// a stream.
        /// </summary>
        private void InitialiseSessionItem(MMSession s, MM_ITEM itemBB)
        {
            if (itemBB.mmPlayList.Count == 0)
            {
                itemBB.mmPlayList.Add(new MM_SOURCE());
            }
            // An unknown type is opened as a stream with the placeholder resource mmTypeUnknown;
            // an empty resource on a known type becomes the URL mmResourceUnknown instead.
            if (itemBB.mmPlayList[0].mmType == MM_INPUT_TYPE.MM_TYPE_UNKNOWN)
            {
                itemBB.mmPlayList[0].mmType = MM_INPUT_TYPE.MM_STREAM;
                itemBB.mmPlayList[0].mmResource = "mmTypeUnknown";
            }

            if (!string.IsNullOrEmpty(itemBB.mmPlayList[0].mmResource))
            {
                s._Parms.Open.URL = itemBB.mmPlayList[0].mmResource;
            }
            else
            {
                s._Parms.Open.URL = "mmResourceUnknown";
            }

            // HandleHTTPCommand and SessionCallback use this key to find the session again.
            s._Parms.stringID = this._mmRegionID + ":" + itemBB.mmItemID;
            s._Parms.Source.SourceID = itemBB.mmPlayList[0].mmSourceID;
            // The context is changed only in single process mode; otherwise the session parameters
            // keep whatever context they already hold.
            if (Program.mmApplianceVirtual.MM_CFG_SINGLE_PROCESS == 1) s._Parms.Context = SDK.CONTEXT.INTERNAL;
            s._Parms.ARGBTheme = Program.mmApplianceVirtual.MM_CFG_RGB_THEME;
            s._Parms.TimeoutMS = Program.mmApplianceVirtual.MM_CFG_TIMEOUT_MS;
            // A log directory is passed only when forced logging is on (value 1).
            s._Parms.Logpath = MMDebug._forceLogs == 1 ? MMDebug._forceLogDir : null;
            // The setter results are ignored here; the calls only fill the cached window, dewarp
            // and zoom values that later commands compare against.
            SetCoords(ref s._Parms.Window.WindowParms.Placement, itemBB.mmPosition, true);
            SetDewarp(ref s._Parms.Dewarp.DewarpParms, itemBB.mmPlayList[0].mmDewarp, true);
            SetZoom(ref s._Parms.Zoom.ZoomParms, itemBB.mmPlayList[0].mmZoom, true);
            s._Parms.Play.PlayParms.Speed = itemBB.mmPlayList[0].mmPlay.mmSpeed;
            s._Parms.Play.PlayParms.BReverse = Convert.ToUInt32(itemBB.mmPlayList[0].mmPlay.mmReverse);
            s._Parms.Play.StartTime = itemBB.mmPlayList[0].mmPlay.mmStartTime;
            s._Parms.Play.EndTime = itemBB.mmPlayList[0].mmPlay.mmEndTime;
            s._Parms.Window.WindowParms.Alarm = itemBB.mmAlarm.mmTimer;
            s._Parms.Window.WindowParms.AlarmRGB = itemBB.mmAlarm.mmRGB;
            s._Parms.Window.WindowParms.ShowState = itemBB.mmRaised == MM_RAISE_ITEM.MM_HIDE ? SDK.SHOWSTATE.MM_SHOW_HOLD : SDK.SHOWSTATE.MM_SHOW_NORMAL;
            s._Parms.Window.WindowParms.TopMost = (itemBB.mmRaised == MM_RAISE_ITEM.MM_NONE || itemBB.mmRaised == MM_RAISE_ITEM.MM_HIDE) ? false : true;

            s._Parms.Open.URLSecondary = itemBB.mmPlayList[0].mmSecondary;
            s._Parms.Open.UserName = MMIPHelper.DecodeBase64(itemBB.mmPlayList[0].mmUsername);
            s._Parms.Open.PassWord = MMIPHelper.DecodeBase64(itemBB.mmPlayList[0].mmPassword);
            s._Parms.Open.PlayListCount = (uint)itemBB.mmPlayList.Count;
            s._Parms.Open.Arguments = itemBB.mmPlayList[0].mmArguments;
            s._Parms.Open.OpenParms.CacheVideo = itemBB.mmPlayList[0].mmPlaybackCache;
            // Same rule as SetURL: mmPreferUDP 1 gives BNetTCP 0, any other value 1.
            s._Parms.Open.OpenParms.BNetTCP = (itemBB.mmPlayList[0].mmPreferUDP == 1) ? 0u : 1u;
            s._Parms.Open.Reserved = itemBB.mmPlayList[0].mmReserved;

            s._Parms.AudioEnabled = itemBB.mmPlayList[0].mmAudio.mmEnabled;
        }

        private uint GetVisionID()
        {
            // Markers start at _indexID * 100, and the first free value upward is taken; region
            // index 2 with 200 and 201 in use yields 202. The marker stays in _VisionID until its
            // session is closed in HandleHTTPCommand or the region is emptied.
            uint baseID = (uint)(_indexID * 100); // 0-N indexID
            while (_VisionID.Contains(baseID)) baseID++;
            _VisionID.Add(baseID);
            return baseID;
        }

        /// <summary>
        /// Sessions call this with their own parameters; only unexpected exits and media EOFs are
        /// handled, and every other event is ignored.
        /// </summary>
        public void SessionCallback(MMComms.MMGeneralCommsEventArgs e, SDK.MMParameters parms)
        {
            switch (e.CommsEvent)
            {

                // Remove from list if client crashed etc.
                case MMComms.MM_EVENT_COMMS.MM_UNEXPECTED_EXIT:
                    // The exited session is dropped from the list under the lock without a call to
                    // Close; only the first entry with the matching key is removed.
                    lock (this._sessionListLock)
                    {
                        for (int i = 0; i < _MediaWindows.Count; i++)
                        {
                            if (_MediaWindows[i]._Parms.stringID == parms.stringID)
                            {
                                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.DarkGreen, "Warning: session crash or manual close detected " + _MediaWindows[i]._Parms.Open.URL);
                                _MediaWindows.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    break;

                case MMComms.MM_EVENT_COMMS.MM_MEDIA_EOF:
                    // An EOF is posted only when the event's Reserved text contains this session's
                    // URL, so an EOF naming another resource is not posted.
                    if (e.Reserved.ToString().Contains(parms.Open.URL))
                    {
                        // Post EOF
                        MM_MESSAGE mmEventMessage = new MM_MESSAGE();
                        // The result is the session key regionID:itemID, the same form the
                        // emulated EOF uses.
                        mmEventMessage.mmResult = string.Format("{0}", parms.stringID);
                        mmEventMessage.mmMessage = "MM_PLAYLIST_EOF";
                        MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Red, string.Format("REAL EOF POST {0} msg: ({1})", parms.Open.URL, e.Reserved.ToString()));
                        Program.PostMessage(JsonConvert.SerializeObject(mmEventMessage, Formatting.None));
                    }
                    break;

                default:
                    break;

            } // switch

        } // SessionCallback

    } // End Handler


}
