/*
 * Plots low-speed polled data from two events. Snapshot updates record rising alarm and limit
 * edges and keep the newest snapshot that touched telemetry. Worker samples whose source is #CYCLE
 * or $$MP then plot that stored snapshot at the sample's own time. _safePlotSync guards the stored
 * snapshot and the drop-first flag that both handlers share. StartAsync opens streaming, then a
 * low-speed graph lease, then sets driver graph status on, and StopAsync undoes these steps in
 * reverse order.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.WinUI.ViewModels
{
    public sealed class GraphViewModel_Safe : GraphViewModelWithIoPauseBase
    {
        private readonly IConnectionCommandService _commands;
        private readonly IConnectionStreamingWorker _worker;
        private readonly IDriverSnapshotFeed _feed;
        private readonly IGraphCaptureProtocol _protocol;
        /// <summary>
        /// When set, the caller's mask902 is ignored and the fixed value 408 is used.
        /// </summary>
        private readonly bool _useFixedMask902;

        /// <summary>
        /// Bit sets from the previous snapshot, cleared at each start so bits already set when a
        /// run begins count as rising edges.
        /// </summary>
        private uint _prevAlarmBits;
        private uint _prevLimitBits;
        private DriverSnapshot? _latestSafeTelemetrySnapshot;
        /// <summary>
        /// Makes the first qualifying cycle sample after a start be skipped, so a snapshot from
        /// before the run is not plotted.
        /// </summary>
        private bool _dropFirstCycleAfterStart;
        private readonly object _safePlotSync = new();
        private IAsyncDisposable? _lowSpeedGraphLease;

        public GraphViewModel_Safe(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            IConnectionEventSource events,
            IConnectionStreamingWorker worker,
            IDriverSnapshotFeed feed,
            IGraphCaptureProtocol protocol,
            bool useFixedMask902,
            Func<int, long, double> toDisplay,
            string[] sigNames)
            : base(info, events, toDisplay, sigNames)
        {
            _commands = commands ?? throw new ArgumentNullException(nameof(commands));
            _worker = worker ?? throw new ArgumentNullException(nameof(worker));
            _feed = feed ?? throw new ArgumentNullException(nameof(feed));
            _protocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
            _useFixedMask902 = useFixedMask902;
            _feed.SnapshotUpdated += OnSnapshotUpdated;
            _worker.SampleReceived += OnWorkerSampleReceived;
        }

        public override void Dispose()
        {
            base.Dispose();
            try { _worker.SampleReceived -= OnWorkerSampleReceived; } catch { }
            try { _feed.SnapshotUpdated -= OnSnapshotUpdated; } catch { }
            var lease = Interlocked.Exchange(ref _lowSpeedGraphLease, null);
            if (lease != null)
            {
                try { lease.DisposeAsync().AsTask().GetAwaiter().GetResult(); }
                catch { }
            }
        }

        private async Task ReleaseLowSpeedGraphLeaseAsync()
        {
            var lease = Interlocked.Exchange(ref _lowSpeedGraphLease, null);
            if (lease != null)
            {
                try { await lease.DisposeAsync().ConfigureAwait(false); }
                catch { }
            }
        }

        public override async Task<string> StartAsync(int mask902, int[] csvCols, CancellationToken ct)
        {
            if (_disposed) return "DISPOSED";
            if (_capturing) return "BUSY";
            if (Info.CurrentConnectResult == null) return "NO_SESSION";

            // 0x1FF keeps the low nine bits of the caller's mask.
            int mcol = _useFixedMask902 ? 408 : mask902 & 0x1FF;
            int[] cols = csvCols != null && csvCols.Length > 0
                ? csvCols
                : GraphMask902.BuildEnabledBitOrder(mcol);
            // With a caller mask, an empty column list falls back to a copy of the default order;
            // the fixed mask skips this fallback.
            if (!_useFixedMask902)
            {
                if (cols == null || cols.Length == 0)
                    cols = (int[])GraphMask902.DefaultBitOrder.Clone();
            }

            DriverFirmwareBranch branch = Info.RoutingFirmwareBranch;
            // The four direct-snapshot branches queue display values directly, so only the others
            // need a raw-value converter.
            if (!IsArmsDirectSnapshotBranch())
                SetSignalValueBranch(branch);

            PrepareNewRun(cols);
            ResetStreamingGapState();
            _prevAlarmBits = 0;
            _prevLimitBits = 0;
            // Both values are reset under the lock so a sample handler running now sees them
            // change together.
            lock (_safePlotSync)
            {
                _latestSafeTelemetrySnapshot = null;
                _dropFirstCycleAfterStart = true;
            }

            bool started = false;
            try
            {
                // Streaming must run before the lease is taken; a failure in either step goes to
                // the rollback below.
                await _worker.EnsureStreamingAsync(ct).ConfigureAwait(false);

                var lease = await _commands.AcquireLowSpeedGraphLeaseAsync(ct).ConfigureAwait(false);
                _lowSpeedGraphLease = lease;

                // Cancellation still aborts the start, but any other failure to set graph status
                // is ignored and the run starts anyway.
                try { await _protocol.TrySetDriverGraphStatusAsync(Info, _commands, true, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { throw; }
                catch { }

                MarkRunStarted(DateTime.UtcNow);
                started = true;
                return "OK";
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown after rollback; any other exception becomes a
                // START_FAIL status.
                await RollbackStartAsync().ConfigureAwait(false);
                throw;
            }
            catch (Exception ex)
            {
                await RollbackStartAsync().ConfigureAwait(false);
                return "START_FAIL: " + ex.Message;
            }

            // Cleanup uses CancellationToken.None, so it still runs fully when the caller's token
            // is what stopped the start.
            async Task RollbackStartAsync()
            {
                await ReleaseLowSpeedGraphLeaseAsync().ConfigureAwait(false);
                try { await _protocol.TrySetDriverGraphStatusAsync(Info, _commands, false, CancellationToken.None).ConfigureAwait(false); }
                catch { }
                try { await _worker.StopStreamingAsync(CancellationToken.None).ConfigureAwait(false); }
                catch { }
                if (started)
                    MarkStopped();
            }
        }

        private void OnSnapshotUpdated(DriverSnapshot snap)
        {
            if (_disposed) return;
            if (!_capturing) return;
            if ((object?)snap == null) return;

            // スナップショット時刻を UTC に揃える。
            DateTime utcTime = snap.UtcTime.Kind == DateTimeKind.Utc ? snap.UtcTime : snap.UtcTime.ToUniversalTime();
            ObserveStreamingSuppressionEdge(utcTime);

            try
            {
                uint ab = snap.AlarmBits ?? 0u;
                uint lb = snap.LimitBits ?? 0u;
                // Example: previous alarm bits 0101 and new bits 0110 give rising 0010. A null bit
                // set counts as 0, so a later set bit reads as rising.
                uint risingAlarm = ab & ~_prevAlarmBits;
                uint risingLimit = lb & ~_prevLimitBits;
                // Updated on every snapshot, with or without an edge, so each edge is reported
                // once.
                _prevAlarmBits = ab;
                _prevLimitBits = lb;

                if (risingAlarm != 0 || risingLimit != 0)
                {
                    // アラーム/リミットの立ち上がりエッジを記録する。
                    int alarmSub = snap.AlarmSub ?? 0;
                    uint alarm = snap.Alarm ?? 0u;
                    EnqueueAlarmUtc(utcTime, risingAlarm, risingLimit, alarmSub, alarm);
                }

                // Edges are recorded before this test, so snapshots that carry no telemetry still
                // add alarms but never replace the stored plot snapshot.
                if (!snap.TelemetryTouched) return;

                lock (_safePlotSync)
                    _latestSafeTelemetrySnapshot = snap;
            }
            catch { }
        }

        private void OnWorkerSampleReceived(object? sender, Domain.ValueObjects.Drivers.DriverSampleRaw sample)
        {
            if (_disposed) return;
            if (!_capturing) return;
            if ((object?)sample == null) return;

            string src = (sample.Source ?? "").Trim();
            // Sources are trimmed and compared exactly; every other sample is ignored.
            if (!(string.Equals(src, "#CYCLE", StringComparison.Ordinal)
                || string.Equals(src, "$$MP", StringComparison.Ordinal)))
                return;

            DriverSnapshot? stateSnap;
            lock (_safePlotSync)
            {
                // The flag is read and cleared under the same lock that start uses, so only one
                // cycle is dropped per start.
                if (_dropFirstCycleAfterStart)
                {
                    _dropFirstCycleAfterStart = false;
                    return;
                }
                stateSnap = _latestSafeTelemetrySnapshot;
            }

            // Nothing is plotted until a telemetry snapshot has arrived in this run.
            if ((object?)stateSnap == null) return;

            // プロット時刻にはサンプル受信時刻 (UTC) を使う。
            DateTime utcTime = sample.UtcTime.Kind == DateTimeKind.Utc
                ? sample.UtcTime
                : sample.UtcTime.ToUniversalTime();

            try
            {
                if (IsArmsDirectSnapshotBranch())
                {
                    // MC110/310/210 系はスナップショットの物理値を直接プロットする (Mapper を通さない)。
                    double[] display = BuildDisplay10FromArmsSnapshot(in stateSnap);
                    EnqueueDisplaySampleUtc(utcTime, display);
                }
                else
                {
                    // Fills an eleven-value buffer from the snapshot through the mapper and queues
                    // it as raw values.
                    long[] raw10 = new long[11];
                    GraphSignalMapper_Fw300.BuildRaw10_FromSnapshot(ref stateSnap, raw10);
                    EnqueueSampleUtc(utcTime, raw10);
                }
            }
            catch { }
        }

        private bool IsArmsDirectSnapshotBranch()
        {
            DriverFirmwareBranch branch = Info.RoutingFirmwareBranch;
            return branch == DriverFirmwareBranch.Mc110_Fw000
                || branch == DriverFirmwareBranch.Mc110_Fw210
                || branch == DriverFirmwareBranch.Fw101Mc310
                || branch == DriverFirmwareBranch.Fw102Mc210;
        }

        private static double[] BuildDisplay10FromArmsSnapshot(in DriverSnapshot snap)
        {
            // スナップショットの物理値を表示用の行に並べる。
            // [0] CommandPos, [1] CurrentPos, [2] PositionDelta, [3] CommandSpeedRpm, [4] CurrentSpeedRpm,
            // [5] CommandCurrentArms, [6] CurrentCurrentArms, [7] |CommandCurrentArms|,
            // [8] |CurrentCurrentArms|, [9] Alarm, [10] 常に 0。
            var row = new double[11];
            double cmdPos = snap.CommandPos ?? 0;
            double currentPos = snap.CurrentPos ?? 0;
            double posDelta = snap.PositionDelta ?? 0;
            double cmdSpeedRpm = snap.CommandSpeedRpm ?? 0;
            double currentSpeedRpm = snap.CurrentSpeedRpm ?? 0;
            double cmdCurr = snap.CommandCurrentArms ?? 0;
            double curCurr = snap.CurrentCurrentArms ?? 0;
            row[0] = cmdPos;
            row[1] = currentPos;
            row[2] = posDelta;
            row[3] = cmdSpeedRpm;
            row[4] = currentSpeedRpm;
            row[5] = cmdCurr;
            row[6] = curCurr;
            row[7] = Math.Abs(cmdCurr);
            row[8] = Math.Abs(curCurr);
            if (row.Length > 9)
                row[9] = snap.Alarm ?? 0u;
            return row;
        }

        public override async Task<string> StopAsync(CancellationToken ct)
        {
            if (_disposed) return "DISPOSED";
            // A stop while not capturing leaves the driver untouched.
            if (!_capturing) return "OK";

            // Cleared first so both handlers stop queueing while the awaits below run.
            _capturing = false;

            // Undoes start in reverse: lease, then graph status off, then streaming; failures are
            // ignored and OK is still returned.
            await ReleaseLowSpeedGraphLeaseAsync().ConfigureAwait(false);

            try
            {
                await _protocol.TrySetDriverGraphStatusAsync(Info, _commands, false, CancellationToken.None).ConfigureAwait(false);
            }
            catch { }

            try
            {
                await _worker.StopStreamingAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch { }

            MarkStopped();
            return "OK";
        }
    }
}
