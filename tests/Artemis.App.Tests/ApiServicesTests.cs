/*
 * Runs the app's ApiServices and a plain ApiRequest against the StandInServer fixture. The
 * constructor points Settings.ServiceURL and Settings.AppIdent at the fixture. Dispose restores
 * the saved URL, ident and device name and clears the person and device credentials, so the next
 * test in the shared app collection starts signed out. Each test then checks what the server
 * stored through the fixture's Device and Logs readers.
 */
using System.Diagnostics;
using Artemis.App.Helpers;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Artemis.Tests;
using Callisto.Api.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Tests;

/// <summary>
/// The running program's ApiServices against the stand-in server; the settings it reads are set here and put back after each test.
/// </summary>
[Collection("app")]
public class ApiServicesTests : IClassFixture<StandInServer>, IDisposable
{
    private readonly StandInServer _server;
    /// <summary>
    /// Field initializers run before the constructor body, so this tuple holds the settings as they
    /// were before the constructor overwrote them.
    /// </summary>
    private readonly (string Url, string Ident, string Name) _saved = (Settings.ServiceURL, Settings.AppIdent, Settings.DeviceName);
    private readonly Services.ApiServices _api = App.ApiService;

    /// <summary>
    /// Resolved from the app's container and cast to the concrete types, because Dispose needs
    /// their members to drop the signed-in user and the device token.
    /// </summary>
    private static PersonService Person => (PersonService)MauiProgram.Services.GetRequiredService<IAuthPerson>();
    private static DeviceSettings Device => (DeviceSettings)MauiProgram.Services.GetRequiredService<IApiConfigBaseProvider>();

    public ApiServicesTests(StandInServer server)
    {
        _server = server;
        Settings.ServiceURL = server.Url;
        Settings.AppIdent = StandInServer.AppIdent;
    }

    public void Dispose()
    {
        (Settings.ServiceURL, Settings.AppIdent, Settings.DeviceName) = _saved;
        Person.UserCredentials = null;
        Device.ClearCredentials();
    }

    /// <summary>
    /// A new ApiRequest on each read, built from the fixture URL, the app ident and whatever
    /// Settings.DeviceID holds at that moment.
    /// </summary>
    private ApiRequest Request => new(_server.Url, StandInServer.AppIdent, Settings.DeviceID);

    private static CredentialsTokenBase Credentials(string token, long expiration) => new() { AccessToken = token, TokenExpiration = expiration };

    [Fact]
    public async Task Device_name_is_updated_with_an_ascii_user_agent()
    {
        var request = Request;
        // Signs in with the fixture's user name and password, then registers the device with that
        // user token. DeviceSettings is handed the device token and its expiration so that later
        // ApiServices calls go out as this device.
        var device = request.RegisterDevice(request.GetAccessToken(StandInServer.UserName, StandInServer.Password).Response.AccessToken).Response;
        Device.UpdateCredentials(Credentials(device.AccessToken, device.TokenExpiration));
        Settings.DeviceName = "Pokladňa č. 1";
        // SetUserAgent is called after DeviceName changes, so the User-Agent it builds carries the
        // new name.
        _api.SetUserAgent();

        var result = await _api.UpdateDeviceNameAsync("Pokladňa č. 1");

        Assert.True(result.Response, result.Message);
        var stored = _server.Device(Settings.DeviceID);
        Assert.Equal("Pokladňa č. 1", (string)stored["Name"]);
        // The stored name keeps its diacritics, while the stored User-Agent starts with the same
        // name in plain ASCII letters. The next assert checks every character lies between space
        // and tilde.
        Assert.StartsWith("Name:Pokladna c. 1; ", (string)stored["UserAgent"]);
        Assert.All((string)stored["UserAgent"], c => Assert.InRange(c, ' ', '~'));
    }

    [Fact]
    public void Api_availability_pings_the_server_and_reports_an_unreachable_one()
    {
        Assert.True(_api.IsAPIAvailable().Response);

        // The port comes from StandInServer.FreePort, and the asserts expect this check to fail
        // with ErrorNo 1, while the fixture URL above answers.
        var down = _api.IsValidURL($"http://127.0.0.1:{StandInServer.FreePort()}", StandInServer.AppIdent);

        Assert.False(down.Response);
        Assert.Equal(1, down.ErrorNo);
    }

    [Fact]
    public async Task Log_and_support_log_reach_the_server_and_a_long_subject_goes_whole_into_the_data()
    {
        // A 36-character GUID plus 200 x's gives 236 characters. The asserts expect the log's
        // Message to hold only the first 150, while the whole subject still appears elsewhere in
        // the stored log text.
        var subject = Guid.NewGuid() + new string('x', 200);
        Assert.True((await _api.LogToWebAsync(subject)).Response);
        Assert.True((await _api.LogToWebSupportAsync("support " + subject[..36], "support data", TraceEventType.Information)).Response);

        var logs = _server.Logs();
        Assert.Contains($"\"Message\":\"{subject[..150]}\"", logs);
        Assert.Contains(subject, logs);
        Assert.Contains("support " + subject[..36], logs);
        Assert.Contains("support data", logs);
    }
}
