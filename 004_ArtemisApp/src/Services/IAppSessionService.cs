namespace Artemis.App.Services;

/// <summary>
/// The signed-in user's session of the app.
/// </summary>
public interface IAppSessionService
{
    /// <summary>Signs the user out and goes back to the sign-in page.</summary>
    Task LogoutAsync();
}
