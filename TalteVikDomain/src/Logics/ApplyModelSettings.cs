/*
 * Runs one apply sequence and reports both a phase-tagged progress stream and a final result.
 * RunAsync holds one streaming-suppression scope for the whole run and opens a separate
 * EnterIoAsync scope around each driver exchange, so the power-reset waits happen outside those
 * scopes. BuildWriteQueue turns the request into an ordered list of writes: canonical numbers map
 * to physical ones through ParameterSkipCatalog, and NormalizeRequestValueToDriverRaw converts
 * display strings to integer raw values. Each failure posts a terminal phase and returns an
 * unsuccessful result, and exceptions are caught the same way, so only the success path returns a
 * connection snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Language;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.DefList;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics;

/// <summary>
/// モデル設定画面の「適用」処理（接続時と同一ドライバ）。
///
/// 制御シーケンス：
///  ストリーミング抑止 → 初期パラメータ読込
///  → ドライバパラメータ初期化（任意）→ 電源 OFF/ON（任意）
///  → モデル要求値をキュー転送（正規 param_no のドライバ生値へ変換）
///  → パラメータ保存 → 電源 OFF/ON → 接続情報の再取得。
/// </summary>
public sealed class ApplyModelSettings
{
    /// <summary>
    /// Source of the routing firmware version, driver firm code, developer-mode flag, current port
    /// and connect snapshot, all read at the point of use.
    /// </summary>
    private readonly IConnectionInfoSource _info;
    private readonly IConnectionCommandService _commands;

    public ApplyModelSettings(IConnectionInfoSource info, IConnectionCommandService commands)
    {
        _info = info ?? throw new ArgumentNullException(nameof(info));
        _commands = commands ?? throw new ArgumentNullException(nameof(commands));
    }

    /// <summary>
    /// Resolved on every access, so calls made after a power reset use whichever port the info
    /// source reports then; it throws when no port is present.
    /// </summary>
    private IDriverPort Port =>
        _info.CurrentDriverPort ?? throw new InvalidOperationException(AppText.Err_Session_NoDriverPort);

    /// <summary>
    /// Reports every outcome through the returned result rather than by throwing, with cancellation
    /// turned into a failed result that carries the Canceled text.
    /// </summary>
    public async Task<ApplyModelSettingsResult> RunAsync(
        ApplyModelSettingsRequest req,
        IProgress<ApplyModelSettingsProgress>? progress,
        CancellationToken ct)
    {
        // Posts nothing when progress is null and sends an empty string for a null status; this
        // method never sets resetIndex, popupSerial or popupKind, so they stay at their defaults.
        static void PostProgress(
            IProgress<ApplyModelSettingsProgress>? progress,
            ApplyModelSettingsPhase phase,
            string status,
            bool busy,
            int? pct = null,
            bool? online = null,
            int resetIndex = 0,
            int popupSerial = 0,
            ApplyModelPopupKind popupKind = ApplyModelPopupKind.None)
            => progress?.Report(
                new ApplyModelSettingsProgress(
                    phase,
                    status ?? "",
                    busy,
                    pct,
                    online,
                    resetIndex,
                    popupSerial,
                    popupKind));

        try
        {
            PostProgress(progress, ApplyModelSettingsPhase.StoppingStreaming, AppText.Footer_StoppingStreaming, true, pct: 0, online: true);

            // Kept until the method exits, including early returns and thrown exceptions, so
            // streaming stays suppressed across both power resets and the reconnect check.
            await using var _streaming = await _commands.SuppressStreamingAsync(ct).ConfigureAwait(false);

            var fw = _info.RoutingFirmwareVersion;
            // The main version has to be positive because every later branch (below 300 or not,
            // 209, 210–219) and the value conversion depend on it.
            if (fw == null || fw.Main <= 0)
            {
                PostProgress(
                    progress,
                    ApplyModelSettingsPhase.Failed,
                    AppText.Footer_FailedPrefix + "FirmwareVersion is not resolved.",
                    false);
                return new ApplyModelSettingsResult(false, "FirmwareVersion is not resolved.", null);
            }

            ConnectDriverSessionSnapshot before;
            await using (await _commands.EnterIoAsync(ct).ConfigureAwait(false))
            {
                // This first read supplies HighInterface and the baseline motor sensor type that
                // the write queue depends on.
                before = await new ParameterReader(Port).ReadInitialParameterAsync(fw, ct).ConfigureAwait(false);
            }

            var scanCtx = new ParameterSkipCatalog.ScanContext(
                fw,
                before.Connection.HighInterface,
                _info.RoutingDriverFirmCode,
                _info.IsDeveloperModeEnabled,
                0);
            // Captured before any initialization, so later sensor-type defaults use the structure
            // the driver reported at the start.
            var baselineMotorSensorType = before.Connection.MotorSensorType;

            if (req.DoInitialization)
            {
                PostProgress(
                    progress,
                    ApplyModelSettingsPhase.InitializingParameters,
                    AppText.Footer_InitializingParameters,
                    true,
                    pct: 10,
                    online: true);

                await using (await _commands.EnterIoAsync(ct).ConfigureAwait(false))
                {
                    // On failure the method returns inside the IO scope; disposing the scope
                    // releases it before the streaming scope is released.
                    var initOk = await ParameterInitializationAsync(ct).ConfigureAwait(false);
                    if (!initOk)
                    {
                        PostProgress(
                            progress,
                            ApplyModelSettingsPhase.InitFailed,
                            AppText.Footer_InitFailed,
                            false);
                        return new ApplyModelSettingsResult(false, AppText.Footer_InitFailed, null);
                    }
                }

                PostProgress(
                    progress,
                    ApplyModelSettingsPhase.InitCompleted,
                    AppText.Footer_InitCompleted,
                    true,
                    pct: 20,
                    online: true);

                // Waits through power reset 1 and hands progress on so the wait can report its own
                // state; the parameter transfer starts only after this wait returns.
                await _commands.WaitPowerResetAsync(1, progress, ct).ConfigureAwait(false);
            }

            PostProgress(
                progress,
                ApplyModelSettingsPhase.TransferringModel,
                AppText.Footer_TransferringModel,
                true,
                pct: 40,
                online: true);

            // Building the queue can throw FormatException for an empty or non-numeric value; the
            // general catch below reports it as a failure before any write is made.
            var writeQueue = BuildWriteQueue(req, scanCtx, baselineMotorSensorType);
            var qIndex = 0;
            // The floor of 1 keeps the percentage division from dividing by zero when the queue is
            // empty.
            var qTotal = Math.Max(1, writeQueue.Count);

            await using (await _commands.EnterIoAsync(ct).ConfigureAwait(false))
            {
                foreach (var item in writeQueue)
                {
                    // Cancellation is checked between writes; a failed write stops the loop, and
                    // writes already sent are not undone here.
                    ct.ThrowIfCancellationRequested();
                    var ok = await Port.WriteParameterAsync(item.PhysicalNo, item.RawValue, ct).ConfigureAwait(false);
                    if (!ok)
                    {
                        PostProgress(
                            progress,
                            ApplyModelSettingsPhase.TransferFailed,
                            AppText.Footer_TransferFailed,
                            false);
                        return new ApplyModelSettingsResult(
                            false,
                            $"{AppText.Footer_TransferFailed}（#{item.PhysicalNo}）",
                            null);
                    }

                    qIndex++;
                    // The transfer maps onto 40–80%, with a long multiplication before the divide;
                    // for example, after 3 of 8 writes the value is 40 + 120/8 = 55, and the last
                    // write gives 80.
                    var pct = 40 + (int)(qIndex * 40L / qTotal);
                    PostProgress(
                        progress,
                        ApplyModelSettingsPhase.TransferringModel,
                        AppText.Footer_TransferringModel,
                        true,
                        pct: pct,
                        online: true);
                }
            }

            PostProgress(
                progress,
                ApplyModelSettingsPhase.TransferCompleted,
                AppText.Footer_TransferCompleted,
                true,
                pct: 80,
                online: true);

            // A null pct marks the save as having no measurable progress.
            PostProgress(progress, ApplyModelSettingsPhase.Saving, AppText.Footer_Saving, true, pct: null, online: true);

            await using (await _commands.EnterIoAsync(ct).ConfigureAwait(false))
            {
                var saveOk = await SaveParametersAsync(fw, ct).ConfigureAwait(false);
                if (!saveOk)
                {
                    PostProgress(
                        progress,
                        ApplyModelSettingsPhase.SaveFailed,
                        AppText.Footer_SaveFailed,
                        false);
                    return new ApplyModelSettingsResult(false, AppText.Footer_SaveFailed, null);
                }
            }

            PostProgress(
                progress,
                ApplyModelSettingsPhase.SaveCompleted,
                AppText.Footer_SaveCompleted,
                true,
                pct: null,
                online: true);

            // Power reset 2 follows the save; the reconnect check below runs only after this wait
            // returns.
            await _commands.WaitPowerResetAsync(2, progress, ct).ConfigureAwait(false);

            // The cached connect result is used when its firmware is resolved; otherwise a single
            // refresh is tried, limited by both the caller's token and 1800 ms.
            var snap = _info.CurrentConnectResult;
            if (snap == null || snap.Firmware.Main <= 0)
            {
                using var snapCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // If the refresh ends by throwing on this time limit, the outcome is reported as
                // Canceled rather than with the power-on timeout message.
                snapCts.CancelAfter(TimeSpan.FromMilliseconds(1800));
                snap = await _commands.RefreshConnectSnapshotAsync(snapCts.Token).ConfigureAwait(false);
            }

            // An unresolved snapshot becomes a TimeoutException, which the general catch reports
            // with the failed prefix.
            if (snap == null || snap.Firmware.Main <= 0)
                throw new TimeoutException(AppText.Footer_PowerOnTimeout);

            // The Completed phase reuses the transfer-completed text.
            PostProgress(
                progress,
                ApplyModelSettingsPhase.Completed,
                AppText.Footer_TransferCompleted,
                false,
                pct: null,
                online: null);

            return new ApplyModelSettingsResult(true, "OK", snap);
        }
        catch (OperationCanceledException)
        {
            PostProgress(progress, ApplyModelSettingsPhase.Failed, AppText.Footer_Canceled, busy: false, pct: null, online: null);
            return new ApplyModelSettingsResult(false, AppText.Footer_Canceled, null);
        }
        catch (Exception ex)
        {
            PostProgress(
                progress,
                ApplyModelSettingsPhase.Failed,
                AppText.Footer_FailedPrefix + ex.Message,
                false,
                pct: null,
                online: null);
            return new ApplyModelSettingsResult(false, ex.Message, null);
        }
    }

    /// <summary>
    /// The driver's parameter initialization always runs inside the servo-safe wrapper.
    /// </summary>
    private Task<bool> ParameterInitializationAsync(CancellationToken ct) =>
        ServoSafeDriverIo.RunWithServoSafeAsync(Port, _commands, Port.InitializeParametersAsync, ct);

    /// <summary>
    /// The servo-safe wrapper is used only when SaveNeedsServoGuard reports that this firmware
    /// needs it; otherwise the save goes straight to the port.
    /// </summary>
    private Task<bool> SaveParametersAsync(FirmwareVersion fw, CancellationToken ct)
    {
        if (!ServoSafeDriverIo.SaveNeedsServoGuard(fw))
            return Port.SaveParametersAsync(ct);
        return ServoSafeDriverIo.RunWithServoSafeAsync(Port, _commands, Port.SaveParametersAsync, ct);
    }

    /// <summary>
    /// PhysicalNo is the key for removing duplicates, and CanonicalNo is carried only for
    /// reference.
    /// </summary>
    private readonly record struct WriteEntry(int CanonicalNo, int PhysicalNo, string RawValue);

    /// <summary>
    /// Main versions 1–299 use the legacy canonical numbering and return early, and every other
    /// version uses the table below. Any request overrides in CanonicalParamValues are added after
    /// the built-in values, so they replace them.
    /// </summary>
    private static List<WriteEntry> BuildWriteQueue(
        ApplyModelSettingsRequest req,
        ParameterSkipCatalog.ScanContext scanCtx,
        MotorSensorTypeSetting baselineMotorSensorType)
    {
        var list = new List<WriteEntry>();
        var main = scanCtx.Firmware.Main;
        var ic = CultureInfo.InvariantCulture;

        if (main > 0 && main < 300)
        {
            Add(77, req.TargetMotorModelNo.ToString(ic));
            Add(37, req.TargetPole.ToString(ic));
            var sensorRaw0 = req.TargetSensorTypeRaw
                ?? MotorSensorTypeSetting.Fw000CompletedRaw(req.TargetEncoderType);
            Add(38, sensorRaw0.ToString(ic));

            // Negative pulse values become 0 and the value is split across two parameters; for
            // example, 123456 writes 12 to canonical 34 and 3456 to canonical 35.
            var pr = Math.Max(0, req.TargetPulseSingleValue);
            Add(34, (pr / 10000).ToString(ic));
            Add(35, (pr % 10000).ToString(ic));
            Add(62, req.TargetRotSpeed.ToString(ic));

            Add(100, req.EleThrmContinue);
            Add(101, req.EleThrm10Sec);
            Add(102, req.EleThrm3Sec);
            Add(103, req.EleThrm100Ms);

            Add(0, req.GainC_Kp);
            Add(1, req.GainC_Ki);
            Add(2, req.GainV_Kp);
            Add(3, req.GainV_Ki);
            Add(5, req.GainP_Kp);

            // Canonical 150 is written only for main versions 210–219.
            if (main >= 210 && main < 220)
                Add(150, req.EleThrmContinueTime.ToString(ic));

            if (req.CanonicalParamValues is { } v0)
            {
                foreach (var kv in v0)
                    Add(kv.Key, kv.Value);
            }

            // These fixed values are added after the request overrides, so they replace any
            // override for the same physical parameter.
            if (main == 209)
                Add(46, "0");
            if (main == 210 || main == 211)
                Add(149, "1");

            return list;
        }

        // An explicit sensor raw value takes precedence; otherwise it is computed from the encoder
        // type and the baseline motor structure.
        var sensorRaw =
            req.TargetSensorTypeRaw
            ?? MotorSensorTypeSetting.Fw300CompletedRaw(req.TargetEncoderType, baselineMotorSensorType.MotorStructure);
        var absRaw = NormalizeAbsBaudrate(req.TargetAbsBaudrate, scanCtx.Firmware);

        // The order of the array is the order of the writes; 108 and 109 both take the rotation
        // speed, and 410/411 and 414/415 each repeat one request value.
        var pairs = new (int canon, string raw)[]
        {
            (1, req.TargetMotorModelNo.ToString(ic)),
            (5, req.TargetPulseSingleValue.ToString(ic)),
            (6, req.TargetPole.ToString(ic)),
            (0, sensorRaw.ToString(ic)),
            (106, req.TargetRotSpeed.ToString(ic)),
            (401, req.EleThrmContinue),
            (402, req.EleThrm10Sec),
            (403, req.EleThrm3Sec),
            (404, req.EleThrm100Ms),
            (405, req.EleThrmContinueTime.ToString(ic)),
            (7, req.MotorRValue),
            (8, req.MotorLdValue),
            (9, req.MotorLqValue),
            (10, req.MotorMomentInertia),
            (11, req.MotorTrqConstant),
            (12, req.MotorRatedCurrent),
            (13, req.MotorMaxCurrent),
            (108, req.TargetRotSpeed.ToString(ic)),
            (109, req.TargetRotSpeed.ToString(ic)),
            (17, req.TargetDriverModelNo.ToString(ic)),
            (100, req.TargetOperationMode100.ToString(ic)),
            (101, req.TargetHighInterface101.ToString(ic)),
            (407, req.TargetDangerSpeed.ToString(ic)),
            (410, req.TargetCurrentLimit),
            (411, req.TargetCurrentLimit),
            (2, "0"),
            (3, absRaw.ToString(ic)),
            (4, "0"),
            (14, "3300"),
            (15, "0"),
            (16, "0"),
            (18, "50"),
            (319, "12"),
            (200, req.GainC_Kp),
            (201, req.GainC_Ki),
            (202, req.GainV_Kp),
            (203, req.GainV_Ki),
            (205, req.GainP_Kp),
            (414, req.TargetSpeedLimit.ToString(ic)),
            (415, req.TargetSpeedLimit.ToString(ic)),
        };

        foreach (var (c, s) in pairs)
            Add(c, s);

        // The higher firm-code threshold adds the full At set, the lower one adds four of those
        // parameters, and below both none are written.
        if (scanCtx.DriverFirmCode >= 3030100)
        {
            Add(618, req.At618.ToString(ic));
            Add(619, req.At619.ToString(ic));
            Add(624, req.At624.ToString(ic));
            Add(625, req.At625.ToString(ic));
            Add(627, req.At627.ToString(ic));
            Add(630, req.At630.ToString(ic));
            Add(654, req.At654.ToString(ic));
            Add(655, req.At655.ToString(ic));
            Add(657, req.At657.ToString(ic));
            Add(659, req.At659.ToString(ic));
            Add(660, req.At660.ToString(ic));
            Add(677, req.At677.ToString(ic));
            Add(678, req.At678.ToString(ic));
        }
        else if (scanCtx.DriverFirmCode >= 3030000)
        {
            Add(618, req.At618.ToString(ic));
            Add(624, req.At624.ToString(ic));
            Add(677, req.At677.ToString(ic));
            Add(678, req.At678.ToString(ic));
        }

        if (req.CanonicalParamValues is { } v)
        {
            foreach (var kv in v)
                Add(kv.Key, kv.Value);
        }

        return list;

        // A canonical number with no physical mapping in this scan context is dropped silently and
        // never parsed. A duplicate physical number replaces the entry where it already sits, so
        // each parameter is written once, in the position it first had, with the value it was
        // given last.
        void Add(int canonical, string display)
        {
            if (!ParameterSkipCatalog.TryToPhysicalParamNoForWrite(canonical, scanCtx, out var physical))
                return;

            var raw = NormalizeRequestValueToDriverRaw(canonical, scanCtx.Firmware, display);
            var entry = new WriteEntry(canonical, physical, raw);
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].PhysicalNo == physical)
                {
                    list[i] = entry;
                    return;
                }
            }

            list.Add(entry);
        }
    }

    /// <summary>ファームウェア版数に応じてアブソ通信速度の設定値を正規化する。</summary>
    private static int NormalizeAbsBaudrate(int baseline, FirmwareVersion fw)
    {
        // && binds tighter than ||; for example, 301.1 with SubChar0 'B' gives 20, while 301.1
        // with 'C' or 301.2 allows 50.
        var supportsHighBaud = fw.Main >= 302
            || fw.Main == 301
            && (fw.Sub >= 2 || fw.Sub == 1 && fw.SubChar0 is '\0' or '@' or >= 'C');
        if (!supportsHighBaud)
            return 20;
        // When high speed is supported, any baseline below 50 gives 20 and anything else gives 50;
        // for example, 100 gives 50.
        return baseline < 50 ? 20 : 50;
    }

    /// <summary>
    /// モデル要求値（表示値の文字列）をドライバ転送用の生値（整数文字列）に変換する。
    /// </summary>
    private static string NormalizeRequestValueToDriverRaw(
        int canonical,
        FirmwareVersion fw,
        string display)
    {
        // A null, empty or whitespace-only value is rejected instead of being written as zero.
        var raw = (display ?? "").Trim();
        if (raw.Length == 0)
            throw new FormatException($"Empty value. param={canonical}");

        double v;
        // An integer parse is tried first, then an invariant-culture float parse, so "1.5" parses
        // but "1,5" is rejected.
        if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var iv))
        {
            v = iv;
        }
        else if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
        {
            throw new FormatException($"Invalid numeric value '{raw}'. param={canonical}");
        }

        switch (fw.Main)
        {
            case > 0 and < 300:
                // In the legacy numbering, canonical 100–103 are scaled by 1000; for example,
                // "1.5" becomes 1500.
                if (canonical is >= 100 and <= 103)
                    v *= 1000.0;
                break;
            default:
                // The canonical number is cast to the Fw300 enum only to pick a scale factor, and
                // unmatched values fall through to the numeric checks in the default branch.
                switch ((ParamContents_Fw300)canonical)
                {
                    case ParamContents_Fw300.MOTOR_R_VALUE:
                        v *= 1000.0;
                        break;
                    case ParamContents_Fw300.MOTOR_LD_VALUE:
                    case ParamContents_Fw300.MOTOR_LQ_VALUE:
                        v *= 1000000.0;
                        break;
                    case ParamContents_Fw300.MOTOR_MOMENT_INERTIA:
                        v *= 1000000000.0;
                        break;
                    case ParamContents_Fw300.MOTOR_TRQ_CONSTANT:
                        v *= 1000.0;
                        break;
                    case ParamContents_Fw300.MOTOR_RATED_CURRENT:
                    case ParamContents_Fw300.MOTOR_MAX_CURRENT:
                        v *= 1000.0;
                        break;
                    default:
                        // Canonical 401–404, 410 and 411 are scaled by 1000; for example, "2.25"
                        // becomes 2250.
                        if (canonical is >= 401 and <= 404 or 410 or 411)
                            v *= 1000.0;
                        break;
                }
                break;
        }

        // Uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4 before conversion to an
        // integer string.
        var i = (int)Math.Round(v, MidpointRounding.ToEven);
        return i.ToString(CultureInfo.InvariantCulture);
    }
}
