/*
 * Checks support reporting from the running app to a server held by SupportFixture, whose received
 * log events the tests read. It covers a trace started and stopped from a page toolbar, a remote
 * trace that ends after its period, sending a day with no files, and logged errors and unhandled
 * exceptions that become report files sent only while SendCrashAutomatic is on. Each error test
 * marks its exception with a fresh Guid to find its own report among others, and sets
 * SendCrashAutomatic back to true at the end.
 */
using System.Runtime.ExceptionServices;
using Artemis.App.Helpers;
using Artemis.App.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Artemis.App.Tests;

/// <summary>
/// Support logs, trace, error and crash reports sent from the running app to the stand-in cloud.
/// </summary>
[Collection("app")]
public class SupportTests(AppFixture app, SupportFixture support) : IClassFixture<SupportFixture>
{
    Artemis.Tests.StandInServer Server => support.Server;

    [Fact]
    public async Task Trace_started_from_the_page_toolbar_is_sent_on_stop_and_its_code_shown()
    {
        await using var screen = await TestScreen.ShowAsync(app);
        var trace = AppServices.ServiceProvider.GetRequiredService<ISupportTraceService>();
        // The toolbar item only appears once the screen has loaded, so the test waits before
        // tapping it.
        Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => screen.Page.ToolbarItems.Any(t => t.Text == "Start trace"))));

        screen.Tap("Start trace");
        // Once started, the toolbar item shows the stop text with the 15-minute period.
        Assert.True(await AppFixture.WaitUntil(() => trace.IsRunning && app.Ui(() => screen.Page.ToolbarItems.Any(t => t.Text == "Stop trace (15 min)"))));
        // This debug line is written while the trace runs and is later expected in the data sent
        // to the server.
        LogTools.LogDebug("test", "debug line for the trace");

        screen.Tap("Stop trace (15 min)");

        // The report code is shown with a button that copies it.
        Assert.True(await AppFixture.WaitUntil(() => screen.Texts().Any(t => t.StartsWith("Trace sent ("))));
        var message = screen.Texts().First(t => t.StartsWith("Trace sent ("));
        // Everything after the last space of the message is taken as the report code.
        var code = message[(message.LastIndexOf(' ') + 1)..];
        screen.Tap("Copy code");
        Assert.Equal(code, await Clipboard.Default.GetTextAsync());

        // The trace file of this run went to the cloud under that code, with the debug line.
        Assert.Contains(Server.LogEvents(), l => l.Message.StartsWith("TRACE " + code) && l.Data.Contains("debug line for the trace"));
        // After the stop, the toolbar offers Start trace again.
        Assert.Contains(app.Ui(() => screen.Page.ToolbarItems.ToList()), t => t.Text == "Start trace");
    }

    [Fact]
    public async Task Remote_trace_stops_by_itself_after_its_period_and_sends_its_files()
    {
        var trace = (SupportTraceService)AppServices.ServiceProvider.GetRequiredService<ISupportTraceService>();

        // A two-second period; the stop is awaited for up to 60 seconds, and its sent data must
        // record a stop by timeout.
        await trace.StartAsync(TimeSpan.FromSeconds(2), "remote trace");
        var result = await trace.WaitForStopAsync().WaitAsync(TimeSpan.FromSeconds(60));

        Assert.False(trace.IsRunning);
        Assert.True(result.IsSuccess);
        Assert.Contains(Server.LogEvents(), l => l.Message.StartsWith("TRACE " + result.Code) && l.Data.Contains("Trace stop (timeout)"));
    }

    [Fact]
    public async Task A_day_without_files_sends_nothing_and_is_no_success()
    {
        // An empty file list: nothing is sent, Total is 0, the day is not marked unavailable, and
        // the usage result is "failed".
        var result = await SupportLogsSender.SendFilesAsync("LOG", SupportLogsFormat.NewReportCode(), Array.Empty<string>(), "2020-01-01");

        Assert.False(result.NotAvailable);
        Assert.Equal(0, result.Total);
        Assert.False(result.IsSuccess);
        Assert.Equal("failed", result.UsageResult);
    }

    [Fact]
    public async Task Logged_errors_are_reported_to_support_only_when_sending_is_allowed()
    {
        var marker = "error for support " + Guid.NewGuid();
        try
        {
            // Not allowed: the pending error is not kept as a report at the app's end.
            Settings.SendCrashAutomatic = false;
            LogTools.Log.LogError(new InvalidOperationException(marker + " off"), "Test failure");
            // Runs the exit step that writes pending errors; with sending off, no err_ file holds
            // the marker.
            ErrorReportSink.Instance.PersistPendingOnExit();
            Assert.DoesNotContain(Directory.GetFiles(CrashReporter.CrashDir, "err_*"), f => File.ReadAllText(f).Contains(marker));

            // Allowed: kept as a report file at the end and sent at the next start.
            Settings.SendCrashAutomatic = true;
            LogTools.Log.LogError(new InvalidOperationException(marker), "Test failure");
            ErrorReportSink.Instance.PersistPendingOnExit();
            // Sends kept reports as the next start would; the server message starts with ERR and
            // ends with the marker, and the file is gone afterwards.
            await CrashReporter.SendPendingAsync();

            Assert.True(await AppFixture.WaitUntil(() => Server.LogEvents().Any(l => l.Message.StartsWith("ERR") && l.Message.EndsWith(marker))));
            Assert.DoesNotContain(Directory.GetFiles(CrashReporter.CrashDir, "err_*"), f => File.ReadAllText(f).Contains(marker));
            // The error logged while sending was off never reaches the server.
            Assert.DoesNotContain(Server.LogEvents(), l => l.Message.Contains(marker + " off"));
        }
        finally
        {
            Settings.SendCrashAutomatic = true;
        }
    }

    [Fact]
    public async Task Unhandled_exception_leaves_a_crash_file_sent_when_crash_sending_is_allowed()
    {
        var marker = "crash " + Guid.NewGuid();
        try
        {
            Settings.SendCrashAutomatic = false;
            // Raises the unhandled-exception path without crashing the test run; a crash_ log file
            // with the marker must exist even while sending is off.
            ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(new InvalidOperationException(marker));

            var crash = Directory.GetFiles(CrashReporter.CrashDir, "crash_*.log").Single(f => File.ReadAllText(f).Contains(marker));
            await CrashReporter.SendPendingAsync();
            // With sending off, SendPendingAsync leaves the crash file in place; once sending is
            // allowed, the file is removed after it is sent.
            Assert.True(File.Exists(crash));

            Settings.SendCrashAutomatic = true;
            await CrashReporter.SendPendingAsync();
            Assert.True(await AppFixture.WaitUntil(() => !File.Exists(crash)));
            Assert.Contains(Server.LogEvents(), l => l.Message.Contains("CRASH") && l.Message.Contains("InvalidOperationException") && l.Data.Contains(marker));
        }
        finally
        {
            Settings.SendCrashAutomatic = true;
        }
    }
}
