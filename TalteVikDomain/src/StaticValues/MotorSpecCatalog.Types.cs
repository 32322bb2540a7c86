/*
 * Declares only the nested types of a static partial class: two public enums, a public
 * selection-list record, and private records and an enum that only code inside the class can
 * reach; nothing here holds data or runs logic.
 */
namespace TalteVik.Domain.StaticValues;

/// <summary>
/// RALREVAN / NPM モーター仕様の静的カタログ。
/// </summary>
public static partial class MotorSpecCatalog
{
    /// <summary>モーターのメーカー。</summary>
    public enum Manufacturer
    {
        /// <summary>
        /// Being 0, RALREVAN is the value an unset Manufacturer field takes.
        /// </summary>
        RALREVAN = 0,
        NPM = 1
    }

    /// <summary>モーターのフィードバック種別。</summary>
    public enum MotorFeedbackKind
    {
        /// <summary>
        /// Being 0, Unknown is what a default MotorFeedbackKind holds.
        /// </summary>
        Unknown = 0,

        Incremental = 1,

        Absolute = 2,

        Optical = 3,

        Magnetic = 4
    }

    /// <summary>
    /// Each group pairs a firmware boundary with a before and after value; every field except
    /// PatchId is nullable, so a patch may leave any group unset.
    /// </summary>
    private sealed record FirmwarePatch(
        string PatchId,
        int? FirmwareMainBoundary,
        double? Thermal10SecBefore,
        double? Thermal10SecAfter,
        int? DriverFirmBoundaryAt624,
        int? At624Before,
        int? At624After,
        int? DriverFirmBoundaryAbsClock,
        double? AbsClockBeforeMHz,
        double? AbsClockAfterMHz,
        int? DriverFirmBoundaryVsearchMin,
        int? VsearchMinBefore,
        int? VsearchMinAfter);

    /// <summary>
    /// As a record struct, two rules are equal only when Mode and FixedFeedback both match.
    /// </summary>
    private readonly record struct NormalResolveRule(NormalResolveMode Mode, MotorFeedbackKind FixedFeedback);

    private enum NormalResolveMode
    {
        BySensorType = 0,
        FixedFeedback = 1
    }

    /// <summary>Modelのメニュー・選択モデル照合に使うModelリストエントリー。</summary>
    public sealed record ModelSelectionEntry(
        int ModelNo,
        Manufacturer Manufacturer,
        string Series,
        string Size,
        string FullName,
        int DisplayOrder,
        MotorFeedbackKind? PreferredFeedback);
}
