namespace ELLEDEX.COMMON
{
    /// <summary>
    /// User-set attributes of a camera: its name, dual-stream switch and dewarping (a JSON string).
    /// </summary>
    public class nxCamerauserAttribute
    {
        public string cameraId { get; set; }
        public string cameraName { get; set; }
        public bool disableDualStreaming { get; set; }
        public string dewarpingParams { get; set; }
    }
}
