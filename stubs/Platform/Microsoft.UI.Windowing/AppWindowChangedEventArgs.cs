// Stand-in for Microsoft.UI.Windowing.AppWindowChangedEventArgs (what changed on an AppWindow).
namespace Microsoft.UI.Windowing;

public sealed class AppWindowChangedEventArgs
{
    public bool DidPositionChange { get; init; }

    public bool DidSizeChange { get; init; }
}
