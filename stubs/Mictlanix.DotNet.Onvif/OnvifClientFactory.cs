// Stand-in for the ONVIF client package: builds a media client from a device address.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mictlanix.DotNet.Onvif.Media;

namespace Mictlanix.DotNet.Onvif
{
    public static class OnvifClientFactory
    {
        /// <summary>
        /// Asks the device service at http://{host}/onvif/device_service for its media capabilities
        /// and returns an opened client of the media service it names. host is "ip" or "ip:port".
        /// Throws when the device refuses the login or names no media service.
        /// </summary>
        public static async Task<MediaClient> CreateMediaClientAsync(string host, string username, string password)
        {
            string deviceUrl = "http://" + host + "/onvif/device_service";
            XElement reply = await Soap.CallAsync(deviceUrl, Soap.Tds.NamespaceName + "/GetCapabilities",
                new XElement(Soap.Tds + "GetCapabilities", new XElement(Soap.Tds + "Category", "Media")),
                username, password).ConfigureAwait(false);
            string xaddr = (string)reply.Descendants(Soap.Tt + "Media").Elements(Soap.Tt + "XAddr").FirstOrDefault();
            if (string.IsNullOrEmpty(xaddr))
                throw new InvalidOperationException("no media service at " + deviceUrl);
            return new MediaClient(xaddr, username, password);
        }
    }
}
