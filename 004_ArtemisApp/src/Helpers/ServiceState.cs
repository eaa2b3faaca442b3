/*
 * Implements the Windows side of a shared service-state contract. Permission queries here always
 * report granted. NFC, phone, overlay, "Sarah" and "Wrap" hooks are empty or report stopped, and
 * logging calls go straight to LogTools. Job queries and service actions go through the injected
 * ISyncJobService, and GetJobsDetailStateByTag builds on the group filter in GetJobsDetailState.
 * App updates run through InstallAppUpdateAsync, which deploys an MSIX package with
 * PackageManager, either with deferred registration or with forced shutdown, and maps the outcome
 * to an AppUpdateInstallResult.
 */
using Artemis.App.Platforms.Windows.Services;
using Microsoft.Extensions.Logging;
using Quartz;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Management.Deployment;

namespace Artemis.App.Helpers
{
    internal class ServiceState : IServiceState
    {
        private readonly ISyncJobService _syncJobService;

        /// <summary>Tag logov updatera.</summary>
        private const string UpdateTag = "AppUpdate";

        /// <summary>HRESULT ERROR_PACKAGES_IN_USE (0x80073D02).</summary>
        private const int HResultPackagesInUse = unchecked((int)0x80073D02);

        /// <summary>
        /// Stores the job service as given, with no null check; every job method reaches it through
        /// SyncJobProvider.
        /// </summary>
        public ServiceState(ISyncJobService syncJobService) => _syncJobService = syncJobService;


        private System.Threading.Tasks.TaskCompletionSource<bool> tcs;
        private int permissionRequestCode = 0;
        private PermissionRequestAnswer permissionRequestAnswer;
        /// <summary>
        /// None of these permission checks consult the OS; CheckPermissionAndRequest returns an
        /// already completed task.
        /// </summary>
        public bool ArePermissionGranted(string[] permissions) => true;
        public bool CheckPermission(string[] permissions, int requestCode = 0) => true;
        public Task<bool> CheckPermissionAndRequest(string[] permissions, int requestCode = 0) => Task.FromResult(true);
        public bool CheckPermissionCanDrawOverlays() => true;

        /// <summary>
        /// Spusti instalaciu balika updatu na pozadi, bez cakania na vysledok.
        /// </summary>
        public void DownloadAppUpdate(string downloadUrl, string fileName)
        {
            // The returned task is discarded, so its AppUpdateInstallResult is never observed;
            // fileName is ignored and allowForceShutdown stays false, so only the
            // deferred-registration path runs from here.
            InstallAppUpdateAsync(downloadUrl);
        }

        public bool IsAppUpdateInstallSupported => true;

        /// <summary>
        /// Instalacia MSIX balika updatu cez PackageManager. Bez allowForceShutdown sa
        /// registracia odlozi, kym sa balik pouziva (vyzaduje Windows 10 2004+);
        /// s allowForceShutdown sa aplikacia pri nasadeni zatvori.
        /// </summary>
        public async Task<AppUpdateInstallResult> InstallAppUpdateAsync(string downloadUrl, bool allowForceShutdown = false)
        {
            // Null, empty or relative strings stop here, before a PackageManager is created, and
            // the raw value is logged.
            if (!Uri.TryCreate(downloadUrl, UriKind.Absolute, out var packageUri))
            {
                LogTools.LogError(UpdateTag, "InstallAppUpdateAsync: neplatna URL balika '" + downloadUrl + "'");
                return AppUpdateInstallResult.Failed;
            }

            var pm = new PackageManager();

            // Deferred registration needs build 19041; on older Windows, unless a forced shutdown
            // is allowed, nothing is deployed and RestartRequired is returned.
            if (!allowForceShutdown && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041, 0))
            {
                // Odlozena registracia je dostupna az od Windows 10 2004.
                LogTools.LogInfo(UpdateTag, "InstallAppUpdateAsync: odlozena registracia vyzaduje Windows 10 2004+");
                return AppUpdateInstallResult.RestartRequired;
            }

            if (!allowForceShutdown)
            {
                try
                {
                    // DeferRegistrationWhenPackagesAreInUse lets the package be staged while this
                    // running app still uses it, so the app is not closed.
                    var deferOptions = new AddPackageOptions
                    {
                        DeferRegistrationWhenPackagesAreInUse = true
                    };

                    LogTools.LogInfo(UpdateTag, $"InstallAppUpdateAsync: nasadzujem {packageUri} (odlozena registracia)");
                    var deferResult = await pm.AddPackageByUriAsync(packageUri, deferOptions);

                    // A null ExtendedErrorCode means deployment succeeded; the new version is
                    // active only after the app restarts, hence PendingRestart.
                    if (deferResult.ExtendedErrorCode == null)
                    {
                        LogTools.LogInfo(UpdateTag, "InstallAppUpdateAsync: balik nasadeny, aktivuje sa po restarte aplikacie");
                        return AppUpdateInstallResult.PendingRestart;
                    }

                    var deferCode = deferResult.ExtendedErrorCode.HResult;
                    LogTools.LogError(UpdateTag, $"InstallAppUpdateAsync: nasadenie skoncilo chybou 0x{deferCode:X8} {deferResult.ErrorText}");

                    // Example: HResult 0x80073D02 (packages in use) yields RestartRequired; any
                    // other error code, such as a download or signature failure, yields Failed.
                    return deferCode == HResultPackagesInUse
                        ? AppUpdateInstallResult.RestartRequired
                        : AppUpdateInstallResult.Failed;
                }
                catch (Exception ex)
                {
                    LogTools.LogError(UpdateTag, $"InstallAppUpdateAsync: nasadenie zlyhalo. {ex}");
                    return AppUpdateInstallResult.Failed;
                }
            }

            try
            {
                LogTools.LogInfo(UpdateTag, $"InstallAppUpdateAsync: nasadzujem {packageUri} (so zatvorenim aplikacie)");

                // Pred zatvorenim aplikacie uzavrie a flushne logy.
                LogTools.CloseAndFlushLogs();

                // ForceApplicationShutdown may close this process during deployment, which is why
                // the logs were closed and flushed just before this call.
                var forceResult = await pm.AddPackageAsync(
                    packageUri,
                    dependencyPackageUris: null,
                    DeploymentOptions.ForceApplicationShutdown);

                // On failure the regular log is already closed, so errors are written through
                // AppendRawLog instead of LogError.
                if (forceResult.ExtendedErrorCode == null)
                    return AppUpdateInstallResult.PendingRestart;

                // Logy su uz uzavrete — chyba ide priamo cez AppendRawLog.
                LogTools.AppendRawLog($"{UpdateTag}: nasadenie skoncilo chybou 0x{forceResult.ExtendedErrorCode.HResult:X8} {forceResult.ErrorText}");
                return AppUpdateInstallResult.Failed;
            }
            catch (Exception ex)
            {
                LogTools.AppendRawLog($"{UpdateTag}: nasadenie so zatvorenim zlyhalo. {ex}");
                return AppUpdateInstallResult.Failed;
            }
        }

        public void FlushLogs()
        {
            LogTools.FlushLogs();
        }

        public string GetLogDir()
        {
            return LogTools.LogDir;
        }

        public bool IsInternet()
        {
            // NetworkAccess orders Unknown, None, Local, ConstrainedInternet, Internet, so only
            // the last two count as internet.
            return Microsoft.Maui.Networking.Connectivity.NetworkAccess > Microsoft.Maui.Networking.NetworkAccess.Local;
        }

        public bool IsNFCAwailable() => false;

        public bool IsPermissionGranted(string permission) => true;

        public bool IsPhoneAwailable() => false;

        public void NFCServiceAction(ServiceAction action)
        { }

        public void OpenSettingsDrawOverlays(bool displayAlert)
        { }

        public void SarahServiceAction(ServiceAction action)
        { }

        public bool SarahServiceIsScannerReadData() => false;

        public void SarahServiceJob(string jobJSON, string tag = "")
        { }

        public void SarahServiceScannerReadData()
        { }

        /// <summary>
        /// Sarah, NFC and Wrap state queries all report Stoped, and their action methods do
        /// nothing.
        /// </summary>
        public ServiceStateEnum SarahServiceState() => ServiceStateEnum.Stoped;

        public void SetLoggingMinimumLevel(LogLevel logLevel) => LogTools.SetLoggingMinimumLevel(logLevel);

        private PermissionRequestAnswer PermissionRequestAnswer
        {
            get => permissionRequestAnswer;
            set { permissionRequestAnswer = value; }
        }

        public void SetPermissionRequestAnswer(PermissionRequestAnswer permissionRequestAnswer)
        {
            // The answer is taken only when its requestCode equals the stored code (0 unless
            // changed) and it holds at least one grant result. A waiting completion source, if one
            // is set, then gets ArePermissionGranted's result, which is always true here.
            if (permissionRequestCode == permissionRequestAnswer.requestCode && permissionRequestAnswer.grantResults.Length != 0)
            {
                PermissionRequestAnswer = permissionRequestAnswer;
                var ret = ArePermissionGranted(PermissionRequestAnswer.permissions);
                if (tcs != null)
                {
                    tcs.TrySetResult(ret);
                }
            }
        }

        public ServiceStateEnum StatusNFCService() => ServiceStateEnum.Stoped;

        public void TestDebugFunc()
        { }

        public void WrapServiceAction(ServiceAction action)
        { }

        public ServiceStateEnum WrapServiceState() => ServiceStateEnum.Stoped;

        public IScheduler GetScheduler() => SyncJobProvider.GetScheduler();

        public ObservableCollection<JobDetailState> GetJobsDetailState(string filterGroup = null)
        {
            // With a group, the result is a new snapshot collection using ordinal string equality,
            // so later changes to the provider's jobs are not reflected. With null, the provider's
            // own collection instance is returned.
            return filterGroup != null
                ? new ObservableCollection<JobDetailState>(SyncJobProvider.Jobs.Where(e => e.Group.Equals(filterGroup)))
                : SyncJobProvider.Jobs;
        }

        public ServiceStateEnum SyncJobServiceState() => SyncJobProvider.GetServiceState();
        public void SyncJobServiceAction(ServiceAction action) => SyncJobProvider.ServiceAction(action);

        public ObservableCollection<JobDetailState> GetJobsDetailStateByTag(string jobTag, string filterGroup = null)
        {
            var jobs = GetJobsDetailState(filterGroup);

            // Always returns a new collection holding the jobs, optionally group-filtered, for
            // which SubscribeJobTag(jobTag) returns true.
            return new ObservableCollection<JobDetailState>(jobs.Where(e => e.SubscribeJobTag(jobTag)));
        }

        public async System.Threading.Tasks.Task RescheduleLocalBackupAsync()
        {
            // Calls the static SyncJobServiceWindows method directly rather than going through the
            // injected provider.
            await SyncJobServiceWindows.RescheduleLocalBackupAsync();
        }

        protected ISyncJobService SyncJobProvider => _syncJobService;
    }
}
