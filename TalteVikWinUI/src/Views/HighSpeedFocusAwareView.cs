/*
 * Shows a warning box once per view when high-speed operation is active and the operator interacts
 * with that view. HighSpeedFocusAwareView sends its own Enter, Activated and GotFocus overrides,
 * plus focus and mouse events from hooked child controls, to one HighSpeedFocusWarning, asking
 * IsHighSpeedActive on each call. HighSpeedFocusWarning keeps the once-only flag and the last
 * reported state for off-to-on changes. It also suppresses focus-triggered display from
 * ArmExplicitOpenSuppress until ShowOnExplicitOpen.
 */
using TalteVik.WinUI.Themes;
using System.ComponentModel;
using TalteVik.Domain.Language;

namespace TalteVik.WinUI.Views;

/// <summary>
/// “高速運用”警告（1回のみ）を
/// - HighSpeedController.Enabled が false→true になったとき
/// - かつ operator view がアクティブ化されたとき（フォーカス in）
/// に表示する。
/// </summary>
public class HighSpeedFocusAwareView : DockChildBase
{
    /// <summary>
    /// 各 operator view（XpParamView 等）が「自分の HS 状態」を返す。
    /// </summary>
    protected virtual bool IsHighSpeedActive => false;

    /// <summary>
    /// この View の高速運用警告（1回のみ）を管理する。
    /// </summary>
    private protected readonly HighSpeedFocusWarning FocusWarning = new HighSpeedFocusWarning();

    /// <summary>
    /// c と子孫コントロール（後から追加されるものも含む）のフォーカス/マウス操作で警告判定するようフックする。
    /// </summary>
    protected void HookFocusEventsRecursively(Control c)
    {
        // Guards against a null control arriving through ControlAdded.
        if (c == null) return;

        c.GotFocus += HsFocusWarning_AnyInteraction;
        c.Enter += HsFocusWarning_AnyInteraction;

        c.MouseDown += HsFocusWarning_AnyMouseDown;

        // Controls added later are hooked along with their descendants, while the loop below hooks
        // those already present.
        c.ControlAdded += (_, e) => HookFocusEventsRecursively(e.Control);

        foreach (Control child in c.Controls)
            HookFocusEventsRecursively(child);
    }

    private void HsFocusWarning_AnyInteraction(object? sender, EventArgs e)
    {
        // Exceptions are swallowed so a failure in the warning never disturbs focus or mouse
        // handling.
        try { FocusWarning.HandleFocusEntered(this.IsHighSpeedActive, this); }
        catch { /* ignore */ }
    }

    private void HsFocusWarning_AnyMouseDown(object? sender, MouseEventArgs e)
    {
        try { FocusWarning.HandleFocusEntered(this.IsHighSpeedActive, this); }
        catch { /* ignore */ }
    }

    protected override void OnEnter(EventArgs e)
    {
        base.OnEnter(e);
        // Every entry point calls the same method, and after the first display the once flag turns
        // repeated calls into no-ops.
        try { FocusWarning.HandleFocusEntered(this.IsHighSpeedActive, this); }
        catch { }
    }

    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
        try { FocusWarning.HandleFocusEntered(this.IsHighSpeedActive, this); }
        catch { }
    }

    protected override void OnGotFocus(EventArgs e)
    {
        base.OnGotFocus(e);
        try { FocusWarning.HandleFocusEntered(this.IsHighSpeedActive, this); }
        catch { }
    }
}

/// <summary>
/// “HighSpeedOperationUnstable” を1回だけ表示する共通コンポーネント。
///
/// 使い方（各 view / MainForm 側）:
/// 1) ctor: hsc.EnabledChanged += ... で HandleStateChanged を呼ぶ
/// 2) Activated / Enter / GotFocus で HandleFocusEntered を呼ぶ
/// </summary>
internal sealed class HighSpeedFocusWarning
{
    /// <summary>
    /// Set to true when the warning is shown and never reset, so each instance warns at most once.
    /// </summary>
    private bool _shownOnce;
    /// <summary>
    /// Updated only by HandleStateChanged, and focus events leave it untouched.
    /// </summary>
    private bool _prevActive;

    // 明示オープン直後のフォーカス起因表示を抑止するためのフラグ
    private bool _suppressFocus;

    /// <summary>
    /// 状態変更タイミングで呼ぶ（常設FocusTimerに依存しない発火点）。
    /// containsFocus は owner が permanent focus を持っている状態か。
    /// </summary>
    public void HandleStateChanged(bool hsActive, bool containsFocus, Control owner)
    {
        bool wasPrev = _prevActive;
        _prevActive = hsActive;

        // OFF→ON かつ owner がフォーカスを持っているときだけ表示判定する
        if (wasPrev == false && hsActive && containsFocus)
        {
            TryShowFocus(hsActive, owner);
        }
    }

    /// <summary>
    /// Control フォーカス取得直後（GotFocus/Enter/KeyDown など）に呼ぶ。
    /// 連打しても 1 回だけ出る。
    /// </summary>
    public void HandleFocusEntered(bool hsActive, Control owner)
    {
        TryShowFocus(hsActive, owner);
    }

    /// <summary>
    /// ビュー表示（Show/AddContent など）をこれから行うことをマークする。
    /// </summary>
    public void ArmExplicitOpenSuppress()
    {
        // Stays true until ShowOnExplicitOpen runs, and blocks every focus-triggered display in
        // the meantime.
        _suppressFocus = true;
    }

    /// <summary>
    /// ビュー表示（Show/AddContent など）の呼び出し直後／UI安定後に呼ぶ。
    /// </summary>
    public void ShowOnExplicitOpen(bool hsActive, Control owner)
    {
        try
        {
            if (!hsActive) return;
            if (owner == null || owner.IsDisposed) return;
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;

            // The explicit path does not check _shownOnce, so it can show again, and it sets the
            // flag so focus events will not repeat it.
            _shownOnce = true;
            ShowMessageBox(owner);
        }
        finally
        {
            // Runs on every path, including the early returns, so suppression always ends here.
            _suppressFocus = false;
        }
    }

    private void TryShowFocus(bool hsActive, Control owner)
    {
        // Suppression is checked first, so focus events during an explicit open neither show the
        // box nor use up the once flag.
        if (_suppressFocus) return;
        if (_shownOnce) return;
        if (!hsActive) return;
        if (owner == null || owner.IsDisposed) return;
        // Skips the box while the view runs in the designer.
        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;

        // The flag is set before the modal box, so focus events raised while it is open find it
        // already set.
        _shownOnce = true;
        ShowMessageBox(owner);
    }

    private static void ShowMessageBox(Control owner)
    {
        MessageBox.Show(
            owner,
            AppText.Warn_Control_HighSpeedOperationUnstable,
            AppText.Warn_Control_HighSpeedOperationUnstable_Title,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning);
    }
}
