// Stands in for the element collections of System.Windows.Forms.DataVisualization.Charting (Mono's copy is an
// empty shell), plus Legend, Title, BorderSkin and the paint event arguments the graph panes use. Written from
// their calls: areas and series are found by name; adding an element ties it to its chart.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>Base for collections whose items belong to one chart.</summary>
    public abstract class ChartElementCollection<T> : Collection<T>
    {
        internal Chart? Chart { get; set; }
        private protected virtual void Attach(T item, Chart? chart) { }

        protected override void InsertItem(int index, T item)
        {
            Attach(item, Chart);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            Attach(this[index], null);
            Attach(item, Chart);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Attach(this[index], null);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) Attach(item, null);
            base.ClearItems();
        }
    }

    public class ChartAreaCollection : ChartElementCollection<ChartArea>
    {
        private protected override void Attach(ChartArea item, Chart? chart) => item.Chart = chart;

        /// <summary>Index of the area with this name (ordinal), or -1.</summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
                if (string.Equals(this[i].Name, name, StringComparison.Ordinal)) return i;
            return -1;
        }

        public ChartArea this[string name]
        {
            get
            {
                var i = IndexOf(name);
                if (i < 0) throw new ArgumentException("No chart area named '" + name + "'.", nameof(name));
                return this[i];
            }
        }
    }

    public class SeriesCollection : ChartElementCollection<Series>
    {
        private protected override void Attach(Series item, Chart? chart) => item.Chart = chart;

        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
                if (string.Equals(this[i].Name, name, StringComparison.Ordinal)) return i;
            return -1;
        }
    }

    public class AnnotationCollection : ChartElementCollection<Annotation> { }

    /// <summary>A legend; the panes only clear them, so none is drawn.</summary>
    public class Legend
    {
        public string Name { get; set; } = "";
    }

    public class LegendCollection : ChartElementCollection<Legend> { }

    /// <summary>A chart title; the panes only clear them, so none is drawn.</summary>
    public class Title
    {
        public string Text { get; set; } = "";
    }

    public class TitleCollection : ChartElementCollection<Title> { }

    /// <summary>Decorative frame around the chart; only "none" is supported.</summary>
    public class BorderSkin
    {
        public BorderSkinStyle SkinStyle { get; set; } = BorderSkinStyle.None;
    }

    /// <summary>The drawing surface handed to paint handlers.</summary>
    public class ChartGraphics
    {
        internal ChartGraphics(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
    }

    /// <summary>Arguments of Chart.PostPaint: the element just drawn (a ChartArea, or the Chart last) and the surface.</summary>
    public class ChartPaintEventArgs : EventArgs
    {
        internal ChartPaintEventArgs(object chartElement, ChartGraphics chartGraphics)
        {
            ChartElement = chartElement;
            ChartGraphics = chartGraphics;
        }

        public object ChartElement { get; }
        public ChartGraphics ChartGraphics { get; }
    }
}
