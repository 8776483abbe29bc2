/*
 * Property definition for a resource type, with its defaultValue kept as a string.
 */
namespace ELLEDEX.COMMON
{
    public class nxPropertytype
    {
        public string defaultValue { get; set; }
        public string name { get; set; }
        public string resourceTypeId { get; set; }
    }
}
