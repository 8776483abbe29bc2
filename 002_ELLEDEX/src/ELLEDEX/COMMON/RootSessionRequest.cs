/*
 * A username and password for a session request, plus a setCookie flag.
 */
namespace ELLEDEX.COMMON
{
    public class RootSessionRequest
    {
        public string username { get; set; }
        public string password { get; set; }
        public bool setCookie { get; set; }
    }
}
