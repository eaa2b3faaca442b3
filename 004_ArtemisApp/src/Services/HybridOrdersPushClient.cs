/*
 * Keeps a SignalR connection to the POS web server's hub and turns its push notifications into
 * job-run messages. As a result, order changes are fetched shortly after the server reports them
 * instead of waiting for the next scheduled run. EnsureStarted launches a background loop that
 * builds a connection, registers the hub handlers, starts the connection, joins the table groups
 * and waits until it closes, retrying with growing delays; Stop cancels that loop and tears the
 * connection down. Incoming notifications are merged by debounce timers into RunJobSyncMessage
 * sends through INotifyService. Connection state changes also retune the Quartz trigger of the
 * orders job, and all shared state is guarded by _sync and announced through the Changed event.
 */
using Artemis.App.Helpers;
using Artemis.App.Jobs;
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.Data;
using Artemis.MessagesModels;
using Artemis.Services;
using Artemis.Shared;
using Artemis.Shared.Api;
using Artemis.Shared.Data;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Artemis.App.Services;

/// <summary>
/// Hybridny push klient: drzi SignalR spojenie na POSWebServer hub <c>PosHub</c> a pri relevantnej
/// notifikacii (po debounce) spusti delta stiahnutie objednavok (<see cref="RunJobSyncMessage"/>
/// s <see cref="RunJobTypeEnum.ArtemisHybridOrdersSync"/>) v existujucom jobe Artemisu.
/// Pri vypadku spojenia sa pripaja znova s narastajucim odstupom a bezny fallback job objednavok
/// dobehne zmeny. Interval fallback jobu sa nastavi podla stavu spojenia.
/// </summary>
internal sealed class HybridOrdersPushClient : IRemoteSupportChannel
{
    /// <summary>
    /// Hub name passed to CreateHubProxy; it has to match the hub name the server exposes.
    /// </summary>
    private const string HubName = "PosHub";
    /// <summary>
    /// Debounce windows in milliseconds. Order notifications, settings plus sync requests (which
    /// share one window) and delivery availability each have their own pending timer, so a burst on
    /// one channel does not delay the others.
    /// </summary>
    private const int DebounceMs = 300;
    private const int SettingsDebounceMs = 2000;
    private const int AvailabilityDebounceMs = 500;

    /// <summary>
    /// Upper bound on connection.Start; a timeout surfaces as an exception in RunLoopAsync and
    /// leads to the normal backoff.
    /// </summary>
    private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(20);
    /// <summary>
    /// Backoff steps indexed by the failed-attempt count and clamped to the last entry: attempts 0,
    /// 1, 2 and 3 wait 5, 10, 20 and 40 s, and every later attempt waits 60 s.
    /// </summary>
    private static readonly int[] ReconnectDelaysSeconds = { 5, 10, 20, 40, 60 };

    private readonly ILogger<HybridOrdersPushClient> _logger;
    private readonly IApiConfigBaseProvider _apiConfig;
    private readonly INotifyService _notifyService;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Single lock for the connection, proxy, subscription set, debounce slots, flags and interval
    /// bookkeeping; it is held only for short field updates and never across an await.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Table group ids this connection has joined; cleared whenever the connection changes, so the
    /// next connection joins every group again.
    /// </summary>
    private readonly HashSet<int> _subscribedTables = new();
    /// <summary>
    /// Loop task and its cancellation source; a null or completed task means the client is stopped.
    /// </summary>
    private Task? _loopTask;
    private CancellationTokenSource? _loopCts;
    /// <summary>
    /// Current connection and its hub proxy, set by RunLoopAsync once created and cleared by the
    /// loop's finally block or by Stop.
    /// </summary>
    private HubConnection? _connection;
    private IHubProxy? _proxy;
    /// <summary>
    /// Pending order-notification debounce; each new notification cancels the previous one, so only
    /// the last one in a burst sends.
    /// </summary>
    private CancellationTokenSource? _debounceCts;
    private bool _preparesRefreshPending; // coalesced notifikacia vyzaduje aj refresh prepracalit

    // Debounce-cts pre notifikacie nastaveni a dostupnosti dovozu (UI refresh hlavicky),
    // na ktorych nezavisi rychlost stiahnutia objednavok.
    private CancellationTokenSource? _settingsDebounceCts;
    private CancellationTokenSource? _availabilityDebounceCts;

    // Prebiehajuce prihlasovanie k stolom; jedno naraz.
    private bool _subscribing;

    // Posledny interval nastaveny na Quartz job objednavok a posledny pozadovany takt.
    // Reschedule bezi v _ = Task.Run serializovany cez _rescheduleGate; poziadavky su cislovane
    // (_jobIntervalRequestSeq), aby sa zastarany beh nezapisal (vid RescheduleJob).
    private int _jobIntervalSeconds = HybridOrdersSyncJob.IntervalSeconds;
    private int _jobIntervalRequestedSeconds = HybridOrdersSyncJob.IntervalSeconds;
    private long _jobIntervalRequestSeq;
    private readonly SemaphoreSlim _rescheduleGate = new(1, 1);

    // Cas aktualneho spojenia (set pri Connected, clear pri odpojeni a Stop)
    private DateTimeOffset? _connectedSince;

    /// <summary>
    /// Only stores dependencies; no connection is built until EnsureStarted is called. The handler
    /// on the static RemoteSupportCommands.Changed event re-raises Changed, so listeners of
    /// LastCommand and LastCommandText redraw when a remote-support command changes.
    /// </summary>
    public HybridOrdersPushClient(
        ILogger<HybridOrdersPushClient> logger,
        IApiConfigBaseProvider apiConfig,
        INotifyService notifyService,
        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _apiConfig = apiConfig;
        _notifyService = notifyService;
        _serviceProvider = serviceProvider;

        // Prijaty remote-support prikaz meni stav sekcie - prekresli sa okamzite
        RemoteSupportCommands.Changed += (_, _) => RaiseChanged();
    }

    /// <summary> Zmena stavu spojenia / stavu vypisu. </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Logs any exception a subscriber throws, so hub callbacks, the state handler and Stop are not
    /// interrupted by a failing listener.
    /// </summary>
    private void RaiseChanged()
    {
        try
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hybrid push: oznamenie zmeny stavu zlyhalo");
        }
    }

    /// <summary>
    /// Read under the lock so the connection reference cannot change between the null check and the
    /// state read.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            lock (_sync)
            {
                return _connection?.State == ConnectionState.Connected;
            }
        }
    }

    /// <summary>
    /// Stopped when no loop runs, Connected only when the connection reports Connected, and
    /// Connecting otherwise, which includes the backoff pauses between attempts when no connection
    /// exists.
    /// </summary>
    public RemoteChannelState State
    {
        get
        {
            lock (_sync)
            {
                if (_loopTask == null || _loopTask.IsCompleted)
                    return RemoteChannelState.Stopped;
                return _connection?.State == ConnectionState.Connected ? RemoteChannelState.Connected : RemoteChannelState.Connecting;
            }
        }
    }

    /// <summary>
    /// Returns the stored time only while the connection is Connected, so a stale value is not
    /// shown during reconnecting.
    /// </summary>
    public DateTimeOffset? ConnectedSince
    {
        get
        {
            lock (_sync)
            {
                return _connection?.State == ConnectionState.Connected ? _connectedSince : null;
            }
        }
    }

    public SyncRemoteCommandStatus LastCommand => RemoteSupportCommands.Current;

    /// <summary>
    /// Reads State and ConnectedSince separately, each under its own lock, so the two can briefly
    /// disagree.
    /// </summary>
    public string StatusText
    {
        get
        {
            var state = State;
            if (state == RemoteChannelState.Connecting)
                return AppResources.RemoteChannelConnecting;

            if (state == RemoteChannelState.Connected)
            {
                // Connected without a timestamp can occur just before OnStateChanged records it,
                // so the connecting text is shown in that case.
                if (ConnectedSince is { } since)
                {
                    var local = since.ToLocalTime();
                    // A connection made today shows only the time, for example "08:05". One from
                    // an earlier day shows the day and month before the time; both use the
                    // invariant culture.
                    var pattern = since.Date == DateTimeOffset.Now.Date ? "HH:mm" : "d. M. HH:mm";
                    return string.Format(AppResources.RemoteChannelConnectedSince, local.ToString(pattern, System.Globalization.CultureInfo.InvariantCulture));
                }
                return AppResources.RemoteChannelConnecting;
            }

            // When stopped, the text depends on whether the active tenant is local; with no tenant
            // context registered, the "off" text is used.
            var tenant = _serviceProvider.GetService<ITenantContext>();
            return tenant?.IsActiveTenantLocal == true ? AppResources.RemoteChannelInactiveLocal : AppResources.RemoteChannelInactiveOff;
        }
    }

    public string LastCommandText => RemoteSupportCommands.Describe(RemoteSupportCommands.Current);

    /// <summary>
    /// Spusti slucku pripajania (ak uz bezi, nerobi nic).
    /// </summary>
    public void EnsureStarted()
    {
        // The token is captured inside the lock, so the loop gets the source created here even if
        // Stop replaces the field right after.
        CancellationToken token;
        lock (_sync)
        {
            if (_loopTask != null && !_loopTask.IsCompleted)
                return;

            // Reached only when no loop runs, so the previous source is no longer used by a loop.
            _loopCts?.Dispose();
            _loopCts = new CancellationTokenSource();
            token = _loopCts.Token;

            // Task.Run keeps the loop off the caller's thread; Changed is raised after the lock is
            // released so listeners can read State without contention.
            _loopTask = Task.Run(() => RunLoopAsync(token));
        }

        RaiseChanged();
    }

    /// <summary>
    /// Doprihlasi pripojene spojenie k hub grupam stolov, ku ktorym este prihlasene nie je - reconnect sa nerobi.
    /// </summary>
    public void EnsureSubscriptions()
    {
        IHubProxy proxy;
        lock (_sync)
        {
            // A pass needs a connected connection with a proxy; if another pass is already
            // running, this call is dropped rather than queued.
            if (_connection?.State != ConnectionState.Connected || _proxy == null || _subscribing)
                return;
            proxy = _proxy;
            _subscribing = true;
        }

        // The background pass uses no cancellation token, so it works through the whole table list
        // even if the connection drops meanwhile; failed invokes are logged per table.
        _ = Task.Run(async () =>
        {
            try
            {
                await SubscribeTablesAsync(proxy, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Hybrid push: doprihlasenie k stolom zlyhalo");
            }
            finally
            {
                // The flag is cleared in finally so a failed pass does not block later ones.
                lock (_sync)
                {
                    _subscribing = false;
                }
            }
        });
    }

    /// <summary> Prihlasi spojenie k stolom po pripojeni, ak uz neprebieha ine prihlasovanie. </summary>
    private async Task TrySubscribeTablesAsync(IHubProxy proxy, CancellationToken token)
    {
        // Shares the _subscribing flag with EnsureSubscriptions, so the post-connect pass and an
        // external request never invoke the hub for tables at the same time.
        lock (_sync)
        {
            if (_subscribing)
                return;
            _subscribing = true;
        }

        try
        {
            await SubscribeTablesAsync(proxy, token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hybrid push: doprihlasenie k stolom zlyhalo");
        }
        finally
        {
            lock (_sync)
            {
                _subscribing = false;
            }
        }
    }

    /// <summary>
    /// Takes the loop source and connection under the lock and clears every shared field, so the
    /// loop's finally block sees a different connection and leaves the fields alone.
    /// </summary>
    public void Stop()
    {
        CancellationTokenSource? cts;
        HubConnection? connection;
        lock (_sync)
        {
            // Returns immediately when already stopped, avoiding a second reschedule and Changed
            // event.
            if (_loopTask == null && _connection == null)
                return;
            cts = _loopCts;
            connection = _connection;
            _loopCts = null;
            _loopTask = null;
            _connection = null;
            _proxy = null;
            _subscribedTables.Clear();
            // Cancels a pending order notification so no sync message is sent after stopping.
            _debounceCts?.Cancel();
            _debounceCts = null;
        }

        try
        {
            // Cancelling the loop token ends the wait on the connection or the backoff delay; the
            // loop breaks at its next check.
            cts?.Cancel();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hybrid push: chyba pri ruseni reconnectu");
        }

        // CloseConnection detaches the state handler before stopping, so the Disconnected
        // transition never reaches OnStateChanged; the interval is therefore reset explicitly
        // here.
        CloseConnection(connection);
        // Bez spojenia sa vrati bezny takt jobu objednavok
        RescheduleJob(HybridOrdersSyncJob.IntervalSeconds);
        _logger.LogInformation("Hybrid push: zastavene");

        lock (_sync)
        {
            _connectedSince = null;
        }

        RaiseChanged();
    }

    /// <summary>
    /// Each iteration owns one connection: create it, wire handlers, publish it under the lock,
    /// start it, subscribe, then wait for Closed. attempt counts consecutive failures and is reset
    /// once Start succeeds.
    /// </summary>
    private async Task RunLoopAsync(CancellationToken token)
    {
        var attempt = 0;
        while (!token.IsCancellationRequested)
        {
            // Dokonci sa v Closed - aby sa cakalo na zatvorenie pripojenia bez busy-waitu.
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            HubConnection? connection = null;
            try
            {
                connection = CreateConnection();
                // A missing URL, token or device id is treated like a failure. The loop backs off
                // and reads the configuration again on the next attempt, so values set later are
                // picked up.
                if (connection == null)
                {
                    // Chyba adresa/token/device -> skusame znova po odstupe
                    await DelayBackoffAsync(attempt++, token).ConfigureAwait(false);
                    continue;
                }

                // Handlers are attached before Start so the Connected transition is seen. Closed
                // completes this iteration's completion source, whose continuation runs
                // asynchronously rather than on the SignalR callback thread.
                connection.StateChanged += OnStateChanged;
                connection.Closed += () => closed.TrySetResult(true);

                // The proxy and its handlers are created before Start, because the ASP.NET SignalR
                // client needs hub proxies to exist when the connection starts.
                var proxy = connection.CreateHubProxy(HubName);
                RegisterHandlers(proxy);

                // Publishing before Start lets IsConnected and State follow the connection while
                // it starts; the subscription set is reset because the new connection has joined
                // no groups yet.
                lock (_sync)
                {
                    _connection = connection;
                    _proxy = proxy;
                    _subscribedTables.Clear();
                }

                // A timeout throws and is handled by the general catch; cancellation through the
                // token ends the loop via the filtered catch.
                await connection.Start().WaitAsync(StartTimeout, token).ConfigureAwait(false);
                _logger.LogInformation("Hybrid push: pripojene ({Url}, transport {Transport})", connection.Url, connection.Transport?.Name);
                attempt = 0;

                await TrySubscribeTablesAsync(proxy, token).ConfigureAwait(false);

                // Keeps the iteration alive for the life of the connection; either Closed or
                // cancellation ends the wait.
                await closed.Task.WaitAsync(token).ConfigureAwait(false);
                _logger.LogInformation("Hybrid push: odpojene");
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only cancellations from this loop's token end the loop; any other
                // OperationCanceledException falls through to the general catch and is retried.
                break;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Hybrid push: spojenie sa nepodarilo");
            }
            finally
            {
                lock (_sync)
                {
                    // Clears the shared fields only if they still point at this iteration's
                    // connection; Stop may already have cleared them, or a later iteration may
                    // have replaced them.
                    if (ReferenceEquals(_connection, connection))
                    {
                        _connection = null;
                        _proxy = null;
                        _subscribedTables.Clear();
                    }
                }

                // Runs for every outcome, including a failed Start, so each created connection is
                // stopped and disposed.
                CloseConnection(connection);
            }

            if (token.IsCancellationRequested)
                break;

            // Also reached after a normal disconnect. Because attempt was reset to 0, that wait is
            // 5 s, and it grows only if the following attempts fail.
            await DelayBackoffAsync(attempt++, token).ConfigureAwait(false);
        }
    }

    private async Task DelayBackoffAsync(int attempt, CancellationToken token)
    {
        // Example: attempt 6 is clamped to index 4, giving 60 s.
        var seconds = ReconnectDelaysSeconds[Math.Min(attempt, ReconnectDelaysSeconds.Length - 1)];
        _logger.LogInformation("Hybrid push: reconnect o {Seconds} s", seconds);
        try
        {
            // Cancellation is swallowed so that the caller's loop condition decides whether to
            // stop.
            await Task.Delay(TimeSpan.FromSeconds(seconds), token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // slucka skonci pri dalsej kontrole tokenu
        }
    }

    /// <summary>
    /// Returns null when the web base URL, access token or device id is missing or blank; the
    /// caller then backs off and retries.
    /// </summary>
    private HubConnection? CreateConnection()
    {
        var baseUrl = WebUrl.GetWebBaseUrl();
        var token = _apiConfig.AccessToken;
        var deviceId = _apiConfig.DeviceId;

        if (string.IsNullOrWhiteSpace(baseUrl) || string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(deviceId))
        {
            _logger.LogWarning("Hybrid push: chyba adresa webu, token alebo device_id - spojenie sa nestavia");
            return null;
        }

        // deviceId ide ako query string spojenia.
        var connection = new HubConnection($"{baseUrl.TrimEnd('/')}/signalr", $"device_id={Uri.EscapeDataString(deviceId)}");
        // The access token is added as a bearer Authorization header and the base URL as a
        // POS-Origin header on the connection.
        connection.Headers["Authorization"] = $"Bearer {token}";
        connection.Headers["POS-Origin"] = baseUrl;

        // Identifikator aplikacie sa posiela, len ak je nastaveny
        var appIdent = _apiConfig.AppIdent;
        if (!string.IsNullOrWhiteSpace(appIdent))
        {
            connection.Headers["POS.AppIdent"] = appIdent;
        }

        return connection;
    }

    private void RegisterHandlers(IHubProxy proxy)
    {
        // Zmeny objednavok, dovozu, stolov, zamkov, miestnosti a pracovnych uloh - debounce + delta sync.
        void ordersHandler() => OnNotification("notifyUpdate", false);
        void ordersDeliveryHandler() => OnNotification("notifyDeliveryUpdate", false);
        void tablesHandler() => OnNotification("notifyUpdateTable", false);
        void artemisOrderLockHandler() => OnNotification("notifyArtemisOrderLock", false);
        void changeDelRoomHandler() => OnNotification("notifyChangeDelRoom", false);
        void notificateAddTasksHandler() => OnNotification("notificateAddTasks", false);
        void notificateUpdateTasksHandler() => OnNotification("notificateUpdateTasks", false);
        void notificateRemoveTasksHandler() => OnNotification("notificateRemoveTasks", false);

        // Tieto notifikacie vyzaduju aj refresh prepracalit.
        void notifyRefreshPreparesHandler() => OnNotification("notifyRefreshPrepares", true);
        void notifyPrepareTaskItemsHandler() => OnNotification("notifyPrepareTaskItems", true);

        // Notifikacie nastaveni a synchronizacne pokyny maju vlastny debounce.
        void settingsChangedHandler(string kind) => OnSettingsChanged(kind);
        void syncRequestHandler(string what) => OnSyncRequest(what);

        void availabilityHandler() => OnDeliveryAvailabilityChanged();

        // Parameterless events go through OnNotification, with prepares set only for the two
        // prepare notifications. Settings and sync requests take one string argument from the
        // server.
        proxy.On("notifyUpdate", ordersHandler);
        proxy.On("notifyDeliveryUpdate", ordersDeliveryHandler);
        proxy.On("notifyUpdateTable", tablesHandler);
        proxy.On("notifyArtemisOrderLock", artemisOrderLockHandler);
        proxy.On("notifyChangeDelRoom", changeDelRoomHandler);
        proxy.On("notificateAddTasks", notificateAddTasksHandler);
        proxy.On("notificateUpdateTasks", notificateUpdateTasksHandler);
        proxy.On("notificateRemoveTasks", notificateRemoveTasksHandler);
        proxy.On("notifyRefreshPrepares", notifyRefreshPreparesHandler);
        proxy.On("notifyPrepareTaskItems", notifyPrepareTaskItemsHandler);
        proxy.On<string>("notifyArtemisSettingsChanged", settingsChangedHandler);
        proxy.On<string>("notifyArtemisSyncRequest", syncRequestHandler);
        proxy.On("notifyArtemisDeliveryAvailability", availabilityHandler);
    }

    /// <summary>
    /// The diagnostic activity covers only the receipt: it is disposed when this method returns,
    /// before the debounced action runs 2 s later.
    /// </summary>
    private void OnSettingsChanged(string kind)
    {
        // Kazda notifikacia nastaveni spusti (po debounce) aplikovanie perzistovanych nastaveni.
        using var act = ArtemisActivity.Start("hub.notifyArtemisSettingsChanged");
        act?.SetTag("kind", kind);
        // Shares the settings debounce slot with OnSyncRequest, so within 2 s a sync request
        // cancels a pending apply and vice versa; only the last action runs.
        DebounceSettings("notifyArtemisSettingsChanged(" + kind + ")", () =>
            _notifyService.Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisApplyPersistedSettings, true)));
    }

    private void OnSyncRequest(string what)
    {
        // Remote-support prikazy sa spracuju hned, bez debounce nastaveni.
        var whatValue = (what ?? string.Empty).Trim();
        using var diagnosticsActivity = ArtemisActivity.Start("hub.notifyArtemisSyncRequest");
        diagnosticsActivity?.SetTag("what", whatValue);
        // Remote-support commands are recognised first and handled synchronously; any other text
        // must be one of the fixed keywords below.
        if (SyncRemoteCommand.TryParse(whatValue, out var kind, out var payload) && RemoteSupportCommands.IsSupportKind(kind))
        {
            RemoteSupportCommands.Handle(whatValue, kind, payload, _logger);
            return;
        }

        // Matching ignores case. "all" sets both settings and outbox, while "settings-full" sets
        // only settingsFull.
        var settings = string.Equals(whatValue, "settings", StringComparison.OrdinalIgnoreCase) || string.Equals(whatValue, "all", StringComparison.OrdinalIgnoreCase);
        var settingsFull = string.Equals(whatValue, "settings-full", StringComparison.OrdinalIgnoreCase);
        var outbox = string.Equals(whatValue, "outbox", StringComparison.OrdinalIgnoreCase) || string.Equals(whatValue, "all", StringComparison.OrdinalIgnoreCase);

        // Unknown text, including an empty string, is logged and dropped without touching any
        // pending debounce.
        if (!settings && !settingsFull && !outbox)
        {
            _logger.LogWarning("Hybrid push: neznamy pokyn notifyArtemisSyncRequest({What}) - ignorujem", whatValue);
            return;
        }

        DebounceSettings("notifyArtemisSyncRequest(" + whatValue + ")", async () =>
        {
            // settingsFull and settings are never both true, so at most one settings job is sent,
            // followed by the outbox pair when requested. For example, "all" sends apply-settings,
            // then outbox sync, then outer-app sync, each awaited in that order.
            if (settingsFull)
            {
                await _notifyService.Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisFullSettingsSync, true)).ConfigureAwait(false);
            }
            else if (settings)
            {
                await _notifyService.Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisApplyPersistedSettings, true)).ConfigureAwait(false);
            }

            // Pokyn outbox spusti odoslanie aj synchronizaciu hned, bez cakania na takt jobov.
            if (outbox)
            {
                await _notifyService.Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisOutboxSync, true)).ConfigureAwait(false);
                await _notifyService.Send(new RunJobSyncMessage(RunJobTypeEnum.ArtemisOuterAppSync, true)).ConfigureAwait(false);
            }
        });
    }

    /// <summary>
    /// Debounced in its own 500 ms slot and delivered as an in-app message rather than as a job
    /// run.
    /// </summary>
    private void OnDeliveryAvailabilityChanged()
    {
        using var act = ArtemisActivity.Start("hub.notifyArtemisDeliveryAvailability");
        Debounce(ref _availabilityDebounceCts, AvailabilityDebounceMs, "notifyArtemisDeliveryAvailability",
            () => Artemis.Messaging.Send(new HybridDeliveryAvailabilityChangedMessage()));
    }

    private void DebounceSettings(string eventName, Func<Task> action)
    {
        Debounce(ref _settingsDebounceCts, SettingsDebounceMs, eventName, action);
    }

    /// <summary>
    /// The slot is passed by ref so one routine serves several debounce fields. The swap under
    /// _sync makes each call cancel exactly the source stored before it. Example: calls at 0, 100
    /// and 400 ms with a 500 ms delay cancel the first two, and only the third action runs, at
    /// about 900 ms.
    /// </summary>
    private void Debounce(ref CancellationTokenSource? slot, int delayMs, string eventName, Func<Task> action)
    {
        CancellationTokenSource cts;
        lock (_sync)
        {
            slot?.Cancel();
            slot = cts = new CancellationTokenSource();
        }

        _ = Task.Run(async () =>
        {
            try
            {
                // Cancellation during the delay means a newer call took over. Once the delay has
                // passed, later calls can no longer cancel the action, since it receives no token.
                await Task.Delay(delayMs, cts.Token).ConfigureAwait(false);
                _logger.LogInformation("Hybrid push: notifikacia {Event} - spracuvam", eventName);
                await action().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // nova notifikacia prisla pocas debounce okna
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Hybrid push: notifikaciu {Event} sa nepodarilo spracovat", eventName);
            }
        });
    }

    /// <summary>
    /// Zisti ID stolov vsetkych miestnosti (local-settings) a zaradi pripojenie do ich
    /// notifikacnych grup (AddToPaperAndTableGroup / AddToPaperAndTableDeliveryGroup).
    /// </summary>
    private async Task SubscribeTablesAsync(IHubProxy proxy, CancellationToken token)
    {
        // Reloads the full id list on every pass but invokes the hub only for ids not yet in the
        // set, so repeated passes add nothing once every table is joined.
        var ids = await LoadTableIdsAsync(token).ConfigureAwait(false);
        List<int> newIds;
        lock (_sync)
        {
            newIds = ids.Where(id => !_subscribedTables.Contains(id)).ToList();
        }

        if (newIds.Count == 0)
            return;

        var added = 0;
        // Cancellation is checked only between tables; a table already being joined finishes its
        // two invokes.
        foreach (var tableId in newIds)
        {
            if (token.IsCancellationRequested)
                break;
            try
            {
                // Both groups must be joined before the id is recorded. If either invoke fails,
                // the id stays out of the set and the next pass calls both again, including the
                // one that succeeded.
                await proxy.Invoke("AddToPaperAndTableGroup", tableId, null).ConfigureAwait(false);
                await proxy.Invoke("AddToPaperAndTableDeliveryGroup", tableId, null).ConfigureAwait(false);
                lock (_sync)
                {
                    _subscribedTables.Add(tableId);
                }

                added++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Hybrid push: prihlasenie k stolu {TableId} zlyhalo", tableId);
            }
        }

        // Logs the total joined count, not just this pass's additions, and only when something was
        // added.
        int totalCount;
        lock (_sync)
        {
            totalCount = _subscribedTables.Count;
        }

        if (added > 0)
        {
            _logger.LogInformation("Hybrid push: prihlasene k {Count} stolom", totalCount);
        }
    }

    /// <summary>
    /// Uses a fresh DI scope for the data provider and disposes it on return. Every failure path
    /// yields an empty list, which makes the subscription pass do nothing.
    /// </summary>
    private async Task<List<int>> LoadTableIdsAsync(CancellationToken token)
    {
        try
        {
            using var scope = _serviceProvider.CreateScope();
            var dataProvider = scope.ServiceProvider.GetService<IArtemisDataProvider>();
            if (dataProvider == null)
                return new List<int>();

            var rooms = await dataProvider.GetLocalRooms(token).ConfigureAwait(false);
            // Null rooms or null table lists count as empty; non-positive ids are dropped and
            // duplicates merged. For example, group ids 3, 3, 0 and 7 give [3, 7].
            return rooms?.Rooms?
                .SelectMany(r => r.Tables ?? new List<SaleRoomTable>())
                .Select(t => t.GroupId)
                .Where(id => id > 0)
                .Distinct()
                .ToList() ?? new List<int>();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hybrid push: zoznam stolov sa nepodarilo nacitat");
            return new List<int>();
        }
    }

    /// <summary>
    /// Every order-related notification shares one debounce slot, so a burst of different events
    /// sends a single job message after 300 ms of quiet.
    /// </summary>
    private void OnNotification(string eventName, bool prepares = false)
    {
        using var act = ArtemisActivity.Start("hub." + eventName);
        CancellationTokenSource cts;
        lock (_sync)
        {
            // The prepares flag persists across the burst. If any merged notification needed
            // prepares, the surviving timer sends the prepares-refresh job even when the last
            // event did not.
            if (prepares)
                _preparesRefreshPending = true;
            _debounceCts?.Cancel();
            _debounceCts = cts = new CancellationTokenSource();
        }

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(DebounceMs, cts.Token).ConfigureAwait(false);
                bool full;
                // The flag is read and reset together under the lock, so a prepares request
                // arriving after this point starts a new burst and is not lost.
                lock (_sync)
                {
                    full = _preparesRefreshPending;
                    _preparesRefreshPending = false;
                }
                // The logged event name is that of the last notification in the burst.
                _logger.LogInformation("Hybrid push: notifikacia {Event} - stahujem zmeny", eventName);
                await _notifyService.Send(new RunJobSyncMessage(full ? RunJobTypeEnum.ArtemisHybridOrdersPreparesRefresh : RunJobTypeEnum.ArtemisHybridOrdersSync, true)).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // nova notifikacia prisla pocas debounce okna
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Hybrid push: notifikaciu {Event} sa nepodarilo spracovat", eventName);
            }
        });
    }

    /// <summary>
    /// Runs on a SignalR callback for the connection it was attached to; CloseConnection detaches
    /// it, so an abandoned connection cannot change state here.
    /// </summary>
    private void OnStateChanged(StateChange change)
    {
        switch (change.NewState)
        {
            // On Connected the orders job is moved to the push-connected interval; on Reconnecting
            // or Disconnected it returns to the regular interval. Any other state only raises
            // Changed.
            case ConnectionState.Connected:
                lock (_sync)
                {
                    _connectedSince = DateTimeOffset.Now;
                }

                RescheduleJob(HybridOrdersSyncJob.PushConnectedIntervalSeconds);
                break;

            case ConnectionState.Reconnecting:
            case ConnectionState.Disconnected:
                lock (_sync)
                {
                    _connectedSince = null;
                }

                RescheduleJob(HybridOrdersSyncJob.IntervalSeconds);
                break;
        }

        RaiseChanged();
    }

    /// <summary>
    /// Zmeni takt Quartz jobu objednavok novym triggerom. Pri neuspechu sa pozadovany takt vrati,
    /// aby ho dalsie prepnutie skusilo znova.
    /// </summary>
    private void RescheduleJob(int intervalSeconds)
    {
        // Requests are deduplicated against the last requested value, not the applied one, so
        // repeated identical transitions cost nothing. Each accepted request gets a new sequence
        // number.
        long seq;
        lock (_sync)
        {
            if (_jobIntervalRequestedSeconds == intervalSeconds)
                return; // uz pozadovane
            _jobIntervalRequestedSeconds = intervalSeconds;
            seq = ++_jobIntervalRequestSeq;
        }

        // Example: a Connected request (seq 5) and a Disconnected request (seq 6) queue on the
        // gate. When seq 5 enters, it sees that seq 6 is newest and returns, so only seq 6 calls
        // Quartz.
        _ = Task.Run(async () =>
        {
            await _rescheduleGate.WaitAsync().ConfigureAwait(false);
            try
            {
                // Zastarana poziadavka sa zahodi; rovnaky takt sa znova nenastavuje.
                lock (_sync)
                {
                    // This return sits inside the try, so the finally block still releases the
                    // gate.
                    if (seq != _jobIntervalRequestSeq)
                        return;
                    if (_jobIntervalSeconds == intervalSeconds)
                        return;
                }

                // A missing scheduler or trigger means nothing changed. Reverting the requested
                // value lets a later request for the same interval pass the dedupe check.
                var scheduler = App.Services.GetScheduler();
                if (scheduler == null)
                {
                    RevertRequestedInterval(seq);
                    return;
                }

                // The trigger key is the job key's name with a "-trigger" suffix in the same
                // group; if no trigger exists under it, the interval is left alone.
                var triggerKey = new TriggerKey(HybridOrdersSyncJob.JobKey.Name + "-trigger", HybridOrdersSyncJob.JobKey.Group);

                if (!await scheduler.CheckExists(triggerKey).ConfigureAwait(false))
                {
                    RevertRequestedInterval(seq);
                    return;
                }

                await scheduler.RescheduleJob(triggerKey, HybridOrdersSyncJob.BuildTrigger(intervalSeconds, true)).ConfigureAwait(false);
                // The applied interval is stored only if no newer request arrived while Quartz was
                // being called.
                lock (_sync)
                {
                    if (seq == _jobIntervalRequestSeq)
                        _jobIntervalSeconds = intervalSeconds;
                }
                _logger.LogInformation("Hybrid push: takt jobu objednavok prehodeny na {Seconds} s", intervalSeconds);
            }
            catch (Exception ex)
            {
                RevertRequestedInterval(seq);
                _logger.LogWarning(ex, "Hybrid push: takt jobu sa nepodarilo prehodit na {Seconds} s", intervalSeconds);
            }
            finally
            {
                _rescheduleGate.Release();
            }
        });
    }

    /// <summary>
    /// Resets the requested value to the applied one only while seq is still the newest, so a newer
    /// request keeps its own value. Example: with A applied, a failed request for B sets the
    /// requested value back to A, so a later request for B is attempted again.
    /// </summary>
    private void RevertRequestedInterval(long seq)
    {
        lock (_sync)
        {
            // Vratime pozadovanie len ked je to najnovsi pokus.
            if (seq == _jobIntervalRequestSeq)
                _jobIntervalRequestedSeconds = _jobIntervalSeconds;
        }
    }

    /// <summary>
    /// Detaches OnStateChanged first so stopping does not trigger a reschedule or Changed event.
    /// Stop waits at most 2 s, and Dispose runs in finally even when Stop throws.
    /// </summary>
    private void CloseConnection(HubConnection? connection)
    {
        if (connection == null)
            return;

        try
        {
            connection.StateChanged -= OnStateChanged;
            connection.Stop(TimeSpan.FromSeconds(2));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Hybrid push: chyba pri zatvarani spojenia");
        }
        finally
        {
            try
            {
                connection.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Hybrid push: chyba pri uvolnovani spojenia");
            }
        }
    }
}
