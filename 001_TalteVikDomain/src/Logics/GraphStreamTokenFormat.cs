/*
 * Selects whether graph stream tokens are written in hexadecimal or decimal.
 */
namespace TalteVik.Domain.Logics
{
    public enum GraphStreamTokenFormat
    {
        Hex,
        Decimal
    }
}
