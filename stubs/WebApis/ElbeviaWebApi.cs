// Stand-in for the ElbeviaWeb replication API (not the real service). Subscribers it knows are
// named by the setting ElbeviaWeb:Subscribers (comma-separated, e.g. --ElbeviaWeb:Subscribers=Acme);
// each gets a bearer token, which every data call needs. Uploaded RAR archives and the JSON pushes
// are kept in memory and can be read back (GET api/Data/Uploads, api/Data/Uploads/{name},
// api/Data/Pushes). The web version is the setting ElbeviaWeb:Version (default 9.1).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json.Nodes;

public static class ElbeviaWebApi
{
    static readonly ConcurrentDictionary<string, string> Tokens = new();
    static readonly ConcurrentQueue<(string Name, string Subscriber, byte[] Data)> Uploads = new();
    static readonly ConcurrentQueue<JsonNode> Pushes = new();

    static object Answer(bool success, string message, object data = null) => new { success, message, data };

    static bool Authorized(HttpRequest request) =>
        request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") && Tokens.ContainsKey(header.Substring(7));

    public static void Map(WebApplication app)
    {
        var known = (app.Configuration["ElbeviaWeb:Subscribers"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        app.MapGet("/api/User/GetUserToken", (string subscribeName) =>
        {
            if (!known.Contains(subscribeName, StringComparer.OrdinalIgnoreCase))
                return Results.Json(Answer(false, "unknown subscriber " + subscribeName));
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = subscribeName;
            return Results.Json(Answer(true, "", new[] { new { accessToken = token } }));
        });

        app.MapPost("/api/Data/MnrToMnrWebWithReplication", async (HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null || !Guid.TryParse(form["subsecriberID"], out Guid subscriber))
                return Results.Json(Answer(false, "file and subsecriberID are required"));
            var data = new MemoryStream();
            await file.CopyToAsync(data);
            byte[] bytes = data.ToArray();
            if (bytes.Length < 7 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "Rar!")
                return Results.Json(Answer(false, file.FileName + " is not a RAR archive"));
            Uploads.Enqueue((file.FileName, subscriber.ToString(), bytes));
            return Results.Json(Answer(true, file.FileName + " received"));
        });

        app.MapPost("/api/data/mnrtomnrweb", async (HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            Stream body = request.Headers.ContentEncoding.ToString().Contains("gzip") ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body;
            JsonNode node = JsonNode.Parse(await new StreamReader(body).ReadToEndAsync());
            // The client sends the model serialized twice: a JSON string holding the JSON object.
            if (node is JsonValue value && value.TryGetValue(out string inner))
                node = JsonNode.Parse(inner);
            if (node is not JsonObject)
                return Results.Json(Answer(false, "a JSON object is expected"));
            Pushes.Enqueue(node);
            return Results.Json(Answer(true, ""));
        });

        app.MapPost("/api/data/RemoveDeletedRows", async (HttpRequest request) =>
        {
            if (!Authorized(request))
                return Results.Unauthorized();
            JsonNode node = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            Pushes.Enqueue(new JsonObject { ["RemoveDeletedRows"] = node });
            return Results.Json(Answer(true, ""));
        });

        app.MapGet("/api/Data/GetCurrentVersion", (HttpRequest request) =>
            Authorized(request) ? Results.Json(Answer(true, app.Configuration["ElbeviaWeb:Version"] ?? "9.1")) : Results.Unauthorized());

        app.MapGet("/api/Data/Uploads", () => Uploads.Select(u => new { name = u.Name, subsecriberID = u.Subscriber, size = u.Data.Length }));
        app.MapGet("/api/Data/Uploads/{name}", (string name) =>
            Uploads.LastOrDefault(u => u.Name == name) is var u && u.Data != null ? Results.Bytes(u.Data, "application/x-rar-compressed") : Results.NotFound());
        app.MapGet("/api/Data/Pushes", () => Pushes.ToArray());
    }
}
