/*
 * Lists the backup.*.zip files of BackupLocalDataJob.BackupFolder, newest write time first, and
 * restores the one chosen. ChooseFileCommand asks for confirmation and runs RestoreLocalDataJob
 * through JobRunner with the file's full path. It shows progress in Title and reports success or
 * the error in a dialog. RefreshData runs in the constructor and also as its own command.
 */
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.Models;
using Artemis.App.Properties;
using Artemis.Data;
using CommunityToolkit.Mvvm.Input;
using Quartz;

namespace Artemis.App.ViewModels.Base
{
    /// <summary>
    /// The backups in the local backup folder, newest first; choosing one restores it by
    /// RestoreLocalDataJob after the user confirms.
    /// </summary>
    public partial class BasicChooseFileInDirectoryViewModel : BaseViewModel
    {
        private string _title;
        private IEnumerable<FileListItem> _filesInDir = Array.Empty<FileListItem>();
        private FileListItem _selectedFile;
        private bool _isBusy;

        public BasicChooseFileInDirectoryViewModel()
        {
            Title = AppResources.FrmSetupBackupBtnRestoreLocal;
            RefreshData();
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public IEnumerable<FileListItem> FilesInDir
        {
            get => _filesInDir;
            private set => SetProperty(ref _filesInDir, value);
        }

        public FileListItem SelectedFile
        {
            get => _selectedFile;
            set => SetProperty(ref _selectedFile, value);
        }

        [RelayCommand]
        private void RefreshData()
        {
            var folder = new DirectoryInfo(BackupLocalDataJob.BackupFolder);
            // A missing folder gives an empty list instead of an exception.
            FilesInDir = folder.Exists
                ? folder.GetFiles("backup.*.zip").OrderByDescending(f => f.LastWriteTimeUtc).Select(f => new FileListItem(f)).ToList()
                : new List<FileListItem>();
        }

        [RelayCommand]
        private async Task ChooseFile()
        {
            var file = SelectedFile;
            // _isBusy is a plain field, not a bound property: it only blocks a second run while a
            // dialog or the job is pending.
            if (file == null || _isBusy)
                return;

            // Dialogs go to the topmost modal page, so they appear above a page shown modally;
            // when there is none, they go to the Shell itself.
            var page = Shell.Current?.Navigation.ModalStack.LastOrDefault() ?? Shell.Current;
            try
            {
                _isBusy = true;
                if (!await page.DisplayAlert(AppResources.FrmBackupRestoreConfirmTitle,
                        string.Format(AppResources.FrmBackupRestoreConfirmMessage, file.Name),
                        AppResources.FrmBackupRestoreConfirmYes, AppResources.FrmBackupRestoreConfirmNo))
                    return;

                // Title doubles as the progress line until it is reset below.
                var progress = new Progress<ProgressInfo>(p => Title = p.Text);
                var error = await JobRunner.RunAsync(RestoreLocalDataJob.JobKey,
                    new JobDataMap { { RestoreLocalDataJob.ZipFilePathKey, file.FullName } }, progress);
                Title = AppResources.FrmSetupBackupBtnRestoreLocal;
                if (error == null)
                    await page.DisplayAlert(AppResources.FrmSetupBackupRestoreSuccessTitle, AppResources.FrmSetupBackupRestoreSuccessMsg, "OK");
                else
                    await page.DisplayAlert(AppResources.FrmSetupBackupBtnRestoreLocal, error.Message, "OK");
            }
            finally
            {
                _isBusy = false;
                // Runs on decline, success and failure alike, so the list ends with nothing
                // selected.
                SelectedFile = null;
            }
        }
    }
}
