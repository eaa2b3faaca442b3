namespace Artemis.Data
{
    /// <summary>
    /// The venue's global settings, kept as JSON in <see cref="GlobalSettingsRow"/>.
    /// </summary>
    public class GlobalSettings
    {
        public AutoReportSettings AutoReports { get; set; }
    }
}
