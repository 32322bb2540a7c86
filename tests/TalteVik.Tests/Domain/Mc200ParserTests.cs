using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects.Drivers;
using Xunit;

namespace TalteVik.Tests.Domain;

public class Mc200ParserTests
{
    // The status lamps and servo button follow the driver status word (param 426) that polling
    // reads: bit 0 servo on, bit 1 alarm, bit 7 command busy, bit 8 in position.
    [Theory]
    [InlineData("0", false, false, false, false)]
    [InlineData("1", true, false, false, false)]
    [InlineData("258", false, true, false, true)]
    [InlineData("385", true, false, true, true)]
    public void Status_word_426_sets_servo_alarm_busy_and_in_position(
        string reply, bool servoOn, bool alarmOn, bool busy, bool inPosition)
    {
        var parser = new Mc200Parser_Fw300();
        var utc = DateTime.UtcNow;

        Assert.True(parser.TryApply(null, new DriverSampleRaw(utc, "426", reply), out var snap));

        Assert.Equal(int.Parse(reply), snap.DriverSts);
        Assert.Equal(servoOn, snap.ServoOn);
        Assert.Equal(alarmOn, snap.AlarmOn);
        Assert.Equal(busy, snap.InternalCommandBusy);
        Assert.Equal(inPosition, snap.InPosition);
    }
}
