using Head;

namespace Artemis.App.Tests;

/// <summary>
/// The app started once for the test run, as the head starts it, on its own UI thread.
/// </summary>
public sealed class AppFixture : IDisposable
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("artemis-app-").FullName;
    public UiLoop Loop { get; } = new();

    public AppFixture()
    {
        // A dark theme preference and debug logging are set before the start.
        var preferences = new HeadPreferences(DataFolder);
        preferences.Set("AppThemePreference", 2, null);
        preferences.Set("DebugMode", true, null);
        // A venue is set up already, so the app starts on the sign-in page.
        preferences.Set("ServicesIsInited", true, null);

        var host = Host = new HeadHost(Loop, DataFolder);
        Loop.Post(host.Start);
        new Thread(() => Loop.Run(() => { })) { IsBackground = true, Name = "ui" }.Start();
        Loop.WaitIdle();
    }

    public HeadHost Host { get; }

    public string AppData => Path.Combine(DataFolder, "AppData");

    /// <summary>Runs a head command (tap, type, go, accept, cancel) as typed on the head's input.</summary>
    public void Command(string line)
    {
        Loop.Post(() => Host.Command(line));
        Loop.WaitIdle();
    }

    public T Ui<T>(Func<T> func)
    {
        T result = default;
        Loop.Send(_ => result = func(), null);
        return result;
    }

    public static async Task<bool> WaitUntil(Func<bool> condition, int seconds = 20)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(100))
            if (condition())
                return true;
        return condition();
    }

    public void Dispose() { }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
