/*
 * Keeps the main window's state and reacts to the connection session, theme changes and language
 * changes. The connection session raises Connected, Disconnected, StatusChanged, ErrorOccurred and
 * ConnectSnapshotUpdated. Its handlers update _isOnline, the header labels, the connection LED and
 * the connection text in every docked child view. A theme change repaints the form, then each
 * docked content that implements IThemeAware, then the dock layout. Closing the model view from a
 * floating or document state runs a cleanup step. That step reloads the full parameter list once,
 * but only if RequestEnsureFullReadWhenModelViewClosed was called first and the session is still
 * connected with a driver port and a connect result.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Sessions;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;
using TalteVik.WinUI.Views;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using ProgressBar = System.Windows.Forms.ProgressBar;

namespace TalteVik.WinUI
{
    public partial class MainForm : Form, IThemeAware
    {
        /// <summary>
        /// Win32 progress-bar messages: PBM_SETBARCOLOR is WM_USER (0x0400) plus 9, and
        /// PBM_SETBKCOLOR shares its value with CCM_SETBKCOLOR. Both take a COLORREF in lParam and
        /// are sent only by ApplyFooterProgressBarColors.
        /// </summary>
        private const int PBM_SETBARCOLOR = 0x0409; // 1033
        private const int PBM_SETBKCOLOR = 0x2001; // 8193
        // =========================
        // Power Reset modal wizard UI state
        // =========================
        private int _ensureFullReadWhenModelViewClosed;
        private TalteVik.WinForms.Views.PowerResetWizardForm _powerResetDialog = null;
        private int _powerResetDialogResetIndex = 0;
        private PowerResetUiStage _powerResetUiStage = PowerResetUiStage.None;
        /// <summary>
        /// Holds the model view's previous dock state so ModelView_DockStateChanged can compare it
        /// with the new one. It starts at Unknown, so an Unknown-to-Hidden change does not count as
        /// closing a pinned view.
        /// </summary>
        private DockState _modelViewLastDockState = DockState.Unknown;
        private int _initialModelDecisionPending;
        /// <summary>
        /// This IntPtr overload is the one ApplyFooterProgressBarColors binds to, because it passes
        /// IntPtr.Zero and an (IntPtr) COLORREF.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        private ProgramFileIoCoordinator _programFileIo;

        // =========================
        // Designer controls
        // =========================
        private IContainer components;
        private Panel headerPanel;
        private TableLayoutPanel headerTable;
        private Panel row1Panel;
        private TableLayoutPanel tlRow1;
        private PictureBox picLogo;
        private Button btnFile;
        private Button btnCom;
        private Button btnAbout;
        private Button btnView;
        private TableLayoutPanel ledGroup;
        private Panel plnResetChecker;
        private Panel plnConChecker;
        private Label lblComTitle;
        private Label lblComValue;
        private Label lblBaudTitle;
        private Label lblBaudValue;
        private Label lblMotorTitle;
        private Label lblMotorValue;
        private Label lblDriverTitle;
        private Label lblDriverValue;
        private Label lblVersionTitle;
        private Label lblVersionValue;
        private TableLayoutPanel flSysButtons;
        private Button btnClose;
        private Button btnMax;
        private Button btnMin;
        private Panel row2Panel;
        private TableLayoutPanel flRow2;
        private Button btnParameter;
        private Button btnStatus;
        private Button btnControl;
        private Button btnCommand;
        private Button btnAlarm;
        private Button btnProgram;
        private Button btnGraph;
        private TableLayoutPanel rootLayout;
        private VS2015BlueTheme vS2015BlueTheme1;
        private Button btnModel;
        private DockPanel dockPanel1;
        private Panel footerPanel;
        /// <summary>
        /// The footer busy bar; its bar and background colors are set through native messages
        /// rather than .NET properties.
        /// </summary>
        private ProgressBar stBusy;
        private Label stMessage;
        private ToolTip toolTipHeader;

        // =========================
        // Session / flows
        // =========================
        private readonly Func<Task> _openNewSessionAsync;
        private readonly ConnectionSessionPool _fleet;
        private readonly Guid _sessionId;
        /// <summary>
        /// The single source of connection events and of the text shown in the header. Its lambda
        /// handlers are attached in WireComSessionEvents and cannot be detached one by one.
        /// </summary>
        private readonly ConnectionSession _conSession;
        private readonly IConnectionStreamingWorker _comWorker;
        private readonly ConnectionFlowCoordinator _connectFlow;
        private readonly ParameterFileIoCoordinator _paramFileIo;
        private readonly GraphFlowCoordinator _graphFlow;
        private readonly FirmUpdateFlowCoordinator _firmUpdateFlow;
        private readonly HelpFlowCoordinator _helpFlow;
        /// <summary>
        /// Recomputed from the session's last endpoint on every connected header refresh. The
        /// Offline value decides both the header text and whether the version label survives a
        /// disconnect.
        /// </summary>
        private TransportKind _selectedTransport;
        /// <summary>
        /// Shown in the offline header text when it is not blank. It is cleared as soon as a
        /// connected header refresh runs, so the session's firmware text takes over.
        /// </summary>
        private string _offlineFirmwareNo;
        /// <summary>
        /// Set by the session's Connected and Disconnected events. The LED is lit only when this
        /// flag and _lastWorkerOnline are both true.
        /// </summary>
        private bool _isOnline;
        private readonly bool _openModelOnShown;
        private bool _skipComDialogNextTime;
        /// <summary>
        /// Updated by the streaming worker's OnlineStateChanged and also by the session events.
        /// This lets either side turn the LED off on its own.
        /// </summary>
        private bool _lastWorkerOnline;
        /// <summary>
        /// While true, RefreshConnectionIndicator leaves the LED as it is. It is cleared on every
        /// connect, every disconnect and in the model-view close cleanup.
        /// </summary>
        private bool _conLedOverrideByApply;
        /// <summary>
        /// While true, the session's connect, disconnect and snapshot events skip the header label
        /// refresh. The LED and the online buttons are still updated.
        /// </summary>
        private bool _suppressHeaderUpdateDuringApply;
        private bool _suppressAlarmPopupDuringApply;
        private readonly bool _closeSelfIfComCancelled;
        private readonly bool _excludePortsInUseOnComDialog;
        private IGraphStreamFeed _mc200GFeed;
        private IDriverSnapshotFeed _driverSnapshotFeed;
        private DockUi _dockUi;

        // =========================
        // Menus
        // =========================
        private ContextMenuStrip _fileMenu;
        private ToolStripMenuItem _miNewConn;
        private ToolStripMenuItem _miLoadParam;
        private ToolStripMenuItem _miSaveParam;
        private ToolStripMenuItem _miLoadProgram;
        private ToolStripMenuItem _miSaveProgram;
        private ToolStripMenuItem _miFirmUpdate;
        private ToolStripMenuItem _miLogStart;
        private ToolStripMenuItem _miLogStop;
        private ToolStripMenuItem _miTheme;
        private ToolStripMenuItem _miLight;
        private ToolStripMenuItem _miDark;
        private ToolStripMenuItem _miLanguage;
        private ToolStripMenuItem _miLangJa;
        private ToolStripMenuItem _miLangEn;
        private ToolStripMenuItem _miHelp;
        private bool _headerLedTipWired;
        private int _headerLedTipKind;

        // =========================
        // Dialogs / child views
        // =========================
        private ConnectionMethodSelectView _modalConnMethodDialog;
        private COMConnectionView _modalComDialog;
        /// <summary>
        /// While true, session error messages are dropped instead of being shown as message boxes.
        /// </summary>
        private bool _comDialogModal;
        private TCPConnectionView _modalTcpDialog;
        private bool _uiLockedByFullRead;
        private ModelView _modelView;
        private StatusView _statusView;
        private AlarmView _alarmView;
        private ProgramView _programView;
        private CommandView _commandView;
        private TalteVik.WinForms.Views.ParameterView _parameterView;
        private GraphView _graphViewMc200;
        private GraphModeSelectForm _graphModeSelect;
        private ControlView _controlView;
        private FirmUpdateView _firmUpdateView;
        private FirmUpdateTargetSelectView _firmUpdateTargetSelectView;
        /// <summary>
        /// Overwritten only when the session's last endpoint is serial, so after a disconnect it
        /// still holds the port that was used before.
        /// </summary>
        private EndpointOpenConfig.Serial _firmUpdateSerialHint;
        private AboutView _aboutView;
        private ProgramRunEngine _programEngine;
        private Panel _dockClipHost;

        /// <summary>
        /// Recolors the form and the menu text first, then each docked content. It then reapplies
        /// the dock UI and invalidates the dock panel and the form last, so the repaint picks up
        /// every new color. A failed Invalidate is caught, so one bad content cannot stop the loop.
        /// </summary>
        private void OnThemeChanged_Main(object sender, EventArgs e)
        {
            var p = ThemeHub.Instance.Palette;
            ApplyThemeCore(p);
            ApplyUiText_TopMenus();

            // Contents that do not implement IThemeAware are only invalidated. Invalidate(true)
            // repaints child controls too, and it is skipped for controls without a native handle.
            foreach (IDockContent c in dockPanel1.Contents)
            {
                var themed = c as IThemeAware;
                if (themed != null) themed.ApplyThemeCore(p);

                var ctrl = c as Control;
                if (ctrl != null && ctrl.IsHandleCreated)
                {
                    try { ctrl.Invalidate(true); } catch { }
                }
            }
            _dockUi?.Reapply();
            try { dockPanel1.Invalidate(true); } catch { }
            try { this.Invalidate(true); } catch { }
            _helpFlow.RefreshThemeIfAny();
        }

        /// <summary>
        /// Runs sh on the file menu, the view menu and the theme and language submenus. If the
        /// theme or language item does not exist, a null drop-down is passed.
        /// </summary>
        private void ApplyToolStripTheme_All()
        {
            ApplyToolStripThemeSafe(_fileMenu);
            ApplyToolStripThemeSafe(_viewMenu);
            ApplyToolStripThemeSafe(_miTheme?.DropDown);
            ApplyToolStripThemeSafe(_miLanguage?.DropDown);
        }
        private ContextMenuStrip _viewMenu;
        /// <summary>
        /// Appended to a button's Tag string once the hover handlers are attached.
        /// WireOrRefreshHeaderButtonHover checks for it, so repeated theme changes never stack
        /// duplicate handlers.
        /// </summary>
        private const string TAG_HOVER_WIRED_HEADER = "|__hover_wired_header__|"; // ヘッダーCHはZ-Orderの都合でTAG_HOVER_WIREDとは別で見ている
        /// <summary>
        /// Every control is null-checked, so this can run before all controls are created. It sets
        /// workspace, header, label, button and footer colors, then the progress bar and menu
        /// strips.
        /// </summary>
        public void ApplyThemeCore(UiThemePalette p)
        {
            BackColor = p.MainFormWorkspace;
            // The title-bar call takes this.Handle, so it is skipped until the native window
            // exists.
            if (IsHandleCreated) DwmTitleBar.Apply(this.Handle, ThemeHub.Instance.Current, p);

            if (rootLayout != null) rootLayout.BackColor = p.MainFormWorkspace;
            if (dockPanel1 != null)
            {
                dockPanel1.BackColor = p.MainFormWorkspace;
                // Both BackColor and DockBackColor are set, so the dock area behind the contents
                // matches the workspace.
                dockPanel1.DockBackColor = p.MainFormWorkspace;
            }
            if (_dockClipHost != null)
                _dockClipHost.BackColor = p.MainFormWorkspace;

            // header / row
            if (headerPanel != null) headerPanel.BackColor = p.MainFormTopBack;
            if (row1Panel != null) row1Panel.BackColor = p.MainFormTopBack;
            if (row2Panel != null) row2Panel.BackColor = p.MainFormTopRow2Back;
            if (flRow2 != null) flRow2.BackColor = p.MainFormTopRow2Back;

            // labels
            foreach (var l in _headerLabels)
            {
                if (l == null) continue;
                l.ForeColor = p.All_Fore;
                // Transparent labels show the header panel's color beneath them, so only the
                // foreground follows the palette.
                l.BackColor = Color.Transparent;
            }

            // tabs
            WireOrRefreshHeaderButtonHover(_headerButtons.Where(x => x != null).ToArray());

            // footer
            if (footerPanel != null) footerPanel.BackColor = p.MainFormFooterBack;
            if (stMessage != null)
            {
                stMessage.BackColor = Color.Transparent;
                // The footer message stays white in every theme, unlike the header labels, which
                // use All_Fore.
                stMessage.ForeColor = Color.White;           
            }
            // The help icon is refreshed before the progress bar and menus. None of these three
            // depends on the others' colors.
            UpdateFooterHelpIcon();
            ApplyFooterProgressBarColors(p);
            ApplyToolStripTheme_All();
        }
        /// <summary>
        /// Resets each button to a flat, borderless look in the current palette on every call. It
        /// subscribes the hover handlers only the first time a button is seen.
        /// </summary>
        private void WireOrRefreshHeaderButtonHover(Button[] buttons)
        {
            var p = ThemeHub.Instance.Palette;
            foreach (var b in buttons)
            {
                b.FlatStyle = FlatStyle.Flat;
                b.UseVisualStyleBackColor = false;
                b.BackColor = Color.Transparent;
                b.ForeColor = p.All_Fore;
                b.FlatAppearance.MouseOverBackColor = p.All_BtnHoverBack;
                b.FlatAppearance.MouseDownBackColor = p.All_BtnHoverBack;
                b.FlatAppearance.BorderSize = 0;
                b.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
                // A null or non-string Tag reads as empty and is then replaced by a string holding
                // the marker. These buttons therefore need a string or null Tag.
                var tag = (b.Tag as string) ?? "";
                if (!tag.Contains(TAG_HOVER_WIRED_HEADER))
                {
                    // MouseDown and MouseUp reuse the show handler, so the hover border comes back
                    // after a click changes the button state.
                    b.MouseEnter += HeaderBtn_ShowHoverDynamic;
                    b.MouseLeave += HeaderBtn_HideHoverDynamic;
                    b.MouseDown += HeaderBtn_ShowHoverDynamic;
                    b.MouseUp += HeaderBtn_ShowHoverDynamic;
                    b.Tag = tag + TAG_HOVER_WIRED_HEADER;
                }
            }
        }
        /// <summary>
        /// Reads border-mode tokens from the button's Tag string. For example, a Tag of
        /// "theme:border=hover" plus the wired marker gets a 1-pixel border on enter. A Tag with no
        /// token keeps the border size that the wiring set (0) and only refreshes the hover and
        /// press back colors.
        /// </summary>
        private void HeaderBtn_ShowHoverDynamic(object sender, EventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;

            var p = ThemeHub.Instance.Palette;
            var tag = (b.Tag as string) ?? "";
            // The tokens are case-insensitive substrings, so they can sit anywhere in Tag next to
            // the wired marker.
            bool isNone = tag.IndexOf("theme:border=none", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isAlways = tag.IndexOf("theme:border=always", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isHoverOnly = tag.IndexOf("theme:border=hover", StringComparison.OrdinalIgnoreCase) >= 0;

            // With "none", the handler returns before touching any color, so the colors set during
            // wiring stay.
            if (isNone)
            {
                return;
            }

            if (isAlways || isHoverOnly)
            {
                b.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
                b.FlatAppearance.BorderSize = 1;
            }

            b.FlatAppearance.MouseOverBackColor = p.All_BtnHoverBack;
            b.FlatAppearance.MouseDownBackColor = p.All_BtnHoverBack;
        }

        /// <summary>
        /// On leave, "none" gets border 0, "always" keeps a 1-pixel border, and "hover" or no token
        /// drops back to 0. The foreground is reset to the palette color in every case except the
        /// null-sender case.
        /// </summary>
        private void HeaderBtn_HideHoverDynamic(object sender, EventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;

            var p = ThemeHub.Instance.Palette;
            var tag = (b.Tag as string) ?? "";
            bool isNone = tag.IndexOf("theme:border=none", StringComparison.OrdinalIgnoreCase) >= 0;
            bool isAlways = tag.IndexOf("theme:border=always", StringComparison.OrdinalIgnoreCase) >= 0;

            if (isNone)
            {
                b.FlatAppearance.BorderSize = 0;
            }
            else
            {
                b.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
                b.FlatAppearance.BorderSize = isAlways ? 1 : 0;
            }
            b.ForeColor = p.All_Fore;
        }
        /// <summary>
        /// Needs a native handle, because the colors go to the window as messages. The bar uses a
        /// fixed RGB of 0x10, 0x90, 0x0C, which ToWin32 turns into COLORREF 0x000C9010
        /// (0x00BBGGRR). The background follows the footer color. Any failure is swallowed, so
        /// theme application goes on.
        /// </summary>
        private void ApplyFooterProgressBarColors(UiThemePalette p)
        {
            if (stBusy == null) return;

            try
            {
                if (!stBusy.IsHandleCreated) stBusy.CreateControl();

                var barColor = System.Drawing.ColorTranslator.ToWin32(Color.FromArgb(0x10, 0x90, 0x0C));
                var bkColor = System.Drawing.ColorTranslator.ToWin32(p.MainFormFooterBack);

                SendMessage(stBusy.Handle, PBM_SETBARCOLOR, IntPtr.Zero, (IntPtr)barColor);
                SendMessage(stBusy.Handle, PBM_SETBKCOLOR, IntPtr.Zero, (IntPtr)bkColor);
            }
            catch
            {
                // no-op
            }
        }

        /// <summary>
        /// Removing the handler before adding it leaves exactly one subscription, however many
        /// times this runs. Instance is a static accessor, so the FormClosed unwire is what stops
        /// its event from referencing this form after it closes.
        /// </summary>
        private void WireLanguageEvents_Main()
        {
            UiLanguageHub.Instance.LanguageChanged -= UiLanguageHub_LanguageChanged;
            UiLanguageHub.Instance.LanguageChanged += UiLanguageHub_LanguageChanged;
            FormClosed -= MainForm_FormClosed_UnwireLanguage;
            FormClosed += MainForm_FormClosed_UnwireLanguage;
        }
        private void MainForm_FormClosed_UnwireLanguage(object sender, FormClosedEventArgs e)
        {
            try { UiLanguageHub.Instance.LanguageChanged -= UiLanguageHub_LanguageChanged; } catch { }
        }
        /// <summary>
        /// Menu text and the startup guide are refreshed inside Ui. The LED tooltips and the
        /// session's status localization are each wrapped in try, so a failure in one does not
        /// block the other refreshes.
        /// </summary>
        private void UiLanguageHub_LanguageChanged(object sender, EventArgs e)
        {
            Ui(() =>
            {
                ApplyUiText_TopMenus();
                _helpFlow.RefreshTextIfAny();
            });
            try { RefreshHeaderLedTooltips(); } catch { }
            UpdateChildHeaderConnectionText();
            try { _conSession.RefreshStatusLocalization(); } catch { }
        }
        /// <summary>
        /// All handlers except StatusChanged are lambdas, so they cannot be removed. Calling this
        /// twice for the same session would run every handler twice.
        /// </summary>
        private void WireComSessionEvents()
        {
            _conSession.StatusChanged += ComSession_StatusChanged;
            _conSession.ErrorOccurred += (_, msg0) =>
            {
                // Errors are dropped while the COM dialog is modal. A null message is treated as
                // empty, and an empty or whitespace-only message shows nothing.
                if (_comDialogModal) return;
                var msg = (msg0 ?? "").Trim();
                if (msg.Length == 0) return;
                Ui(() =>
                {
                    if (IsDisposed) return;
                    MessageBox.Show(this, msg, Domain.Language.AppText.Dialog_Title_ConnectionError,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
            };

            // The flags are reset before any UI work, so a RefreshConnectionIndicator call already
            // queued sees them as offline. AlarmPrevActive is written as -1 on both connect and
            // disconnect, so it starts from the same value after every link change.
            _conSession.Disconnected += (_, __) =>
            {
                _helpFlow.ResetForNewOnlineSession();
                _isOnline = false;
                _lastWorkerOnline = false;
                Interlocked.Exchange(ref _atomic.AlarmPrevActive, -1);
                Ui(() =>
                {
                    _conLedOverrideByApply = false;
                    // An active power-reset flow is left untouched. Otherwise its UI is reset with
                    // applyToDriver false and the message not suppressed.
                    if (!IsPowerResetUiActiveNow())
                        ResetPowerResetUi(false, false);
                });
                // Only the header labels honor the apply suppression. The buttons and the LED
                // always follow the disconnect.
                if (!_suppressHeaderUpdateDuringApply)
                    RefreshHeaderFromSession(false);
                UpdateOnlineButtons(false);
                RefreshConnectionIndicator();
            };


            // Runs in this order: flags, power-reset UI, header, buttons, LED, driver snapshot
            // feed, a one-time firmware support check, then a rebuild of the open child views.
            // Later ConnectSnapshotUpdated events refresh the header again. The only await is on
            // an already completed task.
            _conSession.Connected += async (_, __) =>
            {
                _isOnline = true;
                _lastWorkerOnline = true;
                Interlocked.Exchange(ref _atomic.AlarmPrevActive, -1);
                Ui(() =>
                {
                    _conLedOverrideByApply = false;
                    if (!IsPowerResetUiActiveNow())
                        ResetPowerResetUi(false, false);
                });
                if (!_suppressHeaderUpdateDuringApply)
                    RefreshHeaderFromSession(true);
                UpdateOnlineButtons(true);
                RefreshConnectionIndicator();
                try { EnsureDriverSnapshotFeed(); } catch { }
                Ui(() => CheckFirmwareSupportOnConnectedOnce());
                RebuildOpenChildViewsForConnectionContext();
                _helpFlow.ResetForNewOnlineSession();
                _helpFlow.IgnoreAutoDismissJustAfterConnect();
                await Task.CompletedTask;
            };

            // Always refreshes with connected set to true, so it assumes the session is still up.
            // It is ignored after the form is disposed or while apply suppression is on.
            _conSession.ConnectSnapshotUpdated += (_, __) =>
            {
                if (IsDisposed) return;
                if (_suppressHeaderUpdateDuringApply) return;
                RefreshHeaderFromSession(true);
            };
        }
        /// <summary>
        /// Both the UI lock and the footer come from the same status object, so they change
        /// together.
        /// </summary>
        private void ComSession_StatusChanged(object sender, ConnectionSessionStatus status)
        {
            UpdateUiLockState(fullRead: status.UiLockedByFullRead);
            ApplyFooterFromSessionStatus(status);
        }

        /// <summary>
        /// The streaming worker's view of the link. The power-reset reset here suppresses its
        /// message, unlike the one on session disconnect. The LED refresh runs outside the Ui
        /// block, and it posts its own update.
        /// </summary>
        private void ComWorker_OnlineStateChanged(object sender, bool online)
        {
            Ui(() =>
            {
                _lastWorkerOnline = online;
                if (!online)
                {
                    if (!IsPowerResetUiActiveNow())
                        ResetPowerResetUi(false, suppressMessage: true);
                }
            });
            RefreshConnectionIndicator();
        }
        /// <summary>
        /// Consumes the full-read request with an atomic swap to 0, so one request gives at most
        /// one reload even if the close event fires twice. Example: the flag is 1, Exchange returns
        /// 1, the flag becomes 0 and the reload runs; a second call gets 0 and returns. If the
        /// session is offline or has no port or connect result, the request is still consumed and
        /// dropped. Reload errors are swallowed.
        /// </summary>
        private async Task RunModelViewClosedCleanupAsync()
        {
            SetInitialModelDecisionPending(false);
            _helpFlow.RequestShowStartupGuideIfNeeded();

            if (!IsPowerResetUiActiveNow())
                ResetPowerResetUi(applyToDriver: null, suppressMessage: false);
            _conLedOverrideByApply = false;

            if (Interlocked.Exchange(ref _ensureFullReadWhenModelViewClosed, 0) == 0)
                return;
            if (!_isOnline || _conSession.CurrentDriverPort == null || _conSession.CurrentConnectResult == null)
                return;

            try { await _conSession.ReloadFullParameterListAsync(CancellationToken.None); }
            catch { }
        }
        /// <summary>
        /// Counts only a change from Float or Document to Hidden as a close. Float→Hidden runs the
        /// cleanup. Document→Float, DockLeft→Hidden and Unknown→Hidden do not.
        /// </summary>
        private async void ModelView_DockStateChanged(object sender, EventArgs e)
        {
            if (!(sender is ModelView view))
                return;

            var prev = _modelViewLastDockState;
            var cur = view.DockState;
            // The stored state is updated before any await, so a later event compares against the
            // newest state even while cleanup is still running.
            _modelViewLastDockState = cur;

            bool wasPinned =
                prev == DockState.Float ||
                prev == DockState.Document;

            bool nowClosed =
                cur == DockState.Hidden;

            if (nowClosed && wasPinned)
            {
                await RunModelViewClosedCleanupAsync();
            }
        }
        /// <summary>
        /// Only the optional progress value is forwarded to the session's ReportProgress. A null
        /// Progress does nothing.
        /// </summary>
        private void ModelView_ApplyUi(object sender, ModelView.ApplyUiEventArgs e)
        {
            Ui(() =>
            {
                if (IsDisposed) return;

                // --- Footer progress ---
                if (e.Progress.HasValue)
                    _conSession.ReportProgress(e.Progress.Value);
            });
        }
        /// <summary>
        /// Several calls before the model view closes collapse into a single reload, because the
        /// flag is set to 1 and not counted.
        /// </summary>
        internal void RequestEnsureFullReadWhenModelViewClosed()
        {
            Interlocked.Exchange(ref _ensureFullReadWhenModelViewClosed, 1);
        }
        /// <summary>
        /// LED on means both the session and the worker report online. Example: session online but
        /// worker offline gives an LED that is off.
        /// </summary>
        private void RefreshConnectionIndicator()
        {
            Ui(() =>
            {
                if (IsDisposed) return;
                if (_conLedOverrideByApply) return;

                SetConnectionLed(_isOnline && _lastWorkerOnline);
            });
        }
        /// <summary>
        /// When disconnected, the labels are reset to "-" and the driver label gets the unknown
        /// text. The version label is kept under the Offline transport, so an offline firmware
        /// number stays visible. When connected, all labels come from the session's cached text.
        /// </summary>
        private void RefreshHeaderFromSession(bool connected)
        {
            Ui(() =>
            {
                if (!connected)
                {
                    lblComValue.Text = "-";
                    lblBaudValue.Text = "-";
                    if (!IsOfflineTransportSelected())
                        lblVersionValue.Text = "-";
                    lblDriverValue.Text = Domain.Language.AppText.Common_UnknownInParen;
                    lblMotorValue.Text = "-";

                    UpdateChildHeaderConnectionText();
                    return;
                }
                // Any endpoint that is neither serial nor TCP maps to None, never Offline.
                // After a connected refresh, IsOfflineTransportSelected is therefore always false.
                _selectedTransport = _conSession.LastEndpoint switch
                {
                    EndpointOpenConfig.Serial => TransportKind.SerialCom,
                    EndpointOpenConfig.Tcp => TransportKind.EthernetTcp,
                    _ => TransportKind.None
                };

                // FirmUpdate/USB scan 用の serial hint：
                // - 接続中：LastEndpoint が Serial なら最新化
                // - 切断後：前回の Serial endpoint を保持して「切断前に使った PortName」を出す
                if (_conSession.LastEndpoint is EndpointOpenConfig.Serial s)
                    _firmUpdateSerialHint = s;

                // オンラインになったら Offline FW 表示は解除（header主導権をセッションへ戻す）
                _offlineFirmwareNo = null;

                lblComValue.Text = _conSession.CurrentEndpointText;
                lblBaudValue.Text = _conSession.CurrentLinkText;

                // Version（FWはセッションキャッシュを唯一の表示ソースにする = Fast=RAM / Full=ECAT取得済み）
                var fw = _conSession.CurrentFirmwareText;
                // "-" is shown unchanged, and any other firmware text gets a "v" prefix.
                lblVersionValue.Text = (fw == "-") ? "-" : ("v" + fw);
                // Driver (コネクト時点のスナップショット)
                lblDriverValue.Text = _conSession.CurrentDriverText;

                // Motor（DriverSnapshotFeedが取れていればMotorCode）
                var motorText = _conSession.CurrentMotorDisplayText;
                // Null, whitespace-only and "-" motor text all show as "-".
                lblMotorValue.Text = string.IsNullOrWhiteSpace(motorText) || motorText == "-" ? "-" : motorText;

                UpdateChildHeaderConnectionText();
            });
        }
        private bool IsOfflineTransportSelected()
        {
            return _selectedTransport == TransportKind.Offline;
        }
        /// <summary>
        /// Picks the header text in order: offline firmware text or plain offline text, then the
        /// normalized endpoint text, then the transport's button name, then the unselected text.
        /// Example: TCP selected and endpoint "-" gives the TCP button name.
        /// </summary>
        private string BuildConnectionHeaderText()
        {
            if (IsOfflineTransportSelected())
            {
                if (!string.IsNullOrWhiteSpace(_offlineFirmwareNo))
                    return string.Format(UiText.Header_OfflineFw_Format, _offlineFirmwareNo);
                return UiText.Footer_Offline;
            }

            var endText = _conSession.CurrentEndpointText;
            if (!string.IsNullOrWhiteSpace(endText) && endText != "-")
                return ConnectionHeaderText.Normalize(endText);

            return _selectedTransport switch
            {
                TransportKind.SerialCom => UiText.ConnectionMethodSelectView_Button_Com,
                TransportKind.EthernetTcp => UiText.ConnectionMethodSelectView_Button_Tcp,
                _ => UiText.Header_Conn_Unselected,
            };
        }
        /// <summary>
        /// The text is built once per call and pushed only to contents derived from DockChildBase.
        /// Other contents and disposed children are skipped.
        /// </summary>
        private void UpdateChildHeaderConnectionText()
        {
            Ui(() =>
            {
                if (IsDisposed) return;

                // 子画面(DockContent)が自分で持っている header label を直接更新する
                // ここでは「表示用文字列」だけ更新するため、子のRefreshと衝突しにくい
                var dp = dockPanel1;
                if (dp == null || dp.IsDisposed) return;

                var text = BuildConnectionHeaderText();

                for (int i = 0; i < dp.Contents.Count; i++)
                {
                    var c = dp.Contents[i] as DockChildBase;
                    if (c == null || c.IsDisposed) continue;
                    c.SetHeaderConnectionText(text);
                }
            });
        }
        private OwnedFloatWindowFactory _floatWindowFactory;

        private (DriverKind driver, int motorCode, int degType)? _parameterViewKey;

        // 通信接続やFW/DriverSnapshotの確定で、再生成が必要なときの dedupe キー
        private (DriverKind driver, int motorCode, int capVer, int fwKey)? _lastChildRebuildContextKey;

        // ---- Footer: help icon ----
        private PictureBox _footerHelpIcon;
        private bool _footerHelpIconHover;

        // DOCKの隠し幅マージン
#pragma warning disable 0169
        private const int DOCK_BORDER_HIDE = 12;
        private const int DOCK_MARGIN = 5;
        private const int BORDER_THICKNESS = 1;   // 影の中にある実線（デバイスの実質的な輪郭）
        private const int CORNER_RADIUS = 8;      // 角丸の半径
        private const int FLOAT_EXTRA_BOTTOM = 10; // Floatウィンドウ下部の隠し領域
        private const int FLOAT_EXTRA_RIGHT = 10;  // Floatウィンドウ右側の隠し領域
        private const int HITTEST_GRIP = 12;      // 影の中まで掴める幅
        private const int HITTEST_CORNER = 12;    // 角は HTCORNER
        /// <summary>
        /// Standard Win32 values: the non-client left-button-down message and the caption hit-test
        /// code.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int HTCAPTION = 2;
        // =========================
        // Redraw / Theme apply (perf)
        // =========================
        private int _lightweightRedrawQueued;
        private int _nativeThemeReapplyQueued;

        private int _regionUpdatePending;

    }
}
