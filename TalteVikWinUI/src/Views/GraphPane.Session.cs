/*
 * Rebuilds the chart for a new session and places alarm text labels on its trace. ResetSession
 * clears every series, area and cached per-signal and per-area map inside a SuspendLayout and
 * BeginInit bracket. It then refills the signal checklist with checked selections first, stacks
 * one transparent plot area per unit slot under a shared X area, and adds one line series per
 * selected signal. Alarm labels are annotations tagged with AlarmAnnoTag: RemoveAlarmAnnotations
 * drops them, and TryGetAlarmAnchor snaps each one to a nearby sample of the signal-9 series
 * within X and Y tolerances. The context menu item from EnsureAlarmContextMenu toggles
 * _showAlarmText and re-anchors the labels, while BuildAlarmTextLines turns alarm and limit bit
 * masks into one text line per set bit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using TalteVik.Domain;
using TalteVik.Domain.StaticValues;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views
{
    public sealed partial class GraphPane : UserControl, IThemeAware
    {
        /// <summary>
        /// Everything is rebuilt from _sel, _sigNames and _windowMs; the derived maps are cleared
        /// first so nothing tied to the old areas or series survives, and _liveRangesDirty flags
        /// the live ranges for recomputation.
        /// </summary>
        public void ResetSession()
        {
            // Casting to ISupportInitialize lets the whole rebuild run between BeginInit and
            // EndInit as well as SuspendLayout, so the chart is not laid out repeatedly while
            // areas and series are swapped; the outer finally ends both even if a step throws.
            var init = (System.ComponentModel.ISupportInitialize)_chart;
            _chart.SuspendLayout();
            init.BeginInit();
            try
            {
                _chart.Series.Clear();
                _chart.ChartAreas.Clear();
                _chart.Legends.Clear();
                _chart.Titles.Clear();
                _seriesBySig.Clear();
                _plotStateBySig.Clear();
                _liveRangeByArea.Clear();
                _userYRangeByArea.Clear();
                _liveRangesDirty = true;

                // _uiUpdating stays raised while the checklist is refilled, so handlers that check
                // it can ignore the item and selection changes made here; the finally lowers it
                // again.
                _uiUpdating = true;
                try
                {
                    _clb.BeginUpdate();
                    _clb.Items.Clear();

                    // The focused signal is remembered by index so focus can return to the same
                    // signal even if its row position changes.
                    int prevFocus = _focusSig;
                    var selected = new HashSet<int>();
                    var order = new List<int>(_sigNames.Length);

                    // 選択済み（有効な信号のみ）を先頭に並べる
                    if (_sel != null)
                    {
                        // Selected signals come first, in _sel order; indexes outside _sigNames
                        // are skipped, signal 9 is skipped unless _alarmSelectable is set, and the
                        // HashSet drops duplicates, e.g. _sel = {3, 3, 1} gives order 3, 1.
                        for (int i = 0; i < _sel.Count; i++)
                        {
                            int sig = _sel[i];
                            if ((uint)sig >= (uint)_sigNames.Length) continue;
                            if (!_alarmSelectable && sig == AlarmSigIndex) continue;
                            if (IsSigAvailable(sig) && selected.Add(sig))
                                order.Add(sig);
                        }
                    }

                    // The other signals follow in index order; unavailable ones are dropped only
                    // when _hideUnavailableSignals is set, so with it off an unavailable signal is
                    // still listed, just unchecked.
                    for (int sig = 0; sig < _sigNames.Length; sig++)
                    {
                        if (!_alarmSelectable && sig == AlarmSigIndex) continue;
                        if (_hideUnavailableSignals && !IsSigAvailable(sig)) continue;
                        if (!selected.Contains(sig))
                            order.Add(sig);
                    }

                    for (int i = 0; i < order.Count; i++)
                    {
                        int sig = order[i];
                        // A row is checked only if it came from the selection pass; the
                        // availability test repeats the one that pass already made.
                        bool isChecked = selected.Contains(sig) && IsSigAvailable(sig);
                        _clb.Items.Add(new Item { Index = sig, Text = _sigNames[sig] }, isChecked);
                    }

                    // Focus goes to the row whose Item.Index equals the previous focus, otherwise
                    // to the first row; with an empty list no row is selected and _focusSig is
                    // left as it was.
                    int focusIndex = -1;
                    if (prevFocus >= 0)
                    {
                        for (int i = 0; i < _clb.Items.Count; i++)
                        {
                            var item = _clb.Items[i] as Item;
                            if (item != null && item.Index == prevFocus)
                            {
                                focusIndex = i;
                                break;
                            }
                        }
                    }
                    if (focusIndex < 0 && _clb.Items.Count > 0)
                        focusIndex = 0;

                    if (focusIndex >= 0)
                    {
                        _clb.SelectedIndex = focusIndex;
                        try
                        {
                            var item = _clb.Items[focusIndex] as Item;
                            if (item != null)
                                _focusSig = item.Index;
                        }
                        catch
                        {
                            // Any failure while reading the focused row clears the focus to -1.
                            _focusSig = -1;
                        }
                    }

                    try
                    {
                        // The window spinner is synced with _windowMs and clamped to its Minimum
                        // and Maximum, e.g. Maximum 60000 and _windowMs 90000 shows 60000; errors
                        // from setting it are swallowed.
                        if (_nudWindow.Value != _windowMs)
                            _nudWindow.Value = Math.Max((int)_nudWindow.Minimum, Math.Min((int)_nudWindow.Maximum, _windowMs));
                    }
                    catch { }
                }
                finally
                {
                    _clb.EndUpdate();
                    _uiUpdating = false;
                }

                // The unit map is marked dirty before GetUnitCountForLayout so the area count
                // follows the current signal set; each unit gets one area.
                MarkUnitMapDirty();
                int unitCount = GetUnitCountForLayout();

                // Area "X" carries the visible time axis over _windowMs; every unit area copies
                // its layout and aligns to its plot position vertically, so all traces share the
                // same horizontal extent.
                var areaX = NewAreaX("X", _windowMs);
                _chart.ChartAreas.Add(areaX);
                SetupAxisX(areaX.AxisX);

                Color guide = GetGuideLineColor();
                for (int u = 0; u < unitCount; u++)
                {
                    var area = new ChartArea("U" + u.ToString());
                    CopyLayout(areaX, area);
                    area.BackColor = Color.Transparent;
                    area.AlignWithChartArea = "X";
                    area.AlignmentOrientation = AreaAlignmentOrientations.Vertical;
                    area.AlignmentStyle = AreaAlignmentStyles.PlotPosition;

                    area.AxisX.Enabled = AxisEnabled.True;
                    // Only U0 draws the X grid, and only when _drawXAxis is set, and only U0 gets
                    // the first-area flag for its hidden Y axis; each unit starts with a fixed
                    // -1..1 Y range in steps of 0.5.
                    area.AxisX.MajorGrid.Enabled = u == 0 && _drawXAxis;
                    area.AxisX.MajorGrid.LineColor = guide;
                    area.AxisX.MajorGrid.LineWidth = 1;
                    area.AxisX.MajorTickMark.Enabled = false;
                    area.AxisX.LabelStyle.Enabled = false;
                    area.AxisX.LineColor = Color.Transparent;
                    area.AxisX.LineWidth = 0;
                    area.AxisX.Title = "";
                    area.AxisX.IsMarginVisible = false;
                    // Crossing at double.MinValue puts the unlabelled X axis at the axis minimum
                    // of each unit area.
                    area.AxisX.Crossing = double.MinValue;

                    SetupAxisYHidden(area.AxisY, u == 0, guide);
                    area.AxisY.Minimum = -1.0;
                    area.AxisY.Maximum = 1.0;
                    area.AxisY.Interval = 0.5;

                    area.BorderColor = Color.Transparent;
                    area.BorderWidth = 0;
                    _chart.ChartAreas.Add(area);
                }

                // X 軸エリアを最前面に移す
                _chart.ChartAreas.Remove(areaX);
                _chart.ChartAreas.Add(areaX);

                // Relayout runs once all areas exist and before any series is attached to them.
                Relayout();

                // Each selected signal gets a line series in the area of its unit slot; a signal
                // whose unit key has no slot, whose slot lies outside 0..unitCount-1, or whose
                // area is absent is not plotted.
                for (int i = 0; _sel != null && i < _sel.Count; i++)
                {
                    int sig = _sel[i];
                    if ((uint)sig >= (uint)_sigNames.Length || _seriesBySig.ContainsKey(sig))
                        continue;
                    string key = UnitKeyOf(sig);
                    int slot;
                    if (!_unitSlotByKey.TryGetValue(key, out slot) || slot < 0 || slot >= unitCount)
                        continue;

                    string areaName = "U" + slot.ToString();
                    if (_chart.ChartAreas.IndexOf(areaName) < 0)
                        continue;

                    // The series is named after the signal, falls back to ForeColor when
                    // _sigColors has no entry for the index, and stays out of the legend.
                    var series = new Series(_sigNames[sig])
                    {
                        ChartType = SeriesChartType.Line,
                        BorderWidth = 2,
                        Color = (sig >= 0 && sig < _sigColors.Length) ? _sigColors[sig] : ForeColor,
                        ChartArea = areaName,
                        IsVisibleInLegend = false
                    };
                    series.YAxisType = AxisType.Primary;
                    _chart.Series.Add(series);
                    // _seriesBySig is the lookup the rest of the pane uses, e.g. TryGetAlarmAnchor
                    // reads series 9 from it.
                    _seriesBySig[sig] = series;
                }

                UpdateActiveSelectionText();
                ApplyMovableGridsFromCurrent();
                ApplyTriggerOverlays();
                // Labels from the previous session are removed so they can be rebuilt against the
                // new series; the menu call afterwards re-syncs the check mark with
                // _showAlarmText.
                RemoveAlarmAnnotations();
                _requestRelayout();
                EnsureAlarmContextMenu();
                _chart.Invalidate();
            }
            finally
            {
                init.EndInit();
                _chart.ResumeLayout(false);
            }

            // Range detail is rebuilt after EndInit, outside the bracket, and its errors are
            // swallowed so they cannot fail the reset.
            try
            {
                RebuildRangeDetailIfVisible();
            }
            catch { }
        }

        /// <summary>
        /// Can be called repeatedly: the item is created once, the chart's existing
        /// ContextMenuStrip is reused or a new one is attached, and the item is added only if
        /// absent, after a separator unless the menu is empty or already ends with one.
        /// </summary>
        private void EnsureAlarmContextMenu()
        {
            if (_chart == null || _chart.IsDisposed)
                return;

            // 既存の WinUI 側 ContextMenuStrip を優先的に使う
            var cms = _chart.ContextMenuStrip;
            if (cms == null)
            {
                // 無い場合は最小構成で追加
                cms = new ContextMenuStrip();
                _chart.ContextMenuStrip = cms;
            }

            // “警報の文字表示”メニュー
            if (_miAlarmText == null)
            {
                _miAlarmText = new ToolStripMenuItem(TalteVik.WinUI.Language.UiText.GraphPane_Context_AlarmText_Show)
                {
                    CheckOnClick = true,
                    Checked = _showAlarmText             // 起動直後の状態を反映
                };
                // Attached only once because the item is created only once; each toggle copies
                // Checked into _showAlarmText and re-anchors the labels at once.
                _miAlarmText.CheckedChanged += (_, __) =>
                {
                    _showAlarmText = _miAlarmText.Checked;
                    SetAlarmAnnotationsVisible(_showAlarmText);  // 即座に表示/非表示を反映
                };
            }
            else
            {
                // モデルが変わっていても最新に合わせておく
                if (_miAlarmText.Checked != _showAlarmText)
                    _miAlarmText.Checked = _showAlarmText;
            }

            // The item may already be in the menu from an earlier call; returning here keeps it
            // from being added twice.
            if (cms.Items.Contains(_miAlarmText))
                return;

            if (cms.Items.Count > 0 && !(cms.Items[cms.Items.Count - 1] is ToolStripSeparator))
                cms.Items.Add(new ToolStripSeparator());

            cms.Items.Add(_miAlarmText);
        }

        // toggle alarm text visibility
        private void SetAlarmAnnotationsVisible(bool visible)
        {
            // The flag is stored even when the chart is gone, so the setting survives until the
            // next rebuild.
            _showAlarmText = visible;
            if (_chart == null || _chart.IsDisposed)
                return;

            double xmin, xmax;
            // ReanchorAlarmAnnotations receives whatever bounds this call leaves in xmin and xmax.
            TryGetCurrentXRange(out xmin, out xmax);

            ReanchorAlarmAnnotations(xmin, xmax);

            _chart.Invalidate();
        }
        /// <summary>
        /// Only the low two bits choose the text: 1 alarm only, 2 warning only, 3 both, 0 an empty
        /// string; higher bits are ignored, e.g. 0x06 &amp; 0x03 = 2 gives the warning text.
        /// </summary>
        private static string BuildHsAlarmText(byte hsAlarmState)
        {
            switch (hsAlarmState & 0x03)
            {
                case 1: return TalteVik.WinUI.Language.UiText.AlarmView_Now_AlarmOnly;
                case 2: return TalteVik.WinUI.Language.UiText.AlarmView_Now_WarningOnly;
                case 3: return TalteVik.WinUI.Language.UiText.AlarmView_Now_AlarmAndWarning;
                default: return string.Empty;
            }
        }

        // build grouped alarm text lines (AlmBits + LimitBits)
        private static System.Collections.Generic.List<string> BuildAlarmTextLines(string alarmValueText, uint alarmValueBits, uint limitBitsRise)
        {
            var inv = CultureInfo.InvariantCulture;
            var lines = new System.Collections.Generic.List<string>(AlarmTextLineStep);
            int bitCount = 0;

            // Heuristic: if catalog returns "Alarm bit N" fallback, treat as missing.
            // We check by prefix from the localized format (leading static part).
            string fallbackLeading = "";
            // fallbackLeading is the part of Msg_Alarm_Multiple_Format before "{0}", or the whole
            // format when "{0}" is first or absent; catalog texts starting with it count as
            // missing, and any error leaves it empty, which turns that check off.
            try
            {
                var fmt = TalteVik.Domain.Language.AppText.Msg_Alarm_Multiple_Format ?? "";
                int idx = fmt.IndexOf("{0}", StringComparison.Ordinal);
                fallbackLeading = (idx > 0) ? fmt.Substring(0, idx) : fmt; // label part of format line
            }
            catch { fallbackLeading = ""; }


            // AlarmValue bits (high -> low)
            if (alarmValueBits != 0)
            {
                // For example alarmValueBits = 0x0A sets bits 3 and 1, giving "8 : ..." then "2 :
                // ..." and bitCount 2.
                for (int bit = 31; bit >= 0; bit--)
                {
                    uint mask = (1u << bit);
                    if ((alarmValueBits & mask) == 0) continue;

                    // use the alarm definition text catalog (history table if available)
                    string msg = TalteVik.Domain.StaticValues.AlarmDefinitionCatalog.Text.GetHistoryText(mask);
                    // Catalog text counts as missing when it is blank, a single '-' or fullwidth
                    // minus, or starts with fallbackLeading; missing text is replaced by the
                    // fallback format filled with the bit number.
                    bool treatMissing = string.IsNullOrWhiteSpace(msg);
                    if (!treatMissing)
                    {
                        // If catalog returned a length-1 string, treat it as a fallback marker ("－" or '-')
                        if (msg.Length == 1 && (msg[0] == '\uFF0D' || msg[0] == '-')) treatMissing = true;                        // If catalog returned the localized "Alarm bit <n>" fallback, treat it as missing.
                        if (!treatMissing && !string.IsNullOrEmpty(fallbackLeading) && msg.StartsWith(fallbackLeading, StringComparison.Ordinal)) treatMissing = true;
                    }
                    if (treatMissing)
                    {
                        msg = string.Format(inv, TalteVik.WinUI.Language.UiText.GraphPane_Alarm_Fallback_AlmBit_Format, bit);
                    }

                    lines.Add(mask.ToString(inv) + " : " + msg);
                    bitCount++;
                }
            }

            // LimitBits rise bits (high -> low)
            if (limitBitsRise != 0)
            {
                // Only bits 11..0 are read and bit n maps to limit class n + 1, e.g. 0x801 gives
                // class 12 then class 1; these lines do not add to bitCount.
                for (int bit = 11; bit >= 0; bit--)
                {
                    uint mask = (1u << bit);
                    if ((limitBitsRise & mask) == 0) continue;

                    int classNo = bit + 1;
                    string msg = TalteVik.Domain.StaticValues.AlarmDefinitionCatalog.Text.GetLimitAlarmText(classNo);
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        msg = string.Format(inv, TalteVik.WinUI.Language.UiText.GraphPane_Alarm_Fallback_Limit_Format, classNo);
                    }

                    lines.Add(mask.ToString(inv) + " : " + msg);
                }
            }

            // Header (AlarmValue text) only when there are 2 bit lines or more
            if (bitCount >= 2)
            {
                // The "(text)" header goes on top only when at least two alarm-value bits produced
                // lines and the trimmed text is not empty; limit lines never trigger it.
                string head = (alarmValueText ?? "").Trim();
                if (head.Length > 0)
                    lines.Insert(0, "(" + head + ")");
            }

            return lines;
        }

        /// <summary>
        /// Only annotations whose Tag is an AlarmAnnoTag are removed, others stay; walking
        /// backwards keeps RemoveAt from shifting indexes not yet visited.
        /// </summary>
        private void RemoveAlarmAnnotations()
        {
            if (_chart == null || _chart.IsDisposed)
                return;

            for (int i = _chart.Annotations.Count - 1; i >= 0; i--)
            {
                var a = _chart.Annotations[i];
                if (a == null) continue;
                if (!(a.Tag is AlarmAnnoTag)) continue;
                _chart.Annotations.RemoveAt(i);
            }

            // Clear insert-once state so we can rebuild on next redraw
            _alarmKeys.Clear();
            _chart.Invalidate();
        }

        /// <summary>
        /// Fails when series 9 is missing or empty, its area is gone, the tag time lies outside
        /// [xmin, xmax], no finite sample is in the search window, or the nearest sample is out of
        /// X or Y tolerance; on the early exits the outs keep their defaults.
        /// </summary>
        private bool TryGetAlarmAnchor(
            AlarmAnnoTag tag,
            double xmin, double xmax,
            out ChartArea area,
            out double ax, out double ay,
            out Color color)
        {
            area = null;
            ax = tag.TimeMs;
            ay = 0;
            color = ForeColor;

            if (_chart == null || _chart.IsDisposed)
                return false;

            Series s;
            if (!_seriesBySig.TryGetValue(AlarmSigIndex, out s) || s == null)
                return false;

            if (s.Points == null || s.Points.Count == 0)
                return false;

            if (_chart.ChartAreas.IndexOf(s.ChartArea) < 0)
                return false;

            area = _chart.ChartAreas[s.ChartArea];
            color = s.Color;

            var pts = s.Points;
            double anchorMs = tag.TimeMs;
            if (anchorMs < xmin || anchorMs > xmax)
                return false;

            // 時刻に最も近い点を探し、同距離なら期待値 Y に近い点を採用する
            int center = LowerBoundPointsX(pts, anchorMs);

            bool hasExpectedY = tag.HasExpectedY &&
                                !double.IsNaN(tag.ExpectedY) &&
                                !double.IsInfinity(tag.ExpectedY);

            double bestX = double.PositiveInfinity;
            double bestDy = double.PositiveInfinity;
            double best = 0;
            double bestY = 0;

            int radius = _showAllSamples ? 64 : 12;
            int lo = Math.Max(0, center - radius);
            int hi = Math.Min(pts.Count - 1, center + radius);

            for (int i = lo; i <= hi; i++)
            {
                var p = pts[i];
                if (p == null || p.IsEmpty) continue;

                double x = p.XValue;
                if (x < xmin || x > xmax) continue;

                double y = (p.YValues != null && p.YValues.Length > 0) ? p.YValues[0] : 0.0;
                if (double.IsNaN(y) || double.IsInfinity(y)) continue;

                double dx = Math.Abs(x - anchorMs);
                double dy = hasExpectedY ? Math.Abs(y - tag.ExpectedY) : 0.0;

                if (dx < bestX || (dx == bestX && hasExpectedY && dy < bestDy))
                {
                    bestX = dx;
                    bestDy = dy;
                    best = x;
                    bestY = y;
                }
            }

            if (double.IsInfinity(bestX))
                return false;

            // timeMs が実サンプル間隔とズレている場合があるため、X 許容は
            // 近傍点から推定したサンプリング間隔に基づいて決める
            double avgDt = EstimateAvgDtMsNearIndex(pts, center, 24);
            double tolX;
            if (!double.IsNaN(avgDt) && !double.IsInfinity(avgDt) && avgDt > 0)
            {
                tolX = Math.Max(1.0, avgDt * 0.75);
            }
            else
            {
                double xSpan = Math.Abs(xmax - xmin);
                if (!(xSpan > 0)) xSpan = 1.0;
                tolX = Math.Max(1.0, xSpan / 200.0);
            }

            if (bestX > tolX)
                return false;

            // Y tolerance is a quarter of the axis interval, or of a fifth of the axis span when
            // the interval is not a positive finite number, e.g. -1..1 with interval 0.5 gives
            // 0.125.
            if (hasExpectedY)
            {
                var yAxis = area.AxisY;
                double interval = Math.Abs(yAxis.Interval);
                if (!(interval > 0) || double.IsNaN(interval) || double.IsInfinity(interval))
                {
                    double span = Math.Abs(yAxis.Maximum - yAxis.Minimum);
                    if (!(span > 0) || double.IsNaN(span) || double.IsInfinity(span)) span = 1.0;
                    interval = span / 5.0;
                }
                if (!(interval > 0)) interval = 1.0;

                double tolY = interval * 0.25; // 値が無いログでの誤配置防止
                if (bestDy > tolY)
                    return false;
            }

            ax = best;
            ay = bestY;
            return true;
        }



        /// <summary>
        /// Averages the positive gaps between consecutive finite X values within radius (at least
        /// 1) of the centre; non-positive gaps are skipped but still move prev, e.g. X 0, 10, 10,
        /// 30 gives (10 + 20) / 2 = 15, and NaN comes back when no positive gap exists.
        /// </summary>
        private static double EstimateAvgDtMsNearIndex(DataPointCollection pts, int center, int radius)
        {
            if (pts == null || pts.Count < 2) return double.NaN;
            int lo = Math.Max(0, center - Math.Max(1, radius));
            int hi = Math.Min(pts.Count - 1, center + Math.Max(1, radius));

            double prev = double.NaN;
            double sum = 0.0;
            int n = 0;

            for (int i = lo; i <= hi; i++)
            {
                var p = pts[i];
                if (p == null || p.IsEmpty) continue;
                double x = p.XValue;
                if (double.IsNaN(x) || double.IsInfinity(x)) continue;

                if (!double.IsNaN(prev))
                {
                    double d = x - prev;
                    if (d > 0 && !double.IsNaN(d) && !double.IsInfinity(d))
                    {
                        sum += d;
                        n++;
                    }
                }
                prev = x;
            }

            return (n > 0) ? (sum / n) : double.NaN;
        }

    }
}
