/*
 * Only phase, message and busy flag are required; the rest default to null, zero or None.
 */
namespace TalteVik.Domain.Logics 
{
    public sealed record ApplyModelSettingsProgress(ApplyModelSettingsPhase Phase, string StatusMessage, bool Busy, int? ProgressPercent = null, bool? ConnectionOnline = null, int ResetIndex = 0, int PopupSerial = 0, ApplyModelPopupKind PopupKind = ApplyModelPopupKind.None);
}
