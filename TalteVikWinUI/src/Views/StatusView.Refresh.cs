/*
 * Pushes view-model state onto the status panel's controls and keeps the panel's layout in step
 * with the drive's firmware branch and the alarm-suspended state. ApplyVmToUi is the central
 * refresh. It copies texts, visibility and enabled flags, then calls the alarm-bit, lamp,
 * alarm-occurrence, telemetry-colour, input-button and suppression helpers in a fixed order, and
 * these read their colours from ThemeHub. Fields such as _vmReady, _absChkUiSync,
 * _alarmDisplaySuppressedUi, _lastDriverFlagsBranch and the float-size cache are shared between
 * these helpers and the event handlers, so a repeated refresh only redoes work when the state has
 * changed. The suspended-alarm notice is a label built on pnlBody the first time it is needed, and
 * it is repositioned whenever the body lays out. The preferred float and dock sizes are computed
 * as the header height plus the desired body height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using TalteVik.WinUI.Themes;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.ViewModels;
using DriverFirmwareBranch = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch;

namespace TalteVik.WinUI.Views
{
    public sealed partial class StatusView : DockChildBase
    {
        /// <summary>
        /// Returns before touching any control when the view is disposed or the view model is not
        /// ready yet. Helpers called below that have no guard of their own, such as
        /// ApplyDinStateLabelVisuals, rely on this check to read _vm.
        /// </summary>
        private void ApplyVmToUi()
        {
            if (IsDisposed) return;
            if (!_vmReady) return;

            // The AbsChk buttons are visible only in AbsChk mode. Start and cancel are enabled
            // only while online and while alarm status is not suspended.
            SetVisibleIfChanged(tlAbsChkButtons, _vm.IsAbsChkMode);
            SetEnabledIfChanged(btnAbsChkStart, _vm.Online && !_vm.StatusAlarmSuspended);
            SetEnabledIfChanged(btnAbsChkCancel, _vm.Online && !_vm.StatusAlarmSuspended);
            // The flag is raised while the checkbox is set from code, so chkAbsChk_CheckedChanged
            // ignores that change and does not write it back to the view model. The finally block
            // resets the flag even if the setter throws; otherwise every later user click would be
            // ignored.
            _absChkUiSync = true;
            try
            {
                SetCheckedIfChanged(chkAbsChk, _vm.IsAbsChkMode);
            }
            finally
            {
                _absChkUiSync = false;
            }

            // Each digital input shows either a button or a state label, or both, as the view
            // model decides. Visibility is applied before the enabled state and the texts.
            SetVisibleIfChanged(Din1Button, _vm.Din1ShowButton);
            SetVisibleIfChanged(Din2Button, _vm.Din2ShowButton);
            SetVisibleIfChanged(Din3Button, _vm.Din3ShowButton);
            SetVisibleIfChanged(Din4Button, _vm.Din4ShowButton);
            SetVisibleIfChanged(Din1StsLabel, _vm.Din1ShowStateLabel);
            SetVisibleIfChanged(Din2StsLabel, _vm.Din2ShowStateLabel);
            SetVisibleIfChanged(Din3StsLabel, _vm.Din3ShowStateLabel);
            SetVisibleIfChanged(Din4StsLabel, _vm.Din4ShowStateLabel);

            SetEnabledIfChanged(Din1Button, _vm.Din1ButtonEnabled);
            SetEnabledIfChanged(Din2Button, _vm.Din2ButtonEnabled);
            SetEnabledIfChanged(Din3Button, _vm.Din3ButtonEnabled);
            SetEnabledIfChanged(Din4Button, _vm.Din4ButtonEnabled);

            SetTextIfChanged(Din1Label, Nz(_vm.Din1DisplayLabel));
            SetTextIfChanged(Din2Label, Nz(_vm.Din2DisplayLabel));
            SetTextIfChanged(Din3Label, Nz(_vm.Din3DisplayLabel));
            SetTextIfChanged(Din4Label, Nz(_vm.Din4DisplayLabel));

            SetTextIfChanged(DinStatusGroupBox, Nz(_vm.DinGroupTitleText));

            // The view model's HeaderLeft wins when it is not blank; otherwise _headerConnOverride
            // is used. If both are blank, DisconnectedParen is shown. Example: HeaderLeft holding
            // only spaces and a null override give DisconnectedParen.
            var vmConn = _vm.HeaderLeft ?? string.Empty;
            var conn = string.IsNullOrWhiteSpace(vmConn) ? (_headerConnOverride ?? string.Empty) : vmConn;
            SetTextIfChanged(lblConn, string.IsNullOrWhiteSpace(conn) ? DisconnectedParen : conn);

            // Unlike the other texts, the chip texts are passed without Nz, so a null value
            // reaches SetTextIfChanged unchanged.
            SetTextIfChanged(Driver4Checker, _vm.Driver4ChipText);
            SetTextIfChanged(Driver5_6Checker, _vm.Driver5_6ChipText);

            SetTextIfChanged(CommandPositionLabel, Nz(_vm.CommandPos));
            SetTextIfChanged(CurrentPositionLabel, Nz(_vm.CurrentPos));
            SetTextIfChanged(PositionDeltaLabel, Nz(_vm.PositionDelta));
            SetTextIfChanged(CurrentSpeedLabel, Nz(_vm.CurrentSpeedRpm));
            SetTextIfChanged(CommandCurrentLabel, Nz(_vm.CommandCurrentArms));
            SetTextIfChanged(NowCurrentLabel, Nz(_vm.CurrentCurrentArms));

            // Historical alarm slots: occurrence number + localized message (UI language).
            SetTextIfChanged(AlarmOccurrenceNoLabel, Nz(_vm.AlarmOccurrenceNo));
            SetTextIfChanged(AlarmOccurrenceLabel, Nz(_vm.AlarmOccurrenceText));
            SetTextIfChanged(AlarmHistory1Label, Nz(_vm.AlarmHist1Text));
            SetTextIfChanged(AlarmHistory2Label, Nz(_vm.AlarmHist2Text));
            SetTextIfChanged(AlarmHistory3Label, Nz(_vm.AlarmHist3Text));
            SetTextIfChanged(AlarmHistory4Label, Nz(_vm.AlarmHist4Text));
            SetTextIfChanged(AlarmHistory5Label, Nz(_vm.AlarmHist5Text));

            // A null button text falls back to OffText rather than an empty string, so a button
            // never shows a blank caption.
            SetTextIfChanged(Din1Button, _vm.Din1Text ?? OffText);
            SetTextIfChanged(Din2Button, _vm.Din2Text ?? OffText);
            SetTextIfChanged(Din3Button, _vm.Din3Text ?? OffText);
            SetTextIfChanged(Din4Button, _vm.Din4Text ?? OffText);

            SetTextIfChanged(Din1StsLabel, Nz(_vm.Din1StateText));
            SetTextIfChanged(Din2StsLabel, Nz(_vm.Din2StateText));
            SetTextIfChanged(Din3StsLabel, Nz(_vm.Din3StateText));
            SetTextIfChanged(Din4StsLabel, Nz(_vm.Din4StateText));
  
            // Alarm and limit bits are applied before the lamps and the alarm-occurrence colours.
            ApplyAlarmLimitBits(_vm.AlarmBits, _vm.LimitBits);

            // The palette is read once per refresh and shared by the lamp and alarm-occurrence
            // helpers.
            var p = ThemeHub.Instance.Palette;

            ApplyStatusLamps(p);
            ApplyAlarmOccurrenceVisuals(p);
            ApplyServoOffTelemetryVisuals();

            ApplyDinButtonVisuals();
            ApplyDinStateLabelVisuals();

            // Suppression handling runs last, after the lamp helper has already set the visibility
            // of the driver chips and lamps for the current branch.
            ApplyDeveloperModeAbsChkUi();
            ApplyAlarmDisplaySuppressedUi(_vm.AlarmDisplaySuppressed);
        }

        /// <summary>
        /// Acts only when the suppressed state differs from the last one applied, which
        /// _alarmDisplaySuppressedUi records. When the view is already suppressed, only the
        /// notice's bounds are refreshed, so the notice follows layout changes between refreshes.
        /// </summary>
        private void ApplyAlarmDisplaySuppressedUi(bool suppressed)
        {
            if (_alarmDisplaySuppressedUi == suppressed)
            {
                if (suppressed) UpdateAlarmSuspendedOverlayBounds();
                return;
            }

            _alarmDisplaySuppressedUi = suppressed;

            if (DriverStatusGroupBox != null)
            {
                if (suppressed)
                {
                    // The driver status box's size is captured once, the first time suppression is
                    // applied while the box has a positive height. The captured size is never
                    // cleared here, so every later suppression reuses that first measurement.
                    if (_driverStatusCapturedSize == Size.Empty
                        && DriverStatusGroupBox.Size.Height > 0)
                    {
                        _driverStatusCapturedSize = DriverStatusGroupBox.Size;
                    }

                    // The captured height becomes the box's minimum height, so the box keeps its
                    // height while the neighbouring groups are hidden. It falls back to 130 if
                    // nothing was captured. Example: a box never laid out gives MinimumSize
                    // (0,130), and a width of 0 leaves the width free.
                    var fixedH = _driverStatusCapturedSize.Height > 0
                        ? _driverStatusCapturedSize.Height
                        : 130;

                    var desiredMin = new Size(0, fixedH);
                    if (DriverStatusGroupBox.MinimumSize != desiredMin)
                    {
                        DriverStatusGroupBox.MinimumSize = desiredMin;
                    }
                }
                else if (DriverStatusGroupBox.MinimumSize != Size.Empty)
                {
                    // Clearing the minimum on release lets the box shrink back to its normal
                    // layout.
                    DriverStatusGroupBox.MinimumSize = Size.Empty;
                }
            }

            // The detail host and the alarm and limit groups also require _detailVisible, so
            // ending suppression does not reveal detail the user had collapsed.
            SetVisibleIfChanged(tlToggleHost, !suppressed);
            SetVisibleIfChanged(DinStatusGroupBox, !suppressed);
            SetVisibleIfChanged(AlarmOccurrenceGroupBox, !suppressed);
            if (tlDetailHost != null) SetVisibleIfChanged(tlDetailHost, !suppressed && _detailVisible);
            SetVisibleIfChanged(AlarmGroupBox, !suppressed && _detailVisible);
            SetVisibleIfChanged(LimitAlarmGroupBox, !suppressed && _detailVisible);
            SetVisibleIfChanged(Driver7Checker, !suppressed);
            SetVisibleIfChanged(Driver7Label, !suppressed);
            SetVisibleIfChanged(tlDriverChips, !suppressed
                && !(_vm.Branch is DriverFirmwareBranch.MR_CC4151 or DriverFirmwareBranch.MR_CC415P));

            // If pnlBody is missing, the notice label stays null and the block below is skipped.
            EnsureAlarmSuspendedOverlayBuilt();
            if (_lblAlarmSuspendedOverlay != null)
            {
                // The text is reassigned on every state change, so it follows the current UI
                // language.
                _lblAlarmSuspendedOverlay.Text = UiText.StatusView_StatusAlarmSuspendedOverlay_AlarmOnly;
                _lblAlarmSuspendedOverlay.Visible = suppressed;
                // Visible is set before the bounds are updated because
                // UpdateAlarmSuspendedOverlayBounds does nothing for a hidden label.
                if (suppressed)
                {
                    UpdateAlarmSuspendedOverlayBounds();
                    _lblAlarmSuspendedOverlay.BringToFront();
                }
            }
        }

        /// <summary>
        /// Builds the notice label at most once: it has a transparent background, bold 10pt text
        /// centred in the view's font family, and the palette's disabled foreground colour. It
        /// starts hidden.
        /// </summary>
        private void EnsureAlarmSuspendedOverlayBuilt()
        {
            if (_lblAlarmSuspendedOverlay != null) return;
            if (pnlBody == null) return;

            var lbl = new Label
            {
                Name = "lblAlarmSuspendedOverlay",
                AutoSize = false,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Visible = false,
                Font = new System.Drawing.Font(Font.FontFamily, 10f, FontStyle.Bold),
                ForeColor = ThemeHub.Instance.Palette.Disabled_Fore
            };

            pnlBody.Controls.Add(lbl);
            lbl.BringToFront();
            // These handlers are attached only once, because the null check at the top stops any
            // later build. They keep the notice's bounds in step with pnlBody's layout and size.
            pnlBody.Layout += (_, __) => UpdateAlarmSuspendedOverlayBounds();
            pnlBody.SizeChanged += (_, __) => UpdateAlarmSuspendedOverlayBounds();
            _lblAlarmSuspendedOverlay = lbl;
        }

        /// <summary>
        /// The notice covers pnlBody from the top of tlMiddleRoot down to the bottom, and from 4
        /// pixels right of the driver status box to the right edge. Example: tlMiddleRoot at
        /// (10,40), the driver box's right edge at 200 and a 600x300 client area give
        /// (204,40,396,260). Without a driver box, the area starts at tlMiddleRoot's left edge.
        /// </summary>
        private void UpdateAlarmSuspendedOverlayBounds()
        {
            if (_lblAlarmSuspendedOverlay == null || pnlBody == null) return;
            if (!_lblAlarmSuspendedOverlay.Visible) return;

            var mid = GetBoundsRelativeTo(tlMiddleRoot, pnlBody);
            var drv = GetBoundsRelativeTo(DriverStatusGroupBox, pnlBody);
            // An empty rectangle means tlMiddleRoot could not be located, so the notice collapses
            // to zero size instead of covering the wrong area.
            if (mid == Rectangle.Empty)
            {
                _lblAlarmSuspendedOverlay.Bounds = Rectangle.Empty;
                return;
            }

            int left = drv != Rectangle.Empty ? drv.Right + 4 : mid.Left;
            int top = mid.Top;
            int right = pnlBody.ClientSize.Width;
            int bottom = pnlBody.ClientSize.Height;
            var rect = new Rectangle(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));

            // A driver box reaching past the right edge, or a top at or below the bottom, leaves
            // no room, so the notice collapses.
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                _lblAlarmSuspendedOverlay.Bounds = Rectangle.Empty;
                return;
            }

            _lblAlarmSuspendedOverlay.Bounds = rect;
            // Bringing the label to the front again on every reposition keeps it above sibling
            // controls in pnlBody's z-order.
            _lblAlarmSuspendedOverlay.BringToFront();
        }

        /// <summary>
        /// Converts c's location to the anchor's client coordinates by going through screen
        /// coordinates with c's parent. Rectangle.Empty stands for "not found", whether a control
        /// is null or the conversion throws. A parentless control is mapped from the screen origin.
        /// </summary>
        private static Rectangle GetBoundsRelativeTo(Control c, Control anchor)
        {
            if (c == null || anchor == null) return Rectangle.Empty;
            try
            {
                var screen = c.Parent != null ? c.Parent.PointToScreen(c.Location) : Point.Empty;
                var location = anchor.PointToClient(screen);
                return new Rectangle(location, c.Size);
            }
            catch
            {
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Forwards only user-made changes, and only when developer mode is on and the view model
        /// is ready. Changes made from code during ApplyVmToUi are skipped through _absChkUiSync.
        /// </summary>
        private void chkAbsChk_CheckedChanged(object sender, EventArgs e)
        {
            if (_absChkUiSync) return;
            if (!DeveloperModeContext.IsEnabled) return;
            if (IsDisposed || !_vmReady) return;
            _vm.SetAbsChkUiMode(chkAbsChk.Checked);
        }

        /// <summary>
        /// Exceptions are caught inside the handler because an async void method has no caller to
        /// observe them. Uncaught, they would reach the UI thread's exception handling.
        /// </summary>
        private async void btnAbsChkStart_Click(object sender, EventArgs e)
        {
            if (!DeveloperModeContext.IsEnabled) return;
            if (IsDisposed || !_vmReady) return;
            try
            {
                await _vm.StartAbsChkAsync();
            }
            catch (Exception ex)
            {
                if (!IsDisposed)
                    MessageBox.Show(this, ex.Message, UiText.StatusView_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Uses the same guards as the start button, and likewise reports exceptions from the
        /// cancel call to the user.
        /// </summary>
        private async void btnAbsChkCancel_Click(object sender, EventArgs e)
        {
            if (!DeveloperModeContext.IsEnabled) return;
            if (IsDisposed || !_vmReady) return;
            try
            {
                await _vm.CancelAbsChkAsync();
            }
            catch (Exception ex)
            {
                if (!IsDisposed)
                    MessageBox.Show(this, ex.Message, UiText.StatusView_Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ApplyDinStateLabelVisuals()
        {
            ApplyDinStateLabelVisual(Din1StsLabel, _vm.Din1IndicatorKind);
            ApplyDinStateLabelVisual(Din2StsLabel, _vm.Din2IndicatorKind);
            ApplyDinStateLabelVisual(Din3StsLabel, _vm.Din3IndicatorKind);
            ApplyDinStateLabelVisual(Din4StsLabel, _vm.Din4IndicatorKind);
        }

        /// <summary>
        /// Kind 1 gives light green with black text, 2 gives red with white text, and any other
        /// value, including 0, gives light grey with black text. Colours are assigned only when
        /// they differ, to avoid needless repaints.
        /// </summary>
        private static void ApplyDinStateLabelVisual(Label label, int kind)
        {
            if (label == null) return;
            Color back, fore;
            switch (kind)
            {
                case 1: back = Color.LightGreen; fore = Color.Black; break;
                case 2: back = Color.Red; fore = Color.White; break;
                default: back = Color.LightGray; fore = Color.Black; break;
            }
            if (label.BackColor != back) label.BackColor = back;
            if (label.ForeColor != fore) label.ForeColor = fore;
        }

        /// <summary>
        /// Each button's on or off styling comes from ThemeStylers, using the view model's input
        /// state and the current ThemeHub.
        /// </summary>
        private void ApplyDinButtonVisuals()
        {
            if (!_vmReady) return;
            var svc = ThemeHub.Instance;

            ThemeStylers.ApplyBinaryStateButton(Din1Button, svc, _vm.Din1On);
            ThemeStylers.ApplyBinaryStateButton(Din2Button, svc, _vm.Din2On);
            ThemeStylers.ApplyBinaryStateButton(Din3Button, svc, _vm.Din3On);
            ThemeStylers.ApplyBinaryStateButton(Din4Button, svc, _vm.Din4On);
        }

        /// <summary>
        /// The muted colour applies only when a session is connected and the servo is off. When
        /// disconnected, the command values keep the normal command colour. Only the command-side
        /// values change colour here; speed and actual current keep whatever colour they already
        /// have.
        /// </summary>
        private void ApplyServoOffTelemetryVisuals()
        {
            if (IsDisposed || !_vmReady) return;
            var offline = _vm.IsSessionConnected && !_vm.IsServoOn;
            var p = ThemeHub.Instance.Palette;
            var valueFore = offline ? ServoOffMutedForeColor : p.StatusValue_CommandFore;
            SetForeColorIfChanged(CommandPositionLabel, valueFore);
            SetForeColorIfChanged(PositionDeltaLabel, valueFore);
            SetForeColorIfChanged(CommandCurrentLabel, valueFore);
            // Runs after the value colours are set, so each unit label copies its value label's
            // final colour.
            SyncMetricUnitForeColors();
        }

        private void SyncMetricUnitForeColors()
        {
            SyncForeColor(CommandCurrentUnitLabel, CommandCurrentLabel);
            SyncForeColor(CurrentSpeedUnitLabel, CurrentSpeedLabel);
            SyncForeColor(NowCurrentUnitLabel, NowCurrentLabel);
        }

        /// <summary>
        /// The target copies the source's foreground colour, assigned only when it differs. A null
        /// on either side does nothing.
        /// </summary>
        private static void SyncForeColor(Control target, Control source)
        {
            if (target == null || source == null) return;
            if (target.ForeColor != source.ForeColor)
                target.ForeColor = source.ForeColor;
        }

        private void ApplyTitleText()
        {
            // TabText is DockPanel Suite's tab caption and Text is the window caption, so both
            // docked and floating views show the localized title.
            TabText = UiText.StatusView_Title;
            Text = UiText.StatusView_Title;
        }

        /// <summary>
        /// Styles the lamps first, then applies the row layout and visibility for the firmware
        /// branch.
        /// </summary>
        private void ApplyStatusLamps(UiThemePalette p)
        {
            if (IsDisposed) return;

            if (Driver0Checker != null)
                ThemeStylers.ApplyStatusLamp(Driver0Checker, p, _vm.IsServoOn);

            if (Driver7Checker != null)
                ThemeStylers.ApplyStatusLamp(Driver7Checker, p, _vm.InternalCommandBusy);

            if (Driver8Checker != null)
                ThemeStylers.ApplyStatusLamp(Driver8Checker, p, _vm.IsInpos);

            if (Driver9Checker != null)
                ThemeStylers.ApplyStatusLamp(Driver9Checker, p, _vm.GraphOn);

            // MR-CC415x branches show the suppression lamp instead of Driver 0, Driver 9 and the driver chips.
            var branch = _vm.Branch;
            // This condition is computed again in ApplyDriverFlagsLayoutForBranch, so both places
            // must list the same branches.
            var flagsOnlyRailFrom415 = branch is DriverFirmwareBranch.MR_CC4151
                or DriverFirmwareBranch.MR_CC415P;

            // The row layout is applied before visibility, so the lamps shown for the branch
            // already sit in their rows.
            ApplyDriverFlagsLayoutForBranch(branch);

            if (Driver0Checker != null)
                SetVisibleIfChanged(Driver0Checker, !flagsOnlyRailFrom415);

            if (Driver0Label != null)
                SetVisibleIfChanged(Driver0Label, !flagsOnlyRailFrom415);

            if (Driver9Checker != null)
                SetVisibleIfChanged(Driver9Checker, !flagsOnlyRailFrom415);

            if (Driver9Label != null)
                SetVisibleIfChanged(Driver9Label, !flagsOnlyRailFrom415);

            if (tlDriverChips != null)
                SetVisibleIfChanged(tlDriverChips, !flagsOnlyRailFrom415);

            if (DriverSuppressionChecker != null)
            {
                SetVisibleIfChanged(DriverSuppressionChecker, flagsOnlyRailFrom415);
                // The suppression lamp is styled only while it is visible, that is, on MR-CC415x
                // branches.
                if (flagsOnlyRailFrom415)
                    ThemeStylers.ApplyStatusLamp(DriverSuppressionChecker, p, _vm.IsSuppression);
            }

            if (DriverSuppressionLabel != null)
                SetVisibleIfChanged(DriverSuppressionLabel, flagsOnlyRailFrom415);
        }

        /// <summary>
        /// Row layout of the driver flags rail: MR-CC415x branches use 3 rows, other branches 4 rows.
        /// </summary>
        private void ApplyDriverFlagsLayoutForBranch(DriverFirmwareBranch branch)
        {
            // Skips repeat work for a branch already laid out. When tlDriverFlags is missing, the
            // branch is not recorded, so the next call tries again.
            if (_lastDriverFlagsBranch == branch)
                return;
            if (tlDriverFlags == null)
                return;

            _lastDriverFlagsBranch = branch;

            var flagsOnlyRailFrom415 = branch is DriverFirmwareBranch.MR_CC4151
                or DriverFirmwareBranch.MR_CC415P;

            // Suspending layout batches the row changes into the single layout pass run in the
            // finally block.
            tlDriverFlags.SuspendLayout();
            try
            {
                // Rows are rebuilt from scratch. Without the Clear, the styles of the previous
                // branch would pile up on top of the new ones.
                tlDriverFlags.RowStyles.Clear();
                if (flagsOnlyRailFrom415)
                {
                    // Three rows totalling 100 percent hold suppression, Driver 7 and Driver 8.
                    // Driver 0 and Driver 9 are placed in rows 0 and 2, sharing cells with visible
                    // controls; they stay out of view only because ApplyStatusLamps hides them for
                    // this branch.
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33f));
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33f));
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 33.34f));
                    tlDriverFlags.RowCount = 3;
                    if (DriverSuppressionChecker != null) tlDriverFlags.SetRow(DriverSuppressionChecker, 0);
                    if (DriverSuppressionLabel != null) tlDriverFlags.SetRow(DriverSuppressionLabel, 0);
                    if (Driver7Checker != null) tlDriverFlags.SetRow(Driver7Checker, 1);
                    if (Driver7Label != null) tlDriverFlags.SetRow(Driver7Label, 1);
                    if (Driver8Checker != null) tlDriverFlags.SetRow(Driver8Checker, 2);
                    if (Driver8Label != null) tlDriverFlags.SetRow(Driver8Label, 2);
                    if (Driver0Checker != null) tlDriverFlags.SetRow(Driver0Checker, 0);
                    if (Driver0Label != null) tlDriverFlags.SetRow(Driver0Label, 0);
                    if (Driver9Checker != null) tlDriverFlags.SetRow(Driver9Checker, 2);
                    if (Driver9Label != null) tlDriverFlags.SetRow(Driver9Label, 2);
                }
                else
                {
                    // Four equal rows hold Drivers 0, 7, 8 and 9. The suppression lamp shares row
                    // 0 with Driver 0 and depends on being hidden for these branches.
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
                    tlDriverFlags.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
                    tlDriverFlags.RowCount = 4;
                    if (Driver0Checker != null) tlDriverFlags.SetRow(Driver0Checker, 0);
                    if (Driver0Label != null) tlDriverFlags.SetRow(Driver0Label, 0);
                    if (Driver7Checker != null) tlDriverFlags.SetRow(Driver7Checker, 1);
                    if (Driver7Label != null) tlDriverFlags.SetRow(Driver7Label, 1);
                    if (Driver8Checker != null) tlDriverFlags.SetRow(Driver8Checker, 2);
                    if (Driver8Label != null) tlDriverFlags.SetRow(Driver8Label, 2);
                    if (Driver9Checker != null) tlDriverFlags.SetRow(Driver9Checker, 3);
                    if (Driver9Label != null) tlDriverFlags.SetRow(Driver9Label, 3);
                    if (DriverSuppressionChecker != null) tlDriverFlags.SetRow(DriverSuppressionChecker, 0);
                    if (DriverSuppressionLabel != null) tlDriverFlags.SetRow(DriverSuppressionLabel, 0);
                }
            }
            finally
            {
                tlDriverFlags.ResumeLayout(performLayout: true);
            }
        }

        private void ApplyAlarmOccurrenceVisuals(UiThemePalette p)
        {
            if (IsDisposed) return;

            // An alarm takes precedence: a warning is styled as warning-only only when no alarm is
            // occurring.
            var isAlarm = _vm.IsAlarmOccurring;
            var isWarningOnly = !isAlarm && _vm.IsWarningOccurring;

            ThemeStylers.ApplyAlarmOccurrenceNo(AlarmOccurrenceNoLabel, p, isAlarm, isWarningOnly, _vm.Online);
            ThemeStylers.ApplyAlarmOccurrenceText(AlarmOccurrenceLabel, p, isAlarm, isWarningOnly, _vm.Online);
        }
        /// <summary>
        /// Group box titles follow the view's own foreground colour.
        /// </summary>
        private void ApplyGroupBoxTitleForeColor()
        {
            var fore = ForeColor;

            ApplyGroupBoxTitleForeColor(DriverStatusGroupBox, fore);
            ApplyGroupBoxTitleForeColor(DinStatusGroupBox, fore);
            ApplyGroupBoxTitleForeColor(AlarmOccurrenceGroupBox, fore);
            ApplyGroupBoxTitleForeColor(AlarmGroupBox, fore);
            ApplyGroupBoxTitleForeColor(LimitAlarmGroupBox, fore);
        }

        private static void ApplyGroupBoxTitleForeColor(GroupBox gb, Color fore)
        {
            if (gb == null) return;
            if (gb.ForeColor == fore) return;
            gb.ForeColor = fore;
            // The box is invalidated so its title repaints at once in the new colour.
            gb.Invalidate();
        }

        protected override bool TryGetPreferredFloatClientSize(out Size clientSize)
        {
            // A cached size is reused while _floatClientSizeCacheValid is set, so nothing is
            // measured again until the flag is cleared.
            if (_floatClientSizeCacheValid)
            {
                clientSize = _floatClientSizeCache;
                return clientSize.Width > 0 && clientSize.Height > 0;
            }

            // If detail is visible, measuring accurately requires computing required heights per group.
            // For stability, always use current detail visibility state (user controlled).
            var showDetail = _detailVisible && !IsDockedTopOrBottom();

            if (pnlBody == null || pnlBody.IsDisposed)
            {
                // Without a usable body panel, the design-time client size is used instead,
                // clamped to at least 1x1, and cached.
                clientSize = new Size(Math.Max(1, _designClientSize.Width), Math.Max(1, _designClientSize.Height));
                _floatClientSizeCache = clientSize;
                _floatClientSizeCacheValid = true;
                return true;
            }

            // Total height = header height + desired body height.
            var bodyDesired = GetHeaderClientHeight() + GetDesiredBodyHeight(showDetail);

            int outerWidth = GetPreferredClientWidth();

            // Both dimensions are clamped to at least 1, so the value stored in the cache is
            // always positive.
            clientSize = new Size(Math.Max(1, outerWidth), Math.Max(1, bodyDesired));
            _floatClientSizeCache = clientSize;
            _floatClientSizeCacheValid = true;
            return true;
        }

        /// <summary>
        /// Lock width to actual designer WinForms design width preventing width elongation.
        /// </summary>
        protected internal override int GetPreferredDockClientWidth()
        {
            if (IsDisposed) return Math.Max(1, ClientSize.Width);
            // The width is the design width rather than the measured width. A disposed view
            // reports its current width instead.
            return Math.Max(1, _designClientSize.Width);
        }

        /// <summary>
        /// Header height plus the desired body height for the current detail visibility.
        /// </summary>
        protected internal override int GetPreferredDockClientHeight()
        {
            // Uses the same header-plus-body sum as the float size, with the same rule about when
            // detail is included.
            if (IsDisposed) return Math.Max(1, ClientSize.Height);

            var showDetail = _detailVisible && !IsDockedTopOrBottom();
            return Math.Max(1, GetHeaderClientHeight() + GetDesiredBodyHeight(showDetail));
        }

        private int GetHeaderClientHeight()
        {
            // A missing header, or one not laid out yet, counts as 24 pixels so the total height
            // stays plausible.
            if (pnlHeader == null || pnlHeader.Height <= 0) return 24;
            return pnlHeader.Height;
        }

        private void RaisePreferredDockSizeChanged()
        {
            // Exceptions thrown by subscribers are swallowed, so raising the event never fails its
            // caller.
            try { PreferredDockSizeChanged?.Invoke(this, EventArgs.Empty); } catch { }
        }
    }
}
