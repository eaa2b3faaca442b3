// Stand-in for Microsoft.UI.Xaml.Input.PointerRoutedEventArgs (data of a pointer routed event).
using Microsoft.UI.Xaml;

namespace Microsoft.UI.Xaml.Input;

public sealed class PointerRoutedEventArgs : RoutedEventArgs
{
}
