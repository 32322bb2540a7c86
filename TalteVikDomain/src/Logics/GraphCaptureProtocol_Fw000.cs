/*
 * Starts and stops waveform capture by writing only parameter 120 through the driver port: 17
 * starts capture, and 32 followed by 2 stops it. Realtime start and stop write inside an I/O
 * section. High-speed start also suppresses streaming, takes a streaming lease, writes 17, and
 * returns a GraphHighSpeedScope whose disposal writes 32 and 2 and releases the lease. Each write
 * is retried, and a successful write updates the parameter cache.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;

namespace TalteVik.Domain.Logics;

/// <summary>
/// FW 0.500.04。
/// パラメータ 120（SlvStatus）の値だけを切り替える最小限の制御で、生データ取得の開始・停止を行う。
/// 開始は <c>17</c>、停止は <c>32 → 2</c> の順で発行する。
/// </summary>
public sealed class GraphCaptureProtocol_Fw000 : IGraphCaptureProtocol
{
    private const int SlvStatusParamNumber = 120;
    /// <summary>
    /// With both retry loops nested, a failing high-speed start can issue up to 5 × 5 = 25 writes
    /// of value 17.
    /// </summary>
    private const int HighSpeedBeginMaxAttempts = 5;
    private const int HighSpeedBeginRetryDelayMs = 30;
    private const int Set120MaxAttempts = 5;
    private const int HighSpeedSet120RetryDelayMs = 30;

    /// <summary>
    /// The default preset is simply the stop sequence.
    /// </summary>
    public Task ApplyDefaultPresetAsync(IConnectionInfoSource info, IConnectionCommandService commands, CancellationToken ct = default) =>
        StopRealtimeAsync(info, commands, ct);

    public Task TrySetDriverGraphStatusAsync(IConnectionInfoSource info, IConnectionCommandService commands, bool on, CancellationToken ct = default)
    {
        if (!on)
            return StopRealtimeAsync(info, commands, ct);
        return StartRealtimeAsync(info, commands, ct);
    }

    /// <summary>
    /// sampleMs and mask902 are not used by this protocol.
    /// </summary>
    public Task<IAsyncDisposable> BeginHighSpeedAsync(IConnectionInfoSource info, IConnectionCommandService commands, int sampleMs, int mask902, CancellationToken ct = default) =>
        BeginHighSpeedCoreAsync(info, commands, ct);

    /// <summary>
    /// 開始: 120=17。
    /// </summary>
    private static async Task StartRealtimeAsync(IConnectionInfoSource info, IConnectionCommandService commands, CancellationToken ct)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
        if (commands == null) throw new ArgumentNullException(nameof(commands));
        var port = info.CurrentDriverPort;
        // Without a port the method returns without writing and without error, unlike the
        // high-speed start, which throws in that case.
        if (port == null) return;
        await using var _ = await commands.EnterIoAsync(ct).ConfigureAwait(false);
        await Write120WithRetryAsync(commands, port, AppRuntimeConfig.GraphProtocolFw000.StartRealtimeValue, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// 停止: 32 (データクリア) → 2 (停止)。
    /// </summary>
    private static async Task StopRealtimeAsync(IConnectionInfoSource info, IConnectionCommandService commands, CancellationToken ct)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
        if (commands == null) throw new ArgumentNullException(nameof(commands));
        var port = info.CurrentDriverPort;
        if (port == null) return;
        await using var _ = await commands.EnterIoAsync(ct).ConfigureAwait(false);
        // If clearing (32) still fails after its retries, the stop (2) is never sent.
        await Write120WithRetryAsync(commands, port, AppRuntimeConfig.GraphProtocolFw000.StopRealtimeValue1, ct).ConfigureAwait(false); // データクリア
        await Write120WithRetryAsync(commands, port, AppRuntimeConfig.GraphProtocolFw000.StopRealtimeValue2, ct).ConfigureAwait(false);  // 停止
    }

    private async Task<IAsyncDisposable> BeginHighSpeedCoreAsync(
        IConnectionInfoSource info, IConnectionCommandService commands, CancellationToken ct)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));
        if (commands == null) throw new ArgumentNullException(nameof(commands));

        Exception? last = null;
        // Every attempt enters I/O again and takes a new lease, because a failed attempt always
        // releases what it acquired.
        for (int attempt = 1; attempt <= HighSpeedBeginMaxAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            IAsyncDisposable? lease = null; // 局所リソース。catch 側からも確実に解放する。
            try
            {
                // Streaming is suppressed only while the start is written. The section is left
                // before the scope is returned.
                await using (await commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
                {
                    lease = await commands.AcquireHighSpeedStreamingLeaseAsync(ct).ConfigureAwait(false);
                    try
                    {
                        // A missing port throws here, and the outer catch treats that as a failure
                        // to retry.
                        var port = info.CurrentDriverPort
                            ?? throw new InvalidOperationException(AppText.Err_DriverPortNotAvailable);
                        await Write120WithRetryAsync(commands, port, AppRuntimeConfig.GraphProtocolFw000.StartRealtimeValue, ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        // 120=17 書込失敗時はリースを明示解放。
                        await ReleaseSafeAsync(lease).ConfigureAwait(false);
                        lease = null;
                        throw;
                    }
                }

                // 成功時: リースは返却したスコープへ委譲する（スコープが dispose で解放する）
                return new GraphHighSpeedScope(StopHighSpeedCoreAsync, info, commands, lease
                    ?? throw new InvalidOperationException(AppText.Err_HighSpeedLeaseNotAvailable));
            }
            catch (OperationCanceledException)
            {
                await ReleaseSafeAsync(lease).ConfigureAwait(false);
                lease = null;
                throw;
            }
            catch (Exception ex)
            {
                last = ex;
                // 失敗時はリースを確実に片付けてから再試行する。
                await ReleaseSafeAsync(lease).ConfigureAwait(false);
                lease = null;
                // After the fifth failure the loop ends and the last exception is rethrown.
                if (attempt >= HighSpeedBeginMaxAttempts)
                    break;
                await Task.Delay(HighSpeedBeginRetryDelayMs, ct).ConfigureAwait(false);
            }
        }

        throw last ?? new InvalidOperationException(AppText.Err_BeginHighSpeedFailed);
    }

    /// <summary>
    /// 高速取得の停止: <c>32 → 2</c> を発行し、書込の成否に関わらずリースを解放する。
    /// </summary>
    private async Task StopHighSpeedCoreAsync(
        IConnectionInfoSource info, IConnectionCommandService commands,
        IAsyncDisposable? leaseToDispose, CancellationToken ct)
    {
        // The lease is cleared after the inner release, so the outer finally only releases it when
        // entering I/O failed before the inner block ran.
        IAsyncDisposable? lease = leaseToDispose;
        try
        {
            await using (await commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
            {
                try
                {
                    var port = info.CurrentDriverPort;
                    // With no port, nothing is written, but the lease is still released.
                    if (port != null)
                    {
                        await Write120WithRetryAsync(commands, port, AppRuntimeConfig.GraphProtocolFw000.StopRealtimeValue1, ct).ConfigureAwait(false); // データクリア
                        await Write120WithRetryAsync(commands, port, AppRuntimeConfig.GraphProtocolFw000.StopRealtimeValue2, ct).ConfigureAwait(false);  // 停止
                    }
                }
                finally
                {
                    // リース解放は FW 書込失敗時でも必ず実施する（リース枯渇防止）
                    if (lease != null)
                    {
                        try { await lease.DisposeAsync().ConfigureAwait(false); }
                        catch { /* 解放失敗は停止処理の成否に関わらず無視 */ }
                        lease = null;
                    }
                }
            }
        }
        finally
        {
            // EnterIO 失敗など書込前に抜けた場合もリースを解放する
            if (lease != null)
            {
                try { await lease.DisposeAsync().ConfigureAwait(false); }
                catch { /* 解放失敗は停止処理の成否に関わらず無視 */ }
            }
        }
    }

    /// <summary>
    /// A false result from the port is turned into an exception so that it is retried. The cache is
    /// updated only after a successful write. For example, failing twice and then succeeding adds
    /// about 60 ms of delay.
    /// </summary>
    private static async Task Write120WithRetryAsync(
        IConnectionCommandService commands, IDriverPort port, int value, CancellationToken ct)
    {
        Exception? last = null;
        for (int attempt = 1; attempt <= Set120MaxAttempts; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                string valStr = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                bool ok = await port.WriteParameterAsync(SlvStatusParamNumber, valStr, ct).ConfigureAwait(false);
                if (!ok)
                    throw new InvalidOperationException(string.Format(AppText.Err_Driver_WriteParamFailed_Format, SlvStatusParamNumber, valStr));
                // 書込値をキャッシュへ反映する。
                commands.UpdateCachedParameters(new Dictionary<int, string>
                {
                    [SlvStatusParamNumber] = valStr,
                });
                return;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                last = ex;
                if (attempt >= Set120MaxAttempts)
                    break;
                await Task.Delay(HighSpeedSet120RetryDelayMs, ct).ConfigureAwait(false);
            }
        }

        throw last ?? new InvalidOperationException(string.Format(AppText.Err_Driver_WriteParamFailed_Format, SlvStatusParamNumber, value));
    }

    /// <summary>ベストエフォートのリース解放（例外を外へ出さない）。</summary>
    private static async Task ReleaseSafeAsync(IAsyncDisposable? lease)
    {
        if (lease == null) return;
        try { await lease.DisposeAsync().ConfigureAwait(false); }
        catch { /* 解放失敗は無視 */ }
    }
}
