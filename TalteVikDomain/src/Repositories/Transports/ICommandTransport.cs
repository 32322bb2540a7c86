/*
 * Defines the serial transport contract. Callers send a command line and await either a text reply
 * or a fixed count of bytes, and they can drain pending input. Unsolicited lines and receive
 * activity arrive through events and LastRxUtc.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalteVik.Domain.Repositories.Transports;

public interface ICommandTransport : IAsyncDisposable
{
    event EventHandler<string>? LineReceived;

    Task<string> SendAsync(string line, int timeoutMs, CancellationToken ct = default);

    Task<byte[]> SendBytesAsync(string line, int expectedBytes, int timeoutMs, CancellationToken ct = default);

    Task DrainAsync(CancellationToken ct = default);

    /// <summary>
    /// Optional: raise when transport receives any bytes (drained or consumed).
    /// </summary>
    event EventHandler<DateTime>? RxActivityUtcUpdated;

    // 後方互換：受信イベントにDateTime（UTC）を付けたもの
    public event EventHandler<LineReceivedUtcEventArgs>? LineReceivedUtc
    {
        // The default accessors drop every handler, so a subscriber gets no calls unless an
        // implementation supplies its own accessors.
        add { }
        remove { }
    }

    /// <summary>
    /// Last monotonic-ish UTC time when any bytes/lines were observed by this transport.
    /// </summary>
    DateTime LastRxUtc { get; }

    public sealed class LineReceivedUtcEventArgs : EventArgs
    {
        public DateTime Utc { get; }
        public string Line { get; }

        public LineReceivedUtcEventArgs(DateTime utc, string line)
        {
            Utc = utc;
            Line = line ?? "";
        }
    }
}
