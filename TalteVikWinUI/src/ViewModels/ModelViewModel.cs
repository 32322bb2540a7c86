/*
 * Holds the state behind the driver and motor setup screen. The UI setters store the chosen driver
 * model, interface, motor maker, series and size, encoder, loop bandwidths and gains, and most of
 * them end by calling RecalculateDerived. RecalculateDerived looks the motor up in
 * MotorSpecCatalog for the connected firmware and derives speeds, limits and computed gains. A
 * session snapshot passed to ReloadFromSnapshot supplies the firmware and the starting selection;
 * without firmware, every spec-derived text reads "0". BuildApplyRequest reuses those display
 * texts as the values of the request that RunApplyAsync hands to ApplyModelSettings, and
 * ExportParametersToFileAsync writes the drive's parameters through the shared command service.
 */
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalteVik.WinUI.ViewModels;

public sealed class ModelViewModel
{
    /// <summary>
    /// Last snapshot from ReloadFromSnapshot. Spec resolution needs its firmware, and its driver
    /// kind is the fallback for the driver type label. It stays null until a snapshot arrives.
    /// </summary>
    private ConnectDriverSessionSnapshot? _lastSession;

    private readonly IConnectionInfoSource _info;
    private readonly IConnectionCommandService _commands;
    private readonly IConnectionStreamingWorker _worker;

    /// <summary>
    /// Maker whose models fill the series and size lists; it falls back to RALREVAN (the unset
    /// value) when the model number cannot be resolved.
    /// </summary>
    private MotorSpecCatalog.Manufacturer _motorMakerSelected;

    /// <summary>
    /// Loop bandwidths in Hz and the inertia ratio that feed GainCalculator. They are seeded from
    /// the spec defaults once per model, and afterwards only positive values from
    /// SetGainInputsFromUi replace them.
    /// </summary>
    private int _chz;
    private int _vhz;
    private int _phz;
    private double _inertiaRatio;

    /// <summary>
    /// Gains used when the matching Auto flag is off. They are read from the drive's parameter list
    /// the first time a model resolves, and later come from the UI.
    /// </summary>
    private int _manualCurrentKp;
    private int _manualCurrentKi;
    private int _manualVelocityKp;
    private int _manualVelocityKi;
    private int _manualPositionKp;

    /// <summary>
    /// Model number each seeding step last ran for, so each step runs once per model; -1 forces the
    /// manual gains to be read again.
    /// </summary>
    private int _seedModelNoForManual;
    private int _seedModelNoForGainInputs;
    private int _seedModelNoForPole;
    /// <summary>
    /// Pole seeding is keyed by model and feedback kind together, so a change in either one reloads
    /// the catalog pole count.
    /// </summary>
    private MotorSpecCatalog.MotorFeedbackKind _seedFeedbackForPole;

    /// <summary>
    /// Spec resolved for the current model, firmware and sensor. When it is null, every
    /// spec-dependent text shows "0" and BuildApplyRequest throws.
    /// </summary>
    private MotorSpecCatalog.MotorSpec? _resolvedSpec;
    /// <summary>
    /// Feedback kind carried by the selected catalog entry. When it is set, the spec is resolved
    /// through TryResolveLegacyFeedback instead of by sensor type.
    /// </summary>
    private MotorSpecCatalog.MotorFeedbackKind? _preferredFeedbackFromSelection;

    /// <summary>
    /// Speeds derived in RecalculateDerived; ClearResolvedSpec zeroes them together with the spec.
    /// </summary>
    private int _resolvedMaxRpm;
    private int _resolvedDangerRpm;
    private int _resolvedSpeedLimit;

    /// <summary>
    /// Gains from GainCalculator, shown when the matching Auto flag is on.
    /// </summary>
    private int _calcCurrentKp;
    private int _calcCurrentKi;
    private int _calcVelocityKp;
    private int _calcVelocityKi;
    private int _calcPositionKp;

    /// <summary>
    /// Driver firm code from the last snapshot, or 0 when its main firmware number is not positive.
    /// </summary>
    private int _routingDriverFirmCode;

    public bool AutoCurrentKp { get; private set; }
    public bool AutoCurrentKi { get; private set; }
    public bool AutoVelocityKp { get; private set; }
    public bool AutoVelocityKi { get; private set; }
    public bool AutoPositionKp { get; private set; }
    public bool AnyAutoGainEnabled => AutoCurrentKp || AutoCurrentKi || AutoVelocityKp || AutoVelocityKi || AutoPositionKp;

    public int RoutingDriverFirmCode => _routingDriverFirmCode;

    /// <summary>
    /// The maker list holds every Manufacturer name, so SetMotorManufacturerFromUi can parse the
    /// combo text back. The seeding markers start at -1 so the first resolved model seeds all of
    /// them; the initial snapshot (may be null) then supplies the selection.
    /// </summary>
    public ModelViewModel(IConnectionInfoSource info, IConnectionCommandService commands, IConnectionStreamingWorker worker, ConnectDriverSessionSnapshot initialSession)
    {
        _info = info;
        _commands = commands;
        _worker = worker;

        MotorManufacturerItems = Enum.GetNames(typeof(MotorSpecCatalog.Manufacturer));
        MotorManufacturerSelected = _motorMakerSelected.ToString();
        MotorSeriesItems = Array.Empty<string>();
        MotorSizeItems = Array.Empty<string>();
        MotorSeriesSelected = "";
        MotorSizeSelected = "";
        MotorDisplayNameResolved = "";
        MotorTypeLabelText = "";
        MotorModelNoResolved = UnknownMotorModelNo;
        DriverModelDisplayName = "";
        DriverInterfaceDisplayName = "";
        DriverTypeLabelText = "";

        _seedModelNoForManual = -1;
        _seedModelNoForGainInputs = -1;
        _seedModelNoForPole = -1;

        RebuildMotorSeriesAndSizeItems();
        ReloadFromSnapshot(initialSession);
    }

    /// <summary>
    /// Re-reads the display names from the catalogs using the current numbers and leaves the
    /// selection unchanged. The recalculation keeps the resolved model number instead of matching
    /// series and size again.
    /// </summary>
    public void RefreshLocalizedDisplayStrings()
    {
        DriverModelDisplayName = DriverModelCatalog.GetDriverModelDisplayName(DriverModelNoResolved, "Unknown");

        string driverTypeFallback = _lastSession?.DriverKind.ToSeriesDisplayName() ?? "Unknown";
        DriverTypeLabelText = DriverModelCatalog.GetDriverModelDisplayName(DriverModelNoResolved, driverTypeFallback);

        // The profile name is derived from the current interface and mode values; the out value is
        // discarded.
        DriverInterfaceDisplayName = DriverInterfaceProfileCatalog.ResolveProfileForRead(HighInterface101, OperationMode100, out _).DisplayName;

        RecalculateDerived(resolveModelNoFromSelection: false);
    }
    public string DriverModelDisplayName { get; private set; }

    public int DriverModelNoResolved { get; private set; }
    public string DriverInterfaceDisplayName { get; private set; }

    public int OperationMode100 { get; private set; }
    public int HighInterface101 { get; private set; }

    public string DriverTypeLabelText { get; private set; }

    public IReadOnlyList<string> MotorManufacturerItems { get; }
    public string MotorManufacturerSelected { get; private set; }

    public IReadOnlyList<string> MotorSeriesItems { get; private set; }
    public IReadOnlyList<string> MotorSizeItems { get; private set; }

    public string MotorSeriesSelected { get; private set; }
    public string MotorSizeSelected { get; private set; }

    public string MotorDisplayNameResolved { get; private set; }
    public int MotorModelNoResolved { get; private set; }

    public string MotorTypeLabelText { get; private set; }

    public int ResolutionPulse { get; private set; }
    public int ResolutionBit { get; private set; }

    public bool ResolutionUnitIsBit { get; private set; }
    public string ResolutionUnitButtonText => ResolutionUnitIsBit ? "bit" : "pulse";

    /// <summary>
    /// Both resolution numbers are always kept in step; the unit flag only picks which one is
    /// shown.
    /// </summary>
    public string EncoderResolutionText =>
        ResolutionUnitIsBit
            ? ResolutionBit.ToString(Inv)
            : ResolutionPulse.ToString(Inv);

    public int Pole { get; private set; }
    public string PoleCountText => Pole.ToString(Inv);
    /// <summary>
    /// NpmMicroscience motors show the pole field in mm and speeds in mm/sec; this code converts
    /// none of the values.
    /// </summary>
    public string PoleCountUnitText => IsNpmSelected ? "mm" : "pole";

    public SensorType SensorType { get; private set; }
    public MotorStructureType MotorStructure { get; private set; }

    /// <summary>
    /// The spec texts below go through F or E2, which turn NaN or infinity into "0". The same texts
    /// are later sent in the apply request, so their format sets the precision written: 1.23456 ohm
    /// is sent as "1.2346".
    /// </summary>
    public string PhaseResistanceDisplay =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Electrical.LineToLineResistanceOhm, "0.####");

    /// <summary>
    /// E2 keeps three significant digits, so 0.0012345 H becomes "1.23E-3" both on screen and in
    /// the request.
    /// </summary>
    public string InductanceDDisplay =>
        _resolvedSpec == null
            ? "0"
            : E2(_resolvedSpec.Electrical.LineToLineInductanceDH);

    public string InductanceQDisplay =>
        _resolvedSpec == null
            ? "0"
            : E2(_resolvedSpec.Electrical.LineToLineInductanceQH);

    public string FluxLinkageDisplay =>
        _resolvedSpec == null
            ? "0"
            : E2(_resolvedSpec.Electrical.FluxLinkageWb);

    public string RatedCurrentDisplay =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.RatedCurrentArms, "0.####");

    public string MaxCurrentDisplay =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.MaxCurrentArms, "0.####");

    public string TorqueConstantDisplay =>
        _resolvedSpec == null
            ? "0"
            : E2(_resolvedSpec.Mechanical.TorqueConstantNmPerArms);

    public string RotorInertiaDisplay =>
        _resolvedSpec == null
            ? "0"
            : E2(_resolvedSpec.Mechanical.RotorInertiaKgM2);

    /// <summary>
    /// Derived speeds are shown only while a spec is resolved; otherwise the text is "0" even if
    /// the cached field is zero.
    /// </summary>
    public string MaximumOperatingSpeedText =>
        _resolvedSpec == null
            ? "0"
            : _resolvedMaxRpm.ToString(Inv);

    public string MaximumOperatingSpeedUnitText => IsNpmSelected ? "mm/sec" : "rpm";

    public string CriticalSpeedText =>
        _resolvedSpec == null
            ? "0"
            : _resolvedDangerRpm.ToString(Inv);

    public string CriticalSpeedUnitText => IsNpmSelected ? "mm/sec" : "rpm";

    public string CurrentLimitText =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.CurrentLimitAmax, "0.####");

    public string SpeedLimitText =>
        _resolvedSpec == null
            ? "0"
            : _resolvedSpeedLimit.ToString(Inv);

    /// <summary>
    /// Thermal ratings keep one decimal, so 4.24 A is shown and sent as "4.2".
    /// </summary>
    public string ContinuousRatingCurrentText =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.Thermal.ContinuousAmax, "0.0");

    public string TenSecondRatingCurrentText =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.Thermal.Rating10SecAmax, "0.0");

    public string ThreeSecondRatingCurrentText =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.Thermal.Rating3SecAmax, "0.0");

    public string InstantaneousPeakCurrentText =>
        _resolvedSpec == null
            ? "0"
            : F(_resolvedSpec.Limits.Thermal.InstantAmax, "0.0");

    public string OverloadDetectionTimeText =>
        _resolvedSpec == null
            ? "0"
            : _resolvedSpec.Limits.Thermal.ThermalTimeSec.ToString(Inv);

    public string CurrentLoopBandwidthText => _chz.ToString(Inv);
    public string VelocityLoopBandwidthText => _vhz.ToString(Inv);
    public string PositionLoopBandwidthText => _phz.ToString(Inv);
    public string InertiaRatioText => _inertiaRatio.ToString("0.###", Inv);

    /// <summary>
    /// Each gain text shows the computed value when its Auto flag is on and the manual value
    /// otherwise. With no resolved spec it shows "0".
    /// </summary>
    public string CurrentProportionalGainText => GainText(AutoCurrentKp, _calcCurrentKp, _manualCurrentKp);
    public string CurrentIntegralGainText => GainText(AutoCurrentKi, _calcCurrentKi, _manualCurrentKi);
    public string VelocityProportionalGainText => GainText(AutoVelocityKp, _calcVelocityKp, _manualVelocityKp);
    public string VelocityIntegralGainText => GainText(AutoVelocityKi, _calcVelocityKi, _manualVelocityKi);
    public string PositionProportionalGainText => GainText(AutoPositionKp, _calcPositionKp, _manualPositionKp);

    /// <summary>
    /// A blank or unknown name leaves the driver model unchanged. No recalculation runs, because
    /// the motor spec derivation does not use the driver model.
    /// </summary>
    public void SetDriverModelFromUi(string driverModelDisplayName)
    {
        driverModelDisplayName = (driverModelDisplayName ?? "").Trim();
        if (driverModelDisplayName.Length == 0)
            return;

        if (!DriverModelCatalog.TryGetDriverModelNoByDisplayName(driverModelDisplayName, out var no))
            return;

        DriverModelNoResolved = no;
        DriverModelDisplayName = DriverModelCatalog.GetDriverModelDisplayName(no, driverModelDisplayName);

        string driverTypeFallback = _lastSession?.DriverKind.ToSeriesDisplayName() ?? "Unknown";
        DriverTypeLabelText = DriverModelCatalog.GetDriverModelDisplayName(no, driverTypeFallback);
    }

    public void SetDriverInterfaceFromUi(string profileDisplayName, int if2Index, int if3Index, bool forceUnlock23)
    {
        // Indexes are clamped to 0..(member count - 1) before the enum cast. An out-of-range combo
        // index such as 9 with three members becomes 2.
        int maxIf2 = Enum.GetValues(typeof(CommandSource)).Length - 1;
        int maxIf3 = Enum.GetValues(typeof(ControlMethod)).Length - 1;
        if2Index = Math.Clamp(if2Index, 0, maxIf2);
        if3Index = Math.Clamp(if3Index, 0, maxIf3);

        if (DriverInterfaceProfileCatalog.TryGetProfileByDisplayName(profileDisplayName ?? "", out var p))
        {
            HighInterface101 = p.HighInterface;

            var mode = p.DefaultMode;
            // A locking profile keeps its default mode unless forceUnlock23 is set; in every other
            // case the UI's command source and control method are encoded.
            if (!p.LockCommandAndMethod || forceUnlock23)
            {
                mode = new OperationModeSetting((CommandSource)if2Index, (ControlMethod)if3Index);
            }

            OperationMode100 = OperationModeCodec.Encode(mode);
            DriverInterfaceDisplayName = p.DisplayName;
        }
        else
        {
            // A name that matches no profile keeps HighInterface101 as it was and builds the mode
            // from the two indexes. A blank name is shown as the localized custom profile label.
            var mode = new OperationModeSetting((CommandSource)if2Index, (ControlMethod)if3Index);
            OperationMode100 = OperationModeCodec.Encode(mode);
            string custom = Domain.Language.AppText.DriverIf_Profile_Custom;
            DriverInterfaceDisplayName = string.IsNullOrWhiteSpace(profileDisplayName) ? custom : profileDisplayName;
        }

        // Passes true, so the motor model number is matched again from the current series and
        // size.
        RecalculateDerived(resolveModelNoFromSelection: true);
    }

    public void SetMotorManufacturerFromUi(string makerText)
    {
        // The maker text must match a Manufacturer member, ignoring case; anything else throws
        // instead of being ignored.
        if (!Enum.TryParse<MotorSpecCatalog.Manufacturer>(makerText ?? "", ignoreCase: true, out var m))
            throw new InvalidOperationException($"Unknown manufacturer: '{makerText}'");

        _motorMakerSelected = m;
        MotorManufacturerSelected = _motorMakerSelected.ToString();

        // A new maker drops the series, size and model; the rebuild then refills the series list
        // for that maker.
        MotorModelNoResolved = UnknownMotorModelNo;
        MotorSeriesSelected = "";
        MotorSizeSelected = "";
        MotorSizeItems = Array.Empty<string>();

        RebuildMotorSeriesAndSizeItems();
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void SetMotorSeriesFromUi(string seriesText)
    {
        // Only stores the text. UpdateMotorSpecFromSelection must run afterwards for the choice to
        // resolve a model.
        MotorSeriesSelected = (seriesText ?? "").Trim();
    }

    public void SetMotorSizeFromUi(string sizeText)
    {
        // Like the series setter, this stores the text and does not recalculate.
        MotorSizeSelected = (sizeText ?? "").Trim();
    }

    public void SetEncoderTypeFromUi(SensorType type)
    {
        SensorType = type;
        // Choosing Absolute switches the display unit to bits; any other sensor type switches it
        // to pulses.
        ResolutionUnitIsBit = SensorType == SensorType.Absolute;
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void SetResolutionUnitIsBitFromUi(bool isBit)
    {
        ResolutionUnitIsBit = isBit;
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void SetEncoderResolutionTextFromUi(string text)
    {
        // Text that does not parse is ignored, and both resolution values keep their old numbers.
        if (!int.TryParse((text ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
            return;

        if (ResolutionUnitIsBit)
        {
            // Bits are limited to 0..30 so that 1 << bit stays within int. For example, 17 gives
            // 131072 pulses, and 31 is treated as 30.
            int bit = Math.Clamp(v, 0, 30);
            ResolutionBit = bit;
            ResolutionPulse = BitsToPulse(bit);
        }
        else
        {
            // A negative pulse count becomes 0, and the bit count is then derived by the catalog's
            // conversion.
            int pulse = Math.Max(0, v);
            ResolutionPulse = pulse;
            ResolutionBit = PulseToBits(pulse);
        }

        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void SetGainInputsFromUi(string currentHzText, string velocityHzText, string positionHzText, string inertiaRatioText)
    {
        // Zero, negative or unparsable entries keep the previous value, so typing "0" into a
        // bandwidth box leaves the bandwidth unchanged.
        _chz = ParsePositiveIntOrKeep(currentHzText, _chz);
        _vhz = ParsePositiveIntOrKeep(velocityHzText, _vhz);
        _phz = ParsePositiveIntOrKeep(positionHzText, _phz);
        _inertiaRatio = ParsePositiveDoubleOrKeep(inertiaRatioText, _inertiaRatio);
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void SetGainAutoFlagsFromUi(bool autoCurrentKp, bool autoCurrentKi, bool autoVelocityKp, bool autoVelocityKi, bool autoPositionKp)
    {
        // The flags only choose which gain each text shows; both the computed values and the
        // manual values are kept.
        AutoCurrentKp = autoCurrentKp;
        AutoCurrentKi = autoCurrentKi;
        AutoVelocityKp = autoVelocityKp;
        AutoVelocityKi = autoVelocityKi;
        AutoPositionKp = autoPositionKp;
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void SetManualGainTextsFromUi(string currentKp, string currentKi, string velocityKp, string velocityKi, string positionKp)
    {
        // Gains under automatic control are not overwritten, and text that does not parse keeps
        // the old manual value. Zero and negative numbers are accepted here.
        if (!AutoCurrentKp) _manualCurrentKp = ParseIntOrKeep(currentKp, _manualCurrentKp);
        if (!AutoCurrentKi) _manualCurrentKi = ParseIntOrKeep(currentKi, _manualCurrentKi);
        if (!AutoVelocityKp) _manualVelocityKp = ParseIntOrKeep(velocityKp, _manualVelocityKp);
        if (!AutoVelocityKi) _manualVelocityKi = ParseIntOrKeep(velocityKi, _manualVelocityKi);
        if (!AutoPositionKp) _manualPositionKp = ParseIntOrKeep(positionKp, _manualPositionKp);
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    public void UpdateMotorSpecFromSelection()
    {
        // The lists are rebuilt first, so a series or size that is no longer offered is cleared
        // before the exact lookup. The lookup then fails and marks the model unknown.
        RebuildMotorSeriesAndSizeItems();
        MotorModelNoResolved = TryResolveMotorModelNoExact(out var no) ? no : UnknownMotorModelNo;
        // The structure comes from the catalog for the new model. The recalculation passes false
        // because the model number was resolved just above.
        SyncMotorStructureFromResolvedModelNo();
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    // ---- 適用request生成（初期化は“絶対入れない”契約に従い、doInit=false時は初期化値を使用しない）----
    public ApplyModelSettingsRequest BuildApplyRequest(bool doInitialization)
    {
        // A resolved spec is required, which in turn needs a snapshot with firmware and an exact
        // motor selection. Any missing piece surfaces as an InvalidOperationException.
        if (_resolvedSpec == null)
            throw new InvalidOperationException($"Motor spec is not resolved. modelNo={MotorModelNoResolved}, sensorType={SensorType}");

        var s = _resolvedSpec;

        var at = s.Defaults.AutoTune ?? throw new InvalidOperationException("AutoTune is not resolved.");
        var gains = s.Defaults.InitialGains ?? throw new InvalidOperationException("InitialGains is not resolved.");

        // Clock in MHz scaled by ten and rounded away from zero; for example, 2.5 MHz gives 25.
        int REG_117_DriverClockMHz_Double = (int)Math.Round(s.Limits.AbsCommClockMHz * 10.0, MidpointRounding.AwayFromZero);

        int poleResolved = Pole > 0 ? Pole : SafeParseInt(PoleCountText);
        // With initialization, the spec's initial gains are sent. Without it, the texts on screen
        // are sent, which are computed or manual depending on each Auto flag.
        string cur_kp = doInitialization ? gains.CurrentKp.ToString(Inv) : (CurrentProportionalGainText ?? "0");
        string cur_ki = doInitialization ? gains.CurrentKi.ToString(Inv) : (CurrentIntegralGainText ?? "0");
        string spd_kp = doInitialization ? gains.SpeedKp.ToString(Inv) : (VelocityProportionalGainText ?? "0");
        string spd_ki = doInitialization ? gains.SpeedKi.ToString(Inv) : (VelocityIntegralGainText ?? "0");
        string pos_kp = doInitialization ? gains.PositionKp.ToString(Inv) : (PositionProportionalGainText ?? "0");

        // A main firmware number below 300, including 0, uses the older encoding built from the
        // sensor type alone. From 300 upward the encoding also includes the motor structure. Gain
        // seeding and model lists treat 0 differently.
        int routingFw = _info.RoutingFirmwareMain;
        int sensorTypeWireRaw = routingFw < 300
            ? MotorSensorTypeSetting.Fw000CompletedRaw(SensorType)
            : MotorSensorTypeSetting.Fw300CompletedRaw(SensorType, MotorStructure);

        // Most fields reuse the display texts, so the request carries the same rounding the user
        // sees. Integer fields are parsed back from those texts with SafeParseInt, which turns bad
        // text into 0.
        return new ApplyModelSettingsRequest(
            TargetMotorModelNo: MotorModelNoResolved,
            TargetEncoderType: SensorType,
            TargetPulseSingleValue: ResolutionPulse,
            TargetPole: poleResolved,
            TargetDriverModelNo: DriverModelNoResolved,
            TargetHighInterface101: HighInterface101,
            TargetOperationMode100: OperationMode100,
            TargetAbsBaudrate: REG_117_DriverClockMHz_Double,
            TargetRotSpeed: SafeParseInt(MaximumOperatingSpeedText),
            TargetDangerSpeed: SafeParseInt(CriticalSpeedText),

            TargetCurrentLimit: CurrentLimitText ?? "0",
            TargetSpeedLimit: SafeParseInt(SpeedLimitText),

            MotorRValue: PhaseResistanceDisplay ?? "0",
            MotorLdValue: InductanceDDisplay ?? "0",
            MotorLqValue: InductanceQDisplay ?? "0",
            MotorMomentInertia: RotorInertiaDisplay ?? "0",
            MotorTrqConstant: TorqueConstantDisplay ?? "0",

            MotorRatedCurrent: RatedCurrentDisplay ?? "0",
            MotorMaxCurrent: MaxCurrentDisplay ?? "0",

            EleThrmContinue: ContinuousRatingCurrentText ?? "0",
            EleThrm10Sec: TenSecondRatingCurrentText ?? "0",
            EleThrm3Sec: ThreeSecondRatingCurrentText ?? "0",
            EleThrm100Ms: InstantaneousPeakCurrentText ?? "0",
            EleThrmContinueTime: SafeParseInt(OverloadDetectionTimeText),

            GainC_Kp: cur_kp,
            GainC_Ki: cur_ki,

            GainV_Kp: spd_kp,
            GainV_Ki: spd_ki,

            GainP_Kp: pos_kp,

            At618: at.AT_618_L_voltRate,
            At619: at.AT_619_L_voltInit,
            At624: at.AT_624_PHI_ampVolt,
            At625: at.AT_625_PHI_hzInit,
            At627: at.AT_627_J_hzInit,
            At630: at.AT_630_J_stopSpd,
            At654: at.AT_654_InputCurVal,
            At655: at.AT_655_OverShoot,
            At657: at.AT_657_InputCurTime,
            At659: at.AT_659_StartSearchHz,
            At660: at.AT_660_AddSearchHz,
            At677: at.AT_677_Vsearch_PgainMin,
            At678: at.AT_678_Vsearch_IgainMin,

            DoInitialization: doInitialization,
            CanonicalParamValues: null,
            TargetSensorTypeRaw: sensorTypeWireRaw
        );
    }

    // ---- 適用の本体は Domain へ委譲（ViewModelは壊さない）----
    public async Task<(bool Ok, string? Error)> RunApplyAsync(bool doInit, IProgress<ApplyModelSettingsProgress> progress, CancellationToken ct)
    {
        ApplyModelSettingsRequest request;
        // Only InvalidOperationException from building the request becomes an error result;
        // exceptions raised by the applier propagate to the caller.
        try
        {
            request = BuildApplyRequest(doInit);
        }
        catch (InvalidOperationException ex)
        {
            return (false, ex.Message);
        }

        // A new applier is created for each run and shares this view model's connection info and
        // command service.
        var applier = new ApplyModelSettings(_info, _commands);
        var r = await applier.RunAsync(request, progress, ct);
        return (r.Success, r.Success ? null : r.Message);
    }

    public async Task ExportParametersToFileAsync(
    string filePath,
    IProgress<(int done, int total)> progress,
    CancellationToken ct)
    {
        // The full list is reloaded first so the export reads the drive's current values. Because
        // of ConfigureAwait(false), the caller may resume off the UI thread.
        await _commands.ReloadFullParameterListAsync(ct).ConfigureAwait(false);

        await ParameterTextFileIo
            .ExportCurrentDriverParametersToTextAsync(
                info: _info,
                commands: _commands,
                path: filePath,
                restrictCanonicalNos: null,
                progress: progress,
                ct: ct)
            .ConfigureAwait(false);
    }

    public async Task ResumeStreamingAsync()
    {
        // Runs with CancellationToken.None, so the caller cannot cancel it.
        try { await _worker.EnsureStreamingAsync(CancellationToken.None); } catch { /* UI側で握る */ }
    }

    /// <summary>
    /// Null, blank or non-numeric text gives 0.
    /// </summary>
    private static int SafeParseInt(string? text)
        => int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Inv, out int v) ? v : 0;
    public void ReloadFromSnapshot(ConnectDriverSessionSnapshot snapshot)
    {
        // A null snapshot leaves all state as it is.
        if (snapshot == null)
            return;

        // SeedManualGainsIfNeeded が「手動ゲインを上書きする可能性があるので、モデル切替/再読込では必ずリセットしたい」
        _seedModelNoForManual = -1;

        // No pole override is passed, so the pole comes from the catalog seeding in
        // RecalculateDerived.
        ApplyFromSessionSnapshot(snapshot, poleOverride: null);
    }
    private void ApplyFromSessionSnapshot(ConnectDriverSessionSnapshot session, int? poleOverride)
    {
        _lastSession = session;
        _routingDriverFirmCode = session.Firmware.Main > 0 ? session.Firmware.ToDriverFirmCode() : 0;
        var conn = session.Connection;

        DriverModelNoResolved = conn.DriverModelNo;
        DriverModelDisplayName = DriverModelCatalog.GetDriverModelDisplayName(conn.DriverModelNo, "Unknown");
        DriverTypeLabelText = DriverModelCatalog.GetDriverModelDisplayName(conn.DriverModelNo, session.DriverKind.ToSeriesDisplayName());

        HighInterface101 = conn.HighInterface;
        OperationMode100 = conn.OperationMode;
        DriverInterfaceDisplayName = DriverInterfaceProfileCatalog.ResolveProfileForRead(conn.HighInterface, conn.OperationMode, out _).DisplayName;

        // The motor selection is restored before the sensor values, so the maker, series and size
        // lists match the connected motor.
        ApplyMotorSelectionFromModelNo(conn.MotorModelNo);

        // Sensor type and resolution come from the connection. The bit count is derived from the
        // pulse count, and the unit follows the sensor type, as in SetEncoderTypeFromUi.
        SensorType = conn.MotorSensorType.IsAbsolute ? SensorType.Absolute : SensorType.Incremental;
        MotorStructure = conn.MotorSensorType.MotorStructure;
        ResolutionPulse = conn.PulseSingleValue;
        ResolutionBit = PulseToBits(ResolutionPulse);
        ResolutionUnitIsBit = SensorType == SensorType.Absolute;

        // The override is set before the recalculation, which replaces it with the catalog pole
        // count whenever the model or feedback kind differs from the last seeding.
        if (poleOverride is > 0)
            Pole = poleOverride.Value;

        // Passes false to keep the model number just taken from the connection instead of matching
        // series and size.
        RecalculateDerived(resolveModelNoFromSelection: false);
    }

    private void ApplyMotorSelectionFromModelNo(int motorModelNo)
    {
        // Negative numbers and the unknown marker reset the selection to the Unknown maker with a
        // Rotary structure.
        if (motorModelNo is < 0 or UnknownMotorModelNo)
        {
            MotorModelNoResolved = UnknownMotorModelNo;
            _motorMakerSelected = MotorSpecCatalog.Manufacturer.RALREVAN;
            MotorManufacturerSelected = _motorMakerSelected.ToString();
            MotorSeriesSelected = "";
            MotorSizeSelected = "";
            MotorSizeItems = Array.Empty<string>();
            MotorStructure = MotorStructureType.Rotary;
            RebuildMotorSeriesAndSizeItems();
            MotorDisplayNameResolved = "";
            return;
        }

        // A number that is not in the catalog gets the same reset.
        if (!MotorSpecCatalog.TryGetModelEntry(motorModelNo, out var entry))
        {
            MotorModelNoResolved = UnknownMotorModelNo;
            _motorMakerSelected = MotorSpecCatalog.Manufacturer.RALREVAN;
            MotorManufacturerSelected = _motorMakerSelected.ToString();
            MotorSeriesSelected = "";
            MotorSizeSelected = "";
            MotorSizeItems = Array.Empty<string>();
            MotorStructure = MotorStructureType.Rotary;
            RebuildMotorSeriesAndSizeItems();
            MotorDisplayNameResolved = "";
            return;
        }

        MotorModelNoResolved = motorModelNo;
        // Clearing the preferred feedback makes the spec resolve by sensor type, because this
        // model number came from the drive and not from a list entry.
        _preferredFeedbackFromSelection = null;
        _motorMakerSelected = entry.Manufacturer;
        MotorManufacturerSelected = _motorMakerSelected.ToString();
        MotorSeriesSelected = entry.Series;
        MotorSizeSelected = entry.Size;
        MotorStructure = entry.Structure;
        RebuildMotorSeriesAndSizeItems();
        MotorDisplayNameResolved = entry.FullName;
    }

    private void SyncMotorStructureFromResolvedModelNo()
    {
        // Falls back to Rotary whenever the catalog lookup for the resolved number fails.
        if (MotorSpecCatalog.TryGetMotorStructure(MotorModelNoResolved, out var structure))
        {
            MotorStructure = structure;
            return;
        }

        MotorStructure = MotorStructureType.Rotary;
    }

    private void ClearResolvedSpec()
    {
        // Resets everything derived from a spec at once, so the texts and computed gains cannot
        // keep showing values from a previous motor.
        _resolvedSpec = null;
        _resolvedMaxRpm = 0;
        _resolvedDangerRpm = 0;
        _resolvedSpeedLimit = 0;
        _calcCurrentKp = 0;
        _calcCurrentKi = 0;
        _calcVelocityKp = 0;
        _calcVelocityKi = 0;
        _calcPositionKp = 0;
    }

    private void RecalculateDerived(bool resolveModelNoFromSelection)
    {
        // True only from SetDriverInterfaceFromUi, where series and size are matched again; every
        // other caller keeps the current model number.
        if (resolveModelNoFromSelection)
        {
            MotorModelNoResolved = TryResolveMotorModelNoExact(out var resolvedNo) ? resolvedNo : UnknownMotorModelNo;
            SyncMotorStructureFromResolvedModelNo();
        }

        MotorDisplayNameResolved = MotorSpecCatalog.TryGetModelEntry(MotorModelNoResolved, out var entry)
            ? entry.FullName
            : "";

        // Without a catalog entry there is nothing to resolve, so the label and all derived values
        // are cleared.
        if (string.IsNullOrWhiteSpace(MotorDisplayNameResolved))
        {
            MotorTypeLabelText = "";
            ClearResolvedSpec();
            return;
        }
        MotorTypeLabelText = MotorSpecCatalog.GetMotorDisplayNameWithResolution(
            MotorModelNoResolved,
            SensorType,
            ResolutionPulse,
            MotorDisplayNameResolved);

        // Spec resolution needs the connected firmware. Without a snapshot, or with main firmware
        // 0, the motor label is shown but the derived values stay cleared.
        var fw = _lastSession?.Firmware;
        if (fw == null || fw.Main <= 0)
        {
            ClearResolvedSpec();
            return;
        }

        // A feedback kind from the selected list entry chooses the legacy lookup; otherwise the
        // sensor type decides.
        bool ok = (_preferredFeedbackFromSelection is MotorSpecCatalog.MotorFeedbackKind fk)
            ? MotorSpecCatalog.TryResolveLegacyFeedback(fw, MotorModelNoResolved, fk, out var s1)
            : MotorSpecCatalog.TryResolve(fw, MotorModelNoResolved, SensorType, out s1);
        if (!ok || s1 == null)
        {
            ClearResolvedSpec();
            return;
        }

        _resolvedSpec = s1;
        // Seeding runs before the gain computation, so new bandwidth defaults take effect in the
        // same pass.
        SeedManualGainsIfNeeded(s1);
        SeedGainInputsIfNeeded(s1);

        if (_seedModelNoForPole != s1.MotorModelNo || _seedFeedbackForPole != s1.Feedback)
        {
            _seedModelNoForPole = s1.MotorModelNo;
            _seedFeedbackForPole = s1.Feedback;
            Pole = s1.Mechanical.PoleCount > 0 ? s1.Mechanical.PoleCount : 0;
        }

        _resolvedMaxRpm = s1.Limits.EncoderMaxRpm;

        // The danger speed must exceed the max speed. A missing or too-low value becomes max × 1.1
        // rounded away from zero: 3000 rpm gives 3300, while a catalog value of 3500 would be
        // kept.
        int danger = s1.Limits.DangerSpeedRpm;
        if (danger <= 0 || danger <= _resolvedMaxRpm)
        {
            danger = (int)Math.Round(_resolvedMaxRpm * 1.1, MidpointRounding.AwayFromZero);
        }
        _resolvedDangerRpm = danger;

        // The speed limit defaults to the max speed and is capped at the danger speed. For
        // example, a 3000 max, a 3300 danger speed and a 3500 limit give 3300.
        int speedLimit = s1.Limits.SpeedLimitRpm > 0 ? s1.Limits.SpeedLimitRpm : _resolvedMaxRpm;
        if (_resolvedDangerRpm > 0 && speedLimit > _resolvedDangerRpm)
        {
            speedLimit = _resolvedDangerRpm;
        }
        _resolvedSpeedLimit = speedLimit;

        // Bandwidths are floored at 1 Hz and the inertia ratio at 0 before computing.
        var calc = GainCalculator.Compute(
            s1.Electrical,
            s1.Mechanical,
            currentHz: Math.Max(1, _chz),
            velocityHz: Math.Max(1, _vhz),
            positionHz: Math.Max(1, _phz),
            inertiaRatio: Math.Max(0.0, _inertiaRatio));

        _calcCurrentKp = calc.CurrentKp;
        _calcCurrentKi = calc.CurrentKi;
        _calcVelocityKp = calc.SpeedKp;
        _calcVelocityKi = calc.SpeedKi;
        _calcPositionKp = calc.PositionKp;
    }

    private void SeedManualGainsIfNeeded(MotorSpecCatalog.MotorSpec spec)
    {
        // Reads the gains once per model number. A failed read sets -1 so the next recalculation
        // tries again.
        if (_seedModelNoForManual == spec.MotorModelNo)
            return;

        int fw = _info.RoutingFirmwareMain;
        IReadOnlyList<string>? list = _info.CurrentParameterList;
        if (list == null)
        {
            _seedModelNoForManual = -1;
            return;
        }

        // Firmware 1..299 reads list indexes 0, 1, 2, 3 and 5; any other value, including 0, reads
        // 200, 201, 202, 203 and 205. All five must parse, or none of them is taken.
        if (fw > 0 && fw < 300)
        {
            if (!TryReadManualGain(list, 0, out int cur) ||
                !TryReadManualGain(list, 1, out int ci) ||
                !TryReadManualGain(list, 2, out int vel) ||
                !TryReadManualGain(list, 3, out int velInt) ||
                !TryReadManualGain(list, 5, out int pos))
            {
                _seedModelNoForManual = -1;
                return;
            }

            _manualCurrentKp = cur;
            _manualCurrentKi = ci;
            _manualVelocityKp = vel;
            _manualVelocityKi = velInt;
            _manualPositionKp = pos;
        }
        else
        {
            if (!TryReadManualGain(list, 200, out int cur) ||
                !TryReadManualGain(list, 201, out int ci) ||
                !TryReadManualGain(list, 202, out int vel) ||
                !TryReadManualGain(list, 203, out int velInt) ||
                !TryReadManualGain(list, 205, out int pos))
            {
                _seedModelNoForManual = -1;
                return;
            }

            _manualCurrentKp = cur;
            _manualCurrentKi = ci;
            _manualVelocityKp = vel;
            _manualVelocityKi = velInt;
            _manualPositionKp = pos;
        }

        _seedModelNoForManual = spec.MotorModelNo;
    }

    private static bool TryReadManualGain(IReadOnlyList<string>? list, int canonicalNo, out int value)
    {
        value = 0;
        if (list == null)
            return false;
        // Casting to uint turns a negative index into a large one, so a single comparison rejects
        // both out-of-range cases.
        if ((uint)canonicalNo >= (uint)list.Count)
            return false;

        return int.TryParse((list[canonicalNo] ?? "").Trim(), NumberStyles.Integer, Inv, out value);
    }

    private void SeedGainInputsIfNeeded(MotorSpecCatalog.MotorSpec spec)
    {
        // Bandwidth and inertia defaults load once per model, so user edits survive recalculations
        // until a different model resolves.
        if (_seedModelNoForGainInputs == spec.MotorModelNo)
            return;

        _seedModelNoForGainInputs = spec.MotorModelNo;

        _chz = spec.Defaults.CurrentLoopBandwidthHz;
        _vhz = spec.Defaults.VelocityLoopBandwidthHz;
        _phz = spec.Defaults.PositionLoopBandwidthHz;
        _inertiaRatio = spec.Defaults.InertiaRatio;
    }

    // ------------------ Motor selectors ------------------

    private bool IsNpmSelected => _motorMakerSelected == MotorSpecCatalog.Manufacturer.NPM;

    // FW>=300 はすべて単一フィードバックのため、メーカー単位の全量を使用する
    private IReadOnlyList<MotorSpecCatalog.ModelSelectionEntry> GetCurrentMakerModels(MotorSpecCatalog.Manufacturer maker)
    {
        // Firmware 1..299 uses the selectable list, whose entries may name a preferred feedback.
        // Any other value, including 0 before a connection, uses every model with no preferred
        // feedback.
        int fw = _info.RoutingFirmwareMain;
        if (fw > 0 && fw < 300)
        {
            return MotorSpecCatalog.GetSelectableModels(maker);
        }

        return MotorSpecCatalog.GetModels(maker)
            .Select(x => new MotorSpecCatalog.ModelSelectionEntry(
                x.ModelNo, x.Manufacturer, x.Series, x.Size, x.FullName, x.DisplayOrder, PreferredFeedback: null))
            .ToArray();
    }

    private void RebuildMotorSeriesAndSizeItems()
    {
        var models = GetCurrentMakerModels(_motorMakerSelected);

        // Series keep their first-appearance order from the model list; blanks are dropped and
        // duplicates are removed by ordinal comparison.
        MotorSeriesItems = models
            .Select(x => x.Series)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        // A selection that is missing from the new list is cleared, and the size is cleared with
        // it.
        if (!MotorSeriesItems.Contains(MotorSeriesSelected, StringComparer.Ordinal))
            MotorSeriesSelected = "";

        if (string.IsNullOrWhiteSpace(MotorSeriesSelected))
        {
            MotorSizeSelected = "";
            MotorSizeItems = Array.Empty<string>();
            return;
        }

        // Sizes are limited to the selected series, and a size that is not offered is cleared.
        MotorSizeItems = models
            .Where(x => string.Equals(x.Series, MotorSeriesSelected, StringComparison.Ordinal))
            .Select(x => x.Size)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        if (!MotorSizeItems.Contains(MotorSizeSelected, StringComparer.Ordinal))
            MotorSizeSelected = "";
    }

    private static string F(double value, string format)
    {
        // NaN and infinity are shown as "0" instead of their symbols.
        if (double.IsNaN(value) || double.IsInfinity(value))
            return "0";
        return value.ToString(format, Inv);
    }

    private static string E2(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return "0";
        return value.ToString("0.00E+0", Inv);
    }

    private string GainText(bool autoEnabled, int autoValue, int manualValue)
        => _resolvedSpec == null ? "0" : (autoEnabled ? autoValue : manualValue).ToString(Inv);

    private static int PulseToBits(int pulse)
        => MotorSpecCatalog.PulseToBits(pulse);

    private static int BitsToPulse(int bits)
    {
        bits = Math.Clamp(bits, 0, 30);
        // 0 bits gives 0 pulses instead of 1.
        if (bits == 0) return 0;
        return 1 << bits;
    }

    private static int ParsePositiveIntOrKeep(string? text, int keep)
    {
        if (!int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Inv, out int v))
            return keep;
        // Values of zero or less keep the old value; for example, "-5" or "0" leaves it unchanged.
        return v > 0 ? v : keep;
    }

    private static double ParsePositiveDoubleOrKeep(string? text, double keep)
    {
        if (!double.TryParse((text ?? "").Trim(), NumberStyles.Float, Inv, out double v))
            return keep;
        return v > 0 ? v : keep;
    }

    private static int ParseIntOrKeep(string? text, int keep)
    {
        return int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Inv, out int v) ? v : keep;
    }


    /// <summary>
    /// Also sets the preferred feedback as a side effect, and clears it on every miss, so callers
    /// must treat it as part of the result.
    /// </summary>
    private bool TryResolveMotorModelNoExact(out int modelNo)
    {
        modelNo = UnknownMotorModelNo;
        _preferredFeedbackFromSelection = null;

        string series = (MotorSeriesSelected ?? "").Trim();
        string size = (MotorSizeSelected ?? "").Trim();
        if (series.Length == 0 || size.Length == 0)
            return false;

        var models = GetCurrentMakerModels(_motorMakerSelected);

        // note: 同一(Series,Size)に複数候補がある場合は先頭を採用
        var hit = models.FirstOrDefault(x =>
            string.Equals(x.Series, series, StringComparison.Ordinal) &&
            string.Equals(x.Size, size, StringComparison.Ordinal));

        if (hit == null)
            return false;

        modelNo = hit.ModelNo;
        _preferredFeedbackFromSelection = hit.PreferredFeedback;
        return true;
    }

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private const string Zero = "0";
    /// <summary>
    /// Marker for an unresolved motor model. ApplyMotorSelectionFromModelNo treats the same value
    /// coming from the drive as no motor.
    /// </summary>
    private const int UnknownMotorModelNo = 65535;
}
