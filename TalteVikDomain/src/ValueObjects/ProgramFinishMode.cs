/*
 * Chooses how a program step finishes, by Inpos or Time; Inpos is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum ProgramFinishMode
{
    Inpos = 0,
    Time,
}
