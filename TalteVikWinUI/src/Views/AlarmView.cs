/*
 * Binds three grids and two labels to an AlarmViewModel built from the connection source and
 * snapshot feed, and forwards clicks and the reset button to it. Header and comment text changes
 * from the view model are applied through RequestUiWork. Focusing the newest entry takes two
 * steps: a request sets a pending flag, and the focus is posted with BeginInvoke only once a
 * window handle exists and the view is visible. Closing only hides the panel. Disposal unhooks
 * every view model event and then disposes the view model.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TalteVik.WinUI.Views
{
    public sealed partial class AlarmView : DockChildBase
    {
        /// <summary>
        /// Null only after the designer constructor; every other member uses it with ! and so
        /// relies on the runtime constructor.
        /// </summary>
        private readonly AlarmViewModel? _vm;

        /// <summary>
        /// Set by each focus request and cleared only when a posted focus actually runs, so several
        /// requests collapse into one focus pass.
        /// </summary>
        private bool _focusPending;
        /// <summary>
        /// True while AlarmView_HandleCreated is subscribed; stops a second subscription and tells
        /// the Disposed handler whether to remove it.
        /// </summary>
        private bool _handleCreatedHooked;

        /// <summary>
        /// Lets the Forms designer load the view; at run time it builds the controls and then
        /// throws.
        /// </summary>
        public AlarmView()
        {
            InitializeComponent();
            ConfigureGrids();

            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            throw new InvalidOperationException("AlarmView requires snapshots.");
        }

        public AlarmView(IConnectionInfoSource info, IDriverSnapshotFeed snapshots)
        {
            InitializeComponent();
            ConfigureGrids();

            // When no SynchronizationContext is installed yet, a new WindowsForms one is created
            // so the view model still receives a context.
            _vm = new AlarmViewModel(info, snapshots, SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext());

            BindVm();
        }

        public override void SetHeaderConnectionText(string text)
        {
            if (IsDisposed) return;

            // Null is turned into an empty string before the work is queued, so the queued lambda
            // never sees null.
            var t = text ?? "";
            RequestUiWork(() =>
            {
                try { lblConn.Text = t; } catch { }
            });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Always cancelled, so the view and its view model stay alive and the panel can be
            // shown again.
            e.Cancel = true;
            Hide();
        }

        protected override void ApplyUiTextCore()
        {
            Text = AppText.Dialog_Title_Alarm;
            SetHeaderText(lblAlarmHistoryTitle, UiText.AlarmView_Label_HistoryTitle);
            SetButtonText(btnReset, UiText.AlarmView_Button_ResetHistory);
            SetColumnHeader(colNowNo, UiText.AlarmView_Grid_Header_No);
            SetColumnHeader(colA_No, UiText.AlarmView_Grid_Header_No);
            SetColumnHeader(colL_No, UiText.AlarmView_Grid_Header_No);
            SetColumnHeader(colNowName, AppText.Dialog_Title_Alarm);
            SetColumnHeader(colA_Name, AppText.Dialog_Title_Alarm);
            SetColumnHeader(colL_Name, AppText.Dialog_Title_Alarm);
            SetColumnHeader(colNowDate, UiText.AlarmView_Grid_Header_OccurrenceTime);
            SetColumnHeader(colA_Date, UiText.AlarmView_Grid_Header_OccurrenceTime);
            SetColumnHeader(colL_Date, UiText.AlarmView_Grid_Header_OccurrenceTime);

            // _vm is null in the designer, so the view model is told about the language change
            // only at run time.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime && _vm != null)
                _vm.OnUiLanguageChanged();
        }

        private static void SetHeaderText(Label? lbl, string? text)
        {
            if (lbl == null) return;
            lbl.Text = text ?? "";
        }

        private static void SetButtonText(ButtonBase? btn, string? text)
        {
            if (btn == null) return;
            btn.Text = text ?? "";
        }

        private static void SetColumnHeader(DataGridViewColumn? col, string? text)
        {
            if (col == null) return;
            col.HeaderText = text ?? "";
        }

        /// <summary>
        /// Event handlers are attached before InitializeIfNeeded, so any notification it raises is
        /// already handled.
        /// </summary>
        private void BindVm()
        {
            lblConn.Text = _vm!.HeaderText;
            NowAlarmGridView.DataSource = _vm.NowRows;
            AlarmGridView.DataSource = _vm.AlarmRows;
            LimitAlarmGridView.DataSource = _vm.LimitRows;

            NowAlarmGridView.DataBindingComplete += (_, _) =>
            {
                AdjustNowAlarmGridHeight();
            };

            pnlNowAlarm.Layout += (_, _) =>
            {
                AdjustNowAlarmGridHeight();
            };

            _vm.PropertyChanged += Vm_PropertyChanged;
            _vm.LatestAppended += Vm_LatestAppended;
            Disposed += AlarmView_Disposed;

            btnReset.Click += (_, _) =>
            {
                _vm.ResetHistory();
                ClearAllSelections();
            };

            // The Now grid is sized for a single row (see AdjustNowAlarmGridHeight), so every
            // click, even on the header, selects row 0.
            NowAlarmGridView.CellClick += (_, _) =>
            {
                ClearSelectionsExcept(NowAlarmGridView);
                _vm.SelectRow(AlarmViewModel.GridKind.Now, 0);
            };

            AlarmGridView.CellClick += (_, e) =>
            {
                // Header clicks report RowIndex -1 and are ignored.
                if (e.RowIndex < 0) return;
                ClearSelectionsExcept(AlarmGridView);
                _vm.SelectRow(AlarmViewModel.GridKind.Alarm, e.RowIndex);
            };

            LimitAlarmGridView.CellClick += (_, e) =>
            {
                if (e.RowIndex < 0) return;
                ClearSelectionsExcept(LimitAlarmGridView);
                _vm.SelectRow(AlarmViewModel.GridKind.Limit, e.RowIndex);
            };

            lblComment.Text = _vm.CommentText;
            pnlComment.SizeChanged += (_, _) => UpdateCommentWrapWidth();

            _vm.InitializeIfNeeded();

            UpdateCommentWrapWidth();
            AdjustNowAlarmGridHeight();

            // Each time the panel is shown again, the newest entry is focused again.
            VisibleChanged += (_, _) =>
            {
                if (!Visible) return;
                RequestFocusLatestAlarmCell();
            };

            RequestFocusLatestAlarmCell();
        }

        private void ClearAllSelections()
        {
            try { NowAlarmGridView.ClearSelection(); } catch { }
            try { AlarmGridView.ClearSelection(); } catch { }
            try { LimitAlarmGridView.ClearSelection(); } catch { }
        }

        /// <summary>
        /// Selection stays only in the clicked grid, so at most one row across the three grids
        /// looks selected.
        /// </summary>
        private void ClearSelectionsExcept(DataGridView keep)
        {
            if (!ReferenceEquals(keep, NowAlarmGridView)) { try { NowAlarmGridView.ClearSelection(); } catch { } }
            if (!ReferenceEquals(keep, AlarmGridView)) { try { AlarmGridView.ClearSelection(); } catch { } }
            if (!ReferenceEquals(keep, LimitAlarmGridView)) { try { LimitAlarmGridView.ClearSelection(); } catch { } }
        }

        private void AlarmView_Disposed(object? sender, EventArgs e)
        {
            // Removed only when still hooked. The view model events are unsubscribed before it is
            // disposed, so it cannot call back into a disposed view.
            if (_handleCreatedHooked) HandleCreated -= AlarmView_HandleCreated;

            if (_vm != null)
            {
                _vm.PropertyChanged -= Vm_PropertyChanged;
                _vm.LatestAppended -= Vm_LatestAppended;
                _vm.Dispose();
            }
        }

        private void Vm_LatestAppended()
        {
            if (IsDisposed) return;
            // While the panel is hidden nothing is requested; the VisibleChanged handler asks for
            // focus when it is shown.
            if (!Visible) return;
            RequestFocusLatestAlarmCell();
        }

        private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed) return;

            if (e.PropertyName == nameof(AlarmViewModel.HeaderText))
            {
                RequestUiWork(() =>
                {
                    try { lblConn.Text = _vm!.HeaderText; } catch { }
                });
                return;
            }

            if (e.PropertyName == nameof(AlarmViewModel.CommentText))
            {
                RequestUiWork(() =>
                {
                    try
                    {
                        lblComment.Text = _vm!.CommentText;
                        UpdateCommentWrapWidth();
                    }
                    catch { }
                });
                return;
            }
        }

        private void AlarmView_HandleCreated(object? sender, EventArgs e)
        {
            // One-shot handler: it unsubscribes itself and then retries the post now that
            // BeginInvoke has a handle.
            HandleCreated -= AlarmView_HandleCreated;
            _handleCreatedHooked = false;
            TryPostFocusLatestAlarmCell();
        }

        private void RequestFocusLatestAlarmCell()
        {
            if (IsDisposed) return;
            _focusPending = true;
            TryPostFocusLatestAlarmCell();
        }

        /// <summary>
        /// Each early return leaves _focusPending set, so a later handle creation or visibility
        /// change can still complete the request.
        /// </summary>
        private void TryPostFocusLatestAlarmCell()
        {
            if (IsDisposed) return;
            if (!_focusPending) return;

            if (!IsHandleCreated)
            {
                if (_handleCreatedHooked) return;
                _handleCreatedHooked = true;
                HandleCreated += AlarmView_HandleCreated;
                return;
            }

            if (!Visible) return;

            try
            {
                // Any exception from posting is swallowed and the request stays pending.
                BeginInvoke((Action)CompleteFocusLatestAlarmCell);
            }
            catch { }
        }

        /// <summary>
        /// State can change between posting and running; if several posts are queued, only the
        /// first one that runs while the flag is set does the focus.
        /// </summary>
        private void CompleteFocusLatestAlarmCell()
        {
            if (IsDisposed) return;
            if (!Visible) return;
            if (!_focusPending) return;

            _focusPending = false;
            FocusLatestAlarmCell();
        }

        /// <summary>
        /// Now maps to row 0, column 0; Alarm and Limit map to histIndex in column 1, the name
        /// column. The indices are clamped: histIndex 7 with 5 rows gives row 4.
        /// </summary>
        private void FocusLatestAlarmCell()
        {
            if (IsDisposed) return;
            if (!_vm!.TryGetLatestFocus(out var kind, out var histIndex)) return;

            var gv = NowAlarmGridView;
            var row = 0;
            var col = 0;

            if (kind == AlarmViewModel.GridKind.Alarm) { gv = AlarmGridView; row = histIndex; col = 1; }
            else if (kind == AlarmViewModel.GridKind.Limit) { gv = LimitAlarmGridView; row = histIndex; col = 1; }

            if (!gv.IsHandleCreated) return;
            if (!gv.Visible) return;
            if (gv.Rows.Count == 0) return;
            if (gv.Columns.Count == 0) return;

            row = Math.Max(0, Math.Min(row, gv.Rows.Count - 1));
            col = Math.Max(0, Math.Min(col, gv.Columns.Count - 1));

            gv.ClearSelection();
            gv.CurrentCell = gv.Rows[row].Cells[col];
            gv.Rows[row].Selected = true;

            // Scrolling is attempted only when at least one row is displayed, and any exception it
            // throws is swallowed.
            if (gv.DisplayedRowCount(false) > 0)
            {
                try { gv.FirstDisplayedScrollingRowIndex = row; } catch { }
            }

            try { gv.Focus(); } catch { }

            // The focused row is reported back to the view model, with Now always at index 0, so
            // the comment text matches the focused entry.
            _vm.SelectRow(kind, kind == AlarmViewModel.GridKind.Now ? 0 : row);
        }
        /// <summary>
        /// The label auto-sizes, and a maximum width with height 0 (unbounded) makes it wrap inside
        /// the panel. A 1044 px panel gives 1036 px. Widths of 16 or less are skipped.
        /// </summary>
        private void UpdateCommentWrapWidth()
        {
            if (IsDisposed) return;

            var w = pnlComment.ClientSize.Width;
            if (w <= 16) return;

            lblComment.MaximumSize = new Size(w - 8, 0);
        }

        /// <summary>
        /// Sets the first row of tblTopContent to the header plus one row plus 2 px. With the sizes
        /// from ConfigureGridCommon, text measuring 20 px gives 28 + 34 + 2 = 64.
        /// </summary>
        private void AdjustNowAlarmGridHeight()
        {
            if (IsDisposed) return;

            var headerH = NowAlarmGridView.ColumnHeadersVisible ? NowAlarmGridView.ColumnHeadersHeight : 0;
            var rowH = NowAlarmGridView.Rows.Count > 0 ? NowAlarmGridView.Rows[0].Height : NowAlarmGridView.RowTemplate.Height;
            var target = headerH + rowH + 2;

            // The height is written only when it differs by more than 0.5 px, because this method
            // also runs from the panel's Layout event and rewriting an unchanged height could
            // start layout again.
            if (tblTopContent.RowStyles.Count > 0 && Math.Abs(tblTopContent.RowStyles[0].Height - target) > 0.5f)
                tblTopContent.RowStyles[0].Height = target;
        }

        private void ConfigureGrids()
        {
            ConfigureGridCommon(NowAlarmGridView);
            ConfigureGridCommon(AlarmGridView);
            ConfigureGridCommon(LimitAlarmGridView);

            ConfigureAlarmColumns(NowAlarmGridView);
            ConfigureAlarmColumns(AlarmGridView);
            ConfigureAlarmColumns(LimitAlarmGridView);
        }

        /// <summary>
        /// Row and header heights come from the measured height of "Hg", which covers both
        /// ascenders and descenders, with floors of 32 and 28 px. These settings replace the
        /// designer's CellSelect mode and 21 px rows.
        /// </summary>
        private static void ConfigureGridCommon(DataGridView gv)
        {
            var font = new Font("Yu Gothic UI", 10f, FontStyle.Regular, GraphicsUnit.Point);
            var textH = TextRenderer.MeasureText("Hg", font).Height;
            var contentH = Math.Max(32, textH + 14);
            var headerH = Math.Max(28, textH + 8);

            gv.Font = font;
            gv.MultiSelect = false;
            gv.ReadOnly = true;
            gv.RowHeadersVisible = false;
            gv.AllowUserToAddRows = false;
            gv.AllowUserToDeleteRows = false;
            gv.AllowUserToResizeRows = false;
            gv.AllowUserToResizeColumns = false;
            gv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gv.AutoGenerateColumns = false;
            gv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            gv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            gv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            gv.ColumnHeadersHeight = headerH;
            gv.RowTemplate.Height = contentH;
            gv.ColumnHeadersDefaultCellStyle.Font = font;
            gv.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            gv.DefaultCellStyle.Font = font;
            gv.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            gv.RowHeadersDefaultCellStyle.Font = font;
        }

        private static void ConfigureAlarmColumns(DataGridView gv)
        {
            // A grid with fewer than three columns is left unchanged.
            if (gv.Columns.Count < 3) return;

            for (var i = 0; i < gv.Columns.Count; i++)
            {
                var c = gv.Columns[i];
                c.Resizable = DataGridViewTriState.False;
                c.SortMode = DataGridViewColumnSortMode.NotSortable;
                c.Frozen = false;
                // Only No, Name and Date are shown; the later columns stay bound but hidden.
                c.Visible = i < 3;
                if (!c.Visible) c.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            }

            var colNo = gv.Columns[0];
            var colName = gv.Columns[1];
            var colDate = gv.Columns[2];

            colNo.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            colNo.MinimumWidth = 40;
            colNo.Width = 40;

            // No keeps a fixed 40 px, and Name and Date share the remaining width equally through
            // their 50/50 fill weights.
            colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colName.MinimumWidth = 120;
            colName.FillWeight = 50f;

            colDate.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colDate.MinimumWidth = 120;
            colDate.FillWeight = 50f;
        }
    }
}
