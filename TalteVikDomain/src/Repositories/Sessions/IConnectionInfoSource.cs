/*
 * Read-only view of the current connection: last endpoint, connect result, cached parameter list
 * as strings, transport and driver port, routing firmware and driver kind, lease and suppression
 * flags, and developer mode. CurrentParameterList and RoutingFirmwareMain match the inputs of
 * GraphLegacyFw.TryBuildMc110HighSpeedContext. RoutingFirmwareBranch matches the branch argument
 * of GraphSignalValue.RawToDisplay.
 */
using System.Collections.Generic;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;

namespace TalteVik.Domain.Repositories.Sessions
{
    public interface IConnectionInfoSource
    {
        EndpointOpenConfig                LastEndpoint             { get; }
        ConnectDriverSessionSnapshot      CurrentConnectResult     { get; }
        IReadOnlyList<string>             CurrentParameterList     { get; }
        ICommandTransport                 CommandTransport         { get; }
        Domain.Repositories.Drivers.IDriverPort  CurrentDriverPort { get; }
        FirmwareVersion                   RoutingFirmwareVersion   { get; }
        DriverKind                        RoutingDriverKind        { get; }
        int                               RoutingDriverFirmCode    { get; }
        FirmwareVersion.DriverFirmwareBranch RoutingFirmwareBranch { get; }
        int                               RoutingFirmwareMain      { get; }
        /// <summary>
        /// These flags mirror the suppression scope and the leases taken through
        /// IConnectionCommandService.
        /// </summary>
        bool                              IsStreamingSuppressed    { get; }
        bool                              IsHighSpeedStreamingLeased { get; }
        bool                              IsProgramRunningLeased   { get; }
        bool                              IsLowSpeedGraphActive    { get; }
        bool                              IsDeveloperModeEnabled   { get; }

        /// <summary>Canonical contexts for parameter metadata APIs.</summary>
        void BuildParameterCatalogContexts(
            out DriverKind kind,
            out ParameterSkipCatalog.ScanContext scanCtx,
            out ParameterInfoCatalog_Fw300.ParameterInfoContext infoCtx);
    }
}
