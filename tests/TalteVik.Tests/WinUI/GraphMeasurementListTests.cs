using System.Reflection;
using System.Windows.Forms;
using TalteVik.Domain.Logics.Graph.Measurement;
using TalteVik.WinUI.Views;
using Xunit;

namespace TalteVik.Tests.WinUI;

[Collection(nameof(WinFormsCollection))]
public class GraphMeasurementListTests
{
    // Measurements on a pane: once a start/end pair is complete, the list shows its row and the
    // Add row; Add begins the next set (its row hides until that set is done), and the row's
    // delete removes the set.
    [Fact]
    public void Add_row_follows_a_completed_set_and_delete_removes_it()
    {
        using var host = new Form { Width = 900, Height = 600 };
        var pane = new GraphPane(() => 1, () => { }, new[] { "Speed", "Torque" }, (sig, raw) => raw);
        host.Controls.Add(pane);
        host.Show();
        pane.SetSelection(new[] { 0 });
        pane.SetMeasureMode(true);
        var list = (MeasurementListOverlay)Field(pane, "_measureList");
        var add = (Button)Field(list, "_btnAdd");
        var grid = (DataGridView)Field(list, "_grid");

        pane.MeasurementSessionRef.AddPoint(new MeasurePoint(0, 100, 1));
        pane.MeasurementSessionRef.AddPoint(new MeasurePoint(0, 350, 2));
        list.RefreshAll();
        Assert.Equal(("100", "350", "250"), ((string)grid[1, 0].Value, (string)grid[2, 0].Value, (string)grid[3, 0].Value));
        Assert.True(add.Visible);

        add.PerformClick();
        Assert.Equal(MeasurementState.AwaitingStart, pane.MeasurementSessionRef.CurrentState);
        Assert.False(add.Visible);

        list.GetType().GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(list, new object?[] { grid, new DataGridViewCellEventArgs(4, 0) });
        Application.DoEvents();
        Assert.Equal(0, pane.MeasurementSessionRef.Count);
        Assert.Equal(0, grid.Rows.Count);

        // Deleting a done set while the next one waits for its end point leaves that one open.
        var session = pane.MeasurementSessionRef;
        session.AddPoint(new MeasurePoint(0, 100, 1));
        session.AddPoint(new MeasurePoint(0, 350, 2));
        session.BeginNewSet();
        session.AddPoint(new MeasurePoint(0, 400, 3));
        Assert.True(session.RemoveSet(session.Sets[0].Id));
        Assert.Equal(500, session.AddPoint(new MeasurePoint(0, 500, 4))?.End?.TimeMs);
    }

    static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o)!;
}
