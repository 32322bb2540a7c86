/*
 * Turns one 150-byte $$MP payload into the next driver snapshot. TryApply checks the source tag,
 * length and leading mode character, then reads little-endian 32-bit words at fixed offsets. The
 * first word goes through a PositionAverager that the parser instance keeps across calls, so
 * frames should be applied in time order on one instance. Speed and currents become rpm and Arms,
 * and status and alarm words pass through Fw300StatusAlarmCodec before a new DriverSnapshot is
 * built from the previous one.
 */
using System;
using static TalteVik.Domain.StaticValues.AppRuntimeConfig;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics
{
    public abstract class Mc2xxMpParserBase
    {
        public const int ExpectedLength = 150;
        private readonly PositionAverager _posAvg;

        /// <summary>
        /// A window below 1 is raised to 1, which makes the averager return each position
        /// unchanged.
        /// </summary>
        protected Mc2xxMpParserBase(int positionAverageWindow = 1)
        {
            _posAvg = new PositionAverager(Math.Max(1, positionAverageWindow));
        }

        public bool TryApply(DriverSnapshot prev, in DriverSampleRaw raw, out DriverSnapshot next)
        {
            // next is assigned before any check, so every false return leaves it as prev, or as a
            // seed with an Unknown branch when prev is null.
            next = prev ?? DriverSnapshot.CreateSeed(raw.UtcTime, DriverFirmwareBranch.Unknown);

            // A null source counts as empty, and whitespace and letter case are ignored, so " $$mp
            // " is accepted.
            if (!(raw.Source ?? "").Trim().Equals("$$MP", StringComparison.OrdinalIgnoreCase))
                return false;

            var b = raw.Payload;
            if (b == null || b.Length != ExpectedLength)
                return false;

            char x = (char)b[0];
            if (!IsValidMpX(x))
                return false;

            int i1 = ReadInt32Le(b, 1);
            int i2 = ReadInt32Le(b, 5);
            int i3 = ReadInt32Le(b, 9);
            int i5 = ReadInt32Le(b, 17);
            int i6 = ReadInt32Le(b, 21);
            int i7 = ReadInt32Le(b, 25);
            int i8 = ReadInt32Le(b, 29);
            int i9 = ReadInt32Le(b, 33);
            int i10 = ReadInt32Le(b, 37);
            int i11 = ReadInt32Le(b, 41);
            int i12 = ReadInt32Le(b, 45);
            int i13 = ReadInt32Le(b, 49);
            int i14 = ReadInt32Le(b, 53);
            byte u15 = b[57];
            byte u16 = b[58];

            int ipAvg = _posAvg.Push(i1);
            // pa is i5 minus the averaged position; with i5 = 1000 and ipAvg = 990 it is 10.
            long pa = i5 - ipAvg;

            // Speed and current scaling always uses the Mc200_Fw302_03B branch, whichever subclass
            // is parsing.
            double rpm = GraphSignalValue.SpeedRawToRpm(DriverFirmwareBranch.Mc200_Fw302_03B, i2);
            double ia = GraphSignalValue.CurrentRawToArms(DriverFirmwareBranch.Mc200_Fw302_03B, i3);
            double ib = GraphSignalValue.CurrentRawToArms(DriverFirmwareBranch.Mc200_Fw302_03B, i6);

            var dev = Fw300StatusAlarmCodec.DecodeDriverStatus426((uint)i7);
            var spn = true;
            var alarm = Fw300StatusAlarmCodec.NormalizeAlarm425Word(i8);
            var conf = true;
            var ua = Fw300StatusAlarmCodec.NormalizeAlarmSubOrHistoryValue(i9);
            var ub = Fw300StatusAlarmCodec.NormalizeAlarmSubOrHistoryValue(i10);
            var ur = Fw300StatusAlarmCodec.NormalizeAlarmSubOrHistoryValue(i11);
            var us = Fw300StatusAlarmCodec.NormalizeAlarmSubOrHistoryValue(i12);
            var ux = Fw300StatusAlarmCodec.NormalizeAlarmSubOrHistoryValue(i13);
            var up = Fw300StatusAlarmCodec.NormalizeAlarmSubOrHistoryValue(i14);

            next = new DriverSnapshot(
                next,
                raw.UtcTime,
                dev.DriverStatus,
                dev.ReverseLag,
                dev.ErrorData,
                false,
                dev.Busy,
                false,
                dev.Warning,
                null,
                x,
                spn,
                alarm,
                conf,
                ua,
                u15,
                i5,
                ipAvg,
                pa,
                null,
                i2,
                i6,
                i3,
                ub,
                ur,
                us,
                ux,
                up,
                u16,
                null,
                rpm,
                ib,
                ia,
                null,
                null,
                false,
                false,
                false,
                false,
                false,
                false);

            return true;
        }

        private static bool IsValidMpX(char c) => c switch
        {
            'B' or 'R' or 'E' or 'M' or 'F' => true,
            _ => false
        };

        /// <summary>
        /// Assembles four bytes least significant first; the top byte fills the sign bit, so 01 00
        /// 00 80 reads as int.MinValue + 1.
        /// </summary>
        private static int ReadInt32Le(byte[] b, int start)
        {
            return b[start] | (b[start + 1] << 8) | (b[start + 2] << 16) | (b[start + 3] << 24);
        }
    }

    /// <summary>
    /// Running mean over a ring buffer of the last _max positions; _total is a long so that summing
    /// int values near the limits cannot overflow.
    /// </summary>
    internal sealed class PositionAverager
    {
        private readonly int _max;
        private readonly int[] _buf;
        private int _count;
        private int _set;
        private long _total;
        private int _prev;
        private bool _hasPrev;

        public PositionAverager(int max) { _max = Math.Max(1, max); _buf = new int[_max]; }

        public int Push(int value)
        {
            if (_max <= 1)
            {
                _prev = value; _hasPrev = true;
                return value;
            }

            // A sign flip onto a value at or beyond ±2,000,000,000 is treated as the counter
            // wrapping and clears the window: 2,147,000,000 followed by -2,147,000,000 resets, but
            // 5 followed by -3 does not.
            if (_hasPrev && ((value ^ _prev) & int.MinValue) != 0)
            {
                if (value is <= -2_000_000_000 or >= 2_000_000_000)
                    Reset();
            }

            // Once the buffer is full, the oldest entry at _set is subtracted before it is
            // overwritten.
            if (_count >= _max) _total -= _buf[_set];
            else _count++;

            _buf[_set] = value;
            _total += value;
            _set++; if (_set >= _max) _set = 0;

            _prev = value; _hasPrev = true;
            // Integer division truncates toward zero, so pushes of 10, 20 and 35 give 65 / 3 = 21.
            return (int)(_total / _count);
        }

        private void Reset()
        {
            Array.Clear(_buf, 0, _buf.Length);
            _count = 0; _set = 0; _total = 0; _hasPrev = false; _prev = 0;
        }
    }
}
