// Stand-in for Microsoft.UI.Xaml.Controls.NavigationView (WinUI navigation frame used by MAUI Shell on Windows).
using Microsoft.UI.Xaml;

namespace Microsoft.UI.Xaml.Controls;

public class NavigationView : Control
{
    public static DependencyProperty IsBackButtonVisibleProperty { get; } =
        new DependencyProperty(nameof(IsBackButtonVisible), NavigationViewBackButtonVisible.Auto);

    public static DependencyProperty IsPaneToggleButtonVisibleProperty { get; } =
        new DependencyProperty(nameof(IsPaneToggleButtonVisible), true);

    public NavigationViewBackButtonVisible IsBackButtonVisible
    {
        get => (NavigationViewBackButtonVisible)GetValue(IsBackButtonVisibleProperty);
        set => SetValue(IsBackButtonVisibleProperty, value);
    }

    public bool IsPaneToggleButtonVisible
    {
        get => (bool)GetValue(IsPaneToggleButtonVisibleProperty);
        set => SetValue(IsPaneToggleButtonVisibleProperty, value);
    }
}
