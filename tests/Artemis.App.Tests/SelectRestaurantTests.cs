using Artemis.App.Helpers;
using Artemis.App.ViewModels.Base;
using Artemis.Services;
using Microsoft.Maui.Controls;

namespace Artemis.App.Tests;

/// <summary>
/// Choosing the venue from the setup page's list, driven by head commands.
/// </summary>
[Collection("app")]
public class SelectRestaurantTests(AppFixture app)
{
    static ITenantContext Tenants => AppServices.GetService<ITenantContext>();
    static string DbPath => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(LocalTenant.Id));

    [Fact]
    public async Task Chosen_venue_becomes_active_after_the_restart_asked_for_another_than_the_boot_venue()
    {
        LocalTenant.Create(DbPath, Tenants);
        Tenants.AddOrUpdate(new TenantProfile { TenantId = "cafe", DisplayName = "Cafe", Type = TenantType.Local });
        Tenants.SetActive("cafe");
        App.BootTenantId = "cafe";
        try
        {
            app.Command("go //SetupHomePage");
            app.Command("tap SelectRestaurant");

            // Another venue than the one the app started on: the restart is asked for, and refused.
            app.Command("tap Bistro U Lípy");
            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => app.Host.Dialogs.IsOpen)));
            app.Command("cancel");
            Assert.Equal("cafe", Tenants.ActiveTenantId);

            // Started with no venue: no restart, the sign-in page shows the chosen venue's users.
            App.BootTenantId = null;
            app.Command("tap Bistro U Lípy");
            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => Shell.Current.CurrentState.Location.ToString()) == "//SignInPage"));
            Assert.Equal((LocalTenant.Id, LocalTenant.Id), (Tenants.ActiveTenantId, Settings.AppIdent));
            var vm = Assert.IsType<SignInViewModel>(app.Ui(() => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent().BindingContext));
            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => vm.UserTiles.Any(t => t.DisplayName == "Jana Nová"))));
        }
        finally
        {
            App.BootTenantId = null;
            Tenants.Remove("cafe");
            Tenants.Remove(LocalTenant.Id);
            File.Delete(DbPath);
            Settings.AppIdent = string.Empty;
        }
    }
}
