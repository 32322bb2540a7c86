/*
 * Fills the canonical raw signal row from a driver snapshot and, for streamed rows, derives
 * position error and in-position from the 902 mask. BuildRaw10_FromSnapshot writes slots 0–8
 * always, and slots 9–10 only when the array is long enough. The stream frame assembler calls
 * SynthesizeDeltaAndInPosition after filling slots from tokens.
 */
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics
{
    /// <summary>
    /// Maps driver <see cref="DriverSnapshot"/> to the canonical 11-element raw row.
    /// </summary>
    public static class GraphSignalMapper_Fw300
    {
        /// <summary>
        /// Build raw[0..8]: cmdPos, curPos, Δpos, cmdSpd, curSpd, cmdCur, curCur, |cmdCur|, |curCur|.
        /// raw[9] (alarm) and raw[10] (in-position) are set when the array is long enough.
        /// </summary>
        public static void BuildRaw10_FromSnapshot(in DriverSnapshot snap, long[] raw10)
        {
            // The array needs at least 9 elements for slots 0–8.
            if (raw10 is null) throw new ArgumentNullException(nameof(raw10));

            long cmdPos = snap.CommandPos ?? 0;
            long curPos = snap.CurrentPos ?? 0;

            raw10[0] = cmdPos;
            raw10[1] = curPos;

            // Slot 2 takes the reported delta, else cmd−cur when both positions are known, else 0;
            // for example, cmd 1000 and cur 990 with no delta give 10.
            if (snap.PositionDelta.HasValue)
                raw10[2] = snap.PositionDelta.Value;
            else if (snap.CommandPos.HasValue && snap.CurrentPos.HasValue)
                raw10[2] = cmdPos - curPos;
            else
                raw10[2] = 0;

            int? cmdS = snap.CommandSpeedRaw;
            int? curS = snap.CurrentSpeedRaw;
            // Each speed falls back to the other when missing, so a snapshot with only current
            // speed 250 yields 250 in both slots.
            raw10[3] = cmdS ?? curS ?? 0;
            raw10[4] = curS ?? cmdS ?? 0;

            long cmdC = snap.CommandCurrentRaw ?? 0;
            long curC = snap.CurrentCurrentRaw ?? 0;
            raw10[5] = cmdC;
            raw10[6] = curC;
            // AbsSafe is used because Math.Abs(long.MinValue) throws an OverflowException.
            raw10[7] = AbsSafe(cmdC);
            raw10[8] = AbsSafe(curC);

            if (raw10.Length > 9)
                raw10[9] = snap.Alarm ?? 0;
            if (raw10.Length > 10)
                raw10[10] = (snap.InPosition == true) ? 1 : 0;
        }

        /// <summary>
        /// When 902 has bits 0x1 and 0x2 set: replace raw[2] with cmd−cur if bit 0x4 is off,
        /// and synthesize raw[10] from |Δpos| and the inpos range when a range is available.
        /// </summary>
        public static void SynthesizeDeltaAndInPosition(long[] raw10, int mask902, int inposRange, bool servoOn)
        {
            // Needs slot 10, so arrays shorter than 11 are left untouched.
            if (raw10 is null || raw10.Length <= 10) return;

            bool b2 = (mask902 & 0x1) != 0;
            bool b3 = (mask902 & 0x2) != 0;

            // Both bit 0x1 and bit 0x2 must be set. For example, mask 0x03 recomputes slot 2
            // because 0x4 is clear, while 0x07 keeps the streamed slot 2.
            if (!b2 || !b3) return;

            // raw[2]: compute cmd - cur when bit 0x4 is off
            if ((mask902 & 0x4) == 0)
                raw10[2] = raw10[0] - raw10[1];

            // raw[10]: synthesize in-position from range
            if (inposRange >= 0)
                raw10[10] = IsInPosition(raw10[2], inposRange, servoOn) ? 1 : 0;
        }

        /// <summary>
        /// Requires servo on and a non-negative range, and the check is inclusive; for example,
        /// delta −5 with range 5 is in position.
        /// </summary>
        public static bool IsInPosition(long positionDelta, int inposRange, bool servoOn)
        {
            if (!servoOn) return false;
            if (inposRange < 0) return false;
            return AbsSafe(positionDelta) <= inposRange;
        }

        /// <summary>
        /// long.MinValue has no positive counterpart, so it is clamped to long.MaxValue.
        /// </summary>
        private static long AbsSafe(long v) => v == long.MinValue ? long.MaxValue : Math.Abs(v);
    }
}
