/*
 * One entry pairing a resource id with a status string; nxParams holds an array.
 */
namespace ELLEDEX.COMMON
{
    public class nxResstatuslist
    {
        public string id { get; set; }
        public string status { get; set; }
    }

}
