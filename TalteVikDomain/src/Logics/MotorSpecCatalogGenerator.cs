using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace TalteVik.Domain.Logics;

internal static class MotorSpecCatalogGenerator
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    private static readonly XNamespace NsSpreadsheet =
        "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace NsRelationship =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace NsPackageRelationship =
        "http://schemas.openxmlformats.org/package/2006/relationships";

    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("Usage: MotorSpecCatalogGenerator <input-xlsx> <output-cs>");
            return 1;
        }

        try
        {
            string inputWorkbookPath = Path.GetFullPath(args[0]);
            string outputPath = Path.GetFullPath(args[1]);

            if (!File.Exists(inputWorkbookPath))
            {
                throw new FileNotFoundException(
                    "MotorSpecCatalog.xlsx was not found.",
                    inputWorkbookPath);
            }

            ExcelWorkbook workbook = ExcelWorkbook.Load(inputWorkbookPath);
            IReadOnlyList<SpecRow> specRows = LoadSpecRows(workbook);
            IReadOnlyList<PatchRow> patchRows = LoadPatchRows(workbook);
            IReadOnlyList<ModelRow> modelRows = BuildModelRows(specRows);

            string generatedSource = RenderGeneratedFile(
                inputWorkbookPath,
                specRows,
                modelRows,
                patchRows);

            string? outputDir = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrWhiteSpace(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            string? existing = File.Exists(outputPath) ? File.ReadAllText(outputPath, new UTF8Encoding(false)) : null;
            if (!string.Equals(existing, generatedSource, StringComparison.Ordinal))
            {
                File.WriteAllText(outputPath, generatedSource, new UTF8Encoding(false));
            }

            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.ToString());
            return 1;
        }
    }

    private static IReadOnlyList<SpecRow> LoadSpecRows(ExcelWorkbook workbook)
    {
        const string sheetName = "SpecMaster";
        const int modelHeaderColumn = 2;
        const int manufacturerHeaderColumn = 4;
        const int currentLoopColumn = 19;
        const int velocityLoopColumn = 20;
        const int positionLoopColumn = 21;
        const int inertiaRatioColumn = 22;
        const int firmwareHeaderColumn = 49;
        const int structureHeaderColumn = 50;

        ExcelSheet sheet = workbook.GetSheet(sheetName);
        const int feedbackHeaderColumn = 3;
        ValidateHeader(sheetName, sheet, 5, modelHeaderColumn, "型式番号");
        ValidateHeader(sheetName, sheet, 5, feedbackHeaderColumn, "フィードバック");
        ValidateHeader(sheetName, sheet, 5, manufacturerHeaderColumn, "メーカー");
        ValidateHeader(sheetName, sheet, 5, currentLoopColumn, "電流制御帯域");
        ValidateHeader(sheetName, sheet, 5, velocityLoopColumn, "速度制御帯域");
        ValidateHeader(sheetName, sheet, 5, positionLoopColumn, "位置制御帯域");
        ValidateHeader(sheetName, sheet, 5, inertiaRatioColumn, "イナーシャ比");
        ValidateHeader(sheetName, sheet, 5, firmwareHeaderColumn, "ファームウェア分岐条件ID");
        ValidateHeader(sheetName, sheet, 5, structureHeaderColumn, "モータ種別");

        const int feedbackColumn = 3;
        const int manufacturerColumn = 4;
        var result = new List<SpecRow>();
        for (int r = 7; r <= sheet.MaxRow; r++)
        {
            string modelCode = sheet.GetText(r, 1);
            string modelNoText = sheet.GetText(r, 2);

            bool hasContent = !string.IsNullOrWhiteSpace(modelCode)
                || !string.IsNullOrWhiteSpace(modelNoText);
            if (!hasContent)
            {
                continue;
            }

            if (string.IsNullOrWhiteSpace(modelCode))
            {
                throw new InvalidOperationException(
                    $"{sheetName}!A{r} (型式番号) is empty.");
            }

            SpecRow row = new(
                RowIndex: r,
                ModelCode: modelCode,
                ModelNo: ParseInt(sheetName, r, 2, modelNoText),
                Feedback: ParseFeedback(sheetName, r, feedbackColumn, sheet.GetText(r, feedbackColumn)),
                Manufacturer: ParseManufacturer(sheetName, r, manufacturerColumn, sheet.GetText(r, manufacturerColumn)),
                ResistanceOhm: ParseDecimal(sheetName, r, 5, sheet.GetText(r, 5)),
                FluxLinkageMilliWb: ParseDecimal(sheetName, r, 6, sheet.GetText(r, 6)),
                RatedCurrentArms: ParseDecimal(sheetName, r, 7, sheet.GetText(r, 7)),
                TorqueConstantMilliNmPerArms: ParseDecimal(sheetName, r, 8, sheet.GetText(r, 8)),
                RotorInertiaGcm2: ParseDecimal(sheetName, r, 9, sheet.GetText(r, 9)),
                InductanceDMilliH: ParseDecimal(sheetName, r, 10, sheet.GetText(r, 10)),
                InductanceQMilliH: ParseDecimal(sheetName, r, 11, sheet.GetText(r, 11)),
                MaxCurrentArms: ParseDecimal(sheetName, r, 12, sheet.GetText(r, 12)),
                PoleCount: ParseInt(sheetName, r, 13, sheet.GetText(r, 13)),
                GainCurrentKp: ParseInt(sheetName, r, 14, sheet.GetText(r, 14)),
                GainCurrentKi: ParseInt(sheetName, r, 15, sheet.GetText(r, 15)),
                GainSpeedKp: ParseInt(sheetName, r, 16, sheet.GetText(r, 16)),
                GainSpeedKi: ParseInt(sheetName, r, 17, sheet.GetText(r, 17)),
                GainPositionKp: ParseInt(sheetName, r, 18, sheet.GetText(r, 18)),
                CurrentLoopBandwidthHz: ParsePositiveInt(sheetName, r, currentLoopColumn, sheet.GetText(r, currentLoopColumn)),
                VelocityLoopBandwidthHz: ParsePositiveInt(sheetName, r, velocityLoopColumn, sheet.GetText(r, velocityLoopColumn)),
                PositionLoopBandwidthHz: ParsePositiveInt(sheetName, r, positionLoopColumn, sheet.GetText(r, positionLoopColumn)),
                InertiaRatio: ParsePositiveDecimal(sheetName, r, inertiaRatioColumn, sheet.GetText(r, inertiaRatioColumn)),
                EncoderMaxRpm: ParseInt(sheetName, r, 23, sheet.GetText(r, 23)),
                DangerSpeedRpm: ParseInt(sheetName, r, 24, sheet.GetText(r, 24)),
                CurrentLimitAmax: ParseDecimal(sheetName, r, 25, sheet.GetText(r, 25)),
                SpeedLimitRpm: ParseInt(sheetName, r, 26, sheet.GetText(r, 26)),
                AbsCommClockMHz: ParseDecimal(sheetName, r, 27, sheet.GetText(r, 27)),
                ThermalContinuousAmax: ParseDecimal(sheetName, r, 28, sheet.GetText(r, 28)),
                ThermalTimeSec: ParseInt(sheetName, r, 29, sheet.GetText(r, 29)),
                Thermal10SecAmax: ParseDecimal(sheetName, r, 30, sheet.GetText(r, 30)),
                Thermal3SecAmax: ParseDecimal(sheetName, r, 31, sheet.GetText(r, 31)),
                ThermalInstantAmax: ParseDecimal(sheetName, r, 32, sheet.GetText(r, 32)),
                CurrentGain: ParseNullableInt(sheetName, r, 33, sheet.GetText(r, 33)),
                TheoryBandwidthHz: ParsePositiveInt(sheetName, r, 34, sheet.GetText(r, 34)),
                At618: ParseInt(sheetName, r, 35, sheet.GetText(r, 35)),
                At619: ParseInt(sheetName, r, 36, sheet.GetText(r, 36)),
                At624: ParseInt(sheetName, r, 37, sheet.GetText(r, 37)),
                At625: ParseInt(sheetName, r, 38, sheet.GetText(r, 38)),
                At627: ParseInt(sheetName, r, 39, sheet.GetText(r, 39)),
                At630: ParseInt(sheetName, r, 40, sheet.GetText(r, 40)),
                At654: ParseInt(sheetName, r, 41, sheet.GetText(r, 41)),
                At655: ParseInt(sheetName, r, 42, sheet.GetText(r, 42)),
                At657: ParseInt(sheetName, r, 43, sheet.GetText(r, 43)),
                At659: ParseInt(sheetName, r, 44, sheet.GetText(r, 44)),
                At660: ParseInt(sheetName, r, 45, sheet.GetText(r, 45)),
                At677: ParseInt(sheetName, r, 46, sheet.GetText(r, 46)),
                At678: ParseInt(sheetName, r, 47, sheet.GetText(r, 47)),
                FirmwarePatchId: ParseRequired(sheetName, r, firmwareHeaderColumn, sheet.GetText(r, firmwareHeaderColumn)),
                Structure: ParseMotorStructure(sheetName, r, structureHeaderColumn, sheet.GetText(r, structureHeaderColumn)));

            result.Add(row);
        }

        if (result.Count == 0)
        {
            throw new InvalidOperationException("SpecMaster does not contain any spec rows.");
        }

        return result;
    }

    private static IReadOnlyList<PatchRow> LoadPatchRows(ExcelWorkbook workbook)
    {
        const string sheetName = "ファームウェア分岐条件";
        ExcelSheet sheet = workbook.GetSheet(sheetName);

        ValidateHeader(sheetName, sheet, 5, 1, "ファームウェア分岐条件ID");
        ValidateHeader(sheetName, sheet, 5, 2, "ファームウェアmain境界");
        ValidateHeader(sheetName, sheet, 5, 13, "VsearchMin\n(>=境界)");

        var result = new List<PatchRow>();
        for (int r = 7; r <= sheet.MaxRow; r++)
        {
            string patchId = sheet.GetText(r, 1);
            if (string.IsNullOrWhiteSpace(patchId))
            {
                continue;
            }

            PatchRow row = new(
                RowIndex: r,
                PatchId: patchId,
                FirmwareMainBoundary: ParseNullableInt(sheetName, r, 2, sheet.GetText(r, 2)),
                Thermal10SecBefore: ParseNullableDecimal(sheetName, r, 3, sheet.GetText(r, 3)),
                Thermal10SecAfter: ParseNullableDecimal(sheetName, r, 4, sheet.GetText(r, 4)),
                DriverFirmBoundaryAt624: ParseNullableInt(sheetName, r, 5, sheet.GetText(r, 5)),
                At624Before: ParseNullableInt(sheetName, r, 6, sheet.GetText(r, 6)),
                At624After: ParseNullableInt(sheetName, r, 7, sheet.GetText(r, 7)),
                DriverFirmBoundaryAbsClock: ParseNullableInt(sheetName, r, 8, sheet.GetText(r, 8)),
                AbsClockBeforeMHz: ParseNullableDecimal(sheetName, r, 9, sheet.GetText(r, 9)),
                AbsClockAfterMHz: ParseNullableDecimal(sheetName, r, 10, sheet.GetText(r, 10)),
                DriverFirmBoundaryVsearchMin: ParseNullableInt(sheetName, r, 11, sheet.GetText(r, 11)),
                VsearchMinBefore: ParseNullableInt(sheetName, r, 12, sheet.GetText(r, 12)),
                VsearchMinAfter: ParseNullableInt(sheetName, r, 13, sheet.GetText(r, 13)));

            result.Add(row);
        }

        if (result.Count == 0)
        {
            throw new InvalidOperationException("ファームウェア分岐条件 does not contain any patch rows.");
        }

        return result;
    }

    private static IReadOnlyList<ModelRow> BuildModelRows(IReadOnlyList<SpecRow> specRows)
    {
        var rows = new List<ModelRow>();
        var seen = new HashSet<int>();
        int displayOrder = 0;
        foreach (SpecRow spec in specRows)
        {
            if (!seen.Add(spec.ModelNo))
            {
                continue;
            }

            ModelNaming naming = ParseModelNaming(spec.ModelCode, spec.Manufacturer);
            rows.Add(new ModelRow(
                ModelNo: spec.ModelNo,
                Manufacturer: spec.Manufacturer,
                Series: naming.Series,
                Size: naming.Size,
                FullName: naming.FullName,
                DisplayOrder: displayOrder++,
                Structure: spec.Structure));
        }

        return rows;
    }

    private static string RenderGeneratedFile(
        string sourceWorkbookPath,
        IReadOnlyList<SpecRow> specRows,
        IReadOnlyList<ModelRow> modelRows,
        IReadOnlyList<PatchRow> patchRows)
    {
        var sb = new StringBuilder(1024 * 256);
        string sourceFileName = Path.GetFileName(sourceWorkbookPath);

        sb.AppendLine("// <auto-generated>");
        sb.AppendLine($"// This file was generated from {sourceFileName}.");
        sb.AppendLine("// Do not edit this file directly.");
        sb.AppendLine("// Edit the Excel source and rebuild.");
        sb.AppendLine("// </auto-generated>");
        sb.AppendLine("#nullable enable");
        sb.AppendLine("using System.Collections.Generic;");
        sb.AppendLine("using TalteVik.Domain.ValueObjects;");
        sb.AppendLine();
        sb.AppendLine("namespace TalteVik.Domain.StaticValues");
        sb.AppendLine("{");
        sb.AppendLine("    public static partial class MotorSpecCatalog");
        sb.AppendLine("    {");
        sb.AppendLine("        private static partial IReadOnlyList<MotorSpec> LoadGeneratedSpecs()");
        sb.AppendLine("            => new MotorSpec[]");
        sb.AppendLine("            {");
        for (int i = 0; i < specRows.Count; i++)
        {
            RenderSpecRow(sb, specRows[i], i == specRows.Count - 1);
        }
        sb.AppendLine("            };\n    }");
        sb.AppendLine("}");

        return sb.ToString();
    }

    private static void RenderSpecRow(StringBuilder sb, SpecRow row, bool isLast)
    {
        sb.AppendLine("                new MotorSpec(");
        sb.AppendLine($"                    MotorModelNo: {row.ModelNo},");
        sb.AppendLine($"                    Feedback: MotorFeedbackKind.{row.Feedback},");
        sb.AppendLine("                    Electrical: new MotorElectricalSpec(");
        sb.AppendLine($"                        LineToLineResistanceOhm: {D(row.ResistanceOhm)},");
        sb.AppendLine($"                        LineToLineInductanceDH: {D(ToHenries(row.InductanceDMilliH))},");
        sb.AppendLine($"                        LineToLineInductanceQH: {D(ToHenries(row.InductanceQMilliH))},");
        sb.AppendLine($"                        FluxLinkageWb: {D(ToWebers(row.FluxLinkageMilliWb))}");
        sb.AppendLine("                    ),");
        sb.AppendLine("                    Mechanical: new MotorMechanicalSpec(");
        sb.AppendLine($"                        RotorInertiaKgM2: {D(ToKgM2(row.RotorInertiaGcm2))},");
        sb.AppendLine($"                        TorqueConstantNmPerArms: {D(ToNmPerArms(row.TorqueConstantMilliNmPerArms))},");
        sb.AppendLine($"                        PoleCount: {row.PoleCount}");
        sb.AppendLine("                    ),");
        sb.AppendLine("                    Limits: new MotorLimitSpec(");
        sb.AppendLine($"                        RatedCurrentArms: {D(row.RatedCurrentArms)},");
        sb.AppendLine($"                        MaxCurrentArms: {D(row.MaxCurrentArms)},");
        sb.AppendLine($"                        EncoderMaxRpm: {row.EncoderMaxRpm},");
        sb.AppendLine($"                        DangerSpeedRpm: {row.DangerSpeedRpm},");
        sb.AppendLine($"                        CurrentLimitAmax: {D(row.CurrentLimitAmax)},");
        sb.AppendLine($"                        AbsCommClockMHz: {D(row.AbsCommClockMHz)},");
        sb.AppendLine("                        Thermal: new MotorThermalSpec(");
        sb.AppendLine($"                            ContinuousAmax: {D(row.ThermalContinuousAmax)},");
        sb.AppendLine($"                            Rating10SecAmax: {D(row.Thermal10SecAmax)},");
        sb.AppendLine($"                            Rating3SecAmax: {D(row.Thermal3SecAmax)},");
        sb.AppendLine($"                            InstantAmax: {D(row.ThermalInstantAmax)},");
        sb.AppendLine($"                            ThermalTimeSec: {row.ThermalTimeSec}");
        sb.AppendLine("                        ),");
        sb.AppendLine($"                        SpeedLimitRpm: {row.SpeedLimitRpm}");
        sb.AppendLine("                    ),");
        sb.AppendLine("                    Defaults: new MotorControlDefaults(");
        sb.AppendLine($"                        CurrentGain: {NullableIntLiteral(row.CurrentGain)},");
        sb.AppendLine("                        InitialGains: new GainSet(");
        sb.AppendLine($"                            CurrentKp: {row.GainCurrentKp},");
        sb.AppendLine($"                            CurrentKi: {row.GainCurrentKi},");
        sb.AppendLine($"                            SpeedKp: {row.GainSpeedKp},");
        sb.AppendLine($"                            SpeedKi: {row.GainSpeedKi},");
        sb.AppendLine($"                            PositionKp: {row.GainPositionKp}");
        sb.AppendLine("                        ),");
        sb.AppendLine("                        AutoTune: new AutoTuneSet(");
        sb.AppendLine($"                            AT_618_L_voltRate: {row.At618},");
        sb.AppendLine($"                            AT_619_L_voltInit: {row.At619},");
        sb.AppendLine($"                            AT_624_PHI_ampVolt: {row.At624},");
        sb.AppendLine($"                            AT_625_PHI_hzInit: {row.At625},");
        sb.AppendLine($"                            AT_627_J_hzInit: {row.At627},");
        sb.AppendLine($"                            AT_630_J_stopSpd: {row.At630},");
        sb.AppendLine($"                            AT_654_InputCurVal: {row.At654},");
        sb.AppendLine($"                            AT_655_OverShoot: {row.At655},");
        sb.AppendLine($"                            AT_657_InputCurTime: {row.At657},");
        sb.AppendLine($"                            AT_659_StartSearchHz: {row.At659},");
        sb.AppendLine($"                            AT_660_AddSearchHz: {row.At660},");
        sb.AppendLine($"                            AT_677_Vsearch_PgainMin: {row.At677},");
        sb.AppendLine($"                            AT_678_Vsearch_IgainMin: {row.At678}");
        sb.AppendLine("                        ),");
        sb.AppendLine($"                        CurrentLoopBandwidthHz: {row.CurrentLoopBandwidthHz},");
        sb.AppendLine($"                        VelocityLoopBandwidthHz: {row.VelocityLoopBandwidthHz},");
        sb.AppendLine($"                        PositionLoopBandwidthHz: {row.PositionLoopBandwidthHz},");
        sb.AppendLine($"                        InertiaRatio: {D(row.InertiaRatio)}");
        sb.AppendLine("                    ),");
        sb.AppendLine($"                    TheoryBandwidthHz: {row.TheoryBandwidthHz},");
        sb.AppendLine($"                    FirmwarePatchId: {Str(row.FirmwarePatchId)}");
        sb.Append("                )");
        sb.AppendLine(isLast ? string.Empty : ",");
    }

    private static void RenderModelRow(StringBuilder sb, ModelRow row, bool isLast)
    {
        sb.AppendLine("                new ModelEntry(");
        sb.AppendLine($"                    ModelNo: {row.ModelNo},");
        sb.AppendLine($"                    Manufacturer: Manufacturer.{row.Manufacturer},");
        sb.AppendLine($"                    Series: {Str(row.Series)},");
        sb.AppendLine($"                    Size: {Str(row.Size)},");
        sb.AppendLine($"                    FullName: {Str(row.FullName)},");
        sb.AppendLine($"                    DisplayOrder: {row.DisplayOrder},");
        sb.AppendLine($"                    Structure: MotorStructureType.{row.Structure}");
        sb.Append("                )");
        sb.AppendLine(isLast ? string.Empty : ",");
    }

    private static void RenderPatchRow(StringBuilder sb, PatchRow row, bool isLast)
    {
        sb.AppendLine("                new FirmwarePatch(");
        sb.AppendLine($"                    PatchId: {Str(row.PatchId)},");
        sb.AppendLine($"                    FirmwareMainBoundary: {NullableIntLiteral(row.FirmwareMainBoundary)},");
        sb.AppendLine($"                    Thermal10SecBefore: {NullableDecimalLiteral(row.Thermal10SecBefore)},");
        sb.AppendLine($"                    Thermal10SecAfter: {NullableDecimalLiteral(row.Thermal10SecAfter)},");
        sb.AppendLine($"                    DriverFirmBoundaryAt624: {NullableIntLiteral(row.DriverFirmBoundaryAt624)},");
        sb.AppendLine($"                    At624Before: {NullableIntLiteral(row.At624Before)},");
        sb.AppendLine($"                    At624After: {NullableIntLiteral(row.At624After)},");
        sb.AppendLine($"                    DriverFirmBoundaryAbsClock: {NullableIntLiteral(row.DriverFirmBoundaryAbsClock)},");
        sb.AppendLine($"                    AbsClockBeforeMHz: {NullableDecimalLiteral(row.AbsClockBeforeMHz)},");
        sb.AppendLine($"                    AbsClockAfterMHz: {NullableDecimalLiteral(row.AbsClockAfterMHz)},");
        sb.AppendLine($"                    DriverFirmBoundaryVsearchMin: {NullableIntLiteral(row.DriverFirmBoundaryVsearchMin)},");
        sb.AppendLine($"                    VsearchMinBefore: {NullableIntLiteral(row.VsearchMinBefore)},");
        sb.AppendLine($"                    VsearchMinAfter: {NullableIntLiteral(row.VsearchMinAfter)}");
        sb.Append("                )");
        sb.AppendLine(isLast ? string.Empty : ",");
    }

    private static ModelNaming ParseModelNaming(string modelCode, string manufacturer)
    {
        if (string.Equals(manufacturer, "NPM", StringComparison.Ordinal))
        {
            return ParseNpmNaming(modelCode);
        }

        return ParseRalrevanNaming(modelCode);
    }

    private static ModelNaming ParseRalrevanNaming(string modelCode)
    {
        bool hasId12 = modelCode.Contains("ID12", StringComparison.OrdinalIgnoreCase);
        string compact = modelCode.Replace("ID12", string.Empty, StringComparison.OrdinalIgnoreCase);

        string prefix;
        if (compact.StartsWith("MDS", StringComparison.Ordinal))
        {
            prefix = "MDS";
        }
        else if (compact.StartsWith("MDH", StringComparison.Ordinal))
        {
            prefix = "MDH";
        }
        else if (compact.StartsWith("MRS", StringComparison.Ordinal))
        {
            prefix = "MRS";
        }
        else
        {
            throw new InvalidOperationException($"Unsupported RALREVAN model code: {modelCode}");
        }

        string numeric = compact[prefix.Length..];
        if (numeric.Length < 3 || numeric.Any(ch => !char.IsDigit(ch)))
        {
            throw new InvalidOperationException($"Invalid RALREVAN model code: {modelCode}");
        }

        string size = numeric[..^2];
        string suffix = numeric[^2..];
        if (prefix == "MRS")
        {
            return new ModelNaming(
                Series: $"MRS-{size}",
                Size: suffix,
                FullName: $"MRS-{size}{suffix}");
        }

        string series = hasId12 ? $"{prefix}(12)" : prefix;
        return new ModelNaming(
            Series: $"{series}-{size}",
            Size: suffix,
            FullName: $"{series}-{size}{suffix}");
    }

    private static ModelNaming ParseNpmNaming(string modelCode)
    {
        if (modelCode.StartsWith("GHR_SLP", StringComparison.Ordinal))
        {
            int underscore = modelCode.IndexOf('_', Math.Min(8, modelCode.Length));
            if (underscore >= 0)
            {
                string seriesSource = modelCode[..underscore];
                string rest = modelCode[(underscore + 1)..].Replace('_', '-');
                string series = seriesSource.Replace("GHR_SLP", "GHR/SLP", StringComparison.Ordinal);
                return new ModelNaming(
                    Series: series,
                    Size: rest,
                    FullName: $"{series}-{rest}");
            }

            string sequential = modelCode.Replace("GHR_SLP", "GHR/SLP", StringComparison.Ordinal);
            return new ModelNaming(
                Series: sequential,
                Size: "-",
                FullName: sequential);
        }

        if (modelCode.Length < 4)
        {
            throw new InvalidOperationException($"Invalid NPM model code: {modelCode}");
        }

        string modelPrefix = modelCode[..4];
        string size = modelCode.Length == 4 ? "-" : modelCode[4..].TrimStart('_').Replace('_', '-');
        string fullName = size == "-" ? modelPrefix : $"{modelPrefix}{size}";
        return new ModelNaming(
            Series: modelPrefix,
            Size: size,
            FullName: fullName);
    }

    private static string ParseFeedback(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = ParseRequired(sheetName, rowIndex, columnIndex, text);
        return normalized switch
        {
            "Unknown" => "Unknown",
            "Incremental" => "Incremental",
            "Absolute" => "Absolute",
            "Optical" => "Optical",
            "Magnetic" => "Magnetic",
            _ => throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} has unsupported feedback: {normalized}")
        };
    }

    private static string ParseManufacturer(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = ParseRequired(sheetName, rowIndex, columnIndex, text);
        return normalized switch
        {
            "RALREVAN" => "RALREVAN",
            "NPM" => "NPM",
            _ => throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} has unsupported manufacturer: {normalized}")
        };
    }

    private static string ParseMotorStructure(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = ParseRequired(sheetName, rowIndex, columnIndex, text);
        return normalized switch
        {
            "Rotary" => "Rotary",
            "Linear" => "Linear",
            _ => throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} has unsupported motor structure: {normalized}")
        };
    }

    private static void ValidateHeader(string sheetName, ExcelSheet sheet, int rowIndex, int columnIndex, string expected)
    {
        string actual = (sheet.GetText(rowIndex, columnIndex) ?? string.Empty).Trim();
        if (!string.Equals(actual, expected, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} header mismatch. " +
                $"Expected '{expected}', actual '{actual}'.");
        }
    }

    private static string ParseRequired(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = (text ?? string.Empty).Trim();
        if (normalized.Length == 0)
        {
            throw new InvalidOperationException($"{sheetName}!{ColumnName(columnIndex)}{rowIndex} is required.");
        }
        return normalized;
    }

    private static int ParseInt(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = ParseRequired(sheetName, rowIndex, columnIndex, text);
        if (!decimal.TryParse(normalized, NumberStyles.Float, Inv, out decimal value))
        {
            throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} is not numeric: {normalized}");
        }

        if (decimal.Truncate(value) != value)
        {
            throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} must be an integer: {normalized}");
        }

        return decimal.ToInt32(value);
    }

    private static int ParsePositiveInt(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        int value = ParseInt(sheetName, rowIndex, columnIndex, text);
        if (value <= 0)
        {
            throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} must be > 0.");
        }
        return value;
    }

    private static int? ParseNullableInt(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = (text ?? string.Empty).Trim();
        if (normalized.Length == 0)
        {
            return null;
        }

        return ParseInt(sheetName, rowIndex, columnIndex, normalized);
    }

    private static decimal ParseDecimal(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = ParseRequired(sheetName, rowIndex, columnIndex, text);
        if (!decimal.TryParse(normalized, NumberStyles.Float, Inv, out decimal value))
        {
            throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} is not numeric: {normalized}");
        }
        return value;
    }

    private static decimal ParsePositiveDecimal(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        decimal value = ParseDecimal(sheetName, rowIndex, columnIndex, text);
        if (value <= 0m)
        {
            throw new InvalidOperationException(
                $"{sheetName}!{ColumnName(columnIndex)}{rowIndex} must be > 0.");
        }
        return value;
    }

    private static decimal? ParseNullableDecimal(string sheetName, int rowIndex, int columnIndex, string? text)
    {
        string normalized = (text ?? string.Empty).Trim();
        if (normalized.Length == 0)
        {
            return null;
        }

        return ParseDecimal(sheetName, rowIndex, columnIndex, normalized);
    }

    private static decimal ToHenries(decimal milliH) => milliH * 0.001m;

    private static decimal ToWebers(decimal milliWb) => milliWb * 0.001m;

    private static decimal ToNmPerArms(decimal milliNmPerArms) => milliNmPerArms * 0.001m;

    private static decimal ToKgM2(decimal gcm2) => gcm2 * 0.0000001m;

    private static string D(decimal value) => value.ToString("0.###############################", Inv);

    private static string Str(string value)
        => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    private static string NullableIntLiteral(int? value)
        => value.HasValue ? value.Value.ToString(Inv) : "null";

    private static string NullableDecimalLiteral(decimal? value)
        => value.HasValue ? D(value.Value) : "null";

    private static string ColumnName(int columnIndex)
    {
        StringBuilder sb = new();
        int n = columnIndex;
        while (n > 0)
        {
            n--;
            sb.Insert(0, (char)('A' + (n % 26)));
            n /= 26;
        }
        return sb.ToString();
    }

    private readonly record struct ModelNaming(
        string Series,
        string Size,
        string FullName);

    private readonly record struct SpecRow(
        int RowIndex,
        string ModelCode,
        int ModelNo,
        string Feedback,
        string Manufacturer,
        decimal ResistanceOhm,
        decimal FluxLinkageMilliWb,
        decimal RatedCurrentArms,
        decimal TorqueConstantMilliNmPerArms,
        decimal RotorInertiaGcm2,
        decimal InductanceDMilliH,
        decimal InductanceQMilliH,
        decimal MaxCurrentArms,
        int PoleCount,
        int GainCurrentKp,
        int GainCurrentKi,
        int GainSpeedKp,
        int GainSpeedKi,
        int GainPositionKp,
        int CurrentLoopBandwidthHz,
        int VelocityLoopBandwidthHz,
        int PositionLoopBandwidthHz,
        decimal InertiaRatio,
        int EncoderMaxRpm,
        int DangerSpeedRpm,
        decimal CurrentLimitAmax,
        int SpeedLimitRpm,
        decimal AbsCommClockMHz,
        decimal ThermalContinuousAmax,
        int ThermalTimeSec,
        decimal Thermal10SecAmax,
        decimal Thermal3SecAmax,
        decimal ThermalInstantAmax,
        int? CurrentGain,
        int TheoryBandwidthHz,
        int At618,
        int At619,
        int At624,
        int At625,
        int At627,
        int At630,
        int At654,
        int At655,
        int At657,
        int At659,
        int At660,
        int At677,
        int At678,
        string FirmwarePatchId,
        string Structure);

    private readonly record struct ModelRow(
        int ModelNo,
        string Manufacturer,
        string Series,
        string Size,
        string FullName,
        int DisplayOrder,
        string Structure);

    private readonly record struct PatchRow(
        int RowIndex,
        string PatchId,
        int? FirmwareMainBoundary,
        decimal? Thermal10SecBefore,
        decimal? Thermal10SecAfter,
        int? DriverFirmBoundaryAt624,
        int? At624Before,
        int? At624After,
        int? DriverFirmBoundaryAbsClock,
        decimal? AbsClockBeforeMHz,
        decimal? AbsClockAfterMHz,
        int? DriverFirmBoundaryVsearchMin,
        int? VsearchMinBefore,
        int? VsearchMinAfter);

    private sealed class ExcelWorkbook
    {
        private readonly Dictionary<string, ExcelSheet> _sheets;

        private ExcelWorkbook(Dictionary<string, ExcelSheet> sheets)
        {
            _sheets = sheets;
        }

        public static ExcelWorkbook Load(string path)
        {
            using FileStream fileStream = File.OpenRead(path);
            using ZipArchive archive = new(fileStream, ZipArchiveMode.Read, leaveOpen: false);

            XDocument workbookXml = LoadXml(archive, "xl/workbook.xml");
            XDocument relsXml = LoadXml(archive, "xl/_rels/workbook.xml.rels");
            IReadOnlyList<string> sharedStrings = LoadSharedStrings(archive);
            Dictionary<string, string> relTargets = LoadWorkbookRelationshipTargets(relsXml);

            Dictionary<string, ExcelSheet> sheets = new(StringComparer.Ordinal);
            foreach (XElement sheetElement in workbookXml.Root!
                .Elements(NsSpreadsheet + "sheets")
                .Elements(NsSpreadsheet + "sheet"))
            {
                string sheetName = (string?)sheetElement.Attribute("name")
                    ?? throw new InvalidOperationException("Sheet name is missing.");
                string relId = (string?)sheetElement.Attribute(NsRelationship + "id")
                    ?? throw new InvalidOperationException(
                        $"Relationship id is missing for sheet '{sheetName}'.");

                if (!relTargets.TryGetValue(relId, out string? target))
                {
                    throw new InvalidOperationException(
                        $"Worksheet target is missing for relId '{relId}'.");
                }

                string entryPath = NormalizeWorkbookTarget(target);
                XDocument sheetXml = LoadXml(archive, entryPath);
                sheets.Add(sheetName, ExcelSheet.Load(sheetXml, sharedStrings));
            }

            return new ExcelWorkbook(sheets);
        }

        public ExcelSheet GetSheet(string name)
        {
            if (!_sheets.TryGetValue(name, out ExcelSheet? sheet))
            {
                throw new InvalidOperationException($"Sheet '{name}' was not found.");
            }

            return sheet;
        }

        private static Dictionary<string, string> LoadWorkbookRelationshipTargets(XDocument relsXml)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (XElement rel in relsXml.Root!
                .Elements(NsPackageRelationship + "Relationship"))
            {
                string? id = (string?)rel.Attribute("Id");
                string? target = (string?)rel.Attribute("Target");
                if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(target))
                {
                    result[id] = target;
                }
            }
            return result;
        }

        private static List<string> LoadSharedStrings(ZipArchive archive)
        {
            ZipArchiveEntry? entry = archive.GetEntry("xl/sharedStrings.xml");
            if (entry is null)
            {
                return new List<string>();
            }

            using Stream stream = entry.Open();
            XDocument sharedStringsXml = XDocument.Load(stream);

            return sharedStringsXml.Root!
                .Elements(NsSpreadsheet + "si")
                .Select(ReadSharedStringItem)
                .ToList();
        }

        private static string ReadSharedStringItem(XElement si)
        {
            return string.Concat(si.Descendants(NsSpreadsheet + "t").Select(x => x.Value));
        }

        private static XDocument LoadXml(ZipArchive archive, string entryPath)
        {
            ZipArchiveEntry? entry = archive.GetEntry(entryPath);
            if (entry is null)
            {
                throw new InvalidOperationException($"'{entryPath}' was not found in the workbook package.");
            }

            using Stream stream = entry.Open();
            return XDocument.Load(stream);
        }

        private static string NormalizeWorkbookTarget(string target)
        {
            if (target.StartsWith("/", StringComparison.Ordinal))
            {
                return target.TrimStart('/');
            }

            if (!target.StartsWith("xl/", StringComparison.Ordinal))
            {
                return "xl/" + target.TrimStart('/');
            }

            return target;
        }
    }

    private sealed class ExcelSheet
    {
        private readonly Dictionary<(int Row, int Col), string> _values;

        private ExcelSheet(Dictionary<(int Row, int Col), string> values, int maxRow)
        {
            _values = values;
            MaxRow = maxRow;
        }

        public int MaxRow { get; }

        public static ExcelSheet Load(XDocument xml, IReadOnlyList<string> sharedStrings)
        {
            var values = new Dictionary<(int Row, int Col), string>();
            int maxRow = 0;

            foreach (XElement rowElement in xml.Root!.Descendants(NsSpreadsheet + "row"))
            {
                int rowIndex = (int?)rowElement.Attribute("r") ?? 0;
                maxRow = Math.Max(maxRow, rowIndex);

                foreach (XElement cell in rowElement.Elements(NsSpreadsheet + "c"))
                {
                    string refValue = (string?)cell.Attribute("r") ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(refValue)) continue;

                    (int row, int col) = ParseCellReference(refValue);
                    values[(row, col)] = ReadCellText(cell, sharedStrings);
                }
            }

            return new ExcelSheet(values, maxRow);
        }

        public string GetText(int rowIndex, int columnIndex)
        {
            return _values.TryGetValue((rowIndex, columnIndex), out string? value)
                ? value
                : null!;
        }

        private static string ReadCellText(XElement cell, IReadOnlyList<string> sharedStrings)
        {
            string? cellType = (string?)cell.Attribute("t");
            string cellRef = (string?)cell.Attribute("r") ?? "?";

            if (string.Equals(cellType, "s", StringComparison.Ordinal))
            {
                int sharedStringIndex = int.Parse(
                    cell.Element(NsSpreadsheet + "v")?.Value ?? "0",
                    NumberStyles.Integer,
                    Inv);

                if (sharedStringIndex < 0 || sharedStringIndex >= sharedStrings.Count)
                {
                    return string.Empty;
                }

                return sharedStrings[sharedStringIndex];
            }

            if (string.Equals(cellType, "inlineStr", StringComparison.Ordinal))
            {
                return string.Concat(
                    cell.Descendants(NsSpreadsheet + "t").Select(x => x.Value));
            }

            if (string.Equals(cellType, "b", StringComparison.Ordinal))
            {
                return (cell.Element(NsSpreadsheet + "v")?.Value ?? "0") == "1" ? "TRUE" : "FALSE";
            }

            XElement? formulaElement = cell.Element(NsSpreadsheet + "f");
            XElement? valueElement = cell.Element(NsSpreadsheet + "v");
            if (formulaElement != null && valueElement is null)
            {
                throw new InvalidOperationException(
                    $"Formula cell '{cellRef}' has no cached value. Open the workbook in Microsoft Excel and save it once, or replace formulas with literal values.");
            }

            return valueElement?.Value ?? string.Empty;
        }

        private static (int Row, int Col) ParseCellReference(string reference)
        {
            int i = 0;
            while (i < reference.Length && char.IsLetter(reference[i]))
            {
                i++;
            }

            string letters = reference[..i];
            string digits = reference[i..];

            int col = 0;
            foreach (char ch in letters)
            {
                col *= 26;
                col += char.ToUpperInvariant(ch) - 'A' + 1;
            }

            int row = int.Parse(digits, NumberStyles.Integer, Inv);
            return (row, col);
        }
    }
}
