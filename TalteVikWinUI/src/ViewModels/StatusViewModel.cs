/*
 * View model of the status panel. It keeps the newest driver snapshot from the snapshot feed and
 * the session's connection and lease flags, and turns them into display strings: positions as
 * plain counts, speed with two decimals in rpm, currents with four decimals in Arms, the alarm now
 * occurring and the five history slots as catalog texts, the DIN1-4 inputs as buttons or state
 * lamps labelled with their configured function, and the two driver chips for the operation
 * mode. Every source event rebuilds that state under one lock and raises StateChanged, which may
 * arrive on any thread; the view marshals it. DIN toggles and the ABS-check commands go through
 * the session's command service.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.StaticValues;
using TalteVik.Domain.ValueObjects;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.WinUI.Language;
using AD = TalteVik.Domain.StaticValues.AlarmDefinitionCatalog;
using DriverFirmwareBranch = TalteVik.Domain.ValueObjects.Drivers.FirmwareVersion.DriverFirmwareBranch;

namespace TalteVik.WinUI.ViewModels
{
    public sealed class StatusViewModel : IDisposable
    {
        /// <summary>Canonical numbers of the DIN1-4 function parameters (Fw300 and later).</summary>
        private const int DinModeParamFirst = 304;

        /// <summary>
        /// DIN functions that stop or limit motion; an active input with one of these shows red.
        /// </summary>
        private static readonly int[] StopLikeDinModes = { 5, 6, 7, 8 };

        private readonly IConnectionInfoSource _info;
        private readonly IConnectionCommandService _commands;
        private readonly IConnectionEventSource _events;
        private readonly IConnectionStreamingWorker _worker;
        private readonly IDriverSnapshotFeed _feed;

        private readonly object _gate = new object();
        private DriverSnapshot? _snapshot;
        private bool _workerOnline;
        private bool _disposed;

        /// <summary>
        /// Input states set by a successful toggle; they stand until the next snapshot reports
        /// the DIN byte.
        /// </summary>
        private readonly bool?[] _dinOverride = new bool?[4];
        private int _dinBusy;

        public event EventHandler? StateChanged;

        // ----- connection / lamps -----
        public bool Online { get; private set; }
        public bool IsSessionConnected { get; private set; }
        public bool IsServoOn { get; private set; }
        public bool IsInpos { get; private set; }
        public bool GraphOn { get; private set; }
        public bool InternalCommandBusy { get; private set; }
        public bool IsSuppression { get; private set; }
        public bool IsAlarmOccurring { get; private set; }
        public bool IsWarningOccurring { get; private set; }
        /// <summary>
        /// True while status and alarm polling is suspended by a high-speed graph lease, so the
        /// alarm data on screen is not live.
        /// </summary>
        public bool StatusAlarmSuspended { get; private set; }
        public bool AlarmDisplaySuppressed { get; private set; }
        public bool IsAbsChkMode { get; private set; }

        public DriverFirmwareBranch Branch { get; private set; }
        public uint AlarmBits { get; private set; }
        public uint LimitBits { get; private set; }

        // ----- texts -----
        public string? HeaderLeft { get; private set; }
        public string? Driver4ChipText { get; private set; }
        public string? Driver5_6ChipText { get; private set; }
        public string? CommandPos { get; private set; }
        public string? CurrentPos { get; private set; }
        public string? PositionDelta { get; private set; }
        public string? CurrentSpeedRpm { get; private set; }
        public string? CommandCurrentArms { get; private set; }
        public string? CurrentCurrentArms { get; private set; }

        public string? AlarmOccurrenceNo { get; private set; }
        public string? AlarmOccurrenceText { get; private set; }
        public string? AlarmHist1Text { get; private set; }
        public string? AlarmHist2Text { get; private set; }
        public string? AlarmHist3Text { get; private set; }
        public string? AlarmHist4Text { get; private set; }
        public string? AlarmHist5Text { get; private set; }

        // ----- DIN -----
        public string? DinGroupTitleText { get; private set; }
        private readonly DinState[] _din = { new DinState(), new DinState(), new DinState(), new DinState() };

        public string? Din1Text => _din[0].Text;
        public string? Din2Text => _din[1].Text;
        public string? Din3Text => _din[2].Text;
        public string? Din4Text => _din[3].Text;
        public string? Din1StateText => _din[0].Text;
        public string? Din2StateText => _din[1].Text;
        public string? Din3StateText => _din[2].Text;
        public string? Din4StateText => _din[3].Text;
        public string? Din1DisplayLabel => _din[0].DisplayLabel;
        public string? Din2DisplayLabel => _din[1].DisplayLabel;
        public string? Din3DisplayLabel => _din[2].DisplayLabel;
        public string? Din4DisplayLabel => _din[3].DisplayLabel;
        public bool Din1ShowButton => _din[0].ShowButton;
        public bool Din2ShowButton => _din[1].ShowButton;
        public bool Din3ShowButton => _din[2].ShowButton;
        public bool Din4ShowButton => _din[3].ShowButton;
        public bool Din1ShowStateLabel => !_din[0].ShowButton;
        public bool Din2ShowStateLabel => !_din[1].ShowButton;
        public bool Din3ShowStateLabel => !_din[2].ShowButton;
        public bool Din4ShowStateLabel => !_din[3].ShowButton;
        public bool Din1ButtonEnabled => _din[0].ButtonEnabled;
        public bool Din2ButtonEnabled => _din[1].ButtonEnabled;
        public bool Din3ButtonEnabled => _din[2].ButtonEnabled;
        public bool Din4ButtonEnabled => _din[3].ButtonEnabled;
        public bool Din1On => _din[0].On;
        public bool Din2On => _din[1].On;
        public bool Din3On => _din[2].On;
        public bool Din4On => _din[3].On;
        /// <summary>0 off or unknown (grey), 1 on (green), 2 on with a stop/limit function (red).</summary>
        public int Din1IndicatorKind => _din[0].IndicatorKind;
        public int Din2IndicatorKind => _din[1].IndicatorKind;
        public int Din3IndicatorKind => _din[2].IndicatorKind;
        public int Din4IndicatorKind => _din[3].IndicatorKind;

        private sealed class DinState
        {
            public string? Text;
            public string? DisplayLabel;
            public bool ShowButton;
            public bool ButtonEnabled;
            public bool On;
            public int IndicatorKind;
        }

        public StatusViewModel(
            IConnectionInfoSource info,
            IConnectionCommandService commands,
            IConnectionEventSource events,
            IConnectionStreamingWorker worker,
            IDriverSnapshotFeed feed)
        {
            _info = info ?? throw new ArgumentNullException(nameof(info));
            _commands = commands ?? throw new ArgumentNullException(nameof(commands));
            _events = events ?? throw new ArgumentNullException(nameof(events));
            _worker = worker ?? throw new ArgumentNullException(nameof(worker));
            _feed = feed ?? throw new ArgumentNullException(nameof(feed));

            _workerOnline = _info.CurrentConnectResult != null;
            try { _snapshot = _feed.LastSnapshot; } catch { _snapshot = null; }

            _feed.SnapshotUpdated += Feed_SnapshotUpdated;
            _worker.OnlineStateChanged += Worker_OnlineStateChanged;
            _events.Connected += Events_Connected;
            _events.Disconnected += Events_Disconnected;
            _events.ParameterListUpdated += Events_Changed;
            _events.HighSpeedStreamingLeaseChanged += Events_LeaseChanged;
            _events.LowSpeedGraphLeaseChanged += Events_LeaseChanged;

            Rebuild();
        }

        // =====================================================================
        // Commands
        // =====================================================================

        public void SetAbsChkUiMode(bool on)
        {
            if (IsAbsChkMode == on) return;
            IsAbsChkMode = on;
            RaiseStateChanged();
        }

        public async Task StartAbsChkAsync()
        {
            if (!IsSessionConnected) return;
            await _commands.StartAbsChkAsync().ConfigureAwait(false);
            Rebuild();
        }

        public async Task CancelAbsChkAsync()
        {
            if (!IsSessionConnected) return;
            await _commands.CancelAbsChkAsync().ConfigureAwait(false);
            Rebuild();
        }

        /// <summary>
        /// Sends the opposite of the input's shown state; on success that state is shown until
        /// the next DIN byte arrives. Only buttons that are enabled are acted on.
        /// </summary>
        public async Task ToggleDinAsync(int dinNo)
        {
            if (dinNo < 1 || dinNo > 4) return;
            var din = _din[dinNo - 1];
            if (!din.ShowButton || !din.ButtonEnabled) return;

            bool next = !din.On;
            Interlocked.Exchange(ref _dinBusy, 1);
            Rebuild();
            try
            {
                bool ok = await _commands.SetDigitalInputAsync(dinNo, next ? 1 : 0).ConfigureAwait(false);
                if (ok)
                {
                    lock (_gate) { _dinOverride[dinNo - 1] = next; }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _dinBusy, 0);
                Rebuild();
            }
        }

        // =====================================================================
        // Sources
        // =====================================================================

        private void Feed_SnapshotUpdated(DriverSnapshot snapshot)
        {
            lock (_gate)
            {
                // A reported DIN byte replaces any state remembered from a toggle.
                if (snapshot?.Din2Digits != null)
                    Array.Clear(_dinOverride, 0, _dinOverride.Length);
                _snapshot = snapshot;
            }
            Rebuild();
        }

        private void Worker_OnlineStateChanged(object? sender, bool online)
        {
            lock (_gate) { _workerOnline = online; }
            Rebuild();
        }

        private void Events_Connected(object? sender, EventArgs e)
        {
            lock (_gate) { _workerOnline = true; }
            Rebuild();
        }

        private void Events_Changed(object? sender, EventArgs e) => Rebuild();

        private void Events_Disconnected(object? sender, EventArgs e)
        {
            lock (_gate)
            {
                _workerOnline = false;
                _snapshot = null;
                Array.Clear(_dinOverride, 0, _dinOverride.Length);
            }
            Rebuild();
        }

        private void Events_LeaseChanged(object? sender, bool active) => Rebuild();

        // =====================================================================
        // State
        // =====================================================================

        private void Rebuild()
        {
            if (_disposed) return;

            lock (_gate)
            {
                var snap = _snapshot;
                bool connected = _info.CurrentConnectResult != null;

                IsSessionConnected = connected;
                Online = connected && _workerOnline;

                var branch = snap != null && snap.Branch != DriverFirmwareBranch.Unknown
                    ? snap.Branch
                    : (connected ? _info.RoutingFirmwareBranch : DriverFirmwareBranch.Unknown);
                Branch = branch;

                StatusAlarmSuspended = connected && _info.IsHighSpeedStreamingLeased;
                AlarmDisplaySuppressed = StatusAlarmSuspended;
                GraphOn = connected && (_info.IsHighSpeedStreamingLeased || _info.IsLowSpeedGraphActive);

                HeaderLeft = connected && _info.LastEndpoint != null
                    ? ConnectionHeaderText.Normalize(_info.LastEndpoint.DisplayText)
                    : null;

                var s = connected ? snap : null;
                IsServoOn = s?.ServoOn == true;
                IsInpos = s?.InPosition == true;
                InternalCommandBusy = s?.InternalCommandBusy == true;
                IsSuppression = s?.IsSuppression == true;
                AlarmBits = s?.AlarmBits ?? 0u;
                LimitBits = s?.LimitBits ?? 0u;
                IsAlarmOccurring = s != null && s.IsAlarmActive;
                IsWarningOccurring = s?.WarningOn == true;

                CommandPos = FormatCount(s?.CommandPos);
                CurrentPos = FormatCount(s?.CurrentPos);
                PositionDelta = FormatCount(s?.PositionDelta);
                CurrentSpeedRpm = FormatFixed(s?.CurrentSpeedRpm, "F2");
                CommandCurrentArms = FormatFixed(s?.CommandCurrentArms, "F4");
                CurrentCurrentArms = FormatFixed(s?.CurrentCurrentArms, "F4");

                BuildDriverChips(connected);
                BuildAlarmOccurrence(s);

                AlarmHist1Text = FormatHistory(s?.AlarmHist1);
                AlarmHist2Text = FormatHistory(s?.AlarmHist2);
                AlarmHist3Text = FormatHistory(s?.AlarmHist3);
                AlarmHist4Text = FormatHistory(s?.AlarmHist4);
                AlarmHist5Text = FormatHistory(s?.AlarmHist5);

                BuildDin(s, connected);
            }

            RaiseStateChanged();
        }

        private static string? FormatCount(long? value)
            => value?.ToString(CultureInfo.InvariantCulture);

        private static string? FormatFixed(double? value, string format)
            => value?.ToString(format, CultureInfo.InvariantCulture);

        /// <summary>
        /// The two chips show the driver's operation mode: chip 4 the command source (internal or
        /// external), chip 5-6 the control method (position, speed or current). Without a mode
        /// from the parameter cache or the connect snapshot both show a dash.
        /// </summary>
        private void BuildDriverChips(bool connected)
        {
            if (connected && OperationModePolicy.TryGetFromInfo(_info, out var mode))
            {
                Driver4ChipText = OperationModePolicy.GetStatusCommandChipText(mode);
                Driver5_6ChipText = OperationModePolicy.GetStatusControlChipText(mode);
            }
            else
            {
                Driver4ChipText = UiText.Common_DashWide;
                Driver5_6ChipText = UiText.Common_DashWide;
            }
        }

        /// <summary>
        /// One active alarm shows its number and text; several show the first number and the
        /// multiple-alarm text; a raised alarm flag without a known bit, or a warning alone, shows
        /// the matching generic text; otherwise "no alarm".
        /// </summary>
        private void BuildAlarmOccurrence(DriverSnapshot? s)
        {
            if (s == null)
            {
                AlarmOccurrenceNo = null;
                AlarmOccurrenceText = null;
                return;
            }

            int first = 0;
            int count = 0;
            uint alarmBits = AlarmBits;
            foreach (var def in AD.AlarmDefsForHistory)
            {
                if ((alarmBits & def.Bit) == 0) continue;
                if (!AD.IsLampVisibleForBranch(AD.DefKind.Alarm, def.No, Branch)) continue;
                if (count == 0) first = def.No;
                count++;
            }

            if (count == 1)
            {
                AlarmOccurrenceNo = first.ToString(CultureInfo.InvariantCulture);
                AlarmOccurrenceText = AD.Text.GetAlarmText(first, s.AlarmSub ?? 0);
            }
            else if (count > 1)
            {
                AlarmOccurrenceNo = first.ToString(CultureInfo.InvariantCulture);
                AlarmOccurrenceText = string.Format(CultureInfo.CurrentCulture,
                    Domain.Language.AppText.Msg_Alarm_Occurrence_Multiple_Format, count);
            }
            else if (s.AlarmOn == true)
            {
                AlarmOccurrenceNo = null;
                AlarmOccurrenceText = UiText.StatusView_Now_AlarmOnly;
            }
            else if (s.WarningOn == true)
            {
                AlarmOccurrenceNo = null;
                AlarmOccurrenceText = UiText.StatusView_Now_WarningOnly;
            }
            else
            {
                AlarmOccurrenceNo = null;
                AlarmOccurrenceText = Domain.Language.AppText.AlarmHistory_None;
            }
        }

        /// <summary>
        /// History slots hold one alarm bit each (0 = none, negative = empty slot).
        /// </summary>
        private static string? FormatHistory(int? raw)
        {
            if (raw == null || raw.Value < 0) return null;
            return AD.Text.GetHistoryText(unchecked((uint)raw.Value));
        }

        /// <summary>
        /// The DIN byte holds DIN1-4 in bits 0-3. Each input is labelled with the function set in
        /// parameters 304-307 when the parameter list has it. Inputs can be switched from here
        /// (the driver's DIN command) only on firmware that has it: 3.02.03D and later.
        /// </summary>
        private void BuildDin(DriverSnapshot? s, bool connected)
        {
            DinGroupTitleText = UiText.StatusView_Group_DinStatus;

            byte? bits = s?.Din2Digits;
            bool canSimulate = connected && SupportsDinCommand(_info.RoutingFirmwareVersion);
            bool busy = Volatile.Read(ref _dinBusy) != 0;

            for (int i = 0; i < 4; i++)
            {
                var d = _din[i];
                bool? on = _dinOverride[i] ?? (bits.HasValue ? (bits.Value & (1 << i)) != 0 : (bool?)null);
                int mode = connected ? TryGetDinMode(i) : int.MinValue;

                d.On = on == true;
                d.Text = on == null ? null : (on.Value ? UiText.Common_On : UiText.Common_Off);
                d.DisplayLabel = BuildDinLabel(i, mode, connected);
                d.ShowButton = canSimulate;
                d.ButtonEnabled = canSimulate && Online && !StatusAlarmSuspended && !busy;
                d.IndicatorKind = on != true ? 0 : (Array.IndexOf(StopLikeDinModes, mode) >= 0 ? 2 : 1);
            }
        }

        private static bool SupportsDinCommand(FirmwareVersion? v)
        {
            if (v == null) return false;
            return (v.Main == 302 && ((v.Sub == 3 && v.SubChar0 >= 'D') || v.Sub >= 4))
                || v.Main >= 303;
        }

        private int TryGetDinMode(int index)
        {
            try
            {
                var list = _info.CurrentParameterList;
                int no = DinModeParamFirst + index;
                if (list == null || no >= list.Count) return int.MinValue;
                return int.TryParse(list[no], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : int.MinValue;
            }
            catch
            {
                return int.MinValue;
            }
        }

        private string BuildDinLabel(int index, int mode, bool connected)
        {
            string head = "DIN" + (index + 1).ToString(CultureInfo.InvariantCulture);
            if (!connected || mode == int.MinValue || _info.RoutingFirmwareMain < 300) return head;

            try
            {
                _info.BuildParameterCatalogContexts(out _, out var scanCtx, out _);
                if (ParameterEditorDefinitionCatalog_Fw300.TryGetComboGroup(DinModeParamFirst + index, scanCtx, out var group))
                {
                    foreach (var opt in group.Options)
                    {
                        if (opt.Value == mode)
                            return head + " : " + opt.Label;
                    }
                }
            }
            catch
            {
                // no catalog context while the session is changing; the bare name is shown
            }
            return head;
        }

        private void RaiseStateChanged()
        {
            if (_disposed) return;
            try { StateChanged?.Invoke(this, EventArgs.Empty); } catch { }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            _feed.SnapshotUpdated -= Feed_SnapshotUpdated;
            _worker.OnlineStateChanged -= Worker_OnlineStateChanged;
            _events.Connected -= Events_Connected;
            _events.Disconnected -= Events_Disconnected;
            _events.ParameterListUpdated -= Events_Changed;
            _events.HighSpeedStreamingLeaseChanged -= Events_LeaseChanged;
            _events.LowSpeedGraphLeaseChanged -= Events_LeaseChanged;
        }
    }
}
