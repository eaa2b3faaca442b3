using System.Net.Http.Json;
using Callisto.Api.Core;
using Microsoft.AspNet.SignalR.Client;
using static Artemis.Tests.StandInServer;

namespace Artemis.Tests;

/// <summary>
/// The push channel as the app's push client opens it: the SignalR 2 client with a device token joins table groups on
/// PosHub and receives the events pushed to its group.
/// </summary>
public class PushHubTests(StandInServer server) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Device_joins_table_groups_and_receives_the_events_pushed_to_them()
    {
        var deviceId = Guid.NewGuid().ToString();
        var api = new ApiRequest(server.Url + "/", AppIdent, deviceId, "Till 1");
        var token = api.RegisterDevice(api.GetAccessToken(UserName, Password).Response.AccessToken).Response.AccessToken;
        using var hub = new HubConnection(server.Url + "/signalr", $"device_id={deviceId}");
        hub.Headers["Authorization"] = "Bearer " + token;
        hub.Headers["POS.AppIdent"] = AppIdent;
        var proxy = hub.CreateHubProxy("PosHub");
        var received = new TaskCompletionSource<string>();
        proxy.On<string>("notifyArtemisSyncRequest", what => received.TrySetResult(what));
        await hub.Start();
        await proxy.Invoke("AddToPaperAndTableGroup", 7, null);
        await proxy.Invoke("AddToPaperAndTableDeliveryGroup", 7, null);
        await Assert.ThrowsAsync<InvalidOperationException>(() => proxy.Invoke("NoSuchMethod"));

        using var http = new HttpClient();
        async Task<int> Push(string group, string what) => (int)(await (await http.PostAsJsonAsync(server.Url + "/test/push",
            new { @event = "notifyArtemisSyncRequest", args = new[] { what }, group })).Content.ReadFromJsonAsync<System.Text.Json.Nodes.JsonNode>())["Connections"];
        Assert.Equal(0, await Push("PaperAndTable:8", "outbox"));
        Assert.Equal(1, await Push("PaperAndTableDelivery:7", "backup"));
        Assert.Equal("backup", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal("serverSentEvents", hub.Transport.Name);
    }
}
