/*
 * Holds the original parameter values and the flags for what a run changed, so that restore writes
 * back only what was both captured and overwritten.
 */
namespace TalteVik.Domain.Logics;

public sealed partial class ProgramRunEngine
{
    private sealed class ExecutionScope
    {
        public string? RotSpeedOriginal;
        public bool RotSpeedCaptureTried;
        public bool RotSpeedWrote;

        public string? InposOriginal;
        public bool InposCaptured;
        public bool InposWrote;

        public int RotSpeedPhys = -1;
        public int InposPhys = -1;
    }
}
