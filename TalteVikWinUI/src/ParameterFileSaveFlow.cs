/*
 * Runs one parameter-file save for the user: a save dialog, a call to the supplied saveAsync
 * delegate, and status updates through setUi. The setUi arguments are the footer text, a busy flag
 * and a percentage. The last chosen folder is kept in a static field and reused as the dialog's
 * starting folder on later calls. Cancellation clears the footer without a message; any other
 * failure shows the exception message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using TalteVik.Domain.Language;

namespace TalteVik.WinUI
{
    internal static class ParameterFileSaveFlow
    {
        private static string _lastDir;

        public static async Task RunAsync(
            IWin32Window owner,
            Action<string, bool, int> setUi,
            Func<string, IProgress<(int Completed, int Total)>, CancellationToken, Task> saveAsync,
            CancellationToken ct,
            bool showCompletedMessage)
        {
            using (var sfd = new SaveFileDialog
            {
                Title = AppText.Dialog_Title_SaveParameter,
                Filter = AppText.Dialog_Filter_TextFiles,
                DefaultExt = "txt",
                AddExtension = true,
                FileName = $"param_{DateTime.Now:yyyyMMdd_HHmm}.txt"
            })
            {
                // The stored folder is used only if it still exists. Errors from the check are
                // ignored, and the dialog then opens in its default folder.
                if (!string.IsNullOrWhiteSpace(_lastDir))
                {
                    try
                    {
                        if (System.IO.Directory.Exists(_lastDir))
                        {
                            sfd.InitialDirectory = _lastDir;
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }

                if (sfd.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    // The folder is remembered as soon as the dialog is confirmed, even if the
                    // save then fails or is cancelled.
                    _lastDir = System.IO.Path.GetDirectoryName(sfd.FileName);
                }
                catch
                {
                    // ignore
                }

                try
                {
                    setUi(AppText.Footer_ParameterFileSaving, true, 0);

                    // Progress<T> posts each report to the context it was created on, here the UI
                    // thread. Example: 3 of 8 done gives 300 / 8 = 37.5, truncated to 37. Max
                    // stops a Total of 0 from dividing by zero.
                    var prog = new Progress<(int Completed, int Total)>(p =>
                    {
                        var pct = (int)(p.Completed * 100d / Math.Max(1, p.Total));
                        setUi(AppText.Footer_ParameterFileSaving, true, pct);
                    });

                    await saveAsync(sfd.FileName, prog, ct);

                    setUi(AppText.Footer_ParameterFileSaveCompleted, false, 0);

                    if (showCompletedMessage)
                    {
                        MessageBox.Show(
                            owner,
                            AppText.Msg_ParameterExportCompleted,
                            AppText.Dialog_Title_SaveParameter,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                }
                catch (OperationCanceledException)
                {
                    setUi("", false, 0);
                }
                catch (Exception ex)
                {
                    setUi(AppText.Footer_ParameterFileSaveFailed, false, 0);

                    MessageBox.Show(
                        owner,
                        ex.Message,
                        AppText.Dialog_Title_SaveParameter,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }
    }
}
