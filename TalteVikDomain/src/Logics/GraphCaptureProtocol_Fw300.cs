/*
 * Drives graph capture on FW300-family drivers through a connection's command service and driver
 * port. Applying a preset and beginning high-speed capture both enter the service's
 * streaming-suppression scope, resolve the current connect snapshot and port, map canonical
 * parameters 901 and 902 to physical numbers, and write them, retrying up to five times with a 30
 * ms pause. Beginning also takes a streaming lease, updates the cached parameters, and picks a
 * start command by firmware branch and version. It then returns a scope built from the lease and a
 * stop delegate; that delegate stops streaming, drains the transport and writes back the sample
 * time read at begin.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using System.Globalization;

namespace TalteVik.Domain.Logics
{
    /// <summary>FW300-family graph path: params 901/902 preset, then <c>GG+</c> or legacy <c>GGG</c> depending on firmware.</summary>
    public sealed class GraphCaptureProtocol_Fw300 : IGraphCaptureProtocol
    {
        /// <summary>
        /// Writes the default preset of sample time 30 and mask 0x5C through the same retry and
        /// write path as any preset; no streaming is started.
        /// </summary>
        public Task ApplyDefaultPresetAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            CancellationToken ct = default)
            => ApplyPresetAsync(info, commands, sampleMs: 30, mask902: 0x5C, ct);

        /// <summary>
        /// The caller gets a scope built from the lease and a stop delegate that captures the
        /// sample time read during this begin.
        /// </summary>
        public Task<IAsyncDisposable> BeginHighSpeedAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            int sampleMs,
            int mask902,
            CancellationToken ct = default)
            => BeginHighSpeedCoreAsync(info, commands, sampleMs, mask902, ct);

        /// <summary>This path does not use the driver-level graph status command.</summary>
        public Task TrySetDriverGraphStatusAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            bool on,
            CancellationToken ct = default)
            => Task.CompletedTask;

        private static async Task ApplyPresetAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            int sampleMs,
            int mask902,
            CancellationToken ct)
        {
            // Null arguments fail at once, outside the retry loop, so they are never retried.
            ArgumentNullException.ThrowIfNull(info);
            ArgumentNullException.ThrowIfNull(commands);

            // Keeps the most recent failure so the final throw reports it rather than a generic
            // error.
            Exception? last = null;
            // Allows up to five attempts. Any exception other than cancellation is retried after
            // 30 ms, including a missing snapshot, a missing port or a rejected write.
            for (var attempt = 1; attempt <= 5; attempt++)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    // Both writes happen inside the suppression scope. The scope is released
                    // before any retry delay.
                    await using (await commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
                    {
                        ConnectDriverSessionSnapshot? snap = info.CurrentConnectResult;
                        if (snap is null)
                            throw new InvalidOperationException(AppText.Err_ConnectSnapshotNotAvailable ?? "Connect snapshot is not available (not connected).");
                        ConnectDriverSessionSnapshot s = snap;

                        IDriverPort? portNullable = info.CurrentDriverPort;
                        if (portNullable is null)
                            throw new InvalidOperationException(AppText.Err_DriverPortNotAvailable ?? "DriverPort is not available (not connected).");
                        IDriverPort port = portNullable;

                        // The context is built from firmware version, interface, firm code and
                        // developer mode, and it decides which physical number each canonical
                        // number maps to.
                        ParameterSkipCatalog.ScanContext ctx = CreateGraphScanContext(info, s);
                        // 901 is written before 902. If 901 succeeds and 902 fails, the whole
                        // attempt is repeated, including the 901 write.
                        await WriteCanonicalOnPortAsync(port, ctx, 901, sampleMs, ct).ConfigureAwait(false);
                        await WriteCanonicalOnPortAsync(port, ctx, 902, mask902, ct).ConfigureAwait(false);
                    }
                    return;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown at once and never retried.
                    throw;
                }
                catch (Exception ex)
                {
                    last = ex;
                    if (attempt >= 5)
                        break;
                    // The delay honors ct, so cancellation during the pause surfaces as a
                    // cancellation rather than as the stored failure.
                    await Task.Delay(30, ct).ConfigureAwait(false);
                }
            }

            // The last attempt always stores its failure before breaking, so the fallback message
            // is only reached if that changes.
            throw last ?? new InvalidOperationException(AppText.Err_ApplyPresetFailed ?? "ApplyPreset failed.");
        }

        private async Task<IAsyncDisposable> BeginHighSpeedCoreAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            int sampleMs,
            int mask902,
            CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(info);
            ArgumentNullException.ThrowIfNull(commands);

            // Only the low 9 bits are kept; for example, 0x25C becomes 0x05C. This masked value is
            // both written and cached.
            int effective902 = mask902 & 0x1FF;

            Exception? last = null;
            // The fallback of 30 stays if no attempt reaches the cache read. The value is read
            // once, before any attempt can update the cache.
            var originalSampleMs = 30;
            var originalSampleMsRead = false;
            for (var attempt = 1; attempt <= 5; attempt++)
            {
                ct.ThrowIfCancellationRequested();
                // The lease belongs to one attempt. Every failure path disposes it and sets it to
                // null, so the next attempt starts without one.
                IAsyncDisposable? lease = null;
                try
                {
                    await using (await commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
                    {
                        // The lease is taken inside the suppression scope. On success it outlives
                        // that scope and passes into the returned scope.
                        lease = await commands.AcquireHighSpeedStreamingLeaseAsync(ct).ConfigureAwait(false);

                        try
                        {
                            ConnectDriverSessionSnapshot? snap = info.CurrentConnectResult;
                            if (snap is null)
                                throw new InvalidOperationException(AppText.Err_ConnectSnapshotNotAvailable ?? "Connect snapshot is not available (not connected).");
                            ConnectDriverSessionSnapshot s = snap;

                            IDriverPort? portNullable = info.CurrentDriverPort;
                            if (portNullable is null)
                                throw new InvalidOperationException(AppText.Err_DriverPortNotAvailable ?? "DriverPort is not available (not connected).");
                            IDriverPort port = portNullable;

                            ParameterSkipCatalog.ScanContext ctx = CreateGraphScanContext(info, s);
                            // The cache is read before 901 is overwritten, so the stop path can
                            // restore the value cached before this capture.
                            if (!originalSampleMsRead)
                            {
                                originalSampleMs = ReadOriginalSampleMsFromCache(info);
                                originalSampleMsRead = true;
                            }
                            await WriteCanonicalOnPortAsync(port, ctx, 901, sampleMs, ct).ConfigureAwait(false);
                            await WriteCanonicalOnPortAsync(port, ctx, 902, effective902, ct).ConfigureAwait(false);

                            // The cache is updated only after both writes succeed, and before the
                            // start command is sent.
                            UpdateCachedMask902(commands, effective902);
                            UpdateCachedSampleMs(commands, sampleMs);

                            // The start command goes last, once both parameters are in place.
                            await DispatchGraphStartCommandAsync(port, info, ct).ConfigureAwait(false);
                        }
                        catch
                        {
                            // This inner catch releases the lease before the suppression scope is
                            // left, then rethrows. The outer handlers then find the lease null and
                            // dispose nothing more.
                            await DisposeLeaseBestEffortAsync(lease).ConfigureAwait(false);
                            lease = null;
                            throw;
                        }
                    }

                    // The stop delegate captures this value, so stopping restores the sample time
                    // read before the first write of this begin.
                    var capturedOriginalSampleMs = originalSampleMs;
                    Func<IConnectionInfoSource, IConnectionCommandService, IAsyncDisposable, CancellationToken, Task> stopFn =
                        (i, c, l, stopCt) => StopHighSpeedCoreAsync(i, c, l, capturedOriginalSampleMs, stopCt);

                    // This check sits inside the try, so an unexpected null lease becomes a
                    // retryable failure.
                    if (lease is null)
                        throw new InvalidOperationException(AppText.Err_HighSpeedLeaseNotAvailable ?? "High-speed lease is not available.");

                    return new GraphHighSpeedScope(stopFn, info, commands, lease);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation after the lease was taken, but before the scope is returned,
                    // still disposes the lease.
                    await DisposeLeaseBestEffortAsync(lease).ConfigureAwait(false);
                    lease = null;
                    throw;
                }
                catch (Exception ex)
                {
                    last = ex;
                    await DisposeLeaseBestEffortAsync(lease).ConfigureAwait(false);
                    lease = null;
                    if (attempt >= 5)
                        break;
                    await Task.Delay(30, ct).ConfigureAwait(false);
                }
            }

            throw last ?? new InvalidOperationException(AppText.Err_BeginHighSpeedFailed ?? "BeginHighSpeed failed.");
        }

        /// <summary>
        /// Disposal errors are swallowed so that the original exception propagates, not a cleanup
        /// failure.
        /// </summary>
        private static async Task DisposeLeaseBestEffortAsync(IAsyncDisposable? lease)
        {
            if (lease is null)
                return;
            try { await lease.DisposeAsync().ConfigureAwait(false); }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Stop order is: dispose the lease, enter the suppression scope, stop streaming, drain,
        /// wait 500 ms, drain again, then write 901 back and update its cache.
        /// </summary>
        private async Task StopHighSpeedCoreAsync(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            IAsyncDisposable? leaseToDisposeBeforeUnsuppress,
            int originalSampleMs,
            CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(info);
            ArgumentNullException.ThrowIfNull(commands);

            // The lease is disposed before entering the IO scope. A failed disposal does not
            // prevent the remaining stop steps.
            if (leaseToDisposeBeforeUnsuppress is not null)
            {
                try { await leaseToDisposeBeforeUnsuppress.DisposeAsync().ConfigureAwait(false); }
                catch { /* best-effort */ }
            }

            await using (await commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false))
            {
                ConnectDriverSessionSnapshot? snap = info.CurrentConnectResult;
                IDriverPort? port = info.CurrentDriverPort;
                // If the connection is already gone, nothing is stopped or restored, and the cache
                // keeps the capture sample time.
                if (snap is null || port is null)
                    return;

                // Unlike the drains, a failure here propagates and skips the sample-time restore.
                await port.StopGraphStreamingAsync(ct).ConfigureAwait(false);

                ICommandTransport? tr = info.CommandTransport;
                if (tr is not null)
                {
                    // Draining on both sides of the 500 ms pause also discards stream data that
                    // arrives late, before 901 is written.
                    try { await tr.DrainAsync(ct).ConfigureAwait(false); }
                    catch { /* best-effort */ }
                }

                await Task.Delay(500, ct).ConfigureAwait(false);

                if (tr is not null)
                {
                    try { await tr.DrainAsync(ct).ConfigureAwait(false); }
                    catch { /* best-effort */ }
                }

                ParameterSkipCatalog.ScanContext ctx = CreateGraphScanContext(info, snap);
                // Only 901 is restored; 902 keeps the capture mask both on the driver and in the
                // cache.
                await WriteCanonicalOnPortAsync(port, ctx, 901, originalSampleMs, ct).ConfigureAwait(false);
                UpdateCachedSampleMs(commands, originalSampleMs);
            }
        }

        /// <summary>
        /// Masks to 9 bits again, so the cached value matches what was written even if a wider
        /// value is passed.
        /// </summary>
        private static void UpdateCachedMask902(IConnectionCommandService commands, int mask902)
            => commands.UpdateCachedParameters(new Dictionary<int, string>(1)
            {
                [902] = (mask902 & 0x1FF).ToString(CultureInfo.InvariantCulture)
            });

        private static void UpdateCachedSampleMs(IConnectionCommandService commands, int sampleMs)
            => commands.UpdateCachedParameters(new Dictionary<int, string>(1)
            {
                [901] = sampleMs.ToString(CultureInfo.InvariantCulture)
            });

        /// <summary>
        /// Uses the parameter number as a list index. A missing list, a short list, non-numeric
        /// text or a value below 1 all yield 30; for example, " 50 " gives 50 and "0" gives 30.
        /// </summary>
        private static int ReadOriginalSampleMsFromCache(IConnectionInfoSource info)
        {
            const int paramNo = 901;
            IReadOnlyList<string>? cache = info.CurrentParameterList;
            if (cache is not null && (uint)paramNo < (uint)cache.Count)
            {
                var trimmed = (cache[paramNo] ?? "").Trim();
                if (int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out var cached)
                    && cached >= 1)
                    return cached;
            }
            return 30;
        }

        private static Task WriteCanonicalOnPortAsync(IDriverPort port,
            ParameterSkipCatalog.ScanContext ctx, int canonicalNo, int value, CancellationToken ct)
            => WriteCanonicalOnPortAsync(port, ctx, canonicalNo, value.ToString(CultureInfo.InvariantCulture), ct);

        private static async Task WriteCanonicalOnPortAsync(IDriverPort port,
            ParameterSkipCatalog.ScanContext ctx, int canonicalNo, string value, CancellationToken ct)
        {
            // Fails when the skip catalog has no writable physical number for this canonical
            // number in this context.
            if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(canonicalNo, in ctx, out int phys))
                throw new InvalidOperationException($"Canonical #{canonicalNo} is not writable.");
            // A null value is written as "0", and whitespace is trimmed.
            var v = (value ?? "0").Trim();
            // A false result from the port becomes an exception, so the caller's retry loop treats
            // it as a failed attempt.
            if (!await port.WriteParameterAsync(phys, v, ct).ConfigureAwait(false))
                throw new InvalidOperationException(string.Format(AppText.Err_Driver_WriteParamFailed_Format, phys, v));
        }

        /// <summary>
        /// There are three outcomes. The Mc200_Fw302_01 branch sends GG+ and then GGG. Versions
        /// chosen by ShouldUseLegacyGgg send only GGG. All others send only GG+.
        /// </summary>
        private static async Task DispatchGraphStartCommandAsync(
            IDriverPort port, IConnectionInfoSource info, CancellationToken ct)
        {
            var branch = info.RoutingFirmwareBranch;
            bool mc200Path = branch == FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01;

            if (mc200Path)
            {
                // FW 302.01 / MC200: send GG+ first, then legacy GGG as a non-fatal fallback.
                await port.StartGraphStreamingAsync(ct).ConfigureAwait(false);
                // A failure of the legacy command is swallowed, so on this branch only a GG+
                // failure fails the attempt.
                try { await port.StartGraphStreamingLegacyFw302Async(ct).ConfigureAwait(false); }
                catch { /* non-fatal */ }
            }
            else if (ShouldUseLegacyGgg(info.RoutingFirmwareVersion))
            {
                await port.StartGraphStreamingLegacyFw302Async(ct).ConfigureAwait(false);
            }
            else
            {
                await port.StartGraphStreamingAsync(ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 301.1 with no suffix or a suffix ranked 'M' or higher, any 301 with sub 2 or more, and
        /// 302 with sub 0 use GGG. For example, 301.0, 301.1 with a suffix ranked below 'M', and
        /// 303 use GG+.
        /// </summary>
        private static bool ShouldUseLegacyGgg(FirmwareVersion fw)
        {
            int main = fw.Main;
            int sub = fw.Sub;
            int suffixRank = FirmwareVersion.SuffixRank(fw.SubChar0);

            // FW 301.1x: no suffix, or a suffix ranked at or above 'M'
            if (main == 301 && sub == 1 &&
                (suffixRank == 0 // empty
                || suffixRank >= FirmwareVersion.SuffixRank('M'))) return true;

            // FW 301.2 and later
            if (main == 301 && sub >= 2) return true;

            if (main == 302 && sub == 0) return true; // 302.00

            return false;
        }

        /// <summary>
        /// A new context is built for each operation from current routing info, so begin and stop
        /// each map numbers with the state at their own time.
        /// </summary>
        private static ParameterSkipCatalog.ScanContext CreateGraphScanContext(IConnectionInfoSource info, ConnectDriverSessionSnapshot snap)
            => new(
                info.RoutingFirmwareVersion,
                snap.Connection.HighInterface,
                info.RoutingDriverFirmCode,
                info.IsDeveloperModeEnabled,
                0);
    }
}
