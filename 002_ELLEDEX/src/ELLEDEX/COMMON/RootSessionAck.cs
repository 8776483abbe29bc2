/*
 * Holds a session token and username beside the integers ageS and expiresInS.
 */
namespace ELLEDEX.COMMON
{
    public class RootSessionAck
    {
        public int ageS { get; set; }
        public int expiresInS { get; set; }
        public string token { get; set; }
        public string username { get; set; }
    }

}
