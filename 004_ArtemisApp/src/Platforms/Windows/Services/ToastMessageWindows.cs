using Artemis.App.Helpers;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace Artemis.App.Platforms.Windows.Services;

/// <summary>
/// The toast on Windows: CommunityToolkit's toast, shown from the main thread.
/// </summary>
internal class ToastMessageWindows : IToastMessage
{
    public void ToastAlert(string message, bool longAlert)
        => MainThread.BeginInvokeOnMainThread(() => Toast.Make(message, longAlert ? ToastDuration.Long : ToastDuration.Short).Show());
}
