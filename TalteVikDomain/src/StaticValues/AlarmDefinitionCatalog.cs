/*
 * Holds fixed tables that describe a motor driver's alarm and limit signals, and turns their
 * numbers and bits into display text. Each Def row ties a signal number to its lamp bit. Four rows
 * also carry a run of sub-bits, sliced from a shared pool. The four row arrays are built once
 * during type initialization, and two known-bit masks are derived from the history arrays at that
 * time. Callers read the exposed spans, use NeedsAlarmSub to decide whether sub-bits matter for a
 * status word, filter rows with IsLampVisibleForBranch, and pass a row's number, bit and sub value
 * to the Text methods. The numbers used as switch keys in those methods must stay in step with No
 * in the tables.
 */
using System;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.StaticValues
{
    /// <summary>
    /// Every member is static and read-only once the type is initialized, so callers share no
    /// mutable state. The one ordering rule is among the static initializers below.
    /// </summary>
    public static class AlarmDefinitionCatalog
    {
        /// <summary>
        /// Says which table a Def belongs to. IsLampVisibleForBranch checks only for Alarm, so
        /// every other value gets the limit rules.
        /// </summary>
        public enum DefKind : byte
        {
            Alarm = 0,
            Limit = 1
        }

        /// <summary>
        /// Names the signal whose sub-bits a Def carries. Only alarms 8, 13 and 14 and limit 8 use
        /// a value other than None.
        /// </summary>
        public enum SubGroup : byte
        {
            None = 0,
            CsPhase,
            EleThermal,
            EmergencyStop,
            AbsDataNon
        }

        /// <summary>
        /// Def rows only store this value; no member of this catalog branches on it.
        /// </summary>
        public enum SubEdgePolicy : byte
        {
            None = 0,
            RisingOrChangeEmitAllActiveOrNone,
            EleThermalEmitNewlyOnOrNone
        }

        /// <summary>
        /// One bit per alarm lamp: alarm number n uses bit 1 &lt;&lt; (n - 1), so number 18,
        /// OSCILLATE_ERR, is 1 &lt;&lt; 17 = 131072. The Bit field of each alarm Def holds one of
        /// these values.
        /// </summary>
        [Flags]
        public enum AlarmLampBit : uint
        {
            NONE = 0u,
            OVER_LOAD = 1u,
            ENCODER = 2u,
            MOT_CABLE_BRAKE = 4u,
            ROM_ACCESS = 8u,
            OVER_SPEED = 16u,
            OVER_CURRENT = 32u,
            OVER_DIFF = 64u,
            CS_PHASE = 128u,
            OVER_HEAT_MOTOR = 256u,
            OVER_VOLT = 512u,
            LOW_VOLT = 1024u,
            COMMUNICATION = 2048u,
            ELE_THERMAL = 4096u,
            EMERGENCY_STOP = 8192u,
            ABS_SETTING = 16384u,
            INPOS_OSC = 32768u,
            INPOS_ERR = 65536u,
            OSCILLATE_ERR = 131072u
        }

        /// <summary>
        /// Four sub-bit groups share one 18-bit space, placed back to back: bits 0–1 CsPhase, 2–5
        /// AbsDataNon, 6–8 EmergencyStop and 9–17 EleThermal. The sub masks, the SubStart/SubLength
        /// constants and the hex keys in Text must all match these positions.
        /// </summary>
        [Flags]
        public enum AlarmSubBit : uint
        {
            NONE = 0u,
            CS_PHASE_0 = 1u,
            CS_PHASE_1 = 2u,
            ABS_DATA_NON_0 = 4u,
            ABS_DATA_NON_1 = 8u,
            ABS_DATA_NON_2 = 16u,
            ABS_DATA_NON_3 = 32u,
            EMERGENCY_STOP_0 = 64u,
            EMERGENCY_STOP_1 = 128u,
            EMERGENCY_STOP_2 = 256u,
            ELECTHERMAL_0 = 512u,
            ELECTHERMAL_1 = 1024u,
            ELECTHERMAL_2 = 2048u,
            ELECTHERMAL_3 = 4096u,
            ELECTHERMAL_4 = 8192u,
            ELECTHERMAL_5 = 16384u,
            ELECTHERMAL_6 = 32768u,
            ELECTHERMAL_7 = 65536u,
            ELECTHERMAL_8 = 131072u
        }

        /// <summary>
        /// Limit numbers 1–8 use bit 1 &lt;&lt; (n - 1). Numbers 16, 17 and 18 use INPOS_OSC 1024,
        /// INPOS_ERR 256 and OSCILLATE_ERR 512, so for these three the bit order differs from the
        /// number order.
        /// </summary>
        [Flags]
        public enum LimitLampBit : uint
        {
            NONE = 0u,
            PLUS_LIMIT = 1u,
            MINUS_LIMIT = 2u,
            REL_SOFT_LIMIT = 4u,
            ABS_SOFT_LIMIT = 8u,
            OVERFLOW_COUNT = 16u,
            STARTPOINT_ERR = 32u,
            ABS_ERR = 64u,
            ABS_DATA_NON = 128u,
            INPOS_ERR = 256u,
            OSCILLATE_ERR = 512u,
            INPOS_OSC = 1024u
        }

        /// <summary>
        /// Element i equals 1 &lt;&lt; i, so each slice lines up with an AlarmSubBit group.
        /// Def.SubBits slices this array, so changing its length or order changes the bits of every
        /// group.
        /// </summary>
        private static readonly uint[] _subPool = { 1,2,4,8,16,32,64,128,256,512,1024,2048,4096,8192,16384,32768,65536,131072 };

        /// <summary>
        /// Immutable row that links a signal number No to its lamp Bit and, optionally, to a
        /// sub-bit group. For grouped rows, SubMask equals the OR of SubBits. For ungrouped rows
        /// the defaults give SubMask 0 and an empty SubBits.
        /// </summary>
        public readonly struct Def
        {
            public DefKind Kind { get; }
            public int No { get; }
            public uint Bit { get; }

            public SubGroup Group { get; }
            public SubEdgePolicy SubPolicy { get; }
            public uint SubMask { get; }
            public byte SubStart { get; }
            public byte SubLength { get; }

            /// <summary>
            /// Returns a read-only view into _subPool without copying. For example, SubStart 2 and
            /// SubLength 4 yield 4, 8, 16, 32, whose OR is AbsDataNonSubMask 60. AsSpan throws if
            /// SubStart + SubLength exceeds the pool's 18 entries.
            /// </summary>
            public ReadOnlySpan<uint> SubBits =>
                SubLength == 0 ? ReadOnlySpan<uint>.Empty : _subPool.AsSpan(SubStart, SubLength);

            /// <summary>
            /// No range checks are made here: start and length are stored as given and are only
            /// validated when SubBits is read.
            /// </summary>
            public Def(DefKind kind, int no, uint bit,
                SubGroup group = SubGroup.None,
                SubEdgePolicy policy = SubEdgePolicy.None,
                uint subMask = 0,
                byte subStart = 0,
                byte subLength = 0)
            {
                Kind = kind;
                No = no;
                Bit = bit;
                Group = group;
                SubPolicy = policy;
                SubMask = subMask;
                SubStart = subStart;
                SubLength = subLength;
            }
        }

        /// <summary>
        /// Each mask is the OR of its group's pool slice: 1 | 2 = 3, 4 + 8 + 16 + 32 = 60, 64 + 128
        /// + 256 = 448, and 512 through 131072 = 261632. The four-argument GetLimitAlarmTextWithSub
        /// uses AbsDataNonSubMask to drop the bits of other groups.
        /// </summary>
        public const uint CsPhaseSubMask = 3u;
        public const uint AbsDataNonSubMask = 60u;
        public const uint EmergencyStopSubMask = 448u;
        public const uint EleThermalSubMask = 261632u;

        /// <summary>
        /// These start/length pairs index _subPool and must agree with the masks above: CsPhase
        /// 0/2, AbsDataNon 2/4, EmergencyStop 6/3 and EleThermal 9/9. The last pair ends exactly at
        /// the pool's 18th entry.
        /// </summary>
        private const byte SubStart_CsPhase = 0;
        private const byte SubLen_CsPhase = 2;
        private const byte SubStart_AbsDataNon = 2;
        private const byte SubLen_AbsDataNon = 4;
        private const byte SubStart_EmergencyStop = 6;
        private const byte SubLen_EmergencyStop = 3;
        private const byte SubStart_EleThermal = 9;
        private const byte SubLen_EleThermal = 9;

        /// <summary>
        /// Decides, per firmware branch, whether a signal's lamp is shown, keyed by the Def number
        /// rather than its bit. Numbers not listed are always visible.
        /// </summary>
        public static bool IsLampVisibleForBranch(DefKind kind, int defNo, DriverFirmwareBranch branch)
        {
            // Only these two branch values count as Mc110; any other branch leaves all three flags
            // false.
            bool fw000 = branch == DriverFirmwareBranch.Mc110_Fw000;
            bool fw210 = branch == DriverFirmwareBranch.Mc110_Fw210;
            bool mc110 = fw000 || fw210;

            if (kind == DefKind.Alarm)
            {
                // For alarms, number 16 appears only on Mc110 branches, while 17 and 18 appear
                // only off them. For example, branch Mc110_Fw210 shows 16 and hides 17 and 18.
                return defNo switch
                {
                    16 => mc110,  // ALM_ALMLAMP_INPOS_OSC
                    17 => !mc110, // ALM_ALMLAMP_INPOS_ERR
                    18 => !mc110, // ALM_ALMLAMP_OSCILLATE_ERR
                    _ => true
                };
            }

            // Every kind other than Alarm reaches these limit rules. Limits 3, 4 and 7 need an
            // Mc110 branch, 16 needs exactly Mc110_Fw210, and 17 and 18 are hidden only on
            // Mc110_Fw000. So a non-Mc110 branch shows 17 and 18 but hides 3, 4, 7 and 16.
            return defNo switch
            {
                3 => mc110,  // LIM_LAMP_REL_SOFT_LIMIT
                4 => mc110,  // LIM_LAMP_ABS_SOFT_LIMIT
                7 => mc110,  // LIM_LAMP_ABS_ERR
                16 => fw210, // LIM_ALMLAMP_INPOS_OSC
                17 => !fw000,// LIM_ALMLAMP_INPOS_ERR
                18 => !fw000,// LIM_ALMLAMP_OSCILLATE_ERR
                _ => true
            };
        }

        /// <summary>
        /// Exposed as ReadOnlySpan, so callers cannot write into the shared arrays; elements come
        /// back in table order.
        /// </summary>
        public static ReadOnlySpan<Def> AlarmDefsForHistory => _alarmDefsForHistory;
        public static ReadOnlySpan<Def> LimitDefsForHistory => _limitDefsForHistory;

        public static ReadOnlySpan<Def> AlarmDefsForStatusDetail => _alarmDefsForStatusDetail;
        public static ReadOnlySpan<Def> LimitDefsForStatusDetail => _limitDefsForStatusDetail;

        /// <summary>
        /// Rows follow the number, and number n carries AlarmLampBit 1 &lt;&lt; (n - 1). Only rows
        /// 8, 13 and 14 carry sub-bit groups. This field must stay above KnownAlarmMask, which
        /// reads it while the field initializers run.
        /// </summary>
        private static readonly Def[] _alarmDefsForHistory = new Def[]
        {
            new Def(DefKind.Alarm,1,(uint)AlarmLampBit.OVER_LOAD),
            new Def(DefKind.Alarm,2,(uint)AlarmLampBit.ENCODER),
            new Def(DefKind.Alarm,3,(uint)AlarmLampBit.MOT_CABLE_BRAKE),
            new Def(DefKind.Alarm,4,(uint)AlarmLampBit.ROM_ACCESS),
            new Def(DefKind.Alarm,5,(uint)AlarmLampBit.OVER_SPEED),
            new Def(DefKind.Alarm,6,(uint)AlarmLampBit.OVER_CURRENT),
            new Def(DefKind.Alarm,7,(uint)AlarmLampBit.OVER_DIFF),
            new Def(DefKind.Alarm,8,(uint)AlarmLampBit.CS_PHASE, SubGroup.CsPhase, SubEdgePolicy.RisingOrChangeEmitAllActiveOrNone, CsPhaseSubMask, SubStart_CsPhase, SubLen_CsPhase),
            new Def(DefKind.Alarm,9,(uint)AlarmLampBit.OVER_HEAT_MOTOR),
            new Def(DefKind.Alarm,10,(uint)AlarmLampBit.OVER_VOLT),
            new Def(DefKind.Alarm,11,(uint)AlarmLampBit.LOW_VOLT),
            new Def(DefKind.Alarm,12,(uint)AlarmLampBit.COMMUNICATION),
            new Def(DefKind.Alarm,13,(uint)AlarmLampBit.ELE_THERMAL, SubGroup.EleThermal, SubEdgePolicy.EleThermalEmitNewlyOnOrNone, EleThermalSubMask, SubStart_EleThermal, SubLen_EleThermal),
            new Def(DefKind.Alarm,14,(uint)AlarmLampBit.EMERGENCY_STOP, SubGroup.EmergencyStop, SubEdgePolicy.RisingOrChangeEmitAllActiveOrNone,EmergencyStopSubMask, SubStart_EmergencyStop, SubLen_EmergencyStop),
            new Def(DefKind.Alarm,15,(uint)AlarmLampBit.ABS_SETTING),
            new Def(DefKind.Alarm,16,(uint)AlarmLampBit.INPOS_OSC),
            new Def(DefKind.Alarm,17,(uint)AlarmLampBit.INPOS_ERR),
            new Def(DefKind.Alarm,18,(uint)AlarmLampBit.OSCILLATE_ERR)
        };

        /// <summary>
        /// Numbers jump from 8 to 16, so limit rows 16–18 share their numbers with alarms 16–18 in
        /// the visibility and text switches. Only row 8 carries sub-bits.
        /// </summary>
        private static readonly Def[] _limitDefsForHistory = new Def[]
        {
            new Def(DefKind.Limit,1,(uint)LimitLampBit.PLUS_LIMIT),
            new Def(DefKind.Limit,2,(uint)LimitLampBit.MINUS_LIMIT),
            new Def(DefKind.Limit,3,(uint)LimitLampBit.REL_SOFT_LIMIT),
            new Def(DefKind.Limit,4,(uint)LimitLampBit.ABS_SOFT_LIMIT),

            new Def(DefKind.Limit,5,(uint)LimitLampBit.OVERFLOW_COUNT),
            new Def(DefKind.Limit,6,(uint)LimitLampBit.STARTPOINT_ERR),
            new Def(DefKind.Limit,7,(uint)LimitLampBit.ABS_ERR),

            new Def(DefKind.Limit,8,(uint)LimitLampBit.ABS_DATA_NON, SubGroup.AbsDataNon, SubEdgePolicy.RisingOrChangeEmitAllActiveOrNone, AbsDataNonSubMask, SubStart_AbsDataNon, SubLen_AbsDataNon),

            new Def(DefKind.Limit,16,(uint)LimitLampBit.INPOS_OSC),
            new Def(DefKind.Limit,17,(uint)LimitLampBit.INPOS_ERR),
            new Def(DefKind.Limit,18,(uint)LimitLampBit.OSCILLATE_ERR)
        };

        /// <summary>
        /// Assigned in the static constructor, which runs after every field initializer. Until then
        /// these fields are null, so no initializer may read them.
        /// </summary>
        private static readonly Def[] _alarmDefsForStatusDetail;
        private static readonly Def[] _limitDefsForStatusDetail;

        /// <summary>
        /// ComputeMask ORs every row's bit: the 18 alarm bits give 262143 and the 11 limit bits
        /// give 2047. These initializers sit below the history arrays because static initializers
        /// run in textual order. Moved above them, ComputeMask would receive null and type
        /// initialization would throw.
        /// </summary>
        public static uint KnownAlarmMask { get; } = ComputeMask(_alarmDefsForHistory);
        public static uint KnownLimitMask { get; } = ComputeMask(_limitDefsForHistory);

        /// <summary>
        /// The main lamp bits whose rows have a sub-bit group: 128 | 8192 | 4096 = 12416 for
        /// alarms, and 128 for limits. NeedsAlarmSub tests against these masks.
        /// </summary>
        public static uint AlarmSubMainBitsMask { get; } = (uint)(AlarmLampBit.CS_PHASE | AlarmLampBit.EMERGENCY_STOP | AlarmLampBit.ELE_THERMAL);
        public static uint LimitSubMainBitsMask { get; } = (uint)LimitLampBit.ABS_DATA_NON;

        /// <summary>
        /// Builds the status-detail tables, which hold the same rows as the history tables. They
        /// are separate arrays, so editing one table changes neither the other table nor the two
        /// known masks.
        /// </summary>
        static AlarmDefinitionCatalog()
        {
            _alarmDefsForStatusDetail = new []
            {
                new Def(DefKind.Alarm,1,(uint)AlarmLampBit.OVER_LOAD),
                new Def(DefKind.Alarm,2,(uint)AlarmLampBit.ENCODER),
                new Def(DefKind.Alarm,3,(uint)AlarmLampBit.MOT_CABLE_BRAKE),
                new Def(DefKind.Alarm,4,(uint)AlarmLampBit.ROM_ACCESS),
                new Def(DefKind.Alarm,5,(uint)AlarmLampBit.OVER_SPEED),
                new Def(DefKind.Alarm,6,(uint)AlarmLampBit.OVER_CURRENT),
                new Def(DefKind.Alarm,7,(uint)AlarmLampBit.OVER_DIFF),
                new Def(DefKind.Alarm,8,(uint)AlarmLampBit.CS_PHASE, SubGroup.CsPhase, SubEdgePolicy.RisingOrChangeEmitAllActiveOrNone,CsPhaseSubMask, SubStart_CsPhase, SubLen_CsPhase),
                new Def(DefKind.Alarm,9,(uint)AlarmLampBit.OVER_HEAT_MOTOR),
                new Def(DefKind.Alarm,10,(uint)AlarmLampBit.OVER_VOLT),
                new Def(DefKind.Alarm,11,(uint)AlarmLampBit.LOW_VOLT),
                new Def(DefKind.Alarm,12,(uint)AlarmLampBit.COMMUNICATION),
                new Def(DefKind.Alarm,13,(uint)AlarmLampBit.ELE_THERMAL, SubGroup.EleThermal, SubEdgePolicy.EleThermalEmitNewlyOnOrNone, EleThermalSubMask, SubStart_EleThermal, SubLen_EleThermal),
                new Def(DefKind.Alarm,14,(uint)AlarmLampBit.EMERGENCY_STOP, SubGroup.EmergencyStop, SubEdgePolicy.RisingOrChangeEmitAllActiveOrNone, EmergencyStopSubMask, SubStart_EmergencyStop, SubLen_EmergencyStop),
                new Def(DefKind.Alarm,15,(uint)AlarmLampBit.ABS_SETTING),
                new Def(DefKind.Alarm,16,(uint)AlarmLampBit.INPOS_OSC),
                new Def(DefKind.Alarm,17,(uint)AlarmLampBit.INPOS_ERR),
                new Def(DefKind.Alarm,18,(uint)AlarmLampBit.OSCILLATE_ERR)
            };
            _limitDefsForStatusDetail = new []
            {
                new Def(DefKind.Limit,1,(uint)LimitLampBit.PLUS_LIMIT),
                new Def(DefKind.Limit,2,(uint)LimitLampBit.MINUS_LIMIT),
                new Def(DefKind.Limit,3,(uint)LimitLampBit.REL_SOFT_LIMIT),
                new Def(DefKind.Limit,4,(uint)LimitLampBit.ABS_SOFT_LIMIT),
                new Def(DefKind.Limit,5,(uint)LimitLampBit.OVERFLOW_COUNT),
                new Def(DefKind.Limit,6,(uint)LimitLampBit.STARTPOINT_ERR),
                new Def(DefKind.Limit,7,(uint)LimitLampBit.ABS_ERR),
                new Def(DefKind.Limit,8,(uint)LimitLampBit.ABS_DATA_NON, SubGroup.AbsDataNon, SubEdgePolicy.RisingOrChangeEmitAllActiveOrNone, AbsDataNonSubMask, SubStart_AbsDataNon, SubLen_AbsDataNon),
                new Def(DefKind.Limit,16,(uint)LimitLampBit.INPOS_OSC),
                new Def(DefKind.Limit,17,(uint)LimitLampBit.INPOS_ERR),
                new Def(DefKind.Limit,18,(uint)LimitLampBit.OSCILLATE_ERR)
            };
        }

        /// <summary>
        /// Returns true when any of the alarm bits CS_PHASE, ELE_THERMAL or EMERGENCY_STOP is set,
        /// or the limit bit ABS_DATA_NON is set; these are the only signals whose text a sub value
        /// can change. For example, alarmBits 1 with limitBits 0 gives false, alarmBits 4096 gives
        /// true, and both zero gives false.
        /// </summary>
        public static bool NeedsAlarmSub(uint alarmBits, uint limitBits)
        {
            return (alarmBits & AlarmSubMainBitsMask) != 0u
                || (limitBits & LimitSubMainBitsMask) != 0u;
        }

        /// <summary>告警／软限位显示文本的取得</summary>
        public static class Text
        {
            /// <summary>取得告警文本</summary>
            /// <param name="alarmNo">告警编号</param>
            /// <param name="alarmSub">告警子编号</param>
            /// <returns>告警文本</returns>
            public static string GetAlarmText(int alarmNo, int alarmSub)
            {
                // Reinterprets the sub value as uint so its bits can be compared with the hex
                // constants. A negative int keeps its bit pattern, with the top bit set.
                uint sub = (uint)alarmSub;

                // Alarm 8 tests bit 2 before bit 1, so sub 3 gets the CsDetect suffix. Alarms 13
                // and 14 need the sub to equal exactly one group bit: 0x0400 gets the 3-second
                // suffix, but 0x0600 matches no case and returns the bare main text. A sub holding
                // bits of another group also gets no suffix, and an unknown alarm number returns
                // an empty string.
                return alarmNo switch
                {
                    1 => TalteVik.Domain.Language.AppText.Alarm_Text_OverLoadError,
                    2 => TalteVik.Domain.Language.AppText.Alarm_Text_EncoderDisconnectionError,
                    3 => TalteVik.Domain.Language.AppText.Alarm_Text_MotorLeadDisconnectionError,
                    4 => TalteVik.Domain.Language.AppText.Alarm_Text_RomAccessFailed,
                    5 => TalteVik.Domain.Language.AppText.Alarm_Text_OverSpeed,
                    6 => TalteVik.Domain.Language.AppText.Alarm_Text_OverCurrentError,
                    7 => TalteVik.Domain.Language.AppText.Alarm_Text_PositionDeviationTooLarge,

                    8 => (sub & 0x0002u) != 0
                        ? TalteVik.Domain.Language.AppText.Alarm_Text_CsPhaseAbnormal + TalteVik.Domain.Language.AppText.Alarm_CsPhase_Sub_CsDetect
                        : (sub & 0x0001u) != 0
                            ? TalteVik.Domain.Language.AppText.Alarm_Text_CsPhaseAbnormal + TalteVik.Domain.Language.AppText.Alarm_CsPhase_Sub_Parameter
                            : TalteVik.Domain.Language.AppText.Alarm_Text_CsPhaseAbnormal,

                    9 => TalteVik.Domain.Language.AppText.Alarm_Text_MotorOverHeat,
                    10 => TalteVik.Domain.Language.AppText.Alarm_Text_OverVoltageError,
                    11 => TalteVik.Domain.Language.AppText.Alarm_Text_LowVoltageError,
                    12 => TalteVik.Domain.Language.AppText.Alarm_Text_UsbCommunicationAbnormal,

                    13 => sub switch
                    {
                        0x0200 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Instant,
                        0x0400 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_3sec,
                        0x0800 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_10sec,
                        0x1000 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Cont10sec_1,
                        0x2000 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Cont10sec_2,
                        0x4000 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Cont10sec_3,
                        0x8000 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Cont10sec_4,
                        0x10000 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Cont10sec_5,
                        0x20000 => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine + TalteVik.Domain.Language.AppText.Alarm_EleThermal_Sub_Continuous,
                        _ => TalteVik.Domain.Language.AppText.Alarm_Text_ElectronicThermalError_MultiLine
                    },

                    14 => sub switch
                    {
                        0x0040 => TalteVik.Domain.Language.AppText.Alarm_Text_EmergencyStop + TalteVik.Domain.Language.AppText.Alarm_EmergencyStop_Sub_UsbCommand,
                        0x0080 => TalteVik.Domain.Language.AppText.Alarm_Text_EmergencyStop + TalteVik.Domain.Language.AppText.Alarm_EmergencyStop_Sub_ExternalDin,
                        0x0100 => TalteVik.Domain.Language.AppText.Alarm_Text_EmergencyStop + TalteVik.Domain.Language.AppText.Alarm_EmergencyStop_Sub_ExternalSpi,
                        _ => TalteVik.Domain.Language.AppText.Alarm_Text_EmergencyStop
                    },

                    15 => TalteVik.Domain.Language.AppText.Alarm_Text_AbsSettingAbnormal,
                    16 => TalteVik.Domain.Language.AppText.Alarm_Text_InposOscError_MultiLine,
                    17 => TalteVik.Domain.Language.AppText.Alarm_Text_PositioningCompleteError_MultiLine,
                    18 => TalteVik.Domain.Language.AppText.Alarm_Text_MotorOscillationError_MultiLine,

                    _ => string.Empty
                };
            }


            /// <summary>取得驱动器告警简短文本</summary>
            /// <param name="alarmNo">告警编号</param>
            /// <returns>告警简短文本</returns>
            public static string GetAlarmShortText(int alarmNo)
            {
                // Keyed only by the number, so sub-bits never change the short text. Number 16
                // shares its text with the history entry for bit 32768, and any number outside
                // 1–18 returns an empty string.
                return alarmNo switch
                {
                    1 => TalteVik.Domain.Language.AppText.Alarm_Short_OverLoadError,
                    2 => TalteVik.Domain.Language.AppText.Alarm_Short_EncoderError,
                    3 => TalteVik.Domain.Language.AppText.Alarm_Short_DriverOverHeat,
                    4 => TalteVik.Domain.Language.AppText.Alarm_Short_AccessError,
                    5 => TalteVik.Domain.Language.AppText.Alarm_Short_OverSpeed,
                    6 => TalteVik.Domain.Language.AppText.Alarm_Short_OverCurrentError,
                    7 => TalteVik.Domain.Language.AppText.Alarm_Short_PositionDeviationTooLarge,
                    8 => TalteVik.Domain.Language.AppText.Alarm_Short_CsPhaseError,
                    9 => TalteVik.Domain.Language.AppText.Alarm_Short_MotorOverHeatError,
                    10 => TalteVik.Domain.Language.AppText.Alarm_Short_OverVoltageError,
                    11 => TalteVik.Domain.Language.AppText.Alarm_Short_LowVoltageError,
                    12 => TalteVik.Domain.Language.AppText.Alarm_Short_CommunicationError,
                    13 => TalteVik.Domain.Language.AppText.Alarm_Short_ElectronicThermalError,
                    14 => TalteVik.Domain.Language.AppText.Alarm_Short_EmergencyStop,
                    15 => TalteVik.Domain.Language.AppText.Alarm_Short_AbsSettingError,
                    16 => TalteVik.Domain.Language.AppText.AlarmHistory_InposOscError,
                    17 => TalteVik.Domain.Language.AppText.Alarm_Short_PositioningCompleteError,
                    18 => TalteVik.Domain.Language.AppText.Alarm_Short_MotorOscillationError,
                    _ => string.Empty
                };
            }

            /// <summary>取得软限位操作简短文本</summary>
            /// <param name="limitAlarmNo">软限位编号</param>
            /// <returns>软限位简短文本</returns>
            public static string GetLimitAlarmShortText(int limitAlarmNo)
            {
                // Numbers 3, 4 and 7 return the same multi-line texts as GetLimitAlarmText, and 16
                // uses the alarm history text. Numbers 9–15 and any other unlisted number return
                // an empty string.
                return limitAlarmNo switch
                {
                    1 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_PlusLimitSignal,
                    2 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_MinusLimitSignal,

                    3 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_RelSoftLimit_MultiLine,
                    4 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_AbsSoftLimit_MultiLine,

                    5 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_CounterOverflow,
                    6 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_HomeReturnError,

                    7 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_AbsErrAbnormal_MultiLine,
                    8 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_AbsValidDataNotReceived,

                    16 => TalteVik.Domain.Language.AppText.AlarmHistory_InposOscError,
                    17 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_PositioningCompleteError,
                    18 => TalteVik.Domain.Language.AppText.LimitAlarm_Short_MotorOscillationError,

                    _ => string.Empty
                };
            }

            /// <summary>取得软限位操作长文本</summary>
            /// <param name="limitAlarmNo">软限位编号</param>
            /// <returns>软限位长文本</returns>
            public static string GetLimitAlarmText(int limitAlarmNo)
            {
                // Long text keyed by limit number; both GetLimitAlarmTextWithSub overloads use it
                // as their base text. Number 16 reuses the alarm multi-line text, and unlisted
                // numbers return an empty string.
                return limitAlarmNo switch
                {
                    1 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_PlusLimit,
                    2 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_MinusLimit,

                    3 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_RelSoftLimit_MultiLine,
                    4 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_AbsSoftLimit_MultiLine,

                    5 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_CounterOverflow_MultiLine,
                    6 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_HomeReturnError_MultiLine,

                    7 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_AbsErrAbnormal_MultiLine,
                    8 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_AbsValidDataNotReceived_MultiLine,

                    16 => TalteVik.Domain.Language.AppText.Alarm_Text_InposOscError_MultiLine,
                    17 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_PositioningCompleteError_MultiLine,
                    18 => TalteVik.Domain.Language.AppText.LimitAlarm_Text_MotorOscillationError_MultiLine,

                    _ => string.Empty
                };
            }

            /// <summary>取得软限位操作长文本（绝对值数据不正常子文本选择）</summary>
            /// <param name="limitAlarmNo">软限位编号</param>
            /// <param name="limitBit">软限位位</param>
            /// <param name="alarmSub">告警子编号</param>
            /// <returns>软限位长文本</returns>
            public static string GetLimitAlarmTextWithSub(int limitAlarmNo, uint limitBit, uint alarmSub)
            {
                // The base text is chosen by the number, while the suffix step below depends on
                // limitBit instead.
                string text = GetLimitAlarmText(limitAlarmNo);

                // 128 is LimitLampBit.ABS_DATA_NON, the only limit with sub-bits; every other bit
                // returns the base text unchanged.
                if (limitBit != 128u)
                    return text;

                // Needs an exact match on one AbsDataNon sub-bit. 0x0008 appends the ErrBit
                // suffix, while 0x0018, or a sub that also holds bits of another group, returns
                // the base text with no suffix. The four-argument overload instead masks the sub
                // and picks one bit.
                return alarmSub switch
                {
                    0x0004 => text + TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_StartBit,
                    0x0008 => text + TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_ErrBit,
                    0x0010 => text + TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_WarnBit,
                    0x0020 => text + TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_Crc,
                    _ => text
                };
            }

            /// <summary>取得驱动器告警／软限位操作历史显示文本</summary>
            /// <param name="raw">原始位值</param>
            /// <returns>告警／软限位操作历史显示文本</returns>
            public static string GetHistoryText(uint raw)
            {
                // Expects a single bit, with 0 meaning no alarm. Bits 1 through 32768 follow
                // AlarmLampBit for alarms 1–16, but positioning-complete and oscillation history
                // use bits 30 and 31 rather than 65536 and 131072. Any other value, such as 3 for
                // two bits at once, or 65536, is formatted into the multiple-alarm message with
                // raw as argument 0.
                return raw switch
                {
                    0 => TalteVik.Domain.Language.AppText.AlarmHistory_None,
                    1 => TalteVik.Domain.Language.AppText.AlarmHistory_OverLoadError,
                    2 => TalteVik.Domain.Language.AppText.AlarmHistory_EncoderDisconnectionError,
                    4 => TalteVik.Domain.Language.AppText.AlarmHistory_MotorLeadDisconnectionError,
                    8 => TalteVik.Domain.Language.AppText.AlarmHistory_RomAccessFailed,
                    16 => TalteVik.Domain.Language.AppText.AlarmHistory_OverSpeed,
                    32 => TalteVik.Domain.Language.AppText.AlarmHistory_OverCurrentError,
                    64 => TalteVik.Domain.Language.AppText.AlarmHistory_PositionDeviationTooLarge,
                    128 => TalteVik.Domain.Language.AppText.AlarmHistory_CsPhaseError,
                    256 => TalteVik.Domain.Language.AppText.AlarmHistory_MotorOverHeat,
                    512 => TalteVik.Domain.Language.AppText.AlarmHistory_OverVoltageError,
                    1024 => TalteVik.Domain.Language.AppText.AlarmHistory_LowVoltageError,
                    2048 => TalteVik.Domain.Language.AppText.AlarmHistory_UsbCommunicationAbnormal,
                    4096 => TalteVik.Domain.Language.AppText.AlarmHistory_ElectronicThermalError,
                    8192 => TalteVik.Domain.Language.AppText.AlarmHistory_EmergencyStop,
                    16384 => TalteVik.Domain.Language.AppText.AlarmHistory_AbsSettingAbnormal,
                    32768 => TalteVik.Domain.Language.AppText.AlarmHistory_InposOscError,
                    0x40000000 => TalteVik.Domain.Language.AppText.AlarmHistory_PositioningCompleteError,
                    unchecked((uint)0x80000000) => TalteVik.Domain.Language.AppText.AlarmHistory_MotorOscillationError,
                    _ => string.Format(TalteVik.Domain.Language.AppText.Msg_Alarm_Multiple_Format, raw)
                };
            }

            /// <summary>绝对值数据不正常属性要不要用新的的文本根据固件版本而定</summary>
            public static bool UseAbsDataNonNewText(int driverFirmCode)
            {
                // A code of zero or below always returns false. Above zero, two thresholds apply:
                // 3020600 returns true, but 3030100 returns false even though it is larger,
                // because codes from 3030000 up need at least 3030168.
                if (driverFirmCode <= 0) return false;

                // 3030000 未满：3020584 起启用
                if (driverFirmCode < 3030000)
                    return driverFirmCode >= 3020584;

                // 3030000 以上：3030168 起启用
                return driverFirmCode >= 3030168;
            }

            /// <summary>取得软限位操作长文本（绝对值数据不正常子文本选择，按 FW 版本判断新/旧文案）</summary>
            /// <param name="no">软限位编号</param>
            /// <param name="alarmBit">软限位位</param>
            /// <param name="alarmSub">软限位子位</param>
            /// <param name="driverFirmCode">电机驱动器当前文件版本</param>
            /// <returns>软限位操作长文本</returns>
            public static string GetLimitAlarmTextWithSub(int no, uint alarmBit, uint alarmSub, int driverFirmCode)
            {
                // The firmware-dependent choice applies only to ABS_DATA_NON bit 128 with a
                // positive firmware code. Anything else falls back to the three-argument overload
                // and its exact-match rule.
                if (alarmBit != 128u || driverFirmCode <= 0)
                    return GetLimitAlarmTextWithSub(no, alarmBit, alarmSub);


                // Drops the bits of the other sub groups, so sub 0x0041 becomes 0, while 0x0028
                // stays 0x0028.
                uint sub = alarmSub & AbsDataNonSubMask;
                // When several AbsDataNon bits are set, the lowest one wins, in the order 4, 8,
                // 16, 32: sub 0x0028 gives 8. If no bit is set, the result is 0.
                uint priority = (sub & 4u) != 0 ? 4u :
                                (sub & 8u) != 0 ? 8u :
                                (sub & 16u) != 0 ? 16u :
                                (sub & 32u) != 0 ? 32u : 0u;

                // Fetched before the branch because both paths fall back to it when priority is 0.
                string baseText = GetLimitAlarmText(no);

                // Newer firmware gets a standalone sub-bit message in place of the whole text. The
                // base text is returned only when no AbsDataNon bit is set.
                if (UseAbsDataNonNewText(driverFirmCode))
                {
                    return priority switch
                    {
                        4u => TalteVik.Domain.Language.AppText.Alarm_Limit_AbsDataNon_StartBit,
                        8u => TalteVik.Domain.Language.AppText.Alarm_Limit_AbsDataNon_ErrBit,
                        16u => TalteVik.Domain.Language.AppText.Alarm_Limit_AbsDataNon_WarnBit,
                        32u => TalteVik.Domain.Language.AppText.Alarm_Limit_AbsDataNon_Crc,
                        _ => baseText
                    };
                }

                // Older firmware keeps the base text and appends a suffix: sub 0x0010 yields the
                // base text plus the WarnBit suffix, and priority 0 appends an empty suffix.
                string subText = priority switch
                {
                    4u => TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_StartBit,
                    8u => TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_ErrBit,
                    16u => TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_WarnBit,
                    32u => TalteVik.Domain.Language.AppText.LimitAlarm_AbsDataNon_Sub_Crc,
                    _ => ""
                };

                return baseText + subText;
            }
        }

        /// <summary>
        /// ORs the Bit of every row, so an empty array gives 0 and duplicate bits leave the result
        /// unchanged.
        /// </summary>
        private static uint ComputeMask(Def[] defs)
        {
            uint mask = 0;
            for (int i = 0; i < defs.Length; i++)
                mask |= defs[i].Bit;
            return mask;
        }
    }
}
