namespace Sarah;

/// <summary>
/// The sign-in/out web component of the Sarah web UI that SignInPage.AddMyWebView hosts in a web
/// view. No page of this program hosts a web view, so it has no members here.
/// </summary>
public class SignInOutpage
{
}
