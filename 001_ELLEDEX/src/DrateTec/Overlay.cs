/*
 * Byte-packed, sequential ANSI layout for native interop that pairs multimedia overlay parameters
 * with a fixed 128-character text field and a top-alignment flag.
 */
using System.Runtime.InteropServices;

namespace DrateTec
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct Overlay
    {
        public MultiMedia.MM_SERVER_OVERLAY OverlayParams;

        // Which text to display
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string OverlayText;

        [MarshalAs(UnmanagedType.Bool)]
        public bool OverlayAlignTop;
    }
}
