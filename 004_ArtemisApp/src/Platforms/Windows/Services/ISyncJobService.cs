using System.Collections.ObjectModel;
using Artemis.App.Helpers;
using Quartz;

namespace Artemis.App.Platforms.Windows.Services;

/// <summary>
/// The Quartz scheduler that runs the app's sync jobs.
/// </summary>
public interface ISyncJobService
{
    ObservableCollection<JobDetailState> Jobs { get; }
    IScheduler GetScheduler();
    ServiceStateEnum GetServiceState();
    void ServiceAction(ServiceAction action);
}
