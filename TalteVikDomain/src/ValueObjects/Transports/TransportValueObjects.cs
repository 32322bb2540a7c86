/*
 * Identifies connection endpoints by kind and trimmed key and holds the settings to open a serial
 * port or a TCP connection. Each settings record builds its id from its port name, or from its
 * host and port, so two configs for the same target share one id.
 */
using System.Globalization;

namespace TalteVik.Domain.ValueObjects.Transports;

public readonly record struct EndpointId
{
    public EndpointKind Kind { get; }

    public string Key { get; }

    public EndpointId(EndpointKind kind, string key)
    {
        Kind = kind;
        // Null becomes empty and spaces are trimmed, so " COM3 " and "COM3" give equal ids.
        Key = (key ?? "").Trim();
    }

    public override string ToString() => $"{Kind}:{Key}";
}

public abstract record EndpointOpenConfig
{
    protected EndpointOpenConfig(EndpointId id)
    {
        Id = id;
    }

    public EndpointId Id { get; }

    public EndpointKind Kind => Id.Kind;

    public abstract string DisplayText { get; }

    public abstract string LinkText { get; }

    public sealed record Serial(
        string PortName,
        int BaudRate,
        int ReadTimeoutMs,
        int WriteTimeoutMs,
        bool DtrEnable,
        bool RtsEnable) : EndpointOpenConfig(new EndpointId(EndpointKind.Serial, PortName))
    {
        public override string DisplayText => (PortName ?? "").Trim();

        public override string LinkText => BaudRate.ToString(CultureInfo.InvariantCulture);
    }

    public sealed record Tcp(
        string Host,
        int Port,
        int ReadTimeoutMs,
        int WriteTimeoutMs,
        bool NoDelay) : EndpointOpenConfig(new EndpointId(EndpointKind.Tcp, BuildKey(Host, Port)))
    {
        public override string DisplayText => BuildKey(Host, Port);

        public override string LinkText => "TCP";

        private static string BuildKey(string host, int port)
        {
            host = (host ?? "").Trim();
            // The port is clamped to 1..65535 only for the key, so Port 0 gives "host:1" while the
            // Port property keeps 0.
            port = Math.Clamp(port, 1, 65535);
            return host + ":" + port.ToString(CultureInfo.InvariantCulture);
        }
    }
}
