/*
 * Decides whether an alarm counts as active, either from a snapshot or from the cached alarm
 * parameter.
 */
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics
{
    public static class HighSpeedAlarmPolicy
    {
        public static bool ComputeAlarmActive(DriverSnapshot snap, bool highSpeed, FirmwareVersion.DriverFirmwareBranch branch)
        {
            // Outside high-speed mode the snapshot flag is used as is. In high-speed mode, every
            // branch except Mc300_Fw400 reports no alarm.
            if (!highSpeed)
                return snap.IsAlarmActive;

            // FW400 graph is the only branch that should use driver alarm bits in high-speed mode.
            return branch == FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400 && snap.IsAlarmActive;
        }

        public static bool TryGetAlarmActiveFromCache(IConnectionInfoSource info, out bool active)
        {
            active = false;
            IReadOnlyList<string>? cache = info.CurrentParameterList;
            if (cache is null || cache.Count == 0)
                return false;

            FirmwareVersion fw = info.RoutingFirmwareVersion;
            // Firmware main versions 1–299 use list index 86; main version 0 and versions from 300
            // up use 425.
            int alarmParamNo = (fw.Main > 0 && fw.Main < 300) ? 86 : 425;
            if ((uint)alarmParamNo >= (uint)cache.Count)
                return false;

            if (!Fw300StatusAlarmCodec.TryParseBitWord32(cache[alarmParamNo], out uint word))
                return false;

            // Both the all-zero word and the all-ones word count as inactive, and any other word
            // is active. The method returns true whenever the word parses, even when the alarm is
            // inactive.
            active = word != 0U && word != uint.MaxValue;
            return true;
        }
    }
}
