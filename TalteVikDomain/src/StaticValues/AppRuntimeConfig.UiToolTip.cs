/*
 * Tooltip timings in milliseconds for the show, reshow and auto-close delays. The extended span of
 * 20 seconds is two and a half times the standard 8 seconds.
 */
namespace TalteVik.Domain.StaticValues
{
    public static partial class AppRuntimeConfig
    {
        public static class UiToolTip
        {
            /// <summary>Windows/Avalonia ToolTip.InitialShowDelay equivalent: 0.3 s.</summary>
            public const int InitialShowDelayMs = 300;

            /// <summary>Delay before showing another tooltip after one was recently visible: 0.1 s.</summary>
            public const int ReshowDelayMs = 100;

            /// <summary>Ordinary Avalonia ToolTip auto-close equivalent: 8 s.</summary>
            public const int StandardVisibleMs = 8000;

            /// <summary>Long-error tooltip: 20 s, used only by tooltips that explicitly opt into the long duration.</summary>
            public const int ExtendedVisibleMs = 20000;
        }
    }
}
