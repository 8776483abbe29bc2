using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using ELLEDEX.SDK;
using MultiMedia;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// State shared by a parent session and every copy made from it, so the shared comms object is
    /// released only once.
    /// </summary>
    public class ChildCounter
    {
        public ChildCounter(uint init) { _count = init; }
        public uint _count;
        public List<MMSession> _MediaWindowChildren = new List<MMSession>();
        public bool _parentClosed = false;
    }

    /// <summary>
    /// One media session: it owns the comms link and the parameters sent with each call to it.
    /// </summary>
    public class MMSession
    {
        /// <summary>
        /// The clone shares _Comms and _childCounter with this session, while _Parms gets its own
        /// copy. Children get markers 1, 2, 3 and so on; 0 marks the parent.
        /// </summary>
        public MMSession DeepCopy()
        {
            try
            {
                MMSession mmSessionParentCopy = (MMSession)this.MemberwiseClone();
                mmSessionParentCopy._Parms = new MMParameters();
                MMHelper.InitClientParms(_AspectRatio, mmSessionParentCopy._Parms);
                // Replaces the parameters built just above, so the values come from the copy of
                // _Parms.
                mmSessionParentCopy._Parms = MMDeepClone.DeepCopy<MMParameters>(_Parms);
                _childCounter._count++;
                mmSessionParentCopy._Parms.ChildMarker = _childCounter._count;
                _childCounter._MediaWindowChildren.Add(mmSessionParentCopy);
                return mmSessionParentCopy;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"{ex} MMSession DeepCopy() Exception caught.");
            }
            return null; 
        }
        ChildCounter _childCounter = new ChildCounter(0);
        public bool _Reuse = false;
        public MMParameters _Parms = null;
        public STATE _SessionState = STATE.STOPPED;
        public MM_INPUT_TYPE _mmType;
        //
        Thread _thread = null;
        object _closeLock = new object();
        uint _AspectRatio = 1;
        MMComms _Comms = null;
        //
        public MMSession(int aspectRatio, MMParameters parms, SessionCallBack sessionCallbackCrash)
        {
            _AspectRatio = (uint)aspectRatio;
            _sessionCrash = sessionCallbackCrash;
            if (parms == null)
            {
                _Parms = new MMParameters();
                MMHelper.InitClientParms(_AspectRatio, _Parms);
            }
            else
                _Parms = parms;
        }
        /// <summary>
        /// Runs on a background thread. _Comms is released only after the parent and all its
        /// children have closed.
        /// </summary>
        void ThreadCloseWindow()
        {
            try 
            {
                // Close is sent first, outside the lock; this code is only reached when
                // Close() saw a non-null _Comms.
                _Comms.Close(_Parms);
                lock(_closeLock)
                {
                    if (!IsChild())
                        _childCounter._parentClosed = true;
                    else
                        _childCounter._MediaWindowChildren.Remove(this);
                    if ((_childCounter._MediaWindowChildren.Count == 0) && _childCounter._parentClosed)
                        _Comms.Release();
                    _Comms = null;
                }
                return;
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"{ex} MMSession Close() Exception caught.");
            }            
        }
        /// <summary>
        /// Returns OK once the close thread has started, not when the close is finished.
        /// </summary>
        public mmStatus Close()
        {
            mmStatus status = mmStatus.MM_STATUS_NOT_CONNECTED;
            if (_Comms != null)
            {
                _thread = new Thread(new ThreadStart(ThreadCloseWindow));
                _thread.Start();
                _SessionState = STATE.STOPPED;
                status = mmStatus.MM_STATUS_OK;
            }
            return status;
        }
        public bool IsChild() 
        {
            if (_Parms.ChildMarker == 0) return false; else return true;
        }

        public bool HasChild()
        {
            if (_childCounter._MediaWindowChildren.Count == 0) return false; else return true;
        }

        public mmStatus Open(CONTEXT context, MM_INPUT_TYPE mmSourceType)
        {
            mmStatus status = mmStatus.MM_STATUS_NOT_CONNECTED;
            try 
            {
                // Opening is refused while a link already exists; Close must release it first.
                if (_Comms != null)
                    return mmStatus.MM_STATUS_NOT_CONNECTED;
                _Parms.Context = context;
                _mmType = mmSourceType;
                switch (mmSourceType)
                {
                    case MM_INPUT_TYPE.MM_LOCAL:
                    case MM_INPUT_TYPE.MM_SERVER:
                    case MM_INPUT_TYPE.MM_STREAM:
                    case MM_INPUT_TYPE.MM_ONVIF:
                        // Only the INTERNAL context creates a link; other contexts and source
                        // types leave _Comms null and return NOT_CONNECTED.
                        if (_Parms.Context == CONTEXT.INTERNAL)
                        {
                            _Comms = new MMCommsInternal();
                            status = _Comms.Open(_Parms, Session_Handler);
                        }
                        else if (_Parms.Context == CONTEXT.EXTERNAL)
                        {
                        }
                            break;
                    case MM_INPUT_TYPE.MM_WEBPAGE:
                        break;
                    case MM_INPUT_TYPE.MM_VNCCLIENT:
                        // Keeps the host address in URLSecondary, because URL is then replaced
                        // with the viewer executable path.
                        _Parms.Open.URLSecondary = _Parms.Open.URL;
                        _Parms.Open.Arguments = $"-host={_Parms.Open.URL}";
                        if(!string.IsNullOrEmpty(_Parms.Open.PassWord))
                            _Parms.Open.Arguments += $" -password={_Parms.Open.PassWord}";
                        _Parms.Open.Arguments += $" -y={_Parms.Window.WindowParms.Placement.Top} -x={_Parms.Window.WindowParms.Placement.Left}"
                            + $" -w={_Parms.Window.WindowParms.Placement.Right} -h={_Parms.Window.WindowParms.Placement.Bottom}";
                        // The viewer is looked for in a vnc folder next to the parent of the
                        // current directory, so the result depends on the working directory.
                        _Parms.Open.URL = $"{Directory.GetParent(Environment.CurrentDirectory).FullName}/vnc/BBVNCClient.exe";
                        break;
                    case MM_INPUT_TYPE.MM_APPLICATION:
                        break;
                    case MM_INPUT_TYPE.MM_CAPTURE:
                        break;
                }

                if (_Comms == null)
                    return mmStatus.MM_STATUS_NOT_CONNECTED;
                if (status == mmStatus.MM_STATUS_OK)
                    _SessionState = STATE.PLAYING;
            }
            catch (Exception ex)
            {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"{ex} MMSession Open() Exception caught.");
                status = mmStatus.MM_STATUS_UNKNOWN_ERROR;
            }
            return status;
        }
        public mmStatus Pause()
        {
            mmStatus status = mmStatus.MM_STATUS_NOT_CONNECTED;
            if (_Comms != null)
            {
                status = _Comms.Pause(_Parms);
                if (status == mmStatus.MM_STATUS_OK)
                    _SessionState = STATE.PAUSED;
            }
            return status;
        }
        public mmStatus Play()
        {
            mmStatus status = mmStatus.MM_STATUS_NOT_CONNECTED;
            if (_Comms != null)
            {
                status = _Comms.Play(_Parms);
                if (status == mmStatus.MM_STATUS_OK)
                    _SessionState = STATE.PLAYING;
            }
            return status;
        }
     
        public mmStatus UpdateWindow(bool bfirstChildCreationCall = false)
        {
            if(_Comms != null)
                return _Comms.UpdateWindow(_Parms, bfirstChildCreationCall);
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }

        public mmStatus UpdateSession()
        {
            if (_Comms != null)
                return _Comms.UpdateOpen(_Parms);
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }
        public mmStatus UpdateDewarp()
        {
            if (_Comms != null)
                return _Comms.UpdateDewarp(_Parms);
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }
        /// <summary>
        /// A null text is sent as an empty string.
        /// </summary>
        public mmStatus SetWindowTitleText(string text)
        {
            if (_Comms != null)
            {
                if (text == null) text = "";
                return _Comms.UpdateTitleText(text);
            }
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }
        public mmStatus SetWindowOSDText(string text)
        {
            if (_Comms != null)
            {
                if (text == null) text = "";
                return _Comms.UpdateOSDText(text);
            }
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }
        public mmStatus UpdateSource()
        {
            if (_Comms != null)
                return _Comms.UpdateSource(_Parms);
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }   
        public mmStatus UpdateZoom()
        {
            if (_Comms != null)
                return _Comms.UpdateZoom(_Parms);
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        }      
        public mmStatus UpdateAudio()
        {
            if (_Comms != null)
                 return _Comms.UpdateAudio(_Parms); 
            return mmStatus.MM_STATUS_NOT_CONNECTED;
        } 
        /// <summary>
        /// Returns IntPtr.Zero when no link is open.
        /// </summary>
        public IntPtr Alive()
        {
            if (_Comms != null)
                return _Comms.Alive();
            return IntPtr.Zero;
        }

        //
        public delegate void SessionCallBack(MMComms.MMGeneralCommsEventArgs e, MMParameters parms);
        SessionCallBack _sessionCrash = null;
        /// <summary>
        /// Passes comms events to the crash callback; exceptions thrown by the callback are logged
        /// and not passed on.
        /// </summary>
        public void Session_Handler(Object sender, MMComms.MMGeneralCommsEventArgs e)
        {
            try
            {
                _sessionCrash?.Invoke(e, _Parms);
            }
            catch (Exception ex)
            {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"{ex} MMSession Session_Handler() Exception caught.");
            }
        }
    }
}
