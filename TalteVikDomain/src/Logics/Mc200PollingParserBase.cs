/*
 * Turns each polled controller reply, a source tag plus its text, into a new DriverSnapshot built
 * from the previous one, so the caller passes the returned snapshot back in on the next call.
 * TryApply branches on the tag. $X opens a cycle and records busy state, the other $ tags carry
 * measurements, and purely numeric tags are parameter numbers for direction, driver status and
 * alarms. The instance keeps per-cycle state (direction, servo-on, Edev, smoothed E, raw R) that
 * ApplyPositionDeltaFromEr combines into a position, and ResetCycle clears its flags on every $X.
 * One instance should therefore follow a single stream in order.
 */
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.AppRuntimeConfig;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;
using System;
using System.Globalization;

namespace TalteVik.Domain.Logics;

/// <summary>
/// MC200/RALREVAN1930 相当のポーリングストリームを解釈する基底。$X / $E / $R / $Edev / $Espd /
/// $Ecur / $Rcur / $i とパラメータ番号付きの応答を処理する。
/// </summary>
public abstract class Mc200PollingParserBase
{
    /// <summary>
    /// Parameter numbers are resolved once, when the type is first used, and compared against the
    /// numeric source tag in TryApply; CanonicalDir's value later picks the sign rule in
    /// ApplyPositionDeltaFromEr.
    /// </summary>
    private static readonly int CanonicalDir = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.MOTOR_INIT_POSITION);
    private static readonly int PnoDriverSts = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.DRIVER_STS);
    private static readonly int PnoAlarm = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM);
    private static readonly int PnoAlarmSub = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_SUB);
    private static readonly int PnoAlarmHist1 = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_PREV);
    private static readonly int PnoAlarmHist2 = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_2T);
    private static readonly int PnoAlarmHist3 = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_3T);
    private static readonly int PnoAlarmHist4 = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_4T);
    private static readonly int PnoAlarmHist5 = ParameterSkipCatalog.CanonicalNoOf(ParamContents_Fw300.ALARM_5T);

    /// <summary>
    /// This evaluates to 5; the Math.Max keeps the averager window at one or more.
    /// </summary>
    private static readonly int PositionAverageWindow = Math.Max(1, ParameterSkipCatalog.DefaultPositionAverageWindow);

    // $E の生値に移動平均を適用する。
    private readonly PositionAverager _posAvg = new(PositionAverageWindow);
    protected Mc200PollingParserBase() {}

    /// <summary>このパース結果が対象とする FW 枝（派生クラスが返す）。</summary>
    protected abstract DriverFirmwareBranch Branch { get; }

    /// <summary>
    /// _dir is never cleared by ResetCycle, so the last direction read persists across cycles and
    /// is 0 until the direction parameter is first seen, which selects the R - E rule.
    /// </summary>
    private int _dir;
    /// <summary>
    /// Only a driver status reply sets this, and every $X clears it, so E/R positions are derived
    /// only after the status parameter has arrived within the current cycle.
    /// </summary>
    private bool _servoOnKnown;
    private bool _servoOn;
    private bool _hasEdev;
    private int _edevRaw;
    private bool _hasE;
    private int _eSmoothed;
    private bool _hasR;
    private int _rRaw;


    /// <summary>
    /// Returns true whenever the source tag is recognized, even if its text fails to parse, in
    /// which case next is left as prev (or the seed). False means an unknown tag; next then still
    /// holds prev or a fresh seed.
    /// </summary>
    public bool TryApply(DriverSnapshot? prev, in DriverSampleRaw raw, out DriverSnapshot next)
    {
        // A missing previous snapshot is seeded with DriverFirmwareBranch.Unknown, not with
        // Branch.
        next = prev ?? DriverSnapshot.CreateSeed(raw.UtcTime, DriverFirmwareBranch.Unknown);
        var src = (raw.Source ?? string.Empty).Trim();
        // The reply text also loses NUL and line-break padding at both ends, while the source tag
        // is only trimmed of whitespace.
        var line = (raw.Text ?? string.Empty).Trim(' ', '\t', '\r', '\n', '\0');

        // cycle のリセット。
        if (src.Equals("$X", StringComparison.OrdinalIgnoreCase))
        {
            // Clearing happens before the new snapshot is built, so any $E/$R/$Edev from the
            // previous cycle can no longer feed a position.
            ResetCycle();
            // The busy value fills the seventh value slot; an empty or unrecognized first
            // character yields null.
            var busy = ParseBusyFromX(line);
            next = new DriverSnapshot(
                next, raw.UtcTime,
                null, null, null, false, null, null, busy, null, null, false, null, false, null, null,
                null, null, null,
                null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null,
                false, false, false, false, false, false);
            return true;
        }
        if (src.Equals("$E", StringComparison.OrdinalIgnoreCase))
        {
            if (TryParseInt32Loose(line, out var eRaw))
            {
                // The raw encoder count is pushed into the averager, and only the returned
                // smoothed value is stored, both in the snapshot and in _eSmoothed for the
                // position rule.
                var eSmoothed = _posAvg.Push(eRaw);
                _hasE = true;
                _eSmoothed = eSmoothed;
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                    null, eSmoothed, null,
                    null, null, null, null, null, null, null, null, null,
                    null, null, null, null, null, null, null,
                    false, false, false, false, false, false);
                // Each new E, R, direction or status value retries the position derivation, so the
                // position appears as soon as the last required input of the cycle arrives,
                // whatever their order.
                next = ApplyPositionDeltaFromEr(next, raw.UtcTime);
            }

            return true;
        }
        if (src.Equals("$R", StringComparison.OrdinalIgnoreCase))
        {
            if (TryParseInt32Loose(line, out var rRaw))
            {
                _hasR = true;
                _rRaw = rRaw;
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                    rRaw, null, null,
                    null, null, null, null, null, null, null, null, null,
                    null, null, null, null, null, null, null,
                    false, false, false, false, false, false);
                next = ApplyPositionDeltaFromEr(next, raw.UtcTime);
            }

            return true;
        }
        if (src.Equals("$Edev", StringComparison.OrdinalIgnoreCase))
        {
            // ResetCycle で毎 cycle クリアし、前 cycle 値の漏れ込みを防ぐ。
            if (TryParseInt32Loose(line, out var edev))
            {
                // Once set, _hasEdev makes ApplyPositionDeltaFromEr prefer this value over any E/R
                // combination until the next $X.
                _hasEdev = true;
                _edevRaw = edev;
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                    null, null, edev,
                    null, null, null, null, null, null, null, null, null,
                    null, null, null, null, null, null, null,
                    false, false, false, false, false, false);
            }

            return true;
        }

        if (src.Equals("$Espd", StringComparison.OrdinalIgnoreCase))
        {
            // Unlike the other tags this calls int.TryParse directly; the outcome matches, since
            // NumberStyles.Integer tolerates surrounding whitespace and blank text fails anyway.
            if (int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out var speedRaw))
            {
                // r/min への換算は GraphSignalValue.SpeedRawToRpm に委ねる。
                var rpm = GraphSignalValue.SpeedRawToRpm(Branch, speedRaw);
                // Both the raw speed and its converted r/min value are written, in separate slots.
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                    null, null, null,
                    null, speedRaw, null, null, null, null, null, null, null,
                    null, null, rpm, null, null, null, null,
                    false, false, false, false, false, false);
            }

            return true;
        }

        if (src.Equals("$Ecur", StringComparison.OrdinalIgnoreCase))
        {
            if (TryParseInt32Loose(line, out var ecurRaw))
            {
                // A 値への換算は枝ごとに GraphSignalValue に委ねる。
                var ecurArms = GraphSignalValue.CurrentRawToArmsLegacyStatus(Branch, ecurRaw);
                // The raw value and its converted current go into slots that differ from the ones
                // $Rcur uses, so the two currents are kept apart.
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                    null, null, null,
                    null, null, null, ecurRaw, null, null, null, null, null,
                    null, null, null, null, ecurArms, null, null,
                    false, false, false, false, false, false);
            }

            return true;
        }

        if (src.Equals("$Rcur", StringComparison.OrdinalIgnoreCase))
        {
            if (TryParseInt32Loose(line, out var rcurRaw))
            {
                // Ecur と同じ換算を適用する。
                var rcurArms = GraphSignalValue.CurrentRawToArmsLegacyStatus(Branch, rcurRaw);
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                    null, null, null,
                    null, null, rcurRaw, null, null, null, null, null, null,
                    null, null, null, rcurArms, null, null, null,
                    false, false, false, false, false, false);
            }

            return true;
        }

        if (src.Equals("$i", StringComparison.OrdinalIgnoreCase))
        {
            // $i は下位 1 byte を入力状態として保持する。
            if (TryParseInt32Loose(line, out var iIn))
            {
                // Only the low byte survives the mask: 421 (0x1A5) becomes 165 (0xA5), and -1
                // becomes 255.
                next = new DriverSnapshot(
                    next, raw.UtcTime,
                    null, null, null, false, null, null, null, null, null, false, null, false, null, (byte)(iIn & 0xFF),
                    null, null, null,
                    null, null, null, null, null, null, null, null, null,
                    null, null, null, null, null, null, null,
                    false, false, false, false, false, false);
            }

            return true;
        }

        // Any tag that parses as a plain integer is treated as a parameter number; one matching
        // none of the known numbers falls through to return false.
        if (TryParseParamNo(src, out var pno))
        {
            if (pno == CanonicalDir)
            {
                if (TryParseInt32Loose(line, out var dir))
                {
                    // The direction is only cached here and written to no snapshot slot; it
                    // affects output solely through the position rule.
                    _dir = dir;
                    next = ApplyPositionDeltaFromEr(next, raw.UtcTime);
                }

                return true;
            }

            if (pno == PnoDriverSts)
            {
                // The status word parses to a 32-bit unsigned value and is then decoded into
                // individual flags.
                if (Fw300StatusAlarmCodec.TryParseBitWord32(line, out var stRaw))
                {
                    ApplyMc200Post300DriverStsEncoding(stRaw, raw.UtcTime, ref next);
                }

                return true;
            }

            if (pno == PnoAlarm)
            {
                // A parse can succeed yet yield no value; the snapshot is then left unchanged and
                // the reply still counts as handled.
                if (Fw300StatusAlarmCodec.TryParseAlarm425Word(line, out var alarm) && alarm.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, alarm.Value, false, null, null,
                        null, null, null,
                        null, null, null, null, null, null, null, null, null,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }

            if (pno == PnoAlarmSub)
            {
                if (Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(line, out var sub) && sub.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, null, false, sub.Value, null,
                        null, null, null,
                        null, null, null, null, null, null, null, null, null,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }

            if (pno == PnoAlarmHist1)
            {
                // The five history parameters each fill their own consecutive slot in the same
                // argument row, history 1 in the first of them.
                if (Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(line, out var pTime) && pTime.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                        null, null, null,
                        null, null, null, null, pTime.Value, null, null, null, null,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }

            if (pno == PnoAlarmHist2)
            {
                if (Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(line, out var t2) && t2.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                        null, null, null,
                        null, null, null, null, null, t2.Value, null, null, null,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }

            if (pno == PnoAlarmHist3)
            {
                if (Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(line, out var t3) && t3.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                        null, null, null,
                        null, null, null, null, null, null, t3.Value, null, null,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }

            if (pno == PnoAlarmHist4)
            {
                if (Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(line, out var t4) && t4.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                        null, null, null,
                        null, null, null, null, null, null, null, t4.Value, null,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }

            if (pno == PnoAlarmHist5)
            {
                if (Fw300StatusAlarmCodec.TryParseAlarmSubOrHistoryValue(line, out var t5) && t5.HasValue)
                {
                    next = new DriverSnapshot(
                        next, raw.UtcTime,
                        null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                        null, null, null,
                        null, null, null, null, null, null, null, null, t5.Value,
                        null, null, null, null, null, null, null,
                        false, false, false, false, false, false);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// _dir, _servoOn, _eSmoothed, _rRaw and the averager are left untouched; only the has-flags
    /// are cleared, and those flags are what gate reuse of the values. Smoothing therefore carries
    /// on across cycles.
    /// </summary>
    private void ResetCycle()
    {
        // 前 cycle が部分的にしか更新されなかった場合に旧値が漏れ込まないよう、
        // cycle ごとの値をクリアする。
        _hasEdev = false;
        _edevRaw = 0;
        _hasE = false;
        _hasR = false;
        _servoOnKnown = false;
    }

    private void ApplyMc200Post300DriverStsEncoding(uint stRaw, DateTime utc, ref DriverSnapshot snap)
    {
        var decoded = Fw300StatusAlarmCodec.DecodeDriverStatus426(stRaw);
        // サーボオン状態を保持する。
        _servoOnKnown = true;
        _servoOn = decoded.ReverseLag;
        // Decoded status fields fill the leading slots: elapsed time, servo-on, zero-speed, the
        // blacked flag and the warning flag.
        snap = new DriverSnapshot(
            snap, utc,
            decoded.DriverStatus, decoded.ReverseLag, decoded.ErrorData, false, decoded.Busy, false, decoded.Warning, null, null, false, null, false, null, null,
            null, null, null,
            null, null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null,
            false, false, false, false, false, false);
        snap = ApplyPositionDeltaFromEr(snap, utc);
    }

    /// <summary>
    /// Precedence is: Edev, if received this cycle; otherwise nothing while the servo state is
    /// unknown or on; otherwise R and smoothed E combined, if both arrived this cycle. In every
    /// other case the snapshot is returned unchanged.
    /// </summary>
    private DriverSnapshot ApplyPositionDeltaFromEr(DriverSnapshot snap, DateTime utc)
    {
        // $Edev が来ていればその値を位置とする。
        if (_hasEdev)
        {
            return new DriverSnapshot(
                snap, utc,
                null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                null, null, _edevRaw,
                null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null,
                false, false, false, false, false, false);
        }

        // サーボ状態が未知、またはサーボオン中は $E/$R から位置を組み立てない。
        if (!_servoOnKnown || _servoOn)
        {
            return snap;
        }

        if (_hasE && _hasR)
        {
            // 方向 0/3 では R - E、それ以外では R + E を位置とする。
            var posAbs = (_dir == 0 || _dir == 3) ? _rRaw - _eSmoothed : _rRaw + _eSmoothed;
            // The derived position goes into the same slot that $Edev fills, so consumers see one
            // position value whichever source produced it.
            return new DriverSnapshot(
                snap, utc,
                null, null, null, false, null, null, null, null, null, false, null, false, null, null,
                null, null, posAbs,
                null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null,
                false, false, false, false, false, false);
        }

        return snap;
    }

    // $X 応答の先頭文字からビジー状態を判定する。R=待機、B/E/M/F=処理中、それ以外は不明。
    private static bool? ParseBusyFromX(string x)
    {
        // Empty text, which includes a reply that was all padding before trimming, reports busy as
        // unknown.
        if (string.IsNullOrEmpty(x))
        {
            return null;
        }

        // Only the first character is checked, and the match is case-sensitive, so a lowercase 'r'
        // also yields null.
        return x[0] switch
        {
            'R' => false,
            'B' or 'E' or 'M' or 'F' => true,
            _ => null,
        };
    }

    /// <summary>
    /// A tag such as "425" parses to 425, while "$X" fails; a null tag is treated as empty and also
    /// fails.
    /// </summary>
    private static bool TryParseParamNo(string cmd, out int pno) => int.TryParse((cmd ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pno);

    private static bool TryParseInt32Loose(string s, out int v)
    {
        v = 0;

        // Blank or whitespace-only text fails here with v left at 0, before any parse is
        // attempted.
        if (string.IsNullOrWhiteSpace(s))
        {
            return false;
        }

        return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
    }
}
