/*
 * Hosts the detail editor for one selected parameter row. ShowFor picks a firmware-specific
 * builder, which returns a control tree plus an IEditorContext that loads a row value into those
 * controls. Control events never write rows directly: they go through SetRowValue/SetRowValues
 * into _pendingRows, and only the Apply button's CommitPendingValue copies them into the rows. The
 * shared _updating flag marks programmatic changes, so loads do not turn into edits and commits do
 * not trigger reloads. Row, theme and language notifications are moved to the UI thread, merged
 * into a single BeginInvoke, and held back until the handle exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.Language;
using TalteVik.WinForms.ViewModels;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinForms.Views;

/// <summary>右ペイン詳細：CollectionMode と ScanContext に応じたカテゴリ別 UI（定義はそれぞれの <see cref="ParameterEditorDefinitionCatalog_FW000"/> / <see cref="ParameterEditorDefinitionCatalog_Fw300"/>）。</summary>
internal sealed partial class ParameterUiEditorHost : UserControl
{
    // NOTE: Fixed widths assume base DPI (96). Avoid any runtime scaling that can shrink layout below control MinimumSize.
    private const int LabelW = 180;
    /// <summary>
    /// Fixed pixel sizes passed to the two-column and split tables. TuneStretchTable turns them
    /// into percentages, so only their ratios reach the layout. For example, LabelW 180 and ComboW
    /// 220 become 45% and 55%.
    /// </summary>
    private const int ComboW = 220;
    private const int LabelGapDefault = 10;
    private const int LabelGapCompact = 2;
    private const int CompactLabelW = 120;
    private const int CompactComboW = 120;
    private const int UltraCompactComboW = 120;

    // 詳細UIのみ可変カラムとする条件（共通処理非依存）
    private const float Mc300AbsLabelPercent = 60f;
    /// <summary>
    /// Percent pairs for the flexible tables. MakeFlexibleTable2Cols rescales each pair to sum to
    /// 100, so 60/40 and 38/62 pass through unchanged. Mc300AbsLabelPercent is also reused by the
    /// origin-mode and motor-model tables.
    /// </summary>
    private const float Mc300AbsComboPercent = 40f;
    private const float DriverIfLabelPercent = 38f;
    private const float DriverIfEditorPercent = 62f;

    private readonly Panel _pnlBody;
    private readonly Button _btnApply;

    /// <summary>
    /// Selects which builder chain, definition catalog and parameter resource file are used for the
    /// current scan context.
    /// </summary>
    private enum FirmwareUiKind
    {
        Fw000,
        Fw300
    }

    /// <summary>
    /// Derived from _scanCtx on every read. A main firmware of 300 or more, e.g. 310, selects
    /// Fw300; anything lower, e.g. 220, selects Fw000.
    /// </summary>
    private FirmwareUiKind UiKind => _scanCtx.Firmware.Main >= 300 ? FirmwareUiKind.Fw300 : FirmwareUiKind.Fw000;
    private bool IsFw000 => UiKind == FirmwareUiKind.Fw000;

    private ParameterRowVm? _row;
    /// <summary>
    /// Canonical number of the row the current editor was built for, or -1 when none is selected.
    /// ShowFor compares it with the new row to decide whether a full rebuild is needed.
    /// </summary>
    private int _canonicalNo = -1;
    private ParameterSkipCatalog.ScanContext _scanCtx;
    private bool _canEdit;
    private bool _updating;
    /// <summary>
    /// Edits waiting for Apply, keyed by row and holding trimmed value strings. Linked editors put
    /// several rows here at once. Their handlers read back from it, so a second change composes
    /// with the first instead of with the committed value.
    /// </summary>
    private readonly Dictionary<ParameterRowVm, string> _pendingRows = new();
    private bool _hasPending;
    /// <summary>
    /// Loader for the controls currently shown. Null means no editor was built, which also hides
    /// the Apply button.
    /// </summary>
    private IEditorContext? _ctx;
    /// <summary>
    /// Each is zero or one. It is set while a deferred centering or refresh is already queued, so
    /// repeated size or value events post only one BeginInvoke.
    /// </summary>
    private int _centerPosted;
    private int _refreshPosted;
    /// <summary>
    /// Last value loaded into the controls. RefreshFromRowValue skips reloading while the row value
    /// still equals it. It is cleared whenever the next load must run regardless.
    /// </summary>
    private string? _lastLoadedValue;
    private Action? _onCommitted;
    private Func<int, ParameterRowVm?>? _rowResolver;
    /// <summary>
    /// The partner row of a linked pair (No.2/No.3 or No.100/No.101 under FW300). Value changes on
    /// it also trigger a refresh of this editor.
    /// </summary>
    private ParameterRowVm? _linkedObservedRow;

    /// <summary>
    /// The resolver maps a canonical number to its row and is the only way the editors reach rows
    /// other than the selected one. Without it, the ABS and interface linked builders return false
    /// and linked combo groups write nothing.
    /// </summary>
    public void SetRowResolver(Func<int, ParameterRowVm?>? rowResolver)
        => _rowResolver = rowResolver;

    /// <summary>
    /// Called after Apply has copied pending values into their rows; any exception it throws is
    /// swallowed.
    /// </summary>
    public void SetOnCommitted(Action? callback)
        => _onCommitted = callback;

    private ParameterRowVm? ResolveRow(int canonicalNo)
        => _rowResolver?.Invoke(canonicalNo);

    public ParameterUiEditorHost()
    {
        Font = new Font("Yu Gothic UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 128);
        Dock = DockStyle.Fill;
        AutoScroll = false;

        // The body panel holds exactly one editor root (see SetBodyRoot) and owns the scrolling.
        // The host itself has AutoScroll off, so only this panel scrolls.
        _pnlBody = new Panel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            Padding = Padding.Empty,
            Margin = Padding.Empty,
            Font = Font
        };

        // Apply button (bottom-right). Shown only when an editor context exists (i.e., user can actually pend changes).
        // Theme Tag: keep border always visible even during hover.
        _btnApply = new Button
        {
            Text = UiText.ParameterUiEditorHost_Button_Apply,
            AutoSize = false,
            Size = new Size(90, 28),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            FlatStyle = FlatStyle.Flat,
            Tag = "theme:border=always",
            Visible = false
        };
        // Apply is the only path that writes pending edits into rows.
        _btnApply.Click += (_, _) => CommitPendingValue();

        Controls.Add(_pnlBody);
        Controls.Add(_btnApply);
        // The body panel is docked to fill and added first, so the button must be moved to the top
        // of the z-order to stay visible over it.
        _btnApply.BringToFront();
        PositionConfirmButton();

        // Size changes of the body re-center the editor vertically; size changes of the host only
        // move the Apply button.
        _pnlBody.SizeChanged += (_, _) => PostCenteredLayout();
        SizeChanged += (_, _) => PositionConfirmButton();

        DoubleBuffered = true;
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        UpdateStyles();
        // DoubleBuffered is protected on Control, so the body panel gets it through reflection in
        // EnableDoubleBuffer to reduce flicker while editors are swapped.
        EnableDoubleBuffer(_pnlBody);

        // Hub subscriptions happen once per instance. The theme is then applied immediately rather
        // than waiting for the first ThemeChanged event.
        WirePresentationOnce();
        ApplyThemeFromHub();
    }

    public void ShowFor(ParameterRowVm? row, ParameterSkipCatalog.ScanContext scanCtx, bool canEdit)
    {
        int newCanonical = row?.CanonicalNo ?? -1;
        // Identity is the canonical number plus the scan context. A different row object with the
        // same number keeps the built controls and context and only reloads values.
        bool identityChanged = _canonicalNo != newCanonical || _scanCtx != scanCtx;

        if (!ReferenceEquals(_row, row))
        {
            // Only a change of identity discards the editor context; otherwise the same controls
            // are reused with the new row object.
            DetachRow(resetContext: identityChanged);
            _row = row;
            AttachRow();

            // Forces RefreshFromRowValue below to load from the new row object even if its value
            // string equals the old one.
            if (!identityChanged)
                _lastLoadedValue = null;
        }

        _scanCtx = scanCtx;
        _canonicalNo = newCanonical;
        // Runs after _scanCtx is stored because the linked partner is looked up through UiKind and
        // the FW300 catalog, which both read the scan context.
        RefreshLinkedObservedRowSubscription();

        // Rebuild discards pending edits and builds fresh controls. It must run before
        // ApplyCanEdit so the enable state is applied to the new controls.
        if (identityChanged)
            Rebuild();

        // 同一カテゴリ内の行切替（例：資料編集→資料ノード読出在庫）でも、
        // 編集可否の変化を UI へ即時反映する。Rebuild 自体は必要時のみ実行する。
        if (identityChanged || _canEdit != canEdit)
        {
            _canEdit = canEdit;
            ApplyCanEdit();
        }

        // Loads the row's value into the controls. It is skipped when the value already matches
        // the last load, which is the case right after a Rebuild.
        RefreshFromRowValue();
    }

    public void SetUiFont(Font font)
    {
        // A null font falls back to the system message box font; if that is also null, nothing
        // changes.
        font ??= SystemFonts.MessageBoxFont;
        if (font is null) return;
        // Skipping an equal font avoids a recursive font walk and a re-centering pass on every
        // call.
        if (IsSameFont(Font, font)) return;

        Font = font;
        _pnlBody.Font = font;
        ApplyFontRecursive(_pnlBody, font);
        PostCenteredLayout();
    }

    private static bool IsSameFont(Font? a, Font? b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        var an = a.Name ?? string.Empty;
        var bn = b.Name ?? string.Empty;

        // Fonts count as equal when their names match case-insensitively, their sizes differ by at
        // most 0.01 pt and their styles match. For example, 10 pt and 10.005 pt of the same face
        // are equal.
        return string.Equals(an, bn, StringComparison.OrdinalIgnoreCase)
            && Math.Abs(a.SizeInPoints - b.SizeInPoints) <= 0.01f
            && a.Style == b.Style;
    }

    private static void ApplyFontRecursive(Control root, Font font)
    {
        // Each child gets the font explicitly and the walk recurses into containers, so nested
        // table cells also pick up the new font.
        foreach (Control c in root.Controls)
        {
            c.Font = font;
            if (c.HasChildren)
                ApplyFontRecursive(c, font);
        }
    }

    public void RefreshLanguage()
    {
        if (IsDisposed)
            return;

        // Before a handle exists BeginInvoke cannot be used, so the request is recorded and
        // replayed by the HandleCreated handler.
        if (!IsHandleCreated)
        {
            Interlocked.Exchange(ref _pendingLanguageApply, 1);
            return;
        }

        // When called from another thread, the work is re-posted to the UI thread. A failed post,
        // e.g. during disposal, is dropped.
        if (InvokeRequired)
        {
            try { BeginInvoke(new Action(RefreshLanguage)); } catch { }
            return;
        }

        // Clears any deferred request, because this call does the full refresh now.
        Interlocked.Exchange(ref _pendingLanguageApply, 0);

        // 表示言語/なし等が変わった場合の再描画（Row/ScanContext を再評価）
        Rebuild();
        // Rebuild recreates labels from the current culture and drops pending edits. The enabled
        // state and the row value then have to be reapplied to the new controls.
        ApplyCanEdit();
        RefreshFromRowValue();
        Invalidate(true);
    }

    private bool _presentationWired;
    /// <summary>
    /// Set to 1 when a theme or language change arrives before the handle exists. HandleCreated
    /// swaps them back to 0 and performs the skipped work.
    /// </summary>
    private int _pendingThemeApply;
    private int _pendingLanguageApply;

    private void WirePresentationOnce()
    {
        // Guards against a second subscription to the hub events, which would run every theme and
        // language refresh twice.
        if (_presentationWired)
            return;

        _presentationWired = true;

        HandleCreated += ParameterUiEditorHost_HandleCreated;

        // Subscription failures are ignored so the control can still be constructed without the
        // hubs; Dispose unsubscribes the same handlers.
        try { ThemeHub.Instance.ThemeChanged += ThemeHub_ThemeChanged; } catch { }
        try { UiLanguageHub.Instance.LanguageChanged += UiLanguageHub_LanguageChanged; } catch { }
    }

    private void ParameterUiEditorHost_HandleCreated(object? sender, EventArgs e)
    {
        if (IsDisposed) return;

        // Interlocked.Exchange reads and clears each flag in one step, so a deferred theme or
        // language change is applied exactly once.
        if (Interlocked.Exchange(ref _pendingThemeApply, 0) != 0)
        {
            try { ApplyThemeFromHub(); } catch { }
        }

        if (Interlocked.Exchange(ref _pendingLanguageApply, 0) != 0)
        {
            try { RefreshLanguage(); } catch { }
        }
    }

    private void ThemeHub_ThemeChanged(object? sender, EventArgs e)
    {
        if (IsDisposed) return;

        if (!IsHandleCreated)
        {
            Interlocked.Exchange(ref _pendingThemeApply, 1);
            return;
        }

        if (InvokeRequired)
        {
            // Re-posts itself with the original arguments so the handler body below always runs on
            // the UI thread.
            try { BeginInvoke(new Action(() => ThemeHub_ThemeChanged(sender, e))); } catch { }
            return;
        }
        Interlocked.Exchange(ref _pendingThemeApply, 0);
        ApplyThemeFromHub();
        Invalidate(true);
    }

    private void UiLanguageHub_LanguageChanged(object? sender, EventArgs e)
    {
        if (IsDisposed) return;

        if (!IsHandleCreated)
        {
            Interlocked.Exchange(ref _pendingLanguageApply, 1);
            return;
        }

        if (InvokeRequired)
        {
            try { BeginInvoke(new Action(() => UiLanguageHub_LanguageChanged(sender, e))); } catch { }
            return;
        }
        Interlocked.Exchange(ref _pendingLanguageApply, 0);
        // The flag is already cleared, so RefreshLanguage does the rebuild directly instead of
        // deferring again.
        RefreshLanguage();
    }

    private void AttachRow()
    {
        // Only Value changes of the attached row matter. The same handler is also hooked to the
        // linked partner row.
        if (_row is not null)
            _row.PropertyChanged += Row_PropertyChanged;
    }

    private void DetachRow(bool resetContext)
    {
        if (_row is not null)
            _row.PropertyChanged -= Row_PropertyChanged;

        // The partner subscription belongs to the old row, so it is always dropped; ShowFor
        // re-creates it for the new row.
        DetachLinkedObservedRow();

        // With resetContext false, the old controls stay in place and only the row reference
        // changes. ShowFor uses this when identity is unchanged.
        if (resetContext)
        {
            _ctx = null;
            _lastLoadedValue = null;
        }
    }

    private void RefreshLinkedObservedRowSubscription()
    {
        // Dropping the previous subscription first keeps the handler attached at most once per
        // partner, even when ShowFor runs repeatedly for the same row.
        DetachLinkedObservedRow();
        if (_row is null)
            return;
        if (!TryGetLinkedObservedCanonical(_row.CanonicalNo, out int otherCanonical))
            return;
        ParameterRowVm? other = ResolveRow(otherCanonical);
        // No subscription is made when the resolver does not know the partner row, or when the
        // partner is the selected row itself, which would double the notifications.
        if (other is null || ReferenceEquals(other, _row))
            return;

        _linkedObservedRow = other;
        _linkedObservedRow.PropertyChanged += Row_PropertyChanged;
    }

    private void DetachLinkedObservedRow()
    {
        if (_linkedObservedRow is null)
            return;
        _linkedObservedRow.PropertyChanged -= Row_PropertyChanged;
        _linkedObservedRow = null;
    }

    // Only Row.Value changes trigger UI update - no name/unit/note updates.
    private void Row_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // _updating is true while this host loads controls or commits pending values, so
        // notifications caused by its own writes do not trigger another reload.
        if (_updating)
            return;
        // Row.Value が変更された場合のみ UI を更新
        if (e.PropertyName == nameof(ParameterRowVm.Value))
        {
            // A partner row change does not alter the selected row's value, so the next refresh
            // must reload regardless of the last loaded value.
            if (_linkedObservedRow is not null && ReferenceEquals(sender, _linkedObservedRow))
                _lastLoadedValue = null;
            PostRefreshFromRowValue();
        }
    }

    private void Rebuild()
    {
        _updating = true;
        // Pending edits belong to the old controls, so a rebuild always discards them and the
        // Apply button ends up disabled.
        _hasPending = false;
        _pendingRows.Clear();
        try
        {
            // Reset before building so that no context from the previous editor survives a builder
            // that returns false.
            _ctx = null;
            _lastLoadedValue = null;

            if (_row is null)
            {
                SetBodyRoot(CreateMessageRoot_UiText(nameof(UiText.ParameterUiEditorHost_Msg_NoRowSelected)));
                return;
            }

            int no = _row.CanonicalNo;

            if (TryBuildEditor(no, out var root, out var ctx))
            {
                _ctx = ctx;

                var v = _row.Value ?? "";
                // Loading runs while _updating is set, so selection changes made by Load do not
                // create pending edits.
                try
                {
                    ctx.Load(v);
                    _lastLoadedValue = v;
                }
                catch
                {
                    // A failed initial load leaves _lastLoadedValue null, so the next
                    // RefreshFromRowValue retries even for the same value string.
                    _lastLoadedValue = null;
                }

                SetBodyRoot(root);
                return;
            }

            // Rows without a matching builder show a message instead. The context stays null, so
            // Apply stays hidden.
            SetBodyRoot(CreateMessageRoot_UiText(nameof(UiText.ParameterUiEditorHost_Msg_NoDetailSetting)));
        }
        finally
        {
            _updating = false;
            // Runs in finally on every exit path. The button caption follows the current language,
            // and its visibility follows whether a context was built.
            _btnApply.Text = UiText.ParameterUiEditorHost_Button_Apply;
            UpdateConfirmVisibility();
        }
    }

    private bool TryBuildEditor(int canonicalNo, out Control root, out IEditorContext ctx)
    {
        // The FW300 chain runs whenever UiKind is not Fw000, i.e. for main firmware 300 and above.
        if (!IsFw000)
            return TryBuildEditor_Fw300(canonicalNo, out root, out ctx);

        return TryBuildEditor_Fw000(canonicalNo, out root, out ctx);
    }

    // =========================================================================
    // FW000 定義（Catalog）→ UI ビルダー
    // =========================================================================
    private bool TryBuildEditor_Fw000(int canonicalNo, out Control root, out IEditorContext ctx)
    {
        // The out parameters get placeholders first because every branch below must assign them,
        // including the final false return.
        root = CreateBodyRoot();
        ctx = EmptyContext.Instance;

        // The DIN input-mode rows 113-116 are edited together. Whichever of them is selected, the
        // same four-combo group is built, ahead of the catalog lookups.
        if (canonicalNo >= 113 && canonicalNo <= 116)
        {
            return BuildLinkedComboGroup_Common(
                [113, 114, 115, 116],
                out root, out ctx);
        }

        // 特例編集（FW000）
        if (canonicalNo == 58)
            return BuildMiscSettings58_Fw000(out root, out ctx);
        if (canonicalNo == 61)
            return BuildOriginMode61_Fw000(out root, out ctx);

        // _scanCtx is passed by ref, so the catalog receives the host's own scan context field.
        // The first matching lookup wins, so the order of these checks decides which editor a
        // number gets.
        if (ParameterEditorDefinitionCatalog_FW000.TryGetMotorModelEditor(canonicalNo, ref _scanCtx, out var m30))
            return BuildMotorModelEditor(m30, out root, out ctx);

        // 値域情報を持たない単値テキスト（FW000）
        // - #34/#35: 初期値のみで値域が明示されていないため、単値入力UIのみ提供する
        // - #66-69: 単値のビット編集（入力値が 2^n のとき bit を表示し、変更時もビット表示を更新）
        if (canonicalNo is 34 or 35 or (>= 66 and <= 69))
            return BuildSingleValueTextEditor_Fw000(canonicalNo, out root, out ctx);

        // HL ペア（FW000）。#150-#161 のモーター定数ペアは FW220 以降のみ集約編集を提供する。
        if (ParameterEditorDefinitionCatalog_FW000.TryGetPairEditor(canonicalNo, ref _scanCtx, out var p0))
        {
            // Motor-constant pairs 150-161 use a pair editor only from firmware 220 on. On older
            // firmware they fall through to the remaining catalog lookups, so a number such as 150
            // on FW210 may still match a bit-field, check, combo or radio editor, or get none.
            bool motorPairAggregate = canonicalNo is >= 150 and <= 161;
            if (!motorPairAggregate || _scanCtx.Firmware.Main >= 220)
                return BuildPairEditor_Fw000(canonicalNo, p0, out root, out ctx);
        }

        // ビット列複合（ParameterEditorDefinitionCatalog_FW000）
        if (ParameterEditorDefinitionCatalog_FW000.TryGetBitFieldComposite(canonicalNo, ref _scanCtx, out var b0))
            return BuildBitFieldComposite_Common(canonicalNo, b0, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_FW000.TryGetCheckGroup(canonicalNo, ref _scanCtx, out var c0))
            return BuildCheckGroup_Common(c0, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_FW000.TryGetComboGroup(canonicalNo, ref _scanCtx, out var c1))
            return BuildComboGroup_Common(c1, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_FW000.TryGetRadioGroup(canonicalNo, ref _scanCtx, out var r0))
            return BuildRadioGroup_Common(r0, out root, out ctx);

        return false;
    }

    // =========================================================================
    // FW300 定義（Catalog）→ UI ビルダー
    // =========================================================================
    private bool TryBuildEditor_Fw300(int canonicalNo, out Control root, out IEditorContext ctx)
    {
        root = CreateBodyRoot();
        ctx = EmptyContext.Instance;

        // --- Linked editors (must be resolved before generic AbsMotor/Driver logic) ---

        // No.2/No.3：ABS フォーマットと周波数の連動コンボ
        if (IsMc300AbsLinkedCanonical(canonicalNo))
            return BuildMc300AbsLinkedEditor_Fw300(out root, out ctx);

        // No.100/No.101：運転I/F と運転モードの連動
        if (IsDriverInterfaceLinkedCanonical(canonicalNo))
            return BuildDriverInterfaceLinkedEditor_Fw300(out root, out ctx);

        // No.304-307：相互排他（原点ステータス判定1-4）
        if (canonicalNo is >= 304 and <= 307)
            return BuildLinkedComboGroup_Common([304, 305, 306, 307], out root, out ctx);

        // No.309-312：相互排他（機械原点出力信号選択1-4）
        if (canonicalNo is >= 309 and <= 312)
            return BuildLinkedComboGroup_Common([309, 310, 311, 312], out root, out ctx);

        // After the linked and mutually exclusive groups, the FW300 catalogs are tried in this
        // fixed order; the first match decides the editor kind.
        if (ParameterEditorDefinitionCatalog_Fw300.TryGetMotorModelEditor(canonicalNo, ref _scanCtx, out var m))
            return BuildMotorModelEditor(m, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetAdditiveComposite(canonicalNo, ref _scanCtx, out var a))
            return BuildAdditiveComposite_Common(canonicalNo, a, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetBitFieldComposite(canonicalNo, ref _scanCtx, out var b))
            return BuildBitFieldComposite_Common(canonicalNo, b, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetInterfaceEditor(canonicalNo, ref _scanCtx, out var i))
            return BuildInterfaceEditor_Fw300(i, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetPowerOfTwoEditor(canonicalNo, ref _scanCtx, out var p))
            return BuildPowerOfTwoEditor_Fw300(p, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetDiscreteNumericEditor(canonicalNo, ref _scanCtx, out var d))
            return BuildDiscreteNumericEditor_Fw300(d, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetCheckGroup(canonicalNo, ref _scanCtx, out var cg))
            return BuildCheckGroup_Common(cg, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetComboGroup(canonicalNo, ref _scanCtx, out var cmg))
            return BuildComboGroup_Common(cmg, out root, out ctx);

        if (ParameterEditorDefinitionCatalog_Fw300.TryGetRadioGroup(canonicalNo, ref _scanCtx, out var rg))
            return BuildRadioGroup_Common(rg, out root, out ctx);

        return false;
    }

    private void ApplyCanEdit()
    {
        if (_pnlBody.IsDisposed)
            return;

        // Only input controls are toggled; labels and containers keep their state.
        ApplyCanEditRecursive(_pnlBody, _canEdit);

        // Runs after the blanket enable so that a context with its own rules can reapply them. The
        // driver interface pair keeps its source combo disabled and may lock the method combo.
        // Other contexts use the empty default Sync.
        _ctx?.Sync();
        _pnlBody.Invalidate(true);
    }

    private static void ApplyCanEditRecursive(Control root, bool canEdit)
    {
        foreach (Control c in (root.Controls))
        {
            if (c is ComboBox or NumericUpDown or TextBoxBase or CheckBox or RadioButton)
                c.Enabled = canEdit;

            if (c.HasChildren)
                ApplyCanEditRecursive(c, canEdit);
        }
    }

    private void RefreshFromRowValue()
    {
        if (_row is null)
            return;

        if (_ctx is null)
            return;

        if (IsDisposed)
            return;

        if (!IsHandleCreated)
            return;

        // Calls from a non-UI thread are rerouted through PostRefreshFromRowValue, which merges
        // them into one posted refresh.
        if (InvokeRequired)
        {
            PostRefreshFromRowValue();
            return;
        }

        var v = _row.Value ?? "";

        // 値が変化していない場合は、毎回の再読込でちらつくだけなのでスキップ
        if (string.Equals(_lastLoadedValue, v, StringComparison.Ordinal))
            return;

        // The value is recorded before loading, so a Load that throws is not retried for the same
        // string. _updating keeps the control events raised by Load from becoming pending edits.
        _lastLoadedValue = v;

        _updating = true;
        try
        {
            _ctx.Load(v);
        }
        finally
        {
            _updating = false;
        }

        _pnlBody.Invalidate(true);
    }

    private void PostRefreshFromRowValue()
    {
        if (IsDisposed)
            return;

        if (!IsHandleCreated)
            return;

        // Only one refresh is queued at a time. The first caller sets the flag to 1, and later
        // callers return until the posted action clears it.
        if (Interlocked.Exchange(ref _refreshPosted, 1) != 0)
            return;

        try
        {
            BeginInvoke(new Action(() =>
            {
                // Cleared before refreshing so that a value change arriving during the refresh can
                // queue a new one.
                Interlocked.Exchange(ref _refreshPosted, 0);

                if (IsDisposed)
                    return;

                RefreshFromRowValue();
            }));
        }
        catch
        {
            // If posting fails, e.g. because the handle is being destroyed, the flag is reset so
            // later changes can still queue a refresh.
            Interlocked.Exchange(ref _refreshPosted, 0);
        }
    }

    private void SetRowValue(string v)
    {
        if (_row is null)
            return;

        // Single-row editors always target the selected row.
        SetRowValues(new[] { (_row, v) });
    }

    private void SetRowValues(IEnumerable<(ParameterRowVm row, string value)> items)
    {
        // 編集不可ならUI側での値変更を拒否する
        if (!_canEdit)
        {
            // When editing is disabled, nothing becomes pending; the call goes to
            // RefreshFromRowValue instead.
            RefreshFromRowValue();
            return;
        }

        // Each call replaces the whole pending set rather than adding to it, so only the latest
        // batch is applied. Linked editors pass every row they change in a single call, e.g.
        // format and frequency together.
        _pendingRows.Clear();
        foreach (var item in items)
        {
            var row = item.row;
            var value = item.value;
            if (row is null)
                continue;

            // 前後の空白のみ除去する（TrimStart('0') 等はしない）
            _pendingRows[row] = (value ?? "").Trim();
        }

        // Null rows are skipped and a duplicate row keeps its last value. An empty batch leaves
        // nothing pending and disables Apply.
        _hasPending = _pendingRows.Count > 0;
        UpdateConfirmVisibility();
    }

    private void CommitPendingValue()
    {
        if (!_hasPending || _pendingRows.Count == 0)
            return;

        // Each row's PropertyChanged fires during these writes. _updating makes
        // Row_PropertyChanged ignore them, so the controls are not reloaded with values they
        // already show.
        _updating = true;
        try
        {
            foreach (var kv in _pendingRows)
                kv.Key.Value = kv.Value;
        }
        finally
        {
            _updating = false;
        }

        // Records the committed value as loaded, so a later notification carrying the same value
        // does not reload the controls.
        if (_row is not null)
            _lastLoadedValue = _row.Value ?? "";
        _pendingRows.Clear();
        _hasPending = false;
        UpdateConfirmVisibility();
        // The callback runs after the pending state is cleared, and any exception from it is
        // swallowed.
        try { _onCommitted?.Invoke(); } catch { }
    }

    private void UpdateConfirmVisibility()
    {
        // Apply is visible whenever a real editor context exists and enabled only while something
        // is pending. The shared EmptyContext counts as no editor.
        bool show = _ctx is not null && !ReferenceEquals(_ctx, EmptyContext.Instance);
        if (_btnApply.Visible != show)
            _btnApply.Visible = show;
        _btnApply.Enabled = _hasPending;

        // 位置調整（ClientSize が変わるタイミングでも追従）
        if (show)
            PositionConfirmButton();
    }

    private void PositionConfirmButton()
    {
        // The button keeps clear of a vertical scroll bar even when none is shown. With a 17 px
        // bar the margin is max(4, 5) = 5, so in a 300x200 client area the button lands at x = 300
        // - 90 - 17 - 5 = 188, y = 200 - 28 - 5 = 167.
        int scrollW = SystemInformation.VerticalScrollBarWidth;
        int marginRight = Math.Max(4, scrollW / 3);
        _btnApply.Location = new Point(
            ClientSize.Width - _btnApply.Width - scrollW - marginRight,
            ClientSize.Height - _btnApply.Height - marginRight);
    }

    // =========================================================================
    // FW000 定義（ParameterEditorDefinitionCatalog_FW000）→ UI ビルダー
    // =========================================================================

    /// <summary>No.58（その他設定）：有効な bit のみ表示し、無効 bit は読み取って保持して再表示する。</summary>
    private bool BuildMiscSettings58_Fw000(out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        var labelKeys = new[]
        {
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_MotorTempSensor),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_CurrentCommandMode),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_CurrentCommandDirection),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_TempSensorType),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_ReadTempByAd),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_PowerTempSensorType),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_SpeedTorqueControlSwitch),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_ElectronicThermalOnOff),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_InPositionErrorAlm),
            nameof(ParameterInfo_Fw000.ParamEditor_MiscSettings58_Opt_OscillationErrorAlm)
        };

        // Which bits of No.58 are shown depends on developer mode and on whether the main firmware
        // is at least 211. The shown order is also the grid order, filled left to right, then top
        // to bottom.
        int fw = _scanCtx.Firmware.Main;
        bool isDev = _scanCtx.IsDeveloperMode;

        // 表示順：開発者モードでは現行並び、一般者モードは指定の並び
        var shownBits = isDev
            ? (fw >= 211
                ? new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }
                : new[] { 0, 1, 2, 3, 4, 5, 6, 7 })
            : (fw >= 211
                ? new[] { 8, 1, 2, 9, 6, 7 }
                : new[] { 1, 2, 6, 7 });

        var checks = new List<(int bit, CheckBox chk)>(shownBits.Length);

        // Bits outside editableMask belong to hidden options and are carried over unchanged on
        // every write. For the non-developer FW211 list {8,1,2,9,6,7}, the mask is
        // 2+4+64+128+256+512 = 966.
        int editableMask = 0;
        for (int i = 0; i < shownBits.Length; i++)
            editableMask |= 1 << shownBits[i];

        // 2列グリッド
        int rows = (shownBits.Length + 1) / 2;
        // Two check boxes per row, rounded up: 10 bits need 5 rows and 4 bits need 2.
        var gridTl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = rows,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        gridTl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        gridTl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        for (int r = 0; r < rows; r++)
            gridTl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        for (int k = 0; k < shownBits.Length; k++)
        {
            int bit = shownBits[k];

            // labelKeys is indexed by bit number, so its order must stay aligned with bits 0-9.
            var cb = new CheckBox
            {
                AutoSize = true,
                Text = ResolveParamInfoKeyOrLiteral(labelKeys[bit]),
                Margin = new Padding(0, 0, 12, 8)
            };

            EventHandler handler = (_, _) =>
            {
                if (_updating) return;
                if (_row is null) return;

                // The value is composed from the committed row value and every shown check box,
                // not only the one that changed. An unparsable row value counts as 0.
                _ = TryParseInt(_row.Value, out var org);

                int composed = 0;
                for (int i = 0; i < checks.Count; i++)
                {
                    if (checks[i].chk.Checked)
                        composed |= (1 << checks[i].bit);
                }

                // Example with mask 966: row value 1 (hidden bit 0 set) and the user checks bit 8.
                // Composed is 256, and preserved is (1 & ~966) | 256 = 257.
                int preserved = (org & ~editableMask) | (composed & editableMask);
                SetRowValue(preserved.ToString(CultureInfo.InvariantCulture));
            };

            cb.CheckedChanged += handler;
            checks.Add((bit, cb));

            gridTl.Controls.Add(cb, k % 2, k / 2);
        }

        dev.Controls.Add(gridTl);
        // The context receives the same (bit, box) pairs, so loading and writing use one bit
        // assignment.
        ctx = new MiscSettings58Context(checks.ToArray());
        return true;
    }

    private sealed class MiscSettings58Context : IEditorContext
    {
        private readonly (int bit, CheckBox chk)[] _checks;

        public MiscSettings58Context((int bit, CheckBox chk)[] checks)
        {
            _checks = checks;
        }

        public void Load(string value)
        {
            // An unparsable value reads as 0 and clears every box; loading never touches hidden
            // bits.
            TryParseInt(value, out int org);

            for (int i = 0; i < _checks.Length; i++)
                _checks[i].chk.Checked = ((org & (1 << _checks[i].bit)) != 0);
        }
    }


    /// <summary>No.61（Origin mode）：下位3bit を CW/CCW ラジオで選択し、bit8 を監視チェックで編集する。</summary>
    private bool BuildOriginMode61_Fw000(out Control root, out IEditorContext ctx)
    {
        // 開発者モードか FW212 以降では Opt_6 の行と監視チェックを追加する
        bool extended = _scanCtx.IsDeveloperMode || _scanCtx.Firmware.Main >= 212;

        // Each row holds the CW and CCW codes for the low three bits, e.g. Opt_2 writes 2 for CW
        // and 3 for CCW. The fourth row, with 6/7, appears only in the extended layout.
        var pairs = extended
            ? new[] {
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_0), 0, 1),
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_2), 2, 3),
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_4), 4, 5),
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_6), 6, 7),
            }
            : new[] {
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_0), 0, 1),
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_2), 2, 3),
                (nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Opt_4), 4, 5),
            };

        // TLP にオプション行を格納する
        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 3,
            RowCount = pairs.Length,
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            Dock = DockStyle.Top
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, Mc300AbsLabelPercent));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));

        for (int i = 0; i < pairs.Length; i++)
            tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        // All radios share one table, and Windows Forms makes radio buttons in the same container
        // mutually exclusive. So exactly one mode across all rows can be checked.
        var allRadios = new List<RadioButton>(pairs.Length * 2);

        // 監視対象のチェックボックス（下部に配置）
        var chkMonitor = new CheckBox
        {
            AutoSize = true,
            Text = ResolveParamInfoKeyOrLiteral(nameof(ParameterInfo_Fw000.ParamEditor_OriginMode61_Group_MachineHomeDetectionPulseDeltaMonitor)),
            Margin = new Padding(0, LabelGapDefault, 0, 0)
        };

        // Writes the chosen three-bit mode and the monitor flag into bits 0-2 and bit 8 (0x107 =
        // 0x100 | 0x7), keeping every other bit of the committed value.
        void ApplyMode(int mode)
        {
            if (_updating) return;
            if (_row is null) return;

            _ = TryParseInt(_row.Value, out int org);

            // Example: committed 0x125 = 293, CCW of Opt_2 chosen (mode 3) and monitor unchecked.
            // (0x125 & ~0x107) = 0x20, then | 3 gives 0x23 = 35.
            int composed = (org & ~0x107) | (mode & 7) | (chkMonitor.Checked ? 256 : 0);
            SetRowValue(composed.ToString(CultureInfo.InvariantCulture));
        }

        // 行ごとのオプション作成
        for (int i = 0; i < pairs.Length; i++)
        {
            var (key, cwMask, ccwMask) = pairs[i];

            var lbl = new Label
            {
                AutoSize = true,
                Text = ResolveParamInfoKeyOrLiteral(key),
                Margin = new Padding(0, 6, 8, 6),
                Dock = DockStyle.Fill
            };

            var rbCw = new RadioButton
            {
                AutoSize = true,
                Text = "CW",
                Tag = cwMask,
                Margin = new Padding(0, 6, 8, 6),
                Anchor = AnchorStyles.Right
            };

            var rbCcw = new RadioButton
            {
                AutoSize = true,
                Text = "CCW",
                Tag = ccwMask,
                Margin = new Padding(0, 6, 0, 6),
                Anchor = AnchorStyles.Right
            };

            rbCw.CheckedChanged += (_, _) =>
            {
                // Only the radio that became checked writes; the radio that was unchecked is
                // ignored, so one selection produces one write.
                if (rbCw.Checked)
                    ApplyMode((int)rbCw.Tag);
            };
            rbCcw.CheckedChanged += (_, _) =>
            {
                if (rbCcw.Checked)
                    ApplyMode((int)rbCcw.Tag);
            };

            allRadios.Add(rbCw);
            allRadios.Add(rbCcw);

            tl.Controls.Add(lbl, 0, i);
            tl.Controls.Add(rbCw, 1, i);
            tl.Controls.Add(rbCcw, 2, i);
        }

        // Toggling the monitor rewrites bit 8 while keeping the mode bits already in the committed
        // value.
        chkMonitor.CheckedChanged += (_, _) =>
        {
            if (_updating) return;
            if (_row is null) return;
            _ = TryParseInt(_row.Value, out int org);
            ApplyMode(org & 7);
        };

        // --- レイアウト：表（行） + 下部に監視チェック ---
        var container = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 1,
            RowCount = extended ? 2 : 1,
            Padding = new Padding(8),
            Margin = Padding.Empty,
            Dock = DockStyle.Top
        };
        container.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

        container.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        container.Controls.Add(tl, 0, 0);

        // Outside the extended layout the monitor box is not shown, but Load still sets it from
        // bit 8 and ApplyMode reads it, so that bit is written back as loaded.
        if (extended)
        {
            container.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            container.Controls.Add(chkMonitor, 0, 1);
        }

        root = container;

        ctx = new OriginMode61Context(allRadios, chkMonitor);
        return true;
    }

    private sealed class OriginMode61Context : IEditorContext
    {
        private readonly List<RadioButton> _radios;
        private readonly CheckBox _monitor;

        public OriginMode61Context(List<RadioButton> radios, CheckBox monitor)
        {
            _radios = radios;
            _monitor = monitor;
        }

        public void Load(string value)
        {
            TryParseInt(value, out int org);
            _monitor.Checked = (org & 0x100) != 0;

            // Only the low three bits select a radio. A value whose mode has no radio, e.g. 6
            // without the extended row, leaves all radios unchecked.
            int bits = org & 7;

            foreach (var rb in _radios)
            {
                bool on = rb.Tag is int mask && mask == bits;
                rb.Checked = on;
            }
        }
    }

    /// <summary>単値テキスト（FW000）：整数として解釈できる入力のみ反映し、2^n の場合は bit を併記する。</summary>
    private bool BuildSingleValueTextEditor_Fw000(int canonicalNo, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        bool showBit = canonicalNo is >= 66 and <= 69;

        if (!showBit)
        {
            var title = new Label
            {
                AutoSize = true,
                Text = $"#{canonicalNo}",
                Margin = new Padding(0, 0, 0, 8)
            };
            dev.Controls.Add(title);
        }

        var tb = new TextBox
        {
            Width = 240,
            Margin = Padding.Empty
        };
        dev.Controls.Add(tb);

        Label? lblBit = null;
        if (showBit)
        {
            lblBit = new Label
            {
                AutoSize = true,
                Text = "",
                Margin = new Padding(0, 6, 0, 0)
            };
            dev.Controls.Add(lblBit);
        }

        void UpdateBitLabel()
        {
            if (lblBit is null) return;

            if (!TryParseInt(tb.Text, out int v))
            {
                lblBit.Text = "";
                return;
            }

            // The label shows the bit number only when the codec reports the value as a power of
            // two. Other integers and unparsable text clear it.
            lblBit.Text = ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.TryPow2BitFromValue(v, out int bit)
                ? "= " + bit.ToString(CultureInfo.InvariantCulture) + " bit"
                : "";
        }

        // The bit label is refreshed before the _updating check, so it also follows text set by
        // Load.
        tb.TextChanged += (_, _) =>
        {
            if (showBit)
                UpdateBitLabel();

            if (_updating) return;

            var s = (tb.Text ?? "").Trim();
            // Only text that parses as an integer becomes pending: ' 64 ' pends as '64', while
            // '6a' or an empty box is ignored. The trimmed text is stored as typed, so '007' stays
            // '007'.
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                return;

            SetRowValue(s);
        };

        ctx = new SingleValueTextContext(tb);
        return true;
    }

    /// <summary>#150-#161（FW220 以降）：モーター定数ペアを 6 行のテキストで集約編集する。</summary>
    private bool BuildMotorPairs150To161_Fw000(out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        // Each pair is addressed through its low number only (150, 152, ..., 160); the title
        // resource names the pair.
        var pairs = new (int lo, string title)[]
        {
            (150, ParameterInfo_Fw000.ParamEditor_Pair_Title_MotorResistance_150_151),
            (152, ParameterInfo_Fw000.ParamEditor_Pair_Title_MotorLD_152_153),
            (154, ParameterInfo_Fw000.ParamEditor_Pair_Title_MotorLQ_154_155),
            (156, ParameterInfo_Fw000.ParamEditor_Pair_Title_Flux_156_157),
            (158, ParameterInfo_Fw000.ParamEditor_Pair_Title_Inertia_158_159),
            (160, ParameterInfo_Fw000.ParamEditor_Pair_Title_TorqueConstant_160_161)
        };

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = pairs.Length,
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            Dock = DockStyle.Top
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        for (int r = 0; r < pairs.Length; r++)
            tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var textboxes = new TextBox[pairs.Length];
        var loRows = new ParameterRowVm?[pairs.Length];

        for (int i = 0; i < pairs.Length; i++)
        {
            var (loNo, title) = pairs[i];

            var l = new Label
            {
                AutoSize = true,
                Text = title,
                Margin = new Padding(0, 8, 12, 6),
                TextAlign = ContentAlignment.MiddleLeft
            };

            var tb = new TextBox
            {
                Width = ComboW,
                Margin = new Padding(0, 4, 0, 4)
            };
            textboxes[i] = tb;

            var loRow = ResolveRow(loNo);
            loRows[i] = loRow;
            // Filled during the build. Builders only run inside Rebuild, which holds _updating, so
            // this assignment does not create a pending edit.
            if (loRow is not null)
                tb.Text = (loRow.Value ?? "").Trim();

            int capLo = loNo;
            int idx = i;
            tb.TextChanged += (_, _) =>
            {
                if (_updating) return;

                // Text that does not parse as an invariant-culture float is ignored until it does.
                if (!float.TryParse((tb.Text ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                    return;

                // Falls back to resolving the row again in case it was unknown when the editor was
                // built.
                var target = loRows[idx] ?? ResolveRow(capLo);
                if (target is null)
                    return;

                // The "R" round-trip format keeps the parsed float's exact value in the stored
                // string, e.g. 0.1f stays '0.1'. Each box pends only its own low row, which
                // replaces anything pending from another box.
                SetRowValues(new[] { (target, f.ToString("R", CultureInfo.InvariantCulture)) });
            };

            tl.Controls.Add(l, 0, i);
            tl.Controls.Add(tb, 1, i);
        }

        dev.Controls.Add(tl);

        ctx = new MotorPairs150To161Context(textboxes, loRows);
        return true;
    }

    /// <summary>HL ペア（FW000）：1 つの入力値から Hi/Lo の値を算出して表示する。</summary>
    private bool BuildPairEditor_Fw000(int canonicalNo, ParameterEditorDefinitionCatalog_FW000.PairEditor def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        bool motorPairAggregate = canonicalNo is >= 150 and <= 161;
        // From firmware 220 on, the motor-constant rows 150-161 get the six-row aggregate editor
        // instead of a single-pair view.
        if (_scanCtx.Firmware.Main >= 220 && motorPairAggregate)
            return BuildMotorPairs150To161_Fw000(out root, out ctx);

        var title = new Label
        {
            AutoSize = true,
            Text = ResolveParamInfoKeyOrLiteral(def.Title),
            Margin = new Padding(0, 0, 0, 8)
        };

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = 3,
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            Dock = DockStyle.Top
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 28f));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 72f));
        for (int r = 0; r < 3; r++)
            tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var lblValue = new Label { AutoSize = true, Text = "Value", Margin = new Padding(0, 6, LabelGapDefault, 6) };
        var tb = new TextBox { Dock = DockStyle.Fill, Margin = Padding.Empty };

        var lblHi = new Label { AutoSize = true, Text = $"#{def.HiParamNo}", Margin = new Padding(0, 6, LabelGapDefault, 6) };
        var valHi = new Label { AutoSize = true, Text = "", Margin = new Padding(0, 6, 0, 6), Dock = DockStyle.Fill };

        var lblLo = new Label { AutoSize = true, Text = $"#{def.LoParamNo}", Margin = new Padding(0, 6, LabelGapDefault, 6) };
        var valLo = new Label { AutoSize = true, Text = "", Margin = new Padding(0, 6, 0, 6), Dock = DockStyle.Fill };

        // Ignored during loads. Otherwise, commit is always true from the text box, so a valid
        // value both updates the Hi/Lo labels and becomes pending.
        void ApplyPair(bool commit)
        {
            if (_updating) return;

            var s = (tb.Text ?? "").Trim();

            // Single pairs parse a float and store it in round-trip form. Every other kind parses
            // an integer. Text that fails to parse leaves the labels as they were.
            if (def.Kind == ParameterEditorDefinitionCatalog_FW000.PairKind.Single_UShortPair)
            {
                if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                    return;

                ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitSingleToParamUShortPair(f, out int fHi, out int fLo);
                valHi.Text = fHi.ToString(CultureInfo.InvariantCulture);
                valLo.Text = fLo.ToString(CultureInfo.InvariantCulture);

                if (commit)
                    SetRowValue(f.ToString("R", CultureInfo.InvariantCulture));
                return;
            }

            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                return;

            int hi, lo;
            switch (def.Kind)
            {
                case ParameterEditorDefinitionCatalog_FW000.PairKind.Decimal10000:
                    // Decimal10000 values are clamped to 0..99999999 before splitting, and the
                    // clamped value is what becomes pending; typing -5 pends '0'.
                    if (v < 0) v = 0;
                    if (v > 99999999) v = 99999999;
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitDecimal10000(v, out hi, out lo);
                    break;

                case ParameterEditorDefinitionCatalog_FW000.PairKind.Int32Bits_Int16Pair:
                {
                    // The firmware value is copied into a local so it can be passed by ref to the
                    // codec without handing over _scanCtx itself.
                    var fw = _scanCtx.Firmware;
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitInt32BitsToParamInt16Pair(v, ref fw, out hi, out lo);
                    break;
                }

                case ParameterEditorDefinitionCatalog_FW000.PairKind.Int32_UShortPair:
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.SplitInt32ToParamUShortPair(v, out hi, out lo);
                    break;

                default:
                    return;
            }

            valHi.Text = hi.ToString(CultureInfo.InvariantCulture);
            valLo.Text = lo.ToString(CultureInfo.InvariantCulture);

            if (commit)
                SetRowValue(v.ToString(CultureInfo.InvariantCulture));
        }

        tb.TextChanged += (_, _) => ApplyPair(true);

        tl.Controls.Add(lblValue, 0, 0);
        tl.Controls.Add(tb, 1, 0);
        tl.Controls.Add(lblHi, 0, 1);
        tl.Controls.Add(valHi, 1, 1);
        tl.Controls.Add(lblLo, 0, 2);
        tl.Controls.Add(valLo, 1, 2);

        dev.Controls.Add(title);
        dev.Controls.Add(tl);

        // The context receives the firmware captured now. A later scan-context change reaches it
        // only through the rebuild that such a change triggers.
        ctx = new PairEditorContext_Fw000(def, tb, valHi, valLo, _scanCtx.Firmware);
        return true;
    }

    /// <summary>ラジオ選択（RadioGroup）。保存時は選択肢の Value をそのまま書く。</summary>
    private bool BuildRadioGroup_Common(ParameterEditorDefinitionCatalog_Fw300.RadioGroup def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        // All radios go into one wrapping flow panel, which also makes them a single mutually
        // exclusive group.
        var fp = new FlowLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            AutoScroll = false,
            WrapContents = true,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };

        var radios = new List<RadioButton>(def.Options.Count);

        foreach (var opt in def.Options)
        {
            // Each radio carries its option's value string in Tag; the label goes through the
            // key-or-literal resolver.
            var rb = new RadioButton
            {
                AutoSize = true,
                Text = ResolveParamInfoKeyOrLiteral(opt.Label),
                Tag = opt.Value
            };

            // Only the newly checked radio writes, and it writes the option value string unchanged
            // apart from the trim in SetRowValues.
            rb.CheckedChanged += (_, _) =>
            {
                if (_updating) return;
                if (rb.Checked)
                    SetRowValue((string?)rb.Tag ?? "");
            };

            radios.Add(rb);
            fp.Controls.Add(rb);
        }

        dev.Controls.Add(fp);

        ctx = new RadioContext(radios);
        return true;
    }

    private sealed class SingleValueTextContext : IEditorContext
    {
        private readonly TextBox _tb;
        public SingleValueTextContext(TextBox tb) => _tb = tb;

        /// <summary>
        /// Setting Text raises TextChanged; loads run under _updating, so only the bit label
        /// reacts.
        /// </summary>
        public void Load(string value) => _tb.Text = value?.Trim() ?? "";
    }

    private sealed class MotorPairs150To161Context : IEditorContext
    {
        private readonly TextBox[] _textboxes;
        private readonly ParameterRowVm?[] _loRows;

        public MotorPairs150To161Context(TextBox[] textboxes, ParameterRowVm?[] loRows)
        {
            _textboxes = textboxes;
            _loRows = loRows;
        }

        /// <summary>
        /// The passed value is ignored: each box is filled from its own low row. Rows that were
        /// never resolved keep their box's current text.
        /// </summary>
        public void Load(string value)
        {
            for (int i = 0; i < _textboxes.Length; i++)
            {
                var lo = _loRows[i];
                if (lo is null)
                    continue;
                _textboxes[i].Text = (lo.Value ?? "").Trim();
            }
        }
    }

    private sealed partial class PairEditorContext_Fw000 : IEditorContext
    {
        private readonly ParameterEditorDefinitionCatalog_FW000.PairEditor _def;
        private readonly TextBox _tb;
        private readonly Label _hi;
        private readonly Label _lo;
        private readonly FirmwareVersion _fw;

        public PairEditorContext_Fw000(ParameterEditorDefinitionCatalog_FW000.PairEditor def, TextBox tb, Label hi, Label lo, FirmwareVersion fw)
        {
            _def = def;
            _tb = tb;
            _hi = hi;
            _lo = lo;
            _fw = fw;
        }
    }

    private sealed class RadioContext : IEditorContext
    {
        private readonly List<RadioButton> _buttons;
        public RadioContext(List<RadioButton> buttons) => _buttons = buttons;

        public void Load(string value)
        {
            // Matching is ordinal on trimmed strings. ' 1 ' selects the option '1', but '01'
            // selects nothing and leaves every radio unchecked.
            var v = (value ?? "").Trim();
            foreach (var rb in _buttons)
                rb.Checked = string.Equals((string?)rb.Tag ?? "", v, StringComparison.Ordinal);
        }
    }

    private sealed class Mc300AbsLinkedContext : IEditorContext
    {
        private readonly ParameterUiEditorHost _owner;
        private readonly ComboBox _cbFormat;
        private readonly List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> _formatOpts;
        private readonly ComboBox _cbFreq;

        public Mc300AbsLinkedContext(ParameterUiEditorHost owner, ComboBox cbFormat, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> formatOpts, ComboBox cbFreq)
        {
            _owner = owner;
            _cbFormat = cbFormat;
            _formatOpts = formatOpts;
            _cbFreq = cbFreq;
        }

        public void Load(string value)
        {
            // The passed value is ignored; format and frequency come from rows 2 and 3 directly.
            // An unresolved or unparsable format is read as 0.
            var formatRow = _owner.ResolveRow(2);
            var freqRow = _owner.ResolveRow(3);
            int fmtRaw = 0;
            if (formatRow is not null)
                _ = TryParseInt(formatRow.Value, out fmtRaw);

            int fmtIdx = -1;
            for (int i = 0; i < _formatOpts.Count; i++)
            {
                if (_formatOpts[i].Value == fmtRaw)
                {
                    fmtIdx = i;
                    break;
                }
            }
            SafeSetSelectedIndex(_cbFormat, fmtIdx);

            // Formats without a frequency list leave the frequency combo empty and disabled.
            if (!ParameterEditorDefinitionCatalog_Fw300.TryGetMc300AbsFrequencyCombo(fmtRaw, out var freqDef))
            {
                _cbFreq.DataSource = Array.Empty<ParameterEditorDefinitionCatalog_Fw300.ComboOption>();
                _cbFreq.DisplayMember = nameof(ParameterEditorDefinitionCatalog_Fw300.ComboOption.Label);
                _cbFreq.ValueMember = nameof(ParameterEditorDefinitionCatalog_Fw300.ComboOption.Value);
                _cbFreq.Enabled = false;
                SafeSetSelectedIndex(_cbFreq, -1);
                return;
            }

            // The frequency options are rebound for the loaded format, so indices only match after
            // this call.
            var freqOpts = BindComboOptions(_cbFreq, freqDef.Options);

            int freqRaw = 0;
            int selFreq = -1;
            if (freqRow is not null && TryParseInt(freqRow.Value, out freqRaw))
            {
                for (int i = 0; i < freqOpts.Count; i++)
                {
                    if (freqOpts[i].Value == freqRaw)
                    {
                        selFreq = i;
                        break;
                    }
                }
            }

            // The combo is re-enabled only when editing is allowed.
            _cbFreq.Enabled = _owner._canEdit;
            SafeSetSelectedIndex(_cbFreq, selFreq);
        }
    }

    private sealed class DriverInterfaceLinkedContext : IEditorContext
    {
        private readonly ParameterUiEditorHost _owner;
        private readonly ComboBox _cbProfile;
        private readonly ComboBox _cbSource;
        private readonly IReadOnlyList<ParameterEditorDefinitionCatalog_Fw300.ComboOption> _sourceOpts;
        private readonly ComboBox _cbMethod;
        private readonly IReadOnlyList<ParameterEditorDefinitionCatalog_Fw300.ComboOption> _methodOpts;

        public DriverInterfaceLinkedContext(
            ParameterUiEditorHost owner,
            ComboBox cbProfile,
            ComboBox cbSource,
            IReadOnlyList<ParameterEditorDefinitionCatalog_Fw300.ComboOption> sourceOpts,
            ComboBox cbMethod,
            IReadOnlyList<ParameterEditorDefinitionCatalog_Fw300.ComboOption> methodOpts)
        {
            _owner = owner;
            _cbProfile = cbProfile;
            _cbSource = cbSource;
            _sourceOpts = sourceOpts;
            _cbMethod = cbMethod;
            _methodOpts = methodOpts;
        }

        /// <summary>
        /// Loading and syncing are the same: both re-read rows 100 and 101, preferring pending
        /// values, and ignore the passed value.
        /// </summary>
        public void Load(string value) => Sync();

        public void Sync()
        {
            var opRow = _owner.ResolveRow(100);
            var ifRow = _owner.ResolveRow(101);
            if (opRow is null || ifRow is null)
                return;

            int ifRaw = ReadRowInt(ifRow);
            int opRaw = ReadRowInt(opRow);

            var profile = DriverInterfaceProfileCatalog.ResolveProfileForRead(ifRaw, opRaw, out _);

            var mode = OperationModeCodec.Decode(opRaw);

            // The previous flag is restored instead of cleared, because Sync can run inside a load
            // that already holds _updating.
            bool prev = _owner._updating;
            _owner._updating = true;
            try
            {
                SafeSetSelectedText(_cbProfile, profile.DisplayName);

                // Source options are looked up by ten times the decoded command source value, and
                // method options by the decoded control method. A missing match clears the combo.
                var srcIdx = FindOptionIndex(_sourceOpts, (int)mode.CommandSource * 10);
                SafeSetSelectedIndex(_cbSource, srcIdx);

                var meIdx = FindOptionIndex(_methodOpts, (int)mode.ControlMethod);
                SafeSetSelectedIndex(_cbMethod, meIdx);

                // The command source is never user-editable here. The method combo is editable
                // only when editing is allowed and the resolved profile does not lock command and
                // method.
                _cbSource.Enabled = false;
                _cbMethod.Enabled = _owner._canEdit && !profile.LockCommandAndMethod;
            }
            finally
            {
                _owner._updating = prev;
            }
        }

        private int ReadRowInt(ParameterRowVm row)
        {
            // Pending values win over committed ones, so the view reflects a profile change before
            // Apply.
            var s = _owner._hasPending && _owner._pendingRows.TryGetValue(row, out var pend) ? pend : (row.Value ?? "").Trim();
            _ = TryParseInt(s, out int v);
            return v;
        }
    }

    private sealed class LinkedComboGroupContext : IEditorContext
    {
        private readonly ParameterUiEditorHost _owner;
        private readonly List<(int cno, ComboBox cb, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)> _binds;

        public LinkedComboGroupContext(
            ParameterUiEditorHost owner,
            List<(int cno, ComboBox cb, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)> binds)
        {
            _owner = owner;
            _binds = binds;
        }

        public void Load(string value)
        {
            // Each combo is loaded from its own row's committed value. A missing row, or a value
            // not among the visible options, clears that combo only.
            foreach (var (cno, cb, opts) in _binds)
            {
                int valueToLoad = -1;
                var row = _owner.ResolveRow(cno);
                if (row is not null && TryParseInt(row.Value, out int mask))
                {
                    for (int i = 0; i < opts.Count; i++)
                    {
                        if (opts[i].Value == mask)
                        {
                            valueToLoad = i;
                            break;
                        }
                    }
                }

                SafeSetSelectedIndex(cb, valueToLoad);
            }
        }
    }

    private sealed class ComboContext : IEditorContext
    {
        private readonly ComboBox _cb;
        private readonly List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> _opts;

        public ComboContext(ComboBox cb, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)
        {
            _cb = cb;
            _opts = opts;
        }

        public void Load(string value)
        {
            // Unparsable values clear the selection. Otherwise the first visible option with the
            // same value is selected, and none if that value is hidden or absent.
            if (!TryParseInt(value, out int raw))
            {
                SafeSetSelectedIndex(_cb, -1);
                return;
            }

            int idx = -1;
            for (int i = 0; i < _opts.Count; i++)
            {
                if (_opts[i].Value == raw)
                {
                    idx = i;
                    break;
                }
            }

            SafeSetSelectedIndex(_cb, idx);
        }
    }

    private sealed class DiscreteNumericContext : IEditorContext
    {
        private readonly int[] _allowed;
        private readonly NumericUpDown _nud;
        /// <summary>
        /// _internal marks value changes made by this context, so TrySnapUserChange ignores them.
        /// _last is the most recent accepted value, used to detect single-step spins.
        /// </summary>
        private bool _internal;
        private int _last;

        public DiscreteNumericContext(int[] allowed, NumericUpDown nud)
        {
            _allowed = allowed;
            _nud = nud;
            // Starts at the smallest allowed value, or 1 for an empty list.
            _last = allowed.Length > 0 ? allowed[0] : 1;
        }

        public void Load(string value)
        {
            if (!TryParseInt(value, out int raw))
                return;

            // Loaded values are snapped to the nearest allowed value and clamped into the control
            // range; 5 among {1,2,4,8} loads as 4.
            int snapped = SnapNearest(raw, _allowed);

            _internal = true;
            try
            {
                _nud.Value = Clamp(snapped, (int)_nud.Minimum, (int)_nud.Maximum);
                _last = (int)_nud.Value;
            }
            finally
            {
                _internal = false;
            }
        }

        public bool TrySnapUserChange(out int snapped)
        {
            snapped = (int)_nud.Value;
            if (_internal) return false;

            int newV = (int)_nud.Value;

            // A change of exactly one from the last value is treated as a spin-button step and
            // jumps to the neighbouring allowed value. With {1,2,4,8} at 4, spinning down to 3
            // gives 2 and spinning up to 5 gives 8.
            if (Math.Abs(newV - _last) == 1)
            {
                int idx = IndexOf(_allowed, _last);
                // If the last value is not in the list, its nearest entry is used as the starting
                // position.
                if (idx < 0)
                {
                    idx = NearestIndex(_allowed, _last);
                }

                if (newV > _last && idx < _allowed.Length - 1)
                    snapped = _allowed[idx + 1];
                else if (newV < _last && idx > 0)
                    snapped = _allowed[idx - 1];
                else
                    snapped = _allowed[Math.Max(0, Math.Min(idx, _allowed.Length - 1))];
            }
            else
            {
                // Larger jumps, such as typed values, snap to the nearest allowed value. With last
                // 8 and a typed 6 among {1,2,4,8}, both 4 and 8 are 2 away, and the earlier one,
                // 4, wins.
                snapped = SnapNearest(newV, _allowed);
            }

            if (snapped != newV)
            {
                // Writing the snapped value raises ValueChanged again. _internal makes that nested
                // call return false, so only the outer call reports a value.
                _internal = true;
                try
                {
                    _nud.Value = Clamp(snapped, (int)_nud.Minimum, (int)_nud.Maximum);
                }
                finally
                {
                    _internal = false;
                }
            }

            _last = (int)_nud.Value;
            return true;
        }

        private static int IndexOf(int[] a, int v)
        {
            for (int i = 0; i < a.Length; i++)
                if (a[i] == v) return i;
            return -1;
        }

        private static int NearestIndex(int[] a, int v)
        {
            int bestIdx = 0;
            int best = int.MaxValue;
            for (int i = 0; i < a.Length; i++)
            {
                int d = Math.Abs(a[i] - v);
                // Strict less-than keeps the first of equally near entries, so ties resolve toward
                // the smaller value in the sorted list.
                if (d < best)
                {
                    best = d;
                    bestIdx = i;
                }
            }

            return bestIdx;
        }

        private static int SnapNearest(int v, int[] a)
            => a[NearestIndex(a, v)];

        private static int Clamp(int v, int min, int max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }
    }

    private sealed class CheckContext : IEditorContext
    {
        private readonly List<CheckBox> _checks;

        public CheckContext(List<CheckBox> checks)
        {
            _checks = checks;
        }

        public void Load(string value)
        {
            // Each box shows whether any bit of its mask is set; an unparsable value reads as 0
            // and clears every box.
            _ = TryParseInt(value, out int raw);
            foreach (var cb in _checks)
            {
                int mask = (int)cb.Tag;
                cb.Checked = (raw & mask) != 0;
            }
        }
    }

    private sealed class BitFieldContext : IEditorContext
    {
        private readonly List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.BitFieldGroup g, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)> _binds;

        /// <summary>
        /// True only for No.0 with driver model 20, as set by BuildBitFieldComposite_Common.
        /// </summary>
        private readonly bool _fixMc300MotorType;

        public BitFieldContext(bool fixMc300MotorType, List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.BitFieldGroup g, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)> binds)
        {
            _fixMc300MotorType = fixMc300MotorType;
            _binds = binds;
        }

        public void Load(string value)
        {
            _ = TryParseInt(value, out int raw);
            // Reserved bits are cleared before decoding, so they never influence any group's
            // selection.
            if (_fixMc300MotorType)
                raw = ClearMc300ReservedBits(_fixMc300MotorType, raw);

            foreach (var (cb, g, opts) in _binds)
            {
                // Each group's field is masked and shifted down. Mask 0x30 with shift 4 on raw
                // 0x25 gives 2, which selects the option whose value is 2.
                int v = (raw & g.Mask) >> g.Shift;
                int idx = -1;
                for (int i = 0; i < opts.Count; i++)
                {
                    if (opts[i].Value == v)
                    {
                        idx = i;
                        break;
                    }
                }

                SafeSetSelectedIndex(cb, idx);
            }
        }
    }

    private sealed partial class AdditiveContext : IEditorContext
    {
        private readonly ParameterEditorDefinitionCatalog_Fw300.AdditiveComposite _def;
        private readonly List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.AdditiveField f, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)> _fields;

        public AdditiveContext(ParameterEditorDefinitionCatalog_Fw300.AdditiveComposite def, List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.AdditiveField f, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)> fields)
        {
            _def = def;
            _fields = fields;
        }

        public void Load(string value)
        {
            if (!TryParseInt(value, out int raw))
            {
                ClearSelections();
                return;
            }

            // FindExactCombination returns one value per field in field order, or null. Each combo
            // then selects the visible option holding its value. A null result or unparsable input
            // clears all combos.
            var picked = FindExactCombination(raw);
            if (picked is not null)
            {
                for (int i = 0; i < _fields.Count; i++)
                {
                    var (cb, f, opts) = _fields[i];
                    int pv = i < picked.Length ? picked[i] : int.MinValue;
                    int selIdx = FindVisibleIndex(opts, pv);
                    SafeSetSelectedIndex(cb, selIdx);
                }

                return;
            }

            ClearSelections();
        }

        private void ClearSelections()
        {
            for (int i = 0; i < _fields.Count; i++)
                SafeSetSelectedIndex(_fields[i].cb, -1);
        }

        private static int FindVisibleIndex(List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts, int value)
        {
            for (int i = 0; i < opts.Count; i++)
            {
                if (opts[i].Value == value)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Display item for the motor model combos. Value is the series or size code parsed from the
    /// catalog option; -1 in the series list means no data.
    /// </summary>
    private sealed class MotorComboItem
    {
        public string Label { get; }
        public int Value { get; }
        public MotorComboItem(string label, int value)
        {
            Label = label;
            Value = value;
        }
    }

    private sealed partial class MotorModelContext : IEditorContext
    {
        private readonly ParameterEditorDefinitionCatalog_Fw300.MotorModelEditor _def;
        private readonly ComboBox _series;
        private readonly ComboBox _size;
        private readonly List<MotorComboItem> _seriesItems;
        private readonly List<MotorComboItem> _sizeItems;

        public MotorModelContext(ParameterEditorDefinitionCatalog_Fw300.MotorModelEditor def, ComboBox series, ComboBox size, List<MotorComboItem> seriesItems, List<MotorComboItem> sizeItems)
        {
            _def = def;
            _series = series;
            _size = size;
            _seriesItems = seriesItems;
            _sizeItems = sizeItems;
        }

        /// <summary>
        /// Selects by code rather than by index, clearing the combo when the code is not listed.
        /// </summary>
        private static void SelectByValue(ComboBox cb, List<MotorComboItem> items, int v)
        {
            int idx = -1;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Value == v)
                {
                    idx = i;
                    break;
                }
            }
            SafeSetSelectedIndex(cb, idx);
        }
    }

    private sealed partial class Pow2Context : IEditorContext
    {
        private readonly ParameterEditorDefinitionCatalog_Fw300.PowerOfTwoEditor _def;
        private readonly NumericUpDown _nud;
        private readonly Label _lbl;
        private readonly string _pulseFmt;

        public Pow2Context(ParameterEditorDefinitionCatalog_Fw300.PowerOfTwoEditor def, NumericUpDown nud, Label lbl, string pulseFmt)
        {
            _def = def;
            _nud = nud;
            _lbl = lbl;
            // A null format falls back to '{0}', which shows the bare number.
            _pulseFmt = pulseFmt ?? "{0}";
        }
    }

    private sealed class InterfaceContext : IEditorContext
    {
        private readonly ComboBox _cb;
        private readonly CheckBox _bus;
        private readonly List<ParameterEditorDefinitionCatalog_Fw300.InterfaceOption> _opts;
        private readonly bool _showBus;

        public InterfaceContext(ComboBox cb, CheckBox bus, List<ParameterEditorDefinitionCatalog_Fw300.InterfaceOption> opts, bool showBus)
        {
            _cb = cb;
            _bus = bus;
            _opts = opts;
            _showBus = showBus;
        }

        public void Load(string value)
        {
            if (!_showBus)
                _bus.Checked = false;

            if (!TryParseInt(value, out int raw))
            {
                _bus.Checked = false;
                SafeSetSelectedIndex(_cb, -1);
                return;
            }

            // Each option has a single and a multi value, and the single value is checked first. A
            // multi match turns the bus toggle on only when the toggle is shown. Without bus
            // support it stays off, and the next edit writes the single value.
            for (int i = 0; i < _opts.Count; i++)
            {
                var o = _opts[i];
                if (o.ValueSingle == raw)
                {
                    _bus.Checked = false;
                    SafeSetSelectedIndex(_cb, i);
                    return;
                }

                if (o.ValueMulti == raw)
                {
                    _bus.Checked = _showBus;
                    SafeSetSelectedIndex(_cb, i);
                    return;
                }
            }

            _bus.Checked = false;
            SafeSetSelectedIndex(_cb, -1);
        }
    }

    // ---------------- helpers ----------------

    private ComboBox MakeCombo(int width, int rightMargin = 0, int vPad = 2)
    {
        // Each combo gets its own BindingContext, so combos bound to lists get separate currency
        // managers and their selections never move together.
        var cb = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Margin = new Padding(0, vPad, rightMargin, vPad),
            Width = width,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            BindingContext = new BindingContext()
        };
        cb.FormattingEnabled = true;
        // Format shows each item through the key-or-literal resolver, so items carry resource keys
        // or literal text and the user sees the resolved string.
        cb.Format += Combo_Format;
        WireAdaptiveDropDownWidth(cb);
        return cb;
    }

    /// <summary>
    /// The label fills its cell and shows an ellipsis instead of growing, so long titles are cut
    /// rather than widening the column.
    /// </summary>
    private Label MakeFieldLabel(string textKeyOrText, int rightGap, int fixedWidth, int leftGap = 0, int vPad = 6)
        => new()
        {
            Text = ResolveParamInfoKeyOrLiteral(textKeyOrText),
            AutoSize = false,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            AutoEllipsis = true,
            Margin = new Padding(leftGap, vPad, rightGap, vPad)
        };

    private Label MakeFlexibleFieldLabel(string textKeyOrText, int rightGap, int leftGap = 0, int vPad = 6)
        => new()
        {
            Text = ResolveParamInfoKeyOrLiteral(textKeyOrText),
            AutoSize = false,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            AutoEllipsis = true,
            Margin = new Padding(leftGap, vPad, rightGap, vPad)
        };

    private ComboBox MakeFlexibleCombo(int rightMargin = 0, int vPad = 2)
    {
        var cb = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Margin = new Padding(0, vPad, rightMargin, vPad),
            Dock = DockStyle.Fill,
            BindingContext = new BindingContext()
        };
        cb.FormattingEnabled = true;
        cb.Format += Combo_Format;
        WireAdaptiveDropDownWidth(cb);
        return cb;
    }

    private static TableLayoutPanel MakeFlexibleTable2Cols(int rows, float labelPercent, float comboPercent)
    {
        // Each share is floored at 1 and the pair is rescaled to sum to 100, so 60/40 stays 60/40
        // and 30/20 becomes 60/40.
        float safeLabel = Math.Max(1f, labelPercent);
        float safeCombo = Math.Max(1f, comboPercent);
        float sum = safeLabel + safeCombo;
        safeLabel = safeLabel * 100f / sum;
        safeCombo = safeCombo * 100f / sum;

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Top,
            ColumnCount = 2,
            RowCount = rows,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, safeLabel));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, safeCombo));
        for (int r = 0; r < rows; r++) tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        return tl;
    }

    private static void WireAdaptiveDropDownWidth(ComboBox? cb)
    {
        if (cb is null) return;
        // Each opening recomputes the list width from the items, so later rebinding or font
        // changes are reflected.
        cb.DropDown += (_, _) => UpdateDropDownWidthToContent(cb);
    }

    private static void UpdateDropDownWidthToContent(ComboBox cb)
    {
        if (cb is null || cb.IsDisposed)
            return;

        // The list is never narrower than the combo itself, and a scroll bar width is added to the
        // widest measured item. A 120 px combo with a 300 px item gets 317 px with a 17 px bar.
        int fixedWidth = Math.Max(cb.Width, 1);
        int widest = fixedWidth;

        foreach (var item in cb.Items)
        {
            var text = cb.GetItemText(item);
            if (string.IsNullOrWhiteSpace(text))
                continue;

            int measured = TextRenderer.MeasureText(text, cb.Font).Width;
            if (measured > widest)
                widest = measured;
        }

        cb.DropDownWidth = widest + SystemInformation.VerticalScrollBarWidth;
    }

    private string ResolveUiTextKeyOrLiteral(string keyOrText)
    {
        // Unlike the parameter resolver below, every non-blank input is treated as a UiText key
        // with no literal fallback; blank input returns an empty string.
        var s = (keyOrText ?? "").Trim();
        if (s.Length == 0)
            return "";

        // UIText は固定のサポート2言語。ここは自動フォールバックしない。
        // 未知のキーは「見えるように」例外とする（黙って未翻訳を出さない）。
        return GetOrThrow(UiText.ResourceManager, UiText.Culture, s, nameof(UiText));
    }

    private string ResolveParamInfoKeyOrLiteral(string keyOrText)
    {
        var s = (keyOrText ?? "").Trim();
        if (s.Length == 0)
            return "";

        // 'キーっぽい'ものだけ解決（ASCIIトークン、かつ '_' を含む）。
        // 値（Label）やユーザー入力はキー判定に引っかからないため、安全。
        bool looksLikeKey = s.IndexOf('_') >= 0;
        // A string is looked up only if it contains '_' and consists solely of ASCII letters,
        // digits and underscores. 'ParamEditor_Foo' is looked up, while 'CW', 'Mode_A 1' or any
        // non-ASCII text is returned as is.
        if (looksLikeKey)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                bool ok = (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_';
                if (!ok || ch > 0x7F)
                {
                    looksLikeKey = false;
                    break;
                }
            }
        }

        if (!looksLikeKey)
            return s;

        var ci = UiText.Culture;

        // The resource file follows the firmware kind of the current scan context, and the culture
        // set on UiText. A key-shaped string missing from it throws.
        if (IsFw000)
            return GetOrThrow(ParameterInfo_Fw000.ResourceManager, ci, s, nameof(ParameterInfo_Fw000));

        return GetOrThrow(ParameterInfo_Fw300.ResourceManager, ci, s, nameof(ParameterInfo_Fw300));
    }

    private static string GetOrThrow(System.Resources.ResourceManager rm, System.Globalization.CultureInfo culture, string key, string sourceName)
    {
        string? s;
        try
        {
            s = rm.GetString(key, culture);
        }
        catch (Exception ex)
        {
            // Resource failures are rethrown with the source and key in the message. A missing key
            // makes GetString return null, which is reported as KeyNotFoundException.
            throw new InvalidOperationException($"{sourceName}: ResourceManager error for key '{key}'", ex);
        }

        if (s is null)
            throw new KeyNotFoundException($"{sourceName}: Resource key not found: {key}");

        return s;
    }

    private static List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> BindComboOptions(ComboBox cb, IEnumerable<ParameterEditorDefinitionCatalog_Fw300.ComboOption> options)
    {
        // Hidden options are dropped before binding, and the returned list is exactly the bound
        // list, so combo index i and list index i name the same option. Callers keep it for index
        // lookups.
        var visible = options.Where(x => x.Visible).ToList();

        cb.DataSource = visible;
        cb.DisplayMember = nameof(ParameterEditorDefinitionCatalog_Fw300.ComboOption.Label);
        cb.ValueMember = nameof(ParameterEditorDefinitionCatalog_Fw300.ComboOption.Value);
        return visible;
    }

    private static void SafeSetSelectedIndex(ComboBox? cb, int idx)
    {
        if (cb is null || cb.IsDisposed)
            return;

        // An empty combo is forced to no selection, and out-of-range indices become -1; index 5 on
        // a 3-item combo clears it.
        int count = cb.Items?.Count ?? 0;

        if (count <= 0)
        {
            if (cb.SelectedIndex != -1)
                cb.SelectedIndex = -1;
            return;
        }

        if (idx < 0 || idx >= count)
            idx = -1;

        // Assigning only when different avoids raising SelectedIndexChanged for a selection that
        // is already current.
        if (cb.SelectedIndex != idx)
            cb.SelectedIndex = idx;
    }

    private static int FindOptionIndex(IReadOnlyList<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts, int value)
    {
        for (int i = 0; i < opts.Count; i++)
            if (opts[i].Value == value) return i;
        return -1;
    }

    /// <summary>表示テキスト（Label/OldLabel）で選択する（非表示項目はコンボに存在しない前提）。</summary>
    private static void SafeSetSelectedText(ComboBox? cb, string? text)
    {
        if (cb is null || cb.IsDisposed)
            return;

        text = (text ?? "").Trim();
        // An exact, case-insensitive match on the display text is required; unknown names clear
        // the selection.
        int idx = cb.FindStringExact(text);
        SafeSetSelectedIndex(cb, idx);
    }

    private static TableLayoutPanel MakeSplitTable4Cols(
        int rows,
        int labelW,
        int comboW,
        int? rightLabelW = null,
        int? rightComboW = null)
    {
        // The right pair defaults to the left widths, giving four columns in the ratio
        // label:combo:label:combo.
        int rLabelW = rightLabelW ?? labelW;
        int rComboW = rightComboW ?? comboW;

        var tl = new TableLayoutPanel
        {
            ColumnCount = 4,
            RowCount = rows,
            // Left/Right column nests depend on left margins for the inter-column spacing.
            // Padding should not be used for that purpose.
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };

        for (int r = 0; r < rows; r++)
            tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        // 2列×2：
        // - 列幅は可変（理想値を固定で要求しない）
        // - 共有テーブルの既存スタイルを流用せず、列構成ごとにスタイルを再設定する
        // - 正規化（合計100%）を必ず行う
        TuneStretchTable(tl, new float[] { labelW, comboW, rLabelW, rComboW });

        return tl;
    }

    private int ComputeLinkedLabelColumnWidth(int[] canonicals, int leftGap, int rightGap)
    {
        if (canonicals == null || canonicals.Length == 0)
            return LabelW;

        // The column is as wide as the widest resolved title plus the gaps and 4 px, bounded to
        // 40..LabelW. A 90 px title with gaps 8 and 2 gives 104; a 300 px title is capped at 180.
        int widest = 0;
        foreach (var no in canonicals)
        {
            if (TryGetLinkedComboGroup(no, out var def))
            {
                string title = ResolveParamInfoKeyOrLiteral(def.Title) ?? string.Empty;
                int measured = TextRenderer.MeasureText(title, Font).Width;
                if (measured > widest)
                    widest = measured;
            }
        }

        // When no titles resolve, or all measure zero, the full LabelW is used.
        if (widest <= 0)
            return LabelW;

        // 微小余白を追加しつつ、横並び表示時に「一行」に収めるため上限は LabelW に留める。
        return Math.Min(LabelW, Math.Max(40, leftGap + widest + rightGap + 4));
    }

    private static TableLayoutPanel MakeTable2Cols(int rows, int labelW, int comboW)
    {
        var tl = new TableLayoutPanel
        {
            ColumnCount = 2,
            RowCount = rows,
            // NOTE: Don't use Padding for left/right split padding; children typically use Margin.
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        for (int r = 0; r < rows; r++) tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        // 2列（項目名 | コンボ）表示の理想値はPxだが、実描画ではDPI差で素直にピクセル指定できないため、
        // テーブル横幅に追従する可変比率で正規化する。
        TuneStretchTable(tl, new float[] { labelW, comboW });

        return tl;
    }

    private static void EnableDoubleBuffer(Control c)
    {
        if (c is null)
            return;

        try
        {
            // DoubleBuffered is a non-public instance property, so reflection is needed to set it
            // on a plain Panel. Any failure is ignored, and the panel then paints without it.
            var p = typeof(Control).GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            p?.SetValue(c, true, null);
        }
        catch
        {
            // ignore
        }
    }

    // ---------------- Theming / DPI ----------------

    private void ApplyThemeFromHub()
    {
        var theme = ThemeHub.Instance;
        var p = theme.Palette;
        // Dark input colours are chosen only for the Dark theme; every other theme uses the light
        // input palette.
        bool isDark = theme.Current == UiTheme.Dark;

        BackColor = p.ChildWorkspace;
        ForeColor = p.All_Fore;

        _pnlBody.BackColor = p.ChildWorkspace;
        _pnlBody.ForeColor = p.All_Fore;

        // The Apply button lives outside the body panel, so it is styled separately from the
        // recursive pass.
        ThemeStylers.ApplyButtonStyle(_btnApply, theme);

        ApplyThemeRecursive(_pnlBody, p, isDark);
    }

    private static void ApplyThemeRecursive(Control root, UiThemePalette p, bool isDark)
    {
        foreach (Control c in (root.Controls))
        {
            // Text controls get only the foreground, input controls get input colours, and
            // containers get the workspace background. Any other control type keeps its colours,
            // while the walk still descends into its children.
            if (c is Label or CheckBox or RadioButton)
                c.ForeColor = p.All_Fore;

            if (c is ComboBox cb)
            {
                cb.BackColor = isDark ? p.Input_DarkBack : p.Input_LightBack;
                cb.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }
            else if (c is NumericUpDown nud)
            {
                nud.BackColor = isDark ? p.Input_DarkBack : p.Input_LightBack;
                nud.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }
            else if (c is TextBoxBase tb)
            {
                tb.BackColor = isDark ? p.Input_DarkBack : p.Input_LightBack;
                tb.ForeColor = isDark ? p.Input_DarkFore : p.Input_LightFore;
            }
            else if (c is Panel or TableLayoutPanel or FlowLayoutPanel)
            {
                // 背景を統一しないと、レンダリング差で四角い枠が見えることがある
                c.BackColor = p.ChildWorkspace;
                c.ForeColor = p.All_Fore;
            }

            if (c.HasChildren)
                ApplyThemeRecursive(c, p, isDark);
        }
    }

    // ---------------- misc ----------------

    private static bool TryParseInt(string? s, out int v)
        => int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);

    private static void TuneStretchTable(TableLayoutPanel tl, float[] widths)
    {
        if (tl is null) return;
        tl.SuspendLayout();
        try
        {
            // Autosizing and top docking are forced here, so callers get the same sizing whatever
            // they set before.
            tl.AutoSize = true;
            tl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tl.Dock = DockStyle.Top;

            // 列スタイルを組み直すときはどうしても一時的に崩れやすいので、必ず初期化してから再生成する。
            tl.ColumnStyles.Clear();

            // Every width is floored at 1 and turned into a share of the total. {110,120,170,120}
            // sums to 520 and gives about 21.2%, 23.1%, 32.7% and 23.1%.
            float total = 0;
            for (int i = 0; i < widths.Length; i++)
                total += Math.Max(1, widths[i]);

            if (total <= 0)
                total = widths.Length == 0 ? 1 : widths.Length;

            for (int i = 0; i < widths.Length; i++)
            {
                float w = Math.Max(1, widths[i]);
                tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, w * 100f / total));
            }
        }
        finally
        {
            tl.ResumeLayout(performLayout: true);
        }
    }

    private Control CreateBodyRoot()
    {
        // Every editor root is an auto-sized, top-down, non-wrapping flow with 8 px padding that
        // inherits the host font.
        var body = new FlowLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = false,
            Padding = new Padding(8),
            Margin = Padding.Empty,
            Font = Font
        };
        return body;
    }

    private Control CreateMessageRoot_UiText(string uiTextKeyOrText)
    {
        var dev = CreateBodyRoot();
        var lbl = new Label
        {
            AutoSize = true,
            Text = ResolveUiTextKeyOrLiteral(uiTextKeyOrText),
            Padding = new Padding(0, 2, 0, 0),
            Margin = Padding.Empty
        };
        dev.Controls.Add(lbl);
        return dev;
    }

    /// <summary>
    /// 詳細UI本体を 1 個だけ持つように差し替える。
    /// </summary>
    private void SetBodyRoot(Control root)
    {
        if (_pnlBody.IsDisposed)
            return;

        _pnlBody.SuspendLayout();
        try
        {
            // The body always holds a single root, which UpdateCenteredLayout reads as
            // Controls[0].
            var oldRoots = _pnlBody.Controls.Cast<Control>().ToArray();
            _pnlBody.Controls.Clear();
            foreach (var oldRoot in oldRoots)
                oldRoot.Dispose();

            // 右ペイン配下で整列ドリフトしないように、ルートを左上に固定する。
            root.Font = Font;
            root.Location = new Point(0, 0);

            _pnlBody.Controls.Add(root);
            // New controls arrive with default colours, so the theme is reapplied after each swap,
            // before the layout pass.
            ApplyThemeFromHub();
            PostCenteredLayout();
        }
        finally
        {
            _pnlBody.ResumeLayout(performLayout: true);
            _pnlBody.Invalidate(true);
        }
    }

    private void PostCenteredLayout()
    {
        if (IsDisposed) return;
        if (_pnlBody.IsDisposed) return;

        // Without a handle nothing can be posted, so the layout is computed immediately.
        if (!_pnlBody.IsHandleCreated)
        {
            UpdateCenteredLayout();
            return;
        }

        // As with the value refresh, only one centering pass is queued at a time, so a burst of
        // size changes collapses into one.
        if (Interlocked.Exchange(ref _centerPosted, 1) != 0)
            return;

        try
        {
            _pnlBody.BeginInvoke(new Action(() =>
            {
                Interlocked.Exchange(ref _centerPosted, 0);
                if (IsDisposed) return;
                UpdateCenteredLayout();
            }));
        }
        catch
        {
            // If posting fails, the flag is reset and the layout is computed synchronously instead
            // of being lost.
            Interlocked.Exchange(ref _centerPosted, 0);
            UpdateCenteredLayout();
        }
    }

    /// <summary>MC-300 の予約 bit（bit3-5）を常に 0 に保つ。</summary>
    internal static int ClearMc300ReservedBits(bool fixMc300MotorType, int value)
        => fixMc300MotorType ? value & ~0x38 : value;

    private static int Pow2(int bit, int saturate)
    {
        // Negative bits give 0, and the result saturates: bit 10 gives 1024, and bit 16 with
        // saturate 65535 gives 65535 because 65536 is larger.
        if (bit < 0) return 0;
        if (bit >= 31) return saturate; // 2^31 is unbuildable as signed 32-bit => saturate
        long v = 1L << bit;
        return v <= saturate ? (int)v : saturate;
    }

    private void UpdateCenteredLayout()
    {
        if (_pnlBody.IsDisposed) return;
        if (_pnlBody.Controls.Count == 0) return;

        var root = _pnlBody.Controls[0];
        if (root is null) return;

        // Ensure the editor root is never loaded below the control's minimum (可変列UIでも下限欠落を防ぐ)
        try
        {
            // The root's minimum width follows the body's client width in both directions, so the
            // editor always spans the visible area, and the minimum is lowered again when the pane
            // narrows.
            int minW = Math.Max(0, _pnlBody.ClientSize.Width);
            int currentMinW = root.MinimumSize.Width;
            if (currentMinW != minW)
                root.MinimumSize = new Size(minW, root.MinimumSize.Height);
        }
        catch { }

        int y = 0;
        try
        {
            int viewport = _pnlBody.ClientSize.Height;
            int h = root.Height;

            // Roots shorter than the viewport are centered vertically: 150 px in a 400 px viewport
            // sits at y = 125. Taller roots stay at the top, so scrolling starts there.
            if (h > 0 && h < viewport)
                y = (viewport - h) / 2;
        }
        catch
        {
            y = 0;
        }

        if (root.Location.Y != y)
            root.Location = new Point(0, y);
    }

    private void Combo_Format(object? sender, ListControlConvertEventArgs e)
    {
        // A null item formats as empty text. Catalog and motor items are resolved through the
        // parameter resolver; everything else uses ToString, e.g. the plain profile name strings.
        if (e.ListItem is null)
        {
            e.Value = "";
            return;
        }

        switch (e.ListItem)
        {
            case ParameterEditorDefinitionCatalog_Fw300.ComboOption o:
                e.Value = ResolveParamInfoKeyOrLiteral(o.Label);
                return;

            case ParameterEditorDefinitionCatalog_Fw300.InterfaceOption ifo:
                e.Value = ResolveParamInfoKeyOrLiteral(ifo.Label);
                return;

            case MotorComboItem mci:
                e.Value = ResolveParamInfoKeyOrLiteral(mci.Label);
                return;

            default:
                e.Value = e.ListItem.ToString();
                return;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                // Dropping the row subscriptions keeps the rows from holding references to this
                // disposed control.
                DetachRow(resetContext: true);
            }
            catch { }

            try
            {
                // The hubs are shared instances, so the handlers are removed; otherwise the hubs
                // would keep calling into this control after disposal.
                ThemeHub.Instance.ThemeChanged -= ThemeHub_ThemeChanged;
            }
            catch { }
            try
            {
                UiLanguageHub.Instance.LanguageChanged -= UiLanguageHub_LanguageChanged;
            }
            catch { }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Linked groups read ComboGroup definitions from the catalog that matches the current firmware
    /// kind; both catalogs produce the same definition type.
    /// </summary>
    private bool TryGetLinkedComboGroup(int canonicalNo, out ParameterEditorDefinitionCatalog_Fw300.ComboGroup def)
        => IsFw000
            ? ParameterEditorDefinitionCatalog_FW000.TryGetComboGroup(canonicalNo, ref _scanCtx, out def)
            : ParameterEditorDefinitionCatalog_Fw300.TryGetComboGroup(canonicalNo, ref _scanCtx, out def);

    private bool IsMc300AbsLinkedCanonical(int canonicalNo)
        => ParameterEditorDefinitionCatalog_Fw300.IsMc300AbsLinkedEditorTarget(canonicalNo, ref _scanCtx);

    private static bool IsDriverInterfaceLinkedCanonical(int canonicalNo)
        => canonicalNo is 100 or 101;

    private bool TryGetLinkedObservedCanonical(int canonicalNo, out int otherCanonical)
    {
        otherCanonical = -1;
        // Only FW300 has partner rows: the ABS pair and the driver interface pair each watch the
        // other row.
        if (UiKind != FirmwareUiKind.Fw300)
            return false;

        if (IsMc300AbsLinkedCanonical(canonicalNo))
        {
            // Each partner is the other member of its pair: selecting row 3 observes row 2, and
            // selecting 101 observes 100.
            otherCanonical = canonicalNo == 2 ? 3 : 2;
            return true;
        }

        if (IsDriverInterfaceLinkedCanonical(canonicalNo))
        {
            otherCanonical = canonicalNo == 100 ? 101 : 100;
            return true;
        }

        return false;
    }

    private bool BuildMc300AbsLinkedEditor_Fw300(out Control root, out IEditorContext ctx)
    {
        root = CreateBodyRoot();
        ctx = EmptyContext.Instance;

        // Format and frequency rows are fixed at canonical numbers 2 and 3, whichever of them is
        // selected.
        var formatRow = ResolveRow(2);
        var freqRow = ResolveRow(3);
        // Both rows must be resolvable; otherwise no editor is built and Rebuild shows the
        // no-detail message.
        if (formatRow is null || freqRow is null)
            return false;

        // Pending values win over committed ones, so the frequency list follows a format that is
        // chosen but not yet applied.
        string ReadSelectableCurrentValue(ParameterRowVm row)
            => _hasPending && _pendingRows.TryGetValue(row, out var pend) ? pend : (row.Value ?? "").Trim();

        var tl = MakeFlexibleTable2Cols(rows: 2, labelPercent: Mc300AbsLabelPercent, comboPercent: Mc300AbsComboPercent);
        tl.Padding = new Padding(8);

        var lFormat = MakeFlexibleFieldLabel(formatRow.Name, LabelGapDefault);
        var lFreq = MakeFlexibleFieldLabel(freqRow.Name, LabelGapDefault);

        var cbFormat = MakeFlexibleCombo();
        var formatOpts = BindComboOptions(cbFormat, ParameterEditorDefinitionCatalog_Fw300.GetMc300AbsFormatCombo().Options);

        var cbFreq = MakeFlexibleCombo();

        // Rebinds the frequency list for the format in effect. The frequency stays selected only
        // if its value exists in the new list; otherwise the combo shows no selection while the
        // pending frequency keeps its old value.
        void RebuildFreqOptions()
        {
            _ = TryParseInt(ReadSelectableCurrentValue(formatRow), out int fmtRaw);
            string freqText = ReadSelectableCurrentValue(freqRow);

            // Rebinding and selecting raise SelectedIndexChanged; _updating keeps those events
            // from becoming edits.
            _updating = true;
            try
            {
                if (!ParameterEditorDefinitionCatalog_Fw300.TryGetMc300AbsFrequencyCombo(fmtRaw, out var freqDef))
                {
                    cbFreq.DataSource = Array.Empty<ParameterEditorDefinitionCatalog_Fw300.ComboOption>();
                    cbFreq.DisplayMember = nameof(ParameterEditorDefinitionCatalog_Fw300.ComboOption.Label);
                    cbFreq.ValueMember = nameof(ParameterEditorDefinitionCatalog_Fw300.ComboOption.Value);
                    cbFreq.Enabled = false;
                    SafeSetSelectedIndex(cbFreq, -1);
                    return;
                }

                var freqOpts = BindComboOptions(cbFreq, freqDef.Options);

                int selFreq = -1;
                if (TryParseInt(freqText, out int freqRaw))
                {
                    for (int i = 0; i < freqOpts.Count; i++)
                    {
                        if (freqOpts[i].Value == freqRaw)
                        {
                            selFreq = i;
                            break;
                        }
                    }
                }

                cbFreq.Enabled = _canEdit;
                SafeSetSelectedIndex(cbFreq, selFreq);
            }
            finally
            {
                _updating = false;
            }
        }

        cbFormat.SelectedIndexChanged += (_, _) =>
        {
            if (_updating)
                return;
            if (cbFormat.SelectedItem is not ParameterEditorDefinitionCatalog_Fw300.ComboOption fo)
                return;

            // A format change pends both rows at once and carries over the current frequency,
            // because a single-row call would replace the other row's pending value.
            SetRowValues(
            [
                (formatRow, fo.Value.ToString(CultureInfo.InvariantCulture)),
                (freqRow, ReadSelectableCurrentValue(freqRow))
            ]);

            RebuildFreqOptions();
        };

        cbFreq.SelectedIndexChanged += (_, _) =>
        {
            if (_updating)
                return;
            // A disabled frequency combo, i.e. a format without frequencies, never writes.
            if (!cbFreq.Enabled)
                return;
            if (cbFormat.SelectedItem is not ParameterEditorDefinitionCatalog_Fw300.ComboOption fo)
                return;
            if (cbFreq.SelectedItem is not ParameterEditorDefinitionCatalog_Fw300.ComboOption fr)
                return;

            SetRowValues(
            [
                (formatRow, fo.Value.ToString(CultureInfo.InvariantCulture)),
                (freqRow, fr.Value.ToString(CultureInfo.InvariantCulture))
            ]);
        };

        tl.Controls.Add(lFormat, 0, 0);
        tl.Controls.Add(cbFormat, 1, 0);
        tl.Controls.Add(lFreq, 0, 1);
        tl.Controls.Add(cbFreq, 1, 1);

        root = tl;
        ctx = new Mc300AbsLinkedContext(this, cbFormat, formatOpts, cbFreq);
        return true;
    }

    private bool BuildDriverInterfaceLinkedEditor_Fw300(out Control root, out IEditorContext ctx)
    {
        root = CreateBodyRoot();
        ctx = EmptyContext.Instance;

        var opRow = ResolveRow(100);
        var ifRow = ResolveRow(101);
        // Rows 100 and 101 are fixed whichever of them is selected, and both are required;
        // otherwise the number gets no editor. Labels use the rows' own names.
        if (opRow is null || ifRow is null)
            return false;

        string ReadPendingOrCurrent(ParameterRowVm row)
            => _hasPending && _pendingRows.TryGetValue(row, out var pend) ? pend : (row.Value ?? "").Trim();

        int ReadRowInt(ParameterRowVm row)
        {
            _ = TryParseInt(ReadPendingOrCurrent(row), out int v);
            return v;
        }

        var tl = MakeFlexibleTable2Cols(rows: 2, labelPercent: DriverIfLabelPercent, comboPercent: DriverIfEditorPercent);
        tl.Padding = new Padding(8);

        var lIf = MakeFlexibleFieldLabel(ifRow.Name, LabelGapDefault);
        var cbProfile = MakeFlexibleCombo();

        // The profile list comes from the catalog filtered by developer mode and driver firmware
        // code, with duplicates removed by ordinal comparison.
        var profileItems = DriverInterfaceProfileCatalog.GetVisibleProfileItems(_scanCtx.IsDeveloperMode, _scanCtx.DriverFirmCode);
        var resistRead = DriverInterfaceProfileCatalog.ResolveProfileForRead(ReadRowInt(ifRow), ReadRowInt(opRow), out _);

        var items = profileItems.Distinct(StringComparer.Ordinal).ToList();
        // The profile resolved from the current values is appended when it is not among the
        // visible ones, so Sync can still select it by name.
        if (!string.IsNullOrWhiteSpace(resistRead.DisplayName) && !items.Contains(resistRead.DisplayName, StringComparer.Ordinal))
            items.Add(resistRead.DisplayName);

        cbProfile.DataSource = items;

        var tlRow = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 1,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        tlRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        tlRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        tlRow.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var cbSource = MakeFlexibleCombo(rightMargin: 6);
        var sourceOpts = BindComboOptions(cbSource, ParameterEditorDefinitionCatalog_Fw300.GetOperationModeCommandSourceOptions(ref _scanCtx));

        var cbMethod = MakeFlexibleCombo();
        var methodOpts = BindComboOptions(cbMethod, ParameterEditorDefinitionCatalog_Fw300.GetOperationModeControlMethodOptions());

        // The context is created before the handlers, so the profile handler can call Sync on it
        // right after pending the new values.
        var linkedCtx = new DriverInterfaceLinkedContext(this, cbProfile, cbSource, sourceOpts, cbMethod, methodOpts);

        cbProfile.SelectedIndexChanged += (_, _) =>
        {
            if (_updating)
                return;

            // The profile is looked up by its display text, so an empty or unknown text writes
            // nothing.
            var name = (cbProfile.Text ?? "").Trim();
            if (name.Length == 0)
                return;
            if (!DriverInterfaceProfileCatalog.TryGetProfileByDisplayName(name, out var prof))
                return;

            // The method is taken from the method combo if it has a selection, otherwise from the
            // decoded current mode value.
            var prev = OperationModeCodec.Decode(ReadRowInt(opRow));
            var method = prev.ControlMethod;

            if (cbMethod.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption mo)
                method = (ControlMethod)mo.Value;

            // A locking profile writes its default mode; other profiles always write the internal
            // command source with the kept method.
            var op = prof.LockCommandAndMethod
                ? prof.DefaultMode
                : new OperationModeSetting(CommandSource.InternalCommand, method);

            SetRowValues(
            [
                (ifRow, prof.HighInterface.ToString(CultureInfo.InvariantCulture)),
                (opRow, OperationModeCodec.Encode(op).ToString(CultureInfo.InvariantCulture))
            ]);

            // Sync re-reads the pending values to update the method combo and its lock state. It
            // runs under _updating, so it does not trigger this handler again.
            linkedCtx.Sync();
        };

        cbMethod.SelectedIndexChanged += (_, _) =>
        {
            if (_updating)
                return;
            // The method combo writes nothing while disabled, e.g. while a locking profile is
            // selected.
            if (!cbMethod.Enabled)
                return;
            if (cbMethod.SelectedItem is not ParameterEditorDefinitionCatalog_Fw300.ComboOption mo)
                return;
            var name = (cbProfile.Text ?? "").Trim();
            if (name.Length == 0)
                return;
            if (!DriverInterfaceProfileCatalog.TryGetProfileByDisplayName(name, out var prof))
                return;

            var op = prof.LockCommandAndMethod
                ? prof.DefaultMode
                : new OperationModeSetting(CommandSource.InternalCommand, (ControlMethod)mo.Value);

            SetRowValues(
            [
                (ifRow, prof.HighInterface.ToString(CultureInfo.InvariantCulture)),
                (opRow, OperationModeCodec.Encode(op).ToString(CultureInfo.InvariantCulture))
            ]);
        };

        tlRow.Controls.Add(cbSource, 0, 0);
        tlRow.Controls.Add(cbMethod, 1, 0);

        tl.Controls.Add(lIf, 0, 0);
        tl.Controls.Add(cbProfile, 1, 0);
        tl.Controls.Add(MakeFlexibleFieldLabel(opRow.Name, LabelGapDefault), 0, 1);
        tl.Controls.Add(tlRow, 1, 1);

        root = tl;
        ctx = linkedCtx;
        return true;
    }

    private bool BuildLinkedComboGroup_Common(int[] canonicals, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        int leftGap = 8;
        int rightGap = 2;
        // The label column is sized from the widest resolved title in the group, so the rows
        // align.
        int labelColumnWidth = ComputeLinkedLabelColumnWidth(canonicals, leftGap, rightGap);

        var tl = MakeTable2Cols(canonicals.Length, labelColumnWidth, CompactComboW);

        var binds = new List<(int cno, ComboBox cb, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)>();

        for (int ci = 0; ci < canonicals.Length; ci++)
        {
            int cno = canonicals[ci];
            // If any member lacks a combo definition, the whole group is abandoned, so a partial
            // group is never shown.
            if (!TryGetLinkedComboGroup(cno, out var def))
            {
                root = CreateBodyRoot();
                ctx = EmptyContext.Instance;
                return false;
            }

            var l = MakeFieldLabel(def.Title, 2, labelColumnWidth, 8);
            var cb = MakeCombo(CompactComboW);
            cb.DropDownWidth = 520;

            var opts = BindComboOptions(cb, def.Options);

            cb.SelectedIndexChanged += (_, _) =>
            {
                if (_updating)
                    return;

                // Proposals start from every member's committed value, with missing or unparsable
                // rows read as 0. The changed combo then overrides its own entry.
                var proposed = new Dictionary<int, int>();
                foreach (var t in canonicals)
                {
                    _ = TryParseInt(ResolveRow(t)?.Value, out int v);
                    proposed[t] = v;
                }

                if (cb.SelectedItem is not ParameterEditorDefinitionCatalog_Fw300.ComboOption changed)
                    return;

                proposed[cno] = changed.Value;

                // 113/114/115/116: DIN0-3 Input Mode (FW000 only)
                if (IsFw000 && canonicals.SequenceEqual([113, 114, 115, 116]))
                {
                    int i113 = proposed[113];
                    int i114 = proposed[114];
                    int i115 = proposed[115];
                    int i116 = proposed[116];
                    // On FW000, the codec adjusts the four DIN modes against each other, given
                    // which one changed, before anything is pended.
                    ParameterEditorDefinitionCatalog_FW000.ParamCodec_Fw000.NormalizeDinModeMutualExclusion(cno, ref i113, ref i114, ref i115, ref i116);
                    proposed[113] = i113;
                    proposed[114] = i114;
                    proposed[115] = i115;
                    proposed[116] = i116;
                }

                var rowValues = new List<(ParameterRowVm, string)>();
                foreach (var canonicalNo in canonicals)
                {
                    var row = ResolveRow(canonicalNo);
                    if (row is not null)
                        rowValues.Add((row, proposed[canonicalNo].ToString(CultureInfo.InvariantCulture)));
                }

                // All members are pended in one call, so adjusted neighbours are applied together
                // with the changed row. Members the resolver does not know are left out.
                SetRowValues(rowValues);
            };

            binds.Add((cno, cb, opts));

            tl.Controls.Add(l, 0, ci);
            tl.Controls.Add(cb, 1, ci);
        }

        dev.Controls.Add(tl);
        ctx = new LinkedComboGroupContext(this, binds);

        return true;
    }

    /// <summary>AbsMotorType の分類等、単一セレクタ（ComboGroup）。保存時は Value をそのまま書く。</summary>
    private bool BuildComboGroup_Common(ParameterEditorDefinitionCatalog_Fw300.ComboGroup def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();
        bool hasTitle = !string.IsNullOrWhiteSpace(def.Title);

        // Without a title, the combo sits in the second column beside an empty auto-sized label,
        // so both layouts share the same two-column shape.
        if (!hasTitle)
        {
            var tlOnly = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Top,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = new Padding(8)
            };
            tlOnly.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlOnly.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlOnly.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var cbOnly = MakeFlexibleCombo();
            cbOnly.DropDownWidth = 520;
            var optsOnly = BindComboOptions(cbOnly, def.Options);

            cbOnly.SelectedIndexChanged += (_, _) =>
            {
                if (_updating) return;
                if (cbOnly.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption opt)
                    SetRowValue(opt.Value.ToString(CultureInfo.InvariantCulture));
            };

            tlOnly.Controls.Add(new Label { AutoSize = true, Margin = Padding.Empty }, 0, 0);
            tlOnly.Controls.Add(cbOnly, 1, 0);
            dev.Controls.Add(tlOnly);

            root = dev;
            ctx = new ComboContext(cbOnly, optsOnly);
            return true;
        }

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Top,
            ColumnCount = 2,
            RowCount = 1,
            Margin = Padding.Empty,
            Padding = new Padding(8)
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var cb = MakeFlexibleCombo();
        cb.DropDownWidth = 520;
        var opts = BindComboOptions(cb, def.Options);

        cb.SelectedIndexChanged += (_, _) =>
        {
            if (_updating) return;
            if (cb.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption opt)
                SetRowValue(opt.Value.ToString(CultureInfo.InvariantCulture));
        };

        var l = new Label
        {
            Text = ResolveParamInfoKeyOrLiteral(def.Title),
            AutoSize = true,
            TextAlign = ContentAlignment.MiddleLeft,
            Margin = new Padding(0, 6, 10, 6)
        };

        tl.Controls.Add(l, 0, 0);
        tl.Controls.Add(cb, 1, 0);

        dev.Controls.Add(tl);

        ctx = new ComboContext(cb, opts);
        return true;
    }

    private bool BuildDiscreteNumericEditor_Fw300(ParameterEditorDefinitionCatalog_Fw300.DiscreteNumericEditor def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = 1,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110f));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        // Allowed values are de-duplicated and sorted, with {1} as the fallback, because snapping
        // walks neighbours by index and the numeric range is taken from the minimum and maximum.
        int[] allowed = (def.AllowedValues ?? Array.Empty<int>()).Distinct().OrderBy(x => x).ToArray();
        if (allowed.Length == 0)
            allowed = new[] { 1 };

        int min = allowed.Min();
        int max = allowed.Max();

        // The control spans the smallest to the largest allowed value with step 1; values in
        // between are reached only through snapping.
        var nud = new NumericUpDown
        {
            Minimum = min,
            Maximum = max,
            DecimalPlaces = 0,
            Increment = 1,
            Width = 90,
            Margin = Padding.Empty
        };

        var lbl = new Label
        {
            AutoSize = true,
            Text = ResolveParamInfoKeyOrLiteral(def.UnitLabel ?? ""),
            Margin = new Padding(6, 6, 0, 0)
        };

        var cx = new DiscreteNumericContext(allowed, nud);

        nud.ValueChanged += (_, _) =>
        {
            if (_updating) return;
            // Only user changes reported by the context write. The context's own snaps and loads
            // are ignored, and the snapped value, not the typed one, becomes pending.
            if (cx.TrySnapUserChange(out int snapped))
                SetRowValue(snapped.ToString(CultureInfo.InvariantCulture));
        };

        tl.Controls.Add(nud, 0, 0);
        tl.Controls.Add(lbl, 1, 0);
        dev.Controls.Add(tl);

        ctx = cx;
        return true;
    }

    private bool BuildCheckGroup_Common(ParameterEditorDefinitionCatalog_Fw300.CheckGroup def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        var checks = new List<CheckBox>(def.Options.Count);

        // AllowedEventMask は 9 ビットのときだけ幅を均等割り（3 列）にし、
        // それ以外の CheckGroup はこれまでどおり FlowLayoutPanel（折り返し）とする。
        if (def.Options.Count == 9)
        {
            // Nine options get an equal three-by-three grid filled row by row: option i goes to
            // column i % 3, row i / 3.
            var table = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 3,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            for (int r = 0; r < 3; r++)
                table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            for (int i = 0; i < def.Options.Count; i++)
            {
                var opt = def.Options[i];

                var cb = new CheckBox
                {
                    AutoSize = true,
                    Text = ResolveParamInfoKeyOrLiteral(opt.Label),
                    Tag = opt.Mask,
                    Margin = new Padding(0, 0, 12, 8)
                };

                cb.CheckedChanged += Handler;
                checks.Add(cb);
                table.Controls.Add(cb, i % 3, i / 3);
            }

            dev.Controls.Add(table);

            ctx = new CheckContext(checks);
            return true;
        }
        else
        {
            {
                var fp = new FlowLayoutPanel
                {
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    WrapContents = true,
                    // NOTE: FlowLayoutPanel に AutoScroll を有効にすると
                    // 自身が仮想スクロール領域を持ってしまい、親側の縦中央寄せ計算
                    // （Height < viewport）の判定・センタリング位置を崩す。
                    AutoScroll = false,
                    Margin = Padding.Empty,
                    Padding = Padding.Empty
                };

                foreach (var opt in def.Options)
                {
                    var cb = new CheckBox
                    {
                        AutoSize = true,
                        Text = ResolveParamInfoKeyOrLiteral(opt.Label),
                        Tag = opt.Mask
                    };

                    cb.CheckedChanged += Handler;
                    checks.Add(cb);
                    fp.Controls.Add(cb);
                }

                dev.Controls.Add(fp);
            }
        }

        ctx = new CheckContext(checks);

        void Handler(object? _, EventArgs __)
        {
            if (_updating) return;

            // The value is the OR of every checked box's mask, so bits not owned by any box are
            // always written as 0.
            int acc = 0;
            foreach (var c in checks)
            {
                if (c.Checked && c.Tag is int m) acc |= m;
            }
            SetRowValue(acc.ToString(CultureInfo.InvariantCulture));
        }

        return true;
    }

    private bool BuildBitFieldComposite_Common(int canonicalNo, ParameterEditorDefinitionCatalog_Fw300.BitFieldComposite def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        // No.0 は MC-300（DriverModelNo 20）で予約 bit（bit3-5）を常に 0 に保つ
        bool fixMc300MotorType = (canonicalNo == 0 && _scanCtx.DriverModelNo == 20);

        // 2列レイアウトが要求された場合（例：No.400 user factor 1/2）
        if (def.TwoColumnSplitIndex is int split && split > 0 && split < def.Groups.Count)
        {
            // Groups before the split index fill the left column pair and the rest fill the right,
            // so the table needs as many rows as the longer side. Five groups split at 2 need 3
            // rows.
            int leftCount = split;
            int rightCount = def.Groups.Count - split;
            int rows = Math.Max(leftCount, rightCount);

            const int labelW = 120;
            int comboW = 120;
            const int gap = 2;
            int interColGap = 0;
            // No.400 uses narrower combos and a 12 px gap after the left combo column.
            if (canonicalNo == 400)
            {
                comboW = 100;
                interColGap = 12;
            }

            var tl = MakeSplitTable4Cols(rows, labelW, comboW);

            var binds = new List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.BitFieldGroup g, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)>();

            for (int r = 0; r < rows; r++)
            {
                if (r < leftCount)
                    AddRow(colLabel: 0, colCombo: 1, r, def.Groups[r]);

                if (r < rightCount)
                    AddRow(colLabel: 2, colCombo: 3, r, def.Groups[split + r]);
            }

            void AddRow(int colLabel, int colCombo, int row, ParameterEditorDefinitionCatalog_Fw300.BitFieldGroup g)
            {
                var l = MakeFieldLabel(g.Title, gap, labelW);
                var cb = MakeCombo(comboW, rightMargin: colCombo == 1 ? interColGap : 0);
                var opts = BindComboOptions(cb, g.Options);

                void Handler(object? _, EventArgs __)
                {
                    if (_updating) return;
                    if (_row is null) return;

                    // The base value is the pending one when present, so changing two groups
                    // before Apply keeps both changes. When the MC-300 reserved-bit rule applies,
                    // those bits are cleared before and after composing.
                    _ = TryParseInt(_hasPending && _pendingRows.TryGetValue(_row, out var pend) ? pend : _row.Value, out int orgRaw);
                    orgRaw = ClearMc300ReservedBits(fixMc300MotorType, orgRaw);

                    int selValue = 0;
                    if (cb.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption opt)
                        selValue = opt.Value;

                    // Only the group's mask is replaced: base 0x15, mask 0x30, shift 4 and option
                    // 2 give (0x15 & ~0x30) | 0x20 = 0x25. No selection writes 0 into the field.
                    int maskedToSet = (orgRaw & ~g.Mask) | ((selValue << g.Shift) & g.Mask);
                    maskedToSet = ClearMc300ReservedBits(fixMc300MotorType, maskedToSet);
                    SetRowValue(maskedToSet.ToString(CultureInfo.InvariantCulture));
                }

                cb.SelectedIndexChanged += Handler;

                binds.Add((cb, g, opts));

                tl.Controls.Add(l, colLabel, row);
                tl.Controls.Add(cb, colCombo, row);
            }

            dev.Controls.Add(tl);
            root = dev;
            ctx = new BitFieldContext(fixMc300MotorType, binds);
            return true;
        }

        // No.0 / No.115 は項目名とコンボの間隔を 2px に詰める
        int gap2 = (canonicalNo == 0 || canonicalNo == 115) ? 2 : LabelGapDefault;
        // No.0 and No.115 get a 2 px label gap. No.0 also gets tighter vertical padding and a 4 px
        // band above and below the table.
        int labelVPad = canonicalNo == 0 ? 4 : 6;
        int comboVPad = canonicalNo == 0 ? 1 : 2;

        var tl2 = MakeTable2Cols(def.Groups.Count, LabelW, ComboW);
        if (canonicalNo == 0)
            tl2.Padding = new Padding(0, 4, 0, 4);

        var binds2 = new List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.BitFieldGroup g, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)>();

        for (int r = 0; r < def.Groups.Count; r++)
        {
            var g = def.Groups[r];

            var l = MakeFieldLabel(g.Title, gap2, LabelW, 0, labelVPad);
            var cb = MakeCombo(ComboW, 0, comboVPad);
            var opts = BindComboOptions(cb, g.Options);

            void Handler(object? _, EventArgs __)
            {
                if (_updating) return;
                if (_row is null) return;

                _ = TryParseInt(_hasPending && _pendingRows.TryGetValue(_row, out var pend) ? pend : _row.Value, out int org);
                org = ClearMc300ReservedBits(fixMc300MotorType, org);

                int selValue = 0;
                if (cb.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption opt)
                    selValue = opt.Value;

                int maskedToSet = (org & ~g.Mask) | ((selValue << g.Shift) & g.Mask);
                maskedToSet = ClearMc300ReservedBits(fixMc300MotorType, maskedToSet);
                SetRowValue(maskedToSet.ToString(CultureInfo.InvariantCulture));
            }

            cb.SelectedIndexChanged += Handler;
            binds2.Add((cb, g, opts));

            tl2.Controls.Add(l, 0, r);
            tl2.Controls.Add(cb, 1, r);
        }

        dev.Controls.Add(tl2);
        root = dev;
        ctx = new BitFieldContext(fixMc300MotorType, binds2);
        return true;
    }

    private bool BuildAdditiveComposite_Common(int canonicalNo, ParameterEditorDefinitionCatalog_Fw300.AdditiveComposite def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        int fieldCount = def.Fields.Count;
        var fields = new List<(ComboBox cb, ParameterEditorDefinitionCatalog_Fw300.AdditiveField f, List<ParameterEditorDefinitionCatalog_Fw300.ComboOption> opts)>(fieldCount);

        // 2列レイアウトが要求された場合（例：No.102 相対座標軸演算用制御スイッチ）
        if (def.TwoColumnSplitIndex is int split && split > 0 && split < fieldCount)
        {
            // Same split rule as the bit-field editor. No.102 gets its own column widths,
            // including a wider right label column, and a 12 px gap after the left combos.
            int leftCount = split;
            int rightCount = fieldCount - split;
            int rows = Math.Max(leftCount, rightCount);

            const int gap = 2;

            int lLabelW = 120;
            int lComboW = 120;
            int rLabelW = 120;
            int rComboW = 120;
            int interColGap = 0;
            if (canonicalNo == 102)
            {
                lLabelW = 110;
                lComboW = 120;
                rLabelW = 170;
                rComboW = 120;
                interColGap = 12;
            }

            var tl = MakeSplitTable4Cols(rows, lLabelW, lComboW, rightLabelW: rLabelW, rightComboW: rComboW);

            for (int r = 0; r < leftCount; r++)
                AddAdditiveRow(colLabel: 0, colCombo: 1, r, def.Fields[r], lLabelW, lComboW);

            for (int r = 0; r < rightCount; r++)
                AddAdditiveRow(colLabel: 2, colCombo: 3, r, def.Fields[split + r], rLabelW, rComboW);

            void AddAdditiveRow(int colLabel, int colCombo, int row, ParameterEditorDefinitionCatalog_Fw300.AdditiveField f, int labelW, int comboW)
            {
                var l = MakeFieldLabel(f.Title, gap, labelW);

                // Only the left combo column (colCombo==1) uses interColGap
                var cb = MakeCombo(comboW, rightMargin: colCombo == 1 ? interColGap : 0);
                var opts = BindComboOptions(cb, f.Options);

                fields.Add((cb, f, opts));

                cb.SelectedIndexChanged += (_, _) =>
                {
                    if (_updating) return;
                    // The stored value is the sum of the selected options across all fields: 10
                    // and 2 give 12. Fields without a selection add nothing.
                    int sum = 0;
                    foreach (var k in fields)
                    {
                        if (k.cb.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption opt)
                            sum += opt.Value;
                    }
                    SetRowValue(sum.ToString(CultureInfo.InvariantCulture));
                };

                tl.Controls.Add(l, colLabel, row);
                tl.Controls.Add(cb, colCombo, row);
            }

            dev.Controls.Add(tl);

            root = dev;
            ctx = new AdditiveContext(def, fields);
            return true;
        }

        // No.100 gets a 2 px label gap; every other single-column additive editor uses the default
        // gap.
        int gap2 = (canonicalNo == 100) ? 2 : LabelGapDefault;

        var tl2 = MakeTable2Cols(fieldCount, LabelW, ComboW);

        for (int i = 0; i < fieldCount; i++)
        {
            var f = def.Fields[i];

            var l = MakeFieldLabel(f.Title, gap2, LabelW);
            var cb = MakeCombo(ComboW);
            var opts = BindComboOptions(cb, f.Options);

            fields.Add((cb, f, opts));

            cb.SelectedIndexChanged += (_, _) =>
            {
                if (_updating) return;
                int sum = 0;
                foreach (var k in fields)
                {
                    if (k.cb.SelectedItem is ParameterEditorDefinitionCatalog_Fw300.ComboOption opt)
                        sum += opt.Value;
                }
                SetRowValue(sum.ToString(CultureInfo.InvariantCulture));
            };

            tl2.Controls.Add(l, 0, i);
            tl2.Controls.Add(cb, 1, i);
        }

        dev.Controls.Add(tl2);

        root = dev;
        ctx = new AdditiveContext(def, fields);
        return true;
    }

    private bool BuildMotorModelEditor(ParameterEditorDefinitionCatalog_Fw300.MotorModelEditor def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = 1,
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            Dock = DockStyle.Top
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, Mc300AbsLabelPercent));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, Mc300AbsComboPercent));

        // Series and size option values are strings parsed as invariant integers when the editor
        // is built; a non-integer throws at that point.
        var seriesItems = def.Series.Options
            .Select(o => new MotorComboItem(o.Label, int.Parse(o.Value, CultureInfo.InvariantCulture)))
            .ToList();

        var sizeItems = def.Size.Options
            .Select(o => new MotorComboItem(o.Label, int.Parse(o.Value, CultureInfo.InvariantCulture)))
            .ToList();

        var cbSeries = MakeFlexibleCombo();
        cbSeries.DataSource = seriesItems;
        cbSeries.DisplayMember = nameof(MotorComboItem.Label);
        cbSeries.ValueMember = nameof(MotorComboItem.Value);

        var cbSize = MakeFlexibleCombo();
        cbSize.DataSource = sizeItems;
        cbSize.DisplayMember = nameof(MotorComboItem.Label);
        cbSize.ValueMember = nameof(MotorComboItem.Value);

        // A value is written only when both combos have a selection.
        void Handler(object? _, EventArgs __)
        {
            if (_updating) return;
            if (cbSeries.SelectedItem is not MotorComboItem s) return;
            if (cbSize.SelectedItem is not MotorComboItem z) return;

            // Series -1 writes the definition's no-data value regardless of size.
            if (s.Value == -1)
            {
                SetRowValue(def.NoDataValue.ToString(CultureInfo.InvariantCulture));
                return;
            }

            // Other combinations are looked up in the map. A series and size pair with no entry
            // writes nothing and leaves the pending state as it was.
            var key = new ParameterEditorDefinitionCatalog_Fw300.MotorModelKey(s.Value, z.Value);
            if (def.Map.TryGetValue(key, out int v))
                SetRowValue(v.ToString(CultureInfo.InvariantCulture));
        }

        cbSeries.SelectedIndexChanged += Handler;
        cbSize.SelectedIndexChanged += Handler;

        tl.Controls.Add(cbSeries, 0, 0);
        tl.Controls.Add(cbSize, 1, 0);

        dev.Controls.Add(tl);

        ctx = new MotorModelContext(def, cbSeries, cbSize, seriesItems, sizeItems);
        return true;
    }

    private bool BuildPowerOfTwoEditor_Fw300(ParameterEditorDefinitionCatalog_Fw300.PowerOfTwoEditor def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = 2,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Mc300AbsLabelPercent));
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200f));

        // 単位表記（パルス値）は数値入力の下の行に表示する
        string bitText = ResolveUiTextKeyOrLiteral(nameof(UiText.ParameterUiEditorHost_Bit));
        string pulseFmt = ResolveUiTextKeyOrLiteral(nameof(UiText.ParameterUiEditorHost_Pulse_Format));

        var lbl0 = new Label { AutoSize = true, Text = bitText, Margin = new Padding(0, 6, LabelGapDefault, 6) };
        var nud = new NumericUpDown
        {
            Minimum = def.MinBit,
            Maximum = def.MaxBit,
            Width = 120,
            Margin = Padding.Empty
        };

        // The pulse label starts from the control's initial value and is updated on each user
        // change together with the pending value.
        var lbl = new Label { AutoSize = true, Text = string.Format(CultureInfo.InvariantCulture, pulseFmt, ComputePow2EditorValue(def, (int)nud.Value)), Margin = new Padding(0, 6, 0, 0) };

        void Handler(object? _, EventArgs __)
        {
            if (_updating) return;
            int bit = (int)nud.Value;
            // The bit count chosen in the control is converted to the stored value, e.g. bit 10
            // pends '1024' when the saturation value is at least that.
            int v = ComputePow2EditorValue(def, bit);
            lbl.Text = string.Format(CultureInfo.InvariantCulture, pulseFmt, v);
            SetRowValue(v.ToString(CultureInfo.InvariantCulture));
        }

        nud.ValueChanged += Handler;

        tl.Controls.Add(lbl0, 0, 0);
        tl.Controls.Add(nud, 1, 0);
        tl.Controls.Add(lbl, 1, 1);

        dev.Controls.Add(tl);

        ctx = new Pow2Context(def, nud, lbl, pulseFmt);
        return true;
    }

    private static int ComputePow2EditorValue(ParameterEditorDefinitionCatalog_Fw300.PowerOfTwoEditor def, int bit)
    {
        // Bit 0 stores 0 instead of 1 only when the definition says so; every other bit goes
        // through Pow2 with the definition's saturation.
        if (def.ZeroBitMeansZero && bit == 0) return 0;
        return Pow2(bit, def.SaturateValue);
    }

    private bool BuildInterfaceEditor_Fw300(ParameterEditorDefinitionCatalog_Fw300.InterfaceEditor def, out Control root, out IEditorContext ctx)
    {
        var dev = root = CreateBodyRoot();

        var tl = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 1,
            RowCount = 2,
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            Dock = DockStyle.Top
        };
        tl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        tl.RowStyles.Add(new RowStyle(SizeType.AutoSize));

        var cb = MakeFlexibleCombo();

        // Whether the bus toggle is offered depends on the scan context. When it is not, the
        // toggle stays hidden and only single values are written.
        bool showBus = ParameterEditorDefinitionCatalog_Fw300.SupportsHighInterfaceBus(ref _scanCtx);

        var chkBus = new CheckBox
        {
            AutoSize = true,
            Text = ResolveParamInfoKeyOrLiteral(def.BusToggleLabel),
            Margin = new Padding(0, 6, 0, 0),
            Visible = showBus,
            Checked = false
        };

        // The combo is bound to a new list of the options, and InterfaceContext receives the same
        // list, so both use the same indices.
        var opts = def.Options.ToList();
        cb.DataSource = opts;
        cb.DisplayMember = nameof(ParameterEditorDefinitionCatalog_Fw300.InterfaceOption.Label);

        void ApplyInterface()
        {
            if (_updating) return;
            if (cb.SelectedItem is not ParameterEditorDefinitionCatalog_Fw300.InterfaceOption io) return;

            // Each interface option maps to two stored values; the multi value is used only when
            // the toggle is visible and checked.
            int valueToSet = (showBus && chkBus.Checked) ? io.ValueMulti : io.ValueSingle;
            SetRowValue(valueToSet.ToString(CultureInfo.InvariantCulture));
        }

        cb.SelectedIndexChanged += (_, _) => ApplyInterface();
        chkBus.CheckedChanged += (_, _) => ApplyInterface();

        tl.Controls.Add(cb, 0, 0);
        tl.Controls.Add(chkBus, 0, 1);

        dev.Controls.Add(tl);

        ctx = new InterfaceContext(cb, chkBus, opts, showBus);
        return true;
    }

    private interface IEditorContext
    {
        void Load(string value);
        /// <summary>
        /// The default Sync does nothing. A context overrides it when it needs to reapply state
        /// after ApplyCanEdit or after its own edits.
        /// </summary>
        void Sync() { }
    }

    private sealed class EmptyContext : IEditorContext
    {
        /// <summary>
        /// One shared instance stands for no editor; UpdateConfirmVisibility compares against it by
        /// reference.
        /// </summary>
        public static readonly EmptyContext Instance = new();
        public void Load(string value) { }
    }
}
