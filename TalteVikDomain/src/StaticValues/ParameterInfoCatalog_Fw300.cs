/*
 * Supplies the display catalogue entry for each setting number. ResolveOrReserved first hides
 * whole number blocks according to the firmware code, driver code, interface and mode. It then
 * asks the _resolvers table for a builder and otherwise returns a reserved entry. Builders such as
 * BuildDinMode and BuildMonitorMode assemble description text and ranges that depend on firmware,
 * then pass them to Make, which fills in range text and group. Firmware checks compare
 * FirmwareMain, then FirmwareSub, then FirmwareSubChar0, where '@' counts as meeting the threshold
 * at that sub level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.Language;

namespace TalteVik.Domain.StaticValues
{
    public static partial class ParameterInfoCatalog_Fw300
    {
        /// <summary>
        /// Joins the chosen text lines with CRLF after a fixed header. Developer and customer mode
        /// pick their lines by different firmware thresholds.
        /// </summary>
        private static string BuildHighInterfaceDescJa(ParameterInfoContext ctx)
        {
            var lines = new List<string>
            {
                ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_Header
            };

            // Developer mode always lists the single-device SPI line and adds a trailing developer
            // note. The bus line switches between new and legacy at firmware 301.0N.
            if (ctx.IsDeveloperMode)
            {
                lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_ShortSpi_Single567);

                if (IsFw301_0N_OrLater(ctx))
                {
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_ShortSpi_Multi151617);
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_Bus_New);
                }
                else
                {
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_Bus_Legacy);
                }

                lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_DevTrail);
            }
            else
            {
                // Customer mode shows exactly one SPI variant, taking the newest threshold the
                // firmware meets, so these branches must stay ordered from newest to oldest.
                if (IsFw301_0N_OrLater(ctx))
                {
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_ShortSpi_Single567);
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_ShortSpi_Multi151617);
                }
                else if (IsFw300_3At_OrLater(ctx))
                {
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_ShortSpi_57);
                }
                else
                {
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_ShortSpi_7Only);
                }

                // The EtherCAT line appears only in customer mode, from 301.1A onward.
                if (IsFw301_1At_OrLater(ctx))
                {
                    lines.Add(ParameterInfo_Fw300.ParamInfo_HighInterfaceDesc_EtherCAT200_Solo);
                }
            }

            return string.Join("\r\n", lines);
        }

        /// <summary>
        /// Main 301 qualifies with sub 1 or more, or sub 0 with char '@' or 'N' and later. Any main
        /// of 302 or above qualifies. Example: 301.0 'M' gives false and 301.0 'N' gives true. Main
        /// 300 is always false.
        /// </summary>
        private static bool IsFw301_0N_OrLater(ParameterInfoContext c)
        {
            return c.FirmwareMain == 301 && (c.FirmwareSub >= 1 || (c.FirmwareSub == 0 && (c.FirmwareSubChar0 == '@' || c.FirmwareSubChar0 >= 'N')))
                || c.FirmwareMain >= 302;
        }

        /// <summary>
        /// Example: 300.3 'A' gives false, 300.3 'B' gives true, 300.4 with any char gives true,
        /// and 301 or above always gives true.
        /// </summary>
        private static bool IsFw300_3At_OrLater(ParameterInfoContext c)
        {
            return c.FirmwareMain == 300 && (c.FirmwareSub >= 4 || (c.FirmwareSub == 3 && (c.FirmwareSubChar0 == '@' || c.FirmwareSubChar0 >= 'B')))
                || c.FirmwareMain >= 301;
        }

        /// <summary>
        /// Example: 301.1 '@' or 'A' gives true, 301.0 with any char gives false, and 302 or above
        /// gives true.
        /// </summary>
        private static bool IsFw301_1At_OrLater(ParameterInfoContext c)
        {
            return c.FirmwareMain == 301 && (c.FirmwareSub >= 2 || (c.FirmwareSub == 1 && (c.FirmwareSubChar0 == '@' || c.FirmwareSubChar0 >= 'A')))
                || c.FirmwareMain >= 302;
        }

        /// <summary>
        /// Maps fixed number bands to groups, and anything outside them falls to Other. Example:
        /// 250 gives ControlGain, while 118, 20 and negative numbers give Other.
        /// </summary>
        public static ParameterGroup InferGroup(int canonicalNo)
        {
            if (canonicalNo >= 0 && canonicalNo <= 19) return ParameterGroup.BasicCommon;
            if (canonicalNo >= 100 && canonicalNo <= 117) return ParameterGroup.Operation;
            if (canonicalNo >= 200 && canonicalNo <= 262) return ParameterGroup.ControlGain;
            if (canonicalNo >= 300 && canonicalNo <= 321) return ParameterGroup.IO;
            if (canonicalNo >= 400 && canonicalNo <= 429) return ParameterGroup.StatusAlarm;
            if (canonicalNo >= 900 && canonicalNo <= 902) return ParameterGroup.UsbCommunication;
            return ParameterGroup.Other;
        }

        /// <summary>
        /// Sort order is the enum's numeric value, so reordering the ParameterGroup members changes
        /// the list order.
        /// </summary>
        private static int GroupOrder(ParameterGroup g) => (int)g;

        private static ParameterInfo MakeReservedInfo(int canonicalNo, ParameterInfoContext ctx)
        {
            // Developer mode labels unknown numbers as reserved, and customer mode labels them as
            // manufacturer use. The description follows the same choice.
            var nameKey = ctx.IsDeveloperMode
                ? ParameterInfo_Fw300.ParamInfo_Reserved_Name
                : ParameterInfo_Fw300.ParamInfo_ManufacturerUse_Name;
            var descKey = ctx.IsDeveloperMode
                ? ParameterInfo_Fw300.ParamInfo_Reserved_Desc
                : ParameterInfo_Fw300.ParamInfo_ManufacturerUse_Desc;
            var group = InferGroup(canonicalNo);
            return MakeReservedInfoCore(canonicalNo, nameKey, descKey, ParameterInfo_Fw300.ParamInfo_Range_NotAvailable, group, GroupOrder(group));
        }

        internal static ParameterInfo MakeReservedInfoCore(
                   int canonicalNo,
                   string nameKey,
                   string descKey,
                   string rangeKey,
                   ParameterGroup group,
                   int groupSortOrder)
        {
            // The same range key fills both the range and the default text. The entry has no
            // numeric range and no interface support, so it cannot be edited as a value.
            return new ParameterInfo(
                canonicalNo,
                null,
                rangeKey,
                rangeKey,
                UiHint.ReservedByMaker,
                nameKey,
                descKey,
                SupportIf.None,
                group,
                groupSortOrder);
        }
        
        private static ParameterInfo Make(
                   int no,
                   ParamRange? numericRange,
                   string rangeKey,
                   string defKey,
                   UiHint hint,
                   string nameKey,
                   string descKey,
                   SupportIf support,
                   ParameterGroup? groupOverride = null,
                   int? groupSortOrderOverride = null)
        {
            // Range text is derived from the numeric range only when the caller passes a blank
            // key. Example: BuildDinMode passes "" with ParamRange(0, 12), so the text comes from
            // ToDisplay.
            if (numericRange.HasValue && string.IsNullOrWhiteSpace(rangeKey))
                rangeKey = numericRange.Value.ToDisplay();

            // Callers can override both the group and its sort order. Otherwise both come from the
            // number band.
            var g = groupOverride ?? InferGroup(no);
            int sortOrder = groupSortOrderOverride ?? GroupOrder(g);

            // Null keys become empty strings here, so entries built by Make never carry null text.
            return new ParameterInfo(
                CanonicalNo: no,
                NumericRange: numericRange,
                RangeDisplayKey: rangeKey ?? "",
                DefaultDisplayKey: defKey ?? "",
                Hint: hint,
                NameKey: nameKey ?? "",
                DescriptionKey: descKey ?? "",
                Support: support,
                Group: g,
                GroupSortOrder: sortOrder);
        }

        public static ParameterInfo ResolveOrReserved(int canonicalNo, ParameterInfoContext ctx)
        {
            // The hidden check runs before the resolver lookup, so a number with a builder is
            // still returned as hidden when its block is hidden.
            if (IsCanonicalFullyHiddenForList(canonicalNo, ctx))
                return MakeFullyHiddenInfo(canonicalNo);

            if (_resolvers.TryGetValue(canonicalNo, out var f))
                return f(ctx);
            return MakeReservedInfo(canonicalNo, ctx);
        }

        private static bool IsCanonicalFullyHiddenForList(int c, ParameterInfoContext ctx)
        {
            // Firmware below 300 never hides anything through these rules.
            if (ctx.FirmwareMain < 300)
                return false;

            if (c >= 25 && c <= 99)
                return true;

            if (c >= 120 && c <= 199)
                return true;

            if (c >= 285 && c <= 299)
                return true;

            if (c >= 325 && c <= 399)
                return true;

            int driverFirm = ctx.DriverFirmCode;
            // Below driver code 3030000 the whole 435–899 block is hidden. Otherwise only 500–509,
            // 600–699 and 800–819 survive the band checks.
            if (c >= 435 && c <= 899)
            {
                if (driverFirm < 3030000)
                    return true;
                if (c is >= 435 and <= 499)
                    return true;
                if (c is >= 510 and <= 599)
                    return true;
                if (c is >= 700 and <= 799)
                    return true;
                if (c is >= 820 and <= 899)
                    return true;

                // Customer mode also hides 600 and above here, which leaves only 500–509 visible
                // in this block.
                if (!ctx.IsDeveloperMode && c >= 600)
                    return true;
            }

            // From driver code 3030000, only 906–909 stay visible in this block. Below it,
            // interface 220 leaves only 950–951 visible, and other interfaces leave 906–909
            // visible. Numbers 900–905 and 998–999 never reach this check.
            if (c >= 906 && c <= 997)
            {
                if (driverFirm >= 3030000)
                    return c >= 910;

                if (ctx.HighInterface == 220)
                    return (c >= 906 && c <= 949) || (c >= 952 && c <= 997);
                return c >= 910;
            }

            return false;
        }

        /// <summary>
        /// Hidden entries keep their number and group but carry blank text, no range and no
        /// support, and are flagged UiHint.Hidden.
        /// </summary>
        private static ParameterInfo MakeFullyHiddenInfo(int canonicalNo)
        {
            var g = InferGroup(canonicalNo);
            return new ParameterInfo(
                CanonicalNo: canonicalNo,
                NumericRange: null,
                RangeDisplayKey: "",
                DefaultDisplayKey: "",
                Hint: UiHint.Hidden,
                NameKey: "",
                DescriptionKey: "",
                Support: SupportIf.None,
                Group: g,
                GroupSortOrder: GroupOrder(g));
        }

        /// <summary>
        /// Enumerates lazily in the order _resolvers yields its builders and calls each builder
        /// afresh on every pass. The hidden-block check from ResolveOrReserved is not applied here.
        /// </summary>
        public static IEnumerable<ParameterInfo> EnumerateDefined(ParameterInfoContext ctx)
        {
            foreach (var f in _resolvers.Values)
                yield return f(ctx);
        }

        private static ParameterInfo BuildDinMode(
            ParameterInfoContext ctx,
            int no,
            int dinNo,
            string pin,
            Func<ParameterInfoContext, string> defSelector,
            SupportIf supportAll)
        {
            // The dedicated IO page applies only to driver model 11 with firmware 302.4 '@', 302.5
            // or later, or 303 and above, and only for DIN 1–3. Example: 302.4 'A' does not
            // qualify.
            var isDioDedicatedPage = ctx.DriverModelNo == 11
                && ((ctx.FirmwareMain == 302 && ((ctx.FirmwareSub == 4 && ctx.FirmwareSubChar0 == '@') || ctx.FirmwareSub >= 5)) || ctx.FirmwareMain >= 303)
                && dinNo >= 1 && dinNo <= 3;

            // On the dedicated page the selectable range extends to 502 so it covers the judge
            // items 500–502 added below.
            int rangeMax = isDioDedicatedPage ? 502 : 12;

            var desc = new System.Text.StringBuilder();

            var dioTerm = isDioDedicatedPage ? ParameterInfo_Fw300.ParamInfo_DIN_DioTerm_IODIO : ParameterInfo_Fw300.ParamInfo_DIN_DioTerm_InputDIN;
            var dioDesc = isDioDedicatedPage ? ParameterInfo_Fw300.ParamInfo_DIN_DioDesc_IOPin : ParameterInfo_Fw300.ParamInfo_DIN_DioDesc_InputPin;

            int fwMajorRo = ctx.FirmwareMain;
            int fwSubRo = ctx.FirmwareSub;
            char fwSubChar0Ro = ctx.FirmwareSubChar0;
            // From 300.3K, including 300.3 '@', item 10 describes the reference direction instead
            // of the torque direction.
            bool isV3_300k_OrLater_ForNo11 =
                fwMajorRo > 300
                || (fwMajorRo == 300 && (fwSubRo > 3 || (fwSubRo == 3 && (fwSubChar0Ro == '@' || fwSubChar0Ro >= 'K'))));
            // Unlike the other checks, 302.3 needs char 'D' or later, and '@' does not qualify at
            // sub 3.
            bool isV3_302D_OrLater_ForNo11 =
                fwMajorRo > 302
                || (fwMajorRo == 302 && (fwSubRo > 3 || (fwSubRo == 3 && fwSubChar0Ro >= 'D')));
            // From 302.5, the two conditional notices are left out.
            bool hasNotAvailableTailFromV302E = fwMajorRo > 302 || (fwMajorRo == 302 && fwSubRo >= 5);

            desc.AppendLine(string.Format(ParameterInfo_Fw300.ParamInfo_DIN_Header_Format, dioDesc, pin));
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_NoDupPins);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Contents);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_0);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_1);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_2);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_3);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_4);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_5);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_6);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_7);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_8);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_9);
            desc.AppendLine(isV3_300k_OrLater_ForNo11 ? ParameterInfo_Fw300.ParamInfo_DIN_Item_10_RefDIR : ParameterInfo_Fw300.ParamInfo_DIN_Item_10_TrqDIR);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_11);
            desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_12);
            // Items 13 and 14 are listed only in developer mode.
            if (ctx.IsDeveloperMode)
            {
                desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_13);
                desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_14);
            }
            // Items 15 to 18 appear from 302.3D. The notices sit between item 17 and item 18 and
            // appear only before 302.5.
            if (isV3_302D_OrLater_ForNo11)
            {
                desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_15);
                desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_16);
                desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_17);
                if (!hasNotAvailableTailFromV302E)
                {
                    desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Conditional_Notice1);
                    desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Conditional_Notice2);
                }
                desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_Item_18);
                if (isDioDedicatedPage)
                {
                    desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_DioJudge_Item_500);
                    desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_DioJudge_Item_501);
                    desc.AppendLine(ParameterInfo_Fw300.ParamInfo_DIN_DioJudge_Item_502);
                }
            }

            // The empty range key lets Make derive the range text from ParamRange. TrimEnd drops
            // the newline that the last AppendLine left behind.
            return Make(
                no,
                new ParamRange(0, rangeMax),
                "",
                defSelector(ctx),
                UiHint.HighlightYellow,
                string.Format(ParameterInfo_Fw300.ParamInfo_DIN_Name_Format, dioTerm, dinNo),
                desc.ToString().TrimEnd(),
                supportAll);
        }

        private static ParameterInfo BuildMonitorMode(
            ParameterInfoContext ctx,
            int no,
            int monNo,
            string defJa,
            SupportIf supportIo)
        {
            int fwMajor = ctx.FirmwareMain;
            int fwSub = ctx.FirmwareSub;
            char fwSubChar0 = ctx.FirmwareSubChar0;

            // Main 302 qualifies with sub 1 or more, or with char '@' at any sub, and main 303 or
            // above always qualifies.
            bool isV3_302A_OrLaterMon = fwMajor > 302 || (fwMajor == 302 && (fwSub >= 1 || fwSubChar0 == '@'));
            bool isV3_300H_OrLaterMon =
                fwMajor > 300
                || (fwMajor == 300 && (fwSub > 3 || (fwSub == 3 && (fwSubChar0 == '@' || fwSubChar0 >= 'H'))));

            // The maximum follows the newest threshold met, and the contents text matches it.
            // Example: 301.x gives 6, 300.3 'G' gives 3, and 302.1 gives 8.
            int rangeMax = isV3_302A_OrLaterMon ? 8 : isV3_300H_OrLaterMon ? 6 : 3;
            var contentsRange = isV3_302A_OrLaterMon
                ? ParameterInfo_Fw300.ParamInfo_Monitor_Contents_Range0to8
                : isV3_300H_OrLaterMon
                    ? ParameterInfo_Fw300.ParamInfo_Monitor_Contents_Range0to6
                    : ParameterInfo_Fw300.ParamInfo_Monitor_Contents_Range0to3;
            return Make(
                no,
                new ParamRange(0, rangeMax),
                "",
                defJa,
                UiHint.None,
                string.Format(ParameterInfo_Fw300.ParamInfo_Monitor_Name_Format, monNo),
                string.Format(ParameterInfo_Fw300.ParamInfo_Monitor_Desc_Format, monNo, contentsRange),
                supportIo);
        }

        private static ParameterInfo BuildAlarmHistory(
            int no,
            string nameKey,
            bool isCurrent,
            SupportIf supportAll)
        {
            // The alarm bit list is inserted into whichever format fits: the current alarm or the
            // history.
            var bits = ParameterInfo_Fw300.ParamInfo_AlarmBits;
            var desc = string.Format(
                isCurrent ? ParameterInfo_Fw300.ParamInfo_AlarmCurrent_Desc_Format : ParameterInfo_Fw300.ParamInfo_AlarmHistory_Desc_Format,
                bits);

            // Alarm entries have no numeric range and show a full-width dash for both range and
            // default.
            return Make(
                no,
                numericRange: null,
                rangeKey: "－",
                defKey: "－",
                hint: UiHint.None,
                nameKey: nameKey,
                descKey: desc,
                support: supportAll);
        }

        private static ParameterInfo BuildStatusReadOnlyInfo(
            int no,
            string nameKey,
            string descKey,
            UiHint hint)
        {
            // Read-only status entries show dashes for range and default and are marked as
            // supported on USB, IO, SPI and EtherCAT.
            return Make(
                no,
                numericRange: null,
                rangeKey: "－",
                defKey: "－",
                hint: hint,
                nameKey: nameKey,
                descKey: descKey,
                support: SupportIf.USB | SupportIf.IO | SupportIf.SPI | SupportIf.EtherCAT);
        }
    }
}
