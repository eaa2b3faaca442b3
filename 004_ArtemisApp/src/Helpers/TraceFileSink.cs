using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog;

namespace Artemis.App.Helpers;

/// <summary>
/// Serilog sink that forwards every event to a trace log file whose path
/// is given to <see cref="Start"/>. Trace files older than a week are
/// deleted when the sink starts.
/// </summary>
internal sealed class TraceFileSink : ILogEventSink
{
    public static readonly TraceFileSink Instance = new();

    /// <summary>
    /// Volatile so that Emit reads the current logger without taking the lock. Swaps of the logger
    /// happen under _sync.
    /// </summary>
    private volatile Logger? _inner;
    private readonly object _sync = new();

    private TraceFileSink()
    {
    }

    public bool IsActive => _inner is not null;

    /// <summary>
    /// Set up Serilog (if needed) and route events to <paramref name="path"/>.
    /// Returns true when the sink is usable, false on any setup failure.
    /// </summary>
    public bool Start(string path)
    {
        try
        {
            // Old trace files are pruned before the new logger opens its file. A file that cannot
            // be deleted is skipped.
            DeleteOldTraceFiles(Path.GetDirectoryName(path)!);

            // Writes are queued to a background worker by the async wrapper. The file rolls at
            // 150,000 bytes, and at most 60 files are kept.
            Logger inner = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Async(a => a.File(
                    path,
                    rollOnFileSizeLimit: true,
                    fileSizeLimitBytes: 150_000,
                    shared: false,
                    buffered: false,
                    flushToDiskInterval: TimeSpan.FromSeconds(5),
                    rollingInterval: RollingInterval.Infinite,
                    retainedFileCountLimit: 60,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"))
                .CreateLogger();

            Logger? old;
            lock (_sync)
            {
                old = _inner;
                _inner = inner;
            }
            // The old logger is disposed outside the lock, so flushing it never blocks a
            // concurrent Start or Stop.
            old?.Dispose();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Stop()
    {
        Logger? old;
        lock (_sync)
        {
            old = _inner;
            _inner = null;
        }
        try { old?.Dispose(); } catch (Exception) { }
    }

    public void Emit(LogEvent logEvent)
    {
        // The local copy guards against a concurrent Stop clearing the field between the check and
        // the write. Errors from a logger being disposed are swallowed.
        Logger? inner = _inner;
        if (inner is null) return;
        try { inner.Write(logEvent); } catch (Exception) { }
    }

    public void WriteTraceOnly(LogEventLevel level, string messageTemplate, params object[] args)
    {
        Logger? inner = _inner;
        if (inner is null) return;
        try { inner.Write(level, messageTemplate, args); } catch (Exception) { }
    }

    private static readonly TimeSpan TraceFilesRetention = TimeSpan.FromDays(7);

    private static void DeleteOldTraceFiles(string dir)
    {
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
        try
        {
            // A file whose last write is older than 7 days from now is deleted. For example, a
            // file last written 8 days ago goes.
            DateTime cutoff = DateTime.Now - TraceFilesRetention;
            foreach (string path in Directory.EnumerateFiles(dir, "trace_*.log"))
            {
                try { if (File.GetLastWriteTime(path) < cutoff) File.Delete(path); }
                catch (Exception) { }
            }
        }
        catch (Exception) { }
    }
}
