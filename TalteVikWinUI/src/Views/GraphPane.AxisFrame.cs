/*
 * The frame and axis helpers of the timeline painter (Chart_PostPaint). The plot frame is the
 * inner plot of the "X" area in pixels; DrawFrameLeft fills the small paint structs from the
 * painter's Graphics, pens, brush and vertical band and hands them to DrawYAxis, which draws one
 * unit's axis line, ticks, tick labels and title. ApplyDefaultYRange gives a unit area its Y range
 * from live data when no user range is set.
 */
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;

namespace TalteVik.WinUI.Views;

public sealed partial class GraphPane
{
    /// <summary>
    /// Live data range with 15% padding on each side and ten intervals, the same as
    /// ApplyPaddedAxisRange; for example 0..10 becomes -1.5..11.5.
    /// </summary>
    private static void ApplyDefaultYRange(Axis axisY, (double Min, double Max) range)
        => ApplyPaddedAxisRange(axisY, (range.Min, range.Max));

    /// <summary>
    /// Pixel rectangle of the "X" area's inner plot: the area's Position is percent of the chart's
    /// client size and the InnerPlotPosition percent of the area. The frame lines lie on its edges.
    /// </summary>
    private RectangleF GetXAxisOuterPixelRectangle(ChartArea xArea)
    {
        float w = _chart.ClientSize.Width;
        float h = _chart.ClientSize.Height;
        var pos = xArea.Position;
        var inner = xArea.InnerPlotPosition;

        float ax = w * pos.X / 100f;
        float ay = h * pos.Y / 100f;
        float aw = w * pos.Width / 100f;
        float ah = h * pos.Height / 100f;

        return new RectangleF(
            ax + aw * inner.X / 100f,
            ay + ah * inner.Y / 100f,
            aw * inner.Width / 100f,
            ah * inner.Height / 100f);
    }

    /// <summary>
    /// Non-finite coordinates are skipped and drawing errors swallowed, so one bad line does not
    /// stop the rest of the frame from painting.
    /// </summary>
    private static void DrawLine(Pen pen, float x1, float y1, float x2, float y2, Graphics g)
    {
        if (float.IsNaN(x1) || float.IsNaN(y1) || float.IsNaN(x2) || float.IsNaN(y2)) return;
        if (float.IsInfinity(x1) || float.IsInfinity(y1) || float.IsInfinity(x2) || float.IsInfinity(y2)) return;

        try { g.DrawLine(pen, x1, y1, x2, y2); }
        catch { }
    }

    /// <summary>
    /// Draws the Y axis of one unit at x, between the frame's top and base lines. rightSide puts
    /// the tick labels and the title on the right of the line (units 1, 2 and, in the one-sided
    /// layout, 3); otherwise they sit on its left. Tick length and font height match the timeline
    /// painter's.
    /// </summary>
    private void DrawFrameLeft(int unit, float x, bool rightSide, Graphics g, Pen penAxis, Pen penAxisThick, Brush brText, float axisTopY, float axisBaseY)
    {
        var brush = (SolidBrush)brText;

        var a = new AxisPaintContext
        {
            g = g,
            textColor = brush.Color,
            ownUnitCount = GetUnitCountForLayout(),
            tickLen = 4f,
            fontH = _chart.Font.GetHeight(g),
        };
        var b = new AxisPenSet { penAxis = penAxis };
        var c = new ThickPenSet { penAxisThick = penAxisThick };
        var d = new TextBrushSet { brText = brush };
        var e = new PlotBandY { yTop = axisTopY, yBase = axisBaseY };

        DrawYAxis(unit, x, rightSide, ref a, ref b, ref c, ref d, ref e);
    }
}
