/*
 * Hosts a media session on its own STA thread that owns a WinForms window, and forwards playback,
 * window, stream, dewarp, source, zoom and text requests to that window as messages. Open starts
 * the thread and blocks until the window and its MMInterface exist, so later calls can reach the
 * window through GetHWND. Request data is marshalled into one unmanaged block, a structure
 * optionally followed by packed strings, which is sent and then freed as soon as the send returns.
 * Native status callbacks find this instance through a GCHandle, move to a thread-pool task, and
 * are then logged, raised as end-of-media events, or used to paint status and enable the window's
 * watchdog. Close and the end of the message loop share bClosedNicely to decide whether an
 * unexpected-exit event is raised.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Forms;


using ELLEDEX.SDK;
using MultiMedia;


namespace ELLEDEX.COMMON
{
    internal unsafe class MMCommsInternal : MMComms
    {

        #region Fields.
        //object
        private object _openLock = new object();
        //----- multithreading
        protected Thread _thread;
        //==========================
        // private fields
        //==========================
        private WindowParent _window;
        /// <summary>
        /// Pins this instance so its IntPtr can travel through native code as pUserData; allocated
        /// only when the caller supplied no status callback, and freed once the window's message
        /// loop ends.
        /// </summary>
        GCHandle _GCHandle;
        /// <summary>
        /// Set by Open; receives the MM_UNEXPECTED_EXIT and MM_MEDIA_EOF events raised from the
        /// window thread and from status callbacks.
        /// </summary>
        HandleEventFunc _general_event_handler;

        /// <summary>
        /// Set by Close before it posts WM_CLOSE; if the message loop ends while this is still
        /// false, the window thread raises MM_UNEXPECTED_EXIT.
        /// </summary>
        bool bClosedNicely = false;
        /// <summary>
        /// Kept from Open so the status callbacks can read the playlist count, the play window
        /// times and the URL.
        /// </summary>
        MMParameters _parms;
        #endregion

        #region Private Methods.

        /// <summary>
        /// Returns IntPtr.Zero until the window thread has created _window, so anything sent before
        /// Open has finished gets a zero handle.
        /// </summary>
        IntPtr GetHWND()
        {
            if (_window != null)
            {
                return _window.GetHWND();
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// A non-zero result means the window thread has created its window.
        /// </summary>
        public override IntPtr Alive()
        {
            return GetHWND();
        }

        /// <summary>
        /// Body of the thread started by Open: builds the window and interface, releases the
        /// waiting Open, and then stays in Application.Run until the window closes, so every window
        /// message is handled on this thread.
        /// </summary>
        void ThreadInternalWindow(MMParameters parms)
        {
            try
            {
                _window = new WindowParent(parms.ARGBTheme);

                //if 'open' params - not set, set up default callback
                if (parms.Open.OpenParms.PStatusCBKFN == null)
                {
                    // The handle is allocated at most once; StatusCallbackFN turns pUserData back
                    // into this instance through it.
                    if (!_GCHandle.IsAllocated)
                    {
                        _GCHandle = GCHandle.Alloc(this);
                    }

                    parms.Open.OpenParms.PStatusCBKFN = MMCommsInternal.StatusCallbackFN;
                    parms.Open.OpenParms.PStatusUserData = GCHandle.ToIntPtr(_GCHandle);
                }

                // The interface is created and attached before the pulse below, so by the time
                // Open returns, the window is fully wired.
                MMInterface mmInterface = new MMInterface(parms, _window);
                _window.SetInterface(mmInterface);

                // Open holds _openLock from Start until Wait releases it, so this thread cannot
                // enter the lock and pulse before Open is waiting; the pulse therefore cannot be
                // missed.
                lock (_openLock)
                {
                    // Make new Window and let pump start
                    Monitor.PulseAll(_openLock);
                }

                // Blocks this thread for the life of the window; the code after it runs only once
                // the window has closed.
                Application.Run(_window);

                // Freed only after the loop ends; from here on pUserData no longer maps to this
                // instance.
                if (_GCHandle.IsAllocated)
                {
                    _GCHandle.Free();
                }

                // Any loop exit not preceded by Close is reported to the handler as an unexpected
                // exit.
                if (!bClosedNicely)
                {
                    if (_general_event_handler != null)
                    {
                        MMGeneralCommsEventArgs ev_args = new MMGeneralCommsEventArgs();
                        ev_args.CommsEvent = MM_EVENT_COMMS.MM_UNEXPECTED_EXIT;
                        _general_event_handler(this, ev_args);
                    }
                }
            }
            catch
            {
                //WE HAVE A DEAD THREAD
                //not a lot we can do?
                //we should never really get to here
                // Release Open in case the pulse above was never reached.
                lock (_openLock)
                {
                    // If the exception came after the first pulse, no one is waiting any more and
                    // this extra pulse has no effect.
                    Monitor.PulseAll(_openLock);
                }
            }
        }
        #endregion

        #region Public Methods.

        /// <summary>
        /// Stores the parameters and handler, starts the window thread and returns only after that
        /// thread pulses _openLock; the result is always MM_STATUS_SUCCESS.
        /// </summary>
        public override mmStatus Open(MMParameters parms, HandleEventFunc handler)
        {
            mmStatus status = mmStatus.MM_STATUS_SUCCESS;
            _parms = parms;
            //general event hander
            _general_event_handler = handler;

            _thread = new Thread(() => { ThreadInternalWindow(parms); });

            // Must be set before Start; the WinForms message loop in ThreadInternalWindow runs in
            // a single-threaded apartment.
            _thread.SetApartmentState(ApartmentState.STA);

            // let main thread wait on new one, new one releases..
            lock (_openLock)
            {
                _thread.Start();
                // Wait releases _openLock, which lets the new thread take it and pulse; Open
                // resumes once it has reacquired the lock.
                Monitor.Wait(_openLock);
            }


            return status;
        }

        /// <summary>
        /// Packs MM_CLIENT_PLAY followed by the start and end time strings into one block and sends
        /// it to the window; exceptions are swallowed and the result is always success.
        /// </summary>
        public override mmStatus Play(MMParameters parms)
        {
            // Null times become "" so the Length calls below cannot throw.
            if (string.IsNullOrEmpty(parms.Play.StartTime))
                parms.Play.StartTime = "";

            if (string.IsNullOrEmpty(parms.Play.EndTime))
                parms.Play.EndTime = "";

            IntPtr ptr = IntPtr.Zero;
            IntPtr ptrStrs = IntPtr.Zero;

            int structSize = Marshal.SizeOf(typeof(MM_CLIENT_PLAY));
            // Two bytes per character plus one terminator per string; for StartTime "00:10" and an
            // empty EndTime this gives 2 * (5 + 1 + 0 + 1) = 14 bytes after the structure.
            int strSize = (2 * (parms.Play.StartTime.Length + 1 + parms.Play.EndTime.Length + 1));
            try
            {
                ptr = Marshal.AllocHGlobal(structSize + strSize);

                // The strings start immediately after the structure in the same allocation.
                IntPtr ptrStrsMain = new IntPtr(ptr.ToInt64() + structSize);

                Marshal.StructureToPtr(parms.Play.PlayParms, ptr, false);
                MMInterop.StringArrayToPtr(ptrStrsMain, new string[] { parms.Play.StartTime, parms.Play.EndTime });

                // The size passed covers both the structure and the strings; the block is freed in
                // finally right after this returns.
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_PLAY_COMM.MM_PLAY, ptr, structSize + strSize);
            }
            catch
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return mmStatus.MM_STATUS_SUCCESS;
        }

        // MEDIA FUNCTIONS
        public override mmStatus Pause(MMParameters parms)
        {

            // Pause carries no payload, so the pointer is zero and the size is 0.
            MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_PLAY_COMM.MM_PAUSE, IntPtr.Zero, 0);
            return mmStatus.MM_STATUS_SUCCESS;
        }

        public override mmStatus Close(MMParameters parms)
        {
            // Must be set before WM_CLOSE so that the window thread treats the end of its loop as
            // expected.
            bClosedNicely = true;   // sanity
            if (_window != null)
            {
                // The child marker is passed as wParam of WM_CLOSE.
                MMInterop.SendMessage(GetHWND(), (uint)MMInterop.Windows.WM_CLOSE, (IntPtr)parms.ChildMarker, IntPtr.Zero);
            }
            else
            {
                // Error only when Open never produced a window.
                return mmStatus.MM_STATUS_ERROR;
            }


            return mmStatus.MM_STATUS_SUCCESS;
        }
        //
        public override mmStatus Release()
        {
            // Release is not handled by this implementation and always reports an error.
            return mmStatus.MM_STATUS_ERROR;
        }

        // WINDOW FUNCTIONS
        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild)
        {
            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_WINDOW)));
                Marshal.StructureToPtr(parms.Window.WindowParms, ptr, false);

                // The first child and all other children use different window-update messages with
                // the same MM_WINDOW payload.
                if (bfirstChild)
                {
                    MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_WIN_COMM.MM_UPDATE_WINDOWFIRST, ptr, Marshal.SizeOf(typeof(MM_WINDOW)));
                }
                else
                {
                    MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_WIN_COMM.MM_UPDATE_WINDOWOTHERS, ptr, Marshal.SizeOf(typeof(MM_WINDOW)));

                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return mmStatus.MM_STATUS_SUCCESS;
        }

        // IOCTL function
        public override mmStatus UpdateOpen(MMParameters parms)
        {

            if (string.IsNullOrEmpty(parms.Open.UserName))
                parms.Open.UserName = "";

            if (string.IsNullOrEmpty(parms.Open.PassWord))
                parms.Open.PassWord = "";

            if (string.IsNullOrEmpty(parms.Open.URL))
                parms.Open.URL = "";

            mmStatus status = mmStatus.MM_STATUS_SUCCESS;



            IntPtr ptr = IntPtr.Zero;
            IntPtr ptrStrs = IntPtr.Zero;

            int structSize = Marshal.SizeOf(typeof(MM_CLIENT_OPEN));
            // For a 10-character URL with an empty user name and password: 2 * (11 + 1 + 1) = 26
            // bytes of strings.
            int strSize = 2 * (parms.Open.URL.Length + 1 + parms.Open.UserName.Length + 1 + parms.Open.PassWord.Length + 1);

            try
            {
                ptr = Marshal.AllocHGlobal(structSize + strSize);

                IntPtr ptrStrsMain = new IntPtr(ptr.ToInt64() + structSize);
                Marshal.StructureToPtr(parms.Open.OpenParms, ptr, false);
                MMInterop.StringArrayToPtr(ptrStrsMain, new string[] { parms.Open.URL, parms.Open.UserName, parms.Open.PassWord });

                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_STREAM_COMM.MM_UPDATE_OPEN, ptr, structSize + strSize);


            }
            catch
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return status;
        }

        // DEWARP FUNCTION
        public override mmStatus UpdateDewarp(MMParameters parms)
        {
            mmStatus status = mmStatus.MM_STATUS_SUCCESS;
            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_CLIENT_DEWARP)));
                Marshal.StructureToPtr(parms.Dewarp.DewarpParms, ptr, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_STREAM_COMM.MM_UPDATE_DEWARP, ptr, Marshal.SizeOf(typeof(MM_CLIENT_DEWARP)));
            }
            catch
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return status;
        }

        public override mmStatus UpdateTitleText(string text)
        {
            // Title and OSD text share one send routine and are told apart only by the flag.
            MMSendMessage.SendWindowText(GetHWND(), text, MMSendMessage.MM_WIN_TXT_FLAG.MM_TITLE);
            return mmStatus.MM_STATUS_SUCCESS;
        }

        public override mmStatus UpdateOSDText(string text)
        {
            MMSendMessage.SendWindowText(GetHWND(), text, MMSendMessage.MM_WIN_TXT_FLAG.MM_OSD);
            return mmStatus.MM_STATUS_SUCCESS;
        }

        // SOURCE FUNCTION
        public override mmStatus UpdateSource(MMParameters parms)
        {
            mmStatus status = mmStatus.MM_STATUS_SUCCESS;
            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_CLIENT_SOURCE)));
                Marshal.StructureToPtr(parms.Source.SourceParms, ptr, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_STREAM_COMM.MM_UPDATE_SOURCE, ptr, Marshal.SizeOf(typeof(MM_CLIENT_SOURCE)));
            }
            catch
            {
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return status;
        }

        /// <summary>
        /// Sends the zoom rectangle; without a catch, exceptions propagate to the caller.
        /// </summary>
        public override mmStatus UpdateZoom(MMParameters parms)
        {
            mmStatus status = mmStatus.MM_STATUS_SUCCESS;

            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_RECT)));
                Marshal.StructureToPtr(parms.Zoom.ZoomParms, ptr, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MM_STREAM_COMM.MM_UPDATE_ZOOM, ptr, Marshal.SizeOf(typeof(MM_RECT)));
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return status;
        }

        public override mmStatus UpdateAudio(MMParameters parms)
        {
            // Audio control is not available through this path.
            return mmStatus.MM_STATUS_ERROR_UNSUPPORTED;
        }
        #endregion

        #region Private Callbacks

        /// <summary>
        /// Does nothing for SYSAFEN CMS but good blueprint
        /// </summary>
        /// <param name="comms"></param>
        /// <param name="currentURL"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        static bool AnyEOFMessageForPlaylistsInATask(MMCommsInternal comms, string currentURL, int delay)
        {
            // The EOF event is raised only when a handler exists, the playlist has more than one
            // entry, and the play window from StartTime to EndTime has zero duration.
            if ((comms._general_event_handler != null) &&
                (comms._parms.Open.PlayListCount > 1) &&
                (MMJsonHelper.PlayTimeDurationMS(comms._parms.Play.StartTime, comms._parms.Play.EndTime) == 0) //can't do this with play windows
                )
            {
                MMGeneralCommsEventArgs ev_args = new MMGeneralCommsEventArgs();
                ev_args.CommsEvent = MM_EVENT_COMMS.MM_MEDIA_EOF;

                if (string.IsNullOrEmpty(comms._parms.Open.URL) == false)
                {
                    ev_args.Reserved = comms._parms.Open.URL;
                }
                else
                {
                    ev_args.Reserved = comms._parms.Open.URL;
                }
                // The delay runs on the callback's task thread before the handler is called.
                if (delay != 0)
                {
                    Thread.Sleep(delay);
                }

                comms._general_event_handler(comms, ev_args);

                // true tells the caller the EOF event was raised.
                return true;
            }
            return false;
        }

        /**
            CALLBACK FUNCTIONS
        */
        static void StatusCallbackFN(IntPtr hSession, uint status, IntPtr pMessage, IntPtr pUserData)
        {
            MMCommsInternal comms = null;

            try
            {
                // The text is copied now, because only the managed copy is passed into the task.
                string message = Marshal.PtrToStringAnsi(pMessage);
        
                GCHandle _GCHandle = GCHandle.FromIntPtr(pUserData);
                // pUserData must be the IntPtr of _GCHandle that ThreadInternalWindow supplied;
                // any other value throws and is logged below.
                comms = (MMCommsInternal)_GCHandle.Target;


                Task.Run(() => { StatusCallbackFNEx(hSession, status, comms,  message); });
            }

            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Black, $"{ex} StatusCallbackFN Exception caught. ");

                MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Black, $"StatusCallbackFN session: {hSession} user data: {pUserData} handle: {comms} ");
            }
        }



        /// <summary>
        /// Sorts the status into INFO, WARNING or ERROR by testing the pending and ready masks in
        /// that order; a status that matches none of them is ignored.
        /// </summary>
        static void StatusCallbackFNEx(IntPtr hSession, uint status, MMCommsInternal comms, string message)
        {
            try 
                {
                string logMessage = "";
                Int64 hsession = (Int64)(hSession);

                // INFO
                if ((status & (uint)MMError.MM_STATUSINFO_PENDING) == (uint)MMError.MM_STATUSINFO_PENDING || (status & (uint)MMError.MM_STATUSINFO_READY) == (uint)MMError.MM_STATUSINFO_READY)
                {
                    logMessage = $"INFO - Session  0x{hsession:X} Status 0x{status:X} - {message}";
                    // End of media may trigger the playlist EOF event at once, with no delay.
                    if (status == (uint)MMError.MM_STATUSINFO_ENDOFMEDIA)
                    {
                        MMCommsInternal.AnyEOFMessageForPlaylistsInATask(comms, message, 0);
                    }
                    else
                    if (status == (uint)MMError.MM_STATUSINFO_RETRYING)
                    {
                        // Retrying paints the status on the window and turns on the window's
                        // watchdog.
                        comms._window.LockPaintSessionStatus(logMessage);
                                //WatchDog
                                comms._window._watchDog.Enabled = true;
                    }

                        // INFO is handled slightly different - logging is
                        // only occurring at  the level 3 or above.
                        if (MMDebug._forceDebug >= (uint)DEBUG_LEVEL.DEBUG_LEVEL_TRACE)
                        {
                            MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_TRACE, ConsoleColor.Black, $"{logMessage}");
                        }
                }
                // WARNING
                else if ((status & (uint)MMError.MM_STATUSWARNING_PENDING) == (uint)MMError.MM_STATUSWARNING_PENDING || (status & (uint)MMError.MM_STATUSWARNING_READY) == (uint)MMError.MM_STATUSWARNING_READY)
                {
                    logMessage = $"WARNING - Session 0x{hsession:X} Status 0x{status:X} - {message}";
                    // Warnings are logged only; they do not change the window or raise events.
                    MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_WARNING, ConsoleColor.Black, $"{logMessage}");
                }
                // ERROR
                else if ((status & (uint)MMError.MM_STATUSERROR_PENDING) == (uint)MMError.MM_STATUSERROR_PENDING || (status & (uint)MMError.MM_STATUSERROR_READY) == (uint)MMError.MM_STATUSERROR_READY)
                {
                    logMessage = $"ERROR - Session 0x{hsession:X} Status 0x{status:X} - {message}";
                    MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR, ConsoleColor.Black, $"{logMessage}");

                    if (status == (uint)MMError.MM_STATUSERROR_SERVERLICENSE)
                    {
                        // A server licence error ends the whole process, using the status as the
                        // exit code.
                        System.Environment.Exit((int)status);
                    }

                    comms._window.LockPaintSessionStatus(logMessage);

                    
                    // For a playlist, waits 7000 ms and then raises EOF so the caller can move on;
                    // otherwise the watchdog is enabled.
                    if (!MMCommsInternal.AnyEOFMessageForPlaylistsInATask(comms, comms._parms.Open.URL, 7000))
                        comms._window._watchDog.Enabled = true;
                }
                }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(DEBUG_LEVEL.DEBUG_LEVEL_ERROR,
                    ConsoleColor.Black,
                    "{0} StatusCallbackFNEx Exception caught.", ex);
            }


        }
        #endregion
        
    }
    }
