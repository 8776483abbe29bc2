/*
 * Envelope for a set-resource transaction, shaped like the camera one: tran carries the command,
 * history, peer id, persistence info and transaction type, with one nxAllproperty under the JSON
 * key params.
 */
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    public class nxRootTransSetResource
    {
        public nxTransSetResource tran { get; set; }
    }
    

    public class nxTransSetResource
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }

        /// <summary>
        /// Maps the params key, a C# keyword, onto property.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public nxAllproperty property { get; set; }
        
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }
}
