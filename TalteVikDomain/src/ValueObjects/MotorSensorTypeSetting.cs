/*
 * Maps a 6-bit driver code to five enum fields and back. Bits 0–1 are the encoder, bit 2 the CS
 * signal, bit 3 DC, bit 4 linear and bit 5 square wave. Firmware-specific helpers also read bit 6
 * (0x40) as an absolute flag and build completed raw values for two firmware layouts.
 */
using System;

namespace TalteVik.Domain.ValueObjects;

/// <summary>ドライバー内部のモータ・センサータイプ設定コード（0〜63）の表現形式。</summary>
public readonly record struct MotorSensorTypeSetting(
    CommutationType Commutation,
    MotorStructureType MotorStructure,
    MotorElectricalType MotorElectrical,
    CsSignalType CsSignal,
    SensorType Encoder) : IEquatable<MotorSensorTypeSetting>
{
    public const int MinCode = 0;
    public const int MaxCode = 63;

    public static MotorSensorTypeSetting Default { get; } =
        new(CommutationType.SineWave, MotorStructureType.Rotary, MotorElectricalType.BrushlessDc, CsSignalType.None, SensorType.Encoderless);

    /// <summary>エンコーダーが絶対型なら <see langword="true"/>。</summary>
    public bool IsAbsolute => Encoder == SensorType.Absolute;

    public static MotorSensorTypeSetting FromDriverCode(int raw)
    {
        // Out-of-range input is clamped, not masked: 100 becomes 63 and -1 becomes 0.
        raw = Math.Clamp(raw, MinCode, MaxCode);
        // The low two bits are cast straight to SensorType, so their meaning follows that enum's
        // numeric values.
        var encoderRaw = (SensorType)(raw & 0x03);
        var csSignal = ((raw >> 2) & 1) == 1 ? CsSignalType.Present : CsSignalType.None;
        var electrical = ((raw >> 3) & 1) == 1 ? MotorElectricalType.Dc : MotorElectricalType.BrushlessDc;
        var structure = ((raw >> 4) & 1) == 1 ? MotorStructureType.Linear : MotorStructureType.Rotary;
        var comm = ((raw >> 5) & 1) == 1 ? CommutationType.SquareWave : CommutationType.SineWave;
        return new MotorSensorTypeSetting(comm, structure, electrical, csSignal, encoderRaw);
    }

    /// <summary>
    /// Addr38 相当（bit6 = 絶対フラグ、0〜5 = エンコーダー＋構造等のコード）。
    /// bit6 が 1 は常に絶対、0 のときのみ低位と併せて増分等を決定する。
    /// </summary>
    public static MotorSensorTypeSetting FromFw000SensorType38(int raw38)
    {
        // Bit 6 is read separately, and the remaining low six bits go through the normal code
        // layout. For 0x56 the low part 0x16 sets CS present and linear, and the encoder is then
        // forced to Absolute.
        var absoluteFlag = (raw38 & 0x40) != 0;
        var low = FromDriverCode(raw38 & MaxCode);
        if (absoluteFlag)
            return low with { Encoder = SensorType.Absolute };

        // With the flag clear, Encoderless is kept and any other encoder value becomes
        // Incremental.
        if (low.Encoder == SensorType.Encoderless)
            return low;

        return low with { Encoder = SensorType.Incremental };
    }

    public int Encode()
    {
        var code = 0;
        code |= (int)Encoder & 0x03;
        if (CsSignal == CsSignalType.Present) code |= 0x04;
        if (MotorElectrical == MotorElectricalType.Dc) code |= 0x08;
        if (MotorStructure == MotorStructureType.Linear) code |= 0x10;
        if (Commutation == CommutationType.SquareWave) code |= 0x20;
        // The built code is at most 0x3F, so the clamp never changes it.
        return Math.Clamp(code, MinCode, MaxCode);
    }

    /// <summary>
    /// FW3.00 MODEL_INFO(302)・WPF 書込み: 0〜5 の下位。絶対バイトは <see cref="Fw300CompletedRaw(SensorType, MotorStructureType)"/>。
    /// 増分=5、絶対=2、無し=0 に上位の線形ビットを付けて完成値を返す。
    /// </summary>
    public static int Fw300CompletedRaw(SensorType encoder, MotorStructureType structure)
    {
        // Example: Absolute with Linear gives 2 | 0x10 = 0x12 (18), and Incremental with Rotary
        // gives 5.
        var low = encoder switch
        {
            SensorType.Incremental => 5,
            SensorType.Absolute => 2,
            _ => 0,
        };
        if (structure == MotorStructureType.Linear)
            low |= 0x10;
        return low;
    }

    /// <summary>0〜5 の下位から ロータリー/リニア と Addr38 のエンコーダーを取得（高位 010 は読取りで無視）。</summary>
    public static (SensorType Encoder, MotorStructureType Structure) Fw300DecodeSensorType(int raw)
    {
        // Masking to 0–63 discards bit 6 and above before decoding with the standard bit layout.
        var s = FromDriverCode(raw & MaxCode);
        return (s.Encoder, s.MotorStructure);
    }

    /// <summary>FW0.00 209 / WPF: 増分=0x17、絶対=0x56。</summary>
    public static int Fw000CompletedRaw(SensorType encoder) => encoder switch
    {
        SensorType.Incremental => 0x17,
        SensorType.Absolute => 0x56,
        _ => 0,
    };

    /// <summary>255（MODEL_NO_ENCODE）のビット6。未搭載(2) は増分寄りに扱う。</summary>
    public static SensorType Fw000DecodeSensorType(int raw38) =>
        (raw38 & 0x40) == 0 ? SensorType.Incremental : SensorType.Absolute;
}
