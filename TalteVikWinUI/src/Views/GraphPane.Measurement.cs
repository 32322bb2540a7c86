/*
 * Draws the time-measurement overlay on the chart, throttles and thins the plotting of live and
 * recorded samples, trims old points, and builds the range-detail footer. Live data goes from
 * PlotMany through AppendPointOrGap into each selected Series, with a per-signal PlotGapState kept
 * in _plotStateBySig between calls. ShowWindow instead clears the series and replots a time slice
 * of a recorded array through PlotSessionWindow. Measurement drawing and hit-testing share
 * TryComputeLabelLayout, so a label is hit exactly where it was drawn. ClearPlot resets the
 * measurement session, the series, the plot state, the live ranges and the axes together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using TalteVik.Domain.Logics.Graph.Measurement;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;

namespace TalteVik.WinUI.Views
{
    public sealed partial class GraphPane
    {
        /// <summary>
        /// Draws one finished measurement as a dimension line: a dashed vertical line from each
        /// point to the label row, a solid line between them with a triangle at each end, and a
        /// boxed label on top. Each GDI call is wrapped on its own, so one failed call leaves the
        /// rest of the overlay drawn.
        /// </summary>
        private void DrawElapsedLabel(Graphics g, MeasurementSet set, int setNo, Color baseColor)
        {
            if (!TryComputeLabelLayout(set, out LabelLayout layout))
                return;

            using (var p = new Pen(baseColor, 1.5f))
            using (var dim = new Pen(baseColor, 1f) { DashStyle = DashStyle.Dash })
            {
                try { g.DrawLine(dim, layout.PxA, layout.PyA, layout.PxA, layout.DimY); } catch { }
                try { g.DrawLine(dim, layout.PxB, layout.PyB, layout.PxB, layout.DimY); } catch { }

                try { g.DrawLine(p, layout.PxA, layout.DimY, layout.PxB, layout.DimY); }
                catch
                {
                }

                DrawArrowAt(g, baseColor, layout.PxA, layout.DimY, leftward: true);
                DrawArrowAt(g, baseColor, layout.PxB, layout.DimY, leftward: false);

                // ElapsedMs is only read after TryComputeLabelLayout succeeded, which requires End
                // to be set; 1234.6 rounds to 1235.
                long dispMs = (long)Math.Round(set.ElapsedMs!.Value);
                string labelText;
                try
                {
                    // Falls back to a built-in pattern when the resource is null, giving e.g. "No
                    // 2: 1235 ms"; a bad format string exits after the lines are drawn, without a
                    // label.
                    string fmt = UiText.GraphPane_Browse_Measure_Label_Format ?? "No {0}: {1} ms";
                    labelText = string.Format(System.Globalization.CultureInfo.CurrentCulture, fmt, setNo, dispMs);
                }
                catch { return; }

                var font = _chart.Font;
                using var fmtStr = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                SizeF tsz;
                try { tsz = g.MeasureString(labelText, font); }
                catch { return; }

                // The box adds 4 px on each side and 2 px above and below the measured text,
                // centred on the label point; TryHitLabel rebuilds the same rectangle for clicks.
                RectangleF bg = new RectangleF(
                    layout.LabelPx - tsz.Width * 0.5f - 4,
                    layout.LabelPy - tsz.Height * 0.5f - 2,
                    tsz.Width + 8, tsz.Height + 4);

                using (var bgBrush = new SolidBrush(Color.FromArgb(220, 255, 255, 240)))
                using (var bgPen = new Pen(baseColor, 1.4f))
                using (var textBrush = new SolidBrush(Color.Black))
                {
                    try { g.FillRectangle(bgBrush, bg); } catch { }
                    try { g.DrawRectangle(bgPen, bg.X, bg.Y, bg.Width, bg.Height); } catch { }
                    try { g.DrawString(labelText, font, textBrush, layout.LabelPx, layout.LabelPy, fmtStr); } catch { }
                }
            }
        }

        /// <summary>
        /// Converts a measurement's data coordinates into pixel positions and returns false when
        /// the set has no end or either signal has no series in a chart area that is still in the
        /// chart.
        /// </summary>
        private bool TryComputeLabelLayout(MeasurementSet set, out LabelLayout layout)
        {
            layout = default;
            if (set.End is null) return false;

            // Start and end can belong to different signals, so each point is converted with the
            // axes of its own series' chart area.
            if (!_seriesBySig.TryGetValue(set.Start.Sig, out var seriesStart) || seriesStart == null)
                return false;
            if (!_seriesBySig.TryGetValue(set.End.Value.Sig, out var seriesEnd) || seriesEnd == null)
                return false;

            int idxStart = _chart.ChartAreas.IndexOf(seriesStart.ChartArea);
            int idxEnd = _chart.ChartAreas.IndexOf(seriesEnd.ChartArea);
            if (idxStart < 0 || idxEnd < 0) return false;

            var caStart = _chart.ChartAreas[idxStart];
            var caEnd = _chart.ChartAreas[idxEnd];

            // With no stored label position the label sits at the data midpoint: start 100 ms / 2
            // and end 300 ms / 4 give 200 ms / 3.
            double labelTimeMs = set.LabelTimeMs ?? ((set.Start.TimeMs + set.End.Value.TimeMs) * 0.5);
            double labelY = set.LabelY ?? ((set.Start.Y + set.End.Value.Y) * 0.5);

            try
            {
                float pxA = (float)caStart.AxisX.ValueToPixelPosition(set.Start.TimeMs);
                float pyA = (float)caStart.AxisY.ValueToPixelPosition(set.Start.Y);
                float pxB = (float)caEnd.AxisX.ValueToPixelPosition(set.End.Value.TimeMs);
                float pyB = (float)caEnd.AxisY.ValueToPixelPosition(set.End.Value.Y);
                // The label is always converted with the start point's chart area, even when the
                // end lies in another area.
                float labelPx = (float)caStart.AxisX.ValueToPixelPosition(labelTimeMs);
                float labelPy = (float)caStart.AxisY.ValueToPixelPosition(labelY);

                // labelPy fills both final arguments, so the dimension line DrawElapsedLabel draws
                // shares the label's vertical pixel.
                layout = new LabelLayout(pxA, pyA, pxB, pyB, labelPx, labelPy, labelPy);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Fills a triangle with its tip at (x, y) and its base 8 px away, 8 px tall; leftward puts
        /// the base to the left of the tip, otherwise to the right.
        /// </summary>
        private static void DrawArrowAt(Graphics g, Color color, float x, float y, bool leftward)
        {
            int dir = leftward ? -1 : 1;
            var pts = new PointF[]
            {
                new PointF(x, y),
                new PointF(x + dir * 8, y - 4),
                new PointF(x + dir * 8, y + 4),
            };
            using (var br = new SolidBrush(color))
            {
                try { g.FillPolygon(br, pts); } catch { }
            }
        }

        /// <summary>
        /// Finds the measurement whose label box contains the pixel, scanning sets in list order so
        /// the first match wins, and returns the set's Id, not its index.
        /// </summary>
        private bool TryHitLabel(Point pixel, out int setId)
        {
            setId = -1;
            for (int i = 0; i < _session.Sets.Count; i++)
            {
                var set = _session.Sets[i];
                if (set.End is null) continue;

                if (!TryComputeLabelLayout(set, out var layout)) continue;

                long dispMs = (long)Math.Round(set.ElapsedMs!.Value);
                string fmt = UiText.GraphPane_Browse_Measure_Label_Format ?? "No {0}: {1} ms";
                // The number shown is i + 1, the set's 1-based position in the list, which matches
                // the setNo the label was drawn with only when drawing uses the same numbering.
                string labelText = string.Format(System.Globalization.CultureInfo.CurrentCulture, fmt, i + 1, dispMs);
                // TextRenderer is used here because hit-testing has no Graphics object; the
                // rectangle is then padded exactly as in DrawElapsedLabel.
                var tsz = TextRenderer.MeasureText(labelText, _chart.Font);
                var bgRect = new RectangleF(
                    layout.LabelPx - tsz.Width * 0.5f - 4,
                    layout.LabelPy - tsz.Height * 0.5f - 2,
                    tsz.Width + 8, tsz.Height + 4);

                if (bgRect.Contains(pixel.X, pixel.Y))
                {
                    setId = set.Id;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws a translucent 14 px circle at the point under the cursor, as a preview of where a
        /// measurement point would land.
        /// </summary>
        private void DrawHoverGhost(Graphics g, MeasurePoint mp)
        {
            if (!_seriesBySig.TryGetValue(mp.Sig, out var s) || s == null) return;
            int areaIdx = _chart.ChartAreas.IndexOf(s.ChartArea);
            if (areaIdx < 0) return;

            var ca = _chart.ChartAreas[areaIdx];

            try
            {
                float pxX = (float)ca.AxisX.ValueToPixelPosition(mp.TimeMs);
                float pxY = (float)ca.AxisY.ValueToPixelPosition(mp.Y);

                // While a measurement waits for its end point, the ghost takes the colour of the
                // last set, which is the one being completed; otherwise it is gray. If Sets were
                // empty here, the indexing would throw and the catch would skip the ghost.
                Color col = _session.IsAwaitingEnd
                    ? MeasurementColorPalette.Pick(_session.Sets[_session.Sets.Count - 1].ColorIndex)
                    : Color.Gray;

                using var fill = new SolidBrush(Color.FromArgb(80, col));
                using var pen = new Pen(Color.FromArgb(180, col), 1.5f);
                float rr = 7f;
                var rect = new RectangleF(pxX - rr, pxY - rr, rr * 2, rr * 2);
                g.FillEllipse(fill, rect);
                g.DrawEllipse(pen, rect);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the blink timer only in measure mode while a set awaits its start or end, or no
        /// sets exist yet; every other state stops it.
        /// </summary>
        private void UpdateBlinkTimer()
        {
            bool needBlink =
                _measureMode && (_session.CurrentState == MeasurementState.AwaitingEnd ||
                _session.CurrentState == MeasurementState.AwaitingStart ||
                (_session.CurrentState == MeasurementState.Idle && _session.Count == 0));

            if (needBlink)
            {
                // The timer is created once and reused. It is the Windows Forms timer, so Tick
                // runs on the UI thread and may touch _chart directly.
                if (_blinkTimer == null)
                {
                    _blinkTimer = new System.Windows.Forms.Timer { Interval = BlinkIntervalMs };
                    _blinkTimer.Tick += (_, __) =>
                    {
                        _blinkOn = !_blinkOn;
                        try
                        {
                            _chart.Invalidate();
                        }
                        catch { }
                    };
                }
                if (!_blinkTimer.Enabled)
                {
                    // Each start begins in the visible phase, so the first tick hides the blinking
                    // item rather than showing it.
                    _blinkOn = true;
                    _blinkTimer.Start();
                }
            }
            else
            {
                StopBlinkTimer();
            }
        }

        private void StopBlinkTimer()
        {
            if (_blinkTimer == null) return;
            if (_blinkTimer.Enabled) _blinkTimer.Stop();
            // Leaving _blinkOn true after stopping means anything that reads it is drawn steadily
            // rather than frozen in the hidden phase.
            _blinkOn = true;
        }

        /// <summary>
        /// Creates the measurement list overlay once, hidden, and places it on _root offset by
        /// AlarmTextLineStep from the chart's top-left corner.
        /// </summary>
        private void EnsureMeasurementListOverlay()
        {
            if (_measureList != null) return;

            _measureList = new MeasurementListOverlay(this) { Visible = false };

            try
            {
                _root.Controls.Add(_measureList);
                _measureList.BringToFront();

                var cp = _chart.Location;
                int x = cp.X + AlarmTextLineStep;
                int y = cp.Y + AlarmTextLineStep;
                // When the overlay is wider or taller than _root's client area, it is moved so its
                // right or bottom edge lines up with _root's edge, which can make x or y negative.
                if (_measureList.Width > _root.ClientSize.Width) x = _root.ClientSize.Width - _measureList.Width;
                if (_measureList.Height > _root.ClientSize.Height) y = _root.ClientSize.Height - _measureList.Height;
                _measureList.Location = new Point(x, y);
            }
            catch { }
        }

        /// <summary>
        /// Draws the zoom drag rectangle, normalized from the start and current corners so that
        /// dragging in any direction gives a positive width and height.
        /// </summary>
        private void DrawRubberBand(Graphics g)
        {
            if (!_zoomEngaged) return;

            int x = Math.Min(_zoomStart.X, _zoomCurrent.X);
            int x2 = Math.Max(_zoomStart.X, _zoomCurrent.X);
            int y = Math.Min(_zoomStart.Y, _zoomCurrent.Y);
            int y2 = Math.Max(_zoomStart.Y, _zoomCurrent.Y);

            int w = x2 - x;
            int h = y2 - y;
            // A drag with no width or no height draws nothing.
            if (w < 1 || h < 1) return;

            // Dragging upward and dragging downward use different colour pairs, so the two drag
            // directions look different.
            bool ascending = _zoomCurrent.Y < _zoomStart.Y;
            var outline = ascending
                ? Color.FromArgb(220, 230, 130, 60)
                : Color.FromArgb(220, 60, 144, 255);
            var fill = ascending
                ? Color.FromArgb(50, 230, 130, 60)
                : Color.FromArgb(40, 60, 144, 255);

            using var pen = new Pen(outline, 1.5f) { DashStyle = DashStyle.Dash };
            using var brush = new SolidBrush(fill);
            try
            {
                g.FillRectangle(brush, x, y, w, h);
                g.DrawRectangle(pen, x, y, w, h);
            }
            catch { }
        }

        /// <summary>
        /// Empties the chart and resets the measurement, browse and interaction state, with each
        /// stage wrapped so a failure in one still lets the others run.
        /// </summary>
        public void ClearPlot()
        {
            try { RemoveAlarmAnnotations(); } catch { }
            try { SetBrowseSession(null); } catch { }

            try
            {
                // The new graph-data epoch is started before the points are cleared and measure
                // mode is turned off.
                _session.BeginGraphDataEpoch();
                ClearMeasurementPoints();
                CloseRangeDetailPanel();
                ResetInteractionState();
                SetMeasureMode(false);
            }
            catch { }

            try
            {
                foreach (var kv in _seriesBySig)
                    kv.Value.Points.Clear();
                _plotStateBySig.Clear();

                _liveRangeByArea.Clear();
                _liveRangesDirty = false;

                // Restores the user's X range if set, else 0 to the window length with a floor of
                // 100, e.g. windowMs 10000 gives 0..10000 and windowMs 50 gives 0..100.
                double xmin = _userXMin ?? 0;
                double xmax = _userXMax ?? Math.Max(100, _windowMs);
                ApplyXRange(xmin, xmax);

                foreach (ChartArea ca in _chart.ChartAreas)
                {
                    if (ca == null) continue;
                    // The area named "X" is skipped, so its Y axis keeps its settings.
                    if (ca.Name == "X") continue;
                    try
                    {
                        // A stored Y range is reused only when it is finite and yMax > yMin;
                        // otherwise the axis falls back to -1..+1 with ticks every 0.5.
                        if (_userYRangeByArea.TryGetValue(ca.Name, out var yr) &&
                            yr.Max > yr.Min &&
                            !double.IsNaN(yr.Min) && !double.IsNaN(yr.Max) &&
                            !double.IsInfinity(yr.Min) && !double.IsInfinity(yr.Max))
                        {
                            ca.AxisY.Minimum = yr.Min;
                            ca.AxisY.Maximum = yr.Max;
                            // Ten intervals across the range, e.g. 0..50 gives a tick every 5,
                            // with a floor of 1e-6 so a tiny range still gets a positive interval.
                            ca.AxisY.Interval = Math.Max(1e-6, (yr.Max - yr.Min) / 10.0);
                        }
                        else
                        {
                            ca.AxisY.Minimum = -1;
                            ca.AxisY.Maximum = +1;
                            ca.AxisY.Interval = 0.5;
                        }
                    }
                    catch { }
                }

                ApplyMovableGridsFromCurrent();
                ApplyTriggerOverlays();
                _chart.Invalidate();
            }
            catch { }
        }

        /// <summary>
        /// Picks the thinning step in ms so about two points per horizontal pixel are plotted: a
        /// 10000 ms span on an 800 px chart gives 1600 points and a stride of 6 ms.
        /// </summary>
        private long GetPlotStrideMs(long xmin, long xmax)
        {
            long span = Math.Max(1, xmax - xmin);
            int pxWidth;
            try { pxWidth = _chart.ClientSize.Width; }
            catch { pxWidth = 0; }
            // A chart not yet sized, or one whose size cannot be read, is treated as 800 px wide.
            if (pxWidth <= 0) pxWidth = 800;
            long maxPoints = Math.Max(1, pxWidth * 2L);
            long stride = span / maxPoints;
            return Math.Max(1, stride);
        }

        /// <summary>
        /// Same as the long overload, but the quotient is truncated: 1000.0 ms over 1600 points
        /// gives 0.625, which becomes 0 and then the floor of 1.
        /// </summary>
        private long GetPlotStrideMs(double xmin, double xmax)
        {
            double span = Math.Max(1.0, xmax - xmin);
            int pxWidth;
            try { pxWidth = _chart.ClientSize.Width; }
            catch { pxWidth = 0; }
            if (pxWidth <= 0) pxWidth = 800;
            double maxPoints = Math.Max(1.0, pxWidth * 2.0);
            long stride = (long)(span / maxPoints);
            return Math.Max(1, stride);
        }

        /// <summary>
        /// Divides ElapsedTicks by 10000, keeping the fraction, e.g. 25000 gives 2.5 ms; plotted X
        /// values and stride checks use this exact time.
        /// </summary>
        private static double GetSampleTimeMsExact(GraphSample10 s)
        {
            return s.ElapsedTicks / 10000.0;
        }

        /// <summary>
        /// Replots a recorded session between xmin and xmax and marks no position, since markMs is
        /// not read. An empty or null session leaves the chart unchanged, and an empty or inverted
        /// window is widened to 1 ms.
        /// </summary>
        public void ShowWindow(IReadOnlyList<GraphSample10> session, long xmin, long xmax, long? markMs)
        {
            if (session is null || session.Count == 0) return;
            if (xmax <= xmin) xmax = xmin + 1;
            _plotStateBySig.Clear();
            _liveRangeByArea.Clear();
            _liveRangesDirty = true;

            // The binary searches need an array, so any other list is copied; the samples must be
            // sorted by TimeMs ascending.
            var arr = session as GraphSample10[] ?? session.ToArray();

            PlotSessionWindow(arr, xmin, xmax);
            ApplyXRange(xmin, xmax);
            RecalcYRanges();
            ApplyMovableGrids(xmin, xmax);
            ApplyTriggerOverlays();
            try { ReanchorAlarmAnnotations(xmin, xmax); } catch { }
            _chart.Invalidate();
            try { RefreshRangeDetailValues(); } catch { }
        }

        /// <summary>
        /// Appends a batch of live samples to every selected signal's series. Appending happens on
        /// every call, while the costlier refreshes are throttled by elapsed time.
        /// </summary>
        public void PlotMany(IReadOnlyList<GraphSample10> samples)
        {
            if (_chart.ChartAreas.Count == 0) return;
            if (samples is null || samples.Count == 0) return;
            if (_sel is null || _sel.Count == 0) return;

            double newestTimeMs = GetSampleTimeMsExact(samples[^1]);
            double xmax, xmin;
            if (_userXMin.HasValue && _userXMax.HasValue && _userXMax.Value > _userXMin.Value)
            {
                xmin = _userXMin.Value;
                xmax = _userXMax.Value;
            }
            else
            {
                // With no valid user range, the view trails the newest sample: newest 25000 ms and
                // windowMs 10000 give 15000..25000, and newest 4000 gives 0..10000, because xmin
                // is held at 0.
                xmin = Math.Max(0, newestTimeMs - _windowMs);
                xmax = xmin + _windowMs;
            }

            long smartStrideMs = GetPlotStrideMs(xmin, xmax);
            // The point budget is twice the samples that survive thinning, plus 128, held between
            // 2048 and 200000: windowMs 10000 with stride 6 gives 1666 × 2 + 128 = 3460.
            int capacity = (int)Math.Min(200_000, Math.Max(2048, (_windowMs / Math.Max(1, smartStrideMs)) * 2 + 128));

            long nowMs = Environment.TickCount64;
            // long.MinValue means the refresh has never run, so the first call always does both
            // kinds of refresh. After that, Y ranges, grids, overlays and trimming run at most
            // once per 200 ms, and X-range updates and repaint at most once per 33 ms.
            bool doAuxiliaryRefresh =
                _lastAuxiliaryRefreshTickMs == long.MinValue
                || (nowMs - _lastAuxiliaryRefreshTickMs) >= LiveAuxiliaryRefreshIntervalMs;
            bool doPaintRefresh =
                _lastPaintTickMs == long.MinValue
                || (nowMs - _lastPaintTickMs) >= LiveUiUpdateIntervalMs;

            bool anyTrimmed = false;

            foreach (var sigIdx in _sel)
            {
                if (!_seriesBySig.TryGetValue(sigIdx, out var series)) continue;
                if (!_plotStateBySig.TryGetValue(sigIdx, out var st))
                    st = default;

                // An empty series, for example after ClearPlot or a full trim, drops the stored
                // state so the next sample is plotted at once instead of waiting out a stride.
                if (series.Points.Count == 0)
                    st = default;

                // Suspending updates batches the appends so the chart is not recalculated for each
                // point.
                series.Points.SuspendUpdates();
                try
                {
                    for (int i = 0; i < samples.Count; i++)
                    {
                        AppendPointOrGap(series, samples[i], sigIdx, smartStrideMs, ref st);
                    }
                }
                finally
                {
                    series.Points.ResumeUpdates();
                }

                if (doAuxiliaryRefresh)
                {
                    // Keeps points up to eight strides left of the visible edge, e.g. xmin 15000
                    // with stride 6 keeps X ≥ 14952, so the line still enters the view from its
                    // left edge.
                    double trimOldest = xmin - Math.Max(1, smartStrideMs * 8);
                    if (TrimSeriesHeadFast(series, trimOldest, capacity))
                        anyTrimmed = true;
                }

                if (series.Points.Count == 0)
                    st = default;

                _plotStateBySig[sigIdx] = st;
            }

            // A trim removes points that may have set the accumulated live ranges, so the ranges
            // are flagged for recalculation.
            if (anyTrimmed)
                _liveRangesDirty = true;

            if (doAuxiliaryRefresh)
            {
                RecalcYRanges();
                ApplyMovableGrids(xmin, xmax);
                ApplyTriggerOverlays();
                try { ReanchorAlarmAnnotations(xmin, xmax); } catch { }
                _lastAuxiliaryRefreshTickMs = nowMs;
            }

            if (doPaintRefresh)
            {
                ApplyXRange(xmin, xmax);
                _lastPaintTickMs = nowMs;
                _chart.Invalidate();
            }
        }

        /// <summary>
        /// Drops points from the head of a series that is sorted by X, either because they are
        /// older than minXToKeep or because they go over maxKeepPoints, and reports whether
        /// anything was removed.
        /// </summary>
        private static bool TrimSeriesHeadFast(Series series, double minXToKeep, int maxKeepPoints)
        {
            int trimFrom = 0;
            int pointCount = series.Points.Count;
            if (pointCount == 0)
                return false;

            // The scan stops at the first point at or past the cutoff, which is only correct when
            // X values ascend.
            while (trimFrom < pointCount && series.Points[trimFrom].XValue < minXToKeep)
                trimFrom++;

            int trailingKeepPoints = Math.Max(1, maxKeepPoints);
            int capacityTrimFrom = Math.Max(0, pointCount - trailingKeepPoints);

            // The larger cut wins: with 5000 points, 300 of them old and a cap of 3460, the
            // capacity cut of 1540 is used and 3460 points remain.
            int totalTrim = Math.Max(trimFrom, capacityTrimFrom);
            if (totalTrim <= 0)
                return false;

            // Under the cap, small age-only trims are put off until at least
            // SeriesTrimMinBatchPoints points qualify, so the series is not rebuilt on every
            // refresh.
            if (capacityTrimFrom == 0 && totalTrim < SeriesTrimMinBatchPoints)
                return false;

            if (totalTrim >= pointCount)
            {
                series.Points.Clear();
                return true;
            }

            // The kept tail is copied out, then the collection is cleared and refilled in one
            // suspended batch instead of removing head points one at a time.
            int keepCount = pointCount - totalTrim;
            DataPoint[] keep = new DataPoint[keepCount];
            for (int i = 0; i < keepCount; i++)
                keep[i] = series.Points[totalTrim + i];

            series.Points.SuspendUpdates();
            try
            {
                series.Points.Clear();
                for (int i = 0; i < keepCount; i++)
                    series.Points.Add(keep[i]);
            }
            finally
            {
                series.Points.ResumeUpdates();
            }
            return true;
        }

        /// <summary>
        /// Binary search for the first index whose TimeMs is ≥ t; for TimeMs 10, 20, 20, 30 and t =
        /// 20 it returns 1, and for t beyond every sample it returns Length.
        /// </summary>
        private static int LowerBound(GraphSample10[] a, long t)
        {
            int lo = 0, hi = a.Length;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (a[mid].TimeMs < t) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// Binary search for the first index whose TimeMs is &gt; t; for the same 10, 20, 20, 30
        /// and t = 20 it returns 3, so LowerBound..UpperBound spans every sample at or between the
        /// limits.
        /// </summary>
        private static int UpperBound(GraphSample10[] a, long t)
        {
            int lo = 0, hi = a.Length;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (a[mid].TimeMs <= t) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        private void PlotSessionWindow(GraphSample10[] arr, long xmin, long xmax)
        {
            if (_chart.ChartAreas.Count == 0) return;
            if (_sel is null || _sel.Count == 0) return;

            // Every series is emptied, including those of unselected signals, so nothing from an
            // earlier view is left on the chart.
            foreach (var kv in _seriesBySig)
                kv.Value.Points.Clear();

            int iStart = LowerBound(arr, xmin);
            int iEnd = UpperBound(arr, xmax);
            if (iStart < 0) iStart = 0;
            if (iEnd > arr.Length) iEnd = arr.Length;
            if (iEnd <= iStart) return;

            long smartStrideMs = GetPlotStrideMs(xmin, xmax);

            for (int si = 0; si < _sel.Count; si++)
            {
                int sigIdx = _sel[si];
                if (!_seriesBySig.TryGetValue(sigIdx, out var series)) continue;
                // Each signal starts with a fresh thinning state, so its first sample in the
                // window is always plotted.
                var st = new PlotGapState();

                series.Points.SuspendUpdates();
                try
                {
                    for (int i = iStart; i < iEnd; i++)
                    {
                        AppendPointOrGap(series, arr[i], sigIdx, smartStrideMs, ref st);
                    }
                }
                finally
                {
                    series.Points.ResumeUpdates();
                }
            }
        }

        /// <summary>
        /// Widens the stored min/max for a chart area to include y; a blank area name or a NaN or
        /// infinite value is ignored, and the first value seeds both ends.
        /// </summary>
        private void AccumulateLiveRange(string areaName, double y)
        {
            if (string.IsNullOrWhiteSpace(areaName)) return;
            if (double.IsNaN(y) || double.IsInfinity(y)) return;
            if (_liveRangeByArea.TryGetValue(areaName, out var cur))
                _liveRangeByArea[areaName] = (Math.Min(cur.Item1, y), Math.Max(cur.Item2, y));
            else
                _liveRangeByArea[areaName] = (y, y);
        }

        /// <summary>
        /// Adds one sample's value for a signal to the series unless thinning says to skip it.
        /// Samples whose Display10 is null, has fewer than 9 entries or has no entry for sig are
        /// dropped without touching the state.
        /// </summary>
        private void AppendPointOrGap(Series series, GraphSample10 s, int sig, long strideMs, ref PlotGapState st)
        {
            var disp10 = s.Display10;
            if (disp10 is null || disp10.Length < 9 || sig < 0 || sig >= disp10.Length) return;

            double timeMs = GetSampleTimeMsExact(s);
            // A sample is plotted when thinning is off, nothing has been plotted yet, or at least
            // one stride has passed: with stride 6 and the last plot at 100.0, 104.5 is skipped
            // and 106.0 is plotted.
            if (strideMs <= 1L || !st.HasLastPlot || (timeMs - st.LastPlotTimeMs) >= strideMs)
            {
                double val = disp10[sig];
                series.Points.AddXY(timeMs, val);

                // Only plotted values feed the live Y range, so skipped samples never widen the
                // axis.
                AccumulateLiveRange(series.ChartArea, val);
                st.HasLastPlot = true;
                st.LastPlotTimeMs = timeMs;
            }
        }

        // ===== Range Detail panel =====

        private void EnsureRangeDetailUi()
        {
            // The toggle button also marks the UI as built, so later calls return at once.
            if (_btnRangeDetailToggle != null) return;

            _btnRangeDetailToggle = new Button
            {
                AutoSize = false,
                Margin = new Padding(0),
                Location = new Point(8, 4),
                Text = UiText.GraphPane_RangeDetail_Open,
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Tag = "role:cmd-send theme:border=always",
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                Height = RangeDetailButtonHeight
            };
            // Width is fitted after Text is set, because fitting depends on the caption.
            FitToggleButtonWidth();
            _btnRangeDetailToggle.Click += (_, __) => ToggleRangeDetailPanel();

            _rangeDetailFooterStrip = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = RangeDetailToggleStripHeight
            };
            _rangeDetailFooterStrip.Controls.Add(_btnRangeDetailToggle);

            _rangeDetail = new Panel
            {
                Dock = DockStyle.Fill,
                Visible = true,
                AutoSize = false,
                Padding = new Padding(8, 6, 8, 6)
            };
            _rangeDetail.AutoScroll = false;

            // A seven-column table with each column sized to its content; it starts with no rows.
            _tlpRange = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 7,
                RowCount = 0,
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None,
                Margin = new Padding(0)
            };
            for (int i = 0; i < 7; i++)
                _tlpRange.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            _rangeDetail.Controls.Add(_tlpRange);

            try
            {
                // Only the footer strip is added to _root here; _rangeDetail is built but is not
                // given a parent by this method.
                _root.Controls.Add(_rangeDetailFooterStrip);
                _rangeDetailFooterStrip.BringToFront();
            }
            catch { }

            // Theming is applied last, after the controls exist, and a theming failure does not
            // undo the controls already built.
            try { ApplyThemeToRangeDetail(Themes.ThemeHub.Instance.Palette); } catch { }
            try { Themes.ThemeStylers.ApplyButtonStyle(this, Themes.ThemeHub.Instance); } catch { }
        }

        /// <summary>
        /// Stores the side the range detail form should use; the form is moved at once only when it
        /// is open, and otherwise the stored side is left for later use.
        /// </summary>
        public void SetRangeDetailSide(RangeDetailSide side)
        {
            if (_rangeDetailSide == side) return;
            _rangeDetailSide = side;

            if (_rangeDetailForm != null && _rangeDetailForm.Visible)
                UpdateRangeDetailFormPosition();
        }
    }
}
