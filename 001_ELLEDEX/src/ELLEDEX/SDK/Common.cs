/*
 * Enumerations for SDK task codes, call context and window show states, plus a byte-packed window
 * description struct for interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

using ELLEDEX.COMMON;

namespace ELLEDEX.SDK
{
    public enum MM_TASK_ITEM
    {
        MM_NONE = 0xFF,
        MM_STOP = 0x00,
        MM_CLOSE = 0x01,
        /// <summary>
        /// Each completed state repeats its request bit in the high nibble: MM_CLOSE 0x01 gives
        /// MM_CLOSED 0x11, MM_PLAY 0x04 gives MM_PLAYING 0x44.
        /// </summary>
        MM_CLOSED = 0x11,
        MM_OPEN = 0x02,
        MM_OPENED = 0x22,
        MM_PLAY = 0x04,
        MM_PLAYING = 0x44,
        MM_PAUSE = 0x08,
        MM_PAUSED = 0x88,
        MM_DICT = 0x10,
    }
	public enum CONTEXT { INTERNAL = 0x01, EXTERNAL = 0x02 };

	
    public enum SHOWSTATE { MINIMIZE, MAXIMIZE, RESTORE, SHOW, HIDE };

    /// <summary>
    /// Pack = 1 removes alignment padding between fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1 )]
	public struct MM_WINDOW
	{
		public uint Size;
		public MultiMedia.MM_RECT Placement;
		public bool BorderAndTitleBar;
        public SHOWSTATE ShowState;
        public Int32 ZOrder;
        public bool TopMost;
		public uint Alarm;
        public uint AlarmRGB;
	}
}
