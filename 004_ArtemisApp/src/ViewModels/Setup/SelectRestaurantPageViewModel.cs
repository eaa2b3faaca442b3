using System.Collections.ObjectModel;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.App.ViewModels.Base;
using CommunityToolkit.Mvvm.Input;

namespace Artemis.App.ViewModels.Setup;

/// <summary>
/// The venues of this device's tenant registry: the chosen one becomes the active venue, with a
/// restart when the app runs on another one; or a new local venue by the wizard.
/// </summary>
public partial class SelectRestaurantPageViewModel : BaseViewModel
{
    public SelectRestaurantPageViewModel()
    {
        Title = AppResources.SignInTenantPickerTitle;
        foreach (var tenant in TenantContext?.Tenants ?? [])
            Tenants.Add(new TenantListItem(tenant));
    }

    public ObservableCollection<TenantListItem> Tenants { get; } = new();

    /// <summary>
    /// Another venue than the one the app started with needs a restart, which the user confirms
    /// before anything is changed (as in the wizard).
    /// </summary>
    [RelayCommand]
    private async Task SelectTenant(TenantListItem tenant)
    {
        var tenantId = tenant.Profile.TenantId;
        var restart = App.RequiresRestartToActivate(tenantId);
        if (restart && !await Shell.Current.DisplayAlert(
                AppResources.TenantSwitchRestartTitle,
                AppResources.TenantSwitchRestartConfirm,
                AppResources.TenantSwitchRestartBtn,
                AppResources.Cancel))
        {
            return;
        }

        TenantContext.SetActive(tenantId);
        Settings.AppIdent = tenantId;
        if (!restart)
        {
            // The sign-in page reads the tiles again, now of this venue's users.
            await NavigationService.NavigateToAsync("//SignInPage", new NavigationParameters { { "command", NavigationCommand.Navigate } });
            return;
        }

        if (!await App.RestartAppAsync())
        {
            await Shell.Current.DisplayAlert(
                AppResources.TenantSwitchRestartTitle,
                AppResources.TenantSwitchRestartFailedMsg,
                AppResources.DialogOK);
        }
    }

    [RelayCommand]
    private Task AddLocalTenant() => NavigationService.NavigateTo<Views.Setup.SetupInitDbWizardPage>();
}
