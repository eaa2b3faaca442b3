using Artemis.App.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Windowing;

namespace Artemis.App.Platforms.Windows.Helpers;

static partial class WindowStateHelper
{
    /// <summary>
    /// Ulozi obnoveny rozmer, poziciu a maximalizaciu okna, aby ich Attach pri dalsom starte obnovil.
    /// </summary>
    internal static void Save()
    {
        try
        {
            // Without an attached window there is nothing to save and the stored state stays.
            if (_appWindow == null)
                return;

            Settings.WindowX = _normalBounds.X;
            Settings.WindowY = _normalBounds.Y;
            Settings.WindowWidth = _normalBounds.Width;
            Settings.WindowHeight = _normalBounds.Height;
            Settings.WindowIsMaximized = _appWindow.Presenter is OverlappedPresenter presenter
                && presenter.State == OverlappedPresenterState.Maximized;
            Settings.HasWindowState = true;
        }
        catch (Exception ex)
        {
            LogTools.Log?.LogWarning(ex, "WindowState: stav okna sa nepodarilo ulozit.");
        }
    }
}
