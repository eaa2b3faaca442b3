using Artemis.Helpers;
using Artemis.Shared.Data;

namespace Artemis.App.Helpers;

/// <summary>
/// UI adapter: initials/display name as string and avatar color from the identifier — a single place to change the palette (app resources Avatar{index}).
/// The identity logic itself is shared, see <see cref="AvatarIdentityHelper"/>.
/// </summary>
public static class AvatarColorHelper
{
    /// <summary>Initials of the user. See <see cref="AvatarIdentityHelper.GetInitials(User)"/>.</summary>
    public static string GetInitials(User user) => AvatarIdentityHelper.GetInitials(user);

    /// <summary>The display name of the user. See <see cref="AvatarIdentityHelper.GetDisplayName"/>.</summary>
    public static string GetDisplayName(User user) => AvatarIdentityHelper.GetDisplayName(user);

    /// <summary>The avatar color from the app resource "Avatar{index}", where the index comes from the identifier; gray if the resource is missing.</summary>
    public static Color GetColor(string guid)
    {
        // The index picks the resource key; for example, index 3 looks up "Avatar3".
        var index = AvatarIdentityHelper.GetColorIndex(guid);
        // Gray is returned when there is no running application, the key is missing, or the
        // resource is not a Color.
        if (Application.Current?.Resources.TryGetValue($"Avatar{index}", out var value) == true && value is Color color)
            return color;
        return Colors.Gray;
    }
}
