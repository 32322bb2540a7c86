/*
 * Marks a program line as None, I, A or Raw; None is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum ProgramLineMode
{
    None = 0,
    I,
    A,
    Raw,
}
