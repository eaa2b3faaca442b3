using Artemis.App.Helpers;
using Artemis.App.Platforms.Windows.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Artemis.App;

public static class MauiProgram
{
    /// <summary>The app's service provider, set once the app is built.</summary>
    public static IServiceProvider Services { get; private set; }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        var services = builder.Services;
        services.AddSingleton<ILoggerFactory>(_ => LogTools.LoggerFactory);
        services.AddSingleton<AppShell>();
        services.AddSingleton<Artemis.Services.ITenantContext>(_ => new Artemis.Services.TenantContext(TenantPaths.GetTenantsFilePath()));
        // One signed-in person: sign-in sets it as IAuthPerson, sign-out clears it as IPersonService.
        services.AddSingleton<Artemis.Shared.Api.PersonService>();
        services.AddSingleton<Artemis.Shared.Api.IAuthPerson>(s => s.GetRequiredService<Artemis.Shared.Api.PersonService>());
        services.AddSingleton<Artemis.Identity.IPersonService>(s => s.GetRequiredService<Artemis.Shared.Api.PersonService>());
        services.AddTransient<Artemis.Shared.Api.ILocalAuthService, Services.Auth.LocalAuthService>();
        services.AddSingleton<Services.IAppSessionService, Services.AppSessionService>();
        // Shell makes its pages through the services, so a page gets its view model here.
        services.AddTransient<Views.Base.SignInPage>();
        services.AddTransient<ViewModels.Base.SignInViewModel>();
        services.AddSingleton<Services.ApiServices>();
        // The active venue's database; the venue changes only with a restart.
        services.AddTransient<Artemis.Data.IArtemisDataProvider>(_ => new Artemis.Data.ArtemisDataProvider(
            Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(Settings.AppIdent))));
        services.AddTransient<Artemis.Services.ISaleInitialService, Artemis.Services.SaleInitialService>();
        services.AddSingleton<Artemis.Services.IAnalyticsService, Services.AnalyticsService>();
        services.AddSingleton<Services.INavigationService, Services.NavigationService>();
        services.AddSingleton<ISyncJobService, SyncJobServiceWindows>();
        services.AddSingleton<IServiceState, ServiceState>();

        var app = builder.Build();
        AppServices.ServiceProvider = Services = app.Services;
        return app;
    }
}
