using System.Globalization;
using System.IO;
using TalteVik.Domain.Language;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;
using Xunit;

namespace TalteVik.Tests.WinUI;

// The language hub switches the process culture, so these run alone.
[CollectionDefinition(nameof(UiLanguageTests), DisableParallelization = true)]
public sealed class UiLanguageCollection { }

// View > Language: the choice switches the texts at once and is written to ui_lang.txt, which the
// next start reads (when the OS language is neither ja nor en). The user's own file is kept aside.
[Collection(nameof(UiLanguageTests))]
public sealed class UiLanguageTests : IDisposable
{
    private readonly string _path = AppDataPaths.UiLangFile;
    private readonly string? _saved = File.Exists(AppDataPaths.UiLangFile) ? File.ReadAllText(AppDataPaths.UiLangFile) : null;
    private readonly UiLanguage _before = UiLanguageHub.Instance.Current;

    public void Dispose()
    {
        UiLanguageHub.Instance.Set(_before);
        SpinWait.SpinUntil(() => UiLanguageHub.Instance.Current == _before, 3000);
        // The hub writes its own file on the UI context; wait for that write before restoring.
        SpinWait.SpinUntil(() => Saved() == (_before == UiLanguage.English ? "en" : "ja"), 3000);
        if (_saved != null) File.WriteAllText(_path, _saved); else File.Delete(_path);
    }

    private string? Saved()
    {
        try { return File.ReadAllText(_path); } catch (IOException) { return null; }
    }

    // The hub hands the change to the UI context it first saw (here another test's), so each step
    // is awaited until its file is written, as a later UI message would see it.
    [Theory]
    [InlineData(UiLanguage.English, "en")]
    [InlineData(UiLanguage.Japanese, "ja")]
    public async Task Choice_is_applied_saved_and_read_at_the_next_start(UiLanguage lang, string file)
    {
        var hub = UiLanguageHub.Instance;
        var (other, otherFile) = lang == UiLanguage.English ? (UiLanguage.Japanese, "ja") : (UiLanguage.English, "en");
        if (hub.Current == lang)
        {
            hub.Set(other);
            Assert.True(await Socat.WaitUntil(() => Saved() == otherFile));
        }
        hub.Set(lang);
        Assert.True(await Socat.WaitUntil(() => Saved() == file));
        Assert.Equal(file, AppText.Culture.TwoLetterISOLanguageName);

        // Next start: the saved choice is read back (the OS language here is neither ja nor en).
        hub.Set(other);
        Assert.True(await Socat.WaitUntil(() => Saved() == otherFile));
        File.WriteAllText(_path, file);
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        hub.InitializeFromPersist();
        Assert.True(await Socat.WaitUntil(() => hub.Current == lang));
    }
}
