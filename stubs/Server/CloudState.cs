// Stand-in server for the maker's cloud: its state (users, devices, tokens, sessions, logs) kept in the data folder.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Stubs.Server;

public class CloudState
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    /// <summary>Relaxed escaping for answers and log lines, so names with accents stay readable.</summary>
    public static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly string _usersPath;
    private readonly string _tokensPath;
    private readonly Dictionary<string, TokenRecord> _tokens;
    private readonly ConcurrentDictionary<string, DateTime> _sessions = new();
    private readonly object _sync = new();

    public string DataDir { get; }
    public CloudFile Data { get; }
    public VenueRecord Venue => Data.Venue;

    public CloudState(string dataDir, string seedPath)
    {
        DataDir = dataDir;
        Directory.CreateDirectory(Path.Combine(dataDir, "logs"));
        _usersPath = Path.Combine(dataDir, "users.json");
        _tokensPath = Path.Combine(dataDir, "tokens.json");
        // The seed is copied once; from then on the data folder's copy is the state.
        if (!File.Exists(_usersPath))
            File.Copy(seedPath, _usersPath);
        Data = JsonSerializer.Deserialize<CloudFile>(File.ReadAllText(_usersPath), Json);
        _tokens = File.Exists(_tokensPath)
            ? JsonSerializer.Deserialize<List<TokenRecord>>(File.ReadAllText(_tokensPath), Json).ToDictionary(t => t.Token)
            : new();
    }

    /// <summary>Known session id: refreshed and returned; unknown or missing: a new one.</summary>
    public string Session(string id, out bool isNew)
    {
        isNew = string.IsNullOrEmpty(id) || !_sessions.ContainsKey(id);
        if (isNew)
            id = NewToken();
        _sessions[id] = DateTime.UtcNow;
        return id;
    }

    public UserRecord FindUser(string userName, string password) =>
        Data.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase) && u.Password == password);

    public UserRecord FindUserByPin(string pin) => Data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Pin) && u.Pin == pin);

    public UserRecord User(string guid) => guid == null ? null : Data.Users.FirstOrDefault(u => u.Guid == guid);

    public DeviceRecord Device(string id)
    {
        lock (_sync)
            return id == null ? null : Data.Devices.FirstOrDefault(d => d.DeviceId == id);
    }

    /// <summary>Issues an access/refresh pair for a user (userGuid set) or a device (userGuid null).</summary>
    public TokenRecord Issue(string userGuid, string deviceId)
    {
        lock (_sync)
        {
            var now = DateTime.UtcNow;
            var access = new TokenRecord { Token = NewToken(), UserGuid = userGuid, DeviceId = deviceId };
            var refresh = new TokenRecord { Token = NewToken(), IsRefresh = true, UserGuid = userGuid, DeviceId = deviceId, Pair = access.Token };
            access.Pair = refresh.Token;
            access.ExpiresUtc = userGuid == null ? now.AddDays(Data.DeviceTokenDays) : now.AddMinutes(Data.AccessTokenMinutes);
            refresh.ExpiresUtc = userGuid == null ? now.AddDays(Data.DeviceTokenDays * 2) : now.AddDays(Data.RefreshTokenDays);
            _tokens[access.Token] = access;
            _tokens[refresh.Token] = refresh;
            SaveTokens();
            return access;
        }
    }

    /// <summary>A live access token, or null when unknown, revoked, a refresh token or expired.</summary>
    public TokenRecord FindAccess(string token)
    {
        lock (_sync)
            return token != null && _tokens.TryGetValue(token, out var t) && !t.IsRefresh && t.ExpiresUtc > DateTime.UtcNow ? t : null;
    }

    /// <summary>Takes a refresh token, or an access token (expired too) whose refresh token still lives; revokes the pair and issues a new one.</summary>
    public TokenRecord Refresh(string token)
    {
        lock (_sync)
        {
            if (token == null || !_tokens.TryGetValue(token, out var t))
                return null;
            var refresh = t.IsRefresh ? t : _tokens.GetValueOrDefault(t.Pair ?? "");
            if (refresh == null || refresh.ExpiresUtc <= DateTime.UtcNow)
                return null;
            Revoke(t);
            return Issue(t.UserGuid, t.DeviceId);
        }
    }

    public void Revoke(TokenRecord token)
    {
        lock (_sync)
        {
            _tokens.Remove(token.Token);
            if (token.Pair != null)
                _tokens.Remove(token.Pair);
            SaveTokens();
        }
    }

    /// <summary>Adds the device, or takes it over again, and drops the device tokens it had.</summary>
    public DeviceRecord RegisterDevice(string id, string name, string userGuid, string userAgent)
    {
        lock (_sync)
        {
            var device = Data.Devices.FirstOrDefault(d => d.DeviceId == id);
            if (device == null)
                Data.Devices.Add(device = new DeviceRecord { DeviceId = id, Registered = DateTime.UtcNow });
            device.Name = string.IsNullOrWhiteSpace(name) ? device.Name ?? id : name;
            device.RegisteredBy = userGuid;
            device.UserAgent = userAgent;
            device.LastSeen = DateTime.UtcNow;
            foreach (var old in _tokens.Values.Where(t => t.UserGuid == null && t.DeviceId == id).ToList())
                _tokens.Remove(old.Token);
            SaveUsers();
            return device;
        }
    }

    /// <summary>Applies a change to a registered device and stores it; false for an unknown device.</summary>
    public bool ChangeDevice(string id, Action<DeviceRecord> change)
    {
        lock (_sync)
        {
            var device = Device(id);
            if (device == null)
                return false;
            change(device);
            device.LastSeen = DateTime.UtcNow;
            SaveUsers();
            return true;
        }
    }

    /// <summary>What the token answers carry: the fields of the client's token response (and its CredentialsTokenBase).</summary>
    public object TokenAnswer(TokenRecord access) => new
    {
        Guid = access.UserGuid ?? access.DeviceId,
        Venue.AppIdent,
        AccessToken = access.Token,
        RefreshToken = access.Pair,
        TokenExpiration = new DateTimeOffset(access.ExpiresUtc).ToUnixTimeSeconds()
    };

    /// <summary>Appends the event to logs/events-yyyy-MM-dd.jsonl; its data (crash report, support log part) goes to logs/{id}.txt.</summary>
    public string WriteLog(Dictionary<string, object> entry, string data)
    {
        var id = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + NewToken()[..8];
        entry["Id"] = id;
        entry["Received"] = DateTime.UtcNow;
        lock (_sync)
        {
            if (data != null)
            {
                File.WriteAllText(Path.Combine(DataDir, "logs", id + ".txt"), data);
                entry["DataFile"] = id + ".txt";
            }
            File.AppendAllText(Path.Combine(DataDir, "logs", $"events-{DateTime.UtcNow:yyyy-MM-dd}.jsonl"),
                JsonSerializer.Serialize(entry, Plain) + Environment.NewLine);
        }
        return id;
    }

    private void SaveUsers()
    {
        // Written aside and moved over, so a reader of the file never finds it half written.
        File.WriteAllText(_usersPath + ".tmp", JsonSerializer.Serialize(Data, Json));
        File.Move(_usersPath + ".tmp", _usersPath, true);
    }

    private void SaveTokens()
    {
        // Dead pairs (both halves expired) are dropped; an expired access token stays while its refresh token lives.
        var now = DateTime.UtcNow;
        foreach (var t in _tokens.Values.Where(t => t.ExpiresUtc <= now && !(_tokens.GetValueOrDefault(t.Pair ?? "")?.ExpiresUtc > now)).ToList())
            _tokens.Remove(t.Token);
        File.WriteAllText(_tokensPath, JsonSerializer.Serialize(_tokens.Values, Json));
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
}
