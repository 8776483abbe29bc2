using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ELLEDEX.COMMON;
using LantaTec;

namespace AltaTec
{
    // WS-Discovery of the ONVIF cameras on the LAN: a Probe for network video transmitters, and the
    // ProbeMatches that answer it kept as ONVIFDevice (Address "ip[:port]" of the device service,
    // Mfr from the "name" scope, Model from the "hardware" scope).
    public static class MMDiscovery
    {
        private static readonly object _syncLock = new object();
        /// <summary>
        /// Replaced as a whole and never changed in place, so a copy taken under the lock is always
        /// one probe's complete result.
        /// </summary>
        private static List<ONVIFDevice> _devices = new List<ONVIFDevice>();

        private static readonly XNamespace SOAP_ENV = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace WS_ADDR = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private static readonly XNamespace WS_DISC = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        /// <summary>
        /// The standard WS-Discovery multicast group and UDP port; a configured broadcast target is
        /// also sent to on this port.
        /// </summary>
        private static readonly IPAddress WSD_MULTICAST = IPAddress.Parse("239.255.255.250");
        private const int WSD_PORT = 3702;

        // The probe goes to the LAN broadcast target when the setting names one (MM_CFG_TXT_2), else to
        // the WS-Discovery multicast group.
        private static IPEndPoint Target()
        {
            IPAddress addr = Program._broadcastAddr.Equals(IPAddress.Broadcast) ? WSD_MULTICAST : Program._broadcastAddr;
            return new IPEndPoint(addr, WSD_PORT);
        }

        // Probes for secs seconds, then the devices that answered replace the known list. With bWait
        // false the probe runs in the background and this returns at once.
        public static void Rebuid(int secs, bool bWait)
        {
            // Overlapping calls each probe on their own socket, and whichever finishes last sets
            // the list.
            Task t = Task.Run(() => Build(secs));
            if (bWait)
                t.Wait();
        }

        // A copy of the devices the last probe found
        public static List<ONVIFDevice> GetDevices()
        {
            lock (_syncLock)
            {
                return new List<ONVIFDevice>(_devices);
            }
        }

        private static string Probe(string messageID)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                   "<e:Envelope xmlns:e=\"" + SOAP_ENV + "\" xmlns:w=\"" + WS_ADDR + "\" xmlns:d=\"" + WS_DISC + "\" " +
                   "xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">" +
                   "<e:Header><w:MessageID>" + messageID + "</w:MessageID>" +
                   "<w:To e:mustUnderstand=\"true\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</w:To>" +
                   "<w:Action e:mustUnderstand=\"true\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</w:Action></e:Header>" +
                   "<e:Body><d:Probe><d:Types>dn:NetworkVideoTransmitter</d:Types></d:Probe></e:Body></e:Envelope>";
        }

        private static void Build(int secs)
        {
            List<ONVIFDevice> found = new List<ONVIFDevice>();
            try
            {
                IPEndPoint target = Target();
                // A fresh ID per probe; replies are matched to it by RelatesTo, so answers to
                // other probes on the LAN are ignored.
                string messageID = "uuid:" + Guid.NewGuid().ToString();
                // Port 0 takes an ephemeral port, and the devices answer to it. A loopback target
                // needs a loopback-bound socket for the send to reach it.
                IPAddress local = IPAddress.IsLoopback(target.Address) ? IPAddress.Loopback : IPAddress.Any;
                using (UdpClient udp = new UdpClient(new IPEndPoint(local, 0)))
                using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(secs)))
                {
                    // Without this, sending to a broadcast address throws a SocketException.
                    udp.EnableBroadcast = true;
                    byte[] probe = Encoding.UTF8.GetBytes(Probe(messageID));
                    // One datagram, no resend: a device whose probe or reply is lost is missing
                    // until the next rebuild.
                    udp.Send(probe, probe.Length, target);
                    while (!cts.IsCancellationRequested)
                    {
                        UdpReceiveResult reply;
                        try
                        {
                            // Cancellation, and any socket error, surface through Result as an
                            // AggregateException and end the loop. This blocks the pool thread for
                            // up to secs seconds.
                            reply = udp.ReceiveAsync(cts.Token).AsTask().Result;
                        }
                        catch (AggregateException)
                        {
                            break;  // the time is up
                        }
                        ONVIFDevice device = ProbeMatch(reply.Buffer, messageID);
                        // A device can answer more than once, for example once per interface; only
                        // the first reply per address is kept.
                        if (device != null && !found.Any(x => x.Address == device.Address))
                        {
                            found.Add(device);
                            MMDebug.ConsoleWriteLineDbg((int)MM_DEBUG_LABEL.MM_DEBUG_THREAD_XML, ConsoleColor.Black,
                                                        "ONVIF Discovery " + device.Address + " " + device.Mfr + " " + device.Model);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg((int)MM_DEBUG_LABEL.MM_DEBUG_THREAD_XML, ConsoleColor.Black,
                                            "ONVIF Discovery Exception " + e.Message);
            }

            // Runs after an exception too, so a failed probe leaves an empty or partial list
            // rather than the previous one.
            lock (_syncLock)
            {
                _devices = found;
            }
        }

        // A ProbeMatches answering our probe gives its first http device service address; null otherwise
        private static ONVIFDevice ProbeMatch(byte[] datagram, string messageID)
        {
            try
            {
                XElement env = XDocument.Parse(Encoding.UTF8.GetString(datagram)).Root;
                // A datagram without a matching RelatesTo, including one that is not a
                // WS-Discovery reply, is dropped.
                if ((string)env.Element(SOAP_ENV + "Header")?.Element(WS_ADDR + "RelatesTo") != messageID)
                    return null;
                // Only the first ProbeMatch is read, so a reply listing several matches yields one
                // device.
                XElement match = env.Element(SOAP_ENV + "Body")?.Element(WS_DISC + "ProbeMatches")?.Element(WS_DISC + "ProbeMatch");
                if (match == null)
                    return null;
                // XAddrs is a space-separated list; https addresses are skipped and the first http
                // one wins.
                string xaddr = ((string)match.Element(WS_DISC + "XAddrs") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                               .FirstOrDefault(x => x.StartsWith("http://", StringComparison.OrdinalIgnoreCase));
                if (xaddr == null)
                    return null;
                Uri uri = new Uri(xaddr);
                ONVIFDevice device = new ONVIFDevice();
                // The default http port is left off, so a device on port 80 is stored as the bare
                // host and one on 8080 as "host:8080".
                device.Address = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
                foreach (string scope in ((string)match.Element(WS_DISC + "Scopes") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Scope values are percent-encoded, for example a name ending in Cam%201 gives
                    // "Cam 1". A later scope of the same kind overwrites an earlier one, and a
                    // missing one leaves the field null.
                    if (scope.StartsWith("onvif://www.onvif.org/name/", StringComparison.OrdinalIgnoreCase))
                        device.Mfr = Uri.UnescapeDataString(scope.Substring("onvif://www.onvif.org/name/".Length));
                    else if (scope.StartsWith("onvif://www.onvif.org/hardware/", StringComparison.OrdinalIgnoreCase))
                        device.Model = Uri.UnescapeDataString(scope.Substring("onvif://www.onvif.org/hardware/".Length));
                }
                return device;
            }
            catch (Exception)
            {
                // Malformed XML or an unparsable address drops just this datagram, not the probe.
                return null;
            }
        }
    }
}
