/*
 * Runs graph capture end to end over the serial link to a DeviceStandIn. It connects a
 * ConnectionSession, starts a slow position move, then captures two columns with either the
 * high-speed or the safe view model and checks the recorded trace. The feeds, the view model and
 * the convert function all hang off the one session, so the firmware branch read at connect
 * decides how raw samples are shown.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Infrastructure.Feeds;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinUI.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class GraphCaptureTests
{
    /// <summary>
    /// Signal names by column index. The cols below pick index 1 (ActPos) and index 4 (ActSpeed),
    /// the same indices later read from Display10.
    /// </summary>
    private static readonly string[] Names =
        { "CmdPos", "ActPos", "PosErr", "CmdSpeed", "ActSpeed", "CmdCur", "ActCur", "AbsCmdCur", "AbsActCur", "Alarm" };

    // Graph capture as the graph window builds it (MainForm.Flows OpenGraphMc200), on the serial
    // stand-in: with the motor moving at 3 %, high-speed ($G+ stream frames) and safe (polled
    // snapshots) capture both give an actual-position trace that rises and an actual speed of
    // 90 rpm; Stop leaves an exportable session. While capturing, an import is refused as BUSY.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Capture_traces_follow_the_stand_in_motion(bool highSpeed)
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        Assert.True(await session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Minimal));
        var branch = session.RoutingFirmwareBranch;
        // Raw values become display values through the branch read at connect, so both view models
        // scale samples the same way.
        Func<int, long, double> convert = (sig, raw) => AppRuntimeConfig.GraphSignalValue.RawToDisplay(branch, sig, raw);
        var gFeed = new GraphStreamFeed(session, session);
        var snapshots = new DriverSnapshotFeed(session, session, session.StreamingWorker, gFeed);
        using GraphViewModelBase vm = highSpeed
            ? new GraphViewModel_HighSpeed(session, session, session, session.StreamingWorker, gFeed, snapshots,
                new GraphCaptureProtocol_Fw300(), new GraphCaptureProtocol_Fw000(), convert, Names)
            : new GraphViewModel_Safe(session, session, session, session.StreamingWorker, snapshots,
                new GraphCaptureProtocol_Fw300(), false, convert, Names);
        vm.SetSignalValueBranch(branch);

        Assert.Null(await session.SetServoStateAsync(true));
        // The move command is sent inside a scope that suppresses streaming, and that scope is
        // released before StartAsync, so capture begins with streaming back.
        await using (await session.EnterIoAndSuppressStreamingAsync())
            await session.CurrentDriverPort!.PositionMoveAsync(100000, 3, default);

        int[] cols = { 1, 4 };
        Assert.Equal("OK", await vm.StartAsync(highSpeed ? GraphMask902.BuildMaskFromSignals(cols) | 7 : 119, cols, default));
        var live = new List<GraphSample10>();
        // Each drain moves the queued samples into live. Waiting for more than 20 samples with
        // display values shows that capture is running before the busy check.
        Assert.True(await Socat.WaitUntil(() => { vm.DrainSamples(live); return live.Count(s => s.Display10 != null) > 20; }));
        await Task.Delay(1000);
        // Any existing path serves here, because the import is refused while capture runs.
        Assert.Equal("BUSY", vm.LoadCsvForBrowse(typeof(GraphCaptureTests).Assembly.Location));
        Assert.Equal("OK", await vm.StopAsync(default));

        var trace = vm.SessionStore.Where(s => s.Display10 != null).ToArray();
        Assert.True(vm.CanExport);
        Assert.Equal(cols, vm.CsvCols);
        // ActPos must climb by more than 5000 from the first to the last kept sample, and the
        // middle sample's ActSpeed must equal 90.0 to one decimal.
        Assert.True(trace[^1].Display10![1] - trace[0].Display10![1] > 5000);
        Assert.Equal(90.0, trace[trace.Length / 2].Display10![4], 1);
    }
}
