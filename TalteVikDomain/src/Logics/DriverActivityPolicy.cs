/*
 * Derives the servo, alarm and in-position indicator state from a DriverSnapshot. For fields the
 * snapshot leaves null, it carries forward the previous state. Alarm state is always recomputed
 * through HighSpeedAlarmPolicy.
 */
using TalteVik.Domain.ValueObjects.Drivers;
using static TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Domain.Logics;

public readonly record struct DriverActivity(
    bool ServoKnown,
    bool ServoOn,
    bool AlarmActive,
    bool InPosition
);

public static class DriverActivityPolicy
{
    /// <summary>
    /// DriverSnapshot（入力）から、上位（MainWindow/Shell）が欲しい点灯状態を算出する純粋関数。
    /// 既存のガード順／条件を維持すること。
    /// </summary>
    public static DriverActivity Compute(
        DriverActivity prev,
        DriverSnapshot snap,
        bool highSpeed,
        bool highSpeedInPositionActive,
        DriverFirmwareBranch branch)
    {
        bool servoKnown = prev.ServoKnown;
        bool servoOn = prev.ServoOn;
        bool inPos = prev.InPosition;

        if (snap.ServoOn is bool sv)
        {
            servoKnown = true;
            servoOn = sv;
        }

        bool alarmActive = HighSpeedAlarmPolicy.ComputeAlarmActive(snap, highSpeed, branch);

        // In high-speed mode, in-position is not carried forward. It is true only when
        // highSpeedInPositionActive is set and the snapshot reports true, and false otherwise,
        // even if prev was true.
        if (highSpeed)
        {
            bool inPosOn = highSpeedInPositionActive && snap.InPosition is bool inPosSnap
                ? inPosSnap
                : false;

            inPos = inPosOn;
        }
        else
        {
            if (snap.InPosition is bool ip)
                inPos = ip;
        }

        return new DriverActivity(servoKnown, servoOn, alarmActive, inPos);
    }
}
