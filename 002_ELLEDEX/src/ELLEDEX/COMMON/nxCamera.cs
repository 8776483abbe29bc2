namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Camera record of a server's full info and camera transactions.
    /// </summary>
    public class nxCamera
    {
        public string id { get; set; }
        public string physicalId { get; set; }
        public string name { get; set; }
        public string url { get; set; }
    }
}
