/*
 * Stands in for the servo motor driver (a device that cannot be attached here): its links and
 * power. The main link is a TCP listener (default 127.0.0.1:10001; socat turns it into
 * /dev/ttyUSB0). Bytes from it go to the text command set, or, after $Update / an ISP 0x86 / MC300
 * S-records, to the firmware loaders. Graph lines stream on the same link while a graph is on.
 * The MC300 setup program, once loaded, opens a second link (WriteFlash) on another port and can
 * start its own socat for it. Power off drops both links and stops listening; power on reloads
 * the saved parameters and listens again.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TalteVik.DeviceStub;

/// <summary>
/// Emulates a device on TCP: DeviceHost listens on the main port, and each accepted connection
/// closes and replaces the previous one as a Link, whose reader thread passes bytes under _gate
/// through a mode switch (text lines answered by DriverCore.Handle; after $Update, the 0x78/0x74
/// handshake and then XMODEM; for the Mc200 family, an ISP receiver entered by 0x86 at the start of
/// a line; for Mc300, S-records that, once ended or after an idle poll, open a second write
/// listener fed to FlashWriteProtocol). A graph thread per main link drains the core's graph lines
/// every 10 ms while holding that link's WriteLock, so they never interleave with a reply that
/// ProcessLine writes under the same lock. A received image is stored with FirmwareImage.Store and
/// the core is powered on again with its checksum. PowerOff stops the listeners, closes both links
/// and clears the parser state, while PowerOn listens again on _port, which holds the port actually
/// bound, so a port of 0 is picked once and then kept.
/// </summary>
public sealed class DeviceOptions
{
    public string Host { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 10001;
    public string Firmware { get; set; } = "3.03.02";
    public string StateDir { get; set; } = "device-state";
    public string? LogPath { get; set; }
    public bool Quiet { get; set; }
    /// <summary>TCP port of the MC300 write link that the setup program opens (0: any free port).</summary>
    public int WritePort { get; set; }
    /// <summary>When set (e.g. /dev/ttyUSB1), the setup program starts socat to make it appear.</summary>
    public string? WriteLink { get; set; }
}

/// <summary>One TCP connection: a reader thread calling back per chunk (and when idle), and locked writes.</summary>
internal sealed class Link
{
    private readonly TcpClient _client;
    private volatile bool _closed;

    public Link(string name, TcpClient client)
    {
        Name = name;
        _client = client;
        _client.NoDelay = true;
    }

    public string Name { get; }
    public object WriteLock { get; } = new();
    public bool Closed => _closed;

    public void Write(byte[] data)
    {
        if (data.Length == 0 || _closed) return;
        lock (WriteLock)
        {
            try { _client.GetStream().Write(data, 0, data.Length); }
            catch (Exception) { Close(); }
        }
    }

    public void Close()
    {
        _closed = true;
        try { _client.Close(); } catch (Exception) { }
    }

    public void StartReader(Action<Link, byte[], int> onBytes, Action<Link> onIdle)
    {
        var t = new Thread(() =>
        {
            var buf = new byte[8192];
            Socket s = _client.Client;
            while (!_closed)
            {
                int n;
                try
                {
                    if (!s.Poll(300_000, SelectMode.SelectRead)) { onIdle(this); continue; }
                    n = s.Receive(buf);
                }
                catch (Exception) { break; }
                if (n <= 0) break;
                onBytes(this, buf, n);
            }
            Close();
        }) { IsBackground = true, Name = "link-" + Name };
        t.Start();
    }
}

public sealed class DeviceHost : IDisposable
{
    private enum Mode { Text, UpdateHandshake, Xmodem, Isp }

    private readonly DeviceOptions _opt;
    private readonly DeviceLog _log;
    private readonly object _gate = new();
    private TcpListener? _listener;
    private Link? _link;
    private int _port;
    private bool _powered;

    private Mode _mode;
    private bool _updatePending;
    /// <summary>The boot loader answers 0x74 only after the 0x78 handshake byte.</summary>
    private bool _got78;
    private readonly StringBuilder _line = new();
    private XmodemReceiver? _xmodem;
    private string _xmodemWhat = "";
    private IspReceiver? _isp;
    private SRecordLoader? _boot;

    private TcpListener? _writeListener;
    private Link? _writeLink;
    private FlashWriteProtocol? _flash;
    private Process? _writeSocat;
    private long _lastFlashMs;
    private readonly Stopwatch _clock = Stopwatch.StartNew();

    public DeviceHost(DeviceOptions opt, DeviceLog log)
    {
        _opt = opt;
        _log = log;
        Core = new DriverCore(DeviceProfile.Resolve(opt.Firmware), opt.StateDir, log);
        _port = opt.Port;
    }

    public DriverCore Core { get; }
    /// <summary>The bound main-link port (the option's, or the one picked for port 0).</summary>
    public int Port => _port;

    public void Start() => PowerOn();

    public void PowerOn()
    {
        lock (_gate)
        {
            if (_powered) return;
            Core.PowerOn();
            _mode = _updatePending ? Mode.UpdateHandshake : Mode.Text;
            _listener = Listen(_port, "main", OnMainConnection);
            _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _powered = true;
            _log.Event($"power on: {Core.Profile.ModelText} {Core.Profile.VersionText} on tcp {_opt.Host}:{_port}" +
                       (_updatePending ? " (boot loader waiting for update)" : ""));
        }
    }

    public void PowerOff()
    {
        lock (_gate)
        {
            if (!_powered) return;
            _powered = false;
            try { _listener?.Stop(); } catch (Exception) { }
            _link?.Close();
            StopWriteLink();
            Core.PowerOff();
            _line.Clear();
            _isp = null;
            _xmodem = null;
            _boot = null;
            _log.Event("power off: links dropped, not listening");
        }
    }

    public void RaiseAlarm(int code, int sub) => Core.RaiseAlarm(code, sub);

    public string Describe()
    {
        lock (_gate)
            return (_powered ? "powered" : "OFF") + $", mode={_mode}, link={(_link is { Closed: false } ? "connected" : "none")}"
                   + (_writeListener != null ? $", write link on tcp {((IPEndPoint)_writeListener.LocalEndpoint).Port}" : "") + "\n  " + Core.Describe();
    }

    private TcpListener Listen(int port, string name, Action<TcpClient> onClient)
    {
        var l = new TcpListener(IPAddress.Parse(_opt.Host), port);
        l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        l.Start();
        var t = new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = l.AcceptTcpClient(); }
                catch (Exception) { return; }
                onClient(c);
            }
        }) { IsBackground = true, Name = "accept-" + name };
        t.Start();
        return l;
    }

    // ---- main link ------------------------------------------------------------------------

    private void OnMainConnection(TcpClient client)
    {
        Link link;
        lock (_gate)
        {
            if (!_powered) { client.Close(); return; }
            _link?.Close();
            _line.Clear();
            Core.DrainGraphLines();
            link = _link = new Link("main", client);
            _log.Event("main link connected from " + client.Client.RemoteEndPoint);
        }
        link.StartReader(OnMainBytes, OnMainIdle);
        new Thread(() => StreamGraph(link)) { IsBackground = true, Name = "graph" }.Start();
    }

    /// <summary>Sends the graph lines the model made, every 10 ms, in order with the replies.</summary>
    private void StreamGraph(Link link)
    {
        long sent = 0, total = 0, lastLogMs = _clock.ElapsedMilliseconds;
        string last = "";
        while (!link.Closed)
        {
            Thread.Sleep(10);
            lock (link.WriteLock)
            {
                var lines = Core.DrainGraphLines();
                if (lines.Count > 0)
                {
                    link.Write(Encoding.ASCII.GetBytes(string.Join("\r", lines) + "\r"));
                    sent += lines.Count;
                    last = lines[lines.Count - 1];
                }
            }
            bool stopped = total + sent > 0 && !Core.GraphOn;
            if (sent > 0 && (stopped || _clock.ElapsedMilliseconds - lastLogMs >= 1000))
            {
                total += sent;
                _log.Exchange(link.Name, $"graph stream: {sent} lines sent ({total} since start), last {DeviceLog.Show(last)}");
                sent = 0;
                lastLogMs = _clock.ElapsedMilliseconds;
            }
            if (stopped)
            {
                _log.Exchange(link.Name, $"graph stream stopped after {total} lines");
                total = 0;
            }
        }
    }

    private void OnMainBytes(Link link, byte[] buf, int n)
    {
        lock (_gate)
        {
            if (!_powered || link != _link) return;
            for (int i = 0; i < n; i++) OnMainByte(link, buf[i]);
        }
    }

    private void OnMainByte(Link link, byte b)
    {
        switch (_mode)
        {
            case Mode.UpdateHandshake:
                if (b == 0x78)
                {
                    link.Write(new byte[] { 0x78 });
                    _got78 = true;
                    _log.Exchange(link.Name, "update: 0x78 -> 78");
                }
                else if (b == 0x74 && _got78)
                {
                    _got78 = false;
                    link.Write(new byte[] { 0x74, 0x06, 0x43 });
                    _log.Exchange(link.Name, "update: 0x74 -> 74, 06 (flash erased), 43 (C)");
                    StartXmodem(2, "mc200-user-update");
                }
                else
                    _log.Exchange(link.Name, $"update: boot loader ignored 0x{b:X2}");
                return;
            case Mode.Xmodem:
                link.Write(_xmodem!.Feed(b, _log, link.Name));
                if (_xmodem.Done) FinishXmodem();
                return;
            case Mode.Isp:
                link.Write(_isp!.Feed(b, _log, link.Name));
                if (_isp.Failed) _mode = Mode.Text;
                else if (_isp.ReadyForMain) StartXmodem(1, "mc200-isp-main");
                return;
        }

        if (b == '\r' || b == '\n')
        {
            if (_line.Length > 0) ProcessLine(link, _line.ToString());
            _line.Clear();
        }
        else if (b == 0x86 && _line.Length == 0 && Core.Profile.Family == DriverFamily.Mc200)
        {
            _log.Event("ISP boot loader entered (0x86)");
            _mode = Mode.Isp;
            _isp = new IspReceiver();
            link.Write(_isp.Feed(b, _log, link.Name));
        }
        else if (_line.Length < 4096)
            _line.Append((char)b);
    }

    private void OnMainIdle(Link link)
    {
        lock (_gate)
        {
            if (!_powered || link != _link || _mode != Mode.Text) return;
            // The setup program's last S-record comes without a line end.
            if (_line.Length > 0 && _line[0] == 'S' && Core.Profile.Family == DriverFamily.Mc300)
            {
                ProcessLine(link, _line.ToString());
                _line.Clear();
            }
            if (_boot is { DataBytes: > 0 })
                StartSetupProgram();
        }
    }

    private void ProcessLine(Link link, string line)
    {
        Reply r;
        lock (link.WriteLock)
        {
            r = Core.Handle(line);
            if (r.Bytes != null)
            {
                link.Write(r.Bytes);
                _log.Exchange(link.Name, $"RX {DeviceLog.Show(line)} -> {r.Bytes.Length} bytes '{(char)r.Bytes[0]}' {DeviceLog.Hex(r.Bytes, 1, 32)}");
            }
            else if (r.Text != null)
            {
                link.Write(Encoding.ASCII.GetBytes(r.Text + "\r"));
                _log.Exchange(link.Name, $"RX {DeviceLog.Show(line)} -> {DeviceLog.Show(r.Text)}");
            }
            else if (r.Action != ReplyAction.BootRecord)
                _log.Exchange(link.Name, $"RX {DeviceLog.Show(line)} -> (no reply)");
        }

        if (r.Action == ReplyAction.EnterUpdateMode)
        {
            _updatePending = true;
            _mode = Mode.UpdateHandshake;
            _log.Event("$Update: boot loader waiting for the update handshake (0x78)");
        }
        else if (r.Action == ReplyAction.BootRecord)
        {
            (_boot ??= new SRecordLoader()).Line(line, _log, link.Name);
            if (_boot.Ended) StartSetupProgram();
        }
    }

    private void StartXmodem(int endAcks, string what)
    {
        _mode = Mode.Xmodem;
        _xmodem = new XmodemReceiver(endAcks);
        _xmodemWhat = what;
        _isp = null;
    }

    private void FinishXmodem()
    {
        int sum = FirmwareImage.Store(_opt.StateDir, _xmodemWhat, _xmodem!.Image, _log);
        _xmodem = null;
        _updatePending = false;
        _mode = Mode.Text;
        Core.PowerOn();
        Core.ImageFlashed(sum);
        _log.Event("firmware written; driver restarted");
    }

    // ---- MC300 write link ---------------------------------------------------------------------

    private void StartSetupProgram()
    {
        var boot = _boot!;
        _boot = null;
        if (_writeListener != null) return;
        _flash = new FlashWriteProtocol();
        _writeListener = Listen(_opt.WritePort, "write", OnWriteConnection);
        int port = ((IPEndPoint)_writeListener.LocalEndpoint).Port;
        _log.Event($"MC300 setup program loaded ({boot.Records} records, {boot.DataBytes} bytes, {boot.BadRecords} bad); " +
                   $"write port on tcp {_opt.Host}:{port}" + (_opt.WriteLink != null ? " -> " + _opt.WriteLink : ""));
        if (_opt.WriteLink != null)
        {
            var psi = new ProcessStartInfo("socat", $"tcp:{_opt.Host}:{port} pty,raw,echo=0,link={_opt.WriteLink}")
                { UseShellExecute = false };
            try { _writeSocat = Process.Start(psi); }
            catch (Exception e) { _log.Event("could not start socat for the write link: " + e.Message); }
        }
    }

    private void OnWriteConnection(TcpClient client)
    {
        Link link;
        lock (_gate)
        {
            if (_writeListener == null) { client.Close(); return; }
            _writeLink?.Close();
            link = _writeLink = new Link("write", client);
            _log.Event("write link connected");
        }
        link.StartReader((l, buf, n) =>
        {
            lock (_gate)
            {
                if (_flash == null || l != _writeLink) return;
                l.Write(_flash.Feed(buf, n, _log, l.Name));
                _lastFlashMs = _clock.ElapsedMilliseconds;
            }
        }, l =>
        {
            lock (_gate)
            {
                // The app closes the write port after its last chunk; 1.5 s later the image is taken.
                if (_flash is { Requests: > 0 } && _clock.ElapsedMilliseconds - _lastFlashMs > 1500)
                {
                    int sum = FirmwareImage.Store(_opt.StateDir, $"mc300-flash-0x{_flash.StartAddress:X8}", _flash.Image(), _log);
                    StopWriteLink();
                    Core.PowerOn();
                    Core.ImageFlashed(sum);
                    _log.Event("firmware written; write port gone, driver restarted");
                }
            }
        });
    }

    private void StopWriteLink()
    {
        try { _writeListener?.Stop(); } catch (Exception) { }
        _writeListener = null;
        _writeLink?.Close();
        _writeLink = null;
        _flash = null;
        if (_writeSocat != null)
        {
            // socat ends (and removes its link) when the connection closes; killed, it leaves the link behind.
            try
            {
                if (!_writeSocat.WaitForExit(1000))
                {
                    _writeSocat.Kill();
                    _writeSocat.WaitForExit(1000);
                    File.Delete(_opt.WriteLink!);
                }
            }
            catch (Exception) { }
            _writeSocat.Dispose();
            _writeSocat = null;
        }
    }

    public void Dispose()
    {
        PowerOff();
        _log.Dispose();
    }
}
