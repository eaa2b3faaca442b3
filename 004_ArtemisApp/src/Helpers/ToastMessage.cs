using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Helpers;

/// <summary>
/// Static helper for showing a platform toast ("snackbar"-style
/// short-lived overlay). Resolves the platform service from DI at
/// call time; no-op when DI is not warmed up (e.g. very early boot).
/// </summary>
public static class ToastMessage
{
    /// <summary>
    /// Resolved on every access, so a provider set after the first call is still picked up.
    /// </summary>
    private static IToastMessage? _toast => AppServices.ServiceProvider?.GetService<IToastMessage>();

    /// <summary>
    /// Posts an OS toast on the app's behalf.
    /// </summary>
    /// <param name="message">Already localised text.</param>
    /// <param name="longAlert">Long display window when
    /// <c>true</c>.</param>
    public static void MakeText(string message, bool longAlert = false)
    {
        // Does nothing when the provider is unset or no IToastMessage is registered.
        _toast?.ToastAlert(message, longAlert);
    }
}
