/*
 * Sends a text command, keeps the first non-blank reply line and raises it as a timestamped sample
 * event for polling drivers. Streaming here is only a flag: Ensure and Stop flip it, and derived
 * classes read it through On while each poll is driven from KickStreamingAsync. Transport failures
 * other than cancellation become null and subscriber exceptions are swallowed, so neither reaches
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Transports;
using TalteVik.Domain.StaticValues;
using static TalteVik.Domain.StaticValues.ParameterSkipCatalog;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Infrastructure.Drivers;

public abstract class AsciiPollingStreamingBase : IDriverStreamingPort, IAsyncDisposable
{
    protected readonly ICommandTransport _transport;
    protected readonly ScanContext _ctx;
    private bool _on;

    protected AsciiPollingStreamingBase(ICommandTransport transport, ScanContext ctx)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        _ctx = ctx;
    }

    public bool IsStreamingOn => _on;

    public event EventHandler<DriverSampleRaw>? SampleReceived;

    public Task EnsureStreamingAsync(CancellationToken ct = default)
    {
        // Only sets the flag and sends nothing, so polling happens only if the derived class
        // checks On.
        _on = true;
        return Task.CompletedTask;
    }

    public Task StopStreamingAsync(CancellationToken ct = default)
    {
        _on = false;
        return Task.CompletedTask;
    }

    public abstract Task KickStreamingAsync(CancellationToken ct = default);

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    protected bool On => _on;

    protected void Publish(string cmd, string text)
    {
        try
        {
            SampleReceived?.Invoke(this, new DriverSampleRaw(DateTime.UtcNow, cmd, text));
        }
        catch
        {
            /* ignore subscriber exceptions */
        }
    }

    protected async Task<string?> TrySendFirstLineAsync(string cmd, CancellationToken ct)
    {
        string raw;
        try
        {
            raw = await _transport.SendAsync(cmd, timeoutMs: 0, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch
        {
            return null;
        }

        // Returning on the first yield stops the iterator, so later lines are never split.
        foreach (string ln in EnumerateMeaningfulLines(raw))
            return ln;
        return null;
    }

    protected static string TrimLine(string s) =>
        (s ?? "").Trim(' ', '\t', '\r', '\n', '\0');

    protected string ResolveReadCmd(int canonical)
    {
        // An empty string marks a parameter with no read mapping; for example, if the catalog maps
        // it to physical 7, the command is "7".
        return ParameterSkipCatalog.TryToPhysicalParamNoForRead(canonical, in _ctx, out int physical)
            ? physical.ToString(CultureInfo.InvariantCulture)
            : "";
    }

    /// <summary>
    /// Uses the canonical number directly, with no catalog lookup.
    /// </summary>
    protected static string CanonicalToCmd(int canonical) =>
        canonical.ToString(CultureInfo.InvariantCulture);

    private static IEnumerable<string> EnumerateMeaningfulLines(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            yield break;

        int lineStart = 0;
        for (int i = 0; i < raw.Length; i++)
        {
            char c = raw[i];
            if (c == '\r' || c == '\n')
            {
                if (i > lineStart)
                {
                    // Spaces, tabs and NULs are stripped, so a line holding only "\0\0" is
                    // dropped.
                    string ln = raw.Substring(lineStart, i - lineStart).Trim(' ', '\t', '\0');
                    if (ln.Length > 0)
                        yield return ln;
                }

                // Collapses runs of CR/LF, so "A\r\n\r\nB" yields "A" then "B" with no empty
                // entries.
                while (i + 1 < raw.Length && (raw[i + 1] == '\r' || raw[i + 1] == '\n'))
                    i++;
                lineStart = i + 1;
            }
        }

        // Handles a last line with no trailing break, as in "OK\r\nVAL", whose tail is "VAL".
        if (lineStart < raw.Length)
        {
            string tail = raw.Substring(lineStart).Trim(' ', '\t', '\0');
            if (tail.Length > 0)
                yield return tail;
        }
    }
}
