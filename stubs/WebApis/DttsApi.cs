// Stand-in for the DTTS drug track-and-trace SOAP service (not the real service). Accounts and
// drugs are seeded with POST /dtts/seed {"accounts":{"user":"password"},"drugs":{"GTIN":"name"}};
// every service checks Basic auth against the accounts. DrugListService answers the seeded drugs;
// each notification (sale, sale cancel, deactivation, transfer, accept) is checked against the
// fields of its envelope, kept, and answered with a new NOTIFICATIONID; GET /dtts/notifications
// lists the ones kept.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

public static class DttsApi
{
    record Seed(Dictionary<string, string> Accounts, Dictionary<string, string> Drugs);
    record Product(string GTIN, string SN, string BN, string XD);
    record Notification(long NotificationId, string Service, string Account, Dictionary<string, string> Fields, List<Product> Products);

    static readonly ConcurrentDictionary<string, string> accounts = new();
    static readonly ConcurrentDictionary<string, string> drugs = new();
    static readonly ConcurrentQueue<Notification> notifications = new();
    static long lastId = 1000;

    // The header fields each notification must carry besides its products.
    static readonly Dictionary<string, string[]> fields = new()
    {
        ["PharmacySaleService"] = new[] { "GLN", "PATIENTNATIONALID", "PRESCRIPTIONID", "PRESCRIPTIONDATE" },
        ["PharmacySaleCancelService"] = new[] { "GLN", "PATIENTNATIONALID", "PRESCRIPTIONID", "PRESCRIPTIONDATE" },
        ["DeactivationService"] = new[] { "DR", "DT" },
        ["TransferService"] = new[] { "TOGLN", "DT" },
        ["AcceptService"] = new[] { "FROMGLN", "DT" },
    };

    public static void Map(WebApplication app)
    {
        app.MapPost("/dtts/seed", (Seed seed) =>
        {
            foreach (var a in seed.Accounts ?? new()) accounts[a.Key] = a.Value;
            foreach (var d in seed.Drugs ?? new()) drugs[d.Key] = d.Value;
            return Results.Ok();
        });
        app.MapGet("/dtts/notifications", () => Results.Json(notifications.ToArray()));
        app.MapPost("/DrugListService/DrugListService", async (HttpRequest request) =>
        {
            var (account, body, error) = await Read(request, "DrugListService");
            if (error != null) return error;
            var list = new XElement("DRUGLIST", drugs.OrderBy(d => d.Key).Select(d => new XElement("DRUG", new XElement("GTIN", d.Key), new XElement("DRUGNAME", d.Value))));
            return Reply("DrugListService", list);
        });
        foreach (var service in fields.Keys)
            app.MapPost($"/{service}/{service}", (HttpRequest request) => Notify(request, service));
    }

    static async Task<IResult> Notify(HttpRequest request, string service)
    {
        var (account, body, error) = await Read(request, service);
        if (error != null) return error;
        var values = new Dictionary<string, string>();
        foreach (var name in fields[service])
        {
            string value = body.Element(name)?.Value ?? "";
            bool ok = name.EndsWith("GLN") ? value.Length == 13 && value.All(char.IsDigit)
                : name == "PATIENTNATIONALID" ? value.Length == 10 && value.All(char.IsDigit)
                : name is "DT" or "PRESCRIPTIONDATE" ? IsDate(value)
                : value != "";
            if (!ok) return Fault(400, "invalid " + name + ": '" + value + "'");
            values[name] = value;
        }
        var products = new List<Product>();
        foreach (var p in body.Element("PRODUCTLIST")?.Elements("PRODUCT") ?? Enumerable.Empty<XElement>())
        {
            var product = new Product((string)p.Element("GTIN") ?? "", (string)p.Element("SN") ?? "", (string)p.Element("BN") ?? "", (string)p.Element("XD") ?? "");
            if (!drugs.ContainsKey(product.GTIN)) return Fault(400, "GTIN not on the drug list: '" + product.GTIN + "'");
            if (product.SN == "" || product.BN == "" || !IsDate(product.XD)) return Fault(400, "invalid product " + product.GTIN + " SN '" + product.SN + "'");
            products.Add(product);
        }
        if (products.Count == 0) return Fault(400, "no PRODUCT in PRODUCTLIST");
        long id = Interlocked.Increment(ref lastId);
        notifications.Enqueue(new Notification(id, service, account, values, products));
        return Reply(service, new XElement("NOTIFICATIONID", id));
    }

    // Checks Basic auth and that the body is a SOAP envelope holding <service>Request.
    static async Task<(string, XElement, IResult)> Read(HttpRequest request, string service)
    {
        string header = request.Headers.Authorization.ToString();
        string[] credentials = header.StartsWith("Basic ") ? Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2) : new string[0];
        if (credentials.Length != 2 || !accounts.TryGetValue(credentials[0], out var password) || password != credentials[1])
            return (null, null, Fault(401, "authentication failed"));
        try
        {
            var envelope = XElement.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            var body = envelope.Elements().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault();
            if (envelope.Name.LocalName != "Envelope" || body?.Name.LocalName != service + "Request")
                return (null, null, Fault(400, "expected a SOAP envelope with " + service + "Request"));
            return (credentials[0], body, null);
        }
        catch (System.Xml.XmlException ex)
        {
            return (null, null, Fault(400, "not XML: " + ex.Message));
        }
    }

    static bool IsDate(string value) => DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace dtts = "urn:dtts";

    static IResult Reply(string service, XElement content) =>
        Results.Text(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "S", soap),
            new XElement(soap + "Body", new XElement(dtts + (service + "Response"), new XAttribute(XNamespace.Xmlns + "ns2", dtts), content))).ToString(), "text/xml");

    static IResult Fault(int status, string message) =>
        Results.Text(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "S", soap), new XElement(soap + "Body", new XElement(soap + "Fault",
            new XElement("faultcode", "S:Client"), new XElement("faultstring", message)))).ToString(), "text/xml", statusCode: status);
}
