/*
 * Maps a bound value to localized job status text: a boxed true gives the running text from the
 * app resources, while false, null or any non-bool value gives the waiting text. It returns itself
 * as its own markup extension, and converting back throws.
 */
using Artemis.App.Properties;
using Microsoft.Maui.Controls.Xaml;
using System.Globalization;

namespace Artemis.App.Helpers;

public class BoolToRunningTextConverter : IValueConverter, IMarkupExtension
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var isRunning = value as bool?;
        if (isRunning == null || !isRunning.Value)
            isRunning = false;
        return isRunning.Value ? AppResources.TextConvJobRunning : AppResources.TextConvJobWaiting;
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
