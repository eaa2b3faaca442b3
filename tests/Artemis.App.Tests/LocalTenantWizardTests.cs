/*
 * Drives the local-tenant setup wizard through the test head: opens it from the setup home page,
 * types every field by name and taps its buttons, then checks the error text, the tenant list, the
 * new tenant's database and the app settings. The successful test saves the culture state first
 * and in finally deletes the tenant, restores culture and settings and starts the job service,
 * because creating a tenant changes all of them. The last test sets a boot tenant id, under which
 * creating asks for a restart, and refusing must add no tenant.
 */
using System.Globalization;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.App.ViewModels.Setup;
using Artemis.Data;
using Artemis.Helpers;
using Artemis.Services;
using Artemis.Shared.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SQLite;

namespace Artemis.App.Tests;

/// <summary>
/// The local-tenant wizard, filled in and confirmed through head commands.
/// </summary>
[Collection("app")]
public class LocalTenantWizardTests(AppFixture app)
{
    /// <summary>
    /// Resolved from the app's service provider on each use.
    /// </summary>
    static ITenantContext Tenants => AppServices.ServiceProvider.GetRequiredService<ITenantContext>();

    SetupInitDbWizardPageViewModel OpenWizard()
    {
        app.Command("go //SetupHomePage");
        app.Command("go SetupInitDbWizardPage");
        // Fails the test if the page opened has another view model.
        return Assert.IsType<SetupInitDbWizardPageViewModel>(app.Ui(() => Shell.Current.CurrentPage.BindingContext));
    }

    /// <summary>
    /// Fills every field the wizard needs; only the ICO differs between tests.
    /// </summary>
    void FillIn(string ico)
    {
        foreach (var (field, text) in new[] { ("LocalTenantName", "Bistro"), ("LocalCompanyName", "Bistro s.r.o."), ("LocalCountry", "Czech Republic"),
                     ("LocalIco", ico), ("LocalVenueKind", "Restaurant"), ("LocalStreet", "Main 1"), ("LocalCity", "Brno"), ("LocalPsc", "60200"),
                     ("LocalAdminLogin", "Admin"), ("LocalAdminPassword", "secret"), ("LocalAdminPin", "1234") })
            app.Command($"type {field} {text}");
    }

    [Fact]
    public void Wizard_refuses_an_empty_and_a_wrong_field()
    {
        var tenants = Tenants.Tenants.Count;
        var vm = OpenWizard();

        app.Command("tap CreateLocalTenant");
        // With nothing filled the required-fields error shows.
        Assert.Equal(AppResources.SignInLocalFillRequired, app.Ui(() => vm.WizardError));

        FillIn("1234567");
        app.Command("tap CreateLocalTenant");
        // The seven-digit ICO is refused, while the eight-digit one used in the other tests
        // passes.
        Assert.Equal(AppResources.SignInLocalIcoInvalid, app.Ui(() => vm.WizardError));
        // Neither refusal added a tenant.
        Assert.Equal(tenants, Tenants.Tenants.Count);
    }

    [Fact]
    public async Task Wizard_creates_the_local_tenant_with_its_company_and_samples_switches_the_culture_and_saves_the_settings()
    {
        // The four culture values the wizard changes, kept for the restore in finally.
        var culture = (CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, AppResources.Culture);
        // A Slovak app culture, so the switch to Czech checked below comes from the legislation.
        Settings.CultureInfo = "sk";
        TenantProfile tenant = null;
        try
        {
            var vm = OpenWizard();
            bool? busyEndedOnUiThread = null;
            // Records whether IsBusy turned false on the UI thread.
            vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.IsBusy) && !vm.IsBusy) busyEndedOnUiThread = app.Loop.IsUiThread; };
            FillIn("12345678");
            // Unticks the sample goods, so the tenant gets categories and rooms but no goods
            // items.
            app.Command("tap CreateSampleGoods");
            app.Command("tap CreateLocalTenant");

            // The registration offer comes after the tenant exists; "Later" goes on to the sign-in.
            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => app.Host.Dialogs.IsOpen)));
            // Cancel is the offer's Later, which goes on to the sign-in.
            app.Command("cancel");
            Assert.True(await AppFixture.WaitUntil(() => !app.Ui(() => vm.IsBusy)));
            // The sign-in's continuation, navigation and busy reset come back to the UI thread.
            Assert.True(busyEndedOnUiThread);

            tenant = Tenants.ActiveTenant;
            Assert.Equal(("Bistro", TenantType.Local, TenantVenueKind.Restaurant), (tenant.DisplayName, tenant.Type, tenant.VenueKind));
            Assert.Equal(tenant.TenantId, Settings.AppIdent);
            // The tenant database's path, built the way the app names it under its data folder.
            var dbPath = Path.Combine(app.AppData, "db", TenantPaths.GetDataDbName(tenant.TenantId));
            var db = new SQLiteConnection(dbPath);
            using (db)
            {
                var admin = db.Table<User>().Single();
                // Stored lowercased although Admin was typed.
                Assert.Equal("admin", admin.Login);
                Assert.True(admin.Active && admin.PersonType > 30);
                Assert.True(LocalSecretHasher.Verify("secret", admin.PasswordHash) && LocalSecretHasher.Verify("1234", admin.PinHash));
                var venue = db.Table<ApplicationSettings>().Single();
                // The venue row carries the company and address fields as typed.
                Assert.Equal((true, "Bistro s.r.o.", "12345678", false, 1, "Main 1", "Brno", "60200", "Czech Republic"),
                    (venue.IsRestaurant, venue.CompanyName, venue.Ico, venue.IsVatPayer, venue.Legislative, venue.Street, venue.City, venue.Psc, venue.State));
                // Categories and rooms were ticked, goods unticked.
                Assert.NotEmpty(db.Table<GoodsCategory>().ToList());
                Assert.Empty(db.Table<GoodsItem>().ToList());
            }
            // The rooms' tables as the push client reads them, each with its group.
            var rooms = (await new ArtemisDataProvider(dbPath).GetLocalRooms()).Rooms;
            Assert.True(rooms.Count > 0 && rooms.All(r => r.Tables.Count > 0 && r.Tables.All(t => t.GroupId > 0)));

            // Czech legislation under a Slovak app: the language became Czech.
            Assert.Equal("cs-CZ", CultureInfo.DefaultThreadCurrentUICulture.Name);
            // Legislation 1 matches the venue's Legislative above.
            Assert.Equal(("cs", 1, true, false), (Settings.CultureInfo, Settings.Legislation, Settings.ServicesIsInited, Settings.AllowCloudSync));
            // Its admin is signed in to it and the job service runs again.
            Assert.Equal(tenant.TenantId, App.LoggedInTenantId);
            Assert.Equal(ServiceStateEnum.Started, App.Services.SyncJobServiceState());
        }
        finally
        {
            // Deletes only when the tenant was created, so a failure before that skips the
            // deletion.
            if (tenant != null)
                await AppServices.ServiceProvider.GetRequiredService<ILocalTenantInitializer>().DeleteTenantAsync(tenant.TenantId);
            (Settings.CultureInfo, Settings.Legislation, Settings.ServicesIsInited, Settings.AllowCloudSync) = ("en", 0, false, true);
            // Loc is set back to the saved UI culture's name, then the thread defaults and
            // resource culture are restored.
            Loc.SetCulture(culture.Item1.Name);
            (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, AppResources.Culture) = (culture.Item2, culture.Item3, culture.Item4);
            // Starts the job service so later tests in the collection find it running.
            App.Services.SyncJobServiceAction(ServiceAction.Start);
        }
    }

    [Fact]
    public async Task Wizard_changes_nothing_when_the_restart_to_another_tenant_is_refused()
    {
        var tenants = Tenants.Tenants.Count;
        // A boot tenant other than the new one makes creating ask for a restart.
        App.BootTenantId = "booted-tenant";
        try
        {
            var vm = OpenWizard();
            FillIn("12345678");
            app.Command("tap CreateLocalTenant");

            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => app.Host.Dialogs.IsOpen)));
            // Refusing the restart closes the dialog.
            app.Command("cancel");
            Assert.True(await AppFixture.WaitUntil(() => !app.Ui(() => app.Host.Dialogs.IsOpen)));
            Assert.Equal(tenants, Tenants.Tenants.Count);
        }
        finally
        {
            // Reset so later tests boot with no tenant pinned.
            App.BootTenantId = null;
        }
    }
}
