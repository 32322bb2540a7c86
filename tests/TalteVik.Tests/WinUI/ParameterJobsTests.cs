using System.Globalization;
using System.Reflection;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Sessions;
using TalteVik.Infrastructure.Transports.Serial;
using TalteVik.Tests.Infrastructure;
using TalteVik.WinForms.ViewModels;
using TalteVik.WinForms.Views;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Services;
using Xunit;
using static TalteVik.Tests.WinUI.ParameterRowTests;

namespace TalteVik.Tests.WinUI;

// Parameter view jobs on the serial stand-in (MC200 3.03.02), through the view model and editing
// service the main window builds for the view (ShowParameterViewAsync) and the text file I/O the
// File menu calls. The stand-in's own table shows what each job wrote.
public class ParameterJobsTests
{
    // Connects as the COM wizard does, builds the view's model and waits for the full read it
    // starts to fill every row.
    private static async Task<ParameterViewModel> OpenAsync(DeviceStandIn device, ConnectionSession session)
    {
        Assert.True(await session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Minimal));
        var vm = new ParameterViewModel(new ParameterEditingService(session, session), session, session, session);
        await vm.InitializeAsync(CancellationToken.None);
        Assert.True(await Socat.WaitUntil(() => vm.AllRows.All(r => r.IsReservedByMaker || r.Value!.Length > 0), 20000));
        return vm;
    }

    private static string Value(DeviceStandIn device, int no) => device.Host.Core.Handle(no.ToString(CultureInfo.InvariantCulture)).Text!;

    private static void SetValue(DeviceStandIn device, int no, int value) => device.Host.Core.Handle(FormattableString.Invariant($"{no}={value}"));

    // The view opens on the connected firmware's catalog with the driver's values, and a full read
    // leaves no row changed (the operation mode no longer fills row 101 ahead of its own value).
    [Fact]
    public async Task View_opens_on_the_connected_catalog_with_driver_values()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        Assert.Equal(303, vm.RoutingFirmwareMain);
        Assert.Equal(Value(device, 202), vm.FindRow(202)!.Value);
        Assert.Equal(Value(device, 101), vm.FindRow(101)!.Value);
        Assert.False(vm.AllRows.Any(r => r.IsDirty));
    }

    // Enter on a value cell sends that row only; the row is then clean.
    [Fact]
    public async Task Enter_writes_the_selected_row()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        var row = vm.Selected = vm.FindRow(202)!;
        row.Value = "360";

        await vm.WriteSelectedAsync(CancellationToken.None);

        Assert.Equal("360", Value(device, 202));
        Assert.False(row.IsDirty);
    }

    // F5 reads the selected row from the driver.
    [Fact]
    public async Task F5_reads_the_selected_row()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        vm.Selected = vm.FindRow(203);
        SetValue(device, 203, 1234);

        await vm.ReadSelectedAsync(CancellationToken.None);

        Assert.Equal("1234", vm.Selected.Value);
    }

    // [Update] reads every row again.
    [Fact]
    public async Task Update_reads_all_rows()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        SetValue(device, 14, 3301);
        SetValue(device, 204, 30);

        Assert.True(await vm.ReadAllAsync(CancellationToken.None, forceReload: true));

        Assert.Equal("3301", vm.FindRow(14)!.Value);
        Assert.Equal("30", vm.FindRow(204)!.Value);
    }

    // [Transfer] writes the changed rows; a blank row stops it before anything is sent.
    [Fact]
    public async Task Transfer_writes_changed_rows_and_a_blank_row_aborts_it()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        vm.FindRow(203)!.Value = "1300";
        vm.FindRow(204)!.Value = "";

        await vm.WriteAllAsync(null, CancellationToken.None);
        Assert.Equal("1000", Value(device, 203));
        Assert.Equal(string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_TransferAborted_Error_Format, 204, AppText.Err_Parameter_NotNumeric), vm.StatusText);

        vm.FindRow(204)!.Value = "25";
        await vm.WriteAllAsync(null, CancellationToken.None);
        Assert.Equal("1300", Value(device, 203));
        Assert.Equal("25", Value(device, 204));
        Assert.False(vm.AllRows.Any(r => r.IsDirty));
    }

    // [Save] sends what is still unsent, then $S: the value survives the driver's power cycle. A
    // blank row stops the send, and then the save too, with the abort message left standing.
    [Fact]
    public async Task Save_stores_the_parameters_in_the_driver()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        vm.FindRow(205)!.Value = "90";
        var kept204 = vm.FindRow(204)!.Value;
        vm.FindRow(204)!.Value = "";
        await vm.SaveParametersAsync(CancellationToken.None);
        Assert.Equal(string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_TransferAborted_Error_Format, 204, AppText.Err_Parameter_NotNumeric), vm.StatusText);
        vm.FindRow(204)!.Value = kept204;

        await vm.SaveParametersAsync(CancellationToken.None);
        device.Host.Core.PowerOn();

        Assert.Equal("90", Value(device, 205));
    }

    // File > Save parameter file: a Created: header and one #No,value line per row.
    [Fact]
    public async Task Parameter_file_save_writes_header_and_numbered_lines()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        var path = Path.GetTempFileName();
        try
        {
            await ParameterTextFileIo.ExportCurrentDriverParametersToTextAsync(session, session, path, vm.GetAllCanonicalNos(), null, CancellationToken.None);

            var lines = File.ReadAllLines(path);
            Assert.True(DateTime.TryParseExact(lines[0], "'Created: 'MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
            Assert.True(lines.Contains("#202," + Value(device, 202)));
            Assert.Equal(vm.AllRows.Count, lines.Length - 1);
        }
        finally { File.Delete(path); }
    }

    // File > Load parameter file online: only the values that differ are written to the driver.
    [Fact]
    public async Task Parameter_file_load_writes_the_differing_values()
    {
        using var device = new DeviceStandIn("3.03.02");
        await using var session = new ConnectionSession(new SystemSerialPortDiscovery());
        var vm = await OpenAsync(device, session);

        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "Created: 01/02/2024 10:00:00\n#202," + Value(device, 202) + "\n#203,1500\n");

            var result = await ParameterTextFileIo.ImportAndWriteAsync(session, session, path, null, CancellationToken.None);

            Assert.Equal("203", string.Join(",", result.ChangesByCanonical.Keys));
            Assert.Equal("1500", Value(device, 203));
        }
        finally { File.Delete(path); }
    }
}

// Tests that make WinForms controls run alone: Mono's X11 driver serves every UI thread, and the
// test host crashed when two of them started at once.
[CollectionDefinition(nameof(WinFormsCollection), DisableParallelization = true)]
public sealed class WinFormsCollection { }

// The Parameter view itself, on the serial stand-in.
[Collection(nameof(WinFormsCollection))]
public class ParameterViewSessionTests
{
    // A view opened offline stays through a connect to the same target: its Read, Transfer, Save
    // and Init buttons follow the session on, and off again at the disconnect.
    [Fact]
    public void Kept_view_turns_its_actions_on_and_off_with_the_session()
    {
        using var device = new DeviceStandIn("3.03.02");
        var session = new ConnectionSession(new SystemSerialPortDiscovery());
        session.SetConnectedOnlineForUi(false);
        session.SetRoutingFirmwareOverride(FirmwareVersion.TryParse("3.03.02", out var fw) ? fw : null);
        // The view model and the view's load post to this thread, as to the main window's UI thread.
        var ui = new ThisThreadContext();
        SynchronizationContext.SetSynchronizationContext(ui);
        var vm = new ParameterViewModel(new ParameterEditingService(session, session), session, session, session);
        using var view = new ParameterView(vm);
        SynchronizationContext.SetSynchronizationContext(ui);
        view.Show();
        var read = (System.Windows.Forms.Button)view.GetType().GetField("btnUpdate", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)!;
        Assert.True(Pump(() => (bool)view.GetType().GetField("_viewReadyForParamCtrl", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)!));
        Assert.False(read.Enabled);

        var connect = Task.Run(() => session.ConnectAsync(device.SerialLink(), PostConnectReadMode.Minimal));
        Assert.True(Pump(() => connect.IsCompleted, 20000) && connect.Result);
        Assert.True(Pump(() => read.Enabled));

        var disconnect = Task.Run(() => session.DisconnectAsync());
        Assert.True(Pump(() => disconnect.IsCompleted && !read.Enabled));
        Task.Run(() => session.DisposeAsync().AsTask()).Wait();
    }

    // Mono's WindowsFormsSynchronizationContext, installed by each new control, posts to the
    // thread that first made one, under parallel tests another test's; this one posts here.
    private sealed class ThisThreadContext : SynchronizationContext
    {
        private readonly System.Windows.Forms.Control _control = new();

        public ThisThreadContext() => _ = _control.Handle;

        public override void Post(SendOrPostCallback d, object? state) => _control.BeginInvoke(d, state);
    }

    private static bool Pump(Func<bool> condition, int timeoutMs = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition() && DateTime.UtcNow < until)
        {
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(10);
        }
        return condition();
    }
}

// Jobs of the Parameter view that need no driver: offline file load and the MyList file.
public class ParameterOfflineJobsTests
{
    // Category and interface combos: only rows of the category, and of the interface, stay
    // visible (rows without an interface, such as the maker-reserved ones, drop out).
    [Fact]
    public async Task Filter_keeps_rows_of_the_category_and_interface()
    {
        var vm = await OfflineViewModelAsync("3.03.02");

        vm.ApplyFilter(ParameterCategoryCatalog.ItemsFw300[4], ParameterSpecFilter.All);
        Assert.True(vm.Rows.All(r => r.DisplayNo is >= 200 and <= 263) && vm.Rows.Count < vm.AllRows.Count);

        vm.ApplyFilter(ParameterCategoryCatalog.ItemsFw300[0], ParameterSpecFilter.EtherCatOnly);
        Assert.True(vm.Rows.All(r => (r.SupportMask & 8) != 0) && vm.Rows.Count < vm.AllRows.Count);
    }

    // File > Load parameter file offline: the file's values go into the view's rows.
    [Fact]
    public async Task Parameter_file_load_offline_fills_the_view()
    {
        var vm = await OfflineViewModelAsync("3.03.02");
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "Created: 01/02/2024 10:00:00\n#202,360\n#5,32768\n");

            vm.ApplyParameterFileOffline(ParameterTextFileIo.LoadTextFilePhysNoToValue(path));

            Assert.Equal("360", vm.FindRow(202)!.Value);
            Assert.Equal("32768", vm.FindRow(5)!.Value);
        }
        finally { File.Delete(path); }
    }

    // MyList add / reorder / remove is kept in a file per driver kind and firmware main.
    [Fact]
    public async Task MyList_is_kept_per_driver_kind_and_firmware()
    {
        var file = AppDataPaths.MyListFile(nameof(DriverKind.MC200), 309);
        File.Delete(file);
        try
        {
            var vm = await OfflineViewModelAsync("3.09.01");
            Assert.True(vm.TryAddToMyListByDisplayNo(5));
            Assert.True(vm.TryAddToMyListByDisplayNo(202));
            Assert.True(vm.TryAddToMyListByDisplayNo(203));
            Assert.True(vm.MoveMyListRow(2, 0));
            Assert.True(vm.RemoveFromMyList(202));

            Assert.Equal("203,5", string.Join(",", (await OfflineViewModelAsync("3.09.01")).MyRows.Select(r => r.DisplayNo)));
            Assert.Empty((await OfflineViewModelAsync("3.08.01")).MyRows);

            // A saved number with no row is dropped from the order too, so moves follow the rows.
            File.WriteAllText(file, "99999\n5\n");
            vm = await OfflineViewModelAsync("3.09.01");
            Assert.True(vm.TryAddToMyListByDisplayNo(202));
            Assert.True(vm.MoveMyListRow(0, 1));
            Assert.Equal("202,5", string.Join(",", (await OfflineViewModelAsync("3.09.01")).MyRows.Select(r => r.DisplayNo)));
        }
        finally { File.Delete(file); }
    }
}
