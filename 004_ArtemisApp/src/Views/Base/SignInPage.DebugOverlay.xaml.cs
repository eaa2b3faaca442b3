/*
 * Sign-in page code for a debug status overlay, the page-loaded handler, and the template and tap
 * handler for user tiles. When the page loads, the overlay is started, a timer loop refreshes its
 * labels every half second from authentication, startup-code and tile state, and the loop stops
 * once the disappearing hook clears a shared flag. Loading then waits on LoadWorker and records
 * success. Each tile built by the template passes its own item to OnUserTileTapped, which waits up
 * to five seconds for loading and then runs the view model's tile command.
 */
using System.Diagnostics;
using Artemis.App.Helpers;
using Artemis.App.Services.Auth;
using Artemis.App.ViewModels.Base;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage
{
    /// <summary>
    /// Parameterless constructor that chains to the other constructor with a null argument.
    /// </summary>
    public SignInPage() : this(null)
    {
    }

    /// <summary>
    /// Shared by DebugPageLoaded, RunMetricTimer and DebugPageDisappearing: while true, the overlay
    /// refresh loop keeps running.
    /// </summary>
    private bool _metricsLoaded;
    
    /// <summary>
    /// Debug Overlay for Sign In
    /// </summary>
    [Conditional("DEBUG")]
    private void DebugPageLoaded()
    {
        // Set before the loop starts, because the loop checks this flag before each wait.
        _metricsLoaded = true;
        
        // Shows the managed thread ID of the caller together with whether the app runs on Windows,
        // for example "1 [True]".
        DebugMetricThreadID.Text = $"{Environment.CurrentManagedThreadId} [{OperatingSystem.IsWindows()}]";

        // Not awaited: this async void method returns at its first await and the timer loop goes
        // on in the background.
        RunMetricTimer();
    }
    
    /// <summary>
    /// Calls to this method are dropped unless the DEBUG symbol is defined, so release builds never
    /// start the loop.
    /// </summary>
    [Conditional("DEBUG")]
    private async void RunMetricTimer()
    {
        var timer = this.AddTransient<PeriodicTimer>(TimeSpan.FromMilliseconds(500));
        
        // The flag is checked before the await. If it is cleared while waiting, the body still
        // runs once more after that tick and the loop ends at the next check.
        while (_metricsLoaded && await timer.WaitForNextTickAsync())
        {
            // Progress is read from DeviceInfo.DeviceValidatedRatio.Ratio on each tick.
            DebugMetricsProgressActivity.Progress = DeviceInfo.DeviceValidatedRatio.Ratio;
            // Scale is only set here, and is not changed again in this method.
            if(DeviceInfo.IsPairing)
                DebugMetricsProgressActivity.Scale = 3;
            
            // Each segment pairs a GetIcon marker with a label, so one line shows the auth, token,
            // startup-code, sign-in, tile and base-URI state.
            DebugMetricThreadStatus.Text =
                $"{GetIcon(AuthenticationInProgress)}Auth" +
                $" & {GetIcon(AppServices.HttpClient.IsAuthenticated).Rev()}Token" +
                $" & {GetIcon(StartupCodeData is not null)}Startup codes" +
                $" & {GetIcon(StartupCodeData?.DestinationCodeExpired == false)}Valid Startup code" +
                $" & {GetIcon(SignInEnabled)}SignIn" +
                $" || {GetIcon(StartupCodesProcessing)}StartupCodes" +
                $" & {GetIcon(UserTiles.Count > 0)}UserTiles" +
                $" & {GetIcon(AppServices.HttpClient.HasBaseUri)}BaseUri";
            
            // Gives the conditions for sign-in: startup data present, its destination code not
            // expired, and sign-in enabled.
            DebugMetric1.Text =
                $"{GetIcon(StartupCodeData is not null)}StartupCodeData" +
                $" & {GetIcon(StartupCodeData?.DestinationCodeExpired == false)}ValidStartupCode" +
                $" && {GetIcon(SignInEnabled)}SignIn";

            DebugMetric2.Text =
                $"{GetIcon(AppServices.HttpClient.HasAuthenticatedUser)}Authenticated" +
                $" & {GetIcon(AppServices.HttpClient.HasAccessToken)}AccessToken" +
                $" & {GetIcon(AppServices.HttpClient.HasBaseUri)}BaseUri" +
                $" & {GetIcon(IdentityStore.HasAny)}Identities" +
                $" [{GetIcon(AppServices.HttpClient.IsAuthenticatedClientAvailable)}Authenticated]";

            // The bracketed part reads "Ready" only when Artemis is non-null and is the current
            // Shell; otherwise it reads "Loading".
            DebugMetric3.Text =
                $"{GetIcon(StartupCodesProcessing)}StartupCodeTask" +
                $" & {GetIcon(AuthenticationInProgress)}AuthenticationTask" +
                $" & {GetIcon(StartedLoadingUserTiles)}UserTilesTask" +
                $" & {GetIcon(UserTiles.Count > 0)}UserTiles" +
                $" [{(Artemis is not null && Shell.Current == Artemis ? "Ready" : "Loading")}]";

            DebugMetric4.Text =
                $"{GetIcon(AuthenticationInProgress)}Auth" +
                $" & {GetIcon(AppServices.HttpClient.IsAuthenticated)}Auth" +
                $" [{GetIcon(AppServices.HttpClient.HasAuthenticatedUser)}Identity]" +
                $" [{GetIcon(AppServices.HttpClient.HasAccessToken)}Token]" +
                $" [{GetIcon(AppServices.HttpClient.HasBaseUri)}BaseUri]" +
                $" [{GetIcon(AppServices.HttpClient.IsAuthenticatedClientAvailable)}AuthenticatedClient]";
            
            DebugMetric5.Text =
                $"{GetIcon(AuthenticationInProgress)}Auth" +
                $" & {GetIcon(AppServices.HttpClient.IsAuthenticated)}Auth" +
                $" [{GetIcon(AppServices.HttpClient.HasAuthenticatedUser)}Identity]" +
                $" [{GetIcon(AppServices.HttpClient.HasAccessToken)}Token]" +
                $" [{GetIcon(AppServices.HttpClient.HasBaseUri)}BaseUri]" +
                $" [{GetIcon(AppServices.HttpClient.IsAuthenticatedClientAvailable)}AuthenticatedClient]";
            
            // Spins until all five conditions hold at once. For example, with no user tiles yet,
            // the indicator keeps running even if the client is authenticated.
            DebugActivityIndicator.IsRunning = !(
                AppServices.HttpClient.IsAuthenticatedClientAvailable &&
                StartupCodesProcessing is false &&
                SignInEnabled is true &&
                StartedLoadingUserTiles is true &&
                UserTiles.Count > 0);
        }
    }

    [Conditional("DEBUG")]
    private void DebugPageDisappearing()
    {
        // Clearing the flag ends the refresh loop after its current tick.
        _metricsLoaded = false;
    }

    /// <summary>
    /// Called when the page is loaded
    /// </summary>
    private async void OnPageLoaded(object? sender, EventArgs e)
    {
        try
        {
            // Trace markers bracket the load, so a missing "Completed" line points to a failure
            // logged by the catch block.
            Trace.WriteLine("[OnPageLoaded::SignInPage]");

            DebugPageLoaded();
            
            // The page is passed to LoadWorker for both arguments, and success is recorded only
            // after this wait completes.
            await LoadWorker.WaitAsync(this, this);
            
            LoadWorker.Success(this);

            // Logs the client state twice: once when the dispatcher runs the queued call, and once
            // right away on the next line.
            Dispatcher.Dispatch(Status);
            Status();
            
            void Status() =>
                Trace.WriteLine($"[SignInPage] {AppServices.HttpClient.IsAuthenticatedClientAvailable}");
            
            Trace.WriteLine("[OnPageLoaded::SignInPage::Completed]");
        }
        catch (Exception ex)
        {
            // Only the message is logged, and the exception is swallowed so the async void handler
            // does not rethrow it.
            Trace.WriteLine($"[SignInPage ERROR] {ex.Message}");
        }
    }
    
    /// <summary>
    /// Called when user taps a user tile
    /// </summary>
    private async void OnUserTileTapped(object? sender, TappedEventArgs e)
    {
        // The parameter is the tile's bound item, set through the SelfPath binding in
        // CreateUserTileTemplate.
        if (e.Parameter is not UserTileItem tile)
            return;

        if (BindingContext is not SignInViewModel viewModel)
            return;

        // Gives the loading work up to 5 seconds to finish
        await Task.WhenAny(LoadWorker.WaitAsync(this, this), Task.Delay(5000));
        
        // Execute the tap command
        viewModel.UserTileCommand.Execute(new UserTileSelectedEvent
        {
            Id = tile.Id,
            TenantId = tile.TenantId,
            DisplayName = tile.DisplayName,
            Email = tile.Email,
            RoleText = tile.RoleText,
            IsUser = tile.IsUser,
            IsOther = tile.IsOther,
            Initials = tile.Initials,
            AvatarColor = tile.AvatarColor,
            Title = tile.Title,
            AvatarImage = tile.AvatarImage
        });
    }

    /// <summary>
    /// Template for a single user tile
    /// </summary>
    private DataTemplate CreateUserTileTemplate() => new(() =>
    {
        // Each call to the template builds a new set of views for one tile.
        var initials = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        initials.SetBinding(Label.TextProperty, static (UserTileItem tile) => tile.Initials);

        var avatar = new Border
        {
            WidthRequest = 64,
            HeightRequest = 64,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.Ellipse(),
            Content = initials
        };
        // The initials avatar shows only for user tiles, and the "+" circle below shows only for
        // IsOther tiles. If both flags are false, neither circle is visible.
        avatar.SetBinding(IsVisibleProperty, static (UserTileItem tile) => tile.IsUser);
        avatar.SetBinding(BackgroundColorProperty, static (UserTileItem tile) => tile.AvatarColor);

        var other = new Border
        {
            WidthRequest = 64,
            HeightRequest = 64,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.Ellipse(),
            Content = new Label
            {
                Text = "+",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }
        };
        other.SetBinding(IsVisibleProperty, static (UserTileItem tile) => tile.IsOther);

        var name = new Label { HorizontalOptions = LayoutOptions.Center };
        name.SetBinding(Label.TextProperty, static (UserTileItem tile) => tile.DisplayName);

        var role = new Label { HorizontalOptions = LayoutOptions.Center };
        role.SetBinding(Label.TextProperty, static (UserTileItem tile) => tile.RoleText);

        var tap = new TapGestureRecognizer();
        // SelfPath binds the tile's own BindingContext, the UserTileItem, as the command parameter
        // that the handler reads from e.Parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(Binding.SelfPath));
        // Each tile built from the template adds its own subscription to this handler.
        tap.Tapped += OnUserTileTapped;

        var tileLayout = new VerticalStackLayout
        {
            Spacing = 4,
            Children = { avatar, other, name, role }
        };
        // The tap is attached to the whole stack, so tapping the avatar, the name or the role
        // triggers it.
        tileLayout.GestureRecognizers.Add(tap);

        return tileLayout;
    });
}
