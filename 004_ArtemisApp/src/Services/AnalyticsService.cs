/*
 * Usage tracking is forwarded to the static UsageLog helper, which also answers whether tracking
 * is enabled and deletes stored usage data; each TrackUsage overload ends in a single
 * UsageLog.Write call.
 */
using Artemis.App.Helpers;
using Artemis.Services;

namespace Artemis.App.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        public void LogEvent(string eventId, string action, string message) { }
        public void LogEvent(string eventId) { }
        public void LogEvent(string eventId, IDictionary<string, string> parameters) { }

        public bool IsUsageTrackingEnabled => UsageLog.IsEnabled;

        public void TrackUsage(string eventId) => UsageLog.Write(eventId, null);

        /// <summary>
        /// A blank or whitespace paramName writes the event with no parameters rather than with an
        /// empty key. Otherwise a one-entry dictionary carries the pair, so ("open", "tab", "home")
        /// writes {tab: home}.
        /// </summary>
        public void TrackUsage(string eventId, string paramName, string value)
        {
            if (string.IsNullOrWhiteSpace(paramName)) UsageLog.Write(eventId, null);
            else UsageLog.Write(eventId, new Dictionary<string, string>(1) { { paramName, value } });
        }

        public void TrackUsage(string eventId, IReadOnlyDictionary<string, string> parameters) => UsageLog.Write(eventId, parameters);

        public void ClearUsageData() => UsageLog.DeleteAll();
    }
}
