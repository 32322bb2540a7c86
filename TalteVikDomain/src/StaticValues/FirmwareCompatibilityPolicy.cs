/*
 * Classifies a driver's firmware version against a fixed supported range and formats that range
 * for display. Evaluate returns a result that carries the device version and both bounds.
 */
using System;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.StaticValues;

public static class FirmwareCompatibilityPolicy
{
    public static readonly FirmwareVersion SupportedMinimum = FirmwareVersion.Default;
    /// <summary>
    /// Compared ignoring the suffix, so a version whose core parts are at most 4, 99, 99 counts as
    /// within range whatever its suffix.
    /// </summary>
    public static readonly FirmwareVersion SupportedLatest = new(4, 99, 99, '\0');
    private const bool IgnoreSuffixForSupportedLatest = true;

    public static FirmwareCompatibilityResult Evaluate(FirmwareVersion device)
    {
        // The default version short-circuits to Unknown, which carries no bounds.
        if (device == FirmwareVersion.Default)
        {
            return FirmwareCompatibilityResult.Unknown(device);
        }

        var latestCmp = Compare(device, SupportedLatest, IgnoreSuffixForSupportedLatest);
        if (latestCmp > 0)
        {
            return FirmwareCompatibilityResult.NewerThanSupported(device, SupportedMinimum, SupportedLatest);
        }

        // Every non-default version that is not above SupportedLatest lands here.
        return FirmwareCompatibilityResult.Supported(device, SupportedMinimum, SupportedLatest);
    }

    public static string FormatSupportedRange(FirmwareVersion min, FirmwareVersion latest)
    {
        var minText = min.ToString();
        var latestText = latest.ToString();
        // A blank minimum gives an open-ended "～ latest" text; a blank latest gives only the
        // minimum text.
        if (string.IsNullOrWhiteSpace(minText))
        {
            return $"～ {latestText}";
        }
        if (string.IsNullOrWhiteSpace(latestText))
        {
            return minText;
        }
        return $"{minText} ～ {latestText}";
    }

    private static int Compare(FirmwareVersion a, FirmwareVersion b, bool ignoreSuffix)
    {
        return ignoreSuffix ? a.CompareCoreTo(b) : a.CompareTo(b);
    }
}
