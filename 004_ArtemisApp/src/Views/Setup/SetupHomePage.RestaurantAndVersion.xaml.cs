/*
 * Opens the restaurant-selection page when clicked and shows the app's version string with an
 * "(online)" suffix.
 */
using Artemis.App.Services;
using Artemis.App.Views.Base;
using Microsoft.Extensions.Logging;

namespace Artemis.App.Views.Setup;

public partial class SetupHomePage : BaseContentPage
{
    internal void SelectRestaurant_Click(object sender, EventArgs e)
    {
        // The returned task is discarded, so the handler does not wait for navigation to finish.
        _ = NavigationService.NavigateTo<SelectRestaurantPage>();
    }

    private void DisplayVersion()
    {
        Version.Text = AppInfo.Current.VersionString + " (online)";
    }
}
