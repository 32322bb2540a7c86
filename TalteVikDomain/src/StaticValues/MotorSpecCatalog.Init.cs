/*
 * Builds an in-memory catalog of motor models, firmware patches and derived lookup tables once,
 * inside the static constructor. The generated lists are loaded first and the derived tables are
 * built after them, so BuildSpecMap can read _specs. Resolve rules are then loaded, and a final
 * validation pass runs over everything. Patch ids and spec keys must be unique. Any exception
 * thrown while building makes the type fail to initialize, so the first access to any member
 * throws a TypeInitializationException instead of exposing a half-filled catalog.
 */
using System.Diagnostics.CodeAnalysis;
using TalteVik.Domain.ValueObjects;
using static TalteVik.Domain.StaticValues.MotorSpecCatalog;
namespace TalteVik.Domain.StaticValues;

public static partial class MotorSpecCatalog
{
    /// <summary>
    /// Runs once, before the first use of any static member. The assignment order below is the
    /// dependency order. Moving BuildSpecMap above the _specs load would make it iterate a null
    /// field.
    /// </summary>
    static MotorSpecCatalog()
    {
        // Enum ToString yields the member name, so the items are the exact identifiers RALREVAN
        // and NPM. The order matches the model list, where every RALREVAN entry comes before every
        // NPM entry.
        _manufacturerItems =
        [
            Manufacturer.RALREVAN.ToString(),
            Manufacturer.NPM.ToString(),
        ];

        // Must come before BuildSpecMap, which sizes and fills its dictionary from this list.
        _specs = LoadGeneratedSpecs();

        _models = LoadGeneratedModels();

        // The ordinal comparer makes patch lookups exact and case-sensitive, so "mds1306" will not
        // find "MDS1306". ToDictionary throws ArgumentException on a repeated PatchId, which turns
        // a duplicated patch row into a failed type initialization.
        _patches = LoadGeneratedPatches().ToDictionary(x => x.PatchId, StringComparer.Ordinal);

        // Turns the flat spec list into a map keyed by model number and feedback, and fails here
        // on duplicate pairs.
        _map = BuildSpecMap();

        _modelByNo = BuildModelMap();

        _modelsByManufacturer = BuildModelsByManufacturer();

        _feedbacksByModel = BuildFeedbacksByModel();

        _selectableModels = BuildSelectableModels();

        _selectableModelsByManufacturer = BuildSelectableModelsByManufacturer();

        // Loaded only after all the Build calls have run, so none of those builders can see these
        // rules through this field.
        _normalResolveRules = LoadGeneratedNormalResolveRules();

        // Runs last, when every field is assigned, so it can check the tables against each other.
        // An exception here leaves the whole catalog unusable for the rest of the process.
        ValidateGeneratedData();
    }

    /// <summary>UI 表示順の正式モデル一覧を返します。</summary>
    public static IReadOnlyList<ModelEntry> ModelEntries => _models;

    /// <summary>メーカー comboBox の表示順で項目文字列を返します。</summary>
    public static IReadOnlyList<string> ManufacturerItems => _manufacturerItems;

    /// <summary>
    /// One spec per model and feedback kind, generated from MotorSpecCatalog.xlsx into
    /// MotorSpecCatalog.Generated.cs by tools/MotorSpecCatalogGenerator.
    /// </summary>
    private static partial IReadOnlyList<MotorSpec> LoadGeneratedSpecs();

    /// <summary>
    /// Returns the models in display order, RALREVAN first, then NPM. The first argument does not
    /// follow list order, while the sixth counts 0 to 76 along the list. For example, the fifth
    /// entry (MDH-2006) has first argument 6 and sixth argument 4, because MDH models are slotted
    /// between the MDS models of the same size. RALREVAN entries use first arguments 0 to 35 and
    /// Rotary; NPM entries use 10000 to 10040 and Linear.
    /// </summary>
    private static IReadOnlyList<ModelEntry> LoadGeneratedModels()
    {
        // The fifth argument is usually the third and fourth joined, as "MDS-13" plus "06" gives
        // "MDS-1306". The GHR/SLP rows insert a hyphen instead: "GHR/SLP15" and "2S" give
        // "GHR/SLP15-2S".
        return
        [
            new ModelEntry(0, Manufacturer.RALREVAN, "MDS-13", "06", "MDS-1306", 0, MotorStructureType.Rotary),
            new ModelEntry(1, Manufacturer.RALREVAN, "MDS-13", "12", "MDS-1312", 1, MotorStructureType.Rotary),
            new ModelEntry(2, Manufacturer.RALREVAN, "MDS-13", "18", "MDS-1318", 2, MotorStructureType.Rotary),
            new ModelEntry(3, Manufacturer.RALREVAN, "MDS-20", "06", "MDS-2006", 3, MotorStructureType.Rotary),
            new ModelEntry(6, Manufacturer.RALREVAN, "MDH-20", "06", "MDH-2006", 4, MotorStructureType.Rotary),
            new ModelEntry(4, Manufacturer.RALREVAN, "MDS-20", "12", "MDS-2012", 5, MotorStructureType.Rotary),
            new ModelEntry(7, Manufacturer.RALREVAN, "MDH-20", "12", "MDH-2012", 6, MotorStructureType.Rotary),
            new ModelEntry(5, Manufacturer.RALREVAN, "MDS-20", "18", "MDS-2018", 7, MotorStructureType.Rotary),
            new ModelEntry(8, Manufacturer.RALREVAN, "MDH-20", "18", "MDH-2018", 8, MotorStructureType.Rotary),
            new ModelEntry(9, Manufacturer.RALREVAN, "MDS-30", "06", "MDS-3006", 9, MotorStructureType.Rotary),
            new ModelEntry(12, Manufacturer.RALREVAN, "MDH-30", "06", "MDH-3006", 10, MotorStructureType.Rotary),
            new ModelEntry(10, Manufacturer.RALREVAN, "MDS-30", "12", "MDS-3012", 11, MotorStructureType.Rotary),
            new ModelEntry(13, Manufacturer.RALREVAN, "MDH-30", "12", "MDH-3012", 12, MotorStructureType.Rotary),
            new ModelEntry(11, Manufacturer.RALREVAN, "MDS-30", "18", "MDS-3018", 13, MotorStructureType.Rotary),
            new ModelEntry(14, Manufacturer.RALREVAN, "MDH-30", "18", "MDH-3018", 14, MotorStructureType.Rotary),
            new ModelEntry(15, Manufacturer.RALREVAN, "MDS-40", "06", "MDS-4006", 15, MotorStructureType.Rotary),
            new ModelEntry(18, Manufacturer.RALREVAN, "MDH-40", "06", "MDH-4006", 16, MotorStructureType.Rotary),
            new ModelEntry(21, Manufacturer.RALREVAN, "MDH(12)-40", "06", "MDH(12)-4006", 17, MotorStructureType.Rotary),
            new ModelEntry(16, Manufacturer.RALREVAN, "MDS-40", "12", "MDS-4012", 18, MotorStructureType.Rotary),
            new ModelEntry(19, Manufacturer.RALREVAN, "MDH-40", "12", "MDH-4012", 19, MotorStructureType.Rotary),
            new ModelEntry(22, Manufacturer.RALREVAN, "MDH(12)-40", "12", "MDH(12)-4012", 20, MotorStructureType.Rotary),
            new ModelEntry(17, Manufacturer.RALREVAN, "MDS-40", "18", "MDS-4018", 21, MotorStructureType.Rotary),
            new ModelEntry(20, Manufacturer.RALREVAN, "MDH-40", "18", "MDH-4018", 22, MotorStructureType.Rotary),
            new ModelEntry(23, Manufacturer.RALREVAN, "MDH(12)-40", "18", "MDH(12)-4018", 23, MotorStructureType.Rotary),
            new ModelEntry(24, Manufacturer.RALREVAN, "MDH-60", "06", "MDH-6006", 24, MotorStructureType.Rotary),
            new ModelEntry(25, Manufacturer.RALREVAN, "MDH-60", "12", "MDH-6012", 25, MotorStructureType.Rotary),
            new ModelEntry(26, Manufacturer.RALREVAN, "MDH-60", "18", "MDH-6018", 26, MotorStructureType.Rotary),
            new ModelEntry(27, Manufacturer.RALREVAN, "MDH-70", "06", "MDH-7006", 27, MotorStructureType.Rotary),
            new ModelEntry(28, Manufacturer.RALREVAN, "MDH-70", "12", "MDH-7012", 28, MotorStructureType.Rotary),
            new ModelEntry(29, Manufacturer.RALREVAN, "MDH-70", "18", "MDH-7018", 29, MotorStructureType.Rotary),
            new ModelEntry(30, Manufacturer.RALREVAN, "MDH-100", "06", "MDH-10006", 30, MotorStructureType.Rotary),
            new ModelEntry(31, Manufacturer.RALREVAN, "MDH-100", "12", "MDH-10012", 31, MotorStructureType.Rotary),
            new ModelEntry(32, Manufacturer.RALREVAN, "MDH-100", "18", "MDH-10018", 32, MotorStructureType.Rotary),
            new ModelEntry(33, Manufacturer.RALREVAN, "MDH-100", "36", "MDH-10036", 33, MotorStructureType.Rotary),
            new ModelEntry(34, Manufacturer.RALREVAN, "MRS-70", "44", "MRS-7044", 34, MotorStructureType.Rotary),
            new ModelEntry(35, Manufacturer.RALREVAN, "MRS-70", "56", "MRS-7056", 35, MotorStructureType.Rotary),
            new ModelEntry(10000, Manufacturer.NPM, "S040", "D", "S040D", 36, MotorStructureType.Linear),
            new ModelEntry(10001, Manufacturer.NPM, "S040", "T", "S040T", 37, MotorStructureType.Linear),
            new ModelEntry(10002, Manufacturer.NPM, "S040", "Q", "S040Q", 38, MotorStructureType.Linear),
            new ModelEntry(10003, Manufacturer.NPM, "S040", "X", "S040X", 39, MotorStructureType.Linear),
            new ModelEntry(10004, Manufacturer.NPM, "SX06", "0D", "SX060D", 40, MotorStructureType.Linear),
            new ModelEntry(10005, Manufacturer.NPM, "SX06", "0T", "SX060T", 41, MotorStructureType.Linear),
            new ModelEntry(10006, Manufacturer.NPM, "SX06", "0Q-DC", "SX060Q-DC", 42, MotorStructureType.Linear),
            new ModelEntry(10007, Manufacturer.NPM, "S080", "D-1S", "S080D-1S", 43, MotorStructureType.Linear),
            new ModelEntry(10008, Manufacturer.NPM, "S080", "T-1S", "S080T-1S", 44, MotorStructureType.Linear),
            new ModelEntry(10009, Manufacturer.NPM, "S080", "Q-2S", "S080Q-2S", 45, MotorStructureType.Linear),
            new ModelEntry(10010, Manufacturer.NPM, "S080", "Q-1S", "S080Q-1S", 46, MotorStructureType.Linear),
            new ModelEntry(10011, Manufacturer.NPM, "SX08", "0D", "SX080D", 47, MotorStructureType.Linear),
            new ModelEntry(10012, Manufacturer.NPM, "SX08", "0T-DC", "SX080T-DC", 48, MotorStructureType.Linear),
            new ModelEntry(10013, Manufacturer.NPM, "SX08", "0Q-DC", "SX080Q-DC", 49, MotorStructureType.Linear),
            new ModelEntry(10014, Manufacturer.NPM, "SX10", "0D-DC", "SX100D-DC", 50, MotorStructureType.Linear),
            new ModelEntry(10015, Manufacturer.NPM, "SX10", "0T-DC", "SX100T-DC", 51, MotorStructureType.Linear),
            new ModelEntry(10016, Manufacturer.NPM, "SX10", "0Q-DC", "SX100Q-DC", 52, MotorStructureType.Linear),
            new ModelEntry(10017, Manufacturer.NPM, "S120", "D-1S", "S120D-1S", 53, MotorStructureType.Linear),
            new ModelEntry(10018, Manufacturer.NPM, "S120", "T-1S", "S120T-1S", 54, MotorStructureType.Linear),
            new ModelEntry(10019, Manufacturer.NPM, "S120", "Q-2S", "S120Q-2S", 55, MotorStructureType.Linear),
            new ModelEntry(10020, Manufacturer.NPM, "S120", "Q-1S", "S120Q-1S", 56, MotorStructureType.Linear),
            new ModelEntry(10021, Manufacturer.NPM, "S160", "D-1S", "S160D-1S", 57, MotorStructureType.Linear),
            new ModelEntry(10022, Manufacturer.NPM, "S160", "T-1S", "S160T-1S", 58, MotorStructureType.Linear),
            new ModelEntry(10023, Manufacturer.NPM, "S160", "Q-2S", "S160Q-2S", 59, MotorStructureType.Linear),
            new ModelEntry(10024, Manufacturer.NPM, "S160", "Q-1S", "S160Q-1S", 60, MotorStructureType.Linear),
            new ModelEntry(10025, Manufacturer.NPM, "GHR/SLP15", "2S", "GHR/SLP15-2S", 61, MotorStructureType.Linear),
            new ModelEntry(10026, Manufacturer.NPM, "GHR/SLP15", "1S", "GHR/SLP15-1S", 62, MotorStructureType.Linear),
            new ModelEntry(10027, Manufacturer.NPM, "S200", "D-1S", "S200D-1S", 63, MotorStructureType.Linear),
            new ModelEntry(10028, Manufacturer.NPM, "S200", "T-1S", "S200T-1S", 64, MotorStructureType.Linear),
            new ModelEntry(10029, Manufacturer.NPM, "S200", "Q-2S", "S200Q-2S", 65, MotorStructureType.Linear),
            new ModelEntry(10030, Manufacturer.NPM, "S200", "Q-1S", "S200Q-1S", 66, MotorStructureType.Linear),
            new ModelEntry(10031, Manufacturer.NPM, "S250", "D-1S", "S250D-1S", 67, MotorStructureType.Linear),
            new ModelEntry(10032, Manufacturer.NPM, "GHR/SLP25", "2S", "GHR/SLP25-2S", 68, MotorStructureType.Linear),
            new ModelEntry(10033, Manufacturer.NPM, "L250", "D-1S", "L250D-1S", 69, MotorStructureType.Linear),
            new ModelEntry(10034, Manufacturer.NPM, "L250", "Q-2S", "L250Q-2S", 70, MotorStructureType.Linear),
            new ModelEntry(10035, Manufacturer.NPM, "S320", "D-1S", "S320D-1S", 71, MotorStructureType.Linear),
            new ModelEntry(10036, Manufacturer.NPM, "S320", "T-1S", "S320T-1S", 72, MotorStructureType.Linear),
            new ModelEntry(10037, Manufacturer.NPM, "S320", "Q-2S", "S320Q-2S", 73, MotorStructureType.Linear),
            new ModelEntry(10038, Manufacturer.NPM, "L320", "D-1S", "L320D-1S", 74, MotorStructureType.Linear),
            new ModelEntry(10039, Manufacturer.NPM, "L320", "Q-2S", "L320Q-2S", 75, MotorStructureType.Linear),
            new ModelEntry(10040, Manufacturer.NPM, "S350", "D-1S", "S350D-1S", 76, MotorStructureType.Linear),
        ];
    }

    /// <summary>
    /// Returns one row per patch id. A single row can cover several models through a combined id,
    /// such as "MDS2006_MDH2006", which serves both the MDS-2006 and MDH-2006 rows. The static
    /// constructor keys these rows by PatchId, so the ids must be unique and are matched exactly.
    /// </summary>
    private static IReadOnlyList<FirmwarePatch> LoadGeneratedPatches()
    {
        // The last six arguments form two optional groups. Only the three MDS-13 rows fill the
        // first group (3030169, 3.0, 5.0), and only the MDS/MDH 20 and 30 rows fill the second
        // (3030100, 5, 10). NPM_ALL leaves its second through fourth arguments null as well.
        return
        [
            new FirmwarePatch("NPM_ALL", null, null, null, 3030100, 5, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDS1306", 210, 1.3, 1.9, 3030100, 3, 2000, 3030169, 3.0, 5.0, null, null, null),
            new FirmwarePatch("MDS1312", 210, 1.2, 1.8, 3030100, 3, 2000, 3030169, 3.0, 5.0, null, null, null),
            new FirmwarePatch("MDS1318", 210, 1.2, 1.8, 3030100, 3, 2000, 3030169, 3.0, 5.0, null, null, null),
            new FirmwarePatch("MDS2006_MDH2006", 210, 1.3, 1.9, 3030100, 3, 2000, null, null, null, 3030100, 5, 10),
            new FirmwarePatch("MDS2012_MDH2012", 210, 1.5, 2.6, 3030100, 3, 2000, null, null, null, 3030100, 5, 10),
            new FirmwarePatch("MDS2018_MDH2018", 210, 1.7, 3.2, 3030100, 3, 2000, null, null, null, 3030100, 5, 10),
            new FirmwarePatch("MDS3006_MDH3006", 210, 2.1, 3.3, 3030100, 5, 2000, null, null, null, 3030100, 5, 10),
            new FirmwarePatch("MDS3012_MDH3012", 210, 2.1, 3.6, 3030100, 5, 2000, null, null, null, 3030100, 5, 10),
            new FirmwarePatch("MDS3018_MDH3018", 210, 2.0, 3.7, 3030100, 5, 2000, null, null, null, 3030100, 5, 10),
            new FirmwarePatch("MDS4006_MDH4006_MDH4006ID12", 210, 1.9, 3.6, 3030100, 5, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDS4012_MDH4012_MDH4012ID12", 210, 2.0, 4.1, 3030100, 5, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDS4018_MDH4018_MDH4018ID12", 210, 2.7, 5.4, 3030100, 5, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH6006", 210, 3.5, 6.6, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH6012", 210, 3.4, 7.1, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH6018", 210, 3.7, 8.3, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH7006", 210, 3.3, 6.8, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH7012", 210, 3.5, 7.8, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH7018", 210, 4.1, 9.3, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH10006", 210, 2.0, 2.0, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH10012", 210, 2.0, 2.0, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH10018", 210, 3.4, 8.2, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MDH10036", 210, 2.8, 6.8, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MRS7044", 210, 2.0, 2.0, 3030100, 20, 2000, null, null, null, null, null, null),
            new FirmwarePatch("MRS7056", 210, 3.5, 8.3, 3030100, 20, 2000, null, null, null, null, null, null),
        ];
    }

    /// <summary>
    /// Indexes every spec by its model number and feedback pair. Callers then resolve a spec with
    /// one hash lookup instead of scanning _specs.
    /// </summary>
    private static IReadOnlyDictionary<MotorSpecKey, MotorSpec> BuildSpecMap()
    {
        // The capacity is preset to the spec count because each spec adds at most one entry, so
        // the dictionary never has to grow while it is filled.
        var map = new Dictionary<MotorSpecKey, MotorSpec>(_specs.Count);
        foreach (var s in _specs)
        {
            // TryAdd returns false and leaves the earlier spec in place when the key already
            // exists. For example, two specs with model number 3 and the same feedback collide on
            // the second one.
            if (!map.TryAdd(new MotorSpecKey(s.MotorModelNo, s.Feedback), s))
            {
                // Throwing inside the static constructor path aborts catalog initialization, so a
                // duplicated spec is caught at startup rather than being silently overwritten.
                throw new InvalidOperationException(
                    $"Duplicate MotorSpec entry: modelNo={s.MotorModelNo}, feedback={s.Feedback}");
            }
        }
        // The mutable Dictionary is handed out only through IReadOnlyDictionary, so callers of
        // this class get lookup and enumeration without Add or Remove.
        return map;
    }
}
