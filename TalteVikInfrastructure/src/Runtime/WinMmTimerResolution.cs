/*
 * Keeps the system timer resolution at 1 ms while any token from Begin1ms is still open. The first
 * token calls timeBeginPeriod(1) and the last one disposed calls timeEndPeriod(1), so nested
 * callers share one request.
 */
using System.Runtime.InteropServices;

namespace TalteVik.Infrastructure.Runtime;

/// <summary>Refcounted winmm timer resolution.</summary>
internal static class WinMmTimerResolution
{
    private static int _refCount;

    [DllImport("winmm.dll", ExactSpelling = true)]
    private static extern uint timeBeginPeriod(uint uPeriod);

    [DllImport("winmm.dll", ExactSpelling = true)]
    private static extern uint timeEndPeriod(uint uPeriod);

    public static IDisposable Begin1ms()
    {
        // Only the call that takes the count from 0 to 1 raises the resolution.
        if (Interlocked.Increment(ref _refCount) == 1)
            timeBeginPeriod(1);

        return new Token();
    }

    private sealed class Token : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            // A token lowers the count only once, however often it is disposed.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;
            // If the count drops below 0, it is reset to 0 and timeEndPeriod is not called again.
            var remaining = Interlocked.Decrement(ref _refCount);
            if (remaining == 0)
                timeEndPeriod(1);
            else if (remaining < 0)
                Interlocked.Exchange(ref _refCount, 0);
        }
    }
}
