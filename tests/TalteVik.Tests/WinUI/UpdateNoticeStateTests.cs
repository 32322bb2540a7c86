using System.IO;
using TalteVik.WinUI;
using TalteVik.WinUI.Services;
using Xunit;

namespace TalteVik.Tests.WinUI;

// The update dialog's Skip / Remind later buttons write update_notice_state.txt, and the next
// check asks ShouldSuppress before showing the dialog again. The user's own file is kept aside.
public sealed class UpdateNoticeStateTests : IDisposable
{
    private readonly string _path = AppDataPaths.UpdateNoticeStateFile;
    private readonly string? _saved;

    public UpdateNoticeStateTests()
    {
        _saved = File.Exists(_path) ? File.ReadAllText(_path) : null;
        UpdateNoticeState.Clear();
    }

    public void Dispose()
    {
        UpdateNoticeState.Clear();
        if (_saved != null) File.WriteAllText(_path, _saved);
    }

    [Theory]
    [InlineData("2.1.0-rc", true)]
    [InlineData("2.1.0-RC", true)]
    [InlineData("2.2.0", false)]
    public void Skip_suppresses_only_the_skipped_version(string checkedVersion, bool suppressed)
    {
        UpdateNoticeState.SetSkip("2.1.0-rc");
        Assert.Equal(suppressed, UpdateNoticeState.ShouldSuppress(checkedVersion));
    }

    [Fact]
    public void Remind_later_replaces_a_skip_and_suppresses_that_version_until_its_deadline()
    {
        UpdateNoticeState.SetSkip("2.1.0.0");
        UpdateNoticeState.SetRemindLater("2.2.0.0", 1, RemindLaterUnit.Hours);

        Assert.True(UpdateNoticeState.ShouldSuppress("2.2.0.0"));
        Assert.False(UpdateNoticeState.ShouldSuppress("2.1.0.0"));

        // The same choice with its deadline already passed: the dialog comes back.
        File.WriteAllLines(_path, new[]
        {
            "SkipVersion=",
            "RemindVersion=2.2.0.0",
            "RemindUntilUtc=" + DateTime.UtcNow.AddMinutes(-1).ToString("O"),
        });
        Assert.False(UpdateNoticeState.ShouldSuppress("2.2.0.0"));
    }

    [Fact]
    public void Clear_forgets_the_choice()
    {
        UpdateNoticeState.SetSkip("2.1.0.0");
        UpdateNoticeState.Clear();
        Assert.False(UpdateNoticeState.ShouldSuppress("2.1.0.0"));
    }
}
