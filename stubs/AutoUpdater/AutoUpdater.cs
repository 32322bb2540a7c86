/*
 * Stand-in for AutoUpdater.NET (package Autoupdater.NET.Official, namespace AutoUpdaterDotNET),
 * which is not served here. It has only the members TalteVik calls. Start reads the update XML
 * (<item><version/><url/><changelog/><mandatory/></item>) from the URL it is given, compares its
 * version with the entry assembly's version and raises CheckForUpdateEvent on a pool thread with
 * what it found, or with the error that stopped it. The app's URL is a placeholder, so the
 * appSettings key "AutoUpdater.AppCastUrl" in the exe's .config can point the check at another
 * URL: a file:// path or a loopback http address. DownloadUpdate fetches the file named by <url>
 * into the temp folder and starts it, as an installer would be started.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>What one update check found.</summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>Set when the XML could not be read or parsed; the other members are then unset.</summary>
        public Exception? Error { get; set; }

        public bool IsUpdateAvailable { get; set; }

        /// <summary>The version the update XML announces.</summary>
        public string? CurrentVersion { get; set; }

        /// <summary>The running program's version.</summary>
        public Version? InstalledVersion { get; set; }

        public string? DownloadURL { get; set; }

        public string? ChangelogURL { get; set; }

        public bool Mandatory { get; set; }
    }

    public static class AutoUpdater
    {
        public const string AppCastUrlSetting = "AutoUpdater.AppCastUrl";

        private static Form? _owner;

        public static bool RunUpdateAsAdmin { get; set; } = true;

        public static bool ReportErrors { get; set; }

        public static bool ShowSkipButton { get; set; } = true;

        public static bool ShowRemindLaterButton { get; set; } = true;

        public static event CheckForUpdateEventHandler? CheckForUpdateEvent;

        public static void SetOwner(Form owner) => _owner = owner;

        /// <summary>Checks in the background; the result arrives through CheckForUpdateEvent.</summary>
        public static void Start(string appCast)
        {
            var url = ConfigurationManager.AppSettings[AppCastUrlSetting];
            if (string.IsNullOrWhiteSpace(url)) url = appCast;
            Task.Run(() =>
            {
                var args = Check(url!);
                if (args.Error != null && ReportErrors) ShowError(args.Error);
                CheckForUpdateEvent?.Invoke(args);
            });
        }

        private static UpdateInfoEventArgs Check(string url)
        {
            var args = new UpdateInfoEventArgs();
            try
            {
                string xml;
                using (var web = new WebClient()) xml = web.DownloadString(new Uri(url));
                var item = XDocument.Parse(xml).Root ?? throw new InvalidDataException("The update XML is empty.");
                if (item.Name.LocalName != "item") item = item.Element("item") ?? throw new InvalidDataException("The update XML has no <item>.");

                var versionText = ((string?)item.Element("version") ?? "").Trim();
                if (!Version.TryParse(versionText, out var announced))
                    throw new InvalidDataException("The update XML has no valid <version>: '" + versionText + "'.");

                args.CurrentVersion = versionText;
                args.InstalledVersion = (Assembly.GetEntryAssembly() ?? typeof(AutoUpdater).Assembly).GetName().Version;
                args.DownloadURL = ((string?)item.Element("url"))?.Trim();
                args.ChangelogURL = ((string?)item.Element("changelog"))?.Trim();
                args.Mandatory = string.Equals(((string?)item.Element("mandatory"))?.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                args.IsUpdateAvailable = announced > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args = new UpdateInfoEventArgs { Error = ex };
            }
            return args;
        }

        /// <summary>
        /// Downloads the update file into the temp folder and starts it. Returns true when it was
        /// started, so the caller can exit; a download or start failure throws.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(args.DownloadURL)) return false;

            var uri = new Uri(args.DownloadURL!.Trim());
            var name = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(name)) name = "update.bin";
            var target = Path.Combine(Path.GetTempPath(), name);
            using (var web = new WebClient()) web.DownloadFile(uri, target);

            var psi = new ProcessStartInfo(target) { UseShellExecute = true };
            if (RunUpdateAsAdmin) psi.Verb = "runas";
            return Process.Start(psi) != null;
        }

        private static void ShowError(Exception ex)
        {
            void Show() => MessageBox.Show(_owner, ex.Message, "Update check failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            var owner = _owner;
            if (owner != null && !owner.IsDisposed && owner.IsHandleCreated) owner.BeginInvoke((Action)Show);
            else Show();
        }

        /// <summary>Ends the program after an update was started.</summary>
        private static void Exit() => Application.Exit();
    }
}
