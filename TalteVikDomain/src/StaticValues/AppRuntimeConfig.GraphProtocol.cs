/*
 * Retry delays for graph protocol commands: 30 ms for FW000 drivers and 50 ms for FW300 drivers.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class GraphProtocol
        {
            public const int RetryDelayMsFw000 = 30;
            public const int RetryDelayMsFw300 = 50;
        }
    }
}
