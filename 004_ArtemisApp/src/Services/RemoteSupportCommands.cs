/*
 * Runs remote support commands that arrive in sync responses and tracks the status of the most
 * recent one. Handle validates the argument, drops repeats of the same command text within ten
 * seconds and publishes a running status (Result 0). It then runs the backup, log upload or trace
 * on a background task, and Complete turns the outcome into Result 1 (ok) or 2 (error). Publish
 * keeps that status in memory under _sync, saves it as JSON in Settings, raises Changed and
 * reports it at once. A backup waits on a TaskCompletionSource keyed by run id, which the job
 * completes through CompleteBackupRun.
 */
namespace Artemis.App.Services;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.ModelsMessages;
using Artemis.App.Properties;
using Artemis.Services;
using Artemis.Shared.Data;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

/// <summary>
/// Vzdialené support prikazy: "backup" (zálohovať dáta), "logs:RRRR-mm-dd" (odoslať logy toho dňa)
/// a "trace:N" (zapnúť trace logovanie na N minút).
///
/// Výsledok každého príkazu sa uloží do Settings.SupportLastRemoteCommandJson.
/// </summary>
internal static class RemoteSupportCommands
{
    /// <summary>
    /// Repeats are matched on the trimmed command text, ignoring case. For example, "trace:15" at 0
    /// s and "TRACE:15" at 4 s give one run, while a repeat at 12 s runs again.
    /// </summary>
    private static readonly TimeSpan DuplicateWindow = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan BackupTimeout = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Guards _lastReceivedUtc, _current and _loaded. _backupRuns is a concurrent dictionary and
    /// needs no lock.
    /// </summary>
    private static readonly object _sync = new();
    private static readonly Dictionary<string, DateTime> _lastReceivedUtc = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds pending remote backups by run id. An entry exists only while RunBackupAsync is
    /// waiting.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TaskCompletionSource<Exception?>> _backupRuns = new();
    private static SyncRemoteCommandStatus? _current;
    private static bool _loaded;

    public static event EventHandler? Changed;

    /// <summary>Posledný známy stav príkazu (načítaný zo Settings, starý "running" po reštarte = prerušený).</summary>
    public static SyncRemoteCommandStatus? Current
    {
        get
        {
            lock (_sync)
            {
                // The first read loads the saved status, which may rewrite a stale running status
                // as interrupted. Publish sets _loaded too, so a status published before any read
                // is not replaced by the saved one.
                if (!_loaded)
                {
                    _loaded = true;
                    _current = Load();
                }
                return _current;
            }
        }
    }

    public static bool IsSupportKind(string? kind)
        => string.Equals(kind, "backup", StringComparison.OrdinalIgnoreCase)
            || string.Equals(kind, "logs", StringComparison.OrdinalIgnoreCase)
            || string.Equals(kind, "trace", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Spracuje jeden príkaz prijatý v sync odpovedi; samotné vykonanie beží na pozadí.
    /// </summary>
    public static void Handle(string? what, string? kind, string? arg, ILogger logger)
    {
        // Any exception here, including a null what failing at Trim, is only logged and the
        // command is dropped.
        try
        {
            var normalized = what!.Trim();

            DateTime? logsDay = null;
            // Arguments are validated before the duplicate check, so an invalid command is
            // rejected without recording its receipt time.
            if (string.Equals(kind, "logs", StringComparison.OrdinalIgnoreCase)
                && !SyncRemoteCommand.TryGetLogsDate(arg, out logsDay))
            {
                logger.LogWarning("Vzdialeny prikaz: neplatny den v {What} - ignorujem", normalized);
                return;
            }

            var traceMinutes = 0;
            if (string.Equals(kind, "trace", StringComparison.OrdinalIgnoreCase)
                && !SyncRemoteCommand.TryGetTraceMinutes(arg, out traceMinutes))
            {
                logger.LogWarning("Vzdialeny prikaz: neplatny pocet minut v {What} - ignorujem", normalized);
                return;
            }

            lock (_sync)
            {
                var now = DateTime.UtcNow;
                if (_lastReceivedUtc.TryGetValue(normalized, out var last) && now - last < DuplicateWindow)
                {
                    logger.LogInformation("Vzdialeny prikaz: {What} zopakovany do {Seconds} s - ignorujem", normalized, (int)DuplicateWindow.TotalSeconds);
                    return;
                }
                _lastReceivedUtc[normalized] = now;
            }

            // Result 0 marks the command as running until Complete replaces it.
            var status = new SyncRemoteCommandStatus
            {
                What = normalized,
                ReceivedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                Result = 0
            };
            logger.LogWarning("Vzdialeny prikaz prijaty: {What}", normalized);
            // Publishing before the background run makes the running state visible and replaces
            // any earlier status. An older command that is still running will therefore have its
            // result dropped in Complete.
            Publish(status);

            // Vykonávanie je asynchrónne – sync sa nesmie čakať na odoslanie logov
            // (~to trvá desiatky sekúnd) ani na zálohu (až 30 min).
            _ = Task.Run(async () =>
            {
                string? code = null;
                string? error = null;
                bool ok = false;

                try
                {
                    // The final branch runs trace; traceMinutes was checked above when kind is
                    // trace.
                    if (string.Equals(kind, "backup", StringComparison.OrdinalIgnoreCase))
                    {
                        (ok, error) = await RunBackupAsync().ConfigureAwait(false);
                    }
                    else if (string.Equals(kind, "logs", StringComparison.OrdinalIgnoreCase))
                    {
                        (ok, code, error) = await RunLogsAsync(logsDay ?? DateTime.Today).ConfigureAwait(false);
                    }
                    else
                    {
                        (ok, code, error) = await RunTraceAsync(traceMinutes).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any runner becomes a failed outcome with a short error
                    // text.
                    ok = false;
                    error = ShortError(ex);
                }

                logger.LogWarning("Vzdialeny prikaz {What} dokonceny: {Result} {Code} {Error}",
                    normalized, ok ? "ok" : "error", code ?? string.Empty, error ?? string.Empty);
                Complete(status, ok, code, error);
            });
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Vzdialeny prikaz {What} sa nepodarilo spracovat", what);
        }
    }

    private static async Task<(bool ok, string? error)> RunBackupAsync()
    {
        // Backup needs a running scheduler with the backup job registered. Otherwise it fails
        // without triggering anything.
        var scheduler = App.Services.GetScheduler();
        var available = App.Services.GetJobsDetailState("backup")
            .Any(j => BackupCloudDataJob.JobKey.Equals(j.JobKey));
        if (scheduler == null || !available)
        {
            return (false, "Služba úloh na zariadení nebeží");
        }

        SupportTraceService.ShowMessage(AppResources.SupportRemoteBackupStarted, System.Diagnostics.TraceEventType.Information, null);

        // The run id goes to the job in its data map, and the job reports back through
        // CompleteBackupRun with the same id.
        var runId = Guid.NewGuid().ToString("N");
        // Continuations run asynchronously, so the job thread completing the source does not
        // execute the rest of this method inline.
        var tcs = new TaskCompletionSource<Exception?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _backupRuns[runId] = tcs;

        // Beh sa môže preskočiť veto podmienkou (bez internetu) – vtedy cakajúci
        // nemá cakať. The messenger keeps recipients weakly: the wait's own source, held in
        // _backupRuns while it is waited for, is the recipient, so a collection can't drop it.
        var vetoRecipient = tcs;
        WeakReferenceMessenger.Default.Register<JobVetoedMessage>(vetoRecipient, (_, m) =>
        {
            // A veto of the backup job completes the wait with an error straight away instead of
            // waiting out the timeout.
            if (BackupCloudDataJob.JobKey.Equals(m.JobDetail.Key))
            {
                tcs.TrySetResult(new InvalidOperationException("Zariadenie je bez internetu"));
            }
        });

        try
        {
            await scheduler.TriggerJob(BackupCloudDataJob.JobKey,
                new JobDataMap
                {
                    { BackupCloudDataJob.ForceIncludeLogsKey, true },
                    { BackupCloudDataJob.RemoteRunIdKey, runId }
                }).ConfigureAwait(false);

            // Waits at most BackupTimeout. On timeout the job may still be running, but this
            // command reports failure.
            var done = await Task.WhenAny(tcs.Task, Task.Delay(BackupTimeout)).ConfigureAwait(false);
            if (done != tcs.Task)
            {
                return (false, "Záloha nedobehla do 30 min");
            }

            var error = await tcs.Task.ConfigureAwait(false);
            // A null result from the job means success; an exception becomes the short error text.
            return error == null ? (true, null) : (false, ShortError(error));
        }
        finally
        {
            // Removing the registration and the run id leaves a late report or veto for this run
            // with no waiter to complete.
            WeakReferenceMessenger.Default.UnregisterAll(vetoRecipient);
            _backupRuns.TryRemove(runId, out _);
        }
    }

    /// <summary>Job zálohy hlási svoj výsledok (uspech = null, chyba = výnimka).</summary>
    public static void CompleteBackupRun(string? runId, Exception? error)
    {
        // Runs without a run id and unknown ids are ignored. TrySetResult makes a second report
        // for the same run a no-op.
        if (string.IsNullOrEmpty(runId))
        {
            return;
        }
        if (_backupRuns.TryGetValue(runId, out var tcs))
        {
            tcs.TrySetResult(error);
        }
    }

    private static async Task<(bool ok, string? code, string? error)> RunLogsAsync(DateTime day)
    {
        LogTools.FlushLogs();
        var files = SupportLogsSender.GetFilesForDay(day);
        var code = SupportLogsFormat.NewReportCode();
        // The day is formatted with the invariant culture as year-month-day, independent of device
        // settings.
        var result = await SupportLogsSender.SendFilesAsync("LOG", code, files, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).ConfigureAwait(false);

        // The send result is also handed to the trace service as its last result, best-effort.
        SetLastResult(result);
        return ToOutcome(result);
    }

    private static async Task<(bool ok, string? code, string? error)> RunTraceAsync(int minutes)
    {
        var trace = AppServices.ServiceProvider?.GetService<ISupportTraceService>();
        if (trace == null)
        {
            return (false, null, "Trace nie je k dispozícii");
        }

        // Starts trace for the requested minutes and waits until it stops. The upload result of
        // that trace becomes this command's outcome.
        await trace.StartAsync(TimeSpan.FromMinutes(minutes),
            string.Format(AppResources.SupportRemoteTraceStarted, minutes)).ConfigureAwait(false);
        var result = await trace.WaitForStopAsync().ConfigureAwait(false);
        if (result == null)
        {
            return (false, null, "Trace skončil bez výsledku");
        }

        return ToOutcome(result);
    }

    private static (bool ok, string? code, string? error) ToOutcome(SupportLogsSendResult result)
    {
        // NotAvailable is checked before success. A partial send fails with the counts and keeps
        // the report code; for example, Sent 3 of Total 5 gives "Odoslané 3/5".
        if (result.NotAvailable)
        {
            return (false, null, "Odosielanie nie je dostupné (prevádzka bez webu alebo bez adresy servera)");
        }
        if (result.IsSuccess)
        {
            return (true, result.Code, null);
        }
        return (false, result.Code, $"Odoslané {result.Sent}/{result.Total}");
    }

    private static void SetLastResult(SupportLogsSendResult result)
    {
        try
        {
            AppServices.ServiceProvider?.GetService<ISupportTraceService>()?.SetLastResult(result);
        }
        catch (Exception)
        {
            // best-effort
        }
    }

    private static void Complete(SyncRemoteCommandStatus status, bool ok, string? code, string? error)
    {
        // If a newer command was published in between, this older result is dropped rather than
        // overwriting it; Publish checks that again under the lock.
        lock (_sync)
        {
            // Medzitým mohol dorazit novy prikaz (publishol uz svoj stav).
            if (!ReferenceEquals(_current, status))
            {
                return;
            }
        }

        // Fields are set outside the lock. Publish then checks again under the lock that status is
        // still current before saving it.
        status.CompletedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        status.Result = ok ? 1 : 2;
        status.ReportCode = code;
        // Error text is kept only on failure and cut to 200 characters.
        status.Error = ok ? null : Truncate(error, 200);
        Publish(status);
    }

    private static void Publish(SyncRemoteCommandStatus status)
    {
        lock (_sync)
        {
            // A finished command is published only while it is still the current one.
            if (status.Result != 0 && !ReferenceEquals(_current, status))
            {
                return;
            }
            // A running status always replaces the current one and is saved immediately, so a
            // restart finds it and Load marks it interrupted.
            _current = status;
            _loaded = true;
            Save(status);
        }

        // Notifying and reporting run outside the lock, so the event handler or reporter can read
        // Current without deadlock.
        try
        {
            Changed?.Invoke(null, EventArgs.Empty);
        }
        catch (Exception)
        {
            // best-effort
        }

        // Novy stav hned hore na web (necaka sa na dalsi sync).
        _ = SyncStatusReporter.ReportNowAsync();
    }

    private static SyncRemoteCommandStatus? Load()
    {
        try
        {
            var json = Settings.SupportLastRemoteCommandJson;
            var status = string.IsNullOrWhiteSpace(json)
                ? null
                : JsonSerializer.Deserialize<SyncRemoteCommandStatus>(json);

            // Stavy ulozene akoze "prebieha" sú po restarte prerušené.
            if (status != null && status.Result == 0)
            {
                status.Result = 2;
                status.CompletedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                status.Error = "Prerušené reštartom aplikácie";
                Save(status);
            }
            return status;
        }
        catch (Exception)
        {
            // Unreadable JSON yields no status rather than an exception.
            return null;
        }
    }

    private static void Save(SyncRemoteCommandStatus status)
    {
        try
        {
            Settings.SupportLastRemoteCommandJson = JsonSerializer.Serialize(status);
        }
        catch (Exception)
        {
            // best-effort
        }
    }

    private static string ShortError(Exception ex)
    {
        // A JobExecutionException with an inner exception is unwrapped. A wrapped IOException with
        // message "disk full" gives "IOException: disk full", flattened to one line and cut to 200
        // characters.
        var real = ex is Quartz.JobExecutionException && ex.InnerException != null ? ex.InnerException : ex;
        return Truncate(real.GetType().Name + ": " + SupportLogsFormat.SingleLine(real.Message), 200) ?? real.GetType().Name;
    }

    /// <summary>
    /// Null and short strings are returned unchanged; a 250-character string becomes its first 200
    /// characters.
    /// </summary>
    private static string? Truncate(string? value, int max)
        => value != null && value.Length > max ? value[..max] : value;

    /// <summary>Formátuje stav na jeden riadok pre Settings.</summary>
    public static string? Describe(SyncRemoteCommandStatus? status)
    {
        if (status == null)
        {
            return null;
        }

        string what;
        // A known kind with a valid argument gets a localized label; anything else shows the raw
        // command text.
        if (SyncRemoteCommand.TryParse(status.What, out var kind, out var argText))
        {
            if (string.Equals(kind, "backup", StringComparison.OrdinalIgnoreCase))
            {
                what = AppResources.RemoteCmdBackup;
            }
            else if (string.Equals(kind, "logs", StringComparison.OrdinalIgnoreCase)
                     && SyncRemoteCommand.TryGetLogsDate(argText, out var day))
            {
                // A logs command without an explicit day is labelled with the local date it was
                // received.
                what = string.Format(AppResources.RemoteCmdLogs, (day ?? DateTimeOffset.FromUnixTimeMilliseconds(status.ReceivedAt).LocalDateTime.Date)
                    .ToString("d. M. yyyy", CultureInfo.InvariantCulture));
            }
            else if (string.Equals(kind, "trace", StringComparison.OrdinalIgnoreCase)
                     && SyncRemoteCommand.TryGetTraceMinutes(argText, out var minutes))
            {
                what = string.Format(AppResources.RemoteCmdTrace, minutes);
            }
            else
            {
                what = status.What;
            }
        }
        else
        {
            what = status.What ?? string.Empty;
        }

        var when = DateTimeOffset.FromUnixTimeMilliseconds(status.ReceivedAt).LocalDateTime.ToString("d. M. HH:mm", CultureInfo.InvariantCulture);
        var result = status.Result switch
        {
            1 => AppResources.RemoteResultOk,
            2 => AppResources.RemoteResultError,
            _ => AppResources.RemoteResultRunning
        };

        // Builds label · receipt time · result, then appends the report code if any and, for a
        // failed command, the error in parentheses.
        var line = $"{what} · {when} · {result}";
        if (!string.IsNullOrEmpty(status.ReportCode))
        {
            line += " · " + status.ReportCode;
        }
        if (status.Result == 2 && !string.IsNullOrEmpty(status.Error))
        {
            line += " (" + status.Error + ")";
        }
        return line;
    }
}
