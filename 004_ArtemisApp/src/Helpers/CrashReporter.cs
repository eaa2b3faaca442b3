/*
 * Records unexpected crashes and error reports as text files in a crash folder under the log
 * directory and later sends them through the support log sender. The writers only touch the disk:
 * a crash file gets a key-value header, the exception text and the name of the newest app log, and
 * each prefix keeps a bounded number of files. A delayed background run, or a direct call, reads
 * pending files oldest first, sends each while the daily quota allows, counts it and deletes it. A
 * flag lets only one send pass run at a time, and a lock serializes each quota check and update.
 */
using Artemis.Services;
using Serilog;
using System.Diagnostics;
using System.Text;

namespace Artemis.App.Helpers;

/// <summary>
/// Automatické hlásenie neočakávaných pádov: zápis obrazu do lokálneho priečinka
/// a odoslanie na pozadí, bez čakania na internet.
/// </summary>
internal static class CrashReporter
{
    /// <summary>
    /// Prune keeps the newest crash files and the newest error files up to these limits; the daily
    /// cap goes to the quota check shared by CanReportToday and ConsumeReport.
    /// </summary>
    public const int MaxCrashFiles = 10;
    public const int MaxErrorFiles = 20;
    public const int MaxAutoReportsPerDay = 50;

    /// <summary>
    /// The prefixes separate the two kinds of file in one folder: SendPendingAsync picks the sender
    /// by prefix, and Prune trims each kind on its own.
    /// </summary>
    private const string CrashPrefix = "crash_";
    private const string ErrorPrefix = "err_";

    private static readonly TimeSpan StartupSendDelay = TimeSpan.FromSeconds(45);
    /// <summary>
    /// Serializes each quota check and each store of the day and count, so two threads never read
    /// and write the counter settings at once.
    /// </summary>
    private static readonly object _dailySync = new();
    /// <summary>
    /// 0 while idle and 1 while a SendPendingAsync pass runs; it is swapped atomically, so an
    /// overlapping call returns at once.
    /// </summary>
    private static int _sending;

    // ---------------- Cesty ----------------

    public static string CrashDir
    {
        get
        {
            // The folder is created on demand, so every caller of CrashDir gets a folder that
            // exists.
            string dir = Path.Combine(LogTools.LogDir, "crash");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Aktuálny aplikačný log: najnovší log_*.log.
    /// </summary>
    public static string? GetActiveLogFileName()
    {
        try
        {
            // The newest file is picked by last write time; any error, such as a missing log
            // folder, yields null.
            FileInfo? newest = new DirectoryInfo(LogTools.LogDir)
                .EnumerateFiles("log_*.log")
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            return newest?.Name;
        }
        catch (Exception) { return null; /* DI-OK: aktuálny log je len voliteľná príloha */ }
    }

    // ---------------- Zápis obrazu ----------------

    public static void WriteCrashFile(Exception ex, string source)
    {
        try
        {
            // A fresh report code and the CRASH kind start the header; SendCrashAsync later reuses
            // this code, so the crash and its log parts share it.
            List<KeyValuePair<string, string>> header = SupportLogsSender.BuildBaseHeader(SupportLogsFormat.NewReportCode(), "CRASH");
            header.Add(new KeyValuePair<string, string>("source", source));
            header.Add(new KeyValuePair<string, string>("exception-type", ex.GetType().FullName));
            // The message is cut to one line of at most 150 characters, since ParseHeader reads
            // the header line by line and stops at the first empty line.
            header.Add(new KeyValuePair<string, string>("exception-message", Truncate(ex.Message, 150)));
            // Only the log's name is stored; SendCrashAsync looks it up in the log folder at send
            // time and attaches its content.
            header.Add(new KeyValuePair<string, string>("active-log-file", GetActiveLogFileName()));

            // ParseHeader later reads only the part before the first empty line, so the full
            // exception text after the header is sent but never parsed.
            string content = SupportLogsFormat.BuildHeader(header) + ex + Environment.NewLine;

            string dir = CrashDir;
            // The name carries the local time, so ordering by name orders by time, which Prune and
            // SendPendingAsync rely on.
            string fileName = Path.Combine(dir, $"{CrashPrefix}{DateTime.Now:yyyyMMdd_HHmmss}.log");
            // Dva pády v tej istej sekunde by si inak prepísali obraz navzájom.
            if (File.Exists(fileName))
                fileName = Path.Combine(dir, $"{CrashPrefix}{DateTime.Now:yyyyMMdd_HHmmss_fff}.log");

            File.WriteAllText(fileName, content, Encoding.UTF8);
            // Trimming runs after the write, so the new file counts among the files kept.
            Prune(dir, CrashPrefix, MaxCrashFiles);
        }
        catch (Exception) { /* DI-OK — samotné hlásenie pádu nesmie spôsobiť ďalší pád */ }
    }

    public static void WriteErrorReportFile(string body)
    {
        try
        {
            string dir = CrashDir;
            // Milliseconds plus a GUID keep names apart even for several reports in one
            // millisecond, while the leading timestamp still orders them.
            string fileName = Path.Combine(dir, $"{ErrorPrefix}{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid():N}.log");
            File.WriteAllText(fileName, body, Encoding.UTF8);
            Prune(dir, ErrorPrefix, MaxErrorFiles);
        }
        catch (Exception) { /* DI-OK — hlásenie chyby nesmie zhodiť aplikáciu */ }
    }

    /// <summary>Ponechá len najnovších <paramref name="keep"/> súborov s daným prefixom.</summary>
    private static void Prune(string dir, string prefix, int keep)
    {
        try
        {
            // Names embed the timestamp, so descending ordinal order puts the newest first and
            // Skip(keep) leaves only older files; e.g. 12 crash files with keep 10 delete the two
            // oldest.
            List<FileInfo> old = new DirectoryInfo(dir).EnumerateFiles(prefix + "*.log")
                .OrderByDescending(f => f.Name, StringComparer.Ordinal)
                .Skip(keep)
                .ToList();
            foreach (FileInfo file in old)
            {
                // A file that can't be deleted stays, and the next Prune tries again.
                try { file.Delete(); }
                catch { /* ostane na ďalší pokus */ }
            }
        }
        catch (Exception) { /* DI-OK — upratovanie je voliteľné */ }
    }

    // ---------------- Odoslanie ----------------

    /// <summary>
    /// Je prostredie pripravené a používateľ nevypol automatické hlásenie?
    /// </summary>
    public static bool IsAutoReportAllowed()
    {
        // Both the user setting and the sender's readiness must hold; an exception counts as not
        // allowed, so the files stay on disk.
        try { return Settings.SendCrashAutomatic && SupportLogsSender.CanSend(); }
        catch (Exception) { return false; /* DI-OK — v extrémnom prípade radšej necháme obraz lokálne */ }
    }

    public static bool CanReportToday()
    {
        lock (_dailySync)
        {
            // Only asks whether today's quota has room: the returned day and count are discarded,
            // so nothing is stored.
            return SupportLogsFormat.TryConsumeDaily(
                DateTime.Now, Settings.SupportAutoReportDay, Settings.SupportAutoReportCount, MaxAutoReportsPerDay,
                out _, out _);
        }
    }

    public static void ConsumeReport()
    {
        try
        {
            lock (_dailySync)
            {
                // The same check, but on success the returned day and count are saved, which
                // advances the daily counter.
                if (SupportLogsFormat.TryConsumeDaily(DateTime.Now, Settings.SupportAutoReportDay,
                        Settings.SupportAutoReportCount, MaxAutoReportsPerDay, out string day, out int count))
                {
                    Settings.SupportAutoReportDay = day;
                    Settings.SupportAutoReportCount = count;
                }
            }
        }
        catch (Exception) { /* DI-OK — bez uloženia sa denný čítač nezvýši */ }
    }

    /// <summary>
    /// Odošle čakajúce hlásenia na pozadí, s oneskorením po štarte aplikácie.
    /// </summary>
    public static void SendPendingInBackground()
    {
        // Fire and forget: the task is discarded, so every exception is caught inside it.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(StartupSendDelay).ConfigureAwait(false);
                await SendPendingAsync().ConfigureAwait(false);
            }
            catch (Exception) { /* DI-OK — voliteľné hlásenie pokračuje pri ďalšom štarte */ }
        });
    }

    /// <summary>
    /// Odošle odložené pády a lokálne chyby, najstaršie prvé. Bezpečné voči prekrývajúcim sa spusteniam:
    /// len jedno beží naraz a odoslaný súbor sa zmaže.
    /// </summary>
    public static async Task SendPendingAsync()
    {
        // Sets the flag and gets its old value; 1 means another pass is running, so this call
        // returns without work, and the finally block resets the flag.
        if (Interlocked.Exchange(ref _sending, 1) == 1)
            return;

        try
        {
            if (!IsAutoReportAllowed())
                return;

            string dir = CrashDir;
            List<FileInfo> files = new DirectoryInfo(dir).EnumerateFiles("*.log")
                .Where(f => f.Name.StartsWith(CrashPrefix, StringComparison.OrdinalIgnoreCase)
                         || f.Name.StartsWith(ErrorPrefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.Name.Substring(f.Name.IndexOf('_') + 1), StringComparer.Ordinal) // najstaršie prvé
                .ToList();
            if (files.Count == 0)
                return;

            // Runs once before the loop, and only when there is at least one file to send.
            await SupportLogsSender.WarmUpVenueAsync().ConfigureAwait(false);

            foreach (FileInfo file in files)
            {
                // Rechecked before each file, so the loop stops once the daily cap is reached and
                // the rest wait for a later pass.
                if (!CanReportToday())
                    break;

                string content;
                // An unreadable file is skipped and left in place for the next pass.
                try { content = File.ReadAllText(file.FullName, Encoding.UTF8); }
                catch (Exception) { continue; }

                bool ok = file.Name.StartsWith(CrashPrefix, StringComparison.OrdinalIgnoreCase)
                    ? await SendCrashAsync(content).ConfigureAwait(false)
                    : await SendErrorAsync(content).ConfigureAwait(false);
                // A failed send keeps this file and every later one on disk for the next pass, in
                // the same order.
                if (!ok)
                    break; // bez spojenia skúsime neskôr

                // The quota is charged and the file deleted only after a successful send; if the
                // delete fails, the file is sent again on a later pass.
                ConsumeReport();
                try { file.Delete(); }
                catch { /* ostane na ďalší pokus */ }
            }
        }
        catch (Exception) { /* DI-OK — hlásenie je voliteľné a pokus o odoslanie nesmie spôsobiť pád */ }
        finally { Interlocked.Exchange(ref _sending, 0); }
    }

    /// <summary>
    /// Najprv odošle samotný obraz pádu, potom aktívny log po častiach.
    /// </summary>
    private static async Task<bool> SendCrashAsync(string content)
    {
        Dictionary<string, string> header = ParseHeader(content);
        // A valid code from the stored header is reused; a missing or invalid one gets a new code.
        string code = header.TryGetValue("code", out string? c) && SupportLogsFormat.IsReportCode(c!)
            ? c! : SupportLogsFormat.NewReportCode();
        // Version and device are taken as recorded at crash time, falling back to the current
        // values.
        string version = header.TryGetValue("app-version", out string? v) ? v! : SupportLogsSender.AppVersion();
        string device = header.TryGetValue("device-name", out string? d) ? d! : SupportLogsSender.DeviceName();

        string exType = header.TryGetValue("exception-type", out string? t) ? ShortTypeName(t!) : "Exception";

        IReadOnlyList<string> logParts = [];
        // Path.GetFileName keeps only the name part, so the log is always looked up inside LogDir.
        string? logName = header.TryGetValue("active-log-file", out string? f) ? Path.GetFileName(f ?? string.Empty) : null;
        if (!string.IsNullOrEmpty(logName))
        {
            try
            {
                string logPath = Path.Combine(LogTools.LogDir, logName);
                // A missing log or a read error leaves no parts, and the crash text is still sent
                // on its own.
                if (File.Exists(logPath))
                    logParts = SupportLogsFormat.SplitOnLineBoundary(SupportLogsSender.ReadShared(logPath), 150000);
            }
            catch (Exception) { logParts = []; /* DI-OK — samotný obraz pádu sa pošle aj bez logu */ }
        }

        // Message 1 is the crash itself, then one message per log part; e.g. a log split into 3
        // parts gives total 4, and part i = 0 is labeled file-part 1/3 and message 2/4.
        int total = 1 + logParts.Count;
        // Any failed message returns false at once, so SendPendingAsync keeps the file and the
        // whole crash is sent again from message 1 later.
        if (!await SupportLogsSender.SendMessageAsync(
                SupportLogsFormat.BuildSubject("CRASH", code, 1, total, exType, version, device),
                content, TraceEventType.Error).ConfigureAwait(false))
            return false;

        for (int i = 0; i < logParts.Count; i++)
        {
            List<KeyValuePair<string, string>> partHeader = SupportLogsSender.BuildBaseHeader(code, "CRASH");
            partHeader.Add(new KeyValuePair<string, string>("file", logName));
            partHeader.Add(new KeyValuePair<string, string>("file-part", $"{i + 1}/{logParts.Count}"));
            partHeader.Add(new KeyValuePair<string, string>("message", $"{i + 2}/{total}"));

            if (!await SupportLogsSender.SendMessageAsync(
                    SupportLogsFormat.BuildSubject("CRASH", code, i + 2, total, logName, version, device),
                    SupportLogsFormat.BuildHeader(partHeader) + logParts[i], TraceEventType.Information).ConfigureAwait(false))
                return false;
        }
        return true;
    }

    private static async Task<bool> SendErrorAsync(string content)
    {
        // Súbor bez platného kódu dostane nový kód hlásenia.
        Dictionary<string, string> header = ParseHeader(content);
        string code = header.TryGetValue("code", out string? c) && SupportLogsFormat.IsReportCode(c!)
            ? c! : SupportLogsFormat.NewReportCode();
        // Code, type and message are used when present; with no message the subject holds only the
        // type and a colon, e.g. "Exception: ".
        string exType = header.TryGetValue("exception-type", out string? t) ? ShortTypeName(t!) : "Exception";
        string msg = header.TryGetValue("exception-message", out string? m) ? m! : null;

        return await SupportLogsSender.SendMessageAsync(
            SupportLogsFormat.BuildSubject("ERR", code, 1, 1, $"{exType}: {msg}"),
            content, TraceEventType.Error).ConfigureAwait(false);
    }

    /// <summary>Hlavička končí prvým prázdnym riadkom.</summary>
    private static Dictionary<string, string> ParseHeader(string content)
    {
        // Keys match without regard to case, and a repeated key keeps its last value.
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using var reader = new StringReader(content);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            if (line.Length == 0)
                break;
            // Only lines with ": " after at least one character count; e.g. "source: UI" gives the
            // key source and the value UI, while a line without the separator is skipped.
            int sep = line.IndexOf(": ", StringComparison.Ordinal);
            if (sep > 0)
                result[line.Substring(0, sep)] = line.Substring(sep + 2);
        }
        return result;
    }

    public static string ShortTypeName(string fullName)
    {
        if (string.IsNullOrEmpty(fullName))
            return "Exception";
        int dot = fullName.LastIndexOf('.');
        // E.g. System.IO.IOException becomes IOException; a name with no dot, or ending in a dot,
        // is returned whole.
        return dot >= 0 && dot < fullName.Length - 1 ? fullName.Substring(dot + 1) : fullName;
    }

    private static string Truncate(string value, int max)
    {
        // The value is first turned into a single line, so it fits one header line, then cut to
        // max characters; a shorter value is returned as it is.
        string single = SupportLogsFormat.SingleLine(value);
        return single.Length <= max ? single : single.Substring(0, max);
    }
}
