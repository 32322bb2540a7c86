/*
 * Normalizes a value read from the driver. Blank, "." or "?" replies and non-integers are
 * rejected, and a parsed integer is rewritten in invariant form, so " +05 " becomes "5".
 */
using System.Globalization;

namespace TalteVik.Domain.Logics;

public sealed partial class ProgramRunEngine
{
    public static class DeviceText
    {
        public static bool TryNormalizeDeviceInt(string? raw, out string value)
        {
            value = "";
            if (string.IsNullOrWhiteSpace(raw))
                return false;
            var s = raw!.Trim();
            if (s == "." || s == "?")
                return false;
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
                return false;
            value = v.ToString(CultureInfo.InvariantCulture);
            return true;
        }
    }
}
