/*
 * Sets up one shared Serilog pipeline behind Microsoft.Extensions.Logging and controls it at run
 * time. The first read of Log or LoggerFactory builds the pipeline through CreateConfigLogger.
 * That pipeline writes to a rolling file through an async queue and also to the trace and
 * error-report sinks. Two level switches filter events, and a trace window can raise the level to
 * Debug while keeping the user's chosen level in _baseLevel. FlushLogs, EndTraceLogging and
 * CloseAndFlushLogs drain the async queue through the monitor's inspector. LogUnhandledException
 * unwraps, deduplicates and logs crashes, and writes a crash file only for sources that
 * IsNonFatalSource does not exclude.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.Async;

namespace Artemis.App.Helpers;


/// <summary>
/// <c>LogTools</c> Logger package
///
/// Microsoft Documentation: 
/// https://learn.microsoft.com/en-us/dotnet/core/extensions/logging?tabs=command-line
/// </summary>
public class LogTools
{

    /// <summary>
    /// Passed as the tag when SetLoggingMinimumLevel reports a level change; it becomes an empty
    /// string if FullName is null.
    /// </summary>
    static readonly string TAG = typeof(LogTools).FullName ?? string.Empty;


    // Sledovani fronty async sinku — inspector slouzi k cekani na vyprazdneni
    // fronty pred zavrenim logu.
    private sealed class AsyncSinkMonitor : IAsyncLogEventSinkMonitor
    {
        /// <summary>
        /// Volatile so that FlushLogs, running on another thread, reads the latest inspector; it is
        /// null before monitoring starts and after it stops.
        /// </summary>
        public volatile IAsyncLogEventSinkInspector? Inspector;
        public void StartMonitoring(IAsyncLogEventSinkInspector inspector) => Inspector = inspector;
        public void StopMonitoring(IAsyncLogEventSinkInspector inspector) => Inspector = null;
    }

    /// <summary>
    /// One instance for the whole process: it is handed to the async sink as its monitor, and
    /// FlushLogs reads its Inspector to see how many events are still queued.
    /// </summary>
    private static readonly AsyncSinkMonitor _asyncMonitor = new();

    private static ILoggerFactory? loggerFactory = null;
    /// <summary>
    /// Starts at Information, but CreateConfigLogger overwrites it from Settings.DebugMode; during
    /// a trace window it holds Debug while _baseLevel keeps the user level.
    /// </summary>
    private static LoggingLevelSwitch levelSwitch =  new LoggingLevelSwitch(LogEventLevel.Information);
    // Separatni prepinac pro systemove kategorie (Microsoft.*, System.*).
    private static readonly LoggingLevelSwitch frameworkSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
    // Uzivatelska uroven logovani. Po skonceni trasovaciho okna se na ni vraci
    // aktivni uroven (BeginTraceLogging / EndTraceLogging).
    private static LogEventLevel _baseLevel = LogEventLevel.Warning;
    // Bezi trasovaci okno — SetLoggingMinimumLevel zmeni jen uzivatelskou uroven (_baseLevel)
    // a aktivni uroven se nastavi az po jeho konci.
    private static volatile bool _traceLevelActive;

    public const string HandledSourceSuffix = "(Handled)";

    /// <summary>
    /// Adresar logu v datovem adresari aplikace (vytvori se, pokud neexistuje)
    /// </summary>
    public static string LogDir
    {
        get
        {
            // Every read of the property checks for the folder and creates it if needed, so
            // callers can build file paths from it without preparing the folder first.
            string dir = Path.Combine(FileSystem.AppDataDirectory, "logs");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }

    // Rozhrani logy
    private static Microsoft.Extensions.Logging.ILogger? log = null;
    /// <summary>
    /// Singleton Rozhrani pro log
    /// </summary>
    public static Microsoft.Extensions.Logging.ILogger? Log
    {
        get
        {
            // The first access also creates the factory and therefore the whole Serilog pipeline;
            // later accesses reuse the same category logger.
            return log ??= LoggerFactory.CreateLogger("Artemis.Maui");
        }
    }
    /// <summary>
    /// Singleton Logovaci podpora
    /// </summary>
    public static ILoggerFactory LoggerFactory
    {
        get
        {
            // If CreateConfigLogger throws, the field stays null, so the next access tries to
            // build the pipeline again.
            return loggerFactory ??=
                  new Serilog.Extensions.Logging.SerilogLoggerFactory(CreateConfigLogger(LogDir));
        }
    }

    /// <summary>
    /// Priprava logu
    /// </summary>
    /// <param name="dir">Zadany adresar</param>
    /// <returns>Objekt Serilog</returns>
    private static Serilog.ILogger CreateConfigLogger(string dir, string filename = "log_.log")
    {
        try
        {
            string logFile = Path.Combine(dir, filename);

            // Uroven se ridi pres dynamicke prepinace (uzivatelsky a systemovy pro Microsoft.*/System.*).
            // Souborovy sink bezi asynchronne, aby zapis neblokoval aplikaci.
            Logger logger = new LoggerConfiguration()
                .WriteTo.Async(wt =>
                {
                    // With daily rolling, the file name gets a date suffix after "log_". A file
                    // that reaches 150000 bytes rolls over early and gets a numbered suffix. At
                    // most 170 files are kept, which caps the folder at about 25.5 MB of these
                    // logs.
                    wt.File(
                        path: logFile,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: MaxLogFileBytes,
                        flushToDiskInterval: TimeSpan.FromSeconds(30),
                        rollingInterval: RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: MaxLogFiles);
                }, monitor: _asyncMonitor)
                .WriteTo.Sink(TraceFileSink.Instance)
                .WriteTo.Sink(ErrorReportSink.Instance)
                .MinimumLevel.ControlledBy(levelSwitch)
                .MinimumLevel.Override("Microsoft", frameworkSwitch)
                .MinimumLevel.Override("System", frameworkSwitch)
                .MinimumLevel.Override("Microsoft.AspNetCore.Components.RenderTree", LogEventLevel.Warning)
                .CreateLogger();

            // Nastaveni levelu logu z existujiciho nastaveni
            // Artemisu
            levelSwitch.MinimumLevel = Settings.DebugMode
                ? LogEventLevel.Information
                : LogEventLevel.Warning;

            // The starting level is stored as the user level so that EndTraceLogging can return to
            // it later.
            _baseLevel = levelSwitch.MinimumLevel;
            // Microsoft.* and System.* follow the user level, but they do not follow the Debug
            // level of a trace window. RenderTree stays fixed at Warning.
            frameworkSwitch.MinimumLevel = _baseLevel;

            // The global Serilog logger is replaced only when the current one does not accept
            // Debug. The default silent logger accepts nothing, so it is always replaced, while an
            // existing global logger that is already verbose is kept.
            if (Serilog.Log.Logger?.IsEnabled(LogEventLevel.Debug) != true)
            {
                Serilog.Log.Logger = logger;
            }

            return logger;
        }
        catch (Exception ex)
        {
            // The original error is kept as the inner exception. The Log* wrappers catch this
            // exception, so a failed setup makes their calls do nothing.
            throw new Exception("Can't create loger", ex);
        }
    }

    public const string RawLogFileName = "log_diag.log";
    /// <summary>
    /// The size and file-count limits for the rolling Serilog file sink. The raw file written by
    /// AppendRawLog is not covered by these limits.
    /// </summary>
    public const long MaxLogFileBytes = 150000;
    public const int MaxLogFiles = 170;

    /// <summary>
    /// Zapis zpravy primo do log_diag.log mimo Serilog; chyba zapisu se ignoruje.
    /// </summary>
    public static void AppendRawLog(string message)
    {
        try
        {
            // Writes synchronously without Serilog, so the line is saved even when the pipeline is
            // missing or not yet built. Its format mirrors the sink template but uses the level
            // tag RAW.
            File.AppendAllText(Path.Combine(LogDir, RawLogFileName),
                $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} [RAW] {message}{Environment.NewLine}");
        }
        catch (Exception)
        {
            // nezajima, nesmi ovlivnit provoz
        }
    }

    /// <summary>
    /// Pocka (nejvyse 2 s) na vyprazdneni fronty async souboroveho sinku
    /// a vyprazdni UsageLog.
    /// </summary>
	public static void FlushLogs()
    {
		try
		{
            // The inspector is copied to a local once, so a StopMonitoring call during the wait
            // cannot make it null halfway through the loop.
            IAsyncLogEventSinkInspector? inspector = _asyncMonitor.Inspector;
            if (inspector is not null)
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                // Checks every 20 ms until the queue is empty or 2000 ms have passed, which is at
                // most about 100 checks; after that the flush goes ahead even if the queue still
                // holds events.
                while (inspector.Count > 0 && sw.ElapsedMilliseconds < 2000)
                {
                    System.Threading.Thread.Sleep(20);
                }
            }
            // Kratka prodleva na dokonceni zapisu posledni polozky
            System.Threading.Thread.Sleep(50);
		}
		catch (Exception)
		{
			// nema vyznam davat nazsledi kdyz nastane chyba
		}

        // Runs outside the try block, so it runs even if the wait failed.
        UsageLog.Flush();
    }

    /// <summary>
    /// Zavreni logu pri ukonceni aplikace: ulozi cekajici chybova hlaseni, zavre
    /// trasovaci soubor a vyprazdni Serilog i UsageLog.
    /// </summary>
    public static void CloseAndFlushLogs()
    {
        // The steps run in order: pending error reports first, then the trace file, then Serilog,
        // then UsageLog. The trace stop and the Serilog close each have their own try block, so a
        // failure in one does not skip the steps after it.
        ErrorReportSink.Instance.PersistPendingOnExit();
        try
        {
            TraceFileSink.Instance.Stop();
        }
        catch
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }

        try
        {
            Serilog.Log.CloseAndFlush();
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }

        UsageLog.Flush();
    }

    /// <summary>
    /// Nastavi uzivatelskou uroven logovani; behem trasovaciho okna se
    /// aktivni uroven zmeni az po jeho konci.
    /// </summary>
    public static void SetLoggingMinimumLevel( LogLevel minimumLevel)
    {
        // LogLevel.None has no Serilog counterpart, so it is ignored. The cast below works because
        // Trace through Critical have the same numbers (0–5) as Verbose through Fatal.
        if (minimumLevel == LogLevel.None) return;

        _baseLevel = (LogEventLevel)minimumLevel;
        frameworkSwitch.MinimumLevel = _baseLevel;

        // During a trace window the active switch stays at Debug, and only _baseLevel changes;
        // EndTraceLogging applies it later.
        if (!_traceLevelActive)
        {
            levelSwitch.MinimumLevel = _baseLevel;
        }

        // This message is written at Information, so it is dropped if the new level is Warning or
        // higher.
        LogInfo(TAG, "Log Level changed to " + _baseLevel);
    }

    /// <summary>
    /// Zahaji trasovaci okno: otevre soubor trace_yyyyMMdd_HHmmss.log a prepne
    /// uroven logovani na Debug. Vraci nazev souboru, nebo null, pokud se nepodarilo otevrit.
    /// </summary>
    public static string? BeginTraceLogging(DateTime startedLocal)
    {
        try
        {
            // The name uses local time to the second; for example, a start at 14:05:09 gives a
            // name ending in _140509.
            string name = $"trace_{startedLocal:yyyyMMdd_HHmmss}";
            bool opened = TraceFileSink.Instance.Start(Path.Combine(LogDir, name + ".log"));

            // The flag is set before the switch is raised, so that a SetLoggingMinimumLevel call
            // running at the same time does not lower Debug again.
            _traceLevelActive = true;
            levelSwitch.MinimumLevel = LogEventLevel.Debug;

            // The level is raised to Debug even when the trace file could not be opened; null only
            // tells the caller that no file was opened.
            return opened ? name : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Ukonci trasovaci okno: vrati uzivatelskou uroven logovani, vyprazdni logy
    /// a zavre trasovaci soubor.
    /// </summary>
    public static void EndTraceLogging()
    {
        try
        {
            // The level returns to the base first so that no new Debug events are produced. Only
            // then does the flush run and the trace file close.
            _traceLevelActive = false;
            levelSwitch.MinimumLevel = _baseLevel;

            FlushLogs();
            TraceFileSink.Instance.Stop();
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }
    }

    /// <summary>
    /// Each wrapper below ignores TAG, forwards to Log and discards any exception, so logging never
    /// throws into the caller.
    /// </summary>
    public static void LogInfo(string TAG, string? message, params object[] args)
    {
        try
        {
            Log?.LogInformation(message, args);
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }
    }

    public static void LogError(string TAG, string? message, params object[] args)
    {
        try
        {
            Log?.LogError(message, args);
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }
    }

    public static void LogDebug( string TAG, string? message, params object[] args)
    {
        try
        {
            Log?.LogDebug(message, args);
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }
    }

    public static void LogWarning(string TAG, string? message, params object[] args)
    {
        try
        {
            Log?.LogWarning(message, args);
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }
    }

    /// <summary>
    /// Uvolneni Log proudu
    /// </summary>
    public static void Dispose()
    {
        try
        {
            // Reading LoggerFactory here builds the factory if it was never built.
            LoggerFactory?.Dispose();
        }
        catch (Exception)
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }

        UsageLog.Flush();
	}

    // Posledni zalogovana neobsluzena vynimka (ochrana proti dvojimu zapisu)
	private static object? _lastUnhandled;

	public static void LogUnhandledException(Exception exception)
    {
		// Stays null unless a plain Exception wrapper is unwrapped below; the message of that
		// wrapper then becomes the source label.
		string? source = null;
		Exception? outer = exception;
        try
        {
			// Only an exception whose exact type is Exception counts as a wrapper, not a subclass.
			// For example, new Exception("TaskScheduler.UnobservedTaskException", inner) gives
			// source "TaskScheduler.UnobservedTaskException" and outer = inner.
			if (outer is not null && outer.GetType() == typeof(Exception) && outer.InnerException is not null)
            {
				source = outer.Message;
				outer = outer.InnerException;
			}

			// For an AggregateException only the first inner exception is logged and reported.
			if (outer is AggregateException ae && ae.InnerException is not null)
            {
				outer = ae.InnerException;
			}

			// Stejna vynimka muze prijit vicekrat (napr. TaskScheduler.UnobservedTaskException) —
			// zapise se jen jednou
			if (outer is not null && Interlocked.Exchange(ref _lastUnhandled, outer) == outer)
            {
                return;
            }
        }
        catch
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }

        try
        {
            // "unknown" is used when no wrapper supplied a source.
            Log?.LogError(outer, "Neobsluzena vynimka ({Source})", source ?? "unknown");
        }
        catch
        {
            // nema vyznam davat nazsledi kdyz nastane chyba
        }

		// No crash file is written when the source contains "UnobservedTask" but not
		// "AndroidEnvironment", or when it ends with "(Handled)". For example,
		// "AndroidEnvironment.UnobservedTaskException" still gets a crash file, while "X
		// (Handled)" is only logged.
		if (outer is null || IsNonFatalSource(source))
        {
			return;
		}

        CrashReporter.WriteCrashFile(outer, source);
    }

	// Zdroje vynimek, pro ktere se nezapisuje crash soubor: nepozorovane vyjimky uloh
	// (mimo AndroidEnvironment) a zdroje oznacene jako obslouzene.
    private static bool IsNonFatalSource(string? source)
        => source is not null
            && ((source.Contains("UnobservedTask", StringComparison.OrdinalIgnoreCase)
                    && !source.Contains("AndroidEnvironment", StringComparison.OrdinalIgnoreCase))
                || source.EndsWith(HandledSourceSuffix, StringComparison.Ordinal));
}
