/*
 * Runs one polling cycle per KickStreamingAsync call over a command transport, takes the first
 * line of each reply as a number or digit string, and raises SampleReceived for it. Every cycle
 * first reads five signed scalars. Then, only once the 100 ms status deadline has passed, it reads
 * the status word, the alarm word with its sub-code, the input pins and the alarm history, each
 * published only when it changed. Deadlines and retry counters live in the mutable AlarmPollState
 * field, which EnsureStreamingAsync must reset before kicks do anything. Each cycle ends with a
 * #CYCLE marker sample.
 */
using System.Globalization;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Drivers;

/// <summary>
/// 명령 송수신포트를 이용한 명령형 드라이버 스트리밍 포트 구현부
/// </summary>
public sealed class Mc300Streaming_Fw400 : IDriverStreamingPort, IAsyncDisposable
{
    private readonly ICommandTransport _transport;

    /// <summary>입력 핀 상태(Din) 조회 명령</summary>
    private const string CmdDin2Digits = "$i";

    /// <summary>
    /// Command name of the marker sample raised with empty text after every enabled cycle, so
    /// subscribers can tell a cycle has finished even when nothing changed.
    /// </summary>
    private const string CmdCycleEnd = "#CYCLE";

    /// <summary>
    /// Set by EnsureStreamingAsync and cleared by StopStreamingAsync; while false,
    /// KickStreamingAsync returns without sending anything.
    /// </summary>
    private bool _on;
    private AlarmPollState _poll;
    /// <summary>
    /// Last published alarm sub-code; null means none is known for the current alarm word, which
    /// makes the next alarm poll read the sub-code again.
    /// </summary>
    private uint? _publishedAlarmSubWord;

    public bool IsStreamingOn => _on;

    public event EventHandler<DriverSampleRaw>? SampleReceived;

    public Mc300Streaming_Fw400(ICommandTransport transport)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        // The constructor only seeds deadlines; polling stays off until EnsureStreamingAsync runs.
        _poll.Reset(Environment.TickCount64);
    }

    public Task EnsureStreamingAsync(CancellationToken ct = default)
    {
        _on = true;
        var now = Environment.TickCount64;
        _poll.Reset(now);
        // Resetting the last-published values makes the first polls after enabling publish status,
        // alarm, sub-code, pins and history again even if the driver reports the same values as
        // before.
        _publishedDriverStatusRaw = uint.MaxValue;
        _publishedAlarmWord = uint.MaxValue;
        _publishedAlarmSubWord = null;
        _publishedDin2DigitsText = "";
        Array.Clear(_publishedAlarmHist, 0, _publishedAlarmHist.Length);
        // Status, which gates all alarm, pin and history reads, and the first history read are due
        // 100 ms after enabling; pins wait 200 ms.
        _poll.NextStatusTick = now + AlarmPollState.POLL_STATUS_MS;
        _poll.NextDinTick = now + AlarmPollState.POLL_DIN_MS;
        _poll.NextHistoryTick = now + AlarmPollState.POLL_STATUS_MS; // 전원 ON 직후 첫 History 폴 예약
        _poll.HistRetryCount = 0;
        return Task.CompletedTask;
    }

    public Task StopStreamingAsync(CancellationToken ct = default)
    {
        _on = false;
        return Task.CompletedTask;
    }

    public async Task KickStreamingAsync(CancellationToken ct = default)
    {
        if (!_on)
            return;

        // The tick is taken once before the scalar reads, so every deadline check in this cycle
        // compares against the cycle's start even though the scalar round trips have already taken
        // time.
        var nowMs = Environment.TickCount64;

        await KickFastScalarAsync(ct).ConfigureAwait(false);
        await KickAlarmAndDinAsync(nowMs, ct).ConfigureAwait(false);

        // The marker is raised on every enabled cycle, including cycles where the status deadline
        // had not passed.
        PublishCycleEnd();
    }

    /// <summary>
    /// Nothing to release here; the transport is passed in from outside and is not disposed by this
    /// class.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    private async Task KickFastScalarAsync(CancellationToken ct)
    {
        // $E(편차), $R(시간), $Espd(목표속도), $Ecur(목표전류), $Rcur(실시간전류) — 신호부호 있는 정수
        var ve = await TryReadSignedLongAsync("$E", ct).ConfigureAwait(false);
        // A failed or unparsable read publishes nothing for that value; these scalars have no
        // duplicate guard, so each successful read is published every cycle.
        if (ve is { } eVal)
            Publish("$E", eVal.ToString(CultureInfo.InvariantCulture));

        var vr = await TryReadSignedLongAsync("$R", ct).ConfigureAwait(false);
        if (vr is { } rVal)
            Publish("$R", rVal.ToString(CultureInfo.InvariantCulture));

        var vspd = await TryReadSignedLongAsync("$Espd", ct).ConfigureAwait(false);
        if (vspd is { } espdVal)
            Publish("$Espd", espdVal.ToString(CultureInfo.InvariantCulture));

        var vecur = await TryReadSignedLongAsync("$Ecur", ct).ConfigureAwait(false);
        if (vecur is { } ecurVal)
            Publish("$Ecur", ecurVal.ToString(CultureInfo.InvariantCulture));

        var vrcur = await TryReadSignedLongAsync("$Rcur", ct).ConfigureAwait(false);
        if (vrcur is { } rcurVal)
            Publish("$Rcur", rcurVal.ToString(CultureInfo.InvariantCulture));
    }

    // 마지막으로 Publish한 값 — 같은 값이면 UI 재페인트 생략 (dupe-guard)
    private uint _publishedDriverStatusRaw = uint.MaxValue;
    /// <summary>
    /// Starts at uint.MaxValue, so the first alarm read after enabling always counts as a change.
    /// </summary>
    private uint _publishedAlarmWord = uint.MaxValue;
    private string _publishedDin2DigitsText = "";
    /// <summary>
    /// One slot per history command; null means nothing has been published for that slot yet, so
    /// any valid reading is sent.
    /// </summary>
    private readonly uint?[] _publishedAlarmHist = new uint?[5];

    private async Task KickAlarmAndDinAsync(long nowTick, CancellationToken ct)
    {
        // Everything below, including the pin and history polls, runs only once the status
        // deadline has passed. Example: a kick at tick 1050 with the deadline at 1100 reads
        // nothing here.
        if (nowTick < _poll.NextStatusTick)
            return;

        // $A(구동기 속성·운전상태) 폴
        var vSt = await TryReadUInt32BitsAsync(CmdDriverStatus, ct).ConfigureAwait(false);
        if (vSt is { } stRaw)
        {
            // Words wider than 14 bits are neither applied nor published, but the deadline still
            // advances; a failed read leaves the deadline unchanged, so the next kick retries at
            // once.
            if (stRaw <= AlarmPollState.DriverStatusMaxRaw)
            {
                var applied = _poll.ApplyStatusWithStability(stRaw);
                if (applied != _publishedDriverStatusRaw)
                {
                    _publishedDriverStatusRaw = applied;
                    Publish(CmdDriverStatus, applied.ToString(CultureInfo.InvariantCulture));
                }
            }

            _poll.NextStatusTick = nowTick + AlarmPollState.POLL_STATUS_MS;
        }

        var vAl = await TryReadUInt32BitsAsync(CmdAlarm, ct).ConfigureAwait(false);
        if (vAl is { } aw)
        {
            // A zero alarm word commits 0 for both word and sub-code without sending a sub-code
            // read.
            if (aw == 0u)
            {
                _poll.NextAlarmSubRetryTick = 0;
                CommitAlarmSnapshot(nowTick, 0u, 0u);
            }
            else if (_publishedAlarmSubWord == null || aw != _publishedAlarmWord)
            {
                // The sub-code is read only when the alarm word changed or no sub-code is known. A
                // uint.MaxValue reply is treated like a failed read.
                var vSub = await TryReadUInt32BitsAsync(CmdAlarmSub, ct).ConfigureAwait(false);
                if (vSub is { } sw && sw != uint.MaxValue)
                {
                    _poll.NextAlarmSubRetryTick = 0;
                    CommitAlarmSnapshot(nowTick, aw, sw);
                }
                else
                {
                    // A failed sub-code read schedules a retry 200 ms later, but a retry already
                    // pending keeps its earlier deadline; the alarm word is still committed,
                    // without a sub-code.
                    if (_poll.NextAlarmSubRetryTick == 0)
                        _poll.NextAlarmSubRetryTick = nowTick + 200;
                    CommitAlarmSnapshot(nowTick, aw, null);
                }
            }
            else
            {
                CommitAlarmSnapshot(nowTick, aw, null);
            }
        }

        // Example: the alarm word goes from 0 to 8 at tick 1000 and the sub-code read fails, so a
        // retry is due at 1200. From then on this block rereads it, rescheduling 200 ms ahead on
        // each failure, until one succeeds or the alarm word becomes 0 or unknown.
        if (_poll.NextAlarmSubRetryTick != 0 && nowTick >= _poll.NextAlarmSubRetryTick)
        {
            // The retry uses the last published alarm word rather than this cycle's read, which
            // may have failed.
            aw = _publishedAlarmWord;
            if (aw != 0u && aw != uint.MaxValue)
            {
                var vS = await TryReadUInt32BitsAsync(CmdAlarmSub, ct).ConfigureAwait(false);
                if (vS is { } swb && swb != uint.MaxValue)
                {
                    CommitAlarmSnapshot(nowTick, aw, swb);
                    _poll.NextAlarmSubRetryTick = 0;
                }
                else
                    _poll.NextAlarmSubRetryTick = nowTick + 200;
            }
            else
                _poll.NextAlarmSubRetryTick = 0;
        }

        // Din(입력 핀 상태)
        if (nowTick >= _poll.NextDinTick)
        {
            var vd = await TryReadDin2Async(CmdDin2Digits, ct).ConfigureAwait(false);
            // Unreadable or unchanged pin values are not republished; the 200 ms deadline advances
            // either way.
            if (!string.IsNullOrEmpty(vd) && !string.Equals(vd, _publishedDin2DigitsText, StringComparison.Ordinal))
            {
                _publishedDin2DigitsText = vd;
                Publish(CmdDin2Digits, vd);
            }
            _poll.NextDinTick = nowTick + AlarmPollState.POLL_DIN_MS;            
        }

        // 최근 알람 이력 — 유효값만 Publish, 200ms 재시도 최대 2회
        if (_poll.NextHistoryTick != 0 && nowTick >= _poll.NextHistoryTick)
            await KickAlarmHistoryAsync(nowTick, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Publishes the alarm word and sub-code only when they changed, and on a change to a zero
    /// alarm word clears the history and schedules a fresh history read. A null subOpt means the
    /// sub-code is unknown this cycle and leaves the published one alone.
    /// </summary>
    private void CommitAlarmSnapshot(long nowTick, uint alarmWord, uint? subOpt)
    {
        uint prevAlarm = _publishedAlarmWord;
        bool alarmChanged = alarmWord != prevAlarm;
        if (alarmChanged)
        {
            _publishedAlarmWord = alarmWord;
            Publish(CmdAlarm, alarmWord.ToString(CultureInfo.InvariantCulture));
            // stale $B 즉시 무효화 — 옛 sub가 토스트 소스로 계속 쓰이지 않도록
            if (alarmWord != 0u)
                _publishedAlarmSubWord = null;
        }

        // 알람 해제 시 이력 클리어 + 다음 폴링에 History 재조회 예약
        if (alarmWord == 0u && prevAlarm != 0u)
        {
            // Because the published word starts at uint.MaxValue, the first zero read after
            // enabling also counts as clearing. Setting NextHistoryTick to the current tick makes
            // the history read run later in this same cycle.
            Array.Clear(_publishedAlarmHist, 0, _publishedAlarmHist.Length);
            _poll.NextHistoryTick = nowTick;
            _poll.HistRetryCount = 0;
        }

        if (subOpt is not { } subVal)
            return;
        // A sub-code is republished when none is known, when the word changed (so 0 follows every
        // clearing), or when its value differs.
        if (_publishedAlarmSubWord == null || alarmChanged || subVal != _publishedAlarmSubWord.Value)
        {
            _publishedAlarmSubWord = subVal;
            Publish(CmdAlarmSub, subVal.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Reads all five history entries in one pass. A failed read marks the pass for retry, while a
    /// uint.MaxValue reply counts as empty and is skipped without retry. With HIST_RETRY_MAX at 2,
    /// a pass that keeps failing runs three times 200 ms apart, then scheduling stops until the
    /// next enable or alarm clearing.
    /// </summary>
    private async Task KickAlarmHistoryAsync(long nowTick, CancellationToken ct)
    {
        bool anyFail = false;
        for (int i = 0; i < CmdAlarmHist.Length; i++)
        {
            var cmd = CmdAlarmHist[i];
            var v = await TryReadUInt32BitsAsync(cmd, ct).ConfigureAwait(false);
            if (v is not { } hv)
            {
                anyFail = true;
                continue;
            }
            if (hv == uint.MaxValue)
                continue;
            // Slots already published with this value are skipped, so only changed entries are
            // sent.
            if (_publishedAlarmHist[i] == hv)
                continue;
            _publishedAlarmHist[i] = hv;
            Publish(cmd, hv.ToString(CultureInfo.InvariantCulture));
        }

        if (anyFail && _poll.HistRetryCount < AlarmPollState.HIST_RETRY_MAX)
        {
            _poll.HistRetryCount++;
            _poll.NextHistoryTick = nowTick + AlarmPollState.POLL_HIST_RETRY_MS;
        }
        else
        {
            _poll.NextHistoryTick = 0;
            _poll.HistRetryCount = 0;
        }
    }

    // 폴 텍스트를 SampleReceived 이벤트로 발행
    private void Publish(string cmd, string text)
    {
        // Exceptions thrown by subscribers are swallowed so a failing handler cannot abort the
        // poll cycle.
        try
        {
            SampleReceived?.Invoke(this, new DriverSampleRaw(DateTime.UtcNow, cmd, text));
        }
        catch
        {
        }
    }

    private void PublishCycleEnd()
    {
        try
        {
            SampleReceived?.Invoke(this, new DriverSampleRaw(DateTime.UtcNow, CmdCycleEnd, ""));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Any transport exception, including cancellation, becomes null, so the remaining reads of a
    /// cancelled cycle simply publish nothing. An empty first line also counts as no reply.
    /// </summary>
    private async Task<string?> TrySendReadTokenAsync(string cmd, CancellationToken ct)
    {
        try
        {
            var line = await _transport.SendAsync(cmd, 0, ct).ConfigureAwait(false);
            var t = FirstLineToken(line);
            return t.Length == 0 ? null : t;
        }
        catch
        {
            return null;
        }
    }

    private async Task<long?> TryReadSignedLongAsync(string cmd, CancellationToken ct)
    {
        var tok = await TrySendReadTokenAsync(cmd, ct).ConfigureAwait(false);
        if (tok == null)
            return null;
        if (!long.TryParse(tok, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
            return null;
        return v;
    }

    private async Task<uint?> TryReadUInt32BitsAsync(string cmd, CancellationToken ct)
    {
        var tok = await TrySendReadTokenAsync(cmd, ct).ConfigureAwait(false);
        if (tok == null)
            return null;
        // A token the codec rejects yields null, exactly like a failed send.
        if (!Fw300StatusAlarmCodec.TryParseBitWord32(tok, out var v))
            return null;
        return v;
    }

    private async Task<string?> TryReadDin2Async(string cmd, CancellationToken ct)
    {
        var tok = await TrySendReadTokenAsync(cmd, ct).ConfigureAwait(false);
        if (tok == null)
            return null;
        // The pin reply must fit a byte and is re-formatted as invariant decimal, so "007" is
        // published as "7" and a reply of 300 is dropped.
        if (!byte.TryParse(tok, NumberStyles.Integer, CultureInfo.InvariantCulture, out var b))
            return null;
        return b.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Keeps only the first line of a reply and trims spaces, tabs and NULs, e.g. " 42\r\nOK" gives
    /// "42"; null or empty input gives an empty string.
    /// </summary>
    private static string FirstLineToken(string raw)
    {
        if (string.IsNullOrEmpty(raw))
            return "";
        var i = raw.IndexOfAny(new[] { '\r', '\n' });
        var line = i >= 0 ? raw[..i] : raw;
        return line.Trim(' ', '\t', '\0');
    }

    // ---- 폴링 상태 ----

    private static string CmdOf(ParamContents_Fw300 c) =>
        ((int)c).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// These commands are the decimal text of the enum's integer values, unlike the $-prefixed
    /// commands used for the scalars and pins.
    /// </summary>
    private static readonly string CmdDriverStatus = CmdOf(ParamContents_Fw300.DRIVER_STS);
    private static readonly string CmdAlarm = CmdOf(ParamContents_Fw300.ALARM);
    private static readonly string CmdAlarmSub = CmdOf(ParamContents_Fw300.ALARM_SUB);
    /// <summary>
    /// Order matters: slot i of _publishedAlarmHist tracks CmdAlarmHist[i].
    /// </summary>
    private static readonly string[] CmdAlarmHist =
    {
        CmdOf(ParamContents_Fw300.ALARM_PREV),
        CmdOf(ParamContents_Fw300.ALARM_2T),
        CmdOf(ParamContents_Fw300.ALARM_3T),
        CmdOf(ParamContents_Fw300.ALARM_4T),
        CmdOf(ParamContents_Fw300.ALARM_5T),
    };

    /// <summary>
    /// Mutable struct held in a non-readonly field, so calls such as _poll.Reset change the field
    /// in place. Copying it into a local would lose every change made through the copy.
    /// </summary>
    private struct AlarmPollState
    {
        public const int POLL_STATUS_MS = 100;
        public const int POLL_DIN_MS = 200;
        public const int POLL_HIST_RETRY_MS = 200;
        public const int HIST_RETRY_MAX = 2;
        /// <summary>
        /// New alarm or limit bits are adopted once this many polls in a row have read them.
        /// </summary>
        private const int STATUS_STABLE_POLLS = 2;

        /// <summary>다음 History 조회 예약 Tick — 0이면 예약 없음</summary>
        public long NextHistoryTick;
        public int HistRetryCount;

        /// <summary>
        /// The status poll ignores status words wider than these 14 bits.
        /// </summary>
        public const uint DriverStatusMaxRaw = 0b11_1111_1111_1111u;
        public const uint BIT_SERVO_ON = 1u << 0;
        public const uint BIT_ALARM = 1u << 1;
        public const uint BIT_LIMIT = 1u << 2;
        /// <summary>
        /// Bits 1 and 2 are the only bits that go through the comparison in
        /// ApplyStatusWithStability; all other status bits come straight from the raw word.
        /// </summary>
        private const uint MASK_ALARM_BITS = BIT_ALARM | BIT_LIMIT;

        public long NextStatusTick;
        public long NextDinTick;
        public long NextAlarmSubRetryTick;

        // $A(구동기 속성·운전상태) Alarm/Limit 비트 후보 추적용
        public uint StatusStable;
        public uint StatusCandBits;
        public int StatusCandCount;

        /// <summary>
        /// Status and pin polls become due at once; zero retry and history ticks mean nothing is
        /// scheduled.
        /// </summary>
        public void Reset(long nowTick)
        {
            NextStatusTick = nowTick;
            NextDinTick = nowTick;
            NextAlarmSubRetryTick = 0;
            StatusStable = 0;
            StatusCandBits = 0;
            StatusCandCount = 0;
            NextHistoryTick = 0;
            HistRetryCount = 0;
        }

        /// <summary>
        /// Compares the alarm and limit bits of the new word with the stored word and stores the
        /// merged result as the new baseline. Changed bits stay a candidate, and the stored bits
        /// are kept, until STATUS_STABLE_POLLS polls in a row have read the same changed bits.
        /// </summary>
        public uint ApplyStatusWithStability(uint stRaw)
        {
            uint base0 = StatusStable;
            var observed = stRaw & MASK_ALARM_BITS;
            var stable = base0 & MASK_ALARM_BITS;
            if (observed == stable)
            {
                StatusCandBits = 0;
                StatusCandCount = 0;
            }
            else
            {
                if (observed == StatusCandBits)
                    StatusCandCount++;
                else
                {
                    StatusCandBits = observed;
                    StatusCandCount = 1;
                }

                if (StatusCandCount >= STATUS_STABLE_POLLS)
                {
                    stable = observed;
                    StatusCandBits = 0;
                    StatusCandCount = 0;
                }
            }

            // Example: stored 0b011 and raw 0b101 give observed 0b100, which is adopted on the
            // second such poll; kept is 0b001, so the result is then 0b101.
            var kept = stRaw & ~MASK_ALARM_BITS;
            var applied = kept | stable;
            StatusStable = applied;
            return applied;
        }
    }
}
