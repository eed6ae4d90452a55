// Stand-in for the program maker's web service that ApiClient.AppClient talks to: web-report sync
// (GET api/Transactions/MaxUpdate, POST api/Transactions, keeping what is posted; GET api/Transactions lists
// what was posted, for checks) and the device licence
// AppCopy, which always refuses. https on localhost with the certificate start.sh makes and trusts.
// Start: dotnet WebApi.dll --port 18443 --appid ZR-APP-1 --appkey ZR-KEY-1 --cert localhost.crt --key localhost.key [--data dir]
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var cfg = builder.Configuration;
int port = int.Parse(cfg["port"] ?? "18443");
string appId = cfg["appid"] ?? "", appKey = cfg["appkey"] ?? "";
if (appId == "" || appKey == "" || cfg["cert"] is not { } certFile || cfg["key"] is not { } keyFile)
{
    Console.Error.WriteLine("usage: WebApi --port 18443 --appid ID --appkey KEY --cert cert.pem --key key.pem [--data dir]");
    return 2;
}
var cert = X509Certificate2.CreateFromPemFile(certFile, keyFile);
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(port, o => o.UseHttps(cert)));
var app = builder.Build();
var store = new Store(cfg["data"]);

// One line per call, for the logs of runs and CI
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

// Every call carries the app id and secret key in the headers AppID and APIKey (AppClient); others are refused.
app.Use(async (ctx, next) =>
{
    if (ctx.Request.Headers["AppID"].ToString() != appId || ctx.Request.Headers["APIKey"].ToString() != appKey)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsJsonAsync(new { code = "Unauthorized", message = "Unknown app id or secret key" });
        return;
    }
    await next();
});

// The highest UpdateNo held for the app, 0 when none; the body is the bare number (SynClient int.Parses it).
app.MapGet("/api/Transactions/MaxUpdate", (string? AppID) => Results.Text(store.MaxUpdate((AppID ?? "").Trim()).ToString()));

// Keeps the posted rows (a JSON array of objects with AppID and UpdateNo), each post appended as it came.
app.MapPost("/api/Transactions", async (HttpRequest req) =>
{
    JsonNode? body;
    try { body = await JsonNode.ParseAsync(req.Body); }
    catch (JsonException) { return Results.Json(new { code = "Invalid-Request", message = "The body is not JSON" }, statusCode: 400); }
    if (body is not JsonArray rows || rows.Any(r => r is not JsonObject o || !o.TryGetPropertyValue("UpdateNo", out var n) || n is not JsonValue v || !v.TryGetValue<int>(out _)))
        return Results.Json(new { code = "Invalid-Request", message = "The body must be an array of rows, each with an integer UpdateNo" }, statusCode: 400);
    store.Add(rows.Cast<JsonObject>().ToList());
    return Results.Json(new { received = rows.Count });
});

// What was posted for the app, in the order it came (for checks of runs and tests).
app.MapGet("/api/Transactions", (string? AppID) => Results.Text(store.List((AppID ?? "").Trim()), "application/json"));

// Device licence copy: a licence server refusing. It gives no RegCode to anyone.
app.MapGet("/AppCopy", (string? CustID, string? PCNO, string? AppNO) =>
    Results.Json(new { code = "Licence-Refused", message = $"No licence is issued for customer {CustID}, device {PCNO}, app {AppNO}" }, statusCode: 403));

Console.WriteLine($"web service stand-in on https://localhost:{port} (app {appId})");
app.Run();
return 0;

/// <summary>The posted rows per app (AppID of each row), in memory and, with a data folder, in one JSON file per app.</summary>
class Store
{
    readonly string? dir;
    readonly Dictionary<string, JsonArray> apps = new(StringComparer.OrdinalIgnoreCase);
    readonly object gate = new();

    public Store(string? dir)
    {
        this.dir = dir;
        if (dir == null) return;
        Directory.CreateDirectory(dir);
        foreach (var f in Directory.GetFiles(dir, "*.json"))
            Add(JsonNode.Parse(File.ReadAllText(f))!.AsArray().Cast<JsonObject>().ToList(), save: false);
    }

    static string AppOf(JsonObject row) => row["AppID"] is JsonValue v && v.TryGetValue<string>(out var s) ? s.Trim() : "";

    public int MaxUpdate(string app)
    {
        lock (gate) return apps.TryGetValue(app, out var rows) ? rows.Select(r => r!["UpdateNo"]!.GetValue<int>()).DefaultIfEmpty(0).Max() : 0;
    }

    public string List(string app)
    {
        lock (gate) return apps.TryGetValue(app, out var rows) ? rows.ToJsonString() : "[]";
    }

    public void Add(List<JsonObject> rows, bool save = true)
    {
        lock (gate)
        {
            foreach (var r in rows)
            {
                if (!apps.TryGetValue(AppOf(r), out var held)) apps[AppOf(r)] = held = new JsonArray();
                held.Add(r.DeepClone());
            }
            if (save && dir != null)
                foreach (var app in rows.Select(AppOf).Distinct())
                    File.WriteAllText(Path.Combine(dir, Uri.EscapeDataString(app == "" ? "_" : app) + ".json"), apps[app].ToJsonString());
        }
    }
}
