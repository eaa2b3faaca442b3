// Stand-in for the Windows platform head's entry point: runs the app on one UI thread and feeds it commands read from standard input.
namespace Head
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var at = Array.IndexOf(args, "--data");
            var data = Path.GetFullPath(at >= 0 && at + 1 < args.Length ? args[at + 1] : ".artemis-data");
            Directory.CreateDirectory(data);

            var loop = new UiLoop();
            var host = new HeadHost(loop, data);
            loop.Post(host.Start);

            var input = new Thread(() =>
            {
                string line;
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
            return host.ExitCode;
        }
    }
}
