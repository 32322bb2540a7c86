/*
 * Offers two capture-mode cards and a cancel button, and reports the outcome exactly once, when
 * the window closes. A click anywhere inside a card, or on cancel, locks the choice and closes the
 * window. The FormClosed handler then raises ModeSelected if a mode was recorded, and Canceled
 * otherwise, so closing by any other route also counts as a cancel. The connection text is
 * normalized and kept, so that language and theme refreshes can redraw the header and the cards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views;

public sealed class GraphModeSelectForm : DockChildBase
{
    /// <summary>
    /// Set by the first select or cancel, so later clicks during closing cannot replace the
    /// recorded outcome.
    /// </summary>
    private bool _completed;
    /// <summary>
    /// Stays null unless a card was clicked, which makes the close handler report Canceled.
    /// </summary>
    private GraphCaptureMode? _pendingMode;

    // MC300：説明文を機種別に切替するフラグ
    private bool _isMc300;

    public GraphCaptureMode SelectedMode { get; private set; }

    public event Action<GraphCaptureMode>? ModeSelected;
    public event Action? Canceled;

    public GraphModeSelectForm()
        : this("", isMc300: false)
    {
    }

    // 接続状態表示文字列を保持分（後で「(未接続)」に落とす等はしない）
    private string _connHeaderValue = "";

    public GraphModeSelectForm(string connectionHeaderValue, bool isMc300 = false)
    {
        _isMc300 = isMc300;
        InitializeComponent();

        // In the designer only the layout is built; no handlers are attached.
        if (IsInDesignMode)
            return;

        // With DockPanel Suite, HideOnClose set to true would only hide the window, so FormClosed,
        // which delivers the result, would never fire.
        HideOnClose = false;

        WireCard(pnlHighCard, GraphCaptureMode.HighSpeed);
        WireCard(pnlLowCard, GraphCaptureMode.Safe);

        if (btnCancel is not null)
            btnCancel.Click += (_, _) => CompleteCancel();

        FormClosed += (_, _) =>
        {
            if (_pendingMode is GraphCaptureMode mode)
            {
                ModeSelected?.Invoke(mode);
                return;
            }

            Canceled?.Invoke();
        };

        SetHeaderConnectionText(connectionHeaderValue);
    }

    // 接続状態表示を外部から設定する
    public override void SetHeaderConnectionText(string text)
    {
        // Blank text, or text equal to the localized disconnected label, is stored as "". After a
        // language switch, ApplyUiTextCore passes "" back in and the label shows the disconnected
        // text in the new language, not the old one.
        var ui = UiText.GraphView_Conn_Disconnected;

        var cut = TalteVik.Domain.ValueObjects.ConnectionHeaderText.Normalize(text ?? "");

        bool disconnected =
            string.IsNullOrWhiteSpace(cut) ||
            string.Equals(cut, ui, StringComparison.Ordinal);

        _connHeaderValue = disconnected ? "" : cut;

        // The value is stored before this check, so it is kept even while the label cannot be
        // updated.
        if (IsDisposed || lblConn is null)
            return;

        lblConn.Text = disconnected ? ui : cut;
    }

    private static void EnableDoubleBuffered(Control c)
    {
        try
        {
            // DoubleBuffered is a protected property, so it is set through reflection; any failure
            // is ignored and the control keeps its default painting.
            var pi = typeof(Control).GetProperty(
                "DoubleBuffered",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic);

            pi?.SetValue(c, true, null);
        }
        catch { }
    }

    private static void EnableDoubleBufferedRecursive(Control root)
    {
        EnableDoubleBuffered(root);
        foreach (Control c in root.Controls)
            EnableDoubleBufferedRecursive(c);
    }

    protected override void ApplyUiTextCore()
    {
        string title = UiText.GraphModeSelectForm_Title;

        Text = title;
        TabText = title;

        if (lblTitle is not null) lblTitle.Text = title;

        if (lblHighTitle is not null) lblHighTitle.Text = UiText.GraphModeSelectForm_High_Title;
        if (lblHighDesc is not null) lblHighDesc.Text = _isMc300
            ? UiText.GraphModeSelectForm_High_Desc_Mc300
            : UiText.GraphModeSelectForm_High_Desc;

        if (lblLowTitle is not null) lblLowTitle.Text = UiText.GraphModeSelectForm_Low_Title;
        if (lblLowDesc is not null) lblLowDesc.Text = UiText.GraphModeSelectForm_Low_Desc;

        if (btnCancel is not null) btnCancel.Text = Domain.Language.AppText.Common_Button_Cancel;
        SetHeaderConnectionText(_connHeaderValue);
    }

    public override void ApplyThemeCore(Themes.UiThemePalette p)
    {
        base.ApplyThemeCore(p);

        // 選択カード2枚の配色を更新（通常／ホバー）
        ApplyCardVisual(pnlHighCard);
        ApplyCardVisual(pnlLowCard);
    }

    private void WireCard(Panel card, GraphCaptureMode mode)
    {
        if (card is null) return;

        EnableDoubleBufferedRecursive(card);

        // Every descendant gets the handler, because clicks on the inner table or labels do not
        // reach the card panel.
        AttachClickRecursive(card, () => CompleteSelect(mode));

        // Moving from the card onto a child raises MouseLeave on the card. ApplyCardVisual
        // therefore re-tests the cursor position instead of trusting the event, so the card stays
        // highlighted.
        WireHoverRecursive(card, () => ApplyCardVisual(card));

        // The pen colour is read from the palette at each paint, so a theme change shows up on the
        // next repaint.
        card.Paint += (_, e) =>
        {
            using var pen = new Pen(Theme.Palette.All_BtnHoverBorder, 1);
            e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, card.Width - 1, card.Height - 1));
        };

        ApplyCardVisual(card);
    }

    // =========================
    // 色：カード背景（無効／通常／ホバー）
    // =========================

    private void ApplyCardVisual(Panel card)
    {
        if (card is null || card.IsDisposed) return;

        bool hover = false;
        // A control without a handle cannot map screen coordinates, so the card is treated as not
        // hovered.
        if (card.IsHandleCreated)
        {
            var p = card.PointToClient(MousePosition);
            hover = card.ClientRectangle.Contains(p);
        }

        ApplyCardBack(card, hover);
    }

    private void ApplyCardBack(Panel card, bool hover)
    {
        var p = Theme.Palette;
        // The disabled colour takes priority over hover.
        Color back = !IsEffectivelyEnabled(card)
            ? p.CmdBtn_DisabledBack
            : hover
                ? p.All_BtnHoverBack
                : p.CmdBtn_EnabledBack;

        // Moving between children fires many enter and leave events; this early return skips the
        // recursive recolour when nothing changed.
        if (card.BackColor == back) return;

        card.BackColor = back;
        ApplyBackRecursive(card, back);
    }

    private static void ApplyBackRecursive(Control root, Color back)
    {
        foreach (Control c in root.Controls)
        {
            // Labels are transparent, so they already show the container colour.
            if (c is Label)
                continue;

            if (c is Panel or TableLayoutPanel or FlowLayoutPanel)
                c.BackColor = back;

            if (c.HasChildren)
                ApplyBackRecursive(c, back);
        }
    }

    private void CompleteSelect(GraphCaptureMode mode)
    {
        if (_completed)
            return;

        _completed = true;
        SelectedMode = mode;
        _pendingMode = mode;
        Close();
    }

    private void CompleteCancel()
    {
        if (_completed)
            return;

        _completed = true;
        Close();
    }

    private static void AttachClickRecursive(Control root, Action onClick)
    {
        root.Click += (_, _) => onClick();

        foreach (Control c in root.Controls)
            AttachClickRecursive(c, onClick);
    }

    private static void WireHoverRecursive(Control root, Action onChanged)
    {
        root.MouseEnter += (_, _) => onChanged();
        root.MouseLeave += (_, _) => onChanged();

        foreach (Control c in root.Controls)
            WireHoverRecursive(c, onChanged);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // When called off the UI thread, disposal is posted to the UI thread and this call
            // returns at once. Any errors there are swallowed.
            if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(() =>
                    {
                        try { components?.Dispose(); base.Dispose(true); }
                        catch { }
                    }));
                }
                catch { }

                return;
            }

            components?.Dispose();
        }

        base.Dispose(disposing);
    }

    // =========================
    // レイアウト
    // =========================

    private System.ComponentModel.IContainer? components = null;
    private TableLayoutPanel tlRoot;
    private Panel pnlHeader;
    internal Label lblConn;
    private Label lblTitle;
    private Panel pnlBody;
    private TableLayoutPanel tlButtons;
    private Panel pnlHighCard;
    private TableLayoutPanel tlHighCard;
    private Label lblHighTitle;
    private Label lblHighDesc;
    private Panel pnlLowCard;
    private TableLayoutPanel tlLowCard;
    private Label lblLowTitle;
    private Label lblLowDesc;
    private Panel pnlBottom;
    private TableLayoutPanel tlBottom;
    private Button btnCancel;

    /// <summary>
    /// The root table has three rows: a 29 px header, a body that fills the rest, and a 56 px
    /// footer. The cards split the body 50/50, and cancel sits in the footer's fixed 140 px middle
    /// column, which centres it. The texts set here are defaults that ApplyUiTextCore replaces.
    /// </summary>
    private void InitializeComponent()
    {
        tlRoot = new TableLayoutPanel();
        pnlHeader = new Panel();
        lblTitle = new Label();
        lblConn = new Label();
        pnlBody = new Panel();
        tlButtons = new TableLayoutPanel();
        pnlHighCard = new Panel();
        tlHighCard = new TableLayoutPanel();
        lblHighTitle = new Label();
        lblHighDesc = new Label();
        pnlLowCard = new Panel();
        tlLowCard = new TableLayoutPanel();
        lblLowTitle = new Label();
        lblLowDesc = new Label();
        pnlBottom = new Panel();
        tlBottom = new TableLayoutPanel();
        btnCancel = new Button();
        tlRoot.SuspendLayout();
        pnlHeader.SuspendLayout();
        pnlBody.SuspendLayout();
        tlButtons.SuspendLayout();
        pnlHighCard.SuspendLayout();
        tlHighCard.SuspendLayout();
        pnlLowCard.SuspendLayout();
        tlLowCard.SuspendLayout();
        pnlBottom.SuspendLayout();
        tlBottom.SuspendLayout();
        SuspendLayout();
        //
        // tlRoot
        //
        tlRoot.BackColor = Color.FromArgb(245, 245, 245);
        tlRoot.ColumnCount = 1;
        tlRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlRoot.Controls.Add(pnlHeader, 0, 0);
        tlRoot.Controls.Add(pnlBody, 0, 1);
        tlRoot.Controls.Add(pnlBottom, 0, 2);
        tlRoot.Dock = DockStyle.Fill;
        tlRoot.ForeColor = Color.FromArgb(32, 32, 32);
        tlRoot.Location = new Point(0, 0);
        tlRoot.Margin = new Padding(0);
        tlRoot.Name = "tlRoot";
        tlRoot.RowCount = 3;
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 56F));
        tlRoot.Size = new Size(620, 320);
        tlRoot.TabIndex = 0;
        //
        // pnlHeader
        //
        pnlHeader.BackColor = Color.FromArgb(247, 250, 252);
        pnlHeader.Controls.Add(lblTitle);
        pnlHeader.Controls.Add(lblConn);
        pnlHeader.Dock = DockStyle.Fill;
        pnlHeader.ForeColor = Color.FromArgb(32, 32, 32);
        pnlHeader.Location = new Point(0, 0);
        pnlHeader.Margin = new Padding(0);
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Padding = new Padding(6, 0, 6, 0);
        pnlHeader.Size = new Size(620, 29);
        pnlHeader.TabIndex = 0;
        pnlHeader.Tag = "bar:header";
        //
        // lblTitle
        //
        lblTitle.AutoEllipsis = true;
        lblTitle.BackColor = Color.FromArgb(247, 250, 252);
        lblTitle.Dock = DockStyle.Fill;
        lblTitle.ForeColor = Color.FromArgb(32, 32, 32);
        lblTitle.Location = new Point(226, 0);
        lblTitle.Margin = new Padding(0);
        lblTitle.Name = "lblTitle";
        lblTitle.Padding = new Padding(6, 0, 6, 0);
        lblTitle.Size = new Size(388, 29);
        lblTitle.TabIndex = 1;
        lblTitle.Tag = "bar:header";
        lblTitle.Text = "グラフ取得モード選択";
        lblTitle.TextAlign = ContentAlignment.MiddleLeft;
        //
        // lblConn
        //
        lblConn.AutoEllipsis = true;
        lblConn.BackColor = Color.FromArgb(247, 250, 252);
        lblConn.Dock = DockStyle.Left;
        lblConn.ForeColor = Color.FromArgb(32, 32, 32);
        lblConn.Location = new Point(6, 0);
        lblConn.Margin = new Padding(0);
        lblConn.Name = "lblConn";
        lblConn.Padding = new Padding(6, 0, 6, 0);
        lblConn.Size = new Size(220, 29);
        lblConn.TabIndex = 0;
        lblConn.Tag = "bar:header role:conn";
        lblConn.Text = "(未接続)";
        lblConn.TextAlign = ContentAlignment.MiddleLeft;
        //
        // pnlBody
        //
        pnlBody.BackColor = Color.FromArgb(245, 245, 245);
        pnlBody.Controls.Add(tlButtons);
        pnlBody.Dock = DockStyle.Fill;
        pnlBody.ForeColor = Color.FromArgb(32, 32, 32);
        pnlBody.Location = new Point(0, 29);
        pnlBody.Margin = new Padding(0);
        pnlBody.Name = "pnlBody";
        pnlBody.Padding = new Padding(12);
        pnlBody.Size = new Size(620, 235);
        pnlBody.TabIndex = 1;
        //
        // tlButtons
        //
        tlButtons.BackColor = Color.FromArgb(245, 245, 245);
        tlButtons.ColumnCount = 2;
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlButtons.Controls.Add(pnlHighCard, 0, 0);
        tlButtons.Controls.Add(pnlLowCard, 1, 0);
        tlButtons.Dock = DockStyle.Fill;
        tlButtons.ForeColor = Color.FromArgb(32, 32, 32);
        tlButtons.Location = new Point(12, 12);
        tlButtons.Margin = new Padding(0);
        tlButtons.Name = "tlButtons";
        tlButtons.RowCount = 1;
        tlButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlButtons.Size = new Size(596, 211);
        tlButtons.TabIndex = 0;
        //
        // pnlHighCard
        //
        pnlHighCard.BackColor = Color.FromArgb(245, 245, 245);
        pnlHighCard.Controls.Add(tlHighCard);
        pnlHighCard.Cursor = Cursors.Hand;
        pnlHighCard.Dock = DockStyle.Fill;
        pnlHighCard.ForeColor = Color.FromArgb(32, 32, 32);
        pnlHighCard.Location = new Point(0, 0);
        pnlHighCard.Margin = new Padding(0, 0, 8, 0);
        pnlHighCard.Name = "pnlHighCard";
        pnlHighCard.Padding = new Padding(12);
        pnlHighCard.Size = new Size(290, 211);
        pnlHighCard.TabIndex = 0;
        //
        // tlHighCard
        //
        tlHighCard.BackColor = Color.FromArgb(245, 245, 245);
        tlHighCard.ColumnCount = 1;
        tlHighCard.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlHighCard.Controls.Add(lblHighTitle, 0, 0);
        tlHighCard.Controls.Add(lblHighDesc, 0, 1);
        tlHighCard.Dock = DockStyle.Fill;
        tlHighCard.ForeColor = Color.FromArgb(32, 32, 32);
        tlHighCard.Location = new Point(12, 12);
        tlHighCard.Margin = new Padding(0);
        tlHighCard.Name = "tlHighCard";
        tlHighCard.RowCount = 2;
        tlHighCard.RowStyles.Add(new RowStyle(SizeType.Absolute, 102F));
        tlHighCard.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlHighCard.Size = new Size(266, 187);
        tlHighCard.TabIndex = 0;
        //
        // lblHighTitle
        //
        lblHighTitle.BackColor = Color.Transparent;
        lblHighTitle.Dock = DockStyle.Fill;
        lblHighTitle.Font = new Font("Yu Gothic UI", 21.75F, FontStyle.Bold, GraphicsUnit.Point, 128);
        lblHighTitle.ForeColor = Color.FromArgb(32, 32, 32);
        lblHighTitle.Location = new Point(0, 0);
        lblHighTitle.Margin = new Padding(0);
        lblHighTitle.Name = "lblHighTitle";
        lblHighTitle.Padding = new Padding(0, 22, 0, 0);
        lblHighTitle.Size = new Size(266, 102);
        lblHighTitle.TabIndex = 0;
        lblHighTitle.Text = "高速サンプリング";
        lblHighTitle.TextAlign = ContentAlignment.MiddleCenter;
        lblHighTitle.UseCompatibleTextRendering = true;
        //
        // lblHighDesc
        //
        lblHighDesc.BackColor = Color.Transparent;
        lblHighDesc.Dock = DockStyle.Fill;
        lblHighDesc.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        lblHighDesc.ForeColor = Color.FromArgb(32, 32, 32);
        lblHighDesc.Location = new Point(0, 102);
        lblHighDesc.Margin = new Padding(0);
        lblHighDesc.Name = "lblHighDesc";
        lblHighDesc.Size = new Size(266, 85);
        lblHighDesc.TabIndex = 1;
        lblHighDesc.Text = "グラフデータ取得中は、\r\nドライバステータスの読み取り\r\n（アラーム、インポス等）が無効です。";
        lblHighDesc.TextAlign = ContentAlignment.MiddleCenter;
        //
        // pnlLowCard
        //
        pnlLowCard.BackColor = Color.FromArgb(245, 245, 245);
        pnlLowCard.Controls.Add(tlLowCard);
        pnlLowCard.Cursor = Cursors.Hand;
        pnlLowCard.Dock = DockStyle.Fill;
        pnlLowCard.ForeColor = Color.FromArgb(32, 32, 32);
        pnlLowCard.Location = new Point(306, 0);
        pnlLowCard.Margin = new Padding(8, 0, 0, 0);
        pnlLowCard.Name = "pnlLowCard";
        pnlLowCard.Padding = new Padding(12);
        pnlLowCard.Size = new Size(290, 211);
        pnlLowCard.TabIndex = 1;
        //
        // tlLowCard
        //
        tlLowCard.BackColor = Color.FromArgb(245, 245, 245);
        tlLowCard.ColumnCount = 1;
        tlLowCard.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlLowCard.Controls.Add(lblLowTitle, 0, 0);
        tlLowCard.Controls.Add(lblLowDesc, 0, 1);
        tlLowCard.Dock = DockStyle.Fill;
        tlLowCard.ForeColor = Color.FromArgb(32, 32, 32);
        tlLowCard.Location = new Point(12, 12);
        tlLowCard.Margin = new Padding(0);
        tlLowCard.Name = "tlLowCard";
        tlLowCard.RowCount = 2;
        tlLowCard.RowStyles.Add(new RowStyle(SizeType.Absolute, 102F));
        tlLowCard.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlLowCard.Size = new Size(266, 187);
        tlLowCard.TabIndex = 0;
        //
        // lblLowTitle
        //
        lblLowTitle.BackColor = Color.Transparent;
        lblLowTitle.Dock = DockStyle.Fill;
        lblLowTitle.Font = new Font("Yu Gothic UI", 21.75F, FontStyle.Bold, GraphicsUnit.Point, 128);
        lblLowTitle.ForeColor = Color.FromArgb(32, 32, 32);
        lblLowTitle.Location = new Point(0, 0);
        lblLowTitle.Margin = new Padding(0);
        lblLowTitle.Name = "lblLowTitle";
        lblLowTitle.Padding = new Padding(0, 22, 0, 0);
        lblLowTitle.Size = new Size(266, 102);
        lblLowTitle.TabIndex = 0;
        lblLowTitle.Text = "低速サンプリング";
        lblLowTitle.TextAlign = ContentAlignment.MiddleCenter;
        lblLowTitle.UseCompatibleTextRendering = true;
        //
        // lblLowDesc
        //
        lblLowDesc.BackColor = Color.Transparent;
        lblLowDesc.Dock = DockStyle.Fill;
        lblLowDesc.Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        lblLowDesc.ForeColor = Color.FromArgb(32, 32, 32);
        lblLowDesc.Location = new Point(0, 102);
        lblLowDesc.Margin = new Padding(0);
        lblLowDesc.Name = "lblLowDesc";
        lblLowDesc.Size = new Size(266, 85);
        lblLowDesc.TabIndex = 1;
        lblLowDesc.Text = "グラフデータ取得中も、\r\nすべての機能が有効です。";
        lblLowDesc.TextAlign = ContentAlignment.MiddleCenter;
        //
        // pnlBottom
        //
        pnlBottom.BackColor = Color.FromArgb(245, 245, 245);
        pnlBottom.Controls.Add(tlBottom);
        pnlBottom.Dock = DockStyle.Fill;
        pnlBottom.ForeColor = Color.FromArgb(32, 32, 32);
        pnlBottom.Location = new Point(0, 264);
        pnlBottom.Margin = new Padding(0);
        pnlBottom.Name = "pnlBottom";
        pnlBottom.Size = new Size(620, 56);
        pnlBottom.TabIndex = 2;
        //
        // tlBottom
        //
        tlBottom.BackColor = Color.FromArgb(245, 245, 245);
        tlBottom.ColumnCount = 3;
        tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140F));
        tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlBottom.Controls.Add(btnCancel, 1, 0);
        tlBottom.Dock = DockStyle.Fill;
        tlBottom.ForeColor = Color.FromArgb(32, 32, 32);
        tlBottom.Location = new Point(0, 0);
        tlBottom.Margin = new Padding(0);
        tlBottom.Name = "tlBottom";
        tlBottom.RowCount = 1;
        tlBottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlBottom.Size = new Size(620, 56);
        tlBottom.TabIndex = 0;
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Top;
        btnCancel.BackColor = Color.FromArgb(247, 250, 252);
        btnCancel.FlatAppearance.BorderColor = Color.FromArgb(160, 160, 160);
        btnCancel.FlatAppearance.MouseDownBackColor = Color.FromArgb(232, 235, 237);
        btnCancel.FlatAppearance.MouseOverBackColor = Color.FromArgb(232, 235, 237);
        btnCancel.FlatStyle = FlatStyle.Flat;
        btnCancel.ForeColor = Color.FromArgb(32, 32, 32);
        btnCancel.Location = new Point(240, 12);
        btnCancel.Margin = new Padding(0, 12, 0, 0);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(140, 30);
        btnCancel.TabIndex = 2;
        btnCancel.Tag = "theme:border=always";
        btnCancel.Text = "キャンセル";
        btnCancel.UseVisualStyleBackColor = false;
        //
        // GraphModeSelectForm
        //
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = Color.FromArgb(245, 245, 245);
        ClientSize = new Size(620, 320);
        Controls.Add(tlRoot);
        DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float;
        Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "GraphModeSelectForm";
        ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        TabText = "グラフ取得モード選択";
        Text = "グラフ取得モード選択";
        tlRoot.ResumeLayout(false);
        pnlHeader.ResumeLayout(false);
        pnlBody.ResumeLayout(false);
        tlButtons.ResumeLayout(false);
        pnlHighCard.ResumeLayout(false);
        tlHighCard.ResumeLayout(false);
        pnlLowCard.ResumeLayout(false);
        tlLowCard.ResumeLayout(false);
        pnlBottom.ResumeLayout(false);
        tlBottom.ResumeLayout(false);
        ResumeLayout(false);
    }
}
