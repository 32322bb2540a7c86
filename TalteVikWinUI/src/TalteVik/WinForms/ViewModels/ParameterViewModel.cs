/*
 * Keeps the parameter grid for one connected drive in step with the connection session and with
 * the user's edits. Every row lives in _allRows. Rows is the filtered view shown in the grid, and
 * MyRows is the saved shortlist; both hold the same row objects. Session events can arrive on any
 * thread, so PostUi moves them onto the UI context captured at construction. The async read,
 * write, init and save commands run off that thread and hand their results back through
 * InvokeUiAsync. Each sent value that changed is recorded in _pendingSaveLines, and also in
 * _pendingPowerResetCanonicals when its row needs a power reset; a save or a connection change
 * clears them.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Services;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using ParameterCategoryCatalog = TalteVik.Domain.StaticValues.ParameterCategoryCatalog;
using ParameterInfoCatalog_Fw300 = TalteVik.Domain.StaticValues.ParameterInfoCatalog_Fw300;
using ParameterSkipCatalog = TalteVik.Domain.StaticValues.ParameterSkipCatalog;

namespace TalteVik.WinForms.ViewModels;

/// <summary>
/// パラメータタブの ViewModel（ケース単位）。
///
/// 注:
/// - 値の読み書きは Logic 層（<see cref="ParameterEditingService"/> の ReadMany/WriteMany）に委譲します。
///   本 ViewModel はその結果を <see cref="ParameterRowVm"/> に取り込むだけの薄い層にします。
/// - 伝送ボタン（全パラ Read 等）もここから <see cref="ParameterEditingService"/> を呼びます。
/// </summary>
public sealed partial class ParameterViewModel : IDisposable
{
    /// <summary>
    /// Does the device reads, writes, initialization and save. Its read and write results come back
    /// keyed by canonical number.
    /// </summary>
    private readonly ParameterEditingService _svc;
    /// <summary>
    /// Provides connection state: the connect result, the driver port, the session parameter cache
    /// and the routing firmware.
    /// </summary>
    private readonly IConnectionInfoSource _info;
    /// <summary>
    /// Issues session-level commands: status scopes, full-list loads, power reset waits and model
    /// identity updates.
    /// </summary>
    private readonly IConnectionCommandService _commands;
    /// <summary>
    /// Event source. Every handler subscribed in the constructor is removed again in Dispose.
    /// </summary>
    private readonly IConnectionEventSource _events;

    /// <summary>
    /// These three are filled once by BuildParameterCatalogContexts in the constructor. _scanCtx is
    /// passed to every read and write call.
    /// </summary>
    private readonly DriverKind _kind;
    private readonly ParameterSkipCatalog.ScanContext _scanCtx;
    private readonly ParameterInfoCatalog_Fw300.ParameterInfoContext _ctx;
    /// <summary>
    /// All parameter rows. Filtering never removes rows from here, only from Rows.
    /// </summary>
    private readonly List<ParameterRowVm> _allRows = new();
    /// <summary>
    /// Keyed by canonical number and holds one formatted change line per parameter whose sent value
    /// differed. A later send to the same parameter overwrites its line. Cleared on save, connect
    /// and disconnect.
    /// </summary>
    private readonly Dictionary<int, string> _pendingSaveLines = new();
    /// <summary>電源再投入が必要なパラメータ（HintYellow）の送信済み変更。</summary>
    private readonly HashSet<int> _pendingPowerResetCanonicals = new();
    /// <summary>
    /// Null when the constructor ran with no synchronization context; PostUi and InvokeUiAsync then
    /// run their actions inline.
    /// </summary>
    private readonly SynchronizationContext? _ui;
    private bool _initialized;
    /// <summary>
    /// Set once by Dispose. PostUi and every queued callback check it, so nothing runs against a
    /// disposed view model.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Holds 0 or 1 and is swapped with Interlocked, so a burst of list updates queues only one
    /// cache apply.
    /// </summary>
    private int _applyFromSessionPosted;
    /// <summary>
    /// True while this class sets a row Value itself, so OperationModeRow_PropertyChanged ignores
    /// that change.
    /// </summary>
    private bool _suppressInterfaceCascade;
    /// <summary>
    /// Row whose PropertyChanged is watched for value changes; Dispose detaches the handler.
    /// </summary>
    private ParameterRowVm? _opModeWatchRow;

    /// <summary>最後にセッションキャッシュを反映した時点の選択行の canonical。</summary>
    public int? LastAppliedSelectionCanonical { get; private set; }

    /// <summary>
    /// Throws ArgumentNullException for any missing dependency. Construct it on the UI thread so
    /// the captured context is the one that posted work should reach.
    /// </summary>
    public ParameterViewModel(
        ParameterEditingService svc,
        IConnectionInfoSource info,
        IConnectionCommandService commands,
        IConnectionEventSource events)
    {
        _svc = svc ?? throw new ArgumentNullException(nameof(svc));
        _info = info ?? throw new ArgumentNullException(nameof(info));
        _commands = commands ?? throw new ArgumentNullException(nameof(commands));
        _events = events ?? throw new ArgumentNullException(nameof(events));

        // Must come before the mylist path is built, because the path depends on _kind and the
        // firmware main inside _scanCtx.
        _info.BuildParameterCatalogContexts(out _kind, out _scanCtx, out _ctx);
        // BuildMyListPath is not wrapped in a try, so a failure there propagates out of the
        // constructor. Loading the file itself swallows its errors.
        _myListPath = BuildMyListPath(_kind, _scanCtx.Firmware.Main);
        LoadMyListOrder();

        // Captured before the handlers are attached, so a handler that fires right away already
        // finds the context.
        _ui = SynchronizationContext.Current;
        _events.ParameterListUpdated += Session_ParameterListUpdated;
        _events.StatusChanged += Session_StatusChanged;
        _events.Connected += Session_Connected;
        _events.Disconnected += Session_Disconnected;
        _events.HighSpeedStreamingLeaseChanged += Session_HighSpeedStreamingLeaseChanged;
    }

    /// <summary>スキャンパターンの分類。</summary>
    public DriverKind DriverKind => _kind;

    public ParameterSkipCatalog.ScanContext ScanContext => _scanCtx;

    /// <summary>分類の基準となるファーム世代。</summary>
    public int RoutingFirmwareMain => _info.RoutingFirmwareMain;

    /// <summary>
    /// Grid-bound subset of _allRows. It is rebuilt by ApplyFilter and holds the same row
    /// instances.
    /// </summary>
    public BindingList<ParameterRowVm> Rows { get; } = new();

    /// <summary>
    /// Shortlist rows in saved order. They share instances with _allRows, so an edit shows in both
    /// grids.
    /// </summary>
    public BindingList<ParameterRowVm> MyRows { get; } = new();

    /// <summary>接続結果とドライバポートがそろっていれば true。</summary>
    public bool HasIo => _info.CurrentConnectResult is not null && _info.CurrentDriverPort is not null;

    /// <summary>高速ストリーミングがリース中なら true。</summary>
    public bool IsHighSpeedStreamingLeased => _info.IsHighSpeedStreamingLeased;

    /// <summary>グラフ採取準備（番号902）は高速ストリーミングのリース中はロックされる。</summary>
    public bool IsGraphCaptureLockedRow(ParameterRowVm row)
    {
        // A null row returns false instead of throwing. The lock lifts by itself as soon as the
        // lease flag turns false.
        return row is not null && row.CanonicalNo == 902 && IsHighSpeedStreamingLeased;
    }

    /// <summary>グリッドの数値だけがまとめて入れ替わったときに通知する。</summary>
    public event EventHandler? RowsDataApplied;

    /// <summary>入力ロック状態が変わったときに通知する。</summary>
    public event EventHandler? EditableStateChanged;

    /// <summary>
    /// Listeners are invoked on the caller's thread; in this class that is always reached through
    /// the UI paths.
    /// </summary>
    private void RaiseRowsDataApplied()
    {
        RowsDataApplied?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseEditableStateChanged()
    {
        EditableStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>接続セッションのステータス表示スコープに入る。</summary>
    public ValueTask<IAsyncDisposable> EnterStatusScopeAsync(
        ConnectionSessionStatus status,
        CancellationToken ct = default)
    {
        // Pass-through. The caller leaves the status by disposing the returned scope.
        return _commands.EnterStatusScopeAsync(status, ct);
    }

    /// <summary>電源リセットの完了を待つ。</summary>
    public Task WaitPowerResetAsync(int resetIndex, IProgress<ApplyModelSettingsProgress>? progress, CancellationToken ct = default)
    {
        return _commands.WaitPowerResetAsync(resetIndex, progress, ct);
    }

    /// <summary>
    /// RebuildRows sets this to null when a filter hides the selected row.
    /// </summary>
    public ParameterRowVm? Selected { get; set; }

    /// <summary>
    /// Changed only from session status events, on the UI context.
    /// </summary>
    public bool IsBusy { get; private set; }

    public string StatusText { get; private set; } = "";

    /// <summary>
    /// Safe to call more than once. Unsubscribing all five handlers stops late session events from
    /// reaching this instance.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _events.ParameterListUpdated -= Session_ParameterListUpdated;
        _events.StatusChanged -= Session_StatusChanged;
        _events.Connected -= Session_Connected;
        _events.Disconnected -= Session_Disconnected;
        _events.HighSpeedStreamingLeaseChanged -= Session_HighSpeedStreamingLeaseChanged;

        if (_opModeWatchRow is not null)
        {
            _opModeWatchRow.PropertyChanged -= OperationModeRow_PropertyChanged;
            _opModeWatchRow = null;
        }
    }

    /// <summary>
    /// Listeners re-read the lease state through IsHighSpeedStreamingLeased and
    /// IsGraphCaptureLockedRow, so only a notification is raised here.
    /// </summary>
    private void Session_HighSpeedStreamingLeaseChanged(object? sender, bool leased)
    {
        PostUi(() =>
        {
            RaiseEditableStateChanged();
        });
    }

    /// <summary>
    /// List updates can come in bursts from a worker thread; they are merged into one queued apply.
    /// </summary>
    private void Session_ParameterListUpdated(object? sender, EventArgs e)
    {
        PostApplyFromSessionCache();
    }

    private void Session_StatusChanged(object? sender, ConnectionSessionStatus status)
    {
        PostUi(() =>
        {
            IsBusy = status.Busy;
            StatusText = status.Text;
        });
    }

    /// <summary>
    /// Lines recorded for the previous drive do not describe the newly connected one, so both
    /// trackers start empty.
    /// </summary>
    private void Session_Connected(object? sender, EventArgs e)
    {
        PostUi(() =>
        {
            _pendingSaveLines.Clear();
            _pendingPowerResetCanonicals.Clear();
            RaiseEditableStateChanged();
        });
    }

    private void Session_Disconnected(object? sender, EventArgs e)
    {
        // Clears the trackers and resets every row. The grid is refreshed only if some row had a
        // trimmed value other than "0", was dirty or had an error. For example, when all rows are
        // clean zeros, no reset event is raised.
        PostUi(() =>
        {
            _pendingSaveLines.Clear();
            _pendingPowerResetCanonicals.Clear();
            RaiseEditableStateChanged();
            var appliedToGrid = false;
            foreach (var row in _allRows)
            {
                if (!string.Equals((row.Value ?? "").Trim(), "0", StringComparison.Ordinal)
                    || row.IsDirty
                    || !string.IsNullOrEmpty(row.Error))
                {
                    appliedToGrid = true;
                }

                // Runs for every row even after appliedToGrid is already true; the flag only
                // decides whether the grid is refreshed afterwards.
                row.ResetForDisconnect(false);
            }

            if (!appliedToGrid)
            {
                return;
            }

            Rows.ResetBindings();
            RaiseRowsDataApplied();
        });
    }

    /// <summary>予約以外の行でキャッシュに値が無いものがあれば true。</summary>
    private bool HasPartialParameterCache()
    {
        // The cache is a list indexed by canonical number. A missing or empty cache, or no rows at
        // all, counts as partial.
        var cache = _info.CurrentParameterList;
        if (cache is null || cache.Count == 0)
        {
            return true;
        }

        if (_allRows.Count == 0)
        {
            return true;
        }

        for (var i = 0; i < _allRows.Count; i++)
        {
            var row = _allRows[i];
            if (row.IsReservedByMaker)
            {
                continue;
            }

            var c = row.CanonicalNo;
            // The unsigned cast also catches negative numbers: -1 becomes 4294967295, which is
            // never below Count.
            if ((uint)c >= (uint)cache.Count)
            {
                return true;
            }

            // A null slot means the drive never returned that parameter. Reserved rows were
            // skipped above and never count.
            if (cache[c] is null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>キャッシュ反映を UI スレッドへ 1 回だけ予約する。</summary>
    private void PostApplyFromSessionCache()
    {
        if (_disposed)
        {
            return;
        }

        // The first caller swaps 0 to 1 and queues the apply. Later callers see 1 and return until
        // the queued action runs.
        if (Interlocked.Exchange(ref _applyFromSessionPosted, 1) != 0)
        {
            return;
        }

        PostUi(() =>
        {
            // Reset before applying, so an update that arrives during the apply queues another
            // pass and is not lost.
            Interlocked.Exchange(ref _applyFromSessionPosted, 0);
            if (_disposed)
            {
                return;
            }

            ApplyFromSessionCache();
        });
    }

    /// <summary>
    /// 接続済みの全パラ応答キャッシュを行へ反映する。
    /// キャッシュに値があった行数を返す。
    /// </summary>
    public int ApplyFromSessionCache()
    {
        // Writes rows and Rows, so it must run on the UI context. With an empty cache it clears
        // LastAppliedSelectionCanonical and returns 0.
        var cache = _info.CurrentParameterList;
        if (cache is null || cache.Count == 0)
        {
            LastAppliedSelectionCanonical = null;
            return 0;
        }

        LastAppliedSelectionCanonical = Selected?.CanonicalNo;

        var covered = 0;
        var changed = 0;
        // Counts every row that has a cache value, but overwrites only rows whose trimmed text
        // differs, and not as dirty. Example: three rows, two of them cached and one different
        // gives a return of 2, one update and one grid refresh. Device values skip the operation
        // mode cascade, which would otherwise fill row 101 before its own value arrives.
        _suppressInterfaceCascade = true;
        foreach (var row in _allRows)
        {
            var c = row.CanonicalNo;
            if ((uint)c >= (uint)cache.Count)
            {
                continue;
            }

            var raw = cache[c];
            if (raw is null)
            {
                continue;
            }

            covered++;
            // The row value is trimmed before comparing but the cached value is not, so " 5"
            // matches "5" and stays as it is.
            if (!string.Equals((row.Value ?? "").Trim(), raw, StringComparison.Ordinal))
            {
                row.SetFromDevice(raw, markDirty: false);
                changed++;
            }
        }
        _suppressInterfaceCascade = false;

        if (changed > 0)
        {
            Rows.ResetBindings();
            RaiseRowsDataApplied();
        }

        return covered;
    }

    /// <summary>
    /// パラメータファイルの値（表示番号キー）を行の Value に反映する。
    /// UI スレッド上で呼ぶこと。接続は不要。
    /// </summary>
    public void ApplyParameterFileOffline(IReadOnlyDictionary<int, string> filePhys)
    {
        // A null or empty map leaves the rows untouched.
        if (filePhys is null || filePhys.Count == 0)
        {
            return;
        }

        var applied = 0;
        foreach (var row in _allRows)
        {
            // Matched by display number, not canonical number, unlike the session cache.
            if (!filePhys.TryGetValue(row.DisplayNo, out var raw))
            {
                continue;
            }

            // A null or blank value in the file is written as "0". Matching rows are set even when
            // their text is unchanged, and never marked dirty.
            var d = (raw ?? "").Trim();
            if (d.Length == 0)
            {
                d = "0";
            }

            row.SetFromDevice(d, markDirty: false);
            applied++;
        }

        if (applied > 0)
        {
            Rows.ResetBindings();
            RaiseRowsDataApplied();
        }
    }

    public void ApplyFilter(ParameterCategoryCatalog.Category? category, ParameterSpecFilter spec)
    {
        // The filters chain lazily on _allRows and are materialized once by ToList. A null
        // category applies no category filter.
        IEnumerable<ParameterRowVm> src = _allRows;

        if (category is not null)
        {
            if (category.HideReserved)
            {
                src = src.Where(r => !r.IsReservedByMaker);
            }

            if (!category.IsAll)
            {
                src = src.Where(r => category.ContainsDisplayNo(r.DisplayNo));
            }
        }

        if (spec != ParameterSpecFilter.All)
        {
            // Each spec maps to one bit of the row's SupportMask. Example: SpiOnly gives 4, so a
            // mask of 6 passes and a mask of 9 is filtered out. An unknown spec maps to 0 and
            // filters nothing.
            var bit = spec switch
            {
                ParameterSpecFilter.UsbOnly => 1,
                ParameterSpecFilter.DigitalIoOnly => 2,
                ParameterSpecFilter.SpiOnly => 4,
                ParameterSpecFilter.EtherCatOnly => 8,
                _ => 0,
            };

            if (bit != 0)
            {
                src = src.Where(r => (r.SupportMask & bit) != 0);
            }
        }

        RebuildRows(src.ToList());
        StatusText = string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_Showing_Format, Rows.Count, _allRows.Count);
    }

    /// <summary>カテゴリ/スペック切替ごとの作り直しを 1 回の ListChanged に畳む。</summary>
    private void RebuildRows(IReadOnlyList<ParameterRowVm> src)
    {
        // Turning events off during Clear and Add means the grid gets one reset instead of one
        // event per row.
        Rows.RaiseListChangedEvents = false;
        try
        {
            Rows.Clear();
            foreach (var r in src)
            {
                Rows.Add(r);
            }
        }
        finally
        {
            Rows.RaiseListChangedEvents = true;
            Rows.ResetBindings();
        }

        // Selection must stay inside the visible rows; otherwise later selected-row commands would
        // act on a hidden row.
        if (Selected is not null && !Rows.Contains(Selected))
        {
            Selected = null;
        }
    }

    public void RefreshLanguage()
    {
        if (_disposed)
        {
            return;
        }

        // Each row rebuilds its own language-dependent text. The grid then needs one reset,
        // because the values themselves did not change.
        foreach (var row in _allRows)
        {
            row.RefreshLanguage();
        }

        Rows.ResetBindings();
        RaiseRowsDataApplied();
    }

    /// <summary>
    /// Linear search over _allRows. Returns null when no row has the number, and the first match if
    /// there are duplicates.
    /// </summary>
    public ParameterRowVm? FindRow(int canonicalNo)
        => _allRows.FirstOrDefault(r => r.CanonicalNo == canonicalNo);

    /// <summary>
    /// Null is treated as empty and fails. NumberStyles.Integer accepts a leading sign, so "-3"
    /// parses but "3.0" does not.
    /// </summary>
    private static bool TryParseParamInt(string? text, out int value)
        => int.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

    private void OperationModeRow_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes made by this class's own transfer or read code are ignored here.
        if (_suppressInterfaceCascade)
        {
            return;
        }

        if (e.PropertyName != nameof(ParameterRowVm.Value))
        {
            return;
        }

        // Normalization runs right away, inside the property change. The editable-state
        // notification goes through PostUi.
        ForceHighInterfaceInternalIfNeeded();
        PostUi(RaiseEditableStateChanged);
    }

    /// <summary>高速インターフェース固定中は、番号101 の Value を 0 に正規化する。</summary>
    private void ForceHighInterfaceInternalIfNeeded()
    {
        if (!IsHighInterfaceLockedNow())
        {
            return;
        }

        var intfRow = FindRow(101);
        if (intfRow is null)
        {
            return;
        }

        const int highValue = 0;
        // A value that already parses as 0 is left alone, so " 00 " stays as it is. Blank or
        // non-numeric text is replaced with "0".
        if (TryParseParamInt(intfRow.Value, out var v) && v == highValue)
        {
            return;
        }

        intfRow.Value = highValue.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// True from a send that changed this value until the next save, connect or disconnect.
    /// </summary>
    public bool HasPendingSaveLine(int canonicalNo)
        => _pendingSaveLines.ContainsKey(canonicalNo);

    /// <summary>
    /// Holds only changed sends to HintYellow rows.
    /// </summary>
    public bool HasPendingPowerResetChanges()
        => _pendingPowerResetCanonicals.Count > 0;

    /// <summary>
    /// Clears only the power reset set; the save report lines stay.
    /// </summary>
    public void ClearPendingPowerResetChanges()
        => _pendingPowerResetCanonicals.Clear();

    /// <summary>表示中の行の canonical 一覧。</summary>
    public int[] GetVisibleCanonicalNos()
    {
        // Returns a snapshot in grid order, so later filtering does not affect an array already
        // handed out.
        if (Rows.Count == 0)
        {
            return Array.Empty<int>();
        }

        var result = new int[Rows.Count];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = Rows[i].CanonicalNo;
        }

        return result;
    }

    /// <summary>全行の canonical 一覧。</summary>
    public int[] GetAllCanonicalNos()
    {
        if (_allRows.Count == 0)
        {
            return Array.Empty<int>();
        }

        var result = new int[_allRows.Count];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = _allRows[i].CanonicalNo;
        }

        return result;
    }

    /// <summary>
    /// Exposes the live list, not a copy.
    /// </summary>
    public IReadOnlyList<ParameterRowVm> AllRows => _allRows;

    /// <summary>
    /// 現在の未送信差分の一覧（表示番号順）。
    /// </summary>
    public string BuildDirtyChangeReport(int maxLines = 30)
    {
        // Includes dirty rows even if they are hidden by the current filter.
        var dirty = _allRows
            .Where(r => r.IsDirty)
            .OrderBy(r => r.DisplayNo)
            .ToArray();

        if (dirty.Length == 0)
        {
            return AppText.Common_NoChanges;
        }

        // Lines are joined with CRLF. Example: 35 dirty rows with maxLines 30 gives 30 lines plus
        // the "more" text formatted with 5.
        var lines = dirty.Select(r => r.BuildChangeLine()).ToArray();
        if (lines.Length <= maxLines)
        {
            return string.Join("\r\n", lines);
        }

        return string.Join("\r\n", lines.Take(maxLines))
            + string.Format(CultureInfo.InvariantCulture, UiText.Common_MoreCount_Format, lines.Length - maxLines);
    }

    /// <summary>
    /// 保存前に送信完了した変更一覧。<br/>
    /// 送信ログに保持した差分を優先し、なければ現在の未送信差分を表示する。
    /// </summary>
    public string BuildPendingSaveChangeReport(int maxLines = 30)
    {
        // When nothing has been sent since the last save, this shows the edits still waiting in
        // the grid instead.
        if (_pendingSaveLines.Count == 0)
        {
            return BuildDirtyChangeReport(maxLines);
        }

        // Sorted by the number parsed back out of each line's text; lines without a readable
        // number go last.
        var lines = _pendingSaveLines.Values
            .OrderBy(ExtractReportNoOrMax)
            .ToArray();
        if (lines.Length <= maxLines)
        {
            return string.Join("\r\n", lines);
        }

        return string.Join("\r\n", lines.Take(maxLines))
            + string.Format(CultureInfo.InvariantCulture, UiText.Common_MoreCount_Format, lines.Length - maxLines);
    }

    public void ApplyExternalTransferApplied(IReadOnlyDictionary<int, (string Before, string Applied)> changes)
    {
        // Callable from any thread; the row work is posted to the UI context. The dictionary is
        // read when the posted action runs, not at call time.
        if (_disposed)
        {
            return;
        }

        if (changes is null || changes.Count == 0)
        {
            return;
        }

        PostUi(() =>
        {
            var applied = 0;
            foreach (var kv in changes)
            {
                // Entries whose canonical number has no row are skipped silently.
                var row = _allRows.FirstOrDefault(r => r.CanonicalNo == kv.Key);
                if (row is null)
                {
                    continue;
                }

                var before = NormalizeTransferredValue(kv.Value.Before);
                var after = NormalizeTransferredValue(kv.Value.Applied);
                ApplyTransferredChange(row, before, after);
                // Counts only entries whose normalized before and after differ. The grid is
                // refreshed even when the count is 0.
                if (!string.Equals(before, after, StringComparison.Ordinal))
                {
                    applied++;
                }
            }

            Rows.ResetBindings();
            RaiseRowsDataApplied();
            StatusText = string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_FileTransfer_Format, applied);
        });
    }

    private static string NormalizeTransferredValue(string? value)
    {
        // Because blank becomes "0", a change from "" to "0" does not count as a change.
        var v = (value ?? "").Trim();
        return v.Length == 0 ? "0" : v;
    }

    private void ApplyTransferredChange(ParameterRowVm row, string beforeRaw, string afterRaw)
    {
        // Must run on the UI context. Sets the value, records the change, then marks the row
        // clean.
        var before = NormalizeTransferredValue(beforeRaw);
        var after = NormalizeTransferredValue(afterRaw);
        // The flag stops the operation mode handler from reacting to this assignment. The finally
        // block clears it even if the setter throws.
        _suppressInterfaceCascade = true;
        try
        {
            row.Value = after;
        }
        finally
        {
            _suppressInterfaceCascade = false;
        }

        if (!string.Equals(before, after, StringComparison.Ordinal))
        {
            // Example: before "10" and after "12" store one line formatted with the row's display
            // number, "10" and "12". A later send to the same parameter overwrites this entry.
            _pendingSaveLines[row.CanonicalNo] = string.Format(
                CultureInfo.InvariantCulture,
                AppText.ParameterRow_ChangeLine_Changed_Format,
                row.DisplayNo,
                before,
                after);

            if (row.HintYellow)
            {
                _pendingPowerResetCanonicals.Add(row.CanonicalNo);
            }
        }

        // Runs whether or not the value changed, so the row always ends clean with the applied
        // value as its baseline.
        row.AcceptChanges();
    }

    private void PostUi(Action action)
    {
        // Posting is fire-and-forget. Each action runs inline when there is no captured context or
        // when the caller is already on it.
        if (_disposed)
        {
            return;
        }

        var ctx = _ui;
        if (ctx is null || SynchronizationContext.Current == ctx)
        {
            action();
            return;
        }

        // Disposal is checked again when the queued action runs, because it can happen between
        // posting and running.
        ctx.Post(_ =>
        {
            if (!_disposed)
            {
                action();
            }
        }, null);
    }

    private Task InvokeUiAsync(Action action)
    {
        // Like PostUi, but returns a task that completes after the action and carries its
        // exception.
        if (_disposed)
        {
            return Task.CompletedTask;
        }

        var ctx = _ui;
        if (ctx is null || SynchronizationContext.Current == ctx)
        {
            // On the inline path an exception is thrown straight to the caller instead of arriving
            // through the task.
            action();
            return Task.CompletedTask;
        }

        // RunContinuationsAsynchronously keeps the awaiting code from resuming inside the posted
        // callback on the UI thread.
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        ctx.Post(_ =>
        {
            if (_disposed)
            {
                // If disposal happened before the queued action ran, the task ends canceled, so an
                // awaiting caller sees a cancellation.
                tcs.TrySetCanceled();
                return;
            }

            try
            {
                action();
                tcs.TrySetResult(null);
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        }, null);

        return tcs.Task;
    }

    private static int ExtractReportNoOrMax(string? line)
    {
        // Returns int.MaxValue when the number cannot be read, so such lines sort after all
        // numbered ones.
        if (string.IsNullOrEmpty(line))
        {
            return int.MaxValue;
        }

        var no = UiText.Common_NoDot;
        var p = line.IndexOf(no, StringComparison.Ordinal);
        if (p < 0)
        {
            return int.MaxValue;
        }

        // Skips three characters from where the marker starts, then reads the run of digits that
        // follows.
        p += 3;
        var e = p;
        while (e < line.Length && char.IsDigit(line[e]))
        {
            e++;
        }

        // No digits, or a run that int.TryParse rejects (for example one that overflows), also
        // gives int.MaxValue.
        return e == p || !int.TryParse(line.AsSpan(p, e - p), out var n) ? int.MaxValue : n;
    }

    /// <summary>
    /// Mirrors _myOrder for fast membership checks; the two must always hold the same numbers.
    /// </summary>
    private readonly HashSet<int> _mySet = new();
    /// <summary>
    /// Saved order of canonical numbers, written as one number per line.
    /// </summary>
    private readonly List<int> _myOrder = new();
    /// <summary>
    /// One file per driver kind and firmware main, so each combination keeps its own list.
    /// </summary>
    private readonly string _myListPath;

    /// <summary>Mylist に入っているかどうか。</summary>
    public bool ContainsInMyList(int canonicalNo)
        => _mySet.Contains(canonicalNo);

    /// <summary>番号（画面表示の番号）で canonical を引き、Mylist 末尾に追加する。</summary>
    public bool TryAddToMyListByDisplayNo(int displayNo)
    {
        // Returns false for an unknown display number or one already in the list. Each successful
        // add rewrites the file.
        var row = _allRows.FirstOrDefault(r => r.DisplayNo == displayNo);
        if (row is null)
        {
            return false;
        }

        var c = row.CanonicalNo;
        if (!_mySet.Add(c))
        {
            return false;
        }

        _myOrder.Add(c);
        MyRows.Add(row);
        SaveMyListOrder();
        return true;
    }

    public bool RemoveFromMyList(int canonicalNo)
    {
        // Removes the first matching row from MyRows, then rewrites the file.
        if (!_mySet.Remove(canonicalNo))
        {
            return false;
        }

        _myOrder.Remove(canonicalNo);
        for (var i = 0; i < MyRows.Count; i++)
        {
            if (MyRows[i].CanonicalNo == canonicalNo)
            {
                MyRows.RemoveAt(i);
                break;
            }
        }

        SaveMyListOrder();
        return true;
    }

    public void ClearMyList()
    {
        // An empty list returns without touching the file.
        if (_myOrder.Count == 0)
        {
            return;
        }

        _mySet.Clear();
        _myOrder.Clear();
        MyRows.Clear();
        SaveMyListOrder();
    }

    public bool MoveMyListRow(int fromIndex, int toIndex)
    {
        // 0 始まりの行インデックスで指定する。
        if (fromIndex < 0 || fromIndex >= MyRows.Count)
        {
            return false;
        }

        // toIndex is clamped into the range 0 to Count-1. With five rows, moving 1 to 9 becomes
        // moving 1 to 4. A move that lands on the same index returns false and saves nothing.
        if (toIndex < 0)
        {
            toIndex = 0;
        }

        if (toIndex >= MyRows.Count)
        {
            toIndex = MyRows.Count - 1;
        }

        if (fromIndex == toIndex)
        {
            return false;
        }

        var row = MyRows[fromIndex];

        MyRows.RaiseListChangedEvents = false;
        try
        {
            // Removes first, then inserts into the shortened list, so the row ends at exactly
            // toIndex.
            MyRows.RemoveAt(fromIndex);
            MyRows.Insert(toIndex, row);
        }
        finally
        {
            MyRows.RaiseListChangedEvents = true;
            MyRows.ResetBindings();
        }

        // The same remove-then-insert is applied to _myOrder, so the saved order follows the grid
        // order.
        _myOrder.Remove(row.CanonicalNo);
        _myOrder.Insert(toIndex, row.CanonicalNo);

        SaveMyListOrder();
        return true;
    }

    private static string BuildMyListPath(DriverKind kind, int firmwareMain)
    {
        // The directory is created before the path is built, so a later save does not start
        // without it.
        AppDataPaths.EnsureMyListDir();
        return AppDataPaths.MyListFile(kind.ToString(), firmwareMain);
    }

    private void LoadMyListOrder()
    {
        // Fills only _mySet and _myOrder. RebuildMyRowsFromOrder is what turns these numbers into
        // rows.
        _mySet.Clear();
        _myOrder.Clear();

        try
        {
            if (!File.Exists(_myListPath))
            {
                return;
            }

            foreach (var line in File.ReadAllLines(_myListPath))
            {
                // Lines are trimmed and parsed with the invariant culture; a line that fails is
                // skipped. Example: lines "5", "x", "3", "5" give the order 5, 3, because a
                // duplicate keeps its first position.
                if (!int.TryParse((line ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var c))
                {
                    continue;
                }

                if (_mySet.Add(c))
                {
                    _myOrder.Add(c);
                }
            }
        }
        catch
        {
            // 永続化は補助機能。読めなくても起動継続。
        }
    }

    private void SaveMyListOrder()
    {
        // Rewrites the whole file on every change. Failures are swallowed, so the in-memory list
        // stays in effect for the session.
        try
        {
            var dir = Path.GetDirectoryName(_myListPath);
            if (!string.IsNullOrWhiteSpace(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var lines = _myOrder
                .Select(x => x.ToString(CultureInfo.InvariantCulture))
                .ToArray();
            File.WriteAllLines(_myListPath, lines);
        }
        catch
        {
            // 保存失敗でもメモリ上の一時保持は継続。
        }
    }

    /// <summary>
    /// 保存順から Mylist の行を再構築する。
    /// 行が見つからない番号は登録済み集合から外す。
    /// </summary>
    private void RebuildMyRowsFromOrder()
    {
        // Numbers that have no matching row are taken out of _mySet, so ContainsInMyList returns
        // false for them.
        if (_myOrder.Count == 0)
        {
            MyRows.Clear();
            return;
        }

        // Events are off while the list is refilled, so the grid receives a single reset.
        MyRows.RaiseListChangedEvents = false;
        try
        {
            MyRows.Clear();
            for (var i = 0; i < _myOrder.Count; i++)
            {
                var c = _myOrder[i];
                var row = _allRows.FirstOrDefault(r => r.CanonicalNo == c);
                if (row is not null)
                {
                    MyRows.Add(row);
                }
                else
                {
                    _mySet.Remove(c);
                    _myOrder.RemoveAt(i);
                    i--;
                }
            }
        }
        finally
        {
            MyRows.RaiseListChangedEvents = true;
            MyRows.ResetBindings();
        }
    }

    /// <summary>
    /// 全パラ Read（フッター「読込」）。
    /// セッションの全パラ一覧を取得し、全行に反映する。
    /// </summary>
    public async Task<bool> ReadAllAsync(CancellationToken ct, bool forceReload = false)
    {
        // Offline returns false after setting the status. Exceptions from the session commands
        // propagate to the caller.
        if (!HasIo)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_Offline)).ConfigureAwait(false);
            return false;
        }

        // forceReload picks ReloadFullParameterListAsync; otherwise EnsureFullParameterListAsync
        // is used.
        if (forceReload)
        {
            await _commands.ReloadFullParameterListAsync(ct).ConfigureAwait(false);
        }
        else
        {
            await _commands.EnsureFullParameterListAsync(ct).ConfigureAwait(false);
        }

        // Runs on the UI context because it writes to the rows. The status is formatted with the
        // covered count and the total row count, and true is returned even when nothing was
        // covered.
        await InvokeUiAsync(() =>
        {
            var applied = ApplyFromSessionCache();
            StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_FullReadCompleted_Format, applied, _allRows.Count));
        }).ConfigureAwait(false);

        return true;
    }

    /// <summary>選択中の 1 行を読む（番号指定の Read に相当）。</summary>
    public async Task ReadSelectedAsync(CancellationToken ct)
    {
        if (!HasIo)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_Offline)).ConfigureAwait(false);
            return;
        }

        if (Selected is null)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_NoSelection)).ConfigureAwait(false);
            return;
        }

        // Captured before the awaits, so changing the selection during the read does not send the
        // result to another row.
        var row = Selected;
        // The await using leaves the busy status only when the method ends, after the UI update
        // has finished.
        await using var _ = await _commands.EnterStatusScopeAsync(new ConnectionSessionStatus(
            () => UiText.Parameter_Status_SelectedReading,
            busy: true), ct).ConfigureAwait(false);
        var dict = await _svc.ReadManyAsync(
            new[] { row.CanonicalNo },
            _scanCtx,
            progress: null,
            ct: ct).ConfigureAwait(false);

        await InvokeUiAsync(() =>
        {
            if (dict.TryGetValue(row.CanonicalNo, out var raw))
            {
                // Suppresses the operation mode cascade while the device value is applied.
                _suppressInterfaceCascade = true;
                try
                {
                    row.SetFromDevice(raw);
                }
                finally
                {
                    _suppressInterfaceCascade = false;
                }

                StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_ReadCompleted_Format, row.DisplayNo));
            }
            else
            {
                StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_ReadNone_Format, row.DisplayNo));
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// 全パラ Write（フッター「送信」）。
    /// 読取専用・予約以外の全行を送信する。空欄の行があれば送信を中止する。
    /// Returns false when nothing was sent (offline, no target rows or a blank row).
    /// </summary>
    public async Task<bool> WriteAllAsync(IProgress<(int Done, int Total)>? progress, CancellationToken ct)
    {
        if (!HasIo)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_Offline)).ConfigureAwait(false);
            return false;
        }

        // Targets every writable, non-reserved row, not only dirty ones.
        var targets = _allRows
            .Where(r => !r.IsReadOnly && !r.IsReservedByMaker)
            .ToArray();

        if (targets.Length == 0)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_NoTransfer_NotImplemented)).ConfigureAwait(false);
            return false;
        }

        var items = new List<(int, string)>(targets.Length);
        foreach (var r in targets)
        {
            var value = (r.Value ?? "").Trim();
            // A blank value stops the whole send before anything goes out. The status reports the
            // first blank row's display number.
            if (value.Length == 0)
            {
                await InvokeUiAsync(() => StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_TransferAborted_Error_Format, r.DisplayNo, AppText.Err_Parameter_NotNumeric))).ConfigureAwait(false);
                return false;
            }

            items.Add((r.CanonicalNo, value));
        }

        // The busy scope starts only after validation, so an aborted send never shows the busy
        // status.
        await using var _ = await _commands.EnterStatusScopeAsync(new ConnectionSessionStatus(
            () => AppText.Footer_ParameterTransferInProgress,
            busy: true), ct).ConfigureAwait(false);

        var (ok, applied) = await _svc.WriteManyWithAppliedAsync(
            items,
            _scanCtx,
            progress,
            ct).ConfigureAwait(false);

        await InvokeUiAsync(() =>
        {
            // Only rows present in the applied result are updated and marked clean; the other
            // targets keep their state.
            foreach (var r in targets)
            {
                if (applied.TryGetValue(r.CanonicalNo, out var pair))
                {
                    ApplyTransferredChange(r, pair.Before, pair.After);
                }
            }

            StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_Transfer_Format, ok, items.Count));
        }).ConfigureAwait(false);

        return true;
    }

    /// <summary>選択中の 1 行を送る（番号指定の Write に相当）。Dirty でなければ送らない。</summary>
    public async Task WriteSelectedAsync(CancellationToken ct)
    {
        if (!HasIo)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_Offline)).ConfigureAwait(false);
            return;
        }

        if (Selected is null)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_NoSelection)).ConfigureAwait(false);
            return;
        }

        var row = Selected;
        var value = (row.Value ?? "").Trim();

        // Checked in order: blank, not dirty, then read-only. Each check stops with its own status
        // message.
        if (value.Length == 0)
        {
            await InvokeUiAsync(() => StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_TransferAborted_Error_Format, row.DisplayNo, AppText.Err_Parameter_NotNumeric))).ConfigureAwait(false);
            return;
        }

        if (!row.IsDirty)
        {
            await InvokeUiAsync(() => StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_NoTransfer_NoChanges_Format, row.DisplayNo))).ConfigureAwait(false);
            return;
        }

        if (row.IsReadOnly)
        {
            await InvokeUiAsync(() => StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_TransferAborted_ReadOnly_Format, row.DisplayNo))).ConfigureAwait(false);
            return;
        }

        await using var _ = await _commands.EnterStatusScopeAsync(new ConnectionSessionStatus(
            () => AppText.Footer_ParameterTransferInProgress,
            busy: true), ct).ConfigureAwait(false);

        var (ok, applied) = await _svc.WriteManyWithAppliedAsync(
            new[] { (row.CanonicalNo, value) },
            _scanCtx,
            progress: null,
            ct: ct).ConfigureAwait(false);

        await InvokeUiAsync(() =>
        {
            // If ok is positive but the result has no entry for the row, the row is only marked
            // clean and no save line is recorded.
            if (ok > 0)
            {
                if (applied.TryGetValue(row.CanonicalNo, out var pair))
                {
                    ApplyTransferredChange(row, pair.Before, pair.After);
                }
                else
                {
                    row.AcceptChanges();
                }

                StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_Transfer_Format, ok, 1));
            }
            else
            {
                StatusText = (UiText.Parameter_Status_NoTransfer_NotImplemented);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// 全パラ Init（フッター「初期化」）。
    /// <see cref="ParameterEditingService.InitializeParametersAsync"/> を呼び出す。
    /// </summary>
    public async Task InitializeParametersAsync(CancellationToken ct)
    {
        if (!HasIo)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_Offline)).ConfigureAwait(false);
            return;
        }

        await using var _ = await _commands.EnterStatusScopeAsync(new ConnectionSessionStatus(
            () => AppText.Footer_InitializingParameters,
            busy: true), ct).ConfigureAwait(false);

        // Row values are not refreshed after initialization; they keep their old text until the
        // next read.
        await _svc.InitializeParametersAsync(ct).ConfigureAwait(false);

        await InvokeUiAsync(() => StatusText = (AppText.Footer_InitCompleted)).ConfigureAwait(false);
    }

    /// <summary>
    /// 全パラ Save（フッター「保存」）。
    /// 未送信の変更があれば先に送信してから保存する。
    /// </summary>
    public async Task SaveParametersAsync(CancellationToken ct)
    {
        if (!HasIo)
        {
            await InvokeUiAsync(() => StatusText = (UiText.Parameter_Status_Offline)).ConfigureAwait(false);
            return;
        }

        // 未送信の変更を Save より前に送り、Save に反映されるようにする。
        if (HasUnsentDirtyTargets())
        {
            // A send aborted by a blank row leaves its abort status; saving then would report
            // completion for edits that never reached the drive.
            if (!await WriteAllAsync(null, ct).ConfigureAwait(false))
            {
                return;
            }
        }

        await using var _ = await _commands.EnterStatusScopeAsync(new ConnectionSessionStatus(
            () => AppText.Footer_Saving,
            busy: true), ct).ConfigureAwait(false);

        await _svc.SaveParametersAsync(ct).ConfigureAwait(false);

        // 編集されたモデル番号を Save 直後に反映する。
        ApplyEditedModelIdentityIfChanged();

        await InvokeUiAsync(() =>
        {
            // A completed save makes the sent-change lines obsolete. The power reset set is kept.
            _pendingSaveLines.Clear();
            StatusText = (AppText.Footer_SaveCompleted);
        }).ConfigureAwait(false);
    }

    private bool HasUnsentDirtyTargets()
    {
        foreach (var r in _allRows)
        {
            if (r.IsDirty && !r.IsReadOnly && !r.IsReservedByMaker)
            {
                return true;
            }
        }

        return false;
    }

    private void ApplyEditedModelIdentityIfChanged()
    {
        // Applies only from firmware main 300 upward, and only while a connect result exists.
        if (RoutingFirmwareMain < 300)
        {
            return;
        }

        var result = _info.CurrentConnectResult;
        if (result is null)
        {
            return;
        }

        // Row 17's value is used as the driver model and row 1's as the motor model. A missing or
        // non-numeric row falls back to the connection's current number.
        var driverModel = TryGetRowInt(17, out var dv) ? dv : result.Connection.DriverModelNo;
        var motorModel = TryGetRowInt(1, out var mv) ? mv : result.Connection.MotorModelNo;

        // The command is issued only if at least one number differs. Example: row 17 reads 25
        // while the connection has 24, so the call passes 25 and the current motor model.
        if (driverModel == result.Connection.DriverModelNo
            && motorModel == result.Connection.MotorModelNo)
        {
            return;
        }

        _commands.ApplyEditedModelIdentity(driverModel, motorModel);
    }

    private bool TryGetRowInt(int canonicalNo, out int value)
    {
        return TryParseParamInt(FindRow(canonicalNo)?.Value, out value);
    }

    private async Task EnsureFullReadAsync(CancellationToken ct)
    {
        try
        {
            // The false that ReadAllAsync returns when offline is ignored here; that case already
            // set its own status.
            await ReadAllAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other failure is shown in the status with the exception message instead of being
            // rethrown.
            await InvokeUiAsync(() => StatusText = (string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_FullReadFailed_Format, ex.Message))).ConfigureAwait(false);
        }
    }
}
