/*
 * Connects the ModelView's controls to its view model `_vm`. Each change handler returns early
 * while `_isApplyingVmToControls` is set. Otherwise it pushes the control's text or state into
 * `_vm` and refreshes the controls, usually through `ApplyVmToUi`. The static Wire* helpers attach
 * parameterless handlers to combo boxes, text boxes and check boxes, and skip null controls. The
 * Apply flow runs one at a time: it asks for options, optionally exports, then applies, all inside
 * the main form's apply-model suppression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;

namespace TalteVik.WinUI.Views;

public partial class ModelView
{
    /// <summary>
    /// Track Apply status events for controlling the progress display.
    /// </summary>
    public sealed class ApplyUiEventArgs : EventArgs
    {
        public bool Busy { get; }
        /// <summary>
        /// A null `Progress` or `ConnectionOnline` means the event carries no value for that item;
        /// only `Busy` is always set.
        /// </summary>
        public int? Progress { get; }
        public bool? ConnectionOnline { get; }
        public ApplyUiEventArgs(bool busy, int? progress = null, bool? connectionOnline = null)
        {
            Busy = busy;
            Progress = progress;
            ConnectionOnline = connectionOnline;
        }
    }

    /// <summary>
    /// `DoInit` is passed on to `ExecuteApplyAsync`, and `ExportExternal` makes the export run
    /// before the apply.
    /// </summary>
    private sealed record ApplyOptions(bool DoInit, bool ExportExternal);

    private static void ReplaceComboItemsPreserveIndex(ComboBox cb, IReadOnlyList<string> newItems)
    {
        if (cb is null) return;
        // The index is read before any change, because clearing the items resets the selection.
        int selectedIndex = cb.SelectedIndex;
        if (cb.Items.Count != newItems.Count)
        {
            cb.Items.Clear();
            for (int i = 0; i < newItems.Count; i++)
                cb.Items.Add(newItems[i]);
        }
        else
        {
            // With an equal count the items are overwritten in place rather than cleared. For
            // example, index 2 over five new items is restored to 2, but over a two-item list it
            // is out of range and the selection is left as the clear left it.
            for (int i = 0; i < newItems.Count; i++)
                cb.Items[i] = newItems[i];
        }
        if (selectedIndex >= 0 && selectedIndex < cb.Items.Count)
            cb.SelectedIndex = selectedIndex;
    }

    /// <summary>
    /// Rebuilds the list with the primary items first, then earlier items not already present,
    /// dropping blanks and case-sensitive duplicates. For example, primary A,B,A with existing B,C
    /// and keepExisting true gives A,B,C.
    /// </summary>
    private static void RebindUnion(ComboBox cb, IEnumerable<string> primary, bool keepExisting)
    {
        // `ToList` takes the snapshot now. A lazy query over `Items` would only run after the
        // clear below and find nothing.
        var existing = keepExisting
            ? cb.Items.Cast<object>()
                .Select(x => x?.ToString() ?? "")
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToList()
            : new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // `EndUpdate` sits in `finally`, so the combo resumes drawing even if enumerating
        // `primary` throws.
        cb.BeginUpdate();
        try
        {
            cb.Items.Clear();
            foreach (var item in primary)
            {
                if (!string.IsNullOrWhiteSpace(item) && seen.Add(item))
                    cb.Items.Add(item);
            }
            foreach (var item in existing)
            {
                if (seen.Add(item))
                    cb.Items.Add(item);
            }
        }
        finally
        {
            cb.EndUpdate();
        }
    }

    private async Task RunApplyFlowAsync()
    {
        // `Exchange` sets the flag to 1 and returns the old value, so a second run while one is
        // active returns at once. The flag is reset in `finally`.
        if (Interlocked.Exchange(ref _applyRunning, 1) == 1) return;
        var mainForm = TryGetMainForm();
        // Stays false if no options are returned or if export or apply throws. It is the value
        // passed to `EndApplyModelSuppression`.
        bool applied = false;
        try
        {
            mainForm?.BeginApplyModelSuppression();
            var options = AskApplyOptions();
            if (options is null) return;
            if (options.ExportExternal)
                await ExportAllParametersAsync();
            applied = await ExecuteApplyAsync(options.DoInit);
        }
        finally
        {
            // Errors from ending suppression are swallowed so that the running flag below is
            // always cleared.
            try { mainForm?.EndApplyModelSuppression(applied); } catch { }
            Interlocked.Exchange(ref _applyRunning, 0);
        }
    }

    /// <summary>
    /// `async void` fits the event handler signature; the handler only awaits the shared flow.
    /// </summary>
    private async void OnApplyButtonClickAsync(object? sender, EventArgs? e)
    {
        await RunApplyFlowAsync();
    }

    private async void OnButtonCloseClickAsync(object? sender, EventArgs? e)
    {
        await CloseModelViewAsync();
    }

    /// <summary>
    /// The event arguments are discarded, and a null combo gets no handler.
    /// </summary>
    internal static void WireIntegratedDriverModelCommandCombo(ComboBox cb, Action handler)
    {
        if (cb is null) return;
        cb.SelectedIndexChanged += (_, __) => handler();
    }

    private void OnCmbDriverModelSelectionChanged(object? sender, EventArgs? e)
    {
        if (_isApplyingVmToControls) return;
        _vm.SetDriverModelFromUi(cmbDriverModel.Text);
        ApplyVmToUi();
    }

    private void OnCmbDriverInterfaceHardwareOrModbusComChanged()
    {
        if (_isApplyingVmToControls) return;
        var combo3 = cmbDriverInterface3;
        DriverInterfaceProfileCatalog.InterfaceProfile prof = default;
        // When the interface name maps to a profile that does not lock command and method, and
        // cmbDriverInterface3 has no selection, the first entry is selected.
        if (DriverInterfaceProfileCatalog.TryGetProfileByDisplayName(cmbDriverInterface?.Text ?? "", out prof)
            && !prof.LockCommandAndMethod && combo3 != null && combo3.SelectedIndex < 0)
            combo3.SelectedIndex = 0;
        // The combo's index is used only when it is visible and has a selection; otherwise it is
        // 0.
        int comIdx = combo3 is { Visible: true, SelectedIndex: >= 0 } ? combo3.SelectedIndex : 0;
        _vm.SetDriverInterfaceFromUi(cmbDriverInterface?.Text ?? "", 3, comIdx, false);
        ApplyVmToUi();
    }

    /// <summary>
    /// Shared path for the three motor combos: store one field, recompute the motor spec from the
    /// whole selection, then refresh.
    /// </summary>
    private void ApplyMatchingForwardingMotorChanged(Action updateVmFromUi)
    {
        if (_isApplyingVmToControls) return;
        updateVmFromUi();
        _vm.UpdateMotorSpecFromSelection();
        ApplyVmToUi();
    }

    private void OnCmbMotorManufacturerChanged(object? sender, EventArgs? e)
        => ApplyMatchingForwardingMotorChanged(() => _vm.SetMotorManufacturerFromUi(cmbMotorManufacturer.Text));
    private void OnCmbMotorChanged(object? sender, EventArgs? e)
        => ApplyMatchingForwardingMotorChanged(() => _vm.SetMotorSeriesFromUi(cmbMotor.Text));
    private void OnCmbMotorsizeChanged(object? sender, EventArgs? e)
        => ApplyMatchingForwardingMotorChanged(() => _vm.SetMotorSizeFromUi(cmbMotorsize.Text));

    private void ApplyEncoderChosenButtonToIntegrated(SensorType t)
    {
        if (_isApplyingVmToControls) return;
        _vm.SetEncoderTypeFromUi(t);
        ApplyVmToUi();
    }
    private void OnRdoEncoderAbsoluteCheckedChanged(object? sender, EventArgs? e)
    {
        // CheckedChanged also fires on the button being unchecked. Acting only when checked makes
        // a switch update `_vm` once.
        if (rdoEncoderAbsolute.Checked) ApplyEncoderChosenButtonToIntegrated(SensorType.Absolute);
    }
    private void OnRdoEncoderIncrementalCheckedChanged(object? sender, EventArgs? e)
    {
        if (rdoEncoderIncremental.Checked) ApplyEncoderChosenButtonToIntegrated(SensorType.Incremental);
    }
    private void OnChkboxResolutionUnitCheckedChanged(object? sender, EventArgs? e)
    {
        if (_isApplyingVmToControls) return;
        _vm.SetResolutionUnitIsBitFromUi(chkboxResolutionUnit.Checked);
        ApplyVmToUi();
        // Runs after the refresh, so it sees the control state `ApplyVmToUi` left.
        CaptureAndFixResolutionUnitButtonStyle();
    }

    private void OnTxtEncoderResolutionLostFocus(object? sender, EventArgs? e)
    {
        if (_isApplyingVmToControls) return;
        _vm.SetEncoderResolutionTextFromUi(txtEncoderResolution.Text);
        // On losing focus, only the motor-derived controls are refreshed, whereas the text-change
        // handler below refreshes everything.
        ApplyMotorDerivedToControlsOnly();
    }
    private void OnTxtEncoderResolutionTextChanged(object? sender, EventArgs? e)
    {
        if (_isApplyingVmToControls) return;
        _vm.SetEncoderResolutionTextFromUi(txtEncoderResolution.Text);
        ApplyVmToUi();
    }

    private void OnGainInputsChanged()
    {
        if (_isApplyingVmToControls) return;
        _vm.SetGainInputsFromUi(
            txtCurrentLoopBandwidth?.Text ?? "",
            txtVelocityLoopBandwidth?.Text ?? "",
            txtPositionLoopBandwidth?.Text ?? "",
            txtInertiaRatio?.Text ?? "");
        // The values are always stored, but the controls are redrawn only when some automatic gain
        // is on.
        if (_vm.AnyAutoGainEnabled) ApplyVmToUi();
    }

    internal static void WireGainInputTextChangedHandler(TextBox tb, Action handler)
    {
        if (tb is null) return;
        tb.TextChanged += (_, __) => handler();
    }

    private void OnGainAutoFlagsChanged()
    {
        if (_isApplyingVmToControls) return;
        // `?.Checked == true` treats a missing check box as unchecked.
        _vm.SetGainAutoFlagsFromUi(
            chkCurrentProportionalGain?.Checked == true,
            chkCurrentIntegralGain?.Checked == true,
            chkVelocityProportionalGain?.Checked == true,
            chkVelocityIntegralGain?.Checked == true,
            chkPositionProportionalGain?.Checked == true);
        ApplyVmToUi();
    }

    internal static void WireGainCheckboxCheckedChanged(CheckBox cb, Action handler)
    {
        if (cb is null) return;
        cb.CheckedChanged += (_, __) => handler();
    }

    private void OnManualGainTextsLeave()
    {
        if (_isApplyingVmToControls) return;
        // Manual gains are stored only when a gain box loses focus, because this handler is wired
        // to `Leave` below rather than to each keystroke.
        _vm.SetManualGainTextsFromUi(
            txtCurrentProportionalGain?.Text ?? "",
            txtCurrentIntegralGain?.Text ?? "",
            txtVelocityProportionalGain?.Text ?? "",
            txtVelocityIntegralGain?.Text ?? "",
            txtPositionProportionalGain?.Text ?? "");
        ApplyVmToUi();
    }

    internal static void WireManualGainLostFocusHandler(TextBox tb, Action handler)
    {
        if (tb is null) return;
        tb.Leave += (_, __) => handler();
    }
}
