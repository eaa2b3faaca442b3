/*
 * Tests sign-in and sign-out on a local tenant whose database each test creates in InitializeAsync
 * and deletes in DisposeAsync, together with the settings and logged-in tenant a sign-in writes. A
 * test reaches the sign-in page by building it or by reading the Shell's current content, reloads
 * its user tiles and drives it like a user. A tile tap goes through UserTileCommand with the event
 * the page would raise, and PIN digits go through the pad's buttons. All UI work runs through
 * app.Ui, and the sign-out test starts a local HTTP listener to receive the logout call.
 */
using System.Net;
using System.Net.Sockets;
using Artemis.App.Components;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.App.Services.Auth;
using Artemis.App.ViewModels.Base;
using Artemis.App.Views.Base;
using Artemis.Identity;
using Artemis.Services;
using Artemis.Shared.Api;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Artemis.App.Tests;

/// <summary>
/// Sign-in and sign-out on the users of a local tenant put in the app's database.
/// </summary>
[Collection("app")]
public class SignInTests(AppFixture app) : IAsyncLifetime
{
    static ITenantContext Tenants => AppServices.GetService<ITenantContext>();
    static IAuthPerson Person => AppServices.GetService<IAuthPerson>();
    /// <summary>
    /// InitializeAsync and DisposeAsync build the same path, so the file created is the one
    /// deleted, and the login test can check that no file appears for an unknown tenant.
    /// </summary>
    static string DbPath(string tenantId) => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(tenantId));

    TenantProfile _profile;

    public Task InitializeAsync()
    {
        // The profile is kept for the sign-out test, which signs in directly with it.
        _profile = LocalTenant.Create(DbPath(LocalTenant.Id), Tenants);
        Settings.AppIdent = LocalTenant.Id;
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // The Shell goes back to the sign-in page before the user, tenant and database file are
        // removed, so the next test starts from that page.
        await app.Ui(() => Shell.Current.GoToAsync("//SignInPage"));
        ((IPersonService)Person).ClearUser();
        Tenants.Remove(LocalTenant.Id);
        File.Delete(DbPath(LocalTenant.Id));
        // Clears the login form name and the auto-login user guid that a successful sign-in
        // stores.
        Settings.AppIdent = Settings.LoginFormName = Settings.AlwaysLoginUserGuid = string.Empty;
        App.LoggedInTenantId = null;
    }

    string Location => app.Ui(() => Shell.Current.CurrentState.Location.ToString());

    /// <summary>The sign-in page the app shows, its tiles read again from the tenant just put in.</summary>
    async Task<(SignInPage Page, SignInViewModel Vm)> ShownSignInPage()
    {
        // Reads the page the Shell already shows instead of making a new one; its tiles are
        // reloaded because the tenant was only just created.
        var page = app.Ui(() => (SignInPage)((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent());
        var vm = (SignInViewModel)page.BindingContext;
        await app.Ui(vm.LoadUserTilesAsync);
        return (page, vm);
    }

    /// <summary>What the page hands to UserTileCommand when a tile is tapped.</summary>
    static UserTileSelectedEvent Tapped(SignInViewModel vm, string name)
    {
        // Single throws unless exactly one tile has that display name.
        var tile = vm.UserTiles.Single(t => t.DisplayName == name);
        return new UserTileSelectedEvent { Id = tile.Id, IsUser = tile.IsUser, IsOther = tile.IsOther, Title = tile.Title };
    }

    static void Press(SignInPage page, string keys)
    {
        // Keys are found by button text, so each character must match a button label; First throws
        // for a character that has no button.
        var buttons = page.FindByName<PinPadView>("PinPad").GetVisualTreeDescendants().OfType<Button>().ToList();
        foreach (var key in keys)
            buttons.First(b => b.Text == key.ToString()).SendClicked();
    }

    [Fact]
    public async Task Sign_in_page_shows_the_tenant_users_background_and_version_once_its_load_work_is_done()
    {
        var page = app.Ui(() => new SignInPage());
        await app.Ui(() => LoadWorker.WaitAsync(page, this));

        var tiles = ((SignInViewModel)page.BindingContext).UserTiles;
        // The two user tiles come first in this order and the Other tile comes last.
        Assert.Equal(new[] { "Jana Nová", "Petr Malý", AppResources.Other }, tiles.Select(t => t.DisplayName));
        Assert.Equal(new[] { "JN", AppResources.SignInRoleManager }, new[] { tiles[0].Initials, tiles[0].RoleText });
        Assert.True(tiles[2].IsOther);
        Assert.Same(tiles, page.UserTilesCollection.ItemsSource);
        // The background is one of five images, numbered 0 to 4.
        Assert.Matches(@"/Backgrounds/bg[0-4]\.jpg$", ((UriImageSource)page.FindByName<Image>("BackgroundImage").Source).Uri.ToString());
        var titleTexts = ((Layout)Shell.GetTitleView(page)).GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text);
        Assert.Contains(AppInfo.Current.VersionString, titleTexts);
    }

    [Fact]
    public async Task Right_PIN_signs_in_to_the_local_tenant_remembers_the_login_and_goes_home()
    {
        var (page, vm) = await ShownSignInPage();
        // The tap and the key presses run in one UI call, so the PIN goes into the chosen user's
        // pad before sign-in runs.
        app.Ui(() => { vm.UserTileCommand.Execute(Tapped(vm, "Petr Malý")); Press(page, "5678"); return 0; });
        await app.Ui(() => vm.SignInCommand.ExecuteAsync(null));

        Assert.Equal("//HomePage", Location);
        Assert.Equal(LocalTenant.Id, App.LoggedInTenantId);
        // A local sign-in stores the access token "local" and remembers both the login name and
        // the user guid for the tenant.
        Assert.Equal("local", Person.UserCredentials.AccessToken);
        Assert.Equal("petr", Settings.LoginFormName);
        Assert.Equal("g-petr", Tenants.ActiveTenant.LastUserGuid);
        Assert.Equal("petr", Settings.ActiveTenantLastUserLogin);
        Assert.True(IdentityStore.HasAny);
    }

    [Fact]
    public async Task Wrong_PIN_marks_the_error_and_stays_an_empty_PIN_is_refused()
    {
        var (page, vm) = await ShownSignInPage();
        var pad = app.Ui(() => page.FindByName<PinPadView>("PinPad"));
        app.Ui(() => { vm.UserTileCommand.Execute(Tapped(vm, "Jana Nová")); return 0; });

        // With no digits pressed yet, sign-in is refused with the valid-PIN text, but the pad is
        // not put into error.
        await app.Ui(() => vm.SignInCommand.ExecuteAsync(null));
        Assert.Equal(AppResources.EnterValidPIN, vm.ErrorText);
        Assert.False(pad.HasError);

        app.Ui(() => { Press(page, "5678"); return 0; });
        // 5678 signed in the other user in the previous test, so here it is a wrong PIN.
        await app.Ui(() => vm.SignInCommand.ExecuteAsync(null));
        Assert.Equal(AppResources.BadPIN, vm.ErrorText);
        Assert.True(pad.HasError);
        Assert.Null(Person.UserCredentials);
        Assert.Equal("//SignInPage", Location);

        // The next digit clears the error on the pad and in the view model.
        app.Ui(() => { Press(page, "1"); return 0; });
        Assert.False(vm.HasError);
        Assert.Equal(string.Empty, vm.ErrorText);
    }

    [Fact]
    public async Task Password_key_signs_in_by_password_and_the_other_tile_by_login()
    {
        var (page, vm) = await ShownSignInPage();
        app.Ui(() =>
        {
            vm.UserTileCommand.Execute(Tapped(vm, "Jana Nová"));
            // The pad's password key switches the view model to password mode.
            page.FindByName<PinPadView>("PinPad").GetVisualTreeDescendants().OfType<Button>()
                .First(b => b.Text == AppResources.SignInPwdKey).SendClicked();
            page.FindByName<Entry>("PasswordEnt").Text = "1234";
            return 0;
        });
        Assert.True(vm.IsPasswordMode);
        // Her PIN is no password.
        await app.Ui(() => vm.SignInCommand.ExecuteAsync(null));
        Assert.Equal(AppResources.BadLoginOrPassword, vm.ErrorText);

        app.Ui(() =>
        {
            // The login is typed as "JANA", but LastUserLogin is stored as "jana", so login
            // matching ignores case and keeps the lower-case form.
            vm.UserTileCommand.Execute(Tapped(vm, AppResources.Other));
            page.FindByName<Entry>("LoginEnt").Text = "JANA";
            page.FindByName<Entry>("PasswordEnt").Text = "heslo1";
            return 0;
        });
        await app.Ui(() => vm.SignInCommand.ExecuteAsync(null));
        Assert.Equal("//HomePage", Location);
        Assert.Equal("jana", Tenants.ActiveTenant.LastUserLogin);
    }

    [Fact]
    public async Task Only_an_active_user_of_an_existing_tenant_database_signs_in()
    {
        var auth = AppServices.GetService<ILocalAuthService>();
        // Refused cases in turn: user "old" on the local tenant, a tenant id with no database (no
        // file is created for it), and an empty tenant id; the last call signs in and returns the
        // user's guid.
        Assert.Null(await auth.LoginUser("old", "1111", true, LocalTenant.Id, Settings.DeviceID));
        Assert.Null(await auth.LoginUser("jana", "1234", true, "nowhere", Settings.DeviceID));
        Assert.False(File.Exists(DbPath("nowhere")));
        Assert.Null(await auth.LoginUser("jana", "1234", true, string.Empty, Settings.DeviceID));
        Assert.Equal("g-jana", (await auth.LoginUser("jana", "1234", true, LocalTenant.Id, Settings.DeviceID)).User.Guid);
    }

    /// <summary>The logout call; the sync jobs of the signed-in user may call the same address meanwhile, and are refused.</summary>
    static async Task<HttpListenerContext> LogoutCall(HttpListener server)
    {
        while (true)
        {
            var context = await server.GetContextAsync();
            if (context.Request.Url.AbsolutePath == "/api/Logout")
                return context;
            context.Response.StatusCode = 503;
            context.Response.Close();
        }
    }

    [Fact]
    public async Task Sign_out_logs_out_at_the_server_forgets_the_user_and_goes_back_to_sign_in()
    {
        // Binding port 0 on loopback lets the OS pick a free port, and the listener is stopped at
        // once so HttpListener can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        // Starts waiting for requests before sign-out, so the logout call is taken as soon as it
        // comes.
        var call = LogoutCall(server);
        App.ApiService.URL = $"http://127.0.0.1:{port}";
        try
        {
            // Signs in through the helper rather than the page; with isPin true, "1234" is checked
            // as the user's PIN.
            Assert.True(await LocalTenantAuthHelper.SignInToLocalTenantAsync(AppServices.GetService<ILocalAuthService>(), Person, Tenants, "jana", "1234", _profile, isPin: true));
            Assert.Equal("g-jana", Settings.AlwaysLoginUserGuid);
            Assert.Equal(_profile.TenantId, App.LoggedInTenantId);
            var (_, vm) = await ShownSignInPage();
            await app.Ui(() => Shell.Current.GoToAsync("//HomePage"));
            // Emptying the tiles means the final wait only passes once sign-out has loaded them
            // again.
            app.Ui(() => { vm.UserTiles.Clear(); return 0; });

            // The flyout's sign-out.
            app.Ui(() => { ((IMenuItemController)Shell.Current.FindByName<MenuItem>("LogoutMenuItem")).Activate(); return 0; });

            // Waits at most 20 seconds; the request body must carry the access token that the
            // local sign-in stored.
            var context = await call.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Contains("access_token=local", new StreamReader(context.Request.InputStream).ReadToEnd());
            context.Response.Close();
            Assert.True(await AppFixture.WaitUntil(() => Location == "//SignInPage"));
            Assert.Equal(string.Empty, Settings.AlwaysLoginUserGuid);
            Assert.Null(Person.UserCredentials);
            Assert.Null(App.LoggedInTenantId);
            // The sign-in page shows the tenant's users afresh, the last one chosen.
            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => vm.SelectedUser?.Title) == "jana"));
        }
        finally
        {
            // Clears the API URL so later tests do not call the closed listener.
            App.ApiService.URL = string.Empty;
        }
    }
}
