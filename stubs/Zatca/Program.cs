// Stand-in for the ZATCA Fatoora API (v2): HTTP on 127.0.0.1 serving the endpoints the e-invoicing client calls,
// under each environment's base path. Start: dotnet Zatca.dll --port 18080 --otp 123456
using System.Text.Json;
using Zatca;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
string port = builder.Configuration["port"] ?? "18080";
string otp = builder.Configuration["otp"] ?? "123456";
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
var app = builder.Build();
// One CA and one set of CSIDs serve all three base paths, so a CSID issued under simulation also
// authenticates under core. The real environments each issue and accept their own CSIDs.
var ca = new TestCa();

// One line per call, for the logs of runs and CI
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
});

foreach (string basePath in new[] { "/e-invoicing/developer-portal", "/e-invoicing/simulation", "/e-invoicing/core" })
{
    var g = app.MapGroup(basePath);
    // reachability probe of the client
    g.MapMethods("/", new[] { "GET", "HEAD" }, () => Results.Text("ZATCA Fatoora API stand-in\n"));
    g.MapPost("/compliance", Post(false, Compliance));
    g.MapPost("/production/csids", Post(true, ProductionCsid));
    g.MapPost("/compliance/invoices", Post(true, (_, body) => Invoice(body, "compliance")));
    g.MapPost("/invoices/reporting/single", Post(true, (_, body) => Invoice(body, "reporting")));
    g.MapPost("/invoices/clearance/single", Post(true, (_, body) => Invoice(body, "clearance")));
}
Console.WriteLine($"ZATCA Fatoora API stand-in on http://127.0.0.1:{port} (OTP {otp})");
app.Run();

Delegate Post(bool auth, Func<HttpContext, JsonElement, IResult> run) =>
    (Func<HttpContext, Task<IResult>>)(ctx => Handle(ctx, auth, body => run(ctx, body)));

// Common part of every POST: Accept-Version V2, Basic auth where ZATCA asks for it, JSON body
async Task<IResult> Handle(HttpContext ctx, bool auth, Func<JsonElement, IResult> run)
{
    if (!string.Equals(ctx.Request.Headers["Accept-Version"].ToString(), "V2", StringComparison.OrdinalIgnoreCase))
        return Results.Text("This Version is not supported or not provided in the header.", statusCode: 406);
    if (auth && ca.Authenticate(ctx.Request.Headers.Authorization.ToString()) is not { } csid)
        return Results.StatusCode(401);
    JsonElement body;
    try { body = (await JsonDocument.ParseAsync(ctx.Request.Body)).RootElement; }
    catch (JsonException) { return Results.Json(new { code = "Invalid-Request", message = "The request body is not JSON" }, statusCode: 400); }
    if (body.ValueKind != JsonValueKind.Object)
        return Results.Json(new { code = "Invalid-Request", message = "The request body is not a JSON object" }, statusCode: 400);
    return run(body);
}

static string? Str(JsonElement body, string name) =>
    body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

object Issued(Csid c, string? tokenType) => tokenType == null
    ? new { requestID = c.RequestId, dispositionMessage = "ISSUED", binarySecurityToken = c.BinarySecurityToken, secret = c.Secret, errors = (object?)null }
    : new { requestID = c.RequestId, tokenType, dispositionMessage = "ISSUED", binarySecurityToken = c.BinarySecurityToken, secret = c.Secret, errors = (object?)null };

// POST /compliance: compliance CSID from the CSR, when the OTP is the one this stand-in was started with
IResult Compliance(HttpContext ctx, JsonElement body)
{
    if (ctx.Request.Headers["OTP"].ToString() != otp)
        return Results.Json(new { code = "Invalid-OTP", message = "The provided OTP is invalid" }, statusCode: 400);
    var csr = TestCa.ReadCsr(Str(body, "csr"), out string why);
    if (csr == null)
        return Results.Json(new { code = "Invalid-CSR", message = why }, statusCode: 400);
    return Results.Json(Issued(ca.Issue(csr, false), null));
}

// POST /production/csids: production CSID for the CSR of a compliance request (Basic auth with that compliance CSID)
IResult ProductionCsid(HttpContext ctx, JsonElement body)
{
    var me = ca.Authenticate(ctx.Request.Headers.Authorization.ToString())!;
    long.TryParse(Str(body, "compliance_request_id"), out long id);
    if (me.Production || ca.ByRequestId(id) is not { } compliance || compliance.BinarySecurityToken != me.BinarySecurityToken)
        return Results.Json(new { code = "Invalid-Request-ID", message = "The compliance_request_id does not belong to the compliance CSID used" }, statusCode: 400);
    return Results.Json(Issued(ca.Issue(compliance.Csr, true), "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3"));
}

// The three invoice calls: check for real, then answer as ZATCA does (200 PASS, 202 WARNING, 400 ERROR)
IResult Invoice(JsonElement body, string call)
{
    string? invoice = Str(body, "invoice");
    var chk = InvoiceCheck.Run(Str(body, "invoiceHash"), Str(body, "uuid"), invoice, ca);
    if (call == "reporting" && chk.Simplified == false)
        chk.Errors.Add(new("ERROR", "invalid-invoice-type", "INVOICE_TYPE_ERRORS", "A standard tax invoice (01) must be sent to clearance, not reporting", "ERROR"));
    if (call == "clearance" && chk.Simplified == true)
        chk.Errors.Add(new("ERROR", "invalid-invoice-type", "INVOICE_TYPE_ERRORS", "A simplified tax invoice (02) must be sent to reporting, not clearance", "ERROR"));
    bool ok = chk.Errors.Count == 0;
    int http = !ok ? 400 : chk.Warnings.Count > 0 ? 202 : 200;
    bool clearance = call == "clearance" || (call == "compliance" && chk.Simplified == false);
    if (call == "clearance")
        return Results.Json(new
        {
            validationResults = chk.ValidationResults,
            clearanceStatus = ok ? "CLEARED" : "NOT_CLEARED",
            clearedInvoice = ok ? chk.ClearedInvoice(invoice!) : null
        }, statusCode: http);
    return Results.Json(new
    {
        validationResults = chk.ValidationResults,
        reportingStatus = clearance ? null : ok ? "REPORTED" : "NOT_REPORTED",
        clearanceStatus = clearance ? ok ? "CLEARED" : "NOT_CLEARED" : null,
        qrSellertStatus = (string?)null,
        qrBuyertStatus = (string?)null
    }, statusCode: http);
}
