/*
 * Fits the status panel to its header plus a collapsed or expanded body, toggles the detail and
 * alarm area, and fills labels with the current language's text. SetDetailVisible flips the flag,
 * clears the float size cache and changes control visibility inside a RedrawScope, then calls
 * ApplyToggleSize with force, which resizes either the floating window or the client area. When
 * the panel is docked top or bottom, the detail area is never shown. ApplyUiTextCore always sets
 * captions, but it refreshes values and layout only after the panel has been shown once. Header
 * connection text may arrive from another thread and is then marshalled with BeginInvoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using WeifenLuo.WinFormsUI.Docking;
namespace TalteVik.WinUI.Views
{
    
    public sealed partial class StatusView : DockChildBase
    {
        /// <summary>
        /// With force false, nothing happens when both width and height are already within
        /// FloatSizeToleranceHint of the target. This stops small rounding differences from causing
        /// repeated resizes.
        /// </summary>
        private void ApplyToggleSize(bool force)
        {
            if (IsDisposed) return;

            
            // Even when _detailVisible is true, docking at the top or bottom makes the height use
            // the collapsed body.
            bool wantDetail = _detailVisible && !IsDockedTopOrBottom();

            int headerH = GetHeaderClientHeight();
            int desiredClientHeight = headerH + GetDesiredBodyHeight(wantDetail);
            int desiredClientWidth = GetPreferredClientWidth();

            if (!force)
            {
                if (Math.Abs(ClientSize.Width - desiredClientWidth) <= FloatSizeToleranceHint &&
                    Math.Abs(ClientSize.Height - desiredClientHeight) <= FloatSizeToleranceHint)
                {
                    return;
                }
            }

            
            // A floating panel is sized through its FloatWindow, because the window's border and
            // caption must be added on top of the desired client size.
            if (DockState == DockState.Float)
            {
                var fw = DockHandler?.FloatPane?.FloatWindow;
                if (fw != null && !fw.IsDisposed)
                {
                    // The non-client size is the window size minus the panel size. For example, a
                    // 320x260 window around a 300x220 panel gives 20x40, so a desired client size
                    // of 300x180 becomes a form size of 320x220.
                    int nonClientW = fw.Width - Width;
                    int nonClientH = fw.Height - Height;

                    var desiredFormSize = new Size(desiredClientWidth + nonClientW, desiredClientHeight + nonClientH);

                    
                    if (fw.Size == desiredFormSize) return;

                    // Any exception from setting the size is swallowed, so the resize is best
                    // effort.
                    try { fw.Size = desiredFormSize; } catch { }
                    return;
                }
            }

            
            // A Document panel, or a Float panel without a usable float window, sets ClientSize
            // directly. Panels in any other dock state are left to the dock layout.
            if (DockState == DockState.Document || DockState == DockState.Float)
            {
                try { ClientSize = new Size(desiredClientWidth, desiredClientHeight); } catch { }
                return;
            }
        }

        private int GetPreferredClientWidth()
        {
            // The width is fixed at the design-time client width and clamped to at least 1.
            return Math.Max(1, _designClientSize.Width);
        }

        private int GetDesiredBodyHeight(bool includeDetail)
        {
            if (!includeDetail)
            {
                return GetCollapsedBodyHeight();
            }

            return GetExpandedBodyHeight();
        }

        /// <summary>
        /// Adds up Left and Top along the parent chain until it reaches pnlBody. For example, a
        /// control at (5,10) inside a panel at (20,30) in pnlBody gives (25,40). Returns
        /// Rectangle.Empty for a null control or one not inside pnlBody.
        /// </summary>
        private Rectangle GetBoundsRelativeToBody(Control control)
        {
            if (control == null || pnlBody == null)
            {
                return Rectangle.Empty;
            }

            var left = 0;
            var top = 0;
            Control? current = control;
            while (current != null && current != pnlBody)
            {
                left += current.Left;
                top += current.Top;
                current = current.Parent;
            }
            if (current != pnlBody)
            {
                return Rectangle.Empty;
            }

            return new Rectangle(left, top, control.Width, control.Height);
        }

        private void ToggleDetail()
        {
            SetDetailVisible(!_detailVisible);
        }

        private void SetDetailVisible(bool visible)
        {
            
            // Top or bottom docking always forces the collapsed state, whatever the caller asked
            // for.
            if (IsDockedTopOrBottom())
            {
                visible = false;
            }

            // Returning early when nothing changes avoids an unneeded redraw and resize.
            if (_detailVisible == visible)
            {
                return;
            }
            if (visible)
            {
                // The detail UI is built lazily the first time it is shown.
                EnsureDetailUiBuilt();
            }

            _detailVisible = visible;
            _floatClientSizeCacheValid = false;
            using (new NativeUser32.RedrawScope(GetToggleFreezeTarget()))
            {
                // While alarm display is suppressed, the detail controls stay hidden even though
                // the flag and the arrow change. ApplyToggleSize still uses _detailVisible, so the
                // panel takes the expanded height.
                var showDetailUi = visible && !_alarmDisplaySuppressedUi;
                if (tlDetailHost != null) tlDetailHost.Visible = showDetailUi;
                if (AlarmGroupBox != null) AlarmGroupBox.Visible = showDetailUi;
                if (LimitAlarmGroupBox != null) LimitAlarmGroupBox.Visible = showDetailUi;

                if (SubDisplayButton != null)
                {
                    SubDisplayButton.Text = visible ? "▲" : "▼";
                }

                if (showDetailUi)
                {
                    RelayoutDetailUi();
                }

                // Force skips the tolerance check, so the new height always applies.
                ApplyToggleSize(force: true);
            }

            // The suspended overlay is repositioned after the RedrawScope ends, once the size is
            // final.
            if (_alarmDisplaySuppressedUi)
            {
                UpdateAlarmSuspendedOverlayBounds();
            }
            RaisePreferredDockSizeChanged();
        }

        /// <summary>メイン接続ラベル。<see cref="ConnectionHeaderText.Normalize"/> 後の文言（空なら主デバイスの「（切断中）」）。</summary>
        public override void SetHeaderConnectionText(string? text)
        {
            if (IsDisposed) return;
            var norm = ConnectionHeaderText.Normalize(text);
            // The normalized text is stored before any marshalling, so the override is current
            // even if the UI update is deferred or lost.
            _headerConnOverride = norm;
            if (InvokeRequired)
            {
                try
                {
                    // If BeginInvoke throws, the exception is swallowed; the label is then not
                    // updated, but the stored override remains.
                    BeginInvoke(new Action(() =>
                    {
                        if (IsDisposed) return;
                        // Empty or whitespace text shows the disconnected caption instead.
                        if (lblConn != null) lblConn.Text = string.IsNullOrWhiteSpace(norm) ? DisconnectedParen : norm;
                        ApplyTitleText();
                    }));
                }
                catch { }
                return;
            }
            if (lblConn != null) lblConn.Text = string.IsNullOrWhiteSpace(norm) ? DisconnectedParen : norm;
            ApplyTitleText();
        }

        /// <summary>
        /// Only null or empty strings map to the wide dash; whitespace passes through unchanged.
        /// </summary>
        private static string Nz(string? s) => string.IsNullOrEmpty(s) ? DashWide : s;

        private static string DisconnectedParen => UiText.Status_Header_Disconnected_Paren;
        private static string DashWide => UiText.Common_DashWide;
        private static string OffText => UiText.Common_Off;

        protected override void ApplyUiTextCore()
        {
            ApplyTitleText();

            DriverStatusGroupBox.Text = UiText.StatusView_Group_DriverStatus;
            DinStatusGroupBox.Text = UiText.StatusView_Group_DinStatus;
            chkAbsChk.Text = UiText.StatusView_Group_AbsChk;
            AlarmOccurrenceGroupBox.Text = UiText.StatusView_Group_AlarmOccurrence;
            AlarmGroupBox.Text = UiText.StatusView_Group_AlarmDetails;
            LimitAlarmGroupBox.Text = UiText.StatusView_Group_LimitAlarmDetails;

            Driver0Label.Text = UiText.StatusView_DriverLabel_ServoOn;
            Driver7Label.Text = UiText.StatusView_DriverLabel_InternalCommandActive;
            Driver8Label.Text = UiText.StatusView_DriverLabel_InPosition;
            Driver9Label.Text = UiText.StatusView_DriverLabel_GraphCapturing;

            // History numbers and unit labels are the same in every language.
            AlarmHistory1TitleLabel.Text = "1.";
            AlarmHistory2TitleLabel.Text = "2.";
            AlarmHistory3TitleLabel.Text = "3.";
            AlarmHistory4TitleLabel.Text = "4.";
            AlarmHistory5TitleLabel.Text = "5.";

            CurrentSpeedUnitLabel.Text = "rpm";
            CommandCurrentUnitLabel.Text = "Arms";
            NowCurrentUnitLabel.Text = "Arms";

            ApplyStatusTitleLayoutForLanguage();

            RefreshDetailUiTextIfBuilt();

            // Before the first show, only the text is applied; values, layout and resizing wait.
            if (!_shownOnce)
            {
                return;
            }

            ApplyVmToUi();
            using (new NativeUser32.RedrawScope(GetToggleFreezeTarget()))
            {
                if (_detailVisible)
                {
                    RelayoutDetailUi();
                }
                // Without force, the panel resizes only if the new text changed the size beyond
                // the tolerance.
                ApplyToggleSize(force: false);
                UpdateDinRootLayout();
            }
            RaisePreferredDockSizeChanged();
        }

        private void ApplyStatusTitleLayoutForLanguage()
        {
            // English uses EnglishMetricTitleFont, and every other language uses
            // _metricTitleDefaultFont.
            var metricTitleFont = this.Language.Current == UiLanguage.English ? EnglishMetricTitleFont : _metricTitleDefaultFont;

            ApplyMetricTitle(CommandPositionTitleJpnLabel, UiText.StatusView_Title_CommandPosition, metricTitleFont);
            ApplyMetricTitle(PositionDeltaTitleJpnLabel, UiText.StatusView_Title_PositionError, metricTitleFont);
            ApplyMetricTitle(CommandCurrentTitleJpnLabel, UiText.StatusView_Title_CommandCurrent, metricTitleFont);
            ApplyMetricTitle(CurrentPositionTitleJpnLabel, UiText.StatusView_Title_CurrentPosition, metricTitleFont);
            ApplyMetricTitle(CurrentSpeedTitleJpnLabel, UiText.StatusView_Title_CurrentSpeed, metricTitleFont);
            ApplyMetricTitle(NowCurrentTitleJpnLabel, UiText.StatusView_Title_ActualCurrent, metricTitleFont);
        }

        private void ApplyMetricTitle(Label label, string text, Font font)
        {
            SetTextIfChanged(label, text);
            SetFontIfChanged(label, font);
        }

        protected override void Dispose(bool disposing)
        {
            // The designer components are released only on an explicit dispose, not during
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                _detailToolTip?.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
