using System;

namespace ZalmeRex
{
    /// <summary>
    /// A valid item geometry from a videowallControl command, kept (up to five) so commands that
    /// arrive out of sequence can be replayed in order.
    /// </summary>
    public class _ItemGeometry
    {
        public string id;
        public float top;
        public float left;
        public float right;
        public float bottom;
        public UInt32 sequence;
    }

    /// <summary>
    /// A full screen (role 0) or zoom (role 1) command for one item, kept for the same replay.
    /// </summary>
    public class _ItemWindow
    {
        public string id;
        public string role;
        public UInt32 sequence;
    }

    /// <summary>
    /// A play position and play/pause state of the region's items, kept for the same replay.
    /// </summary>
    public class _ItemPlayPosition
    {
        public string position;
        public bool playing;
        public UInt32 sequence;
    }
}
