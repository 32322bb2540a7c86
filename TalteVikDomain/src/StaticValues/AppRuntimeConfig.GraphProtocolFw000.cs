namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        /// <summary>Values for the FW000 (MC110, pre-fw2.00) graph streaming protocol.</summary>
        public static class GraphProtocolFw000
        {
            /// <summary>Start real-time mode value.</summary>
            public const int StartRealtimeValue = 0x11; // 17

            /// <summary>Stop real-time mode first value.</summary>
            public const int StopRealtimeValue1 = 0x20; // 32

            /// <summary>Stop real-time mode second value.</summary>
            public const int StopRealtimeValue2 = 0x02;

            /// <summary>Minimum supported FW MAIN for streaming high-speed graph.</summary>
            public const int MinSupportedFwMain = 208; // 0xD0
        }
    }
}
