/*
 * Updates firmware on two controller families over serial ports. MC200 paths open a port, waiting
 * for it to appear when asked, exchange single-byte handshakes, then stream the image with
 * XMODEM-CRC through Mc200_SendXmodemCrc. The single-write path first loads an ISP image into RAM
 * using checksummed packets. MC300 paths push an embedded S-record setup program over the boot
 * port, find the port that newly appears, and write the image as framed, checksummed WriteFlash
 * requests, with one Exchange per chunk. All calls share the static Mc300 settings and the cached
 * setup bytes, and every public method runs its blocking work on the thread pool and reports
 * failures through result objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Language;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.Infrastructure.Transports.Serial;

namespace TalteVik.Infrastructure.Drivers;

/// <summary>
/// Public methods wrap blocking serial I/O in Task.Run and map exceptions inside their try blocks
/// to result values. All helpers are static and keep no per-instance state.
/// </summary>
public sealed class DriverFirmwareUpdater : IDriverFirmwareUpdater
{
    /// <summary>
    /// Adapter 実装のインフラ投影（プロトコル）を保持する。
    /// </summary>
    private sealed class Mc300Protocol
    {
        /// <summary>
        /// Boot settings configure the port used by Mc300_TransferSetupProgram. Only the boot baud
        /// rate and read timeout are taken from here, because writes there use an infinite timeout.
        /// </summary>
        public int BootBaudRate { get; init; } = 115200;
        public int BootTimeoutMs { get; init; } = 10_000;
        /// <summary>
        /// Setup settings configure the write port in Mc300_WriteFlashFile and serve as both its
        /// read and its write timeout.
        /// </summary>
        public int SetupBaudRate { get; init; } = 115200;
        public int SetupTimeoutMs { get; init; } = 20_000;
        /// <summary>
        /// Used when a request gives no base address. ValidateOrThrow requires its top four bits to
        /// match either XspiStartAddr or NorStartAddr.
        /// </summary>
        public uint DefaultWriteBaseAddress { get; init; } = 0x6000_0000;
        /// <summary>
        /// Largest data payload per WriteFlash packet. With 0x1000 each request is 13 + 4096 = 4109
        /// bytes long.
        /// </summary>
        public int WriteChunkMax { get; init; } = 0x1000;
        /// <summary>
        /// TypeReq is the first byte of every request. TypeRes is the first byte that
        /// Mc300_WriteFlashFile requires in every response.
        /// </summary>
        public byte TypeReq { get; init; } = (byte)'P';
        public byte TypeRes { get; init; } = (byte)'U';
        public byte CodeWriteFlash { get; init; } = 0x11;
        /// <summary>
        /// CalcChecksum reduces modulo ByteMaxNum + 1, and ValidateOrThrow pins this to 0xFF, so
        /// the checksum is the byte sum modulo 256.
        /// </summary>
        public int ByteMaxNum { get; init; } = 0xFF;
        /// <summary>
        /// The size field of a WriteFlash packet counts these address bytes plus the data bytes.
        /// </summary>
        public int WordBytes { get; init; } = 4;
        public int XspiFlashSectorLen { get; init; } = 0x1000;
        public int NorFlashSectorLen { get; init; } = 0x2_0000;
        public int SetupSendDataMax { get; init; } = 786_432;
        public uint XspiStartAddr { get; init; } = 0x6000_0000;
        public uint NorStartAddr { get; init; } = 0x7000_0000;
        /// <summary>
        /// Keeps only the top four address bits, so region checks compare 0x6 or 0x7 in the top
        /// nibble.
        /// </summary>
        public uint FlashAddrMask { get; init; } = 0xF000_0000;
        /// <summary>
        /// These lines are sent verbatim as ASCII, each ending in CRLF. Mc300_TransferSetupProgram
        /// sends S0Open and then S0HeaderNm.
        /// </summary>
        public string S0Open { get; init; } = "S00700004F50454EC6\r\n";
        public string S0HeaderNm { get; init; } = "S0090000484452204E4D5D\r\n";
        public string S0HeaderPl { get; init; } = "S009000048445220504C5C\r\n";

        /// <summary>
        /// Throws ArgumentOutOfRangeException naming the bad setting. It is called at every MC300
        /// entry point and again inside the helpers.
        /// </summary>
        public void ValidateOrThrow()
        {
            if (BootBaudRate <= 0) throw new ArgumentOutOfRangeException(nameof(BootBaudRate));
            if (BootTimeoutMs <= 0) throw new ArgumentOutOfRangeException(nameof(BootTimeoutMs));
            if (SetupBaudRate <= 0) throw new ArgumentOutOfRangeException(nameof(SetupBaudRate));
            if (SetupTimeoutMs <= 0) throw new ArgumentOutOfRangeException(nameof(SetupTimeoutMs));
            if (ByteMaxNum != 0xFF) throw new ArgumentOutOfRangeException(nameof(ByteMaxNum), "Legacy requires 255(mod256).");
            if (TypeReq == 0 || TypeRes == 0) throw new ArgumentOutOfRangeException("TypeReq/TypeRes");
            if (CodeWriteFlash == 0) throw new ArgumentOutOfRangeException(nameof(CodeWriteFlash));
            // Example: 0x6000_0000 & 0xF000_0000 = 0x6000_0000, which equals XspiStartAddr masked,
            // so the check passes. An address such as 0x8000_0000 matches neither region and
            // throws.
            if ((DefaultWriteBaseAddress & FlashAddrMask) != (XspiStartAddr & FlashAddrMask) &&
                (DefaultWriteBaseAddress & FlashAddrMask) != (NorStartAddr & FlashAddrMask))
                throw new ArgumentOutOfRangeException(nameof(DefaultWriteBaseAddress));
            if (WriteChunkMax <= 0) throw new ArgumentOutOfRangeException(nameof(WriteChunkMax));
        }
    }

    /// <summary>
    /// One shared instance holding the defaults. Every MC300 method reads its settings from here.
    /// </summary>
    private static readonly Mc300Protocol Mc300 = new();

    private const string Mc300SetupSrecResourceName = "MC300_DeviceSetup.srec";
    /// <summary>
    /// Guards the one-time load of the setup S-record. The cached bytes are shared by all instances
    /// and calls and are never reloaded.
    /// </summary>
    private static readonly object _mc300SetupSrecLock = new();
    private static byte[]? _cachedMc300SetupSrecBytes;

    /// <summary>
    /// Reads a firmware number over ASCII commands, then sends the update command. Success means
    /// the command was written, because no reply to it is awaited.
    /// </summary>
    public Task<Mc200EnterUpdateModeResult> Mc200_EnterUpdateModeAsync(
        Mc200EnterUpdateModeRequest req,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(req.PortName))
                return new Mc200EnterUpdateModeResult(false, AppText.Err_Fw_PortNameEmpty, null);

            try
            {
                using SerialPort sp = OpenSerial(
                    portName: req.PortName,
                    baudRate: req.BaudRate,
                    readTimeoutMs: req.TimeoutMs,
                    writeTimeoutMs: req.TimeoutMs,
                    dtr: req.DtrEnable,
                    rts: req.RtsEnable);
                // ReadLine inside SendAsciiReadLine ends at this CR, which matches the
                // CR-terminated replies.
                sp.NewLine = "\r";
                sp.Encoding = Encoding.ASCII;
                log?.Invoke($"[MC200] Open {req.PortName} @ {req.BaudRate}");

                // Stays null when the read throws or the reply is not an integer. The method still
                // goes on to send the update command.
                int? firmwareBefore = null;
                try
                {
                    // The request is the decimal number plus CR. A null reply becomes "" after
                    // Trim, so TryParse simply fails.
                    string reply = SendAsciiReadLine(
                        sp,
                        req.FirmwareNoToRead.ToString(CultureInfo.InvariantCulture) + "\r",
                        timeoutMs: req.TimeoutMs,
                        log: log)?.Trim() ?? "";
                    if (int.TryParse(reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                        firmwareBefore = v;
                    log?.Invoke($"[MC200] FirmwareBefore({req.FirmwareNoToRead})={firmwareBefore?.ToString() ?? "?"}");
                }
                catch (Exception e)
                {
                    // A failed read is only logged. Entering update mode does not depend on it.
                    log?.Invoke($"[MC200] Read {req.FirmwareNoToRead} failed: {e.Message}");
                }

                // NG("Unknown command!") でも旧UI同様に続行
                try
                {
                    const string updCmd = "$Update\r";
                    string? updateReply = null;
                    // SleepWithCancel throws OperationCanceledException on cancellation. These
                    // catch blocks take every exception, so a cancel during the pauses yields a
                    // failed result carrying the exception message rather than a canceled task.
                    try
                    {
                        SendAsciiNoWait(sp, updCmd, log);
                        SleepWithCancel(ct, 200);
                        log?.Invoke(AppText.Log_Fw_Mc200_SentUpdate);
                    }
                    catch (Exception e)
                    {
                        return new Mc200EnterUpdateModeResult(false, string.Format(CultureInfo.InvariantCulture, AppText.Err_Fw_Mc200UpdateCommandFailed_Format, e.Message), firmwareBefore);
                    }

                    if (!string.IsNullOrWhiteSpace(updateReply) && !DriverCommandReplyPolicy.IsAckSuccess(updateReply))
                        return new Mc200EnterUpdateModeResult(false, string.Format(CultureInfo.InvariantCulture, AppText.Err_Fw_Mc200UpdateCommandRejected_Format, DriverCommandReplyPolicy.Normalize(updateReply)), firmwareBefore);

                    SleepWithCancel(ct, 200);
                    log?.Invoke(AppText.Log_Fw_Mc200_SentUpdate);
                }
                catch (Exception e)
                {
                    return new Mc200EnterUpdateModeResult(false, string.Format(CultureInfo.InvariantCulture, AppText.Err_Fw_Mc200UpdateCommandFailed_Format, e.Message), firmwareBefore);
                }

                // Reached once the command has been written and the pauses have elapsed. The
                // firmware number read earlier, possibly null, is returned alongside.
                return new Mc200EnterUpdateModeResult(true, AppText.Msg_Fw_EnteredUpdateMode, firmwareBefore);
            }
            catch (Exception e)
            {
                // Covers failures to open the port. No firmware number is reported in that case.
                return new Mc200EnterUpdateModeResult(false, e.Message, null);
            }
        }, ct);

    /// <summary>
    /// Sends "427\r" once and parses the reply as an integer. Every failure returns null and is
    /// logged, never thrown.
    /// </summary>
    public Task<int?> Mc200_TryReadFirmware427OnceAsync(
        EndpointOpenConfig.Serial endpoint,
        int timeoutMs,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            if (endpoint is null)
                return (int?)null;
            string port = (endpoint.PortName ?? "").Trim();
            if (port.Length == 0)
                return (int?)null;

            // Zero or negative timeouts fall back to 250 ms for the read timeout, the write
            // timeout and the line read.
            int t = timeoutMs > 0 ? timeoutMs : 250;
            try
            {
                using SerialPort sp = OpenSerial(port, endpoint.BaudRate, t, t, endpoint.DtrEnable, endpoint.RtsEnable);
                sp.NewLine = "\r";
                sp.Encoding = Encoding.ASCII;
                string reply = (SendAsciiReadLine(sp, "427\r", t, log) ?? "").Trim();
                // A reply equal to the sent text is taken as an echo, not a value, so null is
                // returned instead of 427.
                if (string.Equals(reply, "427", StringComparison.Ordinal))
                    return (int?)null;
                if (int.TryParse(reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                    return v;
            }
            catch (Exception e)
            {
                // Exceptions from open, write or ReadLine timeout end up here. The method then
                // falls through to null.
                log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Fw_Mc200_Probe427Failed_Format, e.Message));
            }

            return (int?)null;
        }, ct);

    /// <summary>
    /// Waits for the update port to open, runs a byte handshake, then sends the image by
    /// XMODEM-CRC. Each ReadByte waits up to req.TimeoutMs, so that timeout bounds every step.
    /// </summary>
    public Task<FirmwareUpdateResult> Mc200_UserWriteAsync(
        Mc200UserUpdateRequest req,
        IProgress<FirmwareUpdateProgress>? progress = null,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            // Checked before any port is opened, so a missing file never touches the device.
            if (!File.Exists(req.FirmwareBinPath))
                return new FirmwareUpdateResult(false, AppText.Err_Fw_BinNotFound, DriverKind.MC200);

            try
            {
                progress?.Report(new FirmwareUpdateProgress(0, AppText.FwProgress_WaitPortOpen));
                // Zero or negative means a 10-second wait for the port to become openable.
                int portWaitMs = req.WaitPortOpenTimeoutMs > 0 ? req.WaitPortOpenTimeoutMs : 10_000;
                using SerialPort sp = WaitOpenSerial(
                    portName: req.PortName,
                    baudRate: req.BaudRate,
                    readTimeoutMs: req.TimeoutMs,
                    writeTimeoutMs: req.TimeoutMs,
                    dtr: req.DtrEnable,
                    rts: req.RtsEnable,
                    waitTimeoutMs: portWaitMs,
                    log: log,
                    ct: ct);
                log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Fw_Mc200_OpenUpdate_Format,
                    req.PortName, req.BaudRate));

                progress?.Report(new FirmwareUpdateProgress(0, AppText.FwProgress_Handshake));
                // Each command byte must be echoed back unchanged. The log records the first reply
                // byte in hex before it is compared.
                WriteByte(sp, 0x78, log);
                var b = ReadByte(sp, ct);
                log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Com_RxHex_Format, b));
                if (b != 0x78)
                    return new FirmwareUpdateResult(false, string.Format(CultureInfo.InvariantCulture, AppText.Err_Fw_Mc200_CommFailureX_Format, b), DriverKind.MC200);

                WriteByte(sp, 0x74, log);
                if (ReadByte(sp, ct) != 0x74)
                    return new FirmwareUpdateResult(false, string.Format(CultureInfo.InvariantCulture, AppText.Err_Fw_Mc200_TransferFailure_Code_Format, "t"), DriverKind.MC200);
                // After the 0x74 echo a further 0x06 must arrive. Any other byte fails with the
                // erase message.
                if (ReadByte(sp, ct) != 0x06)
                    return new FirmwareUpdateResult(false, "FLASH erase failure.", DriverKind.MC200);

                // 0x43('C')を受けたら Xmodem CRC を開始
                progress?.Report(new FirmwareUpdateProgress(0, AppText.FwProgress_WaitC));
                // XMODEM-CRC transfer starts only after the receiver sends 'C'.
                var start = ReadByte(sp, ct);
                if (start != 0x43)
                    return new FirmwareUpdateResult(false, "Transfer start request not received (C).", DriverKind.MC200);

                progress?.Report(new FirmwareUpdateProgress(0, AppText.FwProgress_Sending));
                // This device answers EOT with two ACKs, so endAckCount is 2.
                if (!Mc200_SendXmodemCrc(sp, req.FirmwareBinPath, endAckCount: 2, progress: progress, log: log, ct: ct))
                    return new FirmwareUpdateResult(false, "Failed to write FLASH (XMODEM).", DriverKind.MC200);

                progress?.Report(new FirmwareUpdateProgress(100, "Done"));
                return new FirmwareUpdateResult(true, "Complete.", DriverKind.MC200);
            }
            catch (OperationCanceledException)
            {
                // Cancellation thrown by the helpers is turned into a result instead of
                // propagating.
                return new FirmwareUpdateResult(false, "Canceled.", DriverKind.MC200);
            }
            catch (Exception ex)
            {
                return new FirmwareUpdateResult(false, ex.Message, DriverKind.MC200);
            }
        }, ct);

    /// <summary>
    /// Loads an ISP program into device RAM, then sends the main image to flash by XMODEM-CRC. Both
    /// files are checked before the port is touched.
    /// </summary>
    public Task<FirmwareUpdateResult> Mc200_SingleWriteAsync(
        Mc200SingleUpdateRequest req,
        IProgress<FirmwareUpdateProgress>? progress = null,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            if (!File.Exists(req.IspBinPath))
                return new FirmwareUpdateResult(false, AppText.Err_Fw_IspBinNotFound, DriverKind.MC200);
            if (!File.Exists(req.MainBinPath))
                return new FirmwareUpdateResult(false, AppText.Err_Fw_MainBinNotFound, DriverKind.MC200);

            try
            {
                progress?.Report(new FirmwareUpdateProgress(0, AppText.FwProgress_WaitPortOpen));
                int portWaitMs = req.WaitPortOpenTimeoutMs > 0 ? req.WaitPortOpenTimeoutMs : 10_000;
                using SerialPort sp = WaitOpenSerial(
                    portName: req.PortName,
                    baudRate: req.BaudRate,
                    readTimeoutMs: req.TimeoutMs,
                    writeTimeoutMs: req.TimeoutMs,
                    dtr: req.DtrEnable,
                    rts: req.RtsEnable,
                    waitTimeoutMs: portWaitMs,
                    log: log,
                    ct: ct);
                log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Fw_Mc200_OpenBoot_Format,
                    req.PortName, req.BaudRate));

                // ESP32(legacy) SerialWrite_Initial
                progress?.Report(new FirmwareUpdateProgress(0, AppText.FwProgress_Handshake));
                // Each step writes a byte and requires the same byte back. After the 0x54 echo one
                // more byte, 0x4F, must follow before transfer mode.
                WriteByte(sp, 0x86, log);
                if (ReadByte(sp, ct) != 0x86) return new FirmwareUpdateResult(false, "ISP connect failure.", DriverKind.MC200);
                WriteByte(sp, 0x40, log);
                if (ReadByte(sp, ct) != 0x40) return new FirmwareUpdateResult(false, "FLASH erase failure (0x40).", DriverKind.MC200);
                WriteByte(sp, 0x54, log);
                if (ReadByte(sp, ct) != 0x54) return new FirmwareUpdateResult(false, "FLASH erase failure (0x54).", DriverKind.MC200);
                if (ReadByte(sp, ct) != 0x4F) return new FirmwareUpdateResult(false, "FLASH erase failure (0x4F).", DriverKind.MC200);

                // Transfer mode
                WriteByte(sp, 0x10, log);
                if (ReadByte(sp, ct) != 0x10) return new FirmwareUpdateResult(false, "Transfer failure (0x10).", DriverKind.MC200);

                // Config packet (Update Xmodem): send 255 or 8 (+checksum)
                // ESP32(legacy) ComPortProtocol.UpdateSetting
                byte[] cfg = req.UseM4KnConfig ? new byte[18] : new byte[265];
                // The config is all zeros apart from the first byte and a trailing checksum.
                // Example: first byte 0xFF gives checksum ~0xFF + 1 = 0x01, and first byte 8 gives
                // ~0x08 + 1 = 0xF8.
                cfg[0] = req.UseM4KnConfig ? (byte)8 : (byte)0xFF;
                // The last byte is still zero when the sum is taken, so the checksum is the
                // negated sum of the other bytes, and the whole packet sums to 0 modulo 256.
                cfg[^1] = Mc200_Checksum(cfg);
                sp.Write(cfg, 0, cfg.Length);
                if (ReadByte(sp, ct) != 0x14) return new FirmwareUpdateResult(false, "Transfer failure (cfg).", DriverKind.MC200);

                // ISP to RAM (XSend_Header + XSend_PacketCheck)
                progress?.Report(new FirmwareUpdateProgress(0, "ISP->RAM"));
                byte[] isp = File.ReadAllBytes(req.IspBinPath);
                // Header layout: byte 0 is 0x20, byte 2 is 0x04, bytes 1 and 3 are zero, bytes 4–5
                // hold the ISP length high byte first, and byte 6 is the checksum over bytes 0–5.
                byte[] spHeader = new byte[7];
                spHeader[0] = 0x20; // ' '
                spHeader[2] = 0x04;
                // Example: a 0x1234-byte ISP gives byte 4 = 0x12 and byte 5 = 0x34.
                spHeader[4] = (byte)(isp.Length / 256);
                spHeader[5] = (byte)(isp.Length % 256);
                spHeader[6] = Mc200_Checksum(spHeader);
                sp.Write(spHeader, 0, spHeader.Length);
                if (ReadByte(sp, ct) != 0x10) return new FirmwareUpdateResult(false, "Transfer failure (ISP hdr).", DriverKind.MC200);
                // One extra trailing byte holds the checksum of the ISP bytes, computed while that
                // byte is still zero.
                byte[] ispTx = new byte[isp.Length + 1];
                Buffer.BlockCopy(isp, 0, ispTx, 0, isp.Length);
                ispTx[^1] = Mc200_Checksum(ispTx);
                sp.Write(ispTx, 0, ispTx.Length);
                if (ReadByte(sp, ct) != 0x10) return new FirmwareUpdateResult(false, "Failed to write ISP to RAM.", DriverKind.MC200);

                // MAIN to FLASH (XMODEM CRC). ISP側は最初のパケットを要求する 'C'(0x43) を送る（Legacy互換）
                progress?.Report(new FirmwareUpdateProgress(0, "WaitC(MAIN)"));
                // The 'C' that opens the MAIN transfer must be the very next byte after the ISP
                // acknowledgement.
                if (ReadByte(sp, ct) != 0x43) return new FirmwareUpdateResult(false, "Transfer failure (MAIN start C).", DriverKind.MC200);

                progress?.Report(new FirmwareUpdateProgress(0, "XmodemSend(MAIN)"));
                // Here EOT is answered by a single ACK.
                if (!Mc200_SendXmodemCrc(sp, req.MainBinPath, endAckCount: 1, progress: progress, log: log, ct: ct))
                    return new FirmwareUpdateResult(false, "Failed to write MAIN to FLASH.", DriverKind.MC200);

                progress?.Report(new FirmwareUpdateProgress(100, AppText.FwProgress_Done));
                return new FirmwareUpdateResult(true, "Complete.", DriverKind.MC200);
            }
            catch (OperationCanceledException)
            {
                return new FirmwareUpdateResult(false, "Canceled.", DriverKind.MC200);
            }
            catch (Exception ex)
            {
                return new FirmwareUpdateResult(false, ex.Message, DriverKind.MC200);
            }
        }, ct);

    /// <summary>
    /// Two-stage update: send the setup program over the boot port, find the port that appears
    /// afterwards, then write the flash image to it at the default base address.
    /// </summary>
    public Task<FirmwareUpdateResult> Mc300_UsbBootWriteAsync(
        Mc300UsbBootUpdateRequest req,
        IProgress<FirmwareUpdateProgress>? progress = null,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            // This runs outside the try block, so invalid settings fault the returned task instead
            // of yielding a result.
            Mc300.ValidateOrThrow();
            if (!File.Exists(req.FirmwareBinPath))
                return new FirmwareUpdateResult(false, AppText.Err_Fw_BinNotFound, DriverKind.MC300);

            try
            {
                // The port list is snapshot before the setup transfer, so a port created as a
                // result of that transfer counts as new during detection.
                var portsBefore = new HashSet<string>(GetSortedComPorts(), StringComparer.OrdinalIgnoreCase);
                progress?.Report(new FirmwareUpdateProgress(0, "SetupTransfer"));
                if (!Mc300_TransferSetupProgram(req.BootPortName, log, ct))
                    return new FirmwareUpdateResult(false, "Setup transfer failed.", DriverKind.MC300);

                progress?.Report(new FirmwareUpdateProgress(0, "DetectWritePort"));
                string? writePort;
                // A preferred port name skips detection entirely. Otherwise detection polls for up
                // to 8 s for a name that is neither the boot port nor in the snapshot.
                if (!string.IsNullOrWhiteSpace(req.PreferredWritePortName))
                    writePort = req.PreferredWritePortName.Trim();
                else
                    writePort = DetectMc300WritePort(portsBefore, bootPort: req.BootPortName, waitMs: 8000, log: log, ct: ct);

                if (string.IsNullOrWhiteSpace(writePort))
                    return new FirmwareUpdateResult(false, "Write COM not found.", DriverKind.MC300);

                progress?.Report(new FirmwareUpdateProgress(0, "WriteFlash"));
                // writePort is known to be non-blank here because of the check above.
                if (!Mc300_WriteFlashFile(writePort!, Mc300.DefaultWriteBaseAddress, req.FirmwareBinPath, progress, log, ct))
                    return new FirmwareUpdateResult(false, "WriteFlash failed.", DriverKind.MC300);

                progress?.Report(new FirmwareUpdateProgress(100, "Done"));
                return new FirmwareUpdateResult(true, "Complete.", DriverKind.MC300);
            }
            catch (OperationCanceledException)
            {
                return new FirmwareUpdateResult(false, "Canceled.", DriverKind.MC300);
            }
            catch (Exception ex)
            {
                return new FirmwareUpdateResult(false, ex.Message, DriverKind.MC300);
            }
        }, ct);

    /// <summary>
    /// Runs only the setup-program transfer. It returns false for a blank port name or when all
    /// retries within 20 s fail.
    /// </summary>
    public Task<bool> Mc300_UsbBootTransferSetupAsync(
        Mc300UsbBootSetupTransferRequest req,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            Mc300.ValidateOrThrow();
            if (string.IsNullOrWhiteSpace(req.BootPortName))
                return false;
            return Mc300_TransferSetupProgram(req.BootPortName.Trim(), log, ct);
        }, ct);

    /// <summary>
    /// Writes an image to a known write port. Missing inputs return failure results before any port
    /// is opened.
    /// </summary>
    public Task<FirmwareUpdateResult> Mc300_WriteFlashAsync(
        Mc300WriteFlashRequest req,
        IProgress<FirmwareUpdateProgress>? progress = null,
        Action<string>? log = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            Mc300.ValidateOrThrow();
            if (string.IsNullOrWhiteSpace(req.WritePortName))
                return new FirmwareUpdateResult(false, "Write COM is empty.", DriverKind.MC300);
            if (!File.Exists(req.FirmwareBinPath))
                return new FirmwareUpdateResult(false, AppText.Err_Fw_BinNotFound, DriverKind.MC300);

            // A null BaseAddress falls back to the default xSPI base.
            uint baseAddr = req.BaseAddress ?? Mc300.DefaultWriteBaseAddress;
            try
            {
                progress?.Report(new FirmwareUpdateProgress(0, "WriteFlash"));
                if (!Mc300_WriteFlashFile(req.WritePortName!.Trim(), baseAddr, req.FirmwareBinPath!.Trim(), progress, log, ct))
                    return new FirmwareUpdateResult(false, "WriteFlash failed.", DriverKind.MC300);
                progress?.Report(new FirmwareUpdateProgress(100, "Done"));
                return new FirmwareUpdateResult(true, "Complete.", DriverKind.MC300);
            }
            catch (OperationCanceledException)
            {
                return new FirmwareUpdateResult(false, "Canceled.", DriverKind.MC300);
            }
            catch (Exception ex)
            {
                return new FirmwareUpdateResult(false, ex.Message, DriverKind.MC300);
            }
        }, ct);

    /// <summary>
    /// Sends a file as 128-byte XMODEM blocks with CRC-16, then EOT. It returns false on three NAKs
    /// for one block, on 256 unexpected replies, or on a missing final ACK. Read timeouts surface
    /// as TimeoutException.
    /// </summary>
    private static bool Mc200_SendXmodemCrc(
        SerialPort sp,
        string filePath,
        int endAckCount,
        IProgress<FirmwareUpdateProgress>? progress,
        Action<string>? log,
        CancellationToken ct)
    {
        const int blockSize = 128;
        // 133-byte frame: SOH, block number, its complement, 128 data bytes, and CRC high then
        // low.
        byte[] pkt = new byte[1 + 2 + blockSize + 2]; // SOH + blk + ~blk + data128 + crc16(2)
        byte[] data128 = new byte[blockSize];

        using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        int total = (int)fs.Length;
        int remain = total;

        pkt[0] = 0x01; // SOH
        byte blk = 1;
        while (remain > 0)
        {
            ct.ThrowIfCancellationRequested();
            // Progress is reported before each block is sent. Example: a 300-byte file reports 0,
            // then 100 - 172*100/300 = 43, then 100 - 44*100/300 = 86. Callers report 100
            // afterwards.
            int pct = total > 0 ? (int)(100L - (long)remain * 100 / total) : 0;
            progress?.Report(new FirmwareUpdateProgress(Math.Clamp(pct, 0, 100), "XmodemSend"));

            pkt[1] = blk;
            pkt[2] = (byte)~blk;
            // Block numbers start at 1 and wrap from 0xFF to 0x00.
            blk = blk == 0xFF ? (byte)0 : (byte)(blk + 1);

            int n = fs.Read(data128, 0, Math.Min(blockSize, remain));
            remain -= n;
            // A short read pads the rest of the block with 0x1A and ends the loop. Example: 300
            // bytes become blocks of 128, 128 and 44 + 84 padding. A file that is an exact
            // multiple of 128 gets no padding block, and an empty file sends only EOT.
            if (n < blockSize)
            {
                for (int i = n; i < blockSize; i++) data128[i] = 0x1A;
                remain = 0;
            }

            Buffer.BlockCopy(data128, 0, pkt, 3, blockSize);
            ushort crc = Mc200_Crc16Ccitt(data128);
            // The CRC is sent high byte first.
            pkt[3 + blockSize] = (byte)(crc >> 8);
            pkt[3 + blockSize + 1] = (byte)(crc & 0xFF);

            // Both counters start fresh for every block, so the retry limits apply per block.
            byte nak = 0;
            int unexpectedCount = 0;
            sp.Write(pkt, 0, pkt.Length);
            for (;;)
            {
                ct.ThrowIfCancellationRequested();
                var b = ReadByte(sp, ct);
                if (b == 0x15) // NAK
                {
                    nak++;
                    // The third NAK on the same block aborts the transfer. The first two each
                    // resend the identical frame.
                    if (nak >= 3)
                    {
                        log?.Invoke(AppText.Log_Fw_Mc200_NakAbortLegacy);
                        return false;
                    }
                    // Resending resets the count of stray bytes so the new attempt gets its full
                    // allowance.
                    unexpectedCount = 0;
                    sp.Write(pkt, 0, pkt.Length);
                    continue;
                }
                if (b == 0x06) // ACK
                    break;

                // 想定外レスポンスは無視して継続（無限ループ防止のため回数制限あり）
                unexpectedCount++;
                // Logs the first stray byte and then every 16th, so a noisy line does not flood
                // the log.
                if (unexpectedCount == 1 || (unexpectedCount % 16) == 0)
                    log?.Invoke($"[MC200] Unexpected XMODEM reply ignored: 0x{b:X2} (count={unexpectedCount})");
                if (unexpectedCount >= 256)
                {
                    log?.Invoke($"[MC200] Too many unexpected XMODEM replies: {unexpectedCount}");
                    return false;
                }
            }
        }

        // 0x04 EOT
        sp.Write(new byte[] { 0x04 }, 0, 1);
        // After EOT the receiver must ACK. With endAckCount of 2 or more, a second ACK is also
        // required.
        if (ReadByte(sp, ct) != 0x06) return false;
        if (endAckCount >= 2 && ReadByte(sp, ct) != 0x06) return false;
        return true;
    }

    /// <summary>
    /// CRC-16 with polynomial 0x1021, initial value 0 and MSB-first processing, as XMODEM-CRC uses.
    /// It always covers exactly 128 bytes.
    /// </summary>
    private static ushort Mc200_Crc16Ccitt(byte[] buf128)
    {
        ushort crc = 0x0000;
        for (int i = 0; i < 128; i++)
        {
            crc = (ushort)(crc ^ (ushort)(buf128[i] << 8));
            for (int j = 0; j < 8; j++)
            {
                bool msb = (crc & 0x8000) != 0;
                crc = (ushort)(crc << 1);
                if (msb) crc = (ushort)(crc ^ 0x1021);
            }
        }

        return crc;
    }

    /// <summary>
    /// Returns the two's-complement negation of the byte sum. Example: bytes summing to 0x1F3 give
    /// a low byte of 0xF3, ~0xF3 = 0x0C, and + 1 = 0x0D, so the data plus checksum sums to 0 modulo
    /// 256.
    /// </summary>
    private static byte Mc200_Checksum(byte[] buffer)
    {
        byte sum = 0;
        for (int i = 0; i < buffer.Length; i++)
            sum = (byte)(sum + buffer[i]);
        sum = (byte)~sum;
        sum = (byte)(sum + 0x01);
        return sum;
    }

    // 2段階USBブート：Setup転送（S0＋バイナリ、シーケンス全体を最大20秒リトライ）
    private static bool Mc300_TransferSetupProgram(string portName, Action<string>? log, CancellationToken ct)
    {
        var p = Mc300;
        p.ValidateOrThrow();

        // Setup転送は MC300_DeviceSetup.srec から生成する
        // - S0 は legacy 既定のみ（常に音声なし）を送る
        // - それ以外の行はファイルの文字列のまま送る
        byte[] setupSrecExceptS0 = LoadEmbeddedMc300SetupSrecExceptS0();

        // The whole open-and-send sequence repeats until it succeeds or 20 s have passed since the
        // first attempt. Each attempt reopens the port.
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < 20_000)
        {
            ct.ThrowIfCancellationRequested();
            // Marks that all setup data has been written. Once it is set, a later I/O failure
            // still counts as success.
            bool opened = false;
            try
            {
                using SerialPort sp = new(portName, p.BootBaudRate, Parity.None, 8, StopBits.One)
                {
                    ReadTimeout = p.BootTimeoutMs,
                    WriteTimeout = Timeout.Infinite,
                    Handshake = Handshake.None,
                    DtrEnable = true,
                    RtsEnable = true,
                    NewLine = "\n",
                    Encoding = Encoding.ASCII
                };
                // A failure to enlarge the write buffer is ignored, and the default size is used.
                try { sp.WriteBufferSize = 65536; } catch { }

                sp.Open();
                try
                {
                    // 念のため最初の残骸だけ安全に排出しておく。
                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();
                }
                catch { }

                log?.Invoke($"[MC300] Setup transfer start: {portName} @ {p.BootBaudRate}");

                // (1) transfer prepare
                WriteAscii(sp, p.S0Open);
                SleepWithCancel(ct, 200);
                // Drains whatever the device has sent so far and ignores its content. No reply is
                // checked at any point in this sequence.
                TryDrainExisting(sp);
                // (2) data type + (3) data
                // Legacy回路に合わせ NM / PL どちらか一方。
                // ここでは NM を固定で送る。
                WriteAscii(sp, p.S0HeaderNm);
                SleepWithCancel(ct, 200);
                TryDrainExisting(sp);
                // The body is written in 256-byte slices with a 2 ms pause between them. Example:
                // 1000 bytes go out as 256, 256, 256 and 232.
                for (int i = 0; i < setupSrecExceptS0.Length; i += 256)
                {
                    ct.ThrowIfCancellationRequested();
                    int chunk = Math.Min(256, setupSrecExceptS0.Length - i);
                    sp.Write(setupSrecExceptS0, i, chunk);
                    SleepWithCancel(ct, 2);
                }
                // Set only after every slice has been written. The closing 300 ms pause and drain
                // run afterwards.
                opened = true;
                SleepWithCancel(ct, 300);
                TryDrainExisting(sp);
                log?.Invoke("[MC300] Setup transfer done");
                return true;
            }
            catch (Exception ex) when (
                ex is IOException or UnauthorizedAccessException or InvalidOperationException or TimeoutException)
            {
                // Only the listed exception types are retried. Cancellation and any other
                // exception leave the method immediately.
                if (opened)
                    return true;
                log?.Invoke("[MC300] Setup transfer retry: " + ex.Message);
                // Waits 250 ms between attempts. A port that is not yet present or is busy fails
                // Open and lands here.
                SleepWithCancel(ct, 250);
            }
        }
        // Reached only when 20 s of attempts produced no complete transfer.
        return false;
    }

    /// <summary>
    /// Sends the whole file as sequential WriteFlash requests and validates each response. It
    /// returns true on completion and throws on any protocol error, so false is never returned.
    /// </summary>
    private static bool Mc300_WriteFlashFile(
        string portName,
        uint baseAddr,
        string binPath,
        IProgress<FirmwareUpdateProgress>? progress,
        Action<string>? log,
        CancellationToken ct)
    {
        var p = Mc300;
        p.ValidateOrThrow();

        byte[] src = File.ReadAllBytes(binPath);
        // An empty image throws instead of sending nothing.
        if (src.Length == 0)
            throw new InvalidOperationException(AppText.Err_Fw_BinFileEmpty);

        int sent = 0;
        // Math.Max guards the loop against a zero chunk size.
        int chunkMax = Math.Max(1, p.WriteChunkMax);
        using (SerialPort sp = new(portName, p.SetupBaudRate, Parity.None, 8, StopBits.One))
        {
            sp.ReadTimeout = p.SetupTimeoutMs;
            sp.WriteTimeout = p.SetupTimeoutMs;
            sp.Handshake = Handshake.None;
            sp.DtrEnable = true;
            sp.RtsEnable = true;
            sp.Open();
            log?.Invoke($"[MC300] WriteFlash start: {portName} @ {p.SetupBaudRate}, base=0x{baseAddr:X8}");

            while (sent < src.Length)
            {
                ct.ThrowIfCancellationRequested();

                int remaining = src.Length - sent;
                int reqBytes = Math.Min(chunkMax, remaining);
                // The device address advances with the file offset. Example: base 0x6000_0000,
                // chunk 0x1000 and 10000 bytes go to 0x6000_0000, 0x6000_1000 and 0x6000_2000 with
                // sizes 4096, 4096 and 1808.
                var req = BuildWriteFlashPacket(baseAddr + (uint)sent, src, sent, reqBytes);
                var resp = Exchange(sp, req, ct);

                // A response needs at least the 8-byte header plus one payload byte, the response
                // type, and the same command code that was sent.
                if (resp.Length < 9 || resp[0] != p.TypeRes || resp[1] != p.CodeWriteFlash)
                    throw new InvalidOperationException(AppText.Err_Fw_Mc300_ResponseFormatInvalid);

                // Byte 8 is the first payload byte and carries the device's result code. Any
                // nonzero value aborts.
                byte errCode = resp[8];
                if (errCode != 0)
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, AppText.Err_Fw_Mc300_WriteFlashFailed_Format, errCode));

                sent += reqBytes;
                // Computed in long to avoid overflow. Example: 4096*100/10000 = 40, then 81, then
                // 100.
                int pct = (int)((sent * 100L) / src.Length);
                progress?.Report(new FirmwareUpdateProgress(Math.Clamp(pct, 0, 100), "WriteFlash"));
            }
        }
        return true;
    }

    /// <summary>
    /// Layout: type, command, two zero bytes, 32-bit little-endian size, 32-bit little-endian
    /// address, data, then a one-byte checksum over everything before it.
    /// </summary>
    private static byte[] BuildWriteFlashPacket(uint addr, byte[] src, int offset, int count)
    {
        int sizeValue = Mc300.WordBytes + count;
        // Example: count 0x1000 gives sizeValue 0x1004 and a packet of 8 + 0x1004 + 1 = 4109
        // bytes.
        byte[] packet = new byte[8 + sizeValue + 1];
        int i = 0;
        packet[i++] = Mc300.TypeReq;
        packet[i++] = Mc300.CodeWriteFlash;
        packet[i++] = 0;
        packet[i++] = 0;
        WriteUInt32LE(packet, i, (uint)sizeValue); i += 4;
        WriteUInt32LE(packet, i, addr); i += 4;
        Buffer.BlockCopy(src, offset, packet, i, count); i += count;
        packet[i] = CalcChecksum(packet, 0, i);
        return packet;
    }

    /// <summary>
    /// Writes a request and reads one framed response: a 4-byte head, a 4-byte little-endian size,
    /// a payload of that size, and a checksum byte. It returns head + size + payload without the
    /// checksum.
    /// </summary>
    private static byte[] Exchange(SerialPort sp, byte[] request, CancellationToken ct)
    {
        // Clearing pending input first means stray earlier bytes cannot shift the frame boundaries
        // of the reply.
        try { sp.DiscardInBuffer(); } catch { }
        sp.Write(request, 0, request.Length);

        byte[] head = ReadExactly(sp, 4, ct); // id+code+reserved(2)
        byte[] sizeBytes = ReadExactly(sp, 4, ct);
        int size = (int)ReadUInt32LE(sizeBytes, 0);
        // The payload length comes straight from the size field of the response.
        byte[] payload = ReadExactly(sp, size, ct);
        byte[] chk = ReadExactly(sp, 1, ct);

        byte[] all = new byte[head.Length + sizeBytes.Length + payload.Length];
        Buffer.BlockCopy(head, 0, all, 0, head.Length);
        Buffer.BlockCopy(sizeBytes, 0, all, head.Length, sizeBytes.Length);
        Buffer.BlockCopy(payload, 0, all, head.Length + sizeBytes.Length, payload.Length);

        // The checksum must equal the modulo-256 sum of every byte before it in the frame.
        if (CalcChecksum(all, 0, all.Length) != chk[0])
            throw new InvalidOperationException(AppText.Err_Fw_Mc300_ChecksumMismatch);
        return all;
    }

    /// <summary>
    /// Example: bytes 0x55, 0x11, 0x00, 0x00 and 0x04 sum to 0x6A, so the checksum is 0x6A. A sum
    /// of 0x1A3 gives 0xA3.
    /// </summary>
    private static byte CalcChecksum(byte[] buf, int offset, int count)
    {
        int sum = 0;
        for (int i = 0; i < count; i++)
            sum += buf[offset + i];
        return (byte)(sum % (Mc300.ByteMaxNum + 1));
    }

    /// <summary>
    /// Cancellation wakes the token's wait handle early, which then throws. Otherwise it returns
    /// after the full delay, and zero or negative delays return at once.
    /// </summary>
    private static void SleepWithCancel(CancellationToken ct, int ms)
    {
        if (ms <= 0) return;
        if (ct.WaitHandle.WaitOne(ms))
            ct.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Polls the port list every 150 ms for up to waitMs. It returns the first listed name that is
    /// neither the boot port nor in the earlier snapshot, and null when none appears.
    /// </summary>
    private static string? DetectMc300WritePort(
        HashSet<string>? portsBeforeSetup,
        string? bootPort,
        int waitMs,
        Action<string>? log,
        CancellationToken ct)
    {
        // Without a snapshot, every port except the boot port counts as new.
        portsBeforeSetup ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < waitMs)
        {
            ct.ThrowIfCancellationRequested();
            // The sleep comes before each poll, so the first check happens 150 ms in.
            SleepWithCancel(ct, 150);
            var now = GetSortedComPorts();
            foreach (var p in now)
            {
                if (string.Equals(p, bootPort, StringComparison.OrdinalIgnoreCase)) continue;
                if (portsBeforeSetup.Contains(p)) continue;
                log?.Invoke("[MC300] Detected write port: " + p);
                return p;
            }
        }
        log?.Invoke("[MC300] Write port not detected (no new COM appeared).");
        return null;
    }

    /// <summary>
    /// Loops until exactly count bytes are read, checking for cancellation between reads. A read
    /// timeout raises TimeoutException from SerialPort.Read, and a count of 0 returns an empty
    /// array.
    /// </summary>
    private static byte[] ReadExactly(SerialPort sp, int count, CancellationToken ct)
    {
        var buf = new byte[count];
        int off = 0;
        while (off < count)
        {
            ct.ThrowIfCancellationRequested();
            int n = sp.Read(buf, off, count - off);
            // A zero-byte read is also treated as a timeout, so the loop can never spin without
            // making progress.
            if (n <= 0) throw new TimeoutException();
            off += n;
        }
        return buf;
    }

    /// <summary>
    /// Sends the string's ASCII bytes with no terminator added. Null or empty strings send nothing.
    /// </summary>
    private static void WriteAscii(SerialPort sp, string s)
    {
        if (string.IsNullOrEmpty(s)) return;
        byte[] b = Encoding.ASCII.GetBytes(s);
        sp.Write(b, 0, b.Length);
    }

    /// <summary>
    /// Throws away any bytes already received without blocking. Errors are swallowed.
    /// </summary>
    private static void TryDrainExisting(SerialPort sp)
    {
        try
        {
            if (sp.BytesToRead <= 0) return;
            _ = sp.ReadExisting();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Loads the embedded setup S-record once, drops a leading S0 line, strips trailing line breaks
    /// and caches the ASCII bytes. Later calls return the same array.
    /// </summary>
    private static byte[] LoadEmbeddedMc300SetupSrecExceptS0()
    {
        // The fast path skips the lock once the cache is published. Volatile.Read ensures a fully
        // built array is seen.
        if (Volatile.Read(ref _cachedMc300SetupSrecBytes) is { } cached)
            return cached;
        lock (_mc300SetupSrecLock)
        {
            // Checked again under the lock because another thread may have filled the cache while
            // this one waited.
            if (_cachedMc300SetupSrecBytes is not null)
                return _cachedMc300SetupSrecBytes;
            using Stream stream =
                typeof(DriverFirmwareUpdater).Assembly.GetManifestResourceStream(Mc300SetupSrecResourceName) ??
                throw new InvalidOperationException($"Embedded resource not found: {Mc300SetupSrecResourceName}");
            using var sr = new StreamReader(stream, Encoding.ASCII);
            // S0 で始まる行（先頭行）をスキップする。それ以外はファイルの文字列のまま
            string firstLine = sr.ReadLine() ?? "";
            string rest;
            // Only the first line is examined for S0. If it is not one, it is kept and rejoined to
            // the rest with Environment.NewLine.
            if (firstLine.StartsWith("S0", StringComparison.OrdinalIgnoreCase))
            {
                rest = sr.ReadToEnd();
            }
            else
            {
                // The remaining lines keep their original line endings from the resource.
                rest = firstLine + (sr.EndOfStream ? "" : Environment.NewLine + sr.ReadToEnd());
            }

            // legacy送信互換：末尾改行を送らない
            rest = rest.TrimEnd('\r', '\n');
            // Published only after the bytes are complete, so the unlocked fast path never sees
            // partial data.
            _cachedMc300SetupSrecBytes = Encoding.ASCII.GetBytes(rest);
            return _cachedMc300SetupSrecBytes;
        }
    }

    /// <summary>
    /// Both the snapshot and each poll come from this call, so both sides compare names of the same
    /// form, case-insensitively.
    /// </summary>
    private static string[] GetSortedComPorts() => SystemSerialPortDiscovery.GetCleanPortNames();


    /// <summary>
    /// Opens the port at 8N1 and discards any buffered data, which clears stale bytes before the
    /// first command.
    /// </summary>
    private static SerialPort OpenSerial(string portName, int baudRate, int readTimeoutMs, int writeTimeoutMs, bool dtr, bool rts)
        => OpenSerialCore(portName, baudRate, readTimeoutMs, writeTimeoutMs, dtr, rts, discardBuffers: true);

    /// <summary>ISP応答の読み取り前にバッファを捨てない（XMODEMのACK消失防止）。</summary>
    private static SerialPort OpenSerialNoDiscard(string portName, int baudRate, int readTimeoutMs, int writeTimeoutMs, bool dtr, bool rts)
        => OpenSerialCore(portName, baudRate, readTimeoutMs, writeTimeoutMs, dtr, rts, discardBuffers: false);

    /// <summary>
    /// All serial opens for MC200 go through here. Handshaking is off, and DTR and RTS are set as
    /// requested.
    /// </summary>
    private static SerialPort OpenSerialCore(
        string portName,
        int baudRate,
        int readTimeoutMs,
        int writeTimeoutMs,
        bool dtr,
        bool rts,
        bool discardBuffers)
    {
        var sp = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One)
        {
            ReadTimeout = readTimeoutMs,
            WriteTimeout = writeTimeoutMs,
            Handshake = Handshake.None,
            DtrEnable = dtr,
            RtsEnable = rts,
        };
        // Open throws if the port is missing or busy. WaitOpenSerial relies on that to retry.
        sp.Open();
        // Legacyのopen相当（RX/TX共通）
        if (discardBuffers)
        {
            try
            {
                sp.DiscardInBuffer();
                sp.DiscardOutBuffer();
            }
            catch
            {
                // 無視
            }
        }
        return sp;
    }

    /// <summary>
    /// Retries the open every 150 ms, swallowing every error, until it succeeds or the wait is
    /// exceeded, then throws TimeoutException. The first attempt always runs, even with a zero
    /// wait.
    /// </summary>
    private static SerialPort WaitOpenSerial(
        string portName,
        int baudRate,
        int readTimeoutMs,
        int writeTimeoutMs,
        bool dtr,
        bool rts,
        int waitTimeoutMs,
        Action<string>? log,
        CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();
        for (;;)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                return OpenSerial(portName, baudRate, readTimeoutMs, writeTimeoutMs, dtr, rts);
            }
            catch
            {
                // The elapsed time is checked only after a failed attempt, so the last try may
                // start just before the limit.
                if (sw.ElapsedMilliseconds > waitTimeoutMs)
                    throw new TimeoutException(AppText.Err_Fw_ComOpenTimeout);
                SleepWithCancel(ct, 150);
            }
        }
    }

    /// <summary>
    /// Writes one byte and logs it in hex after the write succeeds.
    /// </summary>
    private static void WriteByte(SerialPort sp, byte b, Action<string>? log)
    {
        sp.Write(new[] { b }, 0, 1);
        log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Com_TxHex_Format, b));
    }

    /// <summary>
    /// Cancellation is checked only before the blocking read, so a cancel during the read takes
    /// effect after up to ReadTimeout.
    /// </summary>
    private static byte ReadByte(SerialPort sp, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var v = sp.ReadByte();
        // SerialPort.ReadByte throws TimeoutException on a read timeout. A -1 at end of stream is
        // also treated as a timeout.
        if (v < 0) throw new TimeoutException();
        return (byte)v;
    }

    /// <summary>応答を待たずに ASCII 文字列を送信する。</summary>
    private static void SendAsciiNoWait(SerialPort sp, string s, Action<string>? log)
    {
        // Sends the string as ASCII without reading anything back.
        var bytes = Encoding.ASCII.GetBytes(s);
        sp.Write(bytes, 0, bytes.Length);
        // CR and LF are escaped in the log so each entry stays on one line.
        var tx = s.Replace("\r", "\\r").Replace("\n", "\\n");
        log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Com_TxAscii_Format, tx));
    }

    /// <summary>
    /// ASCII 文字列を送信し、応答を1行読み取って返す。タイムアウト等は例外として扱う。
    /// </summary>
    private static string? SendAsciiReadLine(SerialPort sp, string s, int timeoutMs, Action<string>? log)
    {
        // The caller's read timeout is swapped for this call only.
        var oldReadTimeout = sp.ReadTimeout;
        sp.ReadTimeout = timeoutMs;
        try
        {
            SendAsciiNoWait(sp, s, log);

            // ESP32側が'\r'終端で返すので、ReadLineで受ける（NewLineは'\r'固定推奨）
            var line = sp.ReadLine();
            log?.Invoke(string.Format(CultureInfo.InvariantCulture, AppText.Log_Com_RxAscii_Format, line));
            return line;
        }
        finally
        {
            // Restored in finally, so a ReadLine timeout does not leave the port with the
            // temporary value.
            sp.ReadTimeout = oldReadTimeout;
        }
    }
    /// <summary>
    /// Writes v low byte first. Example: 0x1004 becomes 04 10 00 00.
    /// </summary>
    private static void WriteUInt32LE(byte[] dst, int offset, uint v)
    {
        dst[offset] = (byte)(v & 0xFF);
        dst[offset + 1] = (byte)((v >> 8) & 0xFF);
        dst[offset + 2] = (byte)((v >> 16) & 0xFF);
        dst[offset + 3] = (byte)((v >> 24) & 0xFF);
    }

    /// <summary>
    /// The inverse of WriteUInt32LE. Example: 04 10 00 00 reads back as 0x1004.
    /// </summary>
    private static uint ReadUInt32LE(byte[] src, int offset)
    {
        return (uint)src[offset]
            | ((uint)src[offset + 1] << 8)
            | ((uint)src[offset + 2] << 16)
            | ((uint)src[offset + 3] << 24);
    }
}
