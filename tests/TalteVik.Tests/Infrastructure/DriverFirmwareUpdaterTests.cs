using System.Globalization;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Drivers;
using Xunit;

namespace TalteVik.Tests.Infrastructure;

public class DriverFirmwareUpdaterTests
{
    // MC200 user update as FirmUpdateViewModel runs it, against the device stand-in over a pty:
    // send $Update, then the 0x78/0x74 handshake and XMODEM-CRC; the driver ends up with the image
    // (its checksum parameter 428 is the image's 16-bit sum).
    [Fact]
    public async Task Mc200_user_update_writes_the_image_to_the_driver()
    {
        using var device = new DeviceStandIn("3.03.02");
        var ep = device.SerialLink();
        var image = new byte[1000];
        new Random(7).NextBytes(image);
        image[^1] = 0x55;
        var bin = Path.Combine(Path.GetTempPath(), "taltevik-fw-" + Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(bin, image);
        try
        {
            var updater = new DriverFirmwareUpdater();

            var enter = await updater.Mc200_EnterUpdateModeAsync(new Mc200EnterUpdateModeRequest(ep, 427));
            Assert.True(enter.Success, enter.Message);

            var res = await updater.Mc200_UserWriteAsync(new Mc200UserUpdateRequest(ep, bin, 10000));
            Assert.True(res.Success, res.Message);

            // The driver stores the image right after its last ACK, so the checksum may lag a little.
            var sum16 = image.Aggregate(0, (s, b) => (s + b) & 0xFFFF).ToString(CultureInfo.InvariantCulture);
            Assert.True(await Socat.WaitUntil(() => device.Host.Core.Handle("428").Text == sum16));
        }
        finally
        {
            File.Delete(bin);
        }
    }
}
