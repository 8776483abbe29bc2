/*
 * Json.NET data classes for several messages, either header plus tran or tran only, and for the
 * video wall structure they carry. Each nxTran class repeats the same envelope (command,
 * historyAttributes, peerID, persistentInfo, transactionType) and differs only in the type mapped
 * to the "params" key. nxVideowall is the largest payload, holding lists of nxSnap items and
 * nxScreen entries. nxHistoryattributes, declared at the end, is the history type referenced by
 * every tran class in these files.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELLEDEX.COMMON
{
    //********
    public class nxSaveVideoWall
    {
        public nxHeader701 header { get; set; }
        public nxTran701 tran { get; set; }
    }

    //********
    public class nxHeader701
    {
        public int distance { get; set; }
        /// <summary>
        /// Unlike nxLayoutHeader and nxHeaderCamAttribtes310, nxHeader701 has no flags member, so
        /// this class does not carry that key. Lists and arrays serialize to the same JSON arrays.
        /// </summary>
        public List<object> dstPeers { get; set; }
        public List<string> processedPeers { get; set; }
        public string sender { get; set; }
        public string senderRuntimeID { get; set; }
        public int sequence { get; set; }
    }

    //********
    public class nxTran701
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        [JsonProperty(PropertyName = "params")]
        public nxVideowall videowall { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxSaveLayout
    {
        public nxLayoutHeader header { get; set; }
        public nxTran601 tran { get; set; }
    }

    //********
    public class nxLayoutHeader
    {
        public int distance { get; set; }
        public List<object> dstPeers { get; set; }
        public string flags { get; set; }
        public List<string> processedPeers { get; set; }
        public string sender { get; set; }
        public string senderRuntimeID { get; set; }
        public int sequence { get; set; }
    }

    //********
    public class nxTran601
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        [JsonProperty(PropertyName = "params")]
        public nxLayout layout { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class RemoveLayout
    {
        public nxLayoutHeader header { get; set; }
        public nxTran603 tran { get; set; }
    }

    //********
    public class nxTran603
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        /// <summary>
        /// nxID, declared with the web page classes, gives this "params" a single id string.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public nxID layoutid { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxSaveFullInfo
    {
        public nxTran206 tran { get; set; }
    }

    //********
    public class nxTran206
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        /// <summary>
        /// The leading underscore belongs only to the C# name; the attribute fixes the JSON key as
        /// "params".
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public nxParams _params { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxRootCamAttribtes310
    {
        public nxHeaderCamAttribtes310 header { get; set; }
        public nxTranCamAttribtes310 tran { get; set; }
    }

    //********
    public class nxHeaderCamAttribtes310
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
    public class nxTranCamAttribtes310
    {
        public string command { get; set; }
        public nxHistoryattributes historyAttributes { get; set; }
        [JsonProperty(PropertyName = "params")]
        public nxCamerauserAttribute attributes { get; set; }
        public string peerID { get; set; }
        public nxPersistentinfo persistentInfo { get; set; }
        public string transactionType { get; set; }
    }

    //********
    public class nxVideowall
    {
        public bool autorun { get; set; }
        public string id { get; set; }
        /// <summary>
        /// items and screens deserialize into typed nxSnap and nxScreen objects. matrices is
        /// List&lt;object&gt;, so Json.NET fills it with untyped values (JObject for objects) that
        /// must be inspected as JSON tokens.
        /// </summary>
        public List<nxSnap> items { get; set; }
        public List<object> matrices { get; set; }
        public string name { get; set; }
        public string parentId { get; set; }
        public List<nxScreen> screens { get; set; }
        public bool timeline { get; set; }
        public string typeId { get; set; }
        public string url { get; set; }
    }
    //********
    public class nxSnap
    {
        public string guid { get; set; }
        public string layoutGuid { get; set; }
        public string name { get; set; }
        public string pcGuid { get; set; }
        public int snapBottom { get; set; }
        public int snapLeft { get; set; }
        public int snapRight { get; set; }
        public int snapTop { get; set; }
    }

    //********
    public class nxScreen
    {
        /// <summary>
        /// nxScreen stores two rectangles as left, top, width and height, one in desktop
        /// coordinates and one in layout coordinates, plus pcGuid and pcIndex. nxSnap instead
        /// stores four edges, and both classes carry a pcGuid string.
        /// </summary>
        public int desktopHeight { get; set; }
        public int desktopLeft { get; set; }
        public int desktopTop { get; set; }
        public int desktopWidth { get; set; }
        public int layoutHeight { get; set; }
        public int layoutLeft { get; set; }
        public int layoutTop { get; set; }
        public int layoutWidth { get; set; }
        public string pcGuid { get; set; }
        public int pcIndex { get; set; }
    }

    public class nxHistoryattributes
    {
        public string author { get; set; }
    }
}
