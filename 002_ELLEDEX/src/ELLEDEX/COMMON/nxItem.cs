/*
 * Describes one item placed on a layout: its edges, rotation and zoom rectangle as floats, the
 * resource it shows, flags, and nested contrast and dewarping settings. Six playback and display
 * fields carry Newtonsoft attributes that fill them with fixed values whenever incoming JSON omits
 * them, so partial item data still gives usable state.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ELLEDEX.COMMON
{
    public class nxItem
    {
        public float bottom { get; set; }
        public nxContrastparams contrastParams { get; set; }
        public nxItemDewarp dewarpingParams { get; set; }
        public bool displayInfo { get; set; }
        public int flags { get; set; }
        public string id { get; set; }
        public float left { get; set; }
        public string resourceId { get; set; }
        public string resourcePath { get; set; }
        public float right { get; set; }
        public float rotation { get; set; }
        public float top { get; set; }
        public float zoomBottom { get; set; }
        public float zoomLeft { get; set; }
        public float zoomRight { get; set; }
        public string zoomTargetId { get; set; }
        public float zoomTop { get; set; }

        /// <summary>
        /// With Populate, Newtonsoft assigns the DefaultValue when the JSON has no such key, rather
        /// than leaving the CLR default; a missing speed becomes 1.0 rather than 0, and a missing
        /// playing becomes true rather than false. Serializing still writes these values out.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string startTime { get; set; }

        /// <summary>
        /// Changing a DefaultValue here changes what every item read without this key receives.
        /// </summary>
        [DefaultValue(1.0f)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public float speed { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool playing { get; set; }

        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int zoomed { get; set; }

        /// <summary>
        /// A plain string defaulting to empty, separate from the typed dewarpingParams object
        /// above.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string dewarpItemParams { get; set; }

        [DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool webPage { get; set; }
    }
}
