/*
 * Holds a motion program and its run settings as raw text, builds a fixed 200-line
 * ProgramDefinition from them, and hands it to ProgramRunEngine to start or stop a run. Engine
 * progress and finish callbacks are moved onto the SynchronizationContext captured at
 * construction. Driver state (connected, servo, alarm, in-position, in-position range) is
 * refreshed from connection events and the snapshot feed, with a status word in the parameter list
 * as fallback. Button actions set a busy flag around driver commands, and alarm reset and counter
 * clear run inside an I/O gate that suppresses streaming. Every state change ends in RaiseUi,
 * which collapses cross-thread notifications into one posted UiStateChanged.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.WinUI.Language;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalteVik.WinUI.ViewModels;

/// <summary>プログラム MDI 子画面（Form_Program.cs）用の ViewModel。UI 非依存。</summary>
public sealed class ProgramViewModel : IAsyncDisposable
{
    private readonly IConnectionInfoSource _info;
    private readonly IConnectionCommandService _commands;
    private readonly IConnectionEventSource _events;
    private readonly ProgramRunEngine _engine;
    /// <summary>
    /// Captured in the constructor. When the view model is built off a UI thread this is null, and
    /// every notification and callback then runs on whatever thread raised it.
    /// </summary>
    private readonly SynchronizationContext? _uiCtx;
    /// <summary>
    /// Not readonly because AttachSnapshotFeed can replace it. While it is null, driver state comes
    /// only from the parameter-list status word.
    /// </summary>
    private IDriverSnapshotFeed? _snapshots;

    public event EventHandler? UiStateChanged;

    /// <summary>プログラム実行が自然終了した（Teaching パネルへ通知する）。err が null なら成功。</summary>
    public event Action<string?>? RunCompleted;

    /// <summary>
    /// Volatile because command continuations resume off the UI thread (ConfigureAwait(false)) and
    /// snapshot callbacks write these flags while the UI thread reads them. _servoKnown stays false
    /// until a servo state has been read from a snapshot or the status word.
    /// </summary>
    volatile bool _connected;
    volatile bool _busy;
    volatile bool _servoOn;
    volatile bool _alarmActive;
    volatile bool _inPosition;
    volatile bool _servoKnown;
    volatile bool _running;

    bool _infinite;
    /// <summary>
    /// Editing blocks snapshot overwrites while the field has focus. Dirty is set by any user
    /// change and is cleared only when the connected state flips.
    /// </summary>
    volatile bool _inposRangeEditing;
    volatile bool _inposRangeDirty;
    /// <summary>
    /// 0 or 1, read and written only through Interlocked. A value of 1 means a UiStateChanged post
    /// is already queued.
    /// </summary>
    int _uiNotifyPosted;

    const string ReadOnlyMarker = "///";

    /// <summary>
    /// Starts at 1. ReplaceProgram, SetLineMode, MoveLine and ToggleLineFinish increment it;
    /// SetLinePositionOrCommand and SetLineSpeed do not.
    /// </summary>
    int _programRevision = 1;

    /// <summary>プログラム編集の世代カウンタ。編集のたびに単調増加する。</summary>
    public int ProgramRevision => _programRevision;

    /// <summary>
    /// Kept as untrimmed-then-trimmed text so partial input survives. It is parsed only in
    /// SnapshotProgramDefinition and ToggleRunAsync. _replay is the UI count, which is one more
    /// than the stored Replay.
    /// </summary>
    string _startNo = "1";
    string _endNo = "2";
    string _replay = "1";
    string _interval = "100";
    ProgramSpeedUnit _speedUnit = ProgramSpeedUnit.Percent;
    string _inpositionRange = "4";
    /// <summary>
    /// Progress counters shown during a run. They return to 0 whenever the run stops or finishes.
    /// </summary>
    int _nowStep;
    int _nowTimes;
    ProgramDefinition _program = ProgramDefinition.CreateDefault();

    /// <summary>高速ストリーミング共有ファンアウト動作中か（インジケータ非表示判定用）。</summary>
    public bool HighSpeedActive => _info.IsHighSpeedStreamingLeased;

    /// <summary>
    /// False when no snapshot feed is attached.
    /// </summary>
    bool HighSpeedInPositionActive => _snapshots?.IsHighSpeedInPositionActive ?? false;

    /// <summary>Servo / AlarmReset / InPos の状態インジケータを非表示。</summary>
    public bool StatusIndicatorsEnabled => !HighSpeedActive;

    /// <summary>
    /// During high-speed streaming, the alarm indicator stays enabled only when routing uses the
    /// Pf144DigitalLink firmware branch.
    /// </summary>
    public bool AlarmIndicatorEnabled =>
        StatusIndicatorsEnabled
        || _info.RoutingFirmwareBranch == FirmwareVersion.DriverFirmwareBranch.Pf144DigitalLink;

    public bool InPosIndicatorEnabled => StatusIndicatorsEnabled || HighSpeedInPositionActive;

    public bool Connected => _connected;
    public bool IsBusy => _busy;
    /// <summary>
    /// Buttons are enabled only while connected and no command is in flight.
    /// </summary>
    public bool CanOperate => _connected && !_busy;
    public bool ServoOn => _servoOn;
    public bool AlarmActive => _alarmActive;
    public bool InPosition => _inPosition;
    public bool Running => _running;

    /// <summary>ファイル I/O 等で利用する現在のプログラム。</summary>
    public ProgramDefinition Program => _program;

    public string RunButtonText => _running ? UiText.Program_RunButton_Stop : UiText.Program_RunButton_Run;

    public string NowStepText =>
        string.Format(CultureInfo.InvariantCulture, UiText.Program_NowStep_Format, _nowStep);

    public string NowTimesText =>
        string.Format(CultureInfo.InvariantCulture, UiText.Program_NowTimes_Format, _nowTimes);

    /// <summary>直近に接続した接続先の表示テキスト。ヘッダ 2 行目に表示する。</summary>
    public string HeaderText => _info.LastEndpoint?.DisplayText ?? UiText.Common_Dash;

    /// <summary>
    /// This setter trims the value, maps null to an empty string, and raises UiStateChanged only on
    /// a real change. EndNo, Replay and IntervalMs follow the same pattern.
    /// </summary>
    public string StartNo
    {
        get => _startNo;
        set
        {
            string v = (value ?? "").Trim();
            if (_startNo == v)
            {
                return;
            }

            _startNo = v;
            RaiseUi();
        }
    }

    public string EndNo
    {
        get => _endNo;
        set
        {
            string v = (value ?? "").Trim();
            if (_endNo == v)
            {
                return;
            }

            _endNo = v;
            RaiseUi();
        }
    }

    public string Replay
    {
        get => _replay;
        set
        {
            string v = (value ?? "").Trim();
            if (_replay == v)
            {
                return;
            }

            _replay = v;
            RaiseUi();
        }
    }

    public string IntervalMs
    {
        get => _interval;
        set
        {
            string v = (value ?? "").Trim();
            if (_interval == v)
            {
                return;
            }

            _interval = v;
            RaiseUi();
        }
    }

    /// <summary>
    /// Not trimmed or parsed, because it is a plain flag copied straight into the definition.
    /// </summary>
    public bool Infinite
    {
        get => _infinite;
        set
        {
            if (_infinite == value)
            {
                return;
            }

            _infinite = value;
            RaiseUi();
        }
    }

    public ProgramSpeedUnit SpeedUnit
    {
        get => _speedUnit;
        set
        {
            if (_speedUnit == value)
            {
                return;
            }

            _speedUnit = value;
            RaiseUi();
        }
    }

    /// <summary>
    /// Besides the usual trim-and-compare, this marks the range dirty. Later snapshots then stop
    /// replacing the user's value until the connected state next changes.
    /// </summary>
    public string InpositionRange
    {
        get => _inpositionRange;
        set
        {
            string v = (value ?? "").Trim();
            if (v == _inpositionRange)
            {
                return;
            }

            _inpositionRange = v;
            _inposRangeDirty = true;
            RaiseUi();
        }
    }

    /// <summary>InPos 幅欄のユーザ編集中フラグを設定する。true の間は定期スナップでの上書きを止める。</summary>
    public void SetInposRangeEditing(bool editing) => _inposRangeEditing = editing;

    /// <summary>
    /// Should be constructed on the UI thread so that _uiCtx captures its context. It subscribes
    /// first and then calls RefreshFromSources, so the initial flags reflect any connection that
    /// already exists.
    /// </summary>
    public ProgramViewModel(
        IConnectionInfoSource info,
        IConnectionCommandService commands,
        IConnectionEventSource events,
        ProgramRunEngine engine,
        IDriverSnapshotFeed? snapshots = null)
    {
        _info = info ?? throw new ArgumentNullException(nameof(info));
        _commands = commands ?? throw new ArgumentNullException(nameof(commands));
        _events = events ?? throw new ArgumentNullException(nameof(events));
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _uiCtx = SynchronizationContext.Current;

        _events.Connected += Session_OnState;
        _events.Disconnected += Session_OnState;
        _events.ParameterListUpdated += Session_OnState;
        _snapshots = snapshots;
        if (_snapshots != null)
        {
            _snapshots.SnapshotUpdated += Snapshots_SnapshotUpdated;
        }

        RefreshFromSources();
    }

    /// <summary>ファイルから取り込んだプログラムを反映する。</summary>
    public void ReplaceProgram(ProgramDefinition def)
    {
        // A null definition falls back to the default program. Neither the in-position range nor
        // its dirty flag is touched.
        _program = def ?? ProgramDefinition.CreateDefault();
        _startNo = _program.StartNo.ToString(CultureInfo.InvariantCulture);
        _endNo = _program.EndNo.ToString(CultureInfo.InvariantCulture);
        // The stored Replay counts extra repeats and the UI counts total runs. For example, stored
        // 0 is shown as "1" and stored 2 as "3".
        _replay = (_program.Replay + 1).ToString(CultureInfo.InvariantCulture);
        _interval = _program.IntervalMs.ToString(CultureInfo.InvariantCulture);
        _infinite = _program.Infinite;
        _speedUnit = _program.SpeedUnit;
        _programRevision++;
        RaiseUi();
    }

    /// <summary>表示用スナップショットフィードを後から差し替える（主に DI 組み合わせの後付け）。</summary>
    public void AttachSnapshotFeed(IDriverSnapshotFeed? feed)
    {
        // Does nothing for null or for the feed already attached, so the handler is never
        // subscribed twice.
        if (feed == null)
        {
            return;
        }

        if (ReferenceEquals(_snapshots, feed))
        {
            return;
        }

        // Errors while unsubscribing the old feed are swallowed so the swap always completes.
        try
        {
            if (_snapshots != null)
            {
                _snapshots.SnapshotUpdated -= Snapshots_SnapshotUpdated;
            }
        }
        catch
        {
        }

        _snapshots = feed;
        try
        {
            _snapshots.SnapshotUpdated += Snapshots_SnapshotUpdated;
        }
        catch
        {
        }

        // Pulls the new feed's LastSnapshot right away instead of waiting for its next update.
        RefreshFromSources();
    }

    /// <summary>現在の画面状態から保存用プログラム定義を組み立てる（レガシー 200 行固定）。</summary>
    public ProgramDefinition SnapshotProgramDefinition()
    {
        // Text that does not parse falls back to 1 for start and 2 for end, and both are clamped
        // to 1..200. For example, "250" becomes 200 and "0" becomes 1.
        int start = NormalizeInt(_startNo, 1, 1, ProgramDefinition.MaxLines);
        int end = NormalizeInt(_endNo, 2, 1, ProgramDefinition.MaxLines);
        // Empty or invalid text gives 1, which is stored as 0. A UI value of "3" is stored as 2.
        int repeatUi = NormalizeInt(_replay, 1, 1, int.MaxValue);
        int repeatStored = Math.Max(0, repeatUi - 1);
        // Only negatives are clamped (to 0), and invalid text becomes 100.
        int interval = NormalizeInt(_interval, 100, 0, int.MaxValue);
        // Copies up to the first 200 lines and pads any gap with empty (None) lines numbered i+1.
        // Lines beyond 200 are dropped.
        ProgramLine[] src = _program.Lines?.ToArray() ?? Array.Empty<ProgramLine>();
        ProgramLine[] fixed200 = new ProgramLine[ProgramDefinition.MaxLines];
        for (int i = 0; i < fixed200.Length; i++)
        {
            fixed200[i] = i < src.Length
                ? src[i]
                : new ProgramLine(i + 1, ProgramLineMode.None, "", "", ProgramFinishMode.Inpos);
        }

        return new ProgramDefinition(
            start,
            end,
            repeatStored,
            interval,
            _infinite,
            _speedUnit,
            fixed200);
    }

    /// <summary>ファイル I/O 用に行モードを更新する。</summary>
    public void SetLineMode(int index0, ProgramLineMode mode)
    {
        // The uint cast rejects negatives and values of 200 or more in one compare, because -1
        // becomes 4294967295.
        if ((uint)index0 >= ProgramDefinition.MaxLines)
        {
            return;
        }

        // Works on a copy so the previous ProgramDefinition is left unchanged. The result is
        // swapped in with a record `with` copy.
        ProgramLine[] lines = _program.Lines.ToArray();
        ProgramLine row = lines[index0];
        if (mode == ProgramLineMode.None)
        {
            // Switching to None clears position and speed and resets Finish to Inpos.
            lines[index0] = new ProgramLine(row.No, ProgramLineMode.None, "", "", ProgramFinishMode.Inpos);
        }
        else
        {
            string speed = (row.Speed ?? "").Trim();
            // A read-only line always carries the marker as its speed. Leaving read-only mode
            // clears the marker, so it never remains as a speed on an editable line.
            if (mode == ProgramLineMode.Raw)
            {
                speed = ReadOnlyMarker;
            }
            else if (speed == ReadOnlyMarker)
            {
                speed = "";
            }

            lines[index0] = row with { Mode = mode, Speed = speed };
        }

        _program = _program with { Lines = lines };
        _programRevision++;
        RaiseUi();
    }

    /// <summary>ファイル I/O 用に位置／コマンドを更新する。</summary>
    public void SetLinePositionOrCommand(int index0, string value)
    {
        // Writes the trimmed value only. Unlike the mode edit, it neither bumps ProgramRevision
        // nor raises UiStateChanged.
        if ((uint)index0 >= ProgramDefinition.MaxLines)
        {
            return;
        }

        ProgramLine[] lines = _program.Lines.ToArray();
        lines[index0] = lines[index0] with { PositionOrCommand = (value ?? "").Trim() };
        _program = _program with { Lines = lines };
    }

    /// <summary>ファイル I/O 用に速度を更新する。</summary>
    public void SetLineSpeed(int index0, string value)
    {
        if ((uint)index0 >= ProgramDefinition.MaxLines)
        {
            return;
        }

        ProgramLine[] lines = _program.Lines.ToArray();
        ProgramLine row = lines[index0];
        string v = (value ?? "").Trim();
        // Same marker rule as SetLineMode: a read-only line's speed is pinned to the marker
        // whatever is typed, and a typed marker on any other line becomes empty.
        if (row.Mode == ProgramLineMode.Raw)
        {
            v = ReadOnlyMarker;
        }
        else if (v == ReadOnlyMarker)
        {
            v = "";
        }

        lines[index0] = row with { Speed = v };
        _program = _program with { Lines = lines };
    }

    /// <summary>From の行を To の位置へ移動し、行番号を振り直す。Lines は常に 200 件に保つ。</summary>
    public void MoveLine(int fromIndex0, int toIndex0)
    {
        // Out-of-range or equal indexes are a no-op.
        if ((uint)fromIndex0 >= ProgramDefinition.MaxLines || (uint)toIndex0 >= ProgramDefinition.MaxLines || fromIndex0 == toIndex0)
        {
            return;
        }

        ProgramLine[] src = _program.Lines?.ToArray() ?? Array.Empty<ProgramLine>();
        ProgramLine[] lines = src;
        // Pads to 200 lines first so both indexes are valid in the array that gets shifted.
        if (lines.Length < ProgramDefinition.MaxLines)
        {
            ProgramLine[] next = new ProgramLine[ProgramDefinition.MaxLines];
            for (int k = 0; k < next.Length; k++)
            {
                next[k] = k < lines.Length
                    ? lines[k]
                    : new ProgramLine(k + 1, ProgramLineMode.None, "", "", ProgramFinishMode.Inpos);
            }

            lines = next;
        }

        // Moving from 2 to 5 copies elements 3..5 down to 2..4 and puts the saved line at 5.
        // Moving from 5 to 2 copies elements 2..4 up to 3..5 and puts it at 2. Array.Copy handles
        // the overlapping ranges.
        ProgramLine tmp = lines[fromIndex0];
        if (toIndex0 > fromIndex0)
        {
            Array.Copy(lines, fromIndex0 + 1, lines, fromIndex0, toIndex0 - fromIndex0);
        }
        else
        {
            Array.Copy(lines, toIndex0, lines, toIndex0 + 1, fromIndex0 - toIndex0);
        }

        lines[toIndex0] = tmp;
        // Renumbers every line so that No always equals its index plus one after the move.
        for (int i = 0; i < lines.Length; i++)
        {
            lines[i] = lines[i] with { No = i + 1 };
        }

        _program = _program with { Lines = lines };
        _programRevision++;
        RaiseUi();
    }

    /// <summary>Finish の Inpos⇔Time をトグルする。</summary>
    public void ToggleLineFinish(int index0)
    {
        // Any finish mode other than Inpos toggles to Inpos.
        if ((uint)index0 >= ProgramDefinition.MaxLines)
        {
            return;
        }

        ProgramLine[] lines = _program.Lines.ToArray();
        ProgramFinishMode nextFinish =
            lines[index0].Finish == ProgramFinishMode.Inpos
                ? ProgramFinishMode.Time
                : ProgramFinishMode.Inpos;
        lines[index0] = lines[index0] with { Finish = nextFinish };
        _program = _program with { Lines = lines };
        _programRevision++;
        RaiseUi();
    }

    /// <summary>
    /// Returns default instead of throwing when Lines is null or the index is outside the list.
    /// This check is against the actual count, not the fixed 200.
    /// </summary>
    public ProgramLine GetLine(int index0)
    {
        if (_program.Lines == null)
        {
            return default;
        }

        if ((uint)index0 >= (uint)_program.Lines.Count)
        {
            return default;
        }

        return _program.Lines[index0];
    }

    // ----------------------- ボタンアクション -----------------------

    public async Task<string?> ToggleServoAsync(CancellationToken ct = default)
    {
        // The target is taken from the cached _servoOn flag. The command runs without the I/O gate
        // used by SendAtomicAsync, and its error text is returned unchanged.
        bool target = !_servoOn;
        SetBusy(true);
        try
        {
            string? r = await _commands.SetServoStateAsync(target, ct).ConfigureAwait(false);
            RefreshFromSources();
            return r;
        }
        finally
        {
            SetBusy(false);
        }
    }

    public async Task<string?> AlarmResetAsync(CancellationToken ct = default)
    {
        // Any failure text, including cancellation, is replaced with one fixed alarm-reset
        // message. Null still means success.
        string? r = await SendAtomicAsync(
            static (dp, c) => dp.AlarmResetAsync(c),
            ct).ConfigureAwait(false);
        return r == null ? null : AppText.Err_Control_AlarmResetFailed;
    }

    public Task<string?> CounterClearAsync(CancellationToken ct = default)
    {
        // When servo is on, off, clear and on are sent inside one gate so no streaming traffic can
        // come between them. If servo state cannot be determined, only the clear is sent.
        if (TryGetServoOn(out bool on) && on)
        {
            return SendAtomicAsync(async (dp, c) =>
            {
                await dp.ServoOffAsync(c).ConfigureAwait(false);
                await dp.CounterClearAsync(c).ConfigureAwait(false);
                await dp.ServoOnAsync(c).ConfigureAwait(false);
            }, ct);
        }

        return SendAtomicAsync(static (dp, c) => dp.CounterClearAsync(c), ct);
    }

    public async Task<string?> ToggleRunAsync(CancellationToken ct = default)
    {
        // Start validation runs in order: connected, servo known and on, start and end parse,
        // repeat parses and is at least 1, interval parses, and in-position range parses. The
        // first failure returns its message and nothing is sent.
        if (!_connected)
        {
            return AppText.Dialog_Msg_DriverNotConnected;
        }

        if (!_running)
        {
            if (!TryGetServoOn(out bool on) || !on)
            {
                return AppText.Err_Control_ServoOff;
            }

            // Start and end only need to parse here. Out-of-range values are clamped later by
            // SnapshotProgramDefinition.
            if (!int.TryParse(_startNo.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
                || !int.TryParse(_endNo.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            {
                return AppText.Err_Program_RangeRequired;
            }

            if (!int.TryParse(_replay.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int repeatOrZero))
            {
                return AppText.Err_Program_RepeatRequired;
            }

            if (repeatOrZero < 1)
            {
                return AppText.Err_Program_RepeatRequired;
            }

            if (!int.TryParse(_interval.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            {
                return AppText.Err_Program_IntervalRequired;
            }

            // The in-position range is passed to the request as parsed, with no clamping.
            if (!int.TryParse(_inpositionRange.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int inpos))
            {
                return AppText.Err_Program_InposRangeRequired;
            }

            // The definition is built from the current text fields before busy is set. Later edits
            // do not affect the running program.
            ProgramDefinition def = SnapshotProgramDefinition();
            _running = true;
            SetBusy(true);
            string? err;
            bool started = false;
            try
            {
                // The engine reports through UpdateRunProgressCore and OnRunFinished, which may be
                // called from another thread.
                err = await _engine.StartAsync(
                    new ProgramRunRequest(def, inpos),
                    UpdateRunProgressCore,
                    OnRunFinished,
                    ct).ConfigureAwait(false);
                started = err == null;
            }
            finally
            {
                if (!started)
                {
                    _running = false;
                }

                SetBusy(false);
            }

            if (err != null)
            {
                return err;
            }

            // Running is set before StartAsync so an early finish callback can clear it. A start
            // failure leaves the view in the stopped state.
            RaiseUi();
            return null;
        }

        // Stop path: if the engine returns an error, _running and the counters are left unchanged.
        SetBusy(true);
        string? stopErr;
        try
        {
            stopErr = await _engine.StopAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            SetBusy(false);
        }

        if (stopErr != null)
        {
            return stopErr;
        }

        _running = false;
        _nowStep = 0;
        _nowTimes = 0;
        RaiseUi();
        return null;
    }

    /// <summary>
    /// Runs inline when there is no captured context or when already on the UI thread, and posts
    /// otherwise. Negative values are clamped to 0, and an unchanged pair raises nothing.
    /// </summary>
    private void UpdateRunProgressCore(int nowStep, int nowTimes)
    {
        if (_uiCtx == null || SynchronizationContext.Current == _uiCtx)
        {
            ApplyRunProgress();
            return;
        }

        _uiCtx.Post(_ => ApplyRunProgress(), null);

        void ApplyRunProgress()
        {
            int s = Math.Max(0, nowStep);
            int t = Math.Max(0, nowTimes);
            if (_nowStep == s && _nowTimes == t)
            {
                return;
            }

            _nowStep = s;
            _nowTimes = t;
            RaiseUi();
        }
    }

    /// <summary>
    /// The guard keeps a finish that arrives after a manual stop, or a second finish, from raising
    /// another notification.
    /// </summary>
    private void NotifyRunFinished()
    {
        if (!_running)
        {
            return;
        }

        _running = false;
        _nowStep = 0;
        _nowTimes = 0;
        RaiseUi();
    }

    /// <summary>
    /// Unlike progress, this always posts when a context exists, even if already on the UI thread.
    /// Exceptions from RunCompleted handlers are swallowed.
    /// </summary>
    private void OnRunFinished(string? err)
    {
        if (_uiCtx == null)
        {
            NotifyFinished();
            return;
        }

        _uiCtx.Post(_ => NotifyFinished(), null);

        void NotifyFinished()
        {
            NotifyRunFinished();
            try
            {
                RunCompleted?.Invoke(err);
            }
            catch
            {
            }
        }
    }

    /// <summary>フォームクローズ時の安全停止。</summary>
    public async Task StopForSafetyAsync()
    {
        // Does nothing unless a run is active.
        if (!_running)
        {
            return;
        }

        string? err = null;
        try
        {
            err = await _engine.StopAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
        }

        // An exception from StopAsync leaves err null, so the view still resets to stopped. A
        // returned error string keeps _running set.
        if (err == null)
        {
            _running = false;
            _nowStep = 0;
            _nowTimes = 0;
            RaiseUi();
        }
    }

    // ----------------------- 内部ヘルパ -----------------------

    private async Task<string?> SendAtomicAsync(
        Func<IDriverPort, CancellationToken, Task> op,
        CancellationToken ct)
    {
        // The gate is entered before the connection check, and the check reads the port, connect
        // result and transport all inside the gate. The gate is released when the try block ends,
        // before busy is cleared.
        SetBusy(true);
        try
        {
            await using var gate = await _commands.EnterIoAndSuppressStreamingAsync(ct)
                .ConfigureAwait(false);
            var dp = _info.CurrentDriverPort;
            if (dp == null || _info.CurrentConnectResult == null || _info.CommandTransport == null)
            {
                return AppText.Dialog_Msg_DriverNotConnected;
            }

            await op(dp, ct).ConfigureAwait(false);
            RefreshFromSources();
            return null;
        }
        catch (OperationCanceledException)
        {
            return AppText.Msg_Canceled;
        }
        catch (Exception ex)
        {
            RefreshFromSources();
            return ex.Message;
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Connected only when transport, driver port and connect result are all present.
    /// </summary>
    private bool ComputeConnected() =>
        _info.CommandTransport != null
        && _info.CurrentDriverPort != null
        && _info.CurrentConnectResult != null;

    /// <summary>
    /// DriverActivityPolicy computes the four flags from the current state, the snapshot, the
    /// high-speed mode and the firmware branch. It returns true only when the result differs from
    /// the current state.
    /// </summary>
    private bool ApplySnapshotToState(DriverSnapshot snap, bool highSpeed)
    {
        DriverActivity before = new DriverActivity(_servoKnown, _servoOn, _alarmActive, _inPosition);
        DriverActivity next = DriverActivityPolicy.Compute(
            before,
            snap,
            highSpeed,
            HighSpeedInPositionActive,
            _info.RoutingFirmwareBranch);
        if (next == before)
        {
            return false;
        }

        _servoKnown = next.ServoKnown;
        _servoOn = next.ServoOn;
        _alarmActive = next.AlarmActive;
        _inPosition = next.InPosition;
        return true;
    }

    /// <summary>
    /// Called from the feed's thread. The in-position range is taken from the snapshot only outside
    /// high-speed streaming.
    /// </summary>
    private void Snapshots_SnapshotUpdated(DriverSnapshot snap)
    {
        if (snap == null)
        {
            return;
        }

        bool changed = ApplySnapshotToState(snap, HighSpeedActive);
        if (!HighSpeedActive)
        {
            changed |= TryUpdateInposRangeFromSnapshot(snap);
        }

        if (changed)
        {
            RaiseUi();
        }
    }

    private void RefreshFromSources()
    {
        bool changed = false;
        bool connectedNow = ComputeConnected();
        if (_connected != connectedNow)
        {
            // A connection change clears the dirty flag, so after a reconnect the driver's
            // in-position range can show again.
            _connected = connectedNow;
            _inposRangeDirty = false;
            changed = true;
        }

        // When a snapshot exists it is the only source, and the method returns without reading the
        // status word.
        DriverSnapshot? lastSnap = _snapshots?.LastSnapshot;
        if (lastSnap != null)
        {
            changed |= ApplySnapshotToState(lastSnap, HighSpeedActive);
            if (!HighSpeedActive)
            {
                changed |= TryUpdateInposRangeFromSnapshot(lastSnap);
            }

            if (changed)
            {
                RaiseUi();
            }

            return;
        }

        // Fallback path: bit 0 of the status word is read as servo-on and bit 8 as in-position.
        // For example, 257 gives servo on and in position, while 1 gives servo on and not in
        // position.
        if (TryGetDriverStatusWord(out int raw))
        {
            bool servoOn = (raw & 1) != 0;
            bool inpos = ((raw >> 8) & 1) != 0;
            if (_servoOn != servoOn)
            {
                _servoOn = servoOn;
                changed = true;
            }

            if (_inPosition != inpos)
            {
                _inPosition = inpos;
                changed = true;
            }

            if (!_servoKnown)
            {
                _servoKnown = true;
                changed = true;
            }

            // Alarm state comes only from HighSpeedAlarmPolicy's cache. When the cache has no
            // value, an active alarm is cleared.
            bool alarmFromCache = HighSpeedAlarmPolicy.TryGetAlarmActiveFromCache(_info, out bool alarmCached);
            if (alarmFromCache)
            {
                if (_alarmActive != alarmCached)
                {
                    _alarmActive = alarmCached;
                    changed = true;
                }
            }
            else if (_alarmActive)
            {
                _alarmActive = false;
                changed = true;
            }
        }

        if (changed)
        {
            RaiseUi();
        }
    }

    /// <summary>
    /// The range is left alone while running, while busy, while the user is editing, or after a
    /// user change. It is also left alone when the snapshot has no range or the text already
    /// matches.
    /// </summary>
    private bool TryUpdateInposRangeFromSnapshot(DriverSnapshot snap)
    {
        if (_running || _busy)
        {
            return false;
        }

        if (_inposRangeEditing)
        {
            return false;
        }

        if (_inposRangeDirty)
        {
            return false;
        }

        int? range = snap?.InposRange;
        if (!range.HasValue)
        {
            return false;
        }

        string next = range.Value.ToString(CultureInfo.InvariantCulture);
        if (_inpositionRange == next)
        {
            return false;
        }

        _inpositionRange = next;
        return true;
    }

    /// <summary>
    /// Checks in order: the cached flag once it is known, then the last snapshot's ServoOn, then
    /// bit 0 of the status word. The first hit is cached as known.
    /// </summary>
    private bool TryGetServoOn(out bool on)
    {
        on = false;
        if (_servoKnown)
        {
            on = _servoOn;
            return true;
        }

        DriverSnapshot? snap = _snapshots?.LastSnapshot;
        if (snap is not null)
        {
            if (snap.ServoOn.HasValue)
            {
                on = snap.ServoOn.Value;
                _servoOn = on;
                _servoKnown = true;
                return true;
            }
        }

        if (TryGetDriverStatusWord(out int raw))
        {
            on = (raw & 1) != 0;
            _servoOn = on;
            _servoKnown = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false for a missing or empty list, a list too short for the fixed index, or an entry
    /// that does not parse as an integer.
    /// </summary>
    private bool TryGetDriverStatusWord(out int status)
    {
        status = 0;
        IReadOnlyList<string>? list = _info.CurrentParameterList;
        if (list is null || list.Count == 0)
        {
            return false;
        }

        const int driverStatusIndex = 426;
        if ((uint)driverStatusIndex >= (uint)list.Count)
        {
            return false;
        }

        string t = (list[driverStatusIndex] ?? "").Trim();
        return int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out status);
    }

    private void Session_OnState(object? sender, EventArgs e) => RefreshFromSources();

    /// <summary>
    /// Skipping unchanged values keeps repeated busy toggles from producing extra notifications.
    /// </summary>
    private void SetBusy(bool busy)
    {
        if (_busy == busy)
        {
            return;
        }

        _busy = busy;
        RaiseUi();
    }

    /// <summary>
    /// Invalid text takes the fallback, and the fallback is clamped too. For example, ("abc", 2, 1,
    /// 200) gives 2 and ("-5", 1, 1, 200) gives 1.
    /// </summary>
    private static int NormalizeInt(string s, int fallback, int min, int max)
    {
        if (!int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
        {
            v = fallback;
        }

        if (v < min)
        {
            v = min;
        }

        if (v > max)
        {
            v = max;
        }

        return v;
    }

    /// <summary>
    /// Off the UI thread, Exchange sets the flag. If it was already 1, a post is pending and this
    /// call is dropped. The posted callback clears the flag before invoking, so changes after that
    /// schedule a new post.
    /// </summary>
    private void RaiseUi()
    {
        SynchronizationContext? ctx = _uiCtx;
        if (ctx != null && SynchronizationContext.Current != ctx)
        {
            if (Interlocked.Exchange(ref _uiNotifyPosted, 1) != 0)
            {
                return;
            }

            ctx.Post(_ =>
            {
                Interlocked.Exchange(ref _uiNotifyPosted, 0);
                EventHandler? handler = UiStateChanged;
                if (handler is null)
                {
                    return;
                }

                try
                {
                    handler(this, EventArgs.Empty);
                }
                catch
                {
                }
            }, null);
            return;
        }

        // On the UI thread, or when no context was captured, handlers run synchronously. Their
        // exceptions are swallowed in both paths.
        var handlerSync = UiStateChanged;
        if (handlerSync is null)
        {
            return;
        }

        try
        {
            handlerSync(this, EventArgs.Empty);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Only removes event subscriptions, each guarded on its own. It does not stop a running
    /// program; StopForSafetyAsync handles that.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        try
        {
            _events.Connected -= Session_OnState;
        }
        catch
        {
        }

        try
        {
            _events.Disconnected -= Session_OnState;
        }
        catch
        {
        }

        try
        {
            _events.ParameterListUpdated -= Session_OnState;
        }
        catch
        {
        }

        try
        {
            if (_snapshots != null)
            {
                _snapshots.SnapshotUpdated -= Snapshots_SnapshotUpdated;
            }
        }
        catch
        {
        }

        return ValueTask.CompletedTask;
    }
}
