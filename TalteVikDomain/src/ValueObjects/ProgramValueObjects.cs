/*
 * Converts program line modes and finish modes to and from the short text tokens used in program
 * lines, and pairs a program with an in-position range for a run request.
 */
namespace TalteVik.Domain.ValueObjects;

public sealed record ProgramRunRequest(
    ProgramDefinition Program,
    int InpositionRange);

public static class ProgramTokens
{
    public const string ModeA = "A";
    public const string ModeI = "I";
    public const string ModeRaw = "#";
    public const string FinishInpos = "Inpos";
    public const string FinishTime = "Time";

    public static string FormatMode(ProgramLineMode mode)
        => mode switch
        {
            ProgramLineMode.I => ModeI,
            ProgramLineMode.A => ModeA,
            ProgramLineMode.Raw => ModeRaw,
            _ => ""
        };

    /// <summary>
    /// Trims and upper-cases before matching, so " i " gives I; null, blank or unknown text gives
    /// None.
    /// </summary>
    public static ProgramLineMode ParseMode(string? token)
        => (token ?? "").Trim().ToUpperInvariant() switch
        {
            ModeI => ProgramLineMode.I,
            ModeA => ProgramLineMode.A,
            ModeRaw => ProgramLineMode.Raw,
            _ => ProgramLineMode.None
        };

    /// <summary>
    /// Any value other than Time writes Inpos; when reading, only a case-insensitive Time counts as
    /// Time.
    /// </summary>
    public static string FormatFinish(ProgramFinishMode finish)
        => finish == ProgramFinishMode.Time ? FinishTime : FinishInpos;

    public static bool IsFinishTime(string? token)
        => string.Equals((token ?? "").Trim(), FinishTime, StringComparison.OrdinalIgnoreCase);
}
