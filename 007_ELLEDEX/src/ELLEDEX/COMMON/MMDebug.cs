using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using ELLEDEX.SDK;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Debug levels as the callers name them. A message of level N is shown when _forceDebug is N
    /// or more, so the error levels are 0 and always shown.
    /// </summary>
    public enum MM_CFG_VERBOSE { ERR_DEBUG = 0 }
    public enum MM_DBG_LEVEL { MM_DBG_ERROR = 0, MM_ERROR = MM_DBG_ERROR }
    public enum DebugType { Error = 0, Trace = 1 }
    public enum MM_DEBUG_LABEL { MM_DEBUG_THREAD_XML = 3 }
    public enum DebugTimerBehavior { EXCLUSIVE = 0 }
    public enum DebugPersistence { None = 0 }

    /// <summary>
    /// Console and log output of every program. Init sets the level (MM_CFG_DEBUG) and whether the
    /// lines also go to a log file (MM_CFG_LOG_TO_DIR) in _forceLogDir, one folder shared by the
    /// programs of one install (the parent of the program's folder, e.g. core/logs).
    /// </summary>
    public static class MMDebug
    {
        public enum DBG_SEVERITY { ERROR_SEVERITY = 0, DETAIL_SEVERITY = 1 }
        public enum MMF_TRACE_LEVEL { TRACE_3 = 3 }
        public enum MM_DEBUG_LEVEL { Release = 0 }

        public static int _forceDebug = 0;
        public static int _forceLogs = 0;
        public static string _forceLogDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "logs"));

        static readonly object _lock = new object();
        static string _app = "ELLEDEX";
        static FileStream _instanceLock;

        public static void Init(string app, int consoleX, int consoleY, int debug, int logToDir, bool bWindows)
        {
            lock (_lock)
            {
                _app = app;
                _forceDebug = debug;
                _forceLogs = logToDir;
                if (_forceLogs == 1)
                {
                    Directory.CreateDirectory(_forceLogDir);
                }
            }
            // The console of a Windows program is placed where the caller asks.
            if (bWindows && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    MMInterop.SetWindowPos(MMInterop.GetConsoleWindow(), MMInterop.HWND_TOP, consoleX, consoleY, 0, 0, 0x0001 /*SWP_NOSIZE*/);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// True when another process of this install runs the same program: the first one holds a
        /// lock on the file next to its executable until it exits. A program run once per
        /// instance name (ZalmeRex: per appliance) locks a file of that name.
        /// </summary>
        public static bool ExistingInstance(string instanceName = null)
        {
            lock (_lock)
            {
                if (_instanceLock != null)
                    return false;
                string exe = Assembly.GetEntryAssembly()?.Location;
                if (string.IsNullOrEmpty(exe))
                    exe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                FileStream fs = null;
                try
                {
                    fs = new FileStream(exe + (instanceName != null ? "." + instanceName : "") + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    fs.Lock(0, 1);
                    _instanceLock = fs;
                    return false;
                }
                catch (IOException)
                {
                    fs?.Dispose();
                    return true;
                }
            }
        }

        public static void ConsoleWriteLine(string format, params object[] args)
        {
            Write(ConsoleColor.Black, format, args);
        }

        public static void ConsoleWriteLineDbg(int level, ConsoleColor color, string format, params object[] args)
        {
            if (level <= _forceDebug)
            {
                Write(color, format, args);
            }
        }

        /// <summary>
        /// The level as any of the callers' enums (DebugType, MM_DBG_LEVEL, DEBUG_LEVEL, ...).
        /// </summary>
        public static void ConsoleWriteLineDbg(Enum level, ConsoleColor color, string format, params object[] args)
        {
            ConsoleWriteLineDbg((int)Math.Min(Convert.ToInt64(level), int.MaxValue), color, format, args);
        }

        /// <summary>
        /// Deletes the log files; a file another program still writes stays.
        /// </summary>
        public static void PurgeLogs()
        {
            lock (_lock)
            {
                if (!Directory.Exists(_forceLogDir))
                    return;
                foreach (string file in Directory.GetFiles(_forceLogDir, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The log folder (logs and process dumps of every program) as a zip; null when it holds no
        /// file.
        /// </summary>
        public static byte[] LogDirByteStreamAsZip()
        {
            lock (_lock)
            {
                if (!Directory.Exists(_forceLogDir))
                    return null;
                string[] files = Directory.GetFiles(_forceLogDir, "*", SearchOption.AllDirectories);
                if (files.Length == 0)
                    return null;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        string root = Path.GetFullPath(_forceLogDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
                        foreach (string file in files)
                        {
                            ZipArchiveEntry entry = zip.CreateEntry(Path.GetFullPath(file).Substring(root.Length).Replace('\\', '/'));
                            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                            using (Stream es = entry.Open())
                            {
                                fs.CopyTo(es);
                            }
                        }
                    }
                    return ms.ToArray();
                }
            }
        }

        static void Write(ConsoleColor color, string format, params object[] args)
        {
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            lock (_lock)
            {
                // Black is the callers' "no colour".
                if (color != ConsoleColor.Black)
                    Console.ForegroundColor = color;
                Console.WriteLine(text);
                if (color != ConsoleColor.Black)
                    Console.ResetColor();
                if (_forceLogs == 1)
                {
                    try
                    {
                        Directory.CreateDirectory(_forceLogDir);
                        File.AppendAllText(Path.Combine(_forceLogDir, $"{_app}_{DateTime.Now:yyyy-MM-dd}.log"),
                            $"{DateTime.Now:HH:mm:ss.fff} {text}{Environment.NewLine}", Encoding.UTF8);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
