/*
 * Applies palette colours from an IUiThemeService to Windows Forms controls. It covers tool
 * strips, status strips, buttons and toggle buttons, combo boxes, bordered panels, indicator
 * buttons, data grids, status lamps and alarm or warning labels. Each Wire method sets colours on
 * every call but subscribes its event handlers only once per control, using a shared
 * ConditionalWeakTable of per-control flags. Tokens in a control's string Tag select indicator
 * mode, border mode, corner radius and hover repainting. ApplyButtonStyle walks a control tree
 * recursively and sends each matching control to the right Wire method.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
namespace TalteVik.WinUI.Themes;

/// <summary>
/// Tag 속성(theme... 토큰)을 읽어 버튼 스타일을 그 자리에서 덧입히는 바인더.
/// Tag 토큰(round/hoverbg-preserve-image/border=always ...)으로 요청된 항목만 손댄다.
/// theme:ignore 토큰이 있는 컨트롤 자신은 건너뛰고 하위 컨트롤만 처리한다.
/// </summary>
public static class ThemeStylers
{
    // ConditionalWeakTable 키 = 컨트롤 자체
    // 동일 컴포넌트 인스턴스에 대해 "이미 한 번 송입했다" 를 표시하는 마커.
    private static readonly ConditionalWeakTable<Control, WiredState> _wired
        = new ConditionalWeakTable<Control, WiredState>();

    // ToolStrip 별 테마 렌더러 캐시.
    private static readonly ConditionalWeakTable<ToolStrip, ToolStripRenderer> _tsRenderers
        = new ConditionalWeakTable<ToolStrip, ToolStripRenderer>();

    // - ConditionalWeakTable: 컨트롤이 GC 되면 상태도 자동 정리됩니다.
    // - Tag 캐시: HasToken 이 마지막으로 읽은 Tag 문자열을 보관합니다.
    private sealed class WiredState
    {
        /// <summary>
        /// One flag per Wire method, each set only after that method has attached its handlers, so
        /// a later call on the same control recolours it without adding duplicate handlers.
        /// </summary>
        public bool Base;         // WireButtonBase (일반/버튼 바인딩)
        public bool Indicator;    // WireIndicatorButton (상태 표시 버튼)
        public bool PanelBorder;  // WirePanelBorder (표시 테두리 패널)
        public bool Combo;        // WireComboBox (테마 드롭다운)

        /// <summary>
        /// LastRound, LastW and LastH record the radius and size last used for the rounded Region,
        /// so ApplyStyle rebuilds the Region only when one of them changes.
        /// </summary>
        public int LastRound;   // Region 재계산 필요성 판단(round/리사이즈)
        public int LastW;       // 마지막 Region 적용 시의 폭/높이
        public int LastH;
        /// <summary>
        /// Holds the last string Tag that HasToken saw, so token checks still work after Tag is
        /// replaced by a non-string value.
        /// </summary>
        public string CachedTag = "";
    }

    // 네이티브(ToolStrip/StatusStrip) 전용 렌더러.
    // 툴바/상태바(StatusStrip) 배경·텍스트를 테마 팔레트로 입힌다.
    public static void ApplyToolStripTheme(ToolStrip ts, IUiThemeService theme)
    {
        // A null strip is ignored, but theme is used without a null check.
        if (ts == null) return;

        // The renderer is created once per strip with the theme passed on that first call; later
        // calls reuse it even if they pass a different theme object.
        var renderer = _tsRenderers.GetValue(ts, _ => new ThemedToolStripRenderer(theme));
        // Renderer is only assigned when it differs, because assigning it again would make the
        // strip relayout and repaint for nothing.
        if (!ReferenceEquals(ts.Renderer, renderer)) ts.Renderer = renderer;

        // ToolStripRenderer 는 배경만 입히므로 스타일도 같이 맞춰준다.
        var p = theme.Palette;
        // StatusStrip derives from ToolStrip, so it must be tested first to get the footer colour
        // instead of the command bar colour.
        if (ts is StatusStrip)
        {
            ts.BackColor = p.MainFormFooterBack;
            ts.ForeColor = p.All_Fore;
        }
        else
        {
            ts.BackColor = p.CommandBar_Back;
            ts.ForeColor = p.All_Fore;
        }
    }

    // 배경은 CommandBar_Back 으로 칠하고, 항목 글자색은 팔레트(상태바는 흰색)로 그린다.
    private sealed class ThemedToolStripRenderer : ToolStripProfessionalRenderer
    {
        private readonly IUiThemeService _theme;
        /// <summary>
        /// The colour table reads the palette on every lookup, so after a theme switch a repaint is
        /// enough to pick up the new colours.
        /// </summary>
        public ThemedToolStripRenderer(IUiThemeService theme) : base(new ThemedColorTable(theme))
        {
            _theme = theme;
            // 라운드 모서리 제거 — 직사각 배경.
            this.RoundedEdges = false;
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            var p = _theme.Palette;
            // A null item is treated as disabled and gets Disabled_Fore.
            bool enabled = e.Item != null && e.Item.Enabled;

            // StatusStrip 의 라벨은 흰색을 유지한다.
            bool isStatusStrip = e.ToolStrip is StatusStrip;
            // Status strip text stays white whether the item is enabled or not; only other strips
            // use the palette foreground and disabled colours.
            e.TextColor = isStatusStrip
                ? System.Drawing.Color.White
                : (enabled ? p.All_Fore : p.Disabled_Fore);
            base.OnRenderItemText(e);
        }
    }

    /// <summary>
    /// Maps every gradient, margin, selection and pressed colour of the professional renderer to a
    /// single flat palette colour, so strips and menus draw as solid fills with no gradient.
    /// </summary>
    private sealed class ThemedColorTable : ProfessionalColorTable
    {
        private readonly IUiThemeService _theme;
        public ThemedColorTable(IUiThemeService theme)
        {
            _theme = theme;
            // Without this, the base table returns system colours for any member it does not
            // override.
            this.UseSystemColors = false;
        }
        /// <summary>
        /// Read through the theme each time, not cached, so the table follows a palette change.
        /// </summary>
        private UiThemePalette P => _theme.Palette;

        public override System.Drawing.Color ToolStripGradientBegin => P.CommandBar_Back;
        public override System.Drawing.Color ToolStripGradientMiddle => P.CommandBar_Back;
        public override System.Drawing.Color ToolStripGradientEnd => P.CommandBar_Back;
        public override System.Drawing.Color MenuStripGradientBegin => P.CommandBar_Back;
        public override System.Drawing.Color MenuStripGradientEnd => P.CommandBar_Back;
        public override System.Drawing.Color ImageMarginGradientBegin => P.CommandBar_Back;
        public override System.Drawing.Color ImageMarginGradientMiddle => P.CommandBar_Back;
        public override System.Drawing.Color ImageMarginGradientEnd => P.CommandBar_Back;
        /// <summary>
        /// Separators and item borders share the hover border colour, so menus and toolbars use one
        /// line colour.
        /// </summary>
        public override System.Drawing.Color SeparatorDark => P.All_BtnHoverBorder;
        public override System.Drawing.Color SeparatorLight => P.All_BtnHoverBorder;
        /// <summary>
        /// Hovered and pressed menu items and buttons all share one highlight colour, so pressing
        /// does not change it.
        /// </summary>
        public override System.Drawing.Color MenuItemSelected => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color MenuItemSelectedGradientBegin => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color MenuItemSelectedGradientEnd => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color MenuItemPressedGradientBegin => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color MenuItemPressedGradientMiddle => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color MenuItemPressedGradientEnd => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color MenuItemBorder => P.All_BtnHoverBorder;
        public override System.Drawing.Color ButtonSelectedHighlight => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color ButtonSelectedBorder => P.All_BtnHoverBorder;
        public override System.Drawing.Color ButtonPressedHighlight => P.ToolStrip_ItemHoverBack;
        public override System.Drawing.Color ButtonPressedBorder => P.All_BtnHoverBorder;
        // 드롭다운 배경도 팔레트로 칠한다.
        public override System.Drawing.Color ToolStripDropDownBackground => P.CommandBar_Back;
    }

    public static void ApplyButtonStyle(Control root, IUiThemeService theme)
    {
        // A null root stops the recursion, and each child is visited at most once per call.
        if (root == null) return;

        // theme:ignore 컨트롤 자신은 건너뛰고 하위만 처리한다.
        if (HasToken(root, "theme:ignore"))
        {
            // An ignored control keeps its own look, but its children are still styled, so
            // theme:ignore on a container does not shield its contents.
            foreach (Control child in root.Controls)
                ApplyButtonStyle(child, theme);
            return;
        }

        // A CheckBox or RadioButton is styled only when it looks like a button; plain check boxes
        // and radio buttons keep their default look.
        if (root is Button btn)
        {
            WireButtonBase(btn, theme);
        }
        else if (root is CheckBox cb && cb.Appearance == Appearance.Button)
        {
            WireButtonBase(cb, theme);
        }
        else if (root is RadioButton rb && rb.Appearance == Appearance.Button)
        {
            WireButtonBase(rb, theme);
        }
        else if (root is Panel pnl)
        {
            // 표시 테두리 — theme:border=always / border=palette / border=darkonly
            if (HasToken(pnl, "theme:border=always") ||
                HasToken(pnl, "theme:border=palette") ||
                HasToken(pnl, "theme:border=darkonly"))
            {
                // A panel with none of the three border tokens is left unchanged; WirePanelBorder
                // reads these tokens again on every paint.
                WirePanelBorder(pnl, theme);
            }
        }

        // ComboBox 는 ApplyButtonStyle 에서 건드리지 않는다.

        foreach (Control child in root.Controls)
            ApplyButtonStyle(child, theme);
    }

    // 드롭다운(ComboBox) 테마 바르기.
    // owner-draw 로 항목을 팔레트 색으로 그리고 상태 변경 시 다시 칠한다.
    public static void WireComboBox(ComboBox cb, IUiThemeService theme)
    {
        // Safe to call again on the same box; repeated calls only refresh colours through
        // ApplyComboTheme.
        if (cb == null) return;

        // GetOrCreateValue ties this state to the combo's lifetime, so the entry goes away with
        // the control.
        var ws = _wired.GetOrCreateValue(cb);
        // Colours are reapplied before the wired check, so calling this again after a theme switch
        // recolours an already wired combo.
        ApplyComboTheme();
        if (ws.Combo) return; cb.DrawMode = DrawMode.OwnerDrawFixed;

        // Draws both the list items and the closed box; e.Index is -1 when the box itself is
        // painted.
        cb.DrawItem += (_, e) =>
        {
            var p = theme.Palette;
            bool isDark = theme.Current == UiTheme.Dark;
            bool nowEnabled = cb.Enabled;
            // Hover is worked out from the current cursor position rather than tracked, which is
            // why the MouseEnter and MouseLeave handlers below only invalidate.
            bool hover = nowEnabled && !cb.DroppedDown
                && cb.ClientRectangle.Contains(cb.PointToClient(Control.MousePosition));
            bool selected = (e.State & DrawItemState.Selected) != 0;

            var bg = nowEnabled
                ? (isDark ? p.Input_DarkBack : p.Input_LightBack)
                : p.ChildWorkspace;
            var bgHover = nowEnabled
                ? p.All_BtnHoverBack
                : p.ChildWorkspace;
            var outer = (hover || selected) ? bgHover : bg;
            var fore = nowEnabled
                ? (isDark ? p.Input_DarkFore : p.Input_LightFore)
                : p.Disabled_Fore;

            using (var brush = new SolidBrush(outer))
                e.Graphics.FillRectangle(brush, e.Bounds);

            // Text source falls back in order: the item at e.Index, then the selected item, then
            // the combo's Text. For example, a closed box with Index -1 and SelectedItem "Auto"
            // draws "Auto", and with no selection draws whatever Text holds.
            string txt;
            if (e.Index >= 0 && e.Index < cb.Items.Count &&
                cb.Items[e.Index] is object item)
                txt = cb.GetItemText(item) ?? string.Empty;
            else if (cb.SelectedItem is object selItem)
                txt = cb.GetItemText(selItem) ?? string.Empty;
            else
                txt = cb.Text ?? string.Empty;

            TextRenderer.DrawText(
                e.Graphics,
                txt,
                cb.Font,
                e.Bounds,
                fore,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            // Focus rectangle is drawn last so the background fill does not cover it.
            if ((e.State & DrawItemState.Focus) != 0)
                e.DrawFocusRectangle();
        };

        // EnabledChanged → BackColor/ForeColor 변경
        cb.EnabledChanged += (_, __) =>
        {
            // Handlers can fire while the form is tearing down, so each one checks IsDisposed
            // first.
            if (cb.IsDisposed) return;
            ApplyComboTheme();
            cb.Invalidate();
        };

        // 내용/포커스/마우스 상태 변경 시 다시 그리기
        cb.SelectedIndexChanged += (_, __) => { if (!cb.IsDisposed) cb.Invalidate(); };
        // The closed box has no hover state of its own, so entering or leaving it forces DrawItem
        // to run again and recompute hover from the cursor.
        cb.MouseEnter += (_, __) => { if (!cb.IsDisposed) cb.Invalidate(); };
        cb.MouseLeave += (_, __) => { if (!cb.IsDisposed) cb.Invalidate(); };
        cb.DropDown += (_, __) => { if (!cb.IsDisposed) cb.Invalidate(); };
        cb.DropDownClosed += (_, __) => { if (!cb.IsDisposed) cb.Invalidate(); };

        // Flag is set only after every handler is attached, so the early return above skips
        // re-subscribing on later calls.
        ws.Combo = true;

        // 콤보 필을 팔레트로 새로 칠한다.
        void ApplyComboTheme()
        {
            // Captures cb and theme, so it always styles this combo with the theme from the first
            // wiring call.
            if (cb.IsDisposed) return;

            var p = theme.Palette;
            bool isDark = theme.Current == UiTheme.Dark;
            bool enabled = cb.Enabled;

            // Flat style is set on every pass so the border and arrow follow the colours below.
            cb.FlatStyle = FlatStyle.Flat;
            cb.BackColor = enabled
                ? (isDark ? p.Input_DarkBack : p.Input_LightBack)
                : p.ChildWorkspace;
            cb.ForeColor = enabled
                ? (isDark ? p.Input_DarkFore : p.Input_LightFore)
                : p.Disabled_Fore;
        }
    }

    // 버튼/토글 버튼(CheckBox·RadioButton Appearance.Button) 스타일 바르기.
    // 이벤트 구독은 컨트롤당 한 번만 하고, 색/테두리/Region 은 호출마다 다시 적용한다.
    private static void WireButtonBase(ButtonBase b, IUiThemeService theme)
    {
        if (b == null) return;

        // Indicator buttons take a separate path and never get the flags, hover handlers or Region
        // set below.
        if (b is Button indicator && HasToken(indicator, "theme:indicator"))
        {
            WireIndicatorButton(indicator, theme);
            return;
        }

        // Also holds the Tag cache that HasToken already filled for this button.
        var state = _wired.GetOrCreateValue(b);
        // The tokens and radius below are read on every call, but the event handlers capture only
        // the values from the first call. A Tag change after wiring affects the immediate
        // ApplyStyle pass, not later hover, resize or paint handling.
        bool alreadyWired = state.Base;

        b.FlatStyle = FlatStyle.Flat;
        b.UseVisualStyleBackColor = false;

        // Command-role buttons use CmdBtn_HoverBack for hover and pressed; all other buttons use
        // All_BtnHoverBack.
        bool isCmd = HasToken(b, "role:cmd-send") || HasToken(b, "role:cmd-toggle");
        bool borderAlways = HasToken(b, "theme:border=always");
        bool borderPalette = HasToken(b, "theme:border=palette");
        bool borderHover = HasToken(b, "theme:border=hover");
        bool borderDarkOnly = HasToken(b, "theme:border=darkonly");

        // hoverbg-preserve-image 는 토글 버튼(CheckBox/RadioButton Appearance.Button)에만 적용된다.
        bool hoverBgPreserveImage = HasToken(b, "theme:hoverbg-preserve-image")
            && ((b is CheckBox hc && hc.Appearance == Appearance.Button)
                || (b is RadioButton hr && hr.Appearance == Appearance.Button));

        // Radius 0 means square corners; see GetRoundRadius for parsing and the upper limit of 24.
        int round = GetRoundRadius(b);

        // Applied before the wired check, so repeat calls after a theme switch recolour the button
        // straight away.
        ApplyStyle();
        if (alreadyWired) return;

        // Enabling or disabling switches between the enabled and disabled palette colours.
        b.EnabledChanged += (_, __) => ApplyStyle();
        // Only rounded buttons listen for resize, since their Region has to follow the new size;
        // square buttons need nothing on resize.
        if (round > 0)
            b.SizeChanged += (_, __) => ApplyStyle();

        // Hover-only borders show a 1px border while the cursor is inside and remove it on leave.
        // They are skipped when always, palette or darkonly is also present, because ApplyStyle
        // owns the border size in those cases.
        if (borderHover && !borderAlways && !borderPalette && !borderDarkOnly)
        {
            b.MouseEnter += (_, __) =>
            {
                if (b.IsDisposed) return;
                b.FlatAppearance.BorderSize = 1;
                b.Invalidate();
            };
            b.MouseLeave += (_, __) =>
            {
                if (b.IsDisposed) return;
                b.FlatAppearance.BorderSize = 0;
                b.Invalidate();
            };
        }

        // The custom paint below chooses the background from the live cursor and button state, so
        // every change of that state must trigger a repaint.
        if (hoverBgPreserveImage)
        {
            b.MouseEnter += (_, __) => { if (!b.IsDisposed) b.Invalidate(); };
            b.MouseLeave += (_, __) => { if (!b.IsDisposed) b.Invalidate(); };
            b.MouseDown += (_, __) => { if (!b.IsDisposed) b.Invalidate(); };
            b.MouseUp += (_, __) => { if (!b.IsDisposed) b.Invalidate(); };

            if (b is CheckBox chk)
                chk.CheckedChanged += (_, __) => { if (!chk.IsDisposed) chk.Invalidate(); };
            else if (b is RadioButton rad)
                rad.CheckedChanged += (_, __) => { if (!rad.IsDisposed) rad.Invalidate(); };
        }

        // Runs after the base Flat painting and draws over it in two cases: hoverbg-preserve-image
        // buttons, and disabled text-only buttons in the dark theme.
        b.Paint += (_, e) =>
        {
            if (b.IsDisposed) return;

            if (hoverBgPreserveImage)
            {
                // 배경만 hover 색으로 바꾸고 이미지/텍스트는 그대로 다시 그린다.
                var p = theme.Palette;
                var rect = b.ClientRectangle;
                // A zero-size button has nothing to draw, and skipping it avoids drawing a
                // negative-size border.
                if (rect.Width <= 0 || rect.Height <= 0) return;

                bool enabled = b.Enabled;
                bool hover = enabled && rect.Contains(b.PointToClient(Control.MousePosition));
                // Pressed needs hover as well, so holding the left button and dragging off the
                // control draws the normal background.
                bool pressed = hover && (Control.MouseButtons & MouseButtons.Left) != 0;

                var back = enabled ? p.CmdBtn_EnabledBack : p.CmdBtn_DisabledBack;
                if (hover || pressed)
                    back = isCmd ? p.CmdBtn_HoverBack : p.All_BtnHoverBack;

                using (var brush = new SolidBrush(back))
                    e.Graphics.FillRectangle(brush, rect);

                // Repaints the border after the fill, because the fill covered what the base
                // painting drew.
                if (b.FlatAppearance.BorderSize > 0)
                {
                    using (var pen = new Pen(b.FlatAppearance.BorderColor, 1f))
                        e.Graphics.DrawRectangle(pen, 0, 0, rect.Width - 1, rect.Height - 1);
                }

                // The image is drawn centred at its own size and the text is skipped. For example,
                // a 16x16 image on a 40x30 button is drawn at x=12, y=7.
                if (b.Image != null)
                {
                    int x = (rect.Width - b.Image.Width) / 2;
                    int y = (rect.Height - b.Image.Height) / 2;
                    e.Graphics.DrawImage(b.Image, x, y, b.Image.Width, b.Image.Height);
                    return;
                }

                // Text without an image uses the button's TextAlign, mapped to single-line,
                // ellipsis, no-prefix flags.
                TextRenderer.DrawText(
                    e.Graphics,
                    b.Text ?? "",
                    b.Font,
                    rect,
                    enabled ? p.All_Fore : p.Disabled_Fore,
                    ToTextFlags(b.TextAlign));
                return;
            }

            // 다크 테마의 비활성 텍스트 버튼은 글자색을 Disabled_Fore 로 직접 그린다.
            if (b.Enabled) return;
            // Covers only disabled, text-only buttons in the dark theme; every other case keeps
            // the base Flat rendering.
            if (theme.Current != UiTheme.Dark) return;
            if (b.Image != null) return;

            var pal = theme.Palette;
            var area = b.ClientRectangle;
            if (area.Width <= 0 || area.Height <= 0) return;

            // Fills with the button's own BackColor, which ApplyStyle has set to
            // CmdBtn_DisabledBack for a disabled button, and then redraws border and text over the
            // base painting.
            using (var brush = new SolidBrush(b.BackColor))
                e.Graphics.FillRectangle(brush, area);

            if (b.FlatAppearance.BorderSize > 0)
            {
                using (var pen = new Pen(b.FlatAppearance.BorderColor, 1f))
                    e.Graphics.DrawRectangle(pen, 0, 0, area.Width - 1, area.Height - 1);
            }

            TextRenderer.DrawText(
                e.Graphics,
                b.Text ?? "",
                b.Font,
                area,
                pal.Disabled_Fore,
                ToTextFlags(b.TextAlign));
        };

        // Set only after all subscriptions are done, so later calls return right after ApplyStyle.
        state.Base = true;

        void ApplyStyle()
        {
            if (b.IsDisposed) return;

            var p = theme.Palette;
            bool enabled = b.Enabled;
            bool isDark = theme.Current == UiTheme.Dark;

            // A checked toggle button uses the same colours as an unchecked one, so only hover and
            // press change its background.
            b.BackColor = enabled ? p.CmdBtn_EnabledBack : p.CmdBtn_DisabledBack;
            b.ForeColor = enabled ? p.All_Fore : p.Disabled_Fore;
            // Hover and pressed backgrounds are the same colour, so pressing gives no extra
            // feedback beyond hover.
            b.FlatAppearance.MouseOverBackColor = isCmd ? p.CmdBtn_HoverBack : p.All_BtnHoverBack;
            b.FlatAppearance.MouseDownBackColor = isCmd ? p.CmdBtn_HoverBack : p.All_BtnHoverBack;

            // CheckedBackColor is set to the normal back colour, so a toggle button's checked
            // state is not shown by colour.
            var checkedBack = enabled ? p.CmdBtn_EnabledBack : p.CmdBtn_DisabledBack;
            if (b is CheckBox ck && ck.Appearance == Appearance.Button)
                ck.FlatAppearance.CheckedBackColor = checkedBack;
            else if (b is RadioButton rd && rd.Appearance == Appearance.Button)
                rd.FlatAppearance.CheckedBackColor = checkedBack;

            // Border colour rules: the default is the hover border colour, and theme:border=always
            // in the light theme switches to Disabled_Fore. theme:border=palette switches back to
            // the hover border colour, so palette wins when both are present.
            var border = p.All_BtnHoverBorder;
            if (borderAlways && !isDark) border = p.Disabled_Fore;
            if (borderPalette) border = p.All_BtnHoverBorder;
            b.FlatAppearance.BorderColor = border;

            // Border size rules: always or palette gives 1 in both themes, darkonly gives 1 only
            // in dark, and anything else gives 0, which leaves hover-only borders to the mouse
            // handlers.
            int borderSize = 0;
            if (borderAlways || borderPalette)
                borderSize = 1;
            else if (borderDarkOnly)
                borderSize = isDark ? 1 : 0;
            b.FlatAppearance.BorderSize = borderSize;

            // The region is rebuilt only when radius or size changed. For example, a resize from
            // 80x28 to 90x28 rebuilds it, while an EnabledChanged at the same size reuses the
            // existing Region.
            if (round > 0)
            {
                int w = b.Width;
                int h = b.Height;
                if (state.LastRound != round || state.LastW != w || state.LastH != h)
                {
                    state.LastRound = round;
                    state.LastW = w;
                    state.LastH = h;
                    ApplyRoundedRegion(b, round);
                }
            }
            else if (state.LastRound != 0)
            {
                // Radius has dropped to 0 since the last pass: the cached size is cleared and the
                // old clip Region is removed and disposed, so the button is square again.
                state.LastRound = 0;
                state.LastW = 0;
                state.LastH = 0;
                var oldRegion = b.Region;
                b.Region = null;
                oldRegion?.Dispose();
            }
        }
    }

    // ContentAlignment → TextFormatFlags (한 줄, 말줄임, & 접두 없음)
    private static TextFormatFlags ToTextFlags(ContentAlignment align)
    {
        // No-prefix keeps '&' as a literal character instead of an access-key underline, and
        // single-line with end ellipsis keeps long text on one clipped line.
        var baseFlags = TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis;
        switch (align)
        {
            case ContentAlignment.TopLeft:
                return baseFlags | TextFormatFlags.Left | TextFormatFlags.Top;
            case ContentAlignment.TopCenter:
                return baseFlags | TextFormatFlags.HorizontalCenter | TextFormatFlags.Top;
            case ContentAlignment.TopRight:
                return baseFlags | TextFormatFlags.Right | TextFormatFlags.Top;
            case ContentAlignment.MiddleLeft:
                return baseFlags | TextFormatFlags.Left | TextFormatFlags.VerticalCenter;
            case ContentAlignment.MiddleCenter:
                return baseFlags | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            case ContentAlignment.MiddleRight:
                return baseFlags | TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
            case ContentAlignment.BottomLeft:
                return baseFlags | TextFormatFlags.Left | TextFormatFlags.Bottom;
            case ContentAlignment.BottomCenter:
                return baseFlags | TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom;
            case ContentAlignment.BottomRight:
                return baseFlags | TextFormatFlags.Right | TextFormatFlags.Bottom;
            // Any other value falls back to centring in both directions.
            default:
                return baseFlags | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
        }
    }

    // Tag 의 "theme:round=N" 을 읽는다. 없거나 잘못되면 0, 최대 24.
    private static int GetRoundRadius(Control c)
    {
        // A non-string or null Tag reads as empty, so the radius is 0; unlike HasToken, this does
        // not fall back to the cached Tag.
        string tag = c.Tag as string ?? "";
        const string key = "theme:round=";

        // Only the first occurrence is used, and the key matches without regard to case.
        int start = tag.IndexOf(key, StringComparison.OrdinalIgnoreCase);
        if (start < 0) return 0;
        start += key.Length;

        int end = start;
        // Only the digit run right after '=' is taken. For example, "theme:round=8;border=always"
        // gives "8".
        while (end < tag.Length && char.IsDigit(tag[end]))
            end++;
        // No digits after the key, as in "theme:round=x", returns 0.
        if (end == start) return 0;

        // A digit run too long for an int fails TryParse and gives 0 instead of throwing.
        if (!int.TryParse(tag.Substring(start, end - start), out int radius)) return 0;
        if (radius <= 0) return 0;
        // Values above 24 are capped. For example, round=40 becomes 24.
        if (radius > 24) radius = 24;
        return radius;
    }

    private static void ApplyRoundedRegion(Control c, int radius)
    {
        int w = c.Width;
        int h = c.Height;
        // Controls of 2px or less keep whatever Region they already had.
        if (w <= 2 || h <= 2) return;

        // The arc diameter is twice the radius, clamped to width and height. For example, a 100x30
        // button with radius 24 gets d=48, clamped to 30, which gives fully rounded ends.
        int d = radius * 2;
        if (d > w) d = w;
        if (d > h) d = h;

        using (var path = new GraphicsPath())
        {
            // Corners are added clockwise from top-left: 180° for top-left, 270° for top-right, 0°
            // for bottom-right and 90° for bottom-left. Each arc is 90° and the figure is closed
            // into one shape.
            path.AddArc(0, 0, d, d, 180f, 90f);
            path.AddArc(w - d, 0, d, d, 270f, 90f);
            path.AddArc(w - d, h - d, d, d, 0f, 90f);
            path.AddArc(0, h - d, d, d, 90f, 90f);
            path.CloseFigure();

            // Swapping in the new Region before disposing the old one means the control never
            // holds a disposed Region.
            var oldRegion = c.Region;
            c.Region = new Region(path);
            oldRegion?.Dispose();
        }
    }

    // 패널 테두리를 팔레트 색으로 직접 그린다.
    private static void WirePanelBorder(Panel pnl, IUiThemeService theme)
    {
        if (pnl == null) return;

        var state = _wired.GetOrCreateValue(pnl);
        bool alreadyWired = state.PanelBorder;

        // The native border is turned off on every call so that only the painted border is shown.
        pnl.BorderStyle = BorderStyle.None;
        // Tokens are not captured here; the Paint handler reads them on each paint, so Tag changes
        // take effect at the next repaint.
        if (alreadyWired) return;

        pnl.Paint += (_, e) =>
        {
            if (pnl.IsDisposed) return;

            var p = theme.Palette;
            bool isDark = theme.Current == UiTheme.Dark;
            // Uses the same colour rules as ApplyStyle: always in the light theme uses
            // Disabled_Fore, and palette uses the hover border colour.
            bool borderAlways = HasToken(pnl, "theme:border=always");
            bool borderPalette = HasToken(pnl, "theme:border=palette");
            // In the light theme a darkonly panel draws no border at all.
            if (HasToken(pnl, "theme:border=darkonly") && !isDark) return;

            var border = p.All_BtnHoverBorder;
            if (borderAlways && !isDark) border = p.Disabled_Fore;
            if (borderPalette) border = p.All_BtnHoverBorder;

            using (var pen = new Pen(border, 1f))
                e.Graphics.DrawRectangle(pen, 0, 0, pnl.Width - 1, pnl.Height - 1);
        };
        // Without this, resizing would repaint only the newly exposed strip and leave the old
        // border lines inside the panel.
        pnl.SizeChanged += (_, __) => { if (!pnl.IsDisposed) pnl.Invalidate(); };

        state.PanelBorder = true;
    }

    // 상태 표시 버튼(theme:indicator): 작업영역 배경 + 1px 테두리 + 가운데 정렬 텍스트.
    private static void WireIndicatorButton(Button b, IUiThemeService theme)
    {
        // No null check is needed, because the only caller, WireButtonBase, has already returned
        // on a null button.
        var state = _wired.GetOrCreateValue(b);
        bool alreadyWired = state.Indicator;

        b.FlatStyle = FlatStyle.Flat;
        b.UseVisualStyleBackColor = false;
        // Run on every call, before the wired check, so a theme switch recolours an indicator
        // already wired.
        ApplyIndicator();

        // The paint handler captures b and theme from the first call only.
        if (alreadyWired) return;

        b.Paint += (_, e) =>
        {
            var p = theme.Palette;
            bool isDark = theme.Current == UiTheme.Dark;
            bool borderAlways = HasToken(b, "theme:border=always");
            bool borderPalette = HasToken(b, "theme:border=palette");

            var border = p.All_BtnHoverBorder;
            if (borderAlways && !isDark) border = p.Disabled_Fore;
            if (borderPalette) border = p.All_BtnHoverBorder;

            // Paints over the whole button with the workspace colour, a 1px border and centred
            // text, so hover and pressed colours never show and the button reads as a display.
            var rect = new Rectangle(0, 0, b.Width, b.Height);
            using (var brush = new SolidBrush(p.ChildWorkspace))
                e.Graphics.FillRectangle(brush, rect);
            // The rectangle is shrunk by one pixel so the right and bottom border lines fall
            // inside the client area.
            using (var pen = new Pen(border, 1f))
                e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, b.Width - 1, b.Height - 1));

            TextRenderer.DrawText(
                e.Graphics,
                b.Text ?? "",
                b.Font,
                rect,
                p.All_Fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        };
        state.Indicator = true;

        void ApplyIndicator()
        {
            if (b.IsDisposed) return;

            var p = theme.Palette;
            bool isDark = theme.Current == UiTheme.Dark;
            bool borderAlways = HasToken(b, "theme:border=always");
            bool borderPalette = HasToken(b, "theme:border=palette");

            var border = p.All_BtnHoverBorder;
            if (borderAlways && !isDark) border = p.Disabled_Fore;
            if (borderPalette) border = p.All_BtnHoverBorder;

            // These FlatAppearance and colour values match what the Paint handler draws, so the
            // button looks the same even before its first custom paint.
            b.FlatAppearance.BorderSize = 1;
            b.FlatAppearance.BorderColor = border;
            b.BackColor = p.ChildWorkspace;
            b.ForeColor = p.All_Fore;
        }
    }

    // Tag 에 토큰이 있는지 확인한다. Tag 가 문자열이 아니면 마지막으로 캐시한 Tag 를 본다.
    private static bool HasToken(Control c, string token)
    {
        if (c == null) return false;

        // Checking a token creates a state entry for any control it is asked about, including
        // controls that are never wired.
        var state = _wired.GetOrCreateValue(c);
        if (c.Tag is string tag)
        {
            // Matching is a case-insensitive substring search. For example, "THEME:INDICATOR"
            // matches theme:indicator, and a token also matches inside a longer word that contains
            // it.
            state.CachedTag = tag;
            return tag.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        // Once a string Tag has been seen, setting Tag to null or a non-string still answers from
        // the old string.
        return (state.CachedTag ?? "").IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    // 알람 배지: 알람 > 오프라인 > 정상 순으로 색을 고른다.
    public static void ApplyAlarmBadge(Label label, UiThemePalette p, bool hasAlarm, bool isOnline)
    {
        if (label == null) return;

        // Alarm wins over online state: an alarming offline device still shows the active alarm
        // colours.
        if (hasAlarm)
        {
            label.BackColor = p.AlarmBadge_ActiveBack;
            label.ForeColor = p.AlarmBadge_ActiveFore;
            return;
        }
        if (!isOnline)
        {
            label.BackColor = p.AlarmBadge_OfflineBack;
            label.ForeColor = p.AlarmBadge_OfflineFore;
            return;
        }
        label.BackColor = p.AlarmBadge_NormalBack;
        label.ForeColor = p.AlarmBadge_NormalFore;
    }

    // 알람 발생 번호 라벨: 알람/경고 시 배지 색, 그 외에는 부모 배경 위 일반 글자색.
    public static void ApplyAlarmOccurrenceNo(Label label, UiThemePalette p, bool hasAlarm, bool hasWarning, bool isOnline)
    {
        if (label == null) return;

        // A label without a parent falls back to the workspace colour; the parent background is
        // read before any branch but used only in the normal case.
        var parentBack = label.Parent?.BackColor ?? p.ChildWorkspace;
        if (hasAlarm)
        {
            label.BackColor = p.AlarmBadge_ActiveBack;
            label.ForeColor = p.AlarmBadge_ActiveFore;
            return;
        }
        // Warning is checked only when there is no alarm, so a label with both shows alarm
        // colours.
        if (hasWarning)
        {
            label.BackColor = p.WarningBadge_ActiveBack;
            label.ForeColor = p.WarningBadge_ActiveFore;
            return;
        }
        // Normal state blends into the parent, with online state affecting only the text colour.
        label.BackColor = parentBack;
        label.ForeColor = isOnline ? p.All_Fore : p.Disabled_Fore;
    }

    // 알람 발생 텍스트 라벨: 배경은 부모 배경, 글자색만 알람/경고 색으로 바꾼다.
    public static void ApplyAlarmOccurrenceText(Label label, UiThemePalette p, bool hasAlarm, bool hasWarning, bool isOnline)
    {
        if (label == null) return;

        // The background follows the parent in every case, so only the text signals the state.
        label.BackColor = label.Parent?.BackColor ?? p.ChildWorkspace;
        if (hasAlarm)
        {
            // Badge background colours are used as the text colour here, so this text matches the
            // colour of the badge beside it.
            label.ForeColor = p.AlarmBadge_ActiveBack;
            return;
        }
        if (hasWarning)
        {
            label.ForeColor = p.WarningBadge_ActiveBack;
            return;
        }
        label.ForeColor = isOnline ? p.All_Fore : p.Disabled_Fore;
    }

    public static void ApplyGridTheme(DataGridView dgv, IUiThemeService theme, bool isDark)
    {
        if (dgv == null) return;

        var p = theme.Palette;
        // The dark flag comes from the caller, not theme.Current, so the grid can be styled dark
        // or light on its own.
        var back = isDark ? p.Grid_DarkBack : p.Grid_LightBack;
        var line = isDark ? p.Grid_DarkLine : p.All_BtnHoverBorder;
        var headerBack = p.CommandBar_Back;
        // Selection colours are fixed and do not come from the palette, so a selected cell looks
        // the same in both themes.
        var selBack = Color.FromArgb(0, 108, 190);
        var selFore = Color.White;

        // Without this, column and row headers keep the system visual style and ignore the header
        // colours set below.
        dgv.EnableHeadersVisualStyles = false;
        dgv.SelectionMode = DataGridViewSelectionMode.CellSelect;
        dgv.MultiSelect = false;
        dgv.BorderStyle = BorderStyle.FixedSingle;
        // Only horizontal lines are drawn between rows, using GridColor.
        dgv.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
        dgv.BackgroundColor = back;
        dgv.GridColor = line;

        dgv.DefaultCellStyle.BackColor = back;
        dgv.DefaultCellStyle.ForeColor = p.All_Fore;
        dgv.DefaultCellStyle.SelectionBackColor = selBack;
        dgv.DefaultCellStyle.SelectionForeColor = selFore;

        // Normal and alternating rows get the same colours, so no striping is shown.
        dgv.RowsDefaultCellStyle.BackColor = back;
        dgv.RowsDefaultCellStyle.ForeColor = p.All_Fore;
        dgv.RowsDefaultCellStyle.SelectionBackColor = selBack;
        dgv.RowsDefaultCellStyle.SelectionForeColor = selFore;

        // Set at every inherited style level so that whichever level a cell resolves from, it gets
        // the same theme colours.
        dgv.AlternatingRowsDefaultCellStyle.BackColor = back;
        dgv.AlternatingRowsDefaultCellStyle.ForeColor = p.All_Fore;
        dgv.AlternatingRowsDefaultCellStyle.SelectionBackColor = selBack;
        dgv.AlternatingRowsDefaultCellStyle.SelectionForeColor = selFore;

        dgv.ColumnHeadersDefaultCellStyle.BackColor = headerBack;
        dgv.ColumnHeadersDefaultCellStyle.ForeColor = p.All_Fore;
        dgv.ColumnHeadersDefaultCellStyle.SelectionBackColor = headerBack;
        dgv.ColumnHeadersDefaultCellStyle.SelectionForeColor = p.All_Fore;

        dgv.RowHeadersDefaultCellStyle.BackColor = headerBack;
        dgv.RowHeadersDefaultCellStyle.ForeColor = p.All_Fore;
        dgv.RowHeadersDefaultCellStyle.SelectionBackColor = headerBack;
        dgv.RowHeadersDefaultCellStyle.SelectionForeColor = p.All_Fore;

        // Existing columns get explicit styles; columns added later have no column style of their
        // own and take the grid-level defaults set above.
        foreach (DataGridViewColumn col in dgv.Columns)
        {
            col.DefaultCellStyle.BackColor = back;
            col.DefaultCellStyle.ForeColor = p.All_Fore;
            col.DefaultCellStyle.SelectionBackColor = selBack;
            col.DefaultCellStyle.SelectionForeColor = selFore;
        }

        // Forces an immediate repaint so cells already drawn pick up the new colours.
        dgv.Invalidate();
    }

    // ON/OFF 두 상태 버튼. 실제 사용 가능 여부에 따라 램프 색 또는 비활성 색을 입힌다.
    public static void ApplyBinaryStateButton(Button button, IUiThemeService theme, bool on)
    {
        if (button == null || theme == null) return;

        var p = theme.Palette;
        // Availability comes from DockChildBase.IsEffectivelyEnabled rather than button.Enabled
        // alone; when it reports false, the on/off lamp colour is replaced by the disabled colour.
        bool enabled = DockChildBase.IsEffectivelyEnabled(button);
        var back = enabled
            ? (on ? p.StatusLamp_OnBack : p.StatusLamp_OffBack)
            : p.CmdBtn_DisabledBack;
        var fore = enabled ? p.All_Fore : p.Disabled_Fore;

        // Colours are assigned only when they differ, because each assignment raises a change
        // event and a repaint even when the value is the same.
        if (button.BackColor != back) button.BackColor = back;
        if (button.ForeColor != fore) button.ForeColor = fore;
    }

    public static void ApplyStatusLamp(Label label, UiThemePalette p, bool on)
    {
        if (label == null) return;

        label.BackColor = on ? p.StatusLamp_OnBack : p.StatusLamp_OffBack;
        // Text is cleared every time, so the lamp shows state by colour alone.
        label.Text = "";
    }
}
