using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

/// <summary>
/// Asked for by the cloud's settings events (NotifyService): reloads the sync kinds this version
/// holds (SyncKindsCatalog's "states" and "users"); "full" in the job data asks for the full users
/// reload.
/// </summary>
[DisallowConcurrentExecution]
internal class SyncVersionsCheckJob : JobSyncBase<SyncVersionsCheckJob>, IJobSyncBaseProperty
{
    public static JobKey JobKey { get; } = new JobKey(nameof(SyncVersionsCheckJob), "sync");

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobSyncVersionsCheckDesc;
    public static bool JobIsInternetRequired => true;
    public static bool JobUseStoreDurably => true;

    private bool _full;

    public override Task Execute(IJobExecutionContext ctx)
    {
        _full = ctx.MergedJobDataMap.TryGetBooleanValue("full", out var full) && full;
        return base.Execute(ctx);
    }

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork => async (token, pg) =>
    {
        await SyncDataServerService.ReloadStatesFromServer(token).ConfigureAwait(false);
        await SyncDataServerService.ReloadUsersFromServer(_full, token).ConfigureAwait(false);
    };

    public SyncVersionsCheckJob(ILogger<SyncVersionsCheckJob> logger, ISaleInitialService saleInitialService, IServiceProvider serviceProvider)
        : base(logger, saleInitialService, serviceProvider) { }
}
