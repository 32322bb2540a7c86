/*
 * Owns a single connection to a servo driver and coordinates every use of it. ConnectAsyncCore
 * opens a serial or TCP transport, reads the firmware and initial parameters within a time budget,
 * publishes the resulting snapshot, then starts baseline streaming and, if asked, a background
 * full parameter read. Driver commands run inside the I/O gate, mostly with streaming suppressed,
 * so that status polls, servo switching, full reads and the streaming worker never overlap on the
 * wire. The transport, the ports, the snapshot and the firmware are replaced only under that gate.
 * The routing state and the parameter cache read them to map canonical numbers to physical ones.
 * Firmware update and power reset scopes take the link down and later restore it, and every UI
 * notification goes through DispatchEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Language;

using TalteVik.Infrastructure.Drivers;
using TalteVik.Infrastructure.Transports;
using TalteVik.Infrastructure.Transports.Tcp;
using TalteVik.Infrastructure.Transports.Serial;

namespace TalteVik.Infrastructure.Sessions {
    /// <summary>
    /// One instance serves as information source, command service, event source and runtime. The
    /// streaming worker is handed this same instance at construction, so it reaches the live ports
    /// through the members below.
    /// </summary>
    public sealed class ConnectionSession : IAsyncDisposable, IConnectionInfoSource, IConnectionCommandService, IConnectionEventSource, IConnectionRuntime {
        // =====================================================
        // UI向けに読み取る情報
        // =====================================================
        public EndpointOpenConfig? LastEndpoint { get; private set; }
        /// <summary>
        /// Null while disconnected. It is set only after the firmware and the initial parameters
        /// have been read and validated, and it is always replaced as a whole (by reconnect,
        /// RefreshConnectSnapshotAsync or ApplyEditedModelIdentity) rather than changed in place.
        /// </summary>
        public ConnectDriverSessionSnapshot? CurrentConnectResult { get; private set; }
        public ICommandTransport? CommandTransport => _transport;
        public IDriverPort? CurrentDriverPort => _driverPort;
        public IDriverStreamingPort? CurrentStreamingPort => _streamingPort;
        /// <summary>
        /// Indexed by canonical parameter number, as EnsureCanonicalParametersAsync reads it. A
        /// blank entry means the value has not been read yet.
        /// </summary>
        public IReadOnlyList<string>? CurrentParameterList => _cache.CurrentParameterList;
        public ConnectionSessionStatus CurrentStatus => _status.CurrentStatus;
        /// <summary>
        /// Derived each time from the current snapshot, so it follows reconnects and model edits
        /// without extra bookkeeping. It falls back to "-" when disconnected, when the catalog
        /// returns a blank name, or when anything throws, so a UI binding reading it never sees an
        /// exception.
        /// </summary>
        public string CurrentMotorDisplayText {
            get {
                ConnectDriverSessionSnapshot? snap = CurrentConnectResult;
                if (snap == null)
                    return "-";
                try {
                    DriverConnectionSnapshot c = snap.Connection;
                    // The catalog takes a two-valued sensor type, so any sensor that does not
                    // report IsAbsolute is looked up as incremental.
                    SensorType st = c.MotorSensorType.IsAbsolute ? SensorType.Absolute : SensorType.Incremental;
                    string? name = MotorSpecCatalog.GetMotorDisplayNameWithResolution(
                        c.MotorModelNo, st, c.PulseSingleValue, "-");
                    return string.IsNullOrWhiteSpace(name) ? "-" : name;
                }
                catch {
                    return "-";
                }
            }
        }
        /// <summary>
        /// These texts are set by a successful connect and reset by ResetDisplayTexts.
        /// RefreshConnectSnapshotAsync updates only the firmware and driver texts and leaves the
        /// endpoint and link texts as they were.
        /// </summary>
        public string CurrentEndpointText { get; private set; } = "-";
        public string CurrentLinkText { get; private set; } = "-";
        public string CurrentFirmwareText { get; private set; } = "-";
        /// <summary>
        /// Unlike the other texts, the driver text resets to the localized "unknown" value and not
        /// to "-".
        /// </summary>
        public string CurrentDriverText { get; private set; } = AppText.Common_UnknownInParen;
        public event EventHandler<bool>? StreamingSuppressionChanged;
        public event EventHandler<bool>? ProgramRunningLeaseChanged;
        public event EventHandler<bool>? HighSpeedStreamingLeaseChanged;
        public event EventHandler<bool>? LowSpeedGraphLeaseChanged;
        public bool IsStreamingSuppressed => _io.IsStreamingSuppressed;
        public bool IsHighSpeedStreamingLeased => _leases.IsHighSpeedStreamingLeased;
        public bool IsProgramRunningLeased => _leases.IsProgramRunningLeased;
        public bool IsLowSpeedGraphActive => _leases.IsLowSpeedGraphActive;

        // =====================================================
        // 画面が購読する通知
        // =====================================================
        public event EventHandler? Connected;
        public event EventHandler? Disconnected;
        public event EventHandler? StopRequested;
        public event EventHandler<string>? ErrorOccurred;
        public event EventHandler? ParameterListUpdated;
        public event EventHandler<ConnectionSessionStatus>? StatusChanged;
        public event EventHandler<ConnectDriverSessionSnapshot?>? ConnectSnapshotUpdated;
        // =====================================================
        // Mutex / 購読管理
        // =====================================================
        private readonly SemaphoreSlim _fullReadMutex = new(1, 1);
        private readonly IEndpointDiscovery _serialDiscovery;
        /// <summary>
        /// Captured once in the constructor. Events raised from another context are posted here,
        /// and when it is null they run inline on the raising thread.
        /// </summary>
        private readonly SynchronizationContext? _eventCtx;
        private readonly SessionLeaseState _leases;
        private readonly SessionRoutingState _routing;
        private readonly SessionParameterCache _cache;
        private readonly SessionStatusStore _status;
        private readonly SessionIoGate _io;
        /// <summary>
        /// Default while disconnected or during a firmware update. Together with
        /// CurrentConnectResult it is the input to every routing refresh and routing snapshot.
        /// </summary>
        private FirmwareVersion _currentFirmwareVersion = FirmwareVersion.Default;

        // =====================================================
        // 接続中のドライバー状態
        // =====================================================
        private ICommandTransport? _transport;
        private IDriverPort? _driverPort;
        private IDriverStreamingPort? _streamingPort;
        /// <summary>
        /// A 0/1 flag changed only through Interlocked. It is set when baseline streaming is
        /// switched on and cleared whenever streaming is stopped or the ports are dropped.
        /// HasLiveHandles treats it as a live handle, and TryReopenTransportAsync reads it to
        /// restore baseline streaming after a failed silent reconnect.
        /// </summary>
        private int _baselineStreamingHeld;
        /// <summary>
        /// A 0/1 guard taken by CompareExchange in EnsureFullParameterListAsync, so that a second
        /// caller returns at once instead of queueing a duplicate read.
        /// </summary>
        private int _fullReadRunning;
        /// <summary>
        /// Reused while it is not cancelled. CancelFullRead_NoThrow swaps it out to null, and the
        /// next full read creates a fresh one.
        /// </summary>
        private CancellationTokenSource? _fullReadCts;
        private readonly ConnectionStreamingWorker _streamingWorker;
        public IConnectionStreamingWorker StreamingWorker => _streamingWorker;
        /// <summary>
        /// Set while a ParameterListUpdated dispatch is pending, so that bursts of cache updates
        /// collapse into one event.
        /// </summary>
        private int _parameterListUpdatedPosted;
        /// <summary>
        /// Checked at the top of almost every entry point and handed as a delegate to the helper
        /// states, so that after DisposeAsync begins, new work and notifications are refused.
        /// </summary>
        private volatile bool _disposing;

        public FirmwareVersion RoutingFirmwareVersion => RoutingSnapshot.Firmware;
        public DriverKind RoutingDriverKind => RoutingSnapshot.Kind;
        public int RoutingDriverFirmCode => RoutingSnapshot.DriverFirmCode;
        public FirmwareVersion.DriverFirmwareBranch RoutingFirmwareBranch =>
            RoutingSnapshot.Branch;
        public int RoutingFirmwareMain => RoutingSnapshot.FirmwareMain;
        /// <summary>
        /// Computed on every access from the current snapshot and firmware, so the routing
        /// properties above always reflect the latest state and need no separate refresh.
        /// </summary>
        private SessionRoutingSnapshot RoutingSnapshot =>
            _routing.GetSnapshot(CurrentConnectResult, _currentFirmwareVersion);

        // =====================================================
        // 初期化
        // =====================================================
        public ConnectionSession(IEndpointDiscovery serialDiscovery) {
            _serialDiscovery = serialDiscovery
                ?? throw new ArgumentNullException(nameof(serialDiscovery));
            // If the session is built on the UI thread, every event below reaches handlers on that
            // thread through DispatchEvent.
            _eventCtx = SynchronizationContext.Current;
            // The helper states receive delegates instead of a reference to this session. They
            // therefore read live values (_disposing, the ports, the leases) at the moment they
            // run, not values copied at construction.
            _leases = new SessionLeaseState(
                () => _disposing,
                value => DispatchEvent(
                    nameof(ProgramRunningLeaseChanged),
                    () => ProgramRunningLeaseChanged?.Invoke(this, value)),
                value => DispatchEvent(
                    nameof(HighSpeedStreamingLeaseChanged),
                    () => HighSpeedStreamingLeaseChanged?.Invoke(this, value)),
                value => DispatchEvent(
                    nameof(LowSpeedGraphLeaseChanged),
                    () => LowSpeedGraphLeaseChanged?.Invoke(this, value)));
            _routing = new SessionRoutingState();
            _cache = new SessionParameterCache();
            _status = new SessionStatusStore(
                () => _disposing,
                snapshot => DispatchEvent(
                    nameof(StatusChanged),
                    () => StatusChanged?.Invoke(this, snapshot)));
            // The I/O gate needs a callback that wakes the worker, but the worker is created after
            // the gate. The closure captures this local, which stays null until the worker is
            // assigned below, so a wake-up requested earlier is simply skipped.
            ConnectionStreamingWorker? streamingWorker = null;
            _io = new SessionIoGate(
                () => _disposing,
                () => _leases.IsHighSpeedStreamingLeased,
                () => _driverPort,
                () => _streamingPort,
                () => _transport,
                value => DispatchEvent(
                    nameof(StreamingSuppressionChanged),
                    () => StreamingSuppressionChanged?.Invoke(this, value)),
                () => streamingWorker?.WakeUp());
            // Streamed samples feed the parameter cache through OnStreamingSampleReceived for as
            // long as this subscription lasts. DisposeAsync removes it.
            _streamingWorker = streamingWorker = new ConnectionStreamingWorker(this);
            _streamingWorker.SampleReceived += OnStreamingSampleReceived;
            // Primes the routing state with a null snapshot and the default firmware, so routing
            // reads are defined before any connect.
            _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
        }

        private void ResetDisplayTexts() {
            CurrentEndpointText = "-";
            CurrentLinkText = "-";
            CurrentFirmwareText = "-";
            CurrentDriverText = AppText.Common_UnknownInParen;
        }

        /// <summary>
        /// Turns one streamed sample into a one-entry cache update. It calls the cache directly and
        /// does not post ParameterListUpdated, so streamed values reach the cache without raising
        /// that event.
        /// </summary>
        private void OnStreamingSampleReceived(object? sender, DriverSampleRaw? sample) {
            if (_disposing || sample == null)
                return;

            // ストリーミングは Source=パラメーターNo（10 進、本体の生番号）。正規化しない。
            if (!int.TryParse(sample.Source, NumberStyles.Integer, CultureInfo.InvariantCulture, out int paramNo) || paramNo < 0)
                return;

            string? text = sample.Text?.Trim();
            // A reply of "." or "?" carries no value, the same rule EnsureCanonicalParametersAsync
            // applies. Skipping it keeps such a placeholder from overwriting a good cached value.
            if (string.IsNullOrEmpty(text) || text == "." || text == "?")
                return;

            // Samples that arrive after a disconnect has cleared the snapshot are dropped, because
            // the cache update needs a snapshot to judge them against.
            ConnectDriverSessionSnapshot? snap = CurrentConnectResult;
            if (snap == null)
                return;

            _cache.UpdateCachedParameters(
                new Dictionary<int, string>(1) { [paramNo] = text },
                snap,
                RoutingSnapshot);
        }

        /// <summary>
        /// Only raises StopRequested for subscribers. Nothing is sent to the driver here.
        /// </summary>
        public void RequestStop()
            => DispatchEvent(
                nameof(StopRequested),
                () => StopRequested?.Invoke(this, EventArgs.Empty));

        public void SetRoutingFirmwareOverride(FirmwareVersion? firmware) {
            _routing.SetExplicitOverride(firmware, CurrentConnectResult, _currentFirmwareVersion);
        }

        /// <summary>
        /// Shows the session as connected or disconnected in the footer status, for a UI that
        /// switches modes (such as offline) without a connect or disconnect of its own. Forced, so
        /// an open status scope or full-read lock does not hold the old text.
        /// </summary>
        public void SetConnectedOnlineForUi(bool online) {
            if (online)
                _status.SetFooterConnected(force: true);
            else
                _status.SetFooterDisconnected(force: true);
        }

        /// <summary>
        /// ParameterListUpdated is posted only when the cache call returns true. Updates that are
        /// ignored after dispose, or that the cache reports as unchanged, raise nothing.
        /// </summary>
        public void UpdateCachedParameters(IReadOnlyDictionary<int, string?>? updates) {
            if (_disposing)
                return;

            if (_cache.UpdateCachedParameters(updates, CurrentConnectResult, RoutingSnapshot))
                PostParameterListUpdated();
        }

        public void ReportStatus(ConnectionSessionStatus status)
            => _status.ReportStatus(status);

        public void ReportProgress(int progressPercent)
            => _status.ReportProgress(progressPercent);

        public void RefreshStatusLocalization()
            => _status.RefreshLocalization();

        /// <summary>
        /// Each scope method returns an IAsyncDisposable, and callers hold it with await using, so
        /// the status, gate or lease is released even when the guarded work throws.
        /// </summary>
        public ValueTask<IAsyncDisposable> EnterStatusScopeAsync(
            ConnectionSessionStatus status, CancellationToken ct = default)
            => _status.EnterStatusScopeAsync(status, ct);

        /// <summary>
        /// Gives exclusive use of the transport without pausing streaming. Connect, disconnect and
        /// the reconnect helpers use this form.
        /// </summary>
        public ValueTask<IAsyncDisposable> EnterIoAsync(
            CancellationToken ct = default)
            => _io.EnterIoAsync(ct);

        public ValueTask<IAsyncDisposable> SuppressStreamingAsync(
            CancellationToken ct = default)
            => _io.SuppressStreamingAsync(ct);

        /// <summary>
        /// The combined form takes the gate and pauses streaming together. Nearly every driver
        /// command below uses it, so that replies are not mixed with streamed data.
        /// </summary>
        public ValueTask<IAsyncDisposable> EnterIoAndSuppressStreamingAsync(
            CancellationToken ct = default)
            => _io.EnterIoAndSuppressStreamingAsync(ct);

        /// <summary>
        /// The three lease methods only forward to SessionLeaseState. Their change events reach
        /// subscribers through DispatchEvent, as set up in the constructor.
        /// </summary>
        public ValueTask<IAsyncDisposable> AcquireHighSpeedStreamingLeaseAsync(CancellationToken ct = default) {
            return _leases.AcquireHighSpeedStreamingLeaseAsync(ct);
        }

        public ValueTask<IAsyncDisposable> AcquireProgramRunningLeaseAsync(CancellationToken ct = default) {
            return _leases.AcquireProgramRunningLeaseAsync(ct);
        }

        public ValueTask<IAsyncDisposable> AcquireLowSpeedGraphLeaseAsync(CancellationToken ct = default) {
            return _leases.AcquireLowSpeedGraphLeaseAsync(ct);
        }

        /// <summary>
        /// Builds both catalog contexts from one routing snapshot, so the scan context and the info
        /// context always agree on firmware, firm code and developer mode. While disconnected,
        /// HighInterface and DriverModelNo fall back to zero.
        /// </summary>
        public void BuildParameterCatalogContexts(
            out DriverKind kind,
            out ParameterSkipCatalog.ScanContext scanCtx,
            out ParameterInfoCatalog_Fw300.ParameterInfoContext infoCtx) {
            SessionRoutingSnapshot routing = RoutingSnapshot;
            ConnectDriverSessionSnapshot? snap = CurrentConnectResult;
            int highInterface = snap?.Connection.HighInterface ?? 0;
            int driverModelNo = snap?.Connection.DriverModelNo ?? 0;
            FirmwareVersion pf = routing.Firmware;
            // It throws only when a snapshot exists but routing has no firmware whose main number
            // is above zero. With no snapshot it goes on and uses whatever firmware routing
            // returns.
            if (pf.Main <= 0 && snap != null)
                throw new InvalidOperationException("Routing firmware is not set.");

            kind = routing.Kind;
            scanCtx = new ParameterSkipCatalog.ScanContext(
                pf,
                highInterface,
                routing.DriverFirmCode,
                IsDeveloperModeEnabled,
                driverModelNo);
            infoCtx = new ParameterInfoCatalog_Fw300.ParameterInfoContext(
                routing.DriverFirmCode, driverModelNo, pf, highInterface, IsDeveloperModeEnabled);
        }
        // =====================================================
        // Connect / Disconnect
        // =====================================================
        public bool IsDeveloperModeEnabled => DeveloperModeContext.IsEnabled;

        /// <summary>
        /// The public entry always reports errors through ErrorOccurred and starts from a clean
        /// session. Any previous cache and snapshot are handled as for a new target.
        /// </summary>
        public Task<bool> ConnectAsync(EndpointOpenConfig endpoint,
            PostConnectReadMode readMode,
            CancellationToken ct = default)
            => ConnectAsyncCore(endpoint, readMode, reportErrors: true, preserveSessionStateOnReconnect: false, ct: ct);

        /// <summary>
        /// Shared by the public connect and by silent reconnects. With reportErrors false, failures
        /// raise no ErrorOccurred. With preserveSessionStateOnReconnect true, the previous snapshot
        /// and cache survive: a failure leaves a waiting status instead of a full disconnect, and
        /// an identical target skips both cache pruning and the full read.
        /// </summary>
        private async Task<bool> ConnectAsyncCore(
            EndpointOpenConfig endpoint,
            PostConnectReadMode readMode,
            bool reportErrors,
            bool preserveSessionStateOnReconnect,
            CancellationToken ct) {
            if (_disposing)
                return false;

            if (endpoint == null)
                throw new ArgumentNullException(nameof(endpoint));
            bool wantFullReadDuringConnect = readMode == PostConnectReadMode.Full;
            // Captured only in reconnect mode. IsSameReconnectTarget compares it with the fresh
            // snapshot, so a normal connect always counts as a new target.
            ConnectDriverSessionSnapshot? before = preserveSessionStateOnReconnect ? CurrentConnectResult : null;

            // Streaming is stopped before the gate is requested, and any failure is ignored, so a
            // dead link cannot keep a new connect from proceeding.
            if (HasLiveHandles()) {
                try {
                    await StopStreamingWorkerAndClearBaselineAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch {
                }
            }

            // The gate is held for the whole connect, the abort paths included, and is released
            // when the method returns.
            await using IAsyncDisposable io = await EnterIoAsync(ct).ConfigureAwait(false);

            // Every failure path goes through this local, so a silent reconnect shows no dialog
            // while a user-initiated connect reports each failure.
            void ConnectFailed(string message) {
                if (reportErrors)
                    RaiseError(message);
            }

            // Decides how much state a failure destroys, and always returns false. In reconnect
            // mode only the ports are dropped: the snapshot, cache and LastEndpoint stay, and the
            // footer shows a waiting status so that TryReopenTransportAsync can try again.
            // Otherwise a full DisconnectCoreAsync clears everything without showing the
            // "disconnecting" text.
            async Task<bool> AbortConnectAsync() {
                if (preserveSessionStateOnReconnect) {
                    await DisposePortsCoreAsync(tryStopStreaming: false, CancellationToken.None).ConfigureAwait(false);
                    Interlocked.Exchange(ref _baselineStreamingHeld, 0);
                    _status.SetStatus(ReconnectWaitingStatusFor(endpoint), true, 0, false);
                    return false;
                }

                await DisconnectCoreAsync(CancellationToken.None, showDisconnectingStatus: false).ConfigureAwait(false);
                return false;
            }

            try {
                // Leftover handles are removed before opening. Reconnect mode cancels the full
                // read and drops only the ports. A normal connect runs a full disconnect, which
                // clears the cache and raises Disconnected.
                if (HasLiveHandles()) {
                    if (preserveSessionStateOnReconnect) {
                        CancelFullRead_NoThrow();
                        await DisposePortsCoreAsync(tryStopStreaming: false, CancellationToken.None).ConfigureAwait(false);
                        Interlocked.Exchange(ref _baselineStreamingHeld, 0);
                    }
                    else {
                        await DisconnectCoreAsync(ct, showDisconnectingStatus: true).ConfigureAwait(false);
                    }
                }

                // Recorded before the open attempt, so even a failed connect leaves an endpoint
                // for a later reopen or firmware update scope.
                LastEndpoint = endpoint;
                _status.SetStatus(() => AppText.Footer_Connecting, true, 0, false);

                ICommandTransport newTransport;
                // The endpoint subtype picks the transport. Serial is constructed directly, and
                // TCP is opened asynchronously under ct. Any other kind throws
                // NotSupportedException, which the generic catch below reports as a failed connect
                // with detail.
                switch (endpoint) {
                case EndpointOpenConfig.Serial serial:
                    newTransport = new SerialCommandTransport(serial);
                    break;
                case EndpointOpenConfig.Tcp tcp:
                    newTransport = await TcpCommandTransport.OpenAsync(tcp, ct).ConfigureAwait(false);
                    break;
                default:
                    throw new NotSupportedException(
                        string.Format(CultureInfo.CurrentCulture, AppText.Err_Session_UnknownEndpointKind_Format, endpoint.Kind));
                }

                // Stored before the handshake, so the abort paths also dispose this transport if
                // anything later fails.
                _transport = newTransport;

                // A cancellation that arrives just after opening is reported as "no response", the
                // same message a silent device produces.
                if (ct.IsCancellationRequested) {
                    ConnectFailed(BuildNoResponseMessage(endpoint));
                    return await AbortConnectAsync().ConfigureAwait(false);
                }

                try {
                    // Clears stale inbound bytes before the first command so they are not taken as
                    // its reply. A failed drain does not stop the connect.
                    await _transport.DrainAsync(ct).ConfigureAwait(false);
                }
                catch {
                }

                using ConnectRxWitness rxWitness = new ConnectRxWitness(_transport);
                // The driver port sends its commands over the transport just opened. The receive
                // witness created above records whether any byte comes back during the handshake.
                _driverPort = new AsciiCommandDriverPort(_transport);
                // Both limits scale with the per-command read timeout. Handshake limit = 2×
                // clamped to 500–3000 ms, and total = 16× clamped to 3000–10000 ms. For example,
                // 300 ms gives 600 and 4800; 100 ms gives 500 and 3000; 1000 ms gives 2000 and
                // 10000 (16000 clamped).
                int perCmdMs = ReadTimeoutMsOf(endpoint);
                int handshakeHardMaxMs = Math.Clamp(perCmdMs * 2, 500, 3000);
                int connectTotalMaxMs = Math.Clamp(perCmdMs * 16, 3000, 10000);
                using CancellationTokenSource handshakeCts =
                    CancellationTokenSource.CreateLinkedTokenSource(ct);
                // The linked source carries the total budget and ct. Because both the firmware
                // read and the initial parameter read use its token, the budget covers the whole
                // handshake.
                handshakeCts.CancelAfter(connectTotalMaxMs);

                var reader = new ParameterReader(_driverPort);

                // When the routing state already resolves a firmware with a main number above
                // zero, that value is used and the firmware query is skipped. Only otherwise is
                // the driver asked.
                _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
                SessionRoutingSnapshot routing0 = RoutingSnapshot;
                async Task<FirmwareVersion> ReadFirmwareAsync() {
                    if (routing0.FirmwareMain > 0)
                        return routing0.Firmware;
                    return await _driverPort.ReadFirmwareAsync(handshakeCts.Token).ConfigureAwait(false);
                }
                // The firmware reply must arrive within the handshake limit. The delay uses ct, so
                // an outer cancellation also ends the race, and it is then treated as a timeout.
                Task<FirmwareVersion> fwTask = ReadFirmwareAsync();
                Task firstDone = await Task
                    .WhenAny(fwTask, Task.Delay(handshakeHardMaxMs, ct))
                    .ConfigureAwait(false);
                // On timeout the handshake token is cancelled, and the read gets up to 200 ms to
                // unwind before the transport is disposed in the abort path. Its outcome is not
                // inspected.
                if (!ReferenceEquals(firstDone, fwTask)) {
                    try {
                        handshakeCts.Cancel();
                    }
                    catch {
                    }

                    try {
                        await Task.WhenAny(fwTask, Task.Delay(200, CancellationToken.None)).ConfigureAwait(false);
                    }
                    catch {
                    }

                    // Any received byte yields the "initial response timed out" message. Complete
                    // silence yields the "no response" message, which separates a device that
                    // answered something from one that said nothing.
                    string msg = rxWitness.HadAnyRx
                        ? string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_InitialResponseTimeout_Format,
                            endpoint.DisplayText)
                        : BuildNoResponseMessage(endpoint);
                    ConnectFailed(msg);
                    return await AbortConnectAsync().ConfigureAwait(false);
                }

                FirmwareVersion? fwBox;
                try {
                    // The read can still end in cancellation when the total budget runs out after
                    // the race was won. Other exceptions fall to the outer catch and are reported
                    // with detail.
                    fwBox = await fwTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException) {
                    string msg = rxWitness.HadAnyRx
                        ? string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_InitialResponseTimeout_Format,
                            endpoint.DisplayText)
                        : BuildNoResponseMessage(endpoint);
                    ConnectFailed(msg);
                    return await AbortConnectAsync().ConfigureAwait(false);
                }

                FirmwareVersion? fw = fwBox;
                // A null firmware or a main number of zero or below counts as an unparseable
                // reply, and the message again depends on whether any byte was seen.
                if (fw is null || fw.Main <= 0) {
                    string msg = rxWitness.HadAnyRx
                        ? string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_InitialResponseParseFailed_Format,
                            endpoint.DisplayText)
                        : BuildNoResponseMessage(endpoint);
                    ConnectFailed(msg);
                    return await AbortConnectAsync().ConfigureAwait(false);
                }

                ConnectDriverSessionSnapshot snap;
                try {
                    // The initial parameters are read under the same total budget. A 4800 ms
                    // budget, for instance, is shared with the firmware read that already ran.
                    snap = await reader
                        .ReadInitialParameterAsync(fw, handshakeCts.Token)
                        .ConfigureAwait(false);
                }
                catch (OperationCanceledException) {
                    string msg = rxWitness.HadAnyRx
                        ? string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_InitialResponseTimeout_Format,
                            endpoint.DisplayText)
                        : BuildNoResponseMessage(endpoint);
                    ConnectFailed(msg);
                    return await AbortConnectAsync().ConfigureAwait(false);
                }

                // The snapshot is checked the same way as the firmware, so only a snapshot with a
                // main number above zero is ever published.
                if (snap is null || snap.Firmware.Main <= 0) {
                    string msg = rxWitness.HadAnyRx
                        ? string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_InitialResponseParseFailed_Format,
                            endpoint.DisplayText)
                        : BuildNoResponseMessage(endpoint);
                    ConnectFailed(msg);
                    return await AbortConnectAsync().ConfigureAwait(false);
                }

                // Only a reconnect can be the "same target", and only when every identity field in
                // IsSameReconnectTarget matches the previous snapshot.
                bool sameTarget =
                    preserveSessionStateOnReconnect
                    && IsSameReconnectTarget(before, snap);

                // State is published only after every check has passed. From here on the session
                // counts as connected, and the routing refresh below sees the new snapshot and
                // firmware.
                CurrentConnectResult = snap;
                CurrentEndpointText = endpoint.DisplayText;
                CurrentLinkText = endpoint.LinkText;

                _currentFirmwareVersion = snap.Firmware;
                CurrentFirmwareText = _currentFirmwareVersion.ToString();

                _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
                CurrentDriverText = DriverModelCatalog
                    .GetDriverModelDisplayName(snap.Connection.DriverModelNo,
                        snap.DriverKind.ToSeriesDisplayName());

                // A changed target prunes cache entries that are incompatible with the new
                // snapshot. A same-target reconnect keeps the cache untouched.
                if (!sameTarget)
                    _cache.PruneIfIncompatible(snap, RoutingSnapshot);

                // The streaming port depends on the snapshot and the routing, so it is created
                // only now. The transport is known to be non-null here.
                _streamingPort = DriverStreamingPortFactory.Create(
                    snap, _transport!, RoutingSnapshot, IsDeveloperModeEnabled);
                // A full read runs only when it was requested, the target changed, and the cache
                // holds no usable full list. Reconnects pass Minimal, so they
                // never start one here.
                bool runFullRead = !sameTarget && wantFullReadDuringConnect &&
                                   !_cache.HasUsableFullParameterCacheFor(snap, RoutingSnapshot);
                // A pending full read shows a visible progress footer at 0%. Otherwise the footer
                // switches straight to connected.
                if (runFullRead)
                    _status.SetStatus(() => AppText.Footer_FullReadInProgress, true, 0, true);
                else
                    _status.SetFooterConnected();

                // The snapshot event is dispatched before Connected, so a handler of Connected can
                // rely on the snapshot having already been announced.
                DispatchEvent(nameof(ConnectSnapshotUpdated), () => ConnectSnapshotUpdated?.Invoke(this, snap));
                DispatchEvent(nameof(Connected), () => Connected?.Invoke(this, EventArgs.Empty));

                // The exchange inside makes this a no-op when baseline streaming is already held.
                EnableBaselineStreaming();

                if (runFullRead)
                    _ = EnsureFullParameterListAsync();

                return true;
            }
            catch (OperationCanceledException) {
                ConnectFailed(BuildNoResponseMessage(endpoint));
                return await AbortConnectAsync().ConfigureAwait(false);
            }
            catch (Exception ex) {
                string detail = SessionConnectionErrorFormatter.BuildDetail(ex);
                ConnectFailed(string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_FailedWithDetail_Format, endpoint.DisplayText, detail));
                return await AbortConnectAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 切断する。<para/>
        /// 【戦略】<br/>
        /// - 成功/失敗に関わらずハンドルを初期化する。<br/>
        /// - 本体応答無し・ポート消失でも複数回呼んで良い。
        /// </summary>
        public async Task DisconnectAsync(CancellationToken ct = default) {
            // A disposing session returns at once, because DisposeAsync performs its own teardown.
            if (_disposing)
                return;
            // As in connect, streaming is stopped before the gate is requested, and failures are
            // ignored.
            if (HasLiveHandles()) {
                try {
                    await StopStreamingWorkerAndClearBaselineAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch {
                }
            }

            await using IAsyncDisposable io = await EnterIoAsync(ct).ConfigureAwait(false);
            // Checked again after the wait, because another caller may have disconnected
            // meanwhile. This makes repeated calls cheap no-ops.
            if (!HasLiveHandles())
                return;

            try {
                await DisconnectCoreAsync(ct).ConfigureAwait(false);
            }
            catch {
            }
        }

        /// <summary>
        /// The caller must hold the I/O gate. The order is: put the driver presets back, show
        /// status, cancel the full read, stop graph and port streaming, and drain. Only then are
        /// the fields cleared and the old objects disposed. The driver steps use
        /// CancellationToken.None and swallow errors, so an unresponsive device cannot stop the
        /// teardown.
        /// </summary>
        private async Task DisconnectCoreAsync(CancellationToken ct, bool showDisconnectingStatus = true) {
            await RestoreGraphPresetBeforeClose_NoThrowAsync().ConfigureAwait(false);

            if (showDisconnectingStatus)
                _status.SetStatus(() => AppText.Footer_Disconnecting, true, 0, false);

            CancelFullRead_NoThrow();

            // Graph streaming is stopped explicitly only while a high-speed lease is held.
            if (IsHighSpeedStreamingLeased && _driverPort != null) {
                try {
                    await _driverPort.StopGraphStreamingAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch {
                }
            }

            if (_streamingPort is not null) {
                try {
                    await _streamingPort.StopStreamingAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch {
                }
            }

            if (_transport is not null) {
                try {
                    await _transport.DrainAsync(CancellationToken.None).ConfigureAwait(false);
                }
                catch {
                }
            }

            // The old objects are taken into locals and the fields are nulled before disposal, so
            // no other reader picks up a half-disposed port or transport.
            IDriverStreamingPort? oldStreaming = _streamingPort;
            ICommandTransport? oldTransport = _transport;

            _streamingPort = null;
            _driverPort = null;
            _transport = null;

            CurrentConnectResult = null;
            _currentFirmwareVersion = FirmwareVersion.Default;
            // A full disconnect always empties the parameter cache. This differs from the
            // reconnect path, which keeps it for the same-target check.
            _cache.Clear();
            ResetDisplayTexts();
            _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
            Interlocked.Exchange(ref _baselineStreamingHeld, 0);

            if (oldStreaming is not null) {
                try {
                    await oldStreaming.DisposeAsync().ConfigureAwait(false);
                }
                catch {
                }
            }

            if (oldTransport is not null) {
                try {
                    await oldTransport.DisposeAsync().ConfigureAwait(false);
                }
                catch {
                }
            }

            // The footer is set before Disconnected is dispatched, so handlers already see the
            // disconnected status.
            _status.SetFooterDisconnected();

            DispatchEvent(nameof(Disconnected), () => Disconnected?.Invoke(this, EventArgs.Empty));
        }

        // =====================================================
        // ドライバー操作
        // =====================================================
        public async Task<bool> RefreshDriverStatusCacheAsync(CancellationToken ct = default) {
            if (_disposing)
                return false;
            await using IAsyncDisposable io = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);
            return await RefreshDriverStatusCacheCoreAsync(ct).ConfigureAwait(false);
        }

        public Task<bool> RefreshDriverStatusCacheInsideIoAsync(CancellationToken ct = default) {
            if (_disposing)
                return Task.FromResult(false);
            return RefreshDriverStatusCacheCoreAsync(ct);
        }

        /// <summary>
        /// Returns null when disposing, when the status parameter cannot be resolved or parsed, or
        /// when the firmware branch is not known. Unlike the refresh methods, it does not touch the
        /// cache.
        /// </summary>
        public async Task<bool?> ReadServoOnInsideIoAsync(CancellationToken ct = default) {
            if (_disposing)
                return null;

            if (!TryResolveDriverStatusPhysical(out IDriverPort? dp, out int physical, out _))
                return null;

            (bool ok, uint bits) = await ReadDriverStatusBitsAsync(dp!, physical, ct).ConfigureAwait(false);
            if (!ok)
                return null;

            return TryGetServoOnFromDriverStatus(bits, out bool on) ? on : null;
        }

        /// <summary>
        /// Returns null on success or a message on failure. After the on or off command it polls
        /// the status until the expected state appears. If the driver command throws, its message
        /// is returned after a one-time status refresh, so the cache reflects the real state.
        /// Cancellation inside is rethrown and becomes Msg_Canceled in the outer catch.
        /// </summary>
        public async Task<string?> SetServoStateAsync(bool turnOn, CancellationToken ct = default) {
            if (_disposing)
                return AppText.Dialog_Msg_DriverNotConnected;
            try {
                await using IAsyncDisposable gate = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);

                // Checked after the gate is entered, because a disconnect may have run while this
                // call was waiting.
                if (_driverPort == null || CurrentConnectResult == null || _transport == null)
                    return AppText.Dialog_Msg_DriverNotConnected;

                string? err = null;
                try {
                    if (turnOn)
                        await _driverPort.ServoOnAsync(ct).ConfigureAwait(false);
                    else
                        await _driverPort.ServoOffAsync(ct).ConfigureAwait(false);
                    // The poll result is not checked. If the state has not matched after eight
                    // reads, success is still returned, and the cache holds the last value read.
                    await RefreshServoStatusUntilExpectedCoreAsync(turnOn, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) {
                    throw;
                }
                catch (Exception ex) {
                    err = ex.Message;
                    try {
                        await RefreshDriverStatusCacheCoreAsync(ct).ConfigureAwait(false);
                    }
                    catch {
                    }
                }

                return err;
            }
            catch (OperationCanceledException) {
                return AppText.Msg_Canceled;
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Resolves the physical number of the status parameter, reads its bits, and stores them
        /// under the canonical number as a signed decimal string. In C#'s default unchecked
        /// context, bits 0x80000001 become "-2147483647". The update goes through
        /// UpdateCachedParameters, so ParameterListUpdated can follow.
        /// </summary>
        private async Task<bool> RefreshDriverStatusCacheCoreAsync(
            CancellationToken ct,
            Func<uint, bool>? stopEarly = null) {
            if (!TryResolveDriverStatusPhysical(out IDriverPort? dp, out int physical, out int canonical)) {
                return false;
            }

            (bool ok, uint bits) = await ReadDriverStatusBitsAsync(dp!, physical, ct, stopEarly).ConfigureAwait(false);
            if (!ok)
                return false;

            var updates = new Dictionary<int, string?>(capacity: 1)
            {
                [canonical] = ((int)bits).ToString(CultureInfo.InvariantCulture),
            };
            UpdateCachedParameters(updates);
            return true;
        }

        /// <summary>
        /// The predicate ends polling early once the decoded servo state equals the expected one,
        /// for example on after ServoOnAsync.
        /// </summary>
        private Task<bool> RefreshServoStatusUntilExpectedCoreAsync(bool expectedServoOn, CancellationToken ct) {
            return RefreshDriverStatusCacheCoreAsync(ct, bits => {
                return TryGetServoOnFromDriverStatus(bits, out bool on)
                       && on == expectedServoOn;
            });
        }

        /// <summary>
        /// Without a predicate the parameter is read once, and with one up to eight times back to
        /// back, with no delay. Any unparseable reply ends the loop with (false, 0). Otherwise the
        /// last bits are returned even if the predicate never matched.
        /// </summary>
        private static async Task<(bool ok, uint bits)> ReadDriverStatusBitsAsync(
            IDriverPort dp,
            int physical,
            CancellationToken ct,
            Func<uint, bool>? stopEarly = null) {
            uint lastBits = 0;
            int attempts = stopEarly is null ? 1 : 8;
            for (int attempt = 0; attempt < attempts; attempt++) {
                ct.ThrowIfCancellationRequested();
                string? rsp = await dp.ReadParameterAsync(physical, ct).ConfigureAwait(false);
                if (!DriverCommandReplyPolicy.TryParseUInt32BitsLoose(rsp, out lastBits))
                    return (false, 0);
                if (stopEarly?.Invoke(lastBits) == true)
                    break;
            }

            return (true, lastBits);
        }

        /// <summary>
        /// canonical is set first and stays set even when the method returns false. A branch
        /// without a status parameter gives -1. A missing port or snapshot, or a canonical number
        /// with no physical mapping, also returns false.
        /// </summary>
        private bool TryResolveDriverStatusPhysical(
            out IDriverPort? dp,
            out int physical,
            out int canonical) {
            dp = null;
            physical = -1;
            canonical = GetDriverStatusCanonicalNo(RoutingFirmwareBranch);
            if (canonical < 0)
                return false;

            IDriverPort? driverPort = _driverPort;
            ConnectDriverSessionSnapshot? snap = CurrentConnectResult;
            if (driverPort == null || snap == null)
                return false;

            var scanCtx = BuildScanContext(snap);
            if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(canonical, scanCtx, out physical))
                return false;

            dp = driverPort;
            return true;
        }

        private ParameterSkipCatalog.ScanContext BuildScanContext(ConnectDriverSessionSnapshot snap) {
            SessionRoutingSnapshot routing = RoutingSnapshot;
            return new ParameterSkipCatalog.ScanContext(
                routing.Firmware,
                snap.Connection.HighInterface,
                routing.DriverFirmCode,
                IsDeveloperModeEnabled,
                snap.Connection.DriverModelNo);
        }

        /// <summary>
        /// The branch decides the decoding. The MC110 branches take bit 0, so
        /// bits 5 (binary 101) means on and 4 means off. The MC200 and MC300 branches use the
        /// codec's decoded bit 0 (ReverseLag). Other branches return false, leaving servoOn false.
        /// </summary>
        private bool TryGetServoOnFromDriverStatus(uint bits, out bool servoOn) {
            servoOn = false;
            switch (RoutingFirmwareBranch) {
            case FirmwareVersion.DriverFirmwareBranch.Mc110_Fw000:
            case FirmwareVersion.DriverFirmwareBranch.Mc110_Fw210:
                servoOn = (bits & 1u) != 0;
                return true;
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw300:
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J:
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01:
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B:
            case FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400:
                servoOn = Fw300StatusAlarmCodec.DecodeDriverStatus426(bits).ReverseLag;
                return true;
            default:
                return false;
            }
        }
        // =====================================================
        // 接続スナップショット補完
        // =====================================================
        public async Task<bool> EnsureCanonicalParametersAsync(
            IReadOnlyList<int> canonicalNos,
            CancellationToken ct = default) {
            // Returns true for a null or empty list and false when disconnected. The first loop
            // checks the cache without taking the gate, so when every requested value is already
            // cached, no I/O happens at all.
            if (_disposing)
                return false;
            if (canonicalNos == null || canonicalNos.Count == 0)
                return true;
            if (_driverPort == null || CurrentConnectResult == null)
                return false;

            IReadOnlyList<string>? cached = CurrentParameterList;
            bool allCached = true;
            for (int i = 0; i < canonicalNos.Count; i++) {
                int no = canonicalNos[i];
                // The unsigned cast folds "at or past the end" into one comparison. For example, a
                // request for 500 against a 300-entry list fails the check.
                if (no < 0 || cached == null || (uint)no >= (uint)cached.Count
                    || string.IsNullOrWhiteSpace(cached[no])) {
                    allCached = false;
                    break;
                }
            }
            if (allCached)
                return true;

            await using IAsyncDisposable io = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);
            // Checked again under the gate, because the connection may have been dropped while
            // this call was waiting.
            if (_driverPort == null || CurrentConnectResult == null)
                return false;

            // Routing is refreshed before the scan context is built, so the canonical-to-physical
            // mapping matches the current snapshot.
            _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
            ParameterSkipCatalog.ScanContext scanCtx = BuildScanContext(CurrentConnectResult);

            var updates = new Dictionary<int, string?>(canonicalNos.Count);
            for (int i = 0; i < canonicalNos.Count; i++) {
                int canonical = canonicalNos[i];
                // The cache is re-read on each pass, because streaming or another caller may have
                // filled an entry while this call waited for the gate. That entry is then not read
                // again.
                IReadOnlyList<string>? cur = CurrentParameterList;
                if (cur != null && (uint)canonical < (uint)cur.Count && !string.IsNullOrWhiteSpace(cur[canonical]))
                    continue;

                // Any unmappable number or invalid reply returns false at once, and the values
                // gathered for earlier numbers in this call are discarded, not cached.
                if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(canonical, scanCtx, out int physical))
                    return false;
                string? rsp = (await _driverPort.ReadParameterAsync(physical, ct).ConfigureAwait(false))?.Trim();
                if (string.IsNullOrEmpty(rsp) || rsp == "?" || rsp == ".")
                    return false;
                // Only integer replies such as "-15" or "200" are accepted, and the trimmed text
                // is what goes into the cache.
                if (!int.TryParse(rsp, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                    return false;
                updates[canonical] = rsp;
            }

            if (updates.Count > 0)
                UpdateCachedParameters(updates);
            return true;
        }

        /// <summary>
        /// While a high-speed lease is held, this returns the current snapshot without any I/O.
        /// Otherwise it re-reads the initial parameters, republishes the snapshot and firmware
        /// texts, and rebuilds the streaming port for the new snapshot. Any failure returns null
        /// and leaves the previous state as it was.
        /// </summary>
        public async Task<ConnectDriverSessionSnapshot?> RefreshConnectSnapshotAsync(
            CancellationToken ct = default) {
            if (_disposing)
                return null;
            if (IsHighSpeedStreamingLeased)
                return CurrentConnectResult;
            try {
                await using IAsyncDisposable io = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);
                if (_disposing || _driverPort == null)
                    return null;

                _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
                SessionRoutingSnapshot routing = RoutingSnapshot;
                FirmwareVersion? fw = routing.FirmwareMain > 0
                    ? routing.Firmware
                    : await _driverPort.ReadFirmwareAsync(ct).ConfigureAwait(false);
                if (fw is null || fw.Main <= 0)
                    return null;

                var reader = new ParameterReader(_driverPort);
                ConnectDriverSessionSnapshot snap = await reader
                    .ReadInitialParameterAsync(fw, ct)
                    .ConfigureAwait(false);
                if (snap is null || snap.Firmware.Main <= 0)
                    return null;

                // Unlike connect, the cache is not pruned here, and the endpoint and link texts
                // are left unchanged.
                CurrentConnectResult = snap;
                _currentFirmwareVersion = snap.Firmware;
                CurrentFirmwareText = _currentFirmwareVersion.ToString();
                _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
                CurrentDriverText = DriverModelCatalog
                    .GetDriverModelDisplayName(snap.Connection.DriverModelNo, snap.DriverKind.ToSeriesDisplayName());
                // The old streaming port is disposed before its replacement is created. The worker
                // is then woken so it can pick up the new port.
                if (_transport is not null) {
                    if (_streamingPort is not null) {
                        try {
                            await _streamingPort.DisposeAsync().ConfigureAwait(false);
                        }
                        catch {
                        }

                        _streamingPort = null;
                    }
                    _streamingPort = DriverStreamingPortFactory.Create(
                        snap, _transport, RoutingSnapshot, IsDeveloperModeEnabled);
                    _streamingWorker.WakeUp();
                }
                DispatchEvent(nameof(ConnectSnapshotUpdated), () => ConnectSnapshotUpdated?.Invoke(this, snap));
                return snap;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// A local edit only: nothing is sent to the driver. When both numbers already match,
        /// nothing happens and no event is raised. Otherwise a new snapshot is built with record
        /// with-expressions and announced.
        /// </summary>
        public void ApplyEditedModelIdentity(int driverModelNo, int motorModelNo) {
            ConnectDriverSessionSnapshot? snap = CurrentConnectResult;
            if (snap == null)
                return;
            if (snap.Connection.DriverModelNo == driverModelNo
                && snap.Connection.MotorModelNo == motorModelNo)
                return;

            ConnectDriverSessionSnapshot updated = snap with {
                Connection = snap.Connection with {
                    DriverModelNo = driverModelNo,
                    MotorModelNo = motorModelNo
                }
            };
            CurrentConnectResult = updated;
            CurrentDriverText = DriverModelCatalog
                .GetDriverModelDisplayName(driverModelNo, updated.DriverKind.ToSeriesDisplayName());
            DispatchEvent(nameof(ConnectSnapshotUpdated), () => ConnectSnapshotUpdated?.Invoke(this, updated));
        }

        // =====================================================
        // フルパラメータ読込
        // =====================================================
        public async Task EnsureFullParameterListAsync(CancellationToken ct = default) {
            // Returns quietly while disposing or disconnected, so it can be called speculatively.
            if (_disposing)
                return;
            if (_driverPort == null || CurrentConnectResult == null)
                return;

            // A concurrent caller gets a completed task at once. It does not wait for the read
            // already running.
            if (Interlocked.CompareExchange(ref _fullReadRunning, 1, 0) != 0)
                return;

            try {
                // The existing source is reused unless it is missing or already cancelled. A fresh
                // one replaces it, and the old one is disposed, so a cancel followed by a new call
                // still starts a new read.
                CancellationTokenSource? cts = _fullReadCts;
                if (cts == null || cts.IsCancellationRequested) {
                    var newCts = new CancellationTokenSource();
                    CancellationTokenSource? old = Interlocked.Exchange(ref _fullReadCts, newCts);
                    try {
                        old?.Dispose();
                    }
                    catch {
                    }

                    cts = newCts;
                }

                using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct, cts.Token);
                // The linked token stops the read either when the caller's ct is cancelled or when
                // CancelFullRead_NoThrow cancels the session's source.
                await EnsureFullParameterListInternalAsync(linked.Token).ConfigureAwait(false);
            }
            finally {
                // The guard is reset in finally, so even a failed or cancelled read allows the
                // next call to run.
                Interlocked.Exchange(ref _fullReadRunning, 0);
            }
        }

        /// <summary>
        /// If no full read has ever completed, the partial cache is kept and filled. Otherwise the
        /// cache is cleared so the usable-cache check fails and a complete re-read runs. Values
        /// streamed in before the clear are lost until the read finishes.
        /// </summary>
        public Task ReloadFullParameterListAsync(CancellationToken ct = default) {
            if (!_cache.FullReadCompleted)
                return EnsureFullParameterListAsync(ct);

            _cache.Clear();
            return EnsureFullParameterListAsync(ct);
        }

        /// <summary>
        /// Swapping the field to null before cancelling ensures no other caller picks up a disposed
        /// source. The next EnsureFullParameterListAsync then creates a new one.
        /// </summary>
        private void CancelFullRead_NoThrow() {
            try {
                CancellationTokenSource? cts = Interlocked.Exchange(ref _fullReadCts, null);
                if (cts != null) {
                    try {
                        cts.Cancel();
                    }
                    catch {
                    }

                    try {
                        cts.Dispose();
                    }
                    catch {
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Runs the full read under the mutex and then under the gate with streaming suppressed. It
        /// returns early when disposing, disconnected, or when the cache already holds a usable
        /// full list.
        /// </summary>
        private async Task EnsureFullParameterListInternalAsync(CancellationToken ct) {
            await _fullReadMutex.WaitAsync(ct).ConfigureAwait(false);
            try {
                if (_disposing)
                    return;
                if (_driverPort == null || CurrentConnectResult == null)
                    return;

                if (_cache.HasUsableFullParameterCache(CurrentConnectResult, RoutingSnapshot))
                    return;

                _status.SetStatus(() => AppText.Footer_FullReadInProgress, true, 0, true, true);

                try {
                    await using (IAsyncDisposable io = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false)) {
                        if (_driverPort != null && CurrentConnectResult != null) {
                            ConnectDriverSessionSnapshot snap = CurrentConnectResult;
                            SessionRoutingSnapshot routing = RoutingSnapshot;
                            // Reads canonical numbers from zero up to the catalog's exclusive
                            // maximum, in windows of 32. Progress percentages go straight to the
                            // footer status.
                            int maxNo = ParameterSkipCatalog.GetMaxCanonicalExclusive();
                            ParameterSkipCatalog.ScanContext scanCtx = BuildScanContext(snap);
                            IReadOnlyList<string> raw = await new ParameterReader(_driverPort).ReadAllParameterAsync(
                                scanCtx,
                                maxNo,
                                maxBatchSize: 32,
                                progress: new Progress<int>(v => {
                                    _status.ReportProgress(v);
                                }),
                                ct: ct).ConfigureAwait(false);
                            // The snapshot and routing captured before the read are stored with
                            // the values, so the cache records which target they came from.
                            _cache.ReplaceFullReadCache(raw, snap, routing);
                        }
                        else {
                            return;
                        }
                    }

                    // The 100% report and ParameterListUpdated happen only after a successful
                    // read. Cancellation ends the read without a message, and other errors are
                    // reported through ErrorOccurred.
                    _status.ReportProgress(100);
                    PostParameterListUpdated();
                }
                catch (OperationCanceledException) {
                }
                catch (Exception ex) {
                    RaiseError(string.Format(CultureInfo.CurrentCulture, AppText.Err_Session_FullReadFailed_Format, ex.Message));
                }
                finally {
                    // The connected footer is restored only if the session is still connected.
                    // After a disconnect, the status that disconnect set is left in place.
                    if (!_disposing && _driverPort != null && CurrentConnectResult != null)
                        _status.SetFooterConnected(force: true);
                }
            }
            finally {
                try {
                    _fullReadMutex.Release();
                }
                catch {
                }
            }
        }

        // =====================================================
        // Transportだけ開き直し
        // =====================================================
        public async Task<bool> TryReopenTransportAsync(CancellationToken ct = default) {
            // A silent reconnect to the last endpoint that keeps session state. For a serial
            // endpoint the port must be listed first; otherwise the ports are dropped and the
            // session waits. The baseline flag is read before connecting because connect clears
            // it. A failed attempt switches baseline streaming back on, while a successful connect
            // enables it itself.
            if (_disposing)
                return false;
            EndpointOpenConfig? wake = LastEndpoint;
            if (wake == null)
                return false;

            if (wake is EndpointOpenConfig.Serial serialWake) {
                if (!await EnsureSerialEndpointPresentForReconnectAsync(serialWake, ct).ConfigureAwait(false))
                    return false;
            }

            bool resumeBaseline = Volatile.Read(ref _baselineStreamingHeld) != 0;
            bool ok = await ConnectAsyncCore(
                wake,
                PostConnectReadMode.Minimal,
                reportErrors: false,
                preserveSessionStateOnReconnect: true,
                ct: ct).ConfigureAwait(false);

            if (!ok && resumeBaseline)
                EnableBaselineStreaming();

            return ok;
        }

        /// <summary>
        /// Checks for the port twice: once without the gate, and again under it in case the port
        /// reappeared during the wait. If it is still missing, the full read is cancelled and the
        /// ports are dropped, keeping the snapshot and cache, and the footer shows the serial
        /// waiting status.
        /// </summary>
        private async Task<bool> EnsureSerialEndpointPresentForReconnectAsync(
            EndpointOpenConfig.Serial serial,
            CancellationToken ct) {
            if (IsSerialEndpointPresent(serial))
                return true;

            await using IAsyncDisposable io = await EnterIoAsync(ct).ConfigureAwait(false);

            if (IsSerialEndpointPresent(serial))
                return true;

            CancelFullRead_NoThrow();
            await DisposePortsCoreAsync(tryStopStreaming: false, CancellationToken.None).ConfigureAwait(false);
            _status.SetStatus(
                ReconnectWaitingStatusFor(serial),
                true,
                0,
                false);
            return false;
        }

        /// <summary>
        /// Serial endpoints get the waking-up text and others the reconnect-waiting text. A
        /// delegate is returned instead of a string, so the text is read whenever the status store
        /// evaluates it.
        /// </summary>
        private static Func<string> ReconnectWaitingStatusFor(EndpointOpenConfig endpoint) {
            return endpoint is EndpointOpenConfig.Serial
                ? () => AppText.Footer_WakingUp
                : () => AppText.Footer_ReconnectWaiting;
        }

        // =====================================================
        // DINセット
        // =====================================================
        public Task<bool> SetDigitalInputAsync(int dinNo, int dinValue, CancellationToken ct = default) {
            // Accepts only inputs 1 to 4 with values 0 or 1. For example, (5, 1) or (2, 2) returns
            // false without any I/O.
            if (dinNo is < 1 or > 4 || dinValue is not (0 or 1))
                return Task.FromResult(false);

            return ExecutePortCommandAsync((dp, token) => dp.SetDigitalInputAsync(dinNo, dinValue, token), ct);
        }

        public Task<bool> StartAbsChkAsync(CancellationToken ct = default) {
            return ExecutePortCommandAsync((dp, token) => dp.StartAbsChkAsync(token), ct);
        }

        public Task<bool> CancelAbsChkAsync(CancellationToken ct = default) {
            return ExecutePortCommandAsync((dp, token) => dp.CancelAbsChkAsync(token), ct);
        }

        /// <summary>
        /// Returns an empty string when disconnected or when the read throws, so callers treat ""
        /// as "no status".
        /// </summary>
        public async Task<string> ReadAbsChkStatusAsync(CancellationToken ct = default) {
            if (_disposing || _driverPort == null || CurrentConnectResult == null)
                return "";
            await using IAsyncDisposable io = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);
            IDriverPort? dp = _driverPort;
            if (dp == null)
                return "";
            try {
                return await dp.ReadAbsChkStatusAsync(ct).ConfigureAwait(false);
            }
            catch {
                return "";
            }
        }

        /// <summary>
        /// Checks the connection before and after entering the gate, then runs the command. A false
        /// result returns without draining. After success, any leftover reply bytes are drained and
        /// drain errors ignored. Exceptions thrown by the command itself are not caught and reach
        /// the caller.
        /// </summary>
        private async Task<bool> ExecutePortCommandAsync(
            Func<IDriverPort, CancellationToken, Task<bool>> action,
            CancellationToken ct) {
            if (_disposing || _driverPort == null || CurrentConnectResult == null)
                return false;

            await using IAsyncDisposable io = await EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);
            IDriverPort? dp = _driverPort;
            if (dp == null)
                return false;
            if (!await action(dp, ct).ConfigureAwait(false))
                return false;

            if (_transport != null) {
                try {
                    await _transport.DrainAsync(ct).ConfigureAwait(false);
                }
                catch {
                }
            }

            return true;
        }
        // =====================================================
        // ファームウェア更新用：アプリ側 I/O を止め、本体から切断。スコープ破棄時、接続していた場合は再接続を試みる。
        // =====================================================
        public async ValueTask<IAsyncDisposable> EnterFirmwareUpdateScopeAsync(CancellationToken ct = default) {
            // Stops the full read and streaming, then drops the ports before requesting the gate.
            // It then takes the gate and hands it to the returned scope, so all other session I/O
            // waits until the update scope is disposed. A disposing session gets a no-op scope.
            if (_disposing)
                return NoopAsyncDisposable.Instance;

            EndpointOpenConfig? endpoint = LastEndpoint;
            // Only a session with transport, port and snapshot all present counts as connected,
            // and only such a session reconnects and raises Disconnected here.
            bool wasConnected = _transport != null && _driverPort != null && CurrentConnectResult != null;
            CancelFullRead_NoThrow();

            await StopStreamingWorkerAndClearBaselineAsync(CancellationToken.None).ConfigureAwait(false);
            await DisposePortsCoreAsync(tryStopStreaming: false, CancellationToken.None).ConfigureAwait(false);

            IAsyncDisposable io = await EnterIoAsync(ct).ConfigureAwait(false);
            try {
                CurrentConnectResult = null;
                _currentFirmwareVersion = FirmwareVersion.Default;
                _cache.Clear();
                ResetDisplayTexts();
                _routing.Refresh(CurrentConnectResult, _currentFirmwareVersion);
                _status.SetStatus(() => AppText.Footer_FirmwareUpdateInProgress, true, 0, false);

                if (wasConnected) {
                    DispatchEvent(nameof(Disconnected), () => Disconnected?.Invoke(this, EventArgs.Empty));
                }

                // From here the scope owns the gate. If anything before this point throws, the
                // catch releases the gate itself before rethrowing.
                return new FirmwareUpdateScope(this, io, endpoint, wasConnected);
            }
            catch {
                try {
                    await io.DisposeAsync().ConfigureAwait(false);
                }
                catch {
                }

                throw;
            }
        }

        /// <summary>
        /// Created by EnterFirmwareUpdateScopeAsync. Disposal first releases the gate it holds, so
        /// the reconnect inside ConnectAsync can take the gate again. The Interlocked swaps make a
        /// second dispose find null references and return without reconnecting. The reconnect uses
        /// the public connect, so errors are reported and the old cache does not carry over.
        /// Without an endpoint, or when the reconnect throws, the footer is set to disconnected.
        /// </summary>
        private sealed class FirmwareUpdateScope : IAsyncDisposable {
            private ConnectionSession? _owner;
            private IAsyncDisposable? _io;
            private readonly EndpointOpenConfig? _endpoint;
            private readonly bool _shouldReconnect;

            public FirmwareUpdateScope(ConnectionSession owner, IAsyncDisposable io, EndpointOpenConfig? endpoint,
                bool shouldReconnect) {
                _owner = owner;
                _io = io;
                _endpoint = endpoint;
                _shouldReconnect = shouldReconnect;
            }

            public async ValueTask DisposeAsync() {
                ConnectionSession? owner = Interlocked.Exchange(ref _owner, null);
                IAsyncDisposable? io = Interlocked.Exchange(ref _io, null);

                if (io != null) {
                    try {
                        await io.DisposeAsync().ConfigureAwait(false);
                    }
                    catch {
                    }
                }

                if (owner is null)
                    return;

                if (_shouldReconnect && _endpoint != null) {
                    try {
                        await owner.ConnectAsync(_endpoint, PostConnectReadMode.Minimal, CancellationToken.None)
                            .ConfigureAwait(false);
                        return;
                    }
                    catch {
                    }
                }

                owner._status.SetFooterDisconnected();
            }
        }
        // =====================================================
        // モデル設定電源リセット：復帰まで Busy 制御する。
        // =====================================================
        public async Task WaitPowerResetAsync(
            int resetIndex,
            IProgress<ApplyModelSettingsProgress>? progress,
            CancellationToken ct = default) {
            // Switches the footer to a managed power-reset status, suppresses streaming without
            // taking the gate, and waits in PowerResetWaiter, which receives this session through
            // two of its interfaces. Each progress report is mapped to a status, applied to the
            // footer, and passed on to the caller. The managed status ends on both success and
            // failure, with whether the session is still connected.
            if (_disposing)
                return;

            _status.BeginPowerResetManagedStatus(
                new ConnectionSessionStatus(() => AppText.Footer_PowerResetInProgress, true, 0, false));

            try {
                await using IAsyncDisposable suppress = await SuppressStreamingAsync(ct).ConfigureAwait(false);

                var pr = new Progress<ApplyModelSettingsProgress>(p => {
                    ConnectionSessionStatus payStatus = BuildPowerResetStatus(p);
                    _status.UpdatePowerResetManagedStatus(payStatus);

                    // The caller's copy carries the computed text and busy flag. The percentage is
                    // set only while busy, so an idle status shows no number.
                    progress?.Report(p with {
                        StatusMessage = payStatus.Text,
                        Busy = payStatus.Busy,
                        ProgressPercent = payStatus.Busy ? payStatus.ProgressPercent : null
                    });
                });

                await PowerResetWaiter.WaitAsync(
                    this, this,
                    resetIndex,
                    pr,
                    ct).ConfigureAwait(false);
            }
            catch {
                _status.EndPowerResetManagedStatus(
                    _driverPort != null && CurrentConnectResult != null);
                throw;
            }

            _status.EndPowerResetManagedStatus(
                _driverPort != null && CurrentConnectResult != null);
        }

        /// <summary>
        /// Known phases map to fixed localized statuses without visible progress, and Completed
        /// maps to the connected footer. Any other phase passes the reporter's message, busy flag
        /// and percentage through, with a missing message becoming "" and a missing percentage
        /// becoming 0.
        /// </summary>
        private static ConnectionSessionStatus BuildPowerResetStatus(ApplyModelSettingsProgress progress) {
            switch (progress.Phase) {
            case ApplyModelSettingsPhase.PowerResetInProgress:
                return new ConnectionSessionStatus(
                    () => AppText.Footer_PowerResetInProgress,
                    busy: true,
                    progressPercent: 0,
                    progressVisible: false);

            case ApplyModelSettingsPhase.PowerOffDetected:
                return new ConnectionSessionStatus(() => AppText.Footer_PowerOnWaiting, busy: true, progressPercent: 0,
                    progressVisible: false);

            case ApplyModelSettingsPhase.PowerOnDetected:
                return new ConnectionSessionStatus(() => AppText.Footer_WakingUp, busy: true, progressPercent: 0,
                    progressVisible: false);

            case ApplyModelSettingsPhase.Completed:
                return SessionStatusStore.FooterConnectedStatus();

            default:
                return new ConnectionSessionStatus(
                    progress.StatusMessage ?? string.Empty,
                    progress.Busy,
                    progress.ProgressPercent ?? 0);
            }
        }

        // =====================================================
        // 終了
        // =====================================================
        public async ValueTask DisposeAsync() {
            // The flag is set first, so entry points and helper states refuse new work. Then the
            // full read and streaming stop, and the gate is tried for up to 1500 ms. With the
            // gate, a normal disconnect runs. Without it, the handles are dropped and disposed
            // directly. Finally the worker is unsubscribed and disposed.
            if (_disposing)
                return;
            _disposing = true;

            CancelFullRead_NoThrow();
            try {
                await StopStreamingWorkerAndClearBaselineAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch {
            }

            try {
                IAsyncDisposable? io = await _io.TryEnterForDisposeAsync(AppRuntimeConfig.Session.DisposeWaitTimeoutMs).ConfigureAwait(false);
                if (io != null) {
                    await using (io.ConfigureAwait(false)) {
                        if (HasLiveHandles()) {
                            try {
                                await DisconnectCoreAsync(CancellationToken.None, showDisconnectingStatus: true)
                                    .ConfigureAwait(false);
                            }
                            catch {
                            }
                        }
                    }
                }
                else {
                    // This fallback runs without the gate. It does not restore presets, raise
                    // Disconnected, or reset the display texts. It only clears state and disposes
                    // the streaming port and the transport.
                    CurrentConnectResult = null;
                    _driverPort = null;
                    _currentFirmwareVersion = FirmwareVersion.Default;
                    _cache.Clear();

                    IDriverStreamingPort? oldStreaming = _streamingPort;
                    _streamingPort = null;
                    if (oldStreaming is not null) {
                        try {
                            await oldStreaming.DisposeAsync().ConfigureAwait(false);
                        }
                        catch {
                        }
                    }

                    ICommandTransport? oldTransport = _transport;
                    _transport = null;
                    if (oldTransport is not null) {
                        try {
                            await oldTransport.DisposeAsync().ConfigureAwait(false);
                        }
                        catch {
                        }
                    }
                }
            }
            catch {
            }

            try {
                _streamingWorker.SampleReceived -= OnStreamingSampleReceived;
            }
            catch {
            }

            try {
                await _streamingWorker.DisposeAsync().ConfigureAwait(false);
            }
            catch {
            }
        }
        // =====================================================
        // 内部共通処理
        // =====================================================
        private bool HasLiveHandles() {
            // Any transport, port, snapshot or held baseline counts as live. So a session that
            // dropped its ports but kept its snapshot, as after a failed reconnect, still gets a
            // full teardown on disconnect.
            return _transport != null
                   || _driverPort != null
                   || _streamingPort != null
                   || CurrentConnectResult != null
                   || Volatile.Read(ref _baselineStreamingHeld) != 0;
        }

        /// <summary>
        /// The exchange passes the setting to the worker only on a 0 to 1 change, so repeated calls
        /// do not toggle the worker again.
        /// </summary>
        private void EnableBaselineStreaming()
        {
            if (Interlocked.Exchange(ref _baselineStreamingHeld, 1) != 0)
                return;
            _streamingWorker.SetBaselineStreamingEnabled(true);
        }

        /// <summary>
        /// The flag is cleared before the worker stops. If stopping throws, the flag stays cleared
        /// anyway.
        /// </summary>
        private async Task StopStreamingWorkerAndClearBaselineAsync(CancellationToken ct)
        {
            Interlocked.Exchange(ref _baselineStreamingHeld, 0);
            await _streamingWorker.StopAllStreamingAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Drops the transport and both ports but keeps the snapshot, firmware, cache and texts,
        /// which is what the reconnect paths rely on. It raises no events and sets no status.
        /// </summary>
        private async Task DisposePortsCoreAsync(bool tryStopStreaming, CancellationToken ct)
        {
            if (tryStopStreaming && _streamingPort != null)
            {
                try
                {
                    await _streamingPort.StopStreamingAsync(ct).ConfigureAwait(false);
                }
                catch
                {
                }
            }

            if (_streamingPort != null)
            {
                try
                {
                    await _streamingPort.DisposeAsync().ConfigureAwait(false);
                }
                catch
                {
                }

                _streamingPort = null;
            }

            // The driver port is only dropped. The transport it sends through is disposed next.
            _driverPort = null;

            if (_transport != null)
            {
                try
                {
                    await _transport.DisposeAsync().ConfigureAwait(false);
                }
                catch
                {
                }

                _transport = null;
            }
        }

        /// <summary>
        /// All steps share one 800 ms budget. The steps stop graph streaming and port streaming,
        /// drain, write fixed values back to two canonical parameters (the second only while a
        /// high-speed lease is held), and drain again. Each step swallows its own error. Once the
        /// budget runs out, the remaining steps end early with cancellation.
        /// </summary>
        private async Task RestoreGraphPresetBeforeClose_NoThrowAsync() {
            IDriverPort? dp = _driverPort;
            ConnectDriverSessionSnapshot? snap = CurrentConnectResult;
            if (dp == null || snap == null)
                return;

            var cts = new CancellationTokenSource(millisecondsDelay: AppRuntimeConfig.GraphRestore.TimeoutMs);
            CancellationToken ct = cts.Token;
            ParameterSkipCatalog.ScanContext scanCtx = BuildScanContext(snap);

            try {
                try {
                    await dp.StopGraphStreamingAsync(ct).ConfigureAwait(false);
                }
                catch {
                }

                if (_streamingPort != null) {
                    try {
                        await _streamingPort.StopStreamingAsync(ct).ConfigureAwait(false);
                    }
                    catch {
                    }
                }

                if (_transport != null) {
                    try {
                        await _transport.DrainAsync(ct).ConfigureAwait(false);
                    }
                    catch {
                    }
                }

                try {
                    await WriteCanonicalNoThrowAsync(dp, scanCtx, ParamContents_Fw300.MESSAGE_SELECTION,
                        "30",
                        ct).ConfigureAwait(false);
                }
                catch {
                }

                if (IsHighSpeedStreamingLeased) {
                    try {
                        await WriteCanonicalNoThrowAsync(dp, scanCtx, ParamContents_Fw300.DEVICE_OPE_MODE_SET,
                            "92",
                            ct).ConfigureAwait(false);
                    }
                    catch {
                    }
                }

                if (_transport != null) {
                    try {
                        await _transport.DrainAsync(ct).ConfigureAwait(false);
                    }
                    catch {
                    }
                }
            }
            finally {
                cts?.Dispose();
            }
        }

        /// <summary>
        /// Skips silently when the canonical number has no physical mapping for this scan context,
        /// and swallows write failures, so a teardown never stops here.
        /// </summary>
        private static async Task WriteCanonicalNoThrowAsync(
            IDriverPort port,
            ParameterSkipCatalog.ScanContext ctx,
            ParamContents_Fw300 canonical,
            string value,
            CancellationToken ct) {
            if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite((int)canonical, ctx, out int b))
                return;
            try {
                await port.WriteParameterAsync(b, value ?? "0", ct).ConfigureAwait(false);
            }
            catch {
            }
        }

        /// <summary>
        /// A blank port name is never present. The comparison ignores case, so "com3" matches
        /// "COM3". A discovery failure counts as "not present", which sends the reconnect into its
        /// waiting path.
        /// </summary>
        private bool IsSerialEndpointPresent(EndpointOpenConfig.Serial serial) {
            string want = (serial.PortName ?? string.Empty).Trim();
            if (want.Length == 0)
                return false;
            try {
                foreach (SerialPortInfo p in _serialDiscovery.FindAll(EndpointKind.Serial)) {
                    if (string.Equals(p.PortName, want, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch {
            }

            return false;
        }

        /// <summary>
        /// A null message becomes "", so ErrorOccurred handlers always receive a string.
        /// </summary>
        private void RaiseError(string msg) {
            DispatchEvent(
                nameof(ErrorOccurred),
                () => ErrorOccurred?.Invoke(this, msg ?? string.Empty));
        }

        /// <summary>ParameterListUpdated の多重 Post 抑止。</summary>
        private void PostParameterListUpdated() {
            // The flag is set when a dispatch is queued and cleared inside the dispatched action
            // just before the handler runs. For example, three cache updates while the UI thread
            // is busy produce one event, and an update after that reset raises another.
            if (Interlocked.Exchange(ref _parameterListUpdatedPosted, 1) != 0)
                return;
            DispatchEvent(
                nameof(ParameterListUpdated),
                () => {
                    Interlocked.Exchange(ref _parameterListUpdatedPosted, 0);
                    ParameterListUpdated?.Invoke(this, EventArgs.Empty);
                });
        }

        /// <summary>
        /// Posts to the captured context only when one exists and the current context differs.
        /// Otherwise the action runs inline. Handler exceptions are swallowed in both paths, so a
        /// throwing subscriber cannot break connect or disconnect.
        /// </summary>
        private void DispatchEvent(string tag, Action action) {
            SynchronizationContext? ctx = _eventCtx;
            if (ctx is not null && !ReferenceEquals(ctx, SynchronizationContext.Current)) {
                ctx.Post(_ => {
                    try {
                        action();
                    }
                    catch (Exception) {
                    }
                }, null);
                return;
            }

            try {
                action();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Subscribes to the transport's receive activity and keeps a sticky flag once any byte
        /// arrives. Connect uses it only to choose a failure message, and disposing it removes the
        /// subscription.
        /// </summary>
        private sealed class ConnectRxWitness : IDisposable {
            private readonly ICommandTransport _transport;
            private int _hadAnyRx;

            public ConnectRxWitness(ICommandTransport transport) {
                _transport = transport ?? throw new ArgumentNullException(nameof(transport));
                _transport.RxActivityUtcUpdated += OnRx;
            }

            public bool HadAnyRx => Volatile.Read(ref _hadAnyRx) != 0;

            private void OnRx(object? sender, DateTime utc) {
                Interlocked.Exchange(ref _hadAnyRx, 1);
            }

            public void Dispose() {
                try {
                    _transport.RxActivityUtcUpdated -= OnRx;
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Keeps the timeout at 1 ms or more, and unknown kinds use 300 ms. For example, a serial
        /// timeout of 0 becomes 1, which the connect clamps then raise to limits of 500 and 3000
        /// ms.
        /// </summary>
        private static int ReadTimeoutMsOf(EndpointOpenConfig ep) {
            return ep switch {
                EndpointOpenConfig.Serial serial => Math.Max(1, serial.ReadTimeoutMs),
                EndpointOpenConfig.Tcp tcp => Math.Max(1, tcp.ReadTimeoutMs),
                _ => 300
            };
        }

        /// <summary>
        /// A null previous snapshot never matches, so a first connect or a normal connect is always
        /// treated as a new target.
        /// </summary>
        private static bool IsSameReconnectTarget(ConnectDriverSessionSnapshot? before,
            ConnectDriverSessionSnapshot after) {
            if (before == null)
                return false;

            return before.DriverKind == after.DriverKind
                   && before.Firmware == after.Firmware
                   && before.Connection.DriverModelNo == after.Connection.DriverModelNo
                   && before.Connection.MotorModelNo == after.Connection.MotorModelNo
                   && before.Connection.PulseSingleValue == after.Connection.PulseSingleValue
                   && before.Connection.MotorSensorType == after.Connection.MotorSensorType
                   && before.Connection.OperationMode == after.Connection.OperationMode
                   && before.Connection.HighInterface == after.Connection.HighInterface
                   && before.Connection.AbsBaudrate == after.Connection.AbsBaudrate;
        }

        /// <summary>
        /// Gives the canonical status parameter number for each firmware branch. Any branch not
        /// listed returns -1, which makes every status read in this session return false.
        /// </summary>
        private static int GetDriverStatusCanonicalNo(FirmwareVersion.DriverFirmwareBranch branch) {
            switch (branch) {
            case FirmwareVersion.DriverFirmwareBranch.Mc110_Fw000:
            case FirmwareVersion.DriverFirmwareBranch.Mc110_Fw210:
                return 87;

            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw300:
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J:
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01:
            case FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B:
            case FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400:
                return (int)ParamContents_Fw300.DRIVER_STS;

            default:
                return -1;
            }
        }

        /// <summary>
        /// Shared by connect and available within the assembly, so every "no response" failure uses
        /// the same wording with the endpoint's display text.
        /// </summary>
        internal static string BuildNoResponseMessage(EndpointOpenConfig ep) =>
            string.Format(CultureInfo.CurrentCulture, AppText.Dialog_Connect_NoResponse_Format, ep.DisplayText);
    }
}
