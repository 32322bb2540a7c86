using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using Xunit;
using static TalteVik.Domain.StaticValues.MotorSpecCatalog;

namespace TalteVik.Tests.Domain;

public class MotorSpecCatalogTests
{
    // The Model job resolves the spec for the connected motor: the sensor type picks the feedback
    // row, and the firmware version picks the before/after values of the model's firmware patch.
    [Theory]
    [InlineData(2, 9, 0, 3, SensorType.Absolute, true, MotorFeedbackKind.Absolute, 1.3, 3)]      // MDS-2006, main < 210, code < 3030100
    [InlineData(3, 3, 1, 3, SensorType.Incremental, true, MotorFeedbackKind.Incremental, 1.9, 2000)]
    [InlineData(3, 3, 1, 34, SensorType.Incremental, false, MotorFeedbackKind.Unknown, 0, 0)]  // MRS-7044 has absolute rows only
    public void TryResolve_picks_row_by_sensor_and_patches_by_firmware(
        int major, int minor, int patch, int modelNo, SensorType sensor,
        bool found, MotorFeedbackKind feedback, double rating10s, int at624)
    {
        bool ok = MotorSpecCatalog.TryResolve(new FirmwareVersion(major, minor, patch), modelNo, sensor, out var spec);

        Assert.Equal(found, ok);
        if (!found) return;
        Assert.Equal(modelNo, spec!.MotorModelNo);
        Assert.Equal(feedback, spec.Feedback);
        Assert.Equal(rating10s, spec.Limits.Thermal.Rating10SecAmax);
        Assert.Equal(at624, spec.Defaults.AutoTune.AT_624_PHI_ampVolt);
    }
}
