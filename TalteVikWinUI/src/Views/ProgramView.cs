/*
 * Program editor view that keeps a grid of motion steps, the run settings and the driver command
 * buttons in step with a ProgramViewModel. The view model raises UiStateChanged and RunCompleted,
 * and ApplyVmToUi copies its state into the controls through setters that write only on a real
 * change. Grid rows are reloaded from the view model only when ProgramRevision moves. Cell edits,
 * pastes, row clears and row drags go back through SetLine*, MoveLine and ToggleLineFinish, while
 * _gridLoading keeps the view's own cell writes from being echoed back. Speed-cell styling is
 * merged into one posted BeginInvoke, and the command buttons await the view model and show any
 * error string it returns.
 */
using System.Drawing.Drawing2D;
using System.Globalization;
using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// Dockable program editor. IsHighSpeedActive is answered from the view model, and every
    /// control event is either wired in the constructor or wired in InitializeComponent.
    /// </summary>
    public class ProgramView : HighSpeedFocusAwareView
    {
        /// <summary>
        /// Column indexes of the program grid. Every cell lookup casts these to int, so they must
        /// stay in the order InitializeComponent adds the columns: No, Mode, Position, Speed,
        /// Finish.
        /// </summary>
        private enum ProgCol
        {
            No = 0,
            Mode = 1,
            Position_Command = 2,
            Speed = 3,
            Finish = 4,
        }

        /// <summary>
        /// Row count shown for an empty program. It is also the floor when the view opens:
        /// ComputeDesiredRowCountMin and ComputeDesiredRowCountOnOpen both fall back to it.
        /// </summary>
        private const int InitialGridLines = 20;
        /// <summary>
        /// Lower bound for every row-count clamp, so the grid never drops to zero rows. The upper
        /// bound is ProgramDefinition.MaxLines.
        /// </summary>
        private const int MinGridLines = 1;

        private readonly ProgramViewModel _vm;

        /// <summary>
        /// Set while the view writes grid cells itself. CellValueChanged,
        /// EndNumberTextBox_TextChanged and FitGridRowCountOnOpen return early while it is true, so
        /// these writes are not sent back into the view model and do not refit rows.
        /// </summary>
        private bool _gridLoading;
        /// <summary>
        /// Drives the alarm-reset button's blinking. Its condition and palette are lambdas, so each
        /// Update call reads the current view-model and theme state.
        /// </summary>
        private AlarmResetBlinker _alarmBlinker;

        /// <summary>
        /// Label laid over the alarm lamp while the alarm indicator is disabled. It is created on
        /// first need by EnsureAlarmIndicatorOverlayBuilt and stays null until then.
        /// </summary>
        private Label? _lblHighSpeedOpsDisabled;

        /// <summary>
        /// Dead zone centred on the mouse-down point in the No column. MouseMove starts a drag only
        /// after the pointer leaves it.
        /// </summary>
        private Rectangle _dragBoxFromMouseDown;

        /// <summary>
        /// True while a speed restyle is already posted, so a burst of requests runs
        /// ApplySpeedCellStyle only once.
        /// </summary>
        private bool _speedStyleQueued;

        // Instruction button font (engine-columns style)
        private Font? _servoCmdFont;
        /// <summary>
        /// Fit fonts for the counter-clear and alarm-reset buttons. ApplyBestFitButtonFont may
        /// replace them through ref, and the Disposed handler releases them.
        /// </summary>
        private Font? _counterCmdFont;
        private Font? _alarmCmdFont;

        /// <summary>
        /// Current theme palette, read each time it is used so a theme switch takes effect on the
        /// next refresh.
        /// </summary>
        private UiThemePalette Pal => Theme.Palette;

        // Indicator / disabled-row colors.
        // Rule: always pull from UiThemePalette tokens, never hard-code a literal here.
        private Color EmptyRowBack => Pal.ProgramGrid_EmptyRowBack;
        /// <summary>
        /// Lamp colours. InposBack is the lit state of the in-position lamp. OffBack is shared by
        /// both lamps when they are unlit.
        /// </summary>
        private Color OffBack => Pal.StatusLamp_OffBack;
        private Color InposBack => Pal.StatusLamp_OnBack;

        /// <summary>
        /// Number of rows that loops may index: the row count capped at 200, the same cap used by
        /// every row-count clamp. Indexing Rows[i] below this value stays in range.
        /// </summary>
        private int VisibleLineLimit => Math.Min(ContinueMovingDataGridView.Rows.Count, ProgramDefinition.MaxLines);

        /// <summary>
        /// Starts at -1, so the first RefreshGridIfProgramChanged sees a different non-negative
        /// revision and loads the grid.
        /// </summary>
        private int _lastProgramRevision = -1;

        // Open-time: fit visible rows exactly once after the first paint/layout (no trailing blanks; no smaller number).
        private bool _openRowFitPending = true;

        /// <summary>
        /// Row index in the No column that a drag may start from. It is -1 when no drag is armed
        /// and is reset after every DoDragDrop.
        /// </summary>
        private int _dragFromRowIndex = -1;

        /// <summary>
        /// Internal per-column clipboard. CopySelectedCells fills it in SelectedCells order, and
        /// PasteSelectedCells consumes it in the same order. The system clipboard is not used.
        /// </summary>
        private readonly List<string> _copyMode = new();
        private readonly List<string> _copyPos = new();
        private readonly List<string> _copySpeed = new();

        /// <summary>
        /// Watermarks for RefreshSpeedStyleIfNeeded. The unit is cast from -1, so the first
        /// comparison always differs. RefreshGridUiText resets both to force a restyle.
        /// </summary>
        private ProgramSpeedUnit _lastStyleUnit = (ProgramSpeedUnit)(-1);
        private int _lastStyleRevision = -1;

        /// <summary>
        /// Setup order matters. The controls must exist before the view model is hooked, the grid
        /// must hold its initial rows before Load, and focus hooks are attached last so they cover
        /// the finished control tree.
        /// </summary>
        public ProgramView(ProgramViewModel vm)
        {
            // Must run first: every later step touches controls created here.
            InitializeComponent();

            _vm = vm ?? throw new ArgumentNullException(nameof(vm));

            _vm.UiStateChanged += Vm_UiStateChanged;
            _vm.RunCompleted += Vm_RunCompleted;

            // The blinker should blink only while the alarm indicator is enabled and an alarm is
            // active, the same condition ApplyVmToUi uses to colour AlarmChecker.
            _alarmBlinker = new AlarmResetBlinker(
                button: AlarmResetButton,
                shouldBlink: () => _vm.AlarmIndicatorEnabled && _vm.AlarmActive,
                palette: () => Pal);

            WireLifetimeEvents();
            WireGridEvents();
            WireRefreshEvents();

            // The command panel resizing changes the space for the button text, so the button
            // fonts are fitted again.
            DriverStatusTableLayoutPanel.Resize += (_, __) => RefreshDriverCommandButtonFonts();

            // Fills the grid with InitialGridLines numbered rows before the view is shown, so the
            // view model's first refresh has rows to write into.
            BuildGrid();

            Load += OnFirstLoad;

            // Hooks every existing control. The ControlAdded handler below also covers controls
            // added later, such as the overlay label created on demand.
            HookFocusEventsRecursively(this);

            ControlAdded += (_, e) =>
            {
                HookFocusEventsRecursively(e.Control);
            };
        }

        protected override bool IsHighSpeedActive => _vm.HighSpeedActive;

        /// <summary>
        /// Shows a label exactly over the alarm lamp while the alarm indicator is disabled and
        /// hides it otherwise. The bounds, background and text colour are refreshed on each call,
        /// and writes happen only when values differ.
        /// </summary>
        private void UpdateAlarmIndicatorOverlay()
        {
            EnsureAlarmIndicatorOverlayBuilt();

            if (_lblHighSpeedOpsDisabled == null || AlarmChecker == null)
            {
                return;
            }

            // The overlay is shown exactly when the alarm indicator is disabled. The alarm state
            // itself does not matter here.
            var show = !_vm.AlarmIndicatorEnabled;

            _lblHighSpeedOpsDisabled.Text = UiText.HighSpeed_DisableOperationsOverlay;
            if (_lblHighSpeedOpsDisabled.Visible != show)
            {
                _lblHighSpeedOpsDisabled.Visible = show;
            }

            if (!show)
            {
                return;
            }

            // The label belongs to the view, not to the lamp's panel, so the lamp's bounds are
            // translated into the view's client coordinates. An empty result means the lamp has no
            // parent yet or the translation failed.
            var targetBounds = MapBoundsToForm(AlarmChecker);
            if (targetBounds.Width <= 0 || targetBounds.Height <= 0)
            {
                return;
            }

            if (_lblHighSpeedOpsDisabled.Bounds != targetBounds)
            {
                _lblHighSpeedOpsDisabled.Bounds = targetBounds;
            }

            // Takes the background of the lamp's container, so the label hides the lamp without
            // showing as a separate block.
            _lblHighSpeedOpsDisabled.BackColor = AlarmChecker.Parent?.BackColor ?? BackColor;
            _lblHighSpeedOpsDisabled.ForeColor = Pal.Disabled_Fore;

            // Keeps the label above the layout panels that also sit in the view's Controls.
            _lblHighSpeedOpsDisabled.BringToFront();
        }

        /// <summary>
        /// Builds the overlay label once, provided AlarmChecker exists. It is added to the view
        /// itself and hooked to Layout and SizeChanged, so it follows the lamp when the layout
        /// moves.
        /// </summary>
        private void EnsureAlarmIndicatorOverlayBuilt()
        {
            if (_lblHighSpeedOpsDisabled != null)
            {
                return;
            }

            if (AlarmChecker == null)
            {
                return;
            }

            _lblHighSpeedOpsDisabled = new Label
            {
                Name = "lblHighSpeedOpsDisabled",
                Text = UiText.HighSpeed_DisableOperationsOverlay,
                AutoSize = false,
                AutoEllipsis = true,
                BorderStyle = BorderStyle.FixedSingle,
                Visible = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(
                    SystemFonts.DefaultFont.FontFamily,
                    Math.Max(6.0f, SystemFonts.DefaultFont.Size - 2.0f),
                    FontStyle.Regular),
            };

            // Added to the view rather than to IndicatorsPanel, so it can cover the lamp without
            // taking a table cell. This is why its bounds must be mapped.
            Controls.Add(_lblHighSpeedOpsDisabled);
            _lblHighSpeedOpsDisabled.BringToFront();

            // The handlers act only while the label is visible. UpdateAlarmIndicatorOverlay writes
            // Bounds only when they changed, so repeated layout passes leave the label alone.
            Layout += (_, __) =>
            {
                if (_lblHighSpeedOpsDisabled?.Visible == true)
                {
                    UpdateAlarmIndicatorOverlay();
                }
            };

            SizeChanged += (_, __) =>
            {
                if (_lblHighSpeedOpsDisabled?.Visible == true)
                {
                    UpdateAlarmIndicatorOverlay();
                }
            };
        }

        /// <summary>
        /// Converts a control's location from its parent's client space to this view's client space
        /// by way of screen coordinates. For example, a parent whose client origin is at view point
        /// (300, 320) and a lamp at (53, 6) give (353, 326) with the lamp's size.
        /// </summary>
        private Rectangle MapBoundsToForm(Control c)
        {
            if (c == null || c.Parent == null)
            {
                return Rectangle.Empty;
            }

            try
            {
                var screenLocation = c.Parent.PointToScreen(c.Location);
                var formLocation = PointToClient(screenLocation);
                return new Rectangle(formLocation, c.Size);
            }
            catch
            {
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// One-shot Load handler; it detaches itself at once. It sets a DPI-scaled row height: 26
        /// logical pixels become 39 device pixels at 144 DPI.
        /// </summary>
        private void OnFirstLoad(object? sender, EventArgs e)
        {
            Load -= OnFirstLoad;

            // One-row DPI-aware height
            int rowHeight = LogicalToDeviceUnits(26);

            ContinueMovingDataGridView.RowTemplate.Height = rowHeight;

            // Rows made by BuildGrid before Load still carry the old template height, so each one
            // is resized too.
            foreach (DataGridViewRow row in ContinueMovingDataGridView.Rows)
            {
                row.Height = rowHeight;
            }
        }

        /// <summary>
        /// Preferred client size when the view floats. It matches the ClientSize set in
        /// InitializeComponent.
        /// </summary>
        protected override bool TryGetPreferredFloatClientSize(out Size clientSize)
        {
            clientSize = new Size(800, 550);
            return true;
        }


        private void WireLifetimeEvents()
        {
            // Teardown runs in a fixed order: stop any run, detach from the view model, clear the
            // in-position edit flag, then release the blinker and the fonts. Each step has its own
            // try, so one failure does not skip the rest.
            this.Disposed += (_, __) =>
            {
                // Blocks until StopForSafetyAsync completes, so the stop request finishes before
                // the event handlers are removed.
                try { _vm.StopForSafetyAsync().GetAwaiter().GetResult(); } catch { }

                try { _vm.UiStateChanged -= Vm_UiStateChanged; } catch { }
                try { _vm.RunCompleted -= Vm_RunCompleted; } catch { }

                // Clears the flag that the Enter handler below may have left set if the view
                // closes while the tolerance box has focus.
                try { _vm.SetInposRangeEditing(false); } catch { }
                try { _alarmBlinker.Dispose(); } catch { }

                try { _servoCmdFont?.Dispose(); } catch { }
                try { _counterCmdFont?.Dispose(); } catch { }
                try { _alarmCmdFont?.Dispose(); } catch { }
            };

            VisibleChanged += (_, __) =>
            {
                try
                {
                    if (Visible)
                    {
                        // First time we are actually shown (Float often returns early on VisibleChanged before build/layout).
                        if (_openRowFitPending)
                        {
                            _openRowFitPending = false;
                            FitGridRowCountOnOpen();
                            RequestApplySpeedCellStyle();
                            RefreshDriverCommandButtonFonts();
                        }
                    }
                    else
                    {
                        // Hiding re-arms the flag, so the next show refits rows, restyles speed
                        // cells and refits the button fonts again.
                        _openRowFitPending = true;
                    }
                }
                catch { }
            };

            // Brackets typing in the tolerance box for the view model. ApplyVmToUi also leaves
            // this box alone while it is focused.
            InpositionTextBox.Enter += (_, __) => _vm.SetInposRangeEditing(true);
            InpositionTextBox.Leave += (_, __) => _vm.SetInposRangeEditing(false);
        }

        private void WireGridEvents()
        {
            ContinueMovingDataGridView.CellPainting += ContinueMovingDataGridView_CellPainting;

            // Repaints the whole grid when editing starts or ends, because CellPainting draws the
            // Position placeholder only for cells that are not being edited.
            ContinueMovingDataGridView.CellBeginEdit += (_, __) => ContinueMovingDataGridView.Invalidate();
            ContinueMovingDataGridView.CellEndEdit += (_, __) => ContinueMovingDataGridView.Invalidate();

            ContinueMovingDataGridView.CellValueChanged += ContinueMovingDataGridView_CellValueChanged;
            ContinueMovingDataGridView.CellContentClick += ContinueMovingDataGridView_CellContentClick;

            ContinueMovingDataGridView.CellEnter += ContinueMovingDataGridView_CellEnter;
            ContinueMovingDataGridView.CellMouseDown += ContinueMovingDataGridView_CellMouseDown_ImmediateEdit;

            ContinueMovingDataGridView.KeyDown += ContinueMovingDataGridView_KeyDown;
            ContinueMovingDataGridView.KeyPress += ContinueMovingDataGridView_KeyPress;

            // Commits each change at once, so a Mode picked from the combo box raises
            // CellValueChanged right away instead of when the cell is left.
            ContinueMovingDataGridView.CurrentCellDirtyStateChanged += (_, __) =>
            {
                if (ContinueMovingDataGridView.IsCurrentCellDirty)
                {
                    ContinueMovingDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };

            // Handling DataError stops the grid from showing its default error dialog for a value
            // it cannot convert.
            ContinueMovingDataGridView.DataError += (_, __) =>
            {
                // Safe ignore
            };

            ContinueMovingDataGridView.AllowDrop = true;
            // Drag-and-drop row reordering: MouseDown arms a drag from the No column, MouseMove
            // starts it, and DragOver and DragDrop accept only an int row index.
            ContinueMovingDataGridView.MouseDown += ContinueMovingDataGridView_MouseDown;
            ContinueMovingDataGridView.MouseMove += ContinueMovingDataGridView_MouseMove;
            ContinueMovingDataGridView.DragOver += ContinueMovingDataGridView_DragOver;
            ContinueMovingDataGridView.DragDrop += ContinueMovingDataGridView_DragDrop;

            ContinueMovingDataGridView.CellMouseEnter += ContinueMovingDataGridView_CellMouseEnter;
            ContinueMovingDataGridView.CellMouseLeave += ContinueMovingDataGridView_CellMouseLeave;
            ContinueMovingDataGridView.MouseLeave += ContinueMovingDataGridView_MouseLeave;

            // Keystrokes and F2 start editing here. Single-click editing is added by the
            // CellMouseDown and CellEnter handlers.
            ContinueMovingDataGridView.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
        }

        /// <summary>
        /// Every settings control pushes its raw value into the view model on each change.
        /// ApplyVmToUi writes values back only when they differ, so the round trip settles after
        /// one pass.
        /// </summary>
        private void WireRefreshEvents()
        {
            StartNumberTextBox.TextChanged += StartNumberTextBox_TextChanged;
            EndNumberTextBox.TextChanged += EndNumberTextBox_TextChanged;

            ReplayTextBox.TextChanged += ReplayTextBox_TextChanged;
            IntervalTextBox.TextChanged += IntervalTextBox_TextChanged;
            ReplayCheckBox.CheckedChanged += ReplayCheckBox_CheckedChanged;

            InpositionTextBox.TextChanged += InpositionTextBox_TextChanged;

            SpeedUnitRadioButtonA.CheckedChanged += SpeedUnitRadioButtonA_CheckedChanged;
            SpeedUnitRadioButtonB.CheckedChanged += SpeedUnitRadioButtonB_CheckedChanged;
        }


        /// <summary>
        /// Hands the control refresh and the focus-warning update to RequestUiWork as one unit of
        /// work.
        /// </summary>
        private void Vm_UiStateChanged(object? sender, EventArgs e)
        {
            RequestUiWork(() =>
            {
                ApplyVmToUi();

                // Same rule as monitor: repaint the focus-warning banner only on a High Speed transition, not every poll.
                FocusWarning.HandleStateChanged(_vm.HighSpeedActive, ContainsFocus, this);
            });
        }

        /// <summary>
        /// Refreshes the controls, then shows a message only for a non-blank error. A null or
        /// whitespace string means the run ended without one.
        /// </summary>
        private void Vm_RunCompleted(string? err)
        {
            ApplyVmToUi();

            if (!string.IsNullOrWhiteSpace(err))
            {
                MessageBox.Show(err, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Pushes the whole view-model state into the controls. Every write goes through a
        /// change-checking setter, so frequent calls repaint only what moved. Any exception is
        /// swallowed, leaving the controls as they were at that point.
        /// </summary>
        private void ApplyVmToUi()
        {
            try
            {
                SyncControlText(lblConn, ConnectionHeaderText.Normalize(_vm.HeaderText));

                SyncControlText(ContinueMoveStartButton, _vm.RunButtonText);
                SyncControlText(NowStepLabel, _vm.NowStepText);
                SyncControlText(NowContinueLabel, _vm.NowTimesText);

                // While a run is active, the settings, the add and remove row buttons and the
                // whole grid are locked.
                var editable = !_vm.Running;

                SetEnabled(
                    editable,
                    StartNumberTextBox,
                    EndNumberTextBox,
                    ReplayTextBox,
                    ReplayCheckBox,
                    IntervalTextBox,
                    InpositionTextBox,
                    SpeedUnitRadioButtonA,
                    SpeedUnitRadioButtonB,
                    btnAddLines,
                    btnRemoveLines);

                SetReadOnly(ContinueMovingDataGridView, readOnly: !editable);

                // Running counts as well as Connected, so the run button, which toggles, stays
                // usable to stop a run in progress even when Connected is false.
                var canDriveInstructions = _vm.Connected || _vm.Running;

                SetEnabled(
                    canDriveInstructions,
                    ContinueMoveStartButton,
                    ServoButton,
                    CounterClearButton,
                    AlarmResetButton);

                SyncTextBox(StartNumberTextBox, _vm.StartNo);
                SyncTextBox(EndNumberTextBox, _vm.EndNo);
                SyncTextBox(ReplayTextBox, _vm.Replay);
                SyncTextBox(IntervalTextBox, _vm.IntervalMs);

                // Do not trample the field while the user is typing.
                if (!InpositionTextBox.Focused)
                {
                    SyncTextBox(InpositionTextBox, _vm.InpositionRange);
                }

                SetChecked(ReplayCheckBox, _vm.Infinite);
                SetChecked(SpeedUnitRadioButtonA, _vm.SpeedUnit == ProgramSpeedUnit.Rpm);
                SetChecked(SpeedUnitRadioButtonB, _vm.SpeedUnit == ProgramSpeedUnit.Percent);

                // The in-position lamp is lit only when its indicator is enabled and the driver
                // reports in position. Otherwise it shows the off colour.
                SetBackColor(InpositionChecker, (_vm.InPosIndicatorEnabled && _vm.InPosition) ? InposBack : OffBack);

                var alarmLatched = _vm.AlarmIndicatorEnabled && _vm.AlarmActive;
                SetBackColor(AlarmChecker, alarmLatched ? Pal.AlarmBadge_ActiveBack : OffBack);
                SetForeColor(AlarmChecker, alarmLatched ? Pal.AlarmBadge_ActiveFore : Pal.All_Fore);

                // Runs after the lamp colours are set, so the overlay copies the current
                // background of the lamp's container.
                UpdateAlarmIndicatorOverlay();

                SyncControlText(ServoButton, _vm.ServoOn ? UiText.Common_On : UiText.Common_Off);
                // Command-value colour: light in Dark so it stays visible on the near-black button.
                SetForeColor(ServoButton, _vm.ServoOn
                    ? Pal.StatusValue_CommandFore
                    : Pal.StatusValue_CurrentFore);

                // Called on every refresh, so the blinker sees each change of the alarm condition.
                _alarmBlinker.Update();

                // Program rows are refreshed only when the underlying program actually changed
                RefreshGridIfProgramChanged();
                // Runs after the grid reload, so styling reads the Mode values just written.
                RefreshSpeedStyleIfNeeded();
            }
            catch { }
        }

        /// <summary>
        /// Reloads grid rows only when the view model's ProgramRevision differs from the last one
        /// applied. Other UI polls leave the cells and any selection untouched.
        /// </summary>
        private void RefreshGridIfProgramChanged()
        {
            var rev = _vm.ProgramRevision;
            if (_lastProgramRevision == rev)
            {
                return;
            }

            _lastProgramRevision = rev;
            ApplyProgramToGrid();
        }

        /// <summary>
        /// Restyles speed cells when either the program revision or the speed unit changes. A unit
        /// change alone swaps the rpm and percent tooltips.
        /// </summary>
        private void RefreshSpeedStyleIfNeeded()
        {
            var rev = _vm.ProgramRevision;
            var unit = _vm.SpeedUnit;

            if (_lastStyleRevision == rev && _lastStyleUnit == unit)
            {
                return;
            }

            _lastStyleRevision = rev;
            _lastStyleUnit = unit;

            ApplySpeedCellStyle();
        }

        /// <summary>
        /// Called from outside the view model path. It is ignored once the view is disposed, and
        /// the text is normalised the same way as in ApplyVmToUi.
        /// </summary>
        public override void SetHeaderConnectionText(string text)
        {
            if (IsDisposed)
            {
                return;
            }

            var normalized = ConnectionHeaderText.Normalize(text);
            if (lblConn.Text != normalized)
            {
                lblConn.Text = normalized;
            }
        }


        /// <summary>
        /// Resets the grid to InitialGridLines empty numbered rows with row headers hidden.
        /// _gridLoading is held for the duration, so the cell writes do not reach the view model.
        /// </summary>
        private void BuildGrid()
        {
            _gridLoading = true;
            try
            {
                ContinueMovingDataGridView.Rows.Clear();
                ContinueMovingDataGridView.RowHeadersVisible = false;
                ContinueMovingDataGridView.ShowCellToolTips = true;

                EnsureGridRowCountAtLeast(InitialGridLines);
            }
            finally
            {
                _gridLoading = false;
            }
        }

        /// <summary>
        /// Only grows the grid and never removes rows. The target is clamped to 1..200, so 0
        /// becomes 1 and 250 becomes 200. Callers set _gridLoading themselves.
        /// </summary>
        private void EnsureGridRowCountAtLeast(int want)
        {
            want = Math.Clamp(want, MinGridLines, ProgramDefinition.MaxLines);

            for (var i = ContinueMovingDataGridView.Rows.Count; i < want; i++)
            {
                AddGridRow(i);
            }

        }

        /// <summary>
        /// Grows or trims the grid to exactly the clamped count, removing from the end. For
        /// example, 20 rows and a target of 12 remove rows 19 down to 12. The previous _gridLoading
        /// value is restored, so a call made during a load keeps the grid in loading state.
        /// </summary>
        private void SetGridRowCountExact(int want)
        {
            want = Math.Clamp(want, MinGridLines, ProgramDefinition.MaxLines);

            var prevLoading = _gridLoading;
            _gridLoading = true;
            try
            {
                var n = ContinueMovingDataGridView.Rows.Count;
                if (n < want)
                {
                    for (var i = n; i < want; i++)
                    {
                        AddGridRow(i);
                    }

                    return;
                }

                if (n > want)
                {
                    for (var i = n - 1; i >= want; i--)
                    {
                        ContinueMovingDataGridView.Rows.RemoveAt(i);
                    }
                }
            }
            finally
            {
                _gridLoading = prevLoading;
            }
        }

        /// <summary>
        /// New rows show their 1-based number and the in-position finish token, with blank Mode,
        /// Position and Speed. ApplyRowRule then gives them the empty-row look and read-only cells.
        /// </summary>
        private void AddGridRow(int index0)
        {
            var rowIndex = ContinueMovingDataGridView.Rows.Add();

            ContinueMovingDataGridView.Rows[rowIndex].Cells[(int)ProgCol.No].Value = (index0 + 1).ToString(CultureInfo.InvariantCulture);
            ContinueMovingDataGridView.Rows[rowIndex].Cells[(int)ProgCol.Finish].Value = ProgramTokens.FinishInpos;

            ApplyRowRule(rowIndex);
        }

        /// <summary>
        /// Number of lines the program uses, never below 1.
        /// </summary>
        private int ComputeRequiredLinesFromProgram()
        {
            var used = _vm.Program.UsedLineCount;
            return Math.Max(MinGridLines, used);
        }

        /// <summary>
        /// Minimum row count: the consumed program lines, or InitialGridLines when the program is empty.
        /// </summary>
        private int ComputeDesiredRowCountMin()
        {
            var want = Math.Clamp(ComputeRequiredLinesFromProgram(), MinGridLines, ProgramDefinition.MaxLines);
            if (want == 1 && _vm.GetLine(0).IsEmpty)
            {
                want = InitialGridLines;
            }

            return want;
        }

        /// <summary>
        /// Row count for opening the view: the program's used lines, but never fewer than
        /// InitialGridLines, capped at 200. For example, 5 used lines give 20, 35 give 35, and 250
        /// give 200.
        /// </summary>
        private int ComputeDesiredRowCountOnOpen()
        {
            var want = ComputeRequiredLinesFromProgram();
            if (want < InitialGridLines)
            {
                want = InitialGridLines;
            }

            return Math.Clamp(want, MinGridLines, ProgramDefinition.MaxLines);
        }

        /// <summary>
        /// Called after the end step text changes. It sets the row count to the program-derived
        /// minimum, which can also trim rows: 30 rows with 8 used lines become 8 rows.
        /// </summary>
        private void FitGridRowCountToHints()
        {
            SetGridRowCountExact(ComputeDesiredRowCountMin());
        }

        /// <summary>
        /// Skipped while a load is in progress, so it cannot resize the grid under
        /// ApplyProgramToGrid or BuildGrid.
        /// </summary>
        private void FitGridRowCountOnOpen()
        {
            if (_gridLoading)
            {
                return;
            }

            SetGridRowCountExact(ComputeDesiredRowCountOnOpen());
        }

        /// <summary>
        /// Adds one row, stopping at 200. The new row is numbered and styled by AddGridRow.
        /// </summary>
        private void btnAddLines_Click(object? sender, EventArgs e)
        {
            try
            {
                var current = ContinueMovingDataGridView.Rows.Count;
                SetGridRowCountExact(Math.Min(ProgramDefinition.MaxLines, current + 1));
            }
            catch { }
        }

        /// <summary>
        /// Removes one row but never goes below the program-derived minimum. With 25 rows and 8
        /// used lines the grid drops to 24, while an empty program keeps at least 20 rows.
        /// </summary>
        private void btnRemoveLines_Click(object? sender, EventArgs e)
        {
            try
            {
                var current = ContinueMovingDataGridView.Rows.Count;
                var min = ComputeDesiredRowCountMin();
                SetGridRowCountExact(Math.Max(min, current - 1));
            }
            catch { }
        }

        /// <summary>
        /// Copies every visible row from the view model's lines, after growing the grid to cover
        /// all used lines. _gridLoading is held throughout, so CellValueChanged ignores these
        /// writes.
        /// </summary>
        private void ApplyProgramToGrid()
        {
            _gridLoading = true;
            try
            {
                // Keep visible history
                EnsureGridRowCountAtLeast(ComputeRequiredLinesFromProgram());
                // Read after the rows are grown, so the loop covers the newly added rows as well.
                var visibleLines = VisibleLineLimit;

                for (var i = 0; i < visibleLines; i++)
                {
                    var line = _vm.GetLine(i);

                    // Shows the line's own number when it is positive, otherwise the 1-based row
                    // position: a line with No 0 in row 4 shows "5".
                    ContinueMovingDataGridView.Rows[i].Cells[(int)ProgCol.No].Value =
                        line.No <= 0 ? (i + 1).ToString(CultureInfo.InvariantCulture) : line.No.ToString(CultureInfo.InvariantCulture);

                    ContinueMovingDataGridView.Rows[i].Cells[(int)ProgCol.Mode].Value = ProgramTokens.FormatMode(line.Mode);
                    ContinueMovingDataGridView.Rows[i].Cells[(int)ProgCol.Position_Command].Value = line.PositionOrCommand ?? "";
                    ContinueMovingDataGridView.Rows[i].Cells[(int)ProgCol.Speed].Value = line.Speed ?? "";
                    ContinueMovingDataGridView.Rows[i].Cells[(int)ProgCol.Finish].Value = ProgramTokens.FormatFinish(line.Finish);

                    // Applies tooltips, colours and read-only state from the values just written.
                    ApplyRowRule(i);
                }

                // An open editor keeps the value it started with under Mono and commits it later;
                // it is refreshed from the rewritten cell, as .NET does.
                ContinueMovingDataGridView.RefreshEdit();
            }
            finally
            {
                _gridLoading = false;
            }
        }

        /// <summary>
        /// The Finish colours have two cases: the time token gets the time colours, and any other
        /// token, including in-position, gets the finish colours.
        /// </summary>
        private Color GetFinishBack(string token)
        {
            return ProgramTokens.IsFinishTime(token) ? Pal.ProgramFinish_TimeBack : Pal.ProgramFinish_FinishBack;
        }

        private Color GetFinishFore(string token)
        {
            return ProgramTokens.IsFinishTime(token) ? Pal.ProgramFinish_TimeFore : Pal.ProgramFinish_Fore;
        }

        /// <summary>
        /// Derives one row's look and editability from its cell values. It sets tooltips, the
        /// empty-row colours and per-cell ReadOnly by mode, and reloads Speed from the view model.
        /// The uint cast rejects -1 and indexes at or past the row count in one comparison.
        /// </summary>
        private void ApplyRowRule(int row)
        {
            if ((uint)row >= (uint)ContinueMovingDataGridView.Rows.Count)
            {
                return;
            }

            var r = ContinueMovingDataGridView.Rows[row];
            var noCell = r.Cells[(int)ProgCol.No];
            var modeCell = r.Cells[(int)ProgCol.Mode];
            var posCell = r.Cells[(int)ProgCol.Position_Command];
            var spdCell = r.Cells[(int)ProgCol.Speed];
            var finCell = r.Cells[(int)ProgCol.Finish];

            // Trimmed and uppercased, so "a " is treated as "A". Position and Speed are only
            // trimmed.
            var mode = (modeCell.Value?.ToString() ?? "").Trim().ToUpperInvariant();
            var pos = (posCell.Value?.ToString() ?? "").Trim();
            var spd = (spdCell.Value?.ToString() ?? "").Trim();

            // A row counts as empty only when Mode, Position and Speed are all blank. Finish is
            // ignored because every row carries a finish token.
            var empty = mode.Length == 0 && pos.Length == 0 && spd.Length == 0;

            // Mode (per “About Program Input Values”)
            modeCell.ToolTipText = mode switch
            {
                "A" => Tip_Mode_A,
                "I" => Tip_Mode_I,
                "#" => Tip_Mode_Raw,
                _ => "",
            };


            // First-column drag hint must update when the row becomes empty / stops being empty.
            noCell.ToolTipText = (!_vm.Running && !ContinueMovingDataGridView.ReadOnly)
                ? Tip_NoDragDrop
                : "";

            // Position semantics
            posCell.ToolTipText = mode switch
            {
                "A" => Tip_PosAbs,
                "I" => Tip_PosPulse,
                "#" => Tip_PosCommand,
                _ => "",
            };

            // Finish semantics
            var fin = (finCell.Value?.ToString() ?? "").Trim();
            // Exact, case-sensitive match against the tokens, unlike FinishTokenToDisplay, which
            // ignores case.
            finCell.ToolTipText = fin switch
            {
                ProgramTokens.FinishInpos => Tip_Finish_Inpos,
                ProgramTokens.FinishTime => Tip_Finish_Time,
                _ => "",
            };

            // Base colors
            r.DefaultCellStyle.BackColor = empty ? EmptyRowBack : ContinueMovingDataGridView.DefaultCellStyle.BackColor;
            r.DefaultCellStyle.ForeColor = empty ? Pal.Disabled_Fore : Pal.All_Fore;

            // Speed must NEVER be blank: always sync from Domain program.
            spdCell.Value = _vm.GetLine(row).Speed;

            // Cache (unit-dependent) speed tooltip once
            var speedUnitTip = GetSpeedUnitTip();

            // A command line (#) takes text in Position, while Speed is locked and greyed.
            if (mode == "#")
            {
                posCell.ReadOnly = false;
                posCell.Style.ForeColor = Pal.All_Fore;

                spdCell.ReadOnly = true;
                StyleSpeedCell(spdCell, mode, r.DefaultCellStyle.ForeColor, speedUnitTip);
                return;
            }

            // Absolute (A) and incremental (I) lines allow editing of both Position and Speed.
            if (mode == "A" || mode == "I")
            {
                posCell.ReadOnly = false;
                spdCell.ReadOnly = false;
                posCell.Style.ForeColor = Pal.All_Fore;
                StyleSpeedCell(spdCell, mode, r.DefaultCellStyle.ForeColor, speedUnitTip);
                return;
            }

            // For Mode blank: both are disabled (and look disabled)
            posCell.ReadOnly = true;
            spdCell.ReadOnly = true;

            // A row with no mode but leftover Position or Speed text gets the muted hover-border
            // colour instead of the disabled colour.
            r.DefaultCellStyle.ForeColor = empty ? Pal.Disabled_Fore : Pal.All_BtnHoverBorder; // “disabled-ish” but still visible

            StyleSpeedCell(spdCell, mode, r.DefaultCellStyle.ForeColor, speedUnitTip);
        }

        private void StyleSpeedCell(DataGridViewCell spdCell, string mode, Color rowDefaultFore, string unitTip)
        {
            if (mode == "#")
            {
                spdCell.Style.ForeColor = Pal.Disabled_Fore;
                spdCell.ToolTipText = "";
                return;
            }

            if (mode == "A" || mode == "I")
            {
                // enabled, normal editing look
                spdCell.Style.ForeColor = Pal.All_Fore;
                spdCell.ToolTipText = unitTip;
                return;
            }

            // Mode blank: disabled look
            spdCell.Style.ForeColor = rowDefaultFore;
            spdCell.ToolTipText = "";
        }


        private async void ServoButton_Click(object? sender, EventArgs e)
        {
            // Any action that energises the driver asserts an interlock. Servo-OFF
            // (ServoOn true) stays ungated so an over-travel or collision stop is always recoverable.
            if (!ConfirmServoOnGate(_vm.ServoOn))
            {
                return;
            }

            // A null result means success. Any other string is shown as an error box.
            var err = await _vm.ToggleServoAsync();

            if (err != null)
            {
                MessageBox.Show(err, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same pattern as the servo button, without the confirmation gate: await the view model
        /// and show any returned error.
        /// </summary>
        private async void CounterClearButton_Click(object? sender, EventArgs e)
        {
            var err = await _vm.CounterClearAsync();
            if (err != null)
            {
                MessageBox.Show(err, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void AlarmResetButton_Click(object? sender, EventArgs e)
        {
            var err = await _vm.AlarmResetAsync();
            if (err != null)
            {
                MessageBox.Show(err, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts or stops the run depending on the current state. Stopping stays reachable because
        /// ApplyVmToUi keeps this button enabled while Running.
        /// </summary>
        private async void ContinueMoveStartButton_Click(object? sender, EventArgs e)
        {
            var err = await _vm.ToggleRunAsync();
            if (err != null)
            {
                MessageBox.Show(err, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Passes the raw text to the view model; nothing is parsed here.
        /// </summary>
        private void StartNumberTextBox_TextChanged(object? sender, EventArgs e)
        {
            _vm.StartNo = StartNumberTextBox.Text;
        }



        /// <summary>
        /// Besides storing the end step, refits the grid row count, unless the change came from a
        /// grid load.
        /// </summary>
        private void EndNumberTextBox_TextChanged(object? sender, EventArgs e)
        {
            _vm.EndNo = EndNumberTextBox.Text;

            if (_gridLoading)
            {
                return;
            }

            FitGridRowCountToHints();
        }

        /// <summary>
        /// Raw text is passed through, as for the start step; no parsing happens in the view.
        /// </summary>
        private void ReplayTextBox_TextChanged(object? sender, EventArgs e)
        {
            _vm.Replay = ReplayTextBox.Text;
        }

        private void IntervalTextBox_TextChanged(object? sender, EventArgs e)
        {
            _vm.IntervalMs = IntervalTextBox.Text;
        }

        /// <summary>
        /// The check box value goes straight to the view model's Infinite flag.
        /// </summary>
        private void ReplayCheckBox_CheckedChanged(object? sender, EventArgs e)
        {
            _vm.Infinite = ReplayCheckBox.Checked;
        }

        private void InpositionTextBox_TextChanged(object? sender, EventArgs e)
        {
            _vm.InpositionRange = InpositionTextBox.Text;
        }

        /// <summary>
        /// Acts only when this button becomes checked. The other button's uncheck also raises
        /// CheckedChanged and is ignored by its own guard.
        /// </summary>
        private void SpeedUnitRadioButtonA_CheckedChanged(object? sender, EventArgs e)
        {
            if (SpeedUnitRadioButtonA.Checked)
            {
                _vm.SpeedUnit = ProgramSpeedUnit.Rpm;
            }
        }

        private void SpeedUnitRadioButtonB_CheckedChanged(object? sender, EventArgs e)
        {
            if (SpeedUnitRadioButtonB.Checked)
            {
                _vm.SpeedUnit = ProgramSpeedUnit.Percent;
            }
        }

        // When Enter focuses the "No." cell, push focus to Mode immediately.
        // (CellMouseDown can fire before CurrentCell becomes the clicked cell on first click.)
        private void ContinueMovingDataGridView_CellEnter(object? sender, DataGridViewCellEventArgs e)
        {
            try
            {
                EnsureFocusNotOnNoColumn();
                // Posted with BeginInvoke, so editing starts only after the grid has finished
                // changing the current cell.
                BeginInvoke(new Action(TryBeginEditForCurrentCell));
            }
            catch { }
        }

        /// <summary>
        /// If the current cell is in the read-only No column, it is moved to Mode in the same row.
        /// Shift skips the move so range selection keeps its anchor.
        /// </summary>
        private void EnsureFocusNotOnNoColumn()
        {
            var cur = ContinueMovingDataGridView.CurrentCell;
            if (cur == null)
            {
                return;
            }

            if (cur.ColumnIndex != (int)ProgCol.No)
            {
                return;
            }

            if ((uint)cur.RowIndex >= (uint)ContinueMovingDataGridView.Rows.Count)
            {
                return;
            }

            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                return;
            }

            ContinueMovingDataGridView.CurrentCell = ContinueMovingDataGridView[(int)ProgCol.Mode, cur.RowIndex];
        }

        // When a cell is clicked, select it and immediately open editor (single click to edit).
        private void ContinueMovingDataGridView_CellMouseDown_ImmediateEdit(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            // Never allow "start editing" on the No. column (safety net).
            if (e.ColumnIndex == (int)ProgCol.No)
            {
                return;
            }

            // Finish is a toggle button; do not trigger editor on mouse down.
            if (e.ColumnIndex == (int)ProgCol.Finish)
            {
                return;
            }

            // Keep row-range selection behaviour.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                return;
            }

            var g = ContinueMovingDataGridView;
            // No editing while running, while the grid is read-only, or while it is disabled.
            // These are the same gates TryBeginEditForCurrentCell checks again.
            if (_vm.Running || g.ReadOnly || !g.Enabled)
            {
                return;
            }

            try
            {
                // Cell-level ReadOnly comes from ApplyRowRule, for example Speed on a # row or
                // Position on a row without a mode.
                var target = g[e.ColumnIndex, e.RowIndex];
                if (target == null || target.ReadOnly)
                {
                    return;
                }

                // This is the key: make the click target the actual current cell first.
                g.CurrentCell = target;

                // Then start editing after selection settles.
                BeginInvoke(new Action(TryBeginEditForCurrentCell));
            }
            catch { }
        }

        /// <summary>
        /// Opens the editor on the current cell. It runs posted, so every condition is checked
        /// again in case the state changed after it was queued. BeginEdit(true) selects the
        /// existing text.
        /// </summary>
        private void TryBeginEditForCurrentCell()
        {
            var g = ContinueMovingDataGridView;

            if (_vm.Running || g.ReadOnly || !g.Enabled)
            {
                return;
            }

            if (g.IsCurrentCellInEditMode)
            {
                return;
            }

            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                return;
            }

            var cur = g.CurrentCell;
            if (cur == null || cur.ReadOnly)
            {
                return;
            }

            // Safety net: never start edit on the No. column.
            if (cur.ColumnIndex == (int)ProgCol.No)
            {
                return;
            }

            // Safety net: Finish is a toggle button.
            if (cur.ColumnIndex == (int)ProgCol.Finish)
            {
                return;
            }

            try
            {
                // Mono creates the binding context lazily inside the first combo edit and ends
                // that edit with an empty value (wiping the line's mode); creating it first keeps it.
                _ = g.BindingContext;
                g.BeginEdit(true);
            }
            catch { }
        }


        /// <summary>
        /// Sends user edits in Mode, Position and Speed to the view model, then refreshes that row.
        /// No is read-only, and Finish changes arrive through CellContentClick, so both fall
        /// through here.
        /// </summary>
        private void ContinueMovingDataGridView_CellValueChanged(object? sender, DataGridViewCellEventArgs e)
        {
            if (_gridLoading)
            {
                return;
            }

            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            try
            {
                var row = e.RowIndex;
                var col = e.ColumnIndex;

                var value = ContinueMovingDataGridView.Rows[row].Cells[col].Value?.ToString() ?? "";

                if (col == (int)ProgCol.Mode)
                {
                    // The Mode text is parsed into the view model's mode value. The refresh then
                    // makes Position and Speed editable or locked to match.
                    _vm.SetLineMode(row, ProgramTokens.ParseMode(value));
                    RefreshRow(row, restyleSpeed: true);
                    return;
                }

                if (col == (int)ProgCol.Position_Command)
                {
                    _vm.SetLinePositionOrCommand(row, value);
                    RefreshRow(row, restyleSpeed: true);
                    return;
                }

                if (col == (int)ProgCol.Speed)
                {
                    _vm.SetLineSpeed(row, value);
                    RefreshRow(row, restyleSpeed: true);
                    return;
                }

            }
            catch { }
        }

        /// <summary>
        /// Reapplies the row rule and repaints the row. When asked, it also queues one full speed
        /// restyle through the coalescing RequestApplySpeedCellStyle.
        /// </summary>
        private void RefreshRow(int row, bool restyleSpeed)
        {
            ApplyRowRule(row);
            ContinueMovingDataGridView.InvalidateRow(row);

            if (restyleSpeed)
            {
                RequestApplySpeedCellStyle();
            }
        }

        /// <summary>
        /// A click on a Finish cell flips the line's finish condition in the view model, then
        /// writes the formatted result back into the cell. That write raises CellValueChanged,
        /// which has no Finish branch.
        /// </summary>
        private void ContinueMovingDataGridView_CellContentClick(object? sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != (int)ProgCol.Finish)
            {
                return;
            }

            try
            {
                _vm.ToggleLineFinish(e.RowIndex);

                var line = _vm.GetLine(e.RowIndex);
                ContinueMovingDataGridView.Rows[e.RowIndex].Cells[(int)ProgCol.Finish].Value =
                    ProgramTokens.FormatFinish(line.Finish);
                ApplyRowRule(e.RowIndex);
            }
            catch { }

            // The click may leave the No column as current, so focus is moved to Mode again.
            EnsureFocusNotOnNoColumn();
        }

        /// <summary>
        /// Grid shortcuts: Ctrl+C, Ctrl+V and Ctrl+Delete use the internal copy buffers, plain
        /// Delete or Backspace over several rows clears their modes, and Tab is only marked handled
        /// here because KeyPress does the move.
        /// </summary>
        private void ContinueMovingDataGridView_KeyDown(object? sender, KeyEventArgs e)
        {
            try
            {
                if ((ModifierKeys & Keys.Control) == Keys.Control && e.KeyCode == Keys.C)
                {
                    CopySelectedCells();
                    e.Handled = true;
                    return;
                }

                if ((ModifierKeys & Keys.Control) == Keys.Control && e.KeyCode == Keys.V)
                {
                    PasteSelectedCells();
                    e.Handled = true;
                    return;
                }

                if ((ModifierKeys & Keys.Control) == Keys.Control && e.KeyCode == Keys.Delete)
                {
                    DeleteSelectedCells();
                    e.Handled = true;
                    return;
                }

                // Only a selection spanning two or more rows is cleared. A single-row Delete falls
                // through to the grid's default handling.
                if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
                {
                    if ((ModifierKeys & (Keys.Control | Keys.Alt | Keys.Shift)) == 0)
                    {
                        if (TryClearSelectedRows())
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }

                if (e.KeyCode == Keys.Tab)
                {
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Handles Tab moves. From Finish it goes to Mode on the next row, clamped to the last row,
        /// so Tab on row 19 of 20 stays on row 19. From any other column a Right arrow is sent.
        /// </summary>
        private void ContinueMovingDataGridView_KeyPress(object? sender, KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar != '\t')
                {
                    return;
                }

                var cur = ContinueMovingDataGridView.CurrentCellAddress;

                // Tab should go: Mode -> Position/Command -> Speed.
                // Finish is a toggle button, so Tab on Finish goes to Mode of the next row.
                if (cur.X == (int)ProgCol.Finish)
                {
                    ContinueMovingDataGridView.CurrentCell =
                        ContinueMovingDataGridView[(int)ProgCol.Mode, Math.Min(cur.Y + 1, ContinueMovingDataGridView.Rows.Count - 1)];
                }
                else
                {
                    System.Windows.Forms.SendKeys.Send("{RIGHT}");
                }

                e.Handled = true;
            }
            catch { }
        }

        /// <summary>
        /// Refills all three buffers from the selected Mode, Position and Speed cells, in
        /// SelectedCells enumeration order. No and Finish cells are skipped, and copying an empty
        /// selection leaves the buffers empty.
        /// </summary>
        private void CopySelectedCells()
        {
            _copyMode.Clear();
            _copyPos.Clear();
            _copySpeed.Clear();

            foreach (DataGridViewCell cell in ContinueMovingDataGridView.SelectedCells)
            {
                if (cell.RowIndex < 0)
                {
                    continue;
                }

                if (cell.ColumnIndex == (int)ProgCol.Mode)
                {
                    _copyMode.Add(cell.Value?.ToString() ?? "");
                    continue;
                }

                if (cell.ColumnIndex == (int)ProgCol.Position_Command)
                {
                    _copyPos.Add(cell.Value?.ToString() ?? "");
                    continue;
                }

                if (cell.ColumnIndex == (int)ProgCol.Speed)
                {
                    _copySpeed.Add(cell.Value?.ToString() ?? "");
                    continue;
                }

            }
        }

        /// <summary>
        /// Writes buffered values into the selected cells column by column, each with its own
        /// counter. With 2 copied Modes and 3 selected Mode cells, the first two get values and the
        /// third is unchanged. Each write reaches the view model through CellValueChanged.
        /// </summary>
        private void PasteSelectedCells()
        {
            var iPasteMode = 0;
            var iPastePos = 0;
            var iPasteSpeed = 0;

            foreach (DataGridViewCell cell in ContinueMovingDataGridView.SelectedCells)
            {
                if (cell.RowIndex < 0)
                {
                    continue;
                }

                if (cell.ColumnIndex == (int)ProgCol.Mode)
                {
                    if (iPasteMode < _copyMode.Count)
                    {
                        cell.Value = _copyMode[iPasteMode];
                        iPasteMode++;
                    }

                    continue;
                }

                if (cell.ColumnIndex == (int)ProgCol.Position_Command)
                {
                    if (iPastePos < _copyPos.Count)
                    {
                        cell.Value = _copyPos[iPastePos];
                        iPastePos++;
                    }

                    continue;
                }

                if (cell.ColumnIndex == (int)ProgCol.Speed)
                {
                    if (iPasteSpeed < _copySpeed.Count)
                    {
                        cell.Value = _copySpeed[iPasteSpeed];
                        iPasteSpeed++;
                    }

                    continue;
                }

            }

            RequestApplySpeedCellStyle();
        }

        /// <summary>
        /// Writes an empty string into every selected Mode, Position and Speed cell. These changes
        /// are passed to the view model by CellValueChanged.
        /// </summary>
        private void DeleteSelectedCells()
        {
            foreach (DataGridViewCell cell in ContinueMovingDataGridView.SelectedCells)
            {
                if (cell.RowIndex >= 0 && cell.ColumnIndex >= 0
                    && cell.ColumnIndex != (int)ProgCol.No && cell.ColumnIndex != (int)ProgCol.Finish)
                {
                    cell.Value = "";
                }
            }
        }

        /// <summary>
        /// Returns true only when it handled the key. It sets the mode of every distinct selected
        /// row to None in the view model. The grid cells are not written here; they change when
        /// ApplyVmToUi sees a new ProgramRevision.
        /// </summary>
        private bool TryClearSelectedRows()
        {
            if (ContinueMovingDataGridView.ReadOnly)
            {
                return false;
            }

            if (ContinueMovingDataGridView.IsCurrentCellInEditMode)
            {
                return false;
            }

            // Several selected cells can share a row, so rows are collected in a set and each is
            // cleared once.
            var rows = new HashSet<int>();
            foreach (DataGridViewCell cell in ContinueMovingDataGridView.SelectedCells)
            {
                if (cell.RowIndex >= 0)
                {
                    rows.Add(cell.RowIndex);
                }
            }

            if (rows.Count <= 1)
            {
                return false;
            }

            foreach (var r in rows)
            {
                _vm.SetLineMode(r, ProgramLineMode.None);
            }

            return true;
        }


        /// <summary>
        /// Applies the base theme, then paints the Finish column with equal normal and selected
        /// colours so a selected Finish cell keeps its look. Explicit row colours are cleared, then
        /// the grid text pass and the view-model refresh set them again.
        /// </summary>
        public override void ApplyThemeCore(UiThemePalette p)
        {
            base.ApplyThemeCore(p);

            try
            {
                if (ContinueMovingDataGridView != null)
                {
                    // Multi-select is forced on because copy, paste, row clearing and Shift range
                    // selection all work on SelectedCells.
                    ContinueMovingDataGridView.MultiSelect = true;

                    Finish.DefaultCellStyle.BackColor = p.ProgramFinish_FinishBack;
                    Finish.DefaultCellStyle.SelectionBackColor = p.ProgramFinish_FinishBack;
                    Finish.DefaultCellStyle.ForeColor = p.ProgramFinish_Fore;
                    Finish.DefaultCellStyle.SelectionForeColor = p.ProgramFinish_Fore;

                    ResetGridExplicitThemeColors();
                }

                RefreshGridUiText();
                ApplyVmToUi();
            }
            catch { }
        }

        /// <summary>
        /// Theme-safe grid clear: Empty = inherit DataGridView palette, not SystemColors.Window/Control/WindowText.
        /// </summary>
        private void ResetGridExplicitThemeColors()
        {
            var g = ContinueMovingDataGridView;
            if (g == null)
            {
                return;
            }

            // Clears the colours on every row. RefreshGridUiText runs afterwards in
            // ApplyThemeCore, and its ApplyRowRule calls set row colours again from the new
            // palette.
            foreach (DataGridViewRow r in g.Rows)
            {
                r.DefaultCellStyle.BackColor = Color.Empty;
                r.DefaultCellStyle.ForeColor = Color.Empty;
                r.DefaultCellStyle.SelectionBackColor = Color.Empty;
                r.DefaultCellStyle.SelectionForeColor = Color.Empty;

                foreach (DataGridViewCell c in r.Cells)
                {
                    c.Style.BackColor = Color.Empty;
                    c.Style.ForeColor = Color.Empty;
                    c.Style.SelectionBackColor = Color.Empty;
                    c.Style.SelectionForeColor = Color.Empty;
                }
            }
        }

        /// <summary>
        /// Queues one ApplySpeedCellStyle call. The flag is cleared before styling runs, so a
        /// request made during styling queues a fresh pass. If BeginInvoke throws, for example
        /// before the handle exists, the flag is cleared so later requests are not blocked.
        /// </summary>
        private void RequestApplySpeedCellStyle()
        {
            if (_speedStyleQueued)
            {
                return;
            }

            _speedStyleQueued = true;
            try
            {
                BeginInvoke(new Action(() =>
                {
                    _speedStyleQueued = false;
                    ApplySpeedCellStyle();
                }));
            }
            catch
            {
                _speedStyleQueued = false;
            }
        }

        /// <summary>
        /// Percent selects the percent tooltip; any other unit selects the rpm tooltip.
        /// </summary>
        private string GetSpeedUnitTip() =>
            _vm.SpeedUnit == ProgramSpeedUnit.Percent ? Tip_Speed_Percent : Tip_Speed_Rpm;

        /// <summary>
        /// Restyles the Speed cell of every visible row from the Mode text currently in the grid.
        /// It uses the row foreground that ApplyRowRule last set, so it must run after the rows
        /// have their rule applied.
        /// </summary>
        private void ApplySpeedCellStyle()
        {
            try
            {
                var g = ContinueMovingDataGridView;
                if (g == null)
                {
                    return;
                }

                var unitTip = GetSpeedUnitTip();
                var visibleLines = VisibleLineLimit;

                for (var row = 0; row < visibleLines; row++)
                {
                    var r = g.Rows[row];

                    var mode = (r.Cells[(int)ProgCol.Mode].Value?.ToString() ?? "").Trim().ToUpperInvariant();
                    StyleSpeedCell(r.Cells[(int)ProgCol.Speed], mode, r.DefaultCellStyle.ForeColor, unitTip);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shift+click on a row posts a whole-row range selection. A plain left click in the No
        /// column arms a row drag; any other click disarms it. Nothing happens while running or
        /// read-only.
        /// </summary>
        private void ContinueMovingDataGridView_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            if (_vm.Running)
            {
                return;
            }

            if (ContinueMovingDataGridView.ReadOnly)
            {
                return;
            }

            var hit = ContinueMovingDataGridView.HitTest(e.X, e.Y);

            if ((ModifierKeys & Keys.Shift) == Keys.Shift && hit.RowIndex >= 0)
            {
                // Shift+click (anywhere in a row): range-select whole rows all columns similar to Excel
                var anchorRow = ContinueMovingDataGridView.CurrentCell?.RowIndex ?? hit.RowIndex;
                var targetRow = hit.RowIndex;
                _dragFromRowIndex = -1;

                // Posted, so the row selection is applied after the current mouse-down processing
                // has finished.
                BeginInvoke(new Action(() => SelectRowRangeAllColumns(anchorRow, targetRow)));
                return;
            }


            if (hit.RowIndex < 0 || hit.ColumnIndex != (int)ProgCol.No)
            {
                _dragFromRowIndex = -1;
                return;
            }

            _dragFromRowIndex = hit.RowIndex;

            // The dead zone uses the system drag size, centred on the click. With a 4×4 size and a
            // click at (10, 50), the box spans (8, 48) to (12, 52).
            var sz = SystemInformation.DragSize;
            _dragBoxFromMouseDown = new Rectangle(
                new Point(e.X - (sz.Width / 2), e.Y - (sz.Height / 2)),
                sz);
        }

        /// <summary>
        /// Selects every cell in rows anchor..target, in either order and clamped to the grid.
        /// Anchor 7 and target 3 select rows 3 to 7 across all columns. Any open edit is ended
        /// first so its value is committed.
        /// </summary>
        private void SelectRowRangeAllColumns(int anchor, int target)
        {
            var g = ContinueMovingDataGridView;
            if (g.IsDisposed)
            {
                return;
            }

            var rowCount = g.Rows.Count;
            var colCount = g.ColumnCount;
            if (rowCount <= 0 || colCount <= 0)
            {
                return;
            }

            var r0 = Math.Max(0, Math.Min(anchor, target));
            var r1 = Math.Min(rowCount - 1, Math.Max(anchor, target));
            if (r0 > r1)
            {
                return;
            }

            try
            {
                g.EndEdit();
            }
            catch { }

            g.ClearSelection();

            for (var r = r0; r <= r1; r++)
            {
                for (var c = 0; c < colCount; c++)
                {
                    g.Rows[r].Cells[c].Selected = true;
                }
            }

            // Intentionally DO NOT change CurrentCell here:
            // In this WinForms grid, this path must not be treated as “selection anchor”.
        }






        /// <summary>
        /// Starts a drag once the left button moves out of the dead zone from an armed No-column
        /// row. The payload is the row index as an int. _dragFromRowIndex is cleared in finally, so
        /// each mouse-down allows one drag.
        /// </summary>
        private void ContinueMovingDataGridView_MouseMove(object? sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != MouseButtons.Left)
            {
                return;
            }

            if (_dragFromRowIndex < 0)
            {
                return;
            }

            if (_dragBoxFromMouseDown.Contains(e.Location))
            {
                return;
            }

            // Our drag starts on the first (No.) column. If a click just put a cell into edit
            // mode, an active edit control would swallow the drag before it ever becomes a
            // drag-drop. End the edit first so the gesture isn't lost.
            try
            {
                ContinueMovingDataGridView.EndEdit();
            }
            catch { }

            try
            {
                // DoDragDrop returns only when the drag ends, after DragDrop has run or the drag
                // was cancelled.
                ContinueMovingDataGridView.DoDragDrop(_dragFromRowIndex, DragDropEffects.Move);
            }
            catch
            {
                // Safe ignore
            }
            finally
            {
                _dragFromRowIndex = -1;
            }
        }

        /// <summary>
        /// Shows the Move cursor only for an int payload and only while the grid is editable and no
        /// run is active.
        /// </summary>
        private void ContinueMovingDataGridView_DragOver(object? sender, DragEventArgs e)
        {
            if (e.Data == null || !e.Data.GetDataPresent(typeof(int)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (_vm.Running)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (ContinueMovingDataGridView.ReadOnly)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Moves the dragged program line to the row under the drop point. A drop on no row becomes
        /// the last row, then the target is clamped to the visible rows; a drop in empty space
        /// below 20 rows moves the line to row 19. Dropping on the source row does nothing.
        /// </summary>
        private void ContinueMovingDataGridView_DragDrop(object? sender, DragEventArgs e)
        {
            if (e.Data == null || !e.Data.GetDataPresent(typeof(int)))
            {
                return;
            }

            if (_vm.Running)
            {
                return;
            }

            if (ContinueMovingDataGridView.ReadOnly)
            {
                return;
            }

            // GetDataPresent above confirmed an int, so the cast is expected to succeed.
            var fromRow = (int)e.Data.GetData(typeof(int))!;

            // Drop coordinates arrive in screen space and are converted to grid client space
            // before the hit test.
            var p = ContinueMovingDataGridView.PointToClient(new Point(e.X, e.Y));
            var hit = ContinueMovingDataGridView.HitTest(p.X, p.Y);

            var toRow = hit.RowIndex;
            if (toRow < 0)
            {
                toRow = ContinueMovingDataGridView.Rows.Count - 1;
            }

            // Only the first VisibleLineLimit rows are user-visible/editable history.
            // Dropping into blank buffer rows should be ignored.
            var lastVisibleRow = VisibleLineLimit - 1;
            if (lastVisibleRow < 0)
            {
                return;
            }

            // Ignore drops from/to the hidden buffer area entirely.
            if (fromRow < 0 || fromRow > lastVisibleRow)
            {
                return;
            }
            // If user dropped into empty space below the last visible row,
            // clamp to the last visible row only. Do NOT allow writing into hidden rows.
            toRow = Math.Clamp(toRow, 0, lastVisibleRow);

            if (toRow == fromRow)
            {
                return;
            }

            // Only the view model's line order changes here. The selection then moves to Mode on
            // the target row and selects that row.
            _vm.MoveLine(fromRow, toRow);

            try
            {
                ContinueMovingDataGridView.ClearSelection();
                ContinueMovingDataGridView.CurrentCell = ContinueMovingDataGridView[(int)ProgCol.Mode, toRow];
                ContinueMovingDataGridView.Rows[toRow].Selected = true;
            }
            catch { }
        }

        /// <summary>
        /// Shows the move cursor over the No column while dragging rows is allowed. CellMouseLeave
        /// and MouseLeave restore the default cursor.
        /// </summary>
        private void ContinueMovingDataGridView_CellMouseEnter(object? sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            if (e.ColumnIndex != (int)ProgCol.No)
            {
                return;
            }

            if (_vm.Running)
            {
                return;
            }

            if (ContinueMovingDataGridView.ReadOnly)
            {
                return;
            }

            ContinueMovingDataGridView.Cursor = Cursors.SizeAll;
        }

        private void ContinueMovingDataGridView_CellMouseLeave(object? sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == (int)ProgCol.No)
            {
                ContinueMovingDataGridView.Cursor = Cursors.Default;
            }
        }

        private void ContinueMovingDataGridView_MouseLeave(object? sender, EventArgs e)
        {
            ContinueMovingDataGridView.Cursor = Cursors.Default;
        }

        // Monitor-row style tooltips
        private string Tip_Mode_A => UiText.Program_Tip_Mode_A;
        private string Tip_Mode_I => UiText.Program_Tip_Mode_I;
        private string Tip_Mode_Raw => UiText.Program_Tip_Mode_Raw;

        private string Tip_PosAbs => UiText.Program_Tip_PosAbsPosition;
        private string Tip_PosPulse => UiText.Program_Tip_PosPulse;
        private string Tip_PosCommand => UiText.Program_Tip_PosCommand;

        private string Tip_Speed_Percent => UiText.Program_Tip_Speed_Percent;
        private string Tip_Speed_Rpm => UiText.Program_Tip_Speed_Rpm;

        private string Tip_NoDragDrop => UiText.Program_Tip_No_DragDrop;

        private string Tip_Finish_Inpos => UiText.Program_Tip_Finish_Inpos;
        private string Tip_Finish_Time => UiText.Program_Tip_Finish_Time;

        /// <summary>
        /// Finish column is a toggle button: display localized text instead of the raw token.
        /// Logical tokens stay ProgramTokens.FinishTime / ProgramTokens.FinishInpos.
        /// </summary>
        private static string FinishTokenToDisplay(string? token)
        {
            var t = (token ?? "").Trim();

            // compare is case-insensitive
            if (string.Equals(t, ProgramTokens.FinishTime, StringComparison.OrdinalIgnoreCase))
            {
                return UiText.Program_Finish_Time;
            }

            if (string.Equals(t, ProgramTokens.FinishInpos, StringComparison.OrdinalIgnoreCase))
            {
                return UiText.Program_Finish_Inpos;
            }

            // Keep other tokens as-is
            return t;
        }


        /// <summary>
        /// Applies localised labels and column headers, then refits the command button fonts for
        /// the new text. It finishes with the grid text pass and a full refresh from the view
        /// model.
        /// </summary>
        protected override void ApplyUiTextCore()
        {
            Text = AppText.Dialog_Title_Program;

            MovingNumberLabel.Text = UiText.Program_Label_StepRange;
            MoveNumberLabel.Text = UiText.Program_Label_RangeSeparator;

            ReplayLabel.Text = UiText.Program_Label_Repetitions;
            ReplayCheckBox.Text = UiText.Program_Check_InfiniteRepeat;
            ReplayUnitLabel.Text = UiText.Program_Unit_Repetition;

            IntervalLabel.Text = UiText.Program_Label_Interval;
            IntervalUnitLabel.Text = UiText.Program_Unit_Milliseconds;

            InpositionLabel.Text = UiText.Program_Label_InpositionTolerance;

            SpeedUnitLabel.Text = UiText.Program_Label_VelocityUnit;

            InstructionServoLabel.Text = UiText.Program_Instruction_Servo;
            InstructionCounterClearLabel.Text = UiText.Program_Instruction_Count;
            InstructionAlarmResetLabel.Text = UiText.Program_Instruction_Alarm;

            InpositionChecker.Text = UiText.Program_Indicator_Inpos;
            AlarmChecker.Text = UiText.Program_Indicator_Alarm;

            if (ContinueMovingDataGridView != null)
            {
                // Headers (No. / Mode / Position / Velocity / Fin.)
                No.HeaderText = UiText.Common_NoDot;
                Mode.HeaderText = UiText.Program_Grid_Header_Mode;
                Position.HeaderText = UiText.Program_Grid_Header_PositionCommand;
                Speed.HeaderText = UiText.Program_Grid_Header_Velocity;
                Finish.HeaderText = UiText.Program_Grid_Header_Finish;
            }

            RefreshDriverCommandButtonFonts();
            RefreshGridUiText();
            ApplyVmToUi();
        }


        /// <summary>
        /// Custom drawing for the program grid. Finish cells are drawn as coloured labels showing
        /// localised text, and empty Position cells show a mode-specific hint. Every other cell,
        /// including header cells, uses default painting.
        /// </summary>
        private void ContinueMovingDataGridView_CellPainting(object? sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }

            var g = e.Graphics;
            if (g == null)
            {
                return;
            }

            // e.CellStyle is never null; explicit cell font wins, else grid default font, else user control font.
            var font = e.CellStyle?.Font
                       ?? ContinueMovingDataGridView.Font
                       ?? this.Font
                       ?? new Font("Yu Gothic UI", 10f, FontStyle.Regular, GraphicsUnit.Point);

            // 1) Finish toggle button
            if (e.ColumnIndex == (int)ProgCol.Finish)
            {
                var token = e.Value?.ToString() ?? "";
                var back = GetFinishBack(token);
                var fore = GetFinishFore(token);

                var display = FinishTokenToDisplay(token);

                // Fills the whole cell first, paints only the border, then draws the centred text,
                // replacing the default button look. The time token and all other tokens get
                // different colour pairs.
                using (var br = new SolidBrush(back))
                {
                    g.FillRectangle(br, e.CellBounds);
                }

                e.Paint(e.CellBounds, DataGridViewPaintParts.Border);

                TextRenderer.DrawText(
                    g,
                    display,
                    font,
                    e.CellBounds,
                    fore,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

                e.Handled = true;
                return;
            }

            // 2) Goal (Position/Command) placeholder text when empty
            if (e.ColumnIndex == (int)ProgCol.Position_Command)
            {
                // If the control is in edit mode, leave it alone.
                if (ContinueMovingDataGridView.IsCurrentCellInEditMode &&
                    ContinueMovingDataGridView.CurrentCellAddress.X == e.ColumnIndex &&
                    ContinueMovingDataGridView.CurrentCellAddress.Y == e.RowIndex)
                {
                    // A cell being edited shows its editing control, so it is left to default
                    // painting.
                    return;
                }

                // IMPORTANT: only draw placeholder when BOTH:
                // A) goal text is empty AND
                // B) mode is valid (A/I/#)
                // Otherwise, never draw placeholder (row will look unselected).
                if (!string.IsNullOrWhiteSpace(e.Value?.ToString() ?? ""))
                {
                    return;
                }

                var modeToken =
                    ContinueMovingDataGridView.Rows[e.RowIndex].Cells[(int)ProgCol.Mode].Value?.ToString() ?? "";
                modeToken = modeToken.Trim().ToUpperInvariant();

                var placeholder = modeToken switch
                {
                    "A" => UiText.Program_Placeholder_AbsPosition,
                    "I" => UiText.Program_Placeholder_RelPosition,
                    "#" => UiText.Program_Placeholder_Command,
                    _ => ""
                };

                // Rows with a blank or unknown mode get no hint and paint normally.
                if (placeholder.Length == 0)
                {
                    return;
                }

                // Paint cell normally then draw placeholder
                e.Paint(e.CellBounds, DataGridViewPaintParts.All);

                var r = e.CellBounds;
                r.Inflate(-4, 0);

                TextRenderer.DrawText(
                    g,
                    placeholder,
                    font,
                    r,
                    Pal.Disabled_Fore,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

                e.Handled = true;
                return;
            }
        }

        // ---------------------------------------------------------------------
        // Binder helpers: each write is guarded by a value check so a rapid
        // UiStateChanged cadence never invalidates a control needlessly.
        // ---------------------------------------------------------------------

        private static void SetEnabled(bool enabled, params Control[] controls)
        {
            foreach (var control in controls)
            {
                if (control != null && control.Enabled != enabled)
                {
                    control.Enabled = enabled;
                }
            }
        }

        private static void SetReadOnly(DataGridView grid, bool readOnly)
        {
            if (grid.ReadOnly != readOnly)
            {
                grid.ReadOnly = readOnly;
            }
        }

        /// <summary>
        /// Null becomes an empty string, so a null value never forces a text write onto an already
        /// empty control.
        /// </summary>
        private static void SyncControlText(Control control, string? value)
        {
            var normalized = value ?? "";
            if (control.Text != normalized)
            {
                control.Text = normalized;
            }
        }

        private static void SyncTextBox(TextBox box, string? value)
        {
            var normalized = value ?? "";
            if (box.Text != normalized)
            {
                box.Text = normalized;
            }
        }

        /// <summary>
        /// Writing Checked raises CheckedChanged, which sends the value back to the view model. The
        /// guard limits that to real changes.
        /// </summary>
        private static void SetChecked(CheckBox box, bool value)
        {
            if (box.Checked != value)
            {
                box.Checked = value;
            }
        }

        /// <summary>
        /// Checking one radio button unchecks the other in the same panel, so the second SetChecked
        /// call in ApplyVmToUi usually finds nothing to change.
        /// </summary>
        private static void SetChecked(RadioButton box, bool value)
        {
            if (box.Checked != value)
            {
                box.Checked = value;
            }
        }

        private static void SetBackColor(Control control, Color value)
        {
            if (control.BackColor != value)
            {
                control.BackColor = value;
            }
        }

        private static void SetForeColor(Control control, Color value)
        {
            if (control.ForeColor != value)
            {
                control.ForeColor = value;
            }
        }

        // ---------------------------------------------------------------------
        // FocusWarning thunks.
        // ---------------------------------------------------------------------

        // Called by MainForm immediately before re-showing this dock after clicking a launcher.
        public void ArmExplicitOpenSuppress() { try { FocusWarning.ArmExplicitOpenSuppress(); } catch { } }   // forward the open-time suppress to the shared helper

        // Called by MainForm right after it explicitly re-shows this dock.
        // Shows the "HighSpeed operations are ignored..." banner immediately (otherwise only
        // on a High Speed transition, e.g. an Enabled change, which a plain re-show never fires).
        public void NotifyOpenedByExplicitRequest()
        {
            try { FocusWarning.ShowOnExplicitOpen(_vm.HighSpeedActive, this); } catch { }   // show the banner now instead of waiting for a later High Speed edge
        }

        /// <summary>
        /// Driver instruction button single-line fitting for ON/OFF, CLR and RST, starting from nominal 18pt bold.
        /// </summary>
        private void RefreshDriverCommandButtonFonts()
        {
            // The font fields are passed by ref so the helper can replace them. The Disposed
            // handler releases whichever instances remain.
            DockChildBase.ApplyBestFitButtonFont(
                ServoButton,
                ref _servoCmdFont,
                maxPt: 18f,
                style: FontStyle.Bold,
                UiText.Common_On,
                UiText.Common_Off,
                ServoButton?.Text);


            DockChildBase.ApplyBestFitButtonFont(
                CounterClearButton,
                ref _counterCmdFont,
                maxPt: 18f,
                style: FontStyle.Bold,
                "CLR",
                CounterClearButton?.Text);

            DockChildBase.ApplyBestFitButtonFont(
                AlarmResetButton,
                ref _alarmCmdFont,
                maxPt: 18f,
                style: FontStyle.Bold,
                "RST",
                AlarmResetButton?.Text);
        }

        // Refresh the cached unit tips + Velocity-cell tooltips + Finish cells after a language flip,
        // without wiping continue-move rows.
        private void RefreshGridUiText()
        {
            try
            {
                var grid = ContinueMovingDataGridView;
                if (grid == null)
                {
                    return;
                }

                var visibleLines = VisibleLineLimit;
                for (var row = 0; row < visibleLines; row++)
                {
                    ApplyRowRule(row);
                }

                // Each Program row carries its own unit-dependent speed tip, so the per-row pass above
                // already refreshes them. Reset the speed-style watermarks so the next refresh restyles.
                _lastStyleRevision = -1;
                _lastStyleUnit = (ProgramSpeedUnit)(-1);
                ApplySpeedCellStyle();


                // Repaints the grid because CellPainting reads the localised Finish text and the
                // placeholders at draw time.
                grid.Invalidate();
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Safety net: if Dispose ever somehow runs off the UI thread, marshal it onto
                // the UI thread instead of disposing off-thread (which confused WinForms).
                if (!IsInDesignMode && IsHandleCreated && this.InvokeRequired)
                {
                    try { this.BeginInvoke(new Action(() => { try { components?.Dispose(); base.Dispose(true); } catch { } })); } catch { }
                    return;
                }
                // Disposes the designer container before the base class disposes the view and its
                // controls.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Container for designer components, created in InitializeComponent and disposed in
        /// Dispose.
        /// </summary>
        private System.ComponentModel.IContainer? components;
        private Panel pnlHeader;
        private Label lblConn;
        private TableLayoutPanel MainLayout;
        private TableLayoutPanel LeftLayout;
        private FlowLayoutPanel LineButtonsPanel;
        private TableLayoutPanel RightLayout;
        private TableLayoutPanel SettingsTable;
        private TableLayoutPanel RangePanel;
        private FlowLayoutPanel SpeedUnitPanel;
        private TableLayoutPanel RunPanel;
        private TableLayoutPanel IndicatorsPanel;
        private TableLayoutPanel DriverStatusHost;
        private Label ReplayUnitLabel;
        private Label NowContinueLabel;
        private Label NowStepLabel;
        private Button ContinueMoveStartButton;
        private Label MovingNumberLabel;
        private TextBox IntervalTextBox;
        private Label IntervalUnitLabel;
        private Label IntervalLabel;
        private CheckBox ReplayCheckBox;
        private TextBox ReplayTextBox;
        private Label ReplayLabel;
        private TextBox EndNumberTextBox;
        private TextBox StartNumberTextBox;
        private Label MoveNumberLabel;
        private DataGridView ContinueMovingDataGridView;
        private Button btnRemoveLines;
        private Button btnAddLines;
        private TextBox InpositionTextBox;
        private Label InpositionLabel;
        private TableLayoutPanel DriverStatusTableLayoutPanel;
        private Label InstructionAlarmResetLabel;
        private Button CounterClearButton;
        private Label InstructionServoLabel;
        private Button ServoButton;
        private Label InstructionCounterClearLabel;
        private Button AlarmResetButton;
        private Label AlarmChecker;
        private Label InpositionChecker;
        private Label SpeedUnitLabel;
        private RadioButton SpeedUnitRadioButtonA;
        private RadioButton SpeedUnitRadioButtonB;
        /// <summary>
        /// Grid columns. They are added in ProgCol order, and Finish is a button column whose
        /// clicks arrive through CellContentClick.
        /// </summary>
        private DataGridViewTextBoxColumn No;
        private DataGridViewComboBoxColumn Mode;
        private DataGridViewTextBoxColumn Position;
        private DataGridViewTextBoxColumn Speed;
        private DataGridViewButtonColumn Finish;

        /// <summary>
        /// Builds the control tree: a header bar with the connection label; the step grid with
        /// remove and add buttons on the left; and on the right the settings table, the run button
        /// with its counters, the two lamps and the servo, counter-clear and alarm-reset command
        /// buttons.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();
            pnlHeader = new Panel();
            lblConn = new Label();
            MainLayout = new TableLayoutPanel();
            LeftLayout = new TableLayoutPanel();
            ContinueMovingDataGridView = new DataGridView();
            No = new DataGridViewTextBoxColumn();
            Mode = new DataGridViewComboBoxColumn();
            Position = new DataGridViewTextBoxColumn();
            Speed = new DataGridViewTextBoxColumn();
            Finish = new DataGridViewButtonColumn();
            LineButtonsPanel = new FlowLayoutPanel();
            btnRemoveLines = new Button();
            btnAddLines = new Button();
            RightLayout = new TableLayoutPanel();
            SettingsTable = new TableLayoutPanel();
            MovingNumberLabel = new Label();
            RangePanel = new TableLayoutPanel();
            StartNumberTextBox = new TextBox();
            MoveNumberLabel = new Label();
            EndNumberTextBox = new TextBox();
            ReplayLabel = new Label();
            ReplayTextBox = new TextBox();
            ReplayUnitLabel = new Label();
            ReplayCheckBox = new CheckBox();
            IntervalLabel = new Label();
            IntervalTextBox = new TextBox();
            IntervalUnitLabel = new Label();
            InpositionLabel = new Label();
            InpositionTextBox = new TextBox();
            SpeedUnitLabel = new Label();
            SpeedUnitPanel = new FlowLayoutPanel();
            SpeedUnitRadioButtonB = new RadioButton();
            SpeedUnitRadioButtonA = new RadioButton();
            RunPanel = new TableLayoutPanel();
            ContinueMoveStartButton = new Button();
            NowStepLabel = new Label();
            NowContinueLabel = new Label();
            IndicatorsPanel = new TableLayoutPanel();
            InpositionChecker = new Label();
            AlarmChecker = new Label();
            DriverStatusHost = new TableLayoutPanel();
            DriverStatusTableLayoutPanel = new TableLayoutPanel();
            InstructionServoLabel = new Label();
            InstructionCounterClearLabel = new Label();
            InstructionAlarmResetLabel = new Label();
            ServoButton = new Button();
            CounterClearButton = new Button();
            AlarmResetButton = new Button();
            pnlHeader.SuspendLayout();
            MainLayout.SuspendLayout();
            LeftLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)ContinueMovingDataGridView).BeginInit();
            LineButtonsPanel.SuspendLayout();
            RightLayout.SuspendLayout();
            SettingsTable.SuspendLayout();
            RangePanel.SuspendLayout();
            SpeedUnitPanel.SuspendLayout();
            RunPanel.SuspendLayout();
            IndicatorsPanel.SuspendLayout();
            DriverStatusHost.SuspendLayout();
            DriverStatusTableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // pnlHeader
            // 
            pnlHeader.BackColor = Color.FromArgb(247, 250, 252);
            pnlHeader.Controls.Add(lblConn);
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.ForeColor = Color.FromArgb(32, 32, 32);
            pnlHeader.Location = new Point(0, 0);
            pnlHeader.Margin = new Padding(0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new Size(800, 28);
            pnlHeader.TabIndex = 200;
            pnlHeader.Tag = "bar:header";
            // 
            // lblConn
            // 
            lblConn.AutoEllipsis = true;
            lblConn.BackColor = Color.Transparent;
            lblConn.Dock = DockStyle.Fill;
            lblConn.ForeColor = Color.FromArgb(32, 32, 32);
            lblConn.Location = new Point(0, 0);
            lblConn.Margin = new Padding(0);
            lblConn.Name = "lblConn";
            lblConn.Padding = new Padding(7, 0, 7, 0);
            lblConn.Size = new Size(800, 28);
            lblConn.TabIndex = 0;
            lblConn.Tag = "bar:header role:conn";
            lblConn.Text = "- / -";
            lblConn.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // MainLayout
            // 
            MainLayout.ColumnCount = 2;
            MainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 56.57F));
            MainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 43.43F));
            MainLayout.Controls.Add(LeftLayout, 0, 0);
            MainLayout.Controls.Add(RightLayout, 1, 0);
            MainLayout.Dock = DockStyle.Fill;
            MainLayout.Location = new Point(0, 28);
            MainLayout.Margin = new Padding(0);
            MainLayout.Name = "MainLayout";
            MainLayout.Padding = new Padding(14, 8, 12, 12);
            MainLayout.RowCount = 1;
            MainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            MainLayout.Size = new Size(800, 522);
            MainLayout.TabIndex = 0;
            // 
            // LeftLayout
            // 
            LeftLayout.ColumnCount = 1;
            LeftLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            LeftLayout.Controls.Add(ContinueMovingDataGridView, 0, 0);
            LeftLayout.Controls.Add(LineButtonsPanel, 0, 1);
            LeftLayout.Dock = DockStyle.Fill;
            LeftLayout.Location = new Point(14, 8);
            LeftLayout.Margin = new Padding(0, 0, 8, 0);
            LeftLayout.Name = "LeftLayout";
            LeftLayout.RowCount = 2;
            LeftLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 92F));
            LeftLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 8F));
            LeftLayout.Size = new Size(429, 502);
            LeftLayout.TabIndex = 0;
            // 
            // ContinueMovingDataGridView
            // 
            ContinueMovingDataGridView.AllowUserToAddRows = false;
            ContinueMovingDataGridView.AllowUserToDeleteRows = false;
            ContinueMovingDataGridView.AllowUserToResizeColumns = false;
            ContinueMovingDataGridView.AllowUserToResizeRows = false;
            ContinueMovingDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            ContinueMovingDataGridView.BackgroundColor = Color.FromArgb(247, 250, 252);
            ContinueMovingDataGridView.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle1.Font = new Font("Yu Gothic UI", 10F);
            dataGridViewCellStyle1.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle1.SelectionBackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle1.SelectionForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            ContinueMovingDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            ContinueMovingDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            ContinueMovingDataGridView.Columns.AddRange(new DataGridViewColumn[] { No, Mode, Position, Speed, Finish });
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle2.Font = new Font("Yu Gothic UI", 10F);
            dataGridViewCellStyle2.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle2.SelectionForeColor = Color.White;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            ContinueMovingDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
            ContinueMovingDataGridView.Dock = DockStyle.Fill;
            ContinueMovingDataGridView.EnableHeadersVisualStyles = false;
            ContinueMovingDataGridView.GridColor = Color.FromArgb(30, 57, 74);
            ContinueMovingDataGridView.Location = new Point(0, 0);
            ContinueMovingDataGridView.Margin = new Padding(0);
            ContinueMovingDataGridView.MultiSelect = true;
            ContinueMovingDataGridView.Name = "ContinueMovingDataGridView";
            ContinueMovingDataGridView.RightToLeft = RightToLeft.No;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle3.Font = new Font("Yu Gothic UI", 10F);
            dataGridViewCellStyle3.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle3.SelectionForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            ContinueMovingDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            ContinueMovingDataGridView.RowHeadersVisible = false;
            ContinueMovingDataGridView.RowTemplate.Height = 26;
            ContinueMovingDataGridView.ScrollBars = ScrollBars.Vertical;
            ContinueMovingDataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            ContinueMovingDataGridView.Size = new Size(429, 461);
            ContinueMovingDataGridView.TabIndex = 0;
            ContinueMovingDataGridView.Tag = "role:grid";
            // 
            // No
            // 
            No.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle4.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle4.SelectionBackColor = Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle4.SelectionForeColor = Color.White;
            No.DefaultCellStyle = dataGridViewCellStyle4;
            No.FillWeight = 30F;
            No.HeaderText = "No.";
            No.MinimumWidth = 30;
            No.Name = "No";
            No.ReadOnly = true;
            No.Resizable = DataGridViewTriState.False;
            No.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Mode
            // 
            Mode.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle5.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle5.SelectionBackColor = Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle5.SelectionForeColor = Color.White;
            Mode.DefaultCellStyle = dataGridViewCellStyle5;
            Mode.FillWeight = 50F;
            Mode.HeaderText = "Mode";
            Mode.Items.AddRange(new object[] { "", "I", "A", "#" });
            Mode.MinimumWidth = 50;
            Mode.Name = "Mode";
            Mode.Resizable = DataGridViewTriState.False;
            // 
            // Position
            // 
            Position.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle6.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle6.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle6.SelectionBackColor = Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle6.SelectionForeColor = Color.White;
            Position.DefaultCellStyle = dataGridViewCellStyle6;
            Position.FillWeight = 97F;
            Position.HeaderText = "Position / Command";
            Position.MinimumWidth = 97;
            Position.Name = "Position";
            Position.Resizable = DataGridViewTriState.False;
            Position.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Speed
            // 
            Speed.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle7.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle7.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle7.SelectionBackColor = Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle7.SelectionForeColor = Color.White;
            Speed.DefaultCellStyle = dataGridViewCellStyle7;
            Speed.FillWeight = 80F;
            Speed.HeaderText = "Velocity";
            Speed.MinimumWidth = 80;
            Speed.Name = "Speed";
            Speed.Resizable = DataGridViewTriState.False;
            Speed.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Finish
            // 
            Finish.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle8.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle8.BackColor = Color.FromArgb(247, 250, 252);
            dataGridViewCellStyle8.ForeColor = Color.FromArgb(32, 32, 32);
            dataGridViewCellStyle8.SelectionBackColor = Color.FromArgb(0, 108, 190);
            dataGridViewCellStyle8.SelectionForeColor = Color.White;
            Finish.DefaultCellStyle = dataGridViewCellStyle8;
            Finish.FillWeight = 50F;
            Finish.FlatStyle = FlatStyle.Popup;
            Finish.HeaderText = "Fin.";
            Finish.MinimumWidth = 50;
            Finish.Name = "Finish";
            Finish.Resizable = DataGridViewTriState.True;
            // 
            // LineButtonsPanel
            // 
            LineButtonsPanel.Controls.Add(btnRemoveLines);
            LineButtonsPanel.Controls.Add(btnAddLines);
            LineButtonsPanel.Dock = DockStyle.Fill;
            LineButtonsPanel.Location = new Point(0, 465);
            LineButtonsPanel.Margin = new Padding(0, 4, 0, 0);
            LineButtonsPanel.Name = "LineButtonsPanel";
            LineButtonsPanel.Size = new Size(429, 37);
            LineButtonsPanel.TabIndex = 1;
            LineButtonsPanel.WrapContents = false;
            // 
            // btnRemoveLines
            // 
            btnRemoveLines.BackColor = Color.FromArgb(247, 250, 252);
            btnRemoveLines.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnRemoveLines.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnRemoveLines.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnRemoveLines.FlatStyle = FlatStyle.Flat;
            btnRemoveLines.ForeColor = Color.FromArgb(32, 32, 32);
            btnRemoveLines.Location = new Point(0, 0);
            btnRemoveLines.Margin = new Padding(0, 0, 8, 0);
            btnRemoveLines.Name = "btnRemoveLines";
            btnRemoveLines.Size = new Size(40, 28);
            btnRemoveLines.TabIndex = 0;
            btnRemoveLines.Tag = "role:cmd-xxx theme:border=always";
            btnRemoveLines.Text = "－";
            btnRemoveLines.UseVisualStyleBackColor = false;
            btnRemoveLines.Click += btnRemoveLines_Click;
            // 
            // btnAddLines
            // 
            btnAddLines.BackColor = Color.FromArgb(247, 250, 252);
            btnAddLines.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnAddLines.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnAddLines.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnAddLines.FlatStyle = FlatStyle.Flat;
            btnAddLines.ForeColor = Color.FromArgb(32, 32, 32);
            btnAddLines.Location = new Point(48, 0);
            btnAddLines.Margin = new Padding(0);
            btnAddLines.Name = "btnAddLines";
            btnAddLines.Size = new Size(40, 28);
            btnAddLines.TabIndex = 1;
            btnAddLines.Tag = "role:cmd-xxx theme:border=always";
            btnAddLines.Text = "＋";
            btnAddLines.UseVisualStyleBackColor = false;
            btnAddLines.Click += btnAddLines_Click;
            // 
            // RightLayout
            // 
            RightLayout.ColumnCount = 1;
            RightLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            RightLayout.Controls.Add(SettingsTable, 0, 0);
            RightLayout.Controls.Add(RunPanel, 0, 1);
            RightLayout.Controls.Add(IndicatorsPanel, 0, 2);
            RightLayout.Controls.Add(DriverStatusHost, 0, 3);
            RightLayout.Dock = DockStyle.Fill;
            RightLayout.Location = new Point(451, 8);
            RightLayout.Margin = new Padding(0);
            RightLayout.Name = "RightLayout";
            RightLayout.Padding = new Padding(0, 16, 0, 16);
            RightLayout.RowCount = 4;
            RightLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 45F));
            RightLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 18F));
            RightLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 9F));
            RightLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 28F));
            RightLayout.Size = new Size(337, 502);
            RightLayout.TabIndex = 1;
            // 
            // SettingsTable
            // 
            SettingsTable.ColumnCount = 4;
            SettingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.18F));
            SettingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20.64F));
            SettingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 11.03F));
            SettingsTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 18.15F));
            SettingsTable.Controls.Add(MovingNumberLabel, 0, 0);
            SettingsTable.Controls.Add(RangePanel, 1, 0);
            SettingsTable.Controls.Add(ReplayLabel, 0, 1);
            SettingsTable.Controls.Add(ReplayTextBox, 1, 1);
            SettingsTable.Controls.Add(ReplayUnitLabel, 2, 1);
            SettingsTable.Controls.Add(ReplayCheckBox, 1, 2);
            SettingsTable.Controls.Add(IntervalLabel, 0, 3);
            SettingsTable.Controls.Add(IntervalTextBox, 1, 3);
            SettingsTable.Controls.Add(IntervalUnitLabel, 2, 3);
            SettingsTable.Controls.Add(InpositionLabel, 0, 4);
            SettingsTable.Controls.Add(InpositionTextBox, 1, 4);
            SettingsTable.Controls.Add(SpeedUnitLabel, 0, 5);
            SettingsTable.Controls.Add(SpeedUnitPanel, 1, 5);
            SettingsTable.Dock = DockStyle.Fill;
            SettingsTable.Location = new Point(0, 16);
            SettingsTable.Margin = new Padding(0);
            SettingsTable.Name = "SettingsTable";
            SettingsTable.RowCount = 6;
            SettingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 16.6667F));
            SettingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 16.6667F));
            SettingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 16.6667F));
            SettingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 16.6667F));
            SettingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 16.6667F));
            SettingsTable.RowStyles.Add(new RowStyle(SizeType.Percent, 16.6665F));
            SettingsTable.Size = new Size(337, 211);
            SettingsTable.TabIndex = 0;
            // 
            // MovingNumberLabel
            // 
            MovingNumberLabel.AutoEllipsis = true;
            MovingNumberLabel.BackColor = Color.Transparent;
            MovingNumberLabel.Dock = DockStyle.Fill;
            MovingNumberLabel.Font = new Font("Yu Gothic UI", 10F);
            MovingNumberLabel.ForeColor = Color.FromArgb(32, 32, 32);
            MovingNumberLabel.Location = new Point(0, 0);
            MovingNumberLabel.Margin = new Padding(0, 0, 6, 0);
            MovingNumberLabel.Name = "MovingNumberLabel";
            MovingNumberLabel.Size = new Size(163, 35);
            MovingNumberLabel.TabIndex = 0;
            MovingNumberLabel.Tag = "role:label";
            MovingNumberLabel.Text = "動作範囲 ：";
            MovingNumberLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // RangePanel
            // 
            RangePanel.ColumnCount = 3;
            SettingsTable.SetColumnSpan(RangePanel, 3);
            RangePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.26F));
            RangePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35.48F));
            RangePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.26F));
            RangePanel.Controls.Add(StartNumberTextBox, 0, 0);
            RangePanel.Controls.Add(MoveNumberLabel, 1, 0);
            RangePanel.Controls.Add(EndNumberTextBox, 2, 0);
            RangePanel.Dock = DockStyle.Fill;
            RangePanel.Location = new Point(171, 0);
            RangePanel.Margin = new Padding(2, 0, 0, 0);
            RangePanel.Name = "RangePanel";
            RangePanel.RowCount = 1;
            RangePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            RangePanel.Size = new Size(166, 35);
            RangePanel.TabIndex = 1;
            // 
            // StartNumberTextBox
            // 
            StartNumberTextBox.BackColor = Color.White;
            StartNumberTextBox.Dock = DockStyle.Fill;
            StartNumberTextBox.Font = new Font("Yu Gothic UI", 10F);
            StartNumberTextBox.ForeColor = Color.FromArgb(32, 32, 32);
            StartNumberTextBox.Location = new Point(0, 5);
            StartNumberTextBox.Margin = new Padding(0, 5, 0, 5);
            StartNumberTextBox.Name = "StartNumberTextBox";
            StartNumberTextBox.Size = new Size(53, 25);
            StartNumberTextBox.TabIndex = 0;
            StartNumberTextBox.Tag = "role:input";
            StartNumberTextBox.Text = "1";
            StartNumberTextBox.TextAlign = HorizontalAlignment.Right;
            // 
            // MoveNumberLabel
            // 
            MoveNumberLabel.AutoSize = true;
            MoveNumberLabel.BackColor = Color.Transparent;
            MoveNumberLabel.Dock = DockStyle.Fill;
            MoveNumberLabel.Font = new Font("Yu Gothic UI", 10F);
            MoveNumberLabel.ForeColor = Color.FromArgb(32, 32, 32);
            MoveNumberLabel.Location = new Point(53, 0);
            MoveNumberLabel.Margin = new Padding(0);
            MoveNumberLabel.Name = "MoveNumberLabel";
            MoveNumberLabel.Size = new Size(58, 35);
            MoveNumberLabel.TabIndex = 1;
            MoveNumberLabel.Tag = "role:label";
            MoveNumberLabel.Text = "～";
            MoveNumberLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // EndNumberTextBox
            // 
            EndNumberTextBox.BackColor = Color.White;
            EndNumberTextBox.Dock = DockStyle.Fill;
            EndNumberTextBox.Font = new Font("Yu Gothic UI", 10F);
            EndNumberTextBox.ForeColor = Color.FromArgb(32, 32, 32);
            EndNumberTextBox.Location = new Point(111, 5);
            EndNumberTextBox.Margin = new Padding(0, 5, 0, 5);
            EndNumberTextBox.Name = "EndNumberTextBox";
            EndNumberTextBox.Size = new Size(55, 25);
            EndNumberTextBox.TabIndex = 2;
            EndNumberTextBox.Tag = "role:input";
            EndNumberTextBox.Text = "2";
            EndNumberTextBox.TextAlign = HorizontalAlignment.Right;
            // 
            // ReplayLabel
            // 
            ReplayLabel.AutoEllipsis = true;
            ReplayLabel.BackColor = Color.Transparent;
            ReplayLabel.Dock = DockStyle.Fill;
            ReplayLabel.Font = new Font("Yu Gothic UI", 10F);
            ReplayLabel.ForeColor = Color.FromArgb(32, 32, 32);
            ReplayLabel.Location = new Point(0, 35);
            ReplayLabel.Margin = new Padding(0, 0, 6, 0);
            ReplayLabel.Name = "ReplayLabel";
            ReplayLabel.Size = new Size(163, 35);
            ReplayLabel.TabIndex = 2;
            ReplayLabel.Tag = "role:label";
            ReplayLabel.Text = "実行回数 ：";
            ReplayLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ReplayTextBox
            // 
            ReplayTextBox.BackColor = Color.White;
            ReplayTextBox.Dock = DockStyle.Fill;
            ReplayTextBox.Font = new Font("Yu Gothic UI", 10F);
            ReplayTextBox.ForeColor = Color.FromArgb(32, 32, 32);
            ReplayTextBox.Location = new Point(171, 40);
            ReplayTextBox.Margin = new Padding(2, 5, 0, 5);
            ReplayTextBox.Name = "ReplayTextBox";
            ReplayTextBox.Size = new Size(67, 25);
            ReplayTextBox.TabIndex = 3;
            ReplayTextBox.Tag = "role:input";
            ReplayTextBox.Text = "0";
            ReplayTextBox.TextAlign = HorizontalAlignment.Right;
            // 
            // ReplayUnitLabel
            // 
            ReplayUnitLabel.AutoSize = true;
            ReplayUnitLabel.BackColor = Color.Transparent;
            ReplayUnitLabel.Dock = DockStyle.Fill;
            ReplayUnitLabel.Font = new Font("Yu Gothic UI", 10F);
            ReplayUnitLabel.ForeColor = Color.FromArgb(32, 32, 32);
            ReplayUnitLabel.Location = new Point(246, 35);
            ReplayUnitLabel.Margin = new Padding(8, 0, 0, 0);
            ReplayUnitLabel.Name = "ReplayUnitLabel";
            ReplayUnitLabel.Size = new Size(29, 35);
            ReplayUnitLabel.TabIndex = 4;
            ReplayUnitLabel.Tag = "role:label";
            ReplayUnitLabel.Text = "回";
            ReplayUnitLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // ReplayCheckBox
            // 
            ReplayCheckBox.AutoSize = true;
            SettingsTable.SetColumnSpan(ReplayCheckBox, 3);
            ReplayCheckBox.Dock = DockStyle.Left;
            ReplayCheckBox.Font = new Font("Yu Gothic UI", 10F);
            ReplayCheckBox.ForeColor = Color.FromArgb(32, 32, 32);
            ReplayCheckBox.Location = new Point(169, 70);
            ReplayCheckBox.Margin = new Padding(0);
            ReplayCheckBox.Name = "ReplayCheckBox";
            ReplayCheckBox.Size = new Size(94, 35);
            ReplayCheckBox.TabIndex = 5;
            ReplayCheckBox.Tag = "role:check";
            ReplayCheckBox.Text = "無限繰返し";
            ReplayCheckBox.UseVisualStyleBackColor = true;
            // 
            // IntervalLabel
            // 
            IntervalLabel.AutoEllipsis = true;
            IntervalLabel.BackColor = Color.Transparent;
            IntervalLabel.Dock = DockStyle.Fill;
            IntervalLabel.Font = new Font("Yu Gothic UI", 10F);
            IntervalLabel.ForeColor = Color.FromArgb(32, 32, 32);
            IntervalLabel.Location = new Point(0, 105);
            IntervalLabel.Margin = new Padding(0, 0, 6, 0);
            IntervalLabel.Name = "IntervalLabel";
            IntervalLabel.Size = new Size(163, 35);
            IntervalLabel.TabIndex = 6;
            IntervalLabel.Tag = "role:label";
            IntervalLabel.Text = "インターバル ：";
            IntervalLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // IntervalTextBox
            // 
            IntervalTextBox.BackColor = Color.White;
            IntervalTextBox.Dock = DockStyle.Fill;
            IntervalTextBox.Font = new Font("Yu Gothic UI", 10F);
            IntervalTextBox.ForeColor = Color.FromArgb(32, 32, 32);
            IntervalTextBox.Location = new Point(171, 110);
            IntervalTextBox.Margin = new Padding(2, 5, 0, 5);
            IntervalTextBox.Name = "IntervalTextBox";
            IntervalTextBox.Size = new Size(67, 25);
            IntervalTextBox.TabIndex = 7;
            IntervalTextBox.Tag = "role:input";
            IntervalTextBox.Text = "100";
            IntervalTextBox.TextAlign = HorizontalAlignment.Right;
            // 
            // IntervalUnitLabel
            // 
            IntervalUnitLabel.AutoSize = true;
            IntervalUnitLabel.BackColor = Color.Transparent;
            IntervalUnitLabel.Dock = DockStyle.Fill;
            IntervalUnitLabel.Font = new Font("Yu Gothic UI", 10F);
            IntervalUnitLabel.ForeColor = Color.FromArgb(32, 32, 32);
            IntervalUnitLabel.Location = new Point(246, 105);
            IntervalUnitLabel.Margin = new Padding(8, 0, 0, 0);
            IntervalUnitLabel.Name = "IntervalUnitLabel";
            IntervalUnitLabel.Size = new Size(29, 35);
            IntervalUnitLabel.TabIndex = 8;
            IntervalUnitLabel.Tag = "role:label";
            IntervalUnitLabel.Text = "ms";
            IntervalUnitLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // InpositionLabel
            // 
            InpositionLabel.AutoEllipsis = true;
            InpositionLabel.BackColor = Color.Transparent;
            InpositionLabel.Dock = DockStyle.Fill;
            InpositionLabel.Font = new Font("Yu Gothic UI", 10F);
            InpositionLabel.ForeColor = Color.FromArgb(32, 32, 32);
            InpositionLabel.Location = new Point(0, 140);
            InpositionLabel.Margin = new Padding(0, 0, 6, 0);
            InpositionLabel.Name = "InpositionLabel";
            InpositionLabel.Size = new Size(163, 35);
            InpositionLabel.TabIndex = 9;
            InpositionLabel.Tag = "role:label";
            InpositionLabel.Text = "インポジション範囲 ：";
            InpositionLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // InpositionTextBox
            // 
            InpositionTextBox.BackColor = Color.White;
            InpositionTextBox.Dock = DockStyle.Fill;
            InpositionTextBox.Font = new Font("Yu Gothic UI", 10F);
            InpositionTextBox.ForeColor = Color.FromArgb(32, 32, 32);
            InpositionTextBox.ImeMode = ImeMode.NoControl;
            InpositionTextBox.Location = new Point(171, 145);
            InpositionTextBox.Margin = new Padding(2, 5, 0, 5);
            InpositionTextBox.Name = "InpositionTextBox";
            InpositionTextBox.Size = new Size(67, 25);
            InpositionTextBox.TabIndex = 10;
            InpositionTextBox.Tag = "role:input";
            InpositionTextBox.Text = "4";
            InpositionTextBox.TextAlign = HorizontalAlignment.Right;
            // 
            // SpeedUnitLabel
            // 
            SpeedUnitLabel.AutoEllipsis = true;
            SpeedUnitLabel.BackColor = Color.Transparent;
            SpeedUnitLabel.Dock = DockStyle.Fill;
            SpeedUnitLabel.Font = new Font("Yu Gothic UI", 10F);
            SpeedUnitLabel.ForeColor = Color.FromArgb(32, 32, 32);
            SpeedUnitLabel.Location = new Point(0, 175);
            SpeedUnitLabel.Margin = new Padding(0, 0, 6, 0);
            SpeedUnitLabel.Name = "SpeedUnitLabel";
            SpeedUnitLabel.Size = new Size(163, 36);
            SpeedUnitLabel.TabIndex = 11;
            SpeedUnitLabel.Tag = "role:label";
            SpeedUnitLabel.Text = "速度単位 ：";
            SpeedUnitLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // SpeedUnitPanel
            // 
            SettingsTable.SetColumnSpan(SpeedUnitPanel, 3);
            SpeedUnitPanel.Controls.Add(SpeedUnitRadioButtonB);
            SpeedUnitPanel.Controls.Add(SpeedUnitRadioButtonA);
            SpeedUnitPanel.Dock = DockStyle.Fill;
            SpeedUnitPanel.Location = new Point(171, 175);
            SpeedUnitPanel.Margin = new Padding(2, 0, 0, 0);
            SpeedUnitPanel.Name = "SpeedUnitPanel";
            SpeedUnitPanel.Padding = new Padding(0, 6, 0, 0);
            SpeedUnitPanel.Size = new Size(166, 36);
            SpeedUnitPanel.TabIndex = 12;
            SpeedUnitPanel.WrapContents = false;
            // 
            // SpeedUnitRadioButtonB
            // 
            SpeedUnitRadioButtonB.AutoSize = true;
            SpeedUnitRadioButtonB.Checked = true;
            SpeedUnitRadioButtonB.Font = new Font("Yu Gothic UI", 10F);
            SpeedUnitRadioButtonB.ForeColor = Color.FromArgb(32, 32, 32);
            SpeedUnitRadioButtonB.Location = new Point(0, 6);
            SpeedUnitRadioButtonB.Margin = new Padding(0, 0, 14, 0);
            SpeedUnitRadioButtonB.Name = "SpeedUnitRadioButtonB";
            SpeedUnitRadioButtonB.Size = new Size(38, 23);
            SpeedUnitRadioButtonB.TabIndex = 0;
            SpeedUnitRadioButtonB.TabStop = true;
            SpeedUnitRadioButtonB.Tag = "role:radio";
            SpeedUnitRadioButtonB.Text = "%";
            SpeedUnitRadioButtonB.UseVisualStyleBackColor = true;
            // 
            // SpeedUnitRadioButtonA
            // 
            SpeedUnitRadioButtonA.AutoSize = true;
            SpeedUnitRadioButtonA.Font = new Font("Yu Gothic UI", 10F);
            SpeedUnitRadioButtonA.ForeColor = Color.FromArgb(32, 32, 32);
            SpeedUnitRadioButtonA.Location = new Point(52, 6);
            SpeedUnitRadioButtonA.Margin = new Padding(0);
            SpeedUnitRadioButtonA.Name = "SpeedUnitRadioButtonA";
            SpeedUnitRadioButtonA.Size = new Size(52, 23);
            SpeedUnitRadioButtonA.TabIndex = 1;
            SpeedUnitRadioButtonA.Tag = "role:radio";
            SpeedUnitRadioButtonA.Text = "rpm";
            SpeedUnitRadioButtonA.UseVisualStyleBackColor = true;
            // 
            // RunPanel
            // 
            RunPanel.ColumnCount = 2;
            RunPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            RunPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            RunPanel.Controls.Add(ContinueMoveStartButton, 0, 0);
            RunPanel.Controls.Add(NowStepLabel, 1, 0);
            RunPanel.Controls.Add(NowContinueLabel, 1, 1);
            RunPanel.Dock = DockStyle.Fill;
            RunPanel.Location = new Point(0, 243);
            RunPanel.Margin = new Padding(0, 16, 0, 0);
            RunPanel.Name = "RunPanel";
            RunPanel.Padding = new Padding(22, 0, 0, 0);
            RunPanel.RowCount = 2;
            RunPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            RunPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            RunPanel.Size = new Size(337, 68);
            RunPanel.TabIndex = 1;
            // 
            // ContinueMoveStartButton
            // 
            ContinueMoveStartButton.BackColor = Color.FromArgb(247, 250, 252);
            ContinueMoveStartButton.Dock = DockStyle.Fill;
            ContinueMoveStartButton.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            ContinueMoveStartButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            ContinueMoveStartButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            ContinueMoveStartButton.FlatStyle = FlatStyle.Flat;
            ContinueMoveStartButton.Font = new Font("Yu Gothic UI", 14F);
            ContinueMoveStartButton.ForeColor = Color.FromArgb(32, 32, 32);
            ContinueMoveStartButton.Location = new Point(22, 6);
            ContinueMoveStartButton.Margin = new Padding(0, 6, 14, 6);
            ContinueMoveStartButton.Name = "ContinueMoveStartButton";
            RunPanel.SetRowSpan(ContinueMoveStartButton, 2);
            ContinueMoveStartButton.Size = new Size(112, 56);
            ContinueMoveStartButton.TabIndex = 0;
            ContinueMoveStartButton.Tag = "role:cmd-xxx theme:border=always";
            ContinueMoveStartButton.Text = "実行";
            ContinueMoveStartButton.UseVisualStyleBackColor = false;
            ContinueMoveStartButton.Click += ContinueMoveStartButton_Click;
            // 
            // NowStepLabel
            // 
            NowStepLabel.AutoEllipsis = true;
            NowStepLabel.BackColor = Color.Transparent;
            NowStepLabel.Dock = DockStyle.Fill;
            NowStepLabel.Font = new Font("Yu Gothic UI", 10F);
            NowStepLabel.ForeColor = Color.FromArgb(32, 32, 32);
            NowStepLabel.Location = new Point(148, 0);
            NowStepLabel.Margin = new Padding(0);
            NowStepLabel.Name = "NowStepLabel";
            NowStepLabel.Padding = new Padding(8, 0, 0, 0);
            NowStepLabel.Size = new Size(189, 34);
            NowStepLabel.TabIndex = 1;
            NowStepLabel.Tag = "role:label";
            NowStepLabel.Text = "現在ステップ ： 0";
            NowStepLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // NowContinueLabel
            // 
            NowContinueLabel.AutoEllipsis = true;
            NowContinueLabel.BackColor = Color.Transparent;
            NowContinueLabel.Dock = DockStyle.Fill;
            NowContinueLabel.Font = new Font("Yu Gothic UI", 10F);
            NowContinueLabel.ForeColor = Color.FromArgb(32, 32, 32);
            NowContinueLabel.Location = new Point(148, 34);
            NowContinueLabel.Margin = new Padding(0);
            NowContinueLabel.Name = "NowContinueLabel";
            NowContinueLabel.Padding = new Padding(8, 0, 0, 0);
            NowContinueLabel.Size = new Size(189, 34);
            NowContinueLabel.TabIndex = 2;
            NowContinueLabel.Tag = "role:label";
            NowContinueLabel.Text = "現在回数 ： 0";
            NowContinueLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // IndicatorsPanel
            // 
            IndicatorsPanel.ColumnCount = 5;
            IndicatorsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            IndicatorsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            IndicatorsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            IndicatorsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            IndicatorsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            IndicatorsPanel.Controls.Add(InpositionChecker, 1, 0);
            IndicatorsPanel.Controls.Add(AlarmChecker, 3, 0);
            IndicatorsPanel.Dock = DockStyle.Fill;
            IndicatorsPanel.Location = new Point(0, 317);
            IndicatorsPanel.Margin = new Padding(0, 6, 0, 0);
            IndicatorsPanel.Name = "IndicatorsPanel";
            IndicatorsPanel.Padding = new Padding(22, 0, 0, 0);
            IndicatorsPanel.RowCount = 1;
            IndicatorsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            IndicatorsPanel.Size = new Size(337, 36);
            IndicatorsPanel.TabIndex = 2;
            // 
            // InpositionChecker
            // 
            InpositionChecker.BackColor = Color.Transparent;
            InpositionChecker.BorderStyle = BorderStyle.FixedSingle;
            InpositionChecker.Dock = DockStyle.Fill;
            InpositionChecker.ForeColor = Color.FromArgb(32, 32, 32);
            InpositionChecker.Location = new Point(53, 6);
            InpositionChecker.Margin = new Padding(0, 6, 0, 6);
            InpositionChecker.MinimumSize = new Size(86, 29);
            InpositionChecker.Name = "InpositionChecker";
            InpositionChecker.Size = new Size(110, 29);
            InpositionChecker.TabIndex = 0;
            InpositionChecker.Tag = "role:status";
            InpositionChecker.Text = "INPOS";
            InpositionChecker.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // AlarmChecker
            // 
            AlarmChecker.BackColor = Color.Transparent;
            AlarmChecker.BorderStyle = BorderStyle.FixedSingle;
            AlarmChecker.Dock = DockStyle.Fill;
            AlarmChecker.ForeColor = Color.FromArgb(32, 32, 32);
            AlarmChecker.Location = new Point(194, 6);
            AlarmChecker.Margin = new Padding(0, 6, 0, 6);
            AlarmChecker.MinimumSize = new Size(86, 29);
            AlarmChecker.Name = "AlarmChecker";
            AlarmChecker.Size = new Size(110, 29);
            AlarmChecker.TabIndex = 1;
            AlarmChecker.Tag = "role:status";
            AlarmChecker.Text = "ALARM";
            AlarmChecker.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // DriverStatusHost
            // 
            DriverStatusHost.ColumnCount = 3;
            DriverStatusHost.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10.86F));
            DriverStatusHost.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 78.28F));
            DriverStatusHost.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10.86F));
            DriverStatusHost.Controls.Add(DriverStatusTableLayoutPanel, 1, 0);
            DriverStatusHost.Dock = DockStyle.Top;
            DriverStatusHost.Location = new Point(0, 373);
            DriverStatusHost.Margin = new Padding(0, 20, 0, 0);
            DriverStatusHost.Name = "DriverStatusHost";
            DriverStatusHost.RowCount = 1;
            DriverStatusHost.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            DriverStatusHost.Size = new Size(337, 82);
            DriverStatusHost.TabIndex = 3;
            // 
            // DriverStatusTableLayoutPanel
            // 
            DriverStatusTableLayoutPanel.BackColor = Color.FromArgb(245, 245, 245);
            DriverStatusTableLayoutPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
            DriverStatusTableLayoutPanel.ColumnCount = 3;
            DriverStatusTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3333F));
            DriverStatusTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3333F));
            DriverStatusTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3333F));
            DriverStatusTableLayoutPanel.Controls.Add(InstructionServoLabel, 0, 0);
            DriverStatusTableLayoutPanel.Controls.Add(InstructionCounterClearLabel, 1, 0);
            DriverStatusTableLayoutPanel.Controls.Add(InstructionAlarmResetLabel, 2, 0);
            DriverStatusTableLayoutPanel.Controls.Add(ServoButton, 0, 1);
            DriverStatusTableLayoutPanel.Controls.Add(CounterClearButton, 1, 1);
            DriverStatusTableLayoutPanel.Controls.Add(AlarmResetButton, 2, 1);
            DriverStatusTableLayoutPanel.Dock = DockStyle.Fill;
            DriverStatusTableLayoutPanel.ForeColor = Color.FromArgb(32, 32, 32);
            DriverStatusTableLayoutPanel.Location = new Point(36, 0);
            DriverStatusTableLayoutPanel.Margin = new Padding(0);
            DriverStatusTableLayoutPanel.Name = "DriverStatusTableLayoutPanel";
            DriverStatusTableLayoutPanel.RowCount = 2;
            DriverStatusTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 27.5F));
            DriverStatusTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 72.5F));
            DriverStatusTableLayoutPanel.Size = new Size(263, 82);
            DriverStatusTableLayoutPanel.TabIndex = 0;
            DriverStatusTableLayoutPanel.Tag = "role:status";
            // 
            // InstructionServoLabel
            // 
            InstructionServoLabel.AutoSize = true;
            InstructionServoLabel.BackColor = Color.Transparent;
            InstructionServoLabel.Dock = DockStyle.Fill;
            InstructionServoLabel.ForeColor = Color.FromArgb(32, 32, 32);
            InstructionServoLabel.Location = new Point(2, 2);
            InstructionServoLabel.Margin = new Padding(0);
            InstructionServoLabel.Name = "InstructionServoLabel";
            InstructionServoLabel.Size = new Size(85, 17);
            InstructionServoLabel.TabIndex = 13;
            InstructionServoLabel.Text = "SERVO";
            InstructionServoLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // InstructionCounterClearLabel
            // 
            InstructionCounterClearLabel.AutoSize = true;
            InstructionCounterClearLabel.BackColor = Color.Transparent;
            InstructionCounterClearLabel.Dock = DockStyle.Fill;
            InstructionCounterClearLabel.ForeColor = Color.FromArgb(32, 32, 32);
            InstructionCounterClearLabel.Location = new Point(89, 2);
            InstructionCounterClearLabel.Margin = new Padding(0);
            InstructionCounterClearLabel.Name = "InstructionCounterClearLabel";
            InstructionCounterClearLabel.Size = new Size(85, 17);
            InstructionCounterClearLabel.TabIndex = 20;
            InstructionCounterClearLabel.Text = "COUNT";
            InstructionCounterClearLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // InstructionAlarmResetLabel
            // 
            InstructionAlarmResetLabel.AutoSize = true;
            InstructionAlarmResetLabel.BackColor = Color.Transparent;
            InstructionAlarmResetLabel.Dock = DockStyle.Fill;
            InstructionAlarmResetLabel.ForeColor = Color.FromArgb(32, 32, 32);
            InstructionAlarmResetLabel.Location = new Point(176, 2);
            InstructionAlarmResetLabel.Margin = new Padding(0);
            InstructionAlarmResetLabel.Name = "InstructionAlarmResetLabel";
            InstructionAlarmResetLabel.Size = new Size(85, 17);
            InstructionAlarmResetLabel.TabIndex = 42;
            InstructionAlarmResetLabel.Text = "ALARM";
            InstructionAlarmResetLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ServoButton
            // 
            ServoButton.BackColor = Color.FromArgb(247, 250, 252);
            ServoButton.Dock = DockStyle.Fill;
            ServoButton.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            ServoButton.FlatAppearance.BorderSize = 0;
            ServoButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            ServoButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            ServoButton.FlatStyle = FlatStyle.Flat;
            ServoButton.Font = new Font("Tahoma", 18F, FontStyle.Bold);
            ServoButton.ForeColor = Color.FromArgb(32, 32, 32);
            ServoButton.Location = new Point(2, 21);
            ServoButton.Margin = new Padding(0);
            ServoButton.Name = "ServoButton";
            ServoButton.Size = new Size(85, 59);
            ServoButton.TabIndex = 11;
            ServoButton.Tag = "";
            ServoButton.Text = "OFF";
            ServoButton.UseVisualStyleBackColor = false;
            ServoButton.Click += ServoButton_Click;
            // 
            // CounterClearButton
            // 
            CounterClearButton.BackColor = Color.FromArgb(247, 250, 252);
            CounterClearButton.Dock = DockStyle.Fill;
            CounterClearButton.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            CounterClearButton.FlatAppearance.BorderSize = 0;
            CounterClearButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            CounterClearButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            CounterClearButton.FlatStyle = FlatStyle.Flat;
            CounterClearButton.Font = new Font("Tahoma", 18F, FontStyle.Bold);
            CounterClearButton.ForeColor = Color.FromArgb(32, 32, 32);
            CounterClearButton.Location = new Point(89, 21);
            CounterClearButton.Margin = new Padding(0);
            CounterClearButton.Name = "CounterClearButton";
            CounterClearButton.Size = new Size(85, 59);
            CounterClearButton.TabIndex = 12;
            CounterClearButton.Tag = "";
            CounterClearButton.Text = "CLR";
            CounterClearButton.UseVisualStyleBackColor = false;
            CounterClearButton.Click += CounterClearButton_Click;
            // 
            // AlarmResetButton
            // 
            AlarmResetButton.BackColor = Color.FromArgb(247, 250, 252);
            AlarmResetButton.Dock = DockStyle.Fill;
            AlarmResetButton.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            AlarmResetButton.FlatAppearance.BorderSize = 0;
            AlarmResetButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            AlarmResetButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            AlarmResetButton.FlatStyle = FlatStyle.Flat;
            AlarmResetButton.Font = new Font("Tahoma", 18F, FontStyle.Bold);
            AlarmResetButton.ForeColor = Color.FromArgb(32, 32, 32);
            AlarmResetButton.Location = new Point(176, 21);
            AlarmResetButton.Margin = new Padding(0);
            AlarmResetButton.Name = "AlarmResetButton";
            AlarmResetButton.Size = new Size(85, 59);
            AlarmResetButton.TabIndex = 21;
            AlarmResetButton.Tag = "";
            AlarmResetButton.Text = "RST";
            AlarmResetButton.UseVisualStyleBackColor = false;
            AlarmResetButton.Click += AlarmResetButton_Click;
            // 
            // ProgramView
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(800, 550);
            Controls.Add(MainLayout);
            Controls.Add(pnlHeader);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(4, 3, 4, 3);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProgramView";
            TabText = "Program";
            Text = "Program";
            pnlHeader.ResumeLayout(false);
            MainLayout.ResumeLayout(false);
            LeftLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)ContinueMovingDataGridView).EndInit();
            LineButtonsPanel.ResumeLayout(false);
            RightLayout.ResumeLayout(false);
            SettingsTable.ResumeLayout(false);
            SettingsTable.PerformLayout();
            RangePanel.ResumeLayout(false);
            RangePanel.PerformLayout();
            SpeedUnitPanel.ResumeLayout(false);
            SpeedUnitPanel.PerformLayout();
            RunPanel.ResumeLayout(false);
            IndicatorsPanel.ResumeLayout(false);
            DriverStatusHost.ResumeLayout(false);
            DriverStatusTableLayoutPanel.ResumeLayout(false);
            DriverStatusTableLayoutPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
