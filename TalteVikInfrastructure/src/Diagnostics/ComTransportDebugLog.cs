/*
 * Builds one-line trace records for serial traffic and background-worker activity and hands each
 * to the optional Sink delegate. Every public entry point first checks the master Enabled switch
 * and then its own lane switch. For TX and RX, it also checks whether the caller is inside a
 * worker scope opened by BeginBgwScope; in that case EnableStreamingWorker decides. A record that
 * passes gets a process-wide sequence number, a local time stamp and a bracketed tag header. Text
 * is escaped and bytes are written as hex, and Emit swallows sink exceptions so the protocol code
 * that calls in is never disturbed by logging.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace TalteVik.Infrastructure.Diagnostics;

/// <summary>
/// Native COM/SerialPort debug log. A single <b>Sink</b> delegate is used instead of Event to avoid
/// Infrastructure→Application dependency and to be compatible with EventHandler.
/// 
/// The strategy function ShouldLog(...) is intentionally removed from this shared entry and
/// moved to direction-specific lightweight API:
/// - Bgw(key,msg)              : worker-lane diagnostics (event drain/parse/apply etc.)
/// - RxLine(port,line,dt,timeout)
/// - RxBytes(port,cmd,bytes,dt,timeout)
/// - RxEventLine(port,line)    : event-lane raw RX preview diagnostics
/// - Tx(port,cmd)              : adapter command enqueue logging
/// </summary>
public static class ComTransportDebugLog
{
    // ==========================================================
    // Trace controls
    // ==========================================================
    // Master switch: set to false to turn off ALL COM trace logging in one shot.
    public static volatile bool Enabled = true;
    // Worker-lane (BGW) diagnostics are sensitive; disabled by default.
    public static volatile bool EnableStreamingWorker = false;
    // Lower-level switches
    public static volatile bool EnableRx = true;
    public static volatile bool EnableCommandTx = true;

    public static volatile bool TALTEVIK_ROUTE_ENABLE = false;

    // CFG row4-col3 (INI base) — used ONLY when TALTEVIK_ROUTE_ENABLE=true.
    // This does NOT represent the device version; the device version is FW from $$01/$$07 (cfg4[0:7]).
    public static volatile string TALTEVIK_ROUTE_FW = "3.02.03B";

    public static volatile bool TALTEVIK_DEVELOPER_MODE_USE_OVERRIDE = false;
    public static volatile bool TALTEVIK_DEVELOPER_MODE_OVERRIDE_VALUE = false;

    // Binary tails are too noisy; only dump full hex for select commands below.
    private const bool DumpFullBinary = true;
    private const int BinaryPrefixBytes = 32;

    // ✅ BGW scope marker: set true only inside BGW drain/parse/translate/queue paths.
    // AsyncLocal automatically flows into awaits and remains isolated per worker thread context.
    private static readonly AsyncLocal<int> _bgwDepth = new();
    /// <summary>
    /// Dispose swaps the callback out with Interlocked.Exchange, so it runs at most once even if
    /// Dispose is called twice or from two threads at once; a repeated dispose cannot decrement the
    /// worker depth a second time.
    /// </summary>
    private sealed class Scope : IDisposable
    {
        private Action? _onDispose;
        public Scope(Action onDispose) { _onDispose = onDispose; }
        public void Dispose()
        {
            var fn = Interlocked.Exchange(ref _onDispose, null);
            fn?.Invoke();
        }
    }

    /// <summary>
    /// Callers wrap worker code in a using block so the depth drops again on exit. Nesting counts:
    /// two nested scopes give depth 2, and disposing the inner one leaves 1, so the caller is still
    /// treated as worker code.
    /// </summary>
    public static IDisposable BeginBgwScope()
    {
        _bgwDepth.Value++;
        return new Scope(() =>
        {
            // The clamp keeps the counter from going below zero if a scope is disposed in a flow
            // whose depth is already 0.
            var v = _bgwDepth.Value - 1;
            _bgwDepth.Value = v < 0 ? 0 : v;
        });
    }

    private static bool IsBgwScope => _bgwDepth.Value > 0;

    // ==========================================================
    // Sink (NO event)
    // - Subscriber may or may not be attached.
    // - Subscriber handler must be thread-safe.
    // ==========================================================
    public static volatile Action<string>? Sink;

    private static void Emit(string line)
    {
        try
        {
        }
        catch { /* never throw */ }

        // No-throw dispatch
        try
        {
            // The ?. reads Sink once, so another thread setting it to null between the check and
            // the call cannot cause a null dereference.
            Sink?.Invoke(line);
        }
        catch
        {
            // Do not let log emission failures impact protocol behavior.
        }
    }

    private static string NowStamp()
        => DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>
    /// One counter is shared by every lane, so TX, RX and worker records interleave in one
    /// increasing order. D6 pads it, for example 42 prints as 000042; past 999999 it just prints
    /// wider.
    /// </summary>
    private static long _seq;

    // ==========================================================
    // Public lightweight APIs (single responsibility)
    // ==========================================================
    private const string Mc200MpCmd = "$$MP";

    private static long NextSeq() => Interlocked.Increment(ref _seq);

    /// <summary>
    /// The command is trimmed and compared case-insensitively, so " $$mp " matches; a null command
    /// becomes empty and never matches.
    /// </summary>
    private static bool IsMc200MpCommand(string cmd)
        => string.Equals((cmd ?? "").Trim(), Mc200MpCmd, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Worker-lane/BGW diagnostics. Use key to identify phase (e.g. "_drain", "_drain-parse").
    /// Disabled by default unless EnableStreamingWorker=true.
    /// </summary>
    public static void Bgw(string key, string message)
    {
        if (!Enabled) return;
        if (!EnableStreamingWorker) return;
        key ??= "";
        message ??= "";
        var seq = NextSeq();
        var now = NowStamp();
        Emit($"[{now}][{seq:D6}][COM][BGW][{key}] {message}");
    }

    public static void Tx(string portName, string cmd)
    {
        if (!Enabled) return;
        portName ??= "";
        cmd ??= "";
        // Inside a worker scope only EnableStreamingWorker matters, and outside only
        // EnableCommandTx matters. With EnableCommandTx=false, a TX sent from worker code is still
        // logged when EnableStreamingWorker is true.
        if (IsBgwScope ? !EnableStreamingWorker : !EnableCommandTx) return;
        var seq = NextSeq();
        var now = NowStamp();
        Emit($"[{now}][{seq:D6}][COM][TX][{portName}] {cmd}");
    }

    public static void RxLine(string portName, string line, double dtMs = -1, bool timeout = false)
    {
        if (!Enabled) return;
        if (!EnableRx) return;
        // Unlike Tx, worker-scope RX still needs EnableRx as well as EnableStreamingWorker.
        if (IsBgwScope && !EnableStreamingWorker) return;

        portName ??= "";
        line = EscapeForLog(line ?? "");
        var seq = NextSeq();
        var now = NowStamp();
        // The TIMEOUT marker sits before the text, e.g. an empty line on COM3 that timed out
        // prints as "[12:03:04.567][000042][COM][RX][COM3] TIMEOUT <EMPTY>".
        Emit($"[{now}][{seq:D6}][COM][RX][{portName}]{(timeout ? " TIMEOUT" : "")} {line}");
    }

    public static void RxBytes(string portName, string cmd, byte[] bytes, double dtMs = -1, bool timeout = false)
    {
        if (!Enabled) return;
        if (!EnableRx) return;

        portName ??= "";
        cmd ??= "";
        bytes ??= Array.Empty<byte>();
        // Policy change:
        // - $$MP may have *variable-length* binary tails (10..N).
        // - We MUST dump complete packet hex for $$MP.
        // - All other binary commands: suppress full-hex dump.
        if (!IsMc200MpCommand(cmd)) return;
        // This check comes only after the $$MP filter, so non-$$MP replies are dropped whatever
        // the worker switches say.
        if (IsBgwScope && !EnableStreamingWorker) return;

        // We will output the full packet as Hex (BinaryPrefixBytes is no longer used).
        var hex = ToHexFull(bytes);
        // Bytes {0x0A, 0xFF} print as "len=2 hex=0A-FF"; an empty or null array prints "len=0
        // hex=".
        var seq = NextSeq();
        var now = NowStamp();
        Emit($"[{now}][{seq:D6}][COM][RXB][{portName}]{(timeout ? " TIMEOUT" : "")} {cmd} len={bytes.Length} hex={hex}");
    }

    public static void RxEventLine(string portName, string line)
    {
        if (!Enabled) return;
        if (!EnableRx) return;
        // RXEV is BGW-side log caused by event bytes.
        // If streaming-worker logs are not enabled, treat as noise and omit.
        if (!EnableStreamingWorker) return;

        // This lane ignores worker scope, because EnableStreamingWorker has already been required
        // above.
        portName ??= "";
        line = EscapeForLog(line ?? "");
        var seq = NextSeq();
        var now = NowStamp();
        Emit($"[{now}][{seq:D6}][COM][RXEV][{portName}] {line}");
    }

    private static string EscapeForLog(string s)
    {
        // Null or empty text becomes a visible placeholder, so a blank reply is still noticeable
        // in the log.
        if (string.IsNullOrEmpty(s)) return "<EMPTY>";
        // Escape control characters (CR/LF/TAB) and non-printables as escape sequences.
        var needs = false;
        // The first pass only decides whether rewriting is needed. A tab alone does not trigger
        // it, so a line whose only non-printable is a tab comes back with the raw tab.
        for (int i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c < 0x20 || c > 0x7E)
            {
                if (c == '\t') continue;
                needs = true;
                break;
            }
        }
        if (!needs) return s;

        // The 16 extra characters leave room for a few escapes before the builder has to grow.
        var sb = new StringBuilder(s.Length + 16);
        foreach (var ch in s)
        {
            // Printable ASCII (0x20 to 0x7E) is copied as is; everything else is escaped,
            // including tabs once rewriting has started.
            if (ch >= 0x20 && ch <= 0x7E)
            {
                sb.Append(ch);
            }
            else
            {
                switch (ch)
                {
                    case '\t': sb.Append("\\t"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    default:
                        var code = (int)ch;
                        if (code <= 0xFF)
                        {
                            sb.Append("\\x");
                            sb.Append(code.ToString("X2", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append("\\u");
                            sb.Append(code.ToString("X4", CultureInfo.InvariantCulture));
                        }
                        break;
                }
            }
        }
        return sb.ToString();
    }

    private static string ToHexPrefix(byte[] bytes, int n)
    {
        if (bytes == null || bytes.Length == 0) return "";
        // n is clamped to the range 0 to length. For example, 40 bytes with n=32 give 32
        // dash-separated pairs followed by "...".
        var take = Math.Min(Math.Max(0, n), bytes.Length);
        var sb = new StringBuilder(take * 3 + 16);
        for (int i = 0; i < take; i++)
        {
            if (i > 0) sb.Append('-');
            sb.Append(bytes[i].ToString("X2"));
        }
        if (take < bytes.Length) sb.Append("...");
        return sb.ToString();
    }

    private static string ToHexFull(byte[] bytes)
    {
        // BitConverter.ToString separates bytes with dashes.
        if (bytes == null || bytes.Length == 0) return "";
        // BitConverter.ToString() returns e.g. "03-00-45-..."
        return BitConverter.ToString(bytes);
    }

}
