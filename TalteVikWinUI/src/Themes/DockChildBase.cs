/*
 * Shared base for dock panels: it paints the whole client area itself, colours child controls from
 * the current palette and keeps tab and float-window captions matched to the form text. Theme and
 * language hub events reach the UI thread directly or through RequestUiWork, which queues at most
 * one BeginInvoke at a time and runs only the newest action. First control creation records the
 * design size, applies text and then theme, and wires mouse handlers on header-tagged controls so
 * that dragging them moves a floating window. BuildInitialFloatBounds turns the panel's preferred
 * client size into DPI-scaled outer bounds, centred on the owner form and clamped to its screen's
 * working area.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using WeifenLuo.WinFormsUI.Docking;
using TalteVik.Domain.StaticValues;

namespace TalteVik.WinUI.Themes
{
    /// <summary>
    /// Implements IThemeAware, so a DockChildBase nested in another one is themed by its own
    /// ApplyThemeCore and not by the parent's recursive walk.
    /// </summary>
    public partial class DockChildBase : DockContent, IThemeAware
    {
        /// <summary>
        /// Tag tokens that pick a special enabled foreground in ResolveEnabledFore; any substring
        /// match in a control's string Tag counts.
        /// </summary>
        private const string TAG_FORE_STATUS_COMMAND = "theme:fore=status-command";
        private const string TAG_FORE_STATUS_CURRENT = "theme:fore=status-current";
        private const string TAG_FORE_LAMP_TEXT = "theme:fore=lamp-text";

        /// <summary>
        /// Set to 1 by Interlocked.Exchange on the first OnCreateControl, so a recreated handle
        /// does not repeat setup.
        /// </summary>
        private int _initOnce;

        // Minimum client size accepted as the panel's design-time size.
        private const int MIN_DESIGN_W = 64;
        private const int MIN_DESIGN_H = 64;

        /// <summary>
        /// 1 while a BeginInvoke from RequestUiWork is pending; it is reset to 0 inside that
        /// callback before the work is taken.
        /// </summary>
        private int _uiWorkQueued;
        /// <summary>
        /// Newest action waiting for the pending callback; each later request overwrites it, so
        /// only the last one runs.
        /// </summary>
        private Action _uiWork;

        /// <summary>
        /// Client size seen at first creation if it was at least 64 by 64; it stays empty otherwise
        /// and then TryGetPreferredFloatClientSize falls back to live sizes.
        /// </summary>
        private Size _designClientSize;

        /// <summary>
        /// Static, so every panel gets the same icon, taken from the first non-dock form that had
        /// one.
        /// </summary>
        private static System.Drawing.Icon s_appIcon;

        /// <summary>
        /// Guards WireDockUiOnce so header handlers are attached only on its first pass.
        /// </summary>
        private int _dockUiWired;

        /// <summary>
        /// Header-drag state: armed flag, the screen point of the mouse-down and the control that
        /// holds mouse capture.
        /// </summary>
        private int _dockDragArmed;
        private Point _dockDragDownScreen;
        private Control _dockDragDownControl;

        private static System.Reflection.MethodInfo s_miDockPanelBeginDrag;

        /// <summary>
        /// Dock state to return to when leaving float; starts as Document and is only set from
        /// non-float, non-hidden, non-unknown states.
        /// </summary>
        private DockState _dockBackState = DockState.Document;
        /// <summary>
        /// Controls that already have header mouse handlers, so a control is never wired twice.
        /// </summary>
        private readonly HashSet<Control> _dockUiBound = new HashSet<Control>();

        protected DockChildBase()
        {
            // Double buffering plus painting in WM_PAINT only, together with the WndProc erase
            // suppression, keeps theme and tab switches from flashing.
            SetStyle(
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
                true);
            UpdateStyles();
            Padding = Padding.Empty;

            // In the designer only system colours are set and no hub events are subscribed, so the
            // designer never touches the runtime singletons.
            if (IsInDesignMode)
            {
                BackColor = SystemColors.Control;
                ForeColor = SystemColors.ControlText;
                return;
            }

            DockHandler.AllowEndUserDocking = false;

            // Runs before theming so the panel and any float window built from it carry the
            // application icon.
            EnsureAppIcon();

            var p = ThemeHub.Instance.Palette;
            BackColor = p.ChildWorkspace;
            ForeColor = p.All_Fore;

            // The hubs are singletons that outlive this panel, so the Disposed handler below must
            // unsubscribe or the hubs would keep calling into a disposed panel.
            Theme.ThemeChanged += OnThemeChanged;
            Language.LanguageChanged += OnLanguageChanged;

            Disposed += delegate (object _, EventArgs __)
            {
                Theme.ThemeChanged -= OnThemeChanged;
                Language.LanguageChanged -= OnLanguageChanged;
            };

            // Floating creates a new float window whose title must be set again, so every
            // dock-state change resyncs it.
            DockStateChanged += delegate (object _, EventArgs __)
            {
                EnsureTitleBarsText();
            };
        }

        protected IUiThemeService Theme { get { return ThemeHub.Instance; } }
        protected UiLanguageHub Language { get { return UiLanguageHub.Instance; } }

        protected bool IsInDesignMode
        {
            get
            {
                // LicenseManager reports design time even inside a constructor, before Site is
                // set; the Site check covers later calls.
                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                    return true;

                try { return (Site != null && Site.DesignMode); }
                catch { return false; }
            }
        }

        /// <summary>
        /// Hook for subclasses; the base returns false, makes no state in CaptureUiStateForRebuild
        /// (null) and restores nothing.
        /// </summary>
        protected internal virtual bool PreventConnectionRebuild
        {
            get { return false; }
        }

        protected internal virtual object CaptureUiStateForRebuild()
        {
            return null;
        }

        protected internal virtual void RestoreUiStateAfterRebuild(object state)
        {
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            if (IsInDesignMode) return;
            // Interlocked.Exchange returns the old value, so only the call that flips 0 to 1 goes
            // on; later handle recreations return here.
            if (Interlocked.Exchange(ref _initOnce, 1) != 0) return;

            // For example a designer client of 640 by 480 is kept, while a 40 by 300 one is
            // dropped because its width is below 64.
            var sz = ClientSize;
            if (sz.Width >= MIN_DESIGN_W && sz.Height >= MIN_DESIGN_H)
                _designClientSize = sz;

            DoubleBufferHelper.EnableRecursive(this);

            // Text first, so SyncDockCaptionText copies the freshly localised Text into TabText;
            // theming comes next, then header wiring once all children exist.
            ApplyUiTextCore();
            SyncDockCaptionText();

            ApplyThemeCore(ThemeHub.Instance.Palette);

            WireDockUiOnce();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (IsInDesignMode)
                return;

            // A float window may only exist once the panel is shown, so its title is set here as
            // well.
            EnsureTitleBarsText();
        }

        protected override void WndProc(ref Message m)
        {
            // DockPanel WmPaint path can erase the whole client area with
            // the native background brush, which momentarily shows the old
            // theme/projecting area during tab switches.  Suppress that
            // erase and let OnPaint/controls draw the full client surface.
            const int WM_ERASEBKGND = 0x0014;
            // Returning 1 tells Windows the background is already erased, so no native brush
            // paints over the client area; OnPaintBackground does the fill instead.
            if (m.Msg == WM_ERASEBKGND)
            {
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            var r = ClientRectangle;
            // A minimised or zero-sized panel has nothing to paint, so the Clear is skipped.
            if (r.Width <= 0 || r.Height <= 0)
                return;

            // Cover the complete client area first so DockContent never
            // exposes the DockPanel/pane background during tab switching or
            // lazy child layout.  This intentionally avoids variable-size
            // strips that can flash wrong colors when panels are swapped.
            e.Graphics.Clear(BackColor);
        }

        /// <summary>
        /// Marshals work to the UI thread and coalesces bursts: calls made while one BeginInvoke is
        /// pending only replace the stored action.
        /// </summary>
        protected void RequestUiWork(Action work)
        {
            if (work == null) return;
            if (IsDisposed || Disposing) return;
            // Before a handle exists BeginInvoke cannot post, so the request is dropped instead of
            // queued.
            if (!IsHandleCreated) return;

            if (!InvokeRequired)
            {
                // On the UI thread the work runs inline; its exceptions are swallowed so one
                // failing theme or text pass does not break the caller.
                try { work(); } catch { }
                return;
            }

            // The action is stored before the flag is tested, so a request that loses the race
            // below still has its action picked up by the pending callback.
            Volatile.Write(ref _uiWork, work);

            // Only the caller that changes the flag from 0 to 1 posts; for three quick calls A, B,
            // C from a worker, one callback runs and it runs C.
            if (Interlocked.Exchange(ref _uiWorkQueued, 1) != 0)
                return;

            try
            {
                BeginInvoke((Action)(delegate ()
                {
                    // The flag is cleared before the action is taken, so a request arriving during
                    // w() posts a new callback instead of being lost.
                    Interlocked.Exchange(ref _uiWorkQueued, 0);

                    var w = Interlocked.Exchange(ref _uiWork, null);
                    if (IsDisposed || Disposing) return;
                    if (w != null) w();
                }));
            }
            catch
            {
                // If BeginInvoke throws, for example because the handle is going away, both fields
                // are reset so later requests can post again.
                Interlocked.Exchange(ref _uiWorkQueued, 0);
                Interlocked.Exchange(ref _uiWork, null);
            }
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing) return;
            if (!IsHandleCreated) return;

            // On the UI thread the text is applied at once; from other threads it goes through the
            // coalescing queue.
            if (!InvokeRequired)
            {
                ApplyUiTextCore();
                SyncDockCaptionText();
                return;
            }

            RequestUiWork(delegate ()
            {
                if (IsDisposed || Disposing) return;
                ApplyUiTextCore();
                SyncDockCaptionText();
            });
        }

        /// <summary>
        /// Subclasses override this to set localised texts; it runs before the tab caption is
        /// synced and before the theme is applied.
        /// </summary>
        protected virtual void ApplyUiTextCore() { }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing) return;
            if (!IsHandleCreated) return;

            if (!InvokeRequired)
            {
                ApplyThemeCore(ThemeHub.Instance.Palette);
                return;
            }

            RequestUiWork(delegate ()
            {
                if (IsDisposed || Disposing) return;
                ApplyThemeCore(ThemeHub.Instance.Palette);
            });
        }

        /// <summary>
        /// Colours this panel and its subtree from palette p; it is public so an enclosing panel's
        /// recursive walk can hand a nested panel its own pass.
        /// </summary>
        public virtual void ApplyThemeCore(UiThemePalette p)
        {
            if (IsInDesignMode) return;
            if (IsDisposed || Disposing) return;

            BackColor = p.ChildWorkspace;
            ForeColor = p.All_Fore;

            // Layout is suspended while many colours and borders change and performed once by
            // ResumeLayout(true).
            SuspendLayout();
            try
            {
                ApplyThemeRecursive(this, p, Theme.Current == UiTheme.Dark, Theme);
                ThemeStylers.ApplyButtonStyle(this, Theme);
            }
            finally { ResumeLayout(true); }

            // Collapsed / affected docks can otherwise keep the new palette
            // in the child control while the pane strip or DockPanel gap
            // still paints with the previous theme.
            try
            {
                // Invalidating the pane and the whole DockPanel also repaints the tab strip and
                // the gaps around docks, which the panel's own repaint does not reach.
                var pane = DockHandler?.Pane;
                if (pane != null) pane.Invalidate(true);
            }
            catch { }

            try
            {
                var parent = DockPanel as Control;
                if (parent != null) parent.Invalidate(true);
            }
            catch { }

            // Invalidate(true) also repaints children, which the property writes alone may not
            // fully cover.
            if (Visible)
                Invalidate(true);

            EnsureTitleBarsText();
            ApplyFloatWindowThemeIfAny();
        }

        private void ApplyFloatWindowThemeIfAny()
        {
            // Only a floating panel has a float window whose title bar needs colouring.
            if (DockState != DockState.Float) return;

            try
            {
                var fw = DockHandler?.FloatPane?.FloatWindow;
                if (fw == null) return;
                if (fw.IsDisposed) return;
                if (!fw.IsHandleCreated) return;

                // An OwnedFloatWindow themes itself; other float windows get the DWM title bar
                // colours and a full repaint here.
                var owned = fw as OwnedFloatWindow;
                if (owned != null)
                {
                    owned.ApplyThemeNow(false);
                    return;
                }

                DwmTitleBar.Apply(fw.Handle, Theme.Current, Theme.Palette);
                fw.Invalidate(true);
            }
            catch { }
        }

        /// <summary>
        /// Order matters: a Tag holding both the lamp token and a status token gets the lamp
        /// colour, and an untagged control gets All_Fore.
        /// </summary>
        private static Color ResolveEnabledFore(Control c, UiThemePalette p)
        {
            if (HasTag(c, TAG_FORE_LAMP_TEXT))
                return p.Input_LightFore;

            if (HasTag(c, TAG_FORE_STATUS_COMMAND))
                return p.StatusValue_CommandFore;

            if (HasTag(c, TAG_FORE_STATUS_CURRENT))
                return p.StatusValue_CurrentFore;

            return p.All_Fore;
        }

        /// <summary>
        /// Walks the children depth first; the first matching rule decides each control's colours,
        /// and most branches then fall through to the recursion at the end.
        /// </summary>
        private static void ApplyThemeRecursive(Control root, UiThemePalette p, bool isDark, IUiThemeService theme)
        {
            foreach (Control c in root.Controls)
            {
                // Theme-aware children style their own subtree, so the walk does not descend into
                // them.
                var ta = c as IThemeAware;
                if (ta != null)
                {
                    ta.ApplyThemeCore(p);
                    continue;
                }

                // A "theme:ignore" control keeps its own colours, but its children are still
                // themed.
                if (HasTag(c, "theme:ignore"))
                {
                    if (c.HasChildren)
                        ApplyThemeRecursive(c, p, isDark, theme);
                    continue;
                }

                // Tool strips are left to ThemeStylers and their children are not walked here.
                var ts = c as ToolStrip;
                if (ts != null)
                {
                    ThemeStylers.ApplyToolStripTheme(ts, theme);
                    continue;
                }

                // A header-tagged Panel takes the command-bar back colour and is recursed right
                // away; a header tag on a non-Panel falls through to the type rules.
                if (HasTag(c, "bar:header"))
                {
                    var panel = c as Panel;
                    if (panel != null)
                    {
                        var back = p.CommandBar_Back;
                        // Enabled is checked up the parent chain, so a control inside a disabled
                        // container also gets the disabled colour.
                        var fore = IsEffectivelyEnabled(c) ? p.All_Fore : p.Disabled_Fore;

                        // Each colour is written only when it differs, so repeated theme passes do
                        // not raise change events or repaints for unchanged values.
                        if (c.BackColor != back)
                            c.BackColor = back;

                        if (c.ForeColor != fore)
                            c.ForeColor = fore;

                        if (c.HasChildren)
                            ApplyThemeRecursive(c, p, isDark, theme);

                        continue;
                    }
                }

                // LinkLabel derives from Label, so its branch must come before the Label branch or
                // links would keep their link colours.
                var dgv = c as DataGridView;
                if (dgv != null)
                {
                    ThemeStylers.ApplyGridTheme(dgv, theme, isDark);
                }
                else if (c is LinkLabel link)
                {
                    // The link's normal, active and visited colours all match its foreground, so
                    // links look like the text around them; only the disabled colour differs.
                    if (link.BackColor != Color.Transparent)
                        link.BackColor = Color.Transparent;

                    var enabled = IsEffectivelyEnabled(link) ? ResolveEnabledFore(link, p) : p.Disabled_Fore;
                    if (link.ForeColor != enabled)
                        link.ForeColor = enabled;

                    if (link.LinkColor != enabled)
                        link.LinkColor = enabled;

                    if (link.ActiveLinkColor != enabled)
                        link.ActiveLinkColor = enabled;

                    if (link.VisitedLinkColor != enabled)
                        link.VisitedLinkColor = enabled;

                    if (link.DisabledLinkColor != p.Disabled_Fore)
                        link.DisabledLinkColor = p.Disabled_Fore;
                }
                else if (c is Label lb)
                {
                    // Borderless labels go transparent so the parent's theme colour shows through;
                    // bordered labels keep their back colour.
                    if (lb.BorderStyle == BorderStyle.None && lb.BackColor != Color.Transparent)
                        lb.BackColor = Color.Transparent;

                    var fore = IsEffectivelyEnabled(lb) ? ResolveEnabledFore(lb, p) : p.Disabled_Fore;
                    if (lb.ForeColor != fore)
                        lb.ForeColor = fore;
                }
                else if (c is GroupBox gb)
                {
                    if (gb.BackColor != p.ChildWorkspace)
                        gb.BackColor = p.ChildWorkspace;

                    var gbFore = IsEffectivelyEnabled(gb) ? p.All_Fore : p.Disabled_Fore;
                    if (gb.ForeColor != gbFore)
                        gb.ForeColor = gbFore;
                }
                else if (c is TextBoxBase tb)
                {
                    var tbEnabled = IsEffectivelyEnabled(tb);
                    // Read-only or disabled text boxes blend into the workspace colour; editable
                    // ones get the input back colour for the current light or dark theme.
                    var back = (!tbEnabled || tb.ReadOnly)
                        ? p.ChildWorkspace
                        : (isDark ? p.Input_DarkBack : p.Input_LightBack);
                    var fore = (!tbEnabled || tb.ReadOnly)
                        ? (isDark ? p.Input_DarkFore : p.Input_LightFore)
                        : (isDark ? p.Input_DarkFore : p.Input_LightFore);

                    if (tb.BackColor != back)
                        tb.BackColor = back;

                    if (tb.ForeColor != fore)
                        tb.ForeColor = fore;

                    if (tb.BorderStyle != BorderStyle.FixedSingle)
                        tb.BorderStyle = BorderStyle.FixedSingle;
                }
                else if (c is ComboBox combo)
                {
                    // Combo boxes are styled through ThemeStylers; only the cursor is set here.
                    ThemeStylers.WireComboBox(combo, theme);

                    if (combo.Cursor != Cursors.Arrow)
                        combo.Cursor = Cursors.Arrow;
                }
                else if (c is NumericUpDown num)
                {
                    bool numEnabled = IsEffectivelyEnabled(num);
                    var back = numEnabled
                        ? (isDark ? p.Input_DarkBack : p.Input_LightBack)
                        : p.ChildWorkspace;
                    var fore = numEnabled
                        ? (isDark ? p.Input_DarkFore : p.Input_LightFore)
                        : p.Disabled_Fore;

                    if (num.BackColor != back)
                        num.BackColor = back;

                    if (num.ForeColor != fore)
                        num.ForeColor = fore;
                }
                else if (c is Chart chart)
                {
                    if (chart.BackColor != p.ChildWorkspace)
                        chart.BackColor = p.ChildWorkspace;

                    var cFore = IsEffectivelyEnabled(chart) ? p.All_Fore : p.Disabled_Fore;
                    if (chart.ForeColor != cFore)
                        chart.ForeColor = cFore;
                }
                else if (c is Panel panel2)
                {
                    if (panel2.BackColor != p.ChildWorkspace)
                        panel2.BackColor = p.ChildWorkspace;

                    if (panel2.ForeColor != p.All_Fore)
                        panel2.ForeColor = p.All_Fore;
                }
                else
                {
                    // The fallback branch sets a back colour only when BackColor reads as
                    // Color.Empty, but always sets the foreground for the enabled state.
                    if (c.BackColor == Color.Empty && c.BackColor != p.ChildWorkspace)
                        c.BackColor = p.ChildWorkspace;

                    var defFore = IsEffectivelyEnabled(c) ? p.All_Fore : p.Disabled_Fore;
                    if (c.ForeColor != defFore)
                        c.ForeColor = defFore;
                }

                // Controls handled by the type branches are recursed here, so for example the
                // children of a GroupBox get themed too.
                if (c.HasChildren)
                    ApplyThemeRecursive(c, p, isDark, theme);
            }
        }

        private void EnsureAppIcon()
        {
            try
            {
                // The first open form that is not dock content and has an icon is cached for all
                // panels; exceptions from the OpenForms walk are ignored.
                if (s_appIcon == null)
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f is DockContent)
                            continue;

                        if (f.Icon != null)
                        {
                            s_appIcon = f.Icon;
                            break;
                        }
                    }
                }

                if (s_appIcon != null)
                    Icon = s_appIcon;
            }
            catch { }
        }

        private void SyncDockCaptionText()
        {
            // A null Text becomes an empty tab caption, and TabText is written only when it
            // changes.
            var cap = Text ?? "";
            if (TabText != cap)
                TabText = cap;

            EnsureTitleBarsText();
        }

        /// <summary>
        /// Any Text change, including localised text from ApplyUiTextCore, is mirrored to the tab
        /// and the float-window title.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            SyncDockCaptionText();
        }

        private void EnsureTitleBarsText()
        {
            if (IsInDesignMode) return;

            var fw = FloatPane?.FloatWindow;
            if (fw != null && !fw.IsDisposed)
            {
                // The float window title prefers TabText and falls back to Text, so a subclass
                // that sets a separate tab caption has it shown when floating.
                var desired = !string.IsNullOrEmpty(TabText) ? TabText : (Text ?? "");
                if (fw.Text != desired)
                    fw.Text = desired;
            }
        }

        public virtual void SetHeaderConnectionText(string text)
        {
        }

        /// <summary>
        /// The preferred float size wins; otherwise the live client width or outer width is used,
        /// never below 1.
        /// </summary>
        protected internal virtual int GetPreferredDockClientWidth()
        {
            Size preferred;
            if (TryGetPreferredFloatClientSize(out preferred))
                return preferred.Width;

            int w = ClientSize.Width > 0 ? ClientSize.Width : Width;
            return Math.Max(1, w);
        }

        protected internal virtual int GetPreferredDockClientHeight()
        {
            Size preferred;
            if (TryGetPreferredFloatClientSize(out preferred))
                return preferred.Height;

            int h = ClientSize.Height > 0 ? ClientSize.Height : Height;
            return Math.Max(1, h);
        }

        /// <summary>
        /// Returns the outer top-level window that should be frozen/thawed for
        /// a dock panel. While the panel floats, its FloatWindow is the real
        /// top-level shell; otherwise the panel itself is returned.
        /// </summary>
        protected Control GetToggleFreezeTarget()
        {
            if (DockState == DockState.Float)
            {
                try
                {
                    var fw = DockHandler?.FloatPane?.FloatWindow;
                    if (fw != null && !fw.IsDisposed)
                        return fw;
                }
                catch { }
            }

            return this;
        }

        /// <summary>
        /// FindForm is tried first; when the panel sits in a float window that does not give the
        /// main form, so the DockPanel's form is tried next.
        /// </summary>
        protected MainForm TryGetMainForm()
        {
            try
            {
                var mf = FindForm() as MainForm;
                if (mf != null) return mf;

                var dp = DockPanel as Control;
                mf = dp == null ? null : dp.FindForm() as MainForm;
                if (mf != null) return mf;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns true at once if the servo is already on; otherwise the main form decides, and
        /// with no main form found the gate allows it.
        /// </summary>
        protected bool ConfirmServoOnGate(bool servoCurrentlyOn)
        {
            if (servoCurrentlyOn) return true;

            var mf = TryGetMainForm();
            return mf == null || mf.ConfirmServoOnIfPendingPowerReset(this);
        }

        /// <summary>
        /// Case-insensitive substring test on a string Tag; a non-string or null Tag counts as
        /// empty, so no token ever matches it.
        /// </summary>
        protected static bool HasTag(Control c, string token)
        {
            var s = c.Tag as string ?? "";
            return s.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Lazy depth-first pre-order walk: each control is yielded before its children.
        /// </summary>
        private static IEnumerable<Control> EnumerateControls(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                if (c.HasChildren)
                {
                    foreach (var x in EnumerateControls(c))
                        yield return x;
                }
            }
        }

        /// <summary>
        /// True only if the control and every parent up to the top are enabled; WinForms Enabled on
        /// a child can read true while a parent is disabled.
        /// </summary>
        internal static bool IsEffectivelyEnabled(Control c)
        {
            for (var cur = c; cur != null; cur = cur.Parent)
            {
                if (!cur.Enabled)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the text of the Label in the cell just left of right in the same TableLayoutPanel
        /// row; a control in column 0 or outside such a panel has nothing to change.
        /// </summary>
        protected static void SetLeftLabelText(Control right, string text)
        {
            if (right == null) return;

            var p = right.Parent as TableLayoutPanel;
            if (p == null) return;

            var pos = p.GetPositionFromControl(right);
            if (pos.Column <= 0) return;

            var lb = p.GetControlFromPosition(pos.Column - 1, pos.Row) as Label;
            if (lb != null) lb.Text = text;
        }

        protected static void SetTextIfChanged(Control c, string text)
        {
            if (c == null) return;
            // Null becomes an empty string and the comparison is ordinal, so only a real change of
            // characters writes Text.
            if (text == null) text = "";
            if (!string.Equals(c.Text, text, StringComparison.Ordinal))
                c.Text = text;
        }

        protected static void SetEnabledIfChanged(Control c, bool enabled)
        {
            if (c == null) return;
            if (c.Enabled != enabled)
                c.Enabled = enabled;
        }

        protected static void SetVisibleIfChanged(Control c, bool visible)
        {
            if (c == null) return;
            if (c.Visible != visible)
                c.Visible = visible;
        }

        protected static void SetCheckedIfChanged(CheckBox c, bool value)
        {
            if (c == null) return;
            if (c.Checked != value)
                c.Checked = value;
        }

        protected static void SetForeColorIfChanged(Control c, Color color)
        {
            if (c == null) return;
            if (c.ForeColor != color)
                c.ForeColor = color;
        }

        protected static void SetColorsIfChanged(Control c, Color back, Color fore)
        {
            if (c == null) return;
            if (c.BackColor != back)
                c.BackColor = back;
            if (c.ForeColor != fore)
                c.ForeColor = fore;
        }

        protected static void SetFontIfChanged(Control c, Font font)
        {
            if (c == null) return;
            // A reference check comes first and value equality second, so an equal but separate
            // Font object does not replace the current one.
            if (ReferenceEquals(c.Font, font)) return;
            if (c.Font.Equals(font)) return;
            c.Font = font;
        }

        /// <summary>
        /// Picks the largest point size from maxPt down to 8 in 0.5 steps at which every non-blank
        /// sample fits on one line; cache keeps the font so the old one can be disposed when
        /// replaced.
        /// </summary>
        protected static void ApplyBestFitButtonFont(Button button, ref Font cache, float maxPt, FontStyle style, params string[] samples)
        {
            if (button == null || button.IsDisposed) return;
            if (button.ClientSize.Width <= 0 || button.ClientSize.Height <= 0) return;

            var family = button.Font.FontFamily;
            // Keep a small additional margin for the themed owner-draw border
            // and pressed-state padding.
            int maxTextW = Math.Max(1, button.ClientSize.Width - button.Padding.Horizontal - 8);
            int maxTextH = Math.Max(1, button.ClientSize.Height - button.Padding.Vertical - 8);
            const TextFormatFlags measureFlags = TextFormatFlags.HorizontalCenter
                | TextFormatFlags.VerticalCenter
                | TextFormatFlags.SingleLine
                | TextFormatFlags.NoPadding;

            // If no size fits, even at 8, the loop ends without a match and 8 stays as the chosen
            // size.
            float chosen = 8f;
            for (float size = maxPt; size >= 8f; size -= 0.5f)
            {
                using (var probe = new Font(family, size, style, GraphicsUnit.Point))
                {
                    bool fits = true;
                    for (int i = 0; i < samples.Length; i++)
                    {
                        var sample = samples[i];
                        if (string.IsNullOrWhiteSpace(sample)) continue;

                        var txtSize = TextRenderer.MeasureText(
                            sample,
                            probe,
                            new Size(maxTextW, maxTextH),
                            measureFlags);

                        if (txtSize.Width > maxTextW || txtSize.Height > maxTextH)
                        {
                            fits = false;
                            break;
                        }
                    }

                    if (fits)
                    {
                        chosen = size;
                        break;
                    }
                }
            }

            // A cached font with the same family, style and a size within 0.1 is reused, so
            // resizing that lands on the same size does not create a new font.
            if (cache != null && cache.FontFamily.Name == family.Name && Math.Abs(cache.Size - chosen) < 0.1f && cache.Style == style)
            {
                if (!ReferenceEquals(button.Font, cache))
                    button.Font = cache;
                return;
            }

            var next = new Font(family, chosen, style, GraphicsUnit.Point);
            var prev = cache;
            cache = next;
            button.Font = next;

            // The old cached font is disposed only after the button has switched to the new one.
            try { if (prev != null) prev.Dispose(); } catch { }
        }

        // =====================================================================
        // Dock UI: hint + double-click float + drag header
        // =====================================================================

        private static readonly ToolTip s_dockHintTip = new ToolTip
        {
            AutoPopDelay = AppRuntimeConfig.UiToolTip.StandardVisibleMs,
            InitialDelay = AppRuntimeConfig.UiToolTip.InitialShowDelayMs,
            ReshowDelay = AppRuntimeConfig.UiToolTip.ReshowDelayMs,
            ShowAlways = true
        };

        /// <summary>
        /// Attaches header drag handlers to every control in a header-tagged area; the Interlocked
        /// flag and the bound set both prevent double wiring.
        /// </summary>
        private void WireDockUiOnce()
        {
            if (IsInDesignMode) return;
            if (IsDisposed || Disposing) return;

            if (Interlocked.Exchange(ref _dockUiWired, 1) != 0) return;

            foreach (var c in EnumerateControls(this))
            {
                if (!IsInDockHeaderArea(c))
                    continue;

                if (_dockUiBound.Add(c))
                {
                    // Drag candidates show the move cursor; interactive controls in the header
                    // keep the default cursor and ignore mouse-down for dragging.
                    if (IsDockGripDragCandidate(c))
                        c.Cursor = Cursors.SizeAll;
                    else
                        c.Cursor = Cursors.Default;

                    c.MouseDown += DockHeader_MouseDown;
                    c.MouseMove += DockHeader_MouseMove;
                    c.MouseUp += DockHeader_MouseUp;
                }
            }

            // The pane's caption or tab strip control, found by reflection, is recorded in the
            // bound set without handlers.
            var cap = TryResolveDockTitleBarControl();
            if (cap != null && !cap.IsDisposed)
            {
                _dockUiBound.Add(cap);
            }
        }

        /// <summary>
        /// The search stops at the nearest DockChildBase, so tags on controls outside this panel
        /// never put its children into a header area.
        /// </summary>
        private static bool IsInDockHeaderArea(Control c)
        {
            for (Control cur = c; cur != null; cur = cur.Parent)
            {
                if (cur is DockChildBase)
                    break;

                if (HasTag(cur, "bar:header") || HasTag(cur, "role:conn"))
                    return true;
            }
            return false;
        }

        private void DockUi_MouseEnter(object sender, EventArgs e)
        {
            var c = sender as Control;
            if (c == null) return;
            if (IsDisposed || Disposing) return;

            if (DockState == DockState.Float || DockState == DockState.Hidden || DockState == DockState.Unknown)
            {
                try { s_dockHintTip.SetToolTip(c, ""); } catch { }
                return;
            }

            string hint;
            try { hint = TalteVik.WinUI.Language.UiText.DockHint_DoubleClickToFloat; }
            catch { hint = ""; }

            if (string.IsNullOrWhiteSpace(hint))
                return;

            try { s_dockHintTip.SetToolTip(c, hint); } catch { }
        }

        private void DockUi_MouseLeave(object sender, EventArgs e)
        {
            var c = sender as Control;
            if (c == null) return;

            try { s_dockHintTip.Hide(c); } catch { }
        }

        private void DockUi_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            if (IsDisposed || Disposing)
                return;

            if (DockPanel == null)
                return;

            if (!DockPanel.AllowEndUserDocking)
                return;

            if (!DockHandler.AllowEndUserDocking)
                return;

            CancelDockHeaderDrag();

            var before = DockState;
            try
            {
                BeginInvoke((Action)(delegate ()
                {
                    if (IsDisposed || Disposing) return;
                    if (DockPanel == null) return;
                    if (DockState != before) return;

                    ToggleFloat();
                }));
            }
            catch
            {
                try { ToggleFloat(); } catch { }
            }
        }

        /// <summary>
        /// Arms a drag only for a left press on a grip candidate; capture keeps move and up events
        /// coming to this control even after the pointer leaves it.
        /// </summary>
        private void DockHeader_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            var c = sender as Control;
            if (c == null) return;

            if (!IsDockGripDragCandidate(c))
                return;

            if (IsDisposed || Disposing) return;
            if (DockPanel == null) return;

            _dockDragDownControl = c;
            _dockDragDownScreen = c.PointToScreen(e.Location);
            _dockDragArmed = 1;

            try { c.Capture = true; } catch { }
        }

        private void DockHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dockDragArmed == 0)
                return;

            if (IsDisposed || Disposing)
            {
                CancelDockHeaderDrag();
                return;
            }

            if (_dockDragDownControl == null)
            {
                CancelDockHeaderDrag();
                return;
            }

            // The button may have been released outside where no MouseUp arrived, so a move
            // without the left button cancels.
            if ((Control.MouseButtons & MouseButtons.Left) == 0)
            {
                CancelDockHeaderDrag();
                return;
            }

            var cur = Control.MousePosition;
            var dx = Math.Abs(cur.X - _dockDragDownScreen.X);
            var dy = Math.Abs(cur.Y - _dockDragDownScreen.Y);
            // The drag starts once the pointer moves half the system drag size on either axis;
            // with a 4 by 4 drag size a 2 pixel move in x or y starts it.
            var drag = SystemInformation.DragSize;

            if (dx < drag.Width / 2 && dy < drag.Height / 2)
                return;

            // Capture is released before the window move begins, since the move loop below needs
            // the mouse.
            CancelDockHeaderDrag();

            try { Activate(); } catch { }

            TryDragMoveFloatWindow();
        }

        private void DockHeader_MouseUp(object sender, MouseEventArgs e)
        {
            CancelDockHeaderDrag();
        }

        /// <summary>
        /// Safe to call more than once: it clears the armed flag and releases capture only if a
        /// control still holds it.
        /// </summary>
        private void CancelDockHeaderDrag()
        {
            _dockDragArmed = 0;
            var c = _dockDragDownControl;
            _dockDragDownControl = null;
            if (c != null)
            {
                try { c.Capture = false; } catch { }
            }
        }

        /// <summary>
        /// Reflection over the pane type: properties whose names contain Caption or TabStrip are
        /// tried first, then fields containing caption or strip, all case-insensitive; the first
        /// non-null Control found is returned.
        /// </summary>
        private Control TryResolveDockTitleBarControl()
        {
            var pane = DockHandler?.Pane;
            if (pane == null) return null;

            var t = pane.GetType();
            var pis = t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (var p in pis)
            {
                if (!typeof(Control).IsAssignableFrom(p.PropertyType))
                    continue;

                var name = p.Name ?? "";
                if (name.IndexOf("Caption", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    name.IndexOf("TabStrip", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    try
                    {
                        var v = p.GetValue(pane) as Control;
                        if (v != null) return v;
                    }
                    catch { }
                }
            }

            var fis = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var f in fis)
            {
                if (!typeof(Control).IsAssignableFrom(f.FieldType))
                    continue;

                var name = f.Name ?? "";
                if (name.IndexOf("caption", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    name.IndexOf("strip", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    try
                    {
                        var v = f.GetValue(pane) as Control;
                        if (v != null) return v;
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Buttons, edit fields, lists, grids, strips, scroll bars and up-down controls keep their
        /// own mouse behaviour; any other control can be opted out with "dock:nodrag".
        /// </summary>
        private static bool IsDockGripDragCandidate(Control c)
        {
            if (HasTag(c, "dock:nodrag"))
                return false;

            if (c is ButtonBase) return false;
            if (c is TextBoxBase) return false;
            if (c is ComboBox) return false;
            if (c is ListControl) return false;
            if (c is ListView) return false;
            if (c is TreeView) return false;
            if (c is DataGridView) return false;
            if (c is ToolStrip) return false;
            if (c is StatusStrip) return false;
            if (c is MenuStrip) return false;
            if (c is ScrollBar) return false;
            if (c is UpDownBase) return false;

            return true;
        }

        private bool TryBeginDockDrag()
        {
            var panel = DockPanel;
            if (panel == null) return false;

            try
            {
                if (s_miDockPanelBeginDrag == null)
                {
                    s_miDockPanelBeginDrag = panel.GetType().GetMethod(
                        "BeginDrag",
                        BindingFlags.Instance | BindingFlags.NonPublic,
                        null,
                        new Type[] { typeof(IDockDragSource) },
                        null);
                }

                if (s_miDockPanelBeginDrag == null)
                    return false;

                s_miDockPanelBeginDrag.Invoke(panel, new object[] { DockHandler });
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only a floating panel has a float window; when docked this returns without moving
        /// anything.
        /// </summary>
        private void TryDragMoveFloatWindow()
        {
            try
            {
                var fw = FloatPane?.FloatWindow;
                if (fw == null) return;
                if (fw.IsDisposed || !fw.IsHandleCreated) return;

                // Releasing capture and sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows run
                // its own window-move loop, as if the float window's caption were pressed.
                NativeUser32.ReleaseCapture();
                const int WM_NCLBUTTONDOWN = 0x00A1;
                const int HTCAPTION = 0x0002;
                NativeUser32.SendMessage(fw.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
            catch { }
        }

        // =====================================================================
        // Float size / bounds
        // =====================================================================

        protected virtual bool TryGetPreferredFloatClientSize(out Size clientSize)
        {
            // The recorded design size wins; otherwise ClientSize, then the outer Size, and the
            // result counts only if both sides are at least 64.
            if (_designClientSize.Width >= MIN_DESIGN_W && _designClientSize.Height >= MIN_DESIGN_H)
            {
                clientSize = _designClientSize;
                return true;
            }

            clientSize = ClientSize;
            if (clientSize.Width < MIN_DESIGN_W || clientSize.Height < MIN_DESIGN_H)
                clientSize = Size;

            return clientSize.Width >= MIN_DESIGN_W && clientSize.Height >= MIN_DESIGN_H;
        }

        /// <summary>
        /// Floating panels go back to the remembered dock state; docked panels remember their state
        /// and float at bounds built from the owner form.
        /// </summary>
        private void ToggleFloat()
        {
            if (IsDisposed) return;

            var panel = DockPanel;
            if (panel == null) return;

            try
            {
                if (DockState == DockState.Float)
                {
                    var back = _dockBackState;
                    // A remembered state that cannot be docked to falls back to Document.
                    if (back == DockState.Float || back == DockState.Unknown ||
                        back == DockState.Hidden)
                    {
                        back = DockState.Document;
                    }
                    Show(panel, back);
                }
                else
                {
                    var cur = DockState;
                    if (cur != DockState.Float && cur != DockState.Unknown &&
                        cur != DockState.Hidden)
                    {
                        _dockBackState = cur;
                    }

                    var form = panel.FindForm();
                    Rectangle bounds = Rectangle.Empty;

                    if (form != null)
                    {
                        bounds = BuildInitialFloatBounds(form, this, extraBottomPx: 10, extraRightPx: 10);
                    }

                    // Empty bounds, for example when the DockPanel has no form, fall back to the
                    // default float placement.
                    if (bounds.Width > 0 && bounds.Height > 0)
                        Show(panel, bounds);
                    else
                        Show(panel, DockState.Float);
                }

                Activate();
                BringToFront();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the view's preferred client size into outer bounds: scale by owner DPI, add frame,
        /// caption and extra margins, centre on the owner, then clamp to the working area.
        /// </summary>
        public static Rectangle BuildInitialFloatBounds(Form owner, DockContent view, int extraBottomPx = 0, int extraRightPx = 0)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            if (view == null) throw new ArgumentNullException("view");

            var wa = Screen.FromControl(owner).WorkingArea;

            Size preferredClient = view.ClientSize;
            var dcb = view as DockChildBase;
            Size resolved;
            if (dcb != null && dcb.TryGetPreferredFloatClientSize(out resolved))
            {
                if (resolved.Width > 0 && resolved.Height > 0)
                    preferredClient = resolved;
            }

            // A preferred size under 200 on either side is replaced by the view's outer size, when
            // that is non-zero.
            if (preferredClient.Width < 200 || preferredClient.Height < 200)
            {
                var formBounds = view.Size;
                if (formBounds.Width > 0 && formBounds.Height > 0)
                    preferredClient = formBounds;
            }

            // DeviceDpi 144 gives 1.5, so a 400 by 300 client becomes 600 by 450; minimums of 200
            // and 150 apply after scaling.
            float dpi = owner.DeviceDpi / 96f;

            int targetW = Math.Max(200, (int)Math.Round(preferredClient.Width * dpi));
            int targetH = Math.Max(150, (int)Math.Round(preferredClient.Height * dpi));

            Size frame = SystemInformation.FrameBorderSize;
            int caption = SystemInformation.ToolWindowCaptionHeight;

            // With a frame of 4, a caption of 20 and extras of 10, a 600 by 450 target gives 618
            // by 488.
            int totalW = targetW + frame.Width * 2 + Math.Max(0, extraRightPx);
            int totalH = targetH + frame.Height * 2 + caption + Math.Max(0, extraBottomPx);

            // A window larger than the working area is shrunk to fit, so the clamps below can
            // always place it fully on screen.
            if (totalW > wa.Width) totalW = wa.Width;
            if (totalH > wa.Height) totalH = wa.Height;

            // With the owner at left 100 and 1200 wide, a 618 wide window gets x = 100 + 582 / 2 =
            // 391.
            int x = owner.Left + (owner.Width - totalW) / 2;
            int y = owner.Top + (owner.Height - totalH) / 2;

            if (x < wa.Left) x = wa.Left;
            if (y < wa.Top) y = wa.Top;

            // The right and bottom clamps run after the left and top ones; since the size already
            // fits, the window ends up inside the working area.
            if (x + totalW > wa.Right) x = wa.Right - totalW;
            if (y + totalH > wa.Bottom) y = wa.Bottom - totalH;

            return new Rectangle(x, y, totalW, totalH);
        }

    }
}
