/*
 * Stand-in for WeifenLuo.WinFormsUI.Docking.VS2015BlueTheme from the DockPanelSuite.ThemeVS2015
 * package, which is not served here. DockPanelSuite 3.1.1 refuses to show content until a theme
 * whose 13 extender factories are all set is applied. The factories without visible parts are
 * taken over from the library's own default theme (new DockPanel().Theme.Extender); the document
 * tab strip and the tool-window caption are drawn here, in the colours of the content they show.
 * Under Mono the auto-hide strip stays 0x0: Mono ignores Control.Region, so a strip covering the
 * whole panel would hide the docked panes behind it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class VS2015BlueTheme : ThemeBase
    {
        /// <summary>Accent line under the selected tab and behind an active caption.</summary>
        internal static readonly Color Accent = Color.FromArgb(0, 122, 204);

        public VS2015BlueTheme()
        {
            using (var probe = new DockPanel())
            {
                var stock = probe.Theme.Extender;
                Extender.DockPaneFactory = stock.DockPaneFactory;
                Extender.FloatWindowFactory = stock.FloatWindowFactory;
                Extender.DockWindowFactory = stock.DockWindowFactory;
                Extender.DockPaneSplitterControlFactory = stock.DockPaneSplitterControlFactory;
                Extender.WindowSplitterControlFactory = stock.WindowSplitterControlFactory;
                Extender.AutoHideWindowFactory = stock.AutoHideWindowFactory;
                Extender.PaneIndicatorFactory = stock.PaneIndicatorFactory;
                Extender.PanelIndicatorFactory = stock.PanelIndicatorFactory;
                Extender.DockOutlineFactory = stock.DockOutlineFactory;
                Extender.DockIndicatorFactory = stock.DockIndicatorFactory;
            }
            Extender.DockPaneStripFactory = new TabStripFactory();
            Extender.DockPaneCaptionFactory = new CaptionFactory();
            Extender.AutoHideStripFactory = new AutoHideStripFactory();
        }

        private sealed class TabStripFactory : DockPanelExtender.IDockPaneStripFactory
        {
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) => new TabStrip(pane);
        }

        private sealed class CaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
        {
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) => new Caption(pane);
        }

        private sealed class AutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
        {
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) => new EmptyAutoHideStrip(panel);
        }

        /// <summary>One row of tabs left to right; a tool-window pane with a single content shows none.</summary>
        private sealed class TabStrip : DockPaneStripBase
        {
            private const int TabHeight = 24;
            private const int TabPadding = 10;
            private const int MaxTabWidth = 220;

            public TabStrip(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint
                    | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }

            protected override int MeasureHeight()
                => Appearance == DockPane.AppearanceStyle.ToolWindow && Tabs.Count <= 1 ? 0 : TabHeight;

            /// <summary>
            /// This only repaints and never scrolls, so tabs past the right edge stay out of sight;
            /// the library's VS2015 strip scrolls to the tab and offers a list of the hidden
            /// documents.
            /// </summary>
            protected override void EnsureTabVisible(IDockContent content) => Invalidate();

            protected override void OnRefreshChanges() => Invalidate();

            private List<Rectangle> TabRectangles()
            {
                var list = new List<Rectangle>(Tabs.Count);
                int x = 2;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    var text = Tabs[i].Content.DockHandler.TabText ?? "";
                    int w = System.Math.Min(MaxTabWidth, TextRenderer.MeasureText(text, Font).Width + 2 * TabPadding);
                    list.Add(new Rectangle(x, 0, w, Height));
                    x += w + 1;
                }
                return list;
            }

            protected override int HitTest(Point point)
            {
                var rects = TabRectangles();
                for (int i = 0; i < rects.Count; i++)
                    if (rects[i].Contains(point)) return i;
                return -1;
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                int i = Tabs.IndexOf(tab);
                var rects = TabRectangles();
                return i >= 0 && i < rects.Count ? rects[i] : Rectangle.Empty;
            }

            public override GraphicsPath GetOutline(int index)
            {
                var path = new GraphicsPath();
                var rects = TabRectangles();
                if (index >= 0 && index < rects.Count)
                    path.AddRectangle(RectangleToScreen(rects[index]));
                path.AddRectangle(DockPane.RectangleToScreen(DockPane.ClientRectangle));
                return path;
            }

            /// <summary>
            /// Each tab gets only a fill and its text, with no close button as in the library's
            /// VS2015 strip, so a document cannot be closed from its tab here.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                var back = DockPane.DockPanel?.DockBackColor ?? SystemColors.Control;
                e.Graphics.Clear(back);
                var rects = TabRectangles();
                for (int i = 0; i < rects.Count; i++)
                {
                    var content = Tabs[i].Content;
                    var form = content.DockHandler.Form;
                    bool selected = ReferenceEquals(content, DockPane.ActiveContent);
                    var r = rects[i];
                    if (selected)
                    {
                        using (var b = new SolidBrush(form.BackColor)) e.Graphics.FillRectangle(b, r);
                        using (var b = new SolidBrush(Accent)) e.Graphics.FillRectangle(b, r.X, r.Bottom - 2, r.Width, 2);
                    }
                    TextRenderer.DrawText(e.Graphics, content.DockHandler.TabText ?? "", Font, r, form.ForeColor,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
                }
            }
        }

        /// <summary>Caption of a docked tool-window pane: the pane's caption text on a strip.</summary>
        private sealed class Caption : DockPaneCaptionBase
        {
            public Caption(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint
                    | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }

            protected override int MeasureHeight() => 22;

            protected override void OnRefreshChanges() => Invalidate();

            /// <summary>
            /// Only the caption text is drawn; the library's VS2015 caption also carries close,
            /// auto-hide and options buttons, and none of these exist here, so a tool window cannot
            /// be closed or pinned from its caption.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                var form = DockPane.ActiveContent?.DockHandler.Form;
                var back = DockPane.IsActivated ? Accent : (DockPane.DockPanel?.DockBackColor ?? SystemColors.Control);
                var fore = DockPane.IsActivated ? Color.White : (form?.ForeColor ?? SystemColors.ControlText);
                e.Graphics.Clear(back);
                var r = new Rectangle(6, 0, System.Math.Max(0, Width - 12), Height);
                TextRenderer.DrawText(e.Graphics, DockPane.CaptionText ?? "", Font, r, fore,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
        }

        /// <summary>Auto-hide is not offered: the strip measures nothing and keeps a 0x0 size.</summary>
        private sealed class EmptyAutoHideStrip : AutoHideStripBase
        {
            public EmptyAutoHideStrip(DockPanel panel) : base(panel) { }

            protected override int MeasureHeight() => 0;

            protected override Rectangle GetTabBounds(Tab tab) => Rectangle.Empty;

            protected override IDockContent HitTest(Point point) => null;

            protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
                => base.SetBoundsCore(x, y, 0, 0, specified);
        }
    }
}
