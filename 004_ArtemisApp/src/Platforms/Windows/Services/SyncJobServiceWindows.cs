using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.ModelsMessages;
using CommunityToolkit.Mvvm.Messaging;
using Artemis.App.ViewModels.Setup;
using HybridOrdersPushClient = Artemis.App.Services.HybridOrdersPushClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Impl;

namespace Artemis.App.Platforms.Windows.Services;

/// <summary>
/// Runs the sync jobs on a Quartz scheduler: registers each job from its static description,
/// creates the jobs through the service provider and listens to their runs.
/// </summary>
internal class SyncJobServiceWindows : ISyncJobService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<SyncJobServiceWindows> _logger;
    private IScheduler _scheduler;

    public SyncJobServiceWindows(IServiceProvider serviceProvider, ILogger<SyncJobServiceWindows> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public ObservableCollection<JobDetailState> Jobs { get; } = new();

    public IScheduler GetScheduler() => _scheduler;

    public ServiceStateEnum GetServiceState()
        => _scheduler is { IsStarted: true, IsShutdown: false } ? ServiceStateEnum.Started : ServiceStateEnum.Stoped;

    public void ServiceAction(ServiceAction action)
    {
        // Quartz awaits without the caller's context, so waiting here on the UI thread is safe.
        Task.Run(() => action == Artemis.App.Helpers.ServiceAction.Start ? StartAsync() : StopAsync()).GetAwaiter().GetResult();
    }

    private async Task StartAsync()
    {
        if (GetServiceState() == ServiceStateEnum.Started)
            return;

        var factory = new StdSchedulerFactory(new NameValueCollection
        {
            ["quartz.scheduler.instanceName"] = "ArtemisSyncJobs",
            ["quartz.threadPool.maxConcurrency"] = "4",
        });
        var scheduler = await factory.GetScheduler();
        scheduler.JobFactory = new ServiceProviderJobFactory(_serviceProvider);
        scheduler.ListenerManager.AddJobListener(ActivatorUtilities.CreateInstance<JobEventsListener>(_serviceProvider));
        scheduler.ListenerManager.AddTriggerListener(new InternetVetoTriggerListener());

        Jobs.Clear();
        await AddJobAsync(scheduler, TickTockJob.Key, typeof(TickTockJob), nameof(TickTockJob), false);
        await AddJobAsync<JobTestWorkSimul>(scheduler);
        await AddJobAsync<BackupLocalDataJob>(scheduler);
        await AddJobAsync<BackupCloudDataJob>(scheduler);
        await AddJobAsync<BackupGoogleDriveDataJob>(scheduler);
        await AddJobAsync<RestoreLocalDataJob>(scheduler);
        await AddJobAsync<RestoreCloudDataJob>(scheduler);
        await AddJobAsync<RestoreGoogleDriveDataJob>(scheduler);
        await AddJobAsync<AutoReportsJob>(scheduler);
        await scheduler.ScheduleJob(TriggerBuilder.Create().ForJob(AutoReportsJob.JobKey)
            .StartAt(DateTimeOffset.Now.AddSeconds(AutoReportsJob.FirstRunDelaySeconds))
            .WithSimpleSchedule(s => s.WithIntervalInMinutes(AutoReportsJob.RunIntervalMinutes).RepeatForever()).Build());
        await AddJobAsync<SyncDataOutbox>(scheduler);
        await AddJobAsync<ReloadStatesSettings>(scheduler);
        await AddJobAsync<ReloadUsersSettings>(scheduler);
        await AddJobAsync<SyncVersionsCheckJob>(scheduler);
        await AddJobAsync<HybridOrdersSyncJob>(scheduler);

        // Registered before the state shows Started, so a run asked for then is not missed.
        WeakReferenceMessenger.Default.Register<JobRunMessage>(this, (_, m) => _ = RunJobAsync(scheduler, m));
        await scheduler.Start();
        _scheduler = scheduler;
        await RescheduleLocalBackupAsync();
        await ScheduleSyncAsync(scheduler);
        _logger.LogInformation("SyncJob sluzba spustena, jobov {Count}.", Jobs.Count);
    }

    private async Task StopAsync()
    {
        var scheduler = _scheduler;
        _scheduler = null;
        WeakReferenceMessenger.Default.UnregisterAll(this);
        _serviceProvider.GetService<HybridOrdersPushClient>()?.Stop();
        if (scheduler != null)
            await scheduler.Shutdown(waitForJobsToComplete: false);
        _logger.LogInformation("SyncJob sluzba zastavena.");
    }

    private Task AddJobAsync<TJob>(IScheduler scheduler) where TJob : IJob, IJobSyncBaseProperty
        => AddJobAsync(scheduler, TJob.JobKey, typeof(TJob), TJob.JobDescription, TJob.JobIsInternetRequired, TJob.JobUseStoreDurably, TJob.SubscribeJobTag);

    private async Task AddJobAsync(IScheduler scheduler, JobKey key, Type jobType, string description, bool requiresInternet,
        bool storeDurably = true, Func<string, bool> subscribeJobTag = null)
    {
        var job = JobBuilder.Create(jobType)
            .WithIdentity(key)
            .WithDescription(description)
            .StoreDurably(storeDurably)
            .UsingJobData("requires_internet", requiresInternet)
            .Build();
        await scheduler.AddJob(job, replace: true, storeNonDurableWhileAwaitingScheduling: true);
        Jobs.Add(new JobDetailState(key, description, subscribeJobTag));
    }

    private static readonly TriggerKey LocalBackupTriggerKey = new("LocalBackupTrigger", "backup");

    /// <summary>
    /// Sets the local backup trigger from the backup settings: the job of Settings.LocalBackupMode
    /// every LocalBackupIntervalDays at LocalBackupHour, first when the last backup is that old;
    /// none while automatic backup is off.
    /// </summary>
    internal static async Task RescheduleLocalBackupAsync()
    {
        var scheduler = AppServices.GetService<ISyncJobService>()?.GetScheduler();
        if (scheduler == null)
            return;
        await scheduler.UnscheduleJob(LocalBackupTriggerKey);

        var job = (BackupMode)Settings.LocalBackupMode switch
        {
            BackupMode.Local => BackupLocalDataJob.JobKey,
            BackupMode.Server => BackupCloudDataJob.JobKey,
            BackupMode.GoogleDrive => BackupGoogleDriveDataJob.JobKey,
            _ => null,
        };
        if (!Settings.LocalBackupAutoEnabled || job == null)
            return;

        var days = Math.Max(1, Settings.LocalBackupIntervalDays);
        var last = Settings.LastBackupAt;
        var due = (last == DateTime.MinValue ? DateTime.Today : last.ToLocalTime().Date.AddDays(days)).AddHours(Settings.LocalBackupHour);
        var trigger = TriggerBuilder.Create()
            .WithIdentity(LocalBackupTriggerKey)
            .ForJob(job)
            // A start that has passed counts as missed: it fires once at once, then keeps the hour.
            .StartAt(due)
            .WithCalendarIntervalSchedule(s => s.WithIntervalInDays(days).WithMisfireHandlingInstructionFireAndProceed())
            .Build();
        await scheduler.ScheduleJob(trigger);
    }

    /// <summary>Sends the outbox every this many seconds.</summary>
    internal const int OutboxIntervalSeconds = 60;

    /// <summary>
    /// The outbox every minute and the hybrid orders tick at the interval of their settings
    /// (the push channel changes it while connected).
    /// </summary>
    private async Task ScheduleSyncAsync(IScheduler scheduler)
    {
        await HybridOrdersSyncJob.ApplyIntervalsAsync(_serviceProvider);
        await scheduler.ScheduleJob(HybridOrdersSyncJob.BuildTrigger());
        await scheduler.ScheduleJob(TriggerBuilder.Create()
            .WithIdentity(SyncDataOutbox.JobKey.Name + "-trigger", SyncDataOutbox.JobKey.Group)
            .ForJob(SyncDataOutbox.JobKey)
            .StartAt(DateBuilder.FutureDate(HybridOrdersSyncJob.FirstRunDelaySeconds, IntervalUnit.Second))
            .WithSimpleSchedule(x => x.WithIntervalInSeconds(OutboxIntervalSeconds).RepeatForever().WithMisfireHandlingInstructionNextWithRemainingCount())
            .Build());
    }

    /// <summary>
    /// Runs the job a JobRunMessage names (its key's name) with the message's data; with a
    /// reporter, its progress reaches it through ProgressSink and "progress_id" while it runs.
    /// </summary>
    private async Task RunJobAsync(IScheduler scheduler, JobRunMessage message)
    {
        var key = Jobs.FirstOrDefault(j => j.JobKey.Name == message.Value)?.JobKey;
        if (key == null)
        {
            _logger.LogWarning("Job {Job} nie je registrovany - poziadavka sa zahadzuje.", message.Value);
            return;
        }
        var data = message.JobData ?? new JobDataMap();
        if (message.ProgressInfo == null)
            await scheduler.TriggerJob(key, data);
        else
            await JobRunner.RunAsync(key, data, message.ProgressInfo);
    }
}
