namespace Artemis.App.WinUI;

/// <summary>
/// The Windows head of the app.
/// </summary>
public static class App
{
    /// <summary>Start hidden in the tray (the head sets it from its start arguments).</summary>
    public static bool StartMinimizedToTray { get; set; }
}
