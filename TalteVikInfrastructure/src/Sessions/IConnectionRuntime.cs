/*
 * Contract for the connection owner: it exposes the command transport and current driver ports,
 * raises connect, disconnect and streaming-suppression events, grants I/O access through an
 * asynchronously disposed handle, and tries to reopen the transport, reporting success as a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;

namespace TalteVik.Infrastructure.Sessions;

/// <summary>
/// 接続ランタイム（OPEN/CLOSE + TX化 + 接続状態管理）を扱う。
/// </summary>
internal interface IConnectionRuntime
{
    ICommandTransport CommandTransport { get; }
    IDriverPort? CurrentDriverPort { get; }
    IDriverStreamingPort? CurrentStreamingPort { get; }
    bool IsStreamingSuppressed { get; }
    bool IsHighSpeedStreamingLeased { get; }

    event EventHandler Connected;
    event EventHandler Disconnected;
    event EventHandler<bool> StreamingSuppressionChanged;

    ValueTask<IAsyncDisposable> EnterIoAsync(CancellationToken ct = default);
    Task<bool> TryReopenTransportAsync(CancellationToken ct = default);
}
