/*
 * Float view angles, field of view and pano factor plus an enabled flag; nxItem carries one as
 * dewarpingParams.
 */
namespace ELLEDEX.COMMON
{
    public class nxItemDewarp
    {
        public bool enabled { get; set; }
        public float fov { get; set; }
        public float panoFactor { get; set; }
        public float xAngle { get; set; }
        public float yAngle { get; set; }

        public float xAngleB { get; set; }
    }

}
