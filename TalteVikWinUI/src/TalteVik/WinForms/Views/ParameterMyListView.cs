/*
 * Floating "My list" window of the parameter view: a grid of the view model's shortlist rows
 * (MyRows), which are the same row objects as the main grid's, so an edit here shows there too.
 * A parameter number typed in the top box is added by its display number; the context menu
 * removes a row and Clear empties the list; dragging a row onto another moves it there. Values are edited under the main grid's rules
 * (reserved, read-only, locked key parameters, graph-capture and high-interface locks) and
 * validated by the row; after an edit OnDirtyChanged lets the main view repaint. Sending still
 * happens from the parameter view.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using TalteVik.WinForms.ViewModels;
using TalteVik.WinUI.Language;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinForms.Views;

/// <summary>
/// Shows the view model's MyRows through a BindingSource, so the main grid and this window edit the
/// same row objects. Editing runs through three grid events in turn: CellBeginEdit lets only value
/// cells of editable rows start, CellValidating checks the typed text against the row's own rules,
/// and CellEndEdit calls OnDirtyChanged. Cell colours come from ParameterGridStyler, the same
/// styler the main grid uses, so this window matches it. A drag is tracked from CellMouseDown to
/// CellMouseUp through _dragFromRow. The view model's EditableStateChanged repaints the grid, and
/// Dispose unsubscribes from it.
/// </summary>
public sealed class ParameterMyListView : DockChildBase
{
    private readonly ParameterViewModel _vm;
    private readonly Func<bool> _isUnlocked;
    private readonly BindingSource _bs = new BindingSource();

    private readonly Panel _pnlHeader;
    private readonly Label _lblConn;
    private readonly TextBox _txtParamNo;
    private readonly Button _btnAdd;
    private readonly Button _btnClear;
    private readonly DataGridView _grid;
    private readonly DataGridViewTextBoxColumn _colNo;
    private readonly DataGridViewTextBoxColumn _colName;
    private readonly DataGridViewTextBoxColumn _colValue;
    private readonly ContextMenuStrip _cms;
    private readonly ToolStripMenuItem _miRemove;
    /// <summary>
    /// Bold copy of the grid's cell font, made lazily by GetEmphasisFont and owned by this view,
    /// which disposes it.
    /// </summary>
    private Font? _emphasisFont;
    /// <summary>
    /// Row index where the left button went down, or -1 when no drag is pending; CellMouseUp reads
    /// it and always resets it.
    /// </summary>
    private int _dragFromRow = -1;

    /// <summary>Called after a value edited here was committed to its row.</summary>
    public Action? OnDirtyChanged { get; set; }

    public ParameterMyListView(ParameterViewModel vm, Func<bool> isUnlocked)
    {
        _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        // A null callback counts as always locked, so key parameters can't be edited; the callback
        // is asked again at each edit start, so unlocking needs no rebuild.
        _isUnlocked = isUnlocked ?? (() => false);

        SuspendLayout();

        _pnlHeader = new Panel { Dock = DockStyle.Top, Height = 29, Tag = "bar:header", Padding = new Padding(6, 0, 6, 0) };
        _lblConn = new Label { AutoSize = false, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Tag = "bar:header role:conn" };
        _pnlHeader.Controls.Add(_lblConn);

        var tlTop = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3, RowCount = 1, Padding = new Padding(6, 6, 6, 2) };
        tlTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tlTop.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        tlTop.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        _txtParamNo = new TextBox { Dock = DockStyle.Fill, Margin = new Padding(0, 2, 6, 2) };
        _btnAdd = new Button { AutoSize = true, FlatStyle = FlatStyle.Flat, Margin = new Padding(0, 0, 6, 0), Tag = "theme:border=always" };
        _btnClear = new Button { AutoSize = true, FlatStyle = FlatStyle.Flat, Margin = Padding.Empty, Tag = "theme:border=always" };
        tlTop.Controls.Add(_txtParamNo, 0, 0);
        tlTop.Controls.Add(_btnAdd, 1, 0);
        tlTop.Controls.Add(_btnClear, 2, 0);

        _grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            MultiSelect = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect,
            EditMode = DataGridViewEditMode.EditOnEnter,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
        };
        _colNo = new DataGridViewTextBoxColumn { Name = "colNo", DataPropertyName = nameof(ParameterRowVm.DisplayNo), ReadOnly = true, FillWeight = 50f, MinimumWidth = 50 };
        _colName = new DataGridViewTextBoxColumn { Name = "colName", DataPropertyName = nameof(ParameterRowVm.Name), ReadOnly = true, FillWeight = 260f, MinimumWidth = 120 };
        _colValue = new DataGridViewTextBoxColumn { Name = "colValue", DataPropertyName = nameof(ParameterRowVm.Value), ReadOnly = false, FillWeight = 110f, MinimumWidth = 80 };
        _grid.Columns.AddRange(new DataGridViewColumn[] { _colNo, _colName, _colValue });

        _miRemove = new ToolStripMenuItem();
        _cms = new ContextMenuStrip();
        _cms.Items.Add(_miRemove);

        // The fill grid is added first and the header last; docking then gives the header the top
        // edge, puts the toolbar below it and lets the grid fill the rest.
        Controls.Add(_grid);
        Controls.Add(tlTop);
        Controls.Add(_pnlHeader);

        ClientSize = new Size(420, 360);
        MinimumSize = new Size(320, 200);
        ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float;
        HideOnClose = false;

        ResumeLayout(false);
        PerformLayout();

        _bs.DataSource = _vm.MyRows;
        _grid.DataSource = _bs;

        _btnAdd.Click += (_, __) => AddFromText();
        _btnClear.Click += (_, __) => _vm.ClearMyList();
        _txtParamNo.KeyDown += TxtParamNo_KeyDown;
        _miRemove.Click += (_, __) => RemoveCurrent();
        _grid.CellMouseDown += Grid_CellMouseDown;
        _grid.CellMouseUp += Grid_CellMouseUp;
        _grid.CellBeginEdit += Grid_CellBeginEdit;
        _grid.CellValidating += Grid_CellValidating;
        // Runs whenever an edit ends, including one that validation cancelled.
        _grid.CellEndEdit += (_, __) => OnDirtyChanged?.Invoke();
        _grid.CellFormatting += Grid_CellFormatting;
        // Handling DataError keeps the grid's default error dialog from appearing; binding
        // conversion errors are dropped.
        _grid.DataError += (_, e) => e.ThrowException = false;
        _vm.EditableStateChanged += Vm_EditableStateChanged;
    }

    public void InvalidateGrid()
    {
        if (IsDisposed) return;
        // May be called late in the window's life; a failed invalidate is ignored.
        try { _grid.Invalidate(); } catch { }
    }

    public override void SetHeaderConnectionText(string text)
    {
        if (IsDisposed) return;
        // Callers may be off the UI thread; the text is posted with BeginInvoke, and a failed post
        // is dropped.
        if (InvokeRequired)
        {
            try { BeginInvoke(new Action(() => SetHeaderConnectionText(text))); } catch { }
            return;
        }
        _lblConn.Text = text ?? "";
    }

    protected override void ApplyUiTextCore()
    {
        if (IsDisposed) return;

        // Text is the window caption and TabText the dock tab label; both take the same title.
        Text = UiText.ParameterMyListView_Title;
        TabText = UiText.ParameterMyListView_Title;
        _btnAdd.Text = UiText.ParameterMyListView_BtnAdd_Text;
        _btnClear.Text = UiText.ParameterMyListView_BtnClear_Text;
        _txtParamNo.PlaceholderText = UiText.ParameterMyListView_TxtParamNo_Placeholder;
        _miRemove.Text = UiText.ParameterMyListView_Menu_Remove_Text;
        _colNo.HeaderText = UiText.ParameterView_Grid_Header_No;
        _colName.HeaderText = UiText.ParameterView_Grid_Header_Name;
        _colValue.HeaderText = UiText.ParameterView_Grid_Header_Value;
    }

    public override void ApplyThemeCore(UiThemePalette p)
    {
        base.ApplyThemeCore(p);
        ThemeStylers.ApplyGridTheme(_grid, ThemeHub.Instance, ThemeHub.Instance.Current == UiTheme.Dark);
        _grid.Invalidate();
    }

    /// <summary>Same rules as the main grid's value cells.</summary>
    private bool CanEditRow(ParameterRowVm row)
    {
        // Cheap row flags are checked before the unlock callback and the view model's locks.
        if (row.IsReservedByMaker || row.IsReadOnly) return false;
        if (row.IsKeyParameter && !_isUnlocked()) return false;
        if (_vm.IsGraphCaptureLockedRow(row)) return false;
        // 101 is the high interface; the view model locks it while the operation mode row (100)
        // selects the internal command source.
        if (row.CanonicalNo == 101 && _vm.IsHighInterfaceLockedNow()) return false;
        return true;
    }

    private void AddFromText()
    {
        var text = (_txtParamNo.Text ?? "").Trim();
        // Parsed with the invariant culture: " 12 " gives 12, while "1.5", "abc" or an empty box
        // show the warning.
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var displayNo))
        {
            ShowUnsupported();
            return;
        }

        // False covers both a number already on the list and one with no row; the loop below tells
        // them apart.
        if (_vm.TryAddToMyListByDisplayNo(displayNo))
        {
            _txtParamNo.Clear();
            return;
        }

        // A number already on the list is simply shown; one without a row is refused.
        for (var i = 0; i < _vm.MyRows.Count; i++)
        {
            if (_vm.MyRows[i].DisplayNo == displayNo)
            {
                SelectRow(i);
                _txtParamNo.Clear();
                return;
            }
        }

        ShowUnsupported();
    }

    private void ShowUnsupported()
    {
        MessageBox.Show(this, UiText.ParameterMyListView_Msg_UnsupportedParam_Text, UiText.ParameterMyListView_Msg_UnsupportedParam_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    private void SelectRow(int index)
    {
        try
        {
            if (index < 0 || index >= _grid.Rows.Count) return;
            // The number column is read-only, so moving the current cell there does not open an
            // editor under EditOnEnter.
            _grid.CurrentCell = _grid.Rows[index].Cells[_colNo.Index];
        }
        catch
        {
        }
    }

    private void RemoveCurrent()
    {
        // Removal goes by canonical number, so the row index is not needed after the list changes.
        if (_grid.CurrentRow?.DataBoundItem is ParameterRowVm row)
            _vm.RemoveFromMyList(row.CanonicalNo);
    }

    private void TxtParamNo_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter) return;
        // Stops the Enter key from also reaching the text box.
        e.SuppressKeyPress = true;
        AddFromText();
    }

    private void Grid_CellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
    {
        // Any button press clears a pending drag; only a left press on a row starts one, and a
        // header press stores -1.
        _dragFromRow = e.Button == MouseButtons.Left ? e.RowIndex : -1;
        if (e.Button != MouseButtons.Right || e.RowIndex < 0 || e.RowIndex >= _grid.Rows.Count) return;

        try
        {
            // Right-click first makes the clicked row current, because RemoveCurrent acts on
            // CurrentRow.
            _grid.CurrentCell = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex >= 0 ? e.ColumnIndex : 0];
        }
        catch
        {
        }

        // The menu opens at the cursor, converted to grid coordinates.
        _cms.Show(_grid, _grid.PointToClient(Cursor.Position));
    }

    /// <summary>A left button pressed on one row and released on another moves the first row there.</summary>
    private void Grid_CellMouseUp(object? sender, DataGridViewCellMouseEventArgs e)
    {
        var from = _dragFromRow;
        _dragFromRow = -1;
        // Example: left press on row 2 and release on row 5 calls MoveMyListRow(2, 5) and then
        // selects row 5; a release on the header or on row 2 does nothing.
        if (e.Button != MouseButtons.Left || from < 0 || e.RowIndex < 0 || e.RowIndex == from) return;
        if (_vm.MoveMyListRow(from, e.RowIndex)) SelectRow(e.RowIndex);
    }

    private void Grid_CellBeginEdit(object? sender, DataGridViewCellCancelEventArgs e)
    {
        // Any column other than Value is refused here as well as by its ReadOnly flag.
        if (e.ColumnIndex != _colValue.Index) { e.Cancel = true; return; }
        if (!ParameterGridRowAccess.TryGet(_grid, e.RowIndex, out var row) || !CanEditRow(row))
            e.Cancel = true;
    }

    private void Grid_CellValidating(object? sender, DataGridViewCellValidatingEventArgs e)
    {
        // CellValidating also fires when focus leaves a cell that is not being edited; that case
        // is skipped.
        if (e.ColumnIndex != _colValue.Index || !_grid.IsCurrentCellInEditMode) return;
        if (!ParameterGridRowAccess.TryGet(_grid, e.RowIndex, out var row)) return;

        // Text equal to the current value passes even when that value itself is out of range.
        if (!row.TryValidateCandidateText(e.FormattedValue?.ToString(), out var message))
        {
            // Cancel keeps focus in the cell, CancelEdit puts the bound value back, and the
            // warning is posted so it shows after the validation event has returned.
            e.Cancel = true;
            try { _grid.CancelEdit(); } catch { }
            BeginInvoke(new Action(() =>
                MessageBox.Show(this, message ?? "", "", MessageBoxButtons.OK, MessageBoxIcon.Warning)));
        }
    }

    private void Grid_CellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
    {
        if (!ParameterGridRowAccess.TryGet(_grid, e.RowIndex, out var row) || e.CellStyle is null) return;

        // Rows with a pending save line get the same highlight here as in the main grid.
        ParameterGridStyler.ApplyRowStyle(
            e.CellStyle,
            row,
            _grid,
            ThemeHub.Instance.Palette,
            ThemeHub.Instance.Current == UiTheme.Dark,
            _vm.HasPendingSaveLine(row.CanonicalNo),
            GetEmphasisFont,
            Font);
    }

    private Font GetEmphasisFont()
    {
        // Falls back from the cell style's font to the grid's font, then to the window's.
        var baseFont = _grid.DefaultCellStyle?.Font ?? _grid.Font ?? Font;
        // The bold font is rebuilt only when the base family or point size changes, with 0.01 pt
        // of tolerance for float rounding.
        if (_emphasisFont is null || !_emphasisFont.FontFamily.Equals(baseFont.FontFamily) || Math.Abs(_emphasisFont.SizeInPoints - baseFont.SizeInPoints) > 0.01f)
        {
            _emphasisFont?.Dispose();
            _emphasisFont = new Font(baseFont, FontStyle.Bold);
        }
        return _emphasisFont;
    }

    private void Vm_EditableStateChanged(object? sender, EventArgs e) => InvalidateGrid();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribing stops the view model from invalidating a disposed grid; the grid is
            // unbound before its BindingSource is disposed.
            _vm.EditableStateChanged -= Vm_EditableStateChanged;
            _grid.DataSource = null;
            _bs.Dispose();
            _cms.Dispose();
            _emphasisFont?.Dispose();
        }
        base.Dispose(disposing);
    }
}
