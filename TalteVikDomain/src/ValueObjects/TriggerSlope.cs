/*
 * Chooses rising, falling or both trigger edges; Rising is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum TriggerSlope
{
    Rising = 0,
    Falling,
    Both,
}
