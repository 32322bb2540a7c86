/*
 * Sends one text command at a time to a serial device and waits, under a timeout, for either a
 * single text reply or a fixed number of reply bytes. A send semaphore lets only one exchange run
 * at a time. Each send parks a completion source under a shared lock. The port's DataReceived
 * handler appends incoming bytes to a shared buffer, then either completes the pending byte
 * request or splits the buffer into lines and decides which line answers the pending command.
 * Every non-empty line is also queued with a spread-out timestamp and raised as events by a
 * background loop, so handlers run neither on the serial thread nor under the lock.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Diagnostics;
namespace TalteVik.Infrastructure.Transports.Serial
{
    /// <summary>
    /// Owns the SerialPort for its whole life: construction opens the port and starts the dispatch
    /// loop, and DisposeAsync is the only path that stops both.
    /// </summary>
    public sealed class SerialCommandTransport : ICommandTransport, IAsyncDisposable
    {
        /// <summary>
        /// The same ASCII encoding turns outgoing commands into bytes and received line bytes back
        /// into strings.
        /// </summary>
        private readonly Encoding _enc = Encoding.ASCII;

        /// <summary>
        /// Guards _rx, the pending-request fields, _pendingCmd and _lineQueue; both the serial
        /// event thread and sending callers take it.
        /// </summary>
        private readonly object _gate = new();
        /// <summary>
        /// Bytes not yet consumed as a line or a byte reply; it persists across DataReceived calls
        /// so partial lines and partial frames accumulate until complete.
        /// </summary>
        private readonly List<byte> _rx = new(capacity: 8 * 1024);

        /// <summary>
        /// SendAsync, SendBytesAsync and DrainAsync each hold this for their whole exchange, so at
        /// most one of _pendingLine or _pendingBytes is set at a time.
        /// </summary>
        private readonly SemaphoreSlim _sendGate = new(1, 1);
        private readonly SerialPort _port;

        /// <summary>
        /// Completed by OnDataReceived when a line qualifies as the answer to the current text
        /// command; _pendingBytes is completed once _pendingBytesExpected bytes are buffered.
        /// </summary>
        private TaskCompletionSource<string>? _pendingLine;
        private TaskCompletionSource<byte[]>? _pendingBytes;
        private int _pendingBytesExpected;

        /// <summary>
        /// Trimmed text of the command awaiting a reply; OnDataReceived classifies it to decide
        /// which lines count as the answer, and an empty value means nothing is pending.
        /// </summary>
        private string _pendingCmd = "";
        private readonly int _defaultTimeoutMs;
        private readonly string _portName;

        private long _lastRxUtcTicks; // DateTime.UtcNow.Ticks (0 = 아직 없음)
        /// <summary>
        /// Timestamp given to the last queued dispatch line; the next multi-line batch spreads its
        /// lines between this value and its own batch time, and 0 means no history.
        /// </summary>
        private long _lastDispatchLineUtcTicks;
        /// <summary>
        /// Byte length of a $$MP reply; only byte requests of exactly this length get header
        /// alignment.
        /// </summary>
        private const int Mc200MpFrameLength = 150;
        private bool _pendingBytesNeedMpFraming;

        /// <summary>
        /// Cancelled only by DisposeAsync to end the dispatch loop.
        /// </summary>
        private readonly CancellationTokenSource _rxCts = new();
        private readonly Task _lineDispatchLoop;
        private readonly Queue<ICommandTransport.LineReceivedUtcEventArgs> _lineQueue = new(capacity: 256);
        /// <summary>
        /// Released when the queue goes from empty to non-empty; the loop then drains the whole
        /// queue, so one release covers every line queued before it runs.
        /// </summary>
        private readonly SemaphoreSlim _linePulse = new(0, int.MaxValue);
        /// <summary>
        /// 0 while live, set once to 1 by DisposeAsync; checked before writes and reads so no new
        /// work starts during teardown.
        /// </summary>
        private int _disposing;

        /// <summary>
        /// Both events are raised from the dispatch loop task, never from the serial thread, and
        /// for each line LineReceivedUtc fires before LineReceived.
        /// </summary>
        public event EventHandler<string>? LineReceived;
        public event EventHandler<ICommandTransport.LineReceivedUtcEventArgs>? LineReceivedUtc;

        public SerialCommandTransport(EndpointOpenConfig.Serial cfg)
        {
            if (cfg is null) throw new ArgumentNullException(nameof(cfg));

            // A ReadTimeoutMs of zero or less still leaves a 1 ms default for SendAsync and
            // SendBytesAsync, while the port itself gets the raw value.
            _defaultTimeoutMs = Math.Max(1, cfg.ReadTimeoutMs);
            _portName = cfg.PortName ?? "";

            _port = new SerialPort(cfg.PortName, cfg.BaudRate)
            {
                ReadTimeout = cfg.ReadTimeoutMs,
                WriteTimeout = cfg.WriteTimeoutMs,
                DtrEnable = cfg.DtrEnable,
                RtsEnable = cfg.RtsEnable
            };

            // The dispatch loop is started before the handler is attached and the port opened, so
            // it is already waiting when the first line arrives.
            _lineDispatchLoop = Task.Run(LineDispatchLoopAsync);
            _port.DataReceived += OnDataReceived;
            try
            {
                _port.Open();
            }
            catch
            {
                // A port that fails to open ends the dispatch loop and is released here, since no
                // caller gets an instance to dispose.
                _rxCts.Cancel();
                _port.Dispose();
                throw;
            }
            // Mono never raises DataReceived: there a read loop calls the same handler.
            if (Type.GetType("Mono.Runtime") != null)
                _ = Task.Run(PollDataReceivedAsync);
        }

        private async Task PollDataReceivedAsync()
        {
            while (Volatile.Read(ref _disposing) == 0)
            {
                try { if (_port.IsOpen && _port.BytesToRead > 0) OnDataReceived(_port, null!); } catch { }
                await Task.Delay(1).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Resets the exchange state: taking the send gate first waits out any command in flight,
        /// then buffered bytes, pending fields, undispatched lines and timestamp history are
        /// dropped and the driver's input and output buffers are discarded. Cancellation or a
        /// disposed gate ends it quietly.
        /// </summary>
        public async Task DrainAsync(CancellationToken ct = default)
        {
            if (Volatile.Read(ref _disposing) != 0)
                return;

            bool acquired = false;

            try
            {
                try
                {
                    await _sendGate.WaitAsync(ct).ConfigureAwait(false);
                    acquired = true;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                // Cleared under _gate so a concurrent DataReceived sees either the old buffer or
                // an empty one, never a half-cleared state.
                lock (_gate)
                {
                    _rx.Clear();
                    _pendingLine = null;
                    _pendingBytes = null;
                    _pendingBytesExpected = 0;
                    _pendingCmd = "";
                    _pendingBytesNeedMpFraming = false;
                    _lineQueue.Clear();
                    // Zeroing the history makes the next multi-line batch use cold-start
                    // spreading.
                    Interlocked.Exchange(ref _lastDispatchLineUtcTicks, 0);
                }

                try
                {
                    // Driver discards can throw if the port has closed; failures are ignored
                    // because draining is best-effort.
                    _port.DiscardInBuffer();
                }
                catch
                {
                }

                try
                {
                    _port.DiscardOutBuffer();
                }
                catch
                {
                }
            }
            finally
            {
                if (acquired)
                {
                    try
                    {
                        _sendGate.Release();
                    }
                    catch
                    {
                    }
                }
            }
        }

        // ICommandTransport
        public async Task<string> SendAsync(string line, int timeoutMs, CancellationToken ct = default)
        {
            // Returns the line OnDataReceived picks as the reply; an empty string stands for every
            // non-answer: blank command, write failure, timeout, cancellation of the reply wait,
            // or disposal. A non-positive timeout falls back to the configured default.
            line = (line ?? "").Trim();
            if (line.Length == 0) return "";
            if (timeoutMs <= 0) timeoutMs = _defaultTimeoutMs;

            bool acquired = false;
            TaskCompletionSource<string> tcs;

            try
            {
                // Cancellation while waiting for the gate is not caught here and reaches the
                // caller as OperationCanceledException; only the reply wait below turns it into an
                // empty result.
                await _sendGate.WaitAsync(ct).ConfigureAwait(false);
                acquired = true;

                // The waiter is registered before the write so a reply arriving right after the
                // bytes leave cannot be missed. RunContinuationsAsynchronously keeps the awaiting
                // caller from resuming on the serial thread.
                lock (_gate)
                {
                    _pendingBytes = null;
                    _pendingBytesExpected = 0;

                    tcs = new TaskCompletionSource<string>(
                        TaskCreationOptions.RunContinuationsAsynchronously);
                    _pendingLine = tcs;
                    _pendingCmd = line;
                    _pendingBytesNeedMpFraming = false;
                }

                ComTransportDebugLog.Tx(_portName, line);

                long t0 = Stopwatch.GetTimestamp();

                // A failed write removes only its own waiter; ReferenceEquals keeps it from
                // clearing a waiter it does not own.
                if (!TryWriteLine(line))
                {
                    lock (_gate)
                    {
                        if (ReferenceEquals(_pendingLine, tcs))
                            _pendingLine = null;
                        _pendingCmd = "";
                    }

                    return "";
                }

                string response;
                try
                {
                    // WaitAsync throws TimeoutException when the reply is late and
                    // OperationCanceledException when ct fires; each path unhooks the waiter so a
                    // late line is not taken as the answer to the next command.
                    response = await tcs.Task.WaitAsync(
                        TimeSpan.FromMilliseconds(timeoutMs),
                        ct).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    // After a timeout, leftover bytes in _rx and in the driver are thrown away so
                    // a late reply cannot be read as the reply to the following command.
                    lock (_gate)
                    {
                        if (ReferenceEquals(_pendingLine, tcs))
                            _pendingLine = null;
                        _pendingCmd = "";
                        _rx.Clear();
                    }

                    try
                    {
                        _port.DiscardInBuffer();
                    }
                    catch
                    {
                    }

                    // Stopwatch ticks to milliseconds, e.g. 2,500,000 ticks at a 10,000,000 Hz
                    // frequency give 250 ms.
                    double ms = (Stopwatch.GetTimestamp() - t0) * 1000.0 / Stopwatch.Frequency;
                    ComTransportDebugLog.RxLine(_portName, "", ms, timeout: true);

                    return "";
                }
                catch (OperationCanceledException)
                {
                    // Unlike a timeout, cancellation keeps whatever is buffered in _rx and the
                    // driver.
                    lock (_gate)
                    {
                        if (ReferenceEquals(_pendingLine, tcs))
                            _pendingLine = null;
                        _pendingCmd = "";
                    }

                    return "";
                }

                double elapsedMs = (Stopwatch.GetTimestamp() - t0) * 1000.0 / Stopwatch.Frequency;
                response ??= "";

                ComTransportDebugLog.RxLine(_portName, response, elapsedMs, timeout: false);

                return response;
            }
            finally
            {
                if (acquired)
                {
                    try
                    {
                        _sendGate.Release();
                    }
                    catch
                    {
                    }
                }
            }
        }

        // ICommandTransport
        public async Task<byte[]> SendBytesAsync(string line, int expectedBytes, int timeoutMs, CancellationToken ct = default)
        {
            // Sends a command whose reply is a fixed count of raw bytes, returned as soon as
            // expectedBytes are buffered; a blank command, non-positive expectedBytes, write
            // failure, timeout or cancelled reply wait all give an empty array.
            line = (line ?? "").Trim();
            if (line.Length == 0) return Array.Empty<byte>();
            if (expectedBytes <= 0) return Array.Empty<byte>();
            if (timeoutMs <= 0) timeoutMs = _defaultTimeoutMs;

            bool acquired = false;
            TaskCompletionSource<byte[]> tcs;

            try
            {
                await _sendGate.WaitAsync(ct).ConfigureAwait(false);
                acquired = true;

                // Setting _pendingBytes switches OnDataReceived into byte mode: while it is set
                // incoming data is never split into lines, so no line events fire during a binary
                // reply.
                lock (_gate)
                {
                    _pendingLine = null;

                    tcs = new TaskCompletionSource<byte[]>(
                        TaskCreationOptions.RunContinuationsAsynchronously);
                    _pendingBytes = tcs;
                    _pendingBytesExpected = expectedBytes;
                    _pendingCmd = line;
                    // Header alignment is switched on only for $$MP with an expected length of
                    // 150.
                    _pendingBytesNeedMpFraming = IsMc200MpRequest(line, expectedBytes);
                }

                ComTransportDebugLog.Tx(_portName, line);

                long t0 = Stopwatch.GetTimestamp();

                if (!TryWriteLine(line))
                {
                    lock (_gate)
                    {
                        if (ReferenceEquals(_pendingBytes, tcs))
                        {
                            _pendingBytes = null;
                            _pendingBytesExpected = 0;
                        }
                        _pendingCmd = "";
                        _pendingBytesNeedMpFraming = false;
                    }

                    return Array.Empty<byte>();
                }

                byte[] response;
                try
                {
                    response = await tcs.Task.WaitAsync(
                        TimeSpan.FromMilliseconds(timeoutMs),
                        ct).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    // Same cleanup as the text timeout: unhook the waiter, reset the byte-mode
                    // fields and drop stale input.
                    lock (_gate)
                    {
                        if (ReferenceEquals(_pendingBytes, tcs))
                        {
                            _pendingBytes = null;
                            _pendingBytesExpected = 0;
                        }
                        _pendingCmd = "";
                        _pendingBytesNeedMpFraming = false;

                        _rx.Clear();
                    }

                    try
                    {
                        _port.DiscardInBuffer();
                    }
                    catch
                    {
                    }

                    double msTimeout = (Stopwatch.GetTimestamp() - t0) * 1000.0 / Stopwatch.Frequency;
                    ComTransportDebugLog.RxBytes(_portName, line, Array.Empty<byte>(), msTimeout, timeout: true);

                    return Array.Empty<byte>();
                }
                catch (OperationCanceledException)
                {
                    lock (_gate)
                    {
                        if (ReferenceEquals(_pendingBytes, tcs))
                        {
                            _pendingBytes = null;
                            _pendingBytesExpected = 0;
                        }
                        _pendingCmd = "";
                        _pendingBytesNeedMpFraming = false;
                    }

                    return Array.Empty<byte>();
                }

                double elapsedMs = (Stopwatch.GetTimestamp() - t0) * 1000.0 / Stopwatch.Frequency;
                response ??= Array.Empty<byte>();

                ComTransportDebugLog.RxBytes(_portName, line, response, elapsedMs, timeout: false);

                return response;
            }
            finally
            {
                if (acquired)
                {
                    try
                    {
                        _sendGate.Release();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from the port is read as closed rather than passed on.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                try
                {
                    return _port.IsOpen;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Passes the command through CommandLineFormatter.NormalizeToCr, encodes it as ASCII and
        /// writes it synchronously. Returns false rather than throwing when disposing, when the
        /// port is closed, or on InvalidOperationException, IOException or TimeoutException.
        /// </summary>
        private bool TryWriteLine(string cmd)
        {
            if (Volatile.Read(ref _disposing) != 0)
                return false;

            try
            {
                if (_port.IsOpen == false)
                    return false;

                string w = TalteVik.Domain.Logics.CommandLineFormatter.NormalizeToCr(cmd);
                var bytes = _enc.GetBytes(w);
                _port.Write(bytes, 0, bytes.Length);

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on the serial port's event thread. It reads all bytes the driver holds and appends
        /// them to _rx. It then either completes a pending byte request or cuts _rx into lines at
        /// CR or LF, choosing at most one line as the pending text reply and collecting every
        /// non-empty line for dispatch. Completions and the dispatch wake-up run only after the
        /// lock is released.
        /// </summary>
        private void OnDataReceived(object? sender, SerialDataReceivedEventArgs e)
        {
            if (Volatile.Read(ref _disposing) != 0)
                return;

            byte[] read;

            try
            {
                // Any exception during the read ends the handler without touching _rx.
                int available = _port.BytesToRead;
                if (available <= 0)
                    return;

                read = new byte[available];
                int n = _port.Read(read, 0, available);

                if (n <= 0)
                    return;
                // Read may return fewer bytes than BytesToRead reported; the array is shrunk so
                // only real data is appended.
                if (n != available)
                    Array.Resize(ref read, n);
            }
            catch
            {
                return;
            }

            // RX 이벤트 시점으로 배치 타임스탬프 기록
            var batchUtc = DateTime.UtcNow;
            // Activity is recorded for every successful read, including bytes that never complete
            // a line or frame.
            TouchRxActivityUtc(batchUtc);

            TaskCompletionSource<byte[]>? completeBytes = null;
            byte[]? bytesResult = null;

            TaskCompletionSource<string>? completeText = null;
            string? textResult = null;
            bool wakeDispatch = false;

            lock (_gate)
            {
                int need = _rx.Count + read.Length;
                if (_rx.Capacity < need)
                    _rx.Capacity = need;

                _rx.AddRange(read);

                // 1) byte 응답
                if (_pendingBytes is not null && _pendingBytesExpected > 0)
                {
                    // Alignment drops leading bytes up to the first header byte, so stray bytes in
                    // front of a $$MP frame are not counted toward its 150.
                    if (_pendingBytesNeedMpFraming && _pendingBytesExpected == Mc200MpFrameLength)
                    {
                        AlignToMc200MpHeader(_rx);
                    }

                    // Not enough yet: the request stays pending and the next DataReceived tries
                    // again.
                    if (_rx.Count < _pendingBytesExpected)
                        return;

                    // Exactly _pendingBytesExpected bytes are taken from the front; any surplus
                    // stays in _rx and is parsed as text on the next event once byte mode has
                    // ended.
                    bytesResult = TakeFront(_rx, _pendingBytesExpected);

                    completeBytes = _pendingBytes;
                    _pendingBytes = null;
                    _pendingBytesExpected = 0;
                    _pendingCmd = "";
                    _pendingBytesNeedMpFraming = false;
                }
                else
                {
                    // 2) 텍스트 라인 드레인
                    bool wantLineEvent = LineReceivedUtc is not null || LineReceived is not null;
                    // Lines are collected only if some handler is subscribed at this moment; lines
                    // seen with no subscriber are never queued.
                    List<string>? dispatchLines = null;

                    while (true)
                    {
                        int lineEnd = IndexOfEol(_rx);
                        if (lineEnd < 0)
                            break;

                        // A pooled buffer holds the line bytes; renting at least one byte avoids a
                        // zero-length rent for an empty line, and the finally returns the buffer
                        // even on continue.
                        var lineBytesSpan = ArrayPool<byte>.Shared.Rent(lineEnd == 0 ? 1 : lineEnd);
                        try
                        {
                            if (lineEnd > 0)
                                _rx.CopyTo(0, lineBytesSpan, 0, lineEnd);

                            // Consumes the terminator plus any following run of CR and LF, so CRLF
                            // pairs and blank lines go together; e.g. buffer "abc\r\n\r\nX" yields
                            // line "abc", removes seven bytes and leaves "X".
                            int consumeEnd = lineEnd + 1;
                            while (consumeEnd < _rx.Count && (_rx[consumeEnd] == '\r' || _rx[consumeEnd] == '\n'))
                                consumeEnd++;

                            _rx.RemoveRange(0, consumeEnd);

                            // Spaces, tabs and NUL bytes are trimmed; a line that ends up empty
                            // neither answers a command nor is dispatched.
                            string line = _enc.GetString(lineBytesSpan, 0, lineEnd)
                                .Trim(' ', '\t', '\0');
                            if (line.Length == 0)
                                continue;

                            bool isStreamLike = LooksLikeStreamOrDataLine(line);
                            if (isStreamLike)
                            {
                                ComTransportDebugLog.RxEventLine(_portName, line);
                            }

                            // Every non-empty line is queued for the events, including the one
                            // chosen as the reply.
                            if (wantLineEvent)
                            {
                                dispatchLines ??= new List<string>(8);
                                dispatchLines.Add(line);
                            }

                            // Only the first qualifying line of a batch answers the command; later
                            // lines in the same batch are only dispatched.
                            if (_pendingLine is not null && completeText is null)
                            {
                                var replyKind = ClassifyPendingCommand(_pendingCmd);

                                bool pendingExpectsText =
                                    replyKind == PendingCommandReplyKind.Text ||
                                    replyKind == PendingCommandReplyKind.StreamLikeText;

                                // $G+ is the only command for which a graph frame line can become
                                // the answer.
                                bool pendingIsGraphCmd =
                                    string.Equals(_pendingCmd, "$G+", StringComparison.OrdinalIgnoreCase) &&
                                    TalteVik.Domain.Logics.GraphStreamFrameAssembler.LooksLikeGraphFrameLine(line);

                                // ACK-only 명령은 완성 프레임이 앞에 오고 `.` / `?`가 뒤에 붙는 경우가 있다.
                                // 이때 프레임을 response로 오인하지 말고 ack만 뽑아서 처리해야 한다.
                                if (!pendingExpectsText)
                                {
                                    // For ack-only kinds the answer is the ack character itself: a
                                    // bare "." or "?" line, or, for AckOnlyWithEmbeddedTail, the
                                    // final character of a stream-like line, e.g. "1,2,3." answers
                                    // with ".". $G+ is of that kind, so a stream-like frame line
                                    // ending in an ack returns the ack, not the frame.
                                    string embeddedAck =
                                        replyKind == PendingCommandReplyKind.AckOnlyWithEmbeddedTail
                                            ? GetEmbeddedAckFromStreamLikeLine(line, isStreamLike)
                                            : "";

                                    if (embeddedAck.Length == 0)
                                    {
                                        if (pendingIsGraphCmd)
                                        {
                                            // $G+ 그래프 프레임 라인은 그대로 응답으로 완료
                                            completeText = _pendingLine;
                                            _pendingLine = null;
                                            _pendingCmd = "";
                                            textResult = line;
                                            continue;
                                        }

                                        // Any other line leaves an ack-only command waiting; it
                                        // still reaches the dispatch queue.
                                        if (line != "." && line != "?")
                                            continue;

                                        embeddedAck = line;
                                    }

                                    completeText = _pendingLine;
                                    _pendingLine = null;
                                    _pendingCmd = "";
                                    textResult = embeddedAck;
                                    continue;
                                }

                                // A lone "." is never a text reply; the wait continues for the
                                // data line.
                                if (line == ".")
                                    continue;

                                // "?" ends a text command at once and is returned as its reply.
                                if (line == "?")
                                {
                                    completeText = _pendingLine;
                                    _pendingLine = null;
                                    _pendingCmd = "";
                                    textResult = line;
                                    continue;
                                }

                                // A text command is answered by the first line without a comma
                                // that is not stream-like; e.g. for "100" a line "1,2,3" is
                                // skipped and a following "42" is returned.
                                if (isStreamLike || line.Contains(','))
                                {
                                    if (!string.Equals(_pendingCmd, "$G+", StringComparison.OrdinalIgnoreCase))
                                        continue;
                                }

                                completeText = _pendingLine;
                                _pendingLine = null;
                                _pendingCmd = "";
                                textResult = line;
                            }
                        }
                        finally
                        {
                            ArrayPool<byte>.Shared.Return(lineBytesSpan);
                        }
                    }

                    // 배치에 찍힌 타임스탬프로 큐잉
                    if (dispatchLines is { Count: > 0 })
                    {
                        // The loop is pulsed only when the queue was empty, because a non-empty
                        // queue means a pulse is already pending or the loop is still draining;
                        // both checks happen under _gate, so no line is stranded.
                        bool wasIdle = (_lineQueue.Count == 0);
                        EnqueueDispatchLinesUnderLock(dispatchLines, batchUtc);

                        if (wasIdle)
                            wakeDispatch = true;
                    }
                }
            }

            // TrySetResult does nothing if the task already has a result, so a waiter finished by
            // another path is left as it is.
            if (completeBytes is not null)
                completeBytes.TrySetResult(bytesResult ?? Array.Empty<byte>());

            if (completeText is not null)
                completeText.TrySetResult(textResult ?? "");

            if (wakeDispatch)
            {
                try
                {
                    // Errors from the pulse, such as a full or disposed semaphore, are ignored; a
                    // missed pulse only matters if the queue was empty, and then a later line
                    // pulses again.
                    _linePulse.Release();
                }
                catch (SemaphoreFullException)
                {
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Background consumer for _lineQueue: waits for a pulse, then dequeues one line at a time
        /// under _gate and raises LineReceivedUtc and then LineReceived outside it, so handlers can
        /// call back into this transport without blocking on the lock. Handler exceptions are
        /// swallowed so one subscriber cannot stop dispatch. The loop exits when _rxCts is
        /// cancelled.
        /// </summary>
        private async Task LineDispatchLoopAsync()
        {
            CancellationToken ct = _rxCts.Token;

            while (!ct.IsCancellationRequested)
            {
                try
                {
                    await _linePulse.WaitAsync(ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch
                {
                    // Any other wait failure simply retries until cancellation ends the loop.
                    continue;
                }

                while (true)
                {
                    ICommandTransport.LineReceivedUtcEventArgs? utcLine = null;

                    lock (_gate)
                    {
                        if (_lineQueue.Count > 0)
                            utcLine = _lineQueue.Dequeue();
                    }

                    if (utcLine is null)
                        break;

                    try
                    {
                        LineReceivedUtc?.Invoke(this, utcLine);
                    }
                    catch
                    {
                    }

                    try
                    {
                        LineReceived?.Invoke(this, utcLine.Line);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Assigns each line of one received batch a UTC timestamp so lines that arrived in a
        /// single read still get increasing times. Callers hold _gate. E.g. with the previous line
        /// at tick 1,000,000 and a three-line batch at 1,030,000, the step is 10,000 and the lines
        /// get 1,010,000, 1,020,000 and 1,030,000.
        /// </summary>
        private void EnqueueDispatchLinesUnderLock(List<string> lines, DateTime batchUtc)
        {
            if (lines is null || lines.Count == 0)
                return;

            int n = lines.Count;

            long batchTicks = batchUtc.Ticks;
            long lastTicks = Volatile.Read(ref _lastDispatchLineUtcTicks);

            // 라인 하나이거나 시각이 역행한 경우 - 타임스탬프는 배치와 동일
            if (n == 1 || (lastTicks > 0 && batchTicks <= lastTicks))
            {
                // Every line shares the batch time, and the history becomes the batch time.
                for (int i = 0; i < n; i++)
                    _lineQueue.Enqueue(new ICommandTransport.LineReceivedUtcEventArgs(batchUtc, lines[i]));

                Volatile.Write(ref _lastDispatchLineUtcTicks, batchTicks);
                return;
            }

            // 라인이 여러 개: 틱 타임라인에서 균등 분산
            long startTicks;
            long windowTicks;

            // With no history the window is 10,000 ticks per line ending at the batch time: four
            // lines at batch tick T get T-30,000, T-20,000, T-10,000 and T.
            if (lastTicks <= 0)
            {
                // 콜드 스타트: 약 라인당 1 ms 백데이트
                windowTicks = 10_000L * n;
                startTicks = batchTicks - windowTicks;
            }
            else
            {
                windowTicks = batchTicks - lastTicks;
                startTicks = lastTicks;
            }

            // Integer division can leave the last line short of batchTicks, e.g. window 10 with 3
            // lines gives step 3 and a last time of start+9; overshoot only comes from the minimum
            // step of 1 when the window is smaller than the line count, and the clamp below caps
            // it.
            long stepTicks = Math.Max(1, windowTicks / n);
            long currentTicks = startTicks;

            for (int i = 0; i < n; i++)
            {
                currentTicks += stepTicks;
                if (currentTicks > batchTicks)
                    currentTicks = batchTicks; // 마지막 라인을 batchTicks 근처에 고정

                var ts = new DateTime(currentTicks, DateTimeKind.Utc);

                _lineQueue.Enqueue(new ICommandTransport.LineReceivedUtcEventArgs(ts, lines[i]));
            }

            // The last assigned time opens the next batch's window.
            Volatile.Write(ref _lastDispatchLineUtcTicks, currentTicks);
        }

        /// <summary>
        /// Position of the first CR or LF, or -1 when no complete line is buffered yet.
        /// </summary>
        private static int IndexOfEol(List<byte> a)
        {
            for (int i = 0; i < a.Count; i++)
            {
                byte b = a[i];
                if (b == (byte)'\r' || b == (byte)'\n')
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Decides from the command text how OnDataReceived picks the reply: AckOnly and
        /// AckOnlyWithEmbeddedTail wait for "." or "?", while Text and StreamLikeText take "?" or
        /// the first line without a comma that is not stream-like. An empty command counts as
        /// AckOnly.
        /// </summary>
        private static PendingCommandReplyKind ClassifyPendingCommand(string cmd)
        {
            cmd = (cmd ?? "").Trim();
            if (cmd.Length == 0)
                return PendingCommandReplyKind.AckOnly;

            // 숫자로 시작하는 명령: '='가 있으면 쓰기(ACK-only), 없으면 읽기(Text)
            if (char.IsDigit(cmd[0]) ||
                (cmd[0] == '-' && cmd.Length > 1 && char.IsDigit(cmd[1])))
            {
                // E.g. "100" is a read returning Text, while "100=5" and "-3=1" are AckOnly
                // writes.
                int eqDigit = cmd.IndexOf('=');
                if (eqDigit >= 0)
                {
                    if (eqDigit > 0 && int.TryParse(cmd.AsSpan(0, eqDigit), NumberStyles.Integer, CultureInfo.InvariantCulture, out int da) && da == 120)
                        return PendingCommandReplyKind.AckOnlyWithEmbeddedTail;

                    return PendingCommandReplyKind.AckOnly;
                }

                return PendingCommandReplyKind.Text;
            }

            // $로 시작하는 명령
            if (string.Equals(cmd, "$V", StringComparison.OrdinalIgnoreCase))
                return PendingCommandReplyKind.Text;

            // "$r" and "$R" differ only by case, lower case being ack-only and upper case a
            // stream-like read, hence the ordinal comparisons here.
            if (string.Equals(cmd, "$r", StringComparison.Ordinal))
                return PendingCommandReplyKind.AckOnly;

            if (string.Equals(cmd, "$R", StringComparison.Ordinal) ||
                string.Equals(cmd, "$X", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$E", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$Edev", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$Espd", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$Ecur", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$Rcur", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$i", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cmd, "$abschk", StringComparison.OrdinalIgnoreCase))
            {
                return PendingCommandReplyKind.StreamLikeText;
            }

            // ACK-only 명령은 완성 프레임이 앞에 나오고 `.` / `?`가 뒤에 붙을 수 있음
            if (cmd[0] == '$')
                return PendingCommandReplyKind.AckOnlyWithEmbeddedTail;

            // Only commands caught by none of the checks above get here, so the prefix may carry a
            // sign, e.g. "+120=1" parses as 120 and selects AckOnlyWithEmbeddedTail; everything
            // else falls to AckOnly.
            int eq = cmd.IndexOf('=');
            if (eq > 0 && int.TryParse(cmd.AsSpan(0, eq), NumberStyles.Integer, CultureInfo.InvariantCulture, out int ai) && ai == 120)
                return PendingCommandReplyKind.AckOnlyWithEmbeddedTail;

            // address=value는 ACK-only임
            return PendingCommandReplyKind.AckOnly;
        }

        /// <summary>
        /// Returns the trailing "." or "?" of a stream-like line, otherwise an empty string.
        /// </summary>
        private static string GetEmbeddedAckFromStreamLikeLine(string line, bool isStreamLike)
        {
            if (!isStreamLike || string.IsNullOrWhiteSpace(line))
                return "";

            char tail = line[line.Length - 1];

            return tail switch
            {
                '.' or '?' => tail.ToString(),
                _          => ""
            };
        }

        /// <summary>
        /// True for a comma-separated line of at least three numeric fields, with an optional
        /// trailing "." or "?". Each field may be decimal, 0x-prefixed hex or bare hex of up to
        /// eight digits. E.g. "10,-5,0x1F?" qualifies, while "10,20" and "10,abc!,3" do not.
        /// </summary>
        private static bool LooksLikeStreamOrDataLine(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;

            if (s.IndexOf(',') < 0)
                return false;

            string payload = s.Trim(' ', '\t', '\0');

            // The payload cannot be empty here because it still holds a comma.
            char last = payload[payload.Length - 1];
            if (last == '.' || last == '?')
                payload = payload.Substring(0, payload.Length - 1).TrimEnd();

            // A trailing comma yields an empty last field, which fails the token check.
            string[] parts = payload.Split(',');
            if (parts.Length < 3)
                return false;

            for (int i = 0; i < parts.Length; i++)
            {
                if (!LooksLikeInt32Token(parts[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Decimal is tried first so signed values like "-5" pass; hex forms are capped at eight
        /// digits so they fit 32 bits, and bare letters a to f, such as "beef", count as hex.
        /// </summary>
        private static bool LooksLikeInt32Token(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return false;

            token = token.Trim();

            if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                return true;

            if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                var span = token.AsSpan(2);
                if (span.Length == 0 || span.Length > 8)
                    return false;

                return uint.TryParse(span, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
            }

            if (token.Length == 0 || token.Length > 8)
                return false;

            return uint.TryParse(token, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Runs once; the exchange on _disposing makes repeat calls return at once. The handler is
        /// detached and pending waiters are completed with empty results so blocked senders return.
        /// The dispatch loop is then cancelled, pulsed and awaited before the port is closed and
        /// the objects the loop and senders use are disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (Interlocked.Exchange(ref _disposing, 1) != 0)
                return;

            TaskCompletionSource<string>? pendingTextTcs = null;
            TaskCompletionSource<byte[]>? pendingBytesTcs = null;

            try
            {
                _port.DataReceived -= OnDataReceived;
            }
            catch
            {
            }

            lock (_gate)
            {
                pendingTextTcs = _pendingLine;
                _pendingLine = null;

                pendingBytesTcs = _pendingBytes;
                _pendingBytes = null;
                _pendingBytesExpected = 0;
                _pendingCmd = "";
                _pendingBytesNeedMpFraming = false;

                _rx.Clear();
                _lineQueue.Clear();
                Interlocked.Exchange(ref _lastDispatchLineUtcTicks, 0);
            }

            try
            {
                pendingTextTcs?.TrySetResult("");
            }
            catch
            {
            }

            try
            {
                pendingBytesTcs?.TrySetResult(Array.Empty<byte>());
            }
            catch
            {
            }

            try
            {
                _rxCts.Cancel();
            }
            catch
            {
            }

            try
            {
                _linePulse.Release();
            }
            catch
            {
            }

            try
            {
                await _lineDispatchLoop.ConfigureAwait(false);
            }
            catch
            {
            }

            try
            {
                if (_port.IsOpen)
                    _port.Close();
            }
            catch
            {
            }

            try
            {
                _port.Dispose();
            }
            catch
            {
            }

            try
            {
                // Senders already holding or waiting for the gate finish first; with the port
                // closed their writes fail at once.
                await _sendGate.WaitAsync().ConfigureAwait(false);
            }
            catch
            {
            }

            try
            {
                _sendGate.Dispose();
            }
            catch
            {
            }

            try
            {
                _rxCts.Dispose();
            }
            catch
            {
            }

            try
            {
                _linePulse.Dispose();
            }
            catch
            {
            }
        }

        // ICommandTransport
        public DateTime LastRxUtc
        {
            // DateTime.MinValue until the first data arrives, then the UTC time of the latest
            // read, including reads that formed no complete line.
            get
            {
                long t = Volatile.Read(ref _lastRxUtcTicks);
                return t > 0 ? new DateTime(t, DateTimeKind.Utc) : DateTime.MinValue;
            }
        }

        // ICommandTransport
        public event EventHandler<DateTime>? RxActivityUtcUpdated;

        // OnDataReceived에서 호출: 마지막 RX 시각 갱신 후 통지
        private void TouchRxActivityUtc(DateTime utcNow)
        {
            // Handlers run synchronously on the serial event thread before _gate is taken, and
            // their exceptions are swallowed so a subscriber cannot break the receive path.
            Volatile.Write(ref _lastRxUtcTicks, utcNow.Ticks);

            var h = RxActivityUtcUpdated;
            if (h is not null)
            {
                try { h(this, utcNow); } catch { }
            }
        }

        /// <summary>
        /// Reply rule chosen per command by ClassifyPendingCommand; OnDataReceived treats Text and
        /// StreamLikeText alike, and AckOnlyWithEmbeddedTail also accepts an ack at the end of a
        /// stream-like line.
        /// </summary>
        private enum PendingCommandReplyKind
        {
            AckOnly,
            Text,
            StreamLikeText,
            AckOnlyWithEmbeddedTail
        }

        /// <summary>
        /// Only the exact command $$MP, in any case, with a 150-byte expectation qualifies.
        /// </summary>
        private static bool IsMc200MpRequest(string cmd, int expectedBytes)
        {
            if (expectedBytes != Mc200MpFrameLength)
                return false;

            return string.Equals((cmd ?? "").Trim(), "$$MP", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The bytes AlignToMc200MpHeader accepts as the start of a frame.
        /// </summary>
        private static bool IsMc200MpHeader(byte b)
        {
            return b == (byte)'B'
                || b == (byte)'R'
                || b == (byte)'E'
                || b == (byte)'M'
                || b == (byte)'F';
        }

        /// <summary>
        /// Drops bytes before the first accepted header byte, and clears the buffer when none is
        /// present, so non-header bytes never pile up while waiting; e.g. a buffer starting 0x00,
        /// 0x0D, 'B' loses its first two bytes.
        /// </summary>
        private static void AlignToMc200MpHeader(List<byte> rx)
        {
            if (rx is null || rx.Count == 0)
                return;

            if (IsMc200MpHeader(rx[0]))
                return;

            int first = -1;
            for (int i = 0; i < rx.Count; i++)
            {
                if (IsMc200MpHeader(rx[i]))
                {
                    first = i;
                    break;
                }
            }

            if (first < 0)
            {
                rx.Clear();
                return;
            }

            if (first > 0)
                rx.RemoveRange(0, first);
        }

        /// <summary>
        /// Copies and removes the first n bytes; with fewer than n buffered it returns an empty
        /// array and leaves rx unchanged. The uninitialized array is fully overwritten by the copy.
        /// </summary>
        private static byte[] TakeFront(List<byte> rx, int n)
        {
            if (rx is null || n <= 0)
                return Array.Empty<byte>();

            if (rx.Count < n)
                return Array.Empty<byte>();

            var result = GC.AllocateUninitializedArray<byte>(n);
            rx.CopyTo(0, result, 0, n);
            rx.RemoveRange(0, n);

            return result;
        }
    }
}
