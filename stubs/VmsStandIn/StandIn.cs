// VmsStandIn (stand-in server, see README): one Kestrel host on 127.0.0.1. The main port answers every
// server kind (each in its own file: Axis.cs, Digifort.cs, Genetec.cs, Nx.cs, Wavestore.cs, and the
// Milestone ONVIF bridge in Onvif.cs) over HTTP and HTTPS alike; each camera also has a port of its own
// with its ONVIF device and media services, and WsDiscovery.cs answers probes on UDP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace VmsStandIn
{
    public sealed partial class StandIn : IAsyncDisposable
    {
        public CameraList List { get; }
        /// <summary>The port of every server kind (HTTP and HTTPS on the same port).</summary>
        public int Port { get; private set; }
        /// <summary>The UDP port WS-Discovery probes are answered on.</summary>
        public int UdpPort { get; private set; }
        /// <summary>Each camera's own ONVIF port, in list order.</summary>
        public List<int> CameraPorts { get; } = new List<int>();
        /// <summary>The certificate made at start, served over HTTPS.</summary>
        public X509Certificate2 Certificate { get; private set; }

        WebApplication _app;

        /// <summary>Cancelled when the host stops (Ctrl-C, SIGTERM).</summary>
        public CancellationToken Stopping => _app.Lifetime.ApplicationStopping;

        StandIn(CameraList list)
        {
            List = list;
            for (int i = 0; i < list.cameras.Count; i++)
                if (list.cameras[i].number == 0)
                    list.cameras[i].number = 10001 + i;
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts the servers; a port of 0 takes a free one.</summary>
        public static async Task<StandIn> StartAsync(CameraList list, int port = 0, int udpPort = 0)
        {
            StandIn s = new StandIn(list);
            s.Port = port != 0 ? port : FreePort();
            foreach (Camera cam in list.cameras)
                s.CameraPorts.Add(FreePort());

            var cert = s.Certificate = Tls.SelfSigned();
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, s.Port, l => Tls.HttpOrHttps(l, cert));
                foreach (int p in s.CameraPorts)
                    k.Listen(IPAddress.Loopback, p);
            });
            WebApplication app = builder.Build();
            // Some clients write doubled slashes into the path ("//WebSdk//entity//basic//x").
            app.Use((ctx, next) =>
            {
                string path = ctx.Request.Path.Value ?? "";
                while (path.Contains("//"))
                    path = path.Replace("//", "/");
                ctx.Request.Path = path;
                return next(ctx);
            });
            app.UseRouting();
            s.MapAxis(app);
            s.MapDigifort(app);
            s.MapGenetec(app);
            s.MapNx(app);
            s.MapWavestore(app);
            s.MapOnvif(app);
            s.MapNxBus(app);
            await app.StartAsync();
            s._app = app;
            s.UdpPort = s.StartDiscovery(udpPort);
            return s;
        }

        /// <summary>The Nx WebSocket buses (ZalmeRex), in a file of their own.</summary>
        partial void MapNxBus(WebApplication app);

        public async ValueTask DisposeAsync()
        {
            StopDiscovery();
            if (_app != null)
                await _app.DisposeAsync();
        }

        /// <summary>
        /// Checks HTTP Basic credentials against the list's login (or the given password; userFilter
        /// may trim the user name first); on failure sets the 401 challenge and returns false.
        /// </summary>
        internal bool BasicAuth(HttpContext ctx, Func<string, string> userFilter = null, string password = null)
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon > 0)
                {
                    string user = pair.Substring(0, colon);
                    if (userFilter != null)
                        user = userFilter(user);
                    if (user == List.user && pair.Substring(colon + 1) == (password ?? List.password))
                        return true;
                }
            }
            ctx.Response.StatusCode = 401;
            ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"VmsStandIn\"";
            return false;
        }

        internal static IResult Json(object o, int status = 200)
        {
            return Results.Text(JsonConvert.SerializeObject(o), "application/json; charset=utf-8", Encoding.UTF8, status);
        }

        internal static async Task<string> Body(HttpContext ctx)
        {
            using (StreamReader r = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                return await r.ReadToEndAsync();
        }
    }
}
