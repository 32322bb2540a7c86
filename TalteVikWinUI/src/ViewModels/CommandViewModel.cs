/*
 * Drives a console command form. SendAsync runs each non-empty input line through the current
 * driver inside an I/O scope that suppresses streaming, writes send, receive and error lines to
 * History newest first, and always clears Input afterward. Connection events re-raise
 * CanSendChanged and reload Catalog. The catalog is rebuilt from CommandCatalogGenerator, filtered
 * by the routing firmware main number, and overwritten with CommandText resources, trying
 * firmware-specific keys before generic ones. History changes, event-driven reloads and
 * CanSendChanged go through Ui, which posts to the SynchronizationContext captured at construction
 * when called from another thread.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.StaticValues;
using TalteVik.WinUI.Language;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TalteVik.WinUI.ViewModels;

/// <summary>
/// Command form のバインド・状態を保持します。
/// イベントで Catalog/ボタン状態を更新するとき、依存関係で <see cref="TalteVik.WinUI.Forms.Main.MainForm"/> を参照しません。
/// </summary>
public sealed class CommandViewModel
{
    private readonly IConnectionInfoSource _info;
    private readonly IConnectionCommandService _commands;
    private readonly IConnectionEventSource _events;

    /// <summary>
    /// Null when constructed off a UI context; Ui then runs every action inline on the calling
    /// thread.
    /// </summary>
    private readonly SynchronizationContext? _ui;

    public string Input
    {
        get => _input;
        set
        {
            // Null is stored as empty, and only an actual change raises CanSendChanged.
            if (value == null) value = string.Empty;
            if (string.Equals(_input, value, StringComparison.Ordinal)) return;

            _input = value;
            RaiseCanSendChanged();
        }
    }

    public BindingList<string> History { get; } = new();
    public BindingList<CommandCatalogItem> Catalog { get; } = new();

    /// <summary>
    /// Also depends on connection state, which is why Connected and Disconnected re-raise
    /// CanSendChanged.
    /// </summary>
    public bool CanSend => !string.IsNullOrWhiteSpace(Input) && _info.CurrentDriverPort != null;

    public bool ShowDeveloperWait => _info.IsDeveloperModeEnabled;

    /// <summary>
    /// Plain fields without notification; read only when a send starts.
    /// </summary>
    public bool WaitEnabled
    {
        get => _waitEnabled;
        set => _waitEnabled = value;
    }

    public string WaitText
    {
        get => _waitText;
        set => _waitText = value ?? string.Empty;
    }

    public event EventHandler? CanSendChanged;

    private string _input = string.Empty;
    private bool _waitEnabled;
    /// <summary>
    /// Parsed as milliseconds by ResolveManualWaitMilliseconds.
    /// </summary>
    private string _waitText = "10";

    public CommandViewModel(
        IConnectionInfoSource info,
        IConnectionCommandService commands,
        IConnectionEventSource events)
    {
        _info = info ?? throw new ArgumentNullException(nameof(info));
        _commands = commands ?? throw new ArgumentNullException(nameof(commands));
        _events = events ?? throw new ArgumentNullException(nameof(events));

        // Captured here, so constructing on the UI thread is what lets later background callbacks
        // be posted back to it.
        _ui = SynchronizationContext.Current;

        // Both events refresh button state and reload the catalog, since the driver and firmware
        // number may have changed.
        _events.Connected += (_, __) =>
        {
            RaiseCanSendChanged();
            Ui(LoadCatalog, nameof(LoadCatalog));
        };
        _events.Disconnected += (_, __) =>
        {
            RaiseCanSendChanged();
            Ui(LoadCatalog, nameof(LoadCatalog));
        };

        Ui(LoadCatalog, nameof(LoadCatalog));
    }

    public async Task SendAsync(CancellationToken ct = default)
    {
        var raw = (Input ?? "").Trim();
        if (raw.Length == 0) return;

        try
        {
            // Resolved before entering the I/O scope, so invalid wait text throws, is caught below
            // as a generic error, and no scope is acquired.
            var waitMs = ResolveManualWaitMilliseconds();
            // Disposed when the method returns, so streaming stays suppressed across the whole
            // multi-line batch.
            await using var _ = await _commands.EnterIoAndSuppressStreamingAsync(ct);

            var transport = _info.CommandTransport;
            var driver = _info.CurrentDriverPort;
            // Checked inside the scope; when not connected, an error line is pushed and Input is
            // still cleared by the outer finally.
            if (transport == null || driver == null || _info.CurrentConnectResult == null)
            {
                PushHistory(UiText.Command_History_Error_NotConnected);
                return;
            }

            foreach(var line in SplitNonEmptyLines(raw))
            {
                // Decided before execution so the status refresh in finally runs even if the
                // command throws.
                var refreshDriverStatus = driver.ShouldRefreshDriverStatusAfterConsoleCommand(line);
                try
                {
                    PushHistory(string.Format(UiText.Command_History_Send_Format, line));

                    // The delay precedes every line, including the first.
                    if(waitMs > 0)
                        await Task.Delay(waitMs, ct).ConfigureAwait(false);

                    var sw = Stopwatch.StartNew();
                    // After ConfigureAwait(false) the rest may run on a pool thread; PushHistory
                    // marshals through Ui for that reason.
                    var cmdRaw = await driver.ExecuteConsoleCommandAsync(line, ct).ConfigureAwait(false);

                    sw.Stop();

                    if(cmdRaw == null)
                        cmdRaw = string.Empty;

                    // Strips CR so "OK\r\n" is recorded as "OK\n".
                    var cmdResult = cmdRaw.Replace("\r", "");
                    var responseLine = string.Format(UiText.Command_History_Received_Format, cmdResult);
                    if(_info.IsDeveloperModeEnabled)
                        responseLine += $" ({sw.ElapsedMilliseconds}msec)";

                    PushHistory(responseLine);
                }
                finally
                {
                    // A refresh failure is swallowed, but an exception from the command itself
                    // still propagates to the outer handlers after the refresh.
                    if(refreshDriverStatus)
                    {
                        try
                        {
                            await _commands
                                .RefreshDriverStatusCacheInsideIoAsync(ct)
                                .ConfigureAwait(false);
                        }
                        catch
                        {
                            // console command 自体は成功済み。status 再読取失敗で送信結果を失敗扱いにしない。
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation during scope entry, a delay or a command ends the whole batch with one
            // canceled line.
            PushHistory(UiText.Command_History_Error_Canceled);
        }
        catch (Exception ex)
        {
            // The first failing line stops all remaining lines.
            PushHistory(string.Format(UiText.Command_History_Error_Generic_Format, ex.Message));
        }
        finally
        {
            // 送信成功/失敗を問わず、1回の Send で入力欄を空に戻す
            Input = string.Empty;
        }
    }

    private int ResolveManualWaitMilliseconds()
    {
        // Returns 0 unless developer mode is on and the wait is enabled; "abc" or "-5" throw.
        // Parsing uses the current culture.
        if(!ShowDeveloperWait || !WaitEnabled)
            return 0;

        if(!int.TryParse((WaitText ?? "").Trim(), out var ms) || ms < 0)
            throw new InvalidOperationException("wait must be a non-negative integer.");

        return ms;
    }

    private static IEnumerable<string> SplitNonEmptyLines(string raw)
    {
        if(string.IsNullOrWhiteSpace(raw))
            yield break;

        // Splits on CR and LF, so "a\r\n\r\n b " yields "a" then "b".
        var lines = raw.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        for(var i = 0; i < lines.Length; i++)
        {
            var line = (lines[i] ?? "").Trim();
            if(line.Length > 0)
                yield return line;
        }
    }

    public void ClearHistory()
        => Ui(() => History.Clear(), nameof(History.Clear));

    // =========================================================
    // UI Helpers
    // =========================================================

    private void PushHistory(string line)
    {
        var s = line ?? "";
        // Inserts at index 0, so the newest entry is first.
        Ui(() => History.Insert(0, s), nameof(History.Insert));
    }

    private void RaiseCanSendChanged()
    {
        // Snapshots the handler so a concurrent unsubscribe cannot null it between the check and
        // the call.
        var h = CanSendChanged;
        if (h == null) return;

        // 状態のみ。Disconnected などは既に Catalog を読み直しているので、ここでは Catalog を絶対に読まない
        Ui(() => h(this, EventArgs.Empty), nameof(CanSendChanged));
    }

    /// <summary>
    /// Posts when the captured context differs from the current one, returning before the action
    /// runs; otherwise runs inline. Exceptions from the action are caught and discarded on both
    /// paths.
    /// </summary>
    private void Ui(Action action, string tag)
    {
        if (action == null) return;

        var sc = _ui;
        if (sc != null && sc != SynchronizationContext.Current)
        {
            // post でOK（排他よりイベント安定を優先）
            sc.Post(_ =>
            {
                try { action(); }
                catch (Exception ) { }
            }, null);
            return;
        }

        try { action(); }
        catch (Exception ) { }
    }

    // =========================================================
    // Catalog
    // =========================================================

    public void LoadCatalog()
    {
        try
        {
            // Rebuilds Catalog from scratch; the firmware number is read once so the whole list is
            // filtered consistently.
            var all = CommandCatalogGenerator.Load();
            var firmNo = _info.RoutingFirmwareMain;

            // Events are restored and a reset raised even if an item throws midway, leaving
            // whatever was added so far plus a history error.
            Catalog.RaiseListChangedEvents = false;
            try
            {
                Catalog.Clear();
                for(var i = 0; i < all.Count; i++)
                {
                    var it = all[i];
                    if(!IsVisibleForFirmNo(it.Key, firmNo)) continue;

                    ApplyCatalogLocalization(it, firmNo);
                    Catalog.Add(it);
                }
            }
            finally
            {
                Catalog.RaiseListChangedEvents = true;
                Catalog.ResetBindings();
            }
        }
        catch(JsonException ex)
        {
            // JsonException positions are zero-based and null when unknown, so adding 1 gives
            // 1-based values and 0 for unknown.
            var line = (ex.LineNumber ?? -1L) + 1L;
            var col = (ex.BytePositionInLine ?? -1L) + 1L;
            PushHistory(
                string.Format(
                    UiText.Command_History_Error_CatalogJsonParseFailed_Format,
                    line,
                    col,
                    "TalteVik.Domain.StaticValues.Command.CommandCatalog.json",
                    ex.Message));
        }
        catch(Exception ex)
        {
            PushHistory(
                string.Format(
                    UiText.Command_History_Error_CatalogLoadFailed_Format,
                    "TalteVik.Domain.StaticValues.Command.CommandCatalog.json",
                    ex.Message));
        }
    }

    public void RelocalizeCatalog()
    {
        // Rewrites existing items in place with the current CommandText.Culture, without reloading
        // or refiltering.
        var firmNo = _info.RoutingFirmwareMain;
        for (var i = 0; i < Catalog.Count; i++)
            ApplyCatalogLocalization(Catalog[i], firmNo);
    }

    public void PickFromCatalog(CommandCatalogItem item)
    {
        // Null clears the input; otherwise "↓" characters are removed and line endings normalized
        // by CommandLineFormatter.NormalizeToCr.
        if (item == null)
        {
            Input = string.Empty;
            return;
        }

        var send = (item.Send ?? string.Empty).Replace("↓", string.Empty);
        Input = CommandLineFormatter.NormalizeToCr(send);
    }

    private static void ApplyCatalogLocalization(CommandCatalogItem it, int firmNo)
    {
        if(it == null)
            return;

        // The key is trimmed and written back; each field is replaced only when a non-empty
        // resource exists, otherwise the catalog's own text stays.
        var key = (it.Key ?? string.Empty).Trim();
        if(key.Length == 0)
            throw new FormatException(
                $"Command catalog item key is empty. Display='{it.Display}'.");

        it.Key = key;

        var name0 = TryGetCommandText(key, "Name", firmNo);
        var send0 = TryGetCommandText(key, "Send", firmNo);
        var recv0 = TryGetCommandText(key, "Receive", firmNo);
        var ov0 = TryGetCommandText(key, "Overview", firmNo);

        if(! string.IsNullOrEmpty(name0)) it.Name = NormalizeToCrLf(name0);
        if(! string.IsNullOrEmpty(send0)) it.Send = NormalizeToCrLf(send0);
        if(! string.IsNullOrEmpty(recv0)) it.Receive = NormalizeToCrLf(recv0);
        if(! string.IsNullOrEmpty(ov0)) it.Overview = NormalizeToCrLf(ov0);
    }

    private static string? TryGetCommandText(string key, string field, int firmNo)
    {
        if(string.IsNullOrWhiteSpace(key))
            return null;

        // Firmware-specific key first, then generic. Example: key DollarJ, field Send, firmware
        // 310 tries CmdCat_DollarJ_Send_FirmGe300, then CmdCat_DollarJ_Send.
        if(firmNo > 0)
        {
            var suffix = TryGetFirmSuffix(key, field, firmNo);
            if(! string.IsNullOrEmpty(suffix))
            {
                var firmText = TryGetRes($"CmdCat_{key}_{field}_{suffix}");
                if(! string.IsNullOrEmpty(firmText))
                    return firmText;
            }
        }

        return TryGetRes("CmdCat_" + key + "_" + field);
    }

    private static string? TryGetRes(string resKey)
    {
        try
        {
            // A lookup failure becomes null so the caller falls back or keeps the existing text.
            return CommandText.ResourceManager.GetString(resKey, CommandText.Culture);
        }
        catch
        {
            return null;
        }
    }

    private static string? TryGetFirmSuffix(string key, string field, int firmwareMain)
    {
        // Only the listed key and field pairs have firmware variants; null means generic text
        // only.
        return key switch
        {
            "DollarA" or "DollarH" or "DollarI" when field == "Overview" =>
                firmwareMain >= 300 ? "FirmGe300" : "FirmLt300",
            "DollarJ" when field == "Send" || field == "Overview" =>
                firmwareMain >= 300 ? "FirmGe300" : "FirmLt300",
            _ => null,
        };
    }

    private static string NormalizeToCrLf(string s)
    {
        if (string.IsNullOrEmpty(s))
            return string.Empty;

        // Escaped backslash-r and backslash-n sequences as well as real CR and LF are reduced to
        // LF, escaped CRLF first so it yields one break, then every LF becomes CRLF; literal
        // "a\nb" becomes "a" CRLF "b".
        return s
            .Replace(@"\r\n", "\n")
            .Replace(@"\n", "\n")
            .Replace(@"\r", "\n")
            .Replace("\r\n", "\n")
            .Replace("\r", "\n")
            .Replace("\n", "\r\n");
    }

    private static bool IsVisibleForFirmNo(string key, int firmwareMain)
    {
        // Blank keys are hidden; an unknown firmware number (zero or less) shows everything; 300
        // or higher hides the listed keys; below 300 hides only DollarG.
        if(string.IsNullOrWhiteSpace(key))
            return false;

        if(firmwareMain <= 0)
            return true; // 不明時は全部表示（UI側では上書きしない設計）

        var k = key.Trim();
        return firmwareMain >= 300
            ? k switch
            {
                "DollarLowerG" => false,
                "DollarW" => false,
                "DollarLowerJ" => false,
                "DollarLowerF" => false,
                "DollarLowerB" => false,
                "DollarLowerY" => false,
                "DollarL" => false,
                _ => true,
            }
            : k != "DollarG";
    }
}
