/*
 * Holds one graph sample: a UTC capture time, elapsed ticks that are never negative, and a display
 * array that is either null or has at least nine values. TimeMs and TimeMsExact derive
 * milliseconds from the ticks.
 */
using System;

namespace TalteVik.Domain.ValueObjects
{
    public sealed class GraphSample10
    {
        public DateTime UtcTime { get; }

        /// <summary>経過 Tick</summary>
        public long ElapsedTicks { get; }

        /// <summary>
        /// ElapsedTicks / TimeSpan.TicksPerMillisecond
        /// </summary>
        public long TimeMs
        {
            get
            {
                // Truncates toward zero, so 25,000 ticks give 2 ms while TimeMsExact gives 2.5.
                if (ElapsedTicks > 0)
                    return ElapsedTicks / TimeSpan.TicksPerMillisecond;

                return 0;
            }
        }

        /// <summary>小数ms確認用。</summary>
        public double TimeMsExact => ElapsedTicks / (double)TimeSpan.TicksPerMillisecond;

        public double[] Display10 { get; }

        public GraphSample10(DateTime utcTime, long elapsedTicks, double[] display10)
        {
            // A null array is accepted; only a non-null array shorter than nine throws.
            if (display10 != null && display10.Length < 9)
                throw new ArgumentException("display10 must have at least 9 elements.", nameof(display10));

            UtcTime = utcTime.Kind == DateTimeKind.Utc ? utcTime : utcTime.ToUniversalTime();
            ElapsedTicks = elapsedTicks < 0 ? 0 : elapsedTicks;
            Display10 = display10;
        }
    }
}
