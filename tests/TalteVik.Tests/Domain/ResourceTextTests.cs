using System.Globalization;
using System.Linq;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using Xunit;

namespace TalteVik.Tests.Domain;

public class ResourceTextTests
{
    // View > Language switches the text culture between "en" (neutral resources) and "ja"
    // (satellite assembly); both must be embedded under the designer's base name.
    [Fact]
    public void AppText_has_English_and_Japanese_text()
    {
        string en = AppText.ResourceManager.GetString(nameof(AppText.Footer_Connected), new CultureInfo("en"));
        string ja = AppText.ResourceManager.GetString(nameof(AppText.Footer_Connected), new CultureInfo("ja"));

        Assert.False(string.IsNullOrWhiteSpace(en));
        Assert.False(string.IsNullOrWhiteSpace(ja));
        Assert.NotEqual(en, ja);
    }

    // The Command view lists the embedded catalog and names each row from CommandText by its key.
    [Fact]
    public void CommandCatalog_loads_entries_that_CommandText_names()
    {
        var items = CommandCatalogGenerator.Load();

        Assert.True(items.Exists(x => x.Display == "$O" && x.Key == "DollarO"));
        foreach (var x in items)
            Assert.False(string.IsNullOrEmpty(CommandText.ResourceManager.GetString("CmdCat_" + x.Key + "_Name", new CultureInfo("ja"))), x.Key);
        Assert.Equal(items.Count, items.Select(x => x.Key).Distinct().Count());
    }
}
