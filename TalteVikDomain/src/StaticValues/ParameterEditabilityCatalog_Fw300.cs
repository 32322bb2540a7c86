/*
 * Answers read-only checks by membership in one fixed number set, so both overloads agree for any
 * number.
 */
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.StaticValues;

public static class ParameterEditabilityCatalog_Fw300
{
    private static readonly HashSet<int> _alwaysReadOnly = new()
    {
        420, 421, 422, 423, 424, 425, 426, 427, 428,
    };

    public static bool IsReadOnlyParameter(int canonicalNo)
    {
        return _alwaysReadOnly.Contains(canonicalNo);
    }

    public static bool IsReadOnlyParameter(int canonicalNo, DriverKind driverKind)
    {
        // driverKind is not consulted; any number outside the set, such as 419, returns false.
        return IsReadOnlyParameter(canonicalNo);
    }
}
