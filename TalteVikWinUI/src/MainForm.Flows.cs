/*
 * Coordinates several MainForm sub-flows. Each one is a nested class that holds the owning form as
 * _o and reads and writes its fields directly. The Wi-Fi offline flow pins a routing firmware
 * version on the connection session, disconnects, and then refreshes the header, buttons and child
 * views. The firmware update flow chains three floating views: a serial port picker whose result
 * arrives through a TaskCompletionSource, a drive-kind picker, and the update view, whose
 * view-model callbacks enter and leave a firmware-update scope kept in _o._atomic.FwScope. The
 * graph flow checks connection state and firmware version, then opens a mode chooser or a graph
 * view, and the parameter coordinator keeps an offline value snapshot and footer status helpers.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Drivers;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace TalteVik.WinUI
{
    /// <summary>
    ///
    ///   WinFormsアプリケーションのメイン空間。
    ///
    /// </summary>
    public partial class MainForm : Form, IThemeAware
    {

        // =============================================================== NESTED TYPES
        /// <summary>
        /// Wi-Fi 時のルーティングFW上書きなど、移動先テーブル接続フローの調停。
        /// </summary>
        private sealed partial class ConnectionFlowCoordinator
        {
            /// <summary>
            /// Switches the form into offline Wi-Fi routing mode. The routing firmware override is
            /// set before the disconnect, so the header refresh and rebuilt child views that follow
            /// see the offline version. Example: firmwareNo " 4.10.02 " is trimmed and used if it
            /// parses. Null or blank input uses the literal "4.00.00". Non-blank input that fails
            /// to parse takes the fallback from the first TryParse.
            /// </summary>
            public async Task EnterWifiOfflineRoutingTableFlowAsync(string? firmwareNo)
            {
                // Set first so that code reading _selectedTransport, such as the graph flow,
                // treats this state as Wi-Fi offline rather than plain disconnected.
                _o._selectedTransport = TransportKind.Offline;

                // Fallback for non-blank but unparsable firmwareNo: the literal "4.00.00" if it
                // parses, otherwise FirmwareVersion.Default.
                var parsedOverride = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.TryParse(
                    "4.00.00",
                    out var defaultOverride)
                    ? defaultOverride
                    : TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.Default;

                var parsed = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.TryParse(
                    string.IsNullOrWhiteSpace(firmwareNo) ? "4.00.00" : firmwareNo.Trim(),
                    out var routingOverride)
                    ? routingOverride
                    : parsedOverride;

                // The same version is kept on the session and as text. _offlineFirmwareNo is what
                // the version label and the offline graph header show.
                _o._conSession.SetRoutingFirmwareOverride(parsed);
                _o._offlineFirmwareNo = parsed.ToString();
                _o._isOnline = false;

                // A failed disconnect is swallowed so the UI still moves into the offline state
                // below.
                try
                {
                    await _o._conSession.DisconnectAsync();
                }
                catch { /* ignore */ }
                // These refreshes run after the disconnect, so they read the disconnected session
                // together with the override set above.
                _o.RefreshHeaderFromSession(_o._isOnline);
                _o.UpdateOnlineButtons(_o._isOnline);
                _o.UpdateChildHeaderConnectionText();
                _o.RebuildOpenChildViewsForConnectionContext();
                _o.Ui(() => _o.lblVersionValue.Text = _o._offlineFirmwareNo);
                // Passes a factory rather than a fixed string, so the footer text is read from
                // UiText each time the factory is invoked.
                _o._conSession.ReportStatus(new ConnectionSessionStatus(() => TalteVik.WinUI.Language.UiText.Footer_Offline, false));
            }
        }

        /// <summary>
        /// Runs the firmware update flow against a user-chosen serial endpoint. All views float in
        /// the owner's dock panel and are tracked in _firmUpdateView and
        /// _firmUpdateTargetSelectView, so at most one of each is open.
        /// </summary>
        private sealed class FirmUpdateFlowCoordinator
        {
            private readonly MainForm _o;

            public FirmUpdateFlowCoordinator(MainForm owner)
            {
                _o = owner;
            }

            /// <summary>
            /// If an update is running, its view is surfaced and nothing else happens. Otherwise
            /// any idle update view and any target picker are closed, a port is picked, and the
            /// target picker opens with a callback that shows the update view. Cancelling the port
            /// picker ends the flow with nothing opened.
            /// </summary>
            public async Task ShowFirmUpdateFlowAsync()
            {
                if (_o.IsDisposed) return;

                if (_o._firmUpdateView != null && !_o._firmUpdateView.IsDisposed)
                {
                    if (_o._firmUpdateView.IsBusy)
                    {
                        try
                        {
                            // A view that is hidden or detached from a dock panel is shown
                            // floating again before it is activated.
                            if (_o._firmUpdateView.DockState == DockState.Hidden || _o._firmUpdateView.DockPanel == null)
                            {
                                _o._firmUpdateView.Show(_o.dockPanel1, DockState.Float);
                            }
                            _o._firmUpdateView.Activate();
                            _o._firmUpdateView.BringToFront();
                        }
                        catch { /* ignore */ }
                        return;
                    }

                    // Clearing HideOnClose makes Close dispose the idle view instead of hiding it.
                    // The field is then cleared so that ShowFirmUpdateView builds a fresh view.
                    try { _o._firmUpdateView.HideOnClose = false; } catch { /* ignore */ }
                    try { _o._firmUpdateView.Close(); } catch { /* ignore */ }
                    _o._firmUpdateView = null;
                }

                if (_o._firmUpdateTargetSelectView != null && !_o._firmUpdateTargetSelectView.IsDisposed)
                {
                    try { _o._firmUpdateTargetSelectView.Close(); } catch { /* ignore */ }
                    _o._firmUpdateTargetSelectView = null;
                }

                // ConfigureAwait(true) keeps the continuation on the UI thread, which the form and
                // view calls below need.
                var ep = await PickFirmUpdateSerialEndpointAsFloatAsync().ConfigureAwait(true);

                if (ep == null) return;

                _o._firmUpdateSerialHint = ep;
                // Null hint means no kind is preselected. The onSelected lambda captures ep, so
                // the update view opens on the same port. No cancel callback is passed, so
                // cancelling this first pick triggers nothing further here.
                ShowFirmUpdateTargetSelectView(ep, null, kind => ShowFirmUpdateView(ep, kind), null);
            }

            /// <summary>
            /// Opens the update view for one port and drive kind, or only surfaces the existing
            /// one. The view model gets enter and exit callbacks that own the firmware-update scope
            /// stored in _o._atomic.FwScope.
            /// </summary>
            private void ShowFirmUpdateView(EndpointOpenConfig.Serial endpoint, DriverKind kind)
            {
                if (_o.IsDisposed) return;

                if (_o._firmUpdateView != null && !_o._firmUpdateView.IsDisposed)
                {
                    try
                    {
                        _o._firmUpdateView.Activate();
                        _o._firmUpdateView.BringToFront();
                    }
                    catch { /* ignore */ }
                    return;
                }

                var updater = new DriverFirmwareUpdater();

                // vm is declared before it is constructed so that onFirmwareUpdateEndAsync can read
                // vm.TargetKind; that lambda only runs later, after vm is assigned.
                FirmUpdateViewModel vm = null!;
                vm = new FirmUpdateViewModel(
                    updater,
                    endpoint,
                    kind,
                    onFirmwareUpdateStartAsync: async () =>
                    {
                        // Any leftover scope is swapped out atomically and disposed before a new
                        // one is entered, so FwScope holds at most one scope. Disposal errors are
                        // ignored, so entering still proceeds.
                        var prevScope = Interlocked.Exchange(ref _o._atomic.FwScope, null);
                        if (prevScope is not null)
                        {
                            try { await prevScope.DisposeAsync(); }
                            catch { /* ignore */ }
                        }

                        // Entered with CancellationToken.None, so this wait cannot be cancelled
                        // from here.
                        var scope = await _o._conSession.EnterFirmwareUpdateScopeAsync(CancellationToken.None);
                        Interlocked.Exchange(ref _o._atomic.FwScope, scope);
                    },
                    onFirmwareUpdateEndAsync: async () =>
                    {
                        // Exchanging with null means that whichever of this callback and the
                        // FormClosed handler runs first takes the scope and disposes it. The other
                        // one sees null.
                        var scope = Interlocked.Exchange(ref _o._atomic.FwScope, null);
                        if (scope is not null)
                        {
                            try { await scope.DisposeAsync(); }
                            catch { /* ignore */ }
                        }

                        // For the Mc200X2ndRedundancy target only, the session reconnects on the
                        // same endpoint when it lacks a connect result or a driver port. Errors
                        // from that reconnect are swallowed.
                        if (vm.TargetKind == DriverKind.Mc200X2ndRedundancy)
                        {
                            try
                            {
                                if (_o._conSession.CurrentConnectResult is null || _o._conSession.CurrentDriverPort is null)
                                    await _o._conSession.ConnectAsync(endpoint, PostConnectReadMode.Minimal, CancellationToken.None);
                            }
                            catch { /* ignore */ }
                        }
                    }
                );

                // HideOnClose is false so that closing disposes the view and raises FormClosed,
                // which clears the owner field.
                var view = new FirmUpdateView(vm) { HideOnClose = false };
                _o._firmUpdateView = view;

                try
                {
                    view.ApplyThemeCore(UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current));
                    view.SetHeaderConnectionText(vm.ConnText);
                }
                catch { /* ignore */ }

                // Changing the target is refused while vm.IsBusy. The update view is hidden, not
                // closed, so its view model and scope state survive. Both selection and cancel
                // re-show it, floating again if it was detached, and selection first applies the
                // new kind through ChangeTargetKind.
                view.ChangeTargetRequested += (_, __) =>
                {
                    if (view.IsDisposed) return;
                    if (vm.IsBusy) return;

                    try { view.Hide(); } catch { /* ignore */ }
                    ShowFirmUpdateTargetSelectView(
                        endpoint,
                        hint: vm.TargetKind,
                        onSelected: selected =>
                        {
                            if (view.IsDisposed) return;
                            view.ChangeTargetKind(selected);
                            try
                            {
                                if (view.DockState == DockState.Hidden || view.DockPanel == null) view.Show(_o.dockPanel1, DockState.Float);
                                else view.Show();
                                view.Activate();
                                view.BringToFront();
                            }
                            catch { /* ignore */ }
                        },
                        onCancelled: () =>
                        {
                            if (view.IsDisposed) return;
                            try
                            {
                                if (view.DockState == DockState.Hidden || view.DockPanel == null) view.Show(_o.dockPanel1, DockState.Float);
                                else view.Show();
                                view.Activate();
                                view.BringToFront();
                            }
                            catch { /* ignore */ }
                        });
                };

                // Closing by any route clears the owner field and releases a scope that is still
                // held. This covers a view that goes away before onFirmwareUpdateEndAsync runs.
                view.FormClosed += async (_, __) =>
                {
                    _o._firmUpdateView = null;

                    var scope = Interlocked.Exchange(ref _o._atomic.FwScope, null);
                    if (scope is not null)
                    {
                        try { await scope.DisposeAsync(); }
                        catch { /* ignore */ }
                    }
                };

                _o.ShowAsFloat(view);
                view.Activate();
                view.BringToFront();
            }

            /// <summary>
            /// Shows the single drive-kind picker and replaces any open one. When onSelected is
            /// null, a selection opens the update view directly. When onCancelled is null, cancel
            /// does nothing here.
            /// </summary>
            private void ShowFirmUpdateTargetSelectView(
                EndpointOpenConfig.Serial endpoint,
                DriverKind? hint,
                Action<DriverKind>? onSelected,
                Action? onCancelled)
            {
                if (_o.IsDisposed) return;

                if (_o._firmUpdateTargetSelectView != null && !_o._firmUpdateTargetSelectView.IsDisposed)
                {
                    try { _o._firmUpdateTargetSelectView.Close(); } catch { /* ignore */ }
                    _o._firmUpdateTargetSelectView = null;
                }

                // hint is null on the first pick and is the update view's current TargetKind when
                // re-picking.
                var view = new FirmUpdateTargetSelectView(hint) { HideOnClose = false };
                _o._firmUpdateTargetSelectView = view;

                try
                {
                    view.ApplyThemeCore(UiThemeCatalog.BuildCommand(ThemeHub.Instance.Current));
                }
                catch { /* ignore */ }

                view.TargetSelected += (_, kind) =>
                {
                    if (onSelected != null) onSelected(kind);
                    else ShowFirmUpdateView(endpoint, kind);
                };
                view.CancelRequested += (_, __) => onCancelled?.Invoke();

                // Clears the field only if it still points at this view, because a newer picker
                // may already have replaced it by the time this one closes.
                view.FormClosed += (_, __) =>
                {
                    if (ReferenceEquals(_o._firmUpdateTargetSelectView, view)) _o._firmUpdateTargetSelectView = null;
                };

                _o.ShowAsFloat(view);
                view.Activate();
                view.BringToFront();
            }

            /// <summary>
            /// Shows the port picker without blocking and turns its close into a Task. The result
            /// is a Serial endpoint when the user confirms with OK and a non-blank port, otherwise
            /// null. With _excludePortsInUseOnComDialog set, ports connected by other fleet
            /// sessions are filtered out; this form's own session id is excluded from that filter.
            /// </summary>
            private Task<EndpointOpenConfig.Serial?> PickFirmUpdateSerialEndpointAsFloatAsync()
            {
                var tcs = new TaskCompletionSource<EndpointOpenConfig.Serial?>();

                var vm = _o._excludePortsInUseOnComDialog
                    ? new ComConnectionViewModel(
                        new SystemSerialPortDiscovery(),
                        portsInUseQuery: () => _o._fleet.GetConnectedPortNames(excludeSessionId: _o._sessionId)
                    )
                    : new ComConnectionViewModel(new SystemSerialPortDiscovery());

                var view = new COMConnectionView(vm, firmUpdateSingleCom: true)
                {
                    HideOnClose = false,
                    Text = TalteVik.WinUI.Language.UiText.View_FirmUpdate_ComSelect_Title
                };

                try { view.ApplyThemeCore(UiThemeCatalog.BuildCommon(ThemeHub.Instance.Current)); }
                catch { /* ignore */ }

                // The handler unsubscribes itself first so it runs only once. Every path ends in
                // TrySetResult, so the awaiting caller always resumes when the view closes.
                void SelfOnClosed(object? s, FormClosedEventArgs e)
                {
                    view.FormClosed -= SelfOnClosed;

                    if (view.DialogResult == DialogResult.OK)
                    {
                        // Example: a selected name " COM3 " becomes "COM3"; a null or blank name
                        // falls through to a null result.
                        var port = (view.PickOnlySelectedPortName ?? "").Trim();
                        if (!string.IsNullOrWhiteSpace(port))
                        {
                            var sb = vm.SelectedBaud;
                            try
                            {
                                // Read and write timeouts are fixed at 300 ms, and the baud rate
                                // comes from the picker's view model.
                                var serial = new EndpointOpenConfig.Serial(
                                    PortName: port,
                                    BaudRate: sb,
                                    ReadTimeoutMs: 300,
                                    WriteTimeoutMs: 300,
                                    DtrEnable: true,
                                    RtsEnable: true
                                );

                                tcs.TrySetResult(serial);
                                return;
                            }
                            catch (Exception ex)
                            {
                                _o.Ui(() => MessageBox.Show(_o, ex.Message, TalteVik.Domain.Language.AppText.View_FirmUpdate_Title, MessageBoxButtons.OK, MessageBoxIcon.Error));
                                // fallthrough to null
                            }
                        }
                    }

                    // Reached on cancel, on a non-OK result, on an empty port, or after a
                    // construction error.
                    tcs.TrySetResult(null);
                }

                view.FormClosed += SelfOnClosed;

                _o.ShowAsFloat(view);
                try { view.Activate(); view.BringToFront(); } catch { /* ignore */ }

                return tcs.Task;
            }
        }

        /// <summary>
        /// Opens signal graphs. It checks whether a live or offline graph is possible, chooses the
        /// header text, then shows a capture-mode chooser or opens the graph directly. One chooser
        /// and one graph view are tracked, in _graphModeSelect and _graphViewMc200.
        /// </summary>
        private sealed class GraphFlowCoordinator
        {
            private readonly MainForm _o;

            public GraphFlowCoordinator(MainForm owner)
            {
                _o = owner;
            }

            /// <summary>
            /// Runs synchronously, and every path returns a completed Task. Checks run in order:
            /// offline and not Wi-Fi shows not-connected; online with no connect snapshot shows
            /// not-ready; online with a routing main version above 0 and below 208 shows
            /// unsupported. So main version 150 is refused, while 0 and 208 pass. Offline Wi-Fi
            /// skips the last two checks.
            /// </summary>
            public Task ShowGraphFlowAsync()
            {
                if (_o.IsDisposed) return Task.CompletedTask;

                var isWifiOffline = _o._selectedTransport == TransportKind.Offline;

                var wifiOfflineReadOnlyWhenVersionLt8 = !_o._isOnline && isWifiOffline;
                if (!_o._isOnline && !isWifiOffline)
                {
                    _o.Ui(() => MessageBox.Show(_o, TalteVik.Domain.Language.AppText.Err_Graph_NotConnected,
                        TalteVik.Domain.Language.AppText.Dialog_Title_Graph, MessageBoxButtons.OK, MessageBoxIcon.Information));
                    return Task.CompletedTask;
                }

                var snapshot = _o._conSession.CurrentConnectResult;
                if (_o._isOnline && snapshot is null)
                {
                    _o.Ui(() => MessageBox.Show(_o, TalteVik.Domain.Language.AppText.Err_Graph_SnapshotNotReady,
                        TalteVik.Domain.Language.AppText.Dialog_Title_Graph, MessageBoxButtons.OK, MessageBoxIcon.Information));
                    return Task.CompletedTask;
                }

                if (_o._isOnline && _o._conSession.RoutingFirmwareVersion.Main is var mainFw and > 0 and < 208)
                {
                    _o.Ui(() => MessageBox.Show(_o, TalteVik.Domain.Language.AppText.Err_Graph_FwUnsupported,
                        TalteVik.Domain.Language.AppText.Dialog_Title_Graph, MessageBoxButtons.OK, MessageBoxIcon.Information));
                    return Task.CompletedTask;
                }

                // Offline Wi-Fi shows the stored firmware number through Header_OfflineFw_Format,
                // or the plain offline text if none is stored. Online over a non-Wi-Fi transport
                // shows the session endpoint. Online over Wi-Fi uses Normalize(null).
                var connValue = wifiOfflineReadOnlyWhenVersionLt8
                    ? string.IsNullOrWhiteSpace(_o._offlineFirmwareNo)
                        ? TalteVik.WinUI.Language.UiText.Footer_Offline
                        : string.Format(global::System.Globalization.CultureInfo.CurrentCulture, TalteVik.WinUI.Language.UiText.Header_OfflineFw_Format, _o._offlineFirmwareNo)
                    : (_o._isOnline && _o._selectedTransport != TransportKind.Offline)
                        ? ConnectionHeaderText.Normalize(_o._conSession.CurrentEndpointText)
                        : ConnectionHeaderText.Normalize(null);

                // The offline path closes any open chooser and opens the graph in offline mode.
                // GraphCaptureMode.Safe here is only the mode value handed to the view.
                if (wifiOfflineReadOnlyWhenVersionLt8)
                {
                    try
                    {
                        if (_o._graphModeSelect != null && !_o._graphModeSelect.IsDisposed)
                        {
                            try { _o._graphModeSelect.Close(); } catch { /* ignore */ }
                            _o._graphModeSelect = null;
                        }

                        OpenGraphMc200(connValue, GraphCaptureMode.Safe, offlineMode: true);
                    }
                    catch (Exception ex)
                    {
                        _o.Ui(() => MessageBox.Show(_o, ex.ToString(), TalteVik.Domain.Language.AppText.Dialog_Title_Graph,
                            MessageBoxButtons.OK, MessageBoxIcon.Error));
                    }
                    return Task.CompletedTask;
                }

                // An open chooser is only activated, so repeated calls never stack choosers.
                if (_o._graphModeSelect != null && !_o._graphModeSelect.IsDisposed)
                {
                    try { _o._graphModeSelect.Activate(); } catch { /* ignore */ }
                }
                else
                {
                    // Whether the routing main version is at least 400 is passed as v8OrLater; a
                    // version of 0 gives false.
                    var v8OrLater = _o._conSession.RoutingFirmwareVersion.Main >= 400;
                    var selectView = new GraphModeSelectForm(connValue, v8OrLater) { HideOnClose = false };
                    _o._graphModeSelect = selectView;
                    selectView.SetHeaderConnectionText(connValue);

                    selectView.ModeSelected += mode =>
                    {
                        try
                        {
                            // BeginInvoke posts the graph opening to run after this handler
                            // returns. The catch only sees failures to post, not exceptions thrown
                            // later inside OpenGraphMc200.
                            _o.BeginInvoke(() => OpenGraphMc200(connValue, mode, offlineMode: false));
                        }
                        catch (Exception ex)
                        {
                            _o.Ui(() => MessageBox.Show(_o, ex.ToString(), TalteVik.Domain.Language.AppText.Dialog_Title_Graph,
                                MessageBoxButtons.OK, MessageBoxIcon.Error));
                        }
                    };
                    // Clearing the field lets the next call build a new chooser, and the UI lock
                    // state is re-applied once the chooser is gone.
                    selectView.FormClosed += (_, __) =>
                    {
                        _o._graphModeSelect = null;
                        _o.ApplyUiLockState();
                    };

                    _o.ShowAsFloat(selectView);
                    _o.ApplyUiLockState();
                }
                return Task.CompletedTask;
            }

            /// <summary>
            /// Replaces any current graph view with a new one. The old view's close handler is
            /// detached and its field cleared before it is closed, so OnGraphViewMc200Closed does
            /// not run for it.
            /// </summary>
            private void OpenGraphMc200(string connectionHeaderValue, GraphCaptureMode mode, bool offlineMode)
            {
                if (_o.IsDisposed) return;

                var prevView = _o._graphViewMc200;
                if (prevView != null)
                {
                    _o._graphViewMc200 = null;
                    try
                    {
                        prevView.FormClosed -= OnGraphViewMc200Closed;
                        prevView.HideOnClose = false;
                        prevView.Close();
                    }
                    catch { /* ignore */ }
                }

                var routingFw = _o._conSession.RoutingFirmwareVersion;
                var branch = _o._conSession.RoutingFirmwareBranch;

                string[] labels =
                [
                    UiText.GraphPane_Signal_CommandPos,
                    UiText.GraphPane_Signal_CurrentPos,
                    UiText.GraphPane_Signal_PositionError,
                    UiText.GraphPane_Signal_CommandSpeed,
                    UiText.GraphPane_Signal_CurrentSpeed,
                    UiText.GraphPane_Signal_CommandCurrent,
                    UiText.GraphPane_Signal_CurrentCurrent,
                    UiText.GraphPane_Signal_CommandCurrentMagnitude,
                    UiText.GraphPane_Signal_CurrentCurrentMagnitude,
                    UiText.GraphPane_Signal_Alarm
                ];
                // The conversion is bound to the firmware branch read once above, so a later
                // branch change needs a new view.
                Func<int, long, double> convert = (sig, raw) =>
                    AppRuntimeConfig.GraphSignalValue.RawToDisplay(branch, sig, raw);
                var proto300 = _o._graphProtocol300;
                var proto000 = _o._graphProtocol000;

                // offlineMode builds a browse-only model that needs no session or worker. Safe
                // mode uses proto000 when the routing main version is above 0 and below 300,
                // otherwise proto300; for example, 250 gets proto000 and 0 gets proto300. Any
                // other mode builds the high-speed model with both protocols. Both live models
                // throw InvalidOperationException with the not-connected text when _comWorker is
                // null.
                GraphViewModelBase vmGraph = offlineMode ? new GraphViewModel_OfflineBrowse(
                    convert,
                    labels) : mode == GraphCaptureMode.Safe ? new GraphViewModel_Safe(
                        info: _o._conSession,
                        commands: _o._conSession,
                        events: _o._conSession,
                        worker: _o._comWorker ?? throw new InvalidOperationException(TalteVik.Domain.Language.AppText.Dialog_Msg_DriverNotConnected),
                        feed: _o.EnsureDriverSnapshotFeed(),
                        protocol: routingFw.Main > 0 && routingFw.Main < 300 ? proto000 : proto300,
                        useFixedMask902: branch == TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch.Mp11Rotary,
                        convert,
                        sigNames: labels) : new GraphViewModel_HighSpeed(
                            info: _o._conSession,
                            commands: _o._conSession,
                            events: _o._conSession,
                            worker: _o._comWorker ?? throw new InvalidOperationException(TalteVik.Domain.Language.AppText.Dialog_Msg_DriverNotConnected),
                            gFeed: _o.EnsureMc200GFeed(),
                            snapshotFeed: _o.EnsureDriverSnapshotFeed(),
                            protocol300: proto300,
                            proto000,
                            convert,
                            sigNames: labels);

                // The branch is also set on the view model, and the view formats values through
                // the view model's RawToDisplay.
                vmGraph.SetSignalValueBranch(branch);
                Func<int, long, double> rawFormatter = vmGraph.RawToDisplay;

                var graphView = new GraphView(vmGraph, rawFormatter, connectionHeaderValue, mode, routingFw, branch)
                {
                    HideOnClose = false
                };
                _o._graphViewMc200 = graphView;
                graphView.FormClosed += OnGraphViewMc200Closed;
                _o.ShowAsFloat(graphView);
                _o.ApplyUiLockState();
            }

            /// <summary>
            /// Ignores closes while the form is disposing. The reference check stops a late close
            /// of an older view from clearing a newer one.
            /// </summary>
            private void OnGraphViewMc200Closed(object? sender, FormClosedEventArgs e)
            {
                if (_o.IsDisposed || _o.Disposing) return;
                if (ReferenceEquals(_o._graphViewMc200, sender))
                    _o._graphViewMc200 = null;
                _o.ApplyUiLockState();
            }

            /// <summary>
            /// オフラインで GraphView を開くときの <see cref="IDriverSnapshotFeed"/> 置き場
            /// </summary>
            private sealed class OfflineDriverSnapshotFeed : IDriverSnapshotFeed
            {
                /// <summary>
                /// One shared instance serves every use, since the type holds no state.
                /// </summary>
                public static IDriverSnapshotFeed Instance { get; } = new OfflineDriverSnapshotFeed();

                private OfflineDriverSnapshotFeed() { }

                /// <summary>
                /// Subscriptions are accepted and dropped, so handlers are never called.
                /// </summary>
                public event Action<DriverSnapshot>? SnapshotUpdated
                {
                    add { }
                    remove { }
                }

                /// <summary>
                /// No snapshot ever exists, and both high-speed flags are always false.
                /// </summary>
                public DriverSnapshot? LastSnapshot => null;

                public bool IsHighSpeedGraphActive => false;

                public bool IsHighSpeedInPositionActive => false;

                /// <summary>
                /// The range override does nothing, and the shared disposable can be disposed any
                /// number of times with no effect.
                /// </summary>
                public IDisposable BeginInposRangeOverride(int inposRange) => NoopDisposable.Instance;

                public void Dispose()
                {
                }

                private sealed class NoopDisposable : IDisposable
                {
                    public static readonly NoopDisposable Instance = new();

                    private NoopDisposable()
                    {
                    }

                    public void Dispose()
                    {
                    }
                }
            }
        }

        // ======================================================= ParameterFileIoCoordinator
        private sealed partial class ParameterFileIoCoordinator
        {
            private readonly MainForm _o;
            /// <summary>
            /// Int-keyed string values held for offline use. The field is null until set and is
            /// exposed read-only through OfflinePhysSnapshot.
            /// </summary>
            private Dictionary<int, string>? _offlinePhysSnapshot;

            public ParameterFileIoCoordinator(MainForm owner)
            {
                _o = owner;
            }

            /// <summary>
            /// True only for a non-null, non-empty snapshot, so an empty dictionary counts as
            /// having no snapshot.
            /// </summary>
            public bool HasOfflineSnapshot => _offlinePhysSnapshot is { Count: > 0 };

            public IReadOnlyDictionary<int, string>? OfflinePhysSnapshot => _offlinePhysSnapshot;

            /// <summary>
            /// Footer status is routed through the session. The factory overload below leaves
            /// producing the text to whoever invokes the factory.
            /// </summary>
            private void ReportFooter(string text, bool busy, int progressPercent = 0)
                => _o._conSession.ReportStatus(new ConnectionSessionStatus(text, busy, progressPercent));

            private void ReportFooter(Func<string> textFactory, bool busy, int progressPercent = 0)
                => _o._conSession.ReportStatus(new ConnectionSessionStatus(textFactory, busy, progressPercent));

            /// <summary>
            /// Example: null, "" or "  " become "0", and " 12 " becomes "12", so a missing
            /// transferred value is written as zero text.
            /// </summary>
            private static string NormalizeTransferredValue(string? value)
            {
                var t = (value ?? "").Trim();
                return t.Length == 0 ? "0" : t;
            }
        }
    }
}
