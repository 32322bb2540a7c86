/*
 * Capture mode picked in GraphModeSelectForm and handed to the graph view: Safe samples through the
 * low-speed status poll, HighSpeed leases the driver's high-speed streaming.
 */
namespace TalteVik.WinUI.Views;

public enum GraphCaptureMode
{
    Safe,
    HighSpeed
}
