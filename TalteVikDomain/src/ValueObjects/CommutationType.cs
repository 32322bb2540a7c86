/*
 * Selects sine or square commutation; an unset value reads SineWave.
 */
namespace TalteVik.Domain.ValueObjects;

public enum CommutationType
{
    SineWave = 0,   // 正弦波
    SquareWave,     // 矩形波
}
