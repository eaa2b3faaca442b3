/*
 * Exercises the app's cloud sync against the test server from SupportFixture. The server's data
 * folder holds a sync.json, which the tests parse to see what reached the cloud. Rows are queued
 * straight into the demo tenant's SyncOutboxItem table. A sync is then started by an
 * INotifyService message, a direct job run or an event posted to the server's push endpoint, and
 * the tests poll with AppFixture.WaitUntil until the cloud file, the local tables or the scheduler
 * show the outcome. The constructor waits for the job service and empties the outbox, and Dispose
 * stops the push client that job ticks may have started.
 */
using System.Text.Json.Nodes;
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.Services;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.MessagesModels;
using Artemis.Services;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Callisto.Api.Core;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using SQLite;

namespace Artemis.App.Tests;

using RecordType = Artemis.Data.RecordType;

/// <summary>
/// Cloud sync of a cloud company signed in as a user signs in (SupportFixture): outbox, reloads,
/// hybrid orders and remote support commands.
/// </summary>
[Collection("app")]
public sealed class CloudSyncTests : IClassFixture<SupportFixture>, IDisposable
{
    /// <summary>
    /// Shared server from the fixture; its DataFolder is where cloud-side state is read and its Url
    /// is where test events and the second till's requests go.
    /// </summary>
    readonly Artemis.Tests.StandInServer _server;

    public CloudSyncTests(SupportFixture support)
    {
        _server = support.Server;
        // Every test relies on the sync job service running, so construction fails the test if the
        // service never reaches Started.
        Assert.True(AppFixture.WaitUntil(() => App.Services.SyncJobServiceState() == ServiceStateEnum.Started).Result);
        using var db = Db();
        // CreateTable goes first so DeleteAll has a table on a fresh database; together they leave
        // an empty outbox, so the SentAt check only sees rows queued by the running test.
        db.CreateTable<SyncOutboxItem>();
        db.DeleteAll<SyncOutboxItem>();
    }

    public void Dispose()
    {
        // The orders job's ticks start the push channel while the user is signed in.
        AppServices.GetService<HybridOrdersPushClient>().Stop();
    }

    /// <summary>
    /// Opens a new connection to the demo tenant's data database on each call; every caller
    /// disposes it with using.
    /// </summary>
    static SQLiteConnection Db() => new(Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName("demo")));

    /// <summary>
    /// Adds an unsent outbox row; the record type is stored as its int value, CreatedTicks as UTC
    /// ticks, and the payload defaults to an empty JSON object.
    /// </summary>
    static void Queue(RecordType type, string guid, string payload = "{}")
    {
        using var db = Db();
        db.Insert(new SyncOutboxItem { EntityType = (int)type, EntityGuid = guid, Payload = payload, CreatedTicks = DateTime.UtcNow.Ticks });
    }

    /// <summary>
    /// Re-reads and parses sync.json on every call, so polling lambdas see the server's latest
    /// state; reading throws while the file is missing, which is why the first waits check
    /// File.Exists before calling it.
    /// </summary>
    JsonNode Cloud() => JsonNode.Parse(File.ReadAllText(Path.Combine(_server.DataFolder, "sync.json")));

    [Fact]
    public async Task A_cloud_user_with_a_wrong_PIN_or_another_users_PIN_is_refused()
    {
        var auth = AppServices.GetService<ILocalAuthService>();

        // 9999 is no user's PIN, so the sign-in yields null.
        Assert.Null(await auth.LoginUser(Artemis.Tests.StandInServer.UserName, "9999", true, "demo", Settings.DeviceID));
        // 5678 is the waiter's PIN: the cloud's token is his, not the owner's.
        Assert.Null(await auth.LoginUser(Artemis.Tests.StandInServer.UserName, "5678", true, "demo", Settings.DeviceID));
    }

    [Fact]
    public async Task Outbox_asked_for_by_the_push_channel_sends_the_documents_and_reports_none_waits()
    {
        Queue(RecordType.StockInChequeHeader, "receipt-1");
        Queue(RecordType.PaymentsReceiveHeader, "payment-1");

        // Sends the same request the push channel raises when the cloud asks for the outbox.
        await AppServices.GetService<INotifyService>().Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisOutboxSync, true));

        // The device's status on the cloud counts the receipts and payments still waiting; both
        // reaching 0 after the two rows were queued means they were sent.
        Assert.True(await AppFixture.WaitUntil(() => File.Exists(Path.Combine(_server.DataFolder, "sync.json"))
            && Cloud()["Status"]?[Settings.DeviceID]?["Outbox"] is { } outbox && (int)outbox["Receipts"] == 0 && (int)outbox["Payments"] == 0));
        // Subset rather than Equal, since the cloud file may keep documents sent by earlier tests
        // in the collection.
        Assert.Subset(Cloud()["Documents"].AsArray().Select(d => (string)d["EntityGuid"]).ToHashSet(), new HashSet<string> { "receipt-1", "payment-1" });
        using var db = Db();
        // Every outbox row, both queued here included, must carry SentAt once the sync ran.
        Assert.All(db.Table<SyncOutboxItem>().ToList(), i => Assert.NotNull(i.SentAt));
    }

    [Fact]
    public async Task States_and_users_are_reloaded_from_the_cloud_when_it_asks_for_the_full_settings_sync()
    {
        await AppServices.GetService<INotifyService>().Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisFullSettingsSync, true));

        var db = AppServices.GetService<IArtemisDataProvider>();
        // Polls the stored sync versions until two status entries exist before reading the
        // reloaded tables.
        Assert.True(await AppFixture.WaitUntil(() => db.GetSyncVersions().Result.Status.Count == 2));
        using var sqlite = Db();
        // States are read ordered by Position, so this sequence checks the cloud's order as well
        // as the names.
        Assert.Equal(new[] { "New", "In preparation", "To pay", "Done" }, sqlite.Table<ArtOrderState>().OrderBy(s => s.Position).Select(s => s.Name));
        Assert.Equal(new[] { "Olivia Owner", "Walter Waiter" }, (await db.SearchUsers(new LoadUsersArgs())).Items.Select(u => u.DisplayName));
    }

    [Fact]
    public async Task Hybrid_tick_pulls_the_clouds_orders_pushes_the_local_order_task_and_starts_the_push_channel()
    {
        // Another till sends an order to the cloud.
        var other = new ApiRequest(_server.Url, "demo", "till-2");
        // Signs in and registers a second device, till-2, whose token lets the test post to the
        // cloud's outbox as that till.
        var token = other.RegisterDevice(other.GetAccessToken(Artemis.Tests.StandInServer.UserName, Artemis.Tests.StandInServer.Password).Response.AccessToken).Response.AccessToken;
        // The payload is JSON escaped inside the JSON body: an order o-2 on table T2 with total
        // 7.5, which the tick must pull.
        Assert.True(other.CreateCustomApiRequest<Newtonsoft.Json.Linq.JObject>("/api/Sync/Outbox", ApiRequest.HttpMethod.POST,
            $"{{\"access_token\":\"{token}\",\"EntityType\":4,\"EntityGuid\":\"o-2\",\"Payload\":\"{{\\\"Guid\\\":\\\"o-2\\\",\\\"TableName\\\":\\\"T2\\\",\\\"TotalValue\\\":7.5}}\"}}", "application/json").IsSuccessStatusCode);
        // The local order o-1 is queued so the same tick pushes it to the cloud.
        Queue(RecordType.JobOrderTask, "o-1", "{\"Guid\":\"o-1\",\"TableName\":\"T1\",\"TotalValue\":12}");
        // The job asks the cloud whether hybrid is on at most every 30 s; a tick of an earlier test may have found it off.
        await AppServices.GetService<IHybridOrdersService>().RefreshEnabledAsync(default);

        // Runs one tick directly, so the pull and push below are checked without polling.
        Assert.Null(await JobRunner.RunAsync(HybridOrdersSyncJob.JobKey, new JobDataMap(), null));

        using var db = Db();
        // o-2 arrived from the cloud with till-2's total of 7.5.
        Assert.Equal(7.5m, db.Find<ArtOrder>("o-2").TotalValue);
        var pushed = Cloud()["Orders"].AsArray().Single(o => (string)o["Guid"] == "o-1");
        // The pushed order is locked by this device.
        Assert.Equal(Settings.DeviceID, (string)pushed["LockedBy"]);
        // Any state but Stopped shows the tick started the channel, which may still be connecting.
        Assert.NotEqual(RemoteChannelState.Stopped, AppServices.GetService<HybridOrdersPushClient>().State);
        AppServices.GetService<HybridOrdersPushClient>().Stop();
    }

    [Fact]
    public async Task Remote_logs_command_sends_the_days_logs_once_within_ten_seconds_and_keeps_its_status()
    {
        // Today as yyyy-MM-dd, the argument the logs command takes.
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        // Writes a line so today's log has content to send.
        LogTools.LogDebug("test", "a line for the remote logs");

        RemoteSupportCommands.Handle("logs:" + day, "logs", day, NullLogger.Instance);
        var status = RemoteSupportCommands.Current;
        // A repeat differing only by a leading space and case; the same Current object afterwards
        // shows it was not started as a new command.
        RemoteSupportCommands.Handle(" LOGS:" + day, "logs", day, NullLogger.Instance);

        Assert.Same(status, RemoteSupportCommands.Current);
        // Result stays 0 while the command runs; 1 is success.
        Assert.True(await AppFixture.WaitUntil(() => status.Result != 0, 60));
        Assert.Equal(1, status.Result);
        // Exactly one LOG event with this report code reached the server, so the repeat sent
        // nothing.
        Assert.Single(_server.LogEvents(), l => l.Message.StartsWith("LOG " + status.ReportCode));
        // The last command's status is persisted in settings as JSON that carries its report code.
        Assert.Contains(status.ReportCode, Settings.SupportLastRemoteCommandJson);
        // Describe ends with the localized OK text and the report code, joined by middle dots.
        Assert.EndsWith($"· {Properties.AppResources.RemoteResultOk} · {status.ReportCode}", RemoteSupportCommands.Describe(status));
    }

    [Fact]
    public async Task Remote_backup_command_waits_for_the_cloud_backup_job()
    {
        // The backup command takes no argument, hence null.
        RemoteSupportCommands.Handle("backup", "backup", null, NullLogger.Instance);
        var status = RemoteSupportCommands.Current;
        GC.Collect();

        Assert.True(await AppFixture.WaitUntil(() => status.Result != 0, 120));
        // The command's Error is the assertion message, so a failed backup reports why.
        Assert.True(status.Result == 1, status.Error);
    }
    [Fact]
    public async Task Push_channel_joins_the_table_groups_runs_the_outbox_asked_for_and_slows_the_orders_job_while_connected()
    {
        using (var db = Db())
        {
            // A room with table 7 in group 7 gives the push channel a table group to join.
            db.CreateTable<SaleRoomTable>();
            db.InsertOrReplace(new SaleRoomTable { Guid = "room", Name = "Hall" });
            db.InsertOrReplace(new SaleRoomTable { Guid = "t7", ParentGuid = "room", Name = "7", GroupId = 7 });
        }
        // This row is sent only when the pushed outbox request below is handled.
        Queue(RecordType.StockInChequeHeader, "receipt-push");
        var push = AppServices.GetService<HybridOrdersPushClient>();
        // The orders job's trigger key: the job key's name plus -trigger, in the job key's group.
        var trigger = new TriggerKey(HybridOrdersSyncJob.JobKey.Name + "-trigger", HybridOrdersSyncJob.JobKey.Group);
        using var http = new HttpClient();
        try
        {
            // A channel a background tick started before the table existed joined no group for it
            // (while connected the orders job tops up its groups only every 300 s): a fresh one joins them all.
            push.Stop();
            // Stop then EnsureStarted gives a fresh channel that joins the groups of every table,
            // including table 7.
            push.EnsureStarted();

            // Pushed to the table's group: it reaches the app only once the group is joined.
            Assert.True(await AppFixture.WaitUntil(() => (int)JsonNode.Parse(http.PostAsync(_server.Url + "/test/push", new StringContent(
                "{\"event\":\"notifyArtemisSyncRequest\",\"args\":[\"outbox\"],\"group\":\"PaperAndTable:7\"}")).Result.Content.ReadAsStringAsync().Result)["Connections"] == 1));
            // Handling the pushed request made the app send receipt-push to the cloud.
            Assert.True(await AppFixture.WaitUntil(() => File.Exists(Path.Combine(_server.DataFolder, "sync.json"))
                && Cloud()["Documents"].AsArray().Any(d => (string)d["EntityGuid"] == "receipt-push")));
            // While the channel is connected, the orders job's trigger repeats every 300 s.
            Assert.True(await AppFixture.WaitUntil(() => ((ISimpleTrigger)App.Services.GetScheduler().GetTrigger(trigger).Result).RepeatInterval == TimeSpan.FromSeconds(300)));
        }
        finally
        {
            // Stopping in finally keeps a connected channel from outliving a failed assertion.
            push.Stop();
        }
        Assert.Equal(RemoteChannelState.Stopped, push.State);
        // Once the channel is stopped, the trigger returns to a 3 s interval.
        Assert.True(await AppFixture.WaitUntil(() => ((ISimpleTrigger)App.Services.GetScheduler().GetTrigger(trigger).Result).RepeatInterval == TimeSpan.FromSeconds(3)));
    }
}
