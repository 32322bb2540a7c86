/*
 * Gives each measurement set a colour from a fixed cycle of twelve, so any integer index,
 * including a negative one, maps to an entry.
 */
using System.Drawing;

namespace TalteVik.WinUI.Views
{
    /// <summary>
    /// 量測組使用的循環色盤；索引超出範圍（含負數）時取模循環。
    /// </summary>
    internal static class MeasurementColorPalette
    {
        public static int Count => _colors.Length;

        public static Color Pick(int colorIndex)
        {
            int length = _colors.Length;
            // Adding length before the second modulo turns negative remainders positive: with 12
            // colours, -1 gives 11 and 13 gives 1.
            int index = (colorIndex % length + length) % length;
            return _colors[index];
        }

        private static readonly Color[] _colors = new Color[]
        {
            Color.FromArgb(229, 115, 115),
            Color.FromArgb(186, 104, 200),
            Color.FromArgb(77, 182, 172),
            Color.FromArgb(255, 183, 77),
            Color.FromArgb(126, 87, 194),
            Color.FromArgb(79, 195, 247),
            Color.FromArgb(174, 213, 129),
            Color.FromArgb(255, 138, 101),
            Color.FromArgb(161, 136, 127),
            Color.FromArgb(144, 164, 174),
            Color.FromArgb(240, 98, 146),
            Color.FromArgb(156, 204, 101),
        };
    }
}
