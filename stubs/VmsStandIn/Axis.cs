// VmsStandIn (stand-in server, see README): Axis Camera Station's system and camera list (HTTPS, JSON).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        // VideoEncoding numbers: 1 h264, 2 mjpeg, 4 mpeg4
        static int AxisEncoding(string encoding)
        {
            switch ((encoding ?? "").ToUpperInvariant())
            {
                case "JPEG": return 2;
                case "MPEG4": return 4;
                default: return 1;
            }
        }

        void MapAxis(WebApplication app)
        {
            app.MapGet("/Acs/Api/SystemFacade/GetSystem", (HttpContext ctx) =>
            {
                if (!BasicAuth(ctx))
                    return Results.Empty;
                return Json(new { Id = "VmsStandIn", Name = List.name, ServerDisplayVersion = "5.0", TimeZone = "UTC",
                                  Hardware = new { ModelName = "VmsStandIn", Vendor = "VmsStandIn" } });
            });
            app.MapPost("/Acs/Api/CameraListFacade/GetCameraList", async (HttpContext ctx) =>
            {
                if (!BasicAuth(ctx))
                    return Results.Empty;
                // { "Range": { "StartIndex": n, "NumberOfElements": m } }
                var req = Newtonsoft.Json.Linq.JObject.Parse(await Body(ctx));
                int start = (int?)req["Range"]?["StartIndex"] ?? 0;
                int count = (int?)req["Range"]?["NumberOfElements"] ?? List.cameras.Count;
                var cams = List.cameras.Skip(start).Take(count).Select(c => new
                {
                    CameraId = new { Id = c.id },
                    DeviceId = new { Id = c.id },
                    Name = c.name,
                    Model = c.model,
                    Manufacturer = c.mfr,
                    Status = 1,
                    MediaProfiles = c.profiles.Select((p, i) => new
                    {
                        QualityLevel = Math.Min(i + 1, 3),
                        Framerate = p.fps,
                        Resolution = p.width + "x" + p.height,
                        VideoEncoding = AxisEncoding(p.encoding)
                    }).ToArray()
                }).ToArray();
                return Json(new { Cameras = cams, ContainsLastCamera = start + cams.Length >= List.cameras.Count });
            });
        }
    }
}
