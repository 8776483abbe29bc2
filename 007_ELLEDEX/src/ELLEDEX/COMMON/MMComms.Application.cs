#pragma warning restore 1591

using ELLEDEX.SDK;
using MultiMedia;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Base class that handles Application window
    /// </summary>
    internal class MMCommsApplication : MMComms
    {
        #region Private Fields
        /// <summary>
        /// Serializes Release against the position watchdog so the watchdog never reads _process
        /// while it is being released and set to null.
        /// </summary>
        private object _openLock = new Object();

        private MMProcess _process = null;

        /// <summary>
        /// Holds the one running position watchdog task; a new one starts only when none exists or
        /// the last one ran to completion.
        /// </summary>
        private Task _positioning = null;
        private HandleEventFunc _general_event_handler = null;
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the hwnd from the underlying host application
        /// </summary>
        private IntPtr GetHWND()
        {
            // A null _process means Open failed or Release already ran, so callers get IntPtr.Zero
            // as "not alive".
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
            _process = new MMProcess(true, ProcessWindowStyle.Normal, true);

            if (MMDebug._forceDebug >= 3)
            {
                MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, "\t Creating Window " + parms.Open.URL);
            }

            //Application widgets are created by the external application sending new parameters per widget as needed by the widget implementation
            //Application widgets require external parameters for the following parameters: topleftwidthheight 
            //this is how the widget server receives the dash.json parameters

            if (parms.Open.URL.Contains("app_resource_monitor"))
            {
                // The resource monitor receives its placement as four command line values in the
                // order top, left, right, bottom, which is not the x, y order used elsewhere; this
                // replaces any Arguments already set.
                parms.Open.Arguments = string.Format("{0} {1} {2} {3}", parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom );
            }

            // Arguments are passed before the URL here, and the URL is used as the executable to
            // start.
            if (!_process.Load(parms.Open.Arguments, parms.Open.URL, false))
            {
                status = mmStatus.ERROR_CANT_CREATE_WINDOW_HOST;
            }

            if (status != mmStatus.SUCCESS)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to Creating Application Window. Error: " + status);
                // Clearing _process on failure makes Alive return IntPtr.Zero and Release return
                // ERROR_COMMS_INSTANCE_INVALID.
                _process = null;
            }
            else
            {
                //catch external process termination
                if( _general_event_handler != null )
                {
                    // The exit event is only hooked when a handler was given, so without one an
                    // unexpected exit goes unreported.
                    _process.AddProcessExitEvent(Process_Exited);
                }
            }
            return status;
        }

        /// <summary>
        /// Start playing the renderer for an already open video source
        /// </summary>
        /// <param name="parms">Include ChildMarker in the parms.ChildMarker</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Play(MMParameters parms)
        {
            // Applications have no player, so playback commands always report not supported.
            return mmStatus.ERROR_COMMS_APPLICATION_PLAY_NOT_SUPPORTED;
        }

        /// <summary>
        /// Pause/Resume the renderer for an already open video source
        /// </summary>
        /// <param name="parms">Include ChildMarker in the parms.ChildMarker</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Pause(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_PAUSE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Stop playing across complete multiple renderer URLs
        /// </summary>
        /// <param name="parms">MMParameters</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Close( MMParameters parms )
        {
            if (_process != null)
            {
                // Close releases the process but keeps the reference; only Release clears it, so
                // Alive can still be asked after Close.
                _process.Release(false);
            }

            return mmStatus.SUCCESS;

        }

        /// <summary>
        /// Releases the underlying window host
        /// </summary>
        public override mmStatus Release()
        {
            // Taken so the watchdog loop sees either the live process or null, never a half
            // released one.
            lock (_openLock)
            {
                if (_process != null)
                {
                    _process.Release(false);
                }
                else
                {
                    // A second Release, or one after a failed Open, reports an invalid instance
                    // rather than succeeding.
                    return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
                }

                _process = null;

                return mmStatus.SUCCESS;
            }
        }

        /// <summary>
        /// Applies Window Parameters to window host
        /// </summary>
        /// <param name="bfirstChild">if true first child is being opened and window protocol might resize</param>
        public override mmStatus UpdateWindow( MMParameters parms, bool bfirstChild )
        {
            if (parms.Window.WindowParms.ShowState == SHOWSTATE.HIDE)
            {
                // Placement.Right and Placement.Bottom are passed as width and height, as the
                // watchdog compares them against the rectangle size; SWP_NOZORDER keeps a hidden
                // window from changing stacking order.
                MMInterop.SetWindowPos(GetHWND(), MMInterop.HWND_NOTOPMOST, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom, MMInterop.SWP_HIDEWINDOW | 0x0004 /*SWP_NOZORDER*/);
            }
            else if( parms.Window.WindowParms.TopMost == true)
            {
                // TopMost windows stay above all non topmost windows on the wall.
                MMInterop.SetWindowPos(GetHWND(), MMInterop.HWND_TOPMOST, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom, MMInterop.SWP_SHOWWINDOW);
            }
            else
            {
                MMInterop.SetWindowPos(GetHWND(), MMInterop.HWND_TOP, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom, MMInterop.SWP_SHOWWINDOW);
            }


            // Every window update restarts the check that pulls the window back if something else
            // moves or resizes it.
            PositionWatchDog(parms);
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies Open Parameters to renderer
        /// </summary>

        public override mmStatus UpdateOpen(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies Dewarp Parameters to renderer. Passed in PTZ coordinates are supposed to be validated
        /// </summary>
        public override mmStatus UpdateDewarp(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_DEWARP_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies title text
        /// </summary>
        public override mmStatus UpdateTitleText(string text)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies OSD text
        /// </summary>
        public override mmStatus UpdateOSDText(string text)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies Source parameters to video source (only jpg has Source Parameters)
        /// </summary>
        public override mmStatus UpdateSource(MMParameters parms)
        {
            //remove window boarders because WebAssembly.widget.bin invokes GTK3 which recreates the boarders automatically
            //this is needed after boarders are recreated with commands from the javascript app in xenialXtermJS
            RemoveBordersAndTitleBar();

            // The borders are removed first, but the status still reports not supported so callers
            // do not treat source updates as applied.
            return mmStatus.ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies zoom coordinates.  Assumes passed in zoom Rectangle has been validated
        /// </summary>
        public override mmStatus UpdateZoom(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED;
        }

        public override mmStatus UpdateAudio(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_APPLICATION_UPDATE_NOT_SUPPORTED;
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Raised from the process exit event, so it can run on a thread other than the caller's.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            if( _general_event_handler != null )
            {
                MMGeneralCommsEventArgs args = new MMGeneralCommsEventArgs();

                //use previously created object and simply call handle for specific instance
                args.CommsEvent = MM_EVENT_COMMS.MM_UNEXPECTED_EXIT;
                _general_event_handler(this, args);
            }
        }
        bool RemoveBordersAndTitleBar()
        {
            // Only attempted in a 64 bit process; in a 32 bit process the styles are left alone
            // and false is returned.
            if (IntPtr.Size == 8)
            //if USER32.dll in SysWow directory then app is 32bits
            //fails in virtual machine below U21.04 for Unknown reasons
            {
                try
                {
                    //get current window style
                    IntPtr style = MMInterop.GetWindowLongPtr(GetHWND(), MMInterop.GWL_STYLE);

                    //remove borders and title bar with mask
                    long new_style = style.ToInt64();
                    // Masking clears the border and caption bits in the style while keeping the
                    // rest.
                    new_style = new_style & MMInterop.WINDOW_STYLE_MASK;
                    // The masked value is cast to uint, so only the low 32 bits of the style are
                    // written back.
                    MMInterop.SetWindowLong(GetHWND(), MMInterop.GWL_STYLE, (uint)new_style);

                    //get current window extended style
                    IntPtr ex_style = MMInterop.GetWindowLongPtr(GetHWND(), MMInterop.GWL_EXSTYLE);

                    //remove borders and title bar with mask
                    new_style = ex_style.ToInt64();
                    new_style = new_style & MMInterop.WINDOW_EX_STYLE_MASK;
                    MMInterop.SetWindowLong(GetHWND(), MMInterop.GWL_EXSTYLE, (uint)new_style);

                    return true;

                }
                catch (Exception)
                {
                }
            }

            // False means the styles were not changed, either because the process is 32 bit or
            // because a call threw.
            return false;

        }

        /// <summary>
        /// Apapplication server widgets created by Native Interface widget clients, need to be updated with new parameters when created, opened, window created or destroyed.  
        /// Resizes the webkit app to conpensate for window manager boarders (borders added)
        /// PositionWatchDog sends xywh from Native Interface widget clients after _widget_client_update_delay in seconds spent 
        /// without clients asking to be positioned.  
        /// This prevents the widget app being pushed around by differet machine resoltions, 
        /// window resize and zoom activities, etc., when not being asked by active clients, like
        /// widget_stocks_alarm, widget_stocks_calendar, widget_stock_tickers, widget_stocks_clocks and ApplicationWidgetServer.Exe
        /// </summary>
        /// <param name="parms"></param>
        void PositionWatchDog( MMParameters parms )
        {
            // A task that is still running is left alone, so repeated UpdateWindow calls do not
            // stack up watchdogs.
            if( _positioning == null || _positioning.Status == TaskStatus.RanToCompletion )
            {
                _positioning = Task.Run(async () =>
                {
                    const int delay = 1000; //1 second

                    // The check runs at most 7 times at 1 second apart, so the window is held in
                    // place for about 7 seconds after each new watchdog starts.
                    const int counter_maximum = 7; //1000 * 7 = 7 seconds

                    int counter = 0;

                    while (counter++ < counter_maximum)
                    {
                        await Task.Delay(delay);

                        // Shares _openLock with Release so _process cannot become null between the
                        // null check and GetHWND.
                        lock (_openLock)
                        {
                            if (_process == null)
                            {
                                // The process was released, so there is no window left to keep in
                                // place.
                                break;
                            }

                            MM_RECT rect;

                            // GetWindowRect returns the outer rectangle, so it is compared against
                            // Placement with Right and Bottom treated as width and height; for
                            // example Left 100 and Right 740 gives width 640.
                            if (MMInterop.GetWindowRect(GetHWND(), out rect)) //returns positions adjusted with window manager borders
                            {
                                //this might be usefull, but leave off because we need to do this always to not make widgets unusable, if resized
                                //better to see why this is counter_maximum*delay seconds after widget servers launch urls and comform to environment and not allow widgets to be resized

                                if (rect.Left != parms.Window.WindowParms.Placement.Left ||
                                    rect.Top != parms.Window.WindowParms.Placement.Top ||
                                    ((rect.Right - rect.Left) != parms.Window.WindowParms.Placement.Right) ||
                                    ((rect.Bottom - rect.Top) != parms.Window.WindowParms.Placement.Bottom))
                                {
                                    // Calls UpdateWindow while holding _openLock; that only
                                    // re-checks _positioning, and this task is still running, so
                                    // no new watchdog starts.
                                    UpdateWindow(parms, false); //send xywh.  Possible plugin.dll or other client heartbeats set them back.
                                }
                            }
                        }
                    }

                    // The task ends quietly after the last check or once the process is gone.
                    return;
                
                });
            }
        }

        #endregion
    }
}
