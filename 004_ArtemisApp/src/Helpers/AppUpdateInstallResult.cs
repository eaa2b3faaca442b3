/*
 * The three outcomes an app update install reports; Failed is the default value 0.
 */
namespace Artemis.App.Helpers;

public enum AppUpdateInstallResult
{
    Failed,
    PendingRestart,
    RestartRequired,
}
