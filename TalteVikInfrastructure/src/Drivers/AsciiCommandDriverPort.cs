/*
 * Turns driver operations into short text command frames sent through a single command transport,
 * and turns the replies into values, booleans or exceptions. Value reads go through a retry loop
 * that keeps the last normalized reply. Settings writes and motion commands go through an
 * acknowledgement loop whose reply kind becomes either a bool or, via SendAckOrThrowAsync, an
 * exception. Each command's reply timeout comes from GetTimeoutMs. Console lines are classified
 * first, so that parameter reads and servo on/off reuse the retrying paths, and graph streaming
 * start and stop have their own loops.
 */
using System.Globalization;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Drivers;

public sealed class AsciiCommandDriverPort : IDriverPort
{
    /// <summary>
    /// The only state the class holds; every request and reply goes through this transport.
    /// </summary>
    private readonly ICommandTransport _transport;

    public AsciiCommandDriverPort(ICommandTransport transport)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
    }

    /// <summary>
    /// With echo rejection, a reply equal to "$V" is not taken as the answer, and the request is
    /// sent again.
    /// </summary>
    public Task<string> ReadFirmwareRawAsync(CancellationToken ct) => SendValueAsync("$V", ct, rejectCommandEcho: true);

    public async Task<FirmwareVersion> ReadFirmwareAsync(CancellationToken ct)
    {
        var raw = await ReadFirmwareRawAsync(ct).ConfigureAwait(false);
        // A reply that does not parse yields FirmwareVersion.Default rather than an error, so
        // callers always get a version object.
        return FirmwareVersion.TryParse(raw, out var fw) && fw != null ? fw : FirmwareVersion.Default;
    }

    public Task<string> ReadParameterAsync(int paramNo, CancellationToken ct)
    {
        // Negative numbers are answered here with "0", and nothing is sent.
        if (paramNo < 0)
        {
            return Task.FromResult("0");
        }

        // Do not reject command echo: echo also marks the end of the response frame.
        return SendValueAsync(paramNo.ToString(CultureInfo.InvariantCulture), ct, rejectCommandEcho: false);
    }

    /// <summary>
    /// Only Ack counts as success. Nak, unrecognised replies and exhausted retries all give false.
    /// </summary>
    private async Task<bool> SendAckAsync(string cmd, CancellationToken ct)
    {
        return await SendAckCoreAsync(cmd, ct).ConfigureAwait(false) == DriverCommandReplyPolicy.ReplyKind.Ack;
    }

    private async Task<DriverCommandReplyPolicy.ReplyKind> SendAckCoreAsync(string cmd, CancellationToken ct)
    {
        // The same frame is sent up to five times. A transport exception other than cancellation
        // is treated as an empty reply and classified like any other, so it uses up one attempt
        // instead of ending the loop. The first Ack returns at once. Otherwise the kind from the
        // fifth attempt is returned, so an earlier Nak can be replaced by a later non-Ack kind.
        var timeoutMs = GetTimeoutMs(cmd);
        var lastReply = DriverCommandReplyPolicy.ReplyKind.NoReply;
        const int MaxAckAttempts = 5;

        for (var attempt = 1; attempt <= MaxAckAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            string raw;
            try
            {
                raw = await _transport.SendAsync(cmd, timeoutMs, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so that a cancelled token stops the retries instead of
                // counting as an empty reply.
                throw;
            }
            catch
            {
                raw = "";
            }

            var reply = DriverCommandReplyPolicy.ParseKind(raw);
            if (reply == DriverCommandReplyPolicy.ReplyKind.Ack)
            {
                return reply;
            }

            lastReply = reply;
        }

        return lastReply;
    }

    private async Task<string> SendValueAsync(string cmd, CancellationToken ct, bool rejectCommandEcho = false)
    {
        // Same five-attempt shape as the ack loop, but the result is the reply text. A reply that
        // passes IsValueSuccess is returned at once. If none does, the normalized text of the last
        // attempt is returned instead of an error, so callers must check the text themselves.
        var timeoutMs = GetTimeoutMs(cmd);
        var last = "";
        const int MaxValueAttempts = 5;

        for (var attempt = 1; attempt <= MaxValueAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();

            string raw;
            try
            {
                raw = await _transport.SendAsync(cmd, timeoutMs, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                raw = "";
            }

            last = DriverCommandReplyPolicy.Normalize(raw);

            // With echo rejection on, a reply identical to the command (ordinal compare after
            // normalizing) uses up an attempt without being tested for success. If all five
            // replies are echoes, the echo text itself is returned.
            if (rejectCommandEcho &&
                string.Equals(last, cmd, StringComparison.Ordinal))
            {
                continue;
            }

            if (DriverCommandReplyPolicy.IsValueSuccess(last))
            {
                return last;
            }
        }

        return last;
    }

    public Task<bool> WriteParameterAsync(int paramNo, string value, CancellationToken ct)
    {
        if (paramNo < 0)
        {
            return Task.FromResult(false);
        }

        // Example: paramNo 12 with value "345" sends "12=345", and a null value sends "12=0". The
        // value is otherwise passed through unchecked.
        var cmd = $"{paramNo.ToString(CultureInfo.InvariantCulture)}={value ?? "0"}";
        return SendAckAsync(cmd, ct);
    }

    /// <summary>
    /// "$Z" and "$S" get the long 8000 ms timeout from GetTimeoutMs.
    /// </summary>
    public Task<bool> InitializeParametersAsync(CancellationToken ct) => SendAckAsync("$Z", ct);

    public Task<bool> SaveParametersAsync(CancellationToken ct) => SendAckAsync("$S", ct);

    /// <summary>
    /// Unlike the other reads, this sends once with a timeout of 0, without normalizing, retrying
    /// or catching, so transport exceptions reach the caller.
    /// </summary>
    public Task<string> ReadDriverStatusAsync(CancellationToken ct) => _transport.SendAsync("$X", 0, ct);

    public Task ServoOnAsync(CancellationToken ct) => SendAckOrThrowAsync("$O", ct);

    public Task ServoOffAsync(CancellationToken ct) => SendAckOrThrowAsync("$F", ct);

    public Task AlarmResetAsync(CancellationToken ct) => SendAckOrThrowAsync("$C", ct);

    public Task CounterClearAsync(CancellationToken ct) => SendAckOrThrowAsync("$r", ct);

    public Task StopAsync(CancellationToken ct) => SendAckOrThrowAsync("$Q", ct);

    public Task HomeAsync(CancellationToken ct) => SendAckOrThrowAsync("$H", ct);

    /// <summary>
    /// Only inputs 1 to 4 and values 0 or 1 are accepted; anything else returns false without
    /// sending. Example: dinNo 3 with dinValue 1 sends "$i3,1".
    /// </summary>
    public Task<bool> SetDigitalInputAsync(int dinNo, int dinValue, CancellationToken ct)
    {
        if (dinNo is < 1 or > 4)
        {
            return Task.FromResult(false);
        }

        if (dinValue != 0 && dinValue != 1)
        {
            return Task.FromResult(false);
        }

        var cmd = $"$i{dinNo.ToString(CultureInfo.InvariantCulture)},{dinValue.ToString(CultureInfo.InvariantCulture)}";
        return SendAckAsync(cmd, ct);
    }

    public Task<bool> StartAbsChkAsync(CancellationToken ct) => SendAckAsync("$abschk+", ct);

    public Task<bool> CancelAbsChkAsync(CancellationToken ct) => SendAckAsync("$abschk*", ct);

    /// <summary>
    /// A single attempt with a timeout of 4. Any transport failure other than cancellation returns
    /// an empty string instead of throwing.
    /// </summary>
    public async Task<string> ReadAbsChkStatusAsync(CancellationToken ct)
    {
        string raw;
        try
        {
            raw = await _transport.SendAsync("$abschk", 4, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return "";
        }

        return DriverCommandReplyPolicy.Normalize(raw);
    }

    /// <summary>
    /// With no firmware or load information, Main is taken as 0, which leads to the single-frame
    /// branch at the end.
    /// </summary>
    public Task JogStartAsync(bool cw, int speedPercent, CancellationToken ct)
        => JogStartAsync(FirmwareVersion.Default, cw, speedPercent, commandParamLoad155: 0, ct);

    public async Task JogStartAsync(FirmwareVersion fw, bool cw, int speedPercent, int commandParamLoad155, CancellationToken ct)
    {
        // Example: 150 becomes 100 and 0 becomes 1 before any frame is built.
        speedPercent = NormalizeSpeedPercent(speedPercent);
        var main = fw?.Main ?? 0;

        // A Main of 0 (null or unknown firmware) skips this block. Example: Main 210 with load 1
        // fails the 211 check and sends "$J50" then "+", while Main 215 with load 1 sends "$J+50".
        if (main > 0 && main < 300)
        {
            if (main >= 211 && commandParamLoad155 == 1)
            {
                // FW 2.11+ with command parameters loaded: single $J{+/-}{speed} sets direction and starts jogging.
                var mergedCmd = $"{(cw ? "$J+" : "$J-")}{speedPercent.ToString(CultureInfo.InvariantCulture)}";
                await SendAckOrThrowAsync(mergedCmd, ct).ConfigureAwait(false);
            }
            else
            {
                // FW below 3.00 without merged move: $J{speed} sets jog velocity only; +/- starts.
                var speedCmd = $"$J{speedPercent.ToString(CultureInfo.InvariantCulture)}";
                await SendAckOrThrowAsync(speedCmd, ct).ConfigureAwait(false);
                // The direction frame goes out only after the speed frame is acknowledged, because
                // SendAckOrThrowAsync throws on failure and ends the sequence.
                var dirCmd = cw ? "+" : "-";
                await SendAckOrThrowAsync(dirCmd, ct).ConfigureAwait(false);
            }

            return;
        }

        // FW 3.00+ or unknown: direction + speed in one frame.
        var cmd = $"{(cw ? "$J+" : "$J-")}{speedPercent.ToString(CultureInfo.InvariantCulture)}";
        await SendAckOrThrowAsync(cmd, ct).ConfigureAwait(false);
    }

    public Task JogStopAsync(FirmwareVersion fw, CancellationToken ct)
    {
        var major = fw?.Main ?? 0;
        // Example: Main 250 sends "$j", while Main 0 or 310 sends "$Q", the same frame StopAsync
        // uses.
        var cmd = major is > 0 and < 300 ? "$j" : "$Q";
        return SendAckOrThrowAsync(cmd, ct);
    }

    private static int NormalizeSpeedPercent(int speedPercent)
    {
        if (speedPercent < 1)
        {
            return 1;
        }

        if (speedPercent > 100)
        {
            return 100;
        }

        return speedPercent;
    }

    /// <summary>
    /// Position and speed are sent as given. For example, pos -1000 with speed 50 gives
    /// "$I-1000,50". PositionMoveAsync differs only in its "$A" prefix.
    /// </summary>
    public Task StepMoveAsync(long pos, int speed, CancellationToken ct)
    {
        var cmd = $"$I{pos.ToString(CultureInfo.InvariantCulture)},{speed.ToString(CultureInfo.InvariantCulture)}";
        return SendAckOrThrowAsync(cmd, ct);
    }

    public Task PositionMoveAsync(long pos, int speed, CancellationToken ct)
    {
        var cmd = $"$A{pos.ToString(CultureInfo.InvariantCulture)},{speed.ToString(CultureInfo.InvariantCulture)}";
        return SendAckOrThrowAsync(cmd, ct);
    }

    /// <summary>
    /// One attempt only, unlike the ack and value paths. A transport failure returns an empty
    /// string. A Nak reply throws with the command and reply in the message. Every other reply
    /// kind, including unrecognised text, is returned normalized.
    /// </summary>
    public async Task<string> SendRawCommandAsync(string line, CancellationToken ct)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0)
        {
            throw new InvalidOperationException("CMD_EMPTY");
        }

        string raw;
        try
        {
            raw = await _transport.SendAsync(line, GetTimeoutMs(line), ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return "";
        }

        var kind = DriverCommandReplyPolicy.ParseKind(raw);
        var normalized = DriverCommandReplyPolicy.Normalize(raw);
        if (kind == DriverCommandReplyPolicy.ReplyKind.Nack)
        {
            throw new InvalidOperationException(FormatCommError($"cmd={line}{Environment.NewLine}reply={normalized}"));
        }

        return normalized;
    }

    private enum ConsoleCommandKind
    {
        Raw,
        ReadParameter,
        ServoOn,
        ServoOff
    }

    /// <summary>
    /// True only for "$O" or "$F", in any letter case, after trimming.
    /// </summary>
    public bool ShouldRefreshDriverStatusAfterConsoleCommand(string line)
    {
        var kind = ClassifyConsoleCommand(line, out _);
        return kind is ConsoleCommandKind.ServoOn or ConsoleCommandKind.ServoOff;
    }

    /// <summary>
    /// Numeric lines and servo on/off go through the retrying methods. Servo commands return "."
    /// once acknowledged and throw otherwise. Everything else is sent once through
    /// SendRawCommandAsync.
    /// </summary>
    public Task<string> ExecuteConsoleCommandAsync(string line, CancellationToken ct)
    {
        var kind = ClassifyConsoleCommand(line, out var paramNo);
        return kind switch
        {
            ConsoleCommandKind.ReadParameter => ReadParameterAsync(paramNo, ct),
            ConsoleCommandKind.ServoOn => ExecuteAndReturnDotAsync(ServoOnAsync, ct),
            ConsoleCommandKind.ServoOff => ExecuteAndReturnDotAsync(ServoOffAsync, ct),
            _ => SendRawCommandAsync(line, ct)
        };
    }

    private static ConsoleCommandKind ClassifyConsoleCommand(string? line, out int paramNo)
    {
        // paramNo stays -1 only for empty input, because TryParse overwrites it. A failed parse
        // leaves 0 and a negative number leaves that number, but both return Raw, so callers must
        // go by the kind and not by paramNo.
        paramNo = -1;
        var cmd = (line ?? "").Trim();
        if (cmd.Length == 0)
        {
            return ConsoleCommandKind.Raw;
        }

        // NumberStyles.Integer accepts a leading sign. So "+5" reads parameter 5, while "-5"
        // parses but falls through to Raw and is sent as text.
        if (int.TryParse(cmd, NumberStyles.Integer, CultureInfo.InvariantCulture, out paramNo) && paramNo >= 0)
        {
            return ConsoleCommandKind.ReadParameter;
        }

        if (string.Equals(cmd, "$O", StringComparison.OrdinalIgnoreCase))
        {
            return ConsoleCommandKind.ServoOn;
        }

        if (string.Equals(cmd, "$F", StringComparison.OrdinalIgnoreCase))
        {
            return ConsoleCommandKind.ServoOff;
        }

        return ConsoleCommandKind.Raw;
    }

    private static async Task<string> ExecuteAndReturnDotAsync(Func<CancellationToken, Task> action, CancellationToken ct)
    {
        await action(ct).ConfigureAwait(false);
        return ".";
    }

    public Task StartGraphStreamingAsync(CancellationToken ct) => StartGraphStreamingCoreAsync(ct);

    /// <summary>
    /// Sends "$GGG+" through the bool ack path with the default 300 ms timeout, since GetTimeoutMs
    /// does not list it.
    /// </summary>
    public Task<bool> StartGraphStreamingLegacyFw302Async(CancellationToken ct)
        => SendAckAsync("$GGG+", ct);

    public async Task StopGraphStreamingAsync(CancellationToken ct)
    {
        Exception? last = null;

        // Each attempt sends "$G*" once, and only a reply containing '.' ends the loop. A '?'
        // reply and no reply are both retried after a 20 ms pause, which is skipped after the
        // final attempt.
        for (var attempt = 1; attempt <= AppRuntimeConfig.GraphStop.AttemptMax; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var first = await SendGraphStopOnceAsync(ct).ConfigureAwait(false);
                if (first == GraphStopResult.DotAck)
                {
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                last = ex;
            }

            if (attempt < AppRuntimeConfig.GraphStop.AttemptMax)
            {
                await Task.Delay(AppRuntimeConfig.GraphStop.AttemptDelayMs, ct).ConfigureAwait(false);
            }
        }

        // A captured exception takes precedence over the generic timeout. If AttemptMax is zero or
        // less, the loop never runs and the TimeoutException is thrown straight away.
        if (last != null)
        {
            throw last;
        }

        throw new TimeoutException(FormatCommError("cmd=$G*"));
    }

    private async Task<GraphStopResult> SendGraphStopOnceAsync(CancellationToken ct)
    {
        string raw;
        try
        {
            raw = await _transport.SendAsync("$G*", GetTimeoutMs("$G*"), ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return GraphStopResult.NoAck;
        }

        // '.' is checked before '?', so a reply containing both counts as DotAck.
        var s = DriverCommandReplyPolicy.Normalize(raw);
        if (string.IsNullOrEmpty(s))
        {
            return GraphStopResult.NoAck;
        }

        if (s.IndexOf('.', StringComparison.Ordinal) >= 0)
        {
            return GraphStopResult.DotAck;
        }

        if (s.IndexOf('?', StringComparison.Ordinal) >= 0)
        {
            return GraphStopResult.Question;
        }

        return GraphStopResult.NoAck;
    }

    private enum GraphStopResult
    {
        NoAck,
        Question,
        DotAck
    }

    /// <summary>
    /// The comparison trims and ignores case, so " $r " and "$R" both get 8000 ms. Example: "$V",
    /// "$G+" and "$G*" wait 1000 ms; "$Z", "$S" and "$r" wait 8000 ms; everything else, such as
    /// "12=345", waits 300 ms.
    /// </summary>
    private static int GetTimeoutMs(string cmd)
    {
        cmd = (cmd ?? "").Trim();
        if (cmd.Equals("$V", StringComparison.OrdinalIgnoreCase) ||
            cmd.Equals("$G+", StringComparison.OrdinalIgnoreCase) ||
            cmd.Equals("$G*", StringComparison.OrdinalIgnoreCase))
        {
            return AppRuntimeConfig.DriverCommand.MiddleReplyTimeoutMs;
        }

        if (cmd.Equals("$Z", StringComparison.OrdinalIgnoreCase) ||
            cmd.Equals("$S", StringComparison.OrdinalIgnoreCase) ||
            cmd.Equals("$r", StringComparison.OrdinalIgnoreCase))
        {
            return AppRuntimeConfig.DriverCommand.SlowReplyTimeoutMs;
        }

        return AppRuntimeConfig.DriverCommand.NormalReplyTimeoutMs;
    }

    private async Task SendAckOrThrowAsync(string cmd, CancellationToken ct)
    {
        // An empty command fails at once with "CMD_EMPTY", before anything is sent.
        cmd = (cmd ?? "").Trim();
        if (cmd.Length == 0)
        {
            throw new InvalidOperationException("CMD_EMPTY");
        }

        var kind = await SendAckCoreAsync(cmd, ct).ConfigureAwait(false);
        if (kind == DriverCommandReplyPolicy.ReplyKind.Ack)
        {
            return;
        }

        // Nak means the driver answered and refused, so it gets the not-accepted message. NoReply or
        // an unrecognised kind after five attempts is reported as a timeout carrying the command.
        if (kind == DriverCommandReplyPolicy.ReplyKind.Nack)
        {
            throw new InvalidOperationException(AppText.Err_Driver_CommandNotAccepted);
        }

        throw new TimeoutException(FormatCommError("cmd=" + cmd));
    }

    /// <summary>
    /// Success is either an acknowledgement by IsAckSuccess or a reply that already looks like a
    /// graph frame line. A Nak or a non-empty unrecognised reply throws at once with no further
    /// attempts. Only empty replies, including those from transport failures, are retried, up to
    /// five times.
    /// </summary>
    private async Task StartGraphStreamingCoreAsync(CancellationToken ct)
    {
        Exception? lastEx = null;
        const int MaxAckAttempts = 5;
        var lastRaw = "";

        for (var attempt = 1; attempt <= MaxAckAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            string raw;
            try
            {
                raw = await _transport.SendAsync("$G+", GetTimeoutMs("$G+"), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                lastEx = ex;
                raw = "";
            }

            if (DriverCommandReplyPolicy.IsAckSuccess(raw))
            {
                return;
            }

            // Firmware may emit a graph frame immediately after the $G+ command; that still means streaming started.
            if (GraphStreamFrameAssembler.LooksLikeGraphFrameLine(raw))
            {
                return;
            }

            var kind = DriverCommandReplyPolicy.ParseKind(raw);
            lastRaw = DriverCommandReplyPolicy.Normalize(raw);
            if (kind == DriverCommandReplyPolicy.ReplyKind.Nack)
            {
                throw new InvalidOperationException(AppText.Err_Driver_CommandNotAccepted);
            }

            // The frame check is repeated on the normalized text, so a reply recognisable as a
            // frame only after normalizing does not raise an error.
            if (kind == DriverCommandReplyPolicy.ReplyKind.Other &&
                lastRaw.Length > 0 &&
                !GraphStreamFrameAssembler.LooksLikeGraphFrameLine(lastRaw))
            {
                throw new InvalidOperationException(FormatCommError($"cmd=$G+{Environment.NewLine}reply={lastRaw}"));
            }
        }

        // After five empty replies, the last transport exception, if any, is rethrown in
        // preference to the generic timeout.
        if (lastEx != null)
        {
            throw lastEx;
        }

        throw new TimeoutException(FormatCommError("cmd=$G+"));
    }

    /// <summary>
    /// The trimmed detail, for example "cmd=$G+", is inserted into the AppText format using the
    /// invariant culture.
    /// </summary>
    private static string FormatCommError(string detail)
    {
        detail = (detail ?? "").Trim();
        return string.Format(CultureInfo.InvariantCulture, AppText.Err_Driver_CommError_Detail_Format, detail);
    }
}
