using System.IO;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

// Wizard > COM: the dialog's view model lists the ports, RequestConnect hands the Serial config to
// the main window, which connects the session; the header reads the session's texts and a good
// connect is remembered in last_serial_config.txt. The user's own file is kept aside.
public sealed class ComConnectionTests : IDisposable
{
    private readonly string _path = AppDataPaths.LastSerialConfigFile;
    private readonly string? _saved;

    public ComConnectionTests()
    {
        _saved = File.Exists(_path) ? File.ReadAllText(_path) : null;
        File.Delete(_path);
    }

    public void Dispose()
    {
        File.Delete(_path);
        if (_saved != null) File.WriteAllText(_path, _saved);
    }

    private sealed class Ports(params string[] names) : IEndpointDiscovery
    {
        public IReadOnlyList<SerialPortInfo> FindAll(EndpointKind kind = EndpointKind.Serial)
            => names.Select(n => new SerialPortInfo(n, n)).ToArray();
    }

    private static async Task<EndpointOpenConfig.Serial?> PickAndConnectAsync(ComConnectionViewModel vm, string port)
    {
        await vm.RefreshPortsAsync(CancellationToken.None);
        vm.SelectedPort = vm.Ports.Single(p => p.PortName == port);
        EndpointOpenConfig.Serial? requested = null;
        vm.ConnectionRequested += (_, cfg) => requested = cfg;
        vm.RequestConnect();
        return requested;
    }

    [Fact]
    public async Task Connect_fills_the_header_texts_and_the_good_port_comes_first_next_time()
    {
        using var device = new DeviceStandIn("3.03.02");
        string link = device.SerialLink().PortName;
        var vm = new ComConnectionViewModel(new Ports("/dev/ttyS0", link));
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());

        var cfg = (await PickAndConnectAsync(vm, link))!;
        Assert.Equal(38400, cfg.BaudRate);
        Assert.True(await session.ConnectAsync(cfg, PostConnectReadMode.Minimal));
        vm.RememberSuccessfulConnection(cfg);

        Assert.Equal(link, session.CurrentEndpointText);
        Assert.Equal("38400", session.CurrentLinkText);
        Assert.Equal("3.03.02", session.CurrentFirmwareText);
        Assert.Equal("MC-200-7220", session.CurrentDriverText);
        Assert.Equal("MDS-1312-10KE", session.CurrentMotorDisplayText);

        var next = new ComConnectionViewModel(new Ports("/dev/ttyS0", link));
        await next.RefreshPortsAsync(CancellationToken.None);
        Assert.Equal(link, next.Ports[0].PortName);
        Assert.Same(next.Ports[0], next.SelectedPort);
    }

    // The stand-in is gone: the session reports why, which the main window shows in its warning
    // before bringing the wizard back; nothing is remembered.
    [Fact]
    public async Task Failed_connect_reports_the_session_error()
    {
        string link;
        using (var device = new DeviceStandIn("3.03.02")) link = device.SerialLink().PortName;
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        string error = "";
        session.ErrorOccurred += (_, msg) => error = msg;

        Assert.False(await session.ConnectAsync(new EndpointOpenConfig.Serial(link, 38400, 300, 300, true, true), PostConnectReadMode.Minimal));
        Assert.True(error.Contains(link), error);
        Assert.Null(session.CurrentConnectResult);
    }

    // The dialog's input checks: no port picked is refused with its message, an unknown baud
    // rate is sent as 38400.
    [Fact]
    public void No_port_is_refused_and_an_unknown_baud_becomes_38400()
    {
        var vm = new ComConnectionViewModel(new Ports());
        string? refused = null;
        EndpointOpenConfig.Serial? requested = null;
        vm.ValidationFailed += (_, msg) => refused = msg;
        vm.ConnectionRequested += (_, cfg) => requested = cfg;

        vm.RequestConnect();
        Assert.Equal(AppText.Err_Connect_ComPortNotSelected, refused);
        Assert.Null(requested);
        Assert.False(vm.CanConnect);

        vm.SelectedPort = new SerialPortInfo("/dev/ttyS0", "");
        vm.SelectedBaud = 14400;
        vm.RequestConnect();
        Assert.Equal(38400, requested!.BaudRate);
    }

    // File > New connection: the second window's session comes from the same pool, and its COM
    // list leaves out the port the first window is connected to; removing one session (closing
    // its window) leaves the other.
    [Fact]
    public async Task New_window_hides_the_port_in_use_and_closing_one_leaves_the_other()
    {
        using var device = new DeviceStandIn("3.03.02");
        string link = device.SerialLink().PortName;
        await using var pool = new ConnectionSessionPool(() => new ConnectionSession(new SystemSerialPortDiscovery()));
        var first = pool.AddDetached();
        var second = pool.AddDetached();
        Assert.True(pool.TryGet(first, out var firstSession, out _));

        var cfg = (await PickAndConnectAsync(new ComConnectionViewModel(new Ports(link)), link))!;
        Assert.True(await firstSession!.ConnectAsync(cfg, PostConnectReadMode.Minimal));

        var secondVm = new ComConnectionViewModel(new Ports("/dev/ttyS0", link), () => pool.GetConnectedPortNames(second));
        await secondVm.RefreshPortsAsync(CancellationToken.None);
        Assert.Equal("/dev/ttyS0", string.Join(",", secondVm.Ports.Select(p => p.PortName)));

        await pool.RemoveAsync(second);
        Assert.Equal(first, pool.SessionIds.Single());
        Assert.NotNull(firstSession.CurrentConnectResult);
    }
}
