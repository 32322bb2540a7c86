namespace TalteVik.Domain.StaticValues;

/// <summary>
/// Drive-specific list of parameters that are read-only (firmware-managed).
/// </summary>
public static class ParameterEditabilityCatalog_Fw000
{
    /// <summary>
    /// Returns true if the canonical parameter is read-only on Fw000.
    /// </summary>
    public static bool IsReadOnlyParameter(int canonicalNo) =>
        _alwaysReadOnly.Contains(canonicalNo);

    /// <summary>
    /// Overload that accepts a DriverKind. The membership check is the same
    /// regardless of <paramref name="driverKind"/>.
    /// </summary>
    public static bool IsReadOnlyParameter(int canonicalNo, TalteVik.Domain.ValueObjects.Drivers.DriverKind driverKind) =>
        IsReadOnlyParameter(canonicalNo);

    /// <summary>
    /// Parameters that are always read-only on Fw000 regardless of
    /// driver-reported capabilities.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<int> _alwaysReadOnly = new()
    {
        79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89,
        91, 92, 94, 95, 96,
        99,
        111, 112,
        135,
        149,
    };
}
