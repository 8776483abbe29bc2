/*
 * Envelope for a camera transaction. The root's tran holds the command, history attributes, peer
 * id, persistence info and transaction type, with the camera itself stored under the JSON key
 * params.
 */
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    public class nxRootCamera
    {
        public nxTranCamera tran { get; set; }
    }
    public class nxTranCamera
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }

        /// <summary>
        /// params is a C# keyword, so this attribute maps that JSON key onto camera.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public nxCamera camera { get; set; }
        
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

}
