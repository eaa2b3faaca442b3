// Stand-in for Windows.ApplicationModel.Core.AppRestartFailureReason (why an app restart request failed).
namespace Windows.ApplicationModel.Core;

public enum AppRestartFailureReason
{
    Other = 3,
}
