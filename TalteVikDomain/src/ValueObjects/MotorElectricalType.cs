/*
 * Chooses brushless DC or plain DC motors; BrushlessDc is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum MotorElectricalType
{
    BrushlessDc = 0,    // BLDC
    Dc,                 // DC
}
