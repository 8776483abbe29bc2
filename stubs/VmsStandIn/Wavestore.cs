// VmsStandIn (stand-in server, see README): Wavestore's camera list (HTTP, text: "NNNNN name" lines, CRLF).
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        void MapWavestore(WebApplication app)
        {
            app.MapGet("/simple/Cameras", (HttpContext ctx) =>
            {
                if (!BasicAuth(ctx))
                    return Results.Empty;
                return Results.Text(string.Concat(List.cameras.Select(c => c.number.ToString("D5") + " " + c.name + "\r\n")), "text/plain; charset=utf-8");
            });
        }
    }
}
