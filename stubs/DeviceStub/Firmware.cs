/*
 * Stands in for the servo motor driver (a device that cannot be attached here): its firmware
 * loaders. MC200 user update (after $Update: 0x78/0x74 handshake, erase ack, 'C', XMODEM-CRC, two
 * ACKs on EOT), MC200 ISP write (0x86/0x40/0x54/0x10 handshake, config packet, ISP image into RAM,
 * then XMODEM-CRC with one ACK), and the MC300 USB boot (S-record setup program on the boot port,
 * then framed WriteFlash requests on the write port). Byte layouts follow shared/device_protocol.md.
 */
using System.Globalization;
using System.Text;

namespace TalteVik.DeviceStub;

/// <summary>A received firmware image: logged with size and checksums, kept in the state dir.</summary>
public static class FirmwareImage
{
    public static int Sum16(byte[] data) => data.Aggregate(0, (s, b) => (s + b) & 0xFFFF);

    public static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }

    public static int Store(string stateDir, string what, byte[] data, DeviceLog log)
    {
        string path = Path.Combine(stateDir, what + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".bin");
        File.WriteAllBytes(path, data);
        int sum = Sum16(data);
        log.Event($"{what}: image received, {data.Length} bytes, sum16=0x{sum:X4}, crc32=0x{Crc32(data):X8}, saved {path}");
        return sum;
    }
}

/// <summary>XMODEM-CRC receiver: 133-byte blocks (SOH, blk, ~blk, 128 data, CRC-16 hi/lo), EOT ends.</summary>
public sealed class XmodemReceiver
{
    private readonly int _endAcks;
    private readonly byte[] _block = new byte[133];
    private readonly List<byte> _image = new();
    private int _fill;
    private byte _expected = 1;

    public XmodemReceiver(int endAcks) => _endAcks = endAcks;

    public bool Done { get; private set; }
    public int Blocks { get; private set; }

    /// <summary>The image with the sender's trailing 0x1A padding removed.</summary>
    public byte[] Image
    {
        get
        {
            int n = _image.Count;
            while (n > 0 && _image[n - 1] == 0x1A) n--;
            return _image.Take(n).ToArray();
        }
    }

    public static ushort Crc16(byte[] buf, int offset, int count)
    {
        ushort crc = 0;
        for (int i = 0; i < count; i++)
        {
            crc ^= (ushort)(buf[offset + i] << 8);
            for (int j = 0; j < 8; j++) crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }

    public byte[] Feed(byte b, DeviceLog log, string link)
    {
        if (_fill == 0)
        {
            if (b == 0x04)
            {
                Done = true;
                log.Exchange(link, $"XMODEM EOT after {Blocks} blocks -> {_endAcks} x ACK");
                // An XMODEM receiver answers EOT with a single ACK. This one sends as many ACKs as
                // the constructor was given, so a count of 2 puts an extra 0x06 on the line after
                // the transfer ends.
                return Enumerable.Repeat((byte)0x06, _endAcks).ToArray();
            }
            // Any byte other than SOH or EOT between blocks is dropped without a reply. That
            // includes CAN (0x18), which an XMODEM-CRC receiver treats as the sender aborting the
            // transfer.
            if (b != 0x01)
            {
                log.Exchange(link, $"XMODEM ignored 0x{b:X2}");
                return Array.Empty<byte>();
            }
        }
        _block[_fill++] = b;
        if (_fill < _block.Length)
            return Array.Empty<byte>();
        _fill = 0;

        byte blk = _block[1];
        ushort crc = Crc16(_block, 3, 128);
        bool ok = (byte)~blk == _block[2] && crc == (_block[131] << 8 | _block[132]);
        if (ok && blk == _expected)
        {
            _image.AddRange(_block.Skip(3).Take(128));
            _expected++;
            Blocks++;
            log.Exchange(link, $"XMODEM block {blk} ok ({_image.Count} bytes) -> ACK");
            return new byte[] { 0x06 };
        }
        if (ok && blk == (byte)(_expected - 1))
        {
            log.Exchange(link, $"XMODEM block {blk} repeated -> ACK");
            return new byte[] { 0x06 };
        }
        // A good block whose number is neither the expected one nor the one before it gets a NAK
        // here and the transfer goes on. In XMODEM that case means sync is lost, and the receiver
        // cancels the transfer.
        log.Exchange(link, $"XMODEM block {blk} bad (expected {_expected}, crc {(ok ? "ok" : "wrong")}) -> NAK");
        return new byte[] { 0x15 };
    }
}

/// <summary>MC200 ISP boot loader: handshake, config packet, ISP header and image, then 'C' for the main image.</summary>
public sealed class IspReceiver
{
    private int _step;
    private readonly List<byte> _buf = new();
    private int _need;

    public bool Failed { get; private set; }
    public bool ReadyForMain { get; private set; }

    private static bool SumZero(List<byte> b) => (b.Aggregate(0, (s, x) => s + x) & 0xFF) == 0;

    public byte[] Feed(byte b, DeviceLog log, string link)
    {
        byte[] Step(byte expect, params byte[] reply)
        {
            if (b != expect)
            {
                Failed = true;
                log.Exchange(link, $"ISP step {_step}: got 0x{b:X2}, expected 0x{expect:X2} -> abort");
                return new byte[] { 0x15 };
            }
            log.Exchange(link, $"ISP 0x{b:X2} -> {DeviceLog.Hex(reply, 0, reply.Length)}");
            _step++;
            return reply;
        }

        switch (_step)
        {
            case 0: return Step(0x86, 0x86);
            case 1: return Step(0x40, 0x40);
            case 2: return Step(0x54, 0x54, 0x4F);
            case 3: return Step(0x10, 0x10);
        }

        if (_buf.Count == 0)
        {
            if (_step == 4) _need = b == 0x08 ? 18 : 265;
            if (_step == 5) _need = 7;
        }
        _buf.Add(b);
        if (_buf.Count < _need)
            return Array.Empty<byte>();

        bool ok = SumZero(_buf);
        byte[] reply;
        switch (_step)
        {
            case 4:
                log.Exchange(link, $"ISP config packet {_buf.Count} bytes, first 0x{_buf[0]:X2}, sum {(ok ? "ok" : "bad")}");
                reply = ok ? new byte[] { 0x14 } : new byte[] { 0x15 };
                break;
            case 5:
                ok &= _buf[0] == 0x20;
                _need = ok ? _buf[4] * 256 + _buf[5] + 1 : 0;
                log.Exchange(link, $"ISP header {DeviceLog.Hex(_buf.ToArray(), 0, 7)}: ISP image {_need - 1} bytes");
                reply = ok ? new byte[] { 0x10 } : new byte[] { 0x15 };
                break;
            default:
                log.Exchange(link, $"ISP image {_buf.Count - 1} bytes into RAM, sum {(ok ? "ok" : "bad")}; waiting for main image");
                reply = ok ? new byte[] { 0x10, 0x43 } : new byte[] { 0x15 };
                ReadyForMain = ok;
                break;
        }
        Failed = !ok;
        _buf.Clear();
        _step++;
        return reply;
    }
}

/// <summary>MC300 USB boot: checks the S-records of the setup program sent to the boot port.</summary>
public sealed class SRecordLoader
{
    public int Records { get; private set; }
    public int DataBytes { get; private set; }
    public int BadRecords { get; private set; }
    public bool Ended { get; private set; }

    public void Line(string rec, DeviceLog log, string link)
    {
        rec = rec.Trim();
        byte[] bytes;
        try
        {
            bytes = Enumerable.Range(0, (rec.Length - 2) / 2).Select(i => byte.Parse(rec.Substring(2 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
        }
        catch (FormatException)
        {
            bytes = Array.Empty<byte>();
        }
        bool ok = bytes.Length >= 3 && bytes[0] == bytes.Length - 1 && (bytes.Aggregate(0, (s, b) => s + b) & 0xFF) == 0xFF;
        char type = rec[1];
        if (!ok)
        {
            BadRecords++;
            log.Exchange(link, $"boot: bad S-record {DeviceLog.Show(rec.Length > 40 ? rec.Substring(0, 40) + "..." : rec)}");
            return;
        }
        Records++;
        int addrLen = type switch { '2' or '8' => 3, '3' or '7' => 4, _ => 2 };
        int data = Math.Max(0, bytes.Length - 2 - addrLen);
        if (type == '0')
            log.Exchange(link, $"boot: S0 header \"{Encoding.ASCII.GetString(bytes, 1 + addrLen, data)}\"");
        else if (type is '1' or '2' or '3')
            DataBytes += data;
        else if (type is '7' or '8' or '9')
        {
            Ended = true;
            log.Exchange(link, $"boot: S{type} end record after {Records} records, {DataBytes} data bytes");
        }
    }
}

/// <summary>MC300 WriteFlash requests: 'P' 0x11 0 0, size (LE, 4+n), address (LE), data, sum8 -> 'U' 0x11 0 0, size 1, error code, sum8.</summary>
public sealed class FlashWriteProtocol
{
    private readonly List<byte> _buf = new();
    private readonly SortedDictionary<uint, byte[]> _flash = new();

    public int Requests { get; private set; }

    public byte[] Feed(byte[] data, int count, DeviceLog log, string link)
    {
        for (int i = 0; i < count; i++) _buf.Add(data[i]);
        var reply = new List<byte>();
        while (_buf.Count >= 8)
        {
            int size = (int)(_buf[4] | (uint)_buf[5] << 8 | (uint)_buf[6] << 16 | (uint)_buf[7] << 24);
            if (_buf[0] != (byte)'P' || size < 4 || size > 0x100000)
            {
                log.Exchange(link, $"write: dropped stray byte 0x{_buf[0]:X2}");
                _buf.RemoveAt(0);
                continue;
            }
            if (_buf.Count < 8 + size + 1)
                break;
            byte[] req = _buf.Take(8 + size + 1).ToArray();
            _buf.RemoveRange(0, req.Length);
            byte code = req[1];
            uint addr = (uint)(req[8] | req[9] << 8 | req[10] << 16 | req[11] << 24);
            byte err = 0;
            if ((req.Take(req.Length - 1).Aggregate(0, (s, b) => s + b) & 0xFF) != req[req.Length - 1]) err = 1;
            else if (code != 0x11) err = 3;
            else if ((addr & 0xF0000000) != 0x60000000 && (addr & 0xF0000000) != 0x70000000) err = 2;
            else
            {
                _flash[addr] = req.Skip(12).Take(size - 4).ToArray();
                Requests++;
            }
            log.Exchange(link, $"write: WriteFlash addr=0x{addr:X8} len={size - 4} -> error {err}");
            byte[] resp = { (byte)'U', code, 0, 0, 1, 0, 0, 0, err, 0 };
            resp[9] = (byte)resp.Take(9).Aggregate(0, (s, b) => s + b);
            reply.AddRange(resp);
        }
        return reply.ToArray();
    }

    /// <summary>The written image from the lowest address, gaps filled with 0xFF.</summary>
    public byte[] Image()
    {
        if (_flash.Count == 0) return Array.Empty<byte>();
        uint start = _flash.Keys.First();
        var last = _flash.Last();
        var img = Enumerable.Repeat((byte)0xFF, (int)(last.Key - start) + last.Value.Length).ToArray();
        foreach (var kv in _flash) Buffer.BlockCopy(kv.Value, 0, img, (int)(kv.Key - start), kv.Value.Length);
        return img;
    }

    public uint StartAddress => _flash.Count == 0 ? 0 : _flash.Keys.First();
}
