/*
 * Maps an integer job state to localized status text for MAUI bindings, and returns itself as a
 * markup extension so XAML can use it inline.
 */
using System;
using System.Globalization;
using Artemis.App.Properties;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Artemis.App.Helpers;

[AcceptEmptyServiceProvider]
public class IntToRunningTextConverter : IValueConverter, IMarkupExtension
{
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Null or any non-int value, such as a long or a string, shows the waiting text, the same as
    // state 1.
    if (value == null || !(value is int))
    {
      return AppResources.TextConvJobWaiting;
    }
    int intValue = (int)value;
    if (intValue == 0)
    {
      return AppResources.TextConvJobStopped; //Stopped
    }
    if (intValue == 1)
    {
      return AppResources.TextConvJobWaiting; //Waiting
    }
    if (intValue == 2)
    {
      return AppResources.TextConvJobRunning; //Running
    }
    if (intValue == 3)
    {
      return AppResources.TextConvJobVetoed; //Vetoed
    }
    if (intValue == 4)
    {
      return AppResources.TextConvJobFinished; //Finished
    }
    // Every other integer, for example -1 or 5, falls through to the error text.
    return AppResources.TextConvJobError; //Error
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
