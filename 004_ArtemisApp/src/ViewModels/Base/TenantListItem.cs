/*
 * Precomputes display text, an initial and an avatar colour for one tenant profile in a list,
 * fixed at construction.
 */
using Artemis.Services;

namespace Artemis.App.ViewModels.Base;

public class TenantListItem
{
    public TenantProfile Profile { get; }
    public string Title { get; }
    public string Subtitle { get; }
    public string Initials { get; }
    public Color AvatarColor { get; }

    public TenantListItem(TenantProfile profile)
    {
        Profile = profile;
        // Falls back from DisplayName to Subdomain to TenantId, so a profile with only the id
        // "t-42" is titled "t-42".
        Title = !string.IsNullOrEmpty(profile.DisplayName) ? profile.DisplayName
            : !string.IsNullOrEmpty(profile.Subdomain) ? profile.Subdomain
            : profile.TenantId;
        Subtitle = profile.TenantId;
        // Title "acme" gives "A". An empty title gives "?".
        Initials = string.IsNullOrEmpty(Title) ? "?" : char.ToUpperInvariant(Title[0]).ToString();
        // The colour is keyed by TenantId, not by the title, so renaming a tenant does not change
        // its avatar colour.
        AvatarColor = Helpers.AvatarColorHelper.GetColor(profile.TenantId);
    }
}
