// Stand-in for the maker's Sarah server: answers the app's LAN searches (UDP) and tests its devices (HTTP), on 127.0.0.1 only.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Stubs.Sarah
{
    /// <summary>
    /// A Sarah server whose devices are folder printers: a device works while its folder can be written to.
    /// </summary>
    public sealed class SarahStandIn : IDisposable
    {
        const string SearchMessage = "SARAH-DISCOVER";
        static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

        readonly string _name;
        readonly IReadOnlyDictionary<string, string> _devices;
        readonly HttpListener _http = new();
        readonly UdpClient _udp;
        readonly CancellationTokenSource _stop = new();

        /// <param name="port">HTTP and UDP port; 0 takes a free one.</param>
        /// <param name="devices">Device code to the folder the device prints into.</param>
        public SarahStandIn(string name, int port, IReadOnlyDictionary<string, string> devices)
        {
            _name = name;
            _devices = devices;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _http.Prefixes.Add(Url + "/");
            _http.Start();
            _ = Task.Run(AnswerSearchesAsync);
            _ = Task.Run(ServeHttpAsync);
        }

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";

        async Task AnswerSearchesAsync()
        {
            var answer = JsonSerializer.SerializeToUtf8Bytes(new { name = _name, deviceName = Environment.MachineName, port = Port, codes = _devices.Keys }, Json);
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    var request = await _udp.ReceiveAsync(_stop.Token);
                    if (Encoding.UTF8.GetString(request.Buffer) == SearchMessage)
                    {
                        Console.WriteLine($"[sarah] search from {request.RemoteEndPoint}");
                        await _udp.SendAsync(answer, request.RemoteEndPoint, _stop.Token);
                    }
                }
                catch (OperationCanceledException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (SocketException e) { Console.WriteLine("[sarah] " + e.Message); }
            }
        }

        async Task ServeHttpAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try { context = await _http.GetContextAsync(); }
                catch (Exception) { return; } // stopped
                Console.WriteLine($"[sarah] {context.Request.HttpMethod} {context.Request.Url?.AbsolutePath}");
                using var response = context.Response;
                if (context.Request.HttpMethod == "GET" && context.Request.Url?.AbsolutePath == "/api/devices/test")
                {
                    response.ContentType = "application/json";
                    await response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(_devices.Select(d => TestDevice(d.Key, d.Value)), Json));
                }
                else
                    response.StatusCode = 404;
            }
        }

        /// <summary>Writes a test page into the device's folder: the device works when that succeeds.</summary>
        static object TestDevice(string code, string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                    return Result(code, folder, "Error", "Not connected: " + folder + " does not exist.");
                var page = Path.Combine(folder, $"test-{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt");
                File.WriteAllText(page, $"Sarah device test {code}{Environment.NewLine}");
                return Result(code, folder, "Information", "Ready, test page " + Path.GetFileName(page) + " printed.");
            }
            catch (Exception e)
            {
                return Result(code, folder, "Error", e.Message);
            }
        }

        static object Result(string code, string folder, string messageType, string message)
            => new { code, deviceName = "Folder printer " + folder, message, messageType };

        public void Dispose()
        {
            _stop.Cancel();
            _udp.Dispose();
            _http.Close();
        }
    }
}
