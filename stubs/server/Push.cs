// Stand-in for the backend's push (access) server: a WebSocket at /websocket/message that accepts
// the securityKeys the stand-in issued (any other is closed with code 4003) and speaks binary
// frames (component byte, 0, UTF-8 payload). Per key it keeps the client's registrations
// (component 3), the signalling messages it sent (component 1) and the floor of each ACK.
// Test paths: POST /stub/push/send?key=K&component=N (body = payload) sends to K's open sockets;
// GET /stub/push/state?key=K gives what K sent; POST /stub/push/close?key=K&code=N closes K's
// sockets with that code; POST /stub/push/drop?key=K cuts them without a close frame.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// Keeps one Peer per key in a dictionary local to Map, made on first lookup under the Store lock,
/// so a client that reconnects with the same key adds to the same registrations, signals and
/// floors. A state query for an unknown key also makes a Peer. Connections counts each socket
/// accepted with a known key, while Open holds only live sockets and drops an entry when its
/// receive loop ends. Each test path copies Open under the lock and acts outside it; sends and
/// closes go through Store.Gated with that socket's one-slot semaphore. Fragments are joined into
/// one message, and text frames, frames under two bytes or with a non-zero second byte are skipped.
/// </summary>
public static class PushServer
{
    class Peer
    {
        public int Connections;
        public JsonArray Registrations = new(), Signals = new(), Floors = new();
        public readonly List<(HttpContext Http, WebSocket Ws, SemaphoreSlim Send)> Open = new();
    }

    public static void Map(WebApplication app, Store store)
    {
        var peers = new Dictionary<string, Peer>();
        Peer PeerOf(string key)
        {
            lock (store.Lock)
            {
                return peers.TryGetValue(key, out var p) ? p : peers[key] = new Peer();
            }
        }
        List<(HttpContext Http, WebSocket Ws, SemaphoreSlim Send)> OpenOf(HttpContext c)
        {
            lock (store.Lock)
            {
                return PeerOf(c.Request.Query["key"].ToString()).Open.ToList();
            }
        }

        app.Map("/websocket/message", async c =>
        {
            if (!c.WebSockets.IsWebSocketRequest)
            {
                c.Response.StatusCode = 400;
                return;
            }
            var key = c.Request.Query["securityKey"].ToString();
            using var ws = await c.WebSockets.AcceptWebSocketAsync();
            if (!store.IsKnownKey(key))
            {
                await ws.CloseAsync((WebSocketCloseStatus)4003, "invalid security key", CancellationToken.None);
                return;
            }
            var peer = PeerOf(key);
            var me = (c, ws, new SemaphoreSlim(1));
            lock (store.Lock)
            {
                peer.Connections++;
                peer.Open.Add(me);
            }
            try
            {
                var buf = new byte[64 * 1024];
                var msg = new MemoryStream();
                while (true)
                {
                    var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        if (ws.State == WebSocketState.CloseReceived)
                        {
                            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        }
                        break;
                    }
                    msg.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage)
                    {
                        continue;
                    }
                    var data = msg.ToArray();
                    msg.SetLength(0);
                    if (r.MessageType != WebSocketMessageType.Binary || data.Length < 2 || data[1] != 0)
                    {
                        continue;
                    }
                    var text = Encoding.UTF8.GetString(data, 2, data.Length - 2);
                    lock (store.Lock)
                    {
                        if (data[0] == 1)
                        {
                            peer.Signals.Add(text);
                        }
                        else if (data[0] == 3)
                        {
                            var j = JsonNode.Parse(text) as JsonObject;
                            if ((string?)j?["subtype"] == "ACK")
                            {
                                peer.Floors.Add(j["floor"]?.GetValue<long>());
                            }
                            else
                            {
                                peer.Registrations.Add(j);
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException)
            {
            }
            finally
            {
                lock (store.Lock)
                {
                    peer.Open.Remove(me);
                }
            }
        });

        app.MapPost("/stub/push/send", async c =>
        {
            var body = (byte[])c.Items["raw"]!;
            var frame = new byte[body.Length + 2];
            frame[0] = byte.Parse(c.Request.Query["component"].ToString());
            body.CopyTo(frame, 2);
            var open = OpenOf(c);
            foreach (var (_, ws, send) in open)
            {
                await Store.Gated(send, () => ws.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None));
            }
            await c.Response.WriteAsJsonAsync(new { sent = open.Count });
        });

        app.MapGet("/stub/push/state", (HttpContext c) =>
        {
            lock (store.Lock)
            {
                var p = PeerOf(c.Request.Query["key"].ToString());
                return Rest.Json(new JsonObject
                {
                    ["connections"] = p.Connections, ["open"] = p.Open.Count, ["registrations"] = p.Registrations.DeepClone(),
                    ["signals"] = p.Signals.DeepClone(), ["floors"] = p.Floors.DeepClone(),
                });
            }
        });

        app.MapPost("/stub/push/close", async c =>
        {
            var open = OpenOf(c);
            foreach (var (_, ws, send) in open)
            {
                await Store.Gated(send, () => ws.CloseOutputAsync((WebSocketCloseStatus)int.Parse(c.Request.Query["code"].ToString()), "closed by test", CancellationToken.None));
            }
            await c.Response.WriteAsJsonAsync(new { closed = open.Count });
        });

        app.MapPost("/stub/push/drop", async c =>
        {
            var open = OpenOf(c);
            foreach (var (http, _, _) in open)
            {
                http.Abort();
            }
            await c.Response.WriteAsJsonAsync(new { dropped = open.Count });
        });
    }
}
