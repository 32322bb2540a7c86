/*
 * Copies snapshot values into raw slots 0–4, 6 and 9, using 0 where the snapshot has no value.
 * Slots 5, 7, 8 and 10 keep whatever they held before.
 */
using System.Runtime.CompilerServices;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.Logics;

/// <summary>
/// FW 0.500.04 用 signal mapper。
/// DriverSnapshot から raw10 の位置・速度・電流・Alarm を組み立てる。
/// 値のない項目は 0 とし、設定しない要素はそのまま残す。
/// </summary>
public static class GraphSignalMapper_Fw000
{
    public static void BuildRaw10_FromSnapshot(in DriverSnapshot snap, long[] raw10)
    {
        if (raw10 == null) throw new ArgumentNullException(nameof(raw10));
        // raw10 must have at least 7 elements, or IndexOutOfRangeException is thrown.
        raw10[0] = snap.CommandPos ?? 0;
        raw10[1] = snap.CurrentPos ?? 0;
        raw10[2] = snap.PositionDelta ?? 0;
        raw10[3] = snap.CommandSpeedRaw ?? 0;
        raw10[4] = snap.CurrentSpeedRaw ?? 0;
        raw10[6] = snap.CurrentCurrentRaw ?? 0;
        // Alarm: 配列長が足りる場合のみ設定する。
        if (raw10.Length >= 10) raw10[9] = snap.Alarm ?? 0;
    }
}
