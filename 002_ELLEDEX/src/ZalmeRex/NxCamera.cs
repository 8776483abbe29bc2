/*
 * Keeps a shared in-memory table of cameras built from server info and uses it to turn a playlist
 * item's resource id into a stream URL. FullInfoUpdate and the individual Update methods upsert
 * one entry per camera id, and each fills only its own fields: names and physical id, user
 * attributes, dewarping text, dual-streaming flags, per-stream frame rates and resolutions.
 * GetSourceDetails asks GetCRDPreferences to find the entry by camera id or physical id, choose
 * stream 0 or 1, and set the label and dewarping. It then builds the final URL and playback
 * settings. Every read and write of the table happens under one lock.
 */
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZalmeRex
{
    public static class NxCamera
    {
        /// <summary>
        /// One entry per camera id after brace trimming. Nothing in this class removes entries.
        /// </summary>
        static List<BBCameraEx>    _BBCameras = new List<BBCameraEx>();
        /// <summary>
        /// Guards _BBCameras. Each Update method and GetCRDPreferences hold it across the whole
        /// scan-then-add, so two threads cannot both add the same id.
        /// </summary>
        static readonly object              _SyncLock = new object();
        /// <summary>
        /// Merged view of one camera. Its fields are filled by different update paths, so any of
        /// them may still be null, false or zero when read. The stream arrays are indexed by stream
        /// number, with stream 0 first.
        /// </summary>
        class BBCameraEx
        {
            public string cameraId { get; set; }
	        public string physicalId { get; set; }
            public string logicalId { get; set; }
            public string mac { get; set; }
            public string name { get; set; }
	        public bool disableDualStreaming { get; set; }
	        public string cameraName { get; set; }
	        public string dewarpingParams { get; set; }
	        public bool manuallyAddedDualStreaming { get; set; }
	        public bool autoAddedDualStreaming { get; set; }
	        public int[] streamX { get; set; }
            public int[] streamY { get; set; }
	        public int[] streamFPS { get; set; }
        }
        /// <summary>
        /// Compares ids after dropping leading and trailing braces, so "{abc}" matches "abc". The
        /// compare is case-sensitive, and a null or empty value on either side never matches.
        /// </summary>
        public static bool MatchIDs(string a, string b)
        {
            if (String.IsNullOrEmpty(a) || String.IsNullOrEmpty(b))
                return false;
            a = a.TrimStart('{').TrimEnd('}');
            b = b.TrimStart('{').TrimEnd('}');
            if (a == b)
                return true; 
            return false;
        }
        /// <summary>
        /// Label preference is the user-set cameraName, then the server name, then the id itself.
        /// </summary>
        private static string GetCameraLabel(BBCameraEx camera)
        {
            if (!String.IsNullOrEmpty(camera.cameraName))
                return camera.cameraName;
            if (!String.IsNullOrEmpty(camera.name))
                return camera.name;
            return camera.cameraId;
        }
        /// <summary>
        /// Feeds each list of a full server dump through the matching upsert, skipping any null
        /// list. Each call takes the lock on its own. Because every upsert creates a missing entry,
        /// attributes or properties seen before their camera still land in the right entry.
        /// </summary>
        public static void FullInfoUpdate(nxParams fullInfo)
        {
            if (fullInfo.cameras != null)
            {
                foreach (nxCamera camera in fullInfo.cameras)
                {
                    UpdateCamera(camera);
                }
            }
            if (fullInfo.cameraUserAttributesList != null)
            {
                foreach (nxCamerauserAttribute attribute in fullInfo.cameraUserAttributesList)
                {
                    UpdateAttribute(attribute);
                }
            }
            if (fullInfo.allProperties != null)
            {
                foreach (nxAllproperty property in fullInfo.allProperties)
                {
                    UpdateProperty(property);
                }
            }
        }
        /// <summary>
        /// Upserts the name and physical id and returns false only for a missing id. The passed
        /// object's ids are trimmed in place, so the caller sees the brace-free values afterwards.
        /// </summary>
        public static bool UpdateCamera(nxCamera camera)
        {
            lock(_SyncLock)
            {
                if (String.IsNullOrEmpty(camera.id))
                    return false;
                camera.id = camera.id.TrimStart('{').TrimEnd('}');
                if (camera.physicalId != null)
                    camera.physicalId = camera.physicalId.TrimStart('{').TrimEnd('}');

                // Linear scan: the first matching entry is updated and the method returns, leaving
                // that entry's other fields untouched.
                for (int i = 0; i < _BBCameras.Count; i++)
                {
                    if (MatchIDs(camera.id, _BBCameras[i].cameraId))
                    {
                        _BBCameras[i].physicalId = camera.physicalId;
                        _BBCameras[i].name = camera.name;
                        return true;
                    }
                }
                // With no entry yet, a new one is created carrying only these fields. Attribute
                // and property fields keep their defaults until their own updates arrive.
                BBCameraEx t = new BBCameraEx();
                t.cameraId = camera.id;
                t.physicalId = camera.physicalId;
                t.name = camera.name;
                _BBCameras.Add(t);
                return true;
            }
        }
        /// <summary>
        /// Same upsert pattern for user attributes: the dual-streaming switch, dewarping text and
        /// display name. A later dewarpingMediaParams property writes the same dewarpingParams
        /// field, so whichever arrives last wins.
        /// </summary>
        public static bool UpdateAttribute(nxCamerauserAttribute cameraUserAttribute)
        {
            lock(_SyncLock)
            {
                if (String.IsNullOrEmpty(cameraUserAttribute.cameraId))
                    return false;
                cameraUserAttribute.cameraId = cameraUserAttribute.cameraId.TrimStart('{').TrimEnd('}');

                for (int i = 0; i < _BBCameras.Count; i++)
                {
                    if (MatchIDs(cameraUserAttribute.cameraId, _BBCameras[i].cameraId))
                    {
                        _BBCameras[i].disableDualStreaming = cameraUserAttribute.disableDualStreaming;
                        _BBCameras[i].dewarpingParams = cameraUserAttribute.dewarpingParams;
                        _BBCameras[i].cameraName = cameraUserAttribute.cameraName;
                        return true;
                    }
                }
                BBCameraEx t = new BBCameraEx();
                t.cameraId = cameraUserAttribute.cameraId;
                t.disableDualStreaming = cameraUserAttribute.disableDualStreaming;
                t.dewarpingParams = cameraUserAttribute.dewarpingParams;
                t.cameraName = cameraUserAttribute.cameraName;
                _BBCameras.Add(t);
                return true;
            }
        }
        /// <summary>
        /// Dispatches on the property name to one of five cases, and any other name falls through
        /// to the final false. The dewarping and both dual-streaming cases return true. The bitrate
        /// and media-stream cases return false whether or not data was stored. Parse errors
        /// anywhere are logged and also give false.
        /// </summary>
        public static bool UpdateProperty(nxAllproperty property)
        {
            lock (_SyncLock)
            {
                try
                {
                    string DualStreamAddedManually = "hasDualStreaming"; // name for manual adding of dual streaming
                    string DualStreamAddedAutomatic = "mediaCapabilities"; // name for automatic adding of dual streaming
                    string BitrateInfo = "bitrateInfos";
                    string MediaStreams = "mediaStreams";
                    string DewarpingMedia = "dewarpingMediaParams";
                    if (String.IsNullOrEmpty(property.resourceId))
                        return false;
                    property.resourceId = property.resourceId.TrimStart('{').TrimEnd('}');
                    MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, string.Format("\t>>>>UpdateProperty {0} {1}", property.resourceId, property.name));

                    // Stores the raw value string; it is parsed later, by
                    // NXDewarp.ParseMediaString inside GetCRDPreferences.
                    if (property.name == DewarpingMedia)
                    {
                        for (int i = 0; i < _BBCameras.Count; i++)
                        {
                            if (MatchIDs(property.resourceId, _BBCameras[i].cameraId))
                            {
                                _BBCameras[i].dewarpingParams = property.value;
                                return true;
                            }
                        }
                        BBCameraEx t = new BBCameraEx();
                        t.cameraId = property.resourceId;
                        t.dewarpingParams = property.value;
                        _BBCameras.Add(t);
                        return true;
                    }
                    else if (property.name == DualStreamAddedManually)
                    {
                        for (int i = 0; i < _BBCameras.Count; i++)
                        {
                            if (MatchIDs(property.resourceId, _BBCameras[i].cameraId))
                            {
                                // Only the exact text "1" sets the flag; anything else clears it.
                                _BBCameras[i].manuallyAddedDualStreaming = (property.value.ToString() == "1") ? true : false;
                                return true;
                            }
                        }
                        BBCameraEx t = new BBCameraEx();
                        t.cameraId = property.resourceId;
                        t.manuallyAddedDualStreaming = (property.value.ToString() == "1") ? true : false;
                        _BBCameras.Add(t);
                        return true;
                    }
                    else if (property.name == DualStreamAddedAutomatic)
                    {
                        for (int i = 0; i < _BBCameras.Count; i++)
                        {
                            if (MatchIDs(property.resourceId, _BBCameras[i].cameraId))
                            {
                                 // Reads the ten characters after the "hasDualStreaming" key and
                                 // looks for "true" in them. If the key is absent, the flag is
                                 // cleared, and a value ending early shortens the window.
                                 string Data = property.value.ToString();
                                 // Worked example: for Data = {"hasDualStreaming":true}, IndexOf
                                 // gives 2 and StartIndex becomes 18. The window is the seven
                                 // remaining characters, closing quote included, and they contain
                                 // "true". When IndexOf returns -1, the sum is 15, below the key
                                 // length of 16, which is how a missing key is detected.
                                 int StartIndex = Data.IndexOf(DualStreamAddedManually, 0);
                                 StartIndex += DualStreamAddedManually.Length;
                                 string value = (StartIndex < DualStreamAddedManually.Length) ? "" : Data.Substring(StartIndex, Math.Min(10, Data.Length - StartIndex));
                                _BBCameras[i].autoAddedDualStreaming = (value.Contains("true")) ? true : false;
                                return true;
                            }
                        }
                        BBCameraEx t = new BBCameraEx();
                        t.cameraId = property.resourceId;
                        {
                            // Same window test as in the update branch, applied to the new entry.
                            string Data = property.value.ToString();
                            int StartIndex = Data.IndexOf(DualStreamAddedManually, 0);
                            StartIndex += DualStreamAddedManually.Length;
                            string value = (StartIndex < DualStreamAddedManually.Length) ? "" : Data.Substring(StartIndex, Math.Min(10, Data.Length - StartIndex));
                            t.autoAddedDualStreaming = (value.Contains("true")) ? true : false;
                        }
                        _BBCameras.Add(t);
                        return true;
                    }
                    else if (property.name == BitrateInfo)
                    {
                        // Keeps each stream's actualFps cast to int, so 29.97 becomes 29. A null
                        // result or an empty streams list stores nothing.
                        nxRootBitRateInfo bitRate = JsonConvert.DeserializeObject<nxRootBitRateInfo>(property.value);
                        if (bitRate != null && bitRate.streams.Count > 0)
                        {
                            for (int i = 0; i < _BBCameras.Count; i++)
                            {
                                if (MatchIDs(property.resourceId, _BBCameras[i].cameraId))
                                {
                                    // Replaces the whole array, so a camera that now reports fewer
                                    // streams loses its old higher-numbered entries.
                                    _BBCameras[i].streamFPS = new int[bitRate.streams.Count];
                                    for (int j = 0; j < bitRate.streams.Count; j++)
                                    {
                                        _BBCameras[i].streamFPS[j] = (int)bitRate.streams[j].actualFps;
                                    }
                                    return false;
                                }
                            }
                            BBCameraEx t = new BBCameraEx();
                            t.cameraId = property.resourceId;
                            t.streamFPS = new int[bitRate.streams.Count];
                            for (int j = 0; j < bitRate.streams.Count; j++)
                            {
                                t.streamFPS[j] = (int)bitRate.streams[j].actualFps;
                            }
                            _BBCameras.Add(t);
                        }
                        return false;
                    }
                    else if (property.name == MediaStreams)
                    {
                        // Resolutions are parsed per stream. A stream whose text does not parse
                        // keeps 0 in both arrays at its index.
                        nxRootMediaStreams media = JsonConvert.DeserializeObject<nxRootMediaStreams>(property.value);
                        if (media != null && media.streams.Count > 0)
                        {
                            for (int i = 0; i < _BBCameras.Count; i++)
                            {
                                if (MatchIDs(property.resourceId, _BBCameras[i].cameraId))
                                {
                                    _BBCameras[i].streamX = new int[media.streams.Count];
                                    _BBCameras[i].streamY = new int[media.streams.Count];
                                    for (int j = 0; j < media.streams.Count; j++)
                                    {
                                        int x = 0;
                                        int y = 0;
                                        if (parseCameraExRes(media.streams[j].resolution,out x,out y))
                                        {
                                            _BBCameras[i].streamX[j] = x;
                                            _BBCameras[i].streamY[j] = y;
                                        }                                       
                                    }
                                    return false;
                                }
                            }
                            BBCameraEx t = new BBCameraEx();
                            t.streamX = new int[media.streams.Count];
                            t.streamY = new int[media.streams.Count];
                            t.cameraId = property.resourceId;
                            for (int j = 0; j < media.streams.Count; j++)
                            {
                                int x = 0;
                                int y = 0;
                                if (parseCameraExRes(media.streams[j].resolution, out x, out y))
                                {
                                    t.streamX[j] = x;
                                    t.streamY[j] = y;
                                }
                            }
                            _BBCameras.Add(t);
                        }
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, "UpdateProperty parsing error:\n{0} Exception caught.", ex);
                }
            }
            return false;
        }
        /// <summary>
        /// Splits at the first "x", so "1920x1080" gives 1920 and 1080. Int32.TryParse accepts
        /// surrounding spaces, as in the sample below. With no "x", or a non-number on either side,
        /// it returns false with both outputs 0.
        /// </summary>
        static bool parseCameraExRes(string resolution,out int x, out int y)
        {
            int pos = resolution.IndexOf("x", 0);
            //                 " 5120x2880 "
            if (pos != -1)
            {
                if (Int32.TryParse(resolution.Substring(0, pos), out x) && Int32.TryParse(resolution.Substring(pos+1), out y))
                    return true;
            }
            x = 0;
            y = 0;
            return false;
        }
        /// <summary>
        /// Debug dump of every public property through reflection, followed by one line each for
        /// streams 0 and 1 showing only the positive values. Errors are logged, not thrown.
        /// </summary>
        private static void PrintCamera(BBCameraEx myObj)
        {
            try
            {
                System.Reflection.PropertyInfo[] properties = myObj.GetType().GetProperties();
                foreach(System.Reflection.PropertyInfo property in properties )
                {
                    MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, property.Name + ": " + property.GetValue(myObj, null));
                }
                string resLine1 = "[1]";
                string resLine2 = "[2]";
                if (myObj.streamX != null && myObj.streamX[0] > 0)
                    resLine1 += String.Format(" width {0}", myObj.streamX[0]);
                if (myObj.streamY != null && myObj.streamY[0] > 0)
                    resLine1 += String.Format(" height {0}",  myObj.streamY[0]);
                if (myObj.streamFPS != null && myObj.streamFPS[0] > 0)
                    resLine1 += String.Format(" fps {0}", myObj.streamFPS[0]);

                if (myObj.streamX != null && myObj.streamX.Length > 1 && myObj.streamX[1] > 0)
                    resLine2 += String.Format(" width {0}", myObj.streamX[1]);
                if (myObj.streamY != null && myObj.streamY.Length > 1 && myObj.streamY[1] > 0)
                    resLine2 += String.Format(" height {0}", myObj.streamY[1]);
                if (myObj.streamFPS != null && myObj.streamFPS.Length > 1 && myObj.streamFPS[1] > 0)
                    resLine2 += String.Format(" fps {0}", myObj.streamFPS[1]);

                MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, "Resolutions");
                MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, resLine1);
                MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, resLine2);


            }
			catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1,ConsoleColor.Black, "{0} NxCameras PrintProperties.", ex);
            }
        }
        public static void PrintCameraGroups()
        {
            lock (_SyncLock)
            {
            }
        }
        /// <summary>
        /// Looks up the item's first playlist resource by camera id or physical id, so the item
        /// must have at least one playlist entry. On a match it rewrites the resource to the camera
        /// id, sets the label and stream, and returns true. Without a match nothing is changed,
        /// stream is left as passed in, and the method returns false.
        /// </summary>
        static bool GetCRDPreferences(MM_ITEM mmItem, ref int stream)
        {
            lock (_SyncLock)
            {
                for (int i = 0; i < _BBCameras.Count; i++)
                {
                    if (MatchIDs(_BBCameras[i].cameraId, mmItem.mmPlayList[0].mmResource) || MatchIDs(_BBCameras[i].physicalId, mmItem.mmPlayList[0].mmResource))
                    {
                        mmItem.mmPlayList[0].mmResource = _BBCameras[i].cameraId;
                        mmItem.mmPlayList[0].mmSourceLabel = GetCameraLabel(_BBCameras[i]);
                        stream = 0;
                        /* check if we should use second stream option */
                        if ((Program._cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN) == (int)MM_CRD_FLAGS.MM_CRD_FLG_MAIN || (Program._cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL) == (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL)
                        {
                            if (_BBCameras[i].manuallyAddedDualStreaming || _BBCameras[i].autoAddedDualStreaming)
                            {
                                if (!_BBCameras[i].disableDualStreaming)
                                {
                                    // With the ALL bit, stream 1 is taken only when stream 0's
                                    // pixel rate beats 1920x1080 at 30 fps. For example, 3840 x
                                    // 2160 x 30 = 248,832,000 exceeds 62,208,000, so stream 1 is
                                    // used, while 1280 x 720 x 30 = 27,648,000 stays on stream 0.
                                    // Missing or zero stream 0 values also keep stream 0. With
                                    // only MAIN set, stream 1 is used outright.
                                    if ((Program._cred.MM_CRD_FLAGS & (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL) == (int)MM_CRD_FLAGS.MM_CRD_FLG_ALL)
                                    {
                                        if (_BBCameras[i].streamFPS != null && _BBCameras[i].streamFPS[0] > 0 &&
                                            _BBCameras[i].streamX != null && _BBCameras[i].streamX[0] > 0 &&
                                            _BBCameras[i].streamY != null && _BBCameras[i].streamY[0] > 0)
                                        {
                                            if ((_BBCameras[i].streamX[0] * _BBCameras[i].streamY[0] * _BBCameras[i].streamFPS[0]) > (1920*1080*30) )
                                            {
                                                stream = 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        stream = 1;
                                    }
                                    // This override runs after the flag checks, so region and
                                    // desktop raises end on stream 0 whatever the flags chose.
                                    if (mmItem.mmRaised == MM_RAISE_ITEM.MM_REGION ||
                                        mmItem.mmRaised == MM_RAISE_ITEM.MM_DESKTOP)
                                    {
                                        stream = 0; // region is probably a cut out, stream 0 is highest resolution
                                    }
                                }
                            }
                        }

                        // When flag value 16 is clear, the label is the source label. At debug
                        // level 1 or above, it also gets the chosen stream's size and rate, or
                        // "[Info Unknown]" when those are not known.
                        if ((Program._cred.MM_CRD_FLAGS & 16) != 16)
                        {  // show label if not disabled
                            mmItem.mmPlayList[0].mmOSD.mmLabel = mmItem.mmPlayList[0].mmSourceLabel;
                            if (MMDebug._forceDebug >= 1)
                            {
                                if (stream == 0 && _BBCameras[i].streamFPS != null && _BBCameras[i].streamFPS[0] > 0 &&
                                    _BBCameras[i].streamX != null && _BBCameras[i].streamX[0] > 0 &&
                                    _BBCameras[i].streamY != null && _BBCameras[i].streamY[0] > 0)
                                {
                                    mmItem.mmPlayList[0].mmOSD.mmLabel += String.Format(" [{0}x{1}@{2}]", _BBCameras[i].streamX[0], _BBCameras[i].streamY[0], _BBCameras[i].streamFPS[0]);
                                }
                                else if (stream == 1 && _BBCameras[i].streamFPS != null && _BBCameras[i].streamFPS.Length > 1 &&
                                    _BBCameras[i].streamX != null && _BBCameras[i].streamX.Length > 1 &&
                                    _BBCameras[i].streamY != null && _BBCameras[i].streamY.Length > 1)
                                {
                                    mmItem.mmPlayList[0].mmOSD.mmLabel += String.Format(" [{0}x{1}@{2}]", _BBCameras[i].streamX[1], _BBCameras[i].streamY[1], _BBCameras[i].streamFPS[1]);
                                }
                                else
                                {
                                    mmItem.mmPlayList[0].mmOSD.mmLabel += " [Info Unknown]";
                                }
                            }
                        }


                        /* initial dewarping comes from camera attributes */
                        if (mmItem.mmPlayList[0].mmDewarp.BSessionEnabled == 1)
                        {
                            NXDewarp.ParseMediaString(_BBCameras[i].dewarpingParams, ref mmItem.mmPlayList[0].mmDewarp);
                        }

                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Turns the item's first playlist resource into a server URL of the form
        /// {_nx_rtsp}://{address}:{port}/{cameraId}. It appends ?stream=1 when GetCRDPreferences
        /// picked the second stream. An empty resource leaves the item unchanged.
        /// </summary>
        public static void GetSourceDetails(MM_ITEM mmItem, List<string> nxServerList)
        {
            if (!String.IsNullOrEmpty(mmItem.mmPlayList[0].mmResource))
            {
                int stream = 0; 
                if (!GetCRDPreferences(mmItem, ref stream))
                {
                    /* could not find it? check if its a local server */
                    foreach(string server in nxServerList)
                    {
                        // A resource containing one of the server names is played as a local
                        // application instead, and the method returns before any URL is built.
                        if (mmItem.mmPlayList[0].mmResource.Contains(server))
                        {
                            mmItem.mmPlayList[0].mmType = MM_INPUT_TYPE.MM_APPLICATION;
                            mmItem.mmPlayList[0].mmResource = "app_resource_monitor.exe";
                            return;
                        }
                    }
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: unable to determine url for: "+ mmItem.mmPlayList[0].mmResource);
                    // The placeholder still goes through the URL formatting below with stream 0,
                    // so the item ends up as a server source whose path is that placeholder.
                    mmItem.mmPlayList[0].mmResource = "unable-to-determine-url";
                    mmItem.mmPlayList[0].mmSourceLabel = mmItem.mmPlayList[0].mmResource;
                }
                if (stream != 0)
                {
                    mmItem.mmPlayList[0].mmResource = String.Format("{0}://{1}:{2}/{3}?stream={4}", Program._nx_rtsp, Program._cred.MM_CRD_IPV4_ADDRESS, Program._cred.MM_CRD_PORT_ACCESS, mmItem.mmPlayList[0].mmResource, stream);
                }
                else
                {
                    mmItem.mmPlayList[0].mmResource = String.Format("{0}://{1}:{2}/{3}", Program._nx_rtsp, Program._cred.MM_CRD_IPV4_ADDRESS, Program._cred.MM_CRD_PORT_ACCESS, mmItem.mmPlayList[0].mmResource);
                }
                mmItem.mmPlayList[0].mmPlaybackCache = (uint)Program._cred.MM_CRD_VIDEO_CACHE;
                mmItem.mmPlayList[0].mmType = MM_INPUT_TYPE.MM_SERVER;
                mmItem.mmPlayList[0].mmSourceGroupID = Program._cred.MM_CRD_GUID;
                // The UDP preference is 1 only when the FL_UDP bit is set in the credential flags.
                mmItem.mmPlayList[0].mmPreferUDP = ((Program._cred.MM_CRD_FLAGS & (int)MMConst.MM_FLAGS.FL_UDP) == (int)MMConst.MM_FLAGS.FL_UDP) ? ((uint)1) : ((uint)0);
            }
        }
    }
}
