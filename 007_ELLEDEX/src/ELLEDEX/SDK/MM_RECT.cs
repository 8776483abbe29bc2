using System.Runtime.InteropServices;

namespace MultiMedia
{
    /// <summary>
    /// A rectangle as Win32 (GetWindowRect) and the native decoder lay it out. In a window
    /// placement Right and Bottom carry the width and height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MM_RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
