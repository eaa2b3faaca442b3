/*
 * Performs shell navigation and passes parameters to the destination page out of band. Each
 * navigation with parameters stores them under a fresh id and marks that id active, and the page
 * later takes them once with ConsumeNavigationParameters. A navigation without parameters clears
 * the active id, so the target page gets null.
 */
namespace Artemis.App.Services;

using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Artemis.App.ModelsMessages;

public class NavigationService : INavigationService
{
    // Identifikátor navigácie aktuálne čakajúci na svoje NavigationParameters
    private volatile string? _activeNavId;

    public async Task NavigateToAsync(string route, INavigationParameters? navParams = null)
    {
        if (navParams != null)
        {
            var id = Guid.NewGuid().ToString("N");
            _pendingParams[id] = navParams;
            _activeNavId = id;
        }
        else
        {
            _activeNavId = null;
        }

        // Shell.GoToAsync always runs on the main thread, marshalling there when called from
        // another thread.
        if (MainThread.IsMainThread)
        {
            await Shell.Current.GoToAsync(route);
        }
        else
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current.GoToAsync(route));
        }
    }

    /// <summary>A page's route is its class name (AppShell registers it so).</summary>
    public Task NavigateTo<TPage>() => NavigateToAsync(typeof(TPage).Name);

    public async Task GoBackAsync(INavigationParameters navParams)
    {
        await NavigateToAsync(backRoute, navParams);
    }

    public INavigationParameters? ConsumeNavigationParameters()
    {
        // Resolvuje sa podľa identifikátora navigácie, nie podľa routy.
        var id = _activeNavId;
        // The active id is cleared before the lookup, so a second consume returns null.
        _activeNavId = null;
        if (id != null && _pendingParams.TryRemove(id, out var parameters))
        {
            return parameters;
        }
        return null;
    }

    private const string backRoute = "..";
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, INavigationParameters> _pendingParams = new();
}
