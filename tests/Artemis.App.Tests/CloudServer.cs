using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace Artemis.App.Tests;

/// <summary>
/// The stand-in cloud (stubs/Server) as its own process on a free loopback port with a temp data
/// folder; stopped and deleted at the end.
/// </summary>
public sealed class CloudServer : IDisposable
{
    readonly Process _process;

    public string DataFolder { get; } = Directory.CreateTempSubdirectory("artemis-cloud-").FullName;
    public string Url { get; }

    public CloudServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";

        // The server's build output sits beside this test project's, under stubs/Server.
        var dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Artemis.App.Tests"), Path.Combine("stubs", "Server")), "Server.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --data \"{DataFolder}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var http = new HttpClient();
        for (var end = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
        {
            try { if (http.GetAsync(Url + "/api/Ping").Result.IsSuccessStatusCode) break; }
            catch (AggregateException) when (DateTime.UtcNow < end && !_process.HasExited) { }
        }
    }

    /// <summary>The log messages the server stored: subject and stored data.</summary>
    public IReadOnlyList<(string Message, string Data)> Logs()
    {
        var dir = Path.Combine(DataFolder, "logs");
        if (!Directory.Exists(dir)) return Array.Empty<(string, string)>();
        return Directory.EnumerateFiles(dir, "events-*.jsonl")
            .SelectMany(File.ReadAllLines)
            .Select(line => JsonDocument.Parse(line).RootElement)
            .Select(e => (e.GetProperty("Message").GetString(),
                e.TryGetProperty("DataFile", out var f) ? File.ReadAllText(Path.Combine(dir, f.GetString())) : null))
            .ToList();
    }

    public void Dispose()
    {
        try { _process.Kill(true); _process.WaitForExit(10_000); } catch (InvalidOperationException) { }
        _process.Dispose();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
