// Stand-in for the outside web APIs (not the real services): one small ASP.NET Core host on
// loopback that serves every API the project calls. Each API lives in its own file as a static
// class with a public static Map(WebApplication) method; all of them are mapped here.
// Start: dotnet stubs/WebApis/bin/Release/net10.0/WebApis.dll --urls http://127.0.0.1:18080
using System.Reflection;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();

// Every request is printed, so a run shows what the stand-in received.
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

foreach (var type in typeof(Program).Assembly.GetTypes())
{
    type.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WebApplication) })?.Invoke(null, new object[] { app });
}

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("listening on " + string.Join(", ", app.Urls)));
app.Run();
