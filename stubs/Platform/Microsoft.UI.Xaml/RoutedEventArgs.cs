// Stand-in for Microsoft.UI.Xaml.RoutedEventArgs (data of a routed event).
namespace Microsoft.UI.Xaml;

public class RoutedEventArgs : EventArgs
{
}
