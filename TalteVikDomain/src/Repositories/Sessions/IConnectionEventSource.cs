/*
 * Events a connection session raises: lease and suppression changes as bool flags, connect and
 * disconnect, stop requests, error text, parameter-list updates, status changes, and new connect
 * snapshots.
 */
using System;
using TalteVik.Domain.ValueObjects;

namespace TalteVik.Domain.Repositories.Sessions
{
    public interface IConnectionEventSource
    {
        event EventHandler<bool> StreamingSuppressionChanged;
        event EventHandler<bool> ProgramRunningLeaseChanged;
        event EventHandler<bool> HighSpeedStreamingLeaseChanged;
        event EventHandler<bool> LowSpeedGraphLeaseChanged;
        event EventHandler Connected;
        event EventHandler Disconnected;
        event EventHandler StopRequested;
        event EventHandler<string> ErrorOccurred;
        event EventHandler ParameterListUpdated;
        event EventHandler<ConnectionSessionStatus> StatusChanged;
        event EventHandler<ConnectDriverSessionSnapshot> ConnectSnapshotUpdated;
    }
}
