/*
 * Detects level crossings per signal, keeping previous-value and armed state for each of 11
 * signals across calls. Evaluate is fed one sample at a time, in order. Reset clears the history
 * before a new run.
 */
using TalteVik.Domain.ValueObjects;

namespace TalteVik.Domain.Logics;

/// <summary>トリガ: 表示スケール値での前回値とのレベル交差検出。</summary>
public sealed class GraphTriggerDetector
{
    private readonly bool[] _hasPrev = new bool[11];
    private readonly double[] _prev = new double[11];
    private readonly bool[] _armed = new bool[11];

    public void Reset()
    {
        for (int i = 0; i < 11; i++)
        {
            _hasPrev[i] = false;
            _prev[i] = 0;
            _armed[i] = true;
        }
    }

    /// <param name="display10">表示値。先頭から最大 11 要素まで評価する（超過分は無視）。</param>
    /// <returns>今回のサンプルでトリガした信号 index（0..10）。複数同時の場合は昇順。</returns>
    public List<int> Evaluate(double[]? display10, TriggerConfig config, List<int>? reuse = null)
    {
        // A supplied list is cleared and returned, so its earlier contents are lost and the caller
        // gets back the same instance.
        List<int> idx = reuse ?? new List<int>(2);
        idx.Clear();

        if (display10 == null || display10.Length == 0) return idx;
        if (config == null) return idx;

        int n = display10.Length;
        if (n > 11) n = 11;

        for (int sig = 0; sig < n; sig++)
        {
            if (!config.IsAvailable(sig)) continue;
            var setting = config[sig];
            if (!setting.Enabled) continue;

            double lv = setting.Level;
            if (double.IsNaN(lv) || double.IsInfinity(lv)) continue;

            double cur = display10[sig];
            if (double.IsNaN(cur) || double.IsInfinity(cur)) continue;

            // The first valid value for a signal only primes its history and can never trigger.
            if (!_hasPrev[sig])
            {
                _hasPrev[sig] = true;
                _prev[sig] = cur;
                _armed[sig] = true;
                continue;
            }

            double prev = _prev[sig];
            // Disabled or NaN samples skip this update, so the next valid value is compared with
            // the last valid one.
            _prev[sig] = cur;

            bool allowRising = setting.Slope == TriggerSlope.Rising || setting.Slope == TriggerSlope.Both;
            bool allowFalling = setting.Slope == TriggerSlope.Falling || setting.Slope == TriggerSlope.Both;

            // With level 5, going from 4 to 5 counts as rising. Going from 5 to 6 does not,
            // because the previous value was not below the level.
            bool crossedUp = prev < lv && cur >= lv;
            bool crossedDown = prev > lv && cur <= lv;

            // A signal that fired stays disarmed and cannot fire again until it re-arms. With
            // Rising it re-arms once below the level, and with Falling once above it. With Both,
            // any later value other than the level itself re-arms it.
            if (_armed[sig])
            {
                if (allowRising && crossedUp)
                {
                    idx.Add(sig);
                    _armed[sig] = false;
                }
                else if (allowFalling && crossedDown)
                {
                    idx.Add(sig);
                    _armed[sig] = false;
                }
            }
            else
            {
                if (allowRising && cur < lv) _armed[sig] = true;
                else if (allowFalling && cur > lv) _armed[sig] = true;
            }
        }

        return idx;
    }
}
