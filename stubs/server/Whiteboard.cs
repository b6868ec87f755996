// Whiteboard server of the backend stand-in: WebSocket at /whiteboard?board=ID&uid=UID, text JSON
// frames whose "type" selects the command (0 start, 1 draw line, 2 clear all lines, 3 existing lines,
// 6 get pages, answered by 7 page list). It keeps each board's pages and lines in memory and relays
// draws and clears to the board's other clients. GET /stub/whiteboard?board=ID shows a board (pages, clients,
// commands received, lines) for tests.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

public static class WhiteboardServer
{
    class Line
    {
        public string Id = "";
        public int Seq;
        public List<JsonArray> Segments = new();
    }

    class Client
    {
        public WebSocket Ws = null!;
        public string Uid = "";
        public Line? Open;
        public SemaphoreSlim Gate = new(1);
    }

    class Board
    {
        public JsonArray Pages = new();
        public List<Line> Lines = new();
        public List<Client> Clients = new();
        public JsonArray Received = new();
        public int Seq;
    }

    static readonly Dictionary<string, Board> Boards = new();

    public static void Map(WebApplication app, Store store)
    {
        app.Map("/whiteboard", async c =>
        {
            if (!c.WebSockets.IsWebSocketRequest)
            {
                c.Response.StatusCode = 400;
                return;
            }
            var id = c.Request.Query["board"].ToString();
            var me = new Client { Uid = c.Request.Query["uid"].ToString(), Ws = await c.WebSockets.AcceptWebSocketAsync() };
            Board b;
            lock (store.Lock)
            {
                b = Boards.TryGetValue(id, out var x) ? x : Boards[id] = new Board();
                b.Clients.Add(me);
            }
            var buf = new byte[65536];
            try
            {
                while (true)
                {
                    var ms = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await me.Ws.ReceiveAsync(buf, CancellationToken.None);
                        ms.Write(buf, 0, r.Count);
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await me.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    if (r.MessageType == WebSocketMessageType.Text && JsonNode.Parse(ms.ToArray()) is JsonObject m)
                    {
                        List<(Client, JsonNode)> outgoing;
                        lock (store.Lock)
                        {
                            outgoing = Handle(b, me, m);
                        }
                        foreach (var (to, msg) in outgoing)
                        {
                            await Send(to, msg.ToJsonString());
                        }
                    }
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                lock (store.Lock)
                {
                    b.Clients.Remove(me);
                }
            }
        });

        app.MapGet("/stub/whiteboard", (string board) =>
        {
            lock (store.Lock)
            {
                var b = Boards.GetValueOrDefault(board) ?? new Board();
                return Results.Text(new JsonObject
                {
                    ["pages"] = b.Pages.DeepClone(), ["clients"] = b.Clients.Count, ["received"] = b.Received.DeepClone(),
                    ["lines"] = new JsonArray(b.Lines.Select(l => (JsonNode)new JsonObject
                    {
                        ["id"] = l.Id, ["seq"] = l.Seq, ["p"] = new JsonArray(l.Segments.SelectMany(s => s).Select(p => p!.DeepClone()).ToArray()),
                    }).ToArray()),
                }.ToJsonString(), "application/json");
            }
        });
    }

    /// <summary>Applies one command to the board and returns the messages it causes.</summary>
    static List<(Client, JsonNode)> Handle(Board b, Client me, JsonObject m)
    {
        var outgoing = new List<(Client, JsonNode)>();
        var others = b.Clients.Where(x => x != me).ToList();
        b.Received.Add(new JsonObject { ["uid"] = me.Uid, ["m"] = m.DeepClone() });
        switch ((int?)m["type"])
        {
            case 0:
                if (m["url"] != null && b.Pages.Count == 0)
                {
                    b.Pages.Add(new JsonObject { ["url"] = m["url"]!.DeepClone(), ["media"] = m["media"]?.DeepClone(), ["prop"] = m["prop"]?.DeepClone() });
                }
                var start = b.Pages.Count > 0 ? (JsonObject)b.Pages[0]!.DeepClone() : new JsonObject { ["url"] = null };
                start["type"] = 0;
                outgoing.Add((me, start));
                break;
            case 1:
                var points = m["p"] as JsonArray ?? new JsonArray();
                if (me.Open == null)
                {
                    me.Open = new Line { Id = me.Uid, Seq = ++b.Seq };
                    b.Lines.Add(me.Open);
                }
                var line = me.Open;
                line.Segments.Add((JsonArray)points.DeepClone());
                if (points.Count > 0 && (int?)points[points.Count - 1]!["w"] == 0)
                {
                    me.Open = null;
                }
                others.ForEach(o => outgoing.Add((o, Segment(line, points))));
                break;
            case 2:
                b.Lines.Clear();
                b.Clients.ForEach(x => x.Open = null);
                others.ForEach(o => outgoing.Add((o, new JsonObject { ["type"] = 2 })));
                break;
            case 3:
                b.Lines.ForEach(l => l.Segments.ForEach(s => outgoing.Add((me, Segment(l, s)))));
                break;
            case 6:
                outgoing.Add((me, new JsonObject { ["type"] = 7, ["p"] = b.Pages.DeepClone(), ["c"] = b.Pages.Count }));
                break;
        }
        return outgoing;
    }

    static JsonObject Segment(Line l, JsonArray points) =>
        new() { ["type"] = 1, ["id"] = l.Id, ["seq"] = l.Seq, ["p"] = points.DeepClone() };

    static async Task Send(Client to, string text)
    {
        try
        {
            await Store.Gated(to.Gate, () => to.Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None));
        }
        catch (Exception)
        {
            // The receiver went away; its own loop removes it.
        }
    }
}
