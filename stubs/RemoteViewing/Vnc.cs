// Stand-in for the RemoteViewing VNC library (not served here), written from BBVNCServer's calls
// and the RFB protocol: the service types a VNC server takes from its host (a framebuffer source,
// a remote controller for pointer events, a remote keyboard for key events) and the types their
// members use. Only what BBVNCServer uses is here.
using System;
using System.Net;

namespace RemoteViewing.Vnc
{
    /// <summary>One captured screen: 32 bits per pixel, bytes blue, green, red, unused (top row first).</summary>
    public class VncFramebuffer
    {
        public VncFramebuffer(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
            Buffer = new byte[width * height * 4];
        }

        public string Name { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride => Width * 4;
        public byte[] Buffer { get; }
    }

    /// <summary>Gives the server the screen it shows.</summary>
    public interface IVncFramebufferSource
    {
        VncFramebuffer Capture();
    }

    /// <summary>A client's pointer: position in framebuffer pixels and the RFB button mask (1 left, 2 middle, 4 right, 8/16 wheel).</summary>
    public class PointerChangedEventArgs : EventArgs
    {
        public PointerChangedEventArgs(int x, int y, int pressedButtons)
        {
            X = x;
            Y = y;
            PressedButtons = pressedButtons;
        }

        public int X { get; }
        public int Y { get; }
        public int PressedButtons { get; }
    }

    /// <summary>A client's key: the X keysym and whether it went down or up.</summary>
    public class KeyChangedEventArgs : EventArgs
    {
        public KeyChangedEventArgs(int keysym, bool pressed)
        {
            Keysym = keysym;
            Pressed = pressed;
        }

        public int Keysym { get; }
        public bool Pressed { get; }
    }

    /// <summary>Takes the pointer events of the clients.</summary>
    public interface IVncRemoteController
    {
        void HandleTouchEvent(object sender, PointerChangedEventArgs e);
    }

    /// <summary>Takes the key events of the clients.</summary>
    public interface IVncRemoteKeyboard
    {
        void HandleKeyEvent(object sender, KeyChangedEventArgs e);
    }

    /// <summary>A VNC server the host starts and stops.</summary>
    public interface IVncServer
    {
        /// <summary>Listens on the end point.</summary>
        void Start(IPEndPoint endPoint);

        void Stop();
    }
}
