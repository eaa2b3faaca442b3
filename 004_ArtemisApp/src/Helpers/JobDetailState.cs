/*
 * Bindable state of one scheduled job. The Quartz key and description are fixed at construction,
 * while the run fields change as the job runs and notify bound views. A job-tag predicate, also
 * passed in, decides which tags the job answers to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Quartz;

namespace Artemis.App.Helpers;

/// <summary>
/// State of one registered job, kept up to date by JobEventsListener.
/// </summary>
public partial class JobDetailState : ObservableObject
{
    private readonly Func<string, bool> _subscribeJobTag;

    public JobDetailState(JobKey jobKey, string description, Func<string, bool> subscribeJobTag = null)
    {
        JobKey = jobKey;
        Description = description;
        _subscribeJobTag = subscribeJobTag;
    }

    public JobKey JobKey { get; }
    public string Name => JobKey.Name;
    public string Group => JobKey.Group;
    public string Description { get; }

    /// <summary>
    /// The toolkit's source generator turns each of these fields into a public property (JobState,
    /// StartRun, LastRun, Duration) that raises PropertyChanged when its value changes.
    /// </summary>
    [ObservableProperty] private JobStateEnum jobState;
    [ObservableProperty] private DateTimeOffset? startRun;
    [ObservableProperty] private DateTimeOffset? lastRun;
    [ObservableProperty] private TimeSpan? duration;

    /// <summary>
    /// With no predicate given, every tag is refused: the null-conditional call yields null and ??
    /// turns it into false.
    /// </summary>
    public bool SubscribeJobTag(string jobTag) => _subscribeJobTag?.Invoke(jobTag) ?? false;
}
