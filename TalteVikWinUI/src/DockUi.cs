/*
 * Dock-panel theming for one main window. DockUi installs the window's float-window factory into
 * the dock theme and colours the dock panel from the palette; Reapply repeats that after a theme
 * switch and lets every floating window recolour itself. OwnedFloatWindowFactory makes the dock
 * panel's floating windows OwnedFloatWindow instances owned by the main window, so floating panels
 * stay with their session window (minimised, closed and kept in front together), and each one
 * colours its own title bar.
 */
using TalteVik.WinUI.Themes;
using WeifenLuo.WinFormsUI.Docking;

namespace TalteVik.WinUI
{
    public sealed class DockUi
    {
        private readonly DockPanel _dockPanel;
        private readonly IUiThemeService _theme;

        public DockUi(DockPanel dockPanel, IUiThemeService theme, OwnedFloatWindowFactory floatWindowFactory)
        {
            _dockPanel = dockPanel ?? throw new ArgumentNullException(nameof(dockPanel));
            _theme = theme ?? throw new ArgumentNullException(nameof(theme));

            // The theme set by the designer supplies every factory except the float window's.
            if (floatWindowFactory != null)
                _dockPanel.Theme.Extender.FloatWindowFactory = floatWindowFactory;

            Reapply();
        }

        /// <summary>Recolours the dock panel, its panes and every floating window from the current palette.</summary>
        public void Reapply()
        {
            if (_dockPanel.IsDisposed) return;

            var p = _theme.Palette;
            _dockPanel.DockBackColor = p.MainFormWorkspace;
            _dockPanel.BackColor = p.MainFormWorkspace;

            foreach (var pane in _dockPanel.Panes)
            {
                if (!pane.IsDisposed) pane.Invalidate(true);
            }

            foreach (var fw in _dockPanel.FloatWindows)
            {
                if (fw is OwnedFloatWindow owned && !owned.IsDisposed)
                    owned.ApplyThemeNow(true);
            }
        }
    }

    public sealed class OwnedFloatWindowFactory : DockPanelExtender.IFloatWindowFactory
    {
        private readonly Form _owner;

        public OwnedFloatWindowFactory(Form owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane)
            => new OwnedFloatWindow(dockPanel, pane) { Owner = _owner };

        public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds)
            => new OwnedFloatWindow(dockPanel, pane, bounds) { Owner = _owner };
    }

    /// <summary>A floating dock window that themes its own title bar and background.</summary>
    public sealed class OwnedFloatWindow : FloatWindow
    {
        private UiTheme? _appliedTheme;

        public OwnedFloatWindow(DockPanel dockPanel, DockPane pane)
            : base(dockPanel, pane)
        {
        }

        public OwnedFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds)
            : base(dockPanel, pane, bounds)
        {
        }

        /// <summary>
        /// Applies the current theme; without force it does nothing when that theme is already
        /// applied.
        /// </summary>
        public void ApplyThemeNow(bool force)
        {
            if (IsDisposed) return;

            var theme = ThemeHub.Instance;
            if (!force && _appliedTheme == theme.Current) return;
            _appliedTheme = theme.Current;

            BackColor = theme.Palette.ChildWorkspace;
            if (IsHandleCreated)
                DwmTitleBar.Apply(Handle, theme.Current, theme.Palette);
            Invalidate(true);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ApplyThemeNow(true);
        }
    }
}
