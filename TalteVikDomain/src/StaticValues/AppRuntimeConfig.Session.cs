/*
 * Caps the wait while disposing a session at 1.5 seconds.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class Session
        {
            public const int DisposeWaitTimeoutMs = 1500;
        }
    }
}
