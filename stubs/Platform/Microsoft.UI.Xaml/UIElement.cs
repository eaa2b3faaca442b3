// Stand-in for Microsoft.UI.Xaml.UIElement (WinUI visual element with routed pointer events and a cursor).
using Microsoft.UI.Input;

namespace Microsoft.UI.Xaml;

public class UIElement : DependencyObject
{
    readonly List<(RoutedEvent Event, Delegate Handler, bool HandledEventsToo)> _handlers = new();

    public static RoutedEvent PointerEnteredEvent { get; } = new RoutedEvent("PointerEntered");

    public static RoutedEvent PointerExitedEvent { get; } = new RoutedEvent("PointerExited");

    public static RoutedEvent PointerCanceledEvent { get; } = new RoutedEvent("PointerCanceled");

    public static RoutedEvent PointerCaptureLostEvent { get; } = new RoutedEvent("PointerCaptureLost");

    /// <summary>The cursor shown over the element; not public in WinUI either (set by reflection).</summary>
    protected InputCursor ProtectedCursor { get; set; }

    public void AddHandler(RoutedEvent routedEvent, object handler, bool handledEventsToo)
        => _handlers.Add((routedEvent, (Delegate)handler, handledEventsToo));

    /// <summary>Removes one registration of an equal handler (same method and target).</summary>
    public void RemoveHandler(RoutedEvent routedEvent, object handler)
    {
        var index = _handlers.FindIndex(h => h.Event == routedEvent && Equals(h.Handler, handler));
        if (index >= 0)
            _handlers.RemoveAt(index);
    }
}
