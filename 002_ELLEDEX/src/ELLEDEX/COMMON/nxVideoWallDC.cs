/*
 * Json.NET data classes for a message whose tran holds an nxVideoWallDC703 under "params". That
 * object in turn nests an nxVWDCCmd under its own "params" key, so the JSON has one params object
 * inside another.
 */
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    //********
    public class VideoWallDC
    {
        public nxTran703 tran { get; set; }
    }
    //********
    public class nxTran703
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        [JsonProperty(PropertyName = "params")]
        public nxVideoWallDC703 videowalldc { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxVideoWallDC703
    {
        public string instanceGuid { get; set; }
        public int operation { get; set; }
        /// <summary>
        /// This key and the tran's "params" belong to different objects, so they do not clash. In
        /// nxVWDCCmd, rotation and speed are floats, while sequence and the other fields are
        /// strings.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public nxVWDCCmd cmd { get; set; }
        public string videowallGuid { get; set; }
    }

    //********
    public class nxVWDCCmd
    {
        public string pcUuid { get; set; }
        public string role { get; set; }
        public string sequence { get; set; }
        public string uuid { get; set; }

        public string resource { get; set; }
        public string value { get; set; }
        public string geometry { get; set; }
        public float rotation { get; set; }
        public string zoomRect { get; set; }
        public string position { get; set; }
        public float speed { get; set; }
    }
}
