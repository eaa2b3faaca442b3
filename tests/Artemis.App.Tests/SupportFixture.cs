using Artemis.App.Helpers;
using Artemis.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Tests;

/// <summary>
/// The stand-in cloud running and the app set to an active cloud company on it (the venue "demo"),
/// so support logs can be sent; the app's previous company and server are restored at the end.
/// </summary>
public sealed class SupportFixture : IDisposable
{
    readonly string _previousTenant, _previousUrl, _previousIdent;

    public Artemis.Tests.StandInServer Server { get; } = new();

    public SupportFixture()
    {
        var tenants = AppServices.ServiceProvider.GetRequiredService<ITenantContext>();
        _previousTenant = tenants.ActiveTenantId;
        _previousUrl = Settings.ServiceURL;
        _previousIdent = Settings.AppIdent;
        tenants.AddOrUpdate(new TenantProfile { TenantId = "demo", Type = TenantType.Cloud, Subdomain = "demo" });
        tenants.SetActive("demo");
        Settings.AppIdent = "demo";
        App.ApiService.URL = Server.Url;
    }

    public void Dispose()
    {
        var tenants = AppServices.ServiceProvider.GetRequiredService<ITenantContext>();
        tenants.Remove("demo");
        if (_previousTenant != null) tenants.SetActive(_previousTenant);
        Settings.AppIdent = _previousIdent;
        App.ApiService.URL = _previousUrl;
        Server.Dispose();
    }
}
