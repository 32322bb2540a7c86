/*
 * Carries one raw driver sample as event data: a UTC time, a trimmed source label, text and a byte
 * payload, with nulls replaced by empty values.
 */
namespace TalteVik.Domain.ValueObjects.Drivers;

/// <summary>采样到的单条原始数据（Domain 层值对象）。</summary>
public sealed class DriverSampleRaw : EventArgs
{
    public DateTime UtcTime { get; }
    public string Source { get; }
    public string Text { get; }
    public byte[] Payload { get; }

    public DriverSampleRaw(DateTime utcTime, string source, string text)
        : this(utcTime, source, text, null)
    {
    }

    public DriverSampleRaw(DateTime utcTime, string source, string text, byte[]? payload)
    {
        // Times not marked as UTC go through ToUniversalTime, which treats Unspecified as local
        // time.
        UtcTime = utcTime.Kind == DateTimeKind.Utc ? utcTime : utcTime.ToUniversalTime();
        Source = (source ?? "").Trim();
        Text = text ?? "";
        Payload = payload ?? [];
    }
}
