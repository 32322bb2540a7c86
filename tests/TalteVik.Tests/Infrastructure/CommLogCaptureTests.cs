using System.IO;
using TalteVik.Domain.ValueObjects;
using TalteVik.Infrastructure.Diagnostics;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using Xunit;

namespace TalteVik.Tests.Infrastructure;

// File > Communication log start, a command sent as the Command view sends it, then stop & save:
// the file starts with the connection header and holds the exchange as [TX]/[RX] lines.
public class CommLogCaptureTests
{
    [Fact]
    public async Task Capture_saves_the_header_and_the_exchanged_lines()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        Assert.True(await session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Minimal));
        string path = Path.Combine(Path.GetTempPath(), CommLogCapture.BuildDefaultFileName());

        Assert.True(CommLogCapture.Start(session));
        await using (await session.EnterIoAndSuppressStreamingAsync())
            Assert.Equal("3.03.02", await session.CurrentDriverPort!.ExecuteConsoleCommandAsync("$V", default));
        Assert.True(CommLogCapture.SaveAndStop(path));

        var lines = File.ReadAllLines(path);
        File.Delete(path);
        Assert.False(CommLogCapture.IsCapturing);
        Assert.True(lines.Contains("# Firmware($V): 3.03.02"));
        Assert.True(lines.Any(l => l.EndsWith("[TX] $V")));
        Assert.True(lines.Any(l => l.EndsWith("[RX] 3.03.02")));
    }
}
