using TalteVik.WinUI.Themes;
using System.Drawing;
using System.Windows.Forms;

namespace TalteVik.WinUI.Views
{
    partial class AlarmView
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Panel pnlHeader;
        private Label lblConn;

        private TableLayoutPanel RootTable;
        private TableLayoutPanel pnlTopArea;
        private TableLayoutPanel tblTopContent;
        private TableLayoutPanel tblTopFooter;

        private Panel pnlComment;
        private Label lblComment;

        private Panel pnlNowAlarm;
        private DataGridView NowAlarmGridView;

        private Button btnReset;
        private Label lblAlarmHistoryTitle;

        private Panel pnlBottom;
        private TableLayoutPanel tblBottom;
        private DataGridView AlarmGridView;
        private DataGridView LimitAlarmGridView;

        private DataGridViewTextBoxColumn colNowNo;
        private DataGridViewTextBoxColumn colNowName;
        private DataGridViewTextBoxColumn colNowDate;
        private DataGridViewTextBoxColumn colNowAlarmBit;
        private DataGridViewTextBoxColumn colNowAlarmSubBit;
        private DataGridViewTextBoxColumn colNowType;

        private DataGridViewTextBoxColumn colA_No;
        private DataGridViewTextBoxColumn colA_Name;
        private DataGridViewTextBoxColumn colA_Date;
        private DataGridViewTextBoxColumn colA_AlarmBit;
        private DataGridViewTextBoxColumn colA_AlarmSubBit;
        private DataGridViewTextBoxColumn colA_Type;

        private DataGridViewTextBoxColumn colL_No;
        private DataGridViewTextBoxColumn colL_Name;
        private DataGridViewTextBoxColumn colL_Date;
        private DataGridViewTextBoxColumn colL_AlarmBit;
        private DataGridViewTextBoxColumn colL_AlarmSubBit;
        private DataGridViewTextBoxColumn colL_Type;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        private void InitializeComponent()
        {
            var resAlarmHeaderBits = new DataGridViewCellStyle();
            var resAlarmHeaderSubBit = new DataGridViewCellStyle();
            var resAlarmHeaderType = new DataGridViewCellStyle();
            var resAlarmGridHeader = new DataGridViewCellStyle();
            var resAlarmGridCell = new DataGridViewCellStyle();
            var resAlarmGridRowHeader = new DataGridViewCellStyle();
            var resAlarmNo = new DataGridViewCellStyle();
            var resAlarmName = new DataGridViewCellStyle();
            var resAlarmDate = new DataGridViewCellStyle();
            var resAlarmBits = new DataGridViewCellStyle();
            var resAlarmSubBit = new DataGridViewCellStyle();
            var resAlarmType = new DataGridViewCellStyle();
            var resLimitHeaderBits = new DataGridViewCellStyle();
            var resLimitHeaderSubBit = new DataGridViewCellStyle();
            var resLimitHeaderType = new DataGridViewCellStyle();
            var resLimitNo = new DataGridViewCellStyle();
            var resLimitName = new DataGridViewCellStyle();
            var resLimitDate = new DataGridViewCellStyle();
            var resLimitBits = new DataGridViewCellStyle();
            var resLimitSubBit = new DataGridViewCellStyle();
            var resLimitType = new DataGridViewCellStyle();

            pnlHeader = new Panel();
            lblConn = new Label();

            RootTable = new TableLayoutPanel();
            pnlTopArea = new TableLayoutPanel();
            tblTopContent = new TableLayoutPanel();

            pnlComment = new Panel();
            lblComment = new Label();

            pnlNowAlarm = new Panel();
            NowAlarmGridView = new DataGridView();
            colNowNo = new DataGridViewTextBoxColumn();
            colNowName = new DataGridViewTextBoxColumn();
            colNowDate = new DataGridViewTextBoxColumn();
            colNowAlarmBit = new DataGridViewTextBoxColumn();
            colNowAlarmSubBit = new DataGridViewTextBoxColumn();
            colNowType = new DataGridViewTextBoxColumn();

            tblTopFooter = new TableLayoutPanel();
            lblAlarmHistoryTitle = new Label();
            btnReset = new Button();

            pnlBottom = new Panel();
            tblBottom = new TableLayoutPanel();
            AlarmGridView = new DataGridView();
            colA_No = new DataGridViewTextBoxColumn();
            colA_Name = new DataGridViewTextBoxColumn();
            colA_Date = new DataGridViewTextBoxColumn();
            colA_AlarmBit = new DataGridViewTextBoxColumn();
            colA_AlarmSubBit = new DataGridViewTextBoxColumn();
            colA_Type = new DataGridViewTextBoxColumn();
            LimitAlarmGridView = new DataGridView();
            colL_No = new DataGridViewTextBoxColumn();
            colL_Name = new DataGridViewTextBoxColumn();
            colL_Date = new DataGridViewTextBoxColumn();
            colL_AlarmBit = new DataGridViewTextBoxColumn();
            colL_AlarmSubBit = new DataGridViewTextBoxColumn();
            colL_Type = new DataGridViewTextBoxColumn();

            pnlHeader.SuspendLayout();
            RootTable.SuspendLayout();
            pnlTopArea.SuspendLayout();
            tblTopContent.SuspendLayout();
            pnlComment.SuspendLayout();
            pnlNowAlarm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)NowAlarmGridView).BeginInit();
            tblTopFooter.SuspendLayout();
            pnlBottom.SuspendLayout();
            tblBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)AlarmGridView).BeginInit();
            ((System.ComponentModel.ISupportInitialize)LimitAlarmGridView).BeginInit();
            SuspendLayout();

            pnlHeader.BackColor = Color.FromArgb(247, 250, 252);
            pnlHeader.Controls.Add(lblConn);
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.ForeColor = Color.FromArgb(32, 32, 32);
            pnlHeader.Location = new Point(0, 0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Padding = new Padding(8, 4, 8, 4);
            pnlHeader.Size = new Size(1068, 26);
            pnlHeader.TabIndex = 0;
            pnlHeader.Tag = "bar:header";

            lblConn.BackColor = Color.Transparent;
            lblConn.Dock = DockStyle.Fill;
            lblConn.Font = new Font("Yu Gothic UI", 10F);
            lblConn.ForeColor = Color.FromArgb(32, 32, 32);
            lblConn.Location = new Point(8, 4);
            lblConn.Name = "lblConn";
            lblConn.Size = new Size(1052, 18);
            lblConn.TabIndex = 0;
            lblConn.Tag = "role:conn";
            lblConn.Text = "-";
            lblConn.TextAlign = ContentAlignment.MiddleLeft;

            RootTable.BackColor = Color.FromArgb(245, 245, 245);
            RootTable.ColumnCount = 1;
            RootTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            RootTable.Controls.Add(pnlTopArea, 0, 0);
            RootTable.Controls.Add(pnlBottom, 0, 1);
            RootTable.Dock = DockStyle.Fill;
            RootTable.ForeColor = Color.FromArgb(32, 32, 32);
            RootTable.Location = new Point(0, 26);
            RootTable.Name = "RootTable";
            RootTable.RowCount = 2;
            RootTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 277F));
            RootTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            RootTable.Size = new Size(1068, 574);
            RootTable.TabIndex = 1;

            pnlTopArea.BackColor = Color.FromArgb(245, 245, 245);
            pnlTopArea.ColumnCount = 1;
            pnlTopArea.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            pnlTopArea.Controls.Add(tblTopContent, 0, 0);
            pnlTopArea.Controls.Add(tblTopFooter, 0, 1);
            pnlTopArea.Dock = DockStyle.Fill;
            pnlTopArea.ForeColor = Color.FromArgb(32, 32, 32);
            pnlTopArea.Location = new Point(0, 0);
            pnlTopArea.Margin = new Padding(0);
            pnlTopArea.Name = "pnlTopArea";
            pnlTopArea.RowCount = 2;
            pnlTopArea.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            pnlTopArea.RowStyles.Add(new RowStyle(SizeType.Absolute, 44F));
            pnlTopArea.Size = new Size(1068, 277);
            pnlTopArea.TabIndex = 0;

            tblTopContent.BackColor = Color.FromArgb(245, 245, 245);
            tblTopContent.ColumnCount = 2;
            tblTopContent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tblTopContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 496F));
            tblTopContent.Controls.Add(pnlNowAlarm, 1, 0);
            tblTopContent.Controls.Add(pnlComment, 0, 1);
            tblTopContent.Dock = DockStyle.Fill;
            tblTopContent.ForeColor = Color.FromArgb(32, 32, 32);
            tblTopContent.Location = new Point(0, 0);
            tblTopContent.Margin = new Padding(0);
            tblTopContent.Name = "tblTopContent";
            tblTopContent.Padding = new Padding(12, 12, 12, 0);
            tblTopContent.RowCount = 2;
            tblTopContent.RowStyles.Add(new RowStyle(SizeType.Absolute, 46F));
            tblTopContent.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tblTopContent.Size = new Size(1068, 233);
            tblTopContent.TabIndex = 0;

            pnlComment.BackColor = Color.FromArgb(245, 245, 245);
            pnlComment.Controls.Add(lblComment);
            pnlComment.Dock = DockStyle.Fill;
            pnlComment.ForeColor = Color.FromArgb(32, 32, 32);
            pnlComment.Location = new Point(12, 70);
            pnlComment.Margin = new Padding(0, 12, 0, 0);
            pnlComment.Name = "pnlComment";
            pnlComment.Size = new Size(1044, 163);
            pnlComment.TabIndex = 1;
            pnlComment.AutoScroll = true;
            tblTopContent.SetColumnSpan(pnlComment, 2);

            lblComment.AutoSize = true;
            lblComment.BackColor = Color.Transparent;
            lblComment.Font = new Font("Yu Gothic UI", 12F);
            lblComment.ForeColor = Color.FromArgb(32, 32, 32);
            lblComment.Location = new Point(3, 3);
            lblComment.Name = "lblComment";
            lblComment.Size = new Size(42, 21);
            lblComment.TabIndex = 0;
            lblComment.Text = "内容";

            pnlNowAlarm.BackColor = Color.FromArgb(245, 245, 245);
            pnlNowAlarm.Controls.Add(NowAlarmGridView);
            pnlNowAlarm.Dock = DockStyle.Fill;
            pnlNowAlarm.ForeColor = Color.FromArgb(32, 32, 32);
            pnlNowAlarm.Location = new Point(560, 12);
            pnlNowAlarm.Margin = new Padding(0);
            pnlNowAlarm.Name = "pnlNowAlarm";
            pnlNowAlarm.Size = new Size(496, 46);
            pnlNowAlarm.TabIndex = 0;

            NowAlarmGridView.BackgroundColor = Color.FromArgb(247, 250, 252);
            NowAlarmGridView.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            resAlarmHeaderBits.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resAlarmHeaderBits.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmHeaderBits.Font = new Font("Yu Gothic UI", 10F);
            resAlarmHeaderBits.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmHeaderBits.SelectionBackColor = Color.FromArgb(247, 250, 252);
            resAlarmHeaderBits.SelectionForeColor = Color.FromArgb(32, 32, 32);
            resAlarmHeaderBits.WrapMode = DataGridViewTriState.True;
            NowAlarmGridView.ColumnHeadersDefaultCellStyle = resAlarmHeaderBits;
            NowAlarmGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            NowAlarmGridView.Columns.AddRange(new DataGridViewColumn[] { colNowNo, colNowName, colNowDate, colNowAlarmBit, colNowAlarmSubBit, colNowType });
            resAlarmHeaderSubBit.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resAlarmHeaderSubBit.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmHeaderSubBit.Font = new Font("Yu Gothic UI", 10F);
            resAlarmHeaderSubBit.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmHeaderSubBit.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmHeaderSubBit.SelectionForeColor = Color.White;
            resAlarmHeaderSubBit.WrapMode = DataGridViewTriState.False;
            NowAlarmGridView.DefaultCellStyle = resAlarmHeaderSubBit;
            NowAlarmGridView.Dock = DockStyle.Fill;
            NowAlarmGridView.EnableHeadersVisualStyles = false;
            NowAlarmGridView.GridColor = Color.FromArgb(30, 57, 74);
            NowAlarmGridView.Location = new Point(0, 0);
            NowAlarmGridView.Margin = new Padding(0);
            NowAlarmGridView.MultiSelect = false;
            NowAlarmGridView.Name = "NowAlarmGridView";
            resAlarmHeaderType.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resAlarmHeaderType.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmHeaderType.Font = new Font("Yu Gothic UI", 10F);
            resAlarmHeaderType.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmHeaderType.SelectionBackColor = Color.FromArgb(247, 250, 252);
            resAlarmHeaderType.SelectionForeColor = Color.FromArgb(32, 32, 32);
            resAlarmHeaderType.WrapMode = DataGridViewTriState.True;
            NowAlarmGridView.RowHeadersDefaultCellStyle = resAlarmHeaderType;
            NowAlarmGridView.RowHeadersVisible = false;
            NowAlarmGridView.RowTemplate.Height = 21;
            NowAlarmGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            NowAlarmGridView.Size = new Size(496, 46);
            NowAlarmGridView.TabIndex = 0;

            colNowNo.DataPropertyName = "No";
            colNowNo.HeaderText = "No";
            colNowNo.Name = "colNowNo";
            colNowNo.ReadOnly = true;
            colNowNo.Width = 40;

            colNowName.DataPropertyName = "Name";
            colNowName.HeaderText = "Alarm";
            colNowName.Name = "colNowName";
            colNowName.ReadOnly = true;

            colNowDate.DataPropertyName = "Date";
            colNowDate.HeaderText = "Time";
            colNowDate.Name = "colNowDate";
            colNowDate.ReadOnly = true;

            colNowAlarmBit.DataPropertyName = "AlarmBit";
            colNowAlarmBit.HeaderText = "AlarmBit";
            colNowAlarmBit.Name = "colNowAlarmBit";
            colNowAlarmBit.ReadOnly = true;
            colNowAlarmBit.Visible = false;

            colNowAlarmSubBit.DataPropertyName = "AlarmSubBit";
            colNowAlarmSubBit.HeaderText = "AlarmSubBit";
            colNowAlarmSubBit.Name = "colNowAlarmSubBit";
            colNowAlarmSubBit.ReadOnly = true;
            colNowAlarmSubBit.Visible = false;

            colNowType.DataPropertyName = "Type";
            colNowType.HeaderText = "Type";
            colNowType.Name = "colNowType";
            colNowType.ReadOnly = true;
            colNowType.Visible = false;

            tblTopFooter.BackColor = Color.FromArgb(245, 245, 245);
            tblTopFooter.ColumnCount = 2;
            tblTopFooter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tblTopFooter.ColumnStyles.Add(new ColumnStyle());
            tblTopFooter.Controls.Add(lblAlarmHistoryTitle, 0, 0);
            tblTopFooter.Controls.Add(btnReset, 1, 0);
            tblTopFooter.Dock = DockStyle.Fill;
            tblTopFooter.ForeColor = Color.FromArgb(32, 32, 32);
            tblTopFooter.Location = new Point(0, 233);
            tblTopFooter.Margin = new Padding(0);
            tblTopFooter.Name = "tblTopFooter";
            tblTopFooter.Padding = new Padding(12, 0, 12, 0);
            tblTopFooter.RowCount = 1;
            tblTopFooter.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tblTopFooter.Size = new Size(1068, 44);
            tblTopFooter.TabIndex = 1;

            lblAlarmHistoryTitle.BackColor = Color.Transparent;
            lblAlarmHistoryTitle.Dock = DockStyle.Fill;
            lblAlarmHistoryTitle.Font = new Font("Yu Gothic UI", 12F);
            lblAlarmHistoryTitle.ForeColor = Color.FromArgb(32, 32, 32);
            lblAlarmHistoryTitle.Location = new Point(12, 0);
            lblAlarmHistoryTitle.Margin = new Padding(0);
            lblAlarmHistoryTitle.Name = "lblAlarmHistoryTitle";
            lblAlarmHistoryTitle.Size = new Size(852, 44);
            lblAlarmHistoryTitle.TabIndex = 0;
            lblAlarmHistoryTitle.Text = "発生アラーム履歴";
            lblAlarmHistoryTitle.TextAlign = ContentAlignment.MiddleLeft;

            btnReset.AutoSize = true;
            btnReset.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnReset.BackColor = Color.FromArgb(247, 250, 252);
            btnReset.Dock = DockStyle.Fill;
            btnReset.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
            btnReset.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
            btnReset.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
            btnReset.FlatStyle = FlatStyle.Flat;
            btnReset.Font = new Font("Yu Gothic UI", 12F);
            btnReset.ForeColor = Color.FromArgb(32, 32, 32);
            btnReset.Location = new Point(876, 0);
            btnReset.Margin = new Padding(12, 0, 0, 0);
            btnReset.MinimumSize = new Size(180, 44);
            btnReset.Name = "btnReset";
            btnReset.Size = new Size(180, 44);
            btnReset.TabIndex = 1;
            btnReset.Tag = "theme:border=always";
            btnReset.Text = "履歴表示リセット";
            btnReset.UseVisualStyleBackColor = false;

            pnlBottom.BackColor = Color.FromArgb(245, 245, 245);
            pnlBottom.Controls.Add(tblBottom);
            pnlBottom.Dock = DockStyle.Fill;
            pnlBottom.ForeColor = Color.FromArgb(32, 32, 32);
            pnlBottom.Location = new Point(0, 277);
            pnlBottom.Margin = new Padding(0);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Padding = new Padding(12, 0, 12, 12);
            pnlBottom.Size = new Size(1068, 297);
            pnlBottom.TabIndex = 1;

            tblBottom.BackColor = Color.FromArgb(245, 245, 245);
            tblBottom.ColumnCount = 2;
            tblBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tblBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tblBottom.Controls.Add(AlarmGridView, 0, 0);
            tblBottom.Controls.Add(LimitAlarmGridView, 1, 0);
            tblBottom.Dock = DockStyle.Fill;
            tblBottom.ForeColor = Color.FromArgb(32, 32, 32);
            tblBottom.Location = new Point(12, 0);
            tblBottom.Margin = new Padding(0);
            tblBottom.Name = "tblBottom";
            tblBottom.RowCount = 1;
            tblBottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tblBottom.Size = new Size(1044, 285);
            tblBottom.TabIndex = 0;

            AlarmGridView.BackgroundColor = Color.FromArgb(247, 250, 252);
            AlarmGridView.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            resAlarmGridHeader.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resAlarmGridHeader.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmGridHeader.Font = new Font("Yu Gothic UI", 10F);
            resAlarmGridHeader.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmGridHeader.SelectionBackColor = Color.FromArgb(247, 250, 252);
            resAlarmGridHeader.SelectionForeColor = Color.FromArgb(32, 32, 32);
            resAlarmGridHeader.WrapMode = DataGridViewTriState.True;
            AlarmGridView.ColumnHeadersDefaultCellStyle = resAlarmGridHeader;
            AlarmGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            AlarmGridView.Columns.AddRange(new DataGridViewColumn[] { colA_No, colA_Name, colA_Date, colA_AlarmBit, colA_AlarmSubBit, colA_Type });
            resAlarmGridCell.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resAlarmGridCell.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmGridCell.Font = new Font("Yu Gothic UI", 10F);
            resAlarmGridCell.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmGridCell.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmGridCell.SelectionForeColor = Color.White;
            resAlarmGridCell.WrapMode = DataGridViewTriState.False;
            AlarmGridView.DefaultCellStyle = resAlarmGridCell;
            AlarmGridView.Dock = DockStyle.Fill;
            AlarmGridView.EnableHeadersVisualStyles = false;
            AlarmGridView.GridColor = Color.FromArgb(30, 57, 74);
            AlarmGridView.Location = new Point(0, 0);
            AlarmGridView.Margin = new Padding(0);
            AlarmGridView.MultiSelect = false;
            AlarmGridView.Name = "AlarmGridView";
            resAlarmGridRowHeader.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resAlarmGridRowHeader.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmGridRowHeader.Font = new Font("Yu Gothic UI", 10F);
            resAlarmGridRowHeader.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmGridRowHeader.SelectionBackColor = Color.FromArgb(247, 250, 252);
            resAlarmGridRowHeader.SelectionForeColor = Color.FromArgb(32, 32, 32);
            resAlarmGridRowHeader.WrapMode = DataGridViewTriState.True;
            AlarmGridView.RowHeadersDefaultCellStyle = resAlarmGridRowHeader;
            AlarmGridView.RowHeadersVisible = false;
            AlarmGridView.RowTemplate.Height = 21;
            AlarmGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            AlarmGridView.Size = new Size(522, 285);
            AlarmGridView.TabIndex = 0;

            colA_No.DataPropertyName = "No";
            resAlarmNo.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmNo.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmNo.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmNo.SelectionForeColor = Color.White;
            colA_No.DefaultCellStyle = resAlarmNo;
            colA_No.HeaderText = "No";
            colA_No.Name = "colA_No";
            colA_No.ReadOnly = true;
            colA_No.Width = 40;

            colA_Name.DataPropertyName = "Name";
            resAlarmName.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmName.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmName.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmName.SelectionForeColor = Color.White;
            colA_Name.DefaultCellStyle = resAlarmName;
            colA_Name.HeaderText = "Alarm";
            colA_Name.Name = "colA_Name";
            colA_Name.ReadOnly = true;
            colA_Name.Width = 241;

            colA_Date.DataPropertyName = "Date";
            resAlarmDate.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmDate.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmDate.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmDate.SelectionForeColor = Color.White;
            colA_Date.DefaultCellStyle = resAlarmDate;
            colA_Date.HeaderText = "Time";
            colA_Date.Name = "colA_Date";
            colA_Date.ReadOnly = true;
            colA_Date.Width = 241;

            colA_AlarmBit.DataPropertyName = "AlarmBit";
            resAlarmBits.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmBits.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmBits.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmBits.SelectionForeColor = Color.White;
            colA_AlarmBit.DefaultCellStyle = resAlarmBits;
            colA_AlarmBit.HeaderText = "AlarmBit";
            colA_AlarmBit.Name = "colA_AlarmBit";
            colA_AlarmBit.ReadOnly = true;
            colA_AlarmBit.Visible = false;

            colA_AlarmSubBit.DataPropertyName = "AlarmSubBit";
            resAlarmSubBit.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmSubBit.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmSubBit.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmSubBit.SelectionForeColor = Color.White;
            colA_AlarmSubBit.DefaultCellStyle = resAlarmSubBit;
            colA_AlarmSubBit.HeaderText = "AlarmSubBit";
            colA_AlarmSubBit.Name = "colA_AlarmSubBit";
            colA_AlarmSubBit.ReadOnly = true;
            colA_AlarmSubBit.Visible = false;

            colA_Type.DataPropertyName = "Type";
            resAlarmType.BackColor = Color.FromArgb(247, 250, 252);
            resAlarmType.ForeColor = Color.FromArgb(32, 32, 32);
            resAlarmType.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resAlarmType.SelectionForeColor = Color.White;
            colA_Type.DefaultCellStyle = resAlarmType;
            colA_Type.HeaderText = "Type";
            colA_Type.Name = "colA_Type";
            colA_Type.ReadOnly = true;
            colA_Type.Visible = false;

            LimitAlarmGridView.BackgroundColor = Color.FromArgb(247, 250, 252);
            LimitAlarmGridView.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            resLimitHeaderBits.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resLimitHeaderBits.BackColor = Color.FromArgb(247, 250, 252);
            resLimitHeaderBits.Font = new Font("Yu Gothic UI", 10F);
            resLimitHeaderBits.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitHeaderBits.SelectionBackColor = Color.FromArgb(247, 250, 252);
            resLimitHeaderBits.SelectionForeColor = Color.FromArgb(32, 32, 32);
            resLimitHeaderBits.WrapMode = DataGridViewTriState.True;
            LimitAlarmGridView.ColumnHeadersDefaultCellStyle = resLimitHeaderBits;
            LimitAlarmGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            LimitAlarmGridView.Columns.AddRange(new DataGridViewColumn[] { colL_No, colL_Name, colL_Date, colL_AlarmBit, colL_AlarmSubBit, colL_Type });
            resLimitHeaderSubBit.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resLimitHeaderSubBit.BackColor = Color.FromArgb(247, 250, 252);
            resLimitHeaderSubBit.Font = new Font("Yu Gothic UI", 10F);
            resLimitHeaderSubBit.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitHeaderSubBit.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitHeaderSubBit.SelectionForeColor = Color.White;
            resLimitHeaderSubBit.WrapMode = DataGridViewTriState.False;
            LimitAlarmGridView.DefaultCellStyle = resLimitHeaderSubBit;
            LimitAlarmGridView.Dock = DockStyle.Fill;
            LimitAlarmGridView.EnableHeadersVisualStyles = false;
            LimitAlarmGridView.GridColor = Color.FromArgb(30, 57, 74);
            LimitAlarmGridView.Location = new Point(522, 0);
            LimitAlarmGridView.Margin = new Padding(0);
            LimitAlarmGridView.MultiSelect = false;
            LimitAlarmGridView.Name = "LimitAlarmGridView";
            resLimitHeaderType.Alignment = DataGridViewContentAlignment.MiddleLeft;
            resLimitHeaderType.BackColor = Color.FromArgb(247, 250, 252);
            resLimitHeaderType.Font = new Font("Yu Gothic UI", 10F);
            resLimitHeaderType.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitHeaderType.SelectionBackColor = Color.FromArgb(247, 250, 252);
            resLimitHeaderType.SelectionForeColor = Color.FromArgb(32, 32, 32);
            resLimitHeaderType.WrapMode = DataGridViewTriState.True;
            LimitAlarmGridView.RowHeadersDefaultCellStyle = resLimitHeaderType;
            LimitAlarmGridView.RowHeadersVisible = false;
            LimitAlarmGridView.RowTemplate.Height = 21;
            LimitAlarmGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            LimitAlarmGridView.Size = new Size(522, 285);
            LimitAlarmGridView.TabIndex = 1;

            colL_No.DataPropertyName = "No";
            resLimitNo.BackColor = Color.FromArgb(247, 250, 252);
            resLimitNo.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitNo.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitNo.SelectionForeColor = Color.White;
            colL_No.DefaultCellStyle = resLimitNo;
            colL_No.HeaderText = "No";
            colL_No.Name = "colL_No";
            colL_No.ReadOnly = true;
            colL_No.Width = 40;

            colL_Name.DataPropertyName = "Name";
            resLimitName.BackColor = Color.FromArgb(247, 250, 252);
            resLimitName.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitName.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitName.SelectionForeColor = Color.White;
            colL_Name.DefaultCellStyle = resLimitName;
            colL_Name.HeaderText = "LimitAlarm";
            colL_Name.Name = "colL_Name";
            colL_Name.ReadOnly = true;
            colL_Name.Width = 241;

            colL_Date.DataPropertyName = "Date";
            resLimitDate.BackColor = Color.FromArgb(247, 250, 252);
            resLimitDate.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitDate.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitDate.SelectionForeColor = Color.White;
            colL_Date.DefaultCellStyle = resLimitDate;
            colL_Date.HeaderText = "Time";
            colL_Date.Name = "colL_Date";
            colL_Date.ReadOnly = true;
            colL_Date.Width = 241;

            colL_AlarmBit.DataPropertyName = "AlarmBit";
            resLimitBits.BackColor = Color.FromArgb(247, 250, 252);
            resLimitBits.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitBits.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitBits.SelectionForeColor = Color.White;
            colL_AlarmBit.DefaultCellStyle = resLimitBits;
            colL_AlarmBit.HeaderText = "AlarmBit";
            colL_AlarmBit.Name = "colL_AlarmBit";
            colL_AlarmBit.ReadOnly = true;
            colL_AlarmBit.Visible = false;

            colL_AlarmSubBit.DataPropertyName = "AlarmSubBit";
            resLimitSubBit.BackColor = Color.FromArgb(247, 250, 252);
            resLimitSubBit.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitSubBit.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitSubBit.SelectionForeColor = Color.White;
            colL_AlarmSubBit.DefaultCellStyle = resLimitSubBit;
            colL_AlarmSubBit.HeaderText = "AlarmSubBit";
            colL_AlarmSubBit.Name = "colL_AlarmSubBit";
            colL_AlarmSubBit.ReadOnly = true;
            colL_AlarmSubBit.Visible = false;

            colL_Type.DataPropertyName = "Type";
            resLimitType.BackColor = Color.FromArgb(247, 250, 252);
            resLimitType.ForeColor = Color.FromArgb(32, 32, 32);
            resLimitType.SelectionBackColor = Color.FromArgb(0, 108, 190);
            resLimitType.SelectionForeColor = Color.White;
            colL_Type.DefaultCellStyle = resLimitType;
            colL_Type.HeaderText = "Type";
            colL_Type.Name = "colL_Type";
            colL_Type.ReadOnly = true;
            colL_Type.Visible = false;

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1068, 600);
            Controls.Add(RootTable);
            Controls.Add(pnlHeader);
            Font = new Font("Yu Gothic UI", 10F);
            FormBorderStyle = FormBorderStyle.None;
            Name = "AlarmView";
            TabText = "Alarm";
            Text = "Alarm";

            pnlHeader.ResumeLayout(false);
            RootTable.ResumeLayout(false);
            pnlTopArea.ResumeLayout(false);
            tblTopContent.ResumeLayout(false);
            pnlComment.ResumeLayout(false);
            pnlComment.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)NowAlarmGridView).EndInit();
            pnlNowAlarm.ResumeLayout(false);
            tblTopFooter.ResumeLayout(false);
            tblTopFooter.PerformLayout();
            pnlBottom.ResumeLayout(false);
            tblBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)AlarmGridView).EndInit();
            ((System.ComponentModel.ISupportInitialize)LimitAlarmGridView).EndInit();

            ResumeLayout(false);
        }

        #endregion
    }
}
