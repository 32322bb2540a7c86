/*
 * Chooses a minimal or full read after connecting; Minimal is the default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum PostConnectReadMode
{
    Minimal = 0,
    Full,
}
