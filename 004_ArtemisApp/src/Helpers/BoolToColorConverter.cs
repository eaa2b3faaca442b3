/*
 * Maps a bound value to a status color for XAML: only a boxed true gives green, while false, null
 * or any non-bool value gives gray. It returns itself as its own markup extension, and converting
 * back throws.
 */
using Artemis.App.Properties;
using Microsoft.Maui.Controls.Xaml;
using System.Globalization;

namespace Artemis.App.Helpers;

public class BoolToColorConverter : IValueConverter, IMarkupExtension
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var isOn = value as bool?;
        if (isOn == null || !isOn.Value)
            isOn = false;
        return isOn.Value ? Colors.Green : Colors.Gray;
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
