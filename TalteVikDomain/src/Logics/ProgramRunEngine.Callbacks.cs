/*
 * Delivers progress and finish callbacks on the SynchronizationContext captured by StartAsync, or
 * inline on the run task when none was captured. Posted callbacks swallow their exceptions so run
 * cleanup continues; inline calls do not.
 */
using System;
using System.Threading;

namespace TalteVik.Domain.Logics;

public sealed partial class ProgramRunEngine
{
    private static void NotifyProgress(
        SynchronizationContext? ui,
        Action<int, int>? progress,
        int step,
        int times)
    {
        if (progress == null)
            return;

        PostToUi(ui, () => progress(step, times));
    }

    private void NotifyFinished(
        SynchronizationContext? ui,
        string? error,
        Action<string?>? onFinished)
    {
        if (onFinished == null)
            return;

        PostToUi(ui, () => onFinished(error));
    }

    private static void PostToUi(SynchronizationContext? ui, Action action)
    {
        if (ui == null)
        {
            action();
            return;
        }

        // Post queues the callback without waiting, so the run continues before the callback
        // executes.
        ui.Post(static state =>
        {
            try
            {
                ((Action)state!).Invoke();
            }
            catch
            {
                // UI callback faults must not corrupt execution cleanup.
            }
        }, action);
    }
}
