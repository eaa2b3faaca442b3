/*
 * Turns incoming notifications into messages on the app-wide WeakReferenceMessenger instead of
 * acting itself. Entity changes are wrapped and rebroadcast, and job requests become JobRunMessage
 * values that name a scheduled job and carry a JobDataMap of flags. Every Send completes at once
 * with true, so a caller cannot learn from the result whether anything listened or whether the job
 * ran.
 */
namespace Artemis.App.Services;

using System.Threading.Tasks;
using Artemis.App.ModelsMessages;
using Artemis.MessagesModels;
using Artemis.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Util;
using Artemis.App;
using Artemis.App.Jobs;
using Artemis.Data;
using Artemis.Shared.Data;
using Artemis.App.Helpers;

internal class NotifyService : INotifyService
{
    public Task<bool> Send(EntityChangeMessage entityChangeMessage)
    {
        // The messenger holds recipients weakly, so only registered listeners that are still alive
        // receive this.
        WeakReferenceMessenger.Default.Send(new NotifyEntityMessage(entityChangeMessage));
        return Task.FromResult(true);
    }

    /// <summary>
    /// Hybrid order jobs are skipped when the active tenant is local, yet the result is still true,
    /// so callers see them as sent.
    /// </summary>
    public Task<bool> Send(RunJobSyncMessage runJobSyncMessage)
    {
        // The hybrid check short-circuits, so the tenant lookup happens only for hybrid types; a
        // skipped request sends no message at all.
        if (IsHybridOrdersJob(runJobSyncMessage.RunJobType) && IsActiveTenantLocal)
        {
            return Task.FromResult(true);
        }

        // Job types not listed here are ignored without error; the push channel's Artemis… types
        // run the job of the type they stand beside.
        switch (runJobSyncMessage.RunJobType)
        {
            case RunJobTypeEnum.SyncData:
            case RunJobTypeEnum.ArtemisOutboxSync:
                // These two keep the caller's Force flag; every other case below forces the run
                // regardless of it.
                WeakReferenceMessenger.Default.Send(new JobRunMessage("SyncDataOutbox", force: runJobSyncMessage.Force));
                break;
            // Hybridne objednavky
            case RunJobTypeEnum.HybridOrdersSync:
                // pushOnly limits this run to sending; the full variant below omits it.
                var dataMapHybridSync = new JobDataMap();
                dataMapHybridSync.Add(HybridOrdersSyncJob.PushOnlyKey, true);
                // QuietLogKey goes on every hybrid and print run, but not on the SyncDataOutbox or
                // version-check runs.
                dataMapHybridSync.Add(JobEventsListener.QuietLogKey, true);
                WeakReferenceMessenger.Default.Send(new JobRunMessage("HybridOrdersSyncJob", force: true, data: dataMapHybridSync));
                break;
            case RunJobTypeEnum.HybridOrdersSyncFull:
            case RunJobTypeEnum.ArtemisHybridOrdersSync:
                var dataMapHybridFull = new JobDataMap();
                dataMapHybridFull.Add(JobEventsListener.QuietLogKey, true);
                WeakReferenceMessenger.Default.Send(new JobRunMessage("HybridOrdersSyncJob", force: true, data: dataMapHybridFull));
                break;
            case RunJobTypeEnum.HybridOrdersPreparesRefresh:
            case RunJobTypeEnum.ArtemisHybridOrdersPreparesRefresh:
                var dataMapHybridPreparesRefresh = new JobDataMap();
                // Same job as the sync cases above, told apart only by this key in its data map.
                dataMapHybridPreparesRefresh.Add(HybridOrdersSyncJob.PreparesRefreshKey, true);
                dataMapHybridPreparesRefresh.Add(JobEventsListener.QuietLogKey, true);
                WeakReferenceMessenger.Default.Send(new JobRunMessage("HybridOrdersSyncJob", force: true, data: dataMapHybridPreparesRefresh));
                break;
            case RunJobTypeEnum.PrintQueueDispatch:
                var dataMapPrintQueueDispatch = new JobDataMap();
                dataMapPrintQueueDispatch.Add(JobEventsListener.QuietLogKey, true);
                WeakReferenceMessenger.Default.Send(new JobRunMessage("PrintQueueDispatchJob", force: true, data: dataMapPrintQueueDispatch));
                break;
            case RunJobTypeEnum.SyncVersionsCheck:
            case RunJobTypeEnum.ArtemisApplyPersistedSettings:
            case RunJobTypeEnum.ArtemisOuterAppSync:
                // No data map is sent, so the job sees no full flag; the full cases below add it
                // and always force.
                WeakReferenceMessenger.Default.Send(new JobRunMessage("SyncVersionsCheckJob", force: runJobSyncMessage.Force));
                break;
            case RunJobTypeEnum.SyncVersionsCheckFull:
            case RunJobTypeEnum.ArtemisFullSettingsSync:
                var dataMap = new JobDataMap();
                // The key is bare text rather than a constant of the job like the hybrid keys, so
                // it must match the job's own lookup text exactly.
                dataMap.Add("full", true);
                WeakReferenceMessenger.Default.Send(new JobRunMessage("SyncVersionsCheckJob", force: true, data: dataMap));
                break;
        }
        // Reached for every type, including those the switch ignores.
        return Task.FromResult(true);
    }

    /// <summary>
    /// Must list every hybrid type the switch handles, plain and Artemis-prefixed; a type missing
    /// here would run even for a local tenant.
    /// </summary>
    private static bool IsHybridOrdersJob(RunJobTypeEnum type) =>
        type is RunJobTypeEnum.HybridOrdersSync or RunJobTypeEnum.HybridOrdersSyncFull or RunJobTypeEnum.HybridOrdersPreparesRefresh
            or RunJobTypeEnum.ArtemisHybridOrdersSync or RunJobTypeEnum.ArtemisHybridOrdersPreparesRefresh;

    /// <summary>
    /// False when no service provider or tenant context is registered, so hybrid jobs are then
    /// sent.
    /// </summary>
    private static bool IsActiveTenantLocal =>
        AppServices.ServiceProvider?.GetService<ITenantContext>()?.IsActiveTenantLocal == true;

    /// <summary>
    /// Read from settings at each access, so a change is seen at once.
    /// </summary>
    public bool AllowCloudSync => Settings.AllowCloudSync;
}
