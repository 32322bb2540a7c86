// Stands in for Axis, Grid, TickMark, LabelStyle and StripLine of System.Windows.Forms.DataVisualization.Charting
// (Mono's copy is an empty shell). Written from the graph panes' calls: an axis has a range (set, or taken from
// its series when Minimum/Maximum are NaN), an interval, a crossing, converts values and pixels both ways, and
// draws its grid, strip lines, line, tick marks and labels with GDI+.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>Grid lines across the plot, every Interval from Minimum + IntervalOffset.</summary>
    public class Grid
    {
        public bool Enabled { get; set; } = true;
        public Color LineColor { get; set; } = Color.LightGray;
        public int LineWidth { get; set; } = 1;
        /// <summary>NaN: the axis interval.</summary>
        public double Interval { get; set; } = double.NaN;
        /// <summary>NaN: lines fall on multiples of the interval.</summary>
        public double IntervalOffset { get; set; } = double.NaN;
    }

    /// <summary>Tick marks at the axis labels.</summary>
    public class TickMark
    {
        public bool Enabled { get; set; } = true;
        public TickMarkStyle TickMarkStyle { get; set; } = TickMarkStyle.OutsideArea;
        public Color LineColor { get; set; } = Color.Black;
    }

    /// <summary>Axis labels; an Empty ForeColor uses the chart's ForeColor.</summary>
    public class LabelStyle
    {
        public bool Enabled { get; set; } = true;
        public Color ForeColor { get; set; } = Color.Empty;
    }

    /// <summary>
    /// A line (StripWidth 0) or band across the plot at IntervalOffset, repeated every Interval when that is
    /// positive, with an optional label.
    /// </summary>
    public class StripLine
    {
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public double StripWidth { get; set; }
        public Color BorderColor { get; set; } = Color.Black;
        public int BorderWidth { get; set; } = 1;
        public ChartDashStyle BorderDashStyle { get; set; } = ChartDashStyle.Solid;
        public string Text { get; set; } = "";
        public StringAlignment TextAlignment { get; set; } = StringAlignment.Far;
        public StringAlignment TextLineAlignment { get; set; } = StringAlignment.Near;
        public TextOrientation TextOrientation { get; set; } = TextOrientation.Horizontal;
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class StripLinesCollection : Collection<StripLine> { }

    /// <summary>One axis of a chart area (X, Y, X2 or Y2).</summary>
    public class Axis
    {
        readonly ChartArea _area;
        readonly bool _horizontal;
        readonly bool _secondary;

        internal Axis(ChartArea area, bool horizontal, bool secondary)
        {
            _area = area;
            _horizontal = horizontal;
            _secondary = secondary;
        }

        public AxisEnabled Enabled { get; set; } = AxisEnabled.True;
        public bool IsLabelAutoFit { get; set; } = true;
        public LabelAutoFitStyles LabelAutoFitStyle { get; set; } = LabelAutoFitStyles.None;
        public LabelStyle LabelStyle { get; set; } = new LabelStyle();
        public TickMark MajorTickMark { get; set; } = new TickMark();
        public Grid MajorGrid { get; set; } = new Grid();
        public Color LineColor { get; set; } = Color.Black;
        public int LineWidth { get; set; } = 1;
        public string Title { get; set; } = "";
        public bool IsMarksNextToAxis { get; set; } = true;
        public bool IsMarginVisible { get; set; } = true;
        public StripLinesCollection StripLines { get; } = new StripLinesCollection();

        /// <summary>Where the other axis crosses this one: NaN (auto) or MinValue is the minimum, MaxValue the maximum.</summary>
        public double Crossing { get; set; } = double.NaN;

        /// <summary>NaN: taken from the data of the area's series.</summary>
        public double Minimum { get; set; } = double.NaN;
        /// <summary>NaN: taken from the data of the area's series.</summary>
        public double Maximum { get; set; } = double.NaN;
        /// <summary>Label, tick and grid step; 0 or NaN picks a round step.</summary>
        public double Interval { get; set; }

        /// <summary>Pixel (chart client coordinates) of a value along this axis.</summary>
        public double ValueToPixelPosition(double value)
        {
            var plot = _area.PlotRectangle;
            GetRange(out var min, out var max);
            var f = (value - min) / (max - min);
            return _horizontal ? plot.Left + f * plot.Width : plot.Bottom - f * plot.Height;
        }

        /// <summary>Value along this axis at a pixel (chart client coordinates).</summary>
        public double PixelPositionToValue(double position)
        {
            var plot = _area.PlotRectangle;
            GetRange(out var min, out var max);
            var f = _horizontal
                ? (plot.Width > 0 ? (position - plot.Left) / plot.Width : 0)
                : (plot.Height > 0 ? (plot.Bottom - position) / plot.Height : 0);
            return min + f * (max - min);
        }

        /// <summary>The drawn range: Minimum and Maximum where set, otherwise the series data (0..100 without data).</summary>
        internal void GetRange(out double min, out double max)
        {
            min = Minimum;
            max = Maximum;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                GetDataRange(out var dmin, out var dmax);
                if (double.IsNaN(min)) min = double.IsNaN(max) || dmin < max ? dmin : max - 1;
                if (double.IsNaN(max)) max = dmax > min ? dmax : min + 1;
            }
            if (!(max > min)) max = min + 1;
        }

        void GetDataRange(out double min, out double max)
        {
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            var chart = _area.Chart;
            if (chart != null)
            {
                foreach (var s in chart.Series)
                {
                    if (chart.AreaOf(s) != _area || (!_horizontal && (s.YAxisType == AxisType.Secondary) != _secondary)) continue;
                    foreach (var p in s.Points)
                    {
                        if (p.IsEmpty) continue;
                        var v = _horizontal ? p.XValue : (p.YValues.Length > 0 ? p.YValues[0] : double.NaN);
                        if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                        if (v < min) min = v;
                        if (v > max) max = v;
                    }
                }
            }
            if (min > max) { min = 0; max = 100; return; }
            if (min == max) { min -= 1; max += 1; }
            // Unset ends round outward to the step, so the data does not touch the plot edge.
            var step = NiceStep((max - min) / 5);
            if (IsMarginVisible || !_horizontal)
            {
                min = Math.Floor(min / step) * step;
                max = Math.Ceiling(max / step) * step;
            }
        }

        /// <summary>The step used for labels, ticks and grid.</summary>
        internal double GetInterval(double min, double max)
            => Interval > 0 && !double.IsInfinity(Interval) ? Interval : NiceStep((max - min) / 8);

        /// <summary>1, 2 or 5 times a power of ten, at least the raw step.</summary>
        static double NiceStep(double raw)
        {
            if (!(raw > 0) || double.IsInfinity(raw)) return 1;
            var mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            foreach (var m in new[] { 1.0, 2.0, 5.0 })
                if (m * mag >= raw) return m * mag;
            return 10 * mag;
        }

        /// <summary>Values from first, every step, up to max; capped so a tiny step cannot flood the plot.</summary>
        static System.Collections.Generic.IEnumerable<double> Steps(double first, double step, double max)
        {
            if (!(step > 0)) yield break;
            for (int i = 0; i < 1000; i++)
            {
                var v = first + step * i;
                if (v > max + step * 1e-9) yield break;
                yield return v;
            }
        }

        /// <summary>Position of the axis line: the crossing value on the perpendicular primary axis.</summary>
        float LinePosition(RectangleF plot)
        {
            if (_secondary) return _horizontal ? plot.Top : plot.Right;
            var other = _horizontal ? _area.AxisY : _area.AxisX;
            var c = other.Crossing;
            other.GetRange(out var min, out var max);
            if (double.IsNaN(c) || c <= min) return _horizontal ? plot.Bottom : plot.Left;
            if (c >= max) return _horizontal ? plot.Top : plot.Right;
            return (float)other.ValueToPixelPosition(c);
        }

        internal void PaintGrid(Graphics g, RectangleF plot)
        {
            if (Enabled != AxisEnabled.True || !MajorGrid.Enabled || MajorGrid.LineWidth <= 0 || MajorGrid.LineColor.A == 0) return;
            GetRange(out var min, out var max);
            var step = MajorGrid.Interval > 0 ? MajorGrid.Interval : GetInterval(min, max);
            var offset = double.IsNaN(MajorGrid.IntervalOffset) ? Mod(-min, step) : MajorGrid.IntervalOffset;
            using var pen = new Pen(MajorGrid.LineColor, MajorGrid.LineWidth);
            foreach (var v in Steps(min + offset, step, max))
                DrawAcross(g, pen, plot, (float)ValueToPixelPosition(v));
        }

        internal void PaintStripLines(Graphics g, RectangleF plot, Font font)
        {
            GetRange(out var min, out var max);
            foreach (var sl in StripLines)
            {
                var first = sl.IntervalOffset;
                var vals = sl.Interval > 0 ? Steps(first + Math.Ceiling((min - first) / sl.Interval) * sl.Interval, sl.Interval, max) : new[] { first };
                foreach (var v in vals)
                {
                    if (v < min || v > max) continue;
                    var p = (float)ValueToPixelPosition(v);
                    if (sl.BorderDashStyle != ChartDashStyle.NotSet && sl.BorderWidth > 0 && sl.BorderColor.A > 0)
                    {
                        using var pen = new Pen(sl.BorderColor, sl.BorderWidth);
                        if (sl.BorderDashStyle == ChartDashStyle.Dot) pen.DashStyle = DashStyle.Dot;
                        DrawAcross(g, pen, plot, p);
                        if (sl.StripWidth > 0) DrawAcross(g, pen, plot, (float)ValueToPixelPosition(v + sl.StripWidth));
                    }
                    if (string.IsNullOrEmpty(sl.Text)) continue;
                    using var br = new SolidBrush(sl.ForeColor);
                    using var sf = new StringFormat { Alignment = sl.TextAlignment, LineAlignment = StringAlignment.Far };
                    // The label sits along the line, above it (Near) or below it (Far).
                    var h = font.GetHeight(g);
                    var box = _horizontal
                        ? new RectangleF(p + 2, plot.Top, plot.Right - p - 2, plot.Height)
                        : new RectangleF(plot.Left + 2, sl.TextLineAlignment == StringAlignment.Far ? p : p - h - 1, plot.Width - 4, h + 1);
                    g.DrawString(sl.Text, font, br, box, sf);
                }
            }
        }

        /// <summary>Axis line, tick marks on multiples of the interval, labels and title.</summary>
        internal void PaintAxis(Graphics g, RectangleF plot, Font font, Color defaultFore)
        {
            if (Enabled != AxisEnabled.True) return;
            GetRange(out var min, out var max);
            var pos = LinePosition(plot);
            if (LineWidth > 0 && LineColor.A > 0)
            {
                using var pen = new Pen(LineColor, LineWidth);
                if (_horizontal) g.DrawLine(pen, plot.Left, pos, plot.Right, pos);
                else g.DrawLine(pen, pos, plot.Top, pos, plot.Bottom);
            }

            // Outward is down for X, left for Y, up for X2, right for Y2.
            float outward = (_horizontal ? 1 : -1) * (_secondary ? -1 : 1);
            const float tickLen = 4f;
            var step = GetInterval(min, max);
            var first = Math.Ceiling(min / step - 1e-9) * step;
            var fore = LabelStyle.ForeColor.IsEmpty ? defaultFore : LabelStyle.ForeColor;
            var digits = Math.Max(0, Math.Min(15, 1 - (int)Math.Floor(Math.Log10(step))));
            float labelGap = MajorTickMark.Enabled && MajorTickMark.TickMarkStyle == TickMarkStyle.OutsideArea ? tickLen + 1 : 1;
            using var tickPen = new Pen(MajorTickMark.LineColor, 1);
            using var brush = new SolidBrush(fore);
            using var sf = new StringFormat();
            sf.Alignment = _horizontal ? StringAlignment.Center : (outward < 0 ? StringAlignment.Far : StringAlignment.Near);
            sf.LineAlignment = _horizontal ? (outward > 0 ? StringAlignment.Near : StringAlignment.Far) : StringAlignment.Center;
            float labelExtent = 0;
            foreach (var v in Steps(first, step, max))
            {
                var p = (float)ValueToPixelPosition(v);
                if (MajorTickMark.Enabled)
                {
                    var d = MajorTickMark.TickMarkStyle == TickMarkStyle.InsideArea ? -outward * tickLen : outward * tickLen;
                    if (_horizontal) g.DrawLine(tickPen, p, pos, p, pos + d);
                    else g.DrawLine(tickPen, pos, p, pos + d, p);
                }
                if (!LabelStyle.Enabled) continue;
                var text = Math.Round(v, digits).ToString(CultureInfo.CurrentCulture);
                var at = pos + outward * labelGap;
                if (_horizontal) g.DrawString(text, font, brush, p, at, sf);
                else g.DrawString(text, font, brush, at, p, sf);
                var size = g.MeasureString(text, font);
                labelExtent = Math.Max(labelExtent, _horizontal ? size.Height : size.Width);
            }

            if (string.IsNullOrEmpty(Title)) return;
            var tpos = pos + outward * (labelGap + labelExtent + 2);
            using var tf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = outward > 0 ? StringAlignment.Near : StringAlignment.Far };
            if (_horizontal)
            {
                g.DrawString(Title, font, brush, plot.Left + plot.Width / 2, tpos, tf);
                return;
            }
            var state = g.Save();
            g.TranslateTransform(tpos, plot.Top + plot.Height / 2);
            g.RotateTransform(-90);
            g.DrawString(Title, font, brush, 0, 0, tf);
            g.Restore(state);
        }

        void DrawAcross(Graphics g, Pen pen, RectangleF plot, float p)
        {
            if (_horizontal) g.DrawLine(pen, p, plot.Top, p, plot.Bottom);
            else g.DrawLine(pen, plot.Left, p, plot.Right, p);
        }

        static double Mod(double x, double m)
        {
            var r = x % m;
            return r < 0 ? r + m : r;
        }
    }
}
