/*
 * Manages browsing of recorded samples in the graph pane. A snapshot handed to SetBrowseSession
 * sets the browse time range (_browseMinMs to _browseMaxMs). Every later view change (wheel zoom,
 * exit from show-all, the initial view) goes through ApplyBrowseWindow. That method clamps the
 * requested window to the range, copies its width into _windowMs and the window spin box, then
 * draws through ShowWindow. The wheel handler and the context menu are wired lazily, once, on the
 * first non-empty session. EnterLiveMode ends a session by passing null, which resets measurement,
 * interaction and range-detail state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TalteVik.Domain.Logics.Graph;
using TalteVik.Domain.Logics.Graph.Measurement;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using WeifenLuo.WinFormsUI.Docking;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// グラフペイン（WinForms）。
    /// </summary>
    public sealed partial class GraphPane : UserControl, IThemeAware
    {
        /// <summary>
        /// Becomes true on the first EnsureBrowseUi call, so a repeated SetBrowseSession does not
        /// subscribe the wheel handler again and zoom several steps per notch.
        /// </summary>
        bool _browseUiWired;
        ToolStripMenuItem _miAlarmText;
        const int AlarmTextOffsetX = 3;
        const int AlarmTextOffsetY = 3;
        const int AlarmTextLineStep = 12;
        TriggerConfig _trigger = new();
        Action? _triggerChangedHandler;

        readonly Func<int> _getMaxUnitCountVisible;
        readonly Action _requestRelayout;

        string[] _sigNames;
        readonly Color[] _sigColors;
        readonly Func<int, long, double> _toDisplay;
        public const int DefaultWindowMs = 15000;
        bool _reserveXAxisSpace = false;
        bool _uiUpdating;
        const float AxisStepPx = 52;
        int _sigAvailMask = SignalAvailabilityMask.AllSignalsMask;
        bool _hideUnavailableSignals;
        bool _paneSwapEnabled;
        bool _paneSwapArmed;

        /// <summary>
        /// Snapshot of the browse session, or null when there is none. The range fields come from
        /// its first and last TimeMs, so the samples are expected in ascending time order.
        /// </summary>
        GraphSample10[]? _browse;
        long _browseMinMs;
        long _browseMaxMs;
        /// <summary>
        /// True only while ApplyBrowseWindow is inside its ShowWindow call.
        /// </summary>
        bool _browseUpdating;
        /// <summary>
        /// Set by BrowseShowAll and cleared by wheel zoom, BrowseExitShowAll or an empty session.
        /// The context menu uses it to decide which of the two show-all items is enabled.
        /// </summary>
        bool _showAllSamples;
        ContextMenuStrip _ctxBrowse;
        ToolStripMenuItem _miShowAll;
        ToolStripMenuItem _miExitShowAll;
        ToolStripMenuItem _miSaveImagePng;
        ToolStripMenuItem _miMeasureToggle;
        ToolStripMenuItem _miMeasureClear;

        double? _userXMin;
        double? _userXMax;

        const int InteractionDragThresholdPx = 4;
        bool _panActive;
        bool _panEngaged;
        Point _panStart;
        double _panStartXmin;
        double _panStartXmax;
        bool _zoomActive;
        bool _zoomEngaged;
        Point _zoomStart;
        Point _zoomCurrent;

        bool _measureMode;
        const int MeasureSnapRadiusPx = 14;          // 点一旦取る用（絶対閾値）
        const int MeasurementMarkerSnapRadiusPx = 28;

        /// <summary>
        /// Raised only around the chart's SaveImage call, so drawing code can tell that the render
        /// is going to a PNG file.
        /// </summary>
        bool _suppressCenterGuideForImage;
        MeasurePoint? _hoverSnap;
        System.Windows.Forms.Timer? _blinkTimer;
        bool _blinkOn;
        MeasurementRole _dragRole;
        bool _measureDragActive;
        bool _measureLabelDragActive;

        MeasurementListOverlay? _measureList;
        Panel? _rangeDetail;
        Panel? _rangeDetailFooterStrip;
        Button? _btnRangeDetailToggle;
        TableLayoutPanel? _tlpRange; // 計算結果の表
        Form? _rangeDetailForm;
        Form? _ownerTopForm;
        EventHandler? _ownerMovedHandler;
        FormClosedEventHandler? _ownerClosedHandler;
        RangeDetailSide _rangeDetailSide = RangeDetailSide.Right;
        bool _suspendRelayout;

        const int BlinkIntervalMs = 500;

        /// <summary>実行中に測定値表示を更新する間隔（ms）。点滅とは別。</summary>
        const int LiveAuxiliaryRefreshIntervalMs = 200;

        /// <summary>ライブ描画のWinFormsメッセージポンプ負荷を抑える上限。33ms≒30fps相当。</summary>
        const int LiveUiUpdateIntervalMs = 33;
        const int SeriesTrimMinBatchPoints = 256;

        /// <summary>取込期間詳細の「▲ / ▼」専用帯（境界線＋中央ボタン）の高さ。</summary>
        const int RangeDetailButtonHeight = 30;
        /// <summary>
        /// The strip is the 30 px button plus an 8 px margin, so 38 px in total.
        /// </summary>
        const int RangeDetailToggleStripHeight = RangeDetailButtonHeight + 8;

        /// <summary>アラーム信号の Signals インデックス。</summary>
        const int AlarmSigIndex = 9;
        Item? _alarmItemDetached;
        bool _alarmItemCheckedDetached;

        /// <summary>実行中タブのライブ表示状態を起動前と同じ初期状態へ戻す。</summary>
        public void EnterLiveMode()
        {
            // Passing null takes the empty-session branch, which drops the snapshot and switches
            // measure mode off before the live window is restored.
            SetBrowseSession(null);
            if (_windowMs != _userWindowMs)
            {
                _windowMs = _userWindowMs;
                // Marks the spin box write as programmatic. The finally block lowers the flag even
                // if the assignment throws.
                _uiUpdating = true;
                try
                {
                    // NumericUpDown.Value throws outside Minimum..Maximum, so the window is
                    // clamped first. For example, with a maximum of 60000 a window of 120000 is
                    // written as 60000.
                    var v = Math.Max((int)_nudWindow.Minimum, Math.Min((int)_nudWindow.Maximum, _windowMs));
                    if ((int)_nudWindow.Value != v) _nudWindow.Value = v;
                }
                catch
                {
                }
                finally
                {
                    _uiUpdating = false;
                }
            }
            ResetInteractionState();
            ClearMeasurementPoints();
            CloseRangeDetailPanel();
            _chart.Invalidate();
        }

        /// <summary>取込タブ：サンプルストア（スナップショット）を受け取り、全体と部分表示（範囲選択）を可能にする</summary>
        public void SetBrowseSession(IReadOnlyList<GraphSample10>? store)
        {
            // A null or empty store ends the session and resets every browse-related state. No
            // window is applied afterwards.
            if (store is null || store.Count == 0)
            {
                _browse = null;
                _showAllSamples = false;
                _browseMinMs = 0;
                _browseMaxMs = 0;
                ResetInteractionState();
                ClearMeasurementPoints();
                CloseRangeDetailPanel();
                SetMeasureMode(false);
                return;
            }

            // An array is kept as the same instance and any other list is copied. Either way,
            // later indexing works on a fixed array.
            _browse = store as GraphSample10[] ?? store.ToArray();
            if (_browse.Length == 0) return;

            _browseMinMs = _browse[0].TimeMs;
            _browseMaxMs = _browse[_browse.Length - 1].TimeMs;
            // With one sample, or equal first and last times, the range is widened to 1 ms so
            // spans and ratios derived from it are never zero.
            if (_browseMaxMs <= _browseMinMs) _browseMaxMs = _browseMinMs + 1;

            EnsureBrowseUi();
            EnsureBrowseContextMenu();
            ClearMeasurementPoints();

            // Starts from the current X axis of area "X", so a new session keeps the viewport the
            // user was already looking at.
            long xmin = 0;
            long xmax = 0;

            try
            {
                if (_chart.ChartAreas.IndexOf("X") >= 0)
                {
                    var ax = _chart.ChartAreas["X"].AxisX;
                    xmin = (long)Math.Round(ax.Minimum);
                    xmax = (long)Math.Round(ax.Maximum);
                }
            }
            catch
            {
            }

            // Used when area "X" is missing or its range is empty: show one window from the start
            // of the data. With data 1000..50000 and a 15000 ms window this gives 1000..16000.
            // With data 1000..5000 it gives xmax 5000 and xmin max(1000, -10000) = 1000.
            if (xmax <= xmin)
            {
                xmax = Math.Min(_browseMaxMs, _browseMinMs + Math.Max(100, _windowMs));
                xmin = Math.Max(_browseMinMs, xmax - _windowMs);
            }

            // ApplyBrowseWindow still clamps and shifts the requested window into the data range.
            ApplyBrowseWindow(xmin, xmax);
        }

        void EnsureBrowseUi()
        {
            if (_browseUiWired) return;
            _browseUiWired = true;

            try
            {
                _chart.MouseWheel += OnBrowseChartMouseWheel;
                EnsureChartInteractionWiring();
            }
            catch
            {
            }
        }

        /// <summary>
        /// In WinForms a control receives MouseWheel only while it has focus, so the chart is
        /// focused only when a session exists and it is not focused already.
        /// </summary>
        void TryFocusBrowseChart()
        {
            try
            {
                if (_browse == null || _browse.Length == 0) return;
                if (_chart.IsDisposed) return;
                if (_chart.Focused) return;
                _chart.Focus();
            }
            catch
            {
            }
        }

        void EnsureBrowseContextMenu()
        {
            // The menu is built once. Later sessions reuse the same items, and the Opening handler
            // refreshes their state.
            if (_ctxBrowse != null) return;

            _ctxBrowse = new ContextMenuStrip();
            _miShowAll = new ToolStripMenuItem(UiText.GraphPane_Browse_ShowAllSamples);
            _miExitShowAll = new ToolStripMenuItem(UiText.GraphPane_Browse_ExitShowAll);
            _miSaveImagePng = new ToolStripMenuItem(UiText.GraphPane_Context_SaveImagePng);
            _miMeasureToggle = new ToolStripMenuItem(UiText.GraphPane_Browse_Measure_Enable);
            _miMeasureClear = new ToolStripMenuItem(UiText.GraphPane_Browse_Measure_Clear);

            _miShowAll.Click += (_, __) => BrowseShowAll();
            _miExitShowAll.Click += (_, __) => BrowseExitShowAll();
            _miSaveImagePng.Click += (_, __) => SaveCurrentChartViewAsPng();
            _miMeasureToggle.Click += (_, __) => SetMeasureMode(!_measureMode);
            _miMeasureClear.Click += (_, __) => ClearMeasurementPoints();

            _ctxBrowse.Items.Add(_miShowAll);
            _ctxBrowse.Items.Add(_miExitShowAll);
            _ctxBrowse.Items.Add(new ToolStripSeparator());
            _ctxBrowse.Items.Add(_miMeasureToggle);
            _ctxBrowse.Items.Add(_miMeasureClear);
            _ctxBrowse.Items.Add(new ToolStripSeparator());
            _ctxBrowse.Items.Add(_miSaveImagePng);

            // Runs each time the menu opens, so enabled states and the measure-toggle text always
            // follow the current state rather than the state at build time.
            _ctxBrowse.Opening += (_, e) =>
            {
                // 閲覧データが無いときやパン操作中はメニューを開かない
                if (_browse == null || _browse.Length == 0 || _panEngaged)
                {
                    e.Cancel = true;
                    return;
                }

                if (_miShowAll != null)
                {
                    _miShowAll.Enabled = !_showAllSamples;
                }

                if (_miExitShowAll != null)
                {
                    _miExitShowAll.Enabled = _showAllSamples;
                }

                if (_miSaveImagePng != null)
                {
                    // SaveImage needs a positive size, so saving is disabled while the chart is
                    // collapsed.
                    _miSaveImagePng.Enabled = _chart.Width > 0 && _chart.Height > 0;
                }

                if (_miMeasureToggle != null)
                {
                    _miMeasureToggle.Text = _measureMode ? UiText.GraphPane_Browse_Measure_Disable : UiText.GraphPane_Browse_Measure_Enable;
                    _miMeasureToggle.Checked = _measureMode;
                }

                if (_miMeasureClear != null)
                {
                    _miMeasureClear.Enabled = MeasurementHasAnyPoint;
                }

                EnsureAlarmContextMenu();
            };

            try
            {
                // Assigning the strip to the chart makes a right-click on it open this menu.
                _chart.ContextMenuStrip = _ctxBrowse;
            }
            catch
            {
            }

            EnsureAlarmContextMenu();
        }

        void SaveCurrentChartViewAsPng()
        {
            if (_chart == null || _chart.IsDisposed) return;
            if (_chart.Width <= 0 || _chart.Height <= 0) return;

            using var dialog = new SaveFileDialog
            {
                Filter = UiText.GraphPane_SaveDialog_Filter_Png,
                DefaultExt = "png",
                AddExtension = true,
                FileName = BuildDefaultCaptureFileName()
            };

            var owner = FindForm();
            // Passing the owning form keeps the dialog modal over it. Cancel, or an empty name,
            // leaves without saving.
            if (dialog.ShowDialog(owner) != DialogResult.OK) return;
            if (string.IsNullOrWhiteSpace(dialog.FileName)) return;

            try
            {
                // The flag is reset in finally, so the on-screen chart gets its normal drawing
                // back even if saving throws. Invalidate then repaints the chart.
                _suppressCenterGuideForImage = true;
                try
                {
                    _chart.SaveImage(dialog.FileName, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
                }
                finally
                {
                    _suppressCenterGuideForImage = false;
                }
                _chart.Invalidate();
            }
            catch (Exception ex)
            {
                // A failed save only shows the exception message, and the pane stays usable.
                MessageBox.Show(owner, ex.Message, UiText.GraphPane_Context_SaveImagePng, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static string BuildDefaultCaptureFileName()
        {
            // The invariant culture keeps the yyyyMMdd_HHmmss digits and calendar independent of
            // the user's locale.
            var stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
            return stamp + ".png";
        }

        void BrowseShowAll()
        {
            if (_browse == null || _browse.Length == 0) return;
            _showAllSamples = true;
            // Stored Y ranges for each area are dropped before the full span is drawn.
            _userYRangeByArea.Clear();
            var xmin = _browseMinMs;
            var xmax = _browseMaxMs;
            if (xmax <= xmin) xmax = xmin + 1;
            // Calls ShowWindow directly rather than through ApplyBrowseWindow, so _windowMs and
            // the spin box keep the previous window width. BrowseExitShowAll later restores
            // exactly that width.
            ShowWindow(_browse, xmin, xmax, null);
        }

        void BrowseExitShowAll()
        {
            if (_browse == null || _browse.Length == 0) return;
            _showAllSamples = false;

            // These defaults are used when area "X" is missing: one window from time 0, which
            // ApplyBrowseWindow then shifts into the data.
            long xmin = 0;
            long xmax = _windowMs;

            try
            {
                if (_chart.ChartAreas.IndexOf("X") >= 0)
                {
                    var ax = _chart.ChartAreas["X"].AxisX;
                    var curMin = (long)Math.Round(ax.Minimum);
                    var curMax = (long)Math.Round(ax.Maximum);
                    // Re-centres the stored window on the middle of the current view. Showing
                    // 0..40000 with a 15000 ms window: the centre is 20000 and halfSpan is 7500,
                    // giving 12500..27500. A centre of 5000 over data from 0 gives xmin max(0,
                    // -2500) = 0 and xmax 15000.
                    var center = curMin + (curMax - curMin) / 2;
                    var halfSpan = Math.Max(1, _windowMs / 2);
                    xmin = Math.Max(_browseMinMs, center - halfSpan);
                    xmax = xmin + _windowMs;
                }
            }
            catch
            {
            }

            ApplyBrowseWindow(xmin, xmax);
        }

        void OnBrowseChartMouseWheel(object? sender, MouseEventArgs e)
        {
            if (e.Delta == 0) return;
            if (_browse == null || _browse.Length == 0) return;
            if (!TryGetCurrentXRange(out var currentMin, out var currentMax)) return;
            if (currentMax <= currentMin) return;

            // The anchor defaults to the middle of the view and is replaced by the cursor's X
            // position in axis units when that conversion gives a finite number.
            var anchorValue = (currentMin + currentMax) * 0.5;
            if (TryGetBrowseArea(out var area))
            {
                try
                {
                    var converted = area.AxisX.PixelPositionToValue(e.Location.X);
                    if (!double.IsNaN(converted) && !double.IsInfinity(converted))
                    {
                        anchorValue = converted;
                    }
                }
                catch
                {
                }
            }

            // The anchor is clamped to the data so zooming over an empty margin still pivots on
            // real samples.
            if (anchorValue < _browseMinMs) anchorValue = _browseMinMs;
            if (anchorValue > _browseMaxMs) anchorValue = _browseMaxMs;

            const double zoomInFactor = 0.8;
            const double zoomOutFactor = 1.25;
            // Each notch is one MouseWheelScrollDelta. Smaller high-resolution deltas still count
            // as one notch. A delta of +240 over a 120 step gives 2 notches, so the span is
            // multiplied by 0.8² = 0.64.
            var notches = Math.Max(1, Math.Abs(e.Delta) / SystemInformation.MouseWheelScrollDelta);
            var factor = Math.Pow(e.Delta > 0
                ? zoomInFactor
                : zoomOutFactor, notches);

            // The target span stays between 1 ms and the full data range, so zooming out stops at
            // show-all width.
            var currentSpan = currentMax - currentMin;
            var maxSpan = Math.Max(1, (double)(_browseMaxMs - _browseMinMs));
            var targetSpan = currentSpan * factor;
            if (targetSpan < 1) targetSpan = 1;
            if (targetSpan > maxSpan) targetSpan = maxSpan;

            // The anchor keeps its relative position on screen. With a view of 1000..11000 and the
            // cursor at 3500 the ratio is 0.25. One notch in gives a span of 8000, so the new view
            // is 3500 − 2000 = 1500 to 9500.
            var anchorRatio = (anchorValue - currentMin) / currentSpan;
            if (double.IsNaN(anchorRatio) || double.IsInfinity(anchorRatio)) anchorRatio = 0.5;
            if (anchorRatio < 0.0) anchorRatio = 0.0;
            if (anchorRatio > 1.0) anchorRatio = 1.0;

            var nextMin = anchorValue - targetSpan * anchorRatio;
            var nextMax = nextMin + targetSpan;

            // Any wheel zoom leaves show-all mode.
            _showAllSamples = false;
            ApplyBrowseWindow((long)Math.Round(nextMin), (long)Math.Round(nextMax));

            // Marking the wheel event handled keeps it from going on to parent controls as a
            // scroll.
            if (e is HandledMouseEventArgs h)
            {
                h.Handled = true;
            }
        }

        bool TryGetBrowseArea(out System.Windows.Forms.DataVisualization.Charting.ChartArea area)
        {
            // Assigns the out parameter so every early return compiles, but callers use area only
            // after a true result.
            area = null!;
            try
            {
                if (_chart == null || _chart.IsDisposed) return false;
                if (_chart.ChartAreas.IndexOf("X") < 0) return false;
                area = _chart.ChartAreas["X"];
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fits a requested window into the data range: first cap the width at the full range, then
        /// shift it inside without resizing. With data 0..50000, a request for 45000..60000 is
        /// shifted by 10000 to 35000..50000. Any request wider than 50000 becomes 0..50000.
        /// </summary>
        void ApplyBrowseWindow(long xmin, long xmax)
        {
            if (_browse == null || _browse.Length == 0) return;

            var maxWidth = Math.Max(1, _browseMaxMs - _browseMinMs);

            if (xmax <= xmin) xmax = xmin + 1;

            if (xmax - xmin > maxWidth)
            {
                xmin = _browseMinMs;
                xmax = _browseMaxMs;
            }

            if (xmin < _browseMinMs)
            {
                var shift = _browseMinMs - xmin;
                xmin += shift;
                xmax += shift;
            }

            if (xmax > _browseMaxMs)
            {
                var shift = xmax - _browseMaxMs;
                xmin -= shift;
                xmax -= shift;
            }

            // Clamping after the shifts keeps both edges inside the data even when the shift
            // overshoots.
            if (xmin < _browseMinMs) xmin = _browseMinMs;
            if (xmax > _browseMaxMs) xmax = _browseMaxMs;

            // Last guard for a window that collapsed to zero width. It keeps the window at least 1
            // ms and within the maximum.
            if (xmax <= xmin) xmax = xmin + 1;
            if (xmax > _browseMaxMs)
            {
                xmax = _browseMaxMs;
                xmin = Math.Max(_browseMinMs, xmax - 1);
            }

            // The window width is narrowed to int for _windowMs and the spin box, and kept between
            // 1 and int.MaxValue.
            _windowMs = (int)Math.Max(1, Math.Min((long)int.MaxValue, (xmax - xmin)));

            _uiUpdating = true;
            try
            {
                var v = Math.Max((int)_nudWindow.Minimum, Math.Min((int)_nudWindow.Maximum, _windowMs));
                if ((int)_nudWindow.Value != v) _nudWindow.Value = v;
            }
            catch
            {
            }
            finally
            {
                _uiUpdating = false;
            }

            // The flag is lowered in finally, so an exception in ShowWindow cannot leave it set.
            _browseUpdating = true;
            try
            {
                ShowWindow(_browse, xmin, xmax, null);
            }
            finally
            {
                _browseUpdating = false;
            }
        }

        /// <summary>
        /// Keeps the X axis enabled for scaling but draws nothing of it: no labels, ticks, grid or
        /// line. A Crossing of double.MinValue places it at the minimum of the crossing axis.
        /// </summary>
        static void SetupAxisX(System.Windows.Forms.DataVisualization.Charting.Axis ax)
        {
            ax.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            ax.IsLabelAutoFit = false;
            ax.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.None;

            ax.LabelStyle.Enabled = false;
            ax.MajorTickMark.Enabled = false;
            ax.MajorGrid.Enabled = false;
            ax.LineColor = Color.Transparent;
            ax.LineWidth = 0;
            ax.Title = "";

            ax.IsMarksNextToAxis = true;
            ax.Crossing = double.MinValue;
        }

        /// <summary>
        /// The Y axis stays enabled but invisible, and only its major grid can be shown, in the
        /// given color.
        /// </summary>
        static void SetupAxisYHidden(System.Windows.Forms.DataVisualization.Charting.Axis ax, bool showGrid, Color gridColor)
        {
            ax.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            ax.IsLabelAutoFit = false;
            ax.LabelAutoFitStyle = System.Windows.Forms.DataVisualization.Charting.LabelAutoFitStyles.None;

            ax.LineColor = Color.Transparent;
            ax.LineWidth = 0;
            ax.MajorTickMark.Enabled = false;

            ax.LabelStyle.Enabled = false;

            ax.MajorGrid.Enabled = showGrid;
            ax.MajorGrid.LineColor = gridColor;
            ax.MajorGrid.LineWidth = 1;

            ax.Title = "";
            ax.IsMarksNextToAxis = true;
        }

        /// <summary>
        /// Auto positioning is turned off on the target before the percentages are copied, so the
        /// chart does not recompute them. Areas laid over one another then stay aligned to the
        /// source.
        /// </summary>
        static void CopyLayout(
            System.Windows.Forms.DataVisualization.Charting.ChartArea from,
            System.Windows.Forms.DataVisualization.Charting.ChartArea to)
        {
            to.Position.Auto = false;
            to.Position.X = from.Position.X;
            to.Position.Y = from.Position.Y;
            to.Position.Width = from.Position.Width;
            to.Position.Height = from.Position.Height;

            to.InnerPlotPosition.Auto = false;
            to.InnerPlotPosition.X = from.InnerPlotPosition.X;
            to.InnerPlotPosition.Y = from.InnerPlotPosition.Y;
            to.InnerPlotPosition.Width = from.InnerPlotPosition.Width;
            to.InnerPlotPosition.Height = from.InnerPlotPosition.Height;
        }

        /// <summary>
        /// Builds an area that covers the whole chart, with its inner plot at 10,20 and size 80×62
        /// percent, and a transparent background and border.
        /// </summary>
        static System.Windows.Forms.DataVisualization.Charting.ChartArea NewAreaX(string name, int windowMs)
        {
            var a = new System.Windows.Forms.DataVisualization.Charting.ChartArea(name)
            {
                Position = new System.Windows.Forms.DataVisualization.Charting.ElementPosition(0, 0, 100, 100),
                InnerPlotPosition = new System.Windows.Forms.DataVisualization.Charting.ElementPosition(10, 20, 80, 62),
                BackColor = Color.Transparent
            };

            // The span is at least 100 ms and the interval is a tenth of it. A 15000 ms window
            // gives 0..15000 with an interval of 1500.
            var span = Math.Max(100, windowMs);
            a.AxisX.Minimum = 0;
            a.AxisX.Maximum = span;
            a.AxisX.Interval = Math.Max(1, span / 10.0);

            a.AxisY.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
            a.AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;

            a.AxisX.IsMarginVisible = false;
            a.AxisX.IsMarksNextToAxis = true;
            a.AxisX.Crossing = double.MinValue;

            a.BorderColor = Color.Transparent;
            a.BorderWidth = 0;
            return a;
        }
    }
}
