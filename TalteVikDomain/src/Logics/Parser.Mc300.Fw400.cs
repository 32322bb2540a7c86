/*
 * Turns one text reply from the drive, tagged by the command or parameter number that produced it,
 * into a new DriverSnapshot built on the previous one. TryApply picks a branch by the source tag.
 * It cuts the reply body at its first line break, then parses it as an integer or through
 * Fw300StatusAlarmCodec. Speed and current are converted with the Mc300_Fw400 branch scaling.
 * Actual-position replies pass through a five-sample averager held in the instance, so successive
 * calls share that state and one instance should serve one reply stream. A false result means the
 * reply was not used, and next then still holds the previous or seed snapshot.
 */
using System;
using System.Globalization;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects.Drivers;
using FirmwareVersionClass = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics;

/// <summary>
/// Carries only the position averager; every helper is static, so the instance exists to keep
/// averaging state between TryApply calls.
/// </summary>
public sealed class Parser_Mc300_Fw400
{
    /// <summary>
    /// Window size handed to PositionAverager at construction; it stays fixed for the life of the
    /// instance.
    /// </summary>
    private const int PositionAverageWindow = ParameterSkipCatalog.DefaultPositionAverageWindow;
    private readonly PositionAverager _posAvg;

    public Parser_Mc300_Fw400()
    {
        _posAvg = new PositionAverager(PositionAverageWindow);
    }

    /// <summary>
    /// Each recognised reply yields a snapshot that starts from next and supplies values only in
    /// the slots that reply carries, passing null or false in all the others. Returns true when the
    /// reply was applied or deliberately ignored, which happens when 425, 429 or 420 to 424 give a
    /// null value. Returns false for an empty source or body, an unparsable value or an unknown
    /// tag.
    /// </summary>
    public bool TryApply(DriverSnapshot prev, in DriverSampleRaw raw, out DriverSnapshot next)
    {
        // Assigned first so every early false return still hands back a usable snapshot; with no
        // prior snapshot, a seed is stamped with the sample time and an Unknown firmware branch.
        next = prev ?? DriverSnapshot.CreateSeed(raw.UtcTime, FirmwareVersionClass.DriverFirmwareBranch.Unknown);

        // A null or blank source counts as unparsable instead of throwing.
        var src = (raw.Source ?? "").Trim();
        if (src.Length == 0)
        {
            return false;
        }

        // Keeps only the text before the first CR or LF, trimmed of spaces, tabs and NULs, so 42
        // followed by CR LF becomes 42; the parse helpers strip again, which leaves such text
        // unchanged.
        var body = StripAckAndTrim(raw.Text ?? "");
        if (body.Length == 0)
        {
            return false;
        }

        // Tags match whole and ignore case, so $E never catches $Edev or $Espd, and the order of
        // these string branches does not affect which one runs.
        if (src.Equals("$i", StringComparison.OrdinalIgnoreCase))
        {
            // The status reply must fit a byte, 0 to 255; 256 or a negative value rejects the
            // whole reply.
            if (!TryParseByteDecimalLoose(body, out var statusByte))
            {
                return false;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                statusByte,
                null, null, null,
                null, null, null, null, null, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (src.Equals("$E", StringComparison.OrdinalIgnoreCase))
        {
            if (!TryParseInt64FromText(body, out var xRaw))
            {
                return false;
            }

            // Saturates before the int cast, so a reading like 3000000000 becomes 2147483647
            // instead of wrapping to a negative number.
            var xi = (int)ClampToInt32(xRaw);
            // The averaged value, not the raw reading, becomes the current position, and the
            // averager keeps this sample for later calls.
            var posAvg = _posAvg.Push(xi);
            // Error is command minus averaged actual: command 1000 with average 990 gives 10. With
            // no command stored yet, the error stays null.
            long? posError = next.CommandPos is { } cmd ? cmd - posAvg : null;

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, posAvg, posError,
                null, null, null, null, null, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (src.Equals("$R", StringComparison.OrdinalIgnoreCase))
        {
            if (!TryParseInt64FromText(body, out var xRaw))
            {
                return false;
            }

            // Uses the same sign as the $E branch, new command minus stored current position; the
            // command is stored as the unclamped long.
            long? posError = next.CurrentPos is { } cur ? xRaw - cur : null;

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                xRaw, null, posError,
                null, null, null, null, null, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        // The drive reports the position error directly here; only the error slot is supplied, and
        // command and current position are left null.
        if (src.Equals("$Edev", StringComparison.OrdinalIgnoreCase))
        {
            if (!TryParseInt64FromText(body, out var xRaw))
            {
                return false;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, xRaw,
                null, null, null, null, null, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (src.Equals("$Espd", StringComparison.OrdinalIgnoreCase))
        {
            if (!TryParseInt64FromText(body, out var yRaw))
            {
                return false;
            }

            // Raw speed is clamped to int, then stored both as is and as rpm using the Mc300_Fw400
            // scaling, in separate slots.
            var prevSpeed = (int)ClampToInt32(yRaw);
            var spd = AppRuntimeConfig.GraphSignalValue.SpeedRawToRpm(
                FirmwareVersionClass.DriverFirmwareBranch.Mc300_Fw400,
                prevSpeed);
            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, prevSpeed, null, null, null, null, null, null, null,
                null,
                null, spd, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (src.Equals("$Ecur", StringComparison.OrdinalIgnoreCase))
        {
            if (!TryParseInt64FromText(body, out var yRaw))
            {
                return false;
            }

            // Same clamp and Arms conversion as the $Rcur branch below, but the raw and scaled
            // values go into different slots from the ones $Rcur fills.
            var prevCur = (int)ClampToInt32(yRaw);
            var amps = AppRuntimeConfig.GraphSignalValue.CurrentRawToArms(
                FirmwareVersionClass.DriverFirmwareBranch.Mc300_Fw400,
                prevCur);
            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, prevCur, null, null, null, null, null,
                null,
                null, null, null, amps,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (src.Equals("$Rcur", StringComparison.OrdinalIgnoreCase))
        {
            if (!TryParseInt64FromText(body, out var yRaw))
            {
                return false;
            }

            var prevCur = (int)ClampToInt32(yRaw);
            var amps = AppRuntimeConfig.GraphSignalValue.CurrentRawToArms(
                FirmwareVersionClass.DriverFirmwareBranch.Mc300_Fw400,
                prevCur);
            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, prevCur, null, null, null, null, null, null,
                null,
                null, null, amps, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        // Any tag not matched above must be a decimal parameter number, so text such as $X fails
        // here and returns false.
        if (!TryParseParamNo(src, out var pno))
        {
            return false;
        }

        if (pno == 426)
        {
            // Parameter 426 is a 32-bit status word. Its decoded flags fill the leading slots, the
            // fifth decoded value is dropped, and the fourth and sixth slots are passed false.
            if (!Fw300StatusAlarmCodec.TryParseBitWord32(body, out var w))
            {
                return false;
            }

            var (merge, in5, idle429, speedLim, _, paramImpossible) = Fw300StatusAlarmCodec.DecodeDriverStatus426(w);
            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                merge, in5, idle429, false, speedLim, false, paramImpossible, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, null, null, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (pno == 425)
        {
            // Parameter 425 carries the signed alarm code; a null code means nothing to apply, and
            // the snapshot comes back unchanged with true.
            if (!Fw300StatusAlarmCodec.TryParseAlarm425Word(body, out var signedCode))
            {
                return false;
            }

            if (signedCode is null)
            {
                return true;
            }

            // A zero code clears the alarm: the alarm slot gets 0, its flag is true, and the slot
            // that parameter 429 fills is also set to 0.
            if (signedCode.Value == 0)
            {
                next = new DriverSnapshot(
                    next,
                    raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, 0u, true, 0,
                    null,
                    null, null, null,
                    null, null, null, null, null, null, null, null, null,
                    null,
                    null, null, null, null,
                    null, null,
                    false, false, false, false, false, false);
            }
            else if (!next.Alarm.HasValue || next.Alarm.Value != signedCode.Value)
            {
                // A nonzero code that differs from the one held, or arrives when none is held, is
                // stored with the flag true.
                next = new DriverSnapshot(
                    next,
                    raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, signedCode.Value, true, null,
                    null,
                    null, null, null,
                    null, null, null, null, null, null, null, null, null,
                    null,
                    null, null, null, null,
                    null, null,
                    false, false, false, false, false, false);
            }
            else
            {
                // A repeat of the code already held is stored with the flag false, so the flag
                // marks only a change or a clear.
                next = new DriverSnapshot(
                    next,
                    raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, signedCode.Value, false, null,
                    null,
                    null, null, null,
                    null, null, null, null, null, null, null, null, null,
                    null,
                    null, null, null, null,
                    null, null,
                    false, false, false, false, false, false);
            }

            return true;
        }

        if (pno == 429)
        {
            // Parameters 429 and 420 to 424 share one parser and one pattern: a null value is
            // ignored with true, otherwise the value goes into that parameter's own slot.
            if (!Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(body, out var v429))
            {
                return false;
            }

            if (v429 is null)
            {
                return true;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, v429,
                null,
                null, null, null,
                null, null, null, null, null, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        // Parameters 420 to 424 fill consecutive slots of the same group, in parameter order.
        if (pno == 420)
        {
            if (!Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(body, out var bitVal))
            {
                return false;
            }

            if (bitVal is null)
            {
                return true;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, null, bitVal, null, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (pno == 421)
        {
            if (!Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(body, out var v421))
            {
                return false;
            }

            if (v421 is null)
            {
                return true;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, null, null, v421, null, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (pno == 422)
        {
            if (!Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(body, out var v422))
            {
                return false;
            }

            if (v422 is null)
            {
                return true;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, null, null, null, v422, null, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (pno == 423)
        {
            if (!Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(body, out var v423))
            {
                return false;
            }

            if (v423 is null)
            {
                return true;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, null, null, null, null, v423, null,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        if (pno == 424)
        {
            if (!Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(body, out var v424))
            {
                return false;
            }

            if (v424 is null)
            {
                return true;
            }

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                null, null, null, false, null, null, null, null, null, false, null, false, null,
                null,
                null, null, null,
                null, null, null, null, null, null, null, null, v424,
                null,
                null, null, null, null,
                null, null,
                false, false, false, false, false, false);
            return true;
        }

        // A parsed number outside 420 to 426 and 429, for example 427, is rejected.
        return false;
    }

    /// <summary>
    /// Saturates to the int range but still returns long, so callers cast; values already inside
    /// the range pass through unchanged.
    /// </summary>
    private static long ClampToInt32(long v)
    {
        if (v > int.MaxValue)
        {
            return int.MaxValue;
        }

        if (v < int.MinValue)
        {
            return int.MinValue;
        }

        return v;
    }

    /// <summary>
    /// Integer style allows surrounding whitespace and a leading sign, so " -5 " parses; null
    /// becomes empty and fails.
    /// </summary>
    private static bool TryParseParamNo(string cmd, out int pno)
    {
        return int.TryParse((cmd ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pno);
    }

    /// <summary>
    /// CR 手前までの本文を符号なし10進として解釈する（Fw300 $i）。
    /// </summary>
    public static bool TryParseByteDecimalLoose(string src, out byte value)
    {
        // Zeroed first, so a failed parse always reports 0.
        value = 0;
        var t = StripAckAndTrim(src ?? "");
        return t.Length > 0 && byte.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// CR 手前までの本文を int64 として解釈する。
    /// </summary>
    public static bool TryParseInt64FromText(string src, out long value)
    {
        value = 0;
        var t = StripAckAndTrim(src ?? "");
        // Text outside the long range fails instead of wrapping, for example a 20-digit number.
        return t.Length > 0 && long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Cuts at whichever of CR or LF comes first, then trims only space, tab and NUL from both
    /// ends; any other character at the ends is kept.
    /// </summary>
    private static string StripAckAndTrim(string src)
    {
        if (string.IsNullOrEmpty(src))
        {
            return "";
        }

        var cr = -1;
        for (var i = 0; i < src.Length; i++)
        {
            var c = src[i];
            if (c is '\r' or '\n')
            {
                cr = i;
                break;
            }
        }

        // When no line break exists, the whole string is kept; a reply that starts with CR yields
        // empty text, which callers treat as a failure.
        var head = cr >= 0 ? src[..cr] : src;
        return head.Trim(' ', '\t', '\0');
    }
}
