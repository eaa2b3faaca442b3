using Artemis.App.Services;
using Artemis.App.Services.Communication;
using Artemis.App.Services.Navigation;
using Artemis.App.Views.Base;
using Microsoft.Extensions.Logging;

namespace Artemis.App.Views.Setup;

public partial class SetupHomePage : BaseContentPage
{
    public SetupHomePage(
        SarahWebApi sarahWebApi,
        AppDataSyncService appDataSyncService,
        GlobalRuntimeOptions globalRuntimeOptions,
        SarahDevice sarahDevice,
        DeviceManager deviceManager,
        NavigationService navigationService,
        ILogger<SetupHomePage> logger)
    {
        // BindingContext is the page itself, so XAML bindings resolve against this page's
        // properties.
        BindingContext = this;
        InitializeComponent();

        DeviceManager = deviceManager;
        GlobalRuntimeOptions = globalRuntimeOptions;
        AppDataSyncService = appDataSyncService;
        SarahWebApi = sarahWebApi;
        SarahDevice = sarahDevice;
        Logger = logger;
        NavigationService = navigationService;

        // Runs after DeviceManager is assigned above, because it reads DeviceManager.Information;
        // calling it earlier would dereference a null property.
        DisplayVersion();
    }

    internal void SelectRestaurant_Click(object sender, EventArgs e)
    {
        // The returned task is discarded, so navigation failures are not observed here and the
        // handler returns before navigation finishes.
        _ = NavigationService.NavigateTo<SelectRestaurantPage>();
    }

    private void DisplayVersion()
    {
        Version.Text = DeviceManager.Information.AppVersion + " (online)";
    }
}
