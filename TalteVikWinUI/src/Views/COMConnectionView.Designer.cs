using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TalteVik.WinUI.Language;

namespace TalteVik.WinUI.Views;

partial class COMConnectionView
{
    private IContainer components = null!;
    private TableLayoutPanel tlRoot = null!;
    private Panel panelHeader = null!;
    private Label lblInfo = null!;
    private TableLayoutPanel tlMain = null!;
    private TableLayoutPanel tlCom = null!;
    private Label lblPort = null!;
    private Label lblBaud = null!;
    private ComboBox cmbPort = null!;
    private ComboBox cmbBaud = null!;
    private Button btnRescan = null!;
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
        tlRoot = new TableLayoutPanel();
        panelHeader = new Panel();
        lblInfo = new Label();
        tlMain = new TableLayoutPanel();
        tlCom = new TableLayoutPanel();
        lblPort = new Label();
        lblBaud = new Label();
        cmbPort = new ComboBox();
        cmbBaud = new ComboBox();
        btnRescan = new Button();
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
        tlCom.SuspendLayout();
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
        lblInfo.Text = "接続方式: COM";
        lblInfo.TextAlign = ContentAlignment.MiddleLeft;
        //
        // tlMain
        //
        tlMain.AutoSize = true;
        tlMain.BackColor = Color.FromArgb(245, 245, 245);
        tlMain.ColumnCount = 1;
        tlMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlMain.Controls.Add(tlCom, 0, 0);
        tlMain.Controls.Add(chkGotoModel, 0, 1);
        tlMain.Controls.Add(tlHint, 0, 2);
        tlMain.Controls.Add(pnlButtons, 0, 3);
        tlMain.Dock = DockStyle.Fill;
        tlMain.ForeColor = Color.FromArgb(32, 32, 32);
        tlMain.Location = new Point(0, 29);
        tlMain.Margin = new Padding(0);
        tlMain.Name = "tlMain";
        tlMain.Padding = new Padding(10);
        tlMain.RowCount = 4;
        tlMain.RowStyles.Add(new RowStyle());
        tlMain.RowStyles.Add(new RowStyle());
        tlMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
        tlMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlMain.Size = new Size(320, 221);
        tlMain.TabIndex = 1;
        //
        // tlCom
        //
        tlCom.AutoSize = true;
        tlCom.BackColor = Color.FromArgb(245, 245, 245);
        tlCom.ColumnCount = 3;
        tlCom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 85F));
        tlCom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlCom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70F));
        tlCom.Controls.Add(lblPort, 0, 0);
        tlCom.Controls.Add(lblBaud, 0, 1);
        tlCom.Controls.Add(cmbPort, 1, 0);
        tlCom.Controls.Add(btnRescan, 2, 0);
        tlCom.Controls.Add(cmbBaud, 1, 1);
        tlCom.Dock = DockStyle.Top;
        tlCom.ForeColor = Color.FromArgb(32, 32, 32);
        tlCom.Location = new Point(10, 10);
        tlCom.Margin = new Padding(0, 0, 0, 6);
        tlCom.Name = "tlCom";
        tlCom.RowCount = 2;
        tlCom.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
        tlCom.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
        tlCom.Size = new Size(300, 64);
        tlCom.TabIndex = 0;
        //
        // lblPort
        //
        lblPort.Anchor = AnchorStyles.Right;
        lblPort.AutoSize = true;
        lblPort.BackColor = Color.Transparent;
        lblPort.Font = new Font("Yu Gothic UI", 10F);
        lblPort.ForeColor = Color.FromArgb(32, 32, 32);
        lblPort.Location = new Point(31, 6);
        lblPort.Margin = new Padding(2, 0, 2, 0);
        lblPort.Name = "lblPort";
        lblPort.Size = new Size(52, 19);
        lblPort.TabIndex = 0;
        lblPort.Text = "COM：";
        lblPort.TextAlign = ContentAlignment.MiddleRight;
        //
        // lblBaud
        //
        lblBaud.Anchor = AnchorStyles.Right;
        lblBaud.AutoSize = true;
        lblBaud.BackColor = Color.Transparent;
        lblBaud.Font = new Font("Yu Gothic UI", 10F);
        lblBaud.ForeColor = Color.FromArgb(32, 32, 32);
        lblBaud.Location = new Point(34, 38);
        lblBaud.Margin = new Padding(2, 0, 2, 0);
        lblBaud.Name = "lblBaud";
        lblBaud.Size = new Size(49, 19);
        lblBaud.TabIndex = 1;
        lblBaud.Text = "Baud：";
        lblBaud.TextAlign = ContentAlignment.MiddleRight;
        //
        // cmbPort
        //
        cmbPort.BackColor = Color.White;
        cmbPort.Dock = DockStyle.Fill;
        cmbPort.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbPort.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        cmbPort.ForeColor = Color.FromArgb(32, 32, 32);
        cmbPort.Location = new Point(87, 4);
        cmbPort.Margin = new Padding(2, 4, 2, 2);
        cmbPort.Name = "cmbPort";
        cmbPort.Size = new Size(141, 25);
        cmbPort.TabIndex = 2;
        //
        // btnRescan
        //
        btnRescan.Anchor = AnchorStyles.Left;
        btnRescan.BackColor = Color.FromArgb(247, 250, 252);
        btnRescan.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
        btnRescan.FlatStyle = FlatStyle.Flat;
        btnRescan.Font = new Font("Yu Gothic UI", 9F);
        btnRescan.ForeColor = Color.FromArgb(32, 32, 32);
        btnRescan.Location = new Point(232, 4);
        btnRescan.Margin = new Padding(2, 2, 0, 2);
        btnRescan.Name = "btnRescan";
        btnRescan.Size = new Size(66, 25);
        btnRescan.TabIndex = 3;
        btnRescan.Tag = "theme:border=always";
        btnRescan.Text = "再検索";
        btnRescan.UseVisualStyleBackColor = false;
        //
        // cmbBaud
        //
        cmbBaud.Anchor = AnchorStyles.Left;
        cmbBaud.BackColor = Color.White;
        cmbBaud.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbBaud.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        cmbBaud.ForeColor = Color.FromArgb(32, 32, 32);
        cmbBaud.Location = new Point(87, 36);
        cmbBaud.Margin = new Padding(2, 4, 2, 2);
        cmbBaud.Name = "cmbBaud";
        cmbBaud.Size = new Size(120, 25);
        cmbBaud.TabIndex = 4;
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
        chkGotoModel.Location = new Point(27, 82);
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
        tlHint.ColumnCount = 2;
        tlHint.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 25F));
        tlHint.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlHint.Controls.Add(lblModelHint, 1, 0);
        tlHint.Controls.Add(chkRemoveThisNext, 1, 1);
        tlHint.Dock = DockStyle.Top;
        tlHint.ForeColor = Color.FromArgb(32, 32, 32);
        tlHint.Location = new Point(10, 107);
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
        pnlButtons.Size = new Size(300, 31);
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
        tlButtons.Size = new Size(300, 31);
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
        btnOk.Size = new Size(96, 27);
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
        btnCancel.Size = new Size(96, 27);
        btnCancel.TabIndex = 1;
        btnCancel.Tag = "theme:border=always";
        btnCancel.Text = "キャンセル";
        btnCancel.UseVisualStyleBackColor = false;
        //
        // COMConnectionView
        //
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        BackColor = Color.FromArgb(245, 245, 245);
        ClientSize = new Size(320, 250);
        Controls.Add(tlRoot);
        Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        FormBorderStyle = FormBorderStyle.None;
        Margin = new Padding(2);
        MinimumSize = new Size(320, 250);
        Name = "COMConnectionView";
        ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        TabText = "COM";
        Text = "COM";
        Load += COMConnectionView_Load;
        tlRoot.ResumeLayout(false);
        tlRoot.PerformLayout();
        panelHeader.ResumeLayout(false);
        panelHeader.PerformLayout();
        tlMain.ResumeLayout(false);
        tlMain.PerformLayout();
        tlCom.ResumeLayout(false);
        tlCom.PerformLayout();
        tlHint.ResumeLayout(false);
        tlHint.PerformLayout();
        pnlButtons.ResumeLayout(false);
        tlButtons.ResumeLayout(false);
        ResumeLayout(false);
    }
}
