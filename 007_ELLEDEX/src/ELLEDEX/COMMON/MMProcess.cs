/*
 * Wraps one System.Diagnostics.Process launch. Load starts it. An Exited handler records the exit
 * code and clears the running flag. WaitForExit blocks until it ends, and Release stops it either
 * by closing its main window or by killing its whole process tree. Killing uses taskkill on
 * Windows or a shell function that walks child processes on Unix, chosen by _bWindowz. The running
 * flag _bValidProcess is shared between the callers and the exit handler, which runs on another
 * thread. While it is set, a second Load is refused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;

namespace ELLEDEX.COMMON
{
    public class MMProcess
    {
        /// <summary>
        /// Sentinel meaning no exit code has been recorded yet; WaitForExit polls while the code
        /// still equals it.
        /// </summary>
        const int EXIT_CODE_UNINITIALIZED = 233494118;
        // taskkill /T on Linux: t stops a process, ends its tree, then it
        const string KILL_TREE = "t() { kill -STOP $1; for c in $(pgrep -P $1); do t $c; done; kill -9 $1; }";

        /// <summary>
        /// True from a successful Start until the exit handler or Stop clears it; it gates Load,
        /// WaitForExit, Stop's close loop and GetHWND on Unix.
        /// </summary>
        bool _bValidProcess = false;
        Process _Process = new Process();
        string _Cmdlne = "";
        int _ExitCode = EXIT_CODE_UNINITIALIZED;
        ProcessWindowStyle _windowStyle = ProcessWindowStyle.Hidden;
        bool _bUseShellExecute = false;
        bool _bWindowz = true;
        /// <summary>
        /// Process id captured right after Start; the kill commands target it, and on Unix GetHWND
        /// returns it as the handle.
        /// </summary>
        public int _id = 0;
        /// <summary>
        /// Every handler attached through AddProcessExitEvent, kept so Stop can detach them from
        /// Exited.
        /// </summary>
        private List<EventHandler> delegates = new List<EventHandler>();

        /// <summary>
        /// Set once a handle lookup fails; later GetHWND calls then skip the search and return
        /// _hWnd as it stands.
        /// </summary>
        bool _failedToGetHwnd = false;
        IntPtr _hWnd = IntPtr.Zero;

        /// <summary>
        /// Only stores settings; nothing starts until Load.
        /// </summary>
        public MMProcess(bool bUseShellExecute = false, ProcessWindowStyle WindowStyle = ProcessWindowStyle.Normal, bool bWindowz = true)
        {
            _bUseShellExecute = bUseShellExecute;
            _windowStyle = WindowStyle;
            _bWindowz = bWindowz && Environment.OSVersion.Platform != PlatformID.Unix; // taskkill is Windows-only: on Linux kill ends the process
        }

        /// <summary>
        /// Returns false without starting anything while this instance still holds a running
        /// process; otherwise it returns whether Start succeeded.
        /// </summary>
        public bool Load(String cmdlne_in, String app, bool escape = true)
        {
            if (_bValidProcess)
                return false;
            _Cmdlne = cmdlne_in;
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Process Start {app}");
            return Start(app, _Cmdlne,escape);
        }

        /// <summary>
        /// Waits up to timeOutMS (-1 means no limit), then polls every 100 ms, 20 times at most
        /// (about 2 s). Polling continues while the exit code is still the sentinel and the process
        /// still counts as running, because the Exited handler can record the code after
        /// WaitForExit returns. Returns the recorded code, 0 if it could not be read, or the
        /// sentinel if no start or exit was seen.
        /// </summary>
        public int WaitForExit(int timeOutMS = -1)
        {
            if (_bValidProcess)
            {
                if (!_Process.WaitForExit(timeOutMS))
                {
                    // A timeout only logs and, under a debugger, breaks; the process keeps
                    // running.
                    if (timeOutMS != -1)
                    {
                        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Red, $"Error: Process wait for timeout exit reached {_Process.StartInfo.FileName}");
                        if (Debugger.IsAttached)
                            Debugger.Break();
                    }
                }
            }

            for (int retry = 0; EXIT_CODE_UNINITIALIZED == _ExitCode && _bValidProcess && retry < 2000; retry += 100)
            {
                System.Threading.Thread.Sleep(100);
            }
            return _ExitCode;
        }

        /// <summary>
        /// Public entry to Stop; force skips the polite main-window close and kills the tree at
        /// once.
        /// </summary>
        public void Release(bool force = false)
        {
            Stop(force);
        }

        /// <summary>
        /// Returns the cached _hWnd. A found handle is stored there, and later calls refresh it
        /// until a lookup fails.
        /// </summary>
        public IntPtr GetHWND()
        {
            IntPtr MainWindowHandle = IntPtr.Zero;
            // Mono gives no window handle of another process: on Linux its process id stands for its window (MMSendMessage).
            if (Environment.OSVersion.Platform == PlatformID.Unix) return _bValidProcess ? new IntPtr(_id) : IntPtr.Zero;

            if (!_failedToGetHwnd)
            {
                try
                {
                    _Process.Refresh();
                    MainWindowHandle = _Process.MainWindowHandle;

                    if (MainWindowHandle == IntPtr.Zero)
                    {
                        // Up to 100 rounds of waiting for input idle, refreshing and sleeping 100
                        // ms, ending early when a handle appears or the process exits.
                        for (int i = 0; (!_Process.HasExited && i < 100); i++)
                        {
                            // WaitForInputIdle throws for a process without a graphical interface;
                            // the catch logs it and the finally marks the lookup as failed.
                            _Process.WaitForInputIdle();
                            _Process.Refresh();

                            if (_Process.MainWindowHandle != IntPtr.Zero)
                            {
                                MainWindowHandle = _Process.MainWindowHandle;
                                break;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: Process GetHWND() Exception caught {0}.", ex);
                }
                finally
                {
                    if (MainWindowHandle == IntPtr.Zero)
                    {
                        _failedToGetHwnd = true;
                    }
                    else
                    {
                        _hWnd = MainWindowHandle;
                    }
                }
            }
            return _hWnd;
        }

        /// <summary>
        /// myProcess_Exited is attached before Start so that even an early exit is recorded;
        /// EnableRaisingEvents must be true for Exited to fire. Any exception while starting is
        /// logged and returns false, leaving the instance not running.
        /// </summary>
        bool Start(String app, String args, bool escape)
        {
            try
            {
                _Process.StartInfo.FileName = app;
                if (escape && args != null)
                {
                    // Inserts one backslash before each double quote together with its preceding
                    // backslashes: a"b becomes a\"b, and a\"b becomes a\\\"b.
                    _Process.StartInfo.Arguments = Regex.Replace(args, @"(\\*)" + "\"", @"$1\$0");
                }
                else
                {
                    _Process.StartInfo.Arguments = args;
                }
                _Process.EnableRaisingEvents = true;
                _Process.StartInfo.WindowStyle = _windowStyle;
                _Process.StartInfo.UseShellExecute = _bUseShellExecute;

                AddProcessExitEvent(myProcess_Exited);
                _Process.Start();
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Process {1} Start() Exception caught.", e, app);
                return false;
            }
            _bValidProcess = true;
            _id = _Process.Id;
            return true;
        }

        /// <summary>
        /// Records the handler as well, so Stop can detach it later.
        /// </summary>
        public void AddProcessExitEvent(EventHandler handler)
        {
            _Process.Exited += handler;
            delegates.Add(handler);
        }

        /// <summary>
        /// Starts the kill and returns without waiting for it to finish. The redirected output is
        /// never read.
        /// </summary>
        public void KillProcessID(int processId)
        {
            ProcessStartInfo procStartInfo;
            if (_bWindowz)
            {
                procStartInfo = new ProcessStartInfo("taskkill", $"/F /PID {processId} /T");
            }
            else
            {
                procStartInfo = new ProcessStartInfo("sh", $"-c \"{KILL_TREE}; t {processId}\"");
            }
            procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procStartInfo.CreateNoWindow = true;
            procStartInfo.UseShellExecute = false;
            procStartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.RedirectStandardError = true;
            Process.Start(procStartInfo);
        }

        /// <summary>
        /// Kills the tree at once when force is set or the process is not responding. Otherwise it
        /// asks the main window to close every 100 ms, up to 70 tries (about 7 s), and kills the
        /// tree if no request succeeded while the process still counts as running. An exception
        /// falls back to a kill attempt. The finally always clears the running flag and detaches
        /// and forgets every remaining handler.
        /// </summary>
        void Stop(bool force)
        {
            try
            {
                for (int i = 1; i < delegates.Count; i++)
    {
                    EventHandler d = delegates[i];
                    _Process.Exited -= d;
                    delegates.RemoveAt(i);
                }

                _Process.Refresh();
                if(!_Process.Responding || force)
                {
                    KillProcessID(_id);
                    _bValidProcess = false;
                }
                else
                {
                    int i = 0;
                    Boolean bClosed = false;
                    // Testing _bValidProcess in the loop condition lets the loop end early once
                    // the exit handler reports the process gone.
                    do
                    {
                        bClosed = _Process.CloseMainWindow();
                        if (!bClosed)
                        {
                            i++;
                            System.Threading.Thread.Sleep(100);
                        }
                    } while (_bValidProcess && !bClosed && i < 70);

                    if (_bValidProcess && !bClosed)
                    {
                        KillProcessID(_id);
                        _bValidProcess = false;
                    }
                }
                _Process.Close();
            }
            catch (Exception)
            {
                try {
                    if (_bValidProcess)
                    {
                        KillProcessID(_id);
                    }
                }
                catch
                {

                }
            }
            finally
            {
                _bValidProcess = false;
                foreach (EventHandler d in delegates)
                {
                    _Process.Exited -= d;
                }
                delegates.Clear();
            }
        }

        /// <summary>
        /// Raised on another thread when the process exits. The code is preset to 0, so a failed
        /// ExitCode read leaves 0 rather than the sentinel, which also ends WaitForExit's polling.
        /// </summary>
        void myProcess_Exited(Object sender, EventArgs e)
        {
            _ExitCode = 0;
            try
            {
                _ExitCode = _Process.ExitCode;
            }
            catch {
            }
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Process Exit code: {_ExitCode}(0x{_ExitCode.ToString("x")}) for {_Process.StartInfo.FileName}");
            _bValidProcess = false;
        }
        /// <summary>
        /// Kills every process whose image matches and waits up to 20 s for the kill command
        /// itself. On Unix, image must be non-empty because image[0] is read. For image "app.exe"
        /// the pattern is '[a]pp.exe', which matches "app.exe" but not the literal text "[a]pp.exe"
        /// in the sh command line.
        /// </summary>
        public static void KillImageInstances(string image, bool bWindowz)
        {
            MMProcess process = new MMProcess(true, ProcessWindowStyle.Hidden, bWindowz);
            if (bWindowz)
            {
                process.Load($"/F /IM {image} /T", "taskkill.exe", true);
            }
            else
            {
                // as /IM: the image in the command line, any case; "[x]" keeps this sh out
                process.Load($"-c \"{KILL_TREE}; for p in $(pgrep -i -f '[{image[0]}]{image.Substring(1)}'); do t $p; done\"", "sh", false);
            }
            process.WaitForExit(20000);
        }
    }
}
