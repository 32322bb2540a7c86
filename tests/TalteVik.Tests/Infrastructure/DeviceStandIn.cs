using System.Diagnostics;
using TalteVik.DeviceStub;
using TalteVik.Domain.ValueObjects.Transports;

namespace TalteVik.Tests.Infrastructure;

/// <summary>
/// Runs the device stand-in (stubs/DeviceStub) in-process on a free TCP port; SerialLink bridges it
/// to a pty with socat, as stubs/run-device.sh does for the app.
/// </summary>
internal sealed class DeviceStandIn : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "taltevik-dev-" + Guid.NewGuid().ToString("N"));
    private Process? _socat;

    public DeviceStandIn(string firmware)
    {
        Host = new DeviceHost(new DeviceOptions { Port = 0, Firmware = firmware, StateDir = _dir, Quiet = true, WriteLink = WriteLink },
            new DeviceLog(Path.Combine(_dir, "device.log"), quiet: true));
        Host.Start();
    }

    public DeviceHost Host { get; }

    /// <summary>The pty the MC300 setup program makes appear for its WriteFlash port.</summary>
    public string WriteLink => Path.Combine(_dir, "ttyWRITE");

    public EndpointOpenConfig.Tcp Tcp => new("127.0.0.1", Host.Port, 300, 300, true);

    public EndpointOpenConfig.Serial SerialLink()
    {
        _socat = Socat.Bridge(Host.Port, Path.Combine(_dir, "ttyDEV"));
        return new EndpointOpenConfig.Serial(Path.Combine(_dir, "ttyDEV"), 38400, 300, 300, true, true);
    }

    public void Dispose()
    {
        Host.Dispose();
        Socat.Stop(_socat, Path.Combine(_dir, "ttyDEV"));
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}

internal static class Socat
{
    /// <summary>socat connects to the TCP port first, then makes the pty link.</summary>
    public static Process Bridge(int tcpPort, string link)
    {
        var p = Process.Start(new ProcessStartInfo("socat", $"tcp:127.0.0.1:{tcpPort} pty,raw,echo=0,link={link}") { UseShellExecute = false })!;
        for (int i = 0; i < 100 && !File.Exists(link); i++) Thread.Sleep(20);
        return p;
    }

    /// <summary>socat ends by itself once its TCP side closes; killed, it leaves the link behind.</summary>
    public static void Stop(Process? p, string link)
    {
        if (p == null) return;
        if (!p.WaitForExit(1000))
        {
            try { p.Kill(); p.WaitForExit(1000); } catch (InvalidOperationException) { }
            File.Delete(link);
        }
        p.Dispose();
    }

    public static async Task<bool> WaitUntil(Func<bool> condition, int timeoutMs = 3000)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > timeoutMs) return false;
            await Task.Delay(20);
        }
        return true;
    }
}
