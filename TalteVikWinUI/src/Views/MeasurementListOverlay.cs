/*
 * Lists the owning GraphPane's measurement sets in an editable grid, inside a small panel that can
 * be dragged, resized and collapsed over its parent. GraphPane calls RefreshAll, which rebuilds
 * every row from the session and decides whether the measure row and its blink timer are shown.
 * The panel never changes the session itself: edits, deletions and new-set requests are passed
 * back to GraphPane and the panel then redraws. Grid events are queued through DeferToUi, and the
 * _suppressEvents flag stops a rebuild from reacting to its own row changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using TalteVik.Domain.Logics.Graph.Measurement;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using WeifenLuo.WinFormsUI.Docking;
using WinFormsPanel = System.Windows.Forms.Panel;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// 放在 GraphPane 上的 <b>Measurement List 浮動面板</b>。
    /// <para>
    /// 顯示所有量測組（No / Start / End / Elapsed / 刪除）；End 尚未決定的量測組其 End 欄鎖住、以 ControlLight 底色顯示。
    /// 當已有量測組且 session 處於 ReadyForMeasurement 時，表格下方顯示「量測」按鈕列（No 欄 = 下一筆序號），按鈕會閃爍。
    /// </para>
    /// <list type="bullet">
    ///   <item>Start / End 欄可直接在 DataGridView 中編輯 → CellEndEdit 解析數字 → 交給 GraphPane 寫入量測組。</item>
    ///   <item>刪除欄按鈕 → GraphPane 移除該量測組。</item>
    ///   <item>「量測」按鈕 → GraphPane 開始新的量測組。</item>
    /// </list>
    /// 第一次進圖 305 × 220，最小 260 × 140；用右下角自己的 resize-handle 調整大小。
    /// 「—」最小化按鈕位於 header 右側，按下後清單區域隱藏（只剩 header + 「量測」按鈕列）；再按「□」則展開清單。可拖曳 header 移動。
    /// </summary>
    internal sealed class MeasurementListOverlay : UserControl
    {
        /// <summary>
        /// The panel's only link to the data: rows are read from its MeasurementSessionRef, and
        /// every edit, delete or new-set request goes back through it.
        /// </summary>
        private readonly GraphPane _parent;

        private readonly WinFormsPanel _header;
        private readonly Label _title;
        private readonly Button _btnMinimize;       // 「—」 / 「□」切換
        private readonly DataGridView _grid;
        private readonly TableLayoutPanel _addPanel;
        private readonly Label _addRowNo;           // No 欄：顯示下一筆序號
        private readonly Button _btnAdd;            // 「量測」按鈕
        private readonly WinFormsPanel _resizeGrip;

        /// <summary>
        /// Layout sizes in pixels. The collapsed height is HeaderHeight + 2 = 28, or 28 +
        /// AddPanelHeight = 70 while the measure row is shown.
        /// </summary>
        private const int HeaderHeight = 26;
        private const int MinimizeButtonWidth = 28;
        private const int ColumnHeadersHeight2Line = 44; // 2 行高 header（避免換行時被裁字）
        private const int AddPanelHeight = 42;
        private const int InitialWidth = 305;             // 第一次進圖偏窄 305×220
        private const int InitialHeight = 220;
        /// <summary>
        /// Shared by the grid's No column and the first column of the measure row, so the next
        /// number lines up under the existing ones.
        /// </summary>
        private const int NoColumnWidth = 32;
        private const int ResizeGripSize = 14;
        /// <summary>
        /// These lower bounds apply only while the grip is dragged; the collapsed height is set
        /// directly and goes well below MinHeight.
        /// </summary>
        private const int MinWidth = 260;
        private const int MinHeight = 140;

        // ---------------------------------------------------------------
        // DataGridView 欄位定義：
        //   No(0) | Start(1) | End(2) | Elapsed(3) | 刪除(4)
        // 編輯策略：
        //   1. Start/End 欄直接開 DataGridView EditMode；End 尚未決定的量測組 End 欄鎖住。
        //   2. 「量測」按鈕獨立放在表格下方的 Panel 內，不會被任何 cell 遮蓋。
        // ---------------------------------------------------------------
        private const int ColNo = 0;
        /// <summary>
        /// These indexes must match the order in which BuildColumns adds the columns, because
        /// RefreshAll and every handler address cells by these numbers.
        /// </summary>
        private const int ColStart = 1;
        private const int ColEnd = 2;
        private const int ColElapsed = 3;
        private const int ColAction = 4;

        /// <summary>
        /// True for the whole of RefreshAll; grid handlers and nested RefreshAll calls return early
        /// while it is set, so rebuilding rows does not feed back into edits.
        /// </summary>
        private bool _suppressEvents;
        /// <summary>
        /// Header drag state. _dragStart is the grab point in header or title coordinates and is
        /// kept until mouse-up.
        /// </summary>
        private bool _drag;
        private Point _dragStart;
        /// <summary>
        /// Only ToggleCollapse flips _collapsed. _expandedHeight holds the height to restore, and
        /// every resize step also updates it.
        /// </summary>
        private bool _collapsed;
        private int _expandedHeight;

        // Resize 状态
        private bool _resizing;
        /// <summary>
        /// Resizing is tracked in screen coordinates because the grip is anchored bottom-right and
        /// moves as the panel grows, so coordinates relative to the grip would shift during the
        /// drag.
        /// </summary>
        private Point _resizeStartScreen;
        private Size  _resizeStartSize;
        private Control? _resizeParent;

        // -------------------------------------------------------
        // 「量測」按鈕閃爍：
        //   - 條件：MeasurementSession.Sets.Count > 0 && CurrentState == ReadyForMeasurement
        //     ⇒ 顯示 _addPanel + 「量測」按鈕。
        //   - RefreshAll 每次結尾評估上面的條件：
        //       符合 → 啟 500 ms 週期 Timer，翻轉按鈕 BackColor 在
        //              activeBlue 與 addPanel.BackColor 之間。
        //       不符合 → Stop + 恢復 activeBlue 顯示。
        // -------------------------------------------------------
        private System.Windows.Forms.Timer? _addBlinkTimer;
        private const int AddBlinkIntervalMs = 500;
        /// <summary>
        /// True means the button shows its solid theme colour. Each 500 ms tick flips it, so one
        /// full on-off cycle takes one second.
        /// </summary>
        private bool _addBlinkOn = true;

        /// <param name="parent">所屬 GraphPane；必須非 null（取 MeasurementSessionRef + BeginNewMeasurementSet）。</param>
        public MeasurementListOverlay(GraphPane parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
            Size = new Size(InitialWidth, InitialHeight);
            _expandedHeight = InitialHeight;
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = SystemColors.Window;
            Padding = new Padding(0);

            // --- Header（可拖曳，寬 = overlay 寬；左側 label、右側 minimize button 自動依 dock 切分）
            _header = new WinFormsPanel
            {
                Dock = DockStyle.Top,
                Height = HeaderHeight,
                Cursor = Cursors.SizeAll,
                BackColor = Color.FromArgb(225, 230, 235),
            };

            // 缩小按钮：位于 header 的右侧、有边框的按钮 — 按下后把下方 grid 隐藏、窗口矮到只剩 header（與量測按鈕列）。
            _btnMinimize = new Button
            {
                Dock = DockStyle.Right,
                Width = MinimizeButtonWidth,
                Text = "—",
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                Margin = new Padding(0),
                Padding = new Padding(0),
                TabStop = false,
                Cursor = Cursors.Default,
                BackColor = Color.FromArgb(225, 230, 235),
                ForeColor = Color.Black,
            };
            _btnMinimize.FlatAppearance.BorderColor = Color.FromArgb(170, 175, 180);
            _btnMinimize.FlatAppearance.BorderSize = 1;
            _btnMinimize.Click += (_, __) => ToggleCollapse();

            _title = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(8, 0, 8, 0),
                Text = UiText.GraphMeasurement_List_Title,
                AutoEllipsis = true,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(40, 40, 40),
            };
            _header.Controls.Add(_title);
            _header.Controls.Add(_btnMinimize);

            // Both the header and the title label take the drag events, because the title fills
            // most of the header and would otherwise catch the clicks meant for dragging.
            _header.MouseDown += OnHeaderMouseDown;
            _header.MouseMove += OnHeaderMouseMove;
            _header.MouseUp += OnHeaderMouseUp;
            _title.MouseDown += OnHeaderMouseDown;
            _title.MouseMove += OnHeaderMouseMove;
            _title.MouseUp += OnHeaderMouseUp;

            // --- Measurement list（5 欄：No / Start / End / Elapsed / Delete）
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                AutoGenerateColumns = false,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing, // 固定 header 高度
                ColumnHeadersHeight = ColumnHeadersHeight2Line,                                       // 2 行高，避免「H|e|a|d|e|r」直排化
                RowHeadersVisible = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                MultiSelect = false,
                ScrollBars = ScrollBars.Vertical,
                EditMode = DataGridViewEditMode.EditOnEnter,
            };
            // Column headers wrap inside the fixed two-line height instead of growing, so longer
            // translated titles stay readable.
            _grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;          // 允許換行
            _grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            BuildColumns();
            // Start and End edits arrive through CellEndEdit; presses of the delete-column buttons
            // arrive through CellContentClick.
            _grid.CellEndEdit += OnCellEndEdit;
            _grid.CellContentClick += OnCellContentClick;

            // --- AddMeasurement Panel（獨立放在表格下方）
            _addPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = AddPanelHeight,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(0),
                Margin = new Padding(0),
                Visible = false,
                BackColor = SystemColors.Window,
            };
            // 第一欄 = No（寬度與 grid 的 No 欄一致）；第二欄 = 量測按鈕（剩下空間）
            _addPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, NoColumnWidth));
            _addPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

            _addRowNo = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Margin = new Padding(0),
                Text = string.Empty,
            };

            _btnAdd = new Button
            {
                Dock = DockStyle.Fill,
                Text = UiText.GraphMeasurement_List_AddButton,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                Margin = new Padding(0),
                UseVisualStyleBackColor = false,
                Cursor = Cursors.Hand,
            };
            _btnAdd.FlatAppearance.BorderSize = 1;
            // This click does not refresh the list; the list changes only when RefreshAll next
            // runs.
            _btnAdd.Click += (_, __) => _parent.BeginNewMeasurementSet();

            _addPanel.Controls.Add(_addRowNo, 0, 0);
            _addPanel.Controls.Add(_btnAdd, 1, 0);

            // --- Resize handle（右下角 14 × 14，Anchor 固定右下；避免被 Dock 排走）
            _resizeGrip = new WinFormsPanel
            {
                Size = new Size(ResizeGripSize, ResizeGripSize),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Location = new Point(InitialWidth - ResizeGripSize - 1, InitialHeight - ResizeGripSize - 1),
                Cursor = Cursors.SizeNWSE,
                BackColor = Color.Transparent,
            };
            // The grip starts one pixel in from the right and bottom edges (290, 205 for the
            // initial 305 × 220), and its bottom-right anchor keeps that offset as the panel is
            // resized.
            _resizeGrip.Paint += OnResizeGripPaint;
            _resizeGrip.MouseDown += OnResizeMouseDown;
            _resizeGrip.MouseMove += OnResizeMouseMove;
            _resizeGrip.MouseUp += OnResizeMouseUp;

            // 控制項加入順序：DockStyle.Fill（最先加）→ DockStyle.Bottom → DockStyle.Top（後加者先佔 dock 位置）；
            // 最後加入 resize grip 並 BringToFront 確保位於最上層。
            Controls.Add(_grid);
            Controls.Add(_addPanel);
            Controls.Add(_header);
            Controls.Add(_resizeGrip);
            _resizeGrip.BringToFront();

            // ----- 主題與語言連動 -----
            try { ApplyTheme(ThemeHub.Instance.Palette); } catch { }
            // The button's off-phase colour is _addPanel.BackColor, which ApplyTheme sets, so the
            // button theme is always applied after it; OnThemeChanged keeps the same order.
            ApplyAddButtonTheme();
            // These shared hubs keep references to this control until Dispose removes the
            // handlers.
            UiLanguageHub.Instance.LanguageChanged += OnLanguageChanged;
            ThemeHub.Instance.ThemeChanged += OnThemeChanged;
        }

        private void OnThemeChanged(object? sender, EventArgs e)
        {
            // Hub events can still arrive after disposal, hence the check. The repaint is then
            // posted to the control's message loop through DeferToUi.
            if (IsDisposed) return;
            DeferToUi(() =>
            {
                try { ApplyTheme(ThemeHub.Instance.Palette); }
                catch { }
                ApplyAddButtonTheme();
            });
        }

        /// <summary>
        /// 「量測」按鈕依主題配色：
        /// <list type="bullet">
        ///   <item>Light：底色 #A7C6DB、深色文字、偏藍深灰邊框。</item>
        ///   <item>Dark ：底色深藍 #0F2B48、白色文字、淺藍灰邊框。</item>
        /// </list>
        /// 閃爍時（_addBlinkOn = false）底色換成 addPanel 底色。
        /// </summary>
        private void ApplyAddButtonTheme()
        {
            // Only UiTheme.Dark gets the dark colours; every other theme value falls to the light
            // set.
            bool isDark = ThemeHub.Instance.Current == UiTheme.Dark;
            Color activeBlue;
            Color fore;
            Color borderColor;
            if (isDark)
            {
                activeBlue  = Color.FromArgb(0x0F, 0x2B, 0x48);   // 主體深藍，未閃爍時底色
                fore        = Color.White;                         // 主體白，文字
                borderColor = Color.FromArgb(180, 195, 215);       // 主白色調，邊框
            }
            else
            {
                activeBlue  = Color.FromArgb(0xA7, 0xC6, 0xDB);   // 呼應 ThemeVS2015 Light 的標題藍 #A7C6DB
                fore        = Color.FromArgb(32, 32, 32);          // 深黑文字（與 #A7C6DB 搭配自然）
                borderColor = Color.FromArgb(60, 90, 120);         // 邊框：偏藍黑深灰
            }
            _btnAdd.ForeColor = fore;
            _btnAdd.FlatAppearance.BorderColor = borderColor;
            _btnAdd.FlatAppearance.BorderSize = 1;
            // Hover and pressed colours stay at the solid colour, so while the cursor is over the
            // button it does not show the off phase of the blink.
            _btnAdd.FlatAppearance.MouseOverBackColor = activeBlue;
            _btnAdd.FlatAppearance.MouseDownBackColor = activeBlue;
            // In the off phase the button takes the panel's background, so it seems to fade into
            // the row around it.
            _btnAdd.BackColor = _addBlinkOn ? activeBlue : _addPanel.BackColor;
        }

        // ---------------------------------------------------------
        // Blink timer — 定時翻轉按鈕底色
        // ---------------------------------------------------------
        private void StartAddBlinkTimer()
        {
            // The timer is created once and reused. Its tick flips the phase and repaints through
            // ApplyAddButtonTheme.
            if (_addBlinkTimer == null)
            {
                _addBlinkTimer = new System.Windows.Forms.Timer { Interval = AddBlinkIntervalMs };
                _addBlinkTimer.Tick += (_, __) =>
                {
                    _addBlinkOn = !_addBlinkOn;
                    ApplyAddButtonTheme();
                };
            }
            // A running timer is left alone, so repeated RefreshAll calls do not reset the blink
            // phase; a fresh start always begins in the solid phase.
            if (!_addBlinkTimer.Enabled)
            {
                _addBlinkOn = true;
                ApplyAddButtonTheme();
                _addBlinkTimer.Start();
            }
        }

        private void StopAddBlinkTimer()
        {
            if (_addBlinkTimer != null && _addBlinkTimer.Enabled) _addBlinkTimer.Stop();
            // Stopping always leaves the button in its solid colour.
            _addBlinkOn = true;
            ApplyAddButtonTheme();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handlers from the hubs releases this control and stops theme or
                // language work from reaching it after disposal.
                try { UiLanguageHub.Instance.LanguageChanged -= OnLanguageChanged; } catch { }
                try { ThemeHub.Instance.ThemeChanged -= OnThemeChanged; } catch { }
                try { _addBlinkTimer?.Dispose(); } catch { }
            }
            base.Dispose(disposing);
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            if (IsDisposed) return;
            // Language changes are also queued through DeferToUi, so the rebuild runs on the
            // control's message loop.
            DeferToUi(RefreshLanguage);
        }

        private void RefreshLanguage()
        {
            try
            {
                _title.Text = UiText.GraphMeasurement_List_Title;
                _btnAdd.Text = UiText.GraphMeasurement_List_AddButton;
                // Header texts are updated only once all five columns exist. RefreshAll then
                // rewrites the delete text in every row in the new language.
                if (_grid.Columns.Count >= 5)
                {
                    _grid.Columns[ColNo].HeaderText = UiText.GraphMeasurement_List_Header_Set;
                    _grid.Columns[ColStart].HeaderText = UiText.GraphMeasurement_List_Header_StartMs;
                    _grid.Columns[ColEnd].HeaderText = UiText.GraphMeasurement_List_Header_EndMs;
                    _grid.Columns[ColElapsed].HeaderText = UiText.GraphMeasurement_List_Header_ElapsedMs;
                    _grid.Columns[ColAction].HeaderText = UiText.GraphMeasurement_List_Header_Delete;
                }
                RefreshAll();
            }
            catch { }
        }

        // ---------------------------------------------------------
        // Public API — 由 GraphPane 呼叫
        // ---------------------------------------------------------

        public void RefreshAll()
        {
            // Every call rebuilds all rows from scratch, so no row state survives between
            // refreshes. A call made while a refresh is already running is dropped.
            if (_suppressEvents) return;
            _suppressEvents = true;
            try
            {
                _grid.Rows.Clear();
                MeasurementSession session = _parent.MeasurementSessionRef;
                IReadOnlyList<MeasurementSet> sets = session.Sets;
                for (int i = 0; i < sets.Count; i++)
                {
                    MeasurementSet s = sets[i];
                    int rowIdx = _grid.Rows.Add();
                    DataGridViewRow row = _grid.Rows[rowIdx];
                    // No is the 1-based position in Sets, not the set's Id. The Id is stored in
                    // row.Tag, and the edit and delete handlers pass that value back.
                    row.Cells[ColNo].Value = (i + 1).ToString(CultureInfo.InvariantCulture);
                    // FormatMs rounds to whole milliseconds with Math.Round's default to-even
                    // rule, so 12.5 shows as 12 and 13.5 as 14; the grid never shows fractions.
                    row.Cells[ColStart].Value = FormatMs(s.Start.TimeMs);
                    row.Cells[ColEnd].Value = s.End.HasValue ? FormatMs(s.End.Value.TimeMs) : string.Empty;
                    row.Cells[ColElapsed].Value = s.ElapsedMs.HasValue ? FormatMs(s.ElapsedMs.Value) : string.Empty;
                    row.Cells[ColAction].Value = UiText.GraphMeasurement_List_Header_Delete;
                    row.Tag = s.Id;
                    // A set without an End gets a locked, greyed End cell and an empty Elapsed
                    // cell. Because rows are recreated, the lock goes away once End is set.
                    if (!s.End.HasValue)
                    {
                        row.Cells[ColEnd].ReadOnly = true;
                        row.Cells[ColEnd].Style.BackColor = SystemColors.ControlLight;
                    }
                }

                // No 欄填下一個編號（使用者點「量測」按鈕才開始新的量測組）
                bool addPanelVisible = sets.Count > 0 && session.CurrentState == MeasurementState.Idle;
                // The measure row needs at least one existing set and the Idle state (ready for the
                // next set; its button begins it); with three sets it shows 4 as the next number.
                _addPanel.Visible = addPanelVisible;
                _addRowNo.Text = addPanelVisible ? (sets.Count + 1).ToString(CultureInfo.InvariantCulture) : string.Empty;

                // 最小化時依「量測」按鈕列是否可見重新計算 Height
                if (_collapsed)
                {
                    // The measure row may have just appeared or disappeared, so the collapsed
                    // height is recomputed: 28 px without it, 70 px with it.
                    Height = ComputeCollapsedHeight();
                }

                // ---- 閃爍條件判定 ----
                // 顯示「量測」按鈕時 → 按鈕會閃爍
                if (addPanelVisible)
                {
                    StartAddBlinkTimer();
                }
                else
                {
                    StopAddBlinkTimer();
                }
            }
            finally { _suppressEvents = false; }
        }

        // ---------------------------------------------------------
        // 細節
        // ---------------------------------------------------------
        private void BuildColumns()
        {
            // The No column is 32 px and Start, End and Elapsed are 64 px each, 224 px in all; the
            // delete column fills whatever width remains, never less than 56 px.
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "No",
                HeaderText = UiText.GraphMeasurement_List_Header_Set,
                ReadOnly = true,
                Width = NoColumnWidth,
                DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleCenter },
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Start",
                HeaderText = UiText.GraphMeasurement_List_Header_StartMs,
                Width = 64,
                DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight },
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "End",
                HeaderText = UiText.GraphMeasurement_List_Header_EndMs,
                Width = 64,
                DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight },
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Elapsed",
                HeaderText = UiText.GraphMeasurement_List_Header_ElapsedMs,
                ReadOnly = true,
                Width = 64,
                DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight },
            });
            // UseColumnTextForButtonValue is false, so each button shows the text RefreshAll
            // writes into its cell value.
            _grid.Columns.Add(new DataGridViewButtonColumn
            {
                Name = "Action",
                HeaderText = UiText.GraphMeasurement_List_Header_Delete,
                UseColumnTextForButtonValue = false,
                MinimumWidth = 56,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
            });
        }

        private void OnCellEndEdit(object? sender, DataGridViewCellEventArgs e)
        {
            if (_suppressEvents) return;
            // Row index -1 is the column header; events there, and on rows whose Tag is not an
            // int, are ignored.
            if (e.RowIndex < 0 || e.RowIndex >= _grid.Rows.Count) return;
            int setId;
            object? tag = _grid.Rows[e.RowIndex].Tag;
            if (tag is int boxed) { setId = boxed; } else { return; }
            if (e.ColumnIndex != ColStart && e.ColumnIndex != ColEnd) return;

            // CellEndEdit 觸發時 DataGridView 尚未完成 edit control 的清理，
            // 若在事件中同步 Rows.Clear / Rows.Add 會讓值遺失，所以一律延後到 UI message loop 執行。
            MeasurementRole role = e.ColumnIndex == ColStart
                ? MeasurementRole.Start : MeasurementRole.End;
            // Row, column and set id are copied into locals so the deferred action uses the values
            // from this event.
            int rowIdx = e.RowIndex;
            int colIdx = e.ColumnIndex;
            int capturedSetId = setId;
            // 延後執行時再確認該列仍屬於同一個量測組，才寫回。
            DeferToUi(() =>
            {
                try
                {
                    // By the time the action runs the grid may have been rebuilt, so the edit is
                    // applied only if the same row index still carries the same set id.
                    if (rowIdx >= 0 && rowIdx < _grid.Rows.Count)
                    {
                        object? currentTag = _grid.Rows[rowIdx].Tag;
                        // Text that does not parse is skipped, and the RefreshAll that follows
                        // rewrites the cell from the session, so "abc" or "1,000" just reverts to
                        // the previous value.
                        if (currentTag is int curId && curId == capturedSetId &&
                            TryParseMs(_grid.Rows[rowIdx].Cells[colIdx].Value?.ToString() ?? string.Empty, out var newMs))
                        {
                            _parent.ApplyMeasurementEditFromList(capturedSetId, role, newMs);
                        }
                    }
                }
                catch { }
                // RefreshAll runs whether or not the edit was applied, so the cell always ends up
                // showing what the session holds.
                RefreshAll();
            });
        }

        private void OnCellContentClick(object? sender, DataGridViewCellEventArgs e)
        {
            if (_suppressEvents) return;
            if (e.ColumnIndex != ColAction) return;
            if (e.RowIndex < 0 || e.RowIndex >= _grid.Rows.Count) return;
            int setId;
            object? tag = _grid.Rows[e.RowIndex].Tag;
            // Removal is deferred like edits. The panel does not refresh here, so the row stays
            // until RefreshAll is next called.
            if (tag is int boxed) { setId = boxed; } else { return; }
            // 使用者點擊刪除 → 移除該量測組。
            DeferToUi(() => { _parent.RemoveMeasurementSet(setId); });
        }

        /// <summary>
        /// 在本視窗的 message loop 上延後執行（BeginInvoke）；handle 尚未建立時直接執行。
        /// 理由：CellEndEdit / CellContentClick 觸發時 DataGridView 尚未完成內部清理，
        /// 若馬上 Rows.Clear + Rows.Add，新寫入的值可能會消失。
        /// </summary>
        private void DeferToUi(Action action)
        {
            try
            {
                // BeginInvoke queues the action on the message loop that owns this control's
                // handle. Without a handle the action runs at once, and any exception thrown here
                // is swallowed.
                if (IsHandleCreated) BeginInvoke(action);
                else action();
            }
            catch { }
        }

        /// <summary>
        /// 最小化 / 還原量測清單本體：
        /// minimized → grid 與 resize grip 隱藏、本體矮至只剩 header（與量測按鈕列）；expanded → 還原保存的 expandedHeight。
        /// </summary>
        private void ToggleCollapse()
        {
            _collapsed = !_collapsed;
            if (_collapsed)
            {
                // The current height is saved before collapsing, so a size set with the grip
                // survives a collapse and restore.
                _expandedHeight = Height;
                _grid.Visible = false;
                // The grip is hidden, and OnResizeMouseDown refuses to start, while collapsed, so
                // the short height cannot be dragged back up.
                _resizeGrip.Visible = false;
                Height = ComputeCollapsedHeight();
                _btnMinimize.Text = "□";
            }
            else
            {
                _grid.Visible = true;
                _resizeGrip.Visible = true;
                // A saved height of 58 px or less (26 + 28 + 4) is replaced by the initial 220.
                Height = _expandedHeight > (HeaderHeight + MinimizeButtonWidth + 4) ? _expandedHeight : InitialHeight;
                _btnMinimize.Text = "—";
                // Rows are rebuilt on restore so the grid shows the session's current sets.
                RefreshAll();
            }

            var loc = Location;
            // The height change may push the panel past the parent's bottom edge, so the position
            // is clamped again.
            ClampToParent(ref loc);
            Location = loc;
        }

        /// <summary>
        /// 清單最小化時的本體高度：header 列（+ 2 px 邊框）+ 量測按鈕列（若可見）。
        /// </summary>
        private int ComputeCollapsedHeight()
        {
            int addH = _addPanel.Visible ? AddPanelHeight : 0;
            return HeaderHeight + 2 + addH;
        }

        // ---------------------------------------------------------
        // 拖曳 header 移動位置
        // ---------------------------------------------------------
        private void OnHeaderMouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            _drag = true;
            // e.Location is relative to the header or title. Both move with the panel, so each
            // later offset from this point is exactly how far the panel must shift.
            _dragStart = e.Location;
        }

        private void OnHeaderMouseMove(object? sender, MouseEventArgs e)
        {
            if (!_drag) return;
            Point loc = Location;
            // Example: grabbed at (50, 10) and the mouse reported at (60, 13), the panel moves 10
            // px right and 3 px down before clamping.
            loc.Offset(e.X - _dragStart.X, e.Y - _dragStart.Y);
            ClampToParent(ref loc);
            Location = loc;
        }

        private void OnHeaderMouseUp(object? sender, MouseEventArgs e)
        {
            _drag = false;
        }

        // ---------------------------------------------------------
        // 拖曳手柄 resize
        // ---------------------------------------------------------
        private void OnResizeMouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if (_collapsed) return;  // 最小化時不允许 resize
            _resizing = true;
            _resizeStartScreen = Cursor.Position;
            _resizeStartSize   = Size;
        }

        private void OnResizeMouseMove(object? sender, MouseEventArgs e)
        {
            if (!_resizing) return;
            Point cur = Cursor.Position;
            // Example: starting at 305 × 220 and dragging 100 px up and left gives 205 × 120,
            // which is raised to the 260 × 140 minimum.
            int newW = Math.Max(MinWidth,  _resizeStartSize.Width  + (cur.X - _resizeStartScreen.X));
            int newH = Math.Max(MinHeight, _resizeStartSize.Height + (cur.Y - _resizeStartScreen.Y));
            Size = new Size(newW, newH);
            // Keeps the restore height in step with the grip.
            _expandedHeight = newH;

            var loc = Location;
            ClampToParent(ref loc);
            // Location is written only when the clamp changed it.
            if (loc != Location) Location = loc;
        }

        private void OnResizeMouseUp(object? sender, MouseEventArgs e)
        {
            _resizing = false;
        }

        private void OnResizeGripPaint(object? sender, PaintEventArgs e)
        {
            // 右下角畫一個角落手柄（三角形）
            int w = _resizeGrip.Width;
            int h = _resizeGrip.Height;
            using (var b = new SolidBrush(Color.FromArgb(140, 140, 140)))
            {
                // A triangle with its right angle at the bottom-right corner, in the grip's own 14
                // × 14 coordinates.
                Point[] tri = new[] { new Point(w - 1, h - 1), new Point(1, h - 1), new Point(w - 1, 1) };
                try { e.Graphics.FillPolygon(b, tri); } catch { }
            }
        }

        /// <summary>把 overlay 位置 clamp 到父容器內（右下角也算入範圍，確保 grip 可抓到）。</summary>
        private void ClampToParent(ref Point loc)
        {
            // With no parent there is nothing to clamp against. Each axis allows from min(0, room)
            // to max(0, room), where room is the parent size minus the panel size. In an 800 px
            // wide parent a 305 px panel gets X in 0..495; in a 200 px wide parent X stays in
            // -105..0, so the panel still spans the whole width and its right edge stays
            // reachable.
            if (Parent == null) return;
            int maxX = Parent.ClientSize.Width;
            int maxY = Parent.ClientSize.Height;
            int minX = Math.Min(0, maxX - Width);
            int minX2 = Math.Max(0, maxX - Width);
            int minY = Math.Min(0, maxY - Height);
            int minY2 = Math.Max(0, maxY - Height);
            if (loc.X < minX) loc.X = minX;
            else if (loc.X > minX2) loc.X = minX2;
            if (loc.Y < minY) loc.Y = minY;
            else if (loc.Y > minY2) loc.Y = minY2;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (_resizeParent != null) _resizeParent.Resize -= OnParentResize;
            _resizeParent = Parent;
            if (Parent != null)
            {
                // The new parent's Resize re-clamps the position, so shrinking the graph does not
                // leave the panel outside it.
                Parent.Resize += OnParentResize;
            }
        }

        private void OnParentResize(object? sender, EventArgs e)
        {
            Point loc = Location;
            ClampToParent(ref loc);
            if (loc != Location) Location = loc;
        }

        // ---------------------------------------------------------
        // 工具
        // ---------------------------------------------------------
        private static string FormatMs(double ms) =>
            ((long)Math.Round(ms)).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// NumberStyles.Float with the invariant culture accepts surrounding spaces, a sign, a '.'
        /// decimal point and an exponent, but no thousands separator: " 1.5e3 " gives 1500, while
        /// "1,500" fails.
        /// </summary>
        private static bool TryParseMs(string raw, out double ms)
        {
            ms = 0;
            return double.TryParse(
                (raw ?? string.Empty).Trim(),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out ms);
        }

        /// <summary>套用 UiThemePalette。</summary>
        private void ApplyTheme(UiThemePalette p)
        {
            try
            {
                // The grid body and the measure row share the ChildWorkspace colour, which also
                // becomes the button's off-phase colour.
                _grid.BackgroundColor = p.ChildWorkspace;
                _grid.DefaultCellStyle.BackColor = p.ChildWorkspace;
                _grid.DefaultCellStyle.ForeColor = p.All_Fore;
                _grid.ColumnHeadersDefaultCellStyle.BackColor = p.CommandBar_Back;
                _grid.ColumnHeadersDefaultCellStyle.ForeColor  = p.All_Fore;
                _addPanel.BackColor = p.ChildWorkspace;
            }
            catch { }
        }
    }
}
