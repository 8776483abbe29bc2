// VmsStandIn (stand-in server, see README): WS-Discovery (SOAP over UDP) answers: a Probe for ONVIF
// video transmitters gets one ProbeMatches per camera, naming the camera's device service, its maker
// (scope "name") and model (scope "hardware"), sent back to the prober.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        static readonly XNamespace Wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        static readonly XNamespace Wsd = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        static readonly XNamespace Dn = "http://www.onvif.org/ver10/network/wsdl";

        UdpClient _udp;

        int StartDiscovery(int udpPort)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            Task.Run(DiscoveryLoop);
            return ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
        }

        void StopDiscovery()
        {
            _udp?.Dispose();
            _udp = null;
        }

        async Task DiscoveryLoop()
        {
            UdpClient udp = _udp;
            while (true)
            {
                UdpReceiveResult got;
                try
                {
                    got = await udp.ReceiveAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (_udp == null)
                        return;
                    continue;
                }
                try
                {
                    XElement env = XDocument.Parse(Encoding.UTF8.GetString(got.Buffer)).Root;
                    XElement probe = env?.Element(Env + "Body")?.Element(Wsd + "Probe");
                    if (probe == null)
                        continue;
                    string types = (string)probe.Element(Wsd + "Types") ?? "";
                    if (types != "" && !types.Contains("NetworkVideoTransmitter"))
                        continue;
                    string relatesTo = (string)env.Element(Env + "Header")?.Element(Wsa + "MessageID") ?? "";
                    for (int i = 0; i < List.cameras.Count; i++)
                    {
                        byte[] reply = Encoding.UTF8.GetBytes(ProbeMatch(List.cameras[i], CameraPorts[i], relatesTo));
                        await udp.SendAsync(reply, reply.Length, got.RemoteEndPoint);
                    }
                }
                catch (Exception e) when (e is System.Xml.XmlException || e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }

        static string ProbeMatch(Camera cam, int port, string relatesTo)
        {
            string scopes = "onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/Profile/Streaming" +
                            " onvif://www.onvif.org/name/" + Uri.EscapeDataString(cam.mfr ?? "") +
                            " onvif://www.onvif.org/hardware/" + Uri.EscapeDataString(cam.model ?? "");
            XDocument doc = new XDocument(new XElement(Env + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Env.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "a", Wsa.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "d", Wsd.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "dn", Dn.NamespaceName),
                new XElement(Env + "Header",
                    new XElement(Wsa + "MessageID", "uuid:" + Guid.NewGuid()),
                    new XElement(Wsa + "RelatesTo", relatesTo),
                    new XElement(Wsa + "To", "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous"),
                    new XElement(Wsa + "Action", "http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches")),
                new XElement(Env + "Body", new XElement(Wsd + "ProbeMatches", new XElement(Wsd + "ProbeMatch",
                    new XElement(Wsa + "EndpointReference", new XElement(Wsa + "Address", "urn:uuid:" + cam.id)),
                    new XElement(Wsd + "Types", "dn:NetworkVideoTransmitter"),
                    new XElement(Wsd + "Scopes", scopes),
                    new XElement(Wsd + "XAddrs", $"http://127.0.0.1:{port}/onvif/device_service"),
                    new XElement(Wsd + "MetadataVersion", 1))))));
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
