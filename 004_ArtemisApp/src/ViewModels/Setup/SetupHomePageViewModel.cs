/*
 * Drives the setup home page. The Sarah endpoint and the LAN discovery switch read and write
 * Settings directly. Discovery results arrive through ServersChanged and become LanServers rows,
 * each with its own command that tests the devices at that server's URL, while TestDevices does
 * the same for the typed endpoint. Test results fill DeviceTests, followed by a one-line summary.
 * DeleteTenantDb removes the active tenant after confirmation and closes the app, and IsBusy is
 * shared by device tests and deletion.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.Services;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Artemis.App.ViewModels.Setup;

/// <summary>
/// The setup home: the Sarah server (set by hand or found on the LAN) and the tests of its devices,
/// the data and log folders, and deleting the active tenant.
/// </summary>
public partial class SetupHomePageViewModel : BaseViewModel
{
    private readonly ISarahLanDiscovery _lanDiscovery;
    private readonly SarahWebApi _sarahWebApi;
    private readonly ILocalTenantInitializer _tenantInitializer;

    public SetupHomePageViewModel(ISarahLanDiscovery lanDiscovery, SarahWebApi sarahWebApi, ILocalTenantInitializer tenantInitializer)
    {
        _lanDiscovery = lanDiscovery;
        _sarahWebApi = sarahWebApi;
        _tenantInitializer = tenantInitializer;
        Title = AppResources.TitleSetupHome;
        // The handler is posted to the main thread because ShowLanServers changes bound
        // collections and properties.
        _lanDiscovery.ServersChanged += () => MainThread.BeginInvokeOnMainThread(ShowLanServers);
        // Shows the servers already known at construction.
        ShowLanServers();
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public string LogFolderPath => LogTools.LogDir;
    /// <summary>
    /// Checked on every read; nothing raises a change notice for it.
    /// </summary>
    public bool ShowOpenLogFolder => Directory.Exists(LogFolderPath);

    public string SarahUrlEndpoint
    {
        get => Settings.SarahUrlEndpoint;
        set
        {
            // Trimmed and saved at once; null is stored as an empty string.
            Settings.SarahUrlEndpoint = value?.Trim() ?? string.Empty;
            OnPropertyChanged();
        }
    }

    /// <summary>Turning it on asks for the network permission first, then searches the LAN.</summary>
    public bool IsLanDiscoveryMode
    {
        get => Settings.SarahLanDiscovery;
        set
        {
            // Only a real change starts the switch; the value is stored later by
            // ChangeLanDiscoveryModeAsync, after the permission check.
            if (value != Settings.SarahLanDiscovery)
                _ = ChangeLanDiscoveryModeAsync(value);
        }
    }

    private string _lanDiscoveryStatus = string.Empty;
    public string LanDiscoveryStatus
    {
        get => _lanDiscoveryStatus;
        set => SetProperty(ref _lanDiscoveryStatus, value);
    }

    public ObservableCollection<SarahLanServerRow> LanServers { get; } = new();

    private string _deviceTestsServer = string.Empty;
    public string DeviceTestsServer
    {
        get => _deviceTestsServer;
        set => SetProperty(ref _deviceTestsServer, value);
    }

    private string _deviceTestsResult = string.Empty;
    public string DeviceTestsResult
    {
        get => _deviceTestsResult;
        set => SetProperty(ref _deviceTestsResult, value);
    }

    public ObservableCollection<DeviceTestItemRow> DeviceTests { get; } = new();

    private async Task ChangeLanDiscoveryModeAsync(bool on)
    {
        // Permission is asked for only when turning discovery on; turning it off goes straight
        // through.
        if (on && !await LanDiscoveryPermissions.EnsureNearbyWifiAsync())
        {
            LanDiscoveryStatus = AppResources.SetupSarahLanDiscoveryPermissionMsg;
            // The setting stays off, and the change notice makes a bound switch read it back and
            // flip off again.
            OnPropertyChanged(nameof(IsLanDiscoveryMode));
            return;
        }

        Settings.SarahLanDiscovery = on;
        OnPropertyChanged(nameof(IsLanDiscoveryMode));
        LanDiscoveryStatus = on ? AppResources.SetupSarahLanDiscoverySearching : string.Empty;
        try
        {
            // Errors are shown as the status; the new setting stays saved.
            await _lanDiscovery.ApplyModeChangeAsync();
        }
        catch (Exception ex)
        {
            App.Log?.LogError(ex, "Sarah LAN discovery fail.");
            LanDiscoveryStatus = ex.Message;
        }
    }

    /// <summary>
    /// Rebuilds the rows only when what they show changed (their signatures differ), so a search
    /// that found the same servers leaves the list alone.
    /// </summary>
    private void ShowLanServers()
    {
        // Each row's command captures its own server URL.
        var rows = _lanDiscovery.Servers
            .Select(server => new SarahLanServerRow(server, new AsyncRelayCommand(() => RunDeviceTestsAsync(server.Url))))
            .ToList();
        // Example: with discovery on, three servers give the Found text with 3, even when the rows
        // below stay as they are.
        if (IsLanDiscoveryMode)
            LanDiscoveryStatus = string.Format(AppResources.SetupSarahLanDiscoveryFound, rows.Count);
        // Compared in order, so the same servers in a new order rebuild the list.
        if (rows.Select(r => r.Signature).SequenceEqual(LanServers.Select(r => r.Signature)))
            return;
        LanServers.Clear();
        foreach (var row in rows)
            LanServers.Add(row);
    }

    [RelayCommand]
    private void RefreshLanServers()
    {
        if (IsLanDiscoveryMode)
            LanDiscoveryStatus = AppResources.SetupSarahLanDiscoverySearching;
        // This only asks for a refresh; the searching text stays until ShowLanServers next runs.
        Sarah.GlobalSarah.RequestLanDiscoveryRefresh();
    }

    /// <summary>
    /// Uses the endpoint saved in Settings.
    /// </summary>
    [RelayCommand]
    private Task TestDevices() => RunDeviceTestsAsync(SarahUrlEndpoint);

    /// <summary>Lets the Sarah server at <paramref name="url"/> test its devices and lists the results.</summary>
    private async Task RunDeviceTestsAsync(string url)
    {
        // Cleared first, so a blank URL leaves no rows, only the no-URL message.
        DeviceTests.Clear();
        if (string.IsNullOrWhiteSpace(url))
        {
            DeviceTestsServer = string.Empty;
            DeviceTestsResult = AppResources.SetupTestDevicesNoUrl;
            return;
        }

        DeviceTestsServer = string.Format(AppResources.SetupTestDevicesServerTitle, url);
        DeviceTestsResult = string.Empty;
        IsBusy = true;
        try
        {
            foreach (var item in await _sarahWebApi.TestDevicesAsync(url))
                DeviceTests.Add(new DeviceTestItemRow(item));
        }
        catch (Exception ex)
        {
            App.Log?.LogWarning(ex, "Sarah device test fail ({Url}).", url);
            // A failed call becomes one error row named after the URL, so the summary reads
            // failed.
            DeviceTests.Add(new DeviceTestItemRow(new DeviceTestItem { DeviceName = url, Message = ex.Message, MessageType = TraceEventType.Error }));
        }
        finally
        {
            IsBusy = false;
        }

        // Any row with IsError gives the failed text; an empty result with no exception gives the
        // OK text.
        DeviceTestsResult = DeviceTests.Any(r => r.IsError) ? AppResources.SetupTestDevicesResultFailed : AppResources.SetupTestDevicesResultOk;
    }

    [RelayCommand]
    private async Task OpenDataFolder() => await Launcher.Default.OpenAsync(new Uri(FileSystem.AppDataDirectory));

    [RelayCommand]
    private async Task OpenLogFolder() => await Launcher.Default.OpenAsync(new Uri(LogFolderPath));

    /// <summary>
    /// Deletes the active tenant (its database and profile) once the user confirms, then closes the
    /// app, which has no data left to work with.
    /// </summary>
    [RelayCommand]
    private async Task DeleteTenantDb()
    {
        // With no active tenant, the user only gets a notice.
        var tenant = TenantContext?.ActiveTenant;
        if (tenant == null)
        {
            await Shell.Current.DisplayAlert(AppResources.SetupDeleteTenantTitle, AppResources.SetupDeleteTenantNoActive, AppResources.DialogOK);
            return;
        }

        if (!await Shell.Current.DisplayAlert(
                AppResources.SetupDeleteTenantTitle,
                string.Format(AppResources.SetupDeleteTenantConfirm, tenant.DisplayName),
                AppResources.SetupDeleteTenantConfirmBtn,
                AppResources.Cancel))
        {
            return;
        }

        try
        {
            IsBusy = true;
            await _tenantInitializer.DeleteTenantAsync(tenant.TenantId);
        }
        catch (Exception ex)
        {
            App.Log?.LogError(ex, "Delete tenant fail.");
            await Shell.Current.DisplayAlert(AppResources.DialogErrorTitle, ex.Message, AppResources.DialogOK);
            // IsBusy stays set while the error dialog is open, since finally runs only when this
            // return leaves the catch; the app stays open.
            return;
        }
        finally
        {
            IsBusy = false;
        }

        await Shell.Current.DisplayAlert(AppResources.SetupDeleteTenantTitle, AppResources.SetupDeleteTenantDoneCloseMsg, AppResources.DialogOK);
        // Closing waits until the done dialog is dismissed.
        App.CloseApp();
    }
}
