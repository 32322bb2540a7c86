using System.Diagnostics;
using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Drivers;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinUI.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class FirmUpdateViewModelTests
{
    // MC200 user update on a port whose device never answers (a pty whose far end nobody reads):
    // the flow ends with a failed result (no versions), the view model is idle again and the
    // session scope taken at the start is given back.
    [Fact]
    public async Task Mc200_update_fails_and_gives_the_session_back_when_the_device_does_not_answer()
    {
        var dir = Path.Combine(Path.GetTempPath(), "taltevik-silent-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var link = Path.Combine(dir, "ttyDEV");
        var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={link} pty,raw,echo=0,link={link}-far") { UseShellExecute = false })!;
        try
        {
            Assert.True(await Socat.WaitUntil(() => File.Exists(link)));
            var bin = Path.Combine(dir, "fw.bin");
            File.WriteAllBytes(bin, new byte[300]);
            int started = 0, ended = 0, resetPrompts = 0;
            var vm = new FirmUpdateViewModel(new DriverFirmwareUpdater(), new EndpointOpenConfig.Serial(link, 38400, 300, 300, true, true),
                DriverKind.MC200, () => { started++; return Task.CompletedTask; }, () => { ended++; return Task.CompletedTask; });

            var res = await vm.StartUserUpdateAsync(bin, null, null, () => { resetPrompts++; return Task.CompletedTask; }, () => Task.FromResult<string?>(null));

            Assert.False(res.Success);
            Assert.Null(res.FirmwareBefore);
            Assert.Equal(AppText.Footer_FirmwareUpdateFailed, vm.StatusText);
            Assert.False(vm.IsBusy);
            Assert.Equal((1, 1, 1), (started, ended, resetPrompts));
        }
        finally
        {
            try { socat.Kill(); socat.WaitForExit(1000); } catch (InvalidOperationException) { }
            socat.Dispose();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    // A successful MC200 user update on the device stand-in whose power-reset prompt fails: the
    // end hook still runs, so the session taken at the start is given back.
    [Fact]
    public async Task Mc200_update_gives_the_session_back_when_the_power_reset_prompt_fails()
    {
        using var device = new DeviceStandIn("3.03.02");
        var bin = Path.Combine(Path.GetTempPath(), "taltevik-fw-" + Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(bin, new byte[1000]);
        try
        {
            int ended = 0;
            var vm = new FirmUpdateViewModel(new DriverFirmwareUpdater(), device.SerialLink(), DriverKind.MC200,
                () => Task.CompletedTask, () => { ended++; return Task.CompletedTask; });

            var res = await vm.StartUserUpdateAsync(bin, null, null, () => Task.CompletedTask, () => Task.FromResult<string?>(null),
                requestPowerResetAfterAsync: () => throw new InvalidOperationException("prompt failed"));

            Assert.True(res.Success, res.Message);
            Assert.Equal(1, ended);
        }
        finally
        {
            File.Delete(bin);
        }
    }
}
