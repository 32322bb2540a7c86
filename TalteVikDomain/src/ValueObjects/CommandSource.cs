/*
 * Chooses where motion commands come from; InternalCommand is the zero default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum CommandSource
{
    InternalCommand = 0,
    InternalProgramming_InternalTrigger,
    InternalProgramming_ExternalTrigger,
    ExternalCommand,
}
