/*
 * Holds a resource's codes, multicast address, port and IP as public fields.
 */
namespace LantaTec
{
    public class MultiCastID
    {
        public string mmResource;
        public string mmCodes;
        public string mmMultiCastAddr;
        public uint Port;
        public string IPAddr;
    }
}
