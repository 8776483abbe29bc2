/*
 * Json.NET data classes for two header-plus-tran messages that share nxHeaderWeb and differ only
 * in their "params" payload: nxTranWeb1501 carries an nxWebpage, while nxTranWeb1502 carries just
 * an id through nxID.
 */
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    //********
    public class nxUpdateWebPage
    {
        public nxHeaderWeb header { get; set; }
        public nxTranWeb1501 tran { get; set; }
    }

    //********
    public class nxRemoveWebPage
    {
        public nxHeaderWeb header { get; set; }
        public nxTranWeb1502 tran { get; set; }
    }

    //********
    public class nxHeaderWeb
    {
        public int distance { get; set; }
        public object[] dstPeers { get; set; }
        public string flags { get; set; }
        public string[] processedPeers { get; set; }
        public string sender { get; set; }
        public string senderRuntimeID { get; set; }
        public int sequence { get; set; }
    }

    //********
    public class nxTranWeb1501
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        /// <summary>
        /// The attribute makes Json.NET read and write this property under the key "params", so the
        /// C# name never appears in the JSON. Renaming the property leaves the wire format
        /// unchanged, but changing the key alters it.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public nxWebpage webpage { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxTranWeb1502
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        [JsonProperty(PropertyName = "params")]
        public nxID webid { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxID
    {
        public string id { get; set; }
    }
}
