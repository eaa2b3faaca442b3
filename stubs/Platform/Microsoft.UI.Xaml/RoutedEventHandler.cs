// Stand-in for Microsoft.UI.Xaml.RoutedEventHandler (handler of a routed event such as Loaded).
namespace Microsoft.UI.Xaml;

public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
