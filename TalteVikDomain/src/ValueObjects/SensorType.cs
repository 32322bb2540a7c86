/*
 * Lists encoder kinds; Encoderless is zero, so an unset value reads Encoderless.
 */
namespace TalteVik.Domain.ValueObjects;

public enum SensorType
{
    Encoderless = 0,
    Incremental,
    Absolute,
    VendorReserved,
}
