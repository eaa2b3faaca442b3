using Artemis.App.ViewModels.Base;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;

namespace Artemis.App.Views.Setup;

/// <summary>
/// The venues of this device to choose the active one from, and the way to a new local venue.
/// </summary>
public partial class SelectRestaurantPage : BaseContentPage
{
    public SelectRestaurantPage(SelectRestaurantPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    private void OnTenantTapped(object sender, TappedEventArgs e)
        => ((SelectRestaurantPageViewModel)BindingContext).SelectTenantCommand.Execute((TenantListItem)((BindableObject)sender).BindingContext);
}
