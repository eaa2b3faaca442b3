/*
 * Creates automatic closing reports for the logged-in local tenant, driven by the AutoReports
 * block of the global settings. RunAsync resolves one author and creates any missing monthly
 * interval reports. It then creates a PLU report if the current period has none, mailing each new
 * report at once. Finally it drains the pending report and paper email queues. A static field
 * keeps the period whose empty PLU run was already logged, so it persists between runs within the
 * process.
 */
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Services;
using Artemis.Shared.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;
using Tools;

namespace Artemis.App.Jobs;

/// <summary>
/// Quartz job pre automaticke uzavierky a zasielanie reportov:
/// - kazdu hodinu: dorobenie mesacnych intervalovych uzavierok (catch-up od ActiveFrom),
/// - kazdu hodinu: vytvorenie PLU uzavierky, ked je za nastavene obdobie splatna,
/// - potom odoslanie nezaslanych uzavierok/tlaci emailom.
/// </summary>
[DisallowConcurrentExecution]
internal class AutoReportsJob : JobSyncBase<AutoReportsJob>, IJobSyncBaseProperty
{
    public static JobKey JobKey { get; } = new JobKey(typeof(AutoReportsJob).Name, "reports");

    /// <summary>Prve spustenie az chvilu po starte, nech app nabehne spravne.</summary>
    public const int FirstRunDelaySeconds = 180;

    /// <summary>Kazdu hodinu sa vykonava kontrola splatnosti a odosielania.</summary>
    public const int RunIntervalMinutes = 60;

    /// <summary>Maximalny catch-up: az 24 mesiacov.</summary>
    private const int MaxCatchUpMonths = 24;

    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Start of the PLU period whose empty-period message was already logged; set back to null
    /// after any successful PLU report, so a later empty period is logged again.
    /// </summary>
    private static DateTime? _pluEmptyForPeriod;

    public static bool SubscribeJobTag(string jobTag) => false;

    public static string JobDescription => AppResources.JobAutoReports;

    public static bool JobIsInternetRequired => false;

    public static bool JobUseStoreDurably => true;

    public AutoReportsJob(ILogger<AutoReportsJob> logger, IServiceProvider serviceProvider)
        : base(logger, null, serviceProvider)
    {
        this._serviceProvider = serviceProvider;
    }

    protected override Func<CancellationToken, IProgress<ProgressInfo>, Task> JobWork
        => (ct, pg) => RunAsync(ct);

    private async Task RunAsync(CancellationToken token)
    {
        // Nothing runs without a logged-in tenant or when the active tenant is not local; a
        // missing ITenantContext yields null, which also counts as not local.
        if (string.IsNullOrEmpty(App.LoggedInTenantId))
            return;

        if (_serviceProvider.GetService<ITenantContext>()?.IsActiveTenantLocal != true)
            return;

        using var scope = _serviceProvider.CreateScope();
        var sp = scope.ServiceProvider;

        var dataProvider = sp.GetRequiredService<IArtemisDataProvider>();
        var settingsRow = await dataProvider.GetGlobalSettings(token).ConfigureAwait(false);
        var auto = settingsRow?.RawSettings?.AutoReports;
        // Stops when there is no AutoReports block or both report kinds are disabled; pending
        // emails are then not processed either.
        if (auto == null || (!auto.PluEnabled && !auto.IntervalEnabled))
            return;

        // Resolved once and shared by interval and PLU reports; it may be null.
        var author = await ResolveAuthorAsync(dataProvider, token).ConfigureAwait(false);

        if (auto.IntervalEnabled)
            await RunIntervalReportsAsync(sp, auto, author, token).ConfigureAwait(false);

        if (auto.PluEnabled)
            await RunPluReportAsync(sp, dataProvider, auto, author, token).ConfigureAwait(false);

        // Math.Max turns a zero or negative per-run cap into 1. The paper dispatcher below runs
        // regardless of SendEmail.
        if (auto.SendEmail)
            await sp.GetRequiredService<IReportEmailDispatcher>()
                .ProcessPendingAsync(Math.Max(1, auto.MaxEmailsPerRun), token).ConfigureAwait(false);

        await sp.GetRequiredService<IPaperEmailDispatcher>()
            .ProcessPendingAsync(Math.Max(1, auto.MaxEmailsPerRun), token).ConfigureAwait(false);
    }

    private async Task RunIntervalReportsAsync(IServiceProvider sp, AutoReportSettings auto, ArtUser author, CancellationToken token)
    {
        var intervalService = sp.GetRequiredService<IIntervalReportService>();

        var now = DateTime.Now;
        // First day of the previous month, the latest month treated as closed, so the current
        // month is never created. Without ActiveFrom, only that month is considered.
        var lastClosedMonth = new DateTime(now.Year, now.Month, 1).AddMonths(-1);
        var fromMonth = auto.ActiveFrom ?? lastClosedMonth;
        var firstMonth = new DateTime(fromMonth.Year, fromMonth.Month, 1);

        if (firstMonth > lastClosedMonth)
            return;

        // strop dorabania: najviac MaxCatchUpMonths mesiacov spatne
        var catchUpFrom = lastClosedMonth.AddMonths(-(MaxCatchUpMonths - 1));
        // catchUpFrom lies 23 months before lastClosedMonth, so the loop covers at most 24 months
        // inclusive; older months are skipped with a warning, not created.
        if (firstMonth < catchUpFrom)
        {
            Logger.LogWarning("AutoReportsJob: catch-up intervalovych uzavierok orezany na {Months} mesiacov (od {From:yyyy-MM} namiesto {Requested:yyyy-MM}).",
                MaxCatchUpMonths, catchUpFrom, firstMonth);
            firstMonth = catchUpFrom;
        }

        // Loaded once before the loop; months created in this run are not added, which is harmless
        // because each month is visited only once.
        var existing = await intervalService.GetExistingPeriods(token).ConfigureAwait(false);

        for (var month = firstMonth; month <= lastClosedMonth; month = month.AddMonths(1))
        {
            token.ThrowIfCancellationRequested();

            // Month 7 of year Y gives Y*100+7; Contains only matches if the existing set uses the
            // same encoding.
            var period = month.Year * 100 + month.Month;
            if (existing.Contains(period))
                continue;

            // Failures are logged per month and the loop goes on, so one bad month does not block
            // later ones.
            try
            {
                var report = await intervalService.CreateMonthReport(month.Year, month.Month, author, token).ConfigureAwait(false);
                Logger.LogInformation("AutoReportsJob: vytvorena intervalova uzavierka za {Period}.", period);
                await sp.GetRequiredService<IReportEmailDispatcher>().SendIntervalReportAsync(report, false, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "AutoReportsJob: vytvorenie intervalovej uzavierky za {Period} zlyhalo.", period);
            }
        }
    }

    private async Task RunPluReportAsync(IServiceProvider sp, IArtemisDataProvider dataProvider, AutoReportSettings auto, ArtUser author, CancellationToken token)
    {
        var now = DateTime.Now;
        // Start of the current PLU period. Any period other than Day and Month steps back to
        // Monday: ((int)DayOfWeek + 6) % 7 maps Sunday 0 to 6 and Wednesday 3 to 2.
        var dueSince = GetPluDueSince((AutoReportPeriod)auto.PluPeriod, now);

        var last = await dataProvider.GetLastPluReport(token).ConfigureAwait(false);
        var since = last == null ? auto.ActiveFrom : last.CreateDate;

        // A report is due only when the last one, or ActiveFrom if none exists, predates the
        // period start; with neither, no PLU report is created automatically.
        if (since == null || since >= dueSince)
            return;

        try
        {
            var report = await sp.GetRequiredService<IPluReportService>().CreatePluReport(author, token).ConfigureAwait(false);
            _pluEmptyForPeriod = null;
            Logger.LogInformation("AutoReportsJob: vytvorena PLU uzavierka {PaperNo}.", report.PaperNo);
            await sp.GetRequiredService<IReportEmailDispatcher>().SendPluReportAsync(report, false, token).ConfigureAwait(false);
        }
        catch (MessageException)
        {
            //PLU uzavierka je splatna, ale od poslednej nie su nove predaje — zalogujeme len raz za obdobie
            if (_pluEmptyForPeriod != dueSince)
            {
                _pluEmptyForPeriod = dueSince;
                Logger.LogInformation("AutoReportsJob: PLU uzavierka je splatna, ale od poslednej nie su ziadne nove predaje.");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "AutoReportsJob: vytvorenie PLU uzavierky zlyhalo.");
        }
    }

    /// <summary>Zaciatok aktualneho obdobia, za ktore ma byt PLU uzavierka spravena.</summary>
    private static DateTime GetPluDueSince(AutoReportPeriod period, DateTime now) => period switch
    {
        AutoReportPeriod.Day => now.Date,
        AutoReportPeriod.Month => new DateTime(now.Year, now.Month, 1),
        _ => now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7))
    };

    /// <summary>Autor generovanych reportov — aktivny uzivatel s najvyssou rolou do urovne Editor, inak null.</summary>
    private async Task<ArtUser?> ResolveAuthorAsync(IArtemisDataProvider dataProvider, CancellationToken token)
    {
        try
        {
            var list = await dataProvider.SearchUsers(new LoadUsersArgs { ShowOnlyActive = true, LoadAllPages = true, IncludeSystemAccounts = true }, token).ConfigureAwait(false);
            // Active is checked again on top of ShowOnlyActive; only PersonType up to 30
            // qualifies, and system accounts are included. A null list or null items give a null
            // author.
            var editors = list?.Items?.Where(u => u.Active && u.PersonType <= 30);
            // Highest PersonType wins; on ties the stable ordering takes the first such user in
            // list order.
            var best = editors?.OrderByDescending(u => u.PersonType).FirstOrDefault();
            return best == null ? null : new ArtUser(best);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "AutoReportsJob: nepodarilo sa najst autora (Editor) — pouzije sa prihlaseny uzivatel.");
            // A failed lookup is not fatal; reports are then created with a null author.
            return null;
        }
    }
}
