/*
 * Maps a drive parameter number to the editor definition that should edit it, and packs and
 * unpacks values that span two 16-bit registers. Each TryGet method first converts the number to
 * its canonical number through ParameterSkipCatalog and the scan context, then returns a shared
 * static editor, or false when the parameter has no editor of that kind. Several lookups branch on
 * the firmware main version at 200, 208, 212 and 220. The nested ParamCodec_Fw000 holds pure
 * helpers for DIN mode writes, power-of-two bits, decimal splits and integer or float register
 * pairs. Static fields initialize in textual order, so option arrays and the motor map must stay
 * declared before the groups and editor that capture them.
 */
using System;
using System.Collections.Generic;
using TalteVik.Domain.Language;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.StaticValues.ParameterEditorDefinitionCatalog_Fw300;

namespace TalteVik.Domain.StaticValues;

public static class ParameterEditorDefinitionCatalog_FW000
{
    /// <summary>
    /// Formats with the invariant culture, so option values such as "-1" or "256" are the same
    /// strings whatever the current culture is.
    /// </summary>
    private static string V(int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public enum PairKind
    {
        Decimal10000 = 0,
        Int32Bits_Int16Pair = 1,
        Int32_UShortPair = 2,
        Single_UShortPair = 3
    }

    public readonly record struct PairEditor(string Title, int HiParamNo, int LoParamNo, PairKind Kind);

    /// <summary>
    /// Resolves a canonical paired parameter whose value is composed of two 16-bit
    /// raw items (#x / #(x+1)).
    /// </summary>
    public static bool TryGetPairEditor(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out PairEditor editor)
    {
        var canonicalNo = ParameterSkipCatalog.ToCanonicalParamNo(paramNo, in ctx);

        // For #66/#67 and #68/#69 the lower-numbered register is the high half, so asking for
        // either number of a pair returns the same editor.
        if (canonicalNo is 66 or 67)
        {
            editor = new PairEditor(ParameterInfo_Fw000.ParamEditor_Pair_Title_Int32Bits_66_67, 66, 67, PairKind.Int32Bits_Int16Pair);
            return true;
        }

        if (canonicalNo is 68 or 69)
        {
            editor = new PairEditor(ParameterInfo_Fw000.ParamEditor_Pair_Title_Int32Bits_68_69, 68, 69, PairKind.Int32Bits_Int16Pair);
            return true;
        }

        // From main version 220 on, more pairs exist; on older firmware #123/#124 and #150–#161
        // fall through to the false result.
        if (ctx.Firmware.Main >= 220)
        {
            if (canonicalNo is 123 or 124)
            {
                // Here the order is reversed: #124 holds the high half and #123 the low half, and
                // the value is joined as unsigned 16-bit halves.
                editor = new PairEditor("#123/#124 int32(hi->lo)", 124, 123, PairKind.Int32_UShortPair);
                return true;
            }

            if (canonicalNo is >= 150 and <= 161)
            {
                // Each float pair starts on an even number with the high half one above it. For
                // example, #153 is odd, so lo becomes 152, hi becomes 153, and the title is the
                // MotorLD one.
                var loParamNo = canonicalNo % 2 == 0 ? canonicalNo : canonicalNo - 1;
                var hiParamNo = loParamNo + 1;
                var title = loParamNo switch
                {
                    150 => ParameterInfo_Fw000.ParamEditor_Pair_Title_MotorResistance_150_151,
                    152 => ParameterInfo_Fw000.ParamEditor_Pair_Title_MotorLD_152_153,
                    154 => ParameterInfo_Fw000.ParamEditor_Pair_Title_MotorLQ_154_155,
                    156 => ParameterInfo_Fw000.ParamEditor_Pair_Title_Flux_156_157,
                    158 => ParameterInfo_Fw000.ParamEditor_Pair_Title_Inertia_158_159,
                    160 => ParameterInfo_Fw000.ParamEditor_Pair_Title_TorqueConstant_160_161,
                    _ => $"#{loParamNo}/#{hiParamNo}"
                };

                editor = new PairEditor(title, hiParamNo, loParamNo, PairKind.Single_UShortPair);
                return true;
            }
        }

        // A default editor must be set because the out parameter has to be assigned on every path;
        // callers should use it only when true is returned.
        editor = default;
        return false;
    }

    /// <summary>
    /// Resolves a parameter that represents a one-of-many selection.
    /// </summary>
    public static bool TryGetRadioGroup(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out RadioGroup group)
    {
        switch (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, in ctx))
        {
            case 23:
                group = AnalogCh1Out_Radio;
                return true;
            case 24:
                group = AnalogCh2Out_Radio;
                return true;
            case 30:
                group = PulseFormat30_Radio;
                return true;
            case 36:
                group = SpeedSampling_Radio;
                return true;
            case 45:
                group = MotorOutputType_Radio;
                return true;
            case 78:
                group = ComBaud78_Radio;
                return true;
            case 108:
                group = AbsCommFormat108_Radio;
                return true;
            case 109:
                group = AnalogCmdRef109_Radio;
                return true;
            case 122:
                group = TriggerSource122_Radio;
                return true;

            // Before version 220, #124 is the trigger mode radio. From 220 on, #124 belongs to the
            // #123/#124 int32 pair and the trigger mode radio is on #125.
            case 124:
                if (ctx.Firmware.Main < 220)
                {
                    group = TriggerMode_Radio;
                    return true;
                }
                // Leaving the switch reaches the shared false result at the end of the method.
                break;

            case 125:
                if (ctx.Firmware.Main >= 220)
                {
                    group = TriggerMode_Radio;
                    return true;
                }
                break;
            case 133:
                group = EncoderPosCommMode133_Radio;
                return true;
            case 134:
                group = EncoderPosCommBaud134_Radio;
                return true;
            default:
                group = default;
                return false;
        }

        group = default;
        return false;
    }

    /// <summary>
    /// Resolves a parameter that represents bit-field based selections.
    /// Each sub-field has its own combo and writes to its bit range.
    /// </summary>
    public static bool TryGetBitFieldComposite(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out BitFieldComposite composite)
    {
        switch (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, in ctx))
        {
            case 31:
                composite = Direction31_BitFields;
                return true;
            case 38:
                composite = SensorType38_BitFields;
                return true;
            default:
                composite = default;
                return false;
        }
    }

    /// <summary>
    /// Resolves a parameter that represents independent on/off check boxes.
    /// Each option writes its own bit independently.
    /// </summary>
    public static bool TryGetCheckGroup(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out CheckGroup group)
    {
        if (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, in ctx) == 40)
        {
            group = CsPhaseLogic40_Checks;
            return true;
        }

        group = default;
        return false;
    }

    /// <summary>
    /// Resolves a parameter that represents a selection from a shared dropdown,
    /// optionally split into multiple semantic groups.
    /// </summary>
    public static bool TryGetComboGroup(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out ComboGroup group)
    {
        var canonicalNo = ParameterSkipCatalog.ToCanonicalParamNo(paramNo, in ctx);
        if (canonicalNo == 60)
        {
            group = OperationMode60_Combo;
            return true;
        }

        // The four DIN mode parameters exist only from main version 200; below that no combo is
        // offered for them.
        if (canonicalNo is 113 or 114 or 115 or 116)
        {
            if (ctx.Firmware.Main < 200)
            {
                group = default;
                return false;
            }

            // The option list grows with the firmware: below 208 it has no TRQDIR option, 208 to
            // 211 adds TRQDIR (12), and 212 and later also add JOGCW (13) and JOGCCW (14).
            var dinModes = ctx.Firmware.Main >= 212
                ? DinModeComboGroups_212p
                : ctx.Firmware.Main >= 208
                    ? DinModeComboGroups_Pre212
                    : DinModeComboGroups_Pre208;

            // Each table holds exactly four groups in #113..#116 order, so #113 maps to index 0
            // and #116 to index 3.
            group = dinModes[canonicalNo - 113];
            return true;
        }

        group = default;
        return false;
    }

    /// <summary>
    /// Resolves a parameter that represents the single motor model selector (#77)
    /// and provides the "series × size" selection UI plus the mapping back to value.
    /// </summary>
    public static bool TryGetMotorModelEditor(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out MotorModelEditor editor)
    {
        if (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, in ctx) == 77)
        {
            editor = MotorModel77_Editor;
            return true;
        }

        editor = default;
        return false;
    }

    /// <summary>
    /// No parameter of this firmware family has a discrete numeric editor, so the method always
    /// returns false with a default editor.
    /// </summary>
    public static bool TryGetDiscreteNumericEditor(
        int paramNo,
        in ParameterSkipCatalog.ScanContext ctx,
        out DiscreteNumericEditor editor)
    {
        editor = default;
        return false;
    }

    #region Motor model (#77)

    /// <summary>
    /// Each series and size pair from the #77 editor maps to one raw value. There are twelve series
    /// with three sizes each, giving 1 to 36 in declaration order, so (130, 6) is 1 and (600, 18)
    /// is 36. Series 700 is numbered before 600.
    /// </summary>
    private static IReadOnlyDictionary<MotorModelKey, int> BuildMotorModel77Map() => new Dictionary<MotorModelKey, int>
    {
        [new MotorModelKey(130, 6)] = 1,
        [new MotorModelKey(130, 12)] = 2,
        [new MotorModelKey(130, 18)] = 3,

        [new MotorModelKey(131, 6)] = 4,
        [new MotorModelKey(131, 12)] = 5,
        [new MotorModelKey(131, 18)] = 6,

        [new MotorModelKey(200, 6)] = 7,
        [new MotorModelKey(200, 12)] = 8,
        [new MotorModelKey(200, 18)] = 9,

        [new MotorModelKey(201, 6)] = 10,
        [new MotorModelKey(201, 12)] = 11,
        [new MotorModelKey(201, 18)] = 12,

        [new MotorModelKey(210, 6)] = 13,
        [new MotorModelKey(210, 12)] = 14,
        [new MotorModelKey(210, 18)] = 15,

        [new MotorModelKey(300, 6)] = 16,
        [new MotorModelKey(300, 12)] = 17,
        [new MotorModelKey(300, 18)] = 18,

        [new MotorModelKey(310, 6)] = 19,
        [new MotorModelKey(310, 12)] = 20,
        [new MotorModelKey(310, 18)] = 21,

        [new MotorModelKey(400, 6)] = 22,
        [new MotorModelKey(400, 12)] = 23,
        [new MotorModelKey(400, 18)] = 24,

        [new MotorModelKey(410, 6)] = 25,
        [new MotorModelKey(410, 12)] = 26,
        [new MotorModelKey(410, 18)] = 27,

        [new MotorModelKey(412, 6)] = 28,
        [new MotorModelKey(412, 12)] = 29,
        [new MotorModelKey(412, 18)] = 30,

        [new MotorModelKey(700, 6)] = 31,
        [new MotorModelKey(700, 12)] = 32,
        [new MotorModelKey(700, 18)] = 33,

        [new MotorModelKey(600, 6)] = 34,
        [new MotorModelKey(600, 12)] = 35,
        [new MotorModelKey(600, 18)] = 36,
    };

    #endregion

    #region Pre-212 DIN mode composites

    /// <summary>
    /// The option with value -1 equals ParamCodec_Fw000.DinMode_NoChange, which the write helper
    /// resolves to a per-input general value. Value 0 means no function.
    /// </summary>
    private static readonly ComboOption[] DinModeComboOptions_Pre208 =
    {
        new(AppText.Common_None, 0, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_General, -1, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SMODE, 1, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TMODE, 2, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HOME, 3, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HARDSTOP, 4, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SOFTSTOP, 5, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSF, 6, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSR, 7, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSO, 8, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_CGAIN2, 11, true)
    };

    private static readonly ComboOption[] DinModeComboOptions_Pre212 =
    [
        new(AppText.Common_None, 0, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_General, -1, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SMODE, 1, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TMODE, 2, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HOME, 3, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HARDSTOP, 4, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SOFTSTOP, 5, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSF, 6, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSR, 7, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSO, 8, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_CGAIN2, 11, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TRQDIR, 12, true),
    ];

    private static readonly ComboOption[] DinModeComboOptions_212p =
    [
        new(AppText.Common_None, 0, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_General, -1, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SMODE, 1, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TMODE, 2, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HOME, 3, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HARDSTOP, 4, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SOFTSTOP, 5, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSF, 6, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSR, 7, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSO, 8, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_CGAIN2, 11, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TRQDIR, 12, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_JOGCW, 13, true),
        new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_JOGCCW, 14, true),
    ];

    /// <summary>
    /// All four inputs share one option array and differ only in their titles; this order must
    /// match the canonicalNo - 113 indexing.
    /// </summary>
    private static readonly ComboGroup[] DinModeComboGroups_Pre208 =
    [
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_113, DinModeComboOptions_Pre208),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_114, DinModeComboOptions_Pre208),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_115, DinModeComboOptions_Pre208),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_116, DinModeComboOptions_Pre208)
    ];

    private static readonly ComboGroup[] DinModeComboGroups_Pre212 =
    [
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_113, DinModeComboOptions_Pre212),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_114, DinModeComboOptions_Pre212),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_115, DinModeComboOptions_Pre212),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_116, DinModeComboOptions_Pre212)
    ];

    private static readonly ComboGroup[] DinModeComboGroups_212p =
    [
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_113, DinModeComboOptions_212p),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_114, DinModeComboOptions_212p),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_115, DinModeComboOptions_212p),
        new(ParameterInfo_Fw000.ParamEditor_DinMode_GroupTitle_116, DinModeComboOptions_212p)
    ];

    private static readonly ComboOption[] EnableDisable_Combo =
    {
        new(AppText.Common_Disable, 0, true),
        new(AppText.Common_Enable, 1, true)
    };

    #endregion

    #region Radio groups

    /// <summary>
    /// Radio option values are stored as invariant strings of the raw register value. Channel 1 and
    /// channel 2 offer the same four signals.
    /// </summary>
    private static readonly RadioGroup AnalogCh1Out_Radio = new(
        ParameterInfo_Fw000.ParamEditor_AnalogCh1Out_Title,
        new[]
        {
            new RadioOption(ParameterInfo_Fw300.ParamSignal_PositionError,               V(0)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CommandSpeed,                V(1)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CurrentSpeed_Motor,          V(2)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CommandCurrent,              V(3)),
        });

    private static readonly RadioGroup AnalogCh2Out_Radio = new(
        ParameterInfo_Fw000.ParamEditor_AnalogCh2Out_Title,
        new[]
        {
            new RadioOption(ParameterInfo_Fw300.ParamSignal_PositionError,               V(0)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CommandSpeed,                V(1)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CurrentSpeed_Motor,          V(2)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CommandCurrent,              V(3)),
        });

    private static readonly RadioGroup PulseFormat30_Radio = new(
        ParameterInfo_Fw000.ParamEditor_PulseFormat30_Title,
        new[]
        {
            new RadioOption(ParameterInfo_Fw000.ParamEditor_PulseFormat30_Opt_PulseDirection, V(0)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_PulseFormat30_Opt_CwCcw,          V(1)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_PulseFormat30_Opt_PhA_PhB,        V(2)),
        });

    private static readonly RadioGroup SpeedSampling_Radio = new(
        ParameterInfo_Fw000.ParamEditor_SpeedSampling36_Title,
        new[]
        {
            new RadioOption("4 msec", V(0)),
            new RadioOption("2 msec", V(1)),
            new RadioOption("1 msec", V(2)),
        });

    private static readonly RadioGroup MotorOutputType_Radio = new(
        ParameterInfo_Fw000.ParamEditor_MotorOutputType45_Title,
        new[]
        {
            new RadioOption("U,V,W", V(0)),
            new RadioOption("U,W,V", V(1)),
        });

    /// <summary>
    /// Only raw values 0 and 3 are offered, so other raw values of #60 match no option.
    /// </summary>
    private static readonly ComboGroup OperationMode60_Combo = new(
        ParameterInfo_Fw000.ParamEditor_OperationMode60_Title,
        new[]
        {
            new ComboOption(ParameterInfo_Fw000.ParamEditor_OperationMode60_Opt_PulseInputMode, 0, true),
            new ComboOption(ParameterInfo_Fw000.ParamEditor_OperationMode60_Opt_InternalCommandMode, 3, true),
        });

    private static readonly RadioGroup ComBaud78_Radio = new(
        ParameterInfo_Fw000.ParamEditor_ComBaud78_Title,
        new[]
        {
            new RadioOption("9600bps",  V(0)),
            new RadioOption("19200bps", V(1)),
            new RadioOption("38400bps", V(2)),
            new RadioOption("57600bps", V(3)),
        });

    /// <summary>
    /// The listed raw values are not contiguous; each option writes exactly the number shown in its
    /// V call.
    /// </summary>
    private static readonly RadioGroup AbsCommFormat108_Radio = new(
        ParameterInfo_Fw000.ParamEditor_AbsCommFormat108_Title,
        new[]
        {
            new RadioOption("SSI 1MHz",     V(   0)),
            new RadioOption("SSI 1.5MHz",   V(   1)),
            new RadioOption("BiSS-C 1MHz",  V( 256)),
            new RadioOption("BiSS-C 1.5MHz",V( 257)),
            new RadioOption("BiSS-C 2MHz",  V( 258)),
        });

    private static readonly RadioGroup AnalogCmdRef109_Radio = new(
        ParameterInfo_Fw000.ParamEditor_AnalogCmdRef109_Title,
        new[]
        {
            new RadioOption(ParameterInfo_Fw000.ParamEditor_AnalogCmdRef109_Opt_0VRef,    V(0)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_AnalogCmdRef109_Opt_5VRef,    V(1)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_AnalogCmdRef109_Opt_2p5VRef,  V(2)),
        });

    private static readonly RadioGroup TriggerSource122_Radio = new(
        ParameterInfo_Fw000.ParamEditor_TriggerSource122_Title,
        new[]
        {
            new RadioOption(AppText.Common_None,                                                            V(0)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_PositionError,                                 V(1)),
            new RadioOption(ParameterInfo_Fw300.ParamSignal_CommandSpeed,                                    V(2)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_TriggerSource122_Opt_EncoderSpeed,V(3)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_TriggerSource122_Opt_MotorCurrent,      V(4)),
        });

    private static readonly RadioGroup TriggerMode_Radio = new(
        ParameterInfo_Fw000.ParamEditor_TriggerMode_Title,
        new[]
        {
            new RadioOption(ParameterInfo_Fw000.ParamEditor_TriggerMode_Opt_UpTrigger,    V(0)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_TriggerMode_Opt_DownTrigger,  V(1)),
        });
    
    private static readonly RadioGroup EncoderPosCommMode133_Radio = new(
        ParameterInfo_Fw000.ParamEditor_EncoderPosCommMode133_Title,
        new[]
        {
            new RadioOption(ParameterInfo_Fw000.ParamEditor_EncoderPosCommMode133_Opt_AsciiMode,   V(0)),
            new RadioOption(ParameterInfo_Fw000.ParamEditor_EncoderPosCommMode133_Opt_BinaryMode,  V(1)),
        });

    private static readonly RadioGroup EncoderPosCommBaud134_Radio = new(
        ParameterInfo_Fw000.ParamEditor_EncoderPosCommBaud134_Title,
        new[]
        {
            new RadioOption("9600bps",   V(0)),
            new RadioOption("19200bps",  V(1)),
            new RadioOption("38400bps",  V(2)),
            new RadioOption("57600bps",  V(3)),
            new RadioOption("115200bps", V(4)),
        });
    
    #endregion

    #region Bit field composites

    /// <summary>
    /// In each group the second constructor argument is 2 raised to the third, (1, 0) and (2, 1),
    /// and each option value is 0 or 1 within its group.
    /// </summary>
    private static readonly BitFieldComposite Direction31_BitFields = new(
        ParameterInfo_Fw000.ParamEditor_Direction31_Title,
        new[]
        {
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_Direction31_Group_Command, 1, 0,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_Direction31_Opt_CwNormal,    0, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_Direction31_Opt_CcwReverse,  1, true),
                }),
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_Direction31_Group_Encoder, 2, 1,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_Direction31_Opt_CwNormal,    0, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_Direction31_Opt_CcwReverse,  1, true)
                }),
        });

    private static readonly BitFieldComposite SensorType38_BitFields = new(
        ParameterInfo_Fw000.ParamEditor_SensorType38_Title,
        new[]
        {
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_SensorType38_Group_Sensor, 67, 0,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_CS,           1, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_Encoder,      2, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_CS_Encoder,   3, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_Absolute,    66, true),
                }),
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_SensorType38_Group_CommutationMethod, 4, 2,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_SquareCommutation,  0, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_SineCommutation, 1, true),
                }),
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_SensorType38_Group_CommutationStartFixed, 8, 3,
                new[]
                {
                    new ComboOption(AppText.Common_Disable, 0, true),
                    new ComboOption(AppText.Common_Enable,  1, true),
                }),
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_SensorType38_Group_MotorType2, 16, 4,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_Linear, 0, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_Rotary, 1, true),
                }),
            new BitFieldGroup(ParameterInfo_Fw000.ParamEditor_SensorType38_Group_MotorType1, 32, 5,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_BLDC, 0, true),
                    new ComboOption(ParameterInfo_Fw000.ParamEditor_SensorType38_Opt_DC,   1, true),
                }),
        });

    /// <summary>
    /// Each check box owns one bit, 1, 2 or 4, so any mix is a sum. For example, U and W checked
    /// together give 5.
    /// </summary>
    private static readonly CheckGroup CsPhaseLogic40_Checks = new(
        ParameterInfo_Fw000.ParamEditor_CsPhaseLogic40_Title,
        new[]
        {
            new CheckOption(ParameterInfo_Fw000.ParamEditor_CsPhaseLogic40_Opt_UPhase, 1),
            new CheckOption(ParameterInfo_Fw000.ParamEditor_CsPhaseLogic40_Opt_VPhase, 2),
            new CheckOption(ParameterInfo_Fw000.ParamEditor_CsPhaseLogic40_Opt_WPhase, 4),
        });

    #endregion

    #region Motor model

    /// <summary>
    /// Must be declared before MotorModel77_Editor, because static readonly fields are initialized
    /// in order and the editor captures this map when it is built.
    /// </summary>
    private static readonly IReadOnlyDictionary<MotorModelKey, int> MotorModel77_Map = BuildMotorModel77Map();

    private static readonly MotorModelEditor MotorModel77_Editor = new(
        ParameterInfo_Fw000.ParamEditor_MotorModel77_Title,
        new RadioGroup(ParameterInfo_Fw000.ParamEditor_MotorModel77_Series_Title,
            new[]
            {
                new RadioOption(ParameterInfo_Fw000.ParamEditor_MotorModel77_Series_Opt_MDS13_Optical,    V(130)),
                new RadioOption(ParameterInfo_Fw000.ParamEditor_MotorModel77_Series_Opt_MDS13_Magnetic,   V(131)),
                new RadioOption("MDS-20(INC)",  V(200)),
                new RadioOption("MDS-20(ABS)",  V(201)),
                new RadioOption("MDH-20",       V(210)),
                new RadioOption("MDS-30",       V(300)),
                new RadioOption("MDH-30",       V(310)),
                new RadioOption("MDS-40",       V(400)),
                new RadioOption("MDH-40",       V(410)),
                new RadioOption("MDH(12)-40",   V(412)),
                new RadioOption("MDH-70",       V(700)),
                new RadioOption("MDH-60",       V(600)),
                new RadioOption(ParameterInfo_Fw300.ParamEditor_MotorModelNo_Opt_NoData,  V(-1)),
            }),
        new RadioGroup(ParameterInfo_Fw000.ParamEditor_MotorModel77_Size_Title,
            new[]
            {
                new RadioOption("06", V(6)),
                new RadioOption("12", V(12)),
                new RadioOption("18", V(18)),
            }),
        MotorModel77_Map,
        NoDataValue: 0);

    
    #endregion
    
    /// <summary>
    /// Stateless helpers that the UI uses to turn editor selections into register values and back.
    /// None of them reads firmware state except through the FirmwareVersion they are given.
    /// </summary>
    public static class ParamCodec_Fw000
    {
        public const int Pow2MaxBit = 26;
        public const int Pow2SaturateValue = 99_999_999;
        public const int DecimalSplit10000 = 10_000;
        public const int DinMode_NoChange = -1;

        /// <summary>
        /// Each DIN input has its own general value, for example #115 gives 22; any other number
        /// gives 0.
        /// </summary>
        public static int GetDinGeneralValue(int canonicalNo) => canonicalNo switch
        {
            113 => 20,
            114 => 21,
            115 => 22,
            116 => 23,
            _ => 0
        };

        /// <summary>
        /// If the "General" option (-1) is chosen and the register is 0, the input's general value
        /// is written, so #113 writes 20. If the register already holds something, false is
        /// returned with writeValue 0 and the caller writes nothing. Any other selection is written
        /// unchanged.
        /// </summary>
        public static bool TryResolveDinModeValueForWrite(
            int canonicalNo,
            int selectedValue,
            int currentRawValue,
            out int writeValue)
        {
            if (selectedValue == DinMode_NoChange)
            {
                if (currentRawValue == 0)
                {
                    writeValue = GetDinGeneralValue(canonicalNo);
                    return true;
                }

                writeValue = 0;
                return false;
            }

            writeValue = selectedValue;
            return true;
        }

        public static void NormalizeDinModeMutualExclusion(
            int changedCanonicalNo,
            ref int din1,
            ref int din2,
            ref int din3,
            ref int din4)
        {
            // Reads the value just set on the changed input. An unknown parameter number gives -1
            // and makes the method a no-op.
            var newValue = changedCanonicalNo switch
            {
                113 => din1,
                114 => din2,
                115 => din3,
                116 => din4,
                _ => DinMode_NoChange
            };

            // 0 is not cleared from the other inputs, so several inputs may have no function at
            // the same time.
            if (newValue == DinMode_NoChange || newValue == 0)
                return;

            // Clears any other input holding the same nonzero mode. For example, if #114 was set
            // to 5 while #116 also held 5, din4 becomes 0 and din2 keeps 5.
            if (changedCanonicalNo != 113 && din1 == newValue) din1 = 0;
            if (changedCanonicalNo != 114 && din2 == newValue) din2 = 0;
            if (changedCanonicalNo != 115 && din3 == newValue) din3 = 0;
            if (changedCanonicalNo != 116 && din4 == newValue) din4 = 0;
        }

        public static bool TryPow2BitFromValue(int value, out int bit)
        {
            bit = 0;
            if (value <= 0)
                return false;

            // A positive value is a power of two only when clearing its lowest set bit leaves
            // zero; 12 & 11 is 8, so 12 is rejected.
            if ((value & (value - 1)) != 0)
                return false;

            var computedBit = 0;
            var x = value;
            // Counts the right shifts until x reaches zero, which gives the bit index; for 64 this
            // is 6.
            while ((x >>= 1) != 0)
                computedBit++;

            // Bits above 26 are rejected, so 1 << 27 returns false with bit left at 0.
            if (computedBit > Pow2MaxBit)
                return false;

            bit = computedBit;
            return true;
        }

        public static void SplitDecimal10000(int value, out int hi, out int lo)
        {
            // Clamps to 0..99,999,999 first, so hi and lo always stay within 0..9999.
            if (value < 0) value = 0;
            if (value > Pow2SaturateValue) value = Pow2SaturateValue;

            // For example, 12,345,678 splits into hi 1234 and lo 5678.
            hi = value / DecimalSplit10000;
            lo = value % DecimalSplit10000;

            if (hi < 0) hi = 0;
            if (lo < 0) lo = 0;
            if (hi > 9999) hi = 9999;
            if (lo > 9999) lo = 9999;
        }

        public static bool IsSignedInt16Pair(in FirmwareVersion fw)
            => fw.Main >= 220;

        /// <summary>
        /// Splits the 32-bit pattern into two 16-bit halves. For bits -2 (0xFFFFFFFE), firmware
        /// below 220 gets 65535 and 65534, while 220 and later gets -1 and -2.
        /// </summary>
        public static void SplitInt32BitsToParamInt16Pair(int bits, in FirmwareVersion fw, out int paramHi, out int paramLo)
        {
            // unchecked keeps the narrowing casts truncating rather than throwing, even when the
            // project enables checked arithmetic.
            unchecked
            {
                var u = (uint)bits;
                var hi = (ushort)(u >> 16);
                var lo = (ushort)(u & 0xFFFF);

                if (!IsSignedInt16Pair(in fw))
                {
                    paramHi = hi;
                    paramLo = lo;
                    return;
                }

                paramHi = (short)hi;
                paramLo = (short)lo;
            }
        }

        public static int JoinParamInt16PairToInt32Bits(int paramHi, int paramLo, in FirmwareVersion fw)
        {
            unchecked
            {
                var signed = IsSignedInt16Pair(in fw);
                // Only the low 16 bits of each register value are kept, so -1 and 65535 both
                // become 0xFFFF. In signed mode, -1 and -2 rejoin to -2.
                var hi = signed ? (ushort)(short)paramHi : (ushort)paramHi;
                var lo = signed ? (ushort)(short)paramLo : (ushort)paramLo;
                return (int)(((uint)hi << 16) | lo);
            }
        }

        /// <summary>
        /// Always produces unsigned halves in 0..65535; -1 splits into 65535 and 65535.
        /// </summary>
        public static void SplitInt32ToParamUShortPair(int value, out int paramHi, out int paramLo)
        {
            unchecked
            {
                var u = (uint)value;
                paramHi = (ushort)(u >> 16);
                paramLo = (ushort)(u & 0xFFFF);
            }
        }

        /// <summary>
        /// This reverses SplitInt32ToParamUShortPair. With hi 1 and lo 0 it returns 65536, and with
        /// hi 0xFFFF it gives a negative int.
        /// </summary>
        public static int JoinParamUShortPairToInt32(int paramHi, int paramLo)
        {
            unchecked
            {
                var hi = (ushort)paramHi;
                var lo = (ushort)paramLo;
                return (int)(((uint)hi << 16) | lo);
            }
        }

        /// <summary>
        /// Stores the IEEE 754 bit pattern, not a scaled number. 1.0f is 0x3F800000, so hi is 16256
        /// and lo is 0.
        /// </summary>
        public static void SplitSingleToParamUShortPair(float value, out int paramHi, out int paramLo)
            => SplitInt32ToParamUShortPair(BitConverter.SingleToInt32Bits(value), out paramHi, out paramLo);

        /// <summary>
        /// Rebuilds the float from the same bit pattern, so a split followed by a join returns the
        /// identical value, NaN payloads included.
        /// </summary>
        public static float JoinParamUShortPairToSingle(int paramHi, int paramLo)
            => BitConverter.Int32BitsToSingle(JoinParamUShortPairToInt32(paramHi, paramLo));
    }
}
