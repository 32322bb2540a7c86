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
        }
        finally { File.Delete(path); }
    }
}
