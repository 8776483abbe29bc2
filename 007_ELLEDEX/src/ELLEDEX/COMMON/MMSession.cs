/*
 * Wraps one media window in a session that picks a communications backend for the input type,
 * opens it, and forwards play, pause, update and close requests to it, reporting failure whenever
 * no backend is open. DeepCopy makes sibling sessions that share the original's ChildCounter and
 * close lock, since MemberwiseClone copies those references. Each copy is numbered through
 * ChildMarker. On close, the backend is released only by whichever session finishes closing last,
 * once the parent has closed and no copies remain. Backend events come back through
 * Session_Handler and are passed to the crash callback supplied at construction.
 */
using ELLEDEX.SDK;
using MultiMedia;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ELLEDEX.COMMON;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Shared bookkeeping for a parent session and its copies: the last marker handed out, the live
    /// copies, and whether the parent has closed.
    /// </summary>
    public class ChildCounter
    {
        public ChildCounter(uint init)
        {
            _count = init;
        }
        /// <summary>
        /// DeepCopy increments this before assigning it, so with init 0 the first copy gets marker
        /// 1 and the second gets 2.
        /// </summary>
        public uint _count = 0;
        public List<MMSession> _MediaWindowChildren = new List<MMSession>();
        public bool _parentClosed = false;
    }

    public class MMSession
    {
        public delegate void SessionCallBack(MMComms.MMGeneralCommsEventArgs e, MMParameters parms);

        /// <summary>
        /// The copies made by DeepCopy keep this same instance, so the count, the list and the
        /// closed flag are shared across the whole family.
        /// </summary>
        ChildCounter _childCounter = new ChildCounter(0);
        Thread _thread = null;
        public STATE _SessionState = STATE.STOPPED;
        /// <summary>
        /// The copies made by DeepCopy share this object, so the lock in ThreadCloseWindow orders
        /// close updates across the family.
        /// </summary>
        private Object _closeLock = new Object();
        MMComms _Comms = null;
        private SessionCallBack _sessionCrash = null;
        public MM_INPUT_TYPE _mmType;
        private uint _AspectRatio = 1;
        public bool _Reuse = false;
        public ELLEDEX.SDK.MMParameters _Parms = null;
        public Task _eventTask = null;

        public MMSession DeepCopy()
        {
            try
            {
                // MemberwiseClone is shallow, so the copy also shares _Comms, _childCounter and
                // _closeLock with this session.
                MMSession parms = (MMSession)this.MemberwiseClone();
                parms._Parms = new MMParameters();
                MMHelper.InitClientParms(this._AspectRatio, parms._Parms);
                parms._Parms = MMDeepClone.DeepCopy<MMParameters>(this._Parms);
                this._childCounter._count++;
                // A nonzero marker is what IsChild tests, and markers of 100 or more send capture
                // sources to the vision backend in Open.
                parms._Parms.ChildMarker = this._childCounter._count;
                this._childCounter._MediaWindowChildren.Add(parms);
                return parms;
            }
            catch (Exception e)
            {
                // On any exception the copy is not returned and null is the result.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} MMSession DeepCopy() Exception caught.", e);
            }
            return null;
        }

        public MMSession(int aspectRatio, MMParameters parms, SessionCallBack sessionCallbackCrash)
        {
            _AspectRatio = (uint)aspectRatio;
            _sessionCrash = sessionCallbackCrash; 
            if (parms == null)
            {
                _Parms = new MMParameters();
                MMHelper.InitClientParms(_AspectRatio, this._Parms);
            }
            else
            {
                this._Parms = parms;
            }
        }

        /// <summary>
        /// Runs on the thread started by Close. The backend window is closed first, and the shared
        /// counter is then updated under the lock. Example: a parent closes while it has two
        /// copies, so it sets the flag but the list still holds 2. The first copy to close leaves
        /// 1, and the second leaves 0, so that last close calls Release.
        /// </summary>
        void ThreadCloseWindow()
        {
            try
            {
                _Comms.Close(_Parms);
                lock (_closeLock)
                {
                    if (!IsChild())
                    {
                        _childCounter._parentClosed = true;
                    }
                    else
                    {
                        _childCounter._MediaWindowChildren.Remove(this);
                    }
                    if (_childCounter._MediaWindowChildren.Count == 0 && _childCounter._parentClosed)
                    {
                        _Comms.Release();
                    }
                    // Cleared inside the lock, so Close, Open and the Update methods see this
                    // session as not open only once the shared state has been updated.
                    _Comms = null;
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} MMSession Close() Exception caught.", e);
            }
        }

        /// <summary>
        /// Returns success and marks the session STOPPED at once, without waiting. The backend
        /// stays assigned until the background thread clears it, and if nothing is open the result
        /// is failure.
        /// </summary>
        public mmStatus Close()
        {
            MultiMedia.mmStatus status = mmStatus.MMSTATUS_ERROR_FAILURE;
            if (_Comms != null)
            {
                _thread = new Thread(ThreadCloseWindow);
                _thread.Start();
                this._SessionState = STATE.STOPPED;
                return mmStatus.MMSTATUS_SUCCESS;
            }
            return status;
        }

        public bool IsChild()
        {
            if (_Parms.ChildMarker == 0)
            {
                return false;
            }
            return true;
        }

        public bool HasChild()
        {
            if (_childCounter._MediaWindowChildren.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses to run if a backend is already assigned. For an application or capture source, a
        /// failed open clears the backend, resets ChildMarker to 0 and calls Open again as
        /// MM_STREAM, which also records MM_STREAM as _mmType. A context other than INTERNAL or
        /// EXTERNAL leaves stream-type sources with no backend, so they return failure.
        /// </summary>
        public mmStatus Open(ELLEDEX.SDK.CONTEXT context, MM_INPUT_TYPE mmSourceType)
        {
            MultiMedia.mmStatus status = mmStatus.MMSTATUS_ERROR_FAILURE;
            try
            {
                if (_Comms != null)
                {
                    return mmStatus.MMSTATUS_ERROR_FAILURE;
                }
                this._Parms.Context = context;
                _mmType = mmSourceType;
                switch (mmSourceType)//what COMMS object is required for this source
                {
                    case MM_INPUT_TYPE.MM_STREAM:
                    case MM_INPUT_TYPE.MM_SERVER:
                    case MM_INPUT_TYPE.MM_LOCAL:
                    case MM_INPUT_TYPE.MM_ONVIF:
                        if (this._Parms.Context == ELLEDEX.SDK.CONTEXT.INTERNAL)
                        {
                            _Comms = new MMCommsInternal();
                            status = _Comms.Open(this._Parms, Session_Handler);
                        }
                        else if (this._Parms.Context == ELLEDEX.SDK.CONTEXT.EXTERNAL)
                        {
                            _Comms = new MMCommsExternal();
                            status = _Comms.Open(this._Parms, Session_Handler);
                        }
                        break;
                    case MM_INPUT_TYPE.MM_WEBPAGE:
                        _Comms = new MMCommsBrowser();
                        status = _Comms.Open(this._Parms, Session_Handler);
                        if (status == mmStatus.MMSTATUS_SUCCESS)
                        {
                            status = _Comms.UpdateWindow(this._Parms, false);
                        }
                        break;
                    case MM_INPUT_TYPE.MM_VNCCLIENT:
                        // The given URL is kept as the secondary URL and becomes the host
                        // argument. The arguments then take -y, -x, -w and -h from the placement's
                        // Top, Left, Right and Bottom, and URL is replaced by the client
                        // executable in a vnc folder beside the current directory's parent.
                        _Parms.Open.URLSecondary = _Parms.Open.URL;
                        _Parms.Open.Arguments = $"-host={_Parms.Open.URL}";
                        if(!string.IsNullOrEmpty(_Parms.Open.PassWord))
                        {
                            _Parms.Open.Arguments += $" -password={_Parms.Open.PassWord}";
                        }
                        _Parms.Open.Arguments += $" -y={_Parms.Window.WindowParms.Placement.Top} -x={_Parms.Window.WindowParms.Placement.Left} -w={_Parms.Window.WindowParms.Placement.Right} -h={_Parms.Window.WindowParms.Placement.Bottom}";
                        _Parms.Open.URL = $"{Directory.GetParent(Environment.CurrentDirectory).FullName}/vnc/BBVNCClient.exe";
                        //fall through
                        goto case MM_INPUT_TYPE.MM_APPLICATION;
                    case MM_INPUT_TYPE.MM_APPLICATION:
                        _Comms = new MMCommsApplication();
                        status = _Comms.Open(this._Parms, Session_Handler);
                        if (status == mmStatus.MMSTATUS_SUCCESS)
                        {
                            _Comms.UpdateSource(this._Parms);
                            status = _Comms.UpdateWindow(this._Parms, false);
                        }
                        else
                        {
                            _Comms = null;
                            this._Parms.ChildMarker = 0;
                            status = Open(context, MM_INPUT_TYPE.MM_STREAM);
                        }
                        break;
                    case MM_INPUT_TYPE.MM_CAPTURE:
                        // Markers below 100, including 0 for a parent, choose the backend by
                        // context instead.
                        if (this._Parms.ChildMarker >= 100)
                        {
                            _Comms = new MMCommsVision();
                            status = _Comms.Open(this._Parms, Session_Handler);
                        }
                        else if (this._Parms.Context == ELLEDEX.SDK.CONTEXT.INTERNAL)
                        {
                            _Comms = new MMCommsInternal();
                            status = _Comms.Open(this._Parms, Session_Handler);
                        }
                        else if (this._Parms.Context == ELLEDEX.SDK.CONTEXT.EXTERNAL)
                        {
                            _Comms = new MMCommsExternal();
                            status = _Comms.Open(this._Parms, Session_Handler);
                        }
                        // This also covers the case where no branch matched and status is still
                        // the initial failure.
                        if (status != mmStatus.MMSTATUS_SUCCESS)
                        {
                            _Comms = null;
                            this._Parms.ChildMarker = 0;
                            status = Open(context, MM_INPUT_TYPE.MM_STREAM);
                        }
                        break;
                    default:
                        break;
                }
                // Reached with a backend that opened but reported failure, the backend is kept and
                // that status is returned, and the state is not changed.
                if (this._Comms == null)
                {
                    return mmStatus.MMSTATUS_ERROR_FAILURE; //can't open input so abort everything.
                }
                else
                {
                    if (status == mmStatus.MMSTATUS_SUCCESS)
                    {
                        this._SessionState = STATE.PLAYING;
                    }
                }
            }
            catch (Exception e)
            {
               MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} MMSession Open() Exception caught.", e);
                status = mmStatus.MMSTATUS_ERROR_UNEXPECTED;
            }
            return status;
        }
        /// <summary>
        /// The state changes only when the backend reports success, and with no backend the result
        /// is failure.
        /// </summary>
        public mmStatus Pause()
        {
            MultiMedia.mmStatus status = mmStatus.MMSTATUS_ERROR_FAILURE;
            if (_Comms != null)
            {
                status = _Comms.Pause(this._Parms);
                if (status == mmStatus.MMSTATUS_SUCCESS)
                {
                    this._SessionState = STATE.PAUSED;
                }
            }
            return status;
        }

        public mmStatus Play()
        {
            MultiMedia.mmStatus status = mmStatus.MMSTATUS_ERROR_FAILURE;
            if (_Comms != null)
            {
                status = _Comms.Play(this._Parms);
                if (status == mmStatus.MMSTATUS_SUCCESS)
                {
                    this._SessionState = STATE.PLAYING;
                }
            }
            return status;
        }

        public mmStatus UpdateWindow(bool bfirstChildCreationCall = false)
        {
            if (_Comms != null)
            {
                return _Comms.UpdateWindow(this._Parms, bfirstChildCreationCall);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }
        public mmStatus UpdateSession()
        {
            if (_Comms != null)
            {
                return _Comms.UpdateOpen(this._Parms);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }

        public mmStatus UpdateDewarp()
        {
            if (_Comms != null)
            {
                return _Comms.UpdateDewarp(this._Parms);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }
        /// <summary>
        /// A null text is sent as an empty string so the backend always receives a value.
        /// </summary>
        public mmStatus SetWindowTitleText(string text)
        {
            if (_Comms != null)
            {
                if (text == null)
                {
                    text = "";
                }
                return _Comms.UpdateTitleText(text);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }
        public mmStatus SetWindowOSDText(string text)
        {
            if (_Comms != null)
            {
                if (text == null)
                {
                    text = "";
                }
                return _Comms.UpdateOSDText(text);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }

        public mmStatus UpdateSource()
        {
            if (_Comms != null)
            {
                return _Comms.UpdateSource(this._Parms);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }

        public mmStatus UpdateZoom()
        {
            if (_Comms != null)
            {
                return _Comms.UpdateZoom(this._Parms);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }

        public mmStatus UpdateAudio()
        {
            if (_Comms != null)
            {
                return _Comms.UpdateAudio(this._Parms);
            }
            return mmStatus.MMSTATUS_ERROR_FAILURE;
        }
        /// <summary>
        /// IntPtr.Zero means no backend is assigned, otherwise the backend's own value is passed
        /// back.
        /// </summary>
        public IntPtr Alive()
        {
            if (_Comms != null)
            {
                return _Comms.Alive();
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Passes the event and the current parameters to the crash callback, if one was given, and
        /// logs any exception it throws instead of letting it reach the backend that raised the
        /// event.
        /// </summary>
        public void Session_Handler(Object sender, MMComms.MMGeneralCommsEventArgs e)
        {
            try
            {
                _sessionCrash?.Invoke(e, _Parms);
            }
            catch(Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} MMSession Session_Handler() Exception caught.", ex);
            }
        }
    }
}
