// Stand-in for the ONVIF client package: the ONVIF schema types (tt:) that MMOnvif and MMMilestone read.
namespace Mictlanix.DotNet.Onvif.Common
{
    public enum VideoEncoding { JPEG, MPEG4, H264 }

    // tt:StreamType, sent as "RTP-Unicast" / "RTP-Multicast"
    public enum StreamType { RTPUnicast, RTPMulticast }

    public enum TransportProtocol { UDP, TCP, RTSP, HTTP }

    public class VideoResolution
    {
        public int Width;
        public int Height;
    }

    public class VideoRateControl
    {
        public int FrameRateLimit;
    }

    public class VideoEncoderConfiguration
    {
        public VideoEncoding Encoding;
        public VideoResolution Resolution;
        public VideoRateControl RateControl;
    }

    /// <summary>
    /// Only token, name and video encoder here; the ONVIF tt:Profile also carries video source,
    /// audio and PTZ configurations.
    /// </summary>
    public class Profile
    {
        public string token;
        public string Name;
        public VideoEncoderConfiguration VideoEncoderConfiguration;
    }

    public class Transport
    {
        public TransportProtocol Protocol;
    }

    public class StreamSetup
    {
        public StreamType Stream;
        public Transport Transport;
    }

    public class MediaUri
    {
        public string Uri;
    }
}
