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
        // An unhandled exception leaves a crash file, sent at a later start; the wrapper names the hook.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => LogTools.LogUnhandledException(new Exception("AppDomain.CurrentDomain.UnhandledException", e.ExceptionObject as Exception));
        TaskScheduler.UnobservedTaskException += (_, e) => LogTools.LogUnhandledException(new Exception("TaskScheduler.UnobservedTaskException", e.Exception));
        // Shared files may be written in Windows-1250.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        var services = builder.Services;
        services.AddSingleton<ILoggerFactory>(_ => LogTools.LoggerFactory);
        services.AddSingleton(typeof(ILogger<>), typeof(Logger<>));
        services.AddSingleton<AppShell>();
        services.AddSingleton<Artemis.Services.ITenantContext>(_ => new Artemis.Services.TenantContext(TenantPaths.GetTenantsFilePath()));
        // One signed-in person: sign-in sets it as IAuthPerson, sign-out clears it as IPersonService.
        services.AddSingleton<Artemis.Shared.Api.PersonService>();
        services.AddSingleton<Artemis.Shared.Api.IAuthPerson>(s => s.GetRequiredService<Artemis.Shared.Api.PersonService>());
        services.AddSingleton<Artemis.Identity.IPersonService>(s => s.GetRequiredService<Artemis.Shared.Api.PersonService>());
        services.AddTransient<Artemis.Shared.Api.ILocalAuthService, Services.Auth.LocalAuthService>();
        services.AddSingleton<Services.IAppSessionService, Services.AppSessionService>();
        services.AddSingleton<Services.INavigationAppService, Services.NavigationAppServiceForRazor>();
        // Shell makes its pages through the services, so a page gets its view model here.
        services.AddTransient<Views.Base.SignInPage>();
        services.AddTransient<ViewModels.Base.SignInViewModel>();
        services.AddSingleton<Services.ApiServices>();
        // The device's API credentials (device token), read by ApiServices.
        services.AddSingleton<Artemis.Shared.Api.IApiConfigBaseProvider, DeviceSettings>();
        // The active venue's database; the venue changes only with a restart.
        services.AddTransient<Artemis.Data.IArtemisDataProvider>(_ => new Artemis.Data.ArtemisDataProvider(
            Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(Settings.AppIdent))));
        services.AddTransient<Artemis.Services.ISaleInitialService, Artemis.Services.SaleInitialService>();
        services.AddSingleton<Artemis.Services.IAnalyticsService, Services.AnalyticsService>();
        services.AddSingleton<Services.INavigationService, Services.NavigationService>();
        services.AddSingleton<ISyncJobService, SyncJobServiceWindows>();
        services.AddSingleton<IServiceState, ServiceState>();
        services.AddSingleton<Artemis.Services.ICultureTool, CultureTool>();
        services.AddSingleton<Artemis.Services.IThemeService, Services.ThemeService>();
        services.AddSingleton<Services.SarahWebApi>();
        services.AddSingleton<Artemis.Services.ISarahLanDiscovery, Services.SarahLanDiscovery>();
        services.AddTransient<Artemis.Services.ILocalTenantInitializer, Services.LocalTenantInitializer>();
        services.AddTransient<ViewModels.Setup.SetupHomePageViewModel>();
        services.AddTransient<Views.Setup.SetupHomePage>();
        services.AddTransient<ViewModels.Setup.SetupInitDbWizardPageViewModel>();
        services.AddTransient<Views.Setup.SetupInitDbWizardPage>();
        services.AddTransient<ViewModels.Setup.SelectRestaurantPageViewModel>();
        services.AddTransient<Views.Setup.SelectRestaurantPage>();
        services.AddSingleton<Services.ISupportTraceService, Services.SupportTraceService>();
        services.AddSingleton<Services.IUsageAdvisorService, Services.UsageAdvisorService>();
        services.AddSingleton<Services.INativeMessageService, Services.NativeMessageService>();
        services.AddSingleton<Services.NativeService>();
        services.AddSingleton<IToastMessage, ToastMessageWindows>();
        services.AddSingleton<Artemis.Services.IShareFileService, ShareFileService>();
        services.AddSingleton<ProgressSink>();
        // Stand-ins (stubs/Platform) for the cloud backup API and Google Drive: folders in the app data.
        services.AddSingleton<Artemis.Shared.Api.IApiBackupService>(_ => new Platform.Cloud.FolderBackupService(Path.Combine(FileSystem.AppDataDirectory, "CloudBackups")));
        services.AddSingleton<Artemis.Shared.Api.IApiGoogleDriveService>(_ => new Platform.Cloud.FolderGoogleDriveService(Path.Combine(FileSystem.AppDataDirectory, "GoogleDrive")));
        services.AddTransient<Services.IBackupDataService, Services.BackupDataService>();
        // Automatic reports from the local sales; their e-mails go to a stand-in (stubs/Platform) that keeps them in a folder.
        services.AddTransient<Artemis.Services.IIntervalReportService, Artemis.Services.IntervalReportService>();
        services.AddTransient<Artemis.Services.IPluReportService, Artemis.Services.PluReportService>();
        services.AddTransient<Artemis.Services.IReportEmailDispatcher, Artemis.Services.ReportEmailDispatcher>();
        services.AddTransient<Artemis.Services.IPaperEmailDispatcher, Artemis.Services.PaperEmailDispatcher>();
        services.AddSingleton<Artemis.Services.IMailSender>(_ => new Platform.Mail.FolderMailSender(Path.Combine(FileSystem.AppDataDirectory, "Mail")));
        // Cloud sync: the REST calls, hybrid orders, job requests by message and the push channel.
        services.AddSingleton<Artemis.Shared.Api.IApiSyncService, Services.ApiSyncService>();
        services.AddTransient<Artemis.Services.IHybridOrdersService, Artemis.Services.HybridOrdersService>();
        services.AddSingleton<Artemis.Services.INotifyService, Services.NotifyService>();
        services.AddSingleton<Services.HybridOrdersPushClient>();
        services.AddTransient<ViewModels.HomePageViewModel>();
        services.AddTransient<Views.HomePage>();

        var app = builder.Build();
        AppServices.ServiceProvider = Services = app.Services;
        return app;
    }
}
