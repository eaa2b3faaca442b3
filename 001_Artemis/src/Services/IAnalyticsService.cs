/*
 * Declares the analytics contract: three LogEvent overloads take an event id alone, with an action
 * and message, or with named parameters; three TrackUsage overloads do the same beside a tracking
 * flag and a usage-data wipe.
 */
namespace Artemis.Services
{
    /// <summary>
    /// Records events and usage of the program.
    /// </summary>
    public interface IAnalyticsService
    {
        void LogEvent(string eventId, string action, string message);
        void LogEvent(string eventId);
        void LogEvent(string eventId, IDictionary<string, string> parameters);

        bool IsUsageTrackingEnabled { get; }

        void TrackUsage(string eventId);
        void TrackUsage(string eventId, string paramName, string value);
        void TrackUsage(string eventId, IReadOnlyDictionary<string, string> parameters);

        void ClearUsageData();
    }
}
