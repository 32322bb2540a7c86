/*
 * Builds read-only lookups over one fixed list of motor specs and one list of models: specs by
 * model and feedback key, models by number and by manufacturer, feedback kinds per model, and
 * selectable models grouped by manufacturer. Each derived table reads fields built before it in the
 * static constructor (MotorSpecCatalog.Init.cs), so that order must be kept.
 */
using System.Runtime.CompilerServices;
using TalteVik.Domain;
using SystemMath = System.Math;

namespace TalteVik.Domain.StaticValues;

public static partial class MotorSpecCatalog
{
    public const int UnknownMotorModelNo = 65535;

    private static readonly string[] _manufacturerItems;
    private static readonly IReadOnlyList<MotorSpec> _specs;
    private static readonly IReadOnlyList<ModelEntry> _models;
    private static readonly IReadOnlyDictionary<string, FirmwarePatch> _patches;

    /// <summary>
    /// BuildSpecMap throws on a repeated key, so no two specs may share a key.
    /// </summary>
    private static readonly IReadOnlyDictionary<MotorSpecKey, MotorSpec> _map;
    /// <summary>
    /// Each model number must appear only once, or building this table throws.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, ModelEntry> _modelByNo;
    /// <summary>
    /// GroupBy keeps the order in which models first appear, both across groups and within each
    /// group.
    /// </summary>
    private static readonly IReadOnlyDictionary<Manufacturer, IReadOnlyList<ModelEntry>> _modelsByManufacturer;
    /// <summary>
    /// The set drops repeated feedback kinds, so two specs for the same model and feedback count
    /// once.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, HashSet<MotorFeedbackKind>> _feedbacksByModel;
    private static readonly IReadOnlyList<ModelSelectionEntry> _selectableModels;
    private static readonly IReadOnlyDictionary<Manufacturer, IReadOnlyList<ModelSelectionEntry>> _selectableModelsByManufacturer;
    private static readonly IReadOnlyDictionary<int, NormalResolveRule> _normalResolveRules;
}
