namespace Artemis.Shared.Data
{
    /// <summary>
    /// The state of the last remote support command: received and completed as Unix milliseconds;
    /// Result 0 running, 1 ok, 2 error.
    /// </summary>
    public class SyncRemoteCommandStatus
    {
        public string What { get; set; }
        public long ReceivedAt { get; set; }
        public int Result { get; set; }
        public long? CompletedAt { get; set; }
        public string ReportCode { get; set; }
        public string Error { get; set; }
    }
}
