/*
 * Three reply timeouts for driver commands: 300 ms for normal replies, 1 s for middle replies and
 * 8 s for slow ones.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class DriverCommand
        {
            public const int NormalReplyTimeoutMs = 300;
            public const int MiddleReplyTimeoutMs = 1000;
            public const int SlowReplyTimeoutMs = 8000;
        }
    }
}
