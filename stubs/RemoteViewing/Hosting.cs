// Stand-in for the RemoteViewing hosting extensions (not served here), written from BBVNCServer's
// call AddVncServer<T>(options => Port, Address, Reverse): registers the VNC server with the
// generic host, which starts it with the host and stops it with the host.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using RemoteViewing.Vnc;

namespace RemoteViewing.Hosting
{
    public class VncServerOptions
    {
        /// <summary>TCP port the server listens on.</summary>
        public int Port { get; set; } = 5900;

        /// <summary>IP address the server binds to.</summary>
        public string Address { get; set; } = "127.0.0.1";

        /// <summary>Connect out to a listening viewer instead of listening: not served, BBVNCServer sets it false.</summary>
        public bool Reverse { get; set; }
    }

    public static class VncServerServiceCollectionExtensions
    {
        public static IServiceCollection AddVncServer<T>(this IServiceCollection services, Action<VncServerOptions> configure)
            where T : class, IVncServer
        {
            services.Configure(configure);
            services.AddSingleton<IVncServer, T>();
            services.AddHostedService<VncServerHostedService>();
            return services;
        }
    }

    internal class VncServerHostedService : IHostedService
    {
        private readonly IVncServer _server;
        private readonly VncServerOptions _options;

        public VncServerHostedService(IVncServer server, IOptions<VncServerOptions> options)
        {
            _server = server;
            _options = options.Value;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _server.Start(new IPEndPoint(IPAddress.Parse(_options.Address), _options.Port));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _server.Stop();
            return Task.CompletedTask;
        }
    }
}
