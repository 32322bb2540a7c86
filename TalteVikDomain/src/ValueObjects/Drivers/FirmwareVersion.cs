/*
 * Holds a driver firmware version as major, minor and patch plus an optional letter, and converts
 * it to and from dotted text and the driver's integer firmware code. Main and Sub fold the parts
 * into a two-number form. FirmCode and ToDriverFirmCode pack that form into one integer, and
 * TryDecodeDriverFirmCodeParts with FromParts reverse the packing. TryParse accepts either dotted
 * text or those integers. Ordering compares the numeric parts first and the letter last, and
 * ResolveBranch and ResolveDriverKind map a version onto driver models and firmware branches by
 * fixed thresholds.
 */
namespace TalteVik.Domain.ValueObjects.Drivers;

/// <summary>与 Arm_MotorParam.ini 的 MAIN/SUB 同尺度的版本快照；配套可选 <see cref="Suffix"/>（0 = 无附加码）。</summary>
public sealed record FirmwareVersion(int Major, int Minor, int Patch, char Suffix = '\0') : IComparable<FirmwareVersion>
{
    /// <summary>
    /// All parts are zero. FromParts and TryParse fall back to this value on bad input, and
    /// ToString renders it as an empty string.
    /// </summary>
    public static FirmwareVersion Default { get; } = new(0, 0, 0);

    /// <summary>核心段与 INI 五位 MAIN 同序：<c>Major*100+Minor</c>。</summary>
    public int Main => Math.Max(0, Major) * 100 + Math.Clamp(Minor, 0, 99);

    /// <summary>两位十进制 Patch（限制在 0–99）。</summary>
    public int Sub => Math.Clamp(Patch, 0, 99);

    /// <summary>规范化后的后缀字符：'@' 表示无后缀，否则为大写 'A'-'Z'。</summary>
    public char SubChar0 => NormalizeSuffixChar0(Suffix);

    /// <summary>可写入 MOTORINI/json/TSV：<c>Main × 10000 + Sub × 100</c>（<b>尾两位恒为 00</b>，不含后缀）。带字母后缀时请用 <see cref="ToDriverFirmCode"/>。</summary>
    public int FirmCode => Main * 10000 + Sub * 100;

    /// <summary>
    /// 驱动侧整数固件码：无后缀时为 <see cref="FirmCode"/>，有后缀时为 <c>FirmCode + 后缀字符码</c>。
    /// </summary>
    public int ToDriverFirmCode()
    {
        // Example: 3.02.03 with suffix B gives Main 302, Sub 3 and FirmCode 3020300, and adding
        // the code of 'B' (66) yields 3020366. Letters A–Z are 65–90, so they fit in the two low
        // digits that FirmCode leaves at zero.
        var core = FirmCode;
        var s = SubChar0;
        return s == '@' ? core : core + s;
    }

    /// <summary>由 MAIN/SUB/后缀字符组装版本；<paramref name="firmwareMain"/> ≤ 0 时返回 <see cref="Default"/>。</summary>
    public static FirmwareVersion FromParts(
        int firmwareMain,
        int firmwareSub = 0,
        char firmwareSubChar0 = '@')
    {
        if (firmwareMain <= 0)
            return Default;

        // MAIN packs major and minor as Major*100+Minor, so 210 splits into 2 and 10, and 12345
        // into 123 and 45.
        var maj = firmwareMain / 100;
        var min = firmwareMain % 100;
        var pat = Math.Clamp(firmwareSub, 0, 99);
        var ch0 = NormalizeSuffixChar0(firmwareSubChar0);
        // A suffix that normalizes to '@' (no suffix, '\0' or any non-letter) is stored as '\0'.
        char? suf = ch0 == '@' ? null : ch0;
        return new FirmwareVersion(Math.Max(0, maj), Math.Clamp(min, 0, 99), pat, suf ?? '\0');
    }

    /// <summary>先比较核心数值，再比较后缀 '@'→A→B→… 的字母序。</summary>
    public int CompareTo(FirmwareVersion? other)
    {
        // A null other sorts below any version.
        if (other is null)
            return 1;

        var c = CompareCoreTo(other);
        if (c != 0)
            return c;

        // Suffix ranks treat '\0' and '@' alike as 0, so 2.10 sorts before 2.10A, which sorts
        // before 2.10B.
        return SuffixRank(SubChar0).CompareTo(SuffixRank(other.SubChar0));
    }

    /// <summary>仅比较 Major.Minor.Patch（忽略 <see cref="Suffix"/>）。</summary>
    public int CompareCoreTo(FirmwareVersion other)
    {
        // Compares the raw fields, not the clamped Main and Sub values.
        var c = Major.CompareTo(other.Major);
        if (c != 0)
            return c;
        c = Minor.CompareTo(other.Minor);
        if (c != 0)
            return c;
        return Patch.CompareTo(other.Patch);
    }

    public static bool operator <(FirmwareVersion a, FirmwareVersion b) => a.CompareTo(b) < 0;

    public static bool operator <=(FirmwareVersion a, FirmwareVersion b) => a.CompareTo(b) <= 0;

    public static bool operator >(FirmwareVersion a, FirmwareVersion b) => a.CompareTo(b) > 0;

    public static bool operator >=(FirmwareVersion a, FirmwareVersion b) => a.CompareTo(b) >= 0;

    /// <summary>三位数核心及可选附字母（例如 <c>2.10A</c>）。</summary>
    public override string ToString()
    {
        if (Major <= 0 && Minor <= 0 && Patch <= 0)
            return "";
        // Minor and Patch are padded to two digits, and Patch is dropped when it is zero:
        // (2,10,0,'A') prints 2.10A and (3,2,3,'B') prints 3.02.03B.
        var core = Patch > 0 ? $"{Major}.{Minor:00}.{Patch:00}" : $"{Major}.{Minor:00}";
        var sx = SubChar0;
        return sx == '@' ? core : core + sx;
    }

    /// <summary>无附加字母返回 0；A-Z 返回 1-26。</summary>
    public static int SuffixRank(char c)
    {
        c = NormalizeSuffixChar0(c);
        // Lower-case letters rank like upper-case ones, and non-letters rank 0 like no suffix.
        return c == '@' ? 0 : c - 'A' + 1;
    }

    /// <summary>由驱动侧整型 <c>drvFirmCode</c> 反解为 MAIN/SUB/后缀；后缀字符码 = 实际码 - 百位取整后的核心码。</summary>
    public static bool TryDecodeDriverFirmCodeParts(int drvFirmCode, out int firmwareMain, out int firmwareSub,
        out char firmwareSubChar0)
    {
        firmwareMain = firmwareSub = 0;
        firmwareSubChar0 = '@';

        if (drvFirmCode <= 0)
            return false;

        // Dropping the two low digits leaves the FirmCode part. For 3020366 this gives core100
        // 3020300, MAIN 302 and SUB 3, and the remainder 66 decodes to 'B'. A remainder below 65
        // yields '@'.
        var core100 = (drvFirmCode / 100) * 100;
        firmwareMain = core100 / 10_000;
        firmwareSub = (core100 / 100) % 100;
        firmwareSubChar0 = DecodeSuffixOrAt(drvFirmCode, core100);
        // Codes under 10000 decode to MAIN 0 and are rejected.
        return firmwareMain > 0;
    }

    public static bool TryParse(string text, out FirmwareVersion value)
    {
        value = Default;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var s = text.Trim().AsSpan();
        var subChar = '\0';

        // A trailing letter or '@' counts as the suffix only when something comes before it, so a
        // lone "A" is left in place and later fails the digit check.
        if (s.Length >= 2 && IsSuffixChar(s.ToString()[^1]))
        {
            subChar = s.ToString()[^1];
            s = s[..^1].TrimEnd();
        }

        var chN = NormalizeSuffixChar0(subChar);
        char? subChar0 = chN == '@' ? null : chN;

        // Dotted form: "2.10A" gives 2, 10 and suffix A. Minor and Patch above 99 are clamped to
        // 99, and a missing Patch is 0.
        var dot1 = s.IndexOf('.');
        if (dot1 >= 0)
        {
            var maj = s[..dot1];
            var rest = s[(dot1 + 1)..];
            var dot2 = rest.IndexOf('.');
            ReadOnlySpan<char> minSpan;
            ReadOnlySpan<char> patSpan = default;
            if (dot2 >= 0)
            {
                minSpan = rest[..dot2];
                patSpan = rest[(dot2 + 1)..];
            }
            else
            {
                minSpan = rest;
            }

            if (maj.Length == 0 || minSpan.Length == 0)
                return false;
            if (!TryParseUIntDecimal(maj, out var mj))
                return false;
            int mi = 0, pt = 0;
            if (!TryParseUIntDecimal(minSpan, out mi))
                return false;
            if (dot2 >= 0)
            {
                if (patSpan.Length == 0)
                    return false;
                if (!TryParseUIntDecimal(patSpan, out pt))
                    return false;
            }

            value = new FirmwareVersion(Math.Max(0, mj), Math.Clamp(mi, 0, 99), Math.Clamp(pt, 0, 99),
                subChar0 is { } ch0 ? ch0 : '\0');
            return true;
        }

        // Undotted text is read as a plain number: seven or more digits as a driver firmware code,
        // three digits as MAIN, and other sizes fail.
        if (s.Length == 0)
            return false;
        if (!TryParseUIntDecimal(s, out var v))
            return false;
        if (v <= 0)
            return false; // 驱动侧 0 = 未读取，与版本比较无意义

        if (v >= 1_000_000)
        {
            if (!TryDecodeDriverFirmCodeParts(v, out var drvMain, out var drvSub, out var drvSubChar0))
                return false;
            // 文本带字母后缀时优先使用，否则采用按值反解的后缀
            var suf = subChar0 != null ? subChar0.Value : drvSubChar0;
            value = FromParts(drvMain, drvSub, suf);
            return true;
        }

        if (v >= 100 && v <= 999)
        {
            // 三位数核心（如 210）
            value = FromParts(v, 0, subChar0 ?? '@');
            // Always true here, because v is at least 100; "210" gives 2.10.
            return value.Main > 0;
        }

        return false;
    }

    /// <summary>
    /// Accepts only ASCII digits, with no sign or whitespace. The long accumulator lets values past
    /// int.MaxValue be rejected rather than wrap around.
    /// </summary>
    private static bool TryParseUIntDecimal(ReadOnlySpan<char> s, out int value)
    {
        value = 0;
        if (s.Length == 0)
            return false;
        long acc = 0;
        foreach (var t in s)
        {
            if (t is < '0' or > '9')
                return false;
            acc = acc * 10L + (t - '0');
            if (acc > int.MaxValue)
                return false;
        }

        value = (int)acc;
        return true;
    }

    /// <summary>
    /// Folds '\0', '@' and every character outside a–z and A–Z to '@', and upper-cases lower-case
    /// letters, so every suffix comparison and encoding sees one of 27 values.
    /// </summary>
    private static char NormalizeSuffixChar0(char c)
    {
        if (c == '\0' || c == '@')
            return '@';
        if (c is >= 'a' and <= 'z')
            return char.ToUpperInvariant(c);
        return c is >= 'A' and <= 'Z' ? c : '@';
    }

    private static bool IsSuffixChar(char c) => c is '@' or >= 'A' and <= 'Z' or >= 'a' and <= 'z';

    /// <summary>actualDrvFirmCode - core100 为合法字母字符码时返回 A–Z，否则 <c>@</c>。</summary>
    private static char DecodeSuffixOrAt(int actualDrvFirmCode, int core100)
    {
        var ch = (char)(actualDrvFirmCode - core100);
        return NormalizeSuffixChar0(ch);
    }

    // ── 分支判定（FirmwareVersion 专属，不接触 Driver）─────────────────

    /// <summary>判定分支是否属于 MC110 系列。</summary>
    public static bool IsMc110(FirmwareVersion.DriverFirmwareBranch branch) =>
        branch is FirmwareVersion.DriverFirmwareBranch.Mc110_Fw000
            or FirmwareVersion.DriverFirmwareBranch.Mc110_Fw210;

    /// <summary>只看 <paramref name="firmwareMain"/>（如 MAIN=402 → <see cref="DriverKind.MC300"/>）。</summary>
    public static DriverKind ResolveDriverKind(int firmwareMain) =>
        firmwareMain >= 400 ? DriverKind.MC300
        : firmwareMain >= 300 ? DriverKind.MC200
        : firmwareMain > 0 ? DriverKind.MC110
        : DriverKind.Unknown;

    /// <summary>
    /// 由 <see cref="FirmwareVersion"/> 的 Main/Sub/后缀映射到分支（字母用 '@'/'A'–'Z'）。
    /// </summary>
    public static FirmwareVersion.DriverFirmwareBranch ResolveBranch(FirmwareVersion fw)
    {
        var m = fw.Main;
        var s = fw.Sub;
        var ch = fw.SubChar0;

        // Any MAIN of 400 or more is the MC300 branch, the same threshold ResolveDriverKind uses.
        if (m >= 400)
            return FirmwareVersion.DriverFirmwareBranch.Mc300_Fw400;

        if (m <= 0)
            return FirmwareVersion.DriverFirmwareBranch.Unknown;

        // MAIN 1–209 maps to the first MC110 branch and 210–299 to the second. The MC200 cases
        // below are split by Sub and suffix.
        if (m < 210)
            return FirmwareVersion.DriverFirmwareBranch.Mc110_Fw000;

        if (m < 300)
            return FirmwareVersion.DriverFirmwareBranch.Mc110_Fw210;

        if (m == 300)
            return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw300;

        if (m == 301)
        {
            // For MAIN 301, Sub 2 and above, or Sub 1 with suffix J or later, map to the 01J
            // branch. Sub 0, and Sub 1 with no suffix or a suffix before J, stay on Fw300.
            if (s > 1)
                return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J;
            if (s == 1 && SuffixRank(ch) >= SuffixRank('J'))
                return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J;
            return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw300;
        }

        if (m == 302)
        {
            // For MAIN 302, Sub 0 still maps to the 01J branch. Sub 1–2, and Sub 3 with a suffix
            // before B, map to 302_01. Sub 3 with B or later, and any Sub of 4 or more, map to
            // 302_03B.
            if (s == 0)
                return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw301_01J;
            if (s == 3)
            {
                return SuffixRank(ch) >= SuffixRank('B')
                    ? FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B
                    : FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01;
            }

            if (s >= 4)
                return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B;

            return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01;
        }

        // MAIN 303–399 all map to 302_03B.
        if (m >= 303)
            return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_03B;

        return FirmwareVersion.DriverFirmwareBranch.Mc200_Fw302_01;
    }

    /// <summary>按版本与编码划分的固件分支。</summary>
    public enum DriverFirmwareBranch
    {
        /// <summary>
        /// Zero, so a default value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Mc110_Fw000,
        Mc110_Fw210,
        Mc200_Fw300,
        Mc200_Fw301_01J,
        Mc200_Fw302_01,
        Mc200_Fw302_03B,
        Mc300_Fw400,
        /// <summary>
        /// Branches of other driver families that views test for (graph signal sets, status
        /// lamps, indicator rules). ResolveBranch never yields them for this driver line, so those
        /// tests stay false here.
        /// </summary>
        Fw101Mc310,
        Fw102Mc210,
        U_FW,
        I_FW,
        Mp11Rotary,
        MR_CC4151,
        MR_CC415P,
        Pf144DigitalLink,
        Pulse
    }
}
