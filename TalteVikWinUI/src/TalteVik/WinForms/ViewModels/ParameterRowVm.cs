/*
 * One row of the parameter grid. The catalog entry of the connected (or offline) firmware gives
 * the row its name, description, range and default texts and its flags: maker-reserved, key
 * parameter, yellow power-reset hint and supported interfaces; the editability catalog says
 * whether the value is read-only. The value text is tracked against a baseline: the row is dirty
 * while the trimmed value differs from it, and Error holds the validation message of the current
 * value (blank, not an integer, or outside the catalog range). Values written by the user or
 * applied from the device raise PropertyChanged, which the grid's BindingList relays.
 */
using System.ComponentModel;
using System.Globalization;
using TalteVik.Domain.Language;
using ParameterInfo = TalteVik.Domain.StaticValues.ParameterInfoCatalog_Fw300.ParameterInfo;
using ParamRange = TalteVik.Domain.StaticValues.ParameterInfoCatalog_Fw300.ParamRange;

namespace TalteVik.WinForms.ViewModels;

public sealed class ParameterRowVm : INotifyPropertyChanged
{
    /// <summary>
    /// Resolves the catalog entry again for this row's canonical number, so a language switch
    /// picks up texts in the new language.
    /// </summary>
    private readonly Func<int, ParameterInfo> _resolveInfo;

    private ParamRange? _range;
    private string _baseline = "";
    private string? _value;

    public ParameterRowVm(int canonicalNo, int displayNo, bool isReadOnly, Func<int, ParameterInfo> resolveInfo)
    {
        CanonicalNo = canonicalNo;
        DisplayNo = displayNo;
        IsReadOnly = isReadOnly;
        _resolveInfo = resolveInfo ?? throw new ArgumentNullException(nameof(resolveInfo));
        ApplyInfo(_resolveInfo(canonicalNo));
        _value = "";
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public int CanonicalNo { get; }
    public int DisplayNo { get; }

    public string Name { get; private set; } = "";
    public string? Description { get; private set; }
    /// <summary>Range text of the catalog, bound to the grid's range column.</summary>
    public string Range { get; private set; } = "";
    /// <summary>Default-value text of the catalog, bound to the grid's default column.</summary>
    public string Default { get; private set; } = "";

    public bool IsReadOnly { get; }
    public bool IsReservedByMaker { get; private set; }
    public bool IsKeyParameter { get; private set; }
    /// <summary>Yellow rows take effect only after a power reset.</summary>
    public bool HintYellow { get; private set; }
    /// <summary>Interfaces the parameter applies to: bit 1 USB, 2 digital I/O, 4 SPI, 8 EtherCAT.</summary>
    public int SupportMask { get; private set; }

    public string? Value
    {
        get => _value;
        set
        {
            var v = value ?? "";
            if (string.Equals(_value, v, StringComparison.Ordinal))
                return;

            _value = v;
            Refresh(nameof(Value));
        }
    }

    /// <summary>True while the trimmed value differs from the baseline (last device or accepted value).</summary>
    public bool IsDirty { get; private set; }

    /// <summary>Validation message of the current value; null when it is valid.</summary>
    public string? Error { get; private set; }

    /// <summary>
    /// Applies a value read from the device. With markDirty the previous baseline stays, so a
    /// value that differs from it shows as changed; without, the value becomes the new baseline
    /// and the row is clean.
    /// </summary>
    public void SetFromDevice(string raw, bool markDirty = true)
    {
        var v = (raw ?? "").Trim();
        if (!markDirty)
            _baseline = v;

        _value = v;
        Refresh(nameof(Value));
    }

    /// <summary>The current value becomes the baseline, so the row is clean.</summary>
    public void AcceptChanges()
    {
        _baseline = (_value ?? "").Trim();
        Refresh(nameof(IsDirty));
    }

    /// <summary>
    /// Back to the disconnected state: value "0" (or blank with clearValue), clean, no error.
    /// </summary>
    public void ResetForDisconnect(bool clearValue)
    {
        var v = clearValue ? "" : "0";
        _baseline = v;
        _value = v;
        IsDirty = false;
        Error = null;
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(IsDirty));
        OnPropertyChanged(nameof(Error));
    }

    /// <summary>Re-reads the catalog texts in the current UI language.</summary>
    public void RefreshLanguage()
    {
        ApplyInfo(_resolveInfo(CanonicalNo));
        Error = Validate(_value, out var message) ? null : message;
        foreach (var name in new[] { nameof(Name), nameof(Description), nameof(Range), nameof(Default), nameof(Error) })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// One report line for this row: "before -> after" when a baseline exists, otherwise just the
    /// new value.
    /// </summary>
    public string BuildChangeLine()
    {
        var after = (_value ?? "").Trim();
        if (_baseline.Length == 0)
        {
            return string.Format(CultureInfo.InvariantCulture, AppText.ParameterRow_ChangeLine_Single_Format, DisplayNo, after);
        }

        return string.Format(CultureInfo.InvariantCulture, AppText.ParameterRow_ChangeLine_Changed_Format, DisplayNo, _baseline, after);
    }

    /// <summary>
    /// Checks text the user is about to commit: it must be an integer and, when the catalog gives
    /// a range, inside it. Text equal to the current value was not changed and passes. The message
    /// is empty on success.
    /// </summary>
    public bool TryValidateCandidateText(string? candidate, out string message)
    {
        if (string.Equals((candidate ?? "").Trim(), (_value ?? "").Trim(), StringComparison.Ordinal) || Validate(candidate, out message))
        {
            message = "";
            return true;
        }

        return false;
    }

    private bool Validate(string? text, out string message)
    {
        var t = (text ?? "").Trim();
        if (t.Length == 0 || !long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
        {
            message = AppText.Err_Parameter_NotNumeric;
            return false;
        }

        if (_range is ParamRange r && (v < r.MinInclusive || v > r.MaxInclusive))
        {
            // {0} display number, {1} lower bound, {2} upper bound.
            message = string.Format(CultureInfo.CurrentCulture, AppText.Err_Parameter_OutOfRange_Format, DisplayNo, r.MinInclusive, r.MaxInclusive);
            return false;
        }

        message = "";
        return true;
    }

    private void ApplyInfo(ParameterInfo info)
    {
        Name = info.NameKey ?? "";
        Description = info.DescriptionKey;
        Range = info.RangeDisplayKey ?? "";
        Default = info.DefaultDisplayKey ?? "";
        IsReservedByMaker = info.IsReservedByMaker;
        IsKeyParameter = info.IsKeyParameter;
        HintYellow = info.IsHighlightYellow;
        SupportMask = (int)info.Support;
        _range = info.NumericRange;
    }

    /// <summary>
    /// Recomputes dirty and error state after a value or baseline change. The grid cell shows the
    /// short out-of-range text; the full message comes from TryValidateCandidateText.
    /// </summary>
    private void Refresh(string changedProperty)
    {
        IsDirty = !string.Equals((_value ?? "").Trim(), _baseline, StringComparison.Ordinal);

        if (Validate(_value, out var message))
            Error = null;
        else if (_range is ParamRange r && message != AppText.Err_Parameter_NotNumeric)
            Error = string.Format(CultureInfo.CurrentCulture, AppText.Err_Parameter_OutOfRange_Short, r.MinInclusive, r.MaxInclusive);
        else
            Error = message;

        OnPropertyChanged(changedProperty);
        if (changedProperty != nameof(IsDirty))
            OnPropertyChanged(nameof(IsDirty));
        OnPropertyChanged(nameof(Error));
    }

    private void OnPropertyChanged(string? name)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
