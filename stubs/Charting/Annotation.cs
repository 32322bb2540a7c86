// Stands in for Annotation and TextAnnotation of System.Windows.Forms.DataVisualization.Charting (Mono's copy
// is an empty shell). Written from the graph panes' calls: a text label anchored at a value pair of two axes,
// moved by offsets in percent of the chart, placed by AnchorAlignment and clipped to a chart area's plot.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public abstract class Annotation
    {
        public object? Tag { get; set; }
        public bool Visible { get; set; } = true;
        public Axis? AxisX { get; set; }
        public Axis? AxisY { get; set; }
        public double AnchorX { get; set; } = double.NaN;
        public double AnchorY { get; set; } = double.NaN;
        /// <summary>Offsets from the anchor in percent of the chart's width and height (negative Y is up).</summary>
        public double AnchorOffsetX { get; set; }
        public double AnchorOffsetY { get; set; }
        /// <summary>Which corner or edge of the annotation sits at the anchor.</summary>
        public ContentAlignment AnchorAlignment { get; set; } = ContentAlignment.BottomCenter;
        /// <summary>Alignment of the content inside the annotation.</summary>
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Empty;
        public Color LineColor { get; set; } = Color.Black;
        /// <summary>Name of the area whose plot clips the annotation; empty for none.</summary>
        public string ClipToChartArea { get; set; } = "";

        internal abstract void Paint(Graphics g, Chart chart);

        /// <summary>The anchor in pixels, offsets included; false when it cannot be placed.</summary>
        internal bool TryGetAnchor(Chart chart, out PointF p)
        {
            p = PointF.Empty;
            if (AxisX == null || AxisY == null || double.IsNaN(AnchorX) || double.IsNaN(AnchorY)) return false;
            var size = chart.ClientSize;
            p = new PointF(
                (float)(AxisX.ValueToPixelPosition(AnchorX) + AnchorOffsetX * size.Width / 100.0),
                (float)(AxisY.ValueToPixelPosition(AnchorY) + AnchorOffsetY * size.Height / 100.0));
            return !float.IsNaN(p.X) && !float.IsNaN(p.Y) && !float.IsInfinity(p.X) && !float.IsInfinity(p.Y);
        }

        /// <summary>The box of the given size placed against the anchor by AnchorAlignment.</summary>
        internal RectangleF PlaceAt(PointF anchor, SizeF size)
        {
            float x = anchor.X, y = anchor.Y;
            switch (AnchorAlignment)
            {
                case ContentAlignment.TopCenter: case ContentAlignment.MiddleCenter: case ContentAlignment.BottomCenter:
                    x -= size.Width / 2; break;
                case ContentAlignment.TopRight: case ContentAlignment.MiddleRight: case ContentAlignment.BottomRight:
                    x -= size.Width; break;
            }
            switch (AnchorAlignment)
            {
                case ContentAlignment.MiddleLeft: case ContentAlignment.MiddleCenter: case ContentAlignment.MiddleRight:
                    y -= size.Height / 2; break;
                case ContentAlignment.BottomLeft: case ContentAlignment.BottomCenter: case ContentAlignment.BottomRight:
                    y -= size.Height; break;
            }
            return new RectangleF(x, y, size.Width, size.Height);
        }
    }

    /// <summary>A text label; IsMultiline keeps its line breaks.</summary>
    public class TextAnnotation : Annotation
    {
        public string Text { get; set; } = "";
        public bool IsMultiline { get; set; }

        internal override void Paint(Graphics g, Chart chart)
        {
            if (!Visible || string.IsNullOrEmpty(Text) || !TryGetAnchor(chart, out var anchor)) return;
            var text = IsMultiline ? Text : Text.Replace("\r", "").Replace('\n', ' ');
            var font = chart.Font;
            var size = g.MeasureString(text, font);
            var box = PlaceAt(anchor, size);

            var state = g.Save();
            try
            {
                var clip = chart.ChartAreas.IndexOf(ClipToChartArea) >= 0 ? chart.ChartAreas[ClipToChartArea].PlotRectangle : RectangleF.Empty;
                if (!clip.IsEmpty) g.SetClip(clip);
                if (!BackColor.IsEmpty && BackColor.A > 0)
                    using (var bk = new SolidBrush(BackColor)) g.FillRectangle(bk, box);
                if (LineColor.A > 0)
                    using (var pen = new Pen(LineColor)) g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
                using var br = new SolidBrush(ForeColor);
                using var sf = new StringFormat
                {
                    Alignment = Horizontal(Alignment),
                    LineAlignment = Vertical(Alignment)
                };
                g.DrawString(text, font, br, box, sf);
            }
            finally
            {
                g.Restore(state);
            }
        }

        static StringAlignment Horizontal(ContentAlignment a) => a switch
        {
            ContentAlignment.TopLeft or ContentAlignment.MiddleLeft or ContentAlignment.BottomLeft => StringAlignment.Near,
            ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight => StringAlignment.Far,
            _ => StringAlignment.Center
        };

        static StringAlignment Vertical(ContentAlignment a) => a switch
        {
            ContentAlignment.TopLeft or ContentAlignment.TopCenter or ContentAlignment.TopRight => StringAlignment.Near,
            ContentAlignment.BottomLeft or ContentAlignment.BottomCenter or ContentAlignment.BottomRight => StringAlignment.Far,
            _ => StringAlignment.Center
        };
    }
}
