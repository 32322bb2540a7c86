/*
 * Handles two pointer interactions on the chart: rubber-band zoom and two-point time measurements.
 * The zoom turns a dragged pixel box into a new X window, which goes to ApplyBrowseWindow, and
 * into a Y range for each signal area, which is stored in _userYRangeByArea. The measurement
 * handlers read and change the shared _session. The mouse-move handler keeps _hoverSnap up to
 * date, and mouse down either starts a label or marker drag or adds the snapped point. Moves then
 * update whatever drag is active, and mouse up ends it. Almost every measurement entry point is
 * gated by _measureMode, and each change that alters the sets refreshes the blink timer, the list
 * overlay and the chart. DrawMeasurementOverlay then repaints the markers, labels, hover ghost and
 * guide text from the session state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using TalteVik.Domain.Logics.Graph;
using TalteVik.Domain.Logics.Graph.Measurement;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views
{
    public sealed partial class GraphPane : UserControl, IThemeAware
    {
        /// <summary>
        /// 고무줄 드래그로 지정한 픽셀 박스를 차트 좌표로 변환해 XY 동시 줌 적용.
        /// p1/p2 는 드래그 시작점과 끝점.
        ///
        /// X 축: 박스의 픽셀 범위를 차트 좌표로 변환해 적용.
        /// Y 축: 박스 픽셀 높이를 차트 좌표로 변환해 시그널 영역에 적용.
        /// 위로 드래그(=p2.Y < p1.Y) 인 경우 사용자 의도는
        /// "넓게 보고 싶다" → 현재 폭 이상으로 강제 확장 (역방향 줌).
        /// </summary>
        private void ApplyRubberBandZoom(Point p1, Point p2)
        {
            if (!BrowseInteractive) return;
            if (!TryGetXArea(out ChartArea xArea)) return;

            int left = Math.Min(p1.X, p2.X);
            int right = Math.Max(p1.X, p2.X);
            int top = Math.Min(p1.Y, p2.Y);
            int bottom = Math.Max(p1.Y, p2.Y);
            // A box narrower or shorter than 4 pixels is ignored, so a plain click or a small
            // jitter during a click never changes the zoom.
            if (right - left < 4 || bottom - top < 4) return;

            // The direction comes from the raw start and end points, not from the normalized box,
            // so the same box zooms in when dragged downward and zooms out when dragged upward.
            bool zoomOut = p2.Y < p1.Y;

            double boxMinX, boxMaxX;
            // Any exception from the pixel conversion abandons the whole zoom, leaving both the X
            // window and the Y ranges unchanged.
            try
            {
                boxMinX = xArea.AxisX.PixelPositionToValue(left);
                boxMaxX = xArea.AxisX.PixelPositionToValue(right);
            }
            catch { return; }
            // The negated comparison also rejects NaN, because every comparison with NaN is false.
            if (!(boxMaxX > boxMinX)) return;

            double newMinX, newMaxX;
            if (!zoomOut)
            {
                newMinX = boxMinX;
                newMaxX = boxMaxX;
            }
            else
            {
                double curMinX = xArea.AxisX.Minimum;
                double curSpanX = xArea.AxisX.Maximum - curMinX;
                double boxSpanX = boxMaxX - boxMinX;
                if (!(boxSpanX > 0) || !(curSpanX > 0)) return;
                // Example: a current span of 1000 ms and a box spanning 250 ms give a factor of 4,
                // so the new span is 4000 ms, centred on the box. A box wider than the view gives
                // a factor below 1, which is clamped to 1, so the view only re-centres and never
                // narrows.
                double factorX = curSpanX / boxSpanX;
                if (factorX < 1) factorX = 1;
                double newSpanX = curSpanX * factorX;
                double centerX = (boxMinX + boxMaxX) * 0.5;
                newMinX = centerX - newSpanX * 0.5;
                newMaxX = centerX + newSpanX * 0.5;
            }

            // The same pixel rows are converted through each signal area's own Y axis, so every
            // stacked area gets its own value range. The shared area named "X" is skipped.
            foreach (ChartArea area in _chart.ChartAreas)
            {
                if (area == null || string.Equals(area.Name, "X", StringComparison.OrdinalIgnoreCase)) continue;

                double boxMinY, boxMaxY;
                try
                {
                    // Pixel Y grows downward, so the bottom edge of the box maps to the lower
                    // value and the top edge to the higher one.
                    boxMinY = area.AxisY.PixelPositionToValue(bottom);
                    boxMaxY = area.AxisY.PixelPositionToValue(top);
                }
                catch { continue; }

                // An area whose conversion fails or gives a reversed, NaN or infinite range keeps
                // whatever entry it already had in _userYRangeByArea.
                if (!(boxMaxY > boxMinY) || double.IsNaN(boxMinY) || double.IsNaN(boxMaxY)
                    || double.IsInfinity(boxMinY) || double.IsInfinity(boxMaxY)) continue;

                double newMinY, newMaxY;
                if (!zoomOut)
                {
                    newMinY = boxMinY;
                    newMaxY = boxMaxY;
                }
                else
                {
                    double curMinY = area.AxisY.Minimum;
                    double curSpanY = area.AxisY.Maximum - curMinY;
                    double boxSpanY = boxMaxY - boxMinY;
                    // This uses the same factor rule as X. Example: a 100-unit axis with a 25-unit
                    // box gives a new span of 400 units around the box centre.
                    if (!(boxSpanY > 0) || !(curSpanY > 0)) continue;
                    double factorY = curSpanY / boxSpanY;
                    if (factorY < 1) factorY = 1;
                    double newSpanY = curSpanY * factorY;
                    double centerY = (boxMinY + boxMaxY) * 0.5;
                    newMinY = centerY - newSpanY * 0.5;
                    newMaxY = centerY + newSpanY * 0.5;
                }
                // Stored under the area name, replacing any earlier range for that area.
                _userYRangeByArea[area.Name] = (newMinY, newMaxY);
            }

            // The show-all flag is cleared before the window is applied so that the new, narrower
            // range takes effect.
            _showAllSamples = false;
            // X values are rounded to whole units for ApplyBrowseWindow. For example, 1234.6
            // becomes 1235.
            ApplyBrowseWindow((long)Math.Round(newMinX), (long)Math.Round(newMaxX));
        }

        /// <summary>
        /// Finds the visible data point nearest the cursor in screen pixels, across all signal
        /// series. For each series, only a window of points around the index that LowerBoundPointsX
        /// returns for the cursor time is examined, so each search stays local. The nearest
        /// candidate counts as a hit only within 14 pixels.
        /// </summary>
        private bool TryHitDataPoint(Point pixel, out MeasurePoint hit)
        {
            hit = default;
            if (_chart == null || _chart.IsDisposed) return false;

            double bestDist = double.PositiveInfinity;
            int bestSig = -1;
            double bestX = 0;
            double bestY = 0;

            foreach (KeyValuePair<int, Series> kv in _seriesBySig)
            {
                Series s = kv.Value;
                if (s == null || s.Points.Count == 0) continue;

                // The series' area is looked up by name. A series whose area is not in the chart
                // is skipped.
                int areaIndex = _chart.ChartAreas.IndexOf(s.ChartArea);
                if (areaIndex < 0) continue;
                ChartArea area = _chart.ChartAreas[areaIndex];

                double xMin = area.AxisX.Minimum;
                double xMax = area.AxisX.Maximum;
                if (xMax <= xMin) continue;

                double xAtPix;
                try { xAtPix = area.AxisX.PixelPositionToValue(pixel.X); }
                catch { continue; }

                int centerIdx = LowerBoundPointsX(s.Points, xAtPix);
                // AlarmTextLineStep serves as the half width of the scan window. For instance, a
                // half width of 3 around centre index 10 scans indices 7 to 13, clamped to the
                // bounds of the point list.
                int half = AlarmTextLineStep;
                int lo = Math.Max(0, centerIdx - half);
                int hi = Math.Min(s.Points.Count - 1, centerIdx + half);

                for (int i = lo; i <= hi; i++)
                {
                    DataPoint dp = s.Points[i];
                    if (dp == null || dp.IsEmpty) continue;

                    double x = dp.XValue;
                    // A point with no Y value is treated as Y = 0.
                    double y = dp.YValues != null && dp.YValues.Length > 0 ? dp.YValues[0] : 0;
                    if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y)) continue;
                    // Points outside the current axis ranges are skipped, so off-screen samples
                    // can never be picked.
                    if (x < xMin || x > xMax) continue;
                    if (y < area.AxisY.Minimum || y > area.AxisY.Maximum) continue;

                    double px, py;
                    try
                    {
                        px = area.AxisX.ValueToPixelPosition(x);
                        py = area.AxisY.ValueToPixelPosition(y);
                    }
                    catch { continue; }

                    double dx = px - pixel.X;
                    double dy = py - pixel.Y;
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    if (d < bestDist)
                    {
                        bestDist = d;
                        bestSig = kv.Key;
                        bestX = x;
                        bestY = y;
                    }
                }
            }

            if (bestSig < 0) return false;
            // This is the same 14-pixel radius that TryHitMeasurementMarker uses for existing
            // markers.
            const double hitRadius = 14.0;
            if (bestDist > hitRadius) return false;

            hit = new MeasurePoint(bestSig, bestX, bestY);
            return true;
        }

        public void SetMeasureMode(bool enable)
        {
            // Returns early when the mode is unchanged, so a repeated enable does not run
            // ReactivateOrRefresh again.
            if (_measureMode == enable) return;
            _measureMode = enable;
            if (enable)
            {
                // 기존 점 리스트 인덱스 보정 → 다시 깜빡이 시작
                _session.ReactivateOrRefresh();
                EnsureMeasurementListOverlay();
                _measureList?.Show();
                _measureList?.RefreshAll();
                UpdateBlinkTimer();
            }
            else
            {
                // Disabling clears the hover snap and both drag states together with their ids, so
                // a drag cut short by the mode switch cannot continue after the mode is enabled
                // again.
                _session.SuspendForReentry();
                _hoverSnap = null;
                _measureDragActive = false;
                _dragSetId = -1;
                _measureLabelDragActive = false;
                _dragLabelSetId = -1;
                StopBlinkTimer();
                _measureList?.Hide();
                try { _chart.Cursor = Cursors.Default; } catch { }
            }
            try { _chart.Invalidate(); } catch { }
        }

        /// <summary>
        /// 측정 점만 비운다 (MarkerMode 자체는 유지).
        /// </summary>
        public void ClearMeasurementPoints()
        {
            // Nothing is redrawn or refreshed when there are no sets to clear.
            if (_session.Count == 0) return;
            _session.Clear();
            UpdateBlinkTimer();
            _measureList?.RefreshAll();
            try { _chart.Invalidate(); } catch { }
        }

        internal bool MeasurementHasAnyPoint => _session.Count > 0;

        internal MeasurementSession MeasurementSessionRef => _session;

        /// <summary>
        /// Returns true only when the click was consumed, either by starting a label or marker drag
        /// or by completing a set. In Idle with existing sets, a click away from any label or
        /// marker adds nothing, so a new pair needs BeginNewMeasurementSet first.
        /// </summary>
        internal bool HandleMeasurementMouseDown(Point pixel)
        {
            if (!_measureMode) return false;

            if (_session.CurrentState == MeasurementState.Idle && _session.Count > 0)
            {
                // Labels are tested before markers, so a label lying over a marker takes the drag.
                if (TryHitLabel(pixel, out int labelSetId))
                {
                    _dragLabelSetId = labelSetId;
                    _measureLabelDragActive = true;
                    try { _chart.Cursor = Cursors.SizeAll; } catch { }
                    return true;
                }
                if (TryHitMeasurementMarker(pixel, out int setId, out MeasurementRole role))
                {
                    _dragSetId = setId;
                    _dragRole = role;
                    _measureDragActive = true;
                    try { _chart.Cursor = Cursors.SizeWE; } catch { }
                    return true;
                }
                return false;
            }

            MeasurePoint snapped;
            // The snap found by the last mouse move is reused, so the click lands on the point
            // that was highlighted under the cursor. A fresh hit test runs only when there is no
            // hover snap.
            if (_hoverSnap.HasValue)
            {
                snapped = _hoverSnap.Value;
            }
            else
            {
                if (!TryHitDataPoint(pixel, out snapped)) return false;
            }

            MeasurementSet? completed = _session.AddPoint(snapped);
            // A null result, for example after the first point of a pair, makes the method return
            // false without refreshing the timer, the list or the chart.
            if (completed == null) return false;

            UpdateBlinkTimer();
            _measureList?.RefreshAll();
            try { _chart.Invalidate(); } catch { }
            return true;
        }

        internal void BeginNewMeasurementSet()
        {
            if (!_measureMode) return;
            // pending 이 있을 때는 새 셋을 시작하지 않는다.
            if (_session.CurrentState != MeasurementState.Idle) return;
            _session.BeginNewSet();
            UpdateBlinkTimer();
            _measureList?.RefreshAll();
            try { _chart.Invalidate(); } catch { }
        }

        /// <summary>
        /// Handles three exclusive cases in priority order: label drag, marker drag and plain
        /// hover.
        /// </summary>
        internal void HandleMeasurementMouseMove(Point pixel)
        {
            if (!_measureMode) return;

            if (_measureLabelDragActive)
            {
                int idx = _session.IndexOfId(_dragLabelSetId);
                if (idx < 0) return;
                MeasurementSet set = _session.Sets[idx];
                // The label is positioned through the chart area of the set's start signal, so its
                // stored time and Y use that area's axes.
                if (!_seriesBySig.TryGetValue(set.Start.Sig, out Series? s) || s == null) return;
                int areaIndex = _chart.ChartAreas.IndexOf(s.ChartArea);
                if (areaIndex < 0) return;
                ChartArea area = _chart.ChartAreas[areaIndex];
                try
                {
                    double tms = area.AxisX.PixelPositionToValue(pixel.X);
                    double y = area.AxisY.PixelPositionToValue(pixel.Y);
                    _session.MoveLabel(_dragLabelSetId, tms, y);
                    try { _chart.Invalidate(); } catch { }
                }
                catch { }
                return;
            }

            if (_measureDragActive)
            {
                int idx = _session.IndexOfId(_dragSetId);
                if (idx < 0) return;
                MeasurementSet set = _session.Sets[idx];
                // A set with no End falls back to its Start to supply the signal for snapping.
                MeasurePoint target = _dragRole == MeasurementRole.Start
                    ? set.Start
                    : (set.End ?? set.Start);
                MeasurePoint snap;
                // The dragged point first snaps to another marker within 28 pixels, excluding
                // itself. Otherwise it snaps to the nearest sample of its own signal at the cursor
                // time, so it changes signal only by landing on another marker.
                if (TryHitOtherMarker(pixel, _dragSetId, _dragRole, out snap)
                    || TryFindDataPointAtPixelXForSig(pixel.X, target.Sig, out snap))
                {
                    _session.MovePoint(_dragSetId, _dragRole, snap);
                    _measureList?.RefreshAll();
                    try { _chart.Invalidate(); } catch { }
                }
                return;
            }

            MeasurePoint hover;
            // A marker within 28 pixels wins over a data point within 14 pixels.
            if (TryHitAnyMarker(pixel, out hover) || TryHitDataPoint(pixel, out hover))
            {
                _hoverSnap = hover;
                if (_chart.Cursor != Cursors.Cross)
                {
                    try { _chart.Cursor = Cursors.Cross; }
                    catch { }
                }
            }
            else
            {
                // When nothing was snapped before and nothing is near now, the method returns
                // without invalidating, which avoids a repaint on every idle move.
                if (!_hoverSnap.HasValue) return;
                _hoverSnap = null;
                if (_chart.Cursor != Cursors.Default)
                {
                    try { _chart.Cursor = Cursors.Default; }
                    catch { }
                }
            }

            // 측정 mode 에서 snap 상태가 바뀌었으므로 chart 를 다시 그린다 (강조 표시 갱신).
            try { _chart.Invalidate(); } catch { }
        }

        internal void HandleMeasurementMouseUp()
        {
            // A label drag ends here and returns before the marker-drag check. Only one of the two
            // can be active, because mouse down starts only one.
            if (_measureLabelDragActive)
            {
                _measureLabelDragActive = false;
                _dragLabelSetId = -1;
                try { _chart.Cursor = Cursors.Default; } catch { }
                return;
            }
            if (!_measureDragActive) return;
            _measureDragActive = false;
            _dragSetId = -1;
            // 마우스가 여전히 hover 상태면 hover ghost 는 그대로 유지된다 (HandleMeasurementMouseMove 가 결정).
            try { _chart.Cursor = _hoverSnap.HasValue ? Cursors.Cross : Cursors.Default; }
            catch { }
        }

        internal void HandleMeasurementMouseLeave()
        {
            // The chart is repainted only when a ghost was showing, so leaving with no hover
            // causes no redraw.
            if (_hoverSnap.HasValue)
            {
                _hoverSnap = null;
                try { _chart.Invalidate(); } catch { }
            }
            try { _chart.Cursor = Cursors.Default; }
            catch { }
        }

        /// <summary>
        /// 측정 mode 에서 측정점 marker 위 더블클릭 시 해당 셋 전체 제거.
        /// </summary>
        internal bool HandleMeasurementDoubleClick(Point pixel)
        {
            if (!_measureMode) return false;
            // Uses the 14-pixel marker test, and a hit on either the Start or the End marker
            // removes the whole set.
            if (!TryHitMeasurementMarker(pixel, out int setId, out _)) return false;
            return RemoveMeasurementSet(setId);
        }

        internal bool RemoveLatestMeasurementSet()
        {
            // Uses the same refresh sequence as RemoveMeasurementSet. It returns false, with no
            // redraw, when the session has nothing to remove.
            if (!_session.RemoveLast()) return false;
            UpdateBlinkTimer();
            _measureList?.RefreshAll();
            try { _chart.Invalidate(); } catch { }
            return true;
        }

        internal bool RemoveMeasurementSet(int setId)
        {
            if (!_session.RemoveSet(setId)) return false;
            UpdateBlinkTimer();
            _measureList?.RefreshAll();
            try { _chart.Invalidate(); } catch { }
            return true;
        }

        internal bool ApplyMeasurementEditFromList(int setId, MeasurementRole role, double newTimeMs)
        {
            int idx = _session.IndexOfId(setId);
            if (idx < 0) return false;
            MeasurementSet set = _session.Sets[idx];
            MeasurePoint target = role == MeasurementRole.Start
                ? set.Start
                : (set.End ?? set.Start);

            // The typed time is snapped to the nearest sample of the point's signal, so the stored
            // time can differ from the typed one. For example, typing 1003 with samples at 1000
            // and 1010 stores 1000.
            if (!TryFindNearestForTime(target.Sig, newTimeMs, out MeasurePoint snapped)) return false;

            if (!_session.MovePoint(setId, role, snapped)) return false;
            // Only the chart is repainted here. The measurement list is not refreshed by this
            // method.
            try { _chart.Invalidate(); } catch { }
            return true;
        }


        /// <summary>
        /// Picks the nearest Start or End marker across all sets, within 14 pixels. Because the
        /// test is strictly less-than, a tie keeps the earlier set and, within one set, the Start.
        /// </summary>
        private bool TryHitMeasurementMarker(Point pixel, out int setId, out MeasurementRole role)
        {
            setId = -1;
            role = MeasurementRole.Start;
            if (_chart == null || _chart.IsDisposed) return false;
            double best = double.PositiveInfinity;
            for (int i = 0; i < _session.Sets.Count; i++)
            {
                MeasurementSet set = _session.Sets[i];
                if (TryDistancePx(set.Start, pixel, out double ds) && ds < best)
                {
                    best = ds;
                    setId = set.Id;
                    role = MeasurementRole.Start;
                }
                if (set.End.HasValue && TryDistancePx(set.End.Value, pixel, out double de) && de < best)
                {
                    best = de;
                    setId = set.Id;
                    role = MeasurementRole.End;
                }
            }
            return setId >= 0 && best <= 14.0;
        }

        private bool TryHitMarkerForSnap(Point pixel, int excludeSetId, MeasurementRole? excludeRole, out MeasurePoint snap)
        {
            snap = default;
            if (_chart == null || _chart.IsDisposed) return false;
            // The 28-pixel radius is twice the data-point radius, so existing markers pull the
            // cursor before raw samples do.
            const double radius = 28.0;
            double best = double.PositiveInfinity;
            MeasurePoint bestMp = default;
            for (int i = 0; i < _session.Sets.Count; i++)
            {
                MeasurementSet set = _session.Sets[i];
                // With a null excludeRole, neither comparison matches, so no marker is excluded.
                // With excludeSetId -1, no set matches either.
                bool excludeStart = set.Id == excludeSetId && excludeRole == MeasurementRole.Start;
                bool excludeEnd = set.Id == excludeSetId && excludeRole == MeasurementRole.End;
                if (!excludeStart && TryDistancePx(set.Start, pixel, out double ds) && ds < best)
                {
                    best = ds;
                    bestMp = set.Start;
                }
                if (set.End.HasValue && !excludeEnd && TryDistancePx(set.End.Value, pixel, out double de) && de < best)
                {
                    best = de;
                    bestMp = set.End.Value;
                }
            }
            if (double.IsPositiveInfinity(best) || best > radius) return false;
            snap = bestMp;
            return true;
        }

        /// <summary>
        /// 이동 모드(측정 모드 시 marker 드래그)용 marker 히트 판정.
        /// 드래그 중인 점 자신은 제외한다.
        /// </summary>
        private bool TryHitOtherMarker(Point pixel, int excludeSetId, MeasurementRole excludeRole, out MeasurePoint snap)
            => TryHitMarkerForSnap(pixel, excludeSetId, excludeRole, out snap);

        /// <summary>
        /// 측정 모드 hover 용. 이동 모드와 달리 exclude 없이 가까운 기존 측정 점 marker 중 가장 가까운 점을
        /// hover ghost 로 사용한다.
        /// </summary>
        private bool TryHitAnyMarker(Point pixel, out MeasurePoint snap)
            => TryHitMarkerForSnap(pixel, -1, null, out snap);

        private bool TryDistancePx(MeasurePoint mp, Point pixel, out double dist)
        {
            dist = double.PositiveInfinity;
            // Returns false when the signal has no series or its area is gone. Callers then treat
            // that marker as not hittable.
            if (!_seriesBySig.TryGetValue(mp.Sig, out Series? s) || s == null) return false;
            int areaIndex = _chart.ChartAreas.IndexOf(s.ChartArea);
            if (areaIndex < 0) return false;
            ChartArea area = _chart.ChartAreas[areaIndex];
            try
            {
                double px = area.AxisX.ValueToPixelPosition(mp.TimeMs);
                double py = area.AxisY.ValueToPixelPosition(mp.Y);
                double dx = px - pixel.X;
                double dy = py - pixel.Y;
                dist = Math.Sqrt(dx * dx + dy * dy);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// 측정 모드에서 이동 드래그 시, 드래그 중인 점의 신호에서 픽셀 X 에 해당하는 시간에
        /// 가장 가까운 데이터 점을 찾아 스냅한다.
        /// </summary>
        private bool TryFindDataPointAtPixelXForSig(int pixelX, int sig, out MeasurePoint snapped)
        {
            snapped = default;
            if (!_seriesBySig.TryGetValue(sig, out Series? s) || s == null) return false;
            int areaIndex = _chart.ChartAreas.IndexOf(s.ChartArea);
            if (areaIndex < 0) return false;
            ChartArea area = _chart.ChartAreas[areaIndex];
            double timeMs;
            // The pixel is converted through the signal's own area X axis, because stacked areas
            // may map pixels to time differently.
            try { timeMs = area.AxisX.PixelPositionToValue(pixelX); }
            catch { return false; }

            return TryFindNearestForTime(sig, timeMs, out snapped);
        }

        /// <summary>
        /// 시간에 가장 가까운 데이터 점을 반환한다.
        /// caller: 측정 모드 이동 드래그(픽셀 X), 목록 편집(시간 값).
        /// </summary>
        private bool TryFindNearestForTime(int sig, double timeMs, out MeasurePoint snapped)
        {
            // Scans every point of the signal linearly, not only the visible ones, so the result
            // can lie outside the current view. On equal distances the earlier point wins, and a
            // point with no Y value is stored with Y = 0.
            snapped = default;
            if (_chart == null || _chart.IsDisposed) return false;
            if (!_seriesBySig.TryGetValue(sig, out Series? s) || s == null || s.Points.Count == 0) return false;
            double dist = double.PositiveInfinity;
            double bestX = 0.0;
            double bestY = 0.0;
            for (int i = 0; i < s.Points.Count; i++)
            {
                DataPoint p = s.Points[i];
                if (p == null || p.IsEmpty) continue;
                double px = p.XValue;
                double d = Math.Abs(px - timeMs);
                if (d < dist)
                {
                    dist = d;
                    bestX = px;
                    bestY = p.YValues != null && p.YValues.Length > 0 ? p.YValues[0] : 0;
                }
            }
            // Infinity remains only when every point was null or empty.
            if (double.IsPositiveInfinity(dist)) return false;
            snapped = new MeasurePoint(sig, bestX, bestY);
            return true;
        }

        /// <summary>
        /// 측정 모드일 때 측정 셋의 marker 와 경과시간 라벨, hover ghost, 안내 가이드를 그린다.
        /// </summary>
        private void DrawMeasurementOverlay(Graphics g)
        {
            if (_chart == null || _chart.IsDisposed) return;
            if (!_measureMode) return;

            // All plot bounds come from the shared area named "X". Without it, nothing is drawn.
            int idx = _chart.ChartAreas.IndexOf("X");
            if (idx < 0) return;
            ChartArea area = _chart.ChartAreas[idx];
            // InnerPlotPosition is given in percent, so each bound is scaled by the client width
            // or height. These bounds set the length of every marker's vertical line and its
            // horizontal clipping.
            float plotLeft = _chart.ClientSize.Width * area.InnerPlotPosition.X / 100f;
            float plotRight = plotLeft + _chart.ClientSize.Width * area.InnerPlotPosition.Width / 100f;
            float plotTop = _chart.ClientSize.Height * area.InnerPlotPosition.Y / 100f;
            float plotBottom = plotTop + _chart.ClientSize.Height * area.InnerPlotPosition.Height / 100f;

            for (int i = 0; i < _session.Sets.Count; i++)
            {
                MeasurementSet set = _session.Sets[i];
                Color colorA = MeasurementColorPalette.Pick(set.ColorIndex);
                // 미완성 셋의 Start 는 깜빡임 꺼짐 상태에서 그리지 않는다.
                bool blinkHidden = !set.End.HasValue && _measureMode && !_blinkOn;
                if (!blinkHidden)
                {
                    DrawMarker(g, set.Start, colorA, plotLeft, plotRight, plotTop, plotBottom, highlight: !set.End.HasValue && _blinkOn);
                }

                if (set.End.HasValue)
                {
                    Color colorB = colorA;
                    DrawMarker(g, set.End.Value, colorB, plotLeft, plotRight, plotTop, plotBottom, highlight: false);
                    // The label number is the set's 1-based position in the list, not its Id, so
                    // the numbers shift after a set is removed.
                    DrawElapsedLabel(g, set, i + 1, colorA);
                }
            }

            if (_measureMode && _hoverSnap.HasValue)
            {
                // The ghost is drawn after the markers, so it appears on top of them.
                DrawHoverGhost(g, _hoverSnap.Value);
            }

            if (_measureMode)
            {
                DrawCenterGuide(g, plotLeft, plotRight, plotTop, plotBottom);
            }
        }

        /// <summary>
        /// 측정 모드 대기 안내 가이드. 시그널 영역 가운데 위에 짧은 안내 문구를 그린다.
        /// - AwaitingStart, 또는 Idle 이면서 점이 없을 때: 시작점 안내 깜빡
        /// - AwaitingEnd: 두 번째 점 안내 깜빡
        /// - Idle + 측정 셋 있음: Idle 안내 고정 표시
        /// </summary>
        private void DrawCenterGuide(Graphics g, float plotLeft, float plotRight, float plotTop, float plotBottom)
        {
            // 이미지 내보내기 경로에서는 가이드 문구가 PNG 에 구워지지 않도록 완전히 건너뛴다.
            if (_suppressCenterGuideForImage) return;

            MeasurementState state = _session.CurrentState;
            string? text = null;
            bool blink = false;

            // Awaiting either point, and Idle with no sets, show a blinking prompt. Idle with sets
            // shows a steady hint.
            switch (state)
            {
                case MeasurementState.AwaitingStart:
                    text = UiText.GraphMeasurement_Guide_AwaitingStart;
                    blink = true;
                    break;

                case MeasurementState.AwaitingEnd:
                    text = UiText.GraphMeasurement_Guide_AwaitingEnd;
                    blink = true;
                    break;

                case MeasurementState.Idle:
                    if (_session.Count == 0)
                    {
                        text = UiText.GraphMeasurement_Guide_AwaitingStart;
                        blink = true;
                    }
                    else
                    {
                        text = UiText.GraphMeasurement_Guide_Idle;
                        blink = false;
                    }
                    break;
            }

            if (string.IsNullOrEmpty(text)) return;
            // A blinking prompt is simply skipped during the off phase of the blink timer.
            if (blink && !_blinkOn) return;

            // A blinking prompt is more opaque (220) than the steady hint (170), and the base
            // colour follows the dark or light theme.
            int alpha = blink ? 220 : 170;
            Color baseColor = ThemeHub.Instance.Current == UiTheme.Dark
                ? Color.FromArgb(230, 230, 230)
                : Color.FromArgb(60, 60, 60);
            Color c = Color.FromArgb(alpha, baseColor);

            float cx = (plotLeft + plotRight) * 0.5f;
            // The margin is 4% of the plot height but never less than 12 pixels. For example, a
            // 500-pixel plot gives a 20-pixel margin and a 200-pixel plot gives 12.
            float topMargin = Math.Max(12f, (plotBottom - plotTop) * 0.04f);
            float cy = plotTop + topMargin;

            // The guide uses the chart font's family at 1.5 times its size, centred horizontally
            // on the plot.
            using (Font font = new Font(_chart.Font.FontFamily, _chart.Font.Size * 1.5f, FontStyle.Regular))
            using (SolidBrush brush = new SolidBrush(c))
            using (StringFormat sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near })
            {
                try { g.DrawString(text!, font, brush, cx, cy, sf); } catch { }
            }
        }

        /// <summary>
        /// Draws a dashed vertical line spanning the full plot height at the point's time, plus a
        /// filled dot at its value on its own signal's area.
        /// </summary>
        private void DrawMarker(Graphics g, MeasurePoint mp, Color baseColor, float plotLeft, float plotRight, float plotTop, float plotBottom, bool highlight)
        {
            if (!_seriesBySig.TryGetValue(mp.Sig, out Series? s) || s == null) return;
            int areaIndex = _chart.ChartAreas.IndexOf(s.ChartArea);
            if (areaIndex < 0) return;
            ChartArea area = _chart.ChartAreas[areaIndex];

            float px;
            float py;
            try
            {
                px = (float)area.AxisX.ValueToPixelPosition(mp.TimeMs);
                py = (float)area.AxisY.ValueToPixelPosition(mp.Y);
            }
            catch { return; }

            // A marker more than one pixel outside the plot horizontally is skipped entirely. The
            // vertical position is not clipped.
            if (px < plotLeft - 1f || px > plotRight + 1f) return;

            using (Pen vert = new Pen(baseColor, 1.2f) { DashStyle = DashStyle.Dash })
            {
                try { g.DrawLine(vert, px, plotTop, px, plotBottom); }
                catch { }
            }

            // The radius is 7 when highlighted and 5 otherwise, giving a dot 14 or 10 pixels wide
            // centred on the point.
            float r = highlight ? 7f : 5f;
            RectangleF dot = new RectangleF(px - r, py - r, r * 2f, r * 2f);
            using (SolidBrush fill = new SolidBrush(baseColor))
            using (Pen border = new Pen(highlight ? Color.Black : baseColor, highlight ? 2f : 1.2f))
            {
                try
                {
                    g.FillEllipse(fill, dot);
                    g.DrawEllipse(border, dot);
                }
                catch { }
            }
        }
    }
}
