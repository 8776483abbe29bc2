/*
 * Runs a web view window on its own STA thread. The constructor starts the thread and waits only
 * until the thread has set up visual styles. The thread then builds a Form_bar or a Form_no_bar,
 * depending on BorderAndTitleBar, and runs its message loop. The public methods forward to
 * whichever form exists and return IntPtr.Zero, return false, or do nothing while no form exists.
 */
using System;
using System.Threading;

using System.Windows.Forms;
using MultiMedia;
using ELLEDEX.SDK;
using ELLEDEX.COMMON;


namespace ELLEDEX.WebView
{
  public class MMWebView
  {
    protected Thread _thread;
    /// <summary>
    /// Only one of fb and fnb is assigned, on the window thread, and only after its constructor
    /// finishes.
    /// </summary>
    private Form_bar fb = null;
    private Form_no_bar fnb = null;

    private MMParameters _parms = null;
    private object _openLock = new object();

    public MMWebView(MMParameters parms)
    {
      this._parms = parms;
      this._thread = new Thread(() => ThreadInternalWindow());

      this._thread.SetApartmentState(ApartmentState.STA);

      lock (this._openLock)
      {
        this._thread.Start();
        // Holding the lock across Start means the thread's pulse cannot arrive before Wait
        // releases the lock.
        Monitor.Wait(_openLock);
      }
    }

    private void ThreadInternalWindow()
    {
      try
      {
        Application.EnableVisualStyles();
        try
        {
          Application.SetCompatibleTextRenderingDefault(false);
        }
        catch (InvalidOperationException)
        {
          // Cannot be set once a window exists in this process; the current setting stays.
        }

        // The pulse comes before any form is created, so the constructor can return while fb and
        // fnb are still null.
        lock (this._openLock)
        {
          Monitor.PulseAll(_openLock);
        }

        if (_parms.Window.WindowParms.BorderAndTitleBar)
        {
          Application.Run(this.fb = new ELLEDEX.WebView.Form_bar(this._parms, WebView2_NavigationCompleted));
        }
        else
        {
          Application.Run(this.fnb = new ELLEDEX.WebView.Form_no_bar(this._parms, WebView2_NavigationCompleted));
        }
      }
      catch (Exception ex)
      {
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} WebView ThreadInternalWindow() Exception caught.", ex);
      }
    }

    public IntPtr GetHWND()
    {
      if (fb != null) return fb.GetHWND();
      else if (fnb != null) return fnb.GetHWND();
      else return IntPtr.Zero;
    }

    public bool Navigate(string url)
    {
      // Checks fnb first, unlike GetHWND; only one form ever exists, so the order does not change
      // the result.
      if (fnb != null) return fnb.Navigate(url);
      else if (fb != null) return fb.Navigate(url);
      else return false;
    }

    public void ScrollAndZoom(MM_RECT zoomParms)
    {
      try
      {
        if (fb != null) fb.ScrollAndZoom(zoomParms);
        else if (fnb != null) fnb.ScrollAndZoom(zoomParms);
      }
      catch (Exception ex)
      {
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} WebView ScrollAndZoom() Exception caught.", ex);
      }
    }

    /// <summary>
    /// After each completed navigation, injects CSS that hides the page's scrollbars while keeping
    /// the body scrollable, then reapplies the stored scroll and zoom, which ScrollAndZoomEx saves
    /// even when the browser was not yet ready.
    /// </summary>
    private void WebView2_NavigationCompleted(Object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
    {
      (sender as Microsoft.Web.WebView2.WinForms.WebView2).ExecuteScriptAsync("document.querySelector('body').style.overflow='scroll';var style=document.createElement('style');style.type='text/css';style.innerHTML='::-webkit-scrollbar{display:none}';document.getElementsByTagName('body')[0].appendChild(style)");
      this.ScrollAndZoom(this._parms.Zoom.ZoomParms);
    }

  }
}
