using Artemis.Services;

namespace Artemis.App.Services;

/// <summary>
/// The app's theme: follows Application.RequestedTheme.
/// </summary>
public class ThemeService : IThemeService
{
    private Application _app;

    public bool IsDarkTheme => Application.Current?.RequestedTheme == AppTheme.Dark;

    private Action _themeChanged;
    public event Action ThemeChanged
    {
        add
        {
            Subscribe();
            _themeChanged += value;
        }
        remove => _themeChanged -= value;
    }

    // The app raises RequestedThemeChanged both for a choice of the user and for a change of the
    // system theme.
    private void Subscribe()
    {
        if (_app != null || Application.Current == null)
            return;
        _app = Application.Current;
        _app.RequestedThemeChanged += (_, _) => _themeChanged?.Invoke();
    }
}
