/*
 * Holds two fixed lists of parameter categories, one per firmware generation, where each entry
 * bounds display numbers with an inclusive main range and an optional inclusive second range.
 * Callers pick a list, then ask an entry whether a number belongs to it. Entries missing either
 * main bound accept every number.
 */
namespace TalteVik.Domain.StaticValues;

public static class ParameterCategoryCatalog
{
    /// <summary>
    /// The USB entry matches 900–902 and also 50–52, so 51 passes through its second range.
    /// </summary>
    public  static IReadOnlyList<Category> ItemsFw300 { get; } =
    [
        new("ParamCategory_All", null, null),
        new("ParamCategory_HideReserved", null, null, null, null, true),
        new("ParamCategory_BasicCommon", 0, 19, null, null, true),
        new("ParamCategory_Operation", 100, 117, null, null, true),
        new("ParamCategory_ControlGains", 200, 263, null, null, true),
        new("ParamCategory_IO", 300, 320, null, null, true),
        new("ParamCategory_StatusAlarm", 400, 429, null, null, true),
        new("ParamCategory_UsbCommunication", 900, 902, 50, 52, true)
    ];
    
    
    public  static IReadOnlyList<Category> ItemsFw000 { get; } =
    [
        new("ParamGroupFw000_All", null, null),
        new("ParamGroupFw000_HideReserved", null, null, null, null, true),
        new("ParamGroupFw000_ControlGain", 0, 19, null, null, true),
        new("ParamGroupFw000_StatusSetting", 20, 29, null, null, true),
        new("ParamGroupFw000_BasicInfo", 30, 49, null, null, true),
        new("ParamGroupFw000_CurrentGain", 50, 59, null, null, true),
        new("ParamGroupFw000_Operation", 60, 79, null, null, true),
        new("ParamGroupFw000_DriverStatus", 80, 109, null, null, true),
        new("ParamGroupFw000_Other", 110, 119, null, null, true)
    ];
    
    public sealed record Category(
        string Name,
        int? Min,
        int? Max,
        int? AltMin = null,
        int? AltMax = null,
        bool HideReserved = false)
    {
        /// <summary>
        /// Both the All and HideReserved entries count as unbounded, so only their HideReserved
        /// flag tells them apart.
        /// </summary>
        public bool IsAll => Min is null || Max is null;

        public bool ContainsDisplayNo(int n)
        {
            if (IsAll) return true;

            if (n >= Min && n <= Max)
                return true;

            // The second range is checked only when both of its bounds are set; one bound alone is
            // ignored.
            if (AltMin.HasValue && AltMax.HasValue)
            {
                var alt1 = AltMin.Value;
                var alt2 = AltMax.Value;
                if (n >= alt1 && n <= alt2)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lists that render entries through ToString show the Name.
        /// </summary>
        public override string ToString() => Name;
    }
}
