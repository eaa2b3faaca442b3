using Quartz;

namespace Artemis.App.Jobs;

/// <summary>
/// Static description of a job, read by the sync-job service when it registers the job.
/// </summary>
public interface IJobSyncBaseProperty
{
    static abstract JobKey JobKey { get; }
    static abstract string JobDescription { get; }
    static abstract bool JobIsInternetRequired { get; }
    static abstract bool JobUseStoreDurably { get; }
    static abstract bool SubscribeJobTag(string jobTag);
}
