/*
 * Shows a snackbar on whatever page is currently displayed, but only if that page derives from
 * BaseContentPage. IsAvailable and ShowSnackbar both look the page up afresh through GetPage on
 * every call. A blank message or a missing page gives false.
 */
namespace Artemis.App.Services;

using System.Diagnostics;
using AsyncAwaitBestPractices;
using Artemis.App.Views.Base;
using Artemis.Services;
using CommunityToolkit.Maui.Alerts;

public class NativeMessageService : INativeMessageService
{
    public bool IsAvailable => GetPage() is not null;

    public bool ShowSnackbar(string message, TraceEventType messageType)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return false;
        }

        var page = GetPage();
        if (page is null)
        {
            return false;
        }

        try
        {
            // True is returned as soon as display starts. Failures during the asynchronous display
            // are only written to Trace and never reach the caller.
            page.ShowSnackbar(message, null, null, default, messageType)
                .SafeFireAndForget(ex => Trace.WriteLine(ex));

            return true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
            return false;
        }
    }

    private static BaseContentPage? GetPage()
    {
        try
        {
            return Shell.Current?.CurrentPage as BaseContentPage
                ?? Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault()?.Page as BaseContentPage;
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
            return null;
        }
    }
}
