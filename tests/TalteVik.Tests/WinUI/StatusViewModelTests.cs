/*
 * Checks that StatusViewModel turns one published DriverSnapshot into the strings and flags shown
 * in the status panel. ConnectedSource is a single object that acts as connection info, streaming
 * worker and snapshot feed, so a call to Publish reaches the view model directly, with no device
 * or port involved. The snapshot values are chosen to exercise rounding, alarm numbering and the
 * digital-input bits.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinUI.ViewModels;
using Xunit;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Tests.WinUI;

public class StatusViewModelTests
{
    // One snapshot from the status poll of an MC200 3.02.03B drive, connected over COM3 with
    // operation mode 0 (internal command, position control).
    [Fact]
    public void Snapshot_is_formatted_for_the_status_panel()
    {
        var src = new ConnectedSource();
        var session = new ConnectionSession(new SystemSerialPortDiscovery());
        // The same src instance is passed for all three roles, so its Publish is the snapshot
        // source the view model listens to.
        using var vm = new StatusViewModel(src, session, session, src, src);
        var changes = 0;
        vm.StateChanged += (_, __) => changes++;

        // alarm 1u << 7 has bit 7 set and is reported below as occurrence 8, and din2Digits 0b0101
        // sets bits 0 and 2, which the asserts read as Din1 and Din3 on and Din2 off.
        src.Publish(new DriverSnapshot(DateTime.UtcNow, DriverFirmwareBranch.Mc200_Fw302_03B,
            driverSts: 0x101, servoOn: true, inPosition: true, alarmOn: true,
            alarm: 1u << 7, alarmSub: 1, din2Digits: 0b0101,
            commandPos: 12345, currentPos: -20, positionDelta: 7,
            currentSpeedRpm: 1500.256, commandCurrentArms: 0.12345, currentCurrentArms: 1.5,
            alarmHist1: 2));

        Assert.True(changes > 0);
        Assert.True(vm.Online && vm.IsServoOn && vm.IsInpos && vm.IsAlarmOccurring);
        Assert.Equal("12345", vm.CommandPos);
        Assert.Equal("-20", vm.CurrentPos);
        Assert.Equal("7", vm.PositionDelta);
        // Speed is rounded to two decimals (1500.256 becomes 1500.26), and the currents are shown
        // with four decimals (0.12345 becomes 0.1235, 1.5 becomes 1.5000).
        Assert.Equal("1500.26", vm.CurrentSpeedRpm);
        Assert.Equal("0.1235", vm.CommandCurrentArms);
        Assert.Equal("1.5000", vm.CurrentCurrentArms);
        Assert.Equal(1u << 7, vm.AlarmBits);
        Assert.Equal("8", vm.AlarmOccurrenceNo);
        Assert.Equal(AlarmDefinitionCatalog.Text.GetAlarmText(8, 1), vm.AlarmOccurrenceText);
        Assert.Equal(AlarmDefinitionCatalog.Text.GetHistoryText(2), vm.AlarmHist1Text);
        // alarmHist2 was not given in the snapshot, so its text is null rather than an empty
        // string.
        Assert.Null(vm.AlarmHist2Text);
        Assert.Equal(AppText.StatusView_DriverChip_Internal, vm.Driver4ChipText);
        Assert.Equal(AppText.StatusView_DriverChip_Position, vm.Driver5_6ChipText);
        Assert.True(vm.Din1On);
        Assert.False(vm.Din2On);
        Assert.True(vm.Din3On);
        // An input that is on has indicator kind 1, and one that is off has kind 0.
        Assert.Equal(1, vm.Din1IndicatorKind);
        Assert.Equal(0, vm.Din2IndicatorKind);
    }

    /// <summary>Connected session, streaming worker and snapshot feed in one test double.</summary>
    private sealed class ConnectedSource : IConnectionInfoSource, IConnectionStreamingWorker, IDriverSnapshotFeed
    {
        /// <summary>
        /// If the string fails to parse, the default firmware version is used instead.
        /// </summary>
        private static readonly FirmwareVersion Fw = TryParse("3.02.03B", out var fw) ? fw : Default;

        /// <summary>
        /// LastSnapshot is set before the event fires, so a handler that reads it already sees the
        /// new snapshot.
        /// </summary>
        public void Publish(DriverSnapshot s)
        {
            LastSnapshot = s;
            SnapshotUpdated?.Invoke(s);
        }

        public EndpointOpenConfig LastEndpoint { get; } = new EndpointOpenConfig.Serial("COM3", 38400, 300, 300, true, true);
        public ConnectDriverSessionSnapshot CurrentConnectResult { get; } = new(DriverKind.MC200, Fw,
            new DriverConnectionSnapshot(1, 1, 131072, MotorSensorTypeSetting.Default, 0, 0, 20));
        public IReadOnlyList<string> CurrentParameterList => Array.Empty<string>();
        public ICommandTransport CommandTransport => null!;
        public IDriverPort CurrentDriverPort => null!;
        public FirmwareVersion RoutingFirmwareVersion => Fw;
        public DriverKind RoutingDriverKind => DriverKind.MC200;
        public int RoutingDriverFirmCode => Fw.ToDriverFirmCode();
        public DriverFirmwareBranch RoutingFirmwareBranch => ResolveBranch(Fw);
        public int RoutingFirmwareMain => Fw.Main;
        public bool IsStreamingSuppressed => false;
        public bool IsHighSpeedStreamingLeased => false;
        public bool IsProgramRunningLeased => false;
        public bool IsLowSpeedGraphActive => false;
        public bool IsDeveloperModeEnabled => false;

        /// <summary>
        /// The catalog contexts are built from the same fixed firmware and MC200 kind that the
        /// routing properties report.
        /// </summary>
        public void BuildParameterCatalogContexts(out DriverKind kind, out ParameterSkipCatalog.ScanContext scanCtx, out ParameterInfoCatalog_Fw300.ParameterInfoContext infoCtx)
        {
            kind = DriverKind.MC200;
            scanCtx = new ParameterSkipCatalog.ScanContext(Fw, 0, RoutingDriverFirmCode, false, 1);
            infoCtx = new ParameterInfoCatalog_Fw300.ParameterInfoContext(RoutingDriverFirmCode, 1, Fw, 0, false);
        }

        public bool StreamingRequested => true;
        public event EventHandler<bool>? OnlineStateChanged;
        public event EventHandler<bool>? StreamingStateChanged;
        public event EventHandler<DriverSampleRaw>? SampleReceived;
        public Task EnsureStreamingAsync(CancellationToken ct = default) => Task.CompletedTask;
        public Task StopStreamingAsync(CancellationToken ct = default) => Task.CompletedTask;
        public ValueTask DisposeAsync() => default;

        public event Action<DriverSnapshot>? SnapshotUpdated;
        /// <summary>
        /// Until the first Publish, the feed holds a seed snapshot stamped with the time of
        /// construction.
        /// </summary>
        public DriverSnapshot LastSnapshot { get; private set; } = DriverSnapshot.CreateSeed(DateTime.UtcNow);
        /// <summary>
        /// The override returns this object, and its Dispose does nothing, so ending the override
        /// has no effect.
        /// </summary>
        public IDisposable BeginInposRangeOverride(int inposRange) => this;
        public bool IsHighSpeedGraphActive => false;
        public bool IsHighSpeedInPositionActive => false;
        public void Dispose() { }
    }
}
