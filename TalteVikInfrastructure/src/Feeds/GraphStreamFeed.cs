/*
 * Turns single text lines from a drive's command transport into complete long-array frames and
 * raises FrameReceived for each one. Consumers call Acquire to hold the feed; the first holder
 * attaches the one line listener to the current transport, and the last release detaches it.
 * Session events rebind or unbind the transport and reset the assemblers so a new stream never
 * continues an old partial frame. For each line, the firmware branch reported by the connection
 * picks one of three assemblers, and lines that complete no frame are counted.
 */
using System;
using System.Threading;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.Repositories.Transports;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Infrastructure.Feeds
{
    /// <summary>
    /// 그래프 스트리밍 라인을 도메인 어셈블러로 조립해 프레임 단위로 발행하는 공유 피드.
    ///
    /// <para>
    /// 이 클래스는 단일 <see cref="ICommandTransport.LineReceivedUtc"/> 리스너를 소유하고
    /// 수명주기를 참조 카운트한다 — 최초로 <see cref="Acquire"/> 에 참여한 소비자가
    /// 리스너를 부착하고, 마지막 <see cref="IDisposable"/> 이 풀리면 분리한다.
    /// 소비자는 <see cref="FrameReceived"/> 이벤트만 구독한다.
    /// </para>
    ///
    /// <para>
    /// 스레드 모델: <see cref="ICommandTransport.LineReceivedUtc"/> 는 트랜스포트의
    /// 수신 스레드에서 발생한다. 이 클래스는 라인마다 그 스레드에서 조립하고
    /// <see cref="FrameReceived"/> 를 발행한다. 사용자 인터페이스 스레드로의 마샬링은
    /// 소비자의 역할이다.
    /// </para>
    /// </summary>
    public sealed class GraphStreamFeed : IGraphStreamFeed
    {
        /// <summary>
        /// Supplies the current command transport when binding and the firmware branch for every
        /// incoming line.
        /// </summary>
        private readonly IConnectionInfoSource _info;
        private readonly IConnectionEventSource _events;

        /// <summary>
        /// Guards _transport and the replacement of the three assemblers; unsubscribing from the
        /// old transport always happens after the lock is released.
        /// </summary>
        private readonly object _sync = new object();
        private ICommandTransport _transport;

        /// <summary>
        /// One assembler per firmware family, all built with the same configuration; a reset
        /// replaces them with new instances, which drops any partial frame.
        /// </summary>
        private GraphStreamFrameAssembler_Fw000 _assembler000 = new GraphStreamFrameAssembler_Fw000();
        private GraphStreamFrameAssembler _assembler300 = new GraphStreamFrameAssembler(GraphStreamTokenFormat.Legacy7Byte, false);
        private GraphStreamFrameAssembler _assembler400 = new GraphStreamFrameAssembler(GraphStreamTokenFormat.Udp10Byte, true);

        // Configure()는 Acquire() 이전에도, 스레드 간에도 호출될 수 있다.
        // 백킹 필드를 Volatile로 읽고/쓰며 어셈블러 재생성은 Lock으로 해 핸들러 스레드와의 경쟁을 피한다.
        private int _currentMask902 = 119;
        private int _currentInposRange = -1;
        private Func<bool> _currentGetServoOn;

        /// <summary>
        /// Number of live Releaser handles; moving from 0 to 1 attaches the listener, and dropping
        /// back to 0 detaches it.
        /// </summary>
        private int _refCount;
        private volatile bool _disposed;
        /// <summary>
        /// Set only by the session's suppression event; while it is true, incoming lines are
        /// dropped before assembly.
        /// </summary>
        private volatile bool _suppressed;
        /// <summary>
        /// Set to zero on each first Acquire; raised once for every non-empty line whose
        /// TryPushLine call returns false.
        /// </summary>
        private long _parseFailCount;

        /// <summary>조립된 프레임마다 발생한다(수신 스레드). (utc, longArray).</summary>
        public event Action<DateTime, long[]> FrameReceived;

        /// <summary>현재 유효 902 마스크(<see cref="Configure"/> 최종값).</summary>
        public int CurrentMask902
        {
            get { return Volatile.Read(ref _currentMask902); }
        }

        /// <summary>현재 인포지션 범위(−1 = 비활성).</summary>
        public int CurrentInposRange
        {
            get { return Volatile.Read(ref _currentInposRange); }
        }

        /// <summary>획득된 핸들이 하나 이상 있으면 true.</summary>
        public bool IsActive
        {
            get { return Volatile.Read(ref _refCount) > 0; }
        }

        /// <summary>첫 획득 이후 조립에 실패한 라인 수(진단용).</summary>
        public long ParseFailCount
        {
            get { return Interlocked.Read(ref _parseFailCount); }
        }

        /// <summary>
        /// Session events are wired here, before any Acquire, so connect and disconnect always
        /// reset the assemblers even when no consumer holds the feed.
        /// </summary>
        public GraphStreamFeed(IConnectionInfoSource info, IConnectionEventSource events)
        {
            _info = info ?? throw new ArgumentNullException("info");
            _events = events ?? throw new ArgumentNullException("events");

            _events.Connected += Session_Connected;
            _events.StreamingSuppressionChanged += Session_StreamingSuppressionChanged;
            _events.Disconnected += Session_Disconnected;

            ResetAssemblers();
        }

        private void Session_Connected(object sender, EventArgs e)
        {
            // 새 세션은 새 스트림이다: 분리되거나 오래된 잔여 프레임을 버린다.
            ResetAssemblers();
            // With no holders, the new transport is not bound here; the next first Acquire binds
            // it through BindCurrentTransport.
            if (IsActive)
            {
                BindCurrentTransport();
            }
        }

        private void Session_StreamingSuppressionChanged(object sender, bool suppressed)
        {
            // The flag is written before the reset, so lines that arrive during the reset are
            // already being dropped.
            _suppressed = suppressed;
            ResetAssemblers();
        }

        private void Session_Disconnected(object sender, EventArgs e)
        {
            ICommandTransport oldTransport;
            // The transport is cleared under the lock and unsubscribed outside it, so a handler
            // running on the receive thread never waits on _sync.
            lock (_sync)
            {
                oldTransport = _transport;
                _transport = null;
            }

            if (oldTransport != null)
            {
                try { oldTransport.LineReceivedUtc -= Transport_LineReceivedUtc; } catch { }
            }

            ResetAssemblers();
        }

        private void BindCurrentTransport()
        {
            if (_disposed)
            {
                return;
            }

            // A null transport means no session is open; nothing is bound until Connected fires
            // while the feed is active.
            ICommandTransport transport = _info.CommandTransport;
            if (transport != null)
            {
                Bind(transport);
            }
        }

        /// <summary>
        /// 소유된 라인 리스너를 명시적 트랜스포트에 바인딩한다. 테스트/수동 용도;
        /// 운영 경로는 연결 이벤트를 통해 바인딩한다.
        /// </summary>
        public void Bind(ICommandTransport transport)
        {
            if (transport == null)
            {
                throw new ArgumentNullException("transport");
            }
            if (_disposed)
            {
                return;
            }

            ICommandTransport oldTransport;
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }
                // Binding the same transport again returns early, because a second subscription
                // would deliver every line twice.
                if (object.ReferenceEquals(_transport, transport))
                {
                    return;
                }
                oldTransport = _transport;
                _transport = transport;
            }

            if (oldTransport != null)
            {
                try { oldTransport.LineReceivedUtc -= Transport_LineReceivedUtc; } catch { }
            }

            // Subscribes only after the old transport is released, then resets so the new stream
            // starts with empty assemblers.
            try { transport.LineReceivedUtc += Transport_LineReceivedUtc; } catch { }
            ResetAssemblers();
        }

        /// <summary>
        /// 그래프 조립기 입력(902 마스크의 하위 9비트, 인포지션 범위, 서보 ON 조회)을 지정하고
        /// 조립기를 재생성한다.
        /// </summary>
        public void Configure(int mask902, int inposRange = -1, Func<bool> getServoOn = null)
        {
            // 폐기된 피드는 구성을 무시한다: 화면이 여전히 구성을 내려 보낼 수 있다.
            if (_disposed)
            {
                return;
            }

            // Only the low 9 bits are kept, for example 600 & 511 = 88.
            Volatile.Write(ref _currentMask902, mask902 & 511);
            Volatile.Write(ref _currentInposRange, inposRange);
            Volatile.Write(ref _currentGetServoOn, getServoOn);

            // 어셈블러 재생성은 ResetAssemblers 안에서 Lock 으로 보호된다.
            ResetAssemblers();
        }

        /// <summary>
        /// 이 피드가 스트리밍(그래프) 경로에 참여했음을 선언한다. <see cref="IDisposable.Dispose"/>
        /// 호출로 풀리는 <see cref="IDisposable"/>을 반환한다. 첫 획득이 리스너를 부착하고
        /// 조립기를 비우며, 마지막 해제가 리스너를 분리한다. 이미 폐기된 피드는
        /// no-op 핸들을 반환한다.
        /// </summary>
        public IDisposable Acquire()
        {
            if (_disposed)
            {
                return Noop.Instance;
            }

            // Only the caller that moves the count from 0 to 1 clears the fail counter and binds;
            // a second concurrent Acquire just gets its own handle.
            if (Interlocked.Increment(ref _refCount) == 1)
            {
                Interlocked.Exchange(ref _parseFailCount, 0);
                ResetAssemblers();
                BindCurrentTransport();
            }

            // Each handle calls Release at most once, however often it is disposed.
            return new Releaser(this);
        }

        private void Release()
        {
            // With two holders, the first release takes the count from 2 to 1 and returns here;
            // only the release that reaches 0 unbinds.
            int remaining = Interlocked.Decrement(ref _refCount);
            if (remaining > 0)
            {
                return;
            }

            // 과도한 Release가 카운터를 음수로 두지 않도록 0으로 고정한다.
            if (remaining < 0)
            {
                Interlocked.CompareExchange(ref _refCount, 0, remaining);
            }

            ICommandTransport oldTransport;
            lock (_sync)
            {
                if (Volatile.Read(ref _refCount) > 0)
                {
                    return;
                }
                oldTransport = _transport;
                _transport = null;
            }

            if (oldTransport != null)
            {
                try { oldTransport.LineReceivedUtc -= Transport_LineReceivedUtc; } catch { }
            }

            ResetAssemblers();
        }

        private void ResetAssemblers()
        {
            if (_disposed)
            {
                return;
            }

            // 구성 스냅샷을 먼저 잡는다 — Configure(동일 또는 다른 스레드)와의 경쟁을 피하기 위해.
            int mask902 = Volatile.Read(ref _currentMask902) & 511;
            int inposRange = Volatile.Read(ref _currentInposRange);
            Func<bool> getServoOn = Volatile.Read(ref _currentGetServoOn);

            // All three assemblers receive the same configuration snapshot, so switching branches
            // never uses stale settings.
            lock (_sync)
            {
                GraphStreamFrameAssembler_Fw000 a000 = new GraphStreamFrameAssembler_Fw000();
                GraphStreamFrameAssembler a300 = new GraphStreamFrameAssembler(GraphStreamTokenFormat.Legacy7Byte, false);
                GraphStreamFrameAssembler a400 = new GraphStreamFrameAssembler(GraphStreamTokenFormat.Udp10Byte, true);
                a000.Configure(mask902, inposRange, getServoOn);
                a300.Configure(mask902, inposRange, getServoOn);
                a400.Configure(mask902, inposRange, getServoOn);
                _assembler000 = a000;
                _assembler300 = a300;
                _assembler400 = a400;
            }
        }

        private DriverFirmwareBranch CurrentBranch()
        {
            // The branch is read again for every line, so a branch change takes effect on the next
            // line without a reset.
            return _info.RoutingFirmwareBranch;
        }

        private void Transport_LineReceivedUtc(object sender, ICommandTransport.LineReceivedUtcEventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            // 스트리밍이 억제된 동안 수신된 라인은 버린다.
            if (_suppressed)
            {
                return;
            }

            // 획득이 모두 해제된 뒤 도착한 라인은 조립하지 않는다.
            if (!IsActive)
            {
                return;
            }

            // A null line is treated as empty and dropped without counting as a parse failure.
            string line = e.Line ?? "";
            if (line.Length == 0)
            {
                return;
            }

            bool complete;
            long[] arr;
            DriverFirmwareBranch branch = CurrentBranch();
            // Both MC110 branches use the Fw000 assembler, Mc300_Fw400 uses the 10-byte
            // UDP token format, and every other branch, including ones not listed here, uses the
            // 7-byte legacy format.
            if (IsMc110(branch))
            {
                complete = _assembler000.TryPushLine(line, out arr);
            }
            else if (branch == DriverFirmwareBranch.Mc300_Fw400)
            {
                complete = _assembler400.TryPushLine(line, out arr);
            }
            else
            {
                complete = _assembler300.TryPushLine(line, out arr);
            }

            // Any line that does not finish a frame increments the counter and raises no event.
            if (!complete)
            {
                Interlocked.Increment(ref _parseFailCount);
                return;
            }

            try
            {
                // The timestamp comes from the transport event, not from the assembler, so every
                // frame carries the receive time of the line that completed it.
                FrameReceived?.Invoke(e.Utc, arr);
            }
            catch (Exception)
            {
                // 구독자의 콜백 예외가 스트리밍 경로 전체를 끊지 않도록 격리한다.
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before any unsubscribing, so Acquire, Bind, Configure and line handlers that
            // race with disposal return early.
            _disposed = true;

            // Each unsubscribe is wrapped on its own, so a failure on one event still lets the
            // others and the transport detach.
            try { _events.Connected -= Session_Connected; } catch { }
            try { _events.StreamingSuppressionChanged -= Session_StreamingSuppressionChanged; } catch { }
            try { _events.Disconnected -= Session_Disconnected; } catch { }

            ICommandTransport transport;
            lock (_sync)
            {
                transport = _transport;
                _transport = null;
            }

            if (transport != null)
            {
                try { transport.LineReceivedUtc -= Transport_LineReceivedUtc; } catch { }
            }
        }

        /// <summary>
        /// Handle returned by Acquire; Interlocked.Exchange clears the owner on the first Dispose,
        /// so a second Dispose sees null and cannot decrement the count again.
        /// </summary>
        private sealed class Releaser : IDisposable
        {
            private GraphStreamFeed _owner;

            public Releaser(GraphStreamFeed owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                GraphStreamFeed owner = Interlocked.Exchange(ref _owner, null);
                if (owner != null)
                {
                    owner.Release();
                }
            }
        }

        /// <summary>
        /// Shared handle returned after disposal; disposing it never touches the reference count.
        /// </summary>
        private sealed class Noop : IDisposable
        {
            public static readonly Noop Instance = new Noop();
            private Noop() { }
            public void Dispose() { }
        }
    }
}
