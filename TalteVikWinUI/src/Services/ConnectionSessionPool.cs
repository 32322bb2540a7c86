/*
 * Keeps a thread-safe map from generated Guid ids to connection sessions, so each child window can
 * own one session and find it by id. AddDetached creates a session through the supplied factory
 * and registers it. TryGet returns a session together with its streaming worker. RemoveAsync
 * unregisters and disposes one session, and DisposeAsync does this for all of them. The query
 * methods scan every session that has a connect result to list the endpoints and port names in
 * use. They can leave out the caller's own session, so that session is not reported as a conflict
 * with itself.
 */
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Infrastructure.Sessions;

namespace TalteVik.WinUI.Services;

/// <summary>
/// Pool of <see cref="ConnectionSession"/>. Each session is identified by a SessionId.
/// </summary>
public sealed class ConnectionSessionPool : IAsyncDisposable
{
    private readonly Func<ConnectionSession> _createSession;
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, Node> _nodes = new();

    public ConnectionSessionPool(Func<ConnectionSession> createSession)
    {
        _createSession = createSession ?? throw new ArgumentNullException(nameof(createSession));
    }

    /// <summary>
    /// Returns a copy of the ids taken at the moment of the call, so callers can iterate over it
    /// while sessions are added or removed.
    /// </summary>
    public IReadOnlyList<Guid> SessionIds => _nodes.Keys.ToArray();

    /// <summary>Create a new session in Detached state and issue a new SessionId.</summary>
    public Guid AddDetached()
    {
        Guid sessionId = Guid.NewGuid();
        ConnectionSession session = _createSession();
        Node node = new(session);
        // If registration fails, the new session is disposed without waiting and the call throws.
        // A caller therefore never receives an id that is not in the map.
        if (!_nodes.TryAdd(sessionId, node))
        {
            try
            {
                _ = session.DisposeAsync();
            }
            catch
            {
            }

            throw new InvalidOperationException("Failed to register session.");
        }

        return sessionId;
    }

    public bool TryGet(
        Guid id,
        out ConnectionSession? session,
        out IConnectionStreamingWorker? worker)
    {
        if (!_nodes.TryGetValue(id, out Node? node))
        {
            session = null;
            worker = null;
            return false;
        }

        // The worker is read from the session at this moment; the pool itself never stores it.
        session = node.Lifetime;
        worker = node.Worker;
        return true;
    }

    public async Task RemoveAsync(Guid id)
    {
        // The entry is removed before the session is disposed, so when calls for one id race, only
        // one of them gets the node and disposes the session. An unknown id simply returns.
        if (!_nodes.TryRemove(id, out Node? node)) return;
        try
        {
            await node.Lifetime.DisposeAsync().ConfigureAwait(false);
        }
        catch
        {
            /* Ignore stop errors from children while the parent app is running. */
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Works on a snapshot of the ids. Disposal errors are already swallowed inside
        // RemoveAsync.
        Guid[] ids = _nodes.Keys.ToArray();
        foreach (Guid id in ids)
        {
            try
            {
                await RemoveAsync(id).ConfigureAwait(false);
            }
            catch
            {
                /* Ignore errors while shutting down all sessions. */
            }
        }
    }

    /// <summary>Current device endpoints, excluding the optional current session.</summary>
    public IReadOnlyCollection<string> GetConnectedEndpointTexts(Guid? excludeSessionId = null)
    {
        // The OrdinalIgnoreCase set merges texts that differ only by case, so "COM7" and "com7"
        // give one entry.
        HashSet<string> result = new(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<Guid, Node> nodeEntry in _nodes)
        {
            if (excludeSessionId.HasValue && nodeEntry.Key == excludeSessionId.Value) continue;

            ConnectionSession session = nodeEntry.Value.Lifetime;
            // A session counts as connected only while CurrentConnectResult is non-null.
            if (session.CurrentConnectResult == null) continue;

            string endpoint = (session.LastEndpoint?.DisplayText ?? "").Trim();
            // Blank display text or a lone "-" is treated as having no endpoint.
            if (endpoint.Length == 0 || endpoint == "-") continue;
            result.Add(endpoint);
        }

        return result.ToArray();
    }

    /// <summary>Currently connected port name candidates such as COM7.</summary>
    public IReadOnlyCollection<string> GetConnectedPortNames(Guid? excludeSessionId = null)
    {
        HashSet<string> result = new(StringComparer.OrdinalIgnoreCase);
        foreach (string endpointText in GetConnectedEndpointTexts(excludeSessionId))
        {
            string port = ExtractPortToken(endpointText);
            if (port.Length > 0) result.Add(port);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Examples: "COM7 115200" gives "COM7", the first token. "Link dev:5" gives "dev:5", the last
    /// token that contains a colon. "USB Link" has neither and is returned whole.
    /// </summary>
    private static string ExtractPortToken(string endpoint)
    {
        endpoint = (endpoint ?? "").Trim();
        if (endpoint.Length == 0) return "";

        if (endpoint.StartsWith("COM", StringComparison.OrdinalIgnoreCase))
            return (endpoint.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault() ?? "").Trim();

        string[] parts = endpoint.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        for (int index = parts.Length - 1; index >= 0; index--)
        {
            string part = (parts[index] ?? "").Trim();
            if (part.Length > 0 && part.Contains(":"))
                return part;
        }

        return endpoint;
    }

    private sealed class Node
    {
        public ConnectionSession Lifetime { get; }

        public IConnectionStreamingWorker Worker => Lifetime.StreamingWorker;

        public Node(ConnectionSession lifetime)
        {
            Lifetime = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
        }
    }
}
