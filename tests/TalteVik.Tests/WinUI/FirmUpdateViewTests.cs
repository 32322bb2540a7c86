using System.Reflection;
using TalteVik.WinUI.Views;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class FirmUpdateViewTests
{
    // The start buttons (and the click-time check) accept a path only when, trimmed, it ends in
    // .bin in any case and the file exists.
    [Theory]
    [InlineData("fw.bin", true, true)]
    [InlineData(" fw.BIN ", true, true)]
    [InlineData("fw.bin.txt", true, false)]
    [InlineData("missing.bin", false, false)]
    [InlineData("  ", false, false)]
    public void Start_needs_an_existing_bin_file(string name, bool create, bool expected)
    {
        var dir = Path.Combine(Path.GetTempPath(), "taltevik-bin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            if (create) File.WriteAllBytes(Path.Combine(dir, name.Trim()), new byte[] { 1 });
            string path = name.Trim().Length == 0 ? name : name.Replace(name.Trim(), Path.Combine(dir, name.Trim()));

            var check = typeof(FirmUpdateView).GetMethod("CanStartUserBin", BindingFlags.NonPublic | BindingFlags.Static)!;
            Assert.Equal(expected, (bool)check.Invoke(null, new object[] { path })!);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
