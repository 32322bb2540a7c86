/*
 * Represents one program step; it counts as empty only when its mode is None and both
 * position/command and speed are blank.
 */
namespace TalteVik.Domain.ValueObjects
{
    public readonly record struct ProgramLine(
        int No,
        ProgramLineMode Mode,
        string PositionOrCommand,
        string Speed,
        ProgramFinishMode Finish)
    {
        public bool IsEmpty =>
            Mode == ProgramLineMode.None
            && string.IsNullOrWhiteSpace(PositionOrCommand)
            && string.IsNullOrWhiteSpace(Speed);
    }
}
