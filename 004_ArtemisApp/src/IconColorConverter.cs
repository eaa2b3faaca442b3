using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Artemis.App;

public class IconColorConverter : IValueConverter
{
    /// <summary>
    /// Order matters: a bound Color wins, then the application's MenuForegroundColor resource, then
    /// gray. The resource is returned unchecked, whatever its type.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Pokud je hodnota Color
        if (value is Color c && c != null)
        {
            return c; // bindem předanou barvu
        }

        // Pokud je parametr Application
        if (parameter is Application app &&
            app.Resources.TryGetValue("MenuForegroundColor", out var res))
        {
            // vracíme barvu z prostředků aplikace
            return res;
        }

        // fallback
        return Colors.Gray;
    }

    /// <summary>
    /// One-way only; a two-way binding would throw here.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
