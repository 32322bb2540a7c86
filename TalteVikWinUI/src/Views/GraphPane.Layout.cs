/*
 * Places alarm text labels on the chart and lays out its plot areas, axes and grids.
 * PlotAlarmTexts turns alarm events into hidden TextAnnotations tagged with an AlarmAnnoTag,
 * skipping events already recorded in _alarmKeys. It then calls ReanchorAlarmAnnotations with the
 * range from TryGetCurrentXRange to position, stack and show the labels. Relayout sizes the inner
 * plot of the area named "X" and copies that layout to every other area, while ApplyXRange,
 * ApplyMovableGrids and RecalcYRanges set axis limits and grid steps using CalcNiceTicks. Selected
 * signals are grouped by unit key in a map that is rebuilt lazily, only after MarkUnitMapDirty.
 */
namespace TalteVik.WinUI.Views;

using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Themes;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms.DataVisualization.Charting;

public sealed partial class GraphPane : UserControl, IThemeAware
{
    #region Alarm Point Text

    /// <summary>
    /// Repositions every alarm TextAnnotation for the X range xmin..xmax. Labels whose anchor
    /// TryGetAlarmAnchor cannot resolve are hidden. The rest are grouped by time, area and anchor
    /// point, so labels landing on the same point stack instead of overlapping.
    /// </summary>
    private void ReanchorAlarmAnnotations(double xmin, double xmax)
    {
        if (_chart == null || _chart.IsDisposed)
        {
            return;
        }

        var ci = CultureInfo.InvariantCulture;
        var list = new List<(TextAnnotation Ann, AlarmAnnoTag Tag, ChartArea Area, double X, double Y, Color Fore, string GroupKey)>();
        for (int i = 0; i < _chart.Annotations.Count; i++)
        {
            if (_chart.Annotations[i] is not TextAnnotation ann)
            {
                continue;
            }

            if (ann.Tag is not AlarmAnnoTag tag)
            {
                continue;
            }

            if (!TryGetAlarmAnchor(tag, xmin, xmax, out var area, out var x, out var y, out var fore))
            {
                ann.Visible = false;
                continue;
            }

            var roundedX = Math.Round(x, 3);
            var roundedY = Math.Round(y, 3);
            // The anchor is rounded to three decimals, so anchors closer than 0.0005 share a
            // group. For example, time 1500 in area "U2" at (1500.0004, 3.14159) gives
            // "1500|U2|1500|3.142".
            var key = tag.TimeMs.ToString(ci) + "|" + area.Name + "|" + roundedX.ToString(ci) + "|" + roundedY.ToString(ci);
            list.Add((ann, tag, area, x, y, fore, key));
        }

        // Annotation offsets are in percent of the chart, so pixel gaps are scaled by these
        // factors; Math.Max(1, …) avoids dividing by zero on a collapsed control. For example, a
        // width of 800 gives 0.125 % per pixel, so a 3 px gap becomes 0.375 %.
        var pxPerPctX = 100.0 / Math.Max(1, _chart.ClientSize.Width);
        var pxPerPctY = 100.0 / Math.Max(1, _chart.ClientSize.Height);
        var gapPct = _showAllSamples ? 2.0 : 3.0;
        var yGapPct = _showAllSamples ? 1.0 : 3.0;
        var anchorOffsetXPct = gapPct * pxPerPctX;
        var anchorOffsetYBasePct = yGapPct * pxPerPctY;
        // Measures the height of one text line in the chart font, and falls back to
        // AlarmTextLineStep if measuring throws.
        int lineH;
        try
        {
            var f = _chart.Font ?? Control.DefaultFont;
            lineH = TextRenderer.MeasureText("Ag", f, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding).Height;
        }
        catch
        {
            lineH = AlarmTextLineStep;
        }
        // Clamps the measured height minus 2 to at most AlarmTextLineStep and never below 8 px.
        // For example, lineH 17 gives 15 when AlarmTextLineStep is at least 15.
        var lineStepPx = Math.Max(8, Math.Min(AlarmTextLineStep, Math.Max(8, lineH - 2)));
        var lineStepPct = lineStepPx * pxPerPctY;

        // Ordinal ordering keeps the stacking order the same on every redraw for the same set of
        // labels.
        foreach (var g in list.GroupBy(x => x.GroupKey, StringComparer.Ordinal).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            // Within one anchor group, annotations with the same Tag.Key are duplicates of one
            // event: only the first is shown and the others are hidden.
            var sorted = g.GroupBy(x => x.Tag.Key, StringComparer.Ordinal).OrderBy(k => k.Key, StringComparer.Ordinal).ToList();
            var stackIndex = 0;
            foreach (var byKey in sorted)
            {
                var first = true;
                foreach (var item in byKey)
                {
                    if (first == false)
                    {
                        item.Ann.Visible = false;
                        continue;
                    }

                    first = false;
                    // A tag without a positive LineCount falls back to counting '\n' in the text
                    // plus one, so "A\nB" gives 2.
                    var lineCount = item.Tag.LineCount;
                    if (lineCount <= 0)
                    {
                        lineCount = 1;
                        var t = item.Ann.Text;
                        if (!string.IsNullOrEmpty(t))
                        {
                            for (int k = 0; k < t.Length; k++)
                            {
                                if (t[k] == '\n')
                                {
                                    lineCount++;
                                }
                            }
                        }
                    }
                    item.Ann.IsMultiline = true;
                    item.Ann.AxisX = item.Area.AxisX;
                    item.Ann.AxisY = item.Area.AxisY;
                    item.Ann.AnchorX = item.X;
                    item.Ann.AnchorY = item.Y;
                    item.Ann.AnchorAlignment = ContentAlignment.BottomLeft;
                    item.Ann.Alignment = ContentAlignment.TopLeft;
                    item.Ann.AnchorOffsetX = anchorOffsetXPct;
                    // Each label is shifted by one line step for every line already stacked at
                    // this point. For example, after a 2-line label, stackIndex is 2, so the next
                    // label moves two steps further.
                    item.Ann.AnchorOffsetY = -anchorOffsetYBasePct - (lineStepPct * stackIndex);
                    item.Ann.ForeColor = item.Fore;
                    item.Ann.BackColor = AlarmTextBackColor;
                    item.Ann.LineColor = Color.Transparent;
                    item.Ann.ClipToChartArea = item.Area.Name;
                    // Labels are fully positioned even while _showAlarmText is false; only their
                    // visibility depends on it.
                    item.Ann.Visible = _showAlarmText;
                    stackIndex += Math.Max(1, lineCount);
                }
            }
        }
    }

    /// <summary>
    /// Adds one label per new alarm event to the chart area of signal 9's series, in that series'
    /// colour. It returns without changes on null or empty input, a disposed chart, a missing
    /// series 9, or a series area not found in the chart.
    /// </summary>
    public void PlotAlarmTexts(IReadOnlyList<GraphViewModelBase.GraphAlarmEvent> alarms)
    {
        if (alarms == null || alarms.Count == 0)
        {
            return;
        }
        if (_chart == null || _chart.IsDisposed)
        {
            return;
        }
        EnsureAlarmContextMenu();
        if (!_seriesBySig.TryGetValue(AlarmSigIndex, out var series) || series == null)
        {
            return;
        }
        var areaIndex = _chart.ChartAreas.IndexOf(series.ChartArea);
        if (areaIndex < 0)
        {
            return;
        }
        var area = _chart.ChartAreas[series.ChartArea];
        var ci = CultureInfo.InvariantCulture;

        for (int i = 0; i < alarms.Count; i++)
        {
            var ev = alarms[i];
            if (ev == null)
            {
                continue;
            }

            string key;
            long code;
            List<string> lines;

            // _alarmKeys keeps keys across calls, so an event with an already seen key is skipped
            // and never labelled twice.
            if (ev.HsAlarmState != null)
            {
                // Only the low two bits are kept, so the state is 0..3; for example, 0x07 becomes
                // 3.
                var state = (byte)(ev.HsAlarmState.Value & 0x03);
                key = ev.TimeMs.ToString(ci) + ":HS:" + state.ToString(ci);
                if (!_alarmKeys.Add(key))
                {
                    continue;
                }
                code = state;
                var txt = BuildHsAlarmText(state);
                lines = string.IsNullOrEmpty(txt) ? new() : new() { txt };
            }
            else
            {
                // The key combines time, rise bits, limit bits, sub code and value, so events
                // differing in any of them get separate labels.
                key =
                    ev.TimeMs.ToString(ci) + ":" +
                    ev.AlarmBitsRise.ToString(ci) + ":" +
                    ev.LimitBitsRise.ToString(ci) + ":" +
                    ev.AlarmSub.ToString(ci) + ":" +
                    ev.AlarmValue.ToString(ci);
                if (!_alarmKeys.Add(key))
                {
                    continue;
                }

                // If AlarmValue cannot be converted to a long, because it is non-numeric or
                // overflows, the code becomes 0 and its text is still built from 0.
                try { code = Convert.ToInt64(ev.AlarmValue, ci); } catch { code = 0; }
                var raw = code.ToString(ci);
                var alarmBits = (uint)code;
                lines = BuildAlarmTextLines(raw, alarmBits, ev.LimitBitsRise);
            }
            if (lines.Count == 0)
            {
                continue;
            }

            // Converts the code to display units for signal 9 and stores it on the tag. A NaN or
            // infinite result, or a throw, marks it as unusable through HasExpectedY.
            var expectedY = 0.0;
            var hasExpectedY = false;
            try
            {
                expectedY = _toDisplay(AlarmSigIndex, code);
                hasExpectedY = !double.IsNaN(expectedY) && !double.IsInfinity(expectedY);
            }
            catch
            {
                hasExpectedY = false;
                expectedY = 0.0;
            }
            // Joins the non-blank lines with '\n' and counts them; ["E1", "", "E2"] gives "E1\nE2"
            // with lineCount 2. If every line is blank, the event is skipped.
            var sb = new StringBuilder(128);
            var lineCount = 0;
            for (int li = 0; li < lines.Count; li++)
            {
                var s = lines[li];
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }
                if (lineCount > 0)
                {
                    sb.Append('\n');
                }
                sb.Append(s);
                lineCount++;
            }
            if (lineCount <= 0)
            {
                continue;
            }

            var ann = new TextAnnotation
            {
                Text = sb.ToString(),
                IsMultiline = true
            };
            ann.AxisX = area.AxisX;
            ann.AxisY = area.AxisY;
            ann.AnchorX = ev.TimeMs;
            ann.AnchorY = 0.0;
            ann.AnchorAlignment = ContentAlignment.BottomLeft;
            ann.Alignment = ContentAlignment.TopLeft;
            ann.ForeColor = series.Color;
            ann.BackColor = AlarmTextBackColor;
            ann.LineColor = Color.Transparent;
            ann.ClipToChartArea = area.Name;
            ann.Tag = new AlarmAnnoTag
            {
                TimeMs = ev.TimeMs,
                Key = key,
                LineCount = lineCount,
                ExpectedY = expectedY,
                HasExpectedY = hasExpectedY
            };
            // The label is created hidden; ReanchorAlarmAnnotations below sets its final anchor,
            // offsets and visibility.
            ann.Visible = false;

            _chart.Annotations.Add(ann);
        }

        // The result is ignored because the out values are filled even on failure, falling back to
        // 0..max(100, _windowMs).
        TryGetCurrentXRange(out var xMin, out var xMax);
        ReanchorAlarmAnnotations(xMin, xMax);
        _chart.Invalidate();
    }

    #endregion

    /// <summary>
    /// Fixes the inner plot of area "X" in pixel margins turned into percentages, then copies it to
    /// every other area so their plots line up. It skips charts smaller than 80 px in either
    /// direction.
    /// </summary>
    public void Relayout()
    {
        if (IsDisposed)
        {
            return;
        }

        if (_chart == null || _chart.IsDisposed)
        {
            return;
        }

        if (_chart.ChartAreas.Count == 0)
        {
            return;
        }

        var chartW = _chart.ClientSize.Width;
        var chartH = _chart.ClientSize.Height;
        if (chartW < 80 || chartH < 80)
        {
            return;
        }

        var leftBase = _chart.ChartAreas.Cast<ChartArea>().FirstOrDefault(a => a != null && a.Name == "X");
        if (leftBase == null)
        {
            return;
        }

        var unitCount = Math.Max(1, _getMaxUnitCountVisible());

        // Reserve more space on the left for multi-unit setups so the first Y axis doesn't overlap.
        var leftPct = unitCount >= 4 ? 140f : 80f;
        // For two or more units, the right margin grows by AxisStepPx for each unit beyond the
        // second. For example, with chartW 800 and one unit, plotX is 10% and plotW is 100*704/800
        // = 88%.
        var rightPct = unitCount <= 1 ? 16f : (64f + AxisStepPx * Math.Max(0, unitCount - 2) + 16f);
        var plotX = 100f * leftPct / chartW;
        // The plot keeps at least 10 px of width even when the margins exceed the chart width.
        var plotW = 100f * Math.Max(10f, chartW - leftPct - rightPct) / chartW;

        var reserveX = _reserveXAxisSpace || _drawXAxis;
        // bottomPct is passed as the top (Y) of the ElementPosition and plotY as its height, so
        // the plot spans 18%..88% or 14%..94% of the area.
        var bottomPct = reserveX ? 18f : 14f;
        var plotY = reserveX ? 70f : 80f;

        if (plotX < 0)
        {
            plotX = 0;
        }
        if (bottomPct < 0)
        {
            bottomPct = 0;
        }

        if (plotW > 100f - plotX)
        {
            plotW = 100f - plotX;
        }
        if (plotY > 100f - bottomPct)
        {
            plotY = 100f - bottomPct;
        }

        // If "X" cannot take the new position, the method returns before copying anything, so the
        // other areas keep their old layout.
        try
        {
            leftBase.InnerPlotPosition.Auto = false;
            leftBase.InnerPlotPosition = new ElementPosition(plotX, bottomPct, plotW, plotY);
        }
        catch
        {
            return;
        }

        foreach (var area in _chart.ChartAreas.Cast<ChartArea>())
        {
            if (area == null)
            {
                continue;
            }
            if (area.Name == "X")
            {
                continue;
            }
            // A failure to copy the layout into one area is ignored so that the remaining areas
            // are still laid out.
            try
            {
                CopyLayout(leftBase, area);
            }
            catch
            {
            }
        }
    }

    #region Axis

    /// <summary>
    /// Picks a 1-2-5 step giving a count closest to 10 divisions with at most 12 ticks. For
    /// 0..1000, raw is 100 and mag is 100; step 100 gives 10 divisions, beating 200 (5), 500 (2)
    /// and 1000 (1), so the count is 11. An empty or inverted range becomes min..min+1.
    /// </summary>
    private static void CalcNiceTicks(double min, double max, out double start, out double step, out int count)
    {
        if (!(max > min))
        {
            max = min + 1;
        }

        const int targetDivisions = 10;
        const int maxTicks = 12;
        var range = max - min;
        var raw = range / targetDivisions;
        var mag = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(1e-12, raw))));
        var niceSteps = new[] { 1.0, 2.0, 5.0, 10.0 };
        // 10*mag is the default step if no candidate fits within maxTicks.
        step = niceSteps[^1] * mag;
        var bestCount = -1;

        foreach (var m in niceSteps)
        {
            var s = m * mag;
            var a = Math.Floor(min / s) * s;
            var b = Math.Ceiling(max / s) * s;
            var c = (int)Math.Round((b - a) / s);
            if (c + 1 <= maxTicks)
            {
                if (bestCount < 0 || Math.Abs(c - targetDivisions) < Math.Abs(bestCount - targetDivisions))
                {
                    bestCount = c;
                    step = s;
                }
            }
        }

        start = Math.Floor(min / step) * step;
        var end = Math.Ceiling(max / step) * step;
        count = (int)Math.Round((end - start) / step) + 1;
        // The returned count is clamped to the range 2..12.
        if (count < 2)
        {
            count = 2;
        }
        if (count > maxTicks)
        {
            count = maxTicks;
        }
    }

    /// <summary>
    /// Returns a remainder in [0, m) even for negative x; for example, -30 and 100 give 70. A
    /// non-positive m yields 0.
    /// </summary>
    private static double ModPos(double x, double m)
    {
        if (m <= 0)
        {
            return 0;
        }
        var r = x % m;
        if (r < 0)
        {
            r += m;
        }
        return r;
    }

    /// <summary>
    /// The offset puts grid lines on multiples of the step. For example, min 130 gives start 100
    /// and offset 70, so lines fall at 200, 300 and so on.
    /// </summary>
    private static void ApplyNiceGrid(Axis ax, double min, double max)
    {
        CalcNiceTicks(min, max, out var start, out var step, out _);
        if (step <= 0)
        {
            step = 1;
        }
        var offset = ModPos(start - min, step);
        ax.MajorGrid.Interval = step;
        ax.MajorGrid.IntervalOffset = offset;
        ax.Interval = step;
    }

    /// <summary>
    /// Reads the X limits of area "X", defaulting to 0.._windowMs when that area is missing. An
    /// empty or inverted axis range becomes 0..max(100, _windowMs). It returns false only when
    /// reading the axis throws.
    /// </summary>
    private bool TryGetCurrentXRange(out double xmin, out double xmax)
    {
        xmin = 0;
        xmax = _windowMs;
        try
        {
            var idx = _chart.ChartAreas.IndexOf("X");
            if (idx < 0)
            {
                return true;
            }
            var ax = _chart.ChartAreas["X"].AxisX;
            xmin = ax.Minimum;
            xmax = ax.Maximum;
            if (!(xmax > xmin))
            {
                xmin = 0;
                xmax = Math.Max(100, _windowMs);
            }
            return true;
        }
        catch
        {
            xmin = 0;
            xmax = Math.Max(100, _windowMs);
            return false;
        }
    }

    private void ApplyMovableGridsFromCurrent()
    {
        if (_chart.ChartAreas.IndexOf("U0") < 0)
        {
            return;
        }
        TryGetCurrentXRange(out var xmin, out var xmax);
        ApplyMovableGrids(xmin, xmax);
    }

    /// <summary>
    /// The X grid of "U0" follows _drawXAxis, and the Y grid is respaced only if it is already
    /// enabled. Any exception is swallowed, leaving the grids as they were.
    /// </summary>
    private void ApplyMovableGrids(double xmin, double xmax)
    {
        try
        {
            var idx = _chart.ChartAreas.IndexOf("U0");
            if (idx < 0)
            {
                return;
            }
            var area = _chart.ChartAreas["U0"];

            if (_drawXAxis)
            {
                area.AxisX.MajorGrid.Enabled = true;
                ApplyNiceGrid(area.AxisX, xmin, xmax);
            }
            else
            {
                area.AxisX.MajorGrid.Enabled = false;
            }

            if (area.AxisY.MajorGrid.Enabled)
            {
                ApplyNiceGrid(area.AxisY, area.AxisY.Minimum, area.AxisY.Maximum);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Gives every area the same X limits so their plots scroll together; the label interval is at
    /// least 1. A Crossing of double.MinValue makes the X axis cross at the minimum of the Y axis.
    /// </summary>
    private void ApplyXRange(double xmin, double xmax)
    {
        CalcNiceTicks(xmin, xmax, out _, out var step, out _);
        var m = Math.Max(1, step);
        foreach (ChartArea area in _chart.ChartAreas)
        {
            area.AxisX.Minimum = xmin;
            area.AxisX.Maximum = xmax;
            area.AxisX.Interval = m;
            area.AxisX.IsMarksNextToAxis = true;
            area.AxisX.Crossing = double.MinValue;
        }
    }

    /// <summary>
    /// Sets each area's Y limits. A user range is used when it is finite with Max &gt; Min, and its
    /// interval is a tenth of the span, so 0..50 gives 5. Otherwise the range comes from live data
    /// through ApplyDefaultYRange. Live min/max per area is rescanned only while _liveRangesDirty
    /// is set and is cached otherwise.
    /// </summary>
    private void RecalcYRanges()
    {
        Dictionary<string, (double Min, double Max)> ranges;

        if (_liveRangesDirty)
        {
            var tmp = new Dictionary<string, (double Min, double Max)>(StringComparer.Ordinal);
            foreach (var ser in _chart.Series.Cast<Series>())
            {
                if (ser.Points.Count == 0)
                {
                    continue;
                }

                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;
                foreach (var p in ser.Points)
                {
                    // Only the first Y value counts; empty, NaN and infinite points are ignored.
                    if (p.IsEmpty || p.YValues == null || p.YValues.Length == 0)
                    {
                        continue;
                    }
                    var y = p.YValues[0];
                    if (double.IsNaN(y) || double.IsInfinity(y))
                    {
                        continue;
                    }
                    if (y < min)
                    {
                        min = y;
                    }
                    if (y > max)
                    {
                        max = y;
                    }
                }

                // A series without any finite point still has infinite bounds and adds nothing to
                // its area.
                if (double.IsInfinity(min) || double.IsInfinity(max))
                {
                    continue;
                }

                var area = ser.ChartArea;
                if (!tmp.TryGetValue(area, out var r))
                {
                    tmp[area] = (min, max);
                }
                else
                {
                    tmp[area] = (Math.Min(r.Min, min), Math.Max(r.Max, max));
                }
            }

            _liveRangeByArea.Clear();
            foreach (var kv in tmp)
            {
                _liveRangeByArea[kv.Key] = kv.Value;
            }
            _liveRangesDirty = false;
            ranges = tmp;
        }
        else
        {
            ranges = new(_liveRangeByArea, StringComparer.Ordinal);
        }

        foreach (ChartArea area in _chart.ChartAreas)
        {
            if (area.Name == "X")
            {
                continue;
            }

            if (_userYRangeByArea.TryGetValue(area.Name, out var user)
                && !double.IsNaN(user.Min) && !double.IsInfinity(user.Min)
                && !double.IsNaN(user.Max) && !double.IsInfinity(user.Max)
                && user.Max > user.Min)
            {
                area.AxisY.Minimum = user.Min;
                area.AxisY.Maximum = user.Max;
                area.AxisY.Interval = Math.Max(1e-6, (user.Max - user.Min) / 10.0);
                continue;
            }

            if (ranges.TryGetValue(area.Name, out var r))
            {
                ApplyDefaultYRange(area.AxisY, r);
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Binary search for the first index whose XValue is at least x, assuming points are sorted by
    /// X. It returns Count if every point is smaller; for X values 0, 10, 20 and x = 15 it returns
    /// 2.
    /// </summary>
    private static int LowerBoundPointsX(DataPointCollection pts, double x)
    {
        var lo = 0;
        var hi = pts.Count;
        while (lo < hi)
        {
            var mid = lo + ((hi - lo) / 2);
            if (pts[mid].XValue < x)
            {
                lo = mid + 1;
            }
            else
            {
                hi = mid;
            }
        }
        return lo;
    }

    /// <summary>
    /// Signals 2 and below map to "pulse", 3..4 to "rpm", 9 and 10 to "alarm", and all others,
    /// including 5..8, to "arms".
    /// </summary>
    private static string UnitKeyOf(int sig)
    {
        if (sig <= 2)
        {
            return "pulse";
        }
        if (sig <= 4)
        {
            return "rpm";
        }
        if (sig == 9 || sig == 10)
        {
            return "alarm";
        }
        return "arms";
    }

    internal int GetUnitCountForLayout()
    {
        EnsureUnitMap();
        // Reports at least two units even when none or one is selected.
        return Math.Max(2, _unitOrder.Count);
    }

    private void MarkUnitMapDirty()
    {
        _unitMapDirty = true;
    }

    private void EnsureUnitMap()
    {
        if (!_unitMapDirty)
        {
            return;
        }

        RebuildUnitMapCore();
        _unitMapDirty = false;
    }

    /// <summary>
    /// Units are ordered by first appearance in _sel, and each slot is that position. For example,
    /// _sel [3, 1, 4] gives order rpm, pulse; rpm holds [3, 4]; slots are rpm 0 and pulse 1. A
    /// signal repeated in _sel is listed once per occurrence.
    /// </summary>
    private void RebuildUnitMapCore()
    {
        _unitOrder.Clear();
        _unitMembers.Clear();
        _unitSlotByKey.Clear();

        if (_sel == null || _sel.Count == 0)
        {
            return;
        }

        for (int i = 0; i < _sel.Count; i++)
        {
            var sig = _sel[i];
            var key = UnitKeyOf(sig);
            if (!_unitMembers.TryGetValue(key, out var lst))
            {
                lst = new(4);
                _unitMembers[key] = lst;
                _unitSlotByKey[key] = _unitOrder.Count;
                _unitOrder.Add(key);
            }
            lst.Add(sig);
        }
    }

    #endregion
}
