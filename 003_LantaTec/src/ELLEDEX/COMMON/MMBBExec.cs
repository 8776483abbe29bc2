using System;
using System.Threading;
using System.Diagnostics;
using System.Security.Principal;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Runs one external process on its own thread and relaunches it until it exits with success or
    /// graceful, or until ProcessEnd is called.
    /// </summary>
    public class MMBBExec
    {
        public string _id;

        /* Private objects */
        public Thread _thread;              /* The thread where the process was launched from and will end at */
        private MMProcess _process;         /* The process launched */
        private int _exitCode;              /* The return code from the launch process */
        private bool _bUseShellExecute;     /* Flag whether to use ShellExecute or not when launching the process */
        private ProcessWindowStyle _windowStyle;     /* The window style for the launch process */

        private String _usrdata_in;         /* Arbitary input data */
        private String _cmdlne_in;          /* Command line input parameters for the process */
        private String _app;                /* The app to launch */
        private EXEC_STATE _state;          /* The state of this thread job */
        private bool _escape = true;        /* Escape reserved characters */
        private bool _bWindowz = true;      /* Windows/Linux process */
        private readonly object _stateLock = new object();  /* Guards changes to _state between the threads */

        enum EXEC_STATE : int
        {
            IDLE = 0,
            EXEC = 1,
            END = 2,
        }

        /// <summary>
        /// The thread starts at the end of the constructor, after every field it reads has been
        /// set.
        /// </summary>
        public MMBBExec(String cmdlne_in, String app, bool bUseShellExecute = false, ProcessWindowStyle WindowStyle = ProcessWindowStyle.Normal, bool escape = true, bool bWindowz = true)
        {
            _bUseShellExecute = bUseShellExecute;
            _windowStyle = WindowStyle;

            _cmdlne_in = cmdlne_in;
            _app = app;
            _escape = escape;
            _bWindowz = bWindowz;

            /* Create a job to run the process in */
            _thread = new Thread(ProcessStart);
            _thread.Start();

            return;
        }

        void ProcessStart()
        {
            // Any value other than BBEXEC_SUCCESS would work. It only has to let the first pass
            // enter the loop.
            _exitCode = 101;                /* Any non-success code so the loop is entered */

            // A new MMProcess is built on each pass, so a restart never reuses a finished process
            // object.
            while (_exitCode != (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_SUCCESS && _state != EXEC_STATE.END)
            {
                _process = new MMProcess(_bUseShellExecute, _windowStyle, _bWindowz);

                if (_process.Load(_cmdlne_in, _app, _escape))
                {
                    lock (_stateLock)
                    {
                        if (_state != EXEC_STATE.END)
                            _state = EXEC_STATE.EXEC;
                    }
                    // Waits without a timeout. The loop advances only when the child exits or
                    // ProcessEnd releases it.
                    _exitCode = _process.WaitForExit(-1);

                    // Graceful is folded into success, so callers of ProcessEnd see BBEXEC_SUCCESS
                    // for either outcome.
                    if (_exitCode == (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_SUCCESS || _exitCode == (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_GRACEFUL)
                    {
                        _exitCode = (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_SUCCESS;
                        _state = EXEC_STATE.END;
                    }
                }

                // A load failure keeps the previous exit code, so it also takes this 3-second
                // back-off. The wait stops a failing launch from spinning.
                if (_exitCode != (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_SUCCESS && _exitCode != (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_RESTART &&_state != EXEC_STATE.END)
                {
                    MMDebug.ConsoleWriteLine(@"ERROR: BBExec detected an application crash or load error in " + _app + " " + _cmdlne_in + ", restarting in 3 seconds..");
                    Thread.Sleep(3000);
                }
                else if (_exitCode == (int)ELLEDEX.COMMON.PROCESS_EXIT.BBEXEC_RESTART)
                {
                    /* Restart requested by the application, restart immediately */
                    MMDebug.ConsoleWriteLine(@"ERROR: BBExec detected an application 102 request for restart " + _app + " " + _cmdlne_in + ", restarting in 0 seconds..");
                }
            }

            // The state ends at IDLE, not END, once the loop exits.
            _state = EXEC_STATE.IDLE;
        }

        /// <summary>
        /// Sets END first so the loop in ProcessStart will not relaunch once the current child
        /// exits. Then it releases the child and waits up to 10 s before killing it by process ID.
        /// </summary>
        public int ProcessEnd()
        {
            if (_thread.IsAlive)                    /* Is the thread still running? */
            {
                lock (_stateLock)
                {
                    _state = EXEC_STATE.END;
                }

                // If no process has been created yet, the END state alone stops the loop before it
                // starts another one.
                if (_process != null)               /* Select process still running? */
                {
                    _process.Release(false);         /* Signal it to stop, suppress clean up as we are doing it now */

                    if (! _thread.Join(10000))       /* Wait 10 seconds for the thread to exit */
                    {
                        _process.KillProcessID(_process._id);    /* Process has failed to close, kill it cleanly */
                    }
                }
            }

            return _exitCode;
        }

        public String GetCMDLine()                  /* Gets the command line used to run the application */
        {
            return _cmdlne_in;
        }

        public String GetUsrData()                  /* Gets the user data */
        {
            return _usrdata_in;
        }

        public void SetUsrData(String usrData)      /* Sets the user data */
        {
            _usrdata_in = usrData;
        }

        /// <summary>
        /// Returns IntPtr.Zero until a process has been created.
        /// </summary>
        public nint GetHWND()                      /* Gets the window component of this process, if any */
        {
            if (_process != null)
                return _process.GetHWND();

            return IntPtr.Zero;
        }
    }
}
