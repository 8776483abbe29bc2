/*
 * Pairs a password string with a flag named isHttpDigestEnabled.
 */
namespace ELLEDEX.COMMON
{
    public class RootUserData
    {
        public bool isHttpDigestEnabled { get; set; }
        public string password { get; set; }
    }
}
