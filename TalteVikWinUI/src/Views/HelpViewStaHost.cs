/*
 * Runs the startup guide and help HelpView windows on a separate background STA thread with its
 * own message loop, so callers on the main UI thread never touch those forms directly. Every
 * public call becomes an action marshaled onto that thread through a hidden invoker form. Actions
 * issued before the invoker's handle exists are queued and drained once it is ready. Each Show
 * call takes a new request id, and a later Show or Hide makes an earlier request that is still
 * warming up give up. The two views are created lazily, reused while undisposed and forgotten when
 * disposed, and Dispose closes them and ends the message loop exactly once. Under Mono the
 * invoker and views live on the calling UI thread instead, with no second message loop.
 */
#nullable enable

using System.Collections.Concurrent;
using System.Globalization;

namespace TalteVik.WinUI.Views;

/// <summary>
/// HelpView を **専用 STA スレッド** で生成・表示するためのホスト。
/// ・Forms UI と WebView2 を Form 配下に置かない
/// ・owner は IWin32Window 的に扱い、Parent/TopLevel には格納しない（Owner参照も最小化）
/// </summary>
public sealed class HelpViewStaHost : IDisposable
{
    /// <summary>
    /// Lock used only by EnsureStarted, so two racing callers cannot each start a thread.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Actions posted before the invoker handle exists wait here in FIFO order until a drain runs
    /// them on the STA thread.
    /// </summary>
    private readonly ConcurrentQueue<Action> _pending = new();

    private Thread? _thread;
    /// <summary>
    /// Created on the STA thread itself, so BeginInvoke on it runs work on that thread.
    /// </summary>
    private Control? _invoker;

    /// <summary>
    /// The view fields are read and written only inside actions running on the STA thread.
    /// </summary>
    private HelpView? _startup;
    private HelpView? _help;

    /// <summary>
    /// Flag that is 0 while live and 1 after Dispose, changed only through Interlocked.
    /// </summary>
    private int _disposed;
    /// <summary>
    /// Flag that is 1 while a drain callback is queued, so at most one drain is pending at a time.
    /// </summary>
    private int _drainPosted;
    /// <summary>
    /// Each Show call increments its counter and captures the new value, and the posted work
    /// continues only while that value is still the latest.
    /// </summary>
    private int _startupReqId;
    private int _helpReqId;

    /// <summary>
    /// 言語切替通知（任意）: 表示中だけ ReloadText。
    /// 非表示なら何もしない（必要時だけ ShowStartup内で反映）
    /// </summary>
    public void ReloadTextIfVisible()
    {
        // スレッド未起動なら「もし作られた瞬間に反映」しても意味が薄いので何もしない（最小）
        if (_thread is null) return;

        // Each view is handled in its own try, so a failure on the startup guide does not skip the
        // help window.
        PostOrQueue(() =>
        {
            try
            {
                if (_startup is { IsDisposed: false, Visible: true })
                    _startup.ReloadText();
            }
            catch { }

            try
            {
                if (_help is { IsDisposed: false, Visible: true })
                    _help.ReloadText();
            }
            catch { }
        });
    }

    /// <summary>
    /// テーマ通知（任意）: 表示中だけ ApplyTheme
    /// </summary>
    public void ApplyThemeIfVisible(TalteVik.WinUI.Themes.UiThemePalette palette)
    {
        if (_thread is null) return;

        PostOrQueue(() =>
        {
            try
            {
                if (_startup is { IsDisposed: false, Visible: true })
                    _startup.ApplyTheme(palette);
            }
            catch { }

            try
            {
                if (_help is { IsDisposed: false, Visible: true })
                    _help.ApplyTheme(palette);
            }
            catch { }
        });
    }

    /// <summary>
    /// 起動ガイドを「オーナー画面領域基準」で表示する
    /// </summary>
    /// <param name="screenPoint">オーナー画面の Screen 座標（row.Location）</param>
    /// <param name="ownerHandle">オーナーのHWND（Owner参照の代替として IWin32Window 相当で保持）</param>
    /// <param name="palette">UiPalette（Themed相当の確定値）</param>
    /// <param name="culture">表示用カルチャ（WinForms側スレッドの CurrentCulture へ反映）</param>
    /// <param name="uiCulture">表示用UIカルチャ（WinForms側スレッドの CurrentUICulture へ反映）</param>
    /// <param name="onDismiss">×押下等で非表示を確定したときのコールバック（永続化は上位へ返す）</param>
    public void ShowStartup(
        Point screenPoint,
        IntPtr ownerHandle,
        TalteVik.WinUI.Themes.UiThemePalette palette,
        CultureInfo culture,
        CultureInfo uiCulture,
        Action onDismiss)
    {
        EnsureStarted();
        int req = Interlocked.Increment(ref _startupReqId);

        PostOrQueue(() =>
        {
            if (IsDisposedCore()) return;
            _ = ShowStartupAsync();

            async Task ShowStartupAsync()
            {
                if (IsDisposedCore()) return;
                // Example: two quick ShowStartup calls capture ids 1 and 2, and when the action
                // for 1 runs the counter already reads 2, so it returns.
                if (req != Volatile.Read(ref _startupReqId)) return; // 古い要求は捨てる

                // Cultures are applied before the view is created or reloaded, so its text loads
                // under the requested culture.
                ApplyCultures(culture, uiCulture);

                // An existing view is reused, and its dismiss handler is the onDismiss passed when
                // it was first created.
                var v = EnsureStartup(onDismiss);

                // 先にシート準備（テーマ・文字）
                v.ApplyTheme(palette);
                v.ReloadText();

                // WebView2 1回目は重いことがあるので WarmUp（失敗しても致命にしない）
                await v.WarmUpOnceAsync(timeoutMs: 5000).ConfigureAwait(true);

                // Checked again after the await, because a HideStartup or a newer ShowStartup may
                // have bumped the counter during warm-up.
                if (req != Volatile.Read(ref _startupReqId)) return;

                v.ShowAtScreenPoint(screenPoint, ownerHandle);
            }
        });
    }

    /// <summary>
    /// 起動ガイドを refreshTarget 画面基準に追従させる（最小MVPでは SizeChanged で呼ばれる）
    /// </summary>
    public void UpdateStartupPosition(Point screenPoint)
    {
        if (_thread is null) return;

        PostOrQueue(() =>
        {
            var v = _startup;
            if (v is null || v.IsDisposed || !v.Visible) return;

            // Only a visible guide is moved, and a hidden one keeps its last position until shown
            // again.
            v.UpdatePositionFromScreenPoint(screenPoint);
        });
    }

    /// <summary>
    /// 起動ガイドを非表示（Closeしない）
    /// </summary>
    public void HideStartup()
    {
        // 古い ShowStartup 待ちの要求を無効化
        Interlocked.Increment(ref _startupReqId);

        // The counter was bumped before this check, so a pending show is cancelled even when no
        // thread is running.
        if (_thread is null) return;

        PostOrQueue(() =>
        {
            var v = _startup;
            if (v is null || v.IsDisposed) return;

            // Hidden rather than closed, so the next ShowStartup reuses the same instance.
            try { v.Hide(); } catch { }
        });
    }

    /// <summary>
    /// ヘルプを「オーナー領域の中央」に表示する
    /// </summary>
    public void ShowHelpCentered(
        Rectangle ownerBounds,
        IntPtr ownerHandle,
        TalteVik.WinUI.Themes.UiThemePalette palette,
        CultureInfo culture,
        CultureInfo uiCulture)
    {
        EnsureStarted();
        int req = Interlocked.Increment(ref _helpReqId);

        PostOrQueue(() =>
        {
            if (IsDisposedCore()) return;
            _ = ShowHelpAsync();

            async Task ShowHelpAsync()
            {
                if (IsDisposedCore()) return;
                if (req != Volatile.Read(ref _helpReqId)) return;

                ApplyCultures(culture, uiCulture);

                var v = EnsureHelp();
                v.ApplyTheme(palette);
                v.ReloadText();

                // Help is given a longer warm-up timeout than the startup guide (8000 ms versus
                // 5000 ms).
                await v.WarmUpOnceAsync(timeoutMs: 8000).ConfigureAwait(true);

                if (req != Volatile.Read(ref _helpReqId)) return;

                v.ShowCenteredIn(ownerBounds, ownerHandle);
            }
        });
    }

    /// <summary>
    /// アプリ終了時のみ（MainForm.FormClosed など）
    /// </summary>
    public void Dispose()
    {
        // Exchange returns the previous value, so only the first call continues.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        if (_thread is null) return;

        var inv = _invoker;
        if (inv is null || inv.IsDisposed || !inv.IsHandleCreated) return;

        try
        {
            // Shutdown runs on the STA thread because the forms must be closed on the thread that
            // owns them.
            inv.BeginInvoke(new Action(() =>
            {
                try { _startup?.Close(); } catch { }
                try { _help?.Close(); } catch { }

                try { _invoker?.Dispose(); } catch { }
                // Ending the message loop lets Application.Run in ThreadMain return, so the thread
                // finishes after the views are closed.
                try { Application.ExitThread(); } catch { }
            }));
        }
        catch { }
    }

    private void EnsureStarted()
    {
        if (IsDisposedCore()) return;
        // Fast path without the lock, then rechecked inside the lock.
        if (_thread is not null) return;

        lock (_gate)
        {
            if (_thread is not null) return;
            if (IsDisposedCore()) return;

            // Mono's X11 driver serves every UI thread through one connection, and a second
            // message loop takes the replies a scroll on the main thread waits for; there the
            // views live on the calling UI thread.
            if (Type.GetType("Mono.Runtime") != null)
            {
                _thread = Thread.CurrentThread;
                CreateInvoker();
                return;
            }

            // As a background thread it does not keep the process alive.
            _thread = new Thread(ThreadMain)
            {
                IsBackground = true,
                Name = "HelpView STA Host"
            };

            // The apartment state must be set before Start.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }
    }

    private void ThreadMain()
    {
        try
        {
            CreateInvoker();

            // Runs the message loop with no main form until Application.ExitThread is called on
            // this thread.
            Application.Run();
        }
        catch
        {
            // 最小MVP: 落とさない（HelpはUX補助なので握る）
        }
    }

    private void CreateInvoker()
    {
        // Messageループ用の不可視フォーム（表示しない）
        _invoker = new Form
        {
            ShowInTaskbar = false,
            FormBorderStyle = FormBorderStyle.None,
            StartPosition = FormStartPosition.Manual,
            Location = new Point(-32000, -32000),
            Size = new Size(1, 1),
            Opacity = 0
        };

        // handle を作る（Invokeを受け取れるように）
        _invoker.CreateControl();
        // Reading Handle forces its creation, and PostOrQueue and DrainPending check
        // IsHandleCreated before using the invoker.
        _ = _invoker.Handle;

        // 初回キューを流す（起動直後に積まれても処理できるように）
        try { _invoker.BeginInvoke(new Action(DrainPending)); } catch { }
    }

    private void PostOrQueue(Action action)
    {
        if (IsDisposedCore()) return;

        var inv = _invoker;
        // Once the handle exists, actions skip the queue and go straight to BeginInvoke.
        if (inv is not null && !inv.IsDisposed && inv.IsHandleCreated)
        {
            try { inv.BeginInvoke(action); } catch { }
            return;
        }

        _pending.Enqueue(action);
        // If the invoker is not ready yet this drain returns at once, and the drain posted from
        // ThreadMain picks the queued action up later.
        DrainPending();
    }

    private void DrainPending()
    {
        var inv = _invoker;
        if (inv is null || inv.IsDisposed || !inv.IsHandleCreated) return;

        // ここで例外を握り、_drainPosted を解除しないと、次のDrainがスキップされて固まる。
        if (Interlocked.Exchange(ref _drainPosted, 1) != 0) return;

        try
        {
            // The flag is cleared before dequeuing, so actions enqueued during this drain cause a
            // new drain to be posted.
            inv.BeginInvoke(new Action(() =>
            {
                // 次回 Drain を許可
                Interlocked.Exchange(ref _drainPosted, 0);

                while (_pending.TryDequeue(out var a))
                {
                    // After Dispose, the remaining queued actions are left unrun.
                    if (IsDisposedCore()) return;
                    try { a(); } catch { }
                }
            }));
        }
        catch
        {
            // BeginInvoke失敗時は解除して次回へ
            Interlocked.Exchange(ref _drainPosted, 0);
        }
    }

    private HelpView EnsureStartup(Action onDismiss)
    {
        if (_startup is { IsDisposed: false }) return _startup;

        var v = new HelpView(HelpView.GuideMode.Startup);
        v.DismissRequested += (_, __) =>
        {
            try { onDismiss(); } catch { }
        };
        v.Disposed += (_, __) =>
        {
            // The field is cleared only if it still refers to this instance, so a newer view is
            // not lost.
            if (_startup == v) _startup = null;
        };

        _startup = v;
        return v;
    }

    private HelpView EnsureHelp()
    {
        if (_help is { IsDisposed: false }) return _help;

        var v = new HelpView(HelpView.GuideMode.Help);
        v.Disposed += (_, __) =>
        {
            if (_help == v) _help = null;
        };

        _help = v;
        return v;
    }

    private static void ApplyCultures(CultureInfo culture, CultureInfo uiCulture)
    {
        // STAスレッドの CurrentCulture / UICulture を合わせる（HelpViewのresx読み込み等に影響する）
        try
        {
            // Running on the STA thread, this changes only that thread's culture and never the
            // main UI thread's.
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
        catch
        {
            // フォールバック: 変更できない期間は無視
        }

        try
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
        }
        catch
        {
            // フォールバック: 変更できない期間は無視
        }
    }

    private bool IsDisposedCore()
        => Interlocked.CompareExchange(ref _disposed, 0, 0) != 0;
}
