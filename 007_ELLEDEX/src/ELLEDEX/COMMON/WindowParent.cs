using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ELLEDEX.SDK;
using MultiMedia;

namespace ELLEDEX.COMMON
{
  /// <summary>
  /// Borderless window an in-process decoder session draws in. It takes the window, title and
  /// on-screen text messages MMSendMessage sends, and shows the session status the decoder
  /// reports until the watchdog clears it.
  /// </summary>
  public class WindowParent : Form
  {
    private IntPtr _hWnd = IntPtr.Zero;
    private MMInterface _interface = null;
    private string _status = "";
    private string _osd = "";
    public System.Timers.Timer _watchDog;

    public WindowParent(int argb)
    {
      this.FormBorderStyle = FormBorderStyle.None;
      this.StartPosition = FormStartPosition.Manual;
      this.ShowInTaskbar = false;
      // Alpha is forced to 255 because a Form throws on a transparent BackColor.
      this.BackColor = Color.FromArgb(255, Color.FromArgb(argb));
      this.ForeColor = Color.WhiteSmoke;
      // Kept so other threads can read the handle without touching Handle off the UI thread.
      this.HandleCreated += (s, e) => { _hWnd = this.Handle; };
      // One-shot: once started, it fires once after 7 s and clears the status. SynchronizingObject
      // runs Elapsed on the UI thread.
      _watchDog = new System.Timers.Timer(7000);
      _watchDog.AutoReset = false;
      _watchDog.SynchronizingObject = this;
      _watchDog.Elapsed += (s, e) => LockPaintSessionStatus("");
    }

    /// <summary>
    /// Waits up to 5 s for the window to be created.
    /// </summary>
    public IntPtr GetHWND()
    {
      // 50 tries × 100 ms = 5 s; IntPtr.Zero is returned if the window never got a handle.
      for (int retry = 0; _hWnd == IntPtr.Zero && retry < 50; retry++)
      {
        System.Threading.Thread.Sleep(100);
      }
      return _hWnd;
    }

    public void SetInterface(MMInterface mmInterface)
    {
      _interface = mmInterface;
      _osd = mmInterface.Parms.OSD ?? "";
    }

    public void LockPaintSessionStatus(string status)
    {
      lock (this)
      {
        _status = status ?? "";
      }
      // Before the handle exists BeginInvoke would throw, so the status is only stored and shows
      // at the first paint.
      if (this.IsHandleCreated)
      {
        // BeginInvoke, so a decoder thread never waits on the UI thread.
        this.BeginInvoke(new MethodInvoker(this.Invalidate));
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      if (_interface != null)
      {
        ApplyWindow(_interface.Parms.Window.WindowParms);
      }
    }

    /// <summary>
    /// Right and Bottom of the placement are the width and height.
    /// </summary>
    private void ApplyWindow(MM_WINDOW window)
    {
      this.Bounds = new Rectangle(window.Placement.Left, window.Placement.Top, window.Placement.Right, window.Placement.Bottom);
      this.TopMost = window.TopMost;
      switch (window.ShowState)
      {
        // Returns before Show so the window stays hidden.
        case SHOWSTATE.HIDE:
          this.Hide();
          return;
        case SHOWSTATE.MINIMIZE:
          this.WindowState = FormWindowState.Minimized;
          break;
        case SHOWSTATE.MAXIMIZE:
          this.WindowState = FormWindowState.Maximized;
          break;
        default:
          this.WindowState = FormWindowState.Normal;
          break;
      }
      this.Show();
    }

    protected override void WndProc(ref Message m)
    {
      if (m.Msg == (int)MMSendMessage.WM_COPYDATA && m.LParam != IntPtr.Zero)
      {
        // The sender's data is valid only while this message is handled, so the structure and
        // strings are copied out at once.
        MMSendMessage.COPYDATASTRUCT cds = (MMSendMessage.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(MMSendMessage.COPYDATASTRUCT));
        switch ((uint)cds.dwData.ToInt64())
        {
          case (uint)MM_WIN_COMM.MM_UPDATE_WINDOWFIRST:
          case (uint)MM_WIN_COMM.MM_UPDATE_WINDOWOTHERS:
            ApplyWindow((MM_WINDOW)Marshal.PtrToStructure(cds.lpData, typeof(MM_WINDOW)));
            break;
          case (uint)MMSendMessage.MM_WIN_TXT_FLAG.MM_TITLE:
            this.Text = Marshal.PtrToStringUni(cds.lpData);
            break;
          case (uint)MMSendMessage.MM_WIN_TXT_FLAG.MM_OSD:
            _osd = Marshal.PtrToStringUni(cds.lpData);
            this.Invalidate();
            break;
        }
        // Any WM_COPYDATA is answered 1 and kept from the base WndProc, including tags not listed.
        m.Result = new IntPtr(1);
        return;
      }
      base.WndProc(ref m);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      string status;
      lock (this)
      {
        status = _status;
      }
      using (Brush brush = new SolidBrush(this.ForeColor))
      {
        // The OSD comes first, and the status follows on its own line only when it is set.
        e.Graphics.DrawString(_osd + (status.Length > 0 ? Environment.NewLine + status : ""), this.Font, brush, 0, 0);
      }
    }
  }
}
