/*
 * Names the driver families, with Unknown as the zero default.
 */
namespace TalteVik.Domain.ValueObjects.Drivers;

public enum DriverKind
{
    Unknown = 0,
    MC110,
    MC200,
    MC300,
}
