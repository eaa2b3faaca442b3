namespace Artemis.Data
{
    /// <summary>
    /// Automatic reports of the venue: monthly interval reports, PLU reports and their e-mails.
    /// </summary>
    public class AutoReportSettings
    {
        public bool IntervalEnabled { get; set; }
        public bool PluEnabled { get; set; }
        /// <summary>A value of <see cref="AutoReportPeriod"/>.</summary>
        public int PluPeriod { get; set; }
        /// <summary>Reports are made from this day on; interval reports are caught up from its month.</summary>
        public DateTime? ActiveFrom { get; set; }
        public bool SendEmail { get; set; }
        /// <summary>Recipients of the report e-mails, separated by commas or semicolons.</summary>
        public string EmailTo { get; set; }
        public int MaxEmailsPerRun { get; set; }
    }
}
