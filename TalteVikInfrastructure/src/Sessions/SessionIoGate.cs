/*
 * Serializes device I/O through a single-slot semaphore and keeps a reference count of streaming
 * suppressions. Callers take an I/O guard from EnterIoAsync, or from TryEnterForDisposeAsync with
 * a timeout. A depth stored in an AsyncLocal decides whether a call waits on the semaphore or only
 * raises the depth and shares the slot already held. Suppression goes through
 * SuppressStreamingCoreAsync: the first holder stops streaming and drains the transport, and the
 * guard that brings the count back to zero raises the change callback and restarts streaming.
 * Ports, transport, lease state and disposal state are read through injected delegates at each
 * call, so they may differ from one call to the next.
 */
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;

namespace TalteVik.Infrastructure.Sessions;

/// <summary>IO 栅栏 + suppression 引用计数，从 <see cref="Connect"/> 巨型 partial 中抽出。
/// 三层组合：① <see cref="EnterIoAsync"/>（应用层 IO_Mutex，支持异步重入）；② <see cref="SuppressStreamingAsync"/>
/// （低速抑制引用计数 + 深度首 1&lt;-&gt;首 0 时驱动 <see cref="StateChanged.StreamingSuppressionChanged"/>）；
/// ③ <see cref="EnterIoAndSuppressStreamingAsync"/>（应用层批量操作一把锁组合）。</summary>
internal sealed class SessionIoGate
{
    /// <summary>
    /// Initial and maximum count of one makes this a plain mutex, and only a guard created with
    /// acquiredRoot true ever releases it.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _ioMutex = new System.Threading.SemaphoreSlim(1, 1);
    /// <summary>
    /// Number of live suppression guards, changed with Interlocked. Only its transition to 1 and
    /// its return to 0 stop or resume streaming and raise the suppression callback.
    /// </summary>
    private int _suppressDepth;
    // 应用层 IO_Mutex 重入深度计数。
    // EnterIoAsync 递归持锁（ConnectDriverSession.SendSimpleCommand 等路径），
    // 此计数区分首次 Wait（真正加锁）和后续重入（仅深度 +1），
    // 避免 SemaphoreSlim 真 WaitAsync 在重入时死锁。
    // 用 AsyncLocal 让并发异步路径各自维护深度（重入仅对同一异步链条有意义）。
    private readonly System.Threading.AsyncLocal<int> _ioDepth = new System.Threading.AsyncLocal<int>();
    // 容器注入：替代原 Connect.* 静态字段与 Connect() 实例构造函数装配。
    private readonly System.Func<bool> _isDisposing;
    /// <summary>
    /// These delegates are invoked on every use rather than read once. A port or transport that is
    /// swapped or cleared later is picked up by the next call, and a null result skips that step.
    /// </summary>
    private readonly System.Func<bool> _isHighSpeedStreamingLeased;
    private readonly System.Func<IDriverPort?> _getDriverPort;
    private readonly System.Func<IDriverStreamingPort?> _getStreamingPort;
    private readonly System.Func<ICommandTransport?> _getTransport;
    private readonly System.Action<bool> _raiseStreamingSuppressionChanged;
    private readonly System.Action _wakeWorker;

    /// <summary>
    /// Every dependency is required, so a null delegate throws ArgumentNullException here rather
    /// than failing later inside a guard's dispose path.
    /// </summary>
    public SessionIoGate(
        System.Func<bool> isDisposing,
        System.Func<bool> isHighSpeedStreamingLeased,
        System.Func<IDriverPort?> getDriverPort,
        System.Func<IDriverStreamingPort?> getStreamingPort,
        System.Func<ICommandTransport?> getTransport,
        System.Action<bool> raiseStreamingSuppressionChanged,
        System.Action wakeWorker)
    {
        _isDisposing = isDisposing ?? throw new System.ArgumentNullException(nameof(isDisposing));
        _isHighSpeedStreamingLeased = isHighSpeedStreamingLeased ?? throw new System.ArgumentNullException(nameof(isHighSpeedStreamingLeased));
        _getDriverPort = getDriverPort ?? throw new System.ArgumentNullException(nameof(getDriverPort));
        _getStreamingPort = getStreamingPort ?? throw new System.ArgumentNullException(nameof(getStreamingPort));
        _getTransport = getTransport ?? throw new System.ArgumentNullException(nameof(getTransport));
        _raiseStreamingSuppressionChanged = raiseStreamingSuppressionChanged ?? throw new System.ArgumentNullException(nameof(raiseStreamingSuppressionChanged));
        _wakeWorker = wakeWorker ?? throw new System.ArgumentNullException(nameof(wakeWorker));
    }

    /// <summary>当前低速抑制引用计数是否 &gt;0（Volatile 语义，对齐原 <c>Connect._suppressDepth &gt; 0</c>）。担保：无副作用。</summary>
    public bool IsStreamingSuppressed => System.Threading.Volatile.Read(ref _suppressDepth) > 0;

    /// <summary>应用层 IO_Mutex 获取器（异步版），支持异步重入。
    /// 首次进入真正 <c>SemaphoreSlim.WaitAsync</c> 加锁并把内层深度置 1；重入仅递增深度，配合 [外层等内层] 消除交叉争用死锁。
    /// 以 <c>using var g = await _io.EnterIoAsync(ct)</c> 使用，<c>DisposeAsync</c> 中先递减深度、归零才真正释放。
    /// 构造/序列化/IO 无副作用；本类内不写行为成员用作 using 的 wrapper。
    /// 契约：
    ///   持锁范围 = [首次进入, DisposeAsync]，重入不额外加/解锁；前置 ct 可取消（首次 WaitAsync 抛 OperationCanceledException）；
    ///   重入仅深度 +1，不等锁，不会死锁；异常传播点 = 首次 WaitAsync 取消或锁已释放再 Dispose（本方法不吞异常）；
    ///   线程模型 = 应用层背景任务 / 工作线程（AsyncLocal 保证并发异步链互不影响重入深度计数）；前置无需 Connect 已连接纯本地。</summary>
    public async System.Threading.Tasks.ValueTask<System.IAsyncDisposable> EnterIoAsync(System.Threading.CancellationToken ct = default)
    {
        // Once disposing, callers get a guard that does nothing: they run without the lock, and
        // nothing is released for them.
        if (_isDisposing()) return NoopAsyncDisposable.Instance;
        int depth;
        // A failed read counts as depth 0, which sends the call down the path that waits on the
        // semaphore.
        try { depth = _ioDepth.Value; } catch { depth = 0; }
        // A positive depth is taken to mean this chain already holds the slot. The call returns
        // without waiting, and its guard is non-root, so disposing it only lowers the depth.
        if (depth > 0)
        {
            // 重入：仅递增深度，共享持有的锁
            try { _ioDepth.Value = depth + 1; } catch { }
            return new IoGateGuard(this, acquiredRoot: false);
        }
        // Cancellation is honoured only here. A cancelled wait throws OperationCanceledException
        // before the depth is set, so nothing needs undoing.
        await _ioMutex.WaitAsync(ct).ConfigureAwait(false);
        try { _ioDepth.Value = 1; } catch { }
        return new IoGateGuard(this, acquiredRoot: true);
    }

    /// <summary>Dispose 专用带超时的 IO 栅栏获取。
    /// 与 EnterIoAsync 行为一致（重入深度计数），但用 WaitAsync(int) 真正超时：
    /// 超时返回 null，调用方据此跳过盘点而非永久阻塞 Dispose（Dispose 停在 driver 操作超时）。
    /// 无超时版 EntIoAsync 的 using 块内语句仍受本次持锁保护，不会被 Dispose 插队。</summary>
    public async System.Threading.Tasks.Task<System.IAsyncDisposable?> TryEnterForDisposeAsync(int timeoutMs)
    {
        int depth;
        try { depth = _ioDepth.Value; } catch { depth = 0; }
        if (depth > 0)
        {
            try { _ioDepth.Value = depth + 1; } catch { }
            return new IoGateGuard(this, acquiredRoot: false);
        }
        // WaitAsync(int) returns false on timeout instead of throwing. With no token, this wait
        // can only time out, never be cancelled.
        if (!await _ioMutex.WaitAsync(timeoutMs).ConfigureAwait(false))
        {
            // Null tells the caller it did not get the lock and must skip whatever it meant to
            // guard instead of blocking.
            return null;
        }
        try { _ioDepth.Value = 1; } catch { }
        return new IoGateGuard(this, acquiredRoot: true);
    }

    /// <summary>应用层操作的一把锁获取器。
    /// 在 IO 栅栏（IO_Mutex）内进入一次，**组合** <see cref="SuppressStreamingAsync"/> 的低速抑制引用计数，
    /// 使「读全部参数 / 保存参数 / 写各参数」整段操作逻辑上互斥、无交叉争用死锁，并仍保持「进入时挂高速图 ⇒ 恢复时原样恢复高速图」。
    /// 契约同上：构造为零副作用；幂等 Dispose（内 EnterIoAsync + SuppressStreamingAsync 的 DisposeAsync 各自幂等）；
    /// <paramref name="ct"/> 可取消 StopGraphStreaming / Drain；异常传播（本方法不吞），调用方 `catch`+`logger.LogError` 抑制。</summary>
    public async System.Threading.Tasks.ValueTask<System.IAsyncDisposable> EnterIoAndSuppressStreamingAsync(
        System.Threading.CancellationToken ct = default)
    {
        if (_isDisposing()) return NoopAsyncDisposable.Instance;
        // The I/O lock is taken first and kept for the life of the returned guard, so the stop,
        // the caller's batch of work and the restart all happen within one hold of the lock.
        var io = await EnterIoAsync(ct).ConfigureAwait(false);
        try
        {
            // This calls the core directly rather than SuppressStreamingAsync, which would take
            // and release its own I/O guard.
            var sup = await SuppressStreamingCoreAsync(ct).ConfigureAwait(false);
            return new IoAndSuppressGuard(io, sup);
        }
        catch
        {
            // If suppression fails, the I/O guard is released before rethrowing so the mutex is
            // not left held. An error from that release is dropped, so the original exception is
            // what propagates.
            try { await io.DisposeAsync().ConfigureAwait(false); } catch { }
            throw;
        }
    }

    /// <summary>担保：<c>_suppressDepth</c> 经 <see cref="System.Threading.Interlocked"/> 自增；
    /// 仅在从 0 → 1 时：
    /// ① 驱动一次停图流（<c>StopGraphStreamingAsync</c>/<c>StopStreamingAsync</c> + <c>DrainAsync</c>），
    /// ② 经 <see cref="StateChanged.StreamingSuppressionChanged"/> 通知 UI。
    /// 深度 1→0 时按需恢复高速挂图并唤醒后台轮询。<paramref name="ct"/> 透传给抑制流程。</summary>
    public async System.Threading.Tasks.ValueTask<System.IAsyncDisposable> SuppressStreamingAsync(
        System.Threading.CancellationToken ct = default)
    {
        if (_isDisposing()) return NoopAsyncDisposable.Instance;
        // Here the I/O lock covers only the stop and drain. It is released in finally, and the
        // returned suppression guard stays counted after the lock is gone.
        var io = await EnterIoAsync(ct).ConfigureAwait(false);
        try
        {
            return await SuppressStreamingCoreAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            if (io != null) await io.DisposeAsync();
        }
    }

    private async System.Threading.Tasks.ValueTask<System.IAsyncDisposable> SuppressStreamingCoreAsync(System.Threading.CancellationToken ct)
    {
        if (_isDisposing()) return NoopAsyncDisposable.Instance;
        // The counter is incremented first and the branch depends on the result, so only the
        // caller that sees 1 does the stop work. Example: A gets 1 and stops streaming; B arrives
        // later, gets 2 and returns at once with its own guard.
        var depth = System.Threading.Interlocked.Increment(ref _suppressDepth);
        // Captured per call. On resumption, the flag that counts is the one held by whichever
        // guard brings the count back to zero.
        var restoreHighSpeedGraph = _isHighSpeedStreamingLeased();
        if (depth != 1)
        {
            return new StreamingGuard(this, restoreHighSpeedGraph);
        }

        try
        {
            // The notification is raised before the device calls, so listeners see suppression
            // while the stop is still in progress.
            _raiseStreamingSuppressionChanged(true);
            // With a high-speed lease, the graph stream is stopped through the driver port without
            // retry, so its errors reach the catch below. Otherwise the streaming port's stop goes
            // through the retry helper, which swallows failures.
            if (restoreHighSpeedGraph)
            {
                // 在途安全降级：显式停止高速图推送外设任务（原语优先，旧实现优先使用驱动 StreamingPort）。
                var stopGraphPort = _getDriverPort();
                if (stopGraphPort != null) await stopGraphPort.StopGraphStreamingAsync(ct).ConfigureAwait(false);
            }
            else
            {
                var stopStreamingPort = _getStreamingPort();
                if (stopStreamingPort != null)
                {
                    await SessionRetry.RetryNoThrowAsync(
                        () => stopStreamingPort.StopStreamingAsync(ct)).ConfigureAwait(false);
                }
            }
            var tr = _getTransport();
            // Draining after the stop discards whatever was already in flight; it is retried and
            // never throws.
            if (tr != null) await SessionRetry.RetryNoThrowAsync(() => tr.DrainAsync(ct)).ConfigureAwait(false);
            return new StreamingGuard(this, restoreHighSpeedGraph);
        }
        catch
        {
            // Undoes this call's increment. If no holders remain, the end of suppression is
            // announced here, since no guard exists to do it later.
            if (ReleaseSuppressDepth())
            {
                _raiseStreamingSuppressionChanged(false);
            }
            throw;
        }
    }

    /// <summary>
    /// Lowers the suppression count by one and returns true when no holder remains. A count that
    /// went below zero is brought back to zero, without overwriting a count raised meanwhile by
    /// another caller.
    /// </summary>
    private bool ReleaseSuppressDepth()
    {
        var remaining = System.Threading.Interlocked.Decrement(ref _suppressDepth);
        if (remaining < 0) System.Threading.Interlocked.CompareExchange(ref _suppressDepth, 0, remaining);
        return remaining <= 0;
    }

    private async System.Threading.Tasks.Task ResumeAfterSuppressionAsync(bool restoreHighSpeedGraph)
    {
        if (_isDisposing()) return;
        try
        {
            // Streaming restarts only if a high-speed lease was held when the guard was taken and
            // is still held now. The transport is drained first so the restarted stream does not
            // mix with stale data.
            if (restoreHighSpeedGraph && _isHighSpeedStreamingLeased())
            {
                var tr = _getTransport();
                if (tr != null) await tr.DrainAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
                var restorePort = _getDriverPort();
                // No token reaches this dispose path, so the restart runs with
                // CancellationToken.None.
                if (restorePort != null) await restorePort.StartGraphStreamingAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
            }
            // The worker is woken after the optional restart. If the drain or restart throws, the
            // wake-up is skipped and the exception is swallowed, so guard disposal does not throw
            // from here.
            _wakeWorker();
        }
        catch { /* 析构期忽略 */ }
    }

    /// <summary>IO 栅栏守卫（origin-correctness）。
    /// 自持 <c>owner</c> 引用，DisposeAsync 走 Interlocked.Exchange 把 owner 置 null，递减深度，首次加锁者再调 <c>owner._ioMutex.Release()</c>，
    /// 杜绝原 <c>Action releaseIo</c> 闭包悬挂到已释放的 <see cref="System.Threading.SemaphoreSlim"/> 上。
    /// </summary>
    private sealed class IoGateGuard : System.IAsyncDisposable
    {
        /// <summary>
        /// Cleared by the first DisposeAsync, so any later disposal finds null and does nothing.
        /// </summary>
        private SessionIoGate? _owner;
        /// <summary>
        /// Only the guard that actually waited on the semaphore releases it, so nested guards never
        /// release a slot they did not take.
        /// </summary>
        private readonly bool _acquiredRoot;

        public IoGateGuard(SessionIoGate owner, bool acquiredRoot)
        {
            _owner = owner;
            _acquiredRoot = acquiredRoot;
        }

        public System.Threading.Tasks.ValueTask DisposeAsync()
        {
            // 原子交换拿走 owner；已被外部置空时静默返回（哨兵守卫）。
            var o = System.Threading.Interlocked.Exchange(ref _owner, null);
            if (o == null) return System.Threading.Tasks.ValueTask.CompletedTask;
            try
            {
                var d = o._ioDepth.Value;
                // The depth never drops below zero, even when guards are disposed out of order.
                o._ioDepth.Value = d > 0 ? d - 1 : 0;
            }
            catch { }
            if (_acquiredRoot)
            {
                // Release failures are swallowed, so disposing a guard when the semaphore is
                // already full or gone does not throw.
                try { o._ioMutex.Release(); } catch { }
            }
            return System.Threading.Tasks.ValueTask.CompletedTask;
        }
    }

    private sealed class StreamingGuard : System.IAsyncDisposable
    {
        private SessionIoGate? _owner;
        private readonly bool _restoreHighSpeedGraph;

        public StreamingGuard(SessionIoGate owner, bool restoreHighSpeedGraph)
        {
            _owner = owner;
            _restoreHighSpeedGraph = restoreHighSpeedGraph;
        }

        public async System.Threading.Tasks.ValueTask DisposeAsync()
        {
            var o = System.Threading.Interlocked.Exchange(ref _owner, null);
            if (o == null) return;
            // Example: with depth 2, the first dispose lowers it to 1 and returns. The second
            // lowers it to 0, resets it, notifies false and resumes streaming.
            if (!o.ReleaseSuppressDepth()) return;
            o._raiseStreamingSuppressionChanged(false);
            await o.ResumeAfterSuppressionAsync(_restoreHighSpeedGraph).ConfigureAwait(false);
        }
    }

    /// <summary>组合守卫。
    /// 自持 <c>_io</c>/<c>_sup</c> 底层 guard 引用，DisposeAsync 用 <c>Interlocked.Exchange</c> 逐个取走，并按"先内后外"顺序（先 <c>_sup</c> 后 <c>_io</c>）dispose 底层 guard，底层异常忽略。
    /// V.3.2：owner 引用由 IoGateGuard/StreamingGuard 各自处理。
    /// </summary>
    private sealed class IoAndSuppressGuard : System.IAsyncDisposable
    {
        private System.IAsyncDisposable? _io;
        private System.IAsyncDisposable? _sup;

        public IoAndSuppressGuard(System.IAsyncDisposable io, System.IAsyncDisposable sup)
        {
            _io = io;
            _sup = sup;
        }

        public async System.Threading.Tasks.ValueTask DisposeAsync()
        {
            // owner 引用由底层 guard 自行处理。
            var s = System.Threading.Interlocked.Exchange(ref _sup, null);
            if (s != null) { try { await s.DisposeAsync().ConfigureAwait(false); } catch { } }
            var io = System.Threading.Interlocked.Exchange(ref _io, null);
            if (io != null) { try { await io.DisposeAsync().ConfigureAwait(false); } catch { } }
        }
    }
}
