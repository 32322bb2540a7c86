/*
 * Sets process-wide Windows Forms defaults: visual styles, GDI text rendering, per-monitor DPI
 * awareness and a default font. It must run before the first window is created, because
 * SetCompatibleTextRenderingDefault throws after that.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalteVik.WinUI
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            // Application-level settings
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // High DPI mode
            Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);

            // Default font
            Application.SetDefaultFont(new System.Drawing.Font(
                new System.Drawing.FontFamily("Yu Gothic UI"),
                9.75F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point));
        }
    }
}
