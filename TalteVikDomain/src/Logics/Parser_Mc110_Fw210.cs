/*
 * Turns one raw drive sample at a time into a new snapshot, choosing the branch by the sample's
 * source tag: $X, $E, $R, $Edev and $Espd samples, or numbered parameter lines. Each $-sample
 * sets the field it just read and gives the other sample fields null, which DriverSnapshot takes
 * as "not read here", so they keep their earlier values within the polling cycle. Parameter lines
 * instead update single fields or cache settings in the parser. The cached direction and encoder
 * settings feed the later position difference and RPM calculations. An $E encoder average is kept
 * until the next $R or $X, so that an $R arriving right after an $E can be paired with it to give
 * a difference.
 */
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics
{
    public sealed class Parser_Mc110_Fw210
    {
        /// <summary>
        /// Averaging helper applied to every parsed $E encoder value. Its state lives as long as
        /// this parser, so sharing one parser across drives would mix their readings into one
        /// average.
        /// </summary>
        private readonly Parser_Mc110_Fw000.LegacyEAvg5 _eAvg = new();

        /// <summary>
        /// Latest $E average and whether it is still waiting for an $R. Only $E sets the flag, and
        /// only $R and $X clear it; $Edev, $Espd and parameter lines leave it as it is.
        /// </summary>
        private int _pairEAvg;
        private bool _hasPairE;

        private int? _Dir;
        private int? _SensorType;
        private int? _EncPulseHigh;
        private int? _EncPulseLow;
        private int? _SpeedCoefSel;

        /// <summary>
        /// Returns true whenever the source is recognised, even if the value fails to parse; in
        /// that case next is just prev. Returns false only for an unknown source or a parameter
        /// line whose number or value does not parse.
        /// </summary>
        public bool TryApply(DriverSnapshot prev, in DriverSampleRaw raw, out DriverSnapshot next)
        {
            // With no previous snapshot, parsing starts from a seed built from this sample's time
            // and an unknown firmware branch.
            next = prev ?? DriverSnapshot.CreateSeed(raw.UtcTime, TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch.Unknown);

            var src = raw.Source ?? "";
            // Spaces, tabs, line breaks and NUL characters are stripped from both ends before any
            // number parsing.
            var v = (raw.Text ?? "").Trim(' ', '\t', '\r', '\n', '\0');

            // 1) sample-only
            if (src.Equals("$X", StringComparison.OrdinalIgnoreCase))
            {
                // An $X sample ends any pending $E/$R pairing, so an encoder average read before
                // it can never be matched with a later command.
                _hasPairE = false;

                // Only Busy is filled from an $X sample (as on Fw000); IgnoreBE is forced to false.
                next = next with
                {
                    LastSampleTimeUtc = raw.UtcTime,

                    Busy = Parser_Mc110_Fw000.Common.ParseBusyFromX(v),
                    BusyCode = null,
                    EmergencyStop = null,
                    IgnoreBE = false,
                    Running = null,
                    Origin = null,
                    Escape = null,
                    Door = null,
                    OriginPos = null,
                    OriginPau = null,
                    EscapePos = null,
                    EscapePau = null,
                    DoorPos = null,
                    DoorPau = null,

                    Load = null,
                    CurrentPos = null,
                    CommandPos = null,
                    Difference = null,
                    PositionFollowingSt = null,
                    PositionFollowingHostDecel = null,
                    MitsPos = null,
                    DeviationCounter = null,
                    SpeedRpm = null,
                };
                return true;
            }

            if (src.Equals("$E", StringComparison.OrdinalIgnoreCase))
            {
                // An unparseable encoder value changes nothing, including the pending pairing
                // state.
                if (!Parser_Mc110_Fw000.Common.TryParseInt32Loose(v, out var encoder))
                    return true;

                // The snapshot gets the averaged value, not the raw encoder reading.
                var avg = _eAvg.Apply(encoder);

                next = next with
                {
                    LastSampleTimeUtc = raw.UtcTime,

                    CurrentPos = avg,
                    ServoOn = null,
                    BusyCode = null,
                    Busy = null,
                    EmergencyStop = null,
                    IgnoreBE = false,
                    Running = null,
                    Origin = null,
                    Escape = null,
                    Door = null,
                    OriginPos = null,
                    OriginPau = null,
                    EscapePos = null,
                    EscapePau = null,
                    DoorPos = null,
                    DoorPau = null,
                    Load = null,
                    CommandPos = null,
                    Difference = null,
                    PositionFollowingSt = null,
                    PositionFollowingHostDecel = null,
                    MitsPos = null,
                    DeviationCounter = null,
                    SpeedRpm = null,
                };

                // Remember the average so the next $R can compute a difference against it.
                _pairEAvg = avg;
                _hasPairE = true;
                return true;
            }

            if (src.Equals("$R", StringComparison.OrdinalIgnoreCase))
            {
                // An unparseable command leaves both the snapshot and any pending $E average in
                // place for a later $R.
                if (!Parser_Mc110_Fw000.Common.TryParseInt32Loose(v, out var command))
                    return true;

                next = next with
                {
                    LastSampleTimeUtc = raw.UtcTime,

                    CommandPos = command,

                    ServoOn = null,
                    BusyCode = null,
                    Busy = null,
                    EmergencyStop = null,
                    IgnoreBE = false,
                    Running = null,
                    Origin = null,
                    Escape = null,
                    Door = null,
                    OriginPos = null,
                    OriginPau = null,
                    EscapePos = null,
                    EscapePau = null,
                    DoorPos = null,
                    DoorPau = null,
                    Load = null,
                    CurrentPos = null,
                    Difference = null,
                    PositionFollowingSt = null,
                    PositionFollowingHostDecel = null,
                    MitsPos = null,
                    DeviationCounter = null,
                    SpeedRpm = null,
                };

                // A difference is computed only when an $E is pending and parameter 31 has already
                // supplied a direction. Otherwise Difference stays null.
                if (_hasPairE && next.ServoOn is not true && _Dir != null)
                {
                    next = next with
                    {
                        Difference = Parser_Mc110_Fw000.Common.CalcLegacyDelta(command, _pairEAvg, _Dir.Value),
                    };
                }

                // Cleared whether or not a difference was produced, so each $E average is used by
                // at most one $R.
                _hasPairE = false;
                return true;
            }

            if (src.Equals("$Edev", StringComparison.OrdinalIgnoreCase))
            {
                // A deviation sample supplies the difference directly, with no pairing or
                // direction needed.
                if (Parser_Mc110_Fw000.Common.TryParseInt32Loose(v, out var dev))
                {
                    next = next with
                    {
                        LastSampleTimeUtc = raw.UtcTime,

                        Difference = dev,

                        ServoOn = null,
                        BusyCode = null,
                        Busy = null,
                        EmergencyStop = null,
                        IgnoreBE = false,
                        Running = null,
                        Origin = null,
                        Escape = null,
                        Door = null,
                        OriginPos = null,
                        OriginPau = null,
                        EscapePos = null,
                        EscapePau = null,
                        DoorPos = null,
                        DoorPau = null,
                        Load = null,
                        CurrentPos = null,
                        CommandPos = null,
                        DeviationCounter = null,
                        PositionFollowingSt = null,
                        PositionFollowingHostDecel = null,
                        MitsPos = null,
                        SpeedRpm = null,
                    };
                }
                return true;
            }

            if (src.Equals("$Espd", StringComparison.OrdinalIgnoreCase))
            {
                // An unparseable speed value leaves the snapshot unchanged.
                if (!Parser_Mc110_Fw000.Common.TryParseInt32Loose(v, out var espd))
                    return true;

                next = next with
                {
                    LastSampleTimeUtc = raw.UtcTime,

                    PositionFollowingHostDecel = espd,

                    ServoOn = null,
                    BusyCode = null,
                    Busy = null,
                    EmergencyStop = null,
                    IgnoreBE = false,
                    Running = null,
                    Origin = null,
                    Escape = null,
                    Door = null,
                    OriginPos = null,
                    OriginPau = null,
                    EscapePos = null,
                    EscapePau = null,
                    DoorPos = null,
                    DoorPau = null,
                    Load = null,
                    CurrentPos = null,
                    CommandPos = null,
                    Difference = null,
                    PositionFollowingSt = null,
                    MitsPos = null,
                    DeviationCounter = null,
                };

                // RPM is null until parameter 36 has arrived and the encoder pulse count works out
                // positive; only then is the snapshot rebuilt with SpeedRpm set.
                var rpm = TryCalcSpeedRpmFromEspd(espd);
                if (rpm != null)
                {
                    next = next with
                    {
                        LastSampleTimeUtc = raw.UtcTime,

                        SpeedRpm = rpm,

                        ServoOn = null,
                        BusyCode = null,
                        Busy = null,
                        EmergencyStop = null,
                        IgnoreBE = false,
                        Running = null,
                        Origin = null,
                        Escape = null,
                        Door = null,
                        OriginPos = null,
                        OriginPau = null,
                        EscapePos = null,
                        EscapePau = null,
                        DoorPos = null,
                        DoorPau = null,
                        Load = null,
                        CurrentPos = null,
                        CommandPos = null,
                        Difference = null,
                        PositionFollowingSt = null,
                        PositionFollowingHostDecel = espd,
                        MitsPos = null,
                        DeviationCounter = null
                    };
                }
                return true;
            }

            // ✅ fallback: "090 123" 같은 파라미터어 라인 (DTA가 이렇게 주는 케이스 대비)
            if (Parser_Mc110_Fw000.Common.TryParseParamNo(src, out var paramNo) &&
                Parser_Mc110_Fw000.Common.TryParseInt32Loose(v, out var pv))
            {
                // Parameter 87 is handed to the shared status decoder, which writes into next by
                // reference; no fields are nulled here.
                if (paramNo == 87) { Parser_Mc110_Fw000.Common.ApplyLegacyDriverStsEncoding(pv, raw.UtcTime, ref next); return true; }

                if (paramNo == 86)
                {
                    // A value of -1 is skipped; every other field keeps its value from prev.
                    if (pv != -1) next = next with { LastSampleTimeUtc = raw.UtcTime, CommandPos = pv };
                    return true;
                }

                if (paramNo == 85)
                {
                    // Because parameters 86 and 85 only touch their own field, a run of 86 then 85
                    // leaves both positions set for parameter 31 to use.
                    if (pv != -1) next = next with { LastSampleTimeUtc = raw.UtcTime, CurrentPos = pv };
                    return true;
                }

                if (paramNo == 31)
                {
                    // A -1 keeps the earlier direction, and the difference below is still
                    // recomputed with it.
                    if (pv != -1) _Dir = pv;

                    var cmd = next.CommandPos;
                    var cur = next.CurrentPos;

                    if (next.ServoOn is not true && cmd != null && cur != null && _Dir != null)
                    {
                        next = next with
                        {
                            LastSampleTimeUtc = raw.UtcTime,

                            Difference = Parser_Mc110_Fw000.Common.CalcLegacyDelta(cmd.Value, cur.Value, _Dir.Value),
                            ServoOn = null,
                            BusyCode = null,
                            Busy = null,
                            EmergencyStop = null,
                            IgnoreBE = false,
                            Running = null,
                            Origin = null,
                            Escape = null,
                            Door = null,
                            OriginPos = null,
                            OriginPau = null,
                            EscapePos = null,
                            EscapePau = null,
                            DoorPos = null,
                            DoorPau = null,
                            Load = null,
                            CurrentPos = null,
                            CommandPos = null,
                            PositionFollowingSt = null,
                            PositionFollowingHostDecel = null,
                            MitsPos = null,
                            DeviationCounter = null
                        };
                    }
                    return true;
                }

                // These parameters are only cached for the RPM calculation. Any other parameter
                // number is accepted and ignored, still returning true.
                if (paramNo == 38 && pv != -1) _SensorType = pv;
                if (paramNo == 34 && pv != -1) _EncPulseHigh = pv;
                if (paramNo == 35 && pv != -1) _EncPulseLow = pv;
                if (paramNo == 36 && pv != -1) _SpeedCoefSel = pv;

                return true;
            }

            // An unrecognised line leaves next as prev, or as the seed when prev is null.
            return false;
        }

        /// <summary>
        /// Converts an $Espd value to RPM from the cached parameters; returns null when any input
        /// is missing or not positive.
        /// </summary>
        private double? TryCalcSpeedRpmFromEspd(int espd)
        {
            // Param36 없으면 계산 불가
            if (_SpeedCoefSel == null) return null;

            // The pulse count comes from parameters 34, 35 and 38 through the shared helper.
            // Rejecting values of zero or below also rules out dividing by zero.
            int mec = Parser_Mc110_Fw000.Common.CalcMotorEncoderPulse(_EncPulseHigh, _EncPulseLow, _SensorType);

            if (mec <= 0) return null;

            var speedCoef = TalteVik.Domain.StaticValues.AppRuntimeConfig.GraphLegacyFw.GetSpeedCoefFromParam36(_SpeedCoefSel.Value);
            // Worked example: espd 1, coefficient 1 and pulse count 7 give -1 × 1 × 1 × 60 / 7 =
            // -8.5714…, which rounds to -8.57. Note the sign flip: a positive espd yields a
            // negative RPM.
            if (speedCoef <= 0d) return null;

            // legacy 코드: (-1) * espd * speedCoef * 60 / mec
            // 결과는 RPM이라 소수 필요 → double로
            var rpm = (-1.0) * espd * speedCoef * 60.0 / mec;

            // round(2)
            return Math.Round(rpm, 2, MidpointRounding.AwayFromZero);
        }
    }
}
