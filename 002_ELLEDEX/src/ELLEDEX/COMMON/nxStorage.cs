/*
 * Storage record with ids, url, type, backup and writing flags, and extra settings as nxAddparam
 * name/value pairs.
 */
namespace ELLEDEX.COMMON
{
    public class nxStorage
    {
        public nxAddparam[] addParams { get; set; }
        public string id { get; set; }
        public bool isBackup { get; set; }
        public string name { get; set; }
        public string parentId { get; set; }
        /// <summary>
        /// Stored as a string, so numeric comparison needs parsing first.
        /// </summary>
        public string spaceLimit { get; set; }
        public string storageType { get; set; }
        public string typeId { get; set; }
        public string url { get; set; }
        public bool usedForWriting { get; set; }
    }
}
