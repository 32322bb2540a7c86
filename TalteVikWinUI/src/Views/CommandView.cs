/*
 * Provides a docked or floating console where a command is typed, picked from a catalog or set by
 * a quick button, then sent through the view model, and the sent history is shown as one
 * multi-line label. Control events push input into CommandViewModel, and view-model list and
 * CanSend events come back through Ui, which runs them on the UI thread. Two scoped flags keep
 * loops out: _binding stops programmatic text writes from echoing into the view model, and
 * _allowCatalogPick stops programmatic grid selection from overwriting the input. A right catalog
 * pane can be collapsed, which resizes the view or its float window from the size captured after
 * layout.
 */
using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using WeifenLuo.WinFormsUI.Docking;
using TalteVik.Domain.Language;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// Derives from DockChildBase and supplies its overrides for localized text, the connection
    /// header and the preferred float size. The designer sets ShowHint to Float, so showing the
    /// view without a dock state makes it float.
    /// </summary>
    public class CommandView : DockChildBase
    {
        /// <summary>
        /// Null only when the parameterless constructor is used; every handler and helper checks
        /// for null and then does nothing.
        /// </summary>
        private readonly CommandViewModel _vm;
        /// <summary>
        /// True while code writes controls itself; the TextChanged and CheckedChanged handlers
        /// return early so those writes never flow back into the view model.
        /// </summary>
        private bool _binding;

        /// <summary>
        /// Both must be true before a grid SelectionChanged copies the selected command into the
        /// input box.
        /// </summary>
        private bool _allowCatalogPick = true;
        /// <summary>
        /// Set by any mouse or key press in the grid and not cleared anywhere in this class.
        /// </summary>
        private bool _catalogPickArmed;

        /// <summary>
        /// Taken right after InitializeComponent, so it is the laid-out client size, 1040 by 480
        /// before any DPI scaling, and toggle resizing returns to it.
        /// </summary>
        private readonly Size _designClientSize;

        /// <summary>
        /// Width of the catalog group the last time it was hidden; 0 until the first collapse.
        /// </summary>
        private int _rightPaneWidthCache;

        private IContainer components;
        /// <summary>
        /// Shows the designer text COM? until SetHeaderConnectionText writes a normalized
        /// connection string.
        /// </summary>
        private Label lblConn;
        private Panel pnlCommandBar;
        private TableLayoutPanel tlMain;
        private Panel pnlHistoryHost;
        private Label lblHistory;
        private TableLayoutPanel tlRoot;
        private TableLayoutPanel tlHistoryArea;
        private TableLayoutPanel tlSend;
        private TextBox txtCommand;
        private Button btnSend;
        private Button btnHistoryClear;
        private Panel pnlHistory;
        private GroupBox grpCommands;
        private DataGridView grid;
        private Label lblHistoryTitle;
        /// <summary>
        /// Its caption follows _rightVisible: ◀ while the catalog is shown, ▶ while it is
        /// collapsed.
        /// </summary>
        private Button btnToggleRight;
        private Panel pnlMidToggle;
        private Panel pnlDetails;
        private TableLayoutPanel tlDetails;
        private Label lblNameCaption;
        private TextBox txtSend;
        private Label label2;
        private Label lblReceiveCaption;
        private Label lblSendCaption;
        private TextBox txtName;
        private Label label1;
        private TextBox txtOverview;
        private TextBox txtReceive;
        private FlowLayoutPanel flpQuick;
        private Button btnQe;
        private Button btnQv;
        private Button btnQf;
        private Button btnQo;
        private DataGridViewTextBoxColumn colDisplay;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colSend;
        private DataGridViewTextBoxColumn colReceive;
        private DataGridViewTextBoxColumn colOverview;
        /// <summary>
        /// Header strip with eight columns. The quick buttons sit in columns 0 to 3 and the wait
        /// controls in 4 to 6. Column 5 is fixed at 72 px for the wait box, and column 7 is a 100
        /// percent filler that takes the rest.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// The wait controls start hidden and appear only when the view model's ShowDeveloperWait
        /// is true.
        /// </summary>
        private CheckBox waitCheckBox;
        /// <summary>
        /// Its raw text, blank or not, is written to vm.WaitText on every change; this class does
        /// not parse it.
        /// </summary>
        private TextBox waitTextBox;
        private Label waitUnitLabel;

        /// <summary>
        /// Starts true to match the designer, where the catalog column is at 50 percent and the
        /// toggle shows ◀.
        /// </summary>
        private bool _rightVisible = true;

        /// <summary>
        /// With no view model, no events are wired, so the controls show only designer state and
        /// localized captions.
        /// </summary>
        public CommandView()
        {
            // Runs before the size capture, so CaptureDesignClientSize reads the size the designer
            // set rather than the form's initial size.
            InitializeComponent();
            _designClientSize = CaptureDesignClientSize();
            // With _vm null, show is false, so the wait controls stay hidden.
            ApplyDeveloperWaitVisibility();
            // Only the control captions are set here. ApplyUiTextCore is not called, so the window
            // Text keeps the designer's "Command".
            ApplyUiTextToControls();
        }

        /// <summary>
        /// Order matters: events are wired before the initial values are copied in, so the copy
        /// runs under WithBinding to avoid writing the same values back.
        /// </summary>
        public CommandView(CommandViewModel vm)
        {
            InitializeComponent();
            _designClientSize = CaptureDesignClientSize();
            // The null check comes after InitializeComponent, so a null view model throws only
            // after the controls exist.
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));
            ApplyDeveloperWaitVisibility();
            WireViewEvents();
            WireViewModelEvents();

            WithBinding(() =>
            {
                txtCommand.Text = _vm.Input ?? string.Empty;

                if (waitCheckBox != null)
                    waitCheckBox.Checked = _vm.WaitEnabled;

                if (waitTextBox != null)
                    waitTextBox.Text = _vm.WaitText ?? string.Empty;
            });

            // Entries already in History are shown here, because the ListChanged handler only
            // reacts to later changes.
            RefreshHistoryLabel();
            UpdateSendEnabled();
            // ApplyUiTextCore ends in RefreshCatalogGrid, which empties the input. The Input
            // copied above therefore does not survive construction: the box and vm.Input both end
            // up empty and row 0 is selected.
            ApplyUiTextCore();
        }


        /// <summary>
        /// Runs the action directly on the UI thread or posts it with BeginInvoke from another
        /// thread; disposed views skip it, and exceptions from either path are swallowed.
        /// </summary>
        private void Ui(Action action)
        {
            if (action == null) return;
            if (IsDisposed || Disposing) return;

            // Off the UI thread the call returns before the action runs, so a caller cannot rely
            // on the controls being updated when Ui returns.
            if (InvokeRequired)
            {
                // BeginInvoke throws when no window handle exists yet; the catch drops the update
                // in that case.
                try { BeginInvoke(action); }
                catch { }
                return;
            }

            try { action(); }
            catch { }
        }



        /// <summary>
        /// Restores the previous flag instead of clearing it, so nested calls such as SendNowAsync
        /// inside another binding scope keep the outer scope active.
        /// </summary>
        private void WithBinding(Action action)
        {
            if (action == null) return;

            var prev = _binding;
            _binding = true;
            try
            {
                action();
            }
            finally
            {
                _binding = prev;
            }
        }

        /// <summary>
        /// Uses the same save-and-restore pattern as WithBinding, for _allowCatalogPick. It wraps
        /// the programmatic row selections in RefreshCatalogGrid and SelectCatalogRowByCommand, so
        /// SelectionChanged still refreshes the details but does not copy into the input box.
        /// </summary>
        private void WithCatalogPickSuppressed(Action action)
        {
            if (action == null) return;

            var prev = _allowCatalogPick;
            _allowCatalogPick = false;
            try
            {
                action();
            }
            finally
            {
                _allowCatalogPick = prev;
            }
        }

        private void ApplyDeveloperWaitVisibility()
        {
            // Read from the view model on every call, so ApplyUiTextCore can show or hide the
            // controls again later.
            bool show = (_vm?.ShowDeveloperWait ?? false);

            // wait UI はデフォルト非表示
            if (waitCheckBox != null)
                waitCheckBox.Visible = show;

            if (waitTextBox != null)
            {
                waitTextBox.Visible = show;

                // Refills a blank box with 10, the designer default, whenever visibility is
                // applied.
                if (string.IsNullOrWhiteSpace(waitTextBox.Text))
                    waitTextBox.Text = "10";
            }

            if (waitUnitLabel != null)
                waitUnitLabel.Visible = show;
        }

        // ------------------------------------------------------------
        // View event wiring
        // ------------------------------------------------------------

        private void WireViewEvents()
        {
            // Captures the view model once so the lambdas below never see a null.
            var vm = _vm;
            // Without a view model nothing is wired, and the buttons and grid do nothing when
            // used.
            if (vm == null) return;

            // Click handlers are async lambdas. The event returns at the first await inside
            // SendNowAsync, and the write-back and focus run when the send completes.
            if (btnSend != null)
                btnSend.Click += async (_, __) => await SendNowAsync();

            // This click does not touch the label; it is updated only by the History.ListChanged
            // handler.
            if (btnHistoryClear != null)
                btnHistoryClear.Click += (_, __) => vm.ClearHistory();

            if (txtCommand != null)
            {
                // Each keystroke writes the full text into vm.Input; a null Text becomes an empty
                // string.
                txtCommand.TextChanged += (_, __) =>
                {
                    if (_binding) return;
                    vm.Input = txtCommand.Text ?? string.Empty;
                };

                txtCommand.KeyDown += async (_, e) =>
                {
                    // Shift+Enter is left alone; plain Enter is suppressed so the key does not
                    // reach the text box, then sends.
                    if (e.KeyCode == Keys.Enter && !e.Shift)
                    {
                        e.SuppressKeyPress = true;
                        await SendNowAsync();
                    }
                };
            }

            if (waitCheckBox != null)
            {
                waitCheckBox.CheckedChanged += (_, __) =>
                {
                    if (_binding) return;
                    vm.WaitEnabled = waitCheckBox.Checked;
                };
            }

            if (waitTextBox != null)
            {
                waitTextBox.TextChanged += (_, __) =>
                {
                    if (_binding) return;
                    vm.WaitText = waitTextBox.Text ?? string.Empty;
                };
            }

            if (grid != null)
            {
                // These override the designer's CellSelect mode, so a click always selects a whole
                // row and CurrentRow is set.
                grid.MultiSelect = false;
                grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                // Arming on a press means only selection changes after user interaction in the
                // grid can fill the input. Until the first press, SelectionChanged only updates
                // the details.
                grid.MouseDown += (_, __) =>
                {
                    _catalogPickArmed = true;
                };
                grid.KeyDown += (_, __) =>
                {
                    _catalogPickArmed = true;
                };

                grid.SelectionChanged += (_, __) =>
                {
                    // Details always follow the selection, even when the pick into the input box
                    // is suppressed.
                    ApplySelectedRowToDetails();

                    // Checked before the arm flag, so a programmatic selection under suppression
                    // stops here even after the grid has been used.
                    if (!_allowCatalogPick) return;
                    if (!_catalogPickArmed) return;

                    PickSelectedCatalogToInput();
                };
                // A double-click picks the item regardless of the two flags.
                grid.CellDoubleClick += (_, __) =>
                {
                    PickSelectedCatalogToInput();
                };
            }

            if (btnToggleRight != null)
                btnToggleRight.Click += (_, __) => ToggleRightPane();

            // Each quick button sends a fixed command that matches its designer caption.
            WireQuickButton(btnQe, "$E");
            WireQuickButton(btnQv, "$V");
            WireQuickButton(btnQf, "$F");
            WireQuickButton(btnQo, "$O");
        }

        /// <summary>
        /// A null button is skipped without affecting the other quick buttons.
        /// </summary>
        private void WireQuickButton(Button btn, string cmd)
        {
            if (btn == null) return;
            btn.Click += async (_, __) => await SetQuickAndSendAsync(cmd);
        }

        /// <summary>
        /// Selects the matching catalog row before sending, so the details pane shows the quick
        /// command while it goes out.
        /// </summary>
        private async System.Threading.Tasks.Task SetQuickAndSendAsync(string cmd)
        {
            // SetQuick runs first, so the box and vm.Input already hold cmd when SendNowAsync
            // copies the box text.
            SetQuick(cmd);
            await SendNowAsync();
        }

        private void SetQuick(string cmd)
        {
            if (txtCommand == null) return;
            if (_vm == null) return;

            // Replaces any typed text in both the box and vm.Input with cmd.
            SetInputToTextBoxAndVm(cmd);
            // The row is selected under suppression, so SelectionChanged cannot replace cmd with
            // the catalog item's text.
            SelectCatalogRowByCommand(cmd);
            FocusCommandTail();
        }

        /// <summary>
        /// Copies the box text first, since the TextChanged handler skips writes made under
        /// binding. After the send, whatever Input the view model holds is written back without
        /// echo.
        /// </summary>
        private async System.Threading.Tasks.Task SendNowAsync()
        {
            if (txtCommand == null) return;

            var vm = _vm;
            if (vm == null) return;

            vm.Input = txtCommand.Text ?? string.Empty;

            // With CancellationToken.None, a send started here cannot be cancelled from this view.
            await vm.SendAsync(CancellationToken.None);

            WithBinding(() =>
            {
                txtCommand.Text = vm.Input;
            });

            FocusCommandTail();
        }

        // ------------------------------------------------------------
        // Command input helpers
        // ------------------------------------------------------------

        private void SetInputToTextBoxAndVm(string text)
        {
            if (txtCommand == null) return;

            var vm = _vm;
            if (vm == null) return;

            // Both sides are set inside one binding scope, so TextChanged does not write the same
            // text a second time.
            WithBinding(() =>
            {
                txtCommand.Text = text;
                vm.Input = text;
            });
        }

        private void FocusCommandTail()
        {
            if (txtCommand == null) return;

            txtCommand.Focus();
            // Moves the caret to the end of the text, so typing continues after the command.
            txtCommand.SelectionStart = txtCommand.TextLength;
        }

        // ------------------------------------------------------------
        // ViewModel event wiring
        // ------------------------------------------------------------

        private void WireViewModelEvents()
        {
            var vm = _vm;
            if (vm == null) return;

            // Each handler is routed through Ui, so control updates run on the UI thread whichever
            // thread raises the event.
            vm.History.ListChanged += (_, __) =>
                Ui(RefreshHistoryLabel);

            vm.Catalog.ListChanged += (_, __) =>
                Ui(RefreshCatalogGrid);

            vm.CanSendChanged += (_, __) =>
                Ui(UpdateSendEnabled);
        }

        /// <summary>
        /// Enabled mirrors vm.CanSend and is read again on each CanSendChanged; with no view model
        /// the button stays disabled.
        /// </summary>
        private void UpdateSendEnabled()
        {
            if (btnSend == null) return;

            if (_vm == null)
            {
                btnSend.Enabled = false;
                return;
            }

            btnSend.Enabled = _vm.CanSend;
        }

        private void RefreshHistoryLabel()
        {
            if (lblHistory == null) return;

            var vm = _vm;
            if (vm == null)
            {
                lblHistory.Text = "";
                return;
            }

            // Every entry is followed by a newline and the last one is trimmed, so ["$E","$V"]
            // becomes "$E\r\n$V", and an empty history gives an empty label.
            var sb = new System.Text.StringBuilder(256);
            for (int i = 0; i < vm.History.Count; i++)
                sb.AppendLine(vm.History[i]);

            // TrimEnd strips every trailing CR and LF, so blank entries at the end of History
            // leave no empty lines at the bottom of the label.
            lblHistory.Text = sb.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Rebuilds the grid from scratch on every catalog change. Each row's Tag holds its
        /// CommandCatalogItem, which the selection helpers read back.
        /// </summary>
        private void RefreshCatalogGrid()
        {
            if (grid == null) return;

            var vm = _vm;
            if (vm == null) return;

            // Layout is suspended for the whole rebuild, and the finally block resumes it even if
            // a row write throws.
            grid.SuspendLayout();
            try
            {
                grid.Rows.Clear();

                foreach (var ci in vm.Catalog)
                {
                    // Rows.Add creates an empty row whose cells are then filled by column index.
                    // Tag is set last, so any selection change raised during the add finds no
                    // catalog item and picks nothing.
                    int idx = grid.Rows.Add();

                    // Falls through Display, Name and Send to the localized no-title text, so a
                    // visible cell is never blank.
                    string display = FirstNonEmpty(ci.Display, ci.Name, ci.Send, UiText.Command_Catalog_NoTitle);

                    grid.Rows[idx].Cells[colDisplay.Index].Value = display;
                    grid.Rows[idx].Cells[colName.Index].Value = ci.Name ?? "";
                    grid.Rows[idx].Cells[colSend.Index].Value = ci.Send ?? "";
                    grid.Rows[idx].Cells[colReceive.Index].Value = ci.Receive ?? "";
                    grid.Rows[idx].Cells[colOverview.Index].Value = ci.Overview ?? "";

                    grid.Rows[idx].Tag = ci;
                }

                // ここで 0行目を current/selected にする操作は、カタログ再生成の初期化のみ。
                // ユーザー選択ではないので、SelectionChanged からの入力反映は抑止する。
                WithCatalogPickSuppressed(() =>
                {
                    // Row 0 is made current through its colDisplay cell, because the current cell
                    // must be visible and the other columns are hidden.
                    if (grid.Rows.Count > 0)
                    {
                        grid.ClearSelection();
                        grid.Rows[0].Selected = true;
                        grid.CurrentCell = grid.Rows[0].Cells[colDisplay.Index];
                    }
                    else
                    {
                        grid.ClearSelection();
                        grid.CurrentCell = null;
                    }
                });

                // A rebuild also clears the typed command, both in the box and in the view model.
                SetInputToTextBoxAndVm("");
                // Called outside the selection block so the details match row 0, or clear when the
                // catalog is empty. This holds even if the selection did not change and
                // SelectionChanged did not fire.
                ApplySelectedRowToDetails();
            }
            finally
            {
                // ResumeLayout(true) forces an immediate layout of the rebuilt rows.
                grid.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Reads the item through GetSelectedCatalogItem. No selection, or a row without a catalog
        /// item, clears all four detail fields.
        /// </summary>
        private void ApplySelectedRowToDetails()
        {
            var ci = GetSelectedCatalogItem();
            if (ci == null)
            {
                ClearDetails();
                return;
            }

            // Name falls back to Display, and to an empty string when both are blank.
            if (txtName != null) txtName.Text = FirstNonEmpty(ci.Name, ci.Display);
            if (txtSend != null) txtSend.Text = ci.Send ?? "";
            if (txtReceive != null) txtReceive.Text = ci.Receive ?? "";
            if (txtOverview != null) txtOverview.Text = ci.Overview ?? "";
        }

        private void ClearDetails()
        {
            if (txtName != null) txtName.Text = "";
            if (txtSend != null) txtSend.Text = "";
            if (txtReceive != null) txtReceive.Text = "";
            if (txtOverview != null) txtOverview.Text = "";
        }

        /// <summary>
        /// Reached from SelectionChanged when picking is both armed and allowed, and from a
        /// double-click. Does nothing when no row resolves to a catalog item.
        /// </summary>
        private void PickSelectedCatalogToInput()
        {
            if (txtCommand == null) return;

            var vm = _vm;
            if (vm == null) return;

            var ci = GetSelectedCatalogItem();
            if (ci == null) return;

            // The view model decides the resulting Input; the box just shows it afterwards.
            vm.PickFromCatalog(ci);

            // Written under binding, so the TextChanged handler does not echo the view model's
            // value back into Input.
            WithBinding(() =>
            {
                txtCommand.Text = vm.Input;
            });

            FocusCommandTail();
        }

        /// <summary>
        /// Tries CurrentRow, then the current cell's row, then the first selected row, then the
        /// first selected cell's row; a row whose Tag is not a catalog item gives null.
        /// </summary>
        private CommandCatalogItem GetSelectedCatalogItem()
        {
            if (grid == null) return null;

            var row = grid.CurrentRow;
            if (row == null)
            {
                row = grid.CurrentCell?.OwningRow;
                if (row == null)
                {
                    row = (grid.SelectedRows.Count > 0) ? grid.SelectedRows[0] : null;
                    if (row == null)
                        row = (grid.SelectedCells.Count > 0) ? grid.SelectedCells[0].OwningRow : null;
                }
            }

            return row?.Tag as CommandCatalogItem;
        }

        /// <summary>
        /// Stops at the first row in grid order whose normalized Send equals or starts with cmd, or
        /// whose Display equals it, all ignoring case; for example "$E" matches a Send of "$E↓". If
        /// nothing matches, the selection is left unchanged.
        /// </summary>
        private void SelectCatalogRowByCommand(string cmd)
        {
            if (grid == null) return;
            if (string.IsNullOrWhiteSpace(cmd)) return;

            // The command is trimmed once, so " $E " matches the same rows as "$E". Display is
            // compared as it stands, without trimming.
            cmd = cmd.Trim();

            for (int i = 0; i < grid.Rows.Count; i++)
            {
                var row = grid.Rows[i];
                var ci = row?.Tag as CommandCatalogItem;
                if (ci == null) continue;

                var send = NormalizeSendForCompare(ci.Send);
                // A row with a blank Send is skipped, even if its Display equals cmd.
                if (send.Length == 0) continue;

                var display = ci.Display ?? "";
                // StartsWith also matches longer commands, so "$E" would stop at a "$EX" row
                // placed before the exact "$E" row.
                if (send.Equals(cmd, StringComparison.OrdinalIgnoreCase) ||
                    send.StartsWith(cmd, StringComparison.OrdinalIgnoreCase) ||
                    display.Equals(cmd, StringComparison.OrdinalIgnoreCase))
                {
                    WithCatalogPickSuppressed(() =>
                    {
                        grid.ClearSelection();
                        row.Selected = true;
                        grid.CurrentCell = row.Cells[colDisplay.Index];
                    });

                    // Called explicitly because, when the matched row was already selected,
                    // SelectionChanged may not fire and the details would not refresh.
                    ApplySelectedRowToDetails();
                    return;
                }
            }
        }

        /// <summary>
        /// Example: " $E↓\r\n" is trimmed to "$E↓", loses the marker and becomes "$E".
        /// </summary>
        private static string NormalizeSendForCompare(string send)
        {
            var s = (send ?? string.Empty).Trim();
            if (s.Length == 0) return "";

            // 表示用にくっついている ↓ を比較から除外
            s = s.Replace("↓", "");
            // CR and LF are removed anywhere in the string, so a multi-line Send compares as one
            // line.
            s = s.Replace("\r", "");
            s = s.Replace("\n", "");
            return s.Trim();
        }

        private Size CaptureDesignClientSize()
        {
            var size = ClientSize;
            if (size.Width > 0 && size.Height > 0)
                return size;

            // When ClientSize is still empty, the outer size is used instead, clamped to at least
            // 1 in each dimension.
            return new Size(Math.Max(1, Width), Math.Max(1, Height));
        }

        private void ToggleRightPane()
        {
            // A missing layout control makes the toggle do nothing, so _rightVisible stays in step
            // with what is shown.
            if (tlMain == null || grpCommands == null || btnToggleRight == null)
                return;

            // Caches the width only while the pane is shown and laid out, so a hidden zero-width
            // group never replaces a good value.
            if (_rightVisible && grpCommands.Visible && grpCommands.Width > 0)
                _rightPaneWidthCache = grpCommands.Width;

            // Flipped before the sizing helpers run, because GetDesiredClientWidth reads the new
            // state.
            _rightVisible = !_rightVisible;

            // The using block ends the redraw scope even when a step inside it throws.
            using (new NativeUser32.RedrawScope(GetToggleFreezeTarget()))
            {
                grpCommands.Visible = _rightVisible;
                btnToggleRight.Text = _rightVisible ? "◀" : "▶";

                // Column 1, the 32-pixel toggle strip, is never changed; columns 0 and 2 swap
                // between 50/50 and 100/0.
                if (tlMain.ColumnStyles.Count >= 3)
                {
                    // SizeType is set to Percent every time, so column 0 takes the remaining
                    // width: half while shown, all of it while collapsed.
                    tlMain.ColumnStyles[0].SizeType = SizeType.Percent;
                    tlMain.ColumnStyles[0].Width = _rightVisible ? 50 : 100;

                    tlMain.ColumnStyles[2].SizeType = _rightVisible ? SizeType.Percent : SizeType.Absolute;
                    tlMain.ColumnStyles[2].Width = _rightVisible ? 50 : 0;
                }

                // Resizing comes after the column styles change, so the host size is computed for
                // the new pane state.
                ApplyToggleSize();
            }
        }

        private int GetDesiredClientWidth()
        {
            // 折りたたみ時は、再度開くときに左右50/50へ戻るよう
            // 設計時の full width から「半分サイズ」を引いた幅を使う。
            int fullWidth = Math.Max(1, _designClientSize.Width);
            // While shown, the full captured width is restored, which brings back the 50/50 split.
            if (_rightVisible)
                return fullWidth;

            // With the default 1040 width and no cache, the estimate is (1040 - 32) / 2 = 504 and
            // the result is 536. With a cached 498 it is 542. MinimumSize.Width, 400, is the lower
            // bound.
            int rightDesignWidth = _rightPaneWidthCache > 0
                ? _rightPaneWidthCache
                : Math.Max(0, (fullWidth - 32) / 2); // midToggle(32) を除いた概算

            // MinimumSize.Width is 400 from the designer; a zero minimum falls back to 1.
            return Math.Max(MinimumSize.Width > 0 ? MinimumSize.Width : 1, fullWidth - rightDesignWidth);
        }

        private int GetDesiredClientHeight()
        {
            // 開くときに下に隠れないよう、設計時の高さへ戻す。
            return Math.Max(1, _designClientSize.Height);
        }

        private void ApplyToggleSize()
        {
            if (IsDisposed) return;

            int desiredClientWidth = GetDesiredClientWidth();
            int desiredClientHeight = GetDesiredClientHeight();

            // A floating view sets its float window's size, adding the window's extra width and
            // height over the view so the view's client area hits the target.
            if (DockState == DockState.Float)
            {
                // DockHandler, FloatPane and FloatWindow may each be null. In that case the code
                // falls through to the ClientSize branch below.
                var floatWindow = DockHandler?.FloatPane?.FloatWindow;
                if (floatWindow != null && !floatWindow.IsDisposed)
                {
                    // Example: a float window of 1056 by 519 holding a 1040 by 480 view gives
                    // deltas of 16 and 39. A collapsed target of 536 by 480 then becomes 552 by
                    // 519.
                    int deltaW = floatWindow.Width - Width;
                    int deltaH = floatWindow.Height - Height;

                    var targetSize = new Size(
                        desiredClientWidth + deltaW,
                        desiredClientHeight + deltaH);

                    // Returns when the size already matches, so no redundant resize is made.
                    if (floatWindow.Size == targetSize)
                        return;

                    // A failed resize is ignored and the window keeps its size.
                    try { floatWindow.Size = targetSize; }
                    catch { }
                    return;
                }
            }

            // Other dock states keep the size set by the dock panel.
            if (DockState == DockState.Document || DockState == DockState.Float)
            {
                // The Float case here covers a floating view whose float window is missing or
                // disposed.
                try { ClientSize = new Size(desiredClientWidth, desiredClientHeight); }
                catch { }
            }
        }

        /// <summary>
        /// Reports the same width and height that ApplyToggleSize targets, so a newly floated
        /// window matches the current pane state.
        /// </summary>
        protected override bool TryGetPreferredFloatClientSize(out Size clientSize)
        {
            clientSize = new Size(GetDesiredClientWidth(), GetDesiredClientHeight());
            // The width is at least 1 and the height at least 1, so this always returns true.
            return clientSize.Width > 0 && clientSize.Height > 0;
        }
        /// <summary>
        /// Sets captions only and touches neither the catalog nor the input, so it works without a
        /// view model.
        /// </summary>
        private void ApplyUiTextToControls()
        {
            if (btnHistoryClear != null) btnHistoryClear.Text = UiText.Command_History_Clear;
            if (btnSend != null) btnSend.Text = UiText.Command_View_SendButton;
            if (lblHistoryTitle != null) lblHistoryTitle.Text = UiText.StatusView_Label_History;

            if (grpCommands != null) grpCommands.Text = UiText.Command_View_Group_CommandCatalog;
            if (lblNameCaption != null) lblNameCaption.Text = UiText.Command_Catalog_Col_Name;
            if (lblSendCaption != null) lblSendCaption.Text = UiText.Command_Catalog_Col_Send;
            if (lblReceiveCaption != null) lblReceiveCaption.Text = UiText.Command_Catalog_Col_Receive;
            // label2 captions the overview text box, and label1 holds the note about the ↓ marker.
            if (label2 != null) label2.Text = UiText.Command_Catalog_Col_Overview;

            if (label1 != null) label1.Text = UiText.Command_Catalog_Note_DownArrowIsCR;

            // Header text is set on the hidden columns too, which keeps all five in step with the
            // catalog captions.
            if (grid != null)
            {
                if (colDisplay != null) colDisplay.HeaderText = UiText.Command_Catalog_Col_Display;
                if (colName != null) colName.HeaderText = UiText.Command_Catalog_Col_Name;
                if (colSend != null) colSend.HeaderText = UiText.Command_Catalog_Col_Send;
                if (colReceive != null) colReceive.HeaderText = UiText.Command_Catalog_Col_Receive;
                if (colOverview != null) colOverview.HeaderText = UiText.Command_Catalog_Col_Overview;
            }
        }

        /// <summary>
        /// Relocalizing the catalog ends in RefreshCatalogGrid, so a language change also clears
        /// the typed command and selects row 0.
        /// </summary>
        protected override void ApplyUiTextCore()
        {
            // The window title comes from AppText, while the control captions come from UiText.
            Text = AppText.Dialog_Title_Command;
            ApplyUiTextToControls();
            ApplyDeveloperWaitVisibility();

            var vm = _vm;
            if (vm == null) return;
            // The catalog is relocalized before the grid is rebuilt, so the rows show the new
            // language.
            vm.RelocalizeCatalog();
            RefreshCatalogGrid();
        }

        /// <summary>
        /// Skips a disposed view. The label write itself goes through Ui, so this can be called
        /// from any thread.
        /// </summary>
        public override void SetHeaderConnectionText(string text)
        {
            if (IsDisposed) return;
            // The connection text goes through ConnectionHeaderText.Normalize before it is shown.
            Ui(() => lblConn.Text = ConnectionHeaderText.Normalize(text));
        }

        /// <summary>
        /// Whitespace-only strings count as empty; if none qualify, the result is "".
        /// </summary>
        private static string FirstNonEmpty(params string[] items)
        {
            if (items == null) return "";
            for (int i = 0; i < items.Length; i++)
            {
                var s = items[i];
                if (!string.IsNullOrWhiteSpace(s)) return s;
            }
            return "";
        }

        /// <summary>
        /// When disposing is false, only the base class is disposed and components is left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            // Called off the UI thread with a live handle, disposal is posted to the UI thread and
            // this call returns at once; any error there is swallowed.
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
                try
                {
                    BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            components?.Dispose();
                            base.Dispose(true);
                        }
                        catch
                        {
                        }
                    }));
                }
                catch
                {
                }
                return;
            }

            // On the UI thread, or when no handle exists, disposal runs inline before the call
            // returns.
            if (components != null) components.Dispose();
            base.Dispose(true);
        }

        /// <summary>
        /// Builds a header bar with the connection label, the quick buttons and the hidden wait
        /// controls. Below it, tlMain has three columns at 50%, 32 px and 50%: history and send on
        /// the left, the toggle strip, then the catalog group. ToggleRightPane depends on that
        /// column order. The grid shows only colDisplay; the hidden columns still receive values in
        /// RefreshCatalogGrid.
        /// </summary>
        private void InitializeComponent()
        {
            var headerStyle = new DataGridViewCellStyle();
            var cellStyle = new DataGridViewCellStyle();
            var rowHeaderStyle = new DataGridViewCellStyle();
            var displayStyle = new DataGridViewCellStyle();
            var nameStyle = new DataGridViewCellStyle();
            var sendStyle = new DataGridViewCellStyle();
            var receiveStyle = new DataGridViewCellStyle();
            var overviewStyle = new DataGridViewCellStyle();
            lblConn = new Label();
            pnlCommandBar = new Panel();
            flpQuick = new FlowLayoutPanel();
            tableLayoutPanel1 = new TableLayoutPanel();
            btnQe = new Button();
            btnQv = new Button();
            btnQf = new Button();
            btnQo = new Button();
            waitCheckBox = new CheckBox();
            waitTextBox = new TextBox();
            waitUnitLabel = new Label();
            tlMain = new TableLayoutPanel();
            pnlHistoryHost = new Panel();
            tlHistoryArea = new TableLayoutPanel();
            tlSend = new TableLayoutPanel();
            txtCommand = new TextBox();
            btnSend = new Button();
            lblHistoryTitle = new Label();
            btnHistoryClear = new Button();
            pnlHistory = new Panel();
            lblHistory = new Label();
            grpCommands = new GroupBox();
            pnlDetails = new Panel();
            tlDetails = new TableLayoutPanel();
            label1 = new Label();
            txtOverview = new TextBox();
            txtReceive = new TextBox();
            txtSend = new TextBox();
            label2 = new Label();
            lblReceiveCaption = new Label();
            lblSendCaption = new Label();
            lblNameCaption = new Label();
            txtName = new TextBox();
            grid = new DataGridView();
            colDisplay = new DataGridViewTextBoxColumn();
            colName = new DataGridViewTextBoxColumn();
            colSend = new DataGridViewTextBoxColumn();
            colReceive = new DataGridViewTextBoxColumn();
            colOverview = new DataGridViewTextBoxColumn();
            pnlMidToggle = new Panel();
            btnToggleRight = new Button();
            tlRoot = new TableLayoutPanel();
            pnlCommandBar.SuspendLayout();
            flpQuick.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tlMain.SuspendLayout();
            pnlHistoryHost.SuspendLayout();
            tlHistoryArea.SuspendLayout();
            tlSend.SuspendLayout();
            pnlHistory.SuspendLayout();
            grpCommands.SuspendLayout();
            pnlDetails.SuspendLayout();
            tlDetails.SuspendLayout();
            ((ISupportInitialize)grid).BeginInit();
            pnlMidToggle.SuspendLayout();
            tlRoot.SuspendLayout();
            SuspendLayout();
            // 
            // lblConn
            // 
            lblConn.AutoEllipsis = true;
            lblConn.BackColor = Color.Transparent;
            lblConn.Dock = DockStyle.Left;
            lblConn.ForeColor = Color.FromArgb(32, 32, 32);
            lblConn.Location = new Point(0, 0);
            lblConn.Margin = new Padding(0);
            lblConn.Name = "lblConn";
            lblConn.Padding = new Padding(6, 0, 6, 0);
            lblConn.Size = new Size(180, 40);
            lblConn.TabIndex = 0;
            lblConn.Tag = "bar:header role:conn";
            lblConn.Text = "COM?";
            lblConn.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pnlCommandBar
            // 
            pnlCommandBar.BackColor = Color.FromArgb(247, 250, 252);
            pnlCommandBar.Controls.Add(flpQuick);
            pnlCommandBar.Controls.Add(lblConn);
            pnlCommandBar.Dock = DockStyle.Top;
            pnlCommandBar.ForeColor = Color.FromArgb(32, 32, 32);
            pnlCommandBar.Location = new Point(0, 0);
            pnlCommandBar.Margin = new Padding(0);
            pnlCommandBar.Name = "pnlCommandBar";
            pnlCommandBar.Size = new Size(1040, 40);
            pnlCommandBar.TabIndex = 1;
            pnlCommandBar.Tag = "bar:header";
            // 
            // flpQuick
            // 
            flpQuick.AutoScroll = true;
            flpQuick.BackColor = Color.FromArgb(247, 250, 252);
            flpQuick.Controls.Add(tableLayoutPanel1);
            flpQuick.Dock = DockStyle.Fill;
            flpQuick.ForeColor = Color.FromArgb(32, 32, 32);
            flpQuick.Location = new Point(180, 0);
            flpQuick.Margin = new Padding(0);
            flpQuick.MinimumSize = new Size(0, 32);
            flpQuick.Name = "flpQuick";
            flpQuick.Size = new Size(860, 40);
            flpQuick.TabIndex = 2;
            flpQuick.Tag = "bar:header";
            flpQuick.WrapContents = false;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.BackColor = Color.Transparent;
            tableLayoutPanel1.ColumnCount = 8;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 72F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(btnQe, 0, 0);
            tableLayoutPanel1.Controls.Add(btnQv, 1, 0);
            tableLayoutPanel1.Controls.Add(btnQf, 2, 0);
            tableLayoutPanel1.Controls.Add(btnQo, 3, 0);
            tableLayoutPanel1.Controls.Add(waitCheckBox, 4, 0);
            tableLayoutPanel1.Controls.Add(waitTextBox, 5, 0);
            tableLayoutPanel1.Controls.Add(waitUnitLabel, 6, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            tableLayoutPanel1.Location = new Point(0, 6);
            tableLayoutPanel1.Margin = new Padding(0, 6, 0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
            tableLayoutPanel1.Size = new Size(401, 29);
            tableLayoutPanel1.TabIndex = 8;
            tableLayoutPanel1.Tag = "bar:header";
            // 
            // btnQe
            // 
            btnQe.AutoSize = true;
            btnQe.BackColor = Color.FromArgb(247, 250, 252);
            btnQe.Dock = DockStyle.Fill;
            btnQe.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnQe.FlatAppearance.BorderSize = 0;
            btnQe.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnQe.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnQe.FlatStyle = FlatStyle.Flat;
            btnQe.ForeColor = Color.FromArgb(32, 32, 32);
            btnQe.Location = new Point(6, 0);
            btnQe.Margin = new Padding(6, 0, 6, 0);
            btnQe.MinimumSize = new Size(0, 22);
            btnQe.Name = "btnQe";
            btnQe.Size = new Size(38, 29);
            btnQe.TabIndex = 4;
            btnQe.Tag = "theme:border=hover";
            btnQe.Text = "$E";
            btnQe.UseVisualStyleBackColor = false;
            // 
            // btnQv
            // 
            btnQv.AutoSize = true;
            btnQv.BackColor = Color.FromArgb(247, 250, 252);
            btnQv.Dock = DockStyle.Fill;
            btnQv.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnQv.FlatAppearance.BorderSize = 0;
            btnQv.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnQv.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnQv.FlatStyle = FlatStyle.Flat;
            btnQv.ForeColor = Color.FromArgb(32, 32, 32);
            btnQv.Location = new Point(56, 0);
            btnQv.Margin = new Padding(6, 0, 6, 0);
            btnQv.MinimumSize = new Size(0, 22);
            btnQv.Name = "btnQv";
            btnQv.Size = new Size(38, 29);
            btnQv.TabIndex = 5;
            btnQv.Tag = "theme:border=hover";
            btnQv.Text = "$V";
            btnQv.UseVisualStyleBackColor = false;
            // 
            // btnQf
            // 
            btnQf.AutoSize = true;
            btnQf.BackColor = Color.FromArgb(247, 250, 252);
            btnQf.Dock = DockStyle.Fill;
            btnQf.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnQf.FlatAppearance.BorderSize = 0;
            btnQf.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnQf.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnQf.FlatStyle = FlatStyle.Flat;
            btnQf.ForeColor = Color.FromArgb(32, 32, 32);
            btnQf.Location = new Point(106, 0);
            btnQf.Margin = new Padding(6, 0, 6, 0);
            btnQf.MinimumSize = new Size(0, 22);
            btnQf.Name = "btnQf";
            btnQf.Size = new Size(38, 29);
            btnQf.TabIndex = 6;
            btnQf.Tag = "theme:border=hover";
            btnQf.Text = "$F";
            btnQf.UseVisualStyleBackColor = false;
            // 
            // btnQo
            // 
            btnQo.AutoSize = true;
            btnQo.BackColor = Color.FromArgb(247, 250, 252);
            btnQo.Dock = DockStyle.Fill;
            btnQo.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnQo.FlatAppearance.BorderSize = 0;
            btnQo.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnQo.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnQo.FlatStyle = FlatStyle.Flat;
            btnQo.ForeColor = Color.FromArgb(32, 32, 32);
            btnQo.Location = new Point(156, 0);
            btnQo.Margin = new Padding(6, 0, 6, 0);
            btnQo.MinimumSize = new Size(0, 22);
            btnQo.Name = "btnQo";
            btnQo.Size = new Size(38, 29);
            btnQo.TabIndex = 7;
            btnQo.Tag = "theme:border=hover";
            btnQo.Text = "$O";
            btnQo.UseVisualStyleBackColor = false;
            // 
            // waitCheckBox
            // 
            waitCheckBox.AutoSize = true;
            waitCheckBox.Dock = DockStyle.Fill;
            waitCheckBox.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            waitCheckBox.Location = new Point(212, 5);
            waitCheckBox.Margin = new Padding(12, 5, 0, 0);
            waitCheckBox.Name = "waitCheckBox";
            waitCheckBox.Size = new Size(71, 24);
            waitCheckBox.TabIndex = 8;
            waitCheckBox.Text = "wait ：";
            waitCheckBox.UseVisualStyleBackColor = true;
            waitCheckBox.Visible = false;
            // 
            // waitTextBox
            // 
            waitTextBox.Dock = DockStyle.Fill;
            waitTextBox.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            waitTextBox.Location = new Point(289, 2);
            waitTextBox.Margin = new Padding(6, 2, 0, 2);
            waitTextBox.Name = "waitTextBox";
            waitTextBox.Size = new Size(66, 25);
            waitTextBox.TabIndex = 9;
            waitTextBox.Text = "10";
            waitTextBox.Visible = false;
            // 
            // waitUnitLabel
            // 
            waitUnitLabel.AutoSize = true;
            waitUnitLabel.Dock = DockStyle.Fill;
            waitUnitLabel.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            waitUnitLabel.Location = new Point(361, 0);
            waitUnitLabel.Margin = new Padding(6, 0, 0, 0);
            waitUnitLabel.Name = "waitUnitLabel";
            waitUnitLabel.Size = new Size(40, 29);
            waitUnitLabel.TabIndex = 10;
            waitUnitLabel.Text = "msec";
            waitUnitLabel.TextAlign = ContentAlignment.MiddleLeft;
            waitUnitLabel.Visible = false;
            // 
            // tlMain
            // 
            tlMain.BackColor = Color.FromArgb(245, 245, 245);
            tlMain.ColumnCount = 3;
            tlMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32F));
            tlMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlMain.Controls.Add(pnlHistoryHost, 0, 0);
            tlMain.Controls.Add(grpCommands, 2, 0);
            tlMain.Controls.Add(pnlMidToggle, 1, 0);
            tlMain.Dock = DockStyle.Fill;
            tlMain.ForeColor = Color.FromArgb(32, 32, 32);
            tlMain.Location = new Point(0, 0);
            tlMain.Margin = new Padding(0);
            tlMain.Name = "tlMain";
            tlMain.Padding = new Padding(6);
            tlMain.RowCount = 1;
            tlMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlMain.Size = new Size(1040, 440);
            tlMain.TabIndex = 3;
            // 
            // pnlHistoryHost
            // 
            pnlHistoryHost.BackColor = Color.FromArgb(245, 245, 245);
            pnlHistoryHost.Controls.Add(tlHistoryArea);
            pnlHistoryHost.Dock = DockStyle.Fill;
            pnlHistoryHost.ForeColor = Color.FromArgb(32, 32, 32);
            pnlHistoryHost.Location = new Point(6, 6);
            pnlHistoryHost.Margin = new Padding(0);
            pnlHistoryHost.Name = "pnlHistoryHost";
            pnlHistoryHost.Size = new Size(498, 428);
            pnlHistoryHost.TabIndex = 0;
            // 
            // tlHistoryArea
            // 
            tlHistoryArea.BackColor = Color.FromArgb(245, 245, 245);
            tlHistoryArea.ColumnCount = 2;
            tlHistoryArea.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlHistoryArea.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 126F));
            tlHistoryArea.Controls.Add(tlSend, 0, 0);
            tlHistoryArea.Controls.Add(lblHistoryTitle, 0, 1);
            tlHistoryArea.Controls.Add(btnHistoryClear, 1, 1);
            tlHistoryArea.Controls.Add(pnlHistory, 0, 2);
            tlHistoryArea.Dock = DockStyle.Fill;
            tlHistoryArea.ForeColor = Color.FromArgb(32, 32, 32);
            tlHistoryArea.Location = new Point(0, 0);
            tlHistoryArea.Margin = new Padding(0);
            tlHistoryArea.Name = "tlHistoryArea";
            tlHistoryArea.RowCount = 3;
            tlHistoryArea.RowStyles.Add(new RowStyle());
            tlHistoryArea.RowStyles.Add(new RowStyle());
            tlHistoryArea.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlHistoryArea.Size = new Size(498, 428);
            tlHistoryArea.TabIndex = 1;
            // 
            // tlSend
            // 
            tlSend.BackColor = Color.FromArgb(245, 245, 245);
            tlSend.ColumnCount = 2;
            tlHistoryArea.SetColumnSpan(tlSend, 2);
            tlSend.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlSend.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 126F));
            tlSend.Controls.Add(txtCommand, 0, 0);
            tlSend.Controls.Add(btnSend, 1, 0);
            tlSend.Dock = DockStyle.Fill;
            tlSend.ForeColor = Color.FromArgb(32, 32, 32);
            tlSend.Location = new Point(0, 0);
            tlSend.Margin = new Padding(0);
            tlSend.Name = "tlSend";
            tlSend.RowCount = 1;
            tlSend.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlSend.Size = new Size(498, 32);
            tlSend.TabIndex = 0;
            // 
            // txtCommand
            // 
            txtCommand.BackColor = Color.White;
            txtCommand.Dock = DockStyle.Fill;
            txtCommand.ForeColor = Color.FromArgb(32, 32, 32);
            txtCommand.Location = new Point(6, 0);
            txtCommand.Margin = new Padding(6, 0, 0, 0);
            txtCommand.Name = "txtCommand";
            txtCommand.Size = new Size(366, 25);
            txtCommand.TabIndex = 0;
            // 
            // btnSend
            // 
            btnSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSend.BackColor = Color.FromArgb(247, 250, 252);
            btnSend.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnSend.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnSend.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnSend.FlatStyle = FlatStyle.Flat;
            btnSend.ForeColor = Color.FromArgb(32, 32, 32);
            btnSend.Location = new Point(372, 0);
            btnSend.Margin = new Padding(0);
            btnSend.MinimumSize = new Size(126, 32);
            btnSend.Name = "btnSend";
            btnSend.Size = new Size(126, 32);
            btnSend.TabIndex = 1;
            btnSend.Tag = "role:cmd-xxx theme:border=always";
            btnSend.Text = "送信";
            btnSend.UseVisualStyleBackColor = false;
            // 
            // lblHistoryTitle
            // 
            lblHistoryTitle.BackColor = Color.Transparent;
            lblHistoryTitle.Dock = DockStyle.Fill;
            lblHistoryTitle.ForeColor = Color.FromArgb(32, 32, 32);
            lblHistoryTitle.Location = new Point(6, 32);
            lblHistoryTitle.Margin = new Padding(6, 0, 6, 0);
            lblHistoryTitle.Name = "lblHistoryTitle";
            lblHistoryTitle.Size = new Size(360, 35);
            lblHistoryTitle.TabIndex = 2;
            lblHistoryTitle.Text = "履歴";
            lblHistoryTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnHistoryClear
            // 
            btnHistoryClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnHistoryClear.BackColor = Color.FromArgb(247, 250, 252);
            btnHistoryClear.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnHistoryClear.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnHistoryClear.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnHistoryClear.FlatStyle = FlatStyle.Flat;
            btnHistoryClear.ForeColor = Color.FromArgb(32, 32, 32);
            btnHistoryClear.Location = new Point(372, 32);
            btnHistoryClear.Margin = new Padding(0);
            btnHistoryClear.MinimumSize = new Size(126, 32);
            btnHistoryClear.Name = "btnHistoryClear";
            btnHistoryClear.Size = new Size(126, 32);
            btnHistoryClear.TabIndex = 2;
            btnHistoryClear.Tag = "role:cmd-xxx theme:border=always";
            btnHistoryClear.Text = "履歴クリア";
            btnHistoryClear.UseVisualStyleBackColor = false;
            // 
            // pnlHistory
            // 
            pnlHistory.AutoScroll = true;
            pnlHistory.BackColor = Color.FromArgb(245, 245, 245);
            tlHistoryArea.SetColumnSpan(pnlHistory, 2);
            pnlHistory.Controls.Add(lblHistory);
            pnlHistory.Dock = DockStyle.Fill;
            pnlHistory.ForeColor = Color.FromArgb(32, 32, 32);
            pnlHistory.Location = new Point(0, 67);
            pnlHistory.Margin = new Padding(0);
            pnlHistory.Name = "pnlHistory";
            pnlHistory.Padding = new Padding(6);
            pnlHistory.Size = new Size(498, 361);
            pnlHistory.TabIndex = 1;
            // 
            // lblHistory
            // 
            lblHistory.AutoSize = true;
            lblHistory.BackColor = Color.Transparent;
            lblHistory.Dock = DockStyle.Top;
            lblHistory.Font = new Font("Segoe UI", 10.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblHistory.ForeColor = Color.FromArgb(32, 32, 32);
            lblHistory.Location = new Point(6, 6);
            lblHistory.Margin = new Padding(0);
            lblHistory.Name = "lblHistory";
            lblHistory.Size = new Size(0, 19);
            lblHistory.TabIndex = 0;
            // 
            // grpCommands
            // 
            grpCommands.BackColor = Color.FromArgb(245, 245, 245);
            grpCommands.Controls.Add(pnlDetails);
            grpCommands.Controls.Add(grid);
            grpCommands.Dock = DockStyle.Fill;
            grpCommands.ForeColor = Color.FromArgb(32, 32, 32);
            grpCommands.Location = new Point(536, 6);
            grpCommands.Margin = new Padding(0);
            grpCommands.Name = "grpCommands";
            grpCommands.Padding = new Padding(6);
            grpCommands.Size = new Size(498, 428);
            grpCommands.TabIndex = 1;
            grpCommands.TabStop = false;
            grpCommands.Text = "コマンド一覧";
            // 
            // pnlDetails
            // 
            pnlDetails.BackColor = Color.FromArgb(245, 245, 245);
            pnlDetails.Controls.Add(tlDetails);
            pnlDetails.Dock = DockStyle.Fill;
            pnlDetails.ForeColor = Color.FromArgb(32, 32, 32);
            pnlDetails.Location = new Point(174, 24);
            pnlDetails.Margin = new Padding(2);
            pnlDetails.Name = "pnlDetails";
            pnlDetails.Size = new Size(318, 398);
            pnlDetails.TabIndex = 5;
            // 
            // tlDetails
            // 
            tlDetails.BackColor = Color.FromArgb(245, 245, 245);
            tlDetails.ColumnCount = 2;
            tlDetails.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 84F));
            tlDetails.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlDetails.Controls.Add(label1, 0, 4);
            tlDetails.Controls.Add(txtOverview, 1, 3);
            tlDetails.Controls.Add(txtReceive, 1, 2);
            tlDetails.Controls.Add(txtSend, 1, 1);
            tlDetails.Controls.Add(label2, 0, 3);
            tlDetails.Controls.Add(lblReceiveCaption, 0, 2);
            tlDetails.Controls.Add(lblSendCaption, 0, 1);
            tlDetails.Controls.Add(lblNameCaption, 0, 0);
            tlDetails.Controls.Add(txtName, 1, 0);
            tlDetails.Dock = DockStyle.Fill;
            tlDetails.ForeColor = Color.FromArgb(32, 32, 32);
            tlDetails.Location = new Point(0, 0);
            tlDetails.Margin = new Padding(2);
            tlDetails.Name = "tlDetails";
            tlDetails.RowCount = 5;
            tlDetails.RowStyles.Add(new RowStyle());
            tlDetails.RowStyles.Add(new RowStyle());
            tlDetails.RowStyles.Add(new RowStyle());
            tlDetails.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlDetails.RowStyles.Add(new RowStyle());
            tlDetails.Size = new Size(318, 398);
            tlDetails.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.BackColor = Color.Transparent;
            tlDetails.SetColumnSpan(label1, 2);
            label1.Dock = DockStyle.Fill;
            label1.ForeColor = Color.FromArgb(32, 32, 32);
            label1.Location = new Point(2, 379);
            label1.Margin = new Padding(2, 0, 2, 0);
            label1.Name = "label1";
            label1.Size = new Size(314, 19);
            label1.TabIndex = 8;
            label1.Text = "※ 「↓」はリターンコード（13）を示します。";
            // 
            // txtOverview
            // 
            txtOverview.BackColor = Color.FromArgb(245, 245, 245);
            txtOverview.Dock = DockStyle.Fill;
            txtOverview.ForeColor = Color.FromArgb(32, 32, 32);
            txtOverview.Location = new Point(52, 208);
            txtOverview.Margin = new Padding(4, 4, 8, 4);
            txtOverview.Multiline = true;
            txtOverview.Name = "txtOverview";
            txtOverview.ReadOnly = true;
            txtOverview.ScrollBars = ScrollBars.Vertical;
            txtOverview.Size = new Size(258, 167);
            txtOverview.TabIndex = 7;
            // 
            // txtReceive
            // 
            txtReceive.BackColor = Color.FromArgb(245, 245, 245);
            txtReceive.Dock = DockStyle.Fill;
            txtReceive.ForeColor = Color.FromArgb(32, 32, 32);
            txtReceive.Location = new Point(52, 96);
            txtReceive.Margin = new Padding(4, 4, 8, 4);
            txtReceive.Multiline = true;
            txtReceive.Name = "txtReceive";
            txtReceive.ReadOnly = true;
            txtReceive.ScrollBars = ScrollBars.Vertical;
            txtReceive.Size = new Size(258, 104);
            txtReceive.TabIndex = 6;
            // 
            // txtSend
            // 
            txtSend.BackColor = Color.FromArgb(245, 245, 245);
            txtSend.Dock = DockStyle.Fill;
            txtSend.ForeColor = Color.FromArgb(32, 32, 32);
            txtSend.Location = new Point(52, 40);
            txtSend.Margin = new Padding(4, 4, 8, 4);
            txtSend.Multiline = true;
            txtSend.Name = "txtSend";
            txtSend.ReadOnly = true;
            txtSend.ScrollBars = ScrollBars.Vertical;
            txtSend.Size = new Size(258, 48);
            txtSend.TabIndex = 5;
            // 
            // label2
            // 
            label2.AutoEllipsis = true;
            label2.AutoSize = false;
            label2.BackColor = Color.Transparent;
            label2.Dock = DockStyle.Fill;
            label2.ForeColor = Color.FromArgb(32, 32, 32);
            label2.Location = new Point(0, 208);
            label2.Margin = new Padding(0, 4, 0, 2);
            label2.Name = "label2";
            label2.Size = new Size(84, 169);
            label2.TabIndex = 3;
            label2.Text = "内容";
            label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblReceiveCaption
            // 
            lblReceiveCaption.AutoEllipsis = true;
            lblReceiveCaption.AutoSize = false;
            lblReceiveCaption.BackColor = Color.Transparent;
            lblReceiveCaption.Dock = DockStyle.Fill;
            lblReceiveCaption.ForeColor = Color.FromArgb(32, 32, 32);
            lblReceiveCaption.Location = new Point(0, 96);
            lblReceiveCaption.Margin = new Padding(0, 4, 0, 2);
            lblReceiveCaption.Name = "lblReceiveCaption";
            lblReceiveCaption.Size = new Size(84, 106);
            lblReceiveCaption.TabIndex = 2;
            lblReceiveCaption.Text = "返値";
            lblReceiveCaption.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblSendCaption
            // 
            lblSendCaption.AutoEllipsis = true;
            lblSendCaption.AutoSize = false;
            lblSendCaption.BackColor = Color.Transparent;
            lblSendCaption.Dock = DockStyle.Fill;
            lblSendCaption.ForeColor = Color.FromArgb(32, 32, 32);
            lblSendCaption.Location = new Point(0, 40);
            lblSendCaption.Margin = new Padding(0, 4, 0, 2);
            lblSendCaption.Name = "lblSendCaption";
            lblSendCaption.Size = new Size(84, 50);
            lblSendCaption.TabIndex = 1;
            lblSendCaption.Text = "送信";
            lblSendCaption.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblNameCaption
            // 
            lblNameCaption.AutoEllipsis = true;
            lblNameCaption.AutoSize = false;
            lblNameCaption.BackColor = Color.Transparent;
            lblNameCaption.Dock = DockStyle.Fill;
            lblNameCaption.ForeColor = Color.FromArgb(32, 32, 32);
            lblNameCaption.Location = new Point(0, 4);
            lblNameCaption.Margin = new Padding(0, 4, 0, 2);
            lblNameCaption.Name = "lblNameCaption";
            lblNameCaption.Size = new Size(84, 30);
            lblNameCaption.TabIndex = 0;
            lblNameCaption.Text = "名称";
            lblNameCaption.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtName
            // 
            txtName.BackColor = Color.FromArgb(245, 245, 245);
            txtName.Dock = DockStyle.Fill;
            txtName.ForeColor = Color.FromArgb(32, 32, 32);
            txtName.Location = new Point(52, 4);
            txtName.Margin = new Padding(4, 4, 8, 4);
            txtName.Multiline = true;
            txtName.Name = "txtName";
            txtName.ReadOnly = true;
            txtName.ScrollBars = ScrollBars.Vertical;
            txtName.Size = new Size(258, 28);
            txtName.TabIndex = 4;
            // 
            // grid
            // 
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeColumns = false;
            grid.AllowUserToResizeRows = false;
            grid.BackgroundColor = Color.FromArgb(247, 250, 252);
            grid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = Color.FromArgb(247, 250, 252);
            headerStyle.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            headerStyle.ForeColor = Color.FromArgb(32, 32, 32);
            headerStyle.SelectionBackColor = Color.FromArgb(247, 250, 252);
            headerStyle.SelectionForeColor = Color.FromArgb(32, 32, 32);
            headerStyle.WrapMode = DataGridViewTriState.True;
            grid.ColumnHeadersDefaultCellStyle = headerStyle;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Columns.AddRange(new DataGridViewColumn[] { colDisplay, colName, colSend, colReceive, colOverview });
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = Color.FromArgb(247, 250, 252);
            cellStyle.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            cellStyle.ForeColor = Color.FromArgb(32, 32, 32);
            cellStyle.Padding = new Padding(0, 0, 30, 0);
            cellStyle.SelectionBackColor = Color.FromArgb(0, 108, 190);
            cellStyle.SelectionForeColor = Color.White;
            cellStyle.WrapMode = DataGridViewTriState.False;
            grid.DefaultCellStyle = cellStyle;
            grid.Dock = DockStyle.Left;
            grid.EnableHeadersVisualStyles = false;
            grid.GridColor = Color.FromArgb(30, 57, 74);
            grid.Location = new Point(6, 24);
            grid.Margin = new Padding(2);
            grid.MinimumSize = new Size(144, 0);
            grid.MultiSelect = false;
            grid.Name = "grid";
            grid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            rowHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeaderStyle.BackColor = Color.FromArgb(247, 250, 252);
            rowHeaderStyle.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            rowHeaderStyle.ForeColor = Color.FromArgb(32, 32, 32);
            rowHeaderStyle.SelectionBackColor = Color.FromArgb(247, 250, 252);
            rowHeaderStyle.SelectionForeColor = Color.FromArgb(32, 32, 32);
            rowHeaderStyle.WrapMode = DataGridViewTriState.True;
            grid.RowHeadersDefaultCellStyle = rowHeaderStyle;
            grid.RowHeadersVisible = false;
            grid.RowHeadersWidth = 51;
            grid.ScrollBars = ScrollBars.Vertical;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.Size = new Size(144, 398);
            grid.TabIndex = 0;
            // 
            // colDisplay
            // 
            colDisplay.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            displayStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            displayStyle.BackColor = Color.FromArgb(247, 250, 252);
            displayStyle.ForeColor = Color.FromArgb(32, 32, 32);
            displayStyle.SelectionBackColor = Color.FromArgb(0, 108, 190);
            displayStyle.SelectionForeColor = Color.White;
            displayStyle.WrapMode = DataGridViewTriState.False;
            colDisplay.DefaultCellStyle = displayStyle;
            colDisplay.HeaderText = "\u3000コマンド";
            colDisplay.MinimumWidth = 96;
            colDisplay.Name = "colDisplay";
            colDisplay.ReadOnly = true;
            // 
            // colName
            // 
            nameStyle.BackColor = Color.FromArgb(247, 250, 252);
            nameStyle.ForeColor = Color.FromArgb(32, 32, 32);
            nameStyle.SelectionBackColor = Color.FromArgb(0, 108, 190);
            nameStyle.SelectionForeColor = Color.White;
            colName.DefaultCellStyle = nameStyle;
            colName.HeaderText = "colName";
            colName.MinimumWidth = 6;
            colName.Name = "colName";
            colName.ReadOnly = true;
            colName.Visible = false;
            colName.Width = 125;
            // 
            // colSend
            // 
            sendStyle.BackColor = Color.FromArgb(247, 250, 252);
            sendStyle.ForeColor = Color.FromArgb(32, 32, 32);
            sendStyle.SelectionBackColor = Color.FromArgb(0, 108, 190);
            sendStyle.SelectionForeColor = Color.White;
            colSend.DefaultCellStyle = sendStyle;
            colSend.HeaderText = "colSend";
            colSend.MinimumWidth = 6;
            colSend.Name = "colSend";
            colSend.ReadOnly = true;
            colSend.Visible = false;
            colSend.Width = 125;
            // 
            // colReceive
            // 
            receiveStyle.BackColor = Color.FromArgb(247, 250, 252);
            receiveStyle.ForeColor = Color.FromArgb(32, 32, 32);
            receiveStyle.SelectionBackColor = Color.FromArgb(0, 108, 190);
            receiveStyle.SelectionForeColor = Color.White;
            colReceive.DefaultCellStyle = receiveStyle;
            colReceive.HeaderText = "colReceive";
            colReceive.MinimumWidth = 6;
            colReceive.Name = "colReceive";
            colReceive.ReadOnly = true;
            colReceive.Visible = false;
            colReceive.Width = 125;
            // 
            // colOverview
            // 
            overviewStyle.BackColor = Color.FromArgb(247, 250, 252);
            overviewStyle.ForeColor = Color.FromArgb(32, 32, 32);
            overviewStyle.SelectionBackColor = Color.FromArgb(0, 108, 190);
            overviewStyle.SelectionForeColor = Color.White;
            colOverview.DefaultCellStyle = overviewStyle;
            colOverview.HeaderText = "colOverview";
            colOverview.MinimumWidth = 6;
            colOverview.Name = "colOverview";
            colOverview.ReadOnly = true;
            colOverview.Visible = false;
            colOverview.Width = 125;
            // 
            // pnlMidToggle
            // 
            pnlMidToggle.BackColor = Color.FromArgb(245, 245, 245);
            pnlMidToggle.Controls.Add(btnToggleRight);
            pnlMidToggle.Dock = DockStyle.Fill;
            pnlMidToggle.ForeColor = Color.FromArgb(32, 32, 32);
            pnlMidToggle.Location = new Point(506, 8);
            pnlMidToggle.Margin = new Padding(2);
            pnlMidToggle.Name = "pnlMidToggle";
            pnlMidToggle.Size = new Size(28, 424);
            pnlMidToggle.TabIndex = 2;
            // 
            // btnToggleRight
            // 
            btnToggleRight.BackColor = Color.FromArgb(247, 250, 252);
            btnToggleRight.Dock = DockStyle.Top;
            btnToggleRight.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnToggleRight.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnToggleRight.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnToggleRight.FlatStyle = FlatStyle.Flat;
            btnToggleRight.ForeColor = Color.FromArgb(32, 32, 32);
            btnToggleRight.Location = new Point(0, 0);
            btnToggleRight.Margin = new Padding(2);
            btnToggleRight.Name = "btnToggleRight";
            btnToggleRight.Size = new Size(28, 80);
            btnToggleRight.TabIndex = 5;
            btnToggleRight.Tag = "role:cmd-xxx theme:border=always";
            btnToggleRight.Text = "◀";
            btnToggleRight.UseVisualStyleBackColor = false;
            // 
            // tlRoot
            // 
            tlRoot.BackColor = Color.FromArgb(245, 245, 245);
            tlRoot.ColumnCount = 1;
            tlRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlRoot.Controls.Add(tlMain, 0, 0);
            tlRoot.Dock = DockStyle.Fill;
            tlRoot.ForeColor = Color.FromArgb(32, 32, 32);
            tlRoot.Location = new Point(0, 40);
            tlRoot.Margin = new Padding(2);
            tlRoot.Name = "tlRoot";
            tlRoot.RowCount = 1;
            tlRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlRoot.Size = new Size(1040, 440);
            tlRoot.TabIndex = 1;
            // 
            // CommandView
            // 
            AllowDrop = true;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(245, 245, 245);
            ClientSize = new Size(1040, 480);
            Controls.Add(tlRoot);
            Controls.Add(pnlCommandBar);
            Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(2);
            MinimumSize = new Size(400, 240);
            Name = "CommandView";
            ShowHint = DockState.Float;
            TabText = "Command";
            Text = "Command";
            pnlCommandBar.ResumeLayout(false);
            flpQuick.ResumeLayout(false);
            flpQuick.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tlMain.ResumeLayout(false);
            pnlHistoryHost.ResumeLayout(false);
            tlHistoryArea.ResumeLayout(false);
            tlSend.ResumeLayout(false);
            tlSend.PerformLayout();
            pnlHistory.ResumeLayout(false);
            pnlHistory.PerformLayout();
            grpCommands.ResumeLayout(false);
            pnlDetails.ResumeLayout(false);
            tlDetails.ResumeLayout(false);
            tlDetails.PerformLayout();
            ((ISupportInitialize)grid).EndInit();
            pnlMidToggle.ResumeLayout(false);
            tlRoot.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
