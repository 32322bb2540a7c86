using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.ValueObjects;

/// <summary>
/// ドライバー接続・詳細表示に使う、リード関連フィールドの共有スナップショット
/// （INITIAL / WAKE_UP / MODEL_NO_ENCODE 系動機由来で取得した値の集合）。
/// </summary>
/// <param name="DriverModelNo">ドライバーモデル番号（POWERONLY Addr18 / DRIVER_MONITOR Addr4＝0x0000〜0xFFFF）。</param>
/// <param name="MotorModelNo">モータモデル番号（POWERONLY Addr30）。</param>
/// <param name="PulseSingleValue">1-2Cのパルスの場合の値 0-2 + FEの場合の値としてDriverSettingComPlusInformationModelから取得しバインド。</param>
/// <param name="MotorSensorType">モータセンサータイプ（<see cref="MotorSensorTypeSetting.Encoder"/> 他：MODEL_NO_ENCODE Addr40）。再生成前の <c>bool Sensor</c> とは別。</param>
/// <param name="OperationMode">動作モード（MODEL_NO_ENCODE Addr37＝パルスかアナログか値=0-1）（MODEL_INFO 221 / 反すうWPF の DriverConnectionModel.OM と同義）。</param>
/// <param name="HighInterface">高機能インターフェイス（MODEL_NO_ENCODE Addr39＝RS232か..・値=0-7）。</param>
/// <param name="AbsBaudrate">絶対速度時のみ使用するボーレート（MODEL_NO_ENCODE Addr4=9600..115200）。</param>
public sealed record DriverConnectionSnapshot(
    int DriverModelNo,
    int MotorModelNo,
    int PulseSingleValue,
    MotorSensorTypeSetting MotorSensorType,
    int OperationMode,
    int HighInterface,
    int AbsBaudrate);
