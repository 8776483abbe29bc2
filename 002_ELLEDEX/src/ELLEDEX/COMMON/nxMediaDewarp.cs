/*
 * Media-level dewarp settings: centre, radius, stretch and rotation floats, a viewMode string and
 * an enabled flag.
 */
namespace ELLEDEX.COMMON
{
    public class nxMediaDewarp
    {
        public bool enabled { get; set; }
        public float fovRot { get; set; }
        public float hStretch { get; set; }
        public float radius { get; set; }
        public string viewMode { get; set; }
        public float xCenter { get; set; }
        public float yCenter { get; set; }
    }
}
