/*
 * Builds read-only lookups over one fixed list of motor specs and one list of models: specs by
 * model and feedback key, models by number and by manufacturer, feedback kinds per model, and
 * selectable models grouped by manufacturer. Each derived table reads fields declared above it, so
 * this order must be kept.
 */
using System.Runtime.CompilerServices;
using TalteVik.Domain;
using TalteVik.Domain.CoreSystem;
using TalteVik.Domain.ExternalData;
using SystemMath = System.Math;

namespace TalteVik.Domain.StaticValues;

public static partial class MotorSpecCatalog
{
    public const int UnknownMotorModelNo = 65535;

    private static readonly string[] _manufacturerItems;
    private static readonly IReadOnlyList<MotorSpec> _specs;
    private static readonly IReadOnlyList<ModelEntry> _models;
    private static readonly IReadOnlyDictionary<string, FirmwarePatch> _patches = LoadPatches();

    /// <summary>
    /// ToDictionary throws on a repeated key, so no two specs may share a key.
    /// </summary>
    private static readonly IReadOnlyDictionary<MotorSpecKey, MotorSpec> _map = _specs.ToDictionary(spec => spec.Key);
    /// <summary>
    /// Each model number must appear only once, or building this table throws.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, ModelEntry> _modelByNo = _models.ToDictionary(model => model.ModelNo);
    /// <summary>
    /// GroupBy keeps the order in which models first appear, both across groups and within each
    /// group.
    /// </summary>
    private static readonly IReadOnlyDictionary<Manufacturer, IReadOnlyList<ModelEntry>> _modelsByManufacturer =
        _models.GroupBy(GetManufacturer)
            .ToDictionary(group => group.Key, group => (IReadOnlyList<ModelEntry>)group.ToArray());
    /// <summary>
    /// The set drops repeated feedback kinds, so two specs for the same model and feedback count
    /// once.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, HashSet<MotorFeedbackKind>> _feedbacksByModel =
        _specs.GroupBy(spec => spec.Key.ModelNo)
            .ToDictionary(
                group => group.Key,
                group => new HashSet<MotorFeedbackKind>(group.Select(spec => spec.Key.Feedback)));
    private static readonly IReadOnlyList<ModelSelectionEntry> _selectableModels = BuildSelectableModels();
    private static readonly IReadOnlyDictionary<Manufacturer, IReadOnlyList<ModelSelectionEntry>> _selectableModelsByManufacturer =
        _selectableModels.GroupBy(model => model.Manufacturer)
            .ToDictionary(group => group.Key, group => (IReadOnlyList<ModelSelectionEntry>)group.ToArray());
    private static readonly IReadOnlyDictionary<int, NormalResolveRule> _normalResolveRules = BuildNormalResolveRules();
}
