/*
 * Shows a firmware update panel that follows a FirmUpdateViewModel. Every PropertyChanged from the
 * view model goes to UiApplyVm, which resets button enablement, progress and status text and sends
 * a deduplicated footer event to the host. The start buttons first check that each selected path
 * ends in .bin and exists. They then await the view model's update call and pass it callbacks that
 * show reset prompts or, for MC300, poll serial ports for the write port and fall back to a
 * port-picker dialog. After the result dialog the view closes itself. Layout sizes are recomputed
 * from the font height once the designer code has run, and three file paths are saved by slot
 * index each time their text boxes change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.Language;
using TalteVik.WinUI.Language;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// Overrides ApplyUiTextCore and SetHeaderConnectionText from DockChildBase. The view model is
    /// required and stays the same for the life of the view.
    /// </summary>
    public class FirmUpdateView : DockChildBase
    {
        /// <summary>
        /// Supplies busy state, target kind, status text, progress and port names. It is assigned
        /// once in the constructor and is never null after that.
        /// </summary>
        private readonly FirmUpdateViewModel _vm;
        /// <summary>
        /// Works with _lastFooterText and _lastFooterProgress to remember the last values sent
        /// through FooterStatusChanged, so that repeated identical footer updates are suppressed.
        /// </summary>
        private bool _lastFooterBusy;

        // ★ 追加：ヘッダー表示のトークン（置換で "ONLINE" / "--" が残っても素直に更新する）
        private const string ConnTokenOffline = "OFFLINE";
        /// <summary>
        /// SetHeaderConnectionText compares both tokens case-insensitively. A text that is exactly
        /// one of them is shown as-is. Otherwise every occurrence is removed from the text.
        /// </summary>
        private const string ConnTokenOnline = "ONLINE";

        // ★ TARGET素直化：表示テキストは "MC200"/"MC300"
        private const string TargetTextMc200 = "MC200";
        /// <summary>
        /// ApplyTargetUi picks this text only when _vm.IsMc300 is true. Every other target shows
        /// MC200.
        /// </summary>
        private const string TargetTextMc300 = "MC300";

        /// <summary>
        /// Disposed in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer? components;
        private Panel pnlHeader;
        private Label lblConn;
        private TableLayoutPanel root;
        private Panel pnlTop;
        private TableLayoutPanel tlTop;
        private Label lblTargetValue;
        private Button btnChangeTarget;
        private Panel pnlGuide;
        private Label lblGuideText;
        private Panel pnlUpdateHost;
        /// <summary>
        /// Shown only in developer mode and only for MC200. In every other case ApplyUpdateModeUi
        /// hides it and moves userLayout straight into pnlUpdateHost.
        /// </summary>
        private TabControl tabUpdate;
        private TabPage tabPageUser;
        private TabPage tabPageSingle;
        private TableLayoutPanel userLayout;
        private TableLayoutPanel userFilesLayout;
        private Label lblUserBin;
        private TextBox tbUserBin;
        private Button btnBrowseUserBin;
        private Button btnStartUser;
        private TableLayoutPanel singleLayout;
        private TableLayoutPanel singleFilesLayout;
        private Label lblIspBin;
        private TextBox tbIspBin;
        private Button btnBrowseIspBin;
        private Label lblMainBin;
        private TextBox tbMainBin;
        private Button btnBrowseMainBin;
        /// <summary>
        /// Its Checked value is passed as useM4KnConfig when a Single update starts. It is disabled
        /// while busy.
        /// </summary>
        private CheckBox chkM4Kn;
        private Button btnStartSingle;
        private Panel pnlStatus;
        private TableLayoutPanel tlStatus;
        /// <summary>
        /// Visible only while the view model is busy. Its value is clamped to 0–100 in UiApplyVm.
        /// </summary>
        private ProgressBar progress;
        private TableLayoutPanel tlStatusText;
        /// <summary>
        /// Always hidden: ApplyCompactStatusUi hides it and UiApplyVm clears its text on every
        /// refresh.
        /// </summary>
        private Label lblPhase;
        private Label lblStatus;
        private TableLayoutPanel tlUserButtons;
        /// <summary>
        /// Stays enabled even while busy, because the same click either cancels a running update or
        /// asks for a target change.
        /// </summary>
        private Button btnCancel;
        private TableLayoutPanel tlSingleButtons;
        private Button btnCancelSingle;

        /// <summary>
        /// Passes the view model's busy flag through unchanged.
        /// </summary>
        public bool IsBusy => _vm.IsBusy;

        /// <summary>
        /// Raised only when the text, busy flag or clamped progress differs from the last values
        /// sent. Exceptions from handlers are swallowed.
        /// </summary>
        public event EventHandler<FooterStatusChangedEventArgs>? FooterStatusChanged;
        /// <summary>
        /// Raised only when idle. This view does not switch the target on this path; the switch
        /// happens when ChangeTargetKind is called.
        /// </summary>
        public event EventHandler? ChangeTargetRequested;

        /// <summary>
        /// Applies localized strings to the title and buttons, and copies the title into TabText so
        /// the dock tab shows the same text. The null checks let it run safely before the controls
        /// exist.
        /// </summary>
        protected override void ApplyUiTextCore()
        {
            Text = TalteVik.WinUI.Language.UiText.View_FirmUpdate_Title;
            base.TabText = Text;

            if (btnStartUser != null) btnStartUser.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Button_Start;
            if (btnBrowseUserBin != null) btnBrowseUserBin.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Button_Browse;
            if (btnChangeTarget != null) btnChangeTarget.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Button_ChangeTarget;
            if (btnCancel != null) btnCancel.Text = AppText.Common_Button_Cancel;
            if (btnCancelSingle != null) btnCancelSingle.Text = AppText.Common_Button_Cancel;
            if (btnStartSingle != null) btnStartSingle.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Button_StartSingle;
            if (btnBrowseIspBin != null) btnBrowseIspBin.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Button_Browse;
            if (btnBrowseMainBin != null) btnBrowseMainBin.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Button_Browse;

            if (tabPageUser != null) tabPageUser.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Tab_User;
            if (tabPageSingle != null) tabPageSingle.Text = TalteVik.WinUI.Language.UiText.FirmUpdateView_Tab_Single;
        }

        /// <summary>
        /// The order matters here. Controls must exist before handlers are attached, and the file
        /// handlers are wired before the saved paths are restored. Layout is sized before the
        /// target-specific re-hosting, and a full sync with the view model comes last.
        /// </summary>
        public FirmUpdateView(FirmUpdateViewModel vm)
        {
            InitializeComponent();

            _vm = vm ?? throw new ArgumentNullException(nameof(vm));

            // ViewModel → UI 反映
            _vm.PropertyChanged += (_, __) => UiApplyVm();
            _vm.LogAppended += AppendLog;

            // 初期表示
            SetHeaderConnectionText(_vm.ConnText);

            // ★ キャンセル（常時有効） ※戻り先は下で指定した Changed ハンドラが決める
            btnCancel.Click += (_, __) =>
            {
                // Both Cancel buttons share this path: while busy it cancels the update, and when
                // idle it acts like the change-target button.
                CancelOrRequestTargetChange();
            };
            btnCancelSingle.Click += (_, __) =>
            {
                CancelOrRequestTargetChange();
            };

            // User bin
            btnBrowseUserBin.Click += (_, __) =>
            {
                BrowseFile(tbUserBin, UiText.FirmUpdateView_FileDialog_Filter_Bin, ".bin");
            };

            // ★ ドライバ変更
            btnChangeTarget.Click += (_, __) =>
            {
                RequestTargetChange();
            };

            // The handler is an async lambda, so the UI thread stays responsive while the update
            // is awaited.
            btnStartUser.Click += async (_, __) =>
            {
                await StartUserAsync();
            };

            // Slot 0 matches paths[0] in RestoreRememberedFileSelections. Slots 1 and 2 are the
            // ISP and MAIN boxes.
            WireRememberedFileSelection(tbUserBin, slot: FirmUpdateViewModel.SlotUserBin, updateStartButton: true);

            // Single bin
            btnBrowseIspBin.Click += (_, __) =>
            {
                BrowseFile(tbIspBin, UiText.FirmUpdateView_FileDialog_Filter_Bin, ".bin");
            };

            btnBrowseMainBin.Click += (_, __) =>
            {
                BrowseFile(tbMainBin, UiText.FirmUpdateView_FileDialog_Filter_Bin, ".bin");
            };

            btnStartSingle.Click += async (_, __) =>
            {
                await StartSingleAsync();
            };

            WireRememberedFileSelection(tbIspBin, slot: FirmUpdateViewModel.SlotIspBin, updateStartButton: true);
            WireRememberedFileSelection(tbMainBin, slot: FirmUpdateViewModel.SlotMainBin, updateStartButton: true);

            // Runs after the TextChanged handlers are attached, so each restored path saves itself
            // again and refreshes the start buttons.
            RestoreRememberedFileSelections();

            // Sets the font-based sizes first. ApplyTargetUi then re-hosts the update layout and
            // recomputes the form height, and UiApplyVm applies the view model state last.
            ApplyCompactStatusUi();
            ApplyTargetUi();
            UiApplyVm();
        }

        /// <summary>
        /// 外部からのドライバ変更要求（例：DockPanel上部ボタン）。
        /// Firmアップデート中は何もしない。
        /// </summary>
        public void ChangeTargetKind(DriverKind kind)
        {
            if (_vm.IsBusy) return;

            // ApplyTargetUi updates the target label and the tab/no-tab hosting. UiApplyVm then
            // recalculates enablement for the new target.
            _vm.SetTargetKind(kind);
            ApplyTargetUi();
            UiApplyVm();
        }

        private void CancelOrRequestTargetChange()
        {
            // While busy, cancellation is the only action. Target changes are never requested
            // during an update.
            if (_vm.IsBusy)
            {
                _vm.Cancel();
                return;
            }

            RequestTargetChange();
        }

        /// <summary>
        /// ドライバ変更要求：
        /// 実行中は止めない（Cancelでキャンセルのみ）
        /// </summary>
        private void RequestTargetChange()
        {
            if (_vm.IsBusy) return;

            // With no subscribers nothing happens, and the button click has no visible effect.
            ChangeTargetRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replaces the designer's fixed sizes with sizes derived from Font.Height, so spacing
        /// scales with the font. Every control is null-checked, and row or column styles are
        /// replaced only when enough of them exist.
        /// </summary>
        private void ApplyCompactStatusUi()
        {
            if (lblPhase != null) lblPhase.Visible = false;

            // Example with Font.Height 16: spaceBase = max(2, 4) = 4, u = 32 + 12 = 44, w = 192,
            // buttonH = 32, auxColW = 128.
            int spaceBase = Math.Max(2, Font.Height / 4);
            int u = Font.Height * 2 + spaceBase * 3;
            int w = Font.Height * 12;
            int buttonH = Font.Height * 2;
            int auxColW = Font.Height * 8;

            if (root != null) root.Padding = new Padding(spaceBase);

            // Row 1 holds the guide panel and is forced to zero height. The other three rows size
            // to their content.
            if (root != null && root.RowStyles.Count >= 4)
            {
                root.RowStyles[0] = new RowStyle(SizeType.AutoSize);
                root.RowStyles[1] = new RowStyle(SizeType.Absolute, 0);
                root.RowStyles[2] = new RowStyle(SizeType.AutoSize);
                root.RowStyles[3] = new RowStyle(SizeType.AutoSize);
            }

            if (pnlTop != null)
            {
                pnlTop.AutoSize = true;
                pnlTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }

            if (tlTop != null && tlTop.ColumnStyles.Count >= 2)
            {
                tlTop.AutoSize = true;
                tlTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                tlTop.Padding = new Padding(spaceBase, spaceBase, spaceBase, spaceBase);
                // Sets the change-target column to auxColW plus four spacings, for example 128 +
                // 16 = 144.
                tlTop.ColumnStyles[1] = new ColumnStyle(SizeType.Absolute, (float)(auxColW + spaceBase * 4));
            }

            if (lblTargetValue != null)
            {
                // Replaces the designer's 18pt font and 120px left padding with 13pt bold and no
                // padding, centered in the cell.
                lblTargetValue.Font = new Font(Font.FontFamily, 13f, FontStyle.Bold, GraphicsUnit.Point);
                lblTargetValue.Padding = new Padding(0);
                lblTargetValue.AutoSize = false;
                lblTargetValue.TextAlign = ContentAlignment.MiddleCenter;
            }

            ConfigureAuxButton(btnChangeTarget, auxColW, buttonH);

            if (pnlUpdateHost != null)
            {
                pnlUpdateHost.AutoSize = true;
                pnlUpdateHost.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                pnlUpdateHost.AutoScroll = false;
            }

            // spaceBase is passed as the u parameter, so the browse column becomes auxColW + 4 ×
            // spaceBase, for example 128 + 16 = 144.
            ResetFilesLayout(userFilesLayout, auxColW, spaceBase);
            ResetFilesLayout(singleFilesLayout, auxColW, spaceBase);

            ConfigureAuxButton(btnBrowseUserBin, auxColW, buttonH);
            ConfigureAuxButton(btnBrowseIspBin, auxColW, buttonH);
            ConfigureAuxButton(btnBrowseMainBin, auxColW, buttonH);

            ConfigureUpdateLayout(userLayout, spaceBase);
            ConfigureUpdateLayout(singleLayout, spaceBase);

            ConfigureButtonRow(tlUserButtons, spaceBase);
            ConfigureButtonRow(tlSingleButtons, spaceBase);

            // Example: spaceBase 4 gives innerGap 4 × 3 / 2 = 6 with integer division.
            int innerGap = spaceBase * 3 / 2;

            // Start is anchored right in the left cell and Cancel left in the right cell. The pair
            // therefore sits near the center, 2 × innerGap apart.
            ConfigureActionButton(btnStartUser, w, u, AnchorStyles.Right, innerGap);
            ConfigureActionButton(btnCancel, w, u, AnchorStyles.Left, innerGap);
            ConfigureActionButton(btnStartSingle, w, u, AnchorStyles.Right, innerGap);
            ConfigureActionButton(btnCancelSingle, w, u, AnchorStyles.Left, innerGap);

            if (pnlStatus != null)
            {
                pnlStatus.AutoSize = true;
                pnlStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                pnlStatus.Margin = new Padding(0, spaceBase, 0, 0);
            }

            if (tlStatus != null && tlStatus.RowStyles.Count >= 2)
            {
                tlStatus.Padding = new Padding(spaceBase, spaceBase, spaceBase, spaceBase);
                tlStatus.AutoSize = true;
                tlStatus.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                // Progress row height = max(8, Font.Height / 2); the text row is Font.Height +
                // spaceBase. With Font.Height 16 these are 8 and 20.
                tlStatus.RowStyles[0] = new RowStyle(SizeType.Absolute, (float)Math.Max(8, Font.Height / 2));
                tlStatus.RowStyles[1] = new RowStyle(SizeType.Absolute, (float)(Font.Height + spaceBase));
            }

            if (progress != null) progress.Margin = new Padding(spaceBase, 0, spaceBase, 0);

            // Runs last so the form height is based on the sizes set above.
            ApplyComputedFormHeight();
        }

        /// <summary>
        /// Adds up estimated section heights instead of measuring the controls. Here auxColW is 2 ×
        /// Font.Height. Example with Font.Height 16 and a 29px header: top 8+32+8 = 48, guide 8,
        /// update host 32+32+8+44+8+8 = 132, status 8+16+4+12 = 40, total 257.
        /// </summary>
        private void ApplyComputedFormHeight()
        {
            int spaceBase = Math.Max(2, Font.Height / 4);
            int headerH = pnlHeader != null ? pnlHeader.Height : (Font.Height * 2);
            int auxColW = Font.Height * 2;
            int buttonH = Font.Height * 2;
            int u = Font.Height * 2 + spaceBase * 3;

            int topH =
                spaceBase * 2 +
                buttonH +
                (spaceBase * 2);

            int guideH = (spaceBase * 2);

            int updateHostH =
                auxColW +
                buttonH +
                spaceBase * 2 +
                u +
                spaceBase * 2 +
                spaceBase * 2;

            int statusH =
                Math.Max(8, Font.Height / 2) +
                Font.Height +
                spaceBase + spaceBase * 3;

            int computedFormH = headerH + topH + guideH + updateHostH + statusH;

            // ★ ClientSize を使う（外枠で吸収しない）
            ClientSize = new Size(ClientSize.Width, computedFormH);
            // The minimum height equals the computed height so the panel cannot shrink below its
            // content. The minimum width is 30 font heights, for example 480.
            MinimumSize = new Size(Font.Height * 30, computedFormH);
        }
        /// <summary>
        /// Sets every row to AutoSize. The third (browse) column is fixed only when the table has
        /// at least three columns.
        /// </summary>
        private static void ResetFilesLayout(TableLayoutPanel tlp, int auxColW, int u)
        {
            if (tlp == null) return;

            tlp.Padding = new Padding(0);
            tlp.Margin = new Padding(0);

            tlp.AutoSize = true;
            tlp.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            for (int i = 0; i < tlp.RowStyles.Count; i++)
                tlp.RowStyles[i] = new RowStyle(SizeType.AutoSize);

            if (tlp.ColumnStyles.Count >= 3)
                tlp.ColumnStyles[2] = new ColumnStyle(SizeType.Absolute, auxColW + (u * 4));
        }

        /// <summary>
        /// Works with both four-row and three-row layouts. The spacer row (index 2 or 1) gets a
        /// fixed height of 2 × u, and the other rows size to their content. The designer layouts
        /// have three rows, so with u 4 the spacer is 8px.
        /// </summary>
        private static void ConfigureUpdateLayout(TableLayoutPanel tlp, int u)
        {
            if (tlp == null) return;

            tlp.AutoSize = true;
            tlp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlp.Padding = new Padding(u);

            if (tlp.RowStyles.Count >= 4)
            {
                tlp.RowStyles[0] = new RowStyle(SizeType.AutoSize);
                tlp.RowStyles[1] = new RowStyle(SizeType.AutoSize);
                tlp.RowStyles[2] = new RowStyle(SizeType.Absolute, u * 2);
                tlp.RowStyles[3] = new RowStyle(SizeType.AutoSize);
            }
            else if (tlp.RowStyles.Count >= 3)
            {
                tlp.RowStyles[0] = new RowStyle(SizeType.AutoSize);
                tlp.RowStyles[1] = new RowStyle(SizeType.Absolute, u * 2);
                tlp.RowStyles[2] = new RowStyle(SizeType.AutoSize);
            }
        }

        /// <summary>
        /// The top margin separates the button row from the file rows above it. The padding is
        /// cleared so the margin alone sets the gap.
        /// </summary>
        private static void ConfigureButtonRow(TableLayoutPanel tlp, int u)
        {
            if (tlp == null) return;

            tlp.AutoSize = true;
            tlp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlp.Margin = new Padding(0, u, 0, 0);
            tlp.Padding = new Padding(0);
        }

        /// <summary>
        /// Replaces the designer's 12pt font with 11pt bold and fixes the size to w × h. The margin
        /// pushes the button toward the neighboring cell.
        /// </summary>
        private void ConfigureActionButton(Button btn, int w, int h, AnchorStyles anchor, int innerGap)
        {
            if (btn == null) return;

            btn.Font = new Font(Font.FontFamily, 11f, FontStyle.Bold, GraphicsUnit.Point);
            btn.AutoSize = false;
            btn.Size = new Size(w, h);
            btn.Anchor = anchor;

            // innerGap 分だけセル内側に寄せるため、押す側だけ margin を変える
            if ((anchor & AnchorStyles.Right) != 0)
                btn.Margin = new Padding(0, 0, innerGap, 0);
            else
                btn.Margin = new Padding(innerGap, 0, 0, 0);
        }
        /// <summary>
        /// Anchor None centers the fixed-size button in its cell. Margin and padding are zeroed so
        /// the cell width alone sets the spacing.
        /// </summary>
        private void ConfigureAuxButton(Button btn, int w, int h)
        {
            if (btn == null) return;

            btn.AutoSize = false;
            btn.Anchor = AnchorStyles.None;
            btn.Size = new Size(w, h);
            btn.Margin = new Padding(0);
            btn.Padding = new Padding(0);
        }
        /// <summary>
        /// Shows the target name and picks the hosting mode. It then recomputes start-button
        /// enablement and the form height, since hiding or showing the tabs changes the content.
        /// </summary>
        private void ApplyTargetUi()
        {
            var isMc300 = _vm.IsMc300;

            lblTargetValue.Text = isMc300 ? TargetTextMc300 : TargetTextMc200;

            bool wantTabs = ShouldUseTabs();
            ApplyUpdateModeUi(wantTabs);

            // TARGET=MC200 のみシングル更新を有効にする
            btnStartSingle.Enabled = !isMc300 && !_vm.IsBusy;

            // Recalculates both start buttons, including the checks on the selected files.
            ApplyStartButtonEnableByText();
            ApplyComputedFormHeight();
        }

        /// <summary>
        /// Tabs are offered only while developer mode is on.
        /// </summary>
        private static bool ShouldUseTabs()
        {
            return DeveloperModeContext.IsEnabled;
        }

        /// <summary>
        /// MC300 forces the no-tab layout, so the Single page cannot be reached for that target.
        /// singleLayout always stays inside tabPageSingle and is only visible when the tabs are
        /// shown.
        /// </summary>
        private void ApplyUpdateModeUi(bool useTabs)
        {
            if (_vm.IsMc300) useTabs = false;

            // 通常表示では User 更新の内側コンテンツをそのまま見せる。
            // 開発者表示では User / Single の切替だけを見せる。

            pnlUpdateHost.SuspendLayout();
            // Layout stays suspended while userLayout changes parent, and the finally block always
            // resumes it with a layout pass.
            try
            {
                if (useTabs)
                {
                    // The parent check stops userLayout from being moved again when it is already
                    // in place. Failures during the move are ignored.
                    if (userLayout.Parent != tabPageUser)
                    {
                        try { pnlUpdateHost.Controls.Remove(userLayout); } catch { }
                        try { tabPageUser.Controls.Add(userLayout); } catch { }
                    }

                    tabUpdate.Visible = true;
                    tabUpdate.Dock = DockStyle.Fill;
                    // Mono sizes the auto-size host from its Fill child's current bounds, not
                    // the child's preferred size, so the tabs would collapse to nothing.
                    pnlUpdateHost.MinimumSize = new Size(0, tabUpdate.PreferredSize.Height);
                    // Each time tabs are shown, the User page is selected again.
                    tabUpdate.SelectedTab = tabPageUser;

                    tabPageUser.AutoScroll = true;
                    tabPageSingle.AutoScroll = true;
                }
                else
                {
                    tabUpdate.Visible = false;
                    pnlUpdateHost.MinimumSize = Size.Empty;

                    if (userLayout.Parent != pnlUpdateHost)
                    {
                        try { tabPageUser.Controls.Remove(userLayout); } catch { }
                        try { pnlUpdateHost.Controls.Add(userLayout); } catch { }
                    }
                }

                userLayout.AutoSize = true;
                userLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                // Docked to the top in either parent so its auto size, not the host, sets its
                // height.
                userLayout.Dock = DockStyle.Top;
            }
            finally
            {
                pnlUpdateHost.ResumeLayout(performLayout: true);
            }
        }

        /// <summary>
        /// When called from another thread it queues itself on the UI thread and returns at once,
        /// so the refresh happens later.
        /// </summary>
        private void UiApplyVm()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UiApplyVm));
                return;
            }

            var notBusy = !_vm.IsBusy;

            SetHeaderConnectionText(_vm.ConnText);

            // Start needs an idle view model and a user file that ends in .bin and exists.
            btnStartUser.Enabled = notBusy && CanStartUserBin(tbUserBin.Text);
            btnCancel.Enabled = true;
            if (btnCancelSingle != null) btnCancelSingle.Enabled = true;
            btnBrowseUserBin.Enabled = notBusy;
            btnChangeTarget.Enabled = notBusy;

            // Single also needs MC200 and valid ISP and MAIN files.
            btnStartSingle.Enabled = notBusy && !_vm.IsMc300
                                          && CanStartUserBin(tbIspBin.Text)
                                          && CanStartUserBin(tbMainBin.Text);
            btnBrowseIspBin.Enabled = notBusy;
            btnBrowseMainBin.Enabled = notBusy;
            chkM4Kn.Enabled = notBusy;

            // Disabling the tab control while busy blocks switching between User and Single.
            tabUpdate.Enabled = notBusy;

            // Example: 120 becomes 100 and -5 becomes 0.
            progress.Value = Math.Clamp(_vm.ProgressPercent, 0, 100);
            lblPhase.Text = "";
            lblStatus.Text = _vm.StatusText ?? "";

            // 更新中だけ進捗バーを表示し、終了後は非表示に戻す
            progress.Visible = _vm.IsBusy;

            UpdateFooterFromVm();
        }
        /// <summary>
        /// When idle with a blank status nothing is sent, so the footer keeps its last message.
        /// While busy a fixed in-progress text is sent with the live percentage; when idle the
        /// trimmed status is sent with 0.
        /// </summary>
        private void UpdateFooterFromVm()
        {
            if (!_vm.IsBusy && string.IsNullOrWhiteSpace(_vm.StatusText)) return;

            var text = _vm.IsBusy ? AppText.Footer_FirmwareUpdateInProgress : (_vm.StatusText ?? "").Trim();

            RaiseFooterIfChanged(text, _vm.IsBusy, _vm.IsBusy ? _vm.ProgressPercent : 0);
        }
        /// <summary>
        /// Starting at -1 means the first call always counts as a change, because the progress
        /// value compared against it is clamped to 0 or more.
        /// </summary>
        private string _lastFooterText = "";
        private int _lastFooterProgress = -1;

        /// <summary>
        /// Normalizes the arguments before comparing. Example: two calls with the same text, busy
        /// true and 45 send only one event, and a later call with 46 sends another.
        /// </summary>
        private void RaiseFooterIfChanged(string text, bool busy, int progressPercent)
        {
            text ??= string.Empty;
            progressPercent = Math.Clamp(progressPercent, 0, 100);
            if (text == _lastFooterText && busy == _lastFooterBusy && progressPercent == _lastFooterProgress) return;
            _lastFooterText = text;
            _lastFooterBusy = busy;
            _lastFooterProgress = progressPercent;
            try { FooterStatusChanged?.Invoke(this, new FooterStatusChangedEventArgs(text, busy, progressPercent)); } catch { }
        }

        /// <summary>
        /// Called from the file TextChanged handlers and ApplyTargetUi. While busy both start
        /// buttons are disabled whatever the files are.
        /// </summary>
        private void ApplyStartButtonEnableByText()
        {
            if (_vm.IsBusy)
            {
                btnStartUser.Enabled = false;
                btnStartSingle.Enabled = false;
                return;
            }

            btnStartUser.Enabled = CanStartUserBin(tbUserBin.Text);
            btnStartSingle.Enabled = !_vm.IsMc300 &&
                                     CanStartUserBin(tbIspBin.Text) &&
                                     CanStartUserBin(tbMainBin.Text);
        }

        // ========= 開始処理 =========

        private string[] _mc300PortsBeforeSetup = Array.Empty<string>();

        /// <summary>
        /// Checks the path again at click time, because the file may have been deleted after the
        /// button was enabled.
        /// </summary>
        private async Task StartUserAsync()
        {
            if (_vm.IsBusy) return;

            var bin = (tbUserBin.Text ?? "").Trim();
            if (!CanStartUserBin(bin))
            {
                MessageBox.Show(this, AppText.Dialog_FirmUpdate_BinSelectPrompt, AppText.View_FirmUpdate_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            FirmwareUpdateResult res;
            // MC300 needs a confirmation, a configured boot port and the write-port callback. The
            // power-reset callbacks are left unset.
            if (_vm.IsMc300)
            {
                // Choosing Cancel here returns without starting anything.
                if (MessageBox.Show(AppText.Dialog_FirmUpdate_Mc300BootConfirm,
                        AppText.View_FirmUpdate_Title, MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Information) != DialogResult.OK)
                {
                    return;
                }

                // Without a boot port name the update is not started, and a warning is shown
                // instead.
                var bootPort = (_vm.Mc300BootPortName ?? "").Trim();
                if (string.IsNullOrWhiteSpace(bootPort))
                {
                    MessageBox.Show(this, AppText.Dialog_FirmUpdate_Mc300UsbBootComMissing,
                        AppText.View_FirmUpdate_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // 復帰後ポートはBootと異なる番号になり得るため、事前スナップショットと
                // 起動直後の差分を優先し、取れない場合はユーザー選択へ退避する。
                _mc300PortsBeforeSetup = SystemSerialPortDiscovery.GetCleanPortNames();
                // RequestMc300WritePortAsync compares the port list against the snapshot taken
                // just before this call. The snapshot is cleared afterwards so a later run takes a
                // fresh one.
                res = await _vm.StartUserUpdateAsync(bin, bootPort, mc300PreferredWritePort: null,
                    showMc200ResetMessageAsync: null, requestMc300WritePortAsync: RequestMc300WritePortAsync);
                _mc300PortsBeforeSetup = Array.Empty<string>();
                ApplyResultToMessageBox(res);
                // Both branches close the view after the result dialog. Exceptions from Close are
                // ignored.
                try { Close(); } catch { }
                return;
            }

            // Both power-reset callbacks show the same message. Each completes only after the user
            // dismisses the box, because MessageBox.Show blocks.
            res = await _vm.StartUserUpdateAsync(bin, mc300BootPort: null, mc300PreferredWritePort: null,
                requestPowerResetAfterAsync: () => ShowPowerResetPopupAsync(AppText.Dialog_PowerResetPleaseNoWait, AppText.View_FirmUpdate_Title),
                showMc200ResetMessageAsync: () => ShowPowerResetPopupAsync(AppText.Dialog_PowerResetPleaseNoWait, AppText.View_FirmUpdate_Title),
                requestMc300WritePortAsync: null);
            ApplyResultToMessageBox(res);

            try { Close(); } catch { }
        }

        private async Task StartSingleAsync()
        {
            // The busy and MC300 checks repeat the button enablement rules, in case this runs
            // while the button state is out of date.
            if (_vm.IsBusy) return;

            // TARGET=MC300：シングル更新は開始しない
            if (_vm.IsMc300)
            {
                MessageBox.Show(this, AppText.Dialog_FirmUpdate_Mc300SingleNotSupported, AppText.View_FirmUpdate_Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var isp = tbIspBin.Text;
            var main = tbMainBin.Text;

            if (!CanStartUserBin(isp) || !CanStartUserBin(main))
            {
                MessageBox.Show(this, AppText.Dialog_FirmUpdate_SelectIspMainPrompt, AppText.View_FirmUpdate_Title,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The boot-reset prompt uses its own message. The power-reset prompt matches the one
            // used by the User path.
            var res = await _vm.StartSingleUpdateAsync(
                ispBinPath: isp,
                mainBinPath: main,
                useM4KnConfig: chkM4Kn.Checked,
                showBootResetMessageAsync: () => ShowPowerResetPopupAsync(AppText.Dialog_FirmUpdate_BootResetPlease, AppText.View_FirmUpdate_Title),
                requestPowerResetAfterAsync: () => ShowPowerResetPopupAsync(AppText.Dialog_PowerResetPleaseNoWait, AppText.View_FirmUpdate_Title));

            ApplyResultToMessageBox(res);

            try { Close(); } catch { }
        }

        /// <summary>
        /// Synchronous despite the Task return: the returned task is already completed when the
        /// user dismisses the box. A blank title falls back to the view title.
        /// </summary>
        private Task ShowPowerResetPopupAsync(string? message, string title)
        {
            MessageBox.Show(this, (message ?? "").Trim(),
                string.IsNullOrWhiteSpace(title) ? AppText.View_FirmUpdate_Title : title,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The baseline is the snapshot when it is non-empty, otherwise the ports present now. The
        /// method polls every 150 ms for up to 8000 ms and returns the first non-blank, non-boot
        /// port missing from the baseline (case-insensitive) without asking the user. Example:
        /// baseline {COM3, COM5}, boot COM5, current {COM3, COM5, COM7} returns COM7.
        /// </summary>
        private async Task<string?> RequestMc300WritePortAsync()
        {
            string[] before = _mc300PortsBeforeSetup != null && _mc300PortsBeforeSetup.Length > 0
                ? _mc300PortsBeforeSetup
                : SystemSerialPortDiscovery.GetCleanPortNames();

            string bootPort = (_vm.Mc300BootPortName ?? "").Trim();
            string? selected = null;

            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 8000)
            {
                // The continuation returns to the UI thread, so the fallback dialog below is shown
                // from it.
                await Task.Delay(150).ConfigureAwait(true);

                selected = SystemSerialPortDiscovery.GetCleanPortNames()
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Where(p => !string.Equals(p, bootPort, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault(p => !before.Any(b => string.Equals(b, p, StringComparison.OrdinalIgnoreCase)));

                if (!string.IsNullOrWhiteSpace(selected)) return selected;
            }

            // 新しいポートが見つからない場合は、Boot以外の先頭ポートを初期選択にしてユーザー選択へ退避する
            if (string.IsNullOrWhiteSpace(selected))
            {
                selected = SystemSerialPortDiscovery.GetCleanPortNames()
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Where(p => !string.Equals(p, bootPort, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();
            }

            // Returns null if the dialog is cancelled or if no port is chosen, because required is
            // true.
            return ComSelectDialog.ShowDialog(this,
                AppText.Dialog_Title_ComSelect,
                AppText.Dialog_FirmUpdate_Mc300WritePortPrompt,
                required: true,
                preselect: selected);
        }

        /// <summary>
        /// The view model turns the result into a message and a success flag. Failure uses the
        /// error icon.
        /// </summary>
        private void ApplyResultToMessageBox(FirmwareUpdateResult res)
        {
            var rd = _vm.BuildResultDialog(res);

            MessageBox.Show(
                this,
                rd.Message,
                AppText.View_FirmUpdate_Title,
                MessageBoxButtons.OK,
                rd.Success ? MessageBoxIcon.Information : MessageBoxIcon.Error
            );
        }

        private void AppendLog(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return;
            try { } catch { }
        }

        /// <summary>
        /// Saves on every change, including blank text, so clearing a box also clears its saved
        /// slot.
        /// </summary>
        private void WireRememberedFileSelection(TextBox tb, int slot, bool updateStartButton)
        {
            tb.TextChanged += (_, __) =>
            {
                FirmUpdateViewModel.SaveRememberedPath(slot, tb.Text);

                if (updateStartButton)
                    ApplyStartButtonEnableByText();
            };
        }

        /// <summary>
        /// A shorter saved array leaves the remaining boxes unchanged.
        /// </summary>
        private void RestoreRememberedFileSelections()
        {
            var paths = FirmUpdateViewModel.LoadRememberedPaths();
            RestoreRememberedFileSelection(tbUserBin, paths.Length > FirmUpdateViewModel.SlotUserBin ? paths[FirmUpdateViewModel.SlotUserBin] : null);
            RestoreRememberedFileSelection(tbIspBin, paths.Length > FirmUpdateViewModel.SlotIspBin ? paths[FirmUpdateViewModel.SlotIspBin] : null);
            RestoreRememberedFileSelection(tbMainBin, paths.Length > FirmUpdateViewModel.SlotMainBin ? paths[FirmUpdateViewModel.SlotMainBin] : null);
        }

        /// <summary>
        /// A blank saved path is skipped, so no TextChanged fires and nothing is saved again.
        /// </summary>
        private static void RestoreRememberedFileSelection(TextBox tb, string? path)
        {
            if (tb == null) return;
            path = (path ?? "").Trim();
            if (path.Length == 0) return;
            tb.Text = path;
        }

        /// <summary>
        /// Opens in the folder of the current path if that file exists, or if its folder exists.
        /// Any exception during path handling leaves the dialog's default folder. Choosing Cancel
        /// leaves the text, and so the saved slot, unchanged.
        /// </summary>
        private static void BrowseFile(TextBox tb, string filter, string defaultExt)
        {
            using var ofd = new OpenFileDialog
            {
                Filter = filter,
                CheckFileExists = true,
                Multiselect = false,
                DefaultExt = defaultExt?.TrimStart('.') ?? ""
            };

            try
            {
                var cur = (tb.Text ?? "").Trim();
                if (System.IO.File.Exists(cur))
                {
                    ofd.InitialDirectory = System.IO.Path.GetDirectoryName(cur) ?? "";
                }
                else if (!string.IsNullOrWhiteSpace(cur))
                {
                    var dir = System.IO.Path.GetDirectoryName(cur);
                    if (!string.IsNullOrWhiteSpace(dir) && System.IO.Directory.Exists(dir))
                        ofd.InitialDirectory = dir;
                }
            }
            catch { /* ignore */ }

            // Setting the text on OK fires TextChanged, which saves the path and refreshes the
            // start buttons.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                tb.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Example: " fw.BIN " passes after trimming; "fw.bin.txt" fails.
        /// </summary>
        private static bool LooksLikeBin(string? s)
        {
            s = (s ?? "").Trim();
            return s.Length > 0 && s.EndsWith(".bin", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blank input is rejected without touching the file system. Exceptions from the existence
        /// check are treated as a missing file.
        /// </summary>
        private static bool ExistsFile(string? s)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0) return false;
            try { return System.IO.File.Exists(s); }
            catch { return false; }
        }

        /// <summary>
        /// The extension check runs first, so a path that does not end in .bin never reaches the
        /// file system.
        /// </summary>
        private static bool CanStartUserBin(string? s) => LooksLikeBin(s) && ExistsFile(s);

        /// <summary>
        /// Exactly OFFLINE or ONLINE is shown trimmed, with its case kept. Any other text has the
        /// tokens removed and repeated spaces collapsed, becomes "-" if nothing is left, and is
        /// normalized. Example: "COM4 ONLINE 115200" becomes "COM4 115200" before normalization.
        /// Without the header label, the result goes into the title after a " [" separator instead.
        /// </summary>
        public override void SetHeaderConnectionText(string? text)
        {
            text ??= string.Empty;

            // Checked before marshaling so nothing is queued for a disposed form.
            if (IsDisposed) return;

            if (InvokeRequired)
            {
                // If BeginInvoke throws, for example before a window handle exists, the update is
                // dropped.
                try { BeginInvoke(new Action(() => SetHeaderConnectionText(text))); } catch { }
                return;
            }

            var trimmed = text.Trim();

            if (trimmed.Equals(ConnTokenOffline, StringComparison.OrdinalIgnoreCase) ||
                trimmed.Equals(ConnTokenOnline, StringComparison.OrdinalIgnoreCase))
            {
                if (lblConn != null && !lblConn.IsDisposed)
                {
                    lblConn.Text = trimmed;
                    return;
                }

                // Cutting at the first '[' removes an earlier suffix, so "Firm Update [ONLINE]"
                // becomes "Firm Update" and suffixes do not pile up.
                var baseTitle = string.IsNullOrWhiteSpace(Text)
                    ? AppText.View_FirmUpdate_Title
                    : Text.Split('[')[0].Trim();

                Text = $"{baseTitle} [{trimmed}]";
                return;
            }

            // default に "-" を設定する

            var cleaned = trimmed;
            cleaned = cleaned.Replace(ConnTokenOffline, "", StringComparison.OrdinalIgnoreCase);
            cleaned = cleaned.Replace(ConnTokenOnline, "", StringComparison.OrdinalIgnoreCase);
            while (cleaned.Contains("  ")) cleaned = cleaned.Replace("  ", " ");
            cleaned = cleaned.Trim();

            if (string.IsNullOrWhiteSpace(cleaned)) cleaned = "-";
            try { cleaned = ConnectionHeaderText.Normalize(cleaned); } catch {}

            if (lblConn != null && !lblConn.IsDisposed)
            {
                lblConn.Text = cleaned;
                return;
            }

            var baseTitle2 = string.IsNullOrWhiteSpace(Text)
                ? AppText.View_FirmUpdate_Title
                : Text.Split('[')[0].Trim();

            Text = string.IsNullOrWhiteSpace(cleaned) ? baseTitle2 : $"{baseTitle2} [{cleaned}]";
        }

        /// <summary>
        /// The finalizer path goes straight to the base class. A managed dispose that arrives off
        /// the UI thread is queued to the UI thread and returns at once, so disposal finishes later
        /// and its errors are swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }

            // Dockingスレッドから呼ばれたら、UIスレッドに投げて破棄
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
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

            if (components is not null)
            {
                components.Dispose();
            }

            base.Dispose(true);
        }

        #region [ FirmUpdateView Component designer Cord ]

        /// <summary>
        /// Builds the control tree: a header bar above a root table whose rows are top, guide,
        /// update host and status. userLayout starts inside tabPageUser and singleLayout inside
        /// tabPageSingle. Many fonts, sizes and row styles set here are replaced afterwards by
        /// ApplyCompactStatusUi and ApplyTargetUi.
        /// </summary>
        private void InitializeComponent()
        {
        pnlHeader = new Panel();
        lblConn = new Label();
        root = new TableLayoutPanel();

        pnlTop = new Panel();
        tlTop = new TableLayoutPanel();
        lblTargetValue = new Label();
        btnChangeTarget = new Button();

        pnlGuide = new Panel();
        lblGuideText = new Label();

        pnlUpdateHost = new Panel();
        tabUpdate = new TabControl();
        tabPageUser = new TabPage();
        tabPageSingle = new TabPage();

        userLayout = new TableLayoutPanel();
        userFilesLayout = new TableLayoutPanel();
        lblUserBin = new Label();
        tbUserBin = new TextBox();
        btnBrowseUserBin = new Button();
        tlUserButtons = new TableLayoutPanel();
        btnStartUser = new Button();
        btnCancel = new Button();

        singleLayout = new TableLayoutPanel();
        singleFilesLayout = new TableLayoutPanel();
        lblIspBin = new Label();
        tbIspBin = new TextBox();
        btnBrowseIspBin = new Button();
        lblMainBin = new Label();
        tbMainBin = new TextBox();
        btnBrowseMainBin = new Button();
        chkM4Kn = new CheckBox();
        tlSingleButtons = new TableLayoutPanel();
        btnStartSingle = new Button();
        btnCancelSingle = new Button();

        pnlStatus = new Panel();
        tlStatus = new TableLayoutPanel();
        progress = new ProgressBar();
        tlStatusText = new TableLayoutPanel();
        lblStatus = new Label();
        lblPhase = new Label();

        pnlHeader.SuspendLayout();
        root.SuspendLayout();
        pnlTop.SuspendLayout();
        tlTop.SuspendLayout();
        pnlGuide.SuspendLayout();
        pnlUpdateHost.SuspendLayout();
        tabUpdate.SuspendLayout();
        tabPageUser.SuspendLayout();
        userLayout.SuspendLayout();
        userFilesLayout.SuspendLayout();
        tlUserButtons.SuspendLayout();
        tabPageSingle.SuspendLayout();
        singleLayout.SuspendLayout();
        singleFilesLayout.SuspendLayout();
        tlSingleButtons.SuspendLayout();
        pnlStatus.SuspendLayout();
        tlStatus.SuspendLayout();
        tlStatusText.SuspendLayout();
        SuspendLayout();

        // -------------------- Header --------------------
        pnlHeader.BackColor = Color.FromArgb(204, 213, 240);
        pnlHeader.Controls.Add(lblConn);
        pnlHeader.Dock = DockStyle.Top;
        pnlHeader.Location = new Point(0, 0);
        pnlHeader.Margin = new Padding(0);
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Size = new Size(640, 29);
        pnlHeader.TabIndex = 0;
        pnlHeader.Tag = "bar:header";

        lblConn.AutoEllipsis = true;
        lblConn.BackColor = Color.FromArgb(247, 250, 252);
        lblConn.Dock = DockStyle.Fill;
        lblConn.Location = new Point(0, 0);
        lblConn.Margin = new Padding(0);
        lblConn.Name = "lblConn";
        lblConn.Padding = new Padding(6, 0, 6, 0);
        lblConn.Size = new Size(640, 29);
        lblConn.TabIndex = 0;
        lblConn.Tag = "bar:header role:conn";
        lblConn.Text = "-";
        lblConn.TextAlign = ContentAlignment.MiddleLeft;

        // -------------------- Root --------------------
        root.BackColor = Color.WhiteSmoke;
        root.ColumnCount = 1;
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        root.Controls.Add(pnlTop, 0, 0);
        root.Controls.Add(pnlGuide, 0, 1);
        root.Controls.Add(pnlUpdateHost, 0, 2);
        root.Controls.Add(pnlStatus, 0, 3);
        root.Dock = DockStyle.Fill;
        root.Location = new Point(0, 29);
        root.Margin = new Padding(0);
        root.Name = "root";
        root.Padding = new Padding(8);
        root.RowCount = 4;
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 46f));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 0f));
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 54F));
        root.Size = new Size(640, 311);
        root.TabIndex = 1;
        root.Tag = "area:root";

        // -------------------- Top --------------------
        pnlTop.BackColor = Color.FromArgb(247, 249, 254);
        pnlTop.Controls.Add(tlTop);
        pnlTop.Dock = DockStyle.Fill;
        pnlTop.Location = new Point(8, 8);
        pnlTop.Margin = new Padding(0);
        pnlTop.Name = "pnlTop";
        pnlTop.Size = new Size(624, 46);
        pnlTop.TabIndex = 0;
        pnlTop.Tag = "area:top bar:header";

        tlTop.BackColor = Color.WhiteSmoke;
        tlTop.ColumnCount = 2;
        tlTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tlTop.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 144f));
        tlTop.Controls.Add(lblTargetValue, 0, 0);
        tlTop.Controls.Add(btnChangeTarget, 1, 0);
        tlTop.Dock = DockStyle.Fill;
        tlTop.Location = new Point(0, 0);
        tlTop.Margin = new Padding(0);
        tlTop.Name = "tlTop";
        tlTop.Padding = new Padding(2, 8, 2, 6);
        tlTop.RowCount = 1;
        tlTop.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tlTop.Size = new Size(624, 46);
        tlTop.TabIndex = 0;
        tlTop.Tag = "area:top";

        lblTargetValue.BackColor = Color.WhiteSmoke;
        lblTargetValue.Dock = DockStyle.Fill;
        lblTargetValue.Font = new Font("Yu Gothic UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 128);
        lblTargetValue.Location = new Point(2, 8);
        lblTargetValue.Margin = new Padding(0);
        lblTargetValue.Name = "lblTargetValue";
        lblTargetValue.Padding = new Padding(120, 0, 0, 0);
        lblTargetValue.Size = new Size(476, 32);
        lblTargetValue.TabIndex = 1;
        lblTargetValue.Tag = "role:value";
        lblTargetValue.Text = "-";
        lblTargetValue.TextAlign = ContentAlignment.MiddleCenter;

        btnChangeTarget.Anchor = AnchorStyles.None;
        btnChangeTarget.BackColor = Color.WhiteSmoke;
        btnChangeTarget.FlatStyle = FlatStyle.Flat;
        btnChangeTarget.Location = new Point(495, 10);
        btnChangeTarget.Margin = new Padding(0);
        btnChangeTarget.Name = "btnChangeTarget";
        btnChangeTarget.Padding = new Padding(0, 1, 0, 0);
        btnChangeTarget.Size = new Size(110, 28);
        btnChangeTarget.TabIndex = 2;
        btnChangeTarget.Tag = "role:cmd-xxx theme:border=always";
        btnChangeTarget.Text = "ドライバ変更";
        btnChangeTarget.UseVisualStyleBackColor = false;

        // -------------------- Guide --------------------
        pnlGuide.BackColor = Color.FromArgb(247, 249, 254);
        pnlGuide.Controls.Add(lblGuideText);
        pnlGuide.Dock = DockStyle.Fill;
        pnlGuide.Location = new Point(8, 54);
        pnlGuide.Margin = new Padding(0);
        pnlGuide.Name = "pnlGuide";
        pnlGuide.Padding = new Padding(2);
        pnlGuide.Size = new Size(624, 1);
        pnlGuide.TabIndex = 1;
        pnlGuide.Tag = "area:guide";
        pnlGuide.Visible = false;

        lblGuideText.BackColor = Color.WhiteSmoke;
        lblGuideText.BorderStyle = BorderStyle.FixedSingle;
        lblGuideText.Dock = DockStyle.Fill;
        lblGuideText.Font = new Font("Yu Gothic UI", 10.5F, FontStyle.Bold, GraphicsUnit.Point, 128);
        lblGuideText.Location = new Point(2, 2);
        lblGuideText.Margin = new Padding(0);
        lblGuideText.Name = "lblGuideText";
        lblGuideText.Padding = new Padding(10, 8, 10, 8);
        lblGuideText.Size = new Size(620, 0);
        lblGuideText.TabIndex = 1;
        lblGuideText.Tag = "area:guide role:text theme:border=always";
        lblGuideText.Text = "-";

        // -------------------- UpdateHost --------------------
        pnlUpdateHost.AutoScroll = true;
        pnlUpdateHost.BackColor = Color.WhiteSmoke;
        pnlUpdateHost.Controls.Add(tabUpdate);
        pnlUpdateHost.Dock = DockStyle.Fill;
        pnlUpdateHost.Location = new Point(8, 62);
        pnlUpdateHost.Margin = new Padding(0, 8, 0, 0);
        pnlUpdateHost.Name = "pnlUpdateHost";
        pnlUpdateHost.Size = new Size(624, 187);
        pnlUpdateHost.TabIndex = 2;
        pnlUpdateHost.Tag = "area:updatehost";

        tabUpdate.Controls.Add(tabPageUser);
        tabUpdate.Controls.Add(tabPageSingle);
        tabUpdate.Dock = DockStyle.Fill;
        tabUpdate.Location = new Point(0, 0);
        tabUpdate.Margin = new Padding(0);
        tabUpdate.Name = "tabUpdate";
        tabUpdate.SelectedIndex = 0;
        tabUpdate.Size = new Size(624, 187);
        tabUpdate.TabIndex = 0;
        tabUpdate.Tag = "area:tabs";

        tabPageUser.AutoScroll = true;
        tabPageUser.BackColor = Color.WhiteSmoke;
        tabPageUser.Controls.Add(userLayout);
        tabPageUser.Location = new Point(4, 26);
        tabPageUser.Name = "tabPageUser";
        tabPageUser.Size = new Size(616, 157);
        tabPageUser.TabIndex = 0;
        tabPageUser.Tag = "area:tab-user";
        tabPageUser.Text = "User";

        userLayout.AutoSize = true;
        userLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        userLayout.BackColor = Color.WhiteSmoke;
        userLayout.ColumnCount = 1;
        userLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        userLayout.Controls.Add(userFilesLayout, 0, 0);
        userLayout.Controls.Add(tlUserButtons, 0, 2);
        userLayout.Dock = DockStyle.Top;
        userLayout.Location = new Point(0, 0);
        userLayout.Name = "userLayout";
        userLayout.Padding = new Padding(10);
        userLayout.RowCount = 3;
        userLayout.RowStyles.Add(new RowStyle());
        userLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
        userLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 54F));
        userLayout.Size = new Size(616, 118);
        userLayout.TabIndex = 0;
        userLayout.Tag = "area:user";

        userFilesLayout.AutoSize = true;
        userFilesLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        userFilesLayout.ColumnCount = 3;
        userFilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140f));
        userFilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        userFilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
        userFilesLayout.Controls.Add(lblUserBin, 0, 0);
        userFilesLayout.Controls.Add(tbUserBin, 1, 0);
        userFilesLayout.Controls.Add(btnBrowseUserBin, 2, 0);
        userFilesLayout.Dock = DockStyle.Top;
        userFilesLayout.Location = new Point(10, 10);
        userFilesLayout.Margin = new Padding(0);
        userFilesLayout.Name = "userFilesLayout";
        userFilesLayout.RowCount = 1;
        userFilesLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34f));
        userFilesLayout.Size = new Size(596, 34);
        userFilesLayout.TabIndex = 0;

        lblUserBin.Dock = DockStyle.Fill;
        lblUserBin.Location = new Point(3, 0);
        lblUserBin.Name = "lblUserBin";
        lblUserBin.Size = new Size(134, 34);
        lblUserBin.TabIndex = 0;
        lblUserBin.Tag = "role:label";
        lblUserBin.Text = "bin [firm data]:";
        lblUserBin.TextAlign = ContentAlignment.MiddleLeft;

        tbUserBin.Dock = DockStyle.Fill;
        tbUserBin.Location = new Point(143, 4);
        tbUserBin.Margin = new Padding(3, 4, 3, 4);
        tbUserBin.Name = "tbUserBin";
        tbUserBin.ReadOnly = true;
        tbUserBin.Size = new Size(330, 25);
        tbUserBin.TabIndex = 1;
        tbUserBin.Tag = "role:input";

        btnBrowseUserBin.Anchor = AnchorStyles.None;
        btnBrowseUserBin.FlatStyle = FlatStyle.Flat;
        btnBrowseUserBin.Location = new Point(481, 3);
        btnBrowseUserBin.Margin = new Padding(0);
        btnBrowseUserBin.Name = "btnBrowseUserBin";
        btnBrowseUserBin.Padding = new Padding(0, 1, 0, 0);
        btnBrowseUserBin.Size = new Size(110, 28);
        btnBrowseUserBin.TabIndex = 2;
        btnBrowseUserBin.Tag = "role:cmd-xxx theme:border=always";
        btnBrowseUserBin.Text = "検索";
        btnBrowseUserBin.UseVisualStyleBackColor = false;

        tlUserButtons.BackColor = Color.WhiteSmoke;
        tlUserButtons.ColumnCount = 2;
        tlUserButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        tlUserButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        tlUserButtons.Controls.Add(btnStartUser, 0, 0);
        tlUserButtons.Controls.Add(btnCancel, 1, 0);
        tlUserButtons.Dock = DockStyle.Fill;
        tlUserButtons.Location = new Point(10, 54);
        tlUserButtons.Margin = new Padding(0);
        tlUserButtons.Name = "tlUserButtons";
        tlUserButtons.RowCount = 1;
        tlUserButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tlUserButtons.Size = new Size(596, 54);
        tlUserButtons.TabIndex = 10;

        btnStartUser.Anchor = AnchorStyles.None;
        btnStartUser.FlatStyle = FlatStyle.Flat;
        btnStartUser.Font = new Font("Yu Gothic UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 128);
        btnStartUser.Location = new Point(51, 5);
        btnStartUser.Margin = new Padding(0);
        btnStartUser.Name = "btnStartUser";
        btnStartUser.Size = new Size(195, 44);
        btnStartUser.TabIndex = 10;
        btnStartUser.Tag = "role:cmd-xxx theme:border=always";
        btnStartUser.Text = "開始";
        btnStartUser.UseVisualStyleBackColor = false;

        btnCancel.Anchor = AnchorStyles.None;
        btnCancel.FlatStyle = FlatStyle.Flat;
        btnCancel.Font = new Font("Yu Gothic UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 128);
        btnCancel.Location = new Point(349, 5);
        btnCancel.Margin = new Padding(0);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(195, 44);
        btnCancel.TabIndex = 0;
        btnCancel.Tag = "role:cmd-xxx theme:border=always";
        btnCancel.Text = "キャンセル";
        btnCancel.UseVisualStyleBackColor = false;

        tabPageSingle.AutoScroll = true;
        tabPageSingle.BackColor = Color.WhiteSmoke;
        tabPageSingle.Controls.Add(singleLayout);
        tabPageSingle.Location = new Point(4, 26);
        tabPageSingle.Name = "tabPageSingle";
        tabPageSingle.Size = new Size(616, 157);
        tabPageSingle.TabIndex = 1;
        tabPageSingle.Tag = "area:tab-single";
        tabPageSingle.Text = "Single";

        singleLayout.AutoSize = true;
        singleLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        singleLayout.BackColor = Color.WhiteSmoke;
        singleLayout.ColumnCount = 1;
        singleLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        singleLayout.Controls.Add(singleFilesLayout, 0, 0);
        singleLayout.Controls.Add(tlSingleButtons, 0, 2);
        singleLayout.Dock = DockStyle.Top;
        singleLayout.Location = new Point(0, 0);
        singleLayout.Name = "singleLayout";
        singleLayout.Padding = new Padding(10);
        singleLayout.RowCount = 3;
        singleLayout.RowStyles.Add(new RowStyle());
        singleLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
        singleLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 54F));
        singleLayout.Size = new Size(599, 178);
        singleLayout.TabIndex = 0;
        singleLayout.Tag = "area:single";

        singleFilesLayout.AutoSize = true;
        singleFilesLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        singleFilesLayout.ColumnCount = 3;
        singleFilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140f));
        singleFilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        singleFilesLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
        singleFilesLayout.Controls.Add(lblIspBin, 0, 0);
        singleFilesLayout.Controls.Add(tbIspBin, 1, 0);
        singleFilesLayout.Controls.Add(btnBrowseIspBin, 2, 0);
        singleFilesLayout.Controls.Add(lblMainBin, 0, 1);
        singleFilesLayout.Controls.Add(tbMainBin, 1, 1);
        singleFilesLayout.Controls.Add(btnBrowseMainBin, 2, 1);
        singleFilesLayout.Controls.Add(chkM4Kn, 1, 2);
        singleFilesLayout.Dock = DockStyle.Top;
        singleFilesLayout.Location = new Point(10, 10);
        singleFilesLayout.Margin = new Padding(0);
        singleFilesLayout.Name = "singleFilesLayout";
        singleFilesLayout.RowCount = 3;
        singleFilesLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34f));
        singleFilesLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 34f));
        singleFilesLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 26f));
        singleFilesLayout.Size = new Size(579, 94);
        singleFilesLayout.TabIndex = 0;

        lblIspBin.Dock = DockStyle.Fill;
        lblIspBin.Location = new Point(3, 0);
        lblIspBin.Name = "lblIspBin";
        lblIspBin.Size = new Size(134, 34);
        lblIspBin.TabIndex = 0;
        lblIspBin.Tag = "role:label";
        lblIspBin.Text = "ISP:";
        lblIspBin.TextAlign = ContentAlignment.MiddleLeft;

        tbIspBin.Dock = DockStyle.Fill;
        tbIspBin.Location = new Point(143, 4);
        tbIspBin.Margin = new Padding(3, 4, 3, 4);
        tbIspBin.Name = "tbIspBin";
        tbIspBin.ReadOnly = true;
        tbIspBin.Size = new Size(313, 25);
        tbIspBin.TabIndex = 1;
        tbIspBin.Tag = "role:input";

        btnBrowseIspBin.Anchor = AnchorStyles.None;
        btnBrowseIspBin.FlatStyle = FlatStyle.Flat;
        btnBrowseIspBin.Location = new Point(464, 3);
        btnBrowseIspBin.Margin = new Padding(0);
        btnBrowseIspBin.Name = "btnBrowseIspBin";
        btnBrowseIspBin.Padding = new Padding(0, 1, 0, 0);
        btnBrowseIspBin.Size = new Size(110, 28);
        btnBrowseIspBin.TabIndex = 2;
        btnBrowseIspBin.Tag = "role:cmd-xxx theme:border=always";
        btnBrowseIspBin.Text = "検索";
        btnBrowseIspBin.UseVisualStyleBackColor = false;

        lblMainBin.Dock = DockStyle.Fill;
        lblMainBin.Location = new Point(3, 34);
        lblMainBin.Name = "lblMainBin";
        lblMainBin.Size = new Size(134, 34);
        lblMainBin.TabIndex = 3;
        lblMainBin.Tag = "role:label";
        lblMainBin.Text = "MAIN:";
        lblMainBin.TextAlign = ContentAlignment.MiddleLeft;

        tbMainBin.Dock = DockStyle.Fill;
        tbMainBin.Location = new Point(143, 38);
        tbMainBin.Margin = new Padding(3, 4, 3, 4);
        tbMainBin.Name = "tbMainBin";
        tbMainBin.ReadOnly = true;
        tbMainBin.Size = new Size(313, 25);
        tbMainBin.TabIndex = 4;
        tbMainBin.Tag = "role:input";

        btnBrowseMainBin.Anchor = AnchorStyles.None;
        btnBrowseMainBin.FlatStyle = FlatStyle.Flat;
        btnBrowseMainBin.Location = new Point(464, 37);
        btnBrowseMainBin.Margin = new Padding(0);
        btnBrowseMainBin.Name = "btnBrowseMainBin";
        btnBrowseMainBin.Padding = new Padding(0, 1, 0, 0);
        btnBrowseMainBin.Size = new Size(110, 28);
        btnBrowseMainBin.TabIndex = 5;
        btnBrowseMainBin.Tag = "role:cmd-xxx theme:border=always";
        btnBrowseMainBin.Text = "検索";
        btnBrowseMainBin.UseVisualStyleBackColor = false;

        chkM4Kn.Dock = DockStyle.Left;
        chkM4Kn.Location = new Point(143, 72);
        chkM4Kn.Margin = new Padding(3, 4, 3, 0);
        chkM4Kn.Name = "chkM4Kn";
        chkM4Kn.Size = new Size(140, 22);
        chkM4Kn.TabIndex = 6;
        chkM4Kn.Tag = "role:check";
        chkM4Kn.Text = "M4KN";
        chkM4Kn.UseVisualStyleBackColor = true;

        tlSingleButtons.BackColor = Color.WhiteSmoke;
        tlSingleButtons.ColumnCount = 2;
        tlSingleButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        tlSingleButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        tlSingleButtons.Controls.Add(btnStartSingle, 0, 0);
        tlSingleButtons.Controls.Add(btnCancelSingle, 1, 0);
        tlSingleButtons.Dock = DockStyle.Fill;
        tlSingleButtons.Location = new Point(10, 114);
        tlSingleButtons.Margin = new Padding(0);
        tlSingleButtons.Name = "tlSingleButtons";
        tlSingleButtons.RowCount = 1;
        tlSingleButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tlSingleButtons.Size = new Size(579, 54);
        tlSingleButtons.TabIndex = 10;

        btnStartSingle.Anchor = AnchorStyles.None;
        btnStartSingle.FlatStyle = FlatStyle.Flat;
        btnStartSingle.Font = new Font("Yu Gothic UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 128);
        btnStartSingle.Location = new Point(47, 5);
        btnStartSingle.Margin = new Padding(0);
        btnStartSingle.Name = "btnStartSingle";
        btnStartSingle.Size = new Size(195, 44);
        btnStartSingle.TabIndex = 10;
        btnStartSingle.Tag = "role:cmd-xxx theme:border=always";
        btnStartSingle.Text = "開始";
        btnStartSingle.UseVisualStyleBackColor = false;

        btnCancelSingle.Anchor = AnchorStyles.None;
        btnCancelSingle.FlatStyle = FlatStyle.Flat;
        btnCancelSingle.Font = new Font("Yu Gothic UI", 12F, FontStyle.Bold, GraphicsUnit.Point, 128);
        btnCancelSingle.Location = new Point(336, 5);
        btnCancelSingle.Margin = new Padding(0);
        btnCancelSingle.Name = "btnCancelSingle";
        btnCancelSingle.Size = new Size(195, 44);
        btnCancelSingle.TabIndex = 11;
        btnCancelSingle.Tag = "role:cmd-xxx theme:border=always";
        btnCancelSingle.Text = "キャンセル";
        btnCancelSingle.UseVisualStyleBackColor = false;

        // -------------------- Status --------------------
        pnlStatus.BackColor = Color.FromArgb(247, 249, 254);
        pnlStatus.Controls.Add(tlStatus);
        pnlStatus.Dock = DockStyle.Fill;
        pnlStatus.Location = new Point(8, 257);
        pnlStatus.Margin = new Padding(0, 8, 0, 0);
        pnlStatus.Name = "pnlStatus";
        pnlStatus.Size = new Size(624, 46);
        pnlStatus.TabIndex = 3;
        pnlStatus.Tag = "area:status";

        tlStatus.BackColor = Color.WhiteSmoke;
        tlStatus.ColumnCount = 1;
        tlStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tlStatus.Controls.Add(progress, 0, 0);
        tlStatus.Controls.Add(tlStatusText, 0, 1);
        tlStatus.Dock = DockStyle.Fill;
        tlStatus.Location = new Point(0, 0);
        tlStatus.Margin = new Padding(0);
        tlStatus.Name = "tlStatus";
        tlStatus.Padding = new Padding(2, 4, 2, 4);
        tlStatus.RowCount = 2;
        tlStatus.RowStyles.Add(new RowStyle(SizeType.Absolute, 16f));
        tlStatus.RowStyles.Add(new RowStyle(SizeType.Absolute, 22f));
        tlStatus.Size = new Size(624, 46);
        tlStatus.TabIndex = 0;

        progress.Dock = DockStyle.Fill;
        progress.Location = new Point(5, 7);
        progress.Name = "progress";
        progress.Size = new Size(614, 10);
        progress.TabIndex = 0;
        progress.Tag = "role:progress";

        tlStatusText.ColumnCount = 1;
        tlStatusText.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tlStatusText.Controls.Add(lblStatus, 0, 0);
        tlStatusText.Dock = DockStyle.Fill;
        tlStatusText.Location = new Point(2, 22);
        tlStatusText.Margin = new Padding(0, 2, 0, 0);
        tlStatusText.Name = "tlStatusText";
        tlStatusText.RowCount = 1;
        tlStatusText.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tlStatusText.Size = new Size(620, 20);
        tlStatusText.TabIndex = 1;

        lblStatus.Dock = DockStyle.Fill;
        lblStatus.Location = new Point(3, 0);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(614, 20);
        lblStatus.TabIndex = 1;
        lblStatus.Tag = "role:status";
        lblStatus.TextAlign = ContentAlignment.MiddleLeft;

        lblPhase.Dock = DockStyle.Fill;
        lblPhase.Location = new Point(3, 0);
        lblPhase.Name = "lblPhase";
        lblPhase.Size = new Size(614, 19);
        lblPhase.TabIndex = 0;
        lblPhase.Tag = "role:status";
        lblPhase.TextAlign = ContentAlignment.MiddleLeft;
        lblPhase.Visible = false;

        // -------------------- Form --------------------
        AllowDrop = true;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = Color.WhiteSmoke;
        ClientSize = new Size(640, 340);
        Controls.Add(root);
        Controls.Add(pnlHeader);
        DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
        Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        ForeColor = Color.Black;
        FormBorderStyle = FormBorderStyle.None;
        Margin = new Padding(2);
        MinimumSize = new Size(640, 340);
        Name = "FirmUpdateView";
        ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        TabText = "Firm Update";
        Text = "Firm Update";

        pnlHeader.ResumeLayout(false);
        root.ResumeLayout(false);
        pnlTop.ResumeLayout(false);
        tlTop.ResumeLayout(false);
        pnlGuide.ResumeLayout(false);
        pnlUpdateHost.ResumeLayout(false);
        tabUpdate.ResumeLayout(false);
        tabPageUser.ResumeLayout(false);
        tabPageUser.PerformLayout();
        userLayout.ResumeLayout(false);
        userLayout.PerformLayout();
        userFilesLayout.ResumeLayout(false);
        userFilesLayout.PerformLayout();
        tlUserButtons.ResumeLayout(false);
        tabPageSingle.ResumeLayout(false);
        tabPageSingle.PerformLayout();
        singleLayout.ResumeLayout(false);
        singleLayout.PerformLayout();
        singleFilesLayout.ResumeLayout(false);
        singleFilesLayout.PerformLayout();
        tlSingleButtons.ResumeLayout(false);
        pnlStatus.ResumeLayout(false);
        tlStatus.ResumeLayout(false);
        tlStatusText.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion

        /// <summary>
        /// Immutable footer payload. A null text becomes empty. Progress is not clamped here;
        /// RaiseFooterIfChanged clamps it before creating this object.
        /// </summary>
        public sealed class FooterStatusChangedEventArgs : EventArgs
        {
            public FooterStatusChangedEventArgs(string text, bool busy, int progressPercent)
            {
                Text = text ?? string.Empty;
                Busy = busy;
                ProgressPercent = progressPercent;
            }

            public string Text { get; }
            public bool Busy { get; }
            public int ProgressPercent { get; }
        }

        /// <summary>
        /// Modal serial-port picker. It can only be created through the static ShowDialog, which
        /// disposes it after use.
        /// </summary>
        private sealed class ComSelectDialog : Form
        {
            private readonly bool _required;

            /// <summary>
            /// Uses the selected item if there is one, otherwise the trimmed combo text, which can
            /// be empty but not null.
            /// </summary>
            public string? SelectedPort
            {
                get
                {
                    var selected = _cb.SelectedItem as string;
                    if (selected == null) selected = (_cb.Text ?? "").Trim();
                    return selected;
                }
            }

            private readonly Label _lbl = new Label();
            private readonly ComboBox _cb = new ComboBox();
            private readonly Button _btnRescan = new Button();
            private readonly Button _btnOk = new Button();
            private readonly Button _btnCancel = new Button();

            /// <summary>
            /// Fixed 360×142 layout. Example: the label is 340 wide, the combo 360−20−6−80 = 254,
            /// and the OK/Cancel buttons (360−30)/2 = 165 wide at y = 142−10−30 = 102.
            /// </summary>
            private ComSelectDialog(string? title, string? message, bool required, string? preselect)
            {
                _required = required;

                Text = title ?? AppText.Dialog_Title_ComSelect;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false;
                MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;

                int margin = 10;
                int gap = 6;
                ClientSize = new Size(360, 142);

                _lbl.Location = new Point(margin, margin);
                _lbl.Size = new Size(ClientSize.Width - margin * 2, 44);
                _lbl.TextAlign = ContentAlignment.MiddleCenter;
                _lbl.Text = message ?? "";

                _cb.DropDownStyle = ComboBoxStyle.DropDownList;
                int rescanW = 80;
                _cb.Location = new Point(margin, _lbl.Bottom + gap);
                _cb.Size = new Size(ClientSize.Width - margin * 2 - gap - rescanW, 26);

                _btnRescan.Text = AppText.Common_Button_Rescan;
                _btnRescan.Location = new Point(_cb.Right + gap, _cb.Top - 1);
                _btnRescan.Size = new Size(rescanW, 28);
                _btnRescan.Click += (_, __) => ReloadPorts(null);

                int buttonH = 30;
                int buttonW = (ClientSize.Width - margin * 3) / 2;
                int buttonY = ClientSize.Height - margin - buttonH;

                _btnOk.Text = AppText.Common_Button_OK;
                _btnOk.Location = new Point(margin, buttonY);
                _btnOk.Size = new Size(buttonW, buttonH);
                _btnOk.DialogResult = DialogResult.OK;

                _btnCancel.Text = AppText.Common_Button_Cancel;
                _btnCancel.Location = new Point(_btnOk.Right + margin, buttonY);
                _btnCancel.Size = new Size(buttonW, buttonH);
                _btnCancel.DialogResult = DialogResult.Cancel;

                Controls.AddRange(new Control[] { _lbl, _cb, _btnRescan, _btnOk, _btnCancel });
                AcceptButton = _btnOk;
                CancelButton = _btnCancel;

                // The first load runs after the buttons exist because it sets whether OK is
                // enabled.
                ReloadPorts(preselect);
            }

            /// <summary>
            /// Prefers the given port, otherwise the current selection, so Rescan (which passes
            /// null) keeps the user's choice if that port still exists. If neither is found it
            /// falls back to the first port. When a port is required, OK is disabled if no ports
            /// are found or if enumeration throws.
            /// </summary>
            private void ReloadPorts(string? preselect)
            {
                var want = (preselect ?? "").Trim();
                if (string.IsNullOrWhiteSpace(want)) want = (SelectedPort ?? "").Trim();

                _cb.BeginUpdate();
                try
                {
                    _cb.Items.Clear();
                    foreach (var port in SystemSerialPortDiscovery.GetCleanPortNames())
                        _cb.Items.Add(port);

                    if (!string.IsNullOrWhiteSpace(want))
                    {
                        int idx = _cb.Items.IndexOf(want);
                        if (idx >= 0) _cb.SelectedIndex = idx;
                    }

                    if (_cb.SelectedIndex < 0 && _cb.Items.Count > 0) _cb.SelectedIndex = 0;

                    _btnOk.Enabled = !_required || _cb.Items.Count > 0;
                }
                catch
                {
                    _btnOk.Enabled = !_required;
                }
                finally
                {
                    _cb.EndUpdate();
                }
            }

            /// <summary>
            /// Returns null when the dialog is cancelled, or when a port is required but none was
            /// chosen. Otherwise it returns the chosen name.
            /// </summary>
            public static string? ShowDialog(IWin32Window owner, string title, string message, bool required, string? preselect = null)
            {
                using var dlg = new ComSelectDialog(title, message, required, preselect);
                if (dlg.ShowDialog(owner) != DialogResult.OK) return null;

                var port = dlg.SelectedPort;
                if (required && string.IsNullOrWhiteSpace(port)) return null;
                return port;
            }
        }
    }
}
