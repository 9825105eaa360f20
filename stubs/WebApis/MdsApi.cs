// Stand-in for the MDS distribution API (not the real service). The code reaches it at the
// addresses it names (https://mds-dev-api.example for the login, https://localhost:56086 and
// https://localhost:44359 for data); https-setup.sh beside this file maps the name and makes the
// certificate. Accounts are seeded with POST /mds/seed {"accounts":{"user":"password"}}; login
// hands out a token for a non-empty company and a known user with the right password; MnrToMds
// bodies are kept (POST, with that token) and read back (GET); bill batches posted to
// /api/data/MdsToMnr are kept and handed over once by the GET.
using System.Collections.Concurrent;
using System.Text.Json;

public static class MdsApi
{
    static readonly ConcurrentDictionary<string, string> Accounts = new();
    static readonly ConcurrentDictionary<string, string> Tokens = new();
    static readonly ConcurrentQueue<JsonElement> Received = new();
    static readonly ConcurrentQueue<JsonElement> Bills = new();

    record Seed(Dictionary<string, string> Accounts);

    public static void Map(WebApplication app)
    {
        app.MapPost("/mds/seed", (Seed seed) =>
        {
            foreach (var a in seed.Accounts ?? new()) Accounts[a.Key] = a.Value;
            return Results.Ok();
        });
        app.MapPost("/api/User/authenticate", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (string.IsNullOrEmpty(form["company"]) || !Accounts.TryGetValue(form["username"].ToString(), out var password) || password != form["password"].ToString())
                return Results.Text("company required; unknown user or wrong password", statusCode: 401);
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = form["company"] + "/" + form["username"];
            return Results.Json(new { Token = token });
        });
        app.MapPost("/api/data/MnrToMds", (HttpRequest request, JsonElement body) =>
        {
            if (!Tokens.ContainsKey(request.Headers.Authorization.ToString().Replace("Bearer ", "")))
                return Results.Json(new { Success = false, Message = "not logged in" }, statusCode: 401);
            Received.Enqueue(body);
            int rows = body.EnumerateObject().Sum(list => list.Value.ValueKind == JsonValueKind.Array ? list.Value.GetArrayLength() : 0);
            return Results.Json(new { Success = true, Message = rows + " rows received" });
        });
        app.MapGet("/api/data/MnrToMds", () => Results.Json(Received.ToArray()));
        app.MapPost("/api/data/MdsToMnr", (JsonElement batch) =>
        {
            Bills.Enqueue(batch);
            return Results.Json(new { Success = true, Message = Bills.Count + " batches waiting" });
        });
        app.MapGet("/api/data/MdsToMnr", () =>
        {
            var batches = new List<JsonElement>();
            while (Bills.TryDequeue(out var batch))
                batches.Add(batch);
            return Results.Json(batches);
        });
    }
}
