using System;
using System.Runtime.InteropServices;

using MultiMedia;

namespace ELLEDEX.SDK
{
    /// <summary>
    /// Win32 calls of the programs: the console close handler and the window calls. The console
    /// calls fall back to the runtime's own events where kernel32/user32 are not there (Linux).
    /// </summary>
    public static class MMInterop
    {
        public delegate bool ConsoleEventDelegate(int eventType);

        public const int CTRL_CLOSE_EVENT = 2;
        public const int CTRL_SHUTDOWN_EVENT = 6;
        public const int SW_SHOW = 5;

        public static readonly IntPtr HWND_TOP = new IntPtr(0);
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        public const uint SWP_SHOWWINDOW = 0x0040;
        public const uint SWP_HIDEWINDOW = 0x0080;

        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        /// <summary> Clears caption, frame, system menu and min/max boxes. </summary>
        public const long WINDOW_STYLE_MASK = ~0x00CF0000L;
        /// <summary> Clears the dialog-modal, client-edge and static-edge frames. </summary>
        public const long WINDOW_EX_STYLE_MASK = ~0x00020201L;

        /// <summary>
        /// Messages to a session window. MM_CLOSE is WM_CLOSE, so a window without its own message
        /// handling closes too; the others are in the WM_USER range.
        /// </summary>
        public const uint MM_CLOSE = (uint)Windows.WM_CLOSE;
        public const uint MM_OPEN = 0x0401;
        public const uint MM_PLAY = 0x0402;
        public const uint MM_PAUSE = 0x0403;
        public const uint MM_WINDOW = 0x0404;
        public const uint MM_FIRST_WINDOW = 0x0405;
        public const uint MM_DEWARP = 0x0406;
        public const uint MM_SOURCE = 0x0407;
        public const uint MM_ZOOM = 0x0408;

        public enum Windows : uint { WM_CLOSE = 0x0010 }

        [DllImport("kernel32.dll", EntryPoint = "SetConsoleCtrlHandler", SetLastError = true)]
        static extern bool SetConsoleCtrlHandlerWin32(ConsoleEventDelegate callback, bool add);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// On Windows the handler gets the console events; elsewhere it gets CTRL_CLOSE_EVENT when
        /// the process is asked to end.
        /// </summary>
        public static bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SetConsoleCtrlHandlerWin32(callback, add);
            if (add)
                AppDomain.CurrentDomain.ProcessExit += (s, e) => callback(CTRL_CLOSE_EVENT);
            return true;
        }

        public static void ShowConsoleWindow(int nCmdShow)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                ShowWindow(GetConsoleWindow(), nCmdShow);
        }

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPosWin32(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Under Mono the window of another process is placed through the X server (xdotool): hWnd
        /// is its X window, or for a started process its process id (MMProcess.GetHWND), whose
        /// visible windows are placed.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SetWindowPosWin32(hWnd, hWndInsertAfter, X, Y, cx, cy, uFlags);
            if (hWnd == IntPtr.Zero)
                return false;
            string[] windows = Xdotool($"search --onlyvisible --pid {hWnd}").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string w in windows.Length > 0 ? windows : new[] { hWnd.ToString() })
            {
                string show = (uFlags & SWP_HIDEWINDOW) != 0 ? "windowunmap" : (uFlags & SWP_SHOWWINDOW) != 0 ? "windowmap" : "";
                Xdotool($"windowsize {w} {cx} {cy} windowmove {w} {X} {Y} {show} {(show != "" ? w : "")}");
            }
            return true;
        }

        static string Xdotool(string args)
        {
            try
            {
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit(5000);
                    return output;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLong32(hWnd, nIndex);
        }

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        static extern bool GetWindowRectWin32(IntPtr hWnd, out MM_RECT lpRect);

        /// <summary>
        /// Under Mono read from the X server (xdotool), for an X window or the first visible window
        /// of a process id, as SetWindowPos places them.
        /// </summary>
        public static bool GetWindowRect(IntPtr hWnd, out MM_RECT lpRect)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return GetWindowRectWin32(hWnd, out lpRect);
            lpRect = new MM_RECT();
            string w = Xdotool($"search --onlyvisible --pid {hWnd}").Split('\n')[0];
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(Xdotool($"getwindowgeometry {(w != "" ? w : hWnd.ToString())}"), "Position: (-?\\d+),(-?\\d+).*\\n.*Geometry: (\\d+)x(\\d+)");
            if (!m.Success)
                return false;
            lpRect.Left = int.Parse(m.Groups[1].Value);
            lpRect.Top = int.Parse(m.Groups[2].Value);
            lpRect.Right = lpRect.Left + int.Parse(m.Groups[3].Value);
            lpRect.Bottom = lpRect.Top + int.Parse(m.Groups[4].Value);
            return true;
        }

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessage")]
        static extern IntPtr SendMessageWin32(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Mono has no window messages between processes. Elsewhere only a child session's close
        /// goes on, to the decoder stand-in's update file (hWnd is its process id, see
        /// MMSendMessage); the decoder itself ends when its process is released.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SendMessageWin32(hWnd, Msg, wParam, lParam);
            if (Msg == MM_CLOSE && wParam != IntPtr.Zero && hWnd != IntPtr.Zero)
            {
                try { System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "app_decode_client." + hWnd), $"child{wParam}.close=1\n"); } catch (Exception) { }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Writes the strings one after another as zero-terminated UTF-16, the layout the callers
        /// size as 2 * (length + 1) per string; a null string is written as an empty one.
        /// </summary>
        public static void StringArrayToPtr(IntPtr ptr, string[] strings)
        {
            long offset = 0;
            foreach (string s in strings)
            {
                char[] chars = ((s ?? "") + "\0").ToCharArray();
                Marshal.Copy(chars, 0, new IntPtr(ptr.ToInt64() + offset), chars.Length);
                offset += chars.Length * 2;
            }
        }
    }
}
