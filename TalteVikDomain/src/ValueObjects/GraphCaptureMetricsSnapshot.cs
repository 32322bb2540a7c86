/*
 * Holds a read-only set of frame count, gap count and inter-frame interval statistics in
 * milliseconds.
 */
namespace TalteVik.Domain.ValueObjects
{
    /// <summary>
    /// グラフ記録中のフレーム統計スナップショット（UI 表示専用の読み取りモデル）。
    /// 取得元は `IGraphViewModel.CaptureMetricsSnapshot`（アプリ層からはモード別 `IMotionSession.Capture.Metrics` 経由）。
    /// </summary>
    public readonly struct GraphCaptureMetricsSnapshot
    {
        public readonly long FrameCount;
        public readonly long GapCount;

        // Time interval statistics (ms between consecutive incoming frames).
        public readonly double AvgIntervalMs;
        public readonly double MinIntervalMs;
        public readonly double MaxIntervalMs;
        public readonly double StdDevIntervalMs;
        /// <summary>
        /// The constructor copies arguments without checking them, so this flag is the only signal
        /// that the interval fields carry values. Readers should test it before showing average,
        /// minimum, maximum or standard deviation.
        /// </summary>
        public readonly bool HasIntervalStats;
        public GraphCaptureMetricsSnapshot(long frameCount, long gapCount, double avgIntervalMs, double minIntervalMs, double maxIntervalMs, double stdDevIntervalMs, bool hasIntervalStats)
        {
            FrameCount = frameCount;
            GapCount = gapCount;
            AvgIntervalMs = avgIntervalMs;
            MinIntervalMs = minIntervalMs;
            MaxIntervalMs = maxIntervalMs;
            StdDevIntervalMs = stdDevIntervalMs;
            HasIntervalStats = hasIntervalStats;
        }
    }
}
