namespace TalteVik.WinUI.Views
{
    public partial class ModelView
    {
        private void InitializeComponent()
        {
            this.btnFocusSink = new System.Windows.Forms.Button();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.lblConn = new System.Windows.Forms.Label();
            this.layoutRoot = new System.Windows.Forms.TableLayoutPanel();
            this.layoutBottom = new System.Windows.Forms.TableLayoutPanel();
            this.btnStartApply = new System.Windows.Forms.Button();
            this.btnNoChange = new System.Windows.Forms.Button();
            this.lblNoChangeHint = new System.Windows.Forms.Label();
            this.layoutApplyMode = new System.Windows.Forms.TableLayoutPanel();
            this.lblApplyParameterMode = new System.Windows.Forms.Label();
            this.rdoApplyAllParameters = new System.Windows.Forms.RadioButton();
            this.rdoApplyAboveAndBasic = new System.Windows.Forms.RadioButton();
            this.grpDriverSettings = new System.Windows.Forms.GroupBox();
            this.layoutDriver = new System.Windows.Forms.TableLayoutPanel();
            this.cmbDriverInterface3 = new System.Windows.Forms.ComboBox();
            this.cmbDriverInterface = new System.Windows.Forms.ComboBox();
            this.cmbDriverModel = new System.Windows.Forms.ComboBox();
            this.lblDriverModel = new System.Windows.Forms.Label();
            this.lblDriverSpec = new System.Windows.Forms.Label();
            this.lblDriverTypeTitle = new System.Windows.Forms.Label();
            this.lblDriverType = new System.Windows.Forms.Label();
            this.grpMotorSettings = new System.Windows.Forms.GroupBox();
            this.layoutMotor = new System.Windows.Forms.TableLayoutPanel();
            this.lblMotorModel = new System.Windows.Forms.Label();
            this.cmbMotorsize = new System.Windows.Forms.ComboBox();
            this.cmbMotor = new System.Windows.Forms.ComboBox();
            this.txtEncoderResolution = new System.Windows.Forms.TextBox();
            this.lblEncoderType = new System.Windows.Forms.Label();
            this.lblEncoderResolution = new System.Windows.Forms.Label();
            this.lblMotorTypeTitle = new System.Windows.Forms.Label();
            this.lblMotorManufacturer = new System.Windows.Forms.Label();
            this.lblMotorType = new System.Windows.Forms.Label();
            this.chkboxResolutionUnit = new System.Windows.Forms.CheckBox();
            this.panelEncoderType = new System.Windows.Forms.Panel();
            this.rdoEncoderAbsolute = new System.Windows.Forms.RadioButton();
            this.rdoEncoderIncremental = new System.Windows.Forms.RadioButton();
            this.cmbMotorManufacturer = new System.Windows.Forms.ComboBox();
            this.tabParameterGroups = new System.Windows.Forms.TabControl();
            this.tabMotorSpec = new System.Windows.Forms.TabPage();
            this.layoutMotorSpec = new System.Windows.Forms.TableLayoutPanel();
            this.txtMaxCurrent = new System.Windows.Forms.TextBox();
            this.txtPoleCount = new System.Windows.Forms.TextBox();
            this.txtQAxisInductance = new System.Windows.Forms.TextBox();
            this.txtDAxisInductance = new System.Windows.Forms.TextBox();
            this.txtRotorInertia = new System.Windows.Forms.TextBox();
            this.txtTorqueConstant = new System.Windows.Forms.TextBox();
            this.txtRatedCurrent = new System.Windows.Forms.TextBox();
            this.txtFluxLinkage = new System.Windows.Forms.TextBox();
            this.lblPhaseResistanceUnit = new System.Windows.Forms.Label();
            this.lblPhaseResistance = new System.Windows.Forms.Label();
            this.txtPhaseResistance = new System.Windows.Forms.TextBox();
            this.lblFluxLinkage = new System.Windows.Forms.Label();
            this.lblFluxLinkageUnit = new System.Windows.Forms.Label();
            this.lblRatedCurrentUnit = new System.Windows.Forms.Label();
            this.lblTorqueConstant = new System.Windows.Forms.Label();
            this.lblTorqueConstantUnit = new System.Windows.Forms.Label();
            this.lblRotorInertia = new System.Windows.Forms.Label();
            this.lblRotorInertiaUnit = new System.Windows.Forms.Label();
            this.lblDAxisInductance = new System.Windows.Forms.Label();
            this.lblDAxisInductanceUnit = new System.Windows.Forms.Label();
            this.lblQAxisInductance = new System.Windows.Forms.Label();
            this.lblQAxisInductanceUnit = new System.Windows.Forms.Label();
            this.lblPoleCount = new System.Windows.Forms.Label();
            this.lblPoleCountUnit = new System.Windows.Forms.Label();
            this.lblMaxCurrent = new System.Windows.Forms.Label();
            this.lblRatedCurrent = new System.Windows.Forms.Label();
            this.lblMaxCurrentUnit = new System.Windows.Forms.Label();
            this.tabGain = new System.Windows.Forms.TabPage();
            this.layoutGain = new System.Windows.Forms.TableLayoutPanel();
            this.lblPositionLoopBandwidthUnit = new System.Windows.Forms.Label();
            this.lblPositionLoopBandwidth = new System.Windows.Forms.Label();
            this.lblVelocityLoopBandwidthUnit = new System.Windows.Forms.Label();
            this.lblVelocityLoopBandwidth = new System.Windows.Forms.Label();
            this.lblCurrentLoopBandwidthUnit = new System.Windows.Forms.Label();
            this.txtPositionLoopBandwidth = new System.Windows.Forms.TextBox();
            this.txtVelocityLoopBandwidth = new System.Windows.Forms.TextBox();
            this.txtCurrentLoopBandwidth = new System.Windows.Forms.TextBox();
            this.txtPositionProportionalGain = new System.Windows.Forms.TextBox();
            this.txtVelocityIntegralGain = new System.Windows.Forms.TextBox();
            this.txtVelocityProportionalGain = new System.Windows.Forms.TextBox();
            this.txtCurrentIntegralGain = new System.Windows.Forms.TextBox();
            this.lblCurrentProportionalGainUnit = new System.Windows.Forms.Label();
            this.chkCurrentProportionalGain = new System.Windows.Forms.CheckBox();
            this.txtCurrentProportionalGain = new System.Windows.Forms.TextBox();
            this.chkCurrentIntegralGain = new System.Windows.Forms.CheckBox();
            this.chkVelocityProportionalGain = new System.Windows.Forms.CheckBox();
            this.lblVelocityProportionalGainUnit = new System.Windows.Forms.Label();
            this.lblCurrentIntegralGainUnit = new System.Windows.Forms.Label();
            this.chkVelocityIntegralGain = new System.Windows.Forms.CheckBox();
            this.lblCurrentLoopBandwidth = new System.Windows.Forms.Label();
            this.lblInertiaRatio = new System.Windows.Forms.Label();
            this.txtInertiaRatio = new System.Windows.Forms.TextBox();
            this.chkPositionProportionalGain = new System.Windows.Forms.CheckBox();
            this.lblVelocityIntegralGainUnit = new System.Windows.Forms.Label();
            this.lblPositionProportionalGainUnit = new System.Windows.Forms.Label();
            this.lblInertiaRatioUnit = new System.Windows.Forms.Label();
            this.tabLimits = new System.Windows.Forms.TabPage();
            this.layoutLimits = new System.Windows.Forms.TableLayoutPanel();
            this.lblSpeedLimitUnit = new System.Windows.Forms.Label();
            this.lblCurrentLimitUnit = new System.Windows.Forms.Label();
            this.lblCriticalSpeedUnit = new System.Windows.Forms.Label();
            this.txtSpeedLimit = new System.Windows.Forms.TextBox();
            this.txtCurrentLimit = new System.Windows.Forms.TextBox();
            this.txtCriticalSpeed = new System.Windows.Forms.TextBox();
            this.lblMaximumOperatingSpeedUnit = new System.Windows.Forms.Label();
            this.txtMaximumOperatingSpeed = new System.Windows.Forms.TextBox();
            this.lblMaximumOperatingSpeed = new System.Windows.Forms.Label();
            this.lblCriticalSpeed = new System.Windows.Forms.Label();
            this.lblCurrentLimit = new System.Windows.Forms.Label();
            this.lblSpeedLimit = new System.Windows.Forms.Label();
            this.tabThermal = new System.Windows.Forms.TabPage();
            this.layoutThermal = new System.Windows.Forms.TableLayoutPanel();
            this.lblOverloadDetectionTimeUnit = new System.Windows.Forms.Label();
            this.txtOverloadDetectionTime = new System.Windows.Forms.TextBox();
            this.txtInstantaneousPeakCurrent = new System.Windows.Forms.TextBox();
            this.txtThreeSecondRatingCurrent = new System.Windows.Forms.TextBox();
            this.txtTenSecondRatingCurrent = new System.Windows.Forms.TextBox();
            this.txtContinuousRatingCurrent = new System.Windows.Forms.TextBox();
            this.lblContinuousRatingCurrent = new System.Windows.Forms.Label();
            this.lblTenSecondRatingCurrent = new System.Windows.Forms.Label();
            this.lblThreeSecondRatingCurrent = new System.Windows.Forms.Label();
            this.lblInstantaneousPeakCurrent = new System.Windows.Forms.Label();
            this.lblTenSecondRatingCurrentUnit = new System.Windows.Forms.Label();
            this.lblThreeSecondRatingCurrentUnit = new System.Windows.Forms.Label();
            this.lblInstantaneousPeakCurrentUnit = new System.Windows.Forms.Label();
            this.lblContinuousRatingCurrentUnit = new System.Windows.Forms.Label();
            this.lblOverloadDetectionTime = new System.Windows.Forms.Label();
            this.cmbDriverInterface2 = new System.Windows.Forms.ComboBox();
            this.pnlHeader.SuspendLayout();
            this.layoutRoot.SuspendLayout();
            this.layoutBottom.SuspendLayout();
            this.layoutApplyMode.SuspendLayout();
            this.grpDriverSettings.SuspendLayout();
            this.layoutDriver.SuspendLayout();
            this.grpMotorSettings.SuspendLayout();
            this.layoutMotor.SuspendLayout();
            this.panelEncoderType.SuspendLayout();
            this.tabParameterGroups.SuspendLayout();
            this.tabMotorSpec.SuspendLayout();
            this.layoutMotorSpec.SuspendLayout();
            this.tabGain.SuspendLayout();
            this.layoutGain.SuspendLayout();
            this.tabLimits.SuspendLayout();
            this.layoutLimits.SuspendLayout();
            this.tabThermal.SuspendLayout();
            this.layoutThermal.SuspendLayout();
            this.SuspendLayout();

            // btnFocusSink
            this.btnFocusSink.FlatAppearance.BorderSize = 0;
            this.btnFocusSink.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnFocusSink.Location = new System.Drawing.Point(-200, -200);
            this.btnFocusSink.Margin = new System.Windows.Forms.Padding(0);
            this.btnFocusSink.Name = "btnFocusSink";
            this.btnFocusSink.Size = new System.Drawing.Size(1, 1);
            this.btnFocusSink.TabIndex = 999;
            this.btnFocusSink.TabStop = false;
            this.btnFocusSink.UseVisualStyleBackColor = true;

            // pnlHeader
            this.pnlHeader.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.pnlHeader.Controls.Add(this.lblConn);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Margin = new System.Windows.Forms.Padding(0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(500, 29);
            this.pnlHeader.TabIndex = 100;
            this.pnlHeader.Tag = "bar:header";

            // lblConn
            this.lblConn.AutoEllipsis = true;
            this.lblConn.BackColor = System.Drawing.Color.Transparent;
            this.lblConn.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblConn.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblConn.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblConn.Location = new System.Drawing.Point(0, 0);
            this.lblConn.Margin = new System.Windows.Forms.Padding(0);
            this.lblConn.Name = "lblConn";
            this.lblConn.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblConn.Size = new System.Drawing.Size(180, 29);
            this.lblConn.TabIndex = 0;
            this.lblConn.Tag = "bar:header role:conn";
            this.lblConn.Text = "COM?";
            this.lblConn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // layoutRoot
            this.layoutRoot.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutRoot.ColumnCount = 1;
            this.layoutRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutRoot.Controls.Add(this.layoutBottom, 0, 4);
            this.layoutRoot.Controls.Add(this.layoutApplyMode, 0, 3);
            this.layoutRoot.Controls.Add(this.grpDriverSettings, 0, 0);
            this.layoutRoot.Controls.Add(this.grpMotorSettings, 0, 1);
            this.layoutRoot.Controls.Add(this.tabParameterGroups, 0, 2);
            this.layoutRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutRoot.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.layoutRoot.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutRoot.Location = new System.Drawing.Point(0, 29);
            this.layoutRoot.Margin = new System.Windows.Forms.Padding(0);
            this.layoutRoot.Name = "layoutRoot";
            this.layoutRoot.RowCount = 5;
            this.layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutRoot.Size = new System.Drawing.Size(500, 536);
            this.layoutRoot.TabIndex = 0;

            // layoutBottom
            this.layoutBottom.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutBottom.ColumnCount = 5;
            this.layoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 3.00F));
            this.layoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30.00F));
            this.layoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30.00F));
            this.layoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.00F));
            this.layoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 3.00F));
            this.layoutBottom.Controls.Add(this.btnStartApply, 1, 0);
            this.layoutBottom.Controls.Add(this.btnNoChange, 2, 0);
            this.layoutBottom.Controls.Add(this.lblNoChangeHint, 3, 0);
            this.layoutBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutBottom.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutBottom.Location = new System.Drawing.Point(3, 486);
            this.layoutBottom.Name = "layoutBottom";
            this.layoutBottom.RowCount = 1;
            this.layoutBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutBottom.Size = new System.Drawing.Size(494, 47);
            this.layoutBottom.TabIndex = 1;

            // btnStartApply
            this.btnStartApply.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnStartApply.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnStartApply.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnStartApply.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnStartApply.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnStartApply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStartApply.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnStartApply.Location = new System.Drawing.Point(17, 3);
            this.btnStartApply.Name = "btnStartApply";
            this.btnStartApply.Size = new System.Drawing.Size(142, 41);
            this.btnStartApply.TabIndex = 0;
            this.btnStartApply.Tag = "theme:border=always";
            this.btnStartApply.Text = TalteVik.WinUI.Language.UiText.ModelView_Btn_StartApply;
            this.btnStartApply.UseVisualStyleBackColor = false;

            // btnNoChange
            this.btnNoChange.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.btnNoChange.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnNoChange.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.btnNoChange.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnNoChange.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.btnNoChange.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNoChange.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnNoChange.Location = new System.Drawing.Point(165, 3);
            this.btnNoChange.Name = "btnNoChange";
            this.btnNoChange.Size = new System.Drawing.Size(142, 41);
            this.btnNoChange.TabIndex = 1;
            this.btnNoChange.Tag = "theme:border=always";
            this.btnNoChange.Text = TalteVik.WinUI.Language.UiText.ModelView_Btn_NoChange;
            this.btnNoChange.UseVisualStyleBackColor = false;

            // lblNoChangeHint
            this.lblNoChangeHint.BackColor = System.Drawing.Color.Transparent;
            this.layoutBottom.SetColumnSpan(this.lblNoChangeHint, 2);
            this.lblNoChangeHint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoChangeHint.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblNoChangeHint.Location = new System.Drawing.Point(313, 0);
            this.lblNoChangeHint.Name = "lblNoChangeHint";
            this.lblNoChangeHint.Size = new System.Drawing.Size(178, 47);
            this.lblNoChangeHint.TabIndex = 2;
            this.lblNoChangeHint.Text = "※既に設定済であれば、\r\n　『設定無し』を選択";
            this.lblNoChangeHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // layoutApplyMode
            this.layoutApplyMode.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutApplyMode.ColumnCount = 5;
            this.layoutApplyMode.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4.0486F));
            this.layoutApplyMode.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20.2429F));
            this.layoutApplyMode.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35.8299F));
            this.layoutApplyMode.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35.8299F));
            this.layoutApplyMode.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4.0487F));
            this.layoutApplyMode.Controls.Add(this.lblApplyParameterMode, 1, 0);
            this.layoutApplyMode.Controls.Add(this.rdoApplyAllParameters, 2, 0);
            this.layoutApplyMode.Controls.Add(this.rdoApplyAboveAndBasic, 3, 0);
            this.layoutApplyMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutApplyMode.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutApplyMode.Location = new System.Drawing.Point(3, 451);
            this.layoutApplyMode.Name = "layoutApplyMode";
            this.layoutApplyMode.RowCount = 1;
            this.layoutApplyMode.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutApplyMode.Size = new System.Drawing.Size(494, 29);
            this.layoutApplyMode.TabIndex = 1;

            // lblApplyParameterMode
            this.lblApplyParameterMode.AutoSize = true;
            this.lblApplyParameterMode.BackColor = System.Drawing.Color.Transparent;
            this.lblApplyParameterMode.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblApplyParameterMode.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblApplyParameterMode.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblApplyParameterMode.Location = new System.Drawing.Point(23, 0);
            this.lblApplyParameterMode.Name = "lblApplyParameterMode";
            this.lblApplyParameterMode.Size = new System.Drawing.Size(88, 29);
            this.lblApplyParameterMode.TabIndex = 0;
            this.lblApplyParameterMode.Text = "設定パラメータ";
            this.lblApplyParameterMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // rdoApplyAllParameters
            this.rdoApplyAllParameters.AutoSize = true;
            this.rdoApplyAllParameters.Dock = System.Windows.Forms.DockStyle.Left;
            this.rdoApplyAllParameters.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.rdoApplyAllParameters.Location = new System.Drawing.Point(122, 3);
            this.rdoApplyAllParameters.Name = "rdoApplyAllParameters";
            this.rdoApplyAllParameters.Size = new System.Drawing.Size(121, 23);
            this.rdoApplyAllParameters.TabIndex = 1;
            this.rdoApplyAllParameters.TabStop = true;
            this.rdoApplyAllParameters.Tag = "";
            this.rdoApplyAllParameters.Text = TalteVik.WinUI.Language.UiText.ModelView_Rdo_ApplyAllParameters;
            this.rdoApplyAllParameters.UseVisualStyleBackColor = true;

            // rdoApplyAboveAndBasic
            this.rdoApplyAboveAndBasic.AutoSize = true;
            this.rdoApplyAboveAndBasic.Dock = System.Windows.Forms.DockStyle.Left;
            this.rdoApplyAboveAndBasic.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.rdoApplyAboveAndBasic.Location = new System.Drawing.Point(298, 3);
            this.rdoApplyAboveAndBasic.Name = "rdoApplyAboveAndBasic";
            this.rdoApplyAboveAndBasic.Size = new System.Drawing.Size(125, 23);
            this.rdoApplyAboveAndBasic.TabIndex = 2;
            this.rdoApplyAboveAndBasic.TabStop = true;
            this.rdoApplyAboveAndBasic.Tag = "";
            this.rdoApplyAboveAndBasic.Text = TalteVik.WinUI.Language.UiText.ModelView_Rdo_ApplyAboveAndBasic;
            this.rdoApplyAboveAndBasic.UseVisualStyleBackColor = true;

            // grpDriverSettings
            this.grpDriverSettings.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.grpDriverSettings.Controls.Add(this.layoutDriver);
            this.grpDriverSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpDriverSettings.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.grpDriverSettings.Location = new System.Drawing.Point(3, 3);
            this.grpDriverSettings.Name = "grpDriverSettings";
            this.grpDriverSettings.Size = new System.Drawing.Size(494, 117);
            this.grpDriverSettings.TabIndex = 0;
            this.grpDriverSettings.TabStop = false;
            this.grpDriverSettings.Text = "ドライバ設定";

            // layoutDriver
            this.layoutDriver.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutDriver.ColumnCount = 5;
            this.layoutDriver.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4.0984F));
            this.layoutDriver.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.2951F));
            this.layoutDriver.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60.0656F));
            this.layoutDriver.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 19.4426F));
            this.layoutDriver.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4.0983F));
            this.layoutDriver.Controls.Add(this.cmbDriverInterface3, 3, 1);
            this.layoutDriver.Controls.Add(this.cmbDriverInterface, 2, 1);
            this.layoutDriver.Controls.Add(this.cmbDriverModel, 2, 0);
            this.layoutDriver.Controls.Add(this.lblDriverModel, 1, 0);
            this.layoutDriver.Controls.Add(this.lblDriverSpec, 1, 1);
            this.layoutDriver.Controls.Add(this.lblDriverTypeTitle, 1, 2);
            this.layoutDriver.Controls.Add(this.lblDriverType, 2, 2);
            this.layoutDriver.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutDriver.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutDriver.Location = new System.Drawing.Point(3, 21);
            this.layoutDriver.Name = "layoutDriver";
            this.layoutDriver.RowCount = 3;
            this.layoutDriver.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 31.9149F));
            this.layoutDriver.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 31.9149F));
            this.layoutDriver.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 36.1702F));
            this.layoutDriver.Size = new System.Drawing.Size(488, 93);
            this.layoutDriver.TabIndex = 0;

            // cmbDriverInterface3
            this.cmbDriverInterface3.BackColor = System.Drawing.Color.White;
            this.cmbDriverInterface3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDriverInterface3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDriverInterface3.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbDriverInterface3.FormattingEnabled = true;
            this.cmbDriverInterface3.Location = new System.Drawing.Point(376, 32);
            this.cmbDriverInterface3.Name = "cmbDriverInterface3";
            this.cmbDriverInterface3.Size = new System.Drawing.Size(88, 25);
            this.cmbDriverInterface3.TabIndex = 7;
            this.cmbDriverInterface3.Visible = false;

            // cmbDriverInterface
            this.cmbDriverInterface.BackColor = System.Drawing.Color.White;
            this.cmbDriverInterface.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDriverInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDriverInterface.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbDriverInterface.FormattingEnabled = true;
            this.cmbDriverInterface.Location = new System.Drawing.Point(83, 32);
            this.cmbDriverInterface.Name = "cmbDriverInterface";
            this.cmbDriverInterface.Size = new System.Drawing.Size(287, 25);
            this.cmbDriverInterface.TabIndex = 3;

            // cmbDriverModel
            this.cmbDriverModel.BackColor = System.Drawing.Color.White;
            this.cmbDriverModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDriverModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDriverModel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbDriverModel.FormattingEnabled = true;
            this.cmbDriverModel.Location = new System.Drawing.Point(83, 3);
            this.cmbDriverModel.Name = "cmbDriverModel";
            this.cmbDriverModel.Size = new System.Drawing.Size(287, 25);
            this.cmbDriverModel.TabIndex = 1;

            // lblDriverModel
            this.lblDriverModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblDriverModel.AutoSize = true;
            this.lblDriverModel.BackColor = System.Drawing.Color.Transparent;
            this.lblDriverModel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDriverModel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblDriverModel.Location = new System.Drawing.Point(23, 5);
            this.lblDriverModel.Name = "lblDriverModel";
            this.lblDriverModel.Size = new System.Drawing.Size(50, 19);
            this.lblDriverModel.TabIndex = 0;
            this.lblDriverModel.Text = "ドライバ";
            this.lblDriverModel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // lblDriverSpec
            this.lblDriverSpec.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblDriverSpec.AutoSize = true;
            this.lblDriverSpec.BackColor = System.Drawing.Color.Transparent;
            this.lblDriverSpec.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDriverSpec.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblDriverSpec.Location = new System.Drawing.Point(23, 34);
            this.lblDriverSpec.Name = "lblDriverSpec";
            this.lblDriverSpec.Size = new System.Drawing.Size(37, 19);
            this.lblDriverSpec.TabIndex = 2;
            this.lblDriverSpec.Text = "仕様";
            this.lblDriverSpec.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // lblDriverTypeTitle
            this.lblDriverTypeTitle.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblDriverTypeTitle.AutoSize = true;
            this.lblDriverTypeTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblDriverTypeTitle.Font = new System.Drawing.Font("Yu Gothic UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDriverTypeTitle.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblDriverTypeTitle.Location = new System.Drawing.Point(23, 65);
            this.lblDriverTypeTitle.Name = "lblDriverTypeTitle";
            this.lblDriverTypeTitle.Size = new System.Drawing.Size(39, 20);
            this.lblDriverTypeTitle.TabIndex = 4;
            this.lblDriverTypeTitle.Text = "型式";
            this.lblDriverTypeTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // lblDriverType
            this.lblDriverType.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblDriverType.AutoSize = true;
            this.lblDriverType.BackColor = System.Drawing.Color.Transparent;
            this.layoutDriver.SetColumnSpan(this.lblDriverType, 2);
            this.lblDriverType.Font = new System.Drawing.Font("Yu Gothic UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDriverType.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblDriverType.Location = new System.Drawing.Point(83, 65);
            this.lblDriverType.Name = "lblDriverType";
            this.lblDriverType.Size = new System.Drawing.Size(381, 20);
            this.lblDriverType.TabIndex = 5;
            this.lblDriverType.Text = "型式";
            this.lblDriverType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // grpMotorSettings
            this.grpMotorSettings.AutoSize = true;
            this.grpMotorSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.grpMotorSettings.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.grpMotorSettings.Controls.Add(this.layoutMotor);
            this.grpMotorSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpMotorSettings.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.grpMotorSettings.Location = new System.Drawing.Point(3, 126);
            this.grpMotorSettings.Name = "grpMotorSettings";
            this.grpMotorSettings.Size = new System.Drawing.Size(494, 119);
            this.grpMotorSettings.TabIndex = 1;
            this.grpMotorSettings.TabStop = false;
            this.grpMotorSettings.Text = "モータ設定";

            // layoutMotor
            this.layoutMotor.AutoSize = true;
            this.layoutMotor.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutMotor.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutMotor.ColumnCount = 7;
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4.0984F));
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.2951F));
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.7869F));
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 12.2951F));
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10.2459F));
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25.2050F));
            this.layoutMotor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 3.0736F));
            this.layoutMotor.Controls.Add(this.lblMotorModel, 1, 0);
            this.layoutMotor.Controls.Add(this.cmbMotorsize, 3, 0);
            this.layoutMotor.Controls.Add(this.cmbMotor, 2, 0);
            this.layoutMotor.Controls.Add(this.txtEncoderResolution, 2, 1);
            this.layoutMotor.Controls.Add(this.lblEncoderType, 4, 0);
            this.layoutMotor.Controls.Add(this.lblEncoderResolution, 1, 1);
            this.layoutMotor.Controls.Add(this.lblMotorTypeTitle, 1, 2);
            this.layoutMotor.Controls.Add(this.lblMotorManufacturer, 4, 2);
            this.layoutMotor.Controls.Add(this.lblMotorType, 2, 2);
            this.layoutMotor.Controls.Add(this.chkboxResolutionUnit, 3, 1);
            this.layoutMotor.Controls.Add(this.panelEncoderType, 5, 0);
            this.layoutMotor.Controls.Add(this.cmbMotorManufacturer, 5, 2);
            this.layoutMotor.Dock = System.Windows.Forms.DockStyle.Top;
            this.layoutMotor.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutMotor.Location = new System.Drawing.Point(3, 21);
            this.layoutMotor.Name = "layoutMotor";
            this.layoutMotor.RowCount = 3;
            this.layoutMotor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutMotor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutMotor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.layoutMotor.Size = new System.Drawing.Size(488, 95);
            this.layoutMotor.TabIndex = 0;

            // lblMotorModel
            this.lblMotorModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMotorModel.AutoSize = true;
            this.lblMotorModel.BackColor = System.Drawing.Color.Transparent;
            this.lblMotorModel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMotorModel.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMotorModel.Location = new System.Drawing.Point(23, 6);
            this.lblMotorModel.Name = "lblMotorModel";
            this.lblMotorModel.Size = new System.Drawing.Size(39, 19);
            this.lblMotorModel.TabIndex = 1;
            this.lblMotorModel.Text = "モータ";
            this.lblMotorModel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // cmbMotorsize
            this.cmbMotorsize.BackColor = System.Drawing.Color.White;
            this.cmbMotorsize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbMotorsize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMotorsize.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbMotorsize.FormattingEnabled = true;
            this.cmbMotorsize.Location = new System.Drawing.Point(243, 3);
            this.cmbMotorsize.Name = "cmbMotorsize";
            this.cmbMotorsize.Size = new System.Drawing.Size(54, 25);
            this.cmbMotorsize.TabIndex = 4;

            // cmbMotor
            this.cmbMotor.BackColor = System.Drawing.Color.White;
            this.cmbMotor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbMotor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMotor.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbMotor.FormattingEnabled = true;
            this.cmbMotor.Location = new System.Drawing.Point(83, 3);
            this.cmbMotor.Name = "cmbMotor";
            this.cmbMotor.Size = new System.Drawing.Size(154, 25);
            this.cmbMotor.TabIndex = 5;

            // txtEncoderResolution
            this.txtEncoderResolution.BackColor = System.Drawing.Color.White;
            this.txtEncoderResolution.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtEncoderResolution.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtEncoderResolution.Location = new System.Drawing.Point(83, 34);
            this.txtEncoderResolution.Name = "txtEncoderResolution";
            this.txtEncoderResolution.Size = new System.Drawing.Size(154, 25);
            this.txtEncoderResolution.TabIndex = 7;

            // lblEncoderType
            this.lblEncoderType.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblEncoderType.AutoSize = true;
            this.lblEncoderType.BackColor = System.Drawing.Color.Transparent;
            this.lblEncoderType.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblEncoderType.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblEncoderType.Location = new System.Drawing.Point(305, 6);
            this.lblEncoderType.Name = "lblEncoderType";
            this.lblEncoderType.Size = new System.Drawing.Size(41, 19);
            this.lblEncoderType.TabIndex = 10;
            this.lblEncoderType.Text = "タイプ";
            this.lblEncoderType.TextAlign = System.Drawing.ContentAlignment.TopCenter;

            // lblEncoderResolution
            this.lblEncoderResolution.BackColor = System.Drawing.Color.Transparent;
            this.lblEncoderResolution.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblEncoderResolution.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblEncoderResolution.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblEncoderResolution.Location = new System.Drawing.Point(23, 31);
            this.lblEncoderResolution.Name = "lblEncoderResolution";
            this.lblEncoderResolution.Size = new System.Drawing.Size(54, 33);
            this.lblEncoderResolution.TabIndex = 6;
            this.lblEncoderResolution.Text = "分解能";
            this.lblEncoderResolution.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // lblMotorTypeTitle
            this.lblMotorTypeTitle.AutoSize = true;
            this.lblMotorTypeTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblMotorTypeTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMotorTypeTitle.Font = new System.Drawing.Font("Yu Gothic UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMotorTypeTitle.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMotorTypeTitle.Location = new System.Drawing.Point(23, 64);
            this.lblMotorTypeTitle.Name = "lblMotorTypeTitle";
            this.lblMotorTypeTitle.Size = new System.Drawing.Size(54, 31);
            this.lblMotorTypeTitle.TabIndex = 5;
            this.lblMotorTypeTitle.Text = "型式";
            this.lblMotorTypeTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // lblMotorManufacturer
            this.lblMotorManufacturer.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblMotorManufacturer.AutoSize = true;
            this.lblMotorManufacturer.BackColor = System.Drawing.Color.Transparent;
            this.lblMotorManufacturer.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMotorManufacturer.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMotorManufacturer.Location = new System.Drawing.Point(308, 70);
            this.lblMotorManufacturer.Name = "lblMotorManufacturer";
            this.lblMotorManufacturer.Size = new System.Drawing.Size(38, 19);
            this.lblMotorManufacturer.TabIndex = 11;
            this.lblMotorManufacturer.Text = "メーカ";
            this.lblMotorManufacturer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // lblMotorType
            this.lblMotorType.AutoSize = true;
            this.lblMotorType.BackColor = System.Drawing.Color.Transparent;
            this.layoutMotor.SetColumnSpan(this.lblMotorType, 2);
            this.lblMotorType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMotorType.Font = new System.Drawing.Font("Yu Gothic UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMotorType.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMotorType.Location = new System.Drawing.Point(83, 64);
            this.lblMotorType.Name = "lblMotorType";
            this.lblMotorType.Size = new System.Drawing.Size(214, 31);
            this.lblMotorType.TabIndex = 9;
            this.lblMotorType.Text = "型式";
            this.lblMotorType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // chkboxResolutionUnit
            this.chkboxResolutionUnit.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkboxResolutionUnit.BackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.chkboxResolutionUnit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkboxResolutionUnit.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(160, 160, 160);
            this.chkboxResolutionUnit.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(247, 250, 252);
            this.chkboxResolutionUnit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.chkboxResolutionUnit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(232, 235, 237);
            this.chkboxResolutionUnit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkboxResolutionUnit.Font = new System.Drawing.Font("Yu Gothic UI", 9.5F);
            this.chkboxResolutionUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkboxResolutionUnit.Location = new System.Drawing.Point(242, 33);
            this.chkboxResolutionUnit.Margin = new System.Windows.Forms.Padding(2, 2, 2, 4);
            this.chkboxResolutionUnit.Name = "chkboxResolutionUnit";
            this.chkboxResolutionUnit.Size = new System.Drawing.Size(56, 27);
            this.chkboxResolutionUnit.TabIndex = 8;
            this.chkboxResolutionUnit.Tag = "theme:border=always";
            this.chkboxResolutionUnit.Text = "Pulse";
            this.chkboxResolutionUnit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkboxResolutionUnit.UseVisualStyleBackColor = false;

            // panelEncoderType
            this.panelEncoderType.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.panelEncoderType.Controls.Add(this.rdoEncoderAbsolute);
            this.panelEncoderType.Controls.Add(this.rdoEncoderIncremental);
            this.panelEncoderType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelEncoderType.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.panelEncoderType.Location = new System.Drawing.Point(352, 3);
            this.panelEncoderType.Name = "panelEncoderType";
            this.layoutMotor.SetRowSpan(this.panelEncoderType, 2);
            this.panelEncoderType.Size = new System.Drawing.Size(117, 58);
            this.panelEncoderType.TabIndex = 12;
            this.panelEncoderType.Tag = "theme:border=always";

            // rdoEncoderAbsolute
            this.rdoEncoderAbsolute.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.rdoEncoderAbsolute.AutoSize = true;
            this.rdoEncoderAbsolute.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.rdoEncoderAbsolute.Location = new System.Drawing.Point(1, 29);
            this.rdoEncoderAbsolute.Name = "rdoEncoderAbsolute";
            this.rdoEncoderAbsolute.Padding = new System.Windows.Forms.Padding(3, 0, 0, 3);
            this.rdoEncoderAbsolute.Size = new System.Drawing.Size(98, 26);
            this.rdoEncoderAbsolute.TabIndex = 1;
            this.rdoEncoderAbsolute.TabStop = true;
            this.rdoEncoderAbsolute.Tag = "";
            this.rdoEncoderAbsolute.Text = TalteVik.WinUI.Language.UiText.ModelView_Rdo_EncoderAbsolute;
            this.rdoEncoderAbsolute.UseVisualStyleBackColor = true;

            // rdoEncoderIncremental
            this.rdoEncoderIncremental.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.rdoEncoderIncremental.AutoSize = true;
            this.rdoEncoderIncremental.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.rdoEncoderIncremental.Location = new System.Drawing.Point(1, 5);
            this.rdoEncoderIncremental.Name = "rdoEncoderIncremental";
            this.rdoEncoderIncremental.Padding = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.rdoEncoderIncremental.Size = new System.Drawing.Size(114, 26);
            this.rdoEncoderIncremental.TabIndex = 0;
            this.rdoEncoderIncremental.TabStop = true;
            this.rdoEncoderIncremental.Tag = "";
            this.rdoEncoderIncremental.Text = TalteVik.WinUI.Language.UiText.ModelView_Rdo_EncoderIncremental;
            this.rdoEncoderIncremental.UseVisualStyleBackColor = true;

            // cmbMotorManufacturer
            this.cmbMotorManufacturer.BackColor = System.Drawing.Color.White;
            this.cmbMotorManufacturer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbMotorManufacturer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMotorManufacturer.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbMotorManufacturer.FormattingEnabled = true;
            this.cmbMotorManufacturer.Location = new System.Drawing.Point(352, 67);
            this.cmbMotorManufacturer.Name = "cmbMotorManufacturer";
            this.cmbMotorManufacturer.Size = new System.Drawing.Size(117, 25);
            this.cmbMotorManufacturer.TabIndex = 13;

            // tabParameterGroups
            this.tabParameterGroups.Controls.Add(this.tabMotorSpec);
            this.tabParameterGroups.Controls.Add(this.tabGain);
            this.tabParameterGroups.Controls.Add(this.tabLimits);
            this.tabParameterGroups.Controls.Add(this.tabThermal);
            this.tabParameterGroups.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabParameterGroups.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tabParameterGroups.Location = new System.Drawing.Point(3, 251);
            this.tabParameterGroups.Multiline = true;
            this.tabParameterGroups.Name = "tabParameterGroups";
            this.tabParameterGroups.SelectedIndex = 0;
            this.tabParameterGroups.Size = new System.Drawing.Size(494, 194);
            this.tabParameterGroups.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabParameterGroups.TabIndex = 1;

            // tabMotorSpec
            this.tabMotorSpec.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tabMotorSpec.Controls.Add(this.layoutMotorSpec);
            this.tabMotorSpec.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tabMotorSpec.Location = new System.Drawing.Point(4, 26);
            this.tabMotorSpec.Name = "tabMotorSpec";
            this.tabMotorSpec.Padding = new System.Windows.Forms.Padding(3);
            this.tabMotorSpec.Size = new System.Drawing.Size(486, 164);
            this.tabMotorSpec.TabIndex = 0;
            this.tabMotorSpec.Text = TalteVik.WinUI.Language.UiText.ModelView_Tab_MotorSpec;

            // layoutMotorSpec
            this.layoutMotorSpec.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutMotorSpec.ColumnCount = 8;
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25.8334F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.5833F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 8.3333F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 2.0833F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25.8334F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.5833F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 8.3333F));
            this.layoutMotorSpec.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0.4167F));
            this.layoutMotorSpec.Controls.Add(this.txtMaxCurrent, 5, 2);
            this.layoutMotorSpec.Controls.Add(this.txtPoleCount, 5, 3);
            this.layoutMotorSpec.Controls.Add(this.txtQAxisInductance, 5, 1);
            this.layoutMotorSpec.Controls.Add(this.txtDAxisInductance, 5, 0);
            this.layoutMotorSpec.Controls.Add(this.txtRotorInertia, 1, 4);
            this.layoutMotorSpec.Controls.Add(this.txtTorqueConstant, 1, 3);
            this.layoutMotorSpec.Controls.Add(this.txtRatedCurrent, 1, 2);
            this.layoutMotorSpec.Controls.Add(this.txtFluxLinkage, 1, 1);
            this.layoutMotorSpec.Controls.Add(this.lblPhaseResistanceUnit, 2, 0);
            this.layoutMotorSpec.Controls.Add(this.lblPhaseResistance, 0, 0);
            this.layoutMotorSpec.Controls.Add(this.txtPhaseResistance, 1, 0);
            this.layoutMotorSpec.Controls.Add(this.lblFluxLinkage, 0, 1);
            this.layoutMotorSpec.Controls.Add(this.lblFluxLinkageUnit, 2, 1);
            this.layoutMotorSpec.Controls.Add(this.lblRatedCurrentUnit, 2, 2);
            this.layoutMotorSpec.Controls.Add(this.lblTorqueConstant, 0, 3);
            this.layoutMotorSpec.Controls.Add(this.lblTorqueConstantUnit, 2, 3);
            this.layoutMotorSpec.Controls.Add(this.lblRotorInertia, 0, 4);
            this.layoutMotorSpec.Controls.Add(this.lblRotorInertiaUnit, 2, 4);
            this.layoutMotorSpec.Controls.Add(this.lblDAxisInductance, 4, 0);
            this.layoutMotorSpec.Controls.Add(this.lblDAxisInductanceUnit, 6, 0);
            this.layoutMotorSpec.Controls.Add(this.lblQAxisInductance, 4, 1);
            this.layoutMotorSpec.Controls.Add(this.lblQAxisInductanceUnit, 6, 1);
            this.layoutMotorSpec.Controls.Add(this.lblPoleCount, 4, 3);
            this.layoutMotorSpec.Controls.Add(this.lblPoleCountUnit, 6, 3);
            this.layoutMotorSpec.Controls.Add(this.lblMaxCurrent, 4, 2);
            this.layoutMotorSpec.Controls.Add(this.lblRatedCurrent, 0, 2);
            this.layoutMotorSpec.Controls.Add(this.lblMaxCurrentUnit, 6, 2);
            this.layoutMotorSpec.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMotorSpec.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutMotorSpec.Location = new System.Drawing.Point(3, 3);
            this.layoutMotorSpec.Name = "layoutMotorSpec";
            this.layoutMotorSpec.RowCount = 6;
            this.layoutMotorSpec.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18.6335F));
            this.layoutMotorSpec.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18.6335F));
            this.layoutMotorSpec.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18.6335F));
            this.layoutMotorSpec.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18.6335F));
            this.layoutMotorSpec.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18.6335F));
            this.layoutMotorSpec.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 6.8325F));
            this.layoutMotorSpec.Size = new System.Drawing.Size(480, 158);
            this.layoutMotorSpec.TabIndex = 0;

            // txtMaxCurrent
            this.txtMaxCurrent.BackColor = System.Drawing.Color.White;
            this.txtMaxCurrent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMaxCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtMaxCurrent.Location = new System.Drawing.Point(368, 61);
            this.txtMaxCurrent.Name = "txtMaxCurrent";
            this.txtMaxCurrent.Size = new System.Drawing.Size(63, 25);
            this.txtMaxCurrent.TabIndex = 25;

            // txtPoleCount
            this.txtPoleCount.BackColor = System.Drawing.Color.White;
            this.txtPoleCount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPoleCount.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtPoleCount.Location = new System.Drawing.Point(368, 90);
            this.txtPoleCount.Name = "txtPoleCount";
            this.txtPoleCount.Size = new System.Drawing.Size(63, 25);
            this.txtPoleCount.TabIndex = 22;

            // txtQAxisInductance
            this.txtQAxisInductance.BackColor = System.Drawing.Color.White;
            this.txtQAxisInductance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtQAxisInductance.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtQAxisInductance.Location = new System.Drawing.Point(368, 32);
            this.txtQAxisInductance.Name = "txtQAxisInductance";
            this.txtQAxisInductance.Size = new System.Drawing.Size(63, 25);
            this.txtQAxisInductance.TabIndex = 19;

            // txtDAxisInductance
            this.txtDAxisInductance.BackColor = System.Drawing.Color.White;
            this.txtDAxisInductance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtDAxisInductance.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtDAxisInductance.Location = new System.Drawing.Point(368, 3);
            this.txtDAxisInductance.Name = "txtDAxisInductance";
            this.txtDAxisInductance.Size = new System.Drawing.Size(63, 25);
            this.txtDAxisInductance.TabIndex = 16;

            // txtRotorInertia
            this.txtRotorInertia.BackColor = System.Drawing.Color.White;
            this.txtRotorInertia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtRotorInertia.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtRotorInertia.Location = new System.Drawing.Point(127, 119);
            this.txtRotorInertia.Name = "txtRotorInertia";
            this.txtRotorInertia.Size = new System.Drawing.Size(63, 25);
            this.txtRotorInertia.TabIndex = 13;

            // txtTorqueConstant
            this.txtTorqueConstant.BackColor = System.Drawing.Color.White;
            this.txtTorqueConstant.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTorqueConstant.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtTorqueConstant.Location = new System.Drawing.Point(127, 90);
            this.txtTorqueConstant.Name = "txtTorqueConstant";
            this.txtTorqueConstant.Size = new System.Drawing.Size(63, 25);
            this.txtTorqueConstant.TabIndex = 10;

            // txtRatedCurrent
            this.txtRatedCurrent.BackColor = System.Drawing.Color.White;
            this.txtRatedCurrent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtRatedCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtRatedCurrent.Location = new System.Drawing.Point(127, 61);
            this.txtRatedCurrent.Name = "txtRatedCurrent";
            this.txtRatedCurrent.Size = new System.Drawing.Size(63, 25);
            this.txtRatedCurrent.TabIndex = 7;

            // txtFluxLinkage
            this.txtFluxLinkage.BackColor = System.Drawing.Color.White;
            this.txtFluxLinkage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtFluxLinkage.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtFluxLinkage.Location = new System.Drawing.Point(127, 32);
            this.txtFluxLinkage.Name = "txtFluxLinkage";
            this.txtFluxLinkage.Size = new System.Drawing.Size(63, 25);
            this.txtFluxLinkage.TabIndex = 4;

            // lblPhaseResistanceUnit
            this.lblPhaseResistanceUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPhaseResistanceUnit.AutoSize = true;
            this.lblPhaseResistanceUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblPhaseResistanceUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPhaseResistanceUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPhaseResistanceUnit.Location = new System.Drawing.Point(196, 5);
            this.lblPhaseResistanceUnit.Name = "lblPhaseResistanceUnit";
            this.lblPhaseResistanceUnit.Size = new System.Drawing.Size(20, 19);
            this.lblPhaseResistanceUnit.TabIndex = 2;
            this.lblPhaseResistanceUnit.Text = "Ω";
            this.lblPhaseResistanceUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblPhaseResistance
            this.lblPhaseResistance.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblPhaseResistance.AutoSize = true;
            this.lblPhaseResistance.BackColor = System.Drawing.Color.Transparent;
            this.lblPhaseResistance.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPhaseResistance.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPhaseResistance.Location = new System.Drawing.Point(81, 5);
            this.lblPhaseResistance.Name = "lblPhaseResistance";
            this.lblPhaseResistance.Size = new System.Drawing.Size(40, 19);
            this.lblPhaseResistance.TabIndex = 0;
            this.lblPhaseResistance.Text = "抵抗:";
            this.lblPhaseResistance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // txtPhaseResistance
            this.txtPhaseResistance.BackColor = System.Drawing.Color.White;
            this.txtPhaseResistance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPhaseResistance.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtPhaseResistance.Location = new System.Drawing.Point(127, 3);
            this.txtPhaseResistance.Name = "txtPhaseResistance";
            this.txtPhaseResistance.Size = new System.Drawing.Size(63, 25);
            this.txtPhaseResistance.TabIndex = 1;

            // lblFluxLinkage
            this.lblFluxLinkage.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblFluxLinkage.AutoSize = true;
            this.lblFluxLinkage.BackColor = System.Drawing.Color.Transparent;
            this.lblFluxLinkage.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblFluxLinkage.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblFluxLinkage.Location = new System.Drawing.Point(53, 34);
            this.lblFluxLinkage.Name = "lblFluxLinkage";
            this.lblFluxLinkage.Size = new System.Drawing.Size(68, 19);
            this.lblFluxLinkage.TabIndex = 3;
            this.lblFluxLinkage.Text = "鎖交磁束:";
            this.lblFluxLinkage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblFluxLinkageUnit
            this.lblFluxLinkageUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblFluxLinkageUnit.AutoSize = true;
            this.lblFluxLinkageUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblFluxLinkageUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblFluxLinkageUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblFluxLinkageUnit.Location = new System.Drawing.Point(196, 34);
            this.lblFluxLinkageUnit.Name = "lblFluxLinkageUnit";
            this.lblFluxLinkageUnit.Size = new System.Drawing.Size(30, 19);
            this.lblFluxLinkageUnit.TabIndex = 5;
            this.lblFluxLinkageUnit.Text = "Wb";
            this.lblFluxLinkageUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblRatedCurrentUnit
            this.lblRatedCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblRatedCurrentUnit.AutoSize = true;
            this.lblRatedCurrentUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblRatedCurrentUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblRatedCurrentUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblRatedCurrentUnit.Location = new System.Drawing.Point(196, 63);
            this.lblRatedCurrentUnit.Name = "lblRatedCurrentUnit";
            this.lblRatedCurrentUnit.Size = new System.Drawing.Size(18, 19);
            this.lblRatedCurrentUnit.TabIndex = 8;
            this.lblRatedCurrentUnit.Text = "A";
            this.lblRatedCurrentUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblTorqueConstant
            this.lblTorqueConstant.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblTorqueConstant.AutoSize = true;
            this.lblTorqueConstant.BackColor = System.Drawing.Color.Transparent;
            this.lblTorqueConstant.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblTorqueConstant.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblTorqueConstant.Location = new System.Drawing.Point(48, 92);
            this.lblTorqueConstant.Name = "lblTorqueConstant";
            this.lblTorqueConstant.Size = new System.Drawing.Size(73, 19);
            this.lblTorqueConstant.TabIndex = 9;
            this.lblTorqueConstant.Text = "トルク定数:";
            this.lblTorqueConstant.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblTorqueConstantUnit
            this.lblTorqueConstantUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTorqueConstantUnit.AutoSize = true;
            this.lblTorqueConstantUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutMotorSpec.SetColumnSpan(this.lblTorqueConstantUnit, 2);
            this.lblTorqueConstantUnit.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            this.lblTorqueConstantUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblTorqueConstantUnit.Location = new System.Drawing.Point(196, 94);
            this.lblTorqueConstantUnit.Name = "lblTorqueConstantUnit";
            this.lblTorqueConstantUnit.Size = new System.Drawing.Size(42, 15);
            this.lblTorqueConstantUnit.TabIndex = 11;
            this.lblTorqueConstantUnit.Text = "N·m/A";
            this.lblTorqueConstantUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblRotorInertia
            this.lblRotorInertia.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblRotorInertia.AutoSize = true;
            this.lblRotorInertia.BackColor = System.Drawing.Color.Transparent;
            this.lblRotorInertia.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblRotorInertia.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblRotorInertia.Location = new System.Drawing.Point(58, 121);
            this.lblRotorInertia.Name = "lblRotorInertia";
            this.lblRotorInertia.Size = new System.Drawing.Size(63, 19);
            this.lblRotorInertia.TabIndex = 12;
            this.lblRotorInertia.Text = "イナーシャ:";
            this.lblRotorInertia.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblRotorInertiaUnit
            this.lblRotorInertiaUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblRotorInertiaUnit.AutoSize = true;
            this.lblRotorInertiaUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutMotorSpec.SetColumnSpan(this.lblRotorInertiaUnit, 2);
            this.lblRotorInertiaUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblRotorInertiaUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblRotorInertiaUnit.Location = new System.Drawing.Point(196, 116);
            this.lblRotorInertiaUnit.Name = "lblRotorInertiaUnit";
            this.lblRotorInertiaUnit.Size = new System.Drawing.Size(27, 29);
            this.lblRotorInertiaUnit.TabIndex = 14;
            this.lblRotorInertiaUnit.Text = "kg·m²";
            this.lblRotorInertiaUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblDAxisInductance
            this.lblDAxisInductance.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblDAxisInductance.AutoSize = true;
            this.lblDAxisInductance.BackColor = System.Drawing.Color.Transparent;
            this.lblDAxisInductance.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDAxisInductance.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblDAxisInductance.Location = new System.Drawing.Point(255, 5);
            this.lblDAxisInductance.Name = "lblDAxisInductance";
            this.lblDAxisInductance.Size = new System.Drawing.Size(107, 19);
            this.lblDAxisInductance.TabIndex = 15;
            this.lblDAxisInductance.Text = "d軸インダクタンス:";
            this.lblDAxisInductance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblDAxisInductanceUnit
            this.lblDAxisInductanceUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblDAxisInductanceUnit.AutoSize = true;
            this.lblDAxisInductanceUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblDAxisInductanceUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblDAxisInductanceUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblDAxisInductanceUnit.Location = new System.Drawing.Point(437, 5);
            this.lblDAxisInductanceUnit.Name = "lblDAxisInductanceUnit";
            this.lblDAxisInductanceUnit.Size = new System.Drawing.Size(19, 19);
            this.lblDAxisInductanceUnit.TabIndex = 17;
            this.lblDAxisInductanceUnit.Text = "H";
            this.lblDAxisInductanceUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblQAxisInductance
            this.lblQAxisInductance.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblQAxisInductance.AutoSize = true;
            this.lblQAxisInductance.BackColor = System.Drawing.Color.Transparent;
            this.lblQAxisInductance.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblQAxisInductance.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblQAxisInductance.Location = new System.Drawing.Point(255, 34);
            this.lblQAxisInductance.Name = "lblQAxisInductance";
            this.lblQAxisInductance.Size = new System.Drawing.Size(107, 19);
            this.lblQAxisInductance.TabIndex = 18;
            this.lblQAxisInductance.Text = "q軸インダクタンス:";
            this.lblQAxisInductance.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblQAxisInductanceUnit
            this.lblQAxisInductanceUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblQAxisInductanceUnit.AutoSize = true;
            this.lblQAxisInductanceUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblQAxisInductanceUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblQAxisInductanceUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblQAxisInductanceUnit.Location = new System.Drawing.Point(437, 34);
            this.lblQAxisInductanceUnit.Name = "lblQAxisInductanceUnit";
            this.lblQAxisInductanceUnit.Size = new System.Drawing.Size(19, 19);
            this.lblQAxisInductanceUnit.TabIndex = 20;
            this.lblQAxisInductanceUnit.Text = "H";
            this.lblQAxisInductanceUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblPoleCount
            this.lblPoleCount.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblPoleCount.AutoSize = true;
            this.lblPoleCount.BackColor = System.Drawing.Color.Transparent;
            this.lblPoleCount.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPoleCount.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPoleCount.Location = new System.Drawing.Point(308, 92);
            this.lblPoleCount.Name = "lblPoleCount";
            this.lblPoleCount.Size = new System.Drawing.Size(54, 19);
            this.lblPoleCount.TabIndex = 21;
            this.lblPoleCount.Text = "磁極数:";
            this.lblPoleCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblPoleCountUnit
            this.lblPoleCountUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPoleCountUnit.AutoSize = true;
            this.lblPoleCountUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblPoleCountUnit.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            this.lblPoleCountUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPoleCountUnit.Location = new System.Drawing.Point(437, 94);
            this.lblPoleCountUnit.Name = "lblPoleCountUnit";
            this.lblPoleCountUnit.Size = new System.Drawing.Size(30, 15);
            this.lblPoleCountUnit.TabIndex = 23;
            this.lblPoleCountUnit.Text = "Pole";
            this.lblPoleCountUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblMaxCurrent
            this.lblMaxCurrent.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblMaxCurrent.AutoSize = true;
            this.lblMaxCurrent.BackColor = System.Drawing.Color.Transparent;
            this.lblMaxCurrent.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMaxCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMaxCurrent.Location = new System.Drawing.Point(280, 63);
            this.lblMaxCurrent.Name = "lblMaxCurrent";
            this.lblMaxCurrent.Size = new System.Drawing.Size(82, 19);
            this.lblMaxCurrent.TabIndex = 24;
            this.lblMaxCurrent.Text = "最大電流値:";
            this.lblMaxCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblRatedCurrent
            this.lblRatedCurrent.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblRatedCurrent.AutoSize = true;
            this.lblRatedCurrent.BackColor = System.Drawing.Color.Transparent;
            this.lblRatedCurrent.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblRatedCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblRatedCurrent.Location = new System.Drawing.Point(39, 63);
            this.lblRatedCurrent.Name = "lblRatedCurrent";
            this.lblRatedCurrent.Size = new System.Drawing.Size(82, 19);
            this.lblRatedCurrent.TabIndex = 6;
            this.lblRatedCurrent.Text = "定格電流値:";
            this.lblRatedCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblMaxCurrentUnit
            this.lblMaxCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMaxCurrentUnit.AutoSize = true;
            this.lblMaxCurrentUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblMaxCurrentUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMaxCurrentUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMaxCurrentUnit.Location = new System.Drawing.Point(437, 63);
            this.lblMaxCurrentUnit.Name = "lblMaxCurrentUnit";
            this.lblMaxCurrentUnit.Size = new System.Drawing.Size(18, 19);
            this.lblMaxCurrentUnit.TabIndex = 26;
            this.lblMaxCurrentUnit.Text = "A";
            this.lblMaxCurrentUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // tabGain
            this.tabGain.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tabGain.Controls.Add(this.layoutGain);
            this.tabGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tabGain.Location = new System.Drawing.Point(4, 26);
            this.tabGain.Name = "tabGain";
            this.tabGain.Size = new System.Drawing.Size(486, 166);
            this.tabGain.TabIndex = 1;
            this.tabGain.Text = TalteVik.WinUI.Language.UiText.ModelView_Tab_Gain;

            // layoutGain
            this.layoutGain.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutGain.ColumnCount = 8;
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.layoutGain.Controls.Add(this.lblPositionLoopBandwidthUnit, 6, 2);
            this.layoutGain.Controls.Add(this.lblPositionLoopBandwidth, 4, 2);
            this.layoutGain.Controls.Add(this.lblVelocityLoopBandwidthUnit, 6, 1);
            this.layoutGain.Controls.Add(this.lblVelocityLoopBandwidth, 4, 1);
            this.layoutGain.Controls.Add(this.lblCurrentLoopBandwidthUnit, 6, 0);
            this.layoutGain.Controls.Add(this.txtPositionLoopBandwidth, 5, 2);
            this.layoutGain.Controls.Add(this.txtVelocityLoopBandwidth, 5, 1);
            this.layoutGain.Controls.Add(this.txtCurrentLoopBandwidth, 5, 0);
            this.layoutGain.Controls.Add(this.txtPositionProportionalGain, 1, 4);
            this.layoutGain.Controls.Add(this.txtVelocityIntegralGain, 1, 3);
            this.layoutGain.Controls.Add(this.txtVelocityProportionalGain, 1, 2);
            this.layoutGain.Controls.Add(this.txtCurrentIntegralGain, 1, 1);
            this.layoutGain.Controls.Add(this.lblCurrentProportionalGainUnit, 2, 0);
            this.layoutGain.Controls.Add(this.chkCurrentProportionalGain, 0, 0);
            this.layoutGain.Controls.Add(this.txtCurrentProportionalGain, 1, 0);
            this.layoutGain.Controls.Add(this.chkCurrentIntegralGain, 0, 1);
            this.layoutGain.Controls.Add(this.chkVelocityProportionalGain, 0, 2);
            this.layoutGain.Controls.Add(this.lblVelocityProportionalGainUnit, 2, 2);
            this.layoutGain.Controls.Add(this.lblCurrentIntegralGainUnit, 2, 1);
            this.layoutGain.Controls.Add(this.chkVelocityIntegralGain, 0, 3);
            this.layoutGain.Controls.Add(this.lblCurrentLoopBandwidth, 4, 0);
            this.layoutGain.Controls.Add(this.lblInertiaRatio, 4, 3);
            this.layoutGain.Controls.Add(this.txtInertiaRatio, 5, 3);
            this.layoutGain.Controls.Add(this.chkPositionProportionalGain, 0, 4);
            this.layoutGain.Controls.Add(this.lblVelocityIntegralGainUnit, 2, 3);
            this.layoutGain.Controls.Add(this.lblPositionProportionalGainUnit, 2, 4);
            this.layoutGain.Controls.Add(this.lblInertiaRatioUnit, 6, 3);
            this.layoutGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutGain.Location = new System.Drawing.Point(0, 0);
            this.layoutGain.Margin = new System.Windows.Forms.Padding(0);
            this.layoutGain.Name = "layoutGain";
            this.layoutGain.RowCount = 6;
            this.layoutGain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutGain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutGain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutGain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutGain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutGain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10.1795F));
            this.layoutGain.Size = new System.Drawing.Size(486, 166);
            this.layoutGain.TabIndex = 0;

            // lblPositionLoopBandwidthUnit
            this.lblPositionLoopBandwidthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPositionLoopBandwidthUnit.AutoSize = true;
            this.lblPositionLoopBandwidthUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblPositionLoopBandwidthUnit, 2);
            this.lblPositionLoopBandwidthUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPositionLoopBandwidthUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPositionLoopBandwidthUnit.Location = new System.Drawing.Point(457, 63);
            this.lblPositionLoopBandwidthUnit.Margin = new System.Windows.Forms.Padding(0);
            this.lblPositionLoopBandwidthUnit.Name = "lblPositionLoopBandwidthUnit";
            this.lblPositionLoopBandwidthUnit.Size = new System.Drawing.Size(25, 19);
            this.lblPositionLoopBandwidthUnit.TabIndex = 25;
            this.lblPositionLoopBandwidthUnit.Text = "Hz";
            this.lblPositionLoopBandwidthUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblPositionLoopBandwidth
            this.lblPositionLoopBandwidth.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblPositionLoopBandwidth.AutoSize = true;
            this.lblPositionLoopBandwidth.BackColor = System.Drawing.Color.Transparent;
            this.lblPositionLoopBandwidth.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblPositionLoopBandwidth.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPositionLoopBandwidth.Location = new System.Drawing.Point(306, 63);
            this.lblPositionLoopBandwidth.Name = "lblPositionLoopBandwidth";
            this.lblPositionLoopBandwidth.Size = new System.Drawing.Size(93, 19);
            this.lblPositionLoopBandwidth.TabIndex = 24;
            this.lblPositionLoopBandwidth.Text = "位置制御帯域";

            // lblVelocityLoopBandwidthUnit
            this.lblVelocityLoopBandwidthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblVelocityLoopBandwidthUnit.AutoSize = true;
            this.lblVelocityLoopBandwidthUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblVelocityLoopBandwidthUnit, 2);
            this.lblVelocityLoopBandwidthUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblVelocityLoopBandwidthUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblVelocityLoopBandwidthUnit.Location = new System.Drawing.Point(457, 34);
            this.lblVelocityLoopBandwidthUnit.Margin = new System.Windows.Forms.Padding(0);
            this.lblVelocityLoopBandwidthUnit.Name = "lblVelocityLoopBandwidthUnit";
            this.lblVelocityLoopBandwidthUnit.Size = new System.Drawing.Size(25, 19);
            this.lblVelocityLoopBandwidthUnit.TabIndex = 23;
            this.lblVelocityLoopBandwidthUnit.Text = "Hz";
            this.lblVelocityLoopBandwidthUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblVelocityLoopBandwidth
            this.lblVelocityLoopBandwidth.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblVelocityLoopBandwidth.AutoSize = true;
            this.lblVelocityLoopBandwidth.BackColor = System.Drawing.Color.Transparent;
            this.lblVelocityLoopBandwidth.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblVelocityLoopBandwidth.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblVelocityLoopBandwidth.Location = new System.Drawing.Point(306, 34);
            this.lblVelocityLoopBandwidth.Name = "lblVelocityLoopBandwidth";
            this.lblVelocityLoopBandwidth.Size = new System.Drawing.Size(93, 19);
            this.lblVelocityLoopBandwidth.TabIndex = 22;
            this.lblVelocityLoopBandwidth.Text = "速度制御帯域";

            // lblCurrentLoopBandwidthUnit
            this.lblCurrentLoopBandwidthUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentLoopBandwidthUnit.AutoSize = true;
            this.lblCurrentLoopBandwidthUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblCurrentLoopBandwidthUnit, 2);
            this.lblCurrentLoopBandwidthUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCurrentLoopBandwidthUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCurrentLoopBandwidthUnit.Location = new System.Drawing.Point(457, 5);
            this.lblCurrentLoopBandwidthUnit.Margin = new System.Windows.Forms.Padding(0);
            this.lblCurrentLoopBandwidthUnit.Name = "lblCurrentLoopBandwidthUnit";
            this.lblCurrentLoopBandwidthUnit.Size = new System.Drawing.Size(25, 19);
            this.lblCurrentLoopBandwidthUnit.TabIndex = 21;
            this.lblCurrentLoopBandwidthUnit.Text = "Hz";
            this.lblCurrentLoopBandwidthUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // txtPositionLoopBandwidth
            this.txtPositionLoopBandwidth.BackColor = System.Drawing.Color.White;
            this.txtPositionLoopBandwidth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPositionLoopBandwidth.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtPositionLoopBandwidth.Location = new System.Drawing.Point(405, 61);
            this.txtPositionLoopBandwidth.Name = "txtPositionLoopBandwidth";
            this.txtPositionLoopBandwidth.Size = new System.Drawing.Size(49, 25);
            this.txtPositionLoopBandwidth.TabIndex = 11;

            // txtVelocityLoopBandwidth
            this.txtVelocityLoopBandwidth.BackColor = System.Drawing.Color.White;
            this.txtVelocityLoopBandwidth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtVelocityLoopBandwidth.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtVelocityLoopBandwidth.Location = new System.Drawing.Point(405, 32);
            this.txtVelocityLoopBandwidth.Name = "txtVelocityLoopBandwidth";
            this.txtVelocityLoopBandwidth.Size = new System.Drawing.Size(49, 25);
            this.txtVelocityLoopBandwidth.TabIndex = 10;

            // txtCurrentLoopBandwidth
            this.txtCurrentLoopBandwidth.BackColor = System.Drawing.Color.White;
            this.txtCurrentLoopBandwidth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtCurrentLoopBandwidth.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtCurrentLoopBandwidth.Location = new System.Drawing.Point(405, 3);
            this.txtCurrentLoopBandwidth.Name = "txtCurrentLoopBandwidth";
            this.txtCurrentLoopBandwidth.Size = new System.Drawing.Size(49, 25);
            this.txtCurrentLoopBandwidth.TabIndex = 9;

            // txtPositionProportionalGain
            this.txtPositionProportionalGain.BackColor = System.Drawing.Color.White;
            this.txtPositionProportionalGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPositionProportionalGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtPositionProportionalGain.Location = new System.Drawing.Point(130, 119);
            this.txtPositionProportionalGain.Name = "txtPositionProportionalGain";
            this.txtPositionProportionalGain.Size = new System.Drawing.Size(54, 25);
            this.txtPositionProportionalGain.TabIndex = 8;

            // txtVelocityIntegralGain
            this.txtVelocityIntegralGain.BackColor = System.Drawing.Color.White;
            this.txtVelocityIntegralGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtVelocityIntegralGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtVelocityIntegralGain.Location = new System.Drawing.Point(130, 90);
            this.txtVelocityIntegralGain.Name = "txtVelocityIntegralGain";
            this.txtVelocityIntegralGain.Size = new System.Drawing.Size(54, 25);
            this.txtVelocityIntegralGain.TabIndex = 7;

            // txtVelocityProportionalGain
            this.txtVelocityProportionalGain.BackColor = System.Drawing.Color.White;
            this.txtVelocityProportionalGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtVelocityProportionalGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtVelocityProportionalGain.Location = new System.Drawing.Point(130, 61);
            this.txtVelocityProportionalGain.Name = "txtVelocityProportionalGain";
            this.txtVelocityProportionalGain.Size = new System.Drawing.Size(54, 25);
            this.txtVelocityProportionalGain.TabIndex = 6;

            // txtCurrentIntegralGain
            this.txtCurrentIntegralGain.BackColor = System.Drawing.Color.White;
            this.txtCurrentIntegralGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtCurrentIntegralGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtCurrentIntegralGain.Location = new System.Drawing.Point(130, 32);
            this.txtCurrentIntegralGain.Name = "txtCurrentIntegralGain";
            this.txtCurrentIntegralGain.Size = new System.Drawing.Size(54, 25);
            this.txtCurrentIntegralGain.TabIndex = 5;

            // lblCurrentProportionalGainUnit
            this.lblCurrentProportionalGainUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentProportionalGainUnit.AutoSize = true;
            this.lblCurrentProportionalGainUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblCurrentProportionalGainUnit, 2);
            this.lblCurrentProportionalGainUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCurrentProportionalGainUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCurrentProportionalGainUnit.Location = new System.Drawing.Point(190, 5);
            this.lblCurrentProportionalGainUnit.Name = "lblCurrentProportionalGainUnit";
            this.lblCurrentProportionalGainUnit.Size = new System.Drawing.Size(53, 19);
            this.lblCurrentProportionalGainUnit.TabIndex = 3;
            this.lblCurrentProportionalGainUnit.Text = "mV/A·s";
            this.lblCurrentProportionalGainUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // chkCurrentProportionalGain
            this.chkCurrentProportionalGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkCurrentProportionalGain.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkCurrentProportionalGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkCurrentProportionalGain.Location = new System.Drawing.Point(3, 3);
            this.chkCurrentProportionalGain.Name = "chkCurrentProportionalGain";
            this.chkCurrentProportionalGain.Size = new System.Drawing.Size(121, 23);
            this.chkCurrentProportionalGain.TabIndex = 1;
            this.chkCurrentProportionalGain.Tag = "";
            this.chkCurrentProportionalGain.Text = TalteVik.WinUI.Language.UiText.ModelView_Gain_CurrentP;
            this.chkCurrentProportionalGain.UseVisualStyleBackColor = true;

            // txtCurrentProportionalGain
            this.txtCurrentProportionalGain.BackColor = System.Drawing.Color.White;
            this.txtCurrentProportionalGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtCurrentProportionalGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtCurrentProportionalGain.Location = new System.Drawing.Point(130, 3);
            this.txtCurrentProportionalGain.Name = "txtCurrentProportionalGain";
            this.txtCurrentProportionalGain.Size = new System.Drawing.Size(54, 25);
            this.txtCurrentProportionalGain.TabIndex = 2;

            // chkCurrentIntegralGain
            this.chkCurrentIntegralGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkCurrentIntegralGain.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkCurrentIntegralGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkCurrentIntegralGain.Location = new System.Drawing.Point(3, 32);
            this.chkCurrentIntegralGain.Name = "chkCurrentIntegralGain";
            this.chkCurrentIntegralGain.Size = new System.Drawing.Size(121, 23);
            this.chkCurrentIntegralGain.TabIndex = 4;
            this.chkCurrentIntegralGain.Tag = "";
            this.chkCurrentIntegralGain.Text = TalteVik.WinUI.Language.UiText.ModelView_Gain_CurrentI;
            this.chkCurrentIntegralGain.UseVisualStyleBackColor = true;

            // chkVelocityProportionalGain
            this.chkVelocityProportionalGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkVelocityProportionalGain.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkVelocityProportionalGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkVelocityProportionalGain.Location = new System.Drawing.Point(3, 61);
            this.chkVelocityProportionalGain.Name = "chkVelocityProportionalGain";
            this.chkVelocityProportionalGain.Size = new System.Drawing.Size(121, 23);
            this.chkVelocityProportionalGain.TabIndex = 14;
            this.chkVelocityProportionalGain.Tag = "";
            this.chkVelocityProportionalGain.Text = TalteVik.WinUI.Language.UiText.ModelView_Gain_VelocityP;
            this.chkVelocityProportionalGain.UseVisualStyleBackColor = true;

            // lblVelocityProportionalGainUnit
            this.lblVelocityProportionalGainUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblVelocityProportionalGainUnit.AutoSize = true;
            this.lblVelocityProportionalGainUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblVelocityProportionalGainUnit, 2);
            this.lblVelocityProportionalGainUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblVelocityProportionalGainUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblVelocityProportionalGainUnit.Location = new System.Drawing.Point(190, 63);
            this.lblVelocityProportionalGainUnit.Name = "lblVelocityProportionalGainUnit";
            this.lblVelocityProportionalGainUnit.Size = new System.Drawing.Size(74, 19);
            this.lblVelocityProportionalGainUnit.TabIndex = 13;
            this.lblVelocityProportionalGainUnit.Text = "mA/(rad/s)";
            this.lblVelocityProportionalGainUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblCurrentIntegralGainUnit
            this.lblCurrentIntegralGainUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentIntegralGainUnit.AutoSize = true;
            this.lblCurrentIntegralGainUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblCurrentIntegralGainUnit, 2);
            this.lblCurrentIntegralGainUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCurrentIntegralGainUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCurrentIntegralGainUnit.Location = new System.Drawing.Point(190, 34);
            this.lblCurrentIntegralGainUnit.Name = "lblCurrentIntegralGainUnit";
            this.lblCurrentIntegralGainUnit.Size = new System.Drawing.Size(53, 19);
            this.lblCurrentIntegralGainUnit.TabIndex = 15;
            this.lblCurrentIntegralGainUnit.Text = "mV/A·s";
            this.lblCurrentIntegralGainUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // chkVelocityIntegralGain
            this.chkVelocityIntegralGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkVelocityIntegralGain.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkVelocityIntegralGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkVelocityIntegralGain.Location = new System.Drawing.Point(3, 90);
            this.chkVelocityIntegralGain.Name = "chkVelocityIntegralGain";
            this.chkVelocityIntegralGain.Size = new System.Drawing.Size(121, 23);
            this.chkVelocityIntegralGain.TabIndex = 16;
            this.chkVelocityIntegralGain.Tag = "";
            this.chkVelocityIntegralGain.Text = TalteVik.WinUI.Language.UiText.ModelView_Gain_VelocityI;
            this.chkVelocityIntegralGain.UseVisualStyleBackColor = true;

            // lblCurrentLoopBandwidth
            this.lblCurrentLoopBandwidth.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblCurrentLoopBandwidth.AutoSize = true;
            this.lblCurrentLoopBandwidth.BackColor = System.Drawing.Color.Transparent;
            this.lblCurrentLoopBandwidth.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCurrentLoopBandwidth.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCurrentLoopBandwidth.Location = new System.Drawing.Point(306, 5);
            this.lblCurrentLoopBandwidth.Name = "lblCurrentLoopBandwidth";
            this.lblCurrentLoopBandwidth.Size = new System.Drawing.Size(93, 19);
            this.lblCurrentLoopBandwidth.TabIndex = 20;
            this.lblCurrentLoopBandwidth.Text = "電流制御帯域";

            // lblInertiaRatio
            this.lblInertiaRatio.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblInertiaRatio.AutoSize = true;
            this.lblInertiaRatio.BackColor = System.Drawing.Color.Transparent;
            this.lblInertiaRatio.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblInertiaRatio.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblInertiaRatio.Location = new System.Drawing.Point(325, 92);
            this.lblInertiaRatio.Name = "lblInertiaRatio";
            this.lblInertiaRatio.Size = new System.Drawing.Size(74, 19);
            this.lblInertiaRatio.TabIndex = 26;
            this.lblInertiaRatio.Text = "イナーシャ比";

            // txtInertiaRatio
            this.txtInertiaRatio.BackColor = System.Drawing.Color.White;
            this.txtInertiaRatio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtInertiaRatio.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtInertiaRatio.Location = new System.Drawing.Point(405, 90);
            this.txtInertiaRatio.Name = "txtInertiaRatio";
            this.txtInertiaRatio.Size = new System.Drawing.Size(49, 25);
            this.txtInertiaRatio.TabIndex = 12;

            // chkPositionProportionalGain
            this.chkPositionProportionalGain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkPositionProportionalGain.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chkPositionProportionalGain.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.chkPositionProportionalGain.Location = new System.Drawing.Point(3, 119);
            this.chkPositionProportionalGain.Name = "chkPositionProportionalGain";
            this.chkPositionProportionalGain.Size = new System.Drawing.Size(121, 23);
            this.chkPositionProportionalGain.TabIndex = 18;
            this.chkPositionProportionalGain.Tag = "";
            this.chkPositionProportionalGain.Text = TalteVik.WinUI.Language.UiText.ModelView_Gain_PositionP;
            this.chkPositionProportionalGain.UseVisualStyleBackColor = true;

            // lblVelocityIntegralGainUnit
            this.lblVelocityIntegralGainUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblVelocityIntegralGainUnit.AutoSize = true;
            this.lblVelocityIntegralGainUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblVelocityIntegralGainUnit, 2);
            this.lblVelocityIntegralGainUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblVelocityIntegralGainUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblVelocityIntegralGainUnit.Location = new System.Drawing.Point(190, 92);
            this.lblVelocityIntegralGainUnit.Name = "lblVelocityIntegralGainUnit";
            this.lblVelocityIntegralGainUnit.Size = new System.Drawing.Size(83, 19);
            this.lblVelocityIntegralGainUnit.TabIndex = 17;
            this.lblVelocityIntegralGainUnit.Text = "mA/(rad/s)·s";
            this.lblVelocityIntegralGainUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblPositionProportionalGainUnit
            this.lblPositionProportionalGainUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPositionProportionalGainUnit.AutoSize = true;
            this.lblPositionProportionalGainUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblPositionProportionalGainUnit, 3);
            this.lblPositionProportionalGainUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F);
            this.lblPositionProportionalGainUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblPositionProportionalGainUnit.Location = new System.Drawing.Point(190, 121);
            this.lblPositionProportionalGainUnit.Name = "lblPositionProportionalGainUnit";
            this.lblPositionProportionalGainUnit.Size = new System.Drawing.Size(118, 19);
            this.lblPositionProportionalGainUnit.TabIndex = 19;
            this.lblPositionProportionalGainUnit.Text = "×0.001(rad/s)/rad";
            this.lblPositionProportionalGainUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // lblInertiaRatioUnit
            this.lblInertiaRatioUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblInertiaRatioUnit.AutoSize = true;
            this.lblInertiaRatioUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutGain.SetColumnSpan(this.lblInertiaRatioUnit, 2);
            this.lblInertiaRatioUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblInertiaRatioUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblInertiaRatioUnit.Location = new System.Drawing.Point(460, 92);
            this.lblInertiaRatioUnit.Name = "lblInertiaRatioUnit";
            this.lblInertiaRatioUnit.Size = new System.Drawing.Size(23, 19);
            this.lblInertiaRatioUnit.TabIndex = 27;
            this.lblInertiaRatioUnit.Text = "倍";
            this.lblInertiaRatioUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // tabLimits
            this.tabLimits.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tabLimits.Controls.Add(this.layoutLimits);
            this.tabLimits.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tabLimits.Location = new System.Drawing.Point(4, 26);
            this.tabLimits.Name = "tabLimits";
            this.tabLimits.Size = new System.Drawing.Size(486, 166);
            this.tabLimits.TabIndex = 2;
            this.tabLimits.Text = TalteVik.WinUI.Language.UiText.ModelView_Tab_Limits;

            // layoutLimits
            this.layoutLimits.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutLimits.ColumnCount = 4;
            this.layoutLimits.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 41.1523F));
            this.layoutLimits.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.4609F));
            this.layoutLimits.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 8.2305F));
            this.layoutLimits.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 34.1563F));
            this.layoutLimits.Controls.Add(this.lblSpeedLimitUnit, 2, 3);
            this.layoutLimits.Controls.Add(this.lblCurrentLimitUnit, 2, 2);
            this.layoutLimits.Controls.Add(this.lblCriticalSpeedUnit, 2, 1);
            this.layoutLimits.Controls.Add(this.txtSpeedLimit, 1, 3);
            this.layoutLimits.Controls.Add(this.txtCurrentLimit, 1, 2);
            this.layoutLimits.Controls.Add(this.txtCriticalSpeed, 1, 1);
            this.layoutLimits.Controls.Add(this.lblMaximumOperatingSpeedUnit, 2, 0);
            this.layoutLimits.Controls.Add(this.txtMaximumOperatingSpeed, 1, 0);
            this.layoutLimits.Controls.Add(this.lblMaximumOperatingSpeed, 0, 0);
            this.layoutLimits.Controls.Add(this.lblCriticalSpeed, 0, 1);
            this.layoutLimits.Controls.Add(this.lblCurrentLimit, 0, 2);
            this.layoutLimits.Controls.Add(this.lblSpeedLimit, 0, 3);
            this.layoutLimits.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutLimits.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutLimits.Location = new System.Drawing.Point(0, 0);
            this.layoutLimits.Name = "layoutLimits";
            this.layoutLimits.RowCount = 5;
            this.layoutLimits.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutLimits.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutLimits.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutLimits.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutLimits.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 28.1436F));
            this.layoutLimits.Size = new System.Drawing.Size(486, 166);
            this.layoutLimits.TabIndex = 0;

            // lblSpeedLimitUnit
            this.lblSpeedLimitUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblSpeedLimitUnit.AutoSize = true;
            this.lblSpeedLimitUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutLimits.SetColumnSpan(this.lblSpeedLimitUnit, 2);
            this.lblSpeedLimitUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblSpeedLimitUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblSpeedLimitUnit.Location = new System.Drawing.Point(282, 92);
            this.lblSpeedLimitUnit.Name = "lblSpeedLimitUnit";
            this.lblSpeedLimitUnit.Size = new System.Drawing.Size(34, 19);
            this.lblSpeedLimitUnit.TabIndex = 20;
            this.lblSpeedLimitUnit.Text = "rpm";
            this.lblSpeedLimitUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblCurrentLimitUnit
            this.lblCurrentLimitUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentLimitUnit.AutoSize = true;
            this.lblCurrentLimitUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutLimits.SetColumnSpan(this.lblCurrentLimitUnit, 2);
            this.lblCurrentLimitUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCurrentLimitUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCurrentLimitUnit.Location = new System.Drawing.Point(282, 63);
            this.lblCurrentLimitUnit.Name = "lblCurrentLimitUnit";
            this.lblCurrentLimitUnit.Size = new System.Drawing.Size(18, 19);
            this.lblCurrentLimitUnit.TabIndex = 19;
            this.lblCurrentLimitUnit.Text = "A";
            this.lblCurrentLimitUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblCriticalSpeedUnit
            this.lblCriticalSpeedUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCriticalSpeedUnit.AutoSize = true;
            this.lblCriticalSpeedUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutLimits.SetColumnSpan(this.lblCriticalSpeedUnit, 2);
            this.lblCriticalSpeedUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCriticalSpeedUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCriticalSpeedUnit.Location = new System.Drawing.Point(282, 34);
            this.lblCriticalSpeedUnit.Name = "lblCriticalSpeedUnit";
            this.lblCriticalSpeedUnit.Size = new System.Drawing.Size(34, 19);
            this.lblCriticalSpeedUnit.TabIndex = 18;
            this.lblCriticalSpeedUnit.Text = "rpm";
            this.lblCriticalSpeedUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // txtSpeedLimit
            this.txtSpeedLimit.BackColor = System.Drawing.Color.White;
            this.txtSpeedLimit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSpeedLimit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtSpeedLimit.Location = new System.Drawing.Point(203, 90);
            this.txtSpeedLimit.Name = "txtSpeedLimit";
            this.txtSpeedLimit.Size = new System.Drawing.Size(73, 25);
            this.txtSpeedLimit.TabIndex = 14;

            // txtCurrentLimit
            this.txtCurrentLimit.BackColor = System.Drawing.Color.White;
            this.txtCurrentLimit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtCurrentLimit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtCurrentLimit.Location = new System.Drawing.Point(203, 61);
            this.txtCurrentLimit.Name = "txtCurrentLimit";
            this.txtCurrentLimit.Size = new System.Drawing.Size(73, 25);
            this.txtCurrentLimit.TabIndex = 13;

            // txtCriticalSpeed
            this.txtCriticalSpeed.BackColor = System.Drawing.Color.White;
            this.txtCriticalSpeed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtCriticalSpeed.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtCriticalSpeed.Location = new System.Drawing.Point(203, 32);
            this.txtCriticalSpeed.Name = "txtCriticalSpeed";
            this.txtCriticalSpeed.Size = new System.Drawing.Size(73, 25);
            this.txtCriticalSpeed.TabIndex = 12;

            // lblMaximumOperatingSpeedUnit
            this.lblMaximumOperatingSpeedUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMaximumOperatingSpeedUnit.AutoSize = true;
            this.lblMaximumOperatingSpeedUnit.BackColor = System.Drawing.Color.Transparent;
            this.layoutLimits.SetColumnSpan(this.lblMaximumOperatingSpeedUnit, 2);
            this.lblMaximumOperatingSpeedUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMaximumOperatingSpeedUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMaximumOperatingSpeedUnit.Location = new System.Drawing.Point(282, 5);
            this.lblMaximumOperatingSpeedUnit.Name = "lblMaximumOperatingSpeedUnit";
            this.lblMaximumOperatingSpeedUnit.Size = new System.Drawing.Size(34, 19);
            this.lblMaximumOperatingSpeedUnit.TabIndex = 11;
            this.lblMaximumOperatingSpeedUnit.Text = "rpm";
            this.lblMaximumOperatingSpeedUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // txtMaximumOperatingSpeed
            this.txtMaximumOperatingSpeed.BackColor = System.Drawing.Color.White;
            this.txtMaximumOperatingSpeed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtMaximumOperatingSpeed.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtMaximumOperatingSpeed.Location = new System.Drawing.Point(203, 3);
            this.txtMaximumOperatingSpeed.Name = "txtMaximumOperatingSpeed";
            this.txtMaximumOperatingSpeed.Size = new System.Drawing.Size(73, 25);
            this.txtMaximumOperatingSpeed.TabIndex = 10;

            // lblMaximumOperatingSpeed
            this.lblMaximumOperatingSpeed.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblMaximumOperatingSpeed.AutoSize = true;
            this.lblMaximumOperatingSpeed.BackColor = System.Drawing.Color.Transparent;
            this.lblMaximumOperatingSpeed.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMaximumOperatingSpeed.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblMaximumOperatingSpeed.Location = new System.Drawing.Point(101, 5);
            this.lblMaximumOperatingSpeed.Name = "lblMaximumOperatingSpeed";
            this.lblMaximumOperatingSpeed.Size = new System.Drawing.Size(96, 19);
            this.lblMaximumOperatingSpeed.TabIndex = 1;
            this.lblMaximumOperatingSpeed.Text = "動作最高速度:";
            this.lblMaximumOperatingSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblCriticalSpeed
            this.lblCriticalSpeed.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblCriticalSpeed.AutoSize = true;
            this.lblCriticalSpeed.BackColor = System.Drawing.Color.Transparent;
            this.lblCriticalSpeed.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCriticalSpeed.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCriticalSpeed.Location = new System.Drawing.Point(129, 34);
            this.lblCriticalSpeed.Name = "lblCriticalSpeed";
            this.lblCriticalSpeed.Size = new System.Drawing.Size(68, 19);
            this.lblCriticalSpeed.TabIndex = 16;
            this.lblCriticalSpeed.Text = "危険速度:";
            this.lblCriticalSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblCurrentLimit
            this.lblCurrentLimit.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblCurrentLimit.AutoSize = true;
            this.lblCurrentLimit.BackColor = System.Drawing.Color.Transparent;
            this.lblCurrentLimit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblCurrentLimit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblCurrentLimit.Location = new System.Drawing.Point(119, 63);
            this.lblCurrentLimit.Name = "lblCurrentLimit";
            this.lblCurrentLimit.Size = new System.Drawing.Size(78, 19);
            this.lblCurrentLimit.TabIndex = 15;
            this.lblCurrentLimit.Text = "電流リミット:";
            this.lblCurrentLimit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblSpeedLimit
            this.lblSpeedLimit.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblSpeedLimit.AutoSize = true;
            this.lblSpeedLimit.BackColor = System.Drawing.Color.Transparent;
            this.lblSpeedLimit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblSpeedLimit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblSpeedLimit.Location = new System.Drawing.Point(119, 92);
            this.lblSpeedLimit.Name = "lblSpeedLimit";
            this.lblSpeedLimit.Size = new System.Drawing.Size(78, 19);
            this.lblSpeedLimit.TabIndex = 17;
            this.lblSpeedLimit.Text = "速度リミット:";
            this.lblSpeedLimit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // tabThermal
            this.tabThermal.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.tabThermal.Controls.Add(this.layoutThermal);
            this.tabThermal.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.tabThermal.Location = new System.Drawing.Point(4, 26);
            this.tabThermal.Name = "tabThermal";
            this.tabThermal.Size = new System.Drawing.Size(486, 166);
            this.tabThermal.TabIndex = 3;
            this.tabThermal.Text = TalteVik.WinUI.Language.UiText.ModelView_Tab_Thermal;

            // layoutThermal
            this.layoutThermal.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.layoutThermal.ColumnCount = 7;
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.0988F));
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.4609F));
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 8.2305F));
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.4609F));
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.4609F));
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10.2880F));
            this.layoutThermal.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0.0000F));
            this.layoutThermal.Controls.Add(this.lblOverloadDetectionTimeUnit, 5, 0);
            this.layoutThermal.Controls.Add(this.txtOverloadDetectionTime, 4, 0);
            this.layoutThermal.Controls.Add(this.txtInstantaneousPeakCurrent, 1, 3);
            this.layoutThermal.Controls.Add(this.txtThreeSecondRatingCurrent, 1, 2);
            this.layoutThermal.Controls.Add(this.txtTenSecondRatingCurrent, 1, 1);
            this.layoutThermal.Controls.Add(this.txtContinuousRatingCurrent, 1, 0);
            this.layoutThermal.Controls.Add(this.lblContinuousRatingCurrent, 0, 0);
            this.layoutThermal.Controls.Add(this.lblTenSecondRatingCurrent, 0, 1);
            this.layoutThermal.Controls.Add(this.lblThreeSecondRatingCurrent, 0, 2);
            this.layoutThermal.Controls.Add(this.lblInstantaneousPeakCurrent, 0, 3);
            this.layoutThermal.Controls.Add(this.lblTenSecondRatingCurrentUnit, 2, 1);
            this.layoutThermal.Controls.Add(this.lblThreeSecondRatingCurrentUnit, 2, 2);
            this.layoutThermal.Controls.Add(this.lblInstantaneousPeakCurrentUnit, 2, 3);
            this.layoutThermal.Controls.Add(this.lblContinuousRatingCurrentUnit, 2, 0);
            this.layoutThermal.Controls.Add(this.lblOverloadDetectionTime, 3, 0);
            this.layoutThermal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutThermal.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.layoutThermal.Location = new System.Drawing.Point(0, 0);
            this.layoutThermal.Name = "layoutThermal";
            this.layoutThermal.RowCount = 5;
            this.layoutThermal.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutThermal.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutThermal.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutThermal.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.9641F));
            this.layoutThermal.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 28.1436F));
            this.layoutThermal.Size = new System.Drawing.Size(486, 166);
            this.layoutThermal.TabIndex = 1;

            // lblOverloadDetectionTimeUnit
            this.lblOverloadDetectionTimeUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblOverloadDetectionTimeUnit.AutoSize = true;
            this.lblOverloadDetectionTimeUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblOverloadDetectionTimeUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblOverloadDetectionTimeUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblOverloadDetectionTimeUnit.Location = new System.Drawing.Point(436, 5);
            this.lblOverloadDetectionTimeUnit.Name = "lblOverloadDetectionTimeUnit";
            this.lblOverloadDetectionTimeUnit.Size = new System.Drawing.Size(36, 19);
            this.lblOverloadDetectionTimeUnit.TabIndex = 23;
            this.lblOverloadDetectionTimeUnit.Text = "sec )";
            this.lblOverloadDetectionTimeUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // txtOverloadDetectionTime
            this.txtOverloadDetectionTime.BackColor = System.Drawing.Color.White;
            this.txtOverloadDetectionTime.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtOverloadDetectionTime.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtOverloadDetectionTime.Location = new System.Drawing.Point(357, 3);
            this.txtOverloadDetectionTime.Name = "txtOverloadDetectionTime";
            this.txtOverloadDetectionTime.Size = new System.Drawing.Size(73, 25);
            this.txtOverloadDetectionTime.TabIndex = 22;

            // txtInstantaneousPeakCurrent
            this.txtInstantaneousPeakCurrent.BackColor = System.Drawing.Color.White;
            this.txtInstantaneousPeakCurrent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtInstantaneousPeakCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtInstantaneousPeakCurrent.Location = new System.Drawing.Point(159, 90);
            this.txtInstantaneousPeakCurrent.Name = "txtInstantaneousPeakCurrent";
            this.txtInstantaneousPeakCurrent.Size = new System.Drawing.Size(73, 25);
            this.txtInstantaneousPeakCurrent.TabIndex = 14;

            // txtThreeSecondRatingCurrent
            this.txtThreeSecondRatingCurrent.BackColor = System.Drawing.Color.White;
            this.txtThreeSecondRatingCurrent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtThreeSecondRatingCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtThreeSecondRatingCurrent.Location = new System.Drawing.Point(159, 61);
            this.txtThreeSecondRatingCurrent.Name = "txtThreeSecondRatingCurrent";
            this.txtThreeSecondRatingCurrent.Size = new System.Drawing.Size(73, 25);
            this.txtThreeSecondRatingCurrent.TabIndex = 13;

            // txtTenSecondRatingCurrent
            this.txtTenSecondRatingCurrent.BackColor = System.Drawing.Color.White;
            this.txtTenSecondRatingCurrent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTenSecondRatingCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtTenSecondRatingCurrent.Location = new System.Drawing.Point(159, 32);
            this.txtTenSecondRatingCurrent.Name = "txtTenSecondRatingCurrent";
            this.txtTenSecondRatingCurrent.Size = new System.Drawing.Size(73, 25);
            this.txtTenSecondRatingCurrent.TabIndex = 12;

            // txtContinuousRatingCurrent
            this.txtContinuousRatingCurrent.BackColor = System.Drawing.Color.White;
            this.txtContinuousRatingCurrent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtContinuousRatingCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.txtContinuousRatingCurrent.Location = new System.Drawing.Point(159, 3);
            this.txtContinuousRatingCurrent.Name = "txtContinuousRatingCurrent";
            this.txtContinuousRatingCurrent.Size = new System.Drawing.Size(73, 25);
            this.txtContinuousRatingCurrent.TabIndex = 10;

            // lblContinuousRatingCurrent
            this.lblContinuousRatingCurrent.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblContinuousRatingCurrent.AutoSize = true;
            this.lblContinuousRatingCurrent.BackColor = System.Drawing.Color.Transparent;
            this.lblContinuousRatingCurrent.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblContinuousRatingCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblContinuousRatingCurrent.Location = new System.Drawing.Point(85, 5);
            this.lblContinuousRatingCurrent.Name = "lblContinuousRatingCurrent";
            this.lblContinuousRatingCurrent.Size = new System.Drawing.Size(68, 19);
            this.lblContinuousRatingCurrent.TabIndex = 1;
            this.lblContinuousRatingCurrent.Text = "連続定格:";
            this.lblContinuousRatingCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblTenSecondRatingCurrent
            this.lblTenSecondRatingCurrent.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblTenSecondRatingCurrent.AutoSize = true;
            this.lblTenSecondRatingCurrent.BackColor = System.Drawing.Color.Transparent;
            this.lblTenSecondRatingCurrent.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblTenSecondRatingCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblTenSecondRatingCurrent.Location = new System.Drawing.Point(83, 34);
            this.lblTenSecondRatingCurrent.Name = "lblTenSecondRatingCurrent";
            this.lblTenSecondRatingCurrent.Size = new System.Drawing.Size(70, 19);
            this.lblTenSecondRatingCurrent.TabIndex = 16;
            this.lblTenSecondRatingCurrent.Text = "10秒定格:";
            this.lblTenSecondRatingCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblThreeSecondRatingCurrent
            this.lblThreeSecondRatingCurrent.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblThreeSecondRatingCurrent.AutoSize = true;
            this.lblThreeSecondRatingCurrent.BackColor = System.Drawing.Color.Transparent;
            this.lblThreeSecondRatingCurrent.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblThreeSecondRatingCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblThreeSecondRatingCurrent.Location = new System.Drawing.Point(91, 63);
            this.lblThreeSecondRatingCurrent.Name = "lblThreeSecondRatingCurrent";
            this.lblThreeSecondRatingCurrent.Size = new System.Drawing.Size(62, 19);
            this.lblThreeSecondRatingCurrent.TabIndex = 15;
            this.lblThreeSecondRatingCurrent.Text = "3秒定格:";
            this.lblThreeSecondRatingCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblInstantaneousPeakCurrent
            this.lblInstantaneousPeakCurrent.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblInstantaneousPeakCurrent.AutoSize = true;
            this.lblInstantaneousPeakCurrent.BackColor = System.Drawing.Color.Transparent;
            this.lblInstantaneousPeakCurrent.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblInstantaneousPeakCurrent.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblInstantaneousPeakCurrent.Location = new System.Drawing.Point(85, 92);
            this.lblInstantaneousPeakCurrent.Name = "lblInstantaneousPeakCurrent";
            this.lblInstantaneousPeakCurrent.Size = new System.Drawing.Size(68, 19);
            this.lblInstantaneousPeakCurrent.TabIndex = 17;
            this.lblInstantaneousPeakCurrent.Text = "瞬時最大:";
            this.lblInstantaneousPeakCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblTenSecondRatingCurrentUnit
            this.lblTenSecondRatingCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTenSecondRatingCurrentUnit.AutoSize = true;
            this.lblTenSecondRatingCurrentUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblTenSecondRatingCurrentUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblTenSecondRatingCurrentUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblTenSecondRatingCurrentUnit.Location = new System.Drawing.Point(238, 34);
            this.lblTenSecondRatingCurrentUnit.Name = "lblTenSecondRatingCurrentUnit";
            this.lblTenSecondRatingCurrentUnit.Size = new System.Drawing.Size(18, 19);
            this.lblTenSecondRatingCurrentUnit.TabIndex = 18;
            this.lblTenSecondRatingCurrentUnit.Text = "A";
            this.lblTenSecondRatingCurrentUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblThreeSecondRatingCurrentUnit
            this.lblThreeSecondRatingCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblThreeSecondRatingCurrentUnit.AutoSize = true;
            this.lblThreeSecondRatingCurrentUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblThreeSecondRatingCurrentUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblThreeSecondRatingCurrentUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblThreeSecondRatingCurrentUnit.Location = new System.Drawing.Point(238, 63);
            this.lblThreeSecondRatingCurrentUnit.Name = "lblThreeSecondRatingCurrentUnit";
            this.lblThreeSecondRatingCurrentUnit.Size = new System.Drawing.Size(18, 19);
            this.lblThreeSecondRatingCurrentUnit.TabIndex = 19;
            this.lblThreeSecondRatingCurrentUnit.Text = "A";
            this.lblThreeSecondRatingCurrentUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblInstantaneousPeakCurrentUnit
            this.lblInstantaneousPeakCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblInstantaneousPeakCurrentUnit.AutoSize = true;
            this.lblInstantaneousPeakCurrentUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblInstantaneousPeakCurrentUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblInstantaneousPeakCurrentUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblInstantaneousPeakCurrentUnit.Location = new System.Drawing.Point(238, 92);
            this.lblInstantaneousPeakCurrentUnit.Name = "lblInstantaneousPeakCurrentUnit";
            this.lblInstantaneousPeakCurrentUnit.Size = new System.Drawing.Size(18, 19);
            this.lblInstantaneousPeakCurrentUnit.TabIndex = 20;
            this.lblInstantaneousPeakCurrentUnit.Text = "A";
            this.lblInstantaneousPeakCurrentUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblContinuousRatingCurrentUnit
            this.lblContinuousRatingCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblContinuousRatingCurrentUnit.AutoSize = true;
            this.lblContinuousRatingCurrentUnit.BackColor = System.Drawing.Color.Transparent;
            this.lblContinuousRatingCurrentUnit.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblContinuousRatingCurrentUnit.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblContinuousRatingCurrentUnit.Location = new System.Drawing.Point(238, 5);
            this.lblContinuousRatingCurrentUnit.Name = "lblContinuousRatingCurrentUnit";
            this.lblContinuousRatingCurrentUnit.Size = new System.Drawing.Size(18, 19);
            this.lblContinuousRatingCurrentUnit.TabIndex = 11;
            this.lblContinuousRatingCurrentUnit.Text = "A";
            this.lblContinuousRatingCurrentUnit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // lblOverloadDetectionTime
            this.lblOverloadDetectionTime.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblOverloadDetectionTime.AutoSize = true;
            this.lblOverloadDetectionTime.BackColor = System.Drawing.Color.Transparent;
            this.lblOverloadDetectionTime.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblOverloadDetectionTime.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.lblOverloadDetectionTime.Location = new System.Drawing.Point(278, 5);
            this.lblOverloadDetectionTime.Name = "lblOverloadDetectionTime";
            this.lblOverloadDetectionTime.Size = new System.Drawing.Size(73, 19);
            this.lblOverloadDetectionTime.TabIndex = 21;
            this.lblOverloadDetectionTime.Text = "( 発生時間";
            this.lblOverloadDetectionTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // cmbDriverInterface2
            this.cmbDriverInterface2.BackColor = System.Drawing.Color.White;
            this.cmbDriverInterface2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDriverInterface2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDriverInterface2.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.cmbDriverInterface2.FormattingEnabled = true;
            this.cmbDriverInterface2.Location = new System.Drawing.Point(243, 32);
            this.cmbDriverInterface2.Name = "cmbDriverInterface2";
            this.cmbDriverInterface2.Size = new System.Drawing.Size(132, 23);
            this.cmbDriverInterface2.TabIndex = 6;
            this.cmbDriverInterface2.Visible = false;

            // ModelView
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            this.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.ClientSize = new System.Drawing.Size(500, 565);
            this.Controls.Add(this.btnFocusSink);
            this.Controls.Add(this.layoutRoot);
            this.Controls.Add(this.pnlHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(500, 565);
            this.Name = "ModelView";
            this.TabText = "モデル設定";
            this.Text = "モデル設定";
            this.pnlHeader.ResumeLayout(false);
            this.layoutRoot.ResumeLayout(false);
            this.layoutRoot.PerformLayout();
            this.layoutBottom.ResumeLayout(false);
            this.layoutApplyMode.ResumeLayout(false);
            this.layoutApplyMode.PerformLayout();
            this.grpDriverSettings.ResumeLayout(false);
            this.layoutDriver.ResumeLayout(false);
            this.layoutDriver.PerformLayout();
            this.grpMotorSettings.ResumeLayout(false);
            this.grpMotorSettings.PerformLayout();
            this.layoutMotor.ResumeLayout(false);
            this.layoutMotor.PerformLayout();
            this.panelEncoderType.ResumeLayout(false);
            this.panelEncoderType.PerformLayout();
            this.tabParameterGroups.ResumeLayout(false);
            this.tabMotorSpec.ResumeLayout(false);
            this.layoutMotorSpec.ResumeLayout(false);
            this.layoutMotorSpec.PerformLayout();
            this.tabGain.ResumeLayout(false);
            this.layoutGain.ResumeLayout(false);
            this.layoutGain.PerformLayout();
            this.tabLimits.ResumeLayout(false);
            this.layoutLimits.ResumeLayout(false);
            this.layoutLimits.PerformLayout();
            this.tabThermal.ResumeLayout(false);
            this.layoutThermal.ResumeLayout(false);
            this.layoutThermal.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
