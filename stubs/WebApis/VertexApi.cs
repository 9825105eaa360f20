// Stand-in for the Vertex shop's integration API (not the real service): the calls the Vertex sync
// makes under /integration/api/v1/. The shop (its bearer token, languages, stores, brands and VAT
// classes) is seeded at POST /vertex/shop, customers and orders at POST /vertex/customers and
// /vertex/orders; the categories, products, quantities and images it is sent are kept and read back
// at GET /vertex/state. Every integration call needs the seeded bearer token.
using System.Text.Json.Nodes;

public static class VertexApi
{
    private static readonly object Gate = new();
    private static JsonObject Shop = new();
    private static readonly List<JsonObject> Customers = new();
    private static readonly List<JsonObject> Orders = new();
    private static readonly List<JsonObject> Categories = new();
    private static readonly List<JsonObject> Products = new();
    private static readonly List<JsonObject> Images = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/vertex/shop", (JsonObject body) =>
        {
            lock (Gate)
            {
                Shop = body;
                Customers.Clear(); Orders.Clear(); Categories.Clear(); Products.Clear(); Images.Clear();
                return Results.Ok();
            }
        });
        app.MapPost("/vertex/customers", (JsonObject body) => { lock (Gate) Customers.Add(body); return Results.Ok(); });
        app.MapPost("/vertex/orders", (JsonObject body) => { lock (Gate) Orders.Add(body); return Results.Ok(); });
        app.MapGet("/vertex/state", () =>
        {
            lock (Gate)
                return Results.Json(new JsonObject { ["Categories"] = Array(Categories), ["Products"] = Array(Products), ["Images"] = Array(Images) });
        });

        const string Api = "/integration/api/v1/";
        app.MapGet(Api + "Language/GetAllLanguages", (HttpRequest r) => Call(r, () => Shop["Languages"]?.DeepClone()));
        app.MapGet(Api + "Customer/GetCustomers", (HttpRequest r) => Call(r, () => Array(Customers)));
        // Orders made on or after the Date asked for.
        app.MapGet(Api + "Order/GetOrders", (HttpRequest r) => Call(r, () =>
        {
            DateTime from = DateTime.Parse(r.Query["Date"].ToString());
            return Array(Orders.Where(o => DateTime.Parse((string)o["cDate"]!) >= from));
        }));
        app.MapGet(Api + "Store/GetByFilter", (HttpRequest r) => Call(r, () =>
            new JsonObject { ["Data"] = new JsonArray(new JsonObject { ["ItemList"] = Shop["Stores"]?.DeepClone() ?? new JsonArray() }) }));
        app.MapGet(Api + "Manufacture/GetByFilter", (HttpRequest r) => Call(r, () =>
            new JsonObject { ["data"] = new JsonArray(new JsonObject { ["manufacturerItemList"] = Shop["Brands"]?.DeepClone() ?? new JsonArray() }) }));
        // The VAT classes whose Title equals the Value of the first condition.
        app.MapGet(Api + "VatClass/GetByFilter", (HttpRequest r) => Call(r, () =>
        {
            string title = (string)JsonNode.Parse(r.Query["Conditions"].ToString())![0]!["Value"]!;
            var found = (Shop["VatClasses"]?.AsArray() ?? new JsonArray()).Where(v => (string)v!["Title"]! == title).Select(v => v!.DeepClone());
            return new JsonObject { ["Data"] = new JsonArray(found.ToArray()) };
        }));
        app.MapGet(Api + "Category/GetAllCategory/{langId}", (HttpRequest r, string langId) => Call(r, () =>
            new JsonArray(Categories.Select(c => (JsonNode)new JsonObject { ["ID"] = (string)c["Id"]!, ["Name"] = NameIn(c["Items"], langId) }).ToArray())));
        app.MapPost(Api + "Category/CreateCategories", (HttpRequest r, JsonArray body) => Call(r, () =>
        {
            foreach (var category in body)
            {
                Categories.RemoveAll(c => (string)c["Id"]! == (string)category!["Id"]!);
                Categories.Add(category!.DeepClone().AsObject());
            }
            return new JsonObject { ["Success"] = true, ["Count"] = body.Count };
        }));
        app.MapGet(Api + "Product/GetAllProducts/{langId}", (HttpRequest r, string langId) => Call(r, () =>
            new JsonArray(Products.Select(p => (JsonNode)new JsonObject
            {
                ["upc"] = (string?)p["Upc"], ["sku"] = (string?)p["Sku"], ["model"] = (string?)p["Model"], ["name"] = NameIn(p["ListProductItem"], langId)
            }).ToArray())));
        app.MapPost(Api + "Product/CreateProducts", (HttpRequest r, JsonArray body) => Call(r, () =>
        {
            foreach (var product in body)
                Products.Add(product!.DeepClone().AsObject());
            return new JsonObject { ["Success"] = true, ["Count"] = body.Count };
        }));
        // Updates name the product by one of its fields (FieldName Upc, Sku, Model or Name) and its value.
        app.MapPost(Api + "Product/UpdateProducts", (HttpRequest r, JsonArray body) => Call(r, () =>
        {
            foreach (var update in body)
            {
                var product = Find((string)update!["FieldName"]!, (string)update["FieldValue"]!);
                if (product == null) return null;
                foreach (var field in update.AsObject().Where(f => f.Key != "ID"))
                    product[field.Key] = field.Value?.DeepClone();
            }
            return new JsonObject { ["Success"] = true, ["Count"] = body.Count };
        }));
        app.MapPost(Api + "Product/UpdateProductsQty", (HttpRequest r, JsonArray body) => Call(r, () =>
        {
            foreach (var update in body)
            {
                var product = Find((string)update!["FieldName"]!, (string)update["FieldValue"]!);
                if (product == null) return null;
                product["ListStore"] = update["StoreList"]!.DeepClone();
            }
            return new JsonObject { ["Success"] = true, ["Count"] = body.Count };
        }));
        app.MapPost(Api + "Image/AddImages", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            return Call(r, () =>
            {
                var files = new JsonArray(form.Files.GetFiles("Files").Select(f => (JsonNode)new JsonObject { ["FileName"] = f.FileName, ["Length"] = f.Length }).ToArray());
                if (files.Count == 0 || Find(form["FldName"].ToString(), form["FldValue"].ToString()) == null) return null;
                Images.Add(new JsonObject { ["FldName"] = form["FldName"].ToString(), ["FldValue"] = form["FldValue"].ToString(), ["Type"] = form["Type"].ToString(), ["Files"] = files });
                return new JsonObject { ["Success"] = true, ["Count"] = files.Count };
            });
        });
    }

    // Answers 401 without the shop's bearer token, 400 when the work finds nothing to act on (null).
    private static IResult Call(HttpRequest request, Func<JsonNode?> work)
    {
        lock (Gate)
        {
            string token = (string?)Shop["Token"] ?? "";
            if (token == "" || request.Headers.Authorization.ToString() != "Bearer " + token)
                return Results.Text("unauthorized", statusCode: 401);
            var answer = work();
            return answer == null ? Results.Text("no such record", statusCode: 400) : Results.Text(answer.ToJsonString(), "application/json");
        }
    }

    private static JsonObject? Find(string field, string value) => Products.FirstOrDefault(p => field == "Name"
        ? (p["ListProductItem"]?.AsArray() ?? new JsonArray()).Any(i => (string?)i!["Name"] == value)
        : (string?)p[field] == value);

    private static string? NameIn(JsonNode? items, string langId) =>
        (string?)(items?.AsArray().FirstOrDefault(i => string.Equals((string?)i!["LangID"], langId, StringComparison.OrdinalIgnoreCase)) ?? items?.AsArray().FirstOrDefault())?["Name"];

    private static JsonArray Array(IEnumerable<JsonObject> items) => new(items.Select(i => (JsonNode)i.DeepClone()).ToArray());
}
