/*
 * Names the driver families, with Unknown as the zero default. Mc200X2ndRedundancy is an MC200
 * firmware-update target: it runs the MC200 update sequence, and the session reconnects after it.
 */
namespace TalteVik.Domain.ValueObjects.Drivers;

public enum DriverKind
{
    Unknown = 0,
    MC110,
    MC200,
    MC300,
    Mc200X2ndRedundancy,
}
