using Artemis.Data;
using Artemis.Identity;
using Artemis.MessagesModels;
using Artemis.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Artemis.App.Helpers;
using Artemis.App.Services;
using Microsoft.Extensions.DependencyInjection;
using Artemis.Shared.Api;
using Quartz;

namespace Artemis.App.Jobs
{
    /// <summary>
    /// DisallowConcurrentExecution keeps a slow pull or push from overlapping the next tick of the
    /// same job key, so the per-tick steps never race each other.
    /// </summary>
    [DisallowConcurrentExecution]
    class HybridOrdersSyncJob : IJob, IJobSyncBaseProperty
    {
        /// <summary>
        /// Prve synchro po start.
        /// </summary>
        public const int FirstRunDelaySeconds = 5;

        /// <summary>
        /// The trigger, RescheduleJob callers and job data all address the job by this key, so a
        /// rename has to change them together.
        /// </summary>
        public static JobKey JobKey { get; } = new JobKey(nameof(HybridOrdersSyncJob), "data");

        /// <summary>
        /// Aktualny pollovaci interval v s (offline / push nedostupny) — z <see cref="HybridOrdersSettings.GetPollSeconds"/>.
        /// Synchronny pristup kvoli ITrigger-u — nastavuje <see cref="ApplyIntervalsAsync"/>.
        /// </summary>
        public static int IntervalSeconds { get; private set; } = 3;

        /// <summary>
        /// Pollovaci interval (s) v <c>online-push</c> — z <see cref="HybridOrdersSettings.GetPushPollSeconds"/>.
        /// </summary>
        public static int PushConnectedIntervalSeconds { get; private set; } = 300;

        /// <summary>
        /// Hybrid enablement is re-read at most every 30 s, not on every tick. With a 3 s interval
        /// that is about one refresh in ten ticks.
        /// </summary>
        private static readonly TimeSpan EnabledRecheck = TimeSpan.FromSeconds(30);

        /// <summary>
        /// This is static and shared across job instances, so the throttle holds even though Quartz
        /// creates a new job object per run. MinValue forces a refresh on the first tick.
        /// </summary>
        private static DateTime _lastEnabledCheck = DateTime.MinValue;

        /// <summary>
        /// Jobdata kluc: po pull-e sa posle <see cref="PreparesChangedMessage"/>.
        /// </summary>
        public const string PreparesRefreshKey = "preparesRefresh";

        /// <summary>
        /// Jobdata kluc: tick urob iba PushPending (bez pull / lock sweep).
        /// </summary>
        public const string PushOnlyKey = "pushOnly";

        private readonly ILogger<HybridOrdersSyncJob> _logger;

        private readonly IServiceProvider _serviceProvider;

        public static bool SubscribeJobTag(string jobTag) => false;

        public static string JobDescription => Properties.AppResources.JobHybridOrdersSync;

        public static bool JobIsInternetRequired => true;

        public static bool JobUseStoreDurably => true;

        /// <summary>
        /// Nacita intervaly HybridOrdersSyncJob-u z config-u do statickych properties <see cref="IntervalSeconds"/>
        /// a <see cref="PushConnectedIntervalSeconds"/>. Pouzivaju sa v <see cref="BuildTrigger"/>, kde je stavba
        /// triggeru synchronna — preto statika.<br/>
        /// Pri <c>null serviceProvider</c> je no-op — ostanu defaulty.<br/>
        /// Pri zlyhani nacitania tez no-op, log do <see cref="App.Log"/> ak je.
        /// </summary>
        public static async Task ApplyIntervalsAsync(IServiceProvider serviceProvider, CancellationToken token = default)
        {
            try
            {
                // An early return leaves the defaults of 3 s and 300 s in place.
                if (serviceProvider is null)
                    return;

                using var scope = serviceProvider.CreateScope();
                IArtemisDataProvider repository = scope.ServiceProvider.GetService<IArtemisDataProvider>()!;
                if (repository is null)
                    return;

                var settings = await repository.GetHybridOrdersSettings(token).ConfigureAwait(false);
                // Static setters are used so that the synchronous BuildTrigger can read the
                // values. A trigger that is already running keeps its old interval until it is
                // rescheduled.
                IntervalSeconds = settings.GetPollSeconds();
                PushConnectedIntervalSeconds = settings.GetPushPollSeconds();
            }
            catch (Exception ex)
            {
                var log = App.Log;
                if (log is not null)
                    log.LogWarning(ex, "Hybrid: takty pollingu sa nepodarilo nacitat, pouziju sa defaulty ({Poll} s / {PushPoll} s).", IntervalSeconds, PushConnectedIntervalSeconds);
            }
        }

        public HybridOrdersSyncJob(
            ILogger<HybridOrdersSyncJob> logger,
            IServiceProvider serviceProvider)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        public async Task Execute(IJobExecutionContext ctx)
        {
            try
            {
                // A fresh scope per run keeps scoped services such as repositories from living
                // across ticks.
                using var scope = _serviceProvider.CreateScope()!;

                var currentServiceProvider = scope.ServiceProvider;
                IPersonService personService = currentServiceProvider.GetService<IPersonService>()!;
                // With nobody logged in the tick ends quietly, with no sync and no push-client
                // changes. It still counts as a successful run.
                if (personService?.IsPersonLogin != true)
                {
                    return;
                }

                var hybrid = currentServiceProvider.GetRequiredService<IHybridOrdersService>();
                // periodicky recheck zapnutia hybridu
                if (DateTime.Now - _lastEnabledCheck >= EnabledRecheck)
                {
                    _lastEnabledCheck = DateTime.Now;
                    // The timestamp is set before the await, so a failing refresh is not retried
                    // until the next 30 s window.
                    await hybrid.RefreshEnabledAsync(ctx.CancellationToken).ConfigureAwait(false);
                }

                var pushClient = AppServices.GetService<HybridOrdersPushClient>();
                if (!hybrid.IsEnabled)
                {
                    // The push connection is stopped whenever hybrid is off, so it never stays
                    // open for a disabled feature.
                    pushClient?.Stop();
                    return;
                }
                else
                {
                    // While an outage is simulated, the push client is stopped but the tick still
                    // goes on to pull and push.
                    if (AppServices.GetService<ICloudOutageSimulator>()?.IsOutageSimulated == true)
                        pushClient?.Stop();
                    else
                    {
                        pushClient?.EnsureStarted();
                        pushClient?.EnsureSubscriptions();
                    }
                }

                var jobData = ctx.MergedJobDataMap;
                // A missing key counts as false, so ordinary triggers run the full tick.
                var pushOnly = jobData.ContainsKey(PushOnlyKey) && jobData.GetBoolean(PushOnlyKey);
                if (pushOnly)
                {
                    await hybrid.PushPendingAsync(ctx.CancellationToken).ConfigureAwait(false);
                    // A push-only tick skips the pull, the lock touch and the status report.
                    return;
                }

                var preparesRefresh = jobData.ContainsKey(PreparesRefreshKey) && jobData.GetBoolean(PreparesRefreshKey);
                await RunFullAsync(hybrid, preparesRefresh, ctx.CancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ctx.CancellationToken.IsCancellationRequested)
            {
                // zrusenie pri odstavke Pokladne — planovane skoncenie, nie chyba
            }
            catch (Exception ex)
            {
                // Errors are logged here and rethrown as JobExecutionException so that
                // JobEventsListener marks the run Faulted.
                _logger.LogError(ex, "{Job} error {Key}", nameof(HybridOrdersSyncJob), ctx.JobDetail.Key);
                throw new JobExecutionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Buildovac triggeru — pri reload-e settings-u volajuci zavola <c>_scheduler.RescheduleJob(JobKey, BuildTrigger(...))</c>
        /// s novym intervalom. Bez hodnoty pouzije <see cref="IntervalSeconds"/> (ktoru nastavuje <see cref="ApplyIntervalsAsync"/>).<br/>
        /// Quartz trigger sa builduje synchronne, preto tu nie je async data load.
        /// </summary>
        public static ITrigger BuildTrigger(int? intervalSeconds = null, bool quiet = true)
        {
            // An explicit interval and the static default both pass through Clamp, so an
            // out-of-range config value cannot produce a zero or huge interval.
            int seconds = HybridOrdersSettings.Clamp(intervalSeconds ?? IntervalSeconds);
            var builder = TriggerBuilder.Create()
                .WithIdentity(JobKey.Name + "-trigger", JobKey.Group)
                .ForJob(JobKey)
                .StartAt(DateBuilder.FutureDate(FirstRunDelaySeconds, IntervalUnit.Second))
                .WithSimpleSchedule(x => x
                    .WithInterval(TimeSpan.FromSeconds(seconds))
                    .RepeatForever()
                    .WithMisfireHandlingInstructionNextWithRemainingCount());

            // Without the quiet key, JobEventsListener logs START/END info for every tick.
            if (quiet)
                builder = builder.UsingJobData(JobEventsListener.QuietLogKey, true);

            return builder.Build();
        }

        /// <summary>
        /// Jadro hybrid ticku: pull, pri <paramref name="preparesRefresh"/> sprava <see cref="PreparesChangedMessage"/>,
        /// potom push cakajucich zmien, obnova lockov a hlasenie stavu outboxu.
        /// </summary>
        /// <param name="hybrid">hybrid service.</param>
        /// <param name="preparesRefresh">po pull-e posle <see cref="PreparesChangedMessage"/>.</param>
        private static async Task RunFullAsync(IHybridOrdersService hybrid, bool preparesRefresh, CancellationToken token)
        {
            // The pull runs first so that pushes and lock touches act on the latest cloud state.
            await hybrid.PullAsync(token).ConfigureAwait(false);

            // The message is sent only after the pull, so listeners see the freshly pulled
            // prepares.
            if (preparesRefresh)
                await Messaging.Send(new PreparesChangedMessage()).ConfigureAwait(false);

            await hybrid.PushPendingAsync(token).ConfigureAwait(false);

            await hybrid.TouchLocksAsync(token).ConfigureAwait(false);

            // The outbox status is reported last, after the push has had its chance to drain it.
            await SyncStatusReporter.ReportIfOutboxChangedAsync(token).ConfigureAwait(false);
        }
    }
}
