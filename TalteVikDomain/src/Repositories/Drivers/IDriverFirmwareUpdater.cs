using TalteVik.Domain.ValueObjects.Drivers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalteVik.Domain.Repositories.Drivers
{
    /// <summary>
    /// Driver-agnostic firmware transfer contract.
    /// Each driver family (MC200, MC300, ...) supplies its own concrete request types
    /// and implements this interface; the UI depends only on the abstractions.
    /// </summary>
    public interface IDriverFirmwareUpdater
    {
        /// <summary>
        /// MC200: enter Renesas FIFO update mode (serial only).
        /// Verifies type and completion code; on failure, attempts RETURN_TO_WORKING and waits 5s.
        /// </summary>
        Task<Mc200EnterUpdateModeResult> Mc200_EnterUpdateModeAsync(
            Mc200EnterUpdateModeRequest req,
            Action<string>? log = null,
            CancellationToken ct = default);

        /// <summary>
        /// MC200 — user write (bootloader region, 512K area). Serial-only.
        /// </summary>
        Task<FirmwareUpdateResult> Mc200_UserWriteAsync(
            Mc200UserUpdateRequest req,
            IProgress<FirmwareUpdateProgress>? progress = null,
            Action<string>? log = null,
            CancellationToken ct = default);

        /// <summary>
        /// MC200 — single write (data+program, 2M area). Bootloader-based transfer over serial only.
        ///
        /// Flow:
        /// <list type="number">
        /// <item><description><c>430</c> over Normal_300ms; ACK <c>43000</c> → driver is in bootloader mode.</description></item>
        /// <item><description><c>431&lt;FWaddr&gt;</c> Program Area Write (response after Flash write).</description></item>
        /// <item><description><c>412&lt;addr&gt;&lt;len&gt;&lt;payload&gt;&lt;RMW&gt;</c> raw block, 512-byte page-aligned.</description></item>
        /// <item><description><c>432</c> Verify → <c>45&lt;rsp&gt;&lt;RMW&gt;</c>. Compare cksum with computed 16-bit sum.</description></item>
        /// <item><description><c>433</c> Wait-reset (driver bootloader → user factory reset).</description></item>
        /// </list>
        /// </summary>
        Task<FirmwareUpdateResult> Mc200_SingleWriteAsync(
            Mc200SingleUpdateRequest req,
            IProgress<FirmwareUpdateProgress>? progress = null,
            Action<string>? log = null,
            CancellationToken ct = default);

        /// <summary>
        /// MC200 fw300+: client-only serial FW read (427Ver1 / 427Ver2), four attempts.
        /// </summary>
        /// <param name="endpoint">Explicit serial config (port and optional 115200 fallback from connect).</param>
        /// <param name="timeoutMs">Total serial RX scan timeout (<see cref="StaticValues.AppRuntimeConfig.DriverCommand.SlowReplyTimeoutMs"/>).</param>
        Task<int?> Mc200_TryReadFirmware427OnceAsync(
            ValueObjects.Transports.EndpointOpenConfig.Serial endpoint,
            int timeoutMs,
            Action<string>? log = null,
            CancellationToken ct = default);

        /// <summary>
        /// MC300 USB-BOOT: Step 1 of Stage2 — writes status+CRC+SCI settings to mask ROM via Egg port.
        /// Must be called immediately after EBLMEGG completes (mask ROM still owns the port).
        /// After success, pass the same port to <see cref="Mc300_UsbBootWriteAsync"/>.
        /// </summary>
        Task<bool> Mc300_UsbBootTransferSetupAsync(
            Mc300UsbBootSetupTransferRequest req,
            Action<string>? log = null,
            CancellationToken ct = default);

        /// <summary>
        /// MC300 (MC400/MC501) — write image to internal Flash. Bootloader-based transfer over serial.
        /// Bootloader protocol: INIT_FWWRITER(0x03) → driver returns INIT_WRITE_OK /
        /// FW_DATA_SIZE_ERR / FW_ADDR_ERR → DATA packets (addr12+size4+crmw) ACK / NCK retry /
        /// FINISH / FINISH_CRM / ERASE.
        /// </summary>
        Task<FirmwareUpdateResult> Mc300_WriteFlashAsync(
            Mc300WriteFlashRequest req,
            IProgress<FirmwareUpdateProgress>? progress = null,
            Action<string>? log = null,
            CancellationToken ct = default);

        /// <summary>
        /// MC300 (MC400/MC501) USB mask ROM — write 6-byte header, then INIT_FWWRITER, then DATA packets.
        /// Caller must have run <see cref="Mc300_UsbBootTransferSetupAsync"/> beforehand on
        /// the same serial port.
        /// Per-packet ACK / NCK retry follows the serial variant.
        /// </summary>
        Task<FirmwareUpdateResult> Mc300_UsbBootWriteAsync(
            Mc300UsbBootUpdateRequest req,
            IProgress<FirmwareUpdateProgress>? progress = null,
            Action<string>? log = null,
            CancellationToken ct = default);
    }
}
