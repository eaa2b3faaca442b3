// Example: the libraries at work. Start the stand-in server first
// (dotnet run --project stubs/Server -- --port 5080 --data <folder>), then
// dotnet run --project examples/LibraryExample -- [server URL] [maximum discount]
using Artemis.Bussiness.Papers;
using Callisto.Api.Core;
using Callisto.Api.Data.Response;
using Tools.TlsResources;

// The first argument is the server URL; the default matches the port the example server is started
// on.
var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
// decimal.Parse uses the current culture and throws on text it can't read; the default is 12.
var maxDiscount = args.Length > 1 ? decimal.Parse(args[1]) : 12m;

// Pads the call name to 18 characters, and prefers the message in the response body over the
// response's own message.
static void Print<T>(string call, ApiResponse<T> answer) where T : ApiResponseBase =>
    Console.WriteLine($"{call,-18} {(answer.IsSuccessStatusCode ? "ok" : "failed")}: {answer.Response?.Message ?? answer.Message}");

var api = new ApiRequest(url, "demo", "example-device", "Example till");

var token = api.GetAccessToken("owner@demo.local", "owner123");
Print("GetAccessToken", token);
if (token.IsSuccessStatusCode)
{
    // Shows the token's first eight characters, and reads TokenExpiration as Unix seconds shown in
    // local time.
    Console.WriteLine($"  token {token.Response.AccessToken[..8]}..., valid until {DateTimeOffset.FromUnixTimeSeconds(token.Response.TokenExpiration).LocalDateTime}");
    var device = api.RegisterDevice(token.Response.AccessToken);
    Print("RegisterDevice", device);
    // Uses the device's own token; if registration failed, ?. passes null.
    Print("UpdateDeviceName", await api.UpdateDeviceNameAsync(device.Response?.AccessToken, "Example till 2"));
    Print("LogEvent", await api.LogEventAsync(token.Response.AccessToken, "Example log event", "Sent by examples/LibraryExample"));
}
Print("Ping", api.Ping());
if (token.IsSuccessStatusCode)
    Print("LogoutUser", await api.LogoutUserAsync(token.Response.AccessToken));

Console.WriteLine($"{nameof(Tools2Lang.Yes)} / {nameof(Tools2Lang.No)}: {Tools2Lang.Yes} / {Tools2Lang.No}");
Console.WriteLine($"{nameof(Tools2Lang.AccessDenied)}: {Tools2Lang.AccessDenied}");
Console.WriteLine($"{nameof(Tools2Lang.EmailInvalidFormat)}: {Tools2Lang.EmailInvalidFormat}");
// Joins the discount steps that DiscountRulesResolver.Resolve returns for the maximum.
Console.WriteLine($"Discount steps up to {maxDiscount}: {string.Join(", ", DiscountRulesResolver.Resolve(maxDiscount))}");
