/*
 * Manages the main window's docked child panels and header state. It decides, in one pass, which
 * dock panels and header buttons are enabled from four inputs: the connection-dialog modal flag,
 * the full-read lock, a pending first model decision and the online/developer state. It drives the
 * footer status text and progress bar and the connection LED colour, and tracks the mouse to show
 * header LED tooltips. Each panel type is created on demand against the shared connection session
 * and reused while it lives. When the connection context changes, open panels are rebuilt in the
 * same place with their UI state carried over.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.WinForms.ViewModels;
using TalteVik.WinForms.Views;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.Views;
using WeifenLuo.WinFormsUI.Docking;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.Domain.StaticValues;

#pragma warning disable WFO1000

namespace TalteVik.WinUI
{
    public partial class MainForm : Form, IThemeAware
    {
        /// <summary>
        /// Each argument is optional, so callers can change just one flag; null leaves that flag as
        /// it is. The full lock pass is re-run only when at least one flag really changed.
        /// </summary>
        private void UpdateUiLockState(bool? comDialogModal = null, bool? fullRead = null)
        {
            bool modalChanged = false;
            if (comDialogModal.HasValue && _comDialogModal != comDialogModal.Value)
            {
                _comDialogModal = comDialogModal.Value;
                modalChanged = true;
            }

            if (fullRead.HasValue && _uiLockedByFullRead != fullRead.Value)
            {
                _uiLockedByFullRead = fullRead.Value;
                modalChanged = true;
            }

            // Example: calling with comDialogModal true while _comDialogModal is already true
            // changes nothing, so nothing is re-applied.
            if (!modalChanged)
                return;

            ApplyUiLockState();
        }

        /// <summary>
        /// Marshals onto the UI thread and recomputes every enable state from the current flags
        /// rather than from deltas, so calling it repeatedly gives the same result. This lets other
        /// methods call it freely after any state change.
        /// </summary>
        private void ApplyUiLockState()
        {
            Ui(() =>
            {
                if (IsDisposed)
                    return;

                var comModal = _comDialogModal;
                var fullReadLock = _uiLockedByFullRead;
                // The pending-model lock only takes effect while the model view is actually shown,
                // so a pending decision alone does not block routing.
                var initialModelPendingLock = IsInitialModelDecisionPending() && IsModelViewOpen();
                var devMode = DeveloperModeContext.IsEnabled;
                // True while either of the two graph-flow windows still exists; it disables the
                // Graph button further down.
                var legacyGraphAutoFlowActive =
                    (_graphViewMc200 is not null && !_graphViewMc200.IsDisposed) ||
                    (_graphModeSelect is not null && !_graphModeSelect.IsDisposed);

                var dock = dockPanel1;
                if (dock is not null && !dock.IsDisposed)
                {
                    // Under the connection modal, every dock panel except the active connection
                    // dialogs and the About view is disabled; otherwise all panels are enabled
                    // again.
                    foreach (IDockContent content in dock.Contents)
                    {
                        if (content is not Control control)
                            continue;

                        bool keepEnabled;
                        if (comModal)
                        {
                            keepEnabled =
                                (_modalComDialog is not null && !_modalComDialog.IsDisposed && ReferenceEquals(content, _modalComDialog)) ||
                                (_modalTcpDialog is not null && !_modalTcpDialog.IsDisposed && ReferenceEquals(content, _modalTcpDialog)) ||
                                (_modalConnMethodDialog is not null && !_modalConnMethodDialog.IsDisposed && ReferenceEquals(content, _modalConnMethodDialog)) ||
                                control is AboutView;
                        }
                        else
                        {
                            keepEnabled = true;
                        }

                        if (control.Enabled != keepEnabled)
                        {
                            control.Enabled = keepEnabled;
                            // A panel that is being re-enabled gets the current palette applied
                            // again, since it may have been drawn while disabled.
                            if (keepEnabled)
                            {
                                if (control is IThemeAware themeAware)
                                    themeAware.ApplyThemeCore(ThemeHub.Instance.Palette);
                            }
                        }
                    }
                }

                // The branches below are checked in priority order, and the first match decides.
                // Min/Max/Close are always enabled. Next comes the connection modal, then the
                // pending-model lock for routing buttons, then the full-read lock, then the
                // graph-flow lock, then the online rules.
                foreach (var button in _headerButtons)
                {
                    if (button is null)
                        continue;

                    var isAlwaysEnabledButton = ReferenceEquals(button, btnClose) || ReferenceEquals(button, btnMax) || ReferenceEquals(button, btnMin);
                    var isRoutingButton = ReferenceEquals(button, btnModel) ||
                        ReferenceEquals(button, btnParameter) ||
                        ReferenceEquals(button, btnStatus) ||
                        ReferenceEquals(button, btnControl) ||
                        ReferenceEquals(button, btnCommand) ||
                        ReferenceEquals(button, btnAlarm) ||
                        ReferenceEquals(button, btnProgram) ||
                        ReferenceEquals(button, btnGraph);
                    bool effectiveEnabled;
                    if (isAlwaysEnabledButton)
                    {
                        effectiveEnabled = true;
                    }
                    else if (comModal)
                    {
                        // While a connection dialog is modal, only the Com, View and About buttons
                        // stay usable besides the window buttons.
                        var isComAllowed =
                            ReferenceEquals(button, btnCom) ||
                            ReferenceEquals(button, btnView) ||
                            ReferenceEquals(button, btnAbout);
                        effectiveEnabled = isComAllowed;
                    }
                    else if (initialModelPendingLock && isRoutingButton)
                    {
                        // Routing buttons include Graph, so during a pending model decision this
                        // wins over the later graph-flow check.
                        effectiveEnabled = false;
                    }
                    else if (fullReadLock)
                    {
                        // During a full read, only buttons in _alwaysEnabledButtons stay enabled,
                        // whatever the online state.
                        effectiveEnabled = _alwaysEnabledButtons.Contains(button);
                    }
                    else if (ReferenceEquals(button, btnGraph) && legacyGraphAutoFlowActive)
                    {
                        // Graph ボタンの連打でリプレースが割り込まないよう、
                        // アーカイブ取得～既存グラフ表示の間は無効化する。
                        effectiveEnabled = false;
                    }
                    else
                    {
                        // Example: an offline button that is in _onlineOnlyButtons and not in
                        // _alwaysEnabledButtons is disabled. With developer mode on, the same
                        // button is enabled. Buttons in neither set are always enabled here.
                        effectiveEnabled = _alwaysEnabledButtons.Contains(button) || !_onlineOnlyButtons.Contains(button) || _isOnline || devMode;
                    }

                    // Writing Enabled only on change avoids needless repaints on every pass.
                    if (button.Enabled != effectiveEnabled)
                        button.Enabled = effectiveEnabled;
                }

                // The command view follows the online or developer state only when neither lock is
                // active. Under a lock it keeps whatever state the dock loop above gave it.
                if (_commandView is not null && !_commandView.IsDisposed && !comModal && !fullReadLock)
                    _commandView.Enabled = _isOnline || devMode;
            });
        }

        /// <summary>
        /// Copies a session status into the footer on the UI thread. A null text becomes empty.
        /// </summary>
        private void ApplyFooterFromSessionStatus(ConnectionSessionStatus status)
        {
            Ui(() =>
            {
                if (IsDisposed)
                    return;

                var text = status.Text ?? string.Empty;
                // The progress value is clamped into the bar's range and reset to Minimum when not
                // busy. Example: with a range of 0–100, 130 becomes 100, -5 becomes 0, and not
                // busy gives 0. Unclamped values outside that range would make ProgressBar throw.
                var value = status.Busy
                    ? Math.Max(stBusy.Minimum, Math.Min(stBusy.Maximum, status.ProgressPercent))
                    : stBusy.Minimum;
                if (stMessage.Text != text)
                    stMessage.Text = text;
                if (stBusy.Visible != status.Busy)
                    stBusy.Visible = status.Busy;
                if (stBusy.Value != value)
                    stBusy.Value = value;
            });
        }

        /// <summary>
        /// Sets the LED panel to a fixed RGB colour when online and light gray when offline, on the
        /// UI thread, and skips it if the panel is gone.
        /// </summary>
        private void SetConnectionLed(bool online)
        {
            Ui(() =>
            {
                if (plnConChecker is null || plnConChecker.IsDisposed)
                    return;

                plnConChecker.BackColor = online ? Color.FromArgb(144, 238, 144) : Color.LightGray;
            });
        }

        /// <summary>
        /// Runs once per form: the flag is set only after wiring succeeds, so an early return
        /// because an LED panel is missing lets a later call retry.
        /// </summary>
        private void WireHeaderLedTooltipsOnce()
        {
            if (_headerLedTipWired)
                return;
            if (plnConChecker is null || plnResetChecker is null)
                return;

            EnsureToolTipHeader();
            // Tracking starts at the header panel when it exists, falling back to row1Panel and
            // then the form itself. Every descendant gets the handlers, so the pointer is seen
            // over child controls too.
            var root = headerPanel ?? row1Panel ?? (Control)this;
            WireHeaderLedMouseTrackRecursive(root);
            _headerLedTipWired = true;
            RefreshHeaderLedTooltips();
        }

        private void WireHeaderLedMouseTrackRecursive(Control root)
        {
            // Removing before adding keeps each control at one handler even if this runs again on
            // the same tree. Controls added after this call are not tracked.
            root.MouseMove -= HeaderLed_MouseMove;
            root.MouseMove += HeaderLed_MouseMove;
            root.MouseLeave -= HeaderLed_MouseLeave;
            root.MouseLeave += HeaderLed_MouseLeave;

            foreach (Control child in root.Controls)
                WireHeaderLedMouseTrackRecursive(child);
        }

        /// <summary>
        /// Kind 0 with empty text means no tooltip is showing. MouseMove compares against these
        /// fields to avoid re-showing the same tip.
        /// </summary>
        private void HeaderLed_MouseLeave(object? sender, EventArgs e)
        {
            _headerLedTipKind = 0;
            _headerLedTipText = "";
            toolTipHeader?.Hide(this);
        }

        private static bool IsInControlScreenRect(Control? c, Point screenPoint)
        {
            if (c is null || c.IsDisposed)
                return false;
            var r = c.RectangleToScreen(c.ClientRectangle);
            return r.Contains(screenPoint);
        }

        /// <summary>
        /// Hit-tests screen coordinates against the two LED panels. Kind 1 is the connection LED
        /// and kind 2 is the reset LED. The connection LED is checked first, so if the two ever
        /// overlapped it would win.
        /// </summary>
        private bool TryGetHeaderLedTooltip(Point screenPoint, out int kind, out string text)
        {
            kind = 0;
            text = "";
            if (IsInControlScreenRect(plnConChecker, screenPoint))
            {
                kind = 1;
                text = UiText.MainForm_Tooltip_ConChecker;
                return true;
            }

            if (IsInControlScreenRect(plnResetChecker, screenPoint))
            {
                kind = 2;
                text = UiText.MainForm_Tooltip_ResetChecker_PowerReset;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared by every control in the header tree. The sender's coordinates would be relative
        /// to that control, so it works from the screen position instead.
        /// </summary>
        private void HeaderLed_MouseMove(object? sender, MouseEventArgs e)
        {
            if (plnConChecker is null || plnResetChecker is null)
                return;
            if (plnConChecker.IsDisposed || plnResetChecker.IsDisposed)
                return;

            EnsureToolTipHeader();

            // Control.MousePosition is already in screen coordinates, which matches what
            // TryGetHeaderLedTooltip expects.
            var screen = Control.MousePosition;
            if (!TryGetHeaderLedTooltip(screen, out var kind, out var text))
            {
                // Leaving both LEDs hides the tip only if one was showing, so moving over empty
                // header space does nothing.
                if (_headerLedTipKind != 0)
                    HeaderLed_MouseLeave(null, EventArgs.Empty);
                return;
            }

            // The same LED and the same text as last time leaves the tip as it is, so it does not
            // flicker on every mouse move.
            if (kind == _headerLedTipKind && string.Equals(text, _headerLedTipText, StringComparison.Ordinal))
                return;

            _headerLedTipKind = kind;
            _headerLedTipText = text ?? "";
            // Hiding before Show resets the tooltip, so switching from one LED to the other moves
            // it to the new position.
            toolTipHeader!.Hide(this);

            var clientPt = PointToClient(screen);
            // The tip is placed 16 px right and below the pointer, kept inside the client area.
            // Example: with a client width of 800 and the pointer at x 795, 811 is clamped to 799.
            int ox = Math.Max(0, Math.Min(ClientSize.Width - 1, clientPt.X + 16));
            int oy = Math.Max(0, Math.Min(ClientSize.Height - 1, clientPt.Y + 16));
            toolTipHeader.Show(_headerLedTipText, this, ox, oy);
        }

        /// <summary>
        /// Creates the header tooltip lazily, on first need, and reuses it afterwards.
        /// </summary>
        private void EnsureToolTipHeader()
        {
            if (toolTipHeader is not null)
                return;

            // AutoPopDelay は表示後の自動クローズ時間 (ms)。20 秒に設定している。
            toolTipHeader = new ToolTip
            {
                Active = true,
                ShowAlways = true,
                AutoPopDelay = AppRuntimeConfig.UiToolTip.ExtendedVisibleMs,
                InitialDelay = AppRuntimeConfig.UiToolTip.InitialShowDelayMs,
                ReshowDelay = AppRuntimeConfig.UiToolTip.ReshowDelayMs
            };
        }

        /// <summary>
        /// Clears the cached tip state and hides any shown tip, so the next mouse move builds it
        /// again with current text.
        /// </summary>
        private void RefreshHeaderLedTooltips()
        {
            HeaderLed_MouseLeave(null, EventArgs.Empty);
        }

        /// <summary>
        /// Model view failures go to the footer as a non-busy status with 0 progress rather than as
        /// a dialog.
        /// </summary>
        private void HandleModelViewError(string message)
        {
            _conSession.ReportStatus(new ConnectionSessionStatus(message, busy: false, progressPercent: 0, uiLockedByFullRead: false));
        }

        /// <summary>
        /// Opens or refreshes the model view as a floating panel. Optionally it first refreshes the
        /// connect snapshot, and for Firmware.Main of 300 or more it first makes sure the listed
        /// parameters are present. Every early exit reports a footer error.
        /// </summary>
        private async Task ShowModelViewAsync(bool refreshBeforeOpen)
        {
            if (IsDisposed || Disposing)
                return;

            // Only one call runs at a time: a second call while the flag is 1 returns at once. The
            // finally block resets the flag even on early returns and exceptions.
            if (Interlocked.Exchange(ref _atomic.ModelViewShowInProgress, 1) != 0)
                return;

            try
            {
            // Both ports must exist; without them no snapshot read or view can work.
            if (_conSession.CurrentDriverPort is null || _conSession.CurrentStreamingPort is null)
            {
                HandleModelViewError(AppText.Dialog_Msg_DriverNotConnected);
                return;
            }

            var initial = _conSession.CurrentConnectResult;
            // Only when there is no connect result yet and the caller asked for it is a snapshot
            // read attempted. A failed read leaves initial null, which is reported below.
            if (initial is null && refreshBeforeOpen)
            {
                // Saves the footer status so it can be put back after the temporary "reading model
                // info" status.
                var restoreStatus = _conSession.CurrentStatus;
                _conSession.ReportStatus(new ConnectionSessionStatus(() => UiText.Footer_ReadingModelInfo, busy: true, progressPercent: 0, uiLockedByFullRead: false));
                try
                {
                    await _conSession.RefreshConnectSnapshotAsync();
                    RefreshHeaderFromSession(true);
                }
                catch
                {
                }
                finally
                {
                    // Runs whether the refresh succeeded or threw, so the busy footer never stays
                    // behind.
                    _conSession.ReportStatus(restoreStatus);
                }

                initial = _conSession.CurrentConnectResult;
            }

            if (initial is null)
            {
                HandleModelViewError(AppText.Dialog_Msg_ModelInfoAcquireFailed);
                return;
            }

            // A RoutingFirmwareMain of 0 or less is treated as unknown and aborts. Below 300 the
            // required set is 0,1,2,3,5; otherwise it is 200,201,202,203,205.
            if (initial.Firmware.Main >= 300)
            {
                var m = _conSession.RoutingFirmwareMain;
                if (m <= 0)
                {
                    HandleModelViewError(AppText.Dialog_Msg_ModelInfoAcquireFailed);
                    return;
                }

                var required = m < 300
                    ? new[] { 0, 1, 2, 3, 5 }
                    : new[] { 200, 201, 202, 203, 205 };
                if (!await _conSession.EnsureCanonicalParametersAsync(required))
                {
                    HandleModelViewError(AppText.Dialog_Msg_ModelInfoAcquireFailed);
                    return;
                }
            }

            // A new view is built only when none exists or the old one was disposed. HideOnClose
            // keeps it alive when closed, so later calls reload it instead.
            if (_modelView is null || _modelView.IsDisposed)
            {
                _modelView = new ModelView(_conSession, _conSession, _conSession, _comWorker, initial)
                {
                    HideOnClose = true
                };
                _modelView.ApplyUi += ModelView_ApplyUi;
                _modelView.DockStateChanged += ModelView_DockStateChanged;
                // On disposal the field is cleared only if it still points at this instance, so a
                // replacement view set meanwhile is kept. Cleanup exceptions are caught here.
                _modelView.Disposed += async (s, _) =>
                {
                    if (ReferenceEquals(_modelView, s))
                        _modelView = null;
                    try { await RunModelViewClosedCleanupAsync(); }
                    catch { }
                };
            }
            else
            {
                // A reused view takes the latest snapshot so it does not show data from an earlier
                // connection.
                _modelView.ReloadFromSnapshot(initial);
            }

            // Lock state is re-applied after showing because the pending-model lock depends on the
            // model view being open.
            ShowAsFloat(_modelView);
            ApplyUiLockState();
            UpdateChildHeaderConnectionText();
            }
            finally
            {
                Interlocked.Exchange(ref _atomic.ModelViewShowInProgress, 0);
            }
        }

        /// <summary>
        /// Builds the command view once and reuses it while it is alive. It has no connection
        /// precondition, unlike the other panels.
        /// </summary>
        private void ShowCommandView()
        {
            if (_commandView is null || _commandView.IsDisposed)
            {
                var commandVm = new CommandViewModel(_conSession, _conSession, _conSession);
                _commandView = new CommandView(commandVm) { HideOnClose = true };
            }

            ShowOrActivate(_commandView);
        }

        /// <summary>アラームビューが Dock に出ていて可視か。</summary>
        private bool IsAlarmViewVisible()
        {
            return IsDockContentOpen(_alarmView) && _alarmView!.Visible;
        }

        /// <summary>DockPanel 上にあり、Hidden でない <see cref="DockContent"/> かを判定する。</summary>
        private static bool IsDockContentOpen(DockContent? c)
        {
            return c is not null && !c.IsDisposed && c.DockPanel is not null && c.DockState != DockState.Hidden;
        }

        /// <summary>パネルを閉じる。必要なら UI スレッドへ送る。</summary>
        private void RequestCloseDockContent(DockContent? view)
        {
            // Posts the close to the view's own thread when needed. If BeginInvoke throws, for
            // example because the handle is not created, it falls back to closing directly and
            // ignores a second failure.
            if (view is null || view.IsDisposed)
                return;

            void CloseView()
            {
                CloseDockContentNoopFromRebuild(view);
            }

            try
            {
                if (view.InvokeRequired)
                    view.BeginInvoke(new Action(CloseView));
                else
                    CloseView();
            }
            catch
            {
                try
                {
                    CloseView();
                }
                catch
                {
                }
            }
        }

        /// <summary>初回モデル判定待ちかどうか（1=待機中）。</summary>
        private bool IsInitialModelDecisionPending()
        {
            return Volatile.Read(ref _initialModelDecisionPending) != 0;
        }

        /// <summary>初回モデル判定待ち状態を更新して、ボタン/モデル画面のUI制御を再適用する。</summary>
        private void SetInitialModelDecisionPending(bool pending)
        {
            // Stored as an int so that Interlocked and Volatile can be used on it; 1 means
            // pending. Lock state is re-applied at once, so routing buttons follow.
            Interlocked.Exchange(ref _initialModelDecisionPending, pending ? 1 : 0);
            ApplyUiLockState();
        }

        private bool IsModelViewOpen()
        {
            // Beyond being on the dock and not hidden, the view must also be Visible and have a
            // known dock state to count as open.
            return IsDockContentOpen(_modelView) && _modelView!.Visible && _modelView.DockState != DockState.Unknown;
        }

        /// <summary>
        /// Returns the cached status view or builds it from the worker and snapshot feed. It
        /// returns null when no worker exists, showing a dialog unless silent, and also when the
        /// feed cannot be obtained, without any message.
        /// </summary>
        private StatusView? EnsureStatusViewInstance(bool silent)
        {
            var conWorker = _comWorker;
            if (conWorker is null)
            {
                if (!silent)
                {
                    MessageBox.Show(this, AppText.Dialog_Msg_DriverNotConnected, AppText.Dialog_Title_Status, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return null;
            }

            IDriverSnapshotFeed snapWorker;
            try
            {
                snapWorker = EnsureDriverSnapshotFeed();
            }
            catch
            {
                return null;
            }

            // The view model is built only with a new view; a live cached view keeps its original
            // worker and feed.
            if (_statusView is null || _statusView.IsDisposed)
            {
                var statusVm = new StatusViewModel(_conSession, _conSession, _conSession, conWorker, snapWorker);
                _statusView = new StatusView(statusVm) { HideOnClose = true };
            }

            return _statusView;
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it runs the core synchronously on the UI
        /// thread through Invoke. It returns the view and whether driver I/O is available as one
        /// tuple, because an out parameter cannot leave the lambda.
        /// </summary>
        private ParameterView? EnsureParameterViewInstance(bool silent, out bool ioAvailable)
        {
            ioAvailable = false;
            if (IsDisposed || Disposing)
                return null;
            // Without a window handle Invoke cannot be used, so nothing is created yet.
            if (!IsHandleCreated)
                return null;

            if (InvokeRequired)
            {
                try
                {
                    var result = ((ParameterView? View, bool Available))Invoke(new Func<(ParameterView? View, bool Available)>(() => (View: EnsureParameterViewInstanceCore(silent, out var available), Available: available)));
                    ioAvailable = result.Available;
                    return result.View;
                }
                catch
                {
                    return null;
                }
            }

            return EnsureParameterViewInstanceCore(silent, out ioAvailable);
        }

        private ParameterView? EnsureParameterViewInstanceCore(bool silent, out bool ioAvailable)
        {
            ioAvailable = false;
            if (IsDisposed || Disposing)
                return null;
            // Guards against being reached off the UI thread, because the view is created and
            // MessageBox is shown on this thread.
            if (InvokeRequired)
                return null;

            var connectResult = _conSession.CurrentConnectResult;
            var driverPort = _conSession.CurrentDriverPort;
            // I/O counts as available only when both a connect result and a driver port exist.
            ioAvailable = connectResult is not null && driverPort is not null;

            // DriverKind + FirmCode + HighInterface でビューを区別する。
            var currentKey = (
                _conSession.RoutingDriverKind,
                _conSession.RoutingDriverFirmCode,
                HighInterface: connectResult?.Connection.HighInterface ?? 0);
            var existing = _parameterView;
            if (existing is not null && !existing.IsDisposed)
            {
                // A live view with an equal key is reused. Example: the same driver kind and firm
                // code but a different HighInterface value makes a new view.
                if (_parameterViewKey.HasValue && _parameterViewKey.Value.Equals(currentKey))
                    return existing;

                // キーが変わったら旧ビューを閉じて作り直す。
                _parameterView = null;
                _parameterViewKey = null;
                // The field is cleared before closing, so the old view's Disposed handler, which
                // checks reference equality, leaves the new view's field alone.
                RequestCloseDockContent(existing);
            }

            // オンラインで I/O が使えないときは作らない。
            if (_isOnline && !ioAvailable)
            {
                if (!silent)
                {
                    MessageBox.Show(this,
                        AppText.Dialog_Msg_DriverNotConnected,
                        AppText.Dialog_Title_Parameter,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return null;
            }

            // Offline, this point is reached even with no I/O, so the view can still be opened and
            // edited offline.
            var paramService = new ParameterEditingService(_conSession, _conSession);
            var driverPortSource = _conSession;

            var paramVm = new ParameterViewModel(paramService, _conSession, _conSession, driverPortSource);
            var view = new ParameterView(paramVm) { HideOnClose = true };

            // Clears both the field and the key only if this view is still the current one, so a
            // newer view is not lost when an older one is disposed late.
            view.Disposed += (_, _) =>
            {
                if (!ReferenceEquals(_parameterView, view))
                    return;

                _parameterView = null;
                _parameterViewKey = null;
            };

            _parameterView = view;
            _parameterViewKey = currentKey;
            return view;
        }

        /// <summary>
        /// Queues the rebuild on the UI thread, so it can be requested from connection callbacks on
        /// any thread. Failures to post and rebuild exceptions are caught and ignored.
        /// </summary>
        private void RebuildOpenChildViewsForConnectionContext()
        {
            if (IsDisposed || Disposing || !IsHandleCreated)
                return;

            try
            {
                BeginInvoke(new Action(async () =>
                {
                    try { await RebuildOpenChildViewsCoreAsync(); }
                    catch { }
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds open child panels when driver kind, firm code, firmware main or model number
        /// changes. An unchanged key makes repeat calls do nothing.
        /// </summary>
        private async Task RebuildOpenChildViewsCoreAsync()
        {
            if (IsDisposed || Disposing)
                return;

            var dock = dockPanel1;
            if (dock is null || dock.IsDisposed)
                return;

            var current = _conSession.CurrentConnectResult;
            var key = (
                _conSession.RoutingDriverKind,
                _conSession.RoutingDriverFirmCode,
                _conSession.RoutingFirmwareMain,
                DriverModelNo: current?.Connection.DriverModelNo ?? 0
            );
            // The key is stored before rebuilding, so a second request for the same context during
            // the await does not rebuild again.
            if (_lastChildRebuildContextKey.HasValue && _lastChildRebuildContextKey.Value.Equals(key))
                return;
            _lastChildRebuildContextKey = key;

            // Open panels are copied to a list first, because recreating them closes and adds dock
            // contents while this loop would be reading the collection.
            var opened = new List<DockChildBase>();
            for (int i = 0; i < dock.Contents.Count; i++)
            {
                if (dock.Contents[i] is DockChildBase dcb &&
                    !dcb.IsDisposed &&
                    dcb.DockState != DockState.Hidden)
                {
                    opened.Add(dcb);
                }
            }

            foreach (var dcb in opened)
            {
                // Disposal is checked again because an earlier rebuild in this loop may already
                // have closed this panel. Panels that set PreventConnectionRebuild keep their
                // instance.
                if (dcb.IsDisposed || dcb.PreventConnectionRebuild)
                    continue;
                try { await RecreateChildViewPreservingPlacementAsync(dcb); }
                catch { }
            }
        }

        /// <summary>
        /// Float bounds and panel UI state are captured before the old panel is replaced, since
        /// closing it would lose both. They are applied to the replacement afterwards.
        /// </summary>
        private async Task RecreateChildViewPreservingPlacementAsync(DockChildBase old)
        {
            Rectangle floatBounds = Rectangle.Empty;
            try
            {
                if (old.DockState == DockState.Float)
                {
                    var w = old.DockHandler?.FloatPane?.FloatWindow;
                    if (w is not null && !w.IsDisposed)
                        floatBounds = w.Bounds;
                }
            }
            catch
            {
            }

            object? uiState = null;
            try { uiState = old.CaptureUiStateForRebuild(); }
            catch { }

            // A null replacement, for example when the preconditions are not met offline, means
            // the old panel may be closed with nothing restored.
            var replacement = await RecreateChildByTypeAsync(old);

            if (replacement is null || replacement.IsDisposed)
                return;

            try
            {
                // Bounds are restored only if the old panel was floating and the new one also came
                // up floating.
                if (!floatBounds.IsEmpty && replacement.DockState == DockState.Float)
                {
                    var f = replacement.DockHandler?.FloatPane?.FloatWindow;
                    if (f is not null && !f.IsDisposed)
                        f.Bounds = floatBounds;
                }
            }
            catch
            {
            }

            try { replacement.RestoreUiStateAfterRebuild(uiState); }
            catch { }
        }

        /// <summary>
        /// Maps the old panel's type to its show routine and returns the new instance, or null for
        /// other types or when the preconditions fail. The field is cleared before each show call
        /// so that a fresh instance is built instead of the cached one.
        /// </summary>
        private async Task<DockChildBase?> RecreateChildByTypeAsync(DockChildBase old)
        {
            if (old is ParameterView)
            {
                // The parameter view is not force-cleared. EnsureParameterViewInstance closes and
                // replaces it only when its own key changed, and otherwise returns the existing
                // instance.
                var v = EnsureParameterViewInstance(silent: true, out _);
                if (v is not null) ShowOrActivate(v);
                return _parameterView;
            }

            if (old is StatusView)
            {
                if (_comWorker is null)
                    return null;
                _statusView = null;
                RequestCloseDockContent(old);
                var v = EnsureStatusViewInstance(silent: true);
                if (v is not null) ShowOrActivate(v);
                return _statusView;
            }

            if (old is ModelView)
            {
                if (!_isOnline || _conSession.CurrentDriverPort is null || _conSession.CurrentConnectResult is null)
                    return null;
                // Without clearing, ShowModelViewAsync would only reload the closing instance
                // instead of creating a new one.
                _modelView = null;
                RequestCloseDockContent(old);
                await ShowModelViewAsync(refreshBeforeOpen: false);
                return _modelView;
            }

            if (old is ControlView)
            {
                if (!_isOnline || _conSession.CurrentConnectResult is null || _conSession.CurrentDriverPort is null)
                    return null;
                _controlView = null;
                RequestCloseDockContent(old);
                ShowControlView();
                return _controlView;
            }

            if (old is AlarmView)
            {
                if (_comWorker is null)
                    return null;
                _alarmView = null;
                RequestCloseDockContent(old);
                ShowAlarmView();
                return _alarmView;
            }

            if (old is CommandView)
            {
                // The command view has no connection check, so it is always recreated.
                _commandView = null;
                RequestCloseDockContent(old);
                ShowCommandView();
                return _commandView;
            }

            return null;
        }

        /// <summary>
        /// Activates a panel that is already docked and visible; otherwise it shows the panel
        /// floating. Either way the child header connection text is refreshed.
        /// </summary>
        private void ShowOrActivate(DockContent? view)
        {
            if (view is null || view.IsDisposed)
                return;

            if (IsDockContentOpen(view))
            {
                view.Activate();
            }
            else
            {
                ShowAsFloat(view);
            }

            UpdateChildHeaderConnectionText();
        }

        /// <summary>
        /// A null result from the ensure call is ignored by ShowOrActivate, so no panel appears.
        /// </summary>
        private void ShowStatusView()
        {
            ShowOrActivate(EnsureStatusViewInstance(silent: false));
        }

        /// <summary>
        /// Requires a worker, like the status view. A new view registers its own Disposed handler
        /// that clears the field unconditionally.
        /// </summary>
        private void ShowAlarmView()
        {
            if (_comWorker is null)
            {
                MessageBox.Show(this,
                    AppText.Dialog_Msg_DriverNotConnected,
                    AppText.Dialog_Title_Alarm,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (_alarmView is null || _alarmView.IsDisposed)
            {
                var alarmWorker = EnsureDriverSnapshotFeed();
                _alarmView = new AlarmView(_conSession, alarmWorker) { HideOnClose = true };
                _alarmView.Disposed += (_, _) =>
                {
                    _alarmView = null;
                };
            }

            ShowOrActivate(_alarmView);
        }

        /// <summary>
        /// Opening needs online state, a connect result and a driver port. Otherwise it shows a
        /// not-connected dialog on the UI thread.
        /// </summary>
        private void ShowControlView()
        {
            if (IsDisposed)
                return;

            var connectResult = _conSession.CurrentConnectResult;
            if (!_isOnline || connectResult is null || _conSession.CurrentDriverPort is null)
            {
                void ShowNotConnected()
                {
                    MessageBox.Show(this,
                        AppText.Dialog_Msg_DriverNotConnected,
                        AppText.Dialog_Title_Control,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                Ui(ShowNotConnected);
                return;
            }

            if (_controlView is null || _controlView.IsDisposed)
            {
                var controlSnapWorker = EnsureDriverSnapshotFeed();
                var controlVm = new ControlViewModel(_conSession, _conSession, _conSession, controlSnapWorker);
                _controlView = new ControlView(controlVm) { HideOnClose = true };
                _controlView.Disposed += (_, _) =>
                {
                    _controlView = null;
                };
            }

            // The show call is placed between arming the suppression and notifying the explicit
            // open, and this order is kept.
            _controlView.ArmExplicitOpenSuppress();
            ShowOrActivate(_controlView);
            _controlView.NotifyOpenedByExplicitRequest();
        }

        /// <summary>パラメータビューを表示する。</summary>
        private Task ShowParameterViewAsync()
        {
            if (IsDisposed)
                return Task.CompletedTask;

            // A null view, either offline without I/O or off the UI thread, results in no panel.
            ShowOrActivate(EnsureParameterViewInstance(silent: false, out _));
            return Task.CompletedTask;
        }

        /// <summary>プログラムビューを表示する。オフラインでも開ける。プログラム読み出しは行わない。</summary>
        private void ShowProgramView()
        {
            if (IsDisposed)
                return;

            // Builds the header text once and uses it both to create the view and to set it on a
            // reused view.
            var headerText = BuildConnectionHeaderText();

            var programVm = ProgramFileIo.EnsureVm();
            TryAttachProgramSnapshotFeed(programVm);
            var programView = ProgramFileIo.EnsureView(headerText);

            _programView = programView;
            // Unsubscribing first keeps a single Disposed handler when the same view is returned
            // on repeated opens.
            try { programView.Disposed -= ProgramView_Disposed; } catch { }
            programView.Disposed += ProgramView_Disposed;

            programView.SetHeaderConnectionText(headerText);
            programView.ArmExplicitOpenSuppress();
            ShowOrActivate(programView);
            programView.NotifyOpenedByExplicitRequest();
        }
    }
}
