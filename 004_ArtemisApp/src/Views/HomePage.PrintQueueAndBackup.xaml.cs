using Artemis.App.Helpers;
using Artemis.App.Services;
using Artemis.App.ViewModels;
using Artemis.App.Views.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
#if WINDOWS
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinPanel = Microsoft.UI.Xaml.Controls.StackPanel;
using WinGrid = Microsoft.UI.Xaml.Controls.Grid;
#endif

namespace Artemis.App.Views;

public partial class HomePage : BaseContentPage
{
    private HomePageViewModel? _vm => BindingContext as HomePageViewModel;

    /// <summary>Labels and receipts are printed by the Sarah server, so printing needs its address.</summary>
    private bool CanPrint { get; set; }

    private void RefreshPrintButtonState()
    {
        CanPrint = !string.IsNullOrWhiteSpace(Settings.SarahUrlEndpoint);
    }

    /// <summary>Lets the Sarah server test its printers and shows the result.</summary>
    private async Task CheckPrinterStatusAsync()
    {
        string message;
        bool ok;
        try
        {
            var results = await AppServices.GetService<SarahWebApi>().TestDevicesAsync(Settings.SarahUrlEndpoint);
            ok = results.All(r => r.MessageType != System.Diagnostics.TraceEventType.Error);
            message = string.Join(Environment.NewLine, results.Select(r => $"{r.DeviceName}: {r.Message}"));
        }
        catch (Exception ex)
        {
            ok = false;
            message = ex.Message;
        }
        await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert(
            Helpers.Loc.Get(ok ? "HomePrinterOk" : "HomePrinterError"), message, "OK"));
    }

    protected override async Task<HomePageViewModel?> GetViewModel()
        => await Task.FromResult(MauiProgram.Services.GetService<HomePageViewModel>());

    /// <summary>
    /// Tlačidlo „Tlač čakajúcich" v queue-paneli. Volá PrintQueueService
    /// priamo (štitovky print_labels + bločky print_receipts), potom
    /// reálny Head_PingAbilities check a popup s farbou podľa výsledku.
    /// Vizuálne identické s tlačidlom v ProgressPage; pri post-sync flow
    /// v ProgressPage sa neduplikuje — po sync tam pipeline rieši tlač
    /// + statusy sama a tento button je tu len pre manuálnu re-triggru.
    /// </summary>
    private async void OnPrintQueueClicked(object? sender, EventArgs e)
    {
        if (_vm == null) return;
        RefreshPrintButtonState();

        if (CanPrint && _vm.UnprintedCount == 0)
        {
            await Shell.Current.DisplayAlert(
                "Pre tlač máš všetko",
                "Nemáš čakajúce štítky ani pokladničné bločky na tlač.",
                "OK");
            return;
        }

        if (CanPrint)
        {
            await _vm.OpenPrintQueueCommand.ExecuteAsync(null);
            _ = CheckPrinterStatusAsync();
        }

    }

    /// <summary>
    /// Konkurent BackupSection (Nastavenia §B). Tap naviguje
    /// do <see cref="Artemis.App.Views.BackupPage"/>, odkiaľ používateľ
    /// vidí plný zoznam target-ov aj s možnosťou spustiť backup teraz.
    /// </summary>
private async void OnBackupCardTapped(object? sender, EventArgs e)
{
    if (_vm == null) return;
    await _vm.OpenBackupCommand.ExecuteAsync(null);
}
}
