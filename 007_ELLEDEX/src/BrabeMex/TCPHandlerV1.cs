/*
 * Serves as a text-command endpoint that opens, reconfigures and closes media sessions and also
 * answers device, layout, input and web requests. HandleTCPCommand matches the command prefix
 * case-insensitively, holds _SyncLock for the whole dispatch, and passes the payload to parser
 * helpers that fill an MMParameters or MM_RECT from " -key=value" tokens before it calls the
 * matching MMSession method. Open sessions live in _MediaWindows and are found by numeric id
 * through GetSession, and new ids come from the _ID counter through GetNextAvailableID. Successful
 * commands usually reply with "id=N" lines plus, while callback clients are registered, a copy of
 * the command, and failures end in one "error=0x..." line built from the last status. UpGrade must
 * have produced a native interface handle before a session can be opened in the internal context,
 * and Dispose releases that handle.
 */
using MultiMedia;
using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Threading;
using BrabeMex.MMWinSettings;
using System.Threading.Tasks;
using System.Globalization;

namespace BrabeMex
{
    /// <summary>
    /// Holds a session list, an id counter and a native interface handle as instance state; the
    /// list and counter are read and changed by the helpers that HandleTCPCommand calls while it
    /// holds _SyncLock.
    /// </summary>
    class TCPHandlerV1 : MMTCPServerHandler, IDisposable
    {


        /// <summary>
        /// Locked by HandleTCPCommand for each command and again by GetCameraGroupString, which
        /// runs inside that dispatch; C# lock is re-entrant on the same thread, so the nested lock
        /// does not block.
        /// </summary>
        readonly Object _SyncLock;
#region mmArrays
        /// <summary>
        /// Every session opened by -OPEN, -CHILD or -LAYOUT is appended here on success and found
        /// again by a linear scan on _Parms.uintID; -CLOSE removes one entry and CloseSessions
        /// empties the list.
        /// </summary>
        private List<MMSession> _MediaWindows = new List<MMSession>();
        /// <summary>
        /// Last id handed out; GetNextAvailableID increments before it checks, so the first
        /// automatic id after a reset is 1001, not 1000.
        /// </summary>
        private UInt32 _ID = 1000;

        /// <summary>
        /// Zero until UpGrade loads the native interface; a nonzero value is required before an
        /// -OPEN with -seperateprocess=0 can use the internal context.
        /// </summary>
        private IntPtr _hInterface = IntPtr.Zero;

#endregion mmArrays

        public TCPHandlerV1()
        {
            // Created once per handler, so all commands on this instance share the same lock.
            _SyncLock = new Object();
        }

        public void Dispose()
        {
            // Runs the managed cleanup path and then tells the GC that no finalization is needed
            // for this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The native handle is released only on the disposing path, and the field is zeroed so
            // a second Dispose call does nothing.
            if (disposing)
            {
                if (_hInterface != IntPtr.Zero)
                    MMHelper.MMRelease(_hInterface);
                _hInterface = IntPtr.Zero;
            }
        }

        public void UpGrade()
        {
            // Any handle from an earlier load is released first, so calling UpGrade again replaces
            // the interface instead of holding two.
            if (_hInterface != IntPtr.Zero)
                MMHelper.MMRelease(_hInterface);
            _hInterface = IntPtr.Zero;
            MM_LOAD load = new MM_LOAD();
            // The load timeout comes from the virtual appliance configuration, cast to the
            // unsigned field MM_LOAD expects.
            load.TimeoutMS = (uint)Program.mmApplianceVirtual.MM_CFG_TIMEOUT_MS;
            if (MMDebug._forceLogs == 1)
            {
                // The byte array is one byte longer than the encoded text, and that last byte
                // stays zero, so the native side gets a null-terminated UTF-8 string; for a
                // seven-byte path the array holds eight bytes with a trailing 0.
                byte[] b = new byte[System.Text.Encoding.UTF8.GetByteCount(MMDebug._forceLogDir) + 1];
                System.Text.Encoding.UTF8.GetBytes(MMDebug._forceLogDir, 0, MMDebug._forceLogDir.Length, b, 0);
                // The path is copied into unmanaged memory because MM_LOAD carries it as a
                // pointer, not as a managed string.
                load.PLogPath = Marshal.AllocHGlobal(b.Length);
                Marshal.Copy(b, 0, load.PLogPath, b.Length);
            }
            // Only a successful load stores the returned handle; on failure _hInterface stays zero
            // and later in-process opens report MM_STS_ERR_INIT.
            if (MMHelper.MMLoadEx(ref load, MMHelper.GetMultiMediaPath(Environment.CurrentDirectory)))
                _hInterface = load.HInterface;

        }

#region register
        /// <summary>
        /// Adds or removes a callback client, matching existing entries by address only, so the
        /// port is ignored when looking for a match. Enabling an address that is already present
        /// returns success without changing its stored port. Disabling an address that is not
        /// registered skips the enable branch and returns MM_STS_ERR_PARM. Enabling needs a port
        /// that parses as an integer and an address that DNS can resolve; a resolution exception
        /// becomes MM_STS_ERR_INTERNAL.
        /// </summary>
        private mmStatus RegisterCallback(bool enable, string ipAddr, string port)
        {
            for (int i = 0; i < _registeredClient.Count; i++)
            {
                if (_registeredClient[i]._ipAddr == ipAddr)
                    if (enable == false)
                    {
                        // The method returns right after removing the entry, so the loop never
                        // continues over a list whose indexes have just shifted.
                        _registeredClient.Remove(_registeredClient[i]);
                        return mmStatus.MM_STS_NO_ERROR;
                    }
                    else
                    {
                        return mmStatus.MM_STS_NO_ERROR;
                    }
            }
            if (enable)
            {
                int portnumber;
                if (Int32.TryParse(port, out portnumber))
                {
                    try
                    {
                        // The resolved addresses are not kept; the call is there so that an
                        // unresolvable host throws and the catch turns it into MM_STS_ERR_INTERNAL
                        // before anything is added.
                        System.Net.Dns.GetHostAddresses(ipAddr);
                        RegisteredClient newclient = new RegisteredClient();
                        newclient._ipAddr = ipAddr;
                        newclient._port = portnumber;
                        _registeredClient.Add(newclient);
                        return mmStatus.MM_STS_NO_ERROR;
                    }
                    catch
                    {
                        return mmStatus.MM_STS_ERR_INTERNAL;
                    }
                }
            }
            return mmStatus.MM_STS_ERR_PARM;
        }

#endregion register

        /// <summary>
        /// Builds one "id=N" line per session while closing it, then empties the list and resets
        /// the id counter to 1000. With sessions 1001 and 1004 open it returns
        /// "id=1001\r\nid=1004\r\n". With no sessions it returns an error line built from
        /// MM_STS_ERR_PARM instead, which -CLEAR passes on as its reply.
        /// </summary>
        private string CloseSessions()
        {
            string result = "";
            if (_MediaWindows.Count == 0)
                return String.Format("error=0x{0:X}", mmStatus.MM_STS_ERR_PARM) + "\r\n";
            for (int i = 0; i < _MediaWindows.Count; i++)
            {
                result += "id=" + _MediaWindows[i]._Parms.uintID + "\r\n";
                // The status returned by Close is not checked; the list is cleared after the loop
                // whatever each Close reported.
                _MediaWindows[i].Close();
            }
            _MediaWindows.Clear();
            _ID = 1000;
            return result;
        }

        /// <summary>
        /// Finds a session by the value of an "id" key and always reports the parsed id through
        /// id_out, even when no session has it, so -OPEN can use the requested id for a new
        /// session. The payload is split on every '-', so " -id=5 -url=x" gives the keys "id" and
        /// "url" with the value "5 " trimmed to 5. If the id does not parse, TryParse leaves id_out
        /// at 0 and null is returned.
        /// </summary>
        private MMSession GetSession(string arguments, ref uint id_out)
        {
            id_out = 0;
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new char[] { '-' });
            foreach (string cmd in cmds)
            {
                string[] propAndVal = cmd.Split(new char[] { '=' });
                if (propAndVal.Length > 1)
                {
                    // Dictionary.Add throws on a key seen twice, so a payload that repeats a key
                    // fails here with an ArgumentException.
                    propertyPair.Add(propAndVal[0], propAndVal[1]);
                }
            }
            int iIdx = 0;
            foreach (string key in propertyPair.Keys)
            {
                // Values.ElementAt(iIdx) relies on the Keys and Values collections of one
                // Dictionary enumerating in the same order, which keeps each value paired with its
                // key.
                if (key == "id" && uint.TryParse(propertyPair.Values.ElementAt(iIdx).Trim(), out id_out))
                {
                    foreach (MMSession w in _MediaWindows)
                    {
                        if (id_out == w._Parms.uintID)
                            return w;
                    }
                }
                iIdx++;
            }
            return null;
        }

        /// <summary>
        /// Advances _ID until it finds a number no open session uses and returns it. With _ID at
        /// 1000 and sessions 1001 and 1002 open, it tries 1001 and 1002, both in use, and returns
        /// 1003. With an empty session list the first incremented value is returned at once.
        /// </summary>
        private UInt32 GetNextAvailableID()
        {
            while (true)
            {
                _ID++;
                if (_MediaWindows.Count == 0)
                    break;
                bool inUse = false;
                foreach (MMSession w in _MediaWindows)
                {
                    if (_ID == w._Parms.uintID)
                    {
                        inUse = true;
                        break;
                    }
                }
                if (!inUse)
                    return _ID;
            }
            return _ID;
        }


        /// <summary>
        /// Writes _out only when parsing succeeds, so callers can pass a field by ref and keep its
        /// current value when the text is not a valid unsigned number.
        /// </summary>
        private bool parseUnsignedInt(string _in, ref UInt32 _out)
        {
            UInt32 tryOut;
            if (UInt32.TryParse(_in, out tryOut))
            {
                _out = tryOut;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same contract as parseUnsignedInt for signed values: on failure the referenced field
        /// keeps its previous value.
        /// </summary>
        private bool parseInt(string _in, ref Int32 _out)
        {
            Int32 tryOut;
            if (Int32.TryParse(_in, out tryOut))
            {
                _out = tryOut;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same contract for doubles; Double.TryParse without a culture argument uses the current
        /// culture's decimal separator.
        /// </summary>
        private bool parseDouble(string _in, ref Double _out)
        {
            Double tryOut;
            if (Double.TryParse(_in, out tryOut))
            {
                _out = tryOut;
                return true;
            }
            return false;
        }

        //-OPEN="-id=1 -url=file:///c:/test.avi"
        private void OpenParse(string arguments, ref MMParameters parms)
        {
            // Callers prefix the payload with a space, so splitting on " -" also separates the
            // first token; a value such as a date with single hyphens is not split because only a
            // space followed by a hyphen is a separator.
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cmd in cmds)
            {
                if (cmd.Contains("url="))
                    parms.Open.URL = cmd.Substring(4);
                else
                {
                    // Only the text between the first and second '=' is kept as the value, so
                    // "a=b=c" stores "b".
                    string[] propAndVal = cmd.Split(new char[] { '=' });
                    if (propAndVal.Length > 1)
                    {
                        propertyPair.Add(propAndVal[0], propAndVal[1]);
                    }
                }
            }
            int iIdx = 0;
            foreach (string key in propertyPair.Keys)
            {
                // Only repeat, net_tcp, reserved and cache_video are read; other keys such as id
                // are ignored, and a value that does not parse leaves the existing field
                // untouched.
                if (key == "repeat")
                {
                    parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Open.OpenParms.BRepeat);
                }

                else if (key == "net_tcp")
                {
                    parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Open.OpenParms.BNetTCP);
                }

                else if (key == "reserved")
                {
                    parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Open.Reserved);
                }

                else if (key == "cache_video")
                {
                    parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Open.OpenParms.CacheVideo);
                }
                iIdx++;
            }
        }

        //-PLAY="-id=1 -start_time=01-01-2019T11:11:11"
        private void PlayParse(string arguments, ref MMParameters parms)
        {
            // Uses the same " -" token split as OpenParse, so time values that contain single
            // hyphens stay whole.
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cmd in cmds)
            {
                string[] propAndVal = cmd.Split(new char[] { '=' });
                if (propAndVal.Length > 1)
                {
                    propertyPair.Add(propAndVal[0], propAndVal[1]);
                }
            }
            int iIdx = 0;
            // Both times are cleared before the keys are read, so a PLAY payload without
            // start_time or end_time removes any times left from an earlier command.
            parms.Play.StartTime = "";
            parms.Play.EndTime = "";
            foreach (string key in propertyPair.Keys)
            {
                if (key == "reverse")
                {
                    parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Play.PlayParms.BReverse);
                }
                else if (key == "speed")
                {
                    UInt32 _out;
                    // Speed is parsed as unsigned and cast through Int32 to MM_SPEED with no range
                    // check, so any parsable number becomes an enum value.
                    if (UInt32.TryParse(propertyPair.Values.ElementAt(iIdx).Trim(), out _out))
                        parms.Play.PlayParms.Speed = (MM_SPEED)(Int32)_out;
                }
                else if (key == "start_time")
                {
                    parms.Play.StartTime = propertyPair.Values.ElementAt(iIdx).Trim();
                }
                else if (key == "end_time")
                {
                    parms.Play.EndTime = propertyPair.Values.ElementAt(iIdx).Trim();
                }
                iIdx++;
            }
        }

        //-POSITION="-id=1 -x=[1..100] -y=[1..100] -w=[width] -h=[height]"
        private bool PlacementParse(string arguments, ref MM_RECT rect)
        {
            // Fills a placement rectangle and reports whether all four of x, y, w and h parsed;
            // each parsed key sets one bit in pOut, and only 0xf returns true.
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cmd in cmds)
            {
                string[] propAndVal = cmd.Split(new char[] { '=' });
                if (propAndVal.Length > 1)
                {
                    propertyPair.Add(propAndVal[0], propAndVal[1]);
                }
            }
            int iIdx = 0;
            Int32 tryOut = 0;
            UInt32 pOut = 0;
            foreach (string key in propertyPair.Keys)
            {
                if (key == "x")
                {
                    // x and y are converted from user coordinates with MMDisplay.userToRealX and
                    // userToRealY before they are stored in Left and Top.
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref tryOut))
                    {
                        rect.Left = MMDisplay.userToRealX(tryOut);
                        pOut |= 0x1;
                    }
                }

                else if (key == "y")
                {
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref tryOut))
                    {
                        rect.Top = MMDisplay.userToRealY(tryOut);
                        pOut |= 0x2;
                    }
                }

                else if (key == "w")
                {
                    // w and h are stored unconverted in Right and Bottom, so in this rectangle
                    // those two fields hold the width and height, not edge coordinates.
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref rect.Right))
                    {
                        pOut |= 0x4;
                    }
                }

                else if (key == "h")
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref rect.Bottom))
                    {
                        pOut |= 0x8;
                    }
                iIdx++;
            }

            // Fields are written as each key parses, so a payload with only x, y and w sets Left,
            // Top and Right but still returns false because pOut is 0x7.
            if (pOut == 0xf)
                return true;
            else
                return false;
        }

        //-ZOOM="-id=1 -l=33 -t=33 -r=66 -b=77 [0..100]"
        private bool ZoomParse(string arguments, ref MM_RECT rect)
        {
            // Reads a zoom rectangle given as percentages and accepts it only when all four edges
            // parse and form a non-empty area inside 0..100.
            MM_RECT zoomRect = rect;
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cmd in cmds)
            {
                string[] propAndVal = cmd.Split(new char[] { '=' });
                if (propAndVal.Length > 1)
                {
                    propertyPair.Add(propAndVal[0], propAndVal[1]);
                }
            }
            int iIdx = 0;
            // Bit 0x1 marks l, 0x2 t, 0x4 r and 0x8 b; all four must be present for the rectangle
            // to be accepted.
            UInt32 pOut = 0;

            foreach (string key in propertyPair.Keys)
            {
                if (key == "l")
                {
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref zoomRect.Left))
                    {
                        pOut |= 0x1;
                    }
                }

                else if (key == "t")
                {
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref zoomRect.Top))
                    {
                        pOut |= 0x2;
                    }
                }

                else if (key == "r")
                {
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref zoomRect.Right))
                    {
                        pOut |= 0x4;
                    }
                }

                else if (key == "b")
                    if (parseInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref zoomRect.Bottom))
                    {
                        pOut |= 0x8;
                    }
                iIdx++;
            }
            // Left and top must be 0..99, right and bottom 0..100, and right and bottom must
            // exceed left and top. For example l=33 t=33 r=66 b=77 passes, while l=50 r=50 fails
            // because the width would be zero.
            if (pOut == 0xf
                && zoomRect.Top <= 99 && zoomRect.Top >= 0
                && zoomRect.Left <= 99 && zoomRect.Left >= 0
                && zoomRect.Right <= 100 && zoomRect.Right >= 0
                && zoomRect.Bottom <= 100 && zoomRect.Bottom >= 0
                && zoomRect.Right > zoomRect.Left && zoomRect.Bottom > zoomRect.Top)
            {
                // rect is reassigned only after every check passes, so ZOOM reports
                // MM_STS_ERR_INTERNAL instead of applying a rejected rectangle.
                rect = zoomRect;
                return true;
            }

            return false;
        }

        private string GetCameraGroupString(string groupID)
        {
            string result = "";
            lock (_SyncLock)
            {
                // The groupID argument is not read; the reply lists every local source as a "url="
                // line followed by a "label=" line, and an empty source list yields "", which
                // -INPUT turns into MM_STS_ERR_PARM.
                if (Program.mmApplianceReal.mmSourceListLocal.Count > 0)
                    foreach (MM_SOURCE m in Program.mmApplianceReal.mmSourceListLocal)
                    {
                        result += String.Format("url={0}\r\n", m.mmResource)
                               + String.Format("label={0}\r\n", m.mmSourceLabel);
                    }
                return result;
            }
        }

        //"-INPUT=setup=1" or 
        //"-INPUT=1" CameraGroupsDict
        private string InputsParse(string arguments)
        {
            // Tokens are trimmed so that a trailing space does not stop "setup=1" from matching
            // exactly.
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            for (int x = 0; x < cmds.Length; x++)
            {
                cmds[x] = cmds[x].Trim();
            }
            // Both branches return, so only the first token is ever looked at; the loop never
            // reaches a second token.
            foreach (string cmd in cmds)
            {
                if (cmd == "setup=1")
                    return "a1977993-6e3a-fe06-ccc5-fe323d70d67d";

                else
                    return GetCameraGroupString(cmd);
            }
            // Reached only when the payload has no tokens at all.
            return null;
        }

        //-WINDOW="-borders=0 -maximize -border=0/1 -topmost -minimize -restore -show -hide"
        private bool WindowParse(string arguments, ref MMParameters parms)
        {
            // The " -" split and key lookup are used only for borders; the other window options
            // are found by plain substring search further down.
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string cmd in cmds)
            {
                string[] propAndVal = cmd.Split(new char[] { '=' });
                if (propAndVal.Length > 1)
                    propertyPair.Add(propAndVal[0], propAndVal[1]);
            }
            int iIdx = 0;
            foreach (string key in propertyPair.Keys)
            {
                if (key == "borders")
                {
                    uint _out = 0;
                    // _out starts at 0, so a borders value that does not parse turns the border
                    // and title bar off, the same as borders=0.
                    parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref _out);
                    if (_out == 0)
                        parms.Window.WindowParms.BorderAndTitleBar = false;
                    else
                        parms.Window.WindowParms.BorderAndTitleBar = true;
                }
                iIdx++;
            }
            // Show states are checked in the order maximize, minimize, restore, show, hide, and
            // only the first one found is applied; if none is present ShowState keeps its previous
            // value. The search is case-insensitive and covers the whole argument string,
            // including any url value.
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-maximize", CompareOptions.IgnoreCase) != -1)
            {
                parms.Window.WindowParms.ShowState = SHOWSTATE.MAXIMIZE;
            }
            else
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-minimize", CompareOptions.IgnoreCase) != -1)
            {
                parms.Window.WindowParms.ShowState = SHOWSTATE.MINIMIZE;
            }
            else
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-restore", CompareOptions.IgnoreCase) != -1)
            {
                parms.Window.WindowParms.ShowState = SHOWSTATE.RESTORE;
            }
            else
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-show", CompareOptions.IgnoreCase) != -1)
            {
                parms.Window.WindowParms.ShowState = SHOWSTATE.SHOW;
            }
            else
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-hide", CompareOptions.IgnoreCase) != -1)
            {
                parms.Window.WindowParms.ShowState = SHOWSTATE.HIDE;
            }
            // "-top" also matches "-topmost"; this code only ever sets TopMost to true, never back
            // to false.
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-top", CompareOptions.IgnoreCase) != -1)
            {
                parms.Window.WindowParms.TopMost = true;
            }
            // Always returns true, so the -WINDOW command only fails when UpdateWindow does.
            return true;
        }

        //-SOURCE="-id=1 -aspect_ratio=1 -render=1/0"
        private bool SourceParse(string arguments, ref MMParameters parms)
        {
            Dictionary<string, string> propertyPair = new Dictionary<string, string>();
            string[] cmds = arguments.Split(new string[] { " -" }, StringSplitOptions.RemoveEmptyEntries);
            bool success = false;
            foreach (string cmd in cmds)
            {
                string[] propAndVal = cmd.Split(new char[] { '=' });
                if (propAndVal.Length > 1)
                {
                    propertyPair.Add(propAndVal[0], propAndVal[1]);
                }
            }
            int iIdx = 0;
            // Flags are cleared first so that only parameters present in this call are marked for
            // the update.
            parms.Source.SourceParms.Flags = 0;
            foreach (string key in propertyPair.Keys)
            {
                if (key == "aspect_ratio")
                {
                    if (parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Source.SourceParms.BEnforceAR))
                        parms.Source.SourceParms.Flags |= MM_CLIENT_SOURCE_REQUEST.MM_CS_REQUEST_PARM_AR;
                    // success becomes true when the key is present even if its value did not
                    // parse; in that case the matching flag stays clear, so nothing is requested
                    // for that parameter.
                    success = true;
                }

                else if (key == "render")
                {
                    if (parseUnsignedInt(propertyPair.Values.ElementAt(iIdx).Trim(), ref parms.Source.SourceParms.BRender))
                        parms.Source.SourceParms.Flags |= MM_CLIENT_SOURCE_REQUEST.MM_CS_REQUEST_PARM_RENDER;
                    success = true;
                }
                iIdx++;
            }
            // False only when neither aspect_ratio nor render appeared, which -SOURCE reports as
            // MM_STS_ERR_INTERNAL.
            return success;
        }

        //-DEWARP="-wall" / "-ceiling" / "-desk"
        private void DewarpParse(string arguments, ref MMParameters parms)
        {
            // Dewarping is disabled first, so a payload naming no preset turns it off while the
            // centre and pano settings below are still written.
            parms.Dewarp.DewarpParms.BSessionEnabled = 0;
            // Presets are checked in the order ceiling, desk, wall, case-insensitively, and the
            // first match wins.
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-ceiling", CompareOptions.IgnoreCase) != -1)
            {
                parms.Dewarp.DewarpParms.BSessionEnabled = 1;
                parms.Dewarp.DewarpParms.YAngle = 0.61086524f;
                parms.Dewarp.DewarpParms.XAngle = 0.0f;
                parms.Dewarp.DewarpParms.XAngleB = 3.0f;
                parms.Dewarp.DewarpParms.BHorViewMode = 1;
                parms.Dewarp.DewarpParms.FOV = 3.3369193f;
                parms.Dewarp.DewarpParms.HStretch = 1.35f;
                parms.Dewarp.DewarpParms.Radius = 0.36f;
            }
            else
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-desk", CompareOptions.IgnoreCase) != -1)
            {
                // The desk preset uses the same values as ceiling except BHorViewMode, which is 2
                // here and 1 there.
                parms.Dewarp.DewarpParms.BSessionEnabled = 1;
                parms.Dewarp.DewarpParms.YAngle = 0.61086524f;
                parms.Dewarp.DewarpParms.XAngle = 0.0f;
                parms.Dewarp.DewarpParms.XAngleB = 3.0f;
                parms.Dewarp.DewarpParms.BHorViewMode = 2;
                parms.Dewarp.DewarpParms.FOV = 3.3369193f;
                parms.Dewarp.DewarpParms.HStretch = 1.35f;
                parms.Dewarp.DewarpParms.Radius = 0.36f;
            }
            else
            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(arguments, "-wall", CompareOptions.IgnoreCase) != -1)
            {
                parms.Dewarp.DewarpParms.BSessionEnabled = 1;
                parms.Dewarp.DewarpParms.YAngle = -0.45f;
                parms.Dewarp.DewarpParms.XAngle = -0.05f;
                parms.Dewarp.DewarpParms.XAngleB = 0.0f;
                parms.Dewarp.DewarpParms.BHorViewMode = 0;
                parms.Dewarp.DewarpParms.FOV = 3.0f;
                parms.Dewarp.DewarpParms.HStretch = 0.95f;
                parms.Dewarp.DewarpParms.Radius = 0.5f;
            }
            // These four settings are written after the preset choice, so every call leaves them
            // at the same values whichever preset, if any, matched.
            parms.Dewarp.DewarpParms.PanoFactor = 2;
            parms.Dewarp.DewarpParms.FOVRot = 0.0f;
            parms.Dewarp.DewarpParms.XCenter = 0.5f;
            parms.Dewarp.DewarpParms.YCenter = 0.5f;
        }

        /// <summary>
        /// With an existing session it only pushes the changed parameters through UpdateSession.
        /// Otherwise it builds a new MMSession, whose first argument is 0 when
        /// MM_CFG_AR_ENFORCE_OFF is 1 and 1 otherwise, copies theme, timeout and log path from the
        /// configuration, and opens it as a web page when the URL contains "browse:" or as a stream
        /// otherwise. A new session is added to _MediaWindows and handed back through s only when
        /// the open succeeds.
        /// </summary>
        private mmStatus OpenSessionEx(MMParameters parms, CONTEXT context, ref MMSession s)
        {
            mmStatus result = mmStatus.MM_STS_ERR_INTERNAL;
            if (s != null)
            {
                result = s.UpdateSession();
            }
            else
            {
                MMSession n = null;
                s = null;

                UInt32 ar = (Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 1) ? 0u : 1u;
                n = new MMSession((Int32)ar, parms, null);

                n._Parms.ARGBTheme = Program.mmApplianceVirtual.MM_CFG_RGB_THEME;
                n._Parms.TimeoutMS = Program.mmApplianceVirtual.MM_CFG_TIMEOUT_MS;
                n._Parms.Logpath = (MMDebug._forceLogs == 1) ? MMDebug._forceLogDir : null;

                if (n._Parms.Open.URL.Contains("browse:"))
                    result = n.Open(context, MM_INPUT_TYPE.MM_WEBPAGE);
                else
                    result = n.Open(context, MM_INPUT_TYPE.MM_STREAM);

                if (result == mmStatus.MM_STS_NO_ERROR)
                {
                    // A session opened with id 0 gets the next free automatic id; a nonzero
                    // requested id is kept as given.
                    if (n._Parms.uintID == 0)
                        n._Parms.uintID = GetNextAvailableID();
                    _MediaWindows.Add(n);
                    s = n;
                }
            }
            if (result == mmStatus.MM_STS_NO_ERROR)
            {
                string mmSWTitle = s._Parms.Open.URL;
                int removeBegin = s._Parms.Open.URL.IndexOf("://") + ("://").Length;
                int removeLength = s._Parms.Open.URL.IndexOf("@");
                if (removeBegin != -1 && removeLength != -1)
                    mmSWTitle = mmSWTitle.Remove(removeBegin, removeLength + 1 - removeBegin);
                if (!String.IsNullOrEmpty(mmSWTitle))
                    s.SetWindowOSDText(mmSWTitle);
            }

            return result;
        }

        /// <summary>
        /// Runs an external dump tool on a process, writing the dump into the forced-log directory
        /// as dump_&lt;pid&gt;_&lt;name&gt;.dmp with invalid file name characters in the name
        /// turned into '_'.
        /// </summary>
        private bool DumpProcess(int processID, string fileName)
        {
            MMDebug.ConsoleWriteLineDbg(MM_CFG_VERBOSE.ERR_DEBUG, ConsoleColor.Black, String.Format("dump Process: {0} ID: {1}", fileName, processID));
            MMProcess p = new MMProcess(true, ProcessWindowStyle.Normal, true);
            // The tool is started through MMProcess with the process id and the output path as
            // arguments; if it cannot be loaded, the failure is logged and false is returned.
            if (!p.Load(String.Format("{0} -mm -o -accepteula \"{1}/dump_{2}_{3}.dmp\"", processID, MMDebug._forceLogDir, processID, ReplaceInvalidChars(fileName)), "procdump", false))
            {
                MMDebug.ConsoleWriteLineDbg(MM_CFG_VERBOSE.ERR_DEBUG, ConsoleColor.Red, "\t>> failed system internal procdump.exe");
                return false;
            }
            // Waits at most 20000 ms; any return value other than the one compared here counts as
            // a successful dump.
            if (p.WaitForExit(20000) != 0xDEAD666)
                return true;
            return false;
        }

        /// <summary>
        /// The "X" format on an enum prints its underlying value in hex, padded to the width of the
        /// underlying type, so an int-based status of 5 would give "error=0x00000005\r\n".
        /// </summary>
        private string onError(mmStatus sts)
        {
            return string.Format("error=0x{0:X}", sts) + "\r\n";
        }

        private List<string> addResult(List<string> list, string result)
        {
            // Returns the same list so that callers can add a line and return in one expression.
            list.Add(result);
            return list;
        }

        private string ReplaceInvalidChars(string filename)
        {
            // Each invalid character becomes one '_': splitting "a:b/c" on the invalid set gives
            // "a", "b", "c", joined as "a_b_c".
            return String.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

#region TCPInteraction
        public override List<String> HandleTCPCommand(String inCmd)
        {
            // The whole command runs under the lock, so two clients cannot change the session list
            // or the id counter at the same time.
            lock (_SyncLock)
            {
                List<string> result = new List<string>();
                // Stays MM_STS_ERR_INTERNAL unless a branch sets it; any branch that does not
                // return on its own falls through to the error reply at the end, which reports
                // this value.
                mmStatus status = mmStatus.MM_STS_ERR_INTERNAL;
#region OtherCommands
                // Prefixes are compared case-insensitively over the prefix length only, so
                // "-open=..." and "-OPEN=..." take the same branch.
                if (String.Compare(inCmd, 0, "-AWP_NB", 0, 7, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Remove(0, 8) drops "-AWP_NB" and the one separator character after it. The
                    // message is sent on the thread pool after the lock is released; PostMessage
                    // is tried first and SendMessage is used only when it returns false.
                    Task.Run(() =>
                    {
                        if (!Program.PostMessage(inCmd.Remove(0, 8)))
                            MMSettings.SendMessage(inCmd.Remove(0, 8));
                    });
                    // A null return means this command sends no reply.
                    return null;
                }
                if (String.Compare(inCmd, 0, "-AWP_B", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // The blocking variant sends the message inside the lock and replies with its
                    // returned string, or with nothing when that is null.
                    string returnStr = MMSettings.SendMessage(inCmd.Remove(0, 7));
                    if (returnStr != null)
                    {
                        result.Add(returnStr);
                        return result;
                    }
                    else
                    {
                        return null;
                    }
                }
#endregion OtherCommands
#region OPENs
                if (String.Compare(inCmd, 0, "-OPEN", 0, 5, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // The payload must be the single piece left after removing "-OPEN="; any other
                    // count falls through to the error reply.
                    string[] cmdArray = inCmd.Split(new string[] { "-OPEN=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        // The inserted space makes the first token start with " -" so the " -"
                        // split in the parsers also separates it.
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        // A matching id reconfigures the existing session in place. Web-page URLs
                        // cannot be re-opened this way, and the result of PlacementParse is not
                        // checked here, so a partial placement still applies. If the update fails,
                        // the session is closed and removed, and the code goes on below to open a
                        // new session under the same requested id.
                        if (s != null)
                        {
                            if (inCmd.Contains("browse:"))
                                return addResult(result, onError(mmStatus.MM_STS_ERR_NOT_SUPPORTED));
                            OpenParse(cmdArray[0], ref s._Parms);
                            PlayParse(cmdArray[0], ref s._Parms);
                            PlacementParse(cmdArray[0], ref s._Parms.Window.WindowParms.Placement);
                            WindowParse(cmdArray[0], ref s._Parms);
                            DewarpParse(cmdArray[0], ref s._Parms);
                            ZoomParse(cmdArray[0], ref s._Parms.Zoom.ZoomParms);
                            SourceParse(cmdArray[0], ref s._Parms);
                            status = OpenSessionEx(s._Parms, s._Parms.Context, ref s);
                            if (status != mmStatus.MM_STS_NO_ERROR)
                            {
                                s.Close();
                                _MediaWindows.Remove(s);
                                s = null;
                            }
                            else
                            {
                                result.Add(String.Format("id={0}\r\n", s._Parms.uintID));
                                if (_registeredClient.Count > 0)
                                {
                                    result.Add(inCmd);
                                }
                                return result;
                            }
                        }
                        CONTEXT context = CONTEXT.EXTERNAL;
                        // The option is matched by exact, case-sensitive text; without it the
                        // session opens in the external context.
                        if (inCmd.Contains("-seperateprocess=0"))
                        {
                            if (_hInterface != IntPtr.Zero)
                                context = CONTEXT.INTERNAL;
                            else
                                return addResult(result, onError(mmStatus.MM_STS_ERR_INIT));
                        }
                        // A fresh parameter set starts from InitClientParms defaults and takes the
                        // requested id if one was given; with id 0, OpenSessionEx assigns the next
                        // free one.
                        MMParameters parms = new MMParameters();
                        UInt32 ar = (Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 1) ? 0u : 1u;
                        MMHelper.InitClientParms(ar, parms);

                        if (id != 0)
                        {
                            parms.uintID = id;
                        }
                        // A new session is opened only when x, y, w and h are all present;
                        // otherwise the reply is an error with the status left by the earlier
                        // steps.
                        if (PlacementParse(cmdArray[0], ref parms.Window.WindowParms.Placement))
                        {
                            OpenParse(cmdArray[0], ref parms);
                            PlayParse(cmdArray[0], ref parms);
                            WindowParse(cmdArray[0], ref parms);
                            DewarpParse(cmdArray[0], ref parms);
                            ZoomParse(cmdArray[0], ref parms.Zoom.ZoomParms);
                            SourceParse(cmdArray[0], ref parms);
                            status = OpenSessionEx(parms, context, ref s);

                            if (status == mmStatus.MM_STS_NO_ERROR)
                            {
                                result.Add(String.Format("id={0}\r\n", s._Parms.uintID));
                                if (_registeredClient.Count > 0)
                                {
                                    // Index 6 is just after "-OPEN=", so "-OPEN=-url=x" is echoed
                                    // as "-OPEN=-id=1001 -url=x" and registered clients learn the
                                    // assigned id.
                                    result.Add(inCmd.Insert(6, String.Format("-id={0} ", s._Parms.uintID)));
                                }
                                return result;
                            }
                        }
                    }
                }
#endregion OPENs
#region CLOSEs
                else if (String.Compare(inCmd, 0, "-CLOSE", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Closes one session by id; the session leaves _MediaWindows only when Close
                    // reports success, otherwise the Close status is returned as the error.
                    string[] cmdArray = inCmd.Split(new string[] { "-CLOSE=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            status = s.Close();
                            if (status == mmStatus.MM_STS_NO_ERROR)
                            {
                                _MediaWindows.Remove(s);
                                addResult(result, String.Format("id={0}\r\n", id));
                                if (_registeredClient.Count > 0)
                                {
                                    addResult(result, inCmd);
                                }
                                return result;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }
                else if (String.Compare(inCmd, 0, "-CLEAR", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Replies with whatever CloseSessions returns, which is an error line when no
                    // sessions were open, and echoes the command either way.
                    addResult(result, CloseSessions());
                    if (_registeredClient.Count > 0)
                    {
                        addResult(result, inCmd);
                    }
                    return result;
                }
#endregion CLOSEs
#region Position
                else if (String.Compare(inCmd, 0, "-POSITION", 0, 9, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Moves an existing session; all four placement values are required, and a
                    // partial set is reported as MM_STS_ERR_INTERNAL without calling UpdateWindow.
                    string[] cmdArray = inCmd.Split(new string[] { "-POSITION=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            if (PlacementParse(cmdArray[0], ref s._Parms.Window.WindowParms.Placement))
                            {
                                status = s.UpdateWindow(false);
                                if (status == mmStatus.MM_STS_NO_ERROR)
                                {
                                    addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                            }
                            else
                            {
                                status = mmStatus.MM_STS_ERR_INTERNAL;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }
#endregion Position
#region pausePlay
                else if (String.Compare(inCmd, 0, "-PAUSE", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Pauses a session by id; an unknown id yields MM_STS_ERR_CLIENT_ID and a
                    // failed Pause returns its own status.
                    string[] cmdArray = inCmd.Split(new string[] { "-PAUSE=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            status = s.Pause();
                            if (status == mmStatus.MM_STS_NO_ERROR)
                            {
                                addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                if (_registeredClient.Count > 0)
                                {
                                    addResult(result, inCmd);
                                }
                                return result;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }
                else if (String.Compare(inCmd, 0, "-PLAY", 0, 5, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-PLAY=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            // Parsing before Play lets one command change reverse, speed and
                            // times; since PlayParse clears both times first, a PLAY without times
                            // also removes earlier ones.
                            PlayParse(cmdArray[0], ref s._Parms);
                            status = s.Play();
                            if (status == mmStatus.MM_STS_NO_ERROR)
                            {
                                addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                if (_registeredClient.Count > 0)
                                {
                                    addResult(result, inCmd);
                                }
                                return result;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }
#endregion pausePlay
#region Window
                else if (String.Compare(inCmd, 0, "-WINDOW", 0, 7, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-WINDOW=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            // WindowParse always returns true, so the result of this command
                            // depends only on UpdateWindow.
                            if (WindowParse(cmdArray[0], ref s._Parms))
                            {
                                status = s.UpdateWindow(false);
                                if (status == mmStatus.MM_STS_NO_ERROR)
                                {
                                    addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }
#endregion Window
#region Dewarp/Zoom/EditSRC
                else if (String.Compare(inCmd, 0, "-DEWARP", 0, 7, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-DEWARP=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            // DewarpParse rewrites the dewarp settings on every call, so a -DEWARP
                            // naming no preset disables dewarping for this session.
                            DewarpParse(cmdArray[0], ref s._Parms);
                            status = s.UpdateDewarp();
                            if (status == mmStatus.MM_STS_NO_ERROR)
                            {
                                addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                if (_registeredClient.Count > 0)
                                {
                                    addResult(result, inCmd);
                                }
                                return result;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }

                else if (String.Compare(inCmd, 0, "-ZOOM", 0, 5, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-ZOOM=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            // An out-of-range or incomplete zoom is reported as
                            // MM_STS_ERR_INTERNAL and UpdateZoom is not called.
                            if (ZoomParse(cmdArray[0], ref s._Parms.Zoom.ZoomParms))
                            {
                                status = s.UpdateZoom();
                                if (status == mmStatus.MM_STS_NO_ERROR)
                                {
                                    addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                            }
                            else
                            {
                                status = mmStatus.MM_STS_ERR_INTERNAL;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }

                else if (String.Compare(inCmd, 0, "-CHILD", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-CHILD=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            // A child window can only be made from a session that is not itself a
                            // child; asking for a child of a child returns MM_STS_WARN_NO_CHANGE.
                            if (!s.IsChild())
                            {
                                MMSession t = null;
                                UInt32 aro = (Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 1) ? 0u : 1u;
                                t = new MMSession((Int32)aro, null, null);
                                t._Parms.ARGBTheme = Program.mmApplianceVirtual.MM_CFG_RGB_THEME;
                                t._Parms.TimeoutMS = Program.mmApplianceVirtual.MM_CFG_TIMEOUT_MS;
                                t._Parms.Logpath = (MMDebug._forceLogs == 1) ? MMDebug._forceLogDir : null;

                                // The child begins as a deep copy of the parent's session, then
                                // takes its own placement and window options from the payload and
                                // the next free id before UpdateWindow(true) is called.
                                t = s.DeepCopy();
                                if (t != null)
                                {
                                    PlacementParse(cmdArray[0], ref t._Parms.Window.WindowParms.Placement);
                                    WindowParse(cmdArray[0], ref t._Parms);
                                    t._Parms.uintID = GetNextAvailableID();
                                    status = t.UpdateWindow(true);
                                    if (status == mmStatus.MM_STS_NO_ERROR)
                                    {
                                        // Zoom, dewarp and source are re-applied to the child and
                                        // their results are not checked; only UpdateWindow decides
                                        // whether the child is kept.
                                        t.UpdateZoom();
                                        t.UpdateDewarp();
                                        t.UpdateSource();
                                        _MediaWindows.Add(t);
                                        addResult(result, String.Format("id={0}\r\n", t._Parms.uintID));
                                        if (_registeredClient.Count > 0)
                                        {
                                            addResult(result, inCmd);
                                        }
                                        return result;
                                    }
                                    t = null;
                                }
                                else
                                {
                                    status = mmStatus.MM_STS_ERR_INTERNAL;
                                }
                            }
                            else
                            {
                                status = mmStatus.MM_STS_WARN_NO_CHANGE;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }
#endregion Dewarp/Zoom/EditSRC
#region Info
                else if (String.Compare(inCmd, 0, "-INPUT", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Replies with either the fixed setup string or the source listing; an empty
                    // or null result, or a malformed payload, ends with MM_STS_ERR_PARM.
                    string[] cmdArray = inCmd.Split(new string[] { "-INPUT=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        string returnStr = "";
                        returnStr = InputsParse(cmdArray[0]);
                        if (!String.IsNullOrEmpty(returnStr))
                        {
                            addResult(result, returnStr);
                            if (_registeredClient.Count > 0)
                            {
                                addResult(result, inCmd);
                            }
                            return result;
                        }
                    }
                    status = mmStatus.MM_STS_ERR_PARM;
                }
                else if (String.Compare(inCmd, 0, "-SOURCE", 0, 7, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-SOURCE=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                            // SourceParse is false when neither aspect_ratio nor render is given,
                            // which is reported as MM_STS_ERR_INTERNAL.
                            if (SourceParse(cmdArray[0], ref s._Parms))
                            {
                                status = s.UpdateSource();
                                if (status == mmStatus.MM_STS_NO_ERROR)
                                {
                                    addResult(result, String.Format("id={0}\r\n", s._Parms.uintID));
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                            }
                            else
                            {
                                status = mmStatus.MM_STS_ERR_INTERNAL;
                            }
                        }
                        else
                        {
                            status = mmStatus.MM_STS_ERR_CLIENT_ID;
                        }
                    }
                }

                else if (String.Compare(inCmd, 0, "-PARMS", 0, 6, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-PARMS=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        status = mmStatus.MM_STS_ERR_NOT_SUPPORTED;
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        uint id = 0;
                        MMSession s = GetSession(cmdArray[0], ref id);
                        if (s != null)
                        {
                        }
                    }
                }

                else if (String.Compare(inCmd, 0, "-INFO", 0, 5, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // The desktop reply always uses 0 for x and y and gives the virtual screen's
                    // size; on a 3840 by 1080 virtual screen it is
                    // "x=0\r\ny=0\r\nw=3840\r\nh=1080\r\n". Any other request ends with
                    // MM_STS_ERR_PARM.
                    string[] cmdArray = inCmd.Split(new string[] { "-INFO=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        string returnStr = "";
                        if (cmdArray[0].IndexOf("-desktop", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            returnStr = "x=0\r\ny=0\r\nw=" + SystemInformation.VirtualScreen.Width
                              + "\r\nh=" + SystemInformation.VirtualScreen.Height
                              + "\r\n";
                        }
                        if (returnStr.Length > 0)
                        {
                            addResult(result, returnStr);
                            if (_registeredClient.Count > 0)
                            {
                                addResult(result, inCmd);
                            }
                            return result;
                        }
                        status = mmStatus.MM_STS_ERR_PARM;
                    }
                }
#endregion Info
#region Device
                else if (String.Compare(inCmd, 0, "-DEVICE", 0, 7, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-DEVICE=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        Dictionary<string, string> propertyPair = new Dictionary<string, string>();
                        // This split is on every '-', so a value that contains a hyphen is cut at
                        // it.
                        string[] cmds = cmdArray[0].Split(new char[] { '-' });
                        foreach (string cmd in cmds)
                        {
                            string[] propAndVal = cmd.Split(new char[] { '=' });
                            if (propAndVal.Length > 1)
                            {
                                propertyPair.Add(propAndVal[0], propAndVal[1]);
                            }
                        }
                        int iIdx = 0;
                        foreach (string key in propertyPair.Keys)
                        {
                            // power accepts only the exact lowercase values shutdown and restart;
                            // any other value is skipped and the loop moves on.
                            if (key == "power")
                            {
                                if (propertyPair.Values.ElementAt(iIdx).Trim() == "shutdown")
                                {
                                    // All sessions are closed before the shutdown command is
                                    // started with /t 0, so the machine goes down immediately; the
                                    // reply "id=0" is built after the process is started.
                                    CloseSessions();
                                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("shutdown", "/s /t 0");
                                    psi.CreateNoWindow = true;
                                    psi.UseShellExecute = false;
                                    System.Diagnostics.Process.Start(psi);
                                    addResult(result, "id=0\r\n");
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                                else if (propertyPair.Values.ElementAt(iIdx).Trim() == "restart")
                                {
                                    CloseSessions();
                                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("shutdown", "/r /t 0");
                                    psi.CreateNoWindow = true;
                                    psi.UseShellExecute = false;
                                    System.Diagnostics.Process.Start(psi);
                                    addResult(result, "id=0\r\n");
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                            }
                            // Every running process is scanned. One with a window title and a name
                            // containing the requested text is dumped under its title, and
                            // otherwise a name containing either of two fixed texts is dumped
                            // under that text. success ends up holding the result of the last dump
                            // attempted, and with no dump at all the not-found path replies
                            // MM_STS_ERR_PARM.
                            if (key == "dump")
                            {
                                bool success = false;
                                foreach (Process p in Process.GetProcesses())
                                {
                                    if (!string.IsNullOrEmpty(p.MainWindowTitle) && p.ProcessName.Contains(propertyPair.Values.ElementAt(iIdx).Trim()))
                                    {
                                        success = DumpProcess(p.Id, p.MainWindowTitle);
                                    }
                                    else if (p.ProcessName.Contains("BrabeMex"))
                                        success = DumpProcess(p.Id, "BrabeMex");
                                    else if (p.ProcessName.Contains("LantaTec"))
                                        success = DumpProcess(p.Id, "LantaTec");
                                }
                                if (success)
                                {
                                    addResult(result, "id=0\r\n");
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                                MMDebug.ConsoleWriteLineDbg(MM_CFG_VERBOSE.ERR_DEBUG, ConsoleColor.Black, String.Format("dump Process: containing {0} in executable name not found", propertyPair.Values.ElementAt(iIdx).Trim()));
                                return addResult(result, onError(mmStatus.MM_STS_ERR_PARM));
                            }
                            iIdx++;
                        }
                    }
                }
#endregion Device
#region Callback
                else if (String.Compare(inCmd, 0, "-CALLBACK", 0, 9, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Registers or removes a callback client from the server, address and port
                    // keys; server must parse to 0 or 1, and any other number leaves the status at
                    // MM_STS_ERR_INTERNAL.
                    string[] cmdArray = inCmd.Split(new string[] { "-CALLBACK=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        Dictionary<string, string> propertyPair = new Dictionary<string, string>();
                        // Splitting on every '-' means an address containing a hyphen is cut at it
                        // before RegisterCallback sees it.
                        string[] cmds = cmdArray[0].Split(new char[] { '-' });
                        foreach (string cmd in cmds)
                        {
                            string[] propAndVal = cmd.Split('=');
                            if (propAndVal.Length > 1)
                            {
                                propertyPair.Add(propAndVal[0], propAndVal[1]);
                            }
                        }
                        string enable = null, ipAddr = null, port = null;
                        int iIdx = 0;
                        foreach (string key in propertyPair.Keys)
                        {
                            if (key == "server")
                            {
                                enable = propertyPair.Values.ElementAt(iIdx).Trim();
                            }
                            else if (key == "address")
                            {
                                ipAddr = propertyPair.Values.ElementAt(iIdx).Trim();
                            }
                            else if (key == "port")
                            {
                                port = propertyPair.Values.ElementAt(iIdx).Trim();
                            }
                            iIdx++;
                        }
                        int id;
                        if (!String.IsNullOrEmpty(enable) && !String.IsNullOrEmpty(ipAddr) && !String.IsNullOrEmpty(port) && Int32.TryParse(enable, out id))
                        {
                            if (id == 0)
                            {
                                status = RegisterCallback(false, ipAddr, port);
                            }
                            else if (id == 1)
                            {
                                status = RegisterCallback(true, ipAddr, port);
                            }
                            if (status == mmStatus.MM_STS_NO_ERROR)
                            {
                                addResult(result, "id=0\r\n");
                                // The echo is decided after the change, so registering the first
                                // client echoes its own command, while removing the last client
                                // does not.
                                if (_registeredClient.Count > 0)
                                {
                                    addResult(result, inCmd);
                                }
                                return result;
                            }
                        }
                    }
                }
#endregion Callback
#region Web
                else if (String.Compare(inCmd, 0, "-WEB", 0, 4, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    string[] cmdArray = inCmd.Split(new string[] { "-WEB=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        string webrequestResult = null;
                        // "-post" and "-get" are compared over 5 and 4 characters,
                        // case-insensitively, but the split that follows uses the exact lowercase
                        // "-post=" or "-get=".
                        if (String.Compare(cmdArray[0], 0, "-post=", 0, 5, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                        {
                            cmdArray = cmdArray[0].Split(new string[] { "-post=" }, StringSplitOptions.RemoveEmptyEntries);
                            webrequestResult = MMWebReq.Post(null, "text/plain", cmdArray[0], null, null, null);

                        }
                        else if (String.Compare(cmdArray[0], 0, "-get=", 0, 4, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                        {
                            cmdArray = cmdArray[0].Split(new string[] { "-get=" }, StringSplitOptions.RemoveEmptyEntries);
                            webrequestResult = MMWebReq.Get_s("text/plain", cmdArray[0], null, null, null);
                        }
                        // A null or empty web result falls through to the error reply with
                        // MM_STS_ERR_INTERNAL.
                        if (!string.IsNullOrEmpty(webrequestResult))
                        {
                            addResult(result, String.Format("{0}\r\n", webrequestResult));
                            if (_registeredClient.Count > 0)
                            {
                                addResult(result, inCmd);
                            }
                            return result;
                        }
                    }
                }
#endregion Web
#region Layout
                else if (String.Compare(inCmd, 0, "-LAYOUT", 0, 7, new System.Globalization.CultureInfo("en-US"), System.Globalization.CompareOptions.IgnoreCase) == 0)
                {
                    // Restores or saves all sessions as a JSON list of MMParameters; the key is
                    // open or save and the value is the file path, split on every '-' like the
                    // other device-style commands.
                    string[] cmdArray = inCmd.Split(new string[] { "-LAYOUT=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (cmdArray.Count() == 1)
                    {
                        cmdArray[0] = cmdArray[0].Insert(0, " ");
                        Dictionary<string, string> propertyPair = new Dictionary<string, string>();
                        string[] cmds = cmdArray[0].Split(new char[] { '-' });
                        foreach (string cmd in cmds)
                        {
                            string[] propAndVal = cmd.Split('=');
                            if (propAndVal.Length > 1)
                            {
                                propertyPair.Add(propAndVal[0], propAndVal[1]);
                            }
                        }
                        int iIdx = 0;
                        foreach (string key in propertyPair.Keys)
                        {
                            if (key == "open")
                            {
                                List<MMParameters> mmParms = new List<MMParameters>();
                                List<MMParameters> mmParmsChild = new List<MMParameters>();
                                // FileMode.Open throws FileNotFoundException when the file does
                                // not exist, and that exception leaves the handler.
                                using (FileStream fs = new FileStream(propertyPair.Values.ElementAt(iIdx).Trim(), FileMode.Open))
                                using (StreamReader r = new StreamReader(fs))
                                {
                                    string json = r.ReadToEnd();
                                    mmParms = JsonConvert.DeserializeObject<List<MMParameters>>(json);
                                }
                                if (mmParms.Count > 0)
                                {
                                    string returnStr = "";
                                    MMParameters defParams = null;
                                    foreach (MMParameters m in mmParms)
                                    {
                                        // Any top-level property that came back null from the JSON
                                        // is filled from a default parameter set, built once with
                                        // InitClientParms only when the first null property is
                                        // met.
                                        foreach (PropertyInfo prop in m.GetType().GetProperties())
                                        {
                                            if (prop.GetValue(m) == null)
                                            {
                                                if (defParams == null)
                                                {
                                                    defParams = new MMParameters();
                                                    UInt32 ar2 = (Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 1) ? 0u : 1u;
                                                    MMHelper.InitClientParms(ar2, defParams);
                                                }

                                                foreach (PropertyInfo defProp in defParams.GetType().GetProperties())
                                                {
                                                    if (prop.Name == defProp.Name)
                                                    {
                                                        prop.SetValue(m, defProp.GetValue(defParams));
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // Positions are saved in user coordinates and converted
                                        // back to real ones here; the save branch does the
                                        // reverse.
                                        m.Window.WindowParms.Placement.Top = MMDisplay.userToRealY(m.Window.WindowParms.Placement.Top);
                                        m.Window.WindowParms.Placement.Left = MMDisplay.userToRealX(m.Window.WindowParms.Placement.Left);
                                        // Entries with ChildMarker above 0 are held back until
                                        // every parent is open, because a child is matched to its
                                        // parent through the parent's stringID.
                                        if (m.ChildMarker > 0)
                                        {
                                            mmParmsChild.Add(m);
                                        }
                                        else
                                        {
                                            MMSession nm = null;
                                            status = OpenSessionEx(m, m.Context, ref nm);
                                            if (status == mmStatus.MM_STS_NO_ERROR)
                                            {
                                                // The saved HWnd value becomes the parent's
                                                // stringID, and a child saved with the same HWnd
                                                // value finds its parent by it below.
                                                nm._Parms.stringID = m.Open.OpenParms.HWnd.ToString();
                                                returnStr += String.Format("id={0}\r\n", nm._Parms.uintID);
                                                if (_registeredClient.Count > 0)
                                                {
                                                    addResult(result, String.Format("-OPEN=-id={0} {1}", nm._Parms.uintID, MMCommsExternal.ParmsToCmdlne(nm._Parms, false)));
                                                }
                                            }
                                            else
                                            {
                                                // Opening stops at the first failed parent; sessions
                                                // opened before it stay in _MediaWindows, and the
                                                // reply starts with the error line followed by their
                                                // ids.
                                                string errorMessage = onError(status) + "\r\n" + returnStr;
                                                result.Insert(0, errorMessage);
                                                return result;
                                            }
                                        }
                                    }

                                    // New children are collected here and added after the loops,
                                    // because adding to _MediaWindows while it is being enumerated
                                    // would throw InvalidOperationException.
                                    List<MMSession> newDefaultWindows = new List<MMSession>();
                                    foreach (MMParameters m in mmParmsChild)
                                    {
                                        foreach (MMSession s in _MediaWindows)
                                        {
                                            if (s._Parms.stringID == m.Open.OpenParms.HWnd.ToString() && !s.IsChild())
                                            {
                                                MMSession t = null;
                                                UInt32 aro = (Program.mmApplianceVirtual.MM_CFG_AR_ENFORCE_OFF == 1) ? 0u : 1u;
                                                t = new MMSession((Int32)aro, null, null);
                                                t._Parms.ARGBTheme = Program.mmApplianceVirtual.MM_CFG_RGB_THEME;
                                                t._Parms.TimeoutMS = Program.mmApplianceVirtual.MM_CFG_TIMEOUT_MS;
                                                t._Parms.Logpath = (MMDebug._forceLogs == 1) ? MMDebug._forceLogDir : null;
                                                // The child takes the parent's deep copy and then
                                                // its saved parameters as a whole; if the copy or
                                                // UpdateWindow fails, break skips this child and no
                                                // error is returned for it.
                                                t = s.DeepCopy();
                                                if (t == null)
                                                { break; }
                                                t._Parms = m;
                                                status = t.UpdateWindow(true);
                                                if (status != mmStatus.MM_STS_NO_ERROR) break;
                                                t.UpdateZoom();
                                                t.UpdateDewarp();
                                                t.UpdateSource();
                                                // The id is assigned after the updates here, whereas
                                                // -CHILD assigns it before UpdateWindow.
                                                t._Parms.uintID = GetNextAvailableID();
                                                newDefaultWindows.Add(t);
                                                returnStr += String.Format("id={0}\r\n", t._Parms.uintID);
                                                if (_registeredClient.Count > 0)
                                                {
                                                    addResult(result, String.Format("-OPEN=-id={0} {1}", t._Parms.uintID, MMCommsExternal.ParmsToCmdlne(t._Parms, false)));
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    foreach (MMSession nm in newDefaultWindows)
                                        _MediaWindows.Add(nm);

                                    if (_MediaWindows.Count > 0)
                                    {
                                        // After a delay of 400 ms per session, 1200 ms for three,
                                        // every window is updated again in ascending ZOrder, so
                                        // the session with the highest ZOrder is updated last.
                                        Task<int>.Factory.StartNew(() =>
                                        {
                                            Thread.Sleep(_MediaWindows.Count * 400);
                                            foreach (MMSession s in _MediaWindows.OrderBy(a => a._Parms.Window.WindowParms.ZOrder))
                                                s.UpdateWindow(false);
                                            return 1;
                                        });
                                    }
                                    // The id list goes first in the reply, ahead of any echoed
                                    // -OPEN lines added for registered clients.
                                    result.Insert(0, returnStr);
                                    return result;
                                }
                                // Reached when the file held an empty list.
                                status = mmStatus.MM_STS_ERR_PARM;
                            }
                            else if (key == "save")
                            {
                                string returnStr = "";
                                if (_MediaWindows.Count > 0)
                                {
                                    List<MMParameters> mmParms = new List<MMParameters>();
                                    foreach (MMSession m in _MediaWindows)
                                    {
                                        // Each session's HWnd is set to the value Alive returns,
                                        // so the load path can pair children with their parents
                                        // through it.
                                        m._Parms.Open.OpenParms.HWnd = m.Alive();
                                        mmParms.Add(m._Parms);
                                        returnStr += String.Format("id={0}\r\n", m._Parms.uintID);
                                    }
                                    foreach (MMParameters m in mmParms)
                                    {
                                        m.Window.WindowParms.Placement.Top = MMDisplay.realToUserY(m.Window.WindowParms.Placement.Top);
                                        m.Window.WindowParms.Placement.Left = MMDisplay.realToUserX(m.Window.WindowParms.Placement.Left);
                                    }
                                    string strr = propertyPair.Values.ElementAt(iIdx).Trim();
                                    using (FileStream fs = new FileStream(propertyPair.Values.ElementAt(iIdx).Trim(), FileMode.Create))
                                    {
                                        // The listed properties of MM_CLIENT_OPEN and
                                        // MM_CLIENT_PLAY are left out of the JSON, so they are
                                        // absent from the saved file.
                                        MMPropertyRenameAndIgnoreSerializerContractResolver contractResolver = new MMPropertyRenameAndIgnoreSerializerContractResolver();
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PDataCBKFN");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PDataUserData");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PStatusCBKFN");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PStatusUserData");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PURL");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_OPEN), "PReserved");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_PLAY), "PStartTime");
                                        contractResolver.IgnoreProperty(typeof(MM_CLIENT_PLAY), "PEndTime");
                                        JsonSerializerSettings settings = new JsonSerializerSettings();
                                        settings.ContractResolver = contractResolver;
                                        string json = JsonConvert.SerializeObject(mmParms, Newtonsoft.Json.Formatting.Indented, settings);
                                        byte[] jsonBytes = new UTF8Encoding(true).GetBytes(json);
                                        fs.Write(jsonBytes, 0, jsonBytes.Length);
                                    }
                                    // Access is granted on the path only after the using block has
                                    // closed the file.
                                    MMHelper.GrantAccessFile(strr);
                                    addResult(result, returnStr);
                                    if (_registeredClient.Count > 0)
                                    {
                                        addResult(result, inCmd);
                                    }
                                    return result;
                                }
                                else
                                {
                                    // Saving with no open sessions writes no file and reports
                                    // MM_STS_ERR_PARM.
                                    status = mmStatus.MM_STS_ERR_PARM;
                                }
                            }
                            // Only the first key-value pair is ever handled; once it has been
                            // looked at, this break ends the loop.
                            break;
                        }
                    }
                }
#endregion Layout
                // Every command that did not return earlier ends here with one error line built
                // from the last status set.
                return addResult(result, onError(status));
            }
        }
#endregion TCPInteraction
    }
}
