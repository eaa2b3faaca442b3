// Stand-in of the maker's SignalR 2 hub PosHub on /signalr (and /signalr/signalr): the protocol that
// Microsoft.AspNet.SignalR.Client 2.4.2 speaks over server-sent events and long polling (negotiate, connect, reconnect,
// poll, start, send, abort, keep-alive), for tokens this server issued; hub methods AddTo<X>Group / RemoveFrom<X>Group
// join or leave the group "<X>:<args>"; POST /test/push {"event", "args", optional "group" or "device"} pushes a hub
// event to the connections.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;

namespace Stubs.Server;

public static class PosHub
{
    private const string HubName = "PosHub";
    private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10), PollWait = TimeSpan.FromSeconds(20), ForgetAfter = TimeSpan.FromSeconds(60);
    private static readonly string[] Verbs = { "GET", "POST" };
    private static readonly ConcurrentDictionary<string, PosHubConnection> Connections = new();

    public static void Map(WebApplication app, CloudState state)
    {
        // The client adds its default "/signalr" to the URL it is given: the app gives it {server}/signalr.
        foreach (var root in new[] { "/signalr", "/signalr/signalr" })
        {
            var hub = app.MapGroup(root);
            hub.MapGet("/negotiate", (HttpRequest req) =>
            {
                var deviceId = req.Query["device_id"].ToString();
                if (Check(req, state, deviceId) is { } refused)
                    return refused;
                Forget();
                var conn = new PosHubConnection { DeviceId = deviceId };
                Connections[conn.Token] = conn;
                // TryWebSockets false keeps the client off WebSockets, which are never served
                // here; a SignalR 2 server on a host that supports WebSockets reports true.
                return Json(new JsonObject
                {
                    ["Url"] = root, ["ConnectionToken"] = conn.Token, ["ConnectionId"] = conn.Id,
                    ["KeepAliveTimeout"] = 20.0, ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = req.Query["clientProtocol"].ToString(), ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                });
            });
            hub.MapMethods("/connect", Verbs, (HttpContext ctx) => Transport(ctx, state, true));
            hub.MapMethods("/reconnect", Verbs, (HttpContext ctx) => Transport(ctx, state, false));
            hub.MapMethods("/poll", Verbs, (HttpContext ctx) => Transport(ctx, state, false));
            hub.MapMethods("/start", Verbs, (HttpRequest req) => Find(req, state, out _) ?? Json(new JsonObject { ["Response"] = "started" }));
            hub.MapMethods("/abort", Verbs, (HttpRequest req) =>
            {
                if (Find(req, state, out var conn) is { } refused)
                    return refused;
                Connections.TryRemove(conn.Token, out _);
                conn.Abort();
                return Results.Text("");
            });
            hub.MapPost("/send", async (HttpRequest req) =>
            {
                if (Find(req, state, out var conn) is { } refused)
                    return refused;
                // The client posts data=<call> form-encoded, without a Content-Type.
                var form = QueryHelpers.ParseQuery(await new StreamReader(req.Body).ReadToEndAsync());
                var call = JsonNode.Parse(form.GetValueOrDefault("data").ToString() is { Length: > 0 } d ? d : "{}");
                var method = (string)call["M"] ?? "";
                var args = call["A"]?.AsArray().Where(a => a != null).Select(a => a.ToString()) ?? [];
                var answer = new JsonObject { ["I"] = call["I"]?.DeepClone() };
                var group = Regex.Match(method, "^(AddTo|RemoveFrom)(.+)Group$");
                if (!string.Equals((string)call["H"], HubName, StringComparison.OrdinalIgnoreCase))
                    answer["E"] = $"'{call["H"]}' Hub could not be resolved.";
                else if (!group.Success)
                    answer["E"] = $"'{method}' method could not be resolved.";
                else lock (conn.Groups)
                {
                    var name = string.Join(":", args.Prepend(group.Groups[2].Value));
                    if (group.Groups[1].Value == "AddTo") conn.Groups.Add(name); else conn.Groups.Remove(name);
                }
                return Json(answer);
            });
        }
        app.MapPost("/test/push", async (HttpRequest req) =>
        {
            var body = await JsonNode.ParseAsync(req.Body);
            string name = (string)body?["event"], group = (string)body?["group"], device = (string)body?["device"];
            if (string.IsNullOrWhiteSpace(name))
                return Json(new JsonObject { ["Success"] = false, ["Message"] = "event is required" }, 400);
            Forget();
            var targets = Connections.Values.Where(c => (group == null || InGroup(c, group)) && (device == null || c.DeviceId == device)).ToList();
            foreach (var c in targets)
                c.Enqueue(new JsonObject { ["H"] = HubName, ["M"] = name, ["A"] = body["args"]?.DeepClone() ?? new JsonArray() });
            return Json(new JsonObject { ["Success"] = true, ["Message"] = "Pushed", ["Connections"] = targets.Count });
        });
    }

    /// <summary>connect / reconnect / poll: long polling answers one message batch; server-sent events keep the stream
    /// open with the batches and a keep-alive every 10 s. A first connect starts with the init message (S = 1).</summary>
    private static async Task Transport(HttpContext ctx, CloudState state, bool first)
    {
        var req = ctx.Request;
        if (Find(req, state, out var conn) is { } refused)
        {
            await refused.ExecuteAsync(ctx);
            return;
        }
        var sse = req.Query["transport"] == "serverSentEvents";
        // A SignalR 2 server also serves the webSockets and foreverFrame transports; here they get
        // a 400 answer.
        if (!sse && req.Query["transport"] != "longPolling")
        {
            await Json(new JsonObject { ["Message"] = "Only serverSentEvents and longPolling are served" }, 400).ExecuteAsync(ctx);
            return;
        }
        var after = long.TryParse(req.Query["messageId"], out var m) ? m : conn.LastSeq;
        Interlocked.Increment(ref conn.OpenRequests);
        try
        {
            if (!sse)
            {
                // A poll with no messages ends after 20 s here, while a SignalR 2 server holds it
                // up to the reported ConnectionTimeout of 110 s.
                var batch = first ? new() : await conn.Take(after, PollWait, ctx.RequestAborted);
                await Json(Batch(batch, after, first)).ExecuteAsync(ctx);
                return;
            }
            ctx.Response.ContentType = "text/event-stream";
            await ctx.Response.WriteAsync("data: initialized\n\n");
            if (first)
                await Event(ctx, Batch(new(), after, true));
            await ctx.Response.Body.FlushAsync();
            while (!ctx.RequestAborted.IsCancellationRequested && !conn.Aborted.IsCancellationRequested)
            {
                var batch = await conn.Take(after, KeepAlive, ctx.RequestAborted);
                await Event(ctx, batch.Count == 0 ? new JsonObject() : Batch(batch, after, false));
                after = batch.Count == 0 ? after : batch[^1].Seq;
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException) { }
        finally
        {
            Interlocked.Decrement(ref conn.OpenRequests);
            conn.Seen = DateTime.UtcNow;
        }
    }

    private static JsonObject Batch(List<(long Seq, JsonNode Message)> batch, long after, bool init)
    {
        // The cursor C is a plain sequence number here; a SignalR 2 server sends an opaque cursor
        // string that the client only echoes back as messageId.
        var answer = new JsonObject { ["C"] = (batch.Count == 0 ? after : batch[^1].Seq).ToString(), ["M"] = new JsonArray(batch.Select(b => b.Message.DeepClone()).ToArray()) };
        if (init)
            answer["S"] = 1;
        return answer;
    }

    private static async Task Event(HttpContext ctx, JsonNode data)
    {
        await ctx.Response.WriteAsync("data: " + data.ToJsonString(CloudState.Plain) + "\n\n");
        await ctx.Response.Body.FlushAsync();
    }

    /// <summary>A request of a known connection (connectionToken) on PosHub (connectionData), with a live token of this
    /// server (Authorization: Bearer) that, when it names a device, names the connection's device; else the answer to send.</summary>
    private static IResult Find(HttpRequest req, CloudState state, out PosHubConnection conn)
    {
        conn = Connections.GetValueOrDefault(req.Query["connectionToken"].ToString());
        if (conn == null)
            return Json(new JsonObject { ["Message"] = "Unknown connection token" }, 400);
        conn.Seen = DateTime.UtcNow;
        return Check(req, state, conn.DeviceId);
    }

    private static IResult Check(HttpRequest req, CloudState state, string deviceId)
    {
        var hubs = JsonNode.Parse(req.Query["connectionData"].ToString() is { Length: > 0 } d ? d : "[]").AsArray();
        if (!hubs.Any(h => string.Equals((string)h?["name"] ?? (string)h?["Name"], HubName, StringComparison.OrdinalIgnoreCase)))
            return Json(new JsonObject { ["Message"] = "connectionData has to name the hub " + HubName }, 400);
        var bearer = req.Headers.Authorization.ToString();
        var tok = state.FindAccess(bearer.StartsWith("Bearer ") ? bearer[7..] : null);
        if (tok == null || (tok.DeviceId != null && tok.DeviceId != deviceId))
            return Json(new JsonObject { ["Message"] = "Invalid or expired token, or another device's" }, 401);
        return null;
    }

    private static bool InGroup(PosHubConnection c, string group)
    {
        lock (c.Groups)
            return c.Groups.Contains(group);
    }

    /// <summary>Drops connections no transport request has kept for a minute (the client went away without abort).</summary>
    private static void Forget()
    {
        // Stale connections are dropped only here, at negotiate and push, and after 60 s, while a
        // SignalR 2 server drops one by itself after the reported DisconnectTimeout of 30 s.
        foreach (var c in Connections.Values.Where(c => c.OpenRequests == 0 && DateTime.UtcNow - c.Seen > ForgetAfter))
            if (Connections.TryRemove(c.Token, out _))
                c.Abort();
    }

    private static IResult Json(JsonNode body, int status = 200) =>
        Results.Content(body.ToJsonString(CloudState.Plain), "application/json", null, status);
}
