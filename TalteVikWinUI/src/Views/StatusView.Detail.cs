/*
 * Alarm and limit detail rows of the status panel: which catalog definitions get a row for the
 * driver's firmware branch, and the texts of those rows. A row shows the signal's short text; its
 * long text appears as the row's tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TalteVik.Domain.StaticValues;
using DriverFirmwareBranch = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch;

namespace TalteVik.WinUI.Views
{
    public sealed partial class StatusView
    {
        private ToolTip? _detailToolTip;

        /// <summary>
        /// Keeps the definitions of the given kind whose lamp the catalog shows for the branch, in
        /// catalog order, so row i always belongs to definition i.
        /// </summary>
        private static AlarmDefinitionCatalog.Def[] FilterDefsForBranch(
            ReadOnlySpan<AlarmDefinitionCatalog.Def> defs,
            AlarmDefinitionCatalog.DefKind kind,
            DriverFirmwareBranch branch)
        {
            var result = new List<AlarmDefinitionCatalog.Def>(defs.Length);
            foreach (var def in defs)
            {
                if (def.Kind != kind) continue;
                if (!AlarmDefinitionCatalog.IsLampVisibleForBranch(kind, def.No, branch)) continue;
                result.Add(def);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Writes each row's short text (the long text when the short one is blank) and puts the
        /// long text on the row's tooltip. Rows beyond the shorter of the two arrays are left
        /// alone.
        /// </summary>
        private void ApplyDetailTexts(
            Label[] labels,
            AlarmDefinitionCatalog.Def[] defs,
            Func<int, string> shortText,
            Func<int, string> longText)
        {
            int n = Math.Min(labels.Length, defs.Length);
            if (n <= 0) return;

            _detailToolTip ??= new ToolTip();

            for (int i = 0; i < n; i++)
            {
                var label = labels[i];
                if (label == null) continue;

                int no = defs[i].No;
                string longValue = longText(no) ?? string.Empty;
                string shortValue = shortText(no);
                SetTextIfChanged(label, string.IsNullOrWhiteSpace(shortValue) ? longValue : shortValue);
                _detailToolTip.SetToolTip(label, longValue);
            }
        }
    }
}
