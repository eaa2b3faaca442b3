using System.Text.Json;
using Artemis.App.Helpers;
using Artemis.App.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Artemis.App.Tests;

[Collection("app")]
public class UsageAdvisorTests(AppFixture app)
{
    [Fact]
    public async Task Tips_come_from_the_usage_files_and_go_away_when_dismissed_or_snoozed()
    {
        var advisor = AppServices.ServiceProvider.GetRequiredService<IUsageAdvisorService>();
        var lastBackup = Settings.LastBackupAt;
        // Twelve past days with a work-shift report and never an interval report, no backup ever.
        var file = Path.Combine(app.AppData, "usage", $"usage_test_{Guid.NewGuid():N}.jsonl");
        File.WriteAllLines(file, Enumerable.Range(20, 12).Select(d => JsonSerializer.Serialize(new
        {
            Timestamp = DateTimeOffset.Now.AddDays(-d),
            Level = "Information",
            MessageTemplate = "{ev}",
            Properties = new { ev = "report.workshift" },
        })));
        Settings.LastBackupAt = DateTime.MinValue;
        try
        {
            var profile = await advisor.GetProfileAsync(forceRebuild: true);
            Assert.Equal(12, profile.Days("report.workshift"));
            Assert.True(profile.ActiveDays >= 12);

            var tips = (await advisor.GetTipsAsync()).Select(t => t.RuleId).ToList();
            Assert.True(tips.IndexOf("Backup") >= 0 && tips.IndexOf("Backup") < tips.IndexOf("IntervalReports"), string.Join(",", tips));

            await advisor.DismissTipAsync("Backup");
            await advisor.SnoozeTipAsync("IntervalReports");
            tips = (await advisor.GetTipsAsync()).Select(t => t.RuleId).ToList();
            Assert.DoesNotContain("Backup", tips);
            Assert.DoesNotContain("IntervalReports", tips);
        }
        finally
        {
            File.Delete(file);
            Settings.UsageAdvisorTipsState = string.Empty;
            Settings.LastBackupAt = lastBackup;
            await advisor.GetProfileAsync(forceRebuild: true);
        }
    }
}
