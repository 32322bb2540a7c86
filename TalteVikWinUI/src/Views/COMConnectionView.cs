/*
 * Serial (COM) connection dialog, the twin of TCPConnectionView: picks a port from the view model's
 * discovered list (last good port first, ports held by other windows already left out) and a baud
 * rate, then raises ConnectRequested with the Serial config. The list is scanned when the dialog
 * loads and again on Rescan. In firmUpdateSingleCom mode the dialog only picks a port for the
 * firmware updater: the model options give way to a pick-a-port hint, OK closes with
 * DialogResult.OK and PickOnlySelectedPortName names the chosen port.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;

namespace TalteVik.WinUI.Views;

public sealed partial class COMConnectionView : DockChildBase
{
    readonly ComConnectionViewModel _viewModel;
    readonly bool _firmUpdateSingleCom;

    // 次回 Load 時のみ、GoToModelチェックを未チェックに戻すフラグです。
    static bool _forceGotoModelUncheckedNextOpen;

    /// <summary>
    /// Cleared by SetUiEnabled while connect input is disabled; ApplyOkState ANDs it with
    /// CanConnect and with the scan not running.
    /// </summary>
    bool _connectUiEnabled = true;

    /// <summary>
    /// Set while the combos are filled from the view model, so their change events are not
    /// written back into it.
    /// </summary>
    bool _syncingFromVm;

    bool _scanning;
    readonly CancellationTokenSource _scanCts = new CancellationTokenSource();

    public event EventHandler? CancelRequested;
    public event EventHandler<EndpointOpenConfig.Serial>? ConnectRequested;

    public bool GoToModelOnConnected => !_firmUpdateSingleCom && chkGotoModel.Checked;

    public bool SkipThisDialogNextTime => !_firmUpdateSingleCom && chkRemoveThisNext.Checked;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool ConnectedOnline { get; internal set; }

    /// <summary>
    /// The port confirmed with OK in firmUpdateSingleCom mode; null until then.
    /// </summary>
    public string? PickOnlySelectedPortName { get; private set; }

    public COMConnectionView(ComConnectionViewModel vm, bool firmUpdateSingleCom)
    {
        InitializeComponent();
        ConnectedOnline = false;
        _viewModel = vm ?? throw new ArgumentNullException(nameof(vm));
        _firmUpdateSingleCom = firmUpdateSingleCom;

        if (_firmUpdateSingleCom)
        {
            // The port picker of the firmware update needs no model options; the hint row tells
            // the user to pick the port instead.
            chkGotoModel.Visible = false;
            chkRemoveThisNext.Visible = false;
        }

        InitializeBindings();
        WireUiLogic();
        ActiveControl = null;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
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
        try { _scanCts.Cancel(); } catch { }

        if (ConnectedOnline && chkRemoveThisNext.Checked)
            _forceGotoModelUncheckedNextOpen = true;

        base.OnFormClosed(e);
    }

    protected override void ApplyUiTextCore()
    {
        if (IsDisposed || Disposing) return;
        if (IsInDesignMode) return;

        if (lblInfo is not null)
            lblInfo.Text = UiText.ComConnection_HeaderInfo;

        SetLeftLabelText(cmbPort, UiText.ComConnection_Label_ComPort);
        SetLeftLabelText(cmbBaud, UiText.ComConnection_Label_BaudRate);

        if (btnRescan is not null)
            btnRescan.Text = UiText.ComConnection_Button_Rescan;

        if (chkGotoModel is not null)
            chkGotoModel.Text = UiText.ConnectionDialog_GotoModel;

        if (lblModelHint is not null)
            lblModelHint.Text = _firmUpdateSingleCom ? AppText.ComConnection_PickOnly_Hint : UiText.ConnectionDialog_ModelHint;

        if (chkRemoveThisNext is not null)
            chkRemoveThisNext.Text = UiText.ConnectionDialog_SkipNextTime;

        if (btnOk is not null) btnOk.Text = AppText.Common_Button_OK;
        if (btnCancel is not null) btnCancel.Text = AppText.Common_Button_Cancel;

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

        _syncingFromVm = true;
        try
        {
            // The port list is rebuilt only when it no longer matches the view model's list, so
            // a plain selection change keeps the open drop-down untouched.
            if (!SameItems(cmbPort.Items, _viewModel.Ports))
            {
                cmbPort.BeginUpdate();
                cmbPort.Items.Clear();
                foreach (var p in _viewModel.Ports)
                    cmbPort.Items.Add(p);
                cmbPort.EndUpdate();
            }

            if (!ReferenceEquals(cmbPort.SelectedItem, _viewModel.SelectedPort))
                cmbPort.SelectedItem = _viewModel.SelectedPort;

            if (cmbBaud.Items.Count != _viewModel.BaudRates.Length)
            {
                cmbBaud.Items.Clear();
                foreach (var b in _viewModel.BaudRates)
                    cmbBaud.Items.Add(b);
            }

            if (!(cmbBaud.SelectedItem is int sel && sel == _viewModel.SelectedBaud))
                cmbBaud.SelectedItem = _viewModel.SelectedBaud;
        }
        finally
        {
            _syncingFromVm = false;
        }

        ApplyOkState();
        UpdateModelOptionColors();
    }

    static bool SameItems(ComboBox.ObjectCollection items, BindingList<SerialPortInfo> ports)
    {
        if (items.Count != ports.Count) return false;
        for (int i = 0; i < ports.Count; i++)
        {
            if (!ReferenceEquals(items[i], ports[i])) return false;
        }
        return true;
    }

    // OK ボタンは接続 UI の有効状態、走査中でないこと、CanConnect で制御します。
    void ApplyOkState()
    {
        if (btnOk is null) return;
        btnOk.Enabled = _connectUiEnabled && !_scanning && _viewModel.CanConnect;
        if (btnRescan is not null)
            btnRescan.Enabled = _connectUiEnabled && !_scanning;
    }

    void SetInitialFocusTarget()
    {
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

    /// <summary>
    /// Rescans the ports through the view model; while it runs OK and Rescan are off. A failed scan
    /// leaves the list as the view model kept it.
    /// </summary>
    async Task RescanPortsAsync()
    {
        if (_scanning || IsDisposed) return;
        _scanning = true;
        ApplyOkState();
        try
        {
            await _viewModel.RefreshPortsAsync(_scanCts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
        }
        finally
        {
            _scanning = false;
            if (!IsDisposed && !Disposing)
                ApplyVmToUi();
        }
    }
}
