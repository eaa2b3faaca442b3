namespace Artemis.Shared.Data
{
    /// <summary>The device's sync state as it is reported to the cloud.</summary>
    public class SyncStatusReport
    {
        public long DeviceTime { get; set; }
        public string AppVersion { get; set; }
        public int DatabaseVersion { get; set; }
        public Dictionary<string, long> Kinds { get; set; }
        public SyncOutboxCounts Outbox { get; set; }
        public DateTime? LastVersionsCheck { get; set; }
        public string LastError { get; set; }
        public SyncRemoteCommandStatus LastRemoteCommand { get; set; }
    }
}
