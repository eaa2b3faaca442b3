namespace Artemis.App.ViewModels.Base;

/// <summary>
/// The user tile the user tapped on the sign-in page (see <see cref="UserTileItem"/>).
/// </summary>
public class UserTileSelectedEvent
{
    public string Id { get; set; }
    public string TenantId { get; set; }
    public string DisplayName { get; set; }
    public string Email { get; set; }
    public string RoleText { get; set; }
    public bool IsUser { get; set; }
    public bool IsOther { get; set; }
    public string Initials { get; set; }
    public Color AvatarColor { get; set; }
    public string Title { get; set; }
    public ImageSource AvatarImage { get; set; }
}
