// Stand-in for Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible (back button visibility).
namespace Microsoft.UI.Xaml.Controls;

public enum NavigationViewBackButtonVisible
{
    Collapsed = 0,
    Auto = 2,
}
