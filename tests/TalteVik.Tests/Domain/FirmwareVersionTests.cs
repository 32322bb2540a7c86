/*
 * Tests FirmwareVersion.TryParse on dotted text and on integer codes, the text ToString gives back
 * and the branch ResolveBranch picks, and checks that text it rejects leaves the out value at
 * Default.
 */
using TalteVik.Domain.ValueObjects.Drivers;
using Xunit;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Tests.Domain;

public class FirmwareVersionTests
{
    // Connect reads the version text (or the driver's integer code, param 427) and picks the
    // firmware branch that selects parsers, streaming ports and parameter tables.
    [Theory]
    [InlineData("1.05", "1.05", DriverFirmwareBranch.Mc110_Fw000)]
    [InlineData("210", "2.10", DriverFirmwareBranch.Mc110_Fw210)]
    [InlineData("3.01.01", "3.01.01", DriverFirmwareBranch.Mc200_Fw300)]
    [InlineData("3.01.01J", "3.01.01J", DriverFirmwareBranch.Mc200_Fw301_01J)]
    [InlineData("3.02.03A", "3.02.03A", DriverFirmwareBranch.Mc200_Fw302_01)]
    [InlineData("3020366", "3.02.03B", DriverFirmwareBranch.Mc200_Fw302_03B)]
    [InlineData("4.00", "4.00", DriverFirmwareBranch.Mc300_Fw400)]
    public void TryParse_then_ResolveBranch(string text, string shown, DriverFirmwareBranch branch)
    {
        Assert.True(FirmwareVersion.TryParse(text, out var fw));
        // Integer codes come back in dotted form, so 210 prints as 2.10 and 3020366 as 3.02.03B.
        Assert.Equal(shown, fw.ToString());
        Assert.Equal(branch, ResolveBranch(fw));
    }

    [Theory]
    [InlineData("")]
    [InlineData("A")]
    [InlineData("0")]
    [InlineData("12")]
    [InlineData("3.x")]
    [InlineData("3.02.")]
    public void TryParse_rejects_text_that_is_no_version(string text)
    {
        Assert.False(FirmwareVersion.TryParse(text, out var fw));
        // A failed parse still assigns fw, and it must be exactly Default, not a partly filled
        // version.
        Assert.Equal(FirmwareVersion.Default, fw);
    }
}
