/*
 * Defines the nested immutable records that make up one catalogue entry. MotorSpec combines the
 * feedback kind and the electrical, mechanical and limit data with control defaults, a theory
 * bandwidth and a firmware patch id. MotorControlDefaults in turn nests the initial gains, an
 * AutoTuneSet and the per-loop bandwidths. ModelEntry separately links a model number to its
 * manufacturer, series, size, display order and structure type.
 */
using TalteVik.Domain.ValueObjects;

namespace TalteVik.Domain.StaticValues;

/// <summary>
/// 모터의 기계/전기/제어/오토튜닝 사양을 담은 정적 카탈로그.
/// </summary>
public static partial class MotorSpecCatalog
{
    /// <summary>
    /// 단일 모터 모델(정격용량)의 사양 레코드.
    /// </summary>
    public sealed record MotorSpec(
        int MotorModelNo,
        MotorFeedbackKind Feedback,
        MotorElectricalSpec Electrical,
        MotorMechanicalSpec Mechanical,
        MotorLimitSpec Limits,
        MotorControlDefaults Defaults,
        int TheoryBandwidthHz,
        string FirmwarePatchId);

    /// <summary>
    /// 자동 튜닝(AT_6xx) 파라미터 묶음.
    /// </summary>
    public sealed partial record AutoTuneSet
    {
        /// <summary>
        /// This property is init-only, so it can be set only in an object initializer or a with
        /// expression and cannot be changed afterwards through this property. Its value is kept in
        /// _at678VsearchIgainMin.
        /// </summary>
        public int AT_678_Vsearch_IgainMin
        {
            get => _at678VsearchIgainMin;
            init => _at678VsearchIgainMin = value;
        }
    }


    /// <summary>
    /// 펌웨어가 기본값으로 채우는 제어 파라미터 번들.
    /// </summary>
    public sealed record MotorControlDefaults(
        int? CurrentGain,
        GainSet InitialGains,
        AutoTuneSet AutoTune,
        int CurrentLoopBandwidthHz,
        int VelocityLoopBandwidthHz,
        int PositionLoopBandwidthHz,
        double InertiaRatio);

    /// <summary>
    /// 단일 모델 항목: 모델 번호 ↔ 제조사 ↔ 기종명.
    /// </summary>
    public sealed record ModelEntry(
        int ModelNo,
        Manufacturer Manufacturer,
        string Series,
        string Size,
        string FullName,
        int DisplayOrder,
        // Structure 태그 추가 — 신규 모델 등록 시 모델명 키워드 매칭 금지.
        MotorStructureType Structure);
}
