/*
 * Timing for the streaming worker. It polls every 100 ms when idle and every 10 ms while a graph
 * is active. It treats 500 ms without data as offline and uses 2500 ms as the reconnect threshold.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class StreamingWorker
        {
            public const int OfflineThresholdMs = 500;
            public const int IdlePollIntervalMs = 100;
            public const int ActiveGraphPollIntervalMs = 10;
            public const int ReconnectThresholdMs = 2500;

            /// <summary>NAK / fault / read-fail 後の再試行待ち。
            /// CHKSUM_FAULT の不定周期発生に対応するため、2500ms に設定。高速グラフログとの比較時にログ欠損を防ぐ。
            /// OFFLINE 判定 (ReconnectThresholdMs=2500ms) を超えないよう 2500ms に設定。</summary>
            public const int ReconnectAttemptIntervalMs = 2500;
        }
    }
}
