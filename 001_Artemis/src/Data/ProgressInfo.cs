namespace Artemis.Data
{
    /// <summary>
    /// One progress report of a running work: step of total (0 of 0 when not counted) and its text.
    /// </summary>
    public class ProgressInfo
    {
        public int Step { get; set; }
        public int Total { get; set; }
        public string Text { get; set; }
    }
}
