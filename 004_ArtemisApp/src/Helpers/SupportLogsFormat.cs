using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Artemis.App.Helpers;

/// <summary>
/// Pure text rules of the support logs and crash reports: report codes, message subjects,
/// "key: value" headers, splitting of large files, log file names and the daily report quota.
/// </summary>
internal static class SupportLogsFormat
{
    /// <summary>Letters and digits that cannot be mistaken for one another (no 0/O, 1/I/L).</summary>
    private const string CodeAlphabet = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";
    private const int CodeHalf = 4;

    /// <summary>The web log API keeps at most 150 characters of a subject.</summary>
    private const int MaxSubjectLength = 150;

    private const string HeaderNewLine = "\r\n";
    private const string DayFormat = "yyyy-MM-dd";

    // Serilog daily rolling of "log_.log": log_20261214.log, log_20261214_001.log, ...
    private static readonly Regex LogFileName = new(@"^log_(\d{8})(?:_(\d+))?\.log$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    // Serilog size rolling of "trace_yyyyMMdd_HHmmss.log": ..._HHmmss.log, ..._HHmmss_001.log, ...
    private static readonly Regex TraceFileName = new(@"^trace_(\d{8}_\d{6})(?:_(\d+))?\.log$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>New report code such as "K7M4-QX2P", easy to read out or copy.</summary>
    public static string NewReportCode()
    {
        var chars = new char[CodeHalf * 2 + 1];
        for (int i = 0; i < chars.Length; i++)
            chars[i] = i == CodeHalf ? '-' : CodeAlphabet[RandomNumberGenerator.GetInt32(CodeAlphabet.Length)];
        return new string(chars);
    }

    /// <summary>True for a code in the exact form that <see cref="NewReportCode"/> makes.</summary>
    public static bool IsReportCode(string code)
    {
        if (code == null || code.Length != CodeHalf * 2 + 1)
            return false;
        for (int i = 0; i < code.Length; i++)
        {
            bool ok = i == CodeHalf ? code[i] == '-' : CodeAlphabet.IndexOf(code[i]) >= 0;
            if (!ok)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Subject "KIND CODE index/total | info | info ...". Empty info parts are left out and the
    /// result is cut to the 150 characters the web log keeps.
    /// </summary>
    public static string BuildSubject(string kind, string code, int index, int total, params string?[] info)
    {
        var sb = new StringBuilder();
        sb.Append(SingleLine(kind)).Append(' ').Append(SingleLine(code)).Append(' ')
          .Append(index.ToString(CultureInfo.InvariantCulture)).Append('/').Append(total.ToString(CultureInfo.InvariantCulture));
        if (info != null)
        {
            foreach (string? part in info)
            {
                string text = SingleLine(part);
                if (text.Length > 0)
                    sb.Append(" | ").Append(text);
            }
        }
        return sb.Length <= MaxSubjectLength ? sb.ToString() : sb.ToString(0, MaxSubjectLength);
    }

    /// <summary>
    /// Header of one "key: value" line per pair, closed by an empty line; the body follows right
    /// after it. Values are made single-line (null gives an empty value), so the first empty
    /// line always ends the header when it is read back.
    /// </summary>
    public static string BuildHeader(IEnumerable<KeyValuePair<string, string>> pairs)
    {
        var sb = new StringBuilder();
        if (pairs != null)
        {
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                string key = SingleLine(pair.Key);
                if (key.Length == 0)
                    continue;
                sb.Append(key).Append(": ").Append(SingleLine(pair.Value)).Append(HeaderNewLine);
            }
        }
        return sb.Append(HeaderNewLine).ToString();
    }

    /// <summary>Text on one line: each run of line breaks and other control characters becomes one space.</summary>
    public static string SingleLine(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        var sb = new StringBuilder(value.Length);
        bool gap = false;
        foreach (char ch in value)
        {
            if (char.IsControl(ch) || ch == '\u2028' || ch == '\u2029')
            {
                gap = true;
                continue;
            }
            if (gap && sb.Length > 0)
                sb.Append(' ');
            gap = false;
            sb.Append(ch);
        }
        return sb.ToString().Trim();
    }

    /// <summary>
    /// Splits text into parts of at most <paramref name="maxChars"/> characters, each ending at a
    /// line end where the window holds one. Empty text gives one empty part, so a file is always
    /// at least one message.
    /// </summary>
    public static IReadOnlyList<string> SplitOnLineBoundary(string text, int maxChars)
    {
        if (maxChars < 1)
            throw new ArgumentOutOfRangeException(nameof(maxChars));
        if (string.IsNullOrEmpty(text))
            return [string.Empty];

        var parts = new List<string>();
        int start = 0;
        while (text.Length - start > maxChars)
        {
            int cut = text.LastIndexOf('\n', start + maxChars - 1, maxChars) + 1;
            if (cut <= start)
            {
                // One line longer than the limit: hard cut, but never between a surrogate pair.
                cut = start + maxChars;
                if (char.IsHighSurrogate(text[cut - 1]) && cut - 1 > start)
                    cut--;
            }
            parts.Add(text.Substring(start, cut - start));
            start = cut;
        }
        if (start < text.Length)
            parts.Add(text.Substring(start));
        return parts;
    }

    /// <summary>
    /// Day of a Serilog daily log file (log_20261214.log, log_20261214_001.log); null for any other
    /// name, e.g. log_diag.log or trace files.
    /// </summary>
    public static DateTime? TryParseLogFileDay(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return null;
        Match m = LogFileName.Match(fileName);
        return m.Success && DateTime.TryParseExact(m.Groups[1].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)
            ? day
            : null;
    }

    /// <summary>Trace file written by <see cref="TraceFileSink"/> (trace_*.log).</summary>
    public static bool IsTraceFile(string fileName)
        => !string.IsNullOrEmpty(fileName)
           && fileName.StartsWith("trace_", StringComparison.OrdinalIgnoreCase)
           && fileName.EndsWith(".log", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Send order: log_diag.log first, then trace files, then daily logs, then anything else; files
    /// of one kind go oldest first (by stamp, then by roll sequence).
    /// </summary>
    public static IReadOnlyList<string> OrderFilesForSend(IEnumerable<string> fileNames)
    {
        return fileNames
            .Where(n => !string.IsNullOrEmpty(n))
            .Select(n => (Name: n, Key: SendKey(n)))
            .OrderBy(x => x.Key.Group)
            .ThenBy(x => x.Key.Stamp, StringComparer.Ordinal)
            .ThenBy(x => x.Key.Sequence)
            .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .Select(x => x.Name)
            .ToList();
    }

    private static (int Group, string Stamp, long Sequence) SendKey(string name)
    {
        if (string.Equals(name, LogTools.RawLogFileName, StringComparison.OrdinalIgnoreCase))
            return (0, string.Empty, 0);
        Match m = TraceFileName.Match(name);
        if (m.Success)
            return (1, m.Groups[1].Value, ParseSequence(m.Groups[2]));
        m = LogFileName.Match(name);
        if (m.Success)
            return (2, m.Groups[1].Value, ParseSequence(m.Groups[2]));
        return (3, name.ToUpperInvariant(), 0);
    }

    // No sequence is the first file of a roll; Serilog numbers the next ones from 001.
    private static long ParseSequence(Group group)
        => group.Success && long.TryParse(group.Value, NumberStyles.None, CultureInfo.InvariantCulture, out long n) ? n : 0;

    /// <summary>
    /// Daily quota. The stored day (yyyy-MM-dd) and count belong to the day of the last report;
    /// on another day the count starts from zero. Returns true while the count is under
    /// <paramref name="maxPerDay"/>, with today and the count including this report; on false the
    /// outputs hold today and the unchanged count.
    /// </summary>
    public static bool TryConsumeDaily(DateTime now, string storedDay, int storedCount, int maxPerDay, out string day, out int count)
    {
        day = now.ToString(DayFormat, CultureInfo.InvariantCulture);
        int used = string.Equals(storedDay, day, StringComparison.Ordinal) ? Math.Max(storedCount, 0) : 0;
        if (used >= maxPerDay)
        {
            count = used;
            return false;
        }
        count = used + 1;
        return true;
    }

    /// <summary>
    /// The first <paramref name="max"/> frames of a stack trace, without the leading "at " and the
    /// source file part; "--- End of ..." separator lines are skipped.
    /// </summary>
    public static IReadOnlyList<string> FirstFrames(string? stackTrace, int max)
    {
        var frames = new List<string>();
        if (string.IsNullOrEmpty(stackTrace) || max <= 0)
            return frames;
        foreach (string raw in stackTrace.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("---", StringComparison.Ordinal))
                continue;
            if (line.StartsWith("at ", StringComparison.Ordinal))
                line = line.Substring(3);
            int file = line.IndexOf(" in ", StringComparison.Ordinal);
            if (file > 0)
                line = line.Substring(0, file);
            frames.Add(line);
            if (frames.Count >= max)
                break;
        }
        return frames;
    }

    /// <summary>
    /// Stable fingerprint of an error: a SHA-256 (first 16 hex digits) of the exception type, its
    /// top five stack frames, the log message template and the single-line exception message.
    /// </summary>
    public static string ExceptionDedupKey(string exceptionType, string? stackTrace, string? messageTemplate, string? message)
    {
        string source = string.Join("\n",
            exceptionType ?? string.Empty,
            string.Join(" <- ", FirstFrames(stackTrace, 5)),
            messageTemplate ?? string.Empty,
            SingleLine(message));
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(source));
        return Convert.ToHexString(hash, 0, 8);
    }
}
