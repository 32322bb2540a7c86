/*
 * Looks up the ParameterRowVm bound to a grid row index. Header (-1), out-of-range, new-row and
 * unbound indexes give false, so cell event handlers can bail out with one check.
 */
using System.Windows.Forms;
using TalteVik.WinForms.ViewModels;

namespace TalteVik.WinForms.Views;

internal static class ParameterGridRowAccess
{
    public static bool TryGet(DataGridView grid, int rowIndex, out ParameterRowVm row)
    {
        row = null!;
        if (grid is null || rowIndex < 0 || rowIndex >= grid.Rows.Count)
            return false;

        if (grid.Rows[rowIndex].DataBoundItem is ParameterRowVm bound)
        {
            row = bound;
            return true;
        }

        return false;
    }
}
