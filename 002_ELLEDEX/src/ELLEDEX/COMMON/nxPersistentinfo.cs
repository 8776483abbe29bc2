/*
 * Persistence metadata: a dbID, an integer sequence, and a nxTimestamp whose own sequence and
 * ticks are strings.
 */
namespace ELLEDEX.COMMON
{
    public class nxPersistentinfo
    {
        public string dbID { get; set; }
        public int sequence { get; set; }
        public nxTimestamp timestamp { get; set; }
    }


    public class nxTimestamp
    {
        public string sequence { get; set; }
        public string ticks { get; set; }
    }
}
