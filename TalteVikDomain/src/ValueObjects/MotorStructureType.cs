/*
 * Chooses a rotary or linear motor build; an unset value reads Rotary.
 */
namespace TalteVik.Domain.ValueObjects;

public enum MotorStructureType
{
    Rotary = 0,     // 回転形
    Linear,         // リニア形
}
