/*
 * Flat bag of system-level fields: names, versions, cloud and local ids, endpoint and status, with
 * servers and devices as string arrays.
 */
namespace ELLEDEX.COMMON
{
    public class RootSystemInfo
    {
        public string name { get; set; }
        public string customization { get; set; }
        public string version { get; set; }
        public int protoVersion { get; set; }
        public string cloudHost { get; set; }
        public string localId { get; set; }
        public string cloudId { get; set; }
        public string cloudOwnerId { get; set; }
        public string[] servers { get; set; }
        public string[] devices { get; set; }
        public string endpoint { get; set; }
        public string status { get; set; }
        /// <summary>
        /// A string rather than a number, so any time comparison has to parse it first.
        /// </summary>
        public string synchronizedTimeMs { get; set; }
    }
}
