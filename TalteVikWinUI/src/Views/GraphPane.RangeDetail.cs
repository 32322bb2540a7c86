/*
 * Runs the popup in which the user sets exact minimum and maximum values for the chart's time axis
 * and for each value axis. The popup is a tool window that is created once, takes in the
 * _rangeDetail control, and is hidden rather than closed; it is disposed only when the owning
 * top-level form closes. Each open rebuilds one table row per axis (X first, then one per chart
 * area "U0", "U1", ...), sizes the window from the table's preferred size, and places it beside
 * the owner on the same monitor. Apply buttons check the typed text and either set a user X window
 * or store a per-area Y override in _userYRangeByArea; Auto buttons clear these again. Owner move,
 * resize and close events are tracked so the popup follows the main window and is torn down with
 * it.
 */
using Microsoft.Win32;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using WF = System.Windows.Forms.DataVisualization.Charting;
using AppText = TalteVik.Domain.Language.AppText;
namespace TalteVik.WinUI.Views
{
    public sealed partial class GraphPane : UserControl, IThemeAware
    {
        /// <summary>
        /// Open means the popup form exists and is currently shown; a hidden form still counts as
        /// closed, so row handlers and value refreshes do nothing while it is hidden.
        /// </summary>
        private bool RangeDetailIsOpen => (_rangeDetailForm != null && _rangeDetailForm.Visible);

        /// <summary>
        /// Invoked from the toggle button: the open state decides the action, so repeated clicks
        /// alternate between showing and hiding the same form instance.
        /// </summary>
        private void ToggleRangeDetailPanel()
        {
            if (RangeDetailIsOpen)
            {
                CloseRangeDetailPanel();
                return;
            }

            OpenRangeDetailPanel();
        }

        /// <summary>
        /// Creates the popup at most once; later calls return early because _rangeDetailForm is
        /// kept across hide and show. With no _rangeDetail control there is nothing to host, so no
        /// form is made.
        /// </summary>
        private void EnsurePopupForm()
        {
            if (_rangeDetail == null)
            {
                return;
            }

            if (_rangeDetailForm != null)
            {
                return;
            }

            // ポップアップ表紙の作成
            var form = new Form
            {
                Text = UiText.GraphPane_RangeDetail_Open,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false,
                MinimizeBox = false,
                MaximizeBox = false,
                AutoSize = false,
                MinimumSize = new Size(0, 0),
                Padding = new Padding(0)
            };
            // Assigned before the control is moved, so the form exists even if moving the control
            // fails in the guarded block below.
            _rangeDetailForm = form;

            // _rangeDetail ユーザーコントロールを表紙内に移動
            try
            {
                // A control can have only one parent, so it is detached from wherever it sits
                // before being filled into the popup.
                _rangeDetail.Parent?.Controls.Remove(_rangeDetail);
                _rangeDetail.Dock = DockStyle.Fill;
                _rangeDetailForm.Controls.Add(_rangeDetail);
            }
            catch
            {
                /* パス無視 */
            }

            // 閉じ・キャプションのボタンは抑止
            _rangeDetailForm.FormClosing += (_, e) =>
            {
                // Only a user close (caption X, Alt+F4) is turned into a hide, so the form and its
                // hosted control survive for the next open. Other close reasons, such as the owner
                // closing, go through normally.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    CloseRangeDetailPanel();
                }
            };

            // Themes the newly hosted control at once, so the first show already uses the current
            // palette.
            try
            {
                ApplyThemeToRangeDetail(ThemeHub.Instance.Palette);
            }
            catch
            {
                /* パス無視 */
            }
        }

        /// <summary>
        /// Ties the popup to the top-level form that currently holds this pane. Calling it again
        /// for the same form does nothing; if FindForm now returns a different form, the old
        /// handlers are removed first, so only one form ever drives the popup.
        /// </summary>
        private void EnsureOwnerSubscriptions()
        {
            // FindForm is null while the pane is not yet in a form; no handlers are attached then,
            // and positioning later returns early.
            var top = FindForm();
            if (top == null)
            {
                return;
            }

            if (_ownerTopForm == top)
            {
                return;
            }

            // 以前の親から外す
            DetachOwnerSubscriptions();

            _ownerTopForm = top;

            // Moving or resizing the owner moves the popup only while it is visible; a hidden
            // popup is placed again when it is next opened.
            _ownerMovedHandler = (_, __) =>
            {
                if (_rangeDetailForm != null && _rangeDetailForm.Visible)
                {
                    UpdateRangeDetailFormPosition();
                }
            };

            // When the owner closes, the popup is closed, disposed and forgotten, and the handlers
            // are removed. A later open then builds a new form through EnsurePopupForm.
            _ownerClosedHandler = (_, __) =>
            {
                try
                {
                    _rangeDetailForm?.Close();
                }
                catch
                {
                }

                try
                {
                    _rangeDetailForm?.Dispose();
                }
                catch
                {
                }

                _rangeDetailForm = null;

                DetachOwnerSubscriptions();
            };

            top.LocationChanged += _ownerMovedHandler;
            top.SizeChanged += _ownerMovedHandler;
            top.FormClosed += _ownerClosedHandler;
        }

        /// <summary>
        /// Removes exactly the stored delegates from the stored form and clears all three fields,
        /// so a later EnsureOwnerSubscriptions starts over cleanly.
        /// </summary>
        private void DetachOwnerSubscriptions()
        {
            if (_ownerTopForm == null)
            {
                return;
            }

            try
            {
                if (_ownerMovedHandler != null)
                {
                    _ownerTopForm.LocationChanged -= _ownerMovedHandler;
                    _ownerTopForm.SizeChanged -= _ownerMovedHandler;
                }

                if (_ownerClosedHandler != null)
                {
                    _ownerTopForm.FormClosed -= _ownerClosedHandler;
                }
            }
            catch
            {
            }

            _ownerMovedHandler = null;
            _ownerClosedHandler = null;
            _ownerTopForm = null;
        }

        /// <summary>
        /// The order matters: the form and owner must exist before rows are built, the rows must
        /// exist before the size is taken from the table, and the size must be known before the
        /// position is worked out, because left-side placement and clamping use the width.
        /// </summary>
        private void OpenRangeDetailPanel()
        {
            if (_rangeDetail == null)
            {
                return;
            }

            // ポップアップ表紙・親参照を整える
            EnsurePopupForm();
            EnsureOwnerSubscriptions();
            // EnsurePopupForm can leave the field null (for example when _rangeDetail is missing),
            // so this check stops the sizing and Show calls below.
            if (_rangeDetailForm == null)
            {
                return;
            }

            // 行を作り直し、サイズ・位置を決めてから表す（値は表示後に更新）
            BuildAllRows();

            ApplyRangeDetailFormSize();
            UpdateRangeDetailFormPosition();

            try
            {
                // Showing with an owner keeps the popup above the main window and minimizes it
                // with it. If that throws, an unowned Show is tried instead.
                _rangeDetailForm.Show(_ownerTopForm);
            }
            catch
            {
                try
                {
                    _rangeDetailForm.Show();
                } // フォールバック
                catch
                {
                }
            }
            // Values are filled in once visible, since the refresh skips a hidden popup.
            RefreshRangeDetailValues();

            // ボタン文言を「とじる」へ
            if (_btnRangeDetailToggle != null)
            {
                _btnRangeDetailToggle.Text = UiText.GraphPane_RangeDetail_Close;
            }

            // The width fits the wider of the open and close texts, so the change of label does
            // not resize the button.
            FitToggleButtonWidth();
        }

        /// <summary>
        /// Sizes the popup's client area to the table plus the control's padding and a small border
        /// allowance. Example: a preferred table size of 300×120 with 4 px padding on every side
        /// gives padX = padY = 8, and with slack 8 the client size becomes 316×136.
        /// </summary>
        private void ApplyRangeDetailFormSize()
        {
            if (_rangeDetailForm == null || _tlpRange == null || _rangeDetail == null)
            {
                return;
            }

            try
            {
                // Creating the handle first lets PerformLayout and GetPreferredSize measure real
                // child sizes.
                if (!_rangeDetailForm.IsHandleCreated)
                {
                    try
                    {
                        _rangeDetailForm.CreateControl();
                    }
                    catch
                    {
                        /* パス無視 */
                    }
                }

                _tlpRange.PerformLayout();

                // The size is taken from three sources in turn: GetPreferredSize, then
                // PreferredSize, then an estimate from the font. Each later source is used only if
                // the earlier one gave a zero or negative dimension.
                var preferred = _tlpRange.GetPreferredSize(Size.Empty);
                if (preferred.Width <= 0 || preferred.Height <= 0)
                {
                    preferred = _tlpRange.PreferredSize;
                }

                if (preferred.Width <= 0 || preferred.Height <= 0)
                {
                    preferred = ComputeFallbackTableSize();
                }

                int padX = _rangeDetail.Padding.Horizontal;
                int padY = _rangeDetail.Padding.Vertical;
                int slack = 8; // ボダー・影の分

                int w = preferred.Width + padX + slack;
                int h = preferred.Height + padY + slack;

                // The minimum size is reset to zero so that ClientSize can also shrink the form
                // when there are fewer rows than before.
                _rangeDetailForm.MinimumSize = new Size(0, 0);
                _rangeDetailForm.ClientSize = new Size(w, h);
            }
            catch
            {
            }
        }

        // 現在フォントから推定（行高 = 文字高 + 余白、Label/TextBox/Button のパディング込み）
        private Size ComputeFallbackTableSize()
        {
            // The width is the sum of estimates for the seven columns (title, min label, min box,
            // max label, max box, and two buttons). The height is one text line plus a margin,
            // times the row count, with at least one row. If measuring fails, a fixed 100×200 is
            // returned.
            try
            {
                var f = Font ?? SystemFonts.DefaultFont;
                var em = TextRenderer.MeasureText("M", f, Size.Empty, TextFormatFlags.NoPadding).Width;
                var h = TextRenderer.MeasureText("Ag", f, Size.Empty, TextFormatFlags.NoPadding).Height
                        + MeasureSnapRadiusPx;
                var labelW = em * MeasureSnapRadiusPx;
                var tbW = em * 3;
                var lblMinW = em * 8 + MeasureSnapRadiusPx;
                var lblMaxW = em * 4 + 22;
                var btnW = 36;
                var w = labelW + tbW + lblMinW + tbW + lblMaxW + lblMaxW + btnW;
                var rows = h * Math.Max(1, _rangeRows.Count);
                return new Size(w, rows);
            }
            catch
            {
                return new Size(100, 200);
            }
        }

        /// <summary>
        /// Only hides the form; the rows, typed values and stored overrides remain for the next
        /// open.
        /// </summary>
        private void CloseRangeDetailPanel()
        {
            if (_btnRangeDetailToggle != null)
            {
                _btnRangeDetailToggle.Text = UiText.GraphPane_RangeDetail_Open;
            }

            // Re-measures the button after its text changes.
            FitToggleButtonWidth();

            try
            {
                _rangeDetailForm?.Hide();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used when the set of axes may have changed: it rebuilds the rows and resizes the form,
        /// but leaves its position as it was. If the popup is hidden, this is skipped, and
        /// OpenRangeDetailPanel rebuilds the rows anyway.
        /// </summary>
        private void RebuildRangeDetailIfVisible()
        {
            if (!RangeDetailIsOpen)
            {
                return;
            }

            BuildAllRows();
            RefreshRangeDetailValues();
            ApplyRangeDetailFormSize();
        }

        private void UpdateRangeDetailFormPosition()
        {
            if (_rangeDetailForm == null)
            {
                return;
            }

            // Also re-attaches to the current top-level form, in case the pane has moved to
            // another window since the popup was opened.
            EnsureOwnerSubscriptions();
            if (_ownerTopForm == null)
            {
                return;
            }

            // 自前サイズ → PreferredSize → フォールバックの順に拾う
            int width = _rangeDetailForm.Size.Width;
            int height = _rangeDetailForm.Size.Height;
            // A width or height of 1 or less means the form has not been laid out yet, so its
            // PreferredSize is tried before any estimate.
            if (width <= 1)
            {
                try
                {
                    width = _rangeDetailForm.PreferredSize.Width;
                }
                catch
                {
                }
            }

            if (height <= 1)
            {
                try
                {
                    height = _rangeDetailForm.PreferredSize.Height;
                }
                catch
                {
                }
            }

            if (width <= 1 || height <= 1)
            {
                // フォールバック計算
                var f = Font ?? DefaultFont;
                var em = TextRenderer.MeasureText("M", f, Size.Empty, TextFormatFlags.NoPadding).Width;
                if (width <= 1)
                {
                    width = em * 50;
                }

                if (height <= 1)
                {
                    height = em * AlarmTextLineStep;
                } // 高さはだいたいのヒント
            }

            var parentBounds = _ownerTopForm.Bounds;
            int top;
            try
            {
                // The popup's top edge lines up with this pane's top edge on screen, not with the
                // owner's title bar. The owner's top is used only if converting to screen
                // coordinates fails.
                top = RectangleToScreen(ClientRectangle).Top;
            }
            catch
            {
                top = parentBounds.Top;
            }

            // The popup sits 4 px outside the owner's edge. Example: owner Left 100, Right 900,
            // width 320 gives x = 904 on the right side, or x = 100 − 320 − 4 = −224 on the left
            // side.
            int x = (_rangeDetailSide == RangeDetailSide.Right)
                ? (parentBounds.Right + 4)
                : (parentBounds.Left - width - 4);
            int y = top;

            // 表示モニター境界に収める
            try
            {
                // Keeps the popup inside the working area of the monitor showing the owner.
                // Example: x = 904, width 320 and wa.Right 1200 give 1224 > 1200, so x becomes
                // 880; x = −224 with wa.Left 0 becomes 0.
                var wa = Screen.FromControl(_ownerTopForm).WorkingArea;
                if (x < wa.Left)
                {
                    x = wa.Left;
                }

                if (x + width > wa.Right)
                {
                    x = wa.Right - width;
                }

                if (y < wa.Top)
                {
                    y = wa.Top;
                }

                if (y + height > wa.Bottom)
                {
                    y = wa.Bottom - height;
                }
            }
            catch
            {
            }

            // Bounds で最終決定
            try
            {
                // Location and size are set together in one Bounds assignment.
                _rangeDetailForm.Bounds = new Rectangle(x, y, width, height);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-applies localized texts to the toggle button, the popup caption and every row, for
        /// example after a language switch. Each row is guarded on its own, so one failing row does
        /// not stop the others.
        /// </summary>
        private void ApplyUiTextToRangeDetail()
        {
            // ボタン文言
            try
            {
                if (_btnRangeDetailToggle != null)
                {
                    _btnRangeDetailToggle.Text = RangeDetailIsOpen
                        ? UiText.GraphPane_RangeDetail_Close
                        : UiText.GraphPane_RangeDetail_Open;
                    FitToggleButtonWidth(); // とじる/ひらく で幅は変えない
                }

                if (_rangeDetailForm != null)
                {
                    // The caption always uses the "open" text, whatever state the toggle button
                    // shows.
                    _rangeDetailForm.Text = UiText.GraphPane_RangeDetail_Open;
                }
            }
            catch
            {
            }

            // 各行
            for (int i = 0; i < _rangeRows.Count; i++)
            {
                var r = _rangeRows[i];
                try
                {
                    r.LblMin.Text = UiText.GraphPane_RangeDetail_Min;
                    r.LblMax.Text = UiText.GraphPane_RangeDetail_Max;
                    r.BtnApply.Text = UiText.GraphPane_RangeDetail_Apply;
                    r.BtnAuto.Text = UiText.GraphPane_RangeDetail_Auto;

                    // Titles are found again from the area name: "X" gets the time-axis text, and
                    // "U" followed by a number gets the label for that unit slot. Other names keep
                    // their current title.
                    if (r.AreaName == "X")
                    {
                        r.LblTitle.Text = UiText.GraphPane_RangeDetail_X;
                    }
                    else if (r.AreaName.StartsWith("U", StringComparison.Ordinal) &&
                             int.TryParse(r.AreaName.AsSpan(1), out int slot))
                    {
                        r.LblTitle.Text = MakeYAxisLabel(slot);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disposes every existing row control and builds the table again from scratch, so the rows
        /// always match the chart areas that exist now.
        /// </summary>
        private void BuildAllRows()
        {
            if (_tlpRange == null)
            {
                return;
            }

            // 既存行を撤去・破棄
            foreach (var r in _rangeRows)
            {
                // Each remove and dispose is guarded separately, so one failure does not leave the
                // other controls of the row attached or undisposed.
                try
                {
                    _tlpRange.Controls.Remove(r.LblTitle);
                }
                catch
                {
                }

                try
                {
                    _tlpRange.Controls.Remove(r.LblMin);
                }
                catch
                {
                }

                try
                {
                    _tlpRange.Controls.Remove(r.TbMin);
                }
                catch
                {
                }

                try
                {
                    _tlpRange.Controls.Remove(r.LblMax);
                }
                catch
                {
                }

                try
                {
                    _tlpRange.Controls.Remove(r.TbMax);
                }
                catch
                {
                }

                try
                {
                    _tlpRange.Controls.Remove(r.BtnApply);
                }
                catch
                {
                }

                try
                {
                    _tlpRange.Controls.Remove(r.BtnAuto);
                }
                catch
                {
                }

                try
                {
                    r.LblTitle.Dispose();
                }
                catch
                {
                }

                try
                {
                    r.LblMin.Dispose();
                }
                catch
                {
                }

                try
                {
                    r.TbMin.Dispose();
                }
                catch
                {
                }

                try
                {
                    r.LblMax.Dispose();
                }
                catch
                {
                }

                try
                {
                    r.TbMax.Dispose();
                }
                catch
                {
                }

                try
                {
                    r.BtnApply.Dispose();
                }
                catch
                {
                }

                try
                {
                    r.BtnAuto.Dispose();
                }
                catch
                {
                }
            }

            _rangeRows.Clear();

            // Layout is suspended while all rows are added and resumed in finally, so the table
            // lays out once and is never left suspended.
            _tlpRange.SuspendLayout();
            try
            {
                _tlpRange.RowStyles.Clear();
                _tlpRange.RowCount = 0;

                // 1) X 行
                AddRow("X", UiText.GraphPane_RangeDetail_X);

                // 2) Y 行（単位順に行を作る）
                EnsureUnitMap();
                // Area names are "U" plus the position in _unitOrder. A unit with no matching
                // chart area gets no row, so row positions and unit slots may differ; the name
                // keeps the slot.
                for (int uIdx = 0; uIdx < _unitOrder.Count; uIdx++)
                {
                    var areaName = "U" + uIdx;
                    if (_chart.ChartAreas.IndexOf(areaName) < 0)
                    {
                        continue;
                    }

                    AddRow(areaName, MakeYAxisLabel(uIdx));
                }
            }
            finally
            {
                _tlpRange.ResumeLayout(true);
            }

            try
            {
                // New controls start unthemed, so the palette is applied again after every
                // rebuild.
                ApplyThemeToRangeDetail(ThemeHub.Instance.Palette);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses a label for a value axis: "Y" for a slot out of range, a localized text for the
        /// known units pulse, rpm and arms, otherwise the signal name of the first column in that
        /// unit, and finally the raw unit key.
        /// </summary>
        private string MakeYAxisLabel(int slot)
        {
            if (slot < 0 || slot >= _unitOrder.Count)
            {
                return "Y";
            }

            var unit = _unitOrder[slot];

            // 既定ラベル
            var fallback = unit switch
            {
                "pulse" => UiText.GraphPane_RangeDetail_Y_Pulse,
                "rpm" => UiText.GraphPane_RangeDetail_Y_Rpm,
                "arms" => UiText.GraphPane_RangeDetail_Y_Arms,
                _ => null,
            };
            if (fallback != null)
            {
                return fallback;
            }

            // 単位不明時はシリーズ名から
            if (_unitMembers.TryGetValue(unit, out var cols) && cols.Count > 0 &&
                cols[0] >= 0 && cols[0] < _sigNames.Length)
            {
                return _sigNames[cols[0]];
            }

            return unit;
        }

        /// <summary>
        /// Adds one row of seven cells in columns 0 to 6 at the next row index. The Apply and Auto
        /// handlers capture this exact row object, so each button acts only on its own row, even
        /// after other rows change.
        /// </summary>
        private void AddRow(string areaName, string title)
        {
            if (_tlpRange == null)
            {
                return;
            }

            var row = new RangeRow { AreaName = areaName };

            // タイトル
            row.LblTitle = MakeRowLabel(title, 0, AlarmTextLineStep);

            // 最小ラベル
            row.LblMin = MakeRowLabel(UiText.GraphPane_RangeDetail_Min, 4, 4);

            // 最小テキストボックス
            row.TbMin = MakeRowTextBox();

            // 最大ラベル
            row.LblMax = MakeRowLabel(UiText.GraphPane_RangeDetail_Max, 4, 4);

            // 最大テキストボックス
            row.TbMax = MakeRowTextBox();

            // 適用ボタン
            row.BtnApply = MakeRowButton(UiText.GraphPane_RangeDetail_Apply);
            row.BtnApply.Click += (_, __) => ApplyRow(row);

            // 自動ボタン
            row.BtnAuto = MakeRowButton(UiText.GraphPane_RangeDetail_Auto);
            row.BtnAuto.Click += (_, __) => ResetRowAuto(row);

            // 行を積む（行高は SizeType.AutoSize）
            int rowIndex = _tlpRange.RowCount;
            _tlpRange.RowCount = rowIndex + 1;
            // Each row gets an AutoSize style, so its height follows its tallest cell, and the
            // table's preferred height, used for sizing the form, grows with the row count.
            _tlpRange.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            _tlpRange.Controls.Add(row.LblTitle, 0, rowIndex);
            _tlpRange.Controls.Add(row.LblMin, 1, rowIndex);
            _tlpRange.Controls.Add(row.TbMin, 2, rowIndex);
            _tlpRange.Controls.Add(row.LblMax, 3, rowIndex);
            _tlpRange.Controls.Add(row.TbMax, 4, rowIndex);
            _tlpRange.Controls.Add(row.BtnApply, 5, rowIndex);
            _tlpRange.Controls.Add(row.BtnAuto, 6, rowIndex);

            _rangeRows.Add(row);
        }

        /// <summary>
        /// The 6 px top padding moves the label text down to line up with the text boxes and
        /// buttons beside it.
        /// </summary>
        private static Label MakeRowLabel(string text, int leftPad, int rightPad) =>
            new()
            {
                Text = text,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Padding = new Padding(leftPad, 6, rightPad, 0),
                Margin = new Padding(0),
                BackColor = Color.Transparent
            };

        private TextBox MakeRowTextBox()
        {
            // 数値 10 桁程度が収まる幅（ms 値桁を想定。ダイアログフォントに追従）
            var f = Font ?? DefaultFont;
            // The width is the measured width of ten digits in the pane's font plus
            // MeasureSnapRadiusPx, so it scales with the font.
            int w = TextRenderer
                        .MeasureText("0123456789", f, Size.Empty, TextFormatFlags.NoPadding).Width
                    + MeasureSnapRadiusPx;
            return new TextBox
            {
                Width = w,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 4, 6, 4)
            };
        }

        private Button MakeRowButton(string text)
        {
            var f = Font ?? DefaultFont;
            int textWidth = TextRenderer.MeasureText(text, f, Size.Empty, TextFormatFlags.NoPadding).Width;
            // Example: a text 45 px wide gives a 67 px button; a text 30 px wide gives 52, which
            // is raised to the 60 px minimum.
            int btnW = Math.Max(60, textWidth + 22); // 文言ごとの自動幅（最小 60px）
            return new Button
            {
                Text = text,
                AutoSize = false,
                Margin = new Padding(0, 3, 6, 3),
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Tag = "role:cmd-send theme:border=always",
                TextAlign = ContentAlignment.MiddleCenter,
                Size = new Size(btnW, RangeDetailButtonHeight),
                MinimumSize = new Size(btnW, RangeDetailButtonHeight),
                MaximumSize = new Size(btnW, RangeDetailButtonHeight)
            };
        }

        private void FitToggleButtonWidth()
        {
            if (_btnRangeDetailToggle == null)
            {
                return;
            }

            try
            {
                var f = _btnRangeDetailToggle.Font ?? DefaultFont;
                int w1 = TextRenderer.MeasureText(
                    UiText.GraphPane_RangeDetail_Open ?? "", f, Size.Empty,
                    TextFormatFlags.NoPadding).Width;
                int w2 = TextRenderer.MeasureText(
                    UiText.GraphPane_RangeDetail_Close ?? "", f, Size.Empty,
                    TextFormatFlags.NoPadding).Width;
                // Example: open text 50 px and close text 64 px give max(80, 64 +
                // MeasurementMarkerSnapRadiusPx). A missing text counts as empty, so the width
                // never drops below 80.
                int w = Math.Max(80, Math.Max(w1, w2) + MeasurementMarkerSnapRadiusPx);
                _btnRangeDetailToggle.Size = new Size(w, RangeDetailButtonHeight);
            }
            catch
            {
                /* パス無視 */
            }
        }

        // 現在値を TextBox に反映（フォーカス中の入力欄は上書きしない）
        private void RefreshRangeDetailValues()
        {
            // Does nothing while the popup is hidden; callers can call this freely on every chart
            // update.
            if (!RangeDetailIsOpen)
            {
                return;
            }

            if (_chart == null || _chart.IsDisposed)
            {
                return;
            }

            var inv = CultureInfo.InvariantCulture;
            for (int i = 0; i < _rangeRows.Count; i++)
            {
                var r = _rangeRows[i];
                if (r.AreaName == "X")
                {
                    // The X values are rounded to whole numbers, e.g. 1234.6 becomes "1235", which
                    // matches the integer-only parsing in ApplyRow.
                    if (TryGetCurrentXRange(out var xmin, out var xmax))
                    {
                        // A box the user is typing in is left alone, so live updates do not
                        // overwrite text being entered.
                        if (!r.TbMin.Focused)
                            r.TbMin.Text = ((long)Math.Round(xmin)).ToString(inv);
                        if (!r.TbMax.Focused)
                            r.TbMax.Text = ((long)Math.Round(xmax)).ToString(inv);
                    }
                }
                else
                {
                    int idx = _chart.ChartAreas.IndexOf(r.AreaName);
                    if (idx >= 0)
                    {
                        var ax = _chart.ChartAreas[idx].AxisY;
                        try
                        {
                            if (!r.TbMin.Focused)
                                r.TbMin.Text = ax.Minimum.ToString("0.###", inv);
                            if (!r.TbMax.Focused)
                                r.TbMax.Text = ax.Maximum.ToString("0.###", inv);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks and applies one row. X needs two integers with min &lt; max, which become the
        /// user time window. Y needs two finite numbers with min &lt; max, which are stored as the
        /// area's override and then applied. Any error shows a warning and changes nothing.
        /// </summary>
        private void ApplyRow(RangeRow r)
        {
            if (r == null)
            {
                return;
            }

            if (!RangeDetailIsOpen)
            {
                return;
            }

            if (r.AreaName == "X")
            {
                // X accepts only integers in the invariant culture: "1.5" or "1,000" fail and
                // bring up the parse-failed message.
                if (!long.TryParse(r.TbMin.Text, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var from) ||
                    !long.TryParse(r.TbMax.Text, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out var to))
                {
                    ShowRangeError(UiText.GraphPane_RangeDetail_Err_ParseFailed);
                    return;
                }

                // Equal values are rejected as well, so the window is always at least 1 wide.
                if (to <= from)
                {
                    ShowRangeError(UiText.GraphPane_RangeDetail_Err_MinNotLessThanMax);
                    return;
                }

                ApplyUserXRange(from, to);
            }
            else
            {
                // Y text may use either invariant or current-culture notation; NaN and infinity
                // are rejected even when parsing succeeds.
                if (!TryParseDouble(r.TbMin.Text, out var vmin) ||
                    !TryParseDouble(r.TbMax.Text, out var vmax) ||
                    double.IsNaN(vmin) || double.IsNaN(vmax) ||
                    double.IsInfinity(vmin) || double.IsInfinity(vmax))
                {
                    ShowRangeError(UiText.GraphPane_RangeDetail_Err_ParseFailed);
                    return;
                }

                if (vmax <= vmin)
                {
                    ShowRangeError(UiText.GraphPane_RangeDetail_Err_MinNotLessThanMax);
                    return;
                }

                // The override is stored before applying, because ApplyUserYRange reads it back
                // from the dictionary instead of taking the values as arguments.
                _userYRangeByArea[r.AreaName] = (vmin, vmax);
                ApplyUserYRange(r.AreaName);
            }
        }

        /// <summary>
        /// Puts one axis back on automatic scaling: X by clearing the user window, Y by removing
        /// its override. For Y, a row with no stored override does nothing, not even a refresh.
        /// </summary>
        private void ResetRowAuto(RangeRow r)
        {
            if (r == null)
            {
                return;
            }

            if (!RangeDetailIsOpen)
            {
                return;
            }

            if (r.AreaName == "X")
            {
                ApplyUserXRange(null, null);
                RefreshRangeDetailValues();
            }
            else
            {
                if (_userYRangeByArea.Remove(r.AreaName))
                {
                    ApplyUserYRange(r.AreaName);
                    RefreshRangeDetailValues();
                }
            }
        }

        /// <summary>
        /// Both values must be present to count as a user range; any null clears the stored user X
        /// minimum and maximum. Example: 1000 and 6000 give widthMs 5000, which is stored as the
        /// window width and shown in the window spinner.
        /// </summary>
        private void ApplyUserXRange(long? xMin, long? xMax)
        {
            bool hasUser = xMin.HasValue && xMax.HasValue;

            _userXMin = hasUser ? (double)xMin.Value : (double?)null;
            _userXMax = hasUser ? (double)xMax.Value : (double?)null;

            if (hasUser)
            {
                // Math.Max keeps the width at 1 ms or more.
                int widthMs = (int)Math.Max(1, xMax.Value - xMin.Value);
                _windowMs = widthMs;
                _userWindowMs = widthMs;
                SetNudWindowValueSilently(widthMs);
            }

            // 指定なしのときは Browse データの全体範囲（なければ既定幅）
            long targetX0 = hasUser
                ? xMin.Value
                : (_browse != null && _browse.Length > 0 ? _browseMinMs : 0L);
            long targetX1 = hasUser
                ? xMax.Value
                : (_browse != null && _browse.Length > 0 ? _browseMaxMs : Math.Max(100, _windowMs));

            // When browse data is loaded, show-all mode is switched off and the range goes through
            // the browse window path; the plain ApplyXRange call is used only when there is no
            // browse data.
            if (_browse != null && _browse.Length > 0)
            {
                _showAllSamples = false;
                ApplyBrowseWindow(targetX0, targetX1);
                return;
            }

            ApplyXRange(targetX0, targetX1);
        }

        /// <summary>
        /// Sets the window spinner without letting an out-of-range value throw. The value is
        /// clamped to the spinner's minimum and maximum; e.g. 500000 with a maximum of 60000
        /// becomes 60000. _uiUpdating is raised for the whole change and always cleared in finally.
        /// </summary>
        private void SetNudWindowValueSilently(int widthMs)
        {
            _uiUpdating = true;
            try
            {
                int v = Math.Max((int)_nudWindow.Minimum,
                    Math.Min((int)_nudWindow.Maximum, widthMs));
                // The value is assigned only if it differs, so an equal width raises no
                // ValueChanged.
                if ((int)_nudWindow.Value != v)
                {
                    _nudWindow.Value = v;
                }
            }
            catch
            {
                /* パス無視 */
            }
            finally
            {
                _uiUpdating = false;
            }
        }

        private void ApplyUserYRange(string areaName)
        {
            // With browse data loaded, the axis is not set here: the browse window is applied
            // again over the current X range, rounded to whole numbers, and the method returns.
            if (_browse != null && _browse.Length > 0)
            {
                if (TryGetCurrentXRange(out var x0, out var x1))
                {
                    ApplyBrowseWindow((long)Math.Round(x0), (long)Math.Round(x1));
                }

                return;
            }

            int idx = _chart.ChartAreas.IndexOf(areaName);
            if (idx < 0)
            {
                return;
            }

            var a = _chart.ChartAreas[idx];
            var ax = a.AxisY;
            if (_userYRangeByArea.TryGetValue(areaName, out var rg))
            {
                ax.Minimum = rg.Min;
                ax.Maximum = rg.Max;
                // About ten grid steps across the range: 0 to 50 gives an interval of 5, and the
                // floor of 0.000001 keeps the interval above zero for very small spans.
                ax.Interval = Math.Max(0.000001, (rg.Max - rg.Min) / 10.0);
            }
            else
            {
                // 自動範囲（ここでは一旦リセット）
                ax.Minimum = -1;
                ax.Maximum = 1;
                ax.Interval = 0.5;
            }
        }

        private void ShowRangeError(string message)
        {
            try
            {
                // The popup owns the message box when it exists, so the warning appears above it;
                // otherwise the pane is the owner.
                var owner = (IWin32Window?)_rangeDetailForm ?? this;
                MessageBox.Show(owner, message, AppText.Dialog_Title_Graph,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The invariant culture is tried first, then the current culture. NumberStyles.Float
        /// allows no group separators, so "1,5" fails the invariant parse and is then read as 1.5
        /// under a culture whose decimal separator is a comma.
        /// </summary>
        private static bool TryParseDouble(string s, out double v)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ||
                   double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v);
        }
    }
}
