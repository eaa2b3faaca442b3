/*
 * Formats a TimeSpan, or a string that TimeSpan.TryParse accepts, as minutes and seconds, folding
 * hours into minutes. Minutes are zero-padded to MinutePad digits, or to a positive integer
 * binding parameter. Any other value, null included, shows as 0:00. Conversion is one-way, and
 * ProvideValue returns this instance so it works as a markup extension.
 */
using System.Globalization;

namespace Artemis.App.Helpers;

[Microsoft.Maui.Controls.Xaml.AcceptEmptyServiceProvider]
public class DurationToMinSecConverter : IValueConverter, Microsoft.Maui.Controls.Xaml.IMarkupExtension
{
    public int MinutePad { get; set; } = 3;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is null)
            return "0:00";

        TimeSpan duration = value is TimeSpan t
            ? t
            : value is string s && TimeSpan.TryParse(s, out var parsed)
                ? parsed
                : TimeSpan.Zero;

        var totalMinutes = (long)Math.Truncate(duration.TotalMinutes);
        var seconds = Math.Abs(duration.Seconds);
        var negative = duration.Ticks < 0 ? "-" : "";
        var pad = MinutePad;
        if (parameter is string param && int.TryParse(param, out var p) && p > 0)
            pad = p;
        // Padding is skipped under one minute: 45 s gives "0:45", while with pad 3, 125 s gives
        // "002:05" and −90 s gives "-001:30".
        if (totalMinutes == 0)
            return $"{negative}0:{seconds:00}";

        var minutes = Math.Abs(totalMinutes).ToString("D" + pad, culture);
        return $"{negative}{minutes}:{seconds:00}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public object ProvideValue(IServiceProvider serviceProvider) => this;
}
