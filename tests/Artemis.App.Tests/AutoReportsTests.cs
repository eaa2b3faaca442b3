/*
 * Runs AutoReportsJob through JobRunner on the local tenant's SQLite database and checks what it
 * writes: the monthly interval reports, the PLU report and the mails. The constructor waits for
 * the sync job service to start, creates the local tenant and signs in to it by setting
 * Settings.AppIdent and App.LoggedInTenantId. Dispose reverses this, resets the SQLite connection
 * pool before deleting the database file, and removes the mail folder. Each test seeds the
 * database through RunJob, which writes the settings row ahead of the sales rows, and reads the
 * results back with Rows.
 */
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Services;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Quartz;
using SQLite;

namespace Artemis.App.Tests;

/// <summary>
/// The automatic reports job on the signed-in local tenant, computed from the sales in its database.
/// </summary>
[Collection("app")]
public sealed class AutoReportsTests : IDisposable
{
    readonly ITenantContext _tenants = AppServices.GetService<ITenantContext>();

    static string DbPath => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(LocalTenant.Id));
    static string MailDir => Path.Combine(FileSystem.AppDataDirectory, "Mail");
    /// <summary>
    /// The first day of the previous month: with today in month M, it is day 1 of month M-1.
    /// </summary>
    static DateTime LastClosedMonth => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);

    public AutoReportsTests(AppFixture app)
    {
        // A constructor cannot await, so the wait for the started sync job service is taken with
        // .Result.
        Assert.True(AppFixture.WaitUntil(() => App.Services.SyncJobServiceState() == ServiceStateEnum.Started).Result);
        LocalTenant.Create(DbPath, _tenants);
        Settings.AppIdent = LocalTenant.Id;
        // As the sign-in to the local tenant sets it.
        App.LoggedInTenantId = LocalTenant.Id;
    }

    public void Dispose()
    {
        App.LoggedInTenantId = null;
        Settings.AppIdent = string.Empty;
        _tenants.Remove(LocalTenant.Id);
        // Resets the pooled async connections before the file is deleted, so none of them still
        // holds the database file.
        SQLiteAsyncConnection.ResetPool();
        File.Delete(DbPath);
        if (Directory.Exists(MailDir))
            Directory.Delete(MailDir, true);
    }

    /// <summary>Puts the automatic report settings and the rows into the tenant's database, then runs the job.</summary>
    static async Task RunJob(DateTime activeFrom, bool sendEmail, params object[] rows)
    {
        // Both report kinds are on, PLU reports are daily, and at most 50 mails go out per run.
        // ActiveFrom sets how far back the monthly interval reports are caught up.
        var settings = new AutoReportSettings { IntervalEnabled = true, PluEnabled = true, PluPeriod = (int)AutoReportPeriod.Day, ActiveFrom = activeFrom, SendEmail = sendEmail, EmailTo = "owner@bistro.test", MaxEmailsPerRun = 50 };
        using (var db = new SQLiteConnection(DbPath))
            foreach (var row in rows.Prepend(new GlobalSettingsRow { Id = 1, Json = JsonConvert.SerializeObject(new GlobalSettings { AutoReports = settings }) }))
            {
                // Each row's table is created before its insert; sqlite-net's CreateTable keeps an
                // existing table and its rows, so rows of one type can follow each other.
                db.CreateTable(row.GetType());
                db.Insert(row);
            }
        // RunAsync returns the exception the job ended with, so null means the job finished
        // without one.
        Assert.Null(await JobRunner.RunAsync(AutoReportsJob.JobKey, new JobDataMap(), null));
    }

    /// <summary>
    /// Builds one receipt row followed by one item row per line. Each item total is quantity times
    /// price, and the receipt total is their sum; for example, Coffee 2 × 2.5 plus Cake 1 × 5 gives
    /// 10, of which 4 was paid by card.
    /// </summary>
    static object[] Sale(string guid, DateTime at, decimal card, params (string Plu, string Name, decimal Quantity, decimal Price)[] lines)
        => lines.Select(l => (object)new ArtReceiptRecordItem { ReceiptGuid = guid, Plu = l.Plu, Name = l.Name, Quantity = l.Quantity, UnitPrice = l.Price, TotalValue = l.Quantity * l.Price })
            .Prepend(new ArtReceipt { Guid = guid, PaperNo = guid, CreateDate = at, CardValue = card, TotalValue = lines.Sum(l => l.Quantity * l.Price) })
            .ToArray();

    static List<T> Rows<T>() where T : new()
    {
        using var db = new SQLiteConnection(DbPath);
        return db.Table<T>().ToList();
    }

    [Fact]
    public async Task Job_catches_up_the_monthly_interval_reports_makes_the_PLU_report_and_mails_them()
    {
        // ActiveFrom lies two months before the last closed month, so three monthly reports are
        // expected. Sale r1 falls one month before the last closed month and r2 inside it.
        await RunJob(LastClosedMonth.AddMonths(-2), true,
            Sale("r1", LastClosedMonth.AddMonths(-1).AddDays(3), 4m, ("1", "Coffee", 2, 2.5m), ("2", "Cake", 1, 5m))
                .Concat(Sale("r2", LastClosedMonth.AddDays(10), 0m, ("1", "Coffee", 3, 2.5m))).ToArray());

        var intervals = Rows<ArtIntervalReport>().OrderBy(r => r.Period).ToList();
        Assert.Equal(new[] { -2, -1, 0 }.Select(m => LastClosedMonth.AddMonths(m)).Select(d => d.Year * 100 + d.Month), intervals.Select(r => r.Period));
        // The middle month holds r1 only: one receipt with total 10 and card 4, so cash is 10 − 4
        // = 6.
        Assert.Equal((1, 10m, 4m, 6m, "Petr Malý"), (intervals[1].ReceiptCount, intervals[1].TotalValue, intervals[1].CardValue, intervals[1].CashValue, intervals[1].AuthorName));
        var plu = Assert.Single(Rows<ArtPluReport>());
        // One PLU report covers both sales: 10 + 3 × 2.5 = 17.5. Coffee sells 2 + 3 = 5 pieces for
        // 12.5 and Cake 1 piece for 5.
        Assert.Equal(("PLU-0001", 17.5m), (plu.PaperNo, plu.TotalValue));
        Assert.Equal(new[] { ("1", 5m, 12.5m), ("2", 1m, 5m) }, Rows<ArtPluReportItem>().OrderBy(i => i.Plu).Select(i => (i.Plu, i.Quantity, i.TotalValue)));

        var mails = Directory.GetFiles(MailDir, "*.eml").Select(File.ReadAllText).ToList();
        // Four mails, which is one for each of the three interval reports plus one for the PLU
        // report, and every outbox row is marked sent.
        Assert.Equal(4, mails.Count);
        Assert.All(mails, m => Assert.StartsWith("To: owner@bistro.test", m));
        Assert.Contains(mails, m => m.Contains("Subject: PLU report PLU-0001") && m.Contains("Coffee"));
        Assert.All(Rows<EmailOutboxItem>(), e => Assert.NotNull(e.SentAt));
    }

    [Fact]
    public async Task Job_catches_up_at_most_24_months_makes_no_PLU_report_without_new_sales_and_mails_nothing_with_email_off()
    {
        var yesterday = DateTime.Today.AddDays(-1);
        // ActiveFrom lies 30 months back, yet only 24 monthly reports are expected, from 23 months
        // before the last closed month up to it. The only sale falls between the existing PLU
        // report's From and To, so no new PLU report is made.
        await RunJob(LastClosedMonth.AddMonths(-30), false,
            Sale("r1", yesterday.AddHours(-5), 0m, ("1", "Coffee", 1, 2.5m))
                .Append(new ArtPluReport { Guid = "p1", PaperNo = "PLU-0007", CreateDate = yesterday, From = yesterday.AddDays(-1), To = yesterday }).ToArray());

        var periods = Rows<ArtIntervalReport>().Select(r => r.Period).Order().ToList();
        Assert.Equal(24, periods.Count);
        var first = LastClosedMonth.AddMonths(-23);
        Assert.Equal(first.Year * 100 + first.Month, periods[0]);
        Assert.Equal("p1", Assert.Single(Rows<ArtPluReport>()).Guid);
        // With SendEmail off, no mail folder is created and no outbox row gets a SentAt.
        Assert.False(Directory.Exists(MailDir));
        Assert.All(Rows<EmailOutboxItem>(), e => Assert.Null(e.SentAt));
    }
}
