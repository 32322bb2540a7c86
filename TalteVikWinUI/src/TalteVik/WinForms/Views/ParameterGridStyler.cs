/*
 * Writes one row's colours and font into the given cell style in place, from the row's flags, the
 * palette and the pending-save flag.
 */
using System.Drawing;
using System.Windows.Forms;
using TalteVik.WinForms.ViewModels;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinForms.Views;

internal static class ParameterGridStyler
{
    public static void ApplyRowStyle(
        DataGridViewCellStyle cs,
        ParameterRowVm row,
        DataGridView grid,
        UiThemePalette p,
        bool isDark,
        bool pendingSave,
        System.Func<Font> emphasisFont,
        Font? fallbackFont = null)
    {
        var defaultBack = grid.DefaultCellStyle?.BackColor ?? cs.BackColor;
        // Reserved beats read-only, which beats hint.
        cs.BackColor = row.IsReservedByMaker ? p.ParamReserved_Back :
            row.IsReadOnly ? p.ParamReadOnly_Back :
            row.HintYellow ? p.ParamHintYellow_Back :
            defaultBack;
        
        // A pending save gives every non-reserved row the dirty colour; key colour applies only in
        // light theme.
        cs.ForeColor = row.IsReservedByMaker ? p.ParamReserved_Fore :
            (row.IsDirty || pendingSave) ? p.ParamDirty_Fore :
            (!isDark && row.IsKeyParameter) ? p.ParamKey_Fore :
            p.All_Fore;
            
        var baseFont = cs.Font ?? grid.DefaultCellStyle?.Font ?? grid.Font ?? fallbackFont ?? Control.DefaultFont;
        bool highlight = row.IsDirty || pendingSave || row.IsKeyParameter;
        // The emphasis font is built only for highlighted rows, including dark-theme key rows.
        var emphasis = highlight ? emphasisFont() : baseFont;
        
        cs.Font = emphasis;
    }
}
