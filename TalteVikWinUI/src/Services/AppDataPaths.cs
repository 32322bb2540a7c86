/*
 * Builds the paths of the per-user settings files under an TalteVik folder in local application
 * data, and moves settings over from older locations. Every path member derives from BaseDir,
 * which is fixed once when the class is first used. MigrateLegacyIfNeeded first makes sure BaseDir
 * exists and copies three single files from the roaming TalteVik folder. It then copies MyList
 * text files from the newest versioned folder. It never overwrites a file that is already present
 * and swallows every I/O error, so a failed migration leaves the application to start with
 * whatever files exist.
 */
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace TalteVik.WinUI.Services;

internal static class AppDataPaths
{
    public static string BaseDir { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalteVik");

    public static string UiLangFile
        => Path.Combine(BaseDir, "ui_lang.txt");

    public static string ProgramLastPathFile
        => Path.Combine(BaseDir, "program_last_path.txt");

    public static string ProgramLastSavedFile
        => Path.Combine(BaseDir, "program_last_saved.txt");

    public static string UpdateNoticeStateFile
        => Path.Combine(BaseDir, "update_notice_state.txt");

    public static string LastSerialConfigFile
        => Path.Combine(BaseDir, "last_serial_config.txt");

    public static string LastFirmUpdateFilesFile
        => Path.Combine(BaseDir, "last_firm_update_files.txt");

    public static string WebView2DataDir
        => Path.Combine(BaseDir, "WebView2");

    public static string MyListDir
        => Path.Combine(BaseDir, "MyList");

    /// <summary>
    /// For example, kind "A" with firmwareMain 3 gives MyList\parameter_mylist_A_3.txt. The
    /// invariant culture keeps the number's text the same under any regional settings.
    /// </summary>
    public static string MyListFile(string kind, int firmwareMain)
        => Path.Combine(
            MyListDir,
            string.Format(CultureInfo.InvariantCulture, "parameter_mylist_{0}_{1}.txt", kind, firmwareMain));

    /// <summary>
    /// Can be called repeatedly, because CreateDirectory does nothing when the folder exists.
    /// Failures are swallowed, so a caller that writes next must still cope with the directory
    /// being absent.
    /// </summary>
    public static void EnsureBaseDir()
    {
        try { Directory.CreateDirectory(BaseDir); } catch { }
    }

    public static void EnsureMyListDir()
    {
        try { Directory.CreateDirectory(MyListDir); } catch { }
    }

    /// <summary>
    /// Copies legacy settings (UI language and last program paths) from %AppData%\TalteVik to BaseDir.
    /// MyList text files are copied from the newest %AppData%\{Company}\{Product}\{version}\MyList
    /// folder to MyListDir when MyListDir holds none yet.
    /// </summary>
    public static void MigrateLegacyIfNeeded()
    {
        try
        {
            // The destination folder has to exist before File.Copy can create files in it.
            EnsureBaseDir();
            string roaming = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TalteVik");
            if (Directory.Exists(roaming))
            {
                CopyIfMissing(Path.Combine(roaming, "ui_lang.txt"), UiLangFile);
                CopyIfMissing(
                    Path.Combine(roaming, "program_last_path.txt"),
                    ProgramLastPathFile);
                CopyIfMissing(
                    Path.Combine(roaming, "program_last_saved.txt"),
                    ProgramLastSavedFile);
            }

            MigrateLegacyMyList();
        }
        catch
        {
        }
    }

    private static void CopyIfMissing(string source, string dest)
    {
        try
        {
            if (!File.Exists(source)) return;
            // An existing destination is left untouched, so a setting already saved in the new
            // location is never replaced by the legacy one.
            if (File.Exists(dest)) return;
            File.Copy(source, dest, overwrite: false);
        }
        catch
        {
        }
    }

    private static void MigrateLegacyMyList()
    {
        try
        {
            // If MyListDir already holds any .txt file, nothing is copied. This is what keeps the
            // MyList migration from repeating once lists exist in the new place.
            if (Directory.Exists(MyListDir) && Directory.EnumerateFiles(MyListDir, "*.txt").Any())
                return;

            // These values come from the assembly's company and product attributes. Without both
            // of them, the legacy folder path cannot be formed.
            string companyName = Application.CompanyName;
            string productName = Application.ProductName;
            if (string.IsNullOrEmpty(companyName) || string.IsNullOrEmpty(productName)) return;

            string packageDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                companyName,
                productName);
            if (!Directory.Exists(packageDir)) return;

            string? bestDir = null;
            // Because the search starts from DateTime.MinValue, the first readable MyList folder
            // always becomes the best. A later folder replaces it only with a strictly newer write
            // time, so on a tie the folder enumerated first stays.
            DateTime bestTime = DateTime.MinValue;
            foreach (string versionDir in Directory.EnumerateDirectories(packageDir))
            {
                string candidate = Path.Combine(versionDir, "MyList");
                if (!Directory.Exists(candidate)) continue;
                DateTime writeTime;
                try
                {
                    writeTime = Directory.GetLastWriteTimeUtc(candidate);
                }
                catch
                {
                    // A folder whose write time cannot be read is skipped instead of ending the
                    // whole search.
                    continue;
                }

                if (writeTime > bestTime)
                {
                    bestTime = writeTime;
                    bestDir = candidate;
                }
            }

            if (bestDir == null) return;

            EnsureMyListDir();
            foreach (string sourceFile in Directory.EnumerateFiles(bestDir, "*.txt"))
            {
                string destFile = Path.Combine(MyListDir, Path.GetFileName(sourceFile));
                // Each file is copied only if its name is not yet in MyListDir.
                CopyIfMissing(sourceFile, destFile);
            }
        }
        catch
        {
        }
    }
}
