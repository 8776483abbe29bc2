/*
 * Keeps two registries of browser WebSocket clients and pushes messages to them: one for model
 * updates and one for health pings. RegisterClient sorts each new socket into a registry by its
 * "func" query value and then holds the request open, reading until the client closes. The first
 * health client starts ReportHealthStatusLoop on a background task. UpdateJSModel sends the
 * serialized composition list to model clients. Sockets are only removed from a registry by the
 * sender methods, when they find a socket that is no longer open. Each list is locked before it is
 * added to or removed from.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Threading;
using ELLEDEX.COMMON;
using Newtonsoft.Json;

namespace LantaTec
{
    /// <summary>
    /// Pairs a client-supplied ID with its socket. UpdateJSModel compares the ID with a session ID
    /// to skip the client that caused the update.
    /// </summary>
    public class MM_WEBSOCKET
    {
        public string mmWebSocketID;
        public WebSocket mmWebSocket;
    }

    public static class MMCallbackWS
    {
        private static List<MM_WEBSOCKET> _webSocketConnectionsModel = new List<MM_WEBSOCKET>();
        private static List<MM_WEBSOCKET> _webSocketConnectionsHealth = new List<MM_WEBSOCKET>();
        /// <summary>
        /// Shows whether the health loop is running. The loop sets it back to false when it exits
        /// because no health clients are left.
        /// </summary>
        private static bool _bStatusLoop = false;

        /// <summary>
        /// Both "id" and "func" must be present; otherwise the socket is closed with
        /// InvalidPayloadData. A func equal to the MM_UPDATE_MODEL name registers a model client,
        /// and any other non-empty func registers a health client.
        /// </summary>
        public static async Task RegisterClient(HttpContext context, WebSocket webSocket)
        {
            try
            {
                string clientID = (string)context.Request.Query["id"];
                string clientFunc = (string)context.Request.Query["func"];
                if ((!string.IsNullOrEmpty(clientFunc)) && (!string.IsNullOrEmpty(clientID)))
                {
                    MM_WEBSOCKET mmWS = new MM_WEBSOCKET();
                    mmWS.mmWebSocketID = clientID;
                    mmWS.mmWebSocket = webSocket;
                    WebSocketReceiveResult wRes;
                    if (MM_WS_FUNCTION.MM_UPDATE_MODEL.ToString() == clientFunc)
                    {
                        lock (_webSocketConnectionsModel)
                        {
                            _webSocketConnectionsModel.Add(mmWS);
                        }
                    }
                    else
                    {
                        lock (_webSocketConnectionsHealth)
                        {
                            _webSocketConnectionsHealth.Add(mmWS);
                        }
                        if (!_bStatusLoop)
                        {
                            _bStatusLoop = true;
                            Task.Run(() => ReportHealthStatusLoop());
                        }
                    }
                    var buffer = new byte[1024 * 4];
                    // Incoming data is only logged. The loop keeps the request, and so the socket,
                    // alive until a close frame arrives, and the close is then answered with the
                    // client's own status and description.
                    do
                    {
                        MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.DETAIL_SEVERITY, ConsoleColor.Black,
                            string.Format("MMCallbackWS " + mmWS.mmWebSocketID + " listening: " + clientFunc));
                        wRes = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (buffer.Length > 0)
                        {
                            MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.DETAIL_SEVERITY, ConsoleColor.Black,
                                string.Format("MMCallbackWS recieve data {0}", buffer.ToString()));
                        }
                    } while (!wRes.CloseStatus.HasValue);
                    MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.DETAIL_SEVERITY, ConsoleColor.Black,
                        string.Format("MMCallbackWS {0} exiting", clientID));
                    await webSocket.CloseAsync(wRes.CloseStatus.Value, wRes.CloseStatusDescription, CancellationToken.None);
                }
                else
                {
                    await webSocket.CloseAsync(WebSocketCloseStatus.InvalidPayloadData, "Error: invalid client ID", CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.ERROR_SEVERITY, ConsoleColor.Black,
                    string.Format("MMCallbackWS exception {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Runs until the health list is empty, sending one round every 4000 ms. Each round sends
        /// the same random number from 0 to 99, as text, to every open client.
        /// </summary>
        public static void ReportHealthStatusLoop()
        {
            try
            {
                while (_webSocketConnectionsHealth.Count > 0)
                {
                    string msg = null;
                    byte[] msgBytes = null;
                    lock (_webSocketConnectionsHealth)
                    for (int i = _webSocketConnectionsHealth.Count - 1; i >= 0; --i)
                    {
                        if (_webSocketConnectionsHealth[i].mmWebSocket.State != WebSocketState.Open)
                        {
                            _webSocketConnectionsHealth.Remove(_webSocketConnectionsHealth[i]);
                        }
                        else
                        {
                            if (null == msg)
                            {
                                Random random = new Random();
                                msg = random.Next(0, 100).ToString();
                                msgBytes = System.Text.Encoding.UTF8.GetBytes(msg);
                            }
                            _webSocketConnectionsHealth[i].mmWebSocket.SendAsync(new ArraySegment<byte>(msgBytes, 0, msgBytes.Length), WebSocketMessageType.Text, true, CancellationToken.None);
                        }
                    }
                    Thread.Sleep(4000);
                }
                _bStatusLoop = false;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.ERROR_SEVERITY, ConsoleColor.Black,
                    string.Format("MMCallbackWS Health Status exception {0}", e.ToString()));
            }
        }
        /// <summary>
        /// Takes a snapshot under the lock so that sends can be awaited outside it, since await is
        /// not allowed inside a lock. Each message is the session ID, a space and the
        /// composition-list JSON, for example "abc [...]". The message is built once and only if
        /// some client still needs it.
        /// </summary>
        public static async Task UpdateJSModel(string sessionID)
        {
            try
            {
                string msg = null;
                byte[] msgBytes = null;
                List<MM_WEBSOCKET> clients;
                lock (_webSocketConnectionsModel)
                {
                    clients = new List<MM_WEBSOCKET>(_webSocketConnectionsModel);
                }
                for (int i = clients.Count - 1; i >= 0; --i)
                {
                    // Clients whose ID matches the session ID are skipped. They are the source of
                    // the change and get nothing.
                    if (MMComposer.MatchID(sessionID, clients[i].mmWebSocketID))
                        continue;
                    if (clients[i].mmWebSocket.State != WebSocketState.Open)
                    {
                        lock (_webSocketConnectionsModel)
                        {
                            // Closed sockets are removed from the shared list, not just from the
                            // snapshot, so later calls do not visit them again.
                            _webSocketConnectionsModel.Remove(clients[i]);
                        }
                        continue;
                    }
                    if (null == msg)
                    {
                        msg = JsonConvert.SerializeObject(MMComposer.CompositionList(), Formatting.None);
                        msgBytes = System.Text.Encoding.UTF8.GetBytes(sessionID + " " + msg);
                    }
                    await clients[i].mmWebSocket.SendAsync(new ArraySegment<byte>(msgBytes, 0, msgBytes.Length), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBG_SEVERITY.ERROR_SEVERITY, ConsoleColor.Black,
                    string.Format("MMCallbackWS UpdateJSModel exception {0}", e.ToString()));
            }
        }
    }
}
