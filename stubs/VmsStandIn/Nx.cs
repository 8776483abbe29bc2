// VmsStandIn (stand-in server, see README): the Nx family's REST API (Nx Witness, Wisenet WAVE, DW Spectrum):
// version (HTTP), sessions and users (HTTPS, v5 and up), the full resource dump with the cameras.
// The Nx user's password and digest flag live here: a PATCH of the user changes them, as on a real server.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        readonly ConcurrentDictionary<string, bool> _nxTokens = new ConcurrentDictionary<string, bool>();
        string _nxPassword;
        bool _nxDigest;

        /// <summary>The Nx user's password now (a PATCH of the user may have changed it).</summary>
        public string NxPassword => _nxPassword;

        static IResult NxError(int status, string id, string text)
        {
            return Json(new { error = status == 401 ? "3" : "1", errorId = id, errorString = text }, status);
        }

        /// <summary>A session token (Bearer) or the user's login (Basic).</summary>
        bool NxAuth(HttpContext ctx)
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                if (_nxTokens.ContainsKey(auth.Substring(7).Trim()))
                    return true;
                ctx.Response.StatusCode = 401;
                return false;
            }
            return BasicAuth(ctx, null, _nxPassword);
        }

        /// <summary>The ZalmeRex side may add layouts, video walls... to the full info.</summary>
        partial void NxFullInfo(JObject info);

        void MapNx(WebApplication app)
        {
            _nxPassword = List.password;
            _nxDigest = List.nxDigest;

            app.MapGet("/api/moduleInformation", () => Json(new
            {
                error = "0", errorId = "", errorString = "",
                reply = new { brand = "VmsStandIn", name = List.name, version = List.nxVersion, sslAllowed = true, type = "Media Server" }
            }));
            app.MapPost("/rest/v1/login/sessions", async (HttpContext ctx) =>
            {
                JObject req = JObject.Parse(await Body(ctx));
                if ((string)req["username"] != List.user || (string)req["password"] != _nxPassword)
                    return NxError(401, "unauthorized", "Wrong user or password");
                string token = "vms-" + Guid.NewGuid().ToString("N");
                // Tokens here last until they are deleted, whatever expiresInS says; a real Nx
                // server ends a session once its lifetime runs out.
                _nxTokens[token] = true;
                return Json(new { token, username = List.user, ageS = 0, expiresInS = 3600 });
            });
            app.MapDelete("/rest/v1/login/sessions/{token}", (string token) =>
                _nxTokens.TryRemove(token, out _) ? Json(new { }) : NxError(404, "notFound", "Session not found"));
            app.MapGet("/rest/v1/users/{name}", (HttpContext ctx, string name) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                if (name != List.user)
                    return NxError(404, "notFound", "User not found");
                return Json(new { id = "{" + Guid.Empty + "}", name, isHttpDigestEnabled = _nxDigest, isEnabled = true });
            });
            app.MapMethods("/rest/v1/users/{name}", new[] { "PATCH" }, async (HttpContext ctx, string name) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                if (name != List.user)
                    return NxError(404, "notFound", "User not found");
                JObject req = JObject.Parse(await Body(ctx));
                if (req["isHttpDigestEnabled"] != null)
                    _nxDigest = (bool)req["isHttpDigestEnabled"];
                if (req["password"] != null)
                    _nxPassword = (string)req["password"];
                return Json(new { name, isHttpDigestEnabled = _nxDigest, isEnabled = true });
            });
            app.MapGet("/ec2/getFullInfo", (HttpContext ctx) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                JObject info = JObject.FromObject(new
                {
                    cameras = List.cameras.Select(c => new
                    {
                        id = "{" + c.id + "}", name = c.name, url = List.name, physicalId = c.id, vendor = c.mfr, model = c.model,
                        typeId = "{1657647e-f6e4-bc39-d5e8-563c93cb5e1c}"
                    }),
                    cameraUserAttributesList = List.cameras.Where(c => !string.IsNullOrEmpty(c.nxName)).Select(c => new
                    {
                        cameraId = "{" + c.id + "}", cameraName = c.nxName, disableDualStreaming = false
                    }),
                    servers = new[] { new { id = "{" + Guid.Empty + "}", name = List.name } },
                    webPages = new object[0],
                    layouts = new object[0],
                    videowalls = new object[0]
                });
                NxFullInfo(info);
                return Results.Text(info.ToString(Newtonsoft.Json.Formatting.None), "application/json; charset=utf-8");
            });
        }
    }
}
