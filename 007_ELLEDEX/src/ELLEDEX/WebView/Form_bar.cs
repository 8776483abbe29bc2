/*
 * Hosts a WebView2 browser beneath a one-line address bar, in a borderless window configured from
 * MMParameters. Creating the handle records the HWND and applies the configured placement. Showing
 * the window applies the hide or topmost setting, then starts WebView2 with a cache folder under
 * local application data and opens the configured URL. Navigate and ScrollAndZoom may be called
 * from any thread and are marshalled to the form's thread; neither touches the page until
 * CoreWebView2 exists.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Web.WebView2.Core;

using MultiMedia;
using ELLEDEX.SDK;
using ELLEDEX.COMMON;

namespace ELLEDEX.WebView
{
  public partial class Form_bar : Form
  {
    /// <summary>
    /// Set on the UI thread when the handle is created, and read by GetHWND from other threads.
    /// </summary>
    private IntPtr _HWnd = IntPtr.Zero;
    private readonly string _cacheFolderPath;
    private MMParameters _parms = null;

    public Form_bar(MMParameters parms, System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs> NavigationCompleted)
    {
      this._parms = parms;
      InitializeComponent();
      // The owner's handler; in MMWebView it reapplies scroll and zoom after each page load.
      webView21.NavigationCompleted += NavigationCompleted; 
      this.Resize += Form_Resize;
      this.HandleCreated += Window_Handle;
      this.Shown += Window_Shown;
      // WebView2 user data folder; Form_no_bar builds the same path.
      _cacheFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "app_web_view");
    }

    private void Window_Shown(object sender, EventArgs e)
    {
      if (this._parms.Window.WindowParms.ShowState == SHOWSTATE.HIDE)
      {
        this.Hide();
      }
      else
      {
        if (!this._parms.Window.WindowParms.TopMost)
        {
          this.TopMost = false;
          this.BringToFront();
        }
        else
        {
          this.TopMost = true;
          this.BringToFront();
        }
      }

      // Runs after the show state has been applied, so WebView2 starts even when the window is
      // hidden.
      InitializeAsync();
    }

    public bool Navigate(string url)
    {
      // Invoke blocks the calling thread until the delegate has run on the UI thread.
      if (this.InvokeRequired)
      {
        // this is worker thread
        MethodInvoker action = delegate
        {
          if (this.webView21 != null && this.webView21.CoreWebView2 != null)
          {
            // The address bar shows the normalised URL without credentials; only the URL that is
            // navigated has the user name and password inserted.
            this.addressBar.Text = ELLEDEX.COMMON.MMBrowserCmd.ParseWebURL(url);
            this.webView21.CoreWebView2.Navigate(ELLEDEX.COMMON.MMBrowserCmd.ParseWebURLUsrPass(this.addressBar.Text, this._parms.Open.UserName, this._parms.Open.PassWord));
          }
        };
        this.Invoke(action);
      }
      else
      {   // this is UI thread
        if (this.webView21 != null && this.webView21.CoreWebView2 != null)
        {
          this.addressBar.Text = ELLEDEX.COMMON.MMBrowserCmd.ParseWebURL(url);
          this.webView21.CoreWebView2.Navigate(ELLEDEX.COMMON.MMBrowserCmd.ParseWebURLUsrPass(this.addressBar.Text, this._parms.Open.UserName, this._parms.Open.PassWord));
        }
      }
      // Returns true even when the browser is not ready and nothing was navigated.
      return true;
    }

    private async void InitializeAsync()
    {
      try
      {
        // Both steps are awaited, so CoreWebView2 is non-null before this first Navigate.
        CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, _cacheFolderPath);
        await webView21.EnsureCoreWebView2Async(env);

        this.Navigate(this._parms.Open.URL);
      }
      catch (Exception ex)
      {
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} WebView InitializeAsync() Exception caught.", ex);
      }
      
    }

    private void Form_Resize(object sender, EventArgs e)
    {
      // Keeps the browser filling the client area below its offset of 20 under the address bar,
      // and stretches the address bar to the right edge.
      webView21.Size = ClientSize - new Size(webView21.Location);
      addressBar.Width = ClientSize.Width - addressBar.Left;
    }


    private void Window_Handle(object sender, EventArgs e)
    {
      _HWnd = this.Handle;
      // May get overriden by the master form for partitioned playout
      SetDesktopBounds(_parms.Window.WindowParms.Placement.Left, _parms.Window.WindowParms.Placement.Top,
                                       _parms.Window.WindowParms.Placement.Right, _parms.Window.WindowParms.Placement.Bottom);
    }

    private void AddrBarKeyUp(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.KeyCode == Keys.Return)
        {
          // Only the Return key navigates; Navigate normalises the typed text.
          Navigate(addressBar.Text);
          e.Handled = true;
        }
      }
      catch { }
    }

    public void ScrollAndZoom(MM_RECT zoomParms)
    {
      if (this.InvokeRequired)
      {
        // ScrollAndZoomEx is async void, so Invoke returns at its first await, not after the page
        // has scrolled.
        this.Invoke(new MethodInvoker(() => ScrollAndZoomEx(zoomParms)));
      }
      else
      {
        ScrollAndZoomEx(zoomParms);
      }
    }

    /// <summary>
    /// Left and Top are percentages of the page's scroll width and height, applied only when they
    /// are in 1..99 and treated as 0 otherwise; Right encodes the zoom.
    /// </summary>
    private async void ScrollAndZoomEx(MM_RECT zoomParms)
    {
      // Stored before the readiness check, so a later NavigationCompleted can reapply it once a
      // page exists.
      _parms.Zoom.ZoomParms = zoomParms;

      if (this.webView21 == null || this.webView21.CoreWebView2 == null) return;
      // Shift up and down using scroll
      int xcoord = 0; int ycoord = 0;
      float zoom = 1.0F;

      if (zoomParms.Left > 0 && zoomParms.Left < 100)
      {
        string x = await this.webView21.ExecuteScriptAsync("document.body.scrollWidth");
        int width = 0;
        if (ELLEDEX.COMMON.MMJsonHelper.ParseInt(x, ref width))
        {
          // Left 25 on a page 2000 wide scrolls to x 500.
          xcoord = (int)((float)(zoomParms.Left) / (float)100.0 * (float)width);
        }
      }
      if (zoomParms.Top > 0 && zoomParms.Top < 100)
      {
        string y = await this.webView21.ExecuteScriptAsync("document.body.scrollHeight");
        int height = 0;
        if (ELLEDEX.COMMON.MMJsonHelper.ParseInt(y, ref height))
        {
          ycoord = (int)((float)(zoomParms.Top) / (float)100.0 * (float)height);
        }
      }
      await this.webView21.ExecuteScriptAsync(String.Format("window.scroll({0},{1})", xcoord, ycoord));

      // A Right below 50 gives Right/100 + 0.1, so 30 gives 0.4, and 80 gives (80-50)/10 = 3; the
      // values 50 to 59 and anything outside 1..99 keep 1.0.
      if (zoomParms.Right > 0 && zoomParms.Right < 100 && zoomParms.Right != 50)
      {
        if (zoomParms.Right < 50)
        {
          zoom = zoomParms.Right / (float)100.0;
          zoom += (float)0.10;
        }
        if (zoomParms.Right > 59)
        {
          zoom = (zoomParms.Right - 50) / 10;
        }
      }
      // The invariant culture keeps a dot as the decimal separator, so the script receives 0.4
      // whatever the system culture.
      await this.webView21.ExecuteScriptAsync(String.Format("document.querySelector('body').style.zoom ={0}", String.Format(CultureInfo.InvariantCulture, "{0:0.0}", zoom)));
    }

    public IntPtr GetHWND()
    {

      if (_HWnd == IntPtr.Zero)
      {
        // Polls every 100 ms for up to 50 tries, about five seconds, and returns IntPtr.Zero if
        // the handle still does not exist.
        const int retries = 50;
        int retry = 0;
        // We need to sleep until window is created;
        for (; retry < retries; retry++)
        {
          if (_HWnd != IntPtr.Zero) break;
          System.Threading.Thread.Sleep(100);
        }
      }
      return _HWnd;
    }


    protected override void Dispose(bool disposing)
    {
      // Exceptions thrown during disposal are swallowed.
      try
      {
        if (disposing && (components != null))
        {
          components.Dispose();
        }
        base.Dispose(disposing);
      }
      catch { }
    }

  }
}
