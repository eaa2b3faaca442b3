using System.Diagnostics;

namespace Artemis.App.Services;

/// <summary>
/// Shows a short message (snackbar) on the page in front.
/// </summary>
public interface INativeMessageService
{
    bool IsAvailable { get; }
    bool ShowSnackbar(string message, TraceEventType messageType);
}
