/*
 * Drives the backup and restore jobs, and the two restore pages, of the running app on a local
 * tenant named backuptest. The constructor waits for the sync job service, sets the settings a
 * backup records (ident, device name, culture, target folder), registers and activates the tenant
 * profile, writes three users to its database and writes its SarahFile. Tests then back up, delete
 * the users, restore and count the users again. Dispose removes the tenant, SarahFile, the
 * database and the files beside it, every preference in TouchedSettings and the backup folders, so
 * each test starts without leftovers.
 */
using System.IO.Compression;
using System.Text.Json;
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.ModelsMessages;
using Artemis.App.Platforms.Windows.Services;
using Artemis.App.Services;
using Artemis.App.ViewModels.Base;
using Artemis.App.ViewModels.Setup;
using Artemis.App.Views.Base;
using Artemis.App.Views.Setup;
using Artemis.Services;
using Artemis.Shared.Data;
using Artemis.UI.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Quartz;
using SQLite;

namespace Artemis.App.Tests;

/// <summary>
/// Backups and restores of a local tenant's database with data in it, run by their jobs.
/// </summary>
[Collection("app")]
public sealed class BackupTests : IDisposable
{
    const string Tenant = "backuptest";
    /// <summary>
    /// Every preference these tests or the jobs change. Dispose removes each key so that later
    /// tests read defaults.
    /// </summary>
    static readonly string[] TouchedSettings = { "AppIdent", "DeviceName", "CultureInfo", "LocalBackupFolder", "LocalBackupKeepCount",
        "LastBackupAt", "LastBackupAttemptAt", "LastBackupSucceeded", "LastBackupAttemptMode", "LastBackupErrorKind",
        "LocalBackupAutoEnabled", "LocalBackupMode", "LocalBackupIntervalDays", "LocalBackupHour" };

    readonly AppFixture _app;
    readonly ITenantContext _tenants = AppServices.GetService<ITenantContext>();
    /// <summary>
    /// A new temporary folder for each test instance, used as the local backup target and deleted
    /// in Dispose.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("artemis-backup-").FullName;

    public BackupTests(AppFixture app)
    {
        _app = app;
        Assert.True(AppFixture.WaitUntil(() => App.Services.SyncJobServiceState() == ServiceStateEnum.Started).Result);
        Settings.AppIdent = Tenant;
        Settings.DeviceName = "Till 1";
        Settings.GlobalCultureInfo = "sk";
        Settings.LocalBackupFolder = _folder;
        _tenants.AddOrUpdate(new TenantProfile { TenantId = Tenant, DisplayName = "Bistro", Type = TenantType.Local, VenueKind = TenantVenueKind.Restaurant });
        _tenants.SetActive(Tenant);
        using var db = new SQLiteConnection(DbPath);
        db.CreateTable<User>();
        for (var i = 1; i <= 3; i++)
            db.Insert(new User { Guid = "u" + i, Login = "user" + i, Active = true });
        // SarahFile lives in the log folder, and the backup zip is expected to carry it under the
        // same name.
        File.WriteAllText(SarahFile, "{\"port\":5000}");
    }

    public void Dispose()
    {
        _tenants.Remove(Tenant);
        File.Delete(SarahFile);
        SQLiteAsyncConnection.ResetPool();
        // The wildcard also takes the files next to the database, such as the .before-restore copy
        // a restore leaves.
        foreach (var file in Directory.GetFiles(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(Tenant) + "*"))
            File.Delete(file);
        foreach (var key in TouchedSettings)
            Preferences.Default.Remove(key);
        foreach (var dir in new[] { "CloudBackups", "GoogleDrive" }.Select(d => Path.Combine(FileSystem.AppDataDirectory, d)).Append(_folder))
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    static string SarahFile => Path.Combine(LogTools.LogDir, "setting.sarah." + Tenant + ".json");

    static string DbPath => Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(Tenant));

    static int Users()
    {
        using var db = new SQLiteConnection(DbPath);
        return db.Table<User>().Count();
    }

    static void DeleteUsers()
    {
        using var db = new SQLiteConnection(DbPath);
        db.DeleteAll<User>();
    }

    /// <summary>A head command on the rendered screen (its dialogs show once rendered).</summary>
    void Press(string command) => _app.Ui(() => { _app.Host.Render(); _app.Host.Command(command); return 0; });

    /// <summary>
    /// Runs a job by key and returns the exception it ended with, or null; the restore jobs read
    /// their input from the JobDataMap.
    /// </summary>
    static Task<Exception?> Run(JobKey job, JobDataMap? data = null) => JobRunner.RunAsync(job, data ?? new JobDataMap(), null);

    async Task<string> LocalBackup()
    {
        Assert.Null(await Run(BackupLocalDataJob.JobKey));
        // The newest backup.*.zip by write time is taken as the one the job just wrote.
        return Directory.GetFiles(_folder, "backup.*.zip").OrderBy(File.GetLastWriteTimeUtc).Last();
    }

    [Fact]
    public async Task Local_backup_job_writes_the_zip_rotates_by_days_and_records_the_result()
    {
        // Two earlier backups with write times set 10 and 20 days back, since rotation goes by
        // those times and not by name.
        var old = Path.Combine(_folder, "backup.x.y.1.zip");
        var older = Path.Combine(_folder, "backup.x.y.2.zip");
        File.WriteAllText(old, "");
        File.WriteAllText(older, "");
        File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-10));
        File.SetLastWriteTimeUtc(older, DateTime.UtcNow.AddDays(-20));
        Settings.LocalBackupKeepCount = 2;
        BackupResultChangedMessage? message = null;
        var recipient = new object();
        // Catches the result message the job sends through the weak messenger; the recipient is
        // unregistered at the end of the test.
        WeakReferenceMessenger.Default.Register<BackupResultChangedMessage>(recipient, (_, m) => message = m);

        var zipPath = await LocalBackup();

        // Rotation keeps the two newest days: today's backup and the one of 10 days ago.
        Assert.True(File.Exists(old));
        Assert.False(File.Exists(older));
        Assert.True(Settings.LastBackupAt > DateTime.UtcNow.AddMinutes(-5));
        Assert.True(message is { Succeeded: true, Mode: BackupMode.Local });
        using (var zip = ZipFile.OpenRead(zipPath))
        {
            // Both lists are sorted ordinally, so the assert checks that exactly these entries
            // exist, whatever their order in the archive.
            Assert.Equal(new[] { "art_tenants.json", "manifest.json", "setting.sarah." + Tenant + ".json", "settings.json", TenantPaths.GetDataDbName(Tenant) }.Order(StringComparer.Ordinal),
                zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            var manifest = JsonDocument.Parse(zip.GetEntry("manifest.json").Open()).RootElement;
            Assert.Equal(Tenant, manifest.GetProperty("appIdent").GetString());
            // The manifest records the tenant as appIdent and a schema version of 0 here; a
            // manifest that claims 99 is refused in the next test.
            Assert.Equal(0, manifest.GetProperty("dbSchemaVersion").GetInt32());
            var settings = JsonDocument.Parse(zip.GetEntry("settings.json").Open()).RootElement;
            Assert.Equal("Till 1", settings.GetProperty("global.deviceName").GetString());
            Assert.Contains("Bistro", new StreamReader(zip.GetEntry("art_tenants.json").Open()).ReadToEnd());
        }

        // A folder that cannot be made fails the job and is recorded as an unavailable target.
        Settings.LocalBackupFolder = old;
        Assert.IsAssignableFrom<IOException>(await Run(BackupLocalDataJob.JobKey));
        Assert.False(Settings.LastBackupSucceeded);
        Assert.Equal((int)BackupErrorKind.TargetUnavailable, Settings.LastBackupErrorKind);
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
    }

    [Fact]
    public async Task Restore_from_a_local_zip_brings_back_the_data_settings_and_tenant_profile()
    {
        // After the backup, every restored part is changed: the users are deleted, the device name
        // and culture are altered, the tenant's display name is blanked and SarahFile is deleted.
        var zipPath = await LocalBackup();
        DeleteUsers();
        Settings.DeviceName = "Other";
        Settings.GlobalCultureInfo = "cs";
        var profile = _tenants.ActiveTenant;
        profile.DisplayName = "";
        _tenants.AddOrUpdate(profile);
        File.Delete(SarahFile);

        // The zip path reaches the job through its JobDataMap under ZipFilePathKey.
        Assert.Null(await Run(RestoreLocalDataJob.JobKey, new JobDataMap { { RestoreLocalDataJob.ZipFilePathKey, zipPath } }));

        Assert.Equal(3, Users());
        // The restore keeps the database it replaced next to it as a .before-restore file.
        Assert.True(File.Exists(DbPath + ".before-restore"));
        Assert.Equal("Till 1", Settings.DeviceName);
        // The restored language is read back under the key the app's readers use.
        Assert.Equal("sk", Preferences.Default.Get("CultureInfo", ""));
        Assert.Equal("Bistro", _tenants.ActiveTenant.DisplayName);
        Assert.True(File.Exists(SarahFile));
    }

    [Fact]
    public async Task A_damaged_zip_a_corrupt_database_or_a_newer_schema_is_refused_and_the_database_kept()
    {
        var zipPath = await LocalBackup();
        DeleteUsers();

        // A newer schema in the manifest.
        var newer = Path.Combine(_folder, "newer.zip");
        // Each altered copy of the good zip carries exactly one fault, so a refusal can only come
        // from that fault.
        File.Copy(zipPath, newer);
        using (var zip = ZipFile.Open(newer, ZipArchiveMode.Update))
        {
            zip.GetEntry("manifest.json").Delete();
            using var writer = new StreamWriter(zip.CreateEntry("manifest.json").Open());
            writer.Write("{\"appIdent\":\"backuptest\",\"dbSchemaVersion\":99}");
        }
        // A database file that is no database: the integrity check fails and the old file comes back.
        var corrupt = Path.Combine(_folder, "corrupt.zip");
        File.Copy(zipPath, corrupt);
        using (var zip = ZipFile.Open(corrupt, ZipArchiveMode.Update))
        {
            zip.GetEntry(TenantPaths.GetDataDbName(Tenant)).Delete();
            using var writer = new StreamWriter(zip.CreateEntry(TenantPaths.GetDataDbName(Tenant)).Open());
            writer.Write(new string('x', 8192));
        }
        var damaged = Path.Combine(_folder, "damaged.zip");
        // Only the first 200 bytes of the zip are kept, cutting the archive short.
        File.WriteAllBytes(damaged, File.ReadAllBytes(zipPath)[..200]);

        foreach (var path in new[] { newer, corrupt, damaged })
        {
            // Every refused restore must leave the database as it was, with the users still
            // deleted, so the count stays 0.
            var error = await Run(RestoreLocalDataJob.JobKey, new JobDataMap { { RestoreLocalDataJob.ZipFilePathKey, path } });
            Assert.NotNull(error);
            Assert.Equal(0, Users());
        }
    }

    [Fact]
    public async Task Cloud_backup_is_listed_previewed_rotated_and_restored_and_a_changed_file_is_refused()
    {
        // With a keep count of 1 and two backups made, the list is expected to hold a single
        // backup.
        Settings.LocalBackupKeepCount = 1;
        Assert.Null(await Run(BackupCloudDataJob.JobKey));
        // Logs are flushed first, so the second backup, forced to include logs, finds them on
        // disk.
        LogTools.FlushLogs();
        Assert.Null(await Run(BackupCloudDataJob.JobKey, new JobDataMap { { BackupCloudDataJob.ForceIncludeLogsKey, true } }));
        var service = AppServices.GetService<IBackupDataService>();

        var backup = Assert.Single(await service.ListCloudApiBackupsAsync(10, 0));
        Assert.Equal(Settings.DeviceID, backup.DeviceId);
        // The listed backup's zip contains logs/ entries, so the one kept is the second, forced
        // backup.
        using (var zip = ZipFile.OpenRead(Path.Combine(FileSystem.AppDataDirectory, "CloudBackups", backup.Id + ".zip")))
            Assert.Contains(zip.Entries, e => e.FullName.StartsWith("logs/"));
        // The preview shows the metadata stored with the backup, including the device name as its
        // name, and no issue of Error severity.
        var preview = await service.GetCloudApiRestorePreviewAsync(backup.Id, default);
        Assert.Equal("Till 1", preview.Metadata.Name);
        Assert.DoesNotContain(preview.Issues, i => i.Severity == BackupRestoreIssueSeverity.Error);

        DeleteUsers();
        Assert.Null(await Run(RestoreCloudDataJob.JobKey, new JobDataMap { { RestoreCloudDataJob.BackupIdKey, backup.Id } }));
        Assert.Equal(3, Users());

        DeleteUsers();
        // Appending one character changes the stored file, so the restore is refused and the users
        // stay deleted.
        File.AppendAllText(Path.Combine(FileSystem.AppDataDirectory, "CloudBackups", backup.Id + ".zip"), "x");
        Assert.NotNull(await Run(RestoreCloudDataJob.JobKey, new JobDataMap { { RestoreCloudDataJob.BackupIdKey, backup.Id } }));
        Assert.Equal(0, Users());
    }

    [Fact]
    public async Task Google_drive_backup_keeps_the_newest_is_previewed_and_restored()
    {
        Settings.LocalBackupKeepCount = 1;
        Assert.Null(await Run(BackupGoogleDriveDataJob.JobKey));
        await Task.Delay(1100); // the ZIP name carries the second
        Assert.Null(await Run(BackupGoogleDriveDataJob.JobKey));
        // The restore page's list and preview show what the backup was uploaded with.
        Settings.LocalBackupMode = (int)BackupMode.GoogleDrive;
        // The view model is created on the UI thread and fills its list by itself; the test waits
        // until the one kept backup appears.
        var vm = _app.Ui(() => new BackupChooseFromServerViewModel());
        Assert.True(await AppFixture.WaitUntil(() => vm.Backups.Count == 1));
        _app.Ui(() => vm.SelectedBackup = vm.Backups[0]);
        // The zip lies under GoogleDrive/Artemis Backups in the app data folder, named by the
        // backup id. Its length, the device id and the app version with build must match the
        // preview.
        var zip = new FileInfo(Path.Combine(FileSystem.AppDataDirectory, "GoogleDrive", "Artemis Backups", vm.SelectedBackup.Id));
        Assert.Equal((zip.Length, Settings.DeviceID, AppInfo.VersionString + "." + AppInfo.BuildString),
            (vm.Preview.SizeBytes, vm.Preview.DeviceId, vm.Preview.AppVersion));

        DeleteUsers();
        // The restore runs through the view model's command on the UI thread, as the page would
        // run it.
        await _app.Ui(() => vm.RestoreCommand.ExecuteAsync(null));
        Assert.Equal(3, Users());
    }

    [Fact]
    public async Task Reschedule_sets_the_backup_trigger_from_the_settings()
    {
        var scheduler = App.Services.GetScheduler();
        // The trigger that RescheduleLocalBackupAsync replaces according to the settings.
        var key = new TriggerKey("LocalBackupTrigger", "backup");
        Settings.LocalBackupAutoEnabled = true;
        Settings.LocalBackupMode = (int)BackupMode.GoogleDrive;
        Settings.LocalBackupIntervalDays = 2;
        Settings.LocalBackupHour = 3;
        // With the last backup just now, a 2-day interval and hour 3, the next firing is expected
        // two days from today at 03:00 local time. The GoogleDrive mode selects
        // BackupGoogleDriveDataJob.
        Settings.LastBackupAt = DateTime.UtcNow;

        await SyncJobServiceWindows.RescheduleLocalBackupAsync();
        var trigger = await scheduler.GetTrigger(key);
        Assert.Equal(BackupGoogleDriveDataJob.JobKey, trigger.JobKey);
        Assert.Equal(DateTime.Today.AddDays(2).AddHours(3), trigger.GetNextFireTimeUtc()?.LocalDateTime);

        // Mode Off makes the reschedule remove the trigger.
        Settings.LocalBackupMode = (int)BackupMode.Off;
        await SyncJobServiceWindows.RescheduleLocalBackupAsync();
        Assert.Null(await scheduler.GetTrigger(key));
    }

    [Fact]
    public async Task The_two_pages_list_the_backups_and_start_a_restore()
    {
        // The pages open over the shell's current page, as from the home page's backup card.
        var placeholder = _app.Ui(() => Shell.Current.CurrentItem == null ? new ShellContent { Content = new ContentPage() } : null);
        // A placeholder shell item is added only when the shell has no current item, and it is
        // removed at the end of the test.
        if (placeholder != null)
            _app.Ui(() => { Shell.Current.Items.Add(placeholder); return 0; });

        // Local folder: choose the file, confirm, then the success message.
        await LocalBackup();
        DeleteUsers();
        var local = _app.Ui(() => new BasicChooseFileInDirectoryPage());
        await _app.Ui(() => Shell.Current.Navigation.PushAsync(local));
        Press("#"); // the head renders its screen when idle
        var localVm = (BasicChooseFileInDirectoryViewModel)local.BindingContext;
        // Selecting the file in the list starts its restore (the page's ItemSelected).
        _app.Ui(() => localVm.SelectedFile = Assert.Single(localVm.FilesInDir));
        // "accept" confirms the restore, then closes the message of its success; the choice is then cleared.
        Assert.True(await AppFixture.WaitUntil(() => { Press("accept"); return _app.Ui(() => localVm.SelectedFile == null); }, 60));
        Assert.Equal(3, Users());
        await _app.Ui(() => Shell.Current.Navigation.PopAsync());

        // Cloud: pick the backup, see its preview, restore; the page closes.
        Assert.Null(await Run(BackupCloudDataJob.JobKey));
        DeleteUsers();
        var server = _app.Ui(() => new BackupChooseFromServerPage());
        await _app.Ui(() => Shell.Current.Navigation.PushModalAsync(server));
        var serverVm = (BackupChooseFromServerViewModel)server.BindingContext;
        Assert.True(await AppFixture.WaitUntil(() => serverVm.Backups.Count == 1));
        _app.Ui(() => serverVm.SelectedBackup = serverVm.Backups[0]);
        // Waits until the preview for the chosen backup has loaded, recognised by its device id.
        Assert.True(await AppFixture.WaitUntil(() => serverVm.Preview?.DeviceId == Settings.DeviceID));
        await _app.Ui(() => serverVm.RestoreCommand.ExecuteAsync(null));
        Assert.Equal(3, Users());
        // After a successful restore the modal page closes, so the modal stack empties.
        Assert.True(await AppFixture.WaitUntil(() => _app.Ui(() => Shell.Current.Navigation.ModalStack.Count) == 0));
        if (placeholder != null)
            _app.Ui(() => Shell.Current.Items.Remove(placeholder));
    }
}
