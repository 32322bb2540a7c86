using System.Collections.Generic;

namespace TalteVik.Domain.ValueObjects;

/// <summary>
/// writer が行う書き込みリクエスト。
/// </summary>
/// <param name="CanonicalParamValues">
/// PNo → value lookup table。
/// </param>
/// <param name="TargetSensorTypeRaw">
/// sensorTypeValue の整数 enum 値。
/// </param>
public sealed record ApplyModelSettingsRequest(
    int TargetMotorModelNo,
    SensorType TargetEncoderType,
    int TargetPulseSingleValue,
    int TargetPole,
    int TargetDriverModelNo,
    int TargetHighInterface101,
    int TargetOperationMode100,
    int TargetAbsBaudrate,
    int TargetRotSpeed,
    int TargetDangerSpeed,
    string TargetCurrentLimit,
    int TargetSpeedLimit,
    string MotorRValue,
    string MotorLdValue,
    string MotorLqValue,
    string MotorMomentInertia,
    string MotorTrqConstant,
    string MotorRatedCurrent,
    string MotorMaxCurrent,
    string EleThrmContinue,
    string EleThrm10Sec,
    string EleThrm3Sec,
    string EleThrm100Ms,
    int EleThrmContinueTime,
    string GainC_Kp,
    string GainC_Ki,
    string GainV_Kp,
    string GainV_Ki,
    string GainP_Kp,
    int At618,
    int At619,
    int At624,
    int At625,
    int At627,
    int At630,
    int At654,
    int At655,
    int At657,
    int At659,
    int At660,
    int At677,
    int At678,
    bool DoInitialization,
    IReadOnlyDictionary<int, string>? CanonicalParamValues = null,
    int? TargetSensorTypeRaw = null
);
