// A small in-memory stand-in for the conference backend (sign-in service, conference directory,
// log server, push and whiteboard servers), for tests; it is not the real service. It answers the
// paths the client calls from what it holds and what it was sent, and forgets everything on exit.
// Start: dotnet bin/Debug/net10.0/server.dll --urls http://127.0.0.1:PORT
// Stand-in-only paths live under /stub/ (see Rest.cs and Upload.cs).
var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var store = new Store();
app.UseWebSockets();
app.Use(async (c, next) =>
{
    if (!c.WebSockets.IsWebSocketRequest)
    {
        var ms = new MemoryStream();
        await c.Request.Body.CopyToAsync(ms);
        c.Items["raw"] = ms.ToArray();
    }
    await next();
    // A request is recorded once it has been handled, so a test that saw it can read its effect.
    if (!c.WebSockets.IsWebSocketRequest && !c.Request.Path.StartsWithSegments("/stub"))
    {
        store.Record(c);
    }
});
Rest.Map(app, store);
LogUploads.Map(app, store);
PushServer.Map(app, store);
WhiteboardServer.Map(app, store);
app.Run();
