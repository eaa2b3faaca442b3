/*
 * Quartz job in the "data" group that pushes outbox data to the server and then reports sync
 * status. Its work is skipped entirely when cloud sync is turned off in Settings.
 */
using Artemis.App.Services;
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

[DisallowConcurrentExecution]
internal class SyncDataOutbox : JobSyncBase<SyncDataOutbox>, IJobSyncBaseProperty
{
    public static JobKey JobKey { get; } = new JobKey(nameof(SyncDataOutbox), "data");

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobSyncDataFinPapers;
    public static bool JobIsInternetRequired => true;
    public static bool JobUseStoreDurably => true;

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork => (ct, pg) =>
        SendFinPapersToServer(pg, ct);

    public SyncDataOutbox(ILogger<SyncDataOutbox> logger, ISaleInitialService saleInitialService, IServiceProvider serviceProvider)
        : base(logger, saleInitialService, serviceProvider) { }

    private async Task SendFinPapersToServer(IProgress<ProgressInfo> pg, CancellationToken ct)
    {
        // With cloud sync off, the method logs and returns normally. The run then ends without an
        // exception, and neither the outbox sync nor the status report runs.
        if (!Settings.AllowCloudSync)
        {
            Logger.LogInformation("SyncDataOutbox: cloud sync je vypnuty (AllowCloudSync) - odosielanie sa preskakuje.");
            return;
        }

        await SyncDataServerService.SyncOutboxService(pg, ct).ConfigureAwait(false);
        // Runs only after SyncOutboxService has completed. If that call throws, no status is
        // reported.
        await SyncStatusReporter.ReportAsync(ct).ConfigureAwait(false);
    }
}
