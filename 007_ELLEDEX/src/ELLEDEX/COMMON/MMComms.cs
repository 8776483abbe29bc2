/*
 * Declares the abstract contract for a media playback backend. Each operation takes the shared
 * MMParameters and returns an mmStatus. Open also registers the handler that receives comms
 * events. An event carries its kind, a string ID and an untyped reserved value.
 */
using System;

using MultiMedia;
using ELLEDEX.SDK;
using ELLEDEX.COMMON;
using ELLEDEX.WebView;

namespace ELLEDEX.COMMON
{
  public abstract class MMComms
  {
    /// <summary>
    /// Signature of the callback that is passed to Open.
    /// </summary>
    public delegate void HandleEventFunc(object sender, MMGeneralCommsEventArgs e);
    /// <summary>
    /// Distinct bit values: 1 for an unexpected exit and 2 for end of media.
    /// </summary>
    public enum MM_EVENT_COMMS
    {
      MM_UNEXPECTED_EXIT = 0x000001,
      MM_MEDIA_EOF = 0x000002
    }

    public class MMGeneralCommsEventArgs : EventArgs
    {
      public MM_EVENT_COMMS CommsEvent { get; set; }
      public String ID { get; set; }
      public Object Reserved { get; set; }
    }

    public abstract IntPtr Alive();

    public abstract mmStatus Open(MMParameters parms, HandleEventFunc handler);
    public abstract mmStatus UpdateWindow(MMParameters parms, Boolean bfirstChild);
    public abstract mmStatus Close(MMParameters parms);
    public abstract mmStatus Play(MMParameters parms);
    public abstract mmStatus Pause(MMParameters parms);
    public abstract mmStatus Release();
    public abstract mmStatus UpdateOpen(MMParameters parms);
    public abstract mmStatus UpdateDewarp(MMParameters parms);
    public abstract mmStatus UpdateTitleText(String text);
    public abstract mmStatus UpdateOSDText(String text);
    public abstract mmStatus UpdateSource(MMParameters parms);
    public abstract mmStatus UpdateZoom(MMParameters parms);
    public abstract mmStatus UpdateAudio(MMParameters parms);

  }

}
