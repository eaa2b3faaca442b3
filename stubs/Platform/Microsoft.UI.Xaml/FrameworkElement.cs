// Stand-in for Microsoft.UI.Xaml.FrameworkElement (WinUI element with layout size, resources and Loaded).
namespace Microsoft.UI.Xaml;

public class FrameworkElement : UIElement
{
    public double MinWidth { get; set; }

    /// <summary>Local resources keyed like the real ResourceDictionary (theme keys to brushes etc.).</summary>
    public IDictionary<object, object> Resources { get; } = new Dictionary<object, object>();

    public event RoutedEventHandler Loaded;
}
