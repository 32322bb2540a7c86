/*
 * Feed of driver state snapshots. Subscribers receive each new snapshot by event and can read the
 * last one received. They can override the INPOS range until the returned handle is disposed. They
 * can also check whether high-speed graph or in-position streaming is active.
 */
using TalteVik.Domain.ValueObjects.Drivers;
using System;

namespace TalteVik.Domain.Repositories.Feeds
{
    public interface IDriverSnapshotFeed : IDisposable
    {
        /// <summary>最新の状態スナップショットが更新されたとき（UIスレッド外から呼ばれる可能性があります）。</summary>
        event Action<DriverSnapshot> SnapshotUpdated;

        /// <summary>最後に受信したスナップショット。WaitForStopConfirmationAsync 等のタイムアウト時の診断に使用。</summary>
        DriverSnapshot LastSnapshot { get; }

        /// <summary>Temporarily overrides the INPOS range; disposing the result restores it.</summary>
        IDisposable BeginInposRangeOverride(int inposRange);

        /// <summary>True while a high-speed graph lease is active.</summary>
        bool IsHighSpeedGraphActive { get; }

        bool IsHighSpeedInPositionActive { get; }
    }
}
