/*
 * Ties a successful high-speed start to its stop: the scope holds the stop callback, the
 * connection objects and the streaming lease, and runs the stop once when disposed. Every field is
 * taken with Interlocked.Exchange, so repeated or concurrent DisposeAsync calls do nothing after
 * the first one.
 */
using TalteVik.Domain.Repositories.Sessions;

namespace TalteVik.Domain.Logics;

/// <summary>
/// <see cref="IGraphCaptureProtocol.BeginHighSpeedAsync"/> が返す区間スコープ。
/// <see cref="DisposeAsync"/> で FW 取得停止（120 系）と高速ストリーム配信リースの解放を一括実行する。
/// このスコープを dispose した時点で高速 FW 取得は停止済みとみなす。
/// （リース解放だけでは FW 側の停止が保証されないため、スコープが停止手順を内包する。）
/// </summary>
internal sealed class GraphHighSpeedScope : IAsyncDisposable
{
    private Func<IConnectionInfoSource, IConnectionCommandService, IAsyncDisposable, CancellationToken, Task>? _stop;
    private IConnectionInfoSource? _info;
    private IConnectionCommandService? _commands;
    private IAsyncDisposable? _lease;
    /// <summary>
    /// 0 until the first DisposeAsync call, then 1. The exchange on this flag is what limits the
    /// stop to a single run.
    /// </summary>
    private int _disposed;

    /// <param name="stop">(info, commands, leaseToDispose, ct) → Task。リース解放も担当する。</param>
    public GraphHighSpeedScope(
        Func<IConnectionInfoSource, IConnectionCommandService, IAsyncDisposable, CancellationToken, Task> stop,
        IConnectionInfoSource info,
        IConnectionCommandService commands,
        IAsyncDisposable lease)
    {
        _stop = stop;
        _info = info;
        _commands = commands;
        _lease = lease;
    }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        var stop = Interlocked.Exchange(ref _stop, null);
        var info = Interlocked.Exchange(ref _info, null);
        var commands = Interlocked.Exchange(ref _commands, null);
        var lease = Interlocked.Exchange(ref _lease, null);
        // If any callback input is missing, the stop cannot run, so only the lease is released and
        // errors from that release are swallowed.
        if (stop == null || info == null || commands == null)
        {
            // 想定外（既に解放済み等）でもリースだけは解放して返す
            if (lease != null) { try { await lease.DisposeAsync().ConfigureAwait(false); } catch { } }
            return;
        }
        try
        {
            // The callback releases the lease itself. CancellationToken.None keeps the stop from
            // being cancelled partway. If the callback throws, the lease is disposed once more,
            // best effort, and the original exception is rethrown.
            await stop(info, commands, lease!, CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            if (lease != null) { try { await lease.DisposeAsync().ConfigureAwait(false); } catch { } }
            throw;
        }
    }
}
