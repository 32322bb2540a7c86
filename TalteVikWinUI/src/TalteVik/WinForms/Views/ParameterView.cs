/*
 * Hosts a dockable parameter screen that binds a grid to the view model's filtered Rows through a
 * BindingSource, alongside a detail editor, a description pane, filter combos and action buttons.
 * Reads, transfers, saves and initializations all go through RunBusyCore, which locks the UI, owns
 * the single cancellation source and restores the focused row by canonical number afterwards. The
 * shared _syncing flag stops programmatic changes to combos, cells and selection from re-running
 * the filter and selection handlers. Selection survives rebinds by canonical number, carried
 * through RememberFocus, ApplyFilterFromUi and RestoreSelectionAfterBinding on each
 * DataBindingComplete. Edit permission is decided per row by CanEditRow and pushed into cell
 * ReadOnly flags, tooltips and the detail editor whenever busy, unlock or view-model edit state
 * changes.
 */
namespace TalteVik.WinForms.Views {
    using System.Linq;
    using TalteVik.WinForms.ViewModels;
    using TalteVik.WinUI.Themes;

    public class ParameterView : DockChildBase {
        #region フィールド

        /// <summary>
        /// Set only by the view-model constructor. The parameterless constructor leaves it null, so
        /// public entry points test _vm before touching Vm, whose getter throws.
        /// </summary>
        private readonly ParameterViewModel _vm;
        /// <summary>
        /// One cancellation source per busy operation. RunBusyCore cancels and disposes the
        /// previous one before creating the next, and FormClosing and disposal cancel whatever is
        /// running.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;

        /// <summary>
        /// Re-entrancy guard raised while code itself changes combo data sources, the current cell
        /// or Vm.Selected. Handlers that see it return, so those programmatic changes do not re-run
        /// filtering or selection sync.
        /// </summary>
        private bool _syncing;
        /// <summary>
        /// True for the whole RunBusyCore body. While it is set, RunBusyCore refuses new work, grid
        /// hotkeys are ignored and CanEditRowBase reports every row as not editable.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Stays false until Load has initialized the view model and filters, so binding and row
        /// notifications before then do not refresh the detail editor.
        /// </summary>
        private bool _viewReadyForParamCtrl;

        /// <summary>
        /// Canonical number of the last row the user focused. RestoreSelectionAfterBinding falls
        /// back to it when no pending target is set.
        /// </summary>
        private int? _lastFocusCanonical;
        /// <summary>
        /// One-shot selection target consumed by RestoreSelectionAfterBinding. It holds a canonical
        /// number rather than a row object or grid index, because filtering rebuilds and re-indexes
        /// the grid rows.
        /// </summary>
        private int? _pendingSelectCanonical;
        /// <summary>
        /// When true, the next RestoreSelectionAfterBinding selects the first visible row instead
        /// of any pending target. RememberFocus clears it, so a user click takes precedence.
        /// </summary>
        private bool _forceSelectFirstOnBind;

        private readonly System.Windows.Forms.BindingSource _bs = new();
        private int _lastFocusColIndex = -1;

        /// <summary>
        /// Debounce state for F5 and Enter: the key, grid row and tick count of the last accepted
        /// hotkey, compared in HandleGridKeyAsync.
        /// </summary>
        private long _lastHotkeyTick;
        private System.Windows.Forms.Keys? _lastHotkeyKey;
        private int _lastHotkeyRow = -1;

        private readonly System.Windows.Forms.ToolTip _hoverTip = new();

        private ParameterMyListView? _myListView;

        private System.Windows.Forms.ContextMenuStrip? _cmsMyListRemove;
        private System.Windows.Forms.ToolStripMenuItem? _miMyListRemove;

        private bool _suppressAutoTransferPrompt;

        /// <summary>
        /// _editRejectInFlight is true from the moment a validation failure is posted until its
        /// warning box closes. _editRowIndex is the grid row whose value edit began, or -1.
        /// </summary>
        private bool _editRejectInFlight;
        private int _editRowIndex = -1;

        private System.Drawing.Font? _gridEmphasisFont;

        /// <summary>
        /// Height the four cached key icons were built for. RebuildUnlockIcons skips the rebuild
        /// while this still matches.
        /// </summary>
        private int _keyIconH;
        private bool _unlockIconRebuildPosted;
        private System.Drawing.Image? _imgLockEnabled;
        private System.Drawing.Image? _imgUnlockEnabled;
        private System.Drawing.Image? _imgLockDisabled;
        private System.Drawing.Image? _imgUnlockDisabled;

        private ParameterUiEditorHost? _paramCtrl;
        /// <summary>
        /// Interlocked flags. The first makes DisposeOwnedResources run only once; the second
        /// collapses bursts of cross-thread RowsDataApplied notifications into one posted update.
        /// </summary>
        private int _disposeOwnedOnce;
        private int _rowsDataAppliedPosted;

        /// <summary>
        /// Set on the first column build. Together with the column fields below, it lets
        /// EnsureGridColumnsBuilt return early and lets GetValueColumnIndex find the value column
        /// directly.
        /// </summary>
        private bool _gridColumnsBuilt;
        private System.Windows.Forms.DataGridViewTextBoxColumn colNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colRange;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDef;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;

        /// <summary>
        /// True while an UpdateCommentWrapWidth call is queued, so repeated panel resizes post at
        /// most one.
        /// </summary>
        private bool _commentWrapPosted;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Builds the controls only; no view model, columns or events are wired here, so the
        /// view-model overload is the one that yields a working screen.
        /// </summary>
        public ParameterView() {
            this.InitializeComponent();
            this.UpdateCommentWrapWidth();
            this.dgvParams.CurrentCellChanged += DgvParams_CurrentCellChanged;
        }

        public ParameterView(ParameterViewModel vm) : this() {
            this._vm = vm ?? throw new System.ArgumentNullException(nameof(vm));
            // Columns are built before the data source is assigned, so AutoGenerateColumns is
            // already off and binding does not add property columns of its own.
            this.EnsureGridColumnsBuilt();
            this._bs.DataSource = this._vm.Rows;
            this.dgvParams.DataSource = this._bs;
            this.WireViewEvents();
            this.SyncBottomRightLayout();
            this.SyncDetailLayoutMetrics();


            // Double buffering is switched on through reflection for the containers and grid that
            // repaint most, to cut flicker during resize and theme repaints.
            var controls_DoubleBuffered_Enable = new System.Windows.Forms.Control[] { this, this.pnlTop, this.chkUnlock, this.pnlParamCtrlHost, this.dgvParams };
            foreach (var c in controls_DoubleBuffered_Enable) { EnableDoubleBuffer(c); }

            // Tooltip timings in milliseconds: a tip appears after 300, stays for 8000, and takes
            // 100 to move between neighbouring controls. ShowAlways lets hints appear even when
            // the form is not active.
            this._hoverTip.AutoPopDelay = TalteVik.Domain.StaticValues.AppRuntimeConfig.UiToolTip.StandardVisibleMs;
            this._hoverTip.InitialDelay = TalteVik.Domain.StaticValues.AppRuntimeConfig.UiToolTip.InitialShowDelayMs;
            this._hoverTip.ReshowDelay = TalteVik.Domain.StaticValues.AppRuntimeConfig.UiToolTip.ReshowDelayMs;
            this._hoverTip.ShowAlways = true;

            this.dgvParams.ShowCellToolTips = true;
        }

        /// <summary>
        /// Caps the description label's width to the panel so that AutoSize wraps long text instead
        /// of widening the label; a maximum height of 0 leaves the height unlimited. Example: a
        /// client width of 542 gives 534, and any width under 68 is held at 60. The size is written
        /// only when it changes, which avoids an extra layout pass.
        /// </summary>
        private void UpdateCommentWrapWidth() {
            if (this.pnlComment == null || this.lblComment == null) {
                return;
            }

            var width = this.pnlComment.ClientSize.Width - 8;
            if (width < 60) {
                width = 60;
            }

            var cur = this.lblComment.MaximumSize;
            if (cur.Width != width) {
                this.lblComment.MaximumSize = new System.Drawing.Size(width, 0);
            }
        }

        /// <summary>
        /// Switches the button table between two and three rows depending on whether btnInit is
        /// visible; it runs on each VisibleChanged of that button. With the button hidden, rows 0
        /// and 1 take 50% each and row 2 becomes an absolute 0, so no empty band is left. With it
        /// visible, each row takes about a third.
        /// </summary>
        private void SyncBottomRightLayout() {
            if (this.tlButtonsGrid != null && this.tlButtonsGrid.RowStyles.Count >= 3) {
                var isInitVisible = this.btnInit != null && this.btnInit.Visible;

                // 3行目は初期化ボタン専用。非表示時は高さを常に0に固定し、下段レイアウトの崩れを防ぐ。
                this.tlButtonsGrid.RowStyles[0].SizeType = System.Windows.Forms.SizeType.Percent;
                this.tlButtonsGrid.RowStyles[1].SizeType = System.Windows.Forms.SizeType.Percent;
                this.tlButtonsGrid.RowStyles[2].SizeType = isInitVisible ? System.Windows.Forms.SizeType.Percent : System.Windows.Forms.SizeType.Absolute;

                if (isInitVisible) {
                    this.tlButtonsGrid.RowStyles[0].Height = 33.3333f;
                    this.tlButtonsGrid.RowStyles[1].Height = 33.3333f;
                    this.tlButtonsGrid.RowStyles[2].Height = 33.3333f;
                } else {
                    this.tlButtonsGrid.RowStyles[0].Height = 50f;
                    this.tlButtonsGrid.RowStyles[1].Height = 50f;
                    this.tlButtonsGrid.RowStyles[2].Height = 0f;
                }
            }

            if (this.tlLegend == null) {
                return;
            }

            // ★凡例が自動高さでズレて残るのを防ぐ
            this.tlLegend.AutoSize = false;

            // 右列の下部は凡例を満杯に広げ、罫線が見えるようにする
            this.tlLegend.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        /// <summary>
        /// Fixes the middle client row, which holds the detail editor and the buttons, at an
        /// absolute height equal to the larger of 133 and eight text lines. Example: a 19-pixel
        /// font gives 152, while a 16-pixel font gives 128, so 133 is kept. Differences under half
        /// a pixel are not written, and a layout with fewer than three rows is left alone.
        /// </summary>
        private void SyncDetailLayoutMetrics() {
            if (this.tlClient == null || this.tlClient.RowStyles.Count < 3) {
                return;
            }

            var font = this.lblCategory?.Font ?? this.Font ?? System.Windows.Forms.Control.DefaultFont;
            var lineHeight = System.Math.Max(1, font.Height);

            // コメント部は約8行分を下限にして、下部領域の上下を狭く/広くしない。
            var targetCommentHeight = System.Math.Max(133f, lineHeight * 8f);

            if (this.tlClient.RowStyles[1].SizeType != System.Windows.Forms.SizeType.Absolute) {
                this.tlClient.RowStyles[1].SizeType = System.Windows.Forms.SizeType.Absolute;
            }

            if (System.Math.Abs(this.tlClient.RowStyles[1].Height - targetCommentHeight) > 0.5f) {
                this.tlClient.RowStyles[1].Height = targetCommentHeight;
            }
        }

        /// <summary>
        /// Builds the five bound columns in code. It returns early once they are built,
        /// auto-generation is off and columns exist, so repeated calls do not duplicate them. The
        /// fill weights total 690, so on a 690-pixel grid the widths are 50, 320, 120, 80 and 120,
        /// and no column goes below its MinimumWidth. These values must stay equal to those in
        /// ResetGridColumnWidthsToDefault.
        /// </summary>
        private void EnsureGridColumnsBuilt() {
            if (this.dgvParams == null) {
                return;
            }

            if (this._gridColumnsBuilt && !this.dgvParams.AutoGenerateColumns && this.dgvParams.Columns.Count > 0) {
                return;
            }

            this._gridColumnsBuilt = true;

            // ★シーケンス開始で列が増えないようにする
            this.dgvParams.AutoGenerateColumns = false;
            // Clearing first drops any columns created earlier, so the collection always holds
            // exactly these five.
            this.dgvParams.Columns.Clear();

            // ★列幅は FillWeight の比率で全幅に配分する
            this.dgvParams.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;

            // ★見た目/挙動の初期値（Designer が無くても整う）
            this.dgvParams.AllowUserToAddRows = false;
            this.dgvParams.AllowUserToDeleteRows = false;
            this.dgvParams.AllowUserToResizeColumns = false;
            this.dgvParams.AllowUserToResizeRows = false;
            this.dgvParams.MultiSelect = false;
            this.dgvParams.RowHeadersVisible = false;
            this.dgvParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            // With cell selection and EditOnEnter, an editor opens as soon as a cell becomes
            // current. DgvParams_CellBeginEdit cancels it for rows that CanEditRow rejects, and
            // all columns except the value column are read-only.
            this.dgvParams.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            // ★編集可否は CellBeginEdit で行ごとに判定する。
            this.dgvParams.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;

            var colNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colNo.Name = "colNo";
            // DataPropertyName strings must match ParameterRowVm property names.
            // ApplyGridColumnHeaders and GetValueColumnIndex also look columns up by these same
            // strings.
            colNo.DataPropertyName = "DisplayNo";
            colNo.ReadOnly = true;
            colNo.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_No;
            colNo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            colNo.MinimumWidth = 50;
            colNo.FillWeight = 50f;

            var colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colName.Name = "colName";
            colName.DataPropertyName = "Name";
            colName.ReadOnly = true;
            colName.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Name;
            colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            colName.MinimumWidth = 160;
            colName.FillWeight = 320f;

            var colRange = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colRange.Name = "colRange";
            colRange.DataPropertyName = "Range";
            colRange.ReadOnly = true;
            colRange.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Range;
            colRange.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            colRange.MinimumWidth = 120;
            colRange.FillWeight = 120f;

            var colDef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colDef.Name = "colDef";
            colDef.DataPropertyName = "Default";
            colDef.ReadOnly = true;
            colDef.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Default;
            colDef.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            colDef.MinimumWidth = 80;
            colDef.FillWeight = 80f;

            var colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            colValue.Name = "colValue";
            colValue.DataPropertyName = "Value";
            colValue.ReadOnly = false; // ★編集可否は行ロックに連動してセル単位で制御する。
            colValue.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Value;
            colValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            colValue.MinimumWidth = 80;
            colValue.FillWeight = 120f;

            // UIから参照できるように（Load/再配線でも安定させる）
            this.colNo = colNo;
            this.colName = colName;
            this.colRange = colRange;
            this.colDef = colDef;
            this.colValue = colValue;

            this.dgvParams.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { colNo, colName, colRange, colDef, colValue });
        }


        /// <summary>
        /// Restores the fill modes, minimum widths and weights that EnsureGridColumnsBuilt sets; it
        /// is called from FormClosing. Any exception leaves the widths as they are.
        /// </summary>
        private void ResetGridColumnWidthsToDefault() {
            // 起動時の初期列幅比率へ戻す。
            if (this.dgvParams == null) { return; }
            try {
                this.dgvParams.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;

                if (this.colNo != null) {
                    this.colNo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                    this.colNo.MinimumWidth = 50;
                    this.colNo.FillWeight = 50f;
                }
                if (this.colName != null) {
                    this.colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                    this.colName.MinimumWidth = 160;
                    this.colName.FillWeight = 320f;
                }
                if (this.colRange != null) {
                    this.colRange.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                    this.colRange.MinimumWidth = 120;
                    this.colRange.FillWeight = 120f;
                }
                if (this.colDef != null) {
                    this.colDef.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                    this.colDef.MinimumWidth = 80;
                    this.colDef.FillWeight = 80f;
                }
                if (this.colValue != null) {
                    this.colValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
                    this.colValue.MinimumWidth = 80;
                    this.colValue.FillWeight = 120f;
                }

            } catch {
            }
        }

        /// <summary>ファイル保存／読込の全件走査用。正規Noの配列（VMはここへ渡さない）。</summary>
        public int[] TryGetAllCanonicalNosForFileIo() {
            // Delegates to the view model. Returns an empty array, never null, when there is no
            // view model or the call throws.
            try {
                return this._vm?.GetAllCanonicalNos() ?? System.Array.Empty<int>();
            } catch {
                return System.Array.Empty<int>();
            }
        }

        /// <summary>
        /// 他メニューが行った転送反映を、グリッド行の表示値に反映する。
        /// </summary>
        public void ApplyExternalParameterTransferApplied(
            System.Collections.Generic.IReadOnlyDictionary<int, (string plc, string file)> changes) {
            // Lets the view model merge changes written elsewhere into its rows, each keyed by int
            // with a plc and file text pair, and then refreshes the power-reset indicator. Both
            // steps swallow failures, so the caller is never interrupted.
            if (this.IsDisposed) {
                return;
            }

            if (this._vm == null) {
                return;
            }

            try {
                this._vm.ApplyExternalTransferApplied(changes);
            } catch {
            }

            try {
                this.SyncResetCheckerLed();
            } catch {
            }
        }

        /// <summary>
        /// フィルタUIを初期化し、行が未作成なら初期化とフィルタ適用を行ってから全件読込を行う。
        /// </summary>
        public System.Threading.Tasks.Task ReloadAllFromDeviceAsync() {
            // Runs on the UI thread through UiInvokeAsync. The filter combos are initialized first
            // so that ApplyFilterFromUi can read their selection. If a busy operation is already
            // running, RunBusyCore returns false and no read happens.
            return this.UiInvokeAsync(async () => {
                this.InitializeCategoryUi();
                this.InitializeSpecUi();

                await this.RunBusyCore(null, async ct => {
                    // Rows が未作成なら先に初期化（クリア直後はここ）。
                    if (this.Vm.Rows.Count == 0) {
                        await this.Vm.InitializeAsync(ct);
                        this.ApplyFilterFromUi(preserveSelection: false);
                    }

                    await this.Vm.ReadAllAsync(ct, false);
                });
            });
        }

        /// <summary>
        /// Normalizes the text once, then writes it to the label and to the open My-list window on
        /// the UI thread. An off-thread call posts the update and returns at once, and the posted
        /// action checks for disposal again.
        /// </summary>
        public override void SetHeaderConnectionText(string text) {
            if (this.IsDisposed) {
                return;
            }

            var normalized = TalteVik.Domain.ValueObjects.ConnectionHeaderText.Normalize(text);

            void Apply() {
                if (this.IsDisposed) {
                    return;
                }

                this.lblConn.Text = normalized;

                // Myリストが開いていれば同じ接続表示を反映する
                if (this._myListView != null && !this._myListView.IsDisposed) {
                    try {
                        this._myListView.SetHeaderConnectionText(normalized);
                    } catch {
                    }
                }
            }

            if (this.InvokeRequired) {
                try {
                    this.BeginInvoke(new System.Action(Apply));
                } catch {
                }
                return;
            }

            Apply();
        }

        /// <summary>ファイル保存用。表示Noと値の一覧（表示No昇順、空値は "0"）。</summary>
        public System.Collections.Generic.List<(int displayNo, string value)> SnapshotDisplayNoValuesForFileIo(int[]? restrictCanonicalNos = null) {
            // Walks AllRows rather than the filtered Rows, so hidden rows are included; a null or
            // empty restriction means every row. Values are trimmed and blank ones become "0".
            // Example: rows with display number 12 holding "5" and display number 3 holding " "
            // produce (3,"0") and then (12,"5") after sorting. An exception partway keeps the rows
            // gathered so far.
            var result = new System.Collections.Generic.List<(int displayNo, string value)>();
            if (this.IsDisposed) {
                return result;
            }

            if (this._vm == null) {
                return result;
            }

            System.Collections.Generic.HashSet<int>? restrict = null;
            if (restrictCanonicalNos != null && restrictCanonicalNos.Length != 0) {
                restrict = new System.Collections.Generic.HashSet<int>(restrictCanonicalNos);
            }

            try {
                foreach (var row in this.Vm.AllRows) {
                    if (restrict != null && !restrict.Contains(row.CanonicalNo)) {
                        continue;
                    }

                    var value = (row.Value ?? "").Trim();
                    if (value.Length == 0) {
                        value = "0";
                    }

                    result.Add((row.DisplayNo, value));
                }
            } catch {
            }

            result.Sort((a, b) => a.displayNo.CompareTo(b.displayNo));
            return result;
        }

        /// <summary>
        /// Forwards file values to the view model without device I/O. The call is silently ignored
        /// after disposal or when there is no view model.
        /// </summary>
        public void ApplyParameterFileOffline(System.Collections.Generic.Dictionary<int, string> filePhys) {
            if (this.IsDisposed) {
                return;
            }

            if (this._vm == null) {
                return;
            }

            try {
                this._vm.ApplyParameterFileOffline(filePhys);
            } catch {
            }
        }

        #endregion

        #region ハンドラ

        /// <summary>
        /// Reads every parameter under RunBusyCore. The completion box appears only when the
        /// operation finished and ReadAllAsync returned true; a cancel, an error or a false result
        /// shows nothing further.
        /// </summary>
        private async void btnUpdate_Click(object sender, System.EventArgs e) {
            var read = false;

            var completed = await this.RunBusyCore(null, async ct => {
                read = await this.Vm.ReadAllAsync(ct, true);
            });

            if (!completed) {
                return;
            }

            if (read) {
                System.Windows.Forms.MessageBox.Show(this, TalteVik.Domain.Language.AppText.Msg_ParameterUpdateCompleted, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        private async void btnTransfer_Click(object sender, System.EventArgs e) {
            // Committing first moves a value still in the cell editor into its row, so the report
            // and the write both include it.
            this.CommitGridEdits();

            // 転送結果表示用に、実行前の変更ライン一覧を作る（安全上限つき）。
            var dirtyReport = this.Vm.BuildDirtyChangeReport(30);

            // The dirty report was built before WriteAllAsync runs, with 30 passed as its limit,
            // so it describes the rows as they were before the write.
            var completed = await this.RunBusyCore(TalteVik.Domain.Language.AppText.Footer_ParameterTransferInProgress, ct => this.Vm.WriteAllAsync(null, ct));
            if (!completed) {
                return;
            }

            // 何も入っていない場合はレポートが空になり得るので、その場合は従来メッセージへフォールバック。
            var message = string.Equals(dirtyReport, TalteVik.Domain.Language.AppText.Common_NoChanges, System.StringComparison.Ordinal)
                ? TalteVik.Domain.Language.AppText.Msg_ParameterTransferCompleted
                : dirtyReport;

            // When the report equals the no-changes text under ordinal comparison, the generic
            // completion message is shown in its place.
            System.Windows.Forms.MessageBox.Show(this, message, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private async void btnSave_Click(object sender, System.EventArgs e) {
            this.CommitGridEdits();

            // 保存する変更一覧を作る（安全上限つき）。RunBusyCore 前後で揺れないよう先に確定。
            var saveReport = this.Vm.BuildPendingSaveChangeReport(30);

            // The save report is taken before SaveParametersAsync runs, so the message lists what
            // was pending, not what is left afterwards.
            var completed = await this.RunBusyCore(null, ct => this.Vm.SaveParametersAsync(ct));
            if (!completed) {
                return;
            }

            var message = string.Equals(saveReport, TalteVik.Domain.Language.AppText.Common_NoChanges, System.StringComparison.Ordinal)
                ? TalteVik.Domain.Language.AppText.Msg_ParameterSaveCompleted
                : string.Format(System.Globalization.CultureInfo.CurrentCulture, TalteVik.Domain.Language.AppText.Msg_ParameterSaveCompletedWithReport_Format, saveReport);

            // Any report other than the no-changes text is inserted into the formatted message
            // using the current culture.
            System.Windows.Forms.MessageBox.Show(this, message, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private async void btnInit_Click(object sender, System.EventArgs e) {
            // Initializes the parameters with a footer busy text shown for the duration of the
            // call. The completion box follows only a successful run.
            var completed = await this.RunBusyCore(TalteVik.Domain.Language.AppText.Footer_InitializingParameters, ct => this.Vm.InitializeParametersAsync(ct));
            if (!completed) {
                return;
            }

            System.Windows.Forms.MessageBox.Show(this, TalteVik.Domain.Language.AppText.Msg_ParameterInitCompleted, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private void DgvParams_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            // ★グリッドが編集中なら編集制御を優先する（Enter/F5 で編集を潰さない）。
            try {
                // While a cell is in edit mode the key belongs to the editor, so Enter commits the
                // edit normally instead of starting a transfer.
                if (dgvParams.IsCurrentCellInEditMode) {
                    return;
                }
            } catch {
            }

            // Everything in the key logic up to its first await, including setting Handled,
            // completes before this handler returns.
            this.HandleGridKeyAsync(e);
        }

        private async System.Threading.Tasks.Task HandleGridKeyAsync(System.Windows.Forms.KeyEventArgs e) {
            // Keys are ignored while busy, during programmatic sync, or when another handler has
            // already taken them.
            if (this._busy || this._syncing || e.Handled) {
                return;
            }

            if (e.KeyCode == System.Windows.Forms.Keys.F5 || e.KeyCode == System.Windows.Forms.Keys.Enter) {
                // Debounce: when the same key arrives on the same row within 120 ms of the last
                // accepted one, it is dropped. Example: Enter at tick 5000 and again at 5080 on
                // row 4 drops the second press; a press at 5130 is accepted and becomes the new
                // reference.
                var now = System.Environment.TickCount64;
                var hotkeyRow = -1;
                try { hotkeyRow = this.dgvParams.CurrentCell?.RowIndex ?? -1; } catch {
                }

                if (this._lastHotkeyKey == e.KeyCode && this._lastHotkeyRow == hotkeyRow && (now - this._lastHotkeyTick) >= 0 &&
                        (now - this._lastHotkeyTick) <= 120) {
                    return;
                }

                this._lastHotkeyKey = e.KeyCode;
                this._lastHotkeyRow = hotkeyRow;
                this._lastHotkeyTick = now;
            }

            // F5 commits any open edit and then reads the current row from the device. If EndEdit
            // refuses the value, the read is skipped.
            if (e.KeyCode == System.Windows.Forms.Keys.F5) {
                e.Handled = true;
                e.SuppressKeyPress = true;

                try {
                    if (this.dgvParams.IsCurrentCellInEditMode && !this.dgvParams.EndEdit()) {
                        return;
                    }
                } catch {
                    return;
                }

                try {
                    this._bs.EndEdit();
                } catch {
                }

                await this.RunBusyCore(null, ct => this.Vm.ReadSelectedAsync(ct));
                return;
            }

            if (e.KeyCode != System.Windows.Forms.Keys.Enter) {
                return;
            }

            // Enter acts only on the value column of a bound row; anywhere else the key passes
            // through unhandled.
            var cell = this.dgvParams.CurrentCell;
            if (cell is null) {
                return;
            }

            var valueColIdx = this.GetValueColumnIndex();
            if (valueColIdx < 0 || cell.ColumnIndex != valueColIdx) {
                return;
            }

            if (!ParameterGridRowAccess.TryGet(this.dgvParams, cell.RowIndex, out var currentRow)) {
                return;
            }


            // Marked as handled before any await, so a caller that checks Handled right after the
            // call, as ProcessCmdKey does, sees it.
            e.Handled = true;
            e.SuppressKeyPress = true;

            string candidate;
            try {
                // Validates what the user sees: the edited text if there is any, otherwise the
                // row's stored value.
                candidate = cell.EditedFormattedValue?.ToString() ?? currentRow.Value ?? "";
            } catch {
                candidate = currentRow.Value ?? "";
            }

            // On rejection the edit is cancelled so the old value comes back and a warning is
            // shown; nothing is written.
            if (!currentRow.TryValidateCandidateText(candidate, out var message)) {
                // ★エラー時は値を元に戻し、メッセージ表示（ブロック）を行う
                try {
                    this.dgvParams.CancelEdit();
                } catch {
                }

                // 相関外等の「入力エラー」は情報アイコンではなく警告で明示する。
                try {
                    System.Windows.Forms.MessageBox.Show(this, message ?? "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                } catch {
                }
                return;
            }

            try {
                if (this.dgvParams.IsCurrentCellInEditMode && !this.dgvParams.EndEdit()) {
                    return;
                }
            } catch {
                return;
            }

            try {
                this._bs.EndEdit();
            } catch {
            }

            // Only a changed row that CanTransferRow allows is written. An unchanged or locked row
            // is just committed locally.
            if (!currentRow.IsDirty || !this.CanTransferRow(currentRow)) {
                return;
            }

            // Enter（現在行）転送でも「何を反映したか」を表示する。ここでは呼出し前の変更文字列を1行ぶん作る。
            var singleReport = currentRow.BuildChangeLine();

            // The change line was built before the write so that the message shows what was sent.
            // After a cancel or an error, no message appears.
            var completedSingle = await this.RunBusyCore(null, ct => this.Vm.WriteSelectedAsync(ct));
            if (!completedSingle) {
                return;
            }
            System.Windows.Forms.MessageBox.Show(this, singleReport, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }


        private async System.Threading.Tasks.Task WaitPowerResetIfNeededAsync(bool needPowerReset, TalteVik.WinUI.MainForm? main, System.Threading.CancellationToken ct) {
            if (!needPowerReset || main is null) {
                return;
            }

            var confirmedShown = false;

            try {
                // 電源リセット待ちの進捗をメイン画面へ反映し、確認表示に至ったかを記録する。
                var progress = new System.Progress<TalteVik.Domain.Logics.ApplyModelSettingsProgress>(p => {
                    if (p.PopupKind == TalteVik.Domain.Logics.ApplyModelPopupKind.PowerResetConfirmedInfo
                            || p.Phase == TalteVik.Domain.Logics.ApplyModelSettingsPhase.PowerResetConfirmed) {
                        confirmedShown = true;
                    }

                    try {
                        main.ApplyPowerResetProgressToUi(p, this);
                    } catch {
                    }
                });

                await this.Vm.WaitPowerResetAsync(1, progress, ct);
            } finally {
                // 確認表示に至らなかった場合（取消等）は電源リセット表示を戻す。
                if (!confirmedShown) {
                    try {
                        main.ResetPowerResetUi();
                    } catch {
                    }
                }
            }
        }

        /// <summary>
        /// Clears the view model's pending power-reset changes; failures are swallowed.
        /// </summary>
        public void ClearPendingPowerResetState() {
            try {
                _vm?.ClearPendingPowerResetChanges();
            } catch {
            }
        }

        /// <summary>
        /// Copies whether the view model still holds changes that need a power reset onto the main
        /// form's indicator. Without a main form, nothing happens.
        /// </summary>
        private void SyncResetCheckerLed() {
            try {
                var main = this.TryGetMainForm();
                if (main is null) {
                    return;
                }

                var need = this._vm?.HasPendingPowerResetChanges() ?? false;
                main.SetPowerResetIndicatorState(null, need, false);
            } catch {
            }
        }

        #endregion

        #region 業務ロジック（Busy / グリッド編集確定 / フィルタ）

        /// <summary>
        /// Ends the grid editor and then the BindingSource edit, so typed text reaches the row view
        /// model before reports or writes read it. A failure in either step is ignored.
        /// </summary>
        private void CommitGridEdits() {
            // ★編集確定中は自動転送の確認を抑止する
            var old = this._suppressAutoTransferPrompt;
            this._suppressAutoTransferPrompt = true;
            try {
                try {
                    if (this.dgvParams.IsCurrentCellInEditMode) {
                        this.dgvParams.EndEdit();
                    }
                } catch {
                }

                try {
                    this._bs.EndEdit();
                } catch {
                }
            } finally {
                this._suppressAutoTransferPrompt = old;
            }
        }

        /// <summary>
        /// Serializes long operations. It returns false at once when there is no view model or
        /// another operation is running; otherwise it returns true only if the action finished. A
        /// cancellation returns false quietly, and any other exception shows its message and
        /// returns false. The finally block always clears busy, re-enables the controls, reapplies
        /// edit locks and reselects the remembered row.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> RunBusyCore(string? footerBusyText, System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task> action) {
            if (this._vm is null || this._busy) {
                return false;
            }

            int? focusCanonicalNo;

            // ★busy 前でも「行オブジェクト参照」ではなく「正規No」で復元キーを作る（仮想化/再配線に強い）
            focusCanonicalNo = null;
            // The restore key comes from the grid's current row, or from Vm.Selected when the grid
            // has none, and it is taken before busy state changes the grid.
            try {
                var row = this.dgvParams.CurrentRow?.DataBoundItem as ParameterRowVm;
                if (row != null) {
                    focusCanonicalNo = row.CanonicalNo;
                } else if (this.Vm.Selected != null) {
                    focusCanonicalNo = this.Vm.Selected.CanonicalNo;
                }
            } catch {
            }

            // Set before any await, so a second click that arrives while the first operation is
            // awaiting gets refused.
            this._busy = true;

            var completed = false;
            System.IAsyncDisposable? releaseBusyScope = null;

            try {
                // Because _busy is already true, ApplyEditLockToGrid marks every value cell
                // read-only and the detail editor is shown as not editable.
                try {
                    this.SetBusy(true);
                    this.ApplyEditLockToGrid();
                    this.UpdateParamCtrl();
                    this.UpdateParamCtrlHoverHint();
                } catch (System.Exception ex) {
                    System.Windows.Forms.MessageBox.Show(this, ex.Message, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }

                try {
                    // Any earlier source is cancelled and disposed before a fresh one is made, so
                    // only one token is live at a time.
                    this._cts?.Cancel();
                } catch {
                }

                try {
                    this._cts?.Dispose();
                } catch {
                }

                this._cts = new System.Threading.CancellationTokenSource();

                // ★フッターにビジー表示を出す（スコープ終了で解除）。
                if (!string.IsNullOrWhiteSpace(footerBusyText)) {
                    // The footer scope is entered only for non-blank text. It is disposed in
                    // finally, which ends the status display even after an error or a cancel.
                    releaseBusyScope = await this.Vm.EnterStatusScopeAsync(
                        new TalteVik.Domain.ValueObjects.ConnectionSessionStatus(footerBusyText, true, 0, false),
                        this._cts.Token);
                }

                await action(this._cts.Token);
                completed = true;
            } catch (System.OperationCanceledException) {
            } catch (System.Exception ex) {
                _ = System.Windows.Forms.MessageBox.Show(this, ex.Message, TalteVik.Domain.Language.AppText.Dialog_Title_Parameter, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            finally {
                if (releaseBusyScope is not null) {
                    try {
                        await releaseBusyScope.DisposeAsync();
                    } catch {
                    }
                }

                // Cleared first so that the refreshes that follow compute edit permission as not
                // busy.
                this._busy = false;

                try {
                    this.SetBusy(false);
                } catch {
                }

                try {
                    this.ApplyEditLockToGrid();
                } catch {
                }

                try {
                    this.UpdateParamCtrl();
                } catch {
                }

                try {
                    this.UpdateParamCtrlHoverHint();
                } catch {
                }

                try {
                    this.SyncSelected();
                } catch {
                }

                try {
                    // ★busy 前の状態復元は「正規No（focusCanonicalNo）」を唯一シグナルにする。
                    if (focusCanonicalNo != null) {
                        // Handed to RestoreSelectionAfterBinding through _pendingSelectCanonical.
                        // A row that is no longer in the grid leaves the current cell as it is,
                        // unless a forced first-row selection is still pending.
                        this._pendingSelectCanonical = focusCanonicalNo.Value;
                        this.RestoreSelectionAfterBinding();
                    }
                } catch {
                }
                try {
                    this.SyncResetCheckerLed();
                } catch {
                }

                try {
                    this.dgvParams.Invalidate(invalidateChildren: true);
                } catch {
                }
            }

            return completed;
        }

        /// <summary>
        /// Disables the filters, grid and unlock box while busy. The four action buttons also
        /// require Vm.HasIo, so without I/O they stay disabled even when idle.
        /// </summary>
        private void SetBusy(bool busy) {
            var hasIo = this.Vm.HasIo;
            this.cbCategory.Enabled = !busy;
            this.cbSpec.Enabled = !busy;
            this.dgvParams.Enabled = !busy;

            this.btnUpdate.Enabled = !busy && hasIo;
            this.btnTransfer.Enabled = !busy && hasIo;
            this.btnSave.Enabled = !busy && hasIo;
            this.btnInit.Enabled = !busy && hasIo;

            this.chkUnlock.Enabled = !busy;
        }

        #endregion

        #region テーマ適用

        /// <summary>
        /// Applies palette colours. The dark check reads ThemeHub's current theme, not the palette.
        /// The legend swatches reuse the grid's cell background so that they match the rows.
        /// </summary>
        public override void ApplyThemeCore(UiThemePalette p) {
            base.ApplyThemeCore(p);

            var isDark = ThemeHub.Instance.Current == UiTheme.Dark;

            var childBase = p.ChildWorkspace;

            this.BackColor = childBase;

            if (this.pnlTop != null) {
                this.pnlTop.BackColor = childBase;
            }

            // 共通：DataGridView の配色に統一
            if (this.dgvParams != null) {
                // Must run before the legend colours below, which read the default cell background
                // that it sets.
                ThemeStylers.ApplyGridTheme(this.dgvParams, ThemeHub.Instance, isDark);

                // ★端で切れた値の全文をツールチップで確認できるようにする。
                this.dgvParams.ShowCellToolTips = true;
            }

            if (this.cbCategory != null) {
                this.cbCategory.BackColor = isDark ? p.Input_DarkBack : p.Input_LightBack;
                this.cbCategory.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }

            if (this.cbSpec != null) {
                this.cbSpec.BackColor = isDark ? p.Input_DarkBack : p.Input_LightBack;
                this.cbSpec.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }

            if (this.lblConn != null) {
                this.lblConn.ForeColor = p.All_Fore;
                this.lblConn.BackColor = System.Drawing.Color.Transparent;
            }

            if (this.lblNoComment != null) {
                this.lblNoComment.ForeColor = p.All_Fore;
                this.lblNoComment.BackColor = System.Drawing.Color.Transparent;
            }

            if (this.lblComment != null) {
                this.lblComment.ForeColor = p.All_Fore;
                this.lblComment.BackColor = System.Drawing.Color.Transparent;
            }

            if (this.pnlParamCtrlHost != null) {
                this.pnlParamCtrlHost.BackColor = childBase;
            }

            ThemeStylers.ApplyButtonStyle(this, ThemeHub.Instance);

            this.ApplyDesignerFontToParamCtrl();
            this.SyncDetailLayoutMetrics();

            // 凡例：通常行はグリッドのセル背景色と共通文字色
            if (this.lblLegendA != null) {
                this.lblLegendA.BackColor = this.dgvParams?.DefaultCellStyle.BackColor
                                            ?? p.Grid_LightBack;
                this.lblLegendA.ForeColor = p.All_Fore;
            }

            // ParamHintYellow：文字は入力欄の文字色
            if (this.lblLegendB != null) {
                this.lblLegendB.BackColor = p.ParamHintYellow_Back;
                this.lblLegendB.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }

            // ParamKey：背景はセル背景色、文字は基本設定の文字色
            if (this.lblLegendC != null) {
                this.lblLegendC.BackColor = this.dgvParams?.DefaultCellStyle.BackColor
                                            ?? (isDark ? p.Grid_DarkBack : p.Grid_LightBack);
                this.lblLegendC.ForeColor = p.ParamKey_Fore;
            }

            // ParamReadOnly：文字は入力欄の文字色
            if (this.lblLegendD != null) {
                this.lblLegendD.BackColor = p.ParamReadOnly_Back;
                this.lblLegendD.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }

            // 行の黄色/読込専用色が切り替わっても取り残しなく再描画する（統一基準）
            this.dgvParams?.Invalidate(true);

            this.Invalidate(true);

            // ★鍵アイコンを再生成し、解除ボタンの配色を整える
            this.PostRebuildUnlockIcons();
            // The icon rebuild is posted and coalesced, while the button chrome is applied at once
            // with the new palette.
            ApplyUnlockChrome(p);
        }

        /// <summary>
        /// Forces a flat button look and pins every background state to the workspace colour, so
        /// checked, hover and pressed look alike and only the icon shows the lock state.
        /// </summary>
        private void ApplyUnlockChrome(UiThemePalette p) {
            if (this.chkUnlock == null || this.chkUnlock.IsDisposed) {
                return;
            }

            // ★OS の既定配色で上書きされないよう、ボタン型のフラット表示にして背景を固定する
            this.chkUnlock.UseVisualStyleBackColor = false;
            this.chkUnlock.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkUnlock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkUnlock.FlatAppearance.BorderSize = 1;
            this.chkUnlock.FlatAppearance.CheckedBackColor = p.ChildWorkspace;
            this.chkUnlock.FlatAppearance.MouseOverBackColor = p.ChildWorkspace;
            this.chkUnlock.FlatAppearance.MouseDownBackColor = p.ChildWorkspace;
            this.chkUnlock.TabStop = false;
            this.chkUnlock.BackColor = p.ChildWorkspace;
        }

        /// <summary>
        /// ダーク時だけ、変更行／保存待ち行の値セルを表示文字色の細い枠で囲む。淡色テーマは無変更。
        /// </summary>
        private void DgvParams_CellPainting(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e) {
            // Acts only in the dark theme and only on the value cell of a dirty or save-pending
            // row. It paints the cell normally, then adds a one-pixel outline. Width and height
            // are reduced by one because DrawRectangle covers width+1 pixels; for a 100×30 cell
            // the outline spans exactly 100×30 inside the bounds. Setting Handled keeps default
            // painting from covering the outline.
            if (TalteVik.WinUI.Themes.ThemeHub.Instance.Current != TalteVik.WinUI.Themes.UiTheme.Dark) {
                return;
            }

            var valueCol = GetValueColumnIndex();
            if (valueCol < 0 || e.ColumnIndex != valueCol) {
                return;
            }

            if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out var row)) {
                return;
            }

            // 保存待ち行か。キャッシュは再インデックスで無効になりうるので正規Noを渡す
            bool listed;
            try {
                // A failing lookup counts as not pending, so painting never throws from here.
                listed = this._vm != null && this._vm.HasPendingSaveLine(row.CanonicalNo);
            } catch {
                listed = false;
            }

            if (!row.IsDirty && !listed) {
                return;
            }

            var g = e.Graphics;
            if (g is null) {
                return;
            }

            // 親（セル）に描画を任せてから、外周へ指定の細線を重ねる
            e.Paint(e.CellBounds, System.Windows.Forms.DataGridViewPaintParts.All);

            var r = e.CellBounds;
            r.Width = System.Math.Max(1, r.Width - 1);
            r.Height = System.Math.Max(1, r.Height - 1);

            using (var pen = new System.Drawing.Pen(
                TalteVik.WinUI.Themes.ThemeHub.Instance.Palette.All_Fore, width: 1f)) {
                g.DrawRectangle(pen, r);
            }

            e.Handled = true;
        }

        #endregion


        #region 再構築時の状態退避（スクロール位置）

        /// <summary>
        /// Captures the first displayed row index before a rebuild. Returns null when the grid is
        /// empty or disposed.
        /// </summary>
        protected internal override object? CaptureUiStateForRebuild() {
            try {
                if (this.dgvParams != null && !this.dgvParams.IsDisposed && this.dgvParams.RowCount > 0) {
                    return this.dgvParams.FirstDisplayedScrollingRowIndex;
                }
            } catch {
            }

            return null;
        }

        /// <summary>
        /// Scrolls back to the saved row, clamped to the current last row; for example, a saved 250
        /// with only 120 rows scrolls to 119. When a handle exists the scroll is posted, so it runs
        /// after the messages already queued; without one it is applied directly.
        /// </summary>
        protected internal override void RestoreUiStateAfterRebuild(object? state) {
            if (state is not int rowIndex || rowIndex < 0) {
                return;
            }

            try {
                if (this.IsHandleCreated) {
                    this.BeginInvoke(new System.Action(() => {
                        try {
                            if (this.dgvParams == null || this.dgvParams.IsDisposed) {
                                return;
                            }

                            var last = this.dgvParams.RowCount - 1;
                            if (last < 0) {
                                return;
                            }

                            this.dgvParams.FirstDisplayedScrollingRowIndex = System.Math.Min(rowIndex, last);
                        } catch {
                        }
                    }));
                } else {
                    var last = this.dgvParams.RowCount - 1;
                    if (last >= 0) {
                        this.dgvParams.FirstDisplayedScrollingRowIndex = System.Math.Min(rowIndex, last);
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Sets DoubleBuffered by reflection because that property is not public on Control. A
        /// failure leaves the control unbuffered.
        /// </summary>
        private static void EnableDoubleBuffer(System.Windows.Forms.Control? c) {
            if (c == null) { return; }
            try {
                var p = typeof(System.Windows.Forms.Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                p?.SetValue(c, true, null);
            } catch {
            }
        }

        /// <summary>
        /// Gives the detail editor the filter label's font. Does nothing until the editor exists.
        /// </summary>
        private void ApplyDesignerFontToParamCtrl() {
            if (this._paramCtrl is null || this.lblCategory is null || this.lblCategory.IsDisposed) {
                return;
            }

            // ★ParameterView上のフィルタ行と同じフォント基準に寄せる。
            this._paramCtrl.SetUiFont(this.lblCategory.Font);
        }

        #endregion

        #region グリッド強調（太字）

        /// <summary>
        /// Returns a bold copy of the grid's cell font, cached in _gridEmphasisFont. The cached
        /// font is reused when the family name (ignoring case), the size within 0.01 pt and the
        /// bold style all match; otherwise the old font is disposed and replaced. Callers must not
        /// dispose the returned font, because the next call may hand it out again.
        /// </summary>
        private System.Drawing.Font GetGridEmphasisFont() {
            var baseFont = this.dgvParams?.DefaultCellStyle?.Font ?? this.dgvParams?.Font ?? this.Font ?? System.Windows.Forms.Control.DefaultFont;

            // baseFont から太字版を作る（同値ならキャッシュを使い回し）
            if (this._gridEmphasisFont != null && string.Equals(this._gridEmphasisFont.FontFamily.Name, baseFont.FontFamily.Name, System.StringComparison.OrdinalIgnoreCase) &&
                    System.Math.Abs(this._gridEmphasisFont.SizeInPoints - baseFont.SizeInPoints) <= 0.01f && this._gridEmphasisFont.Style == System.Drawing.FontStyle.Bold) {
                return this._gridEmphasisFont;
            }

            try {
                this._gridEmphasisFont?.Dispose();
            } catch {
            }

            this._gridEmphasisFont = new System.Drawing.Font(baseFont, System.Drawing.FontStyle.Bold);
            return this._gridEmphasisFont;
        }

        #endregion

        #region DataGridView イベント

        /// <summary>
        /// Throws with a localized message when no view model is set, so code reachable from the
        /// parameterless constructor tests _vm first.
        /// </summary>
        private ParameterViewModel Vm => this._vm ?? throw new System.InvalidOperationException(TalteVik.WinUI.Language.UiText.ParameterView_Error_ViewModelNotSet);

        /// <summary>
        /// Combo item pairing display text with a filter value. The Display and Value property
        /// names are what EnsureSpecComboInitialized binds as DisplayMember and ValueMember.
        /// </summary>
        private sealed class ParameterSpecItem {
            public ParameterSpecItem(string display, ParameterSpecFilter value) {
                this.Display = display;
                this.Value = value;
            }

            public string Display { get; }
            public ParameterSpecFilter Value { get; }
        }

        /// <summary>
        /// Wires all handlers once, from the view-model constructor. The view-model events are
        /// removed again in DisposeOwnedResources.
        /// </summary>
        private void WireViewEvents() {
            this.Load += this.ParameterView_Load;

            this.Vm.RowsDataApplied += this.Vm_RowsDataApplied;
            this.Vm.EditableStateChanged += this.Vm_EditableStateChanged;

            // User changes to either filter reapply it while keeping the selected parameter.
            // Changes made under _syncing by the data-source setters are ignored.
            this.cbCategory.SelectedIndexChanged += (_, __) => {
                if (this._syncing) {
                    return;
                }

                this.ApplyFilterFromUi(preserveSelection: true);
            };

            this.cbSpec.SelectedIndexChanged += (_, __) => {
                if (this._syncing) {
                    return;
                }

                this.ApplyFilterFromUi(preserveSelection: true);
            };

            // ★行スタイル／値セルの枠／編集ロックのツールチップ
            this.dgvParams.CellFormatting += this.DgvParams_CellFormatting;
            this.dgvParams.CellPainting += this.DgvParams_CellPainting;
            this.dgvParams.CellToolTipTextNeeded += this.DgvParams_CellToolTipTextNeeded;
            // Focus is recorded before the permission check, so even a refused edit moves the
            // restore target to that row.
            this.dgvParams.CellBeginEdit += (s, e) => {
                this.RememberFocus(e.RowIndex, e.ColumnIndex);
                this.DgvParams_CellBeginEdit(s, e);
            };

            this.dgvParams.CellEndEdit += this.DgvParams_CellEndEdit;

            this.dgvParams.CellValidating += this.DgvParams_CellValidating;

            // ★MouseDownで「押下された行/列」を記憶する
            this.dgvParams.MouseDown += (_, e) => {
                // Clicks outside cells, such as on headers, have a negative index and are ignored.
                // On a cell, focus is recorded and the current cell is moved there before
                // EditOnEnter opens an editor.
                var info = this.dgvParams.HitTest(e.X, e.Y);
                if (info.RowIndex < 0 || info.ColumnIndex < 0) {
                    return;
                }

                this.RememberFocus(info.RowIndex, info.ColumnIndex);

                // ★MouseDown で現在セルを押下位置へ動かし、編集対象のずれを防ぐ。
                try {
                    this.dgvParams.CurrentCell = this.dgvParams.Rows[info.RowIndex].Cells[info.ColumnIndex];
                } catch {
                }
            };

            this.dgvParams.KeyDown += this.DgvParams_KeyDown;

            // ★編集コントロールの配色をグリッドのセル背景色／共通文字色に合わせる
            this.dgvParams.EditingControlShowing += this.DgvParams_EditingControlShowing;


            // After every binding pass, headers are reapplied and the selection restored; then
            // edit locks, Vm.Selected and the detail editor are refreshed. Cell ReadOnly flags
            // belong to grid rows, so they must be set again whenever the rows are rebuilt.
            this
    .dgvParams.DataBindingComplete += (_, __) => {
        // ★VM再構築で列が失われても安定して出るように、バインド完了ごとに差し込む
        this.ApplyGridColumnHeaders();

        // ★一覧再構築後に選択/カーソルをアプリ状態へ戻す（選択表示切れの対策）
        this.RestoreSelectionAfterBinding();
        this.ApplyEditLockToGrid();
        this.SyncSelected();

        if (this._viewReadyForParamCtrl && this._paramCtrl != null) {
            this.UpdateParamCtrl();
            this.UpdateParamCtrlHoverHint();
        }
    };

            // 変換失敗・型不一致の DataError は全て握り潰す（入力エラーは検証時のメッセージ表示へ集約している）
            this.dgvParams.DataError += (_, e) => {
                // DataError exceptions are never rethrown. Bad input is reported through
                // CellValidating and the Enter handler instead.
                e.ThrowException = false;
            };

            this.chkUnlock.CheckedChanged += this.chkUnlock_CheckedChanged;

            // ★リサイズ/テーマ再適用で再生成してもアイコンが反映されるようにする
            this.chkUnlock.SizeChanged += (_, __) => this.PostRebuildUnlockIcons();
            // Enabling or disabling the button swaps in the matching icon variant without a
            // rebuild.
            this.chkUnlock.EnabledChanged += (_, __) => this.ApplyUnlockIcon();

            this.btnUpdate.Click += this.btnUpdate_Click;
            this.btnTransfer.Click += this.btnTransfer_Click;
            this.btnSave.Click += this.btnSave_Click;
            this.btnInit.Click += this.btnInit_Click;
            // Showing or hiding btnInit splits the button table rows again.
            this.btnInit.VisibleChanged += (_, __) => this.SyncBottomRightLayout();
            this.btnMyList.Click += (_, __) => this.ShowMyListView();

            // ★右クリックで「Myリスト解除」メニューを出す
            this.dgvParams.CellMouseDown += this.DgvParams_CellMouseDown_MyListRemove;

            // Resizes of the comment panel are coalesced into one posted wrap-width update.
            if (this.pnlComment != null) {
                this.pnlComment.SizeChanged += (_, __) => {
                    if (this.IsDisposed || this.Disposing) {
                        return;
                    }

                    this.PostCommentWrapWidth();
                };
            }

            // Closing cancels any running operation, whose RunBusyCore then returns false, and
            // resets the column widths.
            this.FormClosing += (_, __) => {
                try {
                    this._cts?.Cancel();
                } catch {
                }

                try {
                    this.ResetGridColumnWidthsToDefault();
                } catch {
                }
            };

            // Owned resources are released from the Disposed event rather than from the Dispose
            // override, guarded so that this runs once.
            this.Disposed += (_, __) => this.DisposeOwnedResources();

        }

        /// <summary>
        /// Coalesces requests. The flag stays set until the posted call runs, and it is cleared if
        /// posting fails so a later resize can try again.
        /// </summary>
        private void PostCommentWrapWidth() {
            if (this._commentWrapPosted) {
                return;
            }

            this._commentWrapPosted = true;
            try {
                this.BeginInvoke(new System.Action(() => {
                    this._commentWrapPosted = false;
                    if (this.IsDisposed || this.Disposing) {
                        return;
                    }

                    this.UpdateCommentWrapWidth();
                }));
            } catch {
                this._commentWrapPosted = false;
            }
        }

        /// <summary>
        /// Load order: filter combos and lock icons, view model initialization, filter application,
        /// and then the main form's offline file values. The controls are enabled and the detail
        /// editor is built only afterwards, in a posted call. Any exception is shown as a load
        /// error unless the view was disposed in the meantime.
        /// </summary>
        private async void ParameterView_Load(object? sender, System.EventArgs e) {
            try {
                // ★フィルタ用コンボボックスと鍵アイコンの初期化
                this.InitializeCategoryUi();
                this.InitializeSpecUi();
                this.RebuildUnlockIcons();
                this.ApplyUnlockIcon();

                await this.Vm.InitializeAsync(System.Threading.CancellationToken.None);
                // Initialization awaits, so the view may have closed in between; stop if it has.
                if (this.IsDisposed || this.Disposing) {
                    return;
                }

                // メイン画面がオフラインのパラメータファイル内容を保持していれば VM の行へ反映する
                // ★ApplyFilterFromUi は先頭行へ戻すため、ここは必ずこの順で行う（並び崩れ防止）
                this.ApplyFilterFromUi(preserveSelection: false);
                var app0 = this.TryGetMainForm()?.TryGetOfflineParameterSnapshot();
                if (app0 != null) {
                    this.Vm.ApplyParameterFileOffline(app0);
                }

                this.SetBusy(false);
                // From here on, binding and row events may build and refresh the detail editor.
                this._viewReadyForParamCtrl = true;
                this.dgvParams.Enabled = true;
                this.dgvParams.Visible = true;

                // 設定完了後に1回同期する。
                this.SyncSelected();
                if (this.IsHandleCreated) {
                    try {
                        this.BeginInvoke(new System.Action(() => {
                            if (this.IsDisposed || this.Disposing) {
                                return;
                            }

                            this.UpdateParamCtrl();
                            this.UpdateParamCtrlHoverHint();

                            // フォーカスが子コントロールに残るとマウスホイールが親Panelへ伝搬しないため、明示的に外す。
                            try {
                                // Focus goes to pnlTop when it exists; only otherwise is the
                                // active control cleared and the view selected.
                                if (this.pnlTop != null) {
                                    this.pnlTop.TabStop = true;
                                    this.pnlTop.Focus();
                                    return;
                                }
                            } catch {
                            }

                            try {
                                this.ActiveControl = null;
                            } catch {
                            }

                            try {
                                this.Select();
                            } catch {
                            }
                        }));
                    } catch {
                    }
                }
            } catch (System.Exception ex) {
                if (this.IsDisposed || this.Disposing) {
                    return;
                }

                System.Windows.Forms.MessageBox.Show(this, ex.Message, TalteVik.WinUI.Language.UiText.ParameterView_LoadError_Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void DisposeOwnedResources() {
            // Exchange returns the old value, so only the first caller sees 0 and continues; every
            // later call returns at once.
            if (System.Threading.Interlocked.Exchange(ref this._disposeOwnedOnce, 1) != 0) {
                return;
            }

            try {
                this._bs.Dispose();
            } catch {
            }

            try {
                this._hoverTip.Dispose();
            } catch {
            }

            try {
                if (this._vm != null) {
                    // Unsubscribing stops the view model from calling back into this disposed
                    // view.
                    this._vm.RowsDataApplied -= this.Vm_RowsDataApplied;
                }
            } catch {
            }

            try {
                if (this._vm != null) {
                    this._vm.EditableStateChanged -= this.Vm_EditableStateChanged;
                }
            } catch {
            }

            try {
                this._cts?.Cancel();
            } catch {
            }

            try {
                this._cts?.Dispose();
            } catch {
            }

            this._cts = null;

            try {
                this._gridEmphasisFont?.Dispose();
            } catch {
            }

            this._gridEmphasisFont = null;

            try {
                this._imgLockEnabled?.Dispose();
            } catch {
            }

            try {
                this._imgUnlockEnabled?.Dispose();
            } catch {
            }

            try {
                this._imgLockDisabled?.Dispose();
            } catch {
            }

            try {
                this._imgUnlockDisabled?.Dispose();
            } catch {
            }

            this._imgLockEnabled = null;
            this._imgUnlockEnabled = null;
            this._imgLockDisabled = null;
            this._imgUnlockDisabled = null;

            try {
                // Its FormClosed handler also clears the field, so this is only a fallback for a
                // still-open window.
                this._myListView?.Close();
            } catch {
            }

            this._myListView = null;

            try {
                this._cmsMyListRemove?.Dispose();
            } catch {
            }

            this._cmsMyListRemove = null;
            this._miMyListRemove = null;
        }

        #endregion

        #region 列ヘッダー（ラベル）適用

        /// <summary>
        /// While the grid holds focus, F5 and Enter go to HandleGridKeyAsync before normal key
        /// dispatch. A key that the handler marked as handled is consumed here; otherwise normal
        /// processing continues, so Enter on a non-value column still moves the cell.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData) {
            // ★DataGridViewのF5/Enterフォールバック：グリッドにフォーカスがある場合に限定
            try {
                if (keyData == System.Windows.Forms.Keys.F5 || keyData == System.Windows.Forms.Keys.Enter) {
                    if (this.dgvParams != null && !this.dgvParams.IsDisposed && this.dgvParams.ContainsFocus) {
                        var e = new System.Windows.Forms.KeyEventArgs(keyData);
                        // Handled is set synchronously before the handler's first await, so
                        // checking it right after the call is reliable.
                        _ = this.HandleGridKeyAsync(e);
                        if (e.Handled) {
                            return true;
                        }
                    }
                }
            } catch {
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        // ★再バインドの影響を受けないよう「毎回」差し込みやすい形にしておく。
        private void ApplyGridColumnHeaders() {
            // Sets localized header text by matching each column's bound property name, so it
            // works on columns however they were created. Unbound columns and unknown names are
            // left alone.
            if (this.dgvParams == null) {
                return;
            }

            foreach (System.Windows.Forms.DataGridViewColumn col in this.dgvParams.Columns) {
                var bind = (col.DataPropertyName ?? "").Trim();
                if (bind.Length == 0) {
                    continue;
                }

                if (string.Equals(bind, "DisplayNo", System.StringComparison.Ordinal)) {
                    col.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_No;
                } else if (string.Equals(bind, "Name", System.StringComparison.Ordinal)) {
                    col.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Name;
                } else if (string.Equals(bind, "Value", System.StringComparison.Ordinal)) {
                    col.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Value;
                } else if (string.Equals(bind, "Range", System.StringComparison.Ordinal)) {
                    col.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Range;
                } else if (string.Equals(bind, "Default", System.StringComparison.Ordinal)) {
                    col.HeaderText = TalteVik.WinUI.Language.UiText.ParameterView_Grid_Header_Default;
                }
            }
        }

        #endregion

        #region 言語切替時のUI文字列更新
        /// <summary>
        /// Reapplies localized text to labels, buttons, headers, rows, filter combos and the detail
        /// editor. Each group is isolated so that one failure does not stop the rest. The filter
        /// combos are rebuilt with their selection kept, and the filter is reapplied keeping the
        /// selected parameter.
        /// </summary>
        protected override void ApplyUiTextCore() {
            if (this.IsDisposed) {
                return;
            }

            // ★フィルタ／凡例ラベルへ言語を反映する。
            try {
                if (this.lblCategory != null) {
                    this.lblCategory.Text = TalteVik.WinUI.Language.UiText.ParameterView_Filter_Label_Category;
                }

                if (this.lblSpec != null) {
                    this.lblSpec.Text = TalteVik.WinUI.Language.UiText.ParameterView_Filter_Label_Spec;
                }

                if (this.lblLegendA != null) {
                    this.lblLegendA.Text = TalteVik.WinUI.Language.UiText.ParameterView_Legend_Normal;
                }

                if (this.lblLegendB != null) {
                    this.lblLegendB.Text = TalteVik.WinUI.Language.UiText.ParameterView_Legend_PowerResetRequired;
                }

                if (this.lblLegendC != null) {
                    this.lblLegendC.Text = TalteVik.WinUI.Language.UiText.ParameterView_Legend_BasicSetting;
                }

                if (this.lblLegendD != null) {
                    this.lblLegendD.Text = TalteVik.WinUI.Language.UiText.ParameterView_Legend_ReadOnly;
                }

                // ★接続表示が未設定（空／"-"／デザイナー既定の未選択）のときだけ、現在言語の未選択表示にする。
                if (this.lblConn != null) {
                    // The placeholder test covers an empty label, "-" and the initial text given
                    // to the label when the controls are built, so a real connection string is
                    // never replaced.
                    var connectionText = (this.lblConn.Text ?? "").Trim();
                    if (connectionText.Length == 0
                            || connectionText == "-"
                            || connectionText == "未選択") {
                        this.lblConn.Text = TalteVik.WinUI.Language.UiText.Header_Conn_Unselected;
                    }
                }
            } catch {
            }

            try {
                this.Text = TalteVik.Domain.Language.AppText.Dialog_Title_Parameter;
                this.btnUpdate.Text = TalteVik.WinUI.Language.UiText.ParameterView_BtnUpdate_Text;
                this.btnTransfer.Text = TalteVik.WinUI.Language.UiText.ParameterView_BtnTransfer_Text;
                this.btnSave.Text = TalteVik.WinUI.Language.UiText.ParameterView_BtnSave_Text;
                this.btnInit.Text = TalteVik.WinUI.Language.UiText.ParameterView_BtnInit_Text;
                this.btnMyList.Text = TalteVik.WinUI.Language.UiText.ParameterView_BtnMyList_Text;
            } catch {
            }

            try {
                this.ApplyGridColumnHeaders();
            } catch {
            }

            try {
                if (this._vm != null) {
                    // Rows refresh their own localized text, and ResetBindings then makes the grid
                    // re-read every bound value without rebuilding its columns.
                    foreach (var row in this.Vm.Rows) {
                        row.RefreshLanguage();
                    }

                    // ★言語切替通知時にもDisplayName/Description等を再反映するため
                    this._bs.ResetBindings(metadataChanged: false);
                }
            } catch {
            }

            try {
                this.ApplyLanguageToFilterUi();
            } catch {
            }

            try {
                this.ApplyFilterFromUi(preserveSelection: true);
            } catch {
            }

            try {
                this.SyncSelected();
            } catch {
            }

            if (this._paramCtrl != null) {
                try {
                    this.UpdateParamCtrl();
                } catch {
                }

                try {
                    this.UpdateParamCtrlHoverHint();
                } catch {
                }

                try {
                    this._paramCtrl.RefreshLanguage();
                } catch {
                }
            }

            try {
                if (this.lblNoComment != null && this.lblComment != null) {
                    // With a row selected, the number and description labels are rewritten from
                    // it; with none, they keep what SyncSelected set.
                    if (this._vm?.Selected != null) {
                        this.lblNoComment.Text = $"#{this._vm.Selected.DisplayNo}";
                        this.lblComment.Text = this._vm.Selected.Description ?? "";
                    }
                }
            } catch {
            }
        }
        #endregion

        #region Myリスト

        /// <summary>
        /// Opens or re-shows the single My-list window. A new window gets the view model and a
        /// callback that reads the unlock box live, so the unlock state is never copied; its
        /// FormClosed handler clears the field, so the next call creates another. Inside a dock
        /// panel, a new window floats at computed bounds, and a window that has left the panel is
        /// shown floating again; without a dock panel, it is shown owned by this view.
        /// </summary>
        private void ShowMyListView() {
            if (this.IsDisposed || this.Disposing) {
                return;
            }

            if (this._vm is null) {
                return;
            }

            var createdNow = false;

            if (this._myListView is null || this._myListView.IsDisposed) {
                this._myListView = new ParameterMyListView(this.Vm, () => this.chkUnlock.Checked);
                this._myListView.OnDirtyChanged = () => {
                    try {
                        this.dgvParams.Invalidate();
                    } catch {
                    }
                };

                this._myListView.FormClosed += (_, __) => this._myListView = null;
                createdNow = true;
            }

            try {
                if (this.DockPanel is not null) {
                    if (createdNow) {
                        var root = this.DockPanel.FindForm() ?? this.FindForm();
                        if (root is not null) {
                            var bounds = DockChildBase.BuildInitialFloatBounds(root, this._myListView);
                            this._myListView.Show(this.DockPanel, bounds);
                        } else {
                            this._myListView.Show(this.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.Float);
                        }
                    } else if (this._myListView.DockPanel is null) {
                        this._myListView.Show(this.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.Float);
                    }
                } else {
                    this._myListView.Show(this);
                }

                try {
                    this._myListView.SetHeaderConnectionText(this.lblConn?.Text ?? "");
                } catch {
                }

                this._myListView.Activate();
                this._myListView.BringToFront();
            } catch {
            }
        }

        /// <summary>
        /// Creates the right-click menu only once. Its item acts on the grid's current row at click
        /// time, which the right-click handler has already moved to the clicked row.
        /// </summary>
        private void EnsureMyListRemoveMenu() {
            if (this._cmsMyListRemove is not null) {
                return;
            }

            this._miMyListRemove = new System.Windows.Forms.ToolStripMenuItem { Text = TalteVik.WinUI.Language.UiText.ParameterMyListView_Menu_Remove_Text };
            this._miMyListRemove.Click += (_, __) => {
                try {
                    var row = this.dgvParams.CurrentRow?.DataBoundItem as ParameterRowVm;
                    if (row is not null) {
                        this.Vm.RemoveFromMyList(row.CanonicalNo);
                    }
                } catch {
                }
            };

            this._cmsMyListRemove = new System.Windows.Forms.ContextMenuStrip();
            _ = this._cmsMyListRemove.Items.Add(this._miMyListRemove);
        }

        /// <summary>
        /// A right-click on a data row makes that row current, then shows the menu with its item
        /// enabled only when the parameter is in the My list. A negative row index does nothing,
        /// and a negative column index falls back to column 0.
        /// </summary>
        private void DgvParams_CellMouseDown_MyListRemove(object? sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e) {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) {
                return;
            }

            if (e.RowIndex < 0 || e.RowIndex >= this.dgvParams.Rows.Count) {
                return;
            }

            // ★右クリックした行を現在行にする。
            try {
                var c = e.ColumnIndex >= 0 ? e.ColumnIndex : 0;
                this.dgvParams.CurrentCell = this.dgvParams.Rows[e.RowIndex].Cells[c];
                this.dgvParams.Rows[e.RowIndex].Selected = true;
            } catch {
            }

            if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out var row)) {
                return;
            }

            this.EnsureMyListRemoveMenu();
            try {
                if (this._miMyListRemove is not null) {
                    this._miMyListRemove.Enabled = this.Vm.ContainsInMyList(row.CanonicalNo);
                }
            } catch {
            }

            try {
                this._cmsMyListRemove?.Show(System.Windows.Forms.Cursor.Position);
            } catch {
            }
        }

        #endregion

        #region デザイナー

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlCommandBar;
        private System.Windows.Forms.Label lblConn;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.TableLayoutPanel tlTopFilters;
        private System.Windows.Forms.ComboBox cbCategory;
        private System.Windows.Forms.ComboBox cbSpec;
        private System.Windows.Forms.Button btnMyList;
        private System.Windows.Forms.Label lblCategory;
        private System.Windows.Forms.Label lblSpec;
        private System.Windows.Forms.TableLayoutPanel tlClient;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.TableLayoutPanel tlButtonsGrid;
        internal System.Windows.Forms.DataGridView dgvParams;
        private System.Windows.Forms.Button btnTransfer;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.CheckBox chkUnlock;
        private System.Windows.Forms.Button btnInit;
        private System.Windows.Forms.Panel pnlParamCtrlHost;
        private System.Windows.Forms.Panel pnlBottomLeft;
        private System.Windows.Forms.Label lblNoComment;
        private System.Windows.Forms.Panel pnlComment;
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.TableLayoutPanel tlLegend;
        private System.Windows.Forms.Label lblLegendA;
        private System.Windows.Forms.Label lblLegendB;
        private System.Windows.Forms.Label lblLegendC;
        private System.Windows.Forms.Label lblLegendD;

        /// <summary>
        /// Disposes only the component container. The view's own resources are released by
        /// DisposeOwnedResources through the Disposed event.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the control tree: header bar, filter row, then a client table. The
        /// table's first row holds the grid across both columns, its second row holds the detail
        /// editor host and the button table, and its third row holds the description pane and the
        /// legend. btnInit starts hidden, so SyncBottomRightLayout gives the button table its
        /// two-row form.
        /// </summary>
        private void InitializeComponent() {
            var dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            var dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            var dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterView));
            this.pnlCommandBar = new System.Windows.Forms.Panel();
            this.lblConn = new System.Windows.Forms.Label();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.tlTopFilters = new System.Windows.Forms.TableLayoutPanel();
            this.lblCategory = new System.Windows.Forms.Label();
            this.cbCategory = new System.Windows.Forms.ComboBox();
            this.lblSpec = new System.Windows.Forms.Label();
            this.cbSpec = new System.Windows.Forms.ComboBox();
            this.btnMyList = new System.Windows.Forms.Button();
            this.tlClient = new System.Windows.Forms.TableLayoutPanel();
            this.dgvParams = new System.Windows.Forms.DataGridView();
            this.pnlParamCtrlHost = new System.Windows.Forms.Panel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.tlButtonsGrid = new System.Windows.Forms.TableLayoutPanel();
            this.btnTransfer = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.chkUnlock = new System.Windows.Forms.CheckBox();
            this.btnInit = new System.Windows.Forms.Button();
            this.pnlBottomLeft = new System.Windows.Forms.Panel();
            this.pnlComment = new System.Windows.Forms.Panel();
            this.lblComment = new System.Windows.Forms.Label();
            this.lblNoComment = new System.Windows.Forms.Label();
            this.tlLegend = new System.Windows.Forms.TableLayoutPanel();
            this.lblLegendA = new System.Windows.Forms.Label();
            this.lblLegendB = new System.Windows.Forms.Label();
            this.lblLegendC = new System.Windows.Forms.Label();
            this.lblLegendD = new System.Windows.Forms.Label();
            this.pnlCommandBar.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.tlTopFilters.SuspendLayout();
            this.tlClient.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.dgvParams).BeginInit();
            this.pnlButtons.SuspendLayout();
            this.tlButtonsGrid.SuspendLayout();
            this.pnlBottomLeft.SuspendLayout();
            this.pnlComment.SuspendLayout();
            this.tlLegend.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlCommandBar
            // 
            this.pnlCommandBar.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.pnlCommandBar.Controls.Add(this.lblConn);
            this.pnlCommandBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlCommandBar.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlCommandBar.Location = new System.Drawing.Point(0, 0);
            this.pnlCommandBar.Margin = new System.Windows.Forms.Padding(0);
            this.pnlCommandBar.Name = "pnlCommandBar";
            this.pnlCommandBar.Size = new System.Drawing.Size(798, 29);
            this.pnlCommandBar.TabIndex = 0;
            this.pnlCommandBar.Tag = "bar:header";
            // 
            // lblConn
            // 
            this.lblConn.AutoEllipsis = true;
            this.lblConn.BackColor = System.Drawing.Color.Transparent;
            this.lblConn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConn.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblConn.Location = new System.Drawing.Point(0, 0);
            this.lblConn.Margin = new System.Windows.Forms.Padding(0);
            this.lblConn.Name = "lblConn";
            this.lblConn.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblConn.Size = new System.Drawing.Size(798, 29);
            this.lblConn.TabIndex = 0;
            this.lblConn.Tag = "role:conn";
            this.lblConn.Text = "未選択";
            this.lblConn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.pnlTop.Controls.Add(this.tlTopFilters);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlTop.Location = new System.Drawing.Point(0, 29);
            this.pnlTop.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Padding = new System.Windows.Forms.Padding(10, 3, 7, 3);
            this.pnlTop.Size = new System.Drawing.Size(798, 44);
            this.pnlTop.TabIndex = 1;
            // 
            // tlTopFilters
            // 
            this.tlTopFilters.BackColor = System.Drawing.Color.Transparent;
            this.tlTopFilters.ColumnCount = 7;
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 165f));
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15f));
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 165f));
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tlTopFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100f));
            this.tlTopFilters.Controls.Add(this.lblCategory, 0, 0);
            this.tlTopFilters.Controls.Add(this.cbCategory, 1, 0);
            this.tlTopFilters.Controls.Add(this.lblSpec, 3, 0);
            this.tlTopFilters.Controls.Add(this.cbSpec, 4, 0);
            this.tlTopFilters.Controls.Add(this.btnMyList, 6, 0);
            this.tlTopFilters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlTopFilters.Location = new System.Drawing.Point(10, 3);
            this.tlTopFilters.Margin = new System.Windows.Forms.Padding(0);
            this.tlTopFilters.Name = "tlTopFilters";
            this.tlTopFilters.RowCount = 1;
            this.tlTopFilters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38f));
            this.tlTopFilters.Size = new System.Drawing.Size(781, 38);
            this.tlTopFilters.TabIndex = 0;
            // 
            // lblCategory
            // 
            this.lblCategory.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCategory.AutoSize = true;
            this.lblCategory.BackColor = System.Drawing.Color.Transparent;
            this.lblCategory.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCategory.Location = new System.Drawing.Point(0, 9);
            this.lblCategory.Margin = new System.Windows.Forms.Padding(0);
            this.lblCategory.Name = "lblCategory";
            this.lblCategory.Size = new System.Drawing.Size(51, 19);
            this.lblCategory.TabIndex = 0;
            this.lblCategory.Text = "項目：";
            // 
            // cbCategory
            // 
            this.cbCategory.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cbCategory.BackColor = System.Drawing.Color.White;
            this.cbCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCategory.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cbCategory.FormattingEnabled = true;
            this.cbCategory.IntegralHeight = false;
            this.cbCategory.Location = new System.Drawing.Point(51, 7);
            this.cbCategory.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.cbCategory.Name = "cbCategory";
            this.cbCategory.Size = new System.Drawing.Size(165, 25);
            this.cbCategory.TabIndex = 1;
            // 
            // lblSpec
            // 
            this.lblSpec.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblSpec.AutoSize = true;
            this.lblSpec.BackColor = System.Drawing.Color.Transparent;
            this.lblSpec.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblSpec.Location = new System.Drawing.Point(231, 9);
            this.lblSpec.Margin = new System.Windows.Forms.Padding(0);
            this.lblSpec.Name = "lblSpec";
            this.lblSpec.Size = new System.Drawing.Size(51, 19);
            this.lblSpec.TabIndex = 2;
            this.lblSpec.Text = "仕様：";
            // 
            // cbSpec
            // 
            this.cbSpec.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cbSpec.BackColor = System.Drawing.Color.White;
            this.cbSpec.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSpec.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cbSpec.FormattingEnabled = true;
            this.cbSpec.IntegralHeight = false;
            this.cbSpec.Location = new System.Drawing.Point(282, 7);
            this.cbSpec.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.cbSpec.Name = "cbSpec";
            this.cbSpec.Size = new System.Drawing.Size(165, 25);
            this.cbSpec.TabIndex = 3;
            // 
            // btnMyList
            // 
            this.btnMyList.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnMyList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnMyList.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnMyList.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnMyList.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnMyList.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMyList.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnMyList.Location = new System.Drawing.Point(681, 0);
            this.btnMyList.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.btnMyList.Name = "btnMyList";
            this.btnMyList.Size = new System.Drawing.Size(100, 36);
            this.btnMyList.TabIndex = 4;
            this.btnMyList.Tag = "theme:border=always";
            this.btnMyList.Text = "Myリスト";
            this.btnMyList.UseVisualStyleBackColor = false;
            // 
            // tlClient
            // 
            this.tlClient.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tlClient.ColumnCount = 2;
            this.tlClient.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 550f));
            this.tlClient.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 180f));
            this.tlClient.Controls.Add(this.dgvParams, 0, 0);
            this.tlClient.Controls.Add(this.pnlParamCtrlHost, 0, 1);
            this.tlClient.Controls.Add(this.pnlButtons, 1, 1);
            this.tlClient.Controls.Add(this.pnlBottomLeft, 0, 2);
            this.tlClient.Controls.Add(this.tlLegend, 1, 2);
            this.tlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlClient.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tlClient.Location = new System.Drawing.Point(0, 73);
            this.tlClient.Margin = new System.Windows.Forms.Padding(0);
            this.tlClient.Name = "tlClient";
            this.tlClient.Padding = new System.Windows.Forms.Padding(10, 6, 10, 10);
            this.tlClient.RowCount = 3;
            this.tlClient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tlClient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 133f));
            this.tlClient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 90f));
            this.tlClient.Size = new System.Drawing.Size(798, 479);
            this.tlClient.TabIndex = 2;
            // 
            // dgvParams
            // 
            this.dgvParams.AllowUserToAddRows = false;
            this.dgvParams.AllowUserToDeleteRows = false;
            this.dgvParams.AllowUserToResizeRows = false;
            this.dgvParams.BackgroundColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.dgvParams.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvParams.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvParams.ColumnHeadersHeight = 30;
            this.dgvParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.tlClient.SetColumnSpan(this.dgvParams, 2);
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvParams.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvParams.EnableHeadersVisualStyles = false;
            this.dgvParams.GridColor = System.Drawing.Color.FromArgb(30, 57, 74);
            this.dgvParams.Location = new System.Drawing.Point(10, 6);
            this.dgvParams.Margin = new System.Windows.Forms.Padding(0);
            this.dgvParams.MultiSelect = false;
            this.dgvParams.Name = "dgvParams";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvParams.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvParams.RowHeadersVisible = false;
            this.dgvParams.RowHeadersWidth = 51;
            this.dgvParams.RowTemplate.Height = 30;
            this.dgvParams.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvParams.Size = new System.Drawing.Size(778, 240);
            this.dgvParams.TabIndex = 0;
            // 
            // pnlParamCtrlHost
            // 
            this.pnlParamCtrlHost.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.pnlParamCtrlHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlParamCtrlHost.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.pnlParamCtrlHost.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlParamCtrlHost.Location = new System.Drawing.Point(10, 246);
            this.pnlParamCtrlHost.Margin = new System.Windows.Forms.Padding(0);
            this.pnlParamCtrlHost.Name = "pnlParamCtrlHost";
            this.pnlParamCtrlHost.Size = new System.Drawing.Size(586, 133);
            this.pnlParamCtrlHost.TabIndex = 10;
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.pnlButtons.Controls.Add(this.tlButtonsGrid);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlButtons.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlButtons.Location = new System.Drawing.Point(596, 246);
            this.pnlButtons.Margin = new System.Windows.Forms.Padding(0);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(192, 133);
            this.pnlButtons.TabIndex = 1;
            // 
            // tlButtonsGrid
            // 
            this.tlButtonsGrid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tlButtonsGrid.ColumnCount = 2;
            this.tlButtonsGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
            this.tlButtonsGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
            this.tlButtonsGrid.Controls.Add(this.btnTransfer, 0, 0);
            this.tlButtonsGrid.Controls.Add(this.btnSave, 1, 0);
            this.tlButtonsGrid.Controls.Add(this.btnUpdate, 0, 1);
            this.tlButtonsGrid.Controls.Add(this.chkUnlock, 1, 1);
            this.tlButtonsGrid.Controls.Add(this.btnInit, 1, 2);
            this.tlButtonsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlButtonsGrid.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tlButtonsGrid.Location = new System.Drawing.Point(0, 0);
            this.tlButtonsGrid.Margin = new System.Windows.Forms.Padding(0);
            this.tlButtonsGrid.Name = "tlButtonsGrid";
            this.tlButtonsGrid.RowCount = 3;
            this.tlButtonsGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333f));
            this.tlButtonsGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333f));
            this.tlButtonsGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.3333f));
            this.tlButtonsGrid.Size = new System.Drawing.Size(192, 133);
            this.tlButtonsGrid.TabIndex = 0;
            // 
            // btnTransfer
            // 
            this.btnTransfer.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnTransfer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnTransfer.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnTransfer.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnTransfer.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnTransfer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTransfer.Font = new System.Drawing.Font("Yu Gothic UI", 14f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.btnTransfer.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnTransfer.Location = new System.Drawing.Point(3, 3);
            this.btnTransfer.Name = "btnTransfer";
            this.btnTransfer.Size = new System.Drawing.Size(90, 38);
            this.btnTransfer.TabIndex = 0;
            this.btnTransfer.Tag = "theme:border=always";
            this.btnTransfer.Text = "転送";
            this.btnTransfer.UseVisualStyleBackColor = false;
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnSave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnSave.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnSave.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnSave.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Font = new System.Drawing.Font("Yu Gothic UI", 14f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.btnSave.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnSave.Location = new System.Drawing.Point(99, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 38);
            this.btnSave.TabIndex = 1;
            this.btnSave.Tag = "theme:border=always";
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = false;
            // 
            // btnUpdate
            // 
            this.btnUpdate.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnUpdate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnUpdate.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnUpdate.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnUpdate.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnUpdate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpdate.Font = new System.Drawing.Font("Yu Gothic UI", 14f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.btnUpdate.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnUpdate.Location = new System.Drawing.Point(3, 47);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(90, 38);
            this.btnUpdate.TabIndex = 2;
            this.btnUpdate.Tag = "theme:border=always";
            this.btnUpdate.Text = "更新";
            this.btnUpdate.UseVisualStyleBackColor = false;
            // 
            // chkUnlock
            // 
            this.chkUnlock.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkUnlock.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.chkUnlock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkUnlock.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.chkUnlock.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.chkUnlock.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.chkUnlock.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.chkUnlock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkUnlock.Font = new System.Drawing.Font("Yu Gothic UI", 14f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.chkUnlock.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkUnlock.Location = new System.Drawing.Point(99, 47);
            this.chkUnlock.Name = "chkUnlock";
            this.chkUnlock.Size = new System.Drawing.Size(90, 38);
            this.chkUnlock.TabIndex = 3;
            this.chkUnlock.Tag = "theme:border=always theme:hoverbg-preserve-image";
            this.chkUnlock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkUnlock.UseVisualStyleBackColor = false;
            // 
            // btnInit
            // 
            this.btnInit.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnInit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnInit.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnInit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnInit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnInit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInit.Font = new System.Drawing.Font("Yu Gothic UI", 14f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.btnInit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnInit.Location = new System.Drawing.Point(99, 91);
            this.btnInit.Name = "btnInit";
            this.btnInit.Size = new System.Drawing.Size(90, 39);
            this.btnInit.TabIndex = 4;
            this.btnInit.Tag = "theme:border=always";
            this.btnInit.Text = "初期化";
            this.btnInit.UseVisualStyleBackColor = false;
            this.btnInit.Visible = false;
            // 
            // pnlBottomLeft
            // 
            this.pnlBottomLeft.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.pnlBottomLeft.Controls.Add(this.pnlComment);
            this.pnlBottomLeft.Controls.Add(this.lblNoComment);
            this.pnlBottomLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBottomLeft.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlBottomLeft.Location = new System.Drawing.Point(10, 379);
            this.pnlBottomLeft.Margin = new System.Windows.Forms.Padding(0);
            this.pnlBottomLeft.Name = "pnlBottomLeft";
            this.pnlBottomLeft.Size = new System.Drawing.Size(586, 90);
            this.pnlBottomLeft.TabIndex = 2;
            // 
            // pnlComment
            // 
            this.pnlComment.AutoScroll = true;
            this.pnlComment.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.pnlComment.Controls.Add(this.lblComment);
            this.pnlComment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlComment.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.pnlComment.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlComment.Location = new System.Drawing.Point(44, 0);
            this.pnlComment.Name = "pnlComment";
            this.pnlComment.Size = new System.Drawing.Size(542, 90);
            this.pnlComment.TabIndex = 1;
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.BackColor = System.Drawing.Color.Transparent;
            this.lblComment.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.lblComment.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblComment.Location = new System.Drawing.Point(3, 3);
            this.lblComment.MaximumSize = new System.Drawing.Size(410, 0);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(37, 19);
            this.lblComment.TabIndex = 0;
            this.lblComment.Text = "内容";
            // 
            // lblNoComment
            // 
            this.lblNoComment.BackColor = System.Drawing.Color.Transparent;
            this.lblNoComment.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblNoComment.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.lblNoComment.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblNoComment.Location = new System.Drawing.Point(0, 0);
            this.lblNoComment.Name = "lblNoComment";
            this.lblNoComment.Size = new System.Drawing.Size(44, 90);
            this.lblNoComment.TabIndex = 0;
            this.lblNoComment.Text = "#";
            // 
            // tlLegend
            // 
            this.tlLegend.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlLegend.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tlLegend.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.OutsetPartial;
            this.tlLegend.ColumnCount = 1;
            this.tlLegend.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tlLegend.Controls.Add(this.lblLegendA, 0, 0);
            this.tlLegend.Controls.Add(this.lblLegendB, 0, 1);
            this.tlLegend.Controls.Add(this.lblLegendC, 0, 2);
            this.tlLegend.Controls.Add(this.lblLegendD, 0, 3);
            this.tlLegend.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlLegend.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.tlLegend.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tlLegend.Location = new System.Drawing.Point(596, 379);
            this.tlLegend.Margin = new System.Windows.Forms.Padding(0);
            this.tlLegend.Name = "tlLegend";
            this.tlLegend.RowCount = 4;
            this.tlLegend.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25f));
            this.tlLegend.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25f));
            this.tlLegend.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25f));
            this.tlLegend.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25f));
            this.tlLegend.Size = new System.Drawing.Size(192, 90);
            this.tlLegend.TabIndex = 3;
            // 
            // lblLegendA
            // 
            this.lblLegendA.BackColor = System.Drawing.Color.Transparent;
            this.lblLegendA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLegendA.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.lblLegendA.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblLegendA.Location = new System.Drawing.Point(6, 3);
            this.lblLegendA.Name = "lblLegendA";
            this.lblLegendA.Size = new System.Drawing.Size(180, 18);
            this.lblLegendA.TabIndex = 0;
            this.lblLegendA.Text = "通常";
            this.lblLegendA.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLegendB
            // 
            this.lblLegendB.BackColor = System.Drawing.Color.Transparent;
            this.lblLegendB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLegendB.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.lblLegendB.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblLegendB.Location = new System.Drawing.Point(6, 24);
            this.lblLegendB.Name = "lblLegendB";
            this.lblLegendB.Size = new System.Drawing.Size(180, 18);
            this.lblLegendB.TabIndex = 1;
            this.lblLegendB.Text = "要電源リセット";
            this.lblLegendB.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLegendC
            // 
            this.lblLegendC.BackColor = System.Drawing.Color.Transparent;
            this.lblLegendC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLegendC.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            this.lblLegendC.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblLegendC.Location = new System.Drawing.Point(6, 45);
            this.lblLegendC.Name = "lblLegendC";
            this.lblLegendC.Size = new System.Drawing.Size(180, 18);
            this.lblLegendC.TabIndex = 2;
            this.lblLegendC.Text = "(基本設定)";
            this.lblLegendC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLegendD
            // 
            this.lblLegendD.BackColor = System.Drawing.Color.Transparent;
            this.lblLegendD.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblLegendD.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.lblLegendD.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblLegendD.Location = new System.Drawing.Point(6, 66);
            this.lblLegendD.Name = "lblLegendD";
            this.lblLegendD.Size = new System.Drawing.Size(180, 21);
            this.lblLegendD.TabIndex = 3;
            this.lblLegendD.Text = "読込専用";
            this.lblLegendD.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ParameterView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.ClientSize = new System.Drawing.Size(798, 552);
            this.Controls.Add(this.tlClient);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlCommandBar);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "ParameterView";
            this.TabText = "パラメータ";
            this.Text = "パラメータ";
            this.pnlCommandBar.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.tlTopFilters.ResumeLayout(false);
            this.tlTopFilters.PerformLayout();
            this.tlClient.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.dgvParams).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.tlButtonsGrid.ResumeLayout(false);
            this.pnlBottomLeft.ResumeLayout(false);
            this.pnlComment.ResumeLayout(false);
            this.pnlComment.PerformLayout();
            this.tlLegend.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region フィルタ（項目／仕様）

        /// <summary>
        /// Sets up the category combo and fills it only when it has no data source yet, so repeated
        /// calls, such as from ReloadAllFromDeviceAsync, keep the current choice.
        /// </summary>
        private void InitializeCategoryUi() {
            this.EnsureCategoryComboInitialized();
            if (this.cbCategory.DataSource != null) {
                return;
            }

            this.SetCategoryDataSource(preserveSelection: false);
        }

        private void InitializeSpecUi() {
            this.EnsureSpecComboInitialized();
            if (this.cbSpec.DataSource != null) {
                return;
            }

            this.SetSpecDataSource(preserveSelection: false);
        }

        /// <summary>
        /// Rebuilds both combos' items so their display text follows the new language, keeping the
        /// current selection. Combos that were never filled are left empty.
        /// </summary>
        private void ApplyLanguageToFilterUi() {
            if (this.cbCategory?.DataSource != null) {
                this.SetCategoryDataSource(preserveSelection: true);
            }

            if (this.cbSpec?.DataSource != null) {
                this.SetSpecDataSource(preserveSelection: true);
            }

            SafeRefresh(this.cbCategory);
            SafeRefresh(this.cbSpec);
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps exactly one Format handler, however often this
        /// runs.
        /// </summary>
        private void EnsureCategoryComboInitialized() {
            this.cbCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCategory.FormattingEnabled = true;

            // ★二重登録を避ける
            this.cbCategory.Format -= this.CbCategory_Format;
            this.cbCategory.Format += this.CbCategory_Format;
        }

        private void EnsureSpecComboInitialized() {
            this.cbSpec.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSpec.DisplayMember = "Display";
            this.cbSpec.ValueMember = "Value";
        }

        /// <summary>
        /// Replaces the category list under _syncing, so SelectedIndexChanged does not filter
        /// again. A previous choice is found first by identity, then by the IsAll flag and name;
        /// failing that, the all-categories entry is chosen, or else the first item. The return
        /// inside the try still clears _syncing through finally.
        /// </summary>
        private void SetCategoryDataSource(bool preserveSelection) {
            if (this.cbCategory == null) {
                return;
            }

            var prev = preserveSelection ? this.cbCategory.SelectedItem as TalteVik.Domain.StaticValues.ParameterCategoryCatalog.Category : null;
            var items = this.BuildVisibleCategories();

            this._syncing = true;
            try {
                this.cbCategory.DataSource = items;

                // 同一インスタンス → 同名・同種別 の順で以前の選択を探す
                if (prev != null) {
                    var match = items.FirstOrDefault(c => ReferenceEquals(c, prev))
                                ?? items.FirstOrDefault(c => c.IsAll == prev.IsAll && string.Equals(c.Name, prev.Name, System.StringComparison.Ordinal));
                    if (match != null) {
                        this.cbCategory.SelectedItem = match;
                    }
                }

                if (this.cbCategory.SelectedItem == null) {
                    var all = items.FirstOrDefault(c => c.IsAll);
                    if (all != null) {
                        this.cbCategory.SelectedItem = all;
                        return;
                    }

                    if (this.cbCategory.Items.Count > 0) {
                        this.cbCategory.SelectedIndex = 0;
                    }
                }
            } finally {
                this._syncing = false;
            }
        }

        /// <summary>
        /// Picks the catalog from the view model's firmware main number: below 300 gives
        /// ItemsFw000, anything else ItemsFw300, and a failing read counts as 0. Example: 250
        /// selects the first list and 300 the second. ToList gives the combo a list of its own.
        /// </summary>
        private System.Collections.Generic.List<TalteVik.Domain.StaticValues.ParameterCategoryCatalog.Category> BuildVisibleCategories() {
            var fwMain = 0;
            try {
                fwMain = this.Vm.RoutingFirmwareMain;
            } catch {
                fwMain = 0;
            }

            // ファームウェア主番号 300 未満は旧カテゴリ一覧
            return (fwMain < 300
                ? TalteVik.Domain.StaticValues.ParameterCategoryCatalog.ItemsFw000
                : TalteVik.Domain.StaticValues.ParameterCategoryCatalog.ItemsFw300).ToList();
        }

        /// <summary>
        /// Rebuilds the spec items with localized text and reselects by filter value, because the
        /// item objects are new on each call. All is the default whenever nothing is kept.
        /// </summary>
        private void SetSpecDataSource(bool preserveSelection) {
            if (this.cbSpec == null) {
                return;
            }

            var prev = preserveSelection
                ? (this.cbSpec.SelectedItem as ParameterSpecItem)?.Value ?? ParameterSpecFilter.All
                : ParameterSpecFilter.All;
            var items = this.BuildSpecItems();

            this._syncing = true;
            try {
                this.cbSpec.DataSource = items;

                var match = items.FirstOrDefault(x => x.Value == prev);
                if (match != null) {
                    this.cbSpec.SelectedItem = match;
                    return;
                }

                this.cbSpec.SelectedIndex = 0;
            } finally {
                this._syncing = false;
            }
        }

        /// <summary>
        /// Refresh repaints at once and Invalidate queues one more paint; a failure in either is
        /// ignored.
        /// </summary>
        private static void SafeRefresh(System.Windows.Forms.Control? c) {
            if (c == null || c.IsDisposed) {
                return;
            }

            try {
                c.Refresh();
            } catch {
            }

            try {
                c.Invalidate();
            } catch {
            }
        }

        /// <summary>
        /// List order sets the combo order. All comes first, which is also where SelectedIndex 0 in
        /// SetSpecDataSource falls back to.
        /// </summary>
        private System.Collections.Generic.List<ParameterSpecItem> BuildSpecItems() {
            return new System.Collections.Generic.List<ParameterSpecItem> {
                new ParameterSpecItem(TalteVik.WinUI.Language.UiText.ParameterView_SpecFilter_All, ParameterSpecFilter.All),
                new ParameterSpecItem(TalteVik.WinUI.Language.UiText.ParameterView_SpecFilter_UsbOnly, ParameterSpecFilter.UsbOnly),
                new ParameterSpecItem(TalteVik.WinUI.Language.UiText.ParameterView_SpecFilter_DigitalIoOnly, ParameterSpecFilter.DigitalIoOnly),
                new ParameterSpecItem(TalteVik.WinUI.Language.UiText.ParameterView_SpecFilter_SpiOnly, ParameterSpecFilter.SpiOnly),
                new ParameterSpecItem(TalteVik.WinUI.Language.UiText.ParameterView_SpecFilter_EtherCatOnly, ParameterSpecFilter.EtherCatOnly),
            };
        }

        /// <summary>
        /// Reapplies the filter from both combos. Under _syncing, the current cell is cleared so
        /// CurrentCellChanged does not sync, the kept canonical number is stored as pending, and
        /// the first-row flag is raised. RestoreSelectionAfterBinding checks that flag before the
        /// pending number; the binding pass ran under _syncing, so it is called once more after it
        /// and selects the first visible row, whose description and editor then follow.
        /// </summary>
        private void ApplyFilterFromUi(bool preserveSelection) {
            int? keepCanonical = preserveSelection ? this.Vm.Selected?.CanonicalNo : null;
            var category = this.cbCategory.SelectedItem as TalteVik.Domain.StaticValues.ParameterCategoryCatalog.Category;
            var spec = (this.cbSpec.SelectedItem as ParameterSpecItem)?.Value ?? ParameterSpecFilter.All;

            this._syncing = true;
            try {
                this.dgvParams.CurrentCell = null;
                this._pendingSelectCanonical = keepCanonical;
                this._forceSelectFirstOnBind = true;
                this.Vm.ApplyFilter(category, spec);
            } finally {
                this._syncing = false;
            }

            this.RestoreSelectionAfterBinding();
        }

        /// <summary>
        /// Supplies the combo's display text: empty for null and ToString for other item types. For
        /// a category, firmware below 300 looks the name up in its own resources, falling back to
        /// the raw name; otherwise UiResourceResolver resolves it.
        /// </summary>
        private void CbCategory_Format(object? sender, System.Windows.Forms.ListControlConvertEventArgs e) {
            if (e.ListItem == null) {
                e.Value = "";
                return;
            }

            if (e.ListItem is not TalteVik.Domain.StaticValues.ParameterCategoryCatalog.Category category) {
                e.Value = e.ListItem.ToString();
                return;
            }

            var fwMain = 0;
            try {
                fwMain = this.Vm.RoutingFirmwareMain;
            } catch {
                fwMain = 0;
            }

            // 旧ファームウェアは専用リソースから表示名を引く
            if (fwMain < 300) {
                e.Value = TalteVik.Domain.Language.ParameterInfo_Fw000.ResourceManager.GetString(category.Name, TalteVik.Domain.Language.ParameterInfo_Fw000.Culture) ?? category.Name;
                return;
            }

            e.Value = UiResourceResolver.Resolve(category.Name);
        }

        #endregion

        #region 編集制御

        /// <summary>
        /// Refuses every edit when no value column can be found. In the value column, it refuses
        /// rows that CanEditRow rejects and records the row index that CellValidating later checks.
        /// Other columns return untouched because they are read-only.
        /// </summary>
        private void DgvParams_CellBeginEdit(object? sender, System.Windows.Forms.DataGridViewCellCancelEventArgs e) {
            var valueCol = this.GetValueColumnIndex();
            if (valueCol < 0) {
                e.Cancel = true;
                return;
            }

            if (e.ColumnIndex != valueCol) {
                return;
            }

            if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out var row) || !this.CanEditRow(row)) {
                e.Cancel = true;
                return;
            }

            this._editRowIndex = e.RowIndex;
        }

        /// <summary>
        /// Validates only the value cell of the row whose edit began, so moving through other cells
        /// never triggers a message. While a rejection is pending, every validation is cancelled,
        /// which keeps focus in place until the warning is dismissed.
        /// </summary>
        private void DgvParams_CellValidating(object? sender, System.Windows.Forms.DataGridViewCellValidatingEventArgs e) {
            if (this.IsDisposed) {
                return;
            }

            // ★拒否メッセージ表示中は次の検証を通さない
            if (this._editRejectInFlight) {
                e.Cancel = true;
                return;
            }

            var valueCol = this.GetValueColumnIndex();
            if (valueCol < 0 || e.ColumnIndex != valueCol) {
                return;
            }

            if (this._editRowIndex < 0 || e.RowIndex != this._editRowIndex) {
                return;
            }

            if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out var row)) {
                return;
            }

            if (!row.TryValidateCandidateText(e.FormattedValue?.ToString(), out var message)) {
                e.Cancel = true;
                this.RejectEditAsync(message);
            }
        }

        /// <summary>
        /// Posts the cancel and the warning instead of showing them inside the validating event.
        /// The flag blocks further rejections until the box closes, and it is cleared if posting
        /// fails.
        /// </summary>
        private void RejectEditAsync(string? message) {
            if (this._editRejectInFlight) {
                return;
            }

            this._editRejectInFlight = true;
            try {
                // ★検証イベント中にダイアログを出さないよう、後から取消と警告を行う
                this.BeginInvoke(new System.Action(() => {
                    try {
                        try {
                            this.dgvParams.CancelEdit();
                        } catch {
                        }

                        // Clearing the edit row stops CellValidating from checking this cell again
                        // after the cancel.
                        this._editRowIndex = -1;
                        System.Windows.Forms.MessageBox.Show(this, message ?? "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    } finally {
                        this._editRejectInFlight = false;
                    }
                }));
            } catch {
                this._editRejectInFlight = false;
            }
        }

        /// <summary>
        /// After an edit ends, the locks, detail editor, row paint and My-list grid are refreshed.
        /// The finally block always clears the edit row index, even when the row lookup fails.
        /// </summary>
        private void DgvParams_CellEndEdit(object? sender, System.Windows.Forms.DataGridViewCellEventArgs e) {
            try {
                if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out _)) {
                    return;
                }

                this.ApplyEditLockToGrid();
                this.UpdateParamCtrl();
                this.UpdateParamCtrlHoverHint();

                if (e.RowIndex >= 0 && e.RowIndex < this.dgvParams.Rows.Count) {
                    this.dgvParams.InvalidateRow(e.RowIndex);
                }

                try {
                    this._myListView?.InvalidateGrid();
                } catch {
                }
            } catch {
            } finally {
                this._editRowIndex = -1;
            }
        }

        /// <summary>
        /// Styles every cell from its row view model and passes along whether the row is in the
        /// pending save list. A missing style is created from the grid's default.
        /// </summary>
        private void DgvParams_CellFormatting(object? sender, System.Windows.Forms.DataGridViewCellFormattingEventArgs e) {
            if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out var row)) {
                return;
            }

            var style = e.CellStyle;
            if (style == null) {
                var def = this.dgvParams.DefaultCellStyle;
                style = def != null ? new System.Windows.Forms.DataGridViewCellStyle(def) : new System.Windows.Forms.DataGridViewCellStyle();
                e.CellStyle = style;
            }

            var pendingSave = this._vm?.HasPendingSaveLine(row.CanonicalNo) ?? false;
            ParameterGridStyler.ApplyRowStyle(
                style,
                row,
                this.dgvParams,
                ThemeHub.Instance.Palette,
                ThemeHub.Instance.Current == UiTheme.Dark,
                pendingSave,
                this.GetGridEmphasisFont,
                this.Font);
        }

        /// <summary>
        /// Moves to the UI thread, keeps the value column editable and sets each value cell's
        /// ReadOnly from CanEditRow. A read-only column would override every cell in it, so the
        /// per-row rule has to live on the cells. Rows not bound to a ParameterRowVm are skipped.
        /// </summary>
        private void ApplyEditLockToGrid() {
            if (this.IsDisposed) {
                return;
            }

            if (this.InvokeRequired) {
                try {
                    this.BeginInvoke(new System.Action(this.ApplyEditLockToGrid));
                } catch {
                }
                return;
            }

            try {
                var valueCol = this.GetValueColumnIndex();
                if (valueCol < 0 || valueCol >= this.dgvParams.Columns.Count) {
                    return;
                }

                // ★列は編集可にしておき、セル単位で行ロックを反映する
                try {
                    this.dgvParams.Columns[valueCol].ReadOnly = false;
                } catch {
                }

                foreach (System.Windows.Forms.DataGridViewRow gridRow in this.dgvParams.Rows) {
                    if (gridRow?.DataBoundItem is not ParameterRowVm row || gridRow.Cells.Count <= valueCol) {
                        continue;
                    }

                    try {
                        gridRow.Cells[valueCol].ReadOnly = !this.CanEditRow(row);
                    } catch {
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns the first lock reason that applies, in this order: read-only, key parameter with
        /// unlock off, graph capture, then the operation-mode lock. An empty string means no hint.
        /// Busy state and reserved rows are not checked here.
        /// </summary>
        private string GetEditLockHint(ParameterRowVm? row) {
            if (row == null) {
                return "";
            }

            if (row.IsReadOnly) {
                return TalteVik.WinUI.Language.UiText.ParameterView_Hint_ReadOnly;
            }

            if (row.IsKeyParameter && !this.chkUnlock.Checked) {
                return TalteVik.WinUI.Language.UiText.ParameterView_Hint_KeyLocked;
            }

            if (this.Vm.IsGraphCaptureLockedRow(row)) {
                return TalteVik.WinUI.Language.UiText.ParameterView_Hint_GraphCapturing;
            }

            if (this.IsHighInterfaceLockedByOperationMode(row)) {
                return TalteVik.WinUI.Language.UiText.ParameterView_Hint_HighInterfaceLockedByOpMode;
            }

            return "";
        }

        /// <summary>
        /// Puts the current row's lock hint on the detail editor, every child inside it and the
        /// host panel, so hovering anywhere over them shows the same text. An empty hint clears
        /// them.
        /// </summary>
        private void UpdateParamCtrlHoverHint() {
            if (this._paramCtrl == null) {
                return;
            }

            var row = this.Vm.Selected;
            var hint = this.GetEditLockHint(row);
            this.ApplyToolTipRecursive(this._paramCtrl, hint);
            this._hoverTip.SetToolTip(this.pnlParamCtrlHost, hint);
        }

        /// <summary>
        /// Tooltips are set per control, so the text is applied to each descendant by recursion.
        /// </summary>
        private void ApplyToolTipRecursive(System.Windows.Forms.Control? root, string? text) {
            if (root == null) {
                return;
            }

            var tip = text ?? "";
            this._hoverTip.SetToolTip(root, tip);
            foreach (System.Windows.Forms.Control child in root.Controls) {
                this.ApplyToolTipRecursive(child, tip);
            }
        }

        /// <summary>
        /// Grid cell tooltips show the same lock reason as the detail editor.
        /// </summary>
        private void DgvParams_CellToolTipTextNeeded(object? sender, System.Windows.Forms.DataGridViewCellToolTipTextNeededEventArgs e) {
            if (!ParameterGridRowAccess.TryGet(this.dgvParams, e.RowIndex, out var row)) {
                return;
            }

            e.ToolTipText = this.GetEditLockHint(row);
        }

        /// <summary>
        /// Colours the cell editor with the grid's cell background and the palette's text colour,
        /// so editing looks consistent in both themes.
        /// </summary>
        private void DgvParams_EditingControlShowing(object? sender, System.Windows.Forms.DataGridViewEditingControlShowingEventArgs e) {
            try {
                var palette = ThemeHub.Instance.Palette;
                if (e.Control != null) {
                    e.Control.BackColor = this.dgvParams.DefaultCellStyle.BackColor;
                    e.Control.ForeColor = palette.All_Fore;
                }
            } catch {
            }
        }

        /// <summary>
        /// Finds the value column by field reference, then by name, then by bound property. Returns
        /// -1 when none is found, which callers treat as refuse or ignore.
        /// </summary>
        private int GetValueColumnIndex() {
            if (this.dgvParams == null) {
                return -1;
            }

            if (this.colValue != null) {
                var idx = this.colValue.Index;
                if (idx >= 0 && idx < this.dgvParams.Columns.Count) {
                    return idx;
                }
            }

            var byName = this.dgvParams.Columns["colValue"];
            if (byName != null) {
                return byName.Index;
            }

            foreach (System.Windows.Forms.DataGridViewColumn col in this.dgvParams.Columns) {
                if (string.Equals(col.DataPropertyName, "Value", System.StringComparison.Ordinal)) {
                    return col.Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs an async action on the UI thread and returns a task for its completion. On the UI
        /// thread, the action's own task is returned; otherwise the action is posted and a
        /// TaskCompletionSource carries its result or exception back. Continuations run
        /// asynchronously, so a waiting caller does not resume inside the posted callback. After
        /// disposal the action is skipped and a completed task is returned.
        /// </summary>
        private System.Threading.Tasks.Task UiInvokeAsync(System.Func<System.Threading.Tasks.Task> action) {
            if (this.IsDisposed) {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            if (!this.InvokeRequired) {
                return action();
            }

            var tcs = new System.Threading.Tasks.TaskCompletionSource<object?>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            try {
                this.BeginInvoke(new System.Action(async () => {
                    try {
                        await action();
                        tcs.TrySetResult(null);
                    } catch (System.Exception ex) {
                        tcs.TrySetException(ex);
                    }
                }));
            } catch (System.Exception ex) {
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Any failure while reading the box counts as locked.
        /// </summary>
        private bool IsUnlocked() {
            try {
                return this.chkUnlock != null && this.chkUnlock.Checked;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Base edit rule without the operation-mode lock: no row, busy state, a maker-reserved
        /// row, a read-only row, a locked key parameter or graph capture each refuse. The detail
        /// editor uses this base rule; the grid uses CanEditRow.
        /// </summary>
        private bool CanEditRowBase(ParameterRowVm? row) {
            if (row == null) {
                return false;
            }

            if (this._busy) {
                return false;
            }

            if (row.IsReservedByMaker) {
                return false;
            }

            if (row.IsReadOnly) {
                return false;
            }

            if (row.IsKeyParameter && !this.IsUnlocked()) {
                return false;
            }

            if (this.Vm.IsGraphCaptureLockedRow(row)) {
                return false;
            }

            return true;
        }

        private bool CanEditRow(ParameterRowVm? row) {
            return this.CanEditRowBase(row) && !this.IsHighInterfaceLockedByOperationMode(row);
        }

        /// <summary>
        /// Applies only to the row with canonical number 101, and only while the view model reports
        /// the lock as active.
        /// </summary>
        private bool IsHighInterfaceLockedByOperationMode(ParameterRowVm? row) {
            return row != null && row.CanonicalNo == 101 && this.Vm.IsHighInterfaceLockedNow();
        }

        /// <summary>
        /// A transfer needs a changed row that is editable under the full rule, plus device I/O.
        /// </summary>
        private bool CanTransferRow(ParameterRowVm? row) {
            if (row == null || !row.IsDirty) {
                return false;
            }

            return this.CanEditRow(row) && this.Vm.HasIo;
        }

        #endregion

        #region 選択同期

        /// <summary>
        /// Stores the row's canonical number and column as both the last focus and the pending
        /// target, and drops any forced first-row selection. Ignored under _syncing, so
        /// programmatic moves do not overwrite the user's choice; indexes out of range are ignored
        /// too.
        /// </summary>
        private void RememberFocus(int rowIndex, int colIndex) {
            if (this._syncing) {
                return;
            }

            if (rowIndex < 0) {
                return;
            }

            if (rowIndex >= this.dgvParams.Rows.Count) {
                return;
            }

            if (this.dgvParams.Rows[rowIndex].DataBoundItem is ParameterRowVm row) {
                this._lastFocusCanonical = row.CanonicalNo;
                this._lastFocusColIndex = colIndex;
                this._pendingSelectCanonical = row.CanonicalNo;
                this._forceSelectFirstOnBind = false;
            }
        }

        /// <summary>
        /// Called when edit permission changes in the view model. Locks, the detail editor,
        /// tooltips and the My-list grid are refreshed on the UI thread, posted there when the
        /// event is raised from another thread.
        /// </summary>
        private void Vm_EditableStateChanged(object? sender, System.EventArgs e) {
            void Apply() {
                if (this.IsDisposed || this.Disposing) {
                    return;
                }

                try {
                    this.ApplyEditLockToGrid();
                } catch {
                }

                try {
                    this.UpdateParamCtrl();
                } catch {
                }

                try {
                    this.UpdateParamCtrlHoverHint();
                } catch {
                }

                // HasIo follows the session, so the action buttons follow it too once loaded.
                try {
                    if (this._viewReadyForParamCtrl) {
                        this.SetBusy(this._busy);
                    }
                } catch {
                }

                try {
                    this._myListView?.InvalidateGrid();
                } catch {
                }
            }

            if (this.IsDisposed || this.Disposing) {
                return;
            }

            if (!this.InvokeRequired) {
                Apply();
                return;
            }

            try {
                this.BeginInvoke(new System.Action(Apply));
            } catch {
            }
        }

        /// <summary>
        /// Called when row values change. On the UI thread, selection and the detail editor are
        /// refreshed directly. From other threads, bursts collapse into one posted call, and the
        /// flag is reset before Apply runs, so a notification arriving during Apply posts again.
        /// Without a window handle the notification is dropped, because nothing can be posted.
        /// </summary>
        private void Vm_RowsDataApplied(object? sender, System.EventArgs e) {
            void Apply() {
                if (this.IsDisposed || this.Disposing) {
                    return;
                }

                try {
                    this.SyncSelected();
                } catch {
                }

                if (this._viewReadyForParamCtrl && this._paramCtrl != null) {
                    try {
                        this.UpdateParamCtrl();
                    } catch {
                    }

                    try {
                        this.UpdateParamCtrlHoverHint();
                    } catch {
                    }
                }
            }

            if (this.IsDisposed || this.Disposing) {
                return;
            }

            if (!this.IsHandleCreated) {
                return;
            }

            if (!this.InvokeRequired) {
                Apply();
                return;
            }

            // ★連続通知は1回の投稿にまとめる
            if (System.Threading.Interlocked.Exchange(ref this._rowsDataAppliedPosted, 1) != 0) {
                return;
            }

            try {
                this.BeginInvoke(new System.Action(() => {
                    System.Threading.Interlocked.Exchange(ref this._rowsDataAppliedPosted, 0);
                    Apply();
                }));
            } catch {
                System.Threading.Interlocked.Exchange(ref this._rowsDataAppliedPosted, 0);
            }
        }

        /// <summary>
        /// Decides what to select after binding. While editing it does nothing; when the first row
        /// is forced, it selects the first visible row. Otherwise it uses the pending canonical
        /// number, or else the last focused one, in the last focused column or else the value
        /// column. With no target, the selection and current cell are cleared. The pending number
        /// is consumed here.
        /// </summary>
        private void RestoreSelectionAfterBinding() {
            if (this._syncing) {
                return;
            }

            try {
                if (this.dgvParams.IsCurrentCellInEditMode) {
                    return;
                }
            } catch {
            }

            if (this._forceSelectFirstOnBind) {
                this._forceSelectFirstOnBind = false;
                var firstCol = this.GetValueColumnIndex();
                if (firstCol >= 0) {
                    this.SelectFirstVisibleRowIfAny(firstCol);
                }
                return;
            }

            var target = this._pendingSelectCanonical;
            this._pendingSelectCanonical = null;
            if (!target.HasValue) {
                target = this._lastFocusCanonical;
            }

            var valueCol = this.GetValueColumnIndex();
            var col = valueCol;
            if (this._lastFocusColIndex >= 0 && this._lastFocusColIndex < this.dgvParams.Columns.Count) {
                col = this._lastFocusColIndex;
            }

            if (col < 0 || col >= this.dgvParams.Columns.Count) {
                col = valueCol;
            }

            if (target.HasValue) {
                this.TrySelectByCanonicalNo(target.Value, col);
                return;
            }

            try {
                this.dgvParams.ClearSelection();
                this.dgvParams.CurrentCell = null;
            } catch {
            }
        }

        /// <summary>
        /// Scans visible bound rows for the canonical number and makes its cell current. Returns
        /// false, leaving the current cell as it was, when filtering has hidden the row or the
        /// column is invalid.
        /// </summary>
        private bool TrySelectByCanonicalNo(int canonicalNo, int columnIndex) {
            var valueCol = this.GetValueColumnIndex();
            if (columnIndex < 0 || columnIndex >= this.dgvParams.Columns.Count) {
                columnIndex = valueCol;
            }

            if (columnIndex < 0 || columnIndex >= this.dgvParams.Columns.Count) {
                return false;
            }

            foreach (System.Windows.Forms.DataGridViewRow gridRow in this.dgvParams.Rows) {
                if (gridRow == null || gridRow.IsNewRow || !gridRow.Visible) {
                    continue;
                }

                if (gridRow.DataBoundItem is ParameterRowVm row && row.CanonicalNo == canonicalNo) {
                    this.dgvParams.CurrentCell = gridRow.Cells[columnIndex];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The current cell is cleared first, so an empty grid ends with no current cell.
        /// </summary>
        private void SelectFirstVisibleRowIfAny(int columnIndex) {
            this.dgvParams.CurrentCell = null;

            var valueCol = this.GetValueColumnIndex();
            if (columnIndex < 0 || columnIndex >= this.dgvParams.Columns.Count) {
                columnIndex = valueCol;
            }

            if (columnIndex < 0 || columnIndex >= this.dgvParams.Columns.Count) {
                return;
            }

            foreach (System.Windows.Forms.DataGridViewRow gridRow in this.dgvParams.Rows) {
                if (gridRow != null && !gridRow.IsNewRow && gridRow.Visible) {
                    this.dgvParams.CurrentCell = gridRow.Cells[columnIndex];
                    return;
                }
            }
        }

        /// <summary>
        /// Records focus on every cell move but syncs the selection again only when the bound row
        /// changes; -1 stands for no row. Example: moving from Name to Value on the same row
        /// returns early, while moving to another row updates Vm.Selected and the labels.
        /// </summary>
        private void DgvParams_CurrentCellChanged(object? sender, System.EventArgs e) {
            if (this.IsDisposed) {
                return;
            }

            if (this._syncing) {
                return;
            }

            var before = this.Vm.Selected?.CanonicalNo ?? -1;
            var after = -1;
            try {
                var cell = this.dgvParams.CurrentCell;
                if (cell != null) {
                    this.RememberFocus(cell.RowIndex, cell.ColumnIndex);
                }

                if (this.dgvParams.CurrentRow?.DataBoundItem is ParameterRowVm row) {
                    after = row.CanonicalNo;
                }
            } catch {
                after = -1;
            }

            // 行が変わらないセル移動では再同期しない
            if (before == after) {
                return;
            }

            this.SyncSelected();
            if (this._viewReadyForParamCtrl) {
                this.UpdateParamCtrl();
                this.UpdateParamCtrlHoverHint();
            }
        }

        /// <summary>
        /// Copies the grid's row into Vm.Selected and the number and description labels, preferring
        /// SelectedRows and then CurrentRow. With no row, it clears the selection and shows
        /// placeholders. _syncing is held so that handlers fired by these changes do nothing.
        /// </summary>
        private void SyncSelected() {
            if (this._syncing) {
                return;
            }

            this._syncing = true;
            try {
                ParameterRowVm? row = null;
                try {
                    if (this.dgvParams.SelectedRows != null && this.dgvParams.SelectedRows.Count > 0) {
                        row = this.dgvParams.SelectedRows[0].DataBoundItem as ParameterRowVm;
                    }

                    if (row == null) {
                        row = this.dgvParams.CurrentRow?.DataBoundItem as ParameterRowVm;
                    }
                } catch {
                    row = null;
                }

                if (row != null) {
                    this.Vm.Selected = row;
                    this.lblNoComment.Text = $"#{row.DisplayNo}";
                    this.lblComment.Text = row.Description ?? "";
                    return;
                }

                this.Vm.Selected = null;
                this.lblNoComment.Text = "#";
                this.lblComment.Text = TalteVik.WinUI.Language.UiText.ParameterView_Label_Content;
            } finally {
                this._syncing = false;
            }
        }

        #endregion

        #region 詳細エディタ

        /// <summary>
        /// Builds the detail editor, gives it a row lookup by canonical number and a commit
        /// callback that repaints both grids, then replaces whatever was in the host panel. It is
        /// created lazily from UpdateParamCtrl.
        /// </summary>
        private void EnsureParamCtrl() {
            this._paramCtrl = new ParameterUiEditorHost { Dock = System.Windows.Forms.DockStyle.Fill };
            this._paramCtrl.SetRowResolver(canonicalNo => this.Vm.FindRow(canonicalNo));
            this._paramCtrl.SetOnCommitted(() => {
                try {
                    this.dgvParams.Invalidate();
                } catch {
                }

                try {
                    this._myListView?.InvalidateGrid();
                } catch {
                }
            });

            this._paramCtrl.Font = this.dgvParams.Font;
            this.pnlParamCtrlHost.Controls.Clear();
            this.pnlParamCtrlHost.Controls.Add(this._paramCtrl);
            this.ApplyDesignerFontToParamCtrl();
        }

        /// <summary>
        /// Shows the selected row in the detail editor, or nothing when that row has been filtered
        /// out of Rows. Editability uses CanEditRowBase, so the operation-mode lock is not applied
        /// here. Skipped under _syncing and when there is no view model.
        /// </summary>
        private void UpdateParamCtrl() {
            if (this._vm == null) {
                return;
            }

            if (this._syncing) {
                return;
            }

            if (this._paramCtrl == null) {
                this.EnsureParamCtrl();
            }

            if (this._paramCtrl == null) {
                return;
            }

            // フィルタで表示外になった行は表示しない
            var row = this.Vm.Selected;
            if (row != null && !this.Vm.Rows.Contains(row)) {
                row = null;
            }

            this._paramCtrl.ShowFor(row, this.Vm.ScanContext, this.CanEditRowBase(row));
        }

        #endregion

        #region 鍵（ロック解除）

        /// <summary>
        /// Checking the box shows a warning first; unchecking does not. Either way the icon, cell
        /// locks, editor, hints and grid paint are refreshed, because key-parameter permission
        /// depends on this box.
        /// </summary>
        private void chkUnlock_CheckedChanged(object? sender, System.EventArgs e) {
            if (this.chkUnlock.Checked) {
                System.Windows.Forms.MessageBox.Show(this, TalteVik.Domain.Language.AppText.Msg_ParameterUnlockWarning, "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            this.ApplyUnlockIcon();
            this.ApplyEditLockToGrid();
            this.UpdateParamCtrl();
            this.UpdateParamCtrlHoverHint();
            this.dgvParams.Invalidate();
        }

        /// <summary>
        /// Picks one of four cached icons by checked and enabled state, rebuilding them if any is
        /// missing. The text is cleared first and set only when no icon is available. An unchanged
        /// image reference returns early, avoiding a needless repaint.
        /// </summary>
        private void ApplyUnlockIcon() {
            if (this.chkUnlock == null || this.chkUnlock.IsDisposed) {
                return;
            }

            if (this._imgLockEnabled == null || this._imgUnlockEnabled == null || this._imgLockDisabled == null || this._imgUnlockDisabled == null) {
                this.RebuildUnlockIcons();
            }

            this.chkUnlock.Text = "";
            this.chkUnlock.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;

            var enabled = this.chkUnlock.Enabled;
            var image = this.chkUnlock.Checked
                ? (enabled ? this._imgUnlockEnabled : this._imgUnlockDisabled)
                : (enabled ? this._imgLockEnabled : this._imgLockDisabled);

            if (ReferenceEquals(this.chkUnlock.Image, image)) {
                return;
            }

            if (image != null) {
                this.chkUnlock.Image = image;
                return;
            }

            // アイコンが作れない場合は文字で状態を示す
            this.chkUnlock.Image = null;
            this.chkUnlock.Text = this.chkUnlock.Checked
                ? TalteVik.WinUI.Language.UiText.ParameterView_UnlockText_Unlocked
                : TalteVik.WinUI.Language.UiText.ParameterView_UnlockText_Locked;
        }

        /// <summary>
        /// Coalesces icon rebuilds. Before the handle exists, it waits for HandleCreated and its
        /// handler unsubscribes itself on the first run; otherwise it posts the rebuild. Any
        /// failure clears the flag so later requests can retry.
        /// </summary>
        private void PostRebuildUnlockIcons() {
            if (this.IsDisposed) {
                return;
            }

            if (this.chkUnlock == null || this.chkUnlock.IsDisposed) {
                return;
            }

            if (this._unlockIconRebuildPosted) {
                return;
            }

            this._unlockIconRebuildPosted = true;

            // ハンドル未作成ならハンドル作成時に一度だけ再生成する
            if (!this.IsHandleCreated) {
                System.EventHandler? onHandleCreated = null;
                onHandleCreated = (_, __) => {
                    try {
                        this.HandleCreated -= onHandleCreated;
                    } catch {
                    }

                    this._unlockIconRebuildPosted = false;
                    if (this.IsDisposed) {
                        return;
                    }

                    this.RebuildUnlockIcons();
                    this.ApplyUnlockIcon();
                };

                try {
                    this.HandleCreated += onHandleCreated;
                } catch {
                    this._unlockIconRebuildPosted = false;
                }
                return;
            }

            try {
                this.BeginInvoke(new System.Action(() => {
                    this._unlockIconRebuildPosted = false;
                    if (this.IsDisposed) {
                        return;
                    }

                    this.RebuildUnlockIcons();
                    this.ApplyUnlockIcon();
                }));
            } catch {
                this._unlockIconRebuildPosted = false;
            }
        }

        /// <summary>
        /// Builds lock and unlock icons in enabled and disabled forms, at about 60% of the button
        /// height. Example: a client height of 38 gives h 36 and 22-pixel icons, and very small
        /// buttons give 12. A cached set of the same height is kept. The new images are assigned
        /// and applied before the old ones are disposed, so the button never holds a disposed
        /// image, and ApplyUnlockIcon finds all four set and does not rebuild again.
        /// </summary>
        private void RebuildUnlockIcons() {
            if (this.chkUnlock == null) {
                return;
            }

            if (this.chkUnlock.IsDisposed) {
                return;
            }

            var palette = ThemeHub.Instance.Palette;

            var h = this.chkUnlock.ClientSize.Height - 2;
            if (h < 12) {
                h = 12;
            }

            // アイコンはボタン高さの約6割
            var iconH = (int)System.Math.Round((double)(h * 0.6f));
            if (iconH < 12) {
                iconH = 12;
            }

            if (this._imgLockEnabled != null && this._imgUnlockEnabled != null && this._imgLockDisabled != null && this._imgUnlockDisabled != null && this._keyIconH == iconH) {
                return;
            }

            var oldLockEnabled = this._imgLockEnabled;
            var oldUnlockEnabled = this._imgUnlockEnabled;
            var oldLockDisabled = this._imgLockDisabled;
            var oldUnlockDisabled = this._imgUnlockDisabled;

            var lockEnabled = IconFactory.CreateKeyLock(palette, true, iconH);
            var unlockEnabled = IconFactory.CreateKeyUnlock(palette, true, iconH);
            var lockDisabled = IconFactory.CreateKeyLock(palette, false, iconH);
            var unlockDisabled = IconFactory.CreateKeyUnlock(palette, false, iconH);

            this._keyIconH = iconH;
            this._imgLockEnabled = lockEnabled;
            this._imgUnlockEnabled = unlockEnabled;
            this._imgLockDisabled = lockDisabled;
            this._imgUnlockDisabled = unlockDisabled;

            // 新しい画像を割り当ててから古い画像を破棄する
            try {
                this.ApplyUnlockIcon();
            } catch {
            }

            try {
                oldLockEnabled?.Dispose();
            } catch {
            }

            try {
                oldUnlockEnabled?.Dispose();
            } catch {
            }

            try {
                oldLockDisabled?.Dispose();
            } catch {
            }

            try {
                oldUnlockDisabled?.Dispose();
            } catch {
            }
        }

        #endregion
    }
}
