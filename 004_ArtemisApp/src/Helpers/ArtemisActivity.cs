using System.Diagnostics;

namespace Artemis.App.Helpers;

/// <summary>The app's diagnostics activities (null while nobody listens).</summary>
internal static class ArtemisActivity
{
    private static readonly ActivitySource Source = new("Artemis.App");

    public static Activity? Start(string name) => Source.StartActivity(name);
}
