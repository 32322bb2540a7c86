/*
 * Marks whether the CS signal exists; the default None means absent.
 */
namespace TalteVik.Domain.ValueObjects;

public enum CsSignalType
{
    None = 0,   // センサーが存在しない場合
    Present,    // センサーが存在する場合
}
