/*
 * Three plain property bags that nest as RootInfo, then Info, then Osinfo. RootInfo puts error,
 * errorId and errorString beside a reply payload. Info describes one server: identity, naming,
 * cloud and system ids, port, protocol version, remote addresses, flags and an operating-system
 * block. None of the types has logic or initializers, so any reference or array property stays
 * null until it is set or read from data.
 */
namespace ELLEDEX.COMMON
{
    public class RootInfo
    {
        public string error { get; set; }
        public string errorId { get; set; }
        public string errorString { get; set; }
        /// <summary>
        /// The payload sits beside the error strings, so a caller can check error before reading
        /// reply.
        /// </summary>
        public Info reply { get; set; }
    }
    public class Info
    {
        public string brand { get; set; }
        public string cloudHost { get; set; }
        public string cloudSystemId { get; set; }
        public string customization { get; set; }
        public bool ecDbReadOnly { get; set; }
        public string hwPlatform { get; set; }
        public string id { get; set; }
        public string localSystemId { get; set; }
        public string name { get; set; }
        public Osinfo osInfo { get; set; }
        public int port { get; set; }
        public int protoVersion { get; set; }
        public string realm { get; set; }
        public string[] remoteAddresses { get; set; }
        public string runtimeId { get; set; }
        public string serverFlags { get; set; }
        public bool sslAllowed { get; set; }
        /// <summary>
        /// Held as a string rather than a number, so any time arithmetic has to parse it first.
        /// </summary>
        public string synchronizedTimeMs { get; set; }
        public string systemName { get; set; }
        public string type { get; set; }
        public string version { get; set; }
    }

    public class Osinfo
    {
        public string platform { get; set; }
        public string variant { get; set; }
        public string variantVersion { get; set; }
    }

}
