namespace Artemis.Shared.Data
{
    /// <summary>
    /// The local data versions by kind (Unix seconds of the last reload), the last reload and its
    /// last error.
    /// </summary>
    public class SyncVersionsState
    {
        public Dictionary<string, long> Status { get; set; }
        public DateTime? LastVersionsCheck { get; set; }
        public string LastError { get; set; }
    }
}
