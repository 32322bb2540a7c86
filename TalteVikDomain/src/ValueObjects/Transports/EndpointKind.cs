/*
 * Picks serial or TCP endpoints; None, the zero value, means no endpoint is chosen.
 */
namespace TalteVik.Domain.ValueObjects.Transports;

public enum EndpointKind
{
    None = 0,
    Serial,
    Tcp,
}
