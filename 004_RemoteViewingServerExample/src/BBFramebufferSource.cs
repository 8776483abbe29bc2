using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RemoteViewing.Vnc;

using ELLEDEX.COMMON;

namespace RemoteViewing.ServerExample
{
    /// <summary>
    /// The desktop rectangle served over VNC: captures it (CopyFromScreen) for the framebuffer, at
    /// scaleFactor percent of its size, and plays the client's pointer and key events on it, the
    /// pointer scaled back. Input goes through user32 on Windows and through the X server's XTest
    /// extension on Linux.
    /// </summary>
    class BBFramebufferSource : IVncFramebufferSource, IVncRemoteController, IVncRemoteKeyboard
    {
        private readonly Rectangle _rect;           // desktop rectangle shown, in screen coordinates
        private readonly object _inputLock = new object();
        private IntPtr _display = IntPtr.Zero;      // X connection for input, opened on first use
        private int _buttons = 0;                   // RFB button mask last played

        public BBFramebufferSource(Rectangle rect)
        {
            _rect = rect;
        }

        /// <summary>
        /// Copies the rectangle from the screen, scaled; what lies outside the screen stays black.
        /// </summary>
        public VncFramebuffer Capture()
        {
            Size size = new Size(_rect.Width * Program.scaleFactor / 100, _rect.Height * Program.scaleFactor / 100);
            VncFramebuffer fb = new VncFramebuffer(Environment.MachineName, size.Width, size.Height);
            Rectangle visible = Rectangle.Intersect(_rect, SystemInformation.VirtualScreen);
            if (visible.Width <= 0 || visible.Height <= 0) return fb;

            using (Bitmap screen = new Bitmap(_rect.Width, _rect.Height, PixelFormat.Format32bppRgb))
            {
                using (Graphics g = Graphics.FromImage(screen))
                {
                    g.CopyFromScreen(visible.Location, new Point(visible.X - _rect.X, visible.Y - _rect.Y), visible.Size);
                }
                using (Bitmap bitmap = size == _rect.Size ? (Bitmap)screen.Clone() : new Bitmap(screen, size))
                {
                    BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                    for (int row = 0; row < size.Height; row++)
                    {
                        Marshal.Copy(data.Scan0 + row * data.Stride, fb.Buffer, row * size.Width * 4, size.Width * 4);
                    }
                    bitmap.UnlockBits(data);
                }
            }
            return fb;
        }

        /// <summary>
        /// Moves the pointer to the screen point of the framebuffer position and presses or releases
        /// the buttons whose bit changed (RFB bit n is X button n+1: left, middle, right, wheel up,
        /// wheel down; on Windows the first three are mouse buttons, the wheel turns a notch).
        /// </summary>
        public void HandleTouchEvent(object sender, PointerChangedEventArgs e)
        {
            MMDebug.ConsoleWriteLineDbg(2, ConsoleColor.Black, $"Pointer {e.X},{e.Y} buttons {e.PressedButtons}");
            int x = _rect.X + e.X * 100 / Program.scaleFactor, y = _rect.Y + e.Y * 100 / Program.scaleFactor;
            bool windows = Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS;
            lock (_inputLock)
            {
                if (windows) SetCursorPos(x, y);
                else if (OpenDisplay()) XTestFakeMotionEvent(_display, -1, x, y, 0);
                else return;
                for (int bit = 0; bit < 8; bit++)
                {
                    int mask = 1 << bit;
                    bool down = (e.PressedButtons & mask) != 0;
                    if ((_buttons & mask) == (e.PressedButtons & mask)) continue;
                    if (!windows) XTestFakeButtonEvent(_display, (uint)(bit + 1), down, 0);
                    else if (bit < 3) mouse_event(MOUSEEVENTF_DOWN[bit] << (down ? 0 : 1), 0, 0, 0, UIntPtr.Zero);
                    else if (bit < 5 && down) mouse_event(MOUSEEVENTF_WHEEL, 0, 0, bit == 3 ? WHEEL_DELTA : -WHEEL_DELTA, UIntPtr.Zero);
                }
                _buttons = e.PressedButtons;
                if (!windows) XFlush(_display);
            }
        }

        /// <summary>
        /// Presses or releases the key the keysym is on.
        /// </summary>
        public void HandleKeyEvent(object sender, KeyChangedEventArgs e)
        {
            MMDebug.ConsoleWriteLineDbg(2, ConsoleColor.Black, $"Key 0x{e.Keysym:x} {(e.Pressed ? "down" : "up")}");
            bool windows = Program.PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS;
            lock (_inputLock)
            {
                if (!windows && !OpenDisplay()) return;
                byte key = windows ? VirtualKey(e.Keysym) : XKeysymToKeycode(_display, (IntPtr)e.Keysym);
                if (key == 0)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Warning: no key for keysym 0x{e.Keysym:x}");
                    return;
                }
                if (windows)
                {
                    keybd_event(key, 0, e.Pressed ? 0 : KEYEVENTF_KEYUP, UIntPtr.Zero);
                }
                else
                {
                    XTestFakeKeyEvent(_display, key, e.Pressed, 0);
                    XFlush(_display);
                }
            }
        }

        /// <summary>
        /// The Windows virtual key of an X keysym: a Latin-1 character's key (the client sends the
        /// shift keys itself), the function keys, or a key of the editing, cursor and modifier
        /// blocks; 0 for none.
        /// </summary>
        private static byte VirtualKey(int keysym)
        {
            if (keysym >= 0x20 && keysym <= 0xff)
            {
                short vk = VkKeyScan((char)keysym);
                return vk == -1 ? (byte)0 : (byte)vk;
            }
            if (keysym >= 0xffbe && keysym <= 0xffc9) return (byte)(0x70 + keysym - 0xffbe);      // F1..F12
            byte key;
            return VIRTUAL_KEYS.TryGetValue(keysym, out key) ? key : (byte)0;
        }

        private bool OpenDisplay()
        {
            if (Program.PLATFORM != MMConst.MM_PLATFORM.MM_LINUX) return false;
            if (_display == IntPtr.Zero) _display = XOpenDisplay(null);
            return _display != IntPtr.Zero;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);
        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);

        // BackSpace, Tab, Return, Enter (keypad), Escape, Home, Left, Up, Right, Down, Page Up, Page Down,
        // End, Insert, Delete, Shift, Control, Alt (left and right), Caps Lock, the left Windows key.
        private static readonly Dictionary<int, byte> VIRTUAL_KEYS = new Dictionary<int, byte>
        {
            { 0xff08, 0x08 }, { 0xff09, 0x09 }, { 0xff0d, 0x0d }, { 0xff8d, 0x0d }, { 0xff1b, 0x1b }, { 0xff50, 0x24 }, { 0xff51, 0x25 },
            { 0xff52, 0x26 }, { 0xff53, 0x27 }, { 0xff54, 0x28 }, { 0xff55, 0x21 }, { 0xff56, 0x22 }, { 0xff57, 0x23 }, { 0xff63, 0x2d },
            { 0xffff, 0x2e }, { 0xffe1, 0x10 }, { 0xffe2, 0x10 }, { 0xffe3, 0x11 }, { 0xffe4, 0x11 }, { 0xffe9, 0x12 }, { 0xffea, 0x12 },
            { 0xffe5, 0x14 }, { 0xffeb, 0x5b },
        };
        private static readonly uint[] MOUSEEVENTF_DOWN = { 0x0002, 0x0020, 0x0008 };     // left, middle, right; the up flag is the next bit
        private const uint MOUSEEVENTF_WHEEL = 0x0800;
        private const int WHEEL_DELTA = 120;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);
        [DllImport("user32.dll")]
        private static extern void mouse_event(uint flags, int dx, int dy, int data, UIntPtr extraInfo);
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extraInfo);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern short VkKeyScan(char ch);
    }
}
