using Artemis.App.ViewModels.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Artemis.Shared;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage {
    // The sign-in state the debug overlay (SignInPage.DebugOverlay.xaml.cs) shows, read from the page's view model and the app.
    private SignInViewModel ViewModel => BindingContext as SignInViewModel;
    private bool AuthenticationInProgress => ViewModel?.IsBusy == true;
    private bool SignInEnabled => ViewModel?.SignInCommand.CanExecute(null) == true;
    private bool StartedLoadingUserTiles => ViewModel?.StartedLoadingUserTiles == true;
    private ICollection<UserTileItem> UserTiles => ViewModel?.UserTiles ?? [];
    private Shell Artemis => App.Shell;
    private static string GetIcon(bool state) => state ? "✓ " : "✗ ";

    // A new digit clears the message of the last try; the key beside 0 asks for the password.
    private void OnPinChanged(object? sender, EventArgs e) => ViewModel.ErrorText = string.Empty;
    private void OnPasswordLoginRequested(object? sender, EventArgs e) => ViewModel.IsPasswordMode = true;

    // This page takes no startup code and pairs no device, so the overlay shows startup codes and
    // device pairing as absent.
    private bool StartupCodesProcessing => false;
    private StartupCode StartupCodeData => null;
    private sealed record StartupCode(bool DestinationCodeExpired);

    private static class DeviceInfo
    {
        public static Validation DeviceValidatedRatio { get; } = new(0);
        public static bool IsPairing => false;
        public sealed record Validation(double Ratio);
    }
}
