// Stands in for Series, DataPoint and DataPointCollection of System.Windows.Forms.DataVisualization.Charting
// (Mono's copy is an empty shell). Written from the graph panes' calls: a series keeps its points, names the
// chart area it is drawn in, and is drawn as a line in its colour and border width.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>One point: an X value and its Y values (the first is drawn).</summary>
    public class DataPoint
    {
        public DataPoint() { }

        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; } = { 0.0 };
        /// <summary>An empty point is not drawn and breaks the line.</summary>
        public bool IsEmpty { get; set; }
    }

    /// <summary>The points of a series, in the order added.</summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        int _suspend;

        /// <summary>Adds a point and returns its index.</summary>
        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
            return Count - 1;
        }

        /// <summary>
        /// Marks a batch of changes. The chart repaints only when invalidated, so this keeps just the nesting
        /// count; ResumeUpdates closing the outermost batch invalidates the owning chart.
        /// </summary>
        public void SuspendUpdates() => _suspend++;

        public void ResumeUpdates()
        {
            if (_suspend > 0 && --_suspend == 0 && Owner is { IsDisposed: false, InvokeRequired: false } chart)
                chart.Invalidate();
        }

        internal Chart? Owner { get; set; }
    }

    /// <summary>A data series drawn in the chart area named by ChartArea.</summary>
    public class Series
    {
        public Series() : this("") { }
        public Series(string name) { Name = name; }

        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Line;
        public int BorderWidth { get; set; } = 1;
        public Color Color { get; set; } = Color.Empty;
        /// <summary>Name of the area; empty means the first area.</summary>
        public string ChartArea { get; set; } = "";
        public bool IsVisibleInLegend { get; set; } = true;
        public AxisType YAxisType { get; set; } = AxisType.Primary;
        public DataPointCollection Points { get; } = new DataPointCollection();

        internal Chart? Chart
        {
            get => Points.Owner;
            set => Points.Owner = value;
        }
    }
}
