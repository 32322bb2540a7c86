/*
 * Keeps trigger settings for eleven signals, each with an availability flag. SetAvailable marks
 * which signals exist and switches off any enabled trigger on a signal that is not available, then
 * raises Changed once if anything changed. Settings returned by the indexer are mutable, and edits
 * to them raise nothing, so callers call NotifyChanged after editing.
 */
using System;
using System.Collections.Generic;

namespace TalteVik.Domain.ValueObjects
{
    public sealed class TriggerSetting
    {
        public bool Enabled;
        public double Level;
        public TriggerSlope Slope;

        public TriggerSetting()
        {
            Enabled = false;
            Level = 0.0;
            Slope = TriggerSlope.Rising;
        }
    }

    public sealed class TriggerConfig
    {
        public const int SignalCount = 11;

        private readonly TriggerSetting[] _s = new TriggerSetting[SignalCount];
        private readonly bool[] _available = new bool[SignalCount];
        public event Action Changed;

        public TriggerConfig()
        {
            for (int i = 0; i < SignalCount; i++)
            {
                _s[i] = new TriggerSetting();
                _available[i] = false;
            }
        }

        /// <summary>
        /// Throws for indexes outside 0..10 and returns the live instance, not a copy.
        /// </summary>
        public TriggerSetting this[int sig]
        {
            get
            {
                if (sig < 0 || sig >= SignalCount) throw new ArgumentOutOfRangeException(nameof(sig));
                return _s[sig];
            }
        }

        public bool AnyEnabled
        {
            get
            {
                // An enabled trigger on an unavailable signal does not count.
                for (int i = 0; i < SignalCount; i++)
                    if (_available[i] && _s[i].Enabled) return true;
                return false;
            }
        }

        public bool IsAvailable(int sig)
        {
            return sig >= 0 && sig < SignalCount && _available[sig];
        }

        public void SetAvailable(HashSet<int> availableSignals)
        {
            bool changed = false;
            for (int i = 0; i < SignalCount; i++)
            {
                // A null set makes every signal unavailable and so disables every trigger.
                bool next = availableSignals != null && availableSignals.Contains(i);
                if (_available[i] != next)
                {
                    _available[i] = next;
                    changed = true;
                }

                if (!_available[i] && _s[i].Enabled)
                {
                    _s[i].Enabled = false;
                    changed = true;
                }
            }

            if (changed) Changed?.Invoke();
        }

        public void NotifyChanged()
        {
            Changed?.Invoke();
        }
    }
}
