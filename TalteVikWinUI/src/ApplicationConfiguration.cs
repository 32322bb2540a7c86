/*
 * Sets process-wide Windows Forms defaults: visual styles and GDI text rendering. It must run
 * before the first window is created, because SetCompatibleTextRenderingDefault throws after that.
 * .NET Framework has no SetHighDpiMode or SetDefaultFont; each form sets its own font.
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
        }
    }
}
