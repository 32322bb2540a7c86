/*
 * Groups the limits for a graph stop sequence: up to five attempts 20 ms apart, a 150 ms
 * post-drain timeout, and a count and spacing for redundant sends.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class GraphStop
        {
            /// <summary>
            /// AttemptMax is a property while its neighbours are constants, so it cannot appear
            /// where C# requires a constant, such as a switch label or attribute argument.
            /// </summary>
            public static int AttemptMax => 5;
            public const int AttemptDelayMs = 20;

            public const int PostDrainTimeoutMs = 150;

            public const int RedundantSendCount = 0;

            public const int RedundantSendDelayMs = 5;
        }
    }
}
