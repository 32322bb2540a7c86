/*
 * Shows a start-up choice of how to reach a device and reports the choice to the host only through
 * events. Tile clicks raise TransportSelected and then the specific event. The offline and
 * firmware-update paths also mark the view Completed and close it. Any other close raises
 * CancelRequested at most once, unless the host has called MarkCompleted first. The theme hooks
 * recolour tile borders and rebuild the tile icons from the palette's foreground colour.
 */
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace TalteVik.WinUI.Views
{
    public sealed class ConnectionMethodSelectView : DockChildBase
    {
        /// <summary>
        /// Set on the first cancel notice, so CancelRequested fires once even when the Cancel
        /// button and the later OnFormClosing both report it.
        /// </summary>
        private bool _cancelNotified;
        private const int TileIconSize = 52;
        private static readonly Color TileBorderDark = Color.FromArgb(30, 57, 74);
        private static readonly Color TileBorderLight = Color.FromArgb(210, 210, 210);
        /// <summary>
        /// Holds the ARGB of the colour the current icons were drawn with, so a theme pass with an
        /// unchanged colour skips rebuilding them.
        /// </summary>
        private int _lastIconColorArgb = int.MinValue;
        private readonly FocusSink _focusSink = new FocusSink();
        public event EventHandler CancelRequested;
        public event EventHandler SerialComSelected;
        public event EventHandler EthernetTcpSelected;
        public event EventHandler FirmUpdateRequested;
        public event EventHandler<string> OfflineConfirmed;
        /// <summary>
        /// Raised before SerialComSelected or EthernetTcpSelected, and before OfflineConfirmed on
        /// the offline path; the firmware-update path does not raise it.
        /// </summary>
        public event EventHandler<TransportKind> TransportSelected;

        /// <summary>
        /// Set by CompleteAndClose or MarkCompleted; while false, closing the view counts as a
        /// cancel.
        /// </summary>
        public bool Completed { get; private set; }

        public ConnectionMethodSelectView()
        {
            InitializeComponent();

            // The 1x1 sink sits off-screen and is what ClearFocus moves focus to, so no tile shows
            // a focus cue.
            Controls.Add(_focusSink);
            WireUi();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ApplyStartupLayout();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Posted rather than called, so the focus move runs after the current show handling
            // finishes.
            BeginInvoke(new Action(ClearFocus));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (Completed)
            {
                return;
            }

            NotifyCancelIfNeeded();
        }

        /// <summary>
        /// SelectTransport does not close or complete the view, so the host must call this before
        /// closing it after a COM or TCP choice, or the close raises CancelRequested.
        /// </summary>
        public void MarkCompleted()
        {
            Completed = true;
        }

        protected override void ApplyUiTextCore()
        {
            Text = UiText.ConnectionMethodSelectView_Title;
            TabText = UiText.ConnectionMethodSelectView_TabText;
            // Each control is null-checked, so a call made before the designer fields are assigned
            // does nothing to that control.
            if (lblInfo != null) lblInfo.Text = UiText.ConnectionMethodSelectView_HeaderInfo;
            if (btnCom != null) btnCom.Text = UiText.ConnectionMethodSelectView_Button_Com;
            if (btnEthernetTcp != null) btnEthernetTcp.Text = UiText.ConnectionMethodSelectView_Button_Tcp;
            if (btnOffline != null) btnOffline.Text = UiText.ConnectionMethodSelectView_Button_Offline;
            if (btnFirmUpdate != null) btnFirmUpdate.Text = UiText.Menu_File_FirmUpdate;
            if (lblFirmware != null) lblFirmware.Text = UiText.ConnectionMethodSelectView_Label_Firmware;
            if (txtFirmware != null) txtFirmware.PlaceholderText = UiText.ConnectionMethodSelectView_Firmware_Placeholder;
            if (btnOfflineOk != null) btnOfflineOk.Text = UiText.ConnectionMethodSelectView_Button_OfflineStart;
            if (btnCancel != null) btnCancel.Text = Domain.Language.AppText.Common_Button_Cancel;
        }

        public override void ApplyThemeCore(UiThemePalette p)
        {
            base.ApplyThemeCore(p);
            // Runs after the base call so these foreground colours and borders are applied on top
            // of what the base palette pass set.
            ApplyAvailabilityLook();
            ApplyTileBorderColors();
            RefreshButtonIcons();
        }

        private void ApplyAvailabilityLook()
        {
            // COM・未接続・ファーム更新は常に選択可能。
            ApplyAvailableTile(btnCom);
            ApplyAvailableTile(btnOffline);
            ApplyAvailableTile(btnFirmUpdate);

            // TCP/IP は操作を抑制（文字色=パレット）。
            if (btnEthernetTcp != null)
            {
                btnEthernetTcp.Enabled = false;
                btnEthernetTcp.ForeColor = Theme.Palette.All_Fore;
            }
        }

        private void ApplyAvailableTile(Button b)
        {
            if (b == null) return;
            b.Enabled = true;
            b.ForeColor = Theme.Palette.All_Fore;
        }

        // タイル境界色は背景の明暗で切り替える（ライト=#D2D2D2 / ダーク=#1E394A）
        private void ApplyTileBorderColors()
        {
            // Reads the back colour of the root table, falling back to the form's own, as it
            // stands after the base theme call.
            Color back = tlRoot?.BackColor ?? BackColor;
            bool dark = IsDarkColor(back);
            Color border = dark ? TileBorderDark : TileBorderLight;
            ApplyTileBorderColor(btnCom, border);
            ApplyTileBorderColor(btnOffline, border);
            ApplyTileBorderColor(btnEthernetTcp, border);
            ApplyTileBorderColor(btnFirmUpdate, border);
        }

        private static void ApplyTileBorderColor(Button button, Color border)
        {
            if (button == null) return;
            button.FlatAppearance.BorderColor = border;
        }

        private static bool IsDarkColor(Color c)
        {
            // Weighted brightness from 0 to 255; the designer's light grey (245,245,245) gives
            // 245, so it counts as light. The dark border colour (30,57,74) gives
            // (8970+33459+8436)/1000 = 50, so it counts as dark.
            int luminance = (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
            return luminance < 160;
        }

        // ダークは薄色・ライトは濃色で描画する（テーマ文字色と一致）
        private void RefreshButtonIcons()
        {
            Color fore = Theme.Palette.All_Fore;
            int argb = fore.ToArgb();
            // A tile with no image forces a rebuild even when the colour is unchanged, so the
            // first theme pass always fills in the icons.
            if (_lastIconColorArgb == argb && (btnCom == null || btnCom.Image != null)
                                           && (btnOffline == null || btnOffline.Image != null)
                                           && (btnFirmUpdate == null || btnFirmUpdate.Image != null))
                return;

            _lastIconColorArgb = argb;
            if (btnCom != null)
                SetButtonImage(btnCom, IconFactory.CreateComTransport(fore, 82));
            if (btnOffline != null)
                SetButtonImage(btnOffline, IconFactory.CreateOffline(fore, TileIconSize));
            if (btnFirmUpdate != null)
                SetButtonImage(btnFirmUpdate, IconFactory.CreateFirmwareUpdate(fore, TileIconSize));
        }

        private static void SetButtonImage(Button b, Image img)
        {
            Image old = b.Image;
            b.Image = img;
            // The old image is disposed only after the button holds the new one, so the button
            // never paints a disposed image; failures while disposing are ignored.
            try { old?.Dispose(); } catch { }
        }

        private void WireUi()
        {
            // Reports the cancel before Close, so the OnFormClosing pass finds _cancelNotified
            // already set and stays silent.
            btnCancel.Click += (_, __) =>
            {
                NotifyCancelIfNeeded();
                try { Close(); } catch { }
            };

            btnCom.Click += (_, __) => SelectTransport(TransportKind.SerialCom, SerialComSelected);
            btnEthernetTcp.Click += (_, __) => SelectTransport(TransportKind.EthernetTcp, EthernetTcpSelected);
            btnOffline.Click += (_, __) =>
            {
                // The panel takes the offline tile's cell, and the firmware box gets focus with
                // its text selected so typing replaces it.
                SetOfflinePanelVisible(true);
                if (txtFirmware != null)
                {
                    txtFirmware.Focus();
                    txtFirmware.SelectAll();
                }
            };
            btnFirmUpdate.Click += (_, __) =>
            {
                SetOfflinePanelVisible(false);
                ClearFocus();
                CompleteAndClose(() => FirmUpdateRequested?.Invoke(this, EventArgs.Empty));
            };
            btnOfflineOk.Click += (_, __) =>
            {
                // Blank or whitespace input becomes null, and anything else is trimmed, so "
                // 4.00.00 " is sent as "4.00.00".
                string fw = string.IsNullOrWhiteSpace(txtFirmware.Text) ? null : txtFirmware.Text.Trim();
                CompleteAndClose(() =>
                {
                    TransportSelected?.Invoke(this, TransportKind.Offline);
                    OfflineConfirmed?.Invoke(this, fw);
                });
            };
            if (txtFirmware != null && btnOfflineOk != null)
            {
                txtFirmware.KeyDown += (_, e) =>
                {
                    if (e.KeyCode != Keys.Enter) return;
                    // Suppressed so the Enter key goes no further, and the press reuses the OK
                    // button's click path.
                    e.SuppressKeyPress = true;
                    btnOfflineOk.PerformClick();
                };
            }
        }

        private void CompleteAndClose(Action notify)
        {
            // Set before the events fire and before Close, so OnFormClosing sees the view as
            // completed and raises no cancel.
            Completed = true;
            notify();
            try { Close(); } catch { }
        }

        private void SelectTransport(TransportKind kind, EventHandler selectedEvent)
        {
            SetOfflinePanelVisible(false);
            ClearFocus();
            TransportSelected?.Invoke(this, kind);
            selectedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyCancelIfNeeded()
        {
            if (_cancelNotified)
            {
                return;
            }

            _cancelNotified = true;
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }

        private void SetOfflinePanelVisible(bool visible)
        {
            if (pnlOffline == null || btnOffline == null) return;
            // Even when nothing changes, the accept button is still refreshed, because button
            // enabled or visible states may have changed since.
            if (pnlOffline.Visible == visible && btnOffline.Visible == !visible)
            {
                UpdateDefaultButtons();
                return;
            }

            pnlOffline.Visible = visible;
            btnOffline.Visible = !visible;
            if (visible) pnlOffline.BringToFront();
            else btnOffline.BringToFront();
            UpdateDefaultButtons();
        }

        private void UpdateDefaultButtons()
        {
            if (IsDisposed)
            {
                return;
            }

            // Picks the button Enter acts on: offline OK while the panel is shown and usable,
            // otherwise COM if usable, otherwise none.
            IButtonControl next =
                pnlOffline != null && pnlOffline.Visible &&
                btnOfflineOk != null && btnOfflineOk.Visible && btnOfflineOk.Enabled
                    ? btnOfflineOk
                    : btnCom != null && btnCom.Visible && btnCom.Enabled
                        ? btnCom
                        : null;

            if (!ReferenceEquals(AcceptButton, next))
            {
                AcceptButton = next;
            }
        }

        private void ClearFocus()
        {
            if (IsDisposed)
            {
                return;
            }

            if (_focusSink.IsDisposed)
            {
                return;
            }

            if (_focusSink.CanFocus)
            {
                _focusSink.Focus();
            }
        }

        private void ApplyStartupLayout()
        {
            if (btnEthernetTcp != null)
            {
                // The TCP tile is kept out of sight and out of tab order, and the grid is then
                // laid out without its row.
                btnEthernetTcp.Visible = false;
                btnEthernetTcp.Enabled = false;
                btnEthernetTcp.TabStop = false;
            }
            SetOfflinePanelVisible(false);
            UpdateGridMode();
        }

        private void UpdateGridMode()
        {
            if (tlGrid == null || btnCom == null) return;
            // With TCP hidden, btnCom spans both rows at column 0, so the left column is one tall
            // COM tile.
            bool hasEthernetRow = btnEthernetTcp?.Visible == true;

            tlGrid.SuspendLayout();
            try
            {
                while (tlGrid.RowStyles.Count < 2) tlGrid.RowStyles.Add(new RowStyle());
                tlGrid.RowStyles[0].SizeType = SizeType.Percent;
                tlGrid.RowStyles[0].Height = 50;
                tlGrid.RowStyles[1].SizeType = SizeType.Percent;
                tlGrid.RowStyles[1].Height = 50;
                tlGrid.SetRowSpan(btnCom, hasEthernetRow ? 1 : 2);
            }
            finally
            {
                tlGrid.ResumeLayout();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing) { base.Dispose(false); return; }
            // Disposal asked for from another thread is posted back to the UI thread and repeated
            // there as Dispose(true), and any failure to post is ignored.
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
                try { BeginInvoke(new Action(() => Dispose(true))); }
                catch { }
                return;
            }

            components?.Dispose();
            base.Dispose(true);
        }

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tlRoot;
        private Panel panelHeader;
        private Label lblInfo;
        private TableLayoutPanel tlMain;
        private TableLayoutPanel tlGrid;
        private Button btnCom;
        private Button btnOffline;
        private Button btnEthernetTcp;
        private Button btnFirmUpdate;
        private Panel pnlButtons;
        private TableLayoutPanel tlButtons;
        private Button btnCancel;
        private Panel pnlOffline;
        private Label lblFirmware;
        private TextBox txtFirmware;
        private Button btnOfflineOk;

        /// <summary>
        /// Lays out a header bar over a 2x2 tile grid and a centred Cancel button. pnlOffline
        /// shares cell (1,0) with btnOffline and starts hidden. All colours here are light defaults
        /// that the theme pass replaces.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionMethodSelectView));
            tlRoot = new TableLayoutPanel();
            panelHeader = new Panel();
            lblInfo = new Label();
            tlMain = new TableLayoutPanel();
            tlGrid = new TableLayoutPanel();
            btnCom = new Button();
            btnOffline = new Button();
            pnlOffline = new Panel();
            lblFirmware = new Label();
            txtFirmware = new TextBox();
            btnOfflineOk = new Button();
            btnEthernetTcp = new Button();
            btnFirmUpdate = new Button();
            pnlButtons = new Panel();
            tlButtons = new TableLayoutPanel();
            btnCancel = new Button();
            tlRoot.SuspendLayout();
            panelHeader.SuspendLayout();
            tlMain.SuspendLayout();
            tlGrid.SuspendLayout();
            pnlOffline.SuspendLayout();
            pnlButtons.SuspendLayout();
            tlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // tlRoot
            // 
            tlRoot.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlRoot.BackColor = Color.FromArgb(245, 245, 245);
            tlRoot.ColumnCount = 1;
            tlRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlRoot.Controls.Add(panelHeader, 0, 0);
            tlRoot.Controls.Add(tlMain, 0, 1);
            tlRoot.Dock = DockStyle.Fill;
            tlRoot.ForeColor = Color.FromArgb(32, 32, 32);
            tlRoot.Location = new Point(0, 0);
            tlRoot.Margin = new Padding(0);
            tlRoot.Name = "tlRoot";
            tlRoot.RowCount = 2;
            tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
            tlRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlRoot.Size = new Size(500, 315);
            tlRoot.TabIndex = 0;
            // 
            // panelHeader
            // 
            panelHeader.BackColor = Color.FromArgb(247, 250, 252);
            panelHeader.Controls.Add(lblInfo);
            panelHeader.Dock = DockStyle.Fill;
            panelHeader.ForeColor = Color.FromArgb(32, 32, 32);
            panelHeader.Location = new Point(0, 0);
            panelHeader.Margin = new Padding(0);
            panelHeader.Name = "panelHeader";
            panelHeader.Size = new Size(500, 29);
            panelHeader.TabIndex = 0;
            panelHeader.Tag = "bar:header";
            // 
            // lblInfo
            // 
            lblInfo.Anchor = AnchorStyles.Left;
            lblInfo.AutoSize = true;
            lblInfo.BackColor = Color.FromArgb(247, 250, 252);
            lblInfo.ForeColor = Color.FromArgb(32, 32, 32);
            lblInfo.Location = new Point(6, 6);
            lblInfo.Margin = new Padding(2, 0, 2, 0);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(153, 17);
            lblInfo.TabIndex = 0;
            lblInfo.Tag = "bar:header role:conn";
            lblInfo.Text = "接続方式を選択してください";
            lblInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tlMain
            // 
            tlMain.BackColor = Color.FromArgb(245, 245, 245);
            tlMain.ColumnCount = 1;
            tlMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlMain.Controls.Add(tlGrid, 0, 0);
            tlMain.Controls.Add(pnlButtons, 0, 1);
            tlMain.Dock = DockStyle.Fill;
            tlMain.ForeColor = Color.FromArgb(32, 32, 32);
            tlMain.Location = new Point(0, 29);
            tlMain.Margin = new Padding(0);
            tlMain.Name = "tlMain";
            tlMain.Padding = new Padding(6);
            tlMain.RowCount = 2;
            tlMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));
            tlMain.Size = new Size(500, 286);
            tlMain.TabIndex = 1;
            // 
            // tlGrid
            // 
            tlGrid.BackColor = Color.FromArgb(245, 245, 245);
            tlGrid.ColumnCount = 2;
            tlGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlGrid.Controls.Add(btnCom, 0, 0);
            tlGrid.Controls.Add(btnOffline, 1, 0);
            tlGrid.Controls.Add(pnlOffline, 1, 0);
            tlGrid.Controls.Add(btnEthernetTcp, 0, 1);
            tlGrid.Controls.Add(btnFirmUpdate, 1, 1);
            tlGrid.Dock = DockStyle.Fill;
            tlGrid.ForeColor = Color.FromArgb(32, 32, 32);
            tlGrid.Location = new Point(6, 6);
            tlGrid.Margin = new Padding(0);
            tlGrid.Name = "tlGrid";
            tlGrid.RowCount = 2;
            tlGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 110F));
            tlGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 110F));
            tlGrid.Size = new Size(488, 230);
            tlGrid.TabIndex = 0;
            // 
            // btnCom
            // 
            btnCom.BackColor = Color.FromArgb(247, 250, 252);
            btnCom.Dock = DockStyle.Fill;
            btnCom.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnCom.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnCom.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnCom.FlatStyle = FlatStyle.Flat;
            btnCom.Font = new Font("Yu Gothic UI", 17F, FontStyle.Bold, GraphicsUnit.Point, 128);
            btnCom.ForeColor = Color.FromArgb(32, 32, 32);
            btnCom.Location = new Point(0, 0);
            btnCom.Margin = new Padding(0);
            btnCom.Name = "btnCom";
            btnCom.Size = new Size(244, 110);
            btnCom.TabIndex = 0;
            btnCom.Tag = "\"theme:border=palette\"";
            btnCom.ImageAlign = ContentAlignment.MiddleCenter;
            btnCom.Padding = new Padding(10);
            btnCom.Text = "COM";
            btnCom.TextAlign = ContentAlignment.MiddleCenter;
            btnCom.TextImageRelation = TextImageRelation.ImageAboveText;
            btnCom.UseVisualStyleBackColor = false;
            // 
            // btnOffline
            // 
            btnOffline.BackColor = Color.FromArgb(247, 250, 252);
            btnOffline.Dock = DockStyle.Fill;
            btnOffline.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnOffline.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnOffline.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnOffline.FlatStyle = FlatStyle.Flat;
            btnOffline.Font = new Font("Yu Gothic UI", 15F, FontStyle.Bold, GraphicsUnit.Point, 128);
            btnOffline.ForeColor = Color.FromArgb(32, 32, 32);
            btnOffline.Location = new Point(0, 110);
            btnOffline.Margin = new Padding(0);
            btnOffline.Name = "btnOffline";
            btnOffline.Size = new Size(244, 110);
            btnOffline.TabIndex = 1;
            btnOffline.Tag = "\"theme:border=palette\"";
            btnOffline.ImageAlign = ContentAlignment.MiddleCenter;
            btnOffline.Padding = new Padding(10);
            btnOffline.Text = "未接続";
            btnOffline.TextAlign = ContentAlignment.MiddleCenter;
            btnOffline.TextImageRelation = TextImageRelation.ImageAboveText;
            btnOffline.UseVisualStyleBackColor = false;
            // 
            // pnlOffline
            // 
            pnlOffline.BackColor = Color.FromArgb(247, 250, 252);
            pnlOffline.BorderStyle = BorderStyle.FixedSingle;
            pnlOffline.Controls.Add(lblFirmware);
            pnlOffline.Controls.Add(txtFirmware);
            pnlOffline.Controls.Add(btnOfflineOk);
            pnlOffline.Dock = DockStyle.Fill;
            pnlOffline.ForeColor = Color.FromArgb(32, 32, 32);
            pnlOffline.Location = new Point(244, 0);
            pnlOffline.Margin = new Padding(0);
            pnlOffline.Name = "pnlOffline";
            pnlOffline.Padding = new Padding(10);
            pnlOffline.Size = new Size(244, 110);
            pnlOffline.TabIndex = 4;
            pnlOffline.Visible = false;
            // 
            // lblFirmware
            // 
            lblFirmware.AutoSize = true;
            lblFirmware.BackColor = Color.Transparent;
            lblFirmware.Font = new Font("Yu Gothic UI", 10F);
            lblFirmware.ForeColor = Color.FromArgb(32, 32, 32);
            lblFirmware.Location = new Point(10, 10);
            lblFirmware.Margin = new Padding(0);
            lblFirmware.Name = "lblFirmware";
            lblFirmware.Size = new Size(74, 17);
            lblFirmware.TabIndex = 0;
            lblFirmware.Text = "ファームNo：";
            // 
            // txtFirmware
            // 
            txtFirmware.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtFirmware.BackColor = Color.White;
            txtFirmware.Font = new Font("Yu Gothic UI", 10F);
            txtFirmware.ForeColor = Color.FromArgb(32, 32, 32);
            txtFirmware.Location = new Point(10, 36);
            txtFirmware.Margin = new Padding(0);
            txtFirmware.Name = "txtFirmware";
            txtFirmware.PlaceholderText = "例: 4.00.00";
            txtFirmware.Size = new Size(222, 25);
            txtFirmware.TabIndex = 1;
            // 
            // btnOfflineOk
            // 
            btnOfflineOk.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btnOfflineOk.BackColor = Color.FromArgb(247, 250, 252);
            btnOfflineOk.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnOfflineOk.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnOfflineOk.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnOfflineOk.FlatStyle = FlatStyle.Flat;
            btnOfflineOk.Font = new Font("Yu Gothic UI", 10F);
            btnOfflineOk.ForeColor = Color.FromArgb(32, 32, 32);
            btnOfflineOk.Location = new Point(10, 70);
            btnOfflineOk.Margin = new Padding(0);
            btnOfflineOk.Name = "btnOfflineOk";
            btnOfflineOk.Size = new Size(222, 30);
            btnOfflineOk.TabIndex = 2;
            btnOfflineOk.Tag = "\"theme:border=palette\"";
            btnOfflineOk.Text = "オフラインで開始";
            btnOfflineOk.UseVisualStyleBackColor = false;
            // 
            // btnEthernetTcp
            // 
            btnEthernetTcp.BackColor = Color.FromArgb(247, 250, 252);
            btnEthernetTcp.Dock = DockStyle.Fill;
            btnEthernetTcp.Enabled = false;
            btnEthernetTcp.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnEthernetTcp.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnEthernetTcp.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnEthernetTcp.FlatStyle = FlatStyle.Flat;
            btnEthernetTcp.Font = new Font("Yu Gothic UI", 15F, FontStyle.Bold, GraphicsUnit.Point, 128);
            btnEthernetTcp.ForeColor = Color.FromArgb(32, 32, 32);
            btnEthernetTcp.Location = new Point(244, 110);
            btnEthernetTcp.Margin = new Padding(0);
            btnEthernetTcp.Name = "btnEthernetTcp";
            btnEthernetTcp.Size = new Size(244, 110);
            btnEthernetTcp.TabIndex = 2;
            btnEthernetTcp.Tag = "\"theme:border=palette\"";
            btnEthernetTcp.Padding = new Padding(10);
            btnEthernetTcp.Text = "TCP/IP";
            btnEthernetTcp.TextAlign = ContentAlignment.MiddleCenter;
            btnEthernetTcp.UseVisualStyleBackColor = false;
            // 
            // btnFirmUpdate
            // 
            btnFirmUpdate.BackColor = Color.FromArgb(247, 250, 252);
            btnFirmUpdate.Dock = DockStyle.Fill;
            btnFirmUpdate.FlatAppearance.BorderColor = Color.FromArgb(30, 57, 74);
            btnFirmUpdate.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnFirmUpdate.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnFirmUpdate.FlatStyle = FlatStyle.Flat;
            btnFirmUpdate.Font = new Font("Yu Gothic UI", 15F, FontStyle.Bold, GraphicsUnit.Point, 128);
            btnFirmUpdate.ForeColor = Color.FromArgb(32, 32, 32);
            btnFirmUpdate.Location = new Point(0, 220);
            btnFirmUpdate.Margin = new Padding(0);
            btnFirmUpdate.Name = "btnFirmUpdate";
            btnFirmUpdate.Size = new Size(244, 20);
            btnFirmUpdate.TabIndex = 3;
            btnFirmUpdate.Tag = "\"theme:border=palette\"";
            btnFirmUpdate.ImageAlign = ContentAlignment.MiddleCenter;
            btnFirmUpdate.Padding = new Padding(10);
            btnFirmUpdate.Text = "ファームウェアアップデート";
            btnFirmUpdate.TextAlign = ContentAlignment.MiddleCenter;
            btnFirmUpdate.TextImageRelation = TextImageRelation.ImageAboveText;
            btnFirmUpdate.UseVisualStyleBackColor = false;
            // 
            // pnlButtons
            // 
            pnlButtons.BackColor = Color.FromArgb(245, 245, 245);
            pnlButtons.Controls.Add(tlButtons);
            pnlButtons.Dock = DockStyle.Fill;
            pnlButtons.ForeColor = Color.FromArgb(32, 32, 32);
            pnlButtons.Location = new Point(6, 242);
            pnlButtons.Margin = new Padding(0, 6, 0, 0);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new Size(488, 38);
            pnlButtons.TabIndex = 1;
            // 
            // tlButtons
            // 
            tlButtons.BackColor = Color.FromArgb(245, 245, 245);
            tlButtons.ColumnCount = 3;
            tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlButtons.Controls.Add(btnCancel, 1, 0);
            tlButtons.Dock = DockStyle.Fill;
            tlButtons.ForeColor = Color.FromArgb(32, 32, 32);
            tlButtons.Location = new Point(0, 0);
            tlButtons.Margin = new Padding(0);
            tlButtons.Name = "tlButtons";
            tlButtons.RowCount = 1;
            tlButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlButtons.Size = new Size(488, 38);
            tlButtons.TabIndex = 0;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top;
            btnCancel.BackColor = Color.FromArgb(247, 250, 252);
            btnCancel.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnCancel.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnCancel.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Font = new Font("Yu Gothic UI", 10F);
            btnCancel.ForeColor = Color.FromArgb(32, 32, 32);
            btnCancel.Location = new Point(194, 4);
            btnCancel.Margin = new Padding(0, 4, 0, 0);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(100, 30);
            btnCancel.TabIndex = 0;
            btnCancel.Tag = "theme:border=always";
            btnCancel.Text = "キャンセル";
            btnCancel.UseVisualStyleBackColor = false;
            // 
            // ConnectionMethodSelectView
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.FromArgb(245, 245, 245);
            ClientSize = new Size(500, 315);
            Controls.Add(tlRoot);
            Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(2);
            MinimumSize = new Size(500, 315);
            Name = "ConnectionMethodSelectView";
            ShowHint = DockState.Float;
            TabText = "接続方式";
            Text = "接続方式";
            tlRoot.ResumeLayout(false);
            panelHeader.ResumeLayout(false);
            panelHeader.PerformLayout();
            tlMain.ResumeLayout(false);
            tlGrid.ResumeLayout(false);
            pnlOffline.ResumeLayout(false);
            pnlOffline.PerformLayout();
            pnlButtons.ResumeLayout(false);
            tlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// A selectable control that cannot be reached by Tab, placed at (-200,-200) and one pixel
        /// in size, used only as a place to park focus.
        /// </summary>
        private sealed class FocusSink : Control
        {
            public FocusSink()
            {
                SetStyle(ControlStyles.Selectable, true);
                TabStop = false;
                Size = new Size(1, 1);
                Location = new Point(-200, -200);
            }
        }
    }
}
