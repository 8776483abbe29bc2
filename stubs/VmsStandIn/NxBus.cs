// VmsStandIn (stand-in server, see README): what an Nx-family server does for a video-wall client
// (ZalmeRex): the walls, layouts and stored files it keeps, the session check, and the transaction
// and message buses (WebSockets) on which every change is sent to the connected clients. A run
// changes a layout or controls a wall screen as an Nx desktop client would, by posting to it:
//   POST /ec2/saveVideowall, /ec2/removeVideowall, /ec2/saveLayout, /ec2/removeLayout  (the object, or {"id"})
//   POST /ec2/videowallControl  {"videowallGuid","instanceGuid","operation","params":{...}}
//   POST /ec2/addStoredFile?folder=<path>  (the file's bytes)
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace VmsStandIn
{
    public sealed partial class StandIn
    {
        /// <summary>One client connected to a bus; a wall screen gives its instance (videoWallInstanceGuid).</summary>
        sealed class NxPeer
        {
            public WebSocket Socket;
            public string Instance;
            public readonly SemaphoreSlim Sending = new SemaphoreSlim(1, 1);
        }

        readonly ConcurrentDictionary<string, JObject> _nxWalls = new ConcurrentDictionary<string, JObject>();
        readonly ConcurrentDictionary<string, JObject> _nxLayouts = new ConcurrentDictionary<string, JObject>();
        readonly ConcurrentDictionary<string, byte[]> _nxStoredFiles = new ConcurrentDictionary<string, byte[]>();
        readonly ConcurrentDictionary<NxPeer, bool> _nxPeers = new ConcurrentDictionary<NxPeer, bool>();
        int _nxSequence;

        /// <summary>The walls saved on the server (the wall ZalmeRex registers among them).</summary>
        public JObject[] NxVideowalls => _nxWalls.Values.ToArray();

        /// <summary>Ids compare without braces and case.</summary>
        static string NxKey(string id)
        {
            return (id ?? "").Trim('{', '}').ToLowerInvariant();
        }

        partial void NxFullInfo(JObject info)
        {
            info["videowalls"] = new JArray(_nxWalls.Values);
            info["layouts"] = new JArray(_nxLayouts.Values);
        }

        partial void MapNxBus(WebApplication app)
        {
            app.UseWebSockets();
            app.Map("/ec2/transactionBus/websocket", NxBus);
            app.Map("/ec2/messageBus", NxBus);

            app.MapGet("/rest/v1/login/sessions/{token}", (string token) =>
                _nxTokens.ContainsKey(token) ? Json(new { token, username = List.user, ageS = 0, expiresInS = 3600 })
                                             : NxError(404, "notFound", "Session not found"));
            app.MapGet("/ec2/getVideowalls", (HttpContext ctx) => NxAuth(ctx) ? Json(NxVideowalls) : Results.Empty);

            NxSave(app, "saveVideowall", "removeVideowall", _nxWalls);
            NxSave(app, "saveLayout", "removeLayout", _nxLayouts);

            app.MapPost("/ec2/videowallControl", async (HttpContext ctx) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                JObject control = JObject.Parse(await Body(ctx));
                await NxBroadcast("videowallControl", control, (string)control["instanceGuid"]);
                return Json(new { });
            });

            app.MapGet("/ec2/listDirectory", (HttpContext ctx) =>
                NxAuth(ctx) ? Json(_nxStoredFiles.Keys.Select(path => new { path })) : Results.Empty);
            app.MapPost("/ec2/addStoredFile", async (HttpContext ctx) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                System.IO.MemoryStream data = new System.IO.MemoryStream();
                await ctx.Request.Body.CopyToAsync(data);
                _nxStoredFiles[ctx.Request.Query["folder"].ToString()] = data.ToArray();
                return Json(new { });
            });
            // The file as UBJSON: an array of uint8 with its count ([$U#l + big-endian int32 + bytes).
            app.MapGet("/ec2/getStoredFile", (HttpContext ctx) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                if (!_nxStoredFiles.TryGetValue(ctx.Request.Query["folder"].ToString(), out byte[] file))
                    return NxError(404, "notFound", "File not found");
                byte[] body = new byte[9 + file.Length];
                Encoding.ASCII.GetBytes("[$U#l").CopyTo(body, 0);
                BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(file.Length)).CopyTo(body, 5);
                file.CopyTo(body, 9);
                return Results.Bytes(body, "application/ubjson");
            });
        }

        /// <summary>A save keeps the object and a remove ({"id"}) drops it; each goes out on the buses.</summary>
        void NxSave(WebApplication app, string save, string remove, ConcurrentDictionary<string, JObject> store)
        {
            app.MapPost("/ec2/" + save, async (HttpContext ctx) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                JObject obj = JObject.Parse(await Body(ctx));
                store[NxKey((string)obj["id"])] = obj;
                await NxBroadcast(save, obj, null);
                return Json(new { });
            });
            app.MapPost("/ec2/" + remove, async (HttpContext ctx) =>
            {
                if (!NxAuth(ctx))
                    return Results.Empty;
                JObject id = JObject.Parse(await Body(ctx));
                if (!store.TryRemove(NxKey((string)id["id"]), out _))
                    return NxError(404, "notFound", "Object not found");
                await NxBroadcast(remove, id, null);
                return Json(new { });
            });
        }

        /// <summary>
        /// A bus connection: the transaction bus takes a session token (Bearer), the message bus the
        /// header of a saved wall. The client joins the bus before it gets the full info, so no
        /// transaction made after the client has seen the full info is lost.
        /// </summary>
        async Task NxBus(HttpContext ctx)
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            bool bearer = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && _nxTokens.ContainsKey(auth.Substring(7).Trim());
            bool wall = _nxWalls.ContainsKey(NxKey(ctx.Request.Headers["X-NetworkOptix-VideoWall"].ToString()));
            if (!ctx.WebSockets.IsWebSocketRequest || !(bearer || wall))
            {
                ctx.Response.StatusCode = ctx.WebSockets.IsWebSocketRequest ? 401 : 400;
                return;
            }
            NxPeer peer = new NxPeer { Socket = await ctx.WebSockets.AcceptWebSocketAsync(), Instance = ctx.Request.Query["videoWallInstanceGuid"] };
            try
            {
                _nxPeers[peer] = true;
                await NxSend(peer, "getFullInfo", JObject.Parse(await NxFullInfoText()));
                byte[] buffer = new byte[4096];
                while (peer.Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await peer.Socket.ReceiveAsync(buffer, ctx.RequestAborted);
                    if (r.MessageType == WebSocketMessageType.Close)
                        await peer.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _nxPeers.TryRemove(peer, out _);
            }
        }

        /// <summary>The full info as /ec2/getFullInfo answers it.</summary>
        async Task<string> NxFullInfoText()
        {
            using (HttpClient http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(List.user + ":" + _nxPassword)));
                return await http.GetStringAsync("http://127.0.0.1:" + Port + "/ec2/getFullInfo");
            }
        }

        /// <summary>Sends a transaction to every bus client, or to the wall screen of one instance.</summary>
        async Task NxBroadcast(string command, JObject parameters, string instance)
        {
            foreach (NxPeer peer in _nxPeers.Keys)
            {
                if (instance == null || NxKey(peer.Instance) == NxKey(instance))
                    await NxSend(peer, command, parameters);
            }
        }

        async Task NxSend(NxPeer peer, string command, JObject parameters)
        {
            int sequence = Interlocked.Increment(ref _nxSequence);
            JObject tran = new JObject
            {
                ["tran"] = new JObject
                {
                    ["command"] = command,
                    ["params"] = parameters,
                    ["peerID"] = "{" + Guid.Empty + "}",
                    ["persistentInfo"] = new JObject
                    {
                        ["dbID"] = "{" + Guid.Empty + "}",
                        ["sequence"] = sequence,
                        ["timestamp"] = new JObject { ["sequence"] = sequence.ToString(), ["ticks"] = DateTime.UtcNow.Ticks.ToString() }
                    },
                    ["transactionType"] = "Regular"
                }
            };
            byte[] data = Encoding.UTF8.GetBytes(tran.ToString(Newtonsoft.Json.Formatting.None));
            await peer.Sending.WaitAsync();
            try
            {
                await peer.Socket.SendAsync(data, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                peer.Sending.Release();
            }
        }
    }
}
