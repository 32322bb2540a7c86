using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using TalteVik.WinUI.Views;
using Xunit;

namespace TalteVik.Tests.WinUI;

[Collection(nameof(WinFormsCollection))]
public class GraphPaneRangeTests
{
    // The range popup's Y row: opening the popup shows the unit area's current Y range there,
    // ready to edit. Both texts must parse as finite numbers and min < max; then the unit area's
    // Y axis takes min..max with a tenth of the span as interval. Otherwise a warning is shown and
    // the axis keeps its range.
    [Theory]
    [InlineData("0", "50", true)]
    [InlineData("abc", "10", false)]
    [InlineData("NaN", "1", false)]
    [InlineData("5", "5", false)]
    public void Y_row_shows_the_current_range_and_applies_only_a_parsed_increasing_range(string min, string max, bool applied)
    {
        using var host = new Form { Width = 900, Height = 600 };
        var pane = new GraphPane(() => 1, () => { }, new[] { "Speed", "Torque" }, (sig, raw) => raw);
        host.Controls.Add(pane);
        host.Show();
        pane.SetSelection(new[] { 0 });
        var axisY = ((Chart)Field(pane, "_chart")).ChartAreas["U0"].AxisY;
        axisY.Minimum = -20;
        axisY.Maximum = 80;
        Call(pane, "OpenRangeDetailPanel");

        var before = (axisY.Minimum, axisY.Maximum, axisY.Interval);
        var table = (TableLayoutPanel)Field(pane, "_tlpRange");
        var minBox = (TextBox)table.GetControlFromPosition(2, 1);
        var maxBox = (TextBox)table.GetControlFromPosition(4, 1);
        Assert.Equal(("-20", "80"), (minBox.Text, maxBox.Text));
        minBox.Text = min;
        maxBox.Text = max;

        bool warned = false;
        using var closer = new System.Windows.Forms.Timer { Interval = 50 };
        closer.Tick += (_, _) =>
        {
            foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                warned = true;
                f.Close();
            }
        };
        closer.Start();
        ((Button)table.GetControlFromPosition(5, 1)).PerformClick();
        closer.Stop();

        Assert.Equal(!applied, warned);
        Assert.Equal(applied ? (0.0, 50.0, 5.0) : before, (axisY.Minimum, axisY.Maximum, axisY.Interval));
    }

    static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o)!;

    static void Call(object o, string name) =>
        o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(o, null);
}
