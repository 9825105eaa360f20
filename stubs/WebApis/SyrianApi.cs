// Stand-in for the Syrian tax service's e-invoicing API (not the real service). The first login of
// a tax number registers its account; later logins must match it. Each bill posted with a valid
// Bearer token is checked and answered with a number, or with the wrong items and taxes found.
using System.Collections.Concurrent;
using System.Text.Json;

public static class SyrianApi
{
    public record Login(string userName, string passWord, string taxNumber);
    public record SentItem(Guid BillID, string Item, double Amount);
    public record SentTax(string Tax, double Value);
    public record Bill(Guid ID, string BillNumber, string Code, string LinkID, string Currency, decimal BillValue,
        decimal ReturnedBillValue, decimal ExpenseValue, string ExpenseType, List<SentTax> BillTaxes, List<SentItem> BillItems);

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    static readonly ConcurrentDictionary<string, Login> Accounts = new();
    static readonly ConcurrentDictionary<string, string> Tokens = new();
    // "taxNumber/billID" of each accepted bill -> its number
    static readonly ConcurrentDictionary<string, string> Accepted = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/Taxapi/api/account/AccountingSoftwarelogin", async (HttpRequest request) =>
        {
            var login = await request.ReadFromJsonAsync<Login>(Json);
            if (string.IsNullOrEmpty(login?.userName) || string.IsNullOrEmpty(login.passWord) || string.IsNullOrEmpty(login.taxNumber))
                return Results.Json(new { succeed = false, message = "user name, password and tax number are required" });
            var account = Accounts.GetOrAdd(login.taxNumber, login);
            if (account.userName != login.userName || account.passWord != login.passWord)
                return Results.Json(new { succeed = false, message = "wrong user name or password" });
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = login.taxNumber;
            return Results.Json(new { succeed = true, message = "", data = new { token = "Bearer " + token } });
        });
        app.MapPost("/api/Bill/AddBill", (HttpRequest request) => Receive(request, "bill"));
        app.MapPost("/api/Bill/AddReturnedBill", (HttpRequest request) => Receive(request, "returned"));
        app.MapPost("/api/Expenses/AddExpense", (HttpRequest request) => Receive(request, "expense"));
    }

    static async Task<IResult> Receive(HttpRequest request, string kind)
    {
        string auth = request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ") || !Tokens.TryGetValue(auth.Substring(7), out var taxNumber))
            return Results.Text("invalid token", statusCode: 401);
        var bill = await request.ReadFromJsonAsync<Bill>(Json);
        if (Accepted.TryGetValue(taxNumber + "/" + bill.ID, out var known))
            return Results.Json(new { succeed = true, message = "already received", data = new { randomNumber = known } });

        decimal value = kind == "bill" ? bill.BillValue : kind == "returned" ? bill.ReturnedBillValue : bill.ExpenseValue;
        string message = string.IsNullOrEmpty(bill.BillNumber) || string.IsNullOrEmpty(bill.Code) || string.IsNullOrEmpty(bill.Currency) ? "number, code and currency are required"
            : value <= 0 ? "the value must be above zero"
            : kind == "expense" && string.IsNullOrEmpty(bill.ExpenseType) ? "the expense type is required"
            : kind == "returned" && !(Guid.TryParse(bill.LinkID, out var link) && Accepted.ContainsKey(taxNumber + "/" + link)) ? "the returned bill links to no accepted bill"
            : kind != "expense" && (bill.BillItems == null || bill.BillItems.Count == 0) ? "the bill has no items"
            : null;
        var wrongItems = kind == "expense" ? new List<SentItem>() : (bill.BillItems ?? new()).Where(i => string.IsNullOrEmpty(i.Item) || i.Amount <= 0).ToList();
        var wrongTaxes = (bill.BillTaxes ?? new()).Where(t => string.IsNullOrEmpty(t.Tax) || t.Value < 0 || (decimal)t.Value > value).ToList();
        if (message != null || wrongItems.Count > 0 || wrongTaxes.Count > 0)
            return Results.Json(new { succeed = false, message = message ?? "wrong items or taxes: ", WrongItems = wrongItems, WrongTaxes = wrongTaxes });

        string number = Random.Shared.NextInt64(1_000_000_000, 10_000_000_000).ToString();
        Accepted[taxNumber + "/" + bill.ID] = number;
        return Results.Json(new { succeed = true, message = "accepted", data = new { randomNumber = number } });
    }
}
