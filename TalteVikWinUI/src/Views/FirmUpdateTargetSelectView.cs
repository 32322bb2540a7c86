/*
 * Lets the user pick the driver kind whose firmware is to be updated: one button per kind and a
 * cancel button. The kind given as hint (the update view's current target when re-picking) starts
 * focused and outlined, so Enter confirms it. A button click records the choice and closes the
 * window; the FormClosed handler then raises TargetSelected for a recorded choice and
 * CancelRequested otherwise, so closing by any other route also counts as a cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views;

public sealed class FirmUpdateTargetSelectView : DockChildBase
{
    /// <summary>Set by the first select or cancel, so later clicks during closing change nothing.</summary>
    private bool _completed;
    /// <summary>Stays null unless a kind button was clicked, which makes the close report a cancel.</summary>
    private DriverKind? _pendingKind;
    private readonly DriverKind? _hint;

    public event EventHandler<DriverKind>? TargetSelected;
    public event EventHandler? CancelRequested;

    public FirmUpdateTargetSelectView(DriverKind? hint)
    {
        _hint = hint;
        InitializeComponent();

        if (IsInDesignMode)
            return;

        // FormClosed delivers the result, so the window must really close rather than hide.
        HideOnClose = false;

        btnMc200.Click += (_, _) => CompleteSelect(DriverKind.MC200);
        btnMc300.Click += (_, _) => CompleteSelect(DriverKind.MC300);
        btnCancel.Click += (_, _) => CompleteCancel();

        // Every kind other than MC300 is an MC200 family target, so it pre-selects the MC200 button.
        var preselect = _hint switch
        {
            null => null,
            DriverKind.MC300 => btnMc300,
            _ => btnMc200,
        };
        if (preselect != null)
        {
            AcceptButton = preselect;
            ActiveControl = preselect;
        }

        FormClosed += (_, _) =>
        {
            if (_pendingKind is DriverKind kind)
            {
                TargetSelected?.Invoke(this, kind);
                return;
            }

            CancelRequested?.Invoke(this, EventArgs.Empty);
        };
    }

    protected override void ApplyUiTextCore()
    {
        string title = AppText.View_FirmUpdate_TargetSelect_Title;

        Text = title;
        TabText = title;

        lblTitle.Text = title;
        lblDesc.Text = AppText.View_FirmUpdate_TargetSelect_Desc;
        btnMc200.Text = UiText.View_FirmUpdate_TargetSelect_Button_Mc200;
        btnMc300.Text = UiText.View_FirmUpdate_TargetSelect_Button_Mc300;
        btnCancel.Text = AppText.Common_Button_Cancel;
    }

    public override void ApplyThemeCore(UiThemePalette p)
    {
        base.ApplyThemeCore(p);

        // The hinted kind keeps a thicker outline in the palette's hover border colour.
        foreach (var b in new[] { btnMc200, btnMc300 })
        {
            bool hinted = ReferenceEquals(b, AcceptButton);
            b.FlatAppearance.BorderSize = hinted ? 2 : 1;
            if (hinted) b.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
        }
    }

    private void CompleteSelect(DriverKind kind)
    {
        if (_completed)
            return;

        _completed = true;
        _pendingKind = kind;
        Close();
    }

    private void CompleteCancel()
    {
        if (_completed)
            return;

        _completed = true;
        Close();
    }

    // =========================
    // レイアウト
    // =========================

    private TableLayoutPanel tlRoot;
    private Panel pnlHeader;
    private Label lblTitle;
    private Label lblDesc;
    private TableLayoutPanel tlButtons;
    private Button btnMc200;
    private Button btnMc300;
    private TableLayoutPanel tlBottom;
    private Button btnCancel;

    /// <summary>
    /// Four rows: a 29 px header, the description, the two kind buttons side by side, and a 56 px
    /// footer with cancel in its fixed 140 px middle column. Texts here are defaults that
    /// ApplyUiTextCore replaces.
    /// </summary>
    private void InitializeComponent()
    {
        tlRoot = new TableLayoutPanel();
        pnlHeader = new Panel();
        lblTitle = new Label();
        lblDesc = new Label();
        tlButtons = new TableLayoutPanel();
        btnMc200 = new Button();
        btnMc300 = new Button();
        tlBottom = new TableLayoutPanel();
        btnCancel = new Button();
        tlRoot.SuspendLayout();
        pnlHeader.SuspendLayout();
        tlButtons.SuspendLayout();
        tlBottom.SuspendLayout();
        SuspendLayout();
        //
        // tlRoot
        //
        tlRoot.ColumnCount = 1;
        tlRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlRoot.Controls.Add(pnlHeader, 0, 0);
        tlRoot.Controls.Add(lblDesc, 0, 1);
        tlRoot.Controls.Add(tlButtons, 0, 2);
        tlRoot.Controls.Add(tlBottom, 0, 3);
        tlRoot.Dock = DockStyle.Fill;
        tlRoot.Margin = new Padding(0);
        tlRoot.Name = "tlRoot";
        tlRoot.RowCount = 4;
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 29F));
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 56F));
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 56F));
        tlRoot.Size = new Size(480, 260);
        //
        // pnlHeader
        //
        pnlHeader.Controls.Add(lblTitle);
        pnlHeader.Dock = DockStyle.Fill;
        pnlHeader.Margin = new Padding(0);
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Padding = new Padding(6, 0, 6, 0);
        pnlHeader.Tag = "bar:header";
        //
        // lblTitle
        //
        lblTitle.AutoEllipsis = true;
        lblTitle.Dock = DockStyle.Fill;
        lblTitle.Margin = new Padding(0);
        lblTitle.Name = "lblTitle";
        lblTitle.Padding = new Padding(6, 0, 6, 0);
        lblTitle.Tag = "bar:header";
        lblTitle.Text = "ファームウェア更新対象の選択";
        lblTitle.TextAlign = ContentAlignment.MiddleLeft;
        //
        // lblDesc
        //
        lblDesc.Dock = DockStyle.Fill;
        lblDesc.Margin = new Padding(12, 0, 12, 0);
        lblDesc.Name = "lblDesc";
        lblDesc.Text = "更新するドライバを選択してください。";
        lblDesc.TextAlign = ContentAlignment.MiddleCenter;
        //
        // tlButtons
        //
        tlButtons.ColumnCount = 2;
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlButtons.Controls.Add(btnMc200, 0, 0);
        tlButtons.Controls.Add(btnMc300, 1, 0);
        tlButtons.Dock = DockStyle.Fill;
        tlButtons.Margin = new Padding(0);
        tlButtons.Name = "tlButtons";
        tlButtons.Padding = new Padding(12, 0, 12, 0);
        tlButtons.RowCount = 1;
        tlButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        //
        // btnMc200 / btnMc300
        //
        foreach (var b in new[] { btnMc200, btnMc300 })
        {
            b.Cursor = Cursors.Hand;
            b.Dock = DockStyle.Fill;
            b.FlatStyle = FlatStyle.Flat;
            b.Font = new Font("Yu Gothic UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 128);
            b.Tag = "theme:border=always";
            b.UseVisualStyleBackColor = false;
        }
        btnMc200.Margin = new Padding(0, 0, 6, 0);
        btnMc200.Name = "btnMc200";
        btnMc200.TabIndex = 0;
        btnMc200.Text = "MC200";
        btnMc300.Margin = new Padding(6, 0, 0, 0);
        btnMc300.Name = "btnMc300";
        btnMc300.TabIndex = 1;
        btnMc300.Text = "MC300";
        //
        // tlBottom
        //
        tlBottom.ColumnCount = 3;
        tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140F));
        tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        tlBottom.Controls.Add(btnCancel, 1, 0);
        tlBottom.Dock = DockStyle.Fill;
        tlBottom.Margin = new Padding(0);
        tlBottom.Name = "tlBottom";
        tlBottom.RowCount = 1;
        tlBottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        //
        // btnCancel
        //
        btnCancel.Anchor = AnchorStyles.Top;
        btnCancel.FlatStyle = FlatStyle.Flat;
        btnCancel.Margin = new Padding(0, 12, 0, 0);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(140, 30);
        btnCancel.TabIndex = 2;
        btnCancel.Tag = "theme:border=always";
        btnCancel.Text = "キャンセル";
        btnCancel.UseVisualStyleBackColor = false;
        //
        // FirmUpdateTargetSelectView
        //
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = btnCancel;
        ClientSize = new Size(480, 260);
        Controls.Add(tlRoot);
        DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float;
        Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FirmUpdateTargetSelectView";
        ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        TabText = "ファームウェア更新対象の選択";
        Text = "ファームウェア更新対象の選択";
        tlRoot.ResumeLayout(false);
        pnlHeader.ResumeLayout(false);
        tlButtons.ResumeLayout(false);
        tlBottom.ResumeLayout(false);
        ResumeLayout(false);
    }
}
