using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RemoteViewing.Vnc;

using ELLEDEX.COMMON;

namespace RemoteViewing.ServerExample
{
    /// <summary>
    /// The desktop rectangle served over VNC: captures it for the framebuffer and plays the
    /// client's pointer and key events on it. On Linux it reads the X server's screen and plays
    /// input through its XTest extension; elsewhere it captures with CopyFromScreen and input is
    /// logged only.
    /// </summary>
    class BBFramebufferSource : IVncFramebufferSource, IVncRemoteController, IVncRemoteKeyboard
    {
        private readonly Rectangle _rect;           // desktop rectangle shown, in screen coordinates
        private readonly object _xLock = new object();       // one X request at a time on _display
        private IntPtr _display = IntPtr.Zero;      // X connection for capture and input, opened on first use
        private int _buttons = 0;                   // RFB button mask last played

        public BBFramebufferSource(Rectangle rect)
        {
            _rect = rect;
        }

        /// <summary>
        /// Copies the rectangle from the screen; what lies outside the screen stays black.
        /// </summary>
        public VncFramebuffer Capture()
        {
            VncFramebuffer fb = new VncFramebuffer(Environment.MachineName, _rect.Width, _rect.Height);
            Rectangle visible = Rectangle.Intersect(_rect, SystemInformation.VirtualScreen);
            if (visible.Width <= 0 || visible.Height <= 0) return fb;

            lock (_xLock)
            {
                if (OpenDisplay() && CaptureX11(visible, fb)) return fb;
            }
            using (Bitmap bitmap = new Bitmap(visible.Width, visible.Height, PixelFormat.Format32bppRgb))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(visible.Location, Point.Empty, visible.Size);
                }
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, visible.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                for (int row = 0; row < visible.Height; row++)
                {
                    Marshal.Copy(data.Scan0 + row * data.Stride, fb.Buffer, ((visible.Y - _rect.Y + row) * _rect.Width + visible.X - _rect.X) * 4, visible.Width * 4);
                }
                bitmap.UnlockBits(data);
            }
            return fb;
        }

        /// <summary>
        /// Reads the rectangle from the X server's root window in one request (Mono's
        /// CopyFromScreen reads it pixel by pixel, some 300 ms for a full HD screen). False when
        /// the screen's pixels are not 32 bits.
        /// </summary>
        private bool CaptureX11(Rectangle visible, VncFramebuffer fb)
        {
            IntPtr image = XGetImage(_display, XDefaultRootWindow(_display), visible.X, visible.Y, (uint)visible.Width, (uint)visible.Height, ~0UL, 2 /* ZPixmap */);
            if (image == IntPtr.Zero) return false;
            try
            {
                // XImage: int width, height, xoffset, format; char *data; int byte_order, bitmap_unit,
                // bitmap_bit_order, bitmap_pad, depth, bytes_per_line, bits_per_pixel; ...
                IntPtr data = Marshal.ReadIntPtr(image, 16);
                int stride = Marshal.ReadInt32(image, 16 + IntPtr.Size + 20);
                if (Marshal.ReadInt32(image, 16 + IntPtr.Size + 24) != 32) return false;
                for (int row = 0; row < visible.Height; row++)
                {
                    Marshal.Copy(data + row * stride, fb.Buffer, ((visible.Y - _rect.Y + row) * _rect.Width + visible.X - _rect.X) * 4, visible.Width * 4);
                }
                return true;
            }
            finally
            {
                XDestroyImage(image);
            }
        }

        /// <summary>
        /// Moves the pointer to the framebuffer position and presses or releases the buttons whose
        /// bit changed (RFB bit n is X button n+1: left, middle, right, wheel up, wheel down).
        /// </summary>
        public void HandleTouchEvent(object sender, PointerChangedEventArgs e)
        {
            MMDebug.ConsoleWriteLineDbg(2, ConsoleColor.Black, $"Pointer {e.X},{e.Y} buttons {e.PressedButtons}");
            lock (_xLock)
            {
                if (!OpenDisplay()) return;
                XTestFakeMotionEvent(_display, -1, _rect.X + e.X, _rect.Y + e.Y, 0);
                for (int bit = 0; bit < 8; bit++)
                {
                    int mask = 1 << bit;
                    if ((_buttons & mask) != (e.PressedButtons & mask))
                        XTestFakeButtonEvent(_display, (uint)(bit + 1), (e.PressedButtons & mask) != 0, 0);
                }
                _buttons = e.PressedButtons;
                XFlush(_display);
            }
        }

        /// <summary>
        /// Presses or releases the key the keysym is on.
        /// </summary>
        public void HandleKeyEvent(object sender, KeyChangedEventArgs e)
        {
            MMDebug.ConsoleWriteLineDbg(2, ConsoleColor.Black, $"Key 0x{e.Keysym:x} {(e.Pressed ? "down" : "up")}");
            lock (_xLock)
            {
                if (!OpenDisplay()) return;
                byte keycode = XKeysymToKeycode(_display, (IntPtr)e.Keysym);
                if (keycode == 0)
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Warning: no key for keysym 0x{e.Keysym:x}");
                    return;
                }
                XTestFakeKeyEvent(_display, keycode, e.Pressed, 0);
                XFlush(_display);
            }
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
        private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, ulong planeMask, int format);
        [DllImport("libX11.so.6")]
        private static extern int XDestroyImage(IntPtr image);
        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);
        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);
    }
}
