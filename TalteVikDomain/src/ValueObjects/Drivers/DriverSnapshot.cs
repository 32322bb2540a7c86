/*
 * Represents one immutable reading of a servo drive and derives indicator lamp words from it. A
 * first reading comes from CreateSeed or the full constructor. Each later reading is made by the
 * second constructor from the previous snapshot, which carries forward every value passed as null
 * unless a matching touch flag says the null is meant. TelemetryTouched records whether the update
 * itself carried position, speed or current data. AlarmBits and LimitBits both feed the current
 * fields through GetRoutingBits and BuildLampBitsCore, taking the MC110 path when the branch is
 * MC110 and LimitAlarmStatus is set, and the raw-alarm-word path otherwise.
 */
using System;
using System.Linq;

namespace TalteVik.Domain.ValueObjects.Drivers
{
    public sealed record DriverSnapshot
    {
        /// <summary>
        /// Bits 30 and 31 of a raw alarm word; BuildLampBitsCore sends each one either to a limit
        /// lamp or to alarm lamp bit 16 or 17, depending on routing.
        /// </summary>
        private const uint Bit_InposErr = 0x4000_0000;
        private const uint Bit_OscErr = 0x8000_0000;   // -2147483648 uint view

        /// <summary>
        /// Internal flags produced by GetRoutingBits from DriverSts; they are not wire bits
        /// themselves.
        /// </summary>
        private const uint RoutingBit_InposToLimit = 1u << 0;            // bit0
        private const uint RoutingBit_OscToLimit = 1u << 1;            // bit1


        // ==========================================================================
        // time
        // ==========================================================================

        public DateTime UtcTime { get; }

        // ==========================================================================
        // common telemetry
        // ==========================================================================

        public FirmwareVersion.DriverFirmwareBranch Branch { get; }

        /// <remarks>Spec: Driver Status    bits = BitFlags</remarks>
        public int? DriverSts { get; }
        /// <summary>
        /// Null in any of these nullable fields means no value has been received yet, not false or
        /// zero; the update constructor keeps the previous value when it is given null, and so
        /// does a with-expression (the MC110 parser's).
        /// </summary>
        public bool? ServoOn { get; init => field = value ?? field; }
        public bool? InPosition { get; }
        public bool? AlarmOn { get; }
        public bool? WarningOn { get; }
        public bool? InternalCommandBusy { get; }
        public bool? IsSuppression { get; }
        public char? MpXStatus { get; }

        public int? InposRange { get; }


        /// <summary>
        /// Raw alarm word; AlarmBits and LimitBits return null while it is null, except that
        /// LimitBits still maps for MC110 when LimitAlarmStatus is present.
        /// </summary>
        public uint? Alarm { get; }
        public int? AlarmSub { get; }


        /// <summary>
        /// Only read for the MC110 branch; for other branches the lamp mapping ignores it even if
        /// set.
        /// </summary>
        public int? LimitAlarmStatus { get; }


        public byte? Din2Digits { get; }

        /// <summary>
        /// Raw values and their Rpm or Arms counterparts are stored side by side; nothing here
        /// converts one into the other.
        /// </summary>
        public long? CommandPos { get => _commandPos; init => _commandPos = value ?? _commandPos; }
        public long? CurrentPos { get => _currentPos; init => _currentPos = value ?? _currentPos; }
        private readonly long? _commandPos, _currentPos;
        public long? PositionDelta { get; private set; }
        public int? CommandSpeedRaw { get; }
        public int? CurrentSpeedRaw { get; }
        public int? CommandCurrentRaw { get; }
        public int? CurrentCurrentRaw { get; }
        public double? CommandSpeedRpm { get; }
        public double? CurrentSpeedRpm { get; private set; }
        public double? CommandCurrentArms { get; }
        public double? CurrentCurrentArms { get; }

        /// <summary>
        /// Alarm history slots have no touch flag, so once set they can be replaced but never
        /// cleared by later updates.
        /// </summary>
        public int? AlarmHist1 { get; }
        public int? AlarmHist2 { get; }
        public int? AlarmHist3 { get; }
        public int? AlarmHist4 { get; }
        public int? AlarmHist5 { get; }

        // user interaction

        public byte? AutoTuning { get; }

        // ==========================================================================
        // MC110 legacy samples ($X/$E/$R/$Edev/$Espd and params 85/86/87): set only by the
        // MC110 parsers. Difference and SpeedRpm are that parser's names for PositionDelta and
        // CurrentSpeedRpm; like those they keep their value when given null.
        // ==========================================================================

        public DateTime LastSampleTimeUtc { get; init; }
        public int? BusyCode { get; init; }
        public bool? Busy { get; init; }
        public bool? EmergencyStop { get; init; }
        public bool? IgnoreBE { get; init; }
        public bool? Running { get; init; }
        public bool? Origin { get; init; }
        public bool? Escape { get; init; }
        public bool? Door { get; init; }
        public bool? OriginPos { get; init; }
        public bool? OriginPau { get; init; }
        public bool? EscapePos { get; init; }
        public bool? EscapePau { get; init; }
        public bool? DoorPos { get; init; }
        public bool? DoorPau { get; init; }
        public int? Load { get; init; }
        public long? Difference { get => PositionDelta; init => PositionDelta = value ?? PositionDelta; }
        public int? PositionFollowingSt { get; init; }
        public int? PositionFollowingHostDecel { get; init; }
        public int? MitsPos { get; init; }
        public int? DeviationCounter { get; init; }
        public double? SpeedRpm { get => CurrentSpeedRpm; init => CurrentSpeedRpm = value ?? CurrentSpeedRpm; }
        public int? RawEncoderLatest { get; init; }
        public int? RawEncoderSync { get; init; }
        public uint? Status { get; init; }
        public int? Timer { get; init; }
        public int? DriverStsRaw { get; init; }
        public bool? IsAlarm { get; init; }
        public bool? IsModeChange { get; init; }

        // ==========================================================================
        // property
        // ==========================================================================

        public bool HasStatus => DriverSts.HasValue;

        /// <summary>
        /// True if any raw position, speed or current value is present, including values carried
        /// over from the previous snapshot; unlike TelemetryTouched it says nothing about the
        /// latest update.
        /// </summary>
        public bool HasTelemetry =>
            CommandPos.HasValue || CurrentPos.HasValue || PositionDelta != null
            || CommandSpeedRaw.HasValue || CurrentSpeedRaw.HasValue
            || CommandCurrentRaw.HasValue || CurrentCurrentRaw.HasValue;


        /// <summary>
        /// Set only from the arguments of the constructor that built this snapshot and never copied
        /// from a previous one, so a snapshot that merely inherited telemetry reports false.
        /// </summary>
        public bool TelemetryTouched { get; }

        /// <summary>
        /// The Rpm and Arms values are not part of this check, only the history slots and
        /// AutoTuning.
        /// </summary>
        public bool HasMc200Details => AlarmHist1.HasValue || AlarmHist2.HasValue || AlarmHist3.HasValue || AlarmHist4.HasValue
            || AlarmHist5.HasValue || AutoTuning.HasValue;


        /// <summary>
        /// Builds a reading with only time and branch set and every other value null, so the first
        /// update made from it has nothing to carry over; TelemetryTouched comes out false.
        /// </summary>
        public static DriverSnapshot CreateSeed(DateTime utcTime, FirmwareVersion.DriverFirmwareBranch branch = FirmwareVersion.DriverFirmwareBranch.Unknown) =>
        new DriverSnapshot(
            utcTime, branch,
            driverSts: null, servoOn: null, inPosition: null, alarmOn: null,
            warningOn: null, internalCommandBusy: null,
            mpXStatus: null, alarm: null, alarmSub: null, din2Digits: null,
            commandPos: null, currentPos: null, positionDelta: null,
            commandSpeedRaw: null, currentSpeedRaw: null, commandCurrentRaw: null,
            currentCurrentRaw: null, alarmHist1: null, alarmHist2: null, alarmHist3: null,
            alarmHist4: null, alarmHist5: null, autoTuning: null, commandSpeedRpm: null, 
            currentSpeedRpm: null, commandCurrentArms: null, currentCurrentArms: null, 
            limitAlarmStatus: null, inposRange: null, null, false, false, false, false, false, false);

        /// <summary>
        /// Every value is taken exactly as given with no previous snapshot, so null stays null; the
        /// touch flags here only feed TelemetryTouched.
        /// </summary>
        public DriverSnapshot(
            DateTime utcTime,
            FirmwareVersion.DriverFirmwareBranch branch,
            int? driverSts = null,
            bool? servoOn = null,
            bool? inPosition = null,
            bool? alarmOn = null,
            bool? warningOn = null,
            bool? internalCommandBusy = null,
            char? mpXStatus = null,
            uint? alarm = null,
            int? alarmSub = null,
            byte? din2Digits = null,
            long? commandPos = null,
            long? currentPos = null,
            long? positionDelta = null,
            int? commandSpeedRaw = null,
            int? currentSpeedRaw = null,
            int? commandCurrentRaw = null,
            int? currentCurrentRaw = null,
            int? alarmHist1 = null,
            int? alarmHist2 = null,
            int? alarmHist3 = null,
            int? alarmHist4 = null,
            int? alarmHist5 = null,
            byte? autoTuning = null,
            double? commandSpeedRpm = null,
            double? currentSpeedRpm = null,
            double? commandCurrentArms = null,
            double? currentCurrentArms = null,
            // C1.6 HDR ini from board
            int? limitAlarmStatus = null,
            int? inposRange = null,
            bool? isSuppression = null,
            bool touchCommandCurrent = false,
            bool touchCommandPos = false,
            bool touchCurrentPos = false,
            bool touchPositionDelta = false,
            bool touchCurrentSpeed = false,
            bool touchCurrentCurrent = false)
        {
            // Local or Unspecified times go through ToUniversalTime, which treats Unspecified as
            // local time, so callers should pass UTC to avoid a shift.
            UtcTime = utcTime.Kind == DateTimeKind.Utc
                ? utcTime : utcTime.ToUniversalTime();

            Branch = branch;
            DriverSts = driverSts;
            ServoOn = servoOn;
            InPosition = inPosition;
            AlarmOn = alarmOn;
            WarningOn = warningOn;
            InternalCommandBusy = internalCommandBusy;
            IsSuppression = isSuppression;
            MpXStatus = mpXStatus;
            Alarm = alarm;
            AlarmSub = alarmSub;
            LimitAlarmStatus = limitAlarmStatus;
            Din2Digits = din2Digits;
            CommandPos = commandPos;
            CurrentPos = currentPos;
            PositionDelta = positionDelta;
            CommandSpeedRaw = commandSpeedRaw;
            CurrentSpeedRaw = currentSpeedRaw;
            CommandCurrentRaw = commandCurrentRaw;
            CurrentCurrentRaw = currentCurrentRaw;
            AlarmHist1 = alarmHist1;
            AlarmHist2 = alarmHist2;
            AlarmHist3 = alarmHist3;
            AlarmHist4 = alarmHist4;
            AlarmHist5 = alarmHist5;
            AutoTuning = autoTuning;
            CommandSpeedRpm = commandSpeedRpm;
            CurrentSpeedRpm = currentSpeedRpm;
            CommandCurrentArms = commandCurrentArms;
            CurrentCurrentArms = currentCurrentArms;
            InposRange = inposRange;

            // Only the raw values and touch flags decide this; the Rpm and Arms doubles do not
            // count.
            TelemetryTouched = ComputeTelemetryTouched(
                    commandPos, currentPos, positionDelta,
                    commandSpeedRaw, currentSpeedRaw,
                    commandCurrentRaw, currentCurrentRaw,
                    touchCommandPos, touchCurrentPos, touchPositionDelta,
                    touchCurrentSpeed, touchCurrentCurrent, touchCommandCurrent);
        }

        /// <summary>
        /// Returns true if any raw telemetry value is non-null or any telemetry touch flag is set.
        /// Example: with all values null but touchCurrentPos true, the result is true, because an
        /// explicit clear is still a telemetry write.
        /// </summary>
        private static bool ComputeTelemetryTouched(
            long? commandPos, long? currentPos, long? positionDelta,
            int? commandSpeedRaw, int? currentSpeedRaw,
            int? commandCurrentRaw, int? currentCurrentRaw,
            bool touchCommandPos, bool touchCurrentPos, bool touchPositionDelta,
            bool touchCurrentSpeed, bool touchCurrentCurrent, bool touchCommandCurrent)
        {
            // match constructor-touch semantics
            bool valueTouched =
                commandPos.HasValue || currentPos.HasValue || positionDelta.HasValue
                || commandSpeedRaw.HasValue || currentSpeedRaw.HasValue
                || commandCurrentRaw.HasValue || currentCurrentRaw.HasValue;

            // components: the assigned touch bool means the writer explicitly wrote null
            bool touched = valueTouched
                || touchCommandPos
                || touchCurrentPos
                || touchPositionDelta
                || touchCurrentSpeed || touchCurrentCurrent || touchCommandCurrent;

            return touched;
        }

        /// <summary>
        /// passthru existing values where new incoming data is null, unless explicitly touched flag is set, meaning "not applicable from this event".
        /// </summary>
        public DriverSnapshot(
            DriverSnapshot prev,
            DateTime utcTime,
            int? driverSts = null,
            bool? servoOn = null,
            bool? inPosition = null,
            bool touchInPosition = false,   // new: explicitly allow null
            bool? alarmOn = null,
            bool? warningOn = null,
            bool? internalCommandBusy = null,
            bool? isSuppression = null,
            char? mpXStatus = null,
            bool touchAlarm = false,
            uint? alarm = null,
            bool touchAlarmSub = false,
            int? alarmSub = null,
            byte? din2Digits = null,
            long? commandPos = null,
            long? currentPos = null,
            long? positionDelta = null,
            int? commandSpeedRaw = null,
            int? currentSpeedRaw = null,
            int? commandCurrentRaw = null,
            int? currentCurrentRaw = null,
            int? alarmHist1 = null,
            int? alarmHist2 = null,
            int? alarmHist3 = null,
            int? alarmHist4 = null,
            int? alarmHist5 = null,
            byte? autoTuning = null,
            double? commandSpeedRpm = null,
            double? currentSpeedRpm = null,
            double? commandCurrentArms = null,
            double? currentCurrentArms = null,
            // C1.6 HDR ini from board
            int? limitAlarmStatus = null,
            int? inposRange = null,
            bool touchCommandCurrent = false,
            bool touchCommandPos = false,
            bool touchCurrentPos = false,
            bool touchPositionDelta = false,
            bool touchCurrentSpeed = false,
            bool touchCurrentCurrent = false,
            bool? busy = null,
            int? rawEncoderLatest = null,
            double? motorSpeedRpm = null,
            int? rawEncoderSync = null,
            uint? status = null,
            int? timer = null,
            int? driverStsRaw = null,
            bool? isAlarm = null,
            bool? isModeChange = null)
            : this(prev) // copies the MC110 legacy fields; the rest is set below
        {
            Busy = busy ?? prev.Busy;
            RawEncoderLatest = rawEncoderLatest ?? prev.RawEncoderLatest;
            RawEncoderSync = rawEncoderSync ?? prev.RawEncoderSync;
            Status = status ?? prev.Status;
            Timer = timer ?? prev.Timer;
            DriverStsRaw = driverStsRaw ?? prev.DriverStsRaw;
            IsAlarm = isAlarm ?? prev.IsAlarm;
            IsModeChange = isModeChange ?? prev.IsModeChange;
            // Same UTC normalisation as the full constructor.
            UtcTime = utcTime.Kind == DateTimeKind.Utc
                ? utcTime
                : utcTime.ToUniversalTime();

            // The firmware branch is always inherited; prev must not be null, or this line throws
            // NullReferenceException.
            Branch = prev.Branch;
            DriverSts = driverSts ?? prev.DriverSts;
            ServoOn = servoOn ?? prev.ServoOn;
            // With touchInPosition true the given value is used even when null, which clears the
            // previous reading; without the flag, null means keep prev.InPosition.
            InPosition = touchInPosition ? inPosition : (inPosition ?? prev.InPosition);

            AlarmOn = alarmOn ?? prev.AlarmOn;

            WarningOn = warningOn ?? prev.WarningOn;
            InternalCommandBusy = internalCommandBusy ?? prev.InternalCommandBusy;
            IsSuppression = isSuppression ?? prev.IsSuppression;
            MpXStatus = mpXStatus ?? prev.MpXStatus;
            // Alarm and AlarmSub have separate touch flags, so one can be cleared while the other
            // is carried forward.
            Alarm = touchAlarm ? alarm : (alarm ?? prev.Alarm);
            AlarmSub = touchAlarmSub ? alarmSub : (alarmSub ?? prev.AlarmSub);
            LimitAlarmStatus = limitAlarmStatus ?? prev.LimitAlarmStatus;
            Din2Digits = din2Digits ?? prev.Din2Digits;
            _commandPos = touchCommandPos ? commandPos : (commandPos ?? prev.CommandPos);
            _currentPos = touchCurrentPos ? currentPos : (currentPos ?? prev.CurrentPos);
            PositionDelta = touchPositionDelta ? positionDelta : (positionDelta ?? prev.PositionDelta);
            // CommandSpeedRaw and CommandSpeedRpm have no touch flag, so a null here always keeps
            // the previous value. touchCurrentSpeed governs both current-speed fields, and
            // touchCommandCurrent and touchCurrentCurrent each govern a raw field and an Arms
            // field together.
            CommandSpeedRaw = commandSpeedRaw ?? prev.CommandSpeedRaw;
            CurrentSpeedRaw = touchCurrentSpeed ? currentSpeedRaw : (currentSpeedRaw ?? prev.CurrentSpeedRaw);
            CommandCurrentRaw = touchCommandCurrent ? commandCurrentRaw : (commandCurrentRaw ?? prev.CommandCurrentRaw);
            CurrentCurrentRaw = touchCurrentCurrent ? currentCurrentRaw : (currentCurrentRaw ?? prev.CurrentCurrentRaw);
            AlarmHist1 = alarmHist1 ?? prev.AlarmHist1;
            AlarmHist2 = alarmHist2 ?? prev.AlarmHist2;
            AlarmHist3 = alarmHist3 ?? prev.AlarmHist3;
            AlarmHist4 = alarmHist4 ?? prev.AlarmHist4;
            AlarmHist5 = alarmHist5 ?? prev.AlarmHist5;
            AutoTuning = autoTuning ?? prev.AutoTuning;
            CommandSpeedRpm = commandSpeedRpm ?? prev.CommandSpeedRpm;
            CurrentSpeedRpm = touchCurrentSpeed ? currentSpeedRpm : (currentSpeedRpm ?? motorSpeedRpm ?? prev.CurrentSpeedRpm);
            CommandCurrentArms = touchCommandCurrent ? commandCurrentArms : (commandCurrentArms ?? prev.CommandCurrentArms);
            CurrentCurrentArms = touchCurrentCurrent ? currentCurrentArms : (currentCurrentArms ?? prev.CurrentCurrentArms);
            InposRange = inposRange ?? prev.InposRange;

            // Computed from this update's arguments only, not from the merged values, so
            // carried-over telemetry does not set it.
            TelemetryTouched = ComputeTelemetryTouched(
                commandPos, currentPos, positionDelta,
                commandSpeedRaw, currentSpeedRaw,
                commandCurrentRaw, currentCurrentRaw,
                touchCommandPos, touchCurrentPos, touchPositionDelta,
                touchCurrentSpeed, touchCurrentCurrent, touchCommandCurrent);
        }

        /// <summary>
        /// Maps DriverSts bit 0x1000 to RoutingBit_InposToLimit and bit 0x2000 to
        /// RoutingBit_OscToLimit. Example: DriverSts 0x3000 gives 3. A null DriverSts gives 0, so
        /// on the raw-word path both error bits then go to alarm lamps.
        /// </summary>
        private uint GetRoutingBits()
        {
            if (!DriverSts.HasValue) return 0;
            int driverStatus = DriverSts.Value;
            uint value = 0u;
            if ((driverStatus & 0x1000) != 0) value |= RoutingBit_InposToLimit;
            if ((driverStatus & 0x2000) != 0) value |= RoutingBit_OscToLimit;
            return value;
        }

        /// <summary>
        /// Null when there is no alarm word or the branch is Unknown; otherwise the alarm half of
        /// what BuildLampBitsCore produces.
        /// </summary>
        public uint? AlarmBits
        {
            get {
                if (Alarm is null) return null;
                if (Branch == FirmwareVersion.DriverFirmwareBranch.Unknown) return null; // C2.1 generalist.

                uint routingBits = GetRoutingBits();
                // Passing LimitAlarmStatus only for MC110 is what selects the MC110 path in
                // BuildLampBitsCore; other branches always take the raw-alarm-word path.
                int? limitAlarmStatusUseIfMc110 = FirmwareVersion.IsMc110(Branch) ? LimitAlarmStatus : null; // will be null if not mc110

                BuildLampBitsCore(Alarm!.Value, routingBits, limitAlarmStatusUseIfMc110, out var alarmBits, out _);

                return alarmBits;
            }
        }

        /// <summary>
        /// Null for an Unknown branch, or when there is neither an alarm word nor an MC110
        /// LimitAlarmStatus to map.
        /// </summary>
        public uint? LimitBits
        {
            get {
                bool isMc110 = FirmwareVersion.IsMc110(Branch);

                //  C1.2 separation: generic versus mc110 specific.
                if (Branch == FirmwareVersion.DriverFirmwareBranch.Unknown) return null;

                int? limitAlarmStatusUseIfMc110 = isMc110 ? LimitAlarmStatus : null; // may still be null with MC110


                // Generic compute is when we have only alarm data, where  without routing 
                //   MC110-specific LimitAlarmStatus data, Limit mapping is unknown. 

                // simpler cases
                if (Alarm is null && (!isMc110 || !limitAlarmStatusUseIfMc110.HasValue)) return null;

                uint routingBits = GetRoutingBits();

                // With Alarm null this only runs on the MC110 path, where the limit lamps come
                // wholly from LimitAlarmStatus and the zero alarm word does not affect them.
                BuildLampBitsCore(
                    Alarm ?? 0u,  // can be null if MC110 + LimitAlarmStatus present
                    routingBits,
                    limitAlarmStatusUseIfMc110,
                    out _,
                    out var limitBits);

                return limitBits;
            }
        }

        /// <summary>
        /// Both visibility checks read the computed lamp words, so they are false whenever those
        /// words are null.
        /// </summary>
        public bool HasVisibleAlarm => IsVisibleBitWord(AlarmBits);

        public bool HasVisibleLimitAlarm => IsVisibleBitWord(LimitBits);

        public bool HasVisibleAlarmBits => HasVisibleAlarm || HasVisibleLimitAlarm;

        /// <summary>
        /// A word counts as visible only if it is present, not zero and not all ones; uint.MaxValue
        /// is excluded along with zero.
        /// </summary>
        private static bool IsVisibleBitWord(uint? bits) => bits is not null && bits != 0 && bits != uint.MaxValue;

        // True if alarm is considered real — either explicit signal or mapped bits
        public bool IsAlarmActive => HasVisibleAlarmBits || AlarmOn == true;

        // Core mapping
        private static void BuildLampBitsCore(
            uint alarmWord,
            uint routingBits,
            int? limitAlarmStatus,
            out uint alarmLampBits,
            out uint limitLampBits)
        {
            // Produces both lamp words from one alarm word; these two flags decide whether
            // InposErr and OscErr light limit lamp bit 8 or 9, or alarm lamp bit 16 or 17.
            bool routeToLimit = (routingBits & RoutingBit_InposToLimit) != 0;
            bool oscToLimit = (routingBits & RoutingBit_OscToLimit) != 0;

            // A LimitAlarmStatus value, which callers pass only for MC110, selects this path
            // whatever the alarm word holds.
            if (limitAlarmStatus.HasValue)
            {
                // MC110+: wire value is already split — use LimitAlarmStatus directly,
                // routing bits are irrelevant
                routeToLimit = true;
                oscToLimit = true; // wire value handles both cases

                // The low 16 bits of the alarm word become the alarm lamps; its upper bits are not
                // mapped on this path. Example: alarm word 0x0004_0012 gives alarm lamps 0x0012.
                alarmLampBits = alarmWord & 0xFFFFu; // low 16-bit

                int ls = limitAlarmStatus.Value;
                uint limitBits = 0u;

                // Each listed status bit lights one limit lamp bit in a fixed order, and unlisted
                // bits such as 0x0004 or 0x0040 light none. Example: status 0x0009 sets lamp bits
                // 0 and 2, giving 0x5, and 0x8000 gives 0x400.
                if ((ls & 0x0001) != 0) limitBits |= 1u << 0;
                if ((ls & 0x0002) != 0) limitBits |= 1u << 1;
                if ((ls & 0x0008) != 0) limitBits |= 1u << 2;
                if ((ls & 0x0010) != 0) limitBits |= 1u << 3;
                if ((ls & 0x0020) != 0) limitBits |= 1u << 4;
                if ((ls & 0x0080) != 0) limitBits |= 1u << 5;
                if ((ls & 0x0100) != 0) limitBits |= 1u << 6;
                if ((ls & 0x0200) != 0) limitBits |= 1u << 7;
                if ((ls & 0x8000) != 0) limitBits |= 1u << 10;
                if ((ls & 0x40000000) != 0) // InposErr in limit word
                {
                    if (routeToLimit) limitBits |= 1u << 8;
                    else alarmLampBits |= 0x00010000u;
                }
                if ((ls & 0x80000000) != 0) // OscErr in limit word
                {
                    if (oscToLimit) limitBits |= 1u << 9;
                    else alarmLampBits |= 0x00020000u;
                }

                limitLampBits = limitBits;
            }
            else
            {
                // Legacy MP_X: alarm word is raw hex, route individual bits manually
                alarmLampBits = alarmWord & 0x7FFFu;

                // On the raw-word path the low 15 bits are the alarm lamps, and alarm word bits 16
                // to 20 become limit lamp bits 0, 1, 4, 5 and 7.
                uint limitBits = 0u;

                if ((alarmWord & 0x00010000u) != 0) limitBits |= 1u << 0;
                if ((alarmWord & 0x00020000u) != 0) limitBits |= 1u << 1;
                if ((alarmWord & 0x00040000u) != 0) limitBits |= 1u << 4;
                if ((alarmWord & 0x00080000u) != 0) limitBits |= 1u << 5;
                if ((alarmWord & 0x00100000u) != 0) limitBits |= 1u << 7;

                // Example: alarm word 0x4000_0003 with DriverSts lacking 0x1000 gives alarm lamps
                // 0x10003 and limit lamps 0; with DriverSts 0x1000 it gives alarm lamps 0x3 and
                // limit lamps 0x100.
                if ((alarmWord & Bit_InposErr) != 0)
                {
                    if (routeToLimit) limitBits |= 1u << 8;
                    else alarmLampBits |= 0x00010000u;
                }

                // Bit 31 follows the same choice using DriverSts bit 0x2000: either limit lamp bit
                // 9 (0x200) or alarm lamp bit 17 (0x20000).
                if ((alarmWord & Bit_OscErr) != 0)
                {
                    if (oscToLimit) limitBits |= 1u << 9;
                    else alarmLampBits |= 0x00020000u;
                }

                // Both out parameters are assigned on every path, so callers may discard either
                // one.
                limitLampBits = limitBits;
            }
        }
    }
}
