using System;
using System.Runtime.InteropServices;
using System.Text;

using ELLEDEX.SDK;

namespace ELLEDEX.COMMON
{
  /// <summary>
  /// Hands a block of data to a decoder window as WM_COPYDATA: the message id travels in dwData and
  /// the child marker in wParam. The block is copied by the receiver before SendMessage returns.
  /// </summary>
  public static class MMSendMessage
  {
    public enum MM_WIN_TXT_FLAG : uint
    {
      MM_TITLE = 0x0409,
      MM_OSD = 0x040A,
    }

    public const uint WM_COPYDATA = 0x004A;

    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
      public IntPtr dwData;
      public int cbData;
      public IntPtr lpData;
    }

    public static IntPtr SendMessage(uint child, IntPtr hwnd, uint id, IntPtr data, int size)
    {
      if (hwnd == IntPtr.Zero)
      {
        return IntPtr.Zero;
      }
      if (Environment.OSVersion.Platform == PlatformID.Unix)
      {
        return SendToDecoderStandIn(child, hwnd, id, data);
      }
      COPYDATASTRUCT cds = new COPYDATASTRUCT { dwData = new IntPtr(id), cbData = size, lpData = data };
      IntPtr pcds = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
      try
      {
        Marshal.StructureToPtr(cds, pcds, false);
        return MMInterop.SendMessage(hwnd, WM_COPYDATA, new IntPtr(child), pcds);
      }
      catch (Exception e)
      {
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MMSendMessage 0x{0:X}: {1}", id, e.Message);
        return IntPtr.Zero;
      }
      finally
      {
        Marshal.FreeHGlobal(pcds);
      }
    }

    /// <summary>
    /// Linux: window messages don't cross processes under Mono. The decoder stand-in
    /// (stubs/app_decode_client) takes its changes as key=value lines in
    /// &lt;temp&gt;/app_decode_client.&lt;pid&gt;, hwnd being the process id here (MMProcess.GetHWND).
    /// A child session's keys are child&lt;N&gt;.&lt;key&gt;; the keys are the decoder's command-line names.
    /// </summary>
    static IntPtr SendToDecoderStandIn(uint child, IntPtr hwnd, uint id, IntPtr data)
    {
      string lines = null;
      string prefix = child == 0 ? "" : $"child{child}.";
      if (id == MMInterop.MM_WINDOW || id == MMInterop.MM_FIRST_WINDOW)
      {
        MM_WINDOW w = (MM_WINDOW)Marshal.PtrToStructure(data, typeof(MM_WINDOW));
        lines = $"{prefix}x={w.Placement.Left}\n{prefix}y={w.Placement.Top}\n{prefix}w={w.Placement.Right}\n{prefix}h={w.Placement.Bottom}\n{prefix}window={(int)w.ShowState}\n{prefix}top={(w.TopMost ? 1 : 0)}\n";
      }
      else if (child == 0 && id == MMInterop.MM_OPEN)
      {
        lines = "url=" + Marshal.PtrToStringUni(new IntPtr(data.ToInt64() + Marshal.SizeOf(typeof(MultiMedia.MM_CLIENT_OPEN)))) + "\n";
      }
      else if (id == (uint)MM_WIN_TXT_FLAG.MM_TITLE || id == (uint)MM_WIN_TXT_FLAG.MM_OSD)
      {
        lines = (id == (uint)MM_WIN_TXT_FLAG.MM_TITLE ? "title=" : "osd=") + Marshal.PtrToStringUni(data).Replace('\n', ' ') + "\n";
      }
      else if (id == MMInterop.MM_PLAY)
      {
        // The block: MM_CLIENT_PLAY, then the start and end time as zero-terminated strings.
        MultiMedia.MM_CLIENT_PLAY p = (MultiMedia.MM_CLIENT_PLAY)Marshal.PtrToStructure(data, typeof(MultiMedia.MM_CLIENT_PLAY));
        IntPtr times = new IntPtr(data.ToInt64() + Marshal.SizeOf(typeof(MultiMedia.MM_CLIENT_PLAY)));
        string start = Marshal.PtrToStringUni(times), end = Marshal.PtrToStringUni(new IntPtr(times.ToInt64() + (start.Length + 1) * 2));
        lines = $"{prefix}play=1\n{prefix}speed={(int)p.Speed}\n{prefix}reverse={p.BReverse}\n{prefix}start_time={start}\n{prefix}end_time={end}\n";
      }
      else if (id == MMInterop.MM_PAUSE)
      {
        lines = $"{prefix}play=0\n";
      }
      else if (id == MMInterop.MM_ZOOM)
      {
        MultiMedia.MM_RECT z = (MultiMedia.MM_RECT)Marshal.PtrToStructure(data, typeof(MultiMedia.MM_RECT));
        lines = $"{prefix}zl={z.Left}\n{prefix}zt={z.Top}\n{prefix}zr={z.Right}\n{prefix}zb={z.Bottom}\n";
      }
      else if (id == MMInterop.MM_DEWARP)
      {
        MultiMedia.MM_CLIENT_DEWARP d = (MultiMedia.MM_CLIENT_DEWARP)Marshal.PtrToStructure(data, typeof(MultiMedia.MM_CLIENT_DEWARP));
        lines = $"{prefix}se={d.BSessionEnabled}\n{prefix}pf={d.PanoFactor}\n{prefix}fov={d.FOV}\n{prefix}xa={d.XAngle}\n{prefix}xab={d.XAngleB}\n{prefix}ya={d.YAngle}\n{prefix}hv={d.BHorViewMode}\n"
              + $"{prefix}fovr={d.FOVRot}\n{prefix}xc={d.XCenter}\n{prefix}yc={d.YCenter}\n{prefix}ra={d.Radius}\n{prefix}hs={d.HStretch}\n";
      }
      else if (id == MMInterop.MM_SOURCE)
      {
        // Only what the flags ask for is applied.
        MultiMedia.MM_CLIENT_SOURCE c = (MultiMedia.MM_CLIENT_SOURCE)Marshal.PtrToStructure(data, typeof(MultiMedia.MM_CLIENT_SOURCE));
        lines = ((c.Flags & MultiMedia.MM_CLIENT_SOURCE_REQUEST.MM_CS_REQUEST_PARM_AR) != 0 ? $"{prefix}aspect_ratio={c.BEnforceAR}\n" : "")
              + ((c.Flags & MultiMedia.MM_CLIENT_SOURCE_REQUEST.MM_CS_REQUEST_PARM_RENDER) != 0 ? $"{prefix}render={c.BRender}\n" : "");
      }
      try
      {
        if (lines != null)
        {
          System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "app_decode_client." + hwnd), lines);
        }
      }
      catch (Exception e)
      {
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "MMSendMessage 0x{0:X}: {1}", id, e.Message);
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// Sends the window title or the on-screen text as a zero-terminated UTF-16 string.
    /// </summary>
    public static IntPtr SendWindowText(IntPtr hwnd, string text, MM_WIN_TXT_FLAG flag)
    {
      byte[] bytes = Encoding.Unicode.GetBytes((text ?? "") + "\0");
      IntPtr data = Marshal.AllocHGlobal(bytes.Length);
      try
      {
        Marshal.Copy(bytes, 0, data, bytes.Length);
        return SendMessage(0, hwnd, (uint)flag, data, bytes.Length);
      }
      finally
      {
        Marshal.FreeHGlobal(data);
      }
    }
  }
}
