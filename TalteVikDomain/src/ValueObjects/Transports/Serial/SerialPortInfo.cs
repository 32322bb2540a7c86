/*
 * Describes a serial port by its required name and a display name. The display name falls back to
 * the port name when blank, and ToString shows it.
 */
namespace TalteVik.Domain.ValueObjects.Transports.Serial;

public sealed class SerialPortInfo
{
    public string PortName { get; }

    public string DisplayName { get; }

    public SerialPortInfo(string portName, string displayName)
    {
        if (string.IsNullOrWhiteSpace(portName))
            throw new ArgumentException("Port name is required.", nameof(portName));

        PortName = portName;
        DisplayName = string.IsNullOrWhiteSpace(displayName) ? portName : displayName;
    }

    public override string ToString() => DisplayName;
}
