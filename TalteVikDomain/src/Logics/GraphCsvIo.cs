/*
 * Writes captured samples to a CSV file with a "Time[ms]" header and one column per selected
 * signal, and reads such files back into samples, a signal order and alarm events. ReadCsv makes
 * two passes over the file. The first pass collects a "#COLS" column map, "#ALARM" rows and the
 * first non-comment line as the header. The second pass skips comment lines and that header, then
 * parses each data row into an 11-slot sample array. Without "#COLS", the column-to-signal map is
 * rebuilt by matching header names against sigNames. Loaded times are relative milliseconds,
 * anchored to the UTC time at load.
 */
using System.Globalization;
using System.Text;
using TalteVik.Domain.ValueObjects;

namespace TalteVik.Domain.Logics;

/// <summary>波形 CSV の保存・読込（時刻0アンカー規約）</summary>
public static class GraphCsvIo
{
    /// <summary>
    /// Samples hold 11-slot arrays indexed by signal number. Cols lists the distinct valid signal
    /// indices in file column order. SuggestedFileName is the file name without its extension.
    /// </summary>
    public sealed class CsvLoadResult
    {
        public List<GraphSample10> Samples { get; }
        public int[] Cols { get; }
        public List<GraphAlarmEvent> Alarms { get; }
        public string SuggestedFileName { get; }

        public CsvLoadResult(List<GraphSample10> samples, int[] cols, List<GraphAlarmEvent> alarms, string suggestedFileName)
        {
            Samples = samples;
            Cols = cols;
            Alarms = alarms;
            SuggestedFileName = suggestedFileName;
        }
    }

    /// <summary>波形 CSV の ALARM 行。</summary>
    public sealed class GraphAlarmEvent
    {
        public DateTime UtcTime { get; }
        public long TimeMs { get; }
        public uint AlarmBitsRise { get; }
        public uint LimitBitsRise { get; }
        public int AlarmSub { get; }
        public uint AlarmValue { get; }

        public GraphAlarmEvent(DateTime utcTime, long timeMs, uint alarmBitsRise, uint limitBitsRise, int alarmSub, uint alarmValue)
        {
            // A Local or Unspecified time is converted with ToUniversalTime, so UtcTime is always
            // UTC.
            UtcTime = utcTime.Kind == DateTimeKind.Utc ? utcTime : utcTime.ToUniversalTime();
            TimeMs = timeMs;
            AlarmBitsRise = alarmBitsRise;
            LimitBitsRise = limitBitsRise;
            AlarmSub = alarmSub;
            AlarmValue = alarmValue;
        }
    }

    // ----------------------- CSV 入出力 -----------------------

    private const int SIG_COUNT = 11;
    /// <summary>
    /// Used to turn a CSV millisecond time into TimeSpan ticks, e.g. 12.5 ms becomes 125000 ticks.
    /// </summary>
    private const double TickMs = 10000.0; // 1 ms あたりの TimeSpan tick 数

    private static Encoding? _shiftJis;
    /// <summary>
    /// Shift_JIS is not available in .NET by default, so the code-pages provider is registered on
    /// first use and the encoding is cached.
    /// </summary>
    private static Encoding ShiftJis
    {
        get
        {
            if (_shiftJis != null) return _shiftJis;
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _shiftJis = Encoding.GetEncoding("shift_jis")!;
            return _shiftJis;
        }
    }

    /// <summary>
    /// Returns without creating a file when the path is blank or there are no samples. Columns are
    /// written in the order given by cols.
    /// </summary>
    public static void WriteCsv(string filePath, GraphSample10[] samples, int[] cols, string[] sigNames)
    {
        if (string.IsNullOrWhiteSpace(filePath)) return;
        if (samples == null || samples.Length == 0) return;

        // 明示 BOM 付き UTF-8 で出力。
        // Excel (Windows 日本語) は BOM 無の UTF-8 を cp932 として解釈するため
        // 日本語が文字化けする。BOM 付き UTF-8 を採用 → Excel でも Numbers/Sheets でも
        // Unicode CSV として正しく認識される。後方互換性: UTF-8 リーダ (Pandas 等) は
        // BOM を透過、または encoding="utf-8-sig" で取り除く。
        using (var sw = new StreamWriter(filePath, false, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true)))
        {
            var hdr = new StringBuilder(256);
            hdr.Append("Time[ms]");
            foreach (int col in cols)
            {
                hdr.Append(',');
                // A signal with no usable name in sigNames is written as "Sig" plus its index.
                hdr.Append(EscapeCsv(GetSignalNameForCsv(col, sigNames)));
            }
            sw.WriteLine(hdr.ToString());

            var sb = new StringBuilder(512);
            foreach (GraphSample10 s in samples)
            {
                sb.Clear();
                // Time is written rounded to whole milliseconds ("F0"), so 12.6 is written as
                // "13".
                sb.Append(FormatCsvTimeValue(s.TimeMsExact));

                double[]? d = s.Display10;
                for (int i = 0; i < cols.Length; i++)
                {
                    int sig = cols[i];
                    // The comma is appended before the checks so a skipped cell still leaves an
                    // empty field and later columns keep their position.
                    sb.Append(',');
                    // The cell stays empty when the sample has no display array, the array has
                    // fewer than 9 values, or the signal is outside 0..10 or beyond the array.
                    if (d == null || d.Length < 9 || (uint)sig >= SIG_COUNT || sig >= d.Length) continue;
                    sb.Append(FormatCsvDisplayValue(sig, d[sig]));
                }
                sw.WriteLine(sb.ToString());
            }
        }
    }

    /// <summary>
    /// Returns null for a blank or missing path, when there is neither "#COLS" nor a header, or
    /// when no column maps to a signal in 0..10.
    /// </summary>
    public static CsvLoadResult? ReadCsv(string path, string[] sigNames)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        if (!File.Exists(path)) return null;

        var alarms = new List<GraphAlarmEvent>(256);
        int[] fileCols = Array.Empty<int>();
        string? headerRaw = null;
        // A single anchor is shared by alarm times and sample display times so that both line up
        // on the same timeline.
        var alarmAnchor = DateTime.UtcNow;

        // Shift_JIS is the fallback, but BOM detection switches to UTF-8 for files written by
        // WriteCsv.
        using (var sr = new StreamReader(path, ShiftJis, detectEncodingFromByteOrderMarks: true))
        {
            while (!sr.EndOfStream)
            {
                // A leading U+FEFF that survives decoding is stripped so it cannot hide the "#" or
                // break the time value.
                string line = (sr.ReadLine() ?? "").Trim().TrimStart('\uFEFF');
                if (line.Length == 0) continue;

                // Integers after the tag form the column-to-signal map. Tokens that don't parse
                // are skipped, and a later "#COLS" line replaces an earlier one.
                if (line.StartsWith("#COLS", StringComparison.OrdinalIgnoreCase))
                {
                    var parts = line.Split(',');
                    var list = new List<int>(parts.Length);
                    for (int k = 1; k < parts.Length; k++)
                    {
                        if (int.TryParse(parts[k].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int sig))
                            list.Add(sig);
                    }
                    if (list.Count > 0) fileCols = list.ToArray();
                    continue;
                }

                if (line.StartsWith("#ALARM", StringComparison.OrdinalIgnoreCase))
                {
                    var parts = line.Split(',');
                    // The expected layout is "#ALARM,timeMs,alarmRise,limitRise,sub,value". Rows
                    // with fewer than six fields or any unparsable number are dropped silently.
                    if (parts.Length >= 6
                        && long.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long tMs)
                        && uint.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint rAlm)
                        && uint.TryParse(parts[3].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint rLim)
                        && int.TryParse(parts[4].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int aSub)
                        && uint.TryParse(parts[5].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out uint aVal))
                    {
                        // A negative time is clamped to 0 so the alarm cannot land before the
                        // anchor.
                        if (tMs < 0) tMs = 0;
                        var dt = alarmAnchor + TimeSpan.FromMilliseconds(tMs);
                        alarms.Add(new GraphAlarmEvent(dt, tMs, rAlm, rLim, aSub, aVal));
                    }
                    continue;
                }

                if (line[0] == '#') continue;
                // Only the first non-comment line is kept as the header. Data rows are not parsed
                // in this pass.
                if (headerRaw == null)
                {
                    headerRaw = line;
                    continue;
                }
            }
        }

        if (fileCols.Length == 0)
        {
            if (string.IsNullOrWhiteSpace(headerRaw)) return null;
            fileCols = BuildFileColToSigFromHeader(headerRaw, sigNames);
            if (fileCols.Length == 0) return null;
        }

        // Out-of-range signals and repeats are removed while file order is kept, e.g. {4, 11, 4,
        // 0} becomes {4, 0}.
        int[] sigOrder = fileCols.Where(sg => (uint)sg < (uint)SIG_COUNT).Distinct().ToArray();
        if (sigOrder.Length == 0) return null;

        var samples = new List<GraphSample10>(4096);
        bool headerConsumed = false;

        using (var sr = new StreamReader(path, ShiftJis, detectEncodingFromByteOrderMarks: true))
        {
            while (!sr.EndOfStream)
            {
                string line = (sr.ReadLine() ?? "").Trim().TrimStart('\uFEFF');
                if (line.Length == 0) continue;
                if (line[0] == '#') continue;

                // The first non-comment line is always treated as the header, even when "#COLS" is
                // present.
                if (!headerConsumed)
                {
                    headerConsumed = true;
                    continue;
                }

                string[] tok = line.Split(',');
                int need = 1 + fileCols.Length;
                // A row with fewer fields than the time column plus the mapped columns is skipped.
                // Extra fields are ignored.
                if (tok.Length < need) continue;

                // A row whose time does not parse is skipped. A NaN, infinite or negative time
                // becomes 0.
                if (!double.TryParse(tok[0].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double timeCsv)) continue;
                if (double.IsNaN(timeCsv) || double.IsInfinity(timeCsv) || timeCsv < 0.0) timeCsv = 0.0;

                // Rounds half away from zero, e.g. 1.23456 ms becomes 12345.6 and then 12346
                // ticks. A huge time throws OverflowException.
                long timeTick = checked((long)Math.Round(timeCsv * TickMs, MidpointRounding.AwayFromZero));

                var d10 = new double[SIG_COUNT];
                bool any = false;

                // Column k of fileCols reads field k+1. An invalid signal still takes up its field
                // position.
                for (int k = 0; k < fileCols.Length; k++)
                {
                    int sig = fileCols[k];
                    if ((uint)sig >= (uint)SIG_COUNT) continue;
                    string cell = tok[k + 1].Trim().Trim('"');
                    if (cell.Length == 0) continue;
                    if (!double.TryParse(cell, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double vv)) continue;
                    if (double.IsNaN(vv) || double.IsInfinity(vv)) continue;
                    // If two columns map to the same signal, the later column wins.
                    d10[sig] = vv;
                    any = true;
                }

                var dispTime = alarmAnchor + TimeSpan.FromTicks(timeTick);
                // A row with no usable cell is still kept, with a null display array, so its time
                // stays on the timeline.
                if (!any)
                {
                    samples.Add(new GraphSample10(dispTime, timeTick, null));
                    continue;
                }

                samples.Add(new GraphSample10(dispTime, timeTick, d10));
            }
        }

        return new CsvLoadResult(samples, sigOrder, alarms, Path.GetFileNameWithoutExtension(path));
    }

    private static string FormatCsvTimeValue(double timeMs)
    {
        if (double.IsNaN(timeMs) || double.IsInfinity(timeMs)) return "";
        return timeMs.ToString("F0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Signals 3 to 8 always get four decimals (1.5 gives "1.5000"). For other signals, whole
    /// values are written as integers (100.0 gives "100") and other values with round-trip G17 (0.1
    /// gives "0.10000000000000001"). NaN and infinity give an empty cell.
    /// </summary>
    internal static string FormatCsvDisplayValue(int sig, double v)
    {
        if (double.IsNaN(v) || double.IsInfinity(v)) return "";
        if (sig >= 3 && sig <= 8) return v.ToString("F4", CultureInfo.InvariantCulture);
        if (Math.Abs(v % 1.0) < 1e-10) return ((long)Math.Round(v, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        return v.ToString("G17", CultureInfo.InvariantCulture);
    }

    private static string GetSignalNameForCsv(int sigIndex, string[] sigNames)
    {
        if ((uint)sigIndex < (uint)sigNames.Length)
        {
            string n = sigNames[sigIndex];
            if (!string.IsNullOrWhiteSpace(n)) return n;
        }
        return "Sig" + sigIndex.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only names containing a comma, quote, CR or LF are quoted, and inner quotes are doubled,
    /// e.g. a"b becomes "a""b".
    /// </summary>
    private static string EscapeCsv(string s)
    {
        if (s == null) return "";
        if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return s;
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// The first header field (time) is skipped. Each name is matched case-insensitively against
    /// the trimmed sigNames, and the first match is used. Names that don't match, match an index of
    /// 11 or more, or repeat a signal already used are kept as -1 so later columns keep their position.
    /// </summary>
    private static int[] BuildFileColToSigFromHeader(string headerLine, string[] sigNames)
    {
        string[] head = headerLine.Split(',');
        if (head.Length <= 1) return Array.Empty<int>();

        var list = new List<int>(head.Length - 1);
        var used = new bool[SIG_COUNT];
        for (int i = 1; i < head.Length; i++)
        {
            string name = head[i].Trim().Trim('"');
            int si = Array.FindIndex(sigNames, s => string.Equals((s ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase));
            if ((uint)si < (uint)SIG_COUNT && !used[si])
            {
                used[si] = true;
                list.Add(si);
            }
            else
            {
                list.Add(-1);
            }
        }
        return list.ToArray();
    }
}
