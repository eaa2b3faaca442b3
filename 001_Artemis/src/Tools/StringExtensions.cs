using System.Globalization;

namespace Tools
{
    public static class StringExtensions
    {
        /// <summary>
        /// Parses a number written with a decimal point (e.g. "48.1486"); a text that is no number
        /// throws FormatException.
        /// </summary>
        public static decimal ToDecimal(this string value)
            => decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
    }
}
