using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using MultiMedia;

namespace ELLEDEX.COMMON
{
  /// <summary>
  /// Shows a web page in its own browser window (Edge on Windows, Debian's chromium elsewhere) as an
  /// app window at the session's placement, and hands back that window.
  /// </summary>
  public class MMEdge
  {
    private MMProcess _process = null;
    private string _profileDir = null;
    private IntPtr _hWnd = IntPtr.Zero;

    static bool Windowz
    {
      get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
    }

    public mmStatus Open(string url, string user, string pass, MM_RECT placement = default(MM_RECT))
    {
      if (_process != null)
      {
        return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
      }
      if (url.StartsWith("browse:", StringComparison.OrdinalIgnoreCase))
      {
        url = url.Substring("browse:".Length);
      }
      url = MMBrowserCmd.ParseWebURLUsrPass(MMBrowserCmd.ParseWebURL(url), user, pass);

      // A profile of its own keeps this window in its own browser process.
      _profileDir = Path.Combine(Path.GetTempPath(), "mmedge-" + Guid.NewGuid().ToString("N"));
      string args = String.Format("--app=\"{0}\" --user-data-dir=\"{1}\" --no-first-run --no-default-browser-check --noerrdialogs --disable-infobars", url.Replace("\"", "%22"), _profileDir);
      if (placement.Right > 0 && placement.Bottom > 0)
      {
        // Right and Bottom are the width and height.
        args += String.Format(" --window-position={0},{1} --window-size={2},{3}", placement.Left, placement.Top, placement.Right, placement.Bottom);
      }
      if (!Windowz && Environment.UserName == "root")
      {
        args += " --no-sandbox";
      }

      _process = new MMProcess(false, ProcessWindowStyle.Normal, Windowz);
      if (!_process.Load(args, Windowz ? "msedge.exe" : "chromium", false))
      {
        _process = null;
        return mmStatus.ERROR_CANT_CREATE_WINDOW_HOST;
      }
      return mmStatus.SUCCESS;
    }

    public mmStatus Close()
    {
      if (_process == null)
      {
        return mmStatus.ERROR_COMMS_INSTANCE_INVALID;
      }
      _process.Release(true);
      _process = null;
      _hWnd = IntPtr.Zero;
      try
      {
        Thread.Sleep(500);
        Directory.Delete(_profileDir, true);
      }
      catch { }
      return mmStatus.SUCCESS;
    }

    /// <summary>
    /// The browser's top-level window; waits up to 10 s for it to appear, IntPtr.Zero if it
    /// does not.
    /// </summary>
    public IntPtr GetHWND()
    {
      if (_hWnd != IntPtr.Zero || _process == null)
      {
        return _hWnd;
      }
      if (Windowz)
      {
        return _hWnd = _process.GetHWND();
      }
      for (int i = 0; i < 50 && _hWnd == IntPtr.Zero; i++)
      {
        _hWnd = FindX11Window(_process._id);
        if (_hWnd == IntPtr.Zero)
        {
          Thread.Sleep(200);
        }
      }
      return _hWnd;
    }

    /// <summary>
    /// First visible X window owned by the process.
    /// </summary>
    static IntPtr FindX11Window(int pid)
    {
      try
      {
        ProcessStartInfo psi = new ProcessStartInfo("xdotool", String.Format("search --onlyvisible --pid {0}", pid));
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        using (Process p = Process.Start(psi))
        {
          string first = p.StandardOutput.ReadLine();
          p.WaitForExit(2000);
          long id;
          if (first != null && Int64.TryParse(first.Trim(), out id))
          {
            return new IntPtr(id);
          }
        }
      }
      catch (Exception e)
      {
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MMEdge window search: {0}", e.Message);
      }
      return IntPtr.Zero;
    }
  }
}
