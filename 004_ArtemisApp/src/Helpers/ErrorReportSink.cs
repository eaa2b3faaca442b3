using Artemis.Services;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Artemis.App.Helpers;

/// <summary>Serilog sink: ring buffer posledných 50 riadkov logu + hlásenie výnimiek (úroveň Error a vyššia).
/// Výnimky sa <b>dedupujú (fingerprint, raz za deň) a posielajú po dávkach raz za 5 minút</b>, každá ako
/// samostatná správa s riadkami logu pred chybou. Pri neúspešnom odoslaní ostanú nedodané chyby v fronte
/// na ďalší pokus; pri ukončení appky sa zvyšné zapíšu do súborov hlásení.</summary>
internal sealed class ErrorReportSink : ILogEventSink
{
  /// <summary>
  /// Ring of the latest 50 formatted lines; each pending error snapshots it, so the report carries
  /// at most 50 lines ending with the error itself.
  /// </summary>
  public const int RingSize = 50;
  /// <summary>
  /// Caps distinct queued errors; once 50 keys wait, new fingerprints are dropped until a flush
  /// clears slots, while known keys still count up.
  /// </summary>
  private const int MaxPending = 50;

  /// <summary>Dávka chýb sa odosiela najviac raz za 5 minút.</summary>
  private static readonly TimeSpan BatchInterval = TimeSpan.FromMinutes(5);

  public static readonly ErrorReportSink Instance = new();

  /// <summary>
  /// Per-thread flag: a log written from inside Emit on the same thread is ignored instead of
  /// recursing, while other threads still log.
  /// </summary>
  [ThreadStatic]
  private static bool _inEmit;

  private int _ringNext;
  private int _ringCount;
  private Timer _timer;
  private int _flushing;
  private readonly object _sync = new object();
  private readonly string[] _ring = new string[RingSize];
  private readonly Dictionary<string, PendingError> _pending = new Dictionary<string, PendingError>(StringComparer.Ordinal);
  private readonly HashSet<string> _reported = new HashSet<string>(StringComparer.Ordinal);
  /// <summary>
  /// Dedup set is keyed to the local calendar day; the first error after midnight clears it so each
  /// fingerprint can be reported again.
  /// </summary>
  private DateTime _reportedDay = DateTime.Today;

  private ErrorReportSink() { }

  public void Emit(LogEvent logEvent)
  {
    if (_inEmit) return; // reentrancia (napr. Serilog interná chyba → vlastný log)
    _inEmit = true;
    try
    {
      var line = FormatLine(logEvent);
      lock (_sync)
      {
        _ring[_ringNext] = line;
        // Example: with _ringNext 49 the write lands in slot 49 and the index wraps to 0,
        // overwriting the oldest line next time.
        _ringNext = (_ringNext + 1) % RingSize;
        if (_ringCount < RingSize) _ringCount++;
      }

      // bežné logy končia len v ringu
      if (logEvent.Level < LogEventLevel.Error || logEvent.Exception is null) return;

      Exception ex = logEvent.Exception;
      var exType = ex.GetType().FullName ?? ex.GetType().Name;
      // Fingerprint from type, stack trace, message template and message; equal keys merge into
      // one report with a counter.
      var key = SupportLogsFormat.ExceptionDedupKey(exType, ex.StackTrace, logEvent.MessageTemplate.Text, ex.Message);

      lock (_sync)
      {
        // Day rollover is checked only when an error arrives, so the set may hold yesterday's keys
        // until then.
        if (_reportedDay != DateTime.Today)
        { _reported.Clear(); _reportedDay = DateTime.Today; }
        if (_reported.Contains(key)) return; // toto je už dnes nahlásené (alebo zahodené) — ticho
        if (_pending.TryGetValue(key, out PendingError existing))
        {
          existing.Count++;
          existing.LastAt = logEvent.Timestamp;
        }
        else if (_pending.Count < MaxPending)
        {
          _pending[key] = new PendingError
          {
            Code = SupportLogsFormat.NewReportCode(),
            ExceptionType = exType,
            ExceptionMessage = SupportLogsFormat.SingleLine(ex.Message),
            ExceptionText = ex.ToString(),
            RenderedMessage = SafeRender(logEvent),
            SourceContext = GetSourceContext(logEvent),
            FirstAt = logEvent.Timestamp,
            LastAt = logEvent.Timestamp,
            Count = 1,
            LogBefore = SnapshotRing() // 50 riadkov vrátane samotnej chyby
          };
        }
        // duplikáty len zvyšujú počítadlo; nad MaxPending sa nové chyby do fronty nezaraďujú

        // prvá chyba: spusti periodický flush (každých 5 min)
        if (_timer is null)
          _timer = new Timer(_ => FlushInBackground(), null, BatchInterval, BatchInterval);
      }
    }
    catch
    {
      // logovanie a hlásenie nesmie nikdy zhodiť appku
    }
    finally
    {
      _inEmit = false;
    }
  }

  private string[] SnapshotRing()
  {
    var res = new string[_ringCount];
    // Oldest entry index; example: count 50, next 7 gives start 7, so the copy runs 7..49 then
    // 0..6.
    int start = (_ringNext - _ringCount + RingSize) % RingSize;
    for (int i = 0; i < _ringCount; i++) res[i] = _ring[(start + i) % RingSize];
    return res;
  }

  private static string FormatLine(LogEvent e)
  {
    var sb = new StringBuilder(128);
    sb.Append(e.Timestamp.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture))
      .Append(" [").Append(LevelShort(e.Level)).Append("] ");
    string source = GetSourceContext(e);
    if (source.Length > 0) sb.Append(source).Append(": ");
    sb.Append(SafeRender(e));
    if (e.Exception is not null)
      sb.Append(" | ").Append(e.Exception.GetType().Name).Append(": ")
        .Append(SupportLogsFormat.SingleLine(e.Exception.Message));
    return sb.ToString();
  }

  private static string SafeRender(LogEvent e)
  {
    // Rendering can throw on odd property values; falling back to the raw template keeps the line.
    try { return e.RenderMessage(System.Globalization.CultureInfo.InvariantCulture); }
    catch { return e.MessageTemplate.Text; }
  }

  private static string GetSourceContext(LogEvent e)
  {
    if (e.Properties.TryGetValue("SourceContext", out LogEventPropertyValue? sc)
        && sc is ScalarValue sv && sv.Value is string contextName)
      return contextName;
    return string.Empty;
  }

  private static string LevelShort(LogEventLevel level) => level switch
  {
    LogEventLevel.Verbose => "VRB",
    LogEventLevel.Debug => "DBG",
    LogEventLevel.Information => "INF",
    LogEventLevel.Warning => "WRN",
    LogEventLevel.Error => "ERR",
    _ => "FTL",
  };

  // flush z časovača na pozadí; ak už flush beží, tento sa preskočí
  private void FlushInBackground()
  {
    // Only one flush runs at a time; a tick arriving during a slow send is skipped, not queued.
    if (Interlocked.Exchange(ref _flushing, 1) == 1) return; // už beží flush; dôjde v ďalšom
    _ = Task.Run(async () =>
    {
      try { await FlushAsync().ConfigureAwait(false); }
      catch { /* logovanie nesmie nikdy zhodiť appku */ }
      finally { Interlocked.Exchange(ref _flushing, 0); }
    });
  }

  // kópia čakajúcich chýb pod zámkom
  private List<KeyValuePair<string, PendingError>> TakeSnapshot()
  {
    lock (_sync)
      return new List<KeyValuePair<string, PendingError>>(_pending);
  }

  private void MarkDone(string key)
  {
    lock (_sync)
    {
      _pending.Remove(key);
      // Key is silenced for the rest of the day whether it was sent or discarded.
      _reported.Add(key); // odoslaná alebo zahodená (len raz za deň) — ďalšie výskyty ticho
    }
  }

  private async Task FlushAsync()
  {
    var items = TakeSnapshot();
    if (items.Count == 0) return;

    // automatické hlásenie vypnuté: položky sa zahodia
    if (!CrashReporter.IsAutoReportAllowed())
    {
      foreach (var kv in items) MarkDone(kv.Key);
      return;
    }

    // najprv prebuď cieľovú službu, až potom posielaj položky dávky
    await SupportLogsSender.WarmUpVenueAsync().ConfigureAwait(false);

    foreach (var kv in items)
    {
      // Daily quota checked before each send; once exhausted, every snapshot item, including
      // already sent ones, is marked done.
      if (!CrashReporter.CanReportToday())
      {
        foreach (var rest in items) MarkDone(rest.Key); // denný limit vyčerpaný
        return;
      }
      PendingError p = kv.Value;
      string subject = SupportLogsFormat.BuildSubject("ERR", p.Code, 1, 1,
        CrashReporter.ShortTypeName(p.ExceptionType) + ": " + p.ExceptionMessage);
      bool sent = await SupportLogsSender.SendMessageAsync(subject, BuildBody(p), TraceEventType.Error).ConfigureAwait(false);
      // A failed send stops the batch; this and later items stay pending and count further
      // occurrences until the next tick.
      if (!sent) return; // offline — zvyšok ostane pending a skúsi sa pri ďalšom flushi
      // Quota is consumed only after a successful send, then the key is retired.
      CrashReporter.ConsumeReport();
      MarkDone(kv.Key);
    }
  }

  private static string BuildBody(PendingError p)
  {
    var hdr = SupportLogsSender.BuildBaseHeader(p.Code, "ERR");
    hdr.Add(new KeyValuePair<string, string>("exception-type", p.ExceptionType));
    hdr.Add(new KeyValuePair<string, string>("exception-message",
      p.ExceptionMessage.Length > 150 ? p.ExceptionMessage.Substring(0, 150) : p.ExceptionMessage));
    hdr.Add(new KeyValuePair<string, string>("source-context", p.SourceContext));
    hdr.Add(new KeyValuePair<string, string>("occurrences", p.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    hdr.Add(new KeyValuePair<string, string>("first", p.FirstAt.ToString("yyyy-MM-dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture)));
    hdr.Add(new KeyValuePair<string, string>("last", p.LastAt.ToString("yyyy-MM-dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture)));
    hdr.Add(new KeyValuePair<string, string>("active-log-file", CrashReporter.GetActiveLogFileName()));
    var sb = new StringBuilder();
    sb.Append(SupportLogsFormat.BuildHeader(hdr));
    sb.Append("Message: ").Append(p.RenderedMessage).Append("\r\n\r\n");
    sb.Append(p.ExceptionText).Append("\r\n\r\n");
    sb.Append("--- log pred chybou (").Append(p.LogBefore.Length).Append(" riadkov) ---\r\n");
    foreach (var line in p.LogBefore) sb.Append(line).Append("\r\n");
    return sb.ToString();
  }

  /// <summary>Pri ukončení appky zapíše nedodané chyby do súborov hlásení (ak je automatické
  /// hlásenie povolené) a vyprázdni frontu.</summary>
  public void PersistPendingOnExit()
  {
    try
    {
      var items = TakeSnapshot();
      if (items.Count == 0) return;
      // Files are written only when auto-reporting is allowed, yet the queue is cleared either
      // way.
      if (CrashReporter.IsAutoReportAllowed())
        foreach (var kv in items)
          CrashReporter.WriteErrorReportFile(BuildBody(kv.Value));
      lock (_sync) _pending.Clear();
    }
    catch { /* aplikácia sa aj tak ukončuje */ }
  }

  private sealed class PendingError
  {
    public string Code = string.Empty;
    public string ExceptionType = string.Empty;
    public string ExceptionMessage = string.Empty;
    public string ExceptionText = string.Empty;
    public string RenderedMessage = string.Empty;
    public string SourceContext = string.Empty;
    public DateTimeOffset FirstAt;
    public DateTimeOffset LastAt;
    public int Count;
    public string[] LogBefore = System.Array.Empty<string>();
  }
}
