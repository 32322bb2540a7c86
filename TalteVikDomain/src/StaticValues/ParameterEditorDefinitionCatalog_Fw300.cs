/*
 * Maps a driver parameter number, after ParameterSkipCatalog.ToCanonicalParamNo has put it in
 * canonical form for the scan context, to an editor definition that callers ask for through one
 * TryGet method per editor kind. Each TryGet method switches on the canonical number and either
 * returns a fixed definition or calls a builder. Builders read the firmware version (Main, Sub,
 * SubChar0), the developer-mode flag and the driver and high-interface model numbers from the
 * context to decide which options appear. Apart from the motor-model map, which is built once,
 * every definition is built anew on each request. When no editor of a kind serves a number, that
 * TryGet method returns false and a default result.
 */
using System.Collections.Generic;
using System.Linq;
using TalteVik.Domain.Language;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.StaticValues
{
    /// <summary>
    /// Static catalog that is never instantiated. The private definitions below are
    /// expression-bodied properties, so each access builds a new value with new option arrays, and
    /// callers never share one instance.
    /// </summary>
    public static class ParameterEditorDefinitionCatalog_Fw300
    {
        /// <summary>
        /// Radio-button editors for six canonical parameters; their option values are strings such
        /// as "0", not the integers used by combo options. On false, group is default, whose Title
        /// and Options are null, so callers must check the return value before reading it.
        /// </summary>
        public static bool TryGetRadioGroup(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out RadioGroup group)
        {
            // Apart from this mapping, none of the groups returned here depends on ctx.
            switch (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx))
            {
                // Canonical 2 is served here on every firmware; IsMc300AbsLinkedEditorTarget
                // separately marks 2 and 3 for the combos used from Main 400 onward, and choosing
                // between them is left to the caller.
                case 2:   group = AbsFormat_Radio;               return true;
                case 114: group = CurrentCmdDir_Radio;           return true;
                case 300: group = CommandPulseFormat_Radio;      return true;
                case 316: group = EncPosOutMode_Radio;           return true;
                case 317: group = EncPosOutBaud_Radio;           return true;
                case 900: group = ComBaud_Radio;                 return true;
                default:
                    group = default;
                    return false;
            }
        }

        /// <summary>
        /// Bit-field editors split one parameter value into groups chosen by Mask and Shift. On
        /// false, composite is default with null Title and Groups.
        /// </summary>
        public static bool TryGetBitFieldComposite(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out BitFieldComposite composite)
        {
            switch (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx))
            {
                // Built per call because the options for bits 3 to 5 depend on whether firmware
                // Main is 400 or later.
                case 0:   composite = BuildMotorSensorTypeBitFields(ctx);  return true;
                case 115: composite = DirectionAssign_BitFields;           return true;
                // Built per call because the number of groups depends on the version level or on
                // developer mode.
                case 400: composite = BuildAlarmSettingBitFields(ctx);     return true;
                default:
                    composite = default;
                    return false;
            }
        }

        /// <summary>
        /// Only canonical 902 has a check-box editor; each checked option contributes its own bit
        /// to the stored value.
        /// </summary>
        public static bool TryGetCheckGroup(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out CheckGroup group)
        {
            switch (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx))
            {
                case 902: group = GraphOutput_Checks; return true;
                default:  group = default;            return false;
            }
        }

        /// <summary>
        /// Combo editors. The canonical number is kept in a local because the digital-input builder
        /// needs to know which of 304 to 307 it is serving.
        /// </summary>
        public static bool TryGetComboGroup(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out ComboGroup group)
        {
            int canonicalNo = ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx);
            switch (canonicalNo)
            {
                case 17:
                    group = BuildDriverModelCombo(ctx);
                    return true;
                // Four digital-input mode parameters share one builder; the number passed on sets
                // the input index and decides whether output options may appear.
                case 304: case 305: case 306: case 307:
                    group = BuildDinModeCombo(canonicalNo, ctx);
                    return true;
                // Four analog monitor parameters get identical option lists, because the builder
                // never looks at which of 309 to 312 was asked for.
                case 309: case 310: case 311: case 312:
                    group = BuildAnalogMonitorCombo(ctx);
                    return true;
                default:
                    group = default;
                    return false;
            }
        }


        // 上位インタフェースが双方向バスタイプのプロファイルかをファームウェアバージョンで判定する。
        public static bool SupportsHighInterfaceBus(in ParameterSkipCatalog.ScanContext ctx)
        {
            var v = ctx.Firmware;
            // True for 301.00 only when SubChar0 is '@' or a character from 'N' onward, for any
            // 301 with Sub 1 or more, and for Main 302 or later. For example, 301.00 with 'M'
            // gives false, 301.00 with 'N' gives true, and 300.99 gives false.
            bool atLeast301L = (v.Main == 301 && ((v.Sub == 0 && (v.SubChar0 == '@' || v.SubChar0 >= 'N')) || v.Sub >= 1))
                             || (v.Main >= 302);
            return atLeast301L;
        }

        /// <summary>
        /// Only canonical 101 has an interface editor; its options depend on firmware, developer
        /// mode and AbcCoreInterfaceContext.IsEnabled as they stand at the moment of the call.
        /// </summary>
        public static bool TryGetInterfaceEditor(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out InterfaceEditor editor)
        {
            int canon = ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx);
            // Any other canonical number returns false before any option is built, so the version
            // checks in the builder run only for 101.
            if (canon != 101) { editor = default; return false; }

            editor = BuildHighInterfaceEditor(ctx);
            return true;
        }

        /// <summary>
        /// Additive editors express a parameter value as a sum of one choice per field. Both are
        /// built per call because parameter 100 reads developer mode and parameter 102 reads the
        /// firmware version.
        /// </summary>
        public static bool TryGetAdditiveComposite(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out AdditiveComposite composite)
        {
            switch (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx))
            {
                case 100: composite = BuildOperationModeAdditive(ctx);    return true;
                case 102: composite = BuildReturnToOriginAdditive(ctx);   return true;
                default:
                    composite = default;
                    return false;
            }
        }

        /// <summary>
        /// Canonical 1 gets the motor model editor, which pairs a series radio and a size radio
        /// with a map from the pair to the stored number.
        /// </summary>
        public static bool TryGetMotorModelEditor(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out MotorModelEditor editor)
        {
            if (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx) != 1)
            {
                editor = default;
                return false;
            }

            editor = MotorModelNo_Editor;
            return true;
        }

        /// <summary>
        /// Parameters 4 and 5 share the exponent range and saturation value but differ in
        /// ZeroBitMeansZero, so each has its own definition.
        /// </summary>
        public static bool TryGetPowerOfTwoEditor(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out PowerOfTwoEditor editor)
        {
            int canon = ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx);
            switch (canon)
            {
                case 4:
                    editor = PulsePow2_Editor_4;
                    return true;
                case 5:
                    editor = PulsePow2_Editor_5;
                    return true;
                default:
                    editor = default;
                    return false;
            }
        }

        /// <summary>
        /// Canonical 901 takes its value from a fixed list of sampling periods rather than from a
        /// free number.
        /// </summary>
        public static bool TryGetDiscreteNumericEditor(
            int paramNo,
            in ParameterSkipCatalog.ScanContext ctx,
            out DiscreteNumericEditor editor)
        {
            if (ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx) != 901)
            {
                editor = default;
                return false;
            }

            editor = SamplingMs_Numeric;
            return true;
        }

        // ======================================================================
        // MC300 (Fw400+) 絶対値エンコーダ format ⇔ frequency 連動コンボ。
        //   format: 0 = BiSS-C, 1 = SSI, 2 = ENDAT
        //   frequency: format 0 は BiSS-C、1 は SSI、2 は ENDAT のクロック候補。
        // ======================================================================

        public static bool IsMc300AbsLinkedEditorTarget(int paramNo, in ParameterSkipCatalog.ScanContext ctx)
        {
            int canon = ParameterSkipCatalog.ToCanonicalParamNo(paramNo, ctx);
            // True only from firmware Main 400 onward and only for canonical 2 and 3; below 400
            // both numbers fall through to the ordinary TryGet methods.
            return ctx.Firmware.Main >= 400 && (canon == 2 || canon == 3);
        }

        /// <summary>
        /// Returns a new combo on each call, because Mc300AbsFormat_Combo is an expression-bodied
        /// property.
        /// </summary>
        public static ComboGroup GetMc300AbsFormatCombo()
        {
            return Mc300AbsFormat_Combo;
        }

        /// <summary>CmdAbsFormat (param_no=2) の値に応じた param_no=3 の候補セットを返す。
        /// 未知の値は false を返す。</summary>
        public static bool TryGetMc300AbsFrequencyCombo(int absFormatValue, out ComboGroup group)
        {
            // Only format values 0, 1 and 2 have frequency sets. The format combo also offers 10
            // to 13, and for those this returns false with a default group, which leaves parameter
            // 3 without candidates.
            switch (absFormatValue)
            {
                case 0: group = Mc300AbsFrequency_BissC_Combo;  return true;
                case 1: group = Mc300AbsFrequency_Ssi_Combo;    return true;
                case 2: group = Mc300AbsFrequency_Endat_Combo;  return true;
                default:
                    group = default;
                    return false;
            }
        }

        /// <summary>
        /// Built once during static initialization, before any member of the class is first used,
        /// and shared by every MotorModelNo_Editor value. Keys compare by MotorModelKey value
        /// equality, so a newly made key with the same series and size finds the entry.
        /// </summary>
        private static readonly IReadOnlyDictionary<MotorModelKey, int> MotorModelNo_Map = BuildMotorModelMap();

        /// <summary>
        /// Format choice for canonical 2 with two values only. The combo used from Main 400 reuses
        /// the same two labels for 0 and 1 and adds 2 and 10 to 13.
        /// </summary>
        private static RadioGroup AbsFormat_Radio => new(
            ParameterInfo_Fw300.ParamEditor_AbsFormat_Title,
            new[]
            {
                new RadioOption(ParameterInfo_Fw300.ParamEditor_AbsFormat_Opt_BissC, "0"),
                new RadioOption(ParameterInfo_Fw300.ParamEditor_AbsFormat_Opt_Ssi,   "1"),
            });

        /// <summary>
        /// Values jump from 2 to 10, so a format value is not an index into this list; callers must
        /// match on Value.
        /// </summary>
        private static ComboGroup Mc300AbsFormat_Combo => new(
            ParameterInfo_Fw300.Common_Mc300AbsSettings_Option_Format_Title,
            new[]
            {
                new ComboOption(ParameterInfo_Fw300.ParamEditor_AbsFormat_Opt_BissC, 0, Visible: true),
                new ComboOption(ParameterInfo_Fw300.ParamEditor_AbsFormat_Opt_Ssi,   1, Visible: true),
                new ComboOption("ENDAT",                                              2, Visible: true),
                new ComboOption("RALREVAN-format",                                        10, Visible: true),
                new ComboOption("M-format",                                          11, Visible: true),
                new ComboOption("P-format",                                          12, Visible: true),
                new ComboOption("A-format",                                          13, Visible: true),
            });

        /// <summary>
        /// Each value is the label's clock in units of 100 kHz, rounded: 8.3 MHz is 83 and 299.4
        /// kHz is 3. Entries are listed from the highest frequency down.
        /// </summary>
        private static ComboGroup Mc300AbsFrequency_BissC_Combo => new(
            ParameterInfo_Fw300.Common_Mc300AbsSettings_Option_Frequency_Title,
            new[]
            {
                new ComboOption("10 MHz",                                            100, Visible: true),
                new ComboOption("8.3 MHz",                                            83, Visible: true),
                new ComboOption("4 MHz",                                              40, Visible: true),
                new ComboOption("2.5 MHz",                                            25, Visible: true),
                new ComboOption("1 MHz",                                              10, Visible: true),
                new ComboOption("400 kHz",                                             4, Visible: true),
                new ComboOption("299.4 kHz",                                           3, Visible: true),
                new ComboOption("200 kHz",                                             2, Visible: true),
                new ComboOption("100 kHz",                                             1, Visible: true),
            });

        /// <summary>
        /// Tops out at 20 (2 MHz); the five lower values are shared with the BissC set.
        /// </summary>
        private static ComboGroup Mc300AbsFrequency_Ssi_Combo => new(
            ParameterInfo_Fw300.Common_Mc300AbsSettings_Option_Frequency_Title,
            new[]
            {
                new ComboOption("2 MHz",                                              20, Visible: true),
                new ComboOption("1 MHz",                                              10, Visible: true),
                new ComboOption("400 kHz",                                             4, Visible: true),
                new ComboOption("299.4 kHz",                                           3, Visible: true),
                new ComboOption("200 kHz",                                             2, Visible: true),
                new ComboOption("100 kHz",                                             1, Visible: true),
            });

        /// <summary>
        /// 166 (16.6 MHz) is the only value above 100 in the three sets, and unlike the other two
        /// sets this one has no 3 (299.4 kHz).
        /// </summary>
        private static ComboGroup Mc300AbsFrequency_Endat_Combo => new(
            ParameterInfo_Fw300.Common_Mc300AbsSettings_Option_Frequency_Title,
            new[]
            {
                new ComboOption("16.6 MHz",                                          166, Visible: true),
                new ComboOption("8.3 MHz",                                            83, Visible: true),
                new ComboOption("4 MHz",                                              40, Visible: true),
                new ComboOption("2.5 MHz",                                            25, Visible: true),
                new ComboOption("1 MHz",                                              10, Visible: true),
                new ComboOption("400 kHz",                                             4, Visible: true),
                new ComboOption("200 kHz",                                             2, Visible: true),
                new ComboOption("100 kHz",                                             1, Visible: true),
            });

        /// <summary>
        /// Five groups cover bits 0 to 5 of parameter 0, and their masks do not overlap, so each
        /// group reads its own field. Example: raw 0x15 gives sensor type 1 value 1 (0x15 &amp;
        /// 0x03), sensor type 2 value 1 (bit 2), motor type 1 value 0, motor type 2 value 1 (bit 4)
        /// and commutation 0.
        /// </summary>
        private static BitFieldComposite BuildMotorSensorTypeBitFields(in ParameterSkipCatalog.ScanContext ctx)
        {
            // FW400 以降は bit3〜bit5 をそれぞれ単一候補（ブラシレスDC / 回転 / 正弦波）に絞る。
            bool supportsMotorTypeLinear = ctx.Firmware.Main >= 400;
            // From Main 400 onward, bits 3 to 5 each offer only value 0, so a raw value with one
            // of those bits set, such as 0x15 with bit 4, has no matching option in that group.
            return new BitFieldComposite
            (
                Title: ParameterInfo_Fw300.ParamEditor_MotorSensorType_Title,
                Groups: new[]
                {
                    new BitFieldGroup
                    (
                        Title: ParameterInfo_Fw300.ParamEditor_MotorSensorType_Group_SensorType1_Title,
                        Mask: 0x03,
                        Shift: 0,
                        Options: new[]
                        {
                            new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_SensorType1_Opt_Encoderless, 0, Visible: true),
                            new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_SensorType1_Opt_Incremental, 1, Visible: true),
                            new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_SensorType1_Opt_Absolute,    2, Visible: true),
                        }
                    ),
                    new BitFieldGroup
                    (
                        Title: ParameterInfo_Fw300.ParamEditor_MotorSensorType_Group_SensorType2_Title,
                        Mask: 0x04,
                        Shift: 2,
                        Options: new[]
                        {
                            new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_SensorType2_Opt_HallSensorless, 0, Visible: true),
                            new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_SensorType2_Opt_WithHallSensor,  1, Visible: true),
                        }
                    ),
                    new BitFieldGroup
                    (
                        Title: ParameterInfo_Fw300.ParamEditor_MotorSensorType_Group_MotorType1_Title,
                        Mask: 0x08,
                        Shift: 3,
                        Options: supportsMotorTypeLinear
                            ? new[]
                            {
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_MotorType1_Opt_BrushlessDc, 0, Visible: true),
                            }
                            : new[]
                            {
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_MotorType1_Opt_BrushlessDc, 0, Visible: true),
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_MotorType1_Opt_Dc,           1, Visible: true),
                            }
                    ),
                    new BitFieldGroup
                    (
                        Title: ParameterInfo_Fw300.ParamEditor_MotorSensorType_Group_MotorType2_Title,
                        Mask: 0x10,
                        Shift: 4,
                        Options: supportsMotorTypeLinear
                            ? new[]
                            {
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_MotorType2_Opt_Rotary, 0, Visible: true),
                            }
                            : new[]
                            {
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_MotorType2_Opt_Rotary, 0, Visible: true),
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_MotorType2_Opt_Linear, 1, Visible: true),
                            }
                    ),
                    new BitFieldGroup
                    (
                        Title: ParameterInfo_Fw300.ParamEditor_MotorSensorType_Group_Commutation_Title,
                        Mask: 0x20,
                        Shift: 5,
                        Options: supportsMotorTypeLinear
                            ? new[]
                            {
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_Commutation_Opt_Sine,   0, Visible: true),
                            }
                            : new[]
                            {
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_Commutation_Opt_Sine,   0, Visible: true),
                                new ComboOption(ParameterInfo_Fw300.ParamEditor_MotorSensorType_Commutation_Opt_Square, 1, Visible: true),
                            }
                    )
                }
            );
        }

        /// <summary>
        /// Series radio values are strings that match the Series field of MotorModelKey, and size
        /// values match its Size field, so the two selections together form the key into Map. The
        /// "-1" series entry has no key in the map; NoDataValue 0xFFFF (65535) is carried
        /// alongside.
        /// </summary>
        private static MotorModelEditor MotorModelNo_Editor => new(
            Title: ParameterInfo_Fw300.ParamEditor_MotorModelNo_Title,
            Series: new RadioGroup(
                Title: ParameterInfo_Fw300.ParamEditor_MotorModelNo_Series_Title,
                Options: new[]
                {
                    new RadioOption("MDS-13",            "13"),
                    new RadioOption("MDS-20",            "20"),
                    new RadioOption("MDH-20",            "21"),
                    new RadioOption("MDS-30",            "30"),
                    new RadioOption("MDH-30",            "31"),
                    new RadioOption("MDS-40",            "40"),
                    new RadioOption("MDH-40",            "41"),
                    new RadioOption("MDH(12)-40",        "42"),
                    new RadioOption("MDH-60",            "60"),
                    new RadioOption("MDH-70",            "70"),
                    new RadioOption("MDH-100",           "100"),
                    new RadioOption("MRS-70",            "170"),
                    new RadioOption(ParameterInfo_Fw300.ParamEditor_MotorModelNo_Opt_NoData, "-1"),
                }),
            Size: new RadioGroup(
                Title: ParameterInfo_Fw300.ParamEditor_MotorModelNo_Size_Title,
                Options: new[]
                {
                    new RadioOption("06", "6"),
                    new RadioOption("12", "12"),
                    new RadioOption("18", "18"),
                    new RadioOption("36", "36"),
                    new RadioOption("44", "44"),
                    new RadioOption("56", "56"),
                }),
            Map: MotorModelNo_Map,
            NoDataValue: 0xFFFF
        );

        /// <summary>
        /// Assigns consecutive numbers 0 to 35. Each of the first eleven series takes sizes 6, 12
        /// and 18, series 100 adds size 36, and series 170 has only sizes 44 and 56. Pairs that are
        /// not listed, such as series 13 with size 44, have no entry.
        /// </summary>
        private static IReadOnlyDictionary<MotorModelKey, int> BuildMotorModelMap()
        {
            return new Dictionary<MotorModelKey, int>
            {
                [new MotorModelKey(13,  6)] =  0, // MDS-13-06
                [new MotorModelKey(13, 12)] =  1, // MDS-13-12
                [new MotorModelKey(13, 18)] =  2, // MDS-13-18
                [new MotorModelKey(20,  6)] =  3, // MDS-20-06
                [new MotorModelKey(20, 12)] =  4, // MDS-20-12
                [new MotorModelKey(20, 18)] =  5, // MDS-20-18
                [new MotorModelKey(21,  6)] =  6, // MDH-20-06
                [new MotorModelKey(21, 12)] =  7, // MDH-20-12
                [new MotorModelKey(21, 18)] =  8, // MDH-20-18
                [new MotorModelKey(30,  6)] =  9, // MDS-30-06
                [new MotorModelKey(30, 12)] = 10, // MDS-30-12
                [new MotorModelKey(30, 18)] = 11, // MDS-30-18
                [new MotorModelKey(31,  6)] = 12, // MDH-30-06
                [new MotorModelKey(31, 12)] = 13, // MDH-30-12
                [new MotorModelKey(31, 18)] = 14, // MDH-30-18
                [new MotorModelKey(40,  6)] = 15, // MDS-40-06
                [new MotorModelKey(40, 12)] = 16, // MDS-40-12
                [new MotorModelKey(40, 18)] = 17, // MDS-40-18
                [new MotorModelKey(41,  6)] = 18, // MDH-40-06
                [new MotorModelKey(41, 12)] = 19, // MDH-40-12
                [new MotorModelKey(41, 18)] = 20, // MDH-40-18
                [new MotorModelKey(42,  6)] = 21, // MDH(12)-40-06
                [new MotorModelKey(42, 12)] = 22, // MDH(12)-40-12
                [new MotorModelKey(42, 18)] = 23, // MDH(12)-40-18
                [new MotorModelKey(60,  6)] = 24, // MDH-60-06
                [new MotorModelKey(60, 12)] = 25, // MDH-60-12
                [new MotorModelKey(60, 18)] = 26, // MDH-60-18
                [new MotorModelKey(70,  6)] = 27, // MDH-70-06
                [new MotorModelKey(70, 12)] = 28, // MDH-70-12
                [new MotorModelKey(70, 18)] = 29, // MDH-70-18
                [new MotorModelKey(100,  6)] = 30, // MDH-100-06
                [new MotorModelKey(100, 12)] = 31, // MDH-100-12
                [new MotorModelKey(100, 18)] = 32, // MDH-100-18
                [new MotorModelKey(100, 36)] = 33, // MDH-100-36
                [new MotorModelKey(170, 44)] = 34, // MRS-70-44
                [new MotorModelKey(170, 56)] = 35, // MRS-70-56
            };
        }

        /// <summary>
        /// Exponent range 0 to 26: 2^26 is 67,108,864, which is below SaturateValue 99,999,999,
        /// while 2^27 (134,217,728) would exceed it.
        /// </summary>
        private static PowerOfTwoEditor PulsePow2_Editor_4 => new(
            Title: ParameterInfo_Fw300.ParamEditor_PulsePow2_4_Title,
            MinBit: 0,
            MaxBit: 26,
            SaturateValue: 99_999_999,
            ZeroBitMeansZero: true
        );

        /// <summary>
        /// Same range and saturation as parameter 4; only ZeroBitMeansZero differs, and it is false
        /// here.
        /// </summary>
        private static PowerOfTwoEditor PulsePow2_Editor_5 => new(
            Title: ParameterInfo_Fw300.ParamEditor_PulsePow2_5_Title,
            MinBit: 0,
            MaxBit: 26,
            SaturateValue: 99_999_999,
            ZeroBitMeansZero: false
        );

        /// <summary>
        /// Wraps the option list with the parameter-17 title; the list depends on ctx only through
        /// the developer-mode flag.
        /// </summary>
        private static ComboGroup BuildDriverModelCombo(in ParameterSkipCatalog.ScanContext ctx)
        {
            return new ComboGroup(
                ParameterInfo_Fw300.ParamEditor_DriverModel_Title,
                GetDriverModelComboOptions(ctx));
        }

        /// <summary>
        /// All six models are always returned. Developer-only entries stay in the list but are
        /// marked invisible, so the list length and order do not change with the mode, unlike the
        /// digital-input list, where developer options are added or left out.
        /// </summary>
        private static IReadOnlyList<ComboOption> GetDriverModelComboOptions(in ParameterSkipCatalog.ScanContext ctx)
        {
            // Static local function, so it captures nothing from ctx; it casts the enum member to
            // int for the display-name lookup.
            static string Name(DefList.DriverModelNo model) =>
                DriverModelCatalog.GetDriverModelDisplayName((int)model, "Unknown");

            // Stored values do not follow list order: 10, 11, 12, 1000, 1001, 20. Value 11 is the
            // driver model number that BuildDinModeCombo checks before it offers digital-output
            // modes.
            return new[]
            {
                new ComboOption(Name(DefList.DriverModelNo.MC_200_7220),         10,   Visible: true),
                new ComboOption(Name(DefList.DriverModelNo.MC_200C_6018),        11,   Visible: true),
                new ComboOption(Name(DefList.DriverModelNo.MC_210C_6018),        12,   Visible: ctx.IsDeveloperMode),
                new ComboOption(Name(DefList.DriverModelNo.MC_200_4010_FENRAREL),     1000, Visible: ctx.IsDeveloperMode),
                new ComboOption(Name(DefList.DriverModelNo.MC_200C3_0503_MELRILIX),   1001, Visible: ctx.IsDeveloperMode),
                new ComboOption(Name(DefList.DriverModelNo.MC_300_7220),         20,   Visible: true),
            };
        }

        private static AdditiveComposite BuildOperationModeAdditive(in ParameterSkipCatalog.ScanContext ctx)
        {
            // The two fields use different decimal places: control method takes the ones digit and
            // command source the tens. Example: speed (1) plus the external source (30) gives 31.
            // TwoColumnSplitIndex is null here, unlike parameter 102.
            return new AdditiveComposite(
                Title: ParameterInfo_Fw300.ParamEditor_OperationMode_Title,
                Fields: new[]
                {
                    new AdditiveField(
                        Title: ParameterInfo_Fw300.ParamEditor_OperationMode_Field_ControlMethod_Title,
                        Options: GetOperationModeControlMethodOptions()),
                    new AdditiveField(
                        Title: ParameterInfo_Fw300.ParamEditor_OperationMode_Field_CommandSource_Title,
                        Options: GetOperationModeCommandSourceOptions(ctx))
                },
                TwoColumnSplitIndex: null);
        }

        /// <summary>
        /// OperationMode (param_no=100) [制御方式] フィールドのオプション群。
        /// </summary>
        public static IReadOnlyList<ComboOption> GetOperationModeControlMethodOptions()
        {
            // Values 0 to 2 stay within the ones digit, which leaves the tens digit free for the
            // command source field.
            return new[]
            {
                new ComboOption(ParameterInfo_Fw300.ParamEditor_ControlMethod_Position, 0, Visible: true),
                new ComboOption(ParameterInfo_Fw300.ParamEditor_ControlMethod_Speed,    1, Visible: true),
                new ComboOption(ParameterInfo_Fw300.ParamEditor_ControlMethod_Current,  2, Visible: true),
            };
        }

        /// <summary>
        /// OperationMode (param_no=100) [指令元設定] フィールドのオプション群。
        ///   - InternalProg 系 (10/20) は開発者モードでのみ候補化
        /// </summary>
        public static IReadOnlyList<ComboOption> GetOperationModeCommandSourceOptions(in ParameterSkipCatalog.ScanContext ctx)
        {
            // Values are multiples of ten. Outside developer mode the two internal-program sources
            // stay in the list with Visible false, so option positions are the same in both modes.
            return new[]
            {
                new ComboOption(ParameterInfo_Fw300.ParamEditor_CommandSource_InternalUsb,            0,  Visible: true),
                new ComboOption(ParameterInfo_Fw300.ParamEditor_CommandSource_InternalProg_InternalTrigger, 10, Visible: ctx.IsDeveloperMode),
                new ComboOption(ParameterInfo_Fw300.ParamEditor_CommandSource_InternalProg_ExternalTrigger, 20, Visible: ctx.IsDeveloperMode),
                new ComboOption(ParameterInfo_Fw300.ParamEditor_CommandSource_External,              30, Visible: true),
            };
        }

        /// <summary>
        /// Joins the option list with the title and the bus toggle label.
        /// AbcCoreInterfaceContext.IsEnabled is read while the list is built, so a later change to
        /// it does not alter an editor that has already been returned.
        /// </summary>
        private static InterfaceEditor BuildHighInterfaceEditor(in ParameterSkipCatalog.ScanContext ctx)
        {
            string title = ParameterInfo_Fw300.ParamEditor_HighInterface_Title;
            string toggle = ParameterInfo_Fw300.ParamEditor_HighInterface_BusToggle;
            return new InterfaceEditor(title, GetHighInterfaceOptions(ctx), toggle);
        }

        /// <summary>
        /// Each option carries two numbers, ValueSingle and ValueMulti. Once atLeast301L holds,
        /// several of them move to other values; for example, the ShortSpi_Pos ValueMulti becomes
        /// 15 instead of 5.
        /// </summary>
        private static IReadOnlyList<InterfaceOption> GetHighInterfaceOptions(in ParameterSkipCatalog.ScanContext ctx)
        {
            var v = ctx.Firmware;
            // Repeats the test in SupportsHighInterfaceBus inline; a change to one must be copied
            // to the other, or the two will disagree for the same firmware.
            bool atLeast301L = (v.Main == 301 && ((v.Sub == 0 && (v.SubChar0 == '@' || v.SubChar0 >= 'N')) || v.Sub >= 1))
                             || (v.Main >= 302);
            // Met from 300.03 with '@' or a character from 'A' onward, from 300.04, and from Main
            // 301. For example, 300.03 with 'A' passes and 300.02 with 'Z' fails.
            bool supportsV3 = (v.Main == 300 && ((v.Sub == 3 && (v.SubChar0 == '@' || v.SubChar0 >= 'A')) || v.Sub >= 4))
                            || (v.Main >= 301);
            // Same form as supportsV3 but starting at 'B', so 300.03 with 'A' enables the speed
            // entry but not the position entry.
            bool supportsPosition = (v.Main == 300 && ((v.Sub == 3 && (v.SubChar0 == '@' || v.SubChar0 >= 'B')) || v.Sub >= 4))
                                || (v.Main >= 301);
            // Met from 301.01 with '@' or 'A' onward, from 301.02, and from Main 302. Whenever it
            // holds, atLeast301L holds too, so the fixed 200 used below matches what the developer
            // list gives the same firmware.
            bool supportsEtherCat = (v.Main == 301 && ((v.Sub == 1 && (v.SubChar0 == '@' || v.SubChar0 >= 'A')) || v.Sub >= 2))
                                  || (v.Main >= 302);
            bool abcCoreAvailable = AbcCoreInterfaceContext.IsEnabled;

            // Outside developer mode the list follows the version flags; in developer mode every
            // option is returned, whatever the version or AbcCore state.
            if (!ctx.IsDeveloperMode)
            {
                // Capacity 6 is only a starting size, since with every flag true the list holds
                // seven entries. Example, 300.03 with 'A' and AbcCore off: UsbOther (0, 0),
                // DigitalIo (1, 1), ShortSpi_Spd (6, 6), ShortSpi_Cur (7, 7).
                var list = new List<InterfaceOption>(6)
                {
                    new(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_UsbOther,             0,  0),
                    new(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_DigitalIo,            1,  1),
                };
                if (supportsPosition)
                {
                    // The position entry keeps ValueSingle 5 and takes ValueMulti 15 once
                    // atLeast301L holds.
                    list.Add(new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_ShortSpi_Pos, 5, atLeast301L ? 15 : 5));
                }
                if (supportsV3)
                {
                    list.Add(new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_ShortSpi_Spd, 6, atLeast301L ? 16 : 6));
                }
                // The current entry is added for every firmware; only its ValueMulti changes, from
                // 7 to 17.
                list.Add(new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_ShortSpi_Cur,             7,   atLeast301L ? 17 : 7));
                if (supportsEtherCat)
                {
                    list.Add(new InterfaceOption(AppText.DriverIf_Profile_EtherCat, 200, 200));
                }
                if (abcCoreAvailable)
                {
                    // Both numbers are 100 once atLeast301L holds and 128 before. Example: 301.01
                    // with 'A' and AbcCore enabled ends the list with EtherCat (200, 200) and
                    // AbcCore (100, 100).
                    list.Add(new InterfaceOption(AppText.DriverIf_Profile_AbcCore,  atLeast301L ? 100 : 128,  atLeast301L ? 100 : 128));
                }
                // ToArray copies the entries, so the returned list has a fixed length and is no
                // longer the builder's List.
                return list.ToArray();
            }

            // The developer list has fifteen entries in a fixed order, and only the numbers change
            // with atLeast301L. For example, Spi is 40 once atLeast301L holds and 10 before, while
            // CcLink through Bluetooth keep 1200 to 1500 on every firmware.
            return new[]
            {
                new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_UsbOther,             0,  0),
                new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_DigitalIo,            1,  1),
                new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_ShortSpi_Pos,         5,  atLeast301L ? 15 : 5),
                new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_ShortSpi_Spd,         6,  atLeast301L ? 16 : 6),
                new InterfaceOption(ParameterInfo_Fw300.ParamEditor_HighInterface_Opt_ShortSpi_Cur,             7,   atLeast301L ? 17 : 7),
                new InterfaceOption(AppText.DriverIf_Profile_Spi,                                           atLeast301L ? 40 : 10,  atLeast301L ? 40 : 10),
                new InterfaceOption(AppText.DriverIf_Profile_Ethernet,                                      atLeast301L ? 50 : 20,  atLeast301L ? 50 : 20),
                new InterfaceOption(AppText.DriverIf_Profile_Can,                                           atLeast301L ? 60 : 25,  atLeast301L ? 60 : 25),
                new InterfaceOption(AppText.DriverIf_Profile_AbcCore,                                       atLeast301L ? 100 : 128, atLeast301L ? 100 : 128),
                new InterfaceOption(AppText.DriverIf_Profile_EtherCat,                                    atLeast301L ? 200 : 1000,  atLeast301L ? 200 : 1000),
                new InterfaceOption(AppText.DriverIf_Profile_Mechatrolink3,                               atLeast301L ? 220 : 1100,  atLeast301L ? 220 : 1100),
                new InterfaceOption(AppText.DriverIf_Profile_CcLink,                                      1200,  1200),
                new InterfaceOption(AppText.DriverIf_Profile_EtherNetIp,                                  1300,  1300),
                new InterfaceOption(AppText.DriverIf_Profile_Profibus,                                    1400,  1400),
                new InterfaceOption(AppText.DriverIf_Profile_Bluetooth,                                   1500,  1500),
            };
        }

        /// <summary>
        /// The fields use separate decimal places: stop method the ones digit, external sensor the
        /// hundreds and tens, hard-stop detection the thousands, start direction the ten-thousands,
        /// and post-homing the hundred-thousands and millions. Example: Z phase 1 + sensor 110 +
        /// hard stop by current 1000 + CCW 10000 = 11111.
        /// </summary>
        private static AdditiveComposite BuildReturnToOriginAdditive(in ParameterSkipCatalog.ScanContext ctx)
        {
            var v = ctx.Firmware;
            // The post-homing field appears from 301.00 only when SubChar0 is exactly '@' (no
            // letter qualifies there), from 301.01, and from Main 302.
            bool fw310After = (v.Main == 301 && ((v.Sub == 0 && v.SubChar0 == '@') || v.Sub >= 1)) || v.Main >= 302;
            // Same pattern one step higher. Main 302 already makes fw310After true, so the CCW
            // offset is only ever added inside a post-homing field that exists.
            bool fw320After = (v.Main == 302 && ((v.Sub == 0 && v.SubChar0 == '@') || v.Sub >= 1)) || v.Main >= 303;

            // Four fields always, and a fifth when fw310After holds.
            var fields = new List<AdditiveField>(5);
            fields.Add(new AdditiveField(
                ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_Field_StopMethod_Title,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_StopMethod_ExternalSensor, 0, Visible: true),
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_StopMethod_ZPhase,         1, Visible: true),
                }));
            fields.Add(new AdditiveField(
                ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_Field_ExternalSensor_Title,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_ExternalSensor_None,              0,   Visible: true),
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_ExternalSensor_LsfLsrLso_FwdAfterDetect, 100, Visible: true),
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_ExternalSensor_LsfLsrLso_RevAfterDetect, 110, Visible: true),
                }));
            // Start direction is the ten-thousands digit: CW adds nothing and CCW adds 10000.
            fields.Add(new AdditiveField(
                ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_Field_StartDirection_Title,
                new[]
                {
                    new ComboOption(AppText.Common_CW,          0,     Visible: true),
                    new ComboOption(AppText.Common_CCW,         10000, Visible: true),
                }));
            // Hard-stop detection is the thousands digit: 0, 1000 or 2000.
            fields.Add(new AdditiveField(
                ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_Field_HardStopDetect_Title,
                new[]
                {
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_HardStopDetect_None,               0,    Visible: true),
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_HardStopDetect_ByCurrent,          1000, Visible: true),
                    new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_HardStopDetect_ByPositionError,    2000, Visible: true),
                }));
            if (fw310After)
            {
                // Before fw320After this field offers only 0 and the CW offset 100000. From then
                // on 1100000 is added, which sets the millions digit as well as the
                // hundred-thousands.
                var opts = new List<ComboOption>(3)
                {
                    new(AppText.Common_None,                                                    0,        Visible: true),
                    new(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_PostHoming_PulseOffset_Cw,  100000, Visible: true),
                };
                if (fw320After)
                {
                    opts.Add(new ComboOption(ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_PostHoming_PulseOffset_Ccw, 1100000, Visible: true));
                }
                fields.Add(new AdditiveField(
                    ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_Field_PostHoming_Title,
                    opts.ToArray()));
            }

            // TwoColumnSplitIndex 3 is passed whether the list has four or five fields.
            return new AdditiveComposite(
                Title: ParameterInfo_Fw300.ParamEditor_ReturnToOrigin_Title,
                Fields: fields.ToArray(),
                TwoColumnSplitIndex: 3);
        }



        /// <summary>
        /// Canonical 114 has two string values, "0" for the CW label and "1" for the CCW label.
        /// </summary>
        private static RadioGroup CurrentCmdDir_Radio => new(
            ParameterInfo_Fw300.ParamEditor_CurrentCmdDir_Title,
            new[]
            {
                new RadioOption(ParameterInfo_Fw300.ParamEditor_CurrentCmdDir_Opt_Cw_Normal,    "0"),
                new RadioOption(ParameterInfo_Fw300.ParamEditor_CurrentCmdDir_Opt_Ccw_Reverse,  "1"),
            });

        /// <summary>
        /// Bit 0 (command) and bit 1 (encoder) are independent: value 3 reverses both groups, and
        /// value 2 reverses only the encoder group.
        /// </summary>
        private static BitFieldComposite DirectionAssign_BitFields => new(
            Title: ParameterInfo_Fw300.ParamEditor_DirectionAssign_Title,
            Groups: new[]
            {
                new BitFieldGroup(
                    Title: ParameterInfo_Fw300.ParamEditor_DirectionAssign_Group_CommandBit0_Title,
                    Mask: 0x01, Shift: 0,
                    Options: new[]
                    {
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_DirectionAssign_Opt_Cw_Normal,   0, Visible: true),
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_DirectionAssign_Opt_Ccw_Reverse, 1, Visible: true),
                    }),
                new BitFieldGroup(
                    Title: ParameterInfo_Fw300.ParamEditor_DirectionAssign_Group_EncoderBit1_Title,
                    Mask: 0x02, Shift: 1,
                    Options: new[]
                    {
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_DirectionAssign_Opt_Cw_Normal,   0, Visible: true),
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_DirectionAssign_Opt_Ccw_Reverse, 1, Visible: true),
                    }),
            });

        /// <summary>
        /// Three pulse formats with values "0" to "2" for canonical 300.
        /// </summary>
        private static RadioGroup CommandPulseFormat_Radio => new(
            ParameterInfo_Fw300.ParamEditor_CommandPulseFormat_Title,
            new[]
            {
                new RadioOption(ParameterInfo_Fw300.ParamEditor_CommandPulseFormat_Opt_PulseDirection, "0"),
                new RadioOption(ParameterInfo_Fw300.ParamEditor_CommandPulseFormat_Opt_CwCcw,          "1"),
                new RadioOption(ParameterInfo_Fw300.ParamEditor_CommandPulseFormat_Opt_PhaseAB,        "2"),
            });

        /// <summary>
        /// Builds the option list for digital-input parameters 304 to 307. Fourteen base options
        /// are always present; developer mode, firmware flags, the high-interface model and the
        /// driver model add more.
        /// </summary>
        private static ComboGroup BuildDinModeCombo(int canonicalNo, in ParameterSkipCatalog.ScanContext ctx)
        {
            // Example: 305 gives input 2 and 307 gives input 4.
            int dinNo = canonicalNo - 303; // 1..4
            // TryGetComboGroup passes only 304 to 307, so the fallback to 1 is never reached from
            // there.
            if (dinNo < 1 || dinNo > 4) dinNo = 1;

            var v = ctx.Firmware;
            // Decides only the label for value 10: from 300.03 with 'K' or '@', from 300.04, or
            // from Main 301 it shows REFDIR, and before that TRQDIR; the value stays 10 either
            // way.
            bool supportsV3 = (v.Main == 300 && ((v.Sub == 3 && (v.SubChar0 == '@' || v.SubChar0 >= 'K')) || v.Sub >= 4))
                            || (v.Main >= 301);
            // Met from 302.03 with SubChar0 'D' or later ('@' does not qualify here), from 302.04,
            // or from Main 303. It gates values 15 to 17 and every option after them.
            bool supportsDin = (v.Main == 302 && ((v.Sub == 3 && v.SubChar0 >= 'D') || v.Sub >= 4))
                             || (v.Main >= 303);
            // Met from 302.05 or Main 303, with no test on the suffix character.
            bool supportsDout = (v.Main == 302 && v.Sub >= 5) || (v.Main >= 303);

            // Model numbers 5, 6, 7, 15, 16 and 17 are exactly the ShortSpi ValueSingle numbers
            // and their ValueMulti numbers once atLeast301L holds, in the interface editor.
            bool supportsShortSpiHighIf = IsShortSpiHighIf(ctx.HighInterfaceModelNo);
            // Needs driver model 11, input 1 to 3, and firmware that is 302.04 with '@', 302.05 or
            // later, or Main 303 or later. Example: model 11 on 302.04 with 'A' fails the version
            // part.
            bool supportsDoutByModel = ctx.DriverModelNo == 11 && dinNo <= 3
                                       && ((v.Main == 302 && ((v.Sub == 4 && v.SubChar0 == '@') || v.Sub >= 5)) || v.Main >= 303);
            // General uses -1 and is listed second, so values are not list positions and callers
            // must match on Value.
            var opts = new List<ComboOption>(32)
            {
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_Unknown,        0,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_General,            -1,   Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SMODE,        1,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TMODE,        2,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HOME,         3,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_ZERO,         4,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_HARDSTOP,     5,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SOFTSTOP,     6,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSF,          7,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSR,          8,    Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_LSO,          9,    Visible: true),
                new(supportsV3
                      ? ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_REFDIR
                      : ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_TRQDIR,    10,   Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_CGAIN2,      11,   Visible: true),
                new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_CGAIN3,      12,   Visible: true),
            };
            // Developer options 13 and 14 are added rather than hidden, so outside developer mode
            // the later options move up the list while keeping their values.
            if (ctx.IsDeveloperMode)
            {
                opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_JOGCW,  13,   Visible: true));
                opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_JOGCCW, 14,   Visible: true));
            }
            // Everything below sits inside supportsDin, so SYNC and the output modes never appear
            // before 302.03 with 'D', even when their own conditions hold.
            if (supportsDin)
            {
                opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_CNTCLR, 15,   Visible: true));
                opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_ALMRST, 16,   Visible: true));
                opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SVON,   17,   Visible: true));
                // SYNC (18) needs either firmware 302.05 or later, or a short-SPI high interface.
                if (supportsDout || supportsShortSpiHighIf)
                {
                    opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DIN_SYNC,   18,   Visible: true));
                }
                // Values 500 to 502 appear only for 304 to 306, because input 4 (307) fails both
                // supportsDoutByModel and this check.
                if (supportsDoutByModel && canonicalNo != 307)
                {
                    opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DOUT_RDY,   500,  Visible: true));
                    opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DOUT_ALM,   501,  Visible: true));
                    opts.Add(new(ParameterInfo_Fw300.ParamEditor_DinMode_Opt_DOUT_INPOS, 502,  Visible: true));
                }
            }
            // Full example: model 11 on 302.05 outside developer mode, parameter 304, gives the
            // fourteen base options, then 15 to 18, then 500 to 502, twenty-one options in all.
            return new ComboGroup(ParameterInfo_Fw300.ParamEditor_DinMode_Title, opts.ToArray());
        }

        /// <summary>
        /// Membership test on the high-interface model number; any other value, including 0 and 1,
        /// returns false.
        /// </summary>
        private static bool IsShortSpiHighIf(int v) =>
            v == 5 || v == 6 || v == 7 || v == 15 || v == 16 || v == 17;

        /// <summary>
        /// List order is display order, not value order: 4, 5, 0, 1, 2, 6, 3, 7, 8 when every flag
        /// holds.
        /// </summary>
        private static ComboGroup BuildAnalogMonitorCombo(in ParameterSkipCatalog.ScanContext ctx)
        {
            var v = ctx.Firmware;
            // Met from 300.03 with 'H' or '@', from 300.04, or from Main 301; it adds values 4, 5
            // and 6.
            bool supportsEncMode = (v.Main == 300 && ((v.Sub == 3 && (v.SubChar0 == '@' || v.SubChar0 >= 'H')) || v.Sub >= 4))
                                 || (v.Main >= 301);
            // Met from 302.00 only with '@', from 302.01, or from Main 303; it adds 7 and 8 at the
            // end of the list.
            bool supportsAbsError = (v.Main == 302 && ((v.Sub == 0 && v.SubChar0 == '@') || v.Sub >= 1))
                                  || (v.Main >= 303);
            // Capacity 9 is the largest possible count; older firmware gets only 0, 1, 2 and 3.
            var opts = new List<ComboOption>(9);
            if (supportsEncMode)
            {
                opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CommandPos,         4, Visible: true));
                opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CurrentPos_Encoder, 5, Visible: true));
            }
            opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_PositionError,         0, Visible: true));
            opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CommandSpeed,          1, Visible: true));
            opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CurrentSpeed_Motor,  2, Visible: true));
            if (supportsEncMode)
            {
                opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CommandCurrent,          6, Visible: true));
            }
            opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CurrentCurrent,          3, Visible: true));
            if (supportsAbsError)
            {
                opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CommandCurrent_Abs,     7, Visible: true));
                opts.Add(new ComboOption(ParameterInfo_Fw300.ParamSignal_CurrentCurrent_Abs,     8, Visible: true));
            }

            return new ComboGroup(ParameterInfo_Fw300.ParamEditor_AnalogMonitor_Title, opts.ToArray());
        }

        private static RadioGroup EncPosOutMode_Radio => new(
            ParameterInfo_Fw300.ParamEditor_EncPosOutMode_Title,
            new[]
            {
                new RadioOption(ParameterInfo_Fw300.ParamEditor_EncPosOutMode_Opt_Ascii,  "0"),
                new RadioOption(ParameterInfo_Fw300.ParamEditor_EncPosOutMode_Opt_Binary, "1"),
            });

        /// <summary>
        /// Values are the indexes "0" to "4", not the rates. ComBaud_Radio repeats the same list
        /// for canonical 900 as a separate instance.
        /// </summary>
        private static RadioGroup EncPosOutBaud_Radio => new(
            ParameterInfo_Fw300.ParamEditor_EncPosOutBaud_Title,
            new[]
            {
                new RadioOption("9600bps",   "0"),
                new RadioOption("19200bps",  "1"),
                new RadioOption("38400bps",  "2"),
                new RadioOption("57600bps",  "3"),
                new RadioOption("115200bps", "4"),
            });

        // ======================================================================
        // 400 (アラーム設定)
        // ======================================================================

        // 返り値: 2 以上で bit3、3 で bit4〜bit6 を追加する段階数。
        private static int GetAlarmSettingDrvVer(in ParameterSkipCatalog.ScanContext ctx)
        {
            var v = ctx.Firmware;
            // Packs the version into one ordered integer: Main times 10000, plus Sub times 100,
            // plus the suffix character code, where '\0' and '@' count as 0. Example: 302.04 with
            // 'A' (65) gives 3020465. Uppercase codes 65 to 90 fit in the two low digits.
            int drvVer = v.Main * 10000 + v.Sub * 100 + (v.SubChar0 == '\0' || v.SubChar0 == '@' ? 0 : v.SubChar0);
            // 302.04 with 'A' or anything later reaches level 3; 302.05 with '@' gives 3020500,
            // which also qualifies.
            if (drvVer >= 3020465) return 3;
            // 302.03 with 'D' (68) gives 3020368, the start of level 2; this is the same point
            // where supportsDin turns on in BuildDinModeCombo.
            if (drvVer >= 3020368) return 2;
            // Level 1 covers exactly 300.03 with '@' or no suffix (3000300), plus everything from
            // 300.03 with 'K' (3000375) up to level 2; 300.03 with 'A' to 'J' falls to 0. The
            // builder tests only for 2 and 3, so levels 0 and 1 give the same three groups.
            if (drvVer == 3000300 || drvVer >= 3000375) return 1;
            return 0;
        }

        /// <summary>
        /// Bit fields of alarm parameter 400: bits 0 to 2 are always present, bit 3 is added from
        /// level 2, and bits 4 to 6 from level 3. Example, raw 0x4B: bits 0, 1 and 3 are 1, bit 4
        /// is 0, and the two-bit field (0x4B &amp; 0x60) &gt;&gt; 5 is 2.
        /// </summary>
        private static BitFieldComposite BuildAlarmSettingBitFields(in ParameterSkipCatalog.ScanContext ctx)
        {
            // 開発者モードはバージョンに依存せず全ビットを編集する
            int drvVer = ctx.IsDeveloperMode ? 3 : GetAlarmSettingDrvVer(ctx);

            // Capacity 6 is the largest possible number of groups.
            var groups = new List<BitFieldGroup>(6)
            {
                new BitFieldGroup(
                    Title:  ParameterInfo_Fw300.ParamEditor_AlarmSetting_Group_InposAlm,
                    Mask:   0x01, Shift: 0,
                    Options: new[]
                    {
                        new ComboOption(AppText.Common_Alarm,      0, Visible: true),
                        new ComboOption(AppText.Common_LimitAlarm, 1, Visible: true),
                    }),
                new BitFieldGroup(
                    Title:  ParameterInfo_Fw300.ParamEditor_AlarmSetting_Group_OscAlm,
                    Mask:   0x02, Shift: 1,
                    Options: new[]
                    {
                        new ComboOption(AppText.Common_Alarm,      0, Visible: true),
                        new ComboOption(AppText.Common_LimitAlarm, 1, Visible: true),
                    }),
                new BitFieldGroup(
                    Title:  ParameterInfo_Fw300.ParamEditor_AlarmSetting_Group_CurrentCtrl_Overspeed,
                    Mask:   0x04, Shift: 2,
                    Options: new[]
                    {
                        new ComboOption(AppText.Common_Disable, 0, Visible: true),
                        new ComboOption(AppText.Common_Enable,  1, Visible: true),
                    }),
            };

            if (drvVer >= 2)
            {
                groups.Add(new BitFieldGroup(
                    Title:  ParameterInfo_Fw300.ParamEditor_AlarmSetting_Group_ElectronicThermal,
                    Mask:   0x08, Shift: 3,
                    Options: new[]
                    {
                        new ComboOption(AppText.Common_Alarm,        0, Visible: true),
                        new ComboOption(AppText.Common_CurrentLimit, 1, Visible: true),
                    }));
            }
            if (drvVer >= 3)
            {
                groups.Add(new BitFieldGroup(
                    Title:  ParameterInfo_Fw300.ParamEditor_AlarmSetting_Group_LimitAlarm,
                    Mask:   0x10, Shift: 4,
                    Options: new[]
                    {
                        new ComboOption(AppText.Common_Latch,    0, Visible: true),
                        new ComboOption(AppText.Common_NonLatch, 1, Visible: true),
                    }));
                // Mask 0x60 spans bits 5 and 6, so this group has four choices, 0 to 3.
                groups.Add(new BitFieldGroup(
                    Title:  ParameterInfo_Fw300.ParamEditor_AlarmSetting_Group_AbsErrCount,
                    Mask:   0x60, Shift: 5,
                    Options: new[]
                    {
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_AbsErrCount_Opt_5,  0, Visible: true),
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_AbsErrCount_Opt_10, 1, Visible: true),
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_AbsErrCount_Opt_15, 2, Visible: true),
                        new ComboOption(ParameterInfo_Fw300.ParamEditor_AbsErrCount_Opt_20, 3, Visible: true),
                    }));
            }

            // TwoColumnSplitIndex 3 is passed whether there are three, four or six groups; with
            // three groups it equals the group count.
            return new BitFieldComposite
            (
                Title: ParameterInfo_Fw300.ParamEditor_AlarmSetting_Title,
                Groups: groups.ToArray(),
                TwoColumnSplitIndex: 3
            );
        }

        private static RadioGroup ComBaud_Radio => new(
            ParameterInfo_Fw300.ParamEditor_ComBaud_Title,
            new[]
            {
                new RadioOption("9600bps",   "0"),
                new RadioOption("19200bps",  "1"),
                new RadioOption("38400bps",  "2"),
                new RadioOption("57600bps",  "3"),
                new RadioOption("115200bps", "4"),
            });

        /// <summary>
        /// The list is ascending; a stored value that is not in it, such as 3, has no matching
        /// entry.
        /// </summary>
        private static DiscreteNumericEditor SamplingMs_Numeric => new(
            Title: ParameterInfo_Fw300.ParamEditor_SamplingMs_Title,
            AllowedValues: new[] { 1, 2, 5, 10, 20, 30, 50, 100 },
            UnitLabel: "[ms]"
        );

        /// <summary>
        /// Each check owns one bit, from 1 &lt;&lt; 0 to 1 &lt;&lt; 8. Ticking all of them gives
        /// 0x1FF (511); ticking the first and the fifth gives 1 + 16 = 17.
        /// </summary>
        private static CheckGroup GraphOutput_Checks => new(
            ParameterInfo_Fw300.ParamEditor_GraphOutput_Title,
            new[]
            {
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CommandPos,         1 << 0),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CurrentPos,         1 << 1),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_PositionError,          1 << 2),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CommandSpeed,           1 << 3),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CurrentSpeed,           1 << 4),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CommandCurrent,         1 << 5),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CurrentCurrent,         1 << 6),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CommandCurrent_Abs,     1 << 7),
                new CheckOption(ParameterInfo_Fw300.ParamSignal_CurrentCurrent_Abs,     1 << 8),
            });

        /// <summary>
        /// Each nested type redeclares its positional properties with init accessors set from the
        /// primary-constructor parameters, and keeps record value equality and with-expression
        /// copies. default(T) leaves every reference member null and every number 0, which is what
        /// the TryGet methods return on false.
        /// </summary>
        public readonly record struct RadioOption(string Label, string Value)
        {
            public string Label { get; init; } = Label;
            public string Value { get; init; } = Value;
        }

        /// <summary>
        /// Used alone for radio editors and also as the Series and Size parts of MotorModelEditor.
        /// </summary>
        public readonly record struct RadioGroup(string Title, IReadOnlyList<RadioOption> Options)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<RadioOption> Options { get; init; } = Options;
        }

        /// <summary>
        /// Visible defaults to true; an option that must keep its place but be hidden, such as a
        /// developer-only entry, sets it to false instead of being removed.
        /// </summary>
        public readonly record struct ComboOption(string Label, int Value, bool Visible = true)
        {
            public string Label   { get; init; } = Label;
            public int Value    { get; init; } = Value;
            public bool Visible  { get; init; } = Visible;

        }

        public readonly record struct ComboGroup(string Title, IReadOnlyList<ComboOption> Options)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<ComboOption> Options { get; init; } = Options;
        }

        /// <summary>
        /// Mask is the single bit this check sets in the stored value.
        /// </summary>
        public readonly record struct CheckOption(string Label, int Mask)
        {
            public string Label { get; init; } = Label;
            public int Mask { get; init; } = Mask;
        }

        public readonly record struct CheckGroup(string Title, IReadOnlyList<CheckOption> Options)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<CheckOption> Options { get; init; } = Options;
        }

        /// <summary>
        /// Mask selects the group's bits and Shift moves them down to bit 0. Option values are the
        /// shifted field values; for example, Mask 0x60 with Shift 5 gives 0 to 3.
        /// </summary>
        public readonly record struct BitFieldGroup(string Title, int Mask, int Shift, IReadOnlyList<ComboOption> Options)
        {
            public string Title { get; init; } = Title;
            public int Mask { get; init; } = Mask;
            public int Shift { get; init; } = Shift;
            public IReadOnlyList<ComboOption> Options { get; init; } = Options;
        }

        /// <summary>
        /// TwoColumnSplitIndex is optional and null by default; this catalog sets it to 3 only for
        /// parameter 400.
        /// </summary>
        public readonly record struct BitFieldComposite(string Title, IReadOnlyList<BitFieldGroup> Groups, int? TwoColumnSplitIndex = null)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<BitFieldGroup> Groups { get; init; } = Groups;
            public int? TwoColumnSplitIndex { get; init; } = TwoColumnSplitIndex;
        }

        public readonly record struct AdditiveField(string Title, IReadOnlyList<ComboOption> Options)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<ComboOption> Options { get; init; } = Options;
        }

        /// <summary>
        /// Parameter 102 sets the split index to 3, and parameter 100 leaves it null.
        /// </summary>
        public readonly record struct AdditiveComposite(string Title, IReadOnlyList<AdditiveField> Fields, int? TwoColumnSplitIndex = null)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<AdditiveField> Fields { get; init; } = Fields;
            public int? TwoColumnSplitIndex { get; init; } = TwoColumnSplitIndex;
        }

        /// <summary>
        /// Equality and hashing cover both Series and Size, which is what lets it work as the motor
        /// model map key.
        /// </summary>
        public readonly record struct MotorModelKey(int Series, int Size)
        {
            public int Series { get; init; } = Series;
            public int Size { get; init; } = Size;
        }

        /// <summary>
        /// Map and NoDataValue travel with the two radios, and this catalog always supplies the one
        /// shared map.
        /// </summary>
        public readonly record struct MotorModelEditor(string Title, RadioGroup Series, RadioGroup Size, IReadOnlyDictionary<MotorModelKey, int> Map, int NoDataValue)
        {
            public string Title { get; init; } = Title;
            public RadioGroup Series { get; init; } = Series;
            public RadioGroup Size { get; init; } = Size;
            public IReadOnlyDictionary<MotorModelKey, int> Map { get; init; } = Map;
            public int NoDataValue { get; init; } = NoDataValue;
        }

        /// <summary>
        /// ZeroBitMeansZero defaults to false when left out; only parameter 4 sets it to true.
        /// </summary>
        public readonly record struct PowerOfTwoEditor(string Title, int MinBit, int MaxBit, int SaturateValue, bool ZeroBitMeansZero = false)
        {
            public string Title { get; init; } = Title;
            public int MinBit { get; init; } = MinBit;
            public int MaxBit { get; init; } = MaxBit;
            public int SaturateValue { get; init; } = SaturateValue;
            public bool ZeroBitMeansZero { get; init; } = ZeroBitMeansZero;
        }

        /// <summary>
        /// In every list built here the two numbers are equal, except for the short-SPI entries
        /// once atLeast301L holds (5 and 15, 6 and 16, 7 and 17).
        /// </summary>
        public readonly record struct InterfaceOption(string Label, int ValueSingle, int ValueMulti)
        {
            public string Label { get; init; } = Label;
            public int ValueSingle { get; init; } = ValueSingle;
            public int ValueMulti { get; init; } = ValueMulti;
        }

        /// <summary>
        /// Only BuildHighInterfaceEditor creates this type, filling BusToggleLabel from
        /// ParamEditor_HighInterface_BusToggle.
        /// </summary>
        public readonly record struct InterfaceEditor(string Title, IReadOnlyList<InterfaceOption> Options, string BusToggleLabel)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<InterfaceOption> Options { get; init; } = Options;
            public string BusToggleLabel { get; init; } = BusToggleLabel;
        }

        /// <summary>
        /// AllowedValues is the complete set of acceptable numbers; the only instance, parameter
        /// 901, uses UnitLabel "[ms]".
        /// </summary>
        public readonly record struct DiscreteNumericEditor(string Title, IReadOnlyList<int> AllowedValues, string UnitLabel)
        {
            public string Title { get; init; } = Title;
            public IReadOnlyList<int> AllowedValues { get; init; } = AllowedValues;
            public string UnitLabel { get; init; } = UnitLabel;
        }
    }
}
