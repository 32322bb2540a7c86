/*
 * Keeps three independent reference counts, one per lease kind, and raises a change callback when
 * a count goes from zero to one and again when it falls back to zero. Each Acquire method checks
 * cancellation and disposal, increments its own counter and returns a LeaseGuard tagged with the
 * kind. Disposing that guard decrements the same counter. The Is… properties read the counters
 * with Volatile so other threads see the current holders. Nothing here awaits, so acquisition
 * completes synchronously inside the returned ValueTask.
 */
namespace TalteVik.Infrastructure.Sessions;

/// <summary>三路使用权租约引用计数，从 <see cref="Connect"/> 巨型 partial 中抽出。
/// 三租约 + 首 1<->首 0 触发对应 StateChanged 事件：
/// ① HighSpeedStreamingLease（高速图 / 报文流写发送方使用权，驱动 <see cref="StateChanged.HighSpeedStreamingLeaseChanged"/>）；
/// ② ProgramRunningLease（编程在途，驱动 <see cref="StateChanged.ProgramRunningLeaseChanged"/>）；
/// ③ LowSpeedGraphLease（低速图，左图/右图/总图三种视图挂图驱动后台查询；驱动 <see cref="StateChanged.LowSpeedGraphLeaseChanged"/>）。</summary>
internal sealed class SessionLeaseState
{
    // 使用权租约引用计数：>0 表示该方持有租约。
    private int _highSpeedLeaseDepth;
    private int _programRunningLeaseCount;
    private int _lowSpeedGraphLeaseCount;
    private readonly object _highSpeedLeaseGate = new object();
    /// <summary>
    /// Checked only at acquisition. A lease taken before disposal started is still counted down
    /// normally when its guard is disposed.
    /// </summary>
    private readonly System.Func<bool> _isDisposing;
    /// <summary>
    /// Each callback receives true when its count goes from zero to one and false when the count
    /// returns to zero. Callbacks run on the thread that acquires or releases; the high-speed
    /// callback runs under that lease's gate so its true/false notifications stay in order.
    /// </summary>
    private readonly System.Action<bool> _raiseProgramRunningLeaseChanged;
    private readonly System.Action<bool> _raiseHighSpeedStreamingLeaseChanged;
    private readonly System.Action<bool> _raiseLowSpeedGraphLeaseChanged;

    public SessionLeaseState(
        System.Func<bool> isDisposing,
        System.Action<bool> raiseProgramRunningLeaseChanged,
        System.Action<bool> raiseHighSpeedStreamingLeaseChanged,
        System.Action<bool> raiseLowSpeedGraphLeaseChanged)
    {
        _isDisposing = isDisposing ?? throw new System.ArgumentNullException(nameof(isDisposing));
        _raiseProgramRunningLeaseChanged = raiseProgramRunningLeaseChanged ?? throw new System.ArgumentNullException(nameof(raiseProgramRunningLeaseChanged));
        _raiseHighSpeedStreamingLeaseChanged = raiseHighSpeedStreamingLeaseChanged ?? throw new System.ArgumentNullException(nameof(raiseHighSpeedStreamingLeaseChanged));
        _raiseLowSpeedGraphLeaseChanged = raiseLowSpeedGraphLeaseChanged ?? throw new System.ArgumentNullException(nameof(raiseLowSpeedGraphLeaseChanged));
    }

    /// <summary>高速流租约是否由「计量开始线程」持有（引用计数 &gt;0；Volatile 语义，对齐原 <c>Connect._highSpeedLeaseDepth &gt; 0</c>）。担保：无副作用。</summary>
    public bool IsHighSpeedStreamingLeased => System.Threading.Volatile.Read(ref _highSpeedLeaseDepth) > 0;

    /// <summary>后台参数通道是否应被「使用权租约」排除（编程在途 &gt; 0；Volatile 语义，对齐原 <c>Connect._programRunningLeaseCount &gt; 0</c>）。担保：无副作用。</summary>
    public bool IsProgramRunningLeased => System.Threading.Volatile.Read(ref _programRunningLeaseCount) > 0;

    /// <summary>是否存在「低速参数图」活动挂图（左图/右图/总图三种视图挂图引用；Volatile 语义，对齐原 <c>Connect._lowSpeedGraphLeaseCount &gt; 0</c>）。担保：无副作用。</summary>
    public bool IsLowSpeedGraphActive => System.Threading.Volatile.Read(ref _lowSpeedGraphLeaseCount) > 0;


    /// <summary>计量开始持有高速流租约；<c>_highSpeedLeaseDepth 首 1<->首 0</c> 时触发 <see cref="StateChanged.HighSpeedStreamingLeaseChanged"/>（由 UI 协调器执行挂图/断图）。</summary>
    public System.Threading.Tasks.ValueTask<System.IAsyncDisposable> AcquireHighSpeedStreamingLeaseAsync(
        System.Threading.CancellationToken ct = default)
    {
        // Cancellation is checked once, up front. After that, acquisition cannot be cancelled
        // because nothing waits.
        ct.ThrowIfCancellationRequested();
        // While disposing, the returned guard does nothing and the counter is not touched, so no
        // notification fires in either direction.
        if (_isDisposing()) return new System.Threading.Tasks.ValueTask<System.IAsyncDisposable>(NoopAsyncDisposable.Instance);
        // Only the caller that moves the count from 0 to 1 notifies. Example: two acquisitions
        // give counts 1 and 2 but a single true notification.
        lock (_highSpeedLeaseGate)
        {
            if (System.Threading.Interlocked.Increment(ref _highSpeedLeaseDepth) == 1)
            {
                _raiseHighSpeedStreamingLeaseChanged(true);
            }
        }
        // The guard is wrapped in an already-completed ValueTask, so awaiting it never yields.
        return new System.Threading.Tasks.ValueTask<System.IAsyncDisposable>(new LeaseGuard(this, LeaseKind.HighSpeedStreaming));
    }

    /// <summary>Program 持有「编程在途」排除租约；<c>_programRunningLeaseCount 首 1<->首 0</c> 时触发 <see cref="StateChanged.ProgramRunningLeaseChanged"/>。</summary>
    public System.Threading.Tasks.ValueTask<System.IAsyncDisposable> AcquireProgramRunningLeaseAsync(
        System.Threading.CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        if (_isDisposing()) return new System.Threading.Tasks.ValueTask<System.IAsyncDisposable>(NoopAsyncDisposable.Instance);
        // Same rule as the high-speed lease, but on its own counter, so counts of other kinds
        // never affect this notification.
        if (System.Threading.Interlocked.Increment(ref _programRunningLeaseCount) == 1)
        {
            _raiseProgramRunningLeaseChanged(true);
        }
        return new System.Threading.Tasks.ValueTask<System.IAsyncDisposable>(new LeaseGuard(this, LeaseKind.ProgramRunning));
    }

    /// <summary>低速参数图活动挂图生命周期管理；<c>_lowSpeedGraphLeaseCount 首 1&lt;->首 0</c> 时触发 <see cref="StateChanged.LowSpeedGraphLeaseChanged"/>。</summary>
    public System.Threading.Tasks.ValueTask<System.IAsyncDisposable> AcquireLowSpeedGraphLeaseAsync(
        System.Threading.CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        if (_isDisposing()) return new System.Threading.Tasks.ValueTask<System.IAsyncDisposable>(NoopAsyncDisposable.Instance);
        // Again an independent counter. For example, a low-speed graph lease held alongside a
        // program-running lease leaves both counts at 1, and each raised its own true
        // notification.
        if (System.Threading.Interlocked.Increment(ref _lowSpeedGraphLeaseCount) == 1)
        {
            _raiseLowSpeedGraphLeaseChanged(true);
        }
        return new System.Threading.Tasks.ValueTask<System.IAsyncDisposable>(new LeaseGuard(this, LeaseKind.LowSpeedGraph));
    }

    /// <summary>
    /// Selects which counter and callback a guard releases; fixed when the guard is created.
    /// </summary>
    private enum LeaseKind { HighSpeedStreaming, ProgramRunning, LowSpeedGraph }

    /// <summary>租约使用权守卫（lease DisposeAsync 用 Interlocked.Exchange 守卫，防多次 Dispose 重入）。
    /// 自持 <c>owner</c> 引用与租约种类，DisposeAsync 走 Interlocked.Exchange 把 owner 置 null 后再递减 depth + 触发 <see cref="StateChanged"/>，
    /// 杜绝多次 Dispose 重入时 <see cref="SessionLeaseState"/> 反复通知 UI 的退化。同 <c>_disposed</c> 哨兵的原子防重入设计。
    /// DisposeAsync 不用 `using var`/`using await` wrapper 镜像 Dispose（同步 inline DisposeAsync）。
    /// 担保：种类单调
    ///   HighSpeedStreaming / ProgramRunning / LowSpeedGraph 三种租约各自独立引用计数，与连接生命周期一一对应；
    /// 担保：重入幂等
    ///   orig.Connect._lowSpeedGraphLeaseCount Exchange 哨兵块（thread.lowSpeedGraph.01.cs:71-73）；本守卫自 port；
    /// 担保：纯 base 存量
    ///   无新增行为方法，无常量，`_raiseXxxLeaseChanged` 与原 Connect.* 通知回调等价 port。</summary>
    private sealed class LeaseGuard : System.IAsyncDisposable
    {
        private SessionLeaseState? _owner;
        private readonly LeaseKind _kind;
        /// <summary>
        /// Set to 1 by the first DisposeAsync through Exchange, so later calls return immediately.
        /// </summary>
        private int _disposed;

        public LeaseGuard(SessionLeaseState owner, LeaseKind kind)
        {
            _owner = owner;
            _kind = kind;
        }

        public System.Threading.Tasks.ValueTask DisposeAsync()
        {
            if (System.Threading.Interlocked.Exchange(ref _disposed, 1) != 0) return System.Threading.Tasks.ValueTask.CompletedTask;
            // Clearing the owner also drops the guard's reference to the lease state once it has
            // been released.
            var o = System.Threading.Interlocked.Exchange(ref _owner, null);
            if (o == null) return System.Threading.Tasks.ValueTask.CompletedTask;
            switch (_kind)
            {
                case LeaseKind.HighSpeedStreaming:
                {
                    // Example: with a count of 2, one dispose gives 1 and no callback; disposing
                    // the last guard gives 0 and raises false once.
                    lock (o._highSpeedLeaseGate)
                    {
                        var remaining = System.Threading.Interlocked.Decrement(ref o._highSpeedLeaseDepth);
                        if (remaining <= 0)
                        {
                            // A count that went below zero is pushed back to zero, and the false
                            // notification is still raised.
                            if (remaining < 0) System.Threading.Interlocked.Exchange(ref o._highSpeedLeaseDepth, 0);
                            o._raiseHighSpeedStreamingLeaseChanged(false);
                        }
                    }
                    break;
                }
                case LeaseKind.ProgramRunning:
                {
                    var remaining = System.Threading.Interlocked.Decrement(ref o._programRunningLeaseCount);
                    if (remaining <= 0)
                    {
                        if (remaining < 0) System.Threading.Interlocked.Exchange(ref o._programRunningLeaseCount, 0);
                        o._raiseProgramRunningLeaseChanged(false);
                    }
                    break;
                }
                case LeaseKind.LowSpeedGraph:
                {
                    var remaining = System.Threading.Interlocked.Decrement(ref o._lowSpeedGraphLeaseCount);
                    if (remaining <= 0)
                    {
                        if (remaining < 0) System.Threading.Interlocked.Exchange(ref o._lowSpeedGraphLeaseCount, 0);
                        o._raiseLowSpeedGraphLeaseChanged(false);
                    }
                    break;
                }
            }
            // Release is synchronous, so the returned ValueTask is already complete.
            return System.Threading.Tasks.ValueTask.CompletedTask;
        }
    }
}
