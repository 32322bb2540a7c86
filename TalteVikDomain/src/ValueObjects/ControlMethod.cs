/*
 * Selects position, speed or current control; Position is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum ControlMethod
{
    Position = 0,
    Speed,
    Current,
}
