/*
 * Draws a time chart with one hand-painted Y axis per unit, and runs the settings panel that picks
 * and orders the signals. A selection comes in through SetSelection or from the checked list
 * (ApplySelectionFromUi). Both paths store it in _sel, mark the unit map dirty, reset the session,
 * refilter the list and then raise SelectionChanged. SetWindowMs sets _windowMs, and
 * ApplyXAxisRangeToCurrentView uses that value to recentre the browse view. For each unit slot,
 * DrawYAxis reads the "U"+slot chart area and draws its line, ticks and labels, then
 * DrawUnitLabels writes the unit's signal names in their colours. The small structs carry the
 * Graphics, pens, brush and vertical plot band by ref between these painting helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using TalteVik.WinUI.Themes;
using ChartTickMarkStyle = System.Windows.Forms.DataVisualization.Charting.TickMarkStyle;

using TalteVik.Domain.ValueObjects;

namespace TalteVik.WinUI.Views
{
    public sealed partial class GraphPane : UserControl, IThemeAware
    {
        // ---------- Persistent alarm annotation (marker + time label) ----------
        private sealed class AlarmAnnoTag
        {
            public long TimeMs;
            public int LineCount;
            public bool HasExpectedY;
            public double ExpectedY;
            public string Key = "";
        }

        // Settings list item
        private sealed class Item
        {
            /// <summary>
            /// Signal index into _sigNames and _sigColors. The mouse and commit handlers read it
            /// back, so rows can be reordered without losing which signal each row stands for.
            /// </summary>
            public int Index;
            public string Text;
            /// <summary>
            /// CheckedListBox shows each row through ToString, so a null Text shows as an empty row
            /// instead of failing.
            /// </summary>
            public override string ToString() => Text ?? "";
        }

        // NumericUpDown variant that can validate/commit its edit text on demand.
        private sealed class NumericUpDownEx : NumericUpDown
        {
            /// <summary>
            /// Calls the protected ValidateEditText, which parses text typed into the box into
            /// Value. Callers can then read Value without waiting for focus to leave the control.
            /// </summary>
            public void CommitEditText()
            {
                // WinForms exposes this as protected; expose a safe, explicit helper for our UI.
                ValidateEditText();
            }
        }

        // Called by WinForm when layout changes (e.g., show/hide a meter table, show/hide setting panel).
        //  - reserveSpace: keep the plot-area X-start aligned even when tick labels are hidden.
        //  - drawAxis    : draw tick labels / tick marks for X axis.
        public void SetXAxisLayout(bool reserveSpace, bool drawAxis)
        {
            // The flags are stored before the chart is touched, so they keep their new values even
            // when the "X" area is missing or the updates below throw.
            _reserveXAxisSpace = reserveSpace;
            _drawXAxis = drawAxis;

            try
            {
                if (_chart.ChartAreas.IndexOf("X") >= 0)
                {
                    var ax = _chart.ChartAreas["X"].AxisX;
                    // The axis itself stays enabled even when drawAxis is false; only its labels
                    // and tick marks are hidden.
                    ax.Enabled = AxisEnabled.True;

                    ax.LabelStyle.Enabled = drawAxis;
                    ax.MajorTickMark.Enabled = drawAxis;
                    ax.MajorTickMark.TickMarkStyle = ChartTickMarkStyle.InsideArea;

                    // Themeable foreground (theme-driven assignments).
                    Color fg = ForeColor;
                    ax.LabelStyle.ForeColor = fg;
                    ax.LineColor = fg;
                    ax.MajorTickMark.LineColor = fg;

                    ax.IsMarksNextToAxis = true;
                    // With marks next to the axis, a Crossing of double.MinValue puts the X axis
                    // at the minimum of the crossing axis rather than at zero.
                    ax.Crossing = double.MinValue;
                }
            }
            catch { }

            // Also keep hidden primary X grids coherent if present.
            try
            {
                // The vertical grid lines of area U0 follow drawAxis, so they appear and disappear
                // together with the X tick labels.
                if (_chart.ChartAreas.IndexOf("U0") >= 0)
                    _chart.ChartAreas["U0"].AxisX.MajorGrid.Enabled = drawAxis;
            }
            catch { }

            // Relayout runs whether or not either try block above succeeded.
            Relayout();

            // Only render when at least one chart area exists.
            if (_chart.ChartAreas.Count > 0)
                _chart.Invalidate();
        }

        // Theme tokens for alarm annotation text chroma.
        private static readonly Color AlarmTextBackColor = Color.FromArgb(255, 255, 255, 0);

        public void SetSelection(IEnumerable<int> ordered)
        {
            // Keeps the caller's order and drops indices outside _sigNames, index 9 unless
            // _alarmSelectable is set, and signals that are not available. It then removes
            // duplicates, keeping the first one. Example: with 20 signals, all available, and
            // _alarmSelectable false, {3, 9, 3, 42} becomes {3}.
            _sel = (ordered ?? Enumerable.Empty<int>())
                .Where(i => i >= 0 && i < _sigNames.Length)
                .Where(i => _alarmSelectable || i != AlarmSigIndex)
                .Where(i => IsSigAvailable(i))
                .Distinct()
                .ToList();

            // The unit map is marked dirty and the session reset before the list is refiltered,
            // and listeners are notified last, so SelectionChanged handlers run after all state is
            // updated.
            MarkUnitMapDirty();
            ResetSession();
            ApplyAlarmSelectableFilterToSettingList();
            SelectionChanged?.Invoke();
        }

        /// <summary>
        /// Returns a copy, so callers cannot change _sel in place.
        /// </summary>
        public int[] GetSelection() => _sel.ToArray();

        // Window duration information exposed to the host.
        public int WindowMs => _windowMs;

        public void SetWindowMs(int windowMs)
        {
            // Clamps to the spinner's Minimum..Maximum. If reading those throws, only a floor of
            // 100 is applied. Example: with a spinner range of 100..60000, a request of 90000
            // becomes 60000.
            int clamped = windowMs;
            try
            {
                clamped = Math.Max((int)_nudWindow.Minimum, Math.Min((int)_nudWindow.Maximum, clamped));
            }
            catch { clamped = Math.Max(100, clamped); }

            _windowMs = clamped;
            _userWindowMs = clamped;

            // _uiUpdating is raised while the spinner is set, so handlers that check it ignore
            // this change made by code. The finally block clears it even if setting Value throws.
            _uiUpdating = true;
            try
            {
                if ((int)_nudWindow.Value != _windowMs) _nudWindow.Value = _windowMs;
            }
            catch { }
            finally { _uiUpdating = false; }
        }

        // Return an actual wrapped height for the setting-panel label.
        // Label.PreferredHeight may still reserve one line for MiddleLeft/AutoEllipsis labels.
        private static int MeasureWrappedLabelHeight(Label label, int width)
        {
            // Returns zero for a missing label or a width of zero or less; the caller then uses
            // that value as the label height.
            if (label == null || width <= 0) return 0;
            try
            {
                // WordBreak with an unbounded height measures the height the text needs at this
                // width. The result is never less than one font line, so an empty label still gets
                // a row.
                TextFormatFlags flags =
                    TextFormatFlags.WordBreak |
                    TextFormatFlags.NoPadding |
                    TextFormatFlags.TextBoxControl;
                var size = TextRenderer.MeasureText(label.Text ?? "", label.Font, new Size(width, int.MaxValue), flags);
                return Math.Max(label.Font.Height, size.Height);
            }
            catch
            {
                // If measuring throws, falls back to PreferredHeight, still at least one font
                // line.
                return Math.Max(label.Font.Height, label.PreferredHeight);
            }
        }

        private void LayoutSettingPanel()
        {
            if (IsDisposed) return;
            if (_setting == null || _setting.IsDisposed) return;

            // Clamped to 1 so a collapsed panel still gives positive sizes below.
            int W = Math.Max(1, _setting.ClientSize.Width);
            int H = Math.Max(1, _setting.ClientSize.Height);

            // ---------- 1) metrics ----------
            int margin = 8;
            int gap = 8;
            int minListH = 80;
            int minHelpW = 10;
            int minWindowLabelW = 10;
            int minGap = 8;

            // The help label, the list and the help width all share this width: the panel minus
            // both margins, and at least 10.
            int helpW = Math.Max(minHelpW, W - margin * 2);
            _lblHelp.MaximumSize = new Size(helpW, 0);
            int helpH = MeasureWrappedLabelHeight(_lblHelp, helpW);
            _lblHelp.SetBounds(margin, margin, helpW, helpH);

            int closeX = Math.Max(margin, (W - _btnClose.Width) / 2);
            // The Close button is centred horizontally and pinned to the bottom margin. The window
            // row is placed above it, and the list fills the space between the help label and that
            // row.
            int closeY = Math.Max(margin, H - margin - _btnClose.Height);
            _btnClose.Location = new Point(closeX, closeY);

            int rowH = Math.Max(_nudWindow.Height, _lblWindow.PreferredHeight);
            int rowTopMinByHelp = _lblHelp.Bottom + margin + minListH + gap;
            int rowTopMinByClose = _btnClose.Top - gap - rowH;
            // Takes the lower of two positions: just above Close, or low enough to leave minListH
            // for the list under the help label. Example: help bottom 60 gives 60+8+80+8 = 156;
            // Close top 300 with row height 24 gives 268; the row goes at 268.
            int rowY = Math.Max(rowTopMinByHelp, rowTopMinByClose);

            int nudX = Math.Max(margin, W - margin - _nudWindow.Width);
            _nudWindow.Location = new Point(nudX, rowY);

            // The label gets whatever width is left of the spinner, less minGap, and at least 10
            // px.
            int labelMaxW = Math.Max(minWindowLabelW, nudX - margin - minGap);
            _lblWindow.MaximumSize = new Size(labelMaxW, 0);
            int labelH = Math.Max(_lblWindow.PreferredHeight, _lblWindow.Font.Height);
            // Centres the label on the spinner. A label taller than the spinner is aligned with
            // the spinner's top instead.
            int labelY = rowY + Math.Max(0, (_nudWindow.Height - labelH) / 2);
            _lblWindow.SetBounds(margin, labelY, labelMaxW, labelH);

            int listY = _lblHelp.Bottom + gap;
            int listMaxH = _lblWindow.Top - gap - listY;
            // The list stretches down to a gap above the window label but never shrinks below
            // minListH. Example: listY 76 and label top 272 give 188.
            int listH = Math.Max(minListH, listMaxH);
            _clb.SetBounds(margin, listY, helpW, listH);
        }

        private void ApplyXAxisRangeToCurrentView()
        {
            if (IsDisposed) return;
            if (_chart == null || _chart.IsDisposed) return;
            if (_browse == null || _browse.Length == 0) return;

            // Show-all mode ignores _windowMs and shows the whole browse span, at least 1 ms wide.
            if (_showAllSamples)
            {
                long a0 = _browseMinMs;
                long b0 = _browseMaxMs;
                if (b0 <= a0) b0 = a0 + 1;

                // _browseUpdating is held while ShowWindow runs so code that checks it can tell
                // this range change came from here. The finally block clears it if ShowWindow
                // throws.
                _browseUpdating = true;
                try
                {
                    ShowWindow(_browse, a0, b0, null);
                }
                finally { _browseUpdating = false; }
                return;
            }

            if (!TryGetCurrentXRange(out double oldA, out double oldB))
            {
                // With no readable current range, the old view is taken as one window starting at
                // the earliest browse time.
                oldA = _browseMinMs;
                oldB = _browseMinMs + Math.Max(1, _windowMs);
            }

            long oldStart = (long)Math.Round(oldA);
            long oldEnd = (long)Math.Round(oldB);
            if (oldEnd <= oldStart) oldEnd = oldStart + 1;

            // Keeps the old centre and applies the new span, then shifts the window back inside
            // the browse bounds. Example: old view 1000..3000 and window 1000 give 1500..2500;
            // with a browse minimum of 1800 this becomes 1800..2800; with a browse maximum of 2600
            // as well, b is 2600 and a is max(1800, 1600) = 1800.
            long oldCenter = oldStart + (oldEnd - oldStart) / 2;
            long span = Math.Max(1, (long)_windowMs);
            long half = span / 2;
            long a = oldCenter - half;
            long b = a + span;

            if (a < _browseMinMs)
            {
                a = _browseMinMs;
                b = a + span;
            }
            if (b > _browseMaxMs)
            {
                b = _browseMaxMs;
                a = Math.Max(_browseMinMs, b - span);
            }
            // When the browse range is shorter than the window, both ends are clamped to the
            // bounds, and a zero-width result is widened to 1 ms.
            if (b <= a) b = a + 1;

            _browseUpdating = true;
            try
            {
                ShowWindow(_browse, a, b, null);
            }
            finally { _browseUpdating = false; }
        }

        // - Left click on the checkbox area selects the item only.
        // - Otherwise the item is focused and left-drag reorders.
        private void Clb_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicks are ignored while the list is being changed by code.
            if (_uiUpdating) return;
            // Hit-test first: on ultra-small DPI, the checkbox can be outside the item width.
            int idx = _clb.IndexFromPoint(e.Location);
            if (idx < 0)
            {
                _dragIndex = -1;
                return;
            }

            // Track the focused signal (used to pick Y-axis highlight color).
            try
            {
                // The clicked signal becomes _focusSig before the checkbox test, so a click in
                // either zone sets it.
                if (_clb.Items[idx] is Item clickedItem)
                    _focusSig = clickedItem.Index;
            }
            catch { }

            Rectangle ir = _clb.GetItemRectangle(idx);
            // The checkbox zone is measured from the item's left edge as the check-glyph width
            // plus 6, at least 16 px. A left click there only selects the row and disarms the
            // drag.
            int cbW = Math.Max(16, SystemInformation.MenuCheckSize.Width + 6);
            if (e.X <= (ir.Left + cbW) && e.Button == MouseButtons.Left) // click on checkbox glyph/padding
            {
                try
                {
                    _clb.ClearSelected();
                    _clb.SelectedIndex = idx;
                }
                catch { }
                _dragIndex = -1;
                return;
            }

            _clb.SelectedIndex = idx; // focus only; selection items are applied on commit events
            if (e.Button == MouseButtons.Left)
            {
                // Arming only records the row and the press point; MouseMove starts the real drag
                // once the pointer has moved 4 px.
                _dragIndex = idx; // arm drag
                _dragStart = e.Location;
            }
        }

        private void Clb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragIndex < 0) return;
            // Reads the live button state, so a drag left armed after the button was released is
            // dropped here.
            if ((Control.MouseButtons & MouseButtons.Left) == 0)
            {
                _dragIndex = -1;
                return;
            }

            // initiate drag only if moved a little
            if (Math.Abs(e.X - _dragStart.X) < 4 && Math.Abs(e.Y - _dragStart.Y) < 4) return;

            try
            {
                // The payload is the row index as a boxed int, which is why DragOver and DragDrop
                // accept only int data. DoDragDrop does not return until the drop finishes.
                _clb.DoDragDrop(_dragIndex, DragDropEffects.Move);
            }
            catch { /* ignore */ }
        }

        private void Clb_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data != null && e.Data.GetDataPresent(typeof(int))) e.Effect = DragDropEffects.Move;
            else e.Effect = DragDropEffects.None;
        }

        private void Clb_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data == null || !e.Data.GetDataPresent(typeof(int))) return;

            int from;
            {
                var raw = e.Data.GetData(typeof(int));
                if (raw is int v) from = v;
                else return;
            }
            if (from < 0 || from >= _clb.Items.Count) return;

            // e.X and e.Y are screen coordinates, so they are converted before hit-testing. A drop
            // outside any row targets the last row.
            var p = _clb.PointToClient(new Point(e.X, e.Y));
            int to = _clb.IndexFromPoint(p);
            if (to < 0) to = _clb.Items.Count - 1;
            if (to == from) return;

            _uiUpdating = true;
            try
            {
                _clb.BeginUpdate();
                var it = _clb.Items[from];
                // The check state is read before RemoveAt and set again after Insert, so moving a
                // row keeps its checkbox.
                bool chk = _clb.GetItemChecked(from);
                _clb.Items.RemoveAt(from);
                // After RemoveAt, rows below from shift up by one, so inserting at the original
                // target index puts a downward-moved row just below the drop target. Example:
                // A B C D E with from 1 and to 4 gives A C D E, then insert at 4 gives A C D E B.
                _clb.Items.Insert(to, it);
                _clb.SetItemChecked(to, chk);
                _clb.SelectedIndex = to;

                // Drag itself is a current-signal action, so promote destination to focus immediately.
                try
                {
                    if (_clb.Items[to] is Item movedItem)
                        _focusSig = movedItem.Index;
                }
                catch { }
            }
            finally
            {
                _clb.EndUpdate();
                _uiUpdating = false;
            }

            // apply order/check state on commit-time via BeginInvoke
            BeginInvoke(new Action(ApplySelectionFromUi));
        }

        // Drag is local preview; checked/order state is applied as one batch at commit time.
        private void ApplySelectionFromUi()
        {
            if (_uiUpdating) return;

            var ordered = new List<int>();
            // The selection follows the list's row order, so dragging rows changes the order of
            // _sel. Unchecked rows and unavailable signals are left out.
            for (int i = 0; i < _clb.Items.Count; i++)
            {
                if (_clb.GetItemChecked(i))
                {
                    if (_clb.Items[i] is Item it && IsSigAvailable(it.Index)) ordered.Add(it.Index);
                }
            }
            // Index 9 is removed unless _alarmSelectable is set, the same rule SetSelection
            // applies.
            if (!_alarmSelectable)
                ordered.RemoveAll(i => i == AlarmSigIndex);

            _sel = ordered;
            MarkUnitMapDirty();
            ResetSession();
            ApplyAlarmSelectableFilterToSettingList();
            SelectionChanged?.Invoke();
        }

        // Pad the axis range by 15% on each side and split it into ten intervals.
        internal static void ApplyPaddedAxisRange(Axis ax, (double min, double max) mm)
        {
            double lo = mm.min;
            double hi = mm.max;
            // Infinite bounds leave the axis unchanged. A flat or reversed range is widened by 1
            // on each side first. Example: 0..10 pads by 1.5 to -1.5..11.5 with an interval of
            // 1.3; 5..5 becomes 4..6, then 3.7..6.3 with an interval of 0.26.
            if (double.IsInfinity(lo) || double.IsInfinity(hi)) return;
            if (!(hi > lo)) { lo -= 1; hi += 1; }

            double span = hi - lo;
            if (span < 1e-9) span = 1;
            double pad = Math.Max(span * 0.15, 1e-6);
            lo -= pad;
            hi += pad;

            ax.Minimum = lo;
            ax.Maximum = hi;
            ax.Interval = Math.Max(1e-6, (hi - lo) / 10);
        }

        private RectangleF GetInnerPlotRect(ChartArea area, ref AxisPaintContext a)
        {
            // InnerPlotPosition is in percent of the area, and Position is in percent of the
            // chart; both are combined and scaled with the chart's client size.
            float w = _chart.ClientSize.Width;
            float h = _chart.ClientSize.Height;
            var pos = area.Position;
            var ip = area.InnerPlotPosition;
            return new RectangleF(
                w * (pos.X + pos.Width * ip.X / 100f) / 100f,
                h * (pos.Y + pos.Height * ip.Y / 100f) / 100f,
                w * (pos.Width * ip.Width / 100f) / 100f,
                h * (pos.Height * ip.Height / 100f) / 100f);
        }

        internal static float ClampToRange(float v, float lo, float hi) { if (v < lo) return lo; if (v > hi) return hi; return v; }

        // 小数点以下を最小必要桁まで自動抑止する
        internal static string FormatTickLabel(double v, double step)
        {
            // A step of at least 1000, or a value of at least 10000, prints as an integer. A step
            // of at least 1 prints up to two optional decimals. Smaller steps print fixed
            // decimals: one more than the step needs, capped at 4. Example: step 0.2 gives
            // ceil(0.699)+1 = 2, so 0.4 prints "0.40"; step 0.0001 gives 5, capped to 4. The
            // invariant culture always uses a dot as the decimal point.
            double a = Math.Abs(v);
            double s = Math.Abs(step);
            if (s >= 1000 || a >= 10000) return v.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            if (s >= 1) return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            int dp;
            try { dp = (int)Math.Ceiling(-Math.Log10(Math.Max(1e-12, s))); } catch { dp = 3; }
            dp = Math.Max(0, Math.Min(4, dp + 1));
            return v.ToString("F" + dp.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
        }

        private void DrawLineSafe(Pen pen, float x0, float y0, float x1, float y1, ref AxisPaintContext a)
        {
            // Non-finite coordinates are skipped and drawing errors are swallowed, so one bad tick
            // does not stop the rest of the axis from painting.
            if (float.IsNaN(x0) || float.IsNaN(y0) || float.IsNaN(x1) || float.IsNaN(y1)) return;
            if (float.IsInfinity(x0) || float.IsInfinity(y0) || float.IsInfinity(x1) || float.IsInfinity(y1)) return;

            try { a.g.DrawLine(pen, x0, y0, x1, y1); }
            catch { }
        }

        private List<(string txt, Color col)> GetUnitLabelSegments(int slot, ref AxisPaintContext a)
        {
            // Maps the slot to its unit through _unitOrder, then lists that unit's member signals
            // as name/colour pairs in member order. Returns null for an out-of-range slot, an
            // unknown or empty unit, or when no member index is valid.
            if (_unitOrder.Count == 0 || slot < 0 || slot >= _unitOrder.Count) return null;
            string unit = _unitOrder[slot];
            if (!_unitMembers.TryGetValue(unit, out var sigs) || sigs.Count == 0) return null;

            var segs = new List<(string txt, Color col)>(sigs.Count);
            foreach (var si in sigs)
            {
                if (si < 0 || si >= _sigNames.Length) continue;
                // A signal with no entry in _sigColors is drawn in the context's text colour.
                Color col = (si >= 0 && si < _sigColors.Length) ? _sigColors[si] : a.textColor;
                segs.Add((_sigNames[si], col));
            }
            return segs.Count == 0 ? null : segs;
        }

        internal static float GetAxisTitleOffset(int slot)
        {
            // Returns 40 px for every slot; the slot argument does not change the result.
            return 40f;
        }

        // Return pixel width for unit i.
        // - Common unit: use the same width for L/R (AxisStepPx)
        // - Unit tier >=4: less width without moving inter-axis pitch
        private float GetAxisColumnWidth(int slot, ref AxisPaintContext a)
        {
            // With fewer than four units on this side, every column is AxisStepPx wide; with four
            // or more, it narrows to the 40 px title offset.
            if (a.ownUnitCount < 4) return AxisStepPx;
            return GetAxisTitleOffset(slot);
        }

        // Draw the signal names of a unit as a rotated title beside the axis, each in its signal color.
        private void DrawUnitLabels(List<(string txt, Color col)> segs, float xLine, bool rightSide, int slot, ref AxisPaintContext a, ref PlotBandY e)
        {
            if (segs == null || segs.Count == 0) return;

            // Compute base X for axis title line.
            float s = rightSide ? (xLine + GetAxisTitleOffset(slot)) : (xLine - GetAxisColumnWidth(slot, ref a));
            s = ClampToRange(s, 10f, _chart.ClientSize.Width - 10f);

            // Vertical center aligned with info line (top=wire head, bottom=wire tail)
            float wy = (e.yTop + e.yBase) * 0.5f;

            // Each segment is measured once, and the sizes are used both to space the segments and
            // to size their background boxes.
            int n = segs.Count;
            SizeF[] szs = new SizeF[n];
            for (int i = 0; i < n; i++) szs[i] = a.g.MeasureString(segs[i].txt, _chart.Font);


            // Compute offsets: center the middle segment(s) on wy, then stack others symmetrically
            float[] offsets = new float[n];
            // Offsets are centre positions along the axis, with neighbouring texts 6 px apart.
            // Example: widths 20, 30, 40 give offsets -31, 0, 41; two widths 20 and 30 give -15.5
            // and +15.5.
            if (n == 1)
            {
                offsets[0] = 0f;
            }
            else if (n % 2 == 1)
            {
                int midIdx = n / 2;
                offsets[midIdx] = 0f;
                for (int i = midIdx - 1; i >= 0; i--)
                {
                    float spacing = (szs[i].Width * 0.5f) + 6f /*margin*/ + (szs[i + 1].Width * 0.5f);
                    offsets[i] = offsets[i + 1] - spacing;
                }
                for (int i = midIdx + 1; i < n; i++)
                {
                    float spacing = (szs[i - 1].Width * 0.5f) + 6f + (szs[i].Width * 0.5f);
                    offsets[i] = offsets[i - 1] + spacing;
                }
            }
            else
            {
                int midLeft = (n / 2) - 1;
                int midRight = n / 2;
                float half = ((szs[midLeft].Width * 0.5f) + 6f + (szs[midRight].Width * 0.5f)) * 0.5f;
                offsets[midLeft] = -half;
                offsets[midRight] = +half;
                for (int i = midLeft - 1; i >= 0; i--)
                {
                    float spacing = (szs[i].Width * 0.5f) + 6f + (szs[i + 1].Width * 0.5f);
                    offsets[i] = offsets[i + 1] - spacing;
                }
                for (int i = midRight + 1; i < n; i++)
                {
                    float spacing = (szs[i - 1].Width * 0.5f) + 6f + (szs[i].Width * 0.5f);
                    offsets[i] = offsets[i - 1] + spacing;
                }
            }

            // rotate in local coords along +Y (matching known-good mapping)
            var st = a.g.Save();
            try
            {
                a.g.TranslateTransform(s, wy);
                a.g.RotateTransform(rightSide ? 90f : -90f);

                using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    for (int i = 0; i < n; i++)
                    {
                        float y = offsets[i];
                        var seg = segs[i];
                        var sz = szs[i];
                        // A box in the chart's back colour, 2 px larger on each side, is filled
                        // first so the title covers axis or grid lines under it.
                        var rct = new RectangleF(y - (sz.Width * 0.5f) - 2f, -(sz.Height * 0.5f) - 2f, sz.Width + 4f, sz.Height + 4f);
                        using (var bk = new SolidBrush(_chart.BackColor)) a.g.FillRectangle(bk, rct);
                        using (var br = new SolidBrush(seg.col)) a.g.DrawString(seg.txt, _chart.Font, br, y, 0, sf);
                    }
                }
            }
            finally
            {
                a.g.Restore(st);
            }
        }

        // Draw one Y axis (line, ticks, tick labels) for unit slot, followed by its unit title.
        private void DrawYAxis(int slot, float xLine, bool rightSide, ref AxisPaintContext a, ref AxisPenSet b, ref ThickPenSet c, ref TextBrushSet d, ref PlotBandY e)
        {
            // Each unit slot has its own chart area named "U" plus the slot number; its Y axis
            // gives the value range and the pixel mapping used below.
            string areaName = "U" + slot.ToString();
            if (_chart.ChartAreas.IndexOf(areaName) < 0) return;
            var ax = _chart.ChartAreas[areaName].AxisY;
            double vMin = ax.Minimum, vMax = ax.Maximum;
            // A non-finite range falls back to -1..1, and a flat range is widened by 1 on each
            // side, so the pixel fallback below never divides by zero.
            if (double.IsNaN(vMin) || double.IsNaN(vMax) || double.IsInfinity(vMin) || double.IsInfinity(vMax)) { vMin = -1; vMax = 1; }
            if (!(vMax > vMin)) { vMin -= 1; vMax += 1; }

            double t0, step; int n;
            CalcNiceTicks(vMin, vMax, out t0, out step, out n);

            var pen = b.penAxis;
            // Keep the left-side thick line on slot=1 even when there are 2 axes on the left.
            if (a.ownUnitCount == 2 && slot == 1) pen = c.penAxisThick;
            float yTop = e.yTop, yBase = e.yBase;
            // Ticks point into the plot: rightward from a left axis, leftward from a right axis,
            // each tickLen long.
            float tickX0 = rightSide ? xLine - a.tickLen : xLine;
            float tickX1 = rightSide ? xLine : xLine + a.tickLen;
            DrawLineSafe(pen, xLine, yTop, xLine, yBase, ref a);

            using (var sfFar = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            using (var sfNear = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
            {
                for (int j = 0; j < n; j++)
                {
                    double v = t0 + step * j;
                    float y;
                    try { y = (float)ax.ValueToPixelPosition(v); }
                    catch { y = yBase - (float)((v - vMin) / (vMax - vMin)) * (yBase - yTop); }
                    // Ticks more than 1 px outside the plot band are skipped.
                    if (y < yTop - 1 || y > yBase + 1) continue;

                    DrawLineSafe(pen, tickX0, y, tickX1, y, ref a);
                    // The label's y is kept about half a font height inside the band, so labels at
                    // the top and bottom stay whole.
                    float yLabel = ClampToRange(y, yTop + a.fontH * 0.55f, yBase - a.fontH * 0.55f);
                    string lbl = FormatTickLabel(v, step);
                    float tx = rightSide ? (xLine + 4f) : (xLine - 4f);
                    StringFormat align = rightSide ? sfNear : sfFar;
                    // A label whose anchor would fall within 2 px of the chart edge is skipped;
                    // its tick mark has already been drawn.
                    if (!rightSide && tx < 2f) continue;
                    if (rightSide && tx > _chart.ClientSize.Width - 2) continue;
                    a.g.DrawString(lbl, _chart.Font, d.brText, tx, yLabel, align);
                }
            }

            List<(string txt, Color col)> segs = GetUnitLabelSegments(slot, ref a);
            // The unit title is drawn after the tick labels, so its background box covers any tick
            // label it overlaps.
            if (segs != null) DrawUnitLabels(segs, xLine, rightSide, slot, ref a, ref e);
        }


        private readonly struct LabelLayout
        {
            public readonly float PxA, PyA, PxB, PyB, LabelPx, LabelPy, DimY;

            public LabelLayout(float pxA, float pyA, float pxB, float pyB, float lpx, float lpy, float dimY)
            {
                PxA = pxA;
                PyA = pyA;
                PxB = pxB;
                PyB = pyB;
                LabelPx = lpx;
                LabelPy = lpy;
                DimY = dimY;
            }
        }

        // ===================== Range editor (sidebar) =====================
        private sealed class RangeRow
        {
            public Label LblTitle;
            public Label LblMin;
            public TextBox TbMin;
            public Label LblMax;
            public TextBox TbMax;
            public Button BtnApply;
            public Button BtnAuto;
            public string AreaName = "";
        }

        // Shared drawing state for the Y axis painting helpers.
        private struct AxisPaintContext
        {
            public Graphics g;
            public Color textColor;
            /// <summary>
            /// Number of units on this side. GetAxisColumnWidth narrows columns at 4 or more, and
            /// DrawYAxis uses the thick pen for slot 1 when it equals 2.
            /// </summary>
            public int ownUnitCount;
            public float tickLen;
            public float fontH;
        }

        private struct AxisPenSet
        {
            public Pen penAxis;
        }

        private struct ThickPenSet
        {
            public Pen penAxisThick;
        }

        private struct TextBrushSet
        {
            public SolidBrush brText;
        }

        private struct PlotBandY
        {
            /// <summary>
            /// Pixel bounds of the vertical plot band. Tick filtering and label clamping in
            /// DrawYAxis need yTop to be above yBase, since screen Y grows downward.
            /// </summary>
            public float yTop;
            public float yBase;
        }

        private struct PlotGapState
        {
            public bool HasLastPlot;
            public double LastPlotTimeMs;
        }

        public enum RangeDetailSide
        {
            Left = 0,
            Right = 1,
        }
    }
}
