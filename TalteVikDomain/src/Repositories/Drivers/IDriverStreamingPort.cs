/*
 * Contract for a driver port that streams samples. Callers lease streaming with
 * EnsureStreamingAsync, receive each sample through SampleReceived and release with
 * StopStreamingAsync. After a command finishes, callers call KickStreamingAsync so reading
 * resumes. The port is disposed asynchronously.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Repositories.Drivers
{
    public interface IDriverStreamingPort : IAsyncDisposable
    {
        /// <summary>True if streaming is currently active on the driver.</summary>
        bool IsStreamingOn { get; }

        /// <summary>Raised when a sample is received from the driver.</summary>
        event EventHandler<DriverSampleRaw> SampleReceived;

        /// <summary>Ensure streaming is running. Sends setup on 0→1 leases.</summary>
        Task EnsureStreamingAsync(CancellationToken ct = default);

        /// <summary>Stop streaming. Sends stop only when deciding to stop.</summary>
        Task StopStreamingAsync(CancellationToken ct = default);

        /// <summary>Kick the streaming loop to resume reading (call after command completes).</summary>
        Task KickStreamingAsync(CancellationToken ct = default);
    }
}
