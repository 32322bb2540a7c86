namespace TalteVik.WinUI.Views
{
    public sealed partial class StatusView
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tlDriverRoot = new System.Windows.Forms.TableLayoutPanel();
            tlDriverFlags = new System.Windows.Forms.TableLayoutPanel();
            Driver0Checker = new System.Windows.Forms.Label();
            Driver0Label = new System.Windows.Forms.Label();
            Driver7Checker = new System.Windows.Forms.Label();
            Driver7Label = new System.Windows.Forms.Label();
            Driver8Checker = new System.Windows.Forms.Label();
            Driver8Label = new System.Windows.Forms.Label();
            Driver9Checker = new System.Windows.Forms.Label();
            Driver9Label = new System.Windows.Forms.Label();
            DriverSuppressionChecker = new System.Windows.Forms.Label();
            DriverSuppressionLabel = new System.Windows.Forms.Label();
            tlDriverChips = new System.Windows.Forms.TableLayoutPanel();
            Driver4Checker = new System.Windows.Forms.Label();
            Driver5_6Checker = new System.Windows.Forms.Label();
            pnlDinScroll = new System.Windows.Forms.Panel();
            tlDinRoot = new System.Windows.Forms.TableLayoutPanel();
            Din1Button = new System.Windows.Forms.Button();
            Din1StsLabel = new System.Windows.Forms.Label();
            Din1Label = new System.Windows.Forms.Label();
            Din2Button = new System.Windows.Forms.Button();
            Din2StsLabel = new System.Windows.Forms.Label();
            Din2Label = new System.Windows.Forms.Label();
            Din3Button = new System.Windows.Forms.Button();
            Din3StsLabel = new System.Windows.Forms.Label();
            Din3Label = new System.Windows.Forms.Label();
            Din4Button = new System.Windows.Forms.Button();
            Din4StsLabel = new System.Windows.Forms.Label();
            Din4Label = new System.Windows.Forms.Label();
            chkAbsChk = new System.Windows.Forms.CheckBox();
            tlAbsChkButtons = new System.Windows.Forms.TableLayoutPanel();
            btnAbsChkStart = new System.Windows.Forms.Button();
            btnAbsChkCancel = new System.Windows.Forms.Button();
            tlAlarmOccurrenceRoot = new System.Windows.Forms.TableLayoutPanel();
            tlAlarmCurrent = new System.Windows.Forms.TableLayoutPanel();
            AlarmOccurrenceNoLabel = new System.Windows.Forms.Label();
            AlarmOccurrenceLabel = new System.Windows.Forms.Label();
            tlAlarmHistory = new System.Windows.Forms.TableLayoutPanel();
            AlarmHistory1TitleLabel = new System.Windows.Forms.Label();
            AlarmHistory1Label = new System.Windows.Forms.Label();
            AlarmHistory2TitleLabel = new System.Windows.Forms.Label();
            AlarmHistory2Label = new System.Windows.Forms.Label();
            AlarmHistory3TitleLabel = new System.Windows.Forms.Label();
            AlarmHistory3Label = new System.Windows.Forms.Label();
            AlarmHistory4TitleLabel = new System.Windows.Forms.Label();
            AlarmHistory4Label = new System.Windows.Forms.Label();
            AlarmHistory5TitleLabel = new System.Windows.Forms.Label();
            AlarmHistory5Label = new System.Windows.Forms.Label();
            tlRoot = new System.Windows.Forms.TableLayoutPanel();
            pnlHeader = new System.Windows.Forms.Panel();
            lblConn = new System.Windows.Forms.Label();
            pnlBody = new System.Windows.Forms.Panel();
            tlBodyRoot = new System.Windows.Forms.TableLayoutPanel();
            tlTopRoot = new System.Windows.Forms.TableLayoutPanel();
            tlTopLeft = new System.Windows.Forms.TableLayoutPanel();
            CommandPositionTitleJpnLabel = new System.Windows.Forms.Label();
            CommandPositionLabel = new System.Windows.Forms.Label();
            PositionDeltaTitleJpnLabel = new System.Windows.Forms.Label();
            PositionDeltaLabel = new System.Windows.Forms.Label();
            CommandCurrentTitleJpnLabel = new System.Windows.Forms.Label();
            CommandCurrentValuePanel = new System.Windows.Forms.TableLayoutPanel();
            CommandCurrentLabel = new System.Windows.Forms.Label();
            CommandCurrentUnitLabel = new System.Windows.Forms.Label();
            tlTopRight = new System.Windows.Forms.TableLayoutPanel();
            CurrentPositionTitleJpnLabel = new System.Windows.Forms.Label();
            CurrentPositionLabel = new System.Windows.Forms.Label();
            CurrentSpeedTitleJpnLabel = new System.Windows.Forms.Label();
            CurrentSpeedValuePanel = new System.Windows.Forms.TableLayoutPanel();
            CurrentSpeedLabel = new System.Windows.Forms.Label();
            CurrentSpeedUnitLabel = new System.Windows.Forms.Label();
            NowCurrentTitleJpnLabel = new System.Windows.Forms.Label();
            NowCurrentValuePanel = new System.Windows.Forms.TableLayoutPanel();
            NowCurrentLabel = new System.Windows.Forms.Label();
            NowCurrentUnitLabel = new System.Windows.Forms.Label();
            tlMiddleRoot = new System.Windows.Forms.TableLayoutPanel();
            DriverStatusGroupBox = new System.Windows.Forms.GroupBox();
            DinStatusGroupBox = new System.Windows.Forms.GroupBox();
            AlarmOccurrenceGroupBox = new System.Windows.Forms.GroupBox();
            tlToggleHost = new System.Windows.Forms.TableLayoutPanel();
            SubDisplayButton = new System.Windows.Forms.Button();
            tlDetailHost = new System.Windows.Forms.TableLayoutPanel();
            AlarmGroupBox = new System.Windows.Forms.GroupBox();
            LimitAlarmGroupBox = new System.Windows.Forms.GroupBox();
            tlDriverRoot.SuspendLayout();
            tlDriverFlags.SuspendLayout();
            tlDriverChips.SuspendLayout();
            pnlDinScroll.SuspendLayout();
            tlDinRoot.SuspendLayout();
            tlAbsChkButtons.SuspendLayout();
            tlAlarmOccurrenceRoot.SuspendLayout();
            tlAlarmCurrent.SuspendLayout();
            tlAlarmHistory.SuspendLayout();
            tlRoot.SuspendLayout();
            pnlHeader.SuspendLayout();
            pnlBody.SuspendLayout();
            tlBodyRoot.SuspendLayout();
            tlTopRoot.SuspendLayout();
            tlTopLeft.SuspendLayout();
            CommandCurrentValuePanel.SuspendLayout();
            tlTopRight.SuspendLayout();
            CurrentSpeedValuePanel.SuspendLayout();
            NowCurrentValuePanel.SuspendLayout();
            tlMiddleRoot.SuspendLayout();
            DriverStatusGroupBox.SuspendLayout();
            DinStatusGroupBox.SuspendLayout();
            AlarmOccurrenceGroupBox.SuspendLayout();
            tlToggleHost.SuspendLayout();
            tlDetailHost.SuspendLayout();
            SuspendLayout();
            // 
            // tlDriverRoot
            // 
            tlDriverRoot.ColumnCount = 2;
            tlDriverRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlDriverRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 52F));
            tlDriverRoot.Controls.Add(tlDriverFlags, 0, 0);
            tlDriverRoot.Controls.Add(tlDriverChips, 1, 0);
            tlDriverRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            tlDriverRoot.Location = new System.Drawing.Point(6, 24);
            tlDriverRoot.Margin = new System.Windows.Forms.Padding(0);
            tlDriverRoot.Name = "tlDriverRoot";
            tlDriverRoot.RowCount = 1;
            tlDriverRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlDriverRoot.Size = new System.Drawing.Size(230, 100);
            tlDriverRoot.TabIndex = 0;
            // 
            // tlDriverFlags
            // 
            tlDriverFlags.ColumnCount = 2;
            tlDriverFlags.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlDriverFlags.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlDriverFlags.Controls.Add(Driver0Checker, 0, 0);
            tlDriverFlags.Controls.Add(Driver0Label, 1, 0);
            tlDriverFlags.Controls.Add(Driver7Checker, 0, 1);
            tlDriverFlags.Controls.Add(Driver7Label, 1, 1);
            tlDriverFlags.Controls.Add(Driver8Checker, 0, 2);
            tlDriverFlags.Controls.Add(Driver8Label, 1, 2);
            tlDriverFlags.Controls.Add(Driver9Checker, 0, 3);
            tlDriverFlags.Controls.Add(Driver9Label, 1, 3);
            tlDriverFlags.Controls.Add(DriverSuppressionChecker, 0, 0);
            tlDriverFlags.Controls.Add(DriverSuppressionLabel, 1, 0);
            tlDriverFlags.Dock = System.Windows.Forms.DockStyle.Fill;
            tlDriverFlags.Location = new System.Drawing.Point(0, 0);
            tlDriverFlags.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            tlDriverFlags.Name = "tlDriverFlags";
            tlDriverFlags.RowCount = 4;
            tlDriverFlags.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tlDriverFlags.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tlDriverFlags.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tlDriverFlags.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            tlDriverFlags.Size = new System.Drawing.Size(174, 100);
            tlDriverFlags.TabIndex = 0;
            // 
            // Driver0Checker
            // 
            Driver0Checker.Anchor = System.Windows.Forms.AnchorStyles.None;
            Driver0Checker.BackColor = System.Drawing.Color.Transparent;
            Driver0Checker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Driver0Checker.Location = new System.Drawing.Point(0, 4);
            Driver0Checker.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            Driver0Checker.Name = "Driver0Checker";
            Driver0Checker.Size = new System.Drawing.Size(16, 16);
            Driver0Checker.TabIndex = 0;
            // 
            // Driver0Label
            // 
            Driver0Label.AutoEllipsis = true;
            Driver0Label.BackColor = System.Drawing.Color.Transparent;
            Driver0Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Driver0Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Driver0Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Driver0Label.Location = new System.Drawing.Point(16, 0);
            Driver0Label.Margin = new System.Windows.Forms.Padding(0);
            Driver0Label.Name = "Driver0Label";
            Driver0Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Driver0Label.Size = new System.Drawing.Size(158, 25);
            Driver0Label.TabIndex = 4;
            Driver0Label.Text = "サーボON";
            Driver0Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Driver7Checker
            // 
            Driver7Checker.Anchor = System.Windows.Forms.AnchorStyles.None;
            Driver7Checker.BackColor = System.Drawing.Color.Transparent;
            Driver7Checker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Driver7Checker.Location = new System.Drawing.Point(0, 29);
            Driver7Checker.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            Driver7Checker.Name = "Driver7Checker";
            Driver7Checker.Size = new System.Drawing.Size(16, 16);
            Driver7Checker.TabIndex = 1;
            // 
            // Driver7Label
            // 
            Driver7Label.AutoEllipsis = true;
            Driver7Label.BackColor = System.Drawing.Color.Transparent;
            Driver7Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Driver7Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Driver7Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Driver7Label.Location = new System.Drawing.Point(16, 25);
            Driver7Label.Margin = new System.Windows.Forms.Padding(0);
            Driver7Label.Name = "Driver7Label";
            Driver7Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Driver7Label.Size = new System.Drawing.Size(158, 25);
            Driver7Label.TabIndex = 5;
            Driver7Label.Text = "内部指令動作中";
            Driver7Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Driver8Checker
            // 
            Driver8Checker.Anchor = System.Windows.Forms.AnchorStyles.None;
            Driver8Checker.BackColor = System.Drawing.Color.Transparent;
            Driver8Checker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Driver8Checker.Location = new System.Drawing.Point(0, 54);
            Driver8Checker.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            Driver8Checker.Name = "Driver8Checker";
            Driver8Checker.Size = new System.Drawing.Size(16, 16);
            Driver8Checker.TabIndex = 2;
            // 
            // Driver8Label
            // 
            Driver8Label.AutoEllipsis = true;
            Driver8Label.BackColor = System.Drawing.Color.Transparent;
            Driver8Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Driver8Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Driver8Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Driver8Label.Location = new System.Drawing.Point(16, 50);
            Driver8Label.Margin = new System.Windows.Forms.Padding(0);
            Driver8Label.Name = "Driver8Label";
            Driver8Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Driver8Label.Size = new System.Drawing.Size(158, 25);
            Driver8Label.TabIndex = 6;
            Driver8Label.Text = "インポジション";
            Driver8Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Driver9Checker
            // 
            Driver9Checker.Anchor = System.Windows.Forms.AnchorStyles.None;
            Driver9Checker.BackColor = System.Drawing.Color.Transparent;
            Driver9Checker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Driver9Checker.Location = new System.Drawing.Point(0, 79);
            Driver9Checker.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            Driver9Checker.Name = "Driver9Checker";
            Driver9Checker.Size = new System.Drawing.Size(16, 16);
            Driver9Checker.TabIndex = 3;
            // 
            // Driver9Label
            // 
            Driver9Label.AutoEllipsis = true;
            Driver9Label.BackColor = System.Drawing.Color.Transparent;
            Driver9Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Driver9Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Driver9Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Driver9Label.Location = new System.Drawing.Point(16, 75);
            Driver9Label.Margin = new System.Windows.Forms.Padding(0);
            Driver9Label.Name = "Driver9Label";
            Driver9Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Driver9Label.Size = new System.Drawing.Size(158, 25);
            Driver9Label.TabIndex = 7;
            Driver9Label.Text = "グラフ取得中";
            Driver9Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DriverSuppressionChecker
            // 
            DriverSuppressionChecker.Anchor = System.Windows.Forms.AnchorStyles.None;
            DriverSuppressionChecker.BackColor = System.Drawing.Color.Transparent;
            DriverSuppressionChecker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            DriverSuppressionChecker.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            DriverSuppressionChecker.Name = "DriverSuppressionChecker";
            DriverSuppressionChecker.Size = new System.Drawing.Size(16, 16);
            DriverSuppressionChecker.TabIndex = 8;
            DriverSuppressionChecker.Visible = false;
            // 
            // DriverSuppressionLabel
            // 
            DriverSuppressionLabel.AutoEllipsis = true;
            DriverSuppressionLabel.BackColor = System.Drawing.Color.Transparent;
            DriverSuppressionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            DriverSuppressionLabel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            DriverSuppressionLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            DriverSuppressionLabel.Margin = new System.Windows.Forms.Padding(0);
            DriverSuppressionLabel.Name = "DriverSuppressionLabel";
            DriverSuppressionLabel.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            DriverSuppressionLabel.Size = new System.Drawing.Size(158, 25);
            DriverSuppressionLabel.TabIndex = 9;
            DriverSuppressionLabel.Text = "サプレッション";
            DriverSuppressionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            DriverSuppressionLabel.Visible = false;
            // 
            // tlDriverChips
            // 
            tlDriverChips.AutoSize = true;
            tlDriverChips.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlDriverChips.ColumnCount = 1;
            tlDriverChips.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlDriverChips.Controls.Add(Driver4Checker, 0, 0);
            tlDriverChips.Controls.Add(Driver5_6Checker, 0, 1);
            tlDriverChips.Dock = System.Windows.Forms.DockStyle.Top;
            tlDriverChips.Location = new System.Drawing.Point(178, 0);
            tlDriverChips.Margin = new System.Windows.Forms.Padding(0);
            tlDriverChips.Name = "tlDriverChips";
            tlDriverChips.RowCount = 2;
            tlDriverChips.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tlDriverChips.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tlDriverChips.Size = new System.Drawing.Size(52, 40);
            tlDriverChips.TabIndex = 1;
            // 
            // Driver4Checker
            // 
            Driver4Checker.BackColor = System.Drawing.Color.Transparent;
            Driver4Checker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Driver4Checker.Dock = System.Windows.Forms.DockStyle.Fill;
            Driver4Checker.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold);
            Driver4Checker.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Driver4Checker.Location = new System.Drawing.Point(0, 0);
            Driver4Checker.Margin = new System.Windows.Forms.Padding(0);
            Driver4Checker.Name = "Driver4Checker";
            Driver4Checker.Size = new System.Drawing.Size(52, FloatSizeToleranceHint);
            Driver4Checker.TabIndex = 0;
            Driver4Checker.Text = "－";
            Driver4Checker.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Driver5_6Checker
            // 
            Driver5_6Checker.BackColor = System.Drawing.Color.Transparent;
            Driver5_6Checker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Driver5_6Checker.Dock = System.Windows.Forms.DockStyle.Fill;
            Driver5_6Checker.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold);
            Driver5_6Checker.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Driver5_6Checker.Location = new System.Drawing.Point(0, FloatSizeToleranceHint);
            Driver5_6Checker.Margin = new System.Windows.Forms.Padding(0);
            Driver5_6Checker.Name = "Driver5_6Checker";
            Driver5_6Checker.Size = new System.Drawing.Size(52, FloatSizeToleranceHint);
            Driver5_6Checker.TabIndex = 1;
            Driver5_6Checker.Text = "－";
            Driver5_6Checker.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlDinScroll
            // 
            pnlDinScroll.AutoScroll = true;
            pnlDinScroll.BackColor = System.Drawing.Color.Transparent;
            pnlDinScroll.Controls.Add(tlDinRoot);
            pnlDinScroll.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlDinScroll.Location = new System.Drawing.Point(6, 24);
            pnlDinScroll.Margin = new System.Windows.Forms.Padding(0);
            pnlDinScroll.Name = "pnlDinScroll";
            pnlDinScroll.Size = new System.Drawing.Size(210, 100);
            pnlDinScroll.TabIndex = 0;
            // 
            // tlDinRoot
            // 
            tlDinRoot.AutoSize = true;
            tlDinRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlDinRoot.ColumnCount = 2;
            tlDinRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlDinRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlDinRoot.Controls.Add(Din1Button, 0, 0);
            tlDinRoot.Controls.Add(Din1StsLabel, 0, 0);
            tlDinRoot.Controls.Add(Din1Label, 1, 0);
            tlDinRoot.Controls.Add(Din2Button, 0, 1);
            tlDinRoot.Controls.Add(Din2StsLabel, 0, 1);
            tlDinRoot.Controls.Add(Din2Label, 1, 1);
            tlDinRoot.Controls.Add(Din3Button, 0, 2);
            tlDinRoot.Controls.Add(Din3StsLabel, 0, 2);
            tlDinRoot.Controls.Add(Din3Label, 1, 2);
            tlDinRoot.Controls.Add(Din4Button, 0, 3);
            tlDinRoot.Controls.Add(Din4StsLabel, 0, 3);
            tlDinRoot.Controls.Add(Din4Label, 1, 3);
            tlDinRoot.Controls.Add(chkAbsChk, 0, 4);
            tlDinRoot.Controls.Add(tlAbsChkButtons, 0, 5);
            tlDinRoot.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tlDinRoot.Location = new System.Drawing.Point(0, 0);
            tlDinRoot.Margin = new System.Windows.Forms.Padding(0);
            tlDinRoot.Name = "tlDinRoot";
            tlDinRoot.RowCount = 6;
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tlDinRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tlDinRoot.Size = new System.Drawing.Size(193, 190);
            tlDinRoot.TabIndex = 0;
            // 
            // Din1Button
            // 
            Din1Button.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            Din1Button.Dock = System.Windows.Forms.DockStyle.Fill;
            Din1Button.Enabled = false;
            Din1Button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Din1Button.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold);
            Din1Button.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din1Button.Location = new System.Drawing.Point(64, 0);
            Din1Button.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din1Button.Name = "Din1Button";
            Din1Button.Size = new System.Drawing.Size(50, 25);
            Din1Button.TabIndex = 0;
            Din1Button.Tag = "role:cmd-toggle theme:border=always";
            Din1Button.Text = "OFF";
            Din1Button.UseVisualStyleBackColor = false;
            // 
            // Din1StsLabel
            // 
            Din1StsLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Din1StsLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            Din1StsLabel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            Din1StsLabel.Location = new System.Drawing.Point(0, 0);
            Din1StsLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din1StsLabel.Name = "Din1StsLabel";
            Din1StsLabel.Size = new System.Drawing.Size(50, 25);
            Din1StsLabel.TabIndex = 100;
            Din1StsLabel.Text = "OFF";
            Din1StsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Din1StsLabel.Visible = false;
            // 
            // Din1Label
            // 
            Din1Label.AutoEllipsis = true;
            Din1Label.BackColor = System.Drawing.Color.Transparent;
            Din1Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Din1Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Din1Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din1Label.Location = new System.Drawing.Point(0, 25);
            Din1Label.Margin = new System.Windows.Forms.Padding(0);
            Din1Label.Name = "Din1Label";
            Din1Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Din1Label.Size = new System.Drawing.Size(64, 25);
            Din1Label.TabIndex = 4;
            Din1Label.Text = "DIN1 : T-MODE";
            Din1Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Din2Button
            // 
            Din2Button.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            Din2Button.Dock = System.Windows.Forms.DockStyle.Fill;
            Din2Button.Enabled = false;
            Din2Button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Din2Button.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold);
            Din2Button.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din2Button.Location = new System.Drawing.Point(0, 50);
            Din2Button.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din2Button.Name = "Din2Button";
            Din2Button.Size = new System.Drawing.Size(50, 25);
            Din2Button.TabIndex = 1;
            Din2Button.Tag = "role:cmd-toggle theme:border=always";
            Din2Button.Text = "OFF";
            Din2Button.UseVisualStyleBackColor = false;
            // 
            // Din2StsLabel
            // 
            Din2StsLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Din2StsLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            Din2StsLabel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            Din2StsLabel.Location = new System.Drawing.Point(64, 25);
            Din2StsLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din2StsLabel.Name = "Din2StsLabel";
            Din2StsLabel.Size = new System.Drawing.Size(50, 25);
            Din2StsLabel.TabIndex = 101;
            Din2StsLabel.Text = "OFF";
            Din2StsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Din2StsLabel.Visible = false;
            // 
            // Din2Label
            // 
            Din2Label.AutoEllipsis = true;
            Din2Label.BackColor = System.Drawing.Color.Transparent;
            Din2Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Din2Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Din2Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din2Label.Location = new System.Drawing.Point(64, 50);
            Din2Label.Margin = new System.Windows.Forms.Padding(0);
            Din2Label.Name = "Din2Label";
            Din2Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Din2Label.Size = new System.Drawing.Size(50, 25);
            Din2Label.TabIndex = 5;
            Din2Label.Text = "DIN2 : HOME";
            Din2Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Din3Button
            // 
            Din3Button.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            Din3Button.Dock = System.Windows.Forms.DockStyle.Fill;
            Din3Button.Enabled = false;
            Din3Button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Din3Button.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold);
            Din3Button.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din3Button.Location = new System.Drawing.Point(64, 75);
            Din3Button.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din3Button.Name = "Din3Button";
            Din3Button.Size = new System.Drawing.Size(50, 25);
            Din3Button.TabIndex = 2;
            Din3Button.Tag = "role:cmd-toggle theme:border=always";
            Din3Button.Text = "OFF";
            Din3Button.UseVisualStyleBackColor = false;
            // 
            // Din3StsLabel
            // 
            Din3StsLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Din3StsLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            Din3StsLabel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            Din3StsLabel.Location = new System.Drawing.Point(0, 75);
            Din3StsLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din3StsLabel.Name = "Din3StsLabel";
            Din3StsLabel.Size = new System.Drawing.Size(50, 25);
            Din3StsLabel.TabIndex = 102;
            Din3StsLabel.Text = "OFF";
            Din3StsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Din3StsLabel.Visible = false;
            // 
            // Din3Label
            // 
            Din3Label.AutoEllipsis = true;
            Din3Label.BackColor = System.Drawing.Color.Transparent;
            Din3Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Din3Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Din3Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din3Label.Location = new System.Drawing.Point(0, 100);
            Din3Label.Margin = new System.Windows.Forms.Padding(0);
            Din3Label.Name = "Din3Label";
            Din3Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Din3Label.Size = new System.Drawing.Size(50, 25);
            Din3Label.TabIndex = 6;
            Din3Label.Text = "DIN3 : HardSTOP";
            Din3Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Din4Button
            // 
            Din4Button.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            Din4Button.Dock = System.Windows.Forms.DockStyle.Fill;
            Din4Button.Enabled = false;
            Din4Button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Din4Button.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold);
            Din4Button.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din4Button.Location = new System.Drawing.Point(0, 125);
            Din4Button.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din4Button.Name = "Din4Button";
            Din4Button.Size = new System.Drawing.Size(50, 25);
            Din4Button.TabIndex = 3;
            Din4Button.Tag = "role:cmd-toggle theme:border=always";
            Din4Button.Text = "OFF";
            Din4Button.UseVisualStyleBackColor = false;
            // 
            // Din4StsLabel
            // 
            Din4StsLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Din4StsLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            Din4StsLabel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            Din4StsLabel.Location = new System.Drawing.Point(64, 100);
            Din4StsLabel.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            Din4StsLabel.Name = "Din4StsLabel";
            Din4StsLabel.Size = new System.Drawing.Size(50, 25);
            Din4StsLabel.TabIndex = 103;
            Din4StsLabel.Text = "OFF";
            Din4StsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Din4StsLabel.Visible = false;
            // 
            // Din4Label
            // 
            Din4Label.AutoEllipsis = true;
            Din4Label.BackColor = System.Drawing.Color.Transparent;
            Din4Label.Dock = System.Windows.Forms.DockStyle.Fill;
            Din4Label.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            Din4Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            Din4Label.Location = new System.Drawing.Point(64, 125);
            Din4Label.Margin = new System.Windows.Forms.Padding(0);
            Din4Label.Name = "Din4Label";
            Din4Label.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            Din4Label.Size = new System.Drawing.Size(50, 25);
            Din4Label.TabIndex = 7;
            Din4Label.Text = "DIN4 : S-MODE";
            Din4Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkAbsChk
            // 
            chkAbsChk.AutoSize = true;
            tlDinRoot.SetColumnSpan(chkAbsChk, 2);
            chkAbsChk.Dock = System.Windows.Forms.DockStyle.Fill;
            chkAbsChk.Location = new System.Drawing.Point(0, 156);
            chkAbsChk.Margin = new System.Windows.Forms.Padding(0, 6, 0, 0);
            chkAbsChk.Name = "chkAbsChk";
            chkAbsChk.Size = new System.Drawing.Size(193, 14);
            chkAbsChk.TabIndex = 12;
            chkAbsChk.Text = "ABSCHK";
            chkAbsChk.UseVisualStyleBackColor = true;
            // 
            // tlAbsChkButtons
            // 
            tlAbsChkButtons.AutoSize = true;
            tlAbsChkButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlAbsChkButtons.ColumnCount = 2;
            tlDinRoot.SetColumnSpan(tlAbsChkButtons, 2);
            tlAbsChkButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlAbsChkButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlAbsChkButtons.Controls.Add(btnAbsChkStart, 0, 0);
            tlAbsChkButtons.Controls.Add(btnAbsChkCancel, 1, 0);
            tlAbsChkButtons.Dock = System.Windows.Forms.DockStyle.Top;
            tlAbsChkButtons.Location = new System.Drawing.Point(0, 174);
            tlAbsChkButtons.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            tlAbsChkButtons.Name = "tlAbsChkButtons";
            tlAbsChkButtons.RowCount = 1;
            tlAbsChkButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlAbsChkButtons.Size = new System.Drawing.Size(193, 16);
            tlAbsChkButtons.TabIndex = 13;
            tlAbsChkButtons.Visible = false;
            // 
            // btnAbsChkStart
            // 
            btnAbsChkStart.Dock = System.Windows.Forms.DockStyle.Fill;
            btnAbsChkStart.Location = new System.Drawing.Point(0, 0);
            btnAbsChkStart.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            btnAbsChkStart.MinimumSize = new System.Drawing.Size(0, 28);
            btnAbsChkStart.Name = "btnAbsChkStart";
            btnAbsChkStart.Size = new System.Drawing.Size(92, 30);
            btnAbsChkStart.TabIndex = 0;
            btnAbsChkStart.Tag = "theme:border=always";
            btnAbsChkStart.Text = "abschk+";
            btnAbsChkStart.UseVisualStyleBackColor = true;
            // 
            // btnAbsChkCancel
            // 
            btnAbsChkCancel.Dock = System.Windows.Forms.DockStyle.Fill;
            btnAbsChkCancel.Location = new System.Drawing.Point(100, 0);
            btnAbsChkCancel.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            btnAbsChkCancel.MinimumSize = new System.Drawing.Size(0, 28);
            btnAbsChkCancel.Name = "btnAbsChkCancel";
            btnAbsChkCancel.Size = new System.Drawing.Size(93, 30);
            btnAbsChkCancel.TabIndex = 1;
            btnAbsChkCancel.Tag = "theme:border=always";
            btnAbsChkCancel.Text = "Cancel";
            btnAbsChkCancel.UseVisualStyleBackColor = true;
            // 
            // tlAlarmOccurrenceRoot
            // 
            tlAlarmOccurrenceRoot.AutoSize = true;
            tlAlarmOccurrenceRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlAlarmOccurrenceRoot.ColumnCount = 2;
            tlAlarmOccurrenceRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            tlAlarmOccurrenceRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlAlarmOccurrenceRoot.Controls.Add(tlAlarmCurrent, 0, 0);
            tlAlarmOccurrenceRoot.Controls.Add(tlAlarmHistory, 1, 0);
            tlAlarmOccurrenceRoot.Dock = System.Windows.Forms.DockStyle.Top;
            tlAlarmOccurrenceRoot.Location = new System.Drawing.Point(6, 24);
            tlAlarmOccurrenceRoot.Margin = new System.Windows.Forms.Padding(0);
            tlAlarmOccurrenceRoot.Name = "tlAlarmOccurrenceRoot";
            tlAlarmOccurrenceRoot.RowCount = 1;
            tlAlarmOccurrenceRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlAlarmOccurrenceRoot.Size = new System.Drawing.Size(304, 100);
            tlAlarmOccurrenceRoot.TabIndex = 0;
            // 
            // tlAlarmCurrent
            // 
            tlAlarmCurrent.AutoSize = true;
            tlAlarmCurrent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlAlarmCurrent.ColumnCount = 1;
            tlAlarmCurrent.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlAlarmCurrent.Controls.Add(AlarmOccurrenceNoLabel, 0, 0);
            tlAlarmCurrent.Controls.Add(AlarmOccurrenceLabel, 0, 1);
            tlAlarmCurrent.Dock = System.Windows.Forms.DockStyle.Top;
            tlAlarmCurrent.Location = new System.Drawing.Point(0, 0);
            tlAlarmCurrent.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            tlAlarmCurrent.Name = "tlAlarmCurrent";
            tlAlarmCurrent.RowCount = 2;
            tlAlarmCurrent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            tlAlarmCurrent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
            tlAlarmCurrent.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tlAlarmCurrent.Size = new System.Drawing.Size(94, 88);
            tlAlarmCurrent.TabIndex = 0;
            // 
            // AlarmOccurrenceNoLabel
            // 
            AlarmOccurrenceNoLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmOccurrenceNoLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            AlarmOccurrenceNoLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmOccurrenceNoLabel.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            AlarmOccurrenceNoLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmOccurrenceNoLabel.Location = new System.Drawing.Point(0, 0);
            AlarmOccurrenceNoLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmOccurrenceNoLabel.Name = "AlarmOccurrenceNoLabel";
            AlarmOccurrenceNoLabel.Size = new System.Drawing.Size(94, 34);
            AlarmOccurrenceNoLabel.TabIndex = 0;
            AlarmOccurrenceNoLabel.Text = "－";
            AlarmOccurrenceNoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // AlarmOccurrenceLabel
            // 
            AlarmOccurrenceLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmOccurrenceLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmOccurrenceLabel.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 128);
            AlarmOccurrenceLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmOccurrenceLabel.Location = new System.Drawing.Point(0, 34);
            AlarmOccurrenceLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmOccurrenceLabel.Name = "AlarmOccurrenceLabel";
            AlarmOccurrenceLabel.Size = new System.Drawing.Size(94, 54);
            AlarmOccurrenceLabel.TabIndex = 1;
            AlarmOccurrenceLabel.Text = "アラームなし";
            AlarmOccurrenceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tlAlarmHistory
            // 
            tlAlarmHistory.ColumnCount = 2;
            tlAlarmHistory.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            tlAlarmHistory.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlAlarmHistory.Controls.Add(AlarmHistory1TitleLabel, 0, 0);
            tlAlarmHistory.Controls.Add(AlarmHistory1Label, 1, 0);
            tlAlarmHistory.Controls.Add(AlarmHistory2TitleLabel, 0, 1);
            tlAlarmHistory.Controls.Add(AlarmHistory2Label, 1, 1);
            tlAlarmHistory.Controls.Add(AlarmHistory3TitleLabel, 0, 2);
            tlAlarmHistory.Controls.Add(AlarmHistory3Label, 1, 2);
            tlAlarmHistory.Controls.Add(AlarmHistory4TitleLabel, 0, 3);
            tlAlarmHistory.Controls.Add(AlarmHistory4Label, 1, 3);
            tlAlarmHistory.Controls.Add(AlarmHistory5TitleLabel, 0, 4);
            tlAlarmHistory.Controls.Add(AlarmHistory5Label, 1, 4);
            tlAlarmHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            tlAlarmHistory.Location = new System.Drawing.Point(100, 0);
            tlAlarmHistory.Margin = new System.Windows.Forms.Padding(0);
            tlAlarmHistory.Name = "tlAlarmHistory";
            tlAlarmHistory.RowCount = 5;
            tlAlarmHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlAlarmHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlAlarmHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlAlarmHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlAlarmHistory.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            tlAlarmHistory.Size = new System.Drawing.Size(204, 100);
            tlAlarmHistory.TabIndex = 1;
            // 
            // AlarmHistory1TitleLabel
            // 
            AlarmHistory1TitleLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory1TitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory1TitleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory1TitleLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory1TitleLabel.Location = new System.Drawing.Point(0, 0);
            AlarmHistory1TitleLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory1TitleLabel.Name = "AlarmHistory1TitleLabel";
            AlarmHistory1TitleLabel.Size = new System.Drawing.Size(28, FloatSizeToleranceHint);
            AlarmHistory1TitleLabel.TabIndex = 0;
            AlarmHistory1TitleLabel.Text = "1.";
            AlarmHistory1TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory1Label
            // 
            AlarmHistory1Label.AutoEllipsis = true;
            AlarmHistory1Label.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory1Label.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory1Label.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory1Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory1Label.Location = new System.Drawing.Point(28, 0);
            AlarmHistory1Label.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory1Label.Name = "AlarmHistory1Label";
            AlarmHistory1Label.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            AlarmHistory1Label.Size = new System.Drawing.Size(176, FloatSizeToleranceHint);
            AlarmHistory1Label.TabIndex = 1;
            AlarmHistory1Label.Text = "－";
            AlarmHistory1Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory2TitleLabel
            // 
            AlarmHistory2TitleLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory2TitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory2TitleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory2TitleLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory2TitleLabel.Location = new System.Drawing.Point(0, FloatSizeToleranceHint);
            AlarmHistory2TitleLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory2TitleLabel.Name = "AlarmHistory2TitleLabel";
            AlarmHistory2TitleLabel.Size = new System.Drawing.Size(28, FloatSizeToleranceHint);
            AlarmHistory2TitleLabel.TabIndex = 2;
            AlarmHistory2TitleLabel.Text = "2.";
            AlarmHistory2TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory2Label
            // 
            AlarmHistory2Label.AutoEllipsis = true;
            AlarmHistory2Label.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory2Label.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory2Label.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory2Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory2Label.Location = new System.Drawing.Point(28, FloatSizeToleranceHint);
            AlarmHistory2Label.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory2Label.Name = "AlarmHistory2Label";
            AlarmHistory2Label.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            AlarmHistory2Label.Size = new System.Drawing.Size(176, FloatSizeToleranceHint);
            AlarmHistory2Label.TabIndex = 3;
            AlarmHistory2Label.Text = "－";
            AlarmHistory2Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory3TitleLabel
            // 
            AlarmHistory3TitleLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory3TitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory3TitleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory3TitleLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory3TitleLabel.Location = new System.Drawing.Point(0, 40);
            AlarmHistory3TitleLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory3TitleLabel.Name = "AlarmHistory3TitleLabel";
            AlarmHistory3TitleLabel.Size = new System.Drawing.Size(28, FloatSizeToleranceHint);
            AlarmHistory3TitleLabel.TabIndex = 4;
            AlarmHistory3TitleLabel.Text = "3.";
            AlarmHistory3TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory3Label
            // 
            AlarmHistory3Label.AutoEllipsis = true;
            AlarmHistory3Label.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory3Label.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory3Label.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory3Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory3Label.Location = new System.Drawing.Point(28, 40);
            AlarmHistory3Label.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory3Label.Name = "AlarmHistory3Label";
            AlarmHistory3Label.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            AlarmHistory3Label.Size = new System.Drawing.Size(176, FloatSizeToleranceHint);
            AlarmHistory3Label.TabIndex = 5;
            AlarmHistory3Label.Text = "－";
            AlarmHistory3Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory4TitleLabel
            // 
            AlarmHistory4TitleLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory4TitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory4TitleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory4TitleLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory4TitleLabel.Location = new System.Drawing.Point(0, 60);
            AlarmHistory4TitleLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory4TitleLabel.Name = "AlarmHistory4TitleLabel";
            AlarmHistory4TitleLabel.Size = new System.Drawing.Size(28, FloatSizeToleranceHint);
            AlarmHistory4TitleLabel.TabIndex = 6;
            AlarmHistory4TitleLabel.Text = "4.";
            AlarmHistory4TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory4Label
            // 
            AlarmHistory4Label.AutoEllipsis = true;
            AlarmHistory4Label.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory4Label.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory4Label.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory4Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory4Label.Location = new System.Drawing.Point(28, 60);
            AlarmHistory4Label.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory4Label.Name = "AlarmHistory4Label";
            AlarmHistory4Label.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            AlarmHistory4Label.Size = new System.Drawing.Size(176, FloatSizeToleranceHint);
            AlarmHistory4Label.TabIndex = 7;
            AlarmHistory4Label.Text = "－";
            AlarmHistory4Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory5TitleLabel
            // 
            AlarmHistory5TitleLabel.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory5TitleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory5TitleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory5TitleLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory5TitleLabel.Location = new System.Drawing.Point(0, 80);
            AlarmHistory5TitleLabel.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory5TitleLabel.Name = "AlarmHistory5TitleLabel";
            AlarmHistory5TitleLabel.Size = new System.Drawing.Size(28, FloatSizeToleranceHint);
            AlarmHistory5TitleLabel.TabIndex = 8;
            AlarmHistory5TitleLabel.Text = "5.";
            AlarmHistory5TitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AlarmHistory5Label
            // 
            AlarmHistory5Label.AutoEllipsis = true;
            AlarmHistory5Label.BackColor = System.Drawing.Color.Transparent;
            AlarmHistory5Label.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmHistory5Label.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmHistory5Label.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmHistory5Label.Location = new System.Drawing.Point(28, 80);
            AlarmHistory5Label.Margin = new System.Windows.Forms.Padding(0);
            AlarmHistory5Label.Name = "AlarmHistory5Label";
            AlarmHistory5Label.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            AlarmHistory5Label.Size = new System.Drawing.Size(176, FloatSizeToleranceHint);
            AlarmHistory5Label.TabIndex = 9;
            AlarmHistory5Label.Text = "－";
            AlarmHistory5Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tlRoot
            // 
            tlRoot.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            tlRoot.ColumnCount = 1;
            tlRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlRoot.Controls.Add(pnlHeader, 0, 0);
            tlRoot.Controls.Add(pnlBody, 0, 1);
            tlRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            tlRoot.Location = new System.Drawing.Point(0, 0);
            tlRoot.Margin = new System.Windows.Forms.Padding(0);
            tlRoot.Name = "tlRoot";
            tlRoot.RowCount = 2;
            tlRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            tlRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlRoot.Size = new System.Drawing.Size(796, 368);
            tlRoot.TabIndex = 0;
            // 
            // pnlHeader
            // 
            pnlHeader.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            pnlHeader.Controls.Add(lblConn);
            pnlHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlHeader.Location = new System.Drawing.Point(0, 0);
            pnlHeader.Margin = new System.Windows.Forms.Padding(0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new System.Drawing.Size(796, 24);
            pnlHeader.TabIndex = 0;
            pnlHeader.Tag = "bar:header";
            // 
            // lblConn
            // 
            lblConn.AutoSize = true;
            lblConn.BackColor = System.Drawing.Color.Transparent;
            lblConn.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            lblConn.Location = new System.Drawing.Point(6, 3);
            lblConn.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            lblConn.Name = "lblConn";
            lblConn.Size = new System.Drawing.Size(58, 19);
            lblConn.TabIndex = 0;
            lblConn.Tag = "role:conn";
            lblConn.Text = "COM10";
            lblConn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlBody
            // 
            pnlBody.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            pnlBody.Controls.Add(tlBodyRoot);
            pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlBody.Location = new System.Drawing.Point(0, 24);
            pnlBody.Margin = new System.Windows.Forms.Padding(0);
            pnlBody.Name = "pnlBody";
            pnlBody.Size = new System.Drawing.Size(796, 344);
            pnlBody.TabIndex = 1;
            // 
            // tlBodyRoot
            // 
            tlBodyRoot.AutoSize = true;
            tlBodyRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlBodyRoot.ColumnCount = 1;
            tlBodyRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlBodyRoot.Controls.Add(tlTopRoot, 0, 0);
            tlBodyRoot.Controls.Add(tlMiddleRoot, 0, 1);
            tlBodyRoot.Controls.Add(tlToggleHost, 0, 2);
            tlBodyRoot.Controls.Add(tlDetailHost, 0, 3);
            tlBodyRoot.Dock = System.Windows.Forms.DockStyle.Top;
            tlBodyRoot.Location = new System.Drawing.Point(0, 0);
            tlBodyRoot.Margin = new System.Windows.Forms.Padding(8);
            tlBodyRoot.Name = "tlBodyRoot";
            tlBodyRoot.RowCount = 4;
            tlBodyRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlBodyRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlBodyRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlBodyRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlBodyRoot.Size = new System.Drawing.Size(796, 346);
            tlBodyRoot.TabIndex = 0;
            // 
            // tlTopRoot
            // 
            tlTopRoot.AutoSize = true;
            tlTopRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlTopRoot.ColumnCount = 2;
            tlTopRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlTopRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlTopRoot.Controls.Add(tlTopLeft, 0, 1);
            tlTopRoot.Controls.Add(tlTopRight, 1, 1);
            tlTopRoot.Dock = System.Windows.Forms.DockStyle.Top;
            tlTopRoot.Location = new System.Drawing.Point(0, 0);
            tlTopRoot.Margin = new System.Windows.Forms.Padding(0);
            tlTopRoot.Name = "tlTopRoot";
            tlTopRoot.RowCount = 2;
            tlTopRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            tlTopRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlTopRoot.Size = new System.Drawing.Size(796, 125);
            tlTopRoot.TabIndex = 0;
            // 
            // tlTopLeft
            // 
            tlTopLeft.AutoSize = true;
            tlTopLeft.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlTopLeft.ColumnCount = 2;
            tlTopLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            tlTopLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            tlTopLeft.Controls.Add(CommandPositionTitleJpnLabel, 0, 0);
            tlTopLeft.Controls.Add(CommandPositionLabel, 1, 0);
            tlTopLeft.Controls.Add(PositionDeltaTitleJpnLabel, 0, 1);
            tlTopLeft.Controls.Add(PositionDeltaLabel, 1, 1);
            tlTopLeft.Controls.Add(CommandCurrentTitleJpnLabel, 0, 2);
            tlTopLeft.Controls.Add(CommandCurrentValuePanel, 1, 2);
            tlTopLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            tlTopLeft.Location = new System.Drawing.Point(0, 5);
            tlTopLeft.Margin = new System.Windows.Forms.Padding(0, 0, 6, 0);
            tlTopLeft.Name = "tlTopLeft";
            tlTopLeft.RowCount = 3;
            tlTopLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tlTopLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tlTopLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tlTopLeft.Size = new System.Drawing.Size(392, 120);
            tlTopLeft.TabIndex = 0;
            // 
            // CommandPositionTitleJpnLabel
            // 
            CommandPositionTitleJpnLabel.AutoEllipsis = true;
            CommandPositionTitleJpnLabel.AutoSize = true;
            CommandPositionTitleJpnLabel.BackColor = System.Drawing.Color.Transparent;
            CommandPositionTitleJpnLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CommandPositionTitleJpnLabel.Font = new System.Drawing.Font("Yu Gothic UI", 16F, System.Drawing.FontStyle.Bold);
            CommandPositionTitleJpnLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            CommandPositionTitleJpnLabel.Location = new System.Drawing.Point(0, 0);
            CommandPositionTitleJpnLabel.Margin = new System.Windows.Forms.Padding(0);
            CommandPositionTitleJpnLabel.Name = "CommandPositionTitleJpnLabel";
            CommandPositionTitleJpnLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            CommandPositionTitleJpnLabel.Size = new System.Drawing.Size(137, 40);
            CommandPositionTitleJpnLabel.TabIndex = 0;
            CommandPositionTitleJpnLabel.Text = "指令位置";
            CommandPositionTitleJpnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommandPositionLabel
            // 
            CommandPositionLabel.BackColor = System.Drawing.Color.Transparent;
            CommandPositionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CommandPositionLabel.Font = new System.Drawing.Font("Yu Gothic UI", 27F, System.Drawing.FontStyle.Bold);
            CommandPositionLabel.ForeColor = System.Drawing.Color.FromArgb(16, 124, 16);
            CommandPositionLabel.Location = new System.Drawing.Point(137, 0);
            CommandPositionLabel.Margin = new System.Windows.Forms.Padding(0);
            CommandPositionLabel.Name = "CommandPositionLabel";
            CommandPositionLabel.Size = new System.Drawing.Size(255, 40);
            CommandPositionLabel.TabIndex = 3;
            CommandPositionLabel.Tag = "theme:fore=status-command";
            CommandPositionLabel.Text = "0000000000";
            CommandPositionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PositionDeltaTitleJpnLabel
            // 
            PositionDeltaTitleJpnLabel.AutoEllipsis = true;
            PositionDeltaTitleJpnLabel.AutoSize = true;
            PositionDeltaTitleJpnLabel.BackColor = System.Drawing.Color.Transparent;
            PositionDeltaTitleJpnLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            PositionDeltaTitleJpnLabel.Font = new System.Drawing.Font("Yu Gothic UI", 16F, System.Drawing.FontStyle.Bold);
            PositionDeltaTitleJpnLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            PositionDeltaTitleJpnLabel.Location = new System.Drawing.Point(0, 40);
            PositionDeltaTitleJpnLabel.Margin = new System.Windows.Forms.Padding(0);
            PositionDeltaTitleJpnLabel.Name = "PositionDeltaTitleJpnLabel";
            PositionDeltaTitleJpnLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            PositionDeltaTitleJpnLabel.Size = new System.Drawing.Size(137, 40);
            PositionDeltaTitleJpnLabel.TabIndex = 1;
            PositionDeltaTitleJpnLabel.Text = "位置偏差";
            PositionDeltaTitleJpnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PositionDeltaLabel
            // 
            PositionDeltaLabel.BackColor = System.Drawing.Color.Transparent;
            PositionDeltaLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            PositionDeltaLabel.Font = new System.Drawing.Font("Yu Gothic UI", 27F, System.Drawing.FontStyle.Bold);
            PositionDeltaLabel.ForeColor = System.Drawing.Color.FromArgb(16, 124, 16);
            PositionDeltaLabel.Location = new System.Drawing.Point(137, 40);
            PositionDeltaLabel.Margin = new System.Windows.Forms.Padding(0);
            PositionDeltaLabel.Name = "PositionDeltaLabel";
            PositionDeltaLabel.Size = new System.Drawing.Size(255, 40);
            PositionDeltaLabel.TabIndex = 4;
            PositionDeltaLabel.Tag = "theme:fore=status-command";
            PositionDeltaLabel.Text = "0";
            PositionDeltaLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommandCurrentTitleJpnLabel
            // 
            CommandCurrentTitleJpnLabel.AutoEllipsis = true;
            CommandCurrentTitleJpnLabel.AutoSize = true;
            CommandCurrentTitleJpnLabel.BackColor = System.Drawing.Color.Transparent;
            CommandCurrentTitleJpnLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CommandCurrentTitleJpnLabel.Font = new System.Drawing.Font("Yu Gothic UI", 16F, System.Drawing.FontStyle.Bold);
            CommandCurrentTitleJpnLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            CommandCurrentTitleJpnLabel.Location = new System.Drawing.Point(0, 80);
            CommandCurrentTitleJpnLabel.Margin = new System.Windows.Forms.Padding(0);
            CommandCurrentTitleJpnLabel.Name = "CommandCurrentTitleJpnLabel";
            CommandCurrentTitleJpnLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            CommandCurrentTitleJpnLabel.Size = new System.Drawing.Size(137, 40);
            CommandCurrentTitleJpnLabel.TabIndex = 2;
            CommandCurrentTitleJpnLabel.Text = "指令電流";
            CommandCurrentTitleJpnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommandCurrentValuePanel
            // 
            CommandCurrentValuePanel.BackColor = System.Drawing.Color.Transparent;
            CommandCurrentValuePanel.ColumnCount = 2;
            CommandCurrentValuePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            CommandCurrentValuePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            CommandCurrentValuePanel.Controls.Add(CommandCurrentLabel, 0, 0);
            CommandCurrentValuePanel.Controls.Add(CommandCurrentUnitLabel, 1, 0);
            CommandCurrentValuePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            CommandCurrentValuePanel.Location = new System.Drawing.Point(137, 80);
            CommandCurrentValuePanel.Margin = new System.Windows.Forms.Padding(0);
            CommandCurrentValuePanel.Name = "CommandCurrentValuePanel";
            CommandCurrentValuePanel.RowCount = 1;
            CommandCurrentValuePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            CommandCurrentValuePanel.Size = new System.Drawing.Size(255, 40);
            CommandCurrentValuePanel.TabIndex = 5;
            CommandCurrentValuePanel.Tag = "";
            // 
            // CommandCurrentLabel
            // 
            CommandCurrentLabel.BackColor = System.Drawing.Color.Transparent;
            CommandCurrentLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CommandCurrentLabel.Font = new System.Drawing.Font("Yu Gothic UI", 27F, System.Drawing.FontStyle.Bold);
            CommandCurrentLabel.ForeColor = System.Drawing.Color.FromArgb(16, 124, 16);
            CommandCurrentLabel.Location = new System.Drawing.Point(0, 0);
            CommandCurrentLabel.Margin = new System.Windows.Forms.Padding(0);
            CommandCurrentLabel.Name = "CommandCurrentLabel";
            CommandCurrentLabel.Size = new System.Drawing.Size(135, 45);
            CommandCurrentLabel.TabIndex = 0;
            CommandCurrentLabel.Tag = "theme:fore=status-command";
            CommandCurrentLabel.Text = "0";
            CommandCurrentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CommandCurrentUnitLabel
            // 
            CommandCurrentUnitLabel.BackColor = System.Drawing.Color.Transparent;
            CommandCurrentUnitLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CommandCurrentUnitLabel.Font = new System.Drawing.Font("Yu Gothic UI", 24F, System.Drawing.FontStyle.Bold);
            CommandCurrentUnitLabel.ForeColor = System.Drawing.Color.FromArgb(16, 124, 16);
            CommandCurrentUnitLabel.Location = new System.Drawing.Point(135, 0);
            CommandCurrentUnitLabel.Margin = new System.Windows.Forms.Padding(0);
            CommandCurrentUnitLabel.Name = "CommandCurrentUnitLabel";
            CommandCurrentUnitLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            CommandCurrentUnitLabel.Size = new System.Drawing.Size(120, 45);
            CommandCurrentUnitLabel.TabIndex = 1;
            CommandCurrentUnitLabel.Tag = "theme:fore=status-command";
            CommandCurrentUnitLabel.Text = "Arms";
            CommandCurrentUnitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tlTopRight
            // 
            tlTopRight.AutoSize = true;
            tlTopRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlTopRight.ColumnCount = 2;
            tlTopRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            tlTopRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            tlTopRight.Controls.Add(CurrentPositionTitleJpnLabel, 0, 0);
            tlTopRight.Controls.Add(CurrentPositionLabel, 1, 0);
            tlTopRight.Controls.Add(CurrentSpeedTitleJpnLabel, 0, 1);
            tlTopRight.Controls.Add(CurrentSpeedValuePanel, 1, 1);
            tlTopRight.Controls.Add(NowCurrentTitleJpnLabel, 0, 2);
            tlTopRight.Controls.Add(NowCurrentValuePanel, 1, 2);
            tlTopRight.Dock = System.Windows.Forms.DockStyle.Fill;
            tlTopRight.Location = new System.Drawing.Point(404, 5);
            tlTopRight.Margin = new System.Windows.Forms.Padding(6, 0, 0, 0);
            tlTopRight.Name = "tlTopRight";
            tlTopRight.RowCount = 3;
            tlTopRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tlTopRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tlTopRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            tlTopRight.Size = new System.Drawing.Size(392, 120);
            tlTopRight.TabIndex = 1;
            // 
            // CurrentPositionTitleJpnLabel
            // 
            CurrentPositionTitleJpnLabel.AutoEllipsis = true;
            CurrentPositionTitleJpnLabel.AutoSize = true;
            CurrentPositionTitleJpnLabel.BackColor = System.Drawing.Color.Transparent;
            CurrentPositionTitleJpnLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CurrentPositionTitleJpnLabel.Font = new System.Drawing.Font("Yu Gothic UI", 16F, System.Drawing.FontStyle.Bold);
            CurrentPositionTitleJpnLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            CurrentPositionTitleJpnLabel.Location = new System.Drawing.Point(0, 0);
            CurrentPositionTitleJpnLabel.Margin = new System.Windows.Forms.Padding(0);
            CurrentPositionTitleJpnLabel.Name = "CurrentPositionTitleJpnLabel";
            CurrentPositionTitleJpnLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            CurrentPositionTitleJpnLabel.Size = new System.Drawing.Size(137, 40);
            CurrentPositionTitleJpnLabel.TabIndex = 0;
            CurrentPositionTitleJpnLabel.Text = "現在位置";
            CurrentPositionTitleJpnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CurrentPositionLabel
            // 
            CurrentPositionLabel.BackColor = System.Drawing.Color.Transparent;
            CurrentPositionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CurrentPositionLabel.Font = new System.Drawing.Font("Yu Gothic UI", 27F, System.Drawing.FontStyle.Bold);
            CurrentPositionLabel.ForeColor = System.Drawing.Color.FromArgb(0, 120, 212);
            CurrentPositionLabel.Location = new System.Drawing.Point(137, 0);
            CurrentPositionLabel.Margin = new System.Windows.Forms.Padding(0);
            CurrentPositionLabel.Name = "CurrentPositionLabel";
            CurrentPositionLabel.Size = new System.Drawing.Size(255, 40);
            CurrentPositionLabel.TabIndex = 3;
            CurrentPositionLabel.Tag = "theme:fore=status-current";
            CurrentPositionLabel.Text = "0000000000";
            CurrentPositionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CurrentSpeedTitleJpnLabel
            // 
            CurrentSpeedTitleJpnLabel.AutoEllipsis = true;
            CurrentSpeedTitleJpnLabel.AutoSize = true;
            CurrentSpeedTitleJpnLabel.BackColor = System.Drawing.Color.Transparent;
            CurrentSpeedTitleJpnLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CurrentSpeedTitleJpnLabel.Font = new System.Drawing.Font("Yu Gothic UI", 16F, System.Drawing.FontStyle.Bold);
            CurrentSpeedTitleJpnLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            CurrentSpeedTitleJpnLabel.Location = new System.Drawing.Point(0, 40);
            CurrentSpeedTitleJpnLabel.Margin = new System.Windows.Forms.Padding(0);
            CurrentSpeedTitleJpnLabel.Name = "CurrentSpeedTitleJpnLabel";
            CurrentSpeedTitleJpnLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            CurrentSpeedTitleJpnLabel.Size = new System.Drawing.Size(137, 40);
            CurrentSpeedTitleJpnLabel.TabIndex = 1;
            CurrentSpeedTitleJpnLabel.Text = "現在速度";
            CurrentSpeedTitleJpnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CurrentSpeedValuePanel
            // 
            CurrentSpeedValuePanel.BackColor = System.Drawing.Color.Transparent;
            CurrentSpeedValuePanel.ColumnCount = 2;
            CurrentSpeedValuePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            CurrentSpeedValuePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            CurrentSpeedValuePanel.Controls.Add(CurrentSpeedLabel, 0, 0);
            CurrentSpeedValuePanel.Controls.Add(CurrentSpeedUnitLabel, 1, 0);
            CurrentSpeedValuePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            CurrentSpeedValuePanel.Location = new System.Drawing.Point(137, 40);
            CurrentSpeedValuePanel.Margin = new System.Windows.Forms.Padding(0);
            CurrentSpeedValuePanel.Name = "CurrentSpeedValuePanel";
            CurrentSpeedValuePanel.RowCount = 1;
            CurrentSpeedValuePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            CurrentSpeedValuePanel.Size = new System.Drawing.Size(255, 40);
            CurrentSpeedValuePanel.TabIndex = 4;
            CurrentSpeedValuePanel.Tag = "";
            // 
            // CurrentSpeedLabel
            // 
            CurrentSpeedLabel.BackColor = System.Drawing.Color.Transparent;
            CurrentSpeedLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CurrentSpeedLabel.Font = new System.Drawing.Font("Yu Gothic UI", 27F, System.Drawing.FontStyle.Bold);
            CurrentSpeedLabel.ForeColor = System.Drawing.Color.FromArgb(0, 120, 212);
            CurrentSpeedLabel.Location = new System.Drawing.Point(0, 0);
            CurrentSpeedLabel.Margin = new System.Windows.Forms.Padding(0);
            CurrentSpeedLabel.Name = "CurrentSpeedLabel";
            CurrentSpeedLabel.Size = new System.Drawing.Size(135, 45);
            CurrentSpeedLabel.TabIndex = 0;
            CurrentSpeedLabel.Tag = "theme:fore=status-current";
            CurrentSpeedLabel.Text = "0.00";
            CurrentSpeedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CurrentSpeedUnitLabel
            // 
            CurrentSpeedUnitLabel.BackColor = System.Drawing.Color.Transparent;
            CurrentSpeedUnitLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            CurrentSpeedUnitLabel.Font = new System.Drawing.Font("Yu Gothic UI", 24F, System.Drawing.FontStyle.Bold);
            CurrentSpeedUnitLabel.ForeColor = System.Drawing.Color.FromArgb(0, 120, 212);
            CurrentSpeedUnitLabel.Location = new System.Drawing.Point(135, 0);
            CurrentSpeedUnitLabel.Margin = new System.Windows.Forms.Padding(0);
            CurrentSpeedUnitLabel.Name = "CurrentSpeedUnitLabel";
            CurrentSpeedUnitLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            CurrentSpeedUnitLabel.Size = new System.Drawing.Size(120, 45);
            CurrentSpeedUnitLabel.TabIndex = 1;
            CurrentSpeedUnitLabel.Tag = "theme:fore=status-current";
            CurrentSpeedUnitLabel.Text = "rpm";
            CurrentSpeedUnitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NowCurrentTitleJpnLabel
            // 
            NowCurrentTitleJpnLabel.AutoEllipsis = true;
            NowCurrentTitleJpnLabel.AutoSize = true;
            NowCurrentTitleJpnLabel.BackColor = System.Drawing.Color.Transparent;
            NowCurrentTitleJpnLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            NowCurrentTitleJpnLabel.Font = new System.Drawing.Font("Yu Gothic UI", 16F, System.Drawing.FontStyle.Bold);
            NowCurrentTitleJpnLabel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            NowCurrentTitleJpnLabel.Location = new System.Drawing.Point(0, 80);
            NowCurrentTitleJpnLabel.Margin = new System.Windows.Forms.Padding(0);
            NowCurrentTitleJpnLabel.Name = "NowCurrentTitleJpnLabel";
            NowCurrentTitleJpnLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            NowCurrentTitleJpnLabel.Size = new System.Drawing.Size(137, 40);
            NowCurrentTitleJpnLabel.TabIndex = 2;
            NowCurrentTitleJpnLabel.Text = "現在電流";
            NowCurrentTitleJpnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NowCurrentValuePanel
            // 
            NowCurrentValuePanel.BackColor = System.Drawing.Color.Transparent;
            NowCurrentValuePanel.ColumnCount = 2;
            NowCurrentValuePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            NowCurrentValuePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            NowCurrentValuePanel.Controls.Add(NowCurrentLabel, 0, 0);
            NowCurrentValuePanel.Controls.Add(NowCurrentUnitLabel, 1, 0);
            NowCurrentValuePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            NowCurrentValuePanel.Location = new System.Drawing.Point(137, 80);
            NowCurrentValuePanel.Margin = new System.Windows.Forms.Padding(0);
            NowCurrentValuePanel.Name = "NowCurrentValuePanel";
            NowCurrentValuePanel.RowCount = 1;
            NowCurrentValuePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            NowCurrentValuePanel.Size = new System.Drawing.Size(255, 40);
            NowCurrentValuePanel.TabIndex = 5;
            NowCurrentValuePanel.Tag = "";
            // 
            // NowCurrentLabel
            // 
            NowCurrentLabel.BackColor = System.Drawing.Color.Transparent;
            NowCurrentLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            NowCurrentLabel.Font = new System.Drawing.Font("Yu Gothic UI", 27F, System.Drawing.FontStyle.Bold);
            NowCurrentLabel.ForeColor = System.Drawing.Color.FromArgb(0, 120, 212);
            NowCurrentLabel.Location = new System.Drawing.Point(0, 0);
            NowCurrentLabel.Margin = new System.Windows.Forms.Padding(0);
            NowCurrentLabel.Name = "NowCurrentLabel";
            NowCurrentLabel.Size = new System.Drawing.Size(135, 45);
            NowCurrentLabel.TabIndex = 0;
            NowCurrentLabel.Tag = "theme:fore=status-current";
            NowCurrentLabel.Text = "0.0000";
            NowCurrentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NowCurrentUnitLabel
            // 
            NowCurrentUnitLabel.BackColor = System.Drawing.Color.Transparent;
            NowCurrentUnitLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            NowCurrentUnitLabel.Font = new System.Drawing.Font("Yu Gothic UI", 24F, System.Drawing.FontStyle.Bold);
            NowCurrentUnitLabel.ForeColor = System.Drawing.Color.FromArgb(0, 120, 212);
            NowCurrentUnitLabel.Location = new System.Drawing.Point(135, 0);
            NowCurrentUnitLabel.Margin = new System.Windows.Forms.Padding(0);
            NowCurrentUnitLabel.Name = "NowCurrentUnitLabel";
            NowCurrentUnitLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            NowCurrentUnitLabel.Size = new System.Drawing.Size(120, 45);
            NowCurrentUnitLabel.TabIndex = 1;
            NowCurrentUnitLabel.Tag = "theme:fore=status-current";
            NowCurrentUnitLabel.Text = "Arms";
            NowCurrentUnitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tlMiddleRoot
            // 
            tlMiddleRoot.AutoSize = true;
            tlMiddleRoot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlMiddleRoot.ColumnCount = 3;
            tlMiddleRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 31F));
            tlMiddleRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 29F));
            tlMiddleRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            tlMiddleRoot.Controls.Add(DriverStatusGroupBox, 0, 0);
            tlMiddleRoot.Controls.Add(DinStatusGroupBox, 1, 0);
            tlMiddleRoot.Controls.Add(AlarmOccurrenceGroupBox, 2, 0);
            tlMiddleRoot.Dock = System.Windows.Forms.DockStyle.Top;
            tlMiddleRoot.Location = new System.Drawing.Point(0, 129);
            tlMiddleRoot.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            tlMiddleRoot.Name = "tlMiddleRoot";
            tlMiddleRoot.RowCount = 1;
            tlMiddleRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlMiddleRoot.Size = new System.Drawing.Size(796, 130);
            tlMiddleRoot.TabIndex = 1;
            // 
            // DriverStatusGroupBox
            // 
            DriverStatusGroupBox.AutoSize = false;
            DriverStatusGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            DriverStatusGroupBox.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            DriverStatusGroupBox.Controls.Add(tlDriverRoot);
            DriverStatusGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            DriverStatusGroupBox.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            DriverStatusGroupBox.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            DriverStatusGroupBox.Location = new System.Drawing.Point(0, 0);
            DriverStatusGroupBox.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            DriverStatusGroupBox.Name = "DriverStatusGroupBox";
            DriverStatusGroupBox.Padding = new System.Windows.Forms.Padding(6);
            DriverStatusGroupBox.Size = new System.Drawing.Size(242, 130);
            DriverStatusGroupBox.TabIndex = 0;
            DriverStatusGroupBox.TabStop = false;
            DriverStatusGroupBox.Text = "ドライバ状態";
            // 
            // DinStatusGroupBox
            // 
            DinStatusGroupBox.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            DinStatusGroupBox.Controls.Add(pnlDinScroll);
            DinStatusGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            DinStatusGroupBox.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            DinStatusGroupBox.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            DinStatusGroupBox.Location = new System.Drawing.Point(250, 0);
            DinStatusGroupBox.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            DinStatusGroupBox.Name = "DinStatusGroupBox";
            DinStatusGroupBox.Padding = new System.Windows.Forms.Padding(6);
            DinStatusGroupBox.Size = new System.Drawing.Size(222, 130);
            DinStatusGroupBox.TabIndex = 1;
            DinStatusGroupBox.TabStop = false;
            DinStatusGroupBox.Text = "デジタル入力（DIN）";
            // 
            // AlarmOccurrenceGroupBox
            // 
            AlarmOccurrenceGroupBox.AutoSize = false;
            AlarmOccurrenceGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            AlarmOccurrenceGroupBox.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            AlarmOccurrenceGroupBox.Controls.Add(tlAlarmOccurrenceRoot);
            AlarmOccurrenceGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmOccurrenceGroupBox.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmOccurrenceGroupBox.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmOccurrenceGroupBox.Location = new System.Drawing.Point(480, 0);
            AlarmOccurrenceGroupBox.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            AlarmOccurrenceGroupBox.Name = "AlarmOccurrenceGroupBox";
            AlarmOccurrenceGroupBox.Padding = new System.Windows.Forms.Padding(6);
            AlarmOccurrenceGroupBox.Size = new System.Drawing.Size(316, 130);
            AlarmOccurrenceGroupBox.TabIndex = 2;
            AlarmOccurrenceGroupBox.TabStop = false;
            AlarmOccurrenceGroupBox.Text = "発生アラーム / 履歴";
            // 
            // tlToggleHost
            // 
            tlToggleHost.AutoSize = true;
            tlToggleHost.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlToggleHost.ColumnCount = 3;
            tlToggleHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlToggleHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            tlToggleHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlToggleHost.Controls.Add(SubDisplayButton, 1, 0);
            tlToggleHost.Dock = System.Windows.Forms.DockStyle.Top;
            tlToggleHost.Location = new System.Drawing.Point(0, 263);
            tlToggleHost.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            tlToggleHost.MinimumSize = new System.Drawing.Size(0, 25);
            tlToggleHost.Name = "tlToggleHost";
            tlToggleHost.RowCount = 1;
            tlToggleHost.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlToggleHost.Size = new System.Drawing.Size(796, 25);
            tlToggleHost.TabIndex = 2;
            // 
            // SubDisplayButton
            // 
            SubDisplayButton.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            SubDisplayButton.Dock = System.Windows.Forms.DockStyle.Fill;
            SubDisplayButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            SubDisplayButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            SubDisplayButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            SubDisplayButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            SubDisplayButton.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            SubDisplayButton.Location = new System.Drawing.Point(348, 0);
            SubDisplayButton.Margin = new System.Windows.Forms.Padding(0);
            SubDisplayButton.MinimumSize = new System.Drawing.Size(0, 25);
            SubDisplayButton.Name = "SubDisplayButton";
            SubDisplayButton.Size = new System.Drawing.Size(100, 25);
            SubDisplayButton.TabIndex = 0;
            SubDisplayButton.Tag = "theme:border=always";
            SubDisplayButton.Text = "▼";
            SubDisplayButton.UseVisualStyleBackColor = false;
            // 
            // tlDetailHost
            // 
            tlDetailHost.AutoSize = true;
            tlDetailHost.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlDetailHost.ColumnCount = 2;
            tlDetailHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlDetailHost.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tlDetailHost.Controls.Add(AlarmGroupBox, 0, 0);
            tlDetailHost.Controls.Add(LimitAlarmGroupBox, 1, 0);
            tlDetailHost.Dock = System.Windows.Forms.DockStyle.Top;
            tlDetailHost.Location = new System.Drawing.Point(0, 292);
            tlDetailHost.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            tlDetailHost.Name = "tlDetailHost";
            tlDetailHost.RowCount = 1;
            tlDetailHost.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlDetailHost.Size = new System.Drawing.Size(796, 54);
            tlDetailHost.TabIndex = 3;
            tlDetailHost.Visible = false;
            // 
            // AlarmGroupBox
            // 
            AlarmGroupBox.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            AlarmGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            AlarmGroupBox.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            AlarmGroupBox.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            AlarmGroupBox.Location = new System.Drawing.Point(0, 0);
            AlarmGroupBox.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            AlarmGroupBox.Name = "AlarmGroupBox";
            AlarmGroupBox.Padding = new System.Windows.Forms.Padding(6);
            AlarmGroupBox.Size = new System.Drawing.Size(394, 54);
            AlarmGroupBox.TabIndex = 0;
            AlarmGroupBox.TabStop = false;
            AlarmGroupBox.Text = "アラーム詳細";
            AlarmGroupBox.Visible = false;
            // 
            // LimitAlarmGroupBox
            // 
            LimitAlarmGroupBox.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            LimitAlarmGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            LimitAlarmGroupBox.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            LimitAlarmGroupBox.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            LimitAlarmGroupBox.Location = new System.Drawing.Point(402, 0);
            LimitAlarmGroupBox.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            LimitAlarmGroupBox.Name = "LimitAlarmGroupBox";
            LimitAlarmGroupBox.Padding = new System.Windows.Forms.Padding(6);
            LimitAlarmGroupBox.Size = new System.Drawing.Size(394, 54);
            LimitAlarmGroupBox.TabIndex = 1;
            LimitAlarmGroupBox.TabStop = false;
            LimitAlarmGroupBox.Text = "リミットアラーム詳細";
            LimitAlarmGroupBox.Visible = false;
            // 
            // StatusView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            ClientSize = new System.Drawing.Size(796, 368);
            Controls.Add(tlRoot);
            Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Margin = new System.Windows.Forms.Padding(2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StatusView";
            TabText = "Status";
            Text = "Status";
            tlDriverRoot.ResumeLayout(false);
            tlDriverRoot.PerformLayout();
            tlDriverFlags.ResumeLayout(false);
            tlDriverChips.ResumeLayout(false);
            pnlDinScroll.ResumeLayout(false);
            pnlDinScroll.PerformLayout();
            tlDinRoot.ResumeLayout(false);
            tlDinRoot.PerformLayout();
            tlAbsChkButtons.ResumeLayout(false);
            tlAlarmOccurrenceRoot.ResumeLayout(false);
            tlAlarmOccurrenceRoot.PerformLayout();
            tlAlarmCurrent.ResumeLayout(false);
            tlAlarmHistory.ResumeLayout(false);
            tlRoot.ResumeLayout(false);
            pnlHeader.ResumeLayout(false);
            pnlHeader.PerformLayout();
            pnlBody.ResumeLayout(false);
            pnlBody.PerformLayout();
            tlBodyRoot.ResumeLayout(false);
            tlBodyRoot.PerformLayout();
            tlTopRoot.ResumeLayout(false);
            tlTopRoot.PerformLayout();
            tlTopLeft.ResumeLayout(false);
            tlTopLeft.PerformLayout();
            CommandCurrentValuePanel.ResumeLayout(false);
            tlTopRight.ResumeLayout(false);
            tlTopRight.PerformLayout();
            CurrentSpeedValuePanel.ResumeLayout(false);
            NowCurrentValuePanel.ResumeLayout(false);
            tlMiddleRoot.ResumeLayout(false);
            tlMiddleRoot.PerformLayout();
            DriverStatusGroupBox.ResumeLayout(false);
            DinStatusGroupBox.ResumeLayout(false);
            AlarmOccurrenceGroupBox.ResumeLayout(false);
            AlarmOccurrenceGroupBox.PerformLayout();
            tlToggleHost.ResumeLayout(false);
            tlDetailHost.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
