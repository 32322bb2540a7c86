/*
 * Converts every line-break form in a typed command, real or written as backslash escapes, to CR
 * and appends one CR if it is missing; null or empty input returns empty with no CR.
 */
using System;

namespace TalteVik.Domain.Logics;

public static class CommandLineFormatter
{
    /// <summary>
    /// Commandタブ等で、改行表現の差異があっても「38400\r」系に統一するための正規化。
    /// - \r\n / \n / \r / リテラル "\n" / リテラル "\r" を CR に統一
    /// - 末尾が CR で終わっていなければ付与
    /// </summary>
    public static string NormalizeToCr(string? cmd)
    {
        if (string.IsNullOrEmpty(cmd))
            return string.Empty;

        // The escaped CRLF is replaced first, so "A\r\n" typed literally yields one CR, not two.
        string x = cmd
            .Replace("\\r\\n", "\r")
            .Replace("\\n", "\r")
            .Replace("\\r", "\r")
            .Replace("\r\n", "\r")
            .Replace("\n", "\r");

        if (!x.EndsWith("\r"))
            x += "\r";

        return x;
    }
}
