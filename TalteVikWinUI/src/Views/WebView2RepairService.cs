/*
 * Repairs the WebView2 runtime from the help window's PDF repair panel. After an OK/Cancel
 * confirmation it downloads the Evergreen bootstrapper to the temp folder, runs it silently and
 * waits for it to exit, with a small progress window owned by the caller in the meantime. The
 * installer's exit code decides the result: 0 is done, 3010/1641 mean Windows must restart, any
 * other code is a failure. Every outcome ends in one message box, and the result tells the help
 * view whether it may reload the pending PDF at once (SuccessNoReboot only).
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.WinUI.Language;

namespace TalteVik.WinUI.Views;

/// <summary>WebView2 ランタイム修復の結果。</summary>
public enum WebView2RepairResult
{
    /// <summary>修復完了。再起動なしで PDF を再表示できる。</summary>
    SuccessNoReboot,

    /// <summary>修復完了。Windows の再起動が必要。</summary>
    SuccessRebootRequired,

    /// <summary>確認ダイアログでキャンセルされた。</summary>
    Cancelled,

    /// <summary>ダウンロード・起動・インストールのいずれかに失敗した。</summary>
    Failed,
}

/// <summary>
/// WebView2 Evergreen ブートストラッパーを取得して再インストール（修復）する。
/// </summary>
public static class WebView2RepairService
{
    /// <summary>Microsoft が案内するブートストラッパーの固定リンク。</summary>
    private const string BootstrapperUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
    private const string BootstrapperFileName = "MicrosoftEdgeWebview2Setup.exe";

    /// <summary>Windows Installer の「成功・再起動が必要」/「成功・再起動を開始」。</summary>
    private const int ExitCodeRebootRequired = 3010;
    private const int ExitCodeRebootInitiated = 1641;

    /// <summary>
    /// Runs on the caller's UI thread; the download and the wait for the installer are awaited, so
    /// the owner stays responsive. Any unexpected error ends as Failed with the run-failed text.
    /// </summary>
    public static async Task<WebView2RepairResult> RunRepairAsync(Form? owner)
    {
        if (Show(owner,
                UiText.WebView2Repair_Confirm_Text ?? "WebView2 ランタイムを修復します。よろしいですか？",
                UiText.WebView2Repair_Confirm_Title ?? "WebView2 の修復",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        {
            return WebView2RepairResult.Cancelled;
        }

        var title = UiText.WebView2Repair_Confirm_Title ?? "WebView2 の修復";
        var setupPath = Path.Combine(Path.GetTempPath(), BootstrapperFileName);

        using var progress = CreateProgressForm(owner);
        progress.Show(owner);

        try
        {
            try
            {
                using var web = new WebClient();
                await web.DownloadFileTaskAsync(new Uri(BootstrapperUrl), setupPath).ConfigureAwait(true);
            }
            catch (Exception)
            {
                progress.Close();
                Show(owner, UiText.WebView2Repair_DownloadFailed_Text ?? "WebView2 インストーラーのダウンロードに失敗しました。",
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return WebView2RepairResult.Failed;
            }

            Process? proc;
            try
            {
                proc = Process.Start(new ProcessStartInfo(setupPath, "/silent /install") { UseShellExecute = true });
            }
            catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or FileNotFoundException)
            {
                proc = null;
            }

            if (proc is null)
            {
                progress.Close();
                Show(owner, UiText.WebView2Repair_StartFailed_Text ?? "WebView2 インストーラーを起動できませんでした。",
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return WebView2RepairResult.Failed;
            }

            int exitCode;
            using (proc)
            {
                await Task.Run(() => proc.WaitForExit()).ConfigureAwait(true);
                exitCode = proc.ExitCode;
            }

            progress.Close();

            if (exitCode == ExitCodeRebootRequired || exitCode == ExitCodeRebootInitiated)
            {
                Show(owner, UiText.WebView2Repair_RestartGuide_Text ?? "修復を開始します。終わったら Windows を再起動してください。\r\nTalteVik を起動してください。",
                    UiText.WebView2Repair_RestartGuide_Title ?? title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return WebView2RepairResult.SuccessRebootRequired;
            }

            if (exitCode != 0)
            {
                Show(owner, string.Format(CultureInfo.CurrentUICulture,
                        UiText.WebView2Repair_ExitCodeFailed_Format ?? "WebView2 の修復に失敗しました。(終了コード: {0})", exitCode),
                    title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return WebView2RepairResult.Failed;
            }

            Show(owner, UiText.WebView2Repair_Completed_Text ?? "WebView2 の修復が完了しました。",
                title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return WebView2RepairResult.SuccessNoReboot;
        }
        catch (Exception)
        {
            try { progress.Close(); } catch { /* ignore */ }
            Show(owner, UiText.WebView2Repair_RunFailed_Text ?? "WebView2 の修復中にエラーが発生しました。",
                title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return WebView2RepairResult.Failed;
        }
    }

    private static DialogResult Show(Form? owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        => owner is { IsDisposed: false }
            ? MessageBox.Show(owner, text, caption, buttons, icon)
            : MessageBox.Show(text, caption, buttons, icon);

    /// <summary>
    /// A fixed small window with the progress text and a marquee bar, centred on the owner. It
    /// has no close box, so only the service closes it.
    /// </summary>
    private static Form CreateProgressForm(Form? owner)
    {
        var form = new Form
        {
            Text = UiText.WebView2Repair_Progress_Title ?? "WebView2 の修復",
            FormBorderStyle = FormBorderStyle.FixedDialog,
            ControlBox = false,
            ShowInTaskbar = false,
            StartPosition = owner is null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent,
            ClientSize = new Size(360, 96),
            Font = owner?.Font ?? Control.DefaultFont,
        };

        var label = new Label
        {
            Text = UiText.WebView2Repair_Progress_Text ?? "WebView2 を修復しています。しばらくお待ちください。",
            Dock = DockStyle.Top,
            Height = 48,
            TextAlign = ContentAlignment.MiddleCenter,
        };

        var bar = new ProgressBar
        {
            Style = ProgressBarStyle.Marquee,
            Dock = DockStyle.Top,
            Height = 18,
        };

        form.Padding = new Padding(12);
        form.Controls.Add(bar);
        form.Controls.Add(label);
        return form;
    }
}
