/*
 * Rebuilds the appliance server's runtime state from the database configuration and manages the
 * helper processes it launches. Reset first tears everything down through Close and CloseAll.
 * Then, holding Program._mutexLock, it reads the configuration, applies the startup flag bits,
 * debug, OEM, login and broadcast settings to static fields on Program, resets MMComposer and
 * starts helpers as the flags allow. CloseAll is the shared shutdown path for the composer and the
 * helper processes.
 */
using LantaTec.Properties;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LantaTec
{   
    public static class MMUpdate
    {
        /// <summary>
        /// Set only during Reset's BBNotify launch and cleared right after the wait, so it is
        /// normally null outside that window.
        /// </summary>
        private static MMProcess _bbnotify_exec = null;
        private static MMBBExec _brabemex_exec = null;

        public static void Close()
        {
            CloseAll();
        }

        //
        //    api/update/appliance
        //    parameter: null
        public static string Reset()
        {
            // Returns a JSON web response: a server error carrying the database message if reading
            // fails, otherwise success; helpers are already stopped before the read, so a failed
            // read leaves them down.
            MMDebug.ConsoleWriteLineDbg(DebugType.Trace, ConsoleColor.Yellow, "Reset() at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Close();

            // read the configuration from SQLite DB
            MMDatabase db = new MMDatabase();

            // The lock covers the whole rebuild, so two Reset calls cannot interleave their reads,
            // flag changes and process launches.
            lock (Program._mutexLock)
            {
                string error = MMDatabaseAccess.ReadAllTables(db, Program._awpPort.ToString());
                if (error != null)
                {
                    error = strings.MM_ERROR + ": " + error;
                    MMDebug.ConsoleWriteLineDbg(DebugType.Trace, ConsoleColor.Black, error);
                    return MMJsonHelper.WebResponse((int)JsonErrorCode.SERVER_ERROR, error);
                }

                // Process the flags
                MMConst.MM_STARTUP_FLAGS mm_startup_flag = (MMConst.MM_STARTUP_FLAGS)db._config.MM_CFG_STARTUP_FLAG;

                // Debug mode
                Program._debug_mode_last_update = db._config.MM_CFG_DEBUG;

                // BBVNC
                if ((MMConst.MM_STARTUP_FLAGS.MM_BBVNC != (mm_startup_flag & MMConst.MM_STARTUP_FLAGS.MM_BBVNC)))
                {
                    // Bit test: with the BBVNC bit set, (flags & MM_BBVNC) equals MM_BBVNC and the
                    // else branch allows it; with the bit cleared, any running BBVNC process is
                    // also ended here.
                    Program._bbvnc_allow = false;
                    if (Program._bbvnc_exec != null)
                    {
                        Program._bbvnc_exec.ProcessEnd();
                        Program._bbvnc_exec = null;
                    }
                }
                else
                {
                    Program._bbvnc_allow = true;
                }

                // Must be invoked after MMDatabaseAccess.ReadAllTables()
                MMDebug.Init("LantaTec", (int)DebugTimerBehavior.EXCLUSIVE, (int)DebugPersistence.None,
                    db._config.MM_CFG_DEBUG, db._config.MM_CFG_LOG_TO_DIR, Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
                Program._oem = (MMConst.MM_OEM_ID)db._config.MM_CFG_OEM_ID;
                Program._loginEnable = db._config.MM_CFG_ENABLE_LOGIN;

                // discover broadcast server info
                GetBroadcastAddr(db);

                // Start BBNotify server as a separate process (Windows only)
                if ((MMConst.MM_STARTUP_FLAGS.MM_BBNOTIFY == (mm_startup_flag & MMConst.MM_STARTUP_FLAGS.MM_BBNOTIFY))
                    && (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS))
                {
                    // This branch has already passed the same test, so check_flag is true and the
                    // arguments are the taskbar value followed by "1 1".
                    bool check_flag = (MMConst.MM_STARTUP_FLAGS.MM_BBNOTIFY == (mm_startup_flag & MMConst.MM_STARTUP_FLAGS.MM_BBNOTIFY));
                    string arguments = string.Format("{0} {1} {2}", db._config.MM_CFG_TASKBAR, check_flag ? 1 : 0, check_flag ? 1 : 0);

                    _bbnotify_exec = new MMProcess(true, ProcessWindowStyle.Hidden, (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS));
                    _bbnotify_exec.Load(arguments, Program.DIR_CORE + "//app//BBNotify.exe", true);
                    // Reset blocks here, still holding the lock, until BBNotify exits or the 10000
                    // passed to WaitForExit runs out.
                    _bbnotify_exec.WaitForExit(10000);
                    _bbnotify_exec = null;
                }

                // re-init Composer for Layout / Panels
                MMComposer.Reset(db);

                // Start BrabeMex
                if ((MMConst.MM_STARTUP_FLAGS.MM_BBSERVER == (mm_startup_flag & MMConst.MM_STARTUP_FLAGS.MM_BBSERVER)))
                {
                    // BrabeMex receives the server port, appliance GUID, name and serial number as
                    // space-separated arguments, with no quoting around values.
                    string arguments = string.Format("{0} {1} {2} {3}", Program._awpPort, db._config.MM_CFG_APPLIANCE_GUID, db._config.MM_CFG_APPLIANCE_NAME, db._config.MM_CFG_SERIAL_NUMBER);
                    MMDebug.ConsoleWriteLineDbg(DebugType.Trace, ConsoleColor.Black, "Launching BrabeMex " + arguments);

                    if (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS)
                    {
                        // The console window is hidden unless debug is enabled in the config.
                        _brabemex_exec = new MMBBExec(arguments, Program.DIR_CORE + "/app/BrabeMex.exe", true, db._config.MM_CFG_DEBUG == 0 ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal, true, (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS));
                    }
                    else
                    {
                        _brabemex_exec = new MMBBExec(arguments, Program.DIR_CORE + "/app/BrabeMex", true, db._config.MM_CFG_DEBUG == 0 ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal, false, (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS));
                    }
                }
                else
                {
                    MMDebug.ConsoleWriteLineDbg(DebugType.Trace, ConsoleColor.Black, $"BrabeMex disabled by startup flag: {mm_startup_flag}");
                }
            }

            return MMJsonHelper.WebResponse(0, strings.MM_SUCCESS + ": " + strings.MM_APPLIANCE + " " + strings.MM_SERVER + " " + strings.MM_UPDATED);
        }

        public static void CloseAll()
        {
            MMComposer.Closing();
            if (_brabemex_exec != null)
            {
                _brabemex_exec.ProcessEnd();
            }
            _brabemex_exec = null;
            
            if (_bbnotify_exec != null)
            {
                _bbnotify_exec.Release(false);
            }
            _bbnotify_exec = null;
            
            // Killing by image name also stops instances that this class did not start, such as
            // ones left over from an earlier run.
            MMProcess.KillImageInstances("BrabeMex.exe", (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS));
            MMProcess.KillImageInstances("ZalmeRex.exe", (Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS));
        }

        private static void GetBroadcastAddr(MMDatabase db)
        {
            // discover broadcast server info (ip:port) via SQLite txt_field_2.
            if (!string.IsNullOrEmpty(db._config.MM_CFG_TXT_2) && db._config.MM_CFG_TXT_2.Length > 8)
            {
                string[] parameters = db._config.MM_CFG_TXT_2.Split(':');
                if (parameters.Length == 2)
                {
                    IPAddress ip;
                    int port;
                    if (IPAddress.TryParse(parameters[0], out ip) &&
                        Int32.TryParse(parameters[1], NumberStyles.None, NumberFormatInfo.CurrentInfo, out port))
                    {
                        // NumberStyles.None allows digits only, so a sign, spaces or a value
                        // beyond Int32 fail; on any failure the previous Program broadcast address
                        // and port stay as they were.
                        Program._broadcastAddr = ip;
                        Program._broadcastPort = port;
                    }
                }
            }
        }
    }
}
