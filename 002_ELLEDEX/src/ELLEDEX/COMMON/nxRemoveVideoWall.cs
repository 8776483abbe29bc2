/*
 * Json.NET data classes for a message made of a single tran object. Its "params" member holds only
 * an id string, next to the command, peerID, transactionType, history and persistent info fields.
 */
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    //********
    public class nxRemoveVideoWall
    {
        public nxRemoveVideoWallTran tran { get; set; }
    }

    //********
    public class nxRemoveVideoWallTran
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        [JsonProperty(PropertyName = "params")]
        public nxIdentification id { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxIdentification
    {
        public string id { get; set; }
    }
}
