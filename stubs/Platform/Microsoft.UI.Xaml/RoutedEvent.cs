// Stand-in for Microsoft.UI.Xaml.RoutedEvent (identifier of a routed event).
namespace Microsoft.UI.Xaml;

public sealed class RoutedEvent
{
    internal RoutedEvent(string name)
    {
        Name = name;
    }

    internal string Name { get; }
}
