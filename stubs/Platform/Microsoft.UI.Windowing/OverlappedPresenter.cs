// Stand-in for Microsoft.UI.Windowing.OverlappedPresenter (the normal resizable-window presenter).
namespace Microsoft.UI.Windowing;

public sealed class OverlappedPresenter : AppWindowPresenter
{
    public OverlappedPresenterState State { get; private set; } = OverlappedPresenterState.Restored;

    public int? PreferredMinimumWidth { get; set; }

    public int? PreferredMinimumHeight { get; set; }

    /// <summary>
    /// Only sets State; no window changes size.
    /// </summary>
    public void Maximize() => State = OverlappedPresenterState.Maximized;
}
