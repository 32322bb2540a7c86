/*
 * A single 200 ms period for status and snapshot reads.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class StatusAndSnapshot
        {
            public const int IntervalMs = 200;
        }
    }
}
