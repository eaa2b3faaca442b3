// Stand-in for CommunityToolkit.Maui.Extensions.PopupExtensions.ShowPopupAsync (package not served here).
using CommunityToolkit.Maui.Views;

namespace CommunityToolkit.Maui.Extensions;

public static class PopupExtensions
{
    /// <summary>
    /// Shows the popup inside a bordered modal page pushed over the page, and completes when the
    /// popup is closed. A tap outside the border closes it when the options allow that.
    /// </summary>
    public static async Task ShowPopupAsync(this Page page, Popup popup, PopupOptions options = null)
    {
        options ??= new PopupOptions();
        var border = new Border
        {
            Content = popup,
            StrokeShape = options.Shape,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        var host = new ContentPage
        {
            BackgroundColor = Colors.Black.WithAlpha(0.3f),
            Content = border,
        };
        if (options.CanBeDismissedByTappingOutsideOfPopup)
        {
            var outside = new TapGestureRecognizer();
            outside.Tapped += async (_, _) => await popup.CloseAsync();
            var backdrop = new BoxView { Color = Colors.Transparent };
            backdrop.GestureRecognizers.Add(outside);
            host.Content = new Grid { Children = { backdrop, border } };
        }

        popup.Host = host;
        popup.HostNavigation = page.Navigation;
        await page.Navigation.PushModalAsync(host, false);
        await popup.Closed.Task;
    }
}
