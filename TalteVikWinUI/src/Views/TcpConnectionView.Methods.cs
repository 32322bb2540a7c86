/*
 * Shows TCP connection settings (host, port, no-delay) from a view model and keeps the controls in
 * step with it whenever the language or theme is reapplied. The constructor fills the controls and
 * wires both directions of binding before the dialog is shown. The OK button is enabled only when
 * a local connect-UI flag and the view model's CanConnect are both true. A static flag carries a
 * choice over to the next instance of the dialog, and initial focus is set only after the first
 * show.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.WinUI.Language;

using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;

namespace TalteVik.WinUI.Views;

public sealed partial class TCPConnectionView : DockChildBase
{
    // ViewModel
    readonly TcpConnectionViewModel _viewModel;

    // 次回 Load 時のみ、GoToModelチェックを未チェックに戻すフラグです。
    static bool _forceGotoModelUncheckedNextOpen;

    /// <summary>
    /// Cleared by SetUiEnabled while connect input is disabled; ApplyOkState ANDs it with
    /// CanConnect, so OK stays off even when the input is valid.
    /// </summary>
    bool _connectUiEnabled = true;

    public event EventHandler? CancelRequested;
    public event EventHandler<EndpointOpenConfig.Tcp>? ConnectRequested;

    public bool GoToModelOnConnected => chkGotoModel.Checked;

    public bool SkipThisDialogNextTime => chkRemoveThisNext.Checked;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool ConnectedOnline { get; internal set; }

    public TCPConnectionView(TcpConnectionViewModel viewModel)
    {
        InitializeComponent();
        ConnectedOnline = false;
        _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        InitializeBindings();
        WireUiLogic();
        ActiveControl = null;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // BeginInvoke followed by Task.Yield runs the focus step only after queued messages are
        // handled; disposal is checked before and after the yield because the form may close in
        // between.
        BeginInvoke(new Action(async () =>
        {
            if (IsDisposed || Disposing) return;
            await Task.Yield();
            if (IsDisposed || Disposing) return;
            SetInitialFocusTarget();
        }));
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The flag is set only when the connection went online and skip-next was checked; the next
        // instance's Load handler reads it and then clears it.
        if (ConnectedOnline && chkRemoveThisNext.Checked)
            _forceGotoModelUncheckedNextOpen = true;

        base.OnFormClosed(e);
    }

    protected override void ApplyUiTextCore()
    {
        if (IsDisposed || Disposing) return;
        if (IsInDesignMode) return;

        SetLeftLabelText(txtHost, UiText.TcpConnection_Label_Host);
        SetLeftLabelText(nudPort, UiText.TcpConnection_Label_Port);

        if (chkNoDelay is not null)
            chkNoDelay.Text = UiText.TcpConnection_Check_NoDelay;

        if (chkGotoModel is not null)
            chkGotoModel.Text = UiText.ConnectionDialog_GotoModel;

        if (lblModelHint is not null)
            lblModelHint.Text = UiText.ConnectionDialog_ModelHint;

        if (chkRemoveThisNext is not null)
            chkRemoveThisNext.Text = UiText.ConnectionDialog_SkipNextTime;

        ApplyVmToUi();
    }

    public override void ApplyThemeCore(UiThemePalette p)
    {
        base.ApplyThemeCore(p);
        ApplyVmToUi();
    }


    // --------------------------------------------------------------------
    // UI に ViewModel 値を反映する
    // --------------------------------------------------------------------
    void ApplyVmToUi()
    {
        if (IsDisposed || Disposing) return;
        // Each control is written only when its value differs, because every write raises a change
        // event that pushes the value back into the view model and raises PropertyChanged again.
        if (!string.Equals(txtHost.Text, _viewModel.Host, StringComparison.Ordinal))
            txtHost.Text = _viewModel.Host;

        // The decimal is truncated by the cast; nudPort accepts only 1 to 65535, so a view-model
        // port outside that range makes the assignment throw.
        if ((int)nudPort.Value != _viewModel.Port)
            nudPort.Value = _viewModel.Port;

        if (chkNoDelay.Checked != _viewModel.NoDelay)
            chkNoDelay.Checked = _viewModel.NoDelay;

        ApplyOkState();
        UpdateModelOptionColors();
    }

    // OK ボタンは接続 UI の有効状態と CanConnect で制御します。
    void ApplyOkState()
    {
        if (btnOk is null) return;
        btnOk.Enabled = _connectUiEnabled && _viewModel.CanConnect;
    }

    // --------------------------------------------------------------------
    // フォーカス
    // --------------------------------------------------------------------
    void SetInitialFocusTarget()
    {
        // OK is preferred, then Cancel; when neither can be selected (for example, OK disabled
        // because CanConnect is false and Cancel unavailable), focus falls back to the form
        // itself.
        Control? target = btnOk is not null && btnOk.CanSelect
            ? btnOk
            : (btnCancel is not null && btnCancel.CanSelect ? btnCancel : null);

        if (target is not null)
        {
            ActiveControl = target;
            target.Select();
        }
        else
        {
            ActiveControl = null;
            Select();
        }
    }
}
