/*
 * Lists up to ListSize backups from Google Drive or the cloud API. The source is fixed from
 * Settings.LocalBackupMode when the instance is built. Selecting a row loads its preview, and
 * RestoreAsync runs the matching restore job through JobRunner, raising RequestClose with Restored
 * only on success. Back steps from the preview to the list, then closes with Cancelled. IsBusy and
 * StatusText are shared by listing, preview and restore.
 */
using System.Collections.ObjectModel;
using Artemis.App;
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.App.ViewModels.Setup;
using Artemis.Data;
using Artemis.Shared.Data;
using Artemis.Shared.Models;
using CommunityToolkit.Mvvm.Input;
using Quartz;

namespace Artemis.UI.ViewModels
{
    /// <summary>
    /// The backups of the remote target (Google Drive in that backup mode, else the cloud), the
    /// preview of the one chosen and its restore by its job.
    /// </summary>
    public partial class BackupChooseFromServerViewModel : BaseViewModel
    {
        private const int ListSize = 50;

        private readonly IBackupDataService _backupService = AppServices.GetService<IBackupDataService>();
        /// <summary>
        /// Read once per instance, this picks the list source, the preview path and the restore
        /// job, so a later change of backup mode doesn't affect a page that is already open.
        /// </summary>
        private readonly bool _fromGoogleDrive = Settings.LocalBackupMode == (int)BackupMode.GoogleDrive;
        private BackupMetadataDto _selectedBackup;
        private BackupUploadMetadataDto _preview;
        private string _statusText;
        private bool _isBusy;

        public BackupChooseFromServerViewModel()
        {
            // Started without awaiting, since a constructor can't await; Backups fills in when the
            // call finishes.
            _ = LoadBackupsAsync();
        }

        /// <summary>Raised when the page should close, with how the choice ended.</summary>
        public event Action<BackupRestoreResult> RequestClose;

        public string Title => AppResources.TitleBackupChooseFromServer;

        /// <summary>Drive files are listed as backups with their file name, time and the metadata uploaded with them.</summary>
        public ObservableCollection<BackupMetadataDto> Backups { get; } = new();

        public ObservableCollection<string> Issues { get; } = new();

        public BackupMetadataDto SelectedBackup
        {
            get => _selectedBackup;
            set
            {
                // SetProperty returns true only on a change, so picking the same row again doesn't
                // reload, and null (from Back) loads nothing.
                if (SetProperty(ref _selectedBackup, value) && value != null)
                    _ = LoadPreviewAsync(value);
            }
        }

        public BackupUploadMetadataDto Preview
        {
            get => _preview;
            private set
            {
                SetProperty(ref _preview, value);
                OnPropertyChanged(nameof(IsPreviewVisible));
            }
        }

        /// <summary>
        /// True as soon as a row is selected, even while Preview is still null during a cloud load;
        /// it is re-announced only when Preview is set.
        /// </summary>
        public bool IsPreviewVisible => _selectedBackup != null;

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        [RelayCommand]
        private async Task LoadBackupsAsync()
        {
            IsBusy = true;
            var list = _fromGoogleDrive
                ? (await _backupService.ListGoogleDriveBackupsAsync(ListSize))
                    .Select(f => new BackupMetadataDto { Id = f.Id, Name = f.Name, CreatedAt = f.CreatedAt, DeviceId = f.DeviceId, AppVersion = f.AppVersion, SizeBytes = f.SizeBytes }).ToList()
                : (await _backupService.ListCloudApiBackupsAsync(ListSize, 0)).ToList();
            // Cleared after the await, so the old rows stay on screen until the new list arrives.
            Backups.Clear();
            foreach (var backup in list)
                Backups.Add(backup);
            StatusText = list.Count == 0 ? AppResources.FrmBackupChooseEmpty : string.Empty;
            IsBusy = false;
        }

        private async Task LoadPreviewAsync(BackupMetadataDto backup)
        {
            Issues.Clear();
            Preview = null;
            if (_fromGoogleDrive)
            {
                // Drive needs no server call: the preview is built from the list row, and no
                // issues are listed.
                Preview = new BackupUploadMetadataDto { Name = backup.Name, DeviceId = backup.DeviceId, AppIdent = backup.AppIdent, AppVersion = backup.AppVersion, SizeBytes = backup.SizeBytes };
                return;
            }

            IsBusy = true;
            StatusText = AppResources.FrmBackupRestorePreviewLoading;
            try
            {
                var preview = await _backupService.GetCloudApiRestorePreviewAsync(backup.Id, CancellationToken.None);
                // Drops a stale answer: if another row was chosen or Back cleared the selection
                // during the request, this result must not overwrite the newer state.
                if (!ReferenceEquals(backup, _selectedBackup))
                    return;
                Preview = preview?.Metadata;
                foreach (var issue in preview?.Issues ?? new List<BackupRestoreIssue>())
                    Issues.Add(issue.Message);
                // Example: two issues give two lines, and a preview with none gives the single
                // no-issues line.
                if (preview != null && Issues.Count == 0)
                    Issues.Add(AppResources.FrmBackupRestorePreviewNoIssues);
                StatusText = preview == null ? AppResources.FrmBackupRestorePreviewLoadFailed : string.Empty;
            }
            catch (Exception ex)
            {
                StatusText = AppResources.FrmBackupRestorePreviewLoadFailed + " " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async Task RestoreAsync()
        {
            var backup = _selectedBackup;
            // The IsBusy test keeps a second restore from starting while a restore or a preview
            // load runs.
            if (backup == null || IsBusy)
                return;

            IsBusy = true;
            var job = _fromGoogleDrive ? RestoreGoogleDriveDataJob.JobKey : RestoreCloudDataJob.JobKey;
            // Each job reads the id under its own key: the Drive file id or the cloud backup id.
            var data = _fromGoogleDrive
                ? new JobDataMap { { RestoreGoogleDriveDataJob.FileIdKey, backup.Id } }
                : new JobDataMap { { RestoreCloudDataJob.BackupIdKey, backup.Id } };
            // Each progress report overwrites StatusText; a null error means the job succeeded.
            var error = await JobRunner.RunAsync(job, data, new Progress<ProgressInfo>(p => StatusText = p.Text));
            IsBusy = false;
            StatusText = error == null ? AppResources.FrmSetupBackupRestoreSuccessMsg : error.Message;
            if (error == null)
                RequestClose?.Invoke(BackupRestoreResult.Restored);
        }

        /// <summary>
        /// From the preview back to the list; from the list the page closes.
        /// </summary>
        [RelayCommand]
        private void Back()
        {
            if (_selectedBackup != null)
            {
                // The setter loads nothing for null, so Preview and Issues are cleared by hand.
                SelectedBackup = null;
                Preview = null;
                Issues.Clear();
                return;
            }
            RequestClose?.Invoke(BackupRestoreResult.Cancelled);
        }
    }
}
