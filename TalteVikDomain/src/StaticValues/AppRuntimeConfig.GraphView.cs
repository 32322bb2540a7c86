/*
 * Pacing limits for the live graph. High-speed sampling is requested at 1 ms, the UI refreshes
 * every 33 ms (about 30 times a second) and auxiliary readouts refresh every 200 ms. Each tick
 * also caps how many plot and trigger samples it processes.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class GraphView
        {
            public const int HighSpeedRequestedSampleIntervalMs = 1;
            public const int LiveUiUpdateIntervalMs = 33;
            /// <summary>INPOS, digital I/O, and other periodic readouts on the live graph.</summary>
            public const int LiveAuxiliaryRefreshIntervalMs = 200;
            public const int MaxPlotSamplesPerUiTick = 256;
            /// <summary>
            /// The queue holds four ticks' worth of plot samples at the per-tick cap (4 × 256 =
            /// 1024).
            /// </summary>
            public const int LivePlotQueueCapacity = 1024;

            /// <summary>
            /// Upper bound on every-sample trigger rows processed per 33 ms tick.
            /// Without this, a 1 ms high-speed capture × 3 triggers per sample can produce 1000+ HandleTriggerSample calls per tick,
            /// starving the Avalonia render thread. Cap is intentionally higher than MaxPlotSamplesPerUiTick because trigger
            /// evaluation must not lose edges — instead, we time-slice and let subsequent ticks drain the rest.
            /// </summary>
            public const int MaxTriggerSamplesPerUiTick = 512;
            /// <summary>
            /// Allows two plot points per pixel of chart width, so an 800-pixel chart draws about
            /// 1600 points.
            /// </summary>
            public const int PlotPointsPerChartPixel = 2;
            public const int TargetGridDivisions = 10;
        }
    }
}
