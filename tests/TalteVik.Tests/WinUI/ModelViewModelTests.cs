using System.Globalization;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinUI.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class ModelViewModelTests
{
    // The Model job: a motor chosen by series and size resolves its catalog spec for the connected
    // firmware; speeds and (Auto) gains are derived from it and the apply request carries them.
    [Fact]
    public void Chosen_motor_derives_speeds_and_auto_gains_into_the_apply_request()
    {
        var fw = new FirmwareVersion(3, 3, 1);
        var session = new ConnectionSession(new SystemSerialPortDiscovery());
        session.SetRoutingFirmwareOverride(fw);
        var sensor = default(MotorSensorTypeSetting) with { Encoder = SensorType.Incremental };
        var snap = new ConnectDriverSessionSnapshot(DriverKind.MC200, fw,
            new DriverConnectionSnapshot(0, 65535, 131072, sensor, 0, 0, 0));
        var vm = new ModelViewModel(session, session, null!, snap);
        Assert.True(MotorSpecCatalog.TryGetModelEntry(3, out var entry));
        Assert.True(MotorSpecCatalog.TryResolve(fw, 3, SensorType.Incremental, out var spec));

        vm.SetMotorSeriesFromUi(entry!.Series);
        vm.SetMotorSizeFromUi(entry.Size);
        vm.UpdateMotorSpecFromSelection();
        vm.SetGainAutoFlagsFromUi(true, true, true, true, true);

        var d = spec!.Defaults;
        var gains = GainCalculator.Compute(spec.Electrical, spec.Mechanical,
            d.CurrentLoopBandwidthHz, d.VelocityLoopBandwidthHz, d.PositionLoopBandwidthHz, d.InertiaRatio);
        int max = spec.Limits.EncoderMaxRpm;
        int danger = spec.Limits.DangerSpeedRpm > max ? spec.Limits.DangerSpeedRpm : (int)System.Math.Round(max * 1.1, System.MidpointRounding.AwayFromZero);
        Assert.Equal(3, vm.MotorModelNoResolved);
        Assert.Equal(max.ToString(CultureInfo.InvariantCulture), vm.MaximumOperatingSpeedText);
        Assert.Equal(danger.ToString(CultureInfo.InvariantCulture), vm.CriticalSpeedText);
        Assert.Equal(gains.CurrentKp.ToString(CultureInfo.InvariantCulture), vm.CurrentProportionalGainText);
        Assert.Equal(gains.SpeedKi.ToString(CultureInfo.InvariantCulture), vm.VelocityIntegralGainText);

        var req = vm.BuildApplyRequest(doInitialization: false);
        Assert.Equal(3, req.TargetMotorModelNo);
        Assert.Equal(max, req.TargetRotSpeed);
        Assert.Equal(danger, req.TargetDangerSpeed);
        Assert.Equal(vm.PositionProportionalGainText, req.GainP_Kp);

        // The interface combo: a profile that locks command and method keeps its own mode, and
        // one that does not takes the control method chosen beside it (the view passes External).
        vm.SetDriverInterfaceFromUi(AppText.DriverIf_Profile_Usb_Speed, 3, 0, false);
        Assert.Equal(OperationModeCodec.Encode(new OperationModeSetting(CommandSource.InternalCommand, ControlMethod.Speed)), vm.OperationMode100);
        vm.SetDriverInterfaceFromUi(AppText.DriverIf_Profile_EtherCat, 3, 1, false);
        Assert.Equal(OperationModeCodec.Encode(new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Speed)), vm.OperationMode100);
    }

    // Apply to driver on the serial stand-in: $Z, power reset 1, the model writes, $S, power reset 2
    // (the power is cut and restored at each request, as the person does), then reconnected; the
    // driver keeps the chosen motor after its power cycles.
    [Fact]
    public async Task Apply_writes_the_chosen_motor_through_two_power_resets()
    {
        using var device = new DeviceStandIn("3.03.02");
        var link = device.SerialLink();
        // The reconnect waits until the port is listed again; the pty link lives outside /dev.
        await using var session = new ConnectionSession(new LinkDiscovery(link.PortName));
        Assert.True(await session.ConnectAsync(link, PostConnectReadMode.Minimal));
        var vm = new ModelViewModel(session, session, session.StreamingWorker, session.CurrentConnectResult!);
        Assert.Equal(1, session.CurrentConnectResult!.Connection.MotorModelNo);
        Assert.True(MotorSpecCatalog.TryGetModelEntry(2, out var entry));
        vm.SetMotorSeriesFromUi(entry!.Series);
        vm.SetMotorSizeFromUi(entry.Size);
        vm.UpdateMotorSpecFromSelection();

        int resets = 0;
        var progress = new Progress<ApplyModelSettingsProgress>(p =>
        {
            if (p.PopupKind != ApplyModelPopupKind.PowerResetRequest) return;
            Interlocked.Increment(ref resets);
            _ = Task.Run(async () => { device.Host.PowerOff(); await Task.Delay(800); device.Host.PowerOn(); device.SerialLink(); });
        });
        var (ok, error) = await vm.RunApplyAsync(doInit: true, progress, default);

        Assert.True(ok, error);
        Assert.Equal(2, resets);
        Assert.Equal(entry.ModelNo.ToString(CultureInfo.InvariantCulture), device.Host.Core.Handle("1").Text);
        Assert.Equal(entry.ModelNo, session.CurrentConnectResult!.Connection.MotorModelNo);
    }

    private sealed class LinkDiscovery(string path) : IEndpointDiscovery
    {
        public IReadOnlyList<SerialPortInfo> FindAll(EndpointKind kind) =>
            File.Exists(path) ? new[] { new SerialPortInfo(path, path) } : Array.Empty<SerialPortInfo>();
    }
}
