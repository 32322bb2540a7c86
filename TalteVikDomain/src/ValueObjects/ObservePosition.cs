/*
 * Chooses Post, Center or Pre observation; Post is the zero default.
 */
namespace TalteVik.Domain.ValueObjects;

public enum ObservePosition
{
    Post = 0,
    Center,
    Pre,
}
