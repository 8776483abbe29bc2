/*
 * Holds a license key string and its licenseBlock string.
 */
namespace ELLEDEX.COMMON
{
    public class nxLicense
    {
        public string key { get; set; }
        public string licenseBlock { get; set; }
    }
}
