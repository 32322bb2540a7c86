/*
 * Shows two grids side by side in a dockable panel. The left grid has eleven fixed rows and edits
 * the enable flag, level and slope of each signal in a shared TriggerConfig. The right grid lists
 * TriggerHit objects pushed in through AddHit. Trigger edits write straight into the config and
 * call NotifyChanged, and the config's Changed event hands a redraw of the trigger grid to
 * RequestUiWork; that redraw sorts available signals to the top. Each result row keeps its
 * TriggerHit in Tag, so Position and Span edits change that object in place, and row clicks or
 * navigation keys raise ResultSelected with it. A shared _uiUpdating flag keeps the cell handlers
 * from treating programmatic writes as user edits, and ApplyRunState decides when each grid may be
 * used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views
{
    public class TriggerForm : DockChildBase
    {
        // サイズ記憶はしない方針のため、フローティング既定サイズは固定値で扱う
        private static readonly Size DefaultFloatClientSize = new Size(940, 320);

        /// <summary>
        /// Share of the usable split width given to the left trigger pane;
        /// ApplySplitterDistanceByRatio shows a worked value.
        /// </summary>
        private const double SplitLeftRatio = 0.46;
        /// <summary>
        /// Level forced onto the in-position slot on every redraw and enable toggle; its Level cell
        /// shows a dash and cannot be edited.
        /// </summary>
        private const double InPositionTriggerLevel = 0.5;

        /// <summary>
        /// Index 10 matches the in-position name, the last entry in the list
        /// RefreshSigNamesFromUiTextIfStandard builds.
        /// </summary>
        private static bool IsInPositionSlot(int sig) => sig == 10;

        /// <summary>
        /// Display names indexed by signal number; indices outside the array fall back to a
        /// formatted placeholder, and the array is rebuilt from UiText on a language change only
        /// when it has exactly 11 entries.
        /// </summary>
        private string[] _sigNames;
        /// <summary>
        /// Shared with the caller: this form mutates its per-signal entries directly and calls
        /// NotifyChanged, and it also listens to Changed, so changes made elsewhere reach the grid.
        /// </summary>
        private readonly TriggerConfig _config;

        /// <summary>
        /// Receives the same TriggerHit instance stored in the row Tag, so a listener sees any
        /// Position or Span edits already made on that row.
        /// </summary>
        public event Action<TriggerHit> ResultSelected;

        /// <summary>
        /// Used by the designer; passing designOnly skips grid building, event wiring and theming.
        /// </summary>
        public TriggerForm()
            : this(Array.Empty<string>(), new TriggerConfig(), designOnly: true)
        {
        }

        public TriggerForm(string[] sigNames, TriggerConfig config)
            : this(sigNames, config, designOnly: false)
        {
        }

        /// <summary>
        /// True while code itself writes cells or rows; the validating, value-changed and notify
        /// paths return early while it is set.
        /// </summary>
        private bool _uiUpdating;
        private bool _capturing;
        private bool _hasData;
        /// <summary>
        /// Set only around ClearSelection in ApplyRunState, so that selection reset cannot raise
        /// ResultSelected.
        /// </summary>
        private bool _suppressResultNotify;
        /// <summary>
        /// Raw text as last passed in, kept so ApplyUiTextCore can run SetHeaderConnectionText
        /// again after a language switch.
        /// </summary>
        private string _connectionHeaderValue = "";

        /// <summary>
        /// The three Position choices are kept as fields so their Text can be rewritten on a
        /// language change while the same objects stay the combo data source; their text stays
        /// empty until RebuildObservePosItems runs.
        /// </summary>
        private readonly ObservePosItem _obsPost = new ObservePosItem(ObservePosition.Post, "");
        private readonly ObservePosItem _obsCenter = new ObservePosItem(ObservePosition.Center, "");
        private readonly ObservePosItem _obsPre = new ObservePosItem(ObservePosition.Pre, "");

        /// <summary>
        /// The steps run in a fixed order: controls are created first, text is applied even in the
        /// designer, and only at runtime are the grids built, the config subscribed, and the theme
        /// and run state applied.
        /// </summary>
        private TriggerForm(string[] sigNames, TriggerConfig config, bool designOnly)
        {
            // Designer.cs を手動管理しているため、常に専用の初期化を通す
            InitializeComponent();

            // サイズ記憶はしない方針：起動のたびに固定サイズへ戻す
            try { ClientSize = DefaultFloatClientSize; } catch { }

            // Every dock-state change re-checks the size, and EnsureFloatInitialSize acts only
            // when the state is Float.
            DockStateChanged += (_, __) =>
            {
                EnsureFloatInitialSize();
            };

            // Null arguments become an empty name list and a new config, so later code never
            // null-checks them.
            _sigNames = sigNames ?? Array.Empty<string>();
            _config = config ?? new TriggerConfig();

            if (pnlHeader != null) pnlHeader.Tag = "bar:header";

            // Runs before the design-time return so the designer still shows localized labels; the
            // trigger redraw inside ApplyUiTextCore finds no rows yet.
            RebuildObservePosItems();
            ApplyUiTextCore();

            // Designer表示中は重い初期化・イベント登録を避ける
            if (designOnly || LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;

            // グリッド構築
            BuildTriggerGrid();
            BuildResultGrid();

            SetupSplitRatio();

            // RequestUiWork により、反映処理が先行するケースを吸収する
            Action onChanged = () => RequestUiWork(RefreshTriggerGridFromConfig);
            // The handler is kept in a local so the same delegate can be removed on dispose, which
            // stops the config from calling into a disposed form.
            _config.Changed += onChanged;
            Disposed += (_, __) => _config.Changed -= onChanged;

            // Starting state is stopped with no data: the trigger grid is editable, and the result
            // grid has no rows, so it is disabled.
            ApplyThemeCore(Theme.Palette);
            ApplyRunState(false, false);
        }

        private void SetupSplitRatio()
        {
            if (splitMain == null) return;

            try
            {
                // The splitter cannot be dragged; its position always comes from SplitLeftRatio,
                // and FixedPanel None lets both panes change with the width.
                splitMain.IsSplitterFixed = true;
                splitMain.FixedPanel = FixedPanel.None;

                if (splitMain.SplitterWidth <= 0)
                {
                    splitMain.SplitterWidth = 4;
                }
            }
            catch { }

            // The ratio is applied again on every resize of the container, then once now for the
            // current size.
            splitMain.Resize += (_, __) => ApplySplitterDistanceByRatio();
            ApplySplitterDistanceByRatio();
        }

        private void ApplySplitterDistanceByRatio()
        {
            try
            {
                int total = splitMain.ClientSize.Width;
                int splitter = splitMain.SplitterWidth;

                // Worked value: with a client width of 940 and a splitter width of 4, (940 - 4) *
                // 0.46 = 430.56, which rounds away from zero to 431.
                int target = (int)Math.Round(Math.Max(0, total - splitter) * SplitLeftRatio, MidpointRounding.AwayFromZero);
                // Clamped to 1..(total - splitter - 1) so the right pane keeps at least one pixel;
                // if the assignment throws on a very small width, the exception is ignored and the
                // distance stays as it was.
                target = Math.Max(1, Math.Min(target, total - splitter - 1));

                splitMain.SplitterDistance = target;
            }
            catch { }
        }

        private void EnsureFloatInitialSize()
        {
            if (IsDisposed) return;

            // Float時のみ
            if (DockState != WeifenLuo.WinFormsUI.Docking.DockState.Float) return;

            // FloatPane is null when the form has never been floated, and then nothing changes.
            var fw = FloatPane?.FloatWindow;
            if (fw == null || fw.IsDisposed) return;

            // 現在のクライアントサイズを取る
            var cur = fw.ClientSize;

            // 既にユーザーが大きくしているならそのまま
            int targetW = Math.Max(cur.Width, DefaultFloatClientSize.Width);
            int targetH = Math.Max(cur.Height, DefaultFloatClientSize.Height);

            // The window only grows: a floating window of 800x400 becomes 940x400, while one
            // already at 1000x500 is left alone.
            if (cur.Width != targetW || cur.Height != targetH)
            {
                fw.ClientSize = new Size(targetW, targetH);
            }
        }

        public override void SetHeaderConnectionText(string text)
        {
            if (IsDisposed) return;

            // Stores the raw text before normalizing so a later language switch can normalize it
            // again; null becomes empty.
            _connectionHeaderValue = text ?? "";

            string norm;
            // If normalizing throws, the raw text is shown as it is; a blank result shows the
            // localized disconnected label instead.
            try { norm = ConnectionHeaderText.Normalize(_connectionHeaderValue); }
            catch { norm = _connectionHeaderValue; }

            lblConn.Text = string.IsNullOrWhiteSpace(norm)
                ? UiText.Status_Header_Disconnected_Paren
                : norm;
        }

        public void ApplyRunState(bool capturing, bool hasData)
        {
            // The flags are stored at once, while the control updates go through RequestUiWork and
            // read the fields, so the values current when that work runs are used.
            _capturing = capturing;
            _hasData = hasData;

            RequestUiWork(() =>
            {
                if (IsDisposed) return;

                // 取得中はトリガ設定を編集不可
                dgvTrigger.Enabled = !_capturing;

                // 取得中は結果行クリック無効
                // 方針：トリガ結果は取得が停止中 かつ
                // Graph上のデータがある、あるいはトリガ結果（ヒット）が1件以上あるときのみ有効化する
                // トリガ結果（ヒット）はGraphのデータ（棒）とは同義ではないため、トリガ結果も加味する。
                bool hasHits = dgvResult.Rows.Count > 0;
                // Worked cases: capturing makes this false whatever else holds; stopped with no
                // graph data but 3 hit rows makes it true; stopped with neither data nor rows
                // makes it false.
                bool en = !_capturing && (_hasData || hasHits);
                dgvResult.Enabled = en;

                // 無効化/再有効化の境目で、行選択や通知を念のためリセット
                _suppressResultNotify = true;
                // Any exception from ClearSelection is ignored; the suppression flag is cleared
                // right after in either case.
                try { dgvResult.ClearSelection(); } catch { }
                _suppressResultNotify = false;

                // ヒントは方針に従い常時有効（操作不可にしない）
                pnlTriggerHint.Enabled = true;
                pnlResultHint.Enabled = true;
            });
        }

        public void ResetResults()
        {
            // Rows are cleared under _uiUpdating so no handler treats the removal as an edit.
            _uiUpdating = true;
            try { dgvResult.Rows.Clear(); }
            finally { _uiUpdating = false; }
        }

        public void AddHit(TriggerHit hit)
        {
            // A null hit adds no row.
            if (hit == null) return;

            _uiUpdating = true;
            try
            {
                // The row is added first and filled afterwards; _uiUpdating stops CellValueChanged
                // from writing these display values back into the hit.
                int idx = dgvResult.Rows.Add();
                var row = dgvResult.Rows[idx];

                row.Tag = hit; // 復元用に生値を保持

                // 表示文字列は列情報で切替
                row.Cells[colResNo.Index].Value = hit.No.ToString(System.Globalization.CultureInfo.InvariantCulture);
                row.Cells[colResSig.Index].Value = SigToText(hit.SigIndex);
                // Invariant culture keeps the decimal mark independent of the user's locale.
                row.Cells[colResTimeMs.Index].Value = hit.TimeMs.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // The Position cell takes the enum itself, which the combo maps to an
                // ObservePosItem through ValueMember; any value other than Pre or Post shows as
                // Center.
                row.Cells[colResPos.Index].Value = NormalizeObservePosition(hit.ObservePosition);

                // 表示時間： 0.###s
                row.Cells[colResDispSec.Index].Value = hit.DisplayTimeSec.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }
            finally { _uiUpdating = false; }
        }


        private string SigToText(int sigIndex)
        {
            // Negative or out-of-range indices, including every index when the name list is empty,
            // use the localized fallback format with the raw number.
            if (sigIndex >= 0 && sigIndex < _sigNames.Length) return _sigNames[sigIndex];
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, UiText.TriggerForm_SigFallback_Format, sigIndex);
        }

        public void SetAvailableSignals(HashSet<int> available)
        {
            // Availability goes into the config, then the grid is redrawn directly rather than
            // through RequestUiWork; rows of newly available signals move to the top.
            _config.SetAvailable(available);
            RefreshTriggerGridFromConfig();
        }

        /// <summary>
        /// Settings shared by both grids: single full-row selection, no user row add, delete or
        /// resize, fixed 24-pixel headers and rows, and no wrapping.
        /// </summary>
        private static void ConfigureGridBase(DataGridView dgv)
        {
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToResizeRows = false;
            dgv.MultiSelect = false;
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Columns are added by hand in the build methods, so automatic generation is turned
            // off.
            dgv.AutoGenerateColumns = false;

            dgv.RowHeadersVisible = true;
            dgv.RowHeadersWidth = 24;
            dgv.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;

            dgv.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgv.ColumnHeadersHeight = 24;

            dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            dgv.RowTemplate.Height = 24;
        }

        private void BuildTriggerGrid()
        {
            ConfigureGridBase(dgvTrigger);

            // セル選択で即編集
            dgvTrigger.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvTrigger.ScrollBars = ScrollBars.Vertical;

            // Columns are cleared and added again here, so the header texts, widths and combo
            // items set below replace those from InitializeComponent.
            dgvTrigger.Columns.Clear();

            // ヘッダ文言（後でApplyUiTextでも上書きする）
            colEn.HeaderText = UiText.TriggerForm_TriggerGrid_Header_En;
            colName.HeaderText = AppText.Dialog_Title_Parameter;
            colLevel.HeaderText = UiText.TriggerForm_TriggerGrid_Header_Level;
            colSlope.HeaderText = UiText.TriggerForm_TriggerGrid_Header_Slope;

            colName.ReadOnly = true;

            // En：固定幅
            colEn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colEn.Width = 48;

            // Signal：グリッド幅まで伸ばし、見切れを抑止（最小幅も確保）
            colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colName.FillWeight = 84;
            colName.MinimumWidth = 120;

            // Level：固定幅
            colLevel.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colLevel.Width = 60;
            colLevel.MinimumWidth = 60;

            // Slope：固定幅
            colSlope.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colSlope.Width = 64;
            colSlope.MinimumWidth = 64;

            colSlope.FlatStyle = FlatStyle.Flat;

            // Items are the strings from SlopeToText, and cell values turn back into TriggerSlope
            // only through TextToSlope, so both must use the same strings.
            colSlope.Items.Clear();
            colSlope.Items.Add(SlopeToText(TriggerSlope.Rising));
            colSlope.Items.Add(SlopeToText(TriggerSlope.Falling));
            colSlope.Items.Add(SlopeToText(TriggerSlope.Both));
            colSlope.DisplayStyleForCurrentCellOnly = true;

            dgvTrigger.Columns.AddRange(new DataGridViewColumn[] { colEn, colName, colLevel, colSlope });

            dgvTrigger.Rows.Clear();
            // One row per signal index 0 to 10; this Tag is only provisional, because
            // RefreshTriggerGridFromConfig reassigns every row's Tag when it sorts.
            for (int sig = 0; sig < 11; sig++)
            {
                int r = dgvTrigger.Rows.Add();
                var row = dgvTrigger.Rows[r];
                row.Tag = sig;
            }

            dgvTrigger.CellValidating += DgvTrigger_CellValidating;
            dgvTrigger.CellValueChanged += DgvTrigger_CellValueChanged;

            // Commits a dirty cell at once, so a checkbox tick or combo pick raises
            // CellValueChanged immediately instead of when the cell is left.
            dgvTrigger.CurrentCellDirtyStateChanged += (_, __) =>
            {
                if (dgvTrigger.IsCurrentCellDirty)
                {
                    dgvTrigger.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };
        }

        private void RefreshTriggerGridFromConfig()
        {
            _uiUpdating = true;
            try
            {
                var pal = Theme.Palette;
                var isDark = Theme.Current == UiTheme.Dark;

                // 取得結果行とは表示メリハリが異なる想定（行背景反転はしない方針）
                var bg = isDark ? pal.Grid_DarkBack : pal.Grid_LightBack;
                var fg = pal.All_Fore;
                var selBg = isDark ? pal.All_BtnHoverBack : pal.Grid_LightSelectionBack;
                var selFg = pal.All_Fore;

                // 配置：Available が true の行を上部に持ってくる（方針更新）
                var order = Enumerable.Range(0, 11)
                    .OrderByDescending(sig => _config.IsAvailable(sig))
                    .ThenBy(sig => sig)
                    .ToArray();

                // Worked ordering: if signals 0, 3 and 10 are available, the rows get 0, 3, 10, 1,
                // 2, 4, 5, 6, 7, 8, 9; both bounds keep the loop inside a grid with fewer than 11
                // rows.
                for (int r = 0; r < dgvTrigger.Rows.Count && r < order.Length; r++)
                {
                    var row = dgvTrigger.Rows[r];
                    int sig = order[r];
                    // Row identity follows the sort, so the handlers read the signal from Tag and
                    // never from the row index.
                    row.Tag = sig;

                    var s = _config[sig];
                    bool avail = _config.IsAvailable(sig);
                    bool isInPosSlot = IsInPositionSlot(sig);

                    // In-position は固定閾値設定（0.5）。
                    // state からの値を反映して戻りを救済する（方針追加）
                    if (isInPosSlot)
                    {
                        // This writes into the shared config entry during a redraw, so the
                        // in-position level returns to 0.5 whatever value it held.
                        s.Level = InPositionTriggerLevel;
                    }

                    // The box shows checked only when the signal is both enabled and available; an
                    // unavailable signal keeps its Enabled flag but is displayed unchecked.
                    row.Cells[colEn.Index].Value = (s.Enabled && avail);
                    row.Cells[colName.Index].Value = (sig < _sigNames.Length) ? _sigNames[sig] : string.Format(System.Globalization.CultureInfo.CurrentCulture, UiText.TriggerForm_SigFallback_Format, sig);
                    // Levels show up to three decimals, so 1.23456 shows as 1.235 and 2 shows as
                    // 2. A level cell being typed in keeps its text, so a decimal mark survives.
                    if (!(dgvTrigger.IsCurrentCellInEditMode && dgvTrigger.CurrentCell == row.Cells[colLevel.Index]))
                        row.Cells[colLevel.Index].Value = isInPosSlot ? UiText.Common_DashWide : s.Level.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                    row.Cells[colSlope.Index].Value = SlopeToText(s.Slope);

                    // 編集制御：Available=false は両方無効（表示は残す）
                    row.Cells[colEn.Index].ReadOnly = !avail;
                    // In-position（固定閾値）は Level 列を編集不可（表示のみ）
                    row.Cells[colLevel.Index].ReadOnly = (!avail) || isInPosSlot;
                    row.Cells[colSlope.Index].ReadOnly = !avail;

                    // 表示差
                    row.DefaultCellStyle.BackColor = bg;
                    row.DefaultCellStyle.SelectionBackColor = selBg;

                    // Unavailable rows keep their content but use the disabled fore color, whether
                    // selected or not.
                    if (!avail)
                    {
                        row.DefaultCellStyle.ForeColor = pal.Disabled_Fore;
                        row.DefaultCellStyle.SelectionForeColor = pal.Disabled_Fore;
                    }
                    else
                    {
                        row.DefaultCellStyle.ForeColor = fg;
                        row.DefaultCellStyle.SelectionForeColor = selFg;
                    }

                    // Slope：無効行はドロップダウンボタンを出さない
                    if (row.Cells[colSlope.Index] is DataGridViewComboBoxCell cb)
                    {
                        // Unavailable rows hide the dropdown button, so the slope reads as plain
                        // text.
                        cb.DisplayStyle = avail
                            ? DataGridViewComboBoxDisplayStyle.DropDownButton
                            : DataGridViewComboBoxDisplayStyle.Nothing;

                        cb.FlatStyle = FlatStyle.Flat;
                    }
                }
            }
            finally { _uiUpdating = false; }
        }

        private void DgvTrigger_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Nothing is checked while code fills cells or for header rows; rows with a bad Tag,
            // unavailable signals and the in-position slot are not validated.
            if (_uiUpdating) return;
            if (e.RowIndex < 0) return;

            var row = dgvTrigger.Rows[e.RowIndex];
            int sig = (row.Tag is int i) ? i : -1;
            if (sig < 0 || sig >= 11) return;
            if (!_config.IsAvailable(sig)) return;

            // In-position slot は Level 編集を許可しない
            if (IsInPositionSlot(sig)) return;

            if (e.ColumnIndex == colLevel.Index)
            {
                // Text that parses in neither culture cancels the commit and keeps focus in the
                // cell with the row error shown; valid text clears that error.
                if (!TryParseDouble(e.FormattedValue, out var d))
                {
                    e.Cancel = true;
                    dgvTrigger.Rows[e.RowIndex].ErrorText = UiText.TriggerForm_Err_InvalidNumeric;
                }
                else
                {
                    dgvTrigger.Rows[e.RowIndex].ErrorText = "";
                }
            }
        }

        private void DgvTrigger_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // The same guards as validation apply, so programmatic writes and header rows never
            // reach the config.
            if (_uiUpdating) return;
            if (e.RowIndex < 0) return;

            var row = dgvTrigger.Rows[e.RowIndex];
            int sig = (row.Tag is int i) ? i : -1;
            if (sig < 0 || sig >= 11) return;
            // Edits on unavailable rows are dropped without touching the config.
            if (!_config.IsAvailable(sig)) return;

            var s = _config[sig];
            bool isInPosSlot = IsInPositionSlot(sig);

            if (e.ColumnIndex == colEn.Index)
            {
                bool v;
                // A null or non-convertible cell value counts as unchecked.
                try { v = Convert.ToBoolean(row.Cells[colEn.Index].Value); }
                catch { v = false; }
                s.Enabled = v;
                // Toggling enable on the in-position slot also resets its level to the fixed
                // value.
                if (isInPosSlot) s.Level = InPositionTriggerLevel;
                _config.NotifyChanged();
                // A direct redraw follows so the check box shows Enabled combined with
                // availability at once, besides the refresh the Changed handler requests.
                RefreshTriggerGridFromConfig();
            }
            else if (!isInPosSlot && e.ColumnIndex == colLevel.Index)
            {
                // Validation has already rejected unparsable text, so a failed parse here leaves
                // the level as it was and sends no notification.
                if (TryParseDouble(row.Cells[colLevel.Index].Value, out var d))
                {
                    s.Level = d;
                    _config.NotifyChanged();
                }
            }
            else if (e.ColumnIndex == colSlope.Index)
            {
                // Unknown or empty text maps to Rising in TextToSlope.
                var txt = Convert.ToString(row.Cells[colSlope.Index].Value) ?? "";
                s.Slope = TextToSlope(txt);
                _config.NotifyChanged();
            }
        }

        private void RebuildObservePosItems()
        {
            // Only Text changes; the items stay the same instances bound to the Position column.
            _obsPost.Text = UiText.TriggerForm_ObservePos_Post;
            _obsCenter.Text = UiText.TriggerForm_ObservePos_Center;
            _obsPre.Text = UiText.TriggerForm_ObservePos_Pre;
        }

        /// <summary>
        /// Every value outside Pre and Post, undefined ones included, maps to Center, so each row
        /// matches one of the three combo items.
        /// </summary>
        private ObservePosition NormalizeObservePosition(ObservePosition p)
        {
            switch (p)
            {
                case ObservePosition.Pre: return ObservePosition.Pre;
                case ObservePosition.Post: return ObservePosition.Post;
                default: return ObservePosition.Center;
            }
        }

        private void BuildResultGrid()
        {
            ConfigureGridBase(dgvResult);

            // 結果行クリック用（Position / Span のみ編集可）
            dgvResult.ReadOnly = false; // cellclickを拾うため
            // EditOnEnter opens the Position combo or the Span box as soon as the cell is entered.
            dgvResult.EditMode = DataGridViewEditMode.EditOnEnter;
            dgvResult.ScrollBars = ScrollBars.Vertical;

            dgvResult.Columns.Clear();

            // ヘッダ文言（後でApplyUiTextでも上書きする）
            colResNo.HeaderText = UiText.TriggerForm_ResultGrid_Header_No;
            colResSig.HeaderText = AppText.Dialog_Title_Parameter;
            colResTimeMs.HeaderText = UiText.TriggerForm_ResultGrid_Header_TimeMs;
            colResPos.HeaderText = UiText.TriggerForm_ResultGrid_Header_Position;
            colResDispSec.HeaderText = UiText.TriggerForm_ResultGrid_Header_SpanSec;

            // Only Position and Span stay editable.
            colResNo.ReadOnly = true;
            colResSig.ReadOnly = true;
            colResTimeMs.ReadOnly = true;

            // Position：静的Comboに統一
            RebuildResultPosItems();

            colResNo.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colResNo.Width = 32;

            // Signal：固定幅
            colResSig.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colResSig.Width = 140;

            // 最小幅（見切れ抑止の下限）
            colResSig.MinimumWidth = 120;

            colResDispSec.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colResDispSec.Width = 110;
            colResDispSec.MinimumWidth = 110;

            colResPos.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colResPos.Width = 72;

            // Time はデータ領域まで使用（見切れなし）
            colResTimeMs.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colResTimeMs.MinimumWidth = 90;

            // This order sets the column positions, but all code reads cells through each column's
            // Index, not through fixed numbers.
            dgvResult.Columns.AddRange(new DataGridViewColumn[] { colResNo, colResSig, colResTimeMs, colResPos, colResDispSec });

            dgvResult.CellValidating += DgvResult_CellValidating;
            dgvResult.CellValueChanged += DgvResult_CellValueChanged;
            dgvResult.CurrentCellDirtyStateChanged += (_, __) =>
            {
                if (dgvResult.IsCurrentCellDirty)
                {
                    dgvResult.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };

            // 行クリックでトリガ点確認（Enabled=false のときは通らないが念のため）
            dgvResult.CellClick += (_, e) =>
            {
                // Header clicks (row -1) are ignored; EndEdit commits any pending Position or Span
                // edit before the hit is sent out.
                if (e.RowIndex < 0) return;
                try { dgvResult.EndEdit(); } catch { }
                RaiseResultAt(e.RowIndex);
            };

            // キーボードで行を移動したときも選択行のトリガ点を通知する
            dgvResult.KeyUp += (_, e) =>
            {
                // Handled on KeyUp, after the grid has already moved its current row.
                if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Home || e.KeyCode == Keys.End || e.KeyCode == Keys.Enter)
                {
                    RaiseSelectedResultIfAny();
                }
            };
        }

        private void DgvResult_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (_uiUpdating) return;
            if (e.RowIndex < 0) return;

            if (e.ColumnIndex == colResDispSec.Index)
            {
                // Span must parse and be above zero; 0 or -1 is rejected with the positive-number
                // error.
                if (!TryParseDouble(e.FormattedValue, out var d) || d <= 0.0)
                {
                    e.Cancel = true;
                    dgvResult.Rows[e.RowIndex].ErrorText = UiText.TriggerForm_Err_PositiveNumeric;
                }
                else
                {
                    dgvResult.Rows[e.RowIndex].ErrorText = "";
                }
            }
        }

        private void DgvResult_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_uiUpdating) return;
            if (e.RowIndex < 0) return;

            var row = dgvResult.Rows[e.RowIndex];
            var hit = row.Tag as TriggerHit;
            if (hit == null) return;

            // Positionはコードに統一
            if (e.ColumnIndex == colResPos.Index)
            {
                var v = row.Cells[colResPos.Index].Value;
                // The combo normally commits the enum itself through ValueMember; an int is
                // accepted only when it is a defined member, and anything else leaves the hit
                // unchanged.
                if (v is TalteVik.Domain.ValueObjects.ObservePosition p)
                {
                    hit.ObservePosition = p;
                    return;
                }
                if (v is int i)
                {
                    if (Enum.IsDefined(typeof(TalteVik.Domain.ValueObjects.ObservePosition), i))
                    {
                        hit.ObservePosition = (TalteVik.Domain.ValueObjects.ObservePosition)i;
                        return;
                    }
                }
                return;
            }

            // Span変更
            if (e.ColumnIndex == colResDispSec.Index)
            {
                // Checks for a positive value again because validation is skipped while
                // _uiUpdating is set.
                if (TryParseDouble(row.Cells[colResDispSec.Index].Value, out var d) && d > 0.0)
                {
                    hit.DisplayTimeSec = d;
                }
            }
        }

        private void RaiseSelectedResultIfAny()
        {
            // Uses the current row first, then the first selected row, then the row of the first
            // selected cell; with none of these, nothing is raised.
            var cur = dgvResult.CurrentRow;
            if (cur == null)
            {
                cur = (dgvResult.SelectedRows.Count > 0) ? dgvResult.SelectedRows[0] : null;
                if (cur == null)
                {
                    cur = (dgvResult.SelectedCells.Count > 0) ? dgvResult.SelectedCells[0].OwningRow : null;
                }
            }

            if (cur != null)
            {
                RaiseResultAt(cur.Index);
            }
        }

        private void RaiseResultAt(int rowIndex)
        {
            // Blocked while code fills rows or ApplyRunState clears the selection.
            if (_uiUpdating) return;
            if (_suppressResultNotify) return;

            // キーボードイベントなど経路によって Enabled = false の取りこぼしを防止
            // 通知抑止（念のため）
            if (!dgvResult.Enabled) return;
            // A row whose Tag holds no TriggerHit raises nothing.
            if (rowIndex < 0 || rowIndex >= dgvResult.Rows.Count) return;

            var hit = dgvResult.Rows[rowIndex].Tag as TriggerHit;
            if (hit == null) return;

            ResultSelected?.Invoke(hit);
        }

        private bool TryParseDouble(object v, out double d)
        {
            // d is reset so a failed parse always leaves 0.
            d = 0;
            var s = Convert.ToString(v) ?? "";
            // Null or blank text fails without parsing; otherwise invariant culture is tried
            // first, so "1.5" gives 1.5, and "1,5" fails there and gives 1.5 only where the
            // current culture uses a comma as the decimal mark.
            if (string.IsNullOrWhiteSpace(s)) return false;

            // InvariantCulture と CurrentCulture の両方を見る
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)
                || double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out d);
        }

        /// <summary>
        /// SlopeToText and TextToSlope must stay exact inverses over these three strings, which are
        /// compared ordinally.
        /// </summary>
        private static string SlopeToText(TriggerSlope s)
        {
            switch (s)
            {
                case TriggerSlope.Falling: return "－"; // U+FF0D
                case TriggerSlope.Both: return "＋－";   // U+FF0B + U+FF0D
                default: return "＋";                    // U+FF0B
            }
        }

        private static TriggerSlope TextToSlope(string t)
        {
            // Any other text, empty included, maps to Rising.
            if (string.Equals(t, "－", StringComparison.Ordinal)) return TriggerSlope.Falling;
            if (string.Equals(t, "＋－", StringComparison.Ordinal)) return TriggerSlope.Both;
            return TriggerSlope.Rising;
        }

        /// <summary>
        /// Entry point for a language switch; the work goes through RequestUiWork and is skipped
        /// once the form is disposed.
        /// </summary>
        public void ApplyUiText()
        {
            if (IsDisposed) return;
            RequestUiWork(ApplyUiTextCore);
        }

        public override void ApplyThemeCore(UiThemePalette p)
        {
            if (IsDisposed) return;
            // Trigger row colors are set per row, so they are redrawn after the base applies the
            // palette; any exception there is ignored.
            base.ApplyThemeCore(p);

            // テーマ切替後も TriggerGrid の行配色を追従させる
            try
            {
                RefreshTriggerGridFromConfig();
            }
            catch { }
        }

        /// <summary>
        /// Order matters: names are rebuilt first so RefreshResultRowsText and the final redraw use
        /// the new language, and Position items are rebuilt before the result rows are rewritten.
        /// </summary>
        protected override void ApplyUiTextCore()
        {
            // 言語切替後も In-position 行の名称（Signal）を正しく反映する（方針）
            RefreshSigNamesFromUiTextIfStandard();

            Text = UiText.TriggerForm_Title;
            lblTriggerHint.Text = UiText.TriggerForm_TriggerHint;
            lblResultHint.Text = UiText.TriggerForm_ResultHint;
            lblTriggerDesc.Text = UiText.TriggerForm_TriggerDesc;
            lblResultDesc.Text = UiText.TriggerForm_ResultDesc;

            RebuildObservePosItems();

            // Position を更新対象に追加する。
            RebuildResultPosItems();

            // 列ヘッダを現在の言語で更新
            ApplyGridHeaderText();

            SetHeaderConnectionText(_connectionHeaderValue);
            RefreshResultRowsText();

            try
            {
                RefreshTriggerGridFromConfig();
            }
            catch { }
        }

        private void RefreshSigNamesFromUiTextIfStandard()
        {
            // Only a full 11-name list is replaced; a list of any other length is kept as passed
            // in.
            if (_sigNames == null || _sigNames.Length != 11) return;

            _sigNames = new[]
            {
                UiText.GraphPane_Signal_CommandPos,
                UiText.GraphPane_Signal_CurrentPos,
                UiText.GraphPane_Signal_PositionError,
                UiText.GraphPane_Signal_CommandSpeed,
                UiText.GraphPane_Signal_CurrentSpeed,
                UiText.GraphPane_Signal_CommandCurrent,
                UiText.GraphPane_Signal_CurrentCurrent,
                UiText.GraphPane_Signal_CommandCurrentMagnitude,
                UiText.GraphPane_Signal_CurrentCurrentMagnitude,
                UiText.GraphPane_Signal_Alarm,
                UiText.GraphPane_Signal_InPosition
            };
        }

        private void ApplyGridHeaderText()
        {
            colEn.HeaderText = UiText.TriggerForm_TriggerGrid_Header_En;
            colName.HeaderText = AppText.Dialog_Title_Parameter;
            colLevel.HeaderText = UiText.TriggerForm_TriggerGrid_Header_Level;
            colSlope.HeaderText = UiText.TriggerForm_TriggerGrid_Header_Slope;

            colResNo.HeaderText = UiText.TriggerForm_ResultGrid_Header_No;
            colResSig.HeaderText = AppText.Dialog_Title_Parameter;
            colResTimeMs.HeaderText = UiText.TriggerForm_ResultGrid_Header_TimeMs;
            colResPos.HeaderText = UiText.TriggerForm_ResultGrid_Header_Position;
            colResDispSec.HeaderText = UiText.TriggerForm_ResultGrid_Header_SpanSec;
        }

        private void RebuildResultPosItems()
        {
            if (colResPos == null) return;

            // DataGridViewComboBoxColumn に ObservePosItem リストを使用する
            colResPos.DataSource = null;
            // DataSource is cleared before DisplayMember and ValueMember are set, then bound again
            // to the same three items so the combo reads their updated Text.
            colResPos.DisplayMember = "Text";
            colResPos.ValueMember = "Value";
            colResPos.DataSource = new[] { _obsPost, _obsCenter, _obsPre };

            colResPos.DisplayStyleForCurrentCellOnly = true;
            colResPos.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
        }

        private void RefreshResultRowsText()
        {
            try
            {
                if (dgvResult == null || dgvResult.IsDisposed) return;
                // Hits are only read here; rows without a TriggerHit Tag are skipped, and any
                // exception ends the pass without an error.
                foreach (DataGridViewRow r in dgvResult.Rows)
                {
                    var hit = r.Tag as TalteVik.Domain.ValueObjects.TriggerHit;
                    if (hit == null) continue;

                    // Only the language-dependent cells are rewritten; No., Time and Span keep
                    // their text.
                    r.Cells[colResSig.Index].Value = SigToText(hit.SigIndex);
                    r.Cells[colResPos.Index].Value = NormalizeObservePosition(hit.ObservePosition);
                }
            }
            catch { }
        }

        /// <summary>
        /// Combo item that pairs an ObservePosition with its display text; Text is settable so a
        /// language change can update existing items, and ToString returns it.
        /// </summary>
        private sealed class ObservePosItem
        {
            public TalteVik.Domain.ValueObjects.ObservePosition Value { get; }
            public string Text { get; set; }

            public ObservePosItem(TalteVik.Domain.ValueObjects.ObservePosition value, string text)
            {
                Value = value;
                Text = text;
            }

            public override string ToString() => Text;
        }

        protected override void Dispose(bool disposing)
        {
            // Finalizer path: only the base cleanup runs, without releasing components.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            // 別スレッドからの破棄は UI スレッドへ回す
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
                // Off the UI thread with a live handle, disposal is posted there and this call
                // returns at once, so the form is not yet disposed when Dispose returns;
                // exceptions in either step are ignored.
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            components?.Dispose();
                            base.Dispose(true);
                        }
                        catch { }
                    }));
                }
                catch { }
                return;
            }

            // On the UI thread, components are released before the base disposes the form.
            components?.Dispose();
            base.Dispose(true);
        }

        /// <summary>
        /// 必要なデザイン変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TriggerForm));
            this.tlRoot = new System.Windows.Forms.TableLayoutPanel();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.lblConn = new System.Windows.Forms.Label();
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.pnlTrigger = new System.Windows.Forms.Panel();
            this.dgvTrigger = new System.Windows.Forms.DataGridView();
            this.colEn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLevel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSlope = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.pnlTriggerHint = new System.Windows.Forms.Panel();
            this.lblTriggerDesc = new System.Windows.Forms.Label();
            this.lblTriggerHint = new System.Windows.Forms.Label();
            this.pnlResult = new System.Windows.Forms.Panel();
            this.dgvResult = new System.Windows.Forms.DataGridView();
            this.colResNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colResSig = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colResTimeMs = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colResPos = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colResDispSec = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pnlResultHint = new System.Windows.Forms.Panel();
            this.lblResultDesc = new System.Windows.Forms.Label();
            this.lblResultHint = new System.Windows.Forms.Label();
            this.tlRoot.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.pnlTrigger.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTrigger)).BeginInit();
            this.pnlTriggerHint.SuspendLayout();
            this.pnlResult.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).BeginInit();
            this.pnlResultHint.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlRoot
            // 
            this.tlRoot.ColumnCount = 1;
            this.tlRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlRoot.Controls.Add(this.pnlHeader, 0, 0);
            this.tlRoot.Controls.Add(this.splitMain, 0, 1);
            this.tlRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlRoot.Location = new System.Drawing.Point(0, 0);
            this.tlRoot.Margin = new System.Windows.Forms.Padding(0);
            this.tlRoot.Name = "tlRoot";
            this.tlRoot.RowCount = 2;
            this.tlRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tlRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlRoot.Size = new System.Drawing.Size(940, 320);
            this.tlRoot.TabIndex = 0;
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(250)))), ((int)(((byte)(252)))));
            this.pnlHeader.Controls.Add(this.lblConn);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Margin = new System.Windows.Forms.Padding(0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.pnlHeader.Size = new System.Drawing.Size(940, 32);
            this.pnlHeader.TabIndex = 0;
            this.pnlHeader.Tag = "bar:header";
            // 
            // lblConn
            // 
            this.lblConn.BackColor = System.Drawing.Color.Transparent;
            this.lblConn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblConn.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblConn.Location = new System.Drawing.Point(10, 0);
            this.lblConn.Margin = new System.Windows.Forms.Padding(0);
            this.lblConn.Name = "lblConn";
            this.lblConn.Size = new System.Drawing.Size(920, 32);
            this.lblConn.TabIndex = 0;
            this.lblConn.Tag = "role:conn";
            this.lblConn.Text = "(未接続)";
            this.lblConn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.IsSplitterFixed = true;
            this.splitMain.Location = new System.Drawing.Point(0, 32);
            this.splitMain.Margin = new System.Windows.Forms.Padding(0);
            this.splitMain.Name = "splitMain";
            // 
            // splitMain.Panel1
            // 
            this.splitMain.Panel1.Controls.Add(this.pnlTrigger);
            // 
            // splitMain.Panel2
            // 
            this.splitMain.Panel2.Controls.Add(this.pnlResult);
            this.splitMain.Size = new System.Drawing.Size(940, 288);
            this.splitMain.SplitterDistance = 432;
            this.splitMain.TabIndex = 1;
            // 
            // pnlTrigger
            // 
            this.pnlTrigger.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlTrigger.Controls.Add(this.dgvTrigger);
            this.pnlTrigger.Controls.Add(this.pnlTriggerHint);
            this.pnlTrigger.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTrigger.Location = new System.Drawing.Point(0, 0);
            this.pnlTrigger.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTrigger.Name = "pnlTrigger";
            this.pnlTrigger.Padding = new System.Windows.Forms.Padding(10);
            this.pnlTrigger.Size = new System.Drawing.Size(432, 288);
            this.pnlTrigger.TabIndex = 0;
            // 
            // dgvTrigger
            // 
            this.dgvTrigger.AllowUserToAddRows = false;
            this.dgvTrigger.AllowUserToDeleteRows = false;
            this.dgvTrigger.AllowUserToResizeRows = false;
            this.dgvTrigger.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTrigger.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colEn,
            this.colName,
            this.colLevel,
            this.colSlope});
            this.dgvTrigger.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvTrigger.Location = new System.Drawing.Point(10, 62);
            this.dgvTrigger.Margin = new System.Windows.Forms.Padding(0);
            this.dgvTrigger.Name = "dgvTrigger";
            this.dgvTrigger.RowTemplate.Height = 24;
            this.dgvTrigger.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvTrigger.Size = new System.Drawing.Size(412, 216);
            this.dgvTrigger.TabIndex = 1;
            // 
            // colEn
            // 
            this.colEn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colEn.HeaderText = "En";
            this.colEn.Name = "colEn";
            this.colEn.Width = 48;
            // 
            // colName
            // 
            this.colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colName.HeaderText = "Signal";
            this.colName.MinimumWidth = 120;
            this.colName.Name = "colName";
            this.colName.ReadOnly = true;
            // 
            // colLevel
            // 
            this.colLevel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colLevel.HeaderText = "Level";
            this.colLevel.Name = "colLevel";
            this.colLevel.Width = 60;
            // 
            // colSlope
            // 
            this.colSlope.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colSlope.HeaderText = "Slope";
            this.colSlope.Name = "colSlope";
            this.colSlope.Width = 64;
            // 
            // pnlTriggerHint
            // 
            this.pnlTriggerHint.Controls.Add(this.lblTriggerDesc);
            this.pnlTriggerHint.Controls.Add(this.lblTriggerHint);
            this.pnlTriggerHint.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTriggerHint.Location = new System.Drawing.Point(10, 10);
            this.pnlTriggerHint.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTriggerHint.Name = "pnlTriggerHint";
            this.pnlTriggerHint.Size = new System.Drawing.Size(412, 52);
            this.pnlTriggerHint.TabIndex = 0;
            // 
            // lblTriggerDesc
            // 
            this.lblTriggerDesc.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTriggerDesc.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblTriggerDesc.Location = new System.Drawing.Point(0, 24);
            this.lblTriggerDesc.Margin = new System.Windows.Forms.Padding(0);
            this.lblTriggerDesc.Name = "lblTriggerDesc";
            this.lblTriggerDesc.Size = new System.Drawing.Size(412, 24);
            this.lblTriggerDesc.TabIndex = 1;
            this.lblTriggerDesc.Text = "先に「パラメータ設定」で取得パラメータを選択してください。";
            this.lblTriggerDesc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblTriggerHint
            // 
            this.lblTriggerHint.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTriggerHint.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblTriggerHint.Location = new System.Drawing.Point(0, 0);
            this.lblTriggerHint.Margin = new System.Windows.Forms.Padding(0);
            this.lblTriggerHint.Name = "lblTriggerHint";
            this.lblTriggerHint.Size = new System.Drawing.Size(412, 24);
            this.lblTriggerHint.TabIndex = 0;
            this.lblTriggerHint.Text = "トリガ設定";
            this.lblTriggerHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlResult
            // 
            this.pnlResult.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlResult.Controls.Add(this.dgvResult);
            this.pnlResult.Controls.Add(this.pnlResultHint);
            this.pnlResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlResult.Location = new System.Drawing.Point(0, 0);
            this.pnlResult.Margin = new System.Windows.Forms.Padding(0);
            this.pnlResult.Name = "pnlResult";
            this.pnlResult.Padding = new System.Windows.Forms.Padding(10);
            this.pnlResult.Size = new System.Drawing.Size(504, 288);
            this.pnlResult.TabIndex = 0;
            // 
            // dgvResult
            // 
            this.dgvResult.AllowUserToAddRows = false;
            this.dgvResult.AllowUserToDeleteRows = false;
            this.dgvResult.AllowUserToResizeRows = false;
            this.dgvResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResult.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colResNo,
            this.colResSig,
            this.colResTimeMs,
            this.colResPos,
            this.colResDispSec});
            this.dgvResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvResult.Location = new System.Drawing.Point(10, 62);
            this.dgvResult.Margin = new System.Windows.Forms.Padding(0);
            this.dgvResult.Name = "dgvResult";
            this.dgvResult.RowTemplate.Height = 24;
            this.dgvResult.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvResult.Size = new System.Drawing.Size(484, 216);
            this.dgvResult.TabIndex = 1;
            // 
            // colResNo
            // 
            this.colResNo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colResNo.HeaderText = "No.";
            this.colResNo.Name = "colResNo";
            this.colResNo.ReadOnly = true;
            this.colResNo.Width = 32;
            // 
            // colResSig
            // 
            this.colResSig.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colResSig.HeaderText = "Signal";
            this.colResSig.MinimumWidth = 120;
            this.colResSig.Name = "colResSig";
            this.colResSig.ReadOnly = true;
            this.colResSig.Width = 140;
            // 
            // colResTimeMs
            // 
            this.colResTimeMs.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colResTimeMs.HeaderText = "Time[ms]";
            this.colResTimeMs.MinimumWidth = 90;
            this.colResTimeMs.Name = "colResTimeMs";
            this.colResTimeMs.ReadOnly = true;
            // 
            // colResPos
            // 
            this.colResPos.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colResPos.HeaderText = "Position";
            this.colResPos.Name = "colResPos";
            this.colResPos.Width = 72;
            // 
            // colResDispSec
            // 
            this.colResDispSec.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colResDispSec.HeaderText = "Span[s]";
            this.colResDispSec.MinimumWidth = 110;
            this.colResDispSec.Name = "colResDispSec";
            this.colResDispSec.Width = 110;
            // 
            // pnlResultHint
            // 
            this.pnlResultHint.Controls.Add(this.lblResultDesc);
            this.pnlResultHint.Controls.Add(this.lblResultHint);
            this.pnlResultHint.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlResultHint.Location = new System.Drawing.Point(10, 10);
            this.pnlResultHint.Margin = new System.Windows.Forms.Padding(0);
            this.pnlResultHint.Name = "pnlResultHint";
            this.pnlResultHint.Size = new System.Drawing.Size(484, 52);
            this.pnlResultHint.TabIndex = 0;
            // 
            // lblResultDesc
            // 
            this.lblResultDesc.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblResultDesc.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblResultDesc.Location = new System.Drawing.Point(0, 24);
            this.lblResultDesc.Margin = new System.Windows.Forms.Padding(0);
            this.lblResultDesc.Name = "lblResultDesc";
            this.lblResultDesc.Size = new System.Drawing.Size(484, 24);
            this.lblResultDesc.TabIndex = 1;
            this.lblResultDesc.Text = "行クリックでトリガ点を表示します。";
            this.lblResultDesc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblResultHint
            // 
            this.lblResultHint.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblResultHint.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblResultHint.Location = new System.Drawing.Point(0, 0);
            this.lblResultHint.Margin = new System.Windows.Forms.Padding(0);
            this.lblResultHint.Name = "lblResultHint";
            this.lblResultHint.Size = new System.Drawing.Size(484, 24);
            this.lblResultHint.TabIndex = 0;
            this.lblResultHint.Text = "トリガ結果";
            this.lblResultHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TriggerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(940, 320);
            this.Controls.Add(this.tlRoot);
            this.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)((((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop)
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TriggerForm";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TabText = "Trigger";
            this.Text = "Trigger";
            this.tlRoot.ResumeLayout(false);
            this.pnlHeader.ResumeLayout(false);
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.pnlTrigger.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTrigger)).EndInit();
            this.pnlTriggerHint.ResumeLayout(false);
            this.pnlResult.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).EndInit();
            this.pnlResultHint.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tlRoot;
        private System.Windows.Forms.Panel pnlHeader;
        internal System.Windows.Forms.Label lblConn;
        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.Panel pnlTrigger;
        private System.Windows.Forms.Panel pnlResult;
        private System.Windows.Forms.Panel pnlTriggerHint;
        private System.Windows.Forms.Panel pnlResultHint;
        private System.Windows.Forms.Label lblTriggerDesc;
        private System.Windows.Forms.Label lblResultDesc;
        internal System.Windows.Forms.Label lblTriggerHint;
        internal System.Windows.Forms.Label lblResultHint;
        /// <summary>
        /// Holds the fixed 11 rows from BuildTriggerGrid; each row's Tag is a signal index that
        /// every redraw reassigns.
        /// </summary>
        internal System.Windows.Forms.DataGridView dgvTrigger;
        internal System.Windows.Forms.DataGridViewCheckBoxColumn colEn;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colName;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colLevel;
        internal System.Windows.Forms.DataGridViewComboBoxColumn colSlope;
        /// <summary>
        /// Each row's Tag holds its TriggerHit; rows are added only by AddHit and removed only by
        /// ResetResults.
        /// </summary>
        internal System.Windows.Forms.DataGridView dgvResult;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colResNo;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colResSig;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colResTimeMs;
        internal System.Windows.Forms.DataGridViewComboBoxColumn colResPos;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colResDispSec;

    }
}
