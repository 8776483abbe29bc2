/*
 * Contrast settings: float black and white levels, an integer gamma and an enabled flag.
 */
namespace ELLEDEX.COMMON
{
    public class nxContrastparams
    {
        public float blackLevel { get; set; }
        public bool enabled { get; set; }
        public int gamma { get; set; }
        public float whiteLevel { get; set; }
    }
}
