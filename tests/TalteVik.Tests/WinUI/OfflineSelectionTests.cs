using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinForms.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

// Wizard > Offline with a typed firmware: the main window takes the session offline and makes the
// typed version the routing override; the Parameter view then opens on that firmware's family
// and catalog (MC110 numbering below 3.00, Fw300 rows from 3.00 on).
public class OfflineSelectionTests
{
    [Theory]
    [InlineData(" 2.20 ", DriverKind.MC110, 220)]
    [InlineData("4.01", DriverKind.MC300, 401)]
    public async Task Typed_firmware_routes_the_parameter_view(string typed, DriverKind kind, int main)
    {
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        session.SetConnectedOnlineForUi(false);
        session.SetRoutingFirmwareOverride(FirmwareVersion.TryParse(typed, out var fw) ? fw : null);

        var vm = new ParameterViewModel(new ParameterEditingService(session, session), session, session, session);
        await vm.InitializeAsync(CancellationToken.None);

        Assert.Equal(kind, session.RoutingDriverKind);
        Assert.Equal(main, vm.RoutingFirmwareMain);
        Assert.NotEmpty(vm.AllRows);
    }
}
