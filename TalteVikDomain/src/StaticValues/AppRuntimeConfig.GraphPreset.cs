/*
 * Holds a single default, in milliseconds, for sampling in the preset trend section, separate from
 * the high-speed interval in GraphView.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class GraphPreset
        {
            /// <summary>
            /// Default sample interval for the Trend → Preset section (ms).
            /// </summary>
            public const int DefaultSampleIntervalMs = 30;
        }
    }
}
