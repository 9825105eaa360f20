// Stand-in for the subscription manager API (not the real service). It is a licence server, so
// it always refuses: no login token and no subscription is ever granted.
public static class ManagerApi
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/api/User/apiAuth", () => Results.Text("login refused: no subscription is granted here", statusCode: 401));
        app.MapGet("/api/GateWay/GetSubscriptionsForElbeviaIntegration/{company}", (string company) => Results.Text("refused", statusCode: 401));
    }
}
