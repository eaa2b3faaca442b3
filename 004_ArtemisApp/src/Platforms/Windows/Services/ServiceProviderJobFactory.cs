using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace Artemis.App.Platforms.Windows.Services;

/// <summary>
/// Creates jobs with their constructor dependencies from the app's service provider.
/// </summary>
internal class ServiceProviderJobFactory(IServiceProvider serviceProvider) : IJobFactory
{
    public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        => (IJob)ActivatorUtilities.CreateInstance(serviceProvider, bundle.JobDetail.JobType);

    public void ReturnJob(IJob job) => (job as IDisposable)?.Dispose();
}
