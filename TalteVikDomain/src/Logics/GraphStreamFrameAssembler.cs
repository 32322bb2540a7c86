/*
 * Turns each streamed graph line into the 11-slot raw row for the configured mask. Configure sets
 * the 902 mask, slot order, in-position range and servo-state source; before it is called, the
 * mask is 0 and GraphMask902's default order is used. TryPushLine extracts tokens, reads an
 * optional leading alarm token and places each value in its canonical slot. It then has
 * GraphSignalMapper_Fw300 derive the delta and in-position.
 */
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics
{
    /// <summary>
    /// FW300-family stream frame assembler:
    /// token count = optional alarm token + one per enabled bit of mask902 (low 9 bits), maps <c>ggg</c> segments to canonical raw[] using the bit order from <see cref="GraphMask902"/>.
    /// </summary>
    public sealed class GraphStreamFrameAssembler
    {
        private readonly GraphStreamLineCodec.TokenParser _parseToken;
        private readonly bool _hasAlarmPrefix;

        private int _mask902;
        private Func<bool>? _getServoOn;
        private int[] _bitOrder = (int[])GraphMask902.DefaultBitOrder.Clone();
        private int _inposRange = -1;

        /// <summary>
        /// One buffer is reused for every line. The array handed out by TryPushLine is overwritten
        /// by the next push, so callers must copy it to keep it.
        /// </summary>
        private readonly long[] _raw10Buffer = new long[11];

        public GraphStreamFrameAssembler(
            GraphStreamTokenFormat format = GraphStreamTokenFormat.Hex,
            bool hasAlarmPrefix = false)
        {
            // Any format other than Decimal uses hex parsing.
            _parseToken = format == GraphStreamTokenFormat.Decimal
                ? (GraphStreamLineCodec.TokenParser)GraphStreamLineCodec.TryParseDecimal32Signed
                : (GraphStreamLineCodec.TokenParser)GraphStreamLineCodec.TryParseHex32Signed;
            _hasAlarmPrefix = hasAlarmPrefix;
        }

        public void Configure(
            int mask902,
            int inposRange = -1,
            Func<bool>? getServoOn = null)
        {
            _mask902 = mask902 & 0x1FF;
            _bitOrder = GraphMask902.BuildEnabledBitOrder(_mask902);
            _inposRange = inposRange;
            _getServoOn = getServoOn;
        }

        public bool TryPushLine(string line, out long[] raw10)
        {
            raw10 = Array.Empty<long>();

            // The token window is 1 to 9 values, plus one alarm token when the prefix is on.
            int alarmTokens = _hasAlarmPrefix ? 1 : 0;
            int minTokens = alarmTokens + 1;
            int maxTokens = alarmTokens + 9;
            if (!GraphStreamLineCodec.TryExtractValueTokens(line, minTokens, maxTokens, _parseToken, out var parts))
                return false;

            int segmentCount = _bitOrder.Length;
            // A line needs at least as many values as the slot order has entries; extra values are
            // ignored.
            if (parts.Length - alarmTokens < segmentCount)
                return false;

            // Cleared on every push, so slots not covered by the mask read 0 rather than the
            // previous line's values.
            Array.Clear(_raw10Buffer);

            if (_hasAlarmPrefix)
            {
                if (!_parseToken(parts[0], out var alarm32))
                    return false;
                // Only the low two bits of the alarm token are kept; for example, 7 gives 3.
                _raw10Buffer[9] = alarm32 & 0x3;
            }

            for (int i = 0; i < segmentCount; i++)
            {
                if (!_parseToken(parts[i + alarmTokens], out var v32))
                    return false;

                int canonical = _bitOrder[i];
                // Order entries outside 0–8 are skipped, so value tokens never overwrite slot 9 or
                // 10.
                if ((uint)canonical <= 8u)
                    _raw10Buffer[canonical] = v32;
            }

            // When no servo-state source is set, servo counts as on.
            bool servoOn = _getServoOn?.Invoke() ?? true;
            GraphSignalMapper_Fw300.SynthesizeDeltaAndInPosition(_raw10Buffer, _mask902, _inposRange, servoOn);

            raw10 = _raw10Buffer;
            return true;
        }

        /// <summary>
        /// Accepts 1–11 hex-parseable tokens, a wider window than TryPushLine uses.
        /// </summary>
        public static bool LooksLikeGraphFrameLine(string line)
            => GraphStreamLineCodec.LooksLikeGraphFrameLine(line, 1, 11);
    }
}
