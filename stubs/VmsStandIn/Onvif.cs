// VmsStandIn (stand-in server, see README): ONVIF device and media services (SOAP 1.2, WS-Security
// UsernameToken). On the main port they are the Milestone ONVIF bridge (every camera's profiles); on a
// camera's own port they are that camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        static readonly XNamespace Env = "http://www.w3.org/2003/05/soap-envelope";
        static readonly XNamespace Tds = "http://www.onvif.org/ver10/device/wsdl";
        static readonly XNamespace Trt = "http://www.onvif.org/ver10/media/wsdl";
        static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
        static readonly XNamespace Ter = "http://www.onvif.org/ver10/error";
        static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        class OnvifProfile
        {
            public string Token, Name, Uri;
            public CameraProfile Video;
        }

        /// <summary>The profiles the services on this port offer.</summary>
        List<OnvifProfile> OnvifProfiles(int localPort)
        {
            List<OnvifProfile> list = new List<OnvifProfile>();
            int camIndex = CameraPorts.IndexOf(localPort);
            if (camIndex < 0)
            {
                foreach (Camera c in List.cameras)
                    for (int i = 0; i < c.profiles.Count; i++)
                        list.Add(new OnvifProfile() { Token = c.id + "_" + i, Name = c.name + " " + c.profiles[i].name, Video = c.profiles[i],
                                                      Uri = $"rtsp://{List.name}:{List.rtspPort}/live/{c.id}/{i}" });
            }
            else
            {
                Camera c = List.cameras[camIndex];
                for (int i = 0; i < c.profiles.Count; i++)
                    list.Add(new OnvifProfile() { Token = "profile_" + i, Name = c.profiles[i].name, Video = c.profiles[i],
                                                  Uri = $"rtsp://127.0.0.1:{List.rtspPort}/{c.id}/profile{i}" });
            }
            return list;
        }

        /// <summary>Checks the UsernameToken (PasswordDigest = Base64(SHA1(nonce + created + password))).</summary>
        bool OnvifAuth(XElement header)
        {
            XElement token = header?.Element(Wsse + "Security")?.Element(Wsse + "UsernameToken");
            if (token == null || (string)token.Element(Wsse + "Username") != List.user)
                return false;
            XElement pass = token.Element(Wsse + "Password");
            if (pass == null)
                return false;
            if (((string)pass.Attribute("Type") ?? "").EndsWith("#PasswordText"))
                return (string)pass == List.password;
            byte[] nonce = Convert.FromBase64String((string)token.Element(Wsse + "Nonce") ?? "");
            byte[] rest = Encoding.UTF8.GetBytes(((string)token.Element(Wsu + "Created") ?? "") + List.password);
            string digest = Convert.ToBase64String(SHA1.HashData(nonce.Concat(rest).ToArray()));
            return digest == (string)pass;
        }

        static IResult Soap(object body, int status = 200)
        {
            XDocument doc = new XDocument(new XElement(Env + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Env.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "tds", Tds.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "trt", Trt.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "tt", Tt.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "ter", Ter.NamespaceName),
                new XElement(Env + "Body", body)));
            return Results.Text(doc.ToString(SaveOptions.DisableFormatting), "application/soap+xml; charset=utf-8", Encoding.UTF8, status);
        }

        static IResult Fault(string subcode, string text)
        {
            return Soap(new XElement(Env + "Fault",
                new XElement(Env + "Code", new XElement(Env + "Value", "s:Sender"),
                    new XElement(Env + "Subcode", new XElement(Env + "Value", "ter:" + subcode))),
                new XElement(Env + "Reason", new XElement(Env + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), text))), 400);
        }

        IResult OnvifCall(HttpContext ctx, XDocument req)
        {
            XElement op = req.Root?.Element(Env + "Body")?.Elements().FirstOrDefault();
            if (op == null)
                return Fault("InvalidArgVal", "No request");
            if (!OnvifAuth(req.Root.Element(Env + "Header")))
                return Fault("NotAuthorized", "Sender not Authorized");
            List<OnvifProfile> profiles = OnvifProfiles(ctx.Connection.LocalPort);
            if (op.Name == Tds + "GetCapabilities")
                return Soap(new XElement(Tds + "GetCapabilitiesResponse", new XElement(Tds + "Capabilities",
                    new XElement(Tt + "Media",
                        new XElement(Tt + "XAddr", "http://" + ctx.Request.Host + "/onvif/media_service"),
                        new XElement(Tt + "StreamingCapabilities",
                            new XElement(Tt + "RTPMulticast", false), new XElement(Tt + "RTP_TCP", true), new XElement(Tt + "RTP_RTSP_TCP", true))))));
            if (op.Name == Trt + "GetProfiles")
                return Soap(new XElement(Trt + "GetProfilesResponse", profiles.Select(p =>
                    new XElement(Trt + "Profiles", new XAttribute("token", p.Token), new XAttribute("fixed", true),
                        new XElement(Tt + "Name", p.Name),
                        new XElement(Tt + "VideoEncoderConfiguration", new XAttribute("token", "vec_" + p.Token),
                            new XElement(Tt + "Name", p.Name), new XElement(Tt + "UseCount", 1),
                            new XElement(Tt + "Encoding", p.Video.encoding),
                            new XElement(Tt + "Resolution", new XElement(Tt + "Width", p.Video.width), new XElement(Tt + "Height", p.Video.height)),
                            new XElement(Tt + "Quality", 5),
                            new XElement(Tt + "RateControl", new XElement(Tt + "FrameRateLimit", p.Video.fps),
                                new XElement(Tt + "EncodingInterval", 1), new XElement(Tt + "BitrateLimit", 4096)))))));
            if (op.Name == Trt + "GetStreamUri")
            {
                OnvifProfile p = profiles.FirstOrDefault(x => x.Token == (string)op.Element(Trt + "ProfileToken"));
                if (p == null)
                    return Fault("NoProfile", "No such profile");
                return Soap(new XElement(Trt + "GetStreamUriResponse", new XElement(Trt + "MediaUri",
                    new XElement(Tt + "Uri", p.Uri), new XElement(Tt + "InvalidAfterConnect", false),
                    new XElement(Tt + "InvalidAfterReboot", false), new XElement(Tt + "Timeout", "PT0S"))));
            }
            return Fault("ActionNotSupported", op.Name.LocalName + " is not supported");
        }

        void MapOnvif(WebApplication app)
        {
            foreach (string path in new[] { "/onvif/device_service", "/onvif/media_service" })
                app.MapPost(path, async (HttpContext ctx) =>
                {
                    XDocument req;
                    try
                    {
                        req = XDocument.Parse(await Body(ctx));
                    }
                    catch (System.Xml.XmlException e)
                    {
                        return Fault("WellFormed", e.Message);
                    }
                    return OnvifCall(ctx, req);
                });
        }
    }
}
