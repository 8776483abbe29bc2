// Stand-in for the ONVIF client package: SOAP 1.2 over HTTP with a WS-Security UsernameToken
// (PasswordDigest = Base64(SHA1(nonce + created + password)), ONVIF Core spec, section 5.12).
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Mictlanix.DotNet.Onvif
{
    internal static class Soap
    {
        public static readonly XNamespace Env = "http://www.w3.org/2003/05/soap-envelope";
        public static readonly XNamespace Tds = "http://www.onvif.org/ver10/device/wsdl";
        public static readonly XNamespace Trt = "http://www.onvif.org/ver10/media/wsdl";
        public static readonly XNamespace Tt = "http://www.onvif.org/ver10/schema";
        static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        const string DigestType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
        const string Base64Type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";

        static readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        static XElement Security(string user, string pass)
        {
            byte[] nonce = RandomNumberGenerator.GetBytes(16);
            string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            byte[] created8 = Encoding.UTF8.GetBytes(created);
            byte[] pass8 = Encoding.UTF8.GetBytes(pass ?? "");
            byte[] all = new byte[nonce.Length + created8.Length + pass8.Length];
            nonce.CopyTo(all, 0);
            created8.CopyTo(all, nonce.Length);
            pass8.CopyTo(all, nonce.Length + created8.Length);
            string digest = Convert.ToBase64String(SHA1.HashData(all));
            return new XElement(Wsse + "Security", new XAttribute(Env + "mustUnderstand", "1"),
                new XElement(Wsse + "UsernameToken",
                    new XElement(Wsse + "Username", user ?? ""),
                    new XElement(Wsse + "Password", new XAttribute("Type", DigestType), digest),
                    new XElement(Wsse + "Nonce", new XAttribute("EncodingType", Base64Type), Convert.ToBase64String(nonce)),
                    new XElement(Wsu + "Created", created)));
        }

        /// <summary>
        /// Posts one request body to the service and returns the first element of the reply's body.
        /// A SOAP fault or an HTTP error throws with the fault's reason.
        /// </summary>
        public static async Task<XElement> CallAsync(string url, string action, XElement body, string user, string pass)
        {
            XElement header = new XElement(Env + "Header");
            if (!string.IsNullOrEmpty(user))
                header.Add(Security(user, pass));
            XDocument doc = new XDocument(new XElement(Env + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Env.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "tt", Tt.NamespaceName),
                header, new XElement(Env + "Body", body)));

            StringContent content = new StringContent(doc.ToString(SaveOptions.DisableFormatting), Encoding.UTF8);
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(
                "application/soap+xml; charset=utf-8; action=\"" + action + "\"");
            using (HttpResponseMessage resp = await _http.PostAsync(url, content).ConfigureAwait(false))
            {
                string text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                XElement reply = null;
                try
                {
                    reply = XDocument.Parse(text).Root?.Element(Env + "Body")?.Elements().FirstOrDefault();
                }
                catch (System.Xml.XmlException)
                {
                }
                if (reply != null && reply.Name == Env + "Fault")
                {
                    string reason = (string)reply.Element(Env + "Reason")?.Element(Env + "Text") ?? "SOAP fault";
                    // A SOAP fault throws InvalidOperationException with only the reason text
                    // here; a WCF client throws a FaultException that also carries the fault code.
                    throw new InvalidOperationException(reason);
                }
                if (!resp.IsSuccessStatusCode)
                    throw new HttpRequestException($"{(int)resp.StatusCode} {resp.ReasonPhrase}");
                if (reply == null)
                    throw new InvalidOperationException("invalid SOAP reply from " + url);
                return reply;
            }
        }
    }
}
