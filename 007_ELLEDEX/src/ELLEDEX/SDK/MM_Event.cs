/*
 * Declares a byte-packed window description struct alongside show-state and task-state codes.
 */
using System.Runtime.InteropServices;


using ELLEDEX.COMMON;

namespace ELLEDEX.SDK
{
	/// <summary>
	/// Pack = 1 removes padding between fields, and bool fields still marshal as a 4-byte Win32
	/// BOOL by default.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MM_WINDOW
	{
		public uint Size;
		public MultiMedia.MM_RECT Placement;
		public bool BorderAndTitleBar;
		public SHOWSTATE ShowState;
		public int ZOrder;
		public bool TopMost;
		public uint Alarm;
		public uint AlarmRGB;
	}

	public enum SHOWSTATE
	{
		MINIMIZE = 0,
		MAXIMIZE = 1,
		RESTORE  = 2,
		SHOW = 3,
		HIDE = 4,
		MM_SHOW_NORMAL = SHOW,
		MM_SHOW_HOLD = HIDE
	}

	public enum MM_TASK_ITEM
	{
		MM_NONE = 0xFF,

		/// <summary>
		/// The low nibble holds the request bit and the high nibble its completed form, so
		/// MM_OPENED is 0x20 | 0x02 = 0x22; MM_DICT reuses 0x10.
		/// </summary>
		MM_STOP = 0x00,
		MM_CLOSE = 0x01,
		MM_CLOSED = 0x10 | MM_CLOSE,
		MM_OPEN = 0x02,
		MM_OPENED = 0x20 | MM_OPEN,
		MM_PLAY = 0x04,
		MM_PLAYING = 0x40 | MM_PLAY,
		MM_PAUSE = 0x08,
		MM_PAUSED = 0x80 | MM_PAUSE,
		MM_DICT = 0x10,
	}
}
