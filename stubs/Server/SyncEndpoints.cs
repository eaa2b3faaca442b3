// Stand-in server for the maker's cloud: the sync calls of the app (JSON bodies with the device's access_token):
// status reports, outbox documents, order states, users, hybrid orders and their locks.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Server;

public static class SyncEndpoints
{
    public static void MapSync(this WebApplication app, CloudState cloud)
    {
        var sync = new SyncState(cloud.DataDir);

        // Each call: the body and the device of its token, or a refusal.
        void Post(string path, Func<JsonObject, string, object> answer) => app.MapPost(path, async (HttpRequest req) =>
        {
            var body = (await JsonNode.ParseAsync(req.Body))?.AsObject() ?? new JsonObject();
            var tok = cloud.FindAccess((string)body["access_token"]);
            if (tok == null)
                return Reply(401, false, "Invalid or expired token", null);
            try
            {
                return Reply(200, true, path, answer(body, tok.DeviceId ?? tok.UserGuid));
            }
            catch (Exception ex) when (ex is InvalidOperationException or JsonException)
            {
                return Reply(409, false, ex.Message, null);
            }
        });

        Post("/api/Sync/Status", (b, device) => sync.Use(d => d.Status[device] = b["report"]?.DeepClone(), save: true));

        Post("/api/Sync/Outbox", (b, device) =>
        {
            var doc = sync.Receive(device, (int)b["EntityType"], (string)b["EntityGuid"], (string)b["Payload"]);
            return new { doc.Id };
        });

        Post("/api/Sync/States", (b, device) => new { Items = sync.Use(d => d.States.OrderBy(s => s.Position).ToList()) });

        // The venue's users as the devices keep them: the role gives the person type (admin 90, other 10).
        Post("/api/Sync/Users", (b, device) => new
        {
            Items = cloud.Data.Users.Select(u => new
            {
                u.Guid, Login = u.UserName, u.DisplayName, Email = u.UserName,
                PersonType = u.Role == "admin" ? 90 : 10, Active = true
            })
        });

        Post("/api/Hybrid/Settings", (b, device) => sync.Use(d => d.Hybrid));

        Post("/api/Hybrid/Orders", (b, device) =>
        {
            var since = b["since"] is { } s ? s.GetValue<DateTime>() : DateTime.MinValue;
            var now = DateTime.UtcNow;
            return new { Items = sync.Use(d => d.Orders.Where(o => o.ChangedAt > since).ToList()), ServerTime = now };
        });

        Post("/api/Hybrid/Locks/Touch", (b, device) => new
        {
            Count = sync.Use(d =>
            {
                var held = d.Orders.Where(o => o.LockedBy == device && o.LockedUntil > DateTime.UtcNow).ToList();
                held.ForEach(o => o.LockedUntil = DateTime.UtcNow + SyncState.LockTime);
                return held.Count;
            }, save: true)
        });
    }

    private static IResult Reply(int status, bool success, string message, object body)
    {
        var node = body == null ? new JsonObject() : JsonSerializer.SerializeToNode(body).AsObject();
        node["Success"] = success;
        node["Message"] = message;
        return Results.Content(node.ToJsonString(CloudState.Plain), "application/json", null, status);
    }
}
