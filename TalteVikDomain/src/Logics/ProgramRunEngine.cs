/*
 * Runs a numbered range of program lines against the connected driver on a background task, with
 * only one run or start in progress at a time. StartAsync checks the program and connection,
 * claims the run slot under _sync, and writes a temporary in-position range. It then launches
 * RunLoopAsync under a program-running lease. RunLoopAsync polls about every 30 ms: it aborts on
 * alarm or servo-off, waits for readiness, and sends the next line once the previous line's finish
 * condition and the interval are met. StopAsync, also fired by the session's StopRequested event,
 * cancels the shared token and sends a drive stop. Every exit path restores changed parameters
 * through ExecutionScope and reports the result through onFinished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics;

/// <summary>
/// プログラム実行エンジン。
///
/// ProgramRunEngine は「ドライバと直接通信して指令とポーリングを行う実行エンジン」です。
/// </summary>
public sealed partial class ProgramRunEngine
{
    private readonly IConnectionInfoSource                            _info;
    private readonly IConnectionCommandService                        _commands;
    private readonly IConnectionEventSource                           _events;
    private readonly IDriverSnapshotFeed                              _feed;
    /// <summary>
    /// Linked to the caller's token in StartAsync and cancelled by StopAsync. Whichever path ends
    /// the run or the failed start disposes it and clears it.
    /// </summary>
    private          CancellationTokenSource?                         _cts;
    /// <summary>
    /// A non-null, incomplete task means a run is active and further starts are refused.
    /// </summary>
    private          Task?                                            _runTask;
    /// <summary>
    /// True from claiming the run slot until _runTask is set, while the in-position range is being
    /// written. In this window StopAsync can only cancel; it has no task to await.
    /// </summary>
    private          bool                                             _starting;
    /// <summary>
    /// Set by StopAsync before it cancels, so the run task can tell a requested stop (finishes with
    /// no error) from cancellation through the caller's token. It is read on the background task,
    /// hence volatile.
    /// </summary>
    private volatile bool                                             _stopRequested;
    /// <summary>
    /// Guards _cts, _runTask and _starting together, so the busy check and the stop check each see
    /// a consistent set.
    /// </summary>
    private readonly object                                           _sync = new();

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public ProgramRunEngine(
        IConnectionInfoSource                            info,
        IConnectionCommandService                        commands,
        IConnectionEventSource                           events,
        IDriverSnapshotFeed                              feed)
    {
        _info                = info                ?? throw new ArgumentNullException(nameof(info));
        _commands            = commands            ?? throw new ArgumentNullException(nameof(commands));
        _events              = events              ?? throw new ArgumentNullException(nameof(events));
        _feed                = feed                ?? throw new ArgumentNullException(nameof(feed));
        // Every stop request from the session is routed to StopAsync for as long as the engine
        // exists.
        _events.StopRequested += Session_StopRequested;
    }

    /// <summary>
    /// 切断やリセット時にプログラム停止が要求されたら、実行中のプログラムも止める。
    /// </summary>
    private void Session_StopRequested(object? sender, EventArgs e)
    {
        // The stop is started but not awaited, so the handler returns at once even while a run is
        // still ending.
        try
        {
            // UI を触らない停止要求だけを投げる。開始途中・実行途中のどちらでも止める。
            _ = StopAsync(CancellationToken.None).ContinueWith(
                static _ => { },
                TaskScheduler.Default);
        }
        catch
        {
            // 切断・リセット側の処理を妨げない。
        }
    }

    /// <summary>
    /// プログラム実行を開始する。
    /// </summary>
    public async Task<string?> StartAsync(
        ProgramRunRequest req,
        Action<int, int>? progress,
        Action<string?>? onFinished,
        CancellationToken ct)
    {
        // Returns null once the run has been launched, and an error message otherwise. The outcome
        // of the run itself arrives only through onFinished.
        if (req.Program.Lines == null || req.Program.Lines.Count == 0)
            return AppText.Err_Program_Empty;

        if (_info.CurrentConnectResult == null ||
            _info.CommandTransport == null ||
            _info.CurrentDriverPort == null)
        {
            return AppText.Dialog_Msg_DriverNotConnected;
        }

        if (ContainsMotionLines(req.Program) &&
            !OperationModePolicy.TryEnsureInternalCommandAllowed(_info, out var modeErr))
        {
            return modeErr;
        }

        // Every line in range is built up front, so a malformed line fails before any driver
        // parameter is changed.
        var validateErr = ValidateProgram(req.Program);
        if (validateErr != null)
            return validateErr;

        CancellationToken token;
        lock (_sync)
        {
            // A second start while one is preparing or running is refused rather than queued.
            if (_starting || (_runTask != null && !_runTask.IsCompleted))
                return AppText.Msg_Busy;
            // Cleared so that a stop from an earlier run cannot make cancellation of this run look
            // requested.
            _stopRequested = false;
            _starting      = true;
            // Cancelling either the caller's token or this source cancels the run.
            _cts           = CancellationTokenSource.CreateLinkedTokenSource(ct);
            token          = _cts.Token;
        }

        // Captured before the awaits below: after ConfigureAwait(false) the code may resume on a
        // pool thread with no context, and the callbacks must still be posted back here.
        var ui   = SynchronizationContext.Current;
        // Collects the parameter numbers and original values that this run changes, for restoring
        // at the end.
        var scope = new ExecutionScope();
        try
        {
            var prepErr = await PrepareInpositionRangeAsync(req.InpositionRange, scope, token).ConfigureAwait(false);
            if (prepErr != null)
            {
                // Restore does nothing unless a write succeeded, so every failure path calls it
                // without checking first.
                try
                {
                    await RestoreExecutionScopeAsync(scope).ConfigureAwait(false);
                }
                finally
                {
                    ClearStartState();
                }
                return prepErr;
            }
        }
        catch (OperationCanceledException)
        {
            try
            {
                await RestoreExecutionScopeAsync(scope).ConfigureAwait(false);
            }
            finally
            {
                ClearStartState();
            }
            return AppText.Msg_Canceled;
        }
        catch (Exception ex)
        {
            try
            {
                await RestoreExecutionScopeAsync(scope).ConfigureAwait(false);
            }
            finally
            {
                ClearStartState();
            }
            return ex.Message;
        }

        // Clearing _starting and setting _runTask in one lock means StopAsync sees either the
        // start window or the task, never neither. If a stop landed just before this, the task
        // starts with a cancelled token and, because _stopRequested is true, finishes with a null
        // error.
        lock (_sync)
        {
            _starting = false;
            _runTask = Task.Run(async () =>
            {
                string? finalError = null;
                try
                {
                    // The lease is disposed when the try block exits, before the finally restores
                    // parameters.
                    await using var _ = await _commands.AcquireProgramRunningLeaseAsync(token).ConfigureAwait(false);
                    // Progress from the loop is wrapped so each report is posted to the captured
                    // context.
                    await RunLoopAsync(req, (step, times) => NotifyProgress(ui, progress, step, times), scope, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation after StopAsync counts as a normal finish. Only cancellation
                    // through the caller's token is reported as canceled.
                    if (!_stopRequested)
                        finalError = AppText.Footer_Canceled;
                }
                catch (Exception ex)
                {
                    finalError = ex.Message;
                }
                finally
                {
                    try
                    {
                        await RestoreExecutionScopeAsync(scope).ConfigureAwait(false);
                    }
                    catch
                    {
                        // 実行終了経路を止めない。
                    }

                    // onFinished is posted before the run slot is freed. If it runs inline (no
                    // context) and calls StartAsync, that call is refused as busy.
                    NotifyFinished(ui, finalError, onFinished);

                    // Frees the run slot only after restore and notification, so a new start
                    // cannot overlap this run's parameter restore.
                    lock (_sync)
                    {
                        _cts?.Dispose();
                        _cts = null;

                        _runTask = null;
                        _starting = false;
                    }
                }
            });
        }

        return null;
    }

    /// <summary>
    /// プログラム実行を停止する。
    /// </summary>
    public async Task<string?> StopAsync(CancellationToken ct)
    {
        // Returns null when nothing is running, when the stop lands in the start window, or when
        // the run ends. It returns a message only if awaiting the run task throws something other
        // than cancellation.
        Task? task;
        bool starting;

        lock (_sync)
        {
            starting = _starting;
            if (!starting && (_runTask == null || _runTask.IsCompleted))
                return null;

            // The flag is set before Cancel so the run task's cancellation handler already sees
            // it.
            _stopRequested = true;
            _cts?.Cancel();
            task = _runTask;
        }

        // The drive stop is sent outside the lock, even in the start window, so motion halts
        // without waiting for the loop to notice the cancellation.
        await TryStopDriverMotionAsync().ConfigureAwait(false);

        // In the start window there is no task to await. StartAsync observes the cancellation
        // itself and clears its own state.
        if (starting && task == null)
            return null;

        try
        {
            if (task != null)
                await task.ConfigureAwait(false);
            return null;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Frees the run slot after a failed start; the run task's finally does the same after a run.
    /// </summary>
    private void ClearStartState()
    {
        lock (_sync)
        {
            _cts?.Dispose();
            _cts = null;
            _runTask = null;
            _starting = false;
        }
    }

    private async Task TryStopDriverMotionAsync()
    {
        try
        {
            // Uses CancellationToken.None so the stop still goes out after the run token has been
            // cancelled.
            await using var gate = await _commands
                .EnterIoAndSuppressStreamingAsync(CancellationToken.None)
                .ConfigureAwait(false);
            IDriverPort? dp = null;
            ConnectDriverSessionSnapshot? hi = null;
            // The port and connection are read only when a command transport exists, so the stop
            // is skipped if any of the three is missing.
            if (_info.CommandTransport != null)
            {
                dp = _info.CurrentDriverPort;
                hi = _info.CurrentConnectResult;
            }

            if (dp != null && hi != null)
                await dp.StopAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            // 停止コマンドの失敗で実行ループを妨げない。
        }
    }

    /// <summary>
    /// プログラムに動作命令（ポジション系／速度系）が 1 行でも含まれるか。
    /// </summary>
    private static bool ContainsMotionLines(ProgramDefinition p)
    {
        // The range is clamped to 1..200 and swapped if reversed, the same way RunLoopAsync and
        // ValidateProgram bound it. For example, StartNo 250 with EndNo 0 gives 200 and 1, swapped
        // to 1..200.
        var start = Math.Max(1, Math.Min(ProgramDefinition.MaxLines, p.StartNo));
        var end   = Math.Max(1, Math.Min(ProgramDefinition.MaxLines, p.EndNo));
        if (end < start)
            (start, end) = (end, start);

        var lines = p.Lines;
        var max   = Math.Min(lines.Count, ProgramDefinition.MaxLines);
        // Indexes past the end of the list are not visited, so a short list simply ends the scan.
        for (var i = start - 1; i <= end - 1 && i < max; i++)
        {
            var mode = lines[i].Mode;
            if (mode == ProgramLineMode.A || mode == ProgramLineMode.I)
                return true;
        }

        return false;
    }

    /// <summary>
    /// 指定ステータスを反映してループを回す。
    /// </summary>
    private async Task RunLoopAsync(
        ProgramRunRequest req,
        Action<int, int>? progress,
        ExecutionScope scope,
        CancellationToken ct)
    {
        var start = Math.Max(1, Math.Min(ProgramDefinition.MaxLines, req.Program.StartNo));
        var end = Math.Max(1, Math.Min(ProgramDefinition.MaxLines, req.Program.EndNo));
        if (end < start)
            (start, end) = (end, start);

        var replay = Math.Max(0, req.Program.Replay);
        // Replay counts extra passes, so Replay 2 gives 3 cycles. Infinite sets int.MaxValue, but
        // the cycle check below is skipped entirely in that case.
        var totalCycles = req.Program.Infinite ? int.MaxValue : replay + 1;
        var intervalMs = Math.Max(0, req.Program.IntervalMs);
        var inposRange = Math.Max(0, req.InpositionRange);
        // Taken from the cached driver parameter when it is readable, otherwise from the requested
        // in-position range.
        var finalCompletionTolerance = GetFinalCompletionTolerance(inposRange);

        // Runs once per run and leaves RotSpeedPhys at -1 when no mapping exists, which disables
        // rotation speed writes.
        ResolveRotSpeedWriteTarget(scope);

        // The feed override lasts for the whole loop and is disposed on any exit, including
        // exceptions.
        using var inposOverride = _feed.BeginInposRangeOverride(req.InpositionRange);

        var state = new RunState
        {
            Start = start,
            End = end,
            Step = start,
            PrevStep = start,
            CycleIndex = 0,
            LastTickMs = GetClockMs(),
            MinuteWrapCount = 0,
            IntervalArmed = false,
            FinalPrevCurrentPos = null,
            LastRotSpeedRpm = null,
            FirstDispatch = true
        };

        var runBranch = _info.RoutingFirmwareBranch;
        // On these branches completion comes from the InPosition status bit; on the others it is
        // computed from positions.
        var useStatusBitInpos = UsesStatusBitInposForProgram(runBranch);

        for (; ; )
        {
            ct.ThrowIfCancellationRequested();

            // 1) サーボアラーム・サーボオフ検出 — 即座に中断
            var curSnap = _feed.LastSnapshot;
            // Checked on every pass, so an alarm or servo-off ends the run with this message as
            // the finish error. A missing snapshot or an unknown ServoOn does not abort.
            if (curSnap?.AlarmOn == true)
                throw new InvalidOperationException(AppText.Err_Program_AlarmAborted);
            if (curSnap is { ServoOn: false })
                throw new InvalidOperationException(AppText.Err_Program_ServoOffAborted);

            // 2) 指示回数に達したか判定
            if (!req.Program.Infinite && state.CycleIndex >= totalCycles)
            {
                // PrevStep is the last line dispatched: AdvanceStep sets it to the final line at
                // the moment it increases CycleIndex.
                var lastLine = req.Program.Lines[state.PrevStep - 1];
                // A raw last line ends the run at once, with no wait for motion or interval.
                if (lastLine.Mode == ProgramLineMode.Raw)
                    break;

                if (lastLine.Finish == ProgramFinishMode.Time)
                {
                    // 送信から 200ms 経過するまではタイマを進めない
                    var responseOk = true;
                    // Same 200 ms hold as the main path below. The clock counts milliseconds
                    // within a minute, so a send at 59 900 and a reading at 100 give -59 800,
                    // corrected to 200.
                    if (state.MotionSentTickMs >= 0)
                    {
                        var sinceDispatch = GetClockMs() - state.MotionSentTickMs;
                        if (sinceDispatch < 0)
                            sinceDispatch += 60000;
                        if (sinceDispatch < 200)
                        {
                            responseOk = false;
                        }
                        else
                        {
                            // 200ms 経過したので、待機フラグをリセット
                            state.MotionSentTickMs = -1;
                        }
                    }

                    // While responseOk is false, non-status-bit branches keep restarting the
                    // interval clock, so the interval counts from the end of the hold.
                    var elapsed = UpdateElapsedMs(useStatusBitInpos, responseOk, state);
                    if (responseOk && elapsed >= intervalMs)
                    {
                        if (!IsFinishSatisfied(runBranch, ProgramFinishMode.Inpos, inposRange))
                        {
                            // 指定回数到達に伴う最終停止も、必要なら強制停止する。
                            await TryStopDriverMotionAsync().ConfigureAwait(false);
                        }

                        break;
                    }
                    await Task.Delay(30, ct).ConfigureAwait(false);
                    continue;
                }

                // A position- or status-finished last line ends only when the driver is ready and
                // the axis has settled.
                if (await IsFinalCompletionSatisfiedAsync(runBranch, finalCompletionTolerance, state, ct).ConfigureAwait(false))
                    break;

                await Task.Delay(30, ct).ConfigureAwait(false);
                continue;
            }

            // 3) 準備完了待ち
            if (!await IsDriverReadyAsync(runBranch, ct).ConfigureAwait(false))
            {
                // Until the driver reports ready, nothing is sent and no finish condition is
                // checked.
                await Task.Delay(30, ct).ConfigureAwait(false);
                continue;
            }

            // 4) 現在ステップを送信
            if (state.FirstDispatch)
            {
                // The first line has no predecessor to wait for. If its send is not acknowledged,
                // the same line is tried again on the next pass.
                if (await TryDispatchStepAsync(req, scope, state, runBranch, progress, ct).ConfigureAwait(false))
                {
                    ResetIntervalAfterSend(state);
                    state.FirstDispatch = false;
                }

                await Task.Delay(30, ct).ConfigureAwait(false);
                continue;
            }

            var prevLine = req.Program.Lines[state.PrevStep - 1];
            // Raw lines count as finished as soon as they are sent.
            var finishSatisfied = prevLine.Mode == ProgramLineMode.Raw ||
                                  IsFinishSatisfied(runBranch, prevLine.Finish, inposRange);

            // 送信から 200ms 経過するまでは完了判定を保留する
            if (state.MotionSentTickMs >= 0)
            {
                // The hold is dropped as soon as the line reads as unfinished, so only a finished
                // reading right after the send is distrusted. For example, a line still reading
                // finished 150 ms after dispatch waits until 200 ms.
                if (!finishSatisfied)
                {
                    state.MotionSentTickMs = -1;
                }
                else
                {
                    var sinceDispatch = GetClockMs() - state.MotionSentTickMs;
                    if (sinceDispatch < 0)
                        sinceDispatch += 60000;
                    if (sinceDispatch < 200)
                    {
                        finishSatisfied = false;
                    }
                    else
                    {
                        state.MotionSentTickMs = -1;
                    }
                }
            }

            // The next line waits until the finish has held for intervalMs; an interval of 0 sends
            // on the first finished pass.
            var elapsedMs = UpdateElapsedMs(useStatusBitInpos, finishSatisfied, state);
            if (finishSatisfied && elapsedMs >= intervalMs)
            {
                // 完了条件を満たしたら、必要なら保険停止を挟んでから次行を送る。
                if (prevLine.Finish == ProgramFinishMode.Time &&
                    (prevLine.Mode == ProgramLineMode.A || prevLine.Mode == ProgramLineMode.I) &&
                    !IsFinishSatisfied(runBranch, ProgramFinishMode.Inpos, inposRange))
                {
                    await TryStopDriverMotionAsync().ConfigureAwait(false);
                }

                // On a failed send the state is unchanged, so the same step is retried 30 ms
                // later. The interval restarts only after a successful send.
                if (await TryDispatchStepAsync(req, scope, state, runBranch, progress, ct).ConfigureAwait(false))
                {
                    ResetIntervalAfterSend(state);
                }
            }

            await Task.Delay(30, ct).ConfigureAwait(false);
        }
    }
}
