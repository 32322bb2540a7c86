using System.Globalization;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Drivers;
using Xunit;

namespace TalteVik.Tests.Infrastructure;

public class DriverFirmwareUpdaterMc300Tests
{
    // MC300 firmware update job: the embedded setup program goes to the boot port, the port the
    // setup program opens takes the image as WriteFlash chunks; the driver keeps the image's
    // checksum (428) once it restarts.
    [Fact]
    public async Task Usb_boot_setup_then_write_flash_stores_the_image()
    {
        using var device = new DeviceStandIn("4.01");
        var boot = device.SerialLink();
        var image = new byte[9000];
        new Random(3).NextBytes(image);
        var bin = Path.Combine(Path.GetTempPath(), "taltevik-fw300-" + Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(bin, image);
        try
        {
            var updater = new DriverFirmwareUpdater();
            Assert.True(await updater.Mc300_UsbBootTransferSetupAsync(new Mc300UsbBootSetupTransferRequest(boot.PortName)));
            Assert.True(await Socat.WaitUntil(() => File.Exists(device.WriteLink)));

            var res = await updater.Mc300_WriteFlashAsync(new Mc300WriteFlashRequest(device.WriteLink, bin));
            Assert.True(res.Success, res.Message);

            var sum16 = image.Aggregate(0, (s, b) => (s + b) & 0xFFFF).ToString(CultureInfo.InvariantCulture);
            Assert.True(await Socat.WaitUntil(() => device.Host.Core.Handle("428").Text == sum16, 5000));
        }
        finally
        {
            File.Delete(bin);
        }
    }
}
