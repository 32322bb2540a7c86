/*
 * Contract for a background streaming worker. It reports online and streaming state changes,
 * forwards raw samples, and starts or stops streaming on request. StreamingRequested is exposed
 * separately from the StreamingStateChanged events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Repositories.Sessions
{
    public interface IConnectionStreamingWorker : IAsyncDisposable
    {
        bool StreamingRequested { get; }

        event EventHandler<bool> OnlineStateChanged;
        event EventHandler<bool> StreamingStateChanged;
        event EventHandler<DriverSampleRaw> SampleReceived;

        Task EnsureStreamingAsync(CancellationToken ct = default);
        Task StopStreamingAsync(CancellationToken ct = default);
    }
}
