/*
 * Bitrate figures for one stream: actual and suggested rates, configured and actual frame rates,
 * GOP size, channel count, resolution and a timestamp.
 */
namespace ELLEDEX.COMMON
{
    public class nxStreamBRI
    {
        public float actualBitrate { get; set; }
        public float actualFps { get; set; }
        public float averageGopSize { get; set; }
        public int bitrateFactor { get; set; }
        /// <summary>
        /// bitratePerGop, encoderIndex and timestamp are strings here, while
        /// nxStreamMS.encoderIndex is an int, so matching the two needs conversion.
        /// </summary>
        public string bitratePerGop { get; set; }
        public string encoderIndex { get; set; }
        public float fps { get; set; }
        public bool isConfigured { get; set; }
        public int numberOfChannels { get; set; }
        public float rawSuggestedBitrate { get; set; }
        public string resolution { get; set; }
        public float suggestedBitrate { get; set; }
        public string timestamp { get; set; }
    }
}
