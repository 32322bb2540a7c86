/*
 * Builds the serial-port picker state. RefreshPortsAsync queries endpoint discovery on a pool
 * thread, drops ports reported as in use, moves the last successfully connected port to the top,
 * and then restores a selection. RequestConnect validates the selection and raises
 * ConnectionRequested with a Serial open config. The caller reports success back through
 * RememberSuccessfulConnection, which updates the remembered port and baud and writes them to a
 * text file as "port|baud". The constructor reads that file once, so the remembered values exist
 * before the first refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;
using TalteVik.WinUI.Services;
using System.Threading;
using System.Threading.Tasks;

namespace TalteVik.WinUI.ViewModels;

public sealed class ComConnectionViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Fallback baud used at startup, for any stored or requested rate outside the supported list,
    /// and after a refresh that finds neither the current nor the remembered port.
    /// </summary>
    private const int DefaultBaudRate = 38400;
    /// <summary>
    /// The only accepted rates; NormalizeBaud maps any other value to DefaultBaudRate, so 14400
    /// becomes 38400.
    /// </summary>
    private static readonly int[] SupportedBaudRates = [9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600];

    private readonly IEndpointDiscovery _discovery;
    /// <summary>
    /// Optional callback returning names of ports already held elsewhere; when null, no port is
    /// filtered out.
    /// </summary>
    private readonly Func<IReadOnlyCollection<string>>? _portsInUseQuery;

    private SerialPortInfo? _selectedPort;
    private int _selectedBaud;
    /// <summary>
    /// Remembered port and baud, loaded from file in the constructor and replaced by
    /// RememberSuccessfulConnection; the baud is applied only when the remembered port is
    /// reselected.
    /// </summary>
    private string? _lastConnectedPortName;
    private int _lastConnectedBaud;

    private static string LastSerialConfigFilePath => AppDataPaths.LastSerialConfigFile;

    // =====================================================
    // Public Properties
    // =====================================================

    public BindingList<SerialPortInfo> Ports { get; } = [];
    /// <summary>
    /// Exposes the same array instance as SupportedBaudRates.
    /// </summary>
    public int[] BaudRates { get; } = SupportedBaudRates;

    public SerialPortInfo? SelectedPort
    {
        get => _selectedPort;
        set
        {
            // Compares by reference, so assigning a different SerialPortInfo instance with the
            // same port name still raises notifications.
            if (ReferenceEquals(_selectedPort, value))
                return;

            _selectedPort = value;
            OnPropertyChanged(nameof(SelectedPort));
            OnPropertyChanged(nameof(CanConnect));
        }
    }

    public int SelectedBaud
    {
        get => _selectedBaud;
        set
        {
            // Coerces before comparing, so setting 0 while already at 38400 normalizes to 38400
            // and raises nothing.
            var normalized = NormalizeBaud(value);
            if (_selectedBaud == normalized)
                return;

            _selectedBaud = normalized;
            OnPropertyChanged(nameof(SelectedBaud));
            OnPropertyChanged(nameof(CanConnect));
        }
    }

    public bool CanConnect => SelectedPort != null && SelectedBaud > 0;

    // =====================================================
    // Events
    // =====================================================

    public event EventHandler<EndpointOpenConfig.Serial>? ConnectionRequested;
    public event EventHandler<string>? ValidationFailed;

    // =====================================================
    // Constructor
    // =====================================================

    public ComConnectionViewModel(
        IEndpointDiscovery discovery,
        Func<IReadOnlyCollection<string>>? portsInUseQuery = null)
    {
        _discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
        _portsInUseQuery = portsInUseQuery;

        var remembered = LoadLastSuccessfulSerialConfig();
        _lastConnectedPortName = remembered.PortName;
        _lastConnectedBaud = remembered.BaudRate;
        // Starts at the default rather than the remembered baud; the remembered baud is applied
        // only when a refresh selects the remembered port.
        _selectedBaud = DefaultBaudRate;
    }

    public async Task RefreshPortsAsync(CancellationToken ct)
    {
        // Matching ignores case, so "com3" reported as in use hides a discovered "COM3".
        var inUse = _portsInUseQuery?.Invoke() ?? Array.Empty<string>();
        var inUseSet = new HashSet<string>(inUse, StringComparer.OrdinalIgnoreCase);

        // If cancellation is already requested, OperationCanceledException leaves this method
        // before Ports is touched; a null discovery result counts as empty.
        var found = await Task.Run(
            () =>
            {
                ct.ThrowIfCancellationRequested();
                return _discovery.FindAll(EndpointKind.Serial) ?? Array.Empty<SerialPortInfo>();
            },
            ct);

        var preferredPortName = NormalizePortName(_lastConnectedPortName);

        // With events suspended, the bound control sees one reset after all adds and the reorder;
        // finally restores events even if the loop throws.
        Ports.RaiseListChangedEvents = false;
        try
        {
            Ports.Clear();

            foreach (var p in found)
            {
                // Cancellation mid-loop keeps the ports already added and still runs the selection
                // logic below.
                if (ct.IsCancellationRequested)
                    break;

                if (p == null)
                    continue;

                var name = NormalizePortName(p.PortName);
                if (string.IsNullOrEmpty(name))
                    continue;

                if (inUseSet.Count > 0 && inUseSet.Contains(name))
                    continue;

                Ports.Add(p);
            }

            if (!string.IsNullOrEmpty(preferredPortName))
            {
                var preferredIndex = FindPortIndex(Ports, preferredPortName);
                // Index 0 is already first and -1 means absent, so only a positive index is moved.
                if (preferredIndex > 0)
                {
                    var preferred = Ports[preferredIndex];
                    Ports.RemoveAt(preferredIndex);
                    Ports.Insert(0, preferred);
                }
            }
        }
        finally
        {
            Ports.RaiseListChangedEvents = true;
            Ports.ResetBindings();
        }

        // Selection priority: the current port if still listed (baud unchanged), then the
        // remembered port with the remembered baud, then the first port with the default baud, or
        // null when the list is empty. Example: current COM5 vanished, remembered COM3 listed at
        // 115200, so COM3 is selected at 115200.
        var currentPortName = NormalizePortName(_selectedPort?.PortName);
        if (!string.IsNullOrEmpty(currentPortName))
        {
            var kept = FindPortByName(Ports, currentPortName);
            if (kept != null)
            {
                // The listed instance differs by reference from the old one, so this raises
                // PropertyChanged even for the same port name.
                SelectedPort = kept;
                return;
            }
        }

        if (!string.IsNullOrEmpty(preferredPortName))
        {
            var preferred = FindPortByName(Ports, preferredPortName);
            if (preferred != null)
            {
                SelectedPort = preferred;
                SelectedBaud = _lastConnectedBaud;
                return;
            }
        }

        SelectedPort = Ports.Count > 0 ? Ports[0] : null;
        SelectedBaud = DefaultBaudRate;
    }

    public void RequestConnect()
    {
        // Failures are reported through ValidationFailed with localized text rather than by
        // throwing.
        if (SelectedPort == null)
        {
            ValidationFailed?.Invoke(this, AppText.Err_Connect_ComPortNotSelected);
            return;
        }

        if (SelectedBaud <= 0)
        {
            ValidationFailed?.Invoke(this, AppText.Err_Connect_BaudInvalid);
            return;
        }

        // 既定値はここで実体化する（View に依存しない）
        var cfg = new EndpointOpenConfig.Serial(
            PortName: SelectedPort.PortName,
            BaudRate: SelectedBaud,
            ReadTimeoutMs: 300,
            WriteTimeoutMs: 300,
            DtrEnable: true,
            RtsEnable: true);

        // Opening the port is left to the subscriber; nothing happens if none is attached.
        ConnectionRequested?.Invoke(this, cfg);
    }

    public void RememberSuccessfulConnection(EndpointOpenConfig.Serial config)
    {
        // A blank port name leaves both memory and the file unchanged; an unsupported baud is
        // stored as the default.
        var normalizedPortName = NormalizePortName(config.PortName);
        if (string.IsNullOrEmpty(normalizedPortName))
            return;

        _lastConnectedPortName = normalizedPortName;
        _lastConnectedBaud = NormalizeBaud(config.BaudRate);

        // A write failure is swallowed, but the in-memory values above are already updated.
        SaveLastSuccessfulSerialConfig(_lastConnectedPortName, _lastConnectedBaud);
    }

    private static SerialPortInfo? FindPortByName(IList<SerialPortInfo> ports, string portName)
    {
        var index = FindPortIndex(ports, portName);
        return index >= 0 ? ports[index] : null;
    }

    /// <summary>
    /// Returns -1 for a blank name or no match; names compare ignoring case.
    /// </summary>
    private static int FindPortIndex(IList<SerialPortInfo> ports, string portName)
    {
        var normalized = NormalizePortName(portName);
        if (string.IsNullOrEmpty(normalized))
            return -1;

        for (var i = 0; i < ports.Count; i++)
        {
            var candidate = ports[i];
            if (candidate != null &&
                string.Equals(candidate.PortName, normalized, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    private static int NormalizeBaud(int baud)
    {
        for (var i = 0; i < SupportedBaudRates.Length; i++)
        {
            if (SupportedBaudRates[i] == baud)
                return baud;
        }

        return DefaultBaudRate;
    }

    private static string? NormalizePortName(string? value)
    {
        // Null and whitespace-only both become null, so callers test with IsNullOrEmpty.
        var trimmed = (value ?? string.Empty).Trim();
        return trimmed.Length > 0 ? trimmed : null;
    }

    /// <summary>
    /// Any I/O or parse error yields (null, default). Example: " COM4 | 57600 " gives ("COM4",
    /// 57600); "COM4" alone gives ("COM4", 38400); "COM4|abc" gives ("COM4", 38400).
    /// </summary>
    private static (string? PortName, int BaudRate) LoadLastSuccessfulSerialConfig()
    {
        try
        {
            if (!File.Exists(LastSerialConfigFilePath))
                return (null, DefaultBaudRate);

            var raw = (File.ReadAllText(LastSerialConfigFilePath) ?? string.Empty).Trim();
            if (raw.Length == 0)
                return (null, DefaultBaudRate);

            // Splits at the first '|' only.
            var separatorIndex = raw.IndexOf('|');
            if (separatorIndex < 0)
                return (NormalizePortName(raw), DefaultBaudRate);

            var portPart = raw.Substring(0, separatorIndex);
            var baudPart = raw.Substring(separatorIndex + 1).Trim();

            var normalizedPortName = NormalizePortName(portPart);
            // Parses with invariant culture to mirror how SaveLastSuccessfulSerialConfig writes
            // the number.
            if (!int.TryParse(baudPart, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var baudRate))
                baudRate = DefaultBaudRate;

            return (normalizedPortName, NormalizeBaud(baudRate));
        }
        catch
        {
            return (null, DefaultBaudRate);
        }
    }

    private static void SaveLastSuccessfulSerialConfig(string portName, int baudRate)
    {
        try
        {
            // Creates the folder first because WriteAllText does not create missing directories;
            // the whole file is overwritten.
            var directory = Path.GetDirectoryName(LastSerialConfigFilePath);
            if (!string.IsNullOrWhiteSpace(directory))
                Directory.CreateDirectory(directory);

            var payload = portName.Trim() + "|" + NormalizeBaud(baudRate).ToString(System.Globalization.CultureInfo.InvariantCulture);
            File.WriteAllText(LastSerialConfigFilePath, payload);
        }
        catch
        {
            // ignore persistence failure
        }
    }

    // =====================================================
    // INotifyPropertyChanged
    // =====================================================

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string name)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
