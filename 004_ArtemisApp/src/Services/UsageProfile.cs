namespace Artemis.App.Services;

/// <summary>
/// What the usage log says about the active tenant: event counts, the days and hours they fell
/// on, screens and kinds. Kept in profile.json; Version names the file's schema.
/// </summary>
public class UsageProfile
{
    public int Version { get; set; } = 1;
    public DateTime GeneratedAtUtc { get; set; }
    public string Tenant { get; set; } = string.Empty;
    public string TenantType { get; set; } = string.Empty;
    public string? VenueKind { get; set; }
    public long TotalEvents { get; set; }
    public Dictionary<string, long> EventCounts { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, int> EventDays { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, Dictionary<int, long>> EventHours { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, long> ScreenCounts { get; set; } = new(StringComparer.Ordinal);
    public Dictionary<string, long> EventKinds { get; set; } = new(StringComparer.Ordinal);
    public DateTime? FirstEventUtc { get; set; }
    public DateTime? LastEventUtc { get; set; }
    public int ActiveDays { get; set; }

    /// <summary>How many times the event was recorded.</summary>
    public long Count(string eventId) => EventCounts.GetValueOrDefault(eventId);

    /// <summary>On how many days the event was recorded.</summary>
    public int Days(string eventId) => EventDays.GetValueOrDefault(eventId);
}
