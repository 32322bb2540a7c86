/*
 * Turns a free-form connection header into one normalized line. Blank input and placeholders
 * become the not-connected text. Otherwise label prefixes are stripped and whitespace collapsed,
 * then COM forms are reduced to "COMn". Any other text is split at its first space into head and
 * tail and rejoined. A single token without a space goes through a shape check that prefixes
 * endpoint-like text with "ETH ".
 */
using System;
using TalteVik.Domain.Language;

namespace TalteVik.Domain.ValueObjects;

/// <summary>接続ヘッダー（左下の方式／COM・IP）の表示整形。</summary>
public static class ConnectionHeaderText
{
    /// <summary>
    /// An expression-bodied property, so AppText is read on every access rather than cached once.
    /// </summary>
    private static string NotConnected => AppText.ConnectionHeader_NotConnected;

    /// <summary>
    /// ドライバー保存ダイアログ用に、通信中ヘッダー文言を1行の正規化済み文字列へ変換する。
    /// 空・未接続プレースホルダーは<see cref="AppText.ConnectionHeader_NotConnected"/>。
    /// </summary>
    public static string Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return NotConnected;

        var s = raw.Trim();
        // Both "-" and the not-connected text itself map to the not-connected text, so normalizing
        // an already normalized result returns it unchanged.
        if (s == "-" || s == NotConnected)
            return NotConnected;

        // Prefixes are only removed when they start the trimmed string, and this runs before
        // whitespace is collapsed.
        s = StripKnownPrefixes(s);
        s = CollapseSpaces(s);

        // COM 限定トークン
        if (TryNormalizeComToken(s, out var comToken))
            return comToken;

        // The COM check above has already taken "COM 3 extra" as "COM3", dropping the trailing
        // text. Because the string is trimmed and collapsed, a space here is never at index 0 and
        // never doubled.
        var idx = s.IndexOf(' ');
        if (idx > 0)
        {
            var head = s[..idx].Trim();
            var tail = s[(idx + 1)..].Trim();

            if (head.Length == 0)
                return FallbackByShape(tail);

            if (tail.Length == 0)
                return head;

            // "COM:3" / "COM 3" → COM3
            if (head.Equals("COM", StringComparison.OrdinalIgnoreCase))
            {
                // Only reached when the whole string did not reduce to a COM token, so the tail
                // usually holds no digits; "COM abc" falls through to "COM abc".
                if (TryExtractComNumber(tail, out var comDigits))
                    return $"COM{comDigits}";
                if (TryNormalizeComToken(tail, out var comNorm))
                    return comNorm;

                return $"COM {tail}";
            }

            if (StartsWithIgnoreCase(tail, head))
                tail = tail[head.Length..].TrimStart(' ', ':', '-', '_');

            if (tail.Length == 0)
                return head;

            // A purely numeric tail is glued to the head: "USB 2" becomes "USB2".
            if (IsAllDigits(tail))
                return head + tail;

            return head + " " + tail;
        }

        return FallbackByShape(s);
    }

    /// <summary>区切りが無い1トークンのとき、COM/ETH の形かを推測して最低限表示する。</summary>
    private static string FallbackByShape(string s)
    {
        // A bare all-digit token becomes a COM port ("5" gives "COM5"), a token with '.' or ':'
        // gets "ETH ", and anything else is returned as is.
        if (string.IsNullOrWhiteSpace(s))
            return NotConnected;

        if (TryNormalizeComToken(s, out var comNorm))
            return comNorm;

        if (LooksLikeEndpoint(s))
            return "ETH " + s;

        return s;
    }

    /// <summary>
    /// Accepts "COM", optional whitespace and leading digits, ignoring what follows ("com12x" gives
    /// "COM12"). Otherwise it defers to TryExtractComNumber, which also allows ':', '-' or '_'
    /// separators and a bare number.
    /// </summary>
    private static bool TryNormalizeComToken(string? s, out string normalized)
    {
        normalized = "";
        if (string.IsNullOrWhiteSpace(s))
            return false;

        var t = s.Trim();
        if (StartsWithIgnoreCase(t, "COM"))
        {
            var p = 3;
            while (p < t.Length && char.IsWhiteSpace(t[p]))
                p++;

            var digStart = p;
            while (p < t.Length && char.IsDigit(t[p]))
                p++;

            if (p > digStart)
            {
                normalized = $"COM{t[digStart..p]}";
                return true;
            }
        }

        if (TryExtractComNumber(t, out var digits))
        {
            normalized = $"COM{digits}";
            return true;
        }

        return false;
    }

    /// <summary>先頭の COM / COM: / COM: のあと、数字のみならポート番号。</summary>
    private static bool TryExtractComNumber(string s, out string digits)
    {
        digits = "";
        var t = s.Trim();
        if (StartsWithIgnoreCase(t, "COM"))
        {
            // The strip is repeated once, so "COM:COM3" still yields "3".
            t = t[3..].TrimStart(' ', ':', '-', '_');
            if (StartsWithIgnoreCase(t, "COM"))
                t = t[3..].TrimStart(' ', ':', '-', '_');
        }

        if (IsAllDigits(t))
        {
            digits = t;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Any '.' or ':' counts, so IPv4, IPv6, dotted host names and host:port all qualify.
    /// </summary>
    private static bool LooksLikeEndpoint(string s)
    {
        // IPv4/IPv6・ホスト名（ドットを含む）・host:port
        return s.IndexOf('.') >= 0 || s.IndexOf(':') >= 0;
    }

    /// <summary>
    /// 先頭の接頭語（"接続方式:" / "接続:" など）を落として中身だけを残す。
    /// </summary>
    private static string StripKnownPrefixes(string s)
    {
        // ラベルと値が ":" で連結された形（大文字小文字を問わない）。
        s = StripPrefix(s, "接続方式:", "接続方式：");
        s = StripPrefix(s, "接続:", "接続：");

        // 前後の空白を剥がす。
        return s.Trim();
    }

    private static string StripPrefix(string s, params string[] prefixes)
    {
        foreach (var p in prefixes)
        {
            // The first matching prefix wins, and both half-width and full-width colon variants
            // are listed by the callers.
            if (s.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                return s[p.Length..].TrimStart();
        }
        return s;
    }

    /// <summary>
    /// The stack buffer is sized to the input length, which is enough because output is never
    /// longer than input.
    /// </summary>
    private static string CollapseSpaces(string s)
    {
        // 連続空白を単空白にする。全角スペースも空白として扱う。
        Span<char> buf = stackalloc char[s.Length];
        var n = 0;
        var prevSpace = false;
        foreach (var ch in s)
        {
            if (char.IsWhiteSpace(ch))
            {
                if (!prevSpace)
                {
                    prevSpace = true;
                    // Each whitespace run, including tabs and full-width spaces, becomes one ASCII
                    // space.
                    buf[n++] = ' ';
                }
                continue;
            }

            prevSpace = false;
            buf[n++] = ch;
        }

        return new string(buf[..n]).Trim();
    }

    private static bool IsAllDigits(string s)
    {
        if (string.IsNullOrEmpty(s))
            return false;
        // char.IsDigit accepts any Unicode decimal digit, so full-width digits pass and are copied
        // unchanged into results.
        for (var i = 0; i < s.Length; i++)
        {
            if (!char.IsDigit(s[i]))
                return false;
        }
        return true;
    }

    private static bool StartsWithIgnoreCase(string s, string prefix) =>
        s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
}
