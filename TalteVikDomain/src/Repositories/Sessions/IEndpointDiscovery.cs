/*
 * Lists connectable endpoints as SerialPortInfo entries. The kind defaults to Serial, so a bare
 * FindAll() returns serial endpoints.
 */
using System.Collections.Generic;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;

namespace TalteVik.Domain.Repositories.Sessions
{
    /// <summary>
    /// Enumerates connectable endpoints (serial ports, hubs).
    /// </summary>
    public interface IEndpointDiscovery
    {
        IReadOnlyList<SerialPortInfo> FindAll(EndpointKind kind = EndpointKind.Serial);
    }
}
