/*
 * Quartz job in the "sync" group whose work is one call to
 * SyncDataServerService.ReloadUsersFromServer with the run's cancellation token, while the
 * progress reporter is left unused.
 */
using Artemis.Data;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Jobs;

internal class ReloadUsersSettings : JobSyncBase<ReloadUsersSettings>, IJobSyncBaseProperty
{
    public static JobKey JobKey { get; } = new JobKey(nameof(ReloadUsersSettings), "sync");

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => Properties.AppResources.JobReloadUsersDesc;
    public static bool JobIsInternetRequired => true;
    public static bool JobUseStoreDurably => true;

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork => (token, pg) =>
        SyncDataServerService.ReloadUsersFromServer(useIntegrationUserGuid: true, token);

    public ReloadUsersSettings(ILogger<ReloadUsersSettings> logger, ISaleInitialService saleInitialService, IServiceProvider serviceProvider)
        : base(logger, saleInitialService, serviceProvider) { }
}
