/*
 * Negates a bool in both directions for two-way MAUI bindings, and serves itself as a XAML markup
 * extension.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Artemis.App.Helpers;

[AcceptEmptyServiceProvider]
public class InverseBoolConverter : IValueConverter, IMarkupExtension
{
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // The cast throws for null or a non-bool value.
    return !(bool)value;
  }

  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    return !(bool)value;
  }

  public object ProvideValue(IServiceProvider serviceProvider)
  {
    return this;
  }
}
