/*
 * Quartz job in the "sync" group whose only work is one call to
 * SyncDataServerService.ReloadStatesFromServer with the run's cancellation token; the progress
 * reporter handed to the delegate is ignored.
 */
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

internal class ReloadStatesSettings : JobSyncBase<ReloadStatesSettings>, IJobSyncBaseProperty
{
    public static JobKey JobKey { get; } = new JobKey(nameof(ReloadStatesSettings), "sync");

    /// <summary>
    /// Answers false for any tag passed in.
    /// </summary>
    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobReloadStatesDesc;
    /// <summary>
    /// Set to true because the job's only work is a call to the server.
    /// </summary>
    public static bool JobIsInternetRequired => true;
    public static bool JobUseStoreDurably => true;

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork => (token, pg) =>
        SyncDataServerService.ReloadStatesFromServer(token);

    public ReloadStatesSettings(ILogger<ReloadStatesSettings> logger, ISaleInitialService saleInitialService, IServiceProvider serviceProvider)
        : base(logger, saleInitialService, serviceProvider) { }
}
