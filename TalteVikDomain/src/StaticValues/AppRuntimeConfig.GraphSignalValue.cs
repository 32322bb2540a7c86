/*
 * Converts raw driver readings to display units according to the firmware branch. Speed channels 3
 * and 4 become RPM, current channels 5 to 8 become amperes RMS, and other channels pass through
 * unchanged. All MC200 and MC300 branches share one scaling helper. MC110 branches throw here and
 * must instead go through GraphLegacyFw with a cached context. Unknown branches also throw
 * NotSupportedException.
 */
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;
using System;

namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class GraphSignalValue
        {
            // ===== Session / FW-specific raw→display coefficients =====
            public static readonly double ArmsRoot2 = Math.Sqrt(2.0);

            /// <summary>FW300+ speed: 100 raw = 1 RPM.</summary>
            public const double Fw300PlusSpeedRawPerRpm = 100.0;

            /// <summary>FW300–302 and FW400 current: milliampere raw (1000 × √2 per A RMS).</summary>
            public static readonly double MilliAmpRawPerArms = 1000.0 * ArmsRoot2;

            /// <summary>
            /// MC200 FW300/FW301 low-speed status only: raw current signed A-scale = raw × 40.3 / 32768;
            /// Arms = raw × 40.3 / 32768 / √2.
            /// </summary>
            public const double Mc200LegacyStatusCurrentScaleNumerator = 40.3;
            /// <summary>
            /// Example of the legacy scale: raw 32768 gives 40.3 / √2 ≈ 28.5 A RMS.
            /// </summary>
            public const double Mc200LegacyStatusCurrentScaleDenominator = 32768.0;

            /// <summary>
            /// Each branch dispatches to its own method, so a branch that needs a different scale
            /// can change just that method.
            /// </summary>
            public static double RawToDisplay(DriverFirmwareBranch branch, int sig, long raw) =>
                branch switch
                {
                    DriverFirmwareBranch.Mc110_Fw000 => RawToDisplayMc110Graph(sig, raw),
                    DriverFirmwareBranch.Mc110_Fw210 => RawToDisplayMc110Graph(sig, raw),
                    DriverFirmwareBranch.Mc200_Fw300 => RawToDisplayMc200_Fw300(sig, raw),
                    DriverFirmwareBranch.Mc200_Fw301_01J => RawToDisplayMc200_Fw301_01J(sig, raw),
                    DriverFirmwareBranch.Mc200_Fw302_01 => RawToDisplayMc200_Fw302_01OrLater(sig, raw),
                    DriverFirmwareBranch.Mc200_Fw302_03B => RawToDisplayMc200_Fw302_01OrLater(sig, raw),
                    DriverFirmwareBranch.Mc300_Fw400 => RawToDisplayMc300_Fw400(sig, raw),
                    _ => throw new NotSupportedException($"Unsupported graph signal branch: {branch}"),
                };

            /// <summary>
            /// Channel 4 stands in for speed. On MC110 branches this call throws, as does every
            /// wrapper below.
            /// </summary>
            public static double SpeedRawToRpm(DriverFirmwareBranch branch, int raw) =>
                RawToDisplay(branch, 4, raw);

            /// <summary>
            /// The nullable overloads return null for a missing reading instead of converting it.
            /// </summary>
            public static double? SpeedRawToRpm(DriverFirmwareBranch branch, int? raw) =>
                raw.HasValue ? SpeedRawToRpm(branch, raw.Value) : null;

            /// <summary>
            /// Channel 6 stands in for current, the same way channel 4 stands in for speed.
            /// </summary>
            public static double CurrentRawToArms(DriverFirmwareBranch branch, int raw) =>
                RawToDisplay(branch, 6, raw);

            public static double? CurrentRawToArms(DriverFirmwareBranch branch, int? raw) =>
                raw.HasValue ? CurrentRawToArms(branch, raw.Value) : null;

            /// <summary>
            /// FW300 and FW301-01J status reads use the 40.3/32768 scale instead of milliampere
            /// raw. Every other branch falls back to the graph current scale.
            /// </summary>
            public static double CurrentRawToArmsLegacyStatus(DriverFirmwareBranch branch, int raw)
            {
                if (branch == DriverFirmwareBranch.Mc200_Fw300 ||
                    branch == DriverFirmwareBranch.Mc200_Fw301_01J)
                    return raw * Mc200LegacyStatusCurrentScaleNumerator / Mc200LegacyStatusCurrentScaleDenominator / ArmsRoot2;
                return CurrentRawToArms(branch, raw);
            }

            /// <summary>MC110 routes must use <see cref="AppRuntimeConfig.GraphLegacyFw.RawToDisplayMc110HighSpeed"/> with a cached context.</summary>
            private static double RawToDisplayMc110Graph(int sig, long raw) =>
                throw new NotSupportedException(
                    "MC110 graph conversion must use GraphLegacyFw.RawToDisplayMc110HighSpeed with cached FW000 graph context.");

            private static double RawToDisplayMc200_Fw300(int sig, long raw) =>
                RawToDisplayFw300PlusMilliAmpRaw(sig, raw);

            private static double RawToDisplayMc200_Fw301_01J(int sig, long raw) =>
                RawToDisplayFw300PlusMilliAmpRaw(sig, raw);

            private static double RawToDisplayMc200_Fw302_01OrLater(int sig, long raw) =>
                RawToDisplayFw300PlusMilliAmpRaw(sig, raw);

            private static double RawToDisplayMc300_Fw400(int sig, long raw) =>
                RawToDisplayFw300PlusMilliAmpRaw(sig, raw);

            /// <summary>
            /// Example: speed raw 150000 / 100 gives 1500 RPM, and current raw 1414 / (1000 × √2)
            /// gives about 1.0 A RMS.
            /// </summary>
            private static double RawToDisplayFw300PlusMilliAmpRaw(int sig, long raw)
            {
                if (IsSpeedSignal(sig))
                    return raw / Fw300PlusSpeedRawPerRpm;
                if (IsCurrentSignal(sig))
                    return raw / MilliAmpRawPerArms;
                return raw;
            }

            private static bool IsSpeedSignal(int sig) =>
                sig == 3 || sig == 4;

            /// <summary>
            /// Channel numbers mean the same here as in GraphLegacyFw: 3–4 are speed and 5–8 are
            /// current.
            /// </summary>
            private static bool IsCurrentSignal(int sig) =>
                sig == 5 ||
                sig == 6 ||
                sig == 7 ||
                sig == 8;
        }
    }
}
