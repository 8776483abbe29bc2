// Stand-in for the ONVIF client package: the ONVIF media service (trt:) calls MMOnvif and MMMilestone make.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mictlanix.DotNet.Onvif.Common;

namespace Mictlanix.DotNet.Onvif.Media
{
    public class GetProfilesResponse
    {
        public Profile[] Profiles;
    }

    public class MediaClient
    {
        readonly string _url, _user, _pass;

        public CommunicationState State { get; private set; }

        internal MediaClient(string url, string user, string pass)
        {
            _url = url;
            _user = user;
            _pass = pass;
            State = CommunicationState.Opened;
        }

        Task<XElement> CallAsync(string op, XElement body)
        {
            if (State != CommunicationState.Opened)
                throw new InvalidOperationException("media client is " + State);
            return Soap.CallAsync(_url, Soap.Trt.NamespaceName + "/" + op, body, _user, _pass);
        }

        static int Int(XElement e, string name)
        {
            // A missing or unparsable value gives 0 in this stub; the generated WCF client's XML
            // deserializer throws on a malformed integer.
            int.TryParse((string)e?.Element(Soap.Tt + name), out int v);
            return v;
        }

        public async Task<GetProfilesResponse> GetProfilesAsync()
        {
            XElement reply = await CallAsync("GetProfiles", new XElement(Soap.Trt + "GetProfiles")).ConfigureAwait(false);
            List<Profile> profiles = new List<Profile>();
            foreach (XElement p in reply.Elements(Soap.Trt + "Profiles"))
            {
                Profile profile = new Profile() { token = (string)p.Attribute("token"), Name = (string)p.Element(Soap.Tt + "Name") };
                XElement vec = p.Element(Soap.Tt + "VideoEncoderConfiguration");
                if (vec != null)
                {
                    VideoEncoderConfiguration conf = new VideoEncoderConfiguration();
                    if (Enum.TryParse((string)vec.Element(Soap.Tt + "Encoding"), out VideoEncoding enc))
                        conf.Encoding = enc;
                    XElement res = vec.Element(Soap.Tt + "Resolution");
                    if (res != null)
                        conf.Resolution = new VideoResolution() { Width = Int(res, "Width"), Height = Int(res, "Height") };
                    XElement rate = vec.Element(Soap.Tt + "RateControl");
                    if (rate != null)
                        conf.RateControl = new VideoRateControl() { FrameRateLimit = Int(rate, "FrameRateLimit") };
                    profile.VideoEncoderConfiguration = conf;
                }
                profiles.Add(profile);
            }
            return new GetProfilesResponse() { Profiles = profiles.ToArray() };
        }

        public async Task<MediaUri> GetStreamUriAsync(StreamSetup setup, string profileToken)
        {
            XElement body = new XElement(Soap.Trt + "GetStreamUri",
                new XElement(Soap.Trt + "StreamSetup",
                    new XElement(Soap.Tt + "Stream", setup.Stream == StreamType.RTPMulticast ? "RTP-Multicast" : "RTP-Unicast"),
                    new XElement(Soap.Tt + "Transport", new XElement(Soap.Tt + "Protocol", (setup.Transport?.Protocol ?? TransportProtocol.RTSP).ToString()))),
                new XElement(Soap.Trt + "ProfileToken", profileToken));
            XElement reply = await CallAsync("GetStreamUri", body).ConfigureAwait(false);
            XElement uri = reply.Element(Soap.Trt + "MediaUri");
            return uri == null ? null : new MediaUri() { Uri = (string)uri.Element(Soap.Tt + "Uri") };
        }

        public Task CloseAsync()
        {
            State = CommunicationState.Closed;
            return Task.CompletedTask;
        }
    }
}
