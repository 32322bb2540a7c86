/*
 * Selects whether graph stream tokens are written in hexadecimal or decimal.
 */
namespace TalteVik.Domain.Logics
{
    public enum GraphStreamTokenFormat
    {
        Hex,
        Decimal,
        /// <summary>Hex tokens of the MC200 stream (no alarm token).</summary>
        Legacy7Byte,
        /// <summary>Hex tokens of the MC300 stream (alarm token first).</summary>
        Udp10Byte
    }
}
