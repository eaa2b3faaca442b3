using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;

namespace Artemis.Tests;

/// <summary>
/// The stand-in cloud server (stubs/Server) run as its own process on a free loopback port with a
/// fresh data folder; stopped when the tests that use it end.
/// </summary>
public sealed class StandInServer : IDisposable
{
    public const string AppIdent = "demo";
    public const string UserName = "owner@demo.local";
    public const string Password = "owner123";
    public const string Pin = "1234";

    private readonly Process _process;

    public string DataFolder { get; } = Directory.CreateTempSubdirectory("artemis-cloud-").FullName;
    public string Url { get; }

    public StandInServer()
    {
        var serverDll = typeof(StandInServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ServerDll").Value;
        Url = $"http://127.0.0.1:{FreePort()}";
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{serverDll}\" --port {new Uri(Url).Port} --data \"{DataFolder}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var http = new HttpClient();
        for (var end = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(200))
        {
            try
            {
                if (http.GetAsync(Url + "/api/Ping").Result.StatusCode == HttpStatusCode.OK)
                    return;
            }
            catch (AggregateException) { }
            if (DateTime.UtcNow > end || _process.HasExited)
            {
                _process.Kill(entireProcessTree: true);
                throw new InvalidOperationException("The stand-in server did not start: " + serverDll);
            }
        }
    }

    /// <summary>A loopback port nothing listens on (also used as an unreachable server).</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>The server's stored record of a device (users.json of its data folder), or null.</summary>
    public JsonNode Device(string deviceId) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "users.json")))["Devices"].AsArray()
            .FirstOrDefault(d => (string)d["DeviceId"] == deviceId);

    /// <summary>All log events the server stored, as text (one JSON line each), with their data files.</summary>
    public string Logs() =>
        string.Concat(Directory.EnumerateFiles(Path.Combine(DataFolder, "logs")).Order().Select(File.ReadAllText));

    /// <summary>The log events the server stored: their message and stored data.</summary>
    public IReadOnlyList<(string Message, string Data)> LogEvents()
    {
        var dir = Path.Combine(DataFolder, "logs");
        if (!Directory.Exists(dir)) return Array.Empty<(string, string)>();
        return Directory.EnumerateFiles(dir, "events-*.jsonl")
            .SelectMany(File.ReadAllLines)
            .Select(line => JsonNode.Parse(line))
            .Select(e => ((string)e["Message"], e["DataFile"] is { } f ? File.ReadAllText(Path.Combine(dir, (string)f)) : null))
            .ToList();
    }

    public void Dispose()
    {
        _process.Kill(entireProcessTree: true);
        _process.WaitForExit(10_000);
        _process.Dispose();
        Directory.Delete(DataFolder, true);
    }
}
