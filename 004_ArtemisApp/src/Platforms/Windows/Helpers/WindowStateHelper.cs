using System;
using Artemis.App.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Windows.Graphics;
using WinRT.Interop;

namespace Artemis.App.Platforms.Windows.Helpers;

/// <summary>
/// Obnova aj perzistencia velkosti a pozicie okna. MAUI pre WinUI stav okna neuklada,
/// cize bez tohto by okno pri kazdom starte prislo na default.
/// <para>Minimalny rozmer okna je desktopova konvencia. Vynimkou je DebugMode,
/// kde sa minimum presenteru zrusi, inak to vyvoj brzdi.</para>
/// </summary>
static partial class WindowStateHelper
{
    /// <summary>Minimum, do ktoreho sa GUI nechce zmensit v normalnom (ne-debug) rezime. V dip.</summary>
    const int MinWidthDip = 800;
    const int MinHeightDip = 600;

    /// <summary>Rozmer okna pri prvom spusteni. V dip, prepocita sa podla mierky.</summary>
    const int StartWidthDip = 1280;
    const int StartHeightDip = 800;

    /// <summary>Absolutne dno pre debug rezim. Aj tam ostava kusok pouzitelnej plochy.</summary>
    const int MinAbsolute = 200;

    /// <summary>
    /// Set only by Attach and read by ClearPresenterMinimum, which does nothing while this is still
    /// null.
    /// </summary>
    static AppWindow _appWindow;

    /// <summary>
    /// Posledny rozmer a pozicia okna v obnovenom (nie maximalizovanom) stave.
    /// </summary>
    static RectInt32 _normalBounds;

    /// <summary>
    /// Volat az ked okno ma PlatformView, inak sa nic nenastavi.
    /// </summary>
    internal static void Attach(Window window)
    {
        try
        {
            var appWindow = GetAppWindow(window);
            if (appWindow == null)
                return;
            _appWindow = appWindow;

            // The minimum is resolved first because both the default and the restored size are
            // clamped against it.
            var (minWidth, minHeight) = ResolveMinimum();

            RectInt32 target;
            bool maximized;
            if (!Settings.HasWindowState)
            {
                target = DefaultBounds(appWindow, minWidth, minHeight);
                // The first run always opens maximized. The centered target still becomes the
                // restored size for when the user un-maximizes.
                maximized = true;
                LogTools.Log?.LogInformation(
                    "WindowState: prve spustenie - okno {Bounds} maximalizovane (start {StartDip} dp pri mierke {Scale}).",
                    Format(target), $"{StartWidthDip}x{StartHeightDip}", WindowScaleHelper.Get());
            }
            else
            {
                // Saved width and height are raised to the current minimum, so a size saved in
                // debug mode or at a smaller scale grows back. Position is only checked later.
                var saved = new RectInt32(
                    (int)Math.Round(Settings.WindowX), (int)Math.Round(Settings.WindowY),
                    Math.Max(minWidth, (int)Math.Round(Settings.WindowWidth)),
                    Math.Max(minHeight, (int)Math.Round(Settings.WindowHeight)));

                // The saved position can point at a monitor that is no longer plugged
                // in. Only that case moves the window: a merely off-work-area position
                // (taskbar auto-hidden, same monitor) is left exactly where it was.
                target = EnsureUsablePlacement(saved, appWindow, minWidth, minHeight);
                maximized = Settings.WindowIsMaximized;
                LogTools.Log?.LogInformation(
                    "WindowState: obnovene okno {Bounds} (ulozene {Saved}, maximalizovane {Max}, minimum {Min} px).",
                    Format(target), Format(saved), maximized, $"{minWidth}x{minHeight}");
            }

            // Seeded here because OnAppWindowChanged records only Restored bounds, so a window
            // that stays maximized still has its restored size.
            _normalBounds = target;
            // Sizing comes before Maximize so the window takes these bounds when it is later
            // restored.
            appWindow.MoveAndResize(target);

            ApplyPresenterMinimum(appWindow, minWidth, minHeight);

            if (maximized && appWindow.Presenter is OverlappedPresenter maxPresenter)
            {
                maxPresenter.Maximize();
            }

            // Each call adds another set of handlers, so Attach is meant to run once per window.
            appWindow.Changed += OnAppWindowChanged;
            appWindow.Closing += (s, e) => Save();
            // Posledna sanca ulozit stav, ked MAUI zatvara okno.
            window.Destroying += (_, _) => Save();
        }
        catch (Exception ex)
        {
            // A failure before the handlers are attached leaves the window at MAUI's placement,
            // with nothing tracked.
            LogTools.Log?.LogWarning(ex, "WindowState: obnova stavu okna zlyhala, pouziva sa default.");
        }
    }

    /// <summary>
    /// Pamata si rozmer a poziciu okna, kym je v obnovenom stave.
    /// </summary>
    static void OnAppWindowChanged(AppWindow sender, AppWindowChangedEventArgs args)
    {
        // Other changes, such as presenter or visibility changes, are ignored.
        if (!args.DidPositionChange && !args.DidSizeChange)
            return;

        if (sender.Presenter is OverlappedPresenter presenter
            && presenter.State == OverlappedPresenterState.Restored)
        {
            // Maximalizovane ani minimalizovane okno sa nezapamata, len obnovene.
            _normalBounds = new RectInt32(sender.Position.X, sender.Position.Y, sender.Size.Width, sender.Size.Height);
        }
    }

    static (int Width, int Height) ResolveMinimum()
    {
        // Debug mode uses 200x200 px, not scaled.
        if (Settings.DebugMode)
            return (MinAbsolute, MinAbsolute);

        // Minimum je v dip, presenter ocakava pixely, preto prepocet podla mierky.
        return (WindowScaleHelper.ToPixels(MinWidthDip), WindowScaleHelper.ToPixels(MinHeightDip));
    }

    /// <summary>
    /// Bez ulozeneho stavu: startovacie rozmery v dip prepocitane podla aktualnej mierky,
    /// orezane na pracovnu plochu monitora a vycentrovane.
    /// </summary>
    static RectInt32 DefaultBounds(AppWindow appWindow, int minWidth, int minHeight)
    {
        var area = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary).WorkArea;

        // The lower bound Math.Min(minimum, area) keeps Clamp valid when the work area is smaller
        // than the minimum, since Clamp throws when min > max. A 1200 px minimum on a 1024 px wide
        // area gives 1024.
        int width = Math.Clamp(WindowScaleHelper.ToPixels(StartWidthDip), Math.Min(minWidth, area.Width), area.Width);
        int height = Math.Clamp(WindowScaleHelper.ToPixels(StartHeightDip), Math.Min(minHeight, area.Height), area.Height);
        // Example: a 1920x1040 work area at 0,0 with a 1280x800 window gives x=320, y=120.
        int x = area.X + Math.Max(0, (area.Width - width) / 2);
        int y = area.Y + Math.Max(0, (area.Height - height) / 2);
        return new RectInt32(x, y, width, height);
    }

    static void ApplyPresenterMinimum(AppWindow appWindow, int minWidth, int minHeight)
    {
        try
        {
            if (appWindow.Presenter is not OverlappedPresenter presenter)
                return;

            // Debug mode clears the limits actively, so a minimum set earlier does not stay in
            // force.
            if (Settings.DebugMode)
            {
                presenter.PreferredMinimumWidth = null;
                presenter.PreferredMinimumHeight = null;
                return;
            }

            presenter.PreferredMinimumWidth = minWidth;
            presenter.PreferredMinimumHeight = minHeight;
        }
        catch (Exception ex)
        {
            LogTools.Log?.LogWarning(ex, "WindowState: minimalny rozmer okna sa nepodarilo nastavit.");
        }
    }

    /// <summary>
    /// Zrusi minimalny rozmer okna.
    /// </summary>
    internal static void ClearPresenterMinimum()
    {
        try
        {
            if (_appWindow?.Presenter is OverlappedPresenter presenter)
            {
                presenter.PreferredMinimumWidth = null;
                presenter.PreferredMinimumHeight = null;
            }
        }
        catch (Exception ex)
        {
            LogTools.Log?.LogWarning(ex, "WindowState: limit minimalneho rozmeru sa nepodarilo zhodit.");
        }
    }

    static RectInt32 EnsureUsablePlacement(RectInt32 bounds, AppWindow appWindow, int minWidth, int minHeight)
    {
        // Fallback.None vracia null, ked okno nezasahuje do ziadneho monitora, cize jedina
        // spolahliva detekcia odpojeneho monitora. Pozicia ciastocne mimo pracovnej plochy
        // (napr. kvoli automaticky skrytej taskbare) sa cez null nedetekuje, lebo tam je monitor.
        var area = DisplayArea.GetFromRect(bounds, DisplayAreaFallback.None);
        // Captured before area is replaced by the fallback, which is never null.
        bool missingMonitor = area == null;
        if (area == null)
        {
            area = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary);
        }

        var work = area.WorkArea;
        // Same Clamp guard as in DefaultBounds.
        int width = Math.Clamp(bounds.Width, Math.Min(minWidth, work.Width), work.Width);
        int height = Math.Clamp(bounds.Height, Math.Min(minHeight, work.Height), work.Height);

        int x, y;
        if (missingMonitor)
        {
            // Centered on the display the window is on now, or on the primary one.
            x = work.X + Math.Max(0, (work.Width - width) / 2);
            y = work.Y + Math.Max(0, (work.Height - height) / 2);
            LogTools.Log?.LogInformation("WindowState: ulozene umiestnenie {Saved} nie je na ziadnom pripojenom monitore, okno sa presuva na {Target}.",
                Format(bounds), Format(new RectInt32(x, y, width, height)));
        }
        else
        {
            // On a connected monitor the saved position stays as it was, also where it lies partly
            // outside the work area.
            x = bounds.X;
            y = bounds.Y;
        }

        return new RectInt32(x, y, width, height);
    }

    internal static AppWindow GetAppWindow(Window window)
    {
        // Before the handler has a PlatformView this returns null and Attach does nothing.
        if (window.Handler?.PlatformView is not object platformView)
            return null;

        var hwnd = WindowNative.GetWindowHandle(platformView);
        return AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(hwnd));
    }

    static string Format(RectInt32 rect) => $"{rect.Width}x{rect.Height}@{rect.X},{rect.Y}";
}
