/*
 * Checks that ProgramViewModel runs program lines on a driver and refuses a bad start, using a
 * real ConnectionSession connected over the serial link of a DeviceStandIn. OpenAsync wires the
 * session, snapshot feed and run engine in the same way for both tests, and can optionally switch
 * the servo on first. Each test owns its session through await using. Driver state is read by
 * sending commands straight to the device host's core, so the checks do not depend on the session
 * under test.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects;
using TalteVik.Infrastructure.Feeds;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinUI.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class ProgramViewModelTests
{
    // Program view model and run engine as MainForm builds them, on the serial stand-in.
    private static async Task<(ConnectionSession Session, ProgramViewModel Vm)> OpenAsync(DeviceStandIn device, bool servoOn)
    {
        var session = new ConnectionSession(new SystemSerialPortDiscovery());
        // ConnectAsync reports success as a bool, and Minimal keeps the reads done after
        // connecting short.
        Assert.True(await session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Minimal));
        var feed = new DriverSnapshotFeed(session, session, session.StreamingWorker, new GraphStreamFeed(session, session));
        var vm = new ProgramViewModel(session, session, session, new ProgramRunEngine(session, session, session, feed), feed);
        if (servoOn)
        {
            Assert.Null(await session.SetServoStateAsync(true));
            // ServoOn reaches the view model through the snapshot feed rather than at once, so the
            // test polls until it turns true.
            Assert.True(await Socat.WaitUntil(() => vm.ServoOn));
        }
        return (session, vm);
    }

    // Run: the in-position range (103) and rpm speed (106) are written for the run, the stand-in
    // moves to the line's position, and both are restored at the end. Stop halts an endless run.
    [Fact]
    public async Task Start_runs_the_lines_on_the_driver_and_Stop_ends_an_endless_run()
    {
        using var device = new DeviceStandIn("3.03.02");
        var (session, vm) = await OpenAsync(device, servoOn: true);
        await using var _ = session;
        // P sends a raw command to the device core and returns its reply text.
        string P(string cmd) => device.Host.Core.Handle(cmd).Text!;
        var finished = new TaskCompletionSource<string?>();
        vm.RunCompleted += e => finished.TrySetResult(e);
        // The values of 103 and 106 are captured before any run, so that both later checks can
        // prove they were restored.
        var original = (P("103"), P("106"));

        vm.ReplaceProgram(ProgramTextFileIo.Parse("1,1,0,0,False,rpm\n1,I,3000,100,Inpos\n"));
        vm.InpositionRange = "20";
        // ToggleRunAsync returns an error message, or null when the run starts.
        Assert.Null(await vm.ToggleRunAsync());
        Assert.True(await Socat.WaitUntil(() => P("103") == "20" && P("106") == "100"));
        // The first run is finite, so RunCompleted must fire within 10000 ms, and a null argument
        // means it ended without error.
        Assert.True(await Socat.WaitUntil(() => finished.Task.IsCompleted, 10000));
        Assert.Null(finished.Task.Result);
        Assert.True(await Socat.WaitUntil(() => P("$E") == "3000"));
        Assert.Equal(original, (P("103"), P("106")));

        // With Infinite set, the run never completes by itself, so the second toggle below is what
        // stops it.
        vm.Infinite = true;
        Assert.Null(await vm.ToggleRunAsync());
        Assert.True(await Socat.WaitUntil(() => P("$E") != "3000"));
        Assert.Null(await vm.ToggleRunAsync());
        Assert.False(vm.Running);
        Assert.True(await Socat.WaitUntil(() => P("$X") == "R"));
        // The $R reply is sampled again after 500 ms, and a reply that has not changed shows the
        // driver was halted.
        var stoppedAt = P("$R");
        await Task.Delay(500);
        Assert.Equal(stoppedAt, P("$R"));
        Assert.Equal(original, (P("103"), P("106")));
    }

    // The start checks, in the view model's order; each refuses with its message and sends nothing.
    [Theory]
    [InlineData(false, "", "", "Err_Control_ServoOff")]
    [InlineData(true, "StartNo", "x", "Err_Program_RangeRequired")]
    [InlineData(true, "Replay", "0", "Err_Program_RepeatRequired")]
    [InlineData(true, "IntervalMs", "1.5", "Err_Program_IntervalRequired")]
    [InlineData(true, "InpositionRange", "", "Err_Program_InposRangeRequired")]
    [InlineData(true, "Speed", "abc", "Err_Program_StepError_Format")]
    public async Task Start_checks_refuse_with_their_message(bool servoOn, string field, string value, string key)
    {
        using var device = new DeviceStandIn("3.03.02");
        var (session, vm) = await OpenAsync(device, servoOn);
        await using var _ = session;
        vm.ReplaceProgram(ProgramTextFileIo.Parse("1,1,0,0,False,rpm\n1,I,3000,100,Inpos\n"));
        vm.InpositionRange = "20";
        switch (field)
        {
            case "StartNo": vm.StartNo = value; break;
            case "Replay": vm.Replay = value; break;
            case "IntervalMs": vm.IntervalMs = value; break;
            case "InpositionRange": vm.InpositionRange = value; break;
            case "Speed": vm.SetLineSpeed(0, value); break;
        }

        // The expected text is looked up under AppText.Culture, so the test holds in any UI
        // language.
        var expected = AppText.ResourceManager.GetString(key, AppText.Culture);
        if (field == "Speed")
            expected = string.Format(expected, 1, AppText.Err_Program_InvalidFormat);
        Assert.Equal(expected, await vm.ToggleRunAsync());
        Assert.False(vm.Running);
        // 103 still reads 10, its value on the device before the test, so a refused start wrote
        // nothing.
        Assert.Equal("10", device.Host.Core.Handle("103").Text);
    }
}
