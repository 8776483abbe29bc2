/*
 * Shows a borderless overlay whose white background is its transparency key, so only a coloured
 * frame or text appears over a stored rectangle. Initialize starts a dedicated STA thread running
 * the form's message loop, blocks until the Shown event pulses it, then arms a close timer and,
 * for empty text, a 500 ms flash timer. The close timer's first tick calls UnInitialize, which
 * disposes both timers and closes the window, ending that thread's Application.Run. Each paint
 * moves the form to the rectangle and draws the frame or shrink-to-fit text.
 */
using ELLEDEX.SDK;
using System;
using System.Drawing;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace ELLEDEX.COMMON
{
    public class TransparentForm : Form
    {
        private string _Text;
        private RectangleF _Rect;
        private Color _FontColour;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // TransparentForm
            //
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "_TransparentForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);

        }

        private Thread _Thread = null;
        private System.Timers.Timer _Timer = null;
        private System.Timers.Timer _TimerFlash = null;
        /// <summary>
        /// 1 draws the frame, 0 hides it; the flash timer flips it with XOR.
        /// </summary>
        private Int32 iToggle = 1;
        /// <summary>
        /// _lock guards the timers, bClosing and _Rect updates; _openLock serves only the Start and
        /// Window_Shown handshake.
        /// </summary>
        private readonly object _lock = new object();
        private object _openLock = new object();
        /// <summary>
        /// Once set by UnInitialize it is never cleared, so an instance cannot be initialized
        /// again.
        /// </summary>
        private bool bClosing = false;
        /// <summary>
        /// Captured on the UI thread in Window_Shown so Stop can send WM_CLOSE from other threads;
        /// zero until the form is shown.
        /// </summary>
        public IntPtr _HWnd = IntPtr.Zero;

        public TransparentForm()
        {
            InitializeComponent();

            Shown += new EventHandler(Window_Shown);
        }

        private void Window_Shown(object sender, EventArgs e)
        {
            _HWnd = this.Handle;
            // When shown, release the thread waiting for the window to be opened
            lock (_openLock)
            {
                Monitor.PulseAll(_openLock);
            }
        }

        public void Initialize(Int32 durationMS, string text, RectangleF rect, System.Drawing.Color colour)
        {
            lock (_lock)
            {
                if (bClosing)
                    return;

                // Start holds _lock until the window is shown, so WindowPosChanged and
                // UnInitialize wait for the form to appear.
                Start(text,
                       rect,
                       colour);

                _Timer = new System.Timers.Timer(durationMS);  // Close the window once the duration has elapsed
                _Timer.Elapsed += new ElapsedEventHandler(OnTimedEventClose);
                _Timer.AutoReset = true;
                _Timer.Enabled = true;

                // Only an empty text gets the blinking frame; at 500 ms per toggle it is visible
                // for half of each second.
                if (String.IsNullOrEmpty(_Text))
                {
                    _TimerFlash = new System.Timers.Timer(500);  // Toggle the border every 0.5 seconds
                    _TimerFlash.Elapsed += new ElapsedEventHandler(OnTimedEventFlash);
                    _TimerFlash.AutoReset = true;
                    _TimerFlash.Enabled = true;
                }
            }
        }

        public void UnInitialize()
        {
            try
            {
                lock (_lock)
                {
                    bClosing = true;

                    if (_Timer != null)
                    {
                        _Timer.Stop();
                        _Timer.Dispose();
                        _Timer = null;
                    }

                    if (_TimerFlash != null)
                    {
                        _TimerFlash.Stop();
                        _TimerFlash.Dispose();
                        _TimerFlash = null;
                    }

                    // Stop runs inside _lock, and SendMessage blocks until the UI thread handles
                    // WM_CLOSE, so the lock is held through the close.
                    Stop();
                }
            }
            catch
            {

            }
        }

        public void WindowPosChanged(Int32 x, Int32 y, Int32 w, Int32 h)
        {
            lock (_lock)
            {

                // Only the stored rectangle changes; nothing is invalidated, so the form moves and
                // resizes on its next paint, such as the next flash tick.
                _Rect.Y = y;
                _Rect.X = x;
                _Rect.Width = w;
                _Rect.Height = h;
            }
        }

        private void Start(string text, RectangleF rect, System.Drawing.Color colour)
        {
            _Text = text;
            _Rect = rect;
            _FontColour = colour;
            this.BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            this.Bounds = Screen.PrimaryScreen.Bounds;

            // White becomes transparent, so a white colour argument renders the frame or text
            // invisible.
            TransparencyKey = this.BackColor;
            _Thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.Run(this);
            });
            _Thread.SetApartmentState(ApartmentState.STA);

            // Wait on this thread until the new window is opened
            lock (_openLock)
            {
                // Holding _openLock before starting the thread means Window_Shown cannot pulse
                // until Monitor.Wait has released the lock, so the wake-up cannot be missed.
                _Thread.Start();
                Monitor.Wait(_openLock);
            }
        }

        private void Stop()
        {
            try
            {
                // Without a handle from Shown, closing is marshalled with Invoke; otherwise
                // WM_CLOSE is sent to the captured handle. Exceptions from either path are
                // swallowed.
                if (_HWnd == IntPtr.Zero)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        Close();
                    }));
                }
                else
                    MMInterop.SendMessage(_HWnd, /* WM_CLOSE */ 0x10, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception)
            {
            }
        }

        private void OnTimedEventFlash(Object source, ElapsedEventArgs e)
        {
            iToggle ^= 1;
            this.Invalidate();
        }

        private void OnTimedEventClose(Object source, ElapsedEventArgs e)
        {
            UnInitialize();
        }

        private void DrawStringShrink2Fit(Graphics g, string value, Font font, Brush brush, RectangleF rect, StringFormat sf)
        {
            SizeF needed = g.MeasureString(value, font, (int)rect.Width);
            if (needed.Height <= rect.Height || font.Size <= 1)
                g.DrawString(value, font, brush, rect, sf);
            else
            {
                // Scales by the square root of the height ratio, and Math.Min forces a drop of at
                // least one point so the recursion ends. E.g. 2048 points needing 8000 px in a 500
                // px box gives sqrt(0.0625) = 0.25, so 512 points next.
                float size = (float)Math.Sqrt(rect.Height / needed.Height);
                using (var f = new Font(font.FontFamily, (float)Math.Min(font.Size - 1, font.Size * size), FontStyle.Bold))
                {
                    DrawStringShrink2Fit(g, value, f, brush, rect, sf);
                }
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            System.Drawing.Graphics g = e.Graphics;

            if (String.IsNullOrEmpty(_Text))
            {
                if (iToggle == 1)
                {
                    // Only one pen
                    var iLen = Math.Min((int)(_Rect.Width / 15), (int)(_Rect.Height / 15));
                    // Pen width is a fifteenth of the smaller side and the rectangle is inset by
                    // half of it, keeping the centred stroke inside. E.g. 300x150 gives iLen 10,
                    // offset 5 and a rectangle at (5,5) sized 290x140.
                    var iOffs = (int)(iLen / 2);

                    // Create pen.
                    System.Drawing.Pen myPen = new System.Drawing.Pen(_FontColour, iLen);
                    // Create rectangle.
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(iOffs, iOffs, (int)_Rect.Width - iLen, (int)_Rect.Height - iLen);

                    // TopMost is set while moving and drawing, then cleared, so the form comes to
                    // the front without staying pinned there.
                    this.TopMost = true;
                    this.Top = (int)_Rect.Y;
                    this.Left = (int)_Rect.X;
                    this.Width = (int)_Rect.Width;
                    this.Height = (int)_Rect.Height;

                    g.DrawRectangle(myPen, rect);
                    this.TopMost = false;
                }
            }
            else
            {
                // Only one brush
                var font = new Font("Arial", 2048, FontStyle.Bold);
                var brush = new SolidBrush(_FontColour);

                StringFormat stringFormat = new StringFormat();

                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Center;

                this.TopMost = true;
                this.Top = (int)_Rect.Y;
                this.Left = (int)_Rect.X;
                this.Width = (int)_Rect.Width;
                this.Height = (int)_Rect.Height;

                var rect = new RectangleF(0, 0, _Rect.Width, _Rect.Height);
                // Drawn in client coordinates from 0,0, centred both ways, starting from a
                // 2048-point font and shrinking until the wrapped text fits the height.
                DrawStringShrink2Fit(g, _Text, font, brush, rect, stringFormat);

                this.TopMost = false;
            }

            base.OnPaint(e);
        }
    }
}
