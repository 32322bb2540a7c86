/*
 * Keeps one TCP connection to a device and lets one command at a time be sent, with the call
 * waiting for either a text reply line or a fixed-size byte frame. A background read loop adds
 * each received chunk to a shared buffer under _gate and completes whichever pending receiver is
 * installed. It also queues every non-empty line for a second loop, which raises LineReceivedUtc
 * and then LineReceived outside the lock. SendAsync, SendBytesAsync and DrainAsync take turns
 * through _sendGate, reset the buffer and pending state under _gate, and then write the
 * CR-normalized command. OpenAsync is the only way to build an instance; DisposeAsync ends pending
 * waits with empty results, stops both loops and closes the socket.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Diagnostics;
namespace TalteVik.Infrastructure.Transports.Tcp;

/// <summary>
/// 产品约定的 TCP 行协议：
/// - 每条命令发送后等待设备回一行响应（终止符 '.' 或 '?'），或等待定长字节帧。
/// - 发送时按 CR 规范化行尾。
/// - 收到的每一行都会经后台分发器以事件形式转发。
/// 注意：当前【不做跨 TransportSession 复用】，每次连接生命周期内应独占持有本实例。
/// </summary>
public sealed class TcpCommandTransport : ICommandTransport, IAsyncDisposable
{
    /// <summary>
    /// ASCII encodes outgoing commands and decodes received lines.
    /// </summary>
    private readonly Encoding _enc = Encoding.ASCII;
    /// <summary>
    /// Guards _rx, all pending fields, _pendingCmd and _lineQueue, because the read loop and the
    /// sending calls all change them.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Received bytes not yet taken as a line or frame; each send clears it first, so partial data
    /// from earlier traffic never joins a new reply.
    /// </summary>
    private readonly List<byte> _rx = new(capacity: 8192);
    /// <summary>
    /// Allows only one command in flight; SendAsync, SendBytesAsync and DrainAsync all hold it for
    /// their whole run.
    /// </summary>
    private readonly SemaphoreSlim _sendGate = new(1, 1);

    private readonly TcpClient _client;
    private readonly NetworkStream _stream;

    /// <summary>当前文本命令的接收器：收到响应行、超时、取消或释放时复位。</summary>
    private TaskCompletionSource<string>? _pendingLine;

    /// <summary>当前字节帧接收器：长度达到 N 即完成，用于 MP 格式（回包不带 CRLF）。</summary>
    private TaskCompletionSource<byte[]>? _pendingBytes;

    /// <summary>字节帧期望长度（当 _pendingBytes 不为 null 时生效）。</summary>
    private int _pendingBytesExpected;

    /// <summary>
    /// Command awaiting a reply; a received line equal to it, ignoring case, counts as an echo and
    /// never completes the wait. Empty turns echo filtering off.
    /// </summary>
    private string _pendingCmd = "";
    /// <summary>
    /// Cancelled in DisposeAsync to stop both background loops.
    /// </summary>
    private readonly CancellationTokenSource _rxCts = new();

    /// <summary>
    /// Used when a caller passes timeoutMs &lt;= 0, and sets the size of the send-gate wait budget;
    /// always at least 1.
    /// </summary>
    private readonly int _defaultTimeoutMs;
    private readonly string _endpointText;

    /// <summary>
    /// UTC ticks of the last receipt, 0 until data first arrives; written and read with Volatile so
    /// LastRxUtc can be read from any thread.
    /// </summary>
    private long _lastRxUtcTicks;

    /// <summary>
    /// Byte length that, together with the exact command "$$MP", turns on header alignment.
    /// </summary>
    private const int Mc200MpFrameLength = 150;

    /// <summary>当前 pending 是否为 MP 帧：需要并且可以尝试帧头对齐。</summary>
    private bool _pendingBytesNeedMpFraming;

    /// <summary>收到的行交给后台分发循环，避免在 RX 读循环里直接触发上层事件处理。</summary>
    private readonly SemaphoreSlim _linePulse = new(0, int.MaxValue);

    /// <summary>
    /// Lines parsed under _gate wait here for the dispatch loop; _linePulse is released once per
    /// enqueued line.
    /// </summary>
    private readonly Queue<ICommandTransport.LineReceivedUtcEventArgs> _lineQueue = new(capacity: 256);
    /// <summary>
    /// Started in the constructor and awaited in DisposeAsync.
    /// </summary>
    private readonly Task _lineDispatchLoop;

    /// <summary>
    /// Started in the constructor and awaited in DisposeAsync after _rxCts is cancelled.
    /// </summary>
    private readonly Task _rxLoop;

    /// <summary>防止 Dispose 重入（使用 Interlocked）。</summary>
    private int _disposing;

    /// <summary>
    /// Raised on the dispatch loop right after LineReceivedUtc, with only the trimmed text; handler
    /// exceptions are swallowed.
    /// </summary>
    public event EventHandler<string>? LineReceived;

    /// <summary>
    /// Carries the time its chunk was read, so all lines parsed from one chunk share the same
    /// timestamp.
    /// </summary>
    public event EventHandler<ICommandTransport.LineReceivedUtcEventArgs>? LineReceivedUtc;

    /// <summary>
    /// Both loops start here, so reading begins before OpenAsync returns.
    /// </summary>
    private TcpCommandTransport(TcpClient client, NetworkStream stream, string endpointText, int defaultTimeoutMs)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        _endpointText = endpointText ?? "TCP";
        // A timeout of 0 or less becomes 1 ms.
        _defaultTimeoutMs = Math.Max(1, defaultTimeoutMs);

        _lineDispatchLoop = Task.Run(LineDispatchLoopAsync);
        _rxLoop = Task.Run(() => RxLoopAsync(_rxCts.Token));
    }

    /// <summary>
    /// Throws for a null config, an empty or whitespace host, or a port outside 1..65535; a connect
    /// that outlasts the clamped timeout ends with ConnectAsync's cancellation exception.
    /// </summary>
    public static async Task<TcpCommandTransport> OpenAsync(EndpointOpenConfig.Tcp cfg, CancellationToken ct = default)
    {
        if (cfg is null) throw new ArgumentNullException(nameof(cfg));
        var host = (cfg.Host ?? "").Trim();
        if (host.Length == 0) throw new ArgumentException("Tcp endpoint host is empty.", nameof(cfg));
        if (cfg.Port <= 0 || cfg.Port > 65535) throw new ArgumentOutOfRangeException(nameof(cfg.Port));

        var endpointText = cfg.DisplayText;

        var client = new TcpClient { NoDelay = cfg.NoDelay };
        // 连接阶段使用应用层超时：限制在 1~2500ms，便于 UI 及时反馈“连接不到”。
        // 注意：该值仅用于本次 ConnectAsync 的限时，不会影响流 ReadTimeout。
        var connTimeoutMs = Math.Clamp(Math.Max(1, cfg.ReadTimeoutMs), 1, 2500);
        // Example: ReadTimeoutMs 5000 gives a 2500 ms connect limit, and 0 or less gives 1 ms.
        using var ctsTimeout = new CancellationTokenSource(connTimeoutMs);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, ctsTimeout.Token);

        // Ends early if either the caller's token or the connect timeout fires.
        try
        {
            await client.ConnectAsync(host, cfg.Port, linked.Token).ConfigureAwait(false);
        }
        catch
        {
            client.Dispose();
            throw;
        }

        var stream = client.GetStream();
        try
        {
            // Per-command waits below are enforced by Task.Delay, not by these stream values, so a
            // failed assignment is ignored.
            stream.ReadTimeout = cfg.ReadTimeoutMs;
            stream.WriteTimeout = cfg.WriteTimeoutMs;
        }
        catch
        {
            // 某些平台/实现下可能不支持，忽略即可；后续用应用层超时兜底
        }

        // ReadTimeoutMs also becomes the default per-command timeout, floored at 1.
        return new TcpCommandTransport(client, stream, endpointText, Math.Max(1, cfg.ReadTimeoutMs));
    }

    /// <summary>
    /// 丢弃并清空所有未消费的缓冲数据（包括通过 SendBytesAsync 接收到的数据）。
    /// 用于丢弃 $$MP 响应等残留数据，防止后续命令被解析成错误的数据。
    /// </summary>
    public async Task DrainAsync(CancellationToken ct = default)
    {
        // If the gate can't be taken (disposing, cancelled, or still busy when the budget runs
        // out), the method returns and clears nothing.
        var acquired = false;
        try
        {
            // 占住发送门闸：避免与 SendAsync/SendBytesAsync 并发
            acquired = await TryEnterSendGateAsync(ct).ConfigureAwait(false);
            if (!acquired) return;

            // Clearing _lineQueue drops lines not yet dispatched, so their events are never
            // raised.
            lock (_gate)
            {
                _rx.Clear();
                _pendingLine = null;
                _pendingBytes = null;
                _pendingBytesExpected = 0;
                _pendingCmd = "";
                _pendingBytesNeedMpFraming = false;
                _lineQueue.Clear();
            }

            try
            {
                // Then discards bytes the read loop has added since.
                await ConsumeAvailableAsync().ConfigureAwait(false);
            }
            catch
            {
                // 忽略
            }
        }
        finally
        {
            if (acquired)
            {
                try { _sendGate.Release(); } catch { }
            }
        }
    }

    /// <summary>
    /// Discards what has arrived so far without waiting for more. The read loop is the stream's
    /// only reader (a second read would split the incoming bytes with it and could wait for data
    /// that never comes), so what has arrived is dropped from its buffer.
    /// </summary>
    private Task ConsumeAvailableAsync()
    {
        // 只 drain 当前时刻已经到达的数据（不做长时间阻塞）
        lock (_gate)
        {
            _rx.Clear();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns true with _sendGate held, and the caller must Release it. Budget example: a default
    /// of 1000 ms gives 2000 ms split into five 400 ms waits; 100 ms gives 300 ms, or 60 ms per
    /// try; 5000 ms gives 1000 ms per try. The four 20 ms pauses between tries add to this.
    /// </summary>
    private async Task<bool> TryEnterSendGateAsync(CancellationToken ct)
    {
        // Once DisposeAsync has started, no new command gets the gate.
        if (Volatile.Read(ref _disposing) != 0) return false;

        // 门闸等待：分段等待
        // - 目标：不要“无限等”，但又不至于因短暂占用直接失败
        // - 做法：整体预算为默认超时的 2 倍（300~5000ms），拆成 5 段等待
        var gateBudgetMs = Math.Clamp(_defaultTimeoutMs * 2, 300, 5_000);
        var perTryWaitMs = Math.Max(1, gateBudgetMs / 5); // 默认：5 段等待
        for (var i = 0; i < 5; i++)
        {
            if (ct.IsCancellationRequested) return false;

            try
            {
                if (await _sendGate.WaitAsync(perTryWaitMs, ct).ConfigureAwait(false))
                    return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns false instead of throwing.
                return false;
            }
            catch (ObjectDisposedException)
            {
                // The semaphore was disposed by DisposeAsync.
                return false;
            }

            // 小间隔，避免紧贴等待循环形成忙等
            if (i < 4)
            {
                try { await Task.Delay(20, ct).ConfigureAwait(false); } catch { return false; }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the reply line, or "" for an empty command, cancellation, write failure or timeout;
    /// only a busy gate throws (TimeoutException).
    /// </summary>
    public async Task<string> SendAsync(string line, int timeoutMs, CancellationToken ct = default)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0) return "";
        if (timeoutMs <= 0) timeoutMs = _defaultTimeoutMs;

        var acquired = false;
        try
        {
            acquired = await TryEnterSendGateAsync(ct).ConfigureAwait(false);
            if (!acquired)
            {
                if (ct.IsCancellationRequested || Volatile.Read(ref _disposing) != 0) return "";
                throw new TimeoutException("SEND_GATE_BUSY: " + line);
            }

            // Cancellation after taking the gate returns before anything is sent or installed.
            if (ct.IsCancellationRequested) return "";

            TaskCompletionSource<string> tcs;
            // The receiver is installed before the write so the read loop can match even a very
            // fast reply; a byte-frame wait left over is dropped so incoming bytes are parsed as
            // lines.
            lock (_gate)
            {
                _rx.Clear();
                _pendingBytes = null;
                _pendingBytesExpected = 0;
                // Continuations run asynchronously, so the read loop's TrySetResult does not run
                // this awaiter inline on the read thread.
                tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                _pendingLine = tcs;
                _pendingCmd = line;
                _pendingBytesNeedMpFraming = false;
            }

            // 发送前丢弃已到达的残留数据
            try { await ConsumeAvailableAsync().ConfigureAwait(false); } catch { }

            ComTransportDebugLog.Tx(_endpointText, line);

            // Timing starts before the write, so the logged duration covers sending as well as
            // waiting.
            var sw = Stopwatch.GetTimestamp();
            try
            {
                await WriteLineAsync(line, ct).ConfigureAwait(false);
            }
            catch
            {
                // The ReferenceEquals check clears the receiver only if it is still this call's
                // own.
                lock (_gate)
                {
                    if (ReferenceEquals(_pendingLine, tcs))
                        _pendingLine = null;
                    _pendingCmd = "";
                }
                return "";
            }

            // Cancellation completes the receiver with "" instead of cancelling it, so WhenAny
            // sees tcs finish and "" is logged as not timed out. Disposing the registration on
            // return keeps the callback away from later commands.
            using var cancelReg = ct.Register(static o =>
            {
                var self = (TcpCommandTransport)o!;
                TaskCompletionSource<string>? p;
                lock (self._gate)
                {
                    p = self._pendingLine;
                    self._pendingLine = null;
                    self._pendingCmd = "";
                }

                p?.TrySetResult("");
            }, this);

            var timeoutTask = Task.Delay(timeoutMs);
            var done = await Task.WhenAny(tcs.Task, timeoutTask).ConfigureAwait(false);
            // Example: a tick difference of 5,000,000 at a Stopwatch frequency of 10,000,000 gives
            // 500 ms.
            var dtMs = (Stopwatch.GetTimestamp() - sw) * 1000.0 / Stopwatch.Frequency;
            // On timeout the receiver is detached, so a late reply no longer completes anything;
            // it is still queued as a line event.
            if (!ReferenceEquals(done, tcs.Task))
            {
                lock (_gate)
                {
                    if (ReferenceEquals(_pendingLine, tcs))
                        _pendingLine = null;
                    _pendingCmd = "";
                }

                ComTransportDebugLog.RxLine(_endpointText, "", dtMs, timeout: true);
                return "";
            }

            string resp;
            try
            {
                // tcs has completed here, so Result does not block, and it is only ever set
                // through TrySetResult.
                resp = tcs.Task.Result ?? "";
            }
            catch
            {
                resp = "";
            }

            ComTransportDebugLog.RxLine(_endpointText, resp, dtMs, timeout: false);
            return resp;
        }
        finally
        {
            if (acquired)
            {
                try { _sendGate.Release(); } catch { }
            }
        }
    }

    /// <summary>
    /// 发送命令并读取指定字节数的二进制响应（用于 MP/MA 等）。
    /// </summary>
    public async Task<byte[]> SendBytesAsync(string line, int expectedBytes, int timeoutMs, CancellationToken ct = default)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0) return Array.Empty<byte>();
        if (expectedBytes <= 0) return Array.Empty<byte>();
        if (timeoutMs <= 0) timeoutMs = _defaultTimeoutMs;

        var acquired = false;
        try
        {
            acquired = await TryEnterSendGateAsync(ct).ConfigureAwait(false);
            if (!acquired)
                return Array.Empty<byte>();

            if (ct.IsCancellationRequested)
                return Array.Empty<byte>();

            TaskCompletionSource<byte[]> tcs;
            lock (_gate)
            {
                _rx.Clear();
                // With no text receiver set, the read loop collects incoming bytes as a frame
                // instead of splitting them into lines.
                _pendingLine = null;
                tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
                _pendingBytes = tcs;
                _pendingBytesExpected = expectedBytes;
                _pendingCmd = line;
                // Alignment is on only for "$$MP" with 150 expected bytes; any other frame is
                // taken from the first byte received.
                _pendingBytesNeedMpFraming = IsMc200MpRequest(line, expectedBytes);
            }

            // 发送前丢弃已到达的残留数据
            try { await ConsumeAvailableAsync().ConfigureAwait(false); } catch { }

            ComTransportDebugLog.Tx(_endpointText, line);

            var sw = Stopwatch.GetTimestamp();
            try
            {
                await WriteLineAsync(line, ct).ConfigureAwait(false);
            }
            catch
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
                    // The buffer is also emptied, so bytes from the failed command can't start the
                    // next frame.
                    _rx.Clear();
                }
                return Array.Empty<byte>();
            }

            // Cancellation completes with an empty array and empties the buffer, for the same
            // reason as the write-failure path.
            using var cancelReg = ct.Register(static o =>
            {
                var self = (TcpCommandTransport)o!;
                TaskCompletionSource<byte[]>? p;
                lock (self._gate)
                {
                    p = self._pendingBytes;
                    self._pendingBytes = null;
                    self._pendingBytesExpected = 0;
                    self._pendingCmd = "";
                    self._pendingBytesNeedMpFraming = false;
                    self._rx.Clear();
                }
                p?.TrySetResult(Array.Empty<byte>());
            }, this);

            var timeoutTask = Task.Delay(timeoutMs);
            var done = await Task.WhenAny(tcs.Task, timeoutTask).ConfigureAwait(false);
            var dtMs = (Stopwatch.GetTimestamp() - sw) * 1000.0 / Stopwatch.Frequency;
            if (!ReferenceEquals(done, tcs.Task))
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
                // 超时后补一次 drain，避免残留数据影响下一条命令
                try { await ConsumeAvailableAsync().ConfigureAwait(false); } catch { }
                ComTransportDebugLog.RxBytes(_endpointText, line, Array.Empty<byte>(), dtMs, timeout: true);
                return Array.Empty<byte>();
            }

            byte[] resp;
            try
            {
                resp = tcs.Task.Result ?? Array.Empty<byte>();
            }
            catch
            {
                resp = Array.Empty<byte>();
            }

            ComTransportDebugLog.RxBytes(_endpointText, line, resp, dtMs, timeout: false);
            return resp;
        }
        finally
        {
            if (acquired)
            {
                try { _sendGate.Release(); } catch { }
            }
        }
    }

    private async Task WriteLineAsync(string cmd, CancellationToken ct)
    {
        // Line endings are normalized to CR by CommandLineFormatter before ASCII encoding.
        var normalized = CommandLineFormatter.NormalizeToCr(cmd);
        var bytes = _enc.GetBytes(normalized);
        await _stream.WriteAsync(bytes.AsMemory(), ct).ConfigureAwait(false);
    }

    /// <summary>
    /// 后台读取循环：支持“一行文本 TCS”与“定长字节 TCS”两种 pending。
    /// 关键点：MP 的二进制帧前面可能残留其它数据（无换行），
    /// 所以字节 pending 下需要做帧头对齐，避免错位。
    /// </summary>
    private async Task RxLoopAsync(CancellationToken token)
    {
        // The loop ends on cancellation, any read error, or a zero-byte read (peer closed); after
        // that, pending waits end only by timeout, cancellation or DisposeAsync.
        var buf = new byte[4096];
        // Mono's NetworkStream.ReadAsync does not end on cancellation; closing the stream ends it.
        using var closeOnCancel = token.Register(() => { try { _stream.Close(); } catch { } });
        while (!token.IsCancellationRequested)
        {
            int n;
            try
            {
                n = await _stream.ReadAsync(buf.AsMemory(0, buf.Length), token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                break;
            }

            if (n <= 0) break;

            var rxUtc = DateTime.UtcNow;
            TouchRxActivityUtc(rxUtc);

            // A copy is needed because buf is reused by the next read.
            var chunk = new byte[n];
            Buffer.BlockCopy(buf, 0, chunk, 0, n);

            // Completions are chosen under the lock but fired after it is released, so awaiting
            // code never runs while _gate is held.
            TaskCompletionSource<byte[]>? completeBytes = null;
            byte[]? resultBytes = null;

            TaskCompletionSource<string>? completeLine = null;
            string? resultLine = null;

            var linesPushed = 0;
            lock (_gate)
            {
                // 先把本次数据累积到缓冲，再解析
                _rx.AddRange(chunk);

                // 1) 如果存在字节 pending：按 N 字节收满（并处理 MP 帧头对齐）
                if (_pendingBytes != null && _pendingBytesExpected > 0)
                {
                    // Aligns on every chunk while the frame is incomplete; once _rx[0] is a header
                    // byte, later calls leave the buffer unchanged.
                    if (_pendingBytesNeedMpFraming && _pendingBytesExpected == Mc200MpFrameLength)
                    {
                        // 把帧头（B/R/E/M/F）推到缓冲最前面
                        AlignToMc200MpHeader(_rx);
                    }

                    // With fewer than the expected bytes, the data stays in _rx until the next
                    // chunk, and no line parsing happens meanwhile.
                    if (_rx.Count >= _pendingBytesExpected)
                    {
                        // Example: 160 bytes after alignment with 150 expected returns the first
                        // 150 and discards the other 10.
                        resultBytes = TakeFront(_rx, _pendingBytesExpected);
                        completeBytes = _pendingBytes;
                        // 清空 pending
                        _pendingBytes = null;
                        _pendingBytesExpected = 0;
                        _pendingCmd = "";
                        _pendingBytesNeedMpFraming = false;

                        // 丢弃本字节帧之后的其它残余（避免污染下一条）
                        _rx.Clear();
                    }

                    // 未满 N 字节：暂不按行解析
                }
                else
                {
                    // 2) 否则按行读取（ASCII 流/命令返回文本）
                    while (true)
                    {
                        // Each CR or LF ends a line, and any CR/LF run after it is skipped, so
                        // CRLF gives one line. Example: "12,3\r\n.\r" yields "12,3" then ".";
                        // bytes after the last line end stay in _rx.
                        var idx = IndexOfEol(_rx);
                        if (idx < 0) break;

                        var lineBytes = _rx.GetRange(0, idx).ToArray();
                        var k = idx + 1;
                        while (k < _rx.Count && (_rx[k] == '\r' || _rx[k] == '\n')) k++;
                        _rx.RemoveRange(0, k);

                        var line = _enc.GetString(lineBytes).Trim();
                        // Lines that are blank after trimming are dropped and not even queued.
                        if (line.Length == 0) continue;

                        // 与待响应命令相同的行视为回显，不作为响应
                        var isResponseToPending = !string.IsNullOrEmpty(_pendingCmd) &&
                                                  string.Equals(line, _pendingCmd, StringComparison.OrdinalIgnoreCase);

                        // 流式数据行（逗号分隔的整数序列，可带行尾 '.'/'?'）
                        var isStreamLine = LooksLikeStreamOrDataLine(line);

                        if (isStreamLine)
                        {
                            ComTransportDebugLog.RxEventLine(_endpointText, line);
                        }

                        // Every non-empty line is queued for the events, echoes and replies
                        // included.
                        _lineQueue.Enqueue(new ICommandTransport.LineReceivedUtcEventArgs(rxUtc, line));
                        linesPushed++;

                        // Examples while waiting: "." gives "."; "1,2,3." gives "."; "ERR,5."
                        // (comma plus terminator) gives "."; "OK" gives "OK"; "1,2,3" with no
                        // terminator only queues an event. Once completed, _pendingLine is null,
                        // so later lines in the same chunk can't change the result.
                        if (_pendingLine is not null && !isResponseToPending)
                        {
                            // 整行即终止符：立即完成
                            if (line == "." || line == "?")
                            {
                                completeLine = _pendingLine;
                                _pendingLine = null;
                                _pendingCmd = "";
                                resultLine = line;
                            }
                            else
                            {
                                var lastChar = line[line.Length - 1];
                                if (lastChar == '.' || lastChar == '?')
                                {
                                    if (isStreamLine || line.IndexOf(',') >= 0)
                                    {
                                        // 数据与终止符粘在一行：完成 pending，仅返回终止符
                                        completeLine = _pendingLine;
                                        _pendingLine = null;
                                        _pendingCmd = "";
                                        resultLine = lastChar.ToString();
                                        // Skips the non-stream check below; the remaining lines
                                        // are still parsed and queued.
                                        continue;
                                    }
                                }

                                // 非流式数据行：整行作为响应
                                if (!isStreamLine)
                                {
                                    completeLine = _pendingLine;
                                    _pendingLine = null;
                                    _pendingCmd = "";
                                    resultLine = line;
                                }
                            }
                        }
                    }
                }
            }

            // Both receivers were made with RunContinuationsAsynchronously, so these calls return
            // at once and the loop goes on reading.
            if (completeBytes is not null) completeBytes.TrySetResult(resultBytes ?? Array.Empty<byte>());
            if (completeLine is not null) completeLine.TrySetResult(resultLine ?? "");

            // 退出锁后经信号量唤醒单线程分发器
            if (linesPushed > 0)
            {
                // One release per line makes the dispatcher run once for each queued line.
                try { _linePulse.Release(linesPushed); } catch { }
            }
        }
    }

    /// <summary>
    /// A single consumer, so events are raised one at a time in arrival order and outside _gate. A
    /// slow handler delays later events but not reading or reply matching; handler exceptions are
    /// swallowed.
    /// </summary>
    private async Task LineDispatchLoopAsync()
    {
        var token = _rxCts.Token;
        while (!token.IsCancellationRequested)
        {
            try
            {
                await _linePulse.WaitAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                continue;
            }

            ICommandTransport.LineReceivedUtcEventArgs? pair = null;
            lock (_gate)
            {
                // The queue can be empty when a pulse arrives after DrainAsync or DisposeAsync
                // cleared it; that pulse then does nothing.
                if (_lineQueue.Count > 0) pair = _lineQueue.Dequeue();
            }

            if (pair != null)
            {
                try { LineReceivedUtc?.Invoke(this, pair); } catch { }
                try { LineReceived?.Invoke(this, pair.Line); } catch { }
            }
        }
    }

    /// <summary>
    /// Index of the first CR or LF, or -1 if neither is present.
    /// </summary>
    private static int IndexOfEol(List<byte> a)
    {
        for (var i = 0; i < a.Count; i++)
        {
            var b = a[i];
            if (b == (byte)'\r' || b == (byte)'\n') return i;
        }
        return -1;
    }

    /// <summary>
    /// 判断一行是否为流式数据行。
    /// 这类行由一串整数 token 组成（逗号分隔），没有 echo 前缀。
    /// 判定规则：
    ///   1. 行非空且含逗号；
    ///   2. 去除尾部 '.'/'?' 后，按逗号拆分；
    ///   3. 全部 token 可解析为十进制 32 位整数或 HEX（可带 0x 前缀）；
    ///   4. token 数量 ≥ 3 —— 这样能排除普通的两字段响应。
    /// </summary>
    static bool LooksLikeStreamOrDataLine(string s)
    {
        // Examples: "100,-5,0x1F" and "12,34,56." are true; "1,2" (two tokens) and "1,,3" (empty
        // token) are false. Bare hex counts, so "AB,CD,EF" is true as well.
        if (string.IsNullOrWhiteSpace(s)) return false;
        if (s.IndexOf(',') < 0) return false;
        var t = s.Trim();
        // 允许行尾带 '.'/'?'（终止符），剥离后判断是否符合整数序列格式。
        var lastC = t[t.Length - 1];
        if (lastC == '.' || lastC == '?')
            t = t.Substring(0, t.Length - 1).TrimEnd();

        // 按逗号拆分。
        var parts = t.Split(',');
        if (parts.Length < 3) return false;

        for (var i = 0; i < parts.Length; i++)
        {
            if (!LooksLikeInt32Token(parts[i])) return false;
        }
        return true;
    }

    /// <summary>
    /// 判断单个 token 是否能解析为十进制 int 或 HEX（可带 0x 前缀，最多 8 位）。
    /// </summary>
    static bool LooksLikeInt32Token(string token)
    {
        // Tries decimal Int32 first (leading sign and surrounding spaces allowed), then "0x" plus
        // 1 to 8 hex digits, then bare hex of up to 8 characters. Examples: "-12" is decimal;
        // "0x207F" and "FFFFFFFF" are hex; "4294967296" is outside the int range and too long for
        // hex, so false; "0x" alone is false.
        if (string.IsNullOrWhiteSpace(token)) return false;
        token = token.Trim();
        if (int.TryParse(token, System.Globalization.NumberStyles.Integer,
                         System.Globalization.CultureInfo.InvariantCulture, out _))
            return true;
        if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            var hex = token.AsSpan(2);
            if (hex.Length == 0 || hex.Length > 8) return false;
            return uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber,
                                 System.Globalization.CultureInfo.InvariantCulture, out _);
        }
        // 兼容无前缀的 HEX（如 "0000207F"）。
        if (token.Length == 0 || token.Length > 8) return false;
        return uint.TryParse(token, System.Globalization.NumberStyles.HexNumber,
                             System.Globalization.CultureInfo.InvariantCulture, out _);
    }

    public DateTime LastRxUtc
    {
        get
        {
            var ticks = Volatile.Read(ref _lastRxUtcTicks);
            // DateTime.MinValue until the first data arrives.
            return ticks > 0 ? new DateTime(ticks, DateTimeKind.Utc) : DateTime.MinValue;
        }
    }

    /// <summary>
    /// Raised on the reading thread for every chunk, before it is parsed; handler exceptions are
    /// swallowed.
    /// </summary>
    public event EventHandler<DateTime>? RxActivityUtcUpdated;

    private void TouchRxActivityUtc(DateTime utcNow)
    {
        Volatile.Write(ref _lastRxUtcTicks, utcNow.Ticks);
        try { RxActivityUtcUpdated?.Invoke(this, utcNow); } catch { }
    }

    private static bool IsMc200MpRequest(string cmd, int expectedBytes)
    {
        // 约定：$$MP 回包为 150 字节定长帧
        if (expectedBytes != Mc200MpFrameLength) return false;
        // Leading and trailing whitespace and case are ignored, so " $$mp " matches.
        return string.Equals((cmd ?? "").Trim(), "$$MP", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsMc200MpHeader(byte b)
    {
        // 可能的帧头首字母：B/R/E/M/F
        return b == (byte)'B' || b == (byte)'R' || b == (byte)'E' || b == (byte)'M' || b == (byte)'F';
    }

    /// <summary>
    /// Drops bytes before the first header byte; if there is none, clears the whole buffer.
    /// Example: "xxB…" loses "xx".
    /// </summary>
    private static void AlignToMc200MpHeader(List<byte> rx)
    {
        if (rx is null || rx.Count == 0) return;
        // 可能出现：帧头前面残留了其它噪声
        var head = rx[0];
        if (IsMc200MpHeader(head)) return;

        var idx = -1;
        for (int i = 0; i < rx.Count; i++)
        {
            if (IsMc200MpHeader(rx[i])) { idx = i; break; }
        }

        if (idx < 0)
        {
            // 一个帧头都没扫到：缓冲区清空
            rx.Clear();
            return;
        }

        if (idx > 0)
        {
            rx.RemoveRange(0, idx);
        }
    }

    private static byte[] TakeFront(List<byte> rx, int n)
    {
        if (rx is null || n <= 0) return Array.Empty<byte>();
        // The read loop calls this only after checking Count, so this empty return never reaches a
        // caller there.
        if (rx.Count < n) return Array.Empty<byte>();
        var bytes = rx.GetRange(0, n).ToArray();
        rx.RemoveRange(0, n);
        return bytes;
    }

    /// <summary>
    /// Runs only once. Pending waits get empty results so senders return at once instead of timing
    /// out; then both loops are stopped and awaited before the socket and sync objects are
    /// released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposing, 1) != 0) return;

        TaskCompletionSource<string>? pLine;
        TaskCompletionSource<byte[]>? pBytes;
        lock (_gate)
        {
            pLine = _pendingLine;
            _pendingLine = null;
            pBytes = _pendingBytes;
            _pendingBytes = null;
            _pendingBytesExpected = 0;
            _pendingCmd = "";
            _pendingBytesNeedMpFraming = false;
            _rx.Clear();
            _lineQueue.Clear();
        }

        try { pLine?.TrySetResult(""); } catch { }
        try { pBytes?.TrySetResult(Array.Empty<byte>()); } catch { }

        try { _rxCts.Cancel(); } catch { }
        // This pulse makes sure the dispatcher leaves WaitAsync and sees the cancelled token.
        try { _linePulse.Release(); } catch { }
        try { await _rxLoop.ConfigureAwait(false); } catch { }
        try { await _lineDispatchLoop.ConfigureAwait(false); } catch { }

        try { _stream.Close(); } catch { }
        try { _client.Close(); } catch { }
        try { _stream.Dispose(); } catch { }
        try { _client.Dispose(); } catch { }
        // New callers are already turned away by _disposing; a sender still inside the gate
        // swallows the exception from its Release.
        try { _sendGate.Dispose(); } catch { }
        try { _rxCts.Dispose(); } catch { }
        try { _linePulse.Dispose(); } catch { }
    }
}
