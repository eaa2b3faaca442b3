// Stand-in for Microsoft.UI.Xaml.Media.VisualTreeHelper (walks the WinUI visual tree).
namespace Microsoft.UI.Xaml.Media;

/// <summary>
/// No WinUI control template is ever applied on this machine, so no element has visual children.
/// </summary>
public static class VisualTreeHelper
{
    public static int GetChildrenCount(DependencyObject reference) => 0;

    public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        => throw new ArgumentOutOfRangeException(nameof(childIndex), "The element has no visual children.");
}
