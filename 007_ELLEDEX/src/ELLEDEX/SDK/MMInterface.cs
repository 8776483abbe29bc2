using ELLEDEX.COMMON;
using ELLEDEX.SDK;

namespace MultiMedia
{
  /// <summary>
  /// Ties one in-process decoder session (native API) to the window it draws in: the session's
  /// parameters and its window.
  /// </summary>
  public class MMInterface
  {
    public MMParameters Parms { get; private set; }
    public WindowParent Window { get; private set; }

    public MMInterface(MMParameters parms, WindowParent window)
    {
      Parms = parms;
      Window = window;
    }
  }
}
