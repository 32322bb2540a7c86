/*
 * Contract for graph capture steps on a connected driver: applying a default preset, switching the
 * graph status on or off, and beginning high-speed capture with a sample period and mask902.
 * Disposing the handle returned by BeginHighSpeedAsync ends the high-speed capture.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Sessions;

namespace TalteVik.Domain.Logics
{
    public interface IGraphCaptureProtocol
    {
        Task ApplyDefaultPresetAsync(IConnectionInfoSource info, IConnectionCommandService commands, CancellationToken ct = default);
        Task TrySetDriverGraphStatusAsync(IConnectionInfoSource info, IConnectionCommandService commands, bool on, CancellationToken ct = default);
        Task<IAsyncDisposable> BeginHighSpeedAsync(IConnectionInfoSource info, IConnectionCommandService commands, int sampleMs, int mask902, CancellationToken ct = default);
    }
}
