/*
 * Stands in for the servo motor driver (a device that cannot be attached here): the firmware
 * profiles. Each profile fixes what $V answers, the parameter numbering of its family (MC110 old
 * numbering, MC200 0-999, MC300 bands with 900-909 at 50-59), the status/alarm numbers and the
 * factory defaults that $Z restores. Firmware from 5.00 on also holds 47, which the program writes
 * after its newer-firmware warning. Numbers follow shared/device_protocol.md (taken from the app).
 */
using System.Globalization;

namespace TalteVik.DeviceStub;

public enum DriverFamily { Mc110, Mc200, Mc300 }

public sealed class DeviceProfile
{
    public string VersionText { get; }
    public DriverFamily Family { get; }
    public int Major { get; }
    public int Minor { get; }
    public int Patch { get; }
    public char Suffix { get; }

    private DeviceProfile(string version, DriverFamily family)
    {
        VersionText = version;
        Family = family;
        string core = version.TrimEnd('A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M');
        Suffix = core.Length < version.Length ? version[version.Length - 1] : '\0';
        string[] p = core.Split('.');
        Major = int.Parse(p[0], CultureInfo.InvariantCulture);
        Minor = int.Parse(p[1], CultureInfo.InvariantCulture);
        Patch = p.Length > 2 ? int.Parse(p[2], CultureInfo.InvariantCulture) : 0;
    }

    /// <summary>Profiles the --fw option accepts; MC200 3.03.02 is the default; 5.00 (an MC300 newer than the
    /// program supports) is for the firmware compatibility check.</summary>
    public static readonly string[] Known = { "3.03.02", "3.02.01", "3.01.02", "3.02.03B", "4.01", "2.20", "5.00" };

    public static DeviceProfile Resolve(string fw)
    {
        fw = (fw ?? "").Trim();
        if (Array.IndexOf(Known, fw) < 0)
            throw new ArgumentException($"unknown firmware '{fw}' (known: {string.Join(", ", Known)})");
        var family = fw[0] == '2' ? DriverFamily.Mc110 : fw[0] >= '4' ? DriverFamily.Mc300 : DriverFamily.Mc200;
        return new DeviceProfile(fw, family);
    }

    public string Id => Family.ToString().ToLowerInvariant() + "-" + VersionText.Replace(".", "");
    public string ModelText => Family switch { DriverFamily.Mc110 => "MC110", DriverFamily.Mc300 => "MC300", _ => "MC200" };
    public int Main => Major * 100 + Minor;
    /// <summary>Firmware number parameter (427, MC110 96): Major*10000 + Minor*100 + Patch, the
    /// 5 digits the app's update dialog shows as vM.mm.pp (30302 = v3.03.02).</summary>
    public int VersionNo => Major * 10000 + Minor * 100 + Patch;
    /// <summary>MC200 3.02.03B and later answer the 150-byte $$MP monitor frame.</summary>
    public bool HasMpFrame => Family == DriverFamily.Mc200 && (Main > 302 || (Main == 302 && (Patch > 3 || (Patch == 3 && Suffix >= 'B'))));
    /// <summary>MC110 before 2.20 sends raw current counts in graph lines; 2.20+ sends float amperes.</summary>
    public bool Mc110FloatCurrent => Family == DriverFamily.Mc110 && Main >= 220;
    /// <summary>MC200 3.00-3.01 report $Ecur/$Rcur on the 40.3/32768 scale, later ones in mA peak.</summary>
    public bool LegacyCurrentScale => Family == DriverFamily.Mc200 && Main < 302;

    public int StatusNo => Family == DriverFamily.Mc110 ? 87 : 426;
    public int AlarmNo => Family == DriverFamily.Mc110 ? 86 : 425;
    public int AlarmSubNo => Family == DriverFamily.Mc110 ? -1 : 429;
    public int LimitAlarmNo => Family == DriverFamily.Mc110 ? 85 : 430;
    public int HistoryNo => Family == DriverFamily.Mc110 ? 80 : 420;
    public int FirmNo => Family == DriverFamily.Mc110 ? 96 : 427;
    public int ChecksumNo => Family == DriverFamily.Mc110 ? -1 : 428;
    public int InposNo => Family == DriverFamily.Mc110 ? 20 : 103;
    public int MaxRpmNo => Family == DriverFamily.Mc110 ? 62 : 106;
    public int GraphPeriodNo => Family switch { DriverFamily.Mc110 => 121, DriverFamily.Mc300 => 51, _ => 901 };
    public int GraphMaskNo => Family == DriverFamily.Mc300 ? 52 : 902;
    public const int Mc110GraphCommandNo = 120;

    /// <summary>Physical numbers this firmware answers; anything else gets "?".</summary>
    public bool IsValidParam(int n)
    {
        if (n < 0) return false;
        switch (Family)
        {
            case DriverFamily.Mc110:
                return n <= (Main < 210 ? 149 : Main < 220 ? 150 : 199);
            case DriverFamily.Mc300:
                return n <= 24 || (n >= 50 && n <= 59) || (n >= 100 && n <= 119) || (n >= 200 && n <= 284)
                    || (n >= 300 && n <= 324) || (n >= 400 && n <= 434) || (n == 47 && Main >= 500);
            default:
                return n <= 999;
        }
    }

    /// <summary>Written by the driver only: the numbers the program itself treats as read-only
    /// (MC110: history, status, alarm, identity and the like; MC200/MC300: 420-428).</summary>
    public bool IsReadOnly(int n) => Family == DriverFamily.Mc110
        ? Mc110ReadOnly.Contains(n)
        : n >= 420 && n <= 428;

    private static readonly HashSet<int> Mc110ReadOnly = new() { 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 91, 92, 94, 95, 96, 99, 111, 112, 135, 149 };

    public int PulsesPerRev(Func<int, int> p)
    {
        if (Family != DriverFamily.Mc110)
            return Math.Max(1, p(5));
        int enc = p(34) * 10000 + p(35);
        if ((p(38) & 0x40) == 0) enc *= 4;
        return Math.Max(1, enc);
    }

    /// <summary>Factory defaults; every other valid number defaults to 0.</summary>
    public Dictionary<int, int> Defaults()
    {
        var d = new Dictionary<int, int>();
        if (Family == DriverFamily.Mc110)
        {
            Set(d, 20, 10); Set(d, 31, 0); Set(d, 34, 0); Set(d, 35, 2500); Set(d, 36, 0); Set(d, 37, 8);
            Set(d, 38, 0); Set(d, 60, 1); Set(d, 62, 3000); Set(d, 77, 1); Set(d, 96, VersionNo);
            Set(d, 100, 2000); Set(d, 101, 6000); Set(d, 102, 1500); Set(d, 103, 3000); Set(d, 121, 1);
            Set(d, 0, 50); Set(d, 1, 20); Set(d, 2, 100); Set(d, 3, 10); Set(d, 5, 1);
            return d;
        }

        // MC200 / MC300 share the Fw300 numbering (MC300 keeps 900-909 at 50-59).
        Set(d, 0, 5); Set(d, 1, 1); Set(d, 3, 20); Set(d, 5, 10000); Set(d, 6, 8);
        Set(d, 7, 1200); Set(d, 8, 2500); Set(d, 9, 2600); Set(d, 10, 45000); Set(d, 11, 120);
        Set(d, 12, 2000); Set(d, 13, 6000); Set(d, 14, 3300); Set(d, 15, 0); Set(d, 16, 0);
        Set(d, 17, Family == DriverFamily.Mc300 ? 20 : 10); Set(d, 18, 50);
        Set(d, 100, 0); Set(d, 101, 0); Set(d, 103, 10); Set(d, 106, 3000); Set(d, 108, 100); Set(d, 109, 100);
        for (int set = 0; set < 3; set++)
        {
            int b = 200 + 25 * set;
            Set(d, b + 0, 100); Set(d, b + 1, 50); Set(d, b + 2, 300); Set(d, b + 3, 1000);
            Set(d, b + 4, 20); Set(d, b + 5, 80); Set(d, b + 6, 10); Set(d, b + 7, 500);
        }
        Set(d, 319, 12);
        for (int i = 0; i < 18; i++) Set(d, 400 + i, 100 + 10 * i);
        Set(d, FirmNo, VersionNo);
        Set(d, GraphPeriodNo, 30); Set(d, GraphMaskNo, 0x5C);
        return d;
    }

    private void Set(Dictionary<int, int> d, int n, int v)
    {
        if (IsValidParam(n)) d[n] = v;
    }
}
