/*
 * Binds the view model to the dialog's controls and events: control edits are written into the
 * view model, and view-model changes come back through RequestUiWork into ApplyVmToUi. OK and
 * Cancel become RequestConnect and CancelRequested. A connection request is forwarded as
 * ConnectRequested with its Tcp config, and a validation failure shows a warning box. Enabling
 * during a connection, model-option colours and UI-thread disposal are handled here too.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views;

public sealed partial class TCPConnectionView
{
    void InitializeBindings()
    {
        // Initial values are assigned before the change handlers are attached, so these writes do
        // not echo back into the view model.
        txtHost.Text = _viewModel.Host;
        nudPort.Value = _viewModel.Port;
        chkNoDelay.Checked = _viewModel.NoDelay;

        _viewModel.PropertyChanged += ViewModel_PropertyChanged;

        txtHost.TextChanged += (_, __) => _viewModel.Host = txtHost.Text;
        nudPort.ValueChanged += (_, __) => _viewModel.Port = (int)nudPort.Value;
        chkNoDelay.CheckedChanged += (_, __) => _viewModel.NoDelay = chkNoDelay.Checked;
    }

    void WireUiLogic()
    {
        btnOk.Click += (_, __) => _viewModel.RequestConnect();

        btnCancel.Click += (_, __) =>
        {
            CancelRequested?.Invoke(this, EventArgs.Empty);
        };

        _viewModel.ConnectionRequested += ViewModel_ConnectionRequested;
        _viewModel.ValidationFailed += ViewModel_ValidationFailed;
    }

    void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Every property change reapplies all three values; the comparisons in ApplyVmToUi stop
        // this from looping back through the control handlers.
        RequestUiWork(ApplyVmToUi);
    }

    void ViewModel_ConnectionRequested(object? sender, EndpointOpenConfig.Tcp config)
    {
        ConnectRequested?.Invoke(this, config);
    }

    void ViewModel_ValidationFailed(object? sender, string message)
    {
        MessageBox.Show(
            this,
            message,
            AppText.Dialog_Title_ConnectionError,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
    }

    internal void SetUiEnabled(bool enabled)
    {
        btnCancel.Enabled = true; // 常に有効

        txtHost.Enabled = enabled;
        nudPort.Enabled = enabled;
        chkNoDelay.Enabled = enabled;

        // Stored so that later ApplyOkState calls, triggered by view-model changes, keep OK
        // disabled until enabled again.
        _connectUiEnabled = enabled;
        ApplyOkState();
    }

    void TCPConnectionView_Load(object? sender, EventArgs e)
    {
        if (_forceGotoModelUncheckedNextOpen)
        {
            if (chkGotoModel is not null)
                chkGotoModel.Checked = false;
            _forceGotoModelUncheckedNextOpen = false;
        }
    }

    void UpdateModelOptionColors()
    {
        if (chkGotoModel is null || chkRemoveThisNext is null || lblModelHint is null)
            return;

        var pal = Theme.Palette;

        // These controls carry the theme:ignore tag, so their colours are set here instead,
        // choosing All_Fore or Disabled_Fore according to IsEffectivelyEnabled.
        static void SetCb(CheckBox cb, in UiThemePalette pal)
            => cb.ForeColor = IsEffectivelyEnabled(cb) ? pal.All_Fore : pal.Disabled_Fore;

        static void SetLbl(Label lbl, in UiThemePalette pal)
            => lbl.ForeColor = IsEffectivelyEnabled(lbl) ? pal.All_Fore : pal.Disabled_Fore;

        SetCb(chkGotoModel, pal);
        SetCb(chkRemoveThisNext, pal);
        SetLbl(lblModelHint, pal);
    }

    protected override void Dispose(bool disposing)
    {
        if (!disposing)
        {
            base.Dispose(false);
            return;
        }

        // WinForms のメインスレッドで消化し、UI スレッド上で Dispose を実行する。
        if (!IsInDesignMode && IsHandleCreated && InvokeRequired)
        {
            try
            {
                // Dispose(true) is posted to the UI thread and this call returns at once, so the
                // disposal itself runs later on that thread.
                BeginInvoke(new Action(() => Dispose(true)));
            }
            catch
            {

            }
            return;
        }

        // Reached on the UI thread, in design mode, or before a handle exists.
        components?.Dispose();
        base.Dispose(disposing);
    }
}
