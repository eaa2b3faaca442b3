using CommunityToolkit.Mvvm.ComponentModel;

namespace Artemis.App.ViewModels.Base;

/// <summary>
/// A tile of the sign-in page: a user of the tenant, or the "other" tile for signing in by login.
/// </summary>
public class UserTileItem : ObservableObject
{
    /// <summary>The user's Guid; none on the "other" tile.</summary>
    public string Id { get; set; }
    /// <summary>The tenant the user signs in to.</summary>
    public string TenantId { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string RoleText { get; set; }
    public bool IsUser { get; set; }
    public bool IsOther { get; set; }
    public string Initials { get; set; }
    public Color AvatarColor { get; set; }
    /// <summary>The login the user signs in with.</summary>
    public string Title { get; set; }
    public ImageSource AvatarImage { get; set; }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
