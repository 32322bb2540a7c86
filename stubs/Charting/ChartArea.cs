// Stands in for ChartArea and ElementPosition of System.Windows.Forms.DataVisualization.Charting (Mono's copy
// is an empty shell). Written from the graph panes' calls: an area has a position in percent of the chart,
// an inner plot in percent of the area, four axes, and may align its plot with another area.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>A rectangle in percent (0..100) of its parent. Auto lets the chart place it.</summary>
    public class ElementPosition
    {
        public ElementPosition() { }

        /// <summary>An explicit position; Auto is off.</summary>
        public ElementPosition(float x, float y, float width, float height)
        {
            X = x; Y = y; Width = width; Height = height; Auto = false;
        }

        public bool Auto { get; set; } = true;
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        /// <summary>This rectangle inside a parent rectangle given in pixels.</summary>
        internal RectangleF Within(RectangleF parent) => new RectangleF(
            parent.X + parent.Width * X / 100f, parent.Y + parent.Height * Y / 100f,
            parent.Width * Width / 100f, parent.Height * Height / 100f);

        /// <summary>Stores a computed auto placement so reads give what is drawn.</summary>
        internal void SetFrom(RectangleF rect, RectangleF parent)
        {
            X = parent.Width > 0 ? (rect.X - parent.X) * 100f / parent.Width : 0;
            Y = parent.Height > 0 ? (rect.Y - parent.Y) * 100f / parent.Height : 0;
            Width = parent.Width > 0 ? rect.Width * 100f / parent.Width : 0;
            Height = parent.Height > 0 ? rect.Height * 100f / parent.Height : 0;
        }
    }

    /// <summary>A plotting area: series name it through Series.ChartArea.</summary>
    public class ChartArea
    {
        public ChartArea() : this("") { }

        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis(this, horizontal: true, secondary: false);
            AxisY = new Axis(this, horizontal: false, secondary: false);
            AxisX2 = new Axis(this, horizontal: true, secondary: true) { Enabled = AxisEnabled.False };
            AxisY2 = new Axis(this, horizontal: false, secondary: true) { Enabled = AxisEnabled.False };
        }

        public string Name { get; set; }
        internal Chart? Chart { get; set; }

        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public Axis AxisX2 { get; }
        public Axis AxisY2 { get; }

        public ElementPosition Position { get; set; } = new ElementPosition();
        public ElementPosition InnerPlotPosition { get; set; } = new ElementPosition();

        /// <summary>Plot fill; Empty or Transparent leaves the chart background.</summary>
        public Color BackColor { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Black;
        public int BorderWidth { get; set; } = 1;

        /// <summary>Name of the area whose plot this one follows; empty for none.</summary>
        public string AlignWithChartArea { get; set; } = "";
        public AreaAlignmentOrientations AlignmentOrientation { get; set; } = AreaAlignmentOrientations.Vertical;
        public AreaAlignmentStyles AlignmentStyle { get; set; } = AreaAlignmentStyles.PlotPosition;

        internal Axis[] Axes => new[] { AxisX, AxisY, AxisX2, AxisY2 };

        /// <summary>Plot rectangle in pixels for the chart's current size.</summary>
        internal RectangleF PlotRectangle => Chart?.GetPlotRectangle(this) ?? RectangleF.Empty;
    }
}
