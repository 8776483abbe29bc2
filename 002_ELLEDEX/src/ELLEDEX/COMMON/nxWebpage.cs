namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Web page resource of a server, placed on layouts like a camera.
    /// </summary>
    public class nxWebpage
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
    }
}
