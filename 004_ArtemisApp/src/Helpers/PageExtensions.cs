using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Helpers;

public static class PageExtensions
{
    /// <summary>
    /// A new <typeparamref name="T"/> for the page: <paramref name="args"/> and the app's services
    /// fill its constructor.
    /// </summary>
    public static T AddTransient<T>(this Page page, params object[] args)
        => ActivatorUtilities.CreateInstance<T>(page.Handler?.MauiContext?.Services ?? AppServices.ServiceProvider, args);
}
