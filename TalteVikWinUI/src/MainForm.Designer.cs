using WeifenLuo.WinFormsUI.Docking;

namespace TalteVik.WinUI
{
    partial class MainForm
    {
        /// <summary>
        /// Borderless main window: a two-row header (row 1: logo, File / Connect / View / About,
        /// the connection and power-reset LEDs, the connection labels and the window buttons;
        /// row 2: the navigation buttons), the dock panel, and a footer with the status text and
        /// busy bar. Texts are set by ApplyUiText_TopMenus and colours by ApplyThemeCore.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.rootLayout = new TableLayoutPanel();
            this.headerPanel = new Panel();
            this.headerTable = new TableLayoutPanel();
            this.row1Panel = new Panel();
            this.tlRow1 = new TableLayoutPanel();
            this.picLogo = new PictureBox();
            this.btnFile = new Button();
            this.btnCom = new Button();
            this.btnView = new Button();
            this.btnAbout = new Button();
            this.ledGroup = new TableLayoutPanel();
            this.plnConChecker = new Panel();
            this.plnResetChecker = new Panel();
            this.lblComTitle = new Label();
            this.lblComValue = new Label();
            this.lblBaudTitle = new Label();
            this.lblBaudValue = new Label();
            this.lblMotorTitle = new Label();
            this.lblMotorValue = new Label();
            this.lblDriverTitle = new Label();
            this.lblDriverValue = new Label();
            this.lblVersionTitle = new Label();
            this.lblVersionValue = new Label();
            this.flSysButtons = new TableLayoutPanel();
            this.btnMin = new Button();
            this.btnMax = new Button();
            this.btnClose = new Button();
            this.row2Panel = new Panel();
            this.flRow2 = new TableLayoutPanel();
            this.btnModel = new Button();
            this.btnParameter = new Button();
            this.btnStatus = new Button();
            this.btnControl = new Button();
            this.btnCommand = new Button();
            this.btnAlarm = new Button();
            this.btnProgram = new Button();
            this.btnGraph = new Button();
            this.dockPanel1 = new DockPanel();
            this.vS2015BlueTheme1 = new VS2015BlueTheme();
            this.footerPanel = new Panel();
            this.stMessage = new Label();
            this.stBusy = new ProgressBar();
            this.rootLayout.SuspendLayout();
            this.headerPanel.SuspendLayout();
            this.headerTable.SuspendLayout();
            this.row1Panel.SuspendLayout();
            this.tlRow1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.ledGroup.SuspendLayout();
            this.flSysButtons.SuspendLayout();
            this.row2Panel.SuspendLayout();
            this.flRow2.SuspendLayout();
            this.footerPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // rootLayout
            //
            this.rootLayout.ColumnCount = 1;
            this.rootLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.rootLayout.Controls.Add(this.headerPanel, 0, 0);
            this.rootLayout.Controls.Add(this.dockPanel1, 0, 1);
            this.rootLayout.Controls.Add(this.footerPanel, 0, 2);
            this.rootLayout.Dock = DockStyle.Fill;
            this.rootLayout.Margin = Padding.Empty;
            this.rootLayout.Padding = Padding.Empty;
            this.rootLayout.Name = "rootLayout";
            this.rootLayout.RowCount = 3;
            this.rootLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 84F));
            this.rootLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.rootLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            this.rootLayout.TabIndex = 0;
            //
            // headerPanel
            //
            this.headerPanel.Controls.Add(this.headerTable);
            this.headerPanel.Dock = DockStyle.Fill;
            this.headerPanel.Margin = Padding.Empty;
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.TabIndex = 0;
            //
            // headerTable
            //
            this.headerTable.ColumnCount = 1;
            this.headerTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.headerTable.Controls.Add(this.row1Panel, 0, 0);
            this.headerTable.Controls.Add(this.row2Panel, 0, 1);
            this.headerTable.Dock = DockStyle.Fill;
            this.headerTable.Margin = Padding.Empty;
            this.headerTable.Name = "headerTable";
            this.headerTable.RowCount = 2;
            this.headerTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));
            this.headerTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.headerTable.TabIndex = 0;
            //
            // row1Panel
            //
            this.row1Panel.Controls.Add(this.tlRow1);
            this.row1Panel.Controls.Add(this.flSysButtons);
            this.row1Panel.Dock = DockStyle.Fill;
            this.row1Panel.Margin = Padding.Empty;
            this.row1Panel.Name = "row1Panel";
            this.row1Panel.TabIndex = 0;
            //
            // tlRow1: logo | File | Connect | View | About | (fill) | LEDs | 5 title/value pairs
            // (the window buttons are docked right of it, so they stay visible on a narrow window)
            //
            this.tlRow1.ColumnCount = 17;
            this.tlRow1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 48F));
            for (int i = 0; i < 4; i++)
                this.tlRow1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tlRow1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            for (int i = 0; i < 11; i++)
                this.tlRow1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tlRow1.Controls.Add(this.picLogo, 0, 0);
            this.tlRow1.Controls.Add(this.btnFile, 1, 0);
            this.tlRow1.Controls.Add(this.btnCom, 2, 0);
            this.tlRow1.Controls.Add(this.btnView, 3, 0);
            this.tlRow1.Controls.Add(this.btnAbout, 4, 0);
            this.tlRow1.Controls.Add(this.ledGroup, 6, 0);
            this.tlRow1.Controls.Add(this.lblComTitle, 7, 0);
            this.tlRow1.Controls.Add(this.lblComValue, 8, 0);
            this.tlRow1.Controls.Add(this.lblBaudTitle, 9, 0);
            this.tlRow1.Controls.Add(this.lblBaudValue, 10, 0);
            this.tlRow1.Controls.Add(this.lblMotorTitle, 11, 0);
            this.tlRow1.Controls.Add(this.lblMotorValue, 12, 0);
            this.tlRow1.Controls.Add(this.lblDriverTitle, 13, 0);
            this.tlRow1.Controls.Add(this.lblDriverValue, 14, 0);
            this.tlRow1.Controls.Add(this.lblVersionTitle, 15, 0);
            this.tlRow1.Controls.Add(this.lblVersionValue, 16, 0);
            this.tlRow1.Dock = DockStyle.Fill;
            this.tlRow1.Margin = Padding.Empty;
            this.tlRow1.Name = "tlRow1";
            this.tlRow1.RowCount = 1;
            this.tlRow1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlRow1.TabIndex = 0;
            //
            // picLogo
            //
            this.picLogo.Dock = DockStyle.Fill;
            this.picLogo.Image = global::TalteVik.WinUI.Properties.Resources.icon;
            this.picLogo.Margin = new Padding(8, 6, 4, 6);
            this.picLogo.Name = "picLogo";
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.picLogo.TabStop = false;
            //
            // top buttons (File / Connect / View / About)
            //
            InitHeaderButton(this.btnFile, "btnFile", 64);
            InitHeaderButton(this.btnCom, "btnCom", 64);
            InitHeaderButton(this.btnView, "btnView", 64);
            InitHeaderButton(this.btnAbout, "btnAbout", 64);
            //
            // ledGroup: connection LED, power-reset LED
            //
            this.ledGroup.AutoSize = true;
            this.ledGroup.ColumnCount = 2;
            this.ledGroup.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.ledGroup.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.ledGroup.Controls.Add(this.plnConChecker, 0, 0);
            this.ledGroup.Controls.Add(this.plnResetChecker, 1, 0);
            this.ledGroup.Anchor = AnchorStyles.None;
            this.ledGroup.Margin = new Padding(4, 0, 6, 0);
            this.ledGroup.Name = "ledGroup";
            this.ledGroup.RowCount = 1;
            this.ledGroup.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.ledGroup.TabIndex = 5;
            this.plnConChecker.BackColor = Color.LightGray;
            this.plnConChecker.BorderStyle = BorderStyle.FixedSingle;
            this.plnConChecker.Margin = new Padding(3);
            this.plnConChecker.Name = "plnConChecker";
            this.plnConChecker.Size = new Size(18, 18);
            this.plnResetChecker.BackColor = Color.LightGray;
            this.plnResetChecker.BorderStyle = BorderStyle.FixedSingle;
            this.plnResetChecker.Margin = new Padding(3);
            this.plnResetChecker.Name = "plnResetChecker";
            this.plnResetChecker.Size = new Size(18, 18);
            //
            // header labels: title/value pairs
            //
            InitHeaderLabel(this.lblComTitle, "lblComTitle", false);
            InitHeaderLabel(this.lblComValue, "lblComValue", true);
            InitHeaderLabel(this.lblBaudTitle, "lblBaudTitle", false);
            InitHeaderLabel(this.lblBaudValue, "lblBaudValue", true);
            InitHeaderLabel(this.lblMotorTitle, "lblMotorTitle", false);
            InitHeaderLabel(this.lblMotorValue, "lblMotorValue", true);
            InitHeaderLabel(this.lblDriverTitle, "lblDriverTitle", false);
            InitHeaderLabel(this.lblDriverValue, "lblDriverValue", true);
            InitHeaderLabel(this.lblVersionTitle, "lblVersionTitle", false);
            InitHeaderLabel(this.lblVersionValue, "lblVersionValue", true);
            //
            // flSysButtons: minimize, maximize/restore, close
            //
            this.flSysButtons.AutoSize = true;
            this.flSysButtons.ColumnCount = 3;
            this.flSysButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.flSysButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.flSysButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.flSysButtons.Controls.Add(this.btnMin, 0, 0);
            this.flSysButtons.Controls.Add(this.btnMax, 1, 0);
            this.flSysButtons.Controls.Add(this.btnClose, 2, 0);
            this.flSysButtons.Dock = DockStyle.Right;
            this.flSysButtons.Margin = Padding.Empty;
            this.flSysButtons.Name = "flSysButtons";
            this.flSysButtons.RowCount = 1;
            this.flSysButtons.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            InitSysButton(this.btnMin, "btnMin", "\u2013");
            InitSysButton(this.btnMax, "btnMax", "\u25A1");
            InitSysButton(this.btnClose, "btnClose", "\u2715");
            //
            // row2Panel / flRow2: navigation buttons
            //
            this.row2Panel.Controls.Add(this.flRow2);
            this.row2Panel.Dock = DockStyle.Fill;
            this.row2Panel.Margin = Padding.Empty;
            this.row2Panel.Name = "row2Panel";
            this.row2Panel.TabIndex = 1;
            this.flRow2.ColumnCount = 9;
            for (int i = 0; i < 8; i++)
                this.flRow2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 118F));
            this.flRow2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.flRow2.Controls.Add(this.btnModel, 0, 0);
            this.flRow2.Controls.Add(this.btnParameter, 1, 0);
            this.flRow2.Controls.Add(this.btnStatus, 2, 0);
            this.flRow2.Controls.Add(this.btnControl, 3, 0);
            this.flRow2.Controls.Add(this.btnCommand, 4, 0);
            this.flRow2.Controls.Add(this.btnAlarm, 5, 0);
            this.flRow2.Controls.Add(this.btnProgram, 6, 0);
            this.flRow2.Controls.Add(this.btnGraph, 7, 0);
            this.flRow2.Dock = DockStyle.Fill;
            this.flRow2.Margin = Padding.Empty;
            this.flRow2.Padding = new Padding(6, 0, 0, 0);
            this.flRow2.Name = "flRow2";
            this.flRow2.RowCount = 1;
            this.flRow2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            InitNavButton(this.btnModel, "btnModel");
            InitNavButton(this.btnParameter, "btnParameter");
            InitNavButton(this.btnStatus, "btnStatus");
            InitNavButton(this.btnControl, "btnControl");
            InitNavButton(this.btnCommand, "btnCommand");
            InitNavButton(this.btnAlarm, "btnAlarm");
            InitNavButton(this.btnProgram, "btnProgram");
            InitNavButton(this.btnGraph, "btnGraph");
            //
            // dockPanel1
            //
            this.dockPanel1.Dock = DockStyle.Fill;
            this.dockPanel1.DocumentStyle = DocumentStyle.DockingWindow;
            this.dockPanel1.Margin = Padding.Empty;
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.ShowDocumentIcon = false;
            this.dockPanel1.TabIndex = 1;
            this.dockPanel1.Theme = this.vS2015BlueTheme1;
            //
            // footerPanel: status message, busy bar
            //
            this.footerPanel.Controls.Add(this.stMessage);
            this.footerPanel.Controls.Add(this.stBusy);
            this.footerPanel.Dock = DockStyle.Fill;
            this.footerPanel.Margin = Padding.Empty;
            this.footerPanel.Name = "footerPanel";
            this.footerPanel.Padding = new Padding(8, 3, 4, 3);
            this.footerPanel.TabIndex = 2;
            this.stMessage.AutoEllipsis = true;
            this.stMessage.BackColor = Color.Transparent;
            this.stMessage.Dock = DockStyle.Fill;
            this.stMessage.ForeColor = Color.White;
            this.stMessage.Name = "stMessage";
            this.stMessage.TextAlign = ContentAlignment.MiddleLeft;
            this.stBusy.Dock = DockStyle.Right;
            this.stBusy.Name = "stBusy";
            this.stBusy.Size = new Size(220, 20);
            this.stBusy.Style = ProgressBarStyle.Continuous;
            this.stBusy.Visible = false;
            //
            // MainForm
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(1280, 800);
            this.Controls.Add(this.rootLayout);
            this.DoubleBuffered = true;
            this.Font = new Font("Yu Gothic UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MinimumSize = new Size(1024, 600);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "TalteVik";
            this.rootLayout.ResumeLayout(false);
            this.headerPanel.ResumeLayout(false);
            this.headerTable.ResumeLayout(false);
            this.row1Panel.ResumeLayout(false);
            this.tlRow1.ResumeLayout(false);
            this.tlRow1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ledGroup.ResumeLayout(false);
            this.flSysButtons.ResumeLayout(false);
            this.row2Panel.ResumeLayout(false);
            this.flRow2.ResumeLayout(false);
            this.footerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private static void InitHeaderButton(Button b, string name, int minWidth)
        {
            b.AutoSize = true;
            b.Anchor = AnchorStyles.None;
            b.FlatStyle = FlatStyle.Flat;
            b.Margin = new Padding(2, 4, 2, 4);
            b.MinimumSize = new Size(minWidth, 32);
            b.Name = name;
            b.Tag = "theme:border=hover";
            b.UseVisualStyleBackColor = false;
        }

        private static void InitHeaderLabel(Label l, string name, bool value)
        {
            l.Anchor = AnchorStyles.Left;
            l.AutoSize = true;
            l.BackColor = Color.Transparent;
            l.Margin = value ? new Padding(0, 0, 10, 0) : new Padding(0, 0, 2, 0);
            l.Name = name;
            l.Text = value ? "-" : "";
        }

        private static void InitSysButton(Button b, string name, string glyph)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.Margin = Padding.Empty;
            b.Name = name;
            b.Size = new Size(44, 34);
            b.Tag = "theme:border=none";
            b.Text = glyph;
            b.UseVisualStyleBackColor = false;
        }

        private static void InitNavButton(Button b, string name)
        {
            b.Dock = DockStyle.Fill;
            b.FlatStyle = FlatStyle.Flat;
            b.Margin = new Padding(2, 3, 2, 3);
            b.Name = name;
            b.Tag = "theme:border=hover";
            b.UseVisualStyleBackColor = false;
        }
    }
}
