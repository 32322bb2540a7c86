/*
 * Listener for high-speed graph frames on a shared command transport. Callers bind a transport,
 * set the mask and INPOS range with Configure, then take leases with Acquire. The first lease
 * starts observation and disposing the last one stops it. Each accepted frame raises FrameReceived
 * with a timestamp and an array of raw values.
 */
using TalteVik.Domain.Repositories.Transports;
using System;

namespace TalteVik.Domain.Repositories.Feeds
{
    /// <summary>
    /// Configure's getServoOn is an optional callback, and an inposRange of -1 leaves
    /// CurrentInposRange unset.
    /// </summary>
    public interface IGraphStreamFeed : IDisposable
    {
        /// <summary>Attach the shared listener port. Idempotent when already bound to the same port.</summary>
        void Bind(ICommandTransport transport);

        /// <summary>Raised for each observed high-speed streaming response.</summary>
        event Action<DateTime, long[]> FrameReceived;

        /// <summary>True after a high-speed setup command requested a listener.</summary>
        bool IsActive { get; }

        /// <summary>Current streaming mask.</summary>
        int CurrentMask902 { get; }

        /// <summary>Current INPOS range (-1 if unset by this feed).</summary>
        int CurrentInposRange { get; }

        /// <summary>Apply streaming mask settings. Starts observation lazily.</summary>
        void Configure(int mask902, int inposRange = -1, Func<bool>? getServoOn = null);

        /// <summary>Acquire a stream lease. The first lease starts observation; the last one stops it.</summary>
        IDisposable Acquire();

        /// <summary>Frames rejected for bad BCC (diagnostic).</summary>
        long ParseFailCount { get; }
    }
}
