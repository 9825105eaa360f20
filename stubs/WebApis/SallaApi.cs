// Stand-in for Salla (not the real service): its OAuth2 token endpoint (/oauth2/token, refresh
// grant) and the admin API calls the Salla client makes (/admin/v2/...). Apps, orders and invoices
// are seeded under /salla/...; the quantities and prices it is sent are kept and read back at
// GET /salla/products. Every admin call needs a bearer token this stand-in issued and still holds.
using System.Text.Json.Nodes;

public static class SallaApi
{
    private const int PerPage = 15;
    private static readonly object Gate = new();
    // client_id -> (client_secret, access_token, refresh_token)
    private static readonly Dictionary<string, (string Secret, string Access, string Refresh)> Apps = new();
    private static readonly List<JsonObject> Orders = new();
    private static readonly List<JsonObject> Invoices = new();
    private static readonly Dictionary<string, JsonObject> Products = new();

    public static void Map(WebApplication app)
    {
        // The merchant installs the app: the client is registered and its first token pair issued.
        app.MapPost("/salla/apps", (JsonObject body) =>
        {
            lock (Gate)
            {
                string id = (string)body["client_id"], secret = (string)body["client_secret"];
                Apps[id] = (secret, NewToken(), NewToken());
                return Results.Json(new { access_token = Apps[id].Access, refresh_token = Apps[id].Refresh });
            }
        });
        app.MapPost("/salla/orders", (JsonObject body) => Seed(Orders, body));
        app.MapPost("/salla/invoices", (JsonObject body) => Seed(Invoices, body));
        app.MapGet("/salla/products", () => { lock (Gate) return Results.Json(Products); });

        app.MapPost("/oauth2/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (Gate)
            {
                if (!Apps.TryGetValue(form["client_id"].ToString(), out var client) || client.Secret != form["client_secret"])
                    return Results.Json(new { error = "invalid_client", error_description = "Client authentication failed" }, statusCode: 401);
                // Only the refresh grant is accepted. Salla's token endpoint also takes the
                // authorization_code grant; here that step is replaced by registering the app at
                // POST /salla/apps.
                if (form["grant_type"] != "refresh_token" || client.Refresh != form["refresh_token"])
                    return Results.Json(new { error = "invalid_grant", error_description = "The refresh token is invalid." }, statusCode: 400);
                var renewed = (client.Secret, NewToken(), NewToken());
                Apps[form["client_id"].ToString()] = renewed;
                // The access token stays valid until the next refresh replaces it, whatever
                // expires_in says. On Salla it stops working once that time has passed.
                return Results.Json(new { token_type = "bearer", expires_in = 1209600, access_token = renewed.Item2, refresh_token = renewed.Item3 });
            }
        });

        app.MapGet("/admin/v2/orders", (HttpRequest r) => List(r, Orders, r.Query["status"].ToString()));
        app.MapGet("/admin/v2/orders/invoices", (HttpRequest r) => List(r, Invoices, ""));
        app.MapGet("/admin/v2/orders/{id:int}", (HttpRequest r, int id) => Details(r, Orders, id));
        app.MapGet("/admin/v2/orders/invoices/{id:int}", (HttpRequest r, int id) => Details(r, Invoices, id));

        app.MapPost("/admin/v2/products/quantities/bulkSkus", (HttpRequest r, JsonObject body) =>
        {
            lock (Gate)
            {
                if (!Authorized(r)) return Unauthorized();
                foreach (var sku in body["skus"]!.AsArray())
                    Product((string)sku!["sku"])["quantity"] = (double)sku["quantity"]!;
                return Results.Json(new { status = 200, success = true });
            }
        });
        app.MapPost("/admin/v2/products/sku/{sku}/price", async (HttpRequest r, string sku) =>
        {
            JsonNode? body;
            try { body = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()); }
            catch (System.Text.Json.JsonException) { body = null; }
            lock (Gate)
            {
                if (!Authorized(r)) return Unauthorized();
                if (body?["price"] is not JsonValue price || !price.TryGetValue(out double value))
                    return Results.Json(new { status = 422, success = false, error = new { message = "price must be a number" } }, statusCode: 422);
                Product(sku)["price"] = value;
                return Results.Json(new { status = 200, success = true });
            }
        });
    }

    private static string NewToken() => Guid.NewGuid().ToString("N");

    private static IResult Seed(List<JsonObject> store, JsonObject body)
    {
        lock (Gate)
        {
            store.Add(body);
            return Results.Json(new { status = 201, success = true, data = body });
        }
    }

    private static bool Authorized(HttpRequest r)
    {
        string header = r.Headers.Authorization.ToString();
        // Any access token currently held by any registered app passes, and every app reads the
        // same orders and invoices. On Salla each token belongs to one merchant's store and sees
        // only that store's data.
        return header.StartsWith("Bearer ") && Apps.Values.Any(a => a.Access == header.Substring(7));
    }

    private static IResult Unauthorized() => Results.Json(new { status = 401, success = false, error = new { code = "Unauthorized" } }, statusCode: 401);

    private static JsonObject Product(string sku) => Products.TryGetValue(sku, out var p) ? p : Products[sku] = new JsonObject();

    // Records dated from from_date on (and, for orders, with a status slug listed), a page at a time.
    private static IResult List(HttpRequest r, List<JsonObject> store, string statuses)
    {
        lock (Gate)
        {
            if (!Authorized(r)) return Unauthorized();
            string from = r.Query["from_date"].ToString();
            var slugs = statuses.Split(',', StringSplitOptions.RemoveEmptyEntries);
            var found = store.Where(o => string.CompareOrdinal(Day(o), from) >= 0 && (slugs.Length == 0 || slugs.Contains((string?)o["Status"]?["slug"]))).ToList();
            int page = int.TryParse(r.Query["page"], out int p) && p > 0 ? p : 1;
            int totalPages = (found.Count + PerPage - 1) / PerPage;
            var data = new JsonArray(found.Skip((page - 1) * PerPage).Take(PerPage).Select(o => (JsonNode)o.DeepClone()).ToArray());
            return Results.Json(new { status = 200, success = true, data, pagination = new { total = found.Count, count = data.Count, perPage = PerPage, currentPage = page, totalPages } });
        }
    }

    private static string Day(JsonObject o)
    {
        string date = (string?)o["date"]?["date"] ?? "";
        return date.Length > 10 ? date[..10] : date;
    }

    private static IResult Details(HttpRequest r, List<JsonObject> store, int id)
    {
        lock (Gate)
        {
            if (!Authorized(r)) return Unauthorized();
            var record = store.FirstOrDefault(o => (int?)o["id"] == id);
            return record == null ? Results.Json(new { status = 404, success = false }, statusCode: 404) : Results.Json(new { status = 200, success = true, data = record.DeepClone() });
        }
    }
}
