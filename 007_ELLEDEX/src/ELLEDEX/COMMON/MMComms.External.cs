#pragma warning restore 1591

using ELLEDEX.SDK;
using MultiMedia;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Base class that handles non MultiMedia CPP Renderers
    /// </summary>
    internal class MMCommsExternal : MMComms
    {
        #region Private Fields
        /// <summary>
        /// Name of the decoder executable, resolved against the MultiMedia path at Open.
        /// </summary>
        private static string _externalExecName = "app_decode_client";
        private MMProcess _process = null;
        private HandleEventFunc _general_event_handler = null;
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the hwnd from the underlying host application
        /// </summary>
        private IntPtr GetHWND()
        {
            if (_process != null)
            {
                return _process.GetHWND();
            }
            else
            {
                return IntPtr.Zero;
            }
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Returns NULL if not active on screen.
        /// Some MMComms have a serarate thread to detect that the HWND has been destroyed and create it again.
        /// Always call GetHWND() instead of using access to the _hwnd Attribute
        /// </summary>
        public override IntPtr Alive()
        {
            return GetHWND();
        }

        /// <summary>
        /// Opens window defined by the url
        /// </summary>
        /// <param name="parms">Include URL in the parms.Open.URL</param>
        /// <param name="handler">ref HandleEventFunc to handle general events</param> 
        public override mmStatus Open(MMParameters parms, HandleEventFunc handler)
        {
            mmStatus status = mmStatus.SUCCESS;

            _general_event_handler = handler;

            //create MMProcess class
            _process = new MMProcess(false, ProcessWindowStyle.Normal, true);

            //build application command string to pass command line parameters to the external renderer

            string startcmd = ParmsToCmdlne(parms, true);

            if (!string.IsNullOrEmpty(parms.Open.UserName))
            {
                // Credentials are quoted so that spaces or quotes stay inside a single argument.
                startcmd += " -user=" + QuoteArgument(parms.Open.UserName);
            }

            if (!string.IsNullOrEmpty(parms.Open.PassWord))
            {
                startcmd += " -pass=" + QuoteArgument(parms.Open.PassWord);
            }

            // The decoder assumes 1 when the flag is absent, so it is only sent when the value
            // differs.
            if (parms.Open.Reserved != 1)         //1 is default so only send if not 1
            {
                startcmd += " -reserved=" + parms.Open.Reserved;
            }

            if (MMDebug._forceDebug >= 3)
            {
                // The password is masked before logging; this needs the same quoted form that was
                // appended above.
                string logcmd = string.IsNullOrEmpty(parms.Open.PassWord) ? startcmd : startcmd.Replace(" -pass=" + QuoteArgument(parms.Open.PassWord), " -pass=***");
                MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, "\t Creating Window " + logcmd);
            }

            if (!_process.Load(startcmd, Path.Combine(MMHelper.GetMultiMediaPath(Environment.CurrentDirectory) , _externalExecName), false))
            {
                status = mmStatus.ERROR_CANT_CREATE_WINDOW_HOST;
            }

            if (status != mmStatus.SUCCESS)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to Creating External Window. Error: " + status);
                // Clearing _process makes Close and Release return ERROR_COMMS_INSTANCE_INVALID.
                _process = null;
            }
            else
            {
                //catch external process termination
                if (_general_event_handler != null)
                {
                    _process.AddProcessExitEvent(Process_Exited);
                }
            }

            return status;
        }

        /// <summary>
        /// Start playing the renderer for an already open video source
        /// </summary>
        /// <param name="parms">Include ChildMarker, StartTime and EndTime in the parms.Play.PlayParms</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Play(MMParameters parms)
        {
            if (string.IsNullOrEmpty(parms.Play.StartTime))
            {
                parms.Play.StartTime = "";
            }

            if (string.IsNullOrEmpty(parms.Play.EndTime))
            {
                parms.Play.EndTime = "";
            }

            //pass structure and time strings as brute data to external window process
            IntPtr playPtr = IntPtr.Zero;
            IntPtr playPtr2 = IntPtr.Zero;

            int playSize = Marshal.SizeOf(typeof(MM_CLIENT_PLAY));
            // UTF-16 byte count including one terminator per string; for example start "10" and
            // end "" gives (3 + 1) * 2 = 8 bytes.
            int stringSize = ((parms.Play.StartTime.Length + 1) + (parms.Play.EndTime.Length + 1)) * 2;

            try
            {
                // One block holds the struct followed directly by the two strings, and is sent as
                // one message.
                playPtr = Marshal.AllocHGlobal(playSize + stringSize);
                // The strings start right after the struct bytes, at byte offset playSize.
                playPtr2 = new IntPtr(playPtr.ToInt64() + playSize);

                Marshal.StructureToPtr(parms.Play.PlayParms, playPtr, false);
                MMInterop.StringArrayToPtr(playPtr2, new string[] { parms.Play.StartTime, parms.Play.EndTime });

                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_PLAY, playPtr, playSize + stringSize);
            }
            catch
            {
            }
            finally
            {
                if (playPtr != IntPtr.Zero)
                {
                    // The block is freed after the send returns, so SendMessage must finish with
                    // the data before returning.
                    Marshal.FreeHGlobal(playPtr);
                }
            }

            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Pause/Resume the renderer for an already open video source
        /// </summary>
        /// <param name="parms">Include ChildMarker in the parms.ChildMarker</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Pause(MMParameters parms)
        {
            MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_PAUSE, IntPtr.Zero, 0);
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Stop playing across complete multiple renderer URLs
        /// </summary>
        /// <param name="parms">Include ChildMarker in the parms.ChildMarker</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Close(MMParameters parms)
        {
            if (_process != null)
            {
                // The child marker travels in wParam so the decoder closes only that child's
                // stream.
                MMInterop.SendMessage(GetHWND(), MMInterop.MM_CLOSE, new IntPtr(parms.ChildMarker), IntPtr.Zero);
            }
            else
            {
                return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
            }
                
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Releases the underlying process host
        /// </summary>
        public override mmStatus Release()
        {
            if (_process != null)
            {
                // The process is kept after release, so a second Release calls Release on it again
                // instead of reporting an invalid instance.
                _process.Release(false);
            }
            else
            {
                return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
            }

            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies Window Parameters to underlying process host
        /// </summary>
        /// <param name="bfirstChild">if true first child is being opened and window protocol might resize</param>
        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild )
        {
            //pass structure as brute data to external window process
            IntPtr windowPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_WINDOW)));

            try
            {
                Marshal.StructureToPtr(parms.Window.WindowParms, windowPtr, false);

                // The first child sends a distinct message, so the decoder can resize its window
                // when it first opens.
                if (bfirstChild)
                {
                    MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_FIRST_WINDOW, windowPtr, Marshal.SizeOf(typeof(MM_WINDOW)));
                }
                else
                {
                    MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_WINDOW, windowPtr, Marshal.SizeOf(typeof(MM_WINDOW)));
                }

            }
            finally
            {
                if (windowPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(windowPtr);
                }
            }

            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies Open Parameters to renderers
        /// </summary>
        public override mmStatus UpdateOpen(MMParameters parms)
        {
            if (string.IsNullOrEmpty(parms.Open.UserName))
            {
                parms.Open.UserName = "";
            }

            if (string.IsNullOrEmpty(parms.Open.PassWord))
            {
                parms.Open.PassWord = "";
            }

            if (string.IsNullOrEmpty(parms.Open.URL))
            {
                parms.Open.URL = "";
            }

            mmStatus status = mmStatus.SUCCESS;

            //pass structure as brute data to external window process
            IntPtr openPtr = IntPtr.Zero;
            IntPtr openPtr2 = IntPtr.Zero;

            int openSize = Marshal.SizeOf(typeof(MM_CLIENT_OPEN));
            // Three UTF-16 strings, each with a terminator; for example URL "ab", empty user and
            // empty password gives (3 + 1 + 1) * 2 = 10 bytes.
            int stringSize = ((parms.Open.URL.Length + 1) + (parms.Open.UserName.Length + 1) + (parms.Open.PassWord.Length + 1)) * 2;

            try
            {
                openPtr = Marshal.AllocHGlobal(openSize + stringSize);
                openPtr2 = new IntPtr(openPtr.ToInt64() + openSize);

                Marshal.StructureToPtr(parms.Open.OpenParms, openPtr, false);
                MMInterop.StringArrayToPtr(openPtr2, new string[] { parms.Open.URL, parms.Open.UserName, parms.Open.PassWord });

                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_OPEN, openPtr, openSize + stringSize);
            }
            catch
            {
            }
            finally
            {
                if (openPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(openPtr);
                }
            }

            // Marshalling or send failures are swallowed, so this always returns success.
            return status;

        }

        /// <summary>
        /// Applies Dewarp Parameters to renderers. Passed in PTZ coordinates are supposed to be validated
        /// </summary>
        public override mmStatus UpdateDewarp(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            //pass structure as brute data to external window process
            IntPtr dewarpPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_CLIENT_DEWARP)));

            try
            {
                Marshal.StructureToPtr(parms.Dewarp.DewarpParms, dewarpPtr, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_DEWARP, dewarpPtr, Marshal.SizeOf(typeof(MM_CLIENT_DEWARP)));

            }
            catch
            {
            }
            finally
            {
                if (dewarpPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(dewarpPtr);
                }
            }

            return status;

        }

        /// <summary>
        /// Applies title text
        /// </summary>
        public override mmStatus UpdateTitleText(string text)
        {
            MMSendMessage.SendWindowText(GetHWND(), text, MMSendMessage.MM_WIN_TXT_FLAG.MM_TITLE);
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies OSD text
        /// </summary>
        public override mmStatus UpdateOSDText(string text)
        {
            MMSendMessage.SendWindowText(GetHWND(), text, MMSendMessage.MM_WIN_TXT_FLAG.MM_OSD);
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies Source parameters to video source (only jpg has Source Parameters)
        /// </summary>
        public override mmStatus UpdateSource(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            //pass structure as brute data to external window process
            IntPtr sourcePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_CLIENT_SOURCE)));

            try
            {
                Marshal.StructureToPtr(parms.Source.SourceParms, sourcePtr, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_SOURCE, sourcePtr, Marshal.SizeOf(typeof(MM_CLIENT_SOURCE)));

            }
            catch
            {
            }
            finally
            {
                if (sourcePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(sourcePtr);
                }
            }

            return status;

        }

        /// <summary>
        /// Updates the renderer zoom. Assumes passed in zoom Rectangle has been validated
        /// </summary>
        public override mmStatus UpdateZoom(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            //pass structure as brute data to external window process
            IntPtr RectPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_RECT)));

            try
            {

                // Unlike the other updates there is no catch here, so a marshalling or send error
                // is passed to the caller; the block is still freed.
                Marshal.StructureToPtr(parms.Zoom.ZoomParms, RectPtr, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), MMInterop.MM_ZOOM, RectPtr, Marshal.SizeOf(typeof(MM_RECT)));

            }
            finally
            {
                if (RectPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(RectPtr);
                }
            }

            return status;
        }

        /// <summary>
        /// This Message is not supported.
        /// </summary>
        public override mmStatus UpdateAudio(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_EXTERNAL_UPDATE_NOT_SUPPORTED;
        }
        #endregion

        #region private Methods
        private void Process_Exited(object sender, EventArgs e)
        {
            if (_general_event_handler != null)
            {
                MMGeneralCommsEventArgs args = new MMGeneralCommsEventArgs();

                //use previously created object and simply call handle for specific instance
                args.CommsEvent = MM_EVENT_COMMS.MM_UNEXPECTED_EXIT;
                _general_event_handler(this, args);
            }
        }

        /// <summary>
        /// Quotes a value so that it stays a single command line argument
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Backslashes that come before a quote are doubled and the quote is escaped, so the
            // quote stays inside the argument.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote added next.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        public static string ParmsToCmdlne(MMParameters parms, bool addDewarp)
        {
            //handle MM_OPEN for another process
            string startcmd = "-url=" + Uri.EscapeDataString(parms.Open.URL.TrimStart('"').TrimEnd('"'));  //probably is already escaped
            startcmd += " -x=" + (parms.Window.WindowParms.Placement.Left);
            startcmd += " -y=" + parms.Window.WindowParms.Placement.Top;
            // Placement.Right and Placement.Bottom are sent as width and height.
            startcmd += " -w=" + parms.Window.WindowParms.Placement.Right;
            startcmd += " -h=" + parms.Window.WindowParms.Placement.Bottom;
            startcmd += " -cache_video=" + parms.Open.OpenParms.CacheVideo;
            startcmd += " -speed=" + Convert.ToUInt32(parms.Play.PlayParms.Speed);
            startcmd += " -repeat=" + parms.Open.OpenParms.BRepeat;
            startcmd += " -net_tcp=" + parms.Open.OpenParms.BNetTCP;
            startcmd += " -reverse=" + parms.Play.PlayParms.BReverse;
            startcmd += " -borders=" + Convert.ToUInt32(parms.Window.WindowParms.BorderAndTitleBar);
            startcmd += " -window=" + Convert.ToUInt32(parms.Window.WindowParms.ShowState);
            startcmd += " -aspect_ratio=" + parms.Source.SourceParms.BEnforceAR;
            startcmd += " -argb=" + parms.ARGBTheme;
            startcmd += " -timeout=" + parms.TimeoutMS;

            if (!string.IsNullOrEmpty(parms.Play.StartTime))
            {
                startcmd += " -start_time=" + QuoteArgument(parms.Play.StartTime);
            }

            if (!string.IsNullOrEmpty(parms.Play.EndTime))
            {
                startcmd += " -end_time=" + QuoteArgument(parms.Play.EndTime);
            }

            if (!string.IsNullOrEmpty(parms.Logpath))
            {
                startcmd += " -logpath=" + QuoteArgument(parms.Logpath);
            }

            // be sure to send dewarp values since hover may have reset new app basedon new url
            if ((parms.Dewarp.DewarpParms.BSessionEnabled == 1) & (addDewarp))
            {
                startcmd += " -se=" + parms.Dewarp.DewarpParms.BSessionEnabled;
                startcmd += " -pf=" + parms.Dewarp.DewarpParms.PanoFactor;
                startcmd += " -fov=" + parms.Dewarp.DewarpParms.FOV;
                startcmd += " -xa=" + parms.Dewarp.DewarpParms.XAngle;
                startcmd += " -xab=" + parms.Dewarp.DewarpParms.XAngleB;
                startcmd += " -ya=" + parms.Dewarp.DewarpParms.YAngle;
                startcmd += " -hv=" + parms.Dewarp.DewarpParms.BHorViewMode;
                startcmd += " -fovr=" + parms.Dewarp.DewarpParms.FOVRot;
                startcmd += " -xc=" + parms.Dewarp.DewarpParms.XCenter;
                startcmd += " -yc=" + parms.Dewarp.DewarpParms.YCenter;
                startcmd += " -ra=" + parms.Dewarp.DewarpParms.Radius;
                startcmd += " -hs=" + parms.Dewarp.DewarpParms.HStretch;
            }

            // pass zoom rectangle
            if ((parms.Zoom.ZoomParms.Right > 0) || (parms.Zoom.ZoomParms.Bottom > 0))
            {
                startcmd += " -zt=" + parms.Zoom.ZoomParms.Top;
                startcmd += " -zl=" + parms.Zoom.ZoomParms.Left;
                startcmd += " -zr=" + parms.Zoom.ZoomParms.Right;
                startcmd += " -zb=" + parms.Zoom.ZoomParms.Bottom;
            }

            // pass OnTop flag
            if (parms.Window.WindowParms.TopMost)
            {
                startcmd += " -top";
            }

            return startcmd;
        }

        #endregion
    }
}
