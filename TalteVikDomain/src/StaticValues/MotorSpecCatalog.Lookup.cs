/*
 * Turns the static _models and _specs lists into lookup maps, checks them, and answers lookups by
 * model number, maker and feedback kind. _feedbacksByModel is the hub: the selectable-model list
 * and the normal resolve rules are both built from it, and the per-maker selectable map is built
 * from _selectableModels, so each must already be filled when the next builder runs. TryResolve
 * chooses a feedback kind from the rule for a model and the connected SensorType, finds the base
 * spec under that (model, feedback) key, and then returns a copy whose limits and auto-tune values
 * are adjusted for the firmware version. Display-name helpers add an encoder resolution suffix
 * such as "-17B" or "-10KE" to a model's full name.
 */
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TalteVik.Domain.StaticValues;

public static partial class MotorSpecCatalog
{
    // =========================================================================
    // 起動時検証
    // =========================================================================

    private static IReadOnlyDictionary<int, ModelEntry> BuildModelMap()
    {
        var map = new Dictionary<int, ModelEntry>(_models.Count);

        // A repeated model number throws instead of quietly keeping the first entry, so every
        // lookup by number has exactly one answer.
        foreach (var x in _models)
            if (!map.TryAdd(x.ModelNo, x))
                throw new InvalidOperationException($"Duplicate ModelEntry: modelNo={x.ModelNo}");

        return map;
    }

    private static IReadOnlyDictionary<Manufacturer, IReadOnlyList<ModelEntry>> BuildModelsByManufacturer()
    {
        // Makers with no models get no key, and GetModels returns an empty array for them. Sorting
        // by ModelNo after DisplayOrder makes the order fixed when display orders tie.
        return _models
            .GroupBy(x => x.Manufacturer)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<ModelEntry>)g
                    .OrderBy(x => x.DisplayOrder)
                    .ThenBy(x => x.ModelNo)
                    .ToArray());
    }

    private static IReadOnlyDictionary<int, HashSet<MotorFeedbackKind>> BuildFeedbacksByModel()
    {
        // Each model number collects the set of feedback kinds it has specs for, and repeated
        // pairs collapse in the set. Models that have no spec get no key here.
        return _specs
            .GroupBy(x => x.MotorModelNo)
            .ToDictionary(g => g.Key, g => g.Select(x => x.Feedback).ToHashSet());
    }

    private static IReadOnlyList<ModelSelectionEntry> BuildSelectableModels()
    {
        // The extra capacity leaves room for the MDS-13 case, where one model can yield two rows.
        var list = new List<ModelSelectionEntry>(_models.Count + 8);

        foreach (var entry in _models.OrderBy(x => x.DisplayOrder).ThenBy(x => x.ModelNo))
        {
            // A model with no specs is still listed, with no preferred feedback. No normal resolve
            // rule exists for it, so TryResolve returns false for that model.
            if (!_feedbacksByModel.TryGetValue(entry.ModelNo, out var feedbacks) || feedbacks.Count == 0)
            {
                list.Add(new ModelSelectionEntry(
                    ModelNo: entry.ModelNo,
                    Manufacturer: entry.Manufacturer,
                    Series: entry.Series,
                    Size: entry.Size,
                    FullName: entry.FullName,
                    DisplayOrder: entry.DisplayOrder,
                    PreferredFeedback: null));
                continue;
            }

            // A RALREVAN MDS-13 model is split into one row per feedback kind, and each row
            // carries that kind as PreferredFeedback. For example, Size "20" with Optical gives
            // FullName "MDS-13(Opt)20". Both rows share the same ModelNo.
            if (entry.Manufacturer == Manufacturer.RALREVAN &&
                string.Equals(entry.Series, "MDS-13", StringComparison.Ordinal))
            {
                if (feedbacks.Contains(MotorFeedbackKind.Optical))
                {
                    var selOptSeries = "MDS-13(Opt)";
                    var selOptFullName = selOptSeries + entry.Size;
                    list.Add(new ModelSelectionEntry(
                        ModelNo: entry.ModelNo,
                        Manufacturer: entry.Manufacturer,
                        Series: selOptSeries,
                        Size: entry.Size,
                        FullName: selOptFullName,
                        DisplayOrder: entry.DisplayOrder,
                        PreferredFeedback: MotorFeedbackKind.Optical));
                }

                if (feedbacks.Contains(MotorFeedbackKind.Magnetic))
                {
                    var selMagSeries = "MDS-13(Mag)";
                    var selMagFullName = selMagSeries + entry.Size;
                    list.Add(new ModelSelectionEntry(
                        ModelNo: entry.ModelNo,
                        Manufacturer: entry.Manufacturer,
                        Series: selMagSeries,
                        Size: entry.Size,
                        FullName: selMagFullName,
                        DisplayOrder: entry.DisplayOrder,
                        PreferredFeedback: MotorFeedbackKind.Magnetic));
                }

                // If an MDS-13 model has specs but neither Optical nor Magnetic, this continue
                // skips the default row below, so the model is not listed at all.
                continue;
            }

            // Every other model gets one row with its catalog names unchanged.
            list.Add(new ModelSelectionEntry(
                ModelNo: entry.ModelNo,
                Manufacturer: entry.Manufacturer,
                Series: entry.Series,
                Size: entry.Size,
                FullName: entry.FullName,
                DisplayOrder: entry.DisplayOrder,
                PreferredFeedback: null));
        }

        return list;
    }

    private static IReadOnlyDictionary<Manufacturer, IReadOnlyList<ModelSelectionEntry>>
        BuildSelectableModelsByManufacturer()
    {
        // The ordinal Series key orders the two rows of one MDS-13 model, and "MDS-13(Mag)" sorts
        // before "MDS-13(Opt)" because 'M' comes before 'O'. This reverses the order in which they
        // were added.
        return _selectableModels
            .GroupBy(x => x.Manufacturer)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<ModelSelectionEntry>)g
                    .OrderBy(x => x.DisplayOrder)
                    .ThenBy(x => x.ModelNo)
                    .ThenBy(x => x.Series, StringComparer.Ordinal)
                    .ToArray());
    }

    private static void ValidateGeneratedData()
    {
        // Stops at the first bad spec. It needs _modelByNo and _patches to be filled already, and
        // it makes sure the patch lookup in ApplyFirmwareAdjustments can succeed for every spec.
        foreach (var spec in _specs)
        {
            if (!_modelByNo.ContainsKey(spec.MotorModelNo))
                throw new InvalidOperationException(
                    $"ModelEntry missing for MotorSpec: modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

            if (string.IsNullOrWhiteSpace(spec.FirmwarePatchId))
                throw new InvalidOperationException(
                    $"FirmwarePatchId is empty: modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

            if (!_patches.ContainsKey(spec.FirmwarePatchId))
                throw new InvalidOperationException(
                    $"FirmwarePatch missing: patchId={spec.FirmwarePatchId}, modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

            // Zero and negative loop bandwidths and inertia ratios are rejected.
            if (spec.Defaults.CurrentLoopBandwidthHz <= 0)
                throw new InvalidOperationException(
                    $"CurrentLoopBandwidthHz must be > 0: modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

            if (spec.Defaults.VelocityLoopBandwidthHz <= 0)
                throw new InvalidOperationException(
                    $"VelocityLoopBandwidthHz must be > 0: modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

            if (spec.Defaults.PositionLoopBandwidthHz <= 0)
                throw new InvalidOperationException(
                    $"PositionLoopBandwidthHz must be > 0: modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

            if (spec.Defaults.InertiaRatio <= 0)
                throw new InvalidOperationException(
                    $"InertiaRatio must be > 0: modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");
        }
    }

    /// <summary>
    /// Returns the raw catalog spec with no firmware adjustment, unlike TryResolve and
    /// TryResolveLegacyFeedback.
    /// </summary>
    internal static bool TryGet(int motorModelNo, MotorFeedbackKind feedback,
        [NotNullWhen(true)] out MotorSpec? spec)
    {
        return _map.TryGetValue(new MotorSpecKey(motorModelNo, feedback), out spec);
    }

    public static bool TryGetModelEntry(int motorModelNo, [NotNullWhen(true)] out ModelEntry? entry)
    {
        return _modelByNo.TryGetValue(motorModelNo, out entry);
    }

    public static IReadOnlyList<ModelEntry> GetModels(Manufacturer manufacturer)
    {
        // An unknown maker gets an empty array, never null.
        return _modelsByManufacturer.TryGetValue(manufacturer, out var list)
            ? list
            : Array.Empty<ModelEntry>();
    }

    public static IReadOnlyList<ModelSelectionEntry> GetSelectableModels(Manufacturer manufacturer)
    {
        return _selectableModelsByManufacturer.TryGetValue(manufacturer, out var list)
            ? list
            : Array.Empty<ModelSelectionEntry>();
    }

    public static string GetMotorDisplayName(int motorModelNo, string fallback = "-")
    {
        // Returns FullName as stored, even if it is blank. Only GetMotorDisplayNameWithResolution
        // checks for a blank name.
        return _modelByNo.TryGetValue(motorModelNo, out var m) ? m.FullName : fallback;
    }

    public static string GetMotorDisplayNameWithResolution(
        int motorModelNo,
        SensorType sensorType,
        int pulseSingleValue,
        string fallback = "-")
    {
        if (!_modelByNo.TryGetValue(motorModelNo, out var m))
            return fallback;

        var modelName = m.FullName;

        if (string.IsNullOrWhiteSpace(modelName))
            return fallback;

        // NPM は実分解能が時代で変わり、ABS/INC だけでは判別できない。
        // そのため、最初から厳密表示をやめ、ベース名だけを返す。
        if (m.Manufacturer == Manufacturer.NPM)
            return modelName;

        // An absolute sensor shows bits: 131072 pulses gives 17 and the suffix "17B", and any
        // value that is not a power of two gives "0B". Any other sensor shows pulses: 2500 gives
        // "2500E", 10000 gives "10KE", and a negative value is clamped to 0 and gives "0E".
        var resolutionText =
            sensorType == SensorType.Absolute
                ? $"{Math.Clamp(PulseToBits(pulseSingleValue), 0, 30)}B"
                : FormatPulseAbbrev(Math.Max(0, pulseSingleValue)) + "E";

        return JoinHyphen(modelName, resolutionText);
    }

    public static string JoinHyphen(string left, string right)
    {
        // Null is treated as empty and both sides are trimmed. For example, ("A-", "17B") gives
        // "A-17B", and ("A", " ") gives "A", so the result never ends with a dangling hyphen.
        left = (left ?? "").Trim();
        right = (right ?? "").Trim();

        if (left.Length == 0)
            return right;

        if (right.Length == 0)
            return left;

        if (left.EndsWith("-", StringComparison.Ordinal))
            return left + right;

        return left + "-" + right;
    }

    public static string FormatPulseAbbrev(int pulse)
    {
        if (pulse <= 0)
            return "0";

        // Only exact multiples of 1000 are shortened: 1000 gives "1K", while 1500 and 2048 stay as
        // they are. Invariant culture keeps digit formatting the same in every locale.
        if (pulse >= 1000 && (pulse % 1000) == 0)
            return (pulse / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture) + "K";

        return pulse.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public static int PulseToBits(int pulse)
    {
        // Returns log2 for an exact power of two and 0 for anything else. Tracing 8: it halves to
        // 4, 2 and 1 while counting to 3, and returns 3. Tracing 6: 6 halves to 3, the odd bit is
        // seen, and it returns 0. A pulse of 1 returns 0.
        if (pulse <= 0)
            return 0;

        var v = pulse;
        var bits = 0;
        while (v > 1)
        {
            if ((v & 1) != 0)
                return 0;

            v >>= 1;
            bits++;

            if (bits > 30)
                return 30;
        }

        return bits;
    }

    public static bool TryGetMotorStructure(int motorModelNo, out MotorStructureType structure)
    {
        if (_modelByNo.TryGetValue(motorModelNo, out var m))
        {
            structure = m.Structure;
            return true;
        }

        // Rotary is only a filler value here. Callers must check the return value before using
        // structure.
        structure = MotorStructureType.Rotary;
        return false;
    }

    public static bool TryResolve(
        FirmwareVersion fw,
        int motorModelNo,
        SensorType sensorType,
        [NotNullWhen(true)] out MotorSpec? spec)
    {
        spec = null;

        // A null version, a non-positive main version, a negative model number and
        // UnknownMotorModelNo are all rejected before any lookup.
        if (fw is null || fw.Main <= 0) return false;
        if (motorModelNo < 0 || motorModelNo == UnknownMotorModelNo) return false;

        // The feedback kind comes from the model's normal resolve rule. It fails if there is no
        // rule or if the sensor type does not match any spec the model has.
        if (!TryResolveFeedbackKindStrict(motorModelNo, sensorType, out var feedback))
            return false;

        if (!_map.TryGetValue(new MotorSpecKey(motorModelNo, feedback), out var basic))
            return false;

        spec = ApplyFirmwareAdjustments(fw.Main, fw.ToDriverFirmCode(), basic);
        return true;
    }

    private static IReadOnlyDictionary<int, NormalResolveRule> LoadGeneratedNormalResolveRules()
    {
        // Walking the models in key order makes the reported model deterministic when the build
        // throws: the lowest failing model number is always the one named.
        var map = new Dictionary<int, NormalResolveRule>(_feedbacksByModel.Count);

        foreach (var kv in _feedbacksByModel.OrderBy(x => x.Key))
        {
            var modelNo = kv.Key;
            var feedbacks = kv.Value;

            var hasInc = feedbacks.Contains(MotorFeedbackKind.Incremental);
            var hasAbs = feedbacks.Contains(MotorFeedbackKind.Absolute);

            // Incremental or Absolute takes priority over any other kinds in the set. The Unknown
            // FixedFeedback is only a placeholder that BySensorType mode never reads.
            if (hasInc || hasAbs)
            {
                // インクリ/アブソのどちらかを持つモデルは、通常モード入口では
                // 接続確認後の SensorType で厳密に決める。
                map.Add(modelNo, new NormalResolveRule(
                    NormalResolveMode.BySensorType,
                    FixedFeedback: MotorFeedbackKind.Unknown));
                continue;
            }

            // Unknown is checked before the single-kind case, so a set such as {Unknown, Optical}
            // fixes on Unknown.
            if (feedbacks.Contains(MotorFeedbackKind.Unknown))
            {
                map.Add(modelNo, new NormalResolveRule(
                    NormalResolveMode.FixedFeedback,
                    FixedFeedback: MotorFeedbackKind.Unknown));
                continue;
            }

            // A single kind, such as Optical alone, is fixed. A set of two or more kinds with none
            // of Incremental, Absolute or Unknown, such as {Optical, Magnetic}, falls through to
            // the throw.
            if (feedbacks.Count == 1)
            {
                map.Add(modelNo, new NormalResolveRule(
                    NormalResolveMode.FixedFeedback,
                    FixedFeedback: feedbacks.First()));
                continue;
            }

            throw new InvalidOperationException(
                $"Normal resolve rule cannot be determined: modelNo={modelNo}, feedbacks={string.Join(",", feedbacks.OrderBy(x => x))}");
        }

        return map;
    }

    private static bool TryResolveFeedbackKindStrict(
        int motorModelNo,
        SensorType sensorType,
        out MotorFeedbackKind feedback)
    {
        feedback = MotorFeedbackKind.Unknown;

        if (!_normalResolveRules.TryGetValue(motorModelNo, out var rule))
            return false;

        // A fixed rule ignores sensorType completely.
        if (rule.Mode == NormalResolveMode.FixedFeedback)
        {
            feedback = rule.FixedFeedback;
            return true;
        }

        // Neither choice falls back to the other: an absolute sensor on a model that only has
        // Incremental specs returns false. Every SensorType value other than Absolute is treated
        // as incremental.
        if (!_feedbacksByModel.TryGetValue(motorModelNo, out var feedbacks) || feedbacks.Count == 0)
            return false;

        if (sensorType == SensorType.Absolute)
        {
            if (feedbacks.Contains(MotorFeedbackKind.Absolute))
            {
                feedback = MotorFeedbackKind.Absolute;
                return true;
            }

            return false;
        }

        if (feedbacks.Contains(MotorFeedbackKind.Incremental))
        {
            feedback = MotorFeedbackKind.Incremental;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The caller names the feedback kind directly and no rule is used, so kinds such as Optical or
    /// Magnetic can be requested. The same input guards as TryResolve apply.
    /// </summary>
    public static bool TryResolveLegacyFeedback(
        FirmwareVersion fw,
        int motorModelNo,
        MotorFeedbackKind feedback,
        [NotNullWhen(true)] out MotorSpec? spec)
    {
        spec = null;

        if (fw is null || fw.Main <= 0) return false;
        if (motorModelNo < 0 || motorModelNo == UnknownMotorModelNo) return false;

        if (!_map.TryGetValue(new MotorSpecKey(motorModelNo, feedback), out var basic))
            return false;

        spec = ApplyFirmwareAdjustments(fw.Main, fw.ToDriverFirmCode(), basic);
        return true;
    }

    /// <summary>
    /// Builds a new record with `with` and leaves the catalog's base spec object as it is. A
    /// missing patch throws here even though ValidateGeneratedData checks for it at build time.
    /// </summary>
    private static MotorSpec ApplyFirmwareAdjustments(int firmwareMain, int driverFirmCode, MotorSpec spec)
    {
        if (!_patches.TryGetValue(spec.FirmwarePatchId, out var patch))
            throw new InvalidOperationException(
                $"FirmwarePatch missing: patchId={spec.FirmwarePatchId}, modelNo={spec.MotorModelNo}, feedback={spec.Feedback}");

        var limits = spec.Limits;
        var thermal = limits.Thermal;
        var autotune = spec.Defaults.AutoTune;

        // Each adjustment runs only when all three of its patch values are present; otherwise the
        // catalog value stays. The thermal rule compares the main version with a strict less-than:
        // with boundary 5, version 4 takes the before value and version 5 takes the after value.
        if (patch.FirmwareMainBoundary is int fwBoundary &&
            patch.Thermal10SecBefore is double thermalBefore &&
            patch.Thermal10SecAfter is double thermalAfter)
        {
            thermal = thermal with
            {
                Rating10SecAmax = firmwareMain < fwBoundary ? thermalBefore : thermalAfter
            };
        }

        // This rule and the other driver-firmware rules switch to the after value when the code is
        // at or above the boundary. A null AutoTune skips both auto-tune adjustments.
        if (patch.DriverFirmBoundaryAt624 is int at624Boundary &&
            patch.At624Before is int at624Before &&
            patch.At624After is int at624After &&
            autotune is not null)
        {
            autotune = autotune with
            {
                AT_624_PHI_ampVolt = driverFirmCode >= at624Boundary ? at624After : at624Before
            };
        }

        if (patch.DriverFirmBoundaryAbsClock is int absBoundary &&
            patch.AbsClockBeforeMHz is double absClockBefore &&
            patch.AbsClockAfterMHz is double absClockAfter)
        {
            limits = limits with
            {
                AbsCommClockMHz = driverFirmCode >= absBoundary ? absClockAfter : absClockBefore
            };
        }

        if (patch.DriverFirmBoundaryVsearchMin is int vsearchBoundary &&
            patch.VsearchMinBefore is int vsearchBefore &&
            patch.VsearchMinAfter is int vsearchAfter &&
            autotune is not null)
        {
            // The same minimum is written to both the P-gain and I-gain search limits.
            var v = driverFirmCode >= vsearchBoundary ? vsearchAfter : vsearchBefore;

            autotune = autotune with
            {
                AT_677_Vsearch_PgainMin = v,
                AT_678_Vsearch_IgainMin = v
            };
        }

        // Thermal is placed into limits last, so the result carries both the clock change and the
        // thermal change when both apply.
        return spec with
        {
            Limits = limits with { Thermal = thermal },
            Defaults = spec.Defaults with { AutoTune = autotune }
        };
    }

    /// <summary>
    /// Value equality over both fields lets one model hold one spec per feedback kind in _map.
    /// </summary>
    private readonly record struct MotorSpecKey(
        int MotorModelNo,
        MotorFeedbackKind Feedback);
}
