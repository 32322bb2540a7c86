/*
 * General retry policy: up to five retries, 30 ms apart.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class Retry
        {
            public const int RetryMax = 5;
            public const int RetryDelayMs = 30;
        }
    }
}
