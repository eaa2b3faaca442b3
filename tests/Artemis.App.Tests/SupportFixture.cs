using Artemis.App.Helpers;
using Artemis.App.Services;
using Artemis.App.ViewModels.Base;
using Artemis.Services;
using Artemis.Shared.Api;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using StandInServer = Artemis.Tests.StandInServer;

namespace Artemis.App.Tests;

/// <summary>
/// The stand-in cloud running and the app signed in to its venue "demo" as a user does it: the
/// cloud company's web sign-in (its stand-in, the head's cloud-signin), then the owner's PIN on the
/// sign-in page. The owner is signed out and the app's previous company and server restored at the end.
/// </summary>
public sealed class SupportFixture : IDisposable
{
    readonly AppFixture _app;
    readonly string _previousTenant, _previousUrl, _previousIdent;
    readonly bool _previousInited;

    public StandInServer Server { get; } = new();

    public SupportFixture(AppFixture app)
    {
        _app = app;
        var tenants = AppServices.ServiceProvider.GetRequiredService<ITenantContext>();
        _previousTenant = tenants.ActiveTenantId;
        _previousUrl = Settings.ServiceURL;
        _previousIdent = Settings.AppIdent;
        _previousInited = Settings.ServicesIsInited;
        App.ApiService.URL = Server.Url;

        app.Command($"cloud-signin {StandInServer.UserName} {StandInServer.Password}");
        Assert.True(AppFixture.WaitUntil(() => app.Ui(() => ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent().BindingContext is SignInViewModel vm
            && vm.UserTiles.Any(t => t.DisplayName == "Olivia Owner"))).Result);
        foreach (var command in new[] { "tap Olivia Owner", "tap 1", "tap 2", "tap 3", "tap 4", "tap SignInBtn" })
            app.Command(command);
        Assert.True(AppFixture.WaitUntil(() => AppServices.GetService<IAuthPerson>().UserCredentials != null).Result);
    }

    public void Dispose()
    {
        _app.Ui(() => AppServices.GetService<IAppSessionService>().LogoutAsync()).Wait();
        // The orders job's ticks start the push channel while the user is signed in.
        AppServices.GetService<HybridOrdersPushClient>().Stop();
        AppServices.GetService<IApiConfigBaseProvider>().ClearCredentials();
        var tenants = AppServices.ServiceProvider.GetRequiredService<ITenantContext>();
        tenants.Remove("demo");
        if (_previousTenant != null) tenants.SetActive(_previousTenant);
        Settings.AppIdent = _previousIdent;
        Settings.ServicesIsInited = _previousInited;
        App.ApiService.URL = _previousUrl;
        Server.Dispose();
    }
}
