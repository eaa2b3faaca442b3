/*
 * Builds sign-in tiles for the active tenant's active users, read from its data database, plus a
 * final "other" tile, and signs the chosen one in. Select is the only path that changes the
 * choice: it marks the tile, fills Login, picks PIN or password mode and clears secrets and
 * errors. SignInCommand is enabled only once a tile is chosen. SignInAsync passes the lowercased
 * login and the secret to LocalTenantAuthHelper, then navigates to the home route on success and
 * otherwise sets ErrorText and HasError.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Artemis.App.Helpers;
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.Bussiness.Data;
using Artemis.Data;
using Artemis.Services;
using Artemis.Shared.Api;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Artemis.App.ViewModels.Base;

/// <summary>
/// The sign-in page: the active tenant's users as tiles, then the PIN (or login and password) of
/// the chosen one.
/// </summary>
public class SignInViewModel : BaseViewModel, INavigationHandler
{
    private readonly ILocalAuthService _authService;
    private readonly IAuthPerson _personService;
    private readonly ITenantContext _tenantContext;
    private readonly INavigationService _navigationService;

    public SignInViewModel(ILocalAuthService authService, IAuthPerson personService, ITenantContext tenantContext, INavigationService navigationService)
    {
        _authService = authService;
        _personService = personService;
        _tenantContext = tenantContext;
        _navigationService = navigationService;
        // Both Id and IsOther must match, because the "other" tile carries no Id; a null event
        // matches nothing, so Select(null) clears the choice.
        UserTileCommand = new RelayCommand<UserTileSelectedEvent>(e => Select(UserTiles.FirstOrDefault(t => e != null && t.Id == e.Id && t.IsOther == e.IsOther)));
        // The SelectedUser setter calls NotifyCanExecuteChanged, so the button follows the
        // selection.
        SignInCommand = new AsyncRelayCommand(SignInAsync, () => SelectedUser != null);
    }

    public ObservableCollection<UserTileItem> UserTiles { get; } = new();
    public string AppVersion => AppInfo.Current.VersionString;
    public ICommand UserTileCommand { get; }
    public IAsyncRelayCommand SignInCommand { get; }
    /// <summary>
    /// Set at the start of LoadUserTilesAsync and never cleared in this class.
    /// </summary>
    public bool StartedLoadingUserTiles { get; private set; }

    private TenantListItem _tenant;
    /// <summary>The tenant the users sign in to; null with no active tenant.</summary>
    public TenantListItem Tenant { get => _tenant; private set => SetProperty(ref _tenant, value); }

    private UserTileItem _selectedUser;
    public UserTileItem SelectedUser
    {
        get => _selectedUser;
        private set
        {
            SetProperty(ref _selectedUser, value);
            OnPropertyChanged(nameof(IsUserSelected));
            SignInCommand.NotifyCanExecuteChanged();
        }
    }

    public bool IsUserSelected => SelectedUser != null;

    private string _login = string.Empty;
    public string Login { get => _login; set => SetProperty(ref _login, value); }

    private string _pin = string.Empty;
    public string Pin { get => _pin; set => SetProperty(ref _pin, value); }

    private string _password = string.Empty;
    public string Password { get => _password; set => SetProperty(ref _password, value); }

    private bool _isPasswordMode;
    /// <summary>Sign-in by password instead of the PIN pad.</summary>
    public bool IsPasswordMode
    {
        get => _isPasswordMode;
        set
        {
            SetProperty(ref _isPasswordMode, value);
            OnPropertyChanged(nameof(IsPinMode));
        }
    }

    public bool IsPinMode => !IsPasswordMode;

    private bool _hasError;
    /// <summary>The last sign-in failed (the PIN pad shows its dots red).</summary>
    public bool HasError { get => _hasError; set => SetProperty(ref _hasError, value); }

    private string _errorText = string.Empty;
    public string ErrorText { get => _errorText; set => SetProperty(ref _errorText, value); }

    private bool _isBusy;
    public bool IsBusy { get => _isBusy; private set => SetProperty(ref _isBusy, value); }

    /// <summary>
    /// Tiles of the active tenant's active users, then the "other" tile; the user who signed in last
    /// is chosen already.
    /// </summary>
    public async Task LoadUserTilesAsync()
    {
        StartedLoadingUserTiles = true;
        var profile = _tenantContext.ActiveTenant;
        // No active tenant gives an empty list, leaving only the "other" tile; otherwise a new
        // ArtemisDataProvider is opened on the tenant's data database for each load.
        var users = profile == null ? new()
            : (await new ArtemisDataProvider(Path.Combine(TenantPaths.GetDbFolder(), TenantPaths.GetDataDbName(profile.TenantId)))
                .SearchUsers(new LoadUsersArgs { ShowOnlyActive = true })).Items;

        Tenant = profile == null ? null : new TenantListItem(profile);
        UserTiles.Clear();
        foreach (var user in users)
        {
            // profile can't be null here, because users is non-empty only when a tenant is active.
            UserTiles.Add(new UserTileItem
            {
                Id = user.Guid,
                TenantId = profile.TenantId,
                Title = user.Login,
                Email = user.Email,
                DisplayName = AvatarColorHelper.GetDisplayName(user),
                Initials = AvatarColorHelper.GetInitials(user),
                AvatarColor = AvatarColorHelper.GetColor(user.Guid),
                // Roles above Editor (30) manage the venue.
                RoleText = user.PersonType > 30 ? AppResources.SignInRoleManager : AppResources.SignInRoleUser,
                IsUser = true,
            });
        }
        // Added last on every load, so it always follows the user tiles.
        UserTiles.Add(new UserTileItem { DisplayName = AppResources.Other, Initials = "+", IsOther = true, AvatarColor = Colors.Gray });
        // Preselects the last signed-in user: if that Guid matches the second tile, that tile is
        // selected with its login in PIN mode; with no match, Select(null) leaves nothing chosen.
        Select(UserTiles.FirstOrDefault(t => t.IsUser && t.Id == profile?.LastUserGuid));
    }

    /// <summary>Chooses the tile: a user signs in by PIN, the "other" tile by login and password.</summary>
    private void Select(UserTileItem tile)
    {
        // Every tile is updated, so at most one is highlighted and null clears them all.
        foreach (var item in UserTiles)
            item.IsSelected = item == tile;
        SelectedUser = tile;
        // The "other" tile starts from Settings.LoginFormName, a user tile uses its login, and
        // null gives an empty string.
        Login = tile?.IsOther == true ? Settings.LoginFormName : tile?.Title ?? string.Empty;
        IsPasswordMode = tile?.IsOther == true;
        Pin = Password = ErrorText = string.Empty;
        HasError = false;
    }

    private async Task SignInAsync()
    {
        var secret = IsPasswordMode ? Password : Pin;
        // This returns before HasError is set, so an empty entry shows the error text without the
        // red dots.
        if (string.IsNullOrEmpty(secret))
        {
            ErrorText = IsPasswordMode ? AppResources.EnterValidPassword : AppResources.EnterValidPIN;
            return;
        }

        IsBusy = true;
        try
        {
            var profile = _tenantContext.ActiveTenant;
            // Logins are kept in lower case, as the setup wizard makes them.
            if (profile != null && await LocalTenantAuthHelper.SignInToLocalTenantAsync(_authService, _personService, _tenantContext,
                    Login?.Trim().ToLower(), secret, profile, isPin: !IsPasswordMode))
            {
                // Select(null) clears the PIN and password before leaving the page.
                Select(null);
                await _navigationService.NavigateToAsync("//HomePage");
                return;
            }
            // A null active tenant also lands here, with the bad-PIN or bad-password text.
            ErrorText = IsPasswordMode ? AppResources.BadLoginOrPassword : AppResources.BadPIN;
        }
        catch (Exception ex)
        {
            App.Log?.LogError(ex, "Local sign-in failed.");
            ErrorText = AppResources.LoginErrorException;
        }
        finally
        {
            IsBusy = false;
        }
        // Reached after wrong credentials or an exception, never after success, which returns
        // inside try.
        HasError = true;
    }

    /// <summary>Opened anew (after a sign-out): the tiles are read again.</summary>
    public void OnNavigatedTo(INavigationParameters parameters)
    {
        // Other navigations keep the tiles already loaded.
        if (parameters.ContainsKey("command"))
            _ = LoadUserTilesAsync();
    }

    public void OnNavigatedFrom(INavigationParameters parameters) { }
    public void OnNavigatingTo(INavigationParameters parameters) { }
    /// <summary>
    /// Navigation away is never refused.
    /// </summary>
    public bool CanNavigate(INavigationParameters parameters) => true;
}
