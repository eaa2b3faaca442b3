// Stand-in for Microsoft.UI.Windowing.AppWindow (Windows App SDK top-level window).
using Microsoft.UI;
using Windows.Foundation;
using Windows.Graphics;

namespace Microsoft.UI.Windowing;

/// <summary>
/// Keeps the window's placement, presenter and title bar colors as values; there is no
/// desktop window behind it on this machine.
/// </summary>
public sealed class AppWindow
{
    static readonly Dictionary<ulong, AppWindow> _windows = new();

    AppWindow(WindowId id)
    {
        Id = id;
    }

    public WindowId Id { get; }

    public AppWindowPresenter Presenter { get; } = new OverlappedPresenter();

    public AppWindowTitleBar TitleBar { get; } = new AppWindowTitleBar();

    public PointInt32 Position { get; private set; }

    public SizeInt32 Size { get; private set; }

    /// <summary>False once hidden (Hide); there is no screen to take it off.</summary>
    public bool IsVisible { get; private set; } = true;

    public event TypedEventHandler<AppWindow, AppWindowChangedEventArgs> Changed;

    public event TypedEventHandler<AppWindow, AppWindowClosingEventArgs> Closing;

    /// <summary>One window object per id, so every caller asking for the same id shares it.</summary>
    public static AppWindow GetFromWindowId(WindowId windowId)
    {
        lock (_windows)
        {
            if (!_windows.TryGetValue(windowId.Value, out var window))
                _windows[windowId.Value] = window = new AppWindow(windowId);
            return window;
        }
    }

    public void Hide() => IsVisible = false;

    /// <summary>The window's X: raises Closing; true when no handler cancelled the close.</summary>
    public bool RequestClose()
    {
        var args = new AppWindowClosingEventArgs();
        Closing?.Invoke(this, args);
        return !args.Cancel;
    }

    public void MoveAndResize(RectInt32 rect)
    {
        var args = new AppWindowChangedEventArgs
        {
            DidPositionChange = Position.X != rect.X || Position.Y != rect.Y,
            DidSizeChange = Size.Width != rect.Width || Size.Height != rect.Height,
        };
        Position = new PointInt32(rect.X, rect.Y);
        Size = new SizeInt32(rect.Width, rect.Height);
        if (args.DidPositionChange || args.DidSizeChange)
            Changed?.Invoke(this, args);
    }
}
