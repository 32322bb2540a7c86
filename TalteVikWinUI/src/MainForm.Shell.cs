/*
 * The main window's shell: the dock area (the dock panel sits in a clip host with a margin),
 * floating panels, header dragging and hit tests, the footer help icon, and the power-reset
 * indicator and wizard driven by model-apply progress. The power-reset stage lights the reset LED
 * whenever it is not None; a PowerResetRequest popup opens the wizard, the confirmation closes it
 * and reports the confirmed power cycle.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.WinForms.Views;
using TalteVik.WinUI.Themes;
using WeifenLuo.WinFormsUI.Docking;

namespace TalteVik.WinUI
{
    public partial class MainForm
    {
        /// <summary>Thread that owns the main windows; Ui runs actions inline on it.</summary>
        internal static int UiThreadId;

        /// <summary>The first main window created; a control any code can marshal through.</summary>
        internal static Control? UiInvoker;

        public Guid SessionId => _sessionId;

        // -------------------------
        // Layout / dock
        // -------------------------
        private void InitializeLayoutInfrastructure()
        {
            // The dock panel moves into a host panel that takes its table cell, so its bounds can
            // be laid out inside the host (LayoutDockPanelOverscan) instead of filling the cell.
            _dockClipHost = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
                BackColor = ThemeHub.Instance.Palette.MainFormWorkspace,
            };
            rootLayout.SuspendLayout();
            rootLayout.Controls.Remove(dockPanel1);
            dockPanel1.Dock = DockStyle.None;
            _dockClipHost.Controls.Add(dockPanel1);
            rootLayout.Controls.Add(_dockClipHost, 0, 1);
            rootLayout.ResumeLayout(true);
            _dockClipHost.Resize += (_, __) => LayoutDockPanelOverscan();
            LayoutDockPanelOverscan();

            // The window has no native caption: the header background drags it and a double
            // click toggles maximize.
            foreach (var c in new Control[] { headerPanel, headerTable, row1Panel, tlRow1, picLogo, row2Panel, flRow2 })
            {
                c.MouseDown += Header_MouseDown;
                c.DoubleClick += ToggleMaximize;
            }
        }

        /// <summary>Places the dock panel inside its host, DOCK_MARGIN from each edge.</summary>
        private void LayoutDockPanelOverscan()
        {
            var host = _dockClipHost;
            if (host == null || host.IsDisposed || dockPanel1 == null || dockPanel1.IsDisposed) return;

            var r = host.ClientRectangle;
            dockPanel1.Bounds = new Rectangle(
                DOCK_MARGIN,
                DOCK_MARGIN,
                Math.Max(0, r.Width - 2 * DOCK_MARGIN),
                Math.Max(0, r.Height - 2 * DOCK_MARGIN));
        }

        /// <summary>
        /// Floats a panel over the main window, centred on it and sized from the panel's preferred
        /// client size; a panel that is already floating is only activated.
        /// </summary>
        internal void ShowAsFloat(DockContent content)
        {
            if (content == null || content.IsDisposed || IsDisposed) return;
            EnsureDockPanelReady();

            if (ReferenceEquals(content.DockPanel, dockPanel1) && content.DockState == DockState.Float)
            {
                content.Activate();
                return;
            }

            var bounds = DockChildBase.BuildInitialFloatBounds(this, content, FLOAT_EXTRA_BOTTOM, FLOAT_EXTRA_RIGHT);
            content.Show(dockPanel1, bounds);
            content.Activate();
        }

        /// <summary>
        /// Closes a panel that a rebuild replaces: HideOnClose is cleared so the panel is really
        /// closed and disposed rather than hidden.
        /// </summary>
        private async void CloseDockContentNoopFromRebuild(DockContent content)
        {
            if (content == null || content.IsDisposed) return;
            try { content.HideOnClose = false; } catch { }
            // The connection lock may have disabled the content, and a disabled form ignores Close.
            try { content.Enabled = true; content.Close(); } catch { }
            // A modal form, such as the firmware warning shown during a connect, keeps the window
            // that holds the content disabled until it closes, so Close is tried again until then.
            while (!content.IsDisposed && !content.Enabled)
            {
                await Task.Delay(100);
                try { content.Enabled = true; content.Close(); } catch { }
            }
        }

        private void Header_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || e.Clicks > 1 || WindowState == FormWindowState.Maximized) return;
            try
            {
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
            catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
            {
                // No user32 (Mono): the window cannot be dragged by its header.
            }
        }

        private static Point PointFromLParam(IntPtr lParam)
        {
            long v = lParam.ToInt64();
            return new Point((short)(v & 0xFFFF), (short)((v >> 16) & 0xFFFF));
        }

        /// <summary>True when the screen point in lParam (WM_NCHITTEST) is over one of the header LEDs.</summary>
        internal bool IsOnHeaderLedFromScreen(IntPtr lParam)
        {
            var p = PointFromLParam(lParam);
            return IsInControlScreenRect(plnConChecker, p) || IsInControlScreenRect(plnResetChecker, p);
        }

        /// <summary>True when the screen point in lParam lies within HITTEST_GRIP pixels of the window's edge.</summary>
        internal bool IsOnResizeGripFromScreen(IntPtr lParam)
        {
            var p = PointFromLParam(lParam);
            var r = Bounds;
            return r.Contains(p) && !Rectangle.Inflate(r, -HITTEST_GRIP, -HITTEST_GRIP).Contains(p);
        }

        // -------------------------
        // Footer help icon
        // -------------------------
        private void InstallFooterHelpIcon(Panel footer)
        {
            if (footer == null || _footerHelpIcon != null) return;

            _footerHelpIcon = new PictureBox
            {
                Dock = DockStyle.Right,
                Width = 28,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Cursor = Cursors.Hand,
                BackColor = Color.Transparent,
                Margin = Padding.Empty,
            };
            _footerHelpIcon.MouseEnter += (_, __) => { _footerHelpIconHover = true; UpdateFooterHelpIcon(); };
            _footerHelpIcon.MouseLeave += (_, __) => { _footerHelpIconHover = false; UpdateFooterHelpIcon(); };
            _footerHelpIcon.Click += (_, __) => _helpFlow.ShowHelpGuide();
            footer.Controls.Add(_footerHelpIcon);
            UpdateFooterHelpIcon();
        }

        /// <summary>The badge images are cached by IconFactory, so they are swapped, never disposed.</summary>
        private void UpdateFooterHelpIcon()
        {
            var icon = _footerHelpIcon;
            if (icon == null || icon.IsDisposed) return;
            var theme = ThemeHub.Instance.Current;
            icon.Image = IconFactory.GetThemedHelpBadge(theme, 20, _footerHelpIconHover, theme == UiTheme.Dark);
        }

        // -------------------------
        // Power reset indicator / wizard
        // -------------------------

        /// <summary>The reset LED is lit in every stage except None.</summary>
        private bool ShouldLightPowerResetChecker(PowerResetUiStage stage) => stage != PowerResetUiStage.None;

        /// <summary>A power cycle is being waited for: the wizard is open or a reset was requested and not yet confirmed.</summary>
        private bool IsPowerResetUiActiveNow()
        {
            if (_powerResetDialog != null && !_powerResetDialog.IsDisposed) return true;
            return _powerResetUiStage == PowerResetUiStage.ResetRequested
                || _powerResetUiStage == PowerResetUiStage.PowerOffDetected
                || _powerResetUiStage == PowerResetUiStage.PowerOnDetected;
        }

        private void SetPowerResetUiStage(PowerResetUiStage stage)
        {
            _powerResetUiStage = stage;
            Ui(() =>
            {
                if (plnResetChecker is null || plnResetChecker.IsDisposed) return;
                plnResetChecker.BackColor = ShouldLightPowerResetChecker(stage) ? Color.Orange : Color.LightGray;
            });
        }

        /// <summary>
        /// Ends any power-reset flow: closes the wizard, turns the LED off and clears the stage.
        /// applyToDriver true means the power cycle reached the driver, so the parameter view's
        /// pending changes are cleared and, unless suppressed, the confirmation is shown.
        /// </summary>
        internal void ResetPowerResetUi(bool? applyToDriver = null, bool suppressMessage = false)
        {
            Ui(() =>
            {
                if (IsDisposed) return;
                ClosePowerResetDialog();
                ClearParameterViewPendingStateIfRequested(applyToDriver == true);
                SetPowerResetUiStage(PowerResetUiStage.None);

                if (applyToDriver == true && !suppressMessage)
                {
                    MessageBox.Show(this, AppText.Dialog_PowerResetConfirmed, AppText.Dialog_Title_PowerReset,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            });
        }

        /// <summary>
        /// Lights or clears the LED for changes that need a power cycle. While a reset flow is
        /// active its stage is kept; resetRequested moves to the requested stage.
        /// </summary>
        internal void SetPowerResetIndicatorState(bool? pendingRequest, bool needPowerReset, bool resetRequested)
        {
            Ui(() =>
            {
                if (IsDisposed) return;
                if (resetRequested)
                {
                    SetPowerResetUiStage(PowerResetUiStage.ResetRequested);
                    return;
                }

                if (IsPowerResetUiActiveNow()) return;
                SetPowerResetUiStage((pendingRequest ?? needPowerReset) ? PowerResetUiStage.PendingRequest : PowerResetUiStage.None);
            });
        }

        /// <summary>
        /// Mirrors one model-apply or power-reset progress report: the suppression flags, the LED
        /// stage and the wizard. Each popup serial is handled once, so repeated reports of the
        /// same request do not reopen the wizard.
        /// </summary>
        internal void ApplyPowerResetProgressToUi(ApplyModelSettingsProgress p, Control source)
        {
            if (p == null) return;
            Ui(() =>
            {
                if (IsDisposed) return;
                UpdateApplySuppressFlagsFromProgress(p);

                switch (p.Phase)
                {
                    case ApplyModelSettingsPhase.PowerResetInProgress:
                        if (p.PopupKind == ApplyModelPopupKind.PowerResetRequest && p.PopupSerial != _powerResetDialogPopupSerial)
                        {
                            _powerResetDialogPopupSerial = p.PopupSerial;
                            SetPowerResetUiStage(PowerResetUiStage.ResetRequested);
                            EnsurePowerResetDialog(p.ResetIndex);
                            var dlg = _powerResetDialog;
                            if (dlg != null && !dlg.Visible)
                            {
                                // Owned by the main window, which outlives the float window of
                                // the view that reports the apply.
                                dlg.Show(this);
                            }
                        }
                        break;

                    case ApplyModelSettingsPhase.PowerOffDetected:
                        SetPowerResetUiStage(PowerResetUiStage.PowerOffDetected);
                        break;

                    case ApplyModelSettingsPhase.PowerOnDetected:
                        SetPowerResetUiStage(PowerResetUiStage.PowerOnDetected);
                        break;

                    case ApplyModelSettingsPhase.PowerResetConfirmed:
                        if (p.PopupKind == ApplyModelPopupKind.PowerResetConfirmedInfo && p.PopupSerial != _powerResetDialogPopupSerial)
                        {
                            _powerResetDialogPopupSerial = p.PopupSerial;
                            ResetPowerResetUi(applyToDriver: true);
                        }
                        break;
                }
            });
        }
    }
}
