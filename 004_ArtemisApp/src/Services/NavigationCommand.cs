namespace Artemis.App.Services;

/// <summary>
/// What a navigation asks of its target page, passed as its "command" parameter.
/// </summary>
public enum NavigationCommand
{
    /// <summary>The page is opened anew: it shows fresh data.</summary>
    Navigate,
}
