using Artemis.Shared.Data;

namespace Artemis.Helpers
{
    /// <summary>
    /// How a user is shown in an avatar: the name, its initials and a color picked by the identifier.
    /// </summary>
    public static class AvatarIdentityHelper
    {
        /// <summary>Number of avatar colors (the app's resources Avatar0..Avatar7).</summary>
        public const int ColorCount = 8;

        /// <summary>The display name, else the login, else the e-mail.</summary>
        public static string GetDisplayName(User user)
            => new[] { user?.DisplayName, user?.Login, user?.Email }.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s))?.Trim() ?? string.Empty;

        /// <summary>First letters of the first two words of the display name ("Jana Nová" gives "JN"), "?" without a name.</summary>
        public static string GetInitials(User user)
        {
            var words = GetDisplayName(user).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return words.Length == 0 ? "?" : string.Concat(words.Take(2).Select(w => char.ToUpperInvariant(w[0])));
        }

        /// <summary>The same identifier always gives the same index in 0..ColorCount-1, on every run.</summary>
        public static int GetColorIndex(string guid)
            => (int)((uint)(guid ?? string.Empty).Aggregate(17, (hash, c) => unchecked(hash * 31 + c)) % ColorCount);
    }
}
