// Stand-in for Microsoft.UI.Windowing.OverlappedPresenterState (maximized/restored state of a window).
namespace Microsoft.UI.Windowing;

public enum OverlappedPresenterState
{
    Maximized = 0,
    Restored = 2,
}
