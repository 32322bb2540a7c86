/*
 * Base-library members that net48 / Mono's framework lack, added as C# 14 extension members so
 * the call sites stay as written.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;

namespace TalteVik.Infrastructure;

internal static class Polyfills
{
    extension(Environment)
    {
        /// <summary>Milliseconds of a monotonic clock (Stopwatch), like .NET's TickCount64.</summary>
        public static long TickCount64 => (long)(Stopwatch.GetTimestamp() * (1000.0 / Stopwatch.Frequency));

        /// <summary>Path of the started executable (under Mono the entry assembly, not the mono binary).</summary>
        public static string? ProcessPath =>
            Assembly.GetEntryAssembly()?.Location is { Length: > 0 } path
                ? path
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
    }

    extension(ValueTask)
    {
        public static ValueTask CompletedTask => default;

        public static ValueTask<T> FromResult<T>(T result) => new ValueTask<T>(result);
    }

    extension(GC)
    {
        public static T[] AllocateUninitializedArray<T>(int length, bool pinned = false) => new T[length];
    }

    extension<T>(Task<T> task)
    {
        /// <summary>Waits for the task; TimeoutException when the timeout passes first, OperationCanceledException when ct fires.</summary>
        public async Task<T> WaitAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var delay = Task.Delay(timeout, cts.Token);
            if (await Task.WhenAny(task, delay).ConfigureAwait(false) != task)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new TimeoutException();
            }
            cts.Cancel();
            return await task.ConfigureAwait(false);
        }
    }

    extension(TcpClient client)
    {
        /// <summary>Connects; when ct fires first the socket is closed and OperationCanceledException is thrown.</summary>
        public async Task ConnectAsync(string host, int port, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (cancellationToken.Register(client.Close))
            {
                try
                {
                    await client.ConnectAsync(host, port).ConfigureAwait(false);
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
        }
    }
}
