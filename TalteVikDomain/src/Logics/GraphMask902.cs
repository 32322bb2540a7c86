/*
 * Bit helpers for the capture mask. Bits 0–8 are sent to the firmware, while slots 9 and 10 exist
 * only in the application. Every firmware-facing helper clips its result to 0x01FF, so slots 9 and
 * 10 never leave the application.
 */
namespace TalteVik.Domain.Logics;

/// <summary>
/// 波形取得 bit マスク（mask902）の定義。
///
/// FW bit（9 個、bit0-8）:
///   bit0: 指令位置 / 1: 現在位置 / 2: 偏差 / 3: 指令速度 /
///   4: 現在速度 / 5: 指令電流 / 6: 現在電流 / 7: 指令電流(abs) / 8: 現在電流(abs)
///
/// Application slot（合成のみ、FW マスクからは除去）:
///   9: Alarm / 10: Inposition
/// </summary>
public static class GraphMask902
{
    public const int Bit_CommandPos = 0;
    public const int Bit_CurrentPos = 1;
    public const int Bit_PositionDelta = 2;
    public const int Bit_CommandSpeed = 3;
    public const int Bit_CurrentSpeed = 4;
    public const int Bit_CommandCurrent = 5;
    public const int Bit_CurrentCurrent = 6;
    public const int Bit_CommandCurrentAbs = 7;
    public const int Bit_CurrentCurrentAbs = 8;
    public const int Slot_Alarm = 9;
    public const int Slot_InPosition = 10;

    public const int SignalCount = 11;

    /// <summary>
    /// Covers all 11 slots, including the application slots, so it is wider than the 0x01FF that
    /// the firmware helpers clip to.
    /// </summary>
    public const int FullAvailMask = 0x07FF; // 11 bits: bit0-10

    public const int DefaultMask902 = 0x005C;
    public const int SafeFixedMask902 = 0x0198;
    /// <summary>
    /// Bits 0, 1, 2, 4, 5 and 6 give 0x0077.
    /// </summary>
    public const int MandatoryMask = (1 << Bit_CommandPos) | (1 << Bit_CurrentPos) | (1 << Bit_PositionDelta)
        | (1 << Bit_CurrentSpeed) | (1 << Bit_CommandCurrent) | (1 << Bit_CurrentCurrent);

    /// <summary>
    /// Returns false for any bit outside 0..8, including slots 9 and 10 even when they are set in
    /// the mask.
    /// </summary>
    public static bool HasBit(int mask902, int bit)
    {
        if ((uint)bit > 8) return false;
        const int fwMask9 = 0x01FF;
        return (mask902 & fwMask9 & (1 << bit)) != 0;
    }

    /// <summary>
    /// For example, {3, 9, 10} gives bit 3, plus bits 0 and 1 because InPosition needs both
    /// positions, which is 0x000B. Alarm (9) adds no bit, and a null sequence gives 0.
    /// </summary>
    public static int BuildMaskFromSignals(IEnumerable<int> signals)
    {
        if (signals == null) return 0;
        int sigMask = 0;
        bool needInpos = false;

        foreach (int s in signals)
        {
            if (s == Slot_InPosition) needInpos = true;
            else if ((uint)s <= 8u) sigMask |= 1 << s;
        }

        int mask = sigMask;
        if (needInpos) mask |= (1 << Bit_CommandPos) | (1 << Bit_CurrentPos);

        return mask & 0x01FF;
    }

    /// <summary>
    /// Forces the mandatory bits on, e.g. 0x0108 | 0x0077 gives 0x017F.
    /// </summary>
    public static int NormalizeForHighSpeed(int mask902)
    {
        mask902 &= 0x01FF;
        mask902 |= MandatoryMask;
        return mask902 & 0x01FF;
    }

    /// <summary>
    /// Lists the set bits in ascending order, e.g. 0x0013 gives {0, 1, 4}.
    /// </summary>
    public static int[] BuildEnabledBitOrder(int mask902)
    {
        mask902 &= 0x01FF;
        var order = new List<int>(9);
        for (int b = 0; b <= 8; b++)
        {
            if ((mask902 & (1 << b)) != 0) order.Add(b);
        }
        return order.ToArray();
    }

    /// <summary>与えられた順序を保ったまま 0…8 の範囲外と重複を除く。結果が空なら既定順を返す。</summary>
    public static int[] NormalizeBitOrder(int[] order)
    {
        // A clone is returned so callers cannot change the shared default array.
        if (order == null || order.Length == 0) return (int[])DefaultBitOrder.Clone();
        var list = new List<int>(9);
        var seen = new bool[9];
        for (int i = 0; i < order.Length; i++)
        {
            int o = order[i];
            if ((uint)o > 8u) continue;
            if (seen[o]) continue;
            seen[o] = true;
            list.Add(o);
        }
        return list.Count == 0 ? (int[])DefaultBitOrder.Clone() : list.ToArray();
    }

    public static readonly int[] DefaultBitOrder = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
}
