using System.Diagnostics;
using System.Globalization;
using TalteVik.DeviceStub;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Drivers;
using Xunit;

namespace TalteVik.Tests.Infrastructure;

public class DriverFirmwareUpdaterTests
{
    // MC200 user update as FirmUpdateViewModel runs it, against the device stand-in over a pty:
    // send $Update, then the 0x78/0x74 handshake and XMODEM-CRC; the driver ends up
    // with the image (its checksum parameter 428 is the image's 16-bit sum).
    [Fact]
    public async Task Mc200_user_update_writes_the_image_to_the_driver()
    {
        var dir = Path.Combine(Path.GetTempPath(), "taltevik-fw-" + Guid.NewGuid().ToString("N"));
        var host = new DeviceHost(new DeviceOptions { Port = 0, Firmware = "3.03.02", StateDir = dir, Quiet = true },
            new DeviceLog(Path.Combine(dir, "device.log"), quiet: true));
        host.Start();
        var link = Path.Combine(dir, "ttyDEV");
        // socat connects to the stand-in first, then makes the pty link (as stubs/run-device.sh).
        var socat = Process.Start(new ProcessStartInfo("socat", $"tcp:127.0.0.1:{host.Port} pty,raw,echo=0,link={link}") { UseShellExecute = false })!;
        try
        {
            for (int i = 0; i < 100 && !File.Exists(link); i++) Thread.Sleep(20);
            var ep = new EndpointOpenConfig.Serial(link, 38400, 300, 300, true, true);
            var image = new byte[1000];
            new Random(7).NextBytes(image);
            image[^1] = 0x55;
            var bin = Path.Combine(dir, "fw.bin");
            File.WriteAllBytes(bin, image);
            var updater = new DriverFirmwareUpdater();

            var enter = await updater.Mc200_EnterUpdateModeAsync(new Mc200EnterUpdateModeRequest(ep, 427));
            Assert.True(enter.Success, enter.Message);

            var res = await updater.Mc200_UserWriteAsync(new Mc200UserUpdateRequest(ep, bin, 10000));
            Assert.True(res.Success, res.Message);

            // The driver stores the image right after its last ACK, so the checksum may lag a little.
            var sum16 = image.Aggregate(0, (s, b) => (s + b) & 0xFFFF).ToString(CultureInfo.InvariantCulture);
            var sw = Stopwatch.StartNew();
            while (host.Core.Handle("428").Text != sum16 && sw.ElapsedMilliseconds < 3000) await Task.Delay(20);
            Assert.Equal(sum16, host.Core.Handle("428").Text);
        }
        finally
        {
            try { if (!socat.HasExited) { socat.Kill(); socat.WaitForExit(2000); } } catch (InvalidOperationException) { }
            socat.Dispose();
            host.Dispose();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
