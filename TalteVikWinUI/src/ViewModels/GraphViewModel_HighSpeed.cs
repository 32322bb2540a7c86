/*
 * Drives one high-speed capture run: StartAsync builds the column order and signal converter for
 * the firmware branch, binds the graph stream feed to the command transport, then opens a capture
 * scope through one of two protocols. The feed's FrameReceived pushes each frame to OnFrame, which
 * queues samples, finds rising alarm edges and stamps _lastFrameTickMs. A 500 ms timer reads that
 * stamp, and the worker's offline event is a second trigger; both raise an auto-stop request only
 * while capturing. StopAsync and Dispose release the scope and the feed acquisition in that order.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.Runtime;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;
using static TalteVik.Domain.StaticValues.AppRuntimeConfig;
using System.Globalization;

namespace TalteVik.WinUI.ViewModels
{
    public sealed class GraphViewModel_HighSpeed : GraphViewModelWithIoPauseBase
    {
        private readonly IConnectionCommandService _commands;
        private readonly IConnectionStreamingWorker _worker;
        private readonly IGraphStreamFeed _gFeed;
        private readonly IDriverSnapshotFeed _snapshotFeed;
        private readonly IGraphCaptureProtocol _protocol300;
        private readonly IGraphCaptureProtocol _protocol000;

        /// <summary>
        /// Hold the feed acquisition and the protocol scope of the current run; Dispose swaps them
        /// to null with Interlocked.Exchange so each is disposed at most once.
        /// </summary>
        private IDisposable _gAcquire;
        private IAsyncDisposable _highSpeedScope;
        private readonly System.Threading.Timer _frameWatchdog;

        /// <summary>
        /// Set per run from the firmware main version; the previous two-bit alarm state is kept so
        /// only transitions from 0 to 1 are reported.
        /// </summary>
        private bool _hsAlarmEnabled;
        private byte _prevHsAlarmState;
        private bool _firstFrameLogged;
        private long _startedTickMs;
        /// <summary>
        /// long.MinValue means no run has seeded the stamp yet, and the watchdog ignores it until
        /// StartAsync writes a real tick.
        /// </summary>
        private long _lastFrameTickMs = long.MinValue;

        public GraphViewModel_HighSpeed(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            IConnectionEventSource events,
            IConnectionStreamingWorker worker,
            IGraphStreamFeed gFeed,
            IDriverSnapshotFeed snapshotFeed,
            IGraphCaptureProtocol protocol300,
            IGraphCaptureProtocol protocol000,
            Func<int, long, double> toDisplay,
            string[] sigNames)
            : base(info, events, toDisplay, sigNames)
        {
            _commands = commands ?? throw new ArgumentNullException(nameof(commands));
            _worker = worker ?? throw new ArgumentNullException(nameof(worker));
            _gFeed = gFeed ?? throw new ArgumentNullException(nameof(gFeed));
            _snapshotFeed = snapshotFeed ?? throw new ArgumentNullException(nameof(snapshotFeed));
            _protocol300 = protocol300 ?? throw new ArgumentNullException(nameof(protocol300));
            _protocol000 = protocol000 ?? throw new ArgumentNullException(nameof(protocol000));
            _gFeed.FrameReceived += OnFrame;
            _worker.OnlineStateChanged += OnWorkerOnlineStateChanged;
            const int watchdogMs = 500;
            // A static lambda gets the instance through the state argument, so nothing is
            // captured; the first tick and each later one come 500 ms apart on a thread-pool
            // thread.
            _frameWatchdog = new System.Threading.Timer(
                static s => ((GraphViewModel_HighSpeed)s!).OnFrameWatchdogTick(),
                this,
                watchdogMs,
                watchdogMs);
        }

        public override long ParseFailCount => _gFeed.ParseFailCount;

        public override void Dispose()
        {
            base.Dispose();
            try { _worker.OnlineStateChanged -= OnWorkerOnlineStateChanged; } catch { }
            try { _gFeed.FrameReceived -= OnFrame; } catch { }
            try { _frameWatchdog.Dispose(); } catch { }
            // Exchange first so a concurrent start or stop cannot dispose the same handle twice.
            var g = Interlocked.Exchange(ref _gAcquire, null);
            try { g?.Dispose(); } catch { }
            var scope = Interlocked.Exchange(ref _highSpeedScope, null);
            if (scope != null)
            {
                // Dispose is synchronous, so the async scope is waited on here; any failure is
                // swallowed so the rest of teardown has already run.
                try { scope.DisposeAsync().AsTask().GetAwaiter().GetResult(); }
                catch { }
            }
        }

        private void RequestAutoStopIfCapturing()
        {
            if (_disposed) return;
            if (!_capturing) return;
            RaiseAutoStopRequested();
        }

        private void OnWorkerOnlineStateChanged(object? sender, bool online)
        {
            // Only the transition to offline matters; coming back online starts nothing.
            if (online) return;
            RequestAutoStopIfCapturing();
        }

        /// <summary>
        /// 500 ms を超えてフレームが届かない状態 (セッション切断なしのフリーズ) を検知して
        /// 自動停止に回す。
        /// </summary>
        private void OnFrameWatchdogTick()
        {
            // ストリーミング抑止中は監視をスキップし、最終フレーム時刻を更新する (誤検知を避ける)。
            if (Info.IsStreamingSuppressed)
            {
                Interlocked.Exchange(ref _lastFrameTickMs, Environment.TickCount64);
                return;
            }
            long last = Volatile.Read(ref _lastFrameTickMs);
            if (last == long.MinValue) return; // 開始前 (_lastFrameTickMs 未初期化)
            // Example: last frame at tick 10,000; a tick at 10,500 gives 500 and returns, a tick
            // at 10,600 gives 600 and requests a stop.
            if (Environment.TickCount64 - last <= 500) return;
            RequestAutoStopIfCapturing();
        }

        public override async Task<string> StartAsync(int mask902, int[] csvCols, CancellationToken ct)
        {
            if (_disposed) return "DISPOSED";
            if (_capturing) return "BUSY";
            if (Info.CurrentConnectResult == null) return "NO_SESSION";

            ResetStreamingGapState();

            DriverFirmwareBranch branch = Info.RoutingFirmwareBranch;
            int fwVer = Info.RoutingFirmwareVersion.Main;
            // Example: main version 400 or higher turns alarm decoding on; 399 leaves it off and
            // the tenth frame value is ignored.
            _hsAlarmEnabled = fwVer >= 400;
            _prevHsAlarmState = 0;

            bool isMc110 = branch == DriverFirmwareBranch.Mc110_Fw000 || branch == DriverFirmwareBranch.Mc110_Fw210;

            int mcol;
            int[] cols;
            if (isMc110)
            {
                // This branch uses the fixed column value 92 and ignores both mask902 and csvCols.
                mcol = 92;
                cols = GraphMask902.BuildEnabledBitOrder(mcol);
                GraphLegacyFw.Mc110HighSpeedContext legacyCtx = default;
                // Returns before any transport work when the legacy context cannot be built, so
                // nothing needs undoing.
                if (!GraphLegacyFw.TryBuildMc110HighSpeedContext(Info.CurrentParameterList, fwVer, out legacyCtx))
                    return "FW000_GRAPH_CONTEXT_MISSING";
                // The lambda captures legacyCtx, so every raw-to-display conversion in this run
                // reuses the one context built above.
                SetSignalValueConverter(branch, (sig, raw) =>
                    GraphLegacyFw.RawToDisplayMc110HighSpeed(ref legacyCtx, sig, raw));
            }
            else
            {
                // Keeps the low nine bits; for example mask902 = 1023 gives mcol = 511.
                mcol = mask902 & 511;
                // Caller columns are cloned so later changes to the caller's array cannot alter
                // this run's order.
                cols = csvCols != null && csvCols.Length > 0
                    ? (int[])csvCols.Clone()
                    : GraphMask902.BuildEnabledBitOrder(mcol);
                SetSignalValueBranch(branch);
            }

            // Read before the run is prepared; -1 is passed on to Configure when no value can be
            // read.
            int inposRange = TryReadInposRangeFromCache();
            PrepareNewRun(cols);

            const int mode = 1;

            try
            {
                ICommandTransport? cmd = Info.CommandTransport;
                if (cmd == null) return "NO_TRANSPORT";

                // Order matters: bind, configure and acquire the feed before the protocol scope
                // opens, so the first frames have a listener.
                _gFeed.Bind(cmd);
                // IsServoOn is passed as a method, so the feed gets a way to read servo state
                // rather than a fixed value.
                _gFeed.Configure(mcol, inposRange, IsServoOn);
                _gAcquire = _gFeed.Acquire();

                // The MC110 branches open through the 000 protocol and all others through the 300
                // protocol.
                IAsyncDisposable scope = await (isMc110 ? _protocol000 : _protocol300)
                    .BeginHighSpeedAsync(Info, _commands, mode, mcol, ct).ConfigureAwait(false);
                _highSpeedScope = scope;

                // Seeding here means a run that never gets a frame is caught by the watchdog 500
                // ms later instead of being skipped as not started.
                Interlocked.Exchange(ref _lastFrameTickMs, Environment.TickCount64);

                _firstFrameLogged = false;
                _startedTickMs = Environment.TickCount64;
                MarkRunStarted(DateTime.UtcNow);
                return "OK";
            }
            catch (Exception ex)
            {
                // Undoes whatever was opened before the failure, scope first and then the feed
                // acquisition, and turns the exception into a status string.
                var scope = Interlocked.Exchange(ref _highSpeedScope, null);
                if (scope != null)
                {
                    try { await scope.DisposeAsync().ConfigureAwait(false); } catch { }
                }
                var g = _gAcquire;
                _gAcquire = null;
                try { g?.Dispose(); } catch { }
                return "START_FAIL: " + ex.Message;
            }
        }

        public override async Task<string> StopAsync(CancellationToken ct)
        {
            if (_disposed) return "DISPOSED";

            var scope = _highSpeedScope;
            // No scope means no open run, for example after a failed start; local state is still
            // cleared and OK returned.
            if (scope == null)
            {
                _capturing = false;
                try { _gAcquire?.Dispose(); } catch { }
                _gAcquire = null;
                MarkStopped();
                return "OK";
            }

            // On failure the scope field and the capture flag stay as they were, so a later stop
            // can try the disposal again.
            try { await scope.DisposeAsync().ConfigureAwait(false); }
            catch (Exception ex) { return "STOP_FAIL: " + ex.Message; }

            _highSpeedScope = null;
            _capturing = false;
            try { _gAcquire?.Dispose(); } catch { }
            _gAcquire = null;
            MarkStopped();
            return "OK";
        }

        private void OnFrame(DateTime utcTime, long[] raw9)
        {
            if (_disposed) return;
            if (!_capturing) return;

            if (!_firstFrameLogged && DeveloperModeContext.IsEnabled)
            {
                _firstFrameLogged = true;
            }

            // Stamped before the frame is checked, so even a short frame counts as proof that data
            // is still arriving.
            Interlocked.Exchange(ref _lastFrameTickMs, Environment.TickCount64);
            ObserveStreamingSuppressionEdge(utcTime);

            // Frames under nine values are dropped; the alarm step below also needs a tenth value.
            if (raw9 == null || raw9.Length < 9) return;
            EnqueueSampleUtc(utcTime, raw9);

            // HS アラーム エッジ検出 (FW 400 以上)
            if (_hsAlarmEnabled && raw9.Length > 9)
            {
                // Example: previous state 01, new state 11 gives rising 10, which is queued with
                // state 3; going from 11 to 01 gives 0 and queues nothing.
                byte alarmState = (byte)((long)raw9[9] & 0x03L);
                byte risingEdge = (byte)((alarmState & ~_prevHsAlarmState) & 0x03);
                _prevHsAlarmState = alarmState;
                if (risingEdge != 0)
                    EnqueueHsAlarmStateUtc(utcTime, alarmState);
            }
        }

        /// <summary>
        /// キャッシュ済みパラメータ一覧から Inpos 範囲を読む。取得できなければ -1。
        /// </summary>
        private int TryReadInposRangeFromCache()
        {
            IReadOnlyList<string>? list = Info.CurrentParameterList;
            if (list == null) return -1;
            int fwMain = Info.RoutingFirmwareVersion.Main;
            // Main versions 1 to 299 read index 20; 0 or 300 and higher read index 103.
            int idx = (fwMain > 0 && fwMain < 300) ? 20 : 103;
            // The unsigned cast makes one comparison reject both a negative index and one past the
            // end.
            if ((uint)idx >= (uint)list.Count) return -1;
            string t = (list[idx] ?? "").Trim();
            // Parses the trimmed text with invariant culture, so " 15 " gives 15; text that is not
            // a number and negative values both give -1.
            return int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) && v >= 0 ? v : -1;
        }

        private bool IsServoOn()
        {
            var snap = _snapshotFeed.LastSnapshot;
            if ((object?)snap == null) return false;
            // ServoOn is compared with true, so a missing value counts as servo off.
            return snap.ServoOn == true;
        }
    }
}
