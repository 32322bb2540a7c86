/*
 * Presents a servo driver's control panel state to a Windows Forms view and turns button presses
 * into driver commands, each returning null on success or a readable error string. Connection,
 * servo, alarm and in-position state live in volatile fields that RefreshFromSources and snapshot
 * updates rewrite, and every change is announced through UiStateChanged. Commands first validate
 * text inputs and cached parameters, then check connection, servo state and operation mode, and
 * finally run inside SendAtomicAsync, which holds the session's I/O gate while the driver port is
 * used. Busy is raised around each gated call and cleared afterwards, so CanOperate disables
 * further commands meanwhile. DisposeAsync detaches the event subscriptions made in the
 * constructor.
 */
using TalteVik.Domain.Language;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using TalteVik.Domain.Logics;
using TalteVik.Domain.Repositories.Drivers;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.WinUI.ViewModels
{
    // Basic Control 패널의 View-holder.
    public sealed class ControlViewModel : IAsyncDisposable
    {
        private readonly IConnectionInfoSource _info;            // connection/driver identity + routing state
        private readonly IConnectionCommandService _commands;    // session.RequestStop + EnterIoAndSuppressStreamingAsync
        private readonly IConnectionEventSource _events;         // session.Connected/Disconnected/ParameterListUpdated
        private readonly IDriverSnapshotFeed _snapshots;         // snapshot-derived alarm/servo/inpos state

        // ── UI state model fields (user-editable inputs retained at model state) ──
        private string _position = "0";
        /// <summary>
        /// These defaults match the values the setters substitute for null, so the inputs start as
        /// position 0 and speed 1 %, which is the lowest accepted speed.
        /// </summary>
        private string _speedPercent = "1";

        // ── Servo/connection state continuity ──
        private volatile bool _connected;        // transport/port alive for issuing commands
        /// <summary>
        /// Set and cleared only through SetBusy, around ToggleServoAsync and around each
        /// SendAtomicAsync call.
        /// </summary>
        private volatile bool _busy;             // a user-triggered command is currently in-flight
        private volatile bool _servoOn;          // last known servo state (driver-reported)
        private volatile bool _alarmActive;      // last known hard alarm state
        private volatile bool _inPosition;       // last known in-position state
        /// <summary>
        /// While false, TryGetServoOn falls back to the last snapshot's ServoOn, and motion
        /// commands are refused with the status-unknown message until some source confirms the
        /// state.
        /// </summary>
        private volatile bool _servoKnown;       // whether _servoOn/_alarmActive/_inPosition reflect driver truth yet

        // Speed input constraints
        private const int SpeedPercentMin = 1;
        private const int SpeedPercentMax = 100;

        // Raised when any UI-relevant state changes.
        public event EventHandler UiStateChanged;

        // Whether HighSpeed streaming is currently leased.
        public bool HighSpeedActive => _info.IsHighSpeedStreamingLeased;

        // Whether the HighSpeed driver-reported "In Position" bit is currently live.
        private bool HighSpeedInPositionActive => _snapshots.IsHighSpeedInPositionActive;

        // The status indicator group is enabled whenever HighSpeed streaming is not leased.
        public bool StatusIndicatorsEnabled => !HighSpeedActive;

        // The hard-alarm indicator follows the regular status indicator group, and stays
        // enabled during a HighSpeed session on Pulse firmware.
        public bool AlarmIndicatorEnabled => StatusIndicatorsEnabled
            || _info.RoutingFirmwareBranch == FirmwareVersion.DriverFirmwareBranch.Pulse;

        // The In Position indicator follows the regular status indicator group. During a
        // HighSpeed session it stays enabled while the driver-reported "In Position" bit is live.
        public bool InPosIndicatorEnabled => StatusIndicatorsEnabled || HighSpeedInPositionActive;

        // PROGRAM RUNNING
        public bool ProgramRunning => _info.IsProgramRunningLeased;

        // ----- UI state properties (user-editable inputs retained at model state) -----

        public string Position
        {
            get => _position;
            set
            {
                // Null becomes "0" so parsing and the change test never see null; assigning the
                // same text again is ignored and raises no UiStateChanged.
                value ??= "0";
                if (_position == value)
                    return;

                _position = value;
                RaiseUi();
            }
        }

        public string SpeedPercent
        {
            get => _speedPercent;
            set
            {
                // Follows the same pattern as Position, with "1" as the null replacement. Any text
                // is stored here; range checking happens only when a command parses it.
                value ??= "1";
                if (_speedPercent == value)
                    return;

                _speedPercent = value;
                RaiseUi();
            }
        }

        // ----- Read-only connection/servo state -----

        public bool Connected => _connected;
        public bool IsBusy => _busy;

        // Usable for discrete servo/motion commands only (busy reflects an active gated command).
        public bool CanOperate => _connected && !_busy;
        /// <summary>
        /// Reads false both when the servo is off and when its state is unknown; TryGetServoOn
        /// tells the two apart.
        /// </summary>
        public bool ServoOn => _servoOn;
        public bool AlarmActive => _alarmActive;
        public bool InPosition => _inPosition;

        public ControlViewModel(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            IConnectionEventSource events,
            IDriverSnapshotFeed snapshots)
        {
            // Every dependency is null-checked before any subscription is made, so a failed
            // construction leaves no handlers attached.
            _info = info ?? throw new ArgumentNullException(nameof(info));
            _commands = commands ?? throw new ArgumentNullException(nameof(commands));
            _events = events ?? throw new ArgumentNullException(nameof(events));
            _snapshots = snapshots ?? throw new ArgumentNullException(nameof(snapshots));

            // Subscribe to system events for connection state change.
            _events.Connected += Session_OnState_Event;
            _events.Disconnected += Session_OnState_Event;
            _events.ParameterListUpdated += Session_OnState_Event;
            _events.StatusChanged += Session_OnState_Status;

            // Subscribe to HighSpeed lease changes and snapshot updates so the Alarm / Servo /
            // In Position indicator lamps reflect the driver's state.
            _events.HighSpeedStreamingLeaseChanged += Session_HighSpeedStreamingLeaseChanged;
            // Subscriptions are made before the initial sync, so a change that arrives during
            // construction leads to another refresh instead of being lost.
            _snapshots.SnapshotUpdated += Snapshots_SnapshotUpdated;

            // Initial sync.
            RefreshFromSources();
        }

        // ----- UI commands -----

        // Servo on/off toggle.
        public async Task<string> ToggleServoAsync(CancellationToken ct = default)
        {
            // The new state is the inverse of the last known one; while the servo state is still
            // unknown _servoOn is false, so the toggle requests Servo ON.
            bool turningOn = !_servoOn;
            // This command calls SetServoStateAsync directly rather than through SendAtomicAsync,
            // so it manages busy itself and does not enter the I/O gate.
            SetBusy(true);
            try
            {
                // A null result means success, and the string is returned unchanged. Exceptions
                // from this call are not caught here; they propagate after the finally block
                // clears busy.
                string err = await _commands.SetServoStateAsync(turningOn, ct).ConfigureAwait(false);

                // During a HighSpeed session, optimistically reflect the requested servo state
                // when the command succeeded.
                if (err == null && HighSpeedActive)
                {
                    // Stored before RefreshFromSources so the following snapshot evaluation starts
                    // from the requested state.
                    _servoOn = turningOn;
                    _servoKnown = true;
                }

                RefreshFromSources();
                return err;
            }
            finally
            {
                SetBusy(false);
            }
        }

        // Alarm reset.
        public async Task<string> AlarmResetAsync(CancellationToken ct = default)
        {
            // Any non-null error from SendAtomicAsync, including not-connected and canceled, is
            // replaced by the single short alarm-reset message; null stays null. No servo or
            // operation-mode check is made first.
            return await SendAtomicAsync(
                op: (dp, ct) => dp.AlarmResetAsync(ct),
                ct: ct).ConfigureAwait(false) is string err
                ? AppText.Err_Control_AlarmResetFailed  // keep message short in main status bar
                : null;
        }

        // Combined alarm reset + ServoOff: sends the alarm reset and, if the servo is
        // currently on, also ServoOff, both inside one SendAtomicAsync block.
        // Does nothing while no alarm is active.
        public async Task<string> AlarmResetThenServoOffIfActiveAsync(CancellationToken ct = default)
        {
            // Relies on the cached alarm flag, so when no alarm is known this returns null without
            // contacting the driver.
            if (!_alarmActive)
                return null;

            // Snapshot the servo state before the atomic block.
            bool sendServoOff = _servoOn;

            // Reset and ServoOff share one gate entry; if AlarmResetAsync throws, ServoOff is not
            // sent and the short alarm-reset message is returned.
            return await SendAtomicAsync(
                op: async (dp, ct2) =>
                {
                    await dp.AlarmResetAsync(ct2).ConfigureAwait(false);
                    if (sendServoOff)
                        await dp.ServoOffAsync(ct2).ConfigureAwait(false);
                },
                ct: ct).ConfigureAwait(false) is string err
                ? AppText.Err_Control_AlarmResetFailed
                : null;
        }

        // While servo is ON, the counter clear is wrapped as Servo OFF → Counter Clear → Servo ON.
        public Task<string> CounterClearAsync(CancellationToken ct = default)
        {
            // On normal firmware (< 3.00), if developer mode is off and the cached
            // operation mode reports Absolute, refuse with the Absolute-mode message.
            var fw = _info.RoutingFirmwareVersion;
            // The check applies only when Main is 1 through 299 and developer mode is off.
            // TryGetAbsoluteModeFromCache returning false, because the parameter is missing or not
            // an integer, also lets the clear proceed.
            bool normalFwAndDevOff = fw.Main > 0 && fw.Main < 300 && !_info.IsDeveloperModeEnabled;
            if (normalFwAndDevOff && TryGetAbsoluteModeFromCache(out bool abs) && abs)
                return Task.FromResult<string>(AppText.Err_Control_CounterClearNotAllowedAbs);

            // When the servo state is unknown this falls through to the plain clear. In the
            // wrapped sequence each step awaits the previous one, so an exception in ServoOff or
            // CounterClear skips the remaining steps, including Servo ON, and the error text is
            // returned.
            if (TryGetServoOn(out bool isOn) && isOn)
            {
                return SendAtomicAsync(
                    op: async (dp, ct2) =>
                    {
                        await dp.ServoOffAsync(ct2).ConfigureAwait(false);
                        await dp.CounterClearAsync(ct2).ConfigureAwait(false);
                        await dp.ServoOnAsync(ct2).ConfigureAwait(false);
                    },
                    ct: ct);
            }

            // No connection or operation-mode check happens before this call; SendAtomicAsync
            // reports a lost connection after entering the gate.
            return SendAtomicAsync(
                op: (dp, ct2) => dp.CounterClearAsync(ct2),
                ct: ct);
        }

        public Task<string> JogStartCwAsync(CancellationToken ct = default)
        {
            // Speed is validated before any connection or servo check, so a bad speed field is
            // reported even while disconnected.
            if (!TryParseSpeedPercentText(SpeedPercent, out int sp, out string err))
                return Task.FromResult<string>(err);

            var fw = _info.RoutingFirmwareVersion;
            // Parameter 155 is read from the cache only when Main is 211 through 299; for other
            // firmware, and when the cached entry is missing or not an integer, 0 is passed.
            int p155 = fw.Main is >= 211 and < 300 ? ReadIntParamFromCache(155, 0) : 0;
            return SendMotionIfServoOnAsync((dp, ct2) => dp.JogStartAsync(fw, cw: true, speedPercent: sp, commandParamLoad155: p155, ct: ct2), ct);
        }

        public Task<string> JogStartCcwAsync(CancellationToken ct = default)
        {
            if (!TryParseSpeedPercentText(SpeedPercent, out int sp, out string err))
                return Task.FromResult<string>(err);

            var fw = _info.RoutingFirmwareVersion;
            int p155 = fw.Main is >= 211 and < 300 ? ReadIntParamFromCache(155, 0) : 0;
            // Identical to the CW path except for the direction flag.
            return SendMotionIfServoOnAsync((dp, ct2) => dp.JogStartAsync(fw, cw: false, speedPercent: sp, commandParamLoad155: p155, ct: ct2), ct);
        }

        public Task<string> JogStopAsync(CancellationToken ct = default)
        {
            // Stopping skips the speed parse, so a jog stop is still sent when the speed field
            // holds invalid text.
            return SendJogStopBestEffortAsync(ct);
        }

        // Stops the driver. While a program is running, the stop is requested through the session.
        public Task<string> StopAsync(CancellationToken ct = default)
        {
            return SendStopBestEffortAsync(ct);
        }

        /// <summary>
        /// Both directions share StepAsync, which negates the entered position for CCW.
        /// </summary>
        public Task<string> StepCwAsync(CancellationToken ct = default)  => StepAsync(cw: true,  ct);
        public Task<string> StepCcwAsync(CancellationToken ct = default) => StepAsync(cw: false, ct);

        public Task<string> PositionMoveAsync(CancellationToken ct = default)
        {
            // Position is parsed before speed, so when both are invalid only the position message
            // is returned.
            if (!TryGetMotionArgs(out int pos, out int sp, out string err))
                return Task.FromResult<string>(err);

            return SendMotionIfServoOnAsync((dp, ct2) => dp.PositionMoveAsync(pos, sp, ct2), ct);
        }

        public Task<string> HomeAsync(CancellationToken ct = default)
        {
            // Cannot Home while cached mode is Absolute (normal < 3.00).
            var fw = _info.RoutingFirmwareVersion;
            // Unlike CounterClearAsync, developer mode does not lift this restriction.
            if (fw.Main is > 0 and < 300 && TryGetAbsoluteModeFromCache(out bool abs) && abs)
                return Task.FromResult<string>(AppText.Err_Control_HomeNotAllowedAbs);

            return SendMotionIfServoOnAsync((dp, ct2) => dp.HomeAsync(ct2), ct);
        }

        // Whether jog/step commands are allowed in the current operation mode.
        public bool CanUseJogStep(out string message)
        {
            // Exposes the same operation-mode check the motion and stop paths apply, so the view
            // can show the reason before a command is tried.
            return OperationModePolicy.TryEnsureInternalCommandAllowed(_info, out message);
        }

        // ----- Internal helpers -----

        private bool TryGetMotionArgs(out int pos, out int speedPercent, out string errorMsg)
        {
            // Assigned up front because an early return after a failed position parse must still
            // set every out parameter.
            speedPercent = 0;

            if (!TryParsePositionText(Position, out pos, out errorMsg))
                return false;

            if (!TryParseSpeedPercentText(SpeedPercent, out speedPercent, out errorMsg))
                return false;

            // The parsers leave an empty string on success; null here matches the
            // null-means-success convention of the command methods.
            errorMsg = null;
            return true;
        }

        // ----- Motion commands path -----

        private Task<string> StepAsync(bool cw, CancellationToken ct)
        {
            if (!TryGetMotionArgs(out int pos, out int sp, out string err))
                return Task.FromResult<string>(err);

            // Apply cw/ccw sign before position range validation.
            long signedPos = cw ? pos : -(long)pos;
            // Widening to long before negation keeps int.MinValue from overflowing: a CCW step of
            // -2147483648 becomes +2147483648, exceeds int.MaxValue and is rejected, while any
            // other int negates into range.
            if (signedPos < int.MinValue || signedPos > int.MaxValue)
                return Task.FromResult<string>(AppText.Err_Control_PositionOutOf32bitRange);

            return SendMotionIfServoOnAsync((dp, ct2) => dp.StepMoveAsync(signedPos, sp, ct2), ct);
        }

        private Task<string> SendStopBestEffortAsync(CancellationToken ct)
        {
            // While a program is running, request the stop through the session.
            if (_info.IsProgramRunningLeased)
            {
                // The session handles the stop, so null is returned at once; an exception from
                // RequestStop is discarded and still reported as success. No connection or mode
                // check applies in this branch.
                try { _commands.RequestStop(); } catch { }
                return Task.FromResult<string>(null);
            }

            // Collect common preconditions.
            if (!_connected)
                return Task.FromResult<string>(AppText.Dialog_Msg_DriverNotConnected);

            // Unlike motion commands, Stop does not look at the servo state, so it is sent whether
            // the servo is on, off or unknown.
            if (!OperationModePolicy.TryEnsureInternalCommandAllowed(_info, out string leaseErr))
                return Task.FromResult<string>(leaseErr);

            return SendAtomicAsync(
                op: (dp, ct2) => dp.StopAsync(ct2),
                ct: ct);
        }

        private Task<string> SendJogStopBestEffortAsync(CancellationToken ct)
        {
            // Nothing to send while a program is running.
            if (_info.IsProgramRunningLeased)
                return Task.FromResult<string>(null);

            if (!_connected)
                return Task.FromResult<string>(AppText.Dialog_Msg_DriverNotConnected);

            // Only a confirmed servo-off state short-circuits to success; when the state is
            // unknown the stop is still sent.
            if (TryGetServoOn(out bool isOn) && !isOn)
                return Task.FromResult<string>(null);  // a driver with servo off can't be jogging anyway

            string modeErr;
            if (!OperationModePolicy.TryEnsureInternalCommandAllowed(_info, out modeErr))
                return Task.FromResult<string>(modeErr);

            // The firmware version is captured before entering the gate and handed to
            // JogStopAsync, as JogStartAsync receives it.
            var fw = _info.RoutingFirmwareVersion;
            return SendAtomicAsync(
                op: (dp, ct2) => dp.JogStopAsync(fw, ct2),
                ct: ct);
        }

        // sends only when _servoOn is confirmed true.
        // If servo state is unknown we return "status unknown" without sending —
        // better behavior than blind-sending a rejected command.
        private async Task<string> SendMotionIfServoOnAsync(
            Func<IDriverPort, CancellationToken, Task> op,
            CancellationToken ct)
        {
            // Checks run in a fixed order (connection, known servo state, servo on, operation
            // mode), and the first failure's message is returned without entering the gate.
            if (!_connected)
                return AppText.Dialog_Msg_DriverNotConnected;

            if (!TryGetServoOn(out bool isOn))
                return AppText.Err_Control_ServoStatusUnknown;

            if (!isOn)
                return AppText.Err_Control_ServoOff;

            // OpMode gating.
            if (!OperationModePolicy.TryEnsureInternalCommandAllowed(_info, out string motionModeErr))
                return motionModeErr;

            return await SendAtomicAsync(op, ct).ConfigureAwait(false);
        }

        // ----- Normal density: atomic Driver I/O gate via session -----

        // withinGateAlways runs before the gate is exited, afterAlways after it; both always
        // run and never throw.
        private async Task<string> SendAtomicAsync(
            Func<IDriverPort, CancellationToken, Task> op,
            CancellationToken ct,
            Func<IDriverPort, CancellationToken, Task> postOnSuccess = null,
            Func<CancellationToken, Task> withinGateAlways = null,
            Func<CancellationToken, Task> afterAlways = null)
        {
            // Busy is on for the entire envelope.
            SetBusy(true);

            // Stays null if entering the gate throws or is canceled; the finally block then skips
            // withinGateAlways and disposal, while afterAlways still runs.
            IAsyncDisposable gate = null;

            try
            {
                gate = await _commands.EnterIoAndSuppressStreamingAsync(ct).ConfigureAwait(false);

                // Recomputed once the gate is held, since the connection can change while waiting;
                // on loss the UI is notified at once and op is never called.
                _connected = ComputeConnected();
                if (!_connected)
                {
                    RaiseUi();
                    return AppText.Dialog_Msg_DriverNotConnected;
                }

                var dp = _info.CurrentDriverPort;
                // postOnSuccess runs only when op completed without throwing, still under the gate
                // and with the same port.
                await op(dp, ct).ConfigureAwait(false);

                if (postOnSuccess is not null)
                    await postOnSuccess(dp, ct).ConfigureAwait(false);

                return null;
            }
            catch (OperationCanceledException)
            {
                // Cancellation from entering the gate, op or postOnSuccess yields the canceled
                // message; any other exception's Message becomes the returned error, so operation
                // failures reach callers as text rather than as exceptions.
                return AppText.Msg_Canceled;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                if (gate is not null && withinGateAlways is not null)
                {
                    try
                    {
                        await withinGateAlways(ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        /* never-throw: caller hook */
                    }
                }

                if (gate is not null)
                {
                    try { await gate.DisposeAsync().ConfigureAwait(false); } catch { /* never-throw: session gate */ }
                }

                if (afterAlways is not null)
                {
                    try
                    {
                        await afterAlways(ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        /* never-throw: caller hook */
                    }
                }

                // Refresh runs before busy is cleared, so the notification carrying new driver
                // state is raised while IsBusy is still true, followed by a second one when busy
                // drops.
                RefreshFromSources();
                SetBusy(false);
            }
        }

        // ----- Connection state management -----

        // Connection flag: the command transport is assigned, the port is live, and the driver
        // connect result is available.
        private bool ComputeConnected()
        {
            // All three must be non-null; a live port without a connect result still counts as
            // disconnected.
            return _info.CommandTransport is not null
                && _info.CurrentDriverPort is not null
                && _info.CurrentConnectResult is not null;
        }

        private bool ApplySnapshotToState(DriverSnapshot snap, bool highSpeed)
        {
            // The four current fields are bundled so DriverActivityPolicy.Compute can derive the
            // next state from both the old state and the snapshot.
            var before = new DriverActivity(_servoKnown, _servoOn, _alarmActive, _inPosition);
            DriverActivity after = DriverActivityPolicy.Compute(
                before, snap, highSpeed, HighSpeedInPositionActive, _info.RoutingFirmwareBranch);

            // When the policy returns a value equal to the old one the fields are left untouched
            // and false tells the caller not to raise UiStateChanged.
            if (after == before)
                return false;

            _servoKnown = after.ServoKnown;
            _servoOn = after.ServoOn;
            _alarmActive = after.AlarmActive;
            _inPosition = after.InPosition;
            return true;
        }

        private void Snapshots_SnapshotUpdated(DriverSnapshot snap)
        {
            // Null snapshots are ignored, and only an actual change raises UiStateChanged, unlike
            // RefreshFromSources, which always raises.
            if (snap is null)
                return;

            if (ApplySnapshotToState(snap, HighSpeedActive))
                RaiseUi();
        }
        private void RefreshFromSources()
        {
            _connected = ComputeConnected();

            // With a snapshot available, all four state fields come from ApplySnapshotToState, and
            // UiStateChanged is raised even if nothing changed.
            DriverSnapshot snap = _snapshots.LastSnapshot;
            if (snap is not null)
            {
                ApplySnapshotToState(snap, HighSpeedActive);
                RaiseUi();
                return;
            }

            // Without any snapshot only the alarm flag is refreshed, from the cached source or
            // forced to false; the servo and in-position flags keep their previous values.
            if (HighSpeedAlarmPolicy.TryGetAlarmActiveFromCache(_info, out bool alarmActive))
                _alarmActive = alarmActive;
            else
                _alarmActive = false;

            RaiseUi();
        }

        private bool TryGetServoOn(out bool on)
        {
            // A false return means unknown, in which case on is also false; callers must check the
            // return before trusting on.
            on = false;

            // Use confirmed driver state first; if unknown, surface as unknown.
            if (_servoKnown)
            {
                on = _servoOn;
                return true;
            }

            // Opportunistic derivation if the snapshot reports the servo state — otherwise unknown.
            DriverSnapshot snap = _snapshots.LastSnapshot;
            // A snapshot whose ServoOn is null leaves the state unknown. A concrete value is
            // written into the fields, so later calls return it directly until
            // ApplySnapshotToState or ToggleServoAsync rewrites them.
            if (snap?.ServoOn is bool serv)
            {
                on = serv;
                _servoOn = on;
                _servoKnown = true;
                return true;
            }

            return false;
        }

        // ----- Event handler -----

        // Connected/Disconnected/ParameterListUpdated/StatusChanged all warrant a full re-read
        // so that driver connectivity state changes don't leave the UI in a stale snapshot.
        private void Session_OnState_Event(object sender, EventArgs e) => RefreshFromSources();
        /// <summary>
        /// The status value and the lease flag are not used; every notification leads to the same
        /// full re-read.
        /// </summary>
        private void Session_OnState_Status(object sender, ConnectionSessionStatus e) => RefreshFromSources();
        private void Session_HighSpeedStreamingLeaseChanged(object sender, bool leased) => RefreshFromSources();

        private void SetBusy(bool busy)
        {
            // Raises only on a real transition, so repeated SetBusy(true) calls produce a single
            // notification.
            if (_busy == busy)
                return;

            _busy = busy;
            RaiseUi();
        }

        // ----- Parsing utilities -----

        private static bool TryParsePositionText(string s, out int value, out string message)
        {
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -250 "
            // parses to -250, while empty text or text beyond the int range, such as "2147483648",
            // fails.
            if (int.TryParse((s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                message = "";
                return true;
            }

            value = 0;
            // Every parse failure, non-numeric text included, returns this same message.
            message = AppText.Err_Control_PositionOutOf32bitRange;
            return false;
        }

        private static bool TryParseSpeedPercentText(string s, out int value, out string message)
        {
            // Accepts an integer percentage in the range 1–100.
            value = 0;
            message = "";

            // Trimming first means whitespace-only input is reported as missing rather than as
            // non-numeric.
            var t = (s ?? "").Trim();
            if (t.Length == 0)
            {
                message = string.Format(CultureInfo.InvariantCulture, AppText.Err_Control_SpeedPercentRequired_Format, SpeedPercentMin, SpeedPercentMax);
                return false;
            }

            // Integer-only input. Decimals, scientific notation, unit suffixes, and hex are not accepted.
            if (!int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                // Text such as "1.5", "5%" or "0x10" fails here, while "+50" and "050" both pass
                // as 50.
                message = string.Format(CultureInfo.InvariantCulture, AppText.Err_Control_SpeedPercentNumeric_Format, SpeedPercentMin, SpeedPercentMax);
                return false;
            }

            // >= 1 % input, with an upper cap at 100 %.
            if (i < SpeedPercentMin || i > SpeedPercentMax)
            {
                // Values such as 0 or 101 fail here; every message is formatted with the bounds 1
                // and 100.
                message = string.Format(CultureInfo.InvariantCulture, AppText.Err_Control_SpeedPercentOutOfRange_Format, SpeedPercentMin, SpeedPercentMax);
                return false;
            }

            // value stays 0 on every failure path.
            value = i;
            return true;
        }

        // Reads parameter N from the cache; when the cache is empty, the index unknown or the
        // value not an integer, returns the fallback.
        private int ReadIntParamFromCache(int canonicalNo, int fallback = 0)
        {
            // The cached list is indexed directly by parameter number, so entry N holds parameter
            // N.
            var cache = _info.CurrentParameterList;
            if (cache is null || cache.Count == 0)
                return fallback;

            // The unsigned cast rejects negative numbers and numbers at or past Count in one
            // comparison; -1 becomes 4294967295 and returns the fallback.
            if ((uint)canonicalNo >= (uint)cache.Count)
                return fallback;

            // A null entry becomes empty text and yields the fallback, as does any non-integer
            // string.
            if (!int.TryParse((cache[canonicalNo] ?? "").Trim(),
                              NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
            {
                return fallback;
            }

            return v;
        }

        private bool TryGetAbsoluteModeFromCache(out bool absolute)
        {
            absolute = false;
            var fw = _info.RoutingFirmwareVersion;
            // Firmware with Main from 1 to 299 reads parameter 38; any other version reads index
            // 0.
            int paramNo = fw.Main is > 0 and < 300
                ? 38 /* normal firmware operation mode parameter */
                : 0;

            // int.MinValue is the fallback and serves as the missing-value marker, so a failed
            // read returns false and leaves absolute false.
            int opMode = ReadIntParamFromCache(paramNo, int.MinValue);
            if (opMode == int.MinValue)
                return false;

            // Only the two low bits decide: 2 (binary 10) and 6 (binary 110) read as Absolute,
            // while 1 or 3 do not.
            absolute = (opMode & 0b11) == 2;
            return true;
        }

        // ----- UI event raises -----

        private void RaiseUi()
        {
            // A throwing handler is swallowed so callers such as SetBusy and SendAtomicAsync
            // finish their cleanup; with several subscribers, a throw ends delivery to the
            // remaining handlers for that notification.
            try { UiStateChanged?.Invoke(this, EventArgs.Empty); }
            catch { /* observer exception isolation */ }
        }

        public ValueTask DisposeAsync()
        {
            // Each removal is guarded on its own so one failure does not leave the remaining
            // handlers attached. The injected services are not disposed here.
            try { _events.Connected            -= Session_OnState_Event; }        catch {}
            try { _events.Disconnected         -= Session_OnState_Event; }        catch {}
            try { _events.ParameterListUpdated -= Session_OnState_Event; }        catch {}
            try { _events.StatusChanged        -= Session_OnState_Status; }       catch {}
            try { _events.HighSpeedStreamingLeaseChanged -= Session_HighSpeedStreamingLeaseChanged; } catch {}
            try { _snapshots.SnapshotUpdated -= Snapshots_SnapshotUpdated; } catch {}

            // No asynchronous work is done; the completed ValueTask satisfies IAsyncDisposable.
            return ValueTask.CompletedTask;
        }
    }
}
