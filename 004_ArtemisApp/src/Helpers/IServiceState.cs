using System.Collections.ObjectModel;
using Quartz;

namespace Artemis.App.Helpers;

/// <summary>
/// Platform services of the app: the sync-job scheduler and its job states.
/// </summary>
public interface IServiceState
{
    ServiceStateEnum SyncJobServiceState();
    void SyncJobServiceAction(ServiceAction action);
    ObservableCollection<JobDetailState> GetJobsDetailState(string filterGroup = null);
    IScheduler GetScheduler();
    Task<AppUpdateInstallResult> InstallAppUpdateAsync(string downloadUrl, bool allowForceShutdown = false);
}
