/*
 * Helpers behind the run loop: a minute-based millisecond clock with wrap counting, readiness and
 * finish checks chosen by firmware branch, command building and sending, and parameter save, write
 * and restore. TryDispatchStepAsync builds a line's command with TryBuildCommand, sends it through
 * TrySendProgramCommandOnceAsync, and advances RunState. PrepareInpositionRangeAsync and the
 * rotation speed write record the originals in ExecutionScope, and RestoreExecutionScopeAsync
 * writes them back after the run. Every exchange with the driver first enters
 * EnterIoAndSuppressStreamingAsync and holds that gate until the exchange completes.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Language;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics;

public sealed partial class ProgramRunEngine
{
    /// <summary>
    /// Returns milliseconds within the current minute of local time, 0 to 59 999. Callers correct
    /// for the wrap at each minute by adding 60 000.
    /// </summary>
    private static int GetClockMs()
    {
        var now = DateTime.Now;
        return now.Second * 1000 + now.Millisecond;
    }

    /// <summary>
    /// Math.Abs throws OverflowException for long.MinValue, so that value is mapped to
    /// long.MaxValue instead.
    /// </summary>
    private static long GetAbs64(long value)
    {
        if (value == long.MinValue)
            return long.MaxValue;
        return Math.Abs(value);
    }

    /// <summary>
    /// Restarts the interval clock at the moment of a successful send and forgets the position
    /// recorded for the final-completion check.
    /// </summary>
    private static void ResetIntervalAfterSend(RunState state)
    {
        state.LastTickMs = GetClockMs();
        state.LastClockMs = state.LastTickMs;
        state.MinuteWrapCount = 0;
        state.IntervalArmed = false;
        state.FinalPrevCurrentPos = null;
    }

    /// <summary>
    /// A reading below the previous reading increments MinuteWrapCount, and each count adds 60 000. For
    /// example, last tick 58 000 and a first such reading of 1 000 give 61 000 - 58 000 = 3 000.
    /// </summary>
    private static int AdvanceElapsedMs(RunState state, int nowMs)
    {
        if (nowMs < state.LastClockMs)
            state.MinuteWrapCount++;
        state.LastClockMs = nowMs;

        var cycleOffset = 60000 * state.MinuteWrapCount;
        return (nowMs + cycleOffset) - state.LastTickMs;
    }

    /// <summary>
    /// 完了判定の方式に応じてインターバルの経過時間を更新する。
    /// </summary>
    private int UpdateElapsedMs(bool useStatusBitStyle, bool finishOk, RunState state)
    {
        // Status-bit branches arm the timer at the first finished reading and keep it until the
        // next send; later unfinished readings return 0 without restarting it. Other branches
        // restart the timer on every unfinished reading, so elapsed is the time since the finish
        // last became true.
        var nowMs = GetClockMs();

        if (useStatusBitStyle)
        {
            if (!finishOk)
                return 0;
            if (!state.IntervalArmed)
            {
                state.LastTickMs = nowMs;
                state.LastClockMs = nowMs;
                state.MinuteWrapCount = 0;
                state.IntervalArmed = true;
                return 0;
            }

            return AdvanceElapsedMs(state, nowMs);
        }

        if (!finishOk)
        {
            state.LastTickMs = nowMs;
            state.LastClockMs = nowMs;
            state.MinuteWrapCount = 0;
            return 0;
        }

        return AdvanceElapsedMs(state, nowMs);
    }

    private static bool UsesStatusBitInposForProgram(DriverFirmwareBranch branch)
    {
        return branch == DriverFirmwareBranch.Mc200_Fw302_03B
               || branch == DriverFirmwareBranch.Mc300_Fw400;
    }

    private static bool UsesPreFw302CounterClearSequence(DriverFirmwareBranch branch)
    {
        return branch == DriverFirmwareBranch.Mc110_Fw000
               || branch == DriverFirmwareBranch.Mc110_Fw210
               || branch == DriverFirmwareBranch.Mc200_Fw300
               || branch == DriverFirmwareBranch.Mc200_Fw301_01J
               || branch == DriverFirmwareBranch.Mc200_Fw302_01;
    }

    private async Task<bool> IsDriverReadyAsync(DriverFirmwareBranch branch, CancellationToken ct)
    {
        // Readiness is decided by branch. Mc200_Fw302_03B uses the streamed snapshot's MpXStatus
        // and ignores a snapshot from another branch. Mc300_Fw400 is always ready. Others query
        // the status over the port. A missing connection means not ready rather than an error.
        ct.ThrowIfCancellationRequested();
        if (_info.CurrentConnectResult is not { } hi || _info.CommandTransport is not { } transport)
            return false;

        if (branch == DriverFirmwareBranch.Mc200_Fw302_03B)
        {
            var s = _feed.LastSnapshot;
            if (s == null)
                return false;
            if (s.Branch != branch)
                return false;
            if (s.AlarmOn == true)
                throw new InvalidOperationException(AppText.Err_Program_AlarmAborted);
            if (s.MpXStatus == null)
                return false;
            return char.ToUpperInvariant(s.MpXStatus.Value) == 'R';
        }

        if (branch == DriverFirmwareBranch.Mc300_Fw400)
        {
            return true;
        }

        try
        {
            await using var gate = await _commands
                .EnterIoAndSuppressStreamingAsync(ct)
                .ConfigureAwait(false);
            var dp = _info.CurrentDriverPort;
            if (dp == null)
                return false;
            var raw = await dp.ReadDriverStatusAsync(ct).ConfigureAwait(false);
            return string.Equals((raw ?? "").Trim(), "R", StringComparison.OrdinalIgnoreCase);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the loop ends. Any other failure counts as not ready,
            // and the check repeats on the next poll.
            throw;
        }
        catch
        {
            return false;
        }
    }

    private bool IsFinishSatisfied(DriverFirmwareBranch branch, ProgramFinishMode finish, int inposRange)
    {
        // A time finish is always satisfied here; the loop's interval check supplies the wait.
        if (finish == ProgramFinishMode.Time)
            return true;

        var snapshot = _feed.LastSnapshot;
        if (snapshot == null)
            return false;

        if (snapshot.AlarmOn == true)
            throw new InvalidOperationException(AppText.Err_Program_AlarmAborted);

        if (UsesStatusBitInposForProgram(branch))
            return snapshot.InPosition == true;

        // PositionDelta is preferred, otherwise command minus current position. For example,
        // command 10 000, current 9 995 and range 10 give |5| <= 10, which is satisfied.
        var deltaCount = snapshot.PositionDelta ?? (
            snapshot.CommandPos is { } cmd && snapshot.CurrentPos is { } cur
                ? cmd - cur
                : (long?)null);
        if (deltaCount is not { } d)
            return false;

        return GetAbs64(d) <= Math.Max(0, inposRange);
    }

    private async Task<bool> IsFinalCompletionSatisfiedAsync(
        DriverFirmwareBranch branch,
        int finalCompletionTolerance,
        RunState state,
        CancellationToken ct)
    {
        // On non-status-bit branches, completion means the current position moved no more than the
        // tolerance between two consecutive polls. The first poll after a send only records the
        // position. For example, tolerance 3 with readings 1 200 then 1 202 is satisfied.
        if (!await IsDriverReadyAsync(branch, ct).ConfigureAwait(false))
            return false;

        var snapshot = _feed.LastSnapshot;
        if (snapshot == null)
            return false;

        if (snapshot.AlarmOn == true)
            throw new InvalidOperationException(AppText.Err_Program_AlarmAborted);

        if (UsesStatusBitInposForProgram(branch))
            return snapshot.InPosition == true;

        if (snapshot.CurrentPos is not { } currentPos)
            return false;

        var inRange = state.FinalPrevCurrentPos is { } prevPos &&
                      GetAbs64(currentPos - prevPos) <= finalCompletionTolerance;

        state.FinalPrevCurrentPos = currentPos;
        return inRange;
    }

    private int GetFinalCompletionTolerance(int fallback)
    {
        // Reads the cached list at the same index GetInposRangeCanonical uses. It falls back to
        // the requested range when the entry is missing, unparsable or negative.
        var index = FirmwareVersion.IsMc110(_info.RoutingFirmwareBranch) ? 20 : 103;
        var list = _info.CurrentParameterList;
        if (list != null && (uint)index < (uint)list.Count)
        {
            if (int.TryParse((list[index] ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) &&
                value >= 0)
            {
                return value;
            }
        }

        return Math.Max(0, fallback);
    }

    private async Task<bool> TryDispatchStepAsync(
        ProgramRunRequest req,
        ExecutionScope scope,
        RunState state,
        DriverFirmwareBranch branch,
        Action<int, int>? progress,
        CancellationToken ct)
    {
        var line = req.Program.Lines[state.Step - 1];
        if (!TryBuildCommand(line, req.Program.SpeedUnit, out var cmd, out var rotSpeedRpm, out _, out var buildErr))
            throw new InvalidOperationException(string.Format(AppText.Err_Program_StepError_Format, state.Step, buildErr));

        // A None line or a blank raw command is skipped without sending anything and still
        // advances the step.
        if (string.IsNullOrWhiteSpace(cmd))
        {
            AdvanceStep(state);
            return true;
        }

        // Rotation speed is rewritten only when it differs from the last value written this run.
        // For example, three consecutive lines at 300 are written once.
        int? rotSpeedTarget = null;
        if (rotSpeedRpm is { } rot &&
            (state.LastRotSpeedRpm == null || state.LastRotSpeedRpm.Value != rot))
        {
            rotSpeedTarget = rot;
        }

        // Progress is reported before the send, with a 1-based cycle number.
        progress?.Invoke(state.Step, state.CycleIndex + 1);

        // 旧ファーム系で $r 行を送る場合は $F → $r → $O の順に送る。
        bool ok;
        if (IsPreFw302CounterClearCommand(branch, line, cmd))
            ok = await TrySendPreFw302CounterClearSequenceAsync(scope, ct).ConfigureAwait(false);
        else
            ok = await TrySendProgramCommandOnceAsync(cmd, rotSpeedTarget, scope, ct).ConfigureAwait(false);

        if (!ok && line.Mode != ProgramLineMode.Raw)
            return false;
        if (rotSpeedTarget != null)
            state.LastRotSpeedRpm = rotSpeedTarget;

        // モード A/I の場合のみ、送信完了時点のタイマを記録。Raw コマンドは対象外
        if (line.Mode == ProgramLineMode.A || line.Mode == ProgramLineMode.I)
            state.MotionSentTickMs = GetClockMs();
        else
            state.MotionSentTickMs = -1;

        AdvanceStep(state);
        return true;
    }

    /// <summary>
    /// Applies only on the listed older branches, and only to a raw line whose command is exactly
    /// $r, ignoring case and surrounding whitespace.
    /// </summary>
    private static bool IsPreFw302CounterClearCommand(DriverFirmwareBranch branch, ProgramLine line, string cmd)
    {
        if (!UsesPreFw302CounterClearSequence(branch))
            return false;
        if (line.Mode != ProgramLineMode.Raw)
            return false;
        return string.Equals((cmd ?? "").Trim(), "$r", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// パラメータのビット6（絶対値エンコーダ）が ON か。
    /// ON の場合は開発者モード時を除き $r 系列を送らない。
    /// </summary>
    private bool IsAbsoluteEncoderForProgram()
    {
        // Uses index 38 on Mc110 branches and index 0 otherwise, and tests the value 64. For
        // example, 70 = 64 + 6 is on. A missing or unparsable entry counts as off.
        var list = _info.CurrentParameterList;
        if (list == null || list.Count == 0)
            return false;
        var sensorTypeIndex = FirmwareVersion.IsMc110(_info.RoutingFirmwareBranch) ? 38 : 0;
        if ((uint)sensorTypeIndex >= (uint)list.Count)
            return false;
        if (!int.TryParse((list[sensorTypeIndex] ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var sensorType))
            return false;
        return (sensorType & (1 << 6)) != 0;
    }

    private async Task<bool> TrySendPreFw302CounterClearSequenceAsync(ExecutionScope scope, CancellationToken ct)
    {
        // Returns false without sending; because the line is raw, the caller still advances past
        // it.
        if (IsAbsoluteEncoderForProgram() && !DeveloperModeContext.IsEnabled)
            return false;

        // The sequence stops at the first unacknowledged command, and the remaining commands are
        // not sent.
        if (!await TrySendProgramCommandOnceAsync("$F", null, scope, ct).ConfigureAwait(false))
            return false;
        if (!await TrySendProgramCommandOnceAsync("$r", null, scope, ct).ConfigureAwait(false))
            return false;
        return await TrySendProgramCommandOnceAsync("$O", null, scope, ct).ConfigureAwait(false);
    }

    private void AdvanceStep(RunState state)
    {
        // Moves to the next line within Start..End. At End, or from any step outside the range, it
        // wraps to Start and counts a completed cycle. For example, range 3..5 runs 3, 4, 5, then
        // goes from 5 back to 3 with CycleIndex + 1 and PrevStep 5.
        var cur = state.Step;
        var start = state.Start;
        var end = state.End;
        if (cur >= start && cur < end)
        {
            state.PrevStep = cur;
            state.Step = cur + 1;
            return;
        }

        state.PrevStep = cur;
        state.Step = start;
        state.CycleIndex++;
    }

    private async Task<bool> TrySendProgramCommandOnceAsync(
        string cmd,
        int? rotSpeedRpm,
        ExecutionScope scope,
        CancellationToken ct)
    {
        // The gate is held across the speed write and the command, so both go out as one exchange.
        await using var gate = await _commands
            .EnterIoAndSuppressStreamingAsync(ct)
            .ConfigureAwait(false);
        var dp = _info.CurrentDriverPort;
        // Throws rather than returning false, so a lost connection ends the run instead of being
        // retried every poll.
        if (dp == null || _info.CurrentConnectResult == null)
            throw new InvalidOperationException("DriverPort error");

        if (rotSpeedRpm != null && scope.RotSpeedPhys >= 0)
        {
            // The original rotation speed is read at most once per run, even if the read fails.
            // Later writes therefore never replace the saved original with a value this run wrote.
            if (!scope.RotSpeedCaptureTried)
            {
                scope.RotSpeedCaptureTried = true;
                try
                {
                    var nref = await dp.ReadParameterAsync(scope.RotSpeedPhys, ct).ConfigureAwait(false);
                    if (DeviceText.TryNormalizeDeviceInt(nref, out var cap))
                        scope.RotSpeedOriginal = cap;
                }
                catch
                {
                    // 復元値を取得できなければ復元しない。
                }
            }

            // RotSpeedWrote marks the parameter for restore as soon as the write call returns.
            var rotOk = await dp.WriteParameterAsync(scope.RotSpeedPhys, rotSpeedRpm.Value.ToString(CultureInfo.InvariantCulture), ct)
                    .ConfigureAwait(false);
            scope.RotSpeedWrote = true;
            if (!rotOk)
                return false;
        }

        var response = await dp.SendRawCommandAsync(cmd, ct).ConfigureAwait(false);
        // Only a reply of exactly "." after trimming counts as acknowledged.
        return string.Equals((response ?? "").Trim(), ".", StringComparison.Ordinal);
    }

    private void ResolveRotSpeedWriteTarget(ExecutionScope scope)
    {
        // Resolves at most once per scope and needs a connection; without one, RotSpeedPhys stays
        // -1.
        if (scope.RotSpeedPhys >= 0)
            return;
        var info = _info.CurrentConnectResult;
        if (info == null)
            return;

        var ctx = new ParameterSkipCatalog.ScanContext(
            _info.RoutingFirmwareVersion,
            info.Connection.HighInterface,
            _info.RoutingDriverFirmCode,
            DeveloperModeContext.IsEnabled,
            0);
        // Canonical 106 is mapped to a physical number for this firmware and interface; -1 when
        // there is no mapping.
        scope.RotSpeedPhys = ParameterSkipCatalog.TryToPhysicalParamNoForWrite(106, in ctx, out var p) ? p : -1;
    }

    /// <summary>
    /// Same index choice as GetFinalCompletionTolerance and IsAbsoluteEncoderForProgram's list
    /// reads.
    /// </summary>
    private int GetInposRangeCanonical()
        => FirmwareVersion.IsMc110(_info.RoutingFirmwareBranch) ? 20 : 103;

    private bool TryGetScanContext(out ParameterSkipCatalog.ScanContext ctx)
    {
        // Builds the same context as ResolveRotSpeedWriteTarget, failing only when there is no
        // connection.
        ctx = default;
        var info = _info.CurrentConnectResult;
        if (info == null)
            return false;
        ctx = new ParameterSkipCatalog.ScanContext(
            _info.RoutingFirmwareVersion,
            info.Connection.HighInterface,
            _info.RoutingDriverFirmCode,
            DeveloperModeContext.IsEnabled,
            0);
        return true;
    }

    private async Task<string?> PrepareInpositionRangeAsync(int range, ExecutionScope scope, CancellationToken ct)
    {
        // Must run before RunLoopAsync. It records the physical number and the original value in
        // the scope, then writes the requested range. Mc110 branches use the index directly;
        // others map it through ParameterSkipCatalog.
        var hi = _info.CurrentConnectResult;
        var dp = _info.CurrentDriverPort;
        if (hi == null || dp == null || _info.CommandTransport == null)
            return AppText.Dialog_Msg_DriverNotConnected;

        var canonical = GetInposRangeCanonical();
        int phys;
        if (FirmwareVersion.IsMc110(_info.RoutingFirmwareBranch))
        {
            phys = canonical;
        }
        else
        {
            if (!TryGetScanContext(out var ctx))
                return AppText.Dialog_Msg_DriverNotConnected;
            if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(canonical, in ctx, out phys) || phys < 0)
                return AppText.Err_Program_InposRangeWriteTargetUndefined;
        }

        scope.InposPhys = phys;

        await using var gate = await _commands
            .EnterIoAndSuppressStreamingAsync(ct)
            .ConfigureAwait(false);
        // Checked again after the gate is acquired, since the connection may have dropped while
        // waiting for it.
        if (_info.CurrentDriverPort == null || _info.CurrentConnectResult == null || _info.CommandTransport == null)
            return AppText.Dialog_Msg_DriverNotConnected;

        // The original is captured once. A failed device read falls back to the cached list entry,
        // and if neither works nothing will be restored.
        if (!scope.InposCaptured)
        {
            scope.InposCaptured = true;
            try
            {
                var nref = await _info.CurrentDriverPort.ReadParameterAsync(phys, ct).ConfigureAwait(false);
                if (DeviceText.TryNormalizeDeviceInt(nref, out var cap))
                    scope.InposOriginal = cap;
            }
            catch
            {
                // 取得失敗時はキャッシュ済みパラメータで補う。
            }
            if (scope.InposOriginal == null)
            {
                var list = _info.CurrentParameterList;
                if (list != null && (uint)canonical < (uint)list.Count)
                {
                    if (DeviceText.TryNormalizeDeviceInt(list[canonical], out var cacheRef))
                        scope.InposOriginal = cacheRef;
                }
            }
        }

        // A negative range is written as 0.
        var writeValue = Math.Max(0, range).ToString(CultureInfo.InvariantCulture);
        const int maxRetries = 3;
        // Up to three writes, 40 ms apart. A false result or an exception counts as a failed
        // attempt, and the last failure's message is returned.
        for (var attempt = 1; attempt <= maxRetries; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var ok = await _info.CurrentDriverPort.WriteParameterAsync(phys, writeValue, ct).ConfigureAwait(false);
                if (!ok)
                    throw new InvalidOperationException(AppText.Err_Program_InposRangeWriteFailed);
                scope.InposWrote = true;
                return null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to StartAsync, which restores and reports it as
                // canceled.
                throw;
            }
            catch (Exception ex)
            {
                if (attempt == maxRetries)
                    return ex.Message;
                await Task.Delay(40, ct).ConfigureAwait(false);
            }
        }

        return AppText.Err_Program_InposRangeWriteFailed;
    }

    private async Task RestoreExecutionScopeAsync(ExecutionScope scope)
    {
        // Writes back only values this run both changed and captured. A parameter never written,
        // or whose original could not be read, is left as it is.
        var restoreInpos = scope.InposWrote && scope.InposPhys >= 0 && !string.IsNullOrWhiteSpace(scope.InposOriginal);
        var restoreRot   = scope.RotSpeedWrote && scope.RotSpeedPhys >= 0 && !string.IsNullOrWhiteSpace(scope.RotSpeedOriginal);
        if (!restoreInpos && !restoreRot)
            return;

        // CancellationToken.None lets the restore complete after the run token has been cancelled.
        await using var gate = await _commands
            .EnterIoAndSuppressStreamingAsync(CancellationToken.None)
            .ConfigureAwait(false);
        var dp = _info.CurrentDriverPort;
        if (dp == null)
            return;

        if (restoreInpos)
        {
            // Three attempts, 40 ms apart. After the last failure the exception escapes before
            // rotation speed is restored.
            const int maxRestore = 3;
            for (var attempt = 1; attempt <= maxRestore; attempt++)
            {
                try
                {
                    var ok = await dp.WriteParameterAsync(scope.InposPhys, scope.InposOriginal!, CancellationToken.None)
                        .ConfigureAwait(false);
                    if (ok)
                        break;
                    if (attempt == maxRestore)
                        throw new InvalidOperationException(AppText.Err_Program_InposRangeRestoreFailed);
                }
                catch
                {
                    // The failure thrown inside the try on the last attempt is caught here and
                    // rethrown.
                    if (attempt == maxRestore)
                        throw;
                    await Task.Delay(40, CancellationToken.None).ConfigureAwait(false);
                }
            }
        }

        // Rotation speed is attempted once, and any failure is swallowed.
        if (restoreRot)
        {
            try
            {
                await dp.WriteParameterAsync(scope.RotSpeedPhys, scope.RotSpeedOriginal!, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            catch
            {
                // 復元失敗でも後段処理は進める。
            }
        }
    }

    private static string NormalizeTokenForDevice(string? s)
    {
        // NFKC folds full-width characters to their ASCII forms, and every whitespace character is
        // removed, including inner ones. For example, "$A 1 0" becomes "$A10".
        if (string.IsNullOrWhiteSpace(s))
            return "";

        var sb = new StringBuilder();
        var normalized = s.Trim().Normalize(NormalizationForm.FormKC);
        for (var i = 0; i < normalized.Length; i++)
        {
            var ch = normalized[i];
            if (!char.IsWhiteSpace(ch))
                sb.Append(ch);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Parses after the same normalization as device commands, so full-width digits and inner
    /// spaces are accepted.
    /// </summary>
    private static bool TryParseI32(string? s, out int v)
        => int.TryParse(NormalizeTokenForDevice(s), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);

    private static bool TryBuildCommand(
        ProgramLine line,
        ProgramSpeedUnit unit,
        out string cmd,
        out int? rotSpeedRpm,
        out int? targetPos,
        out string err)
    {
        cmd = "";
        err = "";
        rotSpeedRpm = null;
        targetPos = null;

        if (line.Mode == ProgramLineMode.None)
            return true;
        if (line.Mode == ProgramLineMode.Raw)
        {
            cmd = NormalizeTokenForDevice(line.PositionOrCommand);
            return true;
        }

        if (!TryParseI32(line.PositionOrCommand, out var pos))
        {
            err = AppText.Err_Control_PositionOutOf32bitRange;
            return false;
        }
        if (!TryParseI32(line.Speed, out var speed))
        {
            err = AppText.Err_Program_InvalidFormat;
            return false;
        }

        targetPos = pos;
        var op = line.Mode == ProgramLineMode.A ? "$A" : "$I";
        if (unit == ProgramSpeedUnit.Rpm)
        {
            rotSpeedRpm = speed;
            cmd = $"{op}{pos},100";
            return true;
        }

        var accel = Math.Clamp(speed, 1, 500);
        cmd = $"{op}{pos},{accel}";
        return true;
    }

    private static string? ValidateProgram(ProgramDefinition p)
    {
        // Builds every line in the clamped range that exists in the list and reports the first
        // failure with its 1-based step number.
        if (p.Lines == null || p.Lines.Count == 0)
            return AppText.Err_Program_Empty;

        var start = Math.Clamp(p.StartNo, 1, ProgramDefinition.MaxLines);
        var end = Math.Clamp(p.EndNo, 1, ProgramDefinition.MaxLines);
        if (end < start)
            (start, end) = (end, start);

        for (var i = start; i <= end && i <= p.Lines.Count; i++)
        {
            if (!TryBuildCommand(p.Lines[i - 1], p.SpeedUnit, out _, out _, out _, out var err))
                return string.Format(AppText.Err_Program_StepError_Format, i, err);
        }

        return null;
    }
}
