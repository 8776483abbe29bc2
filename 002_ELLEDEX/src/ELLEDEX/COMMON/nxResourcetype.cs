/*
 * Resource type record; parentId is an array here, and propertyTypes lists its nxPropertytype
 * definitions.
 */
namespace ELLEDEX.COMMON
{
    public class nxResourcetype
    {
        public string id { get; set; }
        public string name { get; set; }
        public string[] parentId { get; set; }
        public nxPropertytype[] propertyTypes { get; set; }
        public string vendor { get; set; }
    }

}
