using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Wraps one external process: start once, wait for its exit code, find its main window, and
    /// stop it gently or by force.
    /// </summary>
    public class MMProcess
    {

        Process _Process = new Process();
        string _Cmdlne = "";
        /// <summary>
        /// Sentinel meaning "no exit code yet"; WaitForExit polls until myProcess_Exited replaces
        /// it.
        /// </summary>
        int    _ExitCode = 0x0DE035A6;
        bool   _bValidProcess = false;
        bool _bUseShellExecute = false;
        ProcessWindowStyle _windowStyle = ProcessWindowStyle.Hidden;
        public int _id = 0;
        bool _bWindowz = true;
        //
        public MMProcess(bool bUseShellExecute = false, ProcessWindowStyle WindowStyle = ProcessWindowStyle.Normal, bool bWindowz = true) 
        {
            _bUseShellExecute = bUseShellExecute;
            _windowStyle = WindowStyle;
            _bWindowz = bWindowz;
        }
        /// <summary>
        /// Only loads when no process is running; a second Load on a live instance returns false
        /// and starts nothing.
        /// </summary>
        public bool Load(string cmdlne_in, string app, bool escape = true)
        {
            if (!_bValidProcess)
            {
                _Cmdlne = cmdlne_in;
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Process Start {app}");
                return Start(app, _Cmdlne, escape);
            }
            return false;
        }
        public int WaitForExit(int timeOutMS=-1)
        {
            if (_bValidProcess)
            {
                // WaitForExit(-1) blocks forever, so the timeout error branch only applies to a
                // finite timeout.
                bool success = _Process.WaitForExit(timeOutMS); // -1 infinite timeout
                if (!success && (timeOutMS != -1))
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Red, $"Error: Process wait for timeout exit reached {_Process.StartInfo.FileName}");
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
           }
            // The Exited event can fire after WaitForExit returns, so poll up to about 2 seconds
            // (20 sleeps of 100 ms) for the handler to store the exit code.
            int cnt = 0;
            while ((_ExitCode == 0x0DE035A6) && _bValidProcess && cnt < 2000) {
                System.Threading.Thread.Sleep(100);
                cnt += 100;
            }
            // Returns 0x0DE035A6 if the process never started or the Exited handler did not run in
            // time.
            return _ExitCode;
        }
        public void Release(bool force = false)
        {
            Stop(force);
        }
        /// <summary>
        /// After one failed lookup the result is cached and no further attempts are made, so a
        /// late-appearing window is never found by this instance.
        /// </summary>
        public IntPtr GetHWND()
        {
            IntPtr hWnd = IntPtr.Zero;
            if (!_failedToGetHwnd)
            {
                try
                {
                    try
                    {
                        _Process.Refresh();
                        hWnd = _Process.MainWindowHandle;
                        if (hWnd == IntPtr.Zero)
                        {
                            int tries = 0;
                            // Up to 100 tries of 100 ms each, roughly 10 seconds plus input-idle
                            // waits, before giving up.
                            while (!_Process.HasExited && tries < 100)
                            {
                                // WaitForInputIdle throws for processes without a message loop;
                                // the outer catch turns that into a failed lookup.
                                _Process.WaitForInputIdle();
                                _Process.Refresh();
                                if (_Process.MainWindowHandle != IntPtr.Zero)
                                {
                                    hWnd = _Process.MainWindowHandle;
                                    break;
                                }
                                System.Threading.Thread.Sleep(100);
                                tries++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: Process GetHWND() Exception caught {0}.", ex);
                    }
                }
                finally
                {
                    if (hWnd == IntPtr.Zero)
                        _failedToGetHwnd = true;
                    else
                        _hWnd = hWnd;
                }
            }
            return _hWnd;
        }

        bool _failedToGetHwnd = false;
        IntPtr _hWnd = IntPtr.Zero;
        //
        bool Start(string app, string args, bool escape)
        {
            try
            {
                _Process.StartInfo.FileName = app;
                // Puts a backslash before each quote and doubles any backslashes before it, so
                // embedded quotes survive Windows command-line parsing; e.g. a\"b becomes a\\\"b.
                if (escape && args != null)
                    _Process.StartInfo.Arguments = Regex.Replace(args, @"(\\*)" + "\"", @"\$1$0");
                else
                    _Process.StartInfo.Arguments = args;
                // Must be set before Start so that the Exited event, and with it _ExitCode, is
                // raised.
                _Process.EnableRaisingEvents = true;
                _Process.StartInfo.WindowStyle = _windowStyle;
                _Process.StartInfo.UseShellExecute = _bUseShellExecute;
                // myProcess_Exited is always the first entry in delegates; Stop relies on index 0
                // being this handler.
                AddProcessExitEvent(myProcess_Exited);
                _Process.Start();
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"{ex} Process {app} Start() Exception caught.");
                return false;
            }
            _bValidProcess = true;
            _id = _Process.Id;  
            return true;
        }
        public void AddProcessExitEvent(EventHandler handler) 
        {
            _Process.Exited += handler;
            delegates.Add(handler);
            return;
        }
        /// <summary>
        /// /T also ends child processes on Windows; the kill branch signals only the one PID. The
        /// call does not wait for the kill to finish.
        /// </summary>
        public void KillProcessID(int processId)
        {
            ProcessStartInfo psi;
            if(_bWindowz)
                psi = new ProcessStartInfo("taskkill", $"/F /PID {processId} /T");
            else
                psi = new ProcessStartInfo("kill", $"-9 {processId}");
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            Process.Start(psi);
        }
        void Stop(bool force)
        {
            try
            {
                // Removing at i while i advances skips every other handler; the finally block
                // removes whatever is left.
                for(int i=1; i<delegates.Count; i++)// first on here is always myProcess_Exited, leave it alone 
                {
                    EventHandler x = delegates[i];
                    _Process.Exited -= x;
                    delegates.RemoveAt(i);
                }

                _Process.Refresh();
                // A hung or forced process is killed outright; otherwise it gets a chance to close
                // its main window first.
                if (!_Process.Responding || force)
                {
                    KillProcessID(_id);
                    _bValidProcess = false;
                // But need to also wait for it to really be gone and the _ExitCode by myProcess_Exited called
                }
                else
                {
                    int cnt = 0;
                    bool bclose = false;
                    do
                    {
                        bclose = _Process.CloseMainWindow();
                        if (!bclose)
                        {
                            cnt++;
                             System.Threading.Thread.Sleep(100);
                        }
                    } while (_bValidProcess && (!bclose) && cnt <70);// 7.0 seconds
                    if (_bValidProcess && !bclose)//if process was valid and no exit code has been set kill it
                    {
                        KillProcessID(_id);
                        _bValidProcess = false;
                    }
                }
                _Process.Close();
            }
            catch (Exception)
            {
                try
                {
                    if (_bValidProcess)
                        KillProcessID(_id);
                }
                catch { }
            }
            finally 
            {
                _bValidProcess = false;
                // Also detaches myProcess_Exited, so an exit after this point no longer updates
                // _ExitCode.
                foreach (EventHandler def in delegates)//removes any additional delegates from find process method
                    _Process.Exited -= def;
                delegates.Clear();
            } 
        }
        void myProcess_Exited(object sender, EventArgs e)
        {
            // Defaults to 0 when ExitCode cannot be read, replacing the sentinel so waiters stop
            // polling.
            _ExitCode = 0;
            try {  _ExitCode = _Process.ExitCode; }
            catch { }
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Process Exit code: {_ExitCode}(0x{_ExitCode.ToString("x")}) for {_Process.StartInfo.FileName}");
            _bValidProcess = false;
            return ;
        }
        List<EventHandler> delegates = new List<EventHandler>();
        /// <summary>
        /// Kills every process with the given image name and waits up to 20 seconds for the kill
        /// command itself to exit.
        /// </summary>
        public static void KillImageInstances(string image, bool bWindowz)
        {
            MMProcess mmProcess = new MMProcess(true, ProcessWindowStyle.Hidden, bWindowz);
            if (bWindowz)
                mmProcess.Load($"/F /IM {image} /T", "taskkill.exe");
            else
                mmProcess.Load($"-KILL {image} /T", "killall");
            mmProcess.WaitForExit(20000);
        }
    }
}
