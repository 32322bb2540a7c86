/*
 * Drives firmware writes to a motor-drive controller through an injected updater and exposes busy,
 * progress, phase and status as change-notified properties for the view. Each Start method checks
 * its files and creates the shared cancellation source that Cancel uses. It then raises the
 * optional start hook and runs the controller-specific sequence. Its finally block gives
 * power-reset, version read-back and end notifications before clearing busy. Missing before/after
 * version numbers are filled first from read-backs over the serial endpoint and last from the
 * values given to the constructor. Result dialogs and remembered per-slot file paths are built
 * from the same result record and a small text file.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.WinUI.Services;

namespace TalteVik.WinUI.ViewModels;

/// <summary>
/// 現状の FirmUpdate 機能を View から分離するための ViewModel。
/// - 進捗、状態、ログを ViewModel で持つ（View は表示のみ）
/// </summary>
public sealed class FirmUpdateViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Slot numbers index both the remembered-path array and the lines of the remembered file, so
    /// every slot must stay below SlotCount.
    /// </summary>
    public const int SlotUserBin = 0; // USER.bin
    public const int SlotIspBin = 1; // ISP_MP_*.bin
    public const int SlotMainBin = 2; // Fw_*.bin
    public const int SlotCount = 3;

    // 前回ロード時に使った最終ファイルパスの永続化（1行 = 1スロット）
    private static string RememberedFilesPath => AppDataPaths.LastFirmUpdateFilesFile;

    /// <summary>
    /// _updater performs every device operation; _endpoint is the serial connection used for MC200
    /// commands and version reads, and it also supplies the shown port name and baud rate.
    /// </summary>
    private readonly IDriverFirmwareUpdater _updater;
    private readonly EndpointOpenConfig.Serial _endpoint;

    /// <summary>
    /// Each Start method creates this, then disposes it and sets it to null in its finally block;
    /// Cancel reaches the running update only through this field, so it is null whenever no update
    /// is running.
    /// </summary>
    private CancellationTokenSource? _cts;

    // ================= Events =================
    public event PropertyChangedEventHandler? PropertyChanged;

    // FW writer / download のログを共通ログへ流すためのイベント
    public event Action<string>? LogAppended;
    private DriverKind _targetKind;
    private bool _isBusy;
    private int _progress;
    private string _phase = "";
    private string _status = "";
    /// <summary>
    /// Optional hooks around an update; the end hook runs only if the start hook was actually
    /// invoked, which each Start method tracks in its local fwUpdateStartCalled.
    /// </summary>
    private readonly Func<Task>? _onFirmwareUpdateStartAsync;
    private readonly Func<Task>? _onFirmwareUpdateEndAsync;

    /// <summary>メインFW更新前のバージョン（結果に FirmwareBefore が返らなかった場合の表記用）</summary>
    private readonly int? _firmwareMainBefore;

    /// <summary>現在のメインFWを返す関数（結果に FirmwareAfter が返らなかった場合の表記用）</summary>
    private readonly Func<int?>? _getFirmwareMainNow;

    /// <summary>
    /// 保存済みファイルパスを読み込む。
    /// 戻り値配列の index はスロット番号（0=USER、1=ISP、2=MAIN）に対応する。
    /// </summary>
    public static string[] LoadRememberedPaths()
    {
        // Slots with no matching line stay null and lines beyond SlotCount are ignored; a read
        // error returns the array as filled so far, which is all null if the read itself fails.
        var result = new string[SlotCount];
        try
        {
            if (!File.Exists(RememberedFilesPath)) return result;

            var lines = File.ReadAllLines(RememberedFilesPath);
            for (var i = 0; i < Math.Min(lines.Length, SlotCount); i++)
            {
                result[i] = (lines[i] ?? "").Trim();
            }
        }
        catch
        {
            // ignore
        }
        return result;
    }

    /// <summary>スロットに保存済みパスを書き込む（他スロットの既存値は保持）。</summary>
    public static void SaveRememberedPath(int slot, string path)
    {
        // Only a non-blank path to an existing file in a valid slot is stored; anything else
        // returns silently without touching the remembered file.
        path = (path ?? "").Trim();
        if (path.Length == 0) return;
        if (slot < 0 || slot >= SlotCount) return;
        if (!File.Exists(path)) return;

        try
        {
            // The whole set is read first so the rewrite keeps the other two slots; an unchanged
            // path skips the write entirely.
            var paths = LoadRememberedPaths();
            if (string.Equals(paths[slot], path, StringComparison.Ordinal)) return; // 変更なし

            paths[slot] = path;
            var dir = Path.GetDirectoryName(RememberedFilesPath);
            if (!string.IsNullOrWhiteSpace(dir))
                Directory.CreateDirectory(dir);
            // All three lines are rewritten together; directory or write errors are swallowed, so
            // a failed save never reaches the caller.
            File.WriteAllLines(RememberedFilesPath, paths);
        }
        catch
        {
            // ignore
        }
    }

    // ================= ctor =================
    public FirmUpdateViewModel(
        IDriverFirmwareUpdater updater,
        EndpointOpenConfig.Serial endpoint,
        DriverKind initialTargetKind,
        Func<Task>? onFirmwareUpdateStartAsync = null,
        Func<Task>? onFirmwareUpdateEndAsync = null,
        int? firmwareMainBefore = null,
        Func<int?>? getFirmwareMainNow = null)
    {
        // Only updater and endpoint are required; the hooks and version fallbacks may be null and
        // are checked before each use.
        _updater = updater ?? throw new System.ArgumentNullException(nameof(updater));
        _endpoint = endpoint ?? throw new System.ArgumentNullException(nameof(endpoint));
        _targetKind = initialTargetKind;
        _onFirmwareUpdateStartAsync = onFirmwareUpdateStartAsync;
        _onFirmwareUpdateEndAsync = onFirmwareUpdateEndAsync;
        _firmwareMainBefore = firmwareMainBefore;
        _getFirmwareMainNow = getFirmwareMainNow;

        // Fixed at construction with two spaces between the parts, e.g. port COM3 at 115200 gives
        // "COM3  115200".
        ConnText = $"{_endpoint.PortName}  {_endpoint.BaudRate}";
        StatusText = "";
        PhaseText = "";
    }

    // ================= Public API (UI -> VM) =================
    public string ConnText { get; }
    public string PortName => _endpoint.PortName;
    public int BaudRate => _endpoint.BaudRate;

    /// <summary>FW更新時の手動起動で使う BootCOM。FirmUpdate接続の PortName を返す。</summary>
    public string Mc300BootPortName => _endpoint.PortName;

    /// <summary>
    /// Changed only through SetTargetKind; the setter also raises IsMc300, because that property is
    /// computed from TargetKind and has no change notification of its own.
    /// </summary>
    public DriverKind TargetKind
    {
        get => _targetKind;
        private set
        {
            if (_targetKind == value)
            {
                return;
            }

            _targetKind = value;
            OnPropertyChanged(nameof(TargetKind));
            OnPropertyChanged(nameof(IsMc300));
        }
    }

    public bool IsMc300 => TargetKind == DriverKind.MC300;

    /// <summary>
    /// These setters raise PropertyChanged only when the value actually changes, so repeated
    /// progress reports of the same percent cause no view updates.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy == value) return;
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public int ProgressPercent
    {
        get => _progress;
        private set
        {
            if (_progress == value) return;
            _progress = value;
            OnPropertyChanged(nameof(ProgressPercent));
        }
    }

    public string PhaseText
    {
        get => _phase;
        private set
        {
            if (_phase == value) return;
            _phase = value;
            OnPropertyChanged(nameof(PhaseText));
        }
    }

    public string StatusText
    {
        get => _status;
        private set
        {
            if (_status == value) return;
            _status = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }

    // ================= Commands =================

    /// <summary>ターゲットドライバ種別の更新もVMに閉じ込める（View から直接 VM プロパティを書かない）。</summary>
    public void SetTargetKind(DriverKind kind) => TargetKind = kind;

    /// <summary>実行中の更新にキャンセルを要求する。</summary>
    public void Cancel()
    {
        // Any exception from cancelling is swallowed; with no update running _cts is null and the
        // call does nothing.
        try { _cts?.Cancel(); } catch { /* ignore */ }
    }

    /// <summary>
    /// USER.bin 更新。
    /// - 進捗は VM から観測して ProgressPercent に反映
    /// - Busy 中の再入は VM 内で弾く
    /// </summary>
    public async Task<FirmwareUpdateResult> StartUserUpdateAsync(
        string firmwareBinPath,
        string? mc300BootPort,
        string? mc300PreferredWritePort,          // ★追加（WriteFlash する port）
        Func<Task> showMc200ResetMessageAsync,
        Func<Task<string?>> requestMc300WritePortAsync,
        Func<Task>? requestPowerResetAfterAsync = null,
        Func<Task>? notifyPowerResetConfirmedAsync = null)
    {
        // A second start while one runs is rejected at once; this result carries no version
        // numbers and leaves _cts and the view state untouched.
        if (IsBusy)
        {
            return new FirmwareUpdateResult(false, AppText.Msg_Busy, TargetKind, null, null);
        }

        // The path is trimmed before the existence check, so a blank path fails here as not found.
        firmwareBinPath = (firmwareBinPath ?? "").Trim();
        if (!File.Exists(firmwareBinPath))
        {
            return new FirmwareUpdateResult(false, AppText.Err_Fw_BinNotFound, TargetKind, null, null);
        }

        // From here on IsBusy stays true until the finally block, which is the only place that
        // resets it.
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        IsBusy = true;
        ProgressPercent = 0;
        PhaseText = "";
        StatusText = AppText.Footer_FirmwareUpdateInProgress;

        var fwUpdateStartCalled = false;
        FirmwareUpdateResult? result = null;
        int? firmwareBefore = null;
        try
        {
            // Percent values are clamped, e.g. 120 becomes 100 and -5 becomes 0; Progress<T> posts
            // this callback to the synchronization context captured when it is created.
            IProgress<FirmwareUpdateProgress> progress = new Progress<FirmwareUpdateProgress>(p =>
            {
                ProgressPercent = Math.Clamp(p.Percent, 0, 100);
            });

            // The start hook gets 10 seconds; if the delay finishes first, a TimeoutException is
            // thrown and reported as a failure, but fwUpdateStartCalled is already true, so the
            // end hook still runs in finally.
            if (_onFirmwareUpdateStartAsync is not null)
            {
                fwUpdateStartCalled = true;
                var startTask = _onFirmwareUpdateStartAsync();
                var completed = await Task.WhenAny(startTask, Task.Delay(10000, ct));
                if (!ReferenceEquals(completed, startTask)) throw new TimeoutException(AppText.Err_Fw_StartTimeout);
                // Awaiting the finished task again rethrows any exception the hook raised.
                await startTask;
            }

            // MC300 sequence: a boot port is required, then the USB boot setup, then a write port,
            // then the flash write; a missing input or failed step ends with a failed result
            // instead of throwing.
            if (TargetKind == DriverKind.MC300)
            {
                mc300BootPort = (mc300BootPort ?? "").Trim();
                if (string.IsNullOrWhiteSpace(mc300BootPort))
                {
                    StatusText = AppText.Footer_FirmwareUpdateFailed;
                    result = new FirmwareUpdateResult(false, AppText.Err_Fw_SelectUsbBootCom, DriverKind.MC300, null, null);
                }
                else
                {
                    // USB動作準備（USBBOOT_SetupTransfer）開始：通信中インジケータを先に出す
                    progress.Report(new FirmwareUpdateProgress(0, ""));

                    // A zero-percent report goes out just before this call so the view shows
                    // activity during setup, which is given no progress reporter of its own.
                    var setupTask = _updater.Mc300_UsbBootTransferSetupAsync(
                        new Mc300UsbBootSetupTransferRequest(mc300BootPort),
                        log: AppendLog,
                        ct: ct);

                    // Setup gets 120 seconds; the timeout throws and is reported through the
                    // generic failure catch with the setup-timeout text.
                    var completed = await Task.WhenAny(setupTask, Task.Delay(120_000, ct));
                    if (!ReferenceEquals(completed, setupTask)) throw new TimeoutException(AppText.Err_Fw_Mc300SetupTimeout);

                    var okSetup = await setupTask;
                    if (!okSetup)
                    {
                        StatusText = AppText.Footer_FirmwareUpdateFailed;
                        result = new FirmwareUpdateResult(false, AppText.Err_Fw_SetupTransferFailed, DriverKind.MC300, null, null);
                    }
                    else
                    {
                        // ★Write COM は mc300PreferredWritePort を優先する。
                        //  - それでも空なら requestMc300WritePortAsync で選ばせる。
                        string? writeport = null;
                        // A non-blank preferred port wins; otherwise the view's prompt is asked,
                        // and a blank or null answer fails with the select-write-port message.
                        mc300PreferredWritePort = (mc300PreferredWritePort ?? "").Trim();
                        if (!string.IsNullOrWhiteSpace(mc300PreferredWritePort))
                            writeport = mc300PreferredWritePort;

                        if (string.IsNullOrWhiteSpace(writeport) && requestMc300WritePortAsync is not null)
                            writeport = await requestMc300WritePortAsync();

                        if (string.IsNullOrWhiteSpace(writeport))
                        {
                            StatusText = AppText.Footer_FirmwareUpdateFailed;
                            result = new FirmwareUpdateResult(false, AppText.Err_Fw_SelectWriteflashCom, DriverKind.MC300, null, null);
                        }
                        else
                        {
                            // Only this step yields an updater result on MC300, so only it can
                            // report success; its version fields are passed on as returned.
                            result = await _updater.Mc300_WriteFlashAsync(
                                new Mc300WriteFlashRequest(
                                    writeport.Trim(),
                                    firmwareBinPath
                                ),
                                progress,
                                log: AppendLog,
                                ct: ct);

                            StatusText = result.Success
                                ? AppText.Footer_FirmwareUpdateCompleted
                                : AppText.Footer_FirmwareUpdateFailed;
                        }
                    }
                }
            }
            else
            {
                // MC200：EnterUpdateMode は失敗しても無視して次へ
                firmwareBefore = await ProbeMc200Firmware427UntilAsync(totalMs: 1500, onceTimeoutMs: 600, ct: ct);
                // The version is read before entering update mode, with tries of 600 ms each for
                // at most 1.5 seconds; a null result is tolerated and kept as the fallback
                // before-version.
                var enterUpdateMode = await _updater.Mc200_EnterUpdateModeAsync(
                    new Mc200EnterUpdateModeRequest(_endpoint, 427),
                    AppendLog,
                    ct);

                if (!enterUpdateMode.Success)
                {
                    // A failed update-mode entry is only logged; the user write still proceeds.
                    AppendLog($"[FW] Mc200_EnterUpdateMode failed but ignored: {enterUpdateMode.Message}");
                }

                // AppText.Footer_PowerResetInProgress: ステータスにリセット中を表示（OK 前）
                if (showMc200ResetMessageAsync != null)
                {
                    // The reset status is shown only while the view's message is awaited, then the
                    // status returns to in progress.
                    StatusText = AppText.Footer_PowerResetInProgress;

                    await showMc200ResetMessageAsync();

                    StatusText = AppText.Footer_FirmwareUpdateInProgress;
                }

                // The user binary is written over the same serial endpoint, and its progress
                // reports drive ProgressPercent.
                var userUpdate = await _updater.Mc200_UserWriteAsync(
                    new Mc200UserUpdateRequest(_endpoint, firmwareBinPath, 10000),
                    progress,
                    log: AppendLog,
                    ct: ct);

                result = userUpdate;
                // The before-version from update-mode entry takes precedence over the probe done
                // just before it.
                result = result with { FirmwareBefore = enterUpdateMode.FirmwareBefore ?? firmwareBefore };

                StatusText = result.Success
                    ? AppText.Footer_FirmwareUpdateCompleted
                        : AppText.Footer_FirmwareUpdateFailed;
            }
        }
        catch (OperationCanceledException)
        {
            // Canceled and unexpected failures keep whatever before-version was read so far; the
            // exception text follows the unexpected-error prefix.
            StatusText = AppText.Footer_FirmwareUpdateCanceled;
            result = new FirmwareUpdateResult(false, AppText.Msg_Canceled, TargetKind, firmwareBefore);
        }
        catch (Exception ex)
        {
            StatusText = AppText.Footer_FirmwareUpdateFailed;
            result = new FirmwareUpdateResult(false, $"{AppText.Err_UnexpectedPrefix}{ex.Message}", TargetKind, firmwareBefore);
        }
        finally
        {
            // The fixed order is power-reset request, version read-back, end hook, then
            // reset-confirmed notice; the steps tied to success are skipped on failure or
            // cancellation.
            try
            {
                // FirmUpdate開始通知を送った場合は、modeの実行結果に関係なく終了通知を必ず送る
                try
                {
                    if (result is { Success: true } && requestPowerResetAfterAsync is not null)
                    {
                        await requestPowerResetAfterAsync();
                    }
                    // Read-back after a successful MC200 write tries for up to 8 seconds with
                    // 800 ms per attempt; values already in the result win over the probed ones.
                    if (result is { Success: true } && TargetKind != DriverKind.MC300)
                    {
                        // メインfwアップデート後、数秒リトライしてヘッダーへ表示する。
                        var firmwareAfterFromUser = await ProbeMc200Firmware427UntilAsync(totalMs: 8000, onceTimeoutMs: 800, ct: ct);
                        result = result with
                        {
                            FirmwareBefore = result.FirmwareBefore ?? firmwareBefore,
                            FirmwareAfter = result.FirmwareAfter ?? firmwareAfterFromUser
                        };
                    }
                }
                finally
                {
                    if (fwUpdateStartCalled && _onFirmwareUpdateEndAsync is not null)
                    {
                        await _onFirmwareUpdateEndAsync();
                    }
                }

                if (result is { Success: true } && notifyPowerResetConfirmedAsync is not null)
                {
                    await notifyPowerResetConfirmedAsync();
                }
            }
            catch
            {
                // 通知失敗でFW更新結果を壊さない
            }

            // Reached even when a notification throws, because that catch swallows it, so busy is
            // always cleared and the source disposed; a later Cancel then finds null.
            IsBusy = false;
            _cts?.Dispose();
            _cts = null;
        }

        // Every branch of the try assigns result, so this default only guards the null case; the
        // fallback then fills missing versions from the constructor values.
        result ??= new FirmwareUpdateResult(false, AppText.Msg_Unknown, TargetKind, null, null);
        return ApplyFirmwareMainFallback(result);
    }

    /// <summary>
    /// 単体書込。
    /// ISP用のパスと、メインfw用のパスを受け取って、MC200 へ書き込む。
    /// </summary>
    public async Task<FirmwareUpdateResult> StartSingleUpdateAsync(
        string? ispBinPath,
        string? mainBinPath,
        bool useM4KnConfig,
        Func<Task> showBootResetMessageAsync,
        Func<Task>? requestPowerResetAfterAsync = null,
        Func<Task>? notifyPowerResetConfirmedAsync = null)
    {
        if (IsBusy)
        {
            // Same guards as the user update, but file errors always name MC200, since this write
            // targets it whatever TargetKind says.
            return new FirmwareUpdateResult(false, AppText.Msg_Busy, TargetKind);
        }

        ispBinPath = (ispBinPath ?? "").Trim();
        mainBinPath = (mainBinPath ?? "").Trim();

        // The ISP file is checked first, so a missing ISP file is reported even when the main file
        // is also missing.
        if (!File.Exists(ispBinPath))
        {
            return new FirmwareUpdateResult(false, AppText.Err_Fw_IspBinNotFound, DriverKind.MC200);
        }

        if (!File.Exists(mainBinPath))
        {
            return new FirmwareUpdateResult(false, AppText.Err_Fw_MainBinNotFound, DriverKind.MC200);
        }

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        IsBusy = true;
        ProgressPercent = 0;
        PhaseText = "";
        StatusText = AppText.Footer_FirmwareUpdateInProgress;

        var fwUpdateStartCalled = false;
        FirmwareUpdateResult? result = null;
        int? firmwareBefore = null;
        try
        {
            var progress = new Progress<FirmwareUpdateProgress>(p =>
                ProgressPercent = Math.Clamp(p.Percent, 0, 100));

            if (_onFirmwareUpdateStartAsync is not null)
            {
                fwUpdateStartCalled = true;
                var startTask = _onFirmwareUpdateStartAsync();
                var completed = await Task.WhenAny(startTask, Task.Delay(10000, ct));
                if (!ReferenceEquals(completed, startTask)) throw new TimeoutException(AppText.Err_Fw_StartTimeout);
                await startTask;
            }

            // mainバイナリ更新前に、念の為バージョンを取得する
            firmwareBefore = await ProbeMc200Firmware427UntilAsync(totalMs: 1500, onceTimeoutMs: 600, ct: ct);

            // ユーザー確認ダイアログ（書き込みの前に出す）
            await showBootResetMessageAsync();

            // The version probe and the reset dialog both run before this write; the dialog
            // delegate is called directly, so it must be supplied. The port gets 10000 ms to
            // reopen, and UseM4KnConfig is passed through unchanged.
            result = await _updater.Mc200_SingleWriteAsync(
                new Mc200SingleUpdateRequest(
                    _endpoint,
                    IspBinPath: ispBinPath,
                    MainBinPath: mainBinPath,
                    UseM4KnConfig: useM4KnConfig,
                    WaitPortOpenTimeoutMs: 10000),
                progress: progress,
                log: AppendLog,
                ct: ct);

            // A before-version returned by the updater takes precedence over the probed one.
            result = result with { FirmwareBefore = result.FirmwareBefore ?? firmwareBefore };
            StatusText = result.Success ? AppText.Footer_FirmwareUpdateCompleted : AppText.Footer_FirmwareUpdateFailed;
        }
        catch (OperationCanceledException)
        {
            StatusText = AppText.Footer_FirmwareUpdateCanceled;
            result = new FirmwareUpdateResult(false, AppText.Msg_Canceled, DriverKind.MC200, firmwareBefore);
        }
        catch (Exception ex)
        {
            StatusText = AppText.Footer_FirmwareUpdateFailed;
            result = new FirmwareUpdateResult(false, $"{AppText.Err_UnexpectedPrefix}{ex.Message}", DriverKind.MC200, firmwareBefore);
        }
        finally
        {
            try
            {
                // FirmUpdate開始通知を送った場合は、mode実行結果に関係なく終了通知を必ず送る
                try
                {
                    if (result is { Success: true } && requestPowerResetAfterAsync is not null)
                    {
                        await requestPowerResetAfterAsync();
                    }
                    // Unlike the user update, the read-back runs on every success because this
                    // path is MC200 only; IsMc300 would still make the probe return null.
                    if (result is { Success: true })
                    {
                        // メインfwアップデート後、数秒リトライしてヘッダーへ表示する。
                        var firmwareAfterFromUser = await ProbeMc200Firmware427UntilAsync(totalMs: 8000, onceTimeoutMs: 800, ct: ct);
                        result = result with
                        {
                            FirmwareBefore = result.FirmwareBefore ?? firmwareBefore,
                            FirmwareAfter = result.FirmwareAfter ?? firmwareAfterFromUser
                        };
                    }
                }
                finally
                {
                    if (fwUpdateStartCalled && _onFirmwareUpdateEndAsync is not null)
                    {
                        await _onFirmwareUpdateEndAsync();
                    }
                }

                if (result is { Success: true } && notifyPowerResetConfirmedAsync is not null)
                {
                    await notifyPowerResetConfirmedAsync();
                }
            }
            catch
            {
                // 通知失敗でFW更新結果を壊さない
            }

            IsBusy = false;
            // PhaseText is cleared here as well as at start, so a stale phase never outlives the
            // run.
            PhaseText = "";
            _cts?.Dispose();
            _cts = null;
        }
        result ??= new FirmwareUpdateResult(false, AppText.Msg_Unknown, TargetKind, null, null);
        return ApplyFirmwareMainFallback(result);
    }

    // ================= Helpers =================

    /// <summary>結果にメインFWのバージョンが無い場合、ctor で受け取った値で補う。</summary>
    private FirmwareUpdateResult ApplyFirmwareMainFallback(FirmwareUpdateResult result)
    {
        // Only missing values are filled, e.g. a null FirmwareBefore with 10523 given to the
        // constructor becomes 10523, while a result holding 10600 keeps it; the after value comes
        // from calling the supplied function, if any, at this moment.
        var firmwareMainBefore = result.FirmwareBefore ?? _firmwareMainBefore;
        var firmwareMainAfter = result.FirmwareAfter ?? _getFirmwareMainNow?.Invoke();
        // A new record is made only when a value changed; otherwise the same instance is returned.
        if (firmwareMainBefore != result.FirmwareBefore || firmwareMainAfter != result.FirmwareAfter)
        {
            result = result with { FirmwareBefore = firmwareMainBefore, FirmwareAfter = firmwareMainAfter };
        }
        return result;
    }

    private void AppendLog(string s)
    {
        // Blank lines are dropped before reaching listeners; the updater receives this method as
        // its log callback, so its output flows through here.
        if (string.IsNullOrWhiteSpace(s)) return;
        LogAppended?.Invoke(s);
    }

    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public ResultDialog BuildResultDialog(FirmwareUpdateResult res)
    {
        // A null result is shown as a failure with an empty message.
        res ??= new FirmwareUpdateResult(false, "", TargetKind, null, null);

        var compare = BuildFw427CompareLine(res);
        var compareWithBreak = string.IsNullOrWhiteSpace(compare) ? "" : compare + "\r\n";

        // MC200 success uses the compare line without a trailing break; MC300 success and failure
        // append CRLF only when it is non-blank, so an empty compare adds no blank line.
        if (res.Success)
        {
            if (!IsMc300)
            {
                return new ResultDialog(
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        AppText.Dialog_FwResult_Success_Mc200_Format,
                        compare),
                    true);
            }

            // MC300 成功は従来通り
            return new ResultDialog(
                string.Format(
                    CultureInfo.CurrentUICulture,
                    AppText.Dialog_FwResult_Success_Mc300_Format,
                    compareWithBreak),
                true);
        }

        // The failure text is the trimmed result message, or empty when it is blank.
        var shortMsg = string.IsNullOrWhiteSpace(res.Message) ? "" : res.Message.Trim();
        return new ResultDialog(
            string.Format(
                CultureInfo.CurrentUICulture,
                AppText.Dialog_FwResult_Failed_Format,
                compareWithBreak,
                shortMsg),
            false);
    }

    private static string BuildFw427CompareLine(FirmwareUpdateResult res)
    {
        // Nothing is shown when both versions are unknown; if only one is known, the other side
        // prints as the unknown text.
        if (!res.FirmwareBefore.HasValue && !res.FirmwareAfter.HasValue) return "";

        var before = FormatFw427(res.FirmwareBefore);
        var after = FormatFw427(res.FirmwareAfter);

        // UIカルチャの言語環境（日本語/英語）に応じて表示
        return string.Format(
            CultureInfo.CurrentUICulture,
            AppText.Msg_FirmwareCompare_Format,
            before,
            after);
    }

    private static string FormatFw427(int? v)
    {
        if (!v.HasValue) return AppText.Msg_FirmwareUnknown;
        var s = v.Value.ToString(CultureInfo.InvariantCulture);
        // Only exactly five digits format, e.g. 20107 gives v2.01.07, while 9999 or 100000 print
        // as unknown.
        if (s.Length != 5) return AppText.Msg_FirmwareUnknown;
        // 5桁のみ対応：「10523」→ v1.05.23
        return $"v{s[0]}.{s.Substring(1, 2)}.{s.Substring(3, 2)}";
    }

    public Task<int?> TryProbeMc200Firmware427OnceAsync(int timeoutMs, CancellationToken ct = default)
    {
        // This public single read returns null for MC300 without touching the port; exceptions
        // from the updater reach the caller here, unlike in the retry loop below.
        if (IsMc300) return Task.FromResult<int?>(null);
        return _updater.Mc200_TryReadFirmware427OnceAsync(_endpoint, timeoutMs, AppendLog, ct);
    }

    private async Task<int?> ProbeMc200Firmware427UntilAsync(int totalMs, int onceTimeoutMs, CancellationToken ct)
    {
        if (IsMc300) return null;

        // The clamps mean a negative total still makes one attempt and each attempt gets at least
        // 1 ms.
        totalMs = Math.Max(0, totalMs);
        onceTimeoutMs = Math.Max(1, onceTimeoutMs);

        var until = DateTime.UtcNow + TimeSpan.FromMilliseconds(totalMs);

        while (true)
        {
            // At least one read always happens; cancellation is rethrown, while any other read
            // error counts as a miss and the loop retries.
            ct.ThrowIfCancellationRequested();

            try
            {
                var v = await _updater.Mc200_TryReadFirmware427OnceAsync(_endpoint, onceTimeoutMs, AppendLog, ct);
                if (v.HasValue) return v;
            }
            catch (OperationCanceledException) { throw; }
            catch
            {
                // ignore: 失敗継続
            }

            // Tries are spaced by up to 200 ms, shortened to the time left; e.g. with totalMs
            // 1500, reads repeat until 1.5 seconds have passed since the start, and then null is
            // returned.
            if (DateTime.UtcNow >= until) break;

            var remainMs = (int)Math.Max(0, (until - DateTime.UtcNow).TotalMilliseconds);
            var delayMs = Math.Min(200, remainMs);
            if (delayMs <= 0) break;

            await Task.Delay(delayMs, ct);
        }

        return null;
    }

    /// <summary>
    /// Message text and success flag that the view shows in its result dialog.
    /// </summary>
    public sealed record ResultDialog(string Message, bool Success);
}
