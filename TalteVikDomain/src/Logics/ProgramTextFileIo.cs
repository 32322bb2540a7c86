/*
 * Converts a motion step program between its text form and ProgramDefinition in both directions.
 * Parse reads the current layout when the first line contains a comma: a comma-separated header,
 * then one comma-separated row per step. Otherwise it reads the older one-value-per-line layout.
 * Both readers start from 200 blank rows, so every result has exactly 200 steps, and missing or
 * unreadable values take fixed defaults instead of failing. Format always writes the current
 * layout, so Parse reads its output back through the comma branch.
 */
using System.Globalization;
using System.Text;
using TalteVik.Domain.ValueObjects;

namespace TalteVik.Domain.Logics;

public static class ProgramTextFileIo
{
    /// <summary>
    /// Only the first non-blank line decides. If it starts with a hash, a full-width hash or
    /// "Created:", the result is false; any other first line gives true. Null, empty or
    /// whitespace-only text gives false.
    /// </summary>
    public static bool LooksLikeProgramText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        using var sr = new StringReader(text);
        string? line;
        while ((line = sr.ReadLine()) is not null)
        {
            var t = (line ?? "").Trim();
            if (t.Length == 0)
            {
                continue;
            }

            return !t.StartsWith("#", StringComparison.Ordinal) &&
                   !t.StartsWith("＃", StringComparison.Ordinal) &&
                   !t.StartsWith("Created:", StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    public static ProgramDefinition Parse(string? text)
    {
        var fallback = ProgramDefinition.CreateDefault();
        if (string.IsNullOrWhiteSpace(text))
        {
            return fallback;
        }

        var lines = SplitLines(text);
        if (lines.Count == 0)
        {
            return fallback;
        }

        // The header of the current layout always contains commas, so a first line without one
        // marks the older layout.
        if (!lines[0].Contains(','))
        {
            return ParseLegacyNoComma(lines);
        }

        var h = ParseHeader(lines[0]);
        var ls = CreateBlankLines();
        for (int line = 1, dataSlot = 0; line < lines.Count && dataSlot < ProgramDefinition.MaxLines; line++, dataSlot++)
        {
            var raw = lines[line];
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }

            ls[dataSlot] = ParseProgramLine(raw, dataSlot + 1);
        }

        return new ProgramDefinition(
            h.StartNo,
            h.EndNo,
            h.Replay,
            h.IntervalMs,
            h.Infinite,
            h.SpeedUnit,
            ls);
    }

    /// <summary>
    /// In the older layout, start, end, replay, interval and the endless flag each sit on their own
    /// line, followed by an optional unit line. Each step then takes four lines: number, position,
    /// speed and mode. Finish is always Inpos, and missing trailing lines read as empty.
    /// </summary>
    private static ProgramDefinition ParseLegacyNoComma(List<string> lines)
    {
        int p = 0;
        int start = p < lines.Count ? TryInt(lines[p++], 1) : 1;
        int end = p < lines.Count ? TryInt(lines[p++], 2) : 2;
        int replay = p < lines.Count ? TryInt(lines[p++], 0) : 0;
        int time = p < lines.Count ? TryInt(lines[p++], 100) : 100;
        bool inf = false;
        if (p < lines.Count)
        {
            inf = string.Equals((lines[p++] ?? "").Trim(), "True", StringComparison.OrdinalIgnoreCase);
        }

        ProgramSpeedUnit unit = ProgramSpeedUnit.Percent;
        string? speedMerged = null;
        // A sixth line that is neither "rpm" nor "%" is taken as the first step's number, with the
        // unit left at Percent, so files without a unit line still read.
        if (p < lines.Count)
        {
            var t0 = lines[p++] ?? "";
            var u0 = t0.Trim();
            if (string.Equals(u0, "rpm", StringComparison.OrdinalIgnoreCase))
            {
                unit = ProgramSpeedUnit.Rpm;
            }
            else if (u0 == "%")
            {
                unit = ProgramSpeedUnit.Percent;
            }
            else
            {
                unit = ProgramSpeedUnit.Percent;
                speedMerged = t0;
            }
        }

        ClampRange(ref start, ref end);
        var ls = CreateBlankLines();
        // The loop runs while a held-over number is pending or lines remain, and a partial final
        // group yields a step with empty fields.
        for (int i = 0; (speedMerged is not null || p < lines.Count) && i < ProgramDefinition.MaxLines; i++)
        {
            string noS;
            if (speedMerged is not null)
            {
                noS = speedMerged;
                speedMerged = null;
            }
            else
            {
                noS = lines[p++] ?? "";
            }

            var pos = p >= lines.Count ? "" : (lines[p++] ?? "");
            var spd = p >= lines.Count ? "" : (lines[p++] ?? "");
            var modeS = p >= lines.Count ? "" : (lines[p++] ?? "");
            // A number that does not parse falls back to the slot position, so slot index 4 gets
            // number 5.
            int no = TryInt(noS, i + 1);
            var mode = (modeS ?? "").Trim() switch
            {
                "I" => ProgramLineMode.I,
                "A" => ProgramLineMode.A,
                "#" => ProgramLineMode.Raw,
                _ => ProgramLineMode.None
            };
            var spd2 = NormalizeSpeedForStore(mode, spd);
            ls[i] = new ProgramLine(no, mode, (pos ?? "").Trim(), spd2, ProgramFinishMode.Inpos);
        }

        return new ProgramDefinition(
            start,
            end,
            replay,
            time,
            inf,
            unit,
            ls);
    }

    /// <summary>
    /// Null input formats the default program. Numbers use the invariant culture so the text reads
    /// back the same under any locale. Rows missing from a shorter Lines list are written as blank
    /// steps, so exactly 200 rows always follow the header.
    /// </summary>
    public static string Format(ProgramDefinition def)
    {
        def ??= ProgramDefinition.CreateDefault();
        var sb = new StringBuilder();
        var u = def.SpeedUnit == ProgramSpeedUnit.Rpm ? "rpm" : "%";
        sb.Append(def.StartNo.ToString(CultureInfo.InvariantCulture)).Append(',')
            .Append(def.EndNo.ToString(CultureInfo.InvariantCulture)).Append(',')
            .Append(def.Replay.ToString(CultureInfo.InvariantCulture)).Append(',')
            .Append(def.IntervalMs.ToString(CultureInfo.InvariantCulture)).Append(',')
            .Append(def.Infinite ? "True" : "False").Append(',')
            .Append(u)
            .AppendLine();
        var ls = def.Lines;
        for (int i = 0; i < ProgramDefinition.MaxLines; i++)
        {
            ProgramLine row = ls is not null && i < ls.Count
                ? ls[i]
                : new ProgramLine(i + 1, ProgramLineMode.None, "", "", ProgramFinishMode.Inpos);

            string m;
            switch (row.Mode)
            {
                case ProgramLineMode.I:
                    m = "I";
                    break;
                case ProgramLineMode.A:
                    m = "A";
                    break;
                case ProgramLineMode.Raw:
                    m = "#";
                    break;
                default:
                    m = "";
                    break;
            }

            var f2 = row.Finish == ProgramFinishMode.Time ? "Time" : "Inpos";
            var spd = NormalizeSpeedForStore(row.Mode, row.Speed);
            // The position is written unescaped; commas inside it survive because ParseProgramLine
            // takes speed and finish from the end of any row with five or more columns.
            sb.Append(row.No.ToString(CultureInfo.InvariantCulture)).Append(',')
                .Append(m).Append(',')
                .Append(row.PositionOrCommand ?? "").Append(',')
                .Append(spd).Append(',')
                .Append(f2)
                .AppendLine();
        }

        return sb.ToString();
    }

    private static ProgramLine[] CreateBlankLines()
    {
        var a = new ProgramLine[ProgramDefinition.MaxLines];
        for (int i = 0; i < a.Length; i++)
        {
            a[i] = new ProgramLine(i + 1, ProgramLineMode.None, "", "", ProgramFinishMode.Inpos);
        }

        return a;
    }

    /// <summary>
    /// Bounds each value to the range 1 through 200 on its own. A start greater than end is left as
    /// it is, and replay and interval are not touched.
    /// </summary>
    private static void ClampRange(ref int start, ref int end)
    {
        if (start < 1)
        {
            start = 1;
        }

        if (end < 1)
        {
            end = 1;
        }

        if (start > ProgramDefinition.MaxLines)
        {
            start = ProgramDefinition.MaxLines;
        }

        if (end > ProgramDefinition.MaxLines)
        {
            end = ProgramDefinition.MaxLines;
        }
    }

    private static List<string> SplitLines(string text)
    {
        var a = new List<string>();
        using var sr = new StringReader(text);
        string? line;
        while ((line = sr.ReadLine()) is not null)
        {
            // Only trailing whitespace is removed and blank lines are kept, so list indexes match
            // row positions in the text.
            a.Add(line.TrimEnd());
        }

        return a;
    }

    private sealed record Header(int StartNo, int EndNo, int Replay, int IntervalMs, bool Infinite, ProgramSpeedUnit SpeedUnit);

    /// <summary>
    /// Each missing or non-integer column keeps its default: start 1, end 2, replay 0, interval
    /// 100, not endless and Percent. Any unit other than "rpm", compared case-insensitively, gives
    /// Percent.
    /// </summary>
    private static Header ParseHeader(string line)
    {
        int start = 1;
        int end = 2;
        int replay = 0;
        int interval = 100;
        bool inf = false;
        ProgramSpeedUnit su = ProgramSpeedUnit.Percent;
        var parts = (line ?? "").Split(',');
        if (parts.Length >= 1)
        {
            start = TryInt(parts[0], 1);
        }

        if (parts.Length >= 2)
        {
            end = TryInt(parts[1], 2);
        }

        if (parts.Length >= 3)
        {
            replay = TryInt(parts[2], 0);
        }

        if (parts.Length >= 4)
        {
            interval = TryInt(parts[3], 100);
        }

        if (parts.Length >= 5)
        {
            inf = string.Equals((parts[4] ?? "").Trim(), "True", StringComparison.OrdinalIgnoreCase);
        }

        if (parts.Length >= 6)
        {
            su = string.Equals((parts[5] ?? "").Trim(), "rpm", StringComparison.OrdinalIgnoreCase)
                ? ProgramSpeedUnit.Rpm
                : ProgramSpeedUnit.Percent;
        }

        ClampRange(ref start, ref end);
        return new Header(start, end, replay, interval, inf, su);
    }

    private static ProgramLine ParseProgramLine(string line, int fallbackNo)
    {
        var p = (line ?? "").Split(',');
        int no = p.Length >= 1 ? TryInt(p[0], fallbackNo) : fallbackNo;
        var col2 = p.Length >= 2 ? (p[1] ?? "").Trim() : "";
        var firstIsMode = col2 is "" or "A" or "I" or "#";
        string modeKey, spec, spd, finish;
        if (firstIsMode)
        {
            modeKey = col2;
            if (p.Length <= 2)
            {
                spec = "";
                spd = "";
                finish = "";
            }
            else if (p.Length == 3)
            {
                spec = p[2] ?? "";
                spd = "";
                finish = "";
            }
            else if (p.Length == 4)
            {
                spec = p[2] ?? "";
                spd = p[3] ?? "";
                finish = "";
            }
            else
            {
                // With five or more columns, the last two are finish and speed and everything
                // between is rejoined as the spec. For example, "3,A,10,20,50,Inpos" gives finish
                // "Inpos", speed "50" and spec "10,20".
                var nlast = p.Length;
                finish = p[nlast - 1] ?? "";
                spd = p[nlast - 2] ?? "";
                spec = string.Join(",", p.Skip(2).Take(nlast - 4));
            }
        }
        else
        {
            spec = p.Length < 2 ? "" : (p[1] ?? "");
            spd = p.Length < 3 ? "" : (p[2] ?? "");
            modeKey = p.Length >= 4 ? (p[3] ?? "").Trim() : "";
            finish = p.Length < 5 ? "" : (p[4] ?? "");
        }

        var mode = (modeKey ?? "").Trim() switch
        {
            "I" => ProgramLineMode.I,
            "A" => ProgramLineMode.A,
            "#" => ProgramLineMode.Raw,
            _ => ProgramLineMode.None
        };
        // Only "Time", in any case, selects the time finish; empty or other text means Inpos.
        var fin = string.Equals((finish ?? "").Trim(), "Time", StringComparison.OrdinalIgnoreCase)
            ? ProgramFinishMode.Time
            : ProgramFinishMode.Inpos;
        var spd2 = NormalizeSpeedForStore(mode, spd);
        return new ProgramLine(no, mode, (spec ?? "").Trim(), spd2, fin);
    }

    /// <summary>
    /// Accepts an optional sign and surrounding blanks in invariant format. Empty, non-numeric or
    /// out-of-range text returns the fallback.
    /// </summary>
    private static int TryInt(string s, int fallback)
    {
        if (int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var x))
        {
            return x;
        }

        return fallback;
    }

    /// <summary>
    /// Raw lines always store the "///" marker as speed, whatever was given, and for other modes a
    /// stray "///" is cleared. The marker therefore appears only on raw lines, and the speed column
    /// stays the same after a parse and format round trip.
    /// </summary>
    private static string NormalizeSpeedForStore(ProgramLineMode mode, string? speed)
    {
        var s = (speed ?? "").Trim();
        if (mode == ProgramLineMode.Raw)
        {
            return "///";
        }

        return s == "///" ? "" : s;
    }
}
