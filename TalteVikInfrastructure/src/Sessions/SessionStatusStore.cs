/*
 * Holds the connection's footer status and raises the change callback only when one of its four
 * fields really changes. Ordinary SetStatus calls pass three filters. They are dropped while a
 * power-reset status is managed, dropped when they would clear a full-read lock without being
 * busy, and dropped while a status scope is open unless their text matches the scope's text.
 * Scopes nest by a depth counter: the outermost scope saves the prior status, and the last guard
 * to be disposed restores it. Passing force, or calling SetStatusCore paths directly, skips all
 * filters.
 */
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.Language;

namespace TalteVik.Infrastructure.Sessions;

internal sealed class SessionStatusStore
{
    private readonly object _statusOverrideGate = new();
    private readonly Func<bool> _isDisposing;
    private readonly Action<ConnectionSessionStatus> _raiseStatusChanged;
    /// <summary>
    /// Status to restore when the outermost scope ends; written only when the depth goes from 0 to
    /// 1.
    /// </summary>
    private ConnectionSessionStatus _statusBeforeOverride = FooterDisconnectedStatus();
    /// <summary>
    /// Empty placeholder whenever no scope is open.
    /// </summary>
    private ConnectionSessionStatus _statusOverride = new(string.Empty, false, 0, false);
    /// <summary>
    /// Written under the gate, but SetStatus reads it without the lock via Volatile.Read.
    /// </summary>
    private int _statusOverrideDepth;
    /// <summary>
    /// 0 or 1 flag; while it is 1, only forced calls and the power-reset methods change the status.
    /// </summary>
    private int _powerResetStatusActive;

    public ConnectionSessionStatus CurrentStatus { get; private set; } = FooterDisconnectedStatus();

    public SessionStatusStore(Func<bool> isDisposing, Action<ConnectionSessionStatus> raiseStatusChanged)
    {
        _isDisposing = isDisposing ?? throw new ArgumentNullException(nameof(isDisposing));
        _raiseStatusChanged = raiseStatusChanged ?? throw new ArgumentNullException(nameof(raiseStatusChanged));
    }

    public static ConnectionSessionStatus FooterConnectedStatus()
    {
        return new ConnectionSessionStatus(() => AppText.Footer_Connected, false, 0, false);
    }

    public static ConnectionSessionStatus FooterDisconnectedStatus()
    {
        return new ConnectionSessionStatus(() => AppText.Footer_Disconnected, false, 0, false);
    }

    public void SetFooterConnected(bool force = false)
    {
        SetStatus(FooterConnectedStatus(), force);
    }

    public void SetFooterDisconnected(bool force = false)
    {
        SetStatus(FooterDisconnectedStatus(), force);
    }

    public void ReportStatus(ConnectionSessionStatus status)
    {
        SetStatus(status);
    }

    public void ReportProgress(int progressPercent)
    {
        // Goes straight to SetStatusCore, so progress updates are not blocked by the power-reset,
        // lock or scope filters.
        SetStatusCore(CurrentStatus.WithProgress(progressPercent));
    }

    public ValueTask<IAsyncDisposable> EnterStatusScopeAsync(ConnectionSessionStatus status, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // During disposal, no scope is entered and the status stays as it is; the returned guard
        // does nothing.
        if (_isDisposing())
            return ValueTask.FromResult<IAsyncDisposable>(NoopAsyncDisposable.Instance);

        BeginStatusOverride(status);
        return ValueTask.FromResult<IAsyncDisposable>(new StatusOverrideGuard(this));
    }

    public void SetStatus(string text, bool busy, int progressPercent = 0, bool uiLockedByFullRead = false, bool force = false)
    {
        SetStatus(new ConnectionSessionStatus(text ?? string.Empty, busy, progressPercent, uiLockedByFullRead), force);
    }

    public void SetStatus(Func<string> textFactory, bool busy, int progressPercent = 0, bool uiLockedByFullRead = false, bool force = false)
    {
        SetStatus(new ConnectionSessionStatus(textFactory, busy, progressPercent, uiLockedByFullRead), force);
    }

    public void SetStatus(ConnectionSessionStatus next, bool force = false)
    {
        var current = CurrentStatus;
        if (!force && Volatile.Read(ref _powerResetStatusActive) != 0)
            return;
        // Example: the current status is locked by a full read and the next one is neither busy
        // nor locked, so it is dropped. A busy status still passes.
        if (!force && current.UiLockedByFullRead && !next.UiLockedByFullRead && !next.Busy)
            return;

        // While a scope is open, only a status with the scope's exact text gets through, such as a
        // progress update of the same operation.
        if (!force && Volatile.Read(ref _statusOverrideDepth) > 0)
        {
            ConnectionSessionStatus expectedOverride;
            lock (_statusOverrideGate)
            {
                expectedOverride = _statusOverride;
            }

            if (!string.Equals(next.Text, expectedOverride.Text, StringComparison.Ordinal))
                return;
        }

        SetStatusCore(next);
    }

    public void BeginPowerResetManagedStatus(ConnectionSessionStatus status)
    {
        // Set before the status is applied, so non-forced SetStatus calls are ignored from this
        // point on.
        Interlocked.Exchange(ref _powerResetStatusActive, 1);
        SetStatusCore(status);
    }

    public void UpdatePowerResetManagedStatus(ConnectionSessionStatus status)
    {
        if (Volatile.Read(ref _powerResetStatusActive) == 0)
            return;
        SetStatusCore(status);
    }

    public void EndPowerResetManagedStatus(bool connected)
    {
        Interlocked.Exchange(ref _powerResetStatusActive, 0);
        if (_isDisposing())
            return;
        SetStatusCore(connected ? FooterConnectedStatus() : FooterDisconnectedStatus());
    }

    public void RefreshLocalization()
    {
        if (_isDisposing())
            return;

        // Bypasses SetStatusCore's equality check, which would drop an unchanged status.
        _raiseStatusChanged(CurrentStatus);
    }

    private void SetStatusCore(ConnectionSessionStatus next)
    {
        var current = CurrentStatus;
        // Equal statuses return without raising the callback, so repeated identical reports cost
        // nothing.
        if (current.Text == next.Text && current.Busy == next.Busy &&
            current.ProgressPercent == next.ProgressPercent && current.UiLockedByFullRead == next.UiLockedByFullRead)
            return;

        CurrentStatus = next;
        _raiseStatusChanged(next);
    }

    private void BeginStatusOverride(ConnectionSessionStatus status)
    {
        lock (_statusOverrideGate)
        {
            // Nested scopes keep the first saved status, so ending every scope returns to the
            // state from before the outermost one.
            if (_statusOverrideDepth == 0)
                _statusBeforeOverride = CurrentStatus;

            _statusOverride = status;
            _statusOverrideDepth++;
        }

        // Forced so that the scope's status appears even during a power reset or a full-read lock.
        SetStatus(status, force: true);
    }

    private void EndStatusOverride()
    {
        ConnectionSessionStatus restored;
        var shouldRestore = false;

        lock (_statusOverrideGate)
        {
            // Extra End calls clamp the depth at 0 and change nothing.
            if (_statusOverrideDepth <= 0)
            {
                _statusOverrideDepth = 0;
                return;
            }

            _statusOverrideDepth--;
            if (_statusOverrideDepth == 0)
            {
                restored = _statusBeforeOverride;
                _statusOverride = new ConnectionSessionStatus(string.Empty, false, 0, false);
                shouldRestore = true;
            }
            else
            {
                return;
            }
        }

        if (shouldRestore)
            SetStatus(restored, force: true);
    }

    private sealed class StatusOverrideGuard : IAsyncDisposable
    {
        private SessionStatusStore? _owner;

        public StatusOverrideGuard(SessionStatusStore owner)
        {
            _owner = owner;
        }

        public ValueTask DisposeAsync()
        {
            // Exchange makes a second DisposeAsync a no-op, so each guard lowers the depth exactly
            // once.
            var owner = Interlocked.Exchange(ref _owner, null);
            owner?.EndStatusOverride();
            return ValueTask.CompletedTask;
        }
    }
}
