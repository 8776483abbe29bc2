/*
 * Watches display and network changes and forwards front-panel, display-detect and USB commands to
 * helper executables or the registry. The constructor subscribes handlers to system display events
 * and to network address and availability events. Display changes and some network changes end the
 * process with the restart exit code. Set runs under the shared MMSettings lock. Its front-panel
 * work is pushed onto background tasks, which call helper executables serialized by this
 * instance's own lock.
 */
using ELLEDEX.COMMON;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BrabeMex.MMWinSettings
{
    public partial class MMHWMonitor
    {
        /// <summary>
        /// Locks for HW events
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// Monitor delegates
        /// </summary>
        private EventHandler _displayChanged;

        /// <summary>
        /// The display handler is kept in a field so the finalizer can detach it. The network
        /// handlers are attached without being stored.
        /// </summary>
        public MMHWMonitor()
        {
            // change events
            _displayChanged = new EventHandler(DisplayChangedCallback);
            SystemEvents.DisplaySettingsChanged += _displayChanged;
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            NetworkChange.NetworkAvailabilityChanged += new System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler(AddressAvailabilityCallback);
        }

        ~MMHWMonitor()
        {
            // Detaches under the shared settings lock and nulls the field, so the handler is
            // removed at most once.
            lock (MMSettings._syncLock)
            {
                if (_displayChanged != null) SystemEvents.DisplaySettingsChanged -= _displayChanged;
                _displayChanged = null;
            }
        }

        public enum MM_CMD_SET
        {
            MM_FRONT_PANEL_DISPLAY,
            MM_FRONT_PANEL_SYS_INFO,
            MM_DISPLAYS_REDETECT,
            /// <summary>
            /// Values run 0 to 2, then jump to 4, which callers sending numeric codes must match.
            /// </summary>
            MM_USB_CONFIG = 4
        }

        /// <summary>
        /// Front-panel commands return "" before their helper has run. Display redetect blocks
        /// until BBDetect exits or times out. USB returns USBConfig's JSON response rather than the
        /// empty-string success used by the other commands.
        /// </summary>
        public string Set(MM_CMD_SET item, string args = "")
        {
            lock (MMSettings._syncLock)
            {
                int i = 1; // default is just success
                switch (item)
                {
                    // pass through to display via BBHWMonitor.exe
                    case MM_CMD_SET.MM_FRONT_PANEL_DISPLAY:
                        // client-server call, return immediately
                        i = 0;
                        // The argument is quoted so that spaces or quotes in args reach
                        // BBHWMonitor as one argument.
                        Task.Run(() => CallBBHWMonitor($"enableDisplay {QuoteArgument(args)}"));
                        break;

                    case MM_CMD_SET.MM_FRONT_PANEL_SYS_INFO:
                        // client-server call, return immediately
                        i = 0;
                        // Both calls run in order on the same task, so the display is enabled
                        // before system info and the port are sent.
                        Task.Run(() =>
                        {
                            CallBBHWMonitor("enableDisplay 1");
                            CallBBHWMonitor($"displaySystemInfo {Program.mmApplianceReal.RalvaRioPort} {QuoteArgument(args)}");
                        });
                        break;

                    // detect displays
                    case MM_CMD_SET.MM_DISPLAYS_REDETECT:
                        CallBBDetect();
                        i = 0;
                        break;

                    // set USB config
                    case MM_CMD_SET.MM_USB_CONFIG:
                        return USBConfig(args);
                }

                // success is value returned BUT display channel codes are negative so this filters that
                if (i == -1)
                {
                    return $"Error: {item} returned {i}";
                }

                return "";
            }
        }

        public string Get(MM_CMD_GET item, out int data)
        {
            lock (MMSettings._syncLock)
            {
                int i = -1; 
                if (i == -1)
                {
                    data = 0;
                    return $"Error: BBHWMonitor {i}";
                }

                data = i;
                return "";
            }
        }

        public static string USBConfig(string args)
        {
            // Only the exact string "0" disables USB ports, while any other value, including
            // empty, enables them. A null error string from the registry call means success.
            string err = MMRegistry.EnableUSBPorts(args == "0" ? false : true);
            if (err == null)
            {
                return MMJsonHelper.WebResponse(0, "Success:");
            }

            return MMJsonHelper.WebResponse(-1, $"Error: {err}");
        }

        /// <summary>
        /// Wraps a value as a single quoted command line argument
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Follows the Windows command-line quoting convention: backslashes count as literal
            // unless they precede a quote. For example, a\"b becomes "a\\\"b" and C:\dir\ becomes
            // "C:\dir\\". A null value becomes "".
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Pending backslashes before a quote are doubled and one more escapes the quote.
                // Before any other character they are copied unchanged.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }

            // Trailing backslashes are doubled so the closing quote is not escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Client/server IPC messaging for the display and system info
        /// </summary>
        private int CallBBHWMonitor(string args)
        {
            // This instance lock serializes helper runs across background tasks, separately from
            // MMSettings._syncLock. As a result, Set can release the shared lock while helpers
            // still run.
            lock (_syncLock)
            {
                string fnc = $@"{Program.DIR_CORE}\app\hwi\BBHWMonitor.exe";
                MMProcess mmp = new MMProcess(true, ProcessWindowStyle.Hidden, true);
                mmp.Load(args, fnc, false);

                return mmp.WaitForExit(20000);
            }
        }

        private int CallBBDetect()
        {
            lock (_syncLock)
            {
                string fnc = $@"{Program.DIR_CORE}\app\hwi\BBDetect.exe";
                MMProcess mmp = new MMProcess(true, ProcessWindowStyle.Hidden, true);
                mmp.Load("", fnc, true);

                return mmp.WaitForExit(30000);
            }
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Warning: AddressChangedCallback");
            // Only acts when a public adapter ID has been recorded.
            if (!string.IsNullOrEmpty(Program.mmApplianceReal.BrabeMexPublicIPAddrID))
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces().Where(a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
                foreach (NetworkInterface adapter in nics)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} is {1}", adapter.Name, adapter.OperationalStatus);

                    // the server adaptor has changed, restart, service watchdog will relaunch (or may not launch if there is a system error)
                    if (Program.mmApplianceReal.BrabeMexPublicIPAddrID == adapter.Id)
                    {
                        // Restarts when the adapter's first IPv4 unicast address differs from the
                        // recorded one or the adapter is not Up. With no IPv4 address the
                        // comparison sees null, which counts as a mismatch.
                        if (adapter.GetIPProperties().UnicastAddresses.Where(c => c.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Select(c => c.Address).FirstOrDefault()?.ToString() != Program.mmApplianceReal.BrabeMexPublicIPAddr ||
                            adapter.OperationalStatus != OperationalStatus.Up)
                        {
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Warning: matched address change repoted to local core, restarting");
                            // The process ends with whatever exit code CloseApp returns for the
                            // restart request.
                            Environment.Exit(Program.CloseApp((int)PROCESS_EXIT.BBEXEC_RESTART));
                        }
                    }
                }
            }
        }

        private void AddressAvailabilityCallback(object sender, EventArgs e)
        {
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Warning: AddressAvailabiltyCallback");
            // This restarts only while no public adapter ID is recorded. Once one exists,
            // availability changes are ignored here and left to AddressChangedCallback.
            if (string.IsNullOrEmpty(Program.mmApplianceReal.BrabeMexPublicIPAddrID))
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Warning: new public IP address available, restarting");
                Environment.Exit(Program.CloseApp((int)PROCESS_EXIT.BBEXEC_RESTART));
            }
        }

        /// <summary>
        /// Callbacks (Windows 10 sometimes send to many events with no details)
        /// </summary>
        private static void DisplayChangedCallback(object sender, EventArgs e)
        {
            // Returns at once so the system event thread is not blocked, and each event starts its
            // own task.
            Task.Factory.StartNew(() => DisplayChangedCallbackEx());
        }

        /// <summary>
        /// Hardware monitor internal task
        /// </summary>
        private static void DisplayChangedCallbackEx()
        {
            // Taking the shared settings lock makes the exit wait for any settings call holding
            // it. Every display change then ends the process with the restart code after a
            // one-second delay.
            lock (MMSettings._syncLock)
            {
                // this event can be launched even before able to read GPU's
                // tested Win 10 Home 18.10.1.17763
                Thread.Sleep(1000);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Warning: DisplayChangedCallback");
                Environment.Exit(Program.CloseApp((int)PROCESS_EXIT.BBEXEC_RESTART));
            }
        }
    }
}
