// Stand-in server for the maker's cloud: the records it keeps in users.json and tokens.json of its data folder.
namespace Stubs.Server;

public class CloudFile
{
    public string ClientSecret { get; set; }
    public int AccessTokenMinutes { get; set; } = 480;
    public int RefreshTokenDays { get; set; } = 30;
    public int DeviceTokenDays { get; set; } = 365;
    public VenueRecord Venue { get; set; } = new();
    public List<UserRecord> Users { get; set; } = new();
    public List<DeviceRecord> Devices { get; set; } = new();
}

public class VenueRecord
{
    public string AppIdent { get; set; }
    public string Name { get; set; }
    public string Subdomain { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string Zip { get; set; }
    public string Country { get; set; }
    public string Currency { get; set; }
    public string Legislation { get; set; }
    public bool IsRestaurant { get; set; }
    public string TimeZone { get; set; }
}

public class UserRecord
{
    public string Guid { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Pin { get; set; }
    public string DisplayName { get; set; }
    public string Role { get; set; }
}

public class DeviceRecord
{
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public string RegisteredBy { get; set; }
    public DateTime Registered { get; set; }
    public DateTime LastSeen { get; set; }
    public string UserAgent { get; set; }
    public string DeviceToken { get; set; }
    public string FcmToken { get; set; }
    public bool EnableNotify { get; set; }
    public int? PhoneState { get; set; }
    public string PhoneNo { get; set; }
    public int? PhoneDirection { get; set; }
    public DateTime? PhoneTime { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public double? Altitude { get; set; }
    public long? PositionTime { get; set; }
    public Dictionary<string, string> Configurations { get; set; } = new();
}

public class TokenRecord
{
    public string Token { get; set; }
    public bool IsRefresh { get; set; }
    public string Pair { get; set; }
    public string UserGuid { get; set; }
    public string DeviceId { get; set; }
    public DateTime ExpiresUtc { get; set; }
}
