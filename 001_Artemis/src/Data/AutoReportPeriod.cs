namespace Artemis.Data
{
    /// <summary>
    /// How often a PLU report is due.
    /// </summary>
    public enum AutoReportPeriod
    {
        Day = 0,
        Week = 1,
        Month = 2,
    }
}
