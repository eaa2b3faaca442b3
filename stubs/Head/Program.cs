// Stand-in for the Windows platform head's entry point: runs the app on one UI thread and feeds it commands read from standard input.
namespace Head
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var at = Array.IndexOf(args, "--data");
            var data = Path.GetFullPath(at >= 0 && at + 1 < args.Length ? args[at + 1] : ".artemis-data");
            Directory.CreateDirectory(data);
            // --set Key=Value writes a preference before the app starts (e.g. the server address).
            var preferences = new HeadPreferences(data);
            for (var i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--set" && args[i + 1].IndexOf('=') is var eq and > 0)
                    preferences.Set(args[i + 1][..eq], args[i + 1][(eq + 1)..], null);
            // The app's restart (AppInstance.Restart) starts this head again on the same data folder, as the
            // Windows head would start the app again; the settings are kept there, so --set is not repeated.
            var self = Environment.ProcessPath;
            Microsoft.Windows.AppLifecycle.AppInstance.RestartCommandLine = Path.GetFileNameWithoutExtension(self) == "dotnet"
                ? [self, typeof(Program).Assembly.Location, "--data", data]
                : [self, "--data", data];

            var loop = new UiLoop();
            var host = new HeadHost(loop, data);
            loop.Post(host.Start);

            var input = new Thread(() =>
            {
                string line;
                loop.WaitIdle();
                while ((line = Console.In.ReadLine()) != null)
                {
                    var command = line;
                    if (!loop.Post(() => host.Command(command)))
                        return;
                    loop.WaitIdle();
                }
                loop.Post(host.EndOfInput);
            }) { IsBackground = true, Name = "stdin" };
            input.Start();

            loop.Run(host.Render);
            // Threads the app started (jobs, log sinks) must not keep the process alive once its window is gone.
            Environment.Exit(host.ExitCode);
        }
    }
}
