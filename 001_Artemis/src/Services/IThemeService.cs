using System;

namespace Artemis.Services
{
    /// <summary>
    /// Only reports the theme; it has no member for changing it.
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
    }
}
