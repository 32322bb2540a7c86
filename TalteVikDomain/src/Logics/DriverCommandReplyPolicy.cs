/*
 * Classifies driver reply strings and parses bit words from them. ParseKind sorts a reply by its
 * last character into ack, nack, other or no reply. IsAckSuccess builds on ParseKind for writes
 * and commands, and IsValueSuccess builds on Normalize for reads. TryParseUInt32BitsLoose reads
 * alarm bit words written in decimal or hex.
 */
using System;
using System.Globalization;

namespace TalteVik.Domain.Logics;

/// <summary>
/// Shell の ok/ng は ACK/NACK に限定する。Other は Shell 的に成功・失敗を確定しない（ResidualDelay 等は上位で）。
/// </summary>
public static class DriverCommandReplyPolicy
{
    public enum ReplyKind
    {
        NoReply,
        Ack,
        Nack,
        Other,
    }

    /// <summary>
    /// 末尾の ack/nack 記号で切り分ける（TIMEOUT は常に NoReply）。
    /// </summary>
    public static ReplyKind ParseKind(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return ReplyKind.NoReply;
        }

        var x = raw.Trim();
        if (x.Length == 0)
        {
            return ReplyKind.NoReply;
        }

        if (x.Equals("TIMEOUT", StringComparison.OrdinalIgnoreCase))
        {
            return ReplyKind.NoReply;
        }

        // Only the final character counts after trimming, so "12." is Ack, "12?" is Nack and "12"
        // is Other.
        char tail = x[^1];
        if (tail == '.')
        {
            return ReplyKind.Ack;
        }

        if (tail == '?')
        {
            return ReplyKind.Nack;
        }

        return ReplyKind.Other;
    }

    /// <summary>
    /// 書き込み・指令系で [Success] を立てるかどうか（「.」= ある FW 側 ACK、「?」/空/TIMEOUT は不成功）。
    /// </summary>
    public static bool IsAckSuccess(string? raw)
    {
        return ParseKind(raw) == ReplyKind.Ack;
    }

    /// <summary>
    /// 数値・Read 系: 空・TIMEOUT・「?」・「.」のみ以外を成功、文字列は返値として使う。
    /// </summary>
    public static bool IsValueSuccess(string? raw)
    {
        // Only a reply that is exactly "?" or "." fails, so "12?" still counts as a value.
        var t = Normalize(raw);
        return !string.IsNullOrEmpty(t)
               && !string.Equals(t, "?", StringComparison.Ordinal)
               && !string.Equals(t, ".", StringComparison.Ordinal);
    }

    /// <summary>
    /// AM1 / amsub 等: 10進・0x／16進で [uint] 化（丸めはしない）。
    /// </summary>
    public static bool TryParseUInt32BitsLoose(string? s, out uint value)
    {
        value = 0;
        s = (s ?? "").Trim();
        if (s.Length == 0)
        {
            return false;
        }

        // Digit-only text is read as decimal first, so "10" gives 10, not 0x10. Negative values
        // down to int.MinValue wrap, so "-1" gives 0xFFFFFFFF.
        if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var li))
        {
            if (li < int.MinValue || li > uint.MaxValue)
            {
                return false;
            }

            value = unchecked((uint)li);
            return true;
        }

        // Only text that fails the decimal parse reaches here. A 0x prefix and an H suffix are
        // stripped, so "0x1F" and "1FH" both give 31.
        if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            s = s[2..].TrimStart();
        }

        if (s.EndsWith("H", StringComparison.OrdinalIgnoreCase))
        {
            s = s[..^1].TrimEnd();
        }

        return uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
    }

    public static string Normalize(string? raw)
    {
        var s = (raw ?? "").Trim();
        if (s.Equals("TIMEOUT", StringComparison.OrdinalIgnoreCase))
        {
            return "";
        }

        return s;
    }
}
