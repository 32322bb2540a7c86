using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using Xunit;

namespace TalteVik.Tests.Domain;

// The check on connect warns (OK/Cancel, Cancel disconnects) only for firmware newer than 4.99.99;
// the suffix does not count. The rule's edges are run here (the stand-in's 5.00 shows the warning itself).
public class FirmwareCompatibilityPolicyTests
{
    [Theory]
    [InlineData("3.03.02", FirmwareCompatibility.Supported)]
    [InlineData("4.99.99B", FirmwareCompatibility.Supported)]
    [InlineData("5.00.00", FirmwareCompatibility.NewerThanSupported)]
    public void Only_firmware_above_4_99_99_is_newer_than_supported(string fw, FirmwareCompatibility expected)
    {
        Assert.True(FirmwareVersion.TryParse(fw, out var v));
        Assert.Equal(expected, FirmwareCompatibilityPolicy.Evaluate(v).Compatibility);
    }
}
