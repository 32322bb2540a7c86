/*
 * Turns motor electrical and mechanical data and wanted response frequencies into integer current,
 * speed and position loop gains. Compute clamps its inputs, rejects bad motor data with all-zero
 * gains, converts each frequency in hertz to rad/s and scales each gain by 1000. RoundToIntLegacy
 * then rounds each gain to an int, with midpoints going to the even neighbour.
 */
using System;
using System.Linq;
using TalteVik.Domain.StaticValues;

namespace TalteVik.Domain.Logics;

/// <summary>
/// エンコーダ付き永久磁石形同期モータに対するベクトル制御器ゲイン計算クラス
/// </summary>
public static class GainCalculator
{

    /// <summary>
    /// 計算結果ゲイン構造体
    /// </summary>
    /// <param name="CurrentKp">電流制御器比例ゲイン</param>
    /// <param name="CurrentKi">電流制御器積分ゲイン</param>
    /// <param name="SpeedKp">速度制御器比例ゲイン</param>
    /// <param name="SpeedKi">速度制御器積分ゲイン</param>
    /// <param name="PositionKp">位置比例ゲイン</param>
    public readonly record struct Gains(
        int CurrentKp,
        int CurrentKi,
        int SpeedKp,
        int SpeedKi,
        int PositionKp
    );

    /// <summary>
    /// ゲインパラメータ計算
    /// </summary>
    /// <param name="elec">線間インダクタンス・線間抵抗・磁束鎖交数(= Ke)</param>
    /// <param name="mech">極数・回転子慣性モーメント</param>
    /// <param name="currentHz">電流制御応答周波数[Hz]</param>
    /// <param name="velocityHz">速度制御応答周波数[Hz]</param>
    /// <param name="positionHz">位置ループ周波数[Hz]</param>
    /// <param name="inertiaRatio">機械系全慣性モーメント÷モータ回転子慣性モーメント</param>
    /// <returns>計算結果ゲイン</returns>
    public static Gains Compute(
        MotorSpecCatalog.MotorElectricalSpec elec,
        MotorSpecCatalog.MotorMechanicalSpec mech,
        int currentHz,
        int velocityHz,
        int positionHz,
        double inertiaRatio)
    {
        // Frequencies below 1 Hz, including zero or negative ones, become 1, so every angular
        // frequency stays positive.
        currentHz = Math.Max(1, currentHz);
        velocityHz = Math.Max(1, velocityHz);
        positionHz = Math.Max(1, positionHz);

        // A negative ratio becomes 0, which makes both speed gains 0 while the current and
        // position gains are still computed.
        inertiaRatio = Math.Max(0, inertiaRatio);

        double L4 = elec.LineToLineInductanceQH;
        double R4 = elec.LineToLineResistanceOhm;
        double KE = elec.FluxLinkageWb;

        double J = mech.RotorInertiaKgM2;
        int P = mech.PoleCount;

        // ゼロ除算/不正入力は 0 を返して終了
        if (P <= 0)
        {
            return new Gains(0, 0, 0, 0, 0);
        }

        if (KE <= 0)
        {
            return new Gains(0, 0, 0, 0, 0);
        }

        if (J <= 0)
        {
            return new Gains(0, 0, 0, 0, 0);
        }

        // 角周波数化
        double Wmi = currentHz * 2 * Math.PI;
        double Wms = velocityHz * 2 * Math.PI;
        double Wmp = positionHz * 2 * Math.PI;

        // For P = 8, P2 = 4 and KT = 16·KE; an odd P gives a fractional P2, such as 2.5 for P = 5.
        double P2 = P / 2.0;
        // KT = (P/2)^2 * KE
        double KT = P2 * P2 * KE;
        if (KT <= 0)
        {
            return new Gains(0, 0, 0, 0, 0);
        }

        // L・R から電流ゲインを整数化して返す
        int cgkp = RoundToIntLegacy(L4 / 2.0 * Wmi * 1000);
        // Inductance and resistance are not checked, so a zero resistance gives CurrentKi 0. For
        // example, R4 = 2 Ω at 1000 Hz gives 1·6283.19·1000, which rounds to 6283185.
        int cgki = RoundToIntLegacy(R4 / 2.0 * Wmi * 1000);
        // 2J/KT * ωmsに相当
        int sgkp = RoundToIntLegacy(2 * J / KT * Wms * (2 * Math.PI) * 1000 * inertiaRatio);
        // J/KT * ωms^2に相当
        int sgki = RoundToIntLegacy(J / KT * (Wms * Wms) * (2 * Math.PI) * 1000 * inertiaRatio);
        // P/2 * ωmpに相当
        int pgkp = RoundToIntLegacy(P2 * Wmp * 1000);

        // For example, P = 8 at 10 Hz gives a PositionKp of 4·62.83·1000 = 251327.4, which rounds
        // to 251327.
        return new Gains(cgkp, cgki, sgkp, sgki, pgkp);
    }

    /// <summary>
    /// 整数変換方法
    /// </summary>
    /// <param name="v">変換したい値</param>
    /// <returns>vを最近接偶数丸めした整数</returns>
    private static int RoundToIntLegacy(double v) => (int)Math.Round(v);
}
