/*
 * Pairs a firmware compatibility verdict with the device version and the supported range it was
 * judged against. There is one factory per verdict, so each result's Compatibility always matches
 * the factory that built it.
 */
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.StaticValues;

public sealed record FirmwareCompatibilityResult(
    FirmwareCompatibility Compatibility,
    FirmwareVersion Device,
    FirmwareVersion SupportedMinimum,
    FirmwareVersion SupportedLatest)
{
    /// <summary>
    /// Unlike the other factories, this one takes its bounds from FirmwareCompatibilityPolicy
    /// rather than from the caller, so a device whose verdict is undetermined still reports the
    /// policy's supported range.
    /// </summary>
    public static FirmwareCompatibilityResult Unknown(FirmwareVersion device) =>
        new(
            FirmwareCompatibility.Unknown,
            device,
            FirmwareCompatibilityPolicy.SupportedMinimum,
            FirmwareCompatibilityPolicy.SupportedLatest);

    public static FirmwareCompatibilityResult Supported(FirmwareVersion device, FirmwareVersion min, FirmwareVersion latest) =>
        new(FirmwareCompatibility.Supported, device, min, latest);

    public static FirmwareCompatibilityResult TooOld(FirmwareVersion device, FirmwareVersion min, FirmwareVersion latest) =>
        new(FirmwareCompatibility.TooOld, device, min, latest);

    public static FirmwareCompatibilityResult NewerThanSupported(FirmwareVersion device, FirmwareVersion min, FirmwareVersion latest) =>
        new(FirmwareCompatibility.NewerThanSupported, device, min, latest);
}
