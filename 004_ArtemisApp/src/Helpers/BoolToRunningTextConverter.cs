using Artemis.App.Properties;
using Microsoft.Maui.Controls.Xaml;
using System.Globalization;

namespace Artemis.App.Helpers;

public class BoolToRunningTextConverter : IValueConverter, IMarkupExtension
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var list = value as bool?;
        if (list == null || !list.Value)
            list = false;
        // Null or non-bool values are shown as waiting, the same as false.
        return list.Value ? AppResources.TextConvJobRunning : AppResources.TextConvJobWaiting;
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
