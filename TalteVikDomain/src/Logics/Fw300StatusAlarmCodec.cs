/*
 * Decodes the driver status word and normalizes alarm, sub-alarm and history values, taking them
 * either from frame integers or from text. Text parsers read only the first line, trimmed and
 * parsed with invariant culture, then apply the same normalizers. A parsed sentinel therefore
 * yields true with a null value, while text that cannot be parsed yields false.
 */
using System.Globalization;

namespace TalteVik.Domain.Logics
{
    public static class Fw300StatusAlarmCodec
    {
        /// <summary>
        /// #426（ドライバーステータス情報）のビット語を解釈する。
        /// 返却順は（DriverStatus, ReverseLag, ErrorData, Busy, OverSpeed, Warning）。
        /// </summary>
        public static (int DriverStatus, bool ReverseLag, bool ErrorData, bool Busy, bool OverSpeed, bool Warning)
            DecodeDriverStatus426(uint raw)
        {
            uint u = raw;
            // Flags come from bits 0, 1, 2, 7 and 8, and the whole word is kept as the status;
            // 0x183 gives status 387 with ReverseLag, Busy, Warning and ErrorData set and
            // OverSpeed clear.
            bool reverseLag = (raw & (1u << 0)) != 0;
            bool busy = (raw & (1u << 1)) != 0;
            bool overSpeed = (raw & (1u << 2)) != 0;
            bool warning = (raw & (1u << 7)) != 0;
            bool errorData = (raw & (1u << 8)) != 0;

            return ((int)u, reverseLag, errorData, busy, overSpeed, warning);
        }

        /// <summary>文字列からビット表現符号なし32bit値を読み取る。</summary>
        public static bool TryParseBitWord32(string? text, out uint value)
        {
            value = 0;
            var s = TrimFirstLine(text);
            if (s.Length == 0)
                return false;
            // NumberStyles.Integer allows a leading sign and white space, but a negative value
            // such as -5 does not fit a uint and returns false.
            return uint.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>文字列からビット表現符号付き32bit値を読み取る。</summary>
        public static bool TryParseSignedBitWord32(string? text, out int value)
        {
            value = 0;
            var s = TrimFirstLine(text);
            if (s.Length == 0)
                return false;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>#425（アラーム情報）ビット値を解析し、未発生センチネルを正規化する。</summary>
        public static bool TryParseAlarm425Word(string? text, out uint? value)
        {
            value = null;
            // Text "4294967295" parses and normalizes to null, so the method returns true with no
            // alarm value.
            if (!TryParseBitWord32(text, out uint raw))
                return false;
            value = NormalizeAlarm425Word(raw);
            return true;
        }

        /// <summary>#429 サブアラーム / #440・#445〜#448 履歴値を解析し、未取得を正規化する。</summary>
        public static bool TryParseAlarmSubOrHistoryValue(string? text, out int? value)
        {
            value = null;
            if (!TryParseSignedBitWord32(text, out int raw))
                return false;
            value = NormalizeAlarmSubOrHistoryValue(raw);
            return true;
        }

        /// <summary>#425 未発生は 0xFFFFFFFF（符号付きで -1）→ null。</summary>
        public static uint? NormalizeAlarm425Word(int raw)
        {
            // The signed word is reinterpreted bit for bit, so -1 becomes null while -2 becomes
            // 0xFFFFFFFE.
            return unchecked((uint)raw) == 0xFFFF_FFFFu ? (uint?)null : unchecked((uint)raw);
        }

        public static uint? NormalizeAlarm425Word(uint raw)
            => raw == 0xFFFF_FFFFu ? null : raw;

        /// <summary>サブアラーム/履歴の未取得値（-1）→ null。</summary>
        public static int? NormalizeAlarmSubOrHistoryValue(int raw) => raw == -1 ? null : raw;

        /// <summary>複数行テキストの先頭行を抽出し、トリム済みにそろえる。</summary>
        private static string TrimFirstLine(string? text)
        {
            var s = text ?? "";
            if (s.Length == 0)
                return "";

            int end = -1;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '\r' || ch == '\n')
                {
                    end = i;
                    break;
                }
            }

            // Only text before the first CR or LF is kept, so "12" followed by a newline and "34"
            // yields "12", and text that starts with a newline yields an empty string.
            return (end >= 0 ? s.Substring(0, end) : s).Trim([' ', '\t', '\0']);
        }
    }
}
