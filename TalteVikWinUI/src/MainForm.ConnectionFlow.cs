/*
 * Chains the startup connection, the connection method wizard, its serial and TCP child dialogs,
 * firmware update and offline mode. ShowComConnectionView either replays the last endpoint or
 * opens the wizard. Picking a transport hides the wizard and opens a child dialog, and that
 * dialog's FormClosed decides the outcome. On success the wizard is finished and closed; otherwise
 * it is shown again. The owner's three modal dialog fields record which dialog is open, and
 * SetComDialogModal locks or unlocks the main UI to match. A child sets its field before it is
 * shown and clears it on close before the wizard comes back.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Views;

namespace TalteVik.WinUI
{
    partial class MainForm
    {
        /// <summary>
        /// 连接流程协调器：集中管理启动连接、连接向导与各连接子对话框（COM/TCP）的串联。
        /// </summary>
        private sealed partial class ConnectionFlowCoordinator
        {
            private readonly MainForm _o;
            public ConnectionFlowCoordinator(MainForm owner) { _o = owner; }

            /// <summary>
            /// If any connection dialog is already open, it gets focus and no new wizard is built.
            /// </summary>
            public async void ShowComConnectionView(bool startupAuto = false)
            {
                if (_o._modalConnMethodDialog is { IsDisposed: false } || _o._modalComDialog is { IsDisposed: false } || _o._modalTcpDialog is { IsDisposed: false })
                {
                    if (_o._modalConnMethodDialog is { IsDisposed: false }) _o._modalConnMethodDialog.Focus();
                    else if (_o._modalComDialog is { IsDisposed: false }) _o._modalComDialog.Focus();
                    else if (_o._modalTcpDialog is { IsDisposed: false }) _o._modalTcpDialog.Focus();
                    return;
                }

                // Exchange returns 1 while another open is running, so re-entrant calls return at
                // once; the finally block resets the flag.
                if (Interlocked.Exchange(ref _o._atomic.ConnectWizardOpening, 1) == 1) return;

                try
                {
                    // Holding Shift skips the auto-connect and forces the wizard.
                    bool forceDialog = (ModifierKeys & Keys.Shift) == Keys.Shift;
                    // A true result means a connection attempt has started, so no wizard is shown.
                    if (TryAutoConnectFromLastEndpoint(forceDialog, _o._autoConnectGoToModel)) return;

                    var view = new ConnectionMethodSelectView { HideOnClose = false };
                    _o._modalConnMethodDialog = view;

                    // Fixed when the wizard opens: cancel leads to offline only on a startup call,
                    // while offline, and when `_closeSelfIfComCancelled` is false; when it is true
                    // (a window from File > New connection) cancel closes that window instead.
                    bool cancelToOffline = startupAuto && !_o._isOnline && !_o._closeSelfIfComCancelled;
                    bool cancelClosesSelf = startupAuto && !_o._isOnline && _o._closeSelfIfComCancelled;
                    bool requestOfflineOnClose = false;
                    bool requestCloseSelfOnClose = false;

                    // Cancel only records the request; offline mode is applied in FormClosed,
                    // after the wizard is gone.
                    view.CancelRequested += (_, __) =>
                    {
                        if (cancelToOffline) requestOfflineOnClose = true;
                        if (cancelClosesSelf) requestCloseSelfOnClose = true;
                        view.Close();
                    };

                    view.SerialComSelected += (_, __) =>
                    {
                        // Hidden rather than closed, so the child dialog can bring it back if the
                        // connection fails.
                        view.Hide();
                        ShowComPortDialogFromWizard(view);
                    };

                    view.EthernetTcpSelected += (_, __) =>
                    {
                        view.Hide();
                        ShowTcpConnectionDialogFromWizard(view);
                    };

                    view.FirmUpdateRequested += (_, __) =>
                    {
                        // The UI lock is released first, and BeginInvoke starts the firmware flow
                        // after this handler returns.
                        SetComDialogModal(false);
                        _o.BeginInvoke(new System.Action(() =>
                        {
                            _ = _o._firmUpdateFlow.ShowFirmUpdateFlowAsync();
                        }));
                    };

                    view.OfflineConfirmed += (_, fw) =>
                    {
                        _ = ApplyOfflineSelectionAsync(fw);
                    };

                    view.FormClosed += (_, __) =>
                    {
                        _o._modalConnMethodDialog = null;
                        // The lock stays on while a child dialog is open, since that dialog still
                        // owns it.
                        bool noOtherModal = (_o._modalComDialog == null || _o._modalComDialog.IsDisposed)
                                            && (_o._modalTcpDialog == null || _o._modalTcpDialog.IsDisposed);
                        if (noOtherModal) SetComDialogModal(false);

                        // Checked again at close, so a connection made in the meantime is not
                        // taken offline.
                        if (requestOfflineOnClose && !_o._isOnline) _ = ApplyOfflineSelectionAsync(null);
                        if (requestCloseSelfOnClose && !_o._isOnline) _o.BeginInvoke(new System.Action(_o.Close));
                    };

                    _o.ShowAsFloat(view);
                    SetComDialogModal(true);
                }
                finally
                {
                    // 打开动作结束后拉低
                    Interlocked.Exchange(ref _o._atomic.ConnectWizardOpening, 0);
                }
            }

            private bool TryAutoConnectFromLastEndpoint(bool forceDialog, bool goToModel)
            {
                // Each guard returns false so the caller falls back to the wizard: Shift held,
                // already online, skip flag not set, or no saved endpoint.
                if (forceDialog) return false;
                if (_o._isOnline) return false;
                if (!_o._skipComDialogNextTime) return false;

                var last = _o._conSession.LastEndpoint;
                if (last == null) return false;

                // Only serial and TCP endpoints are replayed; the transport kind follows the
                // endpoint type.
                if (last is EndpointOpenConfig.Serial or EndpointOpenConfig.Tcp)
                {
                    _o._selectedTransport = last is EndpointOpenConfig.Serial ? TransportKind.SerialCom : TransportKind.EthernetTcp;
                    _o._offlineFirmwareNo = null;
                    _o._conSession.SetRoutingFirmwareOverride(null);
                    // Not awaited: the caller gets true at once, and this path shows no wizard
                    // whether the connection works or not.
                    _ = AutoConnectAsync(last, goToModel);
                    return true;
                }

                return false;
            }

            private void RestoreWizard(ConnectionMethodSelectView? parentWizard)
            {
                if (parentWizard == null || parentWizard.IsDisposed) return;
                try
                {
                    // A wizard with no DockPanel is floated again; a docked one only needs Show.
                    if (parentWizard.DockPanel == null) _o.ShowAsFloat(parentWizard);
                    else parentWizard.Show();

                    parentWizard.Activate();
                    parentWizard.BringToFront();
                }
                catch { }
            }

            private void FinishWizardOnConnected(ConnectionMethodSelectView? parentWizard, bool skipNextTime, bool goToModel)
            {
                // Kept in memory for the next Connect press: the skip flag enables
                // TryAutoConnectFromLastEndpoint, and goToModel chooses its read mode.
                _o._skipComDialogNextTime = skipNextTime;
                _o._autoConnectGoToModel = goToModel;

                if (goToModel)
                {
                    _o.SetInitialModelDecisionPending(true);
                    _o.RequestEnsureFullReadWhenModelViewClosed();
                }

                // Callers pass the wizard they came from, so it is assumed non-null here.
                parentWizard!.MarkCompleted();
                try { parentWizard.Close(); } catch { }
                SetComDialogModal(false);

                // Defer out of dialog close stack
                if (goToModel)
                {
                    try
                    {
                        _o.BeginInvoke(new System.Action(() =>
                        {
                            if (_o.IsDisposed) return;
                            // Passing true keeps the splash at start, unlike the auto-connect
                            // path.
                            _ = _o.ShowModelViewAsync(true);
                        }));
                    }
                    catch { }
                }
                else
                    _o._helpFlow.RequestShowStartupGuideIfNeeded();
            }

            private void ShowWizardChildDialog(
                ConnectionMethodSelectView? parentWizard,
                DockChildBase dialog,
                Action setModalRef,
                Action clearModalRef,
                Func<bool> getConnectedOnline,
                Func<bool> getSkipNextTime,
                Func<bool> getGoToModel)
            {
                setModalRef();

                // On close the connection result is read before the modal field is cleared. An
                // exception from any getter counts as false, so a failed read restores the wizard.
                dialog.FormClosed += (_, __) =>
                {
                    bool connected = false;
                    try { connected = getConnectedOnline(); } catch { }
                    clearModalRef();

                    if (connected)
                    {
                        bool skip = false;
                        bool goModel = false;
                        try { skip = getSkipNextTime(); } catch { }
                        try { goModel = getGoToModel(); } catch { }
                        FinishWizardOnConnected(parentWizard, skip, goModel);
                    }
                    else
                    {
                        RestoreWizard(parentWizard);
                        // The wizard is modal again, so the lock that was released is applied once
                        // more.
                        SetComDialogModal(true);
                    }
                };

                _o.ShowAsFloat(dialog);
                SetComDialogModal(true);
            }

            private void ShowWizardChildDialogFromWizardCore<TDialog>(ConnectionMethodSelectView parentWizard, Func<TDialog?> getExisting, Action onOpen, Action<TDialog> setModalRef, Action clearModalRef, Func<TDialog> createDialog, Action<TDialog> wireCancel, Func<TDialog, bool> getConnectedOnline, Func<TDialog, bool> getSkipNextTime, Func<TDialog, bool> getGoToModel) where TDialog : DockChildBase
            {
                var existing = getExisting();
                // A second request is dropped while a dialog of the same kind is still open.
                if (existing != null && !existing.IsDisposed) return;

                // Order: state reset, dialog built, cancel wired, then ShowWizardChildDialog sets
                // the modal field and shows it.
                onOpen();

                var dialog = createDialog();
                wireCancel(dialog);

                ShowWizardChildDialog(
                    parentWizard,
                    dialog,
                    setModalRef: () => setModalRef(dialog),
                    clearModalRef: clearModalRef,
                    getConnectedOnline: () => getConnectedOnline(dialog),
                    getSkipNextTime: () => getSkipNextTime(dialog),
                    getGoToModel: () => getGoToModel(dialog));
            }

            private void ShowTcpConnectionDialogFromWizard(ConnectionMethodSelectView parentWizard)
            {
                ShowWizardChildDialogFromWizardCore(
                    parentWizard,
                    getExisting: () => _o._modalTcpDialog,
                    onOpen: () =>
                    {
                        _o._selectedTransport = TransportKind.EthernetTcp;
                        // A newly chosen transport clears any offline firmware and its routing
                        // override.
                        _o._offlineFirmwareNo = null;
                        _o._conSession.SetRoutingFirmwareOverride(null);
                    },
                    setModalRef: (v) => _o._modalTcpDialog = v,
                    clearModalRef: () => _o._modalTcpDialog = null,
                    createDialog: () =>
                    {
                        var last = _o._conSession.LastEndpoint as EndpointOpenConfig.Tcp;
                        // When in-use ports are excluded, the view model asks the fleet for port
                        // names connected under `_sessionId`; otherwise it gets no provider.
                        var vm = _o._excludePortsInUseOnComDialog ? new TcpConnectionViewModel(last, endpointsInUseQuery: () => _o._fleet.GetConnectedPortNames(_o._sessionId)) : new TcpConnectionViewModel(last, endpointsInUseQuery: null);

                        var view = new TCPConnectionView(vm) { HideOnClose = false };
                        view.ConnectRequested += async (_, config) =>
                        {
                            // ConnectedOnline is the flag the close handler reads to choose
                            // between finishing and restoring the wizard.
                            await RunDialogConnectAsync(view, config, view.GoToModelOnConnected, view.SetUiEnabled, onConnected: () => view.ConnectedOnline = true, onFailed: () => view.ConnectedOnline = false);
                        };
                        return view;
                    },
                    wireCancel: (v) => v.CancelRequested += (_, __) => v.Close(),
                    getConnectedOnline: (v) => v.ConnectedOnline,
                    getSkipNextTime: (v) => v.SkipThisDialogNextTime,
                    getGoToModel: (v) => v.GoToModelOnConnected);
            }

            private void ShowComPortDialogFromWizard(ConnectionMethodSelectView parentWizard)
            {
                ShowWizardChildDialogFromWizardCore(
                    parentWizard,
                    getExisting: () => _o._modalComDialog,
                    onOpen: () =>
                    {
                        _o._selectedTransport = TransportKind.SerialCom;
                        _o._offlineFirmwareNo = null;
                        _o._conSession.SetRoutingFirmwareOverride(null);
                    },
                    setModalRef: (v) => _o._modalComDialog = v,
                    clearModalRef: () => _o._modalComDialog = null,
                    createDialog: () =>
                    {
                        var vm = _o._excludePortsInUseOnComDialog ? new ComConnectionViewModel(new SystemSerialPortDiscovery(), portsInUseQuery: () => _o._fleet.GetConnectedPortNames(_o._sessionId)) : new ComConnectionViewModel(new SystemSerialPortDiscovery(), portsInUseQuery: null);

                        var view = new COMConnectionView(vm, false) { HideOnClose = false };
                        view.ConnectRequested += async (_, config) =>
                        {
                            // Only a successful serial connection is remembered by the view model,
                            // before the online flag is set.
                            await RunDialogConnectAsync(view, config, view.GoToModelOnConnected, view.SetUiEnabled, onConnected: () => { vm.RememberSuccessfulConnection(config); view.ConnectedOnline = true; }, onFailed: () => view.ConnectedOnline = false);
                        };
                        return view;
                    },
                    wireCancel: (v) => v.CancelRequested += (_, __) => v.Close(),
                    getConnectedOnline: (v) => v.ConnectedOnline,
                    getSkipNextTime: (v) => v.SkipThisDialogNextTime,
                    getGoToModel: (v) => v.GoToModelOnConnected);
            }

            private void SetComDialogModal(bool modal)
            {
                _o.UpdateUiLockState(modal);
            }

            private async Task<bool> ConnectEndpointAsync(EndpointOpenConfig config, bool goToModel)
            {
                // goToModel true requests a full read after connecting; otherwise only the level 1
                // handshake.
                var mode = goToModel ? PostConnectReadMode.Full : PostConnectReadMode.Minimal;
                return await _o._conSession.ConnectAsync(config, mode, CancellationToken.None).ConfigureAwait(true);
            }

            private async Task RunDialogConnectAsync(System.Windows.Forms.Form dialog, EndpointOpenConfig config, bool goToModel, System.Action<bool> setUiEnabled, System.Action onConnected, System.Action onFailed)
            {
                // The dialog's inputs are disabled for the whole attempt and enabled again in
                // finally.
                if (dialog.IsDisposed) return;
                setUiEnabled(false);

                string lastError = "";
                // Keeps the last trimmed error text raised during this attempt; a null message
                // becomes empty.
                EventHandler<string>? handler = (_, msg) => lastError = (msg ?? "").Trim();

                try
                {
                    _o._conSession.ErrorOccurred += handler;

                    bool ok = await ConnectEndpointAsync(config, goToModel).ConfigureAwait(true);
                    if (!ok)
                    {
                        // Failure disconnects to release a partial session, and a warning appears
                        // only if the session reported an error text.
                        try { await _o._conSession.DisconnectAsync(CancellationToken.None).ConfigureAwait(true); } catch { }
                        if (lastError.Length != 0) MessageBox.Show(dialog, lastError, AppText.Dialog_Title_ConnectFailed, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        onFailed();
                        return;
                    }

                    onConnected();
                    // onConnected runs before Close, so FormClosed already sees ConnectedOnline
                    // true. A form ignores Close while another modal form is up, such as the
                    // firmware warning shown during the connect, so Close is tried again until the
                    // dialog has closed.
                    dialog.Close();
                    while (!dialog.IsDisposed)
                    {
                        await Task.Delay(100).ConfigureAwait(true);
                        dialog.Close();
                    }
                }
                finally
                {
                    try { _o._conSession.ErrorOccurred -= handler; } catch { }
                    // Unsubscribed so later session errors no longer reach this dialog; a closed
                    // and disposed dialog is not touched.
                    if (!dialog.IsDisposed) setUiEnabled(true);
                }
            }

            private async Task<bool> AutoConnectAsync(EndpointOpenConfig config, bool goToModel)
            {
                bool ok = await ConnectEndpointAsync(config, goToModel).ConfigureAwait(true);
                if (!ok)
                {
                    try { await _o._conSession.DisconnectAsync(CancellationToken.None); } catch { }
                    return false;
                }
                // Same follow-up as FinishWizardOnConnected, but awaited here with the splash not
                // kept.
                if (goToModel)
                {
                    _o.SetInitialModelDecisionPending(true);
                    _o.RequestEnsureFullReadWhenModelViewClosed();
                    await _o.ShowModelViewAsync(false);
                }
                _o._helpFlow.RequestShowStartupGuideIfNeeded();
                return true;
            }

            private async Task ApplyOfflineSelectionAsync(string? firmwareNo)
            {
                // Errors while stopping are ignored so offline mode is applied anyway.
                try { await _o.SafeDisconnectAsync(); } catch { }

                _o._conSession.SetConnectedOnlineForUi(false);
                // The firmware number also becomes the routing override (when it parses); a null
                // value, as on the cancel path, shows the offline footer text.
                _o._offlineFirmwareNo = firmwareNo;
                _o._conSession.SetRoutingFirmwareOverride(FirmwareVersion.TryParse(_o._offlineFirmwareNo ?? "", out var fw) ? fw : null);

                _o.BeginInvoke(new System.Action(() =>
                {
                    _o.lblVersionValue.Text = _o._offlineFirmwareNo ?? UiText.Footer_Offline;
                }));

                // The transport mode becomes Offline, which the header text, the File menu and the
                // graph flow read.
                _o._selectedTransport = TransportKind.Offline;

                // Lock states and the open views (the parameter grid follows the routing firmware)
                // are recomputed from the new offline state before the UI lock is released.
                _o.ApplyUiLockState();
                _o.RebuildOpenChildViewsForConnectionContext();

                SetComDialogModal(false);
            }
        }
    }
}
