// Stand-in for CommunityToolkit.Maui.Alerts.Toast (the platform's toast; package not served here).
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

/// <summary>
/// This machine has no notification area, so showing the toast prints its text and duration.
/// </summary>
public sealed class Toast
{
    private Toast(string text, ToastDuration duration)
    {
        Text = text;
        Duration = duration;
    }

    public string Text { get; }
    public ToastDuration Duration { get; }

    public static Toast Make(string message, ToastDuration duration = ToastDuration.Short) => new(message, duration);

    public Task Show(CancellationToken token = default)
    {
        Console.WriteLine($"[toast] ({Duration}) {Text}");
        return Task.CompletedTask;
    }
}
