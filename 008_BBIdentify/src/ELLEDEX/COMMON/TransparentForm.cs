/*
 * Shows a borderless overlay whose white background is made transparent, drawing either centred
 * text shrunk to fit or a coloured rectangle outline inside a given screen rectangle. Initialize
 * stores the settings, starts the form's message loop on its own thread and arms a timer that,
 * after the duration, calls UnInitialize. UnInitialize disposes the timers, closes the form on its
 * own thread and waits for that thread to end. When there is no text, a second timer flips a
 * toggle every 500 ms so the outline flashes. OnPaint reads the stored rectangle on every repaint
 * to place and size the window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Timers;

namespace ELLEDEX.COMMON
{
    public class TransparentForm : Form
    {
        private string _Text;
        private RectangleF _Rect;
        private Thread _Thread;
        private System.Timers.Timer _Timer;
        private System.Timers.Timer _TimerFlash;
        private Color _FontColour;
        private readonly object _lock = new object();
        /// <summary>
        /// The flash timer toggles this between 1 and 0, and the box is drawn only while it is 1.
        /// </summary>
        private int iToggle = 1;

        public TransparentForm()
        {
            InitializeComponent();
        }

        public void Initialize(int durationMS, string text, RectangleF rect, Color colour)
        {
            lock (_lock)
            {
                Start(text, rect, colour);

                // Create a timer that closes the form after the given duration.
                _Timer = new System.Timers.Timer(durationMS);

                // Hook up the Elapsed event for the timer. 
                _Timer.Elapsed += OnTimedEventClose;
                // Elapsed runs on a thread-pool thread and calls UnInitialize, which stops and
                // disposes this timer.
                _Timer.AutoReset = true;
                _Timer.Enabled = true;

                // redraw box at 500ms intervals
                if (String.IsNullOrEmpty(_Text))
                {
                    // Only the text-less box flashes: with 500 ms ticks and the toggle, it shows
                    // for half a second and hides for half a second.
                    _TimerFlash = new System.Timers.Timer(500);
                    _TimerFlash.Elapsed += OnTimedEventFlash;
                    _TimerFlash.AutoReset = true;
                    _TimerFlash.Enabled = true;
                }
            }
        }


        public void UnInitialize()
        {
            lock (_lock)
            {
                if (_Timer != null)
                {

                    _Timer.Stop();
                    _Timer.Dispose();
                }

                if (_TimerFlash != null)
                {
                    _TimerFlash.Stop();
                    _TimerFlash.Dispose();
                }

                Stop();
            }
        }

        /// <summary>
        /// New values take effect only on the next paint, where OnPaint moves and sizes the form to
        /// _Rect.
        /// </summary>
        public void WindowPosChanged(int x, int y, int w, int h)
        {
            lock (_lock)
            {
                _Rect.Y = y;
                _Rect.X = x;
                _Rect.Width = w;
                _Rect.Height = h;
            }
        }

        private void Start(string text, RectangleF rect, Color colour)
        {
            _Text = text;
            _Rect = rect;
            _FontColour = colour;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.None;
            // The form first covers the whole primary screen, and OnPaint later moves and shrinks
            // it to _Rect. The transparency key makes every white pixel see-through, so only
            // non-white drawing shows.
            Bounds = Screen.PrimaryScreen.Bounds;
            TransparencyKey = BackColor;

            // Application.Run gives the form its own message loop on a new STA thread, leaving the
            // caller's thread free; Stop ends this loop and joins the thread.
            _Thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.Run(this);
            });
            _Thread.SetApartmentState(ApartmentState.STA);
            _Thread.Start();
        }

        private void Stop()
        {
            if (!IsDisposed)
            {
                // Close must run on the form's own thread, so Invoke marshals it there; closing
                // ends Application.Run so that Join can return.
                Invoke((MethodInvoker)(Close));
                _Thread.Join();
            }
        }

        private void OnTimedEventFlash(Object source, ElapsedEventArgs e)
        {
            iToggle ^= 1;
            Invalidate();
        }

        private void OnTimedEventClose(Object source, ElapsedEventArgs e)
        {
            UnInitialize();
        }

        private void DrawStringShrink2Fit(Graphics g, string value, Font font, Brush brush, RectangleF rect, StringFormat sf)
        {
            SizeF stringSize = g.MeasureString(value, font, (int)rect.Width);

            if (stringSize.Height > rect.Height && font.Size > 1)
            {

                // The height of wrapped text grows roughly with the square of font size, hence the
                // square root; e.g. a measured 4000 against a 250-high rectangle gives 0.25,
                // taking a 2048-point font to 512. The Min with size minus one forces a drop of at
                // least one point, so the recursion ends by 1 point at the latest.
                float reductionRatio = (float)Math.Sqrt(rect.Height / stringSize.Height);

                //Creates new font with decreased size
                using (Font smallerFont = new Font(font.FontFamily, Math.Min(font.Size - 1, font.Size * reductionRatio), FontStyle.Bold))
                {
                    //Calls this draw Func again with new smaller font size (recursion)
                    DrawStringShrink2Fit(g, value, smallerFont, brush, rect, sf);
                }
            }
            else
            {
                // Draws string in rectangle
                g.DrawString(value, font, brush, rect, sf);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (String.IsNullOrEmpty(_Text))
            {

                if (iToggle == 1)
                {
                    // Pen width is a fifteenth of the shorter side, and the rectangle is inset by
                    // half of it because the pen strokes centred on the edge; e.g. 300x150 gives
                    // width 10, rectangle (5,5,290,140), with the stroke reaching the form edges.
                    int width = (int)Math.Min(_Rect.Width / 15, _Rect.Height / 15);
                    int bounds = width / 2;

                    Pen pen = new Pen(_FontColour, width);
                    Rectangle rectangle = new Rectangle(bounds, bounds, (int)_Rect.Width - width, (int)_Rect.Height - width);

                    // Setting TopMost and then clearing it brings the form to the front on each
                    // paint without leaving it always on top. Position and size are reapplied from
                    // _Rect here.
                    TopMost = true;
                    Top = (int)_Rect.Y;
                    Left = (int)_Rect.X;
                    Width = (int)_Rect.Width;
                    Height = (int)_Rect.Height;

                    g.DrawRectangle(pen, rectangle);
                    TopMost = false;
                }
            }
            else
            {
                // The font starts at a nominal 2048 points, and DrawStringShrink2Fit reduces it
                // until the wrapped text fits the form's height.
                Font fontNominal = new Font("Arial", 2048, FontStyle.Bold);
                Brush brush = new SolidBrush(_FontColour);
                StringFormat sf = new StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;

                TopMost = true;
                Top = (int)_Rect.Y;
                Left = (int)_Rect.X;
                Width = (int)_Rect.Width;
                Height = (int)_Rect.Height;

                RectangleF rectangle = new RectangleF(0, 0, _Rect.Width, _Rect.Height);

                DrawStringShrink2Fit(g, _Text, fontNominal, brush, rectangle, sf);
                TopMost = false;
            }

            base.OnPaint(e);
        }

        private void InitializeComponent()
        {
            // 
            // _TransparentForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "_TransparentForm";
            this.ShowIcon = false;

        }
    }
}
