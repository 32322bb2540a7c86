/*
 * Turns alarm and limit-alarm bit words into a number label and a description looked up in
 * AlarmDefinitionCatalog, with "－" marking an empty field. ComposeOccurrence unwraps a
 * DriverSnapshot and passes its bits to ComposeOccurrenceFromBits. That method reports only the
 * first defined alarm bit, else the first defined limit bit, else an undefined or multiple-bits
 * message. ComposeHistoryText maps one history word and special-cases three bit values before the
 * catalog lookup.
 */
using TalteVik.Domain.Language;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics;

public static class AlarmTextComposer
{
    public readonly struct Occurrence
    {
        public Occurrence(string noText, string descText)
        {
            NoText = noText ?? "";
            DescText = descText ?? "";
        }

        public string NoText { get; }
        public string DescText { get; }
    }

    public static Occurrence ComposeOccurrence(
        DriverSnapshot snap,
        int driverFirmCode = 0,
        bool includeSub = true)
    {
        if (snap == null)
            return new Occurrence("－", "－");

        // A snapshot with neither field read yields dashes; if only one field is present, the
        // other counts as zero.
        bool hasAlarm = snap.AlarmBits.HasValue;
        bool hasLimit = snap.LimitBits.HasValue;
        if (!hasAlarm && !hasLimit)
            return new Occurrence("－", "－");

        uint alarmBits = snap.AlarmBits ?? 0u;
        uint limitBits = snap.LimitBits ?? 0u;
        int sub = includeSub ? (snap.AlarmSub ?? 0) : 0;

        return ComposeOccurrenceFromBits(alarmBits, limitBits, sub, driverFirmCode, includeSub);
    }

    public static string ComposeHistoryText(
        int histValue,
        int? driverSts,
        DriverFirmwareBranch branch)
    {
        // Reinterpreting the signed value as uint lets the top bit compare equal: -2147483648
        // becomes 0x80000000u.
        uint histBits = unchecked((uint)histValue);

        // Here and in the next block, a set driverSts bit (0x1000 for 17, 0x2000 for 18) selects
        // limit-alarm text for the same number; otherwise, including when driverSts is null, plain
        // alarm text is used.
        if (histBits == 0x40000000u)
        {
            bool heavy = driverSts.HasValue && ((driverSts.Value & 0x00001000) != 0);
            return heavy
                ? AlarmDefinitionCatalog.Text.GetLimitAlarmText(17)
                : AlarmDefinitionCatalog.Text.GetAlarmText(17, 0);
        }

        if (histBits == 0x80000000u)
        {
            bool heavy = driverSts.HasValue && ((driverSts.Value & 0x00002000) != 0);
            return heavy
                ? AlarmDefinitionCatalog.Text.GetLimitAlarmText(18)
                : AlarmDefinitionCatalog.Text.GetAlarmText(18, 0);
        }

        // This bit shows as a dash except on the Mc110_Fw000 and Mc110_Fw210 branches, where it
        // falls through to the catalog lookup.
        if (histBits == 0x00008000u
            && branch != DriverFirmwareBranch.Mc110_Fw000
            && branch != DriverFirmwareBranch.Mc110_Fw210)
        {
            return "－";
        }

        return AlarmDefinitionCatalog.Text.GetHistoryText(histBits);
    }

    public static Occurrence ComposeOccurrenceFromBits(
        uint alarmBitsRaw,
        uint limitBits,
        int alarmSub,
        int driverFirmCode = 0,
        bool includeSub = true)
    {
        int subValue = includeSub ? alarmSub : 0;

        foreach (var d in AlarmDefinitionCatalog.AlarmDefsForHistory)
        {
            if ((alarmBitsRaw & d.Bit) == 0)
                continue;

            string noText = $"ALM {d.No}";
            string descText = AlarmDefinitionCatalog.Text.GetAlarmText(d.No, subValue);
            // Empty catalog text falls back to the multiple-bits message built from the raw alarm
            // word.
            if (string.IsNullOrWhiteSpace(descText))
                descText = string.Format(AppText.Msg_Alarm_Multiple_Format, alarmBitsRaw);

            return new Occurrence(noText, descText);
        }

        foreach (var d in AlarmDefinitionCatalog.LimitDefsForHistory)
        {
            if ((limitBits & d.Bit) == 0)
                continue;

            string noText = $"L-ALM {d.No}";

            string descText;
            // Only the limit definition with bit 0x80 uses the sub code and driverFirmCode; with
            // includeSub false it gets the plain limit text.
            if (includeSub && d.Bit == 0x80u)
            {
                descText = AlarmDefinitionCatalog.Text.GetLimitAlarmTextWithSub(
                    d.No,
                    d.Bit,
                    unchecked((uint)subValue),
                    driverFirmCode);
            }
            else
            {
                descText = AlarmDefinitionCatalog.Text.GetLimitAlarmText(d.No);
            }

            if (string.IsNullOrWhiteSpace(descText))
                descText = string.Format(AppText.Msg_Alarm_Multiple_Format, limitBits);

            return new Occurrence(noText, descText);
        }

        uint combined = alarmBitsRaw | limitBits;
        if (combined != 0)
        {
            // The & operator binds tighter than |, so this is the alarm bits outside
            // KnownAlarmMask OR'd with the limit bits outside KnownLimitMask, merged into one word
            // for the message.
            uint unknownAlarm = alarmBitsRaw
                                & ~AlarmDefinitionCatalog.KnownAlarmMask
                                | limitBits & ~AlarmDefinitionCatalog.KnownLimitMask;

            if (unknownAlarm != 0)
                return new Occurrence("－", string.Format(AppText.Msg_Alarm_Undefined_Format, unknownAlarm));

            return new Occurrence("－", string.Format(AppText.Msg_Alarm_Multiple_Format, combined));
        }

        return new Occurrence("－", AppText.Msg_Alarm_None);
    }
}
