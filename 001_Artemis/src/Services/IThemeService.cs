using System;

namespace Artemis.Services
{
    /// <summary>
    /// The app's theme: reports it and applies the user's choice.
    /// </summary>
    public interface IThemeService
    {
        /// <summary>
        /// True, when theme dark is selected
        /// </summary>
        bool IsDarkTheme { get; }

        /// <summary>
        /// Notification about changing theme
        /// </summary>
        public event Action ThemeChanged;

        /// <summary>
        /// Applies the theme and keeps the choice for the next start: 1 light, 2 dark, any other
        /// value follows the system.
        /// </summary>
        void ApplyTheme(int preference);
    }
}
