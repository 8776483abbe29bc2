// Stand-in for the native decoder app_decode_client, a video renderer that can't be had here.
// The display layer (MMCommsExternal) starts it with the command line ParmsToCmdlne builds:
//   -url=<escaped url> -x= -y= -w= -h= [-window=<SHOWSTATE>] [-top] ... (other keys are taken and ignored)
// It opens a borderless window at that place and shows the URL (without credentials), what it was
// told to do with the picture (playing or paused, speed, zoom rectangle, dewarp, aspect ratio and
// render flags) and the OSD text. It decodes nothing. Later changes arrive as lines key=value (url,
// osd, title, x, y, w, h, window, top; play, speed, reverse, start_time, end_time; zl, zt, zr, zb;
// se, hv and the other dewarp keys; aspect_ratio, render) in the file
// <temp>/app_decode_client.<process id>, read whenever it changes.
// Keys child<N>.<key> place window N of the decoder (a child session showing the same source);
// child<N>.close=1 ends it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AppDecodeClient
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                string a = arg.TrimStart('-');
                int eq = a.IndexOf('=');
                keys[eq < 0 ? a : a.Substring(0, eq)] = eq < 0 ? "1" : a.Substring(eq + 1).Trim('"');
            }
            if (keys.ContainsKey("url"))
            {
                keys["url"] = Uri.UnescapeDataString(keys["url"]);
            }
            Application.EnableVisualStyles();
            // The message loop runs without a main form: Mono's loop for a main form kept hidden runs no timer.
            DecoderWindow window = new DecoderWindow(keys);
            window.FormClosed += (s, e) => Application.ExitThread();
            window.Show();
            Application.Run();
        }
    }

    internal class DecoderWindow : Form
    {
        private readonly string _updateFile = Path.Combine(Path.GetTempPath(), "app_decode_client." + System.Diagnostics.Process.GetCurrentProcess().Id);
        private readonly Timer _poll = new Timer { Interval = 250 };
        private DateTime _updateTime = DateTime.MinValue;
        private string _url = "";
        private string _osd = "";
        private bool _hidden;
        private readonly Dictionary<string, string> _state = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly string[] _speeds = { "0.25", "0.5", "x1", "x2", "x4", "x16", "x32" };      // -speed 1..7
        private static readonly string[] _views = { "wall", "ceiling", "desk" };                           // dewarp hv 0..2
        private readonly Dictionary<string, DecoderWindow> _children = new Dictionary<string, DecoderWindow>();

        public DecoderWindow(Dictionary<string, string> keys, bool main = true)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            BackColor = Color.Black;
            ForeColor = Color.White;
            Font = new Font(FontFamily.GenericSansSerif, 12f);
            DoubleBuffered = true;
            Apply(keys);
            if (main)
            {
                _poll.Tick += (s, e) => ReadUpdates();
                _poll.Start();
                FormClosed += (s, e) => File.Delete(_updateFile);
            }
        }

        private void Apply(Dictionary<string, string> keys)
        {
            string v;
            if (keys.TryGetValue("url", out v))
            {
                _url = Regex.Replace(v, "://[^/@]*@", "://");
            }
            if (keys.TryGetValue("osd", out v))
            {
                _osd = v;
            }
            Text = keys.TryGetValue("title", out v) ? v : "app_decode_client " + _url;
            Rectangle place = Bounds;
            place = new Rectangle(Number(keys, "x", place.X), Number(keys, "y", place.Y), Number(keys, "w", place.Width), Number(keys, "h", place.Height));
            if (place.Width > 0 && place.Height > 0)
            {
                Bounds = place;
            }
            if (keys.TryGetValue("top", out v))
            {
                TopMost = v != "0";
            }
            if (keys.TryGetValue("window", out v))
            {
                // SHOWSTATE: 0 minimize, 1 maximize, 2 restore, 3 show, 4 hide.
                WindowState = v == "0" ? FormWindowState.Minimized : v == "1" ? FormWindowState.Maximized : FormWindowState.Normal;
                _hidden = v == "4";
                Visible = !_hidden;
            }
            foreach (KeyValuePair<string, string> key in keys)
            {
                _state[key.Key] = key.Value;
            }
            Invalidate();
            foreach (IGrouping<string, KeyValuePair<string, string>> child in keys.Where(k => k.Key.StartsWith("child") && k.Key.Contains(".")).GroupBy(k => k.Key.Substring(0, k.Key.IndexOf('.'))))
            {
                Dictionary<string, string> childKeys = child.ToDictionary(k => k.Key.Substring(child.Key.Length + 1), k => k.Value, StringComparer.OrdinalIgnoreCase);
                childKeys["url"] = _url;
                DecoderWindow window;
                _children.TryGetValue(child.Key, out window);
                if (childKeys.ContainsKey("close"))
                {
                    if (window != null && !window.IsDisposed) window.Close();
                }
                else if (window == null)
                {
                    window = new DecoderWindow(childKeys, false);
                    window.Show();
                }
                else if (!window.IsDisposed)
                {
                    window.Apply(childKeys);
                }
                _children[child.Key] = window;
            }
        }

        /// <summary>A hidden window stays hidden when it is shown.</summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value && !_hidden);
        }

        /// <summary>What the decoder was told to do with the picture, one line.</summary>
        private string Status()
        {
            string v;
            int n;
            List<string> status = new List<string>();
            status.Add(State("play") == "0" ? "paused" : "playing " + (int.TryParse(State("speed"), out n) && n >= 1 && n <= _speeds.Length ? _speeds[n - 1] : State("speed")) + (State("reverse") == "1" ? " reverse" : ""));
            if (State("start_time") != "" || State("end_time") != "") status.Add($"time {State("start_time")}..{State("end_time")}");
            if (_state.ContainsKey("zl")) status.Add($"zoom {State("zl")},{State("zt")} {State("zr")},{State("zb")}");
            if (_state.TryGetValue("se", out v)) status.Add(v == "1" ? "dewarp " + (int.TryParse(State("hv"), out n) && n >= 0 && n < _views.Length ? _views[n] : State("hv")) : "dewarp off");
            if (State("aspect_ratio") == "0") status.Add("aspect ratio off");
            if (State("render") == "0") status.Add("render off");
            return string.Join(", ", status);
        }

        private string State(string key)
        {
            string v;
            return _state.TryGetValue(key, out v) ? v : "";
        }

        private static int Number(Dictionary<string, string> keys, string key, int current)
        {
            string v;
            int n;
            return keys.TryGetValue(key, out v) && int.TryParse(v, out n) ? n : current;
        }

        private void ReadUpdates()
        {
            try
            {
                // A file older than this process was left by an ended one with the same id (the start
                // time read from /proc may be up to a second late, hence the margin).
                if (!File.Exists(_updateFile) || File.GetLastWriteTimeUtc(_updateFile) == _updateTime || File.GetLastWriteTime(_updateFile) < System.Diagnostics.Process.GetCurrentProcess().StartTime.AddSeconds(-2))
                {
                    return;
                }
                _updateTime = File.GetLastWriteTimeUtc(_updateFile);
                Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in File.ReadAllLines(_updateFile))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        keys[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                    }
                }
                Apply(keys);
            }
            catch (IOException)
            {
                // Being written: read on the next tick.
                _updateTime = DateTime.MinValue;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen frame = new Pen(Color.DimGray))
            {
                e.Graphics.DrawRectangle(frame, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
            TextRenderer.DrawText(e.Graphics, _url + "\n" + Status(), Font, new Rectangle(6, 6, ClientSize.Width - 12, ClientSize.Height / 2), ForeColor, TextFormatFlags.WordBreak);
            TextRenderer.DrawText(e.Graphics, _osd, Font, new Rectangle(6, 6, ClientSize.Width - 12, ClientSize.Height - 12), Color.Yellow, TextFormatFlags.Bottom | TextFormatFlags.WordBreak);
        }
    }
}
