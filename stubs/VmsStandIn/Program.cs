// VmsStandIn (stand-in server, see README): started by hand or by tests.
//   VmsStandIn <camera-list.json> [--port N] [--udp N] [--cert FILE]
// --port: the port of every server kind, HTTP and HTTPS (default: a free one); --udp: the WS-Discovery
// port (default 3702); --cert: writes the certificate made at start (PEM) to FILE, for the run to trust
// (README). Prints the ports, then serves until stopped (Ctrl-C).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VmsStandIn
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: VmsStandIn <camera-list.json> [--port N] [--udp N] [--cert FILE]");
                return 2;
            }
            int port = 0, udp = 3702;
            string certFile = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--udp")
                    udp = int.Parse(args[i + 1]);
                else if (args[i] == "--cert")
                    certFile = args[i + 1];
            }
            CameraList list = CameraList.Load(args[0]);
            await using (StandIn s = await StandIn.StartAsync(list, port, udp))
            {
                if (certFile != null)
                    System.IO.File.WriteAllText(certFile, s.Certificate.ExportCertificatePem());
                Console.WriteLine($"VmsStandIn: servers on 127.0.0.1:{s.Port} (http and https), WS-Discovery on udp 127.0.0.1:{s.UdpPort}");
                for (int i = 0; i < list.cameras.Count; i++)
                    Console.WriteLine($"VmsStandIn: ONVIF camera '{list.cameras[i].name}' on 127.0.0.1:{s.CameraPorts[i]}");
                Console.Out.Flush();
                // The host stops on Ctrl-C or SIGTERM.
                try
                {
                    await Task.Delay(Timeout.Infinite, s.Stopping);
                }
                catch (TaskCanceledException)
                {
                }
            }
            return 0;
        }
    }
}
