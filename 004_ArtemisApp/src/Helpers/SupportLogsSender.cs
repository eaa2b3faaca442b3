using System.Text;
using Artemis.App.Models;
using Artemis.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Helpers;

/// <summary>
/// Sends log files to support as numbered messages. Each message carries a key/value header and one
/// part of a file.
/// </summary>
internal static class SupportLogsSender
{
    /// <summary>
    /// Sending stops once this many messages in a row have failed. A successful send resets the
    /// count.
    /// </summary>
    private const int MaxConsecutiveFailures = 2;

    /// <summary>Cached venue; fetched once and reused for every message.</summary>
    private static string? _venueCache;

    /// <summary>
    /// Активний тенант не локальний і є ServiceURL.
    /// </summary>
    public static bool CanSend()
    {
        try
        {
            ITenantContext? tenant = AppServices.ServiceProvider?.GetService<ITenantContext>();
            // Sending is not possible when there is no active tenant or it is local. Any exception
            // while resolving counts as not possible.
            if (tenant?.ActiveTenant is null || tenant.IsActiveTenantLocal) return false;
            return !string.IsNullOrWhiteSpace(Settings.ServiceURL);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool IsLocalTenant()
    {
        try
        {
            return AppServices.ServiceProvider?.GetService<ITenantContext>()?.IsActiveTenantLocal == true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Список дат для пікера + кількість лог-файлів за день.
    /// Dedupes by Date so cross-midnight tail files don't appear twice.
    /// </summary>
    public static IReadOnlyList<(DateTime Date, int Count)> GetAvailableDays()
    {
        Dictionary<DateTime, int> byDate = new();
        try
        {
            foreach (string path in Directory.EnumerateFiles(LogTools.LogDir, "*.log"))
            {
                DateTime? day = SupportLogsFormat.TryParseLogFileDay(Path.GetFileName(path));
                if (day is null) continue;
                // Counts files per parsed day. Names that do not parse to a day are skipped, and
                // an enumeration error keeps whatever was counted so far.
                byDate[day.Value] = byDate.TryGetValue(day.Value, out int c) ? c + 1 : 1;
            }
        }
        catch (Exception)
        {
        }

        // Включаємо поточний календарний день навіть якщо ще немає файлів.
        byDate.TryAdd(DateTime.Today, 0);

        // Newest day first.
        return byDate
            .OrderByDescending(kv => kv.Key)
            .Select(kv => (kv.Key, kv.Value))
            .ToList();
    }

    /// <summary>
    /// Get the diagnostics file and all <c>.log</c> files whose name parses to
    /// <paramref name="day"/>, in the order they are sent.
    /// </summary>
    public static IReadOnlyList<string> GetFilesForDay(DateTime day)
    {
        try
        {
            // log_diag.log is included whatever the requested day. All other files must parse to
            // that exact date.
            List<string> fileNames = Directory.EnumerateFiles(LogTools.LogDir, "*.log")
                .Select(Path.GetFileName)
                .Where(n => n is not null)
                .Select(n => n!)
                .Where(n => string.Equals(n, LogTools.RawLogFileName, StringComparison.OrdinalIgnoreCase) ||
                            SupportLogsFormat.TryParseLogFileDay(n) == day.Date)
                .ToList();

            return SupportLogsFormat.OrderFilesForSend(fileNames)
                .Select(n => Path.Combine(LogTools.LogDir, n))
                .ToList();
        }
        catch (Exception)
        {
            // Any enumeration error yields an empty list rather than an exception.
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Open a log file read-only with FileShare.ReadWrite so the active Serilog File sink
    /// (still holding its write handle on the same path) doesn't fight us.
    /// </summary>
    public static string ReadShared(string path)
    {
        using FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using StreamReader reader = new(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }

    public static string AppVersion()
    {
        try { return AppInfo.VersionString; }
        catch { return string.Empty; }
    }

    public static string DeviceName()
    {
        try { return Settings.DeviceName; }
        catch { return string.Empty; }
    }

    /// <summary>
    /// Fetch the venue / location name once. Subsequent <c>BuildBaseHeader</c>
    /// calls reuse the cached value, so per-chunk message construction is
    /// pure in-memory work.
    /// </summary>
    public static async Task WarmUpVenueAsync()
    {
        // Only a non-null venue is cached. A null result or a failure leaves the cache empty, so
        // the next call tries again.
        if (_venueCache is not null) return;
        try { _venueCache = await AppIdentitySegments.GetVenueAsync().ConfigureAwait(false); }
        catch (Exception) { }
    }

    /// <summary>
    /// Build the common header pairs that go into every chunk.
    /// Each individual value is wrapped in try/catch so a single throwing
    /// source can't break a whole send batch.
    /// <param name="code">Subject identifier.</param>
    /// <param name="kind">Subject segment of the message.</param>
    /// </summary>
    public static List<KeyValuePair<string, string>> BuildBaseHeader(string code, string kind)
    {
        List<KeyValuePair<string, string>> header = new() { new("code", code), new("kind", kind) };
        Add(header, "device-id", static () => Settings.DeviceID);
        Add(header, "device-name", DeviceName);
        Add(header, "subdomain", static () => Settings.ActiveTenantSubdomain);
        Add(header, "app-version", AppVersion);
        Add(header, "platform", static () => AppIdentitySegments.GetPlatform() ?? DeviceInfo.Current.Platform.ToString());
        Add(header, "os", static () => DeviceInfo.Current.VersionString);
        Add(header, "device-model", static () => $"{DeviceInfo.Current.Manufacturer} {DeviceInfo.Current.Model}");
        Add(header, "legislation", AppIdentitySegments.GetLegislation);
        Add(header, "edition", AppIdentitySegments.GetEdition);
        Add(header, "venue", static () => _venueCache);
        Add(header, "created", static () => DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture));
        return header;
    }

    private static void Add(List<KeyValuePair<string, string>> header, string key, Func<string?> value)
    {
        // A source that throws drops only its own key. A source returning null still adds the key
        // with a null value.
        try { header.Add(new(key, value())); } catch (Exception) { }
    }

    /// <summary>
    /// Low-level send wrapper — try/catch around the API call, no retry,
    /// no throw on failure. Used by the per-file loop and the diagnostic.
    /// </summary>
    public static async Task<bool> SendMessageAsync(string subject, string body, System.Diagnostics.TraceEventType type)
    {
        try
        {
            TaskResultModel<bool>? ret = await App.ApiService
                .LogToWebSupportAsync(subject, body, type).ConfigureAwait(false);
            // A null result or a null Response counts as a failed send.
            return ret?.Response ?? false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// High-level send: per-file chunking + stop after consecutive
    /// failed messages + per-message progress reporting.
    /// </summary>
    public static async Task<SupportLogsSendResult> SendFilesAsync(string kind, string code, IReadOnlyList<string> paths, string subjectInfo, IProgress<(int index, int total)>? progress = null, CancellationToken token = default)
    {
        // When sending is unavailable, nothing is sent and no progress is reported. Only the file
        // count is returned.
        if (!CanSend())
        {
            return new SupportLogsSendResult
            {
                Code = code,
                NotAvailable = true,
                Files = paths.Count,
            };
        }

        // Fetch the venue once before building any message header.
        await WarmUpVenueAsync().ConfigureAwait(false);

        // Pre-compute per-file part count for the progress denominator.
        int[] counts = new int[paths.Count];
        int total = 0;
        for (int i = 0; i < paths.Count; i++)
        {
            // Each file is read here only to count parts and is read again below. A file that
            // cannot be read counts as one part.
            try { counts[i] = SupportLogsFormat.SplitOnLineBoundary(ReadShared(paths[i]), 150_000).Count; }
            catch (Exception) { counts[i] = 1; }
            total += counts[i];
        }

        progress?.Report((0, total));

        string appVersion = AppVersion();
        string deviceName = DeviceName();

        int index = 0;
        int sent = 0;
        int consecutiveFailures = 0;

        for (int i = 0; i < paths.Count; i++)
        {
            // Checked before every file and again before every part. Cancellation stops the send
            // without throwing and returns the partial counts.
            if (token.IsCancellationRequested || consecutiveFailures >= MaxConsecutiveFailures) break;

            string path = paths[i];
            string fileName = Path.GetFileName(path);

            IReadOnlyList<string> parts;
            try
            {
                parts = SupportLogsFormat.SplitOnLineBoundary(ReadShared(path), 150_000);
            }
            catch (Exception)
            {
                // A file that cannot be read is skipped. Its estimated parts are still added to
                // the index so progress keeps moving toward the total. The failure streak is also
                // reset, so a read error never triggers the stop.
                index += counts[i];
                progress?.Report((index, total));
                consecutiveFailures = 0;
                continue;
            }

            // The log may have grown since the first read, so the total is corrected. For example,
            // 3 parts counted earlier and 4 now raises the total by 1. Subjects already sent keep
            // the old total.
            total += parts.Count - counts[i];

            for (int p = 0; p < parts.Count; p++)
            {
                if (token.IsCancellationRequested || consecutiveFailures >= MaxConsecutiveFailures) break;

                // The message index is 1-based and runs across all files. file-part below counts
                // only within the current file.
                index++;
                string subject = SupportLogsFormat.BuildSubject(kind, code, index, total, [subjectInfo, appVersion, deviceName]);
                List<KeyValuePair<string, string>> header = BuildBaseHeader(code, kind);
                header.Add(new("file", fileName));
                header.Add(new("file-part", $"{p + 1}/{parts.Count}"));
                header.Add(new("message", $"{index}/{total}"));
                string body = SupportLogsFormat.BuildHeader(header) + parts[p];

                bool ok = await SendMessageAsync(subject, body, System.Diagnostics.TraceEventType.Information).ConfigureAwait(false);
                if (ok) { sent++; consecutiveFailures = 0; }
                else consecutiveFailures++;

                progress?.Report((index, total));
            }
        }

        // Total is the corrected count. After a stop or a cancellation, Sent is lower than Total.
        return new SupportLogsSendResult
        {
            Code = code,
            Sent = sent,
            Total = total,
            Files = paths.Count,
        };
    }
}
