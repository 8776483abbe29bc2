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
