/*
 * Builds a cached routing snapshot (driver kind, firmware, main number, firm code and branch) that
 * decides which firmware family a session talks to. Sources are tried in a fixed order: a debug
 * firmware from the ComTransportDebugLog route flags, then an explicit override, then the
 * connected session's own data. GetSnapshot recomputes only when the debug settings' revision has
 * moved, so a change in the passed session or firmware alone is picked up only through Refresh or
 * SetExplicitOverride. GetRouteDebugFirmwareOverride must run before the revision is read, because
 * it is the call that bumps the revision.
 */
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Infrastructure.Diagnostics;
using DriverKind = TalteVik.Domain.ValueObjects.Drivers.DriverKind;
using FirmwareVersion = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion;

namespace TalteVik.Infrastructure.Sessions;

internal readonly record struct SessionRoutingSnapshot(
    DriverKind Kind,
    FirmwareVersion Firmware,
    int FirmwareMain,
    int DriverFirmCode,
    FirmwareVersion.DriverFirmwareBranch Branch);

internal sealed class SessionRoutingState
{
    /// <summary>
    /// Until the first refresh, only Firmware is set; every other field holds its default value.
    /// </summary>
    private SessionRoutingSnapshot _snapshot = new SessionRoutingSnapshot { Firmware = FirmwareVersion.Default };
    /// <summary>
    /// Debug-settings revision this snapshot was built for; EnsureFresh compares it with
    /// _routeDebugRevision.
    /// </summary>
    private int _routingRevision;
    private FirmwareVersion? _explicitOverrideFirmware;
    private bool _routeDebugEnableLast;
    /// <summary>
    /// Last raw flag and text seen, kept so the firmware string is parsed again only when one of
    /// them changes.
    /// </summary>
    private string _routeDebugFwLast = string.Empty;
    private FirmwareVersion? _routeDebugFwParsedLast;
    private int _routeDebugRevision;

    public void SetExplicitOverride(FirmwareVersion? firmware, ConnectDriverSessionSnapshot? currentSnapshot, FirmwareVersion currentFirmware)
    {
        // Only firmware with a positive Main is stored; null or Main <= 0 clears the override. The
        // snapshot is rebuilt at once.
        _explicitOverrideFirmware = firmware is { Main: > 0 } ? firmware : null;
        Refresh(currentSnapshot, currentFirmware);
    }

    public SessionRoutingSnapshot GetSnapshot(ConnectDriverSessionSnapshot? currentSnapshot, FirmwareVersion currentFirmware)
    {
        EnsureFresh(currentSnapshot, currentFirmware);
        return _snapshot;
    }

    public void Refresh(ConnectDriverSessionSnapshot? currentSnapshot, FirmwareVersion currentFirmware)
    {
        var debugOverride = GetRouteDebugFirmwareOverride();
        // Read after the override call so it includes any bump that call just made.
        var rev = Volatile.Read(ref _routeDebugRevision);
        RefreshCore(currentSnapshot, currentFirmware, debugOverride, rev);
    }

    private void EnsureFresh(ConnectDriverSessionSnapshot? currentSnapshot, FirmwareVersion currentFirmware)
    {
        var debugOverride = GetRouteDebugFirmwareOverride();
        var rev = Volatile.Read(ref _routeDebugRevision);
        // First call example: the revision is 0, so GetRouteDebugFirmwareOverride bumps it to 1,
        // and 0 != 1 forces a build.
        if (_routingRevision != rev)
            RefreshCore(currentSnapshot, currentFirmware, debugOverride, rev);
    }

    private FirmwareVersion? GetRouteDebugFirmwareOverride()
    {
        var enabled = ComTransportDebugLog.TALTEVIK_ROUTE_ENABLE;
        var fwRaw = enabled
            ? (ComTransportDebugLog.TALTEVIK_ROUTE_FW ?? string.Empty).Trim()
            : string.Empty;

        // A revision of 0 means nothing has been seen yet, so the first call always parses and
        // bumps.
        if (Volatile.Read(ref _routeDebugRevision) == 0
            || enabled != _routeDebugEnableLast
            || !string.Equals(fwRaw, _routeDebugFwLast, StringComparison.Ordinal))
        {
            _routeDebugEnableLast = enabled;
            _routeDebugFwLast = fwRaw;
            _routeDebugFwParsedLast = null;
            // A parsed override is kept only when the flag is on, the text is non-empty and Main >
            // 0. Text that parses to Main 0 gives no override.
            if (enabled && fwRaw.Length > 0 && FirmwareVersion.TryParse(fwRaw, out var parsed) && parsed.Main > 0)
                _routeDebugFwParsedLast = parsed;
            // The bump is what makes EnsureFresh rebuild on its next call.
            Interlocked.Increment(ref _routeDebugRevision);
        }

        return enabled ? _routeDebugFwParsedLast : null;
    }

    private void RefreshCore(ConnectDriverSessionSnapshot? currentSnapshot, FirmwareVersion currentFirmware, FirmwareVersion? debugOverride, int rev)
    {
        // The debug override wins over the explicit override and the session. Each branch still
        // records rev so the snapshot counts as fresh.
        if (debugOverride is { Main: > 0 })
        {
            _snapshot = new SessionRoutingSnapshot
            {
                Kind = FirmwareVersion.ResolveDriverKind(debugOverride.Main),
                Firmware = debugOverride,
                FirmwareMain = debugOverride.Main,
                DriverFirmCode = debugOverride.ToDriverFirmCode(),
                Branch = FirmwareVersion.ResolveBranch(debugOverride)
            };
            _routingRevision = rev;
            return;
        }

        if (_explicitOverrideFirmware is { Main: > 0 } explicit1)
        {
            _snapshot = new SessionRoutingSnapshot
            {
                Kind = FirmwareVersion.ResolveDriverKind(explicit1.Main),
                Firmware = explicit1,
                FirmwareMain = explicit1.Main,
                DriverFirmCode = explicit1.ToDriverFirmCode(),
                Branch = FirmwareVersion.ResolveBranch(explicit1)
            };
            _routingRevision = rev;
            return;
        }

        // With no session, the snapshot falls back to the default firmware and drops any earlier
        // session data.
        if (currentSnapshot is null)
        {
            _snapshot = new SessionRoutingSnapshot { Firmware = FirmwareVersion.Default };
            _routingRevision = rev;
            return;
        }

        // The live firmware is preferred when its Main is positive; otherwise the session's
        // firmware is used.
        var firmware = currentFirmware.Main > 0 ? currentFirmware : currentSnapshot.Firmware;
        var firmwareMain = firmware.Main;
        var kind = currentSnapshot.DriverKind;
        // A session that reports Unknown gets its kind from the firmware main number, but only
        // when that number is positive.
        if (kind == DriverKind.Unknown && firmwareMain > 0)
            kind = FirmwareVersion.ResolveDriverKind(firmwareMain);

        // When the main number is 0 or less, the firm code is 0 and the branch is Unknown instead
        // of calling the resolvers.
        _snapshot = new SessionRoutingSnapshot
        {
            Kind = kind,
            Firmware = firmware,
            FirmwareMain = firmwareMain,
            DriverFirmCode = firmwareMain > 0 ? firmware.ToDriverFirmCode() : 0,
            Branch = firmwareMain > 0 ? FirmwareVersion.ResolveBranch(firmware) : FirmwareVersion.DriverFirmwareBranch.Unknown
        };
        _routingRevision = rev;
    }
}
