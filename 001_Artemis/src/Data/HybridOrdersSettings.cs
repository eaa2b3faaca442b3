using SQLite;

namespace Artemis.Data
{
    /// <summary>
    /// Hybrid orders (orders shared with the cloud) of the venue as the cloud last gave them:
    /// whether they are on and the poll intervals in seconds (0 the default).
    /// </summary>
    [Table("HybridOrdersSettings")]
    public class HybridOrdersSettings
    {
        public const int MinSeconds = 1;
        public const int MaxSeconds = 3600;

        [PrimaryKey]
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public int PollSeconds { get; set; }
        public int PushPollSeconds { get; set; }

        public static int Clamp(int seconds) => Math.Clamp(seconds, MinSeconds, MaxSeconds);

        /// <summary>Without the push channel; 3 s by default.</summary>
        public int GetPollSeconds() => Clamp(PollSeconds > 0 ? PollSeconds : 3);

        /// <summary>While the push channel is connected; 300 s by default.</summary>
        public int GetPushPollSeconds() => Clamp(PushPollSeconds > 0 ? PushPollSeconds : 300);
    }
}
