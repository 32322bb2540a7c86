/*
 * Merges three inputs into one latest status snapshot per firmware branch: parsed driver samples
 * from the streaming worker, high-speed graph frames, and the session's cached parameter list.
 * Parsed samples without a payload build up in a pending snapshot that is released when a "#CYCLE"
 * marker arrives. Samples with a payload, graph frames and parameter seeds publish at once. All of
 * these paths use `_sync` to read and replace `_lastSnapshot` and `_pendingCycleSnapshot`. Before
 * publishing, each path may recompute InPosition from the position delta, using an R-in range
 * taken from an override, from the snapshot, or from a cached parameter value. Connect and
 * disconnect events rebuild or clear the branch-specific parser and reset the caches.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Feeds;

/// <summary>
/// 드라이버 수신(생 샘플)을 주입된 프로토콜 워커에서 구독하여 파싱하고,
/// UI 표시용 <see cref="DriverSnapshot"/> 변경을 발행합니다.
/// 세션 정보(펌웨어·오토튜닝·파라미터 등)는 <see cref="IConnectionInfoSource"/>로 조회합니다.
/// </summary>
public sealed class DriverSnapshotFeed : IDriverSnapshotFeed
{
    /// <summary>
    /// Parser entry point chosen by firmware branch. It folds one raw sample into the previous
    /// snapshot and returns false when the sample produced no new snapshot, in which case the
    /// caller drops the sample.
    /// </summary>
    private delegate bool ApplyFn(DriverSnapshot prev, in DriverSampleRaw raw, out DriverSnapshot next);

    /// <summary>
    /// Wraps a release callback. Repeated or concurrent Dispose calls still run the callback at
    /// most once.
    /// </summary>
    private sealed class DisposeAction(Action dispose) : IDisposable
    {
        /// <summary>
        /// Exchange takes the callback and leaves null behind, so only the first caller gets a
        /// non-null action to invoke.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
        private Action? _dispose = dispose;
    }

    /// <summary>
    /// Sample source value that marks the end of a cycle. It triggers the flush of
    /// `_pendingCycleSnapshot` and is never passed to the parser.
    /// </summary>
    private const string SrcCycleEnd = "#CYCLE";

    /// <summary>
    /// Read on every path for the connect result, firmware branch and version, and parameter list;
    /// nothing here caches these values.
    /// </summary>
    private readonly IConnectionInfoSource _info;
    private readonly IConnectionEventSource _events;
    private readonly IConnectionStreamingWorker _worker;
    private readonly IGraphStreamFeed _graphFeed;

    /// <summary>
    /// Set once by Dispose. Every handler checks it first, so events already in flight become
    /// no-ops after disposal.
    /// </summary>
    private volatile bool _disposed;
    /// <summary>
    /// Guards `_lastSnapshot`, `_pendingCycleSnapshot`, `_applyParser` and `_lastAlarmWord`. Events
    /// are raised outside this lock.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Most recently published snapshot, and the merge base for PublishMerge and the fallback base
    /// for parsed samples. A disconnect does not clear it.
    /// </summary>
    private DriverSnapshot? _lastSnapshot;
    /// <summary>사이클 종료(#CYCLE) 전까지 누적한 스냅샷(종료 시 발행).</summary>
    private DriverSnapshot? _pendingCycleSnapshot;
    /// <summary>
    /// Null when there is no connect result or the branch is Unknown. While it is null,
    /// Worker_SampleReceived ignores every non-cycle sample.
    /// </summary>
    private ApplyFn? _applyParser;
    /// <summary>
    /// Alarm word of the last parsed non-MC300 sample. Used only to tell whether the alarm word
    /// changed, and reset to null on disconnect.
    /// </summary>
    private uint? _lastAlarmWord;
    /// <summary>
    /// Count of overrides that have not been released. The override value is cleared only when this
    /// count falls to zero.
    /// </summary>
    private int _inposRangeOverrideRef;

    /// <summary>
    /// True for firmware below 208.1. For example, 207.9 and 208.0 give true, 208.1 gives false,
    /// and a null version gives false.
    /// </summary>
    private static bool IsMc110AlarmPreFw208_1(FirmwareVersion? fw) =>
        fw != null && (fw.Main < 208 || (fw.Main == 208 && fw.Sub < 1));

    /// <summary>FW 2.08-1 이전 MC110 알람 워드: bit12 → bit14, bit13 → bit12로 재배치합니다.</summary>
    private static uint RemapMc110AlarmForPreFw208_1(uint alarmWord)
    {
        // Bits 12 and 13 are isolated and then moved. The mask clears bits 12–14, so the original
        // bit 14 is dropped. For example, 0x1000 becomes 0x4000, 0x2000 becomes 0x1000, and 0x4000
        // becomes 0.
        var a = alarmWord & 0x0000_1000u;
        var b = alarmWord & 0x0000_2000u;
        return (alarmWord & 0xFFFF_8FFFu) | (a << 2) | (b >> 1);
    }

    public event Action<DriverSnapshot>? SnapshotUpdated;

    /// <summary>
    /// Read under the lock so callers see a whole reference written by a publish path.
    /// </summary>
    public DriverSnapshot? LastSnapshot
    {
        get
        {
            lock (_sync)
                return _lastSnapshot;
        }
    }

    /// <summary>
    /// Taken directly from the session's high-speed streaming lease flag. It is not tied to whether
    /// graph frames are actually arriving.
    /// </summary>
    public bool IsHighSpeedGraphActive => _info.IsHighSpeedStreamingLeased;

    /// <summary>그래프 스트림 활성 및 R-in 범위 값이 있는지에 대한 여부 반환</summary>
    public bool IsHighSpeedInPositionActive =>
        _graphFeed.IsActive && _graphFeed.CurrentInposRange >= 0;

    /// <summary>
    /// Forces an R-in range for InPosition computation on every branch except MC300 FW400 and
    /// FW302_03B. Nested calls share one value: the latest call wins. For example, if overrides of
    /// 50 and then 80 are both open, the range is 80; disposing the first leaves the count at 1 and
    /// keeps 80; disposing the second clears it.
    /// </summary>
    public IDisposable BeginInposRangeOverride(int inposRange)
    {
        // After disposal, a no-op handle is returned so callers can still use the result in a
        // using block.
        if (_disposed)
            return new DisposeAction(static () => { });

        // Negative requests are clamped to 0, because int.MinValue is the "no override" sentinel
        // and must never be stored.
        var r = Math.Max(0, inposRange);
        Interlocked.Increment(ref _inposRangeOverrideRef);
        Interlocked.Exchange(ref _inposRangeOverride, r);

        // A snapshot is republished at once so the display picks up the new range without waiting
        // for the next sample. This is skipped while the branch is Unknown, because PublishMerge
        // would seed under that branch.
        var br = _info.RoutingFirmwareBranch;
        if (br != FirmwareVersion.DriverFirmwareBranch.Unknown)
        {
            PublishMerge(
                DateTime.UtcNow, br,
                inposRange: r
            );
        }

        return new DisposeAction(() =>
        {
            // Only the handle that brings the count to zero or below clears the override. The
            // reset to 0 keeps the count from going negative.
            if (Interlocked.Decrement(ref _inposRangeOverrideRef) <= 0)
            {
                Interlocked.Exchange(ref _inposRangeOverrideRef, 0);
                Interlocked.Exchange(ref _inposRangeOverride, int.MinValue);

                // Branch is read again here because the firmware may have changed while the
                // override was open.
                var br2 = _info.RoutingFirmwareBranch;
                if (br2 != FirmwareVersion.DriverFirmwareBranch.Unknown)
                {
                    PublishMerge(
                        DateTime.UtcNow, br2,
                        inposRange: null
                    );
                }
            }
        });
    }
    /// <summary>
    /// int.MinValue means no override is active; any other value is a clamped, non-negative range.
    /// </summary>
    private int _inposRangeOverride = int.MinValue;
    /// <summary>파라미터 경로에서 채운 R-in 범위(그래프 미구독 시에도 delta+servo만으로 InPosition 계산).</summary>
    private int _cachedInposRange = int.MinValue;
    /// <summary>마지막 MP(페이로드) 수신 시각(Tick ms).</summary>
    private long _lastMpTickMs = long.MinValue;
    /// <summary><see cref="GraphFeed_FrameReceived"/> 경량 병합 발행 간격 상태(Tick ms).</summary>
    private long _lastGraphTelemetryPublishTickMs = long.MinValue;

    /// <summary>
    /// All four sources are required. Handlers are attached before the parser is built and the seed
    /// is published, so a session that is already connected gets a working parser and an initial
    /// snapshot straight away.
    /// </summary>
    public DriverSnapshotFeed(
        IConnectionInfoSource info,
        IConnectionEventSource events,
        IConnectionStreamingWorker worker,
        IGraphStreamFeed graphFeed)
    {
        _info = info ?? throw new ArgumentNullException(nameof(info));
        _events = events ?? throw new ArgumentNullException(nameof(events));
        _worker = worker ?? throw new ArgumentNullException(nameof(worker));
        _graphFeed = graphFeed ?? throw new ArgumentNullException(nameof(graphFeed));

        _worker.SampleReceived += Worker_SampleReceived;
        _events.ParameterListUpdated += Session_ParameterListUpdated;
        _events.ConnectSnapshotUpdated += Session_ConnectSnapshotUpdated;
        _events.Disconnected += Session_Disconnected;
        _graphFeed.FrameReceived += GraphFeed_FrameReceived;

        RebuildParser();
        PublishSeedFromParamCache(DateTime.UtcNow);
    }

    /// <summary>연결 해제 시 캐시·파서·대기 스냅샷을 초기화합니다.</summary>
    private void Session_Disconnected(object? sender, EventArgs e)
    {
        if (_disposed)
            return;

        // The R-in cache, the payload tick and the graph throttle are reset so the next session
        // does not inherit them. `_lastSnapshot` is kept, but the merge paths ignore it once the
        // branch differs.
        Volatile.Write(ref _cachedInposRange, int.MinValue);
        Interlocked.Exchange(ref _lastMpTickMs, long.MinValue);
        Interlocked.Exchange(ref _lastGraphTelemetryPublishTickMs, long.MinValue);
        lock (_sync)
        {
            _lastAlarmWord = null;
            // Clearing the parser makes incoming samples drop until the next connect snapshot
            // rebuilds it.
            _applyParser = null;
            _pendingCycleSnapshot = null;
        }
    }

    /// <summary>
    /// A new connect result may mean a new branch. The parser is rebuilt and the pending cycle is
    /// discarded, because it was built by the old parser.
    /// </summary>
    private void Session_ConnectSnapshotUpdated(object? sender, ConnectDriverSessionSnapshot e)
    {
        if (_disposed) return;
        RebuildParser();
        lock (_sync)
            _pendingCycleSnapshot = null;
        PublishSeedFromParamCache(DateTime.UtcNow);
    }

    private void Session_ParameterListUpdated(object? sender, EventArgs e)
    {
        if (_disposed) return;
        PublishSeedFromParamCache(DateTime.UtcNow);
    }

    // 알람
    private static void ReadAlarmHistory(
        IReadOnlyList<string> list, FirmwareVersion.DriverFirmwareBranch branch,
        out int? ah1, out int? ah2, out int? ah3, out int? ah4, out int? ah5)
    {
        // Every slot starts as null. A missing index, unparsable text or the value -1 leaves it
        // null, so null means "no history entry".
        ah1 = ah2 = ah3 = ah4 = ah5 = null;

        if (list is not { Count: > 0 })
            return;

        int i1;
        int i2;
        int i3;
        int i4;
        int i5;

        // MC110 keeps its five history slots at parameter indices 80–84. Every other branch reads
        // them from 420–424.
        if (FirmwareVersion.IsMc110(branch))
        {
            i1 = 80;
            i2 = 81;
            i3 = 82;
            i4 = 83;
            i5 = 84;
        }
        else
        {
            i1 = 420;
            i2 = 421;
            i3 = 422;
            i4 = 423;
            i5 = 424;
        }

        if (TryReadInt32(list, i1, out var hist1) && hist1 != -1) ah1 = hist1;
        if (TryReadInt32(list, i2, out var hist2) && hist2 != -1) ah2 = hist2;
        if (TryReadInt32(list, i3, out var hist3) && hist3 != -1) ah3 = hist3;
        if (TryReadInt32(list, i4, out var hist4) && hist4 != -1) ah4 = hist4;
        if (TryReadInt32(list, i5, out var hist5) && hist5 != -1) ah5 = hist5;
    }

    /// <summary>
    /// Builds a status snapshot from the parameter list alone. It needs a connect result and a
    /// non-empty list, and otherwise publishes nothing.
    /// </summary>
    private void PublishSeedFromParamCache(DateTime utc)
    {
        if (_disposed) return;
        if (_info.CurrentConnectResult == null) return;

        var list = _info.CurrentParameterList;
        if (list is not { Count: > 0 })
            return;

        var branch = _info.RoutingFirmwareBranch;
        var isMc110 = FirmwareVersion.IsMc110(branch);

        // R-in 범위
        int? inposRange = null;

        // R-in range index depends on the branch. Passing it to PublishMerge also refreshes
        // `_cachedInposRange`.
        var inposIdx = isMc110 ? 20 : 103;
        if (TryReadInt32(list, inposIdx, out var rin))
            inposRange = rin;

        // 알람 이력 읽기
        ReadAlarmHistory(list, branch, out var hist1, out var hist2, out var hist3, out var hist4, out var hist5);
        var hasHist = hist1.HasValue || hist2.HasValue || hist3.HasValue || hist4.HasValue || hist5.HasValue;

        // 오토튜닝
        int? auto = null;

        // Parameter read here is decoded below as the driver status word, not stored as
        // autoTuning, which is always passed as null.
        var autoTuning = isMc110 ? 87 : 426;
        if (TryReadInt32(list, autoTuning, out var av))
            auto = av;

        // FW 3.02-03B: Driver Sts BIT 추가
        if (branch == FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B
            && Interlocked.Read(ref _lastMpTickMs) != long.MinValue)
        {
            // This block runs only for the FW302_03B branch once a payload sample has arrived. It
            // decodes servo, in-position, alarm and busy bits from that status value and returns
            // early, so the alarm word, alarm sub and limit alarm are never read for this branch
            // in this state.
            if (auto.HasValue)
            {
                var (drvSeed, seedServoMp4b, seedInposMp4b, seedOnMp4b, _, seedBusyMp4b) =
                    Fw300StatusAlarmCodec.DecodeDriverStatus426((uint)auto.Value);
                PublishMerge(
                    utc, branch,
                    alarmSub: null,
                    driverSts: drvSeed,
                    servoOn: seedServoMp4b,
                    inPosition: seedInposMp4b,
                    alarmOn: seedOnMp4b,
                    warningOn: false,
                    internalCommandBusy: seedBusyMp4b,
                    isSuppression: null,
                    din2Digits: null,
                    commandPos: null, currentPos: null,
                    alarmHist1: hist1, alarmHist2: hist2,
                    alarmHist3: hist3, alarmHist4: hist4, alarmHist5: hist5,
                    positionDelta: null,
                    commandSpeedRaw: null, currentSpeedRaw: null,
                    commandCurrentRaw: null, currentCurrentRaw: null,
                    currentSpeedRpm: null, currentCurrentArms: null, commandCurrentArms: null,
                    autoTuning: null,
                    limitAlarmStatus: null,
                    inposRange: inposRange
                );
            }
            else if (hasHist || inposRange.HasValue)
            {
                // 이력·R-in 범위만 반영
                PublishMerge(
                    utc, branch,
                    inposRange: inposRange,
                    alarmHist1: hist1, alarmHist2: hist2,
                    alarmHist3: hist3, alarmHist4: hist4, alarmHist5: hist5
                );
            }
            // Returning here when neither the status nor any history or range is present publishes
            // nothing at all.
            return;
        }

        uint? alarm = null;

        var alarmIdx = isMc110 ? 86 : 425;
        // An all-ones alarm word is treated as unreadable and left null.
        if (TryReadUInt32Bits(list, alarmIdx, out var alarmWord) && alarmWord != uint.MaxValue)
            alarm = alarmWord;

        // Old MC110 firmware lays out the alarm word differently, so it is remapped before
        // publishing. The version is read from the session, not from the branch.
        if (isMc110 && alarm.HasValue
                    && IsMc110AlarmPreFw208_1(_info.RoutingFirmwareVersion))
        {
            alarm = RemapMc110AlarmForPreFw208_1(alarm.Value);
        }

        int? alarmSub = null;
        var alarmSubRead = false;

        if (!isMc110)
        {
            // Index 429 is read only for branches other than MC110. `alarmSubRead` is passed as
            // touchAlarmSub, so the sub value is applied only when it was actually present and not
            // -1.
            if (TryReadInt32(list, 429, out var sub) && sub != -1)
            {
                alarmSub = sub;
                alarmSubRead = true;
            }
        }

        // 리미트 알람 상태(MC110 전용)
        int? limitAlarm = null;
        if (isMc110 && TryReadInt32(list, 85, out var lim) && lim != -1)
            limitAlarm = lim;

        // 디코딩 및 스냅샷 반영
        if (auto.HasValue)
        {
            // MC110 uses the local bit decoder, and the other branches use the shared 426 decoder.
            // Both return a 6-tuple whose fifth item is discarded here.
            var (drv, svMp1, inpMp1, onMp1, _, busyMp1) = isMc110
                ? DecodeStatusBits_Old(auto.Value)
                : Fw300StatusAlarmCodec.DecodeDriverStatus426((uint)auto.Value);

            // MC100/110: bit5 = 억제 상태
            var suppressionMp1 = isMc110
                ? (bool?)((auto.Value & 0x0000_0020) != 0)
                : null;

            // InPosition is passed only when the branch is FW302_03B. That happens here only when
            // no payload has been seen yet, because otherwise the early branch above has already
            // returned.
            PublishMerge(
                utc, branch,
                touchAlarmSub: alarmSubRead,
                alarmSub: alarmSub,
                driverSts: drv,
                servoOn: svMp1,
                inPosition: branch == FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B ? (bool?)inpMp1 : null,
                alarmOn: onMp1,
                warningOn: false,
                internalCommandBusy: busyMp1,
                isSuppression: suppressionMp1,
                alarm: alarm,
                din2Digits: null,
                commandPos: null, currentPos: null,
                alarmHist1: hist1, alarmHist2: hist2,
                alarmHist3: hist3, alarmHist4: hist4, alarmHist5: hist5,
                positionDelta: null,
                commandSpeedRaw: null, currentSpeedRaw: null,
                commandCurrentRaw: null, currentCurrentRaw: null,
                currentSpeedRpm: null, currentCurrentArms: null, commandCurrentArms: null,
                autoTuning: null,
                limitAlarmStatus: limitAlarm,
                inposRange: inposRange
            );
        }
        else
        {
            // 부팅/Get 사이클 초기화
            PublishMerge(
                utc, branch,
                touchAlarmSub: alarmSubRead,
                alarmSub: alarmSub,
                driverSts: null,
                servoOn: null, inPosition: null, alarmOn: null, warningOn: null,
                internalCommandBusy: null, isSuppression: null,
                alarm: alarm,
                din2Digits: null,
                commandPos: null, currentPos: null,
                alarmHist1: hist1, alarmHist2: hist2,
                alarmHist3: hist3, alarmHist4: hist4, alarmHist5: hist5,
                positionDelta: null,
                commandSpeedRaw: null, currentSpeedRaw: null,
                commandCurrentRaw: null, currentCurrentRaw: null,
                currentSpeedRpm: null, currentCurrentArms: null, commandCurrentArms: null,
                autoTuning: null,
                limitAlarmStatus: limitAlarm,
                inposRange: inposRange
            );
        }
    }

    /// <summary>
    /// Turns one high-speed graph frame into a telemetry merge. Frames are dropped when they are
    /// shorter than 9 values, when the graph subscription is inactive, when there is no session, or
    /// when the branch is Unknown.
    /// </summary>
    private void GraphFeed_FrameReceived(DateTime utc, long[] raw10)
    {
        if (_disposed) return;
        if (raw10 == null || raw10.Length < 9) return;
        if (!_graphFeed.IsActive) return; // 1ch 구독이 활성된 상태만 인정
        if (_info.CurrentConnectResult == null) return; // 미세션 시 컷
        var branch = _info.RoutingFirmwareBranch;
        if (branch == FirmwareVersion.DriverFirmwareBranch.Unknown) return;

        // 200ms 간격으로만 발행합니다.
        var now = Environment.TickCount64;
        // The throttle uses the monotonic TickCount64, and the first frame always passes. For
        // example, with frames at 0, 150 and 210 ms, the ones at 0 and 210 are published.
        var prev = Interlocked.Read(ref _lastGraphTelemetryPublishTickMs);
        if (prev != long.MinValue && now - prev < 200L)
            return;
        // The timestamp is recorded before the frame is processed, so any frame that gets past
        // here counts toward the 200 ms window.
        Interlocked.Exchange(ref _lastGraphTelemetryPublishTickMs, now);

        var mask902 = _graphFeed.CurrentMask902;
        var inposRange = _graphFeed.CurrentInposRange;

        // ① 이번 프레임의 값만 추출
        var (telPosAbs, telPosRel, telPosDiff, telSpdCmd, telSpdCur, telCurCmd, telCurCur) =
            TelemetryFromRaw9(mask902, raw10);

        // ② inpos 비트(R-in 범위가 있을 때만)
        bool? inposFromFrame = null;
        // Slot 10 is read only when the frame has 11 values and the graph feed reports a
        // non-negative range. Any non-zero value counts as in position.
        if (raw10.Length > 10 && inposRange >= 0)
            inposFromFrame = raw10[10] != 0;

        // ③ MC110 그래프 스케일
        double? curSpdOut, cmdCurOut, curCurOut;
        var mcCtx = default(AppRuntimeConfig.GraphLegacyFw.Mc110HighSpeedContext);
        // MC110 scaling needs a context built from the parameter list and the firmware main
        // version. If that build fails, the generic branch conversion is used instead.
        if (FirmwareVersion.IsMc110(branch)
            && AppRuntimeConfig.GraphLegacyFw.TryBuildMc110HighSpeedContext(
                _info.CurrentParameterList,
                _info.RoutingFirmwareVersion.Main,
                out mcCtx))
        {
            // Channel numbers 4, 5 and 6 match the raw slots used for current speed, command
            // current and current current in TelemetryFromRaw9.
            curSpdOut = telSpdCur.HasValue
                ? AppRuntimeConfig.GraphLegacyFw.RawToDisplayMc110HighSpeed(ref mcCtx, 4, telSpdCur.Value) : null;
            cmdCurOut = telCurCmd.HasValue
                ? AppRuntimeConfig.GraphLegacyFw.RawToDisplayMc110HighSpeed(ref mcCtx, 5, telCurCmd.Value) : null;
            curCurOut = telCurCur.HasValue
                ? AppRuntimeConfig.GraphLegacyFw.RawToDisplayMc110HighSpeed(ref mcCtx, 6, telCurCur.Value) : null;
        }
        else
        {
            curSpdOut = AppRuntimeConfig.GraphSignalValue.SpeedRawToRpm(branch, telSpdCur);
            cmdCurOut = AppRuntimeConfig.GraphSignalValue.CurrentRawToArms(branch, telCurCmd);
            curCurOut = AppRuntimeConfig.GraphSignalValue.CurrentRawToArms(branch, telCurCur);
        }

        // ④ MC300 알람/경고 비트
        bool? alarmFromFrame = null, warningFromFrame = null;
        // For MC300 FW400, slot 9's low two bits are read: bit 0 sets alarmOn and bit 1 sets
        // warningOn.
        if (branch == FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400 && raw10.Length > 9)
        {
            var statusPair = (int)(raw10[9] & 3L);
            alarmFromFrame   = (statusPair & 1) != 0;
            warningFromFrame = (statusPair & 2) != 0;
        }

        // ⑤ 단일 발행: inpos + alarm + telemetry 전부 한 번에
        PublishMerge(
            utc, branch,
            inPosition:               inposFromFrame,
            alarmOn:                  alarmFromFrame,
            warningOn:                warningFromFrame,
            commandPos:               telPosAbs,
            currentPos:               telPosRel,
            positionDelta:            telPosDiff,
            commandSpeedRaw:          telSpdCmd,
            currentSpeedRaw:          telSpdCur,
            commandCurrentRaw:        telCurCmd,
            currentCurrentRaw:        telCurCur,
            currentSpeedRpm:          curSpdOut,
            commandCurrentArms:       cmdCurOut,
            currentCurrentArms:       curCurOut,
            touchCommandPos:          true,
            touchCurrentPos:          true,
            touchPositionDelta:       true,
            touchCommandCurrent:      true,
            touchCurrentCurrent:      true,
            touchCurrentSpeed:        true
        );
    }

    /// <summary>
    /// The caller guarantees at least 9 values. Only slots 0–6 are read, and a slot is read only
    /// when its mask bit is set.
    /// </summary>
    private static (long? PosAbs, long? PosRel, long? PosDiff, int? SpdCmd, int? SpdCur, int? CurCmd, int? CurCur)
        TelemetryFromRaw9(int mask902, long[] raw9)
    {
        // The mask is cut to its low 9 bits, so higher bits in the graph feed's mask never select
        // a slot.
        mask902 &= 0b1_1111_1111;
        var pm = GraphMask902.HasBit(mask902, 0);
        var pr = GraphMask902.HasBit(mask902, 1);
        long? posAbs = pm ? raw9[0] : null;
        long? posRel = pr ? raw9[1] : null;
        // The position difference is also taken when both the command and current positions are
        // selected. For example, mask 0b011 yields all three position values, while 0b001 yields
        // only posAbs.
        long? posDiff = GraphMask902.HasBit(mask902, 2) || (pm && pr) ? raw9[2] : null;
        var spdCmd = GraphMask902.HasBit(mask902, 3) ? (int)raw9[3] : (int?)null;
        var spdCur = GraphMask902.HasBit(mask902, 4) ? (int)raw9[4] : (int?)null;
        var curCmd = GraphMask902.HasBit(mask902, 5) ? (int)raw9[5] : (int?)null;
        var curCur = GraphMask902.HasBit(mask902, 6) ? (int)raw9[6] : (int?)null;
        return (posAbs, posRel, posDiff, spdCmd, spdCur, curCmd, curCur);
    }

    /// <summary>
    /// Order matters here. The cycle marker flushes first. Otherwise the sample is applied to the
    /// pending snapshot, else to the last snapshot, else to a new seed. Payload samples publish
    /// immediately. Other samples become the new pending snapshot, which waits for the next marker.
    /// </summary>
    private void Worker_SampleReceived(object? sender, DriverSampleRaw sample)
    {
        if (_disposed) return;
        if (sample == null) return;

        // A null or blank source is ignored before any state is read.
        var src = (sample.Source ?? "").Trim();
        if (src.Length == 0) return;

        // 1) 사이클 종료 트리거: #CYCLE을 수신하면 pending 스냅샷을 그 시각(UtcTime)으로 발행합니다.
        if (src == SrcCycleEnd)
        {
            DriverSnapshot? flush;
            lock (_sync)
            {
                flush = _pendingCycleSnapshot;
                _pendingCycleSnapshot = null;
            }
            // A flushed snapshot is republished with the marker's time through PublishParsed, so
            // InPosition may be recomputed on it.
            if (flush != null)
                PublishParsed(RetimestampForCycleFlush(flush, sample.UtcTime));
            return;
        }

        // 2) 응답을 파서에 공급합니다.
        //    - 페이로드가 있는 응답은 즉시 발행합니다.
        //    - 그 밖의 결과는 pending(_pendingCycleSnapshot)에 축적되어 #CYCLE 수신 시 일괄 발행됩니다.
        ApplyFn? applyParser;
        DriverSnapshot? last;
        DriverSnapshot? pend;
        // The three references are taken in one lock so the parser and its base snapshots come
        // from the same state. Parsing itself runs outside the lock.
        lock (_sync)
        {
            applyParser = _applyParser;
            last = _lastSnapshot;
            pend = _pendingCycleSnapshot;
        }
        if (applyParser == null)
            return;

        var branch = _info.RoutingFirmwareBranch;
        if (branch == FirmwareVersion.DriverFirmwareBranch.Unknown)
            return;

        // Snapshots from another branch are discarded so one branch's values are never merged into
        // another's.
        if (pend is not null && pend.Branch != branch) pend = null;
        if (last is not null && last.Branch != branch) last = null;

        var prev = pend ?? last
                         ?? DriverSnapshot.CreateSeed(sample.UtcTime, branch);

        if (!applyParser(prev, in sample, out var next))
            return;

        if (sample.Payload != null && sample.Payload.Length != 0)
        {
            // The tick records that a payload was seen, which enables the FW302_03B seed path. The
            // pending snapshot is dropped because this result supersedes it.
            Interlocked.Exchange(ref _lastMpTickMs, Environment.TickCount64);
            lock (_sync)
                _pendingCycleSnapshot = null;
            PublishParsed(next);
            return;
        }

        // MC300 FW400 samples skip the alarm-word tracking and are staged as they are.
        if (branch == FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400)
        {
            lock (_sync)
                _pendingCycleSnapshot = next;
            return;
        }

        // 3) 알람 워드가 그대로이면 직전 스냅샷의 알람 이력을 유지합니다.
        var alarmWord = next.Alarm;
        if (alarmWord.HasValue)
        {
            bool changed;
            lock (_sync)
            {
                // Only a change of alarm word updates `_lastAlarmWord`. The first alarm after a
                // disconnect always counts as changed, because the stored value is null.
                changed = _lastAlarmWord != alarmWord.Value;
                if (changed)
                    _lastAlarmWord = alarmWord.Value;
            }

            // When the word is unchanged and the snapshot has no MC200 details, the five history
            // values are copied from the last published snapshot.
            if (!changed && last is not null && !next.HasMc200Details)
            {
                next = new DriverSnapshot(
                    next,
                    utcTime: next.UtcTime,
                    alarmHist1: last.AlarmHist1,
                    alarmHist2: last.AlarmHist2,
                    alarmHist3: last.AlarmHist3,
                    alarmHist4: last.AlarmHist4,
                    alarmHist5: last.AlarmHist5);
            }
        }

        lock (_sync)
            _pendingCycleSnapshot = next;
    }

    /// <summary>
    /// 사이클 종료 플러시 시 <see cref="DriverSnapshot.UtcTime"/>을 전달받은 시각으로 갱신합니다.
    /// </summary>
    private static DriverSnapshot RetimestampForCycleFlush(DriverSnapshot snap, DateTime utcTime)
    {
        // Only the telemetry values are copied from the flushed snapshot. Status, alarm, history
        // and range are passed as null or false, and all touch flags are false, so how they end up
        // is decided by the DriverSnapshot constructor.
        return new DriverSnapshot(
            snap,
            utcTime: utcTime,
            driverSts: null,
            servoOn: null,
            inPosition: null,
            touchInPosition: false,
            alarmOn: null,
            warningOn: null,
            internalCommandBusy: null,
            isSuppression: null,
            mpXStatus: null,
            touchAlarm: false,
            alarm: null,
            touchAlarmSub: false,
            alarmSub: null,
            din2Digits: null,
            commandPos: snap.CommandPos,
            currentPos: snap.CurrentPos,
            positionDelta: snap.PositionDelta,
            commandSpeedRaw: snap.CommandSpeedRaw,
            currentSpeedRaw: snap.CurrentSpeedRaw,
            commandCurrentRaw: snap.CommandCurrentRaw,
            currentCurrentRaw: snap.CurrentCurrentRaw,
            alarmHist1: null, alarmHist2: null, alarmHist3: null, alarmHist4: null, alarmHist5: null,
            autoTuning: null,
            commandSpeedRpm: snap.CommandSpeedRpm,
            currentSpeedRpm: snap.CurrentSpeedRpm,
            currentCurrentArms: snap.CurrentCurrentArms,
            commandCurrentArms: snap.CommandCurrentArms,
            limitAlarmStatus: null,
            inposRange: null,
            touchCommandCurrent: false,
            touchCommandPos: false,
            touchCurrentPos: false,
            touchCurrentSpeed: false,
            touchCurrentCurrent: false,
            touchPositionDelta: false);
    }

    /// <summary>
    /// Reads the connect result and branch from the session each time, so it must be called again
    /// whenever either may have changed.
    /// </summary>
    private void RebuildParser()
    {
        if (_info.CurrentConnectResult == null)
        {
            lock (_sync)
                _applyParser = null;

            return;
        }

        var branch = _info.RoutingFirmwareBranch;
        var parser = branch != FirmwareVersion.DriverFirmwareBranch.Unknown
            ? CreateApply(branch) : null;

        lock (_sync)
            _applyParser = parser;
    }

    /// <summary>
    /// Each call creates a fresh parser instance, so a rebuild also discards any state the old
    /// parser held. Branches not listed yield null.
    /// </summary>
    private static ApplyFn? CreateApply(FirmwareVersion.DriverFirmwareBranch branch) =>
        branch switch
        {
            FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400 => new ApplyFn(new Parser_Mc300_Fw400().TryApply),
            FirmwareVersion.DriverFirmwareBranch.Mc110_Fw000 => new ApplyFn(new Parser_Mc110_Fw000().TryApply),
            FirmwareVersion.DriverFirmwareBranch.Mc110_Fw210 => new ApplyFn(new Parser_Mc110_Fw210().TryApply),
            FirmwareVersion.DriverFirmwareBranch.Mc200_Fw300 => new ApplyFn(new Mc200Parser_Fw300().TryApply),
            FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J => new ApplyFn(new Mc200Parser_Fw301_01J().TryApply),
            FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01 => new ApplyFn(new Mc200Parser_Fw302_01().TryApply),
            FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B => new ApplyFn(new Mc200Parser_Fw302_03B().TryApply),
            _ => null
        };

    /// <summary>파싱된 스냅샷에 InPosition을 반영하여 발행합니다.</summary>
    private void PublishParsed(DriverSnapshot snap)
    {
        // PublishParsed does not merge with `_lastSnapshot`; the parsed snapshot replaces it whole
        // after InPosition is applied.
        if (_disposed) return;

        snap = ApplyInposIfNeeded(snap);

        lock (_sync)
            _lastSnapshot = snap;

        // Handler exceptions are swallowed so a failing subscriber cannot break the sample or
        // frame path.
        try { SnapshotUpdated?.Invoke(snap); }
        catch { /* ignore */ }
    }

    // 래치/병합형 발행: partial 필드는 null=유지
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S107:Methods should not have too many parameters", Justification = "Merge/latch API requires partial override fields.")]
    private void PublishMerge(
        DateTime utc,
        FirmwareVersion.DriverFirmwareBranch branch,
        bool touchAlarmSub = false,
        int? alarmSub = null,
        int? driverSts = null,
        bool? servoOn = null,
        bool? inPosition = null,
        bool? alarmOn = null,
        bool? warningOn = null,
        bool? internalCommandBusy = null,
        bool? isSuppression = null,
        uint? alarm = null,
        byte? din2Digits = null,
        long? commandPos = null,
        long? currentPos = null,
        long? positionDelta = null,
        int? commandSpeedRaw = null,
        int? currentSpeedRaw = null,
        int? commandCurrentRaw = null,
        int? currentCurrentRaw = null,
        double? currentSpeedRpm = null,
        double? commandCurrentArms = null,
        double? currentCurrentArms = null,
        int? alarmHist1 = null,
        int? alarmHist2 = null,
        int? alarmHist3 = null,
        int? alarmHist4 = null,
        int? alarmHist5 = null,
        byte? autoTuning = null,
        int? limitAlarmStatus = null,
        int? inposRange = null,
        bool touchCommandPos = false,
        bool touchCurrentPos = false,
        bool touchPositionDelta = false,
        bool touchCurrentSpeed = false,
        bool touchCurrentCurrent = false,
        bool touchCommandCurrent = false)
    {
        // Every merge path funnels through here. It uses the last snapshot of the same branch, or
        // else a new seed, as the base, then applies InPosition and stores the result. All of this
        // happens inside the lock so concurrent merges do not lose each other's fields.
        if (_disposed) return;

        // Any supplied range also refreshes the cache that InPosition computation falls back on,
        // clamped to at least 0.
        if (inposRange.HasValue)
            Volatile.Write(ref _cachedInposRange, Math.Max(0, inposRange.Value));

        DriverSnapshot snapOut;
        lock (_sync)
        {
            var prev = _lastSnapshot;
            // A last snapshot from another branch is ignored, and a seed for the current branch is
            // started instead.
            if (prev is not null && prev.Branch != branch)
                prev = null;
            prev ??= DriverSnapshot.CreateSeed(utc, branch);

            snapOut = new DriverSnapshot(
                prev,
                utc,
                driverSts,
                servoOn,
                inPosition,
                false,
                alarmOn,
                warningOn,
                internalCommandBusy,
                isSuppression,
                null,
                false,
                alarm,
                touchAlarmSub,
                alarmSub,
                din2Digits,
                commandPos,
                currentPos,
                positionDelta,
                commandSpeedRaw,
                currentSpeedRaw,
                commandCurrentRaw,
                currentCurrentRaw,
                alarmHist1, alarmHist2, alarmHist3, alarmHist4, alarmHist5,
                autoTuning,
                null,
                currentSpeedRpm,
                commandCurrentArms,
                currentCurrentArms,
                limitAlarmStatus,
                inposRange,
                touchCommandCurrent,
                touchCommandPos,
                touchCurrentPos,
                touchPositionDelta,
                touchCurrentSpeed,
                touchCurrentCurrent
            );
            snapOut = ApplyInposIfNeeded(snapOut);
            _lastSnapshot = snapOut;
        }

        // The event is raised outside the lock, so handlers may read LastSnapshot or start another
        // publish without deadlocking.
        try { SnapshotUpdated?.Invoke(snapOut); }
        catch { /* ignore */ }
    }

    /// <summary>
    /// Returns, in order, the raw word and the states of bits 0, 10, 10, 3 and 8.
    /// </summary>
    private static (int, bool, bool, bool, bool, bool) DecodeStatusBits_Old(int st)
    {
        var svMp1 = (st & 0x0001) != 0;
        var n2Mp1 = (st & 0x0008) != 0;
        var onMp1 = (st & 0x0100) != 0;
        // 0x0400 = alarm, as Parser_Mc110_Fw000 reads the same status word.
        var stillMp1 = (st & 0x0400) != 0;
        return (st, svMp1, stillMp1, stillMp1, n2Mp1, onMp1);
    }

    /// <summary>
    /// 둘 다 유효할 때만 <paramref name="snap"/>의 InPosition을 갱신합니다.
    /// </summary>
    private DriverSnapshot ApplyInposIfNeeded(DriverSnapshot snap)
    {
        // When a value is computed, the snapshot is rebuilt with that InPosition and the explicit
        // flag set. Otherwise it is returned unchanged.
        if (TryComputeInPositionFromDelta(snap, out var computed))
            return new DriverSnapshot(snap, utcTime: snap.UtcTime, inPosition: computed, touchInPosition: true);
        return snap;
    }

    /// <summary>
    /// MC300/FW302_03B는 드라이버가 inpos 비트로 내보내므로 delta로 재계산하지 않음.
    /// 그 밖의 분기는 R-in을 override, 스냅샷 값 또는 캐시 순으로 사용합니다.
    /// </summary>
    private bool TryComputeInPositionFromDelta(DriverSnapshot snap, out bool inpos)
    {
        inpos = false;

        // For these two branches, InPosition is never computed from the delta, so the driver's own
        // value stands.
        if (snap.Branch is FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400 or FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B)
            return false;

        // No InPosition is computed unless servo is known to be on; a null or false ServoOn skips
        // the computation.
        if (snap.ServoOn != true)
            return false;

        long posDiff;
        // An explicit delta wins. Otherwise the command minus current position is used; for
        // example, 1000 and 990 give 10. With neither available, nothing is computed.
        if (snap.PositionDelta is { } d)
            posDiff = d;
        else if (snap.CommandPos is { } cmd && snap.CurrentPos is { } cur)
            posDiff = cmd - cur;
        else
            return false;

        // An active override forces recomputation, even over an InPosition the snapshot already
        // carries.
        var ovr = Volatile.Read(ref _inposRangeOverride);
        if (ovr == int.MinValue)
        {
            // override가 없으면 이미 채워진 InPosition은 재계산하지 않습니다.
            if (snap.InPosition is not null)
                return false;
        }

        // Range source priority is override, then the snapshot's InposRange, then the cache. If
        // all three are absent, InPosition is left untouched.
        int range;
        if (ovr != int.MinValue)
            range = ovr;
        else if (snap.InposRange is { } iRange)
            range = iRange;
        else
        {
            var cached = Volatile.Read(ref _cachedInposRange);
            if (cached == int.MinValue)
                return false;
            range = cached;
        }

        range = Math.Max(0, range);
        inpos = GraphSignalMapper_Fw300.IsInPosition(posDiff, range, true);
        return true;
    }

    /// <summary>
    /// The unsigned compare rejects both negative and too-large indices in one test.
    /// </summary>
    private static bool TryReadInt32(IReadOnlyList<string> list, int idx, out int value)
    {
        value = 0;
        if (list is null) return false;
        if ((uint)idx >= (uint)list.Count) return false;
        return TryParseInt32Loose(list[idx], out value);
    }

    private static bool TryReadUInt32Bits(IReadOnlyList<string> list, int idx, out uint value)
    {
        value = 0;
        if (list is null) return false;
        if ((uint)idx >= (uint)list.Count) return false;
        return Fw300StatusAlarmCodec.TryParseBitWord32(list[idx], out value);
    }

    /// <summary>
    /// Signed parsing is delegated to the codec, the same one used for the status and alarm words.
    /// </summary>
    private static bool TryParseInt32Loose(string? s, out int value) =>
        Fw300StatusAlarmCodec.TryParseSignedBitWord32(s, out value);

    /// <summary>
    /// Sets the flag before detaching handlers, so any event already running returns early. Each
    /// unsubscribe is isolated so one failure does not stop the rest.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        try { _worker.SampleReceived -= Worker_SampleReceived; } catch { /* ignore */ }
        try { _events.ParameterListUpdated -= Session_ParameterListUpdated; } catch { /* ignore */ }
        try { _events.ConnectSnapshotUpdated -= Session_ConnectSnapshotUpdated; } catch { /* ignore */ }
        try { _events.Disconnected -= Session_Disconnected; } catch { /* ignore */ }
        try { _graphFeed.FrameReceived -= GraphFeed_FrameReceived; } catch { /* ignore */ }
    }
}
