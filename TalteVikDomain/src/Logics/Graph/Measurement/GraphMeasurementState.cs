/*
 * Defines the measurement session states with explicit numeric values, plus the Start or End role
 * a click plays.
 */
namespace TalteVik.Domain.Logics.Graph.Measurement
{
    /// <summary>
    /// Two-step linear measurement session.
    ///
    ///   Idle ─[first Start]──→ AwaitingEnd ─[second Start]→ Idle
    ///
    /// At AwaitingEnd the user can also click End — that performs the same
    /// transition as the second Start (single-use session).
    /// At Idle, End is a no-op.
    /// </summary>
    public enum MeasurementState
    {
        Idle       = 0,
        AwaitingStart = 1,
        AwaitingEnd  = 2,
    }

    /// <summary>
    /// Start is zero, so a default-initialized role is Start.
    /// </summary>
    public enum MeasurementRole
    {
        Start = 0,
        End   = 1,
    }
}
