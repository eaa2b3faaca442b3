// Stand-in server for the maker's cloud: the REST calls of Callisto ApiRequest and the app, on 127.0.0.1, answered from CloudState.
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Stubs.Server;

var builder = WebApplication.CreateBuilder(args);
// "--port 5080" and "--data <folder>" arrive as the configuration keys port and data.
var port = int.TryParse(builder.Configuration["port"], out var p) ? p : 5080;
var dataDir = Path.GetFullPath(builder.Configuration["data"]
    ?? Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory())?.FullName ?? Path.GetTempPath(), "artemis-cloud-data"));
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var state = new CloudState(dataDir, Path.Combine(AppContext.BaseDirectory, "users.json"));
const string SessionCookie = "ASP.NET_SessionId";

// Every call: one console line, the ASP.NET session cookie (kept or issued), and the POS.AppIdent header,
// which, when sent, has to name this venue.
app.Use(async (ctx, next) =>
{
    var sid = state.Session(ctx.Request.Cookies[SessionCookie], out var isNew);
    if (isNew)
        ctx.Response.Cookies.Append(SessionCookie, sid, new CookieOptions { HttpOnly = true, Path = "/" });
    var ident = ctx.Request.Headers["POS.AppIdent"].ToString();
    if (ident.Length > 0 && !string.Equals(ident, state.Venue.AppIdent, StringComparison.OrdinalIgnoreCase))
        await Fail(404, $"Unknown app ident '{ident}'").ExecuteAsync(ctx);
    else
        await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
});

app.MapGet("/api/Ping", () => Answer(new { ServerTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), state.Venue.AppIdent }, "pong"));

app.MapPost("/api/GetToken", async (HttpRequest req) =>
{
    var f = await Form(req);
    string grant = Field(f, "grant_type"), password = Field(f, "password"), userName = Field(f, "username");
    if (grant == null || password == null || (grant == "password" && userName == null))
        return Fail(400, "grant_type, password (and username for grant_type password) are required");
    UserRecord user = grant switch
    {
        "password" => state.FindUser(userName, password),
        "pin" => state.FindUserByPin(password),
        _ => null
    };
    if (grant != "password" && grant != "pin")
        return Fail(400, $"Unsupported grant_type '{grant}'");
    if (user == null)
        return Fail(401, "Wrong user name, password or PIN");
    return Answer(state.TokenAnswer(state.Issue(user.Guid, Field(f, "device_id"))), "Signed in");
});

app.MapPost("/api/ValidToken", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    return err ?? Answer(state.TokenAnswer(tok), "Token is valid");
});

app.MapPost("/api/RefreshToken", async (HttpRequest req) =>
{
    var f = await Form(req);
    string token = Field(f, "access_token"), secret = Field(f, "client_secret");
    if (token == null || secret == null)
        return Fail(400, "access_token and client_secret are required");
    if (!string.IsNullOrEmpty(state.Data.ClientSecret) && secret != state.Data.ClientSecret)
        return Fail(401, "Wrong client_secret");
    var tok = state.Refresh(token);
    if (tok == null)
        return Fail(401, "Token cannot be refreshed (unknown, revoked or expired)");
    var deviceToken = Field(f, "device_token");
    if (deviceToken != null)
        state.ChangeDevice(tok.DeviceId ?? Field(f, "device_id"), d => d.DeviceToken = deviceToken);
    return Answer(state.TokenAnswer(tok), "Token refreshed");
});

app.MapPost("/api/Logout", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    if (err != null)
        return err;
    state.Revoke(tok);
    return Answer(new { Guid = tok.UserGuid ?? tok.DeviceId }, "Logged out");
});

app.MapPost("/api/RegisterDevice", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    if (err != null)
        return err;
    if (tok.UserGuid == null)
        return Fail(401, "A user token is required to register a device");
    var deviceId = Field(f, "device_id");
    if (deviceId == null)
        return Fail(400, "device_id is required");
    var device = state.RegisterDevice(deviceId, Field(f, "device_name"), tok.UserGuid, req.Headers.UserAgent.ToString());
    var answer = JsonSerializer.SerializeToNode(state.TokenAnswer(state.Issue(null, deviceId))).AsObject();
    answer["DeviceName"] = device.Name;
    return Answer(answer, "Device registered");
});

// A new name comes with the device's new User-Agent (it starts with the name), kept with it.
app.MapPost("/api/UpdateDevice/SetName", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    var name = Field(f, "device_name");
    return err ?? (name == null ? Fail(400, "device_name is required")
        : ForDevice(tok, f, d => { d.Name = name; d.UserAgent = req.Headers.UserAgent.ToString(); }, d => new { d.DeviceId, d.Name }, "Device name stored"));
});

app.MapPost("/api/UpdateDevice/SetDeviceConfiguration", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    string code = Field(f, "device_code"), sett = f["device_sett"];
    return err ?? (code == null || sett == null ? Fail(400, "device_code and device_sett are required")
        : ForDevice(tok, f, d => d.Configurations[code] = sett, d => new { d.DeviceId, DeviceCode = code, d.Configurations.Count }, "Device configuration stored"));
});

app.MapPost("/api/VenueInformation", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    return err ?? Answer(state.Venue, "Venue information");
});

app.MapPost("/api/VenueInformation/Ident", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    return err ?? Answer(new { state.Venue.AppIdent, state.Venue.Subdomain, state.Venue.Name }, "Venue ident");
});

// Logs come with the user token, which is empty while nobody is signed in: those are kept as anonymous.
app.MapPost("/api/Log", async (HttpRequest req) =>
{
    var f = await Form(req);
    var token = Field(f, "access_token");
    var tok = state.FindAccess(token);
    if (token != null && tok == null)
        return Fail(401, "Invalid or expired token");
    string message = f["emsg"];
    if (message == null || !int.TryParse(Field(f, "etype"), out var type) || !long.TryParse(Field(f, "etime"), out var time))
        return Fail(400, "emsg, etype (number) and etime (Unix time) are required");
    var deviceId = tok != null && tok.UserGuid == null ? tok.DeviceId : Field(f, "device_id");
    state.ChangeDevice(deviceId, d => { });
    var id = state.WriteLog(new Dictionary<string, object>
    {
        ["DeviceId"] = deviceId, ["DeviceName"] = Field(f, "device_name"), ["UserGuid"] = tok?.UserGuid,
        ["Type"] = type, ["Time"] = time, ["Message"] = message
    }, Field(f, "edata"));
    return Answer(new { Id = id }, "Logged");
});

app.MapPost("/api/Notification/Token", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    string fcm = f["fcmt"];
    if (err != null)
        return err;
    if (fcm == null || !bool.TryParse(Field(f, "enable_notify"), out var enable))
        return Fail(400, "fcmt and enable_notify are required");
    return ForDevice(tok, f, d => { d.FcmToken = fcm.Length == 0 ? null : fcm; d.EnableNotify = enable; },
        d => state.TokenAnswer(tok), fcm.Length == 0 ? "Notification token cleared" : "Notification token stored");
});

app.MapPost("/api/Phone/State", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    string phoneNo = f["phone_no"];
    if (err != null)
        return err;
    if (phoneNo == null || !int.TryParse(Field(f, "state"), out var phoneState) || !int.TryParse(Field(f, "phone_dir"), out var dir))
        return Fail(400, "state, phone_no and phone_dir are required");
    return ForDevice(tok, f, d => { d.PhoneState = phoneState; d.PhoneNo = phoneNo; d.PhoneDirection = dir; d.PhoneTime = DateTime.UtcNow; },
        d => new { d.DeviceId, d.PhoneState, d.PhoneNo, d.PhoneDirection }, "Phone state stored");
});

app.MapPost("/api/Position/SetGPS", async (HttpRequest req) =>
{
    var (f, tok, err) = await Auth(req);
    if (err != null)
        return err;
    var alt = Field(f, "gps_alt");
    double altitude = 0;
    if (!Number(Field(f, "gps_lat"), out var lat) || !Number(Field(f, "gps_lng"), out var lng) || (alt != null && !Number(alt, out altitude))
        || !long.TryParse(Field(f, "time"), out var time))
        return Fail(400, "gps_lat, gps_lng and time are required numbers (gps_alt optional)");
    return ForDevice(tok, f, d => { d.Latitude = lat; d.Longitude = lng; d.Altitude = alt == null ? null : altitude; d.PositionTime = time; },
        d => new { d.DeviceId, d.Latitude, d.Longitude, d.Altitude, d.PositionTime }, "Position stored");
});

// The web pages the app opens with a token (cloud web, customer display): a plain page saying who is signed in.
app.MapGet("/api/OpenApp", (HttpRequest req) => Page(req, "Cloud web"));
app.MapGet("/api/OpenDisplay/CustomerDisplay", (HttpRequest req) => Page(req, "Customer display"));

app.MapSync(state);

app.MapFallback(() => Fail(404, "Unknown call"));
// The SignalR 2 hub PosHub on /signalr and POST /test/push (PosHub.cs).
PosHub.Map(app, state);

Console.WriteLine($"Stand-in cloud on http://127.0.0.1:{port}, data in {dataDir}");
app.Run();

// An answer is the object's properties plus Success and Message.
IResult Answer(object body, string message)
{
    var node = body as JsonObject ?? JsonSerializer.SerializeToNode(body).AsObject();
    node["Success"] = true;
    node["Message"] = message;
    return Results.Content(node.ToJsonString(CloudState.Plain), "application/json");
}

IResult Fail(int status, string message) =>
    Results.Content(new JsonObject { ["Success"] = false, ["Message"] = message }.ToJsonString(CloudState.Plain), "application/json", null, status);

async Task<IFormCollection> Form(HttpRequest req) => req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;

// A field left blank counts as missing.
string Field(IFormCollection f, string name) => string.IsNullOrWhiteSpace(f[name]) ? null : f[name].ToString();

bool Number(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

async Task<(IFormCollection, TokenRecord, IResult)> Auth(HttpRequest req)
{
    var f = await Form(req);
    var token = Field(f, "access_token");
    if (token == null)
        return (f, null, Fail(400, "access_token is required"));
    var tok = state.FindAccess(token);
    return (f, tok, tok == null ? Fail(401, "Invalid or expired token") : null);
}

// The device a call is about: a device token names it; with a user token it is the device_id sent.
IResult ForDevice(TokenRecord tok, IFormCollection f, Action<DeviceRecord> change, Func<DeviceRecord, object> answer, string message)
{
    var deviceId = tok.UserGuid == null ? tok.DeviceId : Field(f, "device_id") ?? tok.DeviceId;
    if (deviceId == null)
        return Fail(400, "device_id is required");
    if (!state.ChangeDevice(deviceId, change))
        return Fail(404, $"Unknown device '{deviceId}'");
    return Answer(answer(state.Device(deviceId)), message);
}

IResult Page(HttpRequest req, string title)
{
    var tok = state.FindAccess(req.Query["access_token"]);
    if (tok == null)
        return Results.Content($"<html><body><h1>{title}</h1><p>Invalid or expired token</p></body></html>", "text/html", null, 401);
    var who = state.User(tok.UserGuid)?.DisplayName ?? state.Device(tok.DeviceId)?.Name ?? tok.DeviceId;
    var target = req.Query["ReturnUrl"].ToString();
    return Results.Content($"<html><body><h1>{WebUtility.HtmlEncode(title)} - {WebUtility.HtmlEncode(state.Venue.Name)}</h1>" +
        $"<p>Signed in: {WebUtility.HtmlEncode(who)}</p><p>Page: {WebUtility.HtmlEncode(target)}</p></body></html>", "text/html");
}
