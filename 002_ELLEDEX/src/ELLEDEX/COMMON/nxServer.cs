namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Server record of the server's full info; ZalmeRex keeps the ids (an item showing a server
    /// becomes the resource monitor).
    /// </summary>
    public class nxServer
    {
        public string id { get; set; }
    }
}
