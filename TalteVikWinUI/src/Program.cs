/*
 * Entry point. Resolves the two marker-file modes (developer mode, ABC core interface) once before
 * any window exists, moves settings from older locations, loads the display language, applies the
 * Windows Forms defaults and runs the multi-session context until its last window closes.
 */
using TalteVik.Infrastructure.Runtime;
using TalteVik.WinUI.Services;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            DeveloperModeResolver.InitializeProcessMode();
            AbcCoreInterfaceResolver.InitializeProcessMode();
            AppDataPaths.MigrateLegacyIfNeeded();
            UiLanguageHub.Instance.InitializeFromPersist();
            ApplicationConfiguration.Initialize();
            Application.Run(new MultiSessionAppContext());
        }
    }
}
