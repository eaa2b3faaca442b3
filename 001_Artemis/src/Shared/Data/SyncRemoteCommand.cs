using System.Globalization;

namespace Artemis.Shared.Data
{
    /// <summary>
    /// The text of a remote support command: "kind" or "kind:argument", e.g. "backup",
    /// "logs:2025-01-31" (a day; none means today) or "trace:15" (minutes).
    /// </summary>
    public static class SyncRemoteCommand
    {
        public static bool TryParse(string what, out string kind, out string arg)
        {
            kind = arg = null;
            if (string.IsNullOrWhiteSpace(what))
                return false;
            var parts = what.Trim().Split(':', 2);
            kind = parts[0].Trim();
            arg = parts.Length > 1 ? parts[1].Trim() : null;
            return kind.Length > 0;
        }

        public static bool TryGetLogsDate(string arg, out DateTime? day)
        {
            day = null;
            if (string.IsNullOrWhiteSpace(arg))
                return true;
            if (!DateTime.TryParseExact(arg.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return false;
            day = d;
            return true;
        }

        /// <summary>From 1 minute to one day.</summary>
        public static bool TryGetTraceMinutes(string arg, out int minutes)
            => int.TryParse(arg, NumberStyles.None, CultureInfo.InvariantCulture, out minutes) && minutes is > 0 and <= 1440;
    }
}
