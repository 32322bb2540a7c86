/*
 * Keeps a drive connection's streaming state in line with what callers want, and reports whether
 * the link is online. Callers add or drop leases or set a baseline flag. The runtime raises
 * connect, disconnect and suppression events. Each of these resets the state it affects and sends
 * a wake signal. A single background loop waits for that signal and runs one iteration: it rebinds
 * to the current transport and port, then reconnects, stops, or issues ensure-and-kick. It then
 * arms a one-shot timer for the earliest next deadline. Samples and RX activity refresh a
 * last-receive tick, which the iteration compares against 500 ms (online) and 2500 ms (stale)
 * thresholds.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Diagnostics;
using System.Threading.Channels;
using TalteVik.Domain.StaticValues;

namespace TalteVik.Infrastructure.Sessions
{
    /// <summary>
    /// 장치 USB 연결의 전이중 RX(스트리밍 sample 해석)와 정상 ACK 명령 TX 흐름을 관리한다.
    /// </summary>
    internal sealed class ConnectionStreamingWorker : IConnectionStreamingWorker, IAsyncDisposable
    {
        private readonly IConnectionRuntime _runtime;

        // 신호로 진행: 주기 폴링 대신 wake-up 신호로 유휴 비용을 없앤다.
        // 다음 작업 시각은 timer 콜백이 신호를 주어 깨운다.
        private readonly CancellationTokenSource _cts = new();
        private readonly Task _loopTask;
        /// <summary>
        /// Capacity one with DropOldest collapses any number of WakeUp calls made before the loop
        /// reads into a single pending signal, so a burst of events costs one iteration.
        /// SingleWriter is false because the timer callback, event handlers and callers all write
        /// to it.
        /// </summary>
        private readonly Channel<byte> _wake = Channel.CreateBounded<byte>(
            new BoundedChannelOptions(1) { SingleReader = true, SingleWriter = false, FullMode = BoundedChannelFullMode.DropOldest });
        /// <summary>
        /// One-shot timer: it is created disarmed, and ArmDeadline always sets its period to
        /// Infinite, so each iteration schedules at most one future wake.
        /// </summary>
        private readonly Timer _deadlineTimer;

        private volatile bool _baselineStreamingEnabled;
        /// <summary>
        /// Streaming counts as requested when the baseline flag is set or this count is above zero.
        /// The count is changed only with Interlocked calls.
        /// </summary>
        private int _streamingLeaseCount;

        /// <summary>
        /// These hold the last reported values; SetStreamingState and SetOnline raise events only
        /// when a value actually changes.
        /// </summary>
        private volatile bool _streamingOn;
        private volatile bool _online;
        /// <summary>
        /// Holds the runtime's high-speed lease as seen on the previous iteration, so that
        /// ApplyLeasedTransitionAsync runs once per edge rather than on every pass.
        /// </summary>
        private bool _lastHighSpeedLeased;
        private IDriverStreamingPort? _attachedStreaming;
        private ICommandTransport? _attachedTransport;
        /// <summary>
        /// All tick fields hold Environment.TickCount64 milliseconds, and zero means "never".
        /// RxAgeMs turns zero into long.MaxValue, and ComputeRetryDueMs and ShouldAttemptNow treat
        /// zero as "attempt now".
        /// </summary>
        private long _lastRxTickMs;
        /// <summary>
        /// Set only after EnsureStreamingAsync succeeds. It is cleared on every stop, failure,
        /// disconnect, suppression and lease edge, so that the next iteration issues ensure again.
        /// </summary>
        private bool _ensureIssued;
        private long _lastEnsureTickMs;
        private long _lastReconnectAttemptTickMs;

        /// <summary>장치에 스트리밍 상시 송출을 요청했는지 여부를 반환한다.</summary>
        public bool StreamingRequested => _baselineStreamingEnabled || Volatile.Read(ref _streamingLeaseCount) > 0;

        /// <summary>연결의 온라인/오프라인 상태가 바뀌면 발생한다.</summary>
        public event EventHandler<bool>? OnlineStateChanged;

        /// <summary>스트리밍이 실제로 켜지거나 꺼지면 발생한다.</summary>
        public event EventHandler<bool>? StreamingStateChanged;

        /// <summary>워커가 장치로부터 스트리밍 샘플을 수신하면 발생한다.</summary>
        public event EventHandler<DriverSampleRaw>? SampleReceived;

        public ConnectionStreamingWorker(IConnectionRuntime runtime)
        {
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
            _runtime.Connected += OnSessionConnected;
            _runtime.Disconnected += OnSessionDisconnected;
            _runtime.StreamingSuppressionChanged += OnSuppressionChanged;
            // The timer gets this instance as its state and only wakes the loop. Both times are
            // set to Infinite, so it stays idle until ArmDeadline sets it.
            _deadlineTimer = new Timer(s => ((ConnectionStreamingWorker)s!).OnDeadlineTimer(), this, Timeout.Infinite, Timeout.Infinite);
            _loopTask = Task.Run(LoopAsync);
            // The first wake makes the loop sync with the runtime at once, without waiting for an
            // event.
            WakeUp();
        }

        /// <summary>호출자 lease(예: 그래프 캡처)와 별개로 상시 스트리밍 요청 여부를 설정하고, 루프를 깨워 즉시 하드웨어를 동기화한다.</summary>
        internal void SetBaselineStreamingEnabled(bool enabled)
        {
            _baselineStreamingEnabled = enabled;
            WakeUp();
        }

        /// <summary>취소되지 않았다면 wake 채널에 신호값을 넣는다(이미 차 있으면 무해하게 drop).</summary>
        internal void WakeUp()
        {
            if (_cts.IsCancellationRequested)
                return;
            // TryWrite never blocks; with DropOldest the new signal takes the slot, so exactly one
            // wake stays pending.
            _wake.Writer.TryWrite(0);
        }

        /// <summary>deadline 예약 타이머 만료 시 호출된다.</summary>
        private void OnDeadlineTimer()
        {
            if (_cts.IsCancellationRequested)
                return;
            WakeUp();
        }

        /// <summary>다음 작업 도달 시각을 예약한다. ms 단위(절대값이 아닌 간격) 또는 <c>Timeout.Infinite</c>(-1)로 타이머를 비울 수 있다.</summary>
        private void ArmDeadline(int dueMs)
        {
            if (_cts.IsCancellationRequested)
                return;
            try
            {
                if (dueMs == Timeout.Infinite)
                {
                    _deadlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }
                // A value of 0 is raised to 1, and negatives other than Infinite, which Change
                // would reject, are also raised to 1. The timer therefore always fires after a
                // short delay.
                if (dueMs < 1) dueMs = 1;
                _deadlineTimer.Change(dueMs, Timeout.Infinite);
            }
            catch { }
        }

        /// <summary>(호출자 측) 스트리밍 유지 lease를 1 늘리고 루프를 깨워 HW 상태를 맞춘다.</summary>
        public Task EnsureStreamingAsync(CancellationToken ct = default)
        {
            // No I/O happens here. The new lease takes effect when the loop next runs, and the
            // task is already complete when returned.
            Interlocked.Increment(ref _streamingLeaseCount);
            WakeUp();
            return Task.CompletedTask;
        }

        /// <summary>(호출자 측) 스트리밍 유지 lease를 1 줄인다. 요청이 더 이상 없으면 장치 스트리밍을 멈춘다.</summary>
        public async Task StopStreamingAsync(CancellationToken ct = default)
        {
            // Stop calls that outnumber ensure calls are reset to zero. For example, a count of 0
            // goes to -1 and back to 0, so a later ensure brings it to 1.
            if (Interlocked.Decrement(ref _streamingLeaseCount) < 0)
                Interlocked.Exchange(ref _streamingLeaseCount, 0);
            WakeUp();

            // If the baseline flag or another lease still wants streaming, the device is left
            // running. Otherwise the stop runs here under the I/O scope instead of waiting for the
            // loop.
            if (StreamingRequested)
                return;

            await StopStreamingCoreAsync(ct).ConfigureAwait(false);
        }

        /// <summary>상시 스트리밍 요청과 모든 호출자 lease를 정리하고, 장치 스트리밍을 멈춘다.</summary>
        internal async Task StopAllStreamingAsync(CancellationToken ct = default)
        {
            _baselineStreamingEnabled = false;
            // The baseline flag is cleared before the leases, so StreamingRequested reads false
            // once both writes are done.
            Interlocked.Exchange(ref _streamingLeaseCount, 0);
            WakeUp();

            await StopStreamingCoreAsync(ct).ConfigureAwait(false);
        }

        /// <summary>연결 성립(최초 또는 재연결) 시 RX 생존 시각과 online 표시를 초기화하고, 이전 연결의 낡은 마지막 시도 시각을 초기화하여 새 연결의 첫 시도가 지연되는 것을 방지한다.</summary>
        private void ResetRecoveryStateForLiveTransport()
        {
            // Setting the tick to now gives a fresh link the full 500 ms and 2500 ms windows
            // before it is judged silent.
            Interlocked.Exchange(ref _lastRxTickMs, Environment.TickCount64);
            ResetRecoveryAttemptState();
            SetOnline(true);
        }

        /// <summary>연결 드롭 시 RX 생존 시각과 online 표시를 초기화(끊김)한다. 재시도 간격 측정값은 이전 연결의 낡은 값이 재시도를 막지 않도록 0으로 초기화한다.</summary>
        private void ResetRecoveryStateForDisconnectedTransport()
        {
            // A zero tick makes RxAgeMs return long.MaxValue, so the link counts as stale until
            // data arrives.
            Interlocked.Exchange(ref _lastRxTickMs, 0);
            ResetRecoveryAttemptState();
            SetOnline(false);
        }

        /// <summary>재시도/재연결/재준비 상태를 "늘 새로 시도" 상태로 되돌린다:
        /// EnsureStreaming 발행 여부와 두 간격 측정 시각을 0(=아직 시도한 적 없음)으로 초기화하여 다음 재시도가 바로 가능하도록 한다.
        /// 재시도 횟수 제한을 두지 않고 계속 재시도한다.</summary>
        private void ResetRecoveryAttemptState()
        {
            _ensureIssued = false;
            _lastEnsureTickMs = 0;
            _lastReconnectAttemptTickMs = 0;
            // After any change to the link, the device's streaming state is unknown. The reported
            // state drops to off until ensure succeeds again.
            SetStreamingState(false);
        }

        private bool IsGraphCaptureActive()
        {
            // Capture counts as active when a caller holds a lease here or the runtime holds a
            // high-speed lease.
            return Volatile.Read(ref _streamingLeaseCount) > 0 || _runtime.IsHighSpeedStreamingLeased;
        }

        private int GetWorkerIntervalMs()
        {
            // The fast 10 ms cadence applies only while a transport exists, streaming is not
            // suppressed and a capture is active; otherwise the cadence is 100 ms.
            if (_runtime.CommandTransport == null || _runtime.IsStreamingSuppressed || !IsGraphCaptureActive())
                return AppRuntimeConfig.StreamingWorker.IdlePollIntervalMs;
            return AppRuntimeConfig.StreamingWorker.ActiveGraphPollIntervalMs;
        }

        /// <summary>ms 단위의 지연값을 타이머가 받아들일 수 있는 안전한 범위(1~int.Max)로 좁히거나 "예약 없음"(-1)으로 보낸다.</summary>
        private static int ClampDueMs(long dueMs)
        {
            // Examples: -1 stays -1, 0 becomes 1, and 3000000000 becomes int.MaxValue.
            if (dueMs == Timeout.Infinite) return Timeout.Infinite;
            if (dueMs < 1) return 1;
            if (dueMs > int.MaxValue) return int.MaxValue;
            return (int)dueMs;
        }

        /// <summary>시도가 한 번도 없었으면(lastAttemptTickMs == 0) 1ms 후, 아니면 간격의 남은 시간만큼(최소 1ms) 기다려 재시도한다.</summary>
        private static long ComputeRetryDueMs(long nowTickMs, long lastAttemptTickMs, int intervalMs)
        {
            if (lastAttemptTickMs == 0)
                return 1;
            // Example with a 2500 ms interval: if the last attempt was 1000 ms ago, the result is
            // 1500. If it was 3000 ms ago, remaining is -500 and the result is 1.
            long remaining = intervalMs - (nowTickMs - lastAttemptTickMs);
            return remaining > 0 ? remaining : 1;
        }

        /// <summary>방금 끝난 반복 기준으로 다음 작업 도달 간격(ms)을 계산한다. 필요한 작업이 없으면 -1(타이머 비움).
        /// 조건별 남은 시간 중 가장 이른 값만큼만 기다린다.</summary>
        private int ComputeNextDueMs(bool connected, bool leased, bool wantsRecovery, bool wantNormalStream, long rxAgeMs)
        {
            // long.MaxValue means nothing is scheduled. Each branch that applies can only lower
            // it, and if none applies the timer is cleared.
            long soonest = long.MaxValue;
            long now = Environment.TickCount64;

            if (connected && !_runtime.IsStreamingSuppressed)
            {
                // 연결됨: 다음 활동 검사 시각까지 대기.
                long toStaleThreshold = 500L - rxAgeMs;
                // Wake when the RX age would cross the 500 ms online threshold. For example, an
                // age of 120 gives 380 ms, and an age of 700 gives 1.
                soonest = Math.Min(soonest, toStaleThreshold <= 0 ? 1 : toStaleThreshold);
            }

            if (wantNormalStream)
            {
                int intervalMs = GetWorkerIntervalMs();
                // After ensure, the loop repeats at the worker cadence so that each pass can kick
                // streaming.
                if (_ensureIssued)
                {
                    // 발행 완료: 워커 주기 간격으로 다음 반복.
                    soonest = Math.Min(soonest, intervalMs);
                }
                else
                {
                    // 아직 발행 전: 마지막 시도 시각 기준으로 간격만큼 대기.
                    long due = ComputeRetryDueMs(now, Interlocked.Read(ref _lastEnsureTickMs), intervalMs);
                    soonest = Math.Min(soonest, due);
                }
            }

            // Recovery timing is skipped under the runtime's high-speed lease, just as
            // RunIterationAsync never reconnects while that lease is held.
            if (wantsRecovery && !leased)
            {
                if (!connected)
                {
                    // 연결 끊김: 마지막 재연결 시도 시각부터 재연결 간격만큼 대기.
                    long due = ComputeRetryDueMs(now, Interlocked.Read(ref _lastReconnectAttemptTickMs), AppRuntimeConfig.StreamingWorker.ReconnectAttemptIntervalMs);
                    soonest = Math.Min(soonest, due);
                }
                else if (rxAgeMs > AppRuntimeConfig.StreamingWorker.ReconnectThresholdMs)
                {
                    // 무활동(스트리밍 샘플, 폴링 응답 무관): 다음 재연결 시도 시각까지 대기.
                    long due = ComputeRetryDueMs(now, Interlocked.Read(ref _lastReconnectAttemptTickMs), AppRuntimeConfig.StreamingWorker.ReconnectAttemptIntervalMs);
                    soonest = Math.Min(soonest, due);
                }
                else
                {
                    // 무활동 판정 시각까지 대기.
                    long toStaleThreshold = AppRuntimeConfig.StreamingWorker.ReconnectThresholdMs - rxAgeMs;
                    soonest = Math.Min(soonest, toStaleThreshold <= 0 ? 1 : toStaleThreshold);
                }
            }

            // ClampDueMs fits the chosen delay into the timer's int range.
            return soonest == long.MaxValue ? Timeout.Infinite : ClampDueMs(soonest);
        }

        /// <summary>연결이 성립하면 RX 기준/온라인 표시를 초기화(연결됨)하고, 가능한 빨리 스트리밍 상태를 맞추도록 루프를 깨운다.</summary>
        private void OnSessionConnected(object? sender, EventArgs e)
        {
            // These handlers only reset state and signal; all device I/O stays on the loop.
            ResetRecoveryStateForLiveTransport();
            WakeUp();
        }

        /// <summary>연결이 끊어지면 RX 기준/오프라인 표시를 정리(끊김)하고, 이후 실제 하드웨어 상태를 계속 맞추도록 루프를 깨운다.</summary>
        private void OnSessionDisconnected(object? sender, EventArgs e)
        {
            ResetRecoveryStateForDisconnectedTransport();
            WakeUp();
        }

        /// <summary>스트리밍 일시 중지 상태가 바뀌면 RX 신선도 기준을 현재 시각으로 맞추고 재시도/재준비 상태를 초기화한다. 일시 중지에 들어가면 온라인으로 표시한다.</summary>
        private void OnSuppressionChanged(object? sender, bool suppressed)
        {
            // The RX clock restarts so that time spent in or out of suppression is not counted as
            // silence.
            Interlocked.Exchange(ref _lastRxTickMs, Environment.TickCount64);
            ResetRecoveryAttemptState();
            if (suppressed) SetOnline(true);
            WakeUp();
        }

        private bool ConnectedNow()
        {
            // The link counts as connected only when all three runtime objects are present; a
            // transport without ports counts as disconnected.
            return _runtime.CommandTransport != null && _runtime.CurrentDriverPort != null && _runtime.CurrentStreamingPort != null;
        }

        private long RxAgeMs()
        {
            long lastMs = Volatile.Read(ref _lastRxTickMs);
            // A tick of zero means nothing has been received since the disconnect reset, so the
            // age is treated as infinite.
            if (lastMs == 0)
                return long.MaxValue;
            return Environment.TickCount64 - lastMs;
        }

        /// <summary>
        /// Moves the RX-activity and sample handlers onto whatever transport and streaming port the
        /// runtime exposes now, detaching them from the previous instances. Swapping to null only
        /// detaches.
        /// </summary>
        private void SyncAttachmentsInline()
        {
            bool connectionRebound = false;
            var transport = _runtime.CommandTransport;
            if (!ReferenceEquals(transport, _attachedTransport))
            {
                var old = _attachedTransport;
                _attachedTransport = transport;
                if (old != null)
                {
                    try { old.RxActivityUtcUpdated -= OnRxActivity; } catch { }
                }
                if (transport != null)
                {
                    try { transport.RxActivityUtcUpdated += OnRxActivity; } catch { }
                    connectionRebound = true;
                }
            }

            // The port is compared by reference, so a new instance of the same kind still counts
            // as a rebind.
            IDriverStreamingPort? note = _runtime.CurrentStreamingPort;
            if (!ReferenceEquals(note, _attachedStreaming))
            {
                IDriverStreamingPort? old = _attachedStreaming;
                _attachedStreaming = note;
                if (old != null)
                {
                    try { old.SampleReceived -= OnSample; } catch { }
                }
                if (note != null)
                {
                    try { note.SampleReceived += OnSample; } catch { }
                    connectionRebound = true;
                }
            }

            // 전환/재연결로 붙은 새 전송이 구독 전 침묵한 상태에서는 이벤트를 받지 못하므로 연결된 재바인딩 시 RX 생존 기준/online을 재설정한다.
            if (connectionRebound && ConnectedNow())
                ResetRecoveryStateForLiveTransport();
        }

        private async Task LoopAsync()
        {
            CancellationToken token = _cts.Token;
            // The scope object lives for the loop's whole life and is disposed whenever LoopAsync
            // exits.
            using var _bgw = ComTransportDebugLog.BeginBgwScope();
            while (!token.IsCancellationRequested)
            {
                // 유휴: 신호가 올 때까지 대기(폴링 없음). 취소되면 예외로 종료.
                try
                {
                    await _wake.Reader.ReadAsync(token).ConfigureAwait(false);
                    // 쌓인 신호를 drain하여 바로 다음 반복을 발생시키지 않는다.
                    while (_wake.Reader.TryRead(out _)) { }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch
                {
                    continue; // 채널 고장(특이 상황)이라도 신호 대기 상태로 돌아가 재시도한다
                }

                // Cancellation can arrive between the read and this point; checking again avoids
                // starting an iteration during disposal.
                if (token.IsCancellationRequested)
                    break;

                try
                {
                    await RunIterationAsync(token).ConfigureAwait(false);
                }
                catch
                {
                    // After any exception, ensure and the reported streaming state are reset, so
                    // the retry starts from scratch.
                    _ensureIssued = false;
                    SetStreamingState(false);
                    // 신호 대기 상태로 돌아간 채 멈추지 않도록 ArmDeadline으로 최소 1ms 재실행 타이머를 건다.
                    ArmDeadline(1);
                }
            }
            // scope의 Dispose는 취소에 의한 정상 종료 외의 예외 종료에도 BGW 기록을 해제한다.
        }

        private async Task RunIterationAsync(CancellationToken token)
        {
            // Rebinding comes first, so the connected check and RX age below already reflect any
            // tick reset for a newly attached transport.
            SyncAttachmentsInline();

            bool leased = _runtime.IsHighSpeedStreamingLeased;
            bool connected = ConnectedNow();
            // Recovery means reconnect and ensure. It is wanted only while not suppressed and
            // while streaming is requested here or leased by the runtime.
            bool wantsRecovery = !_runtime.IsStreamingSuppressed && (StreamingRequested || leased);

            // 임대(그래프 캡처) 진입/이탈 전이를 1회 감지한다. 전이 시에만 스트리밍을 정리한다(매 반복 수행하지 않음).
            if (leased != _lastHighSpeedLeased)
            {
                // This runs before the connection check, so the lease edge is recorded even while
                // disconnected.
                await ApplyLeasedTransitionAsync(leased).ConfigureAwait(false);
            }

            if (!connected)
            {
                await HandleDisconnectedAsync(leased, wantsRecovery, token).ConfigureAwait(false);
                return;
            }

            if (_runtime.IsStreamingSuppressed)
            {
                // 스트리밍 일시 중지 중에는 재준비를 시도하지 않고 상태 변경 신호를 기다린다.
                _ensureIssued = false;
                SetStreamingState(false);
                SetOnline(true);
                // Leaving suppression raises OnSuppressionChanged, which wakes the loop, so no
                // timer is needed.
                ArmDeadline(Timeout.Infinite);
                return;
            }

            // 활동 감시는 스트리밍 요청 여부와 무관하게 항상 수행한다.
            // 이유: 스트리밍을 쓰지 않는 경우에도 장치가 응답을 잃을 수 있다.
            // 감시가 닫히는 경우는 스트리밍 일시 중지 구간뿐이다.
            long rx = RxAgeMs();
            // Examples: an age of 300 is online; 1200 is offline but not stale, so no reconnect
            // yet; 3000 is stale.
            bool alive = rx <= AppRuntimeConfig.StreamingWorker.OfflineThresholdMs;
            bool stale = rx > AppRuntimeConfig.StreamingWorker.ReconnectThresholdMs;
            SetOnline(alive);

            // ShouldAttemptReconnectNow is tested last because it stamps the attempt time when it
            // returns true; short-circuiting keeps earlier false conditions from using up the
            // interval.
            if (!leased && wantsRecovery && !alive && stale && ShouldAttemptReconnectNow()) // 무활동이 이어지면 재연결 간격마다 재연결을 시도한다(스트리밍 임대 중에는 건너뛴다)
            {
                await TryReconnectAndArmAsync(wantsRecovery, token).ConfigureAwait(false);
                return;
            }

            if (leased)
            {
                // 고속 스트리밍 세션 동안: 재준비(장치 명령) 발행을 건너뛰고 스트리밍 상태를 끈다.
                _ensureIssued = false;
                SetStreamingState(false);
                // Only the staleness check times the next wake, since neither ensure nor reconnect
                // runs under the lease.
                ArmDeadline(ComputeNextDueMs(true, true, wantsRecovery, false, rx));
                return;
            }

            if (!StreamingRequested || _runtime.IsStreamingSuppressed || _runtime.CurrentStreamingPort == null)
            {
                // Streaming is stopped only when it was reported on; otherwise nothing is sent to
                // the device.
                if (_streamingOn)
                    await StopStreamingCoreAsync(CancellationToken.None).ConfigureAwait(false);
                // RX age is read again because the stop above awaited I/O.
                SetOnline(RxAgeMs() <= AppRuntimeConfig.StreamingWorker.OfflineThresholdMs);
                ArmDeadline(ComputeNextDueMs(true, false, wantsRecovery, false, RxAgeMs()));
                return;
            }

            // EnsureAndKickAsync checks its conditions again under the I/O scope.
            await EnsureAndKickAsync(token).ConfigureAwait(false);
            SetOnline(RxAgeMs() <= AppRuntimeConfig.StreamingWorker.OfflineThresholdMs);
            ArmDeadline(ComputeNextDueMs(true, false, wantsRecovery, true, RxAgeMs()));
        }

        /// <summary>그래프 캡처 구간 진입/종료 전이를 처리한다.</summary>
        private async Task ApplyLeasedTransitionAsync(bool leased)
        {
            bool wasLeased = _lastHighSpeedLeased;
            // Recording the new value first means a failed stop below cannot cause the same edge
            // to be handled twice.
            _lastHighSpeedLeased = leased;

            // 이전 구간의 낡은 마지막 시도 시각(재연결 시도/재준비)을 초기화하여 다음 시도가 그 간격만큼 늦게 실행되지 않도록 한다.
            _ensureIssued = false;
            _lastEnsureTickMs = 0;
            _lastReconnectAttemptTickMs = 0;

            if (leased)
            {
                // 캡처 구간에 들어갔으므로 스트리밍을 정리해 명시 명령과 스트림 수신의 동일 채널 동시 사용을 피한다.
                try { await StopStreamingCoreAsync(CancellationToken.None).ConfigureAwait(false); } catch { }
                return;
            }
            else if (wasLeased)
            {
                // 캡처 구간이 끝나면 "현재 시각" 기준으로 RX 기준을 새로 시작해 곧바로 재연결되지 않도록 하면서도, 복귀 즉시 온라인으로 판정되지 않도록 한다.
                Interlocked.Exchange(ref _lastRxTickMs, Environment.TickCount64);
                SetOnline(false);
            }
            // This line is reached only on lease exit or when an edge is seen without a prior
            // lease.
            SetStreamingState(false);
        }

        /// <summary>연결이 끊긴 구간의 진입을 처리한다.</summary>
        private async Task HandleDisconnectedAsync(bool leased, bool wantsRecovery, CancellationToken token)
        {
            _ensureIssued = false;
            SetStreamingState(false);
            SetOnline(false);
            // ShouldAttemptReconnectNow stamps the time, so reopen runs at most once per 2500 ms.
            if (wantsRecovery && ShouldAttemptReconnectNow())
            {
                // The result is not used here; the next iteration sees the outcome through
                // ConnectedNow.
                try { await _runtime.TryReopenTransportAsync(token).ConfigureAwait(false); } catch { }
            }
            // 다음 재연결 시도 시각까지 대기한다.
            ArmDeadline(ComputeNextDueMs(false, leased, wantsRecovery, false, long.MaxValue));
        }

        /// <summary>장치 무활동에 따른 재연결을 시도하고 다음 작업을 예약한다.</summary>
        private async Task TryReconnectAndArmAsync(bool wantsRecovery, CancellationToken token)
        {
            bool reopened = false;
            try { reopened = await _runtime.TryReopenTransportAsync(token).ConfigureAwait(false); } catch { }
            _ensureIssued = false;
            SetStreamingState(false);
            // After a failed reopen, the next wake comes from the reconnect interval, because the
            // stale RX age still holds.
            if (!reopened)
            {
                SetOnline(false);
                ArmDeadline(ComputeNextDueMs(true, false, wantsRecovery, false, RxAgeMs()));
                return;
            }
            // 재연결 직후에는 준비(Ensure)를 바로 수행하도록 곧 다시 깨운다.
            ArmDeadline(1);
        }

        private async Task StopStreamingCoreAsync(CancellationToken ct)
        {
            _ensureIssued = false; // 멈춘 후에는 다시 준비(Ensure)를 발행하도록 초기화한다.
            // The stop holds the runtime I/O scope, so it does not overlap ensure or kick.
            IAsyncDisposable io = await _runtime.EnterIoAsync(ct).ConfigureAwait(false);
            try
            {
                IDriverStreamingPort? streaming = _runtime.CurrentStreamingPort;
                if (streaming != null)
                {
                    // Cancellation is rethrown to the caller, while other stop failures are
                    // dropped so that the reported state still goes to off.
                    try { await streaming.StopStreamingAsync(ct).ConfigureAwait(false); }
                    catch (OperationCanceledException) { throw; }
                    catch { }
                }
                SetStreamingState(false);
            }
            finally
            {
                // The scope is released on every path, including after cancellation.
                if (io != null)
                    await io.DisposeAsync();
            }
        }

        private async Task EnsureAndKickAsync(CancellationToken token)
        {
            // Conditions are re-checked after entering the scope, because lease, suppression or
            // the port may have changed while EnterIoAsync waited.
            IAsyncDisposable io = await _runtime.EnterIoAsync(token).ConfigureAwait(false);
            try
            {
                using var _bgw = ComTransportDebugLog.BeginBgwScope();
                IDriverStreamingPort? sp = _runtime.CurrentStreamingPort;
                if (sp == null || !StreamingRequested || _runtime.IsStreamingSuppressed || _runtime.IsHighSpeedStreamingLeased)
                {
                    _ensureIssued = false;
                    SetStreamingState(false);
                    return;
                }

                // ensure는 재시도 간격마다 최대 1회만 발행한다.
                if (!_ensureIssued && ShouldAttemptEnsureNow())
                {
                    try
                    {
                        await sp.EnsureStreamingAsync(token).ConfigureAwait(false);
                        _ensureIssued = true;
                    }
                    catch
                    {
                        // A failed ensure leaves the flag false, so the state is reported off
                        // below and ensure is retried later.
                        _ensureIssued = false;
                    }
                }

                // Once ensure has succeeded, later passes only kick. Kick failures are dropped and
                // do not clear the issued state.
                if (_ensureIssued)
                {
                    SetStreamingState(true);
                    try { await sp.KickStreamingAsync(token).ConfigureAwait(false); }
                    catch { }
                    return;
                }

                SetStreamingState(false);
            }
            finally
            {
                if (io != null)
                    await io.DisposeAsync();
            }
        }

        /// <summary>다음 스트림 Ensure 발행 시점인지 판정한다(워커 주기 간격 기준).</summary>
        private bool ShouldAttemptEnsureNow()
        {
            return ShouldAttemptNow(ref _lastEnsureTickMs, GetWorkerIntervalMs());
        }

        /// <summary>장치 연결 재시도를 점검하는 시점인지 판정한다(최소 2.5초 주기).</summary>
        private bool ShouldAttemptReconnectNow()
        {
            return ShouldAttemptNow(ref _lastReconnectAttemptTickMs, AppRuntimeConfig.StreamingWorker.ReconnectAttemptIntervalMs);
        }

        /// <summary>
        /// Returns true and stamps now when there is no earlier attempt or the interval has passed.
        /// Example with a 2500 ms interval: last 1000 and now 3000 gives false; now 3600 gives true
        /// and stores 3600.
        /// </summary>
        private static bool ShouldAttemptNow(ref long lastTickMs, int intervalMs)
        {
            long now = Environment.TickCount64;
            long last = Interlocked.Read(ref lastTickMs);
            if (last != 0 && now - last < intervalMs)
                return false;
            Interlocked.Exchange(ref lastTickMs, now);
            return true;
        }

        private void TouchAliveCore()
        {
            Interlocked.Exchange(ref _lastRxTickMs, Environment.TickCount64);
            // The tick is always refreshed, but online is raised only while a streaming port
            // exists.
            if (_runtime.CurrentStreamingPort != null)
                SetOnline(true);
        }

        private void OnRxActivity(object? sender, DateTime utc)
        {
            // Raw RX activity counts as liveness only under the runtime's high-speed lease; at
            // other times only samples refresh it.
            if (_runtime.IsHighSpeedStreamingLeased)
                TouchAliveCore();
        }

        private void OnSample(object? sender, DriverSampleRaw sample)
        {
            // A null source is treated as empty. Samples whose trimmed source is exactly "#CYCLE"
            // are still forwarded, but they do not refresh liveness.
            string src = (sample.Source ?? string.Empty).Trim();
            if (!string.Equals(src, "#CYCLE", StringComparison.Ordinal))
                TouchAliveCore();
            try
            {
                // Subscriber exceptions are dropped so that they never reach the port that raised
                // the sample.
                SampleReceived?.Invoke(this, sample);
            }
            catch { }
        }

        private void SetOnline(bool online)
        {
            if (_online == online)
                return;
            _online = online;
            try { OnlineStateChanged?.Invoke(this, online); } catch { }
        }

        private void SetStreamingState(bool on)
        {
            if (_streamingOn == on)
                return;
            _streamingOn = on;
            try { StreamingStateChanged?.Invoke(this, on); } catch { }
        }

        /// <summary>(호출자 측) 워커를 정리한다: lease를 비우고, 스트리밍을 끄고, 루프를 중지하고, 타이머와 이벤트 연결을 해제한다.</summary>
        public async ValueTask DisposeAsync()
        {
            // The lease count is cleared before the stop. The baseline flag is cleared too, and
            // the stop runs while the loop may still be live.
            _baselineStreamingEnabled = false;
            try { Interlocked.Exchange(ref _streamingLeaseCount, 0); } catch { }

            try { await StopStreamingCoreAsync(CancellationToken.None).ConfigureAwait(false); } catch { }
            // Cancelling ends the loop's channel wait. The loop is awaited before handlers are
            // detached, so no later iteration can re-subscribe them.
            try { _cts.Cancel(); } catch { }
            try { _deadlineTimer.Change(Timeout.Infinite, Timeout.Infinite); } catch { }
            try { _deadlineTimer.Dispose(); } catch { }
            try { await _loopTask.ConfigureAwait(false); } catch { }

            // Interlocked.Exchange takes each attached instance and clears its field in one step.
            IDriverStreamingPort? s = Interlocked.Exchange(ref _attachedStreaming, null);
            if (s != null)
            {
                try { s.SampleReceived -= OnSample; } catch { }
            }

            ICommandTransport? xport = Interlocked.Exchange(ref _attachedTransport, null);
            if (xport != null)
            {
                try { xport.RxActivityUtcUpdated -= OnRxActivity; } catch { }
            }

            try { _runtime.Connected -= OnSessionConnected; } catch { }
            try { _runtime.Disconnected -= OnSessionDisconnected; } catch { }
            try { _runtime.StreamingSuppressionChanged -= OnSuppressionChanged; } catch { }

            try { _cts.Dispose(); } catch { }
        }
    }
}
