namespace Artemis.Services
{
    /// <summary>
    /// Zakres wyświetlanych informacji o paragonie
    /// </summary>
    [Flags]
    public enum DisplayReceiptOperation
    {
        /// <summary>
        /// Flags combine by bitwise or; None means no receipt section is shown.
        /// </summary>
        None = 0,
        Total = 1,
        Items = 2,
        Payments = 4,
        /// <summary>
        /// All is 7, so checking a value against All tests for every section at once.
        /// </summary>
        All = Total | Items | Payments
    }
}
