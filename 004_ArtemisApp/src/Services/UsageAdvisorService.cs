/*
 * Turns usage event logs into feature tips for the active tenant. GetProfileAsync reuses a fresh
 * in-memory or on-disk profile, or, under a one-slot lock, rebuilds one: it reads every
 * usage*.jsonl file line by line, parses each JSON record, aggregates counts, distinct days and
 * hours per event, and saves the result as profile.json. GetTipsAsync runs fixed rules over that
 * profile and the last backup time, drops tips the user dismissed or snoozed, and orders the rest
 * by priority. Dismiss, snooze and shown marks are kept as one JSON dictionary in Settings, which
 * is rewritten on each change. With tracking disabled no profile is built and no tips are
 * returned.
 */
using System.Globalization;
using System.Text.Json;
using Artemis.App.Helpers;
using Artemis.Services;
using Microsoft.Extensions.Logging;

namespace Artemis.App.Services;

/// Poradca pouzivania: vyhodnocuje profil z <see cref="UsageLog"/> podla pravidiel
/// a vracia tipy na funkcie. Pri vypnutom sledovani je kompletne vypnuty.
/// Profil sa buduje lenivo - najviac raz za ProfileMaxAge.
public sealed class UsageAdvisorService : IUsageAdvisorService
{
    private const string ProfileFileName = "profile.json";
    private const string EventFileSearchPattern = "usage*.jsonl";
    // Minimum aktivnych dni pred tym, nez sa navrhuje akakolvek funkcia (anti-flood)
    private const int MinActiveDays = 10;
    // Zaloha sa navrhuje podla dni od poslednej zalohy
    private const int BackupTipDays = 10;
    /// <summary>
    /// A cached or on-disk profile of the active tenant younger than this is reused, so new events
    /// can take up to six hours to affect tips unless forceRebuild is passed.
    /// </summary>
    private static readonly TimeSpan ProfileMaxAge = TimeSpan.FromHours(6);
    private static readonly TimeSpan SnoozePeriod = TimeSpan.FromDays(14);
    /// <summary>
    /// Shared by profile.json and the tip-state setting: names are written in camelCase and read
    /// case-insensitively, and output is indented.
    /// </summary>
    private static readonly JsonSerializerOptions FileJsonOptions = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };

    private readonly ITenantContext? _tenantContext;
    private readonly ILogger<UsageAdvisorService>? _logger;
    /// <summary>
    /// Last built or accepted profile; also the fallback result when a rebuild throws.
    /// </summary>
    private UsageProfile? _cachedProfile;
    /// <summary>
    /// One-slot lock, so only one caller checks the cache or rebuilds at a time; later waiters then
    /// usually find the fresh cached profile.
    /// </summary>
    private readonly SemaphoreSlim _buildLock = new(1, 1);

    /// <summary>
    /// Both dependencies are optional. Without a tenant context the tenant id is empty, every
    /// record is counted and TenantType is "cloud", so the local-only rules never fire.
    /// </summary>
    public UsageAdvisorService(ITenantContext? tenantContext = null, ILogger<UsageAdvisorService>? logger = null)
    {
        _tenantContext = tenantContext;
        _logger = logger;
    }

    public bool IsEnabled => UsageLog.IsEnabled;

    public async Task<UsageProfile?> GetProfileAsync(bool forceRebuild = false, CancellationToken token = default)
    {
        if (!IsEnabled) return null;

        // Awaited before the try, so a cancelled wait never reaches the finally and releases a
        // slot it did not take.
        await _buildLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            if (!forceRebuild)
            {
                var cached = _cachedProfile ?? LoadProfileFromDisk();
                if (cached != null && DateTime.UtcNow - cached.GeneratedAtUtc < ProfileMaxAge
                    && cached.Tenant == (_tenantContext?.ActiveTenant?.TenantId ?? string.Empty))
                {
                    _cachedProfile = cached;
                    return cached;
                }
            }

            UsageLog.Flush();
            var profile = BuildProfile(token);
            // Saving failures are only logged, so the new profile is still cached and returned.
            SaveProfileToDisk(profile);
            _cachedProfile = profile;
            return profile;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Stavanie profilu pouzivania zlyhalo.");
            return _cachedProfile; // najlepsi dostupny profil
        }
        finally
        {
            _buildLock.Release();
        }
    }

    public async Task<IReadOnlyList<UsageTip>> GetTipsAsync(CancellationToken token = default)
    {
        var profile = await GetProfileAsync(token: token).ConfigureAwait(false);
        if (profile == null) return Array.Empty<UsageTip>();

        var states = LoadTipStates();
        var now = DateTime.UtcNow;
        // A tip is kept when it has no stored state, or when its state has no dismissal and no
        // snooze ending after now, so a dismissal hides the rule for good; a state with only
        // FirstShownUtc set still shows. Ordering by Priority puts Backup (80) first and Help (10)
        // last.
        return EvaluateRules(profile, Settings.LastBackupAt)
            .Where(tip => !states.TryGetValue(tip.RuleId, out var state)
                          || (state.DismissedUtc == null && !state.IsSnoozed(now)))
            .OrderByDescending(tip => tip.Priority)
            .ToList();
    }

    public Task DismissTipAsync(string ruleId)
    {
        // Dismiss, snooze and shown marks work even when tracking is disabled, since they only
        // touch the stored tip state.
        UpdateTipState(ruleId, state => state.DismissedUtc = DateTime.UtcNow);
        return Task.CompletedTask;
    }

    public Task SnoozeTipAsync(string ruleId)
    {
        // A repeated snooze restarts the 14-day period from now rather than extending the old end.
        UpdateTipState(ruleId, state => state.SnoozedUntilUtc = DateTime.UtcNow + SnoozePeriod);
        return Task.CompletedTask;
    }

    public Task MarkTipsShownAsync(IEnumerable<string> ruleIds)
    {
        if (ruleIds == null) return Task.CompletedTask;
        foreach (var ruleId in ruleIds)
        {
            // ??= keeps the first time a rule was shown and leaves it unchanged on later calls;
            // each id causes its own load and save of the settings value.
            UpdateTipState(ruleId, state => state.FirstShownUtc ??= DateTime.UtcNow);
        }
        return Task.CompletedTask;
    }

    /// Vyhodnoti pravidla nad profilom a vrati zoznam tipov.
    private static List<UsageTip> EvaluateRules(UsageProfile p, DateTime lastBackupUtc)
    {
        var tips = new List<UsageTip>();
        // Nikdy zaciatocnika - kym program neotvoril 10 roznych dni, nema zmysel nic navrhovat
        if (p.ActiveDays < MinActiveDays) return tips;

        // Set by BuildProfile from IsActiveTenantLocal; rules 1, 4 and 5 fire only for local
        // tenants.
        var local = string.Equals(p.TenantType, "local", StringComparison.Ordinal);

        // 1) Import z CSV: vela rucne zalozenych kariet tovaru, import nikdy (len lokalny rezim)
        if (local
            && p.Count("goods.card_create") >= 15
            && p.Count("goods.csv_import") == 0)
        {
            tips.Add(new UsageTip
            {
                RuleId = "CsvImport",
                Priority = 70,
                Route = "/goods-import",
                HelpKey = HelpKeys.ForSlug("goods-import"),
                Facts = { ["count"] = p.Count("goods.card_create").ToString(CultureInfo.InvariantCulture) }
            });
        }

        // 2) Intervalove reporty: zmenovy report aspon 10 dni, intervalovy nikdy
        if (p.Days("report.workshift") >= 10
            && p.Count("report.interval") == 0)
        {
            tips.Add(new UsageTip
            {
                RuleId = "IntervalReports",
                Priority = 60,
                Route = "/intervalreports",
                HelpKey = HelpKeys.ForSlug("intervalreports"),
                Facts = { ["days"] = p.Days("report.workshift").ToString(CultureInfo.InvariantCulture) }
            });
        }

        // 3) PLU reporty: vela uzavretych uctov, report PLU sa nespusta
        if (p.Count("sale.paper_close") >= 100
            && p.Count("report.plu") == 0)
        {
            tips.Add(new UsageTip
            {
                RuleId = "PluReports",
                Priority = 50,
                Route = "/plureports",
                HelpKey = HelpKeys.ForSlug("plureports"),
                Facts = { ["count"] = p.Count("sale.paper_close").ToString(CultureInfo.InvariantCulture) }
            });
        }

        // 4) Pouzivatelia: vsetci pracuju na jednom profile (len lokalny rezim)
        if (local
            && p.Days("user.login") >= 10
            && p.Count("user.switch") == 0
            && p.Count("settings.user_save") == 0)
        {
            tips.Add(new UsageTip
            {
                RuleId = "Users",
                Priority = 40,
                Route = "/users",
                HelpKey = HelpKeys.ForSlug("users"),
                Facts = { ["days"] = p.Days("user.login").ToString(CultureInfo.InvariantCulture) }
            });
        }

        // 5) Miestnosti a stoly: casto sa odkladaju ucty, ale miestnosti sa nikdy neukladali (len lokalny rezim)
        if (local
            && p.Count("sale.paper_park") >= 10
            && p.Count("settings.rooms_save") == 0)
        {
            tips.Add(new UsageTip
            {
                RuleId = "RoomsTables",
                Priority = 45,
                Route = "/rooms-tables",
                HelpKey = HelpKeys.ForSlug("rooms-tables"),
                Facts = { ["count"] = p.Count("sale.paper_park").ToString(CultureInfo.InvariantCulture) }
            });
        }

        // 6) Zaloha: od poslednej zalohy aspon 10 dni alebo ziadna zaloha;
        //    bez evidovanej zalohy sa uvadza pocet aktivnych dni
        {
            // DateTime.MinValue is the value that means no backup has been recorded.
            var hasBackup = lastBackupUtc != DateTime.MinValue;
            // The stored time is treated as UTC whatever its Kind, and whole days are floored:
            // 10.6 days ago gives 10 and adds the tip, while 9.9 gives 9 and does not. Without a
            // backup the fact reports ActiveDays, which is at least 10 here because of the early
            // return.
            var daysSinceBackup = hasBackup
                ? (int)Math.Floor((DateTime.UtcNow - DateTime.SpecifyKind(lastBackupUtc, DateTimeKind.Utc)).TotalDays)
                : p.ActiveDays;
            if (!hasBackup || daysSinceBackup >= BackupTipDays)
            {
                tips.Add(new UsageTip
                {
                    RuleId = "Backup",
                    Priority = 80,
                    Route = null,
                    HelpKey = HelpKeys.ForSlug("setup-backup"),
                    Facts = { ["days"] = daysSinceBackup.ToString(CultureInfo.InvariantCulture) }
                });
            }
        }

        // 7) Navody: dlho aktivny pouzivatel, ktory nikdy neotvoril navody (vsetky rezimy)
        if (p.ActiveDays >= 14 && p.Count("feature.help_open") == 0)
        {
            tips.Add(new UsageTip
            {
                RuleId = "Help",
                Priority = 10,
                Route = null,
                HelpKey = "pokladna2.navody",
                Facts = { ["days"] = p.ActiveDays.ToString(CultureInfo.InvariantCulture) }
            });
        }

        return tips;
    }

    /// <summary>
    /// Reads every record once, counts only those of the active tenant and fills the profile's
    /// totals; per-event day sets are kept locally and reduced to counts at the end.
    /// </summary>
    private UsageProfile BuildProfile(CancellationToken token)
    {
        var tenant = _tenantContext?.ActiveTenant;
        var tenantId = tenant?.TenantId ?? string.Empty;
        // Stripped so that an id like "shop.pos" matches records tagged "shop".
        if (tenantId.EndsWith(".pos", StringComparison.OrdinalIgnoreCase))
            tenantId = tenantId[..^".pos".Length];

        var profile = new UsageProfile
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Tenant = tenantId,
            TenantType = (_tenantContext?.IsActiveTenantLocal ?? false) ? "local" : "cloud",
            VenueKind = tenant?.VenueKind?.ToString().ToLowerInvariant()
        };

        var days = new HashSet<DateTime>();
        var eventDays = new Dictionary<string, HashSet<DateTime>>(StringComparer.Ordinal);

        foreach (var path in EnumerateEventFiles())
        {
            token.ThrowIfCancellationRequested();
            foreach (var line in ReadLinesSafe(path))
            {
                var record = ParseLine(line);
                if (record == null) continue;

                // Filter na aktualny tenant - historia z ineho objektu sa nezapocitava
                if (!string.IsNullOrEmpty(tenantId)
                    && !string.IsNullOrEmpty(record.Tenant)
                    && !string.Equals(record.Tenant, tenantId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // DateTime of a DateTimeOffset is the clock time at the record's own offset, so a
                // record at 00:30 +02:00 falls in hour 0 of its own date, not in hour 22 of the
                // previous UTC day.
                var local = record.Timestamp.DateTime;
                var day = local.Date;
                // ActiveDays becomes the number of distinct dates seen: three events spread over
                // two dates give 2.
                days.Add(day);
                profile.TotalEvents++;
                profile.EventCounts[record.EventId] = profile.EventCounts.GetValueOrDefault(record.EventId) + 1;

                if (!eventDays.TryGetValue(record.EventId, out var spanDays))
                {
                    spanDays = new HashSet<DateTime>();
                    eventDays[record.EventId] = spanDays;
                }
                spanDays.Add(day);

                if (!profile.EventHours.TryGetValue(record.EventId, out var hourly))
                {
                    hourly = new Dictionary<int, long>();
                    profile.EventHours[record.EventId] = hourly;
                }
                hourly[local.Hour] = hourly.GetValueOrDefault(local.Hour) + 1;

                if (!string.IsNullOrEmpty(record.Screen))
                    profile.ScreenCounts[record.Screen] = profile.ScreenCounts.GetValueOrDefault(record.Screen) + 1;

                if (!string.IsNullOrEmpty(record.Kind))
                {
                    // The key joins event and kind with a pipe, so event sale.paper_close with
                    // kind cash becomes "sale.paper_close|cash".
                    var kindKey = record.EventId + "|" + record.Kind;
                    profile.EventKinds[kindKey] = profile.EventKinds.GetValueOrDefault(kindKey) + 1;
                }

                // First and last times are compared in UTC, so the order of the files does not
                // affect them.
                var ts = record.Timestamp.UtcDateTime;
                if (profile.FirstEventUtc == null || ts < profile.FirstEventUtc.Value)
                    profile.FirstEventUtc = ts;
                if (profile.LastEventUtc == null || ts > profile.LastEventUtc.Value)
                    profile.LastEventUtc = ts;
            }
        }

        profile.ActiveDays = days.Count;
        foreach (var kvp in eventDays)
            profile.EventDays[kvp.Key] = kvp.Value.Count;

        return profile;
    }

    /// <summary>
    /// Lazy iterator: a missing or unreadable folder yields no files instead of throwing, and the
    /// names are sorted case-insensitively.
    /// </summary>
    private static IEnumerable<string> EnumerateEventFiles()
    {
        string[] files;
        try { files = Directory.GetFiles(UsageLog.UsageDir, EventFileSearchPattern); }
        catch (Exception) { yield break; }
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);
        foreach (var file in files) yield return file;
    }

    /// <summary>
    /// Opens with FileShare.ReadWrite so that files still held open for writing can be read. A
    /// failure to open skips the file, a read error ends it early while keeping lines already
    /// returned, and empty lines are skipped.
    /// </summary>
    private static IEnumerable<string> ReadLinesSafe(string path)
    {
        StreamReader? reader;
        try
        {
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader = new StreamReader(stream);
        }
        catch (Exception) { yield break; }

        using (reader)
        {
            while (true)
            {
                string? line;
                try { line = reader.ReadLine(); }
                catch (Exception) { yield break; }
                if (line == null) yield break;
                if (line.Length > 0) yield return line;
            }
        }
    }

    /// <summary>
    /// Returns null for any line it cannot use: invalid JSON, a missing or unparsable Timestamp, no
    /// Properties.ev, or an empty event id. Exceptions such as those from a non-string Timestamp
    /// are caught the same way. Kind falls back to the src property when kind is absent.
    /// </summary>
    private static UsageRecord? ParseLine(string line)
    {
        try
        {
            using var doc = JsonDocument.Parse(line);
            var root = doc.RootElement;
            if (!root.TryGetProperty("Timestamp", out var ts)) return null;

            // Prijimame UTC aj lokalny cas s posunom; do profilu ide UTC
            if (!DateTimeOffset.TryParse(ts.GetString(), CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var timestamp))
                return null;

            if (!root.TryGetProperty("Properties", out var props)) return null;
            if (!props.TryGetProperty("ev", out var evEl)) return null;

            var eventId = evEl.GetString();
            if (string.IsNullOrEmpty(eventId)) return null;

            return new UsageRecord
            {
                Timestamp = timestamp,
                EventId = eventId,
                Tenant = ReadString(props, "tenant"),
                Screen = ReadString(props, "screen"),
                Kind = ReadString(props, "kind") ?? ReadString(props, "src")
            };
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// A missing property gives null, and a non-string value is turned into its JSON text, so the
    /// number 5 becomes "5".
    /// </summary>
    private static string? ReadString(JsonElement element, string name)
    {
        if (!element.TryGetProperty(name, out var value)) return null;
        return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
    }

    private UsageProfile? LoadProfileFromDisk()
    {
        try
        {
            var path = Path.Combine(UsageLog.UsageDir, ProfileFileName);
            if (!File.Exists(path)) return null;
            var profile = JsonSerializer.Deserialize<UsageProfile>(File.ReadAllText(path), FileJsonOptions);
            // A stored profile whose Version differs from a freshly constructed profile's default
            // is discarded, which forces a rebuild.
            return profile?.Version == new UsageProfile().Version ? profile : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Nacitanie profilu pouzivania zlyhalo.");
            return null;
        }
    }

    private void SaveProfileToDisk(UsageProfile profile)
    {
        try
        {
            File.WriteAllText(Path.Combine(UsageLog.UsageDir, ProfileFileName),
                JsonSerializer.Serialize(profile, FileJsonOptions));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Zapis profilu pouzivania zlyhal.");
        }
    }

    /// <summary>
    /// Tip states are a JSON object keyed by rule id in the UsageAdvisorTipsState setting. Blank or
    /// corrupt content yields an empty dictionary, so every rule is then treated as never dismissed
    /// or snoozed.
    /// </summary>
    private Dictionary<string, UsageTipState> LoadTipStates()
    {
        try
        {
            var raw = Settings.UsageAdvisorTipsState;
            if (string.IsNullOrWhiteSpace(raw))
                return new Dictionary<string, UsageTipState>(StringComparer.Ordinal);
            return JsonSerializer.Deserialize<Dictionary<string, UsageTipState>>(raw, FileJsonOptions)
                   ?? new Dictionary<string, UsageTipState>(StringComparer.Ordinal);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Nacitanie stavu odporucani zlyhalo.");
            return new Dictionary<string, UsageTipState>(StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// Read-modify-write of the whole setting: loads all states, creates a state for an unseen rule
    /// id, applies the change and writes every state back. Blank ids are ignored and failures are
    /// only logged.
    /// </summary>
    private void UpdateTipState(string ruleId, Action<UsageTipState> change)
    {
        if (string.IsNullOrWhiteSpace(ruleId)) return;
        try
        {
            var states = LoadTipStates();
            if (!states.TryGetValue(ruleId, out var state))
            {
                state = new UsageTipState { RuleId = ruleId };
                states[ruleId] = state;
            }
            change(state);
            Settings.UsageAdvisorTipsState = JsonSerializer.Serialize(states, FileJsonOptions);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Zapis stavu odporucani zlyhal.");
        }
    }

    private sealed class UsageRecord
    {
        public DateTimeOffset Timestamp { get; set; }
        public string EventId { get; set; } = string.Empty;
        public string? Tenant { get; set; }
        public string? Screen { get; set; }
        public string? Kind { get; set; }
    }
}

internal static class UsageTipStateExtensions
{
    /// <summary>
    /// True only while SnoozedUntilUtc is set and strictly later than now, so a snooze ending
    /// exactly now no longer hides the tip.
    /// </summary>
    public static bool IsSnoozed(this UsageTipState state, DateTime now)
        => state.SnoozedUntilUtc is { } until && until > now;
}
