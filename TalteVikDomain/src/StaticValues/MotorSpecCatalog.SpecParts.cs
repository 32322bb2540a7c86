namespace TalteVik.Domain.StaticValues
{
    /// <summary>
    /// 모터별 사양 데이터 정의 (전기/기계/열/한계/Gain/AutoTuning)
    /// JSON 직렬화를 위해 POCO 형태로 구성
    /// </summary>
    public static partial class MotorSpecCatalog
    {
        #region MotorElectricalSpec
        /// <summary>
        /// 모터별 전기적 사양 정의 (저항/인덕턴스/자속 계수 등)
        /// </summary>
        /// <param name="LineToLineResistanceOhm">선간 저항 (Ω)</param>
        /// <param name="LineToLineInductanceDH">선간 인덕턴스 D축 (H)</param>
        /// <param name="LineToLineInductanceQH">선간 인덕턴스 Q축 (H)</param>
        /// <param name="FluxLinkageWb">자속 계수 (Wb)</param>
        public sealed record MotorElectricalSpec(
            double LineToLineResistanceOhm = 0,
            double LineToLineInductanceDH = 0,
            double LineToLineInductanceQH = 0,
            double FluxLinkageWb = 0);
        #endregion

        #region MotorMechanicalSpec
        /// <summary>
        /// 모터별 기계적 사양 정의 (관성/토크/극수 등)
        /// </summary>
        /// <param name="RotorInertiaKgM2">회전자 관성 (Kg·m²)</param>
        /// <param name="TorqueConstantNmPerArms">토크 상수 (N·m/Arms)</param>
        /// <param name="PoleCount">극수</param>
        public sealed record MotorMechanicalSpec(
            double RotorInertiaKgM2,
            double TorqueConstantNmPerArms,
            int PoleCount);
        #endregion

        #region MotorThermalSpec
        /// <summary>
        /// 모터별 열 사양 정의 (전류 시간 정격)
        /// </summary>
        /// <param name="ContinuousAmax">연속 운전 전류 (A-max)</param>
        /// <param name="Rating10SecAmax">10 초 정격 전류 (A-max)</param>
        /// <param name="Rating3SecAmax">3 초 정격 전류 (A-max)</param>
        /// <param name="InstantAmax">순간 최대 전류 (A-max)</param>
        /// <param name="ThermalTimeSec">열 시간 (초)</param>
        public sealed record MotorThermalSpec(
            double ContinuousAmax,
            double Rating10SecAmax,
            double Rating3SecAmax,
            double InstantAmax,
            int ThermalTimeSec);
        #endregion

        #region MotorLimitSpec
        /// <summary>
        /// 모터별 제한 사양 정의 (전류/속도/통신/열 한계)
        /// </summary>
        /// <param name="RatedCurrentArms">정격 전류 (Arms)</param>
        /// <param name="MaxCurrentArms">최대 전류 (Arms)</param>
        /// <param name="EncoderMaxRpm">엔코더 최대 속도 (rpm)</param>
        /// <param name="DangerSpeedRpm">위험 속도 임계 (rpm)</param>
        /// <param name="CurrentLimitAmax">전류 제한 (A-max)</param>
        /// <param name="AbsCommClockMHz">ABS 통신 클럭 (MHz)</param>
        /// <param name="Thermal">열 사양</param>
        /// <param name="SpeedLimitRpm">속도 제한 (rpm, 선택)</param>
        public sealed record MotorLimitSpec(
            double RatedCurrentArms,
            double MaxCurrentArms,
            int EncoderMaxRpm,
            int DangerSpeedRpm,
            double CurrentLimitAmax,
            double AbsCommClockMHz,
            MotorThermalSpec Thermal,
            int SpeedLimitRpm = 0);
        #endregion

        #region GainSet
        /// <summary>
        /// Gain 5종 (공장 기본값)
        /// </summary>
        /// <param name="CurrentKp">전류 루프 P 게인</param>
        /// <param name="CurrentKi">전류 루프 I 게인</param>
        /// <param name="SpeedKp">속도 루프 P 게인</param>
        /// <param name="SpeedKi">속도 루프 I 게인</param>
        /// <param name="PositionKp">위치 루프 P 게인</param>
        public sealed record GainSet(
            int CurrentKp,
            int CurrentKi,
            int SpeedKp,
            int SpeedKi,
            int PositionKp);
        #endregion

        #region AutoTuneSet
        /// <summary>
        /// Auto tuning 파라미터 (공장 기본값)
        /// </summary>
        /// <param name="AT_618_L_voltRate">L 전압 비율 (618/L_voltRate)</param>
        /// <param name="AT_619_L_voltInit">L 전압 초기값 (619/L_voltInit)</param>
        /// <param name="AT_624_PHI_ampVolt">전류 당 전압 (624/PHI_ampVolt)</param>
        /// <param name="AT_625_PHI_hzInit">자속 Hz 초기값 (625/PHI_hzInit)</param>
        /// <param name="AT_627_J_hzInit">관성 Hz 초기값 (627/J_hzInit)</param>
        /// <param name="AT_630_J_stopSpd">관성 튜닝 정지 속도 (630/J_stopSpd)</param>
        /// <param name="AT_654_InputCurVal">입력 전류 값 (654/InputCurVal)</param>
        /// <param name="AT_655_OverShoot">오버슈트 (655/OverShoot)</param>
        /// <param name="AT_657_InputCurTime">입력 전류 시간 (657/InputCurTime)</param>
        /// <param name="AT_659_StartSearchHz">검색 시작 Hz (659/StartSearchHz)</param>
        /// <param name="AT_660_AddSearchHz">검색 추가 Hz (660/AddSearchHz)</param>
        /// <param name="AT_677_Vsearch_PgainMin">Vsearch P 게인 최소값 (677/Vsearch_PgainMin)</param>
        /// <param name="AT_678_Vsearch_IgainMin">Vsearch I 게인 최소값 (678/Vsearch_IgainMin)</param>
        public sealed partial record AutoTuneSet(
            int AT_618_L_voltRate,
            int AT_619_L_voltInit,
            int AT_624_PHI_ampVolt,
            int AT_625_PHI_hzInit,
            int AT_627_J_hzInit,
            int AT_630_J_stopSpd,
            int AT_654_InputCurVal,
            int AT_655_OverShoot,
            int AT_657_InputCurTime,
            int AT_659_StartSearchHz,
            int AT_660_AddSearchHz,
            int AT_677_Vsearch_PgainMin,
            int AT_678_Vsearch_IgainMin)
        {
            private int _at678VsearchIgainMin = AT_678_Vsearch_IgainMin;
        }
        #endregion
    }
}
