/*
 * Enumerates top-level windows through user32 EnumWindows, whose callback runs synchronously and
 * so can append into or assign captured locals. It offers three queries: visible titled windows
 * with their GetWindowRect rectangles, the visible unowned window of a given process, and the
 * handles of all visible windows. Results follow EnumWindows order.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ELLEDEX.COMMON
{
    class MMWindowEnum
    {
        protected delegate Boolean EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static protected extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static protected extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        static protected extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        public class AppWindow
        {
            public string WindowText { get; set; }
            public IntPtr HWnd { get; set; }

            public MultiMedia.MM_RECT Bounds { get; set; }
        }

        public class WindowListCollection : List<AppWindow>
        {
        }

        public static WindowListCollection GetWindowList()
        {
            WindowListCollection result = new WindowListCollection();

            EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
            {
                int len = GetWindowTextLength(hWnd);

                // len++ compares the original length, then adds one for the terminating null, e.g.
                // a 5-character title gets a 6-character buffer so GetWindowText can return all 5.
                if (len++ > 0 && SDK.MMInterop.IsWindowVisible(hWnd))
                {
                    StringBuilder sb = new StringBuilder(len);
                    GetWindowText(hWnd, sb, len);
                    // The count from this read decides; a window whose title reads as empty, or
                    // whose rectangle cannot be fetched, is skipped.
                    if (GetWindowText(hWnd, sb, len) > 0)
                    {
                        MultiMedia.MM_RECT rect;
                        if (SDK.MMInterop.GetWindowRect(hWnd, out rect))
                        {
                            AppWindow handle = new AppWindow();

                            handle.WindowText = sb.ToString();
                            handle.HWnd = hWnd;
                            handle.Bounds = rect;
                            result.Add(handle);
                        }
                    }
                }
                // Returning true keeps EnumWindows going over every top-level window.
                return true;
            }, IntPtr.Zero);

            return result;
        }

        /// <summary>
        /// Returns the first visible, unowned top-level window whose creating process is processID,
        /// or IntPtr.Zero when none matches.
        /// </summary>
        public static IntPtr GetParentWindow(UInt32 processID)
        {
            IntPtr hWndMain = IntPtr.Zero;

            EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
            {
                UInt32 _processID;

                SDK.MMInterop.GetWindowThreadProcessId(hWnd, out _processID);

                if (processID != _processID || !IsMainWindow(hWnd))
                    return true;    // continue enumeration

                hWndMain = hWnd;    // Found it - store, and
                return false;       // stop enumeration

            }, IntPtr.Zero);

            return hWndMain;
        }

        static bool IsMainWindow(IntPtr hWnd)
        {
            // GetWindow with GW_OWNER returns zero for a window that has no owner, so owned
            // windows such as dialogs are excluded.
            return (SDK.MMInterop.GetWindow(hWnd, /* GW_OWNER */ 4u) == (IntPtr)0 && SDK.MMInterop.IsWindowVisible(hWnd));
        }

        /// <summary>
        /// Collects every visible top-level window handle, including ones without a title, unlike
        /// GetWindowList.
        /// </summary>
        public static List<IntPtr> GetWindowListHwnd()
        {
            List<IntPtr> result = new List<IntPtr>();

            EnumWindows(delegate (IntPtr hWnd, IntPtr lParam)
            {
                if (SDK.MMInterop.IsWindowVisible(hWnd))
                    result.Add(hWnd);

                return true;
            }, IntPtr.Zero);

            return result;
        }
    }
}
