/*
 * Wraps one path string and nothing else.
 */
namespace ELLEDEX.COMMON
{
    public class nxResourceDirectory
    {
        public string path { get; set; }
    }
}
