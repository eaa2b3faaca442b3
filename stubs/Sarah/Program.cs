// Stand-in for the maker's Sarah server process: dotnet run --project stubs/Sarah -- [--port 21209] [--name <name>] [--device <code>=<folder>]...
namespace Stubs.Sarah
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 21209;
            string name = "Sarah";
            var devices = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--name": name = args[i + 1]; break;
                    case "--device" when args[i + 1].IndexOf('=') is var eq and > 0:
                        devices[args[i + 1][..eq]] = Path.GetFullPath(args[i + 1][(eq + 1)..]);
                        break;
                }

            using var server = new SarahStandIn(name, port, devices);
            Console.WriteLine($"[sarah] {name} on {server.Url} (UDP search port {server.Port}), devices: {string.Join(", ", devices.Keys)}; Enter ends it.");
            Console.ReadLine();
        }
    }
}
