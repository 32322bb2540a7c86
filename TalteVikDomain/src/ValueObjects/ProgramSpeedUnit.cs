/*
 * Chooses rpm or percent for program speeds; Rpm is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum ProgramSpeedUnit
{
    Rpm = 0,
    Percent,
}
