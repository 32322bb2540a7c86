/*
 * Grades how well firmware fits; Unknown, zero, is what an unset value reports.
 */
namespace TalteVik.Domain.StaticValues;

/// <summary>
/// 接続先ドライバのファームウェアバージョン適合性判定。
/// </summary>
public enum FirmwareCompatibility
{
    Unknown = 0,
    Supported,
    TooOld,
    NewerThanSupported,
}
