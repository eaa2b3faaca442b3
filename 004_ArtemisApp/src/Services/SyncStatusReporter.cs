/*
 * Sends the device's local sync state to the cloud: per-kind versions, the last check and error,
 * pending outbox counts and the last remote command. Three entry points share SendAsync and differ
 * only in whether they send just on an outbox change and how long they wait for the single-slot
 * gate. It skips local tenants, disabled cloud sync and missing services; after a successful send
 * it records the contact time and the outbox signature that later change-only calls compare
 * against. Failures are logged as warnings, while cancellation ends quietly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Artemis.App.Helpers;
using Artemis.Data;
using Artemis.Services;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace Artemis.App.Services;

// The outbox record types, not Artemis.RecordType of the enclosing namespace.
using RecordType = Artemis.Data.RecordType;

/// <summary>
/// Hlasi lokalny stav synchronizacie do cloudu — lokalne verzie + outbox + posledny pokus.
/// </summary>
internal static class SyncStatusReporter
{
    /// <summary>Pri zmene outboxu sa hlasi najviac raz za 5 minut.</summary>
    private static readonly TimeSpan MinIntervalOnChange = TimeSpan.FromMinutes(5);

    /// <summary>
    /// One report at a time; other callers skip or wait, depending on gateWait.
    /// </summary>
    private static readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>UTC cas posledneho hlasenia vyvolaneho zmenou outboxu.</summary>
    private static DateTime _lastChangeReportUtc = DateTime.MinValue;

    /// <summary>Ako dlho ReportNowAsync caka na uvolnenie zamku.</summary>
    private static readonly TimeSpan NowGateWait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Updated by any successful report, so a full report also suppresses a later change-only
    /// report with the same counts.
    /// </summary>
    private static string? _lastOutboxSignature;

    public static Task ReportAsync(CancellationToken token = default)
        => SendAsync(onlyWhenChanged: false, token);

    /// <summary>Len ked sa outbox zmenil (debounced).</summary>
    public static Task ReportIfOutboxChangedAsync(CancellationToken token = default)
        => SendAsync(onlyWhenChanged: true, token);

    /// <summary>Hlasi hned; na zamok caka najviac NowGateWait.</summary>
    public static Task ReportNowAsync(CancellationToken token = default)
        => SendAsync(onlyWhenChanged: false, token, NowGateWait);

    private static async Task SendAsync(bool onlyWhenChanged, CancellationToken token, TimeSpan? gateWait = null)
    {
        try
        {
            var sp = AppServices.ServiceProvider;
            if (sp == null)
                return;

            var tenant = sp.GetService<ITenantContext>();
            // A missing tenant context counts as local, so nothing is sent.
            if (tenant?.IsActiveTenantLocal ?? true)
                return;

            if (!Artemis.App.Settings.AllowCloudSync)
                return;

            // With no gateWait the wait is zero: if a report is already running, this call returns
            // without sending. ReportNowAsync waits up to 30 seconds; cancellation throws and is
            // caught below.
            if (!await _gate.WaitAsync(gateWait ?? TimeSpan.Zero, token).ConfigureAwait(false))
                return;

            try
            {
                using var scope = sp.CreateScope();
                var db = scope.ServiceProvider.GetService<IArtemisDataProvider>();
                var api = scope.ServiceProvider.GetService<IApiSyncService>();
                if (db == null || api == null)
                    return;

                var outbox = await BuildOutboxCountsAsync(db, token).ConfigureAwait(false);
                // Counts of 3, 0, 1 and 0 give "3|0|1|0".
                var signature = $"{outbox.Receipts}|{outbox.Payments}|{outbox.CashReports}|{outbox.OrderTasks}";
                if (onlyWhenChanged && string.Equals(signature, _lastOutboxSignature, StringComparison.Ordinal))
                    return;
                // Both checks must pass. With the last change report at 10:00, a change seen at
                // 10:03 is skipped and not remembered; a call at 10:05 or later still sees the
                // difference and sends.
                if (onlyWhenChanged && DateTime.UtcNow - _lastChangeReportUtc < MinIntervalOnChange)
                    return;

                var state = await db.GetSyncVersions(token).ConfigureAwait(false);
                var report = new SyncStatusReport
                {
                    DeviceTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    AppVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString,
                    DatabaseVersion = await db.GetDatabaseVersion(token).ConfigureAwait(false),
                    Kinds = state.Status ?? new(),
                    Outbox = outbox,
                    LastVersionsCheck = state.LastVersionsCheck,
                    LastError = state.LastError,
                    LastRemoteCommand = RemoteSupportCommands.Current
                };

                if (await api.ReportSyncStatusToServerAsync(report, token).ConfigureAwait(false))
                {
                    // Contact time and signature update only when the server call reports success.
                    Artemis.App.Settings.LastCloudContactUtc = DateTime.UtcNow;
                    _lastOutboxSignature = signature;
                    if (onlyWhenChanged)
                        _lastChangeReportUtc = DateTime.UtcNow;
                }
            }
            finally
            {
                _gate.Release();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            App.Log?.LogWarning(ex, "Sync: hlasenie stavu synchronizacie do cloudu zlyhalo.");
        }
    }

    private static async Task<SyncOutboxCounts> BuildOutboxCountsAsync(IArtemisDataProvider db, CancellationToken token)
    {
        var counts = new SyncOutboxCounts();
        // A null result is treated as no pending rows.
        var rows = await db.GetSyncOutboxPendingCounts(token).ConfigureAwait(false) ?? new();
        long oldest = 0;
        foreach (var r in rows)
        {
            // Only four record kinds are counted; other rows are skipped and also ignored for the
            // oldest time.
            switch (r.EntityType)
            {
                case (int)RecordType.StockInChequeHeader:
                    counts.Receipts += r.Count;
                    break;
                case (int)RecordType.PaymentsReceiveHeader:
                    counts.Payments += r.Count;
                    break;
                case (int)RecordType.StockOutCashReportHeader:
                    counts.CashReports += r.Count;
                    break;
                case (int)RecordType.JobOrderTask:
                    counts.OrderTasks += r.Count;
                    break;
                default:
                    continue;
            }

            // Keeps the smallest positive tick value across counted rows; OldestWaiting stays
            // unset when no row has one.
            if (r.OldestTicks > 0 && (oldest == 0 || r.OldestTicks < oldest))
                oldest = r.OldestTicks;
        }

        if (oldest > 0)
            counts.OldestWaiting = new DateTimeOffset(new DateTime(oldest, DateTimeKind.Utc)).ToUnixTimeSeconds();
        return counts;
    }
}
