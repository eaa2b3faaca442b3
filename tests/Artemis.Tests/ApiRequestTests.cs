/*
 * Checks ApiRequest against StandInServer, shared through IClassFixture. Each test builds a client
 * with a fresh device id, so the server's device records and logs can be told apart by that id.
 * Most calls are made both sync and async, and their parsed answers are compared with what the
 * server stores, read back through server.Device and server.Logs. User tokens come from a password
 * sign-in with the fixture's credentials; device calls use the token returned when a device is
 * registered with such a token.
 */
using System.Net;
using Callisto.Api.Core;
using Callisto.Api.Data.Response;
using static Artemis.Tests.StandInServer;

namespace Artemis.Tests;

/// <summary>
/// ApiRequest against the stand-in cloud server: each call reaches it and comes back parsed, sync and async.
/// </summary>
public class ApiRequestTests(StandInServer server) : IClassFixture<StandInServer>
{
    /// <summary>
    /// The base URL gets a trailing slash, and the new Guid device id is handed back through out so
    /// the test can look up its device record.
    /// </summary>
    private ApiRequest NewApi(out string deviceId) => new(server.Url + "/", AppIdent, deviceId = Guid.NewGuid().ToString(), "Till 1");

    private static string UserToken(ApiRequest api) => api.GetAccessToken(UserName, Password).Response.AccessToken;

    /// <summary>A device registered by the owner: its ApiRequest, id and device token.</summary>
    private (ApiRequest Api, string Id, string Token) RegisteredDevice()
    {
        var api = NewApi(out var id);
        // Registering needs a user token; the access token in its answer is the device's own token
        // for the device calls.
        return (api, id, api.RegisterDevice(UserToken(api)).Response.AccessToken);
    }

    [Fact]
    public void Open_app_and_open_display_urls_carry_the_token()
    {
        var api = NewApi(out _);
        // The token is URL-escaped in the query, so "a+b" becomes a%2Bb.
        Assert.Equal(server.Url + "/api/OpenApp?access_token=a%2Bb", api.GetOpenAppUrl("a+b"));
        Assert.Equal(server.Url + "/api/OpenDisplay/CustomerDisplay?access_token=a%2Bb", api.GetOpenDisplayAppUrl("a+b"));
    }

    [Fact]
    public async Task Access_token_by_password_and_by_pin()
    {
        var api = NewApi(out _);
        var answers = new[]
        {
            api.GetAccessToken(UserName, Password), await api.GetAccessTokenAsync(UserName, Password),
            api.GetAccessTokenPin(Pin), await api.GetAccessTokenPinAsync(Pin)
        };
        foreach (var answer in answers)
            Assert.True(api.ValidAccessToken(answer.Response.AccessToken).IsSuccessStatusCode, answer.RawResponse);
        // The four logins give four distinct tokens, so no call hands back another's token.
        Assert.Equal(4, answers.Select(a => a.Response.AccessToken).Distinct().Count());
    }

    [Fact]
    public async Task Wrong_password_or_pin_is_a_failed_response_with_the_servers_answer()
    {
        var api = NewApi(out _);
        foreach (var answer in new[] { api.GetAccessToken(UserName, "wrong"), await api.GetAccessTokenPinAsync("0000") })
        {
            Assert.False(answer.IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
            Assert.False(answer.Response.Success);
            // For both a wrong password and a wrong PIN, the server's failure message mentions
            // PIN.
            Assert.Contains("PIN", answer.Response.Message);
        }
    }

    [Fact]
    public async Task Refresh_token_gives_a_new_pair_and_retires_the_old_one()
    {
        var api = NewApi(out _);
        var first = api.GetAccessToken(UserName, Password).Response;
        // The first refresh is given the first access token and the second is given the refresh
        // token of the new pair; after the first refresh the old access token no longer validates.
        var second = api.RefreshToken(first.AccessToken);
        Assert.True(second.IsSuccessStatusCode, second.RawResponse);
        Assert.False(api.ValidAccessToken(first.AccessToken).IsSuccessStatusCode);
        var third = await api.RefreshTokenAsync(second.Response.RefreshToken);
        Assert.True((await api.ValidAccessTokenAsync(third.Response.AccessToken)).IsSuccessStatusCode, third.RawResponse);
        // The expiry is in Unix seconds and lies after now.
        Assert.True(third.Response.TokenExpiration > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    [Fact]
    public async Task Venue_ident_and_information()
    {
        var api = NewApi(out _);
        var token = UserToken(api);
        Assert.Equal(AppIdent, api.GetVenueIdent(token).Response.AppIdent);
        Assert.Equal(AppIdent, (await api.GetVenueIdentAsync(token)).Response.AppIdent);
        Assert.Equal("Demo Bistro", api.GetVenueInformation(token).Response.Name);
        Assert.Equal("Demo Bistro", (await api.GetVenueInformationAsync(token)).Response.Name);
    }

    [Fact]
    public async Task Log_event_is_stored_with_its_data_also_without_a_token()
    {
        var api = NewApi(out var id);
        Assert.True(api.LogEvent(UserToken(api), "sync log " + id, "details " + id, 2).IsSuccessStatusCode);
        // A null token still logs; the logs must hold both messages and the details, each tagged
        // with this device id.
        Assert.True((await api.LogEventAsync(null, "async log " + id)).IsSuccessStatusCode);
        var logs = server.Logs();
        Assert.Contains("sync log " + id, logs);
        Assert.Contains("details " + id, logs);
        Assert.Contains("async log " + id, logs);
    }

    [Fact]
    public async Task Fcm_token_is_stored_and_cleared()
    {
        var (api, id, token) = RegisteredDevice();
        Assert.True(api.SetNotificationFCMToken(token, "fcm-1").IsSuccessStatusCode);
        Assert.Equal("fcm-1", (string)server.Device(id)["FcmToken"]);
        Assert.True((await api.ClearNotificationFCMTokenAsync(token)).IsSuccessStatusCode);
        // Clearing stores null in the device record.
        Assert.Null(server.Device(id)["FcmToken"]);
    }

    [Fact]
    public async Task Phone_state_is_stored()
    {
        var (api, id, token) = RegisteredDevice();
        Assert.True(api.SetPhoneState(token, 1, "+421900111222", 0).IsSuccessStatusCode);
        Assert.True((await api.SetPhoneStateAsync(token, 2, "+421900333444", 1)).IsSuccessStatusCode);
        Assert.Equal("+421900333444", (string)server.Device(id)["PhoneNo"]);
        // The second call overwrites the first, so its number and state 2 remain.
        Assert.Equal(2, (int)server.Device(id)["PhoneState"]);
    }

    [Fact]
    public async Task Gps_position_is_stored()
    {
        var (api, id, token) = RegisteredDevice();
        Assert.True(api.SetGPSPosition(token, 48.1486, 17.1077).IsSuccessStatusCode);
        // Without an altitude, the record's Altitude stays null.
        Assert.Null(server.Device(id)["Altitude"]);
        var time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        Assert.True((await api.SetGPSPositionAsync(token, 48.5, 17.25, 140.5, time)).IsSuccessStatusCode);
        var device = server.Device(id);
        Assert.Equal(17.25, (double)device["Longitude"]);
        Assert.Equal(140.5, (double)device["Altitude"]);
        // PositionTime is stored as the Unix seconds of the given UTC time.
        Assert.Equal(new DateTimeOffset(time).ToUnixTimeSeconds(), (long)device["PositionTime"]);
    }

    [Fact]
    public void Custom_request_reaches_the_path_given()
    {
        var api = NewApi(out _);
        // Posts the token as the form body to the ident path and parses the answer as an ident
        // response.
        var answer = api.CreateCustomApiRequest<ApiGetVenueIdentResponse>("/api/VenueInformation/Ident", ApiRequest.HttpMethod.POST, "access_token=" + UserToken(api));
        Assert.Equal(AppIdent, answer.Response.AppIdent);
    }

    /// <summary>
    /// Subclass that exposes SessionId through a public property.
    /// </summary>
    private class SessionApiRequest(string url) : ApiRequest(url)
    {
        public string Session => SessionId;
    }

    [Fact]
    public async Task Session_cookie_is_sent_back_so_the_session_stays()
    {
        var api = new SessionApiRequest(server.Url);
        // The first ping gets a session id; the later async and sync pings send it back, so the id
        // stays the same.
        api.Ping();
        var session = api.Session;
        Assert.NotNull(session);
        await api.PingAsync();
        api.Ping();
        Assert.Equal(session, api.Session);
    }
}
