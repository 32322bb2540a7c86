/*
 * Mirrors a servo drive's live state from a StatusViewModel onto labels, flag chips, DIN toggle
 * buttons and alarm/limit rows, and folds or unfolds a detail area. Each StateChanged from the
 * view model is passed to RequestUiWork as a full ApplyVmToUi refresh, and theme changes recolour
 * the same controls from the current view model values. Body heights are measured from the
 * laid-out controls. A dock-state change or first show raises PreferredDockSizeChanged. Docking at
 * top or bottom always forces the detail area closed. Developer mode decides whether the abs-check
 * controls appear and whether the DIN area scrolls. Closing the form unsubscribes from the view
 * model and disposes it.
 */
using TalteVik.Domain.Runtime;
using TalteVik.Domain.StaticValues;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TalteVik.WinUI.Views
{
    public sealed partial class StatusView : DockChildBase
    {
        /// <summary>
        /// The view owns this view model for its whole life: OnFormClosed disposes it.
        /// </summary>
        private readonly StatusViewModel _vm;
        /// <summary>
        /// Set only after StateChanged is subscribed; ApplyThemeCore and DIN clicks do nothing
        /// view-model related while it is false.
        /// </summary>
        private bool _vmReady;

        /// <summary>
        /// Fallback for the collapsed body height when tlBodyRoot or SubDisplayButton is missing:
        /// this height minus the header height.
        /// </summary>
        private readonly Size _designClientSize;
        private readonly Font _metricTitleDefaultFont;

        /// <summary>
        /// False means folded; ForceDockedCollapsedDetail resets it whenever the panel is docked at
        /// top or bottom.
        /// </summary>
        private bool _detailVisible;

        private string _headerConnOverride;

        private bool _shownOnce;
        /// <summary>
        /// Interlocked flag, 0 when idle and 1 while a DIN toggle is awaited; clicks arriving while
        /// it is 1 are dropped, not queued.
        /// </summary>
        private int _dinToggleBusy;
        /// <summary>
        /// True only while code itself changes chkAbsChk through SetCheckedIfChanged, so those
        /// changes can be told apart from user clicks.
        /// </summary>
        private bool _absChkUiSync;

        /// <summary>팝아웃 창에서 예약 리사이징용으로 마지막으로 알려진 "확장" DockBody 클라이언트 크기(힌트).</summary>
        private Size _floatClientSizeCache;
        /// <summary>
        /// Cleared on every dock-state change, so a cached size never outlives the dock state it
        /// was taken in.
        /// </summary>
        private bool _floatClientSizeCacheValid;

        private Label _lblAlarmSuspendedOverlay;

        private bool _alarmDisplaySuppressedUi;

        /// <summary>생성 시점의 DriverStatus 그룹 크기(높이가 0이면 Empty).</summary>
        private Size _driverStatusCapturedSize;

        private const int FloatSizeToleranceHint = 20;

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tlRoot;
        private Panel pnlHeader;
        private Label lblConn;
        private Panel pnlBody;
        private TableLayoutPanel tlBodyRoot;
        private TableLayoutPanel tlTopRoot;
        private TableLayoutPanel tlTopLeft;
        private TableLayoutPanel tlTopRight;
        private TableLayoutPanel tlMiddleRoot;
        private TableLayoutPanel tlToggleHost;
        private TableLayoutPanel tlDetailHost;
        private Label PositionDeltaLabel;
        private TableLayoutPanel CurrentSpeedValuePanel;
        private Label CurrentSpeedLabel;
        private Label CurrentSpeedUnitLabel;
        private Label CurrentPositionLabel;
        private Label CommandPositionLabel;
        private TableLayoutPanel CommandCurrentValuePanel;
        private Label CommandCurrentLabel;
        private Label CommandCurrentUnitLabel;
        private TableLayoutPanel NowCurrentValuePanel;
        private Label NowCurrentLabel;
        private Label NowCurrentUnitLabel;
        private Label CommandPositionTitleJpnLabel;
        private Label PositionDeltaTitleJpnLabel;
        private Label CommandCurrentTitleJpnLabel;
        private Label CurrentPositionTitleJpnLabel;
        private Label CurrentSpeedTitleJpnLabel;
        private Label NowCurrentTitleJpnLabel;
        private GroupBox DriverStatusGroupBox;
        private Label Driver0Checker;
        private Label Driver0Label;
        private Label Driver7Checker;
        private Label Driver7Label;
        private Label Driver8Checker;
        private Label Driver8Label;
        private Label Driver9Checker;
        private Label Driver9Label;
        private Label DriverSuppressionChecker;
        private Label DriverSuppressionLabel;
        private Label Driver4Checker;
        private Label Driver5_6Checker;
        private GroupBox DinStatusGroupBox;
        private Label Din1Label;
        private Label Din2Label;
        private Label Din3Label;
        private Label Din4Label;
        private Button Din1Button;
        private Button Din2Button;
        private Button Din3Button;
        private Button Din4Button;
        private Label Din1StsLabel;
        private Label Din2StsLabel;
        private Label Din3StsLabel;
        private Label Din4StsLabel;
        private CheckBox chkAbsChk;
        private Button btnAbsChkStart;
        private Button btnAbsChkCancel;
        private TableLayoutPanel tlAbsChkButtons;
        private GroupBox AlarmOccurrenceGroupBox;
        private Label AlarmOccurrenceNoLabel;
        private Label AlarmOccurrenceLabel;
        private Label AlarmHistory1TitleLabel;
        private Label AlarmHistory2TitleLabel;
        private Label AlarmHistory3TitleLabel;
        private Label AlarmHistory4TitleLabel;
        private Label AlarmHistory5TitleLabel;
        private Label AlarmHistory1Label;
        private Label AlarmHistory2Label;
        private Label AlarmHistory3Label;
        private Label AlarmHistory4Label;
        private Label AlarmHistory5Label;
        private Button SubDisplayButton;
        private GroupBox AlarmGroupBox;
        private GroupBox LimitAlarmGroupBox;
        private TableLayoutPanel tlDriverRoot;
        private TableLayoutPanel tlDriverFlags;
        private TableLayoutPanel tlDriverChips;
        private Panel pnlDinScroll;
        private TableLayoutPanel tlDinRoot;
        private TableLayoutPanel tlAlarmOccurrenceRoot;
        private TableLayoutPanel tlAlarmCurrent;
        private TableLayoutPanel tlAlarmHistory;

        /// <summary>
        /// Order matters: the designer builds controls before sizes and fonts are captured, and the
        /// view model is wired before developer-mode UI is applied, since that step reads and may
        /// reset the view model's abs-check mode.
        /// </summary>
        public StatusView(StatusViewModel vm)
        {
            // A null view model fails here, before any control is created.
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));

            InitializeComponent();

            // With an empty client area the outer size is used, each side clamped to at least 1;
            // for example Width 300, Height 0 gives 300×1.
            _designClientSize = ClientSize.Width > 0 && ClientSize.Height > 0
                ? ClientSize
                : new Size(Math.Max(1, Width), Math.Max(1, Height));
            _metricTitleDefaultFont = CommandPositionTitleJpnLabel.Font;
            _detailVisible = false;
            _headerConnOverride = string.Empty;

            // Subscribed before _vmReady is set, so no state change can arrive before the view is
            // wired.
            _vm.StateChanged += Vm_StateChanged;
            _vmReady = true;

            SubDisplayButton.Click += SubDisplayButton_Click;
            Din1Button.Click += DinButton_Click;
            Din2Button.Click += DinButton_Click;
            Din3Button.Click += DinButton_Click;
            Din4Button.Click += DinButton_Click;
            chkAbsChk.CheckedChanged += chkAbsChk_CheckedChanged;
            btnAbsChkStart.Click += btnAbsChkStart_Click;
            btnAbsChkCancel.Click += btnAbsChkCancel_Click;
            // These buttons and the checkbox never take keyboard focus; the dock and show handlers
            // also clear ActiveControl.
            Din1Button.TabStop = false;
            Din2Button.TabStop = false;
            Din3Button.TabStop = false;
            Din4Button.TabStop = false;
            chkAbsChk.TabStop = false;
            btnAbsChkStart.TabStop = false;
            btnAbsChkCancel.TabStop = false;
            if (pnlDinScroll != null)
            {
                pnlDinScroll.SizeChanged += pnlDinScroll_SizeChanged;
            }
            // Sets abs-check visibility and DIN AutoScroll first; UpdateDinRootLayout then sizes
            // tlDinRoot for that mode.
            ApplyDeveloperModeAbsChkUi();
            UpdateDinRootLayout();

            if (DriverStatusGroupBox != null)
            {
                // Captured only when the group has height; otherwise the field keeps its default
                // empty size.
                if (DriverStatusGroupBox.Size.Height > 0)
                {
                    _driverStatusCapturedSize = DriverStatusGroupBox.Size;
                }
            }

            DockStateChanged += StatusView_DockStateChanged;
            Shown += StatusView_Shown;
            FormClosed += StatusView_FormClosed;
        }
        /// <summary>
        /// Raised through RaisePreferredDockSizeChanged after every dock-state change and after the
        /// view is shown.
        /// </summary>
        internal event EventHandler PreferredDockSizeChanged;

        /// <summary>
        /// 접힘 상태 DockBody 클라이언트 높이(요약에서 계산).
        /// </summary>
        private int GetCollapsedBodyHeight()
        {
            // Normalizes the toggle button first so its final height is part of the measurement.
            NormalizeSubDisplayToggleLayout();
            // Rough estimate used only if measuring fails: for example tlBodyRoot.Top 0 and a
            // button bottom of 34 give 40.
            int fallback = (tlBodyRoot != null && SubDisplayButton != null)
                ? Math.Max(1, tlBodyRoot.Top + SubDisplayButton.Bottom + 6)
                : Math.Max(1, _designClientSize.Height - GetHeaderClientHeight());

            // The measured bottom of the toggle button plus 6px padding wins whenever its bounds
            // can be measured.
            return GetBodyBottomHeight(SubDisplayButton, fallback);
        }

        /// <summary>
        /// Fixes the toggle button and its host row to one height, max(28, text height + vertical
        /// padding + 8): 15px text with no padding gives 28, 24px text with 4px padding gives 36.
        /// Sizes are written only when they differ, then layout is forced on the body so callers
        /// measure final bounds.
        /// </summary>
        private void NormalizeSubDisplayToggleLayout()
        {
            if (tlToggleHost == null || SubDisplayButton == null)
            {
                return;
            }

            int textHeight = TextRenderer.MeasureText(SubDisplayButton.Text, SubDisplayButton.Font).Height;
            int buttonHeight = Math.Max(28, textHeight + SubDisplayButton.Padding.Vertical + 8);

            if (SubDisplayButton.MinimumSize.Height != buttonHeight)
            {
                SubDisplayButton.MinimumSize = new Size(0, buttonHeight);
            }
            if (tlToggleHost.MinimumSize.Height != buttonHeight)
            {
                tlToggleHost.MinimumSize = new Size(0, buttonHeight);
            }
            // Row 0 must be AutoSize so the row grows to the button's minimum height instead of
            // clipping it.
            if (tlToggleHost.RowStyles.Count == 0)
            {
                tlToggleHost.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            else if (tlToggleHost.RowStyles[0].SizeType != SizeType.AutoSize)
            {
                tlToggleHost.RowStyles[0] = new RowStyle(SizeType.AutoSize);
            }

            // Layout is forced only on controls whose handles exist; before that the designer
            // bounds are used as they are.
            if (pnlBody != null && pnlBody.IsHandleCreated)
            {
                pnlBody.PerformLayout();
            }
            if (tlBodyRoot != null && tlBodyRoot.IsHandleCreated)
            {
                tlBodyRoot.PerformLayout();
            }
        }

        /// <summary>
        /// 확장 상태 DockBody 클라이언트 높이(상세 패널 표시 후 요약에서 계산).
        /// </summary>
        private int GetExpandedBodyHeight()
        {
            // The collapsed height is the floor, so the expanded height is never smaller.
            int fallback = GetCollapsedBodyHeight();

            // With the detail host missing or hidden there is nothing extra to measure, so
            // expanded equals collapsed.
            if (tlBodyRoot == null || tlDetailHost == null || !tlDetailHost.Visible)
            {
                return fallback;
            }

            // Estimate from tlBodyRoot coordinates, used only if the detail host's bounds cannot
            // be measured.
            int expandedUsingTlBody = Math.Max(
                fallback,
                tlBodyRoot.Top + tlDetailHost.Bottom + 6);

            // For example collapsed 40 and a detail host ending 300px into the body give max(40,
            // 306) = 306.
            return Math.Max(
                fallback,
                GetBodyBottomHeight(tlDetailHost, expandedUsingTlBody));
        }

        /// <summary>
        /// Forces layout on the body and its root table, maps the control's bounds into body
        /// coordinates through GetBoundsRelativeToBody and returns their bottom plus 6px, at least
        /// 1. A missing control or body, an empty rectangle or a non-positive height returns the
        /// caller's fallback.
        /// </summary>
        private int GetBodyBottomHeight(Control control, int fallback)
        {
            if (control == null || pnlBody == null)
            {
                return fallback;
            }

            if (pnlBody.IsHandleCreated)
            {
                pnlBody.PerformLayout();
            }

            if (tlBodyRoot != null && tlBodyRoot.IsHandleCreated)
            {
                tlBodyRoot.PerformLayout();
            }

            // An empty rectangle or one with no height means the control is not yet laid out, so
            // the fallback is used.
            Rectangle controlBounds = GetBoundsRelativeToBody(control);
            if (controlBounds == Rectangle.Empty || controlBounds.Height <= 0)
            {
                return fallback;
            }

            const int bodyBottomPadding = 6;
            return Math.Max(1, controlBounds.Bottom + bodyBottomPadding);
        }

        /// <summary>
        /// Check and text labels for the alarm and limit rows; they start empty so loops over them
        /// do nothing before the rows are built.
        /// </summary>
        private Label[] _alarmChk = Array.Empty<Label>();
        private Label[] _alarmTxt = Array.Empty<Label>();
        private Label[] _limitChk = Array.Empty<Label>();
        private Label[] _limitTxt = Array.Empty<Label>();

        /// <summary>현재 그리드·히스토리에서 사용하는 언어+ShowAll에 따른 알람 카탈로그 정의 순서(비트↔행 수 일치).</summary>
        private AlarmDefinitionCatalog.Def[] _activeAlarmDefs = Array.Empty<AlarmDefinitionCatalog.Def>();
        private AlarmDefinitionCatalog.Def[] _activeLimitDefs = Array.Empty<AlarmDefinitionCatalog.Def>();

        /// <summary>DockBody UI가 구축됐는지 여부.</summary>
        private bool _detailUiBuilt;

        private bool _relayoutDetailUiBusy;

        /// <summary>마지막으로 그리드를 구축한 펌웨어 브랜치.</summary>
        private TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch _lastBuiltBranch;
        /// <summary>마지막으로 드라이버 플래그(4/5-6/SuppressionZone)에 적용한 FwBranch(無変更時に上書き抑制)</summary>
        private TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch _lastDriverFlagsBranch;

        /// <summary>
        /// Returns at once when disposed. The base theme and group titles come first, then the two
        /// fixed driver chips take the command-bar background and main foreground; colours are
        /// written only when they differ.
        /// </summary>
        public override void ApplyThemeCore(UiThemePalette p)
        {
            if (IsDisposed)
            {
                return;
            }

            base.ApplyThemeCore(p);
            ApplyGroupBoxTitleForeColor();

            if (Driver4Checker != null)
            {
                if (Driver4Checker.BackColor != p.CommandBar_Back)
                {
                    Driver4Checker.BackColor = p.CommandBar_Back;
                }
                if (Driver4Checker.ForeColor != p.All_Fore)
                {
                    Driver4Checker.ForeColor = p.All_Fore;
                }
            }
            if (Driver5_6Checker != null)
            {
                if (Driver5_6Checker.BackColor != p.CommandBar_Back)
                {
                    Driver5_6Checker.BackColor = p.CommandBar_Back;
                }
                if (Driver5_6Checker.ForeColor != p.All_Fore)
                {
                    Driver5_6Checker.ForeColor = p.All_Fore;
                }
            }

            // Everything below reads view-model state, so it waits until the constructor has wired
            // the view model.
            if (!_vmReady)
            {
                return;
            }

            // 1) 鮮度(Live/Recent/Manual)と SvState→BadgeTone を反映(信号燈の状態色のみ実施)
            ApplyStatusLamps(p);
            ApplyAlarmOccurrenceVisuals(p);

            // 2) 알람/리밋 비트를 재바인딩하여 정상 클리어 시 정상 색상으로 복구
            ApplyAlarmLimitBits(_vm.AlarmBits, _vm.LimitBits);

            // 3) 서보 OFF 시 텔레메트리 라벨은 색 대신 "-"로 표시
            ApplyServoOffTelemetryVisuals();

            ApplyDinButtonVisuals();
            ApplyDinStateLabelVisuals();
        }

        private void StatusView_DockStateChanged(object sender, EventArgs e)
        {
            OnDockStateChanged();
        }

        private void StatusView_Shown(object sender, EventArgs e)
        {
            OnShown();
        }

        private void StatusView_FormClosed(object sender, FormClosedEventArgs e)
        {
            OnFormClosed();
        }

        private void SubDisplayButton_Click(object sender, EventArgs e)
        {
            ToggleDetail();
        }

        /// <summary>
        /// Maps the clicked button to DIN 1–4; any other sender gives 0 and is ignored.
        /// </summary>
        private async void DinButton_Click(object sender, EventArgs e)
        {
            int dinNo = sender == Din1Button ? 1
                : sender == Din2Button ? 2
                : sender == Din3Button ? 3
                : sender == Din4Button ? 4 : 0;

            if (dinNo == 0)
            {
                return;
            }

            await HandleDinButtonClickAsync(dinNo);
        }
        /// <summary>
        /// Interlocked.Exchange returns the previous value, so a nonzero result means a toggle is
        /// still running and this click is dropped. ConfigureAwait(true) continues on the UI
        /// context, and the finally block clears the flag even if ToggleDinAsync throws.
        /// </summary>
        private async Task HandleDinButtonClickAsync(int dinNo)
        {
            if (IsDisposed || !_vmReady)
            {
                return;
            }

            if (Interlocked.Exchange(ref _dinToggleBusy, 1) != 0)
            {
                return;
            }

            try
            {
                await _vm.ToggleDinAsync(dinNo).ConfigureAwait(true);
            }
            finally
            {
                Interlocked.Exchange(ref _dinToggleBusy, 0);
            }
        }

        /// <summary>
        /// Calls from another thread are reposted to the UI thread with BeginInvoke, and failures
        /// while the handle is going away are swallowed. On the UI thread it forces top/bottom
        /// docks collapsed, drops the float size cache, resizes the toggle for Document and Float,
        /// clears focus, redoes the DIN layout and raises PreferredDockSizeChanged.
        /// </summary>
        private void OnDockStateChanged()
        {
            if (IsDisposed || Disposing)
            {
                return;
            }
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(OnDockStateChanged));
                }
                catch
                {
                    // ignore invalid-handle races during close/disposal.
                }
                return;
            }
            if (IsDisposed || Disposing)
            {
                return;
            }

            if (IsDockedTopOrBottom())
            {
                ForceDockedCollapsedDetail();
            }

            _floatClientSizeCacheValid = false;
            if (DockState == WeifenLuo.WinFormsUI.Docking.DockState.Document || DockState == WeifenLuo.WinFormsUI.Docking.DockState.Float)
            {
                ApplyToggleSize(false);
            }

            ActiveControl = null;
            UpdateDinRootLayout();
            RaisePreferredDockSizeChanged();
        }

        private bool IsDockedTopOrBottom()
        {
            return DockState == WeifenLuo.WinFormsUI.Docking.DockState.DockTop
                || DockState == WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;
        }

        /// <summary>
        /// Hides the detail host and both alarm groups and shows the expand arrow. It does not
        /// raise a size change; both callers do that afterwards.
        /// </summary>
        private void ForceDockedCollapsedDetail()
        {
            _detailVisible = false;
            if (tlDetailHost != null)
            {
                tlDetailHost.Visible = false;
            }
            if (AlarmGroupBox != null)
            {
                AlarmGroupBox.Visible = false;
            }
            if (LimitAlarmGroupBox != null)
            {
                LimitAlarmGroupBox.Visible = false;
            }
            if (SubDisplayButton != null)
            {
                SubDisplayButton.Text = "▼";
            }
        }

        /// <summary>
        /// First-show sequence: collapse when docked at top or bottom, lay out titles for the
        /// language, push all view-model state into the UI, clear focus, size the DIN area, scroll
        /// it to the top, then announce the preferred size.
        /// </summary>
        private void OnShown()
        {
            if (IsDisposed)
            {
                return;
            }

            // Set on first show.
            _shownOnce = true;

            if (IsDockedTopOrBottom())
            {
                ForceDockedCollapsedDetail();
            }

            ApplyStatusTitleLayoutForLanguage();
            ApplyVmToUi();
            ActiveControl = null;
            UpdateDinRootLayout();
            ResetDinScrollToTop();
            RaisePreferredDockSizeChanged();
        }


        /// <summary>
        /// In developer mode the checkbox shows, and the start/cancel buttons show only while the
        /// view model is in abs-check mode. Outside developer mode the DIN area stops scrolling,
        /// the checkbox is unchecked and any active abs-check mode is switched off.
        /// </summary>
        private void ApplyDeveloperModeAbsChkUi()
        {
            bool devMode = DeveloperModeContext.IsEnabled;

            if (chkAbsChk != null)
            {
                SetVisibleIfChanged(chkAbsChk, devMode);
            }

            if (tlAbsChkButtons != null)
            {
                SetVisibleIfChanged(tlAbsChkButtons, devMode && _vm.IsAbsChkMode);
            }

            if (pnlDinScroll != null && pnlDinScroll.AutoScroll != devMode)
            {
                pnlDinScroll.AutoScroll = devMode;
            }

            if (!devMode)
            {
                if (pnlDinScroll != null && pnlDinScroll.AutoScrollMinSize != Size.Empty)
                {
                    pnlDinScroll.AutoScrollMinSize = Size.Empty;
                }

                // Both branches uncheck the box; only this one also takes the view model out of
                // abs-check mode.
                if (_vmReady && _vm.IsAbsChkMode)
                {
                    // The flag marks the uncheck as done by code; finally clears it even if the
                    // setter throws.
                    _absChkUiSync = true;
                    try
                    {
                        SetCheckedIfChanged(chkAbsChk, false);
                    }
                    finally
                    {
                        _absChkUiSync = false;
                    }

                    _vm.SetAbsChkUiMode(false);
                }
                else
                {
                    _absChkUiSync = true;
                    try
                    {
                        SetCheckedIfChanged(chkAbsChk, false);
                    }
                    finally
                    {
                        _absChkUiSync = false;
                    }
                }
            }
        }

        private void ResetDinScrollToTop()
        {
            if (pnlDinScroll == null || pnlDinScroll.IsDisposed)
            {
                return;
            }

            try
            {
                // Point.Empty scrolls back to the top-left; errors while the panel is closing are
                // swallowed.
                pnlDinScroll.AutoScrollPosition = Point.Empty;
            }
            catch
            {
                // ignore layout race on closing/disposal
            }
        }

        private void pnlDinScroll_SizeChanged(object sender, EventArgs e)
        {
            UpdateDinRootLayout();
        }

        /// <summary>
        /// Clears min/max size limits on tlDinRoot so the width set here holds. Outside developer
        /// mode the table just matches the viewport width and nothing scrolls. In developer mode,
        /// content taller than the viewport loses a scrollbar's width, and the scroll extent is the
        /// height measured at that narrower width. Example: viewport 300×200, preferred height 350,
        /// bar 17 gives width 283.
        /// </summary>
        private void UpdateDinRootLayout()
        {
            if (pnlDinScroll == null || tlDinRoot == null)
            {
                return;
            }
            if (pnlDinScroll.IsDisposed || tlDinRoot.IsDisposed)
            {
                return;
            }

            bool devMode = DeveloperModeContext.IsEnabled;
            if (pnlDinScroll.AutoScroll != devMode)
            {
                pnlDinScroll.AutoScroll = devMode;
            }

            // Clamped so a collapsed panel never gives a negative width.
            int viewportWidth = Math.Max(0, pnlDinScroll.ClientSize.Width);
            if (tlDinRoot.MinimumSize != Size.Empty)
            {
                tlDinRoot.MinimumSize = Size.Empty;
            }
            if (tlDinRoot.MaximumSize != Size.Empty)
            {
                tlDinRoot.MaximumSize = Size.Empty;
            }

            if (!devMode)
            {
                if (tlDinRoot.Width != viewportWidth)
                {
                    tlDinRoot.Width = viewportWidth;
                }
                if (pnlDinScroll.AutoScrollMinSize != Size.Empty)
                {
                    pnlDinScroll.AutoScrollMinSize = Size.Empty;
                }
                return;
            }

            var preferred = tlDinRoot.GetPreferredSize(new Size(viewportWidth, 0));
            if (preferred.Height > pnlDinScroll.ClientSize.Height)
            {
                // Narrows the content so it fits beside the vertical scrollbar instead of under
                // it.
                viewportWidth = Math.Max(0, viewportWidth - SystemInformation.VerticalScrollBarWidth);
            }

            if (tlDinRoot.Width != viewportWidth)
            {
                tlDinRoot.Width = viewportWidth;
            }

            // Measured again because a narrower width can wrap and grow the height; width 0 keeps
            // scrolling vertical only.
            var minSize = new Size(0, Math.Max(0, tlDinRoot.GetPreferredSize(new Size(viewportWidth, 0)).Height));
            if (pnlDinScroll.AutoScrollMinSize != minSize)
            {
                pnlDinScroll.AutoScrollMinSize = minSize;
            }
        }

        /// <summary>
        /// Unsubscribes first so no refresh runs against a disposed view model, then disposes it.
        /// Each step swallows its own failure, so dispose is still tried even if unsubscribing
        /// throws.
        /// </summary>
        private void OnFormClosed()
        {
            try
            {
                _vm.StateChanged -= Vm_StateChanged;
            }
            catch
            {
                // ignore unsubscribe failure on close
            }

            try
            {
                _vm.Dispose();
            }
            catch
            {
                // ignore ViewModel dispose failure on close
            }
        }

        /// <summary>
        /// The handler touches no controls itself; the full ApplyVmToUi refresh goes through
        /// RequestUiWork.
        /// </summary>
        private void Vm_StateChanged(object sender, EventArgs e)
        {
            RequestUiWork(ApplyVmToUi);
        }
    }
}
