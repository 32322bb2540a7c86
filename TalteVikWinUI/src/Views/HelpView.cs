/*
 * Shows bundled PDF manuals in tabs inside a borderless window that works either as a startup
 * guide, shown without taking focus, or as a movable, resizable help window. The form builds one
 * tab page per topic, and each page wraps a PdfEmbedHost. That host creates a WebView2 control by
 * reflection and points it at a local file. When the viewer cannot be created or started, it shows
 * a repair panel with repair and open-externally buttons instead. Files are looked up in a PDF
 * folder beside the executable, first by direct path and then through a filename index that a
 * background task builds once; an English UI prefers an "_en" variant. Pages load only when first
 * selected, WarmUpOnceAsync can preload the selected page before showing, and tab titles and fonts
 * only appear after ReloadText and ApplyTheme have been called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.Domain.Language;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// 起動時の案内および F1 ヘルプとして PDF を埋め込み表示するビュー。
    /// 非モーダル表示。
    /// </summary>
    public sealed class HelpView : Form
    {
        /// <summary>
        /// 起動案内か、F1ヘルプ（非モーダル・サイズ変更可）かを切り替える。
        /// </summary>
        public enum GuideMode
        {
            /// <summary>起動時専用：ESC/×で閉じる。</summary>
            Startup,

            /// <summary>F1専用：非モーダルで移動・サイズ変更可能。</summary>
            Help
        }

        /// <summary>
        /// Keys for _pages. The order of tabs on screen comes from the AddPdfTab and AddManualTab
        /// calls in BuildTabs, not from the order of these members.
        /// </summary>
        private enum GuideTab
        {
            Model,
            Parameter,
            Status,
            Control,
            Command,
            Alarm,
            Program,
            Graph,
            ParameterManual,
            CommandManual
        }

        /// <summary>
        /// Implemented by both page types; the form's ApplyTheme walks every tab page and forwards
        /// the palette to those that implement this.
        /// </summary>
        private interface IGuideThemeAware
        {
            void ApplyTheme(UiThemePalette p);
        }

        /// <summary>
        /// Lets the form act on whichever tab is selected without knowing its concrete type;
        /// ActivePdf returns the selected page through this interface.
        /// </summary>
        private interface IPdfHost
        {
            void SetPdf(string path);
            void AdjustZoomToA4Landscape();
            void ReloadLocalizedText();
        }

        /// <summary>
        /// Inner padding applied to every tab page by ApplyTabPagePadding; InitializeComponent also
        /// uses it as the gap under the tab control and as the vertical padding of the bottom close
        /// button.
        /// </summary>
        private const int TabContentInset = 12;
        /// <summary>
        /// Width in client pixels of the band along the left, right and bottom edges that WndProc
        /// reports as a resize border in Help mode.
        /// </summary>
        private const int ResizeGripPx = 6;

        /// <summary>
        /// Fixed at construction. It decides activation on show, whether resize borders exist,
        /// whether the bottom close bar is visible and whether closing raises DismissRequested.
        /// </summary>
        private readonly GuideMode _mode;

        /// <summary>
        /// Created in ApplyTheme from the form's base font and released in Dispose; they stay null
        /// until the first ApplyTheme call.
        /// </summary>
        private Font? _titleFont;
        private Font? _subtitleFont;
        private Font? _tabFont;
        private Font? _closeFont;
        private Font? _closeXFont;

        /// <summary>
        /// Colours used by OnPaintBackground, OnPaint and Tabs_DrawItem. They start as system
        /// colours and change only in ApplyTheme.
        /// </summary>
        private Color _fill;
        private Color _border;
        private bool _isDark;

        /// <summary>
        /// Int flags so Interlocked and Volatile can be used: _warmRunning is 1 while a warm-up is
        /// in progress, and _warmReady becomes 1 after the first successful one.
        /// </summary>
        private int _warmRunning;
        private int _warmReady;
        /// <summary>
        /// Re-entrancy guard shared by ShowAtScreenPoint and ShowCenteredIn; it is 1 only while one
        /// of them is running.
        /// </summary>
        private int _showAtGate;
        /// <summary>
        /// Set at the end of the constructor. Setting ClientSize inside InitializeComponent raises
        /// OnSizeChanged before the tabs exist, so the size, load and active-page paths return
        /// early until this is true.
        /// </summary>
        private bool _uiBuilt;

        private TableLayoutPanel tlRoot;
        private Panel _header;
        private TableLayoutPanel tlHeader;
        private PictureBox _icon;
        private Label _title;
        private Label _subtitle;
        private Button _closeX;
        private TabControl _tabs;
        private Panel _bottom;
        private TableLayoutPanel tlBottom;
        private Button _closeBottom;

        /// <summary>
        /// Maps each topic to its page for SetTabTitle, MoveTabToEnd and ReloadText. BuildTabs
        /// clears it together with the TabControl so both always hold the same pages.
        /// </summary>
        private readonly Dictionary<GuideTab, TabPage> _pages = new Dictionary<GuideTab, TabPage>();

        /// <summary>
        /// Raised by RequestClose only in Startup mode, after the window has been hidden.
        /// </summary>
        public event EventHandler? DismissRequested;

        public HelpView() : this(GuideMode.Startup)
        {
        }

        /// <summary>
        /// Order matters here. InitializeComponent creates the controls, EnsureCloseXButton may
        /// replace _closeX, and only then are handlers wired, so they attach to the final button.
        /// </summary>
        public HelpView(GuideMode mode)
        {
            _mode = mode;
            _fill = SystemColors.Window;
            _border = SystemColors.ControlDark;
            _isDark = false;

            // InitializeComponent already creates a CloseXButton, so this returns at once unless
            // _closeX is a plain Button.
            InitializeComponent();
            EnsureCloseXButton();

            DoubleBuffered = true;
            ResizeRedraw = true;
            // Double buffering together with AllPaintingInWmPaint keeps the full-client background
            // fill and the border drawing from flickering during resize.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            UpdateStyles();

            // The startup guide has no bottom bar; it is closed with the header X button or Esc.
            if (_mode == GuideMode.Startup)
                _bottom.Visible = false;

            WireUiEvents();

            // In the designer, BuildTabs is skipped, so no viewer is created and no files are
            // looked up at design time.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                _uiBuilt = true;
                return;
            }

            BuildTabs();
            _uiBuilt = true;
        }

        #region Form overrides

        /// <summary>
        /// The startup guide appears without taking keyboard focus from the window that is already
        /// active; Help mode activates normally.
        /// </summary>
        protected override bool ShowWithoutActivation => _mode == GuideMode.Startup;

        /// <summary>
        /// WS_EX_TOOLWINDOW keeps the window off the taskbar and Alt+Tab list, and CS_DROPSHADOW
        /// gives the borderless form a shadow.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                const int WS_EX_TOOLWINDOW = 0x80;
                const int CS_DROPSHADOW = 0x20000;

                var cp = base.CreateParams;
                cp.ExStyle |= WS_EX_TOOLWINDOW;
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }

        /// <summary>
        /// After a resize, the page padding is reapplied and the selected PDF's zoom is recomputed
        /// from its new width; the repaint covers children so the owner-drawn tab strip and border
        /// follow the new size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (!_uiBuilt)
                return;

            ApplyTabPagePadding();
            ActivePdf()?.AdjustZoomToA4Landscape();
            _tabs.Invalidate();
            Invalidate(true);
        }

        /// <summary>
        /// The first show loads the selected tab lazily if warm-up has not already done so, then
        /// fits its zoom to the final size.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            ApplyTabPagePadding();
            EnsureActiveTabLoaded();
            ActivePdf()?.AdjustZoomToA4Landscape();
        }

        /// <summary>
        /// Fills the whole client area with _fill instead of BackColor. ApplyTheme sets both to the
        /// same value, so they match once a theme has been applied.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using var bg = new SolidBrush(_fill);
            e.Graphics.FillRectangle(bg, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // One-pixel frame drawn at alpha 110 on dark themes and 90 on light ones. Width and
            // height are reduced by one so the right and bottom lines land inside the client area.
            using var pen = new Pen(Color.FromArgb(_isDark ? 110 : 90, _border), 1f);
            var r = ClientRectangle;
            r.Width -= 1;
            r.Height -= 1;
            e.Graphics.DrawRectangle(pen, r);
        }

        /// <summary>
        /// Base processing runs first so m.Result holds the default hit test. Only HTCLIENT answers
        /// in Help mode at normal window state are rewritten. The top edge is left as client area,
        /// so dragging from the header stays a move.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (_mode != GuideMode.Help)
                return;

            if (WindowState != FormWindowState.Normal)
                return;

            if (m.Msg != NativeMethods.WM_NCHITTEST)
                return;

            if ((int)m.Result != NativeMethods.HTCLIENT)
                return;

            // Worked example: with ClientSize 900x860 and a 6-pixel grip, x <= 6 is left, x >= 894
            // is right and y >= 854 is bottom, so client point (896, 858) becomes HTBOTTOMRIGHT.
            var pt = PointToClient(ExtractScreenPoint(m.LParam));
            var left = pt.X <= ResizeGripPx;
            var right = pt.X >= ClientSize.Width - ResizeGripPx;
            var bottom = pt.Y >= ClientSize.Height - ResizeGripPx;

            // Corners are tested before single edges; otherwise a point in a corner would only
            // resize one way.
            if (left && bottom)
            {
                m.Result = (IntPtr)NativeMethods.HTBOTTOMLEFT;
                return;
            }

            if (right && bottom)
            {
                m.Result = (IntPtr)NativeMethods.HTBOTTOMRIGHT;
                return;
            }

            if (left)
            {
                m.Result = (IntPtr)NativeMethods.HTLEFT;
                return;
            }

            if (right)
            {
                m.Result = (IntPtr)NativeMethods.HTRIGHT;
                return;
            }

            if (bottom)
                m.Result = (IntPtr)NativeMethods.HTBOTTOM;
        }

        /// <summary>
        /// WM_NCHITTEST packs screen coordinates into lParam, with x in the low 16 bits and y in
        /// the next 16. Casting each half to short sign-extends it, so a point on a monitor left of
        /// or above the primary one comes out negative; for example, 0xFFF6 becomes -10.
        /// </summary>
        private static Point ExtractScreenPoint(IntPtr lParam)
        {
            var v = lParam.ToInt64();
            int x = (short)(v & 0xFFFF);
            int y = (short)((v >> 16) & 0xFFFF);
            return new Point(x, y);
        }

        /// <summary>
        /// Disposes only the fonts this class created; child controls, including viewers, are
        /// disposed by the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _titleFont?.Dispose();
                _subtitleFont?.Dispose();
                _tabFont?.Dispose();
                _closeFont?.Dispose();
                _closeXFont?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Ctrl+V is checked at form level before any child sees it. When the clipboard holds a
        /// file drop with a PDF, the first one replaces the selected page's document and the key is
        /// consumed. Otherwise the key continues through normal processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.V))
            {
                var path = TryGetPdfFromClipboard();
                if (path != null)
                {
                    ActivePdf()?.SetPdf(path);
                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Returns true without doing anything once a warm-up has succeeded. A call that arrives
        /// while another is running returns false at once instead of waiting. WarmUpCoreAsync
        /// swallows readiness failures and returns true, so the first run that finishes marks the
        /// view ready.
        /// </summary>
        public async Task<bool> WarmUpOnceAsync(int timeoutMs)
        {
            if (IsDisposed)
                return false;

            if (Volatile.Read(ref _warmReady) != 0)
                return true;

            // Exchange returns the previous value; a non-zero value means another call already
            // owns the warm-up.
            if (Interlocked.Exchange(ref _warmRunning, 1) != 0)
                return false;

            try
            {
                var ok = await WarmUpCoreAsync(timeoutMs);
                if (ok)
                    Volatile.Write(ref _warmReady, 1);
                return ok;
            }
            finally
            {
                // Cleared in finally so an exception from the core routine cannot block later
                // warm-up attempts.
                Interlocked.Exchange(ref _warmRunning, 0);
            }
        }

        /// <summary>
        /// A call that arrives while another show call is still running returns without doing
        /// anything rather than queueing.
        /// </summary>
        public void ShowAtScreenPoint(Point screenPoint, IntPtr ownerHandle)
        {
            if (Interlocked.Exchange(ref _showAtGate, 1) != 0)
                return;

            try
            {
                ShowPreparedAt(screenPoint, ownerHandle);
            }
            finally
            {
                Interlocked.Exchange(ref _showAtGate, 0);
            }
        }

        public void ShowCenteredIn(Rectangle ownerBounds, IntPtr ownerHandle)
        {
            if (Interlocked.Exchange(ref _showAtGate, 1) != 0)
                return;

            try
            {
                ShowPreparedCentered(ownerBounds, ownerHandle);
            }
            finally
            {
                Interlocked.Exchange(ref _showAtGate, 0);
            }
        }

        /// <summary>
        /// Shrinks the window to fit inside the target screen's working area less 8 pixels on each
        /// side, then clamps its top-left corner into that area. Example: working area 0,0 to
        /// 1920x1040, window 900x860, point (1500, 300); maxX = 1920 - 900 - 8 = 1012 and maxY =
        /// 1040 - 860 - 8 = 172, so the window lands at (1012, 172).
        /// </summary>
        public void UpdatePositionFromScreenPoint(Point screenPoint)
        {
            try
            {
                var wa = Screen.FromPoint(screenPoint).WorkingArea;

                var maxW = Math.Max(1, wa.Width - 16);
                var maxH = Math.Max(1, wa.Height - 16);
                if (Width > maxW || Height > maxH)
                    Size = new Size(Math.Min(Width, maxW), Math.Min(Height, maxH));

                var minX = wa.Left + 8;
                var maxX = wa.Right - Width - 8;
                // If the window is still wider than the area, because MinimumSize stops it
                // shrinking further, maxX falls below minX and the window is pinned to the left
                // margin instead. The y axis is handled the same way.
                var x = maxX >= minX ? Math.Clamp(screenPoint.X, minX, maxX) : minX;

                var minY = wa.Top + 8;
                var maxY = wa.Bottom - Height - 8;
                var y = maxY >= minY ? Math.Clamp(screenPoint.Y, minY, maxY) : minY;

                Location = new Point(x, y);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dark mode is read from ThemeHub rather than from the palette. The header, bottom bar,
        /// close buttons and tabs all take the same fill, and every font is rebuilt relative to the
        /// form's current font. The palette is then passed on to each themed page.
        /// </summary>
        public void ApplyTheme(UiThemePalette p)
        {
            _isDark = ThemeHub.Instance.Current == UiTheme.Dark;
            _fill = _isDark ? p.Input_DarkBack : p.Input_LightBack;
            _border = p.All_BtnHoverBorder;

            BackColor = _fill;

            try { _header.BackColor = _fill; } catch { }
            try { _bottom.BackColor = _fill; } catch { }

            _title.ForeColor = p.All_Fore;
            _subtitle.ForeColor = _isDark
                ? ControlPaint.Light(p.Disabled_Fore, 0.15f)
                : ControlPaint.Dark(p.Disabled_Fore);

            _closeX.ForeColor = p.All_Fore;
            _closeX.BackColor = _fill;

            _tabs.ForeColor = p.All_Fore;
            _tabs.BackColor = _fill;

            _closeBottom.ForeColor = p.All_Fore;
            _closeBottom.BackColor = _fill;
            _closeBottom.FlatAppearance.BorderColor = Color.FromArgb(160, _border);

            // Falls back to the message-box font and then to the default control font if the form
            // has no font.
            var baseFont = Font ?? SystemFonts.MessageBoxFont ?? Control.DefaultFont;

            // Point sizes are offsets from the base font. For a 9 pt base, the close glyph is 27
            // pt, the title 21 pt, the subtitle 13 pt, the tabs 11 pt and the bottom button 12 pt.
            var oldCloseXFont = _closeXFont;
            _closeXFont = SafeCreateFont(baseFont, baseFont.SizeInPoints + 18f, FontStyle.Bold);
            _closeX.Font = _closeXFont;
            oldCloseXFont?.Dispose();
            // Turns off visual-style background and auto-size so the themed BackColor shows and
            // the 72x72 button does not grow with the large glyph font.
            ApplyCloseXLayout();

            var oldTitleFont = _titleFont;
            var oldSubtitleFont = _subtitleFont;
            var oldTabFont = _tabFont;
            var oldCloseFont = _closeFont;

            _titleFont = SafeCreateFont(baseFont, baseFont.SizeInPoints + 12f, FontStyle.Bold);
            _subtitleFont = SafeCreateFont(baseFont, baseFont.SizeInPoints + 4f, FontStyle.Regular);
            _tabFont = SafeCreateFont(baseFont, baseFont.SizeInPoints + 2f, FontStyle.Bold);
            _closeFont = SafeCreateFont(baseFont, baseFont.SizeInPoints + 3f, FontStyle.Bold);

            _title.Font = _titleFont;
            _subtitle.Font = _subtitleFont;
            _tabs.Font = _tabFont;
            _closeBottom.Font = _closeFont;

            oldTitleFont?.Dispose();
            oldSubtitleFont?.Dispose();
            oldTabFont?.Dispose();
            oldCloseFont?.Dispose();

            // The 56-pixel badge is centred inside the 64x64 picture box, because the box uses
            // CenterImage.
            _icon.Image = IconFactory.GetThemedHelpBadge(ThemeHub.Instance.Current, 56, false, _isDark);

            // Both page types implement the interface, so each one recolours its own background,
            // buttons and repair panel.
            foreach (TabPage page in _tabs.TabPages)
            {
                if (page is IGuideThemeAware aware)
                    aware.ApplyTheme(p);
            }

            _tabs.Invalidate();
            Invalidate();
        }

        /// <summary>
        /// A missing localized string becomes empty text. Tab pages get their titles only here, so
        /// tabs are blank until this has run once.
        /// </summary>
        public void ReloadText()
        {
            Text = UiText.MainForm_StartupGuide_TabTitle ?? "";
            _title.Text = UiText.MainForm_StartupGuide_Title ?? "";
            _subtitle.Text = UiText.MainForm_StartupGuide_Body ?? "";
            _closeBottom.Text = UiText.MainForm_StartupGuide_Close ?? "";

            SetTabTitle(GuideTab.Model, AppText.Dialog_Title_Model ?? "");
            SetTabTitle(GuideTab.Parameter, AppText.Dialog_Title_Parameter ?? "");
            SetTabTitle(GuideTab.Status, AppText.Dialog_Title_Status ?? "");
            SetTabTitle(GuideTab.Control, AppText.Dialog_Title_Control ?? "");
            SetTabTitle(GuideTab.Command, AppText.Dialog_Title_Command ?? "");
            SetTabTitle(GuideTab.Alarm, AppText.Dialog_Title_Alarm ?? "");
            SetTabTitle(GuideTab.Program, AppText.Dialog_Title_Program ?? "");
            SetTabTitle(GuideTab.Graph, AppText.Dialog_Title_Graph ?? "");
            SetTabTitle(GuideTab.ParameterManual, AppText.Dialog_Title_ParamManu ?? "");
            SetTabTitle(GuideTab.CommandManual, AppText.Dialog_Title_CommandManu ?? "");

            // Pages that have already loaded a file switch to the file for the current language;
            // pages never selected are left alone until they load. Each embedded host also
            // rebuilds its repair-panel text.
            foreach (var page in _pages.Values)
            {
                if (page is PdfTabPage pdfPage)
                    pdfPage.ReloadLocalizedPdfIfLoaded();
                else if (page is ManualTabPage manualPage)
                    manualPage.ReloadLocalizedPdfIfLoaded();

                if (page is IPdfHost host)
                    host.ReloadLocalizedText();
            }

            // Different tab titles can change the layout, so the selected PDF's zoom is fitted
            // again.
            ActivePdf()?.AdjustZoomToA4Landscape();
        }

        #endregion

        #region Show / warm-up

        /// <summary>
        /// Forces the form handle first, pads and lazily loads the selected tab, and then waits up
        /// to timeoutMs for that page to finish navigating. Every failure or timeout is swallowed,
        /// and the result is always true.
        /// </summary>
        private async Task<bool> WarmUpCoreAsync(int timeoutMs)
        {
            EnsureHandleCreatedSafe();
            ApplyTabPagePadding();
            EnsureActiveTabLoaded();

            try
            {
                if (_tabs.SelectedTab is PdfTabPage pdfPage)
                    await pdfPage.EnsureReadyStrictAsync(timeoutMs);
                else if (_tabs.SelectedTab is ManualTabPage manualPage)
                    await manualPage.EnsureReadyStrictAsync(timeoutMs);
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// CreateControl followed by reading Handle makes sure a window handle exists while the
        /// form is still hidden; any failure is ignored.
        /// </summary>
        private void EnsureHandleCreatedSafe()
        {
            try
            {
                if (!IsHandleCreated)
                {
                    CreateControl();
                    _ = Handle;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The position is set before Show so the window first appears at its final place. The
        /// z-order step and zoom fit then run against the shown window.
        /// </summary>
        private void ShowPreparedAt(Point screenPoint, IntPtr ownerHandle)
        {
            if (IsDisposed)
                return;

            UpdatePositionFromScreenPoint(screenPoint);
            EnsureShown(ownerHandle);
            BringToFrontIfStartup();
            ActivePdf()?.AdjustZoomToA4Landscape();
        }

        /// <summary>
        /// Same sequence as ShowPreparedAt, but it centres the window over the owner's bounds
        /// instead of clamping it to a point.
        /// </summary>
        private void ShowPreparedCentered(Rectangle ownerBounds, IntPtr ownerHandle)
        {
            if (IsDisposed)
                return;

            UpdateCenteredPosition(ownerBounds);
            EnsureShown(ownerHandle);
            BringToFrontIfStartup();
            ActivePdf()?.AdjustZoomToA4Landscape();
        }

        /// <summary>
        /// A startup guide is shown without activation and so may sit under other windows. It is
        /// raised here without being focused; Help mode is left to normal activation.
        /// </summary>
        private void BringToFrontIfStartup()
        {
            if (_mode != GuideMode.Startup)
                return;

            try
            {
                if (IsHandleCreated)
                    NativeMethods.BringNoActivateToFront(Handle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Already visible means nothing happens, so repeated show calls only move the window. With
        /// an owner handle, the window is shown as an owned window and stays above that owner.
        /// </summary>
        private void EnsureShown(IntPtr ownerHandle)
        {
            if (Visible)
                return;

            EnsureHandleCreatedSafe();

            try
            {
                var owner = WrapOwner(ownerHandle);
                if (owner != null)
                    Show(owner);
                else
                    Show();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Centres on the owner's rectangle, then clamps to the working area of the screen holding
        /// that rectangle. Example: owner at (100, 100) sized 1200x900 with a 900x860 window gives
        /// x = 100 + 150 = 250 and y = 100 + 20 = 120.
        /// </summary>
        private void UpdateCenteredPosition(Rectangle ownerBounds)
        {
            try
            {
                StartPosition = FormStartPosition.Manual;

                var wa = Screen.FromRectangle(ownerBounds).WorkingArea;
                var x = ownerBounds.Left + (ownerBounds.Width - Width) / 2;
                var y = ownerBounds.Top + (ownerBounds.Height - Height) / 2;

                if (x < wa.Left) x = wa.Left;
                if (y < wa.Top) y = wa.Top;
                if (x + Width > wa.Right) x = wa.Right - Width;
                if (y + Height > wa.Bottom) y = wa.Bottom - Height;

                Location = new Point(x, y);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A zero handle means no owner, and the window is shown on its own.
        /// </summary>
        private static IWin32Window? WrapOwner(IntPtr ownerHandle)
        {
            return ownerHandle != IntPtr.Zero ? new OwnerWindow(ownerHandle) : null;
        }

        /// <summary>
        /// Hides instead of closing, so the form, its pages and any loaded viewers stay alive for
        /// the next show. Only the startup guide reports the dismissal.
        /// </summary>
        private void RequestClose()
        {
            try { Hide(); } catch { }

            if (_mode == GuideMode.Startup)
            {
                try { DismissRequested?.Invoke(this, EventArgs.Empty); } catch { }
            }
        }

        #endregion

        #region Tabs / UI events

        /// <summary>
        /// Rebuilds every page from scratch. The file names given here are looked up through
        /// TryResolvePdfPath when a page first loads, not at construction.
        /// </summary>
        private void BuildTabs()
        {
            _tabs.TabPages.Clear();
            _pages.Clear();

            AddPdfTab(GuideTab.Model, "Model.pdf");
            AddPdfTab(GuideTab.Parameter, "Parameter.pdf");
            AddPdfTab(GuideTab.Status, "Status.pdf");
            AddPdfTab(GuideTab.Control, "Control.pdf");
            AddPdfTab(GuideTab.Command, "Command.pdf");
            AddPdfTab(GuideTab.Alarm, "Alarm.pdf");
            AddPdfTab(GuideTab.Program, "Program.pdf");
            AddPdfTab(GuideTab.Graph, "Graph.pdf");
            AddManualTab(GuideTab.ParameterManual, "ParameterManual_MC200.pdf", "ParameterManual_MC300.pdf");
            AddManualTab(GuideTab.CommandManual, "CommandManual_MC200.pdf", "CommandManual_MC300.pdf");

            // The manual tabs are already added last; these calls keep them at the end of the
            // strip.
            MoveTabToEnd(GuideTab.ParameterManual);
            MoveTabToEnd(GuideTab.CommandManual);

            // Fixes the tab size using the font in effect now, then applies the content inset to
            // every page.
            UpdateTopTabLayout();
            ApplyTabPagePadding();
            _tabs.Visible = true;
        }

        /// <summary>
        /// The header panel, icon, title and subtitle all start a window drag. KeyDown reaches the
        /// form first because InitializeComponent sets KeyPreview.
        /// </summary>
        private void WireUiEvents()
        {
            _closeX.Click += CloseRequested_Click;
            _closeBottom.Click += CloseRequested_Click;

            _tabs.DrawItem += Tabs_DrawItem;
            _tabs.SelectedIndexChanged += Tabs_SelectedIndexChanged;

            _header.MouseDown += Header_MouseDown;
            _icon.MouseDown += Header_MouseDown;
            _title.MouseDown += Header_MouseDown;
            _subtitle.MouseDown += Header_MouseDown;

            KeyDown += StartupGuideView_KeyDown;
        }

        private void CloseRequested_Click(object? sender, EventArgs e)
        {
            RequestClose();
        }

        /// <summary>
        /// Loads the newly selected page on first visit, fits its zoom, and repaints the
        /// owner-drawn tab strip so the selection indicator moves.
        /// </summary>
        private void Tabs_SelectedIndexChanged(object? sender, EventArgs e)
        {
            EnsureActiveTabLoaded();
            ActivePdf()?.AdjustZoomToA4Landscape();
            _tabs.Invalidate();
            ApplyTabPagePadding();
        }

        /// <summary>
        /// Esc closes in both modes, with the same effect as the close buttons.
        /// </summary>
        private void StartupGuideView_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                RequestClose();
        }

        /// <summary>
        /// Swaps a plain Button for a CloseXButton at the same parent index and bounds, copying
        /// only the listed properties. It has to run before WireUiEvents, because click handlers
        /// attached to the old button would be lost when it is disposed.
        /// </summary>
        private void EnsureCloseXButton()
        {
            if (_closeX is CloseXButton)
                return;

            var old = _closeX;
            var parent = old.Parent;
            if (parent is null)
                return;

            var bounds = old.Bounds;
            var index = parent.Controls.GetChildIndex(old);

            var replacement = new CloseXButton
            {
                Name = old.Name,
                Anchor = old.Anchor,
                TabIndex = old.TabIndex,
                TabStop = old.TabStop,
                Visible = old.Visible,
                Enabled = old.Enabled,
                BackColor = old.BackColor,
                ForeColor = old.ForeColor,
            };

            parent.Controls.Add(replacement);
            parent.Controls.SetChildIndex(replacement, index);
            parent.Controls.Remove(old);
            old.Dispose();

            _closeX = replacement;
            _closeX.Bounds = bounds;
        }

        /// <summary>
        /// Turning off visual-style background lets the BackColor set by ApplyTheme show; turning
        /// off AutoSize keeps the 72x72 size even with the enlarged font.
        /// </summary>
        private void ApplyCloseXLayout()
        {
            if (_closeX is null)
                return;

            _closeX.UseVisualStyleBackColor = false;
            _closeX.AutoSize = false;
        }

        /// <summary>
        /// Releases mouse capture and sends a non-client left-button-down with HTCAPTION, so
        /// Windows runs its own move loop and the borderless window can be dragged by its header.
        /// </summary>
        private void Header_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            try
            {
                NativeMethods.ReleaseCapture();
                NativeMethods.SendMessage(Handle, NativeMethods.WM_NCLBUTTONDOWN, NativeMethods.HTCAPTION, 0);
            }
            catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
            {
                // No user32 (Mono): the window cannot be dragged by its header.
            }
        }

        /// <summary>
        /// A PDF dropped onto the page replaces only that page's document. page.SetPdf also marks
        /// the page as loaded, so a later EnsureDefaultLoaded will not bring back the default file.
        /// </summary>
        private void AddPdfTab(GuideTab tab, string? defaultFileName = null)
        {
            var page = new PdfTabPage(defaultFileName);
            _pages[tab] = page;
            _tabs.TabPages.Add(page);

            page.PdfDropped += (_, path) =>
            {
                page.SetPdf(path);
                page.AdjustZoomToA4Landscape();
            };
        }

        /// <summary>
        /// The page receives one file per model button and chooses between them by its current
        /// model selection.
        /// </summary>
        private void AddManualTab(GuideTab tab, string mc200File, string mc300File)
        {
            var page = new ManualTabPage(mc200File, mc300File);
            _pages[tab] = page;
            _tabs.TabPages.Add(page);
        }

        /// <summary>
        /// A tab that was never built is ignored.
        /// </summary>
        private void SetTabTitle(GuideTab tab, string title)
        {
            if (_pages.TryGetValue(tab, out var page))
                page.Text = title ?? "";
        }

        /// <summary>
        /// Remove followed by Add puts the page at the last index; an unknown tab is ignored.
        /// </summary>
        private void MoveTabToEnd(GuideTab tab)
        {
            if (!_pages.TryGetValue(tab, out var page))
                return;

            _tabs.TabPages.Remove(page);
            _tabs.TabPages.Add(page);
        }

        /// <summary>
        /// Tabs get a fixed width of 160 and a height of at least 34. Example: a font height of 20
        /// gives max(34, 38), so 38. An empty strip is left untouched.
        /// </summary>
        private void UpdateTopTabLayout()
        {
            if (_tabs.TabCount <= 0)
                return;

            var h = Math.Max(34, _tabs.Font.Height + 18);

            _tabs.Alignment = TabAlignment.Top;
            _tabs.Multiline = true;
            _tabs.SizeMode = TabSizeMode.Fixed;
            _tabs.ItemSize = new Size(160, h);
            _tabs.Invalidate();
        }

        /// <summary>
        /// Every page gets the same inset on all sides; pages that already have it are skipped.
        /// </summary>
        private void ApplyTabPagePadding()
        {
            if (_tabs.TabCount <= 0)
                return;

            var pad = new Padding(TabContentInset);

            foreach (TabPage page in _tabs.TabPages)
            {
                if (page.Padding != pad)
                    page.Padding = pad;
            }
        }

        /// <summary>
        /// Each page type guards its own load with an Interlocked flag, so repeated calls from
        /// show, warm-up and selection changes load a page at most once.
        /// </summary>
        private void EnsureActiveTabLoaded()
        {
            if (!_uiBuilt)
                return;

            if (_tabs.SelectedTab is PdfTabPage pdfPage)
            {
                pdfPage.EnsureDefaultLoaded();
                return;
            }

            if (_tabs.SelectedTab is ManualTabPage manualPage)
                manualPage.EnsureLoaded();
        }

        /// <summary>
        /// Returns null before construction finishes or when no tab is selected.
        /// </summary>
        private IPdfHost? ActivePdf()
        {
            if (!_uiBuilt)
                return null;

            return _tabs.SelectedTab as IPdfHost;
        }

        /// <summary>
        /// Owner draws each tab. Selected or hot tabs get a lighter fill, every tab gets a faint
        /// bottom rule at alpha 80, and the selected one gets a 3-pixel bar in the border colour.
        /// Unselected text uses the title colour at alpha 160, inset 12 by 6 and cut with an
        /// ellipsis.
        /// </summary>
        private void Tabs_DrawItem(object? sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= _tabs.TabPages.Count)
                return;

            var selected = e.Index == _tabs.SelectedIndex;
            var hot = (e.State & DrawItemState.HotLight) != 0;
            var page = _tabs.TabPages[e.Index];
            var r = e.Bounds;

            using (var bg = new SolidBrush(selected || hot ? ControlPaint.Light(_fill) : _fill))
                e.Graphics.FillRectangle(bg, r);

            using (var line = new Pen(Color.FromArgb(80, _border), 1f))
                e.Graphics.DrawLine(line, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);

            if (selected)
            {
                var indicator = new Rectangle(r.Left + 2, r.Bottom - 3, Math.Max(1, r.Width - 4), 3);
                using var ib = new SolidBrush(_border);
                e.Graphics.FillRectangle(ib, indicator);
            }

            var fore = _title.ForeColor;
            var textColor = selected ? fore : Color.FromArgb(160, fore);
            var textRect = Rectangle.Inflate(r, -12, -6);

            TextRenderer.DrawText(
                e.Graphics,
                page.Text ?? "",
                _tabs.Font,
                textRect,
                textColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }

        #endregion

        #region Owner wrapper

        /// <summary>
        /// Wraps a raw window handle so it can be passed to Show as an owner.
        /// </summary>
        private sealed class OwnerWindow : IWin32Window
        {
            public IntPtr Handle { get; }
            public OwnerWindow(IntPtr handle) => Handle = handle;
        }

        #endregion

        #region Manual tab / PDF tab

        /// <summary>
        /// A row of two model buttons above one embedded viewer. _isMc300 picks which of the two
        /// files is shown; the first model is selected at start, and nothing loads until
        /// EnsureLoaded runs.
        /// </summary>
        private sealed class ManualTabPage : TabPage, IPdfHost, IGuideThemeAware
        {
            private readonly FlowLayoutPanel _top;
            private readonly Button _mc200;
            private readonly Button _mc300;
            private readonly PdfEmbedHost _pdf;

            private readonly string _mc200File;
            private readonly string _mc300File;

            private UiThemePalette? _pal;

            /// <summary>
            /// _loaded stays 0 until the first EnsureLoaded. After that, switching model or
            /// reloading the language loads a file immediately.
            /// </summary>
            private bool _isMc300;
            private int _loaded;

            public ManualTabPage(string mc200File, string mc300File)
            {
                Padding = Padding.Empty;
                Margin = Padding.Empty;

                _mc200File = mc200File;
                _mc300File = mc300File;

                _top = new FlowLayoutPanel
                {
                    Dock = DockStyle.Top,
                    Height = 56,
                    FlowDirection = FlowDirection.LeftToRight,
                    WrapContents = false,
                    Margin = Padding.Empty,
                    Padding = new Padding(10, 10, 10, 6),
                };
                Controls.Add(_top);

                _mc200 = NewModelButton("MC200");
                // SetModel reloads only when already loaded, and EnsureLoaded loads only when not,
                // so a click always ends with the chosen model's file requested exactly once.
                _mc200.Click += (_, __) =>
                {
                    SetModel(mc300: false);
                    EnsureLoaded();
                };
                _top.Controls.Add(_mc200);

                _mc300 = NewModelButton("MC300");
                _mc300.Click += (_, __) =>
                {
                    SetModel(mc300: true);
                    EnsureLoaded();
                };
                _top.Controls.Add(_mc300);

                _pdf = new PdfEmbedHost { Dock = DockStyle.Fill };
                Controls.Add(_pdf);

                _isMc300 = false;
                ApplyButtonState();
            }

            /// <summary>
            /// The first call wins through Interlocked.Exchange; later calls return without
            /// loading.
            /// </summary>
            public void EnsureLoaded()
            {
                if (Interlocked.Exchange(ref _loaded, 1) != 0)
                    return;

                LoadCurrent();
            }

            /// <summary>
            /// Re-resolves the current model's file, so an already loaded page picks up the "_en"
            /// variant, or drops it, after a language change.
            /// </summary>
            public void ReloadLocalizedPdfIfLoaded()
            {
                if (Volatile.Read(ref _loaded) == 0)
                    return;

                LoadCurrent();
            }

            /// <summary>
            /// First tries the file directly. If it is not found, it waits for the shared index
            /// build within the remaining time, then resolves again and gives the viewer whatever
            /// time is left. Example: with timeoutMs 3000 and the index finishing at 1200 ms, the
            /// viewer gets about 1800 ms.
            /// </summary>
            public async Task<bool> EnsureReadyStrictAsync(int timeoutMs)
            {
                var sw = Stopwatch.StartNew();

                try
                {
                    var file = _isMc300 ? _mc300File : _mc200File;

                    if (TryResolvePdfPath(file, out var preferred) && File.Exists(preferred))
                        return await _pdf.EnsureReadyStrictAsync(preferred, timeoutMs);

                    var build = EnsurePdfIndexBuildStarted();

                    // Task.CompletedTask means the index already exists, so there is nothing to
                    // wait for.
                    if (!ReferenceEquals(build, Task.CompletedTask))
                    {
                        var wait = Math.Max(1, timeoutMs - (int)sw.ElapsedMilliseconds);
                        var done = await Task.WhenAny(build, Task.Delay(wait));
                        if (!ReferenceEquals(done, build))
                            return false;
                    }

                    // Math.Max keeps the remaining budget at 1 ms or more, even when the index
                    // took the whole timeout.
                    var remain = Math.Max(1, timeoutMs - (int)sw.ElapsedMilliseconds);

                    if (TryResolvePdfPath(file, out var after) && File.Exists(after))
                        return await _pdf.EnsureReadyStrictAsync(after, remain);
                }
                catch
                {
                }

                return false;
            }

            /// <summary>
            /// The palette is stored so ApplyButtonState can recolour the model buttons on later
            /// selections.
            /// </summary>
            public void ApplyTheme(UiThemePalette p)
            {
                _pal = p;

                var dark = ThemeHub.Instance.Current == UiTheme.Dark;
                var back = dark ? p.Input_DarkBack : p.Input_LightBack;

                BackColor = back;

                _top.BackColor = back;
                _mc200.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
                _mc300.FlatAppearance.BorderColor = p.All_BtnHoverBorder;
                _mc200.FlatAppearance.BorderSize = 1;
                _mc300.FlatAppearance.BorderSize = 1;
                ApplyButtonState();

                _pdf.ApplyTheme(p, dark);
            }

            public void SetPdf(string path)
            {
                _pdf.SetPdf(path, userRequested: true);
            }

            public void AdjustZoomToA4Landscape()
            {
                _pdf.AdjustZoomToA4Landscape();
            }

            public void ReloadLocalizedText()
            {
                _pdf.ReloadLocalizedText();
            }

            private static Button NewModelButton(string text)
            {
                return new Button
                {
                    Text = text,
                    AutoSize = true,
                    FlatStyle = FlatStyle.Flat,
                    Margin = new Padding(0, 0, 10, 0),
                    Padding = new Padding(16, 8, 16, 8),
                    TabStop = false,
                };
            }

            /// <summary>
            /// The flag changes first so ApplyButtonState highlights the new model before any file
            /// reload.
            /// </summary>
            private void SetModel(bool mc300)
            {
                _isMc300 = mc300;
                ApplyButtonState();

                if (Volatile.Read(ref _loaded) != 0)
                    LoadCurrent();
            }

            /// <summary>
            /// Shows the file at once when it resolves. Otherwise it starts the index build and
            /// loads after it finishes. If the index already exists and the file is still not
            /// found, nothing is shown.
            /// </summary>
            private void LoadCurrent()
            {
                var file = _isMc300 ? _mc300File : _mc200File;

                if (TryResolvePdfPath(file, out var preferred) && File.Exists(preferred))
                {
                    _pdf.SetPdf(preferred);
                    _pdf.AdjustZoomToA4Landscape();
                    return;
                }

                var build = EnsurePdfIndexBuildStarted();

                if (ReferenceEquals(build, Task.CompletedTask))
                    return;

                // The continuation runs on the thread pool for the file checks. Only the viewer
                // update is marshalled to the UI thread through PostTo, and disposal is checked on
                // both sides.
                _ = build.ContinueWith(_ =>
                {
                    if (_pdf.IsDisposed)
                        return;

                    if (!TryResolvePdfPath(file, out var after) || !File.Exists(after))
                        return;

                    PostTo(_pdf, () =>
                    {
                        if (_pdf.IsDisposed)
                            return;

                        _pdf.SetPdf(after);
                        _pdf.AdjustZoomToA4Landscape();
                    });
                }, TaskScheduler.Default);
            }

            /// <summary>
            /// Before any theme, both buttons use the window colour. After one, the selected model
            /// gets a lighter shade of the page background and the other keeps the plain
            /// background.
            /// </summary>
            private void ApplyButtonState()
            {
                var p = _pal;
                if (p is null)
                {
                    _mc200.BackColor = SystemColors.Window;
                    _mc300.BackColor = SystemColors.Window;
                    return;
                }

                var back = ThemeHub.Instance.Current == UiTheme.Dark ? p.Input_DarkBack : p.Input_LightBack;
                var light = ControlPaint.Light(back);

                _mc200.BackColor = _isMc300 ? back : light;
                _mc300.BackColor = _isMc300 ? light : back;

                _mc200.ForeColor = p.All_Fore;
                _mc300.ForeColor = p.All_Fore;
            }
        }

        /// <summary>
        /// One default file per page. Drops on its viewer are re-raised as PdfDropped, which
        /// AddPdfTab handles.
        /// </summary>
        private sealed class PdfTabPage : TabPage, IPdfHost, IGuideThemeAware
        {
            private readonly PdfEmbedHost _pdf;
            private readonly string? _defaultFileName;
            /// <summary>
            /// Set to 1 by EnsureDefaultLoaded or by SetPdf, so a dropped or pasted file also
            /// counts as loaded.
            /// </summary>
            private int _loaded;
            private bool _userPdf;

            public event EventHandler<string>? PdfDropped;

            public PdfTabPage(string? defaultFileName = null)
            {
                Padding = Padding.Empty;
                Margin = Padding.Empty;
                _defaultFileName = defaultFileName;

                _pdf = new PdfEmbedHost { Dock = DockStyle.Fill };
                _pdf.PdfDropped += (_, path) => PdfDropped?.Invoke(this, path);
                Controls.Add(_pdf);
            }

            /// <summary>
            /// Only the first call does anything. A page with no default file is marked loaded but
            /// left empty.
            /// </summary>
            public void EnsureDefaultLoaded()
            {
                if (Interlocked.Exchange(ref _loaded, 1) != 0)
                    return;

                if (string.IsNullOrWhiteSpace(_defaultFileName))
                    return;

                if (TryResolvePdfPath(_defaultFileName!, out var preferred) && File.Exists(preferred))
                {
                    _pdf.SetPdf(preferred);
                    return;
                }

                // If the default file is not found yet, the index build is started or joined and
                // the file is loaded once the build completes.
                var build = EnsurePdfIndexBuildStarted();
                if (ReferenceEquals(build, Task.CompletedTask))
                    return;

                _ = build.ContinueWith(_ =>
                {
                    if (_pdf.IsDisposed)
                        return;

                    if (!TryResolvePdfPath(_defaultFileName!, out var after) || !File.Exists(after))
                        return;

                    PostTo(_pdf, () =>
                    {
                        if (_pdf.IsDisposed || _userPdf)
                            return;

                        _pdf.SetPdf(after);
                    });
                }, TaskScheduler.Default);
            }

            /// <summary>
            /// Does not wait for the index. It reloads only when the file for the current language
            /// already resolves, which includes the plain-name fallback used when no "_en" file
            /// exists.
            /// </summary>
            public void ReloadLocalizedPdfIfLoaded()
            {
                if (Volatile.Read(ref _loaded) == 0)
                    return;

                if (string.IsNullOrWhiteSpace(_defaultFileName))
                    return;

                if (_userPdf)
                    return;

                if (!TryResolvePdfPath(_defaultFileName!, out var preferred) || !File.Exists(preferred))
                    return;

                _pdf.SetPdf(preferred);
                _pdf.AdjustZoomToA4Landscape();
            }

            /// <summary>
            /// Same budget logic as ManualTabPage.EnsureReadyStrictAsync, but it fails at once when
            /// there is no default file name.
            /// </summary>
            public async Task<bool> EnsureReadyStrictAsync(int timeoutMs)
            {
                if (string.IsNullOrWhiteSpace(_defaultFileName))
                    return false;

                var sw = Stopwatch.StartNew();

                try
                {
                    if (TryResolvePdfPath(_defaultFileName!, out var preferred) && File.Exists(preferred))
                        return await _pdf.EnsureReadyStrictAsync(preferred, timeoutMs);

                    var build = EnsurePdfIndexBuildStarted();

                    if (!ReferenceEquals(build, Task.CompletedTask))
                    {
                        var wait = Math.Max(1, timeoutMs - (int)sw.ElapsedMilliseconds);
                        var done = await Task.WhenAny(build, Task.Delay(wait));
                        if (!ReferenceEquals(done, build))
                            return false;
                    }

                    var remain = Math.Max(1, timeoutMs - (int)sw.ElapsedMilliseconds);

                    if (TryResolvePdfPath(_defaultFileName!, out var after) && File.Exists(after))
                        return await _pdf.EnsureReadyStrictAsync(after, remain);
                }
                catch
                {
                }

                return false;
            }

            public void ApplyTheme(UiThemePalette p)
            {
                var dark = ThemeHub.Instance.Current == UiTheme.Dark;
                var back = dark ? p.Input_DarkBack : p.Input_LightBack;

                BackColor = back;
                _pdf.ApplyTheme(p, dark);
            }

            /// <summary>
            /// The page is marked loaded before navigation, so the default file cannot later
            /// replace a user-chosen PDF.
            /// </summary>
            public void SetPdf(string path)
            {
                Interlocked.Exchange(ref _loaded, 1);
                _userPdf = true;
                _pdf.SetPdf(path, userRequested: true);
            }

            public void AdjustZoomToA4Landscape()
            {
                _pdf.AdjustZoomToA4Landscape();
            }

            public void ReloadLocalizedText()
            {
                _pdf.ReloadLocalizedText();
            }
        }

        /// <summary>
        /// Owns a lazily created viewer and a lazily created repair panel that covers it. All
        /// WebView2 access goes through reflection by type and member name, so a missing assembly
        /// shows up as a null type.
        /// </summary>
        private sealed class PdfEmbedHost : Panel
        {
            public event EventHandler<string>? PdfDropped;

            /// <summary>
            /// _navHooked makes sure the NavigationCompleted handler is attached only once; _navTcs
            /// is the waiter that the next completion signals.
            /// </summary>
            private int _navHooked;
            private TaskCompletionSource<bool>? _navTcs;

            /// <summary>
            /// Divisor for the zoom factor: the zoom is the client width divided by this value.
            /// </summary>
            private const float A4L_PX_W = 1122f;

            /// <summary>
            /// Stays null until the first SetPdf. If creation fails, it stays null and the next
            /// SetPdf tries again.
            /// </summary>
            private Control? _viewer;
            private bool _viewerIsWebView2;

            /// <summary>
            /// _pendingPdfPath is the last requested file, used for navigation once the handle
            /// exists and by the repair and open-externally buttons. _pendingHooked stops a second
            /// HandleCreated handler from being added.
            /// </summary>
            private string? _pendingPdfPath;
            private bool _pendingHooked;

            private Panel? _repairPanel;
            private Label? _repairLabel;
            private Button? _repairButton;
            private Button? _openExternalButton;
            /// <summary>
            /// The message is kept as a factory so RefreshRepairPanelLocalizedText can rebuild it
            /// in the current language.
            /// </summary>
            private Func<string>? _lastMessageFactory;
            private string? _externalOpenedPath;

            // 管理者権限起動時は WebView2 が利用できないため、
            // 一度だけプロセスの昇格状態を確認する。
            private static readonly bool IsProcessElevated = DetectProcessElevation();

            // WebView2 の WinForms アセンブリと WebView2Loader.dll がアプリ配置ディレクトリに
            // 揃っているかを一度だけ確認する。
            private static readonly bool IsAppBundledWebView2Missing = DetectAppBundledWebView2Missing();

            /// <summary>
            /// True when the current token is in the built-in Administrator role; any failure
            /// counts as not elevated.
            /// </summary>
            private static bool DetectProcessElevation()
            {
                try
                {
                    using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                    var principal = new System.Security.Principal.WindowsPrincipal(identity);
                    return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Reports missing when the WinForms WebView2 type cannot be resolved, or when no
            /// candidate folder holds the loader DLL. The base directory and the executable's
            /// folder are checked, without duplicates. If neither folder can be determined, the
            /// result is not missing. Any exception counts as missing.
            /// </summary>
            private static bool DetectAppBundledWebView2Missing()
            {
                try
                {
                    // 参照自体が解決できないなら即座に欠落扱い（保守的判定）。
                    if (Type.GetType("Microsoft.Web.WebView2.WinForms.WebView2, Microsoft.Web.WebView2.WinForms", false) is null)
                        return true;

                    var candidates = new List<string>(2);

                    try
                    {
                        var baseDir = AppContext.BaseDirectory;
                        if (!string.IsNullOrEmpty(baseDir))
                            candidates.Add(baseDir);
                    }
                    catch
                    {
                    }

                    try
                    {
                        var processPath = Environment.ProcessPath;
                        if (!string.IsNullOrEmpty(processPath))
                        {
                            var dir = Path.GetDirectoryName(processPath);
                            if (!string.IsNullOrEmpty(dir) && !candidates.Contains(dir))
                                candidates.Add(dir);
                        }
                    }
                    catch
                    {
                    }

                    // 候補ディレクトリのいずれかに WebView2Loader.dll があれば配置済みとする。
                    if (candidates.Count == 0)
                        return false;

                    foreach (var dir in candidates)
                    {
                        if (File.Exists(Path.Combine(dir, "WebView2Loader.dll")))
                            return false;
                    }

                    return true;
                }
                catch
                {
                    return true;
                }
            }

            /// <summary>
            /// Accepts file drops. DragEnter offers Copy only when a usable PDF is present, so
            /// other drags stay rejected. DragDrop passes the first such PDF to PdfDropped.
            /// </summary>
            public PdfEmbedHost()
            {
                Margin = Padding.Empty;
                Padding = new Padding(0);

                DoubleBuffered = true;
                AllowDrop = true;

                DragEnter += (_, e) =>
                {
                    if (TryGetPdfFromDrag(e.Data, out string _))
                        e.Effect = DragDropEffects.Copy;
                };

                DragDrop += (_, e) =>
                {
                    if (TryGetPdfFromDrag(e.Data, out var path))
                        PdfDropped?.Invoke(this, path);
                };
            }

            /// <summary>
            /// The repair colours are stored as well, so a repair panel created later starts with
            /// the current theme.
            /// </summary>
            public void ApplyTheme(UiThemePalette p, bool isDark)
            {
                BackColor = isDark ? p.Input_DarkBack : p.Input_LightBack;

                _repairBack = BackColor;
                _repairFore = p.All_Fore;
                _repairBorder = p.All_BtnHoverBorder;
                ApplyRepairPanelTheme();
            }

            /// <summary>
            /// The last repair-panel choices, kept so a text refresh does not lose whether the
            /// repair button and restart hint are shown.
            /// </summary>
            private bool _lastShowRepairButton = true;
            private bool _lastAppendRestartHint = true;

            private Color _repairBack = SystemColors.Window;
            private Color _repairFore = SystemColors.ControlText;
            private Color _repairBorder = SystemColors.ControlDark;

            /// <summary>
            /// Tries to create the viewer before checking the path. A blank, missing or non-.pdf
            /// path is then ignored without feedback. A valid path becomes the pending file;
            /// without a viewer, one of three repair messages explains why.
            /// </summary>
            public void SetPdf(string path, bool userRequested = false)
            {
                EnsureViewer();

                if (string.IsNullOrWhiteSpace(path))
                    return;

                if (!File.Exists(path))
                    return;

                if (!string.Equals(Path.GetExtension(path), ".pdf", StringComparison.OrdinalIgnoreCase))
                    return;

                _pendingPdfPath = path;

                if (_viewerIsWebView2 && _viewer != null)
                {
                    HideRepairPanel();

                    // Without a handle, navigation is deferred to HandleCreated, and the latest
                    // pending path is used then.
                    if (!_viewer.IsHandleCreated)
                    {
                        HookPendingNavigateOnce(_viewer);
                        return;
                    }

                    NavigateWebView2ToFile(_viewer, path);
                }
                else
                {
                    // Under elevation, the file is opened in the system's default PDF app once per
                    // distinct path, or again when the user drops or pastes it, and the panel offers
                    // only the external button.
                    if (IsProcessElevated)
                    {
                        // 管理者権限起動では内蔵ビューアを使えないため、
                        // Windows 既定の PDF アプリで開き、修復ボタンは出さない。
                        if (userRequested || !string.Equals(_externalOpenedPath, path, StringComparison.OrdinalIgnoreCase))
                        {
                            _externalOpenedPath = path;
                            TryOpenExternal(path);
                        }
                        ShowRepairPanel(path,
                            () => UiText.HelpPdfRepair_AdminElevated_Text
                                ?? "管理者権限で起動されているため、内蔵 PDF ビューア (WebView2) は利用できません。\r\n"
                                + "PDF は Windows 既定のビューアで開きました。再表示したい場合は下の「外部で開く」ボタンを押してください。",
                            showRepairButton: false,
                            appendRestartHint: false);
                    }
                    else if (IsAppBundledWebView2Missing)
                    {
                        // 必要なファイルが欠けている場合は再インストールを案内する。
                        ShowRepairPanel(path,
                            () => UiText.HelpPdfRepair_InstallCorrupted_Text
                                ?? "TalteVik のインストールが破損しており、内蔵 PDF ビューアに必要なファイルが見つかりません。\r\n"
                                + "TalteVik を再インストールしてください。",
                            showRepairButton: false,
                            appendRestartHint: false);
                    }
                    else
                    {
                        // This overload captures the message string now, so a later language
                        // change refreshes the buttons and restart hint but not this text.
                        ShowRepairPanel(path,
                            UiText.HelpPdfRepair_InitFailed_Text
                                ?? "PDF 表示に必要な部品の初期化に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                    }
                }
            }

            /// <summary>
            /// Example: a client width of 900 gives 900 / 1122 ≈ 0.80. The zoom is clamped to 0.2
            /// to 3.0, so a 200-pixel-wide host gives 0.178, which becomes 0.2. It is applied only
            /// when the viewer exposes a public double ZoomFactor.
            /// </summary>
            public void AdjustZoomToA4Landscape()
            {
                if (!_viewerIsWebView2 || _viewer == null)
                    return;

                try
                {
                    var w = Math.Max(1, ClientSize.Width);
                    var z = w / A4L_PX_W;

                    if (z < 0.2f) z = 0.2f;
                    if (z > 3.0f) z = 3.0f;

                    var prop = _viewer.GetType().GetProperty("ZoomFactor", BindingFlags.Instance | BindingFlags.Public);
                    if (prop != null && prop.PropertyType == typeof(double))
                        prop.SetValue(_viewer, (double)z);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Requests the file, then waits for the next NavigationCompleted or the timeout,
            /// whichever comes first. Each call installs a new waiter in _navTcs.
            /// RunContinuationsAsynchronously keeps the awaiting code from running inside the event
            /// handler. Any failure or timeout shows the prepare-failed panel and returns false.
            /// </summary>
            public async Task<bool> EnsureReadyStrictAsync(string path, int timeoutMs)
            {
                try
                {
                    SetPdf(path);

                    if (!_viewerIsWebView2 || _viewer == null)
                        return false;

                    WireNavigationCompletedOnce();

                    var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    _navTcs = tcs;

                    var winner = await Task.WhenAny(tcs.Task, Task.Delay(Math.Max(1, timeoutMs)));
                    if (winner == tcs.Task && tcs.Task.IsCompletedSuccessfully)
                    {
                        HideRepairPanel();
                        return true;
                    }
                }
                catch
                {
                }

                ShowRepairPanel(path,
                    UiText.HelpPdfRepair_PrepareFailed_Text
                        ?? "PDF の表示準備に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                return false;
            }

            /// <summary>
            /// The viewer is sent to the back so the repair panel, when shown, stays on top of it.
            /// </summary>
            private void EnsureViewer()
            {
                if (_viewer != null)
                    return;

                _viewer = TryCreateWebView2();

                if (_viewer == null)
                {
                    _viewerIsWebView2 = false;
                    return;
                }

                _viewer.Dock = DockStyle.Fill;
                Controls.Add(_viewer);
                _viewerIsWebView2 = true;
                _viewer.SendToBack();
            }

            /// <summary>
            /// Adds one HandleCreated handler per pending wait. The handler reads _pendingPdfPath
            /// when it fires, so the newest request wins, and it clears the flag so a later
            /// deferral can hook again.
            /// </summary>
            private void HookPendingNavigateOnce(Control viewer)
            {
                if (_pendingHooked)
                    return;

                _pendingHooked = true;

                viewer.HandleCreated += (_, __) =>
                {
                    _pendingHooked = false;
                    var p = _pendingPdfPath;
                    if (!string.IsNullOrWhiteSpace(p) && File.Exists(p))
                        NavigateWebView2ToFile(viewer, p!);
                };
            }

            /// <summary>
            /// Takes the first dropped entry that exists and has a .pdf extension,
            /// case-insensitive; all other entries are ignored. Errors reading the data count as no
            /// PDF.
            /// </summary>
            private static bool TryGetPdfFromDrag(IDataObject? data, out string path)
            {
                path = "";

                if (data is null)
                    return false;

                try
                {
                    if (!data.GetDataPresent(DataFormats.FileDrop))
                        return false;

                    if (data.GetData(DataFormats.FileDrop) is not string[] files)
                        return false;

                    foreach (var f in files)
                    {
                        if (string.IsNullOrWhiteSpace(f))
                            continue;

                        if (!File.Exists(f))
                            continue;

                        if (!string.Equals(Path.GetExtension(f), ".pdf", StringComparison.OrdinalIgnoreCase))
                            continue;

                        path = f;
                        return true;
                    }
                }
                catch
                {
                }

                return false;
            }

            /// <summary>
            /// Returns null without trying when the process is elevated or bundled files are
            /// missing. If setting CreationProperties fails, the viewer is still returned with its
            /// default properties.
            /// </summary>
            private static Control? TryCreateWebView2()
            {
                if (IsProcessElevated)
                    return null;

                if (IsAppBundledWebView2Missing)
                    return null;

                try
                {
                    var type = Type.GetType("Microsoft.Web.WebView2.WinForms.WebView2, Microsoft.Web.WebView2.WinForms", false);
                    if (type is null)
                        return null;

                    if (Activator.CreateInstance(type) is not Control viewer)
                        return null;

                    // TalteVik 専用キャッシュフォルダを CreationProperties.UserDataFolder に設定する。
                    // 初期化後は変更できないため、生成直後に設定する。
                    try
                    {
                        var propInfo = type.GetProperty("CreationProperties", BindingFlags.Instance | BindingFlags.Public);
                        if (propInfo != null)
                        {
                            var creationPropsType = propInfo.PropertyType;
                            var creationProps = Activator.CreateInstance(creationPropsType);
                            if (creationProps != null)
                            {
                                var userDataFolderProp = creationPropsType.GetProperty("UserDataFolder");
                                userDataFolderProp?.SetValue(creationProps, AppDataPaths.WebView2DataDir);
                                propInfo.SetValue(viewer, creationProps);
                            }
                        }
                    }
                    catch
                    {
                    }

                    return viewer;
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Calls EnsureCoreWebView2Async first. A zero-parameter overload is preferred;
            /// otherwise the first one- or two-parameter overload found is called with null
            /// arguments. If the call returns a Task, navigation waits for it; otherwise the source
            /// is set straight away.
            /// </summary>
            private void NavigateWebView2ToFile(Control webView2, string path)
            {
                try
                {
                    var viewerType = webView2.GetType();

                    MethodInfo? best = null;

                    foreach (var m in viewerType.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (!string.Equals(m.Name, "EnsureCoreWebView2Async", StringComparison.Ordinal))
                            continue;

                        var pc = m.GetParameters().Length;
                        if (pc == 0)
                        {
                            best = m;
                            break;
                        }

                        if (pc == 1 && best is null)
                            best = m;

                        if (pc == 2 && best is null)
                            best = m;
                    }

                    object? ret = null;

                    if (best != null)
                    {
                        var pc = best.GetParameters().Length;

                        if (pc == 0)
                            ret = best.Invoke(webView2, Array.Empty<object>());
                        else if (pc == 1)
                            ret = best.Invoke(webView2, new object?[] { null });
                        else if (pc == 2)
                            ret = best.Invoke(webView2, new object?[] { null, null });
                    }

                    if (ret is Task task)
                    {
                        // Runs on the thread pool. A faulted or cancelled initialisation shows the
                        // init-failed panel on the host's UI thread; success sets the source on
                        // the viewer's UI thread and hides the panel.
                        _ = task.ContinueWith(t =>
                        {
                            try
                            {
                                if (webView2.IsDisposed)
                                    return;

                                if (t.IsFaulted || t.IsCanceled)
                                {
                                    PostTo(this, () =>
                                    {
                                        if (IsDisposed)
                                            return;
                                        ShowRepairPanel(path,
                                            UiText.HelpPdfRepair_InitFailed_Text
                                                ?? "PDF 表示に必要な部品の初期化に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                                    });
                                    return;
                                }

                                PostTo(webView2, () =>
                                {
                                    if (webView2.IsDisposed)
                                        return;

                                    if (!SetSourceSafe(webView2, path))
                                    {
                                        ShowRepairPanel(path,
                                            UiText.HelpPdfRepair_StartFailed_Text
                                                ?? "PDF の表示開始に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                                        return;
                                    }

                                    HideRepairPanel();
                                });
                            }
                            catch
                            {
                                PostTo(this, () =>
                                {
                                    if (IsDisposed)
                                        return;
                                    ShowRepairPanel(path,
                                        UiText.HelpPdfRepair_StartFailed_Text
                                            ?? "PDF の表示開始に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                                });
                            }
                        }, TaskScheduler.Default);

                        return;
                    }

                    if (!SetSourceSafe(webView2, path))
                    {
                        ShowRepairPanel(path,
                            UiText.HelpPdfRepair_StartFailed_Text
                                ?? "PDF の表示開始に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                        return;
                    }

                    HideRepairPanel();
                }
                catch
                {
                    ShowRepairPanel(path,
                        UiText.HelpPdfRepair_StartFailed_Text
                            ?? "PDF の表示開始に失敗しました。\r\n「修復する」で WebView2 を修復できます。");
                }
            }

            private static bool SetSourceSafe(Control webView2, string path)
            {
                try
                {
                    var full = Path.GetFullPath(path);
                    var uri = new Uri(full);

                    var prop = webView2.GetType().GetProperty("Source", BindingFlags.Instance | BindingFlags.Public);
                    if (prop != null && prop.PropertyType == typeof(Uri))
                    {
                        prop.SetValue(webView2, uri);
                        return true;
                    }

                    var m = webView2.GetType().GetMethod(
                        "Navigate",
                        BindingFlags.Instance | BindingFlags.Public,
                        binder: null,
                        types: new[] { typeof(string) },
                        modifiers: null);

                    if (m != null)
                    {
                        m.Invoke(webView2, new object[] { uri.AbsoluteUri });
                        return true;
                    }
                }
                catch
                {
                }

                return false;
            }

            /// <summary>
            /// The flag is set before any checks, so a failed attempt is not retried.
            /// Delegate.CreateDelegate builds a delegate of the event's own handler type around a
            /// method that takes object parameters, which works because those parameters accept any
            /// sender and argument types.
            /// </summary>
            private void WireNavigationCompletedOnce()
            {
                if (Interlocked.Exchange(ref _navHooked, 1) != 0)
                    return;

                if (_viewer == null)
                    return;

                try
                {
                    var ev = _viewer.GetType().GetEvent("NavigationCompleted", BindingFlags.Instance | BindingFlags.Public);
                    if (ev == null || ev.EventHandlerType is null)
                        return;

                    var handlerMethod = GetType().GetMethod(
                        nameof(WebView2_NavigationCompleted),
                        BindingFlags.Instance | BindingFlags.NonPublic);

                    if (handlerMethod == null)
                        return;

                    var del = Delegate.CreateDelegate(ev.EventHandlerType, this, handlerMethod);
                    ev.AddEventHandler(_viewer, del);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Exchange takes the waiter and clears it in one step, so each waiter completes once.
            /// Completions with no waiter are ignored, and the event arguments are not inspected,
            /// so a failed navigation also counts as completed.
            /// </summary>
            private void WebView2_NavigationCompleted(object? sender, object? e)
            {
                var tcs = Interlocked.Exchange(ref _navTcs, null);
                if (tcs is null)
                    return;

                try { tcs.TrySetResult(true); } catch { }
            }

            /// <summary>
            /// Built once. The message row takes the spare height and the button row sizes to its
            /// buttons. The panel covers the whole host, starts hidden and takes the stored theme.
            /// </summary>
            private void EnsureRepairPanel()
            {
                if (_repairPanel != null)
                    return;

                _repairPanel = new Panel
                {
                    Dock = DockStyle.Fill,
                    Visible = false,
                    Padding = new Padding(20),
                };

                var table = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    ColumnCount = 1,
                    RowCount = 3,
                };

                table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                _repairPanel.Controls.Add(table);

                _repairLabel = new Label
                {
                    Dock = DockStyle.Fill,
                    AutoSize = false,
                    TextAlign = ContentAlignment.MiddleLeft,
                };

                table.Controls.Add(_repairLabel, 0, 0);

                var buttonRow = new FlowLayoutPanel
                {
                    Dock = DockStyle.Top,
                    AutoSize = true,
                    WrapContents = true,
                };

                table.Controls.Add(buttonRow, 0, 1);

                _repairButton = new Button
                {
                    AutoSize = true,
                    Text = UiText.UpdateDialog_Button_Repair ?? "修復する",
                    Padding = new Padding(12, 6, 12, 6),
                    Margin = new Padding(0, 0, 8, 8),
                };

                // ConfigureAwait(true) resumes on the UI thread. Only SuccessNoReboot reloads the
                // pending file; every other result leaves the panel and its restart hint in place.
                _repairButton.Click += async (_, __) =>
                {
                    var result = await WebView2RepairService.RunRepairAsync(FindForm()).ConfigureAwait(true);

                    if (result == WebView2RepairResult.SuccessNoReboot)
                    {
                        var p = _pendingPdfPath;
                        if (!string.IsNullOrWhiteSpace(p) && File.Exists(p))
                        {
                            HideRepairPanel();
                            SetPdf(p!);
                            AdjustZoomToA4Landscape();
                        }
                    }
                };

                buttonRow.Controls.Add(_repairButton);

                _openExternalButton = new Button
                {
                    AutoSize = true,
                    Text = UiText.HelpPdfRepair_Button_OpenExternal ?? "外部で開く",
                    Padding = new Padding(12, 6, 12, 6),
                    Margin = new Padding(0, 0, 8, 8),
                };

                // Opens the pending file in the system's default app, if it still exists.
                _openExternalButton.Click += (_, __) =>
                {
                    var p = _pendingPdfPath;
                    if (!string.IsNullOrWhiteSpace(p) && File.Exists(p))
                        TryOpenExternal(p!);
                };

                buttonRow.Controls.Add(_openExternalButton);

                Controls.Add(_repairPanel);
                _repairPanel.BringToFront();

                ApplyRepairPanelTheme();
            }

            private void ApplyRepairPanelTheme()
            {
                if (_repairPanel is null)
                    return;

                _repairPanel.BackColor = _repairBack;

                if (_repairLabel != null)
                    _repairLabel.ForeColor = _repairFore;

                foreach (var b in new[] { _repairButton, _openExternalButton })
                {
                    if (b is null)
                        continue;
                    b.BackColor = _repairBack;
                    b.ForeColor = _repairFore;
                    b.FlatStyle = FlatStyle.Flat;
                    b.FlatAppearance.BorderColor = _repairBorder;
                    b.FlatAppearance.BorderSize = 1;
                }
            }

            /// <summary>
            /// This overload always shows the repair button and appends the restart hint.
            /// </summary>
            private void ShowRepairPanel(string path, string message)
            {
                ShowRepairPanelCore(path, () => message, showRepairButton: true, appendRestartHint: true);
            }

            private void ShowRepairPanel(string path, Func<string> messageFactory, bool showRepairButton, bool appendRestartHint)
            {
                ShowRepairPanelCore(path, messageFactory, showRepairButton, appendRestartHint);
            }

            /// <summary>
            /// Stores the path and options first, so the button handlers and later text refreshes
            /// see the values for this call.
            /// </summary>
            private void ShowRepairPanelCore(string path, Func<string> messageFactory, bool showRepairButton, bool appendRestartHint)
            {
                _pendingPdfPath = path;
                _lastMessageFactory = messageFactory;
                _lastShowRepairButton = showRepairButton;
                _lastAppendRestartHint = appendRestartHint;

                EnsureRepairPanel();

                RefreshRepairPanelLocalizedText();

                _repairPanel!.Visible = true;
                _repairPanel!.BringToFront();
            }

            /// <summary>
            /// Reapplies button texts and the repair button's visibility, and rebuilds the message.
            /// When a restart hint is wanted, it follows the message after a blank line.
            /// </summary>
            private void RefreshRepairPanelLocalizedText()
            {
                if (_repairPanel is null)
                    return;

                if (_repairButton != null)
                {
                    _repairButton.Text = UiText.UpdateDialog_Button_Repair ?? "修復する";
                    _repairButton.Visible = _lastShowRepairButton;
                }

                if (_openExternalButton != null)
                    _openExternalButton.Text = UiText.HelpPdfRepair_Button_OpenExternal ?? "外部で開く";

                if (_repairLabel != null && _lastMessageFactory != null)
                {
                    var baseMessage = _lastMessageFactory();
                    _repairLabel.Text = _lastAppendRestartHint
                        ? baseMessage + "\r\n\r\n" + (UiText.WebView2Repair_RestartGuide_Text ?? "修復を開始します。終わったら Windows を再起動してください。\r\nTalteVik を起動してください。")
                        : baseMessage;
                }
            }

            public void ReloadLocalizedText()
            {
                RefreshRepairPanelLocalizedText();
            }

            /// <summary>
            /// The viewer is brought back in front so it is not left under the hidden panel in
            /// z-order.
            /// </summary>
            private void HideRepairPanel()
            {
                if (_repairPanel is null)
                    return;

                _repairPanel.Visible = false;

                if (_viewer != null && !_viewer.IsDisposed)
                    _viewer.BringToFront();
            }
        }

        #endregion

        #region Close button (owner-drawn)

        /// <summary>
        /// Draws its own glyph so it can be centred precisely at large point sizes, with a lighter
        /// inner square on hover and a darker one while pressed.
        /// </summary>
        private sealed class CloseXButton : Button
        {
            private bool _hover;
            private bool _down;

            public CloseXButton()
            {
                FlatStyle = FlatStyle.Flat;
                FlatAppearance.BorderSize = 0;
                Text = "×";
                TextAlign = ContentAlignment.MiddleCenter;
                Margin = Padding.Empty;
                Padding = Padding.Empty;
            }

            protected override void OnMouseEnter(EventArgs e)
            {
                _hover = true;
                Invalidate();
                base.OnMouseEnter(e);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                _hover = false;
                _down = false;
                Invalidate();
                base.OnMouseLeave(e);
            }

            protected override void OnMouseDown(MouseEventArgs mevent)
            {
                if (mevent.Button == MouseButtons.Left)
                {
                    _down = true;
                    Invalidate();
                }
                base.OnMouseDown(mevent);
            }

            protected override void OnMouseUp(MouseEventArgs mevent)
            {
                _down = false;
                Invalidate();
                base.OnMouseUp(mevent);
            }

            protected override void OnPaint(PaintEventArgs pevent)
            {
                var g = pevent.Graphics;
                var r = ClientRectangle;

                using (var bg = new SolidBrush(BackColor))
                    g.FillRectangle(bg, r);

                if (_hover || _down)
                {
                    Color hover = BackColor;
                    if (_down)
                        hover = ControlPaint.Dark(hover, 0.25F);
                    else
                        hover = ControlPaint.Light(hover, 0.35F);

                    // The inset is the shorter side / 6, clamped to 6..14; a 72x72 button gives
                    // 12, leaving a 48x48 highlight. Very small buttons fall back to the full
                    // rectangle.
                    var pad = Math.Clamp(Math.Min(r.Width, r.Height) / 6, 6, 14);
                    var hr = Rectangle.Inflate(r, -pad, -pad);
                    if (hr.Width < 2 || hr.Height < 2) hr = r;

                    using var hb = new SolidBrush(hover);
                    g.FillRectangle(hb, hr);
                }

                var font = Font ?? SystemFonts.MessageBoxFont ?? Control.DefaultFont ?? new Font(FontFamily.GenericSansSerif, 9F);
                var text = Text ?? "×";

                var flags = TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
                var proposed = new Size(int.MaxValue, int.MaxValue);

                // Measured with NoPadding and an unlimited size so the glyph's own box can be
                // centred by hand.
                var sz = TextRenderer.MeasureText(g, text, font, proposed, flags);

                var realPad = Math.Clamp(Math.Min(r.Width, r.Height) / 6, 6, 14);
                var tr = Rectangle.Inflate(r, -realPad, -realPad);
                if (tr.Width < 2 || tr.Height < 2) tr = r;

                var x = tr.Left + (tr.Width - sz.Width) / 2;
                var y = tr.Top + (tr.Height - sz.Height) / 2;

                // Lifts the glyph by font points / 18, rounded and clamped to 0..2 pixels. At 27
                // pt that is 1.5, which rounds to 2.
                var offset = Math.Clamp((int)Math.Round(font.SizeInPoints / 18.0), 0, 2);
                y -= offset;

                // Keeps the text origin inside the button when the glyph is larger than the
                // available area.
                if (x < r.Left) x = r.Left;
                if (y < r.Top) y = r.Top;

                TextRenderer.DrawText(g, text, font, new Point(x, y), ForeColor, flags);
            }
        }

        #endregion

        #region PDF index / helpers

        /// <summary>
        /// Case-insensitive map from file name to full path for every PDF under the PDF folder and
        /// its subfolders. When two files share a name, the one enumerated last wins. Volatile so
        /// threads that did not build it see the published dictionary.
        /// </summary>
        private static volatile Dictionary<string, string>? s_pdfIndex;
        /// <summary>
        /// The build task, shared by every page that waits for it; the start gate lets only one
        /// caller launch it.
        /// </summary>
        private static Task? s_pdfIndexTask;
        private static int s_pdfIndexStartGate;

        /// <summary>
        /// Lets startup code begin the folder scan before any page asks for a file.
        /// </summary>
        public static void WarmUpPdfIndex()
        {
            EnsurePdfIndexBuildStarted();
        }

        /// <summary>
        /// Returns Task.CompletedTask once the index exists, the running task while it is being
        /// built, or a newly started build.
        /// </summary>
        private static Task EnsurePdfIndexBuildStarted()
        {
            if (s_pdfIndex != null)
                return Task.CompletedTask;

            var t = s_pdfIndexTask;
            if (t != null)
                return t;

            if (Interlocked.Exchange(ref s_pdfIndexStartGate, 1) != 0)
                return s_pdfIndexTask ?? Task.CompletedTask;

            s_pdfIndexTask = Task.Run(() =>
            {
                var idx = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // The executable's folder, or AppContext.BaseDirectory when the process path is
                // unavailable; TryResolvePdfPath uses the same root.
                var baseDir = Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;
                var pdfRoot = Path.Combine(baseDir, "PDF");

                // A missing PDF folder still publishes an empty index, so later lookups do not
                // trigger a rescan.
                if (Directory.Exists(pdfRoot))
                {
                    foreach (var full in Directory.EnumerateFiles(pdfRoot, "*.pdf", SearchOption.AllDirectories))
                    {
                        var name = Path.GetFileName(full);
                        idx[name] = full;
                    }
                }

                s_pdfIndex = idx;
            });

            return s_pdfIndexTask!;
        }

        /// <summary>
        /// For each candidate, the localized name first and then the plain one, tries PDF\name
        /// directly and then the index. Example in English with Model.pdf: PDF\Model_en.pdf, index
        /// Model_en.pdf, PDF\Model.pdf, index Model.pdf. On failure, the out value is the expected
        /// path and an index build is started.
        /// </summary>
        private static bool TryResolvePdfPath(string fileName, out string resolvedPath)
        {
            var baseDir = Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;
            var pdfRoot = Path.Combine(baseDir, "PDF");

            foreach (var candidate in EnumeratePdfCandidates(fileName))
            {
                var direct = Path.Combine(pdfRoot, candidate);
                if (File.Exists(direct))
                {
                    resolvedPath = direct;
                    return true;
                }

                var idx = s_pdfIndex;
                if (idx != null && idx.TryGetValue(candidate, out var resolved) && File.Exists(resolved))
                {
                    resolvedPath = resolved;
                    return true;
                }
            }

            resolvedPath = Path.Combine(pdfRoot, GetPrimaryPdfCandidate(fileName));
            EnsurePdfIndexBuildStarted();
            return false;
        }

        /// <summary>
        /// Yields the localized name only when it differs from the plain name, so non-English
        /// lookups try a single candidate.
        /// </summary>
        private static IEnumerable<string> EnumeratePdfCandidates(string fileName)
        {
            var localized = GetLocalizedPdfFileName(fileName);
            if (!string.Equals(localized, fileName, StringComparison.OrdinalIgnoreCase))
                yield return localized;

            yield return fileName;
        }

        /// <summary>
        /// The expected location reported when nothing resolves; it falls back to the plain name if
        /// the localized one is blank.
        /// </summary>
        private static string GetPrimaryPdfCandidate(string fileName)
        {
            var localized = GetLocalizedPdfFileName(fileName);
            return string.IsNullOrWhiteSpace(localized) ? fileName : localized;
        }

        /// <summary>
        /// Changes the name only when the UI language is English: "_en" is inserted before the
        /// extension, a missing extension becomes .pdf, and any folder part is kept. For example,
        /// Graph.pdf becomes Graph_en.pdf.
        /// </summary>
        private static string GetLocalizedPdfFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return fileName;

            if (UiLanguageHub.Instance.Current != UiLanguage.English)
                return fileName;

            var ext = Path.GetExtension(fileName);
            var dir = Path.GetDirectoryName(fileName);
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            if (string.IsNullOrWhiteSpace(ext))
                ext = ".pdf";

            var localizedName = baseName + "_en" + ext;
            return string.IsNullOrWhiteSpace(dir)
                ? localizedName
                : Path.Combine(dir, localizedName);
        }

        /// <summary>
        /// Raises sizes below 1 pt to 1 pt, then tries the base family, the message-box family and
        /// the generic sans-serif family in that order.
        /// </summary>
        private static Font SafeCreateFont(Font baseFont, float sizeInPoints, FontStyle style)
        {
            if (sizeInPoints < 1f)
                sizeInPoints = 1f;

            try
            {
                return new Font(baseFont.FontFamily, sizeInPoints, style, GraphicsUnit.Point);
            }
            catch
            {
                try
                {
                    return new Font(SystemFonts.MessageBoxFont?.FontFamily ?? FontFamily.GenericSansSerif, sizeInPoints, style, GraphicsUnit.Point);
                }
                catch
                {
                    return new Font(FontFamily.GenericSansSerif, sizeInPoints, style, GraphicsUnit.Point);
                }
            }
        }

        /// <summary>
        /// Returns the first entry in the clipboard's file list that exists and ends in .pdf, or
        /// null when there is none or the clipboard cannot be read.
        /// </summary>
        private static string? TryGetPdfFromClipboard()
        {
            try
            {
                if (!Clipboard.ContainsFileDropList())
                    return null;

                foreach (string? f in Clipboard.GetFileDropList())
                {
                    if (!string.IsNullOrWhiteSpace(f)
                        && File.Exists(f)
                        && string.Equals(Path.GetExtension(f), ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        return f;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Shell execution opens the file with whatever app is associated with .pdf; any failure is
        /// ignored.
        /// </summary>
        private static void TryOpenExternal(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true,
                });
            }
            catch
            {
            }
        }

        #endregion

        #region PostTo

        /// <summary>
        /// Runs the action later on the control's UI thread. Without a handle, it waits for
        /// HandleCreated and removes its own handler when that fires. A control disposed first
        /// drops the action, and invoke failures are ignored.
        /// </summary>
        private static void PostTo(Control c, Action action)
        {
            if (c.IsDisposed) return;

            if (c.IsHandleCreated)
            {
                try { c.BeginInvoke(action); } catch { }
                return;
            }

            EventHandler? h = null;
            h = (_, __) =>
            {
                try { c.HandleCreated -= h; } catch { }
                if (c.IsDisposed) return;
                try { c.BeginInvoke(action); } catch { }
            };
            try { c.HandleCreated += h; } catch { }
        }

        #endregion

        #region Native

        /// <summary>
        /// Win32 message and hit-test codes used by WndProc and Header_MouseDown, plus the user32
        /// calls behind dragging and z-order changes.
        /// </summary>
        private static class NativeMethods
        {
            public const int WM_NCHITTEST = 0x84;
            public const int WM_NCLBUTTONDOWN = 0xA1;

            public const int HTCLIENT = 1;
            public const int HTCAPTION = 2;
            public const int HTLEFT = 10;
            public const int HTRIGHT = 11;
            public const int HTBOTTOM = 15;
            public const int HTBOTTOMLEFT = 16;
            public const int HTBOTTOMRIGHT = 17;

            private const uint SWP_NOSIZE = 0x0001;
            private const uint SWP_NOMOVE = 0x0002;
            private const uint SWP_NOACTIVATE = 0x0010;

            private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
            private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

            [DllImport("user32.dll")]
            public static extern bool ReleaseCapture();

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

            /// <summary>
            /// Making the window topmost and then not topmost lifts it above other normal windows
            /// without activating it, and it does not stay topmost afterwards.
            /// </summary>
            public static void BringNoActivateToFront(IntPtr hwnd)
            {
                const uint flags = SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE;
                SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, flags);
                SetWindowPos(hwnd, HWND_NOTOPMOST, 0, 0, 0, 0, flags);
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Builds a three-row layout: a 132-pixel header, tabs filling the middle, and an
        /// auto-sized bottom bar. The header has a 76-pixel icon column, a flexible text column and
        /// a 72-pixel close column. The bottom bar centres its button between two 50% columns.
        /// Layout is suspended while controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            tlRoot = new TableLayoutPanel();
            _header = new Panel();
            tlHeader = new TableLayoutPanel();
            _icon = new PictureBox();
            _title = new Label();
            _subtitle = new Label();
            _closeX = new CloseXButton();
            _tabs = new TabControl();
            _bottom = new Panel();
            tlBottom = new TableLayoutPanel();
            _closeBottom = new Button();

            tlRoot.SuspendLayout();
            _header.SuspendLayout();
            tlHeader.SuspendLayout();
            ((ISupportInitialize)_icon).BeginInit();
            _bottom.SuspendLayout();
            tlBottom.SuspendLayout();
            SuspendLayout();

            // HelpView
            AutoScaleMode = AutoScaleMode.Dpi;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            Padding = new Padding(22);
            MinimumSize = new Size(720, 720);
            ClientSize = new Size(900, 860);

            // tlRoot
            tlRoot.Dock = DockStyle.Fill;
            tlRoot.ColumnCount = 1;
            tlRoot.RowCount = 3;
            tlRoot.Margin = Padding.Empty;
            tlRoot.Padding = Padding.Empty;
            tlRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 132f));
            tlRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tlRoot.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Controls.Add(tlRoot);

            // _header
            _header.Dock = DockStyle.Fill;
            _header.Margin = Padding.Empty;
            _header.Padding = Padding.Empty;
            tlRoot.Controls.Add(_header, 0, 0);

            // tlHeader
            tlHeader.Dock = DockStyle.Fill;
            tlHeader.ColumnCount = 3;
            tlHeader.RowCount = 2;
            tlHeader.Margin = Padding.Empty;
            tlHeader.Padding = Padding.Empty;
            tlHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 76f));
            tlHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 72f));
            tlHeader.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tlHeader.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            _header.Controls.Add(tlHeader);

            // _icon
            _icon.Dock = DockStyle.None;
            _icon.Size = new Size(64, 64);
            _icon.Margin = new Padding(0, 10, 14, 0);
            _icon.SizeMode = PictureBoxSizeMode.CenterImage;
            tlHeader.Controls.Add(_icon, 0, 0);
            tlHeader.SetRowSpan(_icon, 2);

            // _closeX
            _closeX.Dock = DockStyle.None;
            _closeX.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _closeX.Margin = Padding.Empty;
            _closeX.Size = new Size(72, 72);
            _closeX.TabStop = false;
            tlHeader.Controls.Add(_closeX, 2, 0);
            tlHeader.SetRowSpan(_closeX, 2);

            // _title
            _title.Dock = DockStyle.Top;
            _title.AutoSize = true;
            _title.Margin = new Padding(0, 10, 0, 4);
            tlHeader.Controls.Add(_title, 1, 0);

            // _subtitle
            _subtitle.Dock = DockStyle.Top;
            _subtitle.AutoSize = true;
            _subtitle.Margin = new Padding(0, 0, 0, 0);
            tlHeader.Controls.Add(_subtitle, 1, 1);

            // _tabs
            _tabs.Dock = DockStyle.Fill;
            _tabs.Alignment = TabAlignment.Top;
            _tabs.Multiline = true;
            _tabs.SizeMode = TabSizeMode.Fixed;
            _tabs.DrawMode = TabDrawMode.OwnerDrawFixed;
            _tabs.Appearance = TabAppearance.FlatButtons;
            _tabs.HotTrack = true;
            _tabs.ItemSize = new Size(160, 34);
            _tabs.Margin = new Padding(0, 0, 0, TabContentInset);
            _tabs.Padding = new Point(0, 0);
            tlRoot.Controls.Add(_tabs, 0, 1);

            // _bottom
            _bottom.Dock = DockStyle.Fill;
            _bottom.Height = 72;
            _bottom.Margin = Padding.Empty;
            _bottom.Padding = Padding.Empty;
            tlRoot.Controls.Add(_bottom, 0, 2);

            // tlBottom
            tlBottom.Dock = DockStyle.Fill;
            tlBottom.ColumnCount = 3;
            tlBottom.RowCount = 1;
            tlBottom.Margin = Padding.Empty;
            tlBottom.Padding = Padding.Empty;
            tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            tlBottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            _bottom.Controls.Add(tlBottom);

            // _closeBottom
            _closeBottom.AutoSize = true;
            _closeBottom.FlatStyle = FlatStyle.Flat;
            _closeBottom.Margin = Padding.Empty;
            _closeBottom.Padding = new Padding(26, TabContentInset, 26, TabContentInset);
            _closeBottom.TabStop = false;
            _closeBottom.FlatAppearance.BorderSize = 1;
            tlBottom.Controls.Add(_closeBottom, 1, 0);

            tlRoot.ResumeLayout(false);
            tlRoot.PerformLayout();
            _header.ResumeLayout(false);
            tlHeader.ResumeLayout(false);
            tlHeader.PerformLayout();
            ((ISupportInitialize)_icon).EndInit();
            _bottom.ResumeLayout(false);
            tlBottom.ResumeLayout(false);
            tlBottom.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
