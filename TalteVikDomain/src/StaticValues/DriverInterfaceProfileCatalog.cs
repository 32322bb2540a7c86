/*
 * Builds the localized list of driver interface profiles. Each profile pairs a numeric
 * high-interface code with a default command source and control method. The public methods decide
 * which profiles a user may pick and which profile fits the values read from a driver. Every
 * method reads the shared Profiles list, which is rebuilt under a lock whenever the UI culture
 * changes, so display names follow the current language. Normal users see a firmware-gated subset;
 * developers see every entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TalteVik.Domain.Language;
using TalteVik.Domain.Runtime;
using TalteVik.Domain.ValueObjects;

namespace TalteVik.Domain.StaticValues;

/// <summary>
/// Driver interface model/method profile catalog.
/// Translated on access via AppText.Culture; cache is invalidated when culture changes.
/// </summary>
public static class DriverInterfaceProfileCatalog
{
    /// <summary>
    /// Guards both cache fields, so the culture name and the list built for it are always read and
    /// replaced together.
    /// </summary>
    private static readonly object _gate = new();
    private static string? _cacheCulture;
    private static IReadOnlyList<InterfaceProfile>? _cacheProfiles;

    /// <summary>
    /// Display names are read from AppText while the list is built, so the list is rebuilt only
    /// when the culture name differs; otherwise the same instance is returned. Order matters: the
    /// Add helpers and ResolveProfileForRead take the first match, and codes 0 and 1 each appear
    /// three times, told apart only by control method.
    /// </summary>
    private static IReadOnlyList<InterfaceProfile> Profiles
    {
        get
        {
            // AppText.Culture wins; the thread's UI culture is used only when it is null.
            var cultureName = (AppText.Culture ?? CultureInfo.CurrentUICulture).Name;
            lock (_gate)
            {
                if (_cacheProfiles != null &&
                    string.Equals(_cacheCulture, cultureName, StringComparison.Ordinal))
                {
                    return _cacheProfiles;
                }

                _cacheCulture = cultureName;
                // Codes 0 and 1 use the internal command source and all others the external one;
                // the entries with LockCommandAndMethod false are the ones ResolveProfileForRead
                // may fall back to.
                _cacheProfiles = new List<InterfaceProfile>
            {
                new(AppText.DriverIf_Profile_Usb_Position, 0, new OperationModeSetting(CommandSource.InternalCommand, ControlMethod.Position), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_Usb_Speed, 0, new OperationModeSetting(CommandSource.InternalCommand, ControlMethod.Speed), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_Usb_Current, 0, new OperationModeSetting(CommandSource.InternalCommand, ControlMethod.Current), LockCommandAndMethod: true),

                new(AppText.DriverIf_Profile_Dio_Pulse, 1, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Position), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_Dio_SpeedAref, 1, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Speed), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_Dio_CurrentAref, 1, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: true),

                new(AppText.DriverIf_Profile_ShortSpi_Pos_Single, 5, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Position), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_ShortSpi_Spd_Single, 6, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Speed), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_ShortSpi_Cur_Single, 7, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_ShortSpi_Pos_Bus, 15, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Position), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_ShortSpi_Spd_Bus, 16, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Speed), LockCommandAndMethod: true),
                new(AppText.DriverIf_Profile_ShortSpi_Cur_Bus, 17, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: true),

                new(AppText.DriverIf_Profile_Spi, 40, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_Ethernet, 50, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_Can, 60, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false),

                new(AppText.DriverIf_Profile_AbcCore, 100, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: true),

                new(AppText.DriverIf_Profile_EtherCat, 200, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Position), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_Mechatrolink3, 220, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Position), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_CcLink, 1200, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_EtherNetIp, 1300, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_Profibus, 1400, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false),
                new(AppText.DriverIf_Profile_Bluetooth, 1500, new OperationModeSetting(CommandSource.ExternalCommand, ControlMethod.Current), LockCommandAndMethod: false)
            };

                return _cacheProfiles;
            }
        }
    }

    /// <summary>
    /// Returns a new array of display names in visible order on each call;
    /// TryGetProfileByDisplayName maps a picked name back to its profile.
    /// </summary>
    public static IReadOnlyList<string> GetVisibleProfileItems(bool isDeveloper, int driverFirmCode)
    {
        return GetVisibleProfiles(isDeveloper, driverFirmCode)
            .Select(x => x.DisplayName)
            .ToArray();
    }

    /// <summary>
    /// Whether the control method combo is shown for the given high interface.
    /// - Normal mode: only 200 and 1000.
    /// - Dev mode: 10/20/25/40/50/60/200/220/1000/1100~1400.
    /// </summary>
    public static bool ShouldShowControlMethodCombo(bool isDeveloper, int highInterface)
    {
        // Codes are matched exactly, so in developer mode 1250 returns false while 1200 and 1300
        // return true; any unlisted or negative code returns false in both modes.
        if (!isDeveloper)
        {
            return highInterface is 200 or 1000;
        }
        return highInterface switch
        {
            10 or 20 or 25 or 40 or 50 or 60 or 200 or 220 or 1000 or 1100 or 1200 or 1300 or 1400 => true,
            _ => false
        };
    }

    /// <summary>
    /// Developers get the cached full list. Normal users get a list built fresh in a fixed order:
    /// three USB entries, three DIO entries, the firmware-gated short SPI entries, code 200, then
    /// ABC Core (100). At most 14 entries are added, which fits the capacity of 16.
    /// </summary>
    private static IReadOnlyList<InterfaceProfile> GetVisibleProfiles(bool isDeveloper, int driverFirmCode)
    {
        if (isDeveloper)
        {
            return Profiles;
        }

        var result = new List<InterfaceProfile>(16);

        Add(result, 0, ControlMethod.Position);
        Add(result, 0, ControlMethod.Speed);
        Add(result, 0, ControlMethod.Current);
        Add(result, 1, ControlMethod.Position);
        Add(result, 1, ControlMethod.Speed);
        Add(result, 1, ControlMethod.Current);

        // Example: firmware code 3000300 or any code from 3000366 up adds 5 and 6, while 3000301
        // through 3000365 do not; code 7 is added in every case.
        if (IsShortSpiSinglePosVelVisible(driverFirmCode))
        {
            Add(result, 5);
            Add(result, 6);
        }

        Add(result, 7);

        // Example: 3010000 or any code from 3010078 up adds 15, 16 and 17; 3010050 does not,
        // although it passes the check above.
        if (IsShortSpiBusVisible(driverFirmCode))
        {
            Add(result, 15);
            Add(result, 16);
            Add(result, 17);
        }

        // Example: 3030100 adds code 200 and 3030099 does not.
        if (driverFirmCode >= 3030100)
        {
            Add(result, 200);
        }

        // ABC Core only with its marker beside the exe, and like the bus entries from 301L on
        // (3010000 or 3010078 up), where its code is 100.
        if (AbcCoreInterfaceContext.IsEnabled && IsShortSpiBusVisible(driverFirmCode))
        {
            Add(result, 100);
        }

        return result;
    }

    private static bool IsShortSpiSinglePosVelVisible(int driverFirmCode)
    {
        return driverFirmCode == 3000300 || driverFirmCode >= 3000366;
    }

    private static bool IsShortSpiBusVisible(int driverFirmCode)
    {
        return driverFirmCode == 3010000 || driverFirmCode >= 3010078;
    }

    /// <summary>
    /// Appends the first profile with this code and stops; if no profile has the code, the list is
    /// left unchanged without error. Use it only for codes that occur once in Profiles.
    /// </summary>
    private static void Add(List<InterfaceProfile> list, int highInterface)
    {
        foreach (var p in Profiles)
        {
            if (p.HighInterface == highInterface)
            {
                list.Add(p);
                return;
            }
        }
    }

    /// <summary>
    /// Also matches the default control method, which codes 0 and 1 need because three profiles
    /// share each code.
    /// </summary>
    private static void Add(List<InterfaceProfile> list, int highInterface, ControlMethod method)
    {
        foreach (var p in Profiles)
        {
            if (p.HighInterface == highInterface && p.DefaultMode.ControlMethod == method)
            {
                list.Add(p);
                return;
            }
        }
    }

    /// <summary>
    /// Compares ordinally against names in the current culture, so a name captured before a culture
    /// change no longer matches. On false, profile is the default struct, whose DisplayName is
    /// null.
    /// </summary>
    public static bool TryGetProfileByDisplayName(string displayName, out InterfaceProfile profile)
    {
        profile = default;
        if (string.IsNullOrWhiteSpace(displayName))
        {
            return false;
        }

        foreach (var p in Profiles)
        {
            if (string.Equals(p.DisplayName, displayName, StringComparison.Ordinal))
            {
                profile = p;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// decodedMode always returns the decoded raw value, whichever profile is chosen. Modes are
    /// compared in their encoded form. Example: code 0 with an external-command mode matches none
    /// of the three internal-command entries, and all three are locked, so a Custom profile holding
    /// the decoded mode is returned.
    /// </summary>
    public static InterfaceProfile ResolveProfileForRead(int highInterface, int operationModeRaw, out OperationModeSetting decodedMode)
    {
        decodedMode = OperationModeCodec.Decode(operationModeRaw);
        var candidates = Profiles.Where(p => p.HighInterface == highInterface).ToList();
        if (candidates.Count == 0)
        {
            return new InterfaceProfile(AppText.DriverIf_Profile_Custom, highInterface, decodedMode, LockCommandAndMethod: false);
        }

        foreach (var p in candidates)
        {
            if (OperationModeCodec.Encode(p.DefaultMode) == OperationModeCodec.Encode(decodedMode))
            {
                return p;
            }
        }

        // With no exact match, the first unlocked candidate is returned even though its default
        // mode differs. For example, code 200 with a speed mode returns the position-default
        // entry, so callers need decodedMode for the real mode.
        var unlocked = candidates.FindIndex(p => !p.LockCommandAndMethod);
        if (unlocked >= 0)
        {
            return candidates[unlocked];
        }

        // Reached when no candidate matched and every candidate is locked; Custom is not in
        // Profiles, so TryGetProfileByDisplayName cannot find it.
        return new InterfaceProfile(AppText.DriverIf_Profile_Custom, highInterface, decodedMode, LockCommandAndMethod: false);
    }

    /// <summary>
    /// ResolveProfileForRead may return a profile whose LockCommandAndMethod is false for a mode
    /// other than its DefaultMode.
    /// </summary>
    public readonly record struct InterfaceProfile(
        string DisplayName,
        int HighInterface,
        OperationModeSetting DefaultMode,
        bool LockCommandAndMethod);
}
