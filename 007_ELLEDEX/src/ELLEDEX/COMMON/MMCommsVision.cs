/*
 * Drives an external capture-window command tool: each operation builds an argument string
 * starting with -id and runs the program at _cmdStub in a hidden process. Open derives the id from
 * the input number in parms.Open.Arguments and the child marker, then launches the window with
 * placement, audio, cropping and fixed display options, and casts the tool's exit code to the
 * returned status. Later window, OSD, zoom, audio and close calls reuse that id to address the
 * same window, so Open must run first. Cropping turns the zoom rectangle into pixels using the
 * resolution reported by the DirectShow video input device whose name matches
 * parms.Open.URLSecondary. Operations the tool does not handle return MM_STATUS_ERROR_UNSUPPORTED.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;


using MultiMedia;
using DirectShowLib;

using ELLEDEX.SDK;

namespace ELLEDEX.COMMON
{
    internal class MMCommsVision : MMComms
    {

        #region Fields.
        //==========================
        // private fields
        //==========================
        MMProcess _process;
        /// <summary>
        /// Every command in this class is run through this fixed executable path.
        /// </summary>
        static readonly string _cmdStub = @"c:\Program Files (x86)\Vision\rgbxcmd.com";
        /// <summary>
        /// Window id passed as -id; null until Open sets it.
        /// </summary>
        string _id;
        /// <summary>
        /// Capture input number, replaced in Open by the parsed Arguments value.
        /// </summary>
        int _input = 1;
        HandleEventFunc _general_event_handler;
        #endregion

        #region Private Methods.
        IntPtr GetHWND()
        {
            // No real window handle exists here; the constant 1 makes Alive report a live session.
            return (IntPtr) 1 ;
        }
        public override IntPtr Alive()
        {
            return GetHWND();
        }

        #endregion

        #region Public Methods.
        public override mmStatus Open(MMParameters parms, HandleEventFunc handler)
        {
            mmStatus status = mmStatus.MM_STATUS_SUCCESS;
            //general event hander
            _general_event_handler = handler;
            // Int32.Parse throws on a null or non-numeric Arguments, and Open does not catch it.
            _input = Int32.Parse(parms.Open.Arguments);

            // For input 2 and ChildMarker 5 the id is "2005"; ids stay distinct per input for
            // child markers 0–999.
            _id = ( _input * 1000 +parms.ChildMarker).ToString();

            _process = new MMProcess(true, ProcessWindowStyle.Hidden, true);

            if (MMDebug._forceDebug >= (uint)DEBUG_LEVEL.DEBUG_LEVEL_TRACE)
                MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_TRACE, ConsoleColor.Black, "\t Creating Window " + parms.Open.URL);


            string strCmd;
            strCmd = String.Format("-id={0}", _id);

            strCmd += String.Format(" -Input={0}", _input);

            strCmd += String.Format(" -AudioEnable={0}", parms.AudioEnabled);
            
            // The placement is written in the order Top, Left, Right, Bottom.
            strCmd += String.Format(" -Window={0},{1},{2},{3}",
            parms.Window.WindowParms.Placement.Top,
            parms.Window.WindowParms.Placement.Left,
            parms.Window.WindowParms.Placement.Right,
            parms.Window.WindowParms.Placement.Bottom);

            // The zoom string has no leading space, so one is added here.
            strCmd += String.Format(" {0}", GetZoomString(parms));


            strCmd += " -ShowMenuBar=0";
            strCmd += " -WindowStyle=NoBorderOrTitleBar";
            strCmd += " -CaptureFormat=Automatic";
            strCmd += " -TransferData=DirectToGraphicsCard";
            strCmd += " -Scaling=Fast";


            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Blue, strCmd);

            // A failed launch maps to MM_STATUS_ERROR_FAILURE; otherwise the tool's exit code,
            // after waiting up to 5000 ms, is cast directly to mmStatus.
            if (!_process.Load(strCmd, _cmdStub))
            {
                status = mmStatus.MM_STATUS_ERROR_FAILURE;
            }
            else
            {
                status = (mmStatus)_process.WaitForExit(5000);
            }

            if (status != mmStatus.MM_STATUS_SUCCESS)
                MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Black, "Failed to Creating Vision Window. Error: " + status);

            return status;
        }

        public override mmStatus Play(MMParameters parms)
        {
            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }

        // MEDIA FUNCTIONS
        public override mmStatus Pause(MMParameters parms)
        {

            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }

        /// <summary>
        /// Sends -Close for this id without waiting for the tool to exit and always reports
        /// success; _id is kept.
        /// </summary>
        public override mmStatus Close(MMParameters parms)
        {
            _process = new MMProcess(true, ProcessWindowStyle.Hidden, true);

            string strCmd;

            strCmd = String.Format("-id={0}", _id);
            strCmd += " -Close";

            _process.Load(strCmd, _cmdStub);

            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Blue, strCmd);

            return mmStatus.MM_STATUS_SUCCESS;
        }
        //
        public override mmStatus Release()
        {
            return mmStatus.MM_STATUS_SUCCESS;
        }

        // WINDOW FUNCTIONS
        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild)
        {
            // Each update starts a new tool process; the previous _process reference is simply
            // replaced.
            _process = new MMProcess(true, ProcessWindowStyle.Hidden, true);

            string strCmd;

            strCmd = String.Format("-id={0}", _id);

            strCmd += String.Format(" -Window={0},{1},{2},{3}", 
                parms.Window.WindowParms.Placement.Top,
                parms.Window.WindowParms.Placement.Left,
                parms.Window.WindowParms.Placement.Right,
                parms.Window.WindowParms.Placement.Bottom);


            // Hide sends only the hidden state and skips the always-on-top setting; every other
            // state also sets -AlwaysOnTop.
            if (parms.Window.WindowParms.ShowState == SHOWSTATE.HIDE)
            {
                  strCmd += " -ShowState=Hide"; 
            }
            else
            {
            if (parms.Window.WindowParms.TopMost)
            { 
               strCmd += " -AlwaysOnTop=1"; 
            }
            else
            { 
            strCmd += " -AlwaysOnTop=0"; 
            }

            switch (parms.Window.WindowParms.ShowState)
            {

                case SHOWSTATE.MAXIMIZE:
                    {
                        strCmd+= " -ShowState=Maximised";
                    }
                    break;
                case SHOWSTATE.MINIMIZE:
                    {
                        strCmd+= " -ShowState=Minimised";
                    }
                    break;
                case SHOWSTATE.RESTORE:
                    {
                        strCmd+= " -ShowState=Restored";
                    }
                    break;
                // Any state not listed, including a plain show, becomes Show.
                default:
                    {
                        strCmd+= " -ShowState=Show";
                    }
                    break;
            }
            }

            _process.Load(strCmd, _cmdStub);
            // Waits up to 3000 ms; the exit result is not checked and success is returned
            // regardless.
            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Blue, strCmd);

            return mmStatus.MM_STATUS_SUCCESS;
        }

        // IOCTL function
        public override mmStatus UpdateOpen(MMParameters parms)
        {

            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }

        // DEWARP FUNCTION
        public override mmStatus UpdateDewarp(MMParameters parms)
        {
            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }

        public override mmStatus UpdateTitleText(string text)
        {
            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }
        public override mmStatus UpdateOSDText(string text)
        {
            String strCmd;

            strCmd = string.Format("-id={0}", _id);

            _process = new MMProcess(true, ProcessWindowStyle.Hidden, true);

            // A null or empty text turns the OSD off instead of showing blank text.
            if (string.IsNullOrEmpty(text))
            {
                strCmd += " -OSDType=Disabled";
            }
            else
            {
                strCmd += " -OSDType=SimpleText";

                // The text is escaped and wrapped in quotes so spaces and embedded quotes reach
                // the tool as one argument.
                strCmd += string.Format(" -OSDText=\"{0}\"", EscapeArgument(text));
                strCmd += " -OSDScaling=ScaleWithWindow";

                strCmd += " -OSDFontName=Arial";
                strCmd += " -OSDFontSize=15";
                strCmd += " -OSDFontStyle=Regular";
                // Colours go out as R,G,B components, for example 245,245,245 for WhiteSmoke and
                // 0,0,0 for Black.
                strCmd += string.Format(" -OSDFontColour={0},{1},{2}", Color.WhiteSmoke.R, Color.WhiteSmoke.G, Color.WhiteSmoke.B);
                strCmd += " -OSDBackground=Opaque";
                strCmd += string.Format(" -OSDBackgroundColour={0},{1},{2}", Color.Black.R, Color.Black.G, Color.Black.B);
                strCmd += " -OSDTextWrap=Off";
                strCmd += " -OSDHorizontalAlignment=Left";
                strCmd += " -OSDVerticalAlignment=Top";
                strCmd += " -OSDMargins=0,0,0,0";
            }

            _process.Load(strCmd, _cmdStub);
            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Blue, strCmd);

            return mmStatus.MM_STATUS_SUCCESS;
        }

        // SOURCE FUNCTION
        public override mmStatus UpdateSource(MMParameters parms)
        {
            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }

        public override mmStatus UpdateZoom(MMParameters parms)
        {

            String strCmd;

            // A space follows the id because GetZoomString returns its argument without a leading
            // separator.
            strCmd = string.Format("-id={0} ", _id) + GetZoomString(parms);

            _process = new MMProcess(true, ProcessWindowStyle.Hidden, true);
            _process.Load(strCmd, _cmdStub);
            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Blue, strCmd);

            return mmStatus.MM_STATUS_SUCCESS;
        }

        /// <summary>
        /// Builds the cropping argument from the zoom rectangle.
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetZoomString(MMParameters parms)
        {

            string strCmd;

            // The full rectangle 0,0,100,100 means no zoom, so cropping is turned off without
            // querying the device.
            if ((parms.Zoom.ZoomParms.Bottom == 100) &&
                (parms.Zoom.ZoomParms.Top == 0) &&
                (parms.Zoom.ZoomParms.Left == 0) &&
                (parms.Zoom.ZoomParms.Right == 100))
            {
                strCmd = "-Cropping=0";
            }
            else
            {
                int nSourceWidth = 0;
                int nSourceHeight = 0;

                // Cropping also falls back to off when no device matches or its size cannot be
                // read.
                bool bres = GetSourceWidthAndHeight(parms.Open.URLSecondary, ref nSourceWidth, ref nSourceHeight);
                if (bres)
                {
                    double db_top;

                    // Each edge is value/10000 + value/100, capped at 1; for Top = 25 this is
                    // 0.0025 + 0.25 = 0.2525, and at a height of 1080 crop_top = (int)(0.2525 *
                    // 1080.5) = 272.
                    db_top = (((double)parms.Zoom.ZoomParms.Top) / 10000);
                    db_top += (((double)parms.Zoom.ZoomParms.Top) / 100);
                    if (db_top > 1)
                    {
                        db_top = 1;
                    }

                    int crop_top = (int)(db_top * (nSourceHeight + 0.5));
                    double db_left;

                    db_left = (((double)parms.Zoom.ZoomParms.Left) / 10000);
                    db_left += (((double)parms.Zoom.ZoomParms.Left) / 100);
                    if (db_left > 1)
                    {
                        db_left = 1;
                    }

                    int crop_left = (int)(db_left * (nSourceWidth + 0.5));

                    //other side
                    double db_bot;

                    db_bot = (((double)parms.Zoom.ZoomParms.Bottom) / 10000);
                    // For Bottom = 100 the sum is 1.01, which is capped to 1, so crop_bottom =
                    // (int)(1 * 1080.5) = 1080.
                    db_bot += (((double)parms.Zoom.ZoomParms.Bottom) / 100);
                    if (db_bot > 1)
                    {
                        db_bot = 1;
                    }

                    int crop_bottom = (int)(db_bot * (nSourceHeight + 0.5));

                    double db_right;

                    db_right = (((double)parms.Zoom.ZoomParms.Right) / 10000);
                    db_right += (((double)parms.Zoom.ZoomParms.Right) / 100);
                    if (db_right > 1)
                    {
                        db_right = 1;
                    }

                    int crop_right = (int)(db_right * (nSourceWidth + 0.5));


                    // The output order is top, left, width, height; with Left 25 and Right 100 on
                    // a 1920-wide source that is left 484 and width 1920 − 484 = 1436.
                    strCmd = string.Format("-Cropping=1,{0},{1},{2},{3}", crop_top, crop_left, crop_right - crop_left, crop_bottom - crop_top);
                }
                else
                {
                    strCmd = "-Cropping=0";
                }


            }

            return strCmd;
        }
        /// <summary>
        /// Sends only the audio flag for this id, waits up to 3000 ms, and always reports success.
        /// </summary>
        public override mmStatus UpdateAudio(MMParameters parms)
        {
            String strCmd;

            strCmd = string.Format("-id={0}", _id);

            _process = new MMProcess(true, ProcessWindowStyle.Hidden, true);



            {
                strCmd += string.Format(" -AudioEnable={0}", parms.AudioEnabled);
            }

            _process.Load(strCmd, _cmdStub);
            _process.WaitForExit(3000);

            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Blue, strCmd);

            return mmStatus.MM_STATUS_SUCCESS;
        }        
        
        void Process_Exited(object sender, EventArgs e)
        {
        }
        #endregion

        #region helper functions

        /// <summary>
        /// Applies Windows command-line quoting: backslashes before a quote are doubled and the
        /// quote is escaped, so a"b becomes a\"b; trailing backslashes are doubled, so C:\ becomes
        /// C:\\ and does not escape the closing quote the caller adds.
        /// </summary>
        static string EscapeArgument(string value)
        {
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Reads the size from the first stream capability of the "Capture" pin on the video input
        /// device whose name equals devName exactly; any exception leaves the result false.
        /// </summary>
        bool GetSourceWidthAndHeight(string devName, ref int width, ref int height)
        {

            IntPtr lpAllocatedData = IntPtr.Zero;
            bool bret = false;
            try
            {
                List<DsDevice> ccaptureDevices = new List<DsDevice>(DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice));
                // The loop does not stop at a match, so if several devices share the name, the
                // last readable one sets the size.
                foreach (DsDevice dev in ccaptureDevices)
                {
                    if (dev.Name == devName)
                    {

                        Guid baseFilter = typeof(DirectShowLib.IBaseFilter).GUID;
                        object curObject = null;
                        dev.Mon.BindToObject(null, null, ref baseFilter, out curObject);
                        IBaseFilter cbasefilter = (IBaseFilter)curObject;
                        if (cbasefilter != null)
                        {
                            IPin ppin = DsFindPin.ByName(cbasefilter, "Capture");
                            // True only when a pin was found and it implements IAMStreamConfig.
                            if (ppin as IAMStreamConfig is IAMStreamConfig)
                            {
                                IAMStreamConfig iasc = (IAMStreamConfig)ppin;
                                AMMediaType mtype;
                                int capCount, capSize;

                                // Get the number of capabilities available for this device.
                                DsError.ThrowExceptionForHR(iasc.GetNumberOfCapabilities(out capCount, out capSize));

                                // Allocate space for a chunk of data.  This chunk is the size of one configuration structure,
                                // stored as an unmanaged array of bytes.
                                lpAllocatedData = Marshal.AllocCoTaskMem(capSize);

                                // Retrieve the capabilities of the device - each configuration (could be say RGB24, RGB32, etc)
                                // for the device.  The chunk of data returned is a structure.
                                DsError.ThrowExceptionForHR(iasc.GetStreamCaps(0, out mtype, lpAllocatedData));
                                VideoInfoHeader lTemp = new VideoInfoHeader();
                                // The format block of capability 0 is read as a VideoInfoHeader to
                                // obtain the bitmap width and height.
                                Marshal.PtrToStructure(mtype.formatPtr, lTemp);

                                width = lTemp.BmiHeader.Width;
                                height = lTemp.BmiHeader.Height;
                                bret = true;

                            }
                        }


                    }
                }


            }
            catch (Exception)
            {
            }
            finally
            {
                if (lpAllocatedData != IntPtr.Zero)
                {
                    // The capability buffer is freed whether or not the read succeeded.
                    Marshal.FreeCoTaskMem(lpAllocatedData);
                }
            }
            return bret;
        }
        #endregion


    }
}
