using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects;
using Xunit;

namespace TalteVik.Tests.Domain;

public class GraphCsvIoTests
{
    // The graph job saves captured samples as CSV and opens them again.
    [Fact]
    public void WriteCsv_then_ReadCsv_gives_back_columns_times_and_values()
    {
        var names = new[] { "CmdPos", "ActPos", "位置偏差", "CmdSpeed", "ActSpeed", "CmdCur", "ActCur", "AbsCmdCur", "AbsActCur", "S9", "S10" };
        var t0 = DateTime.UtcNow;
        var samples = new[]
        {
            new GraphSample10(t0, 0, new double[] { 0, 10, -5, 1.5, 2.25, 0, 0, 0, 0, 0, 0 }),
            new GraphSample10(t0, 30 * TimeSpan.TicksPerMillisecond, new double[] { 0, 20, 7, -3.125, 0, 0, 0, 0, 0, 0, 0 }),
        };
        var cols = new[] { 1, 2, 3 };
        var path = Path.GetTempFileName();
        try
        {
            GraphCsvIo.WriteCsv(path, samples, cols, names);
            var res = GraphCsvIo.ReadCsv(path, names);

            Assert.NotNull(res);
            Assert.Equal(cols, res!.Cols);
            Assert.Equal(new long[] { 0, 30 }, res.Samples.Select(s => s.TimeMs).ToArray());
            Assert.Equal(new[] { 10.0, -5, 1.5 }, cols.Select(c => res.Samples[0].Display10[c]).ToArray());
            Assert.Equal(new[] { 20.0, 7, -3.125 }, cols.Select(c => res.Samples[1].Display10[c]).ToArray());

            // A header name that matches no signal drops only its own column.
            var other = (string[])names.Clone();
            other[2] = "PosErr";
            var partial = GraphCsvIo.ReadCsv(path, other);
            Assert.Equal(new[] { 1, 3 }, partial!.Cols);
            Assert.Equal(1.5, partial.Samples[0].Display10[3]);
        }
        finally { File.Delete(path); }
    }

    // An exported file carries the graph window's metadata after the rows (#COLS, #PANE, #TRIG,
    // #HIT, #ALARM). Read back under other signal names (the file was saved in the other UI
    // language, so the header names match nothing), #COLS still maps the columns, the #ALARM rows
    // come back as alarm events, and the other # lines are not taken as rows.
    [Fact]
    public void Metadata_maps_columns_and_alarms_when_header_names_do_not_match()
    {
        var saved = new[] { "指令位置", "現在位置", "位置偏差", "指令速度", "現在速度", "指令電流", "現在電流", "S7", "S8", "S9", "S10" };
        var t0 = DateTime.UtcNow;
        var samples = Enumerable.Range(0, 3).Select(i =>
        {
            var d = new double[11];
            d[1] = 1000 * i;
            d[4] = -90;
            return new GraphSample10(t0, i * TimeSpan.TicksPerMillisecond, d);
        }).ToArray();
        var path = Path.Combine(Path.GetTempPath(), "graph_meta_" + Guid.NewGuid().ToString("N") + ".csv");
        try
        {
            GraphCsvIo.WriteCsv(path, samples, new[] { 1, 4 }, saved);
            File.AppendAllText(path, "\n#TalteVikGraphMeta,1\n#COLS,1,4\n#GRAPHCOUNT,1\n#PANE,0,1,4\n#TRIGGER,1\n"
                + "#TRIG,1,1,1500,Rising\n#HIT,1,2,1,Center,5\n#ALARM,1,4,0,2,16\n");
            var res = GraphCsvIo.ReadCsv(path, new[] { "CmdPos", "ActPos", "PosErr", "CmdSpeed", "ActSpeed" });

            Assert.NotNull(res);
            Assert.Equal(new[] { 1, 4 }, res!.Cols);
            Assert.Equal(new[] { 0.0, 1000, 2000 }, res.Samples.Select(x => x.Display10![1]).ToArray());
            Assert.All(res.Samples, x => Assert.Equal(-90.0, x.Display10![4]));
            var alarm = Assert.Single(res.Alarms);
            Assert.Equal((1L, 4u, 0u, 2, 16u), (alarm.TimeMs, alarm.AlarmBitsRise, alarm.LimitBitsRise, alarm.AlarmSub, alarm.AlarmValue));
            Assert.Equal(Path.GetFileNameWithoutExtension(path), res.SuggestedFileName);
        }
        finally { File.Delete(path); }
    }
}
