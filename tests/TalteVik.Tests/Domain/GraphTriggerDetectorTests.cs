using TalteVik.Domain.Logics;
using TalteVik.Domain.ValueObjects;
using Xunit;

namespace TalteVik.Tests.Domain;

public class GraphTriggerDetectorTests
{
    // The trigger job on a generated trace: actual position (signal 1) goes 0 -> 100 -> 0 -> 100
    // in steps of 10 while the trigger level is 50. Rising fires on each upward crossing, Falling on
    // the downward one, Both on all three (it re-arms on the far side after each). The same
    // settings on a signal that is not available, or disabled, fire nothing.
    [Theory]
    [InlineData(TriggerSlope.Rising, true, true, new[] { 5, 25 })]
    [InlineData(TriggerSlope.Falling, true, true, new[] { 15 })]
    [InlineData(TriggerSlope.Both, true, true, new[] { 5, 15, 25 })]
    [InlineData(TriggerSlope.Both, false, true, new int[0])]
    [InlineData(TriggerSlope.Both, true, false, new int[0])]
    public void Level_crossings_fire_once_per_crossing_in_the_set_direction(TriggerSlope slope, bool available, bool enabled, int[] expected)
    {
        var trace = Enumerable.Range(0, 11).Select(i => i * 10.0)
            .Concat(Enumerable.Range(1, 10).Select(i => 100 - i * 10.0))
            .Concat(Enumerable.Range(1, 10).Select(i => i * 10.0)).ToArray();
        var config = new TriggerConfig();
        config.SetAvailable(available ? new HashSet<int> { 1 } : new HashSet<int> { 4 });
        config[1].Enabled = enabled;
        config[1].Level = 50;
        config[1].Slope = slope;
        var detector = new GraphTriggerDetector();
        detector.Reset();

        var hits = new List<int>();
        for (int i = 0; i < trace.Length; i++)
        {
            var display = new double[11];
            display[1] = trace[i];
            if (detector.Evaluate(display, config).Contains(1)) hits.Add(i);
        }

        Assert.Equal(expected, hits);
    }
}
