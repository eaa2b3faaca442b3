using System.Globalization;

namespace Tools;

public static class StringExtensions
{
    /// <summary>
    /// Reads a number written with a decimal point or a decimal comma; throws when the text is no number.
    /// </summary>
    public static decimal ToDecimal(this string value)
        => decimal.Parse(value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
}
