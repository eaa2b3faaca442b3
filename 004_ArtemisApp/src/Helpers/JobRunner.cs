using System.Collections.Concurrent;
using Artemis.App.ModelsMessages;
using Artemis.Data;
using CommunityToolkit.Mvvm.Messaging;
using Quartz;

namespace Artemis.App.Helpers;

/// <summary>
/// Runs a registered job once from the UI and waits for its end.
/// </summary>
internal static class JobRunner
{
    /// <summary>
    /// The messenger keeps its recipients weakly: the recipients of the runs waited for are kept
    /// here, or a collection would drop their registrations and the wait would never end.
    /// </summary>
    private static readonly ConcurrentDictionary<object, byte> Waiting = new();

    /// <summary>
    /// Triggers <paramref name="job"/> with <paramref name="data"/>, its progress reported to
    /// <paramref name="progress"/> (through ProgressSink and "progress_id"). Returns the job's
    /// error, null when it succeeded.
    /// </summary>
    public static async Task<Exception?> RunAsync(JobKey job, JobDataMap data, IProgress<ProgressInfo>? progress)
    {
        var scheduler = App.Services.GetScheduler()
            ?? throw new InvalidOperationException(Properties.AppResources.TextConvJobStopped);
        var sink = AppServices.GetService<ProgressSink>();
        Guid? progressId = progress != null && sink != null ? sink.Register(progress) : null;
        if (progressId != null)
            data["progress_id"] = progressId.ToString();

        var done = new TaskCompletionSource<Exception?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var recipient = new object();
        Waiting.TryAdd(recipient, 0);
        WeakReferenceMessenger.Default.Register<JobFinishedMessage>(recipient, (_, m) =>
        {
            if (job.Equals(m.JobDetail.Key))
                done.TrySetResult(Unwrap(m.JobEx));
        });
        WeakReferenceMessenger.Default.Register<JobVetoedMessage>(recipient, (_, m) =>
        {
            if (job.Equals(m.JobDetail.Key))
                done.TrySetResult(new InvalidOperationException(Properties.AppResources.TextConvJobVetoed));
        });
        try
        {
            await scheduler.TriggerJob(job, data);
            return await done.Task;
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            Waiting.TryRemove(recipient, out _);
            if (progressId != null)
                sink.Unregister(progressId.Value);
        }
    }

    /// <summary>The job's own exception inside Quartz's wrappers.</summary>
    private static Exception? Unwrap(Exception? error)
    {
        while (error is SchedulerException { InnerException: { } inner })
            error = inner;
        return error;
    }
}
