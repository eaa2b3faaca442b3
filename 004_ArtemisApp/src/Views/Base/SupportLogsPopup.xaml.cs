/*
 * A popup lets the user pick a day of stored logs, upload that day's log files and read off the
 * report code under which they can be found. The constructor fills the picker from the available
 * days, in the same order as _days, so the picker's index maps straight into that list. Sending
 * runs the upload on a background task and shows progress in the status label. It records the
 * result with the trace and analytics services and then shows a final message. _sending blocks a
 * second send while one is running, and _closed tells a running send that the popup has already
 * been closed.
 */
using System;
using System.Linq;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Artemis.App.Helpers;
using Artemis.App.Services;
using Artemis.Services;

namespace Artemis.App.Views.Base;

/// <summary>
/// Okno "Odoslat logy". Používateľ zvolí deň, odošle logy a
/// odovzdá technikovi vygenerovaný kód hlásenia, pod ktorým sa logy nájdu.
/// </summary>
public partial class SupportLogsPopup : Popup
{
    // Poradie zodpoveda poradiu poloziek v DayPicker.
    private readonly System.Collections.Generic.IReadOnlyList<(DateTime Day, int Count)> _days;
    /// <summary>
    /// Set for the whole send, because the async void click handler could otherwise start a second
    /// upload while the first is still awaiting.
    /// </summary>
    private bool _sending;
    /// <summary>
    /// Set by the close button; the send keeps running after closing and checks this flag once it
    /// finishes.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Null until the first send, so the copy button does nothing before that.
    /// </summary>
    private string _code;

    public SupportLogsPopup()
    {
        InitializeComponent();

        _days = SupportLogsSender.GetAvailableDays();
        DayPicker.ItemsSource = _days.Select(d => string.Format(
            Properties.AppResources.SupportLogsDayItem,
            d.Day.ToString("d. M. yyyy", System.Globalization.CultureInfo.InvariantCulture), d.Count)).ToList();
        // The send handler rejects an index outside _days, so an empty day list makes sending a
        // no-op.
        DayPicker.SelectedIndex = 0;

        // The finally block of the send handler checks this again, so the button can also become
        // disabled later.
        if (!SupportLogsSender.CanSend())
        {
            NotAvailableLabel.IsVisible = true;
            BtnSend.IsEnabled = false;
        }
    }

    /// <summary>Otvori popup – nad aktualnou stranou aplikacie (Shell alebo hlavne okno).</summary>
    public static async Task ShowAsync()
    {
        try
        {
            // Prefers the Shell's current page and falls back to the page of the first window;
            // with neither, the popup is not shown.
            var page = Microsoft.Maui.Controls.Shell.Current?.CurrentPage
                    ?? Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault()?.Page;
            if (page is null)
                return;

            var popup = new SupportLogsPopup();
            // Tapping outside cannot dismiss the popup, so closing always goes through
            // OnCloseClicked, which sets _closed.
            var options = new PopupOptions
            {
                CanBeDismissedByTappingOutsideOfPopup = false,
                Shape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14, StrokeThickness = 0 }
            };
            await page.ShowPopupAsync(popup, options);
        }
        catch (Exception ex)
        {
            // A failure to open is only logged; the caller sees no exception.
            LogTools.LogWarning("SupportLogsPopup", "Okno Odoslat logy sa nepodarilo otvorit: {0}", ex.Message);
        }
    }

    private async void OnSendClicked(object sender, EventArgs e)
    {
        if (_sending)
            return;
        if (DayPicker.SelectedIndex < 0 || DayPicker.SelectedIndex >= _days.Count)
            return;

        // These are set before the first await, so a quick second click already finds _sending
        // true.
        _sending = true;
        BtnSend.IsEnabled = false;
        DayPicker.IsEnabled = false;

        try
        {
            var day = _days[DayPicker.SelectedIndex].Day;

            // Kod hlasenia je znamy hned - ihned ho zobrazime, aby sa dal kedykolvek opisat/skopirovat,
            // aj ked odoslanie zlyha.
            _code = SupportLogsFormat.NewReportCode();
            CodeLabel.Text = _code;
            CodeRow.IsVisible = true;
            // The total is not known before the files are listed, so the first status shows 0 of
            // "…".
            ShowStatus(string.Format(Properties.AppResources.SupportLogsProgress, 0, "…"));

            // Doterajšie logy treba najprv dopisat na disk (inak by chýbali).
            await Task.Run(LogTools.FlushLogs);

            // The files are listed after the flush, so logs that were just written are included.
            var files = SupportLogsSender.GetFilesForDay(day);
            var progress = new Progress<(int sent, int total)>(p =>
                ShowStatus(string.Format(Properties.AppResources.SupportLogsProgress, p.sent, p.total)));

            var code = _code;
            // The Progress object is created on the UI thread, so reports from the background
            // upload update the label there.
            var result = await Task.Run(() => SupportLogsSender.SendFilesAsync(
                "LOG", code, files, day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                progress, CancellationToken.None));

            // Each service lookup is null-conditional; a missing provider or service just skips
            // that step.
            AppServices.ServiceProvider?.GetService<ISupportTraceService>()?.SetLastResult(result);

            var analytics = AppServices.ServiceProvider?.GetService<IAnalyticsService>();
            analytics?.TrackUsage("support.logs_send", new System.Collections.Generic.Dictionary<string, string>
            {
                ["count"] = result.Files.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["result"] = result.UsageResult
            });

            string message;
            // NotAvailable is checked first, so it wins over IsSuccess; every other failure shows
            // the sent/total counts as partial.
            if (result.NotAvailable)
                message = Properties.AppResources.SupportLogsNotAvailable;
            else if (result.IsSuccess)
                message = string.Format(Properties.AppResources.SupportLogsResultOk, result.Sent, result.Total);
            else
                message = string.Format(Properties.AppResources.SupportLogsResultPartial, result.Sent, result.Total);

            ShowStatus(message, result.IsSuccess);

            // Ak pouzivatel popup okno uz zavrel, vysledok ukaze aspon sprava.
            if (_closed)
            {
                // The code goes into the message text, and the severity is Information on success
                // and Warning otherwise.
                SupportTraceService.ShowMessage(Properties.AppResources.SupportLogsCodeLabel + " " + code + " – " + message,
                    result.IsSuccess ? System.Diagnostics.TraceEventType.Information : System.Diagnostics.TraceEventType.Warning, code);
            }
        }
        catch (Exception ex)
        {
            LogTools.LogWarning("SupportLogsPopup", "Odoslanie logov zlyhalo: {0}", ex.Message);
            // An exception shows 0 of "?" in the error color.
            ShowStatus(string.Format(Properties.AppResources.SupportLogsResultPartial, 0, "?"), false);
        }
        finally
        {
            _sending = false;
            // The send button comes back only if CanSend still holds, while the day picker is
            // always re-enabled.
            BtnSend.IsEnabled = SupportLogsSender.CanSend();
            DayPicker.IsEnabled = true;
        }
    }

    // success == true -> zelena, false -> cervena, null -> bez farby (neutralny text)
    private void ShowStatus(string text, bool? success = null)
    {
        StatusLabel.Text = text;
        StatusLabel.IsVisible = true;
        if (success.HasValue)
        {
            var key = success.Value ? "StatusOk" : "StatusError";
            // The color is taken from the app resources "StatusOk"/"StatusError"; if the key is
            // missing or is not a Color, it falls back to Green or Red.
            StatusLabel.TextColor = (Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color color)
                ? color
                : (success.Value ? Colors.Green : Colors.Red);
        }
        else
        {
            // Clears the local color so that the label's style or default color applies again.
            StatusLabel.ClearValue(Label.TextColorProperty);
        }
    }

    private async void OnCopyClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(_code))
            return;
        try
        {
            await Clipboard.Default.SetTextAsync(_code);
            // The button text changes only after the copy succeeds, and it is never set back.
            BtnCopy.Text = Properties.AppResources.SupportLogsCopiedBtn;
        }
        catch (Exception ex)
        {
            LogTools.LogWarning("SupportLogsPopup", "Kopirovanie kodu hlasenia zlyhalo: {0}", ex.Message);
        }
    }

    private async void OnCloseClicked(object sender, EventArgs e)
    {
        // Set before CloseAsync so that a running send sees it even if closing throws.
        _closed = true;
        try
        {
            await CloseAsync();
        }
        catch (Exception ex)
        {
            LogTools.LogWarning("SupportLogsPopup", "Zatvorenie okna Odoslat logy zlyhalo: {0}", ex.Message);
        }
    }
}
