/*
 * A single 800 ms timeout that bounds the graph restore step.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class GraphRestore
        {
            public const int TimeoutMs = 800;
        }
    }
}
