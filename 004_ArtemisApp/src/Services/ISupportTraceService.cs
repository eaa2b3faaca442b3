namespace Artemis.App.Services;

/// <summary>
/// Time-limited support trace session shown in the page toolbar.
/// </summary>
public interface ISupportTraceService
{
    bool IsAvailable { get; }
    bool IsRunning { get; }
    TimeSpan Remaining { get; }
    event EventHandler? StateChanged;
    event EventHandler? Tick;
    Task ToggleAsync();
}
