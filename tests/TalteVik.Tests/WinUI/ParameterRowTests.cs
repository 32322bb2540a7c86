using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.WinForms.ViewModels;
using Xunit;

namespace TalteVik.Tests.WinUI;

public class ParameterRowTests
{
    // The parameter view offline (as the main window leaves the session) on a typed firmware,
    // 3.02.05 unless given: rows come from the Fw300 catalog.
    internal static async Task<ParameterViewModel> OfflineViewModelAsync(string firmware = "3.02.05")
    {
        var session = new ConnectionSession(new SystemSerialPortDiscovery());
        session.SetConnectedOnlineForUi(false);
        Assert.True(FirmwareVersion.TryParse(firmware, out var fw));
        session.SetRoutingFirmwareOverride(fw);
        var vm = new ParameterViewModel(new ParameterEditingService(session, session), session, session, session);
        await vm.InitializeAsync(CancellationToken.None);
        return vm;
    }

    // The grid and the Enter-to-send path commit a value only when the row accepts it: an
    // integer inside the catalog range of the parameter (No.0 SENSOR_TYPE: 0..63). Text the user
    // left unchanged is no edit: a blank row (offline, before a read) passes when the grid
    // validates it on focus.
    [Theory]
    [InlineData("1", " 5 ", true)]
    [InlineData("1", "63", true)]
    [InlineData("1", "64", false)]
    [InlineData("1", "-1", false)]
    [InlineData("1", "", false)]
    [InlineData("1", "1.5", false)]
    [InlineData("", "", true)]
    public async Task Row_validates_candidate_against_catalog_range(string current, string text, bool ok)
    {
        var row = (await OfflineViewModelAsync()).FindRow(0)!;
        row.SetFromDevice(current, markDirty: false);

        Assert.Equal(ok, row.TryValidateCandidateText(text, out var message));
        Assert.Equal(ok, message.Length == 0);
    }

    // A disconnect or a language switch updates each row in place: the grid's binding list gets
    // item changes, not a whole-list reset per row (700 resets kept the UI thread too busy to
    // start a firmware update).
    [Fact]
    public async Task Row_reset_and_language_refresh_change_the_item_not_the_list()
    {
        var row = (await OfflineViewModelAsync()).FindRow(0)!;
        var list = new System.ComponentModel.BindingList<ParameterRowVm> { row };
        var changes = new List<System.ComponentModel.ListChangedType>();
        list.ListChanged += (_, e) => changes.Add(e.ListChangedType);

        row.ResetForDisconnect(false);
        row.RefreshLanguage();

        Assert.NotEmpty(changes);
        Assert.All(changes, c => Assert.Equal(System.ComponentModel.ListChangedType.ItemChanged, c));
    }

    // Alarm history 420-428 is reported by the driver and never sent; ordinary settings are
    // writable.
    [Theory]
    [InlineData(420, true)]
    [InlineData(428, true)]
    [InlineData(103, false)]
    [InlineData(0, false)]
    public async Task Rows_are_read_only_by_the_editability_catalog(int canonical, bool readOnly)
    {
        var row = (await OfflineViewModelAsync()).FindRow(canonical)!;

        Assert.Equal(readOnly, row.IsReadOnly);
    }

    // An edit makes the row dirty and is checked at once; accepting it (after a send) makes the
    // new value the baseline.
    [Fact]
    public async Task Edited_value_is_dirty_with_error_until_valid_and_accepted()
    {
        var row = (await OfflineViewModelAsync()).FindRow(0)!;
        row.SetFromDevice("1", markDirty: false);

        row.Value = "x";
        Assert.True(row.IsDirty);
        Assert.Equal(AppText.Err_Parameter_NotNumeric, row.Error);

        row.Value = "3";
        Assert.Null(row.Error);
        row.AcceptChanges();
        Assert.False(row.IsDirty);
    }

    // The operation mode (No.100) with the internal command source fixes the high interface
    // (No.101), so its cell is locked; an external source frees it.
    [Theory]
    [InlineData("0", true)]
    [InlineData("2", true)]
    [InlineData("30", false)]
    public async Task High_interface_is_locked_by_internal_operation_mode(string opMode, bool locked)
    {
        var vm = await OfflineViewModelAsync();
        vm.FindRow(100)!.SetFromDevice(opMode, markDirty: false);

        Assert.Equal(locked, vm.IsHighInterfaceLockedNow());
    }
}
