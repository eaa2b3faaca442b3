/*
 * Runs a time-limited diagnostic trace session. Starting it opens trace logging, listens to spans
 * from the "Artemis" and "System.Net.Http" sources, hooks first-chance exceptions and starts a
 * one-second timer. The timer raises Tick until the end time passes and then stops the run.
 * Stopping detaches everything, closes trace logging, collects this run's trace files plus
 * ordinary logs written since the start, and sends them under a fresh report code. _running,
 * _stopping, the end time and the per-run completion source change under _sync; callers can await
 * WaitForStopAsync for the send result, and StateChanged fires around each transition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Artemis;
using Artemis.App.Helpers;
using Artemis.App.Services;
using Artemis.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Serilog.Events;

namespace Artemis.App.Services;

internal sealed class SupportTraceService : ISupportTraceService, IDisposable
{
    /// <summary>
    /// Length of a local run; remote starts pass their own duration.
    /// </summary>
    public static readonly TimeSpan MaxDuration = TimeSpan.FromMinutes(15);

    /// <summary>Limit first-chance vynimiek za sekundu na jednu signaturu.</summary>
    private const int FirstChancePerSecond = 3;

    private readonly IAnalyticsService _analytics;
    private readonly object _sync = new();
    /// <summary>
    /// Keys are exception signatures, so each distinct signature passes at most
    /// FirstChancePerSecond times per one-second window, with at most 500 keys configured; the
    /// instance is shared by every thread that raises exceptions.
    /// </summary>
    private readonly PerKeyRateLimiter _firstChanceLimiter = new(FirstChancePerSecond, TimeSpan.FromSeconds(1), maxKeys: 500);

    /// <summary>
    /// Per-thread re-entry guard, so an exception thrown while logging a first-chance exception
    /// does not re-enter the handler on the same thread and recurse.
    /// </summary>
    [ThreadStatic]
    private static bool _inFirstChance;

    private bool _running;
    /// <summary>
    /// True from the moment a stop claims the run until its send finishes; while set, starts and
    /// further stops are ignored.
    /// </summary>
    private bool _stopping;
    private DateTime _startedAt;
    private DateTime _endsAt;
    private Timer? _tickTimer;
    private ActivityListener? _listener;
    private SupportLogsSendResult? _lastResult;
    /// <summary>
    /// Remote runs are never reported to analytics, neither at start nor at stop.
    /// </summary>
    private bool _remoteRun;
    /// <summary>
    /// Created per run and completed with the send result (null on failure) when that run stops.
    /// </summary>
    private TaskCompletionSource<SupportLogsSendResult?>? _runCompletion;

    public SupportTraceService(IAnalyticsService analytics)
    {
        _analytics = analytics;
    }

    public bool IsAvailable
    {
        get
        {
            // Any exception while reading the setting counts as unavailable.
            try { return Artemis.App.Settings.DebugMode; }
            catch { return false; }
        }
    }

    public bool IsRunning => _running;

    public TimeSpan Remaining
    {
        get
        {
            if (!_running)
                return TimeSpan.Zero;
            // Uses local time, the same clock as _endsAt; the value clamps to zero in the moments
            // between passing the end and the timer stopping the run.
            var left = _endsAt - DateTime.Now;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }

    public SupportLogsSendResult? LastResult => _lastResult;

    public event EventHandler? StateChanged;
    public event EventHandler? Tick;

    /// <summary>
    /// _running is read without the lock, but StartCoreAsync and StopCoreAsync both recheck it
    /// under _sync.
    /// </summary>
    public Task ToggleAsync() => _running ? StopAsync() : StartAsync();

    public Task StartAsync()
    {
        return StartCoreAsync(MaxDuration, remote: false, startMessage: null);
    }

    public Task StartAsync(TimeSpan duration, string startMessage)
    {
        return StartCoreAsync(duration, remote: true, startMessage);
    }

    public Task<SupportLogsSendResult?> WaitForStopAsync()
    {
        // With no run in progress the task completes at once with null; because a stop nulls
        // _runCompletion before sending, a caller arriving during the send also gets null
        // immediately.
        lock (_sync)
            return _runCompletion?.Task ?? Task.FromResult<SupportLogsSendResult?>(null);
    }

    private Task StartCoreAsync(TimeSpan duration, bool remote, string? startMessage)
    {
        var extendRun = false;
        lock (_sync)
        {
            // A start that arrives while a stop is still sending is ignored.
            if (_stopping)
                return Task.CompletedTask;
            if (_running)
            {
                // A local start on a running session does nothing; a remote one only moves the end
                // time later. With an end at 10:15, a remote 5-minute start at 10:12 gives 10:17,
                // while a 1-minute one gives 10:13 and keeps 10:15.
                if (!remote)
                    return Task.CompletedTask;

                var extended = DateTime.Now + duration;
                if (extended > _endsAt)
                    _endsAt = extended;
                extendRun = true;
            }
            else
            {
                _startedAt = DateTime.Now;
                _endsAt = _startedAt + duration;
                _remoteRun = remote;
                // Continuations run asynchronously, so awaiters of WaitForStopAsync do not run
                // inline inside StopCoreAsync's finally block.
                _runCompletion = new TaskCompletionSource<SupportLogsSendResult?>(TaskCreationOptions.RunContinuationsAsynchronously);
                // CollectFiles later formats this same _startedAt as yyyyMMdd_HHmmss to pick this
                // run's trace files.
                LogTools.BeginTraceLogging(_startedAt);
                _listener = CreateListener();
                ActivitySource.AddActivityListener(_listener);
                AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
                // First tick after one second, then every second, on a thread-pool thread.
                _tickTimer = new Timer(_ =>
                {
                    OnTick();
                }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                // Set only after all hooks are attached.
                _running = true;
            }
        }

        // Logging, analytics and UI messages run outside the lock.
        if (extendRun)
        {
            LogTools.LogWarning("SupportTraceService", "Trace predlzeny prikazom z webu do {0}", _endsAt.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
        }
        else
        {
            // Minutes are rounded up, so 90 seconds is logged as 2 min.
            LogTools.LogWarning("SupportTraceService", "Trace spusteny na {0} min{1}", (int)Math.Ceiling(duration.TotalMinutes), remote ? " (prikaz z webu)" : string.Empty);

            TraceFileSink.Instance.WriteTraceOnly(LogEventLevel.Information, "Trace start {Version} {Platform} {Origin}", SupportLogsSender.AppVersion(), DeviceInfo.Current.Platform.ToString(), remote ? "remote" : "local");

            if (!remote)
                _analytics?.TrackUsage("support.trace", "kind", "start");
        }
        RaiseStateChanged();
        // Shown for an extension too; without startMessage the default resource text is used.
        ShowMessage(startMessage ?? Properties.AppResources.SupportTraceStarted, TraceEventType.Information, null);
        return Task.CompletedTask;
    }

    public Task<SupportLogsSendResult?> StopAsync()
    {
        return StopCoreAsync(timeout: false);
    }

    public void SetLastResult(SupportLogsSendResult? result)
    {
        _lastResult = result;
        RaiseStateChanged();
    }

    private void OnTick()
    {
        // Exceptions from Tick handlers are swallowed so the timer keeps firing.
        try
        {
            if (!_running)
                return;
            if (DateTime.Now >= _endsAt)
            {
                // Not awaited; if another stop already claimed the run, StopCoreAsync returns null
                // at once.
                _ = StopCoreAsync(timeout: true);
                return;
            }
            Tick?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
        }
    }

    private async Task<SupportLogsSendResult?> StopCoreAsync(bool timeout)
    {
        DateTime startedAt;
        bool remoteRun;
        TaskCompletionSource<SupportLogsSendResult?>? completion;
        lock (_sync)
        {
            // Only the first caller of a run gets past this check.
            if (!_running || _stopping)
                return null;
            _stopping = true;
            _running = false;
            // Run data is copied to locals because the fields may be reused by a new run once
            // _stopping clears.
            startedAt = _startedAt;
            remoteRun = _remoteRun;
            completion = _runCompletion;
            _runCompletion = null;
            _tickTimer?.Dispose();
            _tickTimer = null;
            // Hooks are detached inside the lock, so no span or exception writes follow once
            // _running is false.
            AppDomain.CurrentDomain.FirstChanceException -= OnFirstChanceException;
            _listener?.Dispose();
            _listener = null;
        }

        // Listeners now see IsRunning false while the send is still in progress.
        RaiseStateChanged();

        SupportLogsSendResult? result = null;
        try
        {
            // Moves file collection and the upload off the caller's thread, which may be the UI
            // thread via ToggleAsync.
            result = await Task.Run(async () =>
            {
                LogTools.LogWarning("SupportTraceService", timeout ? "Trace ukonceny po case" : "Trace ukonceny");
                TraceFileSink.Instance.WriteTraceOnly(LogEventLevel.Information, "Trace stop ({Reason})", timeout ? "timeout" : "stop");
                // Trace logging is ended after the stop line is written and before the files are
                // collected.
                LogTools.EndTraceLogging();

                var files = CollectFiles(startedAt);
                var code = SupportLogsFormat.NewReportCode();
                return await SupportLogsSender.SendFilesAsync("TRACE", code, files, startedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)).ConfigureAwait(false);
            }).ConfigureAwait(false);

            _lastResult = result;
            // The file count is sent as "0" when the result is NotAvailable.
            if (!remoteRun)
                _analytics?.TrackUsage("support.trace", new Dictionary<string, string> { ["kind"] = timeout ? "timeout" : "stop", ["count"] = result.NotAvailable ? "0" : result.Files.ToString(CultureInfo.InvariantCulture) });
            ShowResult(result);
        }
        catch (Exception ex)
        {
            // Ends trace logging here as well because the failure may have come before the call
            // inside Task.Run.
            LogTools.EndTraceLogging();
            LogTools.LogWarning("SupportTraceService", "Ukoncenie Trace zlyhalo: {0}", ex.Message);
        }
        finally
        {
            // _stopping is cleared before the completion is set, so a new run can start as soon as
            // awaiters resume; result is still null if the send threw.
            lock (_sync)
                _stopping = false;
            completion?.TrySetResult(result);
            RaiseStateChanged();
        }

        return result;
    }

    /// <summary>Trace subory z tohto behu a bezne logy zapisane od startu trace.</summary>
    private static IReadOnlyList<string> CollectFiles(DateTime startedAt)
    {
        try
        {
            var stamp = startedAt.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            // Two seconds of slack before the start so logs written just before the trace began
            // are included.
            var since = startedAt.AddSeconds(-2);
            var dir = LogTools.LogDir;
            // Keeps trace files whose name contains this run's stamp, plus non-trace files written
            // since the slack point that are either the raw log file or named log_* with a
            // parseable day; the names are ordered by OrderFilesForSend and returned as full
            // paths. Any I/O error yields an empty list.
            return SupportLogsFormat.OrderFilesForSend(Directory.EnumerateFiles(dir, "*.log").Select(p => new FileInfo(p)).Where(f => (SupportLogsFormat.IsTraceFile(f.Name) && f.Name.Contains(stamp, StringComparison.Ordinal)) || ((f.Name.StartsWith("log_", StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, LogTools.RawLogFileName, StringComparison.OrdinalIgnoreCase)) && !SupportLogsFormat.IsTraceFile(f.Name) && f.LastWriteTime >= since && (SupportLogsFormat.TryParseLogFileDay(f.Name) != null || string.Equals(f.Name, LogTools.RawLogFileName, StringComparison.OrdinalIgnoreCase)))).Select(f => f.Name)).Select(n => Path.Combine(dir, n)).ToList();
        }
        catch (Exception)
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>Spany zo zdrojov Artemis a System.Net.Http do trace. AllData je schvalne.</summary>
    private static ActivityListener CreateListener()
    {
        // AllData makes every activity from the chosen sources be created and recorded with its
        // tags.
        return new ActivityListener
        {
            ShouldListenTo = ShouldListenToSource,
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData, ActivityStarted = activity => {
                // Span starts are logged only for the "Artemis" source; HTTP activities are logged
                // once, on stop.
                try { if (activity?.Source?.Name == "Artemis") TraceFileSink.Instance.WriteTraceOnly(LogEventLevel.Debug, "SPAN start {Span}", activity.OperationName); } catch { /* trace nikdy nerozbije appku */ } }, ActivityStopped = activity =>
            {
                try
                {
                    if (activity?.Source == null)
                        return;

                    if (activity.Source.Name == "System.Net.Http")
                    {
                        // One line per HTTP request, with method, URL without query, status, error
                        // type and duration in whole milliseconds; missing tags become empty text.
                        TraceFileSink.Instance.WriteTraceOnly(LogEventLevel.Debug, "HTTP {Method} {Url} -> {Status} {Error} {Ms} ms", activity.GetTagItem("http.request.method") ?? string.Empty, StripQuery(activity.GetTagItem("url.full") as string), activity.GetTagItem("http.response.status_code") ?? string.Empty, activity.GetTagItem("error.type") ?? string.Empty, (long)activity.Duration.TotalMilliseconds);
                        return;
                    }

                    // Every other span is logged with all its tags as key=value pairs.
                    var tags = string.Join(", ", activity.TagObjects.Select(t => $"{t.Key}={t.Value}"));
                    TraceFileSink.Instance.WriteTraceOnly(LogEventLevel.Debug, "SPAN end {Span} {Ms} ms {Status} {Tags}", activity.OperationName, (long)activity.Duration.TotalMilliseconds, activity.Status.ToString(), tags);
                }
                catch (Exception)
                {
                }
            },
        };
    }

    private static bool ShouldListenToSource(ActivitySource source)
    {
        try
        {
            var name = source?.Name;
            // A null source gives a null name and is not listened to.
            return name == "Artemis" || name == "System.Net.Http";
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Do suboru ide len cesta, bez query a fragmentu.</summary>
    private static string StripQuery(string? url)
    {
        if (string.IsNullOrEmpty(url))
            return string.Empty;
        // For "/a/b?x=1#f" the first cut character is '?' at index 4, so "/a/b" is kept.
        var cut = url.IndexOfAny(new[] { '?', '#' });
        return cut < 0 ? url : url[..cut];
    }

    /// <summary>Zapise first-chance vynimku do trace, obmedzene podla signatury (typ + prvy ramec).</summary>
    private void OnFirstChanceException(object? sender, FirstChanceExceptionEventArgs e)
    {
        if (_inFirstChance)
            return;

        _inFirstChance = true;
        try
        {
            var exception = e.Exception;
            var type = exception.GetType().FullName ?? exception.GetType().Name;
            var frames = SupportLogsFormat.FirstFrames(exception.StackTrace, 3);
            // The key joins the full type name with the first stack frame; exceptions with no
            // frames share one key per type.
            var signature = type + "|" + (frames.Count > 0 ? frames[0] : string.Empty);
            // Exceptions over the per-signature limit are dropped silently.
            if (!_firstChanceLimiter.TryAcquire(signature, DateTime.UtcNow))
                return;

            TraceFileSink.Instance.WriteTraceOnly(LogEventLevel.Debug, "FIRST-CHANCE {Type}: {Message} @ {Frames}", type, SupportLogsFormat.SingleLine(exception.Message), string.Join(" <- ", frames));
        }
        catch (Exception)
        {
        }
        finally
        {
            _inFirstChance = false;
        }
    }

    private void RaiseStateChanged()
    {
        // Exceptions from subscribers are swallowed so state changes always complete.
        try { StateChanged?.Invoke(this, EventArgs.Empty); }
        catch (Exception) { }
    }

    private void ShowResult(SupportLogsSendResult result)
    {
        if (result.NotAvailable)
        {
            ShowMessage(Properties.AppResources.SupportTraceNotSent, TraceEventType.Warning, null);
            return;
        }
        // The resource text gets code, sent and total as format arguments 0, 1 and 2; only this
        // path offers the code to copy.
        ShowMessage(string.Format(result.IsSuccess ? Properties.AppResources.SupportTraceSent : Properties.AppResources.SupportTraceSendFailed, result.Code, result.Sent, result.Total), result.IsSuccess ? TraceEventType.Information : TraceEventType.Warning, result.Code);
    }

    internal static void ShowMessage(string message, TraceEventType type, string? codeToCopy)
    {
        // Queued to the main thread and not awaited, so callers on any thread return at once.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                // Uses the Shell's current page, else the first window's page; when neither is a
                // BaseContentPage the message is dropped.
                var page = Microsoft.Maui.Controls.Shell.Current?.CurrentPage as Artemis.App.Views.Base.BaseContentPage
                           ?? (Microsoft.Maui.Controls.Application.Current?.Windows
                                .FirstOrDefault()
                                ?.Page as Artemis.App.Views.Base.BaseContentPage);
                if (page == null)
                    return;

                var args = new BaseViewModel.DisplayMessageArgs
                {
                    Message = message,
                    MessageType = type,
                    Timeout = TimeSpan.FromSeconds(codeToCopy == null ? 5 : 20)
                };
                if (!string.IsNullOrEmpty(codeToCopy))
                {
                    args.ActionButtonTitle = Properties.AppResources.SupportLogsCopyBtn;
                    args.ActionButtonAction = () =>
                    {
                        _ = Clipboard.Default.SetTextAsync(codeToCopy);
                    };
                }
                page.DisplayMessage(null, args);
            }
            catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Releases only the timer and listener; the exception hook and trace logging are detached only
    /// by StopCoreAsync.
    /// </summary>
    public void Dispose()
    {
        _tickTimer?.Dispose();
        _listener?.Dispose();
    }
}
