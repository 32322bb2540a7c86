/*
 * Binds the view model to the dialog's controls and events: combo picks are written into the view
 * model, and view-model changes come back through RequestUiWork into ApplyVmToUi. OK becomes
 * RequestConnect (or, as the firmware-update port picker, a DialogResult.OK close) and Cancel
 * becomes CancelRequested. Enabling during a connection, model-option colours and UI-thread
 * disposal are handled here too.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views;

public sealed partial class COMConnectionView
{
    void InitializeBindings()
    {
        ApplyVmToUi();

        _viewModel.PropertyChanged += ViewModel_PropertyChanged;

        cmbPort.SelectedIndexChanged += (_, __) =>
        {
            if (_syncingFromVm) return;
            _viewModel.SelectedPort = cmbPort.SelectedItem as SerialPortInfo;
        };
        cmbBaud.SelectedIndexChanged += (_, __) =>
        {
            if (_syncingFromVm) return;
            if (cmbBaud.SelectedItem is int baud)
                _viewModel.SelectedBaud = baud;
        };
    }

    void WireUiLogic()
    {
        btnOk.Click += (_, __) =>
        {
            if (_firmUpdateSingleCom)
            {
                ConfirmPickOnly();
                return;
            }
            _viewModel.RequestConnect();
        };

        btnCancel.Click += (_, __) =>
        {
            if (_firmUpdateSingleCom)
            {
                // Nobody listens for the picker's cancel; it closes itself with Cancel.
                DialogResult = DialogResult.Cancel;
                CancelRequested?.Invoke(this, EventArgs.Empty);
                Close();
                return;
            }
            CancelRequested?.Invoke(this, EventArgs.Empty);
        };

        btnRescan.Click += async (_, __) => await RescanPortsAsync();

        _viewModel.ConnectionRequested += ViewModel_ConnectionRequested;
        _viewModel.ValidationFailed += ViewModel_ValidationFailed;
    }

    void ConfirmPickOnly()
    {
        var port = _viewModel.SelectedPort;
        if (port is null)
        {
            ViewModel_ValidationFailed(this, AppText.Err_Connect_ComPortNotSelected);
            return;
        }

        PickOnlySelectedPortName = port.PortName;
        DialogResult = DialogResult.OK;
        Close();
    }

    void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RequestUiWork(ApplyVmToUi);
    }

    void ViewModel_ConnectionRequested(object? sender, EndpointOpenConfig.Serial config)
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

        cmbPort.Enabled = enabled;
        cmbBaud.Enabled = enabled;

        _connectUiEnabled = enabled;
        ApplyOkState();
    }

    async void COMConnectionView_Load(object? sender, EventArgs e)
    {
        if (_forceGotoModelUncheckedNextOpen)
        {
            if (chkGotoModel is not null)
                chkGotoModel.Checked = false;
            _forceGotoModelUncheckedNextOpen = false;
        }

        // The first scan runs when the dialog opens; the view model puts the last good port first
        // and selects it with its remembered baud.
        if (!IsInDesignMode)
            await RescanPortsAsync();
    }

    void UpdateModelOptionColors()
    {
        if (chkGotoModel is null || chkRemoveThisNext is null || lblModelHint is null)
            return;

        var pal = Theme.Palette;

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
                BeginInvoke(new Action(() => Dispose(true)));
            }
            catch
            {

            }
            return;
        }

        _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        _viewModel.ConnectionRequested -= ViewModel_ConnectionRequested;
        _viewModel.ValidationFailed -= ViewModel_ValidationFailed;
        try { _scanCts.Cancel(); } catch { }
        _scanCts.Dispose();

        components?.Dispose();
        base.Dispose(disposing);
    }
}
