/*
 * Builds a driver model catalog once, when the type loads, from the DefList.DriverModelNo enum:
 * each positive value maps to its member name with underscores turned into hyphens. Lookups work
 * in both directions between model number and display name. A model's series is taken from a fixed
 * prefix of its name.
 */
using System;
using System.Collections.Generic;

namespace TalteVik.Domain.StaticValues;

public static class DriverModelCatalog
{
    /// <summary>
    /// Must stay above _allDisplayItems, because static field initializers run in textual order;
    /// swapping the two lines would pass null to BuildAllDisplayItems.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> _displayMap = BuildMap();
    private static readonly string[] _allDisplayItems = BuildAllDisplayItems(_displayMap);

    public static IReadOnlyList<string> AllDisplayItems => _allDisplayItems;

    /// <summary>
    /// Lists fixed model numbers in a set order, with 12 after 20 for developers; a number missing
    /// from the enum shows as Unknown and is not dropped.
    /// </summary>
    public static IReadOnlyList<string> GetDisplayItems(bool isDeveloper)
    {
        if (isDeveloper)
        {
            return new[]
            {
                GetDriverModelDisplayName(10, "Unknown"),
                GetDriverModelDisplayName(11, "Unknown"),
                GetDriverModelDisplayName(20, "Unknown"),
                GetDriverModelDisplayName(12, "Unknown"),
                GetDriverModelDisplayName(1000, "Unknown"),
                GetDriverModelDisplayName(1001, "Unknown")
            };
        }

        return new[]
        {
            GetDriverModelDisplayName(10, "Unknown"),
            GetDriverModelDisplayName(11, "Unknown"),
            GetDriverModelDisplayName(20, "Unknown")
        };
    }

    public static string GetDriverModelDisplayName(int driverModelNo, string fallback = "Unknown")
    {
        if (_displayMap.TryGetValue(driverModelNo, out var name) && !string.IsNullOrWhiteSpace(name))
        {
            return name;
        }

        // A null fallback still yields Unknown, so the result is never null.
        return fallback ?? "Unknown";
    }

    public static string GetSeriesDisplayNameFromDriverModelNo(int driverModelNo, string fallback = "Unknown")
    {
        // The empty fallback lets an unknown model fall through to the caller's fallback instead
        // of being tested as the text Unknown.
        var displayName = GetDriverModelDisplayName(driverModelNo, string.Empty);
        var series = TryGetSeriesFromDisplayName(displayName);
        if (!string.IsNullOrWhiteSpace(series))
        {
            return series;
        }

        return fallback ?? "Unknown";
    }

    private static IReadOnlyDictionary<int, string> BuildMap()
    {
        var dict = new Dictionary<int, string>();

        // Zero is skipped, and so are values whose signed form is not positive. When two members
        // share a value, the last write for that key wins.
        foreach (DefList.DriverModelNo no in Enum.GetValues(typeof(DefList.DriverModelNo)))
        {
            if ((uint)no == 0)
            {
                continue;
            }

            var key = (int)no;
            if (key <= 0)
            {
                continue;
            }

            var enumName = no.ToString();
            if (string.IsNullOrWhiteSpace(enumName))
            {
                continue;
            }

            dict[key] = FormatEnumNameToDisplay(enumName);
        }

        return dict;
    }

    /// <summary>
    /// Keeps distinct, non-blank names sorted ordinally, so uppercase sorts before lowercase and
    /// the order ignores culture.
    /// </summary>
    private static string[] BuildAllDisplayItems(IReadOnlyDictionary<int, string> map)
    {
        var set = new HashSet<string>(StringComparer.Ordinal);
        foreach (var name in map.Values)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                set.Add(name);
            }
        }

        var arr = new string[set.Count];
        set.CopyTo(arr);

        Array.Sort(arr, StringComparer.Ordinal);
        return arr;
    }

    private static string FormatEnumNameToDisplay(string enumName)
    {
        if (string.IsNullOrWhiteSpace(enumName))
        {
            return string.Empty;
        }

        // Example: a member named A_B displays as A-B.
        return enumName.Replace('_', '-');
    }

    /// <summary>
    /// Trims the input, then matches it exactly and case-sensitively against the display map.
    /// </summary>
    public static bool TryGetDriverModelNoByDisplayName(string driverModelDisplayName, out int driverModelNo)
    {
        driverModelNo = 0;
        if (string.IsNullOrWhiteSpace(driverModelDisplayName))
        {
            return false;
        }

        var target = driverModelDisplayName.Trim();

        foreach (var kv in _displayMap)
        {
            if (string.Equals(kv.Value, target, StringComparison.Ordinal))
            {
                driverModelNo = kv.Key;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns one of the two fixed series prefixes when the name starts with it, otherwise empty,
    /// so other models have no series.
    /// </summary>
    private static string TryGetSeriesFromDisplayName(string driverModelDisplayName)
    {
        if (string.IsNullOrWhiteSpace(driverModelDisplayName))
        {
            return string.Empty;
        }

        var s = driverModelDisplayName.Trim();

        if (s.StartsWith("MC-200", StringComparison.Ordinal))
        {
            return "MC-200";
        }

        if (s.StartsWith("MC-300", StringComparison.Ordinal))
        {
            return "MC-300";
        }

        return string.Empty;
    }

}
