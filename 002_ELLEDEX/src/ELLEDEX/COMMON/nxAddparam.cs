/*
 * One name/value string pair; nxStorage.addParams carries an array of these.
 */
namespace ELLEDEX.COMMON
{
    public class nxAddparam
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
