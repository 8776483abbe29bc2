#pragma warning restore 1591

using ELLEDEX.SDK;
using ELLEDEX.WebView;
using Microsoft.Win32;
using MultiMedia;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Base class that handles browser windows
    /// </summary>
    internal class MMCommsBrowser : MMComms
    {
        #region Private Fields
        /// <summary>
        /// Declared alongside the other fields but not taken by any method shown here.
        /// </summary>
        private object _openLock = new Object();

        private MMEdge _browser = null;

        private MMProcess _webView = null;

        private MMWebView _mmWebView = null;

        private HandleEventFunc _general_event_handler = null;
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the hwnd from the underlying host application
        /// </summary>
        private IntPtr GetHWND()
        {
            // Hosts are checked in a fixed order: the WebView2 host, then a process host, then the
            // Edge host; the first non null one gives the HWND.
            if (_mmWebView != null)
            {
                return _mmWebView.GetHWND();
            }

            if (_webView != null)
            {
                return _webView.GetHWND();
            }

            if (_browser != null)
            {
                return _browser.GetHWND();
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
        /// Opens window defined by the url. Force URL to be on the right
        /// </summary>
        /// <param name="parms">Include URL in the parms.Open.URL</param>
        /// <param name="handler">ref HandleEventFunc to handle general events</param>
        public override mmStatus Open(MMParameters parms, HandleEventFunc handler)
        {
            mmStatus status = mmStatus.SUCCESS;
            
            _general_event_handler = handler;

            // WebView2 is only used when its runtime is found in the registry; otherwise the Edge
            // host is opened instead.
            if( WebView2Runtime() )
            {
                //lock out viewers
                parms.Window.WindowParms.BorderAndTitleBar = (MMDebug._forceDebug > 0 || (parms.Open.URL.Substring(parms.Open.URL.Length - 4).Equals("help")));

                // Borders and the title bar are enabled only when debug output is forced or the
                // URL ends in "help", so viewers cannot move or close the page. A URL shorter than
                // 4 characters makes Substring throw here.
                _mmWebView = new MMWebView(parms);
            }

            //if no web2run time and no other OS recognized WebView
            //use MSHTML
            if (_webView == null && _mmWebView == null)
            {
                //create MMEdge class
                _browser = new MMEdge();

                //request object to start async browser process.  Must come after parms are assigned
                status = _browser.Open(parms.Open.URL, parms.Open.UserName, parms.Open.PassWord, parms.Window.WindowParms.Placement);
            }
            else if (_webView != null)
            {
                // Only a process hosted browser has an exit event to hook; the WebView2 and Edge
                // hosts report no unexpected exit from here.
                _webView.AddProcessExitEvent(Process_Exited);
            }

            //caller (MMCommsProcessor.Create) manage openRetries

            if (status != mmStatus.SUCCESS )
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed Creating Browser Window. Error: " + status);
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
            return mmStatus.ERROR_COMMS_BROWSER_PLAY_NOT_SUPPORTED;
        }

        /// <summary>
        /// Pause/Resume the renderer for an already open video source
        /// </summary>
        /// <param name="parms">Include open_in_paused in the parms.Play.OpenInPaused</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Pause(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_BROWSER_PAUSE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Stop playing across complete multiple renderer URLs
        /// </summary>
        /// <param name="parmsr">MMParameters</param>
        /// <returns>See mmStatus</returns>
        public override mmStatus Close(MMParameters parmsr)
        {
            // For WebView2 the close runs on a worker thread because the HWND may not be assigned
            // yet and the caller can be the UI thread.
            if (_mmWebView != null)
            {
                //cannot block in this thread since close gets called from UI thread

                Task.Run(() => 
                {
                    int retries = 0;
                    IntPtr hwnd = GetHWND();

                    // Polls once a second for up to 35 tries, so a page that never gets a window
                    // is given up on after about 35 seconds.
                    while (hwnd == IntPtr.Zero && retries < 35)
                    {
                        //wait up to 35 seconds to get HWND assigned
                        System.Threading.Thread.Sleep(1000);
                        hwnd = GetHWND();
                        ++retries;
                    }

                    if (hwnd == IntPtr.Zero)
                    {
                        //timeout has expired.  Error
                        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: MMCommsBrowser Close  GetHWND() == NULL");
                        return;
                    }

                    //post close message to old/previous webview
                    MMInterop.SendMessage(hwnd, MMInterop.MM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                });

                // Success is returned before the close message is sent, so it does not mean the
                // window has closed.
                return mmStatus.SUCCESS;
            }

            if (_webView != null)
            {
                _webView.Release(false);

                return mmStatus.SUCCESS;
            }

            if (_browser != null)
            {
                return _browser.Close();
            }

            // No host exists, for example when Open was never called.
            return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
        }

        /// <summary>
        /// Releases the underlying process host
        /// </summary>
        public override mmStatus Release()
        {
            // Browser hosts are torn down by Close; Release has nothing further to free and always
            // succeeds.
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies Window Parameters to underlying process host
        /// </summary>
        /// <param name="bfirstChild">if true first child is being opened and window protocol might resize</param>
        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild)
        {
            if (parms.Window.WindowParms.ShowState == SHOWSTATE.HIDE)
            {
                // Placement.Right and Placement.Bottom are passed as width and height;
                // SWP_NOZORDER keeps the hidden window in its current stacking order.
                MMInterop.SetWindowPos(GetHWND(), MMInterop.HWND_NOTOPMOST, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom, MMInterop.SWP_HIDEWINDOW | 0x0004 /*SWP_NOZORDER*/);
            }
            else if (parms.Window.WindowParms.TopMost == true)
            {
                MMInterop.SetWindowPos(GetHWND(), MMInterop.HWND_TOPMOST, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom, MMInterop.SWP_SHOWWINDOW);
            }
            else
            {
                MMInterop.SetWindowPos(GetHWND(), MMInterop.HWND_TOP, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom, MMInterop.SWP_SHOWWINDOW);
            }

            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Applies Open Parameters to renderers
        /// </summary>

        public override mmStatus UpdateOpen(MMParameters parms)
        {
            if (_mmWebView != null)
            {
                // Only the WebView2 host can move to a new URL in place; a failed navigate is
                // reported as an invalid instance.
                if (_mmWebView.Navigate(parms.Open.URL))
                {
                    return mmStatus.SUCCESS;
                }

                return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
            }

            return mmStatus.ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies Dewarp Parameters to renderers. Passed in PTZ coordinates are supposed to be validated
        /// </summary>
        public override mmStatus UpdateDewarp(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_BROWSER_DEWARP_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies title text
        /// </summary>
        public override mmStatus UpdateTitleText(string text)
        {
            return mmStatus.ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies OSD text
        /// </summary>
        public override mmStatus UpdateOSDText(string text)
        {
            return mmStatus.ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Applies Source parameters to video source (only jpg has Source Parameters)
        /// </summary>
        public override mmStatus UpdateSource(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED;
        }

        /// <summary>
        /// Updates the renderer zoom. Assumes passed in zoom Rectangle has been validated
        /// </summary>
        public override mmStatus UpdateZoom(MMParameters parms)
        {
            if (_mmWebView != null)
            {
                // Zoom is only supported by the WebView2 host.
                _mmWebView.ScrollAndZoom(parms.Zoom.ZoomParms);

                return mmStatus.SUCCESS;
            }

            return mmStatus.ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED;
        }

        public override mmStatus UpdateAudio(MMParameters parms)
        {
            return mmStatus.ERROR_COMMS_BROWSER_UPDATE_NOT_SUPPORTED;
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
        public static bool WebView2Runtime()
        {
            RegistryKey key = null;

            try
            {
                // The WOW6432Node path is read here, so this check finds the WebView2 runtime's
                // registry entry under the 32 bit view.
                key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", false);
                if (key != null)
                {
                    var value = key.GetValue("pv", null) as string;
                    // The runtime counts as installed only when its "pv" version value is present
                    // and non empty.
                    return (!(string.IsNullOrEmpty(value)));
                }

                return false;
            }
            catch
            {
                // Any registry access error is treated as no runtime, so the Edge host is used
                // instead.
                return false;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }


        #endregion
    }
}
