/*
 * Checks streamed graph lines and splits them into comma-separated integer tokens. The payload is
 * found by stripping an optional "$G+" or "ok" prefix with its separator, one leading G, * or +
 * mark, and trailing '.', '?' or fullwidth full stops. The payload is then split on commas and
 * checked against a token-count range, and every token must parse with the supplied parser. Hex
 * and decimal parsers are provided for that role.
 */
using System.Globalization;

namespace TalteVik.Domain.Logics
{
    internal static class GraphStreamLineCodec
    {
        public delegate bool TokenParser(string token, out int value);

        public static bool LooksLikeGraphFrameLine(string line, int minTokenCount, int maxTokenCount)
        {
            // Hex parsing is assumed here, so decimal lines of plain digits also pass, since "123"
            // is valid hex.
            return TryExtractValueTokens(line, minTokenCount, maxTokenCount, TryParseHex32Signed, out _);
        }

        public static bool TryExtractValueTokens(
            string line,
            int minTokenCount,
            int maxTokenCount,
            TokenParser parseToken,
            out string[] parts)
        {
            // parts stays empty on any failure, so callers never see a partial split.
            parts = Array.Empty<string>();
            if (!TryExtractPayload(line, out var payload))
                return false;

            // One empty token fails the whole line, for example "1,,2" or a trailing comma.
            var splitParts = payload.Split(',');
            if (splitParts.Length < minTokenCount || splitParts.Length > maxTokenCount)
                return false;

            for (int i = 0; i < splitParts.Length; i++)
            {
                var tok = (splitParts[i] ?? "").Trim();
                if (tok.Length == 0)
                    return false;
                if (!parseToken(tok, out _))
                    return false;
                // Tokens are stored trimmed, and callers parse them again to get values.
                splitParts[i] = tok;
            }

            parts = splitParts;
            return true;
        }

        /// <summary>
        /// Accepts an optional sign, "0x" prefix and H suffix around 1–8 hex digits, read as a
        /// 32-bit pattern before the sign is applied. For example, "FFFFFFFF" gives −1, "-10H"
        /// gives −16, and "123456789" fails on length.
        /// </summary>
        public static bool TryParseHex32Signed(string token, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(token))
                return false;

            string t = token.Trim();
            bool neg = false;
            if (t.Length > 0 && (t[0] == '+' || t[0] == '-'))
            {
                neg = t[0] == '-';
                t = t.Substring(1).TrimStart();
            }

            if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                t = t.Substring(2).TrimStart();
            if (t.EndsWith("H", StringComparison.OrdinalIgnoreCase))
                t = t.Substring(0, t.Length - 1).TrimEnd();

            // Eight digits at most keep the value within 32 bits, so the uint parse cannot
            // overflow.
            if (t.Length == 0 || t.Length > 8)
                return false;

            // Rejects anything but hex digits before parsing, including a second sign or inner
            // spaces.
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                bool isHex = (c >= '0' && c <= '9') ||
                             (c >= 'A' && c <= 'F') ||
                             (c >= 'a' && c <= 'f');
                if (!isHex)
                    return false;
            }

            if (!uint.TryParse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var u))
                return false;

            int signed = unchecked((int)u);
            // In unchecked arithmetic, negating int.MinValue yields int.MinValue again; for
            // example, "-80000000" gives int.MinValue.
            value = neg ? -signed : signed;
            return true;
        }

        public static bool TryParseDecimal32Signed(string token, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(token))
                return false;

            // Decimal only: a sign is allowed, and values outside the int range fail.
            return int.TryParse(token.Trim(),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out value);
        }

        /// <summary>
        /// For example, "ok\x02:1A,FF." becomes "1A,FF", and "$G+=G 5" becomes "5".
        /// </summary>
        private static bool TryExtractPayload(string line, out string payload)
        {
            payload = "";
            string t = (line ?? "").Trim();
            if (t.Length == 0)
                return false;

            if (t.StartsWith("$G+", StringComparison.OrdinalIgnoreCase))
            {
                t = t.Substring(3).TrimStart();
                if (t.Length > 0 && (t[0] == ':' || t[0] == '=' || t[0] == ','))
                    t = t.Substring(1).TrimStart();
            }
            else
            if (t.Length >= 2 &&
                (t[0] == 'o' || t[0] == 'O') &&
                (t[1] == 'k' || t[1] == 'K'))
            {
                t = t.Substring(2).TrimStart();
                if (t.Length > 0 && (t[0] == '\x02' || t[0] == '\x03'))
                    t = t.Substring(1).TrimStart();
                if (t.Length > 0 && (t[0] == ':' || t[0] == '=' || t[0] == ','))
                    t = t.Substring(1).TrimStart();
            }

            t = StripAckAndTrim(t);
            if (t.Length > 0 && (t[0] == 'G' || t[0] == 'g' || t[0] == '*' || t[0] == '+'))
                t = t.Substring(1).TrimStart();

            t = StripAckAndTrim(t);
            if (t.Length == 0)
                return false;

            payload = t;
            return true;
        }

        /// <summary>
        /// Loops so that stacked marks such as "..?" are all removed.
        /// </summary>
        private static string StripAckAndTrim(string s)
        {
            string t = (s ?? "").Trim();
            while (t.Length > 0 &&
                   (t[^1] == '.' || t[^1] == '?' || t[^1] == '\uFF0E'))
            {
                t = t.Substring(0, t.Length - 1).TrimEnd();
            }
            return t.Trim();
        }
    }
}
