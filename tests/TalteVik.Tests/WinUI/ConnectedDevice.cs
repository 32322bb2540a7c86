using Xunit;
using TalteVik.Domain.ValueObjects;
using TalteVik.Infrastructure.Feeds;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.Tests.Infrastructure;

namespace TalteVik.Tests.WinUI;

/// <summary>
/// The device stand-in with a connected session, its streaming worker and the graph and snapshot
/// feeds, joined as MainForm joins them for the Status, Control, Command and Alarm views.
/// </summary>
internal sealed class ConnectedDevice : IAsyncDisposable
{
    private ConnectedDevice(DeviceStandIn dev, ConnectionSession session)
    {
        Dev = dev;
        Session = session;
        Graph = new GraphStreamFeed(session, session);
        Feed = new DriverSnapshotFeed(session, session, session.StreamingWorker, Graph);
    }

    public DeviceStandIn Dev { get; }
    public ConnectionSession Session { get; }
    public GraphStreamFeed Graph { get; }
    public DriverSnapshotFeed Feed { get; }

    /// <summary>The stand-in's own state line (servo, alarm, R/E positions, DIN...).</summary>
    public string State => Dev.Host.Core.Describe();

    public static async Task<ConnectedDevice> StartAsync()
    {
        var dev = new DeviceStandIn("3.03.02");
        var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var link = dev.SerialLink();
        // The handshake has a 600 ms budget for $V; a loaded test host can miss it once.
        bool connected = false;
        for (int i = 0; i < 3 && !connected; i++)
            connected = await session.ConnectAsync(link, PostConnectReadMode.Minimal, CancellationToken.None);
        Assert.True(connected);
        return new ConnectedDevice(dev, session);
    }

    public static Task<bool> Until(Func<bool> condition, int timeoutMs = 5000) => Socat.WaitUntil(condition, timeoutMs);

    public async ValueTask DisposeAsync()
    {
        Feed.Dispose();
        Graph.Dispose();
        await Session.DisposeAsync();
        Dev.Dispose();
    }
}
