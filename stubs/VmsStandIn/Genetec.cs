// VmsStandIn (stand-in server, see README): Genetec Web SDK's camera report and entity names (HTTP, JSON).
// The login's user name is "user;application id".
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        static string GenetecUser(string user)
        {
            int semi = user.IndexOf(';');
            return semi < 0 ? user : user.Substring(0, semi);
        }

        void MapGenetec(WebApplication app)
        {
            app.MapGet("/WebSdk/report/EntityConfiguration", (HttpContext ctx) =>
            {
                if (!BasicAuth(ctx, GenetecUser))
                    return Results.Empty;
                if (ctx.Request.Query["q"] != "EntityTypes@Camera")
                    return Json(new { Rsp = new { Status = "Fail", Result = new[] { new { Message = "Unsupported query" } } } });
                return Json(new { Rsp = new { Status = "Ok", Result = List.cameras.Select(c => new { Guid = c.id }).ToArray() } });
            });
            app.MapGet("/WebSdk/entity/basic/{guid}", (HttpContext ctx, string guid) =>
            {
                if (!BasicAuth(ctx, GenetecUser))
                    return Results.Empty;
                Camera cam = List.cameras.FirstOrDefault(c => c.id == guid);
                if (cam == null)
                    return Json(new { Rsp = new { Status = "Fail", Result = new { Message = "Entity " + guid + " not found" } } });
                return Json(new { Rsp = new { Status = "Ok", Result = new { Entity = new
                {
                    Guid = cam.id, Name = cam.name, EntityType = "Camera", Description = cam.model, IsOnline = true, RunningState = "Running"
                } } } });
            });
        }
    }
}
