/*
 * Bit masks of the graph signals a firmware can deliver: bit n set means signal n is available.
 * GraphPane.ConfigureSignalAvailability trims a mask to the pane's signal count.
 */
namespace TalteVik.WinUI.Views;

public static class SignalAvailabilityMask
{
    /// <summary>Every bit set: all signals available, whatever their count.</summary>
    public const int AllSignalsMask = ~0;
}
