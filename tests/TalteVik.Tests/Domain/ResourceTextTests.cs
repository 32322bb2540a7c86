/*
 * Checks that each resource text set gives a sample key distinct, non-blank English and Japanese
 * strings, and that the embedded command catalog has unique keys, each named in CommandText. The
 * theory maps the set name from TextSets to its ResourceManager and reads the key in both
 * cultures. The fact loads the catalog through CommandCatalogGenerator and looks up "CmdCat_" +
 * key + "_Name" in Japanese for every entry.
 */
using System.Globalization;
using System.Linq;
using System.Resources;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.WinUI.Language;
using Xunit;

namespace TalteVik.Tests.Domain;

public class ResourceTextTests
{
    // View > Language switches the text culture between "en" (neutral resources) and "ja"
    // (satellite assembly); each set must be embedded under its designer's base name.
    public static TheoryData<string, string> TextSets => new()
    {
        { nameof(AppText), nameof(AppText.Footer_Connected) },
        { nameof(CommandText), nameof(CommandText.CmdCat_DollarA_Name) },
        { nameof(ParameterInfo_Fw000), nameof(ParameterInfo_Fw000.ParamEditor_AnalogCmdRef109_Opt_2p5VRef) },
        { nameof(ParameterInfo_Fw300), nameof(ParameterInfo_Fw300.ParamEditor_AbsErrCount_Opt_20) },
        { nameof(UiText), nameof(UiText.AboutView_WindowTitle) },
    };

    [Theory]
    [MemberData(nameof(TextSets))]
    public void Text_set_has_English_and_Japanese_text(string set, string key)
    {
        // Any name not matched above falls to UiText, so a new TextSets entry without its own arm
        // here is read from UiText.
        ResourceManager rm = set switch
        {
            nameof(AppText) => AppText.ResourceManager,
            nameof(CommandText) => CommandText.ResourceManager,
            nameof(ParameterInfo_Fw000) => ParameterInfo_Fw000.ResourceManager,
            nameof(ParameterInfo_Fw300) => ParameterInfo_Fw300.ResourceManager,
            _ => UiText.ResourceManager,
        };
        string en = rm.GetString(key, new CultureInfo("en"));
        string ja = rm.GetString(key, new CultureInfo("ja"));

        Assert.False(string.IsNullOrWhiteSpace(en));
        Assert.False(string.IsNullOrWhiteSpace(ja));
        // Equal strings would mean the Japanese lookup fell back to the neutral English resources.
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
        // Comparing the distinct key count with the item count catches two rows that share one
        // key.
        Assert.Equal(items.Count, items.Select(x => x.Key).Distinct().Count());
    }
}
