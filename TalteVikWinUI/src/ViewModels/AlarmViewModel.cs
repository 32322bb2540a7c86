/*
 * Tracks alarm and limit status from driver snapshots and turns each rising bit, or each change in
 * the sub-bits under a grouped bit, into a timestamped entry. Snapshot events are posted onto the
 * captured UI context. There, UpdateFromSnapshot compares the new bits with the stored previous
 * state, pushes entries into fixed 200-row histories and mirrors the newest entry into the single
 * Now row. The edge detection, the push path and the focus query share the previous-state fields,
 * the append serial and the latest-focus fields. The row selection is remembered so the detail
 * comment can be rebuilt after new entries arrive or the language changes. A language change also
 * re-resolves every row name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using TalteVik.Domain.Repositories.Feeds;
using TalteVik.Domain.Repositories.Sessions;
using TalteVik.Domain.ValueObjects.Drivers;
using TalteVik.Domain.StaticValues;
using TalteVik.WinUI.Language;
using AD = TalteVik.Domain.StaticValues.AlarmDefinitionCatalog;

namespace TalteVik.WinUI.ViewModels
{
	public sealed class AlarmViewModel : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Identifies which grid a selection or focus refers to. Now is the default value, so a
		/// fresh instance treats the Now row as selected.
		/// </summary>
		public enum GridKind
		{
			Now,
			Alarm,
			Limit
		}
		/// <summary>
		/// Always holds exactly one row, created in the constructor; code indexes NowRows[0], and
		/// several methods also guard on Count.
		/// </summary>
		public BindingList<AlarmRow> NowRows { get; } = new();
		/// <summary>
		/// Each history is a fixed 200-row list: new entries go to index 0 and older ones shift
		/// down, so row 199 drops off once the list is full.
		/// </summary>
		public BindingList<AlarmRow> AlarmHistoryRows { get; } = new();
		public BindingList<AlarmRow> LimitHistoryRows { get; } = new();

		/// <summary>
		/// These aliases return the same list instances as the history properties, so binding to
		/// either name shows the same rows.
		/// </summary>
		public BindingList<AlarmRow> AlarmRows => AlarmHistoryRows;
		public BindingList<AlarmRow> LimitRows => LimitHistoryRows;

		/// <summary>
		/// PushHistory stores these tags in AlarmRow.Type; SelectNow and RefreshRowNamesCore
		/// compare against them to choose alarm or limit text for the Now row.
		/// </summary>
		const string ROWTYPE_ALARM = "alarm";
		const string ROWTYPE_LIMIT = "limit";

		readonly IDriverSnapshotFeed _feed;
		readonly SynchronizationContext _ui;

		bool _initialized;
		/// <summary>
		/// Gate checked by UpdateFromSnapshot; it is lowered while ResetHistory clears rows and
		/// while the language refresh runs, then restored.
		/// </summary>
		bool _dataUpdateOK;

		public event Action? LatestAppended;

		/// <summary>
		/// Count of filled history rows, capped at the history size; only TryGetLatestFocus reads
		/// it, and only when no latest focus is set.
		/// </summary>
		int _idxAlarm;
		int _idxLimit;

		/// <summary>
		/// Previous-snapshot state for edge detection: the main bits as last seen and, for each
		/// grouped bit, the sub-bits under its group mask, stored as zero while that main bit is
		/// off.
		/// </summary>
		bool _prevActive;
		uint _prevAlarmBits;
		uint _prevLimitBits;
		uint _prevCsPhaseSubs;
		uint _prevEleThermalSubs;
		uint _prevEmergencyStopSubs;
		uint _prevAbsDataNonSubs;

		/// <summary>
		/// Incremented on every push; ApplyAlarmEdges compares it before and after to decide
		/// whether to raise LatestAppended.
		/// </summary>
		int _appendSerial;

		/// <summary>
		/// Where the newest entry landed; each push and each changed flag-only row set it, and it
		/// is cleared when status goes quiet or the history is reset.
		/// </summary>
		bool _hasLatestFocus;
		GridKind _latestFocusKind;
		int _latestFocusRowIndex;

		/// <summary>
		/// Last selection passed to SelectRow, kept so RefreshSelectedComment can rebuild the
		/// comment after data or language changes.
		/// </summary>
		GridKind _selectedKind;
		int _selectedRowIndex;

		public string HeaderConnText { get; private set; } = "";
		public string HeaderNoText { get; private set; } = "";

		/// <summary>
		/// Joins the two header parts with one space, or returns whichever part is non-blank; for
		/// example, connection "A" with number "" gives "A".
		/// </summary>
		public string HeaderText =>
			string.IsNullOrWhiteSpace(HeaderNoText)
				? (HeaderConnText ?? "")
				: (string.IsNullOrWhiteSpace(HeaderConnText)
					? (HeaderNoText ?? "")
					: (HeaderConnText + " " + HeaderNoText));

		string _commentText = UiText.AlarmView_Comment_None;

		public string CommentText
		{
			get => _commentText;
			private set
			{
				// Raises PropertyChanged only on a real change, so repeated refreshes with the
				// same text don't trigger rebinding.
				if (_commentText != value)
				{
					_commentText = value;
					OnPropertyChanged(nameof(CommentText));
				}
			}
		}

		/// <summary>
		/// Chains to the main constructor, then replaces the firm-code getter. The getter reads
		/// info on every call, so a later routing change is seen by the next text lookup; a null
		/// info yields 0.
		/// </summary>
		public AlarmViewModel(IConnectionInfoSource info, IDriverSnapshotFeed feed, SynchronizationContext ui)
			: this(feed, ui, "", "")
		{
			_getDriverFirmCode = () => info?.RoutingDriverFirmCode ?? 0;
		}

		/// <summary>
		/// Default firm-code source for the other constructor; firm code 0 is then passed to the
		/// limit text and detail lookups.
		/// </summary>
		Func<int> _getDriverFirmCode = () => 0;

		public AlarmViewModel(IDriverSnapshotFeed feed, SynchronizationContext ui, string headerConnText = "", string headerNoText = "")
		{
			_feed = feed ?? throw new ArgumentNullException(nameof(feed));
			_ui = ui ?? throw new ArgumentNullException(nameof(ui));
			HeaderConnText = headerConnText ?? "";
			HeaderNoText = headerNoText ?? "";

			// Rows are created once here and only mutated afterwards, so the grids keep binding to
			// the same row objects.
			NowRows.Add(new AlarmRow());
			for (int i = 0; i < 200; i++)
			{
				AlarmHistoryRows.Add(new AlarmRow());
				LimitHistoryRows.Add(new AlarmRow());
			}

			_idxAlarm = 0;
			_idxLimit = 0;
			_dataUpdateOK = true;
			// Subscribes after the rows exist and the gate is open, so any event raised from here
			// on finds them ready.
			_feed.SnapshotUpdated += Feed_SnapshotUpdated;
		}

		public void SetHeaderTexts(string? headerConnText, string? headerNoText)
		{
			// Null is treated as empty. When nothing changes, no notification is raised; otherwise
			// both parts and the combined HeaderText are announced.
			headerConnText ??= "";
			headerNoText ??= "";

			if (HeaderConnText == headerConnText && HeaderNoText == headerNoText)
				return;

			HeaderConnText = headerConnText;
			HeaderNoText = headerNoText;
			OnPropertyChanged(nameof(HeaderConnText));
			OnPropertyChanged(nameof(HeaderNoText));
			OnPropertyChanged(nameof(HeaderText));
		}

		/// <summary>
		/// Runs once per instance: replays the feed's last snapshot through the same posted path as
		/// live updates, so an alarm already present when the view opens is recorded.
		/// </summary>
		public void InitializeIfNeeded()
		{
			if (_initialized)
				return;
			_initialized = true;

			var last = _feed.LastSnapshot;
			if (last is not null)
				Feed_SnapshotUpdated(last);
		}

		/// <summary>
		/// Stores the selection before resolving it, even when the index is out of range, so a
		/// later refresh uses the same choice. Now ignores rowIndex, and any kind other than Now
		/// and Alarm is handled as Limit.
		/// </summary>
		public void SelectRow(GridKind kind, int rowIndex)
		{
			_selectedKind = kind;
			_selectedRowIndex = rowIndex;

			if (kind == GridKind.Now)
			{
				SelectNow();
				return;
			}

			if (rowIndex < 0)
			{
				CommentText = UiText.AlarmView_Comment_None;
				return;
			}

			if (kind == GridKind.Alarm)
			{
				if (rowIndex >= AlarmHistoryRows.Count)
				{
					CommentText = UiText.AlarmView_Comment_None;
					return;
				}
				SelectAlarmRow(AlarmHistoryRows[rowIndex]);
				return;
			}

			if (rowIndex >= LimitHistoryRows.Count)
			{
				CommentText = UiText.AlarmView_Comment_None;
				return;
			}

			SelectLimitRow(LimitHistoryRows[rowIndex]);
		}
		
		void Feed_SnapshotUpdated(DriverSnapshot snap)
		{
			// Every snapshot is handled on the UI context, so the binding lists, the rows and the
			// state fields are only touched there.
			_ui.Post(_ => UpdateFromSnapshot(snap), null);
		}

		void UpdateFromSnapshot(DriverSnapshot snap)
		{
			if (!_dataUpdateOK)
				return;
			if (snap is null)
				return;
			if (NowRows.Count == 0)
				return;

			// Missing bit fields count as zero. A snapshot with no bits but with the alarm or
			// warning flag set goes to the flag-only row instead of edge detection.
			uint alarmBits = snap.AlarmBits ?? 0;
			uint limitBits = snap.LimitBits ?? 0;
			bool hasFaultBits = (alarmBits != 0 || limitBits != 0);
			if (!hasFaultBits && (snap.AlarmOn == true || snap.WarningOn == true))
			{
				SetFlagOnlyOccurrenceRow(snap);
				return;
			}
			// A missing or negative sub value is treated as no sub-bits.
			uint alarmSubBits = 0;
			if (snap.AlarmSub.HasValue && snap.AlarmSub.Value >= 0)
				alarmSubBits = (uint)snap.AlarmSub.Value;

			// With no bits at all: if the last handled snapshot was active, the previous state and
			// the Now row are cleared once, while the history rows are kept. Repeated quiet
			// snapshots return early and change nothing.
			if (!hasFaultBits)
			{
				if (!_prevActive)
					return;

				_prevActive = false;
				_prevAlarmBits = 0;
				_prevLimitBits = 0;
				_prevCsPhaseSubs = 0;
				_prevEleThermalSubs = 0;
				_prevEmergencyStopSubs = 0;
				_prevAbsDataNonSubs = 0;

				NowRows[0].Clear();
				_hasLatestFocus = false;
				_latestFocusKind = GridKind.Now;
				_latestFocusRowIndex = 0;
				RefreshSelectedComment();
				return;
			}

			if (!_prevActive && alarmBits == 0 && limitBits == 0)
			{
				UpdatePrevState(alarmBits, limitBits, alarmSubBits, activeNow: true);
				return;
			}

			// With no rising bit and no group sub change, the stored state is still refreshed, so
			// a sub-bit that turns off is remembered and turning it back on counts as a new edge.
			if (!HasAnyNewEdge(alarmBits, limitBits, alarmSubBits))
			{
				UpdatePrevState(alarmBits, limitBits, alarmSubBits, activeNow: true);
				return;
			}

			// The snapshot time is converted to local time and formatted with the invariant
			// culture, so the text doesn't depend on the UI language.
			string time = snap.UtcTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			// Edges are applied before the previous state is updated, because ApplyAlarmEdges
			// reads the old values to find what is new.
			ApplyAlarmEdges(time, alarmBits, limitBits, alarmSubBits);
			UpdatePrevState(alarmBits, limitBits, alarmSubBits, activeNow: true);
		}

		/// <summary>
		/// Shows alarm or warning flags that arrive without any bit in the Now row, numbered "-";
		/// nothing is pushed into the histories.
		/// </summary>
		void SetFlagOnlyOccurrenceRow(DriverSnapshot snap)
		{
			string time = snap.UtcTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

			bool isAlarm = snap.AlarmOn == true;
			bool isWarning = snap.WarningOn == true;
			string name = isAlarm && isWarning
				? UiText.AlarmView_Now_AlarmAndWarning
				: isAlarm
					? UiText.AlarmView_Now_AlarmOnly
					: UiText.AlarmView_Now_WarningOnly;

			var r = NowRows[0];
			// Counts as new when the label differs or the row was empty, for example when a
			// warning-only row becomes alarm-and-warning.
			bool changed = r.Name != name || string.IsNullOrWhiteSpace(r.No);

			r.No = "-";
			r.Name = name;
			r.Time = time;
			r.Type = isAlarm
				? UiText.AlarmView_Type_Alarm
				: UiText.AlarmView_Type_Warning;

			// Keep edge tracking semantics: no-bit status rows should not block future bit edges.
			UpdatePrevState(0, 0, 0, activeNow: true);

			// Focus and LatestAppended follow only a changed label, so the same flag state
			// repeated on every snapshot doesn't keep refocusing.
			if (changed)
			{
				_hasLatestFocus = true;
				_latestFocusKind = GridKind.Now;
				_latestFocusRowIndex = 0;
				LatestAppended?.Invoke();
			}
			RefreshSelectedComment();
		}

		/// <summary>
		/// Decides whether a snapshot needs ApplyAlarmEdges. Example: previous alarm bits 128 with
		/// stored subs 1, then current alarm bits 128 and sub value 3. No main bit is new, but the
		/// group with mask 3 sees 3 ≠ 1, so an edge is reported.
		/// </summary>
		bool HasAnyNewEdge(uint alarmBits, uint limitBits, uint alarmSubBits)
		{
			// After a quiet period, every set bit is new.
			if (!_prevActive)
				return alarmBits != 0 || limitBits != 0;

			uint newAlarm = alarmBits & ~_prevAlarmBits;
			uint newLimit = limitBits & ~_prevLimitBits;

			if (newAlarm != 0 || newLimit != 0)
				return true;

			if (HasGroupEdge(alarmBits, alarmSubBits, 128u, 3u, _prevAlarmBits, _prevCsPhaseSubs))
				return true;

			if (HasGroupEdge(alarmBits, alarmSubBits, 4096u, 261632u, _prevAlarmBits, _prevEleThermalSubs))
				return true;

			if (HasGroupEdge(alarmBits, alarmSubBits, 8192u, 448u, _prevAlarmBits, _prevEmergencyStopSubs))
				return true;

			// The limit group reads the same sub value as the alarm groups, only under its own
			// mask.
			if (HasGroupEdge(limitBits, alarmSubBits, 128u, 60u, _prevLimitBits, _prevAbsDataNonSubs))
				return true;

			return false;
		}

		/// <summary>
		/// A group edge needs its main bit on now; then either a rise of that bit or any difference
		/// in the masked sub-bits counts. Sub changes while the main bit is off are ignored.
		/// </summary>
		static bool HasGroupEdge(
			uint mainBits,
			uint alarmSubBits,
			uint mainBit,
			uint subMask,
			uint prevMainBits,
			uint prevSubs)
		{
			if ((mainBits & mainBit) == 0)
				return false;

			uint curSubs = alarmSubBits & subMask;

			// main ON rising => edge
			if ((prevMainBits & mainBit) == 0)
				return true;

			// main stays ON but subbits differ => edge
			return curSubs != prevSubs;
		}

		/// <summary>
		/// Stores each group's masked subs only while its main bit is on, matching what
		/// HasGroupEdge compares against; while the main bit is off, the stored value is 0.
		/// </summary>
		void UpdatePrevState(uint alarmBits, uint limitBits, uint alarmSubBits, bool activeNow)
		{
			_prevActive = activeNow;
			if (!activeNow)
			{
				_prevAlarmBits = 0;
				_prevLimitBits = 0;
				_prevCsPhaseSubs = 0;
				_prevEleThermalSubs = 0;
				_prevEmergencyStopSubs = 0;
				_prevAbsDataNonSubs = 0;
				return;
			}

			_prevAlarmBits = alarmBits;
			_prevLimitBits = limitBits;

			_prevCsPhaseSubs = (alarmBits & 128u) != 0 ? (alarmSubBits & 3u) : 0;
			_prevEleThermalSubs = (alarmBits & 4096u) != 0 ? (alarmSubBits & 261632u) : 0;
			_prevEmergencyStopSubs = (alarmBits & 8192u) != 0 ? (alarmSubBits & 448u) : 0;
			_prevAbsDataNonSubs = (limitBits & 128u) != 0 ? (alarmSubBits & 60u) : 0;
		}

		/// <summary>
		/// Pushes one history entry per new edge, walking the catalog lists in order. Each push
		/// goes to row 0 and overwrites the Now row, so the last entry pushed for this snapshot
		/// ends up on top and in the Now row.
		/// </summary>
		void ApplyAlarmEdges(string time, uint alarmBits, uint limitBits, uint alarmSubBits)
		{
			if (NowRows.Count == 0)
				return;

			int appendSerialBeforeApply = _appendSerial;
			// The Now row is cleared first, so after the loops it holds only an entry from this
			// snapshot, or stays empty if the edges yield no entry.
			NowRows[0].Clear();

			// Keeps rising main bits only; after a quiet period, all current bits are new.
			// Example: previous 5 and current 7 give 7 & ~5 = 2.
			uint newAlarmMainBits = _prevActive ? (alarmBits & ~_prevAlarmBits) : alarmBits;
			uint newLimitMainBits = _prevActive ? (limitBits & ~_prevLimitBits) : limitBits;

			foreach (var d in AD.AlarmDefsForHistory)
			{
				if (d.Group == AD.SubGroup.None)
				{
					AddAlarmIfNew(time, newAlarmMainBits, d.Bit, d.No);
					continue;
				}

				if (d.Group == AD.SubGroup.EleThermal)
				{
					AppendEleThermalEdges(time, alarmBits, alarmSubBits, d);
					continue;
				}

				// Grouped alarm definitions other than the thermal one compare against their own
				// stored subs; any other group compares against 0.
				uint prevSubs =
					d.Group == AD.SubGroup.CsPhase ? _prevCsPhaseSubs :
					d.Group == AD.SubGroup.EmergencyStop ? _prevEmergencyStopSubs :
					0;

				AppendSubEdges_RiseOrChange(time, isLimit: false, alarmBits, _prevAlarmBits, alarmSubBits, prevSubs, d);
			}

			foreach (var d in AD.LimitDefsForHistory)
			{
				if (d.Group == AD.SubGroup.None)
				{
					AddLimitIfNew(time, newLimitMainBits, d.Bit, d.No);
					continue;
				}

				uint prevSubs =
					d.Group == AD.SubGroup.AbsDataNon ? _prevAbsDataNonSubs :
					0;

				AppendSubEdges_RiseOrChange(time, isLimit: true, limitBits, _prevLimitBits, alarmSubBits, prevSubs, d);
			}

			// Newly risen bits outside the catalog masks are reported together as one entry
			// numbered "?" that carries their combined value.
			uint newUnknownAlarmBits = newAlarmMainBits & ~AD.KnownAlarmMask;
			uint newUnknownLimitBits = newLimitMainBits & ~AD.KnownLimitMask;
			if (newUnknownAlarmBits != 0)
				AddUnknownAlarm(time, newUnknownAlarmBits);
			if (newUnknownLimitBits != 0)
				AddUnknownLimit(time, newUnknownLimitBits);

			// The comment is rebuilt after all pushes, because a selected history row index now
			// points at shifted content.
			RefreshSelectedComment();

			// Raised once per snapshot, and only when at least one entry was pushed.
			if (_appendSerial != appendSerialBeforeApply)
				LatestAppended?.Invoke();
		}

		void AddAlarmIfNew(string time, uint newBits, uint bit, int no)
		{
			if ((newBits & bit) == 0)
				return;

			AddAlarm(time, no, bit, 0);
		}

		void AddLimitIfNew(string time, uint newBits, uint bit, int no)
		{
			if ((newBits & bit) == 0)
				return;

			AddLimitAlarm(time, no, bit, 0);
		}

		/// <summary>
		/// On a main-bit rise or any change in the masked subs, pushes one entry for each sub-bit
		/// currently set, in SubBits order, not just the new ones; with none set, it pushes one
		/// entry with sub 0. Example: stored subs 1 and current 3 push entries for sub 1 and sub 2
		/// if both are listed.
		/// </summary>
		void AppendSubEdges_RiseOrChange(
			string time,
			bool isLimit,
			uint mainBits,
			uint prevMainBits,
			uint alarmSubBits,
			uint prevSubs,
			AD.Def d)
		{
			uint mainBit = d.Bit;
			if ((mainBits & mainBit) == 0)
				return;

			uint curSubs = (alarmSubBits & d.SubMask);
			bool mainJustTurnedOn = (prevMainBits & mainBit) == 0;
			bool subChanged = curSubs != prevSubs;
			if (!mainJustTurnedOn && !subChanged)
				return;

			bool appended = false;
			foreach (var sb in d.SubBits)
			{
				if ((curSubs & sb) == 0)
					continue;
				if (isLimit)
					AddLimitAlarm(time, d.No, mainBit, sb);
				else
					AddAlarm(time, d.No, mainBit, sb);
				appended = true;
			}

			if (!appended)
			{
				uint subBitForDisplay = 0;
				if (isLimit)
					AddLimitAlarm(time, d.No, mainBit, subBitForDisplay);
				else
					AddAlarm(time, d.No, mainBit, subBitForDisplay);
			}
		}

		/// <summary>
		/// Behaves like the rise-or-change path on a rise. While the main bit stays on, only
		/// sub-bits that newly turned on are pushed, and a change to no sub-bits pushes one entry
		/// with sub 0. Sub-bits that turn off while others stay on push nothing.
		/// </summary>
		void AppendEleThermalEdges(string time, uint alarmBits, uint alarmSubBits, AD.Def d)
		{
			uint mainBit = d.Bit;
			if ((alarmBits & mainBit) == 0)
				return;

			uint curSubs = (alarmSubBits & d.SubMask);

			// Main rising edge: emit current subbits if any.
			if ((_prevAlarmBits & mainBit) == 0)
			{
				bool appended = false;
				foreach (var sb in d.SubBits)
				{
					if ((curSubs & sb) == 0)
						continue;
					AddAlarm(time, d.No, mainBit, sb);
					appended = true;
				}
				if (!appended)
					AddAlarm(time, d.No, mainBit, 0);
				return;
			}

			// Main stays ON: emit newly turned-on subbits only.
			if (curSubs == _prevEleThermalSubs)
				return;

			uint newlyOnSubs = (curSubs & ~_prevEleThermalSubs);
			if (newlyOnSubs != 0)
			{
				foreach (var sb in d.SubBits)
				{
					if ((newlyOnSubs & sb) == 0)
						continue;
					AddAlarm(time, d.No, mainBit, sb);
				}
				return;
			}

			// Subbits were cleared while main is still ON: emit a marker edge with no text.
			if (_prevEleThermalSubs != 0 && curSubs == 0)
				AddAlarm(time, d.No, mainBit, 0);
		}

		/// <summary>
		/// Names the entry from the format text and the combined bits; the row stores those bits as
		/// AlarmBit, so ResolveRowName can rebuild the same name later.
		/// </summary>
		void AddUnknownAlarm(string time, uint bits)
		{
			string no = "?";
			string name = string.Format(CultureInfo.InvariantCulture, UiText.AlarmView_Undefined_Format, bits);
			PushHistory(GridKind.Alarm, AlarmHistoryRows, ref _idxAlarm, ROWTYPE_ALARM, no, name, time, bits, 0u);
		}

		void AddUnknownLimit(string time, uint bits)
		{
			string no = "?";
			string name = string.Format(CultureInfo.InvariantCulture, UiText.AlarmView_Undefined_Format, bits);
			PushHistory(GridKind.Limit, LimitHistoryRows, ref _idxLimit, ROWTYPE_LIMIT, no, name, time, bits, 0u);
		}

		/// <summary>
		/// The number is stored as invariant text and parsed back by ResolveRowName when names or
		/// comments are rebuilt.
		/// </summary>
		void AddAlarm(string time, int no, uint alarmBit, uint alarmSub)
		{
			string noText = no.ToString(CultureInfo.InvariantCulture);
			string name = AD.Text.GetAlarmText(no, (int)alarmSub);
			PushHistory(GridKind.Alarm, AlarmHistoryRows, ref _idxAlarm, ROWTYPE_ALARM, noText, name, time, alarmBit, alarmSub);
		}

		/// <summary>
		/// Limit text also depends on the current firm code, which is read at push time and again
		/// on every later rebuild.
		/// </summary>
		void AddLimitAlarm(string time, int no, uint alarmBit, uint alarmSub)
		{
			string noText = no.ToString(CultureInfo.InvariantCulture);
			string name = AD.Text.GetLimitAlarmTextWithSub(no, alarmBit, alarmSub, _getDriverFirmCode());
			PushHistory(GridKind.Limit, LimitHistoryRows, ref _idxLimit, ROWTYPE_LIMIT, noText, name, time, alarmBit, alarmSub);
		}

		/// <summary>
		/// Shifts every row down by one, copying values from index i-1 to i starting at the bottom
		/// so nothing is overwritten before it is copied, then writes the new entry to row 0. With
		/// 200 rows, the value in row 199 is lost. The same entry is mirrored into the Now row and
		/// becomes the latest focus.
		/// </summary>
		void PushHistory(GridKind kind, BindingList<AlarmRow> history, ref int idx, string rowType, string noText, string name, string time, uint alarmBit, uint alarmSub)
		{
			if (NowRows.Count > 0)
			{
				SetRow(NowRows[0], noText, name, time, alarmBit, alarmSub, rowType);
			}

			for (int i = history.Count - 1; i >= 1; i--)
				Copy(history[i - 1], history[i]);

			if (history.Count > 0)
			{
				SetRow(history[0], noText, name, time, alarmBit, alarmSub, rowType);
			}

			// Counts filled rows up to the list size; for example, the 201st push leaves it at
			// 200.
			idx = Math.Min(idx + 1, history.Count);
			_appendSerial++;
			_hasLatestFocus = true;
			_latestFocusKind = kind;
			_latestFocusRowIndex = 0;
		}

		static void SetRow(AlarmRow dst, string no, string name, string time, uint alarmBit, uint alarmSub, string type)
		{
			dst.No = no;
			dst.Name = name;
			dst.Time = time;
			dst.AlarmBit = alarmBit;
			dst.AlarmSubBit = alarmSub;
			dst.Type = type;
		}

		/// <summary>
		/// Values are copied into existing rows rather than moving objects, so bound grids see
		/// property changes on the same rows.
		/// </summary>
		static void Copy(AlarmRow src, AlarmRow dst)
		{
			dst.No = src.No;
			dst.Name = src.Name;
			dst.Time = src.Time;
			dst.AlarmBit = src.AlarmBit;
			dst.AlarmSubBit = src.AlarmSubBit;
			dst.Type = src.Type;
		}

		/// <summary>
		/// Clears both histories, the Now row and all edge state, but keeps the stored selection;
		/// the gate is closed while clearing and reopened at the end. Because the previous state is
		/// cleared, bits still on at the next snapshot are recorded again as new.
		/// </summary>
		public void ResetHistory()
		{
			_dataUpdateOK = false;
			_appendSerial = 0;
			_hasLatestFocus = false;
			_latestFocusKind = GridKind.Now;
			_latestFocusRowIndex = 0;

			_idxAlarm = 0;
			_idxLimit = 0;
			_prevActive = false;
			_prevAlarmBits = 0;
			_prevLimitBits = 0;
			_prevCsPhaseSubs = 0;
			_prevEleThermalSubs = 0;
			_prevEmergencyStopSubs = 0;
			_prevAbsDataNonSubs = 0;

			foreach (var r in AlarmHistoryRows)
				r.Clear();
			foreach (var r in LimitHistoryRows)
				r.Clear();

			if (NowRows.Count > 0)
				NowRows[0].Clear();

			CommentText = UiText.AlarmView_Comment_None;
			_dataUpdateOK = true;
		}

		/// <summary>
		/// Routes the Now row by its stored type tag. An empty row gives the none text, the alarm
		/// and limit tags build a full comment, and any other tag, such as the flag-only row's,
		/// shows the row name as it is.
		/// </summary>
		public void SelectNow()
		{
			var r = NowRows[0];
			if (string.IsNullOrWhiteSpace(r.Type) || string.IsNullOrWhiteSpace(r.No))
			{
				CommentText = UiText.AlarmView_Comment_None;
				return;
			}

			if (r.Type == ROWTYPE_ALARM)
			{
				SelectAlarmRow(r);
				return;
			}

			if (r.Type == ROWTYPE_LIMIT)
			{
				SelectLimitRow(r);
				return;
			}

			CommentText = string.IsNullOrWhiteSpace(r.Name) ? UiText.AlarmView_Comment_None : r.Name;
		}

		public void SelectAlarmRow(AlarmRow r)
		{
			CommentText = BuildComment(UiText.AlarmView_Type_Alarm, r, _getDriverFirmCode());
		}

		public void SelectLimitRow(AlarmRow r)
		{
			CommentText = BuildComment(UiText.AlarmView_Type_Limit, r, _getDriverFirmCode());
		}


		/// <summary>
		/// Builds a header line with the type label and number, a name line, a time line, a blank
		/// line and a detail section. Rows without a number or time, or whose name resolves blank,
		/// give the none text. Any label other than the alarm label takes the limit detail path.
		/// </summary>
		static string BuildComment(string type, AlarmRow r, int driverFirmCode)
		{
			if (string.IsNullOrWhiteSpace(r.No) || string.IsNullOrWhiteSpace(r.Time))
				return UiText.AlarmView_Comment_None;

			string? name = ResolveRowName(type, r, driverFirmCode);
			if (string.IsNullOrWhiteSpace(name))
				return UiText.AlarmView_Comment_None;

			var sb = new StringBuilder();
			sb.Append(type).Append(' ').Append(r.No).AppendLine();
			sb.Append(UiText.AlarmView_Comment_NamePrefix).Append(name).AppendLine();
			sb.Append(UiText.AlarmView_Comment_EstimatedTimePrefix).Append(r.Time).AppendLine();
			sb.AppendLine();

			// Detail
			if (type == UiText.AlarmView_Type_Alarm)
			{
				AppendAlarmDetail(sb, r.AlarmBit, r.AlarmSubBit);
			}
			else
			{
				AppendLimitAlarmDetail(sb, r.AlarmBit, r.AlarmSubBit, driverFirmCode);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Rebuilds a row's name from its stored number and bits: "?" uses the undefined format
		/// with the stored combined bits, a number is looked up in the catalog, and anything else,
		/// such as "-", gives an empty name.
		/// </summary>
		static string ResolveRowName(string type, AlarmRow r, int driverFirmCode)
		{
			if (string.IsNullOrWhiteSpace(r.No))
				return "";

			if (r.No == "?")
				return string.Format(CultureInfo.InvariantCulture, UiText.AlarmView_Undefined_Format, r.AlarmBit);

			if (!int.TryParse(r.No, NumberStyles.Integer, CultureInfo.InvariantCulture, out int no))
				return "";

			if (type == UiText.AlarmView_Type_Limit)
				return AD.Text.GetLimitAlarmTextWithSub(no, r.AlarmBit, r.AlarmSubBit, driverFirmCode);

			return AD.Text.GetAlarmText(no, (int)r.AlarmSubBit);
		}

		/// <summary>
		/// Always returns true. Without a latest focus, it falls back to the alarm history and then
		/// the limit history, at row _idxAlarm - 1 or _idxLimit - 1, the lowest filled row, capped
		/// at the last row. With both counts zero it returns Now row 0. Example: after the
		/// quiet-path clear following 3 alarm pushes, it returns Alarm row 2.
		/// </summary>
		public bool TryGetLatestFocus(out GridKind kind, out int rowIndex)
		{
			if (_hasLatestFocus)
			{
				kind = _latestFocusKind;
				rowIndex = _latestFocusRowIndex;
				return true;
			}

			kind = GridKind.Now;
			rowIndex = 0;
			if (_idxAlarm > 0)
			{
				kind = GridKind.Alarm;
				rowIndex = Math.Min(_idxAlarm - 1, AlarmHistoryRows.Count - 1);
				return true;
			}
			if (_idxLimit > 0)
			{
				kind = GridKind.Limit;
				rowIndex = Math.Min(_idxLimit - 1, LimitHistoryRows.Count - 1);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Can be called from any thread: off the UI context the refresh is posted, and on it the
		/// refresh runs at once.
		/// </summary>
		public void OnUiLanguageChanged()
		{
			if (!ReferenceEquals(SynchronizationContext.Current, _ui))
			{
				_ui.Post(_ => OnUiLanguageChangedCore(), null);
				return;
			}

			OnUiLanguageChangedCore();
		}

		void OnUiLanguageChangedCore()
		{
			// The gate is lowered during the refresh and restored to its prior value in finally,
			// so an exception doesn't leave updates disabled and a gate that was already closed
			// stays closed.
			bool oldDataUpdateOk = _dataUpdateOK;
			_dataUpdateOK = false;
			try
			{
				RefreshRowNamesCore();
				RefreshSelectedComment();
			}
			finally
			{
				_dataUpdateOK = oldDataUpdateOk;
			}
		}

		/// <summary>
		/// Re-resolves every non-empty row name in the current language; the setters raise
		/// notifications only for names that actually changed. The Now row chooses limit or alarm
		/// lookup from its type tag.
		/// </summary>
		void RefreshRowNamesCore()
		{
			if (NowRows.Count > 0)
			{
				var r = NowRows[0];
				if (!string.IsNullOrWhiteSpace(r.No) && r.No != "-")
				{
					string typeLabel = (r.Type == ROWTYPE_LIMIT)
						? UiText.AlarmView_Type_Limit
						: UiText.AlarmView_Type_Alarm;
					string? name = ResolveRowName(typeLabel, r, _getDriverFirmCode());
					if (r.Name != name) r.Name = name;
				}
			}

			foreach (var r in AlarmHistoryRows)
			{
				if (string.IsNullOrWhiteSpace(r.No)) continue;
				string name = ResolveRowName(UiText.AlarmView_Type_Alarm, r, _getDriverFirmCode());
				if (r.Name != name) r.Name = name;
			}

			foreach (var r in LimitHistoryRows)
			{
				if (string.IsNullOrWhiteSpace(r.No)) continue;
				string name = ResolveRowName(UiText.AlarmView_Type_Limit, r, _getDriverFirmCode());
				if (r.Name != name) r.Name = name;
			}
		}

		/// <summary>
		/// Re-applies the stored selection to the current row contents; a stored index out of range
		/// gives the none text.
		/// </summary>
		void RefreshSelectedComment()
		{
			if (_selectedKind == GridKind.Now)
			{
				SelectNow();
				return;
			}

			if (_selectedKind == GridKind.Alarm)
			{
				if (_selectedRowIndex < 0 || _selectedRowIndex >= AlarmHistoryRows.Count)
				{
					CommentText = UiText.AlarmView_Comment_None;
					return;
				}
				SelectAlarmRow(AlarmHistoryRows[_selectedRowIndex]);
				return;
			}

			if (_selectedRowIndex < 0 || _selectedRowIndex >= LimitHistoryRows.Count)
			{
				CommentText = UiText.AlarmView_Comment_None;
				return;
			}
			SelectLimitRow(LimitHistoryRows[_selectedRowIndex]);
		}

		/// <summary>
		/// Picks detail text by the row's main bit. For bit 128, sub 2 takes precedence over sub 1,
		/// so sub 3 shows the _1 text. For bit 8192, each of subs 64, 128 and 256 adds its text,
		/// and with none set all three are added. Other bits add only an empty line.
		/// </summary>
		static void AppendAlarmDetail(StringBuilder sb, uint bit, uint sub)
		{
			if ((bit & 128u) != 0)
			{
				uint s = sub & 3u;
				if ((s & 2) != 0)
					sb.Append(UiText.AlarmView_Detail_CsPhase_1);
				else if ((s & 1) != 0)
					sb.Append(UiText.AlarmView_Detail_CsPhase_0);
				else
					sb.Append(UiText.AlarmView_Detail_CsPhase_Default);
				return;
			}

			if ((bit & 8192u) != 0)
			{
				uint s = sub & 448u;
				bool all = (s == 0);
				if (all || (s & 64) != 0)
					sb.Append(UiText.AlarmView_Detail_EmergencyStop_0);
				if (all || (s & 128) != 0)
					sb.Append(UiText.AlarmView_Detail_EmergencyStop_1);
				if (all || (s & 256) != 0)
					sb.Append(UiText.AlarmView_Detail_EmergencyStop_2);
				return;
			}

			sb.AppendLine();
		}

		/// <summary>
		/// Only a main bit exactly equal to 128 gets details; the firm code chooses which text set
		/// is used.
		/// </summary>
		static void AppendLimitAlarmDetail(StringBuilder sb, uint bit, uint sub, int driverFirmCode)
		{
			if (bit != 128u)
			{
				sb.AppendLine();
				return;
			}

			bool useAbsDataNonText = AD.Text.UseAbsDataNonNewText(driverFirmCode);
			uint detSubMask = 60u;
			uint bit1 = (uint)(1 << 2);
			uint bit2 = (uint)(1 << 3);
			uint bit3 = (uint)(1 << 4);
			uint bit4 = (uint)(1 << 5);

			// Sub-bits 4, 8, 16 and 32 together make mask 60; for example, sub 12 sets s1 and s2
			// and appends two texts.
			uint s = sub & detSubMask;
			bool s1 = (s & bit1) != 0;
			bool s2 = (s & bit2) != 0;
			bool s3 = (s & bit3) != 0;
			bool s4 = (s & bit4) != 0;

			// No specific subbit known -> show all.
			if (!s1 && !s2 && !s3 && !s4)
				s1 = s2 = s3 = s4 = true;

			if (useAbsDataNonText)
			{
				if (s1) sb.Append(UiText.AlarmView_Detail_AbsDataNon_0);
				if (s2) sb.Append(UiText.AlarmView_Detail_AbsDataNon_1);
				if (s3) sb.Append(UiText.AlarmView_Detail_AbsDataNon_2);
				if (s4) sb.Append(UiText.AlarmView_Detail_AbsDataNon_3);
			}
			else
			{
				if (s1) sb.Append(UiText.AlarmView_Detail_CsPhase_0);
				if (s2) sb.Append(UiText.AlarmView_Detail_AbsDataNon_Legacy_1);
				if (s3) sb.Append(UiText.AlarmView_Detail_AbsDataNon_3);
				if (s4) sb.Append(UiText.AlarmView_Detail_AbsDataNon_Legacy_3);
			}
		}

		// --- INotifyPropertyChanged ---
		public event PropertyChangedEventHandler? PropertyChanged;

		void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Unsubscribes from the feed; snapshots already posted to the UI context can still run
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			_feed.SnapshotUpdated -= Feed_SnapshotUpdated;
		}

		/// <summary>
		/// One bound grid row; every setter raises PropertyChanged only when the value changes. An
		/// empty No marks the row as unused throughout the view model.
		/// </summary>
		public sealed class AlarmRow : INotifyPropertyChanged
		{
			[DisallowNull]
			public string? No
			{
				get => _no;
				set
				{
					if (_no != value)
					{
						_no = value;
						OnPropertyChanged(nameof(No));
					}
				}
			}

			[DisallowNull]
			public string? Name
			{
				get => _name;
				set
				{
					if (_name != value)
					{
						_name = value;
						OnPropertyChanged(nameof(Name));
					}
				}
			}

			[DisallowNull]
			public string? Time
			{
				get => _time;
				set
				{
					if (_time != value)
					{
						_time = value;
						OnPropertyChanged(nameof(Time));
						OnPropertyChanged(nameof(Date));
					}
				}
			}

			/// <summary>
			/// Alias of Time; setting Time raises notifications for both names, so a column bound
			/// to Date updates too.
			/// </summary>
			public string Date
			{
				get => Time;
				set => Time = value;
			}

			public uint AlarmBit
			{
				get => _alarmBit;
				set
				{
					if (_alarmBit != value)
					{
						_alarmBit = value;
						OnPropertyChanged(nameof(AlarmBit));
					}
				}
			}

			public uint AlarmSubBit
			{
				get => _alarmSubBit;
				set
				{
					if (_alarmSubBit != value)
					{
						_alarmSubBit = value;
						OnPropertyChanged(nameof(AlarmSubBit));
					}
				}
			}

			[DisallowNull]
			public string? Type
			{
				get => _type;
				set
				{
					if (_type != value)
					{
						_type = value;
						OnPropertyChanged(nameof(Type));
					}
				}
			}

			string _no = "";
			string _name = "";
			string _time = "";
			uint _alarmBit;
			uint _alarmSubBit;
			string _type = "";

			/// <summary>
			/// Resets the row to the unused state; each field raises a notification only if it held
			/// a value.
			/// </summary>
			public void Clear()
			{
				No = "";
				Name = "";
				Time = "";
				AlarmBit = 0;
				AlarmSubBit = 0;
				Type = "";
			}

			public event PropertyChangedEventHandler? PropertyChanged;

			void OnPropertyChanged(string name)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
