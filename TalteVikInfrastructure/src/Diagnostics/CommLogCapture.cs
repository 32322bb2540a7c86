/*
 * Captures communication traffic by installing its own delegate as ComTransportDebugLog's sink and
 * adding each line, shortened, to an in-memory buffer. The buffer starts with a header describing
 * the endpoint, driver, motor and firmware. Start and SaveAndStop bracket one capture: Start
 * clears the buffer and enables Rx and command-Tx logging, and SaveAndStop detaches the sink and
 * writes the buffer as UTF-8 lines to a file. One lock guards the buffer, the active flag and the
 * sink swap.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Transports;

namespace TalteVik.Infrastructure.Diagnostics;

/// <summary>
/// 통신 로그 캡쳐 — ComTransportDebugLog.Sink에 붙어 (접속 정보 헤더 + [Rx]/[Tx]) 형식의
/// 줄 단위 텍스트를 버퍼링한다.
/// </summary>
public static class CommLogCapture
{
    private static readonly object _lock = new();
    private static readonly List<string> _buffer = new(capacity: 4096);
    private static bool _active;
    /// <summary>
    /// Kept so SaveAndStop can check whether the global sink is still this capture's delegate
    /// before clearing it.
    /// </summary>
    private static Action<string>? _sinkDelegate;
    /// <summary>
    /// Written only after a successful save.
    /// </summary>
    private static string? _lastSaveDir;

    public static bool IsCapturing
    {
        get { lock (_lock) { return _active; } }
    }

    /// <summary>가장 마지막으로 저장(Save)한 대상 폴더. 미저장 시 null</summary>
    public static string? LastSaveDir => _lastSaveDir;

    public static string BuildDefaultFileName()
    {
        // Local time to the second, so two names built within the same second are identical.
        return "log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt";
    }

    /// <summary>
    /// 접속 정보 헤더를 채운 뒤 Sink에 연결하고 캡쳐 시작.
    /// </summary>
    public static bool Start(IConnectionInfoSource info)
    {
        lock (_lock)
        {
            // A second Start while a capture is active leaves that capture and its buffer
            // untouched.
            if (_active)
                return false;

            _buffer.Clear();
            AppendHeaderLocked(info);
            _sinkDelegate = AppendLineFromSink;
            // The header is added before the sink is attached, so it always comes before any
            // captured line.
            ComTransportDebugLog.Sink = _sinkDelegate;
            ComTransportDebugLog.Enabled = true;
            ComTransportDebugLog.EnableRx = true;
            ComTransportDebugLog.EnableCommandTx = true;   // [TxCmd] — 사람이 보낸 SEND
            ComTransportDebugLog.EnableStreamingWorker = false; // [Tx] — 워커 명령 인라인은 여전히 제외
            _active = true;
            return true;
        }
    }

    /// <summary>
    /// Sink를 해제하고 캡쳐를 멈춘 뒤 버퍼를 UTF-8 파일에 저장. 저장에 성공하면 버퍼를 비우고
    /// 저장 폴더를 기억한다. 캡쳐 중이 아니었거나 저장에 실패하면 False.
    /// </summary>
    public static bool SaveAndStop(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        string[] snapshot;
        lock (_lock)
        {
            // The sink is cleared only if it is still this capture's delegate, so a sink installed
            // elsewhere since Start stays in place. This runs even when no capture is active.
            if (_sinkDelegate != null && ReferenceEquals(ComTransportDebugLog.Sink, _sinkDelegate))
                ComTransportDebugLog.Sink = null;
            _sinkDelegate = null;

            if (!_active)
                return false;

            _active = false;
            // The snapshot lets the file write run outside the lock; lines arriving after _active
            // goes false are dropped.
            snapshot = _buffer.ToArray();
        }

        try
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            File.WriteAllLines(path, snapshot, Encoding.UTF8);
        }
        catch
        {
            // After a failed write the capture is already stopped, but the buffer is kept until
            // the next Start clears it.
            return false;
        }

        lock (_lock)
        {
            if (!_active)
                _buffer.Clear();
        }

        try
        {
            var saveDir = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(saveDir))
                _lastSaveDir = saveDir;
        }
        catch
        {
        }

        return true;
    }

    /// <summary>
    /// 앞쪽 대괄호 5개 중 첫 번째(타임스탬프)와 네 번째([Rx]/[Tx])만 남기고 다섯 번째 뒤 본문을 붙인다.
    /// 대괄호가 5개 미만이면 원문 그대로.
    /// </summary>
    private static string SimplifyLine(string line)
    {
        if (string.IsNullOrEmpty(line))
            return line ?? "";

        // Records the positions of up to five [ ] pairs anywhere in the line, each search starting
        // after the previous ']'. Example: "[12:00][a][b][Rx][c] 01 02" becomes "[12:00][Rx] 01
        // 02".
        Span<int> l0 = stackalloc int[5];
        Span<int> r0 = stackalloc int[5];
        int k = 0;
        int search = 0;
        while (k < 5 && search < line.Length)
        {
            int open = line.IndexOf('[', search);
            if (open < 0)
                break;
            int close = line.IndexOf(']', open + 1);
            if (close < 0)
                break;
            l0[k] = open;
            r0[k] = close;
            k++;
            search = close + 1;
        }

        // Fewer than five pairs, including a '[' with no closing ']', returns the line unchanged.
        if (k < 5)
            return line;

        var timestamp = line[l0[0]..(r0[0] + 1)];
        var channel = line[l0[3]..(r0[3] + 1)];
        var rest = line[(r0[4] + 1)..];
        return timestamp + channel + rest;
    }

    private static void AppendLineFromSink(string line)
    {
        if (line == null)
            return;

        // Simplification runs outside the lock to keep it short; the active check inside the lock
        // drops lines that arrive after SaveAndStop.
        var simplified = SimplifyLine(line);
        lock (_lock)
        {
            if (!_active)
                return;

            _buffer.Add(simplified);
        }
    }

    private static void AppendHeaderLocked(IConnectionInfoSource info)
    {
        // Runs with the lock held by Start. A null info or missing connect result writes
        // placeholder lines instead of failing.
        var start = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        _buffer.Add("# Log start: " + start + " (local)");
        _buffer.Add("# Endpoint: " + FormatEndpoint(info?.LastEndpoint));

        var cr = info?.CurrentConnectResult;
        if (cr == null)
        {
            _buffer.Add("# Driver: (unavailable / offline)");
            _buffer.Add("# Motor: (unavailable / offline)");
            _buffer.Add("# $V: (unavailable / offline)");
        }
        else
        {
            var modelName = Domain.StaticValues.DriverModelCatalog.GetDriverModelDisplayName(cr.Connection.DriverModelNo, "Unknown");
            var motorName = Domain.StaticValues.MotorSpecCatalog.GetMotorDisplayName(cr.Connection.MotorModelNo, "-");

            _buffer.Add("# DriverKind: " + cr.DriverKind);
            _buffer.Add("# DriverModelNo: " + cr.Connection.DriverModelNo + " (" + modelName + ")");
            _buffer.Add("# MotorModelNo: " + cr.Connection.MotorModelNo + " (" + motorName + ")");
            _buffer.Add("# Firmware($V): " + cr.Firmware);
        }

        _buffer.Add("# ---- capture begin ----");
    }

    private static string FormatEndpoint(EndpointOpenConfig? ep)
    {
        if (ep == null)
            return "(none)";

        // Serial endpoints show only the port's digits and the baud rate, e.g. COM7 at 115200
        // gives "COM 7 : 115200"; other endpoint types fall back to DisplayText.
        if (ep is EndpointOpenConfig.Serial ser)
        {
            var comNumber = ExtractComNumber(ser.PortName);
            return "COM " + comNumber + " : " + ser.BaudRate.ToString(CultureInfo.InvariantCulture);
        }

        if (ep is EndpointOpenConfig.Tcp tcp)
            return "TCP " + tcp.Host + ":" + tcp.Port.ToString(CultureInfo.InvariantCulture);

        return ep.DisplayText ?? "(none)";
    }

    private static string ExtractComNumber(string? portName)
    {
        // Returns everything from the first digit on, e.g. "COM12" gives "12". A name without
        // digits is returned trimmed, and an empty or null one gives "-".
        var p = (portName ?? "").Trim();
        if (p.Length == 0)
            return "-";

        int i = 0;
        while (i < p.Length && !char.IsDigit(p[i]))
            i++;

        if (i >= p.Length)
            return p;

        return p[i..];
    }
}
