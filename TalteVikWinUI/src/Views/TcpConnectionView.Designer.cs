using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TalteVik.WinUI.Language;

namespace TalteVik.WinUI.Views;

partial class TCPConnectionView
{
    private IContainer components = null!;
    private TableLayoutPanel tlRoot = null!;
    private Panel panelHeader = null!;
    private Label lblInfo = null!;
    private TableLayoutPanel tlMain = null!;
    private TableLayoutPanel tlTcp = null!;
    private Label lblHost = null!;
    private Label lblPort = null!;
    private TextBox txtHost = null!;
    private NumericUpDown nudPort = null!;
    private CheckBox chkNoDelay = null!;
    private CheckBox chkGotoModel = null!;
    private TableLayoutPanel tlHint = null!;
    private Label lblModelHint = null!;
    private CheckBox chkRemoveThisNext = null!;
    private Panel pnlButtons = null!;
    private Button btnCancel = null!;
    private Button btnOk = null!;
    private TableLayoutPanel tlButtons = null!;

    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(TCPConnectionView));
        tlRoot = new TableLayoutPanel();
        panelHeader = new Panel();
        lblInfo = new Label();
        tlMain = new TableLayoutPanel();
        tlTcp = new TableLayoutPanel();
        lblHost = new Label();
        lblPort = new Label();
        txtHost = new TextBox();
        nudPort = new NumericUpDown();
        chkNoDelay = new CheckBox();
        chkGotoModel = new CheckBox();
        tlHint = new TableLayoutPanel();
        lblModelHint = new Label();
        chkRemoveThisNext = new CheckBox();
        pnlButtons = new Panel();
        tlButtons = new TableLayoutPanel();
        btnOk = new Button();
        btnCancel = new Button();
        tlRoot.SuspendLayout();
        panelHeader.SuspendLayout();
        tlMain.SuspendLayout();
        tlTcp.SuspendLayout();
        ((ISupportInitialize)nudPort).BeginInit();
        tlHint.SuspendLayout();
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
        tlRoot.MinimumSize = new Size(320, 250);
        tlRoot.Name = "tlRoot";
        tlRoot.RowCount = 2;
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlRoot.Size = new Size(320, 250);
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
        panelHeader.Size = new Size(320, 29);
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
        lblInfo.Size = new Size(113, 19);
        lblInfo.TabIndex = 0;
        lblInfo.Tag = "bar:header role:conn";
        lblInfo.Text = "接続方式: TCP/IP";
        lblInfo.TextAlign = ContentAlignment.MiddleLeft;
        //
        // tlMain
        //
        tlMain.AutoSize = true;
        tlMain.BackColor = Color.FromArgb(245, 245, 245);
        tlMain.ColumnCount = 1;
        tlMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlMain.Controls.Add(tlTcp, 0, 0);
        tlMain.Controls.Add(chkNoDelay, 0, 1);
        tlMain.Controls.Add(chkGotoModel, 0, 2);
        tlMain.Controls.Add(tlHint, 0, 3);
        tlMain.Controls.Add(pnlButtons, 0, 4);
        tlMain.Dock = DockStyle.Fill;
        tlMain.ForeColor = Color.FromArgb(32, 32, 32);
        tlMain.Location = new Point(0, 29);
        tlMain.Margin = new Padding(0);
        tlMain.Name = "tlMain";
        tlMain.Padding = new Padding(10);
        tlMain.RowCount = 5;
        tlMain.RowStyles.Add(new RowStyle());
        tlMain.RowStyles.Add(new RowStyle());
        tlMain.RowStyles.Add(new RowStyle());
        tlMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
        tlMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlMain.Size = new Size(320, 221);
        tlMain.TabIndex = 1;
        //
        // tlTcp
        //
        tlTcp.AutoSize = true;
        tlTcp.BackColor = Color.FromArgb(245, 245, 245);
        tlTcp.ColumnCount = 2;
        tlTcp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 85F));
        tlTcp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlTcp.Controls.Add(lblHost, 0, 0);
        tlTcp.Controls.Add(lblPort, 0, 1);
        tlTcp.Controls.Add(txtHost, 1, 0);
        tlTcp.Controls.Add(nudPort, 1, 1);
        tlTcp.Dock = DockStyle.Top;
        tlTcp.ForeColor = Color.FromArgb(32, 32, 32);
        tlTcp.Location = new Point(10, 10);
        tlTcp.Margin = new Padding(0, 0, 0, 6);
        tlTcp.Name = "tlTcp";
        tlTcp.RowCount = 2;
        tlTcp.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
        tlTcp.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
        tlTcp.Size = new Size(300, 64);
        tlTcp.TabIndex = 0;
        //
        // lblHost
        //
        lblHost.Anchor = AnchorStyles.Right;
        lblHost.AutoSize = true;
        lblHost.BackColor = Color.Transparent;
        lblHost.Font = new Font("Yu Gothic UI", 10F);
        lblHost.ForeColor = Color.FromArgb(32, 32, 32);
        lblHost.Location = new Point(31, 6);
        lblHost.Margin = new Padding(2, 0, 2, 0);
        lblHost.Name = "lblHost";
        lblHost.Size = new Size(52, 19);
        lblHost.TabIndex = 0;
        lblHost.Text = "Host：";
        lblHost.TextAlign = ContentAlignment.MiddleRight;
        //
        // lblPort
        //
        lblPort.Anchor = AnchorStyles.Right;
        lblPort.AutoSize = true;
        lblPort.BackColor = Color.Transparent;
        lblPort.Font = new Font("Yu Gothic UI", 10F);
        lblPort.ForeColor = Color.FromArgb(32, 32, 32);
        lblPort.Location = new Point(34, 38);
        lblPort.Margin = new Padding(2, 0, 2, 0);
        lblPort.Name = "lblPort";
        lblPort.Size = new Size(49, 19);
        lblPort.TabIndex = 1;
        lblPort.Text = "Port：";
        lblPort.TextAlign = ContentAlignment.MiddleRight;
        //
        // txtHost
        //
        txtHost.BackColor = Color.White;
        txtHost.Dock = DockStyle.Fill;
        txtHost.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        txtHost.ForeColor = Color.FromArgb(32, 32, 32);
        txtHost.Location = new Point(87, 4);
        txtHost.Margin = new Padding(2, 4, 2, 2);
        txtHost.Name = "txtHost";
        txtHost.PlaceholderText = UiText.TcpConnection_Host_Placeholder;
        txtHost.Size = new Size(211, 25);
        txtHost.TabIndex = 2;
        //
        // nudPort
        //
        nudPort.Anchor = AnchorStyles.Left;
        nudPort.BackColor = Color.White;
        nudPort.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        nudPort.ForeColor = Color.FromArgb(32, 32, 32);
        nudPort.Location = new Point(87, 36);
        nudPort.Margin = new Padding(2, 4, 2, 2);
        nudPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
        nudPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        nudPort.Name = "nudPort";
        nudPort.Size = new Size(120, 25);
        nudPort.TabIndex = 3;
        nudPort.Value = new decimal(new int[] { 10001, 0, 0, 0 });
        //
        // chkNoDelay
        //
        chkNoDelay.AutoSize = true;
        chkNoDelay.BackColor = Color.Transparent;
        chkNoDelay.Checked = true;
        chkNoDelay.CheckState = CheckState.Checked;
        chkNoDelay.Dock = DockStyle.Fill;
        chkNoDelay.FlatStyle = FlatStyle.Flat;
        chkNoDelay.Font = new Font("Yu Gothic UI", 10F);
        chkNoDelay.ForeColor = Color.FromArgb(32, 32, 32);
        chkNoDelay.Location = new Point(60, 82);
        chkNoDelay.Margin = new Padding(50, 2, 2, 2);
        chkNoDelay.Name = "chkNoDelay";
        chkNoDelay.Size = new Size(248, 23);
        chkNoDelay.TabIndex = 1;
        chkNoDelay.Tag = "";
        chkNoDelay.Text = UiText.TcpConnection_Check_NoDelay;
        chkNoDelay.UseVisualStyleBackColor = false;
        //
        // chkGotoModel
        //
        chkGotoModel.AutoSize = true;
        chkGotoModel.BackColor = Color.Transparent;
        chkGotoModel.Checked = true;
        chkGotoModel.CheckState = CheckState.Checked;
        chkGotoModel.FlatStyle = FlatStyle.Flat;
        chkGotoModel.Font = new Font("Yu Gothic UI", 10F);
        chkGotoModel.ForeColor = Color.Black;
        chkGotoModel.Location = new Point(27, 109);
        chkGotoModel.Margin = new Padding(17, 2, 2, 2);
        chkGotoModel.MaximumSize = new Size(261, 0);
        chkGotoModel.Name = "chkGotoModel";
        chkGotoModel.Size = new Size(146, 23);
        chkGotoModel.TabIndex = 1;
        chkGotoModel.Tag = "theme:ignore model-option";
        chkGotoModel.Text = UiText.ConnectionDialog_GotoModel;
        chkGotoModel.UseVisualStyleBackColor = false;
        //
        // tlHint
        //
        tlHint.AutoSize = true;
        tlHint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tlHint.BackColor = Color.FromArgb(245, 245, 245);
        tlHint.ColumnCount = 4;
        tlHint.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 25F));
        tlHint.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlHint.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
        tlHint.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
        tlHint.Controls.Add(lblModelHint, 1, 0);
        tlHint.Controls.Add(chkRemoveThisNext, 1, 1);
        tlHint.Dock = DockStyle.Top;
        tlHint.ForeColor = Color.FromArgb(32, 32, 32);
        tlHint.Location = new Point(10, 134);
        tlHint.Margin = new Padding(0);
        tlHint.MinimumSize = new Size(280, 0);
        tlHint.Name = "tlHint";
        tlHint.RowCount = 2;
        tlHint.RowStyles.Add(new RowStyle());
        tlHint.RowStyles.Add(new RowStyle());
        tlHint.Size = new Size(300, 42);
        tlHint.TabIndex = 2;
        //
        // lblModelHint
        //
        lblModelHint.AutoSize = true;
        lblModelHint.FlatStyle = FlatStyle.Flat;
        lblModelHint.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        lblModelHint.ForeColor = Color.Black;
        lblModelHint.Location = new Point(25, 0);
        lblModelHint.Margin = new Padding(0);
        lblModelHint.MaximumSize = new Size(255, 0);
        lblModelHint.Name = "lblModelHint";
        lblModelHint.Size = new Size(190, 19);
        lblModelHint.TabIndex = 0;
        lblModelHint.Tag = "theme:ignore model-option";
        lblModelHint.Text = "初回接続時はモデル設定を推奨";
        lblModelHint.TextAlign = ContentAlignment.MiddleLeft;
        //
        // chkRemoveThisNext
        //
        chkRemoveThisNext.AutoSize = true;
        chkRemoveThisNext.BackColor = Color.Transparent;
        chkRemoveThisNext.FlatStyle = FlatStyle.Flat;
        chkRemoveThisNext.Font = new Font("Yu Gothic UI", 10F);
        chkRemoveThisNext.ForeColor = Color.Black;
        chkRemoveThisNext.Location = new Point(25, 19);
        chkRemoveThisNext.Margin = new Padding(0);
        chkRemoveThisNext.MaximumSize = new Size(255, 0);
        chkRemoveThisNext.Name = "chkRemoveThisNext";
        chkRemoveThisNext.Size = new Size(149, 23);
        chkRemoveThisNext.TabIndex = 2;
        chkRemoveThisNext.Tag = "theme:ignore model-option";
        chkRemoveThisNext.Text = UiText.ConnectionDialog_SkipNextTime;
        chkRemoveThisNext.UseVisualStyleBackColor = false;
        //
        // pnlButtons
        //
        pnlButtons.BackColor = Color.FromArgb(245, 245, 245);
        pnlButtons.Controls.Add(tlButtons);
        pnlButtons.Dock = DockStyle.Fill;
        pnlButtons.ForeColor = Color.FromArgb(32, 32, 32);
        pnlButtons.Location = new Point(10, 184);
        pnlButtons.Margin = new Padding(0);
        pnlButtons.Name = "pnlButtons";
        pnlButtons.Size = new Size(300, 27);
        pnlButtons.TabIndex = 4;
        //
        // tlButtons
        //
        tlButtons.BackColor = Color.FromArgb(245, 245, 245);
        tlButtons.ColumnCount = 5;
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32F));
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlButtons.Controls.Add(btnOk, 1, 0);
        tlButtons.Controls.Add(btnCancel, 3, 0);
        tlButtons.Dock = DockStyle.Fill;
        tlButtons.ForeColor = Color.FromArgb(32, 32, 32);
        tlButtons.Location = new Point(0, 0);
        tlButtons.Margin = new Padding(0);
        tlButtons.Name = "tlButtons";
        tlButtons.RowCount = 1;
        tlButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlButtons.Size = new Size(300, 27);
        tlButtons.TabIndex = 0;
        //
        // btnOk
        //
        btnOk.Anchor = AnchorStyles.Top;
        btnOk.BackColor = Color.FromArgb(247, 250, 252);
        btnOk.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
        btnOk.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
        btnOk.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
        btnOk.FlatStyle = FlatStyle.Flat;
        btnOk.Font = new Font("Yu Gothic UI", 10F);
        btnOk.ForeColor = Color.FromArgb(32, 32, 32);
        btnOk.Location = new Point(36, 2);
        btnOk.Margin = new Padding(2);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(96, 23);
        btnOk.TabIndex = 0;
        btnOk.Tag = "theme:border=always";
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = false;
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
        btnCancel.Location = new Point(168, 2);
        btnCancel.Margin = new Padding(2);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(96, 23);
        btnCancel.TabIndex = 1;
        btnCancel.Tag = "theme:border=always";
        btnCancel.Text = "キャンセル";
        btnCancel.UseVisualStyleBackColor = false;
        //
        // TCPConnectionView
        //
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackColor = Color.FromArgb(245, 245, 245);
        ClientSize = new Size(320, 250);
        Controls.Add(tlRoot);
        Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        FormBorderStyle = FormBorderStyle.None;
        Icon = (Icon)resources.GetObject("$this.Icon");
        Margin = new Padding(2);
        MinimumSize = new Size(320, 250);
        Name = "TCPConnectionView";
        ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        TabText = "TCP/IP";
        Text = "TCP/IP";
        Load += TCPConnectionView_Load;
        tlRoot.ResumeLayout(false);
        tlRoot.PerformLayout();
        panelHeader.ResumeLayout(false);
        panelHeader.PerformLayout();
        tlMain.ResumeLayout(false);
        tlMain.PerformLayout();
        tlTcp.ResumeLayout(false);
        tlTcp.PerformLayout();
        ((ISupportInitialize)nudPort).EndInit();
        tlHint.ResumeLayout(false);
        tlHint.PerformLayout();
        pnlButtons.ResumeLayout(false);
        tlButtons.ResumeLayout(false);
        ResumeLayout(false);
    }
}
