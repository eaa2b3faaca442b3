/*
 * Checks start-up and app-level behaviour on the shared running app of the "app" collection: usage
 * tracking and the sync scheduler at start, logging, theme and language, hiding the window on
 * close, when activating a tenant needs a restart, a triggered job's recorded state, and opening
 * the cloud web page with the user's token.
 */
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Quartz;

namespace Artemis.App.Tests;

[Collection("app")]
public class StartTests(AppFixture app)
{
    [Fact]
    public async Task Start_runs_OnStart_jobs_and_starts_the_sync_service()
    {
        // OnStart tracked the start in the usage file and started the scheduler.
        var usageDir = Path.Combine(app.AppData, "usage");
        // The usage folder and file may not exist yet, so the test polls until some file there
        // mentions app.start.
        Assert.True(await AppFixture.WaitUntil(() => Directory.Exists(usageDir)
            && Directory.EnumerateFiles(usageDir).Any(f => File.ReadAllText(f).Contains("app.start"))));
        Assert.True(await AppFixture.WaitUntil(() => App.Services.SyncJobServiceState() == ServiceStateEnum.Started));

        // Logging goes to the log folder.
        LogTools.FlushLogs();
        Assert.True(await AppFixture.WaitUntil(() => Directory.EnumerateFiles(LogTools.LogDir, "log_*.log").Any()));
    }

    [Fact]
    public void Theme_and_language_preferences_are_applied_at_start()
    {
        Assert.Equal(AppTheme.Dark, app.Ui(() => Application.Current.UserAppTheme));
        // The saved language (Settings.CultureInfo, "en" by default) as its resource culture.
        Assert.Equal("en-GB", System.Globalization.CultureInfo.DefaultThreadCurrentUICulture?.Name);
    }

    [Fact]
    public void The_windows_X_hides_it_to_the_tray()
    {
        app.Command("close");
        // Closing hides the window instead of ending the app, so the window still exists and
        // reports itself as not visible.
        Assert.False(app.Ui(() => Platforms.Windows.Helpers.WindowStateHelper.GetAppWindow(Application.Current.Windows[0]).IsVisible));
    }

    [Fact]
    public void Restart_is_required_only_for_another_tenant_than_the_boot_tenant()
    {
        // Traced cases: with no boot tenant nothing needs a restart; with boot tenant "ABC", "abc"
        // matches ignoring case, while "xyz" and null differ and need one. BootTenantId is reset
        // at the end for later tests.
        App.BootTenantId = null;
        Assert.False(App.RequiresRestartToActivate("a"));
        App.BootTenantId = "ABC";
        Assert.False(App.RequiresRestartToActivate("abc"));
        Assert.True(App.RequiresRestartToActivate("xyz"));
        Assert.True(App.RequiresRestartToActivate(null));
        App.BootTenantId = null;
    }

    [Fact]
    public async Task Triggered_job_runs_and_its_state_is_recorded()
    {
        Assert.True(await AppFixture.WaitUntil(() => App.Services.SyncJobServiceState() == ServiceStateEnum.Started));
        // The state entry is taken before the trigger and then polled, so the same object is seen
        // going from Running to Completed.
        var state = App.Services.GetJobsDetailState().Single(j => j.JobKey.Equals(TickTockJob.Key));

        await App.Services.GetScheduler().TriggerJob(TickTockJob.Key);

        Assert.True(await AppFixture.WaitUntil(() => state.JobState == JobStateEnum.Running));
        Assert.NotNull(state.StartRun);
        // Completion is given a longer limit, 30, than the other waits.
        Assert.True(await AppFixture.WaitUntil(() => state.JobState == JobStateEnum.Completed, 30));
        Assert.NotNull(state.Duration);
    }

    [Fact]
    public async Task Cloud_web_opens_over_the_home_page_with_the_users_token()
    {
        var person = (Artemis.Shared.Api.PersonService)AppServices.GetService<Artemis.Shared.Api.IAuthPerson>();
        person.UserCredentials = new Artemis.Shared.Data.CredentialsTokenBase { AccessToken = "user-token" };
        try
        {
            // The path and its query are escaped into ReturnUrl after the token, so
            // "/reports?day=1" becomes %2Freports%3Fday%3D1.
            await app.Ui(() => AppServices.GetService<Services.INavigationAppService>().OpenCloudWebAsync("/reports?day=1"));

            Assert.True(await AppFixture.WaitUntil(() => app.Ui(() => Shell.Current.Navigation.NavigationStack.LastOrDefault()) is Views.Base.WebViewPage));
            Assert.Equal("//HomePage/web-open", app.Ui(() => Shell.Current.CurrentState.Location.ToString()));
            var url = app.Ui(() => ((UrlWebViewSource)((WebView)((ContentPage)Shell.Current.Navigation.NavigationStack.Last()).Content).Source).Url);
            Assert.Contains("/api/OpenApp?access_token=user-token&ReturnUrl=%2Freports%3Fday%3D1&myMenu=true", url);
        }
        finally
        {
            // Clears the token set above and returns to sign-in so later tests start signed out.
            person.ClearUser();
            await app.Ui(() => Shell.Current.GoToAsync("//SignInPage"));
        }
    }
}
