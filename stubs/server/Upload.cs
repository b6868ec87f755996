// Debug-log uploads of the backend stand-in (the log server): each body is kept with its comments,
// and GET /stub/uploads lists them with the entries of each zip.
using System.IO.Compression;
using System.Text.Json.Nodes;

public static class LogUploads
{
    public static void Map(WebApplication app, Store s)
    {
        app.MapPost("/api/rest/v3/en/debugLogUpload", (HttpContext c) =>
        {
            var key = c.Request.Query["securityKey"].ToString();
            lock (s.Lock)
            {
                if (s.SessionOf(key) == null)
                {
                    return Rest.BadKey;
                }
                var data = (byte[])c.Items["raw"]!;
                s.Uploads.Add(new UploadItem { Key = key, Comments = c.Request.Query["comments"].ToString(), Data = data });
                return Rest.Json(new JsonObject { ["size"] = data.Length, ["uploads"] = s.Uploads.Count });
            }
        });
        app.MapGet("/stub/uploads", () =>
        {
            lock (s.Lock)
            {
                return Rest.Json(new JsonArray(s.Uploads.Select(u => (JsonNode)new JsonObject
                {
                    ["comments"] = u.Comments, ["size"] = u.Data.Length, ["entries"] = Entries(u.Data),
                }).ToArray()));
            }
        });
    }

    /// <summary>Names of the entries of a zip body, or null when the body is not a whole zip.</summary>
    static JsonArray? Entries(byte[] data)
    {
        try
        {
            using var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
            return new JsonArray(zip.Entries.Select(e => (JsonNode)e.FullName).ToArray());
        }
        catch (InvalidDataException)
        {
            return null;
        }
    }
}
