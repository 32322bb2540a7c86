/*
 * Builds one chart pane of recorded signals, with per-unit chart areas named "U0", "U1" and so on
 * and a timeline area named "X". Enabled trigger levels from a subscribed trigger configuration
 * become dotted strip lines on each unit's Y axis. Those lines are rebuilt when the configuration
 * changes or the theme switches. The theme pass recolors controls, series and grid lines first,
 * then rebuilds the overlays so they copy the new colors. After the "X" area paints, axis frames,
 * time ticks, measurement lines and the zoom rectangle are drawn on top. Mouse and key handlers
 * act only while browse data exists.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms.DataVisualization.Charting;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views;

/// <summary>
/// グラフ表示 1 ペイン分の UserControl。
/// </summary>
public sealed partial class GraphPane : UserControl, IThemeAware
{
    #region トリガ表示（画面メモリがある場合のみ）

    /// <summary>トリガ情報を登録する。画面メモリがある場合のみ。</summary>
    public void SetTriggerConfig(TalteVik.Domain.ValueObjects.TriggerConfig trigger)
    {
        try
        {
            // The old handler has to be removed through the stored reference before it is
            // replaced, because each call builds a new lambda and removing the new one would match
            // nothing; otherwise the previous config would keep refreshing this pane.
            if (_trigger != null && _triggerChangedHandler != null)
            {
                _trigger.Changed -= _triggerChangedHandler;
            }
        }
        catch
        {
        }

        _trigger = trigger;

        // Changed can still fire after the pane is disposed, so the handler checks IsDisposed
        // first and swallows redraw failures so the code raising the event is not affected.
        _triggerChangedHandler = () =>
        {
            if (IsDisposed) return;
            try { RefreshTriggerOverlays(); } catch { }
        };

        try
        {
            if (_trigger != null)
            {
                _trigger.Changed += _triggerChangedHandler;
            }
        }
        catch
        {
        }

        // Draws once right away so the new config, or its absence when null, shows without waiting
        // for a Changed event.
        RefreshTriggerOverlays();
    }

    /// <summary>トリガ表示（補助線）を再描画する。</summary>
    public void RefreshTriggerOverlays()
    {
        try
        {
            ApplyTriggerOverlays();
            // Invalidate schedules a repaint so the rebuilt strip lines become visible.
            _chart.Invalidate();
        }
        catch
        {
        }
    }

    /// <summary>トリガ表示（補助線）を反映する。</summary>
    private void ApplyTriggerOverlays()
    {
        try
        {
            // Lines on every unit area (names starting with "U") are cleared before any early
            // return, so disabling all triggers or emptying the selection removes stale lines
            // instead of leaving them.
            foreach (var ca in _chart.ChartAreas)
            {
                if (ca != null && ca.Name != null && ca.Name.StartsWith("U", StringComparison.OrdinalIgnoreCase))
                {
                    try { ca.AxisY.StripLines.Clear(); } catch { }
                }
            }

            if (_trigger == null) return;
            if (!_trigger.AnyEnabled) return;
            if (_sel == null || _sel.Count == 0) return;

            // After EnsureUnitMap, unit i in _unitOrder is drawn in area "U" plus i, so the area
            // name is rebuilt from the index and units without such an area are skipped.
            EnsureUnitMap();
            if (_unitOrder.Count == 0) return;

            for (int ui = 0; ui < _unitOrder.Count; ui++)
            {
                string chartAreaName = "U" + ui.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (_chart.ChartAreas.IndexOf(chartAreaName) < 0) continue;

                Axis axisY = _chart.ChartAreas[chartAreaName].AxisY;

                List<int> members;
                if (!_unitMembers.TryGetValue(_unitOrder[ui], out members) || members == null || members.Count == 0) continue;

                // Lines are drawn only when the unit has a finite, non-empty Y range; for example
                // 0 to 10 passes, while 5 to 5 or a NaN bound skips the whole unit.
                double min = axisY.Minimum;
                double max = axisY.Maximum;
                if (double.IsNaN(min) || double.IsNaN(max) || double.IsInfinity(min) || double.IsInfinity(max) || max <= min)
                {
                    continue;
                }

                for (int mi = 0; mi < members.Count; mi++)
                {
                    int sig = members[mi];
                    if (sig < 0 || sig >= _sigNames.Length) continue;

                    TriggerSetting ts = _trigger[sig];
                    if (ts == null) continue;
                    if (!ts.Enabled) continue;

                    // 使用不可信号の枠で Disabled な状態が混ざった場合でも、そもそも使用不可ならスキップする。
                    if (!_trigger.IsAvailable(sig)) continue;

                    double lv = ts.Level;
                    if (double.IsNaN(lv) || double.IsInfinity(lv)) continue;
                    // Y 表示範囲（Min/Max）を超えて引いてしまう為、範囲外は抑止する。
                    if (lv < min || lv > max) continue;

                    // Signals beyond the color table fall back to the pane's foreground color.
                    Color lineColor = (sig >= 0 && sig < _sigColors.Length) ? _sigColors[sig] : this.ForeColor;
                    // The level always uses a dot separator and at most three decimals, e.g.
                    // 1.23456 becomes "1.235" and 2.0 becomes "2", while the label format around
                    // it follows the current UI culture.
                    string lvText = lv.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                    string lbl = string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Language.UiText.GraphPane_Trigger_Label_Format,
                        lvText);

                    // With Interval 0 and StripWidth 0 the strip is a single line at
                    // IntervalOffset rather than a repeated band, so only its dotted 2 px border
                    // in the signal color shows.
                    StripLine sl = new StripLine
                    {
                        Interval = 0,
                        IntervalOffset = lv,
                        StripWidth = 0,
                        BorderColor = lineColor,
                        BorderWidth = 2,
                        BorderDashStyle = ChartDashStyle.Dot,
                        Text = lbl,
                        TextAlignment = StringAlignment.Near,
                        TextLineAlignment = StringAlignment.Near,
                        TextOrientation = TextOrientation.Horizontal,
                        ForeColor = lineColor
                    };

                    try { axisY.StripLines.Add(sl); } catch { }
                }
            }
        }
        catch
        {
        }
    }
    #endregion

    #region テーマ配色

    /// <summary>パレットの信号色を反映し、既存の系列色も更新する。</summary>
    private void ApplySignalColorsFromPalette(UiThemePalette p)
    {
        // A missing or empty palette leaves every signal color as it was.
        Color[] colors = p.GraphSignalColors;
        if (colors == null || colors.Length == 0) return;

        // Only the overlapping part is copied: with 8 signals and 6 palette colors, signals 6 and
        // 7 keep their previous colors and their series are not recolored.
        int count = Math.Min(_sigColors.Length, colors.Length);
        for (int i = 0; i < count; i++)
        {
            _sigColors[i] = colors[i];
        }

        // Series that already exist hold their own Color, so they are updated here; without this
        // only later-created series would show the new palette.
        foreach (KeyValuePair<int, Series> kv in _seriesBySig)
        {
            int sig = kv.Key;
            if (sig >= 0 && sig < count)
            {
                kv.Value.Color = _sigColors[sig];
            }
        }
    }

    public void ApplyThemeCore(UiThemePalette p)
    {
        // The pane uses the dark grid background in the dark theme and the child workspace color
        // in the light theme, while the chart uses the grid background of either theme.
        bool dark = ThemeHub.Instance.Current == UiTheme.Dark;
        Color back = dark ? p.Grid_DarkBack : p.ChildWorkspace;
        BackColor = back;
        ForeColor = p.All_Fore;
        _root.BackColor = back;
        _top.BackColor = back;
        _setting.BackColor = back;
        _lblActive.ForeColor = p.All_Fore;
        _lblHelp.ForeColor = p.All_Fore;
        _lblWindow.ForeColor = p.All_Fore;
        _btnSetting.ForeColor = p.All_Fore;
        _btnClose.ForeColor = p.All_Fore;
        _clb.ForeColor = p.All_Fore;
        _clb.BackColor = back;
        _nudWindow.ForeColor = p.All_Fore;
        _nudWindow.BackColor = back;

        _chart.BackColor = dark ? p.Grid_DarkBack : p.Grid_LightBack;
        // Signal colors are set before the trigger overlays are rebuilt below, because strip lines
        // copy colors from _sigColors when they are created.
        ApplySignalColorsFromPalette(p);
        ApplyGuideLineColorToChart();

        try
        {
            // The timeline area's labels, axis line and tick marks get the palette foreground
            // explicitly.
            if (_chart.ChartAreas.IndexOf("X") >= 0)
            {
                ChartArea caX = _chart.ChartAreas["X"];
                Axis ax = caX.AxisX;
                ax.LabelStyle.ForeColor = p.All_Fore;
                ax.LineColor = p.All_Fore;
                ax.MajorTickMark.LineColor = p.All_Fore;
            }
        }
        catch
        {
        }

        // テーマ切替直後は色（ForeColor）を確定値へ合わせる為、補助線への反映を再実施する。
        try { ApplyTriggerOverlays(); } catch { }

        // 現在の X 表示範囲でアラーム注釈を張り直す。
        try
        {
            // When no current X range can be read, the alarm annotations are left as they were.
            double baseXMin, baseXMax;
            if (TryGetCurrentXRange(out baseXMin, out baseXMax))
            {
                ReanchorAlarmAnnotations(baseXMin, baseXMax);
            }
        }
        catch
        {
        }

        ApplyThemeToRangeDetail(p);

        ThemeStylers.ApplyButtonStyle(this, ThemeHub.Instance);
        _chart.Invalidate();
    }

    /// <summary>範囲詳細パネルの配色を現在テーマに合わせる。</summary>
    private void ApplyThemeToRangeDetail(UiThemePalette p)
    {
        // Returns quietly when the range detail panel has not been created.
        if (_rangeDetail == null) return;
        bool dark = ThemeHub.Instance.Current == UiTheme.Dark;
        Color back = dark ? p.Grid_DarkBack : p.ChildWorkspace;
        try
        {
            _rangeDetail.BackColor = back;
            _rangeDetail.ForeColor = p.All_Fore;
            if (_rangeDetailFooterStrip != null)
            {
                _rangeDetailFooterStrip.BackColor = back;
                _rangeDetailFooterStrip.ForeColor = p.All_Fore;
            }
            if (_btnRangeDetailToggle != null)
            {
                _btnRangeDetailToggle.BackColor = back;
                _btnRangeDetailToggle.ForeColor = p.All_Fore;
            }
            if (_tlpRange != null)
            {
                _tlpRange.BackColor = back;
                // Only direct children of _tlpRange are recolored; text boxes get white rather
                // than the workspace color in the light theme, and labels stay transparent over
                // the panel.
                foreach (Control c in _tlpRange.Controls)
                {
                    TextBox tb = c as TextBox;
                    if (tb != null)
                    {
                        tb.BackColor = dark ? p.Grid_DarkBack : Color.White;
                        tb.ForeColor = p.All_Fore;
                        continue;
                    }
                    Label lb = c as Label;
                    if (lb != null)
                    {
                        lb.ForeColor = p.All_Fore;
                        lb.BackColor = Color.Transparent;
                        continue;
                    }
                    Button btn = c as Button;
                    if (btn != null)
                    {
                        btn.BackColor = back;
                        btn.ForeColor = p.All_Fore;
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>ChartArea の MajorGrid 線色。</summary>
    private Color GetGuideLineColor()
    {
        UiThemePalette p = ThemeHub.Instance.Palette;
        if (ThemeHub.Instance.Current == UiTheme.Dark)
        {
            // A palette line color with zero alpha would make the grid invisible, so the disabled
            // foreground color is used instead.
            return p.Grid_DarkLine.A == 0 ? p.Disabled_Fore : p.Grid_DarkLine;
        }
        return p.Grid_LightLine.A == 0 ? p.Disabled_Fore : p.Grid_LightLine;
    }

    private void ApplyGuideLineColorToChart()
    {
        if (_chart == null || _chart.IsDisposed) return;
        Color line = GetGuideLineColor();
        try
        {
            // Every area, including "X", gets the same grid color on both axes; a failure on one
            // axis is ignored so the remaining areas are still updated.
            foreach (ChartArea ca in _chart.ChartAreas)
            {
                if (ca != null)
                {
                    try { ca.AxisX.MajorGrid.LineColor = line; } catch { }
                    try { ca.AxisY.MajorGrid.LineColor = line; } catch { }
                }
            }
        }
        catch
        {
        }
    }

    #endregion

    #region タイムライン（X 軸の枠・目盛り描画）

    private void Chart_PostPaint(object sender, ChartPaintEventArgs e)
    {
        // The drawing below runs only for the post-paint of the "X" area, so frames and ticks are
        // drawn once per paint after that area is finished.
        if (_chart.ChartAreas.IndexOf("X") < 0) return;

        // 軸枠と目盛りは "X" ChartArea の描画後に最終段で描く。
        ChartArea xArea = e.ChartElement as ChartArea;
        if (xArea == null) return;
        if (!string.Equals(xArea.Name, "X", StringComparison.OrdinalIgnoreCase)) return;
        Graphics g = e.ChartGraphics.Graphics;
        if (g == null) return;

        // With four or more units the layout is two-sided, and unit 3 gets its axis on the left of
        // the plot instead of the right.
        int ownUnitCount = GetUnitCountForLayout();
        int unitCount = ownUnitCount;
        bool dualSideLayout = ownUnitCount >= 4;

        RectangleF rx = GetXAxisOuterPixelRectangle(xArea);

        float tickLen = 4f;
        float fontH = _chart.Font.GetHeight(g);
        Color frameColor = ForeColor;
        Color textColor = this.ForeColor;

        using (Pen penAxis = new Pen(frameColor, 2f))
        using (Pen penAxisThick = new Pen(frameColor, 3f))
        using (SolidBrush brText = new SolidBrush(textColor))
        {
            // The state is saved before ResetClip so drawing can go past the area's clip, and
            // restored afterwards so the chart's later drawing keeps its clipping.
            GraphicsState gsx = g.Save();
            try
            {
                g.ResetClip();
                // Lines are inset by half the pen width so the 2 px frame stays inside the
                // rectangle.
                float axisTopY = rx.Top + penAxis.Width * 0.5f;
                float axisBaseY = rx.Bottom - penAxis.Width * 0.5f;
                // The right frame moves one AxisStepPx further right for each unit past the
                // second; with 4 units it sits two steps right of the plot edge, clamped to the
                // last visible pixel column.
                float rightX = unitCount <= 2
                    ? rx.Right
                    : rx.Right + (AxisStepPx * (unitCount - 2));
                rightX = Math.Min(rightX, _chart.ClientSize.Width - 1f);
                // 4 ユニット以上は左側にも軸を置く。
                float leftXSym = dualSideLayout
                    ? Math.Max(2f, rx.Left - AxisStepPx)
                    : rx.Left;

                // 上端横線は左軸から右側へ描く。
                float topY = unitCount >= 3 ? rx.Right : rightX;
                DrawLine(penAxis, rx.Left, axisTopY, topY, axisTopY, g);
                DrawLine(penAxis, leftXSym, axisBaseY, rightX, axisBaseY, g);
                // With exactly two units the right edge uses the 3 px pen.
                DrawLine(unitCount == 2 ? penAxisThick : penAxis,
                         rightX, axisTopY, rightX, axisBaseY, g);

                // 下側：目盛り数字と項目名を描く。
                if (_drawXAxis)
                {
                    double xMin = xArea.AxisX.Minimum;
                    double xMax = xArea.AxisX.Maximum;
                    // An empty or reversed range is widened to one unit so the tick calculation
                    // and the fallback mapping never divide by zero.
                    if (!(xMax > xMin)) xMax = xMin + 1d;

                    double t0;
                    double step;
                    int tickCount;
                    CalcNiceTicks(xMin, xMax, out t0, out step, out tickCount);

                    StringFormat fw = new StringFormat();
                    fw.Alignment = StringAlignment.Center;
                    fw.LineAlignment = StringAlignment.Near;
                    try
                    {
                        for (int i = 0; i < tickCount; i++)
                        {
                            double v = t0 + step * i;
                            float px;
                            // If the axis cannot convert the value, the pixel is interpolated
                            // linearly; with xMin 0, xMax 1000, rx.Left 50 and width 400, a tick
                            // at 250 lands at 150.
                            try { px = (float)xArea.AxisX.ValueToPixelPosition(v); }
                            catch
                            {
                                px = rx.Left + (float)((v - xMin) / (xMax - xMin)) * rx.Width;
                            }

                            // 軸範囲外の目盛りは描かない
                            if (px < rx.Left - 1f || px > rx.Right + 1f) continue;

                            // Tick marks point 4 px up from the baseline and their labels are
                            // centered just below it.
                            DrawLine(penAxis, px, axisBaseY, px, axisBaseY - tickLen, g);
                            float txtY = axisBaseY + 2f;
                            g.DrawString(FormatTickX(v), _chart.Font, brText, px, txtY, fw);
                        }

                        string xTitle = Language.UiText.GraphPane_Axis_TimeMs;
                        // The axis title goes one text line below the tick labels but is pulled up
                        // so it never drops past the chart's bottom edge.
                        float labelY = axisBaseY + 2f + fontH + 6f;
                        float maxY = _chart.ClientSize.Height - fontH - 2f;
                        if (labelY > maxY) labelY = maxY;
                        g.DrawString(xTitle, _chart.Font, brText,
                            rx.Left + rx.Width / 2f, labelY, fw);
                    }
                    finally
                    {
                        if (fw != null) fw.Dispose();
                    }
                }

                // グラフ左枠
                DrawFrameLeft(0, rx.Left, false, g, penAxis, penAxisThick, brText, axisTopY, axisBaseY);
                // In the two-sided layout the frame for unit 3 is drawn at the extra left
                // position.
                if (dualSideLayout)
                {
                    DrawFrameLeft(3, leftXSym, false, g, penAxis, penAxisThick, brText, axisTopY, axisBaseY);
                }

                // グラフ右枠
                for (int u = 1; u < ownUnitCount; u++)
                {
                    if (dualSideLayout && u == 3) continue;
                    float frx = rx.Right + (AxisStepPx * (u - 1));
                    if (frx > _chart.ClientSize.Width - 8f) break;
                    DrawFrameLeft(u, frx, true, g, penAxis, penAxisThick, brText, axisTopY, axisBaseY);
                }

                // 測定線と範囲ズームの枠を重ねて描く。
                try { DrawMeasurementOverlay(g); } catch { }
                try { DrawRubberBand(g); } catch { }
            }
            finally
            {
                g.Restore(gsx);
            }
        }

        // Tick values are rounded to whole numbers with invariant formatting, e.g. 1234.6 becomes
        // "1235"; if the conversion throws, 0 is printed.
        string FormatTickX(double value)
        {
            long rounded;
            try { rounded = (long)Math.Round(value); }
            catch { rounded = 0L; }
            return rounded.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
    #endregion

    #region 使用可能信号

    /// <summary>使用可能信号のマスクと非表示設定を反映する。</summary>
    public void ConfigureSignalAvailability(int availableMask, bool hideUnavailableSignals)
    {
        // The mask is trimmed to the signal count, e.g. with 4 signals 0b110110 becomes 0b0110;
        // repeating the same mask and hide flag returns early, so no reset or event follows.
        int fullMask = BuildFullMask(_sigNames?.Length ?? 0);
        availableMask &= fullMask;
        if (_sigAvailMask == availableMask && _hideUnavailableSignals == hideUnavailableSignals) return;

        _sigAvailMask = availableMask;
        _hideUnavailableSignals = hideUnavailableSignals;

        // The selection is filtered only after the new mask is stored, since IsSigAvailable reads
        // _sigAvailMask.
        if (_sel != null && _sel.Count > 0)
        {
            _sel = _sel.Where(IsSigAvailable).ToList();
        }

        MarkUnitMapDirty();
        ResetSession();
        ApplyAlarmSelectableFilterToSettingList();
        // Raised last, after the unit map is marked dirty and the session reset, so listeners see
        // the filtered selection.
        SelectionChanged?.Invoke();
    }

    private static int BuildFullMask(int count)
    {
        // Returns the lowest count bits set, e.g. 5 gives 31 (binary 11111); 31 or more sets every
        // bit of the int, and 0 or less gives 0.
        if (count <= 0) return 0;
        if (count >= 31) return unchecked((int)0xFFFFFFFF);
        return (1 << count) - 1;
    }

    private bool IsSigAvailable(int sig)
    {
        // Indexes outside the signal name array count as unavailable whatever the mask holds.
        if (sig < 0) return false;
        int n = _sigNames?.Length ?? 0;
        if (sig >= n) return false;
        return (_sigAvailMask & (1 << sig)) != 0;
    }

    #endregion

    /// <summary>
    /// Raised after an availability change has filtered the selection.
    /// </summary>
    public event Action SelectionChanged;
    public event Action<GraphPane, GraphPane> PaneSwapRequested;

    #region ブラウズ表示中の操作可否

    /// <summary>
    /// ブラウズ表示のデータがある場合に true を返す。
    /// </summary>
    private bool BrowseInteractive { get { return _browse != null && _browse.Length > 0; } }

    #endregion

    #region マウス／キー操作

    /// <summary>
    /// グラフ操作のイベントハンドラを登録する（二重登録しない）。
    /// </summary>
    public void EnsureChartInteractionWiring()
    {
        // Removing each handler before adding it keeps exactly one subscription however often this
        // runs, since removing a handler that is not attached does nothing.
        if (_chart == null || _chart.IsDisposed) return;

        _chart.MouseDown -= OnInteractionMouseDown;
        _chart.MouseMove -= OnInteractionMouseMove;
        _chart.MouseUp -= OnInteractionMouseUp;
        _chart.MouseDoubleClick -= OnInteractionMouseDoubleClick;
        _chart.MouseLeave -= OnInteractionMouseLeave;
        _chart.PreviewKeyDown -= OnInteractionPreviewKeyDown;
        _chart.KeyDown -= OnInteractionKeyDown;

        _chart.MouseDown += OnInteractionMouseDown;
        _chart.MouseMove += OnInteractionMouseMove;
        _chart.MouseUp += OnInteractionMouseUp;
        _chart.MouseDoubleClick += OnInteractionMouseDoubleClick;
        _chart.MouseLeave += OnInteractionMouseLeave;
        _chart.PreviewKeyDown += OnInteractionPreviewKeyDown;
        _chart.KeyDown += OnInteractionKeyDown;
    }

    public void ResetInteractionState()
    {
        // Ends both zoom and pan drags, drops the per-area Y snapshot and ends any measurement
        // hover.
        _panActive = false;
        _panEngaged = false;
        _panStartYRangeByArea.Clear();
        _zoomActive = false;
        _zoomEngaged = false;
        HandleMeasurementMouseLeave();
    }

    private void OnInteractionMouseDown(object sender, MouseEventArgs e)
    {
        // Called before the browse check, so it runs on every click even when there is nothing to
        // interact with.
        TryFocusBrowseChart();
        if (!BrowseInteractive) return;

        // 左クリックが測定線の操作ならそちらを優先する。
        if (e.Button == MouseButtons.Left && HandleMeasurementMouseDown(e.Location)) return;
        // 左ボタン＝範囲ズームの開始。
        if (e.Button == MouseButtons.Left)
        {
            // The zoom is armed but not engaged; it becomes a visible rectangle only after the
            // mouse moves far enough.
            _zoomActive = true;
            _zoomEngaged = false;
            _zoomStart = e.Location;
            _zoomCurrent = e.Location;
            return;
        }
        // 右ボタン＝パンの開始。
        if (e.Button == MouseButtons.Right)
        {
            _panActive = true;
            _panEngaged = false;
            _panStart = e.Location;
            // Pan works from a snapshot of the starting X range and every unit area's Y range, so
            // each move is recomputed from the start point and rounding does not build up.
            TryGetCurrentXRange(out _panStartXmin, out _panStartXmax);
            _panStartYRangeByArea.Clear();
            foreach (ChartArea ca in _chart.ChartAreas)
            {
                if (ca == null) continue;
                if (string.Equals(ca.Name, "X", StringComparison.OrdinalIgnoreCase)) continue;
                try { _panStartYRangeByArea[ca.Name] = (ca.AxisY.Minimum, ca.AxisY.Maximum); } catch { }
            }
            return;
        }
    }

    private void OnInteractionMouseMove(object sender, MouseEventArgs e)
    {
        // Without browse data, any cursor left over from a drag or measurement is reset and
        // nothing else happens.
        if (!BrowseInteractive)
        {
            if (_chart.Cursor != Cursors.Default)
            {
                try { _chart.Cursor = Cursors.Default; } catch { }
            }
            return;
        }

        // 左ボタンドラッグ＝範囲ズーム。
        if (_zoomActive && (System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
        {
            // The live Control.MouseButtons state is checked rather than the event, so the drag
            // stops acting once the left button is no longer held; a move of 4 px in either
            // direction engages the zoom, smaller jitter stays a click.
            int dx = Math.Abs(e.X - _zoomStart.X);
            int dy = Math.Abs(e.Y - _zoomStart.Y);
            if (!_zoomEngaged)
            {
                if (dx >= InteractionDragThresholdPx || dy >= InteractionDragThresholdPx) _zoomEngaged = true;
            }
            if (_zoomEngaged)
            {
                _zoomCurrent = e.Location;
                _chart.Invalidate();
            }
            return;
        }

        // 右ボタンドラッグ＝パン。
        if (_panActive && (System.Windows.Forms.Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right)
        {
            // Offsets are signed and measured from the drag start, not from the previous move; the
            // same 4 px threshold applies, and the move cursor appears once panning engages.
            int dx = e.X - _panStart.X;
            int dy = e.Y - _panStart.Y;
            int adx = Math.Abs(dx);
            int ady = Math.Abs(dy);
            if (!_panEngaged)
            {
                if (adx >= InteractionDragThresholdPx || ady >= InteractionDragThresholdPx)
                {
                    _panEngaged = true;
                    try { _chart.Cursor = Cursors.SizeAll; } catch { }
                }
            }
            if (_panEngaged) ApplyPanFromDelta(dx, dy);
            return;
        }

        // 測定線の操作。
        HandleMeasurementMouseMove(e.Location);
        // Outside measure mode the cursor goes back to the default after measurement handling.
        if (!_measureMode && _chart.Cursor != Cursors.Default)
        {
            try { _chart.Cursor = Cursors.Default; } catch { }
        }
    }

    private void OnInteractionMouseUp(object sender, MouseEventArgs e)
    {
        if (_zoomActive && e.Button == MouseButtons.Left)
        {
            // The flags are cleared before zooming so the state is idle even if the zoom throws; a
            // click that never engaged applies no zoom, and the invalidate erases the rubber band.
            bool engaged = _zoomEngaged;
            _zoomActive = false;
            _zoomEngaged = false;
            if (engaged && BrowseInteractive)
            {
                ApplyRubberBandZoom(_zoomStart, _zoomCurrent);
            }
            _chart.Invalidate();
            HandleMeasurementMouseUp();
            return;
        }

        if (_panActive && e.Button == MouseButtons.Right)
        {
            bool engaged = _panEngaged;
            _panActive = false;
            if (engaged)
            {
                try { _chart.Cursor = _measureMode ? Cursors.Cross : Cursors.Default; } catch { }
                // Clearing _panEngaged is posted to the message queue, so anything handled during
                // this same mouse-up still sees that the right button ended a drag rather than a
                // click.
                BeginInvoke((Action)(() => { _panEngaged = false; }));
            }
            else
            {
                _panEngaged = false;
            }
            return;
        }

        if (e.Button == MouseButtons.Left)
        {
            HandleMeasurementMouseUp();
        }
    }

    private void OnInteractionMouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (!BrowseInteractive) return;
        if (e.Button != MouseButtons.Left) return;
        HandleMeasurementDoubleClick(e.Location);
    }

    private void OnInteractionMouseLeave(object sender, EventArgs e)
    {
        HandleMeasurementMouseLeave();
    }

    private void OnInteractionPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
        // Delete, Backspace and Ctrl+Z are marked as input keys so the chart's KeyDown receives
        // them.
        if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back ||
            (e.Control && e.KeyCode == Keys.Z))
        {
            e.IsInputKey = true;
        }
    }

    private void OnInteractionKeyDown(object sender, KeyEventArgs e)
    {
        if (!BrowseInteractive) return;
        if (!_measureMode) return;

        if ((e.Control && e.KeyCode == Keys.Z) ||
            e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
        {
            // The key is consumed only when a measurement set was actually removed; otherwise it
            // passes on to other handlers.
            if (RemoveLatestMeasurementSet())
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }
    }

    #endregion

    #region パン（右ボタンドラッグ）

    /// <summary>タイムライン "X" ChartArea を返す。ない場合は false。</summary>
    private bool TryGetXArea(out ChartArea area)
    {
        area = null;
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

    /// <summary>パン開始位置からのドラッグ量で X/Y 表示範囲を移動する。</summary>
    private void ApplyPanFromDelta(int dxPx, int dyPx)
    {
        ChartArea xArea;
        if (!TryGetXArea(out xArea)) return;

        double startMin = _panStartXmin;
        double startMax = _panStartXmax;
        // An empty starting range, for example when reading it failed at mouse-down, makes every
        // pan move a no-op.
        if (!(startMax > startMin)) return;

        double msPerPx;
        try
        {
            // Milliseconds per pixel comes from the plot width, the area's percentage of the
            // client width: a 1000 ms range in a 50% area of an 800 px chart gives 400 px and 2.5
            // ms per pixel.
            int plotWidth = Math.Max(1, (int)(_chart.ClientSize.Width * (xArea.Position.Width / 100d)));
            msPerPx = (startMax - startMin) / plotWidth;
        }
        catch
        {
            msPerPx = (startMax - startMin) / Math.Max(1, _chart.ClientSize.Width);
        }

        // Dragging right moves the window to earlier times; in that example dx 40 shifts by -100
        // ms, so 0..1000 becomes -100..900.
        double shiftMs = -dxPx * msPerPx;
        long newMin = (long)Math.Round(startMin + shiftMs);
        long newMax = (long)Math.Round(startMax + shiftMs);
        long span = newMax - newMin;

        // ブラウズ範囲内に収める（幅は維持）。
        if (newMin < _browseMinMs)
        {
            // Reaching either end of the browse range moves the window back inside while keeping
            // its span: with a browse start of 0, -100..900 becomes 0..1000.
            newMin = _browseMinMs;
            newMax = newMin + span;
        }
        if (newMax > _browseMaxMs)
        {
            newMax = _browseMaxMs;
            newMin = newMax - span;
        }
        // If the span is wider than the whole browse range both ends are clamped, and a collapsed
        // window gets a 1 ms minimum width.
        if (newMin < _browseMinMs) newMin = _browseMinMs;
        if (newMax > _browseMaxMs) newMax = _browseMaxMs;
        if (newMax <= newMin) newMax = newMin + 1L;

        foreach (KeyValuePair<string, (double, double)> kv in _panStartYRangeByArea)
        {
            int idx = _chart.ChartAreas.IndexOf(kv.Key);
            if (idx < 0) continue;

            ChartArea ca = _chart.ChartAreas[idx];
            double yMin = kv.Value.Item1;
            double yMax = kv.Value.Item2;
            // Areas whose starting Y range was empty are left unchanged.
            if (!(yMax > yMin)) continue;

            double valuePerPx;
            try
            {
                int plotHeight = Math.Max(1, (int)(_chart.ClientSize.Height * (ca.Position.Height / 100d)));
                valuePerPx = (yMax - yMin) / plotHeight;
            }
            catch
            {
                valuePerPx = (yMax - yMin) / Math.Max(1, _chart.ClientSize.Height);
            }

            // Screen Y grows downward, so dragging down adds dy times valuePerPx to both bounds;
            // range 0..100 over 200 px with dy 20 becomes 10..110, moving the data down with the
            // cursor.
            double shiftY = dyPx * valuePerPx;
            // The shifted range is stored per area name in _userYRangeByArea rather than set on
            // the axis here.
            _userYRangeByArea[ca.Name] = (yMin + shiftY, yMax + shiftY);
        }

        // Panning turns off show-all-samples before the new window is applied.
        _showAllSamples = false;
        ApplyBrowseWindow(newMin, newMax);
    }

    #endregion
}
