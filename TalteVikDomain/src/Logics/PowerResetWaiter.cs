/*
 * Waits through an operator power cycle with a polling loop in three stages. First it detects
 * power off with repeated short status probes. Then it retries reopening the transport until one
 * reopen succeeds, and after a settling delay it confirms recovery by refreshing the connection
 * snapshot. Each stage has its own next-due time checked against the UTC clock, and the loop
 * sleeps 10 ms between passes. Phase, online state, popup kind and popup serial go to the caller
 * through progress reports, and the method returns only after confirmation or throws when
 * cancelled.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Sessions;

namespace TalteVik.Domain.Logics;

/// <summary>
/// ドライバーの電源 OFF/ON を監視し、再接続して応答が戻るまで待つ。
/// </summary>
/// <remarks>
/// <c>popupSerial</c> は呼び出しごとに 1000 ずつ進め、呼び出し間で重ならないようにする。
/// </remarks>
public static class PowerResetWaiter
{
    /// <summary>
    /// Shared by all calls. Interlocked.Add gives each call its own block of 1000 serials, so
    /// concurrent calls do not start from the same serial.
    /// </summary>
    private static int s_popupSerialSeed;

    public static async Task WaitAsync(
        IConnectionInfoSource info,
        IConnectionCommandService commands,
        int resetIndex,
        IProgress<ApplyModelSettingsProgress>? progress,
        CancellationToken ct)
    {
        if (info == null)
        {
            throw new ArgumentNullException(nameof(info));
        }

        if (commands == null)
        {
            throw new ArgumentNullException(nameof(commands));
        }

        // Status probes run every 80 ms with a 120 ms timeout each, reopen attempts run every 200
        // ms, confirmation waits 900 ms after the first reopen and then runs at most every 300 ms.
        var offProbeInterval = TimeSpan.FromMilliseconds(80);
        var offProbeTimeout = TimeSpan.FromMilliseconds(120);
        var reopenInterval = TimeSpan.FromMilliseconds(200);
        var settleAfterReopen = TimeSpan.FromMilliseconds(900);
        var onAttemptInterval = TimeSpan.FromMilliseconds(300);

        // Counts consecutive failed status probes; any successful probe resets it to 0.
        var ngStreak = 0;
        var offDetected = false;
        var nextOffProbeUtc = DateTime.UtcNow;
        var nextReopenUtc = DateTime.UtcNow;
        var nextOnAttemptUtc = DateTime.UtcNow;
        DateTime? firstReopenUtc = null;

        // With the seed at 0, the first call uses 1000 for the request popup and 1001 for the
        // confirmation, and the next call starts at 2000.
        var popupSerial = Interlocked.Add(ref s_popupSerialSeed, 1000);
        Report(
            ApplyModelSettingsPhase.PowerResetInProgress,
            online: true,
            popupKind: ApplyModelPopupKind.PowerResetRequest,
            popupSerial: popupSerial
        );

        while (true)
        {
            ct.ThrowIfCancellationRequested();
            if (!offDetected)
            {
                if (DateTime.UtcNow >= nextOffProbeUtc)
                {
                    nextOffProbeUtc = DateTime.UtcNow + offProbeInterval;
                    var alive = await ProbeOfflinePollAsync().ConfigureAwait(false);
                    ngStreak = alive ? 0 : ngStreak + 1;
                    // Five failed probes in a row, at least 80 ms apart, mark the drive as off.
                    if (ngStreak >= 5)
                    {
                        offDetected = true;
                        firstReopenUtc = null;
                        Report(
                            ApplyModelSettingsPhase.PowerOffDetected,
                            online: false,
                            popupKind: ApplyModelPopupKind.None,
                            popupSerial: popupSerial
                        );
                    }
                }

                // The short sleep keeps the loop from spinning while no probe is due.
                await Task.Delay(10, ct).ConfigureAwait(false);
                continue;
            }

            // Reopen attempts stop after the first success, so a failing confirmation later never
            // triggers another reopen.
            if (firstReopenUtc == null && DateTime.UtcNow >= nextReopenUtc)
            {
                nextReopenUtc = DateTime.UtcNow + reopenInterval;
                // Reopen errors, cancellation included, are swallowed here; cancellation is still
                // observed at the top of the loop and by the delay.
                try
                {
                    var reopened = await commands.TryReopenTransportAsync(ct).ConfigureAwait(false);
                    if (reopened)
                    {
                        firstReopenUtc = DateTime.UtcNow;
                        Report(
                            ApplyModelSettingsPhase.PowerOnDetected,
                            online: true,
                            popupKind: ApplyModelPopupKind.None,
                            popupSerial: popupSerial
                        );
                    }
                }
                catch
                {
                }
            }

            // Confirmation waits until 900 ms have passed since the reopen and the 300 ms spacing
            // between attempts has elapsed.
            if (firstReopenUtc.HasValue
                && DateTime.UtcNow - firstReopenUtc.Value >= settleAfterReopen
                && DateTime.UtcNow >= nextOnAttemptUtc)
            {
                nextOnAttemptUtc = DateTime.UtcNow + onAttemptInterval;
                var online = await ProbeOnlineConfirmAsync().ConfigureAwait(false);
                if (online)
                {
                    // The confirmation popup takes the next serial, so it differs from the request
                    // popup's serial.
                    popupSerial++;
                    Report(
                        ApplyModelSettingsPhase.PowerResetConfirmed,
                        online: true,
                        popupKind: ApplyModelPopupKind.PowerResetConfirmedInfo,
                        popupSerial: popupSerial
                    );
                    return;
                }
            }

            await Task.Delay(10, ct).ConfigureAwait(false);
        }

        void Report(
            ApplyModelSettingsPhase phase,
            bool? online,
            ApplyModelPopupKind popupKind,
            int popupSerial
        )
        {
            // Every report carries the same footer text and busy flag; only the phase, online
            // state, popup kind and serial vary.
            progress?.Report(
                new ApplyModelSettingsProgress(
                    phase,
                    AppText.Footer_PowerResetInProgress,
                    Busy: true,
                    ProgressPercent: null,
                    ConnectionOnline: online,
                    ResetIndex: resetIndex,
                    PopupSerial: popupSerial,
                    PopupKind: popupKind
                )
            );
        }

        async Task<bool> ProbeOfflinePollAsync()
        {
            await using (await commands.EnterIoAsync(ct).ConfigureAwait(false))
            {
                var port = info.CurrentDriverPort;
                // A missing port counts as a failed probe.
                if (port == null)
                {
                    return false;
                }

                // The linked source limits each probe to 120 ms; a timeout, an error, an empty
                // reply or "?" all count as not alive.
                using var sendCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                sendCts.CancelAfter(offProbeTimeout);
                try
                {
                    var raw = (await port.ReadDriverStatusAsync(sendCts.Token).ConfigureAwait(false) ?? "").Trim();
                    if (raw.Length == 0)
                    {
                        return false;
                    }

                    // `?` は応答なしとして扱う。
                    if (raw == "?")
                    {
                        return false;
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        async Task<bool> ProbeOnlineConfirmAsync()
        {
            try
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // Each confirmation attempt is limited to 1800 ms; a timeout or any error counts
                // as not yet online.
                cts.CancelAfter(TimeSpan.FromMilliseconds(1800));
                var refreshed = await commands.RefreshConnectSnapshotAsync(cts.Token).ConfigureAwait(false);

                // 接続スナップショットが取れ、ファーム番号が有効なら復帰とみなす
                return refreshed is not null
                    && refreshed.Firmware.Main > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
