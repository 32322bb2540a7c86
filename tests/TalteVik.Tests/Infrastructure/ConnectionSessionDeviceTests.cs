using System.Collections.Concurrent;
using System.Globalization;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Feeds;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using Xunit;

namespace TalteVik.Tests.Infrastructure;

public class ConnectionSessionDeviceTests
{
    // Over the serial path the app uses here (a socat pty link, Mono SerialPort with the shim the
    // test run settings preload, SerialCommandTransport receiving without DataReceived): connect
    // identifies each driver family from $V and its initial reads, then the streaming worker polls
    // the status the family's way ($$MP frame, 426 text poll, MC110 87) and servo on shows in it
    // and in the snapshot the status view reads, with both positions and the speed.
    [Theory]
    [InlineData("3.03.02", DriverKind.MC200, "$$MP")]
    [InlineData("3.02.01", DriverKind.MC200, "426")]
    [InlineData("3.01.02", DriverKind.MC200, "426")]
    [InlineData("3.02.03B", DriverKind.MC200, "$$MP")]
    [InlineData("4.01", DriverKind.MC300, "426")]
    [InlineData("2.20", DriverKind.MC110, "87")]
    public async Task Connect_identifies_driver_and_status_polling_follows_servo(string fw, DriverKind kind, string statusSource)
    {
        using var device = new DeviceStandIn(fw);
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var samples = new ConcurrentQueue<DriverSampleRaw>();
        session.StreamingWorker.SampleReceived += (_, s) => samples.Enqueue(s);
        using var feed = new DriverSnapshotFeed(session, session, session.StreamingWorker, new GraphStreamFeed(session, session));

        Assert.True(await session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Minimal));
        Assert.Equal(fw, session.CurrentFirmwareText);
        Assert.Equal(kind, session.RoutingDriverKind);
        Assert.True(await Socat.WaitUntil(() => samples.Any(s => s.Source == statusSource && !ServoOn(s))));

        Assert.Null(await session.SetServoStateAsync(true));
        Assert.True(await Socat.WaitUntil(() => samples.Any(s => s.Source == statusSource && ServoOn(s))));
        Assert.True(await Socat.WaitUntil(() => feed.LastSnapshot is { ServoOn: true, CommandPos: not null, CurrentPos: not null, CurrentSpeedRpm: not null }));
    }

    // An MC110 alarm (status 87, bit 0x400) read with the parameters shows as an alarm in the
    // snapshot the status and alarm views read.
    [Fact]
    public async Task Mc110_alarm_in_the_read_status_word_shows_in_the_snapshot()
    {
        using var device = new DeviceStandIn("2.20");
        device.Host.RaiseAlarm(1, 0);
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        using var feed = new DriverSnapshotFeed(session, session, session.StreamingWorker, new GraphStreamFeed(session, session));

        Assert.True(await session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Full));
        Assert.True(await Socat.WaitUntil(() => feed.LastSnapshot is { AlarmOn: true }, 20000));
    }

    private static bool ServoOn(DriverSampleRaw s) => s.Source == "$$MP"
        ? (s.Payload![25] & 1) != 0
        : (uint.Parse(s.Text, CultureInfo.InvariantCulture) & 1) != 0;
}
