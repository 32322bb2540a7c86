/*
 * Immutable records describe each firmware-update request and its result. The serial-based
 * requests wrap one Serial endpoint and re-expose its port name, baud rate, line signals and a
 * single timeout as flat properties, so callers read settings from the request rather than from
 * the endpoint. The USB boot request carries only port names and a file path.
 */
using static TalteVik.Domain.ValueObjects.Transports.EndpointOpenConfig;

namespace TalteVik.Domain.ValueObjects.Drivers;

public sealed record Mc200EnterUpdateModeRequest(
    Serial Endpoint,
    int FirmwareParamNo = 427)
{
    public string PortName => Endpoint.PortName;
    public int BaudRate => Endpoint.BaudRate;
    /// <summary>
    /// Uses the larger of the read and write timeouts as the single timeout, so a read timeout of
    /// 500 and a write timeout of 2000 yield 2000.
    /// </summary>
    public int TimeoutMs => Math.Max(Endpoint.ReadTimeoutMs, Endpoint.WriteTimeoutMs);
    public bool DtrEnable => Endpoint.DtrEnable;
    public bool RtsEnable => Endpoint.RtsEnable;

    /// <summary>
    /// 進入升級模式前先 probe / 讀一次 427。
    /// </summary>
    public int FirmwareNoToRead => FirmwareParamNo;
}

/// <summary>
/// FirmwareBefore is nullable, so a result can carry no firmware number.
/// </summary>
public sealed record Mc200EnterUpdateModeResult(
    bool Success,
    string Message,
    int? FirmwareBefore);

public sealed record Mc200UserUpdateRequest(
    Serial Endpoint,
    string FirmwareBinPath,
    int WaitPortOpenTimeoutMs = 10000)
{
    public string PortName => Endpoint.PortName;
    public int BaudRate => Endpoint.BaudRate;
    public int TimeoutMs => Math.Max(Endpoint.ReadTimeoutMs, Endpoint.WriteTimeoutMs);
    public bool DtrEnable => Endpoint.DtrEnable;
    public bool RtsEnable => Endpoint.RtsEnable;
}

public sealed record Mc200SingleUpdateRequest(
    Serial Endpoint,
    string IspBinPath,
    string MainBinPath,
    bool UseM4KnConfig = false,
    int WaitPortOpenTimeoutMs = 10000)
{
    public string PortName => Endpoint.PortName;
    public int BaudRate => Endpoint.BaudRate;
    public int TimeoutMs => Math.Max(Endpoint.ReadTimeoutMs, Endpoint.WriteTimeoutMs);
    public bool DtrEnable => Endpoint.DtrEnable;
    public bool RtsEnable => Endpoint.RtsEnable;
}

/// <summary>
/// Both firmware numbers default to null unless the caller supplies them.
/// </summary>
public sealed record FirmwareUpdateResult(
    bool Success,
    string Message,
    DriverKind Driver,
    int? FirmwareBefore = null,
    int? FirmwareAfter = null);

/// <summary>
/// Carries no Serial endpoint, so no baud rate or timeout travels with this request, and
/// PreferredWritePortName may be left null.
/// </summary>
public sealed record Mc300UsbBootUpdateRequest(
    string BootPortName,
    string FirmwareBinPath,
    string? PreferredWritePortName = null);
