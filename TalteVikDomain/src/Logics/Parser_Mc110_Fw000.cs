/*
 * Converts each raw driver line into a new snapshot built on the previous one, choosing the action
 * by the line's source: "$X" sets busy, "$E" feeds a five-point average and a speed estimate, "$R"
 * combines with the last averaged E to give current position, and any integer source is handled as
 * a numbered parameter. State carries across calls, so lines must be applied in arrival order to
 * one instance. Parameters 31, 34, 35 and 38 store direction and encoder settings that later E and
 * R lines depend on; until they arrive, speed and position stay unset.
 */
using System;
using System.Globalization;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics;

public sealed class Parser_Mc110_Fw000
{
    // ------------------------------------------------------------
    // E平均5点を保持
    // ------------------------------------------------------------
    private readonly LegacyEAvg5 _eAvg = new();

    // 旧プログラム変数同等（PAIR_E/PAIR_R）
    private int _pairEAvg;
    /// <summary>
    /// True only between a parsed $E and the next parsed $R or any $X, so a position is never built
    /// from a stale average.
    /// </summary>
    private bool _hasPairE;

    // 直近で対になった R と E 平均（パラメータ31で位置を再算出する元）
    private int? _lastPairR;
    private int? _lastPairE;

    // 旧プログラム変数同等
    private int? _Dir;
    /// <summary>
    /// These three are set only by parameters 38, 34 and 35; a value of -1 leaves the last known
    /// setting in place.
    /// </summary>
    private int? _SensorType;
    private int? _EncHigh;
    private int? _EncLow;

    // 速度算出用の作業値
    private int? _lastPosForSpeed;
    /// <summary>
    /// Baseline (averaged E and its time) that the next speed estimate measures from.
    /// </summary>
    private DateTime? _lastTimeForSpeedUtc;

    /// <summary>
    /// Returns false only when the source is not $X/$E/$R and not an integer, or when parameter
    /// data is not an integer; every other path returns true, even if the snapshot is unchanged.
    /// </summary>
    public bool TryApply(DriverSnapshot? prev, in DriverSampleRaw raw, out DriverSnapshot next)
    {
        // A missing previous snapshot is replaced by a seed, so next is never null on any return.
        next = prev ?? DriverSnapshot.CreateSeed(raw.UtcTime, TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch.Unknown);

        var src = raw.Source ?? "";
        // Trims NUL padding along with whitespace before any parsing.
        var t = (raw.Text ?? "").Trim(' ', '\t', '\r', '\n', '\0');

        // ------------------------------------------------------------
        // $X 系：Busy 判定
        // ------------------------------------------------------------
        if (src.Equals("$X", StringComparison.OrdinalIgnoreCase))
        {
            // Cancels pairing, so an $R arriving after a busy report cannot use an earlier E.
            _hasPairE = false;

            next = new DriverSnapshot(next, raw.UtcTime, busy: Common.ParseBusyFromX(t));

            return true;
        }

        if (src.Equals("$E", StringComparison.OrdinalIgnoreCase))
        {
            // An unparsable E keeps the snapshot and leaves the pairing flag as it was.
            if (!Common.TryParseInt32Loose(t, out var vRaw))
                return true;

            var vAvg = _eAvg.Apply(vRaw);

            next = new DriverSnapshot(next, raw.UtcTime, rawEncoderLatest: vAvg);

            _pairEAvg = vAvg;
            _hasPairE = true;

            // Speed is derived from the averaged value, not the raw reading.
            var speed = TryCalcSpeedRpmFromE(vAvg, raw.UtcTime);
            if (speed.HasValue)
            {
                next = new DriverSnapshot(next, raw.UtcTime, motorSpeedRpm: speed.Value);
            }

            return true;
        }

        // ------------------------------------------------------------
        // $R 単体：PAIR_E が直前にあれば、現在位置の確定に使う
        // ------------------------------------------------------------
        if (src.Equals("$R", StringComparison.OrdinalIgnoreCase))
        {
            // Returning here skips the flag reset below, so an earlier E can still pair with a
            // later valid $R.
            if (!Common.TryParseInt32Loose(t, out var vR))
                return true;

            next = new DriverSnapshot(next, raw.UtcTime, rawEncoderSync: vR);

            if (_hasPairE)
            {
                _lastPairR = vR;
                _lastPairE = _pairEAvg;
            }

            // PAIR_E がある時だけ現在位置を確定
            if (_hasPairE && _Dir is int dir)
            {
                // Example: vR 1200 and E average 1000 give 200 when dir is 0 or 3, and 2200
                // otherwise.
                var pos = Common.CalcLegacyDelta(vR, _pairEAvg, dir);

                next = new DriverSnapshot(next, raw.UtcTime, currentPos: pos);
            }

            // Each E average pairs with at most one R.
            _hasPairE = false;
            return true;
        }

        // ------------------------------------------------------------
        // それ以外は param_no/param_data で扱う
        // ------------------------------------------------------------
        if (!Common.TryParseParamNo(src, out var paramNo))
            return false;

        if (!Common.TryParseInt32Loose(t, out var dataVal))
            return false;

        switch (paramNo)
        {
            case 87:
                // STSエンコード読みの適用
                Common.ApplyLegacyDriverStsEncoding(dataVal, raw.UtcTime, ref next);
                return true;

            case 86:
                // -1 means no data; the unchecked cast keeps the bit pattern, so -2 becomes
                // 0xFFFFFFFE.
                if (dataVal != -1)
                    next = new DriverSnapshot(next, raw.UtcTime, status: unchecked((uint)dataVal));
                return true;

            case 85:
                if (dataVal != -1)
                    next = new DriverSnapshot(next, raw.UtcTime, timer: dataVal);
                return true;

            // Position is recomputed from the last paired R and averaged E using the stored
            // direction, even when this parameter carries -1.
            case 31:
                if (dataVal != -1)
                    _Dir = dataVal;

                // 直前の R/E ペアから差分を算出
                var cmd = _lastPairR;
                var cur = _lastPairE;

                if (cmd.HasValue && cur.HasValue && _Dir.HasValue)
                {
                    var pos = Common.CalcLegacyDelta(cmd.Value, cur.Value, _Dir.Value);
                    next = new DriverSnapshot(next, raw.UtcTime, currentPos: pos);
                }
                return true;

            case 38:
                if (dataVal != -1)
                    _SensorType = dataVal;
                return true;

            case 34:
                if (dataVal != -1)
                    _EncHigh = dataVal;
                return true;

            case 35:
                if (dataVal != -1)
                    _EncLow = dataVal;
                return true;
        }

        // Unrecognised parameter numbers are accepted with no change.
        return true;
    }

    /// <summary>
    /// Every exit updates the baseline, so a null result (missing encoder settings, first sample,
    /// or a non-positive interval) still makes this sample the starting point for the next one.
    /// </summary>
    private double? TryCalcSpeedRpmFromE(int eAvgNow, DateTime utcNow)
    {
        var encPulse = Common.CalcMotorEncoderPulse(_EncHigh, _EncLow, _SensorType);
        if (encPulse <= 0)
        {
            _lastPosForSpeed = eAvgNow;
            _lastTimeForSpeedUtc = utcNow;
            return null;
        }

        if (_lastPosForSpeed is null || _lastTimeForSpeedUtc is null)
        {
            _lastPosForSpeed = eAvgNow;
            _lastTimeForSpeedUtc = utcNow;
            return null;
        }

        var ms = (utcNow - _lastTimeForSpeedUtc.Value).TotalMilliseconds;
        if (ms <= 0)
        {
            _lastPosForSpeed = eAvgNow;
            _lastTimeForSpeedUtc = utcNow;
            return null;
        }

        // 距離パルス → 分単位ミリ秒 → rpm
        var deltaPulse = (double)eAvgNow - (double)_lastPosForSpeed.Value;
        // Example: 4000 pulses over 100 ms with encPulse 4000 gives 4000 × 60000 / 100 / 4000 =
        // 600 rpm; a falling count gives a negative rpm.
        var rpm = deltaPulse * 60000.0 / ms / encPulse;

        _lastPosForSpeed = eAvgNow;
        _lastTimeForSpeedUtc = utcNow;

        // Rounded to two decimals, with halves going away from zero.
        return Math.Round(rpm, 2, MidpointRounding.AwayFromZero);
    }

    // ============================================================
    // E値の5点移動平均（符号反転で大きく飛んだ時はリセット）
    // ============================================================
    internal sealed class LegacyEAvg5
    {
        private const int Count = 5;
        /// <summary>
        /// A reading at or beyond ±2,000,000,000 whose sign differs from the previous one clears
        /// the window, so the average never mixes values from both sides of a wrap.
        /// </summary>
        private const int ResetThreshold = 2000000000;

        private readonly int[] _buf = new int[Count];
        private int _cnt;
        private int _idx;
        /// <summary>
        /// A long total keeps the sum of five ints from overflowing.
        /// </summary>
        private long _total;
        private int _prev;
        private bool _prevValid;

        public int Apply(int now)
        {
            // XOR sets the sign bit only when the signs differ, e.g. previous 5 and now -3.
            var signChanged = _prevValid && ((now ^ _prev) & int.MinValue) != 0;
            if (signChanged && (now <= -ResetThreshold || now >= ResetThreshold))
                Reset();

            // Once the window is full, _idx points at the oldest value, which is removed from the
            // total before it is overwritten.
            if (_cnt >= Count)
                _total -= _buf[_idx];

            _buf[_idx] = now;
            _prev = now;
            _prevValid = true;
            _total += now;

            _idx = (_idx + 1) % Count;

            if (_cnt < Count)
                _cnt++;

            // Dividing by _cnt averages the first samples over fewer points; integer division
            // truncates toward zero, so 1 and 2 give 1.
            return (int)(_total / _cnt);
        }

        private void Reset()
        {
            Array.Clear(_buf, 0, _buf.Length);
            _cnt = 0;
            _idx = 0;
            _total = 0;
            _prevValid = false;
            _prev = 0;
        }
    }

    // ============================================================
    // ここから下は $X/$E/$R と param の数値処理を小分けしたもの
    // ============================================================
    internal static class Common
    {
        /// <summary>
        /// Only the first character is checked, case-sensitively; empty text or an unknown letter
        /// gives null.
        /// </summary>
        internal static bool? ParseBusyFromX(string x)
        {
            if (string.IsNullOrEmpty(x)) return null;

            switch (x[0])
            {
                case 'R': return false;
                case 'B':
                case 'E':
                case 'M':
                case 'F': return true;
                default: return null;
            }
        }

        /// <summary>
        /// param_no = コマンド文字列全体の整数値
        /// </summary>
        internal static bool TryParseParamNo(string cmd, out int pno)
            => int.TryParse((cmd ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out pno);

        /// <summary>
        /// Accepts an optional sign and surrounding whitespace but no decimals or separators; on
        /// failure v is 0.
        /// </summary>
        internal static bool TryParseInt32Loose(string s, out int v)
        {
            v = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;
            return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// The result is the difference when dir31 is 0 or 3, otherwise the sum.
        /// </summary>
        internal static long CalcLegacyDelta(long commandPos, long currentPos, int dir31)
        {
            // dir=0/3: 差、それ以外: 和
            if (dir31 is 0 or 3) return commandPos - currentPos;
            return commandPos + currentPos;
        }

        internal static int CalcMotorEncoderPulse(int? encHigh, int? encLow, int? sensorType)
        {
            // EncHigh*10000+EncLow、bit6 が立っていなければ4倍
            if (encHigh is null || encLow is null) return 0;

            // Example: high 1 and low 2500 give 12500, which becomes 50000 when sensor bit 6 is
            // clear.
            var enc = encHigh.Value * 10000 + encLow.Value;
            // A non-positive result returns 0, which makes the speed calculation skip this sample.
            if (enc <= 0) return 0;

            // bit6 = 0x40
            if (((sensorType ?? 0) & 0x0040) == 0)
            {
                enc *= 4;
            }
            return enc;
        }

        /// <summary>
        /// Only bits 0x0001 (servo on, as the poller and the session read it), 0x0004 and 0x0400
        /// become flags; all other bits survive only in the raw value stored on the snapshot.
        /// </summary>
        internal static void ApplyLegacyDriverStsEncoding(int st, DateTime utc, ref DriverSnapshot snap)
        {
            bool servoOn = (st & 0x0001) != 0;         // 1 = サーボON
            bool isModeChange = (st & 0x0004) != 0;    // 4 = モード変更
            bool isAlarm = (st & 0x0400) != 0;         // 0x0400 = アラーム

            snap = new DriverSnapshot(
                snap,
                utc,
                driverStsRaw: st,
                servoOn: servoOn,
                isAlarm: isAlarm,
                isModeChange: isModeChange);
        }
    }
}
