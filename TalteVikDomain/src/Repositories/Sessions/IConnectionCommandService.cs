/*
 * Command side of a driver session: connecting and disconnecting, reading and caching parameters,
 * polling status, sending servo, digital-input and ABS-check commands, and reporting status and
 * progress. Scope and lease methods return an IAsyncDisposable token, and the scope lasts until
 * that token is disposed, so pair each call with await using. The InsideIo methods and
 * ReloadFullParameterListAsync expect the caller to already hold an IO scope.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Domain.ValueObjects.Transports.Serial;

namespace TalteVik.Domain.Repositories.Sessions
{
    public interface IConnectionCommandService : IAsyncDisposable
    {
        /// <summary>
        /// EnterIoAsync opens the IO scope that the InsideIo methods assume is already held.
        /// </summary>
        ValueTask<IAsyncDisposable> EnterIoAsync(CancellationToken ct = default);
        ValueTask<IAsyncDisposable> SuppressStreamingAsync(CancellationToken ct = default);
        /// <summary>
        /// Returns one token covering both scopes, which is the form ReloadFullParameterListAsync
        /// must run inside.
        /// </summary>
        ValueTask<IAsyncDisposable> EnterIoAndSuppressStreamingAsync(CancellationToken ct = default);
        /// <summary>
        /// These leases show up in the matching IConnectionInfoSource flags and
        /// IConnectionEventSource changed events.
        /// </summary>
        ValueTask<IAsyncDisposable> AcquireHighSpeedStreamingLeaseAsync(CancellationToken ct = default);
        ValueTask<IAsyncDisposable> AcquireProgramRunningLeaseAsync(CancellationToken ct = default);
        ValueTask<IAsyncDisposable> AcquireLowSpeedGraphLeaseAsync(CancellationToken ct = default);
        ValueTask<IAsyncDisposable> EnterFirmwareUpdateScopeAsync(CancellationToken ct = default);
        ValueTask<IAsyncDisposable> EnterStatusScopeAsync(ConnectionSessionStatus status, CancellationToken ct = default);

        /// <summary>
        /// Opens a connection using the configuration provided by the caller.
        /// Port enumeration and automatic port selection are the UI/caller's responsibility.
        /// </summary>
        Task<bool> ConnectAsync(EndpointOpenConfig endpoint, PostConnectReadMode readMode, CancellationToken ct = default);
        Task DisconnectAsync(CancellationToken ct = default);
        /// <summary>Reopen the transport, e.g. after the OS reports a closed handle on bulk RX.</summary>
        Task<bool> TryReopenTransportAsync(CancellationToken ct = default);
        /// <summary>
        /// Unlike ReloadFullParameterListAsync, this does not promise to clear the cache before
        /// reading.
        /// </summary>
        Task EnsureFullParameterListAsync(CancellationToken ct = default);
        /// <summary>Clears the cached parameter list and forces a full re-read, even when
        /// <see cref="PostConnectReadMode.Minimal"/> would normally skip it.
        /// Must be called inside <see cref="EnterIoAndSuppressStreamingAsync"/>.</summary>
        Task ReloadFullParameterListAsync(CancellationToken ct = default);
        /// <summary>Shared read pipeline for the requested canonical parameter No.s.
        /// Returns TRUE when validation succeeded.</summary>
        Task<bool> EnsureCanonicalParametersAsync(IReadOnlyList<int> canonicalNos, CancellationToken ct = default);
        /// <summary>
        /// The connect snapshot is also where ApplyEditedModelIdentity merges edited model numbers.
        /// </summary>
        Task<ConnectDriverSessionSnapshot> RefreshConnectSnapshotAsync(CancellationToken ct = default);
        /// <summary>Merge Apply Model into the connect snapshot.</summary>
        void ApplyEditedModelIdentity(int driverModelNo, int motorModelNo);
        /// <summary>
        /// Counterpart of the InsideIo variant below, for callers not holding an IO scope. The bool
        /// reports whether the poll succeeded.
        /// </summary>
        Task<bool> RefreshDriverStatusCacheAsync(CancellationToken ct = default);
        /// <summary>One status poll inside an existing IO scope.</summary>
        Task<bool> RefreshDriverStatusCacheInsideIoAsync(CancellationToken ct = default);

        /// <summary>One status read; null if the read fails.</summary>
        Task<bool?> ReadServoOnInsideIoAsync(CancellationToken ct = default);

        /// <summary>
        /// Returns the reply as text, while the digital-input and ABS start and cancel calls return
        /// only success flags.
        /// </summary>
        Task<string> SetServoStateAsync(bool turnOn, CancellationToken ct = default);
        Task<bool> SetDigitalInputAsync(int dinNo, int dinValue, CancellationToken ct = default);
        Task<bool> StartAbsChkAsync(CancellationToken ct = default);
        Task<bool> CancelAbsChkAsync(CancellationToken ct = default);
        Task<string> ReadAbsChkStatusAsync(CancellationToken ct = default);
        /// <summary>
        /// Progress is reported as ApplyModelSettingsProgress, which ties this wait to the
        /// power-reset phase of the apply-model workflow.
        /// </summary>
        Task WaitPowerResetAsync(int resetIndex, IProgress<ApplyModelSettingsProgress>? progress, CancellationToken ct = default);
        /// <summary>
        /// Writes the given values into the cached parameters, keyed by int parameter number.
        /// </summary>
        void UpdateCachedParameters(IReadOnlyDictionary<int, string> updates);
        /// <summary>Overrides the firmware used for routing (e.g. firmware edited in the UI).</summary>
        void SetRoutingFirmwareOverride(FirmwareVersion firmware);
        /// <summary>
        /// Publishes session state, with progress given as a percentage.
        /// </summary>
        void ReportStatus(ConnectionSessionStatus status);
        void ReportProgress(int progressPercent);
        void RefreshStatusLocalization();
        /// <summary>
        /// Counterpart of the StopRequested event on IConnectionEventSource.
        /// </summary>
        void RequestStop();
    }
}
