/*
 * Formats a date for display in XAML: a value from today uses a short time pattern, and any other
 * day uses a general pattern, both of which a converter parameter can override.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Globalization;

namespace Artemis.App.Helpers;

[AcceptEmptyServiceProvider]
public class DateTimeShortToStringConverter : IValueConverter, IMarkupExtension
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return "—";

        // DateTimeOffset and UTC values become local time; local or unspecified values are kept;
        // any other type becomes default and so yields an empty string.
        DateTime dateTime = value switch
        {
            DateTimeOffset dateTimeOffset => dateTimeOffset.LocalDateTime,
            DateTime dateTimeValue => dateTimeValue.Kind == DateTimeKind.Utc ? dateTimeValue.ToLocalTime() : dateTimeValue,
            _ => default
        };
        if (dateTime == default)
            return string.Empty;

        // The parameter reads "today|other", e.g. "HH:mm|d.M."; anything other than exactly two
        // parts falls back to t and g.
        string[] formats = (parameter as string)?.Split('|');
        string todayFormat = formats?.Length == 2 ? formats[0] : "t";
        string otherFormat = formats?.Length == 2 ? formats[1] : "g";

        return dateTime.Date == DateTime.Today ? dateTime.ToString(todayFormat, culture) : dateTime.ToString(otherFormat, culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
