using TalteVik.WinUI.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class GraphCsvImportTests
{
    // Import CSV (the graph window's [Import], offline browse model): a missing file, a text file
    // that is not a graph CSV and a row whose time overflows come back as FILE_NOT_FOUND,
    // CSV_PARSE_FAIL and LOAD_FAIL: <reason>, the texts the state label shows, and the session
    // loaded before stays as it was.
    [Theory]
    [InlineData(null, "FILE_NOT_FOUND")]
    [InlineData("This is not a graph file\njust some words\n", "CSV_PARSE_FAIL")]
    [InlineData("Time[ms],ActPos\n1e30,5\n", "LOAD_FAIL: ")]
    public void Failed_import_reports_its_reason_and_keeps_the_loaded_session(string? content, string expected)
    {
        var dir = Path.Combine(Path.GetTempPath(), "graph_import_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            using var vm = new GraphViewModel_OfflineBrowse((sig, raw) => raw, new[] { "CmdPos", "ActPos" });
            var good = Path.Combine(dir, "good.csv");
            File.WriteAllText(good, "Time[ms],ActPos\n0,10\n1,20\n");
            Assert.Equal("OK", vm.LoadCsvForBrowse(good));

            var bad = Path.Combine(dir, "bad.csv");
            if (content != null) File.WriteAllText(bad, content);

            Assert.StartsWith(expected, vm.LoadCsvForBrowse(bad));
            Assert.Equal(new[] { 10.0, 20 }, vm.SessionStore.Select(s => s.Display10![1]).ToArray());
            Assert.Equal(new[] { 1 }, vm.CsvCols);
        }
        finally { Directory.Delete(dir, true); }
    }
}
