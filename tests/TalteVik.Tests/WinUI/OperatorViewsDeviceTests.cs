/*
 * Drives the Status, Control, Command and Alarm view models against a DeviceStandIn reached
 * through ConnectedDevice.StartAsync, which hands back the session, the snapshot feed and a device
 * State text. Each test acts through a view model or directly on the device host, then polls with
 * Until until the view model or State shows the effect. Substrings of State such as servo=on, R=,
 * E= and motion= are what the assertions read.
 */
using System.Reflection;
using System.Windows.Forms;
using TalteVik.Domain.Language;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.ViewModels;
using TalteVik.WinUI.Views;
using Xunit;
using static TalteVik.Tests.WinUI.ConnectedDevice;

namespace TalteVik.Tests.WinUI;

/// <summary>
/// The Status, Control, Command and Alarm view models as the main window joins them, against the
/// device stand-in (MC200 3.03.02) on the serial link (a socat pty), the path the program uses.
/// </summary>
public class OperatorViewsDeviceTests
{
    [Fact]
    public async Task Status_follows_the_motion_and_toggles_a_digital_input()
    {
        await using var d = await StartAsync();
        using var vm = new StatusViewModel(d.Session, d.Session, d.Session, d.Session.StreamingWorker, d.Feed);

        // These commands go straight to the device host core rather than through the session, so
        // the view model can only learn of them through the snapshot feed.
        d.Dev.Host.Core.Handle("$O");
        d.Dev.Host.Core.Handle("$A4000,100");
        Assert.True(await Until(() => vm.IsServoOn && vm.CommandPos == "4000" && vm.CurrentPos == "4000"), d.State);

        await vm.ToggleDinAsync(2);
        // The trailing space keeps din=2 from matching a longer number.
        Assert.True(d.State.Contains("din=2 "), d.State);
        Assert.True(await Until(() => vm.Din2On));
    }

    [Fact]
    public async Task Control_moves_the_device()
    {
        await using var d = await StartAsync();
        await using var vm = new ControlViewModel(d.Session, d.Session, d.Session, d.Feed);
        Assert.True(await Until(() => vm.Connected));

        Assert.Null(await vm.ToggleServoAsync());
        Assert.True(d.State.Contains("servo=on"), d.State);
        Assert.True(await Until(() => vm.ServoOn));

        vm.Position = "3000";
        vm.SpeedPercent = "100";
        Assert.Null(await vm.PositionMoveAsync());
        // From 3000, a CCW step reaches 0 and a CW step returns to 3000, so each step here covers
        // 3000.
        Assert.True(await Until(() => d.State.Contains("R=3000 E=3000")), d.State);
        Assert.Null(await vm.StepCcwAsync());
        Assert.True(await Until(() => d.State.Contains("R=0 E=0")), d.State);
        Assert.Null(await vm.StepCwAsync());
        Assert.True(await Until(() => d.State.Contains("R=3000 E=3000")), d.State);
        Assert.Null(await vm.HomeAsync());
        Assert.True(await Until(() => d.State.Contains("R=0 E=0")), d.State);

        Assert.Null(await vm.JogStartCwAsync());
        Assert.True(await Until(() => d.State.Contains("motion=Jog")), d.State);
        Assert.Null(await vm.JogStopAsync());
        Assert.Null(await vm.StopAsync());
        // This check does not poll: once StopAsync returns, State no longer shows Jog, while Idle
        // may appear later.
        Assert.False(d.State.Contains("motion=Jog"), d.State);
        Assert.True(await Until(() => d.State.Contains("motion=Idle")), d.State);
        // The jog moved the axis, so the position is no longer 0. The counter clear below is what
        // sets R and E back to 0, and the servo stays on through it.
        Assert.False(d.State.Contains("R=0 "), d.State);

        Assert.Null(await vm.CounterClearAsync());
        Assert.True(d.State.Contains("R=0 E=0"), d.State);
        Assert.True(d.State.Contains("servo=on"), d.State);
    }

    // With "keep JOG running" checked, releasing the jog button leaves the motor turning, and
    // closing the Control view stops it.
    [Fact]
    public async Task Control_view_stops_a_kept_jog_when_it_closes()
    {
        await using var d = await StartAsync();
        var vm = new ControlViewModel(d.Session, d.Session, d.Session, d.Feed);
        Assert.True(await Until(() => vm.Connected));
        Assert.Null(await vm.ToggleServoAsync());
        Assert.True(await Until(() => vm.ServoOn));
        // The view lives on its own UI thread with a message loop, as in the program.
        var made = new TaskCompletionSource<ControlView>();
        // The view is built on an STA thread that runs a message loop, and its handle is forced
        // there, so the test's Invoke calls have a thread to marshal onto.
        var ui = new Thread(() => { var v = new ControlView(vm); _ = v.Handle; made.SetResult(v); Application.Run(); });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        var view = await made.Task;
        T Field<T>(string name) => (T)typeof(ControlView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)!;
        // OnMouseDown and OnMouseUp are protected on Control, so they are reached by reflection
        // and run on the view's thread to press and release the CW jog button.
        void Mouse(string on) => view.Invoke((Action)(() => typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(Field<Control>("InstructionJogCWButton"), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) })));

        view.Invoke((Action)(() => Field<CheckBox>("JogHoldCheckBox").Checked = true));
        Mouse("OnMouseDown");
        Assert.True(await Until(() => d.State.Contains("motion=Jog")), d.State);
        Mouse("OnMouseUp");
        // The pause gives a release time to stop the jog; Jog still showing in State means the
        // hold box kept it running.
        await Task.Delay(300);
        Assert.True(d.State.Contains("motion=Jog"), d.State);

        // Disposing the view on its own thread and ending that thread's loop is the close that
        // must stop the kept jog.
        view.Invoke((Action)(() => { view.Dispose(); Application.ExitThread(); }));
        Assert.True(await Until(() => !d.State.Contains("motion=Jog")), d.State);
    }

    /// <summary>The motion checks, first failing one wins; the servo is off on the stand-in.</summary>
    [Theory]
    [InlineData("100", "", "speed-required")]
    [InlineData("100", "fast", "speed-numeric")]
    [InlineData("100", "101", "speed-range")]
    [InlineData("100", "0", "speed-range")]
    [InlineData("2147483648", "50", "position")]
    [InlineData("100", "50", "servo-off")]
    public async Task Control_input_checks_refuse_the_move(string position, string speed, string expected)
    {
        await using var d = await StartAsync();
        await using var vm = new ControlViewModel(d.Session, d.Session, d.Session, d.Feed) { Position = position, SpeedPercent = speed };
        // Waiting for a snapshot with the servo off lets the servo-off case reach its own check
        // instead of racing the first feed update.
        Assert.True(await Until(() => vm.Connected && d.Feed.LastSnapshot?.ServoOn == false));

        // The expected texts use the same format strings with speed bounds 1 and 100. 2147483648
        // is one past Int32.MaxValue, so in that case only the position check fails.
        string message = expected switch
        {
            "speed-required" => string.Format(AppText.Err_Control_SpeedPercentRequired_Format, 1, 100),
            "speed-numeric" => string.Format(AppText.Err_Control_SpeedPercentNumeric_Format, 1, 100),
            "speed-range" => string.Format(AppText.Err_Control_SpeedPercentOutOfRange_Format, 1, 100),
            "position" => AppText.Err_Control_PositionOutOf32bitRange,
            _ => AppText.Err_Control_ServoOff,
        };
        Assert.Equal(message, await vm.PositionMoveAsync());
        // R=0 still in State shows that no move reached the device.
        Assert.True(d.State.Contains("R=0 "), d.State);
    }

    [Fact]
    public async Task Command_console_sends_lines_and_keeps_history()
    {
        await using var d = await StartAsync();
        var vm = new CommandViewModel(d.Session, d.Session, d.Session) { Input = "106\n$O\n$X" };

        await vm.SendAsync();
        Assert.True(d.State.Contains("servo=on"), d.State);
        // Three input lines give six history entries. The 106 send sits at index 5 and its 3000
        // reply at index 4, so newer entries come first.
        Assert.True(await Until(() => vm.History.Count == 6), string.Join("|", vm.History));
        Assert.Equal(string.Format(UiText.Command_History_Send_Format, "106"), vm.History[5]);
        Assert.Equal(string.Format(UiText.Command_History_Received_Format, "3000"), vm.History[4]);

        Assert.True(await Until(() => vm.Catalog.Count > 0));
        vm.PickFromCatalog(vm.Catalog.First(c => c.Display == "$H"));
        Assert.StartsWith("$H", vm.Input);
        vm.ClearHistory();
        Assert.True(await Until(() => vm.History.Count == 0));

        // This session never connects, so SendAsync records the not-connected error in the history
        // instead of sending.
        var offline = new ConnectionSession(new SystemSerialPortDiscovery());
        var offlineVm = new CommandViewModel(offline, offline, offline) { Input = "$X" };
        await offlineVm.SendAsync();
        Assert.True(await Until(() => offlineVm.History.Contains(UiText.Command_History_Error_NotConnected)));
    }

    [Fact]
    public async Task Alarm_is_recorded_explained_reset_on_the_device_and_cleared_locally()
    {
        await using var d = await StartAsync();
        // InOrder runs feed callbacks inline, so the alarm rows update without a message loop.
        using var vm = new AlarmViewModel(d.Session, d.Feed, new InOrder());
        await using var control = new ControlViewModel(d.Session, d.Session, d.Session, d.Feed);

        d.Dev.Host.RaiseAlarm(8, 1);
        // The raised alarm must reach history row 0 and the Control view model, both through the
        // shared feed.
        Assert.True(await Until(() => vm.AlarmHistoryRows[0].No == "8" && control.AlarmActive));
        vm.SelectRow(AlarmViewModel.GridKind.Alarm, 0);
        Assert.True(vm.CommentText.Contains(vm.AlarmHistoryRows[0].Name!), vm.CommentText);
        Assert.True(vm.CommentText.Contains(UiText.AlarmView_Detail_CsPhase_0), vm.CommentText);

        // The reset goes to the device, whose alarm word then reads zero, and the Now grid empties
        // once the feed reports this.
        Assert.Null(await control.AlarmResetThenServoOffIfActiveAsync());
        Assert.True(d.State.Contains("alarm=0x00000000"), d.State);
        Assert.True(await Until(() => string.IsNullOrEmpty(vm.NowRows[0].No)));

        // The history rows are cleared by the view model itself, leaving row 0 blank.
        vm.ResetHistory();
        Assert.True(await Until(() => string.IsNullOrEmpty(vm.AlarmHistoryRows[0].No)));
    }

    /// <summary>Runs posted snapshot work at once, in the order the feed raised it.</summary>
    private sealed class InOrder : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => d(state);
    }
}
