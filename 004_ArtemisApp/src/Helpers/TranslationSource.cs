using System.ComponentModel;
using System.Globalization;
using System.Resources;
using Artemis.App.Properties;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Artemis.App.Helpers;

/// <summary>
/// Runtime language switcher. Single source of truth is the currently-
/// selected <see cref="CultureInfo"/>; every <see cref="LocProxy"/>
/// looks up its key against that culture and updates its <c>Value</c>
/// when that culture changes. No MAUI BindableProperty on the pages
/// themselves, so X:DataType is not required in the XAML markup.
/// </summary>
public static class Loc
{
    // Start with the OS culture so a fresh install gets the matching
    // translations; SetCulture() overrides on explicit settings
    // changes. CurrentUICulture is preferred over CurrentCulture because
    // it reflects the UI/resource language, not the date/number format.
    private static CultureInfo _culture = CultureInfo.CurrentUICulture;
    /// <summary>
    /// ResourceManager.GetString returns null for a missing key. Get then falls back to the key
    /// itself.
    /// </summary>
    private static readonly ResourceManager Res = AppResources.ResourceManager;

    /// <summary>
    /// Raised from <see cref="SetCulture"/> after the resource cache has
    /// been released; <see cref="LocProxy"/> subscribes to refresh every
    /// bound UI string at once.
    /// </summary>
    public static event EventHandler? LanguageChanged;

    /// <summary>
    /// Look up <paramref name="key"/> in the active culture. Falls back
    /// to the key itself if nothing is translated.
    /// </summary>
    public static string Get(string key) => Res.GetString(key, _culture) ?? key;

    /// <summary>
    /// Switch the active language to the culture resolved from
    /// <paramref name="code"/> and raise <see cref="LanguageChanged"/>
    /// so bound strings update.
    /// </summary>
    public static void SetCulture(string? code)
    {
        // An invalid culture name throws here, before any state has changed, so the previous
        // language stays fully in effect.
        CultureInfo info = new(CultureTool.ResolveResourceCulture(code));
        // All of these must be set in the same call to keep UI, info, and
        // resource lookup aligned.
        _culture = info;
        Thread.CurrentThread.CurrentCulture = info;
        Thread.CurrentThread.CurrentUICulture = info;
        // Threads started after the switch use the same culture.
        CultureInfo.DefaultThreadCurrentCulture = info;
        CultureInfo.DefaultThreadCurrentUICulture = info;
        // Generated accessor reads AppResources.Culture, not CurrentUICulture;
        // without this the UI doesn't actually switch.
        AppResources.Culture = info;
        // Drop the RM resource set cache, or GetString keeps serving the
        // set cached for the previous culture.
        Res.ReleaseAllResources();
        // Handlers run synchronously on the calling thread, after every culture setting above is
        // in place.
        LanguageChanged?.Invoke(null, EventArgs.Empty);
    }
}

/// <summary>
/// Per-key reactive translation proxy. It watches the global
/// <see cref="Loc.LanguageChanged"/> event and raises
/// <see cref="System.ComponentModel.INotifyPropertyChanged"/>
/// so the bound label/button/title repaints immediately. Hooking the
/// change event means we don't need to know about (or capture)
/// every page's <c>BindingContext</c> at language-change time.
/// </summary>
/// <remarks>
/// Proxies are cached by key — a single shared proxy serves every
/// binding that uses the same key, so they share one event
/// subscription.
/// </remarks>
public sealed class LocProxy : Microsoft.Maui.Controls.BindableObject
{
    /// <summary>
    /// This is a plain Dictionary with no locking, so For must not be called from several threads
    /// at once. Entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, LocProxy> _cache = new();

    /// <summary>
    /// Translation key the proxy is bound to; matches a key in
    /// <c>AppResources.resx</c>.
    /// </summary>
    public string Key { get; }
    /// <summary>
    /// The currently-active translation. Reading it evaluates the
    /// active culture at that moment; combine with
    /// <see cref="System.ComponentModel.INotifyPropertyChanged"/> via
    /// <see cref="Loc.LanguageChanged"/> to react to switches.
    /// </summary>
    public string Value => Loc.Get(Key);

    private LocProxy(string key)
    {
        Key = key;
        // The handler is never unsubscribed. The static event keeps every cached proxy alive for
        // the life of the app.
        Loc.LanguageChanged += (_, _) =>
            // PropertyChanged must fire on the main thread; LanguageChanged
            // may be raised from any thread.
            MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(Value)));
    }

    /// <summary>
    /// Returns the shared proxy for the given key, creating it on
    /// first call.
    /// </summary>
    public static LocProxy For(string key) =>
        _cache.TryGetValue(key, out LocProxy? p) ? p : _cache[key] = new LocProxy(key);
}
