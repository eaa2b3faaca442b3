using Artemis.Services;

namespace Artemis.App.Services;

/// <summary>
/// The app's theme: follows Application.RequestedTheme and applies the user's choice, which
/// Settings.AppThemePreference keeps for the next start (App reads it there).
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

    public void ApplyTheme(int preference)
    {
        Settings.AppThemePreference = preference;
        Subscribe();
        if (Application.Current != null)
            Application.Current.UserAppTheme = preference switch
            {
                1 => AppTheme.Light,
                2 => AppTheme.Dark,
                _ => AppTheme.Unspecified
            };
    }

    // The app raises RequestedThemeChanged both for a choice made here and for a change of the
    // system theme.
    private void Subscribe()
    {
        if (_app != null || Application.Current == null)
            return;
        _app = Application.Current;
        _app.RequestedThemeChanged += (_, _) => _themeChanged?.Invoke();
    }
}
