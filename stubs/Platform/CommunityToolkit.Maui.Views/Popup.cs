// Stand-in for CommunityToolkit.Maui.Views.Popup (toolkit popup view; package not served here).
namespace CommunityToolkit.Maui.Views;

/// <summary>
/// Popup content; shown by ShowPopupAsync as a modal page over the calling page.
/// </summary>
public class Popup : ContentView
{
    internal TaskCompletionSource Closed { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    internal Page Host { get; set; }

    internal INavigation HostNavigation { get; set; }

    /// <summary>Closes the modal page that shows this popup.</summary>
    public async Task CloseAsync()
    {
        var host = Host;
        if (host is null)
            return;
        Host = null;
        try
        {
            if (HostNavigation.ModalStack.LastOrDefault() == host)
                await HostNavigation.PopModalAsync(false);
        }
        finally
        {
            Closed.TrySetResult();
        }
    }
}
