using Artemis.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Helpers;

/// <summary>
/// Container for IServiceProvider.
/// </summary>
public static class AppServices
{
    public static IServiceProvider ServiceProvider {get;set;}

    /// <summary>The app's client of the cloud API.</summary>
    public static Services.ApiServices HttpClient => GetService<Services.ApiServices>();

    public static T? GetService<T>() where T : class
    {
        // Returns null while ServiceProvider is unset instead of throwing.
        return ServiceProvider?.GetService<T>();
    }
}
