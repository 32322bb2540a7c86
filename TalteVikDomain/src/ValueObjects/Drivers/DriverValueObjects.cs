/*
 * Maps driver kinds to series names for display and uses the shared unknown text from AppText for
 * any other kind. Also holds a firmware update's percent and phase.
 */
using TalteVik.Domain.Language;

namespace TalteVik.Domain.ValueObjects.Drivers;

public static class DriverKindExtensions
{
    public static string ToSeriesDisplayName(this DriverKind kind)
        => kind switch
        {
            DriverKind.MC110 => "MC-110",
            DriverKind.MC200 => "MC-200",
            DriverKind.MC300 => "MC-300",
            _ => AppText.Common_UnknownInParen
        };
}

public readonly record struct FirmwareUpdateProgress(int Percent, string Phase);
