/*
 * Replaces the WinUI title bar with a MAUI TitleBar in brand colors and colors the system caption
 * buttons to match. Attach sets the bar at once; when the window is Created, it looks up the
 * AppWindow, paints the caption buttons and hides the Shell back and pane toggle buttons. The
 * AppWindow and the found NavigationView sit in static fields, so one window is served: a later
 * Created overwrites the AppWindow, but the NavigationView is searched for only until found. Theme
 * changes repaint the caption buttons through a handler registered once.
 */
using System;
using Artemis.App.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Window = Microsoft.Maui.Controls.Window;

namespace Artemis.App.Platforms.Windows.Helpers;

/// <summary>
/// Vlastna caption bar so znackovym pozadim namiesto systemovej bielej listy. Tlacidla system
/// kresli vlastne a MAUI na WinUI nema API na ich zafarbenie, farby idu priamo cez
/// AppWindowTitleBar.
/// </summary>
static class WindowTitleBarHelper
{
    /// <summary>
    /// Given to the TitleBar as its HeightRequest.
    /// </summary>
    internal const double BarHeight = 40;
    /// <summary>
    /// Set only in the Created handler; until then ApplyCaptionButtonColors does nothing.
    /// </summary>
    static AppWindow _appWindow;
    /// <summary>
    /// The first NavigationView found under the window content; once it is set, TryHook stops
    /// searching.
    /// </summary>
    static Microsoft.UI.Xaml.Controls.NavigationView _navigationView;

    /// <summary>
    /// Must run before the window is created, because the AppWindow lookup sits in the Created
    /// handler; any exception there is logged and the default caption colors stay.
    /// </summary>
    internal static void Attach(Window window)
    {
        window.TitleBar = CreateTitleBar();
        window.Created += (s, e) =>
        {
            try
            {
                _appWindow = AppWindow.GetFromWindowId(
                    Microsoft.UI.Win32Interop.GetWindowIdFromWindow(
                        WinRT.Interop.WindowNative.GetWindowHandle(window.Handler?.PlatformView)));

                ApplyCaptionButtonColors();
                HideShellButtons(window);

                if (Microsoft.Maui.Controls.Application.Current is { } app)
                {
                    // Registered once however many windows are created. Caption colors are set
                    // directly on AppWindowTitleBar and do not follow the theme by themselves.
                    app.RequestedThemeChanged -= OnRequestedThemeChanged;
                    app.RequestedThemeChanged += OnRequestedThemeChanged;
                }
            }
            catch (Exception ex)
            {
                LogTools.Log?.LogWarning(ex, "WindowTitleBarHelper: caption bar sa nepodarilo nastavit.");
            }
        };
    }

    static void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e) => ApplyCaptionButtonColors();

    static TitleBar CreateTitleBar()
    {
        var titleBar = new TitleBar
        {
            Icon = "titlebar_logo.png",
            Title = AppInfo.Current.Name,
            HeightRequest = BarHeight,
        };

        // Svetla tema Primary, tmava PrimaryDeep; bez zdroja sa pouzije fallback farba.
        titleBar.SetAppThemeColor(
            TitleBar.BackgroundColorProperty,
            Resource("Primary", "#FFA549"),
            Resource("PrimaryDeep", "#B0521F"));

        // Both themes get the same foreground, because GlyphColor ignores its argument.
        titleBar.SetAppThemeColor(
            TitleBar.ForegroundColorProperty,
            GlyphColor(AppTheme.Light),
            GlyphColor(AppTheme.Dark));

        return titleBar;
    }

    /// <summary>
    /// Shell na WinUI zobrazuje v NavigationView tlacidlo spat aj prepinac panelu.
    /// Oboje sa skryje a pri kazdej zmene tychto vlastnosti sa skryje znova.
    /// </summary>
    static void HideShellButtons(Window window)
    {
        // Goes on only when the platform view is a WinUI Window whose Content is a
        // FrameworkElement; otherwise the Shell buttons are left as they are.
        if (window.Handler?.PlatformView is not Microsoft.UI.Xaml.Window { Content: FrameworkElement root })
            return;

        // Hooks now and again on every Loaded of the root, since the NavigationView may not be in
        // the visual tree yet; after it is found, later calls return at once.
        TryHook(root);
        root.Loaded += (s, e) => TryHook(root);
    }

    static void TryHook(FrameworkElement root)
    {
        if (_navigationView != null)
        {
            return;
        }

        var candidate = FindDescendant<Microsoft.UI.Xaml.Controls.NavigationView>(root);
        if (candidate == null)
        {
            return;
        }

        _navigationView = candidate;
        ApplyShellButtonsHidden();

        // These callbacks collapse the buttons again after any change to the two properties, so
        // Shell setting them back does not show them.
        candidate.RegisterPropertyChangedCallback(
            Microsoft.UI.Xaml.Controls.NavigationView.IsBackButtonVisibleProperty,
            (d, p) => ApplyShellButtonsHidden());
        candidate.RegisterPropertyChangedCallback(
            Microsoft.UI.Xaml.Controls.NavigationView.IsPaneToggleButtonVisibleProperty,
            (d, p) => ApplyShellButtonsHidden());
    }

    static void ApplyShellButtonsHidden()
    {
        if (_navigationView == null)
        {
            return;
        }

        // Writes only when the value differs, so the property-changed callback this write fires
        // finds nothing to change and does not loop.
        if (_navigationView.IsBackButtonVisible != Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed)
        {
            _navigationView.IsBackButtonVisible = Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed;
        }

        if (_navigationView.IsPaneToggleButtonVisible)
        {
            _navigationView.IsPaneToggleButtonVisible = false;
        }
    }

    /// <summary>
    /// A depth-first search in child order: each child is tested before its own subtree, and the
    /// first match wins; the result is null when there is none.
    /// </summary>
    static T FindDescendant<T>(DependencyObject root) where T : class
    {
        var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is T match)
            {
                return match;
            }

            if (FindDescendant<T>(child) is { } deeper)
            {
                return deeper;
            }
        }

        return null;
    }

    static void ApplyCaptionButtonColors()
    {
        // Null before the Created handler has run, or when the AppWindow has no title bar.
        var titleBar = _appWindow?.TitleBar;
        if (titleBar is null)
            return;

        // Falls back to Light when there is no Application; the theme only feeds GlyphColor.
        var theme = Microsoft.Maui.Controls.Application.Current?.RequestedTheme ?? AppTheme.Light;
        // A transparent button background lets the bar's brand color show behind the caption
        // buttons.
        var background = Colors.Transparent;
        var foreground = GlyphColor(theme);

        titleBar.ButtonBackgroundColor = background.ToWindowsColor();
        titleBar.ButtonInactiveBackgroundColor = background.ToWindowsColor();
        titleBar.ButtonForegroundColor = foreground.ToWindowsColor();
        // When the window loses focus, the glyphs drop to 60 percent opacity.
        titleBar.ButtonInactiveForegroundColor = foreground.WithAlpha(0.6f).ToWindowsColor();

        // Hover a pressed ako poltransparentny podklad farby glyphu.
        titleBar.ButtonHoverBackgroundColor = foreground.WithAlpha(0.15f).ToWindowsColor();
        titleBar.ButtonHoverForegroundColor = foreground.ToWindowsColor();
        // Pressed gets a stronger wash than hover: 25 against 15 percent opacity of the glyph
        // color.
        titleBar.ButtonPressedBackgroundColor = foreground.WithAlpha(0.25f).ToWindowsColor();
        titleBar.ButtonPressedForegroundColor = foreground.ToWindowsColor();
    }

    /// <summary>
    /// Glyphy caption baru su v oboch temach biele.
    /// </summary>
    static Color GlyphColor(AppTheme theme)
    {
        // Both themes get the White resource, or #FFFFFF when it is missing.
        return Resource("White", "#FFFFFF");
    }

    static Color Resource(string key, string fallback)
    {
        // Returns the app resource only when the key exists and holds a Color. A missing
        // Application, a missing key or a value of another type gives the parsed fallback, so
        // Primary falls back to "#FFA549".
        return Microsoft.Maui.Controls.Application.Current?.Resources is { } resources
            && resources.TryGetValue(key, out var value)
            && value is Color color
                ? color
                : Color.FromArgb(fallback);
    }
}
