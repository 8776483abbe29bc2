/*
 * A name/value string pair bound to one resource by resourceId.
 */
namespace ELLEDEX.COMMON
{
    public class nxAllproperty
    {
        public string name { get; set; }
        public string resourceId { get; set; }
        public string value { get; set; }
    }
}
