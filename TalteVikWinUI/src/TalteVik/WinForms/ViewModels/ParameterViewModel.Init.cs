/*
 * Builds the grid rows of the parameter view model from the parameter catalog of the connected
 * firmware, or of the offline firmware the session routes to: one row per displayable canonical
 * number that the catalog does not hide, in catalog order. Firmware below 300 uses the Fw000
 * catalogs, everything else the Fw300 ones. After the rows exist, the shortlist and the operation
 * mode watch are attached, cached values are applied, and a partial cache starts a full read.
 */
using System.Globalization;
using TalteVik.Domain.Language;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.WinUI.Language;

namespace TalteVik.WinForms.ViewModels;

public sealed partial class ParameterViewModel
{
    /// <summary>Canonical number of the operation mode (command source and control method).</summary>
    private const int OperationModeCanonical = 100;

    /// <summary>
    /// Rebuilds every row, then applies what the session cache holds. Must be awaited from the UI
    /// thread that created the view model; the catalog work itself runs on a pool thread.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct)
    {
        if (_disposed)
        {
            return;
        }

        var rows = await Task.Run(BuildRowsFromCatalog, ct).ConfigureAwait(false);

        var startFullRead = false;
        await InvokeUiAsync(() =>
        {
            if (_opModeWatchRow is not null)
            {
                _opModeWatchRow.PropertyChanged -= OperationModeRow_PropertyChanged;
                _opModeWatchRow = null;
            }

            _allRows.Clear();
            _allRows.AddRange(rows);
            RebuildRows(_allRows);
            RebuildMyRowsFromOrder();

            // Only the Fw300 families tie the high interface (101) to the operation mode (100).
            if (RoutingFirmwareMain >= 300)
            {
                _opModeWatchRow = FindRow(OperationModeCanonical);
                if (_opModeWatchRow is not null)
                {
                    _opModeWatchRow.PropertyChanged += OperationModeRow_PropertyChanged;
                }
            }

            _initialized = true;
            ApplyFromSessionCache();

            StatusText = HasIo
                ? string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_DefCount_Format, _allRows.Count)
                : string.Format(CultureInfo.InvariantCulture, UiText.Parameter_Status_Offline_DefCount_Format, _allRows.Count);

            startFullRead = HasIo && HasPartialParameterCache();
            RaiseEditableStateChanged();
        }).ConfigureAwait(false);

        // Values still missing from the session cache are fetched in the background; they reach
        // the rows through ParameterListUpdated.
        if (startFullRead)
        {
            _ = EnsureFullReadAsync(ct);
        }
    }

    /// <summary>
    /// True while the operation mode row selects the internal command source, which fixes the high
    /// interface (101) to internal; the grid then refuses edits of 101.
    /// </summary>
    public bool IsHighInterfaceLockedNow()
    {
        if (!_initialized || RoutingFirmwareMain < 300)
        {
            return false;
        }

        var opRow = FindRow(OperationModeCanonical);
        return opRow is not null
            && TryParseParamInt(opRow.Value, out var raw)
            && OperationModePolicy.IsHighInterfaceLockedToInternal(raw);
    }

    private List<ParameterRowVm> BuildRowsFromCatalog()
    {
        var fw000 = _scanCtx.Firmware.Main > 0 && _scanCtx.Firmware.Main < 300;
        var infoCtx = _ctx;
        var kind = _kind;

        ParameterInfoCatalog_Fw300.ParameterInfo Resolve(int canonical)
            => fw000
                ? ParameterInfoCatalog_Fw000.ResolveOrReserved(canonical, infoCtx)
                : ParameterInfoCatalog_Fw300.ResolveOrReserved(canonical, infoCtx);

        var result = new List<ParameterRowVm>();
        foreach (var canonical in ParameterSkipCatalog.BuildDisplayableCanonicalNos(_scanCtx))
        {
            var info = Resolve(canonical);
            if (info.IsHiddenForUiList)
            {
                continue;
            }

            var readOnly = fw000
                ? ParameterEditabilityCatalog_Fw000.IsReadOnlyParameter(canonical, kind)
                : ParameterEditabilityCatalog_Fw300.IsReadOnlyParameter(canonical, kind);

            result.Add(new ParameterRowVm(
                canonical,
                ParameterSkipCatalog.ToDisplayParamNo(canonical, _scanCtx),
                readOnly,
                Resolve));
        }

        return result;
    }
}
