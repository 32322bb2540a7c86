/*
 * Main-window logic that checks firmware support once each time a drive comes online, marshals
 * background callbacks onto the UI thread, and tears down docked views on close. The constructor
 * takes an existing session and COM worker from the pool, builds the flow coordinators that share
 * this form, and decides the initial online state from the session. When the firmware is newer or
 * too old, the user may cancel, which disconnects the drive. If the user accepts newer firmware,
 * one parameter is written and saved. UI calls made before the window handle exists are queued and
 * run when the handle is created.
 */
using System;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Infrastructure.Sessions;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;
using System.Threading;
using System.Windows.Forms;

using System.Collections.Concurrent;
using System.Collections.Generic;
using TalteVik.Domain.Language;
using System.Linq;

using System.Threading.Tasks;
using WeifenLuo.WinFormsUI.Docking;

namespace TalteVik.WinUI
{
    public partial class MainForm : Form, IThemeAware
    {
        // =========================
        // [FIRMWARE CHECK GUARD]
        // - Online 전환 시 1회만 체크, 다이얼로그 중복/재진입 방지
        // =========================
        private string _firmwareCheckKey = "";

        /// <summary>
        /// Builds a key from the endpoint and firmware so the check runs once per connection, then
        /// shows a warning only for TooOld or Newer results.
        /// </summary>
        private void CheckFirmwareSupportOnConnectedOnce()
        {
            if (IsDisposed || !_isOnline) return;

            var fw = _conSession.RoutingFirmwareVersion;
            var fwText = _conSession.CurrentFirmwareText;
            var endpoint = _conSession.CurrentEndpointText;
            // Uses the parsed version when its Main part is positive, otherwise the trimmed
            // firmware text; for example endpoint "COM3" with Main 0 and null text gives key
            // "COM3|-".
            var fwKeyText = fw.Main > 0 ? fw.ToString() : (fwText ?? "-").Trim();
            var key = endpoint + "|" + fwKeyText;

            // The key is stored before any dialog opens, so a re-entrant call while the modal box
            // pumps messages returns here instead of stacking a second dialog.
            if (string.Equals(_firmwareCheckKey, key, StringComparison.Ordinal)) return;
            _firmwareCheckKey = key;

            var result = FirmwareCompatibilityPolicy.Evaluate(fw);
            // Unknown and Supported both end silently, so only TooOld and Newer reach the dialogs
            // below.
            if (result.Compatibility == FirmwareCompatibility.Unknown) return;
            if (result.Compatibility == FirmwareCompatibility.Supported) return;

            // Mirrors the key choice but keeps the raw firmware text untrimmed for display.
            var shownVersion = fw.Main <= 0 ? (fwText ?? "-") : fw.ToString();
            var range = FirmwareCompatibilityPolicy.FormatSupportedRange(result.SupportedMinimum, result.SupportedLatest);
            var title = AppText.Dialog_FirmwareCheck_Title;

            if (result.Compatibility == FirmwareCompatibility.TooOld)
            {
                var msg = string.Format(AppText.Msg_FirmwareTooOld_Format, shownVersion, range);
                // Cancel starts a fire-and-forget disconnect; OK leaves the drive connected with
                // no further action.
                if (MessageBox.Show(this, msg, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    _ = SafeDisconnectAsync();
                }
                return;
            }

            if (result.Compatibility == FirmwareCompatibility.NewerThanSupported)
            {
                var msg = string.Format(AppText.Msg_FirmwareNewer_Format, shownVersion, range);
                if (MessageBox.Show(this, msg, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    _ = SafeDisconnectAsync();
                    return;
                }

                // Reached only for Newer firmware that the user accepted with OK.
                _ = TryWriteFirmwareSupportEvidenceAsync();
            }
        }

        /// <summary>
        /// Stops streaming before closing the session, and swallows each failure on its own so the
        /// disconnect still runs if stopping the stream throws.
        /// </summary>
        private async Task SafeDisconnectAsync()
        {
            try { await _comWorker.StopStreamingAsync(default); } catch { }
            try { await _conSession.DisconnectAsync(default); } catch { }
        }

        /// <summary>
        /// Does nothing when offline or when no driver port is set; any exception from the IO
        /// scope, the write or the save is swallowed.
        /// </summary>
        private async Task TryWriteFirmwareSupportEvidenceAsync()
        {
            if (!_isOnline) return;

            var port = _conSession.CurrentDriverPort;
            if (port == null) return;

            try
            {
                // The await using keeps the session's IO scope held across both the write and the
                // save, and releases it when the block exits; ConfigureAwait(false) is safe here
                // because nothing after it touches controls.
                await using var io = await _conSession.EnterIoAsync(CancellationToken.None).ConfigureAwait(false);
                // Parameters are saved only when the write of value "123" to parameter 47 returns
                // true.
                if (await port.WriteParameterAsync(47, "123", CancellationToken.None).ConfigureAwait(false))
                {
                    await port.SaveParametersAsync(CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns null while the parameter file coordinator has not yet been created.
        /// </summary>
        internal IReadOnlyDictionary<int, string>? TryGetOfflineParameterSnapshot()
        {
            return _paramFileIo?.OfflinePhysSnapshot;
        }

        // 지연 초기화(UI 생성 전 호출 대비)
        private MainForm.ProgramFileIoCoordinator ProgramFileIo
        {
            // Creates the coordinator on first access, so loads or saves requested before the UI
            // is built still get an instance.
            get
            {
                if (_programFileIo == null)
                    _programFileIo = new MainForm.ProgramFileIoCoordinator(this);

                return _programFileIo;
            }
        }

        private Task LoadProgramFileAsync()
        {
            return ProgramFileIo.LoadProgramFileAsync();
        }

        private Task SaveProgramFileAsync()
        {
            return ProgramFileIo.SaveProgramFileAsync();
        }
        

        #region Ui，작업 큐 등등
        // =========================
        // COM worker UI
        // =========================
        private readonly ConcurrentQueue<Action> _uiDeferred = new ConcurrentQueue<Action>();
        private bool _autoConnectGoToModel = true;
        /// <summary>
        /// Holds the int gates that Interlocked.Exchange flips from 0 to 1 so each one-time step
        /// runs once.
        /// </summary>
        private readonly MainFormAtomicState _atomic = new MainFormAtomicState();

        private Label[] _headerLabels = Array.Empty<Label>();
        private Button[] _headerButtons = Array.Empty<Button>();
        private readonly HashSet<Button> _alwaysEnabledButtons = new HashSet<Button>();
        private readonly HashSet<Button> _onlineOnlyButtons = new HashSet<Button>();

        // =========================
        // 헤더 LED 툴팁
        // =========================
        
        private string _headerLedTipText = "";

        // =========================
        // PROTOCOL 선택
        // =========================
        private readonly IGraphCaptureProtocol _graphProtocol300 =
            new GraphCaptureProtocol_Fw300();
        private readonly IGraphCaptureProtocol _graphProtocol000 =
            new GraphCaptureProtocol_Fw000();
        #endregion



        #region Con/ DisCon Event Wiring
        /// <summary>
        /// The order matters: the UI thread id is captured before InitializeComponent so Ui calls
        /// made during construction run inline, and the session is fetched before the coordinators
        /// that read it are created.
        /// </summary>
        public MainForm(
            Func<Task> openNewSessionAsync,
            ConnectionSessionPool fleet,
            Guid sessionId,
            bool openModelOnShown,
            bool closeSelfIfComCancelled = false,
            bool excludePortsInUseOnComDialog = false)
        {
            _openNewSessionAsync = openNewSessionAsync ?? throw new ArgumentNullException(nameof(openNewSessionAsync));
            _fleet = fleet ?? throw new ArgumentNullException(nameof(fleet));
            _sessionId = sessionId;
            _openModelOnShown = openModelOnShown;
            _closeSelfIfComCancelled = closeSelfIfComCancelled;
            _excludePortsInUseOnComDialog = excludePortsInUseOnComDialog;

            UiThreadId = Environment.CurrentManagedThreadId;
            if (UiInvoker == null) UiInvoker = this;

            InitializeComponent();
            _floatWindowFactory = new OwnedFloatWindowFactory(this);
            WireLanguageEvents_Main();

            CacheHeaderControls();
            _helpFlow = new HelpFlowCoordinator(this);
            InstallFooterHelpIcon(footerPanel); // ✅ 우하단 HELP 아이콘

            WireHeaderLedTooltipsOnce();
            BuildButtonGroups();

            InitializeLayoutInfrastructure();

            // A session id that is missing from the pool aborts construction with
            // InvalidOperationException.
            if (!_fleet.TryGet(_sessionId, out _conSession, out _comWorker))
                throw new InvalidOperationException("COM session not found: " + _sessionId);
            _connectFlow = new ConnectionFlowCoordinator(this);
            _paramFileIo = new ParameterFileIoCoordinator(this);
            _graphFlow = new GraphFlowCoordinator(this);
            _firmUpdateFlow = new FirmUpdateFlowCoordinator(this);
            WireComSessionEvents();

            _comWorker.OnlineStateChanged += ComWorker_OnlineStateChanged;

            WireThemeEvents_Main();

            _dockUi = new DockUi(dockPanel1, ThemeHub.Instance, _floatWindowFactory);
            ApplyThemeCore(ThemeHub.Instance.Palette);
            
            WireTopButtons();
            _helpFlow.WireDismissByHeaderButtonsOnce();

            // The form starts online only when the driver port, streaming port and connect result
            // are all non-null.
            var online = _conSession.CurrentDriverPort != null
                      && _conSession.CurrentStreamingPort != null
                      && _conSession.CurrentConnectResult != null;

            _isOnline = online;

            RefreshHeaderFromSession(online);
            UpdateOnlineButtons(online);
            _conLedOverrideByApply = false;
            ResetPowerResetUi(false, false);
            SetConnectionLed(online);
            // When offline, the footer shows the disconnected text in place of the session status.
            ApplyFooterFromSessionStatus(online ? _conSession.CurrentStatus : new ConnectionSessionStatus(() => AppText.Footer_Disconnected, false, 0, false));
            Shown += MainForm_Shown;
        }

        /// <summary>
        /// Removing before adding keeps repeated calls from registering a handler twice.
        /// </summary>
        private void WireThemeEvents_Main()
        {
            ThemeHub.Instance.ThemeChanged -= OnThemeChanged_Main;
            ThemeHub.Instance.ThemeChanged += OnThemeChanged_Main;
            FormClosed -= MainForm_FormClosed_UnwireTheme;
            FormClosed += MainForm_FormClosed_UnwireTheme;
        }

        /// <summary>
        /// Detaches from the shared ThemeHub instance at close so theme changes stop reaching this
        /// form.
        /// </summary>
        private void MainForm_FormClosed_UnwireTheme(object? sender, FormClosedEventArgs e)
        {
            ThemeHub.Instance.ThemeChanged -= OnThemeChanged_Main;
        }

        private async void MainForm_Shown(object? sender, EventArgs e)
        {
            // Yielding lets the Shown event return before the dock layout runs.
            await Task.Yield();
            LayoutDockPanelOverscan();

            // The gates make the COM connection view and the model view open at most once per
            // form, even if Shown fires again.
            if (Interlocked.Exchange(ref _atomic.StartupComShownGate, 1) == 0)
            {
                if (!_isOnline)
                {
                    _connectFlow.ShowComConnectionView(true);
                }
            }

            if (_openModelOnShown
                && _isOnline
                && Interlocked.Exchange(ref _atomic.StartupModelShownGate, 1) == 0)
            {
                ShowModelViewAsync(false); // ✅ fire-and-forget
            }
        }

        /// <summary>
        /// Forces the dock panel's handle to be created so later docking has a live window;
        /// failures are ignored.
        /// </summary>
        private void EnsureDockPanelReady()
        {
            var dp = dockPanel1;
            if (dp == null || dp.IsDisposed) return;

            if (dp.IsHandleCreated) return;
            try
            {
                dp.CreateControl();      // ✅ handle/layout 준비
                _ = dp.Handle;          // ✅ 핸들 강제 생성
            }
            catch { }
        }

        // ✅ “핸들이 생성된 시점”에 UI 스레드를 다시 박아준다
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Re-captures the thread id at handle creation in case the handle is created on a
            // different thread from construction.
            UiThreadId = Environment.CurrentManagedThreadId;
            if (UiInvoker == null) UiInvoker = this;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // ✅ DockPanel 내부에 남아있는 DockContent(ChildViewForm 포함)를 먼저 정리
            // - hidden(숨김) 문서까지 닫히도록 HideOnClose를 잠깐 false로 둠
            try
            {
                var dp = dockPanel1;
                if (dp != null && !dp.IsDisposed)
                {
                    // ToArray takes a snapshot because closing each content changes the Contents
                    // collection during the loop.
                    foreach (var c in dp.Contents.Cast<IDockContent>().ToArray())
                    {
                        if (c is DockContent d && !d.IsDisposed)
                        {
                            // Turning HideOnClose off makes Close really close hidden documents
                            // instead of only hiding them.
                            try { d.HideOnClose = false; } catch { }
                            try { d.Close(); } catch { }
                        }
                    }
                }
            }
            catch { }

            // Each feed is disposed only if it implements IDisposable, and a failure in one does
            // not stop the other.
            try { (_driverSnapshotFeed as IDisposable)?.Dispose(); } catch { }
            try { (_mc200GFeed as IDisposable)?.Dispose(); } catch { }

            base.OnFormClosed(e);
        }




        #endregion


        private readonly HashSet<DockContent> _floatDwmWired = new HashSet<DockContent>();
        private readonly HashSet<Form> _floatWindowPrepared = new HashSet<Form>();
        private readonly Dictionary<Control, HitTestTransparenter> _htMap = new Dictionary<Control, HitTestTransparenter>();
        private int _powerResetDialogPopupSerial = int.MinValue;



        #region UI기본
        /// <summary>
        /// Logic/Feed가 background thread에서 호출해도
        /// UI 스레드로 마샬링해 주는 헬퍼.
        /// 핸들 생성 전에 들어오면 큐에 잠시 보관해뒀다가 핸들 생성 시 실행한다.
        /// </summary>
        private void Ui(Action action)
        {
            if (IsDisposed) return;

            var ui = UiThreadId;
            if (ui != 0 && Environment.CurrentManagedThreadId == ui)
            {
                action();
                return;
            }

            if (IsHandleCreated)
            {
                try { BeginInvoke(action); } catch { }
            }
            else
            {
                _uiDeferred.Enqueue(action);
                // The Interlocked gate ensures that only one HandleCreated handler is attached,
                // however many actions are queued.
                if (Interlocked.Exchange(ref _atomic.UiDeferredWired, 1) == 0)
                {
                    HandleCreated += (_, __) => FlushUiDeferred();
                }

                // The handle may have been created between the check above and the enqueue.
                if (IsHandleCreated) FlushUiDeferred();
            }
        }

        /// <summary>
        /// Drains the queue on the UI thread; if it is called from another thread, it posts itself
        /// to the UI thread and returns without running anything.
        /// </summary>
        private void FlushUiDeferred()
        {
            if (IsDisposed) return;

            var ui = UiThreadId;
            if (ui != 0 && Environment.CurrentManagedThreadId != ui)
            {
                if (IsHandleCreated)
                {
                    try { BeginInvoke(new Action(FlushUiDeferred)); } catch { }
                }
                return;
            }

            while (_uiDeferred.TryDequeue(out var act))
            {
                // Each queued action's exception is swallowed so one failure does not stop the
                // rest from running.
                try { act(); } catch { }
            }
        }
        #endregion






        /// <summary>
        /// Disposes the designer's component container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }



    }




}
