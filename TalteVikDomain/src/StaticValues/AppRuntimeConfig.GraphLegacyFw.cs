/*
 * Converts MC110 graph samples in two steps. TryBuildMc110HighSpeedContext reads parameters 34,
 * 35, 36 and 38 once from the cached list into an immutable context. RawToDisplayMc110HighSpeed
 * then scales each raw sample using that context alone. Firmware main 220 or higher skips the
 * parameters and shows raw values directly. Below 220, a context is built only when the encoder
 * pulse count is positive and the sampling period is known.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        /// <summary>
        /// MC110: fw000-spec high-speed streaming — one capture-entry / SW-change read cache (not per sample).
        /// </summary>
        public static class GraphLegacyFw
        {
            /// <summary>
            /// Param36 codes 0, 1 and 2 map to sampling periods of 250, 500 and 1000 µs. Any other
            /// code yields 0, and that 0 makes context building fail.
            /// </summary>
            public const int SpeedSamplingPeriodParam36_250us = 0;
            public const int SpeedSamplingPeriodParam36_500us = 1;
            public const int SpeedSamplingPeriodParam36_1000us = 2;
            public const double SpeedSamplingPeriodUs250 = 250.0;
            public const double SpeedSamplingPeriodUs500 = 500.0;
            public const double SpeedSamplingPeriodUs1000 = 1000.0;
            /// <summary>param36 speed sample period µs; 0 otherwise.</summary>
            public static double GetSpeedCoefFromParam36(int value)
            {
                return value switch
                {
                    SpeedSamplingPeriodParam36_250us => SpeedSamplingPeriodUs250,
                    SpeedSamplingPeriodParam36_500us => SpeedSamplingPeriodUs500,
                    SpeedSamplingPeriodParam36_1000us => SpeedSamplingPeriodUs1000,
                    _ => 0.0,
                };
            }

            /// <summary>Build context from current parameter list (params 34,35,36,38). Returns false if not ready for streaming.</summary>
            public static bool TryBuildMc110HighSpeedContext(IReadOnlyList<string>? currentParameterList, int firmwareMain, out Mc110HighSpeedContext ctx)
            {
                ctx = default;
                // This is checked before the list, so firmware 220 and later succeeds even with a
                // null or empty list. MotorPulse and SpeedCoefUs stay zero in that mode and are
                // never read.
                if (firmwareMain >= 220)
                {
                    ctx = new Mc110HighSpeedContext(firmwareMain, directRawDisplay: true, motorPulse: 0, speedCoefUs: 0.0);
                    return true;
                }

                if (currentParameterList == null || currentParameterList.Count == 0)
                    return false;

                // Values are read by list position. If any of the four is missing or fails to
                // parse as an integer, ctx stays default and the method returns false.
                if (!TryReadInt(currentParameterList, 34, out int paramEncHigh))
                    return false;
                if (!TryReadInt(currentParameterList, 35, out int paramEncLow))
                    return false;
                if (!TryReadInt(currentParameterList, 36, out int paramSpeedPeriodFlag))
                    return false;
                if (!TryReadInt(currentParameterList, 38, out int paramSensorInput))
                    return false;

                int motorPulse = CalcMotorEncoderPulse(paramEncHigh, paramEncLow, paramSensorInput);
                // A zero pulse count would make the speed formula divide by zero, so it is
                // rejected here.
                if (motorPulse <= 0)
                    return false;

                double speedCoefUs = GetSpeedCoefFromParam36(paramSpeedPeriodFlag);
                if (speedCoefUs <= 0.0)
                    return false;

                ctx = new Mc110HighSpeedContext(firmwareMain, directRawDisplay: false, motorPulse, speedCoefUs);
                return true;
            }

            /// <summary>MC110 fw000 graph raw → display (m/s, A, V) using context only.</summary>
            public static double RawToDisplayMc110HighSpeed(in Mc110HighSpeedContext ctx, int sig, long raw)
            {
                // In direct mode, current channels hold IEEE float bits in the low 32 bits of raw.
                // The unchecked cast drops any upper bits before the bits are reinterpreted.
                if (ctx.DirectRawDisplay)
                {
                    if (sig == 5 || sig == 6 || sig == 7 || sig == 8)
                        return BitConverter.Int32BitsToSingle(unchecked((int)raw));
                    return raw;
                }

                // Speed is raw × period µs × 60 / pulses. For example, raw 100 at 250 µs with
                // 50000 pulses gives 100 × 250 × 60 / 50000 = 30.
                if (sig == 3 || sig == 4)
                    return raw * ctx.SpeedCoefUs * 60.0 / ctx.MotorPulse;

                // Current is raw / 3072 / √2. For example, raw 4344 gives about 1.0.
                if (sig == 5 || sig == 6 || sig == 7 || sig == 8)
                    return raw / 3072.0 / Math.Sqrt(2.0);

                return raw;
            }

            private static bool TryReadInt(IReadOnlyList<string> list, int index, out int value)
            {
                value = 0;
                if (list == null)
                    return false;
                // Casting to uint turns a negative index into a very large value, so one compare
                // rejects both negative and too-large indices.
                if ((uint)index >= (uint)list.Count)
                    return false;
                // Null and blank entries count as unreadable. Parsing uses the invariant culture,
                // so the locale never changes the result.
                string s = (list[index] ?? "").Trim();
                if (s.Length == 0)
                    return false;
                return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }

            private static int CalcMotorEncoderPulse(int encHigh, int encLow, int sensorType)
            {
                // High and low parameters combine as high × 10000 + low. For example, high 1 and
                // low 2500 give 12500.
                int encoderPulse = (encHigh * 10000) + encLow;
                if (encoderPulse <= 0)
                    return 0;

                // When bit 0x40 of param38 is clear, the count is quadrupled (12500 becomes
                // 50000). When the bit is set, the count is used as is.
                if ((sensorType & 0x40) == 0)
                    return encoderPulse * 4;
                return encoderPulse;
            }

            /// <summary>
            /// Immutable snapshot of everything the conversion needs. It is built once per capture
            /// and then passed to every sample conversion.
            /// </summary>
            public readonly struct Mc110HighSpeedContext
            {
                public Mc110HighSpeedContext(int firmwareMain, bool directRawDisplay, int motorPulse, double speedCoefUs)
                {
                    FirmwareMain = firmwareMain;
                    DirectRawDisplay = directRawDisplay;
                    MotorPulse = motorPulse;
                    SpeedCoefUs = speedCoefUs;
                }

                public int FirmwareMain { get; }

                public bool DirectRawDisplay { get; }

                /// <summary>Valid when !DirectRawDisplay.</summary>
                public int MotorPulse { get; }

                public double SpeedCoefUs { get; }
            }
        }
    }
}
