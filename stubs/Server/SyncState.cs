// Stand-in server for the maker's cloud: the sync data it keeps (order states, documents sent from the devices' outboxes,
// their status reports, hybrid orders with their locks) in sync.json of its data folder.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Server;

public class SyncState
{
    public class OrderState { public string Guid { get; set; } public string Name { get; set; } public int Position { get; set; } public bool IsFinal { get; set; } }

    public class Document { public string Id { get; set; } public string DeviceId { get; set; } public int EntityType { get; set; } public string EntityGuid { get; set; } public string Payload { get; set; } public DateTime Received { get; set; } }

    public class Order
    {
        public string Guid { get; set; }
        public string TableName { get; set; }
        public string UserGuid { get; set; }
        public decimal TotalValue { get; set; }
        public bool IsClosed { get; set; }
        public DateTime ChangedAt { get; set; }
        public string LockedBy { get; set; }
        public DateTime LockedUntil { get; set; }
    }

    public class HybridSettings { public bool Enabled { get; set; } = true; public int PollSeconds { get; set; } = 3; public int PushPollSeconds { get; set; } = 300; }

    public class Data
    {
        public List<OrderState> States { get; set; } = new()
        {
            new() { Guid = "state-new", Name = "New", Position = 1 },
            new() { Guid = "state-prep", Name = "In preparation", Position = 2 },
            new() { Guid = "state-pay", Name = "To pay", Position = 3 },
            new() { Guid = "state-done", Name = "Done", Position = 4, IsFinal = true },
        };
        public HybridSettings Hybrid { get; set; } = new();
        public List<Document> Documents { get; set; } = new();
        public List<Order> Orders { get; set; } = new();
        /// <summary>The last status report of each device.</summary>
        public Dictionary<string, JsonNode> Status { get; set; } = new();
    }

    /// <summary>The record type of an order task (an order sent by a device).</summary>
    public const int OrderTaskType = 4;
    public static readonly TimeSpan LockTime = TimeSpan.FromSeconds(60);

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly string _path;
    private readonly object _sync = new();
    private readonly Data _data;

    public SyncState(string dataDir)
    {
        _path = Path.Combine(dataDir, "sync.json");
        _data = File.Exists(_path) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(_path), Json) : new Data();
    }

    /// <summary>Reads or changes the data under the lock; a change is saved.</summary>
    public T Use<T>(Func<Data, T> use, bool save = false)
    {
        lock (_sync)
        {
            var result = use(_data);
            if (save)
            {
                // Written aside and moved over, so a reader of the file never finds it half written.
                File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(_data, Json));
                File.Move(_path + ".tmp", _path, true);
            }
            return result;
        }
    }

    /// <summary>Keeps a document; an order task updates the order it carries, locked for the sending device.</summary>
    public Document Receive(string deviceId, int entityType, string entityGuid, string payload) => Use(d =>
    {
        var doc = new Document { Id = Guid.NewGuid().ToString("N"), DeviceId = deviceId, EntityType = entityType, EntityGuid = entityGuid, Payload = payload, Received = DateTime.UtcNow };
        if (entityType == OrderTaskType)
        {
            var sent = JsonSerializer.Deserialize<Order>(payload ?? "{}", new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var guid = sent.Guid ?? entityGuid;
            var order = d.Orders.FirstOrDefault(o => o.Guid == guid);
            if (order != null && order.LockedBy != deviceId && order.LockedUntil > DateTime.UtcNow)
                throw new InvalidOperationException($"Order {guid} is locked by {order.LockedBy}");
            if (order == null)
                d.Orders.Add(order = new Order { Guid = guid });
            (order.TableName, order.UserGuid, order.TotalValue, order.IsClosed) = (sent.TableName, sent.UserGuid, sent.TotalValue, sent.IsClosed);
            order.ChangedAt = DateTime.UtcNow;
            (order.LockedBy, order.LockedUntil) = order.IsClosed ? (null, DateTime.MinValue) : (deviceId, DateTime.UtcNow + LockTime);
        }
        d.Documents.Add(doc);
        return doc;
    }, save: true);
}
