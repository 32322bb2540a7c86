// Stands in for the enumerations of System.Windows.Forms.DataVisualization.Charting (Mono's copy of that
// assembly is an empty shell). Only the values the graph panes name, plus the default each one needs.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>How a series is drawn; the panes draw only lines.</summary>
    public enum SeriesChartType { Line }

    /// <summary>Whether an axis is drawn. A disabled axis still scales and converts values.</summary>
    public enum AxisEnabled { True, False }

    /// <summary>Primary or secondary value axis of a series.</summary>
    public enum AxisType { Primary, Secondary }

    /// <summary>Label fitting; labels are never fitted here.</summary>
    public enum LabelAutoFitStyles { None }

    /// <summary>Tick marks point out of the plot (default) or into it.</summary>
    public enum TickMarkStyle { OutsideArea, InsideArea }

    /// <summary>Image format for Chart.SaveImage.</summary>
    public enum ChartImageFormat { Png }

    /// <summary>Line dash style; NotSet draws no line.</summary>
    public enum ChartDashStyle { NotSet, Solid, Dot }

    /// <summary>Smoothing of lines and text.</summary>
    public enum AntiAliasingStyles { None, All }

    /// <summary>Text rendering quality.</summary>
    public enum TextAntiAliasingQuality { Normal }

    /// <summary>Frame drawn around the chart; only None (no frame).</summary>
    public enum BorderSkinStyle { None }

    /// <summary>Text direction of a strip line label.</summary>
    public enum TextOrientation { Horizontal }

    /// <summary>Direction along which an area's plot follows the area it aligns with.</summary>
    public enum AreaAlignmentOrientations { None, Vertical }

    /// <summary>What an area takes from the area it aligns with.</summary>
    public enum AreaAlignmentStyles { None, PlotPosition }
}
